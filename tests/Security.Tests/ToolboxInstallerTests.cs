/*
 * Drives the toolbox installer executables through reflection and checks their effects against
 * registry keys set by the test environment and a ToolboxStandIn that plays the IDE. Call loads an
 * executable from the bin folder and invokes one of its static methods. Paths wraps Call for the
 * assembly-path lookup in BridaTix11.exe, and it depends on InstallProducts having cleared and
 * refilled the registry first. The toolbox tests build a fresh ToolboxStandIn for each run and
 * then read its Tabs and Calls. The last theory runs each executable as a process and reads its
 * console output.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using static Security.Tests.TestEnvironment;

namespace Security.Tests
{
    /// <summary>
    /// The toolbox installers (BridaTix10, 11, 20) and the Shared class of 002 that all three call.
    /// </summary>
    public class ToolboxInstallerTests
    {
        /// <summary>
        /// Finds the static method, public or not, by its name and its parameter count, so the
        /// number of arguments passed picks the overload: Paths(x) and Paths(x, true) reach
        /// different methods. Single throws when no method, or more than one, has that count. An
        /// exception thrown inside the method arrives wrapped in a TargetInvocationException.
        /// </summary>
        static object Call(string exe, string type, string method, params object[] args)
        {
            MethodInfo m = Assembly.LoadFrom(Path.Combine(Bin, exe)).GetType(type)
                .GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Single(x => x.Name == method && x.GetParameters().Length == args.Length);
            return m.Invoke(null, args);
        }

        static string[] Paths(params object[] args)
        {
            // The lookup returns a StringCollection, and copying it into an array lets
            // Assert.Equal and OrderBy treat it as a sequence.
            var paths = (StringCollection)Call("BridaTix11.exe", "BridaTix.Shared", "GetAssemblyPaths", args);
            return paths.Cast<string>().ToArray();
        }

        /// <summary>Mono keeps key names in lower case, so the paths built from them are too.</summary>
        static void InstallProducts()
        {
            // Clearing first means each test sees exactly these seven keys. Other.Product belongs
            // to no product line, so the first lookup below can show that such a key is left out.
            ClearRegistry();
            foreach (string name in new[] { "Briderix.PowerTCP.Ftp", "Briderix.PowerTCP.Ftp.Trial", "Briderix.PowerTCP.Mail.Free",
                "Briderix.PowerTCP.Emulation.Vt", "Briderix.PowerTCP.Emulation.Vt.Trial", "Briderix.PowerWEB.Zoom", "Other.Product" })
                SetValue(AssemblyFolders + @"\" + name, "", "/p/" + name);
        }

        [Fact]
        public void GetAssemblyPathsChoosesByProductLineStatusAndInstall()
        {
            InstallProducts();
            // Each VT key yields a pair of assemblies in its own folder, and these prefixes plus
            // the rest of each file name give the expected paths.
            string vt = @"/p/Briderix.PowerTCP.Emulation.Vt\Briderix.PowerTCP.";
            // The lists are sorted ordinally. Since '.' (0x2E) comes before '\' (0x5C), a path
            // under ...Vt.Trial\ sorts ahead of one under ...Vt\.
            string vtTrial = @"/p/Briderix.PowerTCP.Emulation.Vt.Trial\Briderix.PowerTCP.";

            // No argument: every product, the EMULATION.VT keys with their two assemblies each.
            Assert.Equal(new[] { @"/p/Briderix.PowerTCP.Emulation.Vt.Trial\Briderix.PowerTCP.Emulation.Vt.Trial.dll",
                    vtTrial + "Telnet.Trial.dll", vt + "Emulation.Vt.dll", vt + "Telnet.dll",
                    @"/p/Briderix.PowerTCP.Ftp.Trial\briderix.powertcp.ftp.trial.dll", @"/p/Briderix.PowerTCP.Ftp\briderix.powertcp.ftp.dll",
                    @"/p/Briderix.PowerTCP.Mail.Free\briderix.powertcp.mail.free.dll", @"/p/Briderix.PowerWEB.Zoom\briderix.powerweb.zoom.dll" },
                Paths("").OrderBy(p => p, StringComparer.Ordinal));
            // One assembly: install off leaves its own key out; the plain line takes VT's plain pair.
            Assert.Equal(new[] { vt + "Emulation.Vt.dll", vt + "Telnet.dll" }, Paths("Briderix.PowerTCP.Ftp"));
            // Passing true as a second argument reaches the two-parameter overload, which adds the
            // product's own key to the VT pair that the one-argument call returned alone.
            Assert.Equal(new[] { vt + "Emulation.Vt.dll", vt + "Telnet.dll", @"/p/Briderix.PowerTCP.Ftp\briderix.powertcp.ftp.dll" },
                Paths("Briderix.PowerTCP.Ftp", true).OrderBy(p => p, StringComparer.Ordinal));
            // Trial takes only trial keys, with VT's trial pair.
            Assert.Equal(new[] { vtTrial + "Emulation.Vt.Trial.dll", vtTrial + "Telnet.Trial.dll",
                    @"/p/Briderix.PowerTCP.Ftp.Trial\briderix.powertcp.ftp.trial.dll" },
                Paths("Briderix.PowerTCP.Ftp.Trial", true).OrderBy(p => p, StringComparer.Ordinal));
            // Free takes free keys, and VT's plain pair, which only a trial leaves out.
            Assert.Equal(new[] { vt + "Emulation.Vt.dll", vt + "Telnet.dll", @"/p/Briderix.PowerTCP.Mail.Free\briderix.powertcp.mail.free.dll" },
                Paths("Briderix.PowerTCP.Mail.Free", true).OrderBy(p => p, StringComparer.Ordinal));
            // A product outside the VT keys' line gets only its own key and no VT pair, so its
            // single result needs no sorting.
            Assert.Equal(new[] { @"/p/Briderix.PowerWEB.Zoom\briderix.powerweb.zoom.dll" }, Paths("Briderix.PowerWEB.Zoom", true));
        }

        [Fact]
        public void GetTabNameTakesTheProductLineAndStatus()
        {
            // The tab name is the product-line part of the file name. Trial or Free is added in
            // parentheses when the name carries that status, and a name with neither gives the
            // line alone.
            Assert.Equal("PowerTCP (Trial)", Call("BridaTix11.exe", "BridaTix.Shared", "GetTabName", @"C:\lib\Briderix.PowerTCP.Ftp.Trial.dll"));
            Assert.Equal("PowerSNMP (Free)", Call("BridaTix11.exe", "BridaTix.Shared", "GetTabName", @"C:\lib\Briderix.PowerSNMP.Free.dll"));
            Assert.Equal("PowerWEB", Call("BridaTix11.exe", "BridaTix.Shared", "GetTabName", @"C:\lib\Briderix.PowerWEB.Zoom.dll"));
        }

        [Fact]
        public void DeleteBriderixTabsRemovesTheTabsOfTheStatusGiven()
        {
            string[] tabs = { "PowerTCP", "PowerTCP (Trial)", "PowerTCP (Free)", "PowerWEB", "PowerSNMP (Trial)", "General" };
            // Each case starts from a fresh ToolboxStandIn holding all six tabs, with the IDE
            // object placed ahead of any assembly name, so no case sees another's deletions.
            string[] Left(params object[] dll)
            {
                var toolbox = new ToolboxStandIn(tabs);
                Call("BridaTix11.exe", "BridaTix.Shared", "DeleteBriderixTabs", new object[] { toolbox.Dte }.Concat(dll).ToArray());
                return toolbox.Tabs.Select(t => t.Name).ToArray();
            }

            Assert.Equal(new[] { "General" }, Left());
            // A Trial assembly removes only its own line's Trial tab; the other line's Trial tab
            // and the General tab stay.
            Assert.Equal(tabs.Where(t => t != "PowerTCP (Trial)"), Left("Briderix.PowerTCP.Ftp.Trial"));
            Assert.Equal(tabs.Where(t => t != "PowerTCP (Free)"), Left("Briderix.PowerTCP.Mail.Free"));
            Assert.Equal(tabs.Where(t => t != "PowerTCP"), Left("Briderix.PowerTCP.Ftp"));
        }

        [Theory]
        [InlineData("BridaTix10.exe", "BridaTix.MainClass")]
        [InlineData("BridaTix11.exe", "BridaTix.MainClass")]
        [InlineData("BridaTix20.exe", "BridaTix.Program")]
        public void AddToolBoxItemsAddsTheAssemblyToItsTabCreatingItWhenMissing(string exe, string type)
        {
            // One tab exists beforehand and the other doesn't, so the two calls cover adding to an
            // existing tab and creating a missing one.
            var toolbox = new ToolboxStandIn("PowerTCP (Trial)");
            Call(exe, type, "AddToolBoxItems", @"C:\lib\Briderix.PowerTCP.Ftp.Trial.dll", toolbox.Dte);
            Call(exe, type, "AddToolBoxItems", @"C:\lib\Briderix.PowerWEB.Zoom.dll", toolbox.Dte);

            Assert.Equal(new[] { "PowerTCP (Trial)", "PowerWEB" }, toolbox.Tabs.Select(t => t.Name));
            // The ToolboxStandIn records each added item as its first two arguments joined by '=',
            // here the tab name and the assembly path, after the Pointer item that every tab
            // starts with.
            Assert.Equal(new[] { "Pointer", @"PowerTCP (Trial)=C:\lib\Briderix.PowerTCP.Ftp.Trial.dll" }, toolbox.Tabs[0].Items);
            Assert.Equal(new[] { "Pointer", @"PowerWEB=C:\lib\Briderix.PowerWEB.Zoom.dll" }, toolbox.Tabs[1].Items);
            Assert.Contains("Activate(PowerWEB)", toolbox.Calls);
            // Only the 20 installer opens a solution from a template first. AddFromTemplate is
            // matched by its name alone because its arguments vary, and a Close call given false
            // is logged as Close(False).
            if (exe == "BridaTix20.exe")
                Assert.Equal(new[] { "GetProjectTemplate(WindowsApplication.zip, CSharp)", "AddFromTemplate", "Close(False)" },
                    toolbox.Calls.Where(c => !c.StartsWith("Activate")).Take(3).Select(c => c.StartsWith("AddFromTemplate") ? "AddFromTemplate" : c));
        }

        [Theory]
        [InlineData("BridaTix10.exe", "BridaTix.MainClass")]
        [InlineData("BridaTix11.exe", "BridaTix.MainClass")]
        public void AWindowListTheIdeRejectsSkipsOnlyThatAssemblyAndSaysWhy(string exe, string type)
        {
            // BusyReads = 1 makes only the first read of the window list throw, and that read
            // happens during the first assembly.
            var toolbox = new ToolboxStandIn() { BusyReads = 1 };
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // The installer reports the error on the console, so the output is captured here. The
            // finally block puts the console back even if a call throws.
            Console.SetOut(output);
            try
            {
                Call(exe, type, "AddToolBoxItems", @"C:\lib\Briderix.PowerTCP.Ftp.Trial.dll", toolbox.Dte);
                Call(exe, type, "AddToolBoxItems", @"C:\lib\Briderix.PowerWEB.Zoom.dll", toolbox.Dte);
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("Error adding Toolbox item: The IDE is busy", output.ToString());
            // The first assembly got no tab. The second ran with the window list readable again
            // and got its tab.
            Assert.Equal(new[] { "PowerWEB" }, toolbox.Tabs.Select(t => t.Name));
        }

        [Theory]
        [InlineData("BridaTix10.exe", "Visual Studio 2002", "ERROR IN MAIN: Unmanaged activation is not supported")]
        [InlineData("BridaTix11.exe", "Visual Studio 2003", "ERROR IN MAIN: Unmanaged activation is not supported")]
        [InlineData("BridaTix20.exe", "Visual Studio 2005", "ERROR: Unmanaged activation is not supported")]
        public void EachInstallerRunsUpToVisualStudio(string exe, string ide, string failure)
        {
            // The registry keys give the installers products to find. Each run then gets as far as
            // activating the IDE, which fails here with the message given; the 20 installer uses a
            // shorter prefix for it.
            InstallProducts();
            var (exitCode, output) = RunFromBin(exe);

            Assert.StartsWith(ide + " Toolbox Installation", output);
            Assert.Contains(failure, output);
        }
    }
}
