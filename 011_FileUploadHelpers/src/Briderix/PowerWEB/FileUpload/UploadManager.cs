/*
 * The page's upload coordinator, which every Upload and OpenFileDialog on the page finds by walking
 * the page's controls. It holds the settings that all uploads of the page share: how the browser
 * sends files, whether the upload frame is reached over https, and the folder that receives the
 * files, which travels with each upload in EncodedString.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web.UI;

namespace Briderix.PowerWEB.FileUpload
{
	[ToolboxData("<{0}:UploadManager runat=server></{0}:UploadManager>"), LicenseProvider(typeof(UploadManagerLicenseProvider))]
	public class UploadManager : Control
	{
		public UploadManager()
		{
			LicenseManager.Validate(typeof(UploadManager), this).Dispose();
		}

		/// <summary>How the browser sends the chosen files.</summary>
		[Category("Behavior"), DefaultValue(UploadType.IFrame)]
		public UploadType UploadType
		{
			get
			{
				object o = ViewState["UploadType"];
				return o == null ? UploadType.IFrame : (UploadType)o;
			}
			set { ViewState["UploadType"] = value; }
		}

		/// <summary>Whether the upload frame is loaded over https whatever the page's scheme.</summary>
		[Category("Behavior"), DefaultValue(false)]
		public bool ForceSSL
		{
			get
			{
				object o = ViewState["ForceSSL"];
				return o == null ? false : (bool)o;
			}
			set { ViewState["ForceSSL"] = value; }
		}

		/// <summary>The application's folder that receives the uploaded files.</summary>
		[Category("Behavior"), DefaultValue("~/Uploads")]
		public string SaveFolder
		{
			get
			{
				object o = ViewState["SaveFolder"];
				return o == null ? "~/Uploads" : (string)o;
			}
			set { ViewState["SaveFolder"] = value; }
		}

		/// <summary>
		/// The upload settings as the upload form carries them in its pwFileUploadData field: the
		/// save folder, base64-encoded so that any characters survive the form post.
		/// </summary>
		public string EncodedString
		{
			get { return Convert.ToBase64String(Encoding.UTF8.GetBytes(SaveFolder)); }
		}
	}
}
