/*
 * Runs a local web app as a single-instance Windows desktop program in a WebView2 window, keeping
 * its browser profile, window placement and restore files under one data folder. Main takes a
 * named mutex, and a second launch brings the running window forward instead of starting. The page
 * reaches the host through the Bridge object, exposed to scripts as WinBridge. Its PurgeAndRestart
 * saves a snapshot to restore.json, sets the purge flag, relaunches and quits. The next start then
 * deletes the browser's Local Storage and IndexedDB folders, and TakeRestore and RestoreDone hand
 * the snapshot back and clear it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace MoodDiary {
  static class Program {
    /// <summary>
    /// MOODDIARY_DATA overrides the folder; otherwise it sits under local application data.
    /// </summary>
    public static readonly string DataDir = Environment.GetEnvironmentVariable("MOODDIARY_DATA")
      ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MoodDiary");
    /// <summary>
    /// WebView2 keeps its user data here, so the folders purged at start live inside it.
    /// </summary>
    public static readonly string EngineDir = Path.Combine(DataDir, "WebView");
    public static string RestoreFile { get { return Path.Combine(DataDir, "restore.json"); } }
    public static string PurgeFlag { get { return Path.Combine(DataDir, "purge.flag"); } }

    [STAThread]
    static void Main() {
      Directory.CreateDirectory(DataDir);
      // Any failure of this call, including a missing entry point, is ignored and start continues.
      try { SetProcessDpiAwarenessContext(new IntPtr(-4)); } catch { }
      bool created;
      // With created false another process owns the mutex, and this one does not own it yet.
      using (var mutex = new Mutex(true, "MoodDiary.Single", out created)) {
        if (!created) {
          bool got = false;
          // A present purge flag means the old instance is quitting after PurgeAndRestart, so this
          // waits up to 15 seconds for it. Otherwise a zero wait tests once and gives up.
          try { got = mutex.WaitOne(File.Exists(PurgeFlag) ? 15000 : 0); }
          catch (AbandonedMutexException) { got = true; }
          if (!got) { ShowOther(); return; }
        }
        PurgeOldStorageIfAsked();
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new MainForm());
        // Reached only while this thread owns the mutex, either from creating it or from the wait.
        mutex.ReleaseMutex();
      }
    }

    static void ShowOther() {
      // The running window is found by its title.
      var h = FindWindow(null, MainForm.WindowTitle);
      if (h == IntPtr.Zero) return;
      ShowWindow(h, 9); // SW_RESTORE
      SetForegroundWindow(h);
    }

    // If the previous run asked for it, the browser keeps the Mood Diary storage
    // files locked for a moment after its window closes, so this starts earlier
    // than the normal start and keeps trying briefly.
    static void PurgeOldStorageIfAsked() {
      if (!File.Exists(PurgeFlag)) return;
      File.Delete(PurgeFlag);
      if (!File.Exists(RestoreFile)) return; // never purge without the ready copy
      string[] stores = {
        Path.Combine(EngineDir, "EBWebView", "Default", "Local Storage"),
        Path.Combine(EngineDir, "EBWebView", "Default", "IndexedDB")
      };
      // 40 passes of 250 ms give the browser about ten seconds. Folders already gone are skipped,
      // and after the last pass start goes on with whatever is left.
      for (int t = 0; t < 40; t++) {
        bool locked = false;
        foreach (var f in stores) { try { if (Directory.Exists(f)) Directory.Delete(f, true); } catch (IOException) { locked = true; } catch (UnauthorizedAccessException) { locked = true; } }
        if (!locked) return;
        Thread.Sleep(250);
      }
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern IntPtr FindWindow(string cls, string title);
    [DllImport("user32.dll")] static extern bool ShowWindow(IntPtr h, int cmd);
    [DllImport("user32.dll")] static extern bool SetForegroundWindow(IntPtr h);
    [DllImport("user32.dll")] static extern bool SetProcessDpiAwarenessContext(IntPtr ctx);
  }

  class MainForm : Form {
    public const string WindowTitle = "Mood Diary";
    const string Host = "mooddiary.local";
    readonly WebView2 web = new WebView2();
    /// <summary>
    /// Starts dark until LoadWindowState reads the saved choice.
    /// </summary>
    bool dark = true;

    [DllImport("dwmapi.dll")] static extern int DwmSetWindowAttribute(IntPtr h, int attr, ref int value, int size);
    string WindowFile { get { return Path.Combine(Program.DataDir, "window.txt"); } }

    public MainForm() {
      Text = WindowTitle;
      try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
      StartPosition = FormStartPosition.Manual;
      // Must run before BackColor is set, because it can change dark.
      LoadWindowState();
      BackColor = dark ? Color.FromArgb(16, 18, 22) : Color.FromArgb(244, 245, 248);
      web.DefaultBackgroundColor = BackColor;
      web.Dock = DockStyle.Fill;
      Controls.Add(web);
      // The window handle does not exist yet in the constructor, so the title bar is themed once
      // it is created.
      HandleCreated += delegate { SetDarkTitleBar(dark); };
      FormClosing += delegate { SaveWindowState(); };
      Load += async delegate {
        try {
          // A null browser folder uses the installed runtime, with the profile kept in EngineDir.
          var env = await CoreWebView2Environment.CreateAsync(null, Program.EngineDir);
          await web.EnsureCoreWebView2Async(env);
          Setup(web.CoreWebView2);
        } catch (Exception e) {
          MessageBox.Show(this, "Mood Diary needs the Microsoft Edge WebView2 Runtime, which comes with Windows 10 and 11.\n" +
            "You can get it from Microsoft: https://go.microsoft.com/fwlink/p/?LinkId=2124703\n\n" + e.Message,
            WindowTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
          Close();
        }
      };
    }

    async void Setup(CoreWebView2 core) {
      string app = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "app");
      core.SetVirtualHostNameToFolderMapping(Host, app, CoreWebView2HostResourceAccessKind.Deny);
      core.Settings.AreDevToolsEnabled = System.Diagnostics.Debugger.IsAttached || Environment.GetEnvironmentVariable("MOODDIARY_DEVTOOLS") == "1";
      core.Settings.IsStatusBarEnabled = false;
      core.Settings.IsZoomControlEnabled = true;
      core.AddHostObjectToScript("win", new Bridge(this));
      // Runs before each document's own scripts. The sync proxy makes page calls block until the
      // host returns.
      await core.AddScriptToExecuteOnDocumentCreatedAsync(
        "(function(){var h=chrome.webview.hostObjects.sync.win;" +
        "window.WinBridge={takeRestore:function(){return h.TakeRestore();},restoreDone:function(){h.RestoreDone();},purgeAndRestart:function(s){h.PurgeAndRestart(s);},setDark:function(d){h.SetDark(!!d);}};})();");
      // Any navigation away from the diary's own pages is cancelled and handed to OpenOutside.
      core.NavigationStarting += delegate(object s, CoreWebView2NavigationStartingEventArgs e) {
        if (IsOwnPage(e.Uri)) return;
        e.Cancel = true;
        OpenOutside(e.Uri);
      };
      // New windows never open inside the app.
      core.NewWindowRequested += delegate(object s, CoreWebView2NewWindowRequestedEventArgs e) { e.Handled = true; OpenOutside(e.Uri); };
      core.PermissionRequested += delegate(object s, CoreWebView2PermissionRequestedEventArgs e) {
        // Only file read/write is granted, and only to own pages; other requests keep their
        // default state.
        if (e.PermissionKind == CoreWebView2PermissionKind.FileReadWrite && IsOwnPage(e.Uri)) e.State = CoreWebView2PermissionState.Allow;
      };
      core.Navigate("https://" + Host + "/index.html");
    }

    static bool IsOwnPage(string uri) {
      return uri.StartsWith("https://" + Host + "/", StringComparison.OrdinalIgnoreCase)
          || uri.StartsWith("about:", StringComparison.OrdinalIgnoreCase)
          || uri.StartsWith("blob:", StringComparison.OrdinalIgnoreCase)
          || uri.StartsWith("data:", StringComparison.OrdinalIgnoreCase);
    }

    // Only links to a page or mail or a phone number leave the diary for the browser; anything else is ignored
    static void OpenOutside(string uri) {
      // These prefixes are compared case-sensitively, unlike IsOwnPage, so "HTTPS:" is ignored.
      if (!(uri.StartsWith("https:") || uri.StartsWith("http:") || uri.StartsWith("tel:") || uri.StartsWith("mailto:") || uri.StartsWith("sms:"))) return;
      try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri) { UseShellExecute = true }); } catch { }
    }

    public void SetDark(bool on) {
      dark = on;
      BackColor = on ? Color.FromArgb(16, 18, 22) : Color.FromArgb(244, 245, 248);
      SetDarkTitleBar(on);
      SaveWindowState();
    }
    void SetDarkTitleBar(bool on) {
      // Before the handle exists there is nothing to theme; the HandleCreated handler applies it
      // later.
      if (!IsHandleCreated) return;
      int v = on ? 1 : 0;
      try { DwmSetWindowAttribute(Handle, 20, ref v, 4); } catch { }
    }

    public void PurgeAndRestart(string snapshot) {
      try {
        // Writing to a .tmp file first means restore.json is never a half-written file.
        string t = Program.RestoreFile + ".tmp";
        File.WriteAllText(t, snapshot, new System.Text.UTF8Encoding(false));
        if (File.Exists(Program.RestoreFile)) File.Delete(Program.RestoreFile);
        File.Move(t, Program.RestoreFile);
        // The flag is written last, so a failure anywhere above returns with no purge and no
        // restart.
        File.WriteAllText(Program.PurgeFlag, "1");
      } catch { return; }
      // Deferred so the bridge call returns to the page first. The new process blocks on the mutex
      // because the flag exists, and disposing the browser releases its storage files before exit.
      BeginInvoke((MethodInvoker)delegate {
        SaveWindowState();
        System.Diagnostics.Process.Start(Application.ExecutablePath);
        web.Dispose();
        Application.Exit();
      });
    }

    void LoadWindowState() {
      float scale = 1f;
      // At 144 dpi scale is 1.5, giving a 540×780 minimum and a 720×1290 default, with the height
      // then clamped to the work area minus 40.
      using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) scale = g.DpiX / 96f;
      MinimumSize = new Size((int)(360 * scale), (int)(520 * scale));
      Rectangle b = new Rectangle(0, 0, (int)(480 * scale), (int)(860 * scale));
      var work = Screen.PrimaryScreen.WorkingArea;
      b.Height = Math.Min(b.Height, work.Height - 40);
      b.X = work.X + (work.Width - b.Width) / 2; b.Y = work.Y + (work.Height - b.Height) / 2;
      bool maximized = false;
      try {
        // Format is "X Y W H maximized dark". A missing or bad field throws and keeps the
        // defaults.
        string[] p = File.ReadAllText(WindowFile).Split(' ');
        Rectangle remembered = new Rectangle(int.Parse(p[0]), int.Parse(p[1]), int.Parse(p[2]), int.Parse(p[3]));
        maximized = p[4] == "1"; dark = p[5] != "0";
        // Saved bounds are used only if they overlap some screen, so a window from a disconnected
        // monitor comes back centered.
        foreach (var s in Screen.AllScreens) if (s.WorkingArea.IntersectsWith(remembered)) { b = remembered; break; }
      } catch { }
      Bounds = b;
      if (maximized) WindowState = FormWindowState.Maximized;
    }

    void SaveWindowState() {
      // When maximized or minimized, RestoreBounds keeps the normal size instead.
      Rectangle b = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
      try { File.WriteAllText(WindowFile, b.X + " " + b.Y + " " + b.Width + " " + b.Height + " " + (WindowState == FormWindowState.Maximized ? "1" : "0") + " " + (dark ? "1" : "0")); } catch { }
    }
  }

  /// <summary>
  /// WebView2 host objects must be COM-visible; AutoDual gives scripts the public methods below.
  /// </summary>
  [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual)]
  public class Bridge {
    readonly MainForm form;
    internal Bridge(MainForm f) { form = f; }

    public string TakeRestore() {
      // The page gets null when there is no snapshot or it cannot be read.
      try { return File.Exists(Program.RestoreFile) ? File.ReadAllText(Program.RestoreFile, System.Text.Encoding.UTF8) : null; }
      catch { return null; }
    }
    /// <summary>
    /// Until this runs, every start hands back the same snapshot.
    /// </summary>
    public void RestoreDone() { try { File.Delete(Program.RestoreFile); } catch { } }
    public void PurgeAndRestart(string snapshot) { form.PurgeAndRestart(snapshot); }
    public void SetDark(bool on) { form.SetDark(on); }
  }
}
