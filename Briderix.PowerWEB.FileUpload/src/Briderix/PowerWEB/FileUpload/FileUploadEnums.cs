/*
 * The enum types that only this library declares: how files are sent, what the progress panel does
 * when an upload ends, and where and as what the panel's and the picker's buttons are drawn.
 */
namespace Briderix.PowerWEB.FileUpload
{
	/// <summary>How the browser sends the chosen files; only IFrame needs no plug-in.</summary>
	public enum UploadType
	{
		IFrame,
		Flash,
		Applet
	}

	/// <summary>What the progress panel does when an upload has completed.</summary>
	public enum CloseBehavior
	{
		/// <summary>The panel stays open.</summary>
		None,
		/// <summary>The panel closes by itself when the upload completes.</summary>
		CloseOnComplete,
		/// <summary>The panel shows a link with which the user closes it.</summary>
		ManualCloseOnComplete
	}

	/// <summary>The alignment of the cancel button; its name, lower-cased, is the CSS text-align.</summary>
	public enum ButtonAlign
	{
		Left,
		Center,
		Right
	}

	/// <summary>How a button of the controls is drawn.</summary>
	public enum ButtonType
	{
		PushButton,
		ImageButton,
		Link
	}
}
