/*
 * The Zoom viewer's client script (served as pwz_zoom.js). pwZoom shows the tiles of the current
 * zoom level's view inside the control's element, pans them by dragging (pwMove), by the compass,
 * the keyboard and scripted coast/slide/stop, and changes the zoom level with the slider, the
 * magnifier and the keyboard. A zoom change is a ZoomChanged callback; the client then polls
 * (ZoomResizePoll) until the server has made the new view and answers with reinitGrid. Tiles are
 * asked for through the CallbackManager, which cuts each one on its first request.
 */
var pwCurZoom = null;
/* Each viewer's list of the tiles already made at its level, by its client id. */
var pwCreatedTiles = {};

function pwzPad(n)
{
	var s = "" + n;
	while (s.length < 3)
		s = "0" + s;
	return s;
}

/* Dragging: dragdrop arms an element so that dragging it reports each move to handler(dx, dy, ended);
   a drag that ends calls snap first, when one is given. */
function pwMoveInit(el)
{
	if (el)
		el.style.position = "relative";
}

function pwMove(id)
{
	this.el = pwObj(id);
	this.handler = null;
	this.armed = false;
}

pwMove.prototype.dragdrop = function (e, handler, snap)
{
	var move = this;
	this.handler = handler;
	this.snap = snap;
	if (this.armed || !this.el)
		return;
	this.armed = true;
	this.el.onmousedown = function (down)
	{
		if (down.button != 0)
			return true;
		var lastX = down.clientX, lastY = down.clientY, startX = lastX, startY = lastY;
		move.moved = false;
		document.onmousemove = function (m)
		{
			var dx = m.clientX - lastX, dy = m.clientY - lastY;
			lastX = m.clientX;
			lastY = m.clientY;
			if (Math.abs(lastX - startX) + Math.abs(lastY - startY) > 2)
				move.moved = true;
			if (move.handler)
				move.handler(dx, dy, false);
			return false;
		};
		document.onmouseup = function ()
		{
			document.onmousemove = null;
			document.onmouseup = null;
			if (move.snap && move.moved)
				move.snap();
			if (move.handler && move.moved)
				move.handler(0, 0, true);
			return false;
		};
		return false;
	};
};

function pwZoom(clientID, uniqueID, gridHeight, gridWidth, x, y, bufferRing, sourceWidth, sourceHeight, levelWidth, levelHeight,
	tileSize, baseImageUrl, actualZ, serverZ, actualZMinimum, actualZMaximum, zIncrement, quality, interpolation, extension,
	showGridlines, stopOnEdge, snapToGrid, cacheTime, sourceImage, backColor, hasMouseEnter, hasMouseLeave, hasMouseDown,
	hasMouseUp, hasKeyUp, hasKeyDown, hasKeyPress, hasGotFocus, hasLostFocus, hasEndPan, hasLocationClick)
{
	var zoom = this;
	this.clientID = clientID;
	this.uniqueID = uniqueID;
	this.containerID = clientID + "_Container";
	this.element = pwObj(clientID);
	this.container = pwObj(this.containerID);
	this.tileSize = tileSize;
	this.baseImageUrl = baseImageUrl;
	this.quality = quality;
	this.interpolation = interpolation;
	this.zIncrement = zIncrement;
	this.cacheTime = cacheTime;
	this.stopOnEdge = stopOnEdge;
	this.snapToGrid = snapToGrid;
	// With SnapToGrid, a drag ends with the view on the tile grid.
	this.doSnap = function () { if (zoom.snapToGrid) zoom.repositionTo(Math.round(zoom.x / zoom.tileSize) * zoom.tileSize, Math.round(zoom.y / zoom.tileSize) * zoom.tileSize); };
	this.has = { MouseEnter: hasMouseEnter, MouseLeave: hasMouseLeave, MouseDown: hasMouseDown, MouseUp: hasMouseUp, KeyUp: hasKeyUp,
		KeyDown: hasKeyDown, KeyPress: hasKeyPress, OnFocus: hasGotFocus, OnFocusOut: hasLostFocus, EndPan: hasEndPan, LocationClick: hasLocationClick };
	this.enabled = true;
	this.magnify = false;
	this.polling = null;
	this.motion = null;
	this.widgets = {};
	this.panDownShortcut = 40;
	this.panUpShortcut = 38;
	this.panLeftShortcut = 37;
	this.panRightShortcut = 39;
	this.zoomInShortcut = 188;
	this.zoomOutShortcut = 190;
	this.toggleMagnifierShortcut = 77;
	this.moveHandler = function (dx, dy, ended) { zoom.drag(dx, dy, ended); };
	this.element.style.position = "relative";
	this.element.tabIndex = 0;
	// The start script then moves the view to (x, y) with repositionBy.
	this.reinitGrid(0, 0, levelWidth, levelHeight, actualZ, serverZ, bufferRing, gridHeight, gridWidth, showGridlines, sourceImage,
		backColor, actualZMinimum, actualZMaximum, sourceWidth, sourceHeight, extension);
	this.attachEvents();
}

pwZoom.prototype.viewWidth = function () { return this.element.clientWidth; };
pwZoom.prototype.viewHeight = function () { return this.element.clientHeight; };

pwZoom.prototype.raise = function (eventName, args)
{
	pwBeginCallback(this.uniqueID, eventName, args, "pwInternalCallback", "", false, "", "", PW_DISABLEAUTOBEHAVIOR, "", false);
};

/* The grid: the view of the current zoom level, levelWidth x levelHeight, placed at (x, y). */
pwZoom.prototype.reinitGrid = function (x, y, levelWidth, levelHeight, actualZ, serverZ, bufferRing, gridHeight, gridWidth,
	showGridlines, sourceImage, backColor, actualZMinimum, actualZMaximum, sourceWidth, sourceHeight, extension)
{
	this.clearGrid();
	this.levelWidth = levelWidth;
	this.levelHeight = levelHeight;
	this.actualZ = actualZ;
	this.serverZ = serverZ;
	this.bufferRing = bufferRing;
	this.showGridlines = showGridlines;
	this.sourceImage = sourceImage;
	this.backColor = backColor;
	this.actualZMinimum = actualZMinimum;
	this.actualZMaximum = actualZMaximum;
	this.sourceWidth = sourceWidth;
	this.sourceHeight = sourceHeight;
	this.extension = extension;
	this.x = x;
	this.y = y;
	this.container.style.width = levelWidth + "px";
	this.container.style.height = levelHeight + "px";
	if (backColor != "")
		this.container.style.backgroundColor = "#" + backColor;
	this.repositionTo(x, y);
};

pwZoom.prototype.tileName = function (column, row)
{
	return pwzPad(this.serverZ) + pwzPad(column) + pwzPad(row) + pwzPad(this.tileSize) + pwzPad(this.quality) + this.interpolation + this.extension;
};

pwZoom.prototype.tileUrl = function (column, row)
{
	var name = this.tileName(column, row);
	if ((pwCreatedTiles[this.clientID] || []).indexOf(name) >= 0)
		return this.baseImageUrl + name;
	return pwzBaseResourcePath + this.baseImageUrl + name + "&tilesrc=" + encodeURIComponent(this.sourceImage) + "&bc=" + this.backColor + "&ct=" + this.cacheTime;
};

/* Shows the tiles that cover the view and the ring of tiles around it, and drops the others. */
pwZoom.prototype.updateTiles = function ()
{
	var ts = this.tileSize;
	var columns = Math.ceil(this.levelWidth / ts), rows = Math.ceil(this.levelHeight / ts);
	var c0 = Math.max(0, Math.floor(-this.x / ts) - this.bufferRing), c1 = Math.min(columns - 1, Math.floor((this.viewWidth() - this.x) / ts) + this.bufferRing);
	var r0 = Math.max(0, Math.floor(-this.y / ts) - this.bufferRing), r1 = Math.min(rows - 1, Math.floor((this.viewHeight() - this.y) / ts) + this.bufferRing);
	var keep = {};
	for (var r = r0; r <= r1; r++)
		for (var c = c0; c <= c1; c++)
		{
			var key = c + "_" + r;
			keep[key] = true;
			if (this.tiles[key])
				continue;
			var img = document.createElement("img");
			img.className = "pwzTile";
			img.id = this.clientID + "_tile_" + key;
			img.style.left = c * ts + "px";
			img.style.top = r * ts + "px";
			img.style.width = Math.min(ts, this.levelWidth - c * ts) + "px";
			img.style.height = Math.min(ts, this.levelHeight - r * ts) + "px";
			img.style.objectFit = "none";
			img.style.objectPosition = "0 0";
			if (this.showGridlines)
				img.style.outline = "1px solid #808080";
			img.ondragstart = function () { return false; };
			img.src = this.tileUrl(c, r);
			this.container.appendChild(img);
			this.tiles[key] = img;
		}
	for (var k in this.tiles)
		if (!keep[k])
		{
			this.container.removeChild(this.tiles[k]);
			delete this.tiles[k];
		}
};

pwZoom.prototype.clearGrid = function ()
{
	if (this.tiles)
		for (var k in this.tiles)
			this.container.removeChild(this.tiles[k]);
	this.tiles = {};
};

pwZoom.prototype.resetGridPosition = function ()
{
	this.container.style.left = "0px";
	this.container.style.top = "0px";
};

pwZoom.prototype.repositionTo = function (x, y)
{
	if (this.stopOnEdge)
	{
		var minX = Math.min(0, this.viewWidth() - this.levelWidth), minY = Math.min(0, this.viewHeight() - this.levelHeight);
		x = this.levelWidth <= this.viewWidth() ? Math.round((this.viewWidth() - this.levelWidth) / 2) : Math.max(minX, Math.min(0, x));
		y = this.levelHeight <= this.viewHeight() ? Math.round((this.viewHeight() - this.levelHeight) / 2) : Math.max(minY, Math.min(0, y));
	}
	this.x = Math.round(x);
	this.y = Math.round(y);
	this.container.style.left = this.x + "px";
	this.container.style.top = this.y + "px";
	this.setPanFields(this.x, this.y);
	var fz = pwObj(this.clientID + "_pwZoomZ");
	if (fz) fz.value = this.serverZ;
	this.updateTiles();
	this.reposThumbnailFrame();
};

/* The hidden fields that bring the view's position back to the server with every post. */
pwZoom.prototype.setPanFields = function (x, y)
{
	var fx = pwObj(this.clientID + "_pwZoomX"), fy = pwObj(this.clientID + "_pwZoomY");
	if (fx) fx.value = x;
	if (fy) fy.value = y;
};

pwZoom.prototype.repositionBy = function (dx, dy)
{
	this.repositionTo(this.x + dx, this.y + dy);
};

pwZoom.prototype.drag = function (dx, dy, ended)
{
	if (!this.enabled)
		return;
	this.stop(false, null);
	if (!ended)
		this.repositionBy(dx, dy);
	else if (this.has.EndPan)
		this.raise("EndPan", this.x + "@" + this.y);
};

/* Scripted motion: coast moves at speed pixels a step in direction angle (degrees) until stopped;
   slide moves to (x, y). */
pwZoom.prototype.coast = function (angle, speed)
{
	var zoom = this, rad = angle * Math.PI / 180;
	this.stop(false, null);
	this.motion = setInterval(function () { zoom.repositionBy(Math.round(Math.cos(rad) * speed), Math.round(Math.sin(rad) * speed)); }, 30);
};

pwZoom.prototype.slide = function (x, y, speed, acceleration)
{
	var zoom = this;
	speed = speed || 20;
	this.stop(false, null);
	this.motion = setInterval(function ()
	{
		var dx = x - zoom.x, dy = y - zoom.y, d = Math.sqrt(dx * dx + dy * dy);
		if (d <= speed)
		{
			zoom.repositionTo(x, y);
			zoom.stop(true, null);
			return;
		}
		zoom.repositionBy(dx * speed / d, dy * speed / d);
	}, 30);
};

pwZoom.prototype.stop = function (arrived, callback)
{
	if (this.motion == null)
		return;
	clearInterval(this.motion);
	this.motion = null;
	if (arrived)
		this.raise("EndMoveTo", this.x + "@" + this.y);
	if (callback)
		callback();
};

/* Zoom levels: the view's size in percent of the source, between actualZMinimum and actualZMaximum. */
pwZoom.prototype.zoomTo = function (actualZ, cx, cy)
{
	actualZ = Math.max(this.actualZMinimum, Math.min(this.actualZMaximum, Math.round(actualZ)));
	if (!this.enabled || actualZ == this.actualZ || this.polling != null)
		return;
	if (cx == null)
	{
		cx = this.viewWidth() / 2;
		cy = this.viewHeight() / 2;
	}
	var ratio = actualZ / this.actualZ;
	var x = Math.round(cx - (cx - this.x) * ratio), y = Math.round(cy - (cy - this.y) * ratio);
	var field = document.forms[0].elements[this.uniqueID];
	field.value = x + "|" + y + "|" + actualZ;
	// Later posts (the polls) carry the new position in the pan fields.
	this.setPanFields(x, y);
	this.pendingZ = actualZ;
	this.raise("ZoomChanged", "");
};

pwZoom.prototype.zoomIn = function (cx, cy) { this.zoomTo(this.actualZ + this.zIncrement, cx, cy); };
pwZoom.prototype.zoomOut = function (cx, cy) { this.zoomTo(this.actualZ - this.zIncrement, cx, cy); };

pwZoom.prototype.performServerZoom = function (actualZ)
{
	this.zoomTo(actualZ, null, null);
};

pwZoom.prototype.startChecking = function ()
{
	if (!this.progress)
	{
		this.progress = document.createElement("div");
		this.progress.className = "pwzProgress";
		this.progress.innerHTML = "Loading...";
		this.element.appendChild(this.progress);
	}
	this.progress.style.display = "";
};

pwZoom.prototype.isProgressIconShown = function ()
{
	return this.progress != null && this.progress.style.display != "none";
};

pwZoom.prototype.hideProgressIcon = function ()
{
	if (this.progress)
		this.progress.style.display = "none";
};

pwZoom.prototype.startZoomPolling = function ()
{
	var zoom = this;
	this.stopZoomPolling();
	this.polling = setInterval(function () { if (!pwManager.busy) zoom.raise("ZoomResizePoll", ""); }, 400);
};

pwZoom.prototype.stopZoomPolling = function ()
{
	if (this.polling != null)
		clearInterval(this.polling);
	this.polling = null;
};

/* The navigation panel docked in a corner of the viewer; the widgets sit in it in creation order. */
pwZoom.prototype.createNavPanel = function (layout, position)
{
	this.removeNavPanel();
	this.layout = layout;
	var panel = document.createElement("div");
	panel.className = "pwzNavPanel pwzNav_" + layout;
	panel.id = this.clientID + "_NavPanel";
	panel.style[position.indexOf("bottom") == 0 ? "bottom" : "top"] = "2px";
	panel.style[position.indexOf("right") > 0 ? "right" : "left"] = "2px";
	panel.onmousedown = function (e) { e.stopPropagation(); };
	this.element.appendChild(panel);
	this.navPanel = panel;
};

pwZoom.prototype.removeNavPanel = function ()
{
	if (this.navPanel)
		this.element.removeChild(this.navPanel);
	this.navPanel = null;
	this.widgets = {};
};

pwZoom.prototype.addWidget = function (name, el)
{
	el.className += " pwzWidget";
	this.navPanel.appendChild(el);
	this.widgets[name] = el;
	return el;
};

pwZoom.prototype.widgetImage = function (file)
{
	return pwzBaseResourcePath + file + "&widget=true";
};

pwZoom.prototype.createSlider = function (id, width, height, min, max, value, skin, layout)
{
	var zoom = this, slider = document.createElement("div");
	slider.id = id;
	slider.className = "pwzSlider";
	slider.style.width = width + "px";
	slider.style.height = height + "px";
	slider.style.backgroundImage = "url('" + this.widgetImage(skin + "_slider_scale_" + layout + ".gif") + "')";
	slider.onclick = function (e)
	{
		var r = slider.getBoundingClientRect();
		var part = layout == "vertical" ? 1 - (e.clientY - r.top) / r.height : (e.clientX - r.left) / r.width;
		zoom.zoomTo(zoom.actualZMinimum + part * (zoom.actualZMaximum - zoom.actualZMinimum), null, null);
	};
	this.addWidget("slider", slider);
	this.createSliderArrow(layout);
};

pwZoom.prototype.createSliderArrow = function (layout)
{
	var slider = this.widgets["slider"];
	if (!slider)
		return;
	this.destroySliderArrow();
	var arrow = document.createElement("div");
	arrow.className = "pwzSliderArrow";
	var part = (this.actualZ - this.actualZMinimum) / Math.max(1, this.actualZMaximum - this.actualZMinimum);
	if (layout == "vertical")
		arrow.style.top = Math.round((1 - part) * (slider.clientHeight - 6)) + "px";
	else
		arrow.style.left = Math.round(part * (slider.clientWidth - 6)) + "px";
	slider.appendChild(arrow);
	this.sliderArrow = arrow;
};

pwZoom.prototype.destroySliderArrow = function ()
{
	if (this.sliderArrow && this.sliderArrow.parentNode)
		this.sliderArrow.parentNode.removeChild(this.sliderArrow);
	this.sliderArrow = null;
};

/* A skin image in the navigation panel. */
pwZoom.prototype.addImageWidget = function (name, id, file, width, height)
{
	var img = document.createElement("img");
	img.id = id;
	img.src = this.widgetImage(file);
	img.style.width = width + "px";
	img.style.height = height + "px";
	return this.addWidget(name, img);
};

pwZoom.prototype.createCompass = function (id, width, height, skin)
{
	var zoom = this, compass = this.addImageWidget("compass", id, skin + "_4way.gif", width, height);
	compass.onclick = function (e)
	{
		var r = compass.getBoundingClientRect();
		var dx = e.clientX - r.left - r.width / 2, dy = e.clientY - r.top - r.height / 2;
		if (Math.abs(dx) > Math.abs(dy))
			zoom.slide(zoom.x - (dx > 0 ? 1 : -1) * zoom.viewWidth() / 2, zoom.y, 30, null);
		else
			zoom.slide(zoom.x, zoom.y - (dy > 0 ? 1 : -1) * zoom.viewHeight() / 2, 30, null);
	};
};

pwZoom.prototype.createMagnifier = function (id, width, height, skin)
{
	var zoom = this, magnifier = this.addImageWidget("magnifier", id, skin + "_magnifierbutton.gif", width, height);
	magnifier.onclick = function () { zoom.toggleMagnifier(); };
};

pwZoom.prototype.toggleMagnifier = function ()
{
	this.magnify = !this.magnify;
	this.element.style.cursor = this.magnify ? "crosshair" : "";
	if (this.widgets["magnifier"])
		this.widgets["magnifier"].style.outline = this.magnify ? "1px solid #000000" : "";
};

pwZoom.prototype.createThumbnail = function (id, url, width, height, frameBackColor, frameBorderColor, frameBorderWidth, frameBorderStyle)
{
	var zoom = this, thumb = document.createElement("div");
	thumb.id = id;
	thumb.className = "pwzThumbnail";
	thumb.style.width = width + "px";
	thumb.style.height = height + "px";
	thumb.style.backgroundImage = "url('" + url + "')";
	thumb.style.backgroundSize = "100% 100%";
	var frame = document.createElement("div");
	frame.className = "pwzThumbFrame";
	frame.style.backgroundColor = frameBackColor;
	frame.style.borderColor = frameBorderColor;
	frame.style.borderWidth = frameBorderWidth || "1px";
	frame.style.borderStyle = (frameBorderStyle || "solid").toLowerCase();
	thumb.appendChild(frame);
	thumb.onclick = function (e)
	{
		var r = thumb.getBoundingClientRect();
		var fx = (e.clientX - r.left) / r.width, fy = (e.clientY - r.top) / r.height;
		zoom.repositionTo(zoom.viewWidth() / 2 - fx * zoom.levelWidth, zoom.viewHeight() / 2 - fy * zoom.levelHeight);
		if (zoom.has.EndPan)
			zoom.raise("EndPan", zoom.x + "@" + zoom.y);
	};
	this.thumbnail = thumb;
	this.thumbFrame = frame;
	this.addWidget("thumbnail", thumb);
	this.reposThumbnailFrame();
};

pwZoom.prototype.reinitThumbnailFrameSize = function ()
{
	this.reposThumbnailFrame();
};

pwZoom.prototype.reposThumbnailFrame = function ()
{
	if (!this.thumbFrame)
		return;
	var sx = this.thumbnail.clientWidth / this.levelWidth, sy = this.thumbnail.clientHeight / this.levelHeight;
	this.thumbFrame.style.left = Math.round(-this.x * sx) + "px";
	this.thumbFrame.style.top = Math.round(-this.y * sy) + "px";
	this.thumbFrame.style.width = Math.round(Math.min(this.levelWidth, this.viewWidth()) * sx) + "px";
	this.thumbFrame.style.height = Math.round(Math.min(this.levelHeight, this.viewHeight()) * sy) + "px";
};

pwZoom.prototype.destroyWidgets = function ()
{
	for (var name in this.widgets)
		if (this.widgets[name].parentNode)
			this.widgets[name].parentNode.removeChild(this.widgets[name]);
	this.widgets = {};
	this.thumbnail = this.thumbFrame = this.sliderArrow = null;
};

pwZoom.prototype.adjustUI = function ()
{
	this.createSliderArrow(this.layout);
	this.reposThumbnailFrame();
};

pwZoom.prototype.resizeZoom = function (height, width)
{
	this.element.style.height = height + "px";
	this.element.style.width = width + "px";
	this.updateTiles();
};

pwZoom.prototype.setVisibility = function (visible)
{
	this.element.style.display = visible ? "" : "none";
};

pwZoom.prototype.enableControl = function ()
{
	this.enabled = true;
	this.element.style.opacity = "";
};

pwZoom.prototype.disableControl = function ()
{
	this.enabled = false;
	this.element.style.opacity = "0.5";
};

pwZoom.prototype.destroy = function ()
{
	this.stopZoomPolling();
	this.stop(false, null);
	this.clearGrid();
	this.removeNavPanel();
};

/* The position of a mouse event in the source image's pixels. */
pwZoom.prototype.sourcePoint = function (e)
{
	var r = this.element.getBoundingClientRect();
	var scale = this.sourceWidth / this.levelWidth;
	return Math.round((e.clientX - r.left - this.x) * scale) + "@" + Math.round((e.clientY - r.top - this.y) * scale);
};

pwZoom.prototype.attachEvents = function ()
{
	var zoom = this, el = this.element;
	el.addEventListener("click", function (e)
	{
		if (!zoom.enabled || (zoom.moveHandle && zoom.moveHandle.moved) || zoom.navPanel && zoom.navPanel.contains(e.target))
			return;
		if (zoom.magnify)
		{
			var r = el.getBoundingClientRect();
			zoom.zoomIn(e.clientX - r.left, e.clientY - r.top);
		}
		else if (zoom.has.LocationClick)
			zoom.raise("LocationClick", zoom.sourcePoint(e));
	});
	var location = function (name) { return function (e) { if (zoom.has[name]) zoom.raise(name, zoom.sourcePoint(e)); }; };
	el.addEventListener("mouseenter", location("MouseEnter"));
	el.addEventListener("mouseleave", location("MouseLeave"));
	el.addEventListener("mousedown", location("MouseDown"));
	el.addEventListener("mouseup", location("MouseUp"));
	// The control's DoubleClick and ContextMenuChanged attributes send window coordinates; these
	// listeners run first and send the image's pixels instead, as the other events do.
	var own = function (name, attribute)
	{
		if (el.getAttribute(attribute))
			el.addEventListener(attribute.substring(2), function (e) { e.stopImmediatePropagation(); e.preventDefault(); zoom.raise(name, zoom.sourcePoint(e)); }, true);
	};
	own("DoubleClick", "ondblclick");
	own("ContextMenuChanged", "oncontextmenu");
	el.addEventListener("focus", function () { if (zoom.has.OnFocus) zoom.raise("OnFocus", ""); });
	el.addEventListener("blur", function () { if (zoom.has.OnFocusOut) zoom.raise("OnFocusOut", ""); });
	var key = function (name) { return function (e) { if (zoom.has[name]) zoom.raise(name, e.keyCode + "@" + e.altKey + "@" + e.ctrlKey + "@" + e.shiftKey); }; };
	el.addEventListener("keyup", key("KeyUp"));
	el.addEventListener("keypress", key("KeyPress"));
	el.addEventListener("keydown", function (e)
	{
		key("KeyDown")(e);
		if (!zoom.enabled)
			return;
		var step = 40, handled = true;
		if (e.keyCode == zoom.panLeftShortcut) zoom.repositionBy(step, 0);
		else if (e.keyCode == zoom.panRightShortcut) zoom.repositionBy(-step, 0);
		else if (e.keyCode == zoom.panUpShortcut) zoom.repositionBy(0, step);
		else if (e.keyCode == zoom.panDownShortcut) zoom.repositionBy(0, -step);
		else if (e.keyCode == zoom.zoomInShortcut) zoom.zoomIn(null, null);
		else if (e.keyCode == zoom.zoomOutShortcut) zoom.zoomOut(null, null);
		else if (e.keyCode == zoom.toggleMagnifierShortcut) zoom.toggleMagnifier();
		else handled = false;
		if (handled)
			e.preventDefault();
	});
};

/* The browser's copies of this image's tiles are dropped by giving new tile addresses. */
function pwDumpCache()
{
	pwCreatedTiles = {};
}
