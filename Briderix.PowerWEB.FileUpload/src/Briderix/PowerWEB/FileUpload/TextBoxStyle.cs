using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Briderix.PowerWEB.FileUpload
{
	///<summary>Base class for input textbox HTML styles.</summary>
	public class TextBoxStyle : Style
	{
		///<exclude />		
		public TextBoxStyle()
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
