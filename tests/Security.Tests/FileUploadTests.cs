/*
 * Checks two internal helpers of the FileUpload assembly, reached by reflection. The page writer
 * renders the upload form for a request, and the style writer turns style changes made after
 * tracking began into a script call.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Briderix.PowerWEB.FileUpload;
using Xunit;
using static Security.Tests.TestEnvironment;

namespace Security.Tests
{
    public class FileUploadTests
    {
        [Fact]
        public void TheUploadPagePostsTheFileWithTheManagersFields()
        {
            var output = new StringWriter();
            var context = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/", NewFolder("upload-app"), "Upload.aspx",
                "uploadid=Upload1&managerid=Manager1&postbackurl=http%3a%2f%2flocalhost%2fUpload.aspx&encodedstring=fn4%3d&pagekey=0123abcd&text=Browse", output));

            typeof(Upload).Assembly.GetType("FileUploadHelpers.UploadPageWriter")
                .GetMethod("RenderUploadPage", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { context });
            // Flushing moves the buffered response into output before it is read.
            context.Response.Flush();
            string page = output.ToString();

            // Each "." in these patterns stands for either kind of quote mark.
            Assert.Matches("<form[^>]*enctype=.multipart/form-data", page);
            Assert.Matches("<form[^>]*action=.http://localhost/Upload.aspx", page);
            foreach (string field in new[] { "name=.pwPageKey.[^>]*value=.0123abcd", "name=.__EVENTTARGET.[^>]*value=.Manager1",
                "name=.eventToRaise.[^>]*value=.InternalUploadComplete", "name=.pwFileUploadData.[^>]*value=.fn4=", "name=.pwEventSrc.[^>]*value=.Upload1" })
                Assert.Matches("<input[^>]*" + field, page);
            Assert.Matches("<input[^>]*type=.file[^>]*name=.Upload1_Upload", page);
        }

        [Fact]
        public void StyleWriterScriptsOnlyTheStyleChangedSinceTracking()
        {
            MethodInfo script = typeof(Upload).Assembly.GetType("FileUploadHelpers.StyleWriter").GetMethod("BuildControlScript");
            var label = new Label { ID = "Label1", ForeColor = System.Drawing.Color.Blue };
            ((IStateManager)label.ControlStyle).TrackViewState();
            Assert.Equal("", script.Invoke(null, new object[] { label }));

            label.BackColor = System.Drawing.Color.Red;
            label.Width = Unit.Pixel(100);

            // Only the two properties changed after tracking appear, backgroundColor first and
            // then width.
            Assert.Equal("pwSetStyleString(\"Label1\",\"style.backgroundColor='Red';style.width='100px'\");", script.Invoke(null, new object[] { label }));
        }
    }
}
