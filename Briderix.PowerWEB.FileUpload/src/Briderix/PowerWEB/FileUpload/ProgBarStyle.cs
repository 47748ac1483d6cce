/*
 * Styles the progress bar. It adds a bar colour kept in a plain field, and redeclares BackColor so
 * the designer shows a Transparent default while the value is still stored by the base style.
 */
using System.Web.UI.WebControls;
using System.Drawing;
using System.ComponentModel;

namespace Briderix.PowerWEB.FileUpload
{
	/// <summary>
	/// Style of the progress bar.
	/// </summary>
	public class ProgBarStyle : Style
	{
		/// <summary>
		/// Kept in a field rather than in the style's ViewState.
		/// </summary>
		private Color barColor = Color.LightSteelBlue;

		public ProgBarStyle() : base() { }

		/// <summary>
		/// Sets the color of the progress bar.
		/// </summary>
		[DefaultValue(typeof(Color), "LightSteelBlue"), NotifyParentProperty(true), BriderixDescription("Desc_ProgressPanel_BarColor")]
		public Color BarColor
		{
			get { return this.barColor; }
			set { this.barColor = value; }
		}

		/// <summary>
		/// Sets the background color of the progress bar.
		/// </summary>
		[BriderixDescription("Desc_ProgressPanel_BarBackColor"), DefaultValue(typeof(Color), "Transparent"), NotifyParentProperty(true)]
		public new Color BackColor
		{
			get { return base.BackColor; }
			set { base.BackColor = value; }
		}
	}
}
