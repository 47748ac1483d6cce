/*
 * Tests the main dialog's Merge, Remove and Toolbox buttons, and a product row's two links, by
 * calling their private handlers through reflection. Install fills a fresh registry and temp
 * folders with three components and four Visual Studio keys. Click writes shell-script recorders
 * into the dialog's startup folder, runs one handler on a new dialog, deletes the recorders and
 * returns the lines they logged. Each test compares those lines, in the form "name [arg]... @
 * folder", with the programs, arguments and working folders it expects. Every dialog test calls
 * Install first, so the registry never carries keys over from an earlier test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EllaRix;
using Xunit;
using static Security.Tests.TestEnvironment;

namespace Security.Tests
{
    /// <summary>
    /// The main dialog's buttons and links, driven through its own handlers on a fixture registry.
    /// EllaRix starts its helpers from its own folder, so recorders stand there for them.
    /// </summary>
    public class EllaRixTests
    {
        /// <summary>
        /// These are the only names that get a recorder; a helper the dialog tries to start under
        /// any other name has no program to run.
        /// </summary>
        static readonly string[] Helpers = { "h2reg.exe", "helputil10.exe", "helputil11.exe", "helputil20.exe", "helputil35.exe", "BridaTix10.exe", "BridaTix11.exe", "BridaTix20.exe" };

        /// <summary>
        /// The real path of the one help ini; its folder is where h2reg is expected to run.
        /// </summary>
        string ftpHelp;
        /// <summary>The ini path as EllaRix builds it: the Help folder is joined with a backslash.</summary>
        string ftpHelpArgument;

        /// <summary>
        /// Three installed components, of which only the first has exactly one help ini; Visual
        /// Studio 7.1 and 9.0 installed, 8.0 with an empty InstallDir, 6.0 too old.
        /// </summary>
        void Install()
        {
            // Clearing first means only the keys set below decide which components and IDEs the
            // dialog finds.
            ClearRegistry();
            string products = NewFolder("products");
            AddAssembly(Path.Combine(products, "Ftp", "Bin"), "briderix.powertcp.ftp.dll");
            Directory.CreateDirectory(Path.Combine(products, "Ftp", "Help"));
            ftpHelp = Path.Combine(products, "Ftp", "Help", "ftphelp.ini");
            File.WriteAllText(ftpHelp, "[Reg_Namespace]\n");
            // The recorder logs each argument exactly as passed, so the expected text keeps the
            // backslash-then-slash mix.
            ftpHelpArgument = Path.Combine(products, "Ftp") + @"\Help/ftphelp.ini";
            AddAssembly(Path.Combine(products, "Zoom", "Bin"), "briderix.powerweb.zoom.dll");
            Directory.CreateDirectory(Path.Combine(products, "Zoom", "Help"));
            File.WriteAllText(Path.Combine(products, "Zoom", "Help", "zoomhelp.ini"), "");
            File.WriteAllText(Path.Combine(products, "Zoom", "Help", "zoomhelp2.ini"), "");
            AddAssembly(Path.Combine(products, "Snmp", "Bin"), "briderix.powersnmp.dll");
            SetValue(AssemblyFolders + @"\Briderix.PowerTCP.Ftp", "", Path.Combine(products, "Ftp", "Bin"));
            SetValue(AssemblyFolders + @"\Briderix.PowerWEB.Zoom", "", Path.Combine(products, "Zoom", "Bin"));
            SetValue(AssemblyFolders + @"\Briderix.PowerSNMP", "", Path.Combine(products, "Snmp", "Bin"));
            // The tests expect runs only for 7.1 and 9.0 (helputil11 and helputil35, and
            // BridaTix11 for the toolbox); the empty 8.0 key and the 6.0 key start nothing.
            SetValue(VisualStudio + @"\7.1", "InstallDir", "/vs71");
            SetValue(VisualStudio + @"\9.0", "InstallDir", "/vs9");
            SetValue(VisualStudio + @"\8.0", "InstallDir", "");
            SetValue(VisualStudio + @"\6.0", "InstallDir", "/vs6");
        }

        static string[] Click(string handler, string[] recorders)
        {
            // The log starts empty and is read only after the handler has returned.
            string log = WriteRecorders(Application.StartupPath, recorders);
            try
            {
                // Each click gets a fresh dialog; the handler receives the dialog itself as sender
                // and empty event args, and the dialog is disposed before the recorders go.
                using (var dialog = new MainDialog())
                    typeof(MainDialog).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(dialog, new object[] { dialog, EventArgs.Empty });
            }
            finally
            {
                // Runs even if the handler throws, so no recorder scripts stay in the startup
                // folder for later tests.
                RemoveRecorders(Application.StartupPath, recorders);
            }
            return File.ReadAllLines(log);
        }

        [Fact]
        public void MergeRegistersTheOneHelpIniThenUpdatesEachInstalledIde()
        {
            Install();
            string[] runs = Click("cmdMerge_Click", Helpers);

            // h2reg must be the first run, and it runs in the ini's own folder, such as
            // .../products/Ftp/Help.
            Assert.Equal("h2reg.exe [-R] [cmdfile=" + ftpHelpArgument + "] @ " + Path.GetDirectoryName(ftpHelp), runs[0]);
            // The order of the IDE updates is not fixed, so they are sorted; both run from the
            // startup folder.
            Assert.Equal(new[] { "helputil11.exe @ " + Application.StartupPath, "helputil35.exe @ " + Application.StartupPath },
                runs.Skip(1).OrderBy(r => r));
        }

        [Fact]
        public void RemoveUnregistersTheHelpIniThenUpdatesEachInstalledIde()
        {
            Install();
            string[] runs = Click("cmdUnmergeAll_Click", Helpers);

            Assert.Equal("h2reg.exe [-U] [cmdfile=" + ftpHelpArgument + "] @ " + Path.GetDirectoryName(ftpHelp), runs[0]);
            // Only the program names are compared here, taken as the first word of each logged
            // line.
            Assert.Equal(new[] { "helputil11.exe", "helputil35.exe" }, runs.Skip(1).Select(r => r.Split(' ')[0]).OrderBy(r => r));
        }

        [Fact]
        public void InstallToolboxRunsEachIdesInstallerAndSkipsAMissingOne()
        {
            Install();
            // BridaTix35.exe has no program: its launch fails and the run goes on.
            string[] runs = Click("cmdToolbox_Click", Helpers);

            // A single line means that 8.0, 6.0 and the missing 9.0 installer start nothing else.
            Assert.Equal(new[] { "BridaTix11.exe @ " + Application.StartupPath }, runs);
        }

        [Fact]
        public void LinksOpenTheAssemblysFolderAndItsVersionHistory()
        {
            string folder = NewFolder("links");
            // The row label is expected to be "Zoom.Trial", taken from this file name.
            AddAssembly(folder, "Briderix.PowerWEB.Zoom.Trial.dll");
            string tools = NewFolder("path");
            string log = WriteRecorders(tools, "explorer.exe", "iexplore.exe");
            string path = Environment.GetEnvironmentVariable("PATH");
            // Puts the explorer and iexplore recorders first on PATH, with ":" as the separator,
            // so that the links' launches reach them.
            Environment.SetEnvironmentVariable("PATH", tools + ":" + path);
            try
            {
                var list = new Panel();
                // The constructor adds its row as the first control of list, which the next line
                // reads.
                new ProductPanel(list, Path.Combine(folder, "Briderix.PowerWEB.Zoom.Trial.dll"), new System.Drawing.Point(0, 0));
                var row = list.Controls[0].Controls;
                Assert.Equal("Zoom.Trial", row[0].Text);
                foreach (LinkLabel link in row.OfType<LinkLabel>())
                {
                    string handler = link.Text == "Locate" ? "Locate_LinkClicked" : "History_LinkClicked";
                    // The handler is picked by link text and invoked on a second ProductPanel made
                    // with the public three-argument constructor, with the link as sender and null
                    // event args.
                    typeof(ProductPanel).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(Activator.CreateInstance(typeof(ProductPanel), BindingFlags.Instance | BindingFlags.Public, null,
                            new object[] { new Panel(), new System.Drawing.Point(0, 0), "x" }, null), new object[] { link, null });
                }
                // The launches are not waited for, so this polls up to 50 times at 100 ms, about
                // five seconds, until two lines are logged.
                for (int i = 0; i < 50 && File.ReadAllLines(log).Length < 2; i++)
                    System.Threading.Thread.Sleep(100);
            }
            finally
            {
                // Restored in finally, so a failed assertion leaves PATH as it was.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // Only the part before " @ " is compared, because the launch folder is not checked;
            // the lines are sorted because their order can vary.
            Assert.Equal(new[] { "explorer.exe [" + folder + "]", "iexplore.exe [http://www.vendor.example/pwzm_relhist.aspx]" },
                File.ReadAllLines(log).Select(r => r.Substring(0, r.IndexOf(" @ "))).OrderBy(r => r));
        }
    }
}
