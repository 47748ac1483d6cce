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
    internal class LiveControl
    {
        #region Design-time License Methods
        static bool isLicensed = false;
        internal static void ValidateControlLicense(System.Web.UI.Control k)
        {
            LicenseManager.Validate(k.GetType());
        }
        internal static bool IsLicensedKey(string k)
        {
            string l = string.Empty;
                       l = "4213";
            return (k.StartsWith(l) && KeyValidator.IsKeyValid(k));
        }
        #endregion

#region Private Variable Declarations
        ILiveControl control = null;
        WebControl webControl = null;
        System.Web.UI.WebControls.Style controlStyle = null;
        Page page = null;
        StringWriter bufferedWriter = null;
        StringWriter tempWriter = null;
        StringWriter currentWriter = null;
        StateBag viewState = null;
        EventHandlerList events = null;
        HttpContext context = null;
        string styleControlId = "";
        int previousCallbackNumber = -1;
        bool useTemp = false; // Use the temporary script area instead of the regular one
        bool isDesignTime = false; // IsDesignTime

        string pageKey = "";
        bool isCallback = false;// IsCallback
        bool isLive = true;// IsLive

        // These are protected so they can be accessed by preview code in the Zoom control
        internal BrowserType detectedBrowser = BrowserType.NotSet;
        internal CallbackType detectedCallbackType = CallbackType.AutoDetect;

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
        internal LiveControl(ILiveControl k, StateBag l, EventHandlerList m, HttpContext n, string o) : this(k, l, m, n, o, false)
        {
        }

        internal LiveControl(ILiveControl k, StateBag l, EventHandlerList m, HttpContext n, string o, bool p)
        {
            if (o != null && !isLicensed){isLicensed = IsLicensedKey(o);}
            p = PostBackHelpers.debugEnabled;
            if (!isLicensed && !p){ValidateControlLicense((Control)k);}

            if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
                isDesignTime = true;

            // We're going to store everything in these objects so we dont have to serialize it
            viewState = l;
            events = m;
            context = n;

            bufferedWriter = new StringWriter();
            tempWriter = new StringWriter();

            currentWriter = bufferedWriter;

            control = k;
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

        internal int CallbackNumber
        {
            get
            {
                object k = null;
                try
                {
                    k = page.Session["CallbackNumber"];
                }
                catch { }
                
                if(k != null)
                    return (int)k;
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


        internal int PreviousCallbackNumber
        {
            get  {   return previousCallbackNumber;  }
            set  {   previousCallbackNumber = value;  }
        }

        internal String StyleControlID
        {
            get { return styleControlId; }
            set { this.styleControlId = value; }
        }


        internal void InitializePage(HttpContext k, EventArgs l)
        {
            page = ((Control)control).Page;

            if (!ClientScriptHelper.IsStartupScriptRegistered((Control)control, PostBackHelpers.EventValidation2005Key))
            {
                try
                {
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
                    if (BrowserType == BrowserType.NotSet)
                    {
                        if (page.Request[PostBackHelpers.BrowserTypeKey] == null)
                            DetectBrowser();
                        else
                        {
                            BrowserType = (BrowserType)Enum.Parse(typeof(BrowserType), page.Request[PostBackHelpers.BrowserTypeKey], true);
                        }
                    }


                    if (page.Request[PostBackHelpers.CallbackTypeKey] != null)
                        CallbackType = (CallbackType)Enum.Parse(typeof(CallbackType), page.Request[PostBackHelpers.CallbackTypeKey], true);

                    if (!((Control)control).EnableViewState || !(control is WebControl) || ((Control)control).Page.Session.IsCookieless || !((Control)control).Page.EnableViewState || control.CallbackType == CallbackType.Flash)
                    {
                        if (page.Request[PostBackHelpers.CallbackKey] == "true")
                            IsCallback = true;
                    }
                }
                if (!page.IsPostBack)
                    IsDynamicLoad = false;
                  

                string o = System.Configuration.ConfigurationSettings.AppSettings["Briderix.PowerWEB.LiveControls.DisableExceptionHandling"];
                bool p = true;
                if (o != null && o.ToLower() == "true")
                {
                    p = false;
                }

                // Page Exception Handling
                if(p)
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


        internal void HandleCallbackError(Exception k)
        {
            if (!control.IsCallback)
            {

                return;
            }



            Exception l = null;
            if (k != null)
            {
                l = k;
            }
            else
            {
                // Get the original exception
                l = this.page.Server.GetLastError().GetBaseException();
            }

            if (l == null) 
                return;

            string m = this.page.Request[PostBackHelpers.NETTargetKey];
            if (m == null) // Wasn't a callback, not our responsibility
                throw l;

            Control n = this.page.FindControl(m);
            if (n == null)
                throw l;


            if (ControlReflection.ImplementsLiveCallbackHandler(n))
            {
                CallbackException o = null;
                try
                {
                    ILiveCallbackHandler p = (ILiveCallbackHandler)n;
                    if (p.ErrorBehavior.ToString() == "Default")
                    {
                        o = new CallbackException(l);
                    }
                    if (p.ErrorBehavior == ErrorBehavior.Eat)
                    {
                        return;
                    }
                    if (p.ErrorBehavior == ErrorBehavior.ShowInBrowser)
                    {
                        this.WriteErrorPage(n, l);
                    }
                    if (p.ErrorBehavior == ErrorBehavior.ShowAlert)
                    {
                        n.Page.Response.Clear();
                        string q = "alert(\"" + p.ErrorMessage + "\");";
                        n.Page.Response.Write(q);
                        HttpContext.Current.ApplicationInstance.CompleteRequest();
                        try
                        {
                            n.Page.Response.End();
                        }
                        catch { }
                    }

                    if (o == null)
                    {
                        return;
                    }
                }
                catch { }

                if (o != null)
                {
                    throw o;
                }
            }

            ArrayList ctrls = PostBackHelpers.CollectControls(page, null, true,false,false);
            if (ctrls.Count > 0)
            {
                this.WriteErrorPage(((Control)ctrls[0]), l);
            }
        }

        internal void OnPageError(object k, EventArgs l)
        {
            this.HandleCallbackError(null);
        }

        void WriteErrorPage(Control k, Exception l)
        {
            // clear any output that was buffered
            k.Page.Response.Clear();
            string r = this.BuildErrorHtml(HttpUtility.HtmlEncode(l.Message),l.GetType().ToString(),HttpUtility.HtmlEncode(k.Page.Request.Path),HttpUtility.HtmlEncode(l.StackTrace));
            r = r.Replace("\"", "'");
            
            string q = "";
            if (detectedCallbackType == CallbackType.IFrame)
            {
                q = "window.parent.document.write(\"" + PostBackHelpers.EncodeScriptString(r, false) + "\");";
            }
            else
            {
                q = "document.write(\"" + PostBackHelpers.EncodeScriptString(r, false) + "\");";
            }
            k.Page.Response.Write(q);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
            k.Page.Response.End();
        }

        internal string BuildErrorHtml(string k,string l,string m,string n)
        {
            string o = "<html>";
            o += "<head>";
            o += "<title>" + k + "</title>";
            o += "<style>";
            o += "body {font-family:'Verdana';font-weight:normal;font-size: .7em;color:black;}";
            o += "p {font-family:'Verdana';font-weight:normal;color:black;margin-top: -5px}";
            o += "b {font-family:'Verdana';font-weight:bold;color:black;margin-top: -5px}";
            o += "H1 { font-family:'Verdana';font-weight:normal;font-size:18pt;color:red }";
            o += "H2 { font-family:'Verdana';font-weight:normal;font-size:14pt;color:maroon }";
            o += "pre {font-family:'Lucida Console';font-size: .9em}";
            o += "</style>";
            o += "</head>";
            o += "<body bgcolor='white'>";
            o += "<span><H1>" + ResourceHelper.GetLocalizedString("ServerErrorIn") + " '" + m + "' " + ResourceHelper.GetLocalizedString("Application") + ".<hr width=100% size=1 color=silver></H1>";
            o += "<h2> <i>" + k + "</i> </h2></span>";
            o += "<font face='Arial, Helvetica, Geneva, SunSans-Regular, sans-serif '>";
            o += "<b> " + ResourceHelper.GetLocalizedString("Description") + ": </b>" + ResourceHelper.GetLocalizedString("UnhandledExceptionWeb") + " " + ResourceHelper.GetLocalizedString("PleaseReviewStackTrace") + "";
            o += "<br><br>";
            o += "<b> " + ResourceHelper.GetLocalizedString("ExceptionDetails") + ": </b>" + l + ": " + k + "<br><br>";
            o += "<b>" + ResourceHelper.GetLocalizedString("SourceError") + ":</b> <br><br>";
            o += "<table width=100% bgcolor='#ffffcc'>";
            o += "<tr>";
            o += "<td>";
            o += "<code>";
            o += ResourceHelper.GetLocalizedString("UnhandledExceptionWeb") + " " + ResourceHelper.GetLocalizedString("InformationRegardingOrigin") + " </code>";
            o += "</td>";
            o += "</tr>";
            o += "</table>";
            o += "<br>";
            o += "<b>" + ResourceHelper.GetLocalizedString("StackTrace") + ":</b> <br><br>";
            o += "<table width=100% bgcolor='#ffffcc'>";
            o += "<tr>";
            o += "<td>";
            o += "<code><pre>" + n + "</pre></code>";
            o += "</td>";
            o += "</tr>";
            o += "</table>";
            o += "<br>";
            o += "</font>";
            o += "</body>";
            o += "</html>";
            return o;

        }

        internal void UpdateCallbackState()
        {
            if (page.IsPostBack && page.Request[PostBackHelpers.CallbackKey] == "true")
                IsCallback = true;
        }

        internal void RefreshVisibility(object k)
        {
            // Need to access the private variables without going through the property,
            // because the property checks IsLive, etc.
            bool l = IsLive;
            IsLive = false;
            Visible = VisibleHold;
            IsLive = l;

            UpdateCallbackState();
        }
        internal void RegisterClientScripts(EventArgs k)
        {
            if (page == null && ((Control)control).Page != null)
                InitializePage(context, new EventArgs());

            if (control.BrowserType == BrowserType.Mozilla || control.BrowserType == BrowserType.Netscape6 || control.BrowserType == BrowserType.Opera || control.BrowserType == BrowserType.Safari || control.BrowserType == BrowserType.Galeon || control.BrowserType == BrowserType.Konqueror)
                page.ClientTarget = "uplevel";

            if (!IsCallback)
                UpdateCallbackState();

            // Process any exceptions from modules (typically Zoom)
            object l = page.Request[PostBackHelpers.ModuleExceptionKey];
            if (l != null && l is string)
                throw new NullReferenceException((string)l);

            // PreRender Script Initialization
            if (!IsCallback)
            {
                
                if (ClientScriptHelper.IsClientScriptBlockRegistered((Control)control, "pwdynamicvalidation") == false)
                {
                    if (control.DynamicValidation)
                    {
                        // This control causes .Net to inject the validation engine scripts into the page
                        System.Web.UI.WebControls.RequiredFieldValidator m = new System.Web.UI.WebControls.RequiredFieldValidator();
                        ((Control)control).Controls.Add(m);
                        ClientScriptHelper.RegisterClientScriptBlock((Control)control, "pwdynamicvalidation", "");
                    }
                }
                if (ClientScriptHelper.IsClientScriptBlockRegistered((Control)control, "pwScript") == false)
                {

                    string n = "";
                    //list of files we emit to the header
                    Version blah = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

                    n = "<script type=\"text/javascript\">var pwBaseResourcePath = '"+PostBackHelpers.GetScriptsDirectory()+"';</script>";
                    n += "<script src=\"" + PostBackHelpers.GetScriptUrl("pwz_scripts.js", "pwz_scripts_" + blah + ".js") + "\" type=\"text/javascript\"></script>";

                    string q = "";
                    q = "<script type=\"text/javascript\">//<![CDATA[\r\n";

                    // These variables are present in all PWEB pages
                    q += "pwIsInitialized = false;\r\n";
                    string scriptNotFoundException = ResourceHelper.GetLocalizedString("ScriptsNotFoundException");
                    q += "if(typeof(pwDiagnosticMode) == 'undefined')alert('"+scriptNotFoundException+"');\r\n";
                    string turd = page.Server.MapPath(page.Request.Url.LocalPath);
                    q += "var pwServer = '" + page.Request.Url.Scheme + "://" + page.Request.Url.Host;

                    FileInfo fi = new FileInfo(turd);
                    string fileName = page.Request.Url.Segments[page.Request.Url.Segments.Length - 1];
                    if (page.Request.Url.Port != 80)
                        q += ":" + page.Request.Url.Port;

                    q += "';\r\n";
                    q += "var pwPageBase = '" + EncodeScriptString(fileName) + "';\r\n";
                    q += "var pwEventSrcKey = '" + PostBackHelpers.EventSrcKey + "';\r\n";
                    q += "var pwEventTargetKey = '" + PostBackHelpers.EventTargetKey + "';\r\n";
                    q += "var pwEventArgsKey = '" + PostBackHelpers.EventArgsKey + "';\r\n";
                    q += "var pwCallbackKey = '" + PostBackHelpers.CallbackKey + "';\r\n";
                    q += "var pwCallbackTypeKey = '" + PostBackHelpers.CallbackTypeKey + "';\r\n";
                    q += "var pwViewStateKey = '" + PostBackHelpers.ViewStateKey + "';\r\n";
                    q += "var pwViewStateDelimiter = '" + PostBackHelpers.ViewStateDelimiter + "';\r\n";
                    q += "var pwCallbackNumberKey = '" + PostBackHelpers.CallbackNumberKey + "'\r\n";
                    q += "var pwArrGrids = new Array();\r\n";

                    // Build arrays of validators and their linked controls and remote source pointers
                    string[] ares = this.GetValidatorIds();
                    q += "var pwArrValidators = new Array(" + ares[0] + ");\r\n";
                    q += "var pwArrValidationGroups = new Array(" + ares[1] + ");\r\n";

                    //server side source files
                    q += "var pwArrSources = pwGetScriptSources();\r\n";
                    q += "var pwCallbackType = '" + control.CallbackType + "';\r\n";

                    // Create the Scripting Manager singleton
                    q += "var pwManager = new pwRsRequestManager(" + control.BrowserType.GetHashCode() + ");\r\n";

                    q += "var pwUsingServerViewState = false;\r\n";

                    // Make a unique page identifier.  Used for server viewstate storage.
                    if (page.IsPostBack && page.Request["pwPageKey"] != null)
                    {
                        pageKey = page.Request["pwPageKey"];

                        string afx = System.Guid.NewGuid().ToString().Replace("-", "");

                        string aga = System.Text.RegularExpressions.Regex.Replace(pageKey, @"\W*", "");
                        if ((aga.Length != pageKey.Length) || (pageKey.Length != afx.Length))
                            pageKey = "";
                    }
                    else if (context.Items[PostBackHelpers.PageKey] != null)
                    {
                        pageKey = (string)context.Items[PostBackHelpers.PageKey];
                    }

                    if (pageKey == "")
                        pageKey = System.Guid.NewGuid().ToString().Replace("-", "");

                    context.Items[PostBackHelpers.PageKey] = pageKey; 

                    q += "pwIsInitialized = true;\r\n";
                    q += "//]]></script>";

                    ClientScriptHelper.RegisterHiddenFieldScript((Control)control, "pwPageKey", pageKey);
                    ClientScriptHelper.RegisterClientScriptBlock((Control)control, ("pwScript"), (n+q));
                    CallbackNumber = -1;
                }

                if (ClientScriptHelper.IsClientScriptBlockRegistered((Control)control,"pwDebugScript") == false)
                {
                    if (control.Debug)
                    {
                        string n = "<script type=\"text/javascript\">\r\n";
                        n += "pwDiagnosticMode = true;\r\n";
                        n += "</script>\r\n";

                        ClientScriptHelper.RegisterStartupScriptBlock((Control)control, (("pwDebugScript")), n);
                    }
                }
            }
            else
            {
                // Set the viewstate key from this callback so we can compare it to whatever we return
                string o = page.Request[PostBackHelpers.CallbackNumberKey];
                if (o != null)
                {
                    PreviousCallbackNumber = this.CallbackNumber;
                    CallbackNumber = Convert.ToInt32(o);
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
            if (output1 != "")
                output1 = output1.Substring(0, output1.Length - 1);

            if (output2 != "")
                output2 = output2.Substring(0, output2.Length - 1);

            String[] output = { output1, output2 };
            return output;
        }


        internal string EncodeSpecialChars(string k)
        {
          string[] variable = new string[] 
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

          for (int i = 0; i < variable.Length; i++)
          {
              string x = "#pwent" + i + "#";
            k = k.Replace(variable[i], x);
          }

          return k;
        }

        internal string InvokePageSaveViewState()
        {
            string k = "";
            try
            {
                System.Reflection.MethodInfo l = PostBackHelpers.FindMethod(page.GetType(), "SaveViewState");
                if (l != null)
                {
                    object m = l.Invoke(page, null);
                }
            }
            catch (Exception) { }

            return k;
        }

        internal string GetPageViewState()
        {
            string k = "";
            try
            {
                System.Reflection.MethodInfo l = PostBackHelpers.FindMethod(page.GetType(), "SavePageViewState");
                if (l != null)
                {
                    l.Invoke(page, null);
                    l = PostBackHelpers.FindMethod(page.GetType(), "OnFormRender");
                    if (l != null)
                    {
                        StringWriter m = new StringWriter();
                        HtmlTextWriter n = new HtmlTextWriter(m);
                        object[] o = { n, "" };
                        l.Invoke(page, o);
                        k = m.ToString();
                    }
                    System.Reflection.FieldInfo p = PostBackHelpers.FindField(page.GetType(), "_fOnFormRenderCalled");
                    if (p != null)
                    {
                        p.SetValue(page, false);
                    }
                    if (k.Length > -1)
                    {
                        return this.ExtractViewStateValue(k);
                    }

                }
                else
                {
                    l = PostBackHelpers.FindMethod(page.GetType(), "SaveAllState");
                    if (l != null)
                    {
                        l.Invoke(page, null);
                    }
                    l = PostBackHelpers.FindMethod(page.GetType(), "RenderViewStateFields");
                    if (l != null)
                    {
                        StringWriter q = new StringWriter();
                        HtmlTextWriter r = new HtmlTextWriter(q);
                        object[] s = { r };
                        l.Invoke(page, s);
                        k = q.ToString();
                        if (k.Length > -1)
                        {
                            return this.ExtractViewStateValue(k);
                        }
                    }
                }
            }
            catch (Exception) { }
            return k;
        }

        internal string ExtractViewStateValue(string k)
        {
            try
            {
                k = k.Trim();
                string[] l = k.Split('>');
                foreach (string m in l)
                {
                    if (m.IndexOf("__VIEWSTATE") > -1)
                    {
                        string[] n = m.Split(' ');
                        foreach (string o in n)
                        {
                            if (o.IndexOf("value") == 0)
                            {
                                string[] p = o.Split('"');
                                if (p.Length >= 2)
                                {
                                    return p[1];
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
        internal void OnPageRender(object k, EventArgs l)
        {
            Control theControl = (Control)control;
            
            if (ClientScriptHelper.IsClientScriptBlockRegistered((Control)control, PostBackHelpers.PreRenderKey))
                return;
            ClientScriptHelper.RegisterClientScriptBlock((Control)control, PostBackHelpers.PreRenderKey, " ");

            try
            {
                // Make all controls visible to ensure rendering
                ArrayList n = new ArrayList();
                n = PostBackHelpers.CollectControls(page,n,true,false,false);

                ArrayList o = new ArrayList();
                o = PostBackHelpers.CollectControls(page, o, false, true, true);


                foreach (Control p in n)
                {
                    if (p is WebControl)
                    {
                        StateBag q = (StateBag)PostBackHelpers.GetPropertyValue(p, "ViewState");
                        if(q!=null)
                        {
                            q["VisibleHold"] = p.Visible;
                            q["Visible"] = (bool)true;
                        }
                    }
                }

                if (control.IsCallback) // Special processing for callback controls
                {
                    // Flag the response to buffer so we don't send any stray data
                    page.Response.BufferOutput = true;

                    // Have the controls render their pre-render scripts into the control script buffer
                    foreach (Control p in o)
                    {
                        if (p.Visible == true)
                        {
                            MethodInfo r = PostBackHelpers.FindMethod(p.GetType(), "EnsureChildControls");
                            r.Invoke(p, null);


                            r = PostBackHelpers.FindMethod(p.GetType(), "OnPreRender");
                            object[] s = { l }; // Event arguments are correct server equivelent of null event args

                            //Nothing we can do about exceptions in here right now
                            try
                            {
                                bool invokePreRender = true;
                                Type controlType = p.GetType();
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
                                    r.Invoke(p, s);
                                }
                            }
                            catch (Exception etheScope)
                            {
                                string eTheMessage = etheScope.Message;
                            }
                        }
                    }

                    // Clear out any buffered output
                    page.Response.Clear();

                    // Build up the response
                    string viewStateValue = this.GetPageViewState();
                    string script = "";
                    if (page.Request.CurrentExecutionFilePath != page.Request.FilePath)
                    {
                        script = "document.location.href='" + page.Request.CurrentExecutionFilePath + "';";
                    }
                    else
                    {
                        try
                        {
                            script = BuildUpdateScripts(o) + BuildControlScripts(n) + GetSharedScript();
                            script += "pwUpdateViewState('" + viewStateValue + "');";
                        }
                        catch (Exception)
                        {
                        }
                    }

                    string output = "";

                    if (control.CallbackType == CallbackType.IFrame)
                    {
                        script = script.Replace("\\'", "\\\\x27");
                        script = script.Replace("\\\"", "!)@(#*$&%");
                        script = script.Replace("!)@(#*$&%", "\\\"");
                        script = PostBackHelpers.StripLineBreaks(script);
                    }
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
                    if (control.CallbackType == CallbackType.IFrame)
                    {
                        string r1 = "<html><body><script type=\"text/javascript\">//<![CDATA[";
                        string ry = output.Replace("\\\"", "^&%^$%#$");
                        ry = ry.Replace("\"", "\\\"");
                        ry = ry.Replace("^&%^$%#$", "\\\"");
                        r1 += "window.parent.pwInternalFrameCallback(\"" + EncodeScriptString(page.Request["requestId"]) + "\",\"" + ry + "\");";
                        r1 += "//]]></script></body></html>";
                        page.Response.Write(r1);
                    }
                    else
                    {
                        page.Response.Write(output);
                    }

                    if (DynamicValidation)
                    {
                        string ap = GetValidatorClientIds();
                        string aq = "";
                        if (ap != "")
                        {
                            aq = "pwUpdateValidators('" + ap + "');";
                            aq += "Page_ValidationActive = false;";
                            aq += "if (typeof(clientInformation) != \"undefined\" && clientInformation.appName.indexOf(\"Explorer\") != -1)";
                            aq += "{";
                            // In case they didn't include ValidationCore.js
                            aq += "if (typeof(Page_ValidationVer) == \"undefined\")";
                            aq += "alert(\"Unable to find script library 'WebUIValidation.js'. Try placing this file manually, or reinstall by running 'aspnet_regiis -c'.\");";
                            aq += "else if (Page_ValidationVer != \"125\")";
                            aq += "alert(\"This page uses an incorrect version of WebUIValidation.js.\");";
                            aq += "else ";
                            aq += "ValidatorOnLoad();";
                            aq += "}";
                            page.Response.Write(aq);
                        }

                    }

                    HttpContext.Current.ApplicationInstance.CompleteRequest();
                    page.Response.End();
                }
                else
                {
                    // IF the WindowNotifier is enabled, and not in flash mode, all hell breaks loose if the page
                    // is submitted from an 'HTML' button on the page.  It's possible that this is a flash-specific
                    // issue, but to be safe this change will add the hidden events required for all browsers.
                    HtmlGenericControl holder = null;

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
            catch (Exception p)
            {
                // Outside a callback the page's own error handling takes it.
                if (!control.IsCallback)
                    throw;
                this.HandleCallbackError(p);
            }
        }

        /// <summary>
        /// Provides a comma-delineated list of the clientids of all validators found in the specified Page or Control collection.  Used primarily
        /// to add the validators to a Briderix.PowerWEB.Zoom Form via JavaScript, without sending the form over the wire.
        /// </summary>
        /// <returns>Returns a string of the form: '[clientid],[clientid],[clientid]'</returns>
        private string GetValidatorClientIds()
        {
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

        private static string EncodeScriptString(string k)
        {
            if (k == null)
                return "";
            System.Text.StringBuilder l = new System.Text.StringBuilder(k.Length);
            foreach (char c in k)
            {
                if (c < 128 && char.IsLetterOrDigit(c))
                    l.Append(c);
                else
                    l.Append("\\u" + ((int)c).ToString("x4"));
            }
            return l.ToString();
        }

        internal void TriggerPreRender(EventArgs k)
        {
            OnPageRender(this, k);
        }

        internal void RemoveSharedItem(string k)
        {
            context.Items[k] = null;
            context.Items.Remove(k);
        }

        internal void StoreInPageContext(string k, object l)
        {
            try
            {
                PostBackHelpers.SetPageValue(k, l, page);
            }
            catch { }
        }

        internal object ReadPageContextValue(string k)
        {
            return PostBackHelpers.GetPageValue(k, page);
        }

        #region Script Generation
        /// <summary>
        /// Renders scripts for all visible updatable controls on the page.
        /// </summary>
        /// <param name="k">An ArrayList of all visible controls</param>
        /// <returns></returns>
        private string BuildUpdateScripts(System.Collections.ArrayList k)
        {
            string l = "";

            foreach (Control m in k)
            {
                if (m is System.Web.UI.WebControls.WebControl)
                {
                    System.Web.UI.WebControls.WebControl n = (System.Web.UI.WebControls.WebControl)m;
                    if (System.String.Compare(n.Attributes["LiveControlUpdate"], "true", true) == 0 || System.String.Compare(n.Attributes["PWCallbackUpdate"], "true", true) == 0)
                    {
                        if (ShouldRenderScripts(n))
                        {
                            // Provides the scripts from the Sources aggregated into BufferedScript
                            string aax = PostBackHelpers.RenderControlHtml(m);
                            l += ResolveClientScriptFor(aax, m.ClientID);
                        }
                    }
                }
            }
            return l;
        }
        #endregion

        private bool ShouldRenderScripts(WebControl k)
        {
            bool l = true;
            return l;
        }

        private string GetSharedScript()
        {
            if (context.Items[PostBackHelpers.SharedScriptWriterKey] == null)
                return "";
            return SharedScript.ToString();
        }

        #region Control Script Rendering
        private string BuildControlScripts(ArrayList k)
        {
            string l = "";
            string m = "";
            bool n = false;
            foreach (Control o in k)
            {
                n = (ControlReflection.ImplementsLiveControl(o) && ControlReflection.GetIsCallback(o) && ControlReflection.GetIsLive(o));
                if (n == true)
                {
                    if (ControlReflection.TypeNameMatches(o, "LiveSound"))
                    {
                        m += ControlReflection.InvokeGetScript(o);
                    }
                    else
                    {
                        l += ControlReflection.InvokeGetScript(o);
                    }
                }
            }
            return m + "" + l + "";
        }
        #endregion

        internal void ProcessPostbackEvents()
        {
            HttpRequest k = page.Request;
            if (k[PostBackHelpers.EventTargetKey] == "GotFocus")
            {
                RaiseGotFocus(new EventArgs());
            }
            if (k[PostBackHelpers.EventTargetKey] == "LostFocus")
            {
                RaiseLostFocus(new EventArgs());
            }
            if (k[PostBackHelpers.EventTargetKey] == "Click" && !ControlReflection.TypeNameMatches(control, "LiveImageButton"))
            {
                RaiseClick(new EventArgs());
            }
            if (k[PostBackHelpers.EventTargetKey] == "LocationClick" || ((ControlReflection.TypeNameMatches(control, "LiveButton") || ControlReflection.TypeNameMatches(control, "LiveLinkButton")) && k[PostBackHelpers.EventTargetKey]=="Click"))
            {
                if (k[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs l = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseLocationClick(l);
                }
            }
            if (k[PostBackHelpers.EventTargetKey] == "ContextMenuChanged")
            {
                if (k[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs l = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseContextMenuChanged(l);
                }
            }
            if (k[PostBackHelpers.EventTargetKey] == "DoubleClick")
            {
                if (k[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs l = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseDoubleClick(l);
                }
            }
            if (k[PostBackHelpers.EventTargetKey] == "HelpRequested")
            {
                if (k[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs l = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseHelpRequested(l);
                }
            }
            if (k[PostBackHelpers.EventTargetKey] == "MouseDown")
            {
                if (k[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs l = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseMouseDown(l);
                }
            }
            if (k[PostBackHelpers.EventTargetKey] == "MouseEnter")
            {
                if (k[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs l = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseMouseEnter(l);
                }
            }
            if (k[PostBackHelpers.EventTargetKey] == "MouseLeave")
            {
                if (k[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs l = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseMouseLeave(l);
                }
            }
            if (k[PostBackHelpers.EventTargetKey] == "MouseUp")
            {
                if (k[PostBackHelpers.EventArgsKey] != null)
                {
                    LocationEventArgs l = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseMouseUp(l);
                }
            }
            if (k[PostBackHelpers.EventTargetKey] == "KeyDown")
            {
                if (k[PostBackHelpers.EventArgsKey] != null)
                {
                    KeyEventArgs l = PostBackHelpers.ParseKeyEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseKeyDown(l);
                }
            }
            if (k[PostBackHelpers.EventTargetKey] == "KeyPress")
            {
                if (k[PostBackHelpers.EventArgsKey] != null)
                {
                    KeyEventArgs l = PostBackHelpers.ParseKeyEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseKeyPress(l);
                }
            }
            if (k[PostBackHelpers.EventTargetKey] == "KeyUp")
            {
                if (k[PostBackHelpers.EventArgsKey] != null)
                {
                    KeyEventArgs l = PostBackHelpers.ParseKeyEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                    RaiseKeyUp(l);
                }
            }
        }

        #region Script Initialization

        internal void AddControlAttributes(HtmlTextWriter k)
        {
            if (control is ILiveWebControl)
            {
                WebControl l = (WebControl)control;
                IAttributeAccessor m = (IAttributeAccessor)control;

                // Force an ID constant
                string n = l.Attributes["id"];
                string o = m.GetAttribute("id");
                if (((Control)control).ID == null)
                    k.AddAttribute("ID", ((Control)control).ClientID);

                // Some CSS that's critical to callbacks
                if (!((ILiveWebControl)control).Top.IsEmpty || !((ILiveWebControl)control).Left.IsEmpty)
                {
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
                if (((WebControl)control).Enabled == false && control.BrowserType != BrowserType.IE)
                {
                    k.AddStyleAttribute(HtmlTextWriterStyle.Color, "#ACA899");
                }

                if (VisibleHold == false)
                {
                    k.AddStyleAttribute("display", "none");
                }

                if (events[contextMenuChangedEvent] != null)
                {
                    k.AddAttribute("oncontextmenu", this.BuildBeginCallbackScript("ContextMenuChanged", "event.clientX + '@' + event.clientY") + "return false;");
                }
                if (events[gotFocusEvent] != null)
                {
                    k.AddAttribute("onfocus", this.BuildBeginCallbackScript("GotFocus","''"));
                }
                if (events[lostFocusEvent] != null)
                {
                    if((control.BrowserType == BrowserType.IE || control.BrowserType == BrowserType.IE5 || control.BrowserType == BrowserType.IE5Mac))
                    {
                        k.AddAttribute("onfocusout", this.BuildBeginCallbackScript("LostFocus", "''"));
                    }
                    else
                    {
                        k.AddAttribute("onblur", this.BuildBeginCallbackScript("LostFocus", "''"));
                    }

                }
                if (events[clickEvent] != null)
                {
                    // do this unless we're a LiveImageButton (which is handled in processrequest)
                    if (!ControlReflection.TypeNameMatches(control, "LiveImageButton"))
                    {
                        k.AddAttribute("onclick", this.BuildBeginCallbackScript("Click", "''"));
                    }
                }
                if (events[locationClickEvent] != null)
                {
                    // do this unless we're a LiveImageButton (which is handled in processrequest)
                    if (!ControlReflection.TypeNameMatches(control, "LiveImageButton"))
                    {
                        k.AddAttribute("onclick", this.BuildBeginCallbackScript("LocationClick", "event.clientX + '@' + event.clientY"));
                    }
                }
                if (events[doubleClickEvent] != null)
                {
                    k.AddAttribute("ondblclick", this.BuildBeginCallbackScript("DoubleClick", "event.clientX + '@' + event.clientY") + "return false;");
                }
                if (events[mouseDownEvent] != null)
                {
                    k.AddAttribute("onmousedown", this.BuildBeginCallbackScript("MouseDown", "event.clientX + '@' + event.clientY"));
                }
                if (events[mouseEnterEvent] != null)
                {
                    if (control.BrowserType == BrowserType.IE || control.BrowserType == BrowserType.IE5 || control.BrowserType == BrowserType.IE5Mac)
                    {
                        k.AddAttribute("onmouseenter", this.BuildBeginCallbackScript("MouseEnter", "event.clientX + '@' + event.clientY"));
                    }
                    else
                    {
                        k.AddAttribute("onmouseover", this.BuildBeginCallbackScript("MouseEnter", "event.clientX + '@' + event.clientY"));
                    }

                }
                if (events[mouseLeaveEvent] != null)
                {
                    if (control.BrowserType == BrowserType.IE || control.BrowserType == BrowserType.IE5 || control.BrowserType == BrowserType.IE5Mac)
                    {
                        k.AddAttribute("onmouseleave", this.BuildBeginCallbackScript("MouseLeave", "event.clientX + '@' + event.clientY"));
                    }
                    else
                    {
                        k.AddAttribute("onmouseout", this.BuildBeginCallbackScript("MouseLeave", "event.clientX + '@' + event.clientY"));
                    }

                }
                if (events[mouseUpEvent] != null)
                {
                    k.AddAttribute("onmouseup", this.BuildBeginCallbackScript("MouseUp", "event.clientX + '@' + event.clientY"));
                }

                bool isMoz = false;
                bool isMoz2 = false;
                if (events[helpRequestedEvent] != null) // HelpRequested
                {
                    if (control.BrowserType == BrowserType.IE || control.BrowserType == BrowserType.IE5 || control.BrowserType == BrowserType.IE5Mac)
                    {
                        k.AddAttribute("onhelp", this.BuildBeginCallbackScript("HelpRequested", "event.clientX + '@' + event.clientY"));
                    }
                    else
                    {
                        isMoz = true;
                    }
                }
                if (events[keyDownEvent] != null)
                {
                    if (control.BrowserType == BrowserType.IE || control.BrowserType == BrowserType.IE5 || control.BrowserType == BrowserType.IE5Mac)
                    {
                        k.AddAttribute("onkeydown", this.BuildBeginCallbackScript("KeyDown", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey"));
                    }
                    else
                    {
                        isMoz2 = true;
                    }
                }
                if (isMoz || isMoz2)
                {
                    string blah = "";
                    if (isMoz)
                        blah += "pwCheckMozillaHelpRequested(event);";
                    if (isMoz2)
                        blah += this.BuildBeginCallbackScript("KeyDown", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey");

                    k.AddAttribute("onkeydown", blah);
                }

                if (events[keyPressEvent] != null)
                {
                    k.AddAttribute("onkeypress", this.BuildBeginCallbackScript("KeyPress", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey"));
                }
                if (events[keyUpEvent] != null)
                {
                    k.AddAttribute("onkeyup", this.BuildBeginCallbackScript("KeyUp", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey"));
                }
            }
        }


        internal void RemoveStyleProperty(string k)
        {
            string l = ((IAttributeAccessor)control).GetAttribute("style");
            string m = "";
            if (l == null)
            {
                return;
            }
            string[] n = l.Split(';');
            int o;
            for (o = 0; o < n.Length; o++)
            {
                string[] p = n[o].Split(':');
                if (p[0].Trim().ToUpper() != k.Trim().ToUpper())
                {
                    m = m + n[o] + ";";
                }
            }
            string q = "";
            foreach (string lo in ((WebControl)control).Style.Keys)
            {
                if(lo.ToUpper() == k.Trim().ToUpper())
                {
                    q = q + lo + "|";
                }
            }
            foreach (string lp in q.Split('|'))
            {
                if(lp != "")
                {
                    ((WebControl)control).Style.Remove(lp);
                }
            }

            ((IAttributeAccessor)control).SetAttribute("style", m);
        }
        internal void SetStyleProperty(string k, string l)
        {
            string m = ((IAttributeAccessor)control).GetAttribute("style");
            if (m == null)
            {
                return;
            }
            string[] n = m.Split(';');
            int o;
            for (o = 0; o < n.Length; o++)
            {
                if (n[o].ToUpper().StartsWith(k))
                {
                    n[o] = k + ":" + l;
                    break;
                }
            }
            m = "";
            int p;
            for (p = 0; p < n.Length; p++)
            {
                m = m + n[p] + ";";
            }
            ((IAttributeAccessor)control).SetAttribute("style", m);
        }

        internal void WriteLiveScript()
        {
            if (control.IsLive)
            {
                string k = PostBackHelpers.RenderControlHtml((Control)control);
                k = ResolveClientScript(k);
                this.SharedScript.Write(k);
            }
        }
        #endregion

        #region Script Finalization
        internal string GetAutogenScripts()
        {
            bool k = true;
            bool l = false;
            System.Reflection.PropertyInfo m = control.GetType().GetProperty("AutogenScripts");
            if (m != null)
            {
                k = (bool)m.GetValue(control, null);
            }

            // Forcing scripts on
            FieldInfo _doForceScripts = control.GetType().GetField("doForceScripts", BindingFlags.NonPublic | BindingFlags.Instance);
            if(_doForceScripts != null)
            {
                l = (bool)_doForceScripts.GetValue(control);
            }

            string n = "";
            n += BufferedScript.ToString();
            n += TempBufferedScript.ToString();

            // Standard CSS rendering for WebControl Derivables
            if (control is WebControl)
            {
                WebControl o = (WebControl)control;

                n = StyleScriptBuilder.BuildStyleScript(o) + n;
            }


            if ((k != true) && (l != true))
            {
                n = "";
            }

            return n;
        }
        #endregion

        internal object InvokeSaveViewState()
        {
            object o = control.GetType().GetMethod("SaveViewState", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, null);
            return o;
        }

        internal string GetPageKey()
        {
            return pageKey;
        }

        internal string NormalizeKey(string k)
        {
            return k;
        }

        internal string ResolveClientKey(string k) // Fixes up sources 
        {
            string l = ((Control)control).ClientID;
            return ResolveKeyForClient(k, l);
        }

        internal string ResolveKeyForClient(string k, string l)
        {
            return PostBackHelpers.BuildInnerHtmlScript(k, l);
        }

        internal string ResolveClientScript(string k) // Fixes up sources 
        {
            string l = ((Control)control).ClientID;
            return ResolveClientScriptFor(k, l);
        }

        internal string ResolveClientScriptFor(string k, string l)
        {
             return PostBackHelpers.BuildOuterHtmlScript(k, l,BrowserType);
        }

        internal string BuildBeginCallbackScript(string k, string l)
        {

            string m = GetWaitElementClientId();
            string n = PostBackHelpers.EncodeScriptWithBackslash(((ILiveCallbackHandler)control).WaitMessage, true, true);
            string o = ((ILiveCallbackHandler)control).ErrorBehavior == ErrorBehavior.ShowAlert ? PostBackHelpers.EncodeScriptWithBackslash(((ILiveCallbackHandler)control).ErrorMessage, true, true) : "";
            string p = ((ILiveCallbackHandler)control).ErrorBehavior == ErrorBehavior.ShowAlert ? "PW_SHOWALERT" : "PW_DISABLEAUTOBEHAVIOR";
            if (control.IsCallback && control.CallbackType == CallbackType.IFrame)
            {
                return "pwBeginCallback('" + ((Control)control).UniqueID + "', '" + k + "'," + l + ", 'pwInternalCallback', '', " + ((ILiveCallbackHandler)control).Blocking.ToString().ToLower() + ", '" + m + "','" + n + "'," + p + ",'" + o + "'," + UpdateAll.ToString().ToLower() + ")";
            }
            else
            {
                return "pwBeginCallback('" + ((Control)control).UniqueID + "', '" + k + "'," + l + ", 'pwInternalCallback', '', " + ((ILiveCallbackHandler)control).Blocking.ToString().ToLower() + ", '" + m + "','" + n + "'," + p + ",'" + o + "'," + UpdateAll.ToString().ToLower() + ");";
            }
        }

        internal string GetWaitElementClientId()
        {

            string k = ((ILiveCallbackHandler)control).WaitElementID;

            if (control is Control && k != null && k.Length > 0)
            {
                Control l = ((Control)control).Parent;
                while (l != null)
                {
                    Control m = l.FindControl(k);
                    if (m != null)
                    {
                        k = m.ClientID;
                        break;
                    }
                    l = l.Parent;
                }
            }

            if (k != null)
            {
                return k;
            }
            else
            {
                return "";
            }
        }
        internal string BuildCallbackScript(string k, string l, bool m)
        {
            string n = BuildBeginCallbackScript(k, l);
            if (m && control.IsCallback)
            {
                n = n.Replace("'", "\\'");
            }
            return n;
        }
        #endregion
        #region Property Accessors
        #region State Properties
        /// <summary>
        /// Determines whether or not a given control update is a DynamicLoad.
        /// </summary>
        internal bool IsDynamicLoad
        {
            get
            {
                object k = viewState["IsDynamicLoad"];
                return (k == null || (bool)k);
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
            get
            {
                // First, determine the diagnostic mode from global properties.
                object k = ReadPageContextValue(PostBackHelpers.DebugKey);
                object l = viewState["Debug"];

                // Convert the global property to a local one, if necessary
                if (k != null && l == null)
                {
                    viewState["Debug"] = k;
                    return (bool)k;
                }
                else if (l != null && k == null)
                {
                    StoreInPageContext(PostBackHelpers.DebugKey, l);
                    return (bool)l;
                }
                else
                {
                    return (k != null && (bool)k);
                }
            }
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
                if (detectedBrowser != BrowserType.NotSet)
                    return detectedBrowser;

                object k = ReadPageContextValue(PostBackHelpers.BrowserTypeKey);
                if (k == null)
                    return detectedBrowser;
                detectedBrowser = (BrowserType)k;
                return detectedBrowser;
            }
            set
            {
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
                if (detectedCallbackType != CallbackType.AutoDetect)
                    return detectedCallbackType;

                object k = ReadPageContextValue(PostBackHelpers.CallbackTypeKey);
                if (k == null)
                    return detectedCallbackType;
                detectedCallbackType = (CallbackType)k;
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
                object k = viewState["Blocking"];
                return (k != null && (bool)k);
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
                object k = viewState["EnableCallback"];
                return (k == null || (bool)k);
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
                object k = viewState["WaitElementID"];
                if (k != null)
                {
                    return (string)k;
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
                object k = viewState["WaitMessage"];
                if (k != null)
                {
                    return (string)k;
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
                object k = viewState["ErrorBehavior"];
                if (k != null)
                {
                    return (ErrorBehavior)k;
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
                object k = viewState["ErrorMessage"];
                if (k != null)
                {
                    return (string)k;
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
                object k = viewState["UpdateAll"];
                return (k == null || (bool)k);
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
                object k = viewState["VisibleHold"];
                return (k == null || (bool)k);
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
                object k = viewState["Visible"];
                return (k == null || (bool)k);
            }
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
            get
            {
                if (HttpContext.Current == null)
                    return Unit.Empty;
                object k = viewState["Left"];
                Unit l = (k == null) ? Unit.Empty : (Unit)k;
                if (l.IsEmpty)
                {
                    string m = GetStyleValue("LEFT");
                    if (m != null)
                    {
                        l = new Unit(m);
                        viewState["Left"] = l;
                    }
                }
                return l;
            }
            set
            {
                viewState["Left"] = value;
                WriteLeft();
            }
        }

        internal Unit Top
        {
            get
            {
                if (HttpContext.Current == null)
                    return Unit.Empty;
                object k = viewState["Top"];
                Unit l = (k == null) ? Unit.Empty : (Unit)k;
                if (l.IsEmpty)
                {
                    string m = GetStyleValue("TOP");
                    if (m != null)
                    {
                        l = new Unit(m);
                        viewState["Top"] = l;
                    }
                }
                return l;
            }
            set
            {
                viewState["Top"] = value;
                WriteTop();
            }
        }
        internal string GetStyleValue(string k)
        {
            IEnumerator l = webControl.Style.Keys.GetEnumerator();
            while (l.MoveNext())
            {
                string m = (string)l.Current;
                if (m.ToUpper() == k.ToUpper())
                {
                    return webControl.Style[m];
                }
            }
            return null;
        }
        #endregion

        #region Context Properties
        internal System.IO.StringWriter SharedScript
        {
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
                object k = viewState["DynamicValidation"];
                return (k != null && (bool)k);
            }
            set {
                viewState["DynamicValidation"] = value;
            }
        }
        #endregion
        #endregion
        #region Event Declarations

        internal void AddClickHandler(Delegate k) { events.AddHandler(clickEvent, k); }
        internal void RemoveClickHandler(Delegate k) { events.RemoveHandler(clickEvent, k); }

        internal void AddContextMenuChangedHandler(Delegate k) { events.AddHandler(contextMenuChangedEvent, k); }
        internal void RemoveContextMenuChangedHandler(Delegate k) { events.RemoveHandler(contextMenuChangedEvent, k); }

        internal void AddGotFocusHandler(Delegate k) { events.AddHandler(gotFocusEvent, k); }
        internal void RemoveGotFocusHandler(Delegate k) { events.RemoveHandler(gotFocusEvent, k); }

        internal void AddLostFocusHandler(Delegate k) { events.AddHandler(lostFocusEvent, k); }
        internal void RemoveLostFocusHandler(Delegate k) { events.RemoveHandler(lostFocusEvent, k); }

        internal void AddLocationClickHandler(Delegate k) { events.AddHandler(locationClickEvent, k); }
        internal void RemoveLocationClickHandler(Delegate k) { events.RemoveHandler(locationClickEvent, k); }

        internal void AddDoubleClickHandler(Delegate k) { events.AddHandler(doubleClickEvent, k); }
        internal void RemoveDoubleClickHandler(Delegate k) { events.RemoveHandler(doubleClickEvent, k); }

        internal void AddHelpRequestedHandler(Delegate k) { events.AddHandler(helpRequestedEvent, k); }
        internal void RemoveHelpRequestedHandler(Delegate k) { events.RemoveHandler(helpRequestedEvent, k); }

        internal void AddKeyDownHandler(Delegate k) { events.AddHandler(keyDownEvent, k); }
        internal void RemoveKeyDownHandler(Delegate k) { events.RemoveHandler(keyDownEvent, k); }

        internal void AddKeyPressHandler(Delegate k) { events.AddHandler(keyPressEvent, k); }
        internal void RemoveKeyPressHandler(Delegate k) { events.RemoveHandler(keyPressEvent, k); }

        internal void AddKeyUpHandler(Delegate k) { events.AddHandler(keyUpEvent, k); }
        internal void RemoveKeyUpHandler(Delegate k) { events.RemoveHandler(keyUpEvent, k); }

        internal void AddMouseDownHandler(Delegate k) { events.AddHandler(mouseDownEvent, k); }
        internal void RemoveMouseDownHandler(Delegate k) { events.RemoveHandler(mouseDownEvent, k); }

        internal void AddMouseEnterHandler(Delegate k) { events.AddHandler(mouseEnterEvent, k); }
        internal void RemoveMouseEnterHandler(Delegate k) { events.RemoveHandler(mouseEnterEvent, k); }

        internal void AddMouseLeaveHandler(Delegate k) { events.AddHandler(mouseLeaveEvent, k); }
        internal void RemoveMouseLeaveHandler(Delegate k) { events.RemoveHandler(mouseLeaveEvent, k); }

        internal void AddMouseUpHandler(Delegate k) { events.AddHandler(mouseUpEvent, k); }
        internal void RemoveMouseUpHandler(Delegate k) { events.RemoveHandler(mouseUpEvent, k); }

        internal void AddChangedHandler(Delegate k) { events.AddHandler(changedEvent, k); }
        internal void RemoveChangedHandler(Delegate k) { events.RemoveHandler(changedEvent, k); }
        #endregion
        #region Event Implementations

        internal void RaiseGotFocus(EventArgs k)
        {
            EventHandler l = (EventHandler)events[gotFocusEvent];
            if (l != null)
                l(control, k);
        }

        internal void RaiseLostFocus(EventArgs k)
        {
            EventHandler l = (EventHandler)events[lostFocusEvent];
            if (l != null)
                l(control, k);
        }

        internal void RaiseClick(EventArgs k)
        {
            EventHandler l = (EventHandler)events[clickEvent];
            if (l != null)
                l(control, k);
        }

        internal void RaiseContextMenuChanged(LocationEventArgs k)
        {
            LocationEventHandler l = (LocationEventHandler)events[contextMenuChangedEvent];
            if (l != null)
                l(control, k);
        }

        internal void RaiseLocationClick(LocationEventArgs k)
        {
            LocationEventHandler l = (LocationEventHandler)events[locationClickEvent];
            if (l != null)
                l(control, k);
        }
        internal void RaiseDoubleClick(LocationEventArgs k)
        {
            LocationEventHandler l = (LocationEventHandler)events[doubleClickEvent];
            if (l != null)
                l(control, k);
        }

        internal void RaiseHelpRequested(LocationEventArgs k)
        {
            LocationEventHandler l = (LocationEventHandler)events[helpRequestedEvent];
            if (l != null)
                l(control, k);
        }

        internal void RaiseMouseDown(LocationEventArgs k)
        {
            LocationEventHandler l = (LocationEventHandler)events[mouseDownEvent];
            if (l != null)
                l(control, k);
        }

        internal void RaiseMouseEnter(LocationEventArgs k)
        {
            LocationEventHandler l = (LocationEventHandler)events[mouseEnterEvent];
            if (l != null)
                l(control, k);
        }

        internal void RaiseMouseLeave(LocationEventArgs k)
        {
            LocationEventHandler l = (LocationEventHandler)events[mouseLeaveEvent];
            if (l != null)
                l(control, k);
        }

        internal void RaiseMouseUp(LocationEventArgs k)
        {
            LocationEventHandler l = (LocationEventHandler)events[mouseUpEvent];
            if (l != null)
                l(control, k);
        }

        internal void RaiseChanged(LocationEventArgs k)
        {
            EventHandler l = (EventHandler)events[changedEvent];
            if (l != null)
                l(control, k);
        }

        internal void RaiseKeyDown(KeyEventArgs k)
        {
            KeyEventHandler l = (KeyEventHandler)events[keyDownEvent];
            if (l != null)
                l(control, k);
        }

        internal void RaiseKeyPress(KeyEventArgs k)
        {
            KeyEventHandler l = (KeyEventHandler)events[keyPressEvent];
            if (l != null)
                l(control, k);
        }

        internal void RaiseKeyUp(KeyEventArgs k)
        {
            KeyEventHandler l = (KeyEventHandler)events[keyUpEvent];
            if (l != null)
                l(control, k);
        }
        #endregion

        #region Script Rendering Methods
        internal void WriteDebugMode()
        {
            if (!control.IsCallback)
                return;
            currentWriter.Write("pwDiagnosticMode=" + Debug.ToString().ToLower() + ";");
        }
        

        internal void WriteBackColor()
        {
            if (!control.IsCallback)
                return;
            currentWriter.Write(control.GetScriptStyleReference() + ".backgroundColor = '" + ColorTranslator.ToHtml(((WebControl)control).BackColor) + "';");
        }

        internal void WriteBorderColor()
        {
            if (!control.IsCallback)
                return;
            currentWriter.Write(control.GetScriptStyleReference() + ".borderColor = '" + ColorTranslator.ToHtml(((WebControl)control).BorderColor) + "';");
        }

        internal void WriteBorderStyle()
        {
            if (!control.IsCallback)
                return;
            string k = ((WebControl)control).BorderStyle.ToString();
            if (control is Button && k == "NotSet")
            {
                StringWriter l = new StringWriter();
                HtmlTextWriter m = new HtmlTextWriter(l);
                HtmlForm n = (HtmlForm)PostBackHelpers.FindAncestorByType((Control)control, new HtmlForm().GetType());
                n.RenderControl(m);
                string o = PostBackHelpers.EncodeScriptString(l.ToString(), false);
                o = PostBackHelpers.ExtractElementHtml(o, ((Control)(WebControl)control).ClientID);
                o = o.Replace("\\'", "%%%%%");
                o = o.Replace("'", "\\'");
                o = o.Replace("%%%%%", "\\'");
                o = o.Replace("\\r\\n", "");
                o = o.Replace("\\t", "");
                if (control.BrowserType == BrowserType.Mozilla || control.BrowserType == BrowserType.Netscape6)
                {
                    o = "pwSetMozillaOuterHTML('" + ((Control)(WebControl)control).ClientID + "','" + o + "');";
                }
                else
                {
                    o = GetStyleReference() + ".outerHTML = '" + o + "';";
                }
                currentWriter.Write(o);
                return;
            }
            if (k == "NotSet")
            {
                k = "none";
            }
            currentWriter.Write(control.GetScriptStyleReference() + ".borderStyle = '" + k + "';");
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
                        Color k = ((WebControl)control).ForeColor;
                        string l = k.IsEmpty ? "" : "#" + k.R.ToString("X2") + k.G.ToString("X2") + k.B.ToString("X2");
                        currentWriter.Write(control.GetScriptStyleReference() + ".color = '" + l + "';");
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
            bool k = ((Control)(WebControl)control).Visible;
            string l = k ? "inline-block" : "none";
            if (k && control.BrowserType == BrowserType.Mozilla)
            {
                l = "";
            }
            if (control is DataGrid && k != false && control.BrowserType != BrowserType.IE && control.BrowserType != BrowserType.IE5 && control.BrowserType != BrowserType.IE5Mac)
            {
                l = "table";
            }
            else if (control is Panel && l == "inline-block")
            {
                l = "block";
            }
            else if ((control is BaseDataList && k != false) || (control is Zoom && k != false && control.BrowserType != BrowserType.IE && control.BrowserType != BrowserType.IE5 && control.BrowserType != BrowserType.IE5Mac))
            {
                l = "block";
            }

            string m = "";
            if (control.BrowserType != BrowserType.IE && control is HyperLink && !((WebControl)control).Enabled)
            {
                m = "if(pwObj('pwHL_Span_" + ((Control)(WebControl)control).ClientID + "'))pwObj('pwHL_Span_" + ((Control)(WebControl)control).ClientID + "').style.display = '" + l + "';";
            }
            else
            {
                m = control.GetScriptStyleReference() + ".display = '" + l + "';";
            }

            currentWriter.Write(m);
        }


        internal void WriteWidth()
        {
            if (!control.IsCallback)
                return;
            currentWriter.Write(control.GetScriptStyleReference() + ".width = '" + ((WebControl)control).Width + "';");
        }
#endregion
        #region Utilities
        internal void DetectBrowser()
        {
            //only do this once.
            if(BrowserType != BrowserType.NotSet)
            {
                return;
            }
            HttpBrowserCapabilities k = page.Request.Browser;

            //we gotta do detection by hand
            string WackyBrowserByHand = (page.Request.UserAgent ?? "").ToUpper();

            //Konqueror checked must go first.  koqueror is substring of safari
            if(WackyBrowserByHand.IndexOf("KONQUEROR")>-1)
                  control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Konqueror);

            //Galeon checked must go first.  mozilla is substring of galeon
            //but if the user passes in their own user agent, the browser will not be read as MOZILLA but as
            //'unknown'.  
            else if(WackyBrowserByHand.IndexOf("GALEON")>-1)
                  control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Galeon);

            //Pick up Safari.
            else if(WackyBrowserByHand.IndexOf("SAFARI")>-1)
                  control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Safari);

            //Pick up Opera.
            else if(k.Browser.ToUpper().IndexOf("OPERA")>-1)
            {
                  //Opera 5
                  if(k.MajorVersion>=5&&k.MinorVersion>=.5)
                        control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Opera);
                  //Opera 6
                  if(k.MajorVersion >= 6)
                        control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Opera);
            }

            //Try for Microsoft.
            else if (k.Browser.ToUpper().IndexOf("IE") > -1)
            {
                //5.2 Macintosh - browser seems to think it's version 4
                if (k.Platform.ToUpper().IndexOf("MAC") > -1)
                {
                    if(k.MajorVersion >= 4 )
                        control.BrowserType = BrowserType.IE5Mac;
                }
                else
                {
                    if(WackyBrowserByHand.IndexOf("MSIE 4")>-1)
                    {
                        control.BrowserType = Briderix.PowerWEB.Zoom.BrowserType.Unsupported;
                    }
                    else if(WackyBrowserByHand.IndexOf("MSIE 5") > -1) // IE 5, although this might change in the future
                    {
                        control.BrowserType = Briderix.PowerWEB.Zoom.BrowserType.IE5;
                    }
                    else
                        control.BrowserType = Briderix.PowerWEB.Zoom.BrowserType.IE;
                }
            }

            // Mozilla and Netscape 6
            else if(k.Browser.ToUpper().IndexOf("NETSCAPE")>-1)
            {
                if(k.Type.ToUpper()=="NETSCAPE4")
                {
                        control.BrowserType=(Briderix.PowerWEB.Zoom.BrowserType.Unsupported);
                        return;
                }

                if(WackyBrowserByHand.IndexOf("GECKO")>-1)
                  {
                        if(WackyBrowserByHand.IndexOf("NETSCAPE6")>-1)
                              control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Netscape6);
                        else
                              control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Mozilla);
                  }
                else if(WackyBrowserByHand.IndexOf("FIREFOX")>-1)
                  {
                        control.BrowserType = (Briderix.PowerWEB.Zoom.BrowserType.Mozilla);
                  }
            }
            else 
            {
                  if(WackyBrowserByHand.IndexOf("GECKO")>-1)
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
            if (StyleControlID == "")
                StyleControlID = ((Control)control).ClientID;
            return PostBackHelpers.GetObjectStyleReference(StyleControlID);
        }
        internal string GetScriptReference(string k)
        {
            return PostBackHelpers.GetObjectReference(k);
        }
        internal string GetStyleReference()
        {
            if (StyleControlID == "")
                StyleControlID = ((Control)control).ClientID;
            return PostBackHelpers.GetObjectReference(StyleControlID);
        }
        internal bool HasCallbackNumberChanged()
        {
            return (PreviousCallbackNumber > CallbackNumber && /* Request is making it back here somehow, out of order */ PreviousCallbackNumber != -1 /* Not a callback */);
        }
        internal bool IsEventTargetingThis()
        {
            Control k = (Control)control;
            if (page.Request[PostBackHelpers.EventSrcKey] == k.UniqueID)
            {
                return true;
            }
            else if (page.Request[PostBackHelpers.NETTargetKey] == k.UniqueID)
            {
                return true;
            }
            return false;
        }

        private System.Web.UI.HtmlControls.HtmlForm FindParentForm()
        {
            Control k = (Control)control;
            System.Web.UI.HtmlControls.HtmlForm l = null;
            try
            {
                while (true)
                {
                    k = (Control)k.Parent;
                    if (k is System.Web.UI.HtmlControls.HtmlForm)
                    {
                        l = (System.Web.UI.HtmlControls.HtmlForm)k;
                        break;
                    }
                }
                return l;
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal void ShowLocation(String url)
        {
            bufferedWriter.GetStringBuilder().Remove(0, bufferedWriter.GetStringBuilder().Length);
            bufferedWriter.Write("window.location='" + (url) + "';");
        }

    }
}
