/*
 * Tests the example site's Upload page over HTTP: each test fetches the page, reads the keys its
 * script embeds and posts multipart bodies the way its upload frame does. UploadKeys pulls the
 * page key, settings key and manager id out of a page. FrameFields turns them into the frame's
 * form fields, and Multipart builds a body from those fields and the files. Every request carries
 * the session cookie container, and the slow-post tests send a raw socket post on its own thread
 * while polling progress as the page's script does.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Xunit;
using static Security.Tests.TestEnvironment;

namespace Security.Tests
{
    /// <summary>Uploads through the example site's Upload page, posted as its upload frame posts them.</summary>
    public class UploadTests : IClassFixture<ExampleSite>
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test begins with an empty cookie
        /// container that all of its requests then share.
        /// </summary>
        readonly CookieContainer session = new CookieContainer();
        readonly string saveFolder = Path.Combine(Root, "site", "Uploads");

        string Request(string contentType, byte[] body) => ExampleSite.Text("Upload.aspx", contentType, body, session);

        /// <summary>A multipart body of the given fields, then of the files under the given field name.</summary>
        static byte[] Multipart(string boundary, string[][] fields, string fileField, params (string Name, byte[] Data)[] files)
        {
            // Text parts are written as UTF-8 and file data as raw bytes. With boundary B and
            // field {a, 1}, the first part is '--B', a Content-Disposition line naming a, a blank
            // line, then 1 and CRLF. The body ends with '--B--'.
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

        /// <summary>
        /// A failed Regex.Match yields an empty group, so any key missing from the page comes back
        /// as an empty string rather than throwing.
        /// </summary>
        string PageKey() => UploadKeys(Request(null, null)).PageKey;

        /// <summary>The page's key, its manager's settings key and the postback target that its upload frames post to.</summary>
        static (string PageKey, string SettingsKey, string Manager) UploadKeys(string page) =>
            (Regex.Match(page, "name=\"pwPageKey\" id=\"pwPageKey\" value=\"(\\w+)\"").Groups[1].Value,
             Regex.Match(page, "new pwUploadManager\\('[^']*','(\\w+)'\\)").Groups[1].Value,
             Regex.Match(page, "managerid=([^&]+)&").Groups[1].Value);

        /// <summary>
        /// Gives the fields in the order the frame posts them. The manager is the event target,
        /// pwEventSrc is the Upload's client id, and pwFileUploadData carries the settings key
        /// unless uploadData replaces it. An Upload inside a naming container carries the
        /// container's prefix, as Box_Upload1 does below.
        /// </summary>
        static string[][] FrameFields((string PageKey, string SettingsKey, string Manager) keys, string upload, string uploadData = null) => new[]
        {
            new[] { "pwPageKey", keys.PageKey }, new[] { "__VIEWSTATE", "" }, new[] { "__EVENTTARGET", keys.Manager },
            new[] { "eventToRaise", "InternalUploadComplete" }, new[] { "pwFileUploadData", uploadData ?? keys.SettingsKey },
            new[] { keys.Manager, "" }, new[] { "pwEventSrc", upload },
        };

        [Fact]
        public void TwoPostedFilesReachTheSaveFolderAndTheServerEvent()
        {
            // A fixed seed gives the same file contents on every run.
            var random = new Random(11);
            byte[] first = new byte[30000], second = new byte[20000];
            random.NextBytes(first);
            random.NextBytes(second);
            string boundary = "----pwtest" + Guid.NewGuid().ToString("N");

            // Both files together are longer than the module's 8 KB chunk; a part with no file name is no file.
            string answer = Request("multipart/form-data; boundary=" + boundary, Multipart(boundary, FrameFields(UploadKeys(Request(null, null)), "Upload1"),
                "Upload1_Upload", ("first-upload.bin", first), ("", new byte[0]), ("second-upload.bin", second)));

            // Both files must match byte for byte, and the page must list both, with no entry for
            // the empty part.
            Assert.Contains("window.parent.pwUploadComplete('Upload1');", answer);
            Assert.Equal(first, File.ReadAllBytes(Path.Combine(saveFolder, "first-upload.bin")));
            Assert.Equal(second, File.ReadAllBytes(Path.Combine(saveFolder, "second-upload.bin")));
            string listed = Request(null, null);
            Assert.Contains("Received first-upload.bin (30000 bytes). Received second-upload.bin (20000 bytes).", listed);
            Assert.DoesNotContain("(0 bytes)", listed);
            // A quoted boundary, with a parameter after it.
            answer = Request("multipart/form-data; boundary=\"" + boundary + "\"; charset=utf-8", Multipart(boundary, FrameFields(UploadKeys(Request(null, null)), "Upload1"),
                "Upload1_Upload", ("quoted-upload.bin", second)));
            Assert.Contains("window.parent.pwUploadComplete('Upload1');", answer);
            Assert.Equal(second, File.ReadAllBytes(Path.Combine(saveFolder, "quoted-upload.bin")));
        }

        [Fact]
        public void TheUploadFrameGetsThePagesAddressWithItsQueryWhole()
        {
            string page = ExampleSite.Text("Upload.aspx?x=1&y=2", session: session);

            // The capture stops at the first raw & or quote. It therefore equals the full address
            // only if the page percent-encoded the query, including its &, inside the frame's URL.
            Assert.Equal(ExampleSite.Url + "Upload.aspx?x=1&y=2", Uri.UnescapeDataString(Regex.Match(page, "postbackUrl=([^&']*)&").Groups[1].Value));
        }

        [Fact]
        public void APostThatNamesItsOwnFolderSavesNothing()
        {
            string probe = "probe-" + Guid.NewGuid().ToString("N") + ".aspx";
            string boundary = "----pwtest" + Guid.NewGuid().ToString("N");
            // The site's root folder as the settings were once sent: in the clear, base64-encoded.
            string[][] fields = FrameFields(UploadKeys(Request(null, null)), "Upload1", Convert.ToBase64String(Encoding.UTF8.GetBytes("~/")));

            // The file holds an inline expression and has a random name. The asserts check that it
            // landed neither in the site root, which the settings named, nor in the save folder.
            Request("multipart/form-data; boundary=" + boundary, Multipart(boundary, fields, "Upload1_Upload", (probe, Encoding.ASCII.GetBytes("<%= 1 + 1 %>"))));

            Assert.False(File.Exists(Path.Combine(Root, "site", probe)));
            Assert.False(File.Exists(Path.Combine(saveFolder, probe)));
        }

        [Fact]
        public void AnUploadInsideAUserControlCompletesAndRaisesUploadComplete()
        {
            using (var page = new SitePage("<%@ Register TagPrefix=\"uc\" TagName=\"Box\" Src=\"{control}\" %>\n" +
                "<html><body><form id=\"form1\" runat=\"server\"><uc:Box id=\"Box\" runat=\"server\" /></form></body></html>\n",
                "<%@ Register TagPrefix=\"pw\" Namespace=\"Briderix.PowerWEB.FileUpload\" Assembly=\"Briderix.PowerWEB.FileUpload.Trial\" %>\n" +
                "<script runat=\"server\">void Manager_UploadComplete(object sender, EventArgs e) { Response.AppendHeader(\"X-Upload-Complete\", Manager.PostedFiles[0].FileName); }</script>\n" +
                "<pw:UploadManager id=\"Manager\" runat=\"server\" SaveFolder=\"~/Uploads\" OnUploadComplete=\"Manager_UploadComplete\" /><pw:Upload id=\"Upload1\" runat=\"server\" />\n"))
            {
                // Inside the user control, the manager's id carries the control's prefix, and
                // UploadKeys must read it whole from the managerid parameter.
                var keys = UploadKeys(ExampleSite.Text(page.Url, session: session));
                Assert.Equal("Box$Manager", keys.Manager);
                string boundary = "----pwtest" + Guid.NewGuid().ToString("N");

                // Get is used here so the response headers can be read. The control's
                // UploadComplete handler writes the first posted file name to X-Upload-Complete,
                // which shows that the event ran with the file in PostedFiles.
                using (var response = ExampleSite.Get(page.Url, "multipart/form-data; boundary=" + boundary,
                    Multipart(boundary, FrameFields(keys, "Box_Upload1"), "Box_Upload1_Upload", ("in-a-user-control.bin", new byte[100])), session))
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    Assert.Equal("in-a-user-control.bin", response.Headers["X-Upload-Complete"]);
                    Assert.Contains("window.parent.pwUploadComplete('Box_Upload1');", reader.ReadToEnd());
                }
                Assert.True(File.Exists(Path.Combine(saveFolder, "in-a-user-control.bin")));
            }
        }

        /// <summary>
        /// Sends the frame's post of a file of the given size to Upload.aspx in 100 KB pieces, 300 ms
        /// apart, until it is all sent or stop is set; returns what the server answered.
        /// </summary>
        static Thread SlowPost(string[][] fields, string fileName, int size, Func<bool> stop, Action<string> answered)
        {
            // The body is built up front so Content-Length can state its full size before any of
            // it is sent.
            string boundary = "----pwtest" + Guid.NewGuid().ToString("N");
            byte[] body = Multipart(boundary, fields, "Upload1_Upload", (fileName, new byte[size]));
            var thread = new Thread(() =>
            {
                using (var client = new System.Net.Sockets.TcpClient("127.0.0.1", new Uri(ExampleSite.Url).Port))
                using (var stream = client.GetStream())
                {
                    byte[] head = Encoding.ASCII.GetBytes("POST /Upload.aspx HTTP/1.1\r\nHost: 127.0.0.1\r\nUser-Agent: " + ExampleSite.Chrome +
                        "\r\nContent-Type: multipart/form-data; boundary=" + boundary + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    // Stop is checked before each piece. A 600000-byte file gives a body a little
                    // over 600000 bytes: six full pieces and a short seventh, about 2.1 s with the
                    // pauses.
                    for (int sent = 0; sent < body.Length && !stop(); sent += 100000)
                    {
                        stream.Write(body, sent, Math.Min(100000, body.Length - sent));
                        Thread.Sleep(300);
                    }
                    // After a stop the answer is not read, and leaving the using blocks closes the
                    // connection partway through the body. Connection: close lets ReadToEnd return
                    // once the server has answered.
                    if (!stop())
                        answered(new StreamReader(stream).ReadToEnd());
                }
            });
            thread.Start();
            return thread;
        }

        /// <summary>A progress poll as pwStartManagerProgress sends it (a callback to the manager); the reply's script.</summary>
        static string Poll(string page, string argument)
        {
            string manager = UploadKeys(page).Manager;
            // The poll is a form postback whose event target and source are both the manager. The
            // argument, such as Upload1 or Upload1|cancel, is escaped into eventArgs.
            return ExampleSite.PostBack("Upload.aspx", page, "__EVENTTARGET=" + manager + "&__EVENTARGUMENT=&eventToRaise=Progress&eventArgs=" +
                Uri.EscapeDataString(argument) + "&pwEventSrc=" + manager + "&pwCallback=true&pwCallbackType=XmlHttp");
        }

        [Fact]
        public void ProgressPollsReportTheBytesOfASlowPostAsTheyArriveAndItsEnd()
        {
            string page = Request(null, null), answer = null;
            // The answer is set on the post's thread and read only after Join.
            Thread post = SlowPost(FrameFields(UploadKeys(page), "Upload1"), "slow-upload.bin", 600000, () => false, a => answer = a);
            var received = new System.Collections.Generic.List<long>();
            string reply = "";
            for (int i = 0; i < 30 && !reply.Contains("uploadManager.isPolling = false;"); i++)
            {
                Thread.Sleep(400);
                reply = Poll(page, "Upload1");
                Match bytes = Regex.Match(reply, "pwUpdateProgressBytes\\('Progress',(\\d+),(\\d+),");
                if (bytes.Success)
                    received.Add(long.Parse(bytes.Groups[1].Value));
            }
            post.Join(20000);

            // The post lasts about 2.1 s against 400 ms polls, so at least three distinct counts
            // are expected. Comparing with a sorted copy checks that the counts never went down.
            Assert.True(received.Distinct().Count() >= 3, string.Join(",", received));
            Assert.Equal(received.OrderBy(r => r), received);
            Assert.Contains("pwUpdateProgressPanel('Progress',1,1,", reply);
            Assert.Contains("pwUpdateFileProgress('Progress', 'ProgFile_ProtoType', 'slow-upload.bin', 100);", reply);
            Assert.Contains("pwSetProgressStatus('Progress', 'Upload complete.');", reply);
            Assert.Contains("window.parent.pwUploadComplete('Upload1');", answer);
        }

        [Fact]
        public void ACancelledPostStopsAndLeavesNoFileAndTheNextUploadIsReportedAsItself()
        {
            string page = Request(null, null), reply = "";
            bool stop = false;
            // A 3000000-byte file takes 30 pieces, about 9 s, which leaves time to cancel partway
            // through.
            Thread post = SlowPost(FrameFields(UploadKeys(page), "Upload1"), "cancelled-upload.bin", 3000000, () => stop, a => { });
            // The loop first waits for a reply with a byte count, so the cancel goes out only once
            // progress for this post is being reported.
            for (int i = 0; i < 30 && !reply.Contains("pwUpdateProgressBytes"); i++)
            {
                Thread.Sleep(300);
                reply = Poll(page, "Upload1");
            }
            for (int i = 0; i < 30 && !reply.Contains("uploadManager.isPolling = false;"); i++)
            {
                reply = Poll(page, "Upload1|cancel");
                Thread.Sleep(300);
            }
            // Only now does the post's thread stop writing and drop the connection without
            // reading.
            stop = true;
            post.Join(20000);

            Assert.Contains("pwSetProgressStatus('Progress', 'Upload cancelled.');pwUploadCleanup('Upload1','',true);", reply);
            Assert.False(File.Exists(Path.Combine(saveFolder, "cancelled-upload.bin")));

            // The next file through the same Upload on the same page: polled at once, as the page
            // does (here before its post arrives), it is reported as itself, never as the cancelled
            // one, and it completes.
            string answer = null;
            // This poll runs before the new post starts; it, too, must not report the cancelled
            // upload.
            var polls = new System.Collections.Generic.List<string> { Poll(page, "Upload1") };
            post = SlowPost(FrameFields(UploadKeys(page), "Upload1"), "after-cancel.bin", 300000, () => false, a => answer = a);
            reply = "";
            for (int i = 0; i < 30 && !reply.Contains("uploadManager.isPolling = false;"); i++)
            {
                polls.Add(reply = Poll(page, "Upload1"));
                Thread.Sleep(300);
            }
            post.Join(20000);

            Assert.DoesNotContain(polls, p => p.Contains("Upload cancelled."));
            Match bytes = Regex.Match(reply, "pwUpdateProgressBytes\\('Progress',(\\d+),(\\d+),");
            // The received and total counts must match. They cover the whole multipart body, so
            // they exceed the 300000 file bytes by the parts around the file, which the range
            // keeps under 10000.
            Assert.Equal(bytes.Groups[2].Value, bytes.Groups[1].Value);
            Assert.InRange(long.Parse(bytes.Groups[1].Value), 300000, 310000);
            Assert.Contains("pwUpdateFileProgress('Progress', 'ProgFile_ProtoType', 'after-cancel.bin', 100);", reply);
            Assert.Contains("pwSetProgressStatus('Progress', 'Upload complete.');", reply);
            Assert.Contains("window.parent.pwUploadComplete('Upload1');", answer);
            Assert.True(File.Exists(Path.Combine(saveFolder, "after-cancel.bin")));
        }

        [Fact]
        public void AMultipartPostWithoutTheUploadDataIsLeftToAspNet()
        {
            string boundary = "----pwtest" + Guid.NewGuid().ToString("N");
            // Only the page key and view state are posted, and the file goes under an unrelated
            // field. Without the frame's fields, the post must come back as the ordinary page and
            // save nothing.
            string page = Request("multipart/form-data; boundary=" + boundary,
                Multipart(boundary, new[] { new[] { "pwPageKey", PageKey() }, new[] { "__VIEWSTATE", "" } }, "Other", ("not-an-upload.bin", new byte[10000])));

            Assert.Contains("<form", page);
            Assert.False(File.Exists(Path.Combine(saveFolder, "not-an-upload.bin")));
        }

        [Fact]
        public void PlacingAnUploadRegistersBothModulesInTheWebConfig()
        {
            // A new configuration, and one whose CallbackManager entry names no assembly.
            foreach (string modules in new[] { "", "<system.web><httpModules><add name=\"CallbackManager\" type=\"Briderix.PowerWEB.FileUpload.CallbackManager\" /></httpModules></system.web>" })
            {
                string folder = NewFolder("upload-web");
                // The installer reads and writes "Web.Config", as Windows would find the folder's web.config.
                foreach (string name in new[] { "web.config", "Web.Config" })
                    File.WriteAllText(Path.Combine(folder, name), "<?xml version=\"1.0\"?><configuration>" + modules + "</configuration>");
                // RegisterHttpModules receives only this component, so the folder reaches it
                // through the component's Site.
                var component = new Component { Site = new WebFolder(folder) };

                // RegisterHttpModules is non-public, so it is found by type name in the upload
                // assembly and invoked through reflection.
                typeof(Briderix.PowerWEB.FileUpload.Upload).Assembly.GetType("FileUploadHelpers.WebConfigInstaller")
                    .GetMethod("RegisterHttpModules", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { component });

                var document = new XmlDocument();
                document.Load(Path.Combine(folder, "Web.Config"));
                // Both starting configurations must end with exactly these two entries in this
                // order. The CallbackManager entry that named no assembly therefore ends up with
                // one, and no second copy is added beside it.
                Assert.Equal(new[] { "FileUploadModule=Briderix.PowerWEB.FileUpload.FileUploadModule,Briderix.PowerWEB.FileUpload.Trial",
                        "CallbackManager=Briderix.PowerWEB.FileUpload.CallbackManager,Briderix.PowerWEB.FileUpload.Trial" },
                    document.SelectNodes("/configuration/system.web/httpModules/add").Cast<XmlElement>().Select(e => e.GetAttribute("name") + "=" + e.GetAttribute("type")));
            }
        }
    }
}
