/*
 * Runs the program against stub scripts: an update server and a Twitter server that the child
 * processes reach through the proxy setting, and a Traktor stream. Waits poll the UI instead of
 * blocking it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using twitrak;
using Xunit;

public class Tests
{
    static Process start(string stub, string arguments)
    {
        var info = new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + "/../../../../stubs/" + stub, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
        // The stubs' HTTP goes to port 8002, where the update stub listens.
        info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:8002";
        return Process.Start(info);
    }

    static void until(Func<bool> done)
    {
        // Up to 300 polls of 100 ms, about 30 s; DoEvents lets BeginInvoke calls and the timer run
        // on this thread.
        for (var i = 0; i < 300 && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(100);
        }
        Assert.True(done());
    }

    [Fact]
    public void SecondStartEndsAndUpdateReplacesTheExe()
    {
        var exe = Directory.CreateDirectory(Path.GetTempPath() + "twitrak-update").FullName + "/twitrak.exe";
        File.Copy(typeof(Form1).Assembly.Location, exe, true);
        File.WriteAllText(exe + ".old", "");
        File.WriteAllText(exe.Replace("exe", "ver"), "99.0");
        start("updates.py", "8002 " + Path.GetDirectoryName(exe));
        Thread.Sleep(3000);
        var first = start("twitrak", exe);
        Thread.Sleep(5000);
        // The second start must exit by itself; the first exits only after Return is sent to the
        // window named n2witter.
        Assert.True(start("twitrak", exe).WaitForExit(20000));
        Process.Start("timeout", "30 xdotool search --sync --onlyvisible --name n2witter windowfocus key Return").WaitForExit();
        Assert.True(first.WaitForExit(20000));
        Process.Start("pkill", "-f twitrak-update").WaitForExit();
    }

    [Fact]
    public void ShowsTracksTweetsTheLastAndKeepsTheSettings()
    {
        // Deleting the file makes the form start from default settings.
        File.Delete(Path.Combine(Application.StartupPath, "twitrak.xml"));
        var twitter = start("twitter.py", "8001 k s");
        var form = new Form1();
        form.Show();
        // The grid's object is form.settings, so these edits reach the form directly.
        var settings = (Settings)form.propertyGrid1.SelectedObject;
        settings.delaySecond = 3;
        settings.maxLengthTitle = 3;
        settings.tweetFormat = "%title%/%artist%";
        settings.hashTags = "#dj";
        Thread.Sleep(2000);
        form.buttonAuthorize.PerformClick();
        // Fetched without a proxy, and the 7-digit PIN is taken from the page.
        var pin = Regex.Match(new WebClient { Proxy = null }.DownloadString(form.textStatus.Text), @"\d{7}").Value;
        form.textPin.Text = "wrong";
        form.buttonPin.PerformClick();
        // A rejected PIN must leave accessToken unset.
        Assert.Contains("401", form.textStatus.Text);
        Assert.Null(settings.accessToken);
        form.textPin.Text = pin;
        form.buttonPin.PerformClick();
        start("traktor", "127.0.0.1 8000 1 'Artist - First' 'アーティスト - タイトル'");
        until(() => form.labelTrack.Text == "First - Artist");
        until(() => form.labelTrack.Text == "タイトル - アーティスト");
        until(() => form.textStatus.Text.Contains("#dj"));
        // Set directly, not through the grid, so no rebind happens, but Close still saves it.
        settings.ipAddress = "999.0.0.1";
        form.Close();
        twitter.Kill();
        // Only the last track is tweeted, with the title cut to 3 characters.
        Assert.Equal("タイト/アーティスト #dj\n", twitter.StandardOutput.ReadToEnd());
        form = new Form1();
        form.Show();
        Assert.Equal("#dj", form.settings.hashTags);
        // The saved bad address makes the listener fail at startup, and its message is shown.
        Assert.Contains("IP", form.textStatus.Text);
        form.Close();
    }
}
