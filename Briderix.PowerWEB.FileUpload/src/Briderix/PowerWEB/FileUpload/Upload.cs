/*
 * Renders a file picker as an empty positioned div, a noscript file input and an inline script
 * that configures a client-side upload object and gives it the address of its upload frame.
 * Appearance settings live in ViewState, and two style objects (button and text box) are saved
 * beside them as a three-slot array. Width and height are always recomputed from those styles,
 * never taken from what callers assign. Browser events come back as postbacks whose event-target
 * field names the event, and RaisePostBackEvent turns them into server events. Render needs an
 * upload manager, either assigned through Manager or found on the page, and throws without one.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using FileUploadHelpers;

namespace Briderix.PowerWEB.FileUpload
{
/// <summary>
/// Most live-control members forward to liveAdapter, which holds their state. Only the key, mouse,
/// focus and click events are stored in this control's own Events list.
/// </summary>
[ToolboxData("<{0}:Upload runat=server></{0}:Upload>"), LicenseProvider(typeof(UploadLicenseProvider)), Designer(typeof(UploadDesigner))]
public class Upload : WebControl, System.Web.UI.IPostBackEventHandler, ILiveControl, ILiveWebControl, ILiveCallbackHandler
{
	/// <summary>
	/// Render produces output only while this is false.
	/// </summary>
	internal bool isRendered;
	/// <summary>
	/// Chains to the other constructor with null, so liveAdapter is always created.
	/// </summary>
	public Upload() : this(null)
	{
		isRendered = false;
	}
	/// <summary>
	/// The helper receives this control's ViewState, Events collection and Context as they are at
	/// construction. Every property that forwards to liveAdapter depends on it, so it must exist
	/// before any of them is read.
	/// </summary>
	public Upload(string oemLK)
	{
		liveAdapter = new LiveControlHelper(this, this.ViewState, this.Events, this.Context, oemLK);
		isRendered = false;
	}

	private LiveControlHelper liveAdapter = null;
	/// <summary>
	/// Either assigned through Manager or looked up by Render on first render; Render throws if it
	/// is still null after the lookup.
	/// </summary>
	internal Briderix.PowerWEB.FileUpload.UploadManager uploadManager = null;
	#region "Public Properties"
	#region "Styles"
	/// <summary>
	/// Created lazily by the ButtonStyle and TextBoxStyle getters, so code that goes through those
	/// properties never sees null.
	/// </summary>
	private ButtonStyle buttonStyle = null;
	private TextBoxStyle textStyle = null;
	/// <summary>
	/// Shared by CreateButtonStyle and by CalculateHeight's fallback, so both agree on a 22px
	/// button.
	/// </summary>
	private string DefaultButtonHeight = "22px";
	[Category("Appearance")]
	[BriderixDescription("Desc_ButtonType"),DefaultValue(ButtonType.PushButton)]
	public ButtonType ButtonType
	{
		get
			{
				// Only explicitly assigned values are stored; a missing entry reads as PushButton.
				object obj = ViewState["ButtonType"];
				if (obj != null)
					return (ButtonType)obj;
				else
					return ButtonType.PushButton;
			}
			set
			{
				ViewState["ButtonType"] = value;
			}
		}
	[Category("Appearance"),DefaultValue("Browse...")]
	[BriderixDescription("Desc_Upload_Text"),NotifyParentProperty(true)]
	public string Text {
			get {
				// An unset value falls back to a localized default. Because StateBag drops an
				// entry set to null, assigning null brings the default back.
				object obj = ViewState["Text"];
				if (obj != null)
					return (string)obj;
				else
					return ResourceHelper.GetLocalizedString("Upload_Text_Default");
			}
			set { ViewState["Text"] = value; }
		}
	#endregion

	#region "Properties"
	/// <summary>
	/// Each object is a distinct key into the Events list. Adding, removing and raising all use
	/// these same instance fields, so handlers are matched to the right event.
	/// </summary>
	private object EventKeyUp       = new object();
	private object EventKeyDown     = new object();
	private object EventKeyPress    = new object();
	private object EventMouseEnter  = new object();
	private object EventMouseLeave  = new object();
	private object EventMouseDown   = new object();
	private object EventMouseUp     = new object();
	private object EventGotFocus    = new object();
	private object EventLostFocus   = new object();
	private object EventClick       = new object();
	internal UploadManager Manager
	{
		get
		{
			return this.uploadManager;
		}
		set
		{
			this.uploadManager = value;
		}
	}
	[Category("Appearance"),BriderixDescription("Desc_ShowTextBox"),DefaultValue(true),NotifyParentProperty(true)]
	public bool ShowTextBox {
			get {
				// A missing entry counts as true, so only an explicit false hides the text box.
				object obj = ViewState["ShowTextBox"];
				return ((obj==null) || ((bool)obj==true));
			}
			set { ViewState["ShowTextBox"] = value; }
		}
	[Editor(typeof(System.Web.UI.Design.UrlEditor), typeof(System.Drawing.Design.UITypeEditor)), Category("Appearance"),BriderixDescription("Desc_ButtonImageUrl"),DefaultValue(null),NotifyParentProperty(true)]
	public string ButtonImageUrl {
			get {
				// The stored value stays unresolved. Each read turns it into a URL relative to
				// this control, and an unset value passes an empty string to the resolver.
				object obj = ViewState["ButtonImageUrl"];
				string ButtonImageUrl = (obj==null ? "" : (string)obj);
				return PostBackHelpers.ResolveUrl(this, ButtonImageUrl);
			}
			set { ViewState["ButtonImageUrl"] = value; }
		}
	[Category("Behavior"),DefaultValue("All Files (*.*)"), BriderixDescription("Desc_FilterDescription")]
	public string FilterDescription {
			get {
				object obj = ViewState["FilterDescription"];
				if(obj != null)
					return (string)obj;
				else
					return ResourceHelper.GetLocalizedString("Upload_FilterDescription_Default");
			}
			set { ViewState["FilterDescription"] = value; }
		}
	[Category("Behavior"),DefaultValue("*.*"), BriderixDescription("Desc_FilterExtension")]
	public string FilterExtension {
			get {
				// Unlike FilterDescription, this default is not localized.
				object obj = ViewState["FilterExtension"];
				if(obj != null)
					return (string)obj;
				else
					return "*.*";						
			}
			set { ViewState["FilterExtension"] = value; }
		}
	[Category("Behavior"),BriderixDescription("Desc_AutoPostBack"),DefaultValue(true)]
	public bool AutoPostBack {
			get {
				// Defaults to true: postback is on unless it is explicitly set to false.
				object obj = ViewState["AutoPostBack"];
				return ((obj==null) || ((bool)obj==true)); 
			}
			set { ViewState["AutoPostBack"] = value; }
		}

	#endregion
	#region "Behavior Properties"
	[Category("Appearance"),PersistenceMode(PersistenceMode.InnerProperty),BriderixDescription("Desc_ButtonStyle"),DesignerSerializationVisibility(DesignerSerializationVisibility.Content),NotifyParentProperty(true)]
	public ButtonStyle ButtonStyle {
			get {
			// The first read creates a 22px by 75px default. While the control is tracking view
			// state, every read calls TrackViewState on the style, so later changes to it are
			// saved.
			if (this.buttonStyle == null)
				this.buttonStyle = CreateButtonStyle();
			if (IsTrackingViewState)
				((IStateManager)this.buttonStyle).TrackViewState();
				return this.buttonStyle;
			}
		}
	[Category("Appearance"),PersistenceMode(PersistenceMode.InnerProperty),BriderixDescription("Desc_TextBoxStyle"),DesignerSerializationVisibility(DesignerSerializationVisibility.Content),NotifyParentProperty(true)]
	public Style TextBoxStyle {
			get {
				if (this.textStyle == null)
					this.textStyle = CreateTextStyle();
				if (this.IsTrackingViewState)
					((IStateManager)this.textStyle).TrackViewState();
				return this.textStyle;
			}
		}
	[DefaultValue(typeof(Unit), "22px"), Category("Appearance"), Browsable(false)]
	public override Unit Height {
		// Both accessors ignore any assigned value and store the computed height in base.Height
		// instead. For example, with a 22px button and a visible text box of no set height, the
		// result is 22px.
		get
		{
			Unit h = CalculateHeight();
			base.Height = h;
			return h;
		}
		set
		{
			Unit h = CalculateHeight();
			base.Height = h;
		}
	}
	/// <summary>
	/// Writes default widths into the styles when they are empty, so even a read changes them. The
	/// numeric values are added whatever their unit type, and the truncated sum is returned in
	/// pixels. With the defaults this gives 75 + 153 = 228, which matches Width's DefaultValue. The
	/// 125px fallback applies only if the text box width was cleared.
	/// </summary>
	internal Unit CalculateWidth()
	{
		if (ButtonStyle.Width.IsEmpty)
			ButtonStyle.Width = Unit.Parse("75px");
		double w = ButtonStyle.Width.Value;
		if(ShowTextBox)
		{
			if (TextBoxStyle.Width.IsEmpty)
				TextBoxStyle.Width = Unit.Parse("125px");
			w += TextBoxStyle.Width.Value;
		}
		return Unit.Pixel((int)w);
	}
	[DefaultValue(typeof(Unit), "228px"), Category("Appearance"), Browsable(false)]
	public override Unit Width
	{
		// As with Height, setting a value has no effect beyond storing the computed width in
		// base.Width.
		get
		{
			Unit w = CalculateWidth();
			base.Width = w;
			return w;
		}
		set
		{
			Unit w = CalculateWidth();
			base.Width = w;
		}
	}
	/// <summary>
	/// Returns the taller of the button and the text box, in pixels. The text box counts as 22 when
	/// shown with no height and 0 when hidden. For example, a 30px button with a 40px text box
	/// gives 40px, and a 30px button with the text box hidden gives 30px.
	/// </summary>
	internal Unit CalculateHeight()
	{
		if (ButtonStyle.Height.IsEmpty)
			ButtonStyle.Height = Unit.Parse(DefaultButtonHeight);
		double buttonHeight = ButtonStyle.Height.Value;
		double textBoxHeight = 0;
		double tallest = 0;
		if(ShowTextBox)
		{
			if (!TextBoxStyle.Height.IsEmpty)
				textBoxHeight += TextBoxStyle.Height.Value;
			else
				textBoxHeight += 22;
		}
		tallest = buttonHeight;
		if (buttonHeight < textBoxHeight)
			tallest = textBoxHeight;
		return Unit.Pixel((int)(tallest));
	}
	#endregion
	#endregion
	#region "ILiveWebControl Members"
	[Browsable(false), Category("Action"), BriderixDescription("Desc_ILiveWebControl_ContextMenuChanged"), EditorBrowsable(EditorBrowsableState.Never)]
	public event LocationEventHandler ContextMenuChanged
	{
		// These three events are stored by liveAdapter, not in this control's Events list.
		add { liveAdapter.AddContextMenuHandler(value); }
		remove { liveAdapter.RemoveContextMenuHandler(value); }
	}
	[Browsable(false), Category("Action"), BriderixDescription("Desc_ILiveWebControl_DoubleClick"), EditorBrowsable(EditorBrowsableState.Never)]
	public event LocationEventHandler DoubleClick
	{
		add { liveAdapter.AddDoubleClickHandler(value); }
		remove { liveAdapter.RemoveDoubleClickHandler(value); }
	}
	[Browsable(false), Category("Action"), BriderixDescription("Desc_ILiveWebControl_HelpRequested"), EditorBrowsable(EditorBrowsableState.Never)]
	public event LocationEventHandler HelpRequested
	{
		add { liveAdapter.AddHelpHandler(value); }
		remove { liveAdapter.RemoveHelpHandler(value); }
	}
	[Browsable(false), Category("Action"), BriderixDescription("Desc_ILiveWebControl_KeyUp"), EditorBrowsable(EditorBrowsableState.Never)]
	public event KeyEventHandler KeyUp
	{
		add { Events.AddHandler(EventKeyUp, value); }
		remove { Events.RemoveHandler(EventKeyUp, value); }
	}
	[Browsable(false), Category("Action"), BriderixDescription("Desc_ILiveWebControl_KeyDown"), EditorBrowsable(EditorBrowsableState.Never)]
	public event KeyEventHandler KeyDown
	{
		add { Events.AddHandler(EventKeyDown, value); }
		remove { Events.RemoveHandler(EventKeyDown, value); }
	}
	[Browsable(false), Category("Action"), BriderixDescription("Desc_ILiveWebControl_KeyPress"), EditorBrowsable(EditorBrowsableState.Never)]
	public event KeyEventHandler KeyPress
	{
		add { Events.AddHandler(EventKeyPress, value); }
		remove { Events.RemoveHandler(EventKeyPress, value); }
	}
	[Browsable(false), Category("Action"), BriderixDescription("Desc_ILiveWebControl_MouseEnter"), EditorBrowsable(EditorBrowsableState.Never)]
	public event LocationEventHandler MouseEnter
	{
		add { Events.AddHandler(EventMouseEnter, value); }
		remove { Events.RemoveHandler(EventMouseEnter, value); }
	}
	[Browsable(false), Category("Action"), BriderixDescription("Desc_ILiveWebControl_MouseLeave"), EditorBrowsable(EditorBrowsableState.Never)]
	public event LocationEventHandler MouseLeave
	{
		add { Events.AddHandler(EventMouseLeave, value); }
		remove { Events.RemoveHandler(EventMouseLeave, value); }
	}
	[Browsable(false), Category("Action"), BriderixDescription("Desc_ILiveWebControl_MouseDown"), EditorBrowsable(EditorBrowsableState.Never)]
	public event LocationEventHandler MouseDown
	{
		add { Events.AddHandler(EventMouseDown, value); }
		remove { Events.RemoveHandler(EventMouseDown, value); }
	}
	[Browsable(false), Category("Action"), BriderixDescription("Desc_ILiveWebControl_MouseUp"), EditorBrowsable(EditorBrowsableState.Never)]
	public event LocationEventHandler MouseUp
	{
		add { Events.AddHandler(EventMouseUp, value); }
		remove { Events.RemoveHandler(EventMouseUp, value); }
	}
	[Browsable(false), Category("Action"), BriderixDescription("Desc_ILiveWebControl_GotFocus"), EditorBrowsable(EditorBrowsableState.Never)]
	public event EventHandler GotFocus
	{
		add { Events.AddHandler(EventGotFocus, value); }
		remove { Events.RemoveHandler(EventGotFocus, value); }
	}
	[Browsable(false), Category("Action"), BriderixDescription("Desc_ILiveWebControl_LostFocus"), EditorBrowsable(EditorBrowsableState.Never)]
	public event EventHandler LostFocus
	{
		add { Events.AddHandler(EventLostFocus, value); }
		remove { Events.RemoveHandler(EventLostFocus, value); }
	}
	[Browsable(false), Category("Action"), BriderixDescription("Desc_ILiveWebControl_LocationClick"), EditorBrowsable(EditorBrowsableState.Never)]
	public event LocationEventHandler LocationClick
	{
		add { Events.AddHandler(EventClick, value); }
		remove { Events.RemoveHandler(EventClick, value); }
	}
	private void OnKeyUp(KeyEventArgs e)
	{
		// Looks up the delegate by its key; a null result means nobody subscribed, and the event
		// is skipped.
		KeyEventHandler handler = (KeyEventHandler)Events[ EventKeyUp];
		if (handler != null) handler(this, e);
	}
	private void OnKeyDown(KeyEventArgs e)
	{
		KeyEventHandler handler = (KeyEventHandler)Events[EventKeyDown];
		if (handler != null) handler(this, e);
	}
	private void OnKeyPress(KeyEventArgs e)
	{
		KeyEventHandler handler = (KeyEventHandler)Events[EventKeyPress];
		if (handler != null) handler(this, e);
	}
	private void OnMouseEnter(LocationEventArgs e)
	{
		LocationEventHandler handler = (LocationEventHandler)Events[EventMouseEnter];
		if (handler != null) handler(this, e);
	}
	private void OnMouseLeave(LocationEventArgs e)
	{
		LocationEventHandler handler = (LocationEventHandler)Events[EventMouseLeave];
		if (handler != null) handler(this, e);
	}
	private void OnMouseDown(LocationEventArgs e)
	{
		LocationEventHandler handler = (LocationEventHandler)Events[EventMouseDown];
		if (handler != null) handler(this, e);
	}
	private void OnMouseUp(LocationEventArgs e)
	{
		LocationEventHandler handler = (LocationEventHandler)Events[EventMouseUp];
		if (handler != null) handler(this, e);
	}
	private void OnGotFocus(EventArgs e)
	{
		EventHandler handler = (EventHandler)Events[ EventGotFocus];
		if (handler != null) handler(this, e);
	}
	private void OnLostFocus(EventArgs e)
	{
		EventHandler handler = (EventHandler)Events[EventLostFocus];
		if (handler != null) handler(this, e);
	}
	/// <summary>
	/// Internal rather than private, so code in this assembly can raise LocationClick directly.
	/// </summary>
	internal void RaiseLocationClick(LocationEventArgs e)
	{
		LocationEventHandler handler = (LocationEventHandler)Events[EventClick];
		if (handler != null) handler(this, e);
	}
	protected override void OnInit(EventArgs e)
	{
		base.OnInit(e);
		this.liveAdapter.InitializePage(this.Context, e);
		// Forces uplevel rendering for the whole page, which affects every control on it.
		this.Page.ClientTarget = "uplevel";
		// The fixed key means only one script tag is emitted, however many upload controls the
		// page has. The script name passed in includes the executing assembly's version.
		if (!this.Page.IsClientScriptBlockRegistered("pwfileupload"))
			this.Page.RegisterClientScriptBlock("pwfileupload", "<script type='text/javascript' src='" +
								PostBackHelpers.GetScriptUrl("pw_fileupload.js", "pw_fileupload_" 
								+ System.Reflection.Assembly.GetExecutingAssembly().GetName().Version + ".js") 
								+ "'></script>");
	}
	protected override void OnPreRender(EventArgs e)
	{
		base.OnPreRender(e);
		liveAdapter.RaisePreRender(e);
	}
	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		liveAdapter.OnLoad(e);
	}
	#endregion
	#region "IPostbackDataHandler Members"
	/// <summary>
	/// The eventArgument parameter is unused. The event name is read from the request field named
	/// by EventTargetKey and its data from EventArgsKey. Each check runs independently, but the
	/// names compared are distinct, so at most one server event fires per postback.
	/// </summary>
	void System.Web.UI.IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
	{
		if (this.Page.Request[PostBackHelpers.EventTargetKey] == "MouseEnter")
		{
			LocationEventArgs dataEntry = PostBackHelpers.ParseLocationEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
			this.OnMouseEnter(dataEntry);
		}
		if (this.Page.Request[PostBackHelpers.EventTargetKey] == "MouseLeave")
		{
			LocationEventArgs dataEntry = PostBackHelpers.ParseLocationEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
			this.OnMouseLeave(dataEntry);
		}
		if (this.Page.Request[PostBackHelpers.EventTargetKey] == "MouseUp")
		{
			LocationEventArgs dataEntry = PostBackHelpers.ParseLocationEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
			this.OnMouseUp(dataEntry);
		}
		if (this.Page.Request[PostBackHelpers.EventTargetKey] == "MouseDown")
		{
			LocationEventArgs dataEntry = PostBackHelpers.ParseLocationEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
			this.OnMouseDown(dataEntry);
		}
		if (this.Page.Request[PostBackHelpers.EventTargetKey] == "KeyUp")
		{
			KeyEventArgs dataEntry = PostBackHelpers.ParseKeyEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
			this.OnKeyUp(dataEntry);
		}
		if (this.Page.Request[PostBackHelpers.EventTargetKey] == "KeyDown")
		{
			KeyEventArgs dataEntry = PostBackHelpers.ParseKeyEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
			this.OnKeyDown(dataEntry);
		}
		if (this.Page.Request[PostBackHelpers.EventTargetKey] == "KeyPress")
		{
			KeyEventArgs dataEntry = PostBackHelpers.ParseKeyEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
			this.OnKeyPress(dataEntry);
		}
		// The client names "OnFocus" and "OnFocusOut" map to GotFocus and LostFocus. Focus events
		// carry no data, so a fresh EventArgs is passed.
		if (this.Page.Request[PostBackHelpers.EventTargetKey] == "OnFocus")
		{
			EventArgs dataEntry = new EventArgs();
			this.OnGotFocus(dataEntry);
		}
		if (this.Page.Request[PostBackHelpers.EventTargetKey] == "OnFocusOut")
		{
			EventArgs dataEntry = new EventArgs();
			this.OnLostFocus(dataEntry);
		}
		if (this.Page.Request[PostBackHelpers.EventTargetKey] == "LocationClick")
		{
			LocationEventArgs dataEntry = PostBackHelpers.ParseLocationEventArgs(this.Page.Request[PostBackHelpers.EventArgsKey]);
			this.RaiseLocationClick(dataEntry);
		}
		// Runs after the checks above whatever matched, giving liveAdapter a chance to handle its
		// own client events.
		if (this.liveAdapter.IsEventTarget())
			this.liveAdapter.HandleClientEvents();
	}
	#endregion
	#region "Live Control Members"
	/// <summary>
	/// Like the properties that follow, this keeps its value in liveAdapter rather than in this
	/// control's ViewState.
	/// </summary>
	[Browsable(false),DefaultValue(false), Category("Behavior"), BriderixDescription("Desc_ILiveCallbackHandler_Blocking"), EditorBrowsable(EditorBrowsableState.Never)]
	public bool Blocking
	{
		get
		{
			return liveAdapter.Blocking;
		}
		set
		{
			liveAdapter.Blocking = value;
		}
	}
	[Browsable(false), Category("Behavior"), BriderixDescription("Desc_ILiveCallbackHandler_EnableCallback"), DefaultValue(true), EditorBrowsable(EditorBrowsableState.Never)]
	public bool EnableCallback
	{
		get
		{
			return liveAdapter.EnableCallback;
		}
		set
		{
			liveAdapter.EnableCallback = value;
		}
	}
	[Browsable(false),DefaultValue(ErrorBehavior.ShowInBrowser), Category("Behavior"), BriderixDescription("Desc_ILiveCallbackHandler_ErrorBehavior"), EditorBrowsable(EditorBrowsableState.Never)]
	public ErrorBehavior ErrorBehavior
	{
		get
		{
			return liveAdapter.ErrorBehavior;
		}
		set
		{
			liveAdapter.ErrorBehavior = value;
		}
	}
	[Browsable(false),DefaultValue("UnhandledException"), Category("Behavior"), BriderixDescription("Desc_ILiveCallbackHandler_ErrorMessage"), EditorBrowsable(EditorBrowsableState.Never)]
	public string ErrorMessage
	{
		get
		{
			return liveAdapter.ErrorMessage;
		}
		set
		{
			liveAdapter.ErrorMessage = value;
		}
	}
	[DefaultValue(true), Category("Behavior"), BriderixDescription("Desc_ILiveCallbackHandler_UpdateAll")]
	public bool UpdateAll
	{
		get
		{
			return liveAdapter.UpdateAll;
		}
		set
		{
			liveAdapter.UpdateAll = value;
		}
	}
	[Browsable(false),DefaultValue(""), Category("Behavior"), BriderixDescription("Desc_ILiveCallbackHandler_WaitElementID"), EditorBrowsable(EditorBrowsableState.Never)]
	public string WaitElementID
	{
		get
		{
			return liveAdapter.WaitElementID;
		}
		set
		{
			liveAdapter.WaitElementID = value;
		}
	}
	[Browsable(false),DefaultValue("Processing..."), Category("Behavior"), BriderixDescription("Desc_ILiveCallbackHandler_WaitMessage"), EditorBrowsable(EditorBrowsableState.Never)]
	public string WaitMessage
	{
		get
		{
			return liveAdapter.WaitMessage;
		}
		set
		{
			liveAdapter.WaitMessage = value;
		}
	}
	[DefaultValue(BrowserType.NotSet),Browsable(false),EditorBrowsable(EditorBrowsableState.Never)]
	public BrowserType BrowserType
	{
		get
		{
			return liveAdapter.BrowserType;
		}
		set
		{
			liveAdapter.BrowserType = value;
		}
	}
	[Browsable(false)]
	[DefaultValue(CallbackType.AutoDetect)]
	public CallbackType CallbackType
	{
		get
		{
			return liveAdapter.CallbackType;
		}
		set
		{
			liveAdapter.CallbackType = value;
		}
	}
	[Browsable(false)]
	public StringWriter BufferedScript
	{
		get
		{
			return liveAdapter.BufferedScript;
		}
	}
	[Browsable(false)]
	[DefaultValue(false), Category("Behavior"), BriderixDescription("Desc_ILiveControl_Debug")]
	public bool Debug
	{
		get
		{
			return liveAdapter.Debug;
		}
		set
		{
			liveAdapter.Debug = value;
		}

	}
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Browsable(false)]
	public bool IsCallback
	{
		get
		{
			return liveAdapter.IsCallback;
		}
		set
		{
			liveAdapter.IsCallback = value;
		}

	}
	[DefaultValue(true), Category("Behavior"), BriderixDescription("Desc_ILiveControl_IsLive")]
	public bool IsLive
	{
		get
		{
			return liveAdapter.IsLive;
		}
		set
		{
			liveAdapter.IsLive = value;
		}
	}
	[Browsable(false)]
	public object Tag
	{
		get
		{
			return liveAdapter.Tag;
		}
		set
		{
			liveAdapter.Tag = value;
		}
	}
	[Browsable(false),DefaultValue(false),EditorBrowsable(EditorBrowsableState.Never)]
	public bool DynamicValidation
	{
		get
		{
			return liveAdapter.DynamicValidation;
		}
		set
		{
			liveAdapter.DynamicValidation = value;
		}
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void Refresh()
	{
	}
	public string GetCallbackEventReference(string eventName, string argument)
	{
		return liveAdapter.BuildCallbackScript(eventName, argument);
	}
	/// <summary>
	/// Returns the state produced by liveAdapter, not this control's three-slot SaveViewState
	/// array.
	/// </summary>
	public object GetViewState()
	{
		return liveAdapter.InvokeControlSaveViewState();
	}
	public string GetScript()
	{
		string str = liveAdapter.GetAutogenScript();
		return str;
	}
	public string GetScriptStyleReference()
	{
		return liveAdapter.GetStyleObjectName();
	}
	public string GetScriptObjectReference()
	{
		return liveAdapter.GetStyleScriptReference();
	}
	/// <summary>
	/// Calls Control's LoadViewState directly, bypassing this class's override. So o must be plain
	/// base state (as from GetBaseViewState), not the three-slot array.
	/// </summary>
	internal void ApplyViewState(object o)
	{
		base.LoadViewState(o);
	}
	internal object GetBaseViewState()
	{
		return base.SaveViewState();
	}
	#endregion
	#region "Web Control Members"
	/// <summary>
	/// The base visibility flag is replaced by the one held in liveAdapter.
	/// </summary>
	[DefaultValue(true), Category("Behavior"), BriderixDescription("Desc_Control_Visible")]
	public override bool Visible
	{
		get
		{
			return liveAdapter.Visible;
		}
		set
		{
			liveAdapter.Visible = value;
		}
	}
	[Browsable(false), DefaultValue(typeof(Unit), ""), Category("Layout"), BriderixDescription("Desc_Control_Left")]
	public Unit Left
	{
		get
		{
			return liveAdapter.Left;
		}
		set
		{
			liveAdapter.Left = value;
		}
	}
	[Browsable(false), DefaultValue(typeof(Unit), ""), Category("Layout"), BriderixDescription("Desc_Control_Top")]
	public Unit Top
	{
		get
		{
			return liveAdapter.Top;
		}
		set
		{
			liveAdapter.Top = value;
		}
	}
	/// <summary>
	/// Defaults are 22px high and 75px wide; CalculateWidth and CalculateHeight treat these as the
	/// normal case.
	/// </summary>
	private ButtonStyle CreateButtonStyle()
	{
		ButtonStyle style = new ButtonStyle();
		style.Height = Unit.Parse(DefaultButtonHeight);
		style.Width = Unit.Parse("75px");
		return style;
	}
	private TextBoxStyle CreateTextStyle()
	{
		TextBoxStyle style = new TextBoxStyle();
		style.Width = Unit.Parse("153px");
		return style;
	}
	/// <summary>
	/// Expects the array built by SaveViewState: base state, then text box style, then button
	/// style. Reading the style properties creates them if needed before they load their state.
	/// liveAdapter receives the whole array.
	/// </summary>
	protected override void LoadViewState(object savedState)
	{
		object[] states = (object[])savedState;
		base.LoadViewState(states[0]);
		((IStateManager)this.TextBoxStyle).LoadViewState(states[1]);
		((IStateManager)this.ButtonStyle).LoadViewState(states[2]);
		liveAdapter.RestoreVisibility(savedState);
	}
	protected override object SaveViewState()
	{
		// The style getters create the styles on demand, so slots 1 and 2 hold the styles' own
		// saved state.
		object[] states = new object[3];
		states[0] = base.SaveViewState();
		states[1] = this.TextBoxStyle != null ? ((IStateManager)this.TextBoxStyle).SaveViewState() : null;
		states[2] = this.ButtonStyle != null ? ((IStateManager)this.ButtonStyle).SaveViewState() : null;
		return states;
	}
	protected override void TrackViewState()
	{
		// Base tracking starts first, so IsTrackingViewState is already true when the style
		// getters run.
		base.TrackViewState();
		if (this.TextBoxStyle != null)
			 ((IStateManager)this.TextBoxStyle).TrackViewState();
		if (this.ButtonStyle != null)
			 ((IStateManager)this.ButtonStyle).TrackViewState();
	}
	#endregion
	/// <summary>
	/// Left empty; Render writes the div's begin and end tags itself and never calls this, so the
	/// div has no content.
	/// </summary>
	protected override void RenderContents(HtmlTextWriter writer)
	{
		
	}
	protected override void Render(HtmlTextWriter writer)
	{
		if(isRendered==false)
		{
			// With no HTTP context, such as on a design surface, the designer's markup is written
			// instead.
			if(System.Web.HttpContext.Current == null)
            {
                writer.Write(UploadDesigner.RenderDesignTimeHtml(this));
				return;
            }
			// The page is searched only once. The result is kept in uploadManager for later
			// renders.
			if (uploadManager == null)
			{
				if (Page != null)
					uploadManager = UploadPageWriter.FindUploadManager(Page);
			}
			if (uploadManager == null)
				throw new Exception(ResourceHelper.GetLocalizedString("UploadManagerNotFound"));
			string pageUrl = "";
			if (this.Page != null)
				if (this.Page.Request != null)
				{
					pageUrl = this.Page.Request.Url.ToString();
					if (Manager.ForceSSL == true)
						pageUrl = pageUrl.Replace("http://", "https://");
				}
			// With default styles this adds width 228px and height 22px to the div's style.
			this.Style.Add("width", this.Width.ToString());
			this.Style.Add("height", this.Height.ToString());
			// Client attributes are added before the begin tag, so they end up on the div.
			liveAdapter.AddClientAttributes(writer);
			base.RenderBeginTag(writer);
			base.RenderEndTag(writer);
			// For unsupported browsers, or when there is no context, only the empty div is
			// written.
			if (this.BrowserType == BrowserType.Unsupported)
				return;
			if (this.Context == null)
				return;
			// Without script, the browser shows a plain file input whose id and name are the
			// control's ClientID.
			writer.Write("<noscript><input type='file' ID='" + this.ClientID + "' NAME='" + this.ClientID + "' /></noscript>\n");
			#region "Style"
			// With the text box shown, the button's left offset is Width minus the button width,
			// which equals the text box width. With defaults that is 228 - 75 = 153px, and overlap
			// is 153 - 155 = -2. With the text box hidden, the offset is 0px and overlap stays
			// -155.
			string buttonLeft = "0px";
			int overlap = -155;
			if(ShowTextBox==true)
			{
				overlap = (int)TextBoxStyle.Width.Value-155;
				buttonLeft = (Width.Value-ButtonStyle.Width.Value)+"px";
			}
			string textBoxCss = "position:absolute;top:0px;left:0px;";
			// An empty text box height is filled with the control's height. This stays in the
			// style and is saved if the style is tracking view state.
			if (TextBoxStyle.Height.IsEmpty)
				TextBoxStyle.Height = Height;
			// textBoxCss positions the text box at the top left, and buttonCss places the button just to its
			// right.
			textBoxCss += PostBackHelpers.BuildStyleCss(TextBoxStyle);
			string buttonCss = "cursor:pointer;position:absolute;top:0px;left:" + buttonLeft + ";";
			buttonCss += PostBackHelpers.BuildStyleCss(ButtonStyle);
			
			#endregion
			writer.Write("<script>\n");
			writer.Write(UploadPageWriter.BuildUploadScript(this.ClientID, this.AutoPostBack, this.Enabled, this.EnableCallback, this.Text, this.ShowTextBox, this.ButtonImageUrl, this.TabIndex, this.ToolTip));
			// The tooltip is URL-encoded for the frame address, while BuildUploadScript gets the
			// raw ToolTip.
			string encodedToolTip = "";
			if (this.Page != null)
				if (this.Page.Server != null)
					encodedToolTip = this.Page.Server.UrlEncode(ToolTip);
			// The result is a JavaScript expression, not a finished string. The quoted address is
			// joined with pwDetectUploadType and pwGetPageKey calls that run in the browser.
			// Spaces in the request URL become %20 first.
			string url = "'" + UploadPageWriter.BuildIFrameSrc(
				pageUrl.Trim().Replace(" ", "%20"),
				this.ID,
				this.ClientID,
				this.uploadManager.UniqueID,
				this.Text,
				this.ButtonImageUrl,
				buttonCss,
				textBoxCss,
				this.FilterDescription,
				this.FilterExtension,
				this.uploadManager.EncodedString,
				this.AutoPostBack,
				overlap,
				this.ShowTextBox,
				this.ButtonType,
				encodedToolTip
				) 
				+ "&uploadtype=' + pwDetectUploadType('" + uploadManager.UploadType + "') + '&pagekey=' + pwGetPageKey()";
			// Hands the address to the client object for this control, whose name is built from
			// ClientID.
			writer.Write(UploadPageWriter.UploadControlId(this.ClientID) + ".setUrl(" + url + ");");
			writer.Write("</script>\n");
		}
	}

	/// <summary>
	/// Makes the control's outer element a div instead of WebControl's default span.
	/// </summary>
	protected override System.Web.UI.HtmlTextWriterTag TagKey
	{
		get{return HtmlTextWriterTag.Div;}
	}
}
}
