/*
 * A property's description for the designer's property grid, given as a key of the library's
 * Strings resource (Desc_*) and looked up the first time it is read.
 */
using System;
using System.ComponentModel;

namespace Briderix.PowerWEB.FileUpload
{
	[AttributeUsage(AttributeTargets.All)]
	internal sealed class BriderixDescriptionAttribute : DescriptionAttribute
	{
		private bool localized = false;

		public BriderixDescriptionAttribute(string key) : base(key)
		{
		}

		public override string Description
		{
			get
			{
				if (!localized)
				{
					localized = true;
					DescriptionValue = FileUploadHelpers.ResourceHelper.GetLocalizedString(base.Description);
				}
				return base.Description;
			}
		}
	}
}
