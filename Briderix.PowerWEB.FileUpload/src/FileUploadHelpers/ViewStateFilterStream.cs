/*
 * Acts as a response filter that keeps a copy of the page's view state in the server cache under a
 * page key. Write only appends to a pending buffer. Flush hands the whole buffer to ProcessOutput,
 * which either passes the bytes through unchanged or decodes them, caches the view state and
 * adjusts the text, then writes the result to the wrapped sink and starts a fresh buffer. Settings
 * are read from appSettings on every flush. The response's charset and content type decide whether
 * the text can be decoded at all.
 */
using System;
using System.IO;
using System.Text;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Xml;

using System.Web;
using System.Web.Caching;

using Briderix.PowerWEB.FileUpload;

namespace FileUploadHelpers {
	class ViewStateFilterStream : MemoryStream {

		/// <summary>
		/// The wrapped stream that receives the final output; Seek, SetLength, Read and Close are
		/// forwarded to it.
		/// </summary>
		private Stream outputStream;
		/// <summary>
		/// Collects every write until Flush, so all output written between two flushes is processed
		/// as one piece.
		/// </summary>
		private MemoryStream pendingBuffer;
		private long position;
        /// <summary>
        /// Supplies the current response and request: charset, content type, the pwCallback flag,
        /// the page key, Context.Items and the cache.
        /// </summary>
        private HttpApplication application = null;

        public ViewStateFilterStream(Stream sink, HttpApplication context)
        {
            outputStream = sink;
			pendingBuffer = new MemoryStream();
            application = context;
		}

		// Properties

		public override bool CanRead {
			get { return true; }
		}

		public override bool CanSeek {
			get { return true; }
		}

		public override bool CanWrite {
			get { return true; }
		}
		
		public override long Length {
			get { return 0; }
		}

		public override long Position {
			get { return position; }
			set { position = value;  }
		}		

		public override long Seek(long offset, System.IO.SeekOrigin direction) {
			return outputStream.Seek(offset, direction);
		}

		public override void SetLength(long length) {
    		outputStream.SetLength(length);
		}
 
		public override void Close() {
			// Closing also closes the wrapped sink and the pending buffer.
			base.Close();
			if (outputStream != null) outputStream.Close();
			if (pendingBuffer != null) pendingBuffer.Close();
		}

		public override void Flush() {
			byte[] data = new byte[pendingBuffer.Length];
			// Writes leave Position at the end, so it is reset to read the pending bytes from the
			// start.
			pendingBuffer.Position = 0; 
			pendingBuffer.Read(data, 0, data.Length);

			// Mono's response stream refuses a write of no bytes.
			if (data.Length > 0)
				ProcessOutput(data, 0, data.Length);

			outputStream.Flush();
			// Starts a fresh buffer so the bytes just sent are not processed again on the next
			// flush.
			pendingBuffer = new MemoryStream();
		}

        private void ProcessOutput(byte[] buffer, int offset, int length)
        {
            // All three settings are optional; a missing cache type counts as Enabled.
            string enabled = ConfigurationSettings.AppSettings[PostBackHelpers.ViewStateCacheEnabledKey];
            string timeOut = ConfigurationSettings.AppSettings[PostBackHelpers.ViewStateCacheTimeoutKey];
            ViewStateCacheType cacheType = ViewStateCacheType.Enabled;
            string typeSetting =ConfigurationSettings.AppSettings[PostBackHelpers.ViewStateCacheTypeKey];
            if( typeSetting != null && typeSetting != "" )
            {
                // The name is parsed case-insensitively; an unknown name makes Enum.Parse throw
                // out of Flush.
                cacheType = (ViewStateCacheType)Enum.Parse(typeof(ViewStateCacheType), typeSetting, true );
            }
            bool passThrough = false;
            // Because && binds tighter than ||, this reads as: the enabled setting equals "false"
            // (any case), or the cache type is Disabled.
            if (enabled != null && String.Compare(enabled, "false", true) == 0 || cacheType == ViewStateCacheType.Disabled)
            {
                passThrough = true;
            }
            Encoding encoding = null;
            try
            {
                // An unknown charset name makes GetEncoding throw; the bytes are then passed
                // through rather than decoded with a guessed encoding.
                encoding = System.Text.Encoding.GetEncoding(application.Response.Charset);
            }
            catch
            {
                passThrough = true;
            }
            // Only text/ content types are rewritten; binary or untyped responses go straight to
            // the sink.
            if (application.Response.ContentType == null || !application.Response.ContentType.StartsWith("text/"))
            {
                passThrough = true;
            }
            if (passThrough)
            {
                outputStream.Write(buffer, offset, length);
                return;
            }
            // Default sliding expiry for cache entries. The value is parsed as minutes, so a
            // setting of 5 keeps an unused entry for 5 minutes.
            if (timeOut == null)
            {
                timeOut = "20";
            }
            byte[] resultBuffer = new byte[length];
            // Copies the chunk so resultBuffer still holds the original bytes if no branch below
            // replaces it.
            Buffer.BlockCopy(buffer, offset, resultBuffer, 0, length);
            string content = encoding.GetString(resultBuffer);
            // On a pwCallback request the reply is treated as script text, and the view state is
            // found inside a pwUpdateViewState call.
            if (application.Context.Request["pwCallback"] != null)
            {
                string searchString = "pwUpdateViewState";
                // Takes the text from pwUpdateViewState up to the next semicolon and keeps what
                // lies between its first two single quotes. For example, pwUpdateViewState('abc');
                // yields abc.
                int pos = content.IndexOf(searchString);
                if (pos > -1)
                {
                    int semicolon = content.IndexOf(";", pos);
                    if (semicolon > -1)
                    {
                        String temp = content.Substring(pos, semicolon - pos + 1);

                        int start = temp.IndexOf("'");
                        if (start > -1)
                        {
                            int end = temp.IndexOf("'", start + 1);
                            if (end > -1)
                            {
                                string stateString = temp.Substring(start + 1, end - start - 1);
                                string pageKey = application.Request[PostBackHelpers.PageKey];
                                // Without a page key in the request there is nowhere to cache the
                                // value, so the call is left in the reply unchanged.
                                if (pageKey != null)
                                {
                                    // Removes the whole call, so the view state text is not sent
                                    // back in the reply.
                                    content = content.Replace(temp, "");

                                    string traceResult = "<div id=\"__asptrace\">";
                                    // When ASP.NET tracing has appended its trace block, the block
                                    // is cut off the reply. It is re-sent from the tracecontent
                                    // span onward as an encoded argument to pwReplaceDotnetTrace.
                                    pos = content.IndexOf(traceResult);
                                    if (pos > -1)
                                    {
                                        string trace = content.Substring(pos);
                                        content = content.Substring(0, pos);

                                        string traceTable = "<span class=\"tracecontent\">";
                                        pos = trace.IndexOf(traceTable);
                                        trace = trace.Substring(pos);
                                        trace = PostBackHelpers.EncodeScriptTextDefault(trace);
                                        // Double quotes are turned into single quotes so the trace
                                        // fits inside the double-quoted argument.
                                        trace = trace.Replace("\"", "'");
                                        content = content + "pwReplaceDotnetTrace(\"" + trace + "\");";
                                    }

                                    // An empty reply becomes a single space, so the bytes written
                                    // are never empty.
                                    if (content == "" || content == null)
                                        content = " ";

                                    resultBuffer = encoding.GetBytes(content);
                                    // Stored with no absolute expiry, the configured sliding
                                    // timeout and NotRemovable priority, so the entry is dropped
                                    // only after going unused for that long. Insert replaces any
                                    // older entry under the same key.
                                    // Mono's cache fails to replace a NotRemovable entry, so the old one goes first.
                                    application.Context.Cache.Remove(pageKey);
                                    application.Context.Cache.Insert(pageKey, stateString, null, System.DateTime.MaxValue,
                                        TimeSpan.FromMinutes(double.Parse(timeOut)), CacheItemPriority.NotRemovable, null);
                                }
                            }
                        }
                    }
                }

                // A redirect page inside a callback is replaced by one script line that navigates
                // to the target, and the status is set to 200. The offset 25 is the length of
                // "Object moved to <a href='", so "Object moved to <a href='/x.aspx'>here</a>"
                // yields /x.aspx.
                string startTag = "<title>Object moved</title>";
                if (content.IndexOf(startTag) > -1)
                {
                    int startPos = content.IndexOf("Object moved to <a href='");
                    if (startPos > -1)
                    {
                        int endPos = content.IndexOf("'>here</a>", startPos + 1);
                        if (endPos > -1)
                        {
                            string url = content.Substring(startPos + 25, endPos - startPos - 25);
                            string temp = "document.location.href ='" + url + "';";
                            resultBuffer = encoding.GetBytes(temp);
                            application.Response.StatusCode = 200;
                        }
                    }
                }
            }
            else
            {
                // For an ordinary page, each self-closing input tag that mentions __VIEWSTATE is
                // parsed as XML to read its value attribute. The scan stops at the first non-empty
                // value.
                Regex regExp = new Regex("<input[^>]*/>");
                MatchCollection matches = regExp.Matches(content);
                string viewState = "";
                foreach (Match match in matches)
                {
                    string temp = match.Value;
                    if (temp.IndexOf("__VIEWSTATE") > -1)
                    {
                        XmlDocument doc = new XmlDocument();
                        // With no resolver, parsing the tag fetches no external resources.
                        doc.XmlResolver = null;
                        doc.LoadXml(temp);
                        foreach (XmlAttribute attr in doc.FirstChild.Attributes)
                        {
                            if (attr.Name.ToLower() == "value")
                            {
                                viewState = attr.Value;
                                break;
                            }
                        }
                        if (viewState != "")
                        {
                            break;
                        }
                    }
                }
                //for 2.0
                regExp = new Regex("\\|hiddenField\\|__VIEWSTATE\\|[^\\|]*\\|");
                // A partial-page reply uses a pipe-delimited format. For example,
                // |hiddenField|__VIEWSTATE|abc| splits into "", hiddenField, __VIEWSTATE, abc, "",
                // so index 3 is the value. It overrides any value found in an input tag.
                if (regExp.IsMatch(content))
                {
                    string temp = regExp.Match(content).Value;
                    string[] values = temp.Split('|');
                    viewState = values[3];
                }
                // Here the page key comes from Context.Items rather than from the request. Only
                // when the key is set is the view state cached and the page's
                // pwUsingServerViewState script variable switched to true; an empty one (a later
                // flush holds none) replaces no view state cached before it.
                object externalKey = application.Context.Items[PostBackHelpers.PageKey];
                if (externalKey != null && (viewState != "" || application.Context.Cache[(string)externalKey] == null))
                {
                    application.Context.Cache.Remove((string)externalKey);
                    application.Context.Cache.Insert((string)externalKey, viewState, null, DateTime.MaxValue,
                        TimeSpan.FromMinutes(double.Parse(timeOut)), CacheItemPriority.NotRemovable, null);
                    content = content.Replace("var pwUsingServerViewState = false;", "var pwUsingServerViewState = true;");
                    resultBuffer = encoding.GetBytes(content);
                }
            }
            // Every path that is not passed through ends here; resultBuffer holds the original
            // bytes unless a branch above replaced it.
            outputStream.Write(resultBuffer, 0, resultBuffer.Length);
        }

		public override int Read(byte[] buffer, int offset, int count) {
			// Reads come from the sink, not from the buffered writes.
			return outputStream.Read(buffer, offset, count);
		}


		public override void Write(byte[] buffer, int offset, int count) {
			// Nothing reaches the sink until Flush.
			pendingBuffer.Write(buffer, offset, count);
		}
	}
}
