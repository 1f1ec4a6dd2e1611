/*
 * Accepts one streaming client at a time on a background thread, answers its HTTP request and
 * scans the stream for Vorbis comment headers. The TITLE and ARTIST of each complete header go to
 * the callback, on the listener's thread. Stop() ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace twitrak
{
    //Traktorの配信（Ogg Vorbis）から曲ごとにタイトルとアーティストを知らせる
    public class TraktorListener : TcpListener
    {
        Action<string, string> trackChanged;

        public TraktorListener(string ipAddress, string portNumber, Action<string, string> trackChanged)
            : base(IPAddress.Parse(ipAddress), int.Parse(portNumber))
        {
            this.trackChanged = trackChanged;
            Start();
            // A background thread does not keep the process alive after the form closes.
            new Thread(accept) { IsBackground = true }.Start();
        }

        void accept()
        {
            // Stop() clears Active and makes AcceptTcpClient throw; the exception is caught and
            // the loop ends.
            while (Active)
            {
                try
                {
                    using (var client = AcceptTcpClient())
                    {
                        receive(client.GetStream());
                    }
                }
                catch (Exception)
                {
                    //切断されたら次の接続へ。Stop()で終わる
                }
            }
        }

        void receive(NetworkStream stream)
        {
            var latin1 = Encoding.GetEncoding(28591);
            var reader = new StreamReader(stream, latin1, false);
            //ヘッダーは空行まで読み飛ばす
            while (reader.ReadLine()?.Length > 0)
            {
            }
            // 19 is the byte length of this reply.
            stream.Write(latin1.GetBytes("HTTP/1.0 200 OK\r\n\r\n"), 0, 19);

            var data = "";
            var buffer = new char[4096];
            for (int read; (read = reader.Read(buffer, 0, buffer.Length)) > 0 && Active; )
            {
                data += new string(buffer, 0, read);
                //コメントヘッダが切れていたら続きを待つ
                int start, end;
                // The start found in the string is used as an offset into latin1.GetBytes(data),
                // so chars and bytes must line up one to one; each complete header is cut off and
                // the search repeats.
                while ((start = data.IndexOf("\u0003vorbis", StringComparison.Ordinal)) >= 0 && (end = comment(latin1.GetBytes(data), start + 7)) > 0)
                {
                    data = data.Substring(end);
                }
                // Keeps an unfinished header from its marker, or else the last 6 chars, so a
                // 7-char marker split across two reads is still found.
                data = data.Substring(start < 0 ? Math.Max(0, data.Length - 6) : start);
            }
        }

        //TITLEとARTISTを知らせてヘッダの終わりを返す。足りなければ-1
        int comment(byte[] data, int p)
        {
            try
            {
                // Skips the vendor length, the vendor and the comment count; with a vendor length
                // of 10, p moves 18 bytes and the count sits at p - 4.
                p += 8 + BitConverter.ToInt32(data, p);
                string title = "", artist = "";
                for (var i = BitConverter.ToInt32(data, p - 4); i > 0; i--)
                {
                    var length = BitConverter.ToInt32(data, p);
                    var text = Encoding.UTF8.GetString(data, p + 4, length);
                    p += 4 + length;
                    if (text.ToUpperInvariant().StartsWith("TITLE="))
                    {
                        title = text.Substring(6);
                    }
                    if (text.ToUpperInvariant().StartsWith("ARTIST="))
                    {
                        artist = text.Substring(7);
                    }
                }
                trackChanged(title, artist);
                return p;
            }
            catch (ArgumentException)
            {
                // Reading past the bytes received throws, so the header is incomplete and nothing
                // is reported.
                return -1;
            }
        }
    }
}
