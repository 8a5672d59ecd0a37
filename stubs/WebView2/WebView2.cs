// Stand-in for the WebView2 runtime (Microsoft Edge's engine), which runs only on Windows. It has
// only the types and members that desktop/Program.cs uses, so that MainForm runs where the real
// package cannot: it keeps what it is given, raises NavigationStarting on Navigate, renders nothing
// and runs no script. On Windows the build uses the real Microsoft.Web.WebView2 package instead.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.Web.WebView2.Core {
  public enum CoreWebView2HostResourceAccessKind { Deny }
  public enum CoreWebView2PermissionKind { UnknownPermission, FileReadWrite }
  public enum CoreWebView2PermissionState { Default, Allow }

  public class CoreWebView2Environment {
    public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder, string userDataFolder) {
      Directory.CreateDirectory(userDataFolder);
      return Task.FromResult(new CoreWebView2Environment());
    }
  }

  public class CoreWebView2Settings {
    /// <summary>
    /// In this stub all three settings start false, whereas in WebView2 dev tools, the status bar
    /// and zoom control are all enabled by default.
    /// </summary>
    public bool AreDevToolsEnabled { get; set; }
    public bool IsStatusBarEnabled { get; set; }
    public bool IsZoomControlEnabled { get; set; }
  }

  public class CoreWebView2NavigationStartingEventArgs : EventArgs {
    public string Uri { get; internal set; }
    public bool Cancel { get; set; }
  }

  public class CoreWebView2NewWindowRequestedEventArgs : EventArgs {
    public string Uri { get; internal set; }
    public bool Handled { get; set; }
  }

  public class CoreWebView2PermissionRequestedEventArgs : EventArgs {
    public string Uri { get; internal set; }
    public CoreWebView2PermissionKind PermissionKind { get; internal set; }
    public CoreWebView2PermissionState State { get; set; }
  }

  public class CoreWebView2 {
    readonly Dictionary<string, string> folderMappings = new Dictionary<string, string>();
    readonly Dictionary<string, object> hostObjects = new Dictionary<string, object>();
    readonly List<string> documentCreatedScripts = new List<string>();

    public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
    public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
#pragma warning disable 67 // nothing renders here, so no page asks for a new window or a permission
    public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
    public event EventHandler<CoreWebView2PermissionRequestedEventArgs> PermissionRequested;
#pragma warning restore 67

    public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind) {
      folderMappings[hostName] = folderPath;
    }

    public void AddHostObjectToScript(string name, object rawObject) { hostObjects[name] = rawObject; }

    public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript) {
      documentCreatedScripts.Add(javaScript);
      return Task.FromResult(documentCreatedScripts.Count.ToString());
    }

    public void Navigate(string uri) {
      NavigationStarting?.Invoke(this, new CoreWebView2NavigationStartingEventArgs { Uri = uri });
    }
  }
}

namespace Microsoft.Web.WebView2.WinForms {
  using Microsoft.Web.WebView2.Core;

  public class WebView2 : Control {
    public CoreWebView2 CoreWebView2 { get; private set; }

    public Color DefaultBackgroundColor {
      get { return BackColor; }
      set { BackColor = value; }
    }

    /// <summary>
    /// This stub ignores the environment argument; WebView2 starts its browser process with that
    /// environment and its user data folder.
    /// </summary>
    public Task EnsureCoreWebView2Async(CoreWebView2Environment environment) {
      if (CoreWebView2 == null) CoreWebView2 = new CoreWebView2();
      return Task.FromResult(0);
    }
  }
}
