/*
 * Decides at startup whether the app may run and whether it must replace itself first. Main allows
 * only one process per executable name, then lets Update compare a version string fetched over
 * HTTPS with the assembly version. On a newer version the user is asked. After a yes, the new
 * executable is downloaded beside the current one, the running file is renamed to a .old backup,
 * the download takes its name, and it is started, while this process exits without opening Form1.
 * The backup is deleted at the next launch, with retries, because the exiting process may still
 * hold it.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Reflection;
using System.Net;
using System.IO;

namespace twitrak
{
    static class Program
    {
        /// <summary>
        /// Win32 calls used only by EnsureSingleInstance to restore and raise the window of an
        /// instance that is already running.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Another process with the same name was found and its window brought forward, so this
            // process ends before any update check.
            if (!EnsureSingleInstance())
            {
                return;
            }

            // Update returns false only after it has started the replaced executable; every other
            // path, errors included, returns true and opens the main form.
            if (Update())
            {

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());

            }
        }

        private static bool Update()
        {
            string cpath = System.Windows.Forms.Application.StartupPath;


            /* バージョンファイルがあるURL */
            string url_base = "https://updates.example/";
            string url_work = "";
            string url_exe = "twitrak.exe";
            string url_exe_upgrade = "twitrak.upgrade.exe";
            string url_exe_old = "twitrak.exe.old";
            string url_ver = "twitrak.ver";
            string url_download_exe = string.Format("{0}/{1}/{2}", url_base, url_work, url_exe);
            string url_download_ver = string.Format("{0}/{1}/{2}", url_base, url_work, url_ver);
            string urlLocal = string.Format(@"{0}\{1}", cpath, url_exe_upgrade);
            string urltargetLocal = string.Format(@"{0}\{1}", cpath, url_exe);
            string urltargetLocalBackup = string.Format(@"{0}\{1}", cpath, url_exe_old);

            //前回実行時に古いファイルが削除できていなかったらここで削除
            deleteOldFile(urltargetLocalBackup);


            try
            {
                //releaseVer
                String version_raw = getVersion(url_download_ver);
                // Trim removes the trailing newline a text file usually carries, e.g. "1.3.0\n"
                // becomes 1.3.0; malformed text throws and is reported by the catch below.
                System.Version newVersion = new System.Version(version_raw.Trim());

                //ローカルバージョン
                System.Version currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                if (currentVersion < newVersion)
                {

                    var result = MessageBox.Show(string.Format("新しいtwitrak ver.{0} だ! アップデートなう?", version_raw), "n2witter アップデート", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    switch (result)
                    {
                        case DialogResult.Yes:

                            // The download goes to a separate .upgrade.exe name, and the running
                            // executable is only renamed afterwards, so its name is free when the
                            // new file is moved in.
                            if (downloadExeToLocal(url_download_exe, urlLocal))
                            {
                                File.Move(urltargetLocal, urltargetLocalBackup);
                                File.Move(urlLocal, urltargetLocal);
                                if (File.Exists(urltargetLocal))
                                {
                                    // Starting the new file with the application folder as working
                                    // directory keeps relative paths resolving as they do for this
                                    // process.
                                    ProcessStartInfo si = new ProcessStartInfo(urltargetLocal);
                                    si.WorkingDirectory = cpath;
                                    Process.Start(si);
                                    // False tells Main to return, so this older process quits and
                                    // leaves the new one running.
                                    return false;
                                }
                                else
                                {
                                    showErrorMessage(" -> update module not found.");
                                }


                            }
                            else
                            {
                                return true;
                            }

                            // After the error message this falls through to return true, so the
                            // current process still opens its form.
                            break;

                        case DialogResult.No:
                            return true;
                    }
                }
            }
            catch (Exception e)
            {
                // Network errors, a bad version string and failed file moves all end here. They
                // are only shown, and the app starts anyway.
                showErrorMessage(e.ToString());
            }

            return true;

        }

        /// <summary>
        /// 古いファイル（前回のアプデで退避したファイル）を削除する。
        /// </summary>
        /// <param name="file"></param>
        private static void deleteOldFile(String file)
        {
            //古いファイルがあったら消す
            if (File.Exists(file))
            {
                //5回リトライする(1秒置き)
                //最初はダウンロードしたファイルを移動する前に削除していたが、それだと問題なのでとりあえずリトライ実装
                for (var i = 0; i < 5; i++)
                {
                    // On success the break after the catches ends the loop; on an access error it
                    // waits one second and retries, up to five tries in all.
                    try
                    {
                        File.Delete(file);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        //前回のプロセスがまだ終了しきっていなくて削除できない場合、同一プロセスの間はexeファイルは読み取り専用になるようだ
                        //１秒待ってリトライする
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                    catch (Exception e)
                    {
                        // Any other failure is shown once, and the break below stops the retries,
                        // leaving the file for the next launch.
                        showErrorMessage(e.Message);
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// バージョンを取得する
        /// </summary>
        /// <returns></returns>
        private static string getVersion(string url)
        {
            // The using statement wraps the whole try, so the client is disposed after the text is
            // returned or the exception is rethrown.
            using (var webClient = new WebClient())
            try
            {
                using (var stream = webClient.OpenRead(url))
                {
                    using (var sr = new StreamReader(stream))
                    {
                        // The whole response body is returned as raw text; the caller trims and
                        // parses it.
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                // Rethrowing keeps the original stack trace, so the failure reaches the catch in
                // Update and is shown there.
                throw;
            }
        }
        /// <summary>
        /// ローカルに保存する
        /// </summary>
        /// <param name="url"></param>
        /// <param name="urlLocal"></param>
        /// <returns></returns>
        private static bool downloadExeToLocal(string url, string urlLocal)
        {
            using (var webClient = new WebClient())
            try
            {
                //httpsからexeファイルをローカルにダウンロード
                webClient.DownloadFile(url, urlLocal);

                // Errors surface as exceptions rather than a false result, so they reach the catch
                // in Update.
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static DialogResult showErrorMessage(String message)
        {
            // The fixed text and the detail are separated by a carriage return, and the result of
            // the OK-only box is returned.
            return MessageBox.Show(string.Format("Error during update. Try again later! \r{0}", message), "twitrak update", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// この実行ファイルが二重起動されていないかチェックし、二重起動されていた場合は、起動済みのプロセスのウインドウを最前面に表示します。
        /// </summary>
        private static bool EnsureSingleInstance()
        {
            // 実行中のプロセスを取得します
            var currentProcess = Process.GetCurrentProcess();
            var title = ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(),
                                                                            typeof(AssemblyTitleAttribute), false)).Title;

            // 同一プロセス以外で、名前が一致するものを取得します
            var runningProcess = Process.GetProcesses()
                                        .Where(process => process.Id != currentProcess.Id &&
                                                          process.ProcessName.Equals(
                                                              currentProcess.ProcessName,
                                                              StringComparison.Ordinal))
                                        .FirstOrDefault();

            // 一致するプロセスが存在した場合
            if (runningProcess != null)
            {
                // Win32 show command that restores a minimized or hidden window before it is
                // raised.
                const int SW_SHOWNORMAL = 1;

                // ウインドウを前面に表示します
                ShowWindow(runningProcess.MainWindowHandle, SW_SHOWNORMAL);
                SetForegroundWindow(runningProcess.MainWindowHandle);

                // False makes Main return at once.
                return false;
            }

            return true;
        }
    }
}
