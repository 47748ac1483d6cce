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
            Start();
            // The setting that points the downloader at the server, read at its first request.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
            // Mono reads the setting once, at a process's first request; other tests may have made one.
            WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
        }

        /// <summary>Starts the server, at most the given bytes a second (0: no limit).</summary>
        public void Start(int rate = 0) => Script("start \"" + Samples + "\" " + Port + " " + rate);

        /// <summary>Stops the server and waits until its port is closed.</summary>
        public void Stop()
        {
            Script("stop " + Port);
            for (int i = 0; i < 100; i++)
            {
                try { new System.Net.Sockets.TcpClient("127.0.0.1", int.Parse(Port)).Close(); }
                catch (System.Net.Sockets.SocketException) { return; }
                System.Threading.Thread.Sleep(100);
            }
        }

        static void Script(string arguments)
        {
            using (Process p = Process.Start(Path.Combine(Root, "stubs", "sample-server", "sample-server.sh"), arguments))
                p.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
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
        public void AServerThatStopsMidDownloadTakesTheRetryPathAndRetryCompletesTheFile()
        {
            server.Stop();
            server.Start(10000);
            try
            {
                // The sample takes five seconds at this rate; the server stops after one.
                using (new System.Threading.Timer(_ => server.Stop(), null, 1000, System.Threading.Timeout.Infinite))
                    Assert.Throws<IOException>(DoDownload);
                Assert.InRange(new FileInfo(saved).Length, 1, server.Sample.Length - 1);
            }
            finally
            {
                server.Stop();
                server.Start();
            }

            // What the Retry button sets before the next attempt.
            Set("Retry", true);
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
