/*
 * Styles the progress panel's status text. It adds a horizontal alignment stored in ViewState, and
 * redeclares Width so the designer shows a 100% default while still storing the value through the
 * base style.
 */
using System.Web.UI.WebControls;
using System.ComponentModel;

namespace Briderix.PowerWEB.FileUpload
{
	/// <summary>
	/// Style of the status text.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class StatusStyle : Style
	{
		public StatusStyle() : base() { }

		/// <summary>
		/// Sets the horizontal alignment of the status text.
		/// </summary>
		[DefaultValue(HorizontalAlign.NotSet), NotifyParentProperty(true)]
		public HorizontalAlign TextAlign
		{
			get
			{
				object x = ViewState["Caption_TextAlign"];
				// A missing key means never set and yields NotSet, matching the DefaultValue
				// attribute.
				if (x == null)
				{
					return HorizontalAlign.NotSet;
				}
				return (HorizontalAlign)x;
			}
			set { ViewState["Caption_TextAlign"] = value; }
		}

		/// <summary>
		/// Sets the width of the status text.
		/// </summary>
		[DefaultValue(typeof(Unit), "100%"), NotifyParentProperty(true)]
		public new Unit Width
		{
			// Passes straight through to the base Style; only the declared default differs.
			get { return base.Width; }
			set { base.Width = value; }
		}
	}
}
