/*
 * Installs toolbox tabs through development environment automation. Main loops on
 * Shared.CheckProcess until it returns something other than Retry, and reports one specific
 * process-information failure as UAC blocking. It then collects assembly paths, starts the
 * environment by ProgID and calls Shared.DeleteBriderixTabs. Next it passes each path to
 * AddToolBoxItems, which finds or creates a tab named by Shared.GetTabName and adds the assembly's
 * components to it.
 */
using System;
using System.Runtime.InteropServices;

namespace BridaTix
{
	class MainClass
	{
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				Shared.ShowInfo("Visual Studio 2002");

				System.Windows.Forms.DialogResult answer = System.Windows.Forms.DialogResult.Retry;
				try
				{
					// Cancel ends the program without installing, and any result other than Retry
					// or Cancel proceeds.
					while (answer == System.Windows.Forms.DialogResult.Retry)
					{
						answer = Shared.CheckProcess();
						if (answer == System.Windows.Forms.DialogResult.Cancel)
							return;
					}
				}
				catch (System.Exception ex)
				{
					// The exception is matched by its exact message text, and any other exception
					// is rethrown to the outer handler.
					if (ex.Message == "Couldn't get process information from remote machine.")
					{
						System.Windows.Forms.MessageBox.Show(
							"This processed has failed due to UAC being enabled",
							"Toolbox Installation has failed",
							System.Windows.Forms.MessageBoxButtons.OK,
							System.Windows.Forms.MessageBoxIcon.Error);
						Environment.Exit(0);
					}
					else
						throw ex;
				}
				

				System.Collections.Specialized.StringCollection paths = Shared.GetAssemblyPaths(args.Length == 0 ? string.Empty : args[0]);

				// If the ProgID is not registered, t is null and the program installs nothing and
				// prints nothing.
				Type t = Type.GetTypeFromProgID("VisualStudio.DTE.7");
				if (t != null)
				{
					EnvDTE.DTE dte = (EnvDTE.DTE)Activator.CreateInstance(t, true);
					if (dte != null)
					{
						Shared.DeleteBriderixTabs(dte);
						foreach (string path in paths)
							AddToolBoxItems(path, dte);
					
						Console.WriteLine("Done.");
						System.Runtime.InteropServices.Marshal.ReleaseComObject(dte);
					}
				}
			}
			catch(System.Exception ex)
			{
				Console.WriteLine("ERROR IN MAIN: " + ex.Message);
				Console.ReadLine();
			}

			// Forces collection and finalization, then pauses five seconds before the process
			// exits.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			System.Threading.Thread.Sleep(5000);
		}

		static void AddToolBoxItems(string assemblyPath, EnvDTE.DTE dte)
		{
			string tabName = Shared.GetTabName(assemblyPath);
			// For example, "C:\lib\A.dll" gives "A.dll", and a path with no backslash stays whole
			// because -1 + 1 is 0.
			string fileName = assemblyPath.Substring(assemblyPath.LastIndexOf('\\') + 1);
			Console.WriteLine("Adding components from " + fileName  + " ...");

			EnvDTE.Windows windows;
			try { windows = dte.Windows; }
			// An object that is no DTEClass reports the first error, and the next assembly is tried.
			catch (System.Exception ex)
			{
				if (!(dte is EnvDTE.DTEClass dteclass)) { Console.WriteLine("Error adding Toolbox item: " + ex.Message); return; }
				windows = ((EnvDTE.DTE)dteclass).Windows;
			}

			try
			{
				EnvDTE.Window window = windows.Item("{B1E99781-AB81-11D0-B683-00AA00A3EE26}");
				EnvDTE.ToolBoxTabs tabs = ((EnvDTE.ToolBox)window.Object).ToolBoxTabs;
				EnvDTE.ToolBoxTab tab = null;
				// Item throws when no tab has this name, so the catch creates the tab.
				try { tab = tabs.Item(tabName); }
				catch { tab = tabs.Add(tabName); }
							
				// Ensure the properties window is shown when we activate the tab
				window.Visible = true;
				window.DTE.ExecuteCommand("View.PropertiesWindow", "");
				
				tab.Activate();
				// ToolBoxItems indexing is one-based.
				tab.ToolBoxItems.Item(1).Select();
				
				tab.ToolBoxItems.Add(tabName, assemblyPath, EnvDTE.vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
			}
			catch(System.Exception ex)
			{
				// A failure is only printed, so the loop in Main goes on to the remaining paths.
				Console.WriteLine("Error adding Toolbox item: " + ex.Message);
				Console.WriteLine("tabName: " + tabName);
				Console.WriteLine("assemblyPath: " + assemblyPath);
			}
		}
		
	}
}
