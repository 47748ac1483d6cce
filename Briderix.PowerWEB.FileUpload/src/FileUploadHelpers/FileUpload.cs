/*
 * Turns a web control's style settings into client script, and defines a server control that
 * renders a plugin-based file picker tied to the page's upload manager. StyleWriter reads the
 * style's private change-tracking bit field by reflection and emits one JavaScript property
 * assignment for each flagged setting. OpenFileDialog keeps its settings in ViewState and hands
 * callback and lifecycle work to a LiveControlHelper. In PreRender it wires a trigger element's
 * client event; in Render it finds the upload manager and writes the plugin markup and setup
 * script. OpenFileDialog carries an Obsolete attribute with the error flag set, so any code that
 * references it fails to compile.
 */
using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace FileUploadHelpers
{
	using Briderix.PowerWEB.FileUpload;

	/// <summary>
	/// Static helpers that map a Style's tracked-property bits to assignments on a client element,
	/// such as style.color='...';, for use by the page's client script.
	/// </summary>
	class StyleWriter
	{
		/// <summary>
		/// Bit masks tested against the style's tracked bits; each selects one emitted assignment.
		/// Several masks share a value, so one bit can trigger more than one branch depending on
		/// the style's type.
		/// </summary>
		const int MW_CSSCLASS = 2;
		const int MW_BACKCOLOR = 8;
		const int MW_BORDERCOLOR = 16;
		const int MW_BORDERSTYLE = 64;
		const int MW_BORDERWIDTH = 32;
		const int MW_FORECOLOR = 4;
		const int MW_HEIGHT = 128;
		const int MW_WIDTH = 256;
		const int MW_FONTNAMES = 512;
		const int MW_FONTSIZE = 1024;
		const int MW_FONTBOLD = 2048;
		const int MW_FONTITALIC = 4096;
		const int MW_FONTUNDERLINE = 8192;
		const int MW_FONTOVERLINE = 16384;
		const int MW_FONTSTRIKEOUT = 32768;

		const int MW_BACKIMAGEURL = 65536;
		const int MW_CELLPADDING  = 131072;
		const int MW_CELLSPACING  = 262144;
		const int MW_GRIDLINES    = 524288;
		const int MW_ALIGN        = 1048576;
		const int MW_WRAP		  = 262144;
		const int MW_VALIGN		  = 131072;
		const int MW_DIRECTION    = 131072;
		const int MW_SCROLLBARS   = 524288;

		/// <summary>
		/// Covers only the three decoration flags; bold and italic have their own branches.
		/// </summary>
		const int MW_FONT = MW_FONTUNDERLINE | MW_FONTOVERLINE | MW_FONTSTRIKEOUT;

		/// <summary>
		/// Builds the full client statement for a control: a pwSetStyleString call with the style
		/// string, plus a className assignment when CssClass is marked. Returns an empty string
		/// when nothing is tracked.
		/// </summary>
		public static string BuildControlScript(WebControl control)
		{
			string controlClientID = control.ClientID;
			string str = "";

			// LiveCheckBoxList is tested first and left alone; single check boxes and radio
			// buttons are styled through an element whose id is the client id plus "_Span".
			if(ControlReflection.TypeNameMatches(control, "LiveCheckBoxList") == false)
				if(ControlReflection.TypeNameMatches(control, "LiveCheckBox") || ControlReflection.TypeNameMatches(control, "LiveRadioButton"))
					controlClientID += "_Span";

			// Empty when no bits are tracked, so no pwSetStyleString call is written in that case.
			string style = StyleWriter.BuildStyleStringForRuntime(control, control.ControlStyle);
			if(style != "")
				str = "pwSetStyleString(\"" + controlClientID + "\"," + style + ");";

			// The cast requires the control to implement ILiveControl, or it throws
			// InvalidCastException. Only marked bits are checked here, even on the legacy runtime.
			if((StyleWriter.GetMarkedBits(control.ControlStyle) & MW_CSSCLASS) != 0)
				str = str + ((ILiveControl)control).GetScriptObjectReference() + ".className='" + PostBackHelpers.EncodeScriptString(control.ControlStyle.CssClass, false) + "';";
            
			// Appends a copy of the script with every quoted reference to the client id replaced by
			// the "pwHL_Span_" id, so the statements run against both elements.
			if(control is HyperLink)
				str += str.Replace("\"" + controlClientID + "\"", "\"pwHL_Span_" + controlClientID + "\"").Replace("'" + controlClientID + "'", "'pwHL_Span_" + controlClientID + "'");

			return str;
		}

		/// <summary>
		/// True when any tracked bit is set, reading setBits on runtime 1.0 and markedBits on later
		/// runtimes, the same choice BuildStyleStringForRuntime makes.
		/// </summary>
		public static bool HasStyleBits(Style style)
		{
			if(IsLegacyRuntime())
				return (GetSetBits(style) != 0);
			else
				return (GetMarkedBits(style) != 0);
		}

		/// <summary>
		/// Exact 1.0 match; every other runtime version, 1.1 included, counts as non-legacy.
		/// </summary>
		public static bool IsLegacyRuntime()
		{
			return (System.Environment.Version.Major == 1 && System.Environment.Version.Minor == 0);
		}

		/// <summary>
		/// Reads the private markedBits field. Returns 0 when no type in the chain declares it,
		/// which callers treat as "no styles".
		/// </summary>
		public static int GetMarkedBits(Style style)
		{
			// GetField with NonPublic does not return private fields declared on base classes, so
			// the loop walks up from the runtime type until some type declares the field.
			for(Type type = style.GetType(); type != null; type = type.BaseType)
			{
				// Mono's Style keeps the same bits in stylesTraked.
				FieldInfo field = type.GetField("markedBits", BindingFlags.Instance | BindingFlags.NonPublic) ?? type.GetField("stylesTraked", BindingFlags.Instance | BindingFlags.NonPublic);
				if(field != null)
					return (int)field.GetValue(style);
			}

			return 0;
		}

		/// <summary>
		/// Same walk as GetMarkedBits, but for the setBits field; returns 0 if no type declares it.
		/// </summary>
		public static int GetSetBits(Style style)
		{
			for(Type type = style.GetType(); type != null; type = type.BaseType)
			{
				// Mono's Style keeps the same bits in styles.
				FieldInfo field = type.GetField("setBits", BindingFlags.Instance | BindingFlags.NonPublic) ?? type.GetField("styles", BindingFlags.Instance | BindingFlags.NonPublic);
				if(field != null)
					return (int)field.GetValue(style);
			}

			return 0;
		}

		/// <summary>
		/// Always uses setBits, whatever the runtime; BuildStyleStringForRuntime picks the field by
		/// runtime version instead.
		/// </summary>
		public static string BuildStyleString(Control control, Style style)
		{
			int bits = StyleWriter.GetSetBits(style);
			return StyleWriter.GetStylesForScriptStatic(control, bits, style);
		}

		/// <summary>
		/// Bits come from setBits on runtime 1.0 and from markedBits otherwise, then feed the
		/// shared builder.
		/// </summary>
		public static string BuildStyleStringForRuntime(Control control, Style style)
		{
			int styleBits = 0;

			if(IsLegacyRuntime())
				styleBits = StyleWriter.GetSetBits(style);
			else
				styleBits = StyleWriter.GetMarkedBits(style);
			
			return StyleWriter.GetStylesForScriptStatic(control, styleBits, style);
		}

		/// <summary>
		/// Returns a double-quoted script literal holding semicolon-separated assignments, or an
		/// empty string. Example: bits 256 with Width 100px gives "style.width='100px'" inside
		/// quotes.
		/// </summary>
		private static string GetStylesForScriptStatic(Control control, int styleBits, Style style)
		{
			// No bits means no output at all, not even the quotes.
			if(styleBits == 0)
				return string.Empty;

			// The opening quote; every assignment ends with ';', and the final one is trimmed when
			// the closing quote is added.
			string str = "\"";
			if((styleBits & MW_BACKCOLOR) != 0)
				str = str + "style.backgroundColor='" + ColorTranslator.ToHtml(style.BackColor) + "';";
			if((styleBits & MW_BORDERCOLOR) != 0)
				str = str + "style.borderColor='" + ColorTranslator.ToHtml(style.BorderColor) + "';";
			// With the border-style bit set but BorderStyle NotSet, a non-empty BorderWidth
			// implies 'solid'. The ForeColor is used as the border color unless a borderColor
			// assignment was already written.
			if((styleBits & MW_BORDERSTYLE) != 0)
			{
				string borderStyle = style.BorderStyle.ToString();
				if(borderStyle == "NotSet")
				{
					string wStyle = "";
					Unit width = style.BorderWidth;
					if(width.ToString() != "")
						wStyle = "solid";

					str += "style.borderWidth='" + style.BorderWidth.ToString() + "';style.borderStyle='" + wStyle + "';";
					if(str.IndexOf("borderColor") == -1)
						str += "style.borderColor='" + ColorTranslator.ToHtml(style.ForeColor) + "';";
				}
				else
					str += "style.borderStyle='" + borderStyle.ToLower() + "';";
			}
			else
			{
				// Without the border-style bit, a color or width change still needs a border style
				// to show: NotSet becomes 'solid', and an empty width clears it to ''.
				string borderStyle = style.BorderStyle.ToString();
				if(borderStyle == "NotSet")
					borderStyle = "solid";

				Unit width = style.BorderWidth;
				if(width.ToString() == "")
					borderStyle = "";

				if((styleBits & MW_BORDERCOLOR) != 0 || (styleBits & MW_BORDERWIDTH) != 0)
					str += "style.borderStyle='" + borderStyle.ToLower() + "';";
			}

			// This can repeat the borderWidth written by the border-style branch; the later
			// assignment runs last on the client.
			if((styleBits & MW_BORDERWIDTH) != 0)
			{
				// A DataGrid with a TableStyle also gets the table's border attribute, set to the
				// numeric width without its unit.
				if(style is TableStyle && control is DataGrid)
					str += "border='" + style.BorderWidth.Value + "';";

				str += "style.borderWidth='" + style.BorderWidth.ToString() + "';";
			}
			if((styleBits & MW_FORECOLOR) != 0)
				str += "style.color='" + ColorTranslator.ToHtml(style.ForeColor) + "';";
			if((styleBits & MW_HEIGHT) != 0)
				str += "style.height='" + style.Height + "';";
			if((styleBits & MW_WIDTH) != 0)
				str += "style.width='" + style.Width + "';";
			// The bit records that the property was set, so an explicit false is written as
			// 'normal' rather than skipped.
			if((styleBits & MW_FONTBOLD) != 0)
			{
				if(style.Font.Bold == true)
					str += "style.fontWeight='bold';";
				else
					str += "style.fontWeight='normal';";
			}
			if((styleBits & MW_FONTITALIC) != 0)
			{
				if(style.Font.Italic == true)
					str += "style.fontStyle='italic';";
				else
					str += "style.fontStyle='normal';";
			}

			if((styleBits & MW_FONTNAMES) != 0)
			{
				str += "style.fontFamily='" + string.Join(",", style.Font.Names) + "';";
			}

			if((styleBits & MW_FONTSIZE) != 0)
				str += "style.fontSize='" + style.Font.Size + "';";

			// Runs when any of the three decoration bits is set, and rebuilds the whole value from
			// all three flags. Example: strikeout plus underline gives 'line-through underline ';
			// none set gives 'none'.
			if((styleBits & MW_FONT) != 0)
			{
				string fontUnderline = "";
				if(style.Font.Strikeout == true)
					fontUnderline = "line-through ";
				if(style.Font.Underline == true)
					fontUnderline += "underline ";
				if(style.Font.Overline == true)
					fontUnderline += "overline";
				if(fontUnderline == "")
					fontUnderline = "none";

				str += "style.textDecoration='" + fontUnderline + "';";
			}

			if(style is TableStyle)
			{
				TableStyle ts = style as TableStyle;

				if((styleBits & MW_BACKIMAGEURL) != 0)
					str += "style.backgroundImage='url(" + ts.BackImageUrl + ")';";
				if((styleBits & MW_CELLPADDING) != 0)
				{
					// A negative padding is clamped to 0 and written back into the style object
					// itself before it is emitted.
					if(ts.CellPadding < 0)
						ts.CellPadding = 0;

					str += "cellPadding='" + ts.CellPadding + "';";
				}
				if((styleBits & MW_CELLSPACING) != 0)
				{
					if(ts.CellSpacing < 0)
						ts.CellSpacing = 0;

					str += "cellSpacing='" + ts.CellSpacing + "';";
				}
				// Maps GridLines to the HTML rules attribute: Both to all, Horizontal to rows,
				// Vertical to cols, None to none. Any other value leaves rules=''.
				if((styleBits & MW_GRIDLINES) != 0)
				{
					str += "rules='";
					switch(ts.GridLines)
					{
						case GridLines.Both:
							str = str + "all";
							break;
						case GridLines.Horizontal:
							str = str + "rows";
							break;
						case GridLines.None:
							str = str + "none";
							break;
						case GridLines.Vertical:
							str = str + "cols";
							break;
					}

					str = str + "';";
				}
				// NotSet and Justify both produce an empty align value.
				if((styleBits & MW_ALIGN) != 0)
				{
					str = str + "align='";
					if(ts.HorizontalAlign == HorizontalAlign.NotSet || ts.HorizontalAlign == HorizontalAlign.Justify)
						str = str + "';";
					else
						str = str + ts.HorizontalAlign.ToString() + "';";
				}
			}
			if(style is TableItemStyle)
			{
				TableItemStyle ts = style as TableItemStyle;
				
				if((styleBits & MW_BACKIMAGEURL) != 0)
				{
					str = str + "align='";
					if(ts.HorizontalAlign == HorizontalAlign.NotSet)
						str += "none';";
					else
						str = str + ts.HorizontalAlign.ToString().ToLower() + "';";
				}
				if((styleBits & MW_CELLPADDING) != 0)
				{
					str = str + "vAlign='";
					if(ts.VerticalAlign == VerticalAlign.NotSet)
						str += "none';";
					else
						str = str + ts.VerticalAlign.ToString().ToLower() + "';";
				}
				if((styleBits & MW_CELLSPACING) != 0)
				{
					if(ts.Wrap == true)
						str += "noWrap='false';";
					else
						str += "noWrap='true';";
				}
			}

			// Resolved by name in System.Web at run time; the panel branches run only for a panel's
			// style.
			Type panelType = typeof(Style).Assembly.GetType("System.Web.UI.WebControls.PanelStyle");
			if(panelType != null && panelType.IsInstanceOfType(style))
			{
				if((styleBits & MW_DIRECTION) != 0)
				{
					PropertyInfo fi = panelType.GetProperty("Direction");
					// The enum property is read by reflection and cast to int, so the switch cases
					// follow the enum's underlying numbering.
					int val = (int)fi.GetValue(style, null);
					switch(val)
					{
						case 0:
							str += "direction='inherit';";
							break;
						case 1:
							str += "direction='ltr';";
							break;
						case 2:
							str += "direction='rtl';";
							break;
					}
				}
				if((styleBits & MW_SCROLLBARS) != 0)
				{
					PropertyInfo fi = panelType.GetProperty("ScrollBars");
					int val = (int)fi.GetValue(style, null);
					switch(val)
					{
						case 0:
							str += "scrollBars='none';";
							break;
						case 1:
							str += "scrollBars='horizontal';";
							break;
						case 2:
							str += "scrollBars='vertical';";
							break;
						case 3:
							str += "scrollBars='both';";
							break;
						case 4:
							str += "scrollBars='auto';";
							break;
					}
				}
			}

			// Length 1 means only the opening quote was written, for example when only the
			// CssClass bit was set. Otherwise the trailing ';' is swapped for the closing quote.
			if(str.Length > 1)
				return str.Substring(0, str.Length - 1) + '"';
			else
				return string.Empty;
		}
	}
}

namespace Briderix.PowerWEB.FileUpload
{
	using FileUploadHelpers;

	/// <summary>
	/// Hidden from the toolbox and marked obsolete with the error flag, so referencing the class is
	/// a compile error.
	/// </summary>
	[
	ToolboxItem(false),
	ToolboxData("<{0}:OpenFileDialog runat=server></{0}:OpenFileDialog>"),
	LicenseProvider(typeof(OpenFileDialogLicenseProvider)),
	Designer(typeof(OpenFileDialogDesigner)),
	Obsolete("The OpenFileDialog control has been rendered obsolete and incompatible with the release of Flash 10. This control is no longer functional.", true)
	]
	public class OpenFileDialog : Control, ILiveControl, ILiveCallbackHandler, IPostBackEventHandler
	{
		/// <summary>
		/// The parameterless constructor passes a null oemLK to the main constructor.
		/// </summary>
		public OpenFileDialog() : this(null) {}
		LiveControlHelper live = null;
		/// <summary>
		/// Set by ShowDialog and read by Render and GetScript. It is not kept in ViewState, so it
		/// lasts only for the current request.
		/// </summary>
		bool AsyncShow = false;
		/// <summary>
		/// Resolved lazily in Render unless assigned earlier through Manager.
		/// </summary>
		internal UploadManager CurrentUploadManager = null;

		/// <summary>
		/// The helper receives this control's ViewState, Events and Context at construction, and
		/// the control forwards lifecycle calls and many properties to it.
		/// </summary>
		public OpenFileDialog(string oemLK)
		{
			live = new LiveControlHelper(this, ViewState, this.Events, Context, oemLK);
		}

		/// <summary>
		/// Only sets a flag. The dialog is opened by script that Render emits later in the same
		/// request, so calling this after Render has no effect.
		/// </summary>
		public void ShowDialog()
		{
			AsyncShow = true;
		}

		[
		Category("Behavior"),
		TypeConverter(typeof(ControlIdConverter)),
		DefaultValue(""),
		BriderixDescription("Desc_ClientTriggerElement")
		]
		public string ClientTriggerElement
		{
			// An unset trigger element reads as "", and OnPreRender then skips wiring.
			get
			{
				object o = ViewState["ClientTriggerElement"];
				if(o != null)
					return (string)o;

				return "";
			}
			set{ ViewState["ClientTriggerElement"] = value;}
		}
		[
		Category("Behavior"),
		DefaultValue(""),
		BriderixDescription("Desc_ClientTriggerEvent")
		]
		public string ClientTriggerEvent
		{
			get
			{
				object o = ViewState["ClientTriggerEvent"];
				if(o != null)
					return (string)o;

				return "onclick";
			}
			set{ ViewState["ClientTriggerEvent"] = value;}
		}
		[
		Category("Behavior"),
		DefaultValue(true),
		BriderixDescription("Desc_AutoPostBack")
		]        
		public bool AutoPostBack
		{
			// True unless explicitly set to false; Enabled follows the same rule.
			get
			{
				object o = ViewState["AutoPostBack"];
				return (o == null || (bool)o);
			}
			set{ ViewState["AutoPostBack"] = value;}
		}
		
		[
		Category("Behavior"),
		DefaultValue(true),
		BriderixDescription("Desc_Enabled")
		]
		public bool Enabled
		{
			get
			{
				object o = ViewState["Enabled"];
				return (o == null || (bool)o);
			}
			set{ ViewState["Enabled"] = value;}
		}

		/// <summary>
		/// The helper is initialised before the base OnInit runs.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			live.InitializePage(Context, e);
			// Registered once per page under the key "pwFileUpload", so several instances share
			// one script tag. The file name carries the assembly version.
			if(!Page.IsClientScriptBlockRegistered("pwFileUpload"))
				Page.RegisterClientScriptBlock("pwFileUpload", "<script type='text/javascript' src='" + PostBackHelpers.GetScriptUrl("pw_fileupload.js", "pw_fileupload_" + Assembly.GetExecutingAssembly().GetName().Version + ".js") + "'></script>");

			base.OnInit (e);
		}	
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			live.OnLoad(e);
		}
		/// <summary>
		/// Depth-first search that calls FindControl at every node, reaching ids inside nested
		/// naming containers that a single FindControl call would miss.
		/// </summary>
		private Control FindChild(Control node)
		{
			Control found = node.FindControl(ClientTriggerElement);
			if(found != null)
				return found;

			foreach(Control c in node.Controls)
			{
				found = FindChild(c);
				if(found != null)
					return found;
			}

			return null;
		}		protected override void OnPreRender(EventArgs e)
		{
			// The element is looked up in the parent's naming container, then the page's, and then
			// by a full recursive search. The first match wins.
			if(ClientTriggerElement != "")
			{
				Control element = null;
				if(Parent != null)
					element = Parent.FindControl(ClientTriggerElement);
				if(element == null)
					element = Page.FindControl(ClientTriggerElement);
				if(element == null)
					element = FindChild(Page);

				if(element == null)
					throw new Exception("Cannot find the ClientTriggerElement '" + ClientTriggerElement + "'. Be sure this element exists, is assigned a valid ID, and has the runat='server' attribute applied.");
				
				// Empty only when explicitly set to ""; an unset event defaults to onclick.
				if(ClientTriggerEvent == "")
					throw new Exception("Cannot wire the '" + ClientTriggerEvent + "' event for ClientTriggerElement '" + ClientTriggerElement + "'. Be sure you have specified a valid JavaScript event.");

				// The handler calls pwTryOpenDialog for this control's upload id and returns
				// false, which cancels the element's default action, such as a postback.
				if(element is WebControl)
					((WebControl)element).Attributes.Add(ClientTriggerEvent, "pwTryOpenDialog('" + UploadPageWriter.UploadControlId(ClientID) + "');return false;");
				else if(element is HtmlControl)
					((HtmlControl)element).Attributes.Add(ClientTriggerEvent, "pwTryOpenDialog('" + UploadPageWriter.UploadControlId(ClientID) + "');return false;");
				else
					throw new Exception("Cannot attach the ClientTriggerEvent '" + ClientTriggerEvent + "' to ClientTriggerElement '" + (ClientTriggerElement) + "'. The ClientTriggerElement is not of the proper type. Be sure ClientTriggerElement is a WebControl or HtmlControl.");

			}
			
			// Wiring happens before the base PreRender and the helper's RaisePreRender.
			base.OnPreRender (e);

			live.RaisePreRender(e);
		}
		/// <summary>
		/// Visibility is restored from the same saved state after the base state has loaded.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState (savedState);
			live.RestoreVisibility(savedState);
		}
		protected override object SaveViewState()
		{
			return base.SaveViewState ();
		}

		/// <summary>
		/// Throws instead of rendering when no upload manager exists or when its upload type is
		/// IFrame.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			// A manager assigned through Manager skips the page search.
			if(CurrentUploadManager == null && Page != null)
				CurrentUploadManager = UploadPageWriter.FindUploadManager(Page);

			if(CurrentUploadManager == null)
				throw new Exception(ResourceHelper.GetLocalizedString("UploadManagerNotFound"));

			if(CurrentUploadManager.UploadType == UploadType.IFrame)
				throw new Exception(ResourceHelper.GetLocalizedString("OpenFileDialogIncorrectUploadType"));

			string encStr = CurrentUploadManager.EncodedString;
			string dlgID = UploadPageWriter.UploadControlId(ClientID);

			// The state value passes ID, ClientID and the manager's encoded string joined with
			// '|'. The IE flag is true only for the IE4, IE5 and IE5Mac browser types.
			writer.Write(UploadPageWriter.BuildFlashObjectMarkup(Page.Request.Url.ToString(), ClientID, CurrentUploadManager.ClientID, FilterDescription, FilterExtension, AutoPostBack, true, "", "", ID + "|" + ClientID + "|" + encStr, this.BrowserType == BrowserType.IE4 || this.BrowserType == BrowserType.IE5 || this.BrowserType == BrowserType.IE5Mac, ""));
			string str = UploadPageWriter.BuildUploadScript(ClientID, AutoPostBack, Enabled, EnableCallback, "", false, "", -1, "");

			// The emitted script links the client upload object to the first form and to the
			// plugin object, then finds the hidden pwFileUploadData field.
			str += "\nvar upload = pwGetUpload('" + UploadPageWriter.UploadControlId(ClientID) + "');\n";
			str += dlgID + ".childForm = document.forms[0];\n";
			str += dlgID + ".dlg =  window." + UploadPageWriter.FlashControlId(ClientID) + ";\n";
			
			// Where document.all exists, the field is found by id; otherwise the form's elements
			// are scanned for that name.
			str += "if(document.all)\n";
			str += dlgID + ".dataField = document.getElementById('pwFileUploadData');\n";
			str += "else{\n";
			str += "\tfor(var i=0;i<upload.childForm.elements.length;i++){\n";
			str += "\t\tvar pwFormEl = upload.childForm.elements[i];\n";
			str += "\t\tif(pwFormEl.name == 'pwFileUploadData')\n";
			str += "\t\t\t" + dlgID + ".dataField = pwFormEl;\n";
			str += "\t}\n";
			str += "}\n";

			// The open call is retried every 500 ms through a global interval handle, pwTODTO.
			if(AsyncShow == true)
				str += "pwTODTO = setInterval(\"pwTryOpenDialog('" + UploadPageWriter.UploadControlId(ClientID) + "');\",500);";

			writer.Write("<script>" + str + "</script>");
		}

		/// <summary>
		/// Lets other code supply the upload manager before Render runs.
		/// </summary>
		internal UploadManager Manager
		{
			get{ return CurrentUploadManager;}
			set{ CurrentUploadManager = value;}
		}

		[
		Category("Behavior"),
		DefaultValue("All Files (*.*)"),
		BriderixDescription("Desc_FilterDescription")
		]
		public string FilterDescription
		{
			// The fallback description is a localized resource string, not the "All Files (*.*)"
			// text shown in DefaultValue.
			get{ object o = ViewState["FilterDescription"]; if(o != null) return (string)o; return ResourceHelper.GetLocalizedString("Upload_FilterDescription_Default");}
			set{ ViewState["FilterDescription"] = value;}
		}

		[
		Category("Behavior"),
		DefaultValue("*.*"),
		BriderixDescription("Desc_FilterExtension")
		]
		public string FilterExtension
		{
			get{ object o = ViewState["FilterExtension"]; if(o != null) return (string)o; return "*.*";}
			set{ ViewState["FilterExtension"] = value;}
		}

		/// <summary>
		/// Client events are handled only when the helper reports this control as the postback
		/// target.
		/// </summary>
		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			if(live.IsEventTarget() == true)
				live.HandleClientEvents();
		}

		[Browsable(false), DefaultValue(BrowserType.NotSet), EditorBrowsable(EditorBrowsableState.Never)]
		public BrowserType BrowserType
		{
			get{ return live.BrowserType;}
			set{ live.BrowserType = value;}
		}
	
		[Browsable(false), DefaultValue(CallbackType.AutoDetect)]
		public CallbackType CallbackType
		{
			get{ return live.CallbackType;}
			set{ live.CallbackType = value;}
		}

		[Browsable(false)]
		public StringWriter BufferedScript
		{
			get{ return live.BufferedScript;}
		}

		[
		Category("Behavior"),
		DefaultValue(false),
		Browsable(false),
		BriderixDescription("Desc_ILiveControlDebug")
		]
		public bool Debug
		{
			get{ return live.Debug;}
			set{ live.Debug = value;}
		}

		[
		DefaultValue(false),
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public bool IsCallback
		{
			get{ return live.IsCallback;}
			set{ live.IsCallback = value;}
		}

		[
		Category("Behavior"),
		DefaultValue(true),
		BriderixDescription("Desc_ILiveIsLive")
		]
		public bool IsLive
		{
			get{ return live.IsLive;}
			set{ live.IsLive = value;}
		}

		[Browsable(false)]
		public object Tag
		{
			get{ return live.Tag;}
			set{ live.Tag = value;}
		}

		[
		Category("Behavior"),
		DefaultValue(false),
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never)
		]
		public bool DynamicValidation
		{
			get{ return live.DynamicValidation;}
			set{ live.DynamicValidation = value;}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Refresh()
		{
			
		}
		/// <summary>
		/// Callback script is built by the helper for the given event name and argument.
		/// </summary>
		public string GetCallbackEventReference(string eventName, string argument)
		{
			return live.BuildCallbackScript(eventName, argument);
		}

		public object GetViewState()
		{
			return live.InvokeControlSaveViewState();
		}

		/// <summary>
		/// Starts from the helper's generated script. When ShowDialog was called, it adds a direct
		/// pwOpenDialog call followed by return false.
		/// </summary>
		public string GetScript()
		{
			string str = "";
			str += live.GetAutogenScript();

			if(AsyncShow == true)
				str = str + "pwOpenDialog('" + UploadPageWriter.UploadControlId(ClientID) + "');return false;";

			return str;
		}


		public string GetScriptStyleReference()
		{
			return live.GetStyleObjectName();
		}

		public string GetScriptObjectReference()
		{
			return live.GetStyleScriptReference();
		}

		[
		Category("Behavior"),
		DefaultValue(false),
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		BriderixDescription("Desc_ILiveCallbackHandler_Blocking")
		]
		public bool Blocking
		{
			get{ return live.Blocking;}
			set{ live.Blocking = value;}
		}

		[
		Category("Behavior"),
		DefaultValue(true),
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		BriderixDescription("Desc_ILiveCallbackHandler_EnableCallback")
		]
		public bool EnableCallback
		{
			get{ return live.EnableCallback;}
			set{ live.EnableCallback = value;}
		}

		[
		Category("Behavior"),
		DefaultValue(ErrorBehavior.ShowInBrowser),
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		BriderixDescription("Desc_ILiveCallbackHandler_ErrorBehavior")
		]
		public ErrorBehavior ErrorBehavior
		{
			get{ return live.ErrorBehavior;}
			set{ live.ErrorBehavior = value;}
		}

		[
		Category("Behavior"),
		DefaultValue("Unhandled exception. Set ErrorBehavior to ShowInBrowser to see specific error information."),
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		BriderixDescription("Desc_ILiveCallbackHandler_ErrorMessage")
		]
		public string ErrorMessage
		{
			get{ return live.ErrorMessage;}
			set{ live.ErrorMessage = value;}
		}

		[
		Category("Behavior"),
		DefaultValue(true),
		BriderixDescription("Desc_ILiveCallbackHandler_UpdateAll")
		]
		public bool UpdateAll
		{
			get{ return live.UpdateAll;}
			set{ live.UpdateAll = value;}
		}

		[
		Category("Behavior"),
		DefaultValue(""),
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		BriderixDescription("Desc_ILiveCallbackHandler_WaitElementID")
		]
		public string WaitElementID
		{
			get{ return live.WaitElementID;}
			set{ live.WaitElementID = value;}
		}

		[Browsable(false)]
		public override bool Visible
		{
			get{ return base.Visible;}
			set{ base.Visible=value;}
		}

		[
		Category("Behavior"),
		DefaultValue("Processing..."),
		Browsable(false),
		EditorBrowsable(EditorBrowsableState.Never),
		BriderixDescription("Desc_ILiveCallbackHandler_WaitMessage")
		]
		public string WaitMessage
		{
			get{ return live.WaitMessage;}
			set{ live.WaitMessage = value;}
		}
	}
}

namespace FileUploadHelpers
{
	using Briderix.PowerWEB.FileUpload;

	class OpenFileDialogDesigner : Designers.UploadControlDesigner
	{
		/// <summary>
		/// The designer shows a placeholder filled with localized text and does not render the
		/// control.
		/// </summary>
		public override string GetDesignTimeHtml()  
		{
			string output = CreatePlaceHolderDesignTimeHtml(ResourceHelper.GetLocalizedString("OpenFileDialog_DesignTimeHtml"));
			return output;
		}
	}

}
