/*
 * Renders scaled views of one source image into an output directory, cuts them into square tiles,
 * and makes a thumbnail and a plain placeholder tile, reusing any result already on disk or in the
 * web cache. A TileGenerator holds the source, the output directory, the view and tile sizes, the
 * quality and the interpolation, and every rendering method reads these shared fields, so a
 * constructor must validate the source and create the directory first. BuildView draws the view,
 * RenderAroundCenter and RenderTileRange pass tile positions in that view to GetOrCreateTile, and
 * the static naming helpers map the same settings to the same file names.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Web;
using System.Web.Caching;
using System.Web.UI.WebControls;
using Briderix.PowerWEB.Zoom;
using Image = System.Drawing.Image;

namespace LiveControls
{
	/// <summary>
	/// Provides tile rendering and associated information for a tile group.
	/// </summary>
	internal class TileGenerator
    {
        /// <summary>
        /// Source image, assigned only through SourcePath, which throws if the file does not exist,
        /// so later reads of its name and extension can rely on a real file.
        /// </summary>
        private FileInfo defFile;
        /// <summary>
        /// Output directory for views, tiles, the thumbnail and the stub; DestinationPath creates
        /// it when missing, and ClearDestination deletes every file in it.
        /// </summary>
        private DirectoryInfo defDir;
        private InterpolationMode defInpol;
        private int defQuality;
        private int defView_width;
        private int defView_maxheight;
        private int defTile_size;
        /// <summary>
        /// Number of extra tiles RenderAroundCenter renders on each side of the visible frame.
        /// </summary>
        private int defBufferRing;
        /// <summary>
        /// Encoder matched to the source extension by FindEncoder; null when no installed encoder
        /// has that MIME type.
        /// </summary>
        private ImageCodecInfo defCodecInfo;
        /// <summary>
        /// Encoder handed to Image.Save when BuildView writes a view: defCodecInfo, or the output
        /// format's encoder after the constructor that takes an ImageFormat.
        /// </summary>
        private ImageCodecInfo defEncoder;

		/// <summary>
		/// Creates a new tile group, not configured with any starting settings.
		/// </summary>
        internal TileGenerator(string sourceImage, string destinationDirectory)
            : this(sourceImage, destinationDirectory, 100, 100, 100)
        {
        }

		/// <summary>
		/// Creates a new tile group using default interpolation and rendering quality.
		/// </summary>
        internal TileGenerator(string sourceImage, string destinationDirectory, int view_width, int view_maxheight, int tile_size)
            : this(sourceImage, destinationDirectory, InterpolationMode.Default, 50, view_width, view_maxheight, tile_size, 1)
		{
        }

        /// <summary>
        /// Empty means no colour was chosen, and GetStubImage then falls back to LightGray.
        /// </summary>
        private Color defBackColor = Color.Empty;
        /// <summary>
        /// Extension, with its leading dot, appended to thumbnail, stub and view names; it starts
        /// as the source's extension and the constructor that takes an ImageFormat replaces it with
        /// the output format's extension.
        /// </summary>
        private string defExt = "";
        /// <summary>
        /// While this is null, CacheBitmap and GetCachedBitmap do nothing, so every render reads
        /// from disk and writes to disk only.
        /// </summary>
        private HttpContext defContext = null;
        /// <summary>
        /// Minutes each web cache entry lives, counted from insertion.
        /// </summary>
        private int defAssociationTime = -1;
        /// <summary>
        /// Format in which SaveThumbnail writes the thumbnail.
        /// </summary>
        private ImageFormat defOutput = ImageFormat.Png;
		
		/// <summary>
		/// Creates a new tile group with the given settings.
		/// </summary>
		internal TileGenerator(string sourceImage, string destinationDirectory, InterpolationMode interpolation, int max_rendering_quality, int view_width, int view_maxheight, int tile_size, int zoom_space)
		{
            // This must run before defFile is read below, because the SourcePath setter is what
            // assigns defFile; a missing file throws ArgumentException here.
            SourcePath = sourceImage;
            // Creates the output directory if needed, so the path properties and render methods
            // can use defDir.
            DestinationPath = destinationDirectory;
            this.InterpolationMode = interpolation;
            RenderQuality = max_rendering_quality;
            this.ViewWidth = view_width;
            ViewHeight = view_maxheight;
            TileSize = tile_size;
            BufferRing = zoom_space;

            // FindEncoder turns the extension into a MIME type first, e.g. ".jpg" becomes
            // "image/jpeg".
            defExt = defFile.Extension;
            defCodecInfo = FindEncoder(Extension); // figure out codec info
            defEncoder = defCodecInfo;
		}

        /// <summary>
        /// Creates a new tile group, setting the tile stub background color.
        /// </summary>
        internal TileGenerator(string sourceImage, string destinationDirectory, InterpolationMode interpolation, int max_rendering_quality, int view_width, int view_maxheight, int tile_size, int zoom_space, 
            Color backColor)
            : this(sourceImage, destinationDirectory, interpolation, max_rendering_quality, view_width, view_maxheight, tile_size, zoom_space)
        {
            // Only the stub colour changes here; web caching stays off because defContext remains
            // null.
            defBackColor = backColor;
        }

		/// <summary>
		/// Creates a new tile group, setting the tile stub background color.
		/// </summary>
		/// <param name="context">If not null, cache tile stubs for better performance in a web setting.</param>
		internal TileGenerator(string sourceImage, string destinationDirectory, InterpolationMode interpolation, int max_rendering_quality, int view_width, int view_maxheight, int tile_size, int zoom_space, 
            Color backColor, HttpContext context, int cacheMinutes, ImageFormat outputFormat) 
            : this(sourceImage, destinationDirectory, interpolation, max_rendering_quality, view_width, view_maxheight, tile_size, zoom_space) 
		{
            defBackColor = backColor;
			// A non-null context turns on web caching of the source and of rendered views, each
			// entry expiring cacheMinutes after it is stored.
			defContext = context;
			defAssociationTime = cacheMinutes;
			defOutput = outputFormat;
            // Thumbnail, stub and view names now end with the output format's extension, e.g.
            // ImageFormat.Png gives ".png"; a format GetFormatExtension does not handle gives
            // names with no extension.
            defExt = GetFormatExtension(outputFormat);
            // The encoder follows the output format; a format with none keeps the source's.
            defEncoder = FindEncoder(Extension) ?? defEncoder;
        }

        /// <summary>
        /// Destination path for generated thumbnails for the current tile source.
        /// </summary>
        internal string ThumbnailPath
        {
            // Every SaveThumbnail call overwrites the file at this path.
            get { return Path.Combine(defDir.FullName, "thumb" + Extension); }
        }
        /// <summary>
        /// Destination path for generated stubs for the current tile source.
        /// </summary>
        internal string StubPath
        {
            // One stub file serves every tile of this generator; GetStubImage writes it once and
            // reuses it afterwards.
            get { return Path.Combine(defDir.FullName, "stub" + Extension); }
        }

        /// <summary>
        /// Generate a thumbnail image, save it, and return it in bitmap form.
        /// </summary>
        internal Image SaveThumbnail(int height, int width)
        {
            string thumbPath = ThumbnailPath; // the name of the thumbnail

            // Reuses the source bitmap that BuildView cached under the source's full path; the
            // result is null without a context or once the entry has expired.
            Bitmap source = GetCachedBitmap(defFile.FullName, defContext) as Bitmap; // the source image
            Bitmap thumb = null; // temporary storage for new thumbnail
            
            // if we can't pull out the source from the cache, otherwise source for resampling
            if (source == null)
                source = PostBackHelpers.LoadBitmap(defFile.FullName);

            // Height comes before width in the parameters, and the source is stretched to exactly
            // this size without keeping its aspect ratio, e.g. (100, 200) gives an image 200 wide
            // and 100 high.
            thumb = new Bitmap(width, height);
            Graphics g = Graphics.FromImage(thumb);
            EncoderParameters encoderParameters = new EncoderParameters(1);
            encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, (byte)100);
            g.InterpolationMode = InterpolationMode.High;
            // The source may be the cached bitmap, which one thread at a time draws from.
            lock (source)
                g.DrawImage(source, 0, 0, width, height);
            // Saved in defOutput format to ThumbnailPath, replacing any earlier thumbnail; the
            // same bitmap is also returned to the caller.
            thumb.Save(thumbPath, defOutput);
            g.Dispose();
            return thumb;
        }
        /// <summary>
        /// Generate a stub file for this tile group.
        /// </summary>
        internal Image GetStubImage()
        {
            string stubPath = StubPath; // the name of the stub image
            Bitmap stub = null; // temporary storage for new thumbnail

            // An existing stub file is loaded and returned without checking its size or colour
            // against the current TileSize and back colour.
            if (!File.Exists(stubPath))
            {
                // create the new tile
                stub = new Bitmap(defTile_size, defTile_size);
                Graphics g = Graphics.FromImage(stub);
                Color back = Color.LightGray;
                if (defBackColor != Color.Empty)
                    back = defBackColor;

                SolidBrush brush = new SolidBrush(back);
                g.FillRectangle(brush, 0, 0, defTile_size, defTile_size);
                // Saved without a format argument, so the stub's format does not follow defOutput.
                stub.Save(stubPath);
                brush.Dispose();
                g.Dispose();
            }
            else
            {
                return PostBackHelpers.LoadBitmap(stubPath);
            }
            return stub;
        }

        /// <summary>
        /// Stores the bitmap under "pwzoom_" plus the given path, with an absolute expiry
        /// cacheMinutes from now and no sliding expiry; Insert replaces any entry already under
        /// that key.
        /// </summary>
        internal static void CacheBitmap(Bitmap bitmap, string source, HttpContext context, int cacheMinutes)
        {
            if (context == null)
                return;

            source = "pwzoom_" + source;
            context.Cache.Insert(source, bitmap, null, DateTime.Now.AddMinutes(cacheMinutes), new TimeSpan(0));
        }
        /// <summary>
        /// Reads the entry that CacheBitmap stored for the same path; returns null without a
        /// context or when nothing is cached under that key.
        /// </summary>
        internal static Bitmap GetCachedBitmap(string source, HttpContext context)
        {
            if (context == null)
                return null;

            source = "pwzoom_" + source;
            object bitmap = context.Cache[source];
            if (bitmap != null)
                return (Bitmap)bitmap;

            return null;
        }

        /// <summary>
        /// Generate a rendered image, save it, and return it in bitmap form.
        /// </summary>
        internal Image RenderView(int x, int y)
        {
            // y names the view file through BuildTileName; the -1 spacing values never matter
            // because navigation is off and the caption text is empty.
            return BuildView(x, y, -1, -1, false, "", "", null, Color.Empty, DockPosition.BottomCenter);
        }
        /// <summary>
        /// Generate a rendered image, save it, and return it in bitmap form.
        /// This method does not provide image navigation settings. 
        /// </summary>
        internal Image RenderCaptionedView(int x, int y, string text, FontInfo fontInfo, Color textColor, DockPosition textPosition)
        {
            // default no navigation id or align
            bool enableNavigation = false;
            // With navigation off, BuildView ignores navImage and the -1 overlay spacings.
            string navImage = "";

            // pass to renderimage 
            return BuildView(x, y, -1, -1, enableNavigation, navImage, text, fontInfo, textColor, textPosition);
        }

        /// <summary>
        /// Returns the view for y and renders it only when neither a file nor a cache entry exists
        /// for its name. A rendered view is saved to disk and then cached, and an existing view is
        /// returned from the cache or loaded from its file.
        /// </summary>
        internal Image BuildView(int x, int y, int navId, int navAlign, bool enableNavigation, string navImage, string text, FontInfo fontInfo, Color textColor, DockPosition textPosition)		
		{
			// E.g. y 50, RenderQuality 75, source "map.png" and extension ".png" give
			// "050075_map.png" in the output directory.
			string renderPath = BuildTileName(y);

            Image original = GetCachedBitmap(defFile.FullName, defContext);
            // A cached view is returned directly even after its file was deleted, e.g. by
            // ClearDestination, and in that case the file is not written again.
            Image temp = GetCachedBitmap(renderPath, defContext);

            // make sure this doesn't exist yet
			if (File.Exists(renderPath) == false && temp == null)	
			{
				// At y 100 and quality 100 the source file is copied unchanged, so the view keeps
				// the source's own size instead of ViewWidth by ViewHeight; temp stays null, so
				// the copy is loaded from disk at the end.
				if (y == 100 && RenderQuality == 100)
				{
					// no need to render because the image is the same size as the original that we copied over
					// copy it to the destination path instead
					File.Copy(defFile.FullName, renderPath, true);
				}
				else
				{
                    // The source is loaded once and cached under its own full path, the same key
                    // SaveThumbnail reads.
                    if (original == null)
                    {
                        original = PostBackHelpers.LoadBitmap(defFile.FullName); // the source image
						CacheBitmap((Bitmap)original, defFile.FullName, defContext, defAssociationTime); // save original image for reuse
                    }

                    try
                    {
                        // The view is always ViewWidth by ViewHeight, whatever y is, and the
                        // source is stretched to fill it.
                        temp = new Bitmap(ViewWidth, ViewHeight);
                    }
                    catch
                    {}

					Graphics renderGraphics = Graphics.FromImage(temp);
					EncoderParameters encoderParameters = new EncoderParameters(1);
					// Quality goes to the encoder as a long, already clamped to 0 to 100 by
					// RenderQuality.
					encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)RenderQuality);
					renderGraphics.InterpolationMode = this.InterpolationMode;
					
					// The source is the cached bitmap, which one thread at a time draws from.
					lock (original)
						renderGraphics.DrawImage(original, 0, 0, ViewWidth, ViewHeight);

					// if navigation is enabled, process
					if (enableNavigation)
					{
						// navId and navAlign serve as the horizontal and vertical spacing between
						// overlay icons.
						DrawWatermarkTiles(temp, navId, navAlign, navImage);
					}

                    // The caption is drawn after the overlay, so the text sits on top of the
                    // icons.
                    if (text != null && text != "")
                    {
                        // pass already-calculated height, width, and path values 
                        DrawCaption(temp, ViewWidth, ViewHeight, text, fontInfo, textColor, textPosition);
                    }

                    // save to disk cache	
                    if (!File.Exists(renderPath))	
                    {
                        // FileShare.Read lets other readers open the file while it is being
                        // written; the stream is closed before the bitmap goes into the cache.
                        using (FileStream fileStream = new FileStream(renderPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                            temp.Save(fileStream, defEncoder, encoderParameters);
                        // The view is cached under its render path only when this call wrote the
                        // file.
                        CacheBitmap((Bitmap)temp, renderPath, defContext, defAssociationTime); // save rendered image for reuse
                    }
				}
			}
			
			// temp is null only after the source was copied, and then the copied file is loaded
			// instead.
			if (temp != null)
				return temp;
			else 
				return PostBackHelpers.LoadBitmap(renderPath);
		}
        /// <summary>
        /// Convert a named font size to a GDI point size.
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        private float FontSizeToPoints(FontSize size)
        {
            // Sizes not listed, such as NotSet, Smaller or Larger, keep the 12 point default.
            float points = 12;
            switch (size)
            {
                case FontSize.XXSmall: points = 6; break;
                case FontSize.XSmall: points = 8; break;
                case FontSize.Small: points = 10; break;
                case FontSize.Medium: points = 12; break;
                case FontSize.Large: points = 14; break;
                case FontSize.XLarge: points = 17; break;
                case FontSize.XXLarge: points = 20; break;
            }

            return points;
        }

        /// <summary>
        /// Add annotation to an image at the given location.
        /// </summary>
        internal void DrawCaption(Image img, int width, int height, string text, FontInfo fontInfo, Color textColor, DockPosition position)
        {
            // Draws straight onto img, so the caller's bitmap is changed in place.
            Graphics g = Graphics.FromImage(img);

            // default
            if (textColor == Color.Empty)
                textColor = Color.White;

            SolidBrush brush = new SolidBrush(textColor);

            // check for an explicit unit size
            float fontSizePoints = 12;
            // An explicit unit is used as points whatever its unit type, so a size of 16px becomes
            // 16 points.
            if (fontInfo.Size.Type == FontSize.AsUnit)
                fontSizePoints = (float)fontInfo.Size.Unit.Value;
            else
                fontSizePoints = FontSizeToPoints(fontInfo.Size.Type);

            FontStyle fontStyle = FontStyle.Regular;
            if (fontInfo.Bold)
                fontStyle |= FontStyle.Bold;
            if (fontInfo.Italic)
                fontStyle |= FontStyle.Italic;
            if (fontInfo.Strikeout)
                fontStyle |= FontStyle.Strikeout;
            if (fontInfo.Underline)
                fontStyle |= FontStyle.Underline;

            Font font = new Font(fontInfo.Name, fontSizePoints, fontStyle);
            // width is passed as the maximum layout width, so long text is measured as wrapped
            // lines; that measured size drives the placement below.
            SizeF size = g.MeasureString(text, font, width);
            float x = 0;
            float y = 0;
            // Margin in pixels kept from the image edge for edge-docked positions.
            float buffer = 10;

            // Example with width 400, height 300 and text measured 120 by 20: BottomRight gives x
            // 400-120-10 = 270 and y 300-20-10 = 270, and Middle gives x 200-60 = 140 and y 150-10
            // = 140. Positions not listed leave the text at 0,0 with no margin.
            switch (position)
            {
                case DockPosition.BottomCenter:
                    y = height - size.Height - buffer;
                    // width / 2 is integer division done before the float subtraction, so an odd
                    // width drops half a pixel.
                    x = width / 2 - size.Width / 2;
                    break;
                case DockPosition.BottomLeft:
                    y = height - size.Height - buffer;
                    x = buffer;
                    break;
                case DockPosition.BottomRight:
                    y = height - size.Height - buffer;
                    x = width - size.Width - buffer;
                    break;
                case DockPosition.Middle:
                    y = height / 2 - size.Height / 2;
                    x = width / 2 - size.Width / 2;
                    break;
                case DockPosition.MiddleLeft:
                    y = height / 2 - size.Height / 2;
                    x = buffer;
                    break;
                case DockPosition.MiddleRight:
                    y = height / 2 - size.Height / 2;
                    x = width - size.Width - buffer;
                    break;
                case DockPosition.TopCenter:
                    y = buffer;
                    x = width / 2 - size.Width / 2;
                    break;
                case DockPosition.TopLeft:
                    y = buffer;
                    x = buffer;
                    break;
                case DockPosition.TopRight:
                    y = buffer;
                    x = width - size.Width - buffer;
                    break;
            }

            g.DrawString(text, font, brush, x, y);
        }
        /// <summary>
        /// Draw a semi-transparent embedded icon repeatedly across an image, spaced by the given distances.
        /// </summary>
        internal void DrawWatermarkTiles(Image img, int spacingX, int spacingY, string resourceName)
        {
            Graphics g = Graphics.FromImage(img);

            //  transparency filter
            ImageAttributes imgAttr = new ImageAttributes();

            ColorMap colorMap = new ColorMap();
            // Opaque pure green in the icon is remapped to fully transparent, so it works as a
            // colour key.
            colorMap.OldColor = Color.FromArgb(255, 0, 255, 0);
            colorMap.NewColor = Color.FromArgb(0, 0, 0, 0);
            ColorMap[] map = { colorMap };

            imgAttr.SetRemapTable(map, ColorAdjustType.Bitmap);

            // Identity matrix except for the alpha row, which scales every pixel's alpha by 0.5 to
            // draw the icon half transparent.
            float[][] colorMatrixElements = {
			 new float[]{1, 0, 0, 0, 0},
			 new float[]{0, 1, 0, 0, 0},
			 new float[]{0, 0, 1, 0, 0},
			 new float[]{0,	0, 0, 0.5f,	0},
			 new float[]{0,	0, 0, 0, 1}};

            ColorMatrix colorMatrix = new ColorMatrix(colorMatrixElements);
            imgAttr.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

            // load navigation image
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The resource name is a fixed namespace prefix followed by resourceName;
            // GetManifestResourceStream returns null when no such resource is embedded.
            Stream stream = assembly.GetManifestResourceStream("Briderix.PowerWEB.Zoom." + resourceName);
            Bitmap icon = new Bitmap(stream);

            // Each step is the spacing plus four icon widths, e.g. a 16 pixel icon with spacingX
            // 20 is drawn at x 0, 84, 168 and so on; the loops stop at ViewWidth and ViewHeight,
            // not at img's own size.
            for (int x = 0; x < ViewWidth; x += spacingX + icon.Width * 4)
            {
                for (int y = 0; y < ViewHeight; y += spacingY + icon.Height * 4)
                {
                    // Each icon is drawn at its natural size through imgAttr, so the colour key
                    // and the alpha scaling both apply.
                    g.DrawImage(icon, new Rectangle(x, y, icon.Width, icon.Height), 0, 0, icon.Width, icon.Height, GraphicsUnit.Pixel, imgAttr);
                }
            }
            g.Dispose();
            icon.Dispose();
            stream.Close();
        }
		
		/// <summary>
		/// Generates the tiles of a zoomed image around the given point.
		/// </summary>
		/// <param name="centerX">The horizontal center of the visible area.</param>
		/// <param name="centerY">The vertical center of the visible area.</param>
		/// <param name="zoom">The size of the image to generate to service the request.</param>
		internal void RenderAroundCenter(int centerX, int centerY, int zoom)
		{
			// The tile range is the visible frame around the centre plus BufferRing tiles on every
			// side, clamped to the view and then turned into tile indices.
			int left;
			int right;
			int top;
			int bottom;
			
			// get temp image
			Image toneImage = RenderView(zoom, zoom);

			// RenderView renders the view or returns the existing one for this zoom value; nothing
			// is tiled when it gives null.
			if (toneImage == null)
				return;

			// calc image edges based on center and tile size
			int diffx = BufferRing*TileSize;
			// With TileSize 100 and BufferRing 1, the frame grows by 100 pixels in each direction.
			int diffy = BufferRing*TileSize;
		
			// Example: ViewWidth 400, ViewHeight 300, TileSize 100 and BufferRing 1 give halfx 300
			// and halfy 250; with centre 500,100 and a 1000 by 800 view, left is 200, right 800,
			// top -150 clamped to 0, and bottom 350.
			int halfx = (int)Math.Round((double)this.ViewWidth/2) + diffx;
			int halfy = (int)Math.Round((double)ViewHeight/2) + diffy;

			left = centerX-halfx;		
			if (left < 0)
				left = 0;
			
			right = centerX+halfx;		
			if (right > toneImage.Width)
				right = toneImage.Width;

			top = centerY-halfy;		
			if (top < 0)
				top = 0;
			
			bottom = centerY+halfy;						
			if (bottom > toneImage.Height)
				bottom = toneImage.Height;
		
			// Integer division floors pixel edges to tile indices, so the example becomes columns
			// 2 to 8 and rows 0 to 3, both ends included. RenderTileRange calls RenderView again
			// and gets the cached or saved view.
			RenderTileRange(zoom, left/TileSize, top/TileSize, right/TileSize, bottom/TileSize, TileSize);
		}

        internal void RenderTileRange(int zoom, int startColumn, int startRow, int endColumn, int endRow, int tilesize)
        {
            // The view is fetched again here, from the cache or from disk when it already exists.
            Image toneImage = RenderView(zoom, zoom);

            if (toneImage == null)
                return;

            // strict boundaries

            if (startColumn < 0)
                startColumn = 0;
            if (startRow < 0)
                startRow = 0;

            // An end past the last tile, or before the start, becomes the last tile that holds any
            // of the view; e.g. width 1050 with tile size 100 gives 10, and column 10 covers
            // pixels 1000 to 1099, where the area outside the view keeps the tile's fill, while
            // width 1000 gives 9.
            if ((endColumn > ((toneImage.Width - 1) / tilesize)) || endColumn < startColumn)
                endColumn = (toneImage.Width - 1) / tilesize;
            if ((endRow > ((toneImage.Height - 1) / tilesize)) || endRow < startRow)
                endRow = (toneImage.Height - 1) / tilesize;

            // Rows form the outer loop and columns the inner one, both inclusive; GetOrCreateTile
            // skips any tile already on disk.
            for (int y = startRow; y <= endRow; y++)
                for (int x = startColumn; x <= endColumn; x++)
                    GenerateTile(toneImage, zoom, x, y);
        }

        /// <summary>
        /// Returns a tile cut from the source image, creating and saving it first if needed.
        /// </summary>
        internal static Image GetOrCreateTile(Bitmap source, string sourcePath, string destDir, int zoom, int column, int row, InterpolationMode interpolation, int quality, int tileSize, Color backColor)
        {
            // The name holds only zoom, column, row, tile size, quality and interpolation code,
            // plus the extension of sourcePath; e.g. 50, 2, 3, 100, 75, HighQualityBicubic and
            // ".png" give "050002003100075ch.png".
            string tilePath = Path.Combine(destDir, BuildTileCode(sourcePath, zoom, column, row, tileSize, interpolation, quality));
            Bitmap tile = null;

            if (!File.Exists(tilePath))
            {
                // The source is loaded from sourcePath only when the tile must be made and the
                // caller passed no bitmap.
                if (source == null)
                    source = PostBackHelpers.LoadBitmap(sourcePath);

                int tileWidth = tileSize;
                int tileHeight = tileSize;
                tile = new Bitmap(tileWidth, tileHeight);
                Graphics g = Graphics.FromImage(tile);
                Rectangle destRect = new Rectangle(0, 0, tile.Width, tile.Height);
                // The fill comes first, so any part of the tile past the source's right or bottom
                // edge keeps backColor; Color.Empty fills with zero alpha.
                g.FillRectangle(new SolidBrush(backColor), destRect);
                // Takes the source rectangle at column × tileSize and row × tileSize, the same
                // size as the tile, and copies it pixel for pixel without scaling.
                Rectangle sourceRect = new Rectangle(column * tileSize, row * tileSize, tile.Width, tile.Height);
                // The source may be the cached bitmap, which one thread at a time draws from.
                lock (source)
                    g.DrawImage(source, destRect, sourceRect, GraphicsUnit.Pixel);

                // The format follows sourcePath's extension, and unknown extensions give JPEG.
                ImageFormat format = GetImageFormat(new FileInfo(sourcePath).Extension);
                tile.Save(tilePath, format);
                g.Dispose();
                tile.Dispose();
            }

            // The tile is always loaded back from disk, including one that was just made.
            return PostBackHelpers.LoadBitmap(tilePath);
        }

        internal static Image GetOrCreateTileDefault(Bitmap source, string sourcePath, string destDir, int zoom, int column, int row, InterpolationMode interpolation, int quality, int tileSize)
        {
            // The background fill is Color.Empty, so any area outside the source stays
            // transparent.
            return GetOrCreateTile(source, sourcePath, destDir, zoom, column, row, interpolation, quality, tileSize, Color.Empty);
        }

        private Image GenerateTile(Image image, int zoom, int column, int row)
        {
            // The view's path from BuildTileName(zoom) serves as sourcePath, so tiles take the
            // view's extension and, when no bitmap is passed, the view file is what gets loaded.
            return GetOrCreateTileDefault((Bitmap)image, BuildTileName(zoom), defDir.FullName, zoom, column, row, this.InterpolationMode, RenderQuality, TileSize);
        }

		internal void ClearDestination()
		{
            // Deletes every file directly in the output directory, including the thumbnail and the
            // stub; subdirectories and web cache entries remain.
            foreach (FileInfo fi in defDir.GetFiles())
                fi.Delete();
		}

		public static ImageCodecInfo FindEncoder(string mimeType)
		{
			// The extension becomes a MIME type first, e.g. ".png" gives "image/png".
			string myMimeType = ToMimeType(mimeType);

			ImageCodecInfo[] myEncoders;
			myEncoders = ImageCodecInfo.GetImageEncoders();

			// Returns the first installed GDI+ encoder whose MIME type matches exactly, or null
			// when none does.
			for(int y = 0; y < myEncoders.Length; y++)
				if(myEncoders[y].MimeType == myMimeType)
					return myEncoders[y];

			return null;
		}
		public static string ToMimeType(string imageType)
		{
			// clean up extensions
			if(imageType.StartsWith("."))
				imageType = imageType.Substring(1, imageType.Length - 1).ToLower();

			// there are some extensions that don't match their appropriate mime subtype
			if(imageType == "jpg" || imageType == "jpe" || imageType == "jfif")
				imageType = "jpeg";
			// E.g. ".TIF" is first lowercased to "tif", then becomes "tiff".
			if(imageType == "tif")
				imageType = "tiff";
			if(imageType == "dib" || imageType == "rle")
				imageType = "bmp";

			// Any other value passes through unchanged, e.g. ".webp" gives "image/webp".
			return "image/" + imageType;
		}

        public string BuildTileName(int x)
        {
            // Replace removes every occurrence of the extension text in the name, not only the one
            // at the end.
            string outString = defFile.Name.Replace(defFile.Extension, "");
            // Uses defExt, which can be the output format's extension rather than the source's.
            return BuildTilePath(outString, defExt, defDir.FullName, x, RenderQuality);
        }
        public static string BuildTileFileName(string sourcePath, string destDir, int x, int imageQuality)
        {
            // Static counterpart of BuildTileName that keeps the source file's own extension.
            FileInfo defFile = new FileInfo(sourcePath);
            string outString = defFile.Name.Replace(defFile.Extension, "");

            return BuildTilePath(outString, defFile.Extension, destDir, x, imageQuality);

        }
        public static string BuildTilePath(string sourceFile, string sourceExtension, string destDir, int x, int imageQuality)
        {
            // used to reference drives, networks (\\) and rooted paths (/) in name
            if (sourceFile.IndexOf(":") > -1 || sourceFile.StartsWith(@"\\") || sourceFile.StartsWith("/"))
            {
                // A name containing a drive colon or starting with a UNC prefix or '/' is cut down
                // to its last segment.
                sourceFile = new FileInfo(sourceFile).Name;
            }
            if (!destDir.EndsWith(@"\"))
            {
                // Adds the separator that the concatenation below relies on.
                destDir += "\\";
            }

            // E.g. x 5, quality 80, "map", ".jpg" and directory "C:\out" give
            // "C:\out\005080_map.jpg"; values above 999 keep all their digits, so name lengths can
            // vary.
            return destDir + x.ToString().PadLeft(3, '0') + imageQuality.ToString().PadLeft(3, '0') + "_" + sourceFile + sourceExtension;
        }
        private static string BuildTileCode(string path, int zoom, int column, int row, int tileSize, InterpolationMode interpol, int imageQuality)
        {
            // grab data
            string newString = zoom.ToString().PadLeft(3, '0');
            newString += column.ToString().PadLeft(3, '0');
            newString += row.ToString().PadLeft(3, '0');
            newString += tileSize.ToString().PadLeft(3, '0');
            newString += imageQuality.ToString().PadLeft(3, '0');

            string quality = FormatInterpolationMode(interpol);

            // Only the extension of path is used, lowercased, e.g. ".PNG" becomes ".png".
            FileInfo source = new FileInfo(path);

            // return image path
            newString += quality + source.Extension.ToLower();

            return newString;
        }
        public static InterpolationMode ParseInterpolationMode(string abb)
        {
            InterpolationMode mode = InterpolationMode.Default;
            // Inverse of FormatInterpolationMode; unknown codes, including "df", give Default.
            if (abb == "nn")
                mode = InterpolationMode.NearestNeighbor;
            else if (abb == "lo")
                mode = InterpolationMode.Low;
            else if (abb == "hi")
                mode = InterpolationMode.High;
            else if (abb == "bl")
                mode = InterpolationMode.Bilinear;
            else if (abb == "bc")
                mode = InterpolationMode.Bicubic;
            else if (abb == "lh")
                mode = InterpolationMode.HighQualityBilinear;
            else if (abb == "ch")
                mode = InterpolationMode.HighQualityBicubic;
            return mode;
        }

        public static string FormatInterpolationMode(InterpolationMode mode)
        {
            // Modes not listed, such as HighQuality, Invalid and Default, give "df" and parse back
            // as Default.
            string abb = "df";
            if (mode == InterpolationMode.NearestNeighbor)
                abb = "nn";
            else if (mode == InterpolationMode.Low)
                abb = "lo";
            else if (mode == InterpolationMode.High)
                abb = "hi";
            else if (mode == InterpolationMode.Bilinear)
                abb = "bl";
            else if (mode == InterpolationMode.Bicubic)
                abb = "bc";
            else if (mode == InterpolationMode.HighQualityBilinear)
                abb = "lh";
            else if (mode == InterpolationMode.HighQualityBicubic)
                abb = "ch";
            return abb;
        }

        public static ImageFormat GetImageFormat(string ext) // output format detector
        {
            ext = ext.ToLower();
            // Lowercasing lets ".PNG" match; extensions not listed, e.g. ".tif", fall back to
            // JPEG.
            ImageFormat ret = ImageFormat.Jpeg;
            switch (ext)
            {
                case ".jpg":
                case ".jpeg":
                    ret = ImageFormat.Jpeg; break;
                case ".png":
                    ret = ImageFormat.Png; break;
                case ".gif":
                    ret = ImageFormat.Gif; break;
                case ".bmp":
                    ret = ImageFormat.Bmp; break;
            }
            return ret;
        }

        public static string GetFormatExtension(ImageFormat format) // output format detector
        {
            // Formats that are not matched give an empty string.
            string outString = "";
            if (format == ImageFormat.Jpeg)
                outString = ".jpg";
            else if (format == ImageFormat.Png)
                outString = ".png";
            else if (format == ImageFormat.Gif)
                outString = ".gif";
            else if (format == ImageFormat.Bmp)
                outString = ".bmp";
            return outString;
        }

        #region Properties
        /// <summary>
        /// Source image for parent tile group.
        /// </summary>
        internal string SourcePath
        {
            get { return defFile.FullName; }
            set
            {
                // The check comes before the assignment, so a failed set keeps the previous
                // source.
                if (File.Exists(value) == false)
                    throw new ArgumentException("Invalid image source file", "sourcePath");

                defFile = new FileInfo(value);
            }
        }
        /// <summary>
        /// Destination directory for parent tile group.
        /// </summary>
        internal string DestinationPath
        {
            get { return defDir.FullName; }
            set
            {
                try
                {
                    string desString = value;
                    // A trailing separator is added before the existence check and the creation.
                    if (desString.EndsWith("\\") == false)
                        desString += @"\";

                    if (Directory.Exists(desString) == false)
                        // create if not created already
                        defDir = Directory.CreateDirectory(desString);
                    else
                        defDir = new DirectoryInfo(desString);
                }
                catch
                {
                    // Any failure to create or open the directory is rethrown as
                    // ArgumentException, and the original exception is dropped.
                    throw new ArgumentException("Invalid image source file", "sourcePath");
                }
            }
        }
        internal InterpolationMode InterpolationMode
        {
            get { return defInpol; }
            set { defInpol = value; }
        }
        /// <summary>
        /// Rendering quality (0 to 100) for parent tile group.
        /// </summary>
        internal int RenderQuality
        {
            get { return defQuality; }
            set
            {
                // Clamped to 0 to 100, e.g. 150 becomes 100 and -5 becomes 0.
                if (value < 0)
                    defQuality = 0;
                else if (value > 100)
                    defQuality = 100;
                else
                    defQuality = value;
            }
        }
        /// <summary>
        /// Width of viewable area for zoom control.
        /// </summary>
        internal int ViewWidth
        {
            get { return defView_width; }
            set
            {
                // Negative values become 0; there is no upper bound.
                if (value < 0)
                    defView_width = 0;
                else
                    defView_width = value;
            }
        }
        /// <summary>
        /// Height of viewable area for zoom control.
        /// </summary>
        internal int ViewHeight
        {
            get { return defView_maxheight; }
            set
            {
                // Negative values become 0; there is no upper bound.
                if (value < 0)
                    defView_maxheight = 0;
                else
                    defView_maxheight = value;
            }
        }
        /// <summary>
        /// Dimensions of each tile that combines to form a composite zoom image in a downsample.
        /// </summary>
        internal int TileSize
        {
            get { return defTile_size; }
            set
            {
                // Negative values become 0.
                if (value < 0)
                    defTile_size = 0;
                else
                    defTile_size = value;
            }
        }
        /// <summary>
        /// Number of tiles to render beyond the scrolling frame.
        /// </summary>
        internal int BufferRing
        {
            get { return defBufferRing; }
            set
            {
                // Negative values become 0, and 0 renders only the visible frame with no extra
                // tiles around it.
                if (value < 0)
                    defBufferRing = 0;
                else
                    defBufferRing = value;
            }
        }
        /// <summary>
        /// Extension of original file.
        /// </summary>
        internal string Extension
        {
            // Either the source's extension or, after the constructor that takes an ImageFormat,
            // the output format's extension.
            get { return defExt; }
        }

        #endregion
    }
}
