/*
 * Renders an upload progress panel as a div with status text, per-file progress bars, a statistics
 * table, an optional cancel button and an optional close link, and lets server code drive it
 * through client script. BuildLayout rebuilds the child controls on every render. Render then
 * writes a script that creates the client-side pwProgressPanel object for this instance. Later
 * updates (Show, Hide, StatusText, WriteProgressUpdate, WriteFileProgress) append calls to client
 * functions into the BufferedScript writer owned by LiveControlHelper, which also handles the
 * callback, positioning and several event members. Most settings live in ViewState with localized
 * defaults, while style objects and image URLs are created lazily or held in fields. BuildLayout
 * sets isDesignTime and moves Height into outerDivHeight, and Render must restore Height after
 * output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using FileUploadHelpers;

namespace Briderix.PowerWEB.FileUpload
{
	/// <summary>
	/// Progress panel control.
	/// </summary>
	[
	ToolboxData( "<{0}:ProgressPanel runat=server></{0}:ProgressPanel>" ),
	Designer( typeof(FileUploadHelpers.ProgressPanelDesigner) ),
	LicenseProvider( typeof(UploadManagerLicenseProvider) ),
	]
	public class ProgressPanel : System.Web.UI.WebControls.WebControl, ILiveControl, ILiveWebControl, ILiveCallbackHandler
	{
		/// <summary>
		/// Style objects created lazily by their property getters. Each getter starts ViewState
		/// tracking on the object once the control itself is tracking.
		/// </summary>
		private Briderix.PowerWEB.FileUpload.CancelButtonStyle _cancelButtonStyle;
		private Briderix.PowerWEB.FileUpload.ProgBarStyle _progressBarStyle;
		private Briderix.PowerWEB.FileUpload.StatusStyle _statusStyle;
		private Style _controlStyle;
		private Style _labelStyle;
		/// <summary>
		/// Unlike most properties, these image URLs live in plain instance fields rather than
		/// ViewState, so they hold only what markup or code sets during the current request.
		/// </summary>
		private string _cancelButtonImageUrl;
		private string _cancelButtonDisabledImageUrl;
		private string _progressBarBackImageUrl;
		private string _progressBarImageUrl;
		/// <summary>
		/// Switches rendering to a static preview. BuildLayout sets it to true whenever
		/// HttpContext.Current is null, and HandleWidth and MakeProgressBar read it, so its value
		/// depends on whether BuildLayout has already run.
		/// </summary>
		internal bool isDesignTime = false;

		/// <summary>
		/// Chains to the oemLK constructor with null, so every instance gets a LiveControlHelper.
		/// </summary>
		public ProgressPanel(): this( null )
		{
			this.isDesignTime = false;
		}
		public ProgressPanel(string oemLK)
		{
			// The helper receives this control's ViewState, Events list and Context. Nearly every
			// callback, positioning and context-menu member below simply forwards to it.
			this._Helper = new LiveControlHelper( this, this.ViewState, this.Events, this.Context, oemLK);
			this.isDesignTime = false;
		}
		
		/// <summary>
		/// Field initializers run before any constructor body, so this null is always replaced by
		/// the helper created in the constructor.
		/// </summary>
		private LiveControlHelper _Helper = null;
		/// <summary>
		/// Extra script appended after the pwProgressPanel constructor call in Render. BuildLayout
		/// resets it to empty on every build, so anything added must be added after BuildLayout
		/// runs and before the script is written.
		/// </summary>
		internal string pendingScript = "";
		/// <summary>
		/// Set to true by the StatusText setter to record that a status script was queued.
		/// </summary>
		internal bool statusTextChanged = false;
		/// <summary>
		/// Each object is a unique key into the control's Events list. Because each instance has
		/// its own keys, the handler lists of different events stay separate.
		/// </summary>
		private object m_EventKeyUp = new object();
		private object m_EventKeyDown = new object();
		private object m_EventKeyPress = new object();
		private object m_EventMouseEnter = new object();
		private object m_EventMouseLeave = new object();
		private object m_EventMouseDown = new object();
		private object m_EventMouseUp = new object();
		private object m_EventGotFocus = new object();
		private object m_EventLostFocus = new object();
		private object m_EventLocationClick = new object();
		/// <summary>
		/// Holds the user's Height while BuildLayout clears the Height property for rendering.
		/// Render copies it back after output.
		/// </summary>
		private Unit outerDivHeight = Unit.Empty;

		#region ILiveCallbackHandler Implementation

		/// <summary>
		/// When <b>false</b>, the control renders client code that will automatically output a
		/// JavaScript alert() message if an error occurs during the callback.
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue(false),
		BriderixDescription( "Desc_ILiveCallbackHandler_Blocking" ),
		Browsable(false),
		EditorBrowsable( EditorBrowsableState.Never ),
		]
		public bool Blocking
		{
			// Stored in LiveControlHelper, as are the other callback settings in this region, so
			// this class keeps no copy of its own.
			set{ this._Helper.Blocking = value; }
			get{ return this._Helper.Blocking; }
		}

		// EnableCallback is handled by LiveControlHelper
		/// <summary>
		/// Specifies whether this control has callback availability. If no callback is
		/// necessary on this particular instance, specifying <b>false</b> will reduce
		/// the size of the resulting HTML sent to the browser.
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue(true),
		BriderixDescription( "Desc_ILiveCallbackHandler_EnableCallback" ),
		Browsable(false),
		EditorBrowsable( EditorBrowsableState.Never ),
		]
		public bool EnableCallback
		{
			get{ return this._Helper.EnableCallback; }
			set{ this._Helper.EnableCallback = value; }
		}

		// ErrorBehavior is handled by LiveControlHelper
		/// <summary>
		/// Specifies how the client browser should respond to any unhandled exception.		
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue(typeof(Briderix.PowerWEB.FileUpload.ErrorBehavior), "ShowInBrowser"),
		BriderixDescription( "Desc_ILiveCallbackHandler_ErrorBehavior" ),
		Browsable( false ),
		EditorBrowsable( EditorBrowsableState.Never ),
		]
		public ErrorBehavior ErrorBehavior
		{
			set{ this._Helper.ErrorBehavior = value; }
			get{ return this._Helper.ErrorBehavior; }
		}

		// ErrorMessage is handled by LiveControlHelper
		/// <summary>
		/// Message to display as a result of an error during callback.
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue("Unhandled exception. Set ErrorBehavior to ShowInBrowser to see specific error information."),
		BriderixDescription( "Desc_ILiveCallbackHandler_ErrorMessage" ),
		Browsable( false ),
		EditorBrowsable( EditorBrowsableState.Never ),
		]
		public string ErrorMessage
		{
			set{ this._Helper.ErrorMessage = value; }
			get{ return this._Helper.ErrorMessage; }
		}

		/// <summary>
		/// When <b>true</b>, the control will replace its containing tag with callback output. When <b>false</b>, output
		/// will be a standard &lt;div&gt; surrounding the control's callback output.
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue(true),
		BriderixDescription( "Desc_ILiveCallbackHandler_UpdateAll" )
		]
		public bool UpdateAll
		{
			set{ this._Helper.UpdateAll = value; }
			get{ return this._Helper.UpdateAll; }
		}
		// WaitElementID is handled by LiveControlHelper
		/// <summary>
		/// HTML element ID to display the value of WaitMessage while waiting for this control's callback
		/// result. If this is set to a null or empty string, the WaitElementID property is ignored. 
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue(""),
		BriderixDescription( "Desc_ILiveCallbackHandler_WaitElementID" ),
		Browsable( false ),
		EditorBrowsable( EditorBrowsableState.Never ),
		]
		public string WaitElementID
		{
			set{ this._Helper.WaitElementID = value; }
			get{ return this._Helper.WaitElementID; }
		}
		
		/// <summary>
		/// The message to display in place of the contents of the WaitElementID property while waiting for this
		/// control's callback result to return. 
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue("Processing..."),
		BriderixDescription( "Desc_ILiveCallbackHandler_WaitMessage" ),
		Browsable( false ),
		EditorBrowsable( EditorBrowsableState.Never ),
		]
		public string WaitMessage
		{
			set{ this._Helper.WaitMessage = value; }
			get{ return this._Helper.WaitMessage; }
		}

		/// <summary>
		/// The browser type as detected by the <b>LiveBrowser</b> class. This property is InternalOnly.
		/// </summary>
		[
		DefaultValue(BrowserType.NotSet),
		Browsable(false),
		EditorBrowsable( EditorBrowsableState.Never )
		]
		public Briderix.PowerWEB.FileUpload.BrowserType BrowserType
		{
			set{ this._Helper.BrowserType = value; }
			get{ return this._Helper.BrowserType; }
		}

		/// <summary>
		/// The type of callback to use. Use Hidden or HttpRequest to force a paritcular callback type. 
		/// Use AutoDetect to allow the system to determine the most optimal callback. This property is InternalOnly.
		/// </summary>
		[
		DefaultValue(typeof( Briderix.PowerWEB.FileUpload.CallbackType ), "AutoDetect"),
		Browsable(false)
		]
		public Briderix.PowerWEB.FileUpload.CallbackType CallbackType
		{
			set{ this._Helper.CallbackType = value; }
			get{ return this._Helper.CallbackType; }
		}

		/// <summary>
		/// Returns the script buffer in use by this control instance. The ILiveCallbackHandler interface specifies that content in this buffer is appended to all other instances this buffer are concatenated into a single response string after callback processing.This property is InternalOnly.
		/// </summary>
		[
		Browsable( false)
		]
		public StringWriter BufferedScript
		{
			// Every server-side update method in this control writes JavaScript calls into this
			// writer. The helper later gathers the content into the callback response.
			get{ return this._Helper.BufferedScript; }
		}
		
		/// <summary>
		/// When <b>true</b>, generated code pauses at values passed to the <b>Debugger</b> property to aid in development and troubleshooting. This property is InternalOnly.
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue(false),
		BriderixDescription( "Desc_ILiveControlDebug" ),
		Browsable(false)
		]
		public bool Debug
		{
			set{ this._Helper.Debug = value; }
			get{ return this._Helper.Debug; }
		}

		/// <summary>
		/// <b>True</b> if the current transaction is a callback request. This property applies to ILiveCallbackHandler and is InternalOnly.
		/// </summary>
		[
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		Browsable(false)
		]
		public bool IsCallback
		{
			set{ this._Helper.IsCallback = value; }
			get{ return this._Helper.IsCallback; }
		}

		/// <summary>
		/// When <b>false</b>, the license checker is not called. This property applies to ILiveControl and is InternalOnly.
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue(true),
		BriderixDescription( "Desc_ILiveControl_IsLive" )
		]
		public bool IsLive
		{
			set{ this._Helper.IsLive = value; }
			get{ return this._Helper.IsLive; }
		}

		/// <summary>
		/// Arbitrary user data can be assigned to this property. 
		/// </summary>
		[
		Browsable(false)
		]
		public object Tag
		{
			set{ this._Helper.Tag = value; }
			get{ return this._Helper.Tag; }
		}

		#endregion

		#region ILiveControl Implementation

		/// <summary>
		/// When <b>true</b>, enables additional processing at each control control use event to assist with
		/// dynamic implementations where the control is created on the fly during callback. This property is IntenalOnly.
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue(false),
		Browsable(false),
		EditorBrowsable( EditorBrowsableState.Never )
		]
		public bool DynamicValidation
		{
			// Forwarded to the helper, which decides whether the extra per-event processing runs.
			set{ this._Helper.DynamicValidation = value; }
			get{ return this._Helper.DynamicValidation; }
		}

		/// <summary>
		/// The <b>Refresh</b> method is InternalOnly.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void Refresh()
		{
		}

		/// <summary>
		/// Returns JavaScript text that can be inserted into the webpage to initialize
		/// values used by this instance control.<p>
		/// Example:<br>
		/// &lt;%=txtUploadedFiles.GetCallbackEventReference("UploadedFiles","document.forms[0].nameless.value")%&gt;<br>
		/// Since there may be multiple UploadedFiles controls registered on the same Page, you must qualify
		/// the GetCallbackEventReference function with the control instance name.
		/// </p>
		/// </summary>
		/// <param name="eventName">The name of the enumerated action value that the arguments belong to.</param>
		/// <param name="argument">Any string value, in this case a JavaScript text block.</param>
		/// <returns></returns>
		public string GetCallbackEventReference( string eventName, string argument)
		{
			// The helper builds the client callback call from the event name and argument string.
			// This class only passes the result through.
			return this._Helper.BuildCallbackScript(eventName, argument);
		}

		/// <summary>
		/// Exposes the control's ViewState property data to callback user code. This method is InternalOnly.
		/// </summary>
		/// <returns></returns>
		public object GetViewState()
		{
			// Returns whatever the helper's InvokeControlSaveViewState produces, so callback code
			// sees the same state object the helper works with.
			return this._Helper.InvokeControlSaveViewState();
		}

		/// <summary>
		/// Exposes the control's script buffer as a string to callback user
		/// code. The ILiveCallbackHandler interface specifies that content in this
		/// buffer is appended to all other instances this buffer are concatenated into
		/// a single response string after callback processing. This method is InternalOnly.
		/// </summary>
		/// <returns></returns>
		public string GetScript()
		{
			// Returns the script the helper generates for this instance, not the BufferedScript
			// content.
			return this._Helper.GetAutogenScript();
		}
		/// <summary>
		/// Returns the reference to the client-side CSS code component of this control's script.
		/// </summary>
		/// <returns></returns>
		public string GetScriptStyleReference()
		{
			return this._Helper.GetStyleObjectName();
		}
		/// <summary>
		/// Returns the reference to the client-side JavaScript object of this control's script.
		/// </summary>
		/// <returns></returns>
		public string GetScriptObjectReference()
		{
			return this._Helper.GetStyleScriptReference();
		}
		/// <summary>
		/// Exposes the <b>LoadViewState</b> method to callback code. This method is InternalOnly.
		/// </summary>
		/// <param name="state"></param>
		internal void RestoreViewStateInternal( object state )
		{
			// Calls the base LoadViewState directly and so skips this class's override, which
			// means the helper's RestoreVisibility step does not run on this path.
			base.LoadViewState( state );
		}
		/// <summary>
		/// Exposes the <b>SaveViewState</b> method to callback code. This method is InternalOnly.
		/// </summary>
		/// <returns></returns>
		internal object SaveViewStateInternal()
		{
			// Calls the base SaveViewState directly, giving callback code the plain ViewState
			// snapshot.
			return base.SaveViewState();
		}

		/// <summary>
		/// When <b>true</b>, the control is visible on the browser.
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue(false),
		BriderixDescription( "Desc_Control_Visible" )
		]
		public override bool Visible
		{
			get
			{
				// Kept in ViewState under "Visible" with a default of false. At runtime
				// BuildLayout turns a false value into a display:none style rather than dropping
				// the markup.
				object obj = this.ViewState["Visible"];
				return( ( obj == null ) ? false : (bool) obj );
			}
			set{ this.ViewState["Visible"] = value; }

		}

		/// <summary>
		/// Specifies where on the browser the LEFT edge of the control is positioned. Only works wihtin a relative positioned
		/// context. Browser support varies considerably. If the browser window is resized with positioned controls placed on the form
		/// the context of their position may be lost. A Unit value of Empty removes all previously
		/// applied Left styles from the `style' HTML attribute.
		/// </summary>
		[
		Category("Layout"),
		DefaultValue(typeof(System.Web.UI.WebControls.Unit),""),
		Browsable(false),
		BriderixDescription( "Desc_Control_Left" )
		]
		public Unit Left
		{
			// Left and Top are held and applied by the helper. This control reads neither of them
			// directly.
			set{ this._Helper.Left = value; }
			get{ return this._Helper.Left; }
		}

		/// <summary>
		/// Specifies where on the browser the TOP edge of the control is positioned. Only works wihtin a relative positioned
		/// context. Browser support varies considerably. If the browser window is resized with positioned controls placed on the form
		/// the context of their position may be lost. A Unit value of Empty removes all previously
		/// applied Top styles from the `style' HTML attribute.
		/// </summary>			
		[
		Category("Layout"),
		DefaultValue(typeof(System.Web.UI.WebControls.Unit),""),
		Browsable(false),
		BriderixDescription( "Desc_Control_Top" )
		]
		public Unit Top
		{
			set{ this._Helper.Top = value; }
			get{ return this._Helper.Top; }
		}
		#endregion

		#region ILiveWebControl Emulation
		/// <summary>
		/// Fires when a context menu is requested on the control.
		/// </summary>
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never),Category("Action"),BriderixDescription( "Desc_ILiveWebControl_ContextMenuChanged" )]
		public event Briderix.PowerWEB.FileUpload.LocationEventHandler ContextMenuChanged
		{
			// The context-menu, double-click and help events keep their handlers in the helper.
			// The key, mouse, focus and click events below use this control's own Events list and
			// the private key objects.
			add{ this._Helper.AddContextMenuHandler(value);}
			remove{ this._Helper.RemoveContextMenuHandler(value);}
		}
		/// <summary>
		/// Fires when the control is double-clicked.
		/// </summary>
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never),Category("Action"),BriderixDescription( "Desc_ILiveWebControl_DoubleClick" )]
		public event Briderix.PowerWEB.FileUpload.LocationEventHandler DoubleClick
		{
			add{ this._Helper.AddDoubleClickHandler(value);}
			remove{ this._Helper.RemoveDoubleClickHandler(value);}
		}
		/// <summary>
		/// Fires when help is requested on the control.
		/// </summary>
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never),Category("Action"),BriderixDescription( "Desc_ILiveWebControl_HelpRequested" )]
		public event Briderix.PowerWEB.FileUpload.LocationEventHandler HelpRequested
		{
			add{ this._Helper.AddHelpHandler(value);}
			remove{ this._Helper.RemoveHelpHandler(value);}
		}
		/// <summary>
		/// Fires when a key is pushed down while the control has focus.
		/// This event fires from an onkeydown browser event.
		/// The physical key that was pressed is available from the Keydown Change event args
		/// property.
		/// </summary>
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never),Category("Action"),BriderixDescription( "Desc_ILiveWebControl_KeyDown" )]
		public event KeyEventHandler KeyDown
		{
			// Adding a handler combines the delegate under m_EventKeyDown, and removing one takes
			// it back out of that same list.
			add{ base.Events.AddHandler(m_EventKeyDown, value );}
			remove{ base.Events.RemoveHandler(m_EventKeyDown, value );}
		}
		/// <summary>
		/// Fires when a key that was pushed down while the control has focus is raised while
		/// the control has focus.
		/// This event fires from an onkeyup browser event.
		/// The physical key that was pressed is available from the Keydown Change event args
		/// property.
		/// </summary>
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never),Category("Action"),BriderixDescription( "Desc_ILiveWebControl_KeyUp" )]
		public event KeyEventHandler KeyUp
		{
			add{ base.Events.AddHandler(m_EventKeyUp, value );}
			remove{ base.Events.RemoveHandler(m_EventKeyUp, value );}
		}
		/// <summary>
		/// Fires when a key event is raised with a key that generates an ANSI character
		/// when the control has focus.
		/// This event fires from an onkeypress browser event.
		/// The physical key that was pressed is available from the Keydown Change event args
		/// property.
		/// </summary>
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never),Category("Action"),BriderixDescription( "Desc_ILiveWebControl_KeyPress" )]
		public event KeyEventHandler KeyPress
		{
			add{ base.Events.AddHandler(m_EventKeyPress, value );}
			remove{ base.Events.RemoveHandler(m_EventKeyPress, value );}
		}
		/// <summary>
		/// Fires when the mouse enters the control area.
		/// </summary>
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never),Category("Action"),BriderixDescription( "Desc_ILiveWebControl_MouseEnter" )]
		public event Briderix.PowerWEB.FileUpload.LocationEventHandler MouseEnter
		{
			add{ base.Events.AddHandler(m_EventMouseEnter, value );}
			remove{ base.Events.RemoveHandler(m_EventMouseEnter, value );}
		}
		/// <summary>
		/// Fires when the mouse leaves the control area.
		/// </summary>
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never),Category("Action"),BriderixDescription( "Desc_ILiveWebControl_MouseLeave" )]
		public event Briderix.PowerWEB.FileUpload.LocationEventHandler MouseLeave
		{
			add{ base.Events.AddHandler(m_EventMouseLeave, value );}
			remove{ base.Events.RemoveHandler(m_EventMouseLeave, value );}
		}
		/// <summary>
		/// Fires when a mouse button is pressed over the control area.
		/// </summary>
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never),Category("Action"),BriderixDescription( "Desc_ILiveWebControl_MouseDown" )]
		public event Briderix.PowerWEB.FileUpload.LocationEventHandler MouseDown
		{
			add{ base.Events.AddHandler(m_EventMouseDown, value );}
			remove{ base.Events.RemoveHandler(m_EventMouseDown, value );}
		}
		/// <summary>
		/// Fires when a mouse button is released over the control area.
		/// </summary>
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never),Category("Action"),BriderixDescription( "Desc_ILiveWebControl_MouseUp" )]
		public event Briderix.PowerWEB.FileUpload.LocationEventHandler MouseUp
		{
			add{ base.Events.AddHandler(m_EventMouseUp, value );}
			remove{ base.Events.RemoveHandler(m_EventMouseUp, value );}
		}
		/// <summary>
		/// Fires when the control has input focus.
		/// </summary>
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never),Category("Action"),BriderixDescription( "Desc_ILiveWebControl_GotFocus" )]
		public event System.EventHandler GotFocus
		{
			add{ base.Events.AddHandler(m_EventGotFocus, value );}
			remove{ base.Events.RemoveHandler(m_EventGotFocus, value );}
		}
		/// <summary>
		/// Fires as a result of focus leaving the input element.
		/// This event does not fire until focus leaves the element.
		/// </summary>
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never),Category("Action"),BriderixDescription( "Desc_ILiveWebControl_LostFocus" )]
		public event System.EventHandler LostFocus
		{
			add{ base.Events.AddHandler(m_EventLostFocus, value );}
			remove{ base.Events.RemoveHandler(m_EventLostFocus, value ); }
		}
		/// <summary>
		/// Fires when the control area is clicked.
		/// </summary>
		[Browsable(false),EditorBrowsable(EditorBrowsableState.Never),Category("Action"),BriderixDescription( "Desc_ILiveWebControl_LocationClick")]
		public event Briderix.PowerWEB.FileUpload.LocationEventHandler LocationClick
		{
			add{ base.Events.AddHandler(m_EventLocationClick, value );}
			remove{ base.Events.RemoveHandler(m_EventLocationClick, value);}
		}

		private void OnMouseEnter( LocationEventArgs e )
		{
			// Looks up the combined delegate for the key and calls it only if at least one handler
			// is attached, so raising an event with no subscribers does nothing.
			LocationEventHandler handler = (LocationEventHandler)base.Events[m_EventMouseEnter];
			if( handler != null ) handler( this, e );
		}
		private void OnMouseLeave( LocationEventArgs e )
		{
			LocationEventHandler handler = (LocationEventHandler)base.Events[m_EventMouseLeave];
			if( handler != null ) handler( this, e );
		}
		private void OnMouseUp( LocationEventArgs e )
		{
			LocationEventHandler handler = (LocationEventHandler)base.Events[m_EventMouseUp];
			if( handler != null ) handler( this, e );
		}
		private void OnMouseDown( LocationEventArgs e )
		{
			LocationEventHandler handler = (LocationEventHandler)base.Events[m_EventMouseDown];
			if( handler != null ) handler( this, e );
		}

		private void OnKeyPress( KeyEventArgs e )
		{
			KeyEventHandler handler = (KeyEventHandler)base.Events[m_EventKeyPress];
			if( handler != null ) handler( this, e );
		}
		private void OnKeyDown( KeyEventArgs e )
		{
			KeyEventHandler handler = (KeyEventHandler)base.Events[m_EventKeyDown];
			if( handler != null ) handler( this, e );
		}
		private void OnKeyUp( KeyEventArgs e )
		{
			KeyEventHandler handler = (KeyEventHandler)base.Events[m_EventKeyUp];
			if( handler != null ) handler( this, e );
		}
		private void OnGotFocus( System.EventArgs e )
		{
			System.EventHandler handler = (System.EventHandler)base.Events[m_EventGotFocus];
			if( handler != null ) handler( this, e );
		}
		private void OnLostFocus( System.EventArgs e )
		{
			System.EventHandler handler = (System.EventHandler)base.Events[m_EventLostFocus];
			if( handler != null ) handler( this, e );
		}

		/// <summary>
		/// Internal, so other classes in the assembly can raise LocationClick with their own
		/// LocationEventArgs. Subscribers receive this control as the sender.
		/// </summary>
		internal void RaiseLocationClick(LocationEventArgs e)
		{
			LocationEventHandler handler = (LocationEventHandler)base.Events[m_EventLocationClick];
			if( handler != null ) handler( this, e );
		}

		#endregion


		/// <summary>
		///  Called on the control's first INIT event. Required for Callback logic. This method is InternalOnly.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(EventArgs e)
		{
			// The helper is initialized with the current Context before base.OnInit raises the
			// Init event, so Init handlers already see a prepared helper.
			this._Helper.InitializePage( this.Context, e );
			base.OnInit( e );
		}

		/// <summary>
		/// Called on the 2nd <b>OnPreRender</b> event. Submits callback client code. This method is InternalOnly.
		/// </summary>
		/// <param name="e"></param>
		override protected void OnPreRender(EventArgs e)
		{
			// Base first, so PreRender handlers run before the helper emits its client callback
			// code.
			base.OnPreRender(e);
			this._Helper.RaisePreRender( e );
		}

		/// <summary>
		/// Called on the <b>OnLoad</b> event. Submits callback client code. This method is InternalOnly.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			// The Load event is raised before the helper's OnLoad step runs.
			base.OnLoad(e);
			this._Helper.OnLoad( e );
		}

		/// <summary>
		/// Called to load a previously saved ViewState object. See ILiveCallbackHandler Interface documentation. This method is InternalOnly.
		/// </summary>
		/// <param name="savedState"></param>
		protected override void LoadViewState(object savedState)
		{
			// After the base class restores ViewState, the helper reapplies visibility from the
			// same saved state object.
			base.LoadViewState (savedState);
			this._Helper.RestoreVisibility( savedState );
		}

		/// <summary>
		/// Saves the current ViewState object. See ILiveCallbackHandler Interface documentation. This method is InternalOnly.
		/// </summary>
		/// <returns></returns>
		protected override object SaveViewState()
		{
			// Adds nothing to the base snapshot. Styles and flags reach ViewState through the base
			// class and the tracked style objects.
			return base.SaveViewState ();
		}

		/// <summary>
		/// Called during rendering to output storage elements of a control's complete state,
		/// including style-related attributes, layout style and JavaScript bound to events. This method is InternalOnly.
		/// </summary>
		/// <param name="writer"></param>
		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			// Add attributes for client code
			this._Helper.AddClientAttributes( writer );
			// Helper attributes go into the writer first, then the base class adds id, style and
			// other WebControl attributes. All of them end up on the same opening div tag.
			base.AddAttributesToRender (writer);
		}

		/// <summary>
		/// Writes a representation of the control to the HTML output stream. This event/method is InternalOnly.
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Order matters here: BuildLayout rebuilds the children and moves Height aside,
			// base.Render writes the div and its children, and then the client object script
			// follows the markup it refers to.
			this.BuildLayout();

			base.Render (writer);

			// No client script is written at design time because there is no browser runtime to
			// run it.
			if( !this.isDesignTime )
			{
				// For a ClientID of "P1" this writes "var P1_ProgressPanel = new
				// pwProgressPanel('P1', ...)", passing the uploading text and the hour, minute and
				// second labels. Single quotes in those texts are escaped with a backslash so they
				// stay inside the JavaScript string literals.
				writer.Write( "<script>" +
					"var " + ScriptID + " = new pwProgressPanel('" + this.ClientID + "'," +
					"'" + this.StatusTextUploading.Replace("'","\\'") + "'," +
					"'" + this.HourUnitLabel.Replace("'","\\'") + "'," +
					"'" + this.MinuteUnitLabel.Replace("'","\\'") + "'," +
					"'" + this.SecondUnitLabel.Replace("'","\\'") + "'" +
					");" +
					this.pendingScript +
					"</script>");
			}

			// Clear out any width for outerdiv
			this.Height = this.outerDivHeight;
		}

		internal void BuildLayout()
		{
			// With no HTTP context the code is running in a designer. Only the constructors set
			// the flag back to false.
			if( HttpContext.Current == null )
			{
				this.isDesignTime = true;
			}

			// Clearing first keeps repeated builds, such as one per render, from stacking
			// duplicate children.
			this.Controls.Clear();

			Panel panelContainer = null;
			// At design time a transparent Panel wraps the content so the background image can be
			// shown through the Panel's BackImageUrl instead of a CSS background on this control.
			if( this.isDesignTime )
			{
				panelContainer = new Panel();
				this.Controls.Add( panelContainer );
				panelContainer.BackColor = Color.Transparent;
			}

			// All layout styling below goes to the design-time Panel when one exists, otherwise to
			// this control's own div.
			WebControl container = ( ( panelContainer == null )? (WebControl)this:(WebControl)panelContainer );

			container.Style.Remove("padding");
			// Padding is 5px on the top, bottom and left with none on the right. The right-hand
			// gap comes from innerDiv's 5px right padding.
			container.Style.Add("padding","5px 0px 5px 5px");
			
			container.Style.Remove("margin");
			container.Style.Add("margin", "0 0 0 0");

			// The height style and the Height property are both cleared so the outer div can grow
			// with its content. The requested height is carried by postDiv instead.
			container.Style.Remove("height");

			this.outerDivHeight = this.Height;
			this.Height = Unit.Empty;

			HtmlGenericControl innerDiv = new HtmlGenericControl("div");
			innerDiv.Style.Add("float","left");
			innerDiv.Style.Add("margin","0 0 0 0");
			innerDiv.Style.Add("padding","0 5px 0 0");

			HtmlGenericControl postDiv = new HtmlGenericControl("div");

			// postDiv is a 1px-wide right float that sets the minimum height. For Height 120px it
			// becomes 120px tall, and with no Height it is 1px. Unit.Value ignores the unit type,
			// so a Height of 50% yields 50px.
			double postHeight = (this.outerDivHeight.IsEmpty ? 1 : this.outerDivHeight.Value );
			postDiv.Style.Add("width", "1px");
			postDiv.Style.Add("height", postHeight.ToString() + "px" );
			postDiv.Style.Add("float", "right");

			HtmlGenericControl clearDiv = new HtmlGenericControl("div");
			// Clearing both floats makes the container enclose innerDiv and postDiv.
			clearDiv.Style.Add("clear","both");

			container.Controls.Add( innerDiv );
			container.Controls.Add( postDiv );
			container.Controls.Add( clearDiv );

			// Starts each build with no queued extra script.
			this.pendingScript = "";

			// At runtime a panel whose Visible is false starts hidden, and any full postback that
			// is not a callback also renders it hidden. At design time the Visible test is
			// skipped, so the preview shows unless that postback condition holds.
			if( ( !this.isDesignTime && !this.Visible ) || ( this.Page != null && this.Page.IsPostBack && !this.IsCallback ) )
			{
				this.Style.Add("display","none");
			}

			// Writes the 300px default into Width itself, so the inner width, the design Panel and
			// HandleWidth all see a real value.
			if( this.Width.IsEmpty )
			{
				this.Width = Unit.Pixel( 300 );
			}

			// The inner column is 8px narrower than the control. For the default 300px it is 292px
			// wide.
			innerDiv.Style.Add("width", ( this.Width.Value - 8 ).ToString() + "px" );

			if( panelContainer != null )
			{
				// Sizes the design-time Panel to the control's width and to the saved outer
				// height.
				panelContainer.Width = Width;
				panelContainer.Height = outerDivHeight;
			}

			// Collects a CSS background shorthand value. For example, BackgroundImageUrl
			// "~/img/bg.gif" under application path "/app" with a BackColor set gives
			// "url('/app/img/bg.gif') left top" followed by the color.
			string styles = "";

			// Drops any background left from an earlier build before a new one is composed.
			this.Style.Remove("background");

			if( panelContainer != null )
			{
				panelContainer.BackImageUrl = this.BackgroundImageUrl;
				panelContainer.BackColor = Color.Transparent;
			}
			else
			{
				// A transparent or unset BackColor adds nothing, so only a real color is added to
				// the shorthand.
				if( !this.BackColor.IsEmpty && this.BackColor != Color.Transparent )
				{
					styles += System.Drawing.ColorTranslator.ToHtml(this.BackColor);
				}
				if( this.BackgroundImageUrl != null && this.BackgroundImageUrl != String.Empty )
				{
					// Replace the application root marker with the application path.
					string bgrUrl = this.BackgroundImageUrl;
					// Every "~" in the URL is replaced with the application path, without its
					// trailing "/" at the site root. This needs Page to be non-null at runtime.
					bgrUrl = bgrUrl.Replace("~", this.Page.Request.ApplicationPath.TrimEnd('/'));
					styles = "url('" + bgrUrl + "') left top " + styles;
				}
				if( styles != "" )
				{
					// The background style is added only when a color or an image produced text.
					this.Style.Add("background", styles );
				}
			}

			if( this.ShowStatusText )
			{
				Label lblText = new Label();

				// The label is empty at runtime because client script fills it. The designer shows
				// the uploading text as a preview.
				lblText.Text = ( this.isDesignTime ? this.StatusTextUploading : "" );
				// Starts from the whole StatusStyle, then clears the copied height and text-align
				// so that only an explicitly set alignment is emitted.
				lblText.ControlStyle.CopyFrom(this.StatusStyle);
				lblText.Style.Remove("text-align");
				lblText.Height = Unit.Empty;
				lblText.ID = this.ID + "_StatusText";

				if( this.StatusStyle.TextAlign != HorizontalAlign.NotSet )
				{
					// The enum name is lower-cased into CSS, so TextAlign.Right becomes
					// "text-align: right".
					lblText.Style.Add( "text-align", this.StatusStyle.TextAlign.ToString().ToLower() );
				}

				innerDiv.Controls.Add( lblText );

			}

			HtmlGenericControl progFileContainer = new HtmlGenericControl("div");
			// Takes its width from ProgressBarStyle, whose getter runs HandleWidth. That gives
			// 100% at runtime and a computed pixel width at design time.
			progFileContainer.Style.Add("width", this.ProgressBarStyle.Width.ToString() );
			progFileContainer.Attributes.Add("id", this.ClientID + "_ProgFileContainer");

			innerDiv.Controls.Add( progFileContainer );

			// The designer shows two sample bars at 100% and 45%. At runtime a single empty 0% bar
			// is emitted with ids built from ClientID and "_ProgFile_ProtoType".
			if( this.isDesignTime )
			{
				HtmlGenericControl progFileTest1 = new HtmlGenericControl("div");
				HtmlGenericControl progFileTest2 = new HtmlGenericControl("div");

				progFileTest1.InnerHtml = MakeProgressBar("ProgFile_1", "file1.txt", 100);
				progFileTest2.InnerHtml = MakeProgressBar("ProgFile_2", "file2.txt", 45);
				progFileTest1.Attributes.Add("id", this.ClientID + "_ProgFile_1_Container");
				progFileTest2.Attributes.Add("id", this.ClientID + "_ProgFile_2_Container");

				progFileContainer.Controls.Add( progFileTest1 );
				progFileContainer.Controls.Add( progFileTest2 );
			}
			else
			{
				HtmlGenericControl progFileTest = new HtmlGenericControl("div");
				progFileTest.InnerHtml = MakeProgressBar("ProgFile_ProtoType", "", 0);

				progFileTest.Attributes.Add("id", this.ClientID + "_ProgFile_ProtoType_Container");
				progFileContainer.Controls.Add( progFileTest );
			}

			// The whole cancel area, whether an image or a button, is emitted only when the cancel
			// style's Visible flag is set.
			if( this.CancelButtonStyle.Visible )
			{
				HtmlGenericControl cancelContainer = new HtmlGenericControl("div");
				cancelContainer.Style.Add("width","100%");
				cancelContainer.Style.Add("text-align",this.CancelButtonStyle.ButtonAlign.ToString().ToLower() );
				cancelContainer.Style.Add("margin","2px 0 0 0");
		
				HtmlControl buttonControl = null;
				HtmlControl cancelImage = null;
				HtmlControl disabledImage = null;

				// The CancelButtonImageUrl getter never returns null, so a non-empty URL selects
				// the image variant and an empty one selects a plain input button.
				if( this.CancelButtonImageUrl != "" )
				{
					// Image button
					buttonControl = new HtmlGenericControl("img");
					buttonControl.Attributes.Add("id",this.ClientID + "_CancelButton");
					buttonControl.Style.Add("cursor","pointer");
					if( !this.isDesignTime )
					{
						// At runtime the visible image starts with the disabled picture. The
						// designer shows the normal picture.
						buttonControl.Attributes.Add("src",PostBackHelpers.ResolveUrl( this, this.CancelButtonDisabledImageUrl));
					}
					else
					{
						buttonControl.Attributes.Add("src",PostBackHelpers.ResolveUrl( this, this.CancelButtonImageUrl));
					}

					// Image mouse over
					cancelImage = new HtmlGenericControl("img");
					// Hidden img elements with the ids _CancelButton_img and _CancelButton_imgD
					// carry the normal and disabled images alongside the visible button.
					cancelImage.Attributes.Add("src", PostBackHelpers.ResolveUrl( this, this.CancelButtonImageUrl));
					cancelImage.Attributes.Add("id", this.ClientID + "_CancelButton_img");
					cancelImage.Attributes.Add("style","display:none;");

					disabledImage = new HtmlGenericControl("img");
					// The getter never returns null, so this test depends only on whether a
					// disabled URL is set. Without one, the hidden disabled image falls back to
					// the normal image.
					if( this.CancelButtonImageUrl != null && this.CancelButtonDisabledImageUrl != "" )
					{
						disabledImage.Attributes.Add("src", PostBackHelpers.ResolveUrl( this, this.CancelButtonDisabledImageUrl));
					}
					else
					{
						disabledImage.Attributes.Add("src", PostBackHelpers.ResolveUrl( this, this.CancelButtonImageUrl));
					}
					disabledImage.Attributes.Add("id", this.ClientID + "_CancelButton_imgD");
					disabledImage.Attributes.Add("style","display:none;");

					if( this.CancelButtonStyle.Text != "" )
					{
						// The button text becomes the image's alt text only when it is non-empty.
						buttonControl.Attributes.Add("alt", this.CancelButtonStyle.Text );
					}
					cancelContainer.Controls.Add( cancelImage );
					cancelContainer.Controls.Add( disabledImage );
				}
				else
				{
					// Cancel button
					buttonControl = new HtmlGenericControl("input");
					buttonControl.Attributes.Add("type","button");
					// The input button shows CancelButtonStyle.Text as its caption.
					buttonControl.Attributes.Add("value",this.CancelButtonStyle.Text);
					buttonControl.Attributes.Add("id",this.ClientID + "_CancelButton");

					if( !this.CancelButtonStyle.BackColor.IsEmpty )
					{
						buttonControl.Style.Add("background-color",System.Drawing.ColorTranslator.ToHtml(this.CancelButtonStyle.BackColor));
					}

					if( !this.CancelButtonStyle.ForeColor.IsEmpty )
					{
						buttonControl.Style.Add("color",System.Drawing.ColorTranslator.ToHtml(this.CancelButtonStyle.ForeColor));
					}
					if( !this.isDesignTime )
					{
						// At runtime the input button starts disabled. The designer leaves it
						// enabled.
						buttonControl.Attributes.Add("disabled","disabled");
					}
				}
				cancelContainer.Controls.Add(buttonControl);

				// CSS

				HtmlControl ctrlStyle = new HtmlGenericControl();
				// ctrlStyle and ctrlFont are scratch controls that only collect CSS pairs. They
				// are never added to the control tree, and their styles are copied onto the button
				// further down.
				HtmlControl ctrlFont = new HtmlGenericControl();

				if( !this.CancelButtonStyle.Width.IsEmpty )
				{
					ctrlStyle.Style.Add("width",this.CancelButtonStyle.Width.ToString());
				}
				if( !this.CancelButtonStyle.Height.IsEmpty )
				{
					ctrlStyle.Style.Add("height",this.CancelButtonStyle.Height.ToString());
				}

				// A border is emitted only for a real style. For example, Dashed with 2px and a
				// Red color gives "dashed 2px Red". An empty or zero width falls back to "1px",
				// and without a color the trailing space is trimmed.
				if( this.CancelButtonStyle.BorderStyle != BorderStyle.NotSet &&
					this.CancelButtonStyle.BorderStyle != BorderStyle.None )
				{
					string border = this.CancelButtonStyle.BorderStyle.ToString().ToLower() + " ";
					if( this.CancelButtonStyle.BorderWidth.Value > 0 )
					{
						border += this.CancelButtonStyle.BorderWidth.ToString() + " ";
					}
					else
					{
						border += "1px ";
					}

					if( !this.CancelButtonStyle.BorderColor.IsEmpty )
					{
						border += System.Drawing.ColorTranslator.ToHtml(this.CancelButtonStyle.BorderColor);
					}
					ctrlStyle.Style.Add("border",border.Trim());
				}

				// Font
 
				FontInfo font = this.CancelButtonStyle.Font;

				if( font.Names.Length > 0 )
				{
					// Font names are joined with commas, so {"Arial","Verdana"} becomes
					// "Arial,Verdana".
					ctrlFont.Style.Add("font-family", String.Join(",",font.Names));
				}
				if( !font.Size.IsEmpty )
				{
					ctrlFont.Style.Add("font-size",font.Size.ToString());
				}
				if( font.Bold )
				{
					ctrlFont.Style.Add("font-weight","bold");
				}
				if( font.Italic )
				{
					ctrlFont.Style.Add("font-style","italic");
				}
				if( font.Underline || font.Overline || font.Strikeout )
				{
					// Builds a space-separated list and trims it, so underline plus strikeout
					// gives "underline line-through".
					string decor = "";
					if( font.Underline )
					{
						decor += "underline ";
					}
					if( font.Overline )
					{
						decor += "overline ";
					}
					if( font.Strikeout )
					{
						decor += "line-through";
					}
					ctrlFont.Style.Add("text-decoration",decor.Trim());
				}

				// Special handling: push the style onto the button
				// itself instead of the parent DIV. Also set class if defined

				if( buttonControl != null )
				{
					// Copies every collected size, border and font pair onto the button element
					// itself rather than onto the surrounding div.
					foreach( string key in ctrlStyle.Style.Keys )
					{
						buttonControl.Style.Add(key,ctrlStyle.Style[key]);
					}
					foreach( string key in ctrlFont.Style.Keys )
					{
						buttonControl.Style.Add(key,ctrlFont.Style[key]);
					}
					if( this.CancelButtonStyle.CssClass != "" )
					{
						// A CSS class set on the style replaces any existing class attribute on
						// the button.
						buttonControl.Attributes.Remove("class");
						buttonControl.Attributes.Add("class", this.CancelButtonStyle.CssClass );
					}
				}

				// The cancel area is added after the progress bars, so it renders beneath them in
				// the inner column.
				innerDiv.Controls.Add( cancelContainer );


			}

			{
				// TABLE containing progress statistics
				if( this.ShowUploadSpeed || this.ShowUploadBytes || this.ShowFileCount || this.ShowUploadTime || this.ShowUploadTime )
				{
					// The statistics table is built only when at least one statistic is enabled.
					// Each enabled statistic adds one row, and the time option adds two.
					HtmlTable tblFileData = new HtmlTable();
					tblFileData.Width = "100%";
					tblFileData.Border = 0;
					tblFileData.CellPadding = 2;
					tblFileData.CellSpacing = 0;

					if( this.ShowUploadSpeed )
					{
						// The placeholder text shows the display format until client updates
						// replace it. With the default second label it reads "0000.00 KB/sec.".
						this.RenderProgressDataRow( tblFileData, "UploadSpeed", this.UploadSpeedLabel, "0000.00 KB/"+this.SecondUnitLabel);
					}
					if( this.ShowUploadBytes )
					{
						this.RenderProgressDataRow( tblFileData, "UploadBytes", this.UploadBytesLabel, "00000.00 KB" );
					}
					if( this.ShowFileCount )
					{
						this.RenderProgressDataRow( tblFileData, "UploadCount", this.UploadFileCountLabel, "0 / 0" );
					}
					if( this.ShowUploadTime )
					{
						// The elapsed and remaining rows share one switch and use the minute and
						// second unit labels in their placeholders.
						this.RenderProgressDataRow( tblFileData, "UploadTimeElapsed", this.UploadTimeElapsedLabel, "00 "+this.MinuteUnitLabel+" 00 "+this.SecondUnitLabel );
						this.RenderProgressDataRow( tblFileData, "UploadTimeRemaining", this.UploadTimeRemainingLabel, "00 "+this.MinuteUnitLabel+" 00 "+this.SecondUnitLabel );
					}
					innerDiv.Controls.Add( tblFileData );
				}
				{
					// The close link is built only for ManualCloseOnComplete. It is hidden at
					// runtime and shown in the designer.
					if( this.CloseBehavior == CloseBehavior.ManualCloseOnComplete )
					{
						HtmlGenericControl linkContainer = new HtmlGenericControl("div");
						linkContainer.Style.Add("width","100%");
						linkContainer.Style.Add("height","14px");
						linkContainer.Style.Add("text-align","right");
						linkContainer.Style.Add("margin","2px");
						linkContainer.Style.Add("cursor","pointer");
						// The id is built from ID rather than ClientID, unlike the ids written
						// into the progress bar markup.
						linkContainer.ID = this.ID + "_CloseLink";
						if( !this.isDesignTime )
						{
							linkContainer.Style.Add("display","none;");
						}
				
						HtmlGenericControl linkControl = new HtmlGenericControl("div");
						linkControl.InnerText = this.ManualCloseLinkText;
						linkControl.Style.Add("font-size","10px");
						linkControl.Style.Add("cursor","pointer");
						linkControl.Style.Add("text-decoration","underline");
						linkControl.Style.Add("display","block");
						linkControl.Style.Add("float","right");
						// Clicking calls pwCloseProgressPanel with this ClientID and a delay of 0,
						// the same function that Hide queues from the server.
						linkControl.Attributes.Add("onclick", "pwCloseProgressPanel('" + this.ClientID + "',0);" );
						
						linkContainer.Controls.Add(linkControl);

						HtmlGenericControl linkClearDiv = new HtmlGenericControl("div");
						linkClearDiv.Style.Add("clear","both");
						linkContainer.Controls.Add( linkClearDiv );

						innerDiv.Controls.Add( linkContainer );

					}
				}
			}
		}


		/// <summary>
		/// Builds one progress bar as an HTML string with ##outer##, ##inner##, ##bar## and
		/// ##text## placeholders, each filled by a Replace call. The structure is an outer div for
		/// border and background, a relative inner div, an absolute bar div with id
		/// ClientID_progressID, and an absolute text div with id ClientID_progressID_Text.
		/// </summary>
		private string MakeProgressBar(string progressID, string fileName, int pct)
		{
			// Reading ProgressBarStyle runs HandleWidth and creates the style with its defaults on
			// first use.
			ProgBarStyle barStyle = this.ProgressBarStyle;

			// style buildup
			string styleBar = "";
			
			string template = @"<div style='" + styleBar + "##outer##'>" +
				"<div style='##inner##'>" +
				"<div id='"+this.ClientID+"_"+progressID+"' style='##bar##'></div>" +
				"<div id='"+this.ClientID+"_"+progressID+"_Text' style='##text##'>"+fileName+"</div>" +
				"</div></div>";

			// Styles applied to outer DIV
			
			string styleOuterDiv = "margin:1px 0 0 0;"+
				"position:relative;"+
				"width:100%;"+
				"height:"+barStyle.Height.ToString()+";"+
				"padding:0px;";

			// A border is written only when the style, width and color are all set. The defaults
			// give "border:Solid 1px Gray;".
			if( barStyle.BorderStyle != BorderStyle.None && barStyle.BorderStyle != BorderStyle.NotSet )
			{
				if( !barStyle.BorderWidth.IsEmpty )
				{
					if( !barStyle.BorderColor.IsEmpty )
					{
						styleOuterDiv +="border:"+barStyle.BorderStyle.ToString()+" "+barStyle.BorderWidth.ToString()+" "+System.Drawing.ColorTranslator.ToHtml(barStyle.BorderColor)+";";
					}
				}
			}

			// Builds a background shorthand with the image first, positioned at "0 0", and the
			// color after it, so the color shows wherever the image does not cover.
			string sBKIMG = "";
			if( !barStyle.BackColor.IsEmpty && barStyle.BackColor != Color.Transparent ||
				this.ProgressBarBackImageUrl != "" )
			{
				sBKIMG += "background:";
				if( this.ProgressBarBackImageUrl != "" )
				{
					sBKIMG += "url(" + PostBackHelpers.ResolveUrl( this, this.ProgressBarBackImageUrl ) + ") 0 0 ";
				}
				if( !barStyle.BackColor.IsEmpty && barStyle.BackColor != Color.Transparent )
				{
					sBKIMG += ColorTranslator.ToHtml(barStyle.BackColor);
				}				
				styleOuterDiv += sBKIMG + ";";
			}
			// Each placeholder appears once in the template, so each Replace fills exactly one
			// style attribute.
			template = template.Replace("##outer##",styleOuterDiv);

			// Styles applied to inner DIV

			string styleInnerDiv = "position:relative;"+
				"width:100%;"+
				"height:"+barStyle.Height.ToString()+";"+
				"padding:0 0 0 0;";

			template = template.Replace("##inner##",styleInnerDiv);

			// Styles applied to progress bar DIV
			string percentPct = "0%";
			// The bar width comes from pct only at design time. At runtime every bar starts at 0%,
			// whatever pct is passed.
			if( this.isDesignTime )
			{
				percentPct = pct + "%";
			}

			// The bar's height is the style height's number with "px" appended (12px by default).
			// font-size:1px keeps the empty div from stretching to a text line height.
			string styleProgressDiv = "font-size:1px;position:absolute;" +
				"width:"+percentPct+";" +
				"height:"+barStyle.Height.Value+"px;" +
				"left:0px;top:0px;";

			// The bar gets a background only when a bar image or a non-transparent bar color
			// exists, composed the same way as the outer background.
			if( !barStyle.BarColor.IsEmpty && barStyle.BarColor != Color.Transparent ||
				this.ProgressBarImageUrl != "" )
			{
				styleProgressDiv += "background:";
				if( this.ProgressBarImageUrl != "" )
				{
					styleProgressDiv += "url(" + PostBackHelpers.ResolveUrl( this, this.ProgressBarImageUrl ) + ") 0 0 ";
				}
				if( !barStyle.BarColor.IsEmpty && barStyle.BarColor != Color.Transparent )
				{
					styleProgressDiv += ColorTranslator.ToHtml(barStyle.BarColor);
				}				
				styleProgressDiv += ";";
			}

			template = template.Replace("##bar##",styleProgressDiv);

			// Keyed text DIV
			
			string styleTextDiv = "display:block;text-align:center;position:absolute;left:0px;white-space:nowrap;width:100%;";

			// The decoration list is written with no trimming, so underline alone gives
			// "text-decoration:underline ;".
			if( barStyle.Font.Underline || barStyle.Font.Overline || barStyle.Font.Strikeout )
			{
				styleTextDiv += "text-decoration:" +
					(barStyle.Font.Underline ? "underline ":"") +
					(barStyle.Font.Overline ? "overline ":"") +
					(barStyle.Font.Strikeout?"line-through":"") +
					";";
			}
			// Font.Name is the first of the style's font names, and nothing is emitted when it is
			// empty.
			if( barStyle.Font.Name != "" )
			{
				styleTextDiv += "font-family:"+barStyle.Font.Name+";";
			}
			if( barStyle.Font.Italic )
			{
				styleTextDiv += "font-style:italic;";
			}
			if( barStyle.Font.Bold )
			{
				styleTextDiv += "font-weight:bold;";
			}
			if( !barStyle.ForeColor.IsEmpty )
			{
				styleTextDiv += "color:" + ColorTranslator.ToHtml(barStyle.ForeColor) + ";";
			}

			// The text is centered vertically when a font size is set: offset = (bar height − font
			// size) / 2 − 1, clamped at 0. The defaults of 12px and 10px give 0px, and a 20px bar
			// with 10px text gives 4px.
			if( !barStyle.Font.Size.IsEmpty )
			{
				styleTextDiv += "font-size:" + barStyle.Font.Size.ToString() + ";";

				int offset = (int)(((double)barStyle.Height.Value - barStyle.Font.Size.Unit.Value )/2 )-1;
				if( offset < 0 ) offset = 0;
				styleTextDiv += "top:" + offset + "px;";
			}
			// overflow:hidden clips long file names to the bar width, since white-space:nowrap
			// keeps them on one line.
			styleTextDiv += "overflow:hidden;";

			template = template.Replace("##text##", styleTextDiv);

			return template;
		}


		/// <summary>
		/// Adds one statistics row with a no-wrap label cell and a full-width value cell. The ids
		/// are ID_key_Label and ID_key_Value, so key "UploadSpeed" on ID "P1" gives
		/// "P1_UploadSpeed_Value".
		/// </summary>
		private void RenderProgressDataRow(HtmlTable table, string key, string label, string data)
		{
			HtmlTableRow row = new HtmlTableRow();
			HtmlTableCell labelCell = new HtmlTableCell();
			labelCell.NoWrap = true;
			Label labelLabel = new Label();
			labelLabel.ID = this.ID + "_" + key + "_Label";
			labelLabel.Text = label;
			// Label text uses LabelFont, which is bold by default. The value text uses the
			// control's own Font and ForeColor.
			labelLabel.ControlStyle.Font.CopyFrom( this.LabelFont);
			labelCell.Controls.Add( labelLabel );
			row.Cells.Add( labelCell );

			HtmlTableCell dataCell = new HtmlTableCell();
			dataCell.Width = "100%";
			Label dataLabel = new Label();
			dataLabel.ID = this.ID + "_" + key + "_Value";
			dataLabel.Text = data;
			dataLabel.ControlStyle.Font.CopyFrom( this.Font );
			dataLabel.ForeColor = this.ForeColor;
			dataLabel.Width = Unit.Percentage( 100 );
			dataCell.Controls.Add( dataLabel );
			row.Cells.Add( dataCell );

			table.Rows.Add( row );
		}

		internal string ScriptID
		{
			get
			{
				// Also the name of the JavaScript variable declared in Render. ClientID "P1" gives
				// "P1_ProgressPanel".
				return this.ClientID + "_ProgressPanel";
			}
		}

		internal void WriteProgressTimes( double fileIndex, int totalFiles, TimeSpan elapsedTimeSpan, TimeSpan remainingTimeSpan)
		{
			// Formats the time components with no zero padding, so 1 minute 5 seconds becomes
			// "0:1:5". The hours are whole hours, days included.
			string pctComplete = (int)elapsedTimeSpan.TotalHours + ":" + elapsedTimeSpan.Minutes + ":" + elapsedTimeSpan.Seconds;
			string timeLeft = (int)remainingTimeSpan.TotalHours + ":" + remainingTimeSpan.Minutes + ":" + remainingTimeSpan.Seconds;

			// The formatted strings are passed on unchanged as the elapsed and remaining texts.
			this.WriteProgressUpdate( fileIndex, totalFiles, pctComplete, timeLeft );
		}

		internal void WriteProgressUpdate( double fileIndex, int totalFiles, string timeElapsed, string timeRemaining )
		{
			// Queues a client update call. For ClientID "P1", fileIndex 2 and 5 files it writes
			// "pwUpdateProgressPanel('P1',2,5,'0:1:5','0:2:0');". Nothing reaches the browser
			// until the helper flushes BufferedScript.
			this.BufferedScript.Write("pwUpdateProgressPanel('" + this.ClientID +"'," + 
				fileIndex + "," +
				totalFiles + ",'" +
				timeElapsed + "','" +
				timeRemaining + "'" +
				");");
		}


		internal void WriteProgressBytes( long bytesReceived, long totalBytes, TimeSpan elapsedTimeSpan )
		{
			// Queues the byte counts and the milliseconds elapsed, from which the client shows the
			// uploaded bytes and the speed.
			this.BufferedScript.Write("pwUpdateProgressBytes('" + this.ClientID + "'," + bytesReceived + "," + totalBytes + "," +
				((long)elapsedTimeSpan.TotalMilliseconds) + ");" );
		}

		internal void WriteFileProgress( string progressID, string fileName, int pct )
		{
			// Backslashes are doubled before quotes are escaped. The reverse order would double
			// the backslash added in front of each quote. For example, C:\a'b.txt becomes
			// C:\\a\'b.txt inside the script string.
			this.BufferedScript.Write("pwUpdateFileProgress('" + 
				this.ClientID +"', '" + 
				progressID + "', '" + 
				fileName.Replace("\\", "\\\\").Replace("'","\\'") + "', "+
				pct.ToString() + ");" );
		}

		/// <summary>
		/// Message text to display during file transfer. This property is available if you need to change the
		/// default status text that displays during upload.
		/// </summary>
		[
		Category("Appearance"),
		DefaultValue("Uploading..."),
		BriderixDescription("Desc_StatusTextUploading")
		]
		public string StatusTextUploading
		{
			get
			{
				// Only an explicitly set value is kept in ViewState. When none is stored the
				// localized resource default is returned, and assigning null brings the default
				// back.
				string val = (string)this.ViewState["StatusTextUploading"];
				if (val==null) 
				{
					return( ResourceHelper.GetLocalizedString("ProgressPanel_StatusTextUploading_Default") );
				}
				return val;
			}
			set
			{
				this.ViewState["StatusTextUploading"] = value;
			}
		}

		/// <summary>
		/// Message text to display when file transfer is complete. Available to change the
		/// default status text that displays after upload.
		/// </summary>
		[
		Category("Appearance"),
		DefaultValue("Upload complete."),
		BriderixDescription("Desc_StatusTextComplete")
		]
		public string StatusTextComplete
		{
			get
			{
				string val = (string)this.ViewState["StatusTextComplete"];
				if (val==null) 
				{
					return( ResourceHelper.GetLocalizedString("ProgressPanel_StatusTextComplete_Default") );
				}
				return val;
			}
			set
			{
				this.ViewState["StatusTextComplete"] = value;
			}
		}

		/// <summary>
		/// Message text to display when file transfer is cancelled by the user. Available to change the
		/// default status text.
		/// </summary>
		[
		Category("Appearance"),
		DefaultValue("Upload cancelled."),
		BriderixDescription("Desc_StatusTextCancelled")
		]
		public string StatusTextCancelled
		{
			get
			{
				string val = (string)this.ViewState["StatusTextCancelled"];
				if (val==null) 
				{
					return( ResourceHelper.GetLocalizedString("ProgressPanel_StatusTextCancelled_Default") );
				}
				return val;
			}
			set
			{
				this.ViewState["StatusTextCancelled"] = value;
			}
		}

		/// <summary>
		/// Message text to display when file transfer fails. Available to change the
		/// default status text.
		/// </summary>
		[
		Category("Appearance"),
		DefaultValue("Upload failed!"),
		BriderixDescription("Desc_StatusTextFailed")
		]
		public string StatusTextFailed
		{
			get
			{
				string val = (string)this.ViewState["StatusTextFailed"];
				if (val==null) 
				{
					return( ResourceHelper.GetLocalizedString("ProgressPanel_StatusTextFailed_Default") );
				}
				return val;
			}
			set
			{
				this.ViewState["StatusTextFailed"] = value;
			}
		}

		/// <summary>
		/// Sets/gets the message text currently displayed. This property is typically
		/// set by client script to a value such as StatusTextUploading, StatusTextComplete,
		/// StatusTextCancelled or StatusTextFailed.
		/// </summary>
		[
		Category("Appearance"),
		DefaultValue(""),
		BriderixDescription("Desc_StatusText")
		]
		public string StatusText
		{
			get
			{
				string val = (string)this.ViewState["StatusText"];
				// Unlike the other texts, an unset StatusText reads as an empty string rather than
				// a localized default.
				return( val == null ? "" : val );
			}
			set
			{
				// Escapes the same way as WriteFileProgress, queues a pwSetProgressStatus call,
				// then stores the raw value in ViewState. A null value throws, because Replace is
				// called on it.
				string s = value.Replace("\\", "\\\\");
				s = s.Replace("'", "\\'");
				this.BufferedScript.Write("pwSetProgressStatus('" + this.ClientID + "', '" + s + "');" );
				this.ViewState["StatusText"] = value;

				// flag the status text as changed
				this.statusTextChanged = true;
			}
		}

		/// <summary>
		/// Sets/gets the hyperlink text to provide the user with the option of manually closing the control.
		/// This property is available as an option if you choose not to use the Auto-close function of
		/// combining CloseBehaviour=CloseOnComplete with FileUpload.RedirectOnSuccess. Useful in cases where
		/// file upload is taking place from a context that is not direcly relatd to form navigation.
		/// </summary>
		[
		Category("Appearance"),
		DefaultValue("close"),
		NotifyParentProperty(true),
		BriderixDescription("Desc_ManualCloseLinkText")
		]
		public string ManualCloseLinkText
		{
			get
			{
				string val = (string)this.ViewState["ManualCloseLinkText"];
				if (val==null) 
				{
					// When nothing has been set, the link text comes from the localized resource.
					return ResourceHelper.GetLocalizedString("ProgressPanel_ManualCloseLinkText_Default");
				}
				return val;
			}
			set
			{
				ViewState["ManualCloseLinkText"] = value;
			}
		}
		/// <summary>
		/// Sets/gets the width of the ProgressPanel control. Defaults to 300 pixels.
		/// </summary>
		[
		DefaultValue(typeof(Unit),"300px")
		]
		public override Unit Width
		{
			// Overridden only to attach the 300px DefaultValue for designers. The actual 300px
			// fallback is applied in BuildLayout.
			set{ base.Width = value; }
			get{ return base.Width; }
		}

		private Style LabelStyle
		{
			// Created on first access by copying the control's Font at that moment and forcing
			// bold. Later changes to the control's Font do not reach it.
			get
			{
				if( this._labelStyle == null )
				{
					this._labelStyle = new Style();
					this._labelStyle.Font.CopyFrom(Font);
					this._labelStyle.Font.Bold = true;
				}
				return this._labelStyle;
			}
		}

		/// <summary>
		/// Font information for the status labels (UploadBytes, UploadTime, etc). 
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),
		PersistenceMode(PersistenceMode.InnerProperty),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Content ),
		BriderixDescription("Desc_LabelFontDescription") 
		]
		public FontInfo LabelFont
		{
			get
			{
				// LabelFont returns the live FontInfo of this lazily built style, so edits made
				// through it change the labels that RenderProgressDataRow creates.
				return( this.LabelStyle.Font );
			}
		}

		/// <summary>
		/// Style to be applied to the StatusText and ProgressText.
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),
		PersistenceMode(PersistenceMode.InnerProperty),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Content ),
		DefaultValue( null ),
		BriderixDescription( "Desc_StatusStyle" )
		]
		public virtual StatusStyle StatusStyle
		{
			get
			{
				// On first access the style copies ControlStyle (Arial 10px by default), then
				// forces a transparent background, 100% width, no border and bold text. Later
				// ControlStyle changes are not copied again.
				if( this._statusStyle == null )
				{
					this._statusStyle = new Briderix.PowerWEB.FileUpload.StatusStyle();
					this._statusStyle.CopyFrom(this.ControlStyle);
					this._statusStyle.BackColor = Color.Transparent;
					this._statusStyle.Width = new Unit("100%");
					this._statusStyle.BorderStyle = BorderStyle.NotSet;
					this._statusStyle.BorderWidth = Unit.Empty;
					this._statusStyle.Font.Bold = true;
				}
				// Tracking is started on every access once the control tracks ViewState, so later
				// style changes are recorded in its state.
				if( base.IsTrackingViewState )
				{
					((IStateManager)this._statusStyle).TrackViewState();
				}
			
				return this._statusStyle;
			}
		}

		/// <summary>
		/// URL of an image to be used as background image for the control.
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),
		DefaultValue(""),
		Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(UITypeEditor)),
		BriderixDescription( "Desc_BackgroundImageUrl" )
		]
		public virtual string BackgroundImageUrl
		{
			get
			{
				// Returns an empty string when unset, so BuildLayout's empty check skips the
				// background image.
				string text = (string) this.ViewState["BackgroundImageUrl"];
				if (text != null)
				{
					return text;
				}
				return string.Empty;
			}
			set
			{
				this.ViewState["BackgroundImageUrl"] = value;
			}
		}

		/// <summary>
		/// Style to be applied to the client-initiated upload Cancel button.
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),
		PersistenceMode(PersistenceMode.InnerProperty),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Content ),
		BriderixDescription( "Desc_CancelButtonStyle" )
		]
		public CancelButtonStyle CancelButtonStyle
		{
			get
			{
				if( this._cancelButtonStyle == null )
				{
					// The cancel style starts with a 10px font. All other settings keep the style
					// class's own defaults.
					this._cancelButtonStyle = new Briderix.PowerWEB.FileUpload.CancelButtonStyle();
					this._cancelButtonStyle.Font.Size = new FontUnit("10px");
				}
				if( base.IsTrackingViewState )
				{
					((IStateManager)this._cancelButtonStyle).TrackViewState();
				}
			
				return this._cancelButtonStyle;
			}
		}

		/// <summary>
		/// Specify whether to close the panel after a file upload has completed.
		/// </summary>
		[
		Category("Behavior"),
		DefaultValue( typeof(CloseBehavior), "None"),
		NotifyParentProperty(true),
		BriderixDescription( "Desc_CloseBehavior" )
		]
		public CloseBehavior CloseBehavior
		{
			get
			{
				object obj = this.ViewState["CloseBehavior"];
				// Stored in ViewState and defaulting to None. Only ManualCloseOnComplete changes
				// the markup BuildLayout produces.
				return( ( obj == null ) ? CloseBehavior.None : (CloseBehavior) obj );
			}
			set{ this.ViewState["CloseBehavior"] = value; }
		}

		/// <summary>
		/// Style to be applied to the upload Progress Bar.
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),
		PersistenceMode(PersistenceMode.InnerProperty),		
		DesignerSerializationVisibility( DesignerSerializationVisibility.Content ),
		DefaultValue( null ),
		BriderixDescription( "Desc_ProgressBarStyle" )
		]
		public ProgBarStyle ProgressBarStyle
		{
			get
			{
				if( this._progressBarStyle == null )
				{
					// First access sets the bar defaults: 12px high, a LightSteelBlue bar, Arial
					// 10px text and a 1px solid gray border on a transparent background.
					this._progressBarStyle = new Briderix.PowerWEB.FileUpload.ProgBarStyle();
					this._progressBarStyle.BackColor = Color.Transparent;
					this._progressBarStyle.Height = new Unit("12px");
					this._progressBarStyle.BarColor = Color.LightSteelBlue;
					this._progressBarStyle.Font.Name = "Arial";
					this._progressBarStyle.Font.Size = new FontUnit("10px");
					this._progressBarStyle.BorderColor = Color.Gray;
					this._progressBarStyle.BorderWidth = new Unit("1px");
					this._progressBarStyle.BorderStyle = BorderStyle.Solid;
				}

				// Runs on every access, so any Width assigned to the style is overwritten with the
				// computed value.
				this.HandleWidth();
				
				if( base.IsTrackingViewState )
				{
					((IStateManager)this._progressBarStyle).TrackViewState();
				}
			
				return this._progressBarStyle;
			}
		}

		private void HandleWidth()
		{
			// At runtime the bar spans 100% of its column. isDesignTime is only set by
			// BuildLayout, so any access before the first build takes this branch.
			if( !this.isDesignTime )
			{
				this._progressBarStyle.Width = new Unit("100%");
			}
			else
			{
				// The design width is the control width minus 10, minus twice the border width,
				// with a floor of 5. A width of 300 with a 1px border gives 288px, and an empty
				// Width (value 0) gives 5px.
				double width = this.Width.Value - 10;

				// If border width, remove from total width
				if( !this._progressBarStyle.BorderWidth.IsEmpty )
				{
					width -= (this._progressBarStyle.BorderWidth.Value * 2 );
				}
				if( width <= 5 )
				{
					width = 5;
				}

				this._progressBarStyle.Width = new Unit( width.ToString() + "px" );
			}
		}


		/// <summary>
		/// URL of an image to be tiled on the progress bar background. If the ProgressBarBackImageUrl property is set,
		/// the Background color value is still applied, and the image is shown in front of it.
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),
		Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(UITypeEditor)),
		BriderixDescription( "Desc_ProgressBarBackImageUrl" )
		]
		public virtual string ProgressBarBackImageUrl
		{
			get
			{
				// Null is returned as an empty string so MakeProgressBar can compare against "".
				if (this._progressBarBackImageUrl == null)
				{
					return string.Empty;
				}
				return this._progressBarBackImageUrl;
			}
			set
			{
				this._progressBarBackImageUrl = value;
			}
		}

		/// <summary>
		/// URL of an image to be tiled in the progress bar of the upload indicator. If the &lt;ProgressImageUrl&gt; property is set,
		/// the BarColor color value for the progress bar is repaced by this image.
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),
		Editor(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(UITypeEditor)),
		BriderixDescription( "Desc_ProgressBarImageUrl" )
		]
		public virtual string ProgressBarImageUrl
		{
			get
			{
				if (this._progressBarImageUrl == null)
				{
					return string.Empty;
				}
				return this._progressBarImageUrl;
			}
			set
			{
				this._progressBarImageUrl = value;
			}
		}

		/// <summary>
		/// <b>True</b> to include the upload file count in the progress panel, <b>false</b> to omit it.
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),
		DefaultValue( typeof(Boolean), "True" ),
		BriderixDescription( "Desc_ShowFileCount" )
		]
		public bool ShowFileCount
		{
			get
			{
				// A missing ViewState entry counts as true, so every Show flag defaults to on and
				// only explicit settings are stored.
				object oShow = ViewState["ShowFileCount"];
				return( oShow == null || (bool)oShow );
			}
			set
			{
				ViewState["ShowFileCount"] = value;
			}
		}

		/// <summary>
		/// The text to display as a label on the file count value.
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),
		DefaultValue( "Files Uploaded:" ),
		BriderixDescription( "Desc_UploadFileCountLabel" )
		]
		public string UploadFileCountLabel
		{
			get
			{
				string val = (string) this.ViewState["UploadFileCountLabel"];
				if (val == null)
				{
					// When nothing has been set, the label comes from the localized resource, like
					// the other label properties here.
					return ResourceHelper.GetLocalizedString("UploadFileCountLabelDefault");
				}
				return val;
			}
			set
			{
				this.ViewState["UploadFileCountLabel"] = value;
			}
		}

		/// <summary>
		/// <b>True</b> to include the status text in the progress panel, <b>false</b> to omit it.
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),
		DefaultValue(typeof(Boolean), "True"),
		BriderixDescription( "Desc_ShowStatusText" )
		]
		public bool ShowStatusText
		{
			get
			{
				object oShow = ViewState["ShowStatusText"];
				return( oShow == null || (bool)oShow );
			}
			set
			{
				ViewState["ShowStatusText"] = value;
			}
		}

		/// <summary>
		/// <b>True</b> to include the average upload speed in the progress panel, <b>false</b> to omit it.
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),
		DefaultValue(typeof(Boolean), "True"),
		BriderixDescription( "Desc_ShowUploadSpeed" )
		]
		public bool ShowUploadSpeed
		{
			get
			{
				object oShow = ViewState["ShowUploadSpeed"];
				return( oShow == null || (bool)oShow );
			}
			set
			{
				ViewState["ShowUploadSpeed"] = value;
			}
		}

		/// <summary>
		/// The text to display as a label on the upload speed value.
		/// </summary>
		[ 
		Category("Appearance"),BriderixDescription( "Desc_UploadSpeedLabel" ),
		NotifyParentProperty(true),
		DefaultValue( "Upload Speed:" ),		
		]
		public string UploadSpeedLabel
		{
			get
			{
				string val = (string) this.ViewState["UploadSpeedLabel"];
				if (val == null)
				{
					return ResourceHelper.GetLocalizedString("UploadSpeedLabelDefault");
				}
				return val;
			}
			set
			{
				this.ViewState["UploadSpeedLabel"] = value;
			}
		}

		/// <summary>
		/// <b>True</b> to include the count of bytes uploaded in the progress panel, <b>false</b> to omit it.
		/// </summary>
		[
		Category("Appearance"),
		NotifyParentProperty(true),BriderixDescription( "Desc_ShowUploadBytes" ),
		DefaultValue(typeof(Boolean), "True")
		]
		public bool ShowUploadBytes
		{
			get
			{
				object oShow = ViewState["ShowUploadBytes"];
				return( oShow == null || (bool)oShow );
			}
			set
			{
				ViewState["ShowUploadBytes"] = value;
			}
		}

		/// <summary>
		/// The text to display as a label on the upload bytes value.
		/// </summary>
		[
		Category("Appearance"),
		DefaultValue("Uploaded:"),
		NotifyParentProperty(true),BriderixDescription( "Desc_UploadBytesLabel" )
		]
		public string UploadBytesLabel
		{
			get
			{
				string val = (string) this.ViewState["UploadBytesLabel"];
				if (val == null)
				{
					return ResourceHelper.GetLocalizedString("UploadBytesLabelDefault");
				}
				return val;
			}
			set
			{
				this.ViewState["UploadBytesLabel"] = value;
			}
		}

		/// <summary>
		/// <b>True</b> to include the elapsed upload time in the progress panel, <b>false</b> to omit it.
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),BriderixDescription( "Desc_ShowUploadTime" ),
		DefaultValue(typeof(Boolean), "True")
		]
		public bool ShowUploadTime
		{
			get
			{
				object oShow = ViewState["ShowUploadTime"];
				return( oShow == null || (bool)oShow );
			}
			set
			{
				ViewState["ShowUploadTime"] = value;
			}
		}

		/// <summary>
		/// The text to display as a label on the upload time elapsed value.
		/// </summary>
		[ 
		Category("Appearance"),BriderixDescription( "Desc_UploadTimeElapsedLabel" ),
		NotifyParentProperty(true),
		DefaultValue( "Time Elapsed:" )
		]
		public string UploadTimeElapsedLabel
		{
			get
			{
				string val = (string) this.ViewState["UploadTimeElapsedLabel"];
				if (val == null)
				{
					return ResourceHelper.GetLocalizedString("UploadTimeElapsedLabelDefault");
				}
				return val;
			}
			set
			{
				this.ViewState["UploadTimeElapsedLabel"] = value;
			}
		}

		/// <summary>
		/// The text to display as a label on the upload time remaining value.
		/// </summary>
		[ 
		Category("Appearance"),BriderixDescription( "Desc_UploadTimeRemainingLabel" ), 
		NotifyParentProperty(true),
		DefaultValue( "Time Remaining:" )
		]
		public string UploadTimeRemainingLabel
		{
			get
			{
				string val = (string) this.ViewState["UploadTimeRemainingLabel"];
				if (val == null)
				{
					return ResourceHelper.GetLocalizedString("UploadTimeRemainingLabelDefault");
				}
				return val;
			}
			set
			{
				this.ViewState["UploadTimeRemainingLabel"] = value;
			}
		}
		/// <summary>
		/// Image URL to substitute for the client-based upload Cancel button.
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),BriderixDescription( "Desc_CancelButtonImageUrl" ),
		DefaultValue( null ),
		EditorAttribute(typeof(System.Web.UI.Design.ImageUrlEditor), typeof(UITypeEditor))
		]
		public string CancelButtonImageUrl
		{
			get
			{
				// Normalizes null to an empty string and stores it, so BuildLayout's comparisons
				// with "" decide between the image button and the input button.
				if( this._cancelButtonImageUrl == null ) this._cancelButtonImageUrl = "";

				return( this._cancelButtonImageUrl );
			}
			set{ this._cancelButtonImageUrl = value; }
		}

		/// <summary>
		/// Disabled image URL to substitute for the client-based upload Cancel button.
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),BriderixDescription( "Desc_CancelButtonDisabledImageUrl" ),
		DefaultValue( null ),
		EditorAttribute(typeof(System.Web.UI.Design.UrlEditor), typeof(UITypeEditor))
		]
		public string CancelButtonDisabledImageUrl
		{
			get
			{
				// Normalized the same way, so the runtime cancel image and the hidden disabled
				// image can resolve this value without a null check.
				if( this._cancelButtonDisabledImageUrl == null ) this._cancelButtonDisabledImageUrl = "";

				return( this._cancelButtonDisabledImageUrl );
			}
			set{ this._cancelButtonDisabledImageUrl = value; }
		}

		/// <summary>
		/// The character to display for 'hr'. Typically "hr." or "std".
		/// </summary>
		[ 
		Category("Appearance"),
		NotifyParentProperty(true),BriderixDescription( "Desc_HourUnitLabel" ),
		DefaultValue( "hr." )
		]
		public string HourUnitLabel
		{
			get
			{
				string val = (string) this.ViewState["HourUnitLabel"];
				if (val == null)
				{
					// The unit labels are also passed to the client constructor in Render, so
					// changes must be made before the control renders.
					return ResourceHelper.GetLocalizedString("HourUnitLabelDefault");
				}
				return val;
			}
			set
			{
				this.ViewState["HourUnitLabel"] = value;
			}
		}

		/// <summary>
		/// The character to display for 'min'. Typically "min.".
		/// </summary>
		[ 
		Category("Appearance"), 	NotifyParentProperty(true),BriderixDescription( "Desc_MinuteUnitLabel" ),
		DefaultValue( "min." )
		]
		public string MinuteUnitLabel
		{
			get
			{
				string val = (string) this.ViewState["MinuteUnitLabel"];
				if (val == null)
				{
					return ResourceHelper.GetLocalizedString("MinuteUnitLabelDefault");
				}
				return val;
			}
			set
			{
				this.ViewState["MinuteUnitLabel"] = value;
			}
		}

		/// <summary>
		/// The character to display for 'sec'. Typically 'sec'.
		/// </summary>
		[ 
		Category("Appearance"),	NotifyParentProperty(true),BriderixDescription( "Desc_SecondUnitLabel" ),
		DefaultValue( "sec." )
		]
		public string SecondUnitLabel
		{
			get
			{
				string val = (string) this.ViewState["SecondUnitLabel"];
				if (val == null)
				{
					return ResourceHelper.GetLocalizedString("SecondUnitLabelDefault");
				}
				return val;
			}
			set
			{
				this.ViewState["SecondUnitLabel"] = value;
			}
		}

		/// <summary>
		/// This method can be used to reveal the progress panel 0 milliseconds after calling.
		/// </summary>
		public void Show()
		{
			// Opens with no delay.
			this.Show(0);
		}
		/// <summary>
		/// This method can be used to reveal the progress panel in n milliseconds.
		/// </summary>
		public void Show(int delay)
		{
			// Queues pwOpenProgressPanel with the delay, so Show(500) on "P1" writes
			// "pwOpenProgressPanel('P1', 500);". Setting Visible as well keeps BuildLayout from
			// adding display:none on a later render.
			this.BufferedScript.Write("pwOpenProgressPanel('" + this.ClientID + "', "+delay.ToString()+");" );
			this.Visible = true;
		}
		/// <summary>
		/// This method can be used to hide the progress panel 1000 milliseconds after calling.
		/// </summary>
		public void Hide()
		{
			// Hides after a delay of 1000.
			this.Hide( 1000 );
		}
		/// <summary>
		/// This method can be used to hide the progress panel in n milliseconds.
		/// </summary>
		public void Hide(int delay)
		{
			// Queues pwCloseProgressPanel and clears Visible, so the next runtime build renders
			// the panel hidden.
			this.BufferedScript.Write("pwCloseProgressPanel('" + this.ClientID + "', "+delay.ToString()+");" );
			this.Visible = false;
		}

		/// <summary>
		/// This method is InternalOnly and is documented in the Microsoft.NET SDK.
		/// </summary>
		protected override Style CreateControlStyle()
		{
			// The style is created once and cached, so the defaults (Arial 10px and a 1px solid
			// black border) apply only to the first instance. StatusStyle later copies from it.
			if( this._controlStyle == null )
			{
				this._controlStyle = base.CreateControlStyle();
				this._controlStyle.Font.Name = "Arial";
				this._controlStyle.Font.Size = new FontUnit("10px");
				this._controlStyle.BorderStyle = BorderStyle.Solid;
				this._controlStyle.BorderWidth = Unit.Pixel(1);
				this._controlStyle.BorderColor = Color.Black;
			}
			return this._controlStyle;
		}

		/// <summary>
		/// This method is InternalOnly and is documented in the Microsoft.NET SDK.
		/// </summary>
		protected override HtmlTextWriterTag TagKey
		{
			get
			{
				// The control renders as a div, which the layout code relies on for its floats and
				// padding.
				return HtmlTextWriterTag.Div;
			}
		}


	}

}
