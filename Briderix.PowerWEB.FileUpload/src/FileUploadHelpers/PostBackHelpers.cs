/*
 * Static helpers that let controls redraw parts of an ASP.NET page from script. A control's HTML
 * is obtained by rendering the whole page once per request, caching that markup in
 * HttpContext.Items and cutting out the element with the control's ClientID. That markup is then
 * patched: postback calls are stripped, the display style is set and OnClientClick is merged in.
 * The Build*Script methods wrap it in JavaScript that sets innerHTML or outerHTML of the element
 * found through pwObj. The Key properties supply fixed names for HttpContext.Items, ViewState,
 * form fields and configuration, and reflection helpers reach non-public members of pages and
 * controls. The remaining helpers scale points, read files, build CSS from a Style, parse
 * '@'-separated event data and split on a case-insensitive multi-character separator using
 * per-thread state.
 */
using System;
using FileUploadHelpers;
using Briderix.PowerWEB.FileUpload;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Windows.Forms.Design;
using System.IO;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Design;
using System.Collections;
using System.Reflection;
using System.Configuration;
using System.Web.SessionState;

namespace FileUploadHelpers
{
	/// <summary>
	/// All members are static; apart from the debug flag and the two per-thread split fields, they
	/// share data only through the HttpContext or ViewState they are handed.
	/// </summary>
	internal class PostBackHelpers
	{


		internal static bool debugEnabled = false;
		// Each thread splits with its own source and separator.
		[ThreadStatic] private static string splitSource;
		[ThreadStatic] private static string splitSeparator;

		/// <summary>
		/// Strips a control's postback calls from its rendered HTML: optionsTarget is matched in
		/// the HTML-encoded WebForm_DoPostBackWithOptions form, and eventTarget in __doPostBack,
		/// both bare and wrapped in setTimeout.
		/// </summary>
		internal static string RemovePostBackScripts(string html,string optionsTarget,string eventTarget)
		{
			System.Text.RegularExpressions.Regex regex;
			System.Collections.ArrayList items = new System.Collections.ArrayList();
			// Attribute text is HTML-encoded, so quotes appear as &quot;. The three (true|false)
			// groups accept any mix of boolean options, and each target goes through
			// EscapeRegexChars so that '.' or '$' in an id match literally.
			string item = "WebForm_DoPostBackWithOptions\\(new WebForm_PostBackOptions\\(&quot;" + PostBackHelpers.EscapeRegexChars(optionsTarget) + "&quot;, &quot;&quot;, (true|false), &quot;&quot;, &quot;&quot;, (true|false), (true|false)\\)\\)";
			items.Add(item);
			items.Add("setTimeout\\('"+ item +"', 0\\)");
			items.Add("setTimeout\\('__doPostBack\\(\\\\'" + PostBackHelpers.EscapeRegexChars(eventTarget) + "\\\\',\\\\'\\\\'\\)\\', 0\\)");
			// Each __doPostBack pattern is tried with the id as given and with ':' replaced by
			// '$', e.g. 'Grid:ctl1' also matches __doPostBack('Grid$ctl1','').
			items.Add("setTimeout\\('__doPostBack\\(\\\\'" + PostBackHelpers.EscapeRegexChars(eventTarget.Replace(":","$")) +"\\\\',\\\\'\\\\'\\)\\', 0\\)");
			items.Add("__doPostBack\\('" + PostBackHelpers.EscapeRegexChars(eventTarget) +"',''\\)");
			items.Add("__doPostBack\\('" + PostBackHelpers.EscapeRegexChars(eventTarget.Replace(":","$")) + "',''\\)");
			foreach(string pattern in items)
			{
				// When the 'javascript:'-prefixed form matches, only those occurrences are removed
				// for this pattern, so an href keeps no bare 'javascript:'. The unprefixed form is
				// removed only when no prefixed one exists.
				regex = new System.Text.RegularExpressions.Regex("javascript:" + pattern);
				if(regex.IsMatch(html))
				{
					html = regex.Replace(html,"");
				}
				else
				{
					regex = new System.Text.RegularExpressions.Regex(pattern);
					if(regex.IsMatch(html))
					{
						html = regex.Replace(html,"");
					}
				}
			}   
			// Drops onclick attributes left empty once their only call has been removed.
			html = html.Replace("onclick=\"\"","");
			return html;
		}

		/// <summary>
		/// Only these six encodings are reversed; %253C and %253E are the double-encoded forms and
		/// map straight to &lt; and &gt;. Any other escape, such as %20, stays as it is.
		/// </summary>
		internal static string UnescapeUrlChars(string text)
		{
			text = text.Replace("%2B","+");
			text = text.Replace("%26","&");
			text = text.Replace("%253C","<");
			text = text.Replace("%253E",">");
			text = text.Replace("%3C","<");
			text = text.Replace("%3E",">");
			return text;
		}

		/// <summary>
		/// Prefixes each character of the set with a backslash through successive Replace calls, so
		/// an id can be embedded in a Regex pattern; e.g. 'a.b' becomes 'a\.b'.
		/// </summary>
		internal static string EscapeRegexChars(string text)
		{
			string spechars = "[\\^$.|?*+()";
			for(int c=0; c<spechars.Length;c++)
			{
				string ch = spechars.Substring(c,1);
				text = text.Replace(ch,"\\" + ch);
			}
			return text;
		}

		/// <summary>
		/// Decodes a LosFormatter string. Any exception yields null, so callers must treat null as
		/// unreadable input.
		/// </summary>
		internal static object DeserializeViewState(string data)
		{
			try
			{
				LosFormatter formatter = new LosFormatter(true, (string)null);
				return formatter.Deserialize(data);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Inverse of DeserializeViewState: serializes into a MemoryStream, rewinds it and reads it
		/// back as text. Any exception yields an empty string, not null.
		/// </summary>
		internal static string SerializeViewState(object data)
		{
			try
			{
				MemoryStream ms = new MemoryStream();
				LosFormatter los = new LosFormatter(true, (string)null);
				los.Serialize(ms,data);
				// Without rewinding, the reader would start at the end of the written data and
				// return an empty string.
				ms.Position = 0;
				StreamReader sr = new StreamReader(ms);
				string s = sr.ReadToEnd();
				sr.Close();
				return s;
			}
			catch
			{
				return "";
			}
		}
        
		/// <summary>
		/// An empty span whose id is the control's ClientID, e.g. &lt;span id="Upload1"
		/// &gt;&lt;/span&gt;.
		/// </summary>
		internal static string CreatePlaceholderSpan(Control c)
		{
			return "<span id=\"" + c.ClientID.ToString() + "\" ></span>";
		}

		/// <summary>
		/// Rewrites the CSS display of a control's HTML. It removes existing display:inline-block
		/// and display:inline text, and display:none except for a DataGrid, then writes one chosen
		/// value into the style of the target element. visible is a boxed bool or null: false
		/// forces display:none, and null keeps the browser-based choice.
		/// </summary>
		internal static string ApplyDisplayStyle(Control c,object visible,string html)
		{
			string display = "display:inline-block";
			// For Mozilla the default is no display at all. If the markup already uses
			// inline-block, that text is turned into inline and display:inline is used instead.
			if(((ILiveControl)c).BrowserType == BrowserType.Mozilla)
			{
				display = "";
				if(html.IndexOf("inline-block") > 0)
				{
					html = html.Replace("inline-block","inline");
					display = "display:inline";
				}
			}
			if(visible != null)
			{
				if((bool)visible == false)
				{
					display = "display:none";
				}
			}
			// Removing display:inline-block before display:inline matters; in the other order,
			// 'display:inline-block' would leave a stray '-block'.
			html = html.Replace("display:inline-block","");
			html = html.Replace("display:inline","");
			if((c is DataGrid) == false)
			{
				// DataGrid markup keeps any display:none text; for other controls it is removed so
				// that only the display chosen here applies.
				html = html.Replace("display:none","");
			}
			Regex spanTag;

			string idSuffix = "_Span";
			string escapedId = PostBackHelpers.EscapeRegexChars(c.ClientID);
			// First looks for a wrapping span whose id is ClientID plus '_Span'. If it exists and
			// inline-block was chosen for a control with neither Width nor Height set, plain
			// inline is used.
			spanTag = new Regex("<span.*id=\"" + escapedId + "_Span\"[^>]*>",RegexOptions.IgnoreCase);
			if(spanTag.IsMatch(html))
			{
				Unit w = ((WebControl)c).Width;
				Unit h = ((WebControl)c).Height;
				if(display == "display:inline-block")
				{
					if(w.IsEmpty  && h.IsEmpty)
					{
						display = "display:inline";
					}
				}
			}
			else
			{
				// Without that span, a table with the exact ClientID becomes the target and the id
				// suffix is empty. Unlike the span pattern, this one is case-sensitive.
				spanTag = new Regex("<table.*id=\"" + escapedId + "\"[^>]*>");
				if(spanTag.IsMatch(html))
				{
					idSuffix = "";
				}
				else
				{
					spanTag = null;
				}
			}
			if(spanTag != null)
			{
				// Only the first match's text is taken, but html.Replace then rewrites every
				// identical occurrence of that tag text. The display goes first in an existing
				// style attribute, or a new style attribute is inserted right after the id.
				string sp = spanTag.Match(html).Value;
				string sp2 = sp;
				if(sp2.IndexOf("style=") > -1)
				{
					sp2 = sp2.Replace("style=\"","style=\"" + display + ";");
				}
				else
				{
					sp2 = sp2.Replace("id=\"" + c.ClientID + idSuffix + "\"","id=\"" + c.ClientID + idSuffix + "\" style=\"" + display + ";\"");
				}
				html = html.Replace(sp, sp2);
			}
			else
			{
				// With no target tag found, the first style=" anywhere in the HTML gets the
				// display (count 1 in Regex.Replace). Failing that, an id attribute equal to the
				// ClientID gets a new style.
				Regex styleData = new Regex("style=\\\"",RegexOptions.IgnoreCase);
				if(styleData.IsMatch(html))
				{
					html = styleData.Replace(html,"style=\"" + display + ";",1);
				}
				else
				{
					styleData = new Regex("id=\\\"" + escapedId + "\\\"",RegexOptions.IgnoreCase);
					if(styleData.IsMatch(html))
					{
						html = styleData.Replace(html,"id=\"" + c.ClientID + "\" style=\"" + display + ";\"");
					}
				}
			}

			// Tidies up after the insertion: with an empty display and no existing style, the
			// inserted style=";" is deleted, and a doubled ';' is collapsed to one.
			html = html.Replace(";;",";");
			html = html.Replace("style=\";\"","");
			return html;
		}

		/// <summary>
		/// Reads a non-public instance field from the page's runtime type. Unlike FindField, it
		/// does not walk base types itself. A missing field, or a page that is not a Page, returns
		/// null.
		/// </summary>
		internal static object GetPageFieldValue(object page,String fieldName)
		{
			try
			{
				Page pp = (Page)page;
				return pp.GetType().GetField(fieldName,BindingFlags.NonPublic|BindingFlags.Instance).GetValue(pp);
			}
			catch(Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Lets callers read protected members such as Control.ViewState and Control.Context from
		/// outside the control. A null target, a missing property or a throwing getter all give
		/// null.
		/// </summary>
		internal static object GetPropertyValue(object target,string propertyName)
		{
			try
			{
				if(target == null)
					return null;
				return target.GetType().GetProperty(propertyName,BindingFlags.NonPublic|BindingFlags.Instance).GetValue(target,null);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Puts the control's OnClientClick script at the start of every onclick attribute, after
		/// first deleting an attribute that holds exactly that script so it is not repeated. E.g.
		/// OnClientClick 'check()' and markup onclick="go()" give onclick="check();go()".
		/// </summary>
		internal static string MergeOnClientClick(object control,string html)
		{
			PropertyInfo pi = control.GetType().GetProperty("OnClientClick");
			if(pi != null)
			{
				string onclick = (string)pi.GetValue(control,null);
				if(onclick != "")
				{
					if(onclick.EndsWith(";") == false)
						onclick += ";";
					string oc = "onclick=\"" + onclick + "\"";
					html = html.Replace(oc,"");
					oc = "onclick=\"";
					string oc2 = "onclick=\"" + onclick;
					html = html.Replace(oc,oc2);      
				}
			}
			return html;
		}

		/// <summary>
		/// The Key properties below return fixed names for HttpContext.Items, ViewState, form
		/// fields or configuration; changing a value breaks any code that reads the stored entry
		/// under the old name.
		/// </summary>
		internal static string ModuleExceptionKey
		{
			get
			{
				return "pwModuleException";
			}
		}

		internal static string SessionStateKey
		{
			get
			{
				return ("pwSessionState");
			}
		}

		internal static string ViewStateKey
		{
			get
			{
				return ("pwViewState");
			}
		}

		internal static string PreRenderKey
		{
			get
			{
				return ("pwPagePreRender");
			}
		}

		internal static string SessionControlsKey
		{
			get
			{
				return ("pwSessionControls");
			}
		}

		internal static string ViewStateControlsKey
		{
			get
			{
				return ("pwViewStateControls");
			}
		}

		internal static string PersistenceDataKey
		{
			get
			{
				return ("pwPersistenceData");
			}
		}

		internal static string SharedScriptWriterKey
		{
			get
			{
				return "pwSharedScriptWriter";
			}
		}

		internal static string DeserializedKey
		{
			get
			{
				return ("pwDeserialized");
			}
		}

		internal static string RenderedKey
		{
			get
			{
				return ("pwRendered");
			}
		}

		internal static string EventTargetKey
		{
			get
			{
				return ("eventToRaise");
			}
		}

		internal static string EventArgsKey
		{
			get
			{
				return ("eventArgs");
			}
		}

		internal static string EventSrcKey
		{
			get
			{
				return ("pwEventSrc");
			}
		}

		/// <summary>
		/// __EVENTTARGET and __EVENTARGUMENT are the hidden form fields that ASP.NET's __doPostBack
		/// fills in, so these two must keep these exact values.
		/// </summary>
		internal static string NETTargetKey
		{
			get
			{
				return ("__EVENTTARGET");
			}
		}

		internal static string NETArgumentKey
		{
			get
			{
				return ("__EVENTARGUMENT");
			}
		}

		internal static string DiscardViewStateKey
		{
			get
			{
				return ("pwDiscard");
			}
		}

		internal static string CallbackKey
		{
			get
			{
				return ("pwCallback");
			}
		}

		internal static string EventValidation2005Key
		{
			get
			{
				return "EventValidation2005";
			}
		}

		internal static string CallbackNumberKey
		{
			get
			{
				return ("pwCallbackNumber");
			}
		}

		internal static string SoundRenderedKey
		{
			get
			{
				return ("pwSoundRendered");
			}
		}

		/// <summary>
		/// The delimiters are multi-character, so splitting on them needs SplitWithLimit with
		/// matchWhole true; String.Split with ToCharArray would split on each single character.
		/// </summary>
		internal static string ViewStateDelimiter
		{
			get
			{
				return ("@@@@@@");
			}
		}

		internal static string GridDataKey
		{
			get
			{
				return ("GridData");
			}
		}

		internal static string ZoomXKey
		{
			get
			{
				return ("pwZoomX");
			}
		}

		internal static string ZoomYKey
		{
			get
			{
				return ("pwZoomY");
			}
		}

		internal static string ZoomZKey
		{
			get
			{
				return ("pwZoomZ");
			}
		}

		internal static string GridDataDelimiter
		{
			get
			{
				return ("%%%");
			}
		}

		internal static string GridPartDelimiter
		{
			get
			{
				return ("###");
			}
		}
		
		internal static string CellDataDelimiter
		{
			get
			{
				return ("***");
			}
		}

		internal static string DebugKey
		{
			get
			{
				return("Debug");
			}
		}

		internal static string BrowserTypeKey
		{
			get
			{
				return("BrowserType");
			}
		}

		internal static string CallbackTypeKey
		{
			get
			{
				return("pwCallbackType");
			}
		}

		internal static string ControlStringsSetKey
		{
			get
			{
				return("ControlStringsSetKey");
			}
		}

		internal static string PageRenderedKey
		{
			get
			{
				return("PageRenderedKey");
			}
		}

		internal static string LoadCodeExecutedKey
		{
			get
			{
				return("LoadCodeExecuted");
			}
		}

		internal static string MsControlsLoadedKey
		{
			get
			{
				return("MSControlsLoaded");
			}
		}

		internal static string PageKey
		{
			get
			{
				return("pwPageKey");
			}
		}

		/// <summary>
		/// Configuration keys with a fixed prefix, not one built from AssemBase as in
		/// GetScriptsDirectory.
		/// </summary>
		internal static string ViewStateCacheTypeKey
		{
			get
			{
				return("Briderix.PowerWEB.LiveControls.ViewStateCacheType");
			}
		}

		internal static string ViewStateCacheEnabledKey
		{
			get
			{
				return("Briderix.PowerWEB.LiveControls.ViewStateCacheEnabled");
			}
		}

		internal static string ViewStateCacheTimeoutKey
		{
			get
			{
				return("Briderix.PowerWEB.LiveControls.ViewStateCacheTimeout");
			}
		}

		/// <summary>
		/// Walks up Parent links and returns the nearest ancestor whose type's simple name equals
		/// typeName, not counting c itself; null at the root. Namespaces are ignored, so any type
		/// with that simple name matches.
		/// </summary>
		internal static Control FindAncestorByName(Control c,string typeName)
		{
			if(c.Parent != null)
			{
				if(c.Parent.GetType().Name == typeName)
				{
					return c.Parent;
				}
				return FindAncestorByName(c.Parent,typeName);
			}

			return null;
		}

		/// <summary>
		/// Compares t.Name only, so a subclass of t is not found, while an unrelated type with the
		/// same simple name is.
		/// </summary>
		internal static Control FindAncestorByType(Control c,Type t)
		{
			return FindAncestorByName(c,t.Name);
		}

		/// <summary>
		/// Returns the outer HTML of the element with the given id, or an empty string. The parser
		/// gets fragments wrapped in html/body. If the id is not found, it retries with the text
		/// after the last '_', e.g. 'Form1_Upload1' becomes 'Upload1'. Any parser exception,
		/// including element[0] on an empty result, falls through to a plain text scan.
		/// </summary>
		internal static string ExtractElementHtml(string content, string id)
		{
			string result;
			try
			{
				try
				{
					string markup = content;
					if(markup.ToLower().IndexOf("<html") == -1)
						markup = "<html><body>" + content + "</body></html>";
					HtmlDocument document = HtmlDocument.Parse(markup, true);
					NodeCollection element = document.Nodes.Search("ID", id,true);
					if(element.Count == 0)
					{
						string[] idParts = id.Split('_');
						element = document.Nodes.Search("ID", idParts[idParts.Length-1],true);
					}

					result = element[0].HTML;
				}
				catch
				{
					// Text fallback: finds the literal id="..." (double quotes only,
					// case-sensitive), then takes the last '<' before it as the start of the tag.
					int idIndex = content.IndexOf("id=\"" + id + "\"");
					if(idIndex == -1)
					{
						idIndex = content.IndexOf("id=\"" + id.Split('_')[id.Split('_').Length-1] + "\"");  
					}
					if(idIndex == -1)
					{
						result = "";
					}
					else
					{    
						char[] chars = content.ToCharArray(0,idIndex);
						int tagStart = -1;
						for(int i = chars.Length-1;i >= 0; i--)
						{
							if(chars[i] == '<')
							{
								tagStart = i;
								break;
							}
						}  
						// The tag name runs from after '<' to the first space, so '<div id=...'
						// gives 'div' and the closing tag '</div>'. An element with no closing tag
						// is cut at the first '>'.
						int tagEnd = content.IndexOf(" ",tagStart,content.Length-tagStart);
						string tag = content.Substring(tagStart+1,tagEnd-tagStart-1);
						string endTag = "</" + tag + ">";
						int endIndex = content.IndexOf(endTag,tagStart,content.Length-tagStart);
						if(endIndex == -1)
						{
							endTag = ">";
							endIndex = content.IndexOf(endTag,tagStart,content.Length-tagStart);
						}
						string html =  content.Substring(tagStart,endIndex-tagStart+endTag.Length);
						// Handles one level of nesting: '<div id="a"><div>x</div></div>' first
						// ends at the inner '</div>'. Because the cut piece holds another '<div',
						// the end moves to the outer '</div>'.
						if(html.IndexOf("<" + tag,tag.Length) > -1)
						{
							endIndex = content.IndexOf(endTag,endIndex+1,content.Length-endIndex-1); 
						}
						if(endIndex != -1)
						{
							html = content.Substring(tagStart,endIndex-tagStart+endTag.Length);
						}
						result =  html;
					}
				}
			}
			catch
			{
				result = "";
			}
			return result;
		}

		/// <summary>
		/// Stores the current ClientID in the control's own ViewState under PersistedClientID for
		/// IsClientIdPersisted to compare against later. Does nothing when ViewState cannot be
		/// read.
		/// </summary>
		internal static void MarkClientIdPersisted(Control c)
		{
			StateBag vs =  (StateBag)PostBackHelpers.GetPropertyValue(c,"ViewState");
			if(vs == null)
			{
				return;
			}
			vs["PersistedClientID"] = c.ClientID;
		}

		/// <summary>
		/// True only when the stored ClientID equals clientId exactly; no stored value or
		/// unreadable ViewState gives false.
		/// </summary>
		internal static bool IsClientIdPersisted(Control c,string clientId)
		{
			StateBag vs =  (StateBag)PostBackHelpers.GetPropertyValue(c,"ViewState");
			if(vs == null)
			{
				return false;
			}
			if((string)vs["PersistedClientID"] == clientId)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Renders the whole page once per request and caches the markup in HttpContext.Items under
		/// PageRenderedKey. Later calls in the same request reuse it, so a control changed after
		/// that first render is returned as it was then.
		/// </summary>
		internal static string RenderControlHtml(Control c)
		{
			StringWriter sw = new StringWriter();
			HtmlTextWriter tw = new HtmlTextWriter(sw);
			string pageHtml = "";
			HttpContext context = (HttpContext)GetPropertyValue(c.Page,"Context");
			if(context == null || context.Items[PostBackHelpers.PageRenderedKey] == null)
			{
				try
				{
					Control pageControl = c;
					if(c is Page == false)
						pageControl = c.Page;
					// Around the render, the page's non-public ControlState property is set to 6
					// and then to 5 by reflection; when the property is absent, the render goes
					// ahead without it.
					PropertyInfo pi = pageControl.GetType().GetProperty("ControlState",BindingFlags.Instance | BindingFlags.NonPublic);
					if(pi != null)
					{
						pi.SetValue(pageControl,6,null);
					}
					((Page)pageControl).RenderControl(tw);
					pageHtml = sw.ToString();
					if(pi != null)
					{
						pi.SetValue(pageControl,5,null);
					}	
					context.Items[PostBackHelpers.PageRenderedKey] = pageHtml;
				}
				catch(Exception ex)
				{ 
					// A render exception is swallowed, leaving pageHtml empty and nothing cached,
					// unless the DisableExceptionHandling app setting is 'true' in any letter
					// case; then it is rethrown.
					string setting = ConfigurationSettings.AppSettings["Briderix.PowerWEB.LiveControls.DisableExceptionHandling"];
					if(setting != null)
					{
						if(setting.ToLower() == "true")
						{
							throw ex;
						}
					}
				}
			}
			else
			{
				pageHtml = (string)context.Items[PostBackHelpers.PageRenderedKey];
			}   
			// A Page gets the whole markup; any other control gets only its own element through
			// ExtractElementHtml.
			if(c is Page)
			{
				return pageHtml;
			}

			return ExtractElementHtml(pageHtml,c.ClientID);
		}

		/// <summary>
		/// Shortcut chain: this equals EncodeScriptLiteral(s,false,false,false,false).
		/// </summary>
		internal static string EncodeScriptTextDefault(string s)
		{
			return EncodeScriptString(s,false);
		}

		/// <summary>
		/// Same as EncodeScriptLiteral with begin false, so backslashes are left alone.
		/// </summary>
		internal static string EncodeScriptString(string s,bool quote)
		{
			return EncodeScriptWithBackslash(s,quote,false);
		}

		internal static string EncodeScriptWithBackslash(string s, bool quote,bool begin)
		{
			return EncodeScriptLiteral(s,quote,begin,false,false);
		}

		/// <summary>
		/// Prepares text for a single-quoted script literal. It removes every '&lt;!--' and
		/// '--&gt;', doubles backslashes only when begin is true and escapes single quotes only
		/// when quote is true. Newline, carriage return and NUL become \n, \r and \0.
		/// </summary>
		internal static string EncodeScriptLiteral(string s, bool quote,bool begin,bool justBackSlashes,bool removeLineBreaks)
		{
			string BINARY_MARKERPREFIX = "<!--";
			BINARY_MARKERPREFIX += "|" + "-->";
			Regex re = new Regex(BINARY_MARKERPREFIX,RegexOptions.IgnoreCase);
			s = re.Replace(s,"");
			if(begin)
			{
				// Backslashes are doubled before quotes are escaped; in the other order, the
				// backslash added in \' would be doubled too.
				s = s.Replace("\\","\\\\");
			}
			if(quote) 
			{
				s = s.Replace("'","\\'");
			}
			else
			{
				s = s.Replace("'","'");
			}
			s = s.Replace("\n","\\n").Replace("\r","\\r");
			s = s.Replace("\0","\\0");
			return s;
		}

		/// <summary>
		/// Removes the escaped two-character sequences \r\n and \t as well as real CRLF pairs and
		/// tabs; a lone newline or carriage return is kept.
		/// </summary>
		internal static string StripLineBreaks(string s)
		{
			s = s.Replace("\\r\\n","");s = s.Replace("\\t","");
			s = s.Replace("\r\n","");s = s.Replace("\t","");
			return s;
		}

		/// <summary>
		/// Collects descendants of Item, Item itself excluded, depth-first into s, creating the
		/// list when s is null. validators picks validator controls; others picks the rest except
		/// items IsInDataGrid flags. Unless ignoreNestInChildDataGrid is true, a DataGrid's
		/// children are not visited, and an Item flagged by IsInDataGrid yields nothing.
		/// </summary>
		internal static ArrayList CollectControls(Control Item,System.Collections.ArrayList s, bool validators,bool others,bool ignoreNestInChildDataGrid)
		{
			if(s == null)
				s = new System.Collections.ArrayList();
			if(IsInDataGrid(Item) == false || ignoreNestInChildDataGrid == true)
			{
				foreach(Control child in Item.Controls)
				{
					if(ControlReflection.IsControlASPValidator(child))
					{
						if(validators)
							s.Add(child);
					}
					if(ControlReflection.IsControlASPValidator(child) == false)
					{
						if(others)
						{
							if(IsInDataGrid(child) == false)
								s.Add(child);
						}
					}
					if(child is DataGrid == false || ignoreNestInChildDataGrid == true)
					{
						CollectControls(child,s,validators,others,ignoreNestInChildDataGrid);
					}
				}         
			}


			return s;
		}

		/// <summary>
		/// True for a DataGridItem, TableRow or TableCell whose NamingContainer is a DataGrid; any
		/// other control gives false, even one placed inside a grid.
		/// </summary>
		private static bool IsInDataGrid(Control c)
		{
			if((c is DataGridItem) || (c is TableRow) || (c is TableCell))
			{
				if(c.NamingContainer is DataGrid)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Script expression that finds an element through the client function pwObj, e.g.
		/// 'Upload1' gives pwObj('Upload1'). The id is inserted unescaped.
		/// </summary>
		internal static string GetObjectReference(string id)
		{
			return "pwObj('" + id + "')";
		}

		internal static string GetObjectStyleReference(string id)
		{
			// Returns an unfinished 'if' statement; appending ".display='none';" gives
			// if(pwObj('a'))pwObj('a').style.display='none';
			return "if(pwObj('" + id + "'))pwObj('" + id + "').style";
		}

		/// <summary>
		/// Sets innerHTML only if the element exists. EscapeJsString escapes the quotes, then
		/// EncodeScriptLiteral strips comment markers and writes line breaks as \n and \r, so the
		/// literal stays on one line.
		/// </summary>
		internal static string BuildInnerHtmlScript(string html,string id)
		{
			html = PostBackHelpers.EscapeJsString(html);
			html = EncodeScriptLiteral(html,false,false,false,false);
			return "if(" + PostBackHelpers.GetObjectReference(id) + ")" + PostBackHelpers.GetObjectReference(id) + ".innerHTML = '" + html + "';";
		}

		/// <summary>
		/// Backslash-escapes both kinds of quote. An already escaped \' or \" is parked as %%%%%
		/// while bare quotes are escaped, then restored, so it is not escaped twice. Escaped \r\n
		/// sequences are dropped, and \t becomes three spaces.
		/// </summary>
		internal static string EscapeJsString(string data)
		{
			data = data.Replace("\\'","%%%%%");
			data = data.Replace("'","\\'");
			data = data.Replace("%%%%%","\\'");
			data = data.Replace("\\\"","%%%%%");
			data = data.Replace("\"","\\\"");
			data = data.Replace("%%%%%","\\\"");
			data = data.Replace("\\r\\n","");
			data = data.Replace("\\t","   ");
			return data;
		}

		/// <summary>
		/// When pwObj finds no element, appends a div with that id to the body, then replaces it
		/// through BuildOuterHtmlScript. If the HTML encodes to empty, only the creation part is
		/// returned.
		/// </summary>
		internal static string BuildCreateNodeScript(string html,string id,BrowserType browserType)
		{

			string script = "if(!" + PostBackHelpers.GetObjectReference(id) + ")";
			script += "{";
			script += "var pwTempNode = document.createElement('div');";
			script += "pwTempNode.id = '" + id + "';";
			script += "document.body.appendChild(pwTempNode);";
			script += "}";
			script += BuildOuterHtmlScript(html,id,browserType);
			return script;
		}

		/// <summary>
		/// Returns an empty string when the encoded HTML is empty. Mozilla and Netscape6 go through
		/// the client function pwSetMozillaOuterHTML; other browser types assign outerHTML directly
		/// behind the pwObj check.
		/// </summary>
		internal static string BuildOuterHtmlScript(string html,string id,BrowserType browserType)
		{
			html = PostBackHelpers.EscapeJsString(html);
			html = EncodeScriptLiteral(html,false,false,false,false);
			if(html == "")
			{
				return "";
			}
			if(browserType == BrowserType.Mozilla || browserType == BrowserType.Netscape6)
			{
				return "pwSetMozillaOuterHTML('" + id + "','" + html + "');";
			}
			return "if(" + PostBackHelpers.GetObjectReference(id) + ")" + PostBackHelpers.GetObjectReference(id) + ".outerHTML = '" + html + "';";
		}

		/// <summary>
		/// Needs HttpContext.Current; true only when the request's Browser value is exactly 'IE'.
		/// </summary>
		internal static bool IsInternetExplorer()
		{
			bool result = false;
			HttpBrowserCapabilities browser = HttpContext.Current.Request.Browser; 
			if(browser.Browser == "IE")
				result = true;
			return result;
		}

		/// <summary>
		/// Reads from HttpContext.Items when the page has a context, otherwise from its ViewState,
		/// else returns null. SetPageValue uses the same order, so the two agree on where a key
		/// lives.
		/// </summary>
		internal static object GetPageValue(string key,Page c)
		{
			HttpContext context = (HttpContext)GetPropertyValue(c,"Context");
			if(context != null)
			{
				return context.Items[key];
			}
			StateBag vs = (StateBag)GetPropertyValue(c,"ViewState");
			if(vs != null)
			{
				return vs[key];
			}
			return null;
		}


		/// <summary>
		/// With a context, an equal existing value is left in place and a different one is removed
		/// and replaced. Without a context, the value goes into ViewState through StateBag.Add.
		/// </summary>
		internal static void SetPageValue(string key,object value,Page c)
		{
			HttpContext context = (HttpContext)GetPropertyValue(c,"Context");
			if(context != null)
			{
				bool add = true;
				object o = context.Items[key];
				if(o != null)
				{
					if(o.Equals(value))
						add = false;
					else
						context.Items.Remove(key);
				}
				if(add)
					context.Items[key] = value;
				return;
			}
			StateBag vs = (StateBag)GetPropertyValue(c,"ViewState");
			if(vs != null)
			{
				vs.Add(key,value);
			}
		}

		/// <summary>
		/// Simple name of the assembly holding this code, used as the prefix of configuration keys
		/// and resource URLs.
		/// </summary>
		internal static string AssemBase
		{
			get
			{
				return System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
			}
		}


		/// <summary>
		/// Replaces every '~' with the application path minus its trailing '/', e.g.
		/// '~/scripts/a.js' under '/app' gives '/app/scripts/a.js'. If reading the page or request
		/// throws, the control's ResolveClientUrl is tried by reflection; otherwise url comes back
		/// unchanged.
		/// </summary>
		internal static string ResolveUrl(System.Web.UI.Control c,string url)
		{
			try
			{
				if(c.Page != null && c.Page.Request != null)
				{
					// At the site root the application path is "/", which "~/" already ends with.
					return url.Replace("~",c.Page.Request.ApplicationPath.TrimEnd('/'));
				}
			}
			catch
			{
				try
				{
					MethodInfo mi;				
					mi = c.GetType().GetMethod("ResolveClientUrl");
					if(mi != null)
					{
						string s = (string)mi.Invoke(c,new object[] {url});
						if(s != null)
							return s;
					}
				}
				catch
				{
					return url;
				}
			}
			return url;
		}

		/// <summary>
		/// Uses the '&lt;assembly&gt;.ScriptsDirectory' app setting with a trailing '/' guaranteed.
		/// When that setting is missing or blank, it uses the resource handler path
		/// '&lt;assembly&gt;.GetResource.aspx?Res='.
		/// </summary>
		internal static string GetScriptsDirectory()
		{
			string directory = ConfigurationSettings.AppSettings[AssemBase + ".ScriptsDirectory"];  
			if(directory != null && directory.Trim() != "")
			{
				directory = directory.Trim();
				if(directory.EndsWith("/") == false)
					return directory + "/";
				else
					return directory;
			}
			return AssemBase + ".GetResource.aspx?Res=";
		}

		/// <summary>
		/// Unlike GetScriptsDirectory, this removes '.Trial' from the key and returns the bare
		/// script name for a blank setting. With a directory, pwiframe.html goes through
		/// placeholderpage.aspx, and 'js' with 'a.js' gives 'js/a.js'. Without the setting, the
		/// handler URL ends in Key when given, else in the script name.
		/// </summary>
		internal static string GetScriptUrl(string Script, string Key)
		{
			string directory = ConfigurationSettings.AppSettings[AssemBase.Replace(".Trial","") + ".ScriptsDirectory"];
			if(directory != null)
			{
				directory = directory.Trim();
				if(directory == "")
				{
					return Script;
				}
				if(Script == "pwiframe.html")
				{
					Script = "placeholderpage.aspx?res=" + Script;
				}
				if(directory.EndsWith("/"))
				{
					Script = directory + Script;
				}
				else
				{
					Script = directory + "/" + Script;
				}
				return Script;
			}

			string resourceBase = AssemBase + ".GetResource.aspx?Res=";
			if(Key == null)
			{
				return resourceBase + Script;
			}
			return resourceBase + Key;
		}

		/// <summary>
		/// Walks from t up through its base types and returns the first non-public instance
		/// property named name on the nearest type that has one; null if none does.
		/// </summary>
		internal static PropertyInfo FindProperty(Type t,string name)
		{
			PropertyInfo pi = null; 
			while(t != null)
			{
				PropertyInfo[] pis = t.GetProperties(BindingFlags.NonPublic|BindingFlags.Instance);
				foreach(PropertyInfo p in pis)
				{
					if(p.Name == name)
					{
						pi = p;
						break;
					}
				}
				if(pi != null)
					break;
				t = t.BaseType;
			}

			return pi;
		}

		/// <summary>
		/// Same walk for non-public instance methods. Overloads are not told apart; the first one
		/// with that name in GetMethods order on the nearest type wins.
		/// </summary>
		internal static MethodInfo FindMethod(Type t,string name)
		{
			MethodInfo mi = null; 
			while(t != null)
			{
				MethodInfo[] mis = t.GetMethods(BindingFlags.NonPublic|BindingFlags.Instance);
				foreach(MethodInfo m in mis)
				{
					if(m.Name == name)
					{
						mi = m;
						break;
					}
				}
				if(mi != null)
					break;
				t = t.BaseType;
			}

			return mi;
		}

		/// <summary>
		/// Same walk for fields; it is needed because GetField with NonPublic does not return
		/// private fields declared on base types.
		/// </summary>
		internal static FieldInfo FindField(Type t, string name)
		{
			FieldInfo fi = null; 
			while(t != null)
			{
				fi = t.GetField(name,BindingFlags.NonPublic|BindingFlags.Instance);
				if(fi != null)
				{
					break;
				}
				t = t.BaseType;
			}

			return fi;
		}

		/// <summary>
		/// Reaches System.Web's internal StringUtil.GetStringHashCode by reflection, finding the
		/// System.Web module through a throwaway Control. Returns -1 if the type or method cannot
		/// be found or invoked.
		/// </summary>
		internal static int GetStringHashCode(string text)
		{
			try
			{
				Control c = new Control();
				System.Reflection.Module module = c.GetType().Module;
				Type type = module.GetType("System.Web.Util.StringUtil");
				MethodInfo mi = type.GetMethod("GetStringHashCode",BindingFlags.Static|BindingFlags.NonPublic);
				return (int)mi.Invoke(null,new object[] {text});
			}
			catch(Exception)
			{

			}
			return -1;
		}

		/// <summary>
		/// Scales by size percent, e.g. (200,150) at 50 gives (100,75). Math.Round sends halves to
		/// the even neighbour, so 2.5 becomes 2.
		/// </summary>
		internal static Point ScalePoint(int x,int y,int size)
		{
			double fx = x * (size/100.0);
			double fy = y * (size/100.0);
			int newx = (int)Math.Round(fx);
			int newy = (int)Math.Round(fy);
			return new Point(newx,newy);
		}
		
		/// <summary>
		/// Scales like ScalePoint. When either scaled side is within its target, one side is set to
		/// its target and the other is derived from the scaled aspect ratio. The percentage gap
		/// from the unscaled x and y picks the side: x=200, y=100, size 100, target 400x300 gives
		/// gaps of 100% and 200%, so width is 400 and height is round(100*400/200)=200.
		/// </summary>
		internal static Point FitPointToBounds(int x, int y, int size, int TargetWidth, int TargetHeight)
		{
			double fx = x * (size/100.0);
			double fy = y * (size/100.0);
			int newx = (int)Math.Round(fx);
			int newy = (int)Math.Round(fy);
			if(newx <= TargetWidth || newy <= TargetHeight)
			{
				double widthGap = TargetWidth-x;
				double widthGapPercent = widthGap/x * 100;
				double heightGap = TargetHeight-y;
				double heightGapPercent = heightGap/y*100;
				int fitWidth = TargetWidth;
				int fitHeight = TargetHeight;
				if(widthGapPercent < heightGapPercent)
				{
					fitHeight = (int)Math.Round((newy*1.0)*((TargetWidth*1.0)/(newx*1.0)));
				}
				else
				{
					fitWidth = (int)Math.Round((newx*1.0)*((TargetHeight*1.0)/(newy*1.0)));
				}
				newx = fitWidth;
				newy = fitHeight;
			}
			return new Point(newx,newy);
		}

		/// <summary>
		/// Returns null when the file does not exist. The file is read fully into memory, so the
		/// Bitmap holds no file handle. The MemoryStream is not disposed, since GDI+ reads from a
		/// bitmap's stream for the bitmap's whole lifetime.
		/// </summary>
		internal static Bitmap LoadBitmap(string path)
		{
			if(File.Exists(path))
			{
				byte[] fb = PostBackHelpers.ReadFileBytes(path);
				Bitmap b = new Bitmap(new MemoryStream(fb));
				return b;
			}
			return null;
		}

		internal static byte[] ReadFileBytes(string path)
		{
			MemoryStream ms = ReadFileToMemory(path);
			return ms.ToArray();
		}

		/// <summary>
		/// Copies the file in 1024-byte chunks, opened with FileShare.Read. The returned stream's
		/// Position is left at the end; ReadFileBytes uses ToArray, which ignores Position.
		/// </summary>
		internal static MemoryStream ReadFileToMemory(string path)
		{
			FileStream fs = new FileStream(path,FileMode.Open,FileAccess.Read,FileShare.Read);
			MemoryStream ms = new MemoryStream();
			int c = 0;
			byte[] data = new byte[1024];
			while((c = fs.Read(data,0,1024)) > 0)
			{
				ms.Write(data,0,c);
			}
			fs.Close();
			return ms;
		}

		/// <summary>
		/// Builds inline CSS from the parts of a Style that are set, each ending in ';'; an empty
		/// Style gives "". A set border width also adds border-collapse:separate.
		/// </summary>
		internal static string BuildStyleCss(Style ps)
		{
			string s = "";
			if(ps.BackColor != Color.Empty)
			{
				s += "background-color:" + ColorTranslator.ToHtml(ps.BackColor) + ";";
			}
			if(ps.BorderColor != Color.Empty)
			{
				s += "border-color:" + ColorTranslator.ToHtml(ps.BorderColor) + ";";
			}
			if(ps.BorderStyle != BorderStyle.NotSet)
			{
				// The enum name is written as is, e.g. Dashed gives border-style:Dashed; CSS
				// keywords are case-insensitive.
				string border = ps.BorderStyle.ToString();
				if(border == "NotSet")
				{
					border = "none";
				}
				s+= "border-style:" + border + ";";
			}
			if(ps.BorderWidth != Unit.Empty)
			{
				s += "border-collapse:separate;";
				s+= "border-width:" + ps.BorderWidth + ";";
			}
			if(ps.ForeColor != Color.Empty)
			{
				s+= "color:" + ColorTranslator.ToHtml(ps.ForeColor) + ";";
			}
			if(ps.Height != Unit.Empty)
			{
				s+= "height:" + ps.Height + ";";
			}
			if(ps.Width != Unit.Empty)
			{
				s+= "width:" + ps.Width + ";";
			}
			string decoration = "";
			if(ps.Font.Bold == true)
			{
				s += "font-weight:bold;";
			}
			if(ps.Font.Italic == true)
			{
				s += "font-style:italic;";
			}
			if(ps.Font.Name != "")
			{
				s += "font-family:" + ps.Font.Name + ";";
			}
			if(ps.Font.Overline == true)
			{
				decoration += " overline";
			}
			if(ps.Font.Size != FontUnit.Empty)
			{
				s += "font-size:" + ps.Font.Size + ";";
			}
			if(ps.Font.Strikeout == true)
			{
				decoration += " line-through";
			}
			if(ps.Font.Underline == true)
			{
				decoration += " underline";
			}
			// The decorations go into one declaration, so none overrides another.
			if(decoration != "")
			{
				// The order is fixed, e.g. Underline with Strikeout gives
				// text-decoration:line-through underline;
				s += "text-decoration:" + decoration.Trim() + ";";
			}
			return s;
		}

		/// <summary>
		/// Parses 'code@alt@ctrl@shift', e.g. '65@False@True@False' gives KeyCode 65 with Control
		/// set. Convert.ToBoolean accepts true and false in any case; fewer than four parts throws.
		/// </summary>
		internal static KeyEventArgs ParseKeyEventArgs(string data)
		{
			KeyEventArgs args = new KeyEventArgs();
			string[] parts = data.Split('@');
			args.KeyCode = Convert.ToInt32(parts[0]);
			args.Alt = Convert.ToBoolean(parts[1]);
			args.Control = Convert.ToBoolean(parts[2]);
			args.Shift = Convert.ToBoolean(parts[3]);
			return args;
		}

		/// <summary>
		/// Parses 'x@y' into two Units, e.g. '10px@20px'; a bare number is read as pixels.
		/// </summary>
		internal static LocationEventArgs ParseLocationEventArgs(string data)
		{
			LocationEventArgs args = new LocationEventArgs();
			string[] parts = data.Split('@');
			args.X = new Unit(parts[0]);
			args.Y = new Unit(parts[1]);
			return args;
		}

		/// <summary>
		/// Unlike FindAncestorByName, starts at control itself, so a control whose own type name
		/// matches gives true.
		/// </summary>
		internal static bool HasAncestorNamed(Control control, string typeName)
		{
			bool found = false;
			for(;control != null;control = control.Parent)
			{
				if(control.GetType().Name == typeName)
				{
					found = true;
					break; 
				}
			}

			return found;
		}



		/// <summary>
		/// Recursively checks, ignoring case, whether splitSeparator occurs in splitSource at
		/// sourceIndex. Reaching the separator's end means a match, and reaching the source's end
		/// first means none. Both per-thread fields must already be set by SplitWithLimit.
		/// </summary>
		private static bool MatchesSeparatorAt(int sourceIndex,int separatorIndex)
		{
			if(separatorIndex == splitSeparator.Length)
				return true;
			if(sourceIndex == splitSource.Length)
				return false;
			return Char.ToLower(splitSource[sourceIndex]) == Char.ToLower(splitSeparator[separatorIndex]) && MatchesSeparatorAt(sourceIndex+1,separatorIndex+1);
		}

		/// <summary>
		/// With matchWhole false, this behaves as String.Split on any single character of
		/// separator, with a negative limit meaning no cap. With matchWhole true, the whole
		/// separator must match, ignoring case, and limit caps the number of parts: 0 gives none
		/// and 1 returns text unchanged.
		/// </summary>
		internal static string[] SplitWithLimit(string text,string separator,bool matchWhole,int limit)
		{
			PostBackHelpers.splitSource = text;
			PostBackHelpers.splitSeparator = separator;
			System.Collections.ArrayList parts = new System.Collections.ArrayList();
			if(matchWhole == false)
			{
				if(limit >= 0)
					return text.Split(separator.ToCharArray(),limit);
				return text.Split(separator.ToCharArray());
			}
			if(limit == 0)
				return new string[0];
			if(limit == 1)
				return new string[] {text};
			// limit now counts separators to consume, and a negative one never stops the loop;
			// e.g. 'a%%%b%%%c' with '%%%' and limit 2 stops after 'a' and leaves 'b%%%c' as the
			// last part.
			limit--;
			int i,s = 0;
			for(i = 0; i < text.Length; i++)
			{
				if(PostBackHelpers.MatchesSeparatorAt(i,0))
				{
					parts.Add(text.Substring(s,i-s));
					// Skips the rest of the separator; the loop's i++ then lands on the character
					// right after it, where the next part starts.
					i += separator.Length-1;
					s = i+1;
					if(parts.Count == limit && limit >= 0)
					{
						break;
					}
				}
			}
			// What follows the last consumed separator becomes the final part. A trailing
			// separator adds nothing, and text without a separator, even empty text, comes back as
			// one part. When the limit stops the loop just before a remainder that is exactly the
			// separator, a null entry is added.
			string rest = "";
			if(s < text.Length)
			{
				rest = text.Substring(s,text.Length-s);
				if(rest == separator)
				{
					parts.Add(null);
				}
				else
				{
					parts.Add(rest);
				}
			}
			else
			{
				if(parts.Count == 0)
				{
					parts.Add(text);
				}
			}
			return (string[])parts.ToArray(typeof(string));
		}
	}
}
