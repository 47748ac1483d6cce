using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.Win32;

using Briderix.PowerWEB.Installer;
using LiveControls;
using FileUploadHelpers;

namespace Briderix.PowerWEB.Zoom
{
	/// <summary>
	/// PowerWEB Instant Zoom greatly enhances the user's ability to zoom in and out of high resolution 
	/// images (when for example you have multiple megabyte sized images). PowerWEB achieves this by pre-rendering
	/// the image at all the possible zoom levels and breaking the zoomed out versions into tile images.
	/// These tiles are referenced by the HTML that is rendered to the browser and it appears the user is zooming
	/// out in real time, but in fact the control is simply referencing pre-cached tiles and displaying them.
	/// PowerWEB also reduces overall bandwidth usage by requesting just the tiles that are needed on the screen
	/// at the moment and nothing else. Users can pan by literally clicking and dragging the tiles around inside a
	/// "viewer" that is the controls size. For example, you might define the control to be a certain size on your
	/// webpage (200 pixels wide by 600 pixels high for example). This would be the viewer size. The user would see
	/// a glimpse into the original image, scaled to the current zoom level.
	/// </summary>
	[DesignerAttribute(typeof(ZoomDesigner)), LicenseProvider(typeof(ZoomLicenseProvider))]
	public class Zoom : WebControl, ILiveControl, ILiveWebControl, IPostBackEventHandler, ILiveCallbackHandler, IPostBackDataHandler
	{
		private Style ThumbnailFrameStorage;
		private ZoomDesigner designer;

		/// <summary>
		/// Calls the Zoom class constructor.
		/// </summary>
		public Zoom() : this((string)null)
		{
		}

		private LiveControl LiveCallback = null;

		/// <summary>
		/// Set when the source image was cleared, so that the client object is destroyed.
		/// </summary>
		private bool IsDestroyRequired = false;

		/// <summary>
		/// Flag to keep track of whether the tiles and grid must be recreated
		/// </summary>
		private bool IsReinitGridRequired = false;

		/// <summary>
		/// Keeps track of whether the thumbnail size was changed
		/// </summary>
		private bool DidThumbnailChange = false;

		/// <summary>
		/// Keeps track of whether the position of the image was changed
		/// </summary>
		private bool DidPositionChange = false;

		/// <summary>
		/// Keeps track of whether the navigation elements were changed
		/// </summary>
		private bool DidNavigationChange = false;

		/// <summary>
		/// Keeps track of whether the tiles were cleared
		/// </summary>
		private bool DidClearTiles = false;

		/// <summary>
		/// Set when the source image was assigned before view state tracking began
		/// </summary>
		private bool IsImageLoadPending = false;

		/// <summary>
		/// Set so that toggling visibility doesn't cause a refresh of tiles
		/// </summary>
		private bool DidStateChangeOnly = false;

		/// <summary>
		/// Keeps track of whether the enabled state of the control was changed
		/// </summary>
		private bool DidChangeEnableState = false;

		private object EventKeyUp = new object();
		private object EventKeyDown = new object();
		private object EventKeyPress = new object();
		private object EventMouseEnter = new object();
		private object EventMouseLeave = new object();
		private object EventMouseDown = new object();
		private object EventMouseUp = new object();
		private object EventGotFocus = new object();
		private object EventLostFocus = new object();
		private object EventLocationClick = new object();

		private Style captionStyle = null;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="oemLK"></param>
		public Zoom(string oemLK)
		{
			EmbedWatermark = false;
			LiveCallback = new LiveControl(this, this.ViewState, this.Events, this.Context, oemLK);

			this.Width = new Unit("400px");
			this.Height = new Unit("300px");
			this.BackColor = ColorTranslator.FromHtml("#CCCCCC");
		}

		#region  Properties (WebControl overridden)

		/// <summary>
		/// Overridden to cause a refresh to run.
		/// </summary>
		public override string AccessKey
		{
			get
			{
				return base.AccessKey;
			}
			set
			{
				base.AccessKey = value;
				if(IsTrackingViewState)
				{
					LiveCallback.WriteAccessKey();
				}
			}
		}

		/// <summary>
		/// Specifies the background color of the control.
		/// </summary>
		[DefaultValueAttribute(typeof(System.Drawing.Color), "#CCCCCC")]
		public override Color BackColor 
		{
			get 
			{
				return base.BackColor;
			}
			set 
			{
				base.BackColor = value;
				if(IsTrackingViewState)
				{
					WriteBackColorScript();
				}
			}
		}

		/// <summary>
		/// A Boolean value indicating whether the control is enabled.
		/// Overridden so that refresh can occur on next callback.
		/// </summary>
		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				if(value != Enabled)
				{
					DidChangeEnableState = true;
				}
				base.Enabled = value;
			}
		}

		/// <summary>
		/// Specifies the tab index of the control.
		/// Overridden to cause a refresh to run.
		/// </summary>
		public override short TabIndex
		{
			get
			{
				return base.TabIndex;
			}
			set
			{
				base.TabIndex = value;
				if(IsTrackingViewState)
				{
					LiveCallback.WriteTabIndex();
				}
			}
		}

		/// <summary>
		/// Overridden to cause a refresh to run.
		/// </summary>
		public override string ToolTip
		{
			get
			{
				return base.ToolTip;
			}
			set
			{
				base.ToolTip = value;
				if(IsTrackingViewState)
				{
					LiveCallback.WriteToolTip();
				}
			}
		}

		#region HEIGHT, WIDTH

		/// <summary>
		/// Specifies the height of the viewer.
		/// </summary>
		[DefaultValueAttribute(typeof(Unit), "300px")]
		public override Unit Height 
		{
			get 
			{
				return base.Height;
			}
			set 
			{
				Unit newHeight = value;
				if(newHeight.IsEmpty || newHeight.Value <= 0)
				{
					newHeight = new Unit("300px");
				}
				
				if(newHeight.Value != Height.Value && IsTrackingViewState)
				{
					IsReinitGridRequired = true;

					BackdoorZ = 0;
					BackdoorX = 0;
					BackdoorY = 0;
				}
				base.Height = newHeight;
			}
		}

		/// <summary>
		/// Specifies the width of the viewer.
		/// </summary>
		[DefaultValueAttribute(typeof(Unit), "400px")]
		public override Unit Width 
		{
			get 
			{
				return base.Width;
			}
			set 
			{
				Unit newWidth = value;
				if(newWidth.IsEmpty || newWidth.Value <= 0)
				{
					newWidth = new Unit("400px");
				}
                
				if(newWidth.Value != Width.Value && IsTrackingViewState)
				{
					IsReinitGridRequired = true;
                        
					BackdoorZ = 0;
					BackdoorX = 0;
					BackdoorY = 0;
				}
				base.Width = newWidth;
			}
		}

		private void InitThumbnailFrameStyle()
		{
			ThumbnailFrameStorage = new Style();
			ThumbnailFrameStorage.BackColor = ColorTranslator.FromHtml("#C6DEFF");
			ThumbnailFrameStorage.BorderWidth = new Unit("1px");
			ThumbnailFrameStorage.BorderColor = System.Drawing.Color.Black;
			ThumbnailFrameStorage.BorderStyle = BorderStyle.Solid;
		}
		
		#endregion		

		#endregion

		#region Init, Prerender, Render, Events

		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);

			System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

			if(ThumbnailFrameStorage == null)
			{
				InitThumbnailFrameStyle();
			}

			LiveCallback.InitializePage(Context, e);

			this.Page.ClientTarget = "uplevel";

			bool isExternScript = PostBackHelpers.GetScriptsDirectory().IndexOf("GetResource.aspx?Res=") == -1;

			ClientScriptHelper.RegisterStartupScriptBlock(this, "zoomres", "<script type=\"text/javascript\">var pwzBaseResourcePath = '" + PostBackHelpers.GetScriptsDirectory() + "';var pwExternScript=" + isExternScript.ToString().ToLower() + ";</script>");

			ClientScriptHelper.RegisterStartupScriptBlock(this, "zoomscript", "<script src=\"" + PostBackHelpers.GetScriptUrl("pwz_zoom.js", "pwz_zoom_" + version + ".js") + "\" type=\"text/javascript\"></script>");
			
			//Font styles for text captions are not honored if the name member of the Font member is set to an empty string.
			if(Caption != "" && CaptionFont.Name == "") 
			{
				CaptionFont.Name = "Arial";
				CaptionFont.Size = new FontUnit("10pt");
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);
			
			if(this.Page != null)
			{
				this.GetPostbackChanges();
			}
			
			if(NavigationLayout == LayoutType.Horizontal)
			{
				if(Height.Value < 75)
				{
					Height = new Unit("75");
				}
			}

			if(NavigationLayout == LayoutType.Vertical)
			{
				if(Width.Value < 100)
				{
					Width = new Unit("100");
				}
			}

			if(SourceImage != "")
			{
				ZoomFileName = TileGenerator.BuildTileFileName(SourceImage, PhysicalTileDirectoryForCurrentImage, ZoomLevel, Quality);
			}
			LiveCallback.TriggerPreRender(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			if(!Page.IsPostBack && SourceImage != "" && IsImageLoadPending) 
			{
				LoadImage(SourceImage);
			}

			base.OnLoad (e);
			LiveCallback.RegisterClientScripts(e);
		}

		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState (savedState);
			LiveCallback.RefreshVisibility(savedState);
		}

		protected override object SaveViewState()
		{
			return base.SaveViewState ();
		}

		private void DumpCacheItems(string fileOrDirName)
		{
			IDictionaryEnumerator iter = this.Context.Cache.GetEnumerator();

			while(iter.MoveNext())
			{
				string key = (string)iter.Key;

				if(key.IndexOf("pwzoom_") > -1)
				{
					if(fileOrDirName != "*" && fileOrDirName != "" && fileOrDirName != null)
					{
						if(key.IndexOf(fileOrDirName) == -1)
						{
							continue;
						}
					}
					this.Context.Cache.Remove(key);
				}
			}
		}

		private void SetZoomLevelSizes()
		{
			Point point = Point.Empty;
			if(ZoomLevel == 0)
			{
				point = PostBackHelpers.FitPointToBounds(SourceWidth, SourceHeight, ActualZ, (int)this.Width.Value, (int)this.Height.Value);
			}
			else
			{
				point = PostBackHelpers.ScalePoint(SourceWidth, SourceHeight, ActualZ);
			}

			if(point.X == 0 || point.Y == 0)
			{
				LoadImage(SourceImage);
			}

			if(point.X == 0 || point.Y == 0)
			{
				throw new Exception("loss of state?");
			}

			InternalZoomLevelWidth = point.X;
			InternalZoomLevelHeight = point.Y;

			if(point.X <= Width.Value)
			{
				InternalX = (int)Math.Round(((Width.Value / 2) * 1d) - (((point.X / 2) * 1d)));
			}

			if(point.Y <= Height.Value)
			{
				InternalY = (int)Math.Round(((Height.Value / 2) * 1d) - (((point.Y / 2) * 1d)));
			}
		}

		#region HTML OUTPUT

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			if (this.BrowserType == BrowserType.Unsupported)
			{
				writer.AddStyleAttribute("overflow","scroll");
			}
			else
			{
				writer.AddStyleAttribute("overflow","hidden");
				LiveCallback.AddControlAttributes(writer);
			}
		
			base.AddAttributesToRender(writer);
		}

		private string GetNavigationImage(string name)
		{
			string outputPath = name;

			try
			{
				outputPath = Path.GetTempPath();
				outputPath += "Briderix.PowerWEB.Zoom.Images"; 
				if(!Directory.Exists(outputPath))
				{
					Directory.CreateDirectory(outputPath);
				}

				outputPath = outputPath + "\\" + name;

				if(!File.Exists(outputPath))
				{
					Assembly assembly = Assembly.GetExecutingAssembly();
					Stream resource = assembly.GetManifestResourceStream("Briderix.PowerWEB.Zoom." + name);

					FileStream fs = new FileStream(outputPath, FileMode.Create);
					byte[] buff = new byte[resource.Length];
					resource.Read(buff, 0, buff.Length);
					fs.Write(buff, 0, buff.Length);
					fs.Close();
				}
			}
			catch
			{
			}

			return "file:///" + outputPath;
		}

		private string BuildOutputWithImageFileBoundaries()
		{
			string js = "";

			if (SourceImage == "")
			{
				js = "<div style='background-color:" + ColorTranslator.ToHtml(BackColor) + ";color:" + ColorTranslator.ToHtml(ForeColor) + ";top:0px;left:0px;position:absolute;' id='" + this.ID + "'>";

				js += "\t\t\t<div style='width:90%;height:100%;padding:15px 15px 15px 15px;font:10px/12px Verdana;text-align:center;'>";
				js += "\t\t\t\t<div style='text-align:left;width:100%;'>";
				js += "\t\t\t\t\t<div style='font-size:12px;font-weight:bold;'>[" + this.ID + "]</div>";
				js += "\t\t\t\t\t<div style='margin-top:5px;'><i>No image currently assigned. Assign an image by setting the <b>SourceImage</b> property or by calling the <b>LoadImage</b> method.</i></div>";
				js += "\t\t\t\t</div>";
				js += "\t\t\t</div>";

				js += "\t\t</div>";

				return js;
			}

			int height = -1;
			int width = -1;

			try
			{
				FileStream stream = new FileStream(SourceImage, System.IO.FileMode.Open, FileAccess.Read);
				Bitmap bmp = new Bitmap(stream);
				InternalSourceWidth = bmp.Width;
				InternalSourceHeight = bmp.Height;
				SetSizes();
				SetZoomLevelSizes();
				height = InternalZoomLevelHeight;
				width = InternalZoomLevelWidth;
				stream.Close();
			}
			catch
			{
			}

			string html = "";
			string sizework = "";

			// old versions of Internet Explorer do not recognize height/width for style attributes,
			// so we must specify height and width as html attributes. This code inserts an attribute only if
			// it has a valid value.
			if (height > 0)
			{
				sizework = sizework + " height='" + height + "'";
			}

			if (width > 0)
			{
				sizework = sizework + " width='" + width + "'";
			}

			html = html + "<div ID='" + ContainerID + "' style='overflow:hidden;height:" + Height + ";width:" + Width + ";'>";
			html = html + "<img style='position:absolute;top:" + InternalY + "px;left:" + InternalX + "px;' " + sizework + " src='" + SourceImage + "'>";

			//position the navigation panel
			int navLeft = 0;
			int navTop = 0;
			string align = "";
			string valign = "";
			string position = NavigationPosition.ToString().ToLower();

			if(NavigationLayout == LayoutType.Horizontal)
			{
				if(position.IndexOf("top") > -1)
				{
					navTop = 10;
				}
				if(position.IndexOf("middle") > -1 || position == "middle")
				{
					navTop = (int)(Height.Value / 2 - ThumbnailHeight.Value / 2);
				}
				if(position.IndexOf("bottom") > -1)
				{
					navTop = (int)(Height.Value - 10 - ThumbnailHeight.Value);
				}
				if(position.IndexOf("left") > -1)
				{
					align = "align='left' ";
				}
				if(position.IndexOf("center") > -1)
				{
					align = "align='center' ";
				}
				if(position == "middle")
				{
					align = "align='center' ";
				}
				if(position.IndexOf("right") > -1)
				{
					align = "align='right' ";
				}
			}
			else
			{
				if(position.IndexOf("top") > -1)
				{
					valign = "valign='top' ";
				}
				if(position.IndexOf("middle") > -1 || position == "middle")
				{
					valign = "valign='middle' ";
				}
				if(position.IndexOf("bottom") > -1)
				{
					valign = "valign='bottom'";
				}
				if(position.IndexOf("left") > -1)
				{
					navLeft = 10;
				}
				if(position.IndexOf("center") > -1 || position == "middle")
				{
					navLeft = (int)(Width.Value / 2 - ThumbnailWidth.Value / 2);
				}
				if(position.IndexOf("right") > -1)
				{
					navLeft = (int)(Width.Value - 10 - ThumbnailWidth.Value);
				}
			}

			string nowrap = "";
			string tableWidth = "";
			string tableHeight = "";

			if(NavigationLayout == LayoutType.Horizontal)
			{
				nowrap = "nowrap ";
				tableWidth = "width='100%' ";
				valign = "valign='middle' ";
			}
			else
			{
				tableHeight = "height='100%' ";
				align = "align='center' ";
			}

			html = html + "<table " + tableHeight + tableWidth + " style='position:absolute;top:" + navTop + "px;left:" + navLeft + "px;'><tr><td " + nowrap + " " + align + valign + ">";

			string slider = "";
			string compass = "";
			string magnifier = "";
			string thumbnail = "";

			if(EnableZoomSlider)
			{
				slider = "<img align='absmiddle' src='" + GetNavigationImage(this.SkinType.ToString().ToLower() + "_slider_scale_" + NavigationLayout.ToString().ToLower() + ".gif") + "'>";
			}

			if(EnableCompass)
			{
				compass = "<img align='absmiddle' src='" + GetNavigationImage(this.SkinType.ToString().ToLower() + "_4way.gif") + "'>";
			}

			if(EnableMagnifier)
			{
				magnifier = "<img align='absmiddle' src='" + GetNavigationImage(this.SkinType.ToString().ToLower() + "_magnifierbutton.gif") + "'>";
			}

			if(EnableThumbnail)
			{
				thumbnail = "<img align='abdmiddle' src='" + SourceImage + "' height='" + ThumbnailHeight.Value + "' width='" + ThumbnailWidth.Value + "' style='border:solid 1px #000000;'>";
			}

			if(NavigationLayout == LayoutType.Horizontal)
			{
				html += slider;
				if(slider != "")
				{
					html += "&nbsp;&nbsp;";
				}
				html += compass;
				if(compass != "")
				{
					html += "&nbsp;&nbsp;";
				}
				html += magnifier;
				if(magnifier != "")
				{
					html += "&nbsp;&nbsp;";
				}
				html += thumbnail;
			}
			else
			{
				html += thumbnail;
				if(thumbnail != "")
				{
					html += "<div style='width:8px;height:8px;font-size:8px;'>&nbsp;</div>";
				}
				html += compass;
				if(compass != "")
				{
					html += "<div style='width:8px;height:8px;font-size:8px;'>&nbsp;</div>";
				}
				html += magnifier;
				if(magnifier != "")
				{
					html += "<div style='width:8px;height:8px;font-size:8px;'>&nbsp;</div>";
				}
				html += slider;
			}

			html += "</td></tr></table>";
			html += "</div>";

			return html;
		}

		#endregion

		#region RENDERING

		protected override void RenderContents(HtmlTextWriter output)
		{
			if (this.BrowserType == BrowserType.Unsupported)
			{
				output.AddAttribute("src",GetSourceUrl());
				output.RenderBeginTag("img");
				output.RenderEndTag();
				return;
			}

			if(this.Context == null)
			{
				output.Write(BuildOutputWithImageFileBoundaries());
				return;
			}

			//hidden field needed to do postbacks
			output.Write("<input type=\"hidden\" name=\"" + this.UniqueID + "\" />");

			string snap = "";
			string zoomStyle = "";

			if(this.BrowserType == BrowserType.IE)
			{
				zoomStyle = "zoom:100%;";
			}

			if(SnapToGrid)
			{
				snap = "," + VarName + ".doSnap";
			}

			string controlParams = "";

			output.Write("<div " + controlParams + " onclick = '" + VarName + ".moveHandle.dragdrop(null," + VarName + ".moveHandler" + snap + ");return false;' style='background-color:" + ColorTranslator.ToHtml(BackColor) + ";" + zoomStyle + "top:0px;left:0px;position:absolute;' id='" + ContainerID + "'></div>");
		}

		public override void RenderEndTag(HtmlTextWriter output) 
		{
			if (this.BrowserType == BrowserType.Unsupported)
			{
				return;
			}

			if(this.Context == null) return;

			if(SourceImage != "")
			{
				CreateTilesForCurrentZ();
			}

			output.Write("<input type=\"hidden\" name=\"" + this.ClientID + "_" + PostBackHelpers.ZoomXKey + "\" id=\"" + this.ClientID + "_" + PostBackHelpers.ZoomXKey + "\" value=\"" + this.InternalX.ToString() + "\"/>");
			output.Write("<input type=\"hidden\" name=\"" + this.ClientID + "_" + PostBackHelpers.ZoomYKey + "\" id=\"" + this.ClientID + "_" + PostBackHelpers.ZoomYKey + "\" value=\"" + this.InternalY.ToString() + "\"/>");
			output.Write("<input type=\"hidden\" name=\"" + this.ClientID + "_" + PostBackHelpers.ZoomZKey + "\" id=\"" + this.ClientID + "_" + PostBackHelpers.ZoomZKey + "\" value=\"" + this.ZoomLevel.ToString() + "\"/>");
			base.RenderEndTag(output);

			string js = "<script type=\"text/javascript\">//<![CDATA[ \n";

			//declare the global named object that will be used for events
			js += "var " + VarName + " = null;\n";

			//define inline script block to setup this page instance of this control
			js += "function " + InitFunction + "(){\n";
			js += this.GetCreateScript();
			js += this.GetServerZScript() + "\n";
			js += "pwMoveInit(pwObj('" + this.ClientID + "'));\n";
			js += "var tmpH = new pwMove(" + VarName + ".containerID);\n";
			string snapToGrid = "";
			if(this.SnapToGrid)
			{
				snapToGrid = "," + VarName + ".doSnap";
			}
			js += "tmpH.dragdrop(null," + VarName + ".moveHandler" + snapToGrid + ");\n";
			js += VarName + ".moveHandle = tmpH;\n";

			js += this.GetNavigator();
			js += VarName + ".panDownShortcut = " + ((int)this.PanDownShortcut) + ";\n";
			js += VarName + ".panUpShortcut = " + ((int)this.PanUpShortcut) + ";\n";
			js += VarName + ".panLeftShortcut = " + ((int)this.PanLeftShortcut) + ";\n";
			js += VarName + ".panRightShortcut = " + ((int)this.PanRightShortcut) + ";\n";
			if(this.EnableZoomSlider)
			{
				js += VarName + ".zoomInShortcut = " + ((int)this.ZoomInShortcut) + ";\n";
				js += VarName + ".zoomOutShortcut = " + ((int)this.ZoomOutShortcut) + ";\n";
			}
			if(this.EnableMagnifier)
			{
				js += VarName + ".toggleMagnifierShortcut = " + ((int)this.ToggleMagnifierShortcut) + ";\n";
			}
			if(this.SourceImage != "")
			{
				js += VarName + ".repositionBy(" + InternalX + "," + InternalY + ");\n";
			}
			if(DidChangeEnableState)
			{
				js += this.GetEnabledStateScript();
			}
			js += this.GetTimerScript();

			//completion of inline script block
			js += "}";

			js += this.GetCreatedTilesScript() + "\n";

			js += "var pwShowDebug = false;\n";

			js += "setTimeout('" + InitFunction + "()',0);\n";

			js += "//]]>\n</script>";

			//register the global declarations as a startup script
			ClientScriptHelper.RegisterStartupScriptBlock(this, this.ClientID + "_InitScript", js);
		}

		#endregion

		#region AUTO-GENERATED HTML ELEMENT IDs

		private string GetSourceUrl()
		{
			return this.TileDirectory + "/" + GetImageKey(SourceImage) + "/" + this.SourceImage;
		}

		private string ThumbnailPath
		{
			get
			{
				return this.TileDirectory + "/" + GetImageKey(this.SourceImage) + "/thumb" + this.Extension + "?NoCache=true&rnd=" + Guid.NewGuid().ToString().Replace("-", "").Substring(0, 7);
			}
		}

		#endregion

		#region INLINE JAVASCRIPT

		private string RefreshCache
		{
			get
			{
				return "pwDumpCache();";
			}
		}

		private string SetVisibility()
		{
			return VarName + ".setVisibility(" + Visible.ToString().ToLower() + ");";
		}

		private string GetNavigator()
		{
			SetSizes();

			int move = 38;
			int panel = 38;

			if(SkinType == SkinType.Standard)
			{
				move = 25;
				panel = 18;
			}

			string js = VarName + ".createNavPanel('" + NavigationLayout.ToString().ToLower() + "', '" + NavigationPosition.ToString().ToLower() + "');\n";

			if(SourceImage == "")
			{
				return js;
			}

			string thumbnailBackColor = ColorTranslator.ToHtml(ThumbnailFrameStyle.BackColor);
			string thumbnailBorderColor = ColorTranslator.ToHtml(ThumbnailFrameStyle.BorderColor);

			if(NavigationLayout == LayoutType.Vertical)
			{
				if(EnableThumbnail)
				{
					js += VarName + ".createThumbnail('" + this.ThumbnailVarName + "','" + this.ThumbnailPath + "'," + ThumbnailWidth.Value + "," + ThumbnailHeight.Value + ",'" + thumbnailBackColor + "','" + thumbnailBorderColor + "','" + ThumbnailFrameStyle.BorderWidth.ToString() + "','" + ThumbnailFrameStyle.BorderStyle + "');\n";
				}

				if(EnableCompass)
				{
					js += VarName + ".createCompass('" + this.CompassVarName + "',35,35,'" + this.SkinType.ToString().ToLower() + "');\n";
				}

				if(EnableMagnifier)
				{
					js += VarName + ".createMagnifier('" + this.MagnifierVarName + "'," + move + "," + panel + ",'" + this.SkinType.ToString().ToLower() + "');\n";
				}

				if(EnableZoomSlider)
				{
					js += VarName + ".createSlider('" + this.SliderVarName + "', 18,163,0,100,50,'" + this.SkinType.ToString().ToLower() + "','" + NavigationLayout.ToString().ToLower() + "');\n";
				}
			}
			else
			{
				if(EnableZoomSlider)
				{
					js += VarName + ".createSlider('" + this.SliderVarName + "', 163,18,0,100,50,'" + this.SkinType.ToString().ToLower() + "','" + NavigationLayout.ToString().ToLower() + "');\n";
				}

				if(EnableCompass)
				{
					js += VarName + ".createCompass('" + this.CompassVarName + "',35,35,'" + this.SkinType.ToString().ToLower() + "');\n";
				}

				if(EnableMagnifier)
				{
					js += VarName + ".createMagnifier('" + this.MagnifierVarName + "'," + move + "," + panel + ",'" + this.SkinType.ToString().ToLower() + "');\n";
				}

				if(EnableThumbnail)
				{
					js += VarName + ".createThumbnail('" + this.ThumbnailVarName + "','" + this.ThumbnailPath + "'," + ThumbnailWidth.Value + "," + ThumbnailHeight.Value + ",'" + thumbnailBackColor + "','" + thumbnailBorderColor + "','" + ThumbnailFrameStyle.BorderWidth.ToString() + "','" + ThumbnailFrameStyle.BorderStyle + "');\n";
				}
			}

			js += "pwCreateStyleLink('" + PostBackHelpers.GetScriptUrl("pwZoomStyles.css", "pwZoomStyles.css") + "');";

			return js;
		}

		/// <summary>
		/// Builds the script which creates the client side zoom object.
		/// </summary>
		private string GetCreateScript()
		{
			Unit _height = Height;

			int gridHeight = (int)Math.Ceiling(_height.Value / TileSize) + BufferRingWidth * 2;

			_height = Width;

			int gridWidth = (int)Math.Ceiling(_height.Value / TileSize) + BufferRingWidth * 2;

			string js = "";
			string bgColor = "";
			if(BackColor != Color.Empty)
			{
				bgColor = ColorTranslator.ToHtml(BackColor);
				bgColor = bgColor.Replace("#", "");
			}

			bool hasMouseEnter = Events[EventMouseEnter] != null;
			bool hasMouseLeave = Events[EventMouseLeave] != null;
			bool hasMouseDown = Events[EventMouseDown] != null;
			bool hasMouseUp = Events[EventMouseUp] != null;
			bool hasKeyUp = Events[EventKeyUp] != null;
			bool hasKeyDown = Events[EventKeyDown] != null;
			bool hasKeyPress = Events[EventKeyPress] != null;
			bool hasGotFocus = Events[EventGotFocus] != null;
			bool hasLostFocus = Events[EventLostFocus] != null;
			bool hasEndPan = Events[EventMoveEnd] != null;
			bool hasLocationClick = Events[EventLocationClick] != null;

			js = js + "pwCurZoom = " + VarName + "=new pwZoom('" + this.ClientID + "','" + this.UniqueID + "'," + gridHeight + "," + gridWidth + "," +
				InternalX + "," + InternalY + "," + BufferRingWidth + "," + SourceWidth + "," + SourceHeight + "," +
				ZoomLevelWidth + "," + ZoomLevelHeight + "," + TileSize + ",'" + TileDirectory + "/" + GetImageKey(SourceImage) + "/'," +
				ActualZ + "," + ZoomLevel + "," + ActualZMinimum + "," + ActualZMaximum + "," + ZIncrement + "," + Quality + ",'" +
				TileGenerator.FormatInterpolationMode(InterpolationMode) + "', '" + Extension + "'," +
				ShowGridlines.ToString().ToLower() + "," + StopOnEdge.ToString().ToLower() + "," + SnapToGrid.ToString().ToLower() + "," +
				CacheTime + ",'" + SourceImage + "','" + bgColor + "'," +
				hasMouseEnter.ToString().ToLower() + "," + hasMouseLeave.ToString().ToLower() + "," + hasMouseDown.ToString().ToLower() + "," +
				hasMouseUp.ToString().ToLower() + "," + hasKeyUp.ToString().ToLower() + "," + hasKeyDown.ToString().ToLower() + "," +
				hasKeyPress.ToString().ToLower() + "," + hasGotFocus.ToString().ToLower() + "," + hasLostFocus.ToString().ToLower() + "," +
				hasEndPan.ToString().ToLower() + "," + hasLocationClick.ToString().ToLower() + ");\n";

			return js;
		}

		/// <summary>
		/// Builds the script listing the tiles that already exist for the current zoom level: this
		/// control's own list, under its client id, ready before its client object draws the first tiles.
		/// </summary>
		private string GetCreatedTilesScript()
		{
			if(this.Context == null)
			{
				return "";
			}

			string js = "pwCreatedTiles['" + ClientID + "'] = new Array(";
			string qMask = ZoomLevel.ToString().PadLeft(3, '0');
			string[] tiles;

			try
			{
				if(!Directory.Exists(PhysicalTileDirectory))
				{
					Directory.CreateDirectory(PhysicalTileDirectory);
				}
				tiles = Directory.GetFiles(PhysicalTileDirectoryForCurrentImage, qMask + "*");
			}
			catch
			{
				tiles = new string[0];
			}

			foreach(string tile in tiles)
			{
				js = js + "\"" + new FileInfo(tile).Name + "\",";
			}

			if(tiles.Length > 0)
			{
				js = js.Substring(0, js.Length - 1);
			}

			js += ");";
			return js;
		}

		#endregion

		#region Clear Tiles

		internal void DeleteTileCache(string sourceImage)
		{
			try
			{
				if(sourceImage != "")
				{
					DirectoryInfo dir = new DirectoryInfo(PhysicalTileDirectory + "\\" + GetImageKey(sourceImage) + "\\");
					foreach(FileInfo file in dir.GetFiles())
					{
						file.Delete();
					}
					dir.Delete();
					DumpCacheItems(dir.Name);
				}
				else
				{
					DirectoryInfo root = new DirectoryInfo(PhysicalTileDirectory + "\\");
					foreach(DirectoryInfo dir in root.GetDirectories())
					{
						foreach(FileInfo file in dir.GetFiles())
						{
							file.Delete();
						}
						dir.Delete();
						DumpCacheItems(dir.Name);
					}
				}
			}
			catch
			{
			}
		}

		internal void DeleteAllTileCache()
		{
			DeleteTileCache("");
		}

		internal void ClearTilesMatching(string searchPattern)
		{
			DumpCacheItems(searchPattern);
			string[] dirs = Directory.GetDirectories(PhysicalTileDirectory, searchPattern);
			foreach(string dir in dirs)
			{
				string[] files = Directory.GetFiles(dir);
				foreach(string file in files)
				{
					File.Delete(file);
				}
			}
			SourceImage = OrigSourceImage;
			DidClearTiles = true;
		}

		/// <summary>
		/// Clears all tiles stored in the host directory.
		/// </summary>
		public void ClearTiles()
		{
			ClearTilesMatching("*");
		}

		/// <summary>
		/// When set to true, tiles will automatically be cleared when a new image path is set 
		/// via the SourceImage property or by using the LoadImage method.
		/// </summary>
		[
		DefaultValueAttribute(false),
		CategoryAttribute("Behavior")
		]
		public bool AutoClearTiles
		{
			get
			{
				object o = ViewState["AutoClearTiles"];
				if(o == null)
				{
					return false;
				}
				else
				{
					return (bool)o;
				}
			}
			set
			{
				ViewState["AutoClearTiles"] = value;
			}
		}

		/// <summary>
		/// Clears all tiles created for a particular source image.
		/// </summary>
		/// <param name="sourceImagename"></param>
		public void ClearTiles(string sourceImagename)
		{
			if(sourceImagename.IndexOf(":") > -1)
			{
				FileInfo fi = new FileInfo(sourceImagename);
				sourceImagename = fi.Name;
			}
			ClearTilesMatching(GetImageKey(sourceImagename));
		}

		/// <summary>
		/// Clears out the tiles of the current zoom level for the current image.
		/// </summary>
		private void ClearOldTiles()
		{
			ZoomFileName = TileGenerator.BuildTileFileName(SourceImage, PhysicalTileDirectoryForCurrentImage, ZoomLevel, Quality);
			// The view is cached under the path the tile generator gave it, in the output format;
			// this host spells that path with either separator, so every spelling goes.
			string view = TileGenerator.BuildTilePath(Path.GetFileNameWithoutExtension(SourceImage), TileGenerator.GetFormatExtension(Format), "", ZoomLevel, Quality);
			view = SameSeparators("pwzoom_" + PhysicalTileDirectoryForCurrentImage + view);
			ArrayList keys = new ArrayList();
			foreach (DictionaryEntry entry in this.Context.Cache)
			{
				if (SameSeparators((string)entry.Key) == view)
					keys.Add(entry.Key);
			}
			foreach (string key in keys)
			{
				object old = this.Context.Cache.Remove(key);
				if (old != null)
				{
					((Bitmap)old).Dispose();
				}
			}
			string qMask = ZoomLevel.ToString().PadLeft(3,'0') + "*";
			string[] tilesToDelete = System.IO.Directory.GetFiles(PhysicalTileDirectoryForCurrentImage, qMask);
			foreach(string filename in tilesToDelete)
			{
				System.IO.File.Delete(filename);
			}
		}

		private static string SameSeparators(string path)
		{
			return System.Text.RegularExpressions.Regex.Replace(path.Replace('\\', '/'), "/+", "/");
		}

		#endregion

		#region Create Tiles

		private void CreateTilesForCurrentZ()
		{
			CreateTilesForCurrentZ((WindowsIdentity)null);
		}

		private void CreateTilesForCurrentZ(WindowsIdentity wid)
		{
			if(this.Context == null || SourceImage == "")
			{
				return;
			}

			if(wid != null)
			{
				wid.Impersonate();
			}

			SetSizes();
			SetZoomLevelSizes();

			string fileName = SourceImage;

			int lastBackslash = fileName.LastIndexOf('\\');
			if(lastBackslash >= 0)
			{
				fileName = fileName.Substring(lastBackslash + 1);
			}

			string localFile = PhysicalTileDirectoryForCurrentImage + fileName;

			if (!System.IO.File.Exists(localFile))
			{
				localFile = OrigSourceImage;
			}

			TileGenerator imgProc = new TileGenerator(
				localFile, 
				PhysicalTileDirectoryForCurrentImage, 
				InterpolationMode, 
				Quality, 
				ZoomLevelWidth, 
				ZoomLevelHeight, 
				TileSize, 
				BufferRingWidth,
				BackColor,
				this.Context,
				this.CacheTime,
				this.Format);

			imgProc.RenderCaptionedView(ActualZ, ZoomLevel, Caption, CaptionFont, CaptionForeColor, CaptionPosition);

			try
			{
				imgProc.SaveThumbnail((int)ThumbnailHeight.Value, (int)ThumbnailWidth.Value);
			}
			catch {}

			imgProc.GetStubImage();
		}

		private string MapVirtualPath(string virtualPath, HttpContext context)
		{
			if(context != null)
			{
				return context.Server.MapPath(virtualPath);
			}

			//code executed at design time needs to read in mapped drive info from the registry to figure out how to get the physical path

			RegistryKey rootsKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\W3SVC\\Parameters\\Virtual Roots");
			if(rootsKey == null)
			{
				return "";
			}

			if(virtualPath.Substring(1).IndexOf("/") == -1)
			{
				foreach (string root in rootsKey.GetValueNames())
				{
					if (virtualPath.ToLower() == root.ToLower())
					{
						return StripRootFlags(rootsKey.GetValue(root).ToString());
					}
				}
			}
			else
			{
				virtualPath = virtualPath.Substring(1);
				string virtualRoot = virtualPath.Substring(0, virtualPath.IndexOf("/"));
				string rootPath = virtualPath.Substring(virtualPath.IndexOf("/"), virtualPath.Length - virtualPath.IndexOf("/"));
				foreach (string root in rootsKey.GetValueNames())
				{
					if ("/" + virtualRoot.ToLower() == root.ToLower())
					{
						return StripRootFlags(rootsKey.GetValue(root).ToString()) + rootPath.Replace("/", "\\");
					}
				}
			}

			// need to return the IIS root dir for this server
			return StripRootFlags(rootsKey.GetValue("/").ToString()) + virtualPath.Replace("/", "\\");
		}

		/// <summary>
		/// Returns the path portion of a registered virtual root value, dropping its trailing flags.
		/// </summary>
		/// <param name="value">the value of a registered path mapping definition</param>
		/// <returns>the physical path</returns>
		private string StripRootFlags(string value)
		{
			string[] parts = value.Split(',');
			string path = "";

			for (int i = 0; i < parts.Length - 2; i++)
			{
				path += parts[i];
			}
			return path;
		}

		#endregion

		#region IPostBackEventHandler Members

		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "ZoomChanged")
				FireZoomChangedEvent(new EventArgs());

			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "Tick")
				FireTickEvent(new EventArgs());

			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "EndPan") 
				OnMoveEnd(new EventArgs());

			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "EndMoveTo") 
				OnMoveToEnd(new EventArgs());

			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "ZoomResizePoll") 
				CheckZoomStatus();

			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "MouseEnter") 
			{
				LocationEventArgs e = PostBackHelpers.ParseLocationEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
				OnMouseEnter(e);
			}

			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "MouseLeave") 
			{
				LocationEventArgs e = PostBackHelpers.ParseLocationEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
				OnMouseLeave(e);
			}

			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "MouseUp") 
			{
				LocationEventArgs e = PostBackHelpers.ParseLocationEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
				OnMouseUp(e);
			}

			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "MouseDown") 
			{
				LocationEventArgs e = PostBackHelpers.ParseLocationEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
				OnMouseDown(e);
			}

			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "KeyUp") 
			{
				KeyEventArgs e = PostBackHelpers.ParseKeyEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
				OnKeyUp(e);
			}

			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "KeyDown") 
			{
				KeyEventArgs e = PostBackHelpers.ParseKeyEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
				OnKeyDown(e);
			}

			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "KeyPress") 
			{
				KeyEventArgs e = PostBackHelpers.ParseKeyEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
				OnKeyPress(e);
			}

			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "OnFocus") 
			{
				EventArgs e = new EventArgs();
				OnGotFocus(e);
			}

			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "OnFocusOut") 
			{
				EventArgs e = new EventArgs();
				OnLostFocus(e);
			}

			if (this.Page.Request[PostBackHelpers.EventTargetKey] == "LocationClick") 
			{
				LocationEventArgs e = PostBackHelpers.ParseLocationEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
				RaiseLocationClick(e);
			}

			if(LiveCallback.IsEventTargetingThis())
			{
				LiveCallback.ProcessPostbackEvents();
			}
		}

		#endregion

		#region ILiveControl Members

		/// <summary>
		/// Whether the interface blocks when this control raises a callback.
		/// </summary>
		[DefaultValueAttribute(false), CategoryAttribute("Behavior"), Description("Whether the interface blocks when this control raises a callback.")]
		public bool Blocking
		{
			get
			{
				return LiveCallback.Blocking;
			}
			set
			{
				LiveCallback.Blocking = value;
			}
		}

		internal bool EmbedWatermark
		{
			get
			{
				object o = ViewState["EmbedWatermark"];
				return o != null && (bool)o;
			}
			set
			{
				ViewState["EmbedWatermark"] = value;
			}
		}

		/// <summary>
		/// Controls whether or not the control issues a postback or callback.
		/// </summary>
		[DefaultValueAttribute(true), Description("Controls whether or not the control issues a postback or callback."), CategoryAttribute("Behavior")]
		public bool EnableCallback
		{
			get
			{
				return LiveCallback.EnableCallback;
			}
			set
			{
				LiveCallback.EnableCallback = value;
			}
		}

		/// <summary>
		/// Determines how unhandled exceptions are handled in a callback.
		/// </summary>
		[Description("Determines how unhandled exceptions are handled in a callback."), CategoryAttribute("Behavior"), DefaultValueAttribute(ErrorBehavior.ShowInBrowser)]
		public ErrorBehavior ErrorBehavior
		{
			get
			{
				return LiveCallback.ErrorBehavior;
			}
			set
			{
				LiveCallback.ErrorBehavior = value;
			}
		}

		/// <summary>
		/// The message that is displayed when ErrorBehavior is ShowAlert.
		/// </summary>
		[Description("The message that is displayed when ErrorBehavior is ShowAlert."), DefaultValueAttribute("Unhandled exception. Set ErrorBehavior to ShowInBrowser to see specific error information."), CategoryAttribute("Behavior")]
		public string ErrorMessage
		{
			get
			{
				return LiveCallback.ErrorMessage;
			}
			set
			{
				LiveCallback.ErrorMessage = value;
			}
		}

		/// <summary>
		/// When set to false, the other form elements are not included in the HTTP POST.
		/// </summary>
		[CategoryAttribute("Behavior"), DefaultValueAttribute(true), Description("When set to false, the other form elements are not included in the HTTP POST")]
		public bool UpdateAll
		{
			get
			{
				return LiveCallback.UpdateAll;
			}
			set
			{
				LiveCallback.UpdateAll = value;
			}
		}

		/// <summary>
		/// Set to the ID of a control which will display a message while a callback is pending.
		/// </summary>
		[DefaultValueAttribute(""), Description("Set to the ID of a control which will display a message while a callback is pending"), CategoryAttribute("Behavior")]
		public string WaitElementID
		{
			get
			{
				return LiveCallback.WaitElementID;
			}
			set
			{
				LiveCallback.WaitElementID = value;
			}
		}

		/// <summary>
		/// The message that is displayed while a callback is pending and WaitElementID is set.
		/// </summary>
		[CategoryAttribute("Behavior"), DefaultValueAttribute("Processing..."), Description("The message that is displayed while a callback is pending and WaitElementID is set")]
		public string WaitMessage
		{
			get
			{
				return LiveCallback.WaitMessage;
			}
			set
			{
				LiveCallback.WaitMessage = value;
			}
		}

		/// <summary>
		/// Determines the BrowserType.
		/// </summary>
		[
		DefaultValueAttribute(BrowserType.NotSet),
		Browsable(false)
		]
		public BrowserType BrowserType
		{
			get
			{
				return LiveCallback.BrowserType;
			}
			set
			{
				LiveCallback.BrowserType = value;
			}
		}

		/// <summary>
		/// Determines the CallbackType.
		/// </summary>
		[
		DefaultValueAttribute(CallbackType.AutoDetect),
		Browsable(false)
		]
		public CallbackType CallbackType
		{
			get
			{
				return LiveCallback.CallbackType;
			}
			set
			{
				LiveCallback.CallbackType = value;
			}
		}

		/// <summary>
		/// Use the BufferedScript stringwriter property to inject script during a callback.
		/// </summary>
		[
		Browsable(false)
		]
		public StringWriter BufferedScript
		{
			get
			{
				return LiveCallback.BufferedScript;
			}
		}

		/// <summary>
		/// Determines whether diagnostic script is displayed as code executes.
		/// </summary>
		[CategoryAttribute("Behavior"), DefaultValueAttribute(false), Description("Determines whether diagnostic script is displayed as code executes.")]
		public bool Debug
		{
			get
			{
				return LiveCallback.Debug;
			}
			set
			{
				LiveCallback.Debug = value;
			}
		}

		/// <summary>
		/// Indicates whether the current execution cycle is a callback.
		/// </summary>
		[
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
		]
		public bool IsCallback
		{
			get
			{
				return LiveCallback.IsCallback;
			}
			set
			{
				LiveCallback.IsCallback = value;
			}
		}

		private bool IsServerZooming
		{
			get
			{
				object o = ViewState["IsServerZooming"];
				if(o != null)
				{
					return (bool)o;
				}
				else
				{
					return false;
				}
			}
			set
			{
				ViewState["IsServerZooming"] = value;
			}
		}

		/// <summary>
		/// When set to true, the control's state will be maintained and live callbacks will be enabled.
		/// </summary>
		[DefaultValueAttribute(true)]
		public bool IsLive
		{
			get
			{
				return LiveCallback.IsLive;
			}
			set
			{
				LiveCallback.IsLive = value;
			}
		}

		/// <summary>
		/// Stores user defined values.
		/// </summary>
		[Browsable(false)]
		public Object Tag
		{
			get
			{
				return LiveCallback.Tag;
			}
			set
			{
				LiveCallback.Tag = value;
			}
		}

		public bool DynamicValidation
		{
			get
			{
				return this.LiveCallback.DynamicValidation;
			}
			set
			{
				LiveCallback.DynamicValidation = value;
			}
		}

		/// <summary>
		/// Refreshes the content of the control. Normally this method is used as part of live callbacks.
		/// </summary>
		public void Refresh()
		{
			LiveCallback.WriteLiveScript();
		}

		/// <summary>
		/// Returns a string suitable for use as an ajax event reference. Use this string in markup or 
		/// code to cause a callback.
		/// </summary>
		/// <param name="eventName"></param>
		/// <param name="argument"></param>
		/// <returns></returns>
		public string GetCallbackEventReference(string eventName, string argument) 
		{
			return LiveCallback.BuildBeginCallbackScript(eventName, argument);
		}

		/// <summary>
		/// Returns an object containing the view state of the control.
		/// </summary>
		/// <returns></returns>
		public object GetViewState()
		{
			return LiveCallback.InvokeSaveViewState();
		}

		/// <summary>
		/// Gets the script block which brings the client side control up to date with the server state.
		/// </summary>
		/// <returns></returns>
		public string GetScript()
		{
			string js = LiveCallback.GetAutogenScripts();

			if(DidStateChangeOnly)
			{
				js += SetVisibility();
				return js;
			}

			if(DidChangeEnableState)
			{
				js += GetEnabledStateScript();
				return js;
			}

			if(DidClearTiles)
			{
				js += RefreshCache;
			}

			if(DidNavigationChange || DidThumbnailChange)
			{
				js += GetDestroySliderArrowScript();
				js += GetDestroyWidgetsScript();
				js += GetRemoveNavPanelScript();

				if(DidPositionChange)
				{
					js += VarName + ".repositionTo(" + InternalX + "," + InternalY + ");";
				}

				if(EnableThumbnail)
				{
					js += VarName + ".reposThumbnailFrame();";
				}

				if(EnableZoomSlider)
				{
					js += GetSliderArrowScript();
				}
			}

			if(DidPositionChange)
			{
				js += VarName + ".repositionTo(" + InternalX + "," + InternalY + " );";
			}

			if(IsReinitGridRequired)
			{
				js = "";
				SetSizes();
				ClearOldTiles();
				CreateTilesForCurrentZ();

				if(DidClearTiles)
				{
					js += RefreshCache;
				}

				js += GetResetGridScript();
				js += GetResizeScript();
				js += GetTileSizeScript();
				js += GetClearGridScript();
				js += GetCreatedTilesScript();

				//clear out the createdtilesimages array
				js += "pwCreatedTiles['" + ClientID + "'] = new Array();";

				js += GetReinitGridScript();
				js += GetDestroySliderArrowScript();
				js += GetDestroyWidgetsScript();
				js += GetRemoveNavPanelScript();
				js += VarName + ".repositionTo(" + InternalX + "," + InternalY + ");";

				if(EnableThumbnail)
				{
					js += VarName + ".reposThumbnailFrame();";
				}

				js += GetServerZScript();
			}

			if(IsDestroyRequired)
			{
				js = GetDestroyScript();
			}

			return js;
		}

		/// <summary>
		/// Returns the id of the style element of the control.
		/// </summary>
		/// <returns></returns>
		public string GetScriptStyleReference()
		{
			return LiveCallback.GetStyleElementId();
		}

		/// <summary>
		/// Returns a string suitable for use as an object reference.
		/// </summary>
		/// <returns></returns>
		public string GetScriptObjectReference()
		{
			return LiveCallback.GetStyleReference();
		}

		#endregion

		#region ILiveWebControl base class methods

		internal void RestoreViewStateInternal(object savedState)
		{
			base.LoadViewState(savedState);
		}

		internal object SaveViewStateInternal()
		{
			return base.SaveViewState();
		}

		#endregion

		#region Visibility, Position

		/// <summary>
		/// When set to false, the control is rendered, but hidden.
		/// </summary>
		[
		CategoryAttribute("Behavior"),
		Description("When set to false, the control is rendered, but hidden."),
		DefaultValueAttribute(true)
		]
		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				if(value != Visible)
				{
					DidStateChangeOnly = true;
				}
				base.Visible = value;
			}
		}

		/// <summary>
		/// The absolute left position of the control in the browser.
		/// </summary>
		[Description("The absolute left position of the control in the browser"), DefaultValueAttribute(typeof(Unit), ""), CategoryAttribute("Layout"), Browsable(false)]
		public Unit Left
		{
			get
			{
				return LiveCallback.Left;
			}
			set
			{
				LiveCallback.Left = value;
			}
		}

		/// <summary>
		/// The absolute top position of the control in the browser.
		/// </summary>
		[Browsable(false), Description("The absolute top position of the control in the browser"), DefaultValueAttribute(typeof(Unit), ""), CategoryAttribute("Layout")]
		public Unit Top 
		{
			get 
			{
				return LiveCallback.Top;
			}
			set 
			{
				LiveCallback.Top = value;
			}
		}

		#endregion

		#region Client Events

		[Description("Event raised when the control is right-clicked."), CategoryAttribute("Action")]
		public event LocationEventHandler ContextMenuChanged
		{
			add { LiveCallback.AddContextMenuChangedHandler(value); }
			remove { LiveCallback.RemoveContextMenuChangedHandler(value); }
		}

		[CategoryAttribute("Action"), Description("Event raised when the control is double-clicked.")]
		public event LocationEventHandler DoubleClick
		{
			add { LiveCallback.AddDoubleClickHandler(value); }
			remove { LiveCallback.RemoveDoubleClickHandler(value); }
		}

		[CategoryAttribute("Action"), Description("Event raised when F1 is pressed while the control has focus.")]
		public event LocationEventHandler HelpRequested
		{
			add { LiveCallback.AddHelpRequestedHandler(value); }
			remove { LiveCallback.RemoveHelpRequestedHandler(value); }
		}

		[Description("Event raised when a key is down while the control has focus."), CategoryAttribute("Action")]
		public event KeyEventHandler KeyDown
		{
			add { Events.AddHandler(EventKeyDown, value); }
			remove { Events.RemoveHandler(EventKeyDown, value); }
		}

		[CategoryAttribute("Action"), Description("Event raised when a key is released while the control has focus.")]
		public event KeyEventHandler KeyUp
		{
			add { Events.AddHandler(EventKeyUp, value); }
			remove { Events.RemoveHandler(EventKeyUp, value); }
		}

		[Description("Event raised when a key is pressed while the control has focus."), CategoryAttribute("Action")]
		public event KeyEventHandler KeyPress
		{
			add { Events.AddHandler(EventKeyPress, value); }
			remove { Events.RemoveHandler(EventKeyPress, value); }
		}

		[CategoryAttribute("Action"), Description("Event raised when the mouse pointer enters the control.")]
		public event LocationEventHandler MouseEnter
		{
			add { Events.AddHandler(EventMouseEnter, value); }
			remove { Events.RemoveHandler(EventMouseEnter, value); }
		}

		[CategoryAttribute("Action"), Description("Event raised when the mouse pointer leaves the control.")]
		public event LocationEventHandler MouseLeave
		{
			add { Events.AddHandler(EventMouseLeave, value); }
			remove { Events.RemoveHandler(EventMouseLeave, value); }
		}

		[CategoryAttribute("Action"), Description("Event raised when the user clicks the mouse button on the control.")]
		public event LocationEventHandler MouseDown
		{
			add { Events.AddHandler(EventMouseDown, value); }
			remove { Events.RemoveHandler(EventMouseDown, value); }
		}

		[Description("Event raised when the user releases the mouse button on the control."), CategoryAttribute("Action")]
		public event LocationEventHandler MouseUp
		{
			add { Events.AddHandler(EventMouseUp, value); }
			remove { Events.RemoveHandler(EventMouseUp, value); }
		}

		[CategoryAttribute("Action"), Description("Event raised when the control receives focus.")]
		public event EventHandler GotFocus
		{
			add { Events.AddHandler(EventGotFocus, value); }
			remove { Events.RemoveHandler(EventGotFocus, value); }
		}

		[Description("Event raised when the control loses focus."), CategoryAttribute("Action")]
		public event EventHandler LostFocus
		{
			add { Events.AddHandler(EventLostFocus, value); }
			remove { Events.RemoveHandler(EventLostFocus, value); }
		}

		[CategoryAttribute("Action"), Description("Event raised when the control loses focus.")]
		public event LocationEventHandler LocationClick
		{
			add { Events.AddHandler(EventLocationClick, value); }
			remove { Events.RemoveHandler(EventLocationClick, value); }
		}

		private void OnMouseEnter(LocationEventArgs e)
		{
			LocationEventHandler eh = (LocationEventHandler)Events[EventMouseEnter];
			if (eh != null) eh(this, e);
		}

		private void OnMouseLeave(LocationEventArgs e)
		{
			LocationEventHandler eh = (LocationEventHandler)Events[EventMouseLeave];
			if (eh != null) eh(this, e);
		}

		private void OnMouseUp(LocationEventArgs e)
		{
			LocationEventHandler eh = (LocationEventHandler)Events[EventMouseUp];
			if (eh != null) eh(this, e);
		}

		private void OnMouseDown(LocationEventArgs e)
		{
			LocationEventHandler eh = (LocationEventHandler)Events[EventMouseDown];
			if (eh != null) eh(this, e);
		}

		private void OnKeyPress(KeyEventArgs e)
		{
			KeyEventHandler eh = (KeyEventHandler)Events[EventKeyPress];
			if (eh != null) eh(this, e);
		}

		private void OnKeyDown(KeyEventArgs e)
		{
			KeyEventHandler eh = (KeyEventHandler)Events[EventKeyDown];
			if (eh != null) eh(this, e);
		}

		private void OnKeyUp(KeyEventArgs e)
		{
			KeyEventHandler eh = (KeyEventHandler)Events[EventKeyUp];
			if (eh != null) eh(this, e);
		}

		private void OnGotFocus(EventArgs e)
		{
			EventHandler eh = (EventHandler)Events[EventGotFocus];
			if (eh != null) eh(this, e);
		}

		private void OnLostFocus(EventArgs e)
		{
			EventHandler eh = (EventHandler)Events[EventLostFocus];
			if (eh != null) eh(this, e);
		}

		internal void RaiseLocationClick(LocationEventArgs e)
		{
			LocationEventHandler eh = (LocationEventHandler)Events[EventLocationClick];
			if (eh != null) eh(this, e);
		}

		#endregion

		#endregion

		#region  Public Properties

		/// <summary>
		/// Enables configuration of the dragging frame on the thumbnail.
		/// </summary>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		CategoryAttribute("Appearance"),
		DefaultValueAttribute(""),
		Description("Enables configuration of the dragging frame on the thumbnail.")
		]
		public Style ThumbnailFrameStyle
		{
			get
			{
				if(ThumbnailFrameStorage == null)
				{
					InitThumbnailFrameStyle();
				}
				return ThumbnailFrameStorage;
			}
		}

		/// <summary>
		/// Specifies the image format of the generated tiles.
		/// </summary>
		[DefaultValueAttribute(typeof(ImageFormat), "Jpeg")]
		public ImageFormat Format
		{
			get
			{
				object o = ViewState["Format"];
				if(o != null)
				{
					return (ImageFormat)o;
				}
				return ImageFormat.Jpeg;
			}
			set
			{
				ImageFormat format = value;
				if(format == null)
				{
					format = ImageFormat.Jpeg;
				}
				ViewState["Format"] = format;
			}
		}

		/// <summary>
		/// Specifies the InterpolationMode to use when processing source images.
		/// </summary>
		[
		BrowsableAttribute(true),
		DefaultValueAttribute(InterpolationMode.Default),
		Description("Specifies the InterpolationMode to use when processing source images."),
		CategoryAttribute("Appearance")
		]
		public InterpolationMode InterpolationMode
		{
			get
			{
				object o = ViewState["InterpolationMode"];
				if(o != null)
				{
					return (InterpolationMode)o;
				}
				return InterpolationMode.Default;
			}
			set
			{
				ViewState["InterpolationMode"] = value;
			}
		}

		/// <summary>
		/// Specifies the path to the source image to display.
		/// </summary>
		[
		Editor("System.Windows.Forms.Design.FileNameEditor", typeof(UITypeEditor)),
		Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(UITypeEditor)),
		BrowsableAttribute(true),
		CategoryAttribute("Appearance"),
		DefaultValueAttribute(""),
		Description("Specifies the path to the source image to display.")
		]
		public string SourceImage
		{
			get
			{
				object o = ViewState["SourceImage"];
				if(o != null)
				{
					return (string)o;
				}
				return "";
			}
			set
			{
				if(value != "")
				{
					if(value.IndexOf(":") == -1 && !value.StartsWith("/") && this.Context != null)
					{
						string cachedPath = PhysicalTileDirectory + "\\" + GetImageKey(value) + "\\" + value;
						if(File.Exists(cachedPath))
						{
							value = cachedPath;
						}
						else
						{
							try
							{
								value = this.Context.Server.MapPath(value);
								OrigSourceImage = value;
							}
							catch
							{
								OrigSourceImage = value;
							}
						}
					}
					else
					{
						OrigSourceImage = value;
					}
					ViewState["SourceImage"] = value;
				}

				if(value != null)
				{
					if(!File.Exists(value) && value != "")
					{
						string message = "Cannot load source image at " + value + ". Set the SourceImage property to a valid path or use the LoadImage method to load a new image into the control.";
						message = message.Replace("\\", "\\\\");
						if(IsCallback)
						{
							BufferedScript.Write("alert('" + message + "');");
							return;
						}
						throw new Exception(message);
					}

					if(IsTrackingViewState && value != LastSetSourceImage && this.Context != null)
					{
						if(value == "")
						{
							IsDestroyRequired = true;
							ViewState["SourceImage"] = value;
						}
						else
						{
							LoadImage(value);
							IsReinitGridRequired = true;
							IsDestroyRequired = false;
						}
						IsImageLoadPending = false;
						return;
					}
					IsImageLoadPending = true;
				}
			}
		}

		/// <summary>
		/// Specifies the base name of the custom skin.
		/// </summary>
		[
		DefaultValueAttribute(""),
		BrowsableAttribute(true),
		CategoryAttribute("Appearance"),
		Description("Specifies the base name of the custom skin")
		]
		internal string CustomSkinName
		{
			get
			{
				object o = ViewState["CustomSkinName"];
				if(o != null)
				{
					return (string)o;
				}
				return "";
			}
			set
			{
				ViewState["CustomSkinName"] = value;
			}
		}

		internal string OrigSourceImage
		{
			get
			{
				object o = ViewState["OrigSourceImage"];
				if(o != null)
				{
					return (string)o;
				}
				return "";
			}
			set
			{
				ViewState["OrigSourceImage"] = value;
			}
		}

		internal string LastSetSourceImage
		{
			get
			{
				object o = ViewState["LastSetSourceImage"];
				if(o != null)
				{
					return (string)o;
				}
				return "";
			}
			set
			{
				ViewState["LastSetSourceImage"] = value;
			}
		}

		internal string Extension
		{
			get
			{
				object o = ViewState["Extension"];
				if(o != null)
				{
					return (string)o;
				}
				return "";
			}
			set
			{
				ViewState["Extension"] = value;
			}
		}

		/// <summary>
		/// Specifies the virtual directory in which the tiles are stored.
		/// </summary>
		[DefaultValueAttribute("PWZoomTiles")]
		public string TileDirectory
		{
			get
			{
				object o = ViewState["TileDirectory"];
				if(o != null)
				{
					return (string)o;
				}
				return DefaultTileDirectoryName;
			}
			set
			{
				ViewState["TileDirectory"] = value;
				if(IsTrackingViewState)
				{
					IsReinitGridRequired = true;
				}
			}
		}

		internal string ZoomFileName
		{
			get
			{
				object o = ViewState["ZoomFileName"];
				if(o != null)
				{
					return (string)o;
				}
				return "";
			}
			set
			{
				ViewState["ZoomFileName"] = value;
			}
		}

		internal string PhysicalTileDirectory
		{
			get
			{
				object o = ViewState["PhysicalTileDirectory"];
				if(o != null)
				{
					return (string)o;
				}
				return GetDefaultPhysicalTileDirectory();
			}
			set
			{
				ViewState["PhysicalTileDirectory"] = value;
			}
		}

		private string GetDefaultPhysicalTileDirectory()
		{
			try
			{
				string path = MapVirtualPath(TileDirectory, this.Context);
				if(path == "")
				{
					path = this.Context.Server.MapPath(TileDirectory);
				}
				return path;
			}
			catch
			{
				return "";
			}
		}

		internal string PhysicalTileDirectoryForCurrentImage
		{
			get
			{
				return PhysicalTileDirectory + "\\" + GetImageKey(SourceImage) + "\\";
			}
		}

		internal string GetImageKey(string filename)
		{
			string correctedFilename = filename;
			if(filename.IndexOf(":") > -1 || filename.StartsWith("/"))
			{
				FileInfo fi = new FileInfo(filename);
				correctedFilename = fi.Name;
			}

			if(correctedFilename.IndexOf(".") > -1)
			{
				correctedFilename = correctedFilename.Replace(".", "_");
			}

			return correctedFilename;
		}

		internal string PhysicalSourceImagePath
		{
			get
			{
				object o = ViewState["PhysicalSourceImagePath"];
				if(o != null)
				{
					return (string)o;
				}
				return "";
			}
			set
			{
				ViewState["PhysicalSourceImagePath"] = value;
			}
		}

		/// <summary>
		/// Gets the width of the source image.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public int SourceWidth
		{
			get
			{
				return InternalSourceWidth;
			}
		}

		/// <summary>
		/// Gets the height of the source image.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public int SourceHeight
		{
			get
			{
				return InternalSourceHeight;
			}
		}

		private int InternalSourceWidth
		{
			get
			{
				object o = ViewState["SourceWidth"];
				if(o != null)
				{
					return (int)o;
				}
				return 0;
			}
			set
			{
				ViewState["SourceWidth"] = value;
			}
		}

		private int InternalSourceHeight
		{
			get
			{
				object o = ViewState["SourceHeight"];
				if(o != null)
				{
					return (int)o;
				}
				return 0;
			}
			set
			{
				ViewState["SourceHeight"] = value;
			}
		}

		/// <summary>
		/// Gets the width of the image at the current zoom level.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
		public int ZoomLevelWidth
		{
			get
			{
				return InternalZoomLevelWidth;
			}
		}

		/// <summary>
		/// Gets the height of the image at the current zoom level.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int ZoomLevelHeight
		{
			get
			{
				return InternalZoomLevelHeight;
			}
		}

		private int InternalZoomLevelWidth
		{
			get
			{
				object o = ViewState["ZoomWidth"];
				if(o != null)
				{
					return (int)o;
				}
				return SourceWidth;
			}
			set
			{
				ViewState["ZoomWidth"] = value;
			}
		}

		private int InternalZoomLevelHeight
		{
			get
			{
				object o = ViewState["ZoomHeight"];
				if(o != null)
				{
					return (int)o;
				}
				return SourceHeight;
			}
			set
			{
				ViewState["ZoomHeight"] = value;
			}
		}

		/// <summary>
		/// Specifies the interval which callbacks are sent to the server to raise the AutoUpdate event.
		/// </summary>
		[
		Description("Specifies the interval which callbacks are sent to the server to raise the AutoUpdate event."),
		BrowsableAttribute(true),
		CategoryAttribute("Behavior"),
		DefaultValueAttribute(-1)
		]
		public int AutoUpdateInterval
		{
			get
			{
				object o = ViewState["AutoUpdateInterval"];
				if(o != null)
				{
					return (int)o;
				}
				return -1;
			}
			set
			{
				if(AutoUpdateInterval != value)
				{
					ViewState["AutoUpdateInterval"] = value;
					if(IsTrackingViewState)
					{
						if(AutoUpdateInterval > 0)
						{
							WriteStartTimer();
							WriteTimerInterval();
							return;
						}
						WriteStopTimer();
					}
				}
			}
		}

		/// <summary>
		/// Specifies a url uniquely identifying the state of the control.
		/// </summary>
		[
		Description("Specifies a url uniquely identifying the state of the control."),
		EditorBrowsable(EditorBrowsableState.Never),
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		DefaultValue(""),
		CategoryAttribute("Misc")
		]
		public string BookmarkUrl
		{
			get
			{
				return GetBookmarkUrl();
			}
			set
			{
				LoadBookmarkUrl(value);
				if(IsTrackingViewState)
				{
					MarkBookmarkChanged();
				}
			}
		}

		/// <summary>
		/// Specifies the size of the buffer ring around the viewable image area, in tiles.
		/// </summary>
		[
		Description("Specifies the size of the buffer ring around the viewable image area."),
		BrowsableAttribute(true),
		DefaultValueAttribute(2),
		CategoryAttribute("Behavior")
		]
		public int BufferRingWidth
		{
			get
			{
				object o = ViewState["BufferRingWidth"];
				if(o != null)
				{
					return (int)o;
				}
				return 1;
			}
			set
			{
				int width = value;
				if(width <= 0)
					width = 0;

				ViewState["BufferRingWidth"] = width;
				if(IsTrackingViewState)
				{
					MarkTileSizeChanged();
				}
			}
		}

		/// <summary>
		/// Specifies whether or not the compass navigation aid shows up. Visible by default
		/// </summary>
		[
		Description("Specifies whether or not the navigation compass is displayed."),
		BrowsableAttribute(true),
		DefaultValueAttribute(true),
		CategoryAttribute("Appearance")
		]
		public bool EnableCompass
		{
			get
			{
				object o = ViewState["EnableCompass"];
				if(o == null)
				{
					return true;
				}
				else
				{
					return (bool)o;
				}
			}
			set
			{
				ViewState["EnableCompass"] = value;

				if(IsTrackingViewState)
				{
					MarkCompassChanged();
				}
			}
		}

		/// <summary>
		/// Determines whether or not the magnifying glass is displayed
		/// </summary>
		[
		CategoryAttribute("Appearance"),
		BrowsableAttribute(true),
		DefaultValueAttribute(true),
		Description("Specifies whether or no the magnifying glass is displayed.")
		]
		public bool EnableMagnifier
		{
			get
			{
				object o = ViewState["EnableMagnifier"];
				if(o == null)
				{
					return true;
				}
				else
				{
					return (bool)o;
				}
			}
			set
			{
				ViewState["EnableMagnifier"] = value;

				if(IsTrackingViewState)
				{
					MarkMagnifierChanged();
				}
			}
		}

		/// <summary>
		/// Determines whether or not the navigation thumbnail shows up.
		/// </summary>
		[
		CategoryAttribute("Appearance"),
		Description("Specifies whether or not the thumbnail navigator is displayed."),
		BrowsableAttribute(true),
		DefaultValueAttribute(true)
		]
		public bool EnableThumbnail
		{
			get
			{
				object o = ViewState["EnableThumbnail"];
				if(o == null)
				{
					return true;
				}
				else
				{
					return (bool)o;
				}
			}
			set
			{
				ViewState["EnableThumbnail"] = value;

				if(IsTrackingViewState)
				{
					MarkThumbnailChanged();
				}
			}
		}

		/// <summary>
		/// Determines whether or not the zoom slider is rendered or not.
		/// </summary>
		[
		DefaultValueAttribute(true),
		Description("Specifies whether or not the zoom slider is displayed."),
		CategoryAttribute("Appearance"),
		BrowsableAttribute(true)
		]
		public bool EnableZoomSlider
		{
			get
			{
				object o = ViewState["EnableZoomSlider"];
				if(o == null)
				{
					return true;
				}
				else
				{
					return (bool)o;
				}
			}
			set
			{
				ViewState["EnableZoomSlider"] = value;

				if(IsTrackingViewState)
				{
					MarkZoomSliderChanged();
				}
			}
		}

		/// <summary>
		/// Specifies the amount of time (in minutes) that source images are cached.
		/// </summary>
		[
		BrowsableAttribute(true),
		CategoryAttribute("Behavior"),
		DefaultValueAttribute(5),
		Description("Specifies the amount of time (in minutes) that source images are cached.")
		]
		public int CacheTime
		{
			get
			{
				object o = ViewState["CacheTime"];
				if(o != null)
				{
					return (int)o;
				}
				return 5;
			}
			set
			{
				ViewState["CacheTime"] = value;
			}
		}

		/// <summary>
		/// Specifies whether the nav panel will be rendered horizontally or vertically.
		/// </summary>
		[
		BrowsableAttribute(true),
		Description("Specifies the layout of the navigation elements."),
		CategoryAttribute("Appearance"),
		DefaultValueAttribute(LayoutType.Horizontal)
		]
		public LayoutType NavigationLayout
		{
			get
			{
				object o = ViewState["NavigationLayout"];
				if(o != null)
				{
					return (LayoutType)o;
				}
				return LayoutType.Horizontal;
			}
			set
			{
				if(value != NavigationLayout && IsTrackingViewState)
				{
					DidNavigationChange = true;
				}
				ViewState["NavigationLayout"] = value;
			}
		}

		/// <summary>
		/// Specifies where the nav panel will be rendered inside the control.
		/// </summary>
		[
		BrowsableAttribute(true),
		Description("Specifies the position of the navigation elements."),
		CategoryAttribute("Appearance"),
		DefaultValueAttribute(DockPosition.BottomLeft)
		]
		public DockPosition NavigationPosition
		{
			get
			{
				object o = ViewState["NavigationPosition"];
				if(o != null)
				{
					return (DockPosition)o;
				}
				return DockPosition.BottomLeft;
			}
			set
			{
				if(value != NavigationPosition && IsTrackingViewState)
				{
					DidNavigationChange = true;
				}
				ViewState["NavigationPosition"] = value;
			}
		}

		/// <summary>
		/// Specifies the character that can be pressed to pan the image down.
		/// </summary>
		[
		DefaultValueAttribute('('),
		CategoryAttribute("Behavior"),
		BrowsableAttribute(true),
		Description("Specifies the keyboard character which can be used to pan the image down.")
		]
		public char PanDownShortcut
		{
			get
			{
				object o = ViewState["PanDownShortcut"];
				if(o != null)
				{
					return (char)o;
				}
				return '(';
			}
			set
			{
				ViewState["PanDownShortcut"] = value;
				if(IsTrackingViewState)
				{
					WritePanDownShortcut();
				}
			}
		}

		/// <summary>
		/// Specifies the character that can be pressed to pan the image left.
		/// </summary>
		[
		BrowsableAttribute(true),
		Description("Specifies the keyboard character which can be used to pan the image left."),
		DefaultValueAttribute('%'),
		CategoryAttribute("Behavior")
		]
		public char PanLeftShortcut
		{
			get
			{
				object o = ViewState["PanLeftShortcut"];
				if(o != null)
				{
					return (char)o;
				}
				return '%';
			}
			set
			{
				ViewState["PanLeftShortcut"] = value;
				if(IsTrackingViewState)
				{
					WritePanLeftShortcut();
				}
			}
		}

		/// <summary>
		/// Specifies the character that can be pressed to pan the image right.
		/// </summary>
		[
		BrowsableAttribute(true),
		CategoryAttribute("Behavior"),
		DefaultValueAttribute('\''),
		Description("Specifies the keyboard character which can be used to pan the image right.")
		]
		public char PanRightShortcut
		{
			get
			{
				object o = ViewState["PanRightShortcut"];
				if(o != null)
				{
					return (char)o;
				}
				return '\'';
			}
			set
			{
				ViewState["PanRightShortcut"] = value;
				if(IsTrackingViewState)
				{
					WritePanRightShortcut();
				}
			}
		}

		/// <summary>
		/// Specifies the character that can be pressed to pan the image up.
		/// </summary>
		[
		Description("Specifies the keyboard character which can be used to pan the image up."),
		DefaultValueAttribute('&'),
		BrowsableAttribute(true),
		CategoryAttribute("Behavior")
		]
		public char PanUpShortcut
		{
			get
			{
				object o = ViewState["PanUpShortcut"];
				if(o != null)
				{
					return (char)o;
				}
				return '&';
			}
			set
			{
				ViewState["PanUpShortcut"] = value;
				if(IsTrackingViewState)
				{
					WritePanUpShortcut();
				}
			}
		}

		/// <summary>
		/// Sets the quality of the tiles that are generated.
		/// </summary>
		[
		CategoryAttribute("Appearance"),
		DefaultValueAttribute(60),
		Description("Specifies the the quality to use when processing image tiles."),
		BrowsableAttribute(true)
		]
		public int Quality
		{
			get
			{
				object o = ViewState["Quality"];
				if(o != null)
				{
					return (int)o;
				}
				return 60;
			}
			set
			{
				ViewState["Quality"] = value;
			}
		}

		/// <summary>
		/// Toggles showing gridlines separating tiles.
		/// </summary>
		[
		BrowsableAttribute(true),
		CategoryAttribute("Appearance"),
		DefaultValueAttribute(false),
		Description("Specifies whether or not to display gridlines between image tiles.")
		]
		public bool ShowGridlines
		{
			get
			{
				object o = ViewState["ShowGridlines"];
				if(o == null)
				{
					return false;
				}
				return (bool)o;
			}
			set
			{
				ViewState["ShowGridlines"] = value;

				if(IsTrackingViewState)
				{
					MarkGridlinesChanged();
				}
			}
		}

		/// <summary>
		/// When true, the control will snap to the grid upon move end
		/// </summary>
		[
		BrowsableAttribute(true),
		DefaultValueAttribute(false),
		Description("Specifies whether or not the image should reposition on the gridlines when a move operation completes."),
		CategoryAttribute("Behavior")
		]
		public bool SnapToGrid
		{
			get
			{
				object o = ViewState["SnapToGrid"];
				if(o == null)
				{
					return false;
				}
				return (bool)o;
			}
			set
			{
				ViewState["SnapToGrid"] = value;

				if(IsTrackingViewState)
				{
					WriteSnapToGridScript();
				}
			}
		}

		/// <summary>
		/// Sets the skin which is used to style the navigation elements.
		/// </summary>
		[
		BrowsableAttribute(false),
		EditorBrowsableAttribute(EditorBrowsableState.Never),
		Description("Specifies the skin to use for displaying navigation elements."),
		CategoryAttribute("Appearance"),
		DefaultValueAttribute(SkinType.Standard)
		]
		public SkinType SkinType
		{
			get
			{
				object o = ViewState["SkinType"];
				if(o != null)
				{
					return (SkinType)o;
				}
				return SkinType.Standard;
			}
			set
			{
				ViewState["SkinType"] = value;

				if(IsTrackingViewState)
				{
					MarkSkinChanged();
				}
			}
		}

		/// <summary>
		/// When true, the control will not pan past the edge of the image.
		/// </summary>
		[
		Description("Specifies whether or not the user is still able to pan once the image has reached the edge of the viewer."),
		BrowsableAttribute(true),
		DefaultValueAttribute(true),
		CategoryAttribute("Behavior")
		]
		public bool StopOnEdge
		{
			get
			{
				object o = ViewState["StopOnEdge"];
				if(o == null)
				{
					return true;
				}
				return (bool)o;
			}
			set
			{
				ViewState["StopOnEdge"] = value;

				if(IsTrackingViewState)
				{
					WriteStopOnEdgeScript();
				}
			}
		}

		/// <summary>
		/// Specifies the number of pixels that each tile should be to render the image at a satisfactory performance rate. 
		/// Greater tile sizes equates to less memory used on the web host machine and memory used by the browser to render
		/// the image as it is being panned, but at the cost of requesting larger chunks of data from the server. Too many
		/// tiny little tiles will also have a dramatic impact on how fast and smooth panning occurs. Default
		/// is 150 pixels.
		/// </summary>
		[
		CategoryAttribute("Behavior"),
		BrowsableAttribute(true),
		DefaultValueAttribute(150),
		Description("Specifies the default tile size (both height and width, as all tiles are square).")
		]
		public int TileSize
		{
			get
			{
				object o = ViewState["TileSize"];
				if(o != null)
				{
					return (int)o;
				}
				return 150;
			}
			set
			{
				if(IsTrackingViewState && value != this.TileSize)
				{
					IsReinitGridRequired = true;
				}
				ViewState["TileSize"] = value;

				if(IsTrackingViewState)
				{
					WriteTileSize();
				}
			}
		}

		/// <summary>
		/// Specifies the keystroke that can be used to toggle into and out of magnifying mode, if enabled.
		/// </summary>
		[
		BrowsableAttribute(true),
		CategoryAttribute("Behavior"),
		DefaultValueAttribute('M'),
		Description("Specifies the keyboard character which can be used to toggle magnification mode.")
		]
		public char ToggleMagnifierShortcut
		{
			get
			{
				object o = ViewState["ToggleMagnifierShortcut"];
				if(o != null)
				{
					return (char)o;
				}
				return 'M';
			}
			set
			{
				ViewState["ToggleMagnifierShortcut"] = value;
				if(IsTrackingViewState)
				{
					WriteToggleMagnifierShortcut();
				}
			}
		}
        
		/// <summary>
		/// Gets/sets the thumbnail height
		/// </summary>
		[
		DefaultValueAttribute(typeof(Unit), "0px"),
		CategoryAttribute("Appearance")
		]
		public Unit ThumbnailHeight
		{
			get 
			{
				object stuff = ViewState["ThumbnailHeight"];
				if(stuff != null)
				{
					return (Unit)stuff;
				}
				else
				{
					return new Unit(0);
				}
			}
			set
			{
				Unit v = value;
				if(v.IsEmpty || v.Value <= 0)
				{
					v = new Unit("0px");
				}
				
				if(v.Value != ThumbnailHeight.Value && IsTrackingViewState)
				{
					if(v.Value > 0)
					{
						ThumbnailWidth = new Unit(0);
					}
					DidThumbnailChange = true;
				}

				this.ViewState["ThumbnailHeight"] = v;
			}
		}

		/// <summary>
		/// Gets/sets the thumbnail width
		/// </summary>
		[
		DefaultValueAttribute(typeof(Unit), "0px"),
		CategoryAttribute("Appearance")
		]
		public Unit ThumbnailWidth
		{
			get
			{
				object stuff = ViewState["ThumbnailWidth"];
				if(stuff != null)
				{
					return (Unit)stuff;
				}
				else
				{
					return new Unit(0);
				}
			}
			set
			{
				Unit v = value;
				if(v.IsEmpty || v.Value <= 0)
				{
					v = new Unit("0px");
				}
                
				if(v.Value != ThumbnailWidth.Value && IsTrackingViewState)
				{
					if(v.Value > 0)
					{
						ThumbnailHeight = new Unit(0);
					}
					DidThumbnailChange = true;
				}

				this.ViewState["ThumbnailWidth"] = v;
			}
		}

		/// <summary>
		/// Gets/sets the text that is rendered on the image.
		/// </summary>
		public string Caption
		{
			get
			{
				object o = ViewState["Caption"];
				if(o != null)
				{
					return (string)o;
				}
				return "";
			}
			set
			{
				ViewState["Caption"] = value;
			}
		}
        
		/// <summary>
		/// Gets the font attributes of the caption.
		/// </summary>
		[
		PersistenceMode(PersistenceMode.Attribute),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		NotifyParentProperty(true)
		]
		public FontInfo CaptionFont
		{
			get
			{
				if(captionStyle == null)
				{
					captionStyle = new Style(ViewState);
				}
				return captionStyle.Font;
			}
		}

		/// <summary>
		/// Gets/Sets the position of the caption on the image.
		/// </summary>
		public DockPosition CaptionPosition
		{
			get
			{
				object o = ViewState["CaptionPosition"];
				if(o != null)
				{
					return (DockPosition)o;
				}
				else
				{
					return DockPosition.BottomCenter;
				}
			}
			set
			{
				ViewState["CaptionPosition"] = value;
			}
		}

		/// <summary>
		/// Gets/Set the ForeColor of the caption.
		/// </summary>
		public Color CaptionForeColor
		{
			get
			{
				object o = ViewState["CaptionForeColor"];
				if(o != null)
				{
					return (Color)o;
				}
				else
				{
					return Color.White;
				}
			}
			set
			{
				ViewState["CaptionForeColor"] = value;
			}
		}

		/// <summary>
		/// Gets/sets the X position of the image within the viewer.
		/// </summary>
		[
		CategoryAttribute("Behavior"),
		BrowsableAttribute(true),
		DefaultValueAttribute(0),
		Description("Gets/sets the X position of the image within the viewer.")
		]
		public int PanX
		{
			get
			{
				return InternalX * -1;
			}
			set
			{
				InternalX = value * -1;
			}
		}

		internal int InternalX
		{
			get
			{
				object o = ViewState["X"];
				if(o != null)
				{
					return (int)o;
				}
				return 0;
			}
			set
			{
				if(value != InternalX && IsTrackingViewState)
				{
					DidPositionChange = true;
				}

				ViewState["X"] = value;
			}
		}

		/// <summary>
		/// Gets/sets the Y position of the image within the viewer.
		/// </summary>
		[
		BrowsableAttribute(true),
		CategoryAttribute("Behavior"),
		DefaultValueAttribute(0),
		Description("Gets/sets the Y position of the image within the viewer.")
		]
		public int PanY
		{
			get
			{
				return InternalY * -1;
			}
			set
			{
				InternalY = value * -1;
			}
		}

		internal int InternalY
		{
			get
			{
				object o = ViewState["Y"];
				if(o != null)
				{
					return (int)o;
				}
				return 0;
			}
			set
			{
				if(value != InternalY && IsTrackingViewState)
				{
					DidPositionChange = true;
				}

				ViewState["Y"] = value;
			}
		}

		/// <summary>
		/// Gets/sets the zoom level of the image within the viewer.
		/// </summary>
		[
		BrowsableAttribute(true),
		Description("Gets/sets the zoom level of the image within the viewer."),
		CategoryAttribute("Behavior"),
		DefaultValueAttribute(0)
		]
		public int ZoomLevel
		{
			get
			{
				object o = ViewState["Z"];
				if(o != null)
				{
					return (int)o;
				}
				return 0;
			}
			set
			{
				int level = 0;
				if(value < ZMinimum)
				{
					level = ZMinimum;
				}
				else if(value > ZMaximum)
				{
					level = ZMaximum;
				}
				else
				{
					level = value;
				}

				if(level != ZoomLevel)
				{
					ViewState["Z"] = level;
					if(IsTrackingViewState)
					{
						IsReinitGridRequired = true;
					}
				}
			}
		}
        
		private int BackdoorZ
		{
			set
			{
				ViewState["Z"] = value;
			}
		}

		private int BackdoorY
		{
			set
			{
				ViewState["Y"] = value;
			}
		}

		private int BackdoorX
		{
			set
			{
				ViewState["X"] = value;
			}
		}

		/// <summary>
		/// Specifies the character that can be pressed to zoom in.
		/// </summary>
		[
		BrowsableAttribute(true),
		Description("Specifies the keyboard character which can be used to zoom in."),
		CategoryAttribute("Behavior"),
		DefaultValueAttribute('¼')
		]
		public char ZoomInShortcut
		{
			get
			{
				object o = ViewState["ZoomInShortcut"];
				if(o != null)
				{
					return (char)o;
				}
				return '¼';
			}
			set
			{
				ViewState["ZoomInShortcut"] = value;
				if(IsTrackingViewState)
				{
					WriteZoomInShortcut();
				}
			}
		}

		/// <summary>
		/// Specifies the character that can be pressed to zoom out.
		/// </summary>
		[
		DefaultValueAttribute('¾'),
		CategoryAttribute("Behavior"),
		Description("Specifies the keyboard character which can be used to zoom out."),
		BrowsableAttribute(true)
		]
		public char ZoomOutShortcut
		{
			get
			{
				object o = ViewState["ZoomOutShortcut"];
				if(o != null)
				{
					return (char)o;
				}
				return '¾';
			}
			set
			{
				ViewState["ZoomOutShortcut"] = value;
				if(IsTrackingViewState)
				{
					WriteZoomOutShortcut();
				}
			}
		}

		private int ZIncrement
		{
			get
			{
				object o = ViewState["ZIncrement"];
				if(o != null)
				{
					return (int)o;
				}
				return 5;
			}
			set
			{
				ViewState["ZIncrement"] = value;
			}
		}

		private int ZMinimum
		{
			get
			{
				object o = ViewState["ZMinimum"];
				if(o != null)
				{
					return (int)o;
				}
				return 0;
			}
			set
			{
				ViewState["ZMinimum"] = value;
			}
		}

		private int ZMaximum
		{
			get
			{
				object o = ViewState["ZMaximum"];
				if(o != null)
				{
					return (int)o;
				}
				return 100;
			}
			set
			{
				ViewState["ZMaximum"] = value;
			}
		}

		private int ActualZ
		{
			get
			{
				object o = ViewState["ActualZ"];
				if(o != null)
				{
					return (int)o;
				}
				return ActualZMinimum;
			}
			set
			{
				if(value > ActualZMaximum)
				{
					ViewState["ActualZ"] = ActualZMaximum;
					return;
				}
				ViewState["ActualZ"] = value;
			}
		}

		private int ActualZMinimum
		{
			get
			{
				object o = ViewState["ActualZMinimum"];
				if(o != null)
				{
					return (int)o;
				}
				return 0;
			}
			set
			{
				ViewState["ActualZMinimum"] = value;
			}
		}

		private int ActualZMaximum
		{
			get
			{
				object o = ViewState["ActualZMaximum"];
				if(o != null)
				{
					return (int)o;
				}
				return 100;
			}
			set
			{
				ViewState["ActualZMaximum"] = value;
			}
		}

		protected string MagnifierVarName
		{
			get
			{
				return this.VarName + "_magnifier";
			}
		}

		protected string CompassVarName
		{
			get
			{
				return this.VarName + "_compass";
			}
		}

		protected string SliderVarName
		{
			get
			{
				return this.VarName + "_slider";
			}
		}

		protected string ThumbnailVarName
		{
			get
			{
				return this.VarName + "_thumbnail";
			}
		}

		protected string VarName
		{
			get
			{
				return this.ClientID + "_obj";
			}
		}
		
		protected string ContainerID
		{
			get
			{
				return this.ClientID + "_Container";
			}
		}

		protected string InitFunction
		{
			get
			{
				return "libinit_" + ContainerID;
			}
		}

		protected string DefaultTileDirectoryName
		{
			get
			{
				return "PWZoomTiles";
			}
		}

		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				return HtmlTextWriterTag.Div;
			}
		}

		internal ZoomDesigner Designer
		{
			get
			{
				return designer;
			}

			set
			{
				designer = value;
			}
		}

		#endregion

		#region  Zoom calculations

		private void SetSizes()
		{
			if(SourceImage != "")
			{
				if (this.SourceWidth == 0 || this.SourceHeight == 0)
				{
					this.LoadImage(this.SourceImage);
				}
			}

			double widthDiff = Width.Value - SourceWidth;
			double minZoomWidth = (widthDiff / SourceWidth) * 100;
			
			double heightDiff = Height.Value - SourceHeight;
			double minZoomHeight = (heightDiff / SourceHeight) * 100;

			double differenceToAcceptWidth = 100 + minZoomWidth;
			double differenceToAcceptHeight = 100 + minZoomHeight;

			int actualMime = (int)Math.Floor(Math.Min(differenceToAcceptWidth, differenceToAcceptHeight));

			ActualZMinimum = actualMime;
			if (ActualZMinimum > ActualZMaximum)
			{
				ActualZMaximum = ActualZMinimum + 100;
			}

			//calculate the actual zoom based on the width constraints
			ComputeNewActualZ();
			RecalculateThumbnailBoundaryDimensions();
		}

		private void ComputeNewRelativeZ()
		{
			double actualRatio = (ActualZMaximum - ActualZMinimum) * 1d / ((ActualZ - ActualZMinimum) * 1d);
			double relative = (ZMaximum - ZMinimum) / (actualRatio * 1d);
			BackdoorZ = RoundZ(Math.Round(ZMinimum + relative));
		}

		private void ComputeNewActualZ()
		{
			if(ZoomLevel <= 0)
			{
				ActualZ = ActualZMinimum;
				return;
			}

			double normalRatio = (ZMaximum - ZMinimum) * 1d / (ZoomLevel * 1d);
			double levelOffset = (ActualZMaximum - ActualZMinimum) * 1d / (normalRatio * 1d);
			ActualZ = (int)Math.Round(ActualZMinimum + levelOffset);
		}

		private void RecalculateThumbnailBoundaryDimensions()
		{
			int height = (int)ThumbnailHeight.Value;
			int width = (int)ThumbnailWidth.Value;

			//assume 56 thumbnail height if otherwise not set
			if(height == 0 && width == 0)
			{
				height = 56;
			}

			double scaledHeight = SourceHeight / (height * 1d);
			double scaledWidth = SourceWidth / (width * 1d);
			double zoomLevel = 0;

			if(ThumbnailHeight.Value > 0 && ThumbnailWidth.Value == 0)
			{
				zoomLevel = scaledHeight;
			}
			else if(ThumbnailWidth.Value > 0 && ThumbnailHeight.Value == 0)
			{
				zoomLevel = scaledWidth;
			}
			else if(ThumbnailHeight.Value == 0 && ThumbnailWidth.Value == 0)
			{
				zoomLevel = scaledHeight;
			}
			else
			{
				zoomLevel = Math.Min(scaledHeight, scaledWidth);
			}

			if(SourceImage != "")
			{
				ViewState["ThumbnailHeight"] = new Unit((int)Math.Round(SourceHeight * 1d / zoomLevel));
				ViewState["ThumbnailWidth"] = new Unit((int)Math.Round(SourceWidth * 1d / zoomLevel));
			}
		}

		#endregion

		#region  Public Methods

		/// <summary>
		/// Sets the image for this instance of the control to use.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="name"></param>
		public void LoadImage(byte[] data, string name)
		{
			if(name.IndexOf(".") == -1)
			{
				name = name + "." + Format.ToString().ToLower();
			}

			string filename = PhysicalTileDirectory + "\\" + GetImageKey(name) + "\\" + name;
			FileInfo fi = new FileInfo(filename);

			try
			{
				if(!Directory.Exists(fi.DirectoryName))
				{
					Directory.CreateDirectory(fi.DirectoryName);
				}
			}
			catch
			{
				throw new Exception("Unable to create the TileDirectory at '" + 
					fi.DirectoryName + "'. Make sure the ASPNET account under Windows XP or Network Service under Windows Server has write access to the folder '" + 
					this.Context.Server.MapPath("") + "'. If your tile directory is a virtual directory mapped to a network share, be sure that your application context has been granted read/write access to the shared resource.");
			}

			if(!File.Exists(fi.FullName))
			{
				FileStream fs = File.Create(fi.FullName);
				BufferedStream bs = new BufferedStream(fs);
				bs.Write(data, 0, data.Length);
				bs.Close();
				fs.Close();
			}

			ViewState["SourceImage"] = fi.Name;

			//save original source image path..
			PhysicalSourceImagePath = fi.FullName;

			//save correct extension
			Extension = TileGenerator.GetFormatExtension(Format);

			System.Drawing.Image bmp = PostBackHelpers.LoadBitmap(fi.FullName);

			InternalSourceWidth = bmp.Width;
			InternalSourceHeight = bmp.Height;

			SetSizes();

			//clean cache of the previous image
			if(LastSetSourceImage != "" && LastSetSourceImage != SourceImage && this.AutoClearTiles)
			{
				DeleteTileCacheHandler deleteTiles = new DeleteTileCacheHandler(DeleteTileCache);
				deleteTiles.BeginInvoke(LastSetSourceImage, null, null);
			}

			LastSetSourceImage = SourceImage;
			// A callback's reply then draws the new image's tiles and thumbnail.
			if(IsTrackingViewState)
			{
				IsReinitGridRequired = true;
			}
			ThumbnailHeight = new Unit(0);
			ThumbnailWidth = new Unit(0);

			bmp.Dispose();
		}

		/// <summary>
		/// Sets the image for this instance of the control to use.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="name"></param>
		public void LoadImage(Stream data, string name)
		{
			BufferedStream bs = new BufferedStream(data);
			byte[] buff = new byte[bs.Length];
			bs.Read(buff, 0, buff.Length);

			try
			{
				LoadImage(buff, name);
			}
			finally
			{
				bs.Close();
				data.Close();
			}
		}

		/// <summary>
		/// Sets the image for this instance of the control to use.
		/// </summary>
		/// <param name="data"></param>
		public void LoadImage(FileStream data)
		{
			LoadImage((Stream)data, (new FileInfo(data.Name)).Name);
		}

		/// <summary>
		/// Sets the image for this instance of the control to use.
		/// </summary>
		public void LoadImage(string imagePath)
		{
			if(SourceImage == "")
			{
				SourceImage = imagePath;
			}

			LoadImage(new FileStream(imagePath, FileMode.Open, FileAccess.Read));
		}
		
		/// <summary>
		/// Causes the image to pan at a default speed of 10.
		/// </summary>
		/// <param name="angle"></param>
		public void BeginPan(int angle)
		{
			BeginPan(angle, 10);
		}
		
		/// <summary>
		/// Causes the image to pan in the direction specificed, applying the specified amount of coasting pressure.
		/// The greater the speed (coasting pressure), the faster and longer the image will pan.
		/// </summary>
		/// <param name="angle">The angle in degrees to pan towards.</param>
		/// <param name="speed">A coasting pressure value.</param>
		public void BeginPan(int angle, int speed)
		{
			StartCoast(angle, speed);
		}

		/// <summary>
		/// Pans the image to the point (<paramref name="x"/>, <paramref name="y"/>).
		/// </summary>
		/// <param name="x">The absolute x coordinate of a point on the image.</param>
		/// <param name="y">The absolute y coordinate of a point on the image.</param>
		public void BeginMoveTo(int x, int y)
		{
			BeginMoveTo(x, y, -1, -1);  
		}
		
		/// <summary>
		/// Moves to the specified <paramref name="x"/> coordinate  and <paramref name="y"/> coordinate, at the
		/// specified <paramref name="speed"/>.
		/// </summary>
		/// <param name="x">The absolute x coordinate of the upper left corner of the viewer.</param>
		/// <param name="y">The absolute y coordinate of the upper left corner of the viewer.</param>
		/// <param name="speed">The speed to use in out of 100. The greater the number, the faster the movement.</param>
		public void BeginMoveTo(int x, int y, int speed)
		{
			BeginMoveTo(x, y, speed, -1);  
		}
		
		/// <summary>
		/// Moves to the specified <paramref name="x"/> coordinate and <paramref name="y"/> coordinate, at the
		/// specified <paramref name="speed"/> and starts slowing at every 
		/// <paramref name="acceleration"/> pixels.
		/// </summary>
		/// <param name="x">The absolute x coordinate of the upper left corner of the viewer.</param>
		/// <param name="y">The absolute y coordinate of the upper left corner of the viewer.</param>
		/// <param name="speed">The speed to use in out of 100. The greater the number, the faster the movement.</param>
		/// <param name="acceleration">The deceleration rate. The smaller the number, the sooner the image will slow 
		/// as it gets closer to its destination</param>
		public void BeginMoveTo(int x, int y, int speed, int acceleration)
		{
			BackdoorX = x;
			BackdoorY = y;
			
			StartSlide(x, y, speed, acceleration);
		}

		public void Reset()
		{
			MarkPositionChanged();
		}

		/// <summary>
		/// Stops the pan.
		/// </summary>
		public void StopMove()
		{
			WriteStopMove();
		}

		/// <summary>
		/// Zooms the image in by the current ZIncrement value.
		/// </summary>
		public void ZoomIn()
		{
			ZoomIn(ZoomLevel + ZIncrement);
		}
		
		/// <summary>
		/// Zooms to the specified <paramref name="percentage"/>, where 0 zooms out the image as much as possible
		/// and 100 zooms in as much as possible. The value is snapped to the nearest zoom increment.
		/// </summary>
		/// <param name="percentage"></param>
		public void ZoomIn(int percentage)
		{
			ZoomLevel = RoundZ((double)percentage);
		}
		
		/// <summary>
		/// Zooms out the image by the current ZIncrement value.
		/// </summary>
		public void ZoomOut()
		{
			ZoomOut(ZoomLevel - ZIncrement);
		}
		
		/// <summary>
		/// Zooms to the specified <paramref name="percentage"/>, where 0 zooms out the image as much as possible
		/// and 100 zooms in as much as possible. The value is snapped to the nearest zoom increment.
		/// </summary>
		/// <param name="percentage"></param>
		public void ZoomOut(int percentage)
		{
			ZoomLevel = RoundZ((double)percentage);
		}

		private int RoundZ(double z)
		{
			//loop through standard zoom percentages, and when within half an increment of one,
			//snap to that value
			for(int i = ZMinimum; i <= ZMaximum; i += this.ZIncrement)
			{
				if(z == i)
				{
					return i;
				}
				if(Math.Abs(z - i) <= this.ZIncrement / 2d)
				{
					return i;
				}
			}
			return ZMaximum;
		}

		#endregion

		#region Server Events

		/// <summary>
		/// Fires on the server when a pan operation ends.
		/// </summary>
		public event EventHandler EndPan
		{
			add { Events.AddHandler(EventMoveEnd, value); }
			remove { Events.RemoveHandler(EventMoveEnd, value); }
		}

		private void OnMoveEnd(EventArgs e)
		{
			EventHandler eh = (EventHandler)Events[EventMoveEnd];
			if (eh != null) eh(this,e);
		}

		/// <summary>
		/// Fires on the server in response to a movement end callback.
		/// </summary>
		public event EventHandler EndMoveTo
		{
			add { Events.AddHandler(EventMoveToEnd, value); }
			remove { Events.RemoveHandler(EventMoveToEnd, value); }
		}

		private void OnMoveToEnd(EventArgs e)
		{
			EventHandler eh = (EventHandler)Events[EventMoveToEnd];
			if (eh != null) eh(this,e);
		}

		/// <summary>
		/// Fires on the server in response to a zoom changed callback.
		/// </summary>
		public event EventHandler ZoomChanged
		{
			add { Events.AddHandler(EventZoomChanged, value); }
			remove { Events.RemoveHandler(EventZoomChanged, value); }
		}

		/// <summary>
		/// Sends the client the script to display the tiles of the new zoom level.
		/// </summary>
		private void WriteZoomCompleted()
		{
			WriteCreatedTiles();
			BufferedScript.Write(VarName + ".stopZoomPolling();");
			BufferedScript.Write(GetResetGridScript());
			BufferedScript.Write(GetReinitGridScript());
			BufferedScript.Write(VarName + ".repositionTo(" + InternalX + "," + InternalY + ");");
			if(EnableThumbnail)
			{
				BufferedScript.Write(VarName + ".reinitThumbnailFrameSize();");
			}
			RefreshSliderArrow();
			BufferedScript.Write(VarName + ".adjustUI();");
			BufferedScript.Write("if(" + VarName + ".isProgressIconShown())" + VarName + ".hideProgressIcon();");
			BufferedScript.Write(VarName + ".reposThumbnailFrame();");
			BufferedScript.Write(GetServerZScript());
		}

		private void ResetKvps()
		{
			this.IsReinitGridRequired = false;
			this.DidThumbnailChange = false;
			this.DidPositionChange = false;
			this.DidNavigationChange = false;
		}

		internal string GetSliderArrowScript()
		{
			return VarName + ".createSliderArrow('" + this.NavigationLayout.ToString().ToLower() + "');";
		}

		internal void WriteSliderArrowScript()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(GetSliderArrowScript());
		}

		internal string GetDestroySliderArrowScript()
		{
			return VarName + ".destroySliderArrow();";
		}

		internal void WriteDestroySliderArrowScript()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(GetDestroySliderArrowScript());
		}

		internal void RefreshSliderArrow()
		{
			if(!this.IsCallback) return;
			WriteDestroySliderArrowScript();
			WriteSliderArrowScript();
		}

		private AsyncResult GetZoomResponseCache(string zoomFileName)
		{
			if(this.Context == null) return null;
			zoomFileName = "pwzoom_" + zoomFileName + "_asyncprocess";
			Object o = this.Context.Cache[zoomFileName];

			if(o != null)
			{
				return (AsyncResult)o;
			}
			return null;
		}

		private void StoreZoomResponse(AsyncResult result, string zoomFileName)
		{
			if(this.Context == null) return;
			zoomFileName = "pwzoom_" + zoomFileName + "_asyncprocess";
			this.Context.Cache.Insert(zoomFileName, result, null, System.DateTime.Now.AddMinutes(this.CacheTime), System.TimeSpan.Zero);
		}

		private void RemoveZoomResponse(string zoomFileName)
		{
			if(this.Context == null) return;
			zoomFileName = "pwzoom_" + zoomFileName + "_asyncprocess";
			this.Context.Cache.Remove(zoomFileName);
		}

		private void FireZoomChangedEvent(System.EventArgs e)
		{
			if(this.IsCallback)
			{
				ResetKvps();

				this.IsCallback = false;

				string postedFormValue = this.Page.Request[this.ClientID];

				if(postedFormValue == null || postedFormValue == "")
				{
					postedFormValue = this.Page.Request[this.UniqueID]; 
				}

				string[] postBackInfo = postedFormValue.Split('|');

				if(postBackInfo.Length == 3)
				{
					this.BackdoorX = int.Parse(postBackInfo[0].Replace(",",""));
					this.BackdoorY = int.Parse(postBackInfo[1]);
					if(!IsServerZooming)
					{
						this.ActualZ = int.Parse(postBackInfo[2]);
					}
				}

				if(!IsServerZooming)
					ComputeNewRelativeZ();
				// The view is sized for the level it is cached under, the rounded one.
				ComputeNewActualZ();

				IsServerZooming = false;

				SetZoomLevelSizes();

				this.IsCallback = true;

				WriteStartChecking();

				ZoomFileName = TileGenerator.BuildTileFileName(SourceImage, PhysicalTileDirectoryForCurrentImage, ZoomLevel, Quality);

				WindowsIdentity identity = WindowsIdentity.GetCurrent();

				//build the tiles in the background; the client polls until they are done
				RebuildTilesHandler rebuildTiles = new RebuildTilesHandler(this.CreateTilesForCurrentZ);
				AsyncResult result = (AsyncResult)rebuildTiles.BeginInvoke(identity, null, null);
				// The tiles are made from this control's state and context, so the request waits
				// for them before it goes on to change and render that state.
				result.AsyncWaitHandle.WaitOne();

				StoreZoomResponse(result, ZoomFileName);
			}

			EventHandler eh = (EventHandler)Events[EventZoomChanged];
			if(eh != null)
			{
				eh(this,e);
			} 
		}

		private void CheckZoomStatus()
		{
			ResetKvps();

			AsyncResult response = GetZoomResponseCache(ZoomFileName);

			try
			{
				if(response == null || response.IsCompleted)
				{
					if(response != null && response.AsyncDelegate is RebuildTilesHandler)
					{
						// A failed tile run still ends the client's polling.
						try
						{
							((RebuildTilesHandler)response.AsyncDelegate).EndInvoke(response);
						}
						catch
						{
						}
					}
					WriteZoomCompleted();

					//remove item from cache so we don't get stuck here forever
					RemoveZoomResponse(ZoomFileName);
				}
			}
			catch
			{
			}
		}

		private string GetReinitGridScript()
		{
			SetZoomLevelSizes();

			Unit _height = Height;

			int gridHeight = (int)Math.Ceiling(_height.Value / TileSize) + BufferRingWidth * 2;

			_height = Width;

			int gridWidth = (int)Math.Ceiling(_height.Value / TileSize) + BufferRingWidth * 2;

			string bgColor = "";
			if(BackColor != Color.Empty)
			{
				bgColor = ColorTranslator.ToHtml(BackColor);
				bgColor = bgColor.Replace("#", "");
			}

			//assign image url
			string js = "";
			js = js + VarName + ".baseImageUrl = '" + TileDirectory + "/" + GetImageKey(SourceImage) + "/';";
		    
			js = js + VarName + ".reinitGrid(" + InternalX + "," + InternalY + "," + ZoomLevelWidth +
				"," + ZoomLevelHeight + "," + ActualZ + "," + ZoomLevel + "," + BufferRingWidth +  "," + gridHeight + "," + gridWidth + "," + ShowGridlines.ToString().ToLower() + ",'" + SourceImage + "','" + bgColor + "'," + ActualZMinimum + "," + ActualZMaximum + "," + SourceWidth + "," + SourceHeight + ",'" + Extension + "');";

			js = js + "pwMoveInit(pwObj('" + this.ClientID + "'));";
			js = js + "var tmpH = new pwMove(" + VarName + ".containerID);";
			js = js + "tmpH.dragdrop(null," + VarName + ".moveHandler" + (SnapToGrid ? "," + VarName + ".doSnap" : "") + ");";
			js = js + VarName + ".moveHandle = tmpH;";

			return js;
		}

		/// <summary>
		/// Fires on the server at every AutoUpdateInterval.
		/// </summary>
		public event EventHandler AutoUpdate
		{
			add { Events.AddHandler(EventTick, value); }
			remove { Events.RemoveHandler(EventTick, value); }
		}

		private void FireTickEvent(EventArgs e)
		{
			EventHandler eh = (EventHandler)Events[EventTick];
			if (eh != null) 
			{
				eh(this,e);
			}
		}

		#endregion

		#region Bookmark

		private string GetBookmarkUrl()
		{
			try
			{
				object o = SaveViewState();
				
				MemoryStream ms = new MemoryStream();
				LosFormatter formatter = CreateBookmarkFormatter();
				formatter.Serialize(ms, o);
				ms.Position = 0;
				
				StreamReader sr = new StreamReader(ms);
				return sr.ReadToEnd();
			}
			catch
			{
				throw new Exception("An error occurred while serializing BookmarkUrl. Try getting the BookMarkUrl later in the page cycle as ViewState may not yet be initialized.");
			}
		}

		private void LoadBookmarkUrl(string bookmark)
		{
			try
			{
				LosFormatter formatter = CreateBookmarkFormatter();
				LoadViewState(formatter.Deserialize(bookmark));
			}
			catch
			{
				throw new Exception("Cannot parse BookmarkUrl. BookmarkUrl is invalid");
			}
		}

		private LosFormatter CreateBookmarkFormatter()
		{
			return new LosFormatter(true, typeof(Zoom).FullName);
		}

		#endregion

		#region CALLBACK JAVASCRIPT

		private string GetTimerScript()
		{
			bool hasEvents = false;

			if(this.AutoUpdateInterval > -1)
			{
				hasEvents = true;
			}

			string js = "var pwNewTimer = null;";
			js = js + "pwNewTimer = pwGetPageTimer('" + this.UniqueID + "');";

			js = js + "if(!pwNewTimer){";
			js = js + "pwNewTimer = new pwTimer('" + this.UniqueID + "', " + this.AutoUpdateInterval + "," +
				hasEvents.ToString().ToLower() + ",false,'','','','',true);\r\n";
			js = js + "pwAddPageTimer(pwNewTimer);\r\n";
			js = js + "}";
			return js;
		}

		internal string GetDestroyScript()
		{
			return VarName + ".destroy();";
		}

		/// <summary>
		/// Resets the appearance of the grid so that it fills its parent element.
		/// </summary>
		/// <returns></returns>
		internal string GetResetGridScript()
		{
			return VarName + ".resetGridPosition();";
		}

		internal string GetEnabledStateScript()
		{
			if(Enabled)
				return VarName + ".enableControl();";

			return VarName + ".disableControl();";
		}

		internal void WriteEnabledStateScript()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(GetEnabledStateScript());
		}

		/// <summary>
		/// Calling this method will cause the control to clear its list of created tiles.
		/// </summary>
		internal void WriteClearCreatedTiles()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write("pwCreatedTiles['" + ClientID + "'] = new Array();");
		}

		internal void WriteCreatedTiles()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(GetCreatedTilesScript());
		}

		internal void WriteStartChecking()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(VarName + ".startChecking();");
			BufferedScript.Write(VarName + ".startZoomPolling();");
		}

		internal void WriteStartTimer()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write("var pwCurTimer = pwGetPageTimer('" + this.UniqueID + "');");
			BufferedScript.Write("if(pwCurTimer)pwCurTimer.start();");
		}

		internal void WriteStopTimer()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write("var pwCurTimer = pwGetPageTimer('" + this.UniqueID + "');");
			BufferedScript.Write("if(pwCurTimer)pwCurTimer.stop();");
		}

		internal void WriteTimerInterval()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write("var pwCurTimer = pwGetPageTimer('" + this.UniqueID + "');");
			BufferedScript.Write("if(pwCurTimer)pwCurTimer.interval = " + this.AutoUpdateInterval + ";");
		}

		internal void StartCoast(int angle, int speed)
		{
			angle = angle - 90;
			if(angle < 0)
			{
				angle = (angle % 360 + 360) % 360;
			}

			if(!this.IsCallback) return;
			BufferedScript.Write(VarName + ".coast(" + angle + "," + speed + ");");
		}

		/// <summary>
		/// Pan to <paramref name="X"/>, <paramref name="Y"/>, at <paramref name="speed"/>, and with a deceleration of every
		/// <paramref name="acceleration"/> pixels
		/// </summary>
		/// <param name="X"></param>
		/// <param name="Y"></param>
		/// <param name="speed"></param>
		/// <param name="acceleration"></param>
		internal void StartSlide(int X, int Y, int speed, int acceleration)
		{
			if(!this.IsCallback) return;
			string speedArg = speed == -1 ? "null" : speed.ToString();
			string accelerationArg = acceleration == -1 ? "null" : acceleration.ToString();
			BufferedScript.Write(VarName + ".slide(" + X + "," + Y + "," + speedArg + "," + accelerationArg + ");");
		}

		internal void WriteStopMove()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(VarName + ".stop(false, null);");            
		}

		internal void MarkTileSizeChanged()
		{
			IsReinitGridRequired = true;
		}

		internal void MarkBookmarkChanged()
		{
			IsReinitGridRequired = true;
		}

		internal void MarkCompassChanged()
		{
			DidNavigationChange = true;
		}

		internal void MarkMagnifierChanged()
		{
			DidNavigationChange = true;
		}

		internal void MarkThumbnailChanged()
		{
			DidNavigationChange = true;
		}

		internal void MarkZoomSliderChanged()
		{
			DidNavigationChange = true;
		}

		internal void MarkNavigationChanged()
		{
			DidNavigationChange = true;
		}

		internal void MarkNavigationLayoutChanged()
		{
			DidNavigationChange = true;
		}

		internal void WritePanDownShortcut()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(VarName + ".panDownShortcut = " + ((int)this.PanDownShortcut) + ";");
		}

		internal void WritePanUpShortcut()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(VarName + ".panUpShortcut = " + ((int)this.PanUpShortcut) + ";");
		}

		internal void WritePanLeftShortcut()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(VarName + ".panLeftShortcut = " + ((int)this.PanLeftShortcut) + ";");
		}

		internal void WritePanRightShortcut()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(VarName + ".panRightShortcut = " + ((int)this.PanRightShortcut) + ";");
		}

		internal void MarkGridlinesChanged()
		{
			IsReinitGridRequired = true;
		}

		internal void MarkSkinChanged()
		{
			DidNavigationChange = true;
		}

		internal void WriteSnapToGridScript()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(VarName + ".snapToGrid = " + SnapToGrid.ToString().ToLower() + ";");
		}

		internal void WriteStopOnEdgeScript()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(VarName + ".stopOnEdge = " + StopOnEdge.ToString().ToLower() + ";");
		}

		internal string GetServerZoomScript()
		{
			return VarName + ".performServerZoom(" + ActualZ + ");";
		}

		internal void WriteServerZoom()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(GetServerZoomScript());
			IsServerZooming = true;
		}

		internal void WriteZoomInShortcut()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(VarName + ".zoomInShortcut = " + ((int)this.ZoomInShortcut) + ";");
		}

		internal void WriteZoomOutShortcut()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(VarName + ".zoomOutShortcut = " + ((int)this.ZoomOutShortcut) + ";");
		}

		internal void WriteToggleMagnifierShortcut()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(VarName + ".toggleMagnifierShortcut = " + ((int)this.ToggleMagnifierShortcut) + ";");
		}

		internal string GetTileSizeScript()
		{
			return VarName + ".tileSize = " + TileSize + ";";
		}

		internal void WriteTileSize()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(GetTileSizeScript());
		}

		internal string GetServerZScript()
		{
			return VarName + ".serverZ = " + ZoomLevel + ";";
		}

		internal void WriteServerZ()
		{
			if (!this.IsCallback) return;
			BufferedScript.Write(GetServerZScript());
		}

		internal string GetDestroyWidgetsScript()
		{
			return VarName + ".destroyWidgets();";
		}

		internal void WriteDestroyWidgets()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(GetDestroyWidgetsScript());
		}

		internal string GetClearGridScript()
		{
			return VarName + ".clearGrid();";
		}

		internal void WriteClearGrid()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(GetClearGridScript());
		}

		internal void WriteReinitGrid()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(GetReinitGridScript());
		}

		internal string GetRemoveNavPanelScript()
		{
			string js = VarName + ".removeNavPanel();";
			js = js + GetNavigator();
			js = js + VarName + ".adjustUI();";
			return js;
		}

		internal void WriteRemoveNavPanel()
		{
			if(!this.IsCallback) return;
			BufferedScript.Write(GetRemoveNavPanelScript());
		}

		internal void MarkPositionChanged()
		{
			if(!this.IsCallback) return;
			DidPositionChange = true;
		}

		internal string GetResizeScript()
		{
			return VarName + ".resizeZoom(" + Height.Value + "," + Width.Value + ");";
		}

		/// <summary>
		/// Called when the control is to reflect a different backcolor.
		/// </summary>
		internal void WriteBackColorScript()
		{
			if(!this.IsCallback) return;

			string bgColor = "";
			if(BackColor != Color.Empty)
			{
				bgColor = ColorTranslator.ToHtml(BackColor);
				bgColor = bgColor.Replace("#", "");
			}
			BufferedScript.Write(VarName + ".backColor = '" + bgColor + "';");
		}

		#endregion

		#region IPostBackDataHandler Members

		private void GetPostbackChanges()
		{
			object postedX = this.Context.Request[this.ClientID + "_" + PostBackHelpers.ZoomXKey];
			object postedY = this.Context.Request[this.ClientID + "_" + PostBackHelpers.ZoomYKey];

			if(postedX != null)
			{
				this.BackdoorX = int.Parse((string)postedX);
			}

			if(postedY != null)
			{
				this.BackdoorY = int.Parse((string)postedY);
			}
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
		}

		bool IPostBackDataHandler.LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
		{
			this.GetPostbackChanges();
			return false;
		}

		#endregion

		private static readonly object EventMoveEnd = new object();
		private static readonly object EventMoveToEnd = new object();
		private static readonly object EventZoomChanged = new object();
		private static readonly object EventTick = new object();

		internal delegate void DeleteTileCacheHandler(string fileName);
		internal delegate void RebuildTilesHandler(WindowsIdentity wid);
	}
}
