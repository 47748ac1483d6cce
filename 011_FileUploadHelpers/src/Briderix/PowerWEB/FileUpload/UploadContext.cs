/*
 * The record of one upload, as the upload module keeps it; UploadPageWriter turns each of its file
 * entries into the PostedFile that the page's code receives.
 */
namespace Briderix.PowerWEB.FileUpload
{
	internal class UploadContext
	{
		/// <summary>One file of the upload: its names, where it was written, and its byte counts.</summary>
		internal class UploadFileInfo
		{
			internal string Id;
			internal string FileName;
			internal string TempFullName;
			internal string SavedFullName;
			internal long FileSize;
			internal long BytesUploaded;
			internal string ControlID;
			internal string ControlClientID;
		}
	}
}
