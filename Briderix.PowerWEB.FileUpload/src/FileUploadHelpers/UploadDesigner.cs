/*
 * Registers the upload control's HTTP modules in the web application's configuration file when the
 * control is put on a design surface, and declares two event-argument types and the control's
 * designer. UploadControlDesigner.Initialize calls WebConfigInstaller.RegisterHttpModules. That
 * method first finds the web application folder through the designer's services, then loads the
 * configuration as XML. It then adds, replaces or keeps the CallbackManager and FileUploadModule
 * entries under system.web/httpModules. Every failure along this path is swallowed, so a designer
 * that cannot find or write the file still loads the control.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using FileUploadHelpers;


#region WebConfigInstaller

namespace FileUploadHelpers
{
	internal class WebConfigInstaller
	{
		/// <summary>
		/// Sets up (and if needed adds) configuration to the ASP.NET project
		/// this control resides in.
		/// </summary>
		/// <param name="component"></param>
		internal static void RegisterHttpModules(IComponent component)
		{
			// This outer catch swallows every exception, including the one thrown when no Visual
			// Studio automation type is found, so registration never stops the designer from
			// initializing.
			try
			{
				string strWebAppPath = string.Empty;

				// Load all loaded assemblies one at a time, and evaluate
				// those that start with "EnvDTE"
				System.Reflection.Assembly[] assemblies =
					AppDomain.CurrentDomain.GetAssemblies();

				string dteAssemblyName = string.Empty;
				Type dteType = null;
				// Walks the loaded assemblies and stops at the first EnvDTE assembly that exposes
				// the DTE type; that Type is later used both as the service key and as the target
				// of reflective InvokeMember calls.
				foreach(System.Reflection.Assembly assembly in assemblies)
				{
					if(assembly.FullName.StartsWith("EnvDTE"))
					{
						dteAssemblyName = assembly.FullName;
						dteType = assembly.GetType("EnvDTE.DTE");
						if(dteType != null)
							break;
					}
				}

				// Guard against failing to get a type for the VS.NET description
				string dteTypeName = "EnvDTE.DTE, " + dteAssemblyName;
				// The message built here is never shown, because the outer catch discards it; the
				// throw only ends registration early.
				if(dteType == null)
				throw new ApplicationException(ResourceHelper.GetLocalizedString("UnableToGetType") +
					" '" + dteTypeName + "'.");

				// Grab the VS.NET instance
				object oVsInstance = null;

				// First route: any failure here, such as System.Design not loading or the
				// IWebApplication service being absent, drops into the catch below and switches to
				// the DTE route.
				try  //vs 2005+, grab the site by the IWebApplication interface
				{
					System.Reflection.Assembly webAssembly =
						System.Reflection.Assembly.LoadWithPartialName("System.Design");
					Type interfaceType = webAssembly.GetType(
						"System.Web.UI.Design.IWebApplication");

					object oService = ((IServiceProvider) component.Site).GetService(interfaceType);
					oService.GetType().GetInterface("IWebApplication").GetMethod(
						"GetProjectItemFromUrl");

					// open the project's web configuration
					System.Reflection.MethodInfo openWebConfiguration =
						oService.GetType().GetInterface(
						"IWebApplication").GetMethod("OpenWebConfiguration");
					// OpenWebConfiguration is invoked reflectively with true, and only the
					// FilePath of the returned configuration object is used.
					object webConfiguration =
						openWebConfiguration.Invoke(oService, new object[]{true});
					strWebAppPath = (string)webConfiguration.GetType().GetProperty("FilePath").GetValue(
						webConfiguration, null);
					// Strips the 10-character file name, so "C:\Site\web.config" becomes
					// "C:\Site\", leaving just the folder.
					if(strWebAppPath.ToLower().EndsWith("web.config"))
					{
						strWebAppPath =
							strWebAppPath.Substring(
							0, strWebAppPath.Length-10);
					}
				}
				catch  //default to 2003+, where it is available by default
				{
					// The DTE service is fetched only when the first route threw, so the
					// project-property lookup below runs only on that path and only while
					// strWebAppPath is still empty.
					oVsInstance = ((IServiceProvider) component.Site).GetService(dteType);
				}

				// Only continue if we did find an Instance of some flavor
				if (null != oVsInstance && string.Empty == strWebAppPath)
				{
					// Set up arguments for the invocation helper
					System.Reflection.BindingFlags
						flags = System.Reflection.BindingFlags.GetProperty |
						System.Reflection.BindingFlags.DeclaredOnly |
						System.Reflection.BindingFlags.Instance |
						System.Reflection.BindingFlags.Public;

					// Get the active projects of the solution
					object oActiveProjects = dteType.InvokeMember(
						"ActiveSolutionProjects", flags, null, oVsInstance, null);

					if(null != oActiveProjects)
					{
						// Array.GetValue(0) takes the first active solution project; the rest of
						// the selection is ignored.
						object oProject = oActiveProjects.GetType().InvokeMember(
							"GetValue",
							System.Reflection.BindingFlags.InvokeMethod,
							null, oActiveProjects, new object[]{0});

						// Touch the project's automation object
						try
						{
							// Reading the project's Object property is attempted only for its side
							// effect; any failure is ignored so the property lookup below still
							// runs.
							oProject.GetType().InvokeMember(
								"Object",
								System.Reflection.BindingFlags.GetProperty,
								null, oProject, null);
						}
						catch
						{
						}

						if(null != oProject)
						{
							// Get the properties of the project
							object oProperties = oProject.GetType().InvokeMember(
								"Properties",
								System.Reflection.BindingFlags.GetProperty,
								null, oProject, null);

							if(null != oProperties)
							{
								// Properties.Item("FullPath") yields a property object whose Value
								// holds the project folder path.
								object oItem =
									oProperties.GetType().InvokeMember("Item",
									System.Reflection.BindingFlags.InvokeMethod,
									null, oProperties, new object[] {"FullPath"});

								if(null != oItem)
								{
									strWebAppPath =
										(string) oItem.GetType().InvokeMember(
										"Value",
										System.Reflection.BindingFlags.GetProperty,
										null, oItem, null);
								}
							}
						}
					}
				}

				// Verify we got something close to a valid path
				if(strWebAppPath.Length>0)
				{
					// Guarantees exactly one separator before the file name, whichever route
					// produced the folder.
					if(!strWebAppPath.EndsWith("\\"))
						strWebAppPath += "\\";
				
					string webConfig = strWebAppPath + "Web.Config";
				
					string assemblyFullName =
						System.Reflection.Assembly.GetExecutingAssembly().FullName;
					string assemblyNoVer =
						assemblyFullName.Split(new char [] {','})[0];
					// The namespace of the module types is the assembly's simple name without its
					// edition suffix: "A.B.Trial" gives "A.B", and "A.B.Free" gives "A.B" through
					// the second replace.
					string typeNamespace = assemblyNoVer.Replace(".Trial", "");
					if(assemblyNoVer.EndsWith(".Free"))
						typeNamespace = assemblyNoVer.Replace(".Free", "");
				
					try
					{
						// ensure the config exists
						System.IO.FileInfo fi = new System.IO.FileInfo(webConfig);
						// A missing file is created holding only an empty configuration root, so
						// the XML load below always has a document element to work with.
						if(!fi.Exists)
						{
							System.IO.StreamWriter sw = new System.IO.StreamWriter(webConfig);
							sw.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration/>");

							sw.Close();
						}

						System.Xml.XmlDocument doc = new
							System.Xml.XmlDocument();
						bool bFoundChange = false;

						doc.Load(webConfig);

						// ensure the setting exists in the config
						System.Xml.XmlElement rootElem =
							doc.DocumentElement;
				
						System.Xml.XmlNamespaceManager nsmgr =
							new System.Xml.XmlNamespaceManager(doc.NameTable);
						// The ns1 prefix is bound to whatever namespace the root element uses, so
						// the XPath queries below find children declared in that same namespace.
						nsmgr.AddNamespace("ns1", rootElem.NamespaceURI);
				
						// ensure system.web node exists to add HTTP modules to
						System.Xml.XmlElement systemWebElement =
							(System.Xml.XmlElement)rootElem.SelectSingleNode(
							"ns1:system.web",
							nsmgr);
						// New elements are created in the root's namespace so later ns1-prefixed
						// lookups can find them.
						if(null==systemWebElement)
							systemWebElement =
								(System.Xml.XmlElement)doc.DocumentElement.AppendChild(
								doc.CreateElement(null, "system.web",
								rootElem.NamespaceURI));

						// add or change the callback manager module if needed
						System.Xml.XmlElement elem = null;

						// With assembly "A.B.Trial" this gives "A.B.CallbackManager,A.B.Trial",
						// which is the exact type string written and searched for.
						string desiredType =
							typeNamespace + ".CallbackManager," + assemblyNoVer;

						System.Xml.XmlElement httpModules =
							(System.Xml.XmlElement)systemWebElement.
							SelectSingleNode("ns1:httpModules", nsmgr);

						bool addCallbackManager = true;

						if(httpModules==null)
							httpModules = (System.Xml.XmlElement)systemWebElement.
								AppendChild(
								doc.CreateElement(null, "httpModules",
								rootElem.NamespaceURI));
						else
						{
							// Finds existing CallbackManager entries whose type begins with the
							// fixed prefix. Each one is removed unless it points at the running
							// assembly.
							System.Xml.XmlNodeList existingModules =
								httpModules.SelectNodes(
								"ns1:add[@name='CallbackManager' and starts-with(@type,'Briderix.PowerWEB')]",
								nsmgr);

							ArrayList typesToRemove = new ArrayList();

							foreach(System.Xml.XmlNode extantModule in existingModules)
								typesToRemove.Add(((System.Xml.XmlElement)extantModule).GetAttribute("type"));

							foreach(System.Xml.XmlNode extantModule in existingModules)
							{
								string existingType =
									((System.Xml.XmlElement)extantModule).GetAttribute("type");

								// Takes the assembly part after the first comma, trimmed and
								// lower-cased: "X.CallbackManager, A.B.Trial" gives "a.b.trial";
								// a type that names no assembly gives "".
								string[] typeParts = existingType.Split(new char[]{','});
								string existingAssembly =
									typeParts.Length > 1 ? typeParts[1].Trim().ToLower() : "";

								string thisAssembly =
									System.Reflection.Assembly.GetExecutingAssembly(
									).GetName().Name.ToLower();

								// An entry already naming this assembly is kept untouched and
								// suppresses adding a new one; every other matching entry stays in
								// the removal list.
								if(thisAssembly==existingAssembly)
								{
									addCallbackManager = false;
									typesToRemove.Remove(existingType);
								}
							}

							// Each outdated entry is located again by its exact type attribute and
							// removed, which marks the document as changed.
							foreach(string typeToRemove in typesToRemove)
							{
								httpModules.RemoveChild(
									httpModules.SelectSingleNode(
									"ns1:add[@type='" +
									typeToRemove + "']",
									nsmgr)
									);

								// Note that we pulled and will update from disk
								bFoundChange = true;
							}
						}
				
						if(addCallbackManager)
						{
							// Verify that elem is available in the appropriate 
							// node to manipulate it
							elem = (System.Xml.XmlElement)httpModules.
								SelectSingleNode(
								"ns1:add[@type='" + desiredType + "']",
								nsmgr);
				
							// The CallbackManager entry is appended after any existing modules
							// only if no entry with the exact desired type is already present.
							if(null==elem)
							{
								// If we did not find the desired httpmodule, add
								// it in where it should be
								elem = (System.Xml.XmlElement)
									httpModules.AppendChild(
									doc.CreateElement(
									"add", httpModules.NamespaceURI));
								elem.SetAttribute("name", "CallbackManager");
								elem.SetAttribute("type", desiredType);

								// Note that we pulled and will update from disk
								bFoundChange = true;
							}
						}


						// FileUploadModule is added only when no entry with that name and prefix
						// exists and no entry carries the bare fixed type checked next.
						System.Xml.XmlNode existingUploadModule = httpModules.
							SelectSingleNode(
							"ns1:add[@name='FileUploadModule' and starts-with(@type,'Briderix.PowerWEB')]",
							nsmgr);

						if(null==existingUploadModule)
						{
							elem = (System.Xml.XmlElement)httpModules.
								SelectSingleNode(
								"ns1:add[@type='Briderix.PowerWEB.FileUpload.FileUploadModule']",
								nsmgr);

							if(null==elem)
							{
								desiredType =
									typeNamespace + ".FileUploadModule," + assemblyNoVer;

								System.Xml.XmlElement newModule =
									doc.CreateElement(
									"add", httpModules.NamespaceURI);

								// The new entry goes first in httpModules, ahead of any existing
								// modules, or is appended when the list is empty.
								if (0 == httpModules.ChildNodes.Count)
									newModule = (System.Xml.XmlElement) httpModules.AppendChild(newModule);
								else
									newModule = (System.Xml.XmlElement) httpModules.InsertBefore(
										newModule, httpModules.FirstChild);

								newModule.SetAttribute("name", "FileUploadModule");
								newModule.SetAttribute("type", desiredType);

								// Note that we pulled and will update from disk
								bFoundChange = true;
							}
						}

						// save to the project
						if(bFoundChange)
							doc.Save(webConfig);
					}
					catch(Exception)
					{
					}
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Lower-cases the whole name, then upper-cases the first letter of each dot-separated
		/// segment: "ab.cD.x" becomes "Ab.Cd.X".
		/// </summary>
		internal static string ToDottedPascalCase(string typeName)
		{
			// ns1x.ns2x.ns3x.ns4.ClassName becomes Ns1x.Ns2x.Ns3x.Ns4.Classname
			typeName = typeName.ToLower();

			string[] segments = typeName.Split('.');
			System.Text.StringBuilder returnValue = new System.Text.StringBuilder();

			for(int i=0;i<segments.Length;i++)
			{
				// Empty segments, as in "a..b", add nothing but still keep their dots, giving
				// "A..B".
				if(segments[i].Length>=1)
				{
					returnValue.Append(segments[i].Substring(0,1).ToUpper());
					returnValue.Append(segments[i].Substring(1, segments[i].Length-1));
				}
				if(i<segments.Length-1)
					returnValue.Append(".");
			}

			return returnValue.ToString();
		}
	}
}
#endregion

namespace Briderix.PowerWEB.FileUpload
{
	/// <summary>
	/// Carries a key code and the Alt, Control and Shift modifier states for a key event; all are
	/// settable after construction.
	/// </summary>
	public class KeyEventArgs : EventArgs
	{
		private bool _alt = false;
		private bool _control = false;
		/// <summary>
		/// The parameterless constructor leaves -1 as the key code, which no real key code set
		/// through the other constructor would normally use.
		/// </summary>
		private int _keyCode = -1;
		private bool _shift = false;

		public KeyEventArgs () {}

		public KeyEventArgs (int keyCode, bool alt, bool control, bool shift)
		{
			_keyCode = keyCode;
			_alt = alt;
			_control = control;
			_shift = shift;
		}

		public bool Alt
		{
			get {return _alt;}
			set {_alt = value;}
		}

		public bool Control
		{
			get {return _control;}
			set {_control = value;}
		}

		public int KeyCode
		{
			get {return _keyCode;}
			set {_keyCode = value;}
		}

		public bool Shift
		{
			get {return _shift;}
			set {_shift = value;}
		}
	}
}
namespace Briderix.PowerWEB.FileUpload
{
	public class LocationEventArgs : EventArgs
	{
		/// <summary>
		/// Both coordinates default to Unit.Empty when the parameterless constructor is used.
		/// </summary>
		private System.Web.UI.WebControls.Unit _x = System.Web.UI.WebControls.Unit.Empty;
		private System.Web.UI.WebControls.Unit _y = System.Web.UI.WebControls.Unit.Empty;

		public LocationEventArgs () {}

		public LocationEventArgs (System.Web.UI.WebControls.Unit x, System.Web.UI.WebControls.Unit y)
		{
			_x = x;
			_y = y;
		}

		public System.Web.UI.WebControls.Unit X
		{
			get {return _x;}
			set {_x = value;}
		}

		public System.Web.UI.WebControls.Unit Y
		{
			get {return _y;}
			set {_y = value;}
		}
	}
}
namespace FileUploadHelpers
{
	/// <summary>
	/// The upload control's designer; the control also writes its markup when it renders with no
	/// HTTP context.
	/// </summary>
	internal class UploadDesigner : Designers.UploadControlDesigner
	{
		/// <summary>
		/// The picker as the page shows it: the text box (when shown) and, beside it, the browse
		/// button drawn as its ButtonType says.
		/// </summary>
		internal static string RenderDesignTimeHtml(Briderix.PowerWEB.FileUpload.Upload upload)
		{
			string left = "0px";
			string html = "<div style=\"position:relative;width:" + upload.Width + ";height:" + upload.Height + ";\">";
			if (upload.ShowTextBox)
			{
				html += "<input type=\"text\" style=\"position:absolute;top:0px;left:0px;" + PostBackHelpers.BuildStyleCss(upload.TextBoxStyle) + "\" />";
				left = (upload.Width.Value - upload.ButtonStyle.Width.Value) + "px";
			}
			string style = "position:absolute;top:0px;left:" + left + ";" + PostBackHelpers.BuildStyleCss(upload.ButtonStyle);
			if (upload.ButtonType == Briderix.PowerWEB.FileUpload.ButtonType.ImageButton)
				html += "<img src=\"" + upload.ButtonImageUrl + "\" style=\"" + style + "\" />";
			else if (upload.ButtonType == Briderix.PowerWEB.FileUpload.ButtonType.Link)
				html += "<a href=\"#\" style=\"" + style + "\">" + upload.Text + "</a>";
			else
				html += "<input type=\"button\" value=\"" + upload.Text + "\" style=\"" + style + "\" />";
			return html + "</div>";
		}
	}
}

namespace Designers
{
	/// <summary>
	/// Designer class for the upload control.
	/// </summary>

	internal class UploadControlDesigner : System.Web.UI.Design.ControlDesigner 
	{
		/// <summary>
		/// Rejects non-controls before touching the configuration. Module registration runs before
		/// base initialization, and its failures are already swallowed, so they cannot block
		/// initialization.
		/// </summary>
		public override void Initialize(IComponent component) 
		{
			// Only web controls can be designed by this designer.
			if(!(component is System.Web.UI.Control))
			{
				throw new ArgumentException(ResourceHelper.GetLocalizedString("ComponentMustBeControl"),
					"component");
			}

			WebConfigInstaller.RegisterHttpModules(component);
			
			base.Initialize(component);
		}

		/// <summary>
		/// Shows the full exception text in the placeholder, turning CRLF pairs into HTML line
		/// breaks so the stack trace stays readable.
		/// </summary>
		protected override string GetErrorDesignTimeHtml(Exception e)
		{
			return CreatePlaceHolderDesignTimeHtml(
				e.ToString().Replace("\r\n", "<br>"));
		}

		/// <summary>
		/// Specifies whether or not the control can be resized in the designer.
		/// </summary>
		public override bool AllowResize 
		{
			get {return true;}
		}

		/// <summary>
		/// Enables the control to implement its own rendering that's not dependent 
		/// on the browser output.
		/// </summary>
		public override bool DesignTimeHtmlRequiresLoadComplete 
		{
			get {return true;}
		}
	}
}
