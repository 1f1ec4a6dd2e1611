/*
 * Holds the user's options with their defaults, as plain properties that every part of the app
 * reads and writes. The tokens are kept as encrypted byte arrays rather than text.
 */
using System;

namespace twitrak
{
    /// <summary>
    /// アプリケーションの設定
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// 設定を初期化
        /// </summary>
        public Settings()
        {
            // Both tokens stay null until they are set, and hashTags is never assigned here, so it
            // also starts as null.
            this.accessToken = null;
            this.accessTokenSecret = null;
            // The format keeps %title% and %artist% as placeholders inside fixed text.
            this.tweetFormat = "Traktorで再生中： ”%title%” - ”%artist%” #twitrak #nowplaying";
            this.delaySecond = 20;
            this.enableTweet = true;
            this.ipAddress = "127.0.0.1";
            // The port is held as a string, not a number, next to a loopback address.
            this.portNumber = "8000";
            // Both limits count characters, 30 each by default.
            this.maxLengthTitle = 30;
            this.maxLengthArtist = 30;
        }

        /// <summary>
        /// 暗号化されたアクセストークン
        /// </summary>
        public byte[] accessToken { get; set; }

        /// <summary>
        /// 暗号化されたアクセスシークレット
        /// </summary>
        public byte[] accessTokenSecret { get; set; }

        /// <summary>
        /// ツイートする内容
        /// </summary>
        public String tweetFormat { get; set; }

        /// <summary>
        /// ハッシュタグ
        /// </summary>
        public String hashTags { get; set; }

        /// <summary>
        /// 再生してから何秒後にツイートするか。
        /// </summary>
        public int delaySecond { get; set; }

        /// <summary>
        /// Twitterに投稿するかどうか
        /// </summary>
        public bool enableTweet { get; set; }

        /// <summary>
        /// 接続先のIPアドレス
        /// </summary>
        public String ipAddress { get; set; }

        /// <summary>
        /// 接続先のポート番号
        /// </summary>
        public String portNumber { get; set; }
        /// <summary>
        /// 最大文字数 - Title
        /// </summary>
        public Int32 maxLengthTitle
        {
            get;
            set;
        }
        /// <summary>
        /// 最大文字数 - Artist
        /// </summary>
        public Int32 maxLengthArtist
        {
            get;
            set;
        }
    }
}
