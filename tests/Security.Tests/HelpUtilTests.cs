using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using static Security.Tests.TestEnvironment;

namespace Security.Tests
{
    /// <summary>
    /// The help updaters, run as EllaRix runs them: from bin/, with no arguments. Visual Studio is
    /// not here, so each ends in its own catch.
    /// </summary>
    public class HelpUtilTests
    {
        [Theory]
        [InlineData("helputil10", "Beginning F1 Help Update for Visual Studio 2002 ...", "Visual Studio 2002")]
        [InlineData("helputil11", "Beginning F1 Help Update for Visual Studio 2003 ...", "Visual Studio 2003")]
        [InlineData("helputil20", "Beginning F1 Help Update for Visual Studio 2005, this could take several minutes...", "Visual Studio 2005")]
        [InlineData("helputil35", "Beginning F1 Help Update for Visual Studio 2008 ...", "Visual Studio 2008")]
        public void EachUpdaterReportsAndLogsItsFailureWithExitCode1(string program, string start, string ide)
        {
            // The log lies beside the executable the process reports: under Mono, the runtime.
            string log = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), program + ".log");
            File.Delete(log);

            var (exitCode, output) = RunFromBin(program + ".exe");

            Assert.Equal(1, exitCode);
            Assert.StartsWith(start, output);
            Assert.Contains("An Error Occured Forcing the Help Update for " + ide, output);
            string[] logged = File.ReadAllLines(log);
            Assert.EndsWith(" Beginning Merge ...", logged[0]);
            Assert.EndsWith(" Exception: Unmanaged activation is not supported", logged[1]);
        }
    }
}
