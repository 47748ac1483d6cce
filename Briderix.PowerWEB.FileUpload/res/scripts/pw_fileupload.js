/*
 * The FileUpload controls' client script (served as pw_fileupload.js), for the IFrame upload type.
 * Each Upload (pwUpload) shows its picker in a frame whose page (pwiframe.html) holds the file input
 * and a form that posts the chosen file to the page. When the page's form is submitted, the chosen
 * files are sent first, one frame after another; each frame's answer calls pwUploadComplete, and
 * when no upload is left the page's form is submitted. While a file is on its way the page polls the
 * manager (a callback) and the reply's script drives the page's ProgressPanel; the form is then
 * submitted when the polling ends.
 */
function pwUploadManager(id, encodedString)
{
	this.id = id;
	this.encodedString = encodedString;
	this.isPolling = false;
	this.uploads = new Array();
	this.progressUpload = "";
	this.cancel = false;
	this.submitWhenDone = false;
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
	this.manager.progressUpload = this.uploadId;
	this.pwDoSubmitForm();
	pwStartManagerProgress();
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
		if (uploads[i].uploading || uploads[i].send())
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
	{
		if (uploadManager.isPolling)
			uploadManager.submitWhenDone = true;
		else
			document.forms[0].submit();
	}
}

/* The upload is over without a file for the page (failed or cancelled); reset gives it a new frame. */
function pwUploadCleanup(uploadId, message, reset)
{
	var upload = pwUploadOf(uploadId);
	if (upload)
	{
		upload.uploading = false;
		upload.fileName = "";
		var frame = pwObj(upload.uploadId + "_IFrame");
		if (reset && frame)
			frame.src = frame.src;
	}
	if (message)
		alert(message);
}

function pwReportFileCount(uploadId, count)
{
	var upload = pwUploadOf(uploadId);
	if (upload)
		upload.fileCount = count;
}

/* The upload under way failed: none is left uploading. */
function pwReportFileFailed()
{
	var uploads = pwUploads();
	for (var i = 0; i < uploads.length; i++)
		if (uploads[i].uploading)
			pwUploadCleanup(uploads[i].uploadId, "", true);
}

/* Polls the manager for the upload under way while the page has a ProgressPanel. */
function pwStartManagerProgress()
{
	if (typeof (uploadManager) == "undefined" || uploadManager.isPolling || Object.keys(pwProgressPanels).length == 0)
		return;
	uploadManager.isPolling = true;
	uploadManager.cancel = false;
	pwPollProgress();
}

function pwPollProgress()
{
	pwBeginCallback(uploadManager.id, "Progress", uploadManager.progressUpload + (uploadManager.cancel ? "|cancel" : ""),
		"pwProgressReply", "", false, "", "", PW_DISABLEAUTOBEHAVIOR, "", false);
}

/* The manager's answer; it ends the polling when the upload is over. */
function pwProgressReply(script)
{
	pwInternalCallback(script);
	if (uploadManager.isPolling)
	{
		setTimeout(pwPollProgress, 1000);
		return;
	}
	for (var id in pwProgressPanels)
		pwEnableCancel(id, false);
	if (uploadManager.submitWhenDone && document.forms[0])
		document.forms[0].submit();
}

/* The page's ProgressPanels by id; each Cancel button asks the next poll to cancel the upload. */
var pwProgressPanels = {};

function pwProgressPanel(id, uploadingText, hourLabel, minuteLabel, secondLabel)
{
	this.id = id;
	this.uploadingText = uploadingText;
	this.hourLabel = hourLabel;
	this.minuteLabel = minuteLabel;
	this.secondLabel = secondLabel;
	pwProgressPanels[id] = this;
	var button = pwObj(id + "_CancelButton");
	if (button)
		button.onclick = function ()
		{
			if (typeof (uploadManager) != "undefined" && uploadManager.isPolling)
				uploadManager.cancel = true;
			pwEnableCancel(id, false);
		};
}

function pwEnableCancel(id, enabled)
{
	var button = pwObj(id + "_CancelButton");
	var image = pwObj(id + (enabled ? "_CancelButton_img" : "_CancelButton_imgD"));
	if (!button)
		return;
	if (button.tagName.toLowerCase() == "img")
	{
		if (image)
			button.src = image.src;
	}
	else
		button.disabled = !enabled;
}

function pwSetText(id, text)
{
	var el = pwObj(id);
	if (el)
		el.textContent = text;
}

/* Cancel is offered only while an upload is polled and not yet cancelled; a reply may have ended the polling before the delay. */
function pwOpenProgressPanel(id, delay)
{
	setTimeout(function ()
	{
		var panel = pwObj(id);
		if (panel && panel.style.display == "none")
			panel.style.display = "";
		pwEnableCancel(id, typeof (uploadManager) != "undefined" && uploadManager.isPolling && !uploadManager.cancel);
	}, delay);
}

function pwCloseProgressPanel(id, delay)
{
	setTimeout(function ()
	{
		var panel = pwObj(id);
		if (panel)
			panel.style.display = "none";
	}, delay);
}

/* Times come as "h:m:s". */
function pwFormatProgressTime(panel, time)
{
	var parts = time.split(":");
	var text = parts[0] > 0 ? parts[0] + " " + panel.hourLabel + " " : "";
	return text + ("0" + parts[1]).slice(-2) + " " + panel.minuteLabel + " " + ("0" + parts[2]).slice(-2) + " " + panel.secondLabel;
}

function pwUpdateProgressPanel(id, fileIndex, totalFiles, elapsed, remaining)
{
	var panel = pwProgressPanels[id];
	if (!panel)
		return;
	pwSetText(id + "_UploadCount_Value", fileIndex + " / " + totalFiles);
	pwSetText(id + "_UploadTimeElapsed_Value", pwFormatProgressTime(panel, elapsed));
	pwSetText(id + "_UploadTimeRemaining_Value", pwFormatProgressTime(panel, remaining));
}

function pwUpdateProgressBytes(id, received, total, milliseconds)
{
	var panel = pwProgressPanels[id];
	if (!panel)
		return;
	pwSetText(id + "_UploadBytes_Value", (received / 1024).toFixed(2) + " KB / " + (total / 1024).toFixed(2) + " KB");
	if (milliseconds > 0)
		pwSetText(id + "_UploadSpeed_Value", (received / 1.024 / milliseconds).toFixed(2) + " KB/" + panel.secondLabel);
}

function pwUpdateFileProgress(id, progressId, fileName, pct)
{
	var bar = pwObj(id + "_" + progressId);
	if (bar)
		bar.style.width = pct + "%";
	pwSetText(id + "_" + progressId + "_Text", fileName + " (" + pct + "%)");
}

function pwSetProgressStatus(id, text)
{
	pwSetText(id + "_StatusText", text);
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
