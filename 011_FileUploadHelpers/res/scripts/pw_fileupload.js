/*
 * The FileUpload controls' client script (served as pw_fileupload.js), for the IFrame upload type.
 * Each Upload (pwUpload) shows its picker in a frame whose page (pwiframe.html) holds the file input
 * and a form that posts the chosen file to the page. When the page's form is submitted, the chosen
 * files are sent first, one frame after another; each frame's answer calls pwUploadComplete, and
 * when no upload is left the page's form is submitted.
 */
function pwUploadManager(id, encodedString)
{
	this.id = id;
	this.encodedString = encodedString;
	this.isPolling = false;
	this.uploads = new Array();
}

function pwUpload(manager, uploadId, varName, autoPostBack, enabled, enableCallback, text, showTextBox, buttonImageUrl, tabIndex, toolTip)
{
	this.manager = manager;
	this.uploadId = uploadId;
	this.varName = varName;
	this.autoPostBack = autoPostBack;
	this.enabled = enabled;
	this.suppressed = false;
	this.fileName = "";
	this.uploading = false;
	this.childForm = null;
	this.dataField = null;
	this.textbox = null;
	this.button = null;
	this.uploadCtl = null;
	this.pwDoSubmitForm = null;
	manager.uploads.push(this);
}

/* Puts the upload frame into the control's element; the frame's page sizes the frame. */
pwUpload.prototype.setUrl = function (url)
{
	var holder = pwObj(this.uploadId);
	if (!holder)
		return;
	var frame = document.createElement("iframe");
	frame.className = "pwUploadFrame";
	frame.id = this.uploadId + "_IFrame";
	frame.width = 0;
	frame.height = 0;
	frame.frameBorder = 0;
	frame.scrolling = "no";
	frame.allowTransparency = true;
	frame.style.border = "0";
	frame.style.background = "transparent";
	frame.src = url;
	holder.appendChild(frame);
};

/* Sends this upload's file: the frame's form posts it to the page. */
pwUpload.prototype.send = function ()
{
	if (this.fileName == "" || this.uploading || !this.pwDoSubmitForm)
		return false;
	this.uploading = true;
	this.pwDoSubmitForm();
	return true;
};

function pwDetectUploadType(uploadType)
{
	return "IFrame";
}

function pwGetPageKey()
{
	var field = document.forms[0] ? document.forms[0].elements["pwPageKey"] : null;
	return field ? field.value : "";
}

function pwGetEncodedString(controlId, uploadId)
{
	return typeof (uploadManager) == "undefined" ? "" : uploadManager.encodedString;
}

function pwGetUpload(varName)
{
	return window[varName];
}

/* The page's uploads; none before the manager's script has run. */
function pwUploads()
{
	return typeof (uploadManager) == "undefined" ? new Array() : uploadManager.uploads;
}

function pwUploadOf(uploadId)
{
	var uploads = pwUploads();
	for (var i = 0; i < uploads.length; i++)
		if (uploads[i].uploadId == uploadId || uploads[i].varName == uploadId)
			return uploads[i];
	return null;
}

function pwOnDialogSelect(varName, fileName)
{
	var upload = pwGetUpload(varName);
	if (!upload)
		return;
	upload.fileName = fileName;
	if (upload.textbox)
		upload.textbox.value = fileName.replace(/^.*[\\\/]/, "");
	if (upload.autoPostBack)
		pwStartUploads();
}

function pwOnDialogCancel(varName)
{
}

function pwIsUploadEnabled(uploadId)
{
	var upload = pwUploadOf(uploadId);
	return upload != null && upload.enabled && !upload.suppressed;
}

function pwToggleUploadControls(enabled)
{
	var uploads = pwUploads();
	for (var i = 0; i < uploads.length; i++)
		uploads[i].suppressed = !enabled;
}

/* Sends the chosen files one frame after another; true while some are on their way. */
function pwStartUploads()
{
	var uploads = pwUploads();
	for (var i = 0; i < uploads.length; i++)
		if (uploads[i].send())
			return true;
	return false;
}

/* The frame's answer: this upload is done; the next one goes, or the page posts back. */
function pwUploadComplete(uploadId)
{
	var upload = pwUploadOf(uploadId);
	if (upload)
	{
		upload.fileName = "";
		upload.uploading = false;
	}
	if (!pwStartUploads() && document.forms[0])
		document.forms[0].submit();
}

function pwUploadCleanup(uploadId, message, reset)
{
	var upload = pwUploadOf(uploadId);
	if (upload)
		upload.uploading = false;
	if (message)
		alert(message);
}

function pwReportFileCount(uploadId, count)
{
}

function pwStartManagerProgress()
{
}

function pwBindFlash(uploadId, flash)
{
}

function pwTryOpenDialog(uploadId)
{
	return false;
}

function pwOpenDialog(uploadId)
{
	return false;
}

/* The page's own submit sends the chosen files first. */
window.addEventListener("load", function ()
{
	var form = document.forms[0];
	if (form && typeof (uploadManager) != "undefined")
		form.addEventListener("submit", function (e)
		{
			if (pwStartUploads())
				e.preventDefault();
		});
});
