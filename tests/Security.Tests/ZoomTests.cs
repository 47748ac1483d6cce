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
        public const string Url = "http://127.0.0.1:8094/";
        /// <summary>A browser the controls detect as one with script (Chrome is taken for Safari).</summary>
        public const string Chrome = "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120 Safari/537.36";

        public ExampleSite() => Script("start 8094");

        static void Script(string arguments)
        {
            using (Process p = Process.Start(Path.Combine(Root, "site", "site.sh"), arguments))
                p.WaitForExit();
        }

        /// <summary>A request as Chrome makes it; a body is posted with the given content type.</summary>
        public static HttpWebResponse Get(string path, string contentType = null, byte[] body = null, CookieContainer session = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.UserAgent = Chrome;
            request.Proxy = null;
            request.Timeout = 60000;
            request.CookieContainer = session;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            return (HttpWebResponse)request.GetResponse();
        }

        public static string Text(string path, string contentType = null, byte[] body = null, CookieContainer session = null)
        {
            using (var response = Get(path, contentType, body, session))
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        public void Dispose() => Script("stop 8094");
    }

    /// <summary>A design host's web application service, naming a web folder's web.config.</summary>
    class WebFolder : ISite, IWebApplication
    {
        readonly string config;

        public WebFolder(string folder)
        {
            config = Path.Combine(folder, "web.config");
            // The design host (Visual Studio) has its automation assembly EnvDTE loaded; NuGet's is named envdte.
            if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.FullName.StartsWith("EnvDTE")))
                AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("EnvDTE"), System.Reflection.Emit.AssemblyBuilderAccess.Run)
                    .DefineDynamicModule("EnvDTE").DefineType("EnvDTE.DTE", TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract).CreateType();
        }
        public object GetService(Type serviceType) => serviceType == typeof(IWebApplication) ? this : null;
        public Configuration OpenWebConfiguration(bool isReadOnly) =>
            ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = config }, ConfigurationUserLevel.None);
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
            using (var response = ExampleSite.Get("Briderix.PowerWEB.Zoom.Trial.GetResource.aspx?Res=standard_4way.gif&widget=true"))
            using (var body = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(body);
                Assert.Equal("image/gif", response.ContentType);
                Assert.Equal(File.ReadAllBytes(Path.Combine(Root, "008_Briderix", "res", "images", "standard_4way.gif")), body.ToArray());
            }
        }

        [Fact]
        public void TheZoomPageShowsTheImageAndTheModuleCutsItsTiles()
        {
            string tiles = Path.Combine(Root, "site", "PWZoomTiles", "sample_png");
            if (Directory.Exists(tiles))
                Directory.Delete(tiles, true);

            string page = ExampleSite.Text("Zoom.aspx");

            Assert.Contains("new pwZoom('Zoom1','Zoom1',", page);
            Assert.Contains("createThumbnail('Zoom1_obj_thumbnail','PWZoomTiles/sample_png/thumb.jpg", page);
            using (var response = ExampleSite.Get("PWZoomTiles/sample_png/000060_sample.jpg"))
            using (var view = System.Drawing.Image.FromStream(response.GetResponseStream()))
                Assert.Equal(new System.Drawing.Size(480, 360), view.Size);

            // Zoom level 0, column 1, row 0 of 150-pixel tiles at quality 60, made on request.
            using (var tile = ExampleSite.Get("Briderix.PowerWEB.Zoom.Trial.GetResource.aspx?Res=PWZoomTiles/sample_png/000001000150060df.jpg&tilesrc=sample.png&bc=CCCCCC&ct=5"))
            using (var image = new System.Drawing.Bitmap(tile.GetResponseStream()))
            {
                Assert.Equal("image/jpeg", tile.ContentType);
                Assert.Equal(new System.Drawing.Size(150, 150), image.Size);
                // Its first pixel is the source's (500, 0) at 30 percent: red 500 / 1600 of the way, no green, the blue square.
                System.Drawing.Color pixel = image.GetPixel(2, 2);
                Assert.InRange(pixel.R, 65, 95);
                Assert.InRange(pixel.G, 0, 20);
                Assert.InRange(pixel.B, 180, 220);
            }
            using (var saved = ExampleSite.Get("PWZoomTiles/sample_png/000001000150060df.jpg"))
                Assert.Equal(new FileInfo(Path.Combine(tiles, "000001000150060df.jpg")).Length, saved.ContentLength);
        }

        [Fact]
        public void APostbackThatCarriesOnlyItsPageKeyGetsItsViewStateBack()
        {
            string first = ExampleSite.Text("Zoom.aspx");
            string shown = Regex.Match(first, "id=\"Shown\">([^<]*)").Groups[1].Value;
            string pageKey = Regex.Match(first, "name=\"pwPageKey\" id=\"pwPageKey\" value=\"(\\w+)\"").Groups[1].Value;

            string again = ExampleSite.Text("Zoom.aspx", "application/x-www-form-urlencoded", Encoding.ASCII.GetBytes("pwPageKey=" + pageKey + "&__VIEWSTATE="));

            Assert.StartsWith("First shown at ", shown);
            Assert.Contains("id=\"Shown\">" + shown + "<", again);
        }

        [Fact]
        public void LoadImageFillsTheTileFolderAndClearTilesEmptiesIt()
        {
            Assembly.LoadFrom(LicenceTests.SiteLicences);
            string app = NewFolder("zoom-app");
            string image = Path.Combine(NewFolder("image"), "photo.png");
            File.Copy(Path.Combine(Root, "site", "images", "sample.png"), image);
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", app, "Zoom.aspx", "", new StringWriter()));
            try
            {
                var zoom = new Briderix.PowerWEB.Zoom.Zoom();
                // Outside an ASP.NET host, MapPath can't find the tile folder; the control keeps it here.
                typeof(Briderix.PowerWEB.Zoom.Zoom).GetProperty("PhysicalTileDirectory", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(zoom, Path.Combine(app, "PWZoomTiles"));
                zoom.LoadImage(image);
                string copy = Path.Combine(app, "PWZoomTiles", "photo_png", "photo.png");
                Assert.Equal(File.ReadAllBytes(image), File.ReadAllBytes(copy));

                zoom.ClearTiles();
                Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(copy)));
            }
            finally
            {
                System.Web.HttpContext.Current = null;
            }
        }

        [Fact]
        public void PlacingAZoomRegistersTheCallbackManagerInTheWebConfig()
        {
            string folder = NewFolder("web");
            File.WriteAllText(Path.Combine(folder, "web.config"), "<?xml version=\"1.0\"?><configuration><system.web><httpModules><add name=\"Other\" type=\"Other.Module, Other\" /></httpModules></system.web></configuration>");
            var component = new Component { Site = new WebFolder(folder) };

            Type registrar = typeof(Briderix.PowerWEB.Zoom.CallbackManager).Assembly.GetType("Briderix.PowerWEB.Installer.WebConfigRegistrar");
            for (int i = 0; i < 2; i++)
                registrar.GetMethod("RegisterCallbackManager", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { component });

            // It writes "Web.Config" beside the folder's web.config, as Windows would find one file.
            var document = new XmlDocument();
            document.Load(Path.Combine(folder, "Web.Config"));
            Assert.Equal(new[] { "CallbackManager=Briderix.PowerWEB.Zoom.CallbackManager,Briderix.PowerWEB.Zoom.Trial" },
                document.SelectNodes("/configuration/system.web/httpModules/add[@name='CallbackManager']").Cast<XmlElement>()
                    .Select(e => e.GetAttribute("name") + "=" + e.GetAttribute("type")));
        }
    }
}
