/*
 * Holds the settings of the progress panel's cancel button as an expandable style property.
 * Alignment and visibility are stored in the style's ViewState, so a missing entry falls back to a
 * default. The button text is kept in a plain field and falls back to a localized default string
 * when unset.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using FileUploadHelpers;

namespace Briderix.PowerWEB.FileUpload
{
	/// <summary>
	/// Summary description for CancelButtonStyle.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class CancelButtonStyle : Style
	{
		/// <summary>
		/// Null means never set, so Text returns the localized default. The field is kept outside
		/// the style's ViewState.
		/// </summary>
		private String cancelText=null;
		public CancelButtonStyle()	: base() {	}
		/// <summary>
		/// The style's state lives in the given StateBag, so settings written here land in the
		/// owner's bag.
		/// </summary>
		public CancelButtonStyle(StateBag bag) : base(bag) {	}

		/// <summary>
		/// Sets the alignment of the cancel button.
		/// </summary>
		[NotifyParentProperty(true), DefaultValue(typeof(Briderix.PowerWEB.FileUpload.ButtonAlign),"Center"), BriderixDescription("Desc_ProgressPanel_CancelAlignment")]
		public Briderix.PowerWEB.FileUpload.ButtonAlign ButtonAlign 
		{
			get 
			{
				object x = ViewState["CancelButtonAlign"];
				// A missing entry means never set, so the getter returns Center, matching the
				// DefaultValue attribute.
				if (x == null) 
				{
					return ButtonAlign.Center;
				}
				return (Briderix.PowerWEB.FileUpload.ButtonAlign)x;
			}
			set { ViewState["CancelButtonAlign"] = value; }
		}
		/// <summary>
		/// Sets the default cancel button text
		/// </summary>
		[DefaultValue("Cancel Upload"),NotifyParentProperty(true), BriderixDescription("Desc_ProgressPanel_CancelText")]
		public String Text
		{
			get 
			{
				if(this.cancelText == null)
				{
					return ResourceHelper.GetLocalizedString("ProgressPanel_CancelText_Default");
				}
				return this.cancelText;
			}
			set {this.cancelText = value;}
		}
		/// <summary>
		/// Sets visibility of the cancel button, default=true
		/// </summary>
		[NotifyParentProperty(true), DefaultValue(typeof(bool),"true"), BriderixDescription("Desc_ProgressPanel_CancelVisible")]
		public bool Visible
		{
			get 
			{
				object  x = ViewState["CancelButtonStyle_Visible"];
				// An unset entry counts as visible, so only an explicit false hides the button.
				return ((x==null) || (bool) x );
			}
			set { ViewState["CancelButtonStyle_Visible"] = value; }
		}

	}
}
