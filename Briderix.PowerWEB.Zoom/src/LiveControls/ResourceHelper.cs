/*
 * Supplies localized strings from a shared resource manager, falling back to the key when the
 * lookup throws. It also checks enum arguments, throwing InvalidEnumArgumentException for
 * undeclared values, and defines a minimal License subclass that only carries a key.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;

namespace LiveControls
{
	internal class ResourceHelper
	{
		private static System.Resources.ResourceManager resourceManager = 
			new System.Resources.ResourceManager("Briderix.PowerWEB.Zoom.Strings", typeof(ResourceHelper).Assembly);

		internal ResourceHelper() {}

		internal static String GetLocalizedString(string key)
		{
			try
			{
				// GetString returns null for a missing key. Only an exception falls back to the
				// key itself.
				return resourceManager.GetString(key, CultureInfo.CurrentCulture);
			}
			catch
			{
				return key;
			}
		}

		internal static void ValidateEnumValue(string argumentName, Enum value)
		{
			Array values = Enum.GetValues(value.GetType());
			bool valid = false;
			
			// For flags enums, any combination of declared bits passes. With members 1, 2 and 4,
			// their bits make 7, so 6 is valid and 8 is not.
			if ( value.GetType().GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0 )
			{
				int allBits = 0;
				foreach (Int32 m in values)
				{
					allBits = allBits | m;
				}
				int unknownBits = ~allBits;
				if ((unknownBits & Convert.ToInt32(value)) == 0) valid = true;
			}
			else
			{
				// Non-flags enums accept only a value equal to a declared member.
				foreach ( Int32 m in values )
				{
					if( m == Convert.ToInt32(value) )
					{
						valid = true;
						break;
					}
				}
			}
			if(!valid)
				throw new InvalidEnumArgumentException(argumentName,Convert.ToInt32(value), value.GetType());
		}
	}

	internal class RuntimeLicense : License
	{
		private string licenseKey;
		internal RuntimeLicense(string key) { licenseKey = key; }
		public override string	LicenseKey	{	get { return licenseKey; }	}
		public override void	Dispose()	{				}
	}
}
