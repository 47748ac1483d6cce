/*
 * Declares the shared callback, browser, layout, cache and error settings and the event delegates
 * used by controls that update through callbacks. It also declares three internal interfaces:
 * script and state access, callback behaviour, and position and input events.
 */
using System;
using System.IO;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Caching;
using System.Web;
using System.Security.Permissions;
using System.Diagnostics;
using System.Security.Cryptography;

namespace Briderix.PowerWEB.Zoom 
{
  #region Enum types
  public enum CallbackType {
    AutoDetect,
    XmlHttp,
    Flash,
    IFrame,
    None
  }

  public enum BrowserType {
    /// <summary>
    /// The negative values mark the states where no browser has been chosen or the browser cannot
    /// be handled; only real browsers get zero or higher. The designer drops a property from the
    /// markup when its text is "NotSet".
    /// </summary>
    NotSet = -2,
    Unsupported = -1,
    IE = 0,
    Mozilla = 1,
    IE5 = 2,
    IE5Mac = 3,
    Opera = 4,
    Konqueror = 5,
    Galeon = 6,
    Netscape6 = 7,
    Safari = 8
  }

  public enum DockPosition {
    TopLeft,
    TopCenter,
    TopRight,
    MiddleLeft,
    Middle,
    MiddleRight,
    BottomLeft,
    BottomCenter,
    BottomRight
  }

  public enum LayoutType {
    Horizontal,
    Vertical
  }

  public enum SkinType {
    Standard
  }

  public enum ViewStateCacheType {
    Disabled,
    Enabled,
    Ordered
  }

  public enum ErrorBehavior {
    ShowAlert,
    ShowInBrowser,
    Eat,
    Default
  }
  #endregion

  #region Delegates
  public delegate void KeyEventHandler(object sender, KeyEventArgs e);
  public delegate void LocationEventHandler(object sender, LocationEventArgs e);
  #endregion

  #region Interfaces

  internal interface ILiveControl {
    CallbackType CallbackType { get; set; }
    BrowserType BrowserType { get; set; }
    /// <summary>
    /// This is read-only, so callers write into the returned writer rather than replacing it.
    /// </summary>
    StringWriter BufferedScript { get; }
    bool Debug { get; set; }
    bool IsLive { get; set; }
    bool IsCallback { get; set; }
    object Tag { get; set; }
    bool DynamicValidation { get; set; }
    object GetViewState();
    string GetScriptObjectReference();
    string GetScriptStyleReference();
    string GetScript();
    void Refresh();
  }

  internal interface ILiveCallbackHandler {
    bool Blocking { get; set; }
    bool EnableCallback { get; set;}
    /// <summary>
    /// This holds the ID of the element shown while a blocking callback is waiting, alongside
    /// WaitMessage.
    /// </summary>
    string  WaitElementID { get; set; }
    string WaitMessage { get; set; }
    ErrorBehavior ErrorBehavior { get; set; }
    string ErrorMessage { get; set; }
    bool UpdateAll { get; set; }
  }

  internal interface ILiveWebControl {
    Unit Left { get; set; }
    Unit Top { get; set; }
    event EventHandler GotFocus;
    event EventHandler LostFocus;
    event LocationEventHandler LocationClick;
    event LocationEventHandler ContextMenuChanged;
    event LocationEventHandler DoubleClick;
    event LocationEventHandler HelpRequested;
    event KeyEventHandler KeyDown;
    event KeyEventHandler KeyPress;
    event KeyEventHandler KeyUp;
    event LocationEventHandler MouseDown;
    event LocationEventHandler MouseEnter;
    event LocationEventHandler MouseLeave;
    event LocationEventHandler MouseUp;
  }
  #endregion
}
