/*
 * Loads settings from twitrak.xml beside the executable, edits them in the property grid and keeps
 * a TraktorListener bound to the configured address. Each reported track becomes a tweet text, and
 * a timer restarted on every change posts only the last one after the delay. Authorizing takes two
 * clicks in order: buttonAuthorize gets the request token and its URL, then buttonPin trades the
 * PIN for access tokens, which are kept encrypted for the current user. Settings are saved on
 * close.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace twitrak
{
    public partial class Form1 : Form
    {
        string settingsFile = Path.Combine(Application.StartupPath, "twitrak.xml");
        XmlSerializer serializer = new XmlSerializer(typeof(Settings));
        internal Settings settings = new Settings();
        Twitter twitter = new Twitter();
        TraktorListener listener;
        string tweet;

        public Form1()
        {
            InitializeComponent();
            if (File.Exists(settingsFile))
            {
                using (var stream = File.OpenRead(settingsFile))
                {
                    settings = (Settings)serializer.Deserialize(stream);
                }
            }
            propertyGrid1.SelectedObject = settings;
            startListener();
        }

        void startListener()
        {
            // The old listener has to give up its port before a new one binds it.
            listener?.Stop();
            try
            {
                // The callback runs on the listener thread, so BeginInvoke moves trackChanged onto
                // the UI thread; a bad address or port throws here and the message is shown.
                listener = new TraktorListener(settings.ipAddress, settings.portNumber, (t, a) => BeginInvoke((Action)(() => trackChanged(t, a))));
                textStatus.Text = "待機中";
            }
            catch (Exception e)
            {
                textStatus.Text = e.Message;
            }
        }

        //曲が変わったらdelaySecond秒後にツイート
        void trackChanged(string title, string artist)
        {
            labelTrack.Text = title + " - " + artist;
            // Example: format "%title%/%artist%", title "タイトル" with maxLengthTitle 3, artist
            // "アーティスト" and hashTags "#dj" give "タイト/アーティスト #dj"; with empty hashTags, TrimEnd
            // drops the trailing space.
            tweet = (settings.tweetFormat.Replace("%title%", cut(title, settings.maxLengthTitle)).Replace("%artist%", cut(artist, settings.maxLengthArtist)) + " " + settings.hashTags).TrimEnd();
            // Restarting the timer means a quick run of changes tweets only the last track;
            // Interval must be positive, so delaySecond 0 becomes 1 ms.
            timerTweet.Stop();
            timerTweet.Interval = Math.Max(1, settings.delaySecond * 1000);
            timerTweet.Start();
        }

        void timerTweet_Tick(object sender, EventArgs e)
        {
            timerTweet.Stop();
            // A null accessToken means no PIN has been accepted yet.
            if (!settings.enableTweet || settings.accessToken == null)
            {
                textStatus.Text = settings.enableTweet ? "未認証" : "enableTweetがオフ";
                return;
            }
            try
            {
                twitter.Tweet(tweet, unprotect(settings.accessToken), unprotect(settings.accessTokenSecret));
                textStatus.Text = "ツイート: " + tweet;
            }
            catch (Exception ex)
            {
                textStatus.Text = ex.Message;
            }
        }

        void buttonAuthorize_Click(object sender, EventArgs e)
        {
            try
            {
                // The URL stays in the status box so it can be opened by hand when no browser
                // starts.
                textStatus.Text = twitter.GetAuthorizeUrl();
                Process.Start(textStatus.Text);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                //ブラウザが開けなければURLを手で開く
            }
            catch (Exception ex)
            {
                textStatus.Text = ex.Message;
            }
        }

        void buttonPin_Click(object sender, EventArgs e)
        {
            try
            {
                // Needs the request token from the last buttonAuthorize click; indexes 1 and 3 of
                // the split reply are the token and its secret.
                var token = twitter.GetAccessToken(textPin.Text);
                settings.accessToken = protect(token[1]);
                settings.accessTokenSecret = protect(token[3]);
                save();
                textStatus.Text = "認証しました";
            }
            catch (Exception ex)
            {
                textStatus.Text = ex.Message;
            }
        }

        void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Only the address and port require binding a new listener.
            if (e.ChangedItem.Label == "ipAddress" || e.ChangedItem.Label == "portNumber")
            {
                startListener();
            }
        }

        void Form1_FormClosed(object sender, EventArgs e)
        {
            listener?.Stop();
            save();
        }

        void save()
        {
            using (var stream = File.Create(settingsFile))
            {
                serializer.Serialize(stream, settings);
            }
        }

        string cut(string text, int length) => text.Substring(0, Math.Min(length, text.Length));

        /// <summary>
        /// DPAPI with CurrentUser scope, so unprotect can read the tokens back only under the same
        /// Windows user.
        /// </summary>
        byte[] protect(string text) => ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);

        string unprotect(byte[] data) => Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
    }
}
