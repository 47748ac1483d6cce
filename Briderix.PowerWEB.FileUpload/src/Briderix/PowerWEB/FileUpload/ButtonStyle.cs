using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Briderix.PowerWEB.FileUpload
{
	///<summary>Base class for button HTML styles.</summary>
	public class ButtonStyle : Style
	{
		///<exclude />		
		public ButtonStyle()
		{
		}

		///<summary>
		/// Gets or sets the CSS Class name.
		///</summary>
		[Browsable( false )]
		public string CssClass
		{
			get
			{
				return null;
			}
			set
			{
			}
		}
	}
}
