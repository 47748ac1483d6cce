using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// The repository's bin/ folder, a fresh machine registry (Mono's, under a folder of the
    /// tests') and a way to run the built programs as their users do.
    /// </summary>
    static class TestEnvironment
    {
        public const string AssemblyFolders = @"SOFTWARE\Microsoft\.NETFramework\AssemblyFolders";
        public const string VisualStudio = @"SOFTWARE\Microsoft\VisualStudio";

        public static readonly string Root = FindRoot();
        public static readonly string Bin = Path.Combine(Root, "bin");

        static TestEnvironment()
        {
            // Mono keeps the machine hive under this folder; it is read at the first registry use.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder("registry"));
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Security.slnx")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        /// <summary>A new empty folder under the system's temp folder.</summary>
        public static string NewFolder(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "security-tests", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Removes the keys that the programs read from the machine hive.</summary>
        public static void ClearRegistry()
        {
            foreach (string key in new[] { AssemblyFolders, VisualStudio })
            {
                if (Registry.LocalMachine.OpenSubKey(key) != null)
                    Registry.LocalMachine.DeleteSubKeyTree(key);
                Registry.LocalMachine.CreateSubKey(key).Close();
            }
        }

        public static void SetValue(string key, string name, string value)
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
                k.SetValue(name, value);
        }

        /// <summary>An assembly file under the given name in folder (a copy of a real assembly).</summary>
        public static string AddAssembly(string folder, string fileName)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, fileName);
            File.Copy(typeof(EllaRix.MainDialog).Assembly.Location, path, true);
            return path;
        }

        /// <summary>Runs a program of bin/ under Mono from bin/, as EllaRix starts it.</summary>
        public static (int ExitCode, string Output) RunFromBin(string exe, string arguments = "")
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, exe) + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                WorkingDirectory = Bin,
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (p.ExitCode, output);
            }
        }

        /// <summary>
        /// Writes executables under the given names into folder that append their name, arguments
        /// and working folder to the returned log, one line a run.
        /// </summary>
        public static string WriteRecorders(string folder, params string[] names)
        {
            string log = Path.Combine(NewFolder("recorder"), "runs.log");
            File.WriteAllText(log, "");
            foreach (string name in names)
            {
                string path = Path.Combine(folder, name);
                // One write a run, so that runs at the same time don't mix their lines.
                File.WriteAllText(path, "#!/bin/sh\nline=$(basename \"$0\")\n" +
                    "for a in \"$@\"; do line=\"$line [$a]\"; done\n" +
                    "echo \"$line @ $(pwd)\" >> '" + log + "'\n");
                Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            }
            return log;
        }

        public static void RemoveRecorders(string folder, params string[] names)
        {
            foreach (string name in names)
                File.Delete(Path.Combine(folder, name));
        }
    }
}
