/*
 * Finds the folder of the web project that holds a component placed in the designer and makes sure
 * its Web.Config registers a CallbackManager HTTP module from this assembly. The folder is read
 * through reflection from the designer's web application service, or, when that fails, from the
 * automation model's active project. Missing elements are created, the file is saved only when an
 * entry is added, and every error is swallowed.
 */
namespace Briderix.PowerWEB.Installer
{
	#region References
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using System.Xml;
	#endregion

	/// <summary>
	/// Registers the callback manager HTTP module in the web project's configuration at design time.
	/// </summary>
	internal class WebConfigRegistrar
	{
		#region Constructors

		/// <summary>
		/// Basic constructor
		/// </summary>
		public WebConfigRegistrar()
		{
		}
		#endregion

		#region Methods

		/// <summary>
		/// Adds the CallbackManager module to the httpModules section of the project's Web.Config.
		/// </summary>
		/// <param name="component">The component being placed on the design surface.</param>
		internal static void RegisterCallbackManager(IComponent component)
		{
			try
			{
				string projectPath = string.Empty;
				string dteAssemblyName = string.Empty;
				Type dteType = null;

				// Keeps the first loaded assembly whose full name begins with EnvDTE and that
				// defines EnvDTE.DTE; assemblies that match the prefix but lack the type are
				// passed over.
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (assembly.FullName.StartsWith("EnvDTE"))
					{
						dteAssemblyName = assembly.FullName;
						dteType = assembly.GetType("EnvDTE.DTE");
						if (dteType != null)
						{
							break;
						}
					}
				}

				string dteTypeName = "EnvDTE.DTE, " + dteAssemblyName;
				// When nothing matched, the exception thrown here is caught by the outer handler,
				// so the method simply returns.
				if (dteType == null)
				{
					throw new ApplicationException(LiveControls.ResourceHelper.GetLocalizedString("UnableToGetType") + " '" + dteTypeName + "'.");
				}

				object dte = null;

				// Prefer the web application service; fall back to the automation model.
				try
				{
					Assembly designAssembly = Assembly.LoadWithPartialName("System.Design");
					Type webApplicationType = designAssembly.GetType("System.Web.UI.Design.IWebApplication");
					object webApplication = ((IServiceProvider)component.Site).GetService(webApplicationType);
					Type webApplicationInterface = webApplication.GetType().GetInterface("IWebApplication");
					MethodInfo openConfiguration = webApplicationInterface.GetMethod("OpenWebConfiguration");
					object configuration = openConfiguration.Invoke(webApplication, new object[] { true });
					projectPath = (string)configuration.GetType().GetProperty("FilePath").GetValue(configuration, null);
					if (projectPath.ToLower().EndsWith("web.config"))
					{
						// Strips the ten characters of "web.config", leaving the folder with its
						// trailing separator: "C:\Site\web.config" becomes "C:\Site\".
						projectPath = projectPath.Substring(0, projectPath.Length - 10);
					}
				}
				catch
				{
					// Any failure above lands here, and dte is set only on this path, so the
					// automation model is consulted only when the web application service could
					// not supply a path.
					dte = ((IServiceProvider)component.Site).GetService(dteType);
				}

				if (dte != null && projectPath == string.Empty)
				{
					BindingFlags propertyFlags = BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
					object projects = dteType.InvokeMember("ActiveSolutionProjects", propertyFlags, null, dte, null);
					if (projects != null)
					{
						object project = projects.GetType().InvokeMember("GetValue", BindingFlags.InvokeMethod, null, projects, new object[] { 0 });
						try
						{
							project.GetType().InvokeMember("Object", BindingFlags.GetProperty, null, project, null);
						}
						catch
						{
						}

						if (project != null)
						{
							object properties = project.GetType().InvokeMember("Properties", BindingFlags.GetProperty, null, project, null);
							if (properties != null)
							{
								object fullPath = properties.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, properties, new object[] { "FullPath" });
								if (fullPath != null)
								{
									projectPath = (string)fullPath.GetType().InvokeMember("Value", BindingFlags.GetProperty, null, fullPath, null);
								}
							}
						}
					}
				}

				// An empty path, when neither source yields one, leaves the configuration
				// untouched.
				if (projectPath.Length > 0)
				{
					if (!projectPath.EndsWith("\\"))
					{
						projectPath += "\\";
					}
					string configFile = projectPath + "Web.Config";

					// The simple name is the text before the first comma of the full assembly
					// name; baseNamespace drops ".Trial" or ".Free" from it, so "A.B.Trial" gives
					// the type "A.B.CallbackManager,A.B.Trial".
					string assemblyName = Assembly.GetExecutingAssembly().FullName.Split(new char[] { ',' })[0];
					string baseNamespace = assemblyName.Replace(".Trial", "");
					if (assemblyName.EndsWith(".Free"))
					{
						baseNamespace = assemblyName.Replace(".Free", "");
					}

					try
					{
						// A missing file is first written as a bare configuration root, so that
						// Load has a document to read.
						if (!new FileInfo(configFile).Exists)
						{
							StreamWriter writer = new StreamWriter(configFile);
							writer.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration/>");
							writer.Close();
						}

						XmlDocument document = new XmlDocument();
						// With no resolver, external references such as a DTD are not fetched
						// during loading.
						document.XmlResolver = null;
						bool modified = false;
						document.Load(configFile);

						XmlElement root = document.DocumentElement;
						XmlNamespaceManager namespaceManager = new XmlNamespaceManager(document.NameTable);
						// ns1 is bound to the root's namespace, and new elements are created in
						// that same namespace, so later queries find them.
						namespaceManager.AddNamespace("ns1", root.NamespaceURI);

						XmlElement systemWeb = (XmlElement)root.SelectSingleNode("ns1:system.web", namespaceManager);
						if (systemWeb == null)
						{
							systemWeb = (XmlElement)document.DocumentElement.AppendChild(document.CreateElement(null, "system.web", root.NamespaceURI));
						}

						string moduleType = baseNamespace + ".CallbackManager," + assemblyName;
						XmlElement httpModules = (XmlElement)systemWeb.SelectSingleNode("ns1:httpModules", namespaceManager);
						bool addModule = true;
						if (httpModules == null)
						{
							httpModules = (XmlElement)systemWeb.AppendChild(document.CreateElement(null, "httpModules", root.NamespaceURI));
						}
						else
						{
							// Any existing CallbackManager entry whose type starts with the
							// suite's namespace counts as registered, whatever its version or
							// edition, and prevents a second entry.
							XmlNodeList registered = httpModules.SelectNodes("ns1:add[@name='CallbackManager' and starts-with(@type,'Briderix.PowerWEB')]", namespaceManager);
							if (registered.Count > 0)
							{
								addModule = false;
							}
						}

						if (addModule)
						{
							// Adding is also skipped when an entry with exactly this type already
							// exists, whatever its name.
							XmlElement existing = (XmlElement)httpModules.SelectSingleNode("ns1:add[@type='" + moduleType + "']", namespaceManager);
							if (existing == null)
							{
								XmlElement addElement = (XmlElement)httpModules.AppendChild(document.CreateElement("add", httpModules.NamespaceURI));
								addElement.SetAttribute("name", "CallbackManager");
								addElement.SetAttribute("type", moduleType);
								modified = true;
							}
						}

						if (modified)
						{
							// Because the save happens only after an entry is added, an already
							// registered file is never rewritten.
							document.Save(configFile);
						}
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Capitalizes the first letter of each dot-separated part of a name.
		/// </summary>
		/// <param name="name">The name to convert.</param>
		/// <returns>The converted name.</returns>
		internal static string ToPascalCase(string name)
		{
			// Lowercases the whole name, then uppercases the first letter of each dot-separated
			// part: "my.WEB.app" becomes "My.Web.App", while "a..b" gives "A..B"; a null name
			// throws here.
			name = name.ToLower();
			string[] parts = name.Split(new char[] { '.' });
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < parts.Length; i++)
			{
				if (parts[i].Length >= 1)
				{
					builder.Append(parts[i].Substring(0, 1).ToUpper());
					builder.Append(parts[i].Substring(1, parts[i].Length - 1));
				}
				if (i < parts.Length - 1)
				{
					builder.Append(".");
				}
			}
			return builder.ToString();
		}
		#endregion
	}
}
