/*
 * Tests the Zoom control's server side through plain HTTP requests to the running example site and
 * through the control's types loaded into the test process. ExampleSite starts and stops the site
 * with site.sh. Get and Text send requests that look like Chrome. PostBack scrapes __VIEWSTATE and
 * pwPageKey from earlier HTML and posts them back, so tests can chain postbacks. SitePage writes a
 * page (and a user control, when given) into the site folder under a unique name and deletes it on
 * dispose. ZoomPage and TilePixel build on SitePage and on the tile URLs of GetResource.aspx.
 * WebFolder acts as a designer's site so the web.config registrar can run outside a design host.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.UI.Design;
using System.Xml;
using Xunit;
using static Security.Tests.TestEnvironment;

namespace Security.Tests
{
    /// <summary>The example site (site/site.sh) on a port of the tests'.</summary>
    public sealed class ExampleSite : IDisposable
    {
        /// <summary>
        /// The port matches the "start 8094" and "stop 8094" arguments given to site.sh.
        /// </summary>
        public const string Url = "http://127.0.0.1:8094/";
        /// <summary>A browser the controls detect as one with script (Chrome is taken for Safari).</summary>
        public const string Chrome = "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120 Safari/537.36";

        /// <summary>
        /// The fixture blocks until site.sh returns, so tests run only after the start script has
        /// finished.
        /// </summary>
        public ExampleSite() => Script("start 8094");

        static void Script(string arguments)
        {
            // Runs the site script with the given arguments and waits for it to exit; its exit
            // code is not checked.
            using (Process p = Process.Start(Path.Combine(Root, "site", "site.sh"), arguments))
                p.WaitForExit();
        }

        /// <summary>A request as Chrome makes it; a body is posted with the given content type.</summary>
        public static HttpWebResponse Get(string path, string contentType = null, byte[] body = null, CookieContainer session = null)
        {
            // Each call builds a new request; GetResponse throws a WebException on an error
            // status, so a failing page fails the test.
            var request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.UserAgent = Chrome;
            // With no proxy, requests go straight to 127.0.0.1.
            request.Proxy = null;
            // Allows 60 seconds, covering tiles and views that the server cuts on request.
            request.Timeout = 60000;
            // A null session keeps no cookies, so each request without one starts a new session.
            request.CookieContainer = session;
            // With no body the request stays a GET and contentType is ignored.
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// Reads the whole response as text and disposes the response.
        /// </summary>
        public static string Text(string path, string contentType = null, byte[] body = null, CookieContainer session = null)
        {
            using (var response = Get(path, contentType, body, session))
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        /// <summary>A post of the page's form: its view state and page key, then the given fields.</summary>
        public static string PostBack(string url, string page, string fields) =>
            Text(url, "application/x-www-form-urlencoded", Encoding.ASCII.GetBytes("__VIEWSTATE=" +
                Uri.EscapeDataString(Regex.Match(page, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"").Groups[1].Value) +
                "&pwPageKey=" + Regex.Match(page, "name=\"pwPageKey\" id=\"pwPageKey\" value=\"(\\w+)\"").Groups[1].Value + "&" + fields));

        /// <summary>
        /// Stops the site on the same port once the class's tests are done.
        /// </summary>
        public void Dispose() => Script("stop 8094");
    }

    /// <summary>
    /// A page of the test's (and a user control beside it, when given) in the example site, under
    /// a new name; disposing removes them.
    /// </summary>
    sealed class SitePage : IDisposable
    {
        /// <summary>
        /// The 32 hex digits of a new GUID keep pages of different tests from clashing in the
        /// shared site folder.
        /// </summary>
        public readonly string Name = "TestPage" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// The path has no extension; the page and the control share it with .aspx and .ascx added.
        /// </summary>
        readonly string path;

        /// <summary>The page's form holds body; "{control}" in it names the user control's file.</summary>
        public SitePage(string body, string control = null)
        {
            path = Path.Combine(Root, "site", Name);
            // Without a control only the .aspx is written.
            if (control != null)
                File.WriteAllText(path + ".ascx", "<%@ Control Language=\"C#\" %>\n" + control);
            // "{control}" becomes the control's file name, e.g. TestPage<32 hex digits>.ascx, so a
            // Register directive's Src can point at it.
            File.WriteAllText(path + ".aspx", "<%@ Page Language=\"C#\" %>\n" + body.Replace("{control}", Name + ".ascx"));
        }

        /// <summary>
        /// The URL is relative to the site root, to be added to ExampleSite.Url.
        /// </summary>
        public string Url => Name + ".aspx";

        public void Dispose()
        {
            // File.Delete does not throw for a missing file, so this also works when no control
            // was written.
            File.Delete(path + ".ascx");
            File.Delete(path + ".aspx");
        }
    }

    /// <summary>A design host's web application service, naming a web folder's web.config.</summary>
    class WebFolder : ISite, IWebApplication
    {
        /// <summary>
        /// The web.config path inside the given folder that OpenWebConfiguration maps.
        /// </summary>
        readonly string config;

        public WebFolder(string folder)
        {
            // The type is defined only when no loaded assembly's name starts with "EnvDTE", so
            // later WebFolders reuse the first one's.
            config = Path.Combine(folder, "web.config");
            // The design host (Visual Studio) has its automation assembly EnvDTE loaded; NuGet's is named envdte.
            if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.FullName.StartsWith("EnvDTE")))
                AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("EnvDTE"), System.Reflection.Emit.AssemblyBuilderAccess.Run)
                    .DefineDynamicModule("EnvDTE").DefineType("EnvDTE.DTE", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract).CreateType();
        }
        /// <summary>
        /// Only IWebApplication is served, by this object; every other service request gets null.
        /// </summary>
        public object GetService(Type serviceType) => serviceType == typeof(IWebApplication) ? this : null;
        /// <summary>
        /// Opens the folder's web.config as a mapped exe configuration, since no web host is
        /// running to open it.
        /// </summary>
        public Configuration OpenWebConfiguration(bool isReadOnly) =>
            ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = config }, ConfigurationUserLevel.None);
        /// <summary>
        /// No project items, component or container; the site only has to report design mode and
        /// provide the web application service.
        /// </summary>
        public IProjectItem RootProjectItem => null;
        public IProjectItem GetProjectItemFromUrl(string appRelativeUrl) => null;
        public IComponent Component => null;
        public IContainer Container => null;
        public bool DesignMode => true;
        public string Name { get; set; }
    }

    public class ZoomTests : IClassFixture<ExampleSite>
    {
        [Fact]
        public void TheModuleServesTheLibrarysEmbeddedFiles()
        {
            // Res names a file embedded in the library, and the response must match the file of
            // that name under res/images byte for byte.
            using (var response = ExampleSite.Get("Briderix.PowerWEB.Zoom.Trial.GetResource.aspx?Res=standard_4way.gif&widget=true"))
            using (var body = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(body);
                Assert.Equal("image/gif", response.ContentType);
                Assert.Equal(File.ReadAllBytes(Path.Combine(Root, "Briderix.PowerWEB.Zoom", "res", "images", "standard_4way.gif")), body.ToArray());
            }
        }

        [Fact]
        public void TheZoomPageShowsTheImageAndTheModuleCutsItsTiles()
        {
            // Removing the sample's tile folder makes the page request below cut the view and
            // tiles anew.
            string tiles = Path.Combine(Root, "site", "PWZoomTiles", "sample_png");
            if (Directory.Exists(tiles))
                Directory.Delete(tiles, true);

            string page = ExampleSite.Text("Zoom.aspx");

            // The page script constructs the client viewer for Zoom1.
            Assert.Contains("new pwZoom('Zoom1','Zoom1',", page);
            // The thumbnail is served from the sample's tile folder.
            Assert.Contains("createThumbnail('Zoom1_obj_thumbnail','PWZoomTiles/sample_png/thumb.jpg", page);
            // The view's name is the three-digit level, then 060, then _sample; at level 0 it is
            // the viewer's full 480 by 360 size.
            using (var response = ExampleSite.Get("PWZoomTiles/sample_png/000060_sample.jpg"))
            using (var view = System.Drawing.Image.FromStream(response.GetResponseStream()))
            {
                Assert.Equal(new System.Drawing.Size(480, 360), view.Size);
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, view.RawFormat);
            }

            // Zoom level 0, column 1, row 0 of 150-pixel tiles at quality 60, made on request.
            using (var tile = ExampleSite.Get("Briderix.PowerWEB.Zoom.Trial.GetResource.aspx?Res=PWZoomTiles/sample_png/000001000150060df.jpg&tilesrc=sample.png&bc=CCCCCC&ct=5"))
            using (var image = new System.Drawing.Bitmap(tile.GetResponseStream()))
            {
                Assert.Equal("image/jpeg", tile.ContentType);
                Assert.Equal(new System.Drawing.Size(150, 150), image.Size);
                // Its first pixel is the source's (500, 0) at 30 percent: red 500 / 1600 of the way, no green, the blue square.
                System.Drawing.Color pixel = image.GetPixel(2, 2);
                // 500 of 1600 pixels is 0.3125 of the way, about 80 of 255 red, inside 65 to 95
                // with room for JPEG loss.
                Assert.InRange(pixel.R, 65, 95);
                Assert.InRange(pixel.G, 0, 20);
                Assert.InRange(pixel.B, 180, 220);
            }
            // The tile cut on request was also saved, so a plain request for its path serves a
            // file of the same length.
            using (var saved = ExampleSite.Get("PWZoomTiles/sample_png/000001000150060df.jpg"))
                Assert.Equal(new FileInfo(Path.Combine(tiles, "000001000150060df.jpg")).Length, saved.ContentLength);
        }

        [Fact]
        public void APostbackThatCarriesOnlyItsPageKeyGetsItsViewStateBack()
        {
            // The first GET gives the Shown label's text and the page key under which the server
            // keeps the view state.
            string first = ExampleSite.Text("Zoom.aspx");
            string shown = Regex.Match(first, "id=\"Shown\">([^<]*)").Groups[1].Value;
            string pageKey = Regex.Match(first, "name=\"pwPageKey\" id=\"pwPageKey\" value=\"(\\w+)\"").Groups[1].Value;

            // The post carries only the page key and an empty __VIEWSTATE, so the label can keep
            // its text only if the server finds the view state by the key.
            string again = ExampleSite.Text("Zoom.aspx", "application/x-www-form-urlencoded", Encoding.ASCII.GetBytes("pwPageKey=" + pageKey + "&__VIEWSTATE="));

            // The text shows the first request filled the label; the second must repeat the same
            // text.
            Assert.StartsWith("First shown at ", shown);
            Assert.Contains("id=\"Shown\">" + shown + "<", again);
        }

        /// <summary>
        /// Registers the pw tag prefix for the Zoom control from the trial assembly; page sources
        /// written by the tests start with it.
        /// </summary>
        internal const string Register = "<%@ Register TagPrefix=\"pw\" Namespace=\"Briderix.PowerWEB.Zoom\" Assembly=\"Briderix.PowerWEB.Zoom.Trial\" %>\n";

        /// <summary>A page whose form holds Zoom1 on the sample image with the given attributes, and the page's script.</summary>
        static SitePage ZoomPage(string attributes, string script = "") => new SitePage(Register + "<script runat=\"server\">" + script + "</script>\n" +
            "<html><body><form id=\"form1\" runat=\"server\"><pw:Zoom id=\"Zoom1\" runat=\"server\" SourceImage=\"images/sample.png\" Width=\"480\" Height=\"360\" " +
            attributes + " /><asp:Button id=\"Refresh\" runat=\"server\" Text=\"Refresh\" /></form></body></html>");

        /// <summary>A tile of the sample's view at the level, cut on request, and its first pixel.</summary>
        static System.Drawing.Color TilePixel(int level, string extension = ".jpg")
        {
            // The level is padded to three digits, e.g. level 50 gives 050001000150060df.jpg:
            // column 1, row 0, 150-pixel tiles at quality 60.
            using (var tile = ExampleSite.Get("Briderix.PowerWEB.Zoom.Trial.GetResource.aspx?Res=PWZoomTiles/sample_png/" + level.ToString("000") +
                "001000150060df" + extension + "&tilesrc=sample.png&bc=CCCCCC&ct=5"))
            using (var image = new System.Drawing.Bitmap(tile.GetResponseStream()))
            {
                // ".png" gives image/png and ".jpg" gives image/jpeg.
                Assert.Equal("image/" + extension.Substring(1).Replace("jpg", "jpeg"), tile.ContentType);
                Assert.Equal(new System.Drawing.Size(150, 150), image.Size);
                // Returns the pixel at (2, 2) of the tile.
                return image.GetPixel(2, 2);
            }
        }

        [Fact]
        public void ZoomsInUserControlsKeepTheirPanAndTheirOwnClientObjectsOverAPostback()
        {
            // Two instances of the same user control each hold a Zoom with id Z, so their client
            // ids get the instance prefix, UC1_Z and UC2_Z.
            using (var page = new SitePage("<%@ Register TagPrefix=\"uc\" TagName=\"Box\" Src=\"{control}\" %>\n<html><body><form id=\"form1\" runat=\"server\">" +
                "<uc:Box id=\"UC1\" runat=\"server\" /><uc:Box id=\"UC2\" runat=\"server\" /></form></body></html>",
                Register + "<pw:Zoom id=\"Z\" runat=\"server\" SourceImage=\"images/sample.png\" Width=\"480\" Height=\"360\" ZoomLevel=\"50\" />"))
            {
                string first = ExampleSite.Text(page.Url);
                // Each instance gets its own client object, and neither overwrites the other.
                Assert.Contains("pwCurZoom = UC1_Z_obj=new pwZoom('UC1_Z'", first);
                Assert.Contains("pwCurZoom = UC2_Z_obj=new pwZoom('UC2_Z'", first);

                // The position that the viewer's drag left in its pan fields.
                string again = ExampleSite.PostBack(page.Url, first, "UC1_Z_pwZoomX=-120&UC1_Z_pwZoomY=-40&UC1_Z_pwZoomZ=50");

                // The reply moves UC1's viewer by the posted -120, -40.
                Assert.Contains("UC1_Z_obj.repositionBy(-120,-40);", again);
                // Posted again as the page wrote its pan fields, the position stays.
                string fields = string.Join("&", Regex.Matches(again, "name=\"(UC1_Z_pwZoom[XYZ])\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
                    .Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value));
                // Posting back the X, Y and Z field values scraped from the reply gives the same
                // move, so the position survives a second round trip.
                Assert.Contains("UC1_Z_obj.repositionBy(-120,-40);", ExampleSite.PostBack(page.Url, again, fields));
            }
        }

        [Fact]
        public void ALevelZoomedToAgainAndAfterClearTilesIsDrawnAgain()
        {
            // A click zooms out and back in to the level that is on screen, clearing the tiles first when it is at (1, 1).
            using (var page = ZoomPage("ZoomLevel=\"50\" OnLocationClick=\"Zoom1_LocationClick\"",
                "void Zoom1_LocationClick(object sender, LocationEventArgs e) { if (e.X.Value == 1) Zoom1.ClearTiles(); Zoom1.ZoomOut(); Zoom1.ZoomIn(); }"))
            {
                // The view file at level 50 is 050060_sample.jpg in the sample's tile folder.
                string first = ExampleSite.Text(page.Url), view = Path.Combine(Root, "site", "PWZoomTiles", "sample_png", "050060_sample.jpg");
                // "2@2" zooms out and back in; "1@1" clears the tiles first, so the second pass
                // checks the level is drawn again after a clear.
                foreach (string at in new[] { "2@2", "1@1" })
                {
                    // These fields make the postback an XmlHttp callback that raises LocationClick
                    // on Zoom1 with the given point.
                    string reply = ExampleSite.PostBack(page.Url, first, "__EVENTTARGET=Zoom1&__EVENTARGUMENT=&eventToRaise=LocationClick&eventArgs=" +
                        Uri.EscapeDataString(at) + "&pwEventSrc=Zoom1&pwCallback=true&pwCallbackType=XmlHttp");

                    Assert.Contains("Zoom1_obj.reinitGrid(", reply);
                    // The view file must exist again after each click, even after ClearTiles has
                    // emptied the folder.
                    Assert.True(File.Exists(view), at);
                    // 204, 204, 204 is the bc=CCCCCC background, so the tile must show image
                    // content, not just background.
                    Assert.NotEqual(System.Drawing.Color.FromArgb(204, 204, 204), TilePixel(50));
                }
            }
        }

        [Fact]
        public void ACallbacksPanAndTheWaitMessageReachTheClientAsScript()
        {
            // A click pans towards the top (0 degrees), which the viewer's coast takes as 270; the
            // page's own script starts a callback with the control's wait message in it.
            using (var page = ZoomPage("ZoomLevel=\"40\" WaitMessage=\"It's loading\" OnLocationClick=\"Zoom1_LocationClick\"",
                "void Zoom1_LocationClick(object sender, LocationEventArgs e) { Zoom1.BeginPan(0); }\n" +
                "protected override void Render(HtmlTextWriter w) { base.Render(w); w.Write(\"<script>\" + Zoom1.GetCallbackEventReference(\"LocationClick\", \"'1@1'\") + \"</\" + \"script>\"); }"))
            {
                string first = ExampleSite.Text(page.Url);
                // The apostrophe in the wait message is escaped inside the script's single-quoted
                // string.
                Assert.Contains("'It\\'s loading'", first);

                string reply = ExampleSite.PostBack(page.Url, first, "__EVENTTARGET=Zoom1&__EVENTARGUMENT=&eventToRaise=LocationClick&eventArgs=" +
                    Uri.EscapeDataString("2@2") + "&pwEventSrc=Zoom1&pwCallback=true&pwCallbackType=XmlHttp");
                // The reply's script makes the viewer coast at 270 with a value of 10.
                Assert.Contains("Zoom1_obj.coast(270,10);", reply);
            }
        }

        [Fact]
        public void AViewStateKeptOnTheServerOutlivesALaterFlush()
        {
            // Response.Flush after the form sends part of the page before the request ends; the
            // view state kept under the page key must survive that.
            using (var page = new SitePage(Register + "<script runat=\"server\">void Page_Load(object sender, EventArgs e) { if (!IsPostBack) Shown.Text = \"First \" + Guid.NewGuid(); }</script>\n" +
                "<html><body><form id=\"form1\" runat=\"server\"><pw:Zoom id=\"Zoom1\" runat=\"server\" SourceImage=\"images/sample.png\" Width=\"480\" Height=\"360\" ZoomLevel=\"40\" />" +
                "<asp:Label id=\"Shown\" runat=\"server\" /></form><% Response.Flush(); %></body></html>"))
            {
                string first = ExampleSite.Text(page.Url);
                string shown = Regex.Match(first, "id=\"Shown\">([^<]*)").Groups[1].Value;
                string pageKey = Regex.Match(first, "name=\"pwPageKey\" id=\"pwPageKey\" value=\"(\\w+)\"").Groups[1].Value;

                // Like the earlier page-key test: only the key and an empty __VIEWSTATE are
                // posted.
                string again = ExampleSite.Text(page.Url, "application/x-www-form-urlencoded", Encoding.ASCII.GetBytes("pwPageKey=" + pageKey + "&__VIEWSTATE="));

                Assert.StartsWith("First ", shown);
                Assert.Contains("id=\"Shown\">" + shown + "<", again);
            }
        }

        [Fact]
        public void ZoomInInAPostbackDrawsTheViewAtTheNewLevelsSize()
        {
            // Deleting the tile folder means the view file read below can only come from the
            // postback.
            string tiles = Path.Combine(Root, "site", "PWZoomTiles", "sample_png");
            if (Directory.Exists(tiles))
                Directory.Delete(tiles, true);
            System.Drawing.Size drawn;
            // Refresh's click handler calls ZoomIn during the postback, which draws the new
            // level's view.
            using (var page = ZoomPage("", "void Page_Load(object sender, EventArgs e) { Refresh.Click += delegate { Zoom1.ZoomIn(); }; }"))
                ExampleSite.PostBack(page.Url, ExampleSite.Text(page.Url), "Refresh=Refresh");
            // The view drawn by the postback is read from the level 5 file, 005060_sample.jpg.
            using (var view = System.Drawing.Image.FromFile(Path.Combine(tiles, "005060_sample.jpg")))
                drawn = view.Size;

            // The size of level 5 as a page that starts there is told it:
            // pwZoom(clientID, uniqueID, gridHeight, gridWidth, x, y, bufferRing, sourceWidth, sourceHeight, levelWidth, levelHeight, ...
            using (var page = ZoomPage("ZoomLevel=\"5\""))
            {
                // The constructor's arguments are split on commas; indexes 9 and 10 are levelWidth
                // and levelHeight.
                string[] arguments = Regex.Match(ExampleSite.Text(page.Url), "new pwZoom\\(([^)]*)\\)").Groups[1].Value.Split(',').Select(a => a.Trim()).ToArray();
                // The view drawn after ZoomIn in a postback has the size a page that starts at
                // level 5 reports.
                Assert.Equal(new System.Drawing.Size(int.Parse(arguments[9]), int.Parse(arguments[10])), drawn);
            }
        }

        [Fact]
        public void APngViewsTilesAreServed()
        {
            using (var page = ZoomPage("Format=\"Png\""))
            {
                // The page request comes first, so the server sees the Png format before the tile
                // is asked for.
                ExampleSite.Text(page.Url);

                // The PNG tile shows the same blue square at (2, 2) as the JPEG tile.
                Assert.InRange(TilePixel(0, ".png").B, 180, 220);
            }
        }

        [Fact]
        public void LoadImageFillsTheTileFolderAndClearTilesEmptiesIt()
        {
            // Loads the site's licence assembly into the test process before the control is
            // created.
            Assembly.LoadFrom(LicenceTests.SiteLicences);
            string app = NewFolder("zoom-app");
            string image = Path.Combine(NewFolder("image"), "photo.png");
            File.Copy(Path.Combine(Root, "site", "images", "sample.png"), image);
            // A fake HttpContext built on SimpleWorkerRequest, with the new folder as the
            // application's physical path, gives the control a current request.
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", app, "Zoom.aspx", "", new StringWriter()));
            try
            {
                // The control is created directly, with no page or site around it.
                var zoom = new Briderix.PowerWEB.Zoom.Zoom();
                // Outside an ASP.NET host, MapPath can't find the tile folder; the control keeps it here.
                typeof(Briderix.PowerWEB.Zoom.Zoom).GetProperty("PhysicalTileDirectory", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(zoom, Path.Combine(app, "PWZoomTiles"));
                // LoadImage copies the image into a folder named after it, photo.png to
                // photo_png/photo.png, under the tile folder.
                zoom.LoadImage(image);
                string copy = Path.Combine(app, "PWZoomTiles", "photo_png", "photo.png");
                Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes(copy));

                zoom.ClearTiles();
                // ClearTiles empties the image's folder but leaves the folder itself, since
                // GetFiles can still read it.
                Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(copy)));
            }
            finally
            {
                // Clearing the fake context in finally keeps it from leaking into later tests on
                // this thread.
                System.Web.HttpContext.Current = null;
            }
        }

        [Fact]
        public void PlacingAZoomRegistersTheCallbackManagerInTheWebConfig()
        {
            string folder = NewFolder("web");
            // The web.config starts with another module registered, so registration has to add to
            // the existing entries.
            File.WriteAllText(Path.Combine(folder, "web.config"), "<?xml version=\"1.0\"?><configuration><system.web><httpModules><add name=\"Other\" type=\"Other.Module, Other\" /></httpModules></system.web></configuration>");
            var component = new Component { Site = new WebFolder(folder) };

            // The registrar is looked up in the Zoom assembly by name, and its method is called
            // through reflection.
            Type registrar = typeof(Briderix.PowerWEB.Zoom.CallbackManager).Assembly.GetType("Briderix.PowerWEB.Installer.WebConfigRegistrar");
            // Registering twice must still leave a single entry.
            for (int i = 0; i < 2; i++)
                registrar.GetMethod("RegisterCallbackManager", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { component });

            // It writes "Web.Config" beside the folder's web.config, as Windows would find one file.
            var document = new XmlDocument();
            document.Load(Path.Combine(folder, "Web.Config"));
            // Exactly one CallbackManager entry exists in httpModules, with the trial assembly's
            // type.
            Assert.Equal(new[] { "CallbackManager=Briderix.PowerWEB.Zoom.CallbackManager,Briderix.PowerWEB.Zoom.Trial" },
                document.SelectNodes("/configuration/system.web/httpModules/add[@name='CallbackManager']").Cast<XmlElement>()
                    .Select(e => e.GetAttribute("name") + "=" + e.GetAttribute("type")));
        }
    }
}
