using System;
using System.Web;
using System.Web.UI;
using Briderix.PowerWEB.FileUpload;

namespace FileUploadHelpers
{
	///<exclude />
	#region UploadPageWriter
	///<exclude />
	internal class UploadPageWriter
	{

		///<exclude />
		///<summary>
		/// Traverse controls to find UploadManager
		///</summary>
		///<exclude />
		internal static UploadManager FindUploadManager( Control parent )
		{
			UploadManager found, manager;

			foreach ( Control child in parent.Controls )
			{
				found = null;

				if ( child is UploadManager )
				{
					manager = ( UploadManager ) child;
					return manager;
				}

				found = FindUploadManager( child );

				if ( found != null )
				{
					return found;
				}
			}

			return null;
		}

		///<exclude />
		/// <summary> 
		/// Gets the uploadId from the given managerId.
		/// </summary>
		///<exclude />
		internal static string UploadControlId( string managerId )
		{
			return managerId + "_Upload";
		}

		private static string JsString( string value )
		{
			return value.Replace( "\\", "\\\\" ).Replace( "'", "\\'" ).Replace( "\"", "\\\"" ).Replace( "\r", "\\r" ).Replace( "\n", "\\n" ).Replace( "<", "\\x3c" ).Replace( ">", "\\x3e" ).Replace( "\u2028", "\\u2028" ).Replace( "\u2029", "\\u2029" );
		}

		///<exclude />
		/// <summary> 
		/// Formats a managerId which will be the value of the button HTML control. 
		/// </summary>
		///<exclude />
		internal static string ButtonControlId( string managerId )
		{
			return managerId + "_Button";
		}

		///<exclude />
		/// <summary> 
		/// Formats a managerId which will be the value of the textbox HTML control. 
		/// </summary>
		///<exclude />
		internal static string TextBoxControlId( string managerId )
		{
			return managerId + "_TextBox";
		}

		///<exclude />
		/// <summary> 
		/// Formats a managerId which will be the value of the flash HTML control. 
		/// </summary>
		///<exclude />
		internal static string FlashControlId( string managerId )
		{
			return managerId + "_Flash";
		}

		///<exclude />
		/// <summary> 
		/// Formats a managerId which will be the value of the iframe HTML control. 
		/// </summary>
		///<exclude />
		internal static string IFrameControlId( string managerId )
		{
			return managerId + "_IFrame";
		}

		///<exclude />
		/// <summary> 
		/// Creates the javascript that instantiates a pwUpload object for 
		/// upload controls on the page. <param name="uploadId">ID of upload control</param> <param name="autoSelect">Whether to upload files immediately after user selects them. This is true only when UploadType == Flash.</param> <param name="autoClear">Whether to clear queue immediately after uploadComplete.</param> <param name="multipleUpload">Whether to show multiple upload browse dialog. This is only relevant if UploadType == Flash.</param> <param name="fileFilterType">A semi-colon delimited string of filters SHOW in the type in field in OpenFileDialog, e.g. Images (*.jpg, *.gif)</param> <param name="hasAutoPostbackFlag">Whether the server side control is set AutoPostBack=true.</param> <param name="fileFilter">A semi-colon delimited string of filters SHOW in the Files of type in text field in OpenFileDialog, e.g. "*.jpg;*.gif"</param> <param name="queueSize">The maximum queue size of the control. If QueueSize < 2 then multipleUpload is forced to false</param></summary>
		///<exclude />
		internal static string BuildUploadScript( string uploadId, bool autoSelect, bool autoClear, bool multipleUpload, string fileFilterType, bool hasAutoPostbackFlag, string fileFilter, int queueSize, string toolTip )
		{
			return "var " + UploadControlId( uploadId ) + " = new pwUpload(uploadManager,\"" + uploadId + "\",\"" + UploadControlId( uploadId ) + "\"," + autoSelect.ToString().ToLower() + "," + autoClear.ToString().ToLower() + "," + multipleUpload.ToString().ToLower() + ",\"" + JsString( fileFilterType ) + "\"," + hasAutoPostbackFlag.ToString().ToLower() + ",\"" + JsString( fileFilter ) + "\"," + queueSize + ",\"" + JsString( toolTip.Replace( "\"", "&quot;" ) ) + "\");\r\n";
		}

		///<exclude />
		/// <summary>
		/// Prevents cross site scripting attacks.
		///</summary>
		///<exclude />
		internal static string ValidateRequestUrl( HttpContext context, string url )
		{
			string normalized = context.Server.UrlDecode( url ).ToLower();

			normalized = normalized.Replace( " ", "" );
			normalized = normalized.Replace( "\t", "" );
			normalized = normalized.Replace( "\r", "" );
			normalized = normalized.Replace( "\n", "" );
			normalized = normalized.Replace( "\0", "" );
			normalized = normalized.Replace( "\\0", "" );

			if ( normalized.IndexOf( "javascript:" ) >= 0 || normalized.IndexOf( "<" ) >= 0 || normalized.IndexOf( "<script" ) >= 0 || normalized.IndexOf( "</script" ) >= 0 )
			{
				return "";
			}

			return url;
		}

		///<exclude />
		///<summary>
		/// Writes the upload page shown in the iframe, built from the request's parameters.
		///</summary>
		///<exclude />
		internal static void RenderUploadPage( HttpContext context )
		{
			// The values are read from the query string, the part of the address checked here.
			if ( ValidateRequestUrl( context, context.Request.RawUrl ) == "" )
			{
				context.Response.Write( "<html><body><!-- invalid request --></body></html>" );
				return;
			}

			object uploadIdParam = context.Request.QueryString[ "uploadid" ];
			object managerIdParam = context.Request.QueryString[ "managerid" ];
			object postbackUrlParam = context.Request.QueryString[ "postbackurl" ];
			object textParam = context.Request.QueryString[ "text" ];
			object buttonImageUrlParam = context.Request.QueryString[ "buttonimageurl" ];
			object buttonStyleParam = context.Request.QueryString[ "buttonstyle" ];
			object textBoxStyleParam = context.Request.QueryString[ "textboxstyle" ];
			object filterDescriptionParam = context.Request.QueryString[ "filterdescription" ];
			object filterExtensionParam = context.Request.QueryString[ "filterextension" ];
			object encodedStringParam = context.Request.QueryString[ "encodedstring" ];
			object autoPostBackParam = context.Request.QueryString[ "autopostback" ];
			object showTextBoxParam = context.Request.QueryString[ "showtextbox" ];
			object buttonTypeParam = context.Request.QueryString[ "buttontype" ];
			object uploadTypeParam = context.Request.QueryString[ "uploadtype" ];
			object pageKeyParam = context.Request.QueryString[ "pagekey" ];
			object viewStateParam = context.Request.QueryString[ "viewstate" ];
			object inputLeftParam = context.Request.QueryString[ "inputleft" ];
			object toolTipParam = context.Request.QueryString[ "toolTip" ];

			string uploadId = uploadIdParam == null ? "" : ( string ) uploadIdParam;
			string managerId = managerIdParam == null ? "" : ( string ) managerIdParam;
			string postbackUrl = postbackUrlParam == null ? "" : ( string ) postbackUrlParam;
			string buttonText = textParam == null ? "" : ( string ) textParam;
			string buttonImageUrl = buttonImageUrlParam == null ? "" : ( string ) buttonImageUrlParam;
			string buttonStyle = buttonStyleParam == null ? "" : ( string ) buttonStyleParam;
			string textBoxStyle = textBoxStyleParam == null ? "" : ( string ) textBoxStyleParam;
			string filterDescription = filterDescriptionParam == null ? "" : ( string ) filterDescriptionParam;
			string filterExtension = filterExtensionParam == null ? "" : ( string ) filterExtensionParam;
			int inputLeft = inputLeftParam == null ? 0 : int.Parse( ( string ) inputLeftParam );
			string encodedString = context.Server.UrlDecode( encodedStringParam == null ? "" : ( string ) encodedStringParam );

			bool autoPostBack = autoPostBackParam != null && bool.Parse( ( string ) autoPostBackParam );
			bool showTextBox = showTextBoxParam == null || bool.Parse( ( string ) showTextBoxParam );

			ButtonType buttonType = buttonTypeParam == null ? ButtonType.PushButton : ( ButtonType ) Enum.Parse( typeof( ButtonType ), ( string ) buttonTypeParam, true );
			UploadType uploadType = uploadTypeParam == null ? UploadType.IFrame : ( UploadType ) Enum.Parse( typeof( UploadType ), ( string ) uploadTypeParam, true );

			string pageKey = pageKeyParam == null ? "" : ( string ) pageKeyParam;
			string viewState = viewStateParam == null ? "" : ( string ) viewStateParam;
			string toolTip = toolTipParam == null ? "" : ( string ) toolTipParam;

			context.Response.ContentType = "text/html";
			string browser = context.Request.Browser.Browser.ToUpper();
			bool isIE = browser.IndexOf( "INTERNET EXPLORER" ) >= 0 || browser.IndexOf( "IE" ) >= 0;

			context.Response.Write( BuildUploadPageHtml( postbackUrl, uploadId, uploadId, managerId, buttonText, buttonImageUrl, buttonStyle, textBoxStyle, filterDescription, filterExtension, encodedString, autoPostBack, showTextBox, buttonType, uploadType, toolTip, inputLeft, pageKey, viewState, isIE ) );
		}

		///<exclude />
		/// <summary>
		/// Creates the source URL of the upload iframe.
		///  <param name="postbackUrl">Form action and postback URL of the upload control.</param><param name="controlId">ControlID of upload control</param><param name="uploadId">UploadID parameter which is passed to IFrame's displayed page.</param><param name="managerId">ManagerID parameter which is passed to IFrame's displayed page.</param> <param name="buttonText">Text to be displayed on the input button.</param> <param name="buttonImageUrl">ImageURL if button type is an image.</param> <param name="buttonStyle">Style string of button HTML control.</param> <param name="textboxStyle">Style string of textbox HTML control.</param> <param name="filterDesc">Description of file filter, e.g. Word doc.</param> <param name="filterExt">Semi-colon delimited string of file extensions to show in browse selection window, e.g. "*.doc;*.xls".</param> <param name="encodedStr">Encoded string for pass through of upload key/value pairs.</param> <param name="autopostbackFlag">Whether control is set AutoPostBack = true.</param> <param name="inputLeft">Width of the container. </param><param name="showTextbox">Whether textbox should be included in display.</param> <param name="buttonType">ButtonType</param> <param name="toolTip">Tooltip</param>
		///</summary>
		///<exclude />
		internal static string BuildIFrameSrc( string postbackUrl, string controlId, string uploadId, string managerId, string buttonText, string buttonImageUrl, string buttonStyle, string textboxStyle, string filterDesc, string filterExt, string encodedStr, bool autopostbackFlag, int inputLeft, bool showTextbox, ButtonType buttonType, string toolTip )
		{
			string src = PostBackHelpers.GetScriptUrl( "pwiframe.html", null );
			src = src + "&postbackUrl=" + System.Web.HttpContext.Current.Server.UrlEncode( postbackUrl ) + "&uploadid=" + uploadId + "&managerid=" + managerId + "&text=" + System.Web.HttpContext.Current.Server.UrlEncode( buttonText ) + "&tooltip=" + toolTip.Replace( "'", "\\'" ) + "&buttonimageurl=" + System.Web.HttpContext.Current.Server.UrlEncode( buttonImageUrl ) + "&buttonstyle=" + System.Web.HttpContext.Current.Server.UrlEncode( buttonStyle ) + "&textboxstyle=" + System.Web.HttpContext.Current.Server.UrlEncode( textboxStyle ) + "&filterdescription=" + System.Web.HttpContext.Current.Server.UrlEncode( filterDesc ).Replace( "'", "\\'" ) + "&filterextension=" + System.Web.HttpContext.Current.Server.UrlEncode( filterExt ).Replace( "'", "\\'" ) + "&encodedstring=' + pwGetEncodedString('" + controlId + "','" + uploadId + "') + '&autopostback=" + autopostbackFlag.ToString().ToLower() + "&inputleft=" + inputLeft.ToString() + "&showtextbox=" + showTextbox.ToString().ToLower() + "&buttontype=" + buttonType + "&NoCache=true";
			return src;
		}

		///<exclude />
		/// <summary>
		/// Creates the html iframe to be rendered to the client
		///  <param name="postbackUrl">Form action and postback URL of the upload control.</param>
		///  <param name="controlId">ControlID of upload control</param>
		///  <param name="uploadId">UploadID parameter which is passed to IFrame's displayed page.</param>
		///  <param name="managerId">ManagerID parameter which is passed to IFrame's displayed page.</param>
		///  <param name="buttonText">Text to be displayed on the input button.</param>
		///  <param name="buttonImageUrl">ImageURL if button type is an image.</param>
		///  <param name="buttonStyle">Style string of button HTML control.</param>
		///  <param name="textboxStyle">Style string of textbox HTML control.</param>
		///  <param name="filterDesc">Description of file filter, e.g. Word doc.</param>
		///  <param name="filterExt">Semi-colon delimited string of file extensions to show in browse selection window, e.g. "*.doc;*.xls".</param>
		///  <param name="encodedStr">Encoded string for pass through of upload key/value pairs.</param>
		///  <param name="autopostbackFlag">Whether control is set AutoPostBack = true.</param>
		///  <param name="showTextbox">Whether textbox should be included in display.</param>
		///  <param name="buttonType">ButtonType</param>
		///  <param name="uploadType">UploadType</param>
		///  <param name="toolTip">Tooltip</param>
		///  <param name="inputLeft">Width of the container. </param>
		///  <param name="pageKey">Used to identify the asp.net page and check it's valid.</param>
		///  <param name="viewState">ViewState in case _VIEWSTATE control is not avaiable.</param>
		///  <param name="isie">Used to determine dimension of frame and disabled overlay functionality for iframe.</param>
		///</summary>
		///<exclude />
		internal static string BuildUploadPageHtml( string postbackUrl, string controlId, string uploadId, string managerId, string buttonText, string buttonImageUrl, string buttonStyle, string textboxStyle, string filterDesc, string filterExt, string encodedStr, bool autopostbackFlag, bool showTextbox, ButtonType buttonType, UploadType uploadType, string toolTip, int inputLeft, string pageKey, string viewState, bool isie )
		{
			string html;

			html = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\"><html>\n";

			html = html + "<head>\n";
			html = html + "<script>\n";
			html = html + "var formSubmitted = false; \n";
			html = html + "var curX = 0; var curY = 0; \n";

			// Keep the file input under the mouse pointer.
			html = html + "document.onmousemove = pwMouseCap; \n";
			html = html + "function getPosition(e) { \n";
			html = html + "    e = e || window.event; \n";
			html = html + "    var cursor = {x:0, y:0}; \n";
			html = html + "    if (e.pageX || e.pageY) { \n";
			html = html + "        cursor.x = e.pageX; \n";
			html = html + "        cursor.y = e.pageY; \n";
			html = html + "    } \n";
			html = html + "    else { \n";
			html = html + "        cursor.x = e.clientX + (document.documentElement.scrollLeft || document.body.scrollLeft) - document.documentElement.clientLeft; \n";
			html = html + "        cursor.y = e.clientY + (document.documentElement.scrollTop || document.body.scrollTop) - document.documentElement.clientTop; \n";
			html = html + "    } \n";
			html = html + "    return cursor; \n";
			html = html + "} \n";
			html = html + "function pwMouseCap(e){ \n";
			html = html + "    var cur = getPosition(e); \n";
			html = html + "\t pwSetFilupPos(cur.x, cur.y); \n";
			html = html + " } \n";
			html = html + "function pwSetFilupPos(posX, posY){ \n";
			html = html + "    var objFile = document.getElementById('" + JsString( UploadControlId( uploadId ) ) + "'); \n";
			html = html + "    if (!objFile) return; \n";
			html = html + "    var wid = objFile.offsetWidth; \n";
			html = html + "    if (!wid) return; \n";
			html = html + "    objFile.style.position = 'absolute'; \n";
			html = html + "    objFile.style.top = '-10px'; \n";
			html = html + "    objFile.style.left = (posX - wid + parseInt(window.frameElement.width) +25) + 'px'; \n";
			html = html + "} \n";

			// Let the form post only once.
			html = html + "function pwDoSubmitForm() { \n";
			html = html + "\tif (!formSubmitted){ \n";
			html = html + "\t\tformSubmitted=true; document.forms[0].submit(); \n";
			html = html + "\t} \n";
			html = html + "}\n";
			html = html + "var upload;\n";

			html = html + "function initUpload(){ \n";
			html = html + " var btn = document.getElementById('" + JsString( ButtonControlId( uploadId ) ) + "'); \n";
			html = html + " var textbox = document.getElementById('" + JsString( TextBoxControlId( uploadId ) ) + "'); \n";
			html = html + " var horzPadding = 0; \n";
			html = html + " var vertPadding = 0; \n";
			html = html + " var showTextBox = " + showTextbox.ToString().ToLower() + "; \n";
			html = html + " if(document.all){ \n";
			html = html + " horzPadding = 15; \n";
			html = html + " }else{\n" + "horzPadding = 10; \n }\n";
			html = html + "\tvertPadding = 7;\n";
			html = html + " var btnWidth = 0; \n";
			html = html + " var btnHeight = 0; \n";
			html = html + " var textboxWidth = 0; \n";
			html = html + " if(btn != null){btnWidth = btn.clientWidth;btnHeight = btn.clientHeight;} \n";
			html = html + " if(textbox != null)textboxWidth = textbox.clientWidth; \n";
			html = html + " if(window.frameElement.width == 0) \n";
			html = html + " \twindow.frameElement.width = btnWidth + textboxWidth + horzPadding; \n";
			html = html + " if(window.frameElement.height == 0) \n";
			html = html + " \twindow.frameElement.height = btnHeight + vertPadding; \n";


			html = html + " upload = window.parent.pwGetUpload('" + JsString( UploadControlId( uploadId ) ) + "'); \n";
			html = html + " upload.pwDoSubmitForm = pwDoSubmitForm; \n";
			html = html + " formSubmitted = !upload.enabled; \n";
			html = html + " upload.textbox = textbox; \n";
			html = html + " upload.uploadCtl = document.getElementById('" + JsString( UploadControlId( uploadId ) ) + "'); \n";
			html = html + " upload.button = btn; \n";
			html = html + " upload.childForm = document.forms[0]; \n";


			html = html + " if(document.all) \n";
			html = html + "\tupload.dataField = document.getElementById('pwFileUploadData'); \n";
			html = html + " else{ \n";
			html = html + "\tfor(var i=0;i<upload.childForm.elements.length;i++){ \n";
			html = html + "\t\tvar pwFormEl = upload.childForm.elements[i]; \n";
			html = html + "\t\tif(pwFormEl.name == 'pwFileUploadData') \n";
			html = html + "\t\tupload.dataField = pwFormEl; \n";
			html = html + "\t} \n";
			html = html + " } \n";
			html = html + "pwSetFilupPos(0,0); \n";
			html = html + "} \n";


			html = html + "var wp = window.parent; \n";
			html = html + "function pwBindFlash(uploadID){if(wp){wp.pwBindFlash(uploadID, window['" + JsString( uploadId + "_Flash" ) + "']);}} \n";
			html = html + "function pwFlashDebug(debugMsg){ if(wp){alert(debugMsg);}} \n";
			html = html + "function pwIsUploadEnabled(uploadID){ if(wp) return wp.pwIsUploadEnabled(uploadID);} \n";
			html = html + "function pwToggleUploadControls(buttonState){ if(wp) return wp.pwToggleUploadControls(buttonState);} \n";
			html = html + "function pwOnDialogSelect(uploadID, selectedFilename){ if(wp){wp.pwOnDialogSelect(uploadID, selectedFilename);}} \n";
			html = html + "function pwOnDialogCancel(uploadID){ if(wp){wp.pwOnDialogCancel(uploadID);}} \n";
			html = html + "function pwUploadCleanup(uploadID,msg,pwReset){ if(wp){wp.pwUploadCleanup(uploadID,msg,pwReset);}} \n";
			html = html + "function pwUploadComplete(uploadID){ if(wp){wp.pwUploadComplete(uploadID);}} \n";
			html = html + "function pwReportFileCount(uploadID, count){ if(wp){wp.pwReportFileCount(uploadID, count);}} \n";
			html = html + "function pwStartManagerProgress(){ if(wp){wp.pwStartManagerProgress();}} \n";
			html = html + "function dialogSelect(obj){ if(wp){wp.pwOnDialogSelect('" + JsString( UploadControlId( uploadId ) ) + "',obj.value);}} \n";
			html = html + "function handleClick() {if (formSubmitted || !upload.enabled || upload.suppressed || upload.manager.isPolling) return false; else return true;} \n";
			html = html + "</script> \n";
			html = html + "<style> \n";
			html = html + "\t.trans, .trans2 {z-index: 999;opacity: 0.0;filter: alpha(opacity=0);cursor:hand;font-size:200px;height:2880px;} \n";
			html = html + "\t.btn{z-index:0;} \n";
			html = html + "\t.pwOverlay{position:absolute;top:0;left:0;width:2880px;height:2880px;z-index:999;} \n";
			html = html + "</style> \n";
			html = html + "</head> \n";
			html = html + "<body onpaste=\"return false;\" onclick='return handleClick();' style=\"background:none transparent;margin:0 0 0 0;padding:0 0 0 0;display:inline;\" oncontextmenu=\"return false;\" onkeypress=\"return false;\" onkeyup=\"return false;\" > \n";
			html = html + "<form id=\"Form1\" method=\"post\" style=\"margin:0 0 0 0;padding:0 0 0 0;\" action=\"" + HttpUtility.HtmlAttributeEncode( postbackUrl ) + "\" enctype=\"multipart/form-data\" onsubmit='if (formSubmitted != null && formSubmitted == true) return false;formSubmitted = true;'> \n";
			html = html + "<div style=\"width:2880px;height:2880px;position:relative;\"> \n";
			html = html + "<div style=\"position:absolute;top:0;left:0;width:2880px;height:2880px;z-index:10;\"> \n";
			html = html + "<input type=\"hidden\" id=\"" + PostBackHelpers.PageKey + "\" name=\"" + PostBackHelpers.PageKey + "\" value=\"" + HttpUtility.HtmlAttributeEncode( pageKey ) + "\" /> \n";
			html = html + "<input type=\"hidden\" id=\"__VIEWSTATE\" name=\"__VIEWSTATE\" value=\"" + HttpUtility.HtmlAttributeEncode( viewState ) + "\" /> \n";
			html = html + "<input type=\"hidden\" id=\"" + PostBackHelpers.NETTargetKey + "\" name=\"" + PostBackHelpers.NETTargetKey + "\" value=\"" + HttpUtility.HtmlAttributeEncode( managerId ) + "\" /> \n";
			html = html + "<input type=\"hidden\" id=\"" + PostBackHelpers.EventTargetKey + "\" name=\"" + PostBackHelpers.EventTargetKey + "\" value=\"InternalUploadComplete\" /> \n";
			html = html + "<input type=\"hidden\" id=\"pwFileUploadData\" name=\"pwFileUploadData\" value=\"" + HttpUtility.HtmlAttributeEncode( encodedStr ) + "\" /> <input type=\"hidden\" id=\"" + HttpUtility.HtmlAttributeEncode( managerId ) + "\" name=\"" + HttpUtility.HtmlAttributeEncode( managerId ) + "\" value=\"\" /> \n";
			html = html + "<input type=\"hidden\" id=\"" + PostBackHelpers.EventSrcKey + "\" name=\"" + PostBackHelpers.EventSrcKey + "\" value=\"" + HttpUtility.HtmlAttributeEncode( uploadId ) + "\" /> ";

			if ( uploadType == UploadType.IFrame )
			{
				html = html + "<input onkeypress=\"return false;\" class=\"trans\" onkeyup=\"return false;\" type=\"file\" size=\"1\" name=\"" + HttpUtility.HtmlAttributeEncode( UploadControlId( uploadId ) ) + "\" id=\"" + HttpUtility.HtmlAttributeEncode( UploadControlId( uploadId ) ) + "\"  onchange=\"dialogSelect(this);\" onclick='return handleClick();' title=\"" + HttpUtility.HtmlAttributeEncode( toolTip.Trim() ) + "\" />";
			}


			if ( showTextbox )
			{
				html = html + "<input onkeypress=\"return false;\" onkeyup=\"return false;\" type=\"text\" id=\"" + HttpUtility.HtmlAttributeEncode( TextBoxControlId( uploadId ) ) + "\" value=\"\" disabled=\"true\" style=\"" + HttpUtility.HtmlAttributeEncode( textboxStyle ) + "\" />";
			}


			if ( uploadType == UploadType.Flash )
			{
				if ( buttonType == ButtonType.ImageButton )
				{
					string tempAlt = buttonText.Trim() != "" ? "alt=\"" + HttpUtility.HtmlAttributeEncode( buttonText ) + "\"" : "";
					html = html + "<img class=\"btn\" " + tempAlt + " id=\"" + HttpUtility.HtmlAttributeEncode( ButtonControlId( uploadId ) ) + "\" src=\"" + HttpUtility.HtmlAttributeEncode( buttonImageUrl ) + "\" style=\"" + HttpUtility.HtmlAttributeEncode( buttonStyle ) + "\" title=\"" + HttpUtility.HtmlAttributeEncode( toolTip.Trim() ) + "\" />";
				}
				else if ( buttonType == ButtonType.Link )
				{
					html = html + "<a href=\"\" class=\"btn\" id=\"" + HttpUtility.HtmlAttributeEncode( ButtonControlId( uploadId ) ) + "\" style=\"" + HttpUtility.HtmlAttributeEncode( buttonStyle ) + "\" title=\"" + HttpUtility.HtmlAttributeEncode( toolTip.Trim() ) + "\">" + HttpUtility.HtmlEncode( buttonText ) + "</a>";
				}
				else
				{
					html = html + "<input class=\"btn\" id=\"" + HttpUtility.HtmlAttributeEncode( ButtonControlId( uploadId ) ) + "\" type=\"button\" value=\"" + HttpUtility.HtmlAttributeEncode( buttonText ) + "\" style=\"" + HttpUtility.HtmlAttributeEncode( buttonStyle ) + "\" title=\"" + HttpUtility.HtmlAttributeEncode( toolTip.Trim() ) + "\" />";
				}
			}
			else
			{
				if ( buttonType == ButtonType.ImageButton )
				{
					html = html + "<img class=\"btn\" alt=\"" + HttpUtility.HtmlAttributeEncode( buttonText ) + "\" id=\"" + HttpUtility.HtmlAttributeEncode( ButtonControlId( uploadId ) ) + "\" src=\"" + HttpUtility.HtmlAttributeEncode( buttonImageUrl ) + "\" style=\"" + HttpUtility.HtmlAttributeEncode( buttonStyle ) + "\" title=\"" + HttpUtility.HtmlAttributeEncode( toolTip.Trim() ) + "\" />";
				}
				else if ( buttonType == ButtonType.Link )
				{
					html = html + "<a href=\"#\" class=\"btn\" id=\"" + HttpUtility.HtmlAttributeEncode( ButtonControlId( uploadId ) ) + "\" style=\"" + HttpUtility.HtmlAttributeEncode( buttonStyle ) + "\" title=\"" + HttpUtility.HtmlAttributeEncode( toolTip.Trim() ) + "\">" + HttpUtility.HtmlEncode( buttonText ) + "</a>";
				}
				else
				{
					html = html + "<input class=\"btn\" id=\"" + HttpUtility.HtmlAttributeEncode( ButtonControlId( uploadId ) ) + "\" type=\"button\" value=\"" + HttpUtility.HtmlAttributeEncode( buttonText ) + "\" style=\"" + HttpUtility.HtmlAttributeEncode( buttonStyle ) + "\" title=\"" + HttpUtility.HtmlAttributeEncode( toolTip.Trim() ) + "\" />";
				}
			}



			html = html + "</div>\n";

			if ( uploadType == UploadType.Flash || uploadType == UploadType.Applet )
			{
				html = html + BuildFlashObjectMarkup( postbackUrl, uploadId, managerId, filterDesc, filterExt, autopostbackFlag, false, pageKey, viewState, encodedStr, isie, toolTip );
			}


			html = html + "</div>\n";

			html = html + "<script>initUpload();</script>\n";
			html = html + "</form>\n";
			html = html + "</body>\n";
			html = html + "</html>";
			return html;
		}

		///<exclude />
		/// <summary>
		/// Creates the XHMLTML required to embed the flash object
		///</summary>
		///<exclude />
		internal static string BuildFlashObjectMarkup( string uploadUrl, string uploadId, string managerId, string filterDesc, string filterExt, bool autoPostback, bool isOpenFileDialog, string pageKey, string viewState, string encodedStr, bool isie, string toolTip )
		{
			string movieUrl = PostBackHelpers.GetScriptUrl( "pwUploadDlg.swf", null );

			string language = "1";

			//append query string to the flash movie
			if ( movieUrl.IndexOf( "?" ) > 0 )
			{
				movieUrl = movieUrl + "&";
			}
			else
			{
				movieUrl = movieUrl + "?";
			}

			movieUrl = movieUrl + "rnd=" + Guid.NewGuid().ToString().Replace( "-", "" );
			movieUrl = movieUrl + "&lng=" + language;
			movieUrl = movieUrl + "&uploadID=" + UploadControlId( uploadId );
			movieUrl = movieUrl + "&filterDesc=" + filterDesc;
			movieUrl = movieUrl + "&filterExt=" + filterExt;
			movieUrl = movieUrl + "&autoPostback=" + autoPostback.ToString().ToLower();
			movieUrl = movieUrl + "&isOFD=" + isOpenFileDialog.ToString().ToLower();

			string uploadData = "";

			uploadData = uploadData + "pwFileUploadData=" + encodedStr.Replace( " ", "+" );
			int queryIndex = uploadUrl.IndexOf( "?" );

			if ( queryIndex > 0 )
			{

				string query = uploadUrl.Length - 1 == queryIndex ? "" : uploadUrl.Substring( queryIndex + 1, uploadUrl.Length - queryIndex - 1 );//take everything following ? to the end of the string, or return "" if at the end of string

				query = HttpUtility.UrlEncode( query );
				uploadUrl = uploadUrl.Substring( 0, queryIndex ).Replace( " ", "%20" ) + "?" + query;//concatenate rest of url to the end
				uploadUrl += HttpUtility.UrlEncode( "&" );
			}
			else
			{
				uploadUrl = uploadUrl.Replace( " ", "%20" ) + "?";
			}

			movieUrl = movieUrl + "&uploadUrl=" + uploadUrl + HttpUtility.UrlEncode( uploadData );

			string flashId = FlashControlId( uploadId );
			string scheme = System.Web.HttpContext.Current.Request.Url.Scheme;
			string flashIdAttr = HttpUtility.HtmlAttributeEncode( flashId );
			string flashIdScript = JsString( flashId );
			string movieUrlAttr = HttpUtility.HtmlAttributeEncode( movieUrl );
			string toolTipAttr = HttpUtility.HtmlAttributeEncode( toolTip );

			string initScript = "<script language='javascript'>window['" + flashIdScript + "'] = new Object();</script>";
			string nameAttribute = "name=\"" + flashIdAttr + "\"";
			string idAttribute = "id=\"" + flashIdAttr + "\"";
			string flashReference = "document.getElementById('" + flashIdScript + "')";
			string containerAttributes = "class=\"pwOverlay\"";

			if ( isOpenFileDialog )
			{
				containerAttributes = "style=\"position:absolute;top:0;left:0;width:0;height:0;\"";

				if ( isie )
				{
					containerAttributes = "style=\"display:none;\"";
				}
			}

			if ( isie )
			{
				string swap = nameAttribute;
				nameAttribute = idAttribute;
				idAttribute = swap;

				flashReference = "document.forms[0]['" + flashIdScript + "']";
			}

			string html = "<div " + containerAttributes + " >" + initScript + "<object " + nameAttribute + " classid=\"clsid:d27cdb6e-ae6d-11cf-96b8-444553540000\" codebase=\"" + scheme + "://fpdownload.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=8,0,0,0\" width=\"2880\" height=\"2880\" align=\"l\" title=\"" + toolTipAttr + "\"><param name=\"allowScriptAccess\" value=\"sameDomain\" /><param name=\"swliveconnect\" value=\"true\"><param name=\"movie\" value=\"" + movieUrlAttr + "\" /><param name=\"salign\" value=\"tl\" /><param name=\"menu\" value=\"false\" /><param name=\"scale\" value=\"exactfit\" /><param name=\"wmode\" value=\"transparent\" /><param name=\"quality\" value=\"high\" /><embed " + containerAttributes + " " + idAttribute + " src=\"" + movieUrlAttr + "\" quality=\"high\" align=\"middle\" allowScriptAccess=\"sameDomain\" type=\"application/x-shockwave-flash\" swliveconnect=\"true\" pluginspage=\"" + scheme + "://www.macromedia.com/go/getflashplayer\" width=\"2880\" height=\"2880\" wmode=\"transparent\" title=\"" + toolTipAttr + "\" /></object><script language='javascript'>window['" + flashIdScript + "'] = " + flashReference + ";</script></div>";
			return html;
		}

		///<exclude />
		/// <summary>
		/// Reports to the manager on the posted file.
		///</summary>
		///<exclude />
		internal static PostedFile CreatePostedFile( UploadContext context, UploadContext.UploadFileInfo fileInfo )
		{
			PostedFile postedFile = new PostedFile( fileInfo.FileName, fileInfo.SavedFullName, fileInfo.TempFullName, fileInfo.Id, ( int ) fileInfo.FileSize, ( int ) fileInfo.BytesUploaded, fileInfo.ControlID, fileInfo.ControlClientID );

			return postedFile;
		}
	}
	#endregion

}
