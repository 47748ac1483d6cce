/*
 * 011's copy of 008's CallbackManager, under this library's namespace: it answers its own
 * library's GetResource requests (the embedded files and the upload frame page, pwiframe.html) and
 * keeps pages' view state on the server. The Zoom library's tile route is not part of it.
 */
using System;
using System.Web;
using System.IO;
using System.Collections;
using System.Configuration;
using System.Threading;
using System.Reflection;
using FileUploadHelpers;
using LiveControls;

namespace Briderix.PowerWEB.FileUpload
{
    /// <summary>
    /// An HTTP module that, for .aspx requests, either serves this library's embedded resources
    /// straight from the request pipeline or restores a page's view state from the server cache
    /// and, in Ordered mode, makes that page's callbacks run one at a time in number order. Its
    /// instance fields hold one request's state between BeginRequest and EndRequest.
    /// </summary>
    public class CallbackManager : IHttpModule
    {
        private HttpApplication application = null;
        /// <summary>
        /// The ordering gate shared by all callbacks of one page key; it is set only in Ordered
        /// mode once a callback number is read, and EndRequest releases it.
        /// </summary>
        private CallbackGate _threadManager = null;
        /// <summary>
        /// Every library assembly that could be loaded by name, in the order they are searched for
        /// resources.
        /// </summary>
        private static ArrayList _assemblyList;
        /// <summary>
        /// Cache key of the ordering gate: the page key with "_threadmanagerkey" appended.
        /// </summary>
        private string _threadKey = "";
        /// <summary>
        /// This request's callback number; it stays -1 unless Ordered mode parses one from the
        /// request.
        /// </summary>
        private int _callbackNumber = -1;
        /// <summary>
        /// Minutes a callback may wait for its turn, 20 unless the view state cache timeout setting
        /// gives another whole number.
        /// </summary>
        private int _timeout = 20;
        /// <summary>
        /// Enabled by default; the view state cache type setting can replace it with any value of
        /// ViewStateCacheType, matched without regard to case.
        /// </summary>
        private ViewStateCacheType _viewStateCacheType = ViewStateCacheType.Enabled;

        /// <summary>
        /// Loads the assemblies once, when the type is first used.
        /// </summary>
        static CallbackManager()
        {
            _assemblyList = null;
            FillAssemblyList();
        }
        /// <summary>
        /// Refills the list if it is null; once FillAssemblyList has run the list exists, even if
        /// no assembly could be loaded.
        /// </summary>
        private static ArrayList PWAssemblyList
        {
            get
            {
                if (_assemblyList == null)
                {
                    FillAssemblyList();
                }
                return _assemblyList;
            }
        }
        /// <summary>
        /// The full assemblies are added before the trial ones, so when both are loaded and hold a
        /// resource of the same name, GetResourceStream serves the full assembly's copy.
        /// </summary>
        private static void FillAssemblyList()
        {
            AppendAssemblyByName("Briderix.PowerWEB.LiveControls");
            AppendAssemblyByName("Briderix.PowerWEB.TextBox");
            AppendAssemblyByName("Briderix.PowerWEB.Zoom");
            AppendAssemblyByName("Briderix.PowerWEB.Zoom.Free");
            AppendAssemblyByName("Briderix.PowerWEB.FileUpload");

            AppendAssemblyByName("Briderix.PowerWEB.LiveControls.Trial");
            AppendAssemblyByName("Briderix.PowerWEB.TextBox.Trial");
            AppendAssemblyByName("Briderix.PowerWEB.Zoom.Trial");
            AppendAssemblyByName("Briderix.PowerWEB.FileUpload.Trial");
        }
        /// <summary>
        /// Creates the list on first use, so it exists even when every load fails.
        /// </summary>
        private static void AppendAssemblyByName(string assemblyName)
        {
            if (_assemblyList == null)
            {
                _assemblyList = new ArrayList();
            }
            // A name that cannot be loaded is skipped without error, so only the assemblies
            // actually deployed with the application end up in the list.
            try
            {
                _assemblyList.Add(Assembly.Load(assemblyName));
            }
            catch { }
        }
        /// <summary>
        /// Initializes the callback page manager.
        /// </summary>
        /// <param name="context">Http Context.</param>
        public void Init(HttpApplication context)
        {
            // BeginRequest serves resources and claims the ordering gate; EndRequest releases the
            // gate, so both handlers are needed for ordered callbacks to move on.
            context.BeginRequest += new EventHandler(this.context_BeginRequest);
            context.EndRequest += new EventHandler(this.context_EndRequest);
        }
        /// <summary>
        /// Clears the CallbackManager.
        /// </summary>
        public void Dispose()
        { }
        /// <summary>
        /// Includes the exit code for a client manager which results in an exception. The child request is ended.
        /// </summary>
        public static void FinalizeException()
        {
            // Same as FinalizeException(true): the script is written and the request ends at once.
            FinalizeException(true);
        }
        /// <summary>
        /// Includes the exit code for a client manager which results in an exception. The child request is ended if the flag is set to true.
        /// </summary>
        /// <param name="endResponse">Flag which indicates whether to end the current response (end the child request or not).</param>
        public static void FinalizeException(bool endResponse)
        {
            // Outside a request there is no response to write to, so nothing happens.
            HttpContext context = HttpContext.Current;
            if (context == null)
            {
                return;
            }
            // Each function is called only if the page defines it, so the script does not fail on
            // pages that lack the upload scripts.
            context.Response.Write("if (typeof(pwReportFileFailed) == 'function') pwReportFileFailed();" +
                "if (typeof(pwStopAllTimers) == 'function') pwStopAllTimers();");

            // CompleteRequest skips the rest of the pipeline and Response.End stops the current
            // handler, so no further output follows the script.
            if (endResponse)
            {
                context.ApplicationInstance.CompleteRequest();
                context.Response.End();
            }
        }
        /// <summary>
        /// Redirects to the specified URL.
        /// </summary>
        /// <param name="url">The URL to redirect to.</param>
        public static void Redirect(string url)
        {
            // Any output already buffered is cleared first, so only the redirect reaches the
            // client.
            HttpContext context = HttpContext.Current;
            if (context == null)
            {
                return;
            }
            context.Response.Clear();
            // A request whose callback flag is not "true" gets an ordinary HTTP redirect; a
            // callback instead gets a one-line script that sets document.location, the same way
            // FinalizeException answers a callback with script.
            if (context.Request != null && context.Request[PostBackHelpers.CallbackKey] != "true")
            {
                context.Response.Redirect(url);
                return;
            }
            // The URL is put into the script exactly as given, inside single quotes.
            context.Response.Write("document.location='" + url + "';");
            context.ApplicationInstance.CompleteRequest();
            context.Response.End();
        }
        /// <summary>
        /// Executes client script.
        /// </summary>
        /// <param name="script">Script to execute.</param>
        public static void ExecuteClientScript(string script)
        {
            // After trimming, a script made only of white space counts as empty and writes
            // nothing.
            script = script.Trim();
            HttpContext context = HttpContext.Current;
            if (script == "" || context == null)
            {
                return;
            }
            context.Response.Write(script);
        }

        /// <summary>
        /// Frees the gate for the next callback number, but only in Ordered mode and only when
        /// BeginRequest got a gate. MarkCallbackCompleted ignores any number that was not the last
        /// one started, so a callback that stopped waiting without a turn does not open the gate.
        /// </summary>
        private void context_EndRequest(object sender, EventArgs e)
        {
            // Both conditions hold only after BeginRequest has parsed a callback number in Ordered
            // mode.
            if (this._viewStateCacheType == ViewStateCacheType.Ordered && this._threadManager != null)
            {
                this._threadManager.MarkCallbackCompleted(this._callbackNumber);
            }
        }
        /// <summary>
        /// Runs for each request before the page. Resource requests are answered and ended here;
        /// every other .aspx request gets the view state filter and, if the cache is on, its cached
        /// view state and its place in callback order.
        /// </summary>
        private void context_BeginRequest(object sender, EventArgs e)
        {
            this.application = (HttpApplication)sender;
            // Requests for anything other than .aspx pages are left alone.
            if (this.application.Request.FilePath.ToLower().IndexOf(".aspx") == -1)
            {
                return;
            }
            ///-------------------------------------------------------------------------------------------
            /// Check whether the requested resource is an image in a library.
            /// If so write the image or script to the response stream and finish processing
            ///-------------------------------------------------------------------------------------------
            if (this.application.Request.FilePath.ToLower().IndexOf("briderix.powerweb.fileupload") > -1 && this.application.Request.FilePath.ToLower().IndexOf(".getresource.aspx") > -1)
            {
                // Response.End stops the request here, so the page handler never runs for a
                // resource request.
                this.ProvideResources();
                this.application.Response.End();
                return;
            }
            // The filter is installed before the configuration checks, so it wraps every .aspx
            // response even when view state caching is turned off.
            this.application.Response.Filter = new ViewStateFilterStream(this.application.Response.Filter, this.application);

            /// Check QueryString for page key
            /// Try to retrieve corresponding view state for this page using key        
            string viewStateCacheEnabled = ConfigurationSettings.AppSettings[PostBackHelpers.ViewStateCacheEnabledKey];
            // "false" in any letter case turns the cache off, and the view state lookup below is
            // skipped.
            if (viewStateCacheEnabled != null && String.Compare(viewStateCacheEnabled, "false", true) == 0)
            {
                return;
            }
            // "Disabled" in any letter case also stops here; a missing or empty setting keeps the
            // Enabled default.
            string viewStateCacheType = ConfigurationSettings.AppSettings[PostBackHelpers.ViewStateCacheTypeKey];
            if (viewStateCacheType != null && String.Compare(viewStateCacheType, "Disabled", true) == 0)
            {
                return;
            }
            // Any other non-empty value must name a member of ViewStateCacheType.
            if (viewStateCacheType != null && viewStateCacheType != "")
            {
                try
                {
                    // A value that does not parse is reported as an ArgumentException with a
                    // localized message, and the request fails.
                    this._viewStateCacheType = (ViewStateCacheType)Enum.Parse(typeof(ViewStateCacheType), viewStateCacheType, true);
                }
                catch
                {
                    throw (new ArgumentException("'" + viewStateCacheType + "' " + ResourceHelper.GetLocalizedString("InvalidViewStateCacheType")));
                }
            }
            // The timeout is read for every request that reaches this point, whether or not
            // callbacks are ordered.
            string viewStateCacheTimeOut = ConfigurationSettings.AppSettings[PostBackHelpers.ViewStateCacheTimeoutKey];
            if (viewStateCacheTimeOut != null && viewStateCacheTimeOut != "")
            {
                // int.Parse throws on a value that is not a whole number, so such a setting fails
                // the request.
                this._timeout = int.Parse(viewStateCacheTimeOut);
            }
            // Reading the request can throw, for example when request validation rejects a form
            // value; the key is then treated as missing.
            string pageKey = null;
            try
            {
                pageKey = application.Request[PostBackHelpers.PageKey];
            }
            catch { }
            // Without a page key the request is an ordinary page request and nothing more is done.
            if (pageKey != null)
            {
                // The cached value is placed in the form as __VIEWSTATE, so the page loads it as
                // if the client had posted it back.
                Object cachedViewState = application.Context.Cache[pageKey];
                string viewState;
                if (cachedViewState != null)
                {
                    viewState = (string)cachedViewState;
                    this.SetContextValue(application.Context, "__VIEWSTATE", viewState);
                }
                else
                {
                    // When the cached entry has expired, an error message is put in the form under
                    // the module exception key instead of view state.
                    this.SetContextValue(application.Context, PostBackHelpers.ModuleExceptionKey, ResourceHelper.GetLocalizedString("ViewStateCacheTimeoutException"));
                }
                // Every callback carrying the same page key shares one gate.
                this._threadKey = application.Request[PostBackHelpers.PageKey] + "_threadmanagerkey";

                string callbackNumber = application.Request[PostBackHelpers.CallbackNumberKey];
                // Waiting happens only in Ordered mode and only when the request carries a
                // callback number.
                if (callbackNumber != null && callbackNumber != "" && this._viewStateCacheType == ViewStateCacheType.Ordered)
                {
                    this._callbackNumber = int.Parse(callbackNumber);

                    // The gate is looked up or created under a lock, so simultaneous first
                    // callbacks of one page get the same gate.
                    this._threadManager = CallbackGate.GetOrCreate(this._threadKey);

                    // With the default 20 the callback waits at most 20 minutes, measured from
                    // now.
                    DateTime waitUntil = DateTime.Now.AddMinutes(this._timeout);
                    bool canProcessCallback = false;
                    // Polls until it is this callback's turn. A new gate expects number 0;
                    // callback 2 therefore waits until 0 and then 1 have each started and
                    // finished, while a stale or repeated number never matches and waits until the
                    // timeout.
                    while (!canProcessCallback)
                    {
                        // The gate must be free and expect exactly this number; marking it started
                        // takes the gate, and other waiters keep polling until EndRequest frees
                        // it.
                        if (this._threadManager.CanProcessCallback && this._threadManager.NextCallbackNumber == this._callbackNumber)
                        {
                            this._threadManager.MarkCallbackStarted(this._callbackNumber);
                            canProcessCallback = true;
                        }
                        else if (DateTime.Now > waitUntil || !this.application.Response.IsClientConnected)
                        {
                            break;
                        }
                        else
                        {
                            // A pause of 10 ms between checks keeps the loop from spinning the
                            // processor.
                            Thread.Sleep(10);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Request.Form is read-only during a request. Through reflection this clears the
        /// collection's non-public IsReadOnly flag, stores the value and sets the flag again so the
        /// collection is locked as before.
        /// </summary>
        private void SetContextValue(HttpContext context, string key, string value)
        {
            PropertyInfo propertyInfo = context.Request.Form.GetType().GetProperty("IsReadOnly", BindingFlags.NonPublic | BindingFlags.Instance);
            propertyInfo.SetValue(context.Request.Form, false, null);
            context.Request.Form[key] = value;
            propertyInfo.SetValue(context.Request.Form, true, null);
        }
        /// <summary>
        /// Sends the resource named by the Res query value, picked by its file extension, with
        /// caching headers set before the body. Most types are read from the assemblies' embedded
        /// resources; the upload frame page pwiframe.html is produced by UploadPageWriter.
        /// </summary>
        private void ProvideResources()
        {
            // The extension table is built once and kept in LicenseRegistry.ResourceTypes, where
            // later requests reuse it.
            if (LicenseRegistry.ResourceTypes == null)
            {
                // The numbers only group extensions into cases of the switch below; gif to bmp are
                // images, html, htm and txt are pages, js and vbs are scripts.
                Hashtable resourceTypes = new Hashtable(24, 0.5f);
                resourceTypes.Add("gif", 0);
                resourceTypes.Add("jpg", 1);
                resourceTypes.Add("jpeg", 2);
                resourceTypes.Add("bmp", 3);
                resourceTypes.Add("html", 4);
                resourceTypes.Add("htm", 5);
                resourceTypes.Add("txt", 6);
                resourceTypes.Add("css", 7);
                resourceTypes.Add("swf", 8);
                resourceTypes.Add("js", 9);
                resourceTypes.Add("vbs", 10);

                LicenseRegistry.ResourceTypes = resourceTypes;
            }

            HttpContext hc = this.application.Context;
            string resourceName;
            resourceName = application.Request.QueryString["Res"];
            // The text after the last dot, in lower case: "Logo.GIF" gives "gif". A name with no
            // dot gives the whole name, which matches no type and is reported as unknown.
            string type = resourceName.Substring(resourceName.LastIndexOf('.') + 1).ToLower();
            try
            {
                hc.Response.Clear();
                hc.Response.Buffer = true;
                // Without NoCache the response may be cached publicly for one day, with one cached
                // copy for each Res, rnd and uploadid value.
                if (application.Request.QueryString["NoCache"] == null)
                {
                    hc.Response.Cache.SetExpires(DateTime.Now.AddDays(1));
                    hc.Response.Cache.SetCacheability(HttpCacheability.Public);
                    hc.Response.Cache.SetValidUntilExpires(false);
                    hc.Response.Cache.VaryByParams["Res"] = true;
                    hc.Response.Cache.VaryByParams["rnd"] = true;
                    hc.Response.Cache.VaryByParams["uploadid"] = true;
                }
                else
                {
                    // With NoCache the response is marked as already expired and must not be
                    // cached.
                    hc.Response.Cache.SetExpires(DateTime.Now.AddDays(-1));
                    hc.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                }
                // An extension missing from the table gives -1 and reaches the default case.
                object typeIndex = LicenseRegistry.ResourceTypes[type];
                switch (typeIndex == null ? -1 : (int)typeIndex)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                        // The image MIME type is image/jpeg, so jpg is renamed to make it; gif and
                        // bmp give image/gif and image/bmp.
                        if (type == "jpg")
                        {
                            type = "jpeg";
                        }
                        hc.Response.ContentType = "image/" + type;
                        if (hc.Request["widget"] != null)
                        {
                            this.WriteStream(hc, this.GetResourceStream(resourceName));
                            break;
                        }
                        this.WriteStream(hc, this.GetResourceStream(resourceName));
                        break;
                    case 4:
                    case 5:
                    case 6:
                        hc.Response.ContentType = "text/html";
                        // The upload frame page is generated for this request and not read from an
                        // embedded resource.
                        if (resourceName == "pwiframe.html")
                        {
                            UploadPageWriter.RenderUploadPage(hc);
                            break;
                        }
                        this.WriteStream(hc, this.GetResourceStream(resourceName));
                        break;
                    case 7:
                        hc.Response.ContentType = "text/css";
                        this.WriteStream(hc, this.GetResourceStream(resourceName));
                        break;
                    case 8:
                        hc.Response.ContentType = "application/x-shockwave-flash";
                        this.WriteStream(hc, this.GetResourceStream(resourceName));
                        break;
                    case 9:
                    case 10:
                        if (type == "js")
                        {
                            hc.Response.ContentType = "text/javascript";
                        }
                        else
                        {
                            hc.Response.ContentType = "text/vbscript";
                        }

                        // Each prefix maps a numbered script name to its one embedded file:
                        // "upload_17.js" is served from "upload.js". Any text after the prefix is
                        // dropped. The Res value with the full name still selects the cached copy.
                        if (resourceName.StartsWith("pw_scripts_"))
                        {
                            resourceName = "pw_scripts.js";
                        }
                        if (resourceName.StartsWith("pw_livecontrols_"))
                        {
                            resourceName = "pw_livecontrols.js";
                        }
                        if (resourceName.StartsWith("pwt_scripts_"))
                        {
                            resourceName = "pwt_scripts.js";
                        }
                        if (resourceName.StartsWith("pwtb_scripts_"))
                        {
                            resourceName = "pwtb_scripts.js";
                        }
                        if (resourceName.StartsWith("ie_scripts_"))
                        {
                            resourceName = "ie_scripts.js";
                        }
                        if (resourceName.StartsWith("ie_tables_"))
                        {
                            resourceName = "ie_tables.js";
                        }
                        if (resourceName.StartsWith("mozilla_scripts_"))
                        {
                            resourceName = "mozilla_scripts.js";
                        }
                        if (resourceName.StartsWith("mozilla_tables_"))
                        {
                            resourceName = "mozilla_tables.js";
                        }
                        if (resourceName.StartsWith("upload_"))
                        {
                            resourceName = "upload.js";
                        }
                        if (resourceName.StartsWith("pwz_reinit_"))
                        {
                            resourceName = "pwz_reinit.js";
                        }
                        if (resourceName.StartsWith("pwz_scripts_"))
                        {
                            resourceName = "pwz_scripts.js";
                        }
                        if (resourceName.StartsWith("pwz_zoom_"))
                        {
                            resourceName = "pwz_zoom.js";
                        }
                        if (resourceName.StartsWith("pwz_move_"))
                        {
                            resourceName = "pwz_move.js";
                        }
                        if (resourceName.StartsWith("pwz_nav_"))
                        {
                            resourceName = "pwz_nav.js";
                        }
                        if (resourceName.StartsWith("pw_fileupload_"))
                        {
                            resourceName = "pw_fileupload.js";
                        }
                        // A resource found in no loaded assembly gives a null stream, and
                        // WriteStream then writes nothing, leaving an empty body with the content
                        // type already set.
                        this.WriteStream(hc, this.GetResourceStream(resourceName));
                        break;
                    default:
                        throw (new Exception("Unknown resource type"));
                }
            }
            catch (Exception ex)
            {
                // CR LF pairs become the literal text \r\n; this copy of the message is used only
                // for VBScript.
                string errorMessage = ex.Message.Replace("\r\n", "\\r\\n");
                hc.Response.Clear();
                hc.Response.Cache.SetExpires(DateTime.Now.AddDays(-1));
                hc.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                // Only script requests get a body that shows the error in the browser; for any
                // other type the client receives an empty, uncacheable response.
                switch (type)
                {
                    case "js":
                        hc.Response.ContentType = "text/javascript";
                        hc.Response.Write("alert(\"Could not load resource '" + EncodeJavaScriptString(resourceName) + "': " + EncodeJavaScriptString(ex.Message) + "\");");
                        break;
                    case "vbs":
                        hc.Response.ContentType = "text/vbscript";
                        hc.Response.Write("MsgBox \"Could not load resource '" + EncodeVBScriptString(resourceName) + "': " + EncodeVBScriptString(errorMessage) + "\"");
                        break;
                }
            }
        }
        private static string EncodeJavaScriptString(string value)
        {
            if (value == null)
            {
                return "";
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\'': sb.Append("\\'"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\t': sb.Append("\\t"); break;
                    // These characters are escaped as well, so the message cannot end the script
                    // element or form an HTML entity.
                    case '<':
                    case '>':
                    case '&':
                    case '\u2028':
                    case '\u2029':
                        sb.AppendFormat("\\u{0:x4}", (int)c); break;
                    default:
                        if (c < ' ')
                        {
                            sb.AppendFormat("\\u{0:x4}", (int)c);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Escapes text for a double-quoted VBScript string: a double quote is doubled, so a"b
        /// becomes a""b, and control characters and the two Unicode line separators become spaces.
        /// A null value gives "".
        /// </summary>
        private static string EncodeVBScriptString(string value)
        {
            if (value == null)
            {
                return "";
            }
            System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == '"')
                {
                    sb.Append("\"\"");
                }
                else if (c < ' ' || c == '\u2028' || c == '\u2029')
                {
                    sb.Append(' ');
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Searches the assemblies in list order and returns the first stream found, or null if
        /// none has the resource. The TextBox assembly keeps its files under Common.Scripts for .js
        /// names and Common.Images for all others, so the name is prefixed for it alone.
        /// </summary>
        private System.IO.Stream GetResourceStream(string resourceName)
        {
            Stream stream = null;
            string originalResourceName;
            foreach (Assembly assembly in PWAssemblyList)
            {
                originalResourceName = resourceName;
                // Tested against the full name, so trial TextBox builds get the same prefix.
                if (assembly.FullName.IndexOf(".TextBox") > 0)
                {
                    if (resourceName.ToLower().EndsWith(".js"))
                    {
                        originalResourceName = "Common.Scripts." + resourceName;
                    }
                    else
                    {
                        originalResourceName = "Common.Images." + resourceName;
                    }
                }

                // The prefixed name is kept in a separate variable, so each assembly starts from
                // the name as requested.
                stream = this.GetResourceStreamFromAssembly(assembly, originalResourceName);
                if (stream != null)
                {
                    break;
                }
            }
            return stream;
        }
        /// <summary>
        /// Embedded resources are named after the base assembly name. "Briderix.PowerWEB.Zoom.Free,
        /// Version=..." becomes "Briderix.PowerWEB.Zoom", and "pwz_zoom.js" is looked up as
        /// "Briderix.PowerWEB.Zoom.pwz_zoom.js"; a ".Trial" part is removed the same way.
        /// </summary>
        private Stream GetResourceStreamFromAssembly(Assembly assembly, string resourceName)
        {
            string name = assembly.FullName;
            string assemblyName = name.Split(',')[0].Trim();
            assemblyName = assemblyName.Replace(".Trial", "");
            // ".Free" is removed only when it ends the name, after ".Trial" has already been
            // removed.
            if (assemblyName.EndsWith(".Free"))
            {
                assemblyName = assemblyName.Replace(".Free", "");
            }
            resourceName = assemblyName + "." + resourceName;
            Stream stream = assembly.GetManifestResourceStream(resourceName);
            return stream;
        }
        /// <summary>
        /// Copies a resource stream to the response in 1 KB pieces until a read returns nothing. A
        /// null or empty stream writes nothing.
        /// </summary>
        private void WriteStream(HttpContext context, System.IO.Stream stream)
        {
            if (stream == null || stream.Length == 0)
            {
                return;
            }
            int bufferLength = 1024; // 1KB
            byte[] buffer = new byte[bufferLength];

            BinaryReader binReader = new BinaryReader(stream);
            // Seeking to the start sends the whole resource even if the stream was read before;
            // streams that cannot seek are sent from where they are.
            if (stream.CanSeek)
            {
                stream.Seek(0, System.IO.SeekOrigin.Begin);
            }
            while (true)
            {
                int availableBytes = binReader.Read(buffer, 0, bufferLength);
                if (availableBytes <= 0) break;
                context.Response.OutputStream.Write(buffer, 0, availableBytes);
            }
        }
        /// <summary>
        /// Reads a stream into an array sized to exactly the bytes read. The buffer doubles
        /// whenever the next 1 KB would not fit, and reading stops as soon as one read returns
        /// fewer than 1024 bytes. For 2500 bytes the buffer grows from 1024 to 2048 and then 4096,
        /// the reads give 1024, 1024 and 452, and 2500 bytes are returned.
        /// </summary>
        private byte[] ReadBytesFromStream(Stream stream)
        {
            const int chunkSize = 1024;
            byte[] buffer = new byte[chunkSize];
            int totalLength = 0;
            int bytesRead;
            do
            {
                // Makes room for one whole chunk after the bytes already read before each read.
                if (buffer.Length < totalLength + chunkSize)
                {
                    byte[] newBuffer = new byte[buffer.Length * 2];
                    Array.Copy(buffer, newBuffer, buffer.Length);
                    buffer = newBuffer;
                }
                bytesRead = stream.Read(buffer, totalLength, chunkSize);
                totalLength += bytesRead;
            } while (bytesRead == chunkSize);
            byte[] bytes = new byte[totalLength];
            System.Buffer.BlockCopy(buffer, 0, bytes, 0, totalLength);
            return bytes;
        }
    }
}

namespace FileUploadHelpers
{
    /// <summary>
    /// Tracks one page's callback order: the last number that started, and whether a started
    /// callback is still running. It starts at -1 and free, so callback 0 goes first.
    /// </summary>
    internal class CallbackGate
    {
        /// <summary>
        /// False from the time a callback starts until that same callback completes.
        /// </summary>
        private bool _canProcessCallback = true;
        private int _lastProcessedCallbackNumber = -1;

        internal CallbackGate() { }
        /// <summary>
        /// The only number that may start next, one above the last number started.
        /// </summary>
        internal int NextCallbackNumber
        {
            get
            {
                return this._lastProcessedCallbackNumber + 1;
            }
        }
        internal bool CanProcessCallback
        {
            get
            {
                return this._canProcessCallback;
            }
        }
        /// <summary>
        /// Only the expected number takes the gate; any other number is ignored and the state stays
        /// as it was.
        /// </summary>
        internal void MarkCallbackStarted(int i)
        {
            if (i == this.NextCallbackNumber)
            {
                this._lastProcessedCallbackNumber = i;
                this._canProcessCallback = false;
            }
        }
        /// <summary>
        /// Frees the gate only for the number that last started, so ending a callback that never
        /// started changes nothing.
        /// </summary>
        internal void MarkCallbackCompleted(int i)
        {
            if (i == this._lastProcessedCallbackNumber)
            {
                this._canProcessCallback = true;
            }
        }
        /// <summary>
        /// Returns the gate cached under the given key, creating it if it is absent. The gate
        /// expires only after going unused for the configured number of minutes, 20 by default, and
        /// the cache may not remove it to free memory.
        /// </summary>
        internal static CallbackGate GetOrCreate(string i)
        {
            int cacheTimeout = 20;
            string strTimeout = System.Configuration.ConfigurationSettings.AppSettings[PostBackHelpers.ViewStateCacheTimeoutKey];
            if (strTimeout != null && strTimeout != "")
            {
                cacheTimeout = int.Parse(strTimeout);
            }
            // One request at a time looks the gate up, so two first callbacks share one.
            lock (typeof(CallbackGate))
            {
                // Both the check and the insert happen inside the lock, so a second request cannot
                // add another gate between them.
                Object obj = HttpContext.Current.Cache[i];
                if (obj == null)
                {
                    obj = new CallbackGate();
                    HttpContext.Current.Cache.Insert(i, obj, null, DateTime.MaxValue, TimeSpan.FromMinutes(cacheTimeout), System.Web.Caching.CacheItemPriority.NotRemovable, null);
                }
                return (CallbackGate)obj;
            }
        }
    }
}
