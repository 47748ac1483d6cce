/*
 * Waits until Shared.CheckProcess stops returning Retry, then gets the assembly paths from the
 * optional first argument. It binds late to the automation object by ProgID and calls
 * Shared.DeleteBriderixTabs once. It then calls AddToolBoxItems for each path, which finds or creates
 * the tab named by Shared.GetTabName and adds the assembly to it. A failure with one assembly is
 * logged and the loop continues; any other failure ends in one logged message.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Threading;

using EnvDTE;

namespace BridaTix
{
	class MainClass
	{
		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				Shared.ShowInfo(@"Visual Studio 2003");
				DialogResult answer;
				try
				{
					answer = DialogResult.Retry;
					// Retry repeats the check, Cancel leaves Main at once and skips the final
					// pause, and any other answer goes on.
					while (answer == DialogResult.Retry)
					{
						answer = Shared.CheckProcess();
						if (answer == DialogResult.Cancel)
							return;
					}
				}
				catch (Exception e)
				{
					// Only this exact message leads to the UAC notice and exit; other exceptions
					// reach the outer handler, which logs them.
					if (e.Message == @"Couldn't get process information from remote machine.")
					{
						MessageBox.Show(@"This processed has failed due to UAC being enabled", @"Toolbox Installation has failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
						Environment.Exit(0);
					}
					else
						throw e;
				}

				// With no argument, an empty string is passed instead.
				StringCollection assembliesPath = Shared.GetAssemblyPaths(args.Length == 0 ? String.Empty : args[0]);

				// Get the type from its ProgID - late binding
				Type t = Type.GetTypeFromProgID(@"VisualStudio.DTE.7.1");
				// If the ProgID or the instance is missing, nothing is installed and "Done." is
				// not printed.
				if (t != null)
				{
					// Instantiate the DTE object.
					DTE dte = (DTE)Activator.CreateInstance(t, true);
					if (dte != null)
					{
						Shared.DeleteBriderixTabs(dte);

						foreach (string assemblyPath in assembliesPath)
							AddToolBoxItems(assemblyPath, dte);

						System.Runtime.InteropServices.Marshal.ReleaseComObject(dte);
						Console.WriteLine(@"Done.");
					}
				}
			}
			catch (Exception exception)
			{
				Console.WriteLine(@"ERROR IN MAIN: " + exception.Message);
			}
			// The cleanup and the five-second pause run on every path except Cancel and the UAC
			// exit.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			System.Threading.Thread.Sleep(5000);
		}

		private static void AddToolBoxItems(string assemblyPath, DTE dte)
		{
			string tabName = Shared.GetTabName(assemblyPath);
			string dllName = assemblyPath.Substring(assemblyPath.LastIndexOf('\\') + 1);
			Console.WriteLine(@"Adding components from " + dllName + @" ...");

			Windows windows;
			// If reading Windows throws, the DTEClass cast is tried instead; an object that is no
			// DTEClass reports the first error, and the next assembly is tried.
			try
			{
				windows = dte.Windows;
			}
			catch (Exception e)
			{
				if (!(dte is DTEClass dte2))
				{
					Console.WriteLine(@"Error adding Toolbox item: " + e.Message);
					return;
				}
				windows = ((DTE)dte2).Windows;
			}
			try
			{
				Window window = windows.Item(@"{B1E99781-AB81-11D0-B683-00AA00A3EE26}");
				ToolBoxTabs boxTabs = ((ToolBox)window.Object).ToolBoxTabs;
				ToolBoxTab tab = null;
				// Item throws when no tab has this name, so the catch creates the tab.
				try
				{
					tab = boxTabs.Item(tabName);
				}
				catch (Exception)
				{
					tab = boxTabs.Add(tabName);
				}
				window.Visible = true;
				window.DTE.ExecuteCommand(@"View.PropertiesWindow", "");
				tab.Activate();
				tab.ToolBoxItems.Item(1).Select();
				// The new item is named after the tab.
				tab.ToolBoxItems.Add(tabName, assemblyPath, vsToolBoxItemFormat.vsToolBoxItemFormatDotNETComponent);
			}
			catch (Exception e)
			{
				Console.WriteLine(@"Error adding Toolbox item: " + e.Message);
				Console.WriteLine(@"tabName: " + tabName);
				Console.WriteLine(@"assemblyPath: " + assemblyPath);
			}
		}
	}
}
