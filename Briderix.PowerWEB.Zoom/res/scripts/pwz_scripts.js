/*
 * The client callback runtime of the live controls, shared by both control libraries: the Zoom
 * library serves it as pwz_scripts.js, the FileUpload library as pw_scripts.js. A callback posts the
 * page's form with the callback fields through XmlHttp; the server answers with script (each live
 * control's GetScript and pwUpdateViewState), which runs here. Callbacks go one at a time, in order.
 * Page timers raise the Tick event of their control.
 */
var pwDiagnosticMode = false;
var PW_SHOWALERT = 1;
var PW_DISABLEAUTOBEHAVIOR = 2;
var pwPageTimers = new Array();

function pwObj(id)
{
	return document.getElementById(id);
}

function pwGetScriptSources()
{
	var sources = new Array();
	var scripts = document.getElementsByTagName("script");
	for (var i = 0; i < scripts.length; i++)
		if (scripts[i].src)
			sources.push(scripts[i].src);
	return sources;
}

function pwCreateStyleLink(href)
{
	var links = document.getElementsByTagName("link");
	for (var i = 0; i < links.length; i++)
		if (links[i].getAttribute("href") == href)
			return;
	var link = document.createElement("link");
	link.rel = "stylesheet";
	link.type = "text/css";
	link.href = href;
	document.getElementsByTagName("head")[0].appendChild(link);
}

/* Sends the page's callbacks one after another; the number of each is posted for the server's
   ordered view-state cache. */
function pwRsRequestManager(browser)
{
	this.browser = browser;
	this.queue = new Array();
	this.busy = false;
	this.callbackNumber = 0;
}

pwRsRequestManager.prototype.add = function (request)
{
	this.queue.push(request);
	if (!this.busy)
		this.next();
};

pwRsRequestManager.prototype.next = function ()
{
	var manager = this;
	var request = this.queue.shift();
	if (!request)
	{
		this.busy = false;
		return;
	}
	this.busy = true;
	request.fields[pwCallbackNumberKey] = this.callbackNumber++;
	var xhr = new XMLHttpRequest();
	xhr.open("POST", pwPageBase + window.location.search, true);
	xhr.setRequestHeader("Content-Type", "application/x-www-form-urlencoded");
	xhr.onreadystatechange = function ()
	{
		if (xhr.readyState != 4)
			return;
		pwShowWait(request, false);
		if (xhr.status == 200)
			window[request.callback](xhr.responseText);
		else if (request.behavior == PW_SHOWALERT)
			alert(request.errorMessage != "" ? request.errorMessage : "The server could not handle the callback (" + xhr.status + ").");
		manager.next();
	};
	pwShowWait(request, true);
	xhr.send(pwFormData(request.fields));
};

/* The form's fields as a post body, with the given fields added or replaced. */
function pwFormData(fields)
{
	var parts = new Array();
	var form = document.forms[0];
	for (var i = 0; form && i < form.elements.length; i++)
	{
		var el = form.elements[i];
		if (!el.name || el.disabled || fields.hasOwnProperty(el.name))
			continue;
		var type = (el.type || "").toLowerCase();
		if (type == "file" || type == "submit" || type == "button" || type == "image" || type == "reset")
			continue;
		if ((type == "checkbox" || type == "radio") && !el.checked)
			continue;
		if (el.tagName.toLowerCase() == "select")
		{
			for (var j = 0; j < el.options.length; j++)
				if (el.options[j].selected)
					parts.push(encodeURIComponent(el.name) + "=" + encodeURIComponent(el.options[j].value));
			continue;
		}
		parts.push(encodeURIComponent(el.name) + "=" + encodeURIComponent(el.value));
	}
	for (var name in fields)
		if (fields.hasOwnProperty(name))
			parts.push(encodeURIComponent(name) + "=" + encodeURIComponent(fields[name]));
	return parts.join("&");
}

function pwShowWait(request, show)
{
	if (!request.blocking)
		return;
	var el = request.waitElementID != "" ? pwObj(request.waitElementID) : null;
	if (el)
	{
		if (show && request.waitMessage != "")
			el.innerHTML = request.waitMessage;
		el.style.display = show ? "" : "none";
	}
	document.body.style.cursor = show ? "wait" : "";
}

/* Raises the server event eventName of the control uniqueID through a callback; the reply script
   goes to the function named callback. */
function pwBeginCallback(uniqueID, eventName, eventArgs, callback, context, blocking, waitElementID, waitMessage, behavior, errorMessage, updateAll)
{
	var fields = {};
	fields["__EVENTTARGET"] = uniqueID;
	fields["__EVENTARGUMENT"] = "";
	fields[pwEventTargetKey] = eventName;
	fields[pwEventArgsKey] = eventArgs;
	fields[pwEventSrcKey] = uniqueID;
	fields[pwCallbackKey] = "true";
	fields[pwCallbackTypeKey] = "XmlHttp";
	pwManager.add({ fields: fields, callback: callback || "pwInternalCallback", context: context, blocking: blocking,
		waitElementID: waitElementID || "", waitMessage: waitMessage || "", behavior: behavior, errorMessage: errorMessage || "", updateAll: updateAll });
}

/* Runs the script of a callback's reply at the page's top level. */
function pwInternalCallback(script)
{
	(0, eval)(script);
}

function pwInternalFrameCallback(requestId, script)
{
	pwInternalCallback(script);
}

function pwUpdateViewState(viewState)
{
	var field = document.forms[0] ? document.forms[0].elements["__VIEWSTATE"] : null;
	if (field)
		field.value = viewState;
}

function pwUpdateValidators(ids)
{
	if (typeof (Page_Validators) == "undefined")
		Page_Validators = new Array();
	var list = ids.split(",");
	for (var i = 0; i < list.length; i++)
	{
		var validator = pwObj(list[i]);
		if (validator && Page_Validators.indexOf(validator) == -1)
			Page_Validators.push(validator);
	}
}

/* Applies "style.width='10px';className='x'" to the element, each assignment relative to it. */
function pwSetStyleString(id, styles)
{
	var el = pwObj(id);
	if (!el)
		return;
	var list = styles.split(";");
	for (var i = 0; i < list.length; i++)
		if (list[i] != "")
			new Function("el", "el." + list[i] + ";")(el);
}

function pwSetMozillaOuterHTML(id, html)
{
	var el = pwObj(id);
	if (el)
		el.outerHTML = html;
}

/* F1 on a control whose page handles HelpRequested: the browser's help is cancelled and the
   control's HelpRequested raised (through its client object's unique id where it has one). */
function pwCheckMozillaHelpRequested(e)
{
	if (!e || e.keyCode != 112)
		return;
	e.preventDefault();
	var el = e.currentTarget, obj = window[el.id + "_obj"];
	pwBeginCallback(obj && obj.uniqueID ? obj.uniqueID : el.id, "HelpRequested", "0@0", "pwInternalCallback", "", false, "", "", PW_DISABLEAUTOBEHAVIOR, "", false);
}

function pwReplaceDotnetTrace(trace)
{
	var el = pwObj("__asptrace");
	if (el)
		el.innerHTML = trace;
}

/* A page timer: while started, raises its control's Tick event every interval milliseconds. */
function pwTimer(id, interval, hasEvents, blocking, waitElementID, waitMessage, errorMessage, context, enabled)
{
	this.id = id;
	this.interval = interval;
	this.hasEvents = hasEvents;
	this.blocking = blocking;
	this.waitElementID = waitElementID;
	this.waitMessage = waitMessage;
	this.errorMessage = errorMessage;
	this.handle = null;
	if (enabled && hasEvents && interval > 0)
		this.start();
}

pwTimer.prototype.start = function ()
{
	var timer = this;
	this.stop();
	if (this.interval > 0)
		this.handle = setTimeout(function () { timer.tick(); }, this.interval);
};

pwTimer.prototype.stop = function ()
{
	if (this.handle != null)
		clearTimeout(this.handle);
	this.handle = null;
};

pwTimer.prototype.tick = function ()
{
	this.handle = null;
	if (this.hasEvents)
		pwBeginCallback(this.id, "Tick", "", "pwInternalCallback", "", this.blocking, this.waitElementID, this.waitMessage, PW_DISABLEAUTOBEHAVIOR, this.errorMessage, false);
	this.start();
};

function pwGetPageTimer(id)
{
	for (var i = 0; i < pwPageTimers.length; i++)
		if (pwPageTimers[i].id == id)
			return pwPageTimers[i];
	return null;
}

function pwAddPageTimer(timer)
{
	pwPageTimers.push(timer);
}

function pwStopAllTimers()
{
	for (var i = 0; i < pwPageTimers.length; i++)
		pwPageTimers[i].stop();
}
