using System.Web.Configuration;

namespace FileUploadHelpers
{
	/// <exclude />	
	#region CssRule
	/// <exclude />	
	///<summary>
	/// Class used to order styles.
	///</summary>
	/// <exclude />	
	internal class CssRule
	{
		///<exclude />	
		private string selector = "";
		private string style = "";

		///<exclude />		
		///<exclude />		
		internal CssRule( string selector, string style )
		{
			this.selector = selector;
			this.style = style;
		}

		///<exclude />	
		///<summary>
		/// The CSS Selector string used to match against elements e.g. "#ctl00_UploadBtn".
		///</summary>
		///<exclude />		
		internal string Selector
		{
			get
			{
				return selector;
			}

			set
			{
				selector = value;
			}
		}

		///<exclude />		
		///<summary>
		/// The CSS style string to apply to matched elements.
		///</summary>
		///<exclude />		
		internal string Style
		{
			get
			{
				return style;
			}

			set
			{
				style = value;
			}
		}
	}
	#endregion
}
