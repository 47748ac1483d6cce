/*
 * Holds the server-side callback machinery for one control that implements ILiveControl, sharing
 * that control's StateBag, EventHandlerList and HttpContext. InitializePage must run once the
 * control has a Page: it reads the posted browser and callback type and hooks OnPageError to the
 * page's Error event and OnPageRender to its PreRender event. On a normal request,
 * RegisterClientScripts registers the shared script variables and the page-key field once per
 * page, and OnPageRender adds hidden inputs to the form. On a callback, OnPageRender replays
 * pre-render, gathers update scripts, the shared script and fresh view state, writes them as the
 * whole response and ends it. The Write* methods append property-change JavaScript to the buffer
 * chosen by UseTemp, and GetAutogenScripts later collects that buffered script.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Reflection;
using Briderix.PowerWEB.Zoom;
using FileUploadHelpers;
namespace LiveControls
{
    /// <summary>
    /// Per-control values live in the owner's StateBag. Page-wide values such as browser type,
    /// callback type and debug mode go through PostBackHelpers page values, so every live control
    /// on the page reads the same setting.
    /// </summary>
    internal class LiveControl
    {
        #region Design-time License Methods
        /// <summary>
        /// Static, so once any instance accepts a key, every later instance in the application
        /// domain skips both the key test and LicenseManager validation.
        /// </summary>
        static bool isLicensed = false;
        /// <summary>
        /// LicenseManager.Validate throws a LicenseException when no valid license exists for the
        /// control's type, which aborts the constructor.
        /// </summary>
        internal static void ValidateControlLicense(System.Web.UI.Control k)
        {
            LicenseManager.Validate(k.GetType());
        }
        /// <summary>
        /// A key passes only if it starts with the fixed prefix assigned below and KeyValidator
        /// also accepts it; the constructor never passes a null key here.
        /// </summary>
        internal static bool IsLicensedKey(string k)
        {
            string l = string.Empty;
                       l = "4213";
            return (k.StartsWith(l) && KeyValidator.IsKeyValid(k));
        }
        #endregion

#region Private Variable Declarations
        /// <summary>
        /// The owning control, cast throughout to Control, WebControl, ILiveWebControl,
        /// ILiveCallbackHandler or IAttributeAccessor, so those members are used as if the owner
        /// implements them.
        /// </summary>
        ILiveControl control = null;
        /// <summary>
        /// Null when the owner is not a WebControl; GetStyleValue reads this field's Style
        /// collection.
        /// </summary>
        WebControl webControl = null;
        System.Web.UI.WebControls.Style controlStyle = null;
        /// <summary>
        /// Null until InitializePage runs; most methods reach the request through it, which is why
        /// RegisterClientScripts calls InitializePage itself when needed.
        /// </summary>
        Page page = null;
        /// <summary>
        /// Receives property-change statements while UseTemp is false; ShowLocation empties it and
        /// writes a redirect in its place.
        /// </summary>
        StringWriter bufferedWriter = null;
        /// <summary>
        /// Alternate buffer selected by UseTemp; GetAutogenScripts appends its text after the
        /// regular buffer's text.
        /// </summary>
        StringWriter tempWriter = null;
        /// <summary>
        /// The write target for every Write* method, always pointing at one of the two buffers
        /// above.
        /// </summary>
        StringWriter currentWriter = null;
        StateBag viewState = null;
        EventHandlerList events = null;
        HttpContext context = null;
        /// <summary>
        /// Empty means the control's own ClientID is used; the style reference methods fill it in
        /// on first use.
        /// </summary>
        string styleControlId = "";
        /// <summary>
        /// -1 means no earlier callback number was recorded, and HasCallbackNumberChanged treats
        /// that value as not comparable.
        /// </summary>
        int previousCallbackNumber = -1;
        bool useTemp = false; // Use the temporary script area instead of the regular one
        bool isDesignTime = false; // IsDesignTime

        /// <summary>
        /// Identifier of this page instance, chosen or validated in RegisterClientScripts and
        /// returned by GetPageKey.
        /// </summary>
        string pageKey = "";
        bool isCallback = false;// IsCallback
        bool isLive = true;// IsLive

        // These are protected so they can be accessed by preview code in the Zoom control
        internal BrowserType detectedBrowser = BrowserType.NotSet;
        /// <summary>
        /// AutoDetect means unknown: the CallbackType getter then falls back to the page-wide value
        /// before caching it here.
        /// </summary>
        internal CallbackType detectedCallbackType = CallbackType.AutoDetect;

        /// <summary>
        /// Each object is only an identity key into the EventHandlerList. The Add, Remove and Raise
        /// methods and AddControlAttributes must use the same field for a given event to see the
        /// same handlers.
        /// </summary>
        object clickEvent = new object();
        object locationClickEvent = new object();
        object contextMenuChangedEvent = new object();
        object doubleClickEvent = new object();
        object gotFocusEvent = new object();
        object helpRequestedEvent = new object();
        object keyDownEvent = new object();
        object keyPressEvent = new object();
        object keyUpEvent = new object();
        object lostFocusEvent = new object();
        object mouseDownEvent = new object();
        object mouseEnterEvent = new object();
        object mouseLeaveEvent = new object();
        object mouseUpEvent = new object();
        object changedEvent = new object();

#endregion

#region Public Methods
        /// <summary>
        /// Overload that passes false for the final flag.
        /// </summary>
        internal LiveControl(ILiveControl k, StateBag l, EventHandlerList m, HttpContext n, string o) : this(k, l, m, n, o, false)
        {
        }

        /// <summary>
        /// Licensing is checked first, so an unlicensed control fails before any state is wired up.
        /// The shared state objects are then stored by reference, and both script buffers are
        /// created empty.
        /// </summary>
        internal LiveControl(ILiveControl k, StateBag l, EventHandlerList m, HttpContext n, string o, bool p)
        {
            // A non-null key is tested only while no instance has been licensed yet; success sets
            // the static flag for all later instances.
            if (o != null && !isLicensed){isLicensed = IsLicensedKey(o);}
            p = PostBackHelpers.debugEnabled;
            // Without an accepted key, LicenseManager validation runs unless
            // PostBackHelpers.debugEnabled is set.
            if (!isLicensed && !p){ValidateControlLicense((Control)k);}

            // Captured once here and exposed through IsDesignTime.
            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                isDesignTime = true;

            // We're going to store everything in these objects so we dont have to serialize it
            viewState = l;
            events = m;
            context = n;

            bufferedWriter = new StringWriter();
            tempWriter = new StringWriter();

            // Writes go to the regular buffer until UseTemp is set to true.
            currentWriter = bufferedWriter;

            control = k;
            // For owners that are not WebControls, webControl and controlStyle stay null.
            if (control is WebControl)
            {
                webControl = (WebControl)control;
                controlStyle = webControl.ControlStyle;
            }
        }

        internal bool IsDesignTime
        {
            get {return isDesignTime;}
        }

        /// <summary>
        /// Switching redirects later Write* output only; text already written stays in the buffer
        /// that received it.
        /// </summary>
        internal bool UseTemp
        {
            get { return useTemp; }
            set
            {
                useTemp = value;
                if (useTemp)
                    currentWriter = tempWriter;
                else
                    currentWriter = bufferedWriter;
            }
        }

        /// <summary>
        /// Kept in Session under one fixed key, so all live controls in the same session share it.
        /// A failure while reading, for example with no page or session yet, yields -1; write
        /// failures are ignored.
        /// </summary>
        internal int CallbackNumber
        {
            get
            {
                object o = null;
                try
                {
                    o = page.Session["CallbackNumber"];
                }
                catch { }
                
                if(o != null)
                    return (int)o;
                return -1;
            }
            set
            {
                try
                {
                    page.Session["CallbackNumber"] = value;
                }
                catch { }
            }
        }


        /// <summary>
        /// RegisterClientScripts sets this to the stored number just before the posted number
        /// replaces it, so HasCallbackNumberChanged can compare the two.
        /// </summary>
        internal int PreviousCallbackNumber
        {
            get  {   return previousCallbackNumber;  }
            set  {   previousCallbackNumber = value;  }
        }

        /// <summary>
        /// Setting this before GetStyleElementId or GetStyleReference runs makes style scripts
        /// address another element instead of the control itself.
        /// </summary>
        internal String StyleControlID
        {
            get { return styleControlId; }
            set { this.styleControlId = value; }
        }


        /// <summary>
        /// Caches the page, turns event validation off once per page, resolves browser and callback
        /// type from posted fields, sets IsCallback and hooks the page's Error and PreRender
        /// events. Everything from the browser check onward sits in one try block whose failures
        /// are ignored. An unparseable posted enum value therefore also skips the remaining steps,
        /// including the PreRender hookup.
        /// </summary>
        internal void InitializePage(HttpContext httpContext, EventArgs e)
        {
            page = ((Control)control).Page;

            // The empty startup script under EventValidation2005Key only marks this page as
            // handled, so the second and later live controls skip the reflection below.
            if (!ClientScriptHelper.IsStartupScriptRegistered((Control)control, PostBackHelpers.EventValidation2005Key))
            {
                try
                {
                    // Found by reflection, so this also runs where Page has no
                    // EnableEventValidation property. The property is set to false only when it
                    // exists and is currently true, and any reflection error is ignored.
                    System.Reflection.PropertyInfo eventValidation = page.GetType().GetProperty("EnableEventValidation");
                    if(eventValidation != null)
                    {
                        object enabled = eventValidation.GetValue(page, null);
                        if(enabled != null && ((bool)enabled) == true)
                        {
                            eventValidation.SetValue(page,false,null);
                        }
                    }
                }
                catch
                {
                }
                ClientScriptHelper.RegisterStartupScriptBlock((Control)control, PostBackHelpers.EventValidation2005Key, "");

            }

            try
            {
                if (page.Request != null)
                {
                    // The browser type is resolved once. A value posted in the BrowserTypeKey
                    // hidden field, which OnPageRender adds to forms, is parsed ignoring case;
                    // without that field, DetectBrowser inspects the user agent.
                    if (BrowserType == BrowserType.NotSet)
                    {
                        if (page.Request[PostBackHelpers.BrowserTypeKey] == null)
                            DetectBrowser();
                        else
                        {
                            BrowserType = (BrowserType)Enum.Parse(typeof(BrowserType), page.Request[PostBackHelpers.BrowserTypeKey], true);
                        }
                    }


                    // A posted callback type replaces any cached one; Enum.Parse throws on a name
                    // that is not a CallbackType member.
                    if (page.Request[PostBackHelpers.CallbackTypeKey] != null)
                        CallbackType = (CallbackType)Enum.Parse(typeof(CallbackType), page.Request[PostBackHelpers.CallbackTypeKey], true);

                    // IsCallback is taken from the posted CallbackKey here only if the control or
                    // page has view state off, the owner is not a WebControl, the session is
                    // cookieless or Flash callbacks are used. In the other cases,
                    // RegisterClientScripts sets it later through UpdateCallbackState.
                    if (!((Control)control).EnableViewState || !(control is WebControl) || ((Control)control).Page.Session.IsCookieless || !((Control)control).Page.EnableViewState || control.CallbackType == CallbackType.Flash)
                    {
                        if (page.Request[PostBackHelpers.CallbackKey] == "true")
                            IsCallback = true;
                    }
                }
                // A first request marks the control as not dynamically loaded; the getter
                // otherwise defaults to true.
                if (!page.IsPostBack)
                    IsDynamicLoad = false;
                  

                // When this app setting equals true in any letter case, OnPageError is not
                // attached, and errors go through the page's normal handling.
                string disableSetting = System.Configuration.ConfigurationSettings.AppSettings["Briderix.PowerWEB.LiveControls.DisableExceptionHandling"];
                bool handleErrors = true;
                if (disableSetting != null && disableSetting.ToLower() == "true")
                {
                    handleErrors = false;
                }

                // Page Exception Handling
                if(handleErrors)
                {
                    ((TemplateControl)page).Error += new EventHandler(OnPageError);
                }

                // PreRender
                page.PreRender += new EventHandler(OnPageRender);
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Turns an exception from a callback into a callback response and does nothing outside a
        /// callback. With a null argument, it uses the base exception of Server.GetLastError. The
        /// error is rethrown when the request names no target or the target is not found. The
        /// target's ErrorBehavior is applied when the target is a live callback handler; otherwise
        /// an error page is written through the first collected control.
        /// </summary>
        internal void HandleCallbackError(Exception exception)
        {
            if (!control.IsCallback)
            {

                return;
            }



            Exception error = null;
            if (exception != null)
            {
                error = exception;
            }
            else
            {
                // Get the original exception
                error = this.page.Server.GetLastError().GetBaseException();
            }

            if (error == null) 
                return;

            // NETTargetKey holds the ID that FindControl resolves to the control that started the
            // request.
            string targetId = this.page.Request[PostBackHelpers.NETTargetKey];
            if (targetId == null) // Wasn't a callback, not our responsibility
                throw error;

            Control target = this.page.FindControl(targetId);
            if (target == null)
                throw error;


            // For a handler, Default wraps the error in a CallbackException that is thrown after
            // the try block. Eat returns silently. ShowInBrowser writes the error page, and
            // ShowAlert replaces the response with an alert of ErrorMessage; both of these end the
            // response.
            if (ControlReflection.ImplementsLiveCallbackHandler(target))
            {
                CallbackException callbackException = null;
                try
                {
                    ILiveCallbackHandler handler = (ILiveCallbackHandler)target;
                    // Only the Default behavior creates an exception to rethrow; every other
                    // branch returns or ends the response.
                    if (handler.ErrorBehavior.ToString() == "Default")
                    {
                        callbackException = new CallbackException(error);
                    }
                    if (handler.ErrorBehavior == ErrorBehavior.Eat)
                    {
                        return;
                    }
                    if (handler.ErrorBehavior == ErrorBehavior.ShowInBrowser)
                    {
                        this.WriteErrorPage(target, error);
                    }
                    if (handler.ErrorBehavior == ErrorBehavior.ShowAlert)
                    {
                        target.Page.Response.Clear();
                        // The cleared response becomes only this alert statement, with
                        // ErrorMessage placed between double quotes.
                        string script = "alert(\"" + handler.ErrorMessage + "\");";
                        target.Page.Response.Write(script);
                        // CompleteRequest skips the remaining pipeline events and Response.End
                        // stops the page; the empty catch ignores what Response.End throws.
                        HttpContext.Current.ApplicationInstance.CompleteRequest();
                        try
                        {
                            target.Page.Response.End();
                        }
                        catch { }
                    }

                    // Any behavior that did not create a CallbackException leaves here without
                    // rethrowing.
                    if (callbackException == null)
                    {
                        return;
                    }
                }
                catch { }

                if (callbackException != null)
                {
                    throw callbackException;
                }
            }

            // Targets that are not callback handlers get the standard error page, written through
            // the first control PostBackHelpers collects; if none are collected, nothing is
            // written.
            ArrayList ctrls = PostBackHelpers.CollectControls(page, null, true,false,false);
            if (ctrls.Count > 0)
            {
                this.WriteErrorPage(((Control)ctrls[0]), error);
            }
        }

        /// <summary>
        /// Attached to Page.Error in InitializePage; passing null makes HandleCallbackError read
        /// the server's last error.
        /// </summary>
        internal void OnPageError(object sender, EventArgs e)
        {
            this.HandleCallbackError(null);
        }

        /// <summary>
        /// Sends the error page as a script that document.writes it. For IFrame callbacks it writes
        /// into window.parent's document, since that response runs inside a frame. The response is
        /// then ended.
        /// </summary>
        void WriteErrorPage(Control target, Exception error)
        {
            // clear any output that was buffered
            target.Page.Response.Clear();
            // Message, request path and stack trace are HTML-encoded before being placed in the
            // page; the type name is used as GetType prints it.
            string html = this.BuildErrorHtml(HttpUtility.HtmlEncode(error.Message),error.GetType().ToString(),HttpUtility.HtmlEncode(target.Page.Request.Path),HttpUtility.HtmlEncode(error.StackTrace));
            // Turning double quotes into single quotes keeps the markup from closing the
            // double-quoted document.write argument built below.
            html = html.Replace("\"", "'");
            
            string script = "";
            if (detectedCallbackType == CallbackType.IFrame)
            {
                script = "window.parent.document.write(\"" + PostBackHelpers.EncodeScriptString(html, false) + "\");";
            }
            else
            {
                script = "document.write(\"" + PostBackHelpers.EncodeScriptString(html, false) + "\");";
            }
            target.Page.Response.Write(script);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
            target.Page.Response.End();
        }

        /// <summary>
        /// Builds a fixed HTML page laid out like the standard ASP.NET error screen. Headings and
        /// labels come from ResourceHelper, and the four arguments are inserted unchanged, so
        /// callers pass already-encoded text as WriteErrorPage does.
        /// </summary>
        internal string BuildErrorHtml(string message,string typeName,string path,string stackTrace)
        {
            string html = "<html>";
            html += "<head>";
            html += "<title>" + message + "</title>";
            html += "<style>";
            html += "body {font-family:'Verdana';font-weight:normal;font-size: .7em;color:black;}";
            html += "p {font-family:'Verdana';font-weight:normal;color:black;margin-top: -5px}";
            html += "b {font-family:'Verdana';font-weight:bold;color:black;margin-top: -5px}";
            html += "H1 { font-family:'Verdana';font-weight:normal;font-size:18pt;color:red }";
            html += "H2 { font-family:'Verdana';font-weight:normal;font-size:14pt;color:maroon }";
            html += "pre {font-family:'Lucida Console';font-size: .9em}";
            html += "</style>";
            html += "</head>";
            html += "<body bgcolor='white'>";
            html += "<span><H1>" + ResourceHelper.GetLocalizedString("ServerErrorIn") + " '" + path + "' " + ResourceHelper.GetLocalizedString("Application") + ".<hr width=100% size=1 color=silver></H1>";
            html += "<h2> <i>" + message + "</i> </h2></span>";
            html += "<font face='Arial, Helvetica, Geneva, SunSans-Regular, sans-serif '>";
            html += "<b> " + ResourceHelper.GetLocalizedString("Description") + ": </b>" + ResourceHelper.GetLocalizedString("UnhandledExceptionWeb") + " " + ResourceHelper.GetLocalizedString("PleaseReviewStackTrace") + "";
            html += "<br><br>";
            html += "<b> " + ResourceHelper.GetLocalizedString("ExceptionDetails") + ": </b>" + typeName + ": " + message + "<br><br>";
            html += "<b>" + ResourceHelper.GetLocalizedString("SourceError") + ":</b> <br><br>";
            html += "<table width=100% bgcolor='#ffffcc'>";
            html += "<tr>";
            html += "<td>";
            html += "<code>";
            html += ResourceHelper.GetLocalizedString("UnhandledExceptionWeb") + " " + ResourceHelper.GetLocalizedString("InformationRegardingOrigin") + " </code>";
            html += "</td>";
            html += "</tr>";
            html += "</table>";
            html += "<br>";
            html += "<b>" + ResourceHelper.GetLocalizedString("StackTrace") + ":</b> <br><br>";
            html += "<table width=100% bgcolor='#ffffcc'>";
            html += "<tr>";
            html += "<td>";
            html += "<code><pre>" + stackTrace + "</pre></code>";
            html += "</td>";
            html += "</tr>";
            html += "</table>";
            html += "<br>";
            html += "</font>";
            html += "</body>";
            html += "</html>";
            return html;

        }

        /// <summary>
        /// Marks the request as a callback when it is a postback whose CallbackKey field is exactly
        /// the string true; it never clears the flag.
        /// </summary>
        internal void UpdateCallbackState()
        {
            if (page.IsPostBack && page.Request[PostBackHelpers.CallbackKey] == "true")
                IsCallback = true;
        }

        /// <summary>
        /// Copies VisibleHold back into Visible; OnPageRender writes VisibleHold into controls'
        /// view state before forcing them visible. IsLive is off during the assignment so no
        /// display script is emitted, and its earlier value is restored. The callback flag is
        /// refreshed afterwards.
        /// </summary>
        internal void RefreshVisibility(object savedState)
        {
            // Need to access the private variables without going through the property,
            // because the property checks IsLive, etc.
            bool wasLive = IsLive;
            IsLive = false;
            Visible = VisibleHold;
            IsLive = wasLive;

            UpdateCallbackState();
        }
        /// <summary>
        /// On a normal request, registers once per page the validation trigger, the shared include
        /// and variable script, the page-key hidden field and the debug script. On a callback, it
        /// only records the posted callback number. A module exception message posted with the
        /// request is thrown first.
        /// </summary>
        internal void RegisterClientScripts(EventArgs e)
        {
            // Covers controls whose InitializePage has not run yet but which now have a page.
            if (page == null && ((Control)control).Page != null)
                InitializePage(context, new EventArgs());

            // These browsers are forced to the uplevel client target, so ASP.NET renders its full
            // markup and scripts for them.
            if (control.BrowserType == BrowserType.Mozilla || control.BrowserType == BrowserType.Netscape6 || control.BrowserType == BrowserType.Opera || control.BrowserType == BrowserType.Safari || control.BrowserType == BrowserType.Galeon || control.BrowserType == BrowserType.Konqueror)
                page.ClientTarget = "uplevel";

            if (!IsCallback)
                UpdateCallbackState();

            // Process any exceptions from modules (typically Zoom)
            object moduleException = page.Request[PostBackHelpers.ModuleExceptionKey];
            // The posted text is rethrown as an exception message, so it surfaces through the
            // normal error handling of this request.
            if (moduleException != null && moduleException is string)
                throw new NullReferenceException((string)moduleException);

            // PreRender Script Initialization
            if (!IsCallback)
            {
                
                // The empty block under pwdynamicvalidation only marks the work as done for this
                // page.
                if (ClientScriptHelper.IsClientScriptBlockRegistered((Control)control, "pwdynamicvalidation") == false)
                {
                    // Only a control with DynamicValidation enabled adds the extra validator.
                    if (control.DynamicValidation)
                    {
                        // This control causes .Net to inject the validation engine scripts into the page
                        System.Web.UI.WebControls.RequiredFieldValidator validator = new System.Web.UI.WebControls.RequiredFieldValidator();
                        ((Control)control).Controls.Add(validator);
                        ClientScriptHelper.RegisterClientScriptBlock((Control)control, "pwdynamicvalidation", "");
                    }
                }
                // Emitted once per page by whichever live control gets here first.
                if (ClientScriptHelper.IsClientScriptBlockRegistered((Control)control, "pwScript") == false)
                {

                    string includes = "";
                    //list of files we emit to the header
                    Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                    // The first block tells the client script its resource directory. The include
                    // is requested through GetScriptUrl with a second file name that embeds the
                    // assembly version.
                    includes = "<script type=\"text/javascript\">var pwBaseResourcePath = '"+PostBackHelpers.GetScriptsDirectory()+"';</script>";
                    includes += "<script src=\"" + PostBackHelpers.GetScriptUrl("pwz_scripts.js", "pwz_scripts_" + version + ".js") + "\" type=\"text/javascript\"></script>";

                    string script = "";
                    script = "<script type=\"text/javascript\">//<![CDATA[\r\n";

                    // These variables are present in all PWEB pages
                    script += "pwIsInitialized = false;\r\n";
                    string scriptNotFoundException = ResourceHelper.GetLocalizedString("ScriptsNotFoundException");
                    // The included library is expected to define pwDiagnosticMode; if it is
                    // undefined, the browser shows the localized scripts-not-found message.
                    script += "if(typeof(pwDiagnosticMode) == 'undefined')alert('"+scriptNotFoundException+"');\r\n";
                    string physicalPath = page.Server.MapPath(page.Request.Url.LocalPath);
                    script += "var pwServer = '" + page.Request.Url.Scheme + "://" + page.Request.Url.Host;

                    FileInfo fi = new FileInfo(physicalPath);
                    // The last URL segment is the page's file name, escaped with
                    // EncodeScriptString before it goes into a quoted string.
                    string fileName = page.Request.Url.Segments[page.Request.Url.Segments.Length - 1];
                    if (page.Request.Url.Port != 80)
                        script += ":" + page.Request.Url.Port;

                    script += "';\r\n";
                    script += "var pwPageBase = '" + EncodeScriptString(fileName) + "';\r\n";
                    script += "var pwEventSrcKey = '" + PostBackHelpers.EventSrcKey + "';\r\n";
                    script += "var pwEventTargetKey = '" + PostBackHelpers.EventTargetKey + "';\r\n";
                    script += "var pwEventArgsKey = '" + PostBackHelpers.EventArgsKey + "';\r\n";
                    script += "var pwCallbackKey = '" + PostBackHelpers.CallbackKey + "';\r\n";
                    script += "var pwCallbackTypeKey = '" + PostBackHelpers.CallbackTypeKey + "';\r\n";
                    script += "var pwViewStateKey = '" + PostBackHelpers.ViewStateKey + "';\r\n";
                    script += "var pwViewStateDelimiter = '" + PostBackHelpers.ViewStateDelimiter + "';\r\n";
                    script += "var pwCallbackNumberKey = '" + PostBackHelpers.CallbackNumberKey + "'\r\n";
                    script += "var pwArrGrids = new Array();\r\n";

                    // Build arrays of validators and their linked controls and remote source pointers
                    string[] validatorIds = this.GetValidatorIds();
                    // GetValidatorIds returns two comma lists of quoted strings that become
                    // JavaScript array literals, such as new Array('btn1','btn2') and new
                    // Array('g1','').
                    script += "var pwArrValidators = new Array(" + validatorIds[0] + ");\r\n";
                    script += "var pwArrValidationGroups = new Array(" + validatorIds[1] + ");\r\n";

                    //server side source files
                    script += "var pwArrSources = pwGetScriptSources();\r\n";
                    script += "var pwCallbackType = '" + control.CallbackType + "';\r\n";

                    // Create the Scripting Manager singleton
                    script += "var pwManager = new pwRsRequestManager(" + control.BrowserType.GetHashCode() + ");\r\n";

                    script += "var pwUsingServerViewState = false;\r\n";

                    // Make a unique page identifier.  Used for server viewstate storage.
                    if (page.IsPostBack && page.Request["pwPageKey"] != null)
                    {
                        // A posted key is kept only if it has the length of a dash-free GUID, 32
                        // characters, and consists only of word characters. The regex deletes
                        // non-word characters, so any change in length means some were present. A
                        // rejected key becomes empty and is replaced by a new GUID below.
                        pageKey = page.Request["pwPageKey"];

                        string sampleKey = System.Guid.NewGuid().ToString().Replace("-", "");

                        string wordKey = System.Text.RegularExpressions.Regex.Replace(pageKey, @"\W*", "");
                        if ((wordKey.Length != pageKey.Length) || (pageKey.Length != sampleKey.Length))
                            pageKey = "";
                    }
                    else if (context.Items[PostBackHelpers.PageKey] != null)
                    {
                        // On a first request, a key already stored in HttpContext.Items for this
                        // request is reused.
                        pageKey = (string)context.Items[PostBackHelpers.PageKey];
                    }

                    if (pageKey == "")
                        pageKey = System.Guid.NewGuid().ToString().Replace("-", "");

                    // Stored for the rest of the request, so every reader of PageKey in this
                    // request sees the same value.
                    context.Items[PostBackHelpers.PageKey] = pageKey; 

                    script += "pwIsInitialized = true;\r\n";
                    script += "//]]></script>";

                    // Written to a hidden field so it posts back as pwPageKey and passes the check
                    // above on the next request.
                    ClientScriptHelper.RegisterHiddenFieldScript((Control)control, "pwPageKey", pageKey);
                    ClientScriptHelper.RegisterClientScriptBlock((Control)control, "pwScript", includes + script);
                    // A full page render restarts the session's callback numbering at -1.
                    CallbackNumber = -1;
                }

                if (ClientScriptHelper.IsClientScriptBlockRegistered((Control)control,"pwDebugScript") == false)
                {
                    // The debug flag is emitted as a startup script once per page, and only when
                    // the control's Debug is true.
                    if (control.Debug)
                    {
                        string script = "<script type=\"text/javascript\">\r\n";
                        script += "pwDiagnosticMode = true;\r\n";
                        script += "</script>\r\n";

                        ClientScriptHelper.RegisterStartupScriptBlock((Control)control, "pwDebugScript", script);
                    }
                }
            }
            else
            {
                // Set the viewstate key from this callback so we can compare it to whatever we return
                string callbackNumber = page.Request[PostBackHelpers.CallbackNumberKey];
                // The old session value is kept in PreviousCallbackNumber before the posted number
                // replaces it; a non-numeric posted value makes Convert.ToInt32 throw.
                if (callbackNumber != null)
                {
                    PreviousCallbackNumber = this.CallbackNumber;
                    CallbackNumber = Convert.ToInt32(callbackNumber);
                }
            }
        }

        /// <summary>
        /// Retrieves an array of clientids for controls with CausesValidation = True, and a queue of ValidationGroups for each control.
        /// </summary>
        /// <returns>
        //  Returns a zero-index string array of the form:
        //      [0] = Comma-separated list of single-quoted client ids
        //      [1] = Comma-separated list of single-quoted validation groups
        /// </returns>
        internal String[] GetValidatorIds()
        {
            String output1 = "";
            String output2 = "";

            ArrayList ctrls = PostBackHelpers.CollectControls(page, new System.Collections.ArrayList(), true, false, false);
            bool found;
            System.Reflection.PropertyInfo pinfo;
            object val;
            foreach (Control ctrl in ctrls)
            {
                found = false;
                // CausesValidation and ValidationGroup are read by reflection, so any control type
                // with these properties is counted. A control counts only if CausesValidation is a
                // bool set to true.
                pinfo = ctrl.GetType().GetProperty("CausesValidation");
                if(pinfo != null)
                {
                    val = pinfo.GetValue(ctrl, null);
                    if (val != null && val is bool && ((bool)val)==true)
                    {
                        output1 = output1 + "'" + ctrl.ClientID + "',";
                        found = true;
                    }
                }

                if (found == true)
                {
                    // One group entry is added per counted control, empty when the property is
                    // missing or not a string, so both lists keep the same length and order.
                    pinfo = ctrl.GetType().GetProperty("ValidationGroup");
                    if (pinfo != null)
                    {
                        val = pinfo.GetValue(ctrl, null);
                        if (val != null && val is string)
                        {
                            output2 = output2 + "'" + ((string)val) + "',";
                        }
                        else
                        {
                            output2 = output2 + "'',";
                        }
                    }
                    else
                    {
                        output2 = output2 + "'',";
                    }
                }
            }
            // Trailing commas are trimmed; an empty list stays empty and yields new Array() on the
            // client.
            if (output1 != "")
                output1 = output1.Substring(0, output1.Length - 1);

            if (output2 != "")
                output2 = output2.Substring(0, output2.Length - 1);

            String[] output = { output1, output2 };
            return output;
        }


        /// <summary>
        /// Replaces ten HTML entities with numbered placeholders for Flash callback output. The
        /// number is the entity's position in the array: &amp;quot; becomes #pwent0# and &amp;lt;
        /// becomes #pwent8#. The client side has to map the numbers back in the same order.
        /// </summary>
        internal string EncodeSpecialChars(string script)
        {
          string[] entities = new string[] 
          {
            "&quot;", 
            "&ldquo;", 
            "&lsaquo;", 
            "&lsquo;", 
            "&rdquo;", 
            "&rsaquo;", 
            "&rsquo;", 
            "&nbsp;",
            "&lt;",
            "&gt;",
          };

          for (int i = 0; i < entities.Length; i++)
          {
              string placeholder = "#pwent" + i + "#";
            script = script.Replace(entities[i], placeholder);
          }

          return script;
        }

        /// <summary>
        /// Calls the page's SaveViewState through reflection and ignores any failure.
        /// </summary>
        internal string InvokePageSaveViewState()
        {
            string state = "";
            try
            {
                System.Reflection.MethodInfo method = PostBackHelpers.FindMethod(page.GetType(), "SaveViewState");
                if (method != null)
                {
                    method.Invoke(page, null);
                }
            }
            catch (Exception) { }

            return state;
        }

        /// <summary>
        /// Returns the page's current __VIEWSTATE value, so a callback can give the client fresh
        /// view state. It tries internal Page members by name: SavePageViewState followed by
        /// OnFormRender when the former exists, otherwise SaveAllState followed by
        /// RenderViewStateFields. The rendered markup is captured in a string and parsed by
        /// ExtractViewStateValue; errors are swallowed and whatever was captured, usually nothing,
        /// is returned.
        /// </summary>
        internal string GetPageViewState()
        {
            string html = "";
            try
            {
                System.Reflection.MethodInfo method = PostBackHelpers.FindMethod(page.GetType(), "SavePageViewState");
                if (method != null)
                {
                    method.Invoke(page, null);
                    method = PostBackHelpers.FindMethod(page.GetType(), "OnFormRender");
                    if (method != null)
                    {
                        StringWriter formWriter = new StringWriter();
                        HtmlTextWriter formHtmlWriter = new HtmlTextWriter(formWriter);
                        // OnFormRender is given the capturing writer and an empty string.
                        object[] formArgs = { formHtmlWriter, "" };
                        method.Invoke(page, formArgs);
                        html = formWriter.ToString();
                    }
                    // Clears the internal flag that records the OnFormRender call just made.
                    System.Reflection.FieldInfo formRenderCalled = PostBackHelpers.FindField(page.GetType(), "_fOnFormRenderCalled");
                    if (formRenderCalled != null)
                    {
                        formRenderCalled.SetValue(page, false);
                    }
                    if (html.Length > -1)
                    {
                        return this.ExtractViewStateValue(html);
                    }

                }
                else
                {
                    method = PostBackHelpers.FindMethod(page.GetType(), "SaveAllState");
                    if (method != null)
                    {
                        method.Invoke(page, null);
                    }
                    method = PostBackHelpers.FindMethod(page.GetType(), "RenderViewStateFields");
                    if (method != null)
                    {
                        StringWriter fieldsWriter = new StringWriter();
                        HtmlTextWriter fieldsHtmlWriter = new HtmlTextWriter(fieldsWriter);
                        object[] fieldsArgs = { fieldsHtmlWriter };
                        method.Invoke(page, fieldsArgs);
                        html = fieldsWriter.ToString();
                        if (html.Length > -1)
                        {
                            return this.ExtractViewStateValue(html);
                        }
                    }
                }
            }
            catch (Exception) { }
            return html;
        }

        /// <summary>
        /// Returns the value attribute of the first tag mentioning __VIEWSTATE. For a hidden input
        /// with name __VIEWSTATE and value abc, splitting on '&gt;' isolates the tag and splitting
        /// on spaces isolates the value part. Splitting that part on double quotes gives value=,
        /// abc and an empty string, so abc is returned. No match or any error returns an empty
        /// string.
        /// </summary>
        internal string ExtractViewStateValue(string html)
        {
            try
            {
                html = html.Trim();
                string[] tags = html.Split('>');
                foreach (string tag in tags)
                {
                    if (tag.IndexOf("__VIEWSTATE") > -1)
                    {
                        string[] parts = tag.Split(' ');
                        foreach (string part in parts)
                        {
                            if (part.IndexOf("value") == 0)
                            {
                                string[] quoted = part.Split('"');
                                if (quoted.Length >= 2)
                                {
                                    return quoted[1];
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            return "";
        }


        // Setup the callback
        internal void OnPageRender(object sender, EventArgs e)
        {
            // Hooked to Page.PreRender by InitializePage and also reached through
            // TriggerPreRender. The PreRenderKey block makes it run once per page, however many
            // live controls hooked it. On a callback, it builds and writes the complete response
            // and ends the request; on a normal request, it adds hidden inputs to the form.
            Control theControl = (Control)control;
            
            if (ClientScriptHelper.IsClientScriptBlockRegistered((Control)control, PostBackHelpers.PreRenderKey))
                return;
            ClientScriptHelper.RegisterClientScriptBlock((Control)control, PostBackHelpers.PreRenderKey, " ");

            try
            {
                // Make all controls visible to ensure rendering
                ArrayList validators = new ArrayList();
                // Two lists are collected with different flags: the first drives visibility
                // forcing and BuildControlScripts, the second the pre-render pass and
                // BuildUpdateScripts.
                validators = PostBackHelpers.CollectControls(page,validators,true,false,false);

                ArrayList controls = new ArrayList();
                controls = PostBackHelpers.CollectControls(page, controls, false, true, true);


                foreach (Control ctrl in validators)
                {
                    if (ctrl is WebControl)
                    {
                        // For each WebControl in the first list whose ViewState can be read, the
                        // current Visible value is saved as VisibleHold and Visible is set true in
                        // view state; RefreshVisibility and AddControlAttributes read VisibleHold
                        // later.
                        StateBag controlViewState = (StateBag)PostBackHelpers.GetPropertyValue(ctrl, "ViewState");
                        if(controlViewState!=null)
                        {
                            controlViewState["VisibleHold"] = ctrl.Visible;
                            controlViewState["Visible"] = true;
                        }
                    }
                }

                if (control.IsCallback) // Special processing for callback controls
                {
                    // Flag the response to buffer so we don't send any stray data
                    page.Response.BufferOutput = true;

                    // Have the controls render their pre-render scripts into the control script buffer
                    foreach (Control ctrl in controls)
                    {
                        // Pre-render is replayed by reflection on visible controls, so their
                        // property-change scripts are buffered before the response is built;
                        // exceptions thrown by OnPreRender are ignored.
                        if (ctrl.Visible == true)
                        {
                            MethodInfo method = PostBackHelpers.FindMethod(ctrl.GetType(), "EnsureChildControls");
                            method.Invoke(ctrl, null);


                            method = PostBackHelpers.FindMethod(ctrl.GetType(), "OnPreRender");
                            object[] args = { e }; // Event arguments are correct server equivelent of null event args

                            //Nothing we can do about exceptions in here right now
                            try
                            {
                                // invokePreRender stays true unless the base-type walk, which
                                // stops at the type named Object, meets a class named
                                // scriptcontrolbase in any letter case.
                                bool invokePreRender = true;
                                Type controlType = ctrl.GetType();
                                string typeName = controlType.Name;
                                // Controls derived from a script control base are skipped
                                while (typeName.ToLower() != "object")
                                {
                                    controlType = controlType.BaseType;
                                    typeName = controlType.Name;
                                    if (typeName.ToLower() == "scriptcontrolbase")
                                    {
                                        invokePreRender = false;
                                        break;
                                    }
                                }
                                if (invokePreRender)
                                {
                                    method.Invoke(ctrl, args);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // Clear out any buffered output
                    page.Response.Clear();

                    // Build up the response
                    string viewStateValue = this.GetPageViewState();
                    string script = "";
                    // After a transfer to another page, CurrentExecutionFilePath differs from
                    // FilePath, and the callback only sends the browser to the executing page
                    // instead of update scripts.
                    if (page.Request.CurrentExecutionFilePath != page.Request.FilePath)
                    {
                        script = "document.location.href='" + page.Request.CurrentExecutionFilePath + "';";
                    }
                    else
                    {
                        try
                        {
                            // Order in the response: update scripts for flagged controls, then
                            // each live control's own scripts, then the shared script, and last
                            // the call that stores the new view state. A failure while building
                            // keeps whatever was assigned before it.
                            script = BuildUpdateScripts(controls) + BuildControlScripts(validators) + GetSharedScript();
                            script += "pwUpdateViewState('" + viewStateValue + "');";
                        }
                        catch (Exception)
                        {
                        }
                    }

                    string output = "";

                    if (control.CallbackType == CallbackType.IFrame)
                    {
                        // For IFrame output, each escaped single quote becomes \\x27 and line
                        // breaks are removed before the output is wrapped below.
                        script = script.Replace("\\'", "\\\\x27");
                        script = script.Replace("\\\"", "!)@(#*$&%");
                        script = script.Replace("!)@(#*$&%", "\\\"");
                        script = PostBackHelpers.StripLineBreaks(script);
                    }
                    // Flash output is sent as script=...&viewState=... pairs. Line breaks are
                    // removed, entities and percent sequences become placeholders, and each +
                    // becomes %2B, because a plus in form-encoded data decodes as a space.
                    if (control.CallbackType == CallbackType.Flash)
                    {
                        script = PostBackHelpers.StripLineBreaks(script);
                        script = EncodeSpecialChars(script);
                        script = script.Replace("%\\\"", ("#pwpercentatt#"));
                        script = script.Replace("%;", ("#pwpercentsty#"));
                        output = "script=" + script.Replace("+", "%2B");
                        output = output + "&viewState=" + viewStateValue.Replace("+", "%2B");
                    }
                    else
                    {
                        output = script;
                    }
                    // The IFrame response is a small HTML page whose script hands the output and
                    // the posted requestId to window.parent.pwInternalFrameCallback. Double quotes
                    // are escaped for the double-quoted argument, while already escaped ones are
                    // parked under a placeholder so they are not escaped twice.
                    if (control.CallbackType == CallbackType.IFrame)
                    {
                        string frameHtml = "<html><body><script type=\"text/javascript\">//<![CDATA[";
                        string frameScript = output.Replace("\\\"", "^&%^$%#$");
                        frameScript = frameScript.Replace("\"", "\\\"");
                        frameScript = frameScript.Replace("^&%^$%#$", "\\\"");
                        // EncodeScriptString turns a missing requestId into an empty string.
                        frameHtml += "window.parent.pwInternalFrameCallback(\"" + EncodeScriptString(page.Request["requestId"]) + "\",\"" + frameScript + "\");";
                        frameHtml += "//]]></script></body></html>";
                        page.Response.Write(frameHtml);
                    }
                    else
                    {
                        page.Response.Write(output);
                    }

                    // With DynamicValidation on and validators present, the response also
                    // re-registers the validators on the client. In Internet Explorer it runs
                    // ValidatorOnLoad after checking that WebUIValidation.js is loaded and reports
                    // Page_ValidationVer 125.
                    if (DynamicValidation)
                    {
                        string validatorIds = GetValidatorClientIds();
                        string validatorScript = "";
                        if (validatorIds != "")
                        {
                            validatorScript = "pwUpdateValidators('" + validatorIds + "');";
                            validatorScript += "Page_ValidationActive = false;";
                            validatorScript += "if (typeof(clientInformation) != \"undefined\" && clientInformation.appName.indexOf(\"Explorer\") != -1)";
                            validatorScript += "{";
                            // In case they didn't include ValidationCore.js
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

                    // Ending here keeps the callback response to exactly what was written above;
                    // Response.End raises ThreadAbortException, which the first catch rethrows.
                    HttpContext.Current.ApplicationInstance.CompleteRequest();
                    page.Response.End();
                }
                else
                {
                    // IF the WindowNotifier is enabled, and not in flash mode, all hell breaks loose if the page
                    // is submitted from an 'HTML' button on the page.  It's possible that this is a flash-specific
                    // issue, but to be safe this change will add the hidden events required for all browsers.
                    HtmlGenericControl holder = null;

                    // Outside a callback, the first HtmlForm directly under the page gets a hidden
                    // input named with the control's ClientID if the form has no such control,
                    // plus a ClientID_hidden shadow input. Both go into one display:none div.
                    foreach (Control formControl in theControl.Page.Controls)
                    {
                        if (formControl is System.Web.UI.HtmlControls.HtmlForm)
                        {
                            if (formControl.FindControl(theControl.ClientID) == null)
                            {
                                if (holder == null)
                                {
                                    holder = new HtmlGenericControl("div");
                                    holder.Attributes.Add("style", "display:none");
                                }
                                HtmlGenericControl hiddenInput = new HtmlGenericControl("input");
                                hiddenInput.Attributes.Add("type", "hidden");
                                hiddenInput.Attributes.Add("id", theControl.ClientID);
                                hiddenInput.Attributes.Add("name", theControl.ClientID);
                                holder.Controls.Add(hiddenInput);
                                formControl.Controls.Add(holder);
                            }
                            if (formControl.FindControl(theControl.ClientID + "_hidden") != null) // The _hidden version won't exist if we already did this in a previous callback
                                break;
                            if (holder == null)
                            {
                                holder = new HtmlGenericControl("div");
                                holder.Attributes.Add("style", "display:none");
                            }

                            HtmlGenericControl hiddenShadow = new HtmlGenericControl("input");
                            hiddenShadow.Attributes.Add("type", "hidden");
                            hiddenShadow.Attributes.Add("id", theControl.ClientID + "_hidden");
                            hiddenShadow.Attributes.Add("name", theControl.ClientID + "_hidden");
                            holder.Controls.Add(hiddenShadow);
                            formControl.Controls.Add(holder);
                            break;
                        }
                    }

                    // Each top-level HtmlForm without a BrowserTypeKey control gets a hidden input
                    // holding the detected browser type, which InitializePage reads on the next
                    // request instead of detecting again.
                    foreach (Control pageControl in this.page.Controls)
                    {
                        if (pageControl is System.Web.UI.HtmlControls.HtmlForm)
                        {
                            HtmlGenericControl browserField = (HtmlGenericControl)pageControl.FindControl(PostBackHelpers.BrowserTypeKey);
                            if (browserField == null)
                            {
                                if (holder == null)
                                {
                                    holder = new HtmlGenericControl("div");
                                    holder.Attributes.Add("style", "display:none");
                                }
                                browserField = new HtmlGenericControl("input");
                                browserField.ID = PostBackHelpers.BrowserTypeKey;
                                browserField.Attributes.Add("type", "hidden");
                                browserField.Attributes.Add("name", PostBackHelpers.BrowserTypeKey);
                                browserField.Attributes.Add("value", this.BrowserType.ToString());
                                holder.Controls.Add(browserField);
                                pageControl.Controls.Add(holder);
                            }
                        }

                    }


                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Response.End's abort ends the page; Mono does not raise it again by itself.
                throw;
            }
            catch (Exception ex)
            {
                // Outside a callback the page's own error handling takes it.
                if (!control.IsCallback)
                    throw;
                // Inside a callback, the exception becomes a callback error response.
                this.HandleCallbackError(ex);
            }
        }

        /// <summary>
        /// Provides a comma-delineated list of the clientids of all validators found in the specified Page or Control collection.  Used primarily
        /// to add the validators to a Briderix.PowerWEB.Zoom Form via JavaScript, without sending the form over the wire.
        /// </summary>
        /// <returns>Returns a string of the form: '[clientid],[clientid],[clientid]'</returns>
        private string GetValidatorClientIds()
        {
            // Unlike GetValidatorIds, only BaseValidator instances count and the IDs are unquoted;
            // for example, two validators give val1,val2, or an empty string when there are none.
            ArrayList ctrls = PostBackHelpers.CollectControls(page, new System.Collections.ArrayList(), true, true, true);
            string val = "";
            foreach (Control ctrl in ctrls)
            {
                if (ctrl is System.Web.UI.WebControls.BaseValidator)
                {
                    val += ctrl.ClientID + ",";
                }
            }
            if (val.Length > 0)
                val = val.Substring(0, val.Length - 1);
            return val;
        }

        private static string EncodeScriptString(string text)
        {
            if (text == null)
                return "";
            System.Text.StringBuilder builder = new System.Text.StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (c < 128 && char.IsLetterOrDigit(c))
                    builder.Append(c);
                else
                    builder.Append("\\u" + ((int)c).ToString("x4"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Lets the owner run the pre-render work directly; the once-per-page guard in OnPageRender
        /// still applies.
        /// </summary>
        internal void TriggerPreRender(EventArgs e)
        {
            OnPageRender(this, e);
        }

        /// <summary>
        /// Deletes the entry from the request's HttpContext.Items.
        /// </summary>
        internal void RemoveSharedItem(string key)
        {
            context.Items[key] = null;
            context.Items.Remove(key);
        }

        /// <summary>
        /// Failures, for example before InitializePage has set page, are ignored.
        /// </summary>
        internal void StoreInPageContext(string key, object value)
        {
            try
            {
                PostBackHelpers.SetPageValue(key, value, page);
            }
            catch { }
        }

        /// <summary>
        /// Unlike StoreInPageContext, errors here reach the caller.
        /// </summary>
        internal object ReadPageContextValue(string key)
        {
            return PostBackHelpers.GetPageValue(key, page);
        }

        #region Script Generation
        /// <summary>
        /// Renders scripts for all visible updatable controls on the page.
        /// </summary>
        /// <param name="controls">An ArrayList of all visible controls</param>
        /// <returns></returns>
        private string BuildUpdateScripts(System.Collections.ArrayList controls)
        {
            string script = "";

            foreach (Control ctrl in controls)
            {
                if (ctrl is System.Web.UI.WebControls.WebControl)
                {
                    System.Web.UI.WebControls.WebControl updatable = (System.Web.UI.WebControls.WebControl)ctrl;
                    // Only WebControls whose LiveControlUpdate or PWCallbackUpdate attribute
                    // equals true, ignoring case, are re-rendered. The markup is turned into a
                    // script for that ClientID by BuildOuterHtmlScript.
                    if (System.String.Compare(updatable.Attributes["LiveControlUpdate"], "true", true) == 0 || System.String.Compare(updatable.Attributes["PWCallbackUpdate"], "true", true) == 0)
                    {
                        if (ShouldRenderScripts(updatable))
                        {
                            // Provides the scripts from the Sources aggregated into BufferedScript
                            string html = PostBackHelpers.RenderControlHtml(ctrl);
                            script += ResolveClientScriptFor(html, ctrl.ClientID);
                        }
                    }
                }
            }
            return script;
        }
        #endregion

        private bool ShouldRenderScripts(WebControl ctrl)
        {
            return true;
        }

        /// <summary>
        /// Checks Items directly, so reading SharedScript does not create an empty writer only to
        /// return nothing.
        /// </summary>
        private string GetSharedScript()
        {
            if (context.Items[PostBackHelpers.SharedScriptWriterKey] == null)
                return "";
            return SharedScript.ToString();
        }

        #region Control Script Rendering
        private string BuildControlScripts(ArrayList controls)
        {
            string scripts = "";
            string soundScripts = "";
            bool isLiveCallback = false;
            foreach (Control ctrl in controls)
            {
                // Only controls that implement the live-control interface and report both
                // IsCallback and IsLive contribute; LiveSound scripts go ahead of all others.
                isLiveCallback = (ControlReflection.ImplementsLiveControl(ctrl) && ControlReflection.GetIsCallback(ctrl) && ControlReflection.GetIsLive(ctrl));
                if (isLiveCallback == true)
                {
                    if (ControlReflection.TypeNameMatches(ctrl, "LiveSound"))
                    {
                        soundScripts += ControlReflection.InvokeGetScript(ctrl);
                    }
                    else
                    {
                        scripts += ControlReflection.InvokeGetScript(ctrl);
                    }
                }
            }
            return soundScripts + scripts;
        }
        #endregion

        /// <summary>
        /// Raises the owner's events for the event name posted in EventTargetKey. Location and key
        /// events also need EventArgsKey and are skipped without it. A Click on a LiveButton or
        /// LiveLinkButton raises both Click and, when arguments exist, LocationClick; a
        /// LiveImageButton never gets the plain Click from here.
        /// </summary>
        internal void ProcessPostbackEvents()
        {
            HttpRequest request = page.Request;
            if (request[PostBackHelpers.EventTargetKey] == "GotFocus")
            {
                RaiseGotFocus(new EventArgs());
            }
            if (request[PostBackHelpers.EventTargetKey] == "LostFocus")
            {
                RaiseLostFocus(new EventArgs());
            }
            if (request[PostBackHelpers.EventTargetKey] == "Click" && !ControlReflection.TypeNameMatches(control, "LiveImageButton"))
            {
                RaiseClick(new EventArgs());
            }
            if (request[PostBackHelpers.EventTargetKey] == "LocationClick" || ((ControlReflection.TypeNameMatches(control, "LiveButton") || ControlReflection.TypeNameMatches(control, "LiveLinkButton")) && request[PostBackHelpers.EventTargetKey]=="Click"))
            {
                if (request[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseLocationClick(args);
                }
            }
            if (request[PostBackHelpers.EventTargetKey] == "ContextMenuChanged")
            {
                if (request[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseContextMenuChanged(args);
                }
            }
            if (request[PostBackHelpers.EventTargetKey] == "DoubleClick")
            {
                if (request[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseDoubleClick(args);
                }
            }
            if (request[PostBackHelpers.EventTargetKey] == "HelpRequested")
            {
                if (request[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseHelpRequested(args);
                }
            }
            if (request[PostBackHelpers.EventTargetKey] == "MouseDown")
            {
                if (request[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseMouseDown(args);
                }
            }
            if (request[PostBackHelpers.EventTargetKey] == "MouseEnter")
            {
                if (request[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseMouseEnter(args);
                }
            }
            if (request[PostBackHelpers.EventTargetKey] == "MouseLeave")
            {
                if (request[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseMouseLeave(args);
                }
            }
            if (request[PostBackHelpers.EventTargetKey] == "MouseUp")
            {
                if (request[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs args = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseMouseUp(args);
                }
            }
            if (request[PostBackHelpers.EventTargetKey] == "KeyDown")
            {
                if (request[PostBackHelpers.EventArgsKey] != null)
                {
                    KeyEventArgs args = PostBackHelpers.ParseKeyEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseKeyDown(args);
                }
            }
            if (request[PostBackHelpers.EventTargetKey] == "KeyPress")
            {
                if (request[PostBackHelpers.EventArgsKey] != null)
                {
                    KeyEventArgs args = PostBackHelpers.ParseKeyEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseKeyPress(args);
                }
            }
            if (request[PostBackHelpers.EventTargetKey] == "KeyUp")
            {
                if (request[PostBackHelpers.EventArgsKey] != null)
                {
                    KeyEventArgs args = PostBackHelpers.ParseKeyEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseKeyUp(args);
                }
            }
        }

        #region Script Initialization

        /// <summary>
        /// Adds the attributes and inline style a live web control needs when rendering; owners
        /// that are not ILiveWebControl get nothing. A client event attribute is emitted only when
        /// a handler is registered. It calls pwBeginCallback with x@y mouse coordinates or
        /// keyCode@alt@ctrl@shift key data.
        /// </summary>
        internal void AddControlAttributes(HtmlTextWriter writer)
        {
            if (control is ILiveWebControl)
            {
                // Force an ID constant
                if (((Control)control).ID == null)
                    writer.AddAttribute("ID", ((Control)control).ClientID);

                // Some CSS that's critical to callbacks
                if (!((ILiveWebControl)control).Top.IsEmpty || !((ILiveWebControl)control).Left.IsEmpty)
                {
                    // A position rule already in the style attribute or Style collection is
                    // removed first, so position is not declared twice; top and left below do the
                    // same.
                    this.RemoveStyleProperty("position");
                    ((WebControl)control).Style.Add("position", "absolute");
                }
                if (!((ILiveWebControl)control).Top.IsEmpty)
                {
                    this.RemoveStyleProperty("top");
                    ((WebControl)control).Style.Add("top", ((ILiveWebControl)control).Top.ToString());
                }
                if (!((ILiveWebControl)control).Left.IsEmpty)
                {
                    this.RemoveStyleProperty("left");
                    ((WebControl)control).Style.Add("left", ((ILiveWebControl)control).Left.ToString());
                }
                // Non-IE browsers grey disabled text with the same color WriteEnabledState uses.
                if (((WebControl)control).Enabled == false && control.BrowserType != BrowserType.IE)
                {
                    writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "#ACA899");
                }

                // A control that was hidden before OnPageRender forced it visible still renders,
                // but with display none.
                if (VisibleHold == false)
                {
                    writer.AddStyleAttribute("display", "none");
                }

                if (events[contextMenuChangedEvent] != null)
                {
                    // Returning false from oncontextmenu keeps the browser's own context menu from
                    // opening.
                    writer.AddAttribute("oncontextmenu", this.BuildBeginCallbackScript("ContextMenuChanged", "event.clientX + '@' + event.clientY") + "return false;");
                }
                if (events[gotFocusEvent] != null)
                {
                    writer.AddAttribute("onfocus", this.BuildBeginCallbackScript("GotFocus","''"));
                }
                if (events[lostFocusEvent] != null)
                {
                    // IE-family browsers get onfocusout; other browsers get onblur.
                    if((control.BrowserType == BrowserType.IE || control.BrowserType == BrowserType.IE5 || control.BrowserType == BrowserType.IE5Mac))
                    {
                        writer.AddAttribute("onfocusout", this.BuildBeginCallbackScript("LostFocus", "''"));
                    }
                    else
                    {
                        writer.AddAttribute("onblur", this.BuildBeginCallbackScript("LostFocus", "''"));
                    }

                }
                // When both Click and LocationClick handlers exist, both add an onclick attribute,
                // the LocationClick one second.
                if (events[clickEvent] != null)
                {
                    // do this unless we're a LiveImageButton (which is handled in processrequest)
                    if (!ControlReflection.TypeNameMatches(control, "LiveImageButton"))
                    {
                        writer.AddAttribute("onclick", this.BuildBeginCallbackScript("Click", "''"));
                    }
                }
                if (events[locationClickEvent] != null)
                {
                    // do this unless we're a LiveImageButton (which is handled in processrequest)
                    if (!ControlReflection.TypeNameMatches(control, "LiveImageButton"))
                    {
                        writer.AddAttribute("onclick", this.BuildBeginCallbackScript("LocationClick", "event.clientX + '@' + event.clientY"));
                    }
                }
                if (events[doubleClickEvent] != null)
                {
                    writer.AddAttribute("ondblclick", this.BuildBeginCallbackScript("DoubleClick", "event.clientX + '@' + event.clientY") + "return false;");
                }
                if (events[mouseDownEvent] != null)
                {
                    writer.AddAttribute("onmousedown", this.BuildBeginCallbackScript("MouseDown", "event.clientX + '@' + event.clientY"));
                }
                if (events[mouseEnterEvent] != null)
                {
                    // IE-family browsers get onmouseenter and onmouseleave; other browsers get
                    // onmouseover and onmouseout.
                    if (control.BrowserType == BrowserType.IE || control.BrowserType == BrowserType.IE5 || control.BrowserType == BrowserType.IE5Mac)
                    {
                        writer.AddAttribute("onmouseenter", this.BuildBeginCallbackScript("MouseEnter", "event.clientX + '@' + event.clientY"));
                    }
                    else
                    {
                        writer.AddAttribute("onmouseover", this.BuildBeginCallbackScript("MouseEnter", "event.clientX + '@' + event.clientY"));
                    }

                }
                if (events[mouseLeaveEvent] != null)
                {
                    if (control.BrowserType == BrowserType.IE || control.BrowserType == BrowserType.IE5 || control.BrowserType == BrowserType.IE5Mac)
                    {
                        writer.AddAttribute("onmouseleave", this.BuildBeginCallbackScript("MouseLeave", "event.clientX + '@' + event.clientY"));
                    }
                    else
                    {
                        writer.AddAttribute("onmouseout", this.BuildBeginCallbackScript("MouseLeave", "event.clientX + '@' + event.clientY"));
                    }

                }
                if (events[mouseUpEvent] != null)
                {
                    writer.AddAttribute("onmouseup", this.BuildBeginCallbackScript("MouseUp", "event.clientX + '@' + event.clientY"));
                }

                // Outside the IE family, help detection runs through onkeydown instead of onhelp.
                // It shares one onkeydown attribute with KeyDown: pwCheckMozillaHelpRequested runs
                // first, then the KeyDown callback if a handler exists.
                bool checkMozillaHelp = false;
                bool mozillaKeyDown = false;
                if (events[helpRequestedEvent] != null) // HelpRequested
                {
                    if (control.BrowserType == BrowserType.IE || control.BrowserType == BrowserType.IE5 || control.BrowserType == BrowserType.IE5Mac)
                    {
                        writer.AddAttribute("onhelp", this.BuildBeginCallbackScript("HelpRequested", "event.clientX + '@' + event.clientY"));
                    }
                    else
                    {
                        checkMozillaHelp = true;
                    }
                }
                if (events[keyDownEvent] != null)
                {
                    if (control.BrowserType == BrowserType.IE || control.BrowserType == BrowserType.IE5 || control.BrowserType == BrowserType.IE5Mac)
                    {
                        writer.AddAttribute("onkeydown", this.BuildBeginCallbackScript("KeyDown", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey"));
                    }
                    else
                    {
                        mozillaKeyDown = true;
                    }
                }
                if (checkMozillaHelp || mozillaKeyDown)
                {
                    string keyDownScript = "";
                    if (checkMozillaHelp)
                        keyDownScript += "pwCheckMozillaHelpRequested(event);";
                    if (mozillaKeyDown)
                        keyDownScript += this.BuildBeginCallbackScript("KeyDown", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey");

                    writer.AddAttribute("onkeydown", keyDownScript);
                }

                if (events[keyPressEvent] != null)
                {
                    writer.AddAttribute("onkeypress", this.BuildBeginCallbackScript("KeyPress", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey"));
                }
                if (events[keyUpEvent] != null)
                {
                    writer.AddAttribute("onkeyup", this.BuildBeginCallbackScript("KeyUp", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey"));
                }
            }
        }


        /// <summary>
        /// Deletes one property, matched by name ignoring case and surrounding spaces, from the raw
        /// style attribute and the WebControl's Style collection. For example, style
        /// position:relative;top:5px with name position becomes top:5px;. Matching Style keys are
        /// collected first and removed afterwards, because the collection cannot change while it is
        /// enumerated. Without a style attribute, nothing changes.
        /// </summary>
        internal void RemoveStyleProperty(string name)
        {
            string style = ((IAttributeAccessor)control).GetAttribute("style");
            string kept = "";
            if (style == null)
            {
                return;
            }
            string[] rules = style.Split(';');
            int i;
            for (i = 0; i < rules.Length; i++)
            {
                string[] parts = rules[i].Split(':');
                if (parts[0].Trim().ToUpper() != name.Trim().ToUpper())
                {
                    kept = kept + rules[i] + ";";
                }
            }
            string keys = "";
            foreach (string styleKey in ((WebControl)control).Style.Keys)
            {
                if(styleKey.ToUpper() == name.Trim().ToUpper())
                {
                    keys = keys + styleKey + "|";
                }
            }
            foreach (string key in keys.Split('|'))
            {
                if(key != "")
                {
                    ((WebControl)control).Style.Remove(key);
                }
            }

            ((IAttributeAccessor)control).SetAttribute("style", kept);
        }
        /// <summary>
        /// Replaces the first rule whose upper-cased text starts with name, compared as given, with
        /// name:value, then rebuilds the attribute with a semicolon after each rule. For example,
        /// name TOP and value 5px turn left:1px;top:9px into left:1px;TOP:5px;. No match adds
        /// nothing, and a missing style attribute is left alone.
        /// </summary>
        internal void SetStyleProperty(string name, string value)
        {
            string style = ((IAttributeAccessor)control).GetAttribute("style");
            if (style == null)
            {
                return;
            }
            string[] rules = style.Split(';');
            int i;
            for (i = 0; i < rules.Length; i++)
            {
                if (rules[i].ToUpper().StartsWith(name))
                {
                    rules[i] = name + ":" + value;
                    break;
                }
            }
            style = "";
            int j;
            for (j = 0; j < rules.Length; j++)
            {
                style = style + rules[j] + ";";
            }
            ((IAttributeAccessor)control).SetAttribute("style", style);
        }

        /// <summary>
        /// Renders a live control and appends its client script to the request-wide SharedScript
        /// writer, which GetSharedScript adds to a callback response; a control that is not live
        /// writes nothing.
        /// </summary>
        internal void WriteLiveScript()
        {
            if (control.IsLive)
            {
                string html = PostBackHelpers.RenderControlHtml((Control)control);
                html = ResolveClientScript(html);
                this.SharedScript.Write(html);
            }
        }
        #endregion

        #region Script Finalization
        /// <summary>
        /// Collects the control's pending client script: style script, then the regular buffer,
        /// then the temp buffer. AutogenScripts, when present, is read as a bool property, and
        /// doForceScripts as a private bool field. With autogen off and nothing forcing scripts, an
        /// empty string is returned.
        /// </summary>
        internal string GetAutogenScripts()
        {
            bool autogen = true;
            bool forceScripts = false;
            System.Reflection.PropertyInfo autogenProperty = control.GetType().GetProperty("AutogenScripts");
            if (autogenProperty != null)
            {
                autogen = (bool)autogenProperty.GetValue(control, null);
            }

            // Forcing scripts on
            FieldInfo forceScriptsField = control.GetType().GetField("doForceScripts", BindingFlags.NonPublic | BindingFlags.Instance);
            if(forceScriptsField != null)
            {
                forceScripts = (bool)forceScriptsField.GetValue(control);
            }

            string script = "";
            script += BufferedScript.ToString();
            script += TempBufferedScript.ToString();

            // Standard CSS rendering for WebControl Derivables
            if (control is WebControl)
            {
                WebControl asWebControl = (WebControl)control;

                // The style script goes first, so base style statements run before the buffered
                // property changes.
                script = StyleScriptBuilder.BuildStyleScript(asWebControl) + script;
            }


            if ((autogen != true) && (forceScripts != true))
            {
                script = "";
            }

            return script;
        }
        #endregion

        /// <summary>
        /// Calls the owner's non-public SaveViewState by reflection and returns its state object.
        /// </summary>
        internal object InvokeSaveViewState()
        {
            return control.GetType().GetMethod("SaveViewState", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, null);
        }

        internal string GetPageKey()
        {
            return pageKey;
        }

        internal string NormalizeKey(string key)
        {
            return key;
        }

        /// <summary>
        /// Combines the key with the control's ClientID through
        /// PostBackHelpers.BuildInnerHtmlScript.
        /// </summary>
        internal string ResolveClientKey(string key) // Fixes up sources 
        {
            string clientId = ((Control)control).ClientID;
            return ResolveKeyForClient(key, clientId);
        }

        internal string ResolveKeyForClient(string key, string clientId)
        {
            return PostBackHelpers.BuildInnerHtmlScript(key, clientId);
        }

        /// <summary>
        /// Same for outer HTML, passing the detected browser type along.
        /// </summary>
        internal string ResolveClientScript(string html) // Fixes up sources 
        {
            string clientId = ((Control)control).ClientID;
            return ResolveClientScriptFor(html, clientId);
        }

        internal string ResolveClientScriptFor(string html, string clientId)
        {
             return PostBackHelpers.BuildOuterHtmlScript(html, clientId,BrowserType);
        }

        /// <summary>
        /// Builds the pwBeginCallback call for one client event. Arguments in order: UniqueID,
        /// event name, the raw JavaScript expression for its arguments, pwInternalCallback, an
        /// empty string, Blocking, wait element client ID, encoded wait message, PW_SHOWALERT or
        /// PW_DISABLEAUTOBEHAVIOR, error message (ShowAlert only) and UpdateAll. During an IFrame
        /// callback, the trailing semicolon is omitted.
        /// </summary>
        internal string BuildBeginCallbackScript(string eventName, string eventArgs)
        {

            string waitElementId = GetWaitElementClientId();
            string waitMessage = PostBackHelpers.EncodeScriptWithBackslash(((ILiveCallbackHandler)control).WaitMessage, true, true);
            string errorMessage = ((ILiveCallbackHandler)control).ErrorBehavior == ErrorBehavior.ShowAlert ? PostBackHelpers.EncodeScriptWithBackslash(((ILiveCallbackHandler)control).ErrorMessage, true, true) : "";
            string errorFlag = ((ILiveCallbackHandler)control).ErrorBehavior == ErrorBehavior.ShowAlert ? "PW_SHOWALERT" : "PW_DISABLEAUTOBEHAVIOR";
            if (control.IsCallback && control.CallbackType == CallbackType.IFrame)
            {
                return "pwBeginCallback('" + ((Control)control).UniqueID + "', '" + eventName + "'," + eventArgs + ", 'pwInternalCallback', '', " + ((ILiveCallbackHandler)control).Blocking.ToString().ToLower() + ", '" + waitElementId + "','" + waitMessage + "'," + errorFlag + ",'" + errorMessage + "'," + UpdateAll.ToString().ToLower() + ")";
            }
            else
            {
                return "pwBeginCallback('" + ((Control)control).UniqueID + "', '" + eventName + "'," + eventArgs + ", 'pwInternalCallback', '', " + ((ILiveCallbackHandler)control).Blocking.ToString().ToLower() + ", '" + waitElementId + "','" + waitMessage + "'," + errorFlag + ",'" + errorMessage + "'," + UpdateAll.ToString().ToLower() + ");";
            }
        }

        /// <summary>
        /// Resolves WaitElementID, a server ID, to a client ID by calling FindControl on the parent
        /// and then each ancestor in turn, taking the first hit. An ID that is not found stays as
        /// given, and null becomes empty.
        /// </summary>
        internal string GetWaitElementClientId()
        {

            string id = ((ILiveCallbackHandler)control).WaitElementID;

            if (control is Control && id != null && id.Length > 0)
            {
                Control parent = ((Control)control).Parent;
                while (parent != null)
                {
                    Control found = parent.FindControl(id);
                    if (found != null)
                    {
                        id = found.ClientID;
                        break;
                    }
                    parent = parent.Parent;
                }
            }

            if (id != null)
            {
                return id;
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// With escapeQuotes during a callback, each single quote becomes \' so the script can be
        /// embedded in a single-quoted string.
        /// </summary>
        internal string BuildCallbackScript(string eventName, string eventArgs, bool escapeQuotes)
        {
            string script = BuildBeginCallbackScript(eventName, eventArgs);
            if (escapeQuotes && control.IsCallback)
            {
                script = script.Replace("'", "\\'");
            }
            return script;
        }
        #endregion
        #region Property Accessors
        #region State Properties
        /// <summary>
        /// Determines whether or not a given control update is a DynamicLoad.
        /// </summary>
        internal bool IsDynamicLoad
        {
            // Unset counts as true; InitializePage stores false on first requests.
            get
            {
                object o = viewState["IsDynamicLoad"];
                return (o == null || (bool)o);
            }
            set { viewState["IsDynamicLoad"] = value; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Sets / determines whether or not diagnostic mode is enabled.
        /// </summary>
        internal bool Debug
        {
            // Keeps the control's value and the page-wide value in step. A page value alone is
            // copied into view state, and a local value alone is copied to the page. When both or
            // neither exist, the page value wins, and false is the default.
            get
            {
                // First, determine the diagnostic mode from global properties.
                object pageValue = ReadPageContextValue(PostBackHelpers.DebugKey);
                object localValue = viewState["Debug"];

                // Convert the global property to a local one, if necessary
                if (pageValue != null && localValue == null)
                {
                    viewState["Debug"] = pageValue;
                    return (bool)pageValue;
                }
                else if (localValue != null && pageValue == null)
                {
                    StoreInPageContext(PostBackHelpers.DebugKey, localValue);
                    return (bool)localValue;
                }
                else
                {
                    return (pageValue != null && (bool)pageValue);
                }
            }
            // Updates both stores and, during a callback, emits the new pwDiagnosticMode value to
            // the client.
            set
            {
                viewState["Debug"] = value;
                StoreInPageContext(PostBackHelpers.DebugKey, value);
                WriteDebugMode();
            }
        }

        internal BrowserType BrowserType
        {
            //No longer serialize the live browsertype.  Force the viewstate to update itself from the
            //current request property or some kind of other actual live property source.
            get
            {
                // A cached value is returned at once. Otherwise the page-wide value is read and
                // cached, and NotSet is returned while neither exists.
                if (detectedBrowser != BrowserType.NotSet)
                    return detectedBrowser;

                object o = ReadPageContextValue(PostBackHelpers.BrowserTypeKey);
                if (o == null)
                    return detectedBrowser;
                detectedBrowser = (BrowserType)o;
                return detectedBrowser;
            }
            set
            {
                // Only a changed value is written to the page context.
                if (detectedBrowser != value)
                {
                    StoreInPageContext(PostBackHelpers.BrowserTypeKey, value);
                    detectedBrowser = value; 
                }
            }
        }
        internal CallbackType CallbackType
        {
            get
            {
                // Same pattern as BrowserType, with AutoDetect as the unknown value.
                if (detectedCallbackType != CallbackType.AutoDetect)
                    return detectedCallbackType;

                object o = ReadPageContextValue(PostBackHelpers.CallbackTypeKey);
                if (o == null)
                    return detectedCallbackType;
                detectedCallbackType = (CallbackType)o;
                return detectedCallbackType;
            }
            set
            {
                if (detectedCallbackType != value)
                {
                    StoreInPageContext(PostBackHelpers.CallbackTypeKey, value);
                    detectedCallbackType = value;
                }
            }
        }



        /// <summary>
        /// Gets or sets user-defined state for the control.
        /// </summary>
        internal object Tag
        {
            
            get
            {
                try
                {
                    // Stored in Session under pw plus UniqueID plus _Tag, so it lasts across
                    // requests of one session; reading without a session returns null, while
                    // setting lets the error through.
                    return ((Control)control).Page.Session["pw" + ((Control)control).UniqueID + "_Tag"];
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                ((Control)control).Page.Session["pw" + ((Control)control).UniqueID + "_Tag"] = value;
            }
        }

        /// <summary>
        /// Sets / determines whether or not the callback blocks the page.
        /// </summary>
        internal bool Blocking
        {
            get
            {
                // Unset means not blocking.
                object o = viewState["Blocking"];
                return (o != null && (bool)o);
            }
            set
            {
                viewState["Blocking"] = value;
            }
        }

        /// <summary>
        /// Gets the Events Handler.  Enables the Events methods in the public class.
        /// Should not be called by external classes.
        /// </summary>
        internal EventHandlerList Events
        {
            get { return events; }
        }

        /// <summary>
        /// Sets / determines whether or not the Control will call server code.
        /// </summary>
        internal bool EnableCallback
        {
            get
            {
                // Unset means callbacks are enabled.
                object o = viewState["EnableCallback"];
                return (o == null || (bool)o);
            }
            set {
                viewState["EnableCallback"] = value;
            }
        }

        /// <summary>
        /// The Client ID of the element that will be enabled or disabled during an in-progress callback.
        /// This property can optionally identify any element on the page.  If the ID is not found,
        /// then the WaitElementID will be searched for on the parents of the current Control.
        /// </summary>
        internal string WaitElementID
        {
            get
            {
                // Unset yields an empty string, which GetWaitElementClientId passes through
                // unchanged.
                object o = viewState["WaitElementID"];
                if (o != null)
                {
                    return (string)o;
                }
                return "";
            }
            set
            {
                viewState["WaitElementID"] = value;
            }
        }

        /// <summary>
        /// The message to be displayed in a generated AlertBox (Web Server Controls) or the supplied Window Notifier
        /// (Batch 3 Controls) during an in-progress callback.
        /// </summary>
        internal string WaitMessage
        {
            get
            {
                // Unset yields the fixed text Processing....
                object o = viewState["WaitMessage"];
                if (o != null)
                {
                    return (string)o;
                }
                return "Processing...";
            }
            set {
                viewState["WaitMessage"] = value;
            }
        }

        /// <summary>
        /// The action that Live Controls will take in response.  ShowAlert will trigger an (out-of-callback)
        /// alert box containing the ErrorMessage.  ShowInBrowser will trigger PWebException details to show
        /// up in the calling browser, Eat will eat and suppress exceptions, Default will cause a downstream default 
        /// behavior to process.
        /// </summary>
        internal ErrorBehavior ErrorBehavior
        {
            get
            {
                // Unset yields ErrorBehavior.Default.
                object o = viewState["ErrorBehavior"];
                if (o != null)
                {
                    return (ErrorBehavior)o;
                }
                return ErrorBehavior.Default;
            }
            set {
                viewState["ErrorBehavior"] = value;
            }
        }

        /// <summary>
        /// If ErrorBehavior is set to ShowAlert, then this is the message that will show up in the AlertBox (Web Server
        /// Controls) or the supplied Window Notifier (Batch 3 Controls).
        /// </summary>
        internal string ErrorMessage
        {
            get
            {
                // Unset yields the localized UnhandledException text.
                object o = viewState["ErrorMessage"];
                if (o != null)
                {
                    return (string)o;
                }
                return ResourceHelper.GetLocalizedString("UnhandledException");
            }
            set {
                viewState["ErrorMessage"] = value;
            }
        }

        /// <summary>
        /// UpdateAll If true, all LiveControls will be updated to reflect changes; if false, only changed controls will be updated.
        /// </summary>
        internal bool UpdateAll
        {
            get
            {
                // Unset means all controls are updated.
                object o = viewState["UpdateAll"];
                return (o == null || (bool)o);
            }
            set {
                viewState["UpdateAll"] = value;
            }
        }

        internal bool VisibleHold
        {
            //Holds the visible property state so it can be (viewstate) restored later after the callback is processed.
            get
            {
                // Unset counts as visible.
                object o = viewState["VisibleHold"];
                return (o == null || (bool)o);
            }
            set
            {
                viewState["VisibleHold"] = value;
            }
        }

        internal bool Visible
        {
            get
            {
                object o = viewState["Visible"];
                return (o == null || (bool)o);
            }
            // The new value is stored, a display script is emitted only while IsLive is true (and
            // only during a callback), and VisibleHold is kept equal to it.
            set
            {
                viewState["Visible"] = value;
                if (IsLive)
                    WriteVisibility();
                VisibleHold = value;
            }
        }

        internal Unit Left
        {
            // Outside an HTTP request, as in the designer, the result is empty. Otherwise an empty
            // stored value falls back to the control's LEFT style entry, parsed by Unit and
            // cached; a style left of 10px yields a 10px Unit. An unparseable style value makes
            // the Unit constructor throw.
            get
            {
                if (HttpContext.Current == null)
                    return Unit.Empty;
                object o = viewState["Left"];
                Unit unit = (o == null) ? Unit.Empty : (Unit)o;
                if (unit.IsEmpty)
                {
                    string style = GetStyleValue("LEFT");
                    if (style != null)
                    {
                        unit = new Unit(style);
                        viewState["Left"] = unit;
                    }
                }
                return unit;
            }
            set
            {
                // The stored value is also sent as script during a callback.
                viewState["Left"] = value;
                WriteLeft();
            }
        }

        internal Unit Top
        {
            // Works like Left, reading the TOP style entry instead.
            get
            {
                if (HttpContext.Current == null)
                    return Unit.Empty;
                object o = viewState["Top"];
                Unit unit = (o == null) ? Unit.Empty : (Unit)o;
                if (unit.IsEmpty)
                {
                    string style = GetStyleValue("TOP");
                    if (style != null)
                    {
                        unit = new Unit(style);
                        viewState["Top"] = unit;
                    }
                }
                return unit;
            }
            set
            {
                viewState["Top"] = value;
                WriteTop();
            }
        }
        /// <summary>
        /// Case-insensitive lookup of one key in the owner's Style collection; returns null when it
        /// is absent.
        /// </summary>
        internal string GetStyleValue(string name)
        {
            IEnumerator keys = webControl.Style.Keys.GetEnumerator();
            while (keys.MoveNext())
            {
                string key = (string)keys.Current;
                if (key.ToUpper() == name.ToUpper())
                {
                    return webControl.Style[key];
                }
            }
            return null;
        }
        #endregion

        #region Context Properties
        internal System.IO.StringWriter SharedScript
        {
            // One writer per request, created on first use in HttpContext.Items and shared by all
            // live controls; null when no context was supplied.
            get
            {
                if (context == null)
                    return null;

                object sw = context.Items[PostBackHelpers.SharedScriptWriterKey];
                if(sw == null)
                {
                    sw = new System.IO.StringWriter();
                    context.Items[PostBackHelpers.SharedScriptWriterKey] = sw;
                }
                
                return (System.IO.StringWriter)sw;
            }
        }

        /// <summary>
        /// Provides a scripting placeholder of 'full scripts' that need to make it down for
        /// LiveImageButton and other controls whose styles don't live in the element created
        /// by the control.
        /// </summary>
        internal StringWriter BufferedScript
        {
            get { return bufferedWriter; }
        }

        /// <summary>
        /// Provides a scripting placeholder of 'includable scripts'.  The stringwriter passed into
        /// each element's call to generate script information is a pointer to this StringWriter.
        /// This is a pointer to the script generated during Prerender.
        /// </summary>
        internal StringWriter TempBufferedScript
        {
            get { return tempWriter; }
        }

        internal bool IsCallback
        {
            get { return isCallback; }
            set { isCallback = value; }
        }

        internal bool IsLive
        {
            get { return isLive; }
            set { isLive = value; }
        }
        internal bool DynamicValidation
        {
            get
            {
                // Unset means dynamic validation is off.
                object o = viewState["DynamicValidation"];
                return (o != null && (bool)o);
            }
            set {
                viewState["DynamicValidation"] = value;
            }
        }
        #endregion
        #endregion
        #region Event Declarations

        /// <summary>
        /// Each Add and Remove pair uses this instance's key object in the owner's
        /// EventHandlerList; AddControlAttributes checks the same keys to decide which client
        /// events to wire.
        /// </summary>
        internal void AddClickHandler(Delegate handler) { events.AddHandler(clickEvent, handler); }
        internal void RemoveClickHandler(Delegate handler) { events.RemoveHandler(clickEvent, handler); }

        internal void AddContextMenuChangedHandler(Delegate handler) { events.AddHandler(contextMenuChangedEvent, handler); }
        internal void RemoveContextMenuChangedHandler(Delegate handler) { events.RemoveHandler(contextMenuChangedEvent, handler); }

        internal void AddGotFocusHandler(Delegate handler) { events.AddHandler(gotFocusEvent, handler); }
        internal void RemoveGotFocusHandler(Delegate handler) { events.RemoveHandler(gotFocusEvent, handler); }

        internal void AddLostFocusHandler(Delegate handler) { events.AddHandler(lostFocusEvent, handler); }
        internal void RemoveLostFocusHandler(Delegate handler) { events.RemoveHandler(lostFocusEvent, handler); }

        internal void AddLocationClickHandler(Delegate handler) { events.AddHandler(locationClickEvent, handler); }
        internal void RemoveLocationClickHandler(Delegate handler) { events.RemoveHandler(locationClickEvent, handler); }

        internal void AddDoubleClickHandler(Delegate handler) { events.AddHandler(doubleClickEvent, handler); }
        internal void RemoveDoubleClickHandler(Delegate handler) { events.RemoveHandler(doubleClickEvent, handler); }

        internal void AddHelpRequestedHandler(Delegate handler) { events.AddHandler(helpRequestedEvent, handler); }
        internal void RemoveHelpRequestedHandler(Delegate handler) { events.RemoveHandler(helpRequestedEvent, handler); }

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

        internal void AddChangedHandler(Delegate handler) { events.AddHandler(changedEvent, handler); }
        internal void RemoveChangedHandler(Delegate handler) { events.RemoveHandler(changedEvent, handler); }
        #endregion
        #region Event Implementations

        internal void RaiseGotFocus(EventArgs e)
        {
            // Each Raise method casts the stored delegate to the type for its event and calls it
            // with the owner as sender; a handler of another delegate type makes the cast throw.
            EventHandler handler = (EventHandler)events[gotFocusEvent];
            if (handler != null)
                handler(control, e);
        }

        internal void RaiseLostFocus(EventArgs e)
        {
            EventHandler handler = (EventHandler)events[lostFocusEvent];
            if (handler != null)
                handler(control, e);
        }

        internal void RaiseClick(EventArgs e)
        {
            EventHandler handler = (EventHandler)events[clickEvent];
            if (handler != null)
                handler(control, e);
        }

        internal void RaiseContextMenuChanged(LocationEventArgs e)
        {
            LocationEventHandler handler = (LocationEventHandler)events[contextMenuChangedEvent];
            if (handler != null)
                handler(control, e);
        }

        internal void RaiseLocationClick(LocationEventArgs e)
        {
            LocationEventHandler handler = (LocationEventHandler)events[locationClickEvent];
            if (handler != null)
                handler(control, e);
        }
        internal void RaiseDoubleClick(LocationEventArgs e)
        {
            LocationEventHandler handler = (LocationEventHandler)events[doubleClickEvent];
            if (handler != null)
                handler(control, e);
        }

        internal void RaiseHelpRequested(LocationEventArgs e)
        {
            LocationEventHandler handler = (LocationEventHandler)events[helpRequestedEvent];
            if (handler != null)
                handler(control, e);
        }

        internal void RaiseMouseDown(LocationEventArgs e)
        {
            LocationEventHandler handler = (LocationEventHandler)events[mouseDownEvent];
            if (handler != null)
                handler(control, e);
        }

        internal void RaiseMouseEnter(LocationEventArgs e)
        {
            LocationEventHandler handler = (LocationEventHandler)events[mouseEnterEvent];
            if (handler != null)
                handler(control, e);
        }

        internal void RaiseMouseLeave(LocationEventArgs e)
        {
            LocationEventHandler handler = (LocationEventHandler)events[mouseLeaveEvent];
            if (handler != null)
                handler(control, e);
        }

        internal void RaiseMouseUp(LocationEventArgs e)
        {
            LocationEventHandler handler = (LocationEventHandler)events[mouseUpEvent];
            if (handler != null)
                handler(control, e);
        }

        /// <summary>
        /// Takes LocationEventArgs but looks up a plain EventHandler, which receives them as
        /// EventArgs.
        /// </summary>
        internal void RaiseChanged(LocationEventArgs e)
        {
            EventHandler handler = (EventHandler)events[changedEvent];
            if (handler != null)
                handler(control, e);
        }

        internal void RaiseKeyDown(KeyEventArgs e)
        {
            KeyEventHandler handler = (KeyEventHandler)events[keyDownEvent];
            if (handler != null)
                handler(control, e);
        }

        internal void RaiseKeyPress(KeyEventArgs e)
        {
            KeyEventHandler handler = (KeyEventHandler)events[keyPressEvent];
            if (handler != null)
                handler(control, e);
        }

        internal void RaiseKeyUp(KeyEventArgs e)
        {
            KeyEventHandler handler = (KeyEventHandler)events[keyUpEvent];
            if (handler != null)
                handler(control, e);
        }
        #endregion

        #region Script Rendering Methods
        internal void WriteDebugMode()
        {
            // Every Write method below produces nothing outside a callback. During a callback,
            // each appends JavaScript statements to the buffer chosen by UseTemp, addressing the
            // element or its style through the owner's script references.
            if (!control.IsCallback)
                return;
            // Goes through the Debug getter, which may also sync the page-wide value.
            currentWriter.Write("pwDiagnosticMode=" + Debug.ToString().ToLower() + ";");
        }
        

        internal void WriteBackColor()
        {
            if (!control.IsCallback)
                return;
            // ColorTranslator.ToHtml gives the HTML form of the color.
            currentWriter.Write(control.GetScriptStyleReference() + ".backgroundColor = '" + ColorTranslator.ToHtml(((WebControl)control).BackColor) + "';");
        }

        internal void WriteBorderColor()
        {
            if (!control.IsCallback)
                return;
            currentWriter.Write(control.GetScriptStyleReference() + ".borderColor = '" + ColorTranslator.ToHtml(((WebControl)control).BorderColor) + "';");
        }

        /// <summary>
        /// A Button whose border style is NotSet is updated by rendering its whole enclosing form,
        /// cutting out the button's markup and replacing the element. Mozilla and Netscape 6 use
        /// pwSetMozillaOuterHTML; other browsers set outerHTML. For all other controls, NotSet maps
        /// to none.
        /// </summary>
        internal void WriteBorderStyle()
        {
            if (!control.IsCallback)
                return;
            string borderStyle = ((WebControl)control).BorderStyle.ToString();
            if (control is Button && borderStyle == "NotSet")
            {
                StringWriter stringWriter = new StringWriter();
                HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);
                HtmlForm form = (HtmlForm)PostBackHelpers.FindAncestorByType((Control)control, new HtmlForm().GetType());
                form.RenderControl(htmlWriter);
                string html = PostBackHelpers.EncodeScriptString(stringWriter.ToString(), false);
                html = PostBackHelpers.ExtractElementHtml(html, ((Control)(WebControl)control).ClientID);
                // Already escaped single quotes are parked under a placeholder, bare ones are
                // escaped, and the parked ones restored, so no quote is escaped twice; escaped
                // line breaks and tabs are then removed.
                html = html.Replace("\\'", "%%%%%");
                html = html.Replace("'", "\\'");
                html = html.Replace("%%%%%", "\\'");
                html = html.Replace("\\r\\n", "");
                html = html.Replace("\\t", "");
                if (control.BrowserType == BrowserType.Mozilla || control.BrowserType == BrowserType.Netscape6)
                {
                    html = "pwSetMozillaOuterHTML('" + ((Control)(WebControl)control).ClientID + "','" + html + "');";
                }
                else
                {
                    html = GetStyleReference() + ".outerHTML = '" + html + "';";
                }
                currentWriter.Write(html);
                return;
            }
            if (borderStyle == "NotSet")
            {
                borderStyle = "none";
            }
            currentWriter.Write(control.GetScriptStyleReference() + ".borderStyle = '" + borderStyle + "';");
        }

        internal void WriteBorderWidth()
        {
            if (!control.IsCallback)
                return;
            currentWriter.Write(control.GetScriptStyleReference() + ".borderWidth = '" + ((WebControl)control).BorderWidth + "';");
        }

        internal void WriteCssClass()
        {
            if (!control.IsCallback)
                return;
            currentWriter.Write(control.GetScriptObjectReference() + ".className = '" + PostBackHelpers.EncodeScriptString(((WebControl)control).CssClass, true) + "';");
        }



        internal void WriteEnabledState()
        {
            if (!control.IsCallback)
                return;
            // disabled follows Enabled for every browser. Outside IE, a HyperLink is swapped with
            // its pwHL_Span_ companion span, and other controls get grey #ACA899 when disabled or
            // their ForeColor as #RRGGBB when enabled. For example, R 18, G 52, B 86 gives
            // #123456, and an empty ForeColor clears the color.
            currentWriter.Write(control.GetScriptObjectReference() + ".disabled = " + (!((WebControl)control).Enabled).ToString().ToLower() + ";");
            if (control.BrowserType != BrowserType.IE)
            {
                if (((WebControl)control).Enabled)
                {
                    if (control is HyperLink && ((WebControl)control).Visible)
                    {
                        currentWriter.Write("if(pwObj('pwHL_Span_" + ((Control)(WebControl)control).ClientID + "'))pwObj('pwHL_Span_" + ((Control)(WebControl)control).ClientID + "').style.display = 'none';");
                        currentWriter.Write(control.GetScriptStyleReference() + ".display = '';");
                    }
                    else if (!(control is HyperLink))
                    {
                        Color foreColor = ((WebControl)control).ForeColor;
                        string color = foreColor.IsEmpty ? "" : "#" + foreColor.R.ToString("X2") + foreColor.G.ToString("X2") + foreColor.B.ToString("X2");
                        currentWriter.Write(control.GetScriptStyleReference() + ".color = '" + color + "';");
                    }
                }
                else
                {
                    if (control is HyperLink && ((WebControl)control).Visible)
                    {
                        currentWriter.Write("if(pwObj('pwHL_Span_" + ((Control)(WebControl)control).ClientID + "'))pwObj('pwHL_Span_" + ((Control)(WebControl)control).ClientID + "').style.display = '';");
                        currentWriter.Write(control.GetScriptStyleReference() + ".display = 'none';");
                    }
                    else if (!(control is HyperLink))
                    {

                        currentWriter.Write(control.GetScriptStyleReference() + ".color = '#ACA899';");
                    }
                }
            }
        }

        internal void WriteForeColor()
        {
            if (!control.IsCallback)
                return;
            currentWriter.Write(control.GetScriptStyleReference() + ".color = '" + ColorTranslator.ToHtml(((WebControl)control).ForeColor) + "';");
        }

        internal void WriteHeight()
        {
            if (!control.IsCallback)
                return;
            currentWriter.Write(control.GetScriptStyleReference() + ".height = '" + ((WebControl)control).Height + "';");
        }

        internal void WriteLeft()
        {
            if (!control.IsCallback)
                return;
            // Setting left always switches the element to absolute positioning first.
            currentWriter.Write(control.GetScriptStyleReference() + ".position = 'absolute';");
            currentWriter.Write(control.GetScriptStyleReference() + ".left = '" + ((ILiveWebControl)control).Left + "';");
        }

        internal void WriteTabIndex()
        {
            if (!control.IsCallback)
                return;
            currentWriter.Write(control.GetScriptObjectReference() + ".tabIndex = '" + ((WebControl)control).TabIndex + "';");
        }

        internal void WriteToolTip()
        {
            if (!control.IsCallback)
                return;
            currentWriter.Write(control.GetScriptObjectReference() + ".title = '" + PostBackHelpers.EncodeScriptString(((WebControl)control).ToolTip, true) + "';");
        }

        internal void WriteTop()
        {
            if (!control.IsCallback)
                return;
            // With both Left and Top empty, the element returns to relative positioning and no top
            // is written.
            if (((ILiveWebControl)control).Left == Unit.Empty && ((ILiveWebControl)control).Top == Unit.Empty)
            {
                currentWriter.Write(control.GetScriptStyleReference() + ".position = 'relative';");
                return;
            }
            currentWriter.Write(control.GetScriptStyleReference() + ".position = 'absolute';");
            currentWriter.Write(control.GetScriptStyleReference() + ".top = '" + ((ILiveWebControl)control).Top + "';");
        }

        internal void WriteAccessKey()
        {
            if (!control.IsCallback)
                return;
            currentWriter.Write(control.GetScriptObjectReference() + ".accesskey = '" + PostBackHelpers.EncodeScriptString(((WebControl)control).AccessKey, true) + "';");
        }



        internal void WriteVisibility()
        {
            if (!control.IsCallback)
                return;
            // Picks the CSS display value: none when hidden, inline-block when visible, or an
            // empty string for Mozilla. A visible DataGrid outside IE gets table, and block goes
            // to a Panel still at inline-block, a visible BaseDataList or a visible Zoom outside
            // IE. A disabled HyperLink outside IE shows or hides its pwHL_Span_ companion span
            // instead.
            bool visible = ((Control)(WebControl)control).Visible;
            string display = visible ? "inline-block" : "none";
            if (visible && control.BrowserType == BrowserType.Mozilla)
            {
                display = "";
            }
            if (control is DataGrid && visible != false && control.BrowserType != BrowserType.IE && control.BrowserType != BrowserType.IE5 && control.BrowserType != BrowserType.IE5Mac)
            {
                display = "table";
            }
            else if (control is Panel && display == "inline-block")
            {
                display = "block";
            }
            else if ((control is BaseDataList && visible != false) || (control is Zoom && visible != false && control.BrowserType != BrowserType.IE && control.BrowserType != BrowserType.IE5 && control.BrowserType != BrowserType.IE5Mac))
            {
                display = "block";
            }

            string script = "";
            if (control.BrowserType != BrowserType.IE && control is HyperLink && !((WebControl)control).Enabled)
            {
                script = "if(pwObj('pwHL_Span_" + ((Control)(WebControl)control).ClientID + "'))pwObj('pwHL_Span_" + ((Control)(WebControl)control).ClientID + "').style.display = '" + display + "';";
            }
            else
            {
                script = control.GetScriptStyleReference() + ".display = '" + display + "';";
            }

            currentWriter.Write(script);
        }


        internal void WriteWidth()
        {
            if (!control.IsCallback)
                return;
            currentWriter.Write(control.GetScriptStyleReference() + ".width = '" + ((WebControl)control).Width + "';");
        }
#endregion
        #region Utilities
        /// <summary>
        /// Sets the owner's BrowserType from the user agent and ASP.NET browser capabilities, once
        /// per request: Konqueror, Galeon and Safari are tested on the raw agent, then Opera, IE
        /// and Netscape by capability name, and last a Gecko fallback. Some agents leave the type
        /// NotSet, such as Opera 5.0 or a Netscape agent without Gecko or Firefox.
        /// </summary>
        internal void DetectBrowser()
        {
            //only do this once.
            if(BrowserType != BrowserType.NotSet)
            {
                return;
            }
            HttpBrowserCapabilities browser = page.Request.Browser;

            //we gotta do detection by hand
            string userAgent = (page.Request.UserAgent ?? "").ToUpper();

            //Konqueror checked must go first.  koqueror is substring of safari
            if(userAgent.IndexOf("KONQUEROR")>-1)
                  control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Konqueror);

            //Galeon checked must go first.  mozilla is substring of galeon
            //but if the user passes in their own user agent, the browser will not be read as MOZILLA but as
            //'unknown'.  
            else if(userAgent.IndexOf("GALEON")>-1)
                  control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Galeon);

            //Pick up Safari.
            else if(userAgent.IndexOf("SAFARI")>-1)
                  control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Safari);

            //Pick up Opera.
            else if(browser.Browser.ToUpper().IndexOf("OPERA")>-1)
            {
                  //Opera 5
                  if(browser.MajorVersion>=5&&browser.MinorVersion>=.5)
                        control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Opera);
                  //Opera 6
                  if(browser.MajorVersion >= 6)
                        control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Opera);
            }

            //Try for Microsoft.
            else if (browser.Browser.ToUpper().IndexOf("IE") > -1)
            {
                //5.2 Macintosh - browser seems to think it's version 4
                if (browser.Platform.ToUpper().IndexOf("MAC") > -1)
                {
                    // On a Mac platform, any IE reporting major version 4 or higher counts as
                    // IE5Mac.
                    if(browser.MajorVersion >= 4 )
                        control.BrowserType = BrowserType.IE5Mac;
                }
                else
                {
                    // Elsewhere the agent text decides: MSIE 4 is Unsupported, MSIE 5 is IE5, and
                    // anything else is IE.
                    if(userAgent.IndexOf("MSIE 4")>-1)
                    {
                        control.BrowserType = Briderix.PowerWEB.Zoom.BrowserType.Unsupported;
                    }
                    else if(userAgent.IndexOf("MSIE 5") > -1) // IE 5, although this might change in the future
                    {
                        control.BrowserType = Briderix.PowerWEB.Zoom.BrowserType.IE5;
                    }
                    else
                        control.BrowserType = Briderix.PowerWEB.Zoom.BrowserType.IE;
                }
            }

            // Mozilla and Netscape 6
            else if(browser.Browser.ToUpper().IndexOf("NETSCAPE")>-1)
            {
                // Capability type NETSCAPE4 is Unsupported; Gecko agents become Netscape6 when
                // they contain that name and Mozilla otherwise, and Firefox agents become Mozilla.
                if(browser.Type.ToUpper()=="NETSCAPE4")
                {
                        control.BrowserType=(Briderix.PowerWEB.Zoom.BrowserType.Unsupported);
                        return;
                }

                if(userAgent.IndexOf("GECKO")>-1)
                  {
                        if(userAgent.IndexOf("NETSCAPE6")>-1)
                              control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Netscape6);
                        else
                              control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Mozilla);
                  }
                else if(userAgent.IndexOf("FIREFOX")>-1)
                  {
                        control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Mozilla);
                  }
            }
            else 
            {
                  if(userAgent.IndexOf("GECKO")>-1)
                  {
                        control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Mozilla);
                  }
                  else
                        control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Unsupported);
            }

        }

        /// <summary>
        /// Determines the callback type of the PWUIControl.  Pass in a PWUIControl,
        /// and we will tell you what external communication structure is going to
        /// be used to hold server side requests and responses.
        /// </summary>
        /// <returns></returns>
        internal void DetectCallbackType()
        {
            // Resolves AutoDetect only: Opera and IE5Mac use Flash, and every other browser uses
            // XmlHttp; an explicit choice is kept.
            if (CallbackType == CallbackType.AutoDetect)
            {
                if (control.BrowserType == BrowserType.Opera)
                {
                    CallbackType = CallbackType.Flash;
                }
                else if (control.BrowserType == BrowserType.IE5Mac) // MAC Javascript Impl Doesn't Support set_onreadystatechange
                {
                    CallbackType = CallbackType.Flash;
                }
                else
                    CallbackType = CallbackType.XmlHttp;
            }
        }


#endregion

        internal string GetStyleElementId()
        {
            // StyleControlID falls back to the ClientID on first use; the returned string comes
            // from PostBackHelpers.GetObjectStyleReference.
            if (StyleControlID == "")
                StyleControlID = ((Control)control).ClientID;
            return PostBackHelpers.GetObjectStyleReference(StyleControlID);
        }
        internal string GetScriptReference(string id)
        {
            return PostBackHelpers.GetObjectReference(id);
        }
        internal string GetStyleReference()
        {
            // Same fallback, but the result comes from PostBackHelpers.GetObjectReference.
            if (StyleControlID == "")
                StyleControlID = ((Control)control).ClientID;
            return PostBackHelpers.GetObjectReference(StyleControlID);
        }
        internal bool HasCallbackNumberChanged()
        {
            // True when the stored number went backwards, for example previous 5 and posted 3; a
            // previous value of -1 means no earlier number and gives false.
            return (PreviousCallbackNumber > CallbackNumber && /* Request is making it back here somehow, out of order */ PreviousCallbackNumber != -1 /* Not a callback */);
        }
        internal bool IsEventTargetingThis()
        {
            Control ctrl = (Control)control;
            // Matches the control's UniqueID against either the EventSrcKey or the NETTargetKey
            // field of the request.
            if (page.Request[PostBackHelpers.EventSrcKey] == ctrl.UniqueID)
            {
                return true;
            }
            else if (page.Request[PostBackHelpers.NETTargetKey] == ctrl.UniqueID)
            {
                return true;
            }
            return false;
        }

        private System.Web.UI.HtmlControls.HtmlForm FindParentForm()
        {
            Control ctrl = (Control)control;
            System.Web.UI.HtmlControls.HtmlForm form = null;
            try
            {
                // Walks up Parent links to the nearest HtmlForm; when there is none, the walk
                // reaches a null parent, and the exception this raises is caught so null is
                // returned.
                while (true)
                {
                    ctrl = (Control)ctrl.Parent;
                    if (ctrl is System.Web.UI.HtmlControls.HtmlForm)
                    {
                        form = (System.Web.UI.HtmlControls.HtmlForm)ctrl;
                        break;
                    }
                }
                return form;
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal void ShowLocation(String url)
        {
            // Discards every statement already buffered in the regular writer and leaves only a
            // window.location assignment, with the URL placed between single quotes as given.
            bufferedWriter.GetStringBuilder().Remove(0, bufferedWriter.GetStringBuilder().Length);
            bufferedWriter.Write("window.location='" + (url) + "';");
        }

    }
}
