/*
 * Runs the server side of a live control's callbacks. It checks licensing, reads the browser and
 * callback type from the request, emits the client script library and its globals once per page,
 * and hooks the page's Error and PreRender events. During a callback, property setters call the
 * Write* methods, which append JavaScript to a per-helper buffer, or to a temp buffer while
 * UseTemp is set; full re-renders go to a per-request shared writer in HttpContext.Items.
 * OnPreRender then pre-renders the collected controls, clears the response and writes the combined
 * script plus the page view state in the format of the chosen transport.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Diagnostics;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;
using System.Configuration;
namespace FileUploadHelpers
{
    internal class LiveControlHelper {

      /// <summary>
      /// Hands the control's runtime type to the LicenseManager, which throws when no valid license
      /// is found for that type.
      /// </summary>
      internal static void ValidateLicense(Control n) {
         System.ComponentModel.LicenseManager.Validate(n.GetType() );
      }

      /// <summary>
      /// A key passes only when it starts with a fixed prefix and KeyValidator also accepts it; the
      /// prefix test short-circuits, so KeyValidator is not consulted for other strings. A null key
      /// would throw on StartsWith, which the constructor avoids by checking for null first.
      /// </summary>
      internal static bool IsValidKey(string n) { return n.StartsWith("4313") && KeyValidator.IsKeyValid(n); }

      /// <summary>
      /// The control this helper serves; it is cast to Control, WebControl, ILiveWebControl or
      /// ILiveCallbackHandler at the points that need those members.
      /// </summary>
      private Briderix.PowerWEB.FileUpload.ILiveControl liveControl = null;
      private WebControl webControl = null;
      /// <summary>
      /// Set only when the control is a WebControl, as is webControl; Left and Top fall back to
      /// GetStyleValue, which needs webControl set.
      /// </summary>
      private System.Web.UI.WebControls.Style controlStyle = null;
      /// <summary>
      /// Null until InitializePage runs, which OnLoad triggers on first use; most members that read
      /// the request dereference it.
      /// </summary>
      private Page page = null;
      /// <summary>
      /// bufferedWriter collects property-change scripts for a callback and tempWriter is the
      /// alternate buffer. currentWriter points at whichever one UseTemp selects, and
      /// GetAutogenScript returns both concatenated.
      /// </summary>
      private StringWriter bufferedWriter = null;
      private StringWriter tempWriter = null;
      private StringWriter currentWriter = null;
      private StateBag viewState = null;
      private EventHandlerList events = null;
      private HttpContext context = null;
      /// <summary>
      /// Element ID used for style references; while empty, GetStyleObjectName and
      /// GetStyleScriptReference fill it with the control's ClientID on first use.
      /// </summary>
      private string styleControlId = "";
      /// <summary>
      /// Callback number read from Session before OnLoad overwrites it with the posted value, so
      /// HasCallbackChanged can compare the two.
      /// </summary>
      private int previousCallbackNumber = -1;
      private bool useTemp = false;
      private bool isDesignTime = false;
      /// <summary>
      /// Per-page key sent to the client in the hidden pwPageKey field; OnLoad fills it and
      /// GetPageKey returns it.
      /// </summary>
      private string pageKey = "";
      private bool isCallback = false;
      private bool isLive = true;

      /// <summary>
      /// Cached browser type; NotSet makes the BrowserType getter fall back to the page value.
      /// </summary>
      internal Briderix.PowerWEB.FileUpload.BrowserType CurrentBrowser = Briderix.PowerWEB.FileUpload.BrowserType.NotSet;

      /// <summary>
      /// Cached callback transport; AutoDetect makes the CallbackType getter fall back to the page
      /// value, and EnsureCallbackType replaces it with a concrete choice.
      /// </summary>
      internal Briderix.PowerWEB.FileUpload.CallbackType CurrentCallback = Briderix.PowerWEB.FileUpload.CallbackType.AutoDetect;

      /// <summary>
      /// Identity keys into the shared EventHandlerList. Each helper instance creates its own key
      /// objects, so handlers added through this helper can only be found again through the same
      /// helper. AddClientAttributes tests these keys to decide which client event attributes to
      /// emit.
      /// </summary>
      private object clickEvent = new object();
      private object locationClickEvent = new object();
      private object contextMenuEvent = new object();
      private object doubleClickEvent = new object();
      private object gotFocusEvent = new object();
      private object helpEvent = new object();
      private object keyDownEvent = new object();
      private object keyPressEvent = new object();
      private object keyUpEvent = new object();
      private object lostFocusEvent = new object();
      private object mouseDownEvent = new object();
      private object mouseEnterEvent = new object();
      private object mouseLeaveEvent = new object();
      private object mouseUpEvent = new object();
      private object actionEvent = new object();

      /// <summary>
      /// Static, so once any helper in the application domain accepts a key, later helpers skip
      /// both the key check and LicenseManager validation.
      /// </summary>
      private static bool licensed = false;

      /// <summary>
      /// Convenience overload that passes false for the last flag.
      /// </summary>
      internal LiveControlHelper(Briderix.PowerWEB.FileUpload.ILiveControl n, System.Web.UI.StateBag o, System.ComponentModel.EventHandlerList p, System.Web.HttpContext x, string y ) 
      : this(n, o, p, x, y, false) {}

      internal LiveControlHelper(Briderix.PowerWEB.FileUpload.ILiveControl n, System.Web.UI.StateBag o, System.ComponentModel.EventHandlerList p, System.Web.HttpContext x, string y, bool @as) {

         // The key check runs only while no key has been accepted yet, so a later null or invalid
         // key does not clear an earlier success.
         if(y != null && LiveControlHelper.licensed==false) {
            LiveControlHelper.licensed = IsValidKey(y);
         }

         if((n is Briderix.PowerWEB.FileUpload.UploadManager) == false) @as = true;
         @as = PostBackHelpers.debugEnabled;
         // The flag is replaced by PostBackHelpers.debugEnabled just before this test.
         // LicenseManager validation therefore runs exactly when no key was accepted and that
         // debug flag is off, and a failure there throws out of the constructor.
         if(LiveControlHelper.licensed == false && @as != true) ValidateLicense((Control)n);

         // Fixed at construction; IsDesignTime reports it.
         if(System.ComponentModel.LicenseManager.UsageMode == LicenseUsageMode.Designtime) isDesignTime = true;

         viewState = o;
         events = p;
         context = x;

         // Both buffers start empty, and writes go to the main buffer until UseTemp is set.
         bufferedWriter = new System.IO.StringWriter();
         tempWriter = new System.IO.StringWriter();
         currentWriter = bufferedWriter; 

         liveControl = n;
         if(liveControl is System.Web.UI.WebControls.WebControl) {
            webControl = (WebControl)liveControl;
            controlStyle = webControl.ControlStyle;
         }
      }

      internal bool IsDesignTime { get { return isDesignTime; } }

      /// <summary>
      /// Switching the flag redirects later Write* output without moving text already written. For
      /// example, set UseTemp true, write, then set it false: the text stays in TempBufferedScript.
      /// </summary>
      internal bool UseTemp { get { return useTemp; } set {		
			useTemp = value; if(useTemp) currentWriter = tempWriter; else currentWriter = bufferedWriter; } }		

      /// <summary>
      /// Stored in Session under a fixed key so it survives between callbacks of the same session.
      /// Any failure reading or writing Session, such as a null page before InitializePage or
      /// sessions being disabled, is swallowed; the getter then returns -1 and the setter does
      /// nothing.
      /// </summary>
      internal int CallbackNumber {
         get { 
            object o = null;

            try{o = page.Session["CallbackNumber"];}
            catch{}

            if(o != null) return (int)o;
            else return -1;
         } 
         set { 
            try { page.Session["CallbackNumber"] = value; }
            catch {}
         }
      }

      internal int PreviousCallbackNumber { 
         get { return previousCallbackNumber; } set { previousCallbackNumber = value; }
      }

      internal string StyleControlID { get { return styleControlId; } set { styleControlId = value; } }

      /// <summary>
      /// Must run once the control sits on a page, because it caches the page and reads request
      /// values. Everything after the event-validation block sits in one try whose catch discards
      /// all exceptions, so a failure partway leaves later steps, such as the PreRender hook,
      /// unregistered.
      /// </summary>
      internal void InitializePage(HttpContext httpContext, System.EventArgs e) {

         page = ((Control)liveControl).Page;

         // Registering an empty startup script under a fixed key marks the page as processed, so
         // the event-validation change happens once per page even with several live controls. The
         // property is found by reflection, so a page type without EnableEventValidation is left
         // unchanged.
         if(ClientScriptHelper.IsStartupScriptRegistered((Control)liveControl, PostBackHelpers.EventValidation2005Key) == false) {
            try {
               System.Reflection.PropertyInfo eventValidation = page.GetType().GetProperty("EnableEventValidation");
               if(eventValidation != null) {
                  object enabled = eventValidation.GetValue(page, null);
                  if(enabled != null && (bool)enabled == true) {
                     eventValidation.SetValue(page, false, null);
                  }
               }
            } catch {}
            ClientScriptHelper.RegisterStartupScriptBlock((Control)liveControl, PostBackHelpers.EventValidation2005Key, "");
         }

         try {
            if(page.Request != null) {

               // The browser type resolves once, and a posted hidden field, written by OnPreRender
               // on the previous render, takes precedence over user-agent detection. Enum.Parse
               // ignores case here and throws on an unknown name, which the outer catch absorbs.
               if(this.BrowserType == Briderix.PowerWEB.FileUpload.BrowserType.NotSet) {
                  if(page.Request[PostBackHelpers.BrowserTypeKey] == null) this.DetectBrowser();
                  else this.BrowserType =(Briderix.PowerWEB.FileUpload.BrowserType)Enum.Parse(typeof(Briderix.PowerWEB.FileUpload.BrowserType), page.Request[PostBackHelpers.BrowserTypeKey], true);
               }

               if(page.Request[PostBackHelpers.CallbackTypeKey] != null) {
                  this.CallbackType =(Briderix.PowerWEB.FileUpload.CallbackType)Enum.Parse(typeof(Briderix.PowerWEB.FileUpload.CallbackType), page.Request[PostBackHelpers.CallbackTypeKey], true);
               }

               // The posted callback flag is trusted this early only when the control cannot rely
               // on view state or uses the Flash transport. That means view state off on the
               // control or page, a control that is not a WebControl, or a cookieless session.
               // Other cases are decided later by DetectCallback, which also requires a postback.
               if(((Control)liveControl).EnableViewState == false || liveControl is System.Web.UI.WebControls.WebControl == false || ((Control)liveControl).Page.Session.IsCookieless == true || ((Control)liveControl).Page.EnableViewState == false || liveControl.CallbackType ==Briderix.PowerWEB.FileUpload.CallbackType.Flash){
                  if(page.Request[PostBackHelpers.CallbackKey] == "true") { IsCallback = true; }
               }
            }

            // IsDynamicLoad lives in view state and defaults to true, so a first, non-postback
            // request records false.
            if(page.IsPostBack == false) IsDynamicLoad = false;

            // Setting this app key to "true" in any letter case stops the helper from subscribing
            // to page errors, leaving them to normal ASP.NET handling.
            string disableSetting = ConfigurationSettings.AppSettings["Briderix.PowerWEB.LiveControls.DisableExceptionHandling"];
            bool handleErrors = true;
            if(disableSetting != null && disableSetting.ToLower() == "true") handleErrors = false;
            if(handleErrors == true) page.Error += new System.EventHandler(this.OnPageError);

            page.PreRender += new System.EventHandler(this.OnPreRender);

         } catch(Exception) {}
      }

      /// <summary>
      /// Acts only during callbacks; normal requests return at once and keep default error
      /// handling. With a null argument the error comes from Server.GetLastError, which is the path
      /// taken from OnPageError.
      /// </summary>
      internal void HandleException(System.Exception exception) 
      {
         if(!liveControl.IsCallback) return;

         System.Exception error = null;
         if(exception!=null) error = exception;
         else 
         {
            error = page.Server.GetLastError().GetBaseException();
         }

         if(error == null) 
         {
            return;
         }

         // The posted target ID picks how the error is reported; without it, or when it names no
         // control, the original exception is rethrown.
         string targetId = page.Request[PostBackHelpers.NETTargetKey];

         if(targetId == null) throw error;

         Control target = page.FindControl(targetId);

         if(target == null) throw error;

         // Errors whose target is an UploadManager are wrapped in CallbackException and thrown.
         if(target is Briderix.PowerWEB.FileUpload.UploadManager) throw new 
         Briderix.PowerWEB.FileUpload.CallbackException(error);

         // The target's ErrorBehavior decides the outcome. ShowAlert wraps the error and throws it
         // after the try, Eat returns silently, ShowInBrowser writes the error page, and Default
         // replaces the response with a JavaScript alert of the handler's ErrorMessage and ends
         // the request. Only ShowAlert reaches the throw, because every other path returns at the
         // null check.
         if(ControlReflection.ImplementsLiveCallbackHandler(target)) 
         {
            Briderix.PowerWEB.FileUpload.CallbackException callbackException = null;
            try 
            {
               Briderix.PowerWEB.FileUpload.ILiveCallbackHandler handler =
               (Briderix.PowerWEB.FileUpload.ILiveCallbackHandler) target;

               if(handler.ErrorBehavior == Briderix.PowerWEB.FileUpload.ErrorBehavior.ShowAlert) 
               {
                  callbackException = new Briderix.PowerWEB.FileUpload.CallbackException(error);
               }

               if(handler.ErrorBehavior == Briderix.PowerWEB.FileUpload.ErrorBehavior.Eat) {
                  return; 
               }

               if(handler.ErrorBehavior == Briderix.PowerWEB.FileUpload.ErrorBehavior.ShowInBrowser) {
                  this.WriteErrorPage(target, error);
               }

               if(handler.ErrorBehavior == Briderix.PowerWEB.FileUpload.ErrorBehavior.Default) {
                  target.Page.Response.Clear();
                  string script = "alert(\"" + handler.ErrorMessage + "\");";
                  target.Page.Response.Write(script);
                  HttpContext.Current.ApplicationInstance.CompleteRequest();
                  try {
                     target.Page.Response.End(); 
                  } catch {}
               }

               if(callbackException == null) return;
            } catch {}

            if(callbackException != null) throw callbackException;
         }

         // Targets that are not live callback handlers fall back to an error page rendered through
         // the first control CollectControls returns. An empty list writes nothing, and the method
         // simply returns.
         ArrayList ctrls = PostBackHelpers.CollectControls( page, null, true, false, false);

         if(ctrls.Count > 0) 
         {
            this.WriteErrorPage((Control) ctrls[0], error);
         }
      }

      internal void OnPageError(Object sender, System.EventArgs e) 
      {
         this.HandleException(null);
      }

      /// <summary>
      /// Wraps the HTML error page in a document.write statement for the callback's client side.
      /// Message, path and stack trace are HTML-encoded first, then every double quote becomes a
      /// single quote so the markup fits inside the double-quoted script string. With the IFrame
      /// transport the script runs inside the hidden frame, so it writes into the parent window's
      /// document instead.
      /// </summary>
      private void WriteErrorPage(Control target, Exception error) {

         target.Page.Response.Clear();

         string html = this.BuildErrorHtml(HttpUtility.HtmlEncode(error.Message), error.GetType().ToString(), HttpUtility.HtmlEncode(target.Page.Request.Path), HttpUtility.HtmlEncode(error.StackTrace) );
         html = html.Replace("\"", "'");

         string script = "";
         if(this.CurrentCallback == Briderix.PowerWEB.FileUpload.CallbackType.IFrame) {
            script = "window.parent.document.write(\"" + PostBackHelpers.EncodeScriptString(html, false) + "\");";
         }
         else {
            script = "document.write(\"" + PostBackHelpers.EncodeScriptString(html, false) + "\");";
         }

         target.Page.Response.Write(script);
         System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
         target.Page.Response.End();
      }

      /// <summary>
      /// Builds a page laid out like the standard ASP.NET error screen, with labels from
      /// ResourceHelper. Arguments are inserted as given, so message, path and stack trace must
      /// already be HTML-encoded, as WriteErrorPage does; typeName is inserted unencoded.
      /// </summary>
      internal string BuildErrorHtml(string message, string typeName, string path, string stackTrace) {

         string html = "<html>";
         html+= "<head>";
         html+= "<title>" + message + "</title>";
         html+= "<style>";
         html+= "body {font-family:'Verdana';font-weight:normal;font-size: .7em;color:black;}"; 
         html+= "p {font-family:'Verdana';font-weight:normal;color:black;margin-top: -5px}"; 
         html+= "b {font-family:'Verdana';font-weight:bold;color:black;margin-top: -5px}"; 
         html+= "H1 { font-family:'Verdana';font-weight:normal;font-size:18pt;color:red }"; 
         html+= "H2 { font-family:'Verdana';font-weight:normal;font-size:14pt;color:maroon }"; 
         html+= "pre {font-family:'Lucida Console';font-size: .9em}";
         html+= "</style>";
         html+= "</head>";

         html+= "<body bgcolor='white'>";

         html+= "<span><H1>" + ResourceHelper.GetLocalizedString("ServerErrorIn") + " '" + path + "' " + 
         ResourceHelper.GetLocalizedString("Application")+ ".<hr width=100% size=1 color=silver></H1>";

         html+= "<h2> <i>" + message + "</i> </h2></span>";

         html+= "<font face='Arial, Helvetica, Geneva, SunSans-Regular, sans-serif '>";

         html+= "<b> " + ResourceHelper.GetLocalizedString("Description") + ": </b>" +
         ResourceHelper.GetLocalizedString("UnhandledExceptionWeb") + " " + 
         ResourceHelper.GetLocalizedString("PleaseReviewStackTrace") + "" ;
         html+= "<br><br>";

         html+= "<b> " + ResourceHelper.GetLocalizedString("ExceptionDetails") + ": </b>" + typeName + ": " + message + "<br><br>";

         html+= "<b>" + ResourceHelper.GetLocalizedString("SourceError") + ":</b> <br><br>";

         html+= "<table width=100% bgcolor='#ffffcc'>";
         html+= "<tr>";
         html+= "<td>";
         html+= "<code>";
         html+= ResourceHelper.GetLocalizedString("UnhandledExceptionWeb") + " " + 
         ResourceHelper.GetLocalizedString("InformationRegardingOrigin") + " ";
         html+= "</code>";
         html+= "</td>";
         html+= "</tr>";
         html+= "</table>";
         html+= "<br>";

         html+= "<b>" + ResourceHelper.GetLocalizedString("StackTrace") + ":</b> <br><br>";

         html += "<table width=100% bgcolor='#ffffcc'>";
         html += "<tr>";
         html += "<td>";
         html+= "<code><pre>" + stackTrace + "</pre></code>";
         html += "</td>";
         html += "</tr>";
         html += "</table>";
         html+= "<br>";

         html+= "</font>";

         html+= "</body>";

         html+= "</html>";

         return html;
      }

      /// <summary>
      /// A request counts as a callback only when it is a postback and carries the callback key
      /// with the exact lowercase value "true". Once set, nothing here resets IsCallback to false.
      /// </summary>
      internal void DetectCallback()
      {
         if(page.IsPostBack && page.Request[PostBackHelpers.CallbackKey] == "true") IsCallback = true;
      }

      /// <summary>
      /// Copies VisibleHold back into Visible. IsLive is turned off around the assignment so the
      /// Visible setter does not queue a display script, then restored, and the callback flag is
      /// rechecked. The savedState argument is not read.
      /// </summary>
      internal void RestoreVisibility(Object savedState) 
      {
         bool wasLive = IsLive;
         IsLive = false;

         this.Visible = this.VisibleHold;

         IsLive = wasLive;
         this.DetectCallback();
      }

      /// <summary>
      /// Main load step: it initializes the page lazily and forces uplevel rendering for the listed
      /// non-IE browsers. A normal request then emits the client library and its globals, while a
      /// callback rolls the session callback number forward.
      /// </summary>
      internal void OnLoad(System.EventArgs e) 
      {
         if(this.page == null && ((Control)liveControl).Page != null) 
               InitializePage(context, new System.EventArgs());

         if(this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.Mozilla ||
         this.liveControl.BrowserType == Briderix.PowerWEB.FileUpload.BrowserType.Netscape6 ||
         this.liveControl.BrowserType == Briderix.PowerWEB.FileUpload.BrowserType.Opera ||
         this.liveControl.BrowserType == Briderix.PowerWEB.FileUpload.BrowserType.Safari ||
         this.liveControl.BrowserType == Briderix.PowerWEB.FileUpload.BrowserType.Galeon ||
         this.liveControl.BrowserType == Briderix.PowerWEB.FileUpload.BrowserType.Konqueror) 
         {
            // Setting ClientTarget to uplevel makes ASP.NET render for an uplevel browser
            // regardless of the detected browser capabilities.
            page.ClientTarget = "uplevel";
         }

         if(this.IsCallback == false) this.DetectCallback();

         object moduleException =  page.Request[PostBackHelpers.ModuleExceptionKey];
         // A string posted under the module-exception key is raised here as an exception carrying
         // that text.
         if(moduleException != null && moduleException is string) throw new System.NullReferenceException((string) moduleException);

         // Script registration is guarded by fixed keys, so with several live controls on a page
         // the library, globals and page key are emitted once, by the first control to reach this
         // point.
         if(IsCallback == false){
            if(ClientScriptHelper.IsClientScriptBlockRegistered((Control)liveControl, "pwdynamicvalidation") == false){
               // With DynamicValidation on, one RequiredFieldValidator is added as a child of the
               // first such control; the empty script block under pwdynamicvalidation only records
               // that this was done.
               if( liveControl.DynamicValidation ) {
                  RequiredFieldValidator validator = new RequiredFieldValidator();
                  ((Control)liveControl).Controls.Add(validator);
                  ClientScriptHelper.RegisterClientScriptBlock((Control)liveControl, "pwdynamicvalidation", "");
               }
            }

            if(ClientScriptHelper.IsClientScriptBlockRegistered((Control)liveControl, "pwScript") == false) {

               System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

               string includes = "<script type=\"text/javascript\">var pwBaseResourcePath = '" + PostBackHelpers.GetScriptsDirectory() + "';</script>";

               includes += "<script src = \"" + PostBackHelpers.GetScriptUrl("pw_scripts.js", "pw_scripts_" + version + ".js") + "\" type=\"text/javascript\"></script>";

               string script = includes;
               // The globals block sets pwIsInitialized to false first and to true as its last
               // statement, so a failure partway through leaves the flag false on the client. It
               // also alerts the localized scripts-not-found text when pwDiagnosticMode is
               // undefined.
               script += "<script type=\"text/javascript\">//<![CDATA["+Environment.NewLine;
               script += "pwIsInitialized = false;"+Environment.NewLine;
               script += "pwErrNoFlash = \"" + ResourceHelper.GetLocalizedString("NoFlashError") + "\";"+Environment.NewLine;

               string scriptNotFoundException = ResourceHelper.GetLocalizedString("ScriptsNotFoundException");
               script += "if(typeof(pwDiagnosticMode) == 'undefined')alert('" + scriptNotFoundException + "');"+Environment.NewLine;

               string physicalPath = page.Server.MapPath(page.Request.Url.LocalPath);
               string physicalFileName = new System.IO.FileInfo(physicalPath).Name;

               // The last URL segment is the page file name; for /app/sub/page.aspx it is
               // page.aspx.
               string pageBase = page.Request.Url.Segments[page.Request.Url.Segments.Length - 1]; 

               string scheme = page.Request.Url.Scheme + "://";
               string host = page.Request.Url.Host;
               if(page.Request.Url.Port != 80) host += ":" + page.Request.Url.Port.ToString();

               script += "var pwServer = '" + scheme + host + "';"+Environment.NewLine;
               script += "var pwPageBase = '" + pageBase + "';"+Environment.NewLine;
               script += "var pwEventSrcKey = '" + PostBackHelpers.EventSrcKey + "';"+Environment.NewLine;
               script += "var pwEventTargetKey = '" + PostBackHelpers.EventTargetKey + "';"+Environment.NewLine;
               script += "var pwEventArgsKey = '" + PostBackHelpers.EventArgsKey + "';"+Environment.NewLine;
               script += "var pwCallbackKey = '" + PostBackHelpers.CallbackKey + "';"+Environment.NewLine;
               script += "var pwCallbackTypeKey = '" + PostBackHelpers.CallbackTypeKey + "';"+Environment.NewLine;
               script += "var pwViewStateKey = '" + PostBackHelpers.ViewStateKey + "';"+Environment.NewLine;
               script += "var pwViewStateDelimiter = '" + PostBackHelpers.ViewStateDelimiter + "';"+Environment.NewLine;
               script += "var pwCallbackNumberKey = '" + PostBackHelpers.CallbackNumberKey + "'"+Environment.NewLine;
               script += "var pwArrGrids = new Array();"+Environment.NewLine;

               // Element 0 holds quoted client IDs and element 1 the matching quoted group names,
               // so both drop straight into JavaScript Array constructors.
               string[] validatorIds = this.GetValidationTargets();
               script += "var pwArrValidators = new Array(" + validatorIds[0] + ");"+Environment.NewLine;
               script += "var pwArrValidationGroups = new Array(" + validatorIds[1] + ");"+Environment.NewLine;

               script += "var pwArrSources = pwGetScriptSources();"+Environment.NewLine;

               script += "var pwCallbackType = '" + this.liveControl.CallbackType + "';"+Environment.NewLine;
               // GetHashCode of an enum value is its underlying integer, so the client request
               // manager receives the browser type as a number.
               script += "var pwManager = new pwRsRequestManager(" + this.liveControl.BrowserType.GetHashCode() + ");"+Environment.NewLine;

               script += "var pwUsingServerViewState = false;"+Environment.NewLine;

               // A posted key is kept only if it has the length of a dash-free GUID, 32
               // characters, and holds only word characters. Stripping non-word characters changes
               // the length when any are present. A 36-character dashed GUID, for example, fails
               // the length check and is replaced.
               if(page.IsPostBack && page.Request["pwPageKey"] != null) {
                  pageKey = page.Request["pwPageKey"];

                  string sampleKey = Guid.NewGuid().ToString().Replace("-", ""); 	
                  string wordKey = Regex.Replace(pageKey, "\\W*", "");

                  if(wordKey.Length != pageKey.Length || pageKey.Length != sampleKey.Length) 
                  {
                     pageKey = "";
                  }
               }
               else if(context.Items[PostBackHelpers.PageKey] != null) 
               {
                  pageKey = (string)context.Items[PostBackHelpers.PageKey];
               }

               // An empty key here means no acceptable posted or shared key was found, so a fresh
               // dash-free GUID is generated.
               if(pageKey == "") {
                  pageKey = Guid.NewGuid().ToString().Replace("-", ""); 	
               }

               // Storing the key in HttpContext.Items makes it visible to later controls, but only
               // within the same request.
               context.Items[PostBackHelpers.PageKey] = pageKey;

               script += "pwIsInitialized = true;"+Environment.NewLine;
               script += "//]]></script>";

               ClientScriptHelper.RegisterHiddenFieldScript((Control)liveControl, "pwPageKey", pageKey);
               ClientScriptHelper.RegisterClientScriptBlock((Control)liveControl, "pwScript", script);

               // A full page load resets the session callback counter to -1, the same value the
               // getter reports when nothing is stored.
               this.CallbackNumber = -1;
            }

            if(ClientScriptHelper.IsClientScriptBlockRegistered((Control)liveControl, "pwDebugScript") == false) {

               // Diagnostic mode is switched on in the browser when this app key equals "true" in
               // any case; the pwDebugScript key limits it to one block per page.
               string debugSetting = ConfigurationSettings.AppSettings["Briderix.PowerWEB.LiveControls.Debug"];
               if(debugSetting != null && debugSetting.ToLower() == "true") {
                  string debugScript = "<script type=\"text/javascript\">"+Environment.NewLine;
                  debugScript += "pwDiagnosticMode = true;"+Environment.NewLine;
                  debugScript += "</script>"+Environment.NewLine;

                  ClientScriptHelper.RegisterStartupScriptBlock((Control)liveControl, "pwDebugScript", debugScript);
               }
            }
         }
         else {

            // During a callback the stored number becomes PreviousCallbackNumber and the posted
            // one replaces it; stored 4 and posted 5 give previous 4 and current 5.
            // Convert.ToInt32 throws on a non-numeric value.
            string callbackNumber = page.Request[PostBackHelpers.CallbackNumberKey];
            if(callbackNumber != null) {
                this.previousCallbackNumber = this.CallbackNumber;
                this.CallbackNumber = Convert.ToInt32(callbackNumber);
            }
         }
      }

      /// <summary>
      /// Builds two comma-joined JavaScript literal lists from the controls CollectControls finds.
      /// One holds client IDs of controls whose CausesValidation property is true; the other holds,
      /// in matching positions, their ValidationGroup, or '' when that property is missing or not a
      /// string. For controls a and b, where only a has group g, the result is "'a','b'" and
      /// "'g',''"; with no matches both strings are empty.
      /// </summary>
      internal string[] GetValidationTargets() {

         string clientIds = "";
         string groups = "";
         System.Collections.ArrayList ctrls = new System.Collections.ArrayList();
         ctrls = PostBackHelpers.CollectControls(page, ctrls, true, false, false);

         System.Reflection.PropertyInfo property = null;
         foreach(Control ctrl in ctrls) {

            bool found = false;
            // Properties are looked up by reflection, so any control type exposing
            // CausesValidation counts, not only the framework's button types.
            property = ctrl.GetType().GetProperty("CausesValidation");
            if(property != null) {
               object value = property.GetValue(ctrl, null);
               if(value != null && value is bool && (bool) value == true) {
                  clientIds = clientIds + "'" + ctrl.ClientID + "',";
                  found = true;
               }
            }

            if(found == true) {
               property = ctrl.GetType().GetProperty("ValidationGroup");
               if(property != null) {
                  object value = property.GetValue(ctrl, null);
                  if(value != null && value is string)
                     groups = groups + "'" + (string)value + "',";
                  else
                     groups = groups + "'',"; 
               }
               else {
                  groups = groups + "'',";
               }
            }
         }

         // Trimming the final comma keeps each list valid inside new Array(...).
         if(clientIds != "") clientIds = clientIds.Substring(0, clientIds.Length - 1);
         if(groups != "") groups = groups.Substring(0, groups.Length - 1);

         return new string[]{clientIds, groups};
      }

      /// <summary>
      /// Replaces each listed HTML entity with a numbered placeholder #pwentN#, where N is its
      /// index in the array, so &amp;lt; becomes #pwent8#. Replacement runs in array order over the
      /// whole string.
      /// </summary>
      internal string EscapeEntities(string script) { 

         string[] entities = new string[]{"&quot;", "&ldquo;", "&lsaquo;", 
         "&lsquo;", "&rdquo;", "&rsaquo;", "&rsquo;", "&nbsp;", "&lt;", "&gt;"};

         for(int i = 0; i < entities.Length; i++) {
            string placeholder = "#pwent" + i + "#";
            script = script.Replace(entities[i], placeholder);
         }
         return  script;
      }

      internal string InvokeSaveViewState() {

         string state = "";
         try {
            System.Reflection.MethodInfo method = PostBackHelpers.FindMethod(page.GetType(), "SaveViewState");
            if(method != null) {
               method.Invoke(this.page, null);
            }
         } catch {}

         return state;
      }

      /// <summary>
      /// Obtains the current view-state string during a callback by driving the page's non-public
      /// state methods through reflection. When the page type has SavePageViewState, the hidden
      /// fields are rendered through OnFormRender into a private writer, and the private
      /// _fOnFormRenderCalled field is then set back to false. Otherwise SaveAllState and
      /// RenderViewStateFields are used. The markup goes through ExtractViewStateValue, and
      /// exceptions are swallowed.
      /// </summary>
      internal string GetPageViewState() {
         string html = "";

         try {
            System.Reflection.MethodInfo method = PostBackHelpers.FindMethod(page.GetType(), "SavePageViewState");
            if(method != null) {
               method.Invoke(this.page, null);

               method = PostBackHelpers.FindMethod(page.GetType(), "OnFormRender");
               if(method != null) {
                  System.IO.StringWriter stringWriter = new System.IO.StringWriter();
                  System.Web.UI.HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
                  object[] args = new object[]{htmlWriter, ""};
                  method.Invoke(this.page, args);
                  html = stringWriter.ToString();
               }

               System.Reflection.FieldInfo renderCalled = PostBackHelpers.FindField(page.GetType(), "_fOnFormRenderCalled");
               if(renderCalled != null) {
                  renderCalled.SetValue(this.page, false);
               }

               if(html.Length > -1) return ExtractViewStateValue(html);
            }
            else {

               method = PostBackHelpers.FindMethod(page.GetType(), "SaveAllState");
               if(method != null) {
                  method.Invoke(this.page, null);
               }
               method = PostBackHelpers.FindMethod(page.GetType(), "RenderViewStateFields");
               if(method != null) {
                  System.IO.StringWriter stringWriter = new System.IO.StringWriter();
                  System.Web.UI.HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
                  object[] args = new object[]{htmlWriter};
                  method.Invoke(this.page, args);
                  html = stringWriter.ToString();
                  if(html.Length > -1) return ExtractViewStateValue(html);
               }
            }
         } catch{}

         return html;
      }

      /// <summary>
      /// Pulls the value attribute out of the first tag that mentions __VIEWSTATE by splitting on
      /// '&gt;', then on spaces, then on double quotes. For name="__VIEWSTATE" value="abc", the
      /// part value="abc" splits into value=, abc and an empty string, so abc is returned. A
      /// missing field or any exception gives an empty string.
      /// </summary>
      internal string ExtractViewStateValue( string html) {

         try {

            html = html.Trim();
            string[] tags = html.Split('>');
            foreach(string tag in tags) {
               if(tag.IndexOf("__VIEWSTATE") > -1) {
                  string[] parts = tag.Split(' ');
                  foreach(string part in parts) {
                     if(part.IndexOf("value") == 0) {

                        string[] quoted = part.Split('"');
                        if(quoted.Length >= 2) {

                           return  quoted[1];
                        }
                     }
                  }
               }
            }
         } catch {}
         return "";
      }

      /// <summary>
      /// Runs once per request for all live controls: the first call registers an empty block under
      /// PreRenderKey, and later calls return at the guard.
      /// </summary>
      internal void OnPreRender(Object sender, System.EventArgs e) {

         if(ClientScriptHelper.IsClientScriptBlockRegistered((Control)liveControl, PostBackHelpers.PreRenderKey) == true) return;
         ClientScriptHelper.RegisterClientScriptBlock((Control)liveControl, PostBackHelpers.PreRenderKey, " ");

         try {
            // The first list, gathered with the same CollectControls arguments as
            // GetValidationTargets, has each control's actual visibility saved in VisibleHold and
            // Visible forced to true in its view state; RestoreVisibility copies it back. The
            // second list, gathered with different flags, is what gets pre-rendered and updated
            // during a callback.
            System.Collections.ArrayList validators = new System.Collections.ArrayList();
            validators = PostBackHelpers.CollectControls(page, validators, true, false, false);

            System.Collections.ArrayList controls = new System.Collections.ArrayList();
            controls = PostBackHelpers.CollectControls(page, controls, false, true, true);
            StateBag controlViewState = null;

            foreach(Control ctrl in validators) {
               if(ctrl is System.Web.UI.WebControls.WebControl) {
                  controlViewState = (StateBag) PostBackHelpers.GetPropertyValue(ctrl, "ViewState");
                  if(controlViewState != null) {
                     controlViewState["VisibleHold"] = ctrl.Visible;
                     controlViewState["Visible"] = true;
                  }
               }
            }

            System.Reflection.MethodInfo method = null;
            object[] args;
            bool invokePreRender;
            Type controlType;
            string typeName, script, output, frameHtml, frameScript;
            HtmlGenericControl holder, browserField;

            if(this.liveControl.IsCallback) {

               // Buffering lets the response be cleared after the controls' pre-render code has
               // run, so only the callback payload is sent.
               page.Response.BufferOutput = true;

               foreach(Control ctrl in controls) {
                  if(ctrl.Visible == true) {
                     method = PostBackHelpers.FindMethod(ctrl.GetType(), "EnsureChildControls");
                     method.Invoke(ctrl, null);

                     // EnsureChildControls and OnPreRender are called through reflection because
                     // they are protected members of Control.
                     method = PostBackHelpers.FindMethod(ctrl.GetType(), "OnPreRender");
                     args = new object[]{e};
                     try {
                        invokePreRender=true;
                        controlType=ctrl.GetType();
                        typeName = controlType.Name;
                        // Walks up the base types until it reaches Object or a type named
                        // ScriptControlBase, and pre-render runs only when Object was reached. For
                        // a chain Button, WebControl, Control, Object the walk ends at Object and
                        // OnPreRender runs, while a control deriving from ScriptControlBase is
                        // skipped. Exceptions are caught per control, so one failure does not stop
                        // the rest.
                        do {
                           if(typeName.ToLower() == "object") break;
                           controlType = controlType.BaseType;
                           typeName = controlType.Name;
                        } while(typeName.ToLower() != "scriptcontrolbase");

                        invokePreRender = typeName.ToLower() == "object";
                        if(invokePreRender) method.Invoke(ctrl, args);

                     } catch(System.Exception) {}
                  }
               }

               // Discards whatever the page has written so far, so the response holds only the
               // callback payload.
               page.Response.Clear();

               string viewStateValue = GetPageViewState();

               script = "";
               // When the executing file differs from the requested file, as after
               // Server.Transfer, the client is sent to the executing path instead of receiving
               // updates.
               if(page.Request.CurrentExecutionFilePath != page.Request.FilePath) {

                  script = "document.location.href='" + page.Request.CurrentExecutionFilePath + "';";
               }
               else {

                  try {
                     // The payload is ordered as re-renders of flagged controls, then scripts of
                     // live controls with sound ones first, then the shared script, then a call
                     // that hands the new view state to the client. A failure in the first part
                     // leaves script empty, so the client still gets a response.
                     script = this.BuildUpdateScripts(controls) + this.BuildLiveControlScripts(validators) + this.GetSharedScript();

                     script += "pwUpdateViewState('" + viewStateValue + "');";

                  } catch(Exception) {}
               }

               output = "";
               // For the IFrame transport, line breaks are stripped so the script can later be
               // embedded in a single JavaScript string literal inside the frame page.
               if(this.liveControl.CallbackType == Briderix.PowerWEB.FileUpload.CallbackType.IFrame) {

                  script = script.Replace(@"\'", @"\\x27");
                  script = script.Replace(@"\""", "!)@(#*$&%"); 
                  script = script.Replace("!)@(#*$&%", @"\""");

                  script = PostBackHelpers.StripLineBreaks(script);
               }

               // The Flash transport gets a form-encoded body of two fields, script then
               // viewState. Entities and two percent patterns are replaced by placeholders, and
               // each plus sign becomes %2B so it is not decoded as a space; a+b, for example, is
               // sent as a%2Bb.
               if(this.liveControl.CallbackType == Briderix.PowerWEB.FileUpload.CallbackType.Flash) {

                  script = PostBackHelpers.StripLineBreaks(script);
                  script = EscapeEntities(script); 		
                  script = script.Replace("%\\\"", "#pwpercentatt#");
                  script = script.Replace("%;", "#pwpercentsty#");

                  output = "script=" + script.Replace("+", "%2B");
                  output += "&viewState=" + viewStateValue.Replace("+", "%2B");
               }
               else {
                  output = script;
               }

               // The IFrame response is a small HTML page whose script passes the payload and the
               // posted requestId to window.parent.pwInternalFrameCallback. Already-escaped quotes
               // are parked under a placeholder while bare double quotes are escaped, so the
               // payload fits in a double-quoted string. requestId goes through
               // EncodeScriptLiteral because it comes straight from the request.
               if(liveControl.CallbackType == Briderix.PowerWEB.FileUpload.CallbackType.IFrame) {

                  frameHtml = "<html><body><script type=\"text/javascript\">//<![CDATA["+Environment.NewLine;
                  frameScript = output.Replace("\\\"", "^&%^$%#$");
                  frameScript = frameScript.Replace("\"", "\\\"");
                  frameScript = frameScript.Replace("^&%^$%#$", "\\\"");
                  frameHtml += "window.parent.pwInternalFrameCallback(\"" + EncodeScriptLiteral(page.Request["requestId"]) + "\",\"" + frameScript + "\");";
                  frameHtml += "//]]></script></body></html>";
                  page.Response.Write(frameHtml);
               }
               else {
                  page.Response.Write(output);
               }

               // With DynamicValidation on, the client receives the validator client IDs and has
               // page validation switched off. On Internet Explorer it also reruns validator setup
               // after checking the validation script version.
               if(DynamicValidation == true) {
                  string validatorIds = this.GetValidatorIds();
                  string validatorScript= "";
                  if(validatorIds != "") {

                     validatorScript = "pwUpdateValidators('" + validatorIds + "');";
                     validatorScript += "Page_ValidationActive = false;";

                     validatorScript += "if (typeof(clientInformation) != \"undefined\" && clientInformation.appName.indexOf(\"Explorer\") != -1)";
                     validatorScript += "{";
                     validatorScript += "if (typeof(Page_ValidationVer) == \"undefined\")";
                     validatorScript += "alert(\"Unable to find script library 'WebUIValidation.js'. Try placing this file manually, or reinstall by running 'aspnet_regiis -c'.\");";
                     validatorScript += "else if (Page_ValidationVer != \"125\")";
                     validatorScript += "alert(\"This page uses an incorrect version of WebUIValidation.js.\");";
                     validatorScript += "else ";
                     validatorScript += "ValidatorOnLoad();";
                     validatorScript += "}";

                     page.Response.Write(validatorScript);
                  }
               }

               // CompleteRequest followed by Response.End stops further page processing once the
               // payload is written; Response.End raises ThreadAbortException, which the first
               // catch below rethrows.
               System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
               page.Response.End();

            }
            else {

               // On a normal render, each top-level HtmlForm without one gets a hidden input,
               // inside a hidden div, named by BrowserTypeKey and holding the browser type name.
               // InitializePage reads this field on the next postback instead of rerunning
               // detection.
               holder = null;
               foreach(Control child in this.page.Controls) {
                  if(child is HtmlForm) {

                     browserField = (HtmlGenericControl) child.FindControl(PostBackHelpers.BrowserTypeKey);

                     if(browserField == null) {

                        if(holder ==null) {
                           holder = new HtmlGenericControl("div");
                           holder.Attributes.Add("style", "display:none");
                        }

                        browserField = new HtmlGenericControl("input");
                        browserField.ID = PostBackHelpers.BrowserTypeKey;
                        browserField.Attributes.Add("type", "hidden");
                        browserField.Attributes.Add("name", PostBackHelpers.BrowserTypeKey);
                        browserField.Attributes.Add("value", this.BrowserType.ToString());

                        holder.Controls.Add(browserField);
                        child.Controls.Add(holder);
                     }
                  }
               } 
            }

         } catch(System.Threading.ThreadAbortException) {
            // Response.End's abort ends the page; Mono does not raise it again by itself.
            throw;
         } catch(System.Exception ex){ 
            // Other failures go to HandleException, which acts only on callbacks, so on normal
            // requests they go no further.
            this.HandleException(ex); 
         }
      }

      private static string EncodeScriptLiteral(string text) {
         if(text == null) return "";
         System.Text.StringBuilder builder = new System.Text.StringBuilder(text.Length);
         foreach(char c in text) {
            if((c < 128 && char.IsLetterOrDigit(c)) || c == '-' || c == '_' || c == '.') builder.Append(c);
            else builder.Append("\\u" + ((int)c).ToString("x4"));
         }
         return builder.ToString();
      }

      /// <summary>
      /// Returns the client IDs of every BaseValidator that CollectControls finds, joined by commas
      /// without quotes, for example v1,v2; the result is empty when there are none.
      /// </summary>
      private string GetValidatorIds() { 
         System.Collections.ArrayList ctrls = new System.Collections.ArrayList();
         ctrls = PostBackHelpers.CollectControls(page, ctrls, true, true, true);
         string ids = "";
         foreach(object ctrl in ctrls) 
         {
            if(ctrl is BaseValidator) {
               ids = ids + ((Control)ctrl).ClientID + ",";
            }
         }
         if(ids.Length > 0) ids = ids.Substring(0, ids.Length - 1);
         return ids;
      }

      /// <summary>
      /// Lets the owning control run the pre-render step directly; the once-per-request guard in
      /// OnPreRender still applies.
      /// </summary>
      internal void RaisePreRender(System.EventArgs e) 
      {
         this.OnPreRender(this, e);
      }

      /// <summary>
      /// The entry is set to null before removal; either way a later lookup of the key yields null.
      /// </summary>
      internal void RemovePageItem(string key) 
      {
         context.Items[key] = null; 
         context.Items.Remove(key);
      }

      /// <summary>
      /// Writes here swallow every exception, while GetPageValue lets them propagate.
      /// </summary>
      internal void SetPageValue(string key, object value) 
      {
         try {
           PostBackHelpers.SetPageValue(key, value, page);
         } catch{}
      }

      internal object GetPageValue(string key) 
      {
         return PostBackHelpers.GetPageValue(key, page);
      }

      /// <summary>
      /// Re-renders each WebControl whose LiveControlUpdate or PWCallbackUpdate attribute equals
      /// true in any case, and turns each render into a script that replaces that element by its
      /// client ID.
      /// </summary>
      private string BuildUpdateScripts(ArrayList controls) {

         string script = "";
         System.Web.UI.WebControls.WebControl updatable;
         string html;
         foreach(System.Web.UI.Control ctrl in controls) {

            if(ctrl is System.Web.UI.WebControls.WebControl) {
               updatable = (System.Web.UI.WebControls.WebControl) ctrl;

               if(string.Compare(updatable.Attributes["LiveControlUpdate"], "true", true) == 0 ||
               string.Compare(updatable.Attributes["PWCallbackUpdate"], "true", true) == 0) {
                  if(this.ShouldUpdate(updatable) == true) {
                     html = PostBackHelpers.RenderControlHtml(ctrl);
                     script += EncodeScriptFor(html, ctrl.ClientID);
                  }
               }
            }
         }
         return script;
      }

      private bool ShouldUpdate(WebControl ctrl) {

         return true;
      }

      /// <summary>
      /// Returns the per-request shared script only when some control already created it, since
      /// reading SharedScript directly would create an empty writer.
      /// </summary>
      private string GetSharedScript() 
      {
         if(this.context.Items[PostBackHelpers.SharedScriptWriterKey] == null) return "";
         return this.SharedScript.ToString();
      }

      /// <summary>
      /// Only controls that implement the live-control contract, are in a callback and are live
      /// contribute. Scripts from controls whose type name matches LiveSound come before all
      /// others, and list order is kept within each group.
      /// </summary>
      private string BuildLiveControlScripts(ArrayList controls) {
         string scripts = "", soundScripts = "";
         foreach(System.Web.UI.Control ctrl in controls) {
            if(ControlReflection.ImplementsLiveControl(ctrl) && ControlReflection.GetIsCallback(ctrl) && ControlReflection.GetIsLive(ctrl)) {
               if(ControlReflection.TypeNameMatches(ctrl, "LiveSound")) {
                  soundScripts += ControlReflection.InvokeGetScript(ctrl);
               }
               else {
                  scripts += ControlReflection.InvokeGetScript(ctrl);
               }
            }
         }
         return soundScripts+scripts;
      }

      /// <summary>
      /// Dispatches the client event named in the posted event-target field to the matching Raise
      /// method. Event arguments are the '@'-joined values built by the attributes
      /// AddClientAttributes writes: clientX@clientY for mouse events, keyCode@alt@ctrl@shift for
      /// key events. Location and key events are raised only when arguments were posted.
      /// </summary>
      internal void HandleClientEvents() {

         System.Web.HttpRequest request = page.Request;
         if(request[PostBackHelpers.EventTargetKey] == "GotFocus") RaiseGotFocus(new System.EventArgs());
         if(request[PostBackHelpers.EventTargetKey] == "LostFocus") RaiseLostFocus(new System.EventArgs());
         // A LiveImageButton never raises the plain Click here. LiveButton and LiveLinkButton turn
         // a posted Click into a LocationClick as well, when arguments are present.
         if(request[PostBackHelpers.EventTargetKey] == "Click" && !ControlReflection.TypeNameMatches(liveControl, "LiveImageButton")) RaiseClick(new System.EventArgs());
         if(request[PostBackHelpers.EventTargetKey] == "LocationClick" || (
            (ControlReflection.TypeNameMatches(liveControl, "LiveButton") || ControlReflection.TypeNameMatches(liveControl, "LiveLinkButton")) && 
             (request[PostBackHelpers.EventTargetKey] == "Click"))) {
             if(request[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseLocationClick(args);
             }
         }
         if(request[PostBackHelpers.EventTargetKey] == "ContextMenuChanged") {
             if(request[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseContextMenu(args);
             }
         }
         if(request[PostBackHelpers.EventTargetKey] == "DoubleClick") {
             if(request[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseDoubleClick(args);
             }
         }
         if(request[PostBackHelpers.EventTargetKey] == "HelpRequested") {
             if(request[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseHelpRequested(args);
             }
         }
         if(request[PostBackHelpers.EventTargetKey] == "MouseDown") {
             if(request[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseMouseDown(args);
             }
         }
         if(request[PostBackHelpers.EventTargetKey] == "MouseEnter") {
             if(request[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseMouseEnter(args);
             }
         }
         if(request[PostBackHelpers.EventTargetKey] == "MouseLeave") {
             if(request[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseMouseLeave(args);
             }
         }
         if(request[PostBackHelpers.EventTargetKey] == "MouseUp") {
             if(request[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseMouseUp(args);
             }
         }
         if(request[PostBackHelpers.EventTargetKey] == "KeyDown") {
             if(request[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.KeyEventArgs args = PostBackHelpers.ParseKeyEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseKeyDown(args);
             }
         }
         if(request[PostBackHelpers.EventTargetKey] == "KeyPress") {
             if(request[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.KeyEventArgs args = PostBackHelpers.ParseKeyEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseKeyPress(args);
             }
         }
         if(request[PostBackHelpers.EventTargetKey] == "KeyUp") {
             if(request[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.KeyEventArgs args = PostBackHelpers.ParseKeyEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseKeyUp(args);
             }
         }
      }

      /// <summary>
      /// Adds client-side attributes while the control renders, and affects only ILiveWebControl
      /// implementations. An ID attribute is written when the control has no server ID, so script
      /// can still find the element by its ClientID.
      /// </summary>
      internal void AddClientAttributes(HtmlTextWriter writer) {

         if(this.liveControl is Briderix.PowerWEB.FileUpload.ILiveWebControl) {

            if(((Control)liveControl).ID == null) {
               writer.AddAttribute("ID", ((Control)this.liveControl).ClientID);
            }

            // A set Top or Left switches the element to absolute positioning; any existing
            // position, top or left entries are removed first so each appears once.
            if(((Briderix.PowerWEB.FileUpload.ILiveWebControl)this.liveControl).Top != Unit.Empty || 
            ((Briderix.PowerWEB.FileUpload.ILiveWebControl)this.liveControl).Left != Unit.Empty) {
                RemoveStyleProperty("position");
                ((WebControl)this.liveControl).Style.Add("position", "absolute");
            }

            if(((Briderix.PowerWEB.FileUpload.ILiveWebControl)this.liveControl).Top != Unit.Empty) {
                RemoveStyleProperty("top");
                ((WebControl)this.liveControl).Style.Add("top", ((Briderix.PowerWEB.FileUpload.ILiveWebControl)this.liveControl).Top.ToString());
            }

            if(((Briderix.PowerWEB.FileUpload.ILiveWebControl)this.liveControl).Left != Unit.Empty) {
                RemoveStyleProperty("left");
                ((WebControl)this.liveControl).Style.Add("left", ((Briderix.PowerWEB.FileUpload.ILiveWebControl)this.liveControl).Left.ToString());
            }

            // Browsers other than IE show a disabled control through grey text. VisibleHold false
            // hides the element with display none but still renders it, so a later callback can
            // show it.
            if(!((WebControl)liveControl).Enabled && this.liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE)
               writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "#ACA899");

            if(!VisibleHold)
               writer.AddStyleAttribute("display", "none");

            // Each client event attribute is emitted only when a server handler is registered for
            // it, so controls without handlers trigger no callbacks. Coordinates are sent as
            // clientX@clientY, and the context-menu and double-click handlers return false to stop
            // the browser's default action.
            if(events[contextMenuEvent] != null) 
               writer.AddAttribute("oncontextmenu", BuildCallbackScript("ContextMenuChanged", "event.clientX + '@' + event.clientY") + "return false;");

            if(events[gotFocusEvent] != null) 
               writer.AddAttribute("onfocus", BuildCallbackScript("GotFocus","''"));

            // IE-family browsers get onfocusout, onmouseenter and onmouseleave; other browsers get
            // the onblur, onmouseover and onmouseout equivalents.
            if(events[lostFocusEvent] != null) 
               if(this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5 ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac)
                  writer.AddAttribute("onfocusout", BuildCallbackScript("LostFocus","''"));
               else
                  writer.AddAttribute("onblur", BuildCallbackScript("LostFocus","''"));

            if(events[clickEvent] != null && !ControlReflection.TypeNameMatches(this.liveControl, "LiveImageButton")) 
               writer.AddAttribute("onclick", BuildCallbackScript("Click","''"));

            if(events[locationClickEvent] != null && !ControlReflection.TypeNameMatches(this.liveControl, "LiveImageButton")) 
               writer.AddAttribute("onclick", BuildCallbackScript("LocationClick", "event.clientX + '@' + event.clientY"));

            if(events[doubleClickEvent] != null) 
               writer.AddAttribute("ondblclick", 
                  BuildCallbackScript("DoubleClick", "event.clientX + '@' + event.clientY") + "return false;");

            if(events[mouseDownEvent] != null) 
               writer.AddAttribute("onmousedown", BuildCallbackScript("MouseDown", "event.clientX + '@' + event.clientY"));

            if(events[mouseEnterEvent] != null) 
               if(this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5 ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac)
                  writer.AddAttribute("onmouseenter", BuildCallbackScript("MouseEnter", "event.clientX + '@' + event.clientY"));
               else
                  writer.AddAttribute("onmouseover", BuildCallbackScript("MouseEnter", "event.clientX + '@' + event.clientY"));

            if(events[mouseLeaveEvent] != null) 
               if(this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5 ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac)
                  writer.AddAttribute("onmouseleave", BuildCallbackScript("MouseLeave", "event.clientX + '@' + event.clientY"));
               else
                  writer.AddAttribute("onmouseout", BuildCallbackScript("MouseLeave", "event.clientX + '@' + event.clientY"));

            if(events[mouseUpEvent] != null) 
               writer.AddAttribute("onmouseup", BuildCallbackScript("MouseUp", "event.clientX + '@' + event.clientY"));

            // Outside the IE family there is no onhelp attribute, so help detection and the
            // key-down callback are merged into one onkeydown handler, with
            // pwCheckMozillaHelpRequested running first.
            bool checkMozillaHelp = false, mozillaKeyDown = false;
            if(events[helpEvent] != null) 
               if(this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5 ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac)
                  writer.AddAttribute("onhelp", BuildCallbackScript("HelpRequested", "event.clientX + '@' + event.clientY"));
               else
                  checkMozillaHelp = true;

            if(events[keyDownEvent] != null) 
               if(this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5 ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac)
               writer.AddAttribute("onkeydown",
                  BuildCallbackScript("KeyDown", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey"));
               else
                  mozillaKeyDown = true;

            if(checkMozillaHelp || mozillaKeyDown) {

               string keyDownScript = ""; 
               if(checkMozillaHelp) keyDownScript += "pwCheckMozillaHelpRequested(event);";
               if(mozillaKeyDown) 
                  keyDownScript += BuildCallbackScript("KeyDown", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey");
               writer.AddAttribute("onkeydown", keyDownScript);
            }

            if(events[keyPressEvent] != null) 
               writer.AddAttribute("onkeypress", BuildCallbackScript("KeyPress", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey"));

            if(events[keyUpEvent] != null) 
               writer.AddAttribute("onkeyup", BuildCallbackScript("KeyUp", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey"));
         }
      }

      /// <summary>
      /// Removes one CSS property, matched by name without regard to case, from both the style
      /// attribute string and the Style collection. For style "top:5px;color:red" and name top, the
      /// attribute becomes "color:red;". A control without a style attribute is left unchanged,
      /// Style collection included. Matching keys are gathered first and removed afterwards, so the
      /// collection is not modified while it is enumerated.
      /// </summary>
      internal void RemoveStyleProperty(string name) {

         string style = ((IAttributeAccessor)this.liveControl).GetAttribute("style");
         string kept = "";
         if(style == null) return;

         string[] rules = style.Split(new char[]{';'});
         for(int i = 0; i < rules.Length; i++) {
            string[] parts = rules[i].Split(new char[]{':'});
            if(parts[0].Trim().ToUpper() != name.Trim().ToUpper())
               kept += rules[i] + ";";
         }

         string keys = "";
         foreach(string styleKey in ((WebControl)this.liveControl).Style.Keys) {
            if(styleKey.ToUpper() == name.Trim().ToUpper()) keys += styleKey + "|";
         }

         string[] removed = keys.Split(new char[]{'|'});
         foreach(string key in removed) {
            if(key != "") ((WebControl)this.liveControl).Style.Remove(key);
         }
         ((IAttributeAccessor)this.liveControl).SetAttribute("style", kept);
      }

      /// <summary>
      /// Replaces the value of the first rule whose upper-cased text starts with name, then rejoins
      /// every rule with a trailing semicolon. For "TOP:5px" with name "TOP" and value "9px", the
      /// attribute becomes "TOP:9px;". Nothing happens without a style attribute; if no rule
      /// matches, the rules are rewritten unchanged apart from the added semicolons.
      /// </summary>
      internal void SetStyleProperty(string name, string value) {

         string style = ((IAttributeAccessor)this.liveControl).GetAttribute("style");
         if(style == null) return; 

		 string[] rules = style.Split(new char[]{';'});

         for(int i = 0; i < rules.Length; i++) {
            if(rules[i].ToUpper().StartsWith(name)) {
               rules[i] = name + ":" + value;
               break;
            }
         }

         style = "";
         for(int j = 0; j < rules.Length; j++) {
            style += rules[j] + ";";
         }
         ((IAttributeAccessor)this.liveControl).SetAttribute("style", style);
      }

      /// <summary>
      /// For a live control, renders its complete HTML and appends a script that replaces the
      /// element to the per-request shared writer, which OnPreRender adds to the callback payload.
      /// </summary>
      internal void WriteLiveScript() {
         if(liveControl.IsLive) {
            string html = PostBackHelpers.RenderControlHtml((Control)liveControl);
            html = this.EncodeScript(html);
            this.SharedScript.Write(html);
         }
      }

      /// <summary>
      /// Returns the style script from StyleWriter followed by the buffered and temporary property
      /// scripts. The result is emptied when the control's AutogenScripts property is false and its
      /// private doForceScripts field is not set. Both are read by reflection and default to true
      /// and false when absent.
      /// </summary>
      internal string GetAutogenScript() 
      {
         bool autogen = true;
         bool forceScripts = false;

         PropertyInfo autogenProperty = liveControl.GetType().GetProperty("AutogenScripts");
         if(autogenProperty != null) autogen = (bool) autogenProperty.GetValue(liveControl, null);

         string script = ""; 

         FieldInfo forceScriptsField = liveControl.GetType().GetField("doForceScripts", BindingFlags.NonPublic | BindingFlags.Instance);
         if(forceScriptsField != null) forceScripts = (bool)forceScriptsField.GetValue(liveControl);

         script += this.BufferedScript.ToString() + this.TempBufferedScript.ToString();

         if(liveControl is WebControl) {
            WebControl asWebControl = (WebControl) liveControl;
            script = StyleWriter.BuildControlScript(asWebControl) + script;
         }

         if(autogen == false && forceScripts == false) script = "";

         return script;
      }

      /// <summary>
      /// Calls the control's non-public SaveViewState through reflection and returns its state
      /// object.
      /// </summary>
      internal object InvokeControlSaveViewState() {

         MethodInfo method = liveControl.GetType().GetMethod("SaveViewState", BindingFlags.NonPublic | BindingFlags.Instance);

         return method.Invoke(liveControl, null);
      }

      internal string GetPageKey() {	
         return pageKey;
      }

      internal string PassThrough(string key) {
         return key;
      }

      /// <summary>
      /// Builds the inner-HTML script reference for key against the control's ClientID.
      /// </summary>
      internal string GetCallbackCall(string key) 
      {
         string clientId = ((Control)liveControl).ClientID;
         return this.BuildCallbackReference(key, clientId);
      }

      internal string BuildCallbackReference(string key, string clientId) {
         return PostBackHelpers.BuildInnerHtmlScript(key, clientId);
      }

      internal string EncodeScript(string html) {
         string clientId = ((Control)liveControl).ClientID;
         return this.EncodeScriptFor(html, clientId);
      }

      /// <summary>
      /// Outer-HTML replacement scripts depend on the browser type, which is passed to
      /// BuildOuterHtmlScript along with the markup and client ID.
      /// </summary>
      internal string EncodeScriptFor(string html, string clientId) {
         return PostBackHelpers.BuildOuterHtmlScript(html, clientId, this.BrowserType);
      }

      /// <summary>
      /// Builds the client pwBeginCallback call for an event. eventArgs is a JavaScript expression
      /// inserted unquoted, and errorFlag is a bare client constant. For control ctl1, event
      /// GotFocus, args '', not blocking, no wait element, wait text Wait, default error behavior
      /// and UpdateAll true, the result is pwBeginCallback('ctl1', 'GotFocus','',
      /// 'pwInternalCallback', '', false, '','Wait',PW_DISABLEAUTOBEHAVIOR,'',true);
      /// </summary>
      internal string BuildCallbackScript(string eventName, string eventArgs) {

         string waitElementId = this.GetWaitElementClientId();
         string waitMessage = ((Briderix.PowerWEB.FileUpload.ILiveCallbackHandler) liveControl).WaitMessage;
         // The error message is sent only for ShowAlert; every other behavior sends an empty
         // message and PW_DISABLEAUTOBEHAVIOR.
         string errorMessage = ((Briderix.PowerWEB.FileUpload.ILiveCallbackHandler) liveControl).ErrorBehavior == Briderix.PowerWEB.FileUpload.ErrorBehavior.ShowAlert ? 
         ((Briderix.PowerWEB.FileUpload.ILiveCallbackHandler) liveControl).ErrorMessage : "";

         string errorFlag = ((Briderix.PowerWEB.FileUpload.ILiveCallbackHandler) liveControl).ErrorBehavior == Briderix.PowerWEB.FileUpload.ErrorBehavior.ShowAlert 
         ? "PW_SHOWALERT" : "PW_DISABLEAUTOBEHAVIOR";

         // Inside an IFrame callback the call is built without a trailing semicolon; otherwise the
         // text is identical.
         if(liveControl.IsCallback && this.liveControl.CallbackType == Briderix.PowerWEB.FileUpload.CallbackType.IFrame) {

            string script = "pwBeginCallback('" + ((Control)liveControl).UniqueID + "', '" + eventName + "'," + eventArgs + ", 'pwInternalCallback', '', ";
            script += ((Briderix.PowerWEB.FileUpload.ILiveCallbackHandler) liveControl).Blocking.ToString().ToLower() + ", '";
            script += waitElementId + "','" + waitMessage + "'," + errorFlag + ",'" + errorMessage + "'," + this.UpdateAll.ToString().ToLower() + ")";
            return script;
         }
         else {
            string script = "pwBeginCallback('" + ((Control)liveControl).UniqueID + "', '" + eventName + "'," + eventArgs + ", 'pwInternalCallback', '', ";
            script += ((Briderix.PowerWEB.FileUpload.ILiveCallbackHandler) liveControl).Blocking.ToString().ToLower() + ", '";
            script += waitElementId + "','" + waitMessage + "'," + errorFlag + ",'" + errorMessage + "'," +
            UpdateAll.ToString().ToLower() + ");";

            return script;
         }
	   }

      /// <summary>
      /// Resolves the configured wait element ID to a client ID by calling FindControl on each
      /// ancestor, starting at the parent, until one finds it. If none does, the ID is returned as
      /// written; a null ID becomes an empty string.
      /// </summary>
      internal string GetWaitElementClientId() 
      {
         string id = ((Briderix.PowerWEB.FileUpload.ILiveCallbackHandler)liveControl).WaitElementID;
         if(liveControl is System.Web.UI.Control && id!=null && id.Length > 0) {
            Control parent = ((Control)liveControl).Parent;
            while(parent != null) {
               Control found = parent.FindControl(id);
               if(found != null) {
                  id = found.ClientID;
                  break;
               }
               parent = parent.Parent;
            }
         }

         if(id != null) return id;
         else return "";
      }

      /// <summary>
      /// During a callback, single quotes can be escaped so the call survives being placed inside a
      /// single-quoted string of the callback script.
      /// </summary>
      internal string BuildEscapedCallbackScript(string eventName, string eventArgs, bool escapeQuotes) {

         string script = BuildCallbackScript(eventName, eventArgs);

         if(escapeQuotes && liveControl.IsCallback) script = script.Replace("'", @"\'");

         return script;
      }

      /// <summary>
      /// Defaults to true when view state has no entry; InitializePage records false on
      /// non-postback requests.
      /// </summary>
      internal bool IsDynamicLoad { get { 
         object o = viewState["IsDynamicLoad"]; 
         return o != null ? (bool)o : true; } set { viewState["IsDynamicLoad"] = value; } }

      /// <summary>
      /// Reconciles two stores: when only the page value exists it is copied into view state, and
      /// when only the view-state value exists it is pushed to the page. When both exist the page
      /// value wins; when neither does, the result is false. The setter writes both and, during a
      /// callback, queues the pwDiagnosticMode script.
      /// </summary>
      internal bool Debug {
         get { 
            object pageValue = GetPageValue(PostBackHelpers.DebugKey);
            object localValue = viewState["Debug"];
            if(pageValue != null && localValue == null) {
               viewState["Debug"] = pageValue;
               return (bool)pageValue;
            }
            else if(localValue != null && pageValue == null) {
               this.SetPageValue(PostBackHelpers.DebugKey, localValue);
               return (bool)localValue;
            }
            else return pageValue != null ? (bool)pageValue : false; 
         }
         set { 
            viewState["Debug"] = value;

            this.SetPageValue(PostBackHelpers.DebugKey, value);
            WriteDebugFlag(); 
         }
      }

      /// <summary>
      /// Returns the cached value when set; otherwise it loads the page value and caches it if
      /// present, else returns NotSet. The setter writes the page value only when the value
      /// changes.
      /// </summary>
      internal Briderix.PowerWEB.FileUpload.BrowserType BrowserType {

         get { 
            if(CurrentBrowser != Briderix.PowerWEB.FileUpload.BrowserType.NotSet) return CurrentBrowser;
            object o = GetPageValue(PostBackHelpers.BrowserTypeKey);
            if(o == null) {
               return CurrentBrowser; 
            }
            else {
               CurrentBrowser = (Briderix.PowerWEB.FileUpload.BrowserType) o;
               return CurrentBrowser;	
            }
         }

         set { 
            if(CurrentBrowser != value) {
               this.SetPageValue(PostBackHelpers.BrowserTypeKey, value);
               CurrentBrowser = value;
            }
         }
      }

      /// <summary>
      /// Same caching scheme as BrowserType, with AutoDetect as the unset value.
      /// </summary>
      internal Briderix.PowerWEB.FileUpload.CallbackType CallbackType {

         get { 
            if(CurrentCallback != Briderix.PowerWEB.FileUpload.CallbackType.AutoDetect) return CurrentCallback;
            object o = GetPageValue(PostBackHelpers.CallbackTypeKey);
            if(o == null) {
               return CurrentCallback; 
            }
            else {
               CurrentCallback = (Briderix.PowerWEB.FileUpload.CallbackType) o;
               return CurrentCallback;	
            }
         }

         set { if(CurrentCallback != value) 
            {	this.SetPageValue(PostBackHelpers.CallbackTypeKey, value);
               CurrentCallback = value;	
            } 
         }
      }

      /// <summary>
      /// Stored in Session under "pw" + UniqueID + "_Tag", so for UniqueID up1 the key is pwup1_Tag
      /// and the value lasts for the session. Reads return null on any failure, while writes let
      /// exceptions through.
      /// </summary>
      internal object Tag {
         get { try { return ((Control)liveControl).Page.Session["pw" + ((Control)liveControl).UniqueID + "_Tag"]; } catch { return null; } }
         set { ((Control)liveControl).Page.Session["pw" + ((Control)liveControl).UniqueID + "_Tag"] = value; }
      }

      /// <summary>
      /// View-state properties with defaults when unset: Blocking false, EnableCallback true,
      /// WaitElementID empty, WaitMessage Processing..., ErrorBehavior Default, ErrorMessage the
      /// localized UnhandledException text, and UpdateAll true.
      /// </summary>
      internal bool Blocking { get { object o = viewState["Blocking"]; return o != null ? (bool) o : false; } set { viewState["Blocking"] = value; } }

      internal EventHandlerList Events { get { return this.events; } }

      internal bool EnableCallback { get { 
         object o = viewState["EnableCallback"]; 
         return o != null ? (bool) o : true; 
      } 
         set { viewState["EnableCallback"] = value; }
      }

      internal string WaitElementID { get { 
         object o = viewState["WaitElementID"]; 
         return o != null ? (string) o : ""; 
      } 
         set { viewState["WaitElementID"] = value; }
      }

      internal string WaitMessage { get { 
         object o = viewState["WaitMessage"]; 
         return o != null ? (string) o : "Processing..."; 
      } 
         set { viewState["WaitMessage"] = value; }
      }

      internal Briderix.PowerWEB.FileUpload.ErrorBehavior ErrorBehavior { get { 
         object o = viewState["ErrorBehavior"]; 
         return o != null ? (Briderix.PowerWEB.FileUpload.ErrorBehavior) o : Briderix.PowerWEB.FileUpload.ErrorBehavior.Default; 
      } 
         set { viewState["ErrorBehavior"] = value; }
      }

      internal string ErrorMessage { get { 
         object o = viewState["ErrorMessage"]; 
         return o != null ? (string) o : ResourceHelper.GetLocalizedString("UnhandledException"); 
      } 
         set { viewState["ErrorMessage"] = value; }
      }

      internal bool UpdateAll { get { object o = viewState["UpdateAll"]; return o != null ? (bool) o : true; } set { viewState["UpdateAll"] = value; } }
      /// <summary>
      /// Visibility the control is meant to have, kept apart from Visible because OnPreRender
      /// forces Visible to true on collected controls; it defaults to true.
      /// </summary>
      internal bool VisibleHold { 
         get { 
            object o = viewState["VisibleHold"]; 
            return o != null ? (bool) o : true; 
         } 
         set { 
            viewState["VisibleHold"] = value; 
         } 
      }

      /// <summary>
      /// Setting Visible stores the value, queues a display script when the helper is live, and
      /// mirrors the value into VisibleHold.
      /// </summary>
      internal bool Visible { 
         get { 
            object o = viewState["Visible"]; 
            return o != null ? (bool) o : true; 
         } 
         set { viewState["Visible"] = value; if(IsLive) this.WriteVisibility(); VisibleHold = value; } 
      }

      /// <summary>
      /// Outside an HTTP context the position is Empty. Otherwise view state wins; when it is
      /// empty, the value is read from the control's Style collection under any key spelling and
      /// cached in view state, so style left:10px yields 10px. The setter queues a position script.
      /// </summary>
      internal Unit Left {		
         get { 
            if(HttpContext.Current == null) return Unit.Empty;

            object o = viewState["Left"]; 
            Unit unit = o == null ? Unit.Empty : (Unit) o;
            if(unit == Unit.Empty) {
               string style = GetStyleValue("LEFT");
               if(style != null) {
                  unit = new Unit(style);
                  viewState["Left"] = unit;
               }
            }
            return unit;
         }
         set { viewState["Left"] = value; this.WriteLeftPosition(); }
      }

      internal Unit Top { 
         get { 
            if(HttpContext.Current == null) return Unit.Empty;

            object o = viewState["Top"]; 
            Unit unit = o == null ? Unit.Empty : (Unit) o;
            if(unit == Unit.Empty) {
               string style = GetStyleValue("TOP");
               if(style != null) {
                  unit = new Unit(style);
                  viewState["Top"] = unit;
               }
            }
            return unit;
         }
         set { viewState["Top"] = value; this.WriteTopPosition(); }
      }

      /// <summary>
      /// Looks up a key in the WebControl's Style collection without regard to case, returning null
      /// if no key matches.
      /// </summary>
      internal string GetStyleValue(string name) {
         IEnumerator keys = webControl.Style.Keys.GetEnumerator();
         while(keys.MoveNext()) {
            string key = (string)keys.Current; 
            if(key.ToUpper() == name.ToUpper()) return webControl.Style[key];
         }
         return null;
      }

      /// <summary>
      /// One writer per request, created on first access and kept in HttpContext.Items so every
      /// live control appends to the same script; returns null without a context.
      /// </summary>
      internal System.IO.StringWriter SharedScript {
         get { 
            if(context == null) return null;
            object o = context.Items[PostBackHelpers.SharedScriptWriterKey];
            if(o == null) {
               o = new System.IO.StringWriter();
               context.Items[PostBackHelpers.SharedScriptWriterKey] = o;
            }

            return (System.IO.StringWriter) o;
         }
      }

      internal System.IO.StringWriter BufferedScript { get { return this.bufferedWriter; } }

      internal System.IO.StringWriter TempBufferedScript { get { return this.tempWriter; } }

      internal bool IsCallback { get { return this.isCallback; } set { isCallback = value; } }

      internal bool IsLive { get { return this.isLive; } set { isLive = value; } }

      internal bool DynamicValidation { get { 
         object o = viewState["DynamicValidation"];
         return o != null ? (bool) o : false; 
      } set { viewState["DynamicValidation"] = value; } }

      /// <summary>
      /// Each Add/Remove pair stores or removes handlers under the matching key object in the
      /// shared EventHandlerList.
      /// </summary>
      internal void AddClickHandler(Delegate handler) { events.AddHandler(clickEvent, handler); }
      internal void RemoveClickHandler(Delegate handler) { events.RemoveHandler(clickEvent, handler); }
      internal void AddContextMenuHandler(Delegate handler) { events.AddHandler(contextMenuEvent, handler); }
      internal void RemoveContextMenuHandler(Delegate handler) { events.RemoveHandler(contextMenuEvent, handler); }
      internal void AddGotFocusHandler(Delegate handler) { events.AddHandler(gotFocusEvent, handler); }
      internal void RemoveGotFocusHandler(Delegate handler) { events.RemoveHandler(gotFocusEvent, handler); }
      internal void AddLostFocusHandler(Delegate handler) { events.AddHandler(lostFocusEvent, handler); }
      internal void RemoveLostFocusHandler(Delegate handler) { events.RemoveHandler(lostFocusEvent, handler); }
      internal void AddLocationClickHandler(Delegate handler) { events.AddHandler(locationClickEvent, handler); }
      internal void RemoveLocationClickHandler(Delegate handler) { events.RemoveHandler(locationClickEvent, handler); }
      internal void AddDoubleClickHandler(Delegate handler) { events.AddHandler(doubleClickEvent, handler); }
      internal void RemoveDoubleClickHandler(Delegate handler) { events.RemoveHandler(doubleClickEvent, handler); }
      internal void AddHelpHandler(Delegate handler) { events.AddHandler(helpEvent, handler); }
      internal void RemoveHelpHandler(Delegate handler) { events.RemoveHandler(helpEvent, handler); }
      internal void AddKeyDownHandler(Delegate handler) { events.AddHandler(keyDownEvent, handler); }
      internal void RemoveKeyDownHandler(Delegate handler) { events.RemoveHandler(keyDownEvent, handler); }
      internal void AddKeyPressHandler(Delegate handler) { events.AddHandler(keyPressEvent, handler); }
      internal void RemoveKeyPressHandler(Delegate handler) { events.RemoveHandler(keyPressEvent, handler); }
      internal void AddKeyUpHandler(Delegate handler) { events.AddHandler(keyUpEvent, handler); }
      internal void RemoveKeyUpHandler(Delegate handler) { events.RemoveHandler(keyUpEvent, handler); }
      internal void AddMouseDownHandler(Delegate handler) { events.AddHandler(mouseDownEvent, handler); }
      internal void RemoveMouseDownHandler(Delegate handler) { events.RemoveHandler(mouseDownEvent, handler); }
      internal void AddMouseEnterHandler(Delegate handler) { events.AddHandler(mouseEnterEvent, handler); }
      internal void RemoveMouseEnterHandler(Delegate handler) { events.RemoveHandler(mouseEnterEvent, handler); }
      internal void AddMouseLeaveHandler(Delegate handler) { events.AddHandler(mouseLeaveEvent, handler); }
      internal void RemoveMouseLeaveHandler(Delegate handler) { events.RemoveHandler(mouseLeaveEvent, handler); }
      internal void AddMouseUpHandler(Delegate handler) { events.AddHandler(mouseUpEvent, handler); }
      internal void RemoveMouseUpHandler(Delegate handler) { events.RemoveHandler(mouseUpEvent, handler); }
      internal void AddActionHandler(Delegate handler) { events.AddHandler(actionEvent, handler); }
      internal void RemoveActionHandler(Delegate handler) { events.RemoveHandler(actionEvent, handler); }

      /// <summary>
      /// Each Raise method calls the combined delegate with the control as sender and does nothing
      /// when none is registered. The cast must match the delegate type that was added, or it
      /// throws InvalidCastException.
      /// </summary>
      internal void RaiseGotFocus(System.EventArgs e) {System.EventHandler handler = (System.EventHandler) events[gotFocusEvent];if(handler!=null) handler(liveControl, e);}
      internal void RaiseLostFocus(System.EventArgs e) {System.EventHandler handler = (System.EventHandler) events[lostFocusEvent];if(handler!=null) handler(liveControl, e);}
      internal void RaiseClick(System.EventArgs e) {System.EventHandler handler = (System.EventHandler) events[clickEvent];if(handler!=null) handler(liveControl, e);}

      internal void RaiseContextMenu(Briderix.PowerWEB.FileUpload.LocationEventArgs e) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[contextMenuEvent];if(handler!=null) handler(liveControl, e);}
      internal void RaiseLocationClick(Briderix.PowerWEB.FileUpload.LocationEventArgs e) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[locationClickEvent];if(handler!=null) handler(liveControl, e);}
      internal void RaiseDoubleClick(Briderix.PowerWEB.FileUpload.LocationEventArgs e) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[doubleClickEvent];if(handler!=null) handler(liveControl, e);}
      internal void RaiseHelpRequested(Briderix.PowerWEB.FileUpload.LocationEventArgs e) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[helpEvent];if(handler!=null) handler(liveControl, e);}
      internal void RaiseMouseDown(Briderix.PowerWEB.FileUpload.LocationEventArgs e) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[mouseDownEvent];if(handler!=null) handler(liveControl, e);}
      internal void RaiseMouseEnter(Briderix.PowerWEB.FileUpload.LocationEventArgs e) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[mouseEnterEvent];if(handler!=null) handler(liveControl, e);}
      internal void RaiseMouseLeave(Briderix.PowerWEB.FileUpload.LocationEventArgs e) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[mouseLeaveEvent];if(handler!=null) handler(liveControl, e);}
      internal void RaiseMouseUp(Briderix.PowerWEB.FileUpload.LocationEventArgs e) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[mouseUpEvent];if(handler!=null) handler(liveControl, e);}
      internal void RaiseAction(Briderix.PowerWEB.FileUpload.LocationEventArgs e) {System.EventHandler handler = (System.EventHandler) events[actionEvent];if(handler!=null) handler(liveControl, e);}

      internal void RaiseKeyDown(Briderix.PowerWEB.FileUpload.KeyEventArgs e) {Briderix.PowerWEB.FileUpload.KeyEventHandler handler = (Briderix.PowerWEB.FileUpload.KeyEventHandler) events[keyDownEvent];if(handler!=null) handler(liveControl, e);}
      internal void RaiseKeyPress(Briderix.PowerWEB.FileUpload.KeyEventArgs e) {Briderix.PowerWEB.FileUpload.KeyEventHandler handler = (Briderix.PowerWEB.FileUpload.KeyEventHandler) events[keyPressEvent];if(handler!=null) handler(liveControl, e);}
      internal void RaiseKeyUp(Briderix.PowerWEB.FileUpload.KeyEventArgs n) {Briderix.PowerWEB.FileUpload.KeyEventHandler handler = (Briderix.PowerWEB.FileUpload.KeyEventHandler) events[keyUpEvent];if(handler!=null) handler(liveControl, n);}

      /// <summary>
      /// The Write* methods share one rule. Outside a callback they do nothing; during a callback
      /// each appends a JavaScript statement to the current buffer that applies the server-side
      /// property value to the element.
      /// </summary>
      internal void WriteDebugFlag() {
         if(liveControl.IsCallback == false) return;
         currentWriter.Write("pwDiagnosticMode=" + Debug.ToString().ToLower() + ";");
      }

      /// <summary>
      /// ColorTranslator.ToHtml gives a name for named colors and #RRGGBB otherwise, so Color.Red
      /// is sent as Red and an empty color as an empty string.
      /// </summary>
      internal void WriteBackColor() {
         if(liveControl.IsCallback == false) return;
         currentWriter.Write(liveControl.GetScriptStyleReference() + ".backgroundColor = '" + 
            ColorTranslator.ToHtml(((WebControl)liveControl).BackColor) + "';");
      }

      internal void WriteBorderColor() {
         if(liveControl.IsCallback == false) return;
         currentWriter.Write(liveControl.GetScriptStyleReference() + ".borderColor = '" + 
            ColorTranslator.ToHtml(((WebControl)liveControl).BorderColor) + "';");
      }

      internal void WriteBorderStyle() {

         if(liveControl.IsCallback == false) return;

         string borderStyle = Enum.GetName(typeof(BorderStyle), ((WebControl)liveControl).BorderStyle);

         // A Button whose border style is NotSet is handled by rendering the enclosing form,
         // cutting this element's markup out by ClientID and replacing the element's outer HTML.
         // Mozilla and Netscape6 use the pwSetMozillaOuterHTML helper instead of assigning
         // outerHTML.
         if(liveControl is Button && borderStyle == "NotSet") 
         {
            StringWriter stringWriter = new StringWriter();
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
            HtmlForm form = (HtmlForm) PostBackHelpers.FindAncestorByType((Control)liveControl, typeof(HtmlForm));
            form.RenderControl(htmlWriter);

            string html = PostBackHelpers.EncodeScriptString(stringWriter.ToString(), false);

            html = PostBackHelpers.ExtractElementHtml(html, ((Control)this.liveControl).ClientID);
            // Escaped quotes are parked under a placeholder while raw single quotes are escaped,
            // so each quote ends up escaped once for the single-quoted string; the literal \r\n
            // and \t escape texts are then removed.
            html = html.Replace(@"\'", "%%%%%");
            html = html.Replace("'", @"\'");
            html = html.Replace("%%%%%", @"\'");
            html = html.Replace(@"\r\n", "");
            html = html.Replace(@"\t", "");

            if(this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.Mozilla ||
            this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.Netscape6) {
               html = "pwSetMozillaOuterHTML('" + ((Control)liveControl).ClientID + "','" + html + "');";
            }
            else {
               html = GetStyleScriptReference() + ".outerHTML = '" + html + "';";
            }

            currentWriter.Write(html);

            return;
         }
         // Other border styles are sent by their enum name, with NotSet sent as none.
         if(borderStyle == "NotSet") borderStyle = "none";
         currentWriter.Write(liveControl.GetScriptStyleReference() + ".borderStyle = '" + borderStyle + "';");
      }

      internal void WriteBorderWidth() {

         if(liveControl.IsCallback == false) return;
         currentWriter.Write(liveControl.GetScriptStyleReference() + ".borderWidth = '" + ((WebControl)liveControl).BorderWidth + "';");
      }

      /// <summary>
      /// Text values such as CssClass, ToolTip and AccessKey go through EncodeScriptString before
      /// being placed in single quotes. Numeric and unit values are written in their ToString form,
      /// so a Width of 100px gives .width = '100px'.
      /// </summary>
      internal void WriteCssClass() {
         if(liveControl.IsCallback == false) return;

         currentWriter.Write(liveControl.GetScriptObjectReference() + ".className = '" + PostBackHelpers.EncodeScriptString(((WebControl)liveControl).CssClass, true) + "';");
      }

      /// <summary>
      /// Sets the element's disabled flag, and browsers other than IE also get a visual emulation.
      /// A HyperLink toggles its companion span pwHL_Span_&lt;ClientID&gt; opposite to the link's
      /// own display. Other controls get their fore color as #RRGGBB, or grey #ACA899 when
      /// disabled; a red fore color gives #FF0000, and an empty color clears the style.
      /// </summary>
      internal void WriteEnabledState() {
         if(liveControl.IsCallback == false) return;

         currentWriter.Write(liveControl.GetScriptObjectReference() + ".disabled = " + (!((WebControl)liveControl).Enabled).ToString().ToLower() + ";");

         if(liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE) {

            if(((WebControl)liveControl).Enabled) {

               if(liveControl is HyperLink && ((Control)(WebControl)liveControl).Visible) {
                  currentWriter.Write(
                     "if(pwObj('pwHL_Span_" + ((Control)(WebControl)liveControl).ClientID + "'))" +
                     "pwObj('pwHL_Span_" + ((Control)(WebControl)liveControl).ClientID + "').style.display = 'none';"
                  );
                  currentWriter.Write(liveControl.GetScriptStyleReference() + ".display = '';");
                  return;
               }
               if(!(liveControl is HyperLink)) {
                  Color foreColor = ((WebControl)liveControl).ForeColor;
                  string color = foreColor.IsEmpty ? "" : ("#" + foreColor.R.ToString("X2") + foreColor.G.ToString("X2") + foreColor.B.ToString("X2"));
                  currentWriter.Write(liveControl.GetScriptStyleReference() + ".color = '" + color + "';");
               }
            }
            else {

               if(liveControl is HyperLink && ((Control)(WebControl)liveControl).Visible) {
                  currentWriter.Write(
                     "if(pwObj('pwHL_Span_" + ((Control)(WebControl)liveControl).ClientID + "'))" +
                     "pwObj('pwHL_Span_" + ((Control)(WebControl)liveControl).ClientID + "').style.display = '';"
                  );
                  currentWriter.Write(liveControl.GetScriptStyleReference() + ".display = 'none';");
                  return;
               }
               if(!(liveControl is HyperLink))
               currentWriter.Write(liveControl.GetScriptStyleReference() + ".color = '#ACA899';");
            }
         }
      }

      internal void WriteForeColor() {
         if(liveControl.IsCallback == false) return;

         currentWriter.Write(liveControl.GetScriptStyleReference() + ".color = '" + ColorTranslator.ToHtml(((WebControl)liveControl).ForeColor) + "';");
      }

      internal void WriteHeight() {
         if(liveControl.IsCallback == false) return;

         currentWriter.Write(liveControl.GetScriptStyleReference() + ".height = '" + ((WebControl)liveControl).Height + "';");
      }

      /// <summary>
      /// Left forces absolute positioning, whereas WriteTopPosition falls back to relative when
      /// both Left and Top are empty.
      /// </summary>
      internal void WriteLeftPosition() {
         if(liveControl.IsCallback == false) return;

         currentWriter.Write(liveControl.GetScriptStyleReference() + ".position = 'absolute';");
         currentWriter.Write(liveControl.GetScriptStyleReference() + ".left = '" + ((Briderix.PowerWEB.FileUpload.ILiveWebControl)liveControl).Left + "';");
      }

      internal void WriteTabIndex() {
         if(liveControl.IsCallback == false) return;

         currentWriter.Write(liveControl.GetScriptObjectReference() + ".tabIndex = '" + ((WebControl)liveControl).TabIndex + "';");
      }

      internal void WriteToolTip() {
         if(liveControl.IsCallback == false) return;

         currentWriter.Write(liveControl.GetScriptObjectReference() + ".title = '" + PostBackHelpers.EncodeScriptString(((WebControl)liveControl).ToolTip, true) + "';");
      }

      internal void WriteTopPosition() {
         if(liveControl.IsCallback == false) return;

         if(((Briderix.PowerWEB.FileUpload.ILiveWebControl)liveControl).Left == Unit.Empty && ((Briderix.PowerWEB.FileUpload.ILiveWebControl)liveControl).Top == Unit.Empty) {
            currentWriter.Write(liveControl.GetScriptStyleReference() + ".position = 'relative';");
            return;
         }
         currentWriter.Write(liveControl.GetScriptStyleReference() + ".position = 'absolute';");
         currentWriter.Write(liveControl.GetScriptStyleReference() + ".top = '" + ((Briderix.PowerWEB.FileUpload.ILiveWebControl)liveControl).Top + "';");
      }

      internal void WriteAccessKey() {
         if(liveControl.IsCallback == false) return;

         currentWriter.Write(liveControl.GetScriptObjectReference() + ".accesskey = '" + PostBackHelpers.EncodeScriptString(((WebControl)liveControl).AccessKey, true) + "';");
      }

      /// <summary>
      /// The display value is none when hidden and inline-block when visible, adjusted in order.
      /// Mozilla gets an empty value; a visible DataGrid outside the IE family gets table; a Panel
      /// still at inline-block gets block; another visible data list outside the IE family gets
      /// block. A disabled HyperLink outside IE has the value applied to its companion span instead
      /// of the link.
      /// </summary>
      internal void WriteVisibility() {
         if(liveControl.IsCallback == false) return;
         bool visible = ((Control)(WebControl)liveControl).Visible;

         string display = visible ? "inline-block" : "none";
         if(visible && liveControl.BrowserType == Briderix.PowerWEB.FileUpload.BrowserType.Mozilla) display = "";
         if(liveControl is DataGrid && visible != false && 
            liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE &&
            liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE5 &&
            liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac) display = "table";
         else if(liveControl is Panel && display == "inline-block") display = "block";
         else if(liveControl is BaseDataList) {
            if(visible && liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE &&
               liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE5 &&
               liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac)
               display = "block";
         }

         string script = "";
         if(liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE && liveControl is HyperLink && 
         ((WebControl)liveControl).Enabled == false) {
            script = "if(pwObj('pwHL_Span_" + ((Control)(WebControl)liveControl).ClientID + "'))" +
            "pwObj('pwHL_Span_" + ((Control)(WebControl)liveControl).ClientID + "').style.display = '" + display + "';";
         }
         else {
            script = liveControl.GetScriptStyleReference() + ".display = '" + display + "';";
         }
         currentWriter.Write(script);
      }

      internal void WriteWidth() {
         if(liveControl.IsCallback == false) return;

         currentWriter.Write(liveControl.GetScriptStyleReference() + ".width = '" + ((WebControl)liveControl).Width + "';");
      }

      /// <summary>
      /// User-agent tests for Konqueror, Galeon and Safari come first. Then the capabilities'
      /// browser name is checked for Opera, IE (Mac, MSIE 4, MSIE 5, others), Netscape (version 4,
      /// Gecko, Firefox) and finally any Gecko agent. The result is stored on the control, and some
      /// branches leave it unset; Opera 5.0, for example, passes neither version test. A null user
      /// agent is treated as empty.
      /// </summary>
      internal void DetectBrowser() {

         if(this.BrowserType != Briderix.PowerWEB.FileUpload.BrowserType.NotSet) return;

         HttpBrowserCapabilities browser = page.Request.Browser;
         string userAgent = (page.Request.UserAgent ?? "").ToUpper();
         if(userAgent.IndexOf("KONQUEROR") > -1) {
            liveControl.BrowserType = Briderix.PowerWEB.FileUpload.BrowserType.Konqueror;
            return;
         }
         if(userAgent.IndexOf("GALEON") > -1) {
            liveControl.BrowserType = Briderix.PowerWEB.FileUpload.BrowserType.Galeon;
            return;
         }
         if(userAgent.IndexOf("SAFARI") > -1) {
            liveControl.BrowserType = Briderix.PowerWEB.FileUpload.BrowserType.Safari;
            return;
         }

         if(browser.Browser.ToUpper().IndexOf("OPERA") > -1) {
            if(browser.MajorVersion >= 5 && browser.MinorVersion >= .50) 
               liveControl.BrowserType = Briderix.PowerWEB.FileUpload.BrowserType.Opera;
            if(browser.MajorVersion >= 6) 
            { 
               liveControl.BrowserType = Briderix.PowerWEB.FileUpload.BrowserType.Opera;
               return; 
            }
         }
         else if(browser.Browser.ToUpper().IndexOf("IE") > -1) {

            if(browser.Platform.ToUpper().IndexOf("MAC") > -1) {
                if(browser.MajorVersion >= 4) {
                    liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac;
                    return;
                }
            }
            else {

               if(userAgent.IndexOf("MSIE 4") > -1) {
                  liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.Unsupported;
                  return;
               }

               if(userAgent.IndexOf("MSIE 5") > -1) {
                  liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.IE5;
                  return;
               }

               liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.IE;
               return;
            }
         }
         else if(browser.Browser.ToUpper().IndexOf("NETSCAPE") > -1) {
             if(browser.Type.ToUpper() == "NETSCAPE4") {
                 liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.Unsupported;
                 return;
             }
            else if(userAgent.IndexOf("GECKO") > -1) 
            {
               if(userAgent.IndexOf("NETSCAPE6") > -1) {
                  liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.Netscape6;
                  return;
               }

               liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.Mozilla;
               return;
            }
            else if(userAgent.IndexOf("FIREFOX") > -1) {
               liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.Mozilla;
               return;
            }
         }
         else {
            if(userAgent.IndexOf("GECKO") > -1) 
            {
                liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.Mozilla;
                return;
            }
            liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.Unsupported;
         }
      }

      /// <summary>
      /// Only an AutoDetect setting is replaced: Opera and IE5Mac get Flash, and every other
      /// browser gets XmlHttp.
      /// </summary>
      internal void EnsureCallbackType() {
         if(this.CallbackType ==Briderix.PowerWEB.FileUpload.CallbackType.AutoDetect) {

            if(this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.Opera ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac) {
               this.CallbackType =Briderix.PowerWEB.FileUpload.CallbackType.Flash;
               return;
            }
            this.CallbackType =Briderix.PowerWEB.FileUpload.CallbackType.XmlHttp;
         }
      }

      /// <summary>
      /// Both style helpers default the style control ID to the control's ClientID on first use;
      /// this one returns the style reference, GetStyleScriptReference the element reference, for
      /// that ID.
      /// </summary>
      internal string GetStyleObjectName() {
         if(StyleControlID == "") {
            this.StyleControlID = ((Control)liveControl).ClientID;
         }

         return PostBackHelpers.GetObjectStyleReference(StyleControlID);
      }

      internal string GetScriptObjectFor(string id) {
         return PostBackHelpers.GetObjectReference(id);
      }

      internal string GetStyleScriptReference() {
         if(StyleControlID == "") {
            this.StyleControlID = ((Control)liveControl).ClientID;
         }

         return PostBackHelpers.GetObjectReference(StyleControlID);
      }

      /// <summary>
      /// True when the previous callback number was set and is greater than the current one, for
      /// example previous 5 and current 3; a previous value of -1 never counts.
      /// </summary>
      internal bool HasCallbackChanged() {
         return this.PreviousCallbackNumber > this.CallbackNumber && this.PreviousCallbackNumber != -1;
      }

      /// <summary>
      /// The control is the target when either the live event-source field or the standard postback
      /// target field holds its UniqueID.
      /// </summary>
      internal bool IsEventTarget() {
         Control ctrl = (Control)liveControl;
         if(page.Request[PostBackHelpers.EventSrcKey] == ctrl.UniqueID) return true;
         if(page.Request[PostBackHelpers.NETTargetKey] == ctrl.UniqueID) return true;
         return false;
      }

      private HtmlForm FindParentForm() {

         Control ctrl = (Control) liveControl;
         HtmlForm form = null;

         try {
            while(true) {
               ctrl = ctrl.Parent;
               if(ctrl is HtmlForm) {
                  form = (HtmlForm)ctrl;
                  break;
               }
            }
         } catch(Exception) {form = null;}
         return form;
      }

      /// <summary>
      /// Discards every property script queued so far in the main buffer, leaving only a location
      /// assignment so the client navigates instead of applying updates; the temp buffer is
      /// untouched.
      /// </summary>
      internal void RedirectTo(string url) 
      {
         bufferedWriter.GetStringBuilder().Remove(0, bufferedWriter.GetStringBuilder().Length);
         this.bufferedWriter.Write("window.location='" + url + "';");
      }
   } 
}
