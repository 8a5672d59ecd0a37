using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace MoodDiary.Tests {
  // What the desktop program does, on the WebView2 stand-in. Program.DataDir is read once, so
  // MOODDIARY_DATA names one temporary folder for the whole run, before Program is first used.
  public class DesktopTests {
    static readonly string WindowFile;

    static DesktopTests() {
      Environment.SetEnvironmentVariable("MOODDIARY_DATA", NewFolder());
      // Creates the folder so that the files the tests write into Program.DataDir have somewhere
      // to go.
      Directory.CreateDirectory(Program.DataDir);
      WindowFile = Path.Combine(Program.DataDir, "window.txt");
    }

    static string NewFolder() { return Path.Combine(Path.GetTempPath(), "mooddiary-" + Guid.NewGuid().ToString("N")); }

    /// <summary>
    /// Polls up to 200 times, 100 ms apart (about 20 seconds), then checks once more so that a
    /// condition met during the last sleep still counts. On timeout it returns false, so
    /// Assert.True fails instead of the test hanging.
    /// </summary>
    static bool WaitFor(Func<bool> done) {
      for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(100);
      return done();
    }

    /// <summary>
    /// With a restore copy present, the started program must remove purge.flag and both storage
    /// folders. Without one, it removes the flag but both folders must still exist two seconds
    /// later.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PurgeOnStartDeletesStorageOnlyWithARestoreCopy(bool withRestore) {
      // A fresh folder, separate from the class-wide one, because the child process reads
      // MOODDIARY_DATA from its own environment.
      string data = NewFolder();
      string[] stores = {
        Path.Combine(data, "WebView", "EBWebView", "Default", "Local Storage"),
        Path.Combine(data, "WebView", "EBWebView", "Default", "IndexedDB")
      };
      foreach (var f in stores) { Directory.CreateDirectory(f); File.WriteAllText(Path.Combine(f, "000003.log"), "entries"); }
      if (withRestore) File.WriteAllText(Path.Combine(data, "restore.json"), "{}");
      File.WriteAllText(Path.Combine(data, "purge.flag"), "1");

      // EnvironmentVariables reach the child only when UseShellExecute is false. The path is
      // quoted in case BaseDirectory contains spaces.
      var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MoodDiary.exe") + "\"") { UseShellExecute = false };
      start.EnvironmentVariables["MOODDIARY_DATA"] = data;
      int id = Process.Start(start).Id;
      try {
        Assert.True(WaitFor(() => !File.Exists(Path.Combine(data, "purge.flag"))));
        if (withRestore) Assert.True(WaitFor(() => !Directory.Exists(stores[0]) && !Directory.Exists(stores[1])));
        else { Thread.Sleep(2000); Assert.True(Directory.Exists(stores[0]) && Directory.Exists(stores[1])); }
      } finally {
        // Killed in finally so that the started program does not outlive a failed assert.
        Process.GetProcessById(id).Kill();
      }
    }

    [Fact]
    public void RestoreIsHandedToThePageOnceAndDeletedWhenDone() {
      var bridge = new Bridge(null);
      File.WriteAllText(Program.RestoreFile, "{\"MoodDiary\":\"[]\"}");
      Assert.Equal("{\"MoodDiary\":\"[]\"}", bridge.TakeRestore());
      bridge.RestoreDone();
      Assert.False(File.Exists(Program.RestoreFile));
      Assert.Null(bridge.TakeRestore());
    }

    [Fact]
    public void WindowStateIsRestoredOrFallsBackToTheCentredDefault() {
      // Fields as written here: x, y, width, height, then two more numbers. The last number picks
      // the theme, and 0 gives the light background.
      File.WriteAllText(WindowFile, "10 20 500 600 0 0");
      using (var form = new MainForm()) {
        Assert.Equal(new Rectangle(10, 20, 500, 600), form.Bounds);
        Assert.Equal(Color.FromArgb(244, 245, 248), form.BackColor);
      }

      // Expected default: 480 wide, at most 860 high while leaving 40 pixels of the working area,
      // and centred. For example, a 1920x1040 area at 0,0 gives 480x860 at 720,90.
      var work = Screen.PrimaryScreen.WorkingArea;
      int height = Math.Min(860, work.Height - 40);
      var centred = new Rectangle(work.X + (work.Width - 480) / 2, work.Y + (work.Height - height) / 2, 480, height);
      // One line has an unparsable width and one lies far off screen. Both must be rejected whole,
      // so the theme also falls back to dark, even though the first line ends in 0.
      foreach (var broken in new[] { "10 20 wide 600 0 0", "-9000 -9000 500 600 0 1" }) {
        File.WriteAllText(WindowFile, broken);
        using (var form = new MainForm()) {
          Assert.Equal(centred, form.Bounds);
          Assert.Equal(Color.FromArgb(16, 18, 22), form.BackColor);
        }
      }
    }

    [Fact]
    public void ThemeSwitchFromThePageIsSaved() {
      // Deleting the file first shows that the theme save creates window.txt instead of editing an
      // earlier one.
      File.Delete(WindowFile);
      using (var form = new MainForm()) {
        new Bridge(form).SetDark(false);
        Assert.Equal(Color.FromArgb(244, 245, 248), form.BackColor);
        Assert.EndsWith(" 0", File.ReadAllText(WindowFile));
      }
    }

    [Fact]
    public void NavigationAwayFromOwnPagesIsCancelled() {
      using (var form = new MainForm()) {
        form.Show();
        var web = (WebView2)form.Controls[0];
        // Pumps messages while polling, since the form's setup of CoreWebView2 may continue on
        // this UI thread.
        Assert.True(WaitFor(() => { Application.DoEvents(); return web.CoreWebView2 != null; }));
        bool? cancelled = null;
        // Handlers run in the order they were added, so this one, added last, records Cancel as
        // the earlier handlers left it.
        web.CoreWebView2.NavigationStarting += (s, e) => cancelled = e.Cancel;

        web.CoreWebView2.Navigate("https://mooddiary.local/index.html");
        Assert.False(cancelled);
        web.CoreWebView2.Navigate("ftp://example.org/diary.html");
        Assert.True(cancelled);
        form.Close();
      }
    }
  }
}
