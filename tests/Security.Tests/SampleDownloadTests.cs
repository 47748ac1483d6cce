using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using static Security.Tests.TestEnvironment;

namespace Security.Tests
{
    /// <summary>The stand-in sample server (stubs/sample-server) on a port of the tests'.</summary>
    public sealed class SampleServer : IDisposable
    {
        public const string Port = "8097";
        public readonly string Samples = NewFolder("samples");
        public readonly byte[] Sample = new byte[50000];

        readonly IWebProxy proxy = WebRequest.DefaultWebProxy;

        public SampleServer()
        {
            new Random(7).NextBytes(Sample);
            File.WriteAllBytes(Path.Combine(Samples, "zoom_samples.zip"), Sample);
            Script("start \"" + Samples + "\" " + Port);
            // The setting that points the downloader at the server, read at its first request.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
            // Mono reads the setting once, at a process's first request; other tests may have made one.
            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
        }

        static void Script(string arguments)
        {
            using (Process p = Process.Start(Path.Combine(Root, "stubs", "sample-server", "sample-server.sh"), arguments))
                p.WaitForExit();
        }

        public void Dispose()
        {
            Script("stop " + Port);
            Environment.SetEnvironmentVariable("http_proxy", null);
            WebRequest.DefaultWebProxy = proxy;
        }
    }

    /// <summary>The downloader's own download routine against the stand-in server.</summary>
    public class SampleDownloadTests : IClassFixture<SampleServer>
    {
        readonly SampleServer server;
        readonly Form form;
        readonly string saved = Path.Combine(NewFolder("saved"), "zoom_samples.zip");

        public SampleDownloadTests(SampleServer server)
        {
            this.server = server;
            Type type = Assembly.LoadFrom(Path.Combine(Bin, "SampleDownload.exe")).GetType("SampleDownload.frmSampleDownload");
            form = (Form)Activator.CreateInstance(type, new object[] { new[] { "zoom_samples.zip" } });
        }

        void Set(string field, object value) =>
            form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, value);

        void DoDownload()
        {
            try
            {
                form.GetType().GetMethod("DoDownload", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { saved });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        string Status => form.Controls.Find("lblProg", false)[0].Text;

        [Fact]
        public void DownloadSavesTheWholeSample()
        {
            DoDownload();

            Assert.Equal(server.Sample, File.ReadAllBytes(saved));
            Assert.Equal("Download Completed.", Status);
        }

        [Fact]
        public void RetryAsksForTheRestAndAppendsIt()
        {
            // An earlier attempt saved 20000 bytes of the sample's 50000, then failed.
            File.WriteAllBytes(saved, server.Sample.Take(20000).ToArray());
            Set("Retry", true);
            Set("DownloadedBytes", 20000);
            Set("TotalBytes", (long)server.Sample.Length);

            DoDownload();

            Assert.Equal(server.Sample, File.ReadAllBytes(saved));
            Assert.Equal("Download Completed.", Status);
        }

        [Fact]
        public void AMissingSampleEndsInTheErrorPathWithNothingSaved()
        {
            form.GetType().GetField("SampleName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, "missing.zip");

            var error = Assert.Throws<WebException>(DoDownload);

            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
            Assert.Equal(0, new FileInfo(saved).Length);
            Assert.NotEqual("Download Completed.", Status);
        }
    }
}
