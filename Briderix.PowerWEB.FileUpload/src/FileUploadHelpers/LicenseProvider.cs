/*
 * Supplies component licenses for the trial edition through the .NET LicenseProvider model. At
 * design time it stamps the current clock ticks as the saved license key, which the build embeds
 * in the application's licenses resource. At run time the key is read back from the license
 * context, a static copy, or the application's serialized .licenses data, and is treated as the
 * trial start. Licenses fail after seven days, and warnings appear from day three. Messages go to
 * the page as a script alert when an HTTP context exists, or to a message box otherwise. A
 * registry timestamp limits how often these messages are issued.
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

/// <summary>
/// Fixes the product name, number and the Type under which the license key is saved and looked up.
/// Both saving and lookup use this same Type, so keys match across design and run time.
/// </summary>
internal abstract class FileUploadLicenseProvider : FileUploadHelpers.LicenseProviderBase
{
	protected override string ProductName()
	{
		return "PowerWEB File Upload for ASP.NET";
	}

	protected override string ProductNumber()
	{
		return "4310";
	}

	protected override Type GetLicenseClassType()
	{
		return typeof(FileUploadLicenseProvider);
	}
}


internal class UploadLicenseProvider : FileUploadLicenseProvider
{
	/// <summary>
	/// Builds the quoted licenses.licx line naming the control's type and its trial assembly; it
	/// appears only inside the missing-license error text.
	/// </summary>
	protected override string LicXString()
	{
		string returnValue =
			"Briderix.PowerWEB.FileUpload.Upload, Briderix.PowerWEB.FileUpload";

		returnValue += ".Trial'";

		return "'" + returnValue + "'";
	}	
}


internal class UploadManagerLicenseProvider : FileUploadLicenseProvider
{
	protected override string LicXString()
	{
		return "'Briderix.PowerWEB.FileUpload.UploadManager, Briderix.PowerWEB.FileUpload.Trial'";
	}
}


internal class OpenFileDialogLicenseProvider : FileUploadLicenseProvider
{
	protected override string LicXString()
	{
		return "'Briderix.PowerWEB.FileUpload.OpenFileDialog, Briderix.PowerWEB.FileUpload.Trial'";
	}
}
