/*
 * The trial licence provider that both control libraries derive from; 008 compiles this file too.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Web;


namespace FileUploadHelpers
{
	/// <summary>
	/// LicenseProvider implementation for the trial edition. It grants
	/// design time licenses and time limited runtime licenses.
	/// </summary>
	internal abstract class LicenseProviderBase : System.ComponentModel.LicenseProvider
	{
		#region Basic License Text
		private const string WARNING_BASIC = @"***IMPORTANT***
Any time you make changes to the licenses in your project, you MUST REBUILD (not Build or Start!) the PROJECT (not the Solution!) that contains the reference to the licensed DLL, or the changes will not be built into the application. 

Within Visual Studio 2005 or later, you MUST right-click the licenses.licx file and select 'Rebuild Runtime Licenses'.";

		private const string NOTE_TO_VB6 = @"Also, please be aware that any Project that ultimately references a Briderix DLL must also include a licenses.licx file, and be compiled on a licensed machine.  This includes, for example, an executable that references a class library, that in turn references a Briderix DLL.";

		private const string SUPPORT_LINE = @"

Please contact Briderix (www.briderix.example or 555.010.0100) for support or to license this product.";

		private const string WARNING_CONFUSION = @"

Note: If you believe you are getting this trial in error, be sure to Rebuild (not Build
or Start!) your Project (not Solution!).";
		#endregion
	
		private const string MSG_DESIGNTIME_SPLASH = @"This dll is not licensed for development.

Please contact Briderix support (briderix.example or 555.010.0100).";

		/// <summary>
		/// Holds the resolved trial-start ticks for the whole AppDomain once first read, so later
		/// license requests skip the key lookup.
		/// </summary>
		internal static string TrialStartTicks = string.Empty;
		/// <summary>
		/// Copy of the last design-time key, used as a fallback when the license context has no
		/// saved key.
		/// </summary>
		internal static string SavedLicenseKey = null;
		/// <summary>
		/// Set after the first script alert so each AppDomain writes at most one alert into a
		/// response.
		/// </summary>
		internal static bool NagShown = false;

		/// <summary>
		/// Null until GetAppDerivedLicense has run once; afterwards it holds the deserialized key
		/// table, or an empty table when none was found.
		/// </summary>
		internal Hashtable LicenseCache;

		protected abstract string ProductName();
		protected abstract string ProductNumber();
		protected abstract string LicXString();
		protected abstract Type GetLicenseClassType();

		public override License GetLicense(LicenseContext context, Type type,
			object instance, bool allowExceptions)
		{
			// Design-time requests always get a fresh license; every other usage mode goes through
			// the trial-age check.
			if(context.UsageMode == LicenseUsageMode.Designtime)
				return BuildDesignTimeLicense(context, type, instance, allowExceptions);
			else
				return BuildTrialLicense(context, type, instance, allowExceptions);
		}

		/// <summary>
		/// True only when the current request has both Request and Response, which is when a script
		/// alert can be written into the page.
		/// </summary>
		private bool HasHttpContext()
		{
			HttpContext oContext = System.Web.HttpContext.Current;

			if(null!=oContext && null!=oContext.Request &&
				null!=oContext.Response)
				return true;

			return false;
		}

		/// <summary>
		/// Writes a javascript alert upon first requested page so long as we have HttpContext.Current
		/// </summary>
		private static void IssueNagMessage(string strMessage)
		{
			HttpContext oContext = System.Web.HttpContext.Current;

			// Return early if we cannot resolve the current HttpContext
			if(null==oContext||null==oContext.Response)
				return;

			// Return early if already displayed
			if(NagShown)
				return;

			// Escapes single quotes and turns each line break (CRLF or LF, as the message holds
			// them) into two-character sequences, so the message fits inside a single-quoted
			// JavaScript string.
			oContext.Response.Write(
				"<script type=\"text/javascript\">alert('" +
				strMessage.Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n") +
				"');</script>");

			// Remember that the message was shown
			NagShown = true;
		}

		private License BuildDesignTimeLicense(LicenseContext context, Type type,
			object instance, bool allowExceptions)
		{
			// The current tick count becomes the license key; because every design-time request
			// stores a new value, rebuilding moves the trial start forward.
			string text1 = System.DateTime.Now.Ticks.ToString();
			context.SetSavedLicenseKey(this.GetLicenseClassType(), text1);
			SavedLicenseKey = text1;
				
			string designTimeMessage = @"Applications built with trial Software will operate for 7 days, with a nag screen after 3 days. You may rebuild your project to extend the trial period.

Please contact Briderix (www.briderix.example or 555.010.0100) for support or to license this product.";

			#region trial License agreement when not running via ASP.NET
			// Issue the design time message
			if(GetDesignerHitchhikeStatusFlag())
			{
				// Within ASP.NET the message is injected into the page; elsewhere a message box is
				// used, which IssueMessageBox shows only when the registry key can be opened.
				if(HasHttpContext())
					IssueNagMessage(TrialCaption + "\r\n" + designTimeMessage);
				else
					IssueMessageBox(TrialCaption, designTimeMessage, false);
			}
			#endregion

			return new FileUploadLicense(text1);
		}

		/// <summary>
		/// Builds the runtime license, which is valid for 7 days after the
		/// application was built.
		/// </summary>
		/// <param name="context">A LicenseContext telling us (among other things) our licensing mode.</param>
		/// <param name="type">The type of class that is being licensed.</param>
		/// <param name="oInstance">The object being licensed.</param>
		/// <param name="strbAllowExceptions">Whether or not the .NET license requesting object is allowed to elect to have an exception thrown</param>
		/// <returns>The license, or null if the trial has expired or no license was found</returns>
		private License BuildTrialLicense(LicenseContext context, Type type,
			object oInstance, bool strbAllowExceptions)
		{
			// Only the first request looks up the key. A null key returns null without caching, so
			// the next request searches again.
			if(TrialStartTicks == string.Empty)
			{
				string licenseString = this.GetLicenseKeyString(context,
					this.GetLicenseClassType(), oInstance, strbAllowExceptions);

				if(licenseString == null)
					return null;

				TrialStartTicks = licenseString;
			}

			// The key is parsed back as a tick count using the invariant culture, matching how
			// design time produced it.
			DateTime dtStart = new DateTime(
				System.Convert.ToInt64(TrialStartTicks,
				System.Globalization.CultureInfo.InvariantCulture));

			TimeSpan tsElapsed = System.DateTime.Now.Subtract(dtStart);

			string LicenseErrorMessage;

			// Uses whole elapsed days: 7 days 23 hours still counts as 7 and passes, 8 days
			// expires, and a start in the future also expires. The expiry box is shown without the
			// rate-limit check.
			if(tsElapsed.Days > 7 || tsElapsed.Days < 0)
			{
				LicenseErrorMessage = @"Your trial has expired. You may rebuild your project to extend the trial period.

Please contact Briderix (www.briderix.example or 555.010.0100) for support or to license this product.";

				IssueMessageBox(TrialCaption, LicenseErrorMessage, true);

				if(strbAllowExceptions)
					throw new LicenseException(type, oInstance, LicenseErrorMessage);

				return null;
			}

			// Offer up a warning on apps that will expire on 4th through 6th days
			if (tsElapsed.Days > 2)
			{
				string strDays;

				// Warnings cover whole days 3 through 7: day 3 reads "in 4 days", day 5 reads "in
				// 2 days", day 6 reads "tomorrow", and day 7 reads "today".
				if (tsElapsed.Days == 7)
					strDays = "today";
				else if(tsElapsed.Days == 6)
					strDays = "tomorrow";
				else
					strDays = "in " + (7 - tsElapsed.Days).ToString(
						CultureInfo.InvariantCulture) + " days";

				LicenseErrorMessage = @"Your trial will expire " + strDays
					+ ". You may rebuild your project to extend the trial period."
					+ @"

Please contact Briderix (www.briderix.example or 555.010.0100) for support or to license this product.";

				// Let ASP.NET runtimes get it first
				if(GetDesignerHitchhikeStatusFlag())
				{
					// The warning is rate-limited by the registry timestamp before choosing
					// between a script alert and a message box.
					if(HasHttpContext())
					{
						IssueNagMessage(TrialCaption + "\r\n" +
							LicenseErrorMessage);
					}
					else
					{
						IssueMessageBox(TrialCaption, LicenseErrorMessage, false);
					}
				}
			}

			// A valid license keeps the same start ticks, so every instance in the AppDomain
			// shares one trial window.
			return new FileUploadLicense(TrialStartTicks);
		}
		
		/// <summary>
		/// Uses CreateSubKey at each level, so the key path is created when missing. Any failure,
		/// such as lacking rights to HKLM, yields null, which callers treat as having no registry
		/// access.
		/// </summary>
		private RegistryKey OpenHKLMKey()
		{
			RegistryKey adobe;
			RegistryKey adobeLicense;

			try
			{
				//Open SOFTWARE registry node
				RegistryKey softwareKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE");

				adobe = softwareKey.CreateSubKey("Briderix");
				RegistryKey adobePDFReader = adobe.CreateSubKey("PowerTCP");
				adobeLicense = adobePDFReader.CreateSubKey("License");
			}
			catch
			{
				// Return null to indicate an inability to open registry
				return null;
			}

			return adobeLicense;
		}

		/// <summary>
		/// Gets the design license for this product from the license area of the registry
		/// </summary>
		/// <returns>The license, or null if none is found</returns>
		protected virtual string GetDesignLicense()
		{
			string strlicense;
			string ProductName2 = ProductName();

			// Drops a fixed nine-character prefix from the product name before using it as the
			// registry value name.
			if(ProductName2.StartsWith("PowerTCP "))
				ProductName2 = ProductName2.Substring(9);

			strlicense = ReadRegistryValue(ProductName2);

			// A registry value counts only if KeyValidator.IsKeyValid accepts it and it begins
			// with this product's number.
			if(KeyValidator.IsKeyValid(strlicense)
				&& strlicense.StartsWith(ProductNumber()))
				return strlicense;

			return null;
		}

		// Returns the "license" for a specific object
		private string GetLicenseKeyString(LicenseContext context, Type type,
			object instance, bool bAllowExceptions)
		{
			string strLicense1 = null;

			// First try the license saved in the license context
			strLicense1 = context.GetSavedLicenseKey(
				this.GetLicenseClassType(), null);

			// The lookup order is the context's saved key, then the static design-time copy, then
			// the application's embedded or configured licenses data.
			if(null == strLicense1 && null != LicenseProviderBase.SavedLicenseKey)
				strLicense1 = LicenseProviderBase.SavedLicenseKey;

			// Fall back to grabbing it from the application's licenses resource
			if(null == strLicense1)
				strLicense1 = GetAppDerivedLicense(
					this.GetLicenseClassType(), null);

			// If it is still null then we apparently don't have a license
			// Throw or return as specified by the calling parameters
			if(null == strLicense1)
			{
				// The error text embeds LicXString so the user sees the exact line to add; it is
				// thrown only when the caller allows exceptions.
				string strLicenseErrorMessage = @"This product has not been added to the Project's licenses.licx file.  If your Project does not have a licenses.licx file already, you must create a text file named ""licenses.licx"" and add it to your PROJECT (not the Solution).  <continued...>"

+ @"

You must then add the following line to the file:
" + this.LicXString()

+ @"

If the project already contains a licenses.licx, simply append this line to the file.  For more information, please see the ""Creating the Licenses.licx File"" page in the Online Help.  

***IMPORTANT***
Any time you make changes to the licenses in your project, you MUST REBUILD (not Build or Start!) the PROJECT (not the Solution!) that contains the reference to the licensed DLL, or the changes will not be built into the application. 

Within Visual Studio 2005 or later, you MUST right-click the licenses.licx file and select 'Rebuild Runtime Licenses'.

Also, please be aware that any Project that ultimately references a Briderix DLL must also include a licenses.licx file, and be compiled on a licensed machine.  This includes, for example, an executable that references a class library, that in turn references a Briderix DLL.";

				if(bAllowExceptions)
					throw new LicenseException(type, instance, strLicenseErrorMessage);

				return null;
			}

			return strLicense1;
		}
	
		private string TrialCaption
		{
			get {return ProductName() + " (Trial)";}
		}

		#region IssueMessageBox
		// These are for design and runtimes in local/intranet zones
		private void IssueMessageBox(string Caption, string Message,
			bool IsIssueError)
		{
			// Message boxes appear only when the registry license key can be opened; otherwise the
			// message is dropped silently.
			if(null != OpenHKLMKey())
			{
				MessageBox.Show(Message, Caption, MessageBoxButtons.OK,
					IsIssueError ? MessageBoxIcon.Error :
					MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1,
					MessageBoxOptions.DefaultDesktopOnly);
			}
		}
		#endregion

		/// <summary>
		/// Returns the first non-null value found under the license key. It checks the current user
		/// first, then the machine, then the 32-bit redirected machine view, and treats any access
		/// error as not found.
		/// </summary>
		protected string ReadRegistryValue(string oNodeName)
		{
			// This will just try to get license info from wherever it can get it
			RegistryKey oKey = null;

			// First try HKCU
			try
			{
				oKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
					@"SOFTWARE\Briderix\PowerTCP\License");
				if(null != oKey)
				{
					object oReturnValue = oKey.GetValue(oNodeName);
					if(null != oReturnValue)
						return oReturnValue.ToString();
				}
			}
			catch
			{
				oKey = null;
			}

			// Then try HKLM if HKCU fails
			try
			{
				oKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
					@"SOFTWARE\Briderix\PowerTCP\License");
				if(null != oKey)
				{
					object oReturnValue = oKey.GetValue(oNodeName);
					if(null != oReturnValue)
						return oReturnValue.ToString();
				}
			}
			catch
			{
				oKey = null;
			}

			// Then if it cannot be found in the native bitness data
			// such as above, look at the redirected data for 32bit under
			// 64bitness
			try
			{
				oKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
					@"SOFTWARE\Wow6432Node\Briderix\PowerTCP\License");
				if(null != oKey)
				{
					object oReturnValue = oKey.GetValue(oNodeName);
					if(null != oReturnValue)
						return oReturnValue.ToString();
				}
			}
			catch
			{
				oKey = null;
			}

			return null;
		}

		private bool GetDesignerHitchhikeStatusFlag()
		{
			// Returns false only when the last message was issued less than 45 minutes ago; every
			// time it returns true with registry access, it records the current time. Without
			// registry access it always returns true.
			RegistryKey HKLMKey = OpenHKLMKey();
			if(HKLMKey != null)
			{
				// issue the nag message windows at some interval
				object lastNag = HKLMKey.GetValue("LastNag");

				if((lastNag != null)
					&& (lastNag.ToString().StartsWith("N-")))
				{
					DateTime then =
						new DateTime(
							long.Parse(
							lastNag.ToString().Substring(2),
							CultureInfo.InvariantCulture));

					// Example: a stored "N-" stamp at 10:00 suppresses a call at 10:30, while a
					// call at 10:50, or one whose clock reads earlier than the stamp, lets the
					// message through and re-stamps.
					if(System.DateTime.Now.Ticks <
						then.AddMinutes(45).Ticks)
					{
						if(System.DateTime.Now.Ticks > then.Ticks)
							return false;
					}
				}
				// set the "last nag" to now
				HKLMKey.SetValue("LastNag", "N-" +
					System.DateTime.Now.Ticks.ToString(
					CultureInfo.InvariantCulture));

				// The key is closed only on this path, after the new stamp is written.
				HKLMKey.Close();
			}

			return true;
		}

		/// <summary>
		/// Loads the license keys from the application's licenses resource
		/// (or from the license file named in the AppDomain setup) once, and
		/// looks up the license for the given type.
		/// </summary>
		/// <param name="oType">The type we are trying to provision a license for</param>
		/// <param name="oAssembly">The assembly; null if you just want the app as set up</param>
		/// <returns>An app derived license, or null if we cannot find one.</returns>
		private string GetAppDerivedLicense(Type oType, Assembly oAssembly)
		{
			// The search runs only while LicenseCache is null. Afterwards it is at least an empty
			// table, so a failed search is not repeated.
			if(null == LicenseCache)
			{
				Uri oUri = null;

				// We try for the license file from the AppDomain Information
				if(null == oAssembly)
				{
					string strApplicationFileName =
						AppDomain.CurrentDomain.SetupInformation.LicenseFile;

					FileIOPermission oPermission =
						new FileIOPermission(PermissionState.Unrestricted);

					oPermission.Assert();

					string strApplicationBaseDirectory;
					try
					{
						strApplicationBaseDirectory =
							AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
					}
					finally
					{
						CodeAccessPermission.RevertAssert();
					}

					// The configured license file name is resolved against the application base,
					// giving an absolute file or web URI for the last stage.
					if(null != strApplicationFileName &&
						null != strApplicationBaseDirectory)
						oUri = new Uri(new Uri(strApplicationBaseDirectory),
							strApplicationFileName);
				}

				// Without a license file, look in the assemblies' resources
				if(null == oUri && null == oAssembly)
				{
					// Find the EntryAssembly
					oAssembly = Assembly.GetEntryAssembly();

					// If EntryAssembly could not be found then
					// we will try to look through the loaded assemblies
					// for some sign of an app with a ".licenses" file
					if(null == oAssembly)
					{
						foreach(Assembly oAssemblyLoop in
							AppDomain.CurrentDomain.GetAssemblies())
						{
							// Dynamic AssemblyBuilder instances are skipped, since their code base
							// cannot be turned into a file name.
							if(!(oAssemblyLoop is AssemblyBuilder))
							{
								// Given assembly, pick out the assembly
								// name and support .licenses
								string strAssemblyName = new Uri(oAssemblyLoop.EscapedCodeBase).LocalPath;
								
								// Replace the one like this with a new FileInfo
								string fileName = (new FileInfo(strAssemblyName)).Name;
								
								// Strip out path stuff
								strAssemblyName = fileName;
							
								// Derive the licenses file from a the result
								Stream strm = oAssemblyLoop.GetManifestResourceStream(
									strAssemblyName + ".licenses");

								// Fall back to a case insensitive search
								if(null == strm)
									strm = this.GetResourceStreamIgnoreCase(
									oAssemblyLoop, strAssemblyName + ".licenses");

								// Next set of logic - if the stream is not
								// null we load it up into the LicenseKey
								// Hashtable above
								if(null != strm)
								{
									// The stream's embedded name must equal the upper-cased file
									// name, for example "APP.EXE", or ReadLicenseKeyStream leaves
									// the cache unset.
									ReadLicenseKeyStream(strm, strAssemblyName.
										ToUpper(CultureInfo.InvariantCulture));

									// Now we try for the license
									if(null != LicenseCache && HasKey(oType))
									{
										// We found one, break out and let the
										// following logic deal with it from
										// here
										break;
									}
								}
							}
						}
					}
					else  //EntryAssembly was found
					{
						// Given assembly, pick out the assembly
						// name and support .licenses
						string strAssemblyName =
							new Uri(oAssembly.EscapedCodeBase).LocalPath;
						
						// Replace the one like this with a new FileInfo
						string fileName = (new FileInfo(strAssemblyName)).Name;
						
						// Strip out path stuff
						strAssemblyName = fileName;
							
						// Derive the licenses file from a the result
						string strDot = strAssemblyName + ".licenses";
						Stream strm = oAssembly.GetManifestResourceStream(strDot);

						// Fall back to a case insensitive search
						if(null == strm)
						{
							string strDots = null;

							foreach(string strLicense in
								oAssembly.GetManifestResourceNames())
							{
								if(0 == CultureInfo.InvariantCulture.CompareInfo
									.Compare(strLicense, strDot,
									CompareOptions.IgnoreCase))
								{
									strDots = strLicense;
									break;
								}
							}

							if(null != strDots)
								strm = oAssembly.GetManifestResourceStream(strDots);
						}

						// Next set of logic - if the stream is not
						// null we load it up into the LicenseKey
						// Hashtable above
						if(null != strm)
						{
							string strKey = strAssemblyName.ToUpper(
								CultureInfo.InvariantCulture);
								
							ReadLicenseKeyStream(strm, strKey);
						}
					}
				}

				// Next stage: read the license file named in the AppDomain setup
				if(null != oUri && null == LicenseCache)
				{
					// Reached only when the assembly stages set no cache. The key name is the
					// license file's last segment without its extension, so "app.licenses" must
					// carry "APP".
					Stream strm = GetStreamForAppDomainLicense(oUri);

					if(null != strm)
					{
						string[] segments = oUri.Segments;
						String appDomainSegmentLast = segments[segments.Length - 1];
						// Cuts at the last dot, so "my.app.licenses" gives "my.app".
						String appDomainSegmentLastNoExt = appDomainSegmentLast.Substring(
							0, appDomainSegmentLast.LastIndexOf("."));

						ReadLicenseKeyStream(strm, appDomainSegmentLastNoExt.
							ToUpper(CultureInfo.InvariantCulture));
					}
				}

				// Actually initialize the list of keys
				if(null == LicenseCache)
					LicenseCache = new Hashtable();
			}

			// We should now have a populated license keys list
			return GetReface(oType);
		}

		/// <summary>
		/// Returns the stream of the first resource matching the name while ignoring case, or tries
		/// the given name unchanged when none matches.
		/// </summary>
		private Stream GetResourceStreamIgnoreCase(
			Assembly oResourceAssembly, string strResourceName)
		{
			CompareInfo oCompareInfo =
				CultureInfo.InvariantCulture.CompareInfo;

			// Setup compare info and compare options - we also fall thru
			string[] aryResources = oResourceAssembly.GetManifestResourceNames();
			foreach(string ResourceSearch in aryResources)
			{
				// Normal match
				if(0 == oCompareInfo.Compare(ResourceSearch, strResourceName,
					CompareOptions.IgnoreCase))
				{
					strResourceName = ResourceSearch;
					break;
				}
			}

			return oResourceAssembly.GetManifestResourceStream(strResourceName);
		}
	 
		/// <summary>
		/// Expects the serialized form to be an object array whose first element is the upper-cased
		/// assembly name and whose second is the key table. Anything else leaves LicenseCache
		/// unchanged.
		/// </summary>
		internal void ReadLicenseKeyStream(Stream strmLicenseKeys, string strAssemblyName)
		{
			// Use the scheme from the MS KB for loading "secure" license schemes
			IFormatter oFormatter = new BinaryFormatter();

			// Only allow serialization while reading the stream
			new SecurityPermission(SecurityPermissionFlag.SerializationFormatter).PermitOnly();

			// We asserted the security permissions while reading the stream to initialize the app domain
			new SecurityPermission(SecurityPermissionFlag.SerializationFormatter).Assert();

			object oLicenseKeys;
			try
			{
				oLicenseKeys = oFormatter.Deserialize(strmLicenseKeys);
			}
			finally
			{
				// Both stack modifiers set above are reverted even if deserialization throws, so
				// they do not outlive this call.
				CodeAccessPermission.RevertAssert();
				CodeAccessPermission.RevertPermitOnly();
			}

			// Test the object is actually an object array first
			if(oLicenseKeys is Object[])
			{
				Object[] aryObjects = (Object[]) oLicenseKeys;
				// The name check is an exact, case-sensitive string comparison, which is why
				// callers upper-case the name with the invariant culture first.
				if(aryObjects[0] is String && ((String)aryObjects[0]) == strAssemblyName)
				{
					LicenseCache = (Hashtable) aryObjects[1];
				}
			}
		}

		/// <summary>
		/// Looks up the cached license for a type, ignoring the version
		/// information of the key.
		/// </summary>
		/// <param name="keyName">the name of the license</param>
		/// <returns>The license, or null if none is found</returns>
		private string GetReface(Type keyName)
		{
			// Compares keys with their version removed, so a key stored for another build version
			// still matches. When no key matches, the full assembly-qualified name is looked up,
			// and the Hashtable returns null if it is absent.
			String ExactKeyName = ReAndReDeType(keyName.AssemblyQualifiedName);
			String Assemb = keyName.AssemblyQualifiedName;

			// Setup KeyName and look at the keys to find the right one
			foreach(Object ObjectKey in LicenseCache.Keys)
			{
				String KeyObject = ObjectKey as String;
				if (null != KeyObject)
				{
					KeyObject = ReAndReDeType(KeyObject);
					if(KeyObject.Equals(ExactKeyName))
					{
						Assemb = ObjectKey as String;
						break;
					}
				}
			}

			return (string) LicenseCache[Assemb];
		}


		private String ReAndReDeType(String AssemblyName)
		{
			// Find whether we are a string with version info (and if we are a 
			// string in the first place), and strip it out.  Also, remove the 
			// space if we do find .Version.
			//
			int VersionLocation = AssemblyName.IndexOf("Version=");
			if (-1 == VersionLocation)
				return AssemblyName;

			// Subtract two characters (the ", ") to solve the double
			// comma issue after these strings are reassembled
			int VersionLocationEnd = AssemblyName.IndexOf(',', VersionLocation + 1);

			if(-1 == VersionLocationEnd)
			{
				// When the version is the last part, the preceding ", " goes too: "A, Version=1.0"
				// becomes "A".
				VersionLocation -= 2;
				return AssemblyName.Substring(0, VersionLocation);
			}
			else
			{
				// 2 is the length of ", "
				VersionLocationEnd += 2;
				// The removed span runs from "Version=" through the comma and the following space,
				// so no doubled comma is left.
				String ReturnValue = AssemblyName.Remove(VersionLocation, 
					VersionLocationEnd - VersionLocation);
				
				return ReturnValue;
			}
		}


		#region GetStreamForAppDomainLicense
		private static Stream GetStreamForAppDomainLicense(Uri url)
		{
			Stream strm = null;

			// We need permission to get at this as it could be ARBITRARY far
			// away.
			PermissionSet permSet =
				new PermissionSet(PermissionState.Unrestricted);

			permSet.Assert();
			try
			{
				// Use WebClient, as File approach is only for MyComputer zone
				WebClient client = new System.Net.WebClient();
				// WebClient opens both file and web URIs. Any failure is swallowed, so the caller
				// gets null and carries on without this source.
				strm = client.OpenRead(url.ToString());
			}
			#region Trial and Tester Specific
			catch(Exception)
			{
				// File not found or other security issue
			}
			#endregion Trial and Tester Specific
			finally
			{
				CodeAccessPermission.RevertAssert();
			}
			return strm;
		}
		#endregion

		#region HasKey
		/// <summary>
		/// Uses the same version-insensitive comparison as GetReface, so the assembly search stops
		/// on the same kind of match the final lookup will find.
		/// </summary>
		private bool HasKey(Type keyName)
		{
			String KeyToCompareMe = ReAndReDeType(keyName.AssemblyQualifiedName);
		
			// Setup KeyName and look at the keys to find the right one
			foreach(Object ObjectKey in LicenseCache.Keys) 
			{
				String KeyObject = ObjectKey as String;
				if (null != KeyObject)
				{
					KeyObject = ReAndReDeType(KeyObject);
					if(KeyObject.Equals(KeyToCompareMe))
					{
						return true;
					}
				}
			}
		
			return false;
		}
		#endregion

	}
}
