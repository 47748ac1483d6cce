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

      internal static void ValidateLicense(Control n) {
         System.ComponentModel.LicenseManager.Validate(n.GetType() );
      }

      internal static bool IsValidKey(string n) { return n.StartsWith("4313") && KeyValidator.IsKeyValid(n); }

      private Briderix.PowerWEB.FileUpload.ILiveControl liveControl = null;
      private WebControl webControl = null;
      private System.Web.UI.WebControls.Style controlStyle = null;
      private Page page = null;
      private StringWriter bufferedWriter = null;
      private StringWriter tempWriter = null;
      private StringWriter currentWriter = null;
      private StateBag viewState = null;
      private EventHandlerList events = null;
      private HttpContext context = null;
      private string styleControlId = "";
      private int previousCallbackNumber = -1;
      private bool useTemp = false;
      private bool isDesignTime = false;
      private string pageKey = "";
      private bool isCallback = false;
      private bool isLive = true;

      internal Briderix.PowerWEB.FileUpload.BrowserType CurrentBrowser = Briderix.PowerWEB.FileUpload.BrowserType.NotSet;

      internal Briderix.PowerWEB.FileUpload.CallbackType CurrentCallback = Briderix.PowerWEB.FileUpload.CallbackType.AutoDetect;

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

      private static bool licensed = false;

      internal LiveControlHelper(Briderix.PowerWEB.FileUpload.ILiveControl n, System.Web.UI.StateBag o, System.ComponentModel.EventHandlerList p, System.Web.HttpContext x, string y ) 
      : this(n, o, p, x, y, false) {}

      internal LiveControlHelper(Briderix.PowerWEB.FileUpload.ILiveControl n, System.Web.UI.StateBag o, System.ComponentModel.EventHandlerList p, System.Web.HttpContext x, string y, bool @as) {

         if(y != null && LiveControlHelper.licensed==false) {
            LiveControlHelper.licensed = IsValidKey(y);
         }

         if((n is Briderix.PowerWEB.FileUpload.UploadManager) == false) @as = true;
         @as = PostBackHelpers.debugEnabled;
         if(LiveControlHelper.licensed == false && @as != true) ValidateLicense((Control)n);

         if(System.ComponentModel.LicenseManager.UsageMode == LicenseUsageMode.Designtime) isDesignTime = true;

         viewState = o;
         events = p;
         context = x;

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

      internal bool UseTemp { get { return useTemp; } set {		
			useTemp = value; if(useTemp) currentWriter = tempWriter; else currentWriter = bufferedWriter; } }		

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

      internal void InitializePage(HttpContext n, System.EventArgs o) {

         page = ((Control)liveControl).Page;

         if(ClientScriptHelper.IsStartupScriptRegistered((Control)liveControl, PostBackHelpers.EventValidation2005Key) == false) {
            try {
               System.Reflection.PropertyInfo v = page.GetType().GetProperty("EnableEventValidation");
               if(v != null) {
                  object w = v.GetValue(page, null);
                  if(w != null && (bool)w == true) {
                     v.SetValue(page, false, null);
                  }
               }
            } catch {}
            ClientScriptHelper.RegisterStartupScriptBlock((Control)liveControl, PostBackHelpers.EventValidation2005Key, "");
         }

         try {
            if(page.Request != null) {

               if(this.BrowserType == Briderix.PowerWEB.FileUpload.BrowserType.NotSet) {
                  if(page.Request[PostBackHelpers.BrowserTypeKey] == null) this.DetectBrowser();
                  else this.BrowserType =(Briderix.PowerWEB.FileUpload.BrowserType)Enum.Parse(typeof(Briderix.PowerWEB.FileUpload.BrowserType), page.Request[PostBackHelpers.BrowserTypeKey], true);
               }

               if(page.Request[PostBackHelpers.CallbackTypeKey] != null) {
                  this.CallbackType =(Briderix.PowerWEB.FileUpload.CallbackType)Enum.Parse(typeof(Briderix.PowerWEB.FileUpload.CallbackType), page.Request[PostBackHelpers.CallbackTypeKey], true);
               }

               if(((Control)liveControl).EnableViewState == false || liveControl is System.Web.UI.WebControls.WebControl == false || ((Control)liveControl).Page.Session.IsCookieless == true || ((Control)liveControl).Page.EnableViewState == false || liveControl.CallbackType ==Briderix.PowerWEB.FileUpload.CallbackType.Flash){
                  if(page.Request[PostBackHelpers.CallbackKey] == "true") { IsCallback = true; }
               }
            }

            if(page.IsPostBack == false) IsDynamicLoad = false;

            string u = ConfigurationSettings.AppSettings["Briderix.PowerWEB.LiveControls.DisableExceptionHandling"];
            bool @at = true;
            if(u != null && u.ToLower() == "true") @at = false;
            if(@at == true) page.Error += new System.EventHandler(this.OnPageError);

            page.PreRender += new System.EventHandler(this.OnPreRender);

         } catch(Exception) {}
      }

      internal void HandleException(System.Exception n) 
      {
         if(!liveControl.IsCallback) return;

         System.Exception l = null;
         if(n!=null) l = n;
         else 
         {
            l = page.Server.GetLastError().GetBaseException();
         }

         if(l == null) 
         {
            return;
         }

         string m = page.Request[PostBackHelpers.NETTargetKey];

         if(m == null) throw l;

         Control co = page.FindControl(m);

         if(co == null) throw l;

         if(co is Briderix.PowerWEB.FileUpload.UploadManager) throw new 
         Briderix.PowerWEB.FileUpload.CallbackException(l);

         if(ControlReflection.ImplementsLiveCallbackHandler(co)) 
         {
            Briderix.PowerWEB.FileUpload.CallbackException bb = null;
            try 
            {
               Briderix.PowerWEB.FileUpload.ILiveCallbackHandler cc =
               (Briderix.PowerWEB.FileUpload.ILiveCallbackHandler) co;

               if(cc.ErrorBehavior.ToString() == Enum.GetName(typeof(Briderix.PowerWEB.FileUpload.ErrorBehavior), 0)) 
               {
                  bb = new Briderix.PowerWEB.FileUpload.CallbackException(l);
               }

               if(cc.ErrorBehavior == Briderix.PowerWEB.FileUpload.ErrorBehavior.Eat) {
                  return; 
               }

               if(cc.ErrorBehavior == Briderix.PowerWEB.FileUpload.ErrorBehavior.ShowInBrowser) {
                  this.WriteErrorPage(co, l);
               }

               if((int)cc.ErrorBehavior == (int)Briderix.PowerWEB.FileUpload.ErrorBehavior.Default) {
                  co.Page.Response.Clear();
                  string be = "alert(\"" + cc.ErrorMessage + "\");";
                  co.Page.Response.Write(be);
                  HttpContext.Current.ApplicationInstance.CompleteRequest();
                  try {
                     co.Page.Response.End(); 
                  } catch {}
               }

               if(bb == null) return;
            } catch {}

            if(bb != null) throw bb;
         }

         ArrayList bf = PostBackHelpers.CollectControls( page, null, true, false, false);

         if(bf.Count > 0) 
         {
            Control co2 = (Control) bf[0];
            this.WriteErrorPage(co2, l);
         }
      }

      internal void OnPageError(Object n, System.EventArgs o) 
      {
         this.HandleException(null);
      }

      private void WriteErrorPage(Control n, Exception o) {

         n.Page.Response.Clear();

         string p = this.BuildErrorHtml(HttpUtility.HtmlEncode(o.Message), o.GetType().ToString(), HttpUtility.HtmlEncode(n.Page.Request.Path), HttpUtility.HtmlEncode(o.StackTrace) );
         p = p.Replace("\"", "'");

         string x = "";
         if(this.CurrentCallback == Briderix.PowerWEB.FileUpload.CallbackType.IFrame) {
            x = "window.parent.document.write(\"" + PostBackHelpers.EncodeScriptString(p, false) + "\");";
         }
         else {
            x = "document.write(\"" + PostBackHelpers.EncodeScriptString(p, false) + "\");";
         }

         n.Page.Response.Write(x);
         System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
         n.Page.Response.End();
      }

      internal string BuildErrorHtml(string n, string o, string p, string x) {

         string y = "<html>";
         y+= "<head>";
         y+= "<title>" + n + "</title>";
         y+= "<style>";
         y+= "body {font-family:'Verdana';font-weight:normal;font-size: .7em;color:black;}"; 
         y+= "p {font-family:'Verdana';font-weight:normal;color:black;margin-top: -5px}"; 
         y+= "b {font-family:'Verdana';font-weight:bold;color:black;margin-top: -5px}"; 
         y+= "H1 { font-family:'Verdana';font-weight:normal;font-size:18pt;color:red }"; 
         y+= "H2 { font-family:'Verdana';font-weight:normal;font-size:14pt;color:maroon }"; 
         y+= "pre {font-family:'Lucida Console';font-size: .9em}";
         y+= "</style>";
         y+= "</head>";

         y+= "<body bgcolor='white'>";

         y+= "<span><H1>" + ResourceHelper.GetLocalizedString("ServerErrorIn") + " '" + p + "' " + 
         ResourceHelper.GetLocalizedString("Application")+ ".<hr width=100% size=1 color=silver></H1>";

         y+= "<h2> <i>" + n + "</i> </h2></span>";

         y+= "<font face='Arial, Helvetica, Geneva, SunSans-Regular, sans-serif '>";

         y+= "<b> " + ResourceHelper.GetLocalizedString("Description") + ": </b>" +
         ResourceHelper.GetLocalizedString("UnhandledExceptionWeb") + " " + 
         ResourceHelper.GetLocalizedString("PleaseReviewStackTrace") + "" ;
         y+= "<br><br>";

         y+= "<b> " + ResourceHelper.GetLocalizedString("ExceptionDetails") + ": </b>" + o + ": " + n + "<br><br>";

         y+= "<b>" + ResourceHelper.GetLocalizedString("SourceError") + ":</b> <br><br>";

         y+= "<table width=100% bgcolor='#ffffcc'>";
         y+= "<tr>";
         y+= "<td>";
         y+= "<code>";
         y+= ResourceHelper.GetLocalizedString("UnhandledExceptionWeb") + " " + 
         ResourceHelper.GetLocalizedString("InformationRegardingOrigin") + " ";
         y+= "</code>";
         y+= "</td>";
         y+= "</tr>";
         y+= "</table>";
         y+= "<br>";

         y+= "<b>" + ResourceHelper.GetLocalizedString("StackTrace") + ":</b> <br><br>";

         y += "<table width=100% bgcolor='#ffffcc'>";
         y += "<tr>";
         y += "<td>";
         y+= "<code><pre>" + x + "</pre></code>";
         y += "</td>";
         y += "</tr>";
         y += "</table>";
         y+= "<br>";

         y+= "</font>";

         y+= "</body>";

         y+= "</html>";

         return y;
      }

      internal void DetectCallback()
      {
         if(page.IsPostBack && page.Request[PostBackHelpers.CallbackKey] == "true") IsCallback = true;
      }

      internal void RestoreVisibility(Object n) 
      {
         bool o = IsLive;
         IsLive = false;

         this.Visible = this.VisibleHold;

         IsLive = o;
         this.DetectCallback();
      }

      internal void OnLoad(System.EventArgs n) 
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
            page.ClientTarget = "uplevel";
         }

         if(this.IsCallback == false) this.DetectCallback();

         object o =  page.Request[PostBackHelpers.ModuleExceptionKey];
         if(o != null && o is string) throw new System.NullReferenceException((string) o);

         if(IsCallback == false){
            if(ClientScriptHelper.IsClientScriptBlockRegistered((Control)liveControl, "pwdynamicvalidation") == false){
               if( liveControl.DynamicValidation ) {
                  RequiredFieldValidator a = new RequiredFieldValidator();
                  ((Control)liveControl).Controls.Add(a);
                  ClientScriptHelper.RegisterClientScriptBlock((Control)liveControl, "pwdynamicvalidation", "");
               }
            }

            if(ClientScriptHelper.IsClientScriptBlockRegistered((Control)liveControl, "pwScript") == false) {

               System.Version aa = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

               string s = "<script type=\"text/javascript\">var pwBaseResourcePath = '" + PostBackHelpers.GetScriptsDirectory() + "';</script>";

               s += "<script src = \"" + PostBackHelpers.GetScriptUrl("pw_scripts.js", "pw_scripts_" + aa + ".js") + "\" type=\"text/javascript\"></script>";

               string bc = s;
               bc += "<script type=\"text/javascript\">//<![CDATA["+Environment.NewLine;
               bc += "pwIsInitialized = false;"+Environment.NewLine;
               bc += "pwErrNoFlash = \"" + ResourceHelper.GetLocalizedString("NoFlashError") + "\";"+Environment.NewLine;

               string bd = ResourceHelper.GetLocalizedString("ScriptsNotFoundException");
               bc += "if(typeof(pwDiagnosticMode) == 'undefined')alert('" + bd + "');"+Environment.NewLine;

               string be = page.Server.MapPath(page.Request.Url.LocalPath);
               string bf = new System.IO.FileInfo(be).Name;

               string bg = page.Request.Url.Segments[page.Request.Url.Segments.Length - 1]; 

               string bh = page.Request.Url.Scheme + "://";
               string bi = page.Request.Url.Host;
               if(page.Request.Url.Port != 80) bi += ":" + page.Request.Url.Port.ToString();

               bc += "var pwServer = '" + bh + bi + "';"+Environment.NewLine;
               bc += "var pwPageBase = '" + bg + "';"+Environment.NewLine;
               bc += "var pwEventSrcKey = '" + PostBackHelpers.EventSrcKey + "';"+Environment.NewLine;
               bc += "var pwEventTargetKey = '" + PostBackHelpers.EventTargetKey + "';"+Environment.NewLine;
               bc += "var pwEventArgsKey = '" + PostBackHelpers.EventArgsKey + "';"+Environment.NewLine;
               bc += "var pwCallbackKey = '" + PostBackHelpers.CallbackKey + "';"+Environment.NewLine;
               bc += "var pwCallbackTypeKey = '" + PostBackHelpers.CallbackTypeKey + "';"+Environment.NewLine;
               bc += "var pwViewStateKey = '" + PostBackHelpers.ViewStateKey + "';"+Environment.NewLine;
               bc += "var pwViewStateDelimiter = '" + PostBackHelpers.ViewStateDelimiter + "';"+Environment.NewLine;
               bc += "var pwCallbackNumberKey = '" + PostBackHelpers.CallbackNumberKey + "'"+Environment.NewLine;
               bc += "var pwArrGrids = new Array();"+Environment.NewLine;

               string[] bj = this.GetValidationTargets();
               bc += "var pwArrValidators = new Array(" + bj[0] + ");"+Environment.NewLine;
               bc += "var pwArrValidationGroups = new Array(" + bj[1] + ");"+Environment.NewLine;

               bc += "var pwArrSources = pwGetScriptSources();"+Environment.NewLine;

               bc += "var pwCallbackType = '" + this.liveControl.CallbackType + "';"+Environment.NewLine;
               bc += "var pwManager = new pwRsRequestManager(" + this.liveControl.BrowserType.GetHashCode() + ");"+Environment.NewLine;

               bc += "var pwUsingServerViewState = false;"+Environment.NewLine;

               if(page.IsPostBack && page.Request["pwPageKey"] != null) {
                  pageKey = page.Request["pwPageKey"];

                  string bk = Guid.NewGuid().ToString().Replace("-", ""); 	
                  string bl = Regex.Replace(pageKey, "\\W*", "");

                  if(bl.Length != pageKey.Length || pageKey.Length != bk.Length) 
                  {
                     pageKey = "";
                  }
               }
               else if(context.Items[PostBackHelpers.PageKey] != null) 
               {
                  pageKey = (string)context.Items[PostBackHelpers.PageKey];
               }

               if(pageKey == "") {
                  pageKey = Guid.NewGuid().ToString().Replace("-", ""); 	
               }

               context.Items[PostBackHelpers.PageKey] = pageKey;

               bc += "pwIsInitialized = true;"+Environment.NewLine;
               bc += "//]]></script>";

               ClientScriptHelper.RegisterHiddenFieldScript((Control)liveControl, "pwPageKey", pageKey);
               ClientScriptHelper.RegisterClientScriptBlock((Control)liveControl, "pwScript", bc);

               this.CallbackNumber = -1;
            }

            if(ClientScriptHelper.IsClientScriptBlockRegistered((Control)liveControl, "pwDebugScript") == false) {

               string m = ConfigurationSettings.AppSettings["Briderix.PowerWEB.LiveControls.Debug"];
               if(m != null && m.ToLower() == "true") {
                  string s = "<script type=\"text/javascript\">"+Environment.NewLine;
                  s += "pwDiagnosticMode = true;"+Environment.NewLine;
                  s += "</script>"+Environment.NewLine;

                  ClientScriptHelper.RegisterStartupScriptBlock((Control)liveControl, "pwDebugScript", s);
               }
            }
         }
         else {

            string si = page.Request[PostBackHelpers.CallbackNumberKey];
            if(si != null) {
                this.previousCallbackNumber = this.CallbackNumber;
                this.CallbackNumber = Convert.ToInt32(si);
            }
         }
      }

      internal string[] GetValidationTargets() {

         string n = "";
         string o = "";
         System.Collections.ArrayList p = new System.Collections.ArrayList();
         p = PostBackHelpers.CollectControls(page, p, true, false, false);

         System.Reflection.PropertyInfo x = null;
         foreach(Control y in p) {

            bool @as = false;
            x = y.GetType().GetProperty("CausesValidation");
            if(x != null) {
               object by = x.GetValue(y, null);
               if(by != null && by is bool && (bool) by == true) {
                  n = n + "'" + y.ClientID + "',";
                  @as = true;
               }
            }

            if(@as == true) {
               x = y.GetType().GetProperty("ValidationGroup");
               if(x != null) {
                  object by = x.GetValue(y, null);
                  if(by != null && by is string)
                     o = o + "'" + (string)by + "',";
                  else
                     o = o + "'',"; 
               }
               else {
                  o = o + "'',";
               }
            }
         }

         if(n != "") n = n.Substring(0, n.Length - 1);
         if(o != "") o = o.Substring(0, o.Length - 1);

         return new string[]{n, o};
      }

      internal string EscapeEntities(string n) { 

         string[] m = new string[]{"&quot;", "&ldquo;", "&lsaquo;", 
         "&lsquo;", "&rdquo;", "&rsaquo;", "&rsquo;", "&nbsp;", "&lt;", "&gt;"};

         for(int k = 0; k < m.Length; k++) {
            string x = "#pwent" + k + "#";
            n = n.Replace(m[k], x);
         }
         return  n;
      }

      internal string InvokeSaveViewState() {

         string n = "";
         try {
            System.Reflection.MethodInfo vs = PostBackHelpers.FindMethod(page.GetType(), "SaveViewState");
            if(vs != null) {
               Object v = vs.Invoke(this.page, null);
            }
         } catch {}

         return n;
      }

      internal string GetPageViewState() {
         string n = "";

         try {
            System.Reflection.MethodInfo m = PostBackHelpers.FindMethod(page.GetType(), "SavePageViewState");
            if(m != null) {
               m.Invoke(this.page, null);

               m = PostBackHelpers.FindMethod(page.GetType(), "OnFormRender");
               if(m != null) {
                  System.IO.StringWriter x = new System.IO.StringWriter();
                  System.Web.UI.HtmlTextWriter y = new HtmlTextWriter(x);
                  object[] @as = new object[]{y, ""};
                  m.Invoke(this.page, @as);
                  n = x.ToString();
               }

               System.Reflection.FieldInfo by = PostBackHelpers.FindField(page.GetType(), "_fOnFormRenderCalled");
               if(by != null) {
                  by.SetValue(this.page, false);
               }

               if(n.Length > -1) return ExtractViewStateValue(n);
            }
            else {

               m = PostBackHelpers.FindMethod(page.GetType(), "SaveAllState");
               if(m != null) {
                  m.Invoke(this.page, null);
               }
               m = PostBackHelpers.FindMethod(page.GetType(), "RenderViewStateFields");
               if(m != null) {
                  System.IO.StringWriter x = new System.IO.StringWriter();
                  System.Web.UI.HtmlTextWriter y = new HtmlTextWriter(x);
                  object[] @as = new object[]{y};
                  m.Invoke(this.page, @as);
                  n = x.ToString();
                  if(n.Length > -1) return ExtractViewStateValue(n);
               }
            }
         } catch{}

         return n;
      }

      internal string ExtractViewStateValue( string n) {

         try {

            n = n.Trim();
            string[] o = n.Split('>');
            foreach(string x in o) {
               if(x.IndexOf("__VIEWSTATE") > -1) {
                  string[] y = x.Split(' ');
                  foreach(string by in y) {
                     if(by.IndexOf("value") == 0) {

                        string[] @as = by.Split('"');
                        if(@as.Length >= 2) {

                           return  @as[1];
                        }
                     }
                  }
               }
            }
         } catch {}
         return "";
      }

      internal void OnPreRender(Object n, System.EventArgs o) {

         if(ClientScriptHelper.IsClientScriptBlockRegistered((Control)liveControl, PostBackHelpers.PreRenderKey) == true) return;
         ClientScriptHelper.RegisterClientScriptBlock((Control)liveControl, PostBackHelpers.PreRenderKey, " ");

         try {
            System.Collections.ArrayList p = new System.Collections.ArrayList();
            p = PostBackHelpers.CollectControls(page, p, true, false, false);

            System.Collections.ArrayList s = new System.Collections.ArrayList();
            s = PostBackHelpers.CollectControls(page, s, false, true, true);
            StateBag v = null;

            foreach(Control y in p) {
               if(y is System.Web.UI.WebControls.WebControl) {
                  v = (StateBag) PostBackHelpers.GetPropertyValue(y, "ViewState");
                  if(v != null) {
                     v["VisibleHold"] = y.Visible;
                     v["Visible"] = true;
                  }
               }
            }

            System.Reflection.MethodInfo m = null;
            object[] b;
            bool a;
            Type t;
            string c, u, s1, s2, s4;
            HtmlGenericControl ig, ih;

            if(this.liveControl.IsCallback) {

               page.Response.BufferOutput = true;

               foreach(Control y in s) {
                  if(y.Visible == true) {
                     m = PostBackHelpers.FindMethod(y.GetType(), "EnsureChildControls");
                     m.Invoke(y, null);

                     m = PostBackHelpers.FindMethod(y.GetType(), "OnPreRender");
                     b = new object[]{o};
                     try {
                        a=true;
                        t=y.GetType();
                        c = t.Name;
                        do {
                           if(c.ToLower() == "object") break;
                           t = t.BaseType;
                           c = t.Name;
                        } while(c.ToLower() != "scriptcontrolbase");

                        a = c.ToLower() == "object";
                        if(a) m.Invoke(y, b);

                     } catch(System.Exception) {}
                  }
               }

               page.Response.Clear();

               string j = GetPageViewState();

               u = "";
               if(page.Request.CurrentExecutionFilePath != page.Request.FilePath) {

                  u = "document.location.href='" + page.Request.CurrentExecutionFilePath + "';";
               }
               else {

                  try {
                     u = this.BuildUpdateScripts(s) + this.BuildLiveControlScripts(p) + this.GetSharedScript();

                     u += "pwUpdateViewState('" + j + "');";

                  } catch(Exception) {}
               }

               s1 = "";
               if(this.liveControl.CallbackType == Briderix.PowerWEB.FileUpload.CallbackType.IFrame) {

                  u = u.Replace(@"\'", @"\\x27");
                  u = u.Replace(@"\""", "!)@(#*$&%"); 
                  u = u.Replace("!)@(#*$&%", @"\""");

                  u = PostBackHelpers.StripLineBreaks(u);
               }

               if(this.liveControl.CallbackType == Briderix.PowerWEB.FileUpload.CallbackType.Flash) {

                  u = PostBackHelpers.StripLineBreaks(u);
                  u = EscapeEntities(u); 		
                  u = u.Replace("%\\\"", "#pwpercentatt#");
                  u = u.Replace("%;", "#pwpercentsty#");

                  s1 = "script=" + u.Replace("+", "%2B");
                  s1 += "&viewState=" + j.Replace("+", "%2B");
               }
               else {
                  s1 = u;
               }

               if(liveControl.CallbackType == Briderix.PowerWEB.FileUpload.CallbackType.IFrame) {

                  s2 = "<html><body><script type=\"text/javascript\">//<![CDATA["+Environment.NewLine;
                  s4 = s1.Replace("\\\"", "^&%^$%#$");
                  s4 = s4.Replace("\"", "\\\"");
                  s4 = s4.Replace("^&%^$%#$", "\\\"");
                  s2 += "window.parent.pwInternalFrameCallback(\"" + EncodeScriptLiteral(page.Request["requestId"]) + "\",\"" + s4 + "\");";
                  s2 += "//]]></script></body></html>";
                  page.Response.Write(s2);
               }
               else {
                  page.Response.Write(s1);
               }

               if(DynamicValidation == true) {
                  string l = this.GetValidatorIds();
                  string ez= "";
                  if(l != "") {

                     ez = "pwUpdateValidators('" + l + "');";
                     ez += "Page_ValidationActive = false;";

                     ez += "if (typeof(clientInformation) != \"undefined\" && clientInformation.appName.indexOf(\"Explorer\") != -1)";
                     ez += "{";
                     ez += "if (typeof(Page_ValidationVer) == \"undefined\")";
                     ez += "alert(\"Unable to find script library 'WebUIValidation.js'. Try placing this file manually, or reinstall by running 'aspnet_regiis -c'.\");";
                     ez += "else if (Page_ValidationVer != \"125\")";
                     ez += "alert(\"This page uses an incorrect version of WebUIValidation.js.\");";
                     ez += "else ";
                     ez += "ValidatorOnLoad();";
                     ez += "}";

                     page.Response.Write(ez);
                  }
               }

               System.Web.HttpContext.Current.ApplicationInstance.CompleteRequest();
               page.Response.End();

            }
            else {

               ig = null;
               foreach(Control child in this.page.Controls) {
                  if(child is HtmlForm) {

                     ih = (HtmlGenericControl) child.FindControl(PostBackHelpers.BrowserTypeKey);

                     if(ih == null) {

                        if(ig ==null) {
                           ig = new HtmlGenericControl("div");
                           ig.Attributes.Add("style", "display:none");
                        }

                        ih = new HtmlGenericControl("input");
                        ih.ID = PostBackHelpers.BrowserTypeKey;
                        ih.Attributes.Add("type", "hidden");
                        ih.Attributes.Add("name", PostBackHelpers.BrowserTypeKey);
                        ih.Attributes.Add("value", this.BrowserType.ToString());

                        ig.Controls.Add(ih);
                        child.Controls.Add(ig);
                     }
                  }
               } 
            }

         } catch(System.Threading.ThreadAbortException) {
            // Response.End's abort ends the page; Mono does not raise it again by itself.
            throw;
         } catch(System.Exception aw){ 
            this.HandleException(aw); 
         }
      }

      private static string EncodeScriptLiteral(string n) {
         if(n == null) return "";
         System.Text.StringBuilder o = new System.Text.StringBuilder(n.Length);
         foreach(char c in n) {
            if((c < 128 && char.IsLetterOrDigit(c)) || c == '-' || c == '_' || c == '.') o.Append(c);
            else o.Append("\\u" + ((int)c).ToString("x4"));
         }
         return o.ToString();
      }

      private string GetValidatorIds() { 
         System.Collections.ArrayList p = new System.Collections.ArrayList();
         p = PostBackHelpers.CollectControls(page, p, true, true, true);
         string m = "";
         foreach(object o in p) 
         {
            if(o is BaseValidator) {
               m = m + ((Control)o).ClientID + ",";
            }
         }
         if(m.Length > 0) m = m.Substring(0, m.Length - 1);
         return m;
      }

      internal void RaisePreRender(System.EventArgs n) 
      {
         this.OnPreRender(this, n);
      }

      internal void RemovePageItem(string n) 
      {
         context.Items[n] = null; 
         context.Items.Remove(n);
      }

      internal void SetPageValue(string n, object o) 
      {
         try {
           PostBackHelpers.SetPageValue(n, o, page);
         } catch{}
      }

      internal object GetPageValue(string n) 
      {
         return PostBackHelpers.GetPageValue(n, page);
      }

      private string BuildUpdateScripts(ArrayList n) {

         string o = "";
         System.Web.UI.WebControls.WebControl x;
         string y;
         foreach(System.Web.UI.Control p in n) {

            if(p is System.Web.UI.WebControls.WebControl) {
               x = (System.Web.UI.WebControls.WebControl) p;

               if(string.Compare(x.Attributes["LiveControlUpdate"], "true", true) == 0 ||
               string.Compare(x.Attributes["PWCallbackUpdate"], "true", true) == 0) {
                  if(this.ShouldUpdate(x) == true) {
                     y = PostBackHelpers.RenderControlHtml(p);
                     o += EncodeScriptFor(y, p.ClientID);
                  }
               }
            }
         }
         return o;
      }

      private bool ShouldUpdate(WebControl n) {

         bool o = true;
         return o;
      }

      private string GetSharedScript() 
      {
         if(this.context.Items[PostBackHelpers.SharedScriptWriterKey] == null) return "";
         return this.SharedScript.ToString();
      }

      private string BuildLiveControlScripts(ArrayList n) {
         string o = "", p = "";
         foreach(System.Web.UI.Control x in n) {
            if(ControlReflection.ImplementsLiveControl(x) && ControlReflection.GetIsCallback(x) && ControlReflection.GetIsLive(x)) {
               if(ControlReflection.TypeNameMatches(x, "LiveSound")) {
                  p += ControlReflection.InvokeGetScript(x);
               }
               else {
                  o += ControlReflection.InvokeGetScript(x);
               }
            }
         }
         return p+o;
      }

      internal void HandleClientEvents() {

         System.Web.HttpRequest n = page.Request;
         if(n[PostBackHelpers.EventTargetKey] == "GotFocus") RaiseGotFocus(new System.EventArgs());
         if(n[PostBackHelpers.EventTargetKey] == "LostFocus") RaiseLostFocus(new System.EventArgs());
         if(n[PostBackHelpers.EventTargetKey] == "Click" && !ControlReflection.TypeNameMatches(liveControl, "LiveImageButton")) RaiseClick(new System.EventArgs());
         if(n[PostBackHelpers.EventTargetKey] == "LocationClick" || (
            (ControlReflection.TypeNameMatches(liveControl, "LiveButton") || ControlReflection.TypeNameMatches(liveControl, "LiveLinkButton")) && 
             (n[PostBackHelpers.EventTargetKey] == "Click"))) {
             if(n[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs o = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseLocationClick(o);
             }
         }
         if(n[PostBackHelpers.EventTargetKey] == "ContextMenuChanged") {
             if(n[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs o = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseContextMenu(o);
             }
         }
         if(n[PostBackHelpers.EventTargetKey] == "DoubleClick") {
             if(n[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs o = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseDoubleClick(o);
             }
         }
         if(n[PostBackHelpers.EventTargetKey] == "HelpRequested") {
             if(n[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs o = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseHelpRequested(o);
             }
         }
         if(n[PostBackHelpers.EventTargetKey] == "MouseDown") {
             if(n[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs o = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseMouseDown(o);
             }
         }
         if(n[PostBackHelpers.EventTargetKey] == "MouseEnter") {
             if(n[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs o = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseMouseEnter(o);
             }
         }
         if(n[PostBackHelpers.EventTargetKey] == "MouseLeave") {
             if(n[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs o = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseMouseLeave(o);
             }
         }
         if(n[PostBackHelpers.EventTargetKey] == "MouseUp") {
             if(n[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.LocationEventArgs o = PostBackHelpers.ParseLocationEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseMouseUp(o);
             }
         }
         if(n[PostBackHelpers.EventTargetKey] == "KeyDown") {
             if(n[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.KeyEventArgs o = PostBackHelpers.ParseKeyEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseKeyDown(o);
             }
         }
         if(n[PostBackHelpers.EventTargetKey] == "KeyPress") {
             if(n[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.KeyEventArgs o = PostBackHelpers.ParseKeyEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseKeyPress(o);
             }
         }
         if(n[PostBackHelpers.EventTargetKey] == "KeyUp") {
             if(n[PostBackHelpers.EventArgsKey] != null) {
                Briderix.PowerWEB.FileUpload.KeyEventArgs o = PostBackHelpers.ParseKeyEventArgs(page.Request[PostBackHelpers.EventArgsKey]);
                RaiseKeyUp(o);
             }
         }
      }

      internal void AddClientAttributes(HtmlTextWriter n) {

         if(this.liveControl is Briderix.PowerWEB.FileUpload.ILiveWebControl) {

            if(((Control)liveControl).ID == null) {
               n.AddAttribute("ID", ((Control)this.liveControl).ClientID);
            }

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

            if(!((WebControl)liveControl).Enabled && this.liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE)
               n.AddStyleAttribute(HtmlTextWriterStyle.Color, "#ACA899");

            if(!VisibleHold)
               n.AddStyleAttribute("display", "none");

            if(events[contextMenuEvent] != null) 
               n.AddAttribute("oncontextmenu", BuildCallbackScript("ContextMenuChanged", "event.clientX + '@' + event.clientY") + "return false;");

            if(events[gotFocusEvent] != null) 
               n.AddAttribute("onfocus", BuildCallbackScript("GotFocus","''"));

            if(events[lostFocusEvent] != null) 
               if(this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5 ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac)
                  n.AddAttribute("onfocusout", BuildCallbackScript("LostFocus","''"));
               else
                  n.AddAttribute("onblur", BuildCallbackScript("LostFocus","''"));

            if(events[clickEvent] != null && !ControlReflection.TypeNameMatches(this.liveControl, "LiveImageButton")) 
               n.AddAttribute("onclick", BuildCallbackScript("Click","''"));

            if(events[locationClickEvent] != null && !ControlReflection.TypeNameMatches(this.liveControl, "LiveImageButton")) 
               n.AddAttribute("onclick", BuildCallbackScript("LocationClick", "event.clientX + '@' + event.clientY"));

            if(events[doubleClickEvent] != null) 
               n.AddAttribute("ondblclick", 
                  BuildCallbackScript("DoubleClick", "event.clientX + '@' + event.clientY") + "return false;");

            if(events[mouseDownEvent] != null) 
               n.AddAttribute("onmousedown", BuildCallbackScript("MouseDown", "event.clientX + '@' + event.clientY"));

            if(events[mouseEnterEvent] != null) 
               if(this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5 ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac)
                  n.AddAttribute("onmouseenter", BuildCallbackScript("MouseEnter", "event.clientX + '@' + event.clientY"));
               else
                  n.AddAttribute("onmouseover", BuildCallbackScript("MouseEnter", "event.clientX + '@' + event.clientY"));

            if(events[mouseLeaveEvent] != null) 
               if(this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5 ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac)
                  n.AddAttribute("onmouseleave", BuildCallbackScript("MouseLeave", "event.clientX + '@' + event.clientY"));
               else
                  n.AddAttribute("onmouseout", BuildCallbackScript("MouseLeave", "event.clientX + '@' + event.clientY"));

            if(events[mouseUpEvent] != null) 
               n.AddAttribute("onmouseup", BuildCallbackScript("MouseUp", "event.clientX + '@' + event.clientY"));

            bool a = false, aa = false;
            if(events[helpEvent] != null) 
               if(this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5 ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac)
                  n.AddAttribute("onhelp", BuildCallbackScript("HelpRequested", "event.clientX + '@' + event.clientY"));
               else
                  a = true;

            if(events[keyDownEvent] != null) 
               if(this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5 ||
               this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac)
               n.AddAttribute("onkeydown",
                  BuildCallbackScript("KeyDown", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey"));
               else
                  aa = true;

            if(a || aa) {

               string y = ""; 
               if(a) y += "pwCheckMozillaHelpRequested(event);";
               if(aa) 
                  y += BuildCallbackScript("KeyDown", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey");
               n.AddAttribute("onkeydown", y);
            }

            if(events[keyPressEvent] != null) 
               n.AddAttribute("onkeypress", BuildCallbackScript("KeyPress", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey"));

            if(events[keyUpEvent] != null) 
               n.AddAttribute("onkeyup", BuildCallbackScript("KeyUp", "event.keyCode + '@' + event.altKey + '@' + event.ctrlKey + '@' + event.shiftKey"));
         }
      }

      internal void RemoveStyleProperty(string n) {

         string o = ((IAttributeAccessor)this.liveControl).GetAttribute("style");
         string p = "";
         if(o == null) return;

         string[] x = o.Split(new char[]{';'});
         for(int y = 0; y < x.Length; y++) {
            string[] @as = x[y].Split(new char[]{':'});
            if(@as[0].Trim().ToUpper() != n.Trim().ToUpper())
               p += x[y] + ";";
         }

         string by = "";
         foreach(string @do in ((WebControl)this.liveControl).Style.Keys) {
            if(@do.ToUpper() == n.Trim().ToUpper()) by += @do + "|";
         }

         string[] ex = by.Split(new char[]{'|'});
         foreach(string hc in ex) {
            if(hc != "") ((WebControl)this.liveControl).Style.Remove(hc);
         }
         ((IAttributeAccessor)this.liveControl).SetAttribute("style", p);
      }

      internal void SetStyleProperty(string n, string o) {

         string p = ((IAttributeAccessor)this.liveControl).GetAttribute("style");
         if(p == null) return; 

		 string[] x = p.Split(new char[]{';'});

         for(int y = 0; y < x.Length; y++) {
            if(x[y].ToUpper().StartsWith(n)) {
               x[y] = n + ":" + o;
               break;
            }
         }

         p = "";
         for(int @as = 0; @as < x.Length; @as++) {
            p += x[@as] + ";";
         }
         ((IAttributeAccessor)this.liveControl).SetAttribute("style", p);
      }

      internal void WriteLiveScript() {
         if(liveControl.IsLive) {
            string n = PostBackHelpers.RenderControlHtml((Control)liveControl);
            n = this.EncodeScript(n);
            this.SharedScript.Write(n);
         }
      }

      internal string GetAutogenScript() 
      {
         bool n = true;
         bool o = false;

         PropertyInfo s1 = liveControl.GetType().GetProperty("AutogenScripts");
         if(s1 != null) n = (bool) s1.GetValue(liveControl, null);

         string x = ""; 

         FieldInfo s3 = liveControl.GetType().GetField("doForceScripts", BindingFlags.NonPublic | BindingFlags.Instance);
         if(s3 != null) o = (bool)s3.GetValue(liveControl);

         x += this.BufferedScript.ToString() + this.TempBufferedScript.ToString();

         if(liveControl is WebControl) {
            WebControl s2 = (WebControl) liveControl;
            x = StyleWriter.BuildControlScript(s2) + x;
         }

         if(n == false && o == false) x = "";

         return x;
      }

      internal object InvokeControlSaveViewState() {

         MethodInfo u = liveControl.GetType().GetMethod("SaveViewState", BindingFlags.NonPublic | BindingFlags.Instance);

         Object o = u.Invoke(liveControl, null);

         return o;
      }

      internal string GetPageKey() {	
         return pageKey;
      }

      internal string PassThrough(string n) {
         return n;
      }

      internal string GetCallbackCall(string n) 
      {
         string m = ((Control)liveControl).ClientID;
         return this.BuildCallbackReference(n, m);
      }

      internal string BuildCallbackReference(string n, string m) {
         return PostBackHelpers.BuildInnerHtmlScript(n, m);
      }

      internal string EncodeScript(string n) {
         string m = ((Control)liveControl).ClientID;
         return this.EncodeScriptFor(n, m);
      }

      internal string EncodeScriptFor(string n, string m) {
         return PostBackHelpers.BuildOuterHtmlScript(n, m, this.BrowserType);
      }

      internal string BuildCallbackScript(string n, string m) {

         string o = this.GetWaitElementClientId();
         string x = ((Briderix.PowerWEB.FileUpload.ILiveCallbackHandler) liveControl).WaitMessage;
         string y = (int)((Briderix.PowerWEB.FileUpload.ILiveCallbackHandler) liveControl).ErrorBehavior == 0 ? 
         ((Briderix.PowerWEB.FileUpload.ILiveCallbackHandler) liveControl).ErrorMessage : "";

         string @as = (int)((Briderix.PowerWEB.FileUpload.ILiveCallbackHandler) liveControl).ErrorBehavior == 0 
         ? "PW_SHOWALERT" : "PW_DISABLEAUTOBEHAVIOR";

         if(liveControl.IsCallback && this.liveControl.CallbackType == Briderix.PowerWEB.FileUpload.CallbackType.IFrame) {

            string s = "pwBeginCallback('" + ((Control)liveControl).UniqueID + "', '" + n + "'," + m + ", 'pwInternalCallback', '', ";
            s += ((Briderix.PowerWEB.FileUpload.ILiveCallbackHandler) liveControl).Blocking.ToString().ToLower() + ", '";
            s += o + "','" + x + "'," + @as + ",'" + y + "'," + this.UpdateAll.ToString().ToLower() + ")";
            return s;
         }
         else {
            string s = "pwBeginCallback('" + ((Control)liveControl).UniqueID + "', '" + n + "'," + m + ", 'pwInternalCallback', '', ";
            s += ((Briderix.PowerWEB.FileUpload.ILiveCallbackHandler) liveControl).Blocking.ToString().ToLower() + ", '";
            s += o + "','" + x + "'," + @as + ",'" + y + "'," +
            UpdateAll.ToString().ToLower() + ");";

            return s;
         }
	   }

      internal string GetWaitElementClientId() 
      {
         string n = ((Briderix.PowerWEB.FileUpload.ILiveCallbackHandler)liveControl).WaitElementID;
         if(liveControl is System.Web.UI.Control && n!=null && n.Length > 0) {
            Control o = ((Control)liveControl).Parent;
            while(o != null) {
               Control p = o.FindControl(n);
               if(p != null) {
                  n = p.ClientID;
                  break;
               }
               o = o.Parent;
            }
         }

         if(n != null) return n;
         else return "";
      }

      internal string BuildEscapedCallbackScript(string n, string m, bool o) {

         string p = BuildCallbackScript(n, m);

         if(o && liveControl.IsCallback) p = p.Replace("'", @"\'");

         return p;
      }

      internal bool IsDynamicLoad { get { 
         object o = viewState["IsDynamicLoad"]; 
         return o != null ? (bool)o : true; } set { viewState["IsDynamicLoad"] = value; } }

      internal bool Debug {
         get { 
            object m = GetPageValue(PostBackHelpers.DebugKey);
            object o = viewState["Debug"];
            if(m != null && o == null) {
               viewState["Debug"] = m;
               return (bool)m;
            }
            else if(o != null && m == null) {
               this.SetPageValue(PostBackHelpers.DebugKey, o);
               return (bool)o;
            }
            else return m != null ? (bool)m : false; 
         }
         set { 
            viewState["Debug"] = value;

            this.SetPageValue(PostBackHelpers.DebugKey, value);
            WriteDebugFlag(); 
         }
      }

      internal Briderix.PowerWEB.FileUpload.BrowserType BrowserType {

         get { 
            if(CurrentBrowser != Briderix.PowerWEB.FileUpload.BrowserType.NotSet) return CurrentBrowser;
            object n = GetPageValue(PostBackHelpers.BrowserTypeKey);
            if(n == null) {
               return CurrentBrowser; 
            }
            else {
               CurrentBrowser = (Briderix.PowerWEB.FileUpload.BrowserType) n;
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

      internal Briderix.PowerWEB.FileUpload.CallbackType CallbackType {

         get { 
            if(CurrentCallback != Briderix.PowerWEB.FileUpload.CallbackType.AutoDetect) return CurrentCallback;
            object n = GetPageValue(PostBackHelpers.CallbackTypeKey);
            if(n == null) {
               return CurrentCallback; 
            }
            else {
               CurrentCallback = (Briderix.PowerWEB.FileUpload.CallbackType) n;
               return CurrentCallback;	
            }
         }

         set { if(CurrentCallback != value) 
            {	this.SetPageValue(PostBackHelpers.CallbackTypeKey, value);
               CurrentCallback = value;	
            } 
         }
      }

      internal object Tag {
         get { try { return ((Control)liveControl).Page.Session["pw" + ((Control)liveControl).UniqueID + "_Tag"]; } catch { return null; } }
         set { ((Control)liveControl).Page.Session["pw" + ((Control)liveControl).UniqueID + "_Tag"] = value; }
      }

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
      internal bool VisibleHold { 
         get { 
            object o = viewState["VisibleHold"]; 
            return o != null ? (bool) o : true; 
         } 
         set { 
            viewState["VisibleHold"] = value; 
         } 
      }

      internal bool Visible { 
         get { 
            object o = viewState["Visible"]; 
            return o != null ? (bool) o : true; 
         } 
         set { viewState["Visible"] = value; if(IsLive) this.WriteVisibility(); VisibleHold = value; } 
      }

      internal Unit Left {		
         get { 
            if(HttpContext.Current == null) return Unit.Empty;

            object o = viewState["Left"]; 
            Unit u = o == null ? Unit.Empty : (Unit) o;
            if(u == Unit.Empty) {
               string n = GetStyleValue("LEFT");
               if(n != null) {
                  u = new Unit(n);
                  viewState["Left"] = u;
               }
            }
            return u;
         }
         set { viewState["Left"] = value; this.WriteLeftPosition(); }
      }

      internal Unit Top { 
         get { 
            if(HttpContext.Current == null) return Unit.Empty;

            object o = viewState["Top"]; 
            Unit u = o == null ? Unit.Empty : (Unit) o;
            if(u == Unit.Empty) {
               string n = GetStyleValue("TOP");
               if(n != null) {
                  u = new Unit(n);
                  viewState["Top"] = u;
               }
            }
            return u;
         }
         set { viewState["Top"] = value; this.WriteTopPosition(); }
      }

      internal string GetStyleValue(string n) {
         IEnumerator o = webControl.Style.Keys.GetEnumerator();
         while(o.MoveNext()) {
            string p = (string)o.Current; 
            if(p.ToUpper() == n.ToUpper()) return webControl.Style[p];
         }
         return null;
      }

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

      internal void AddClickHandler(Delegate n) { events.AddHandler(clickEvent, n); }
      internal void RemoveClickHandler(Delegate n) { events.RemoveHandler(clickEvent, n); }
      internal void AddContextMenuHandler(Delegate n) { events.AddHandler(contextMenuEvent, n); }
      internal void RemoveContextMenuHandler(Delegate n) { events.RemoveHandler(contextMenuEvent, n); }
      internal void AddGotFocusHandler(Delegate n) { events.AddHandler(gotFocusEvent, n); }
      internal void RemoveGotFocusHandler(Delegate n) { events.RemoveHandler(gotFocusEvent, n); }
      internal void AddLostFocusHandler(Delegate n) { events.AddHandler(lostFocusEvent, n); }
      internal void RemoveLostFocusHandler(Delegate n) { events.RemoveHandler(lostFocusEvent, n); }
      internal void AddLocationClickHandler(Delegate n) { events.AddHandler(locationClickEvent, n); }
      internal void RemoveLocationClickHandler(Delegate n) { events.RemoveHandler(locationClickEvent, n); }
      internal void AddDoubleClickHandler(Delegate n) { events.AddHandler(doubleClickEvent, n); }
      internal void RemoveDoubleClickHandler(Delegate n) { events.RemoveHandler(doubleClickEvent, n); }
      internal void AddHelpHandler(Delegate n) { events.AddHandler(helpEvent, n); }
      internal void RemoveHelpHandler(Delegate n) { events.RemoveHandler(helpEvent, n); }
      internal void AddKeyDownHandler(Delegate n) { events.AddHandler(keyDownEvent, n); }
      internal void RemoveKeyDownHandler(Delegate n) { events.RemoveHandler(keyDownEvent, n); }
      internal void AddKeyPressHandler(Delegate n) { events.AddHandler(keyPressEvent, n); }
      internal void RemoveKeyPressHandler(Delegate n) { events.RemoveHandler(keyPressEvent, n); }
      internal void AddKeyUpHandler(Delegate n) { events.AddHandler(keyUpEvent, n); }
      internal void RemoveKeyUpHandler(Delegate n) { events.RemoveHandler(keyUpEvent, n); }
      internal void AddMouseDownHandler(Delegate n) { events.AddHandler(mouseDownEvent, n); }
      internal void RemoveMouseDownHandler(Delegate n) { events.RemoveHandler(mouseDownEvent, n); }
      internal void AddMouseEnterHandler(Delegate n) { events.AddHandler(mouseEnterEvent, n); }
      internal void RemoveMouseEnterHandler(Delegate n) { events.RemoveHandler(mouseEnterEvent, n); }
      internal void AddMouseLeaveHandler(Delegate n) { events.AddHandler(mouseLeaveEvent, n); }
      internal void RemoveMouseLeaveHandler(Delegate n) { events.RemoveHandler(mouseLeaveEvent, n); }
      internal void AddMouseUpHandler(Delegate n) { events.AddHandler(mouseUpEvent, n); }
      internal void RemoveMouseUpHandler(Delegate n) { events.RemoveHandler(mouseUpEvent, n); }
      internal void AddActionHandler(Delegate n) { events.AddHandler(actionEvent, n); }
      internal void RemoveActionHandler(Delegate n) { events.RemoveHandler(actionEvent, n); }

      internal void RaiseGotFocus(System.EventArgs n) {System.EventHandler handler = (System.EventHandler) events[gotFocusEvent];if(handler!=null) handler(liveControl, n);}
      internal void RaiseLostFocus(System.EventArgs n) {System.EventHandler handler = (System.EventHandler) events[lostFocusEvent];if(handler!=null) handler(liveControl, n);}
      internal void RaiseClick(System.EventArgs n) {System.EventHandler handler = (System.EventHandler) events[clickEvent];if(handler!=null) handler(liveControl, n);}

      internal void RaiseContextMenu(Briderix.PowerWEB.FileUpload.LocationEventArgs n) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[contextMenuEvent];if(handler!=null) handler(liveControl, n);}
      internal void RaiseLocationClick(Briderix.PowerWEB.FileUpload.LocationEventArgs n) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[locationClickEvent];if(handler!=null) handler(liveControl, n);}
      internal void RaiseDoubleClick(Briderix.PowerWEB.FileUpload.LocationEventArgs n) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[doubleClickEvent];if(handler!=null) handler(liveControl, n);}
      internal void RaiseHelpRequested(Briderix.PowerWEB.FileUpload.LocationEventArgs n) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[helpEvent];if(handler!=null) handler(liveControl, n);}
      internal void RaiseMouseDown(Briderix.PowerWEB.FileUpload.LocationEventArgs n) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[mouseDownEvent];if(handler!=null) handler(liveControl, n);}
      internal void RaiseMouseEnter(Briderix.PowerWEB.FileUpload.LocationEventArgs n) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[mouseEnterEvent];if(handler!=null) handler(liveControl, n);}
      internal void RaiseMouseLeave(Briderix.PowerWEB.FileUpload.LocationEventArgs n) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[mouseLeaveEvent];if(handler!=null) handler(liveControl, n);}
      internal void RaiseMouseUp(Briderix.PowerWEB.FileUpload.LocationEventArgs n) {Briderix.PowerWEB.FileUpload.LocationEventHandler handler = (Briderix.PowerWEB.FileUpload.LocationEventHandler) events[mouseUpEvent];if(handler!=null) handler(liveControl, n);}
      internal void RaiseAction(Briderix.PowerWEB.FileUpload.LocationEventArgs n) {System.EventHandler handler = (System.EventHandler) events[actionEvent];if(handler!=null) handler(liveControl, n);}

      internal void RaiseKeyDown(Briderix.PowerWEB.FileUpload.KeyEventArgs n) {Briderix.PowerWEB.FileUpload.KeyEventHandler handler = (Briderix.PowerWEB.FileUpload.KeyEventHandler) events[keyDownEvent];if(handler!=null) handler(liveControl, n);}
      internal void RaiseKeyPress(Briderix.PowerWEB.FileUpload.KeyEventArgs n) {Briderix.PowerWEB.FileUpload.KeyEventHandler handler = (Briderix.PowerWEB.FileUpload.KeyEventHandler) events[keyPressEvent];if(handler!=null) handler(liveControl, n);}
      internal void RaiseKeyUp(Briderix.PowerWEB.FileUpload.KeyEventArgs n) {Briderix.PowerWEB.FileUpload.KeyEventHandler handler = (Briderix.PowerWEB.FileUpload.KeyEventHandler) events[keyUpEvent];if(handler!=null) handler(liveControl, n);}

      internal void WriteDebugFlag() {
         if(liveControl.IsCallback == false) return;
         currentWriter.Write("pwDiagnosticMode=" + Debug.ToString().ToLower() + ";");
      }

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

         string n = Enum.GetName(typeof(BorderStyle), ((WebControl)liveControl).BorderStyle);

         if(liveControl is Button && n == "NotSet") 
         {
            StringWriter o = new StringWriter();
            HtmlTextWriter x = new HtmlTextWriter(o);
            HtmlForm m = (HtmlForm) PostBackHelpers.FindAncestorByType((Control)liveControl, typeof(HtmlForm));
            m.RenderControl(x);

            string y = PostBackHelpers.EncodeScriptString(o.ToString(), false);

            y = PostBackHelpers.ExtractElementHtml(y, ((Control)this.liveControl).ClientID);
            y = y.Replace(@"\'", "%%%%%");
            y = y.Replace("'", @"\'");
            y = y.Replace("%%%%%", @"\'");
            y = y.Replace(@"\r\n", "");
            y = y.Replace(@"\t", "");

            if(this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.Mozilla ||
            this.liveControl.BrowserType ==Briderix.PowerWEB.FileUpload.BrowserType.Netscape6) {
               y = "pwSetMozillaOuterHTML('" + ((Control)liveControl).ClientID + "','" + y + "');";
            }
            else {
               y = GetStyleScriptReference() + ".outerHTML = '" + y + "';";
            }

            currentWriter.Write(y);

            return;
         }
         if(n == "NotSet") n = "none";
         currentWriter.Write(liveControl.GetScriptStyleReference() + ".borderStyle = '" + n + "';");
      }

      internal void WriteBorderWidth() {

         if(liveControl.IsCallback == false) return;
         currentWriter.Write(liveControl.GetScriptStyleReference() + ".borderWidth = '" + ((WebControl)liveControl).BorderWidth + "';");
      }

      internal void WriteCssClass() {
         if(liveControl.IsCallback == false) return;

         currentWriter.Write(liveControl.GetScriptObjectReference() + ".className = '" + PostBackHelpers.EncodeScriptString(((WebControl)liveControl).CssClass, true) + "';");
      }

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
                  Color n = ((WebControl)liveControl).ForeColor;
                  string o = n.IsEmpty ? "" : ("#" + n.R.ToString("X2") + n.G.ToString("X2") + n.B.ToString("X2"));
                  currentWriter.Write(liveControl.GetScriptStyleReference() + ".color = '" + o + "';");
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

      internal void WriteVisibility() {
         if(liveControl.IsCallback == false) return;
         bool n = ((Control)(WebControl)liveControl).Visible;

         string o = n ? "inline-block" : "none";
         if(n && liveControl.BrowserType == Briderix.PowerWEB.FileUpload.BrowserType.Mozilla) o = "";
         if(liveControl is DataGrid && n != false && 
            liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE &&
            liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE5 &&
            liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac) o = "table";
         else if(liveControl is Panel && o == "inline-block") o = "block";
         else if(liveControl is BaseDataList) {
            if(n && liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE &&
               liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE5 &&
               liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac)
               o = "block";
         }

         string p = "";
         if(liveControl.BrowserType !=Briderix.PowerWEB.FileUpload.BrowserType.IE && liveControl is HyperLink && 
         ((WebControl)(WebControl)liveControl).Enabled == false) {
            p = "if(pwObj('pwHL_Span_" + ((Control)(WebControl)liveControl).ClientID + "'))" +
            "pwObj('pwHL_Span_" + ((Control)(WebControl)liveControl).ClientID + "').style.display = '" + o + "';";
         }
         else {
            p = liveControl.GetScriptStyleReference() + ".display = '" + o + "';";
         }
         currentWriter.Write(p);
      }

      internal void WriteWidth() {
         if(liveControl.IsCallback == false) return;

         currentWriter.Write(liveControl.GetScriptStyleReference() + ".width = '" + ((WebControl)liveControl).Width + "';");
      }

      internal void DetectBrowser() {

         if(this.BrowserType != Briderix.PowerWEB.FileUpload.BrowserType.NotSet) return;

         HttpBrowserCapabilities b = page.Request.Browser;
         string ua = (page.Request.UserAgent ?? "").ToUpper();
         if(ua.IndexOf("KONQUEROR") > -1) {
            liveControl.BrowserType = Briderix.PowerWEB.FileUpload.BrowserType.Konqueror;
            return;
         }
         if(ua.IndexOf("GALEON") > -1) {
            liveControl.BrowserType = Briderix.PowerWEB.FileUpload.BrowserType.Galeon;
            return;
         }
         if(ua.IndexOf("SAFARI") > -1) {
            liveControl.BrowserType = Briderix.PowerWEB.FileUpload.BrowserType.Safari;
            return;
         }

         if(b.Browser.ToUpper().IndexOf("OPERA") > -1) {
            if(b.MajorVersion >= 5 && b.MinorVersion >= .50) 
               liveControl.BrowserType = Briderix.PowerWEB.FileUpload.BrowserType.Opera;
            if(b.MajorVersion >= 6) 
            { 
               liveControl.BrowserType = Briderix.PowerWEB.FileUpload.BrowserType.Opera;
               return; 
            }
         }
         else if(b.Browser.ToUpper().IndexOf("IE") > -1) {

            if(b.Platform.ToUpper().IndexOf("MAC") > -1) {
                if(b.MajorVersion >= 4) {
                    liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.IE5Mac;
                    return;
                }
            }
            else {

               if(ua.IndexOf("MSIE 4") > -1) {
                  liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.Unsupported;
                  return;
               }

               if(ua.IndexOf("MSIE 5") > -1) {
                  liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.IE5;
                  return;
               }

               liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.IE;
               return;
            }
         }
         else if(b.Browser.ToUpper().IndexOf("NETSCAPE") > -1) {
             if(b.Type.ToUpper() == "NETSCAPE4") {
                 liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.Unsupported;
                 return;
             }
            else if(ua.IndexOf("GECKO") > -1) 
            {
               if(ua.IndexOf("NETSCAPE6") > -1) {
                  liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.Netscape6;
                  return;
               }

               liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.Mozilla;
               return;
            }
            else if(ua.IndexOf("FIREFOX") > -1) {
               liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.Mozilla;
               return;
            }
         }
         else {
            if(ua.IndexOf("GECKO") > -1) 
            {
                liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.Mozilla;
                return;
            }
            liveControl.BrowserType =Briderix.PowerWEB.FileUpload.BrowserType.Unsupported;
         }
      }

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

      internal string GetStyleObjectName() {
         if(StyleControlID == "") {
            this.StyleControlID = ((Control)liveControl).ClientID;
         }

         return PostBackHelpers.GetObjectStyleReference(StyleControlID);
      }

      internal string GetScriptObjectFor(string n) {
         return PostBackHelpers.GetObjectReference(n);
      }

      internal string GetStyleScriptReference() {
         if(StyleControlID == "") {
            this.StyleControlID = ((Control)liveControl).ClientID;
         }

         return PostBackHelpers.GetObjectReference(StyleControlID);
      }

      internal bool HasCallbackChanged() {
         return this.PreviousCallbackNumber > this.CallbackNumber && this.PreviousCallbackNumber != -1;
      }

      internal bool IsEventTarget() {
         Control n = (Control)liveControl;
         if(page.Request[PostBackHelpers.EventSrcKey] == n.UniqueID) return true;
         if(page.Request[PostBackHelpers.NETTargetKey] == n.UniqueID) return true;
         return false;
      }

      private HtmlForm FindParentForm() {

         Control n = (Control) liveControl;
         HtmlForm o = null;

         try {
            while(true) {
               n = n.Parent;
               if(n is HtmlForm) {
                  o = (HtmlForm)n;
                  break;
               }
            }
         } catch(Exception) {o = null;}
         return o;
      }

      internal void RedirectTo(string n) 
      {
         bufferedWriter.GetStringBuilder().Remove(0, bufferedWriter.GetStringBuilder().Length);
         this.bufferedWriter.Write("window.location='" + n + "';");
      }
   } 
}
