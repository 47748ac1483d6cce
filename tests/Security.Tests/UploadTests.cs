using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;
using static Security.Tests.TestEnvironment;

namespace Security.Tests
{
    /// <summary>Uploads through the example site's Upload page, posted as its upload frame posts them.</summary>
    public class UploadTests : IClassFixture<ExampleSite>
    {
        readonly CookieContainer session = new CookieContainer();
        readonly string saveFolder = Path.Combine(Root, "site", "Uploads");

        string Request(string contentType, byte[] body) => ExampleSite.Text("Upload.aspx", contentType, body, session);

        /// <summary>A multipart body of the given fields, then of the files under the given field name.</summary>
        static byte[] Multipart(string boundary, string[][] fields, string fileField, params (string Name, byte[] Data)[] files)
        {
            var body = new MemoryStream();
            void Write(string text) { byte[] b = Encoding.UTF8.GetBytes(text); body.Write(b, 0, b.Length); }
            foreach (string[] field in fields)
                Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field[0] + "\"\r\n\r\n" + field[1] + "\r\n");
            foreach (var file in files)
            {
                Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + file.Name + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                body.Write(file.Data, 0, file.Data.Length);
                Write("\r\n");
            }
            Write("--" + boundary + "--\r\n");
            return body.ToArray();
        }

        string PageKey() => Regex.Match(Request(null, null), "name=\"pwPageKey\" id=\"pwPageKey\" value=\"(\\w+)\"").Groups[1].Value;

        [Fact]
        public void TwoPostedFilesReachTheSaveFolderAndTheServerEvent()
        {
            var random = new Random(11);
            byte[] first = new byte[30000], second = new byte[20000];
            random.NextBytes(first);
            random.NextBytes(second);
            string boundary = "----pwtest" + Guid.NewGuid().ToString("N");
            string[][] fields =
            {
                new[] { "pwPageKey", PageKey() }, new[] { "__VIEWSTATE", "" }, new[] { "__EVENTTARGET", "Manager" },
                new[] { "eventToRaise", "InternalUploadComplete" }, new[] { "pwFileUploadData", Convert.ToBase64String(Encoding.UTF8.GetBytes("~/Uploads")) },
                new[] { "Manager", "" }, new[] { "pwEventSrc", "Upload1" },
            };

            // Both files together are longer than the module's 8 KB chunk.
            string answer = Request("multipart/form-data; boundary=" + boundary,
                Multipart(boundary, fields, "Upload1_Upload", ("first-upload.bin", first), ("second-upload.bin", second)));

            Assert.Contains("window.parent.pwUploadComplete('Upload1');", answer);
            Assert.Equal(first, File.ReadAllBytes(Path.Combine(saveFolder, "first-upload.bin")));
            Assert.Equal(second, File.ReadAllBytes(Path.Combine(saveFolder, "second-upload.bin")));
            Assert.Contains("Received first-upload.bin (30000 bytes). Received second-upload.bin (20000 bytes).", Request(null, null));
        }

        [Fact]
        public void AMultipartPostWithoutTheUploadDataIsLeftToAspNet()
        {
            string boundary = "----pwtest" + Guid.NewGuid().ToString("N");
            string page = Request("multipart/form-data; boundary=" + boundary,
                Multipart(boundary, new[] { new[] { "pwPageKey", PageKey() }, new[] { "__VIEWSTATE", "" } }, "Other", ("not-an-upload.bin", new byte[10000])));

            Assert.Contains("<form", page);
            Assert.False(File.Exists(Path.Combine(saveFolder, "not-an-upload.bin")));
        }

        [Fact]
        public void PlacingAnUploadRegistersBothModulesInTheWebConfig()
        {
            string folder = NewFolder("upload-web");
            File.WriteAllText(Path.Combine(folder, "web.config"), "<?xml version=\"1.0\"?><configuration />");
            var component = new Component { Site = new WebFolder(folder) };

            typeof(Briderix.PowerWEB.FileUpload.Upload).Assembly.GetType("FileUploadHelpers.WebConfigInstaller")
                .GetMethod("RegisterHttpModules", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { component });

            var document = new XmlDocument();
            document.Load(Path.Combine(folder, "Web.Config"));
            Assert.Equal(new[] { "FileUploadModule=Briderix.PowerWEB.FileUpload.FileUploadModule,Briderix.PowerWEB.FileUpload.Trial",
                    "CallbackManager=Briderix.PowerWEB.FileUpload.CallbackManager,Briderix.PowerWEB.FileUpload.Trial" },
                document.SelectNodes("/configuration/system.web/httpModules/add").Cast<XmlElement>().Select(e => e.GetAttribute("name") + "=" + e.GetAttribute("type")));
        }
    }
}
