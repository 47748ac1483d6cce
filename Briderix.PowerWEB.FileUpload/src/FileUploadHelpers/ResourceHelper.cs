/*
 * Looks up localized messages from the component's string resources and checks enum arguments,
 * throwing InvalidEnumArgumentException for values the enum does not allow.
 */
using System;
using System.ComponentModel;
using System.Resources;
using System.Globalization;

namespace FileUploadHelpers {
/// <summary>
/// Contains utility functions for looking up localized messages and doing simple
/// argument checking of method inputs.
/// </summary>
internal class ResourceHelper
{
    #region Code to lookup exception messages
    internal static string GetLocalizedString(string E)
    {
        try
        {
            return ResourceHelper.resourceManager.GetString(E, CultureInfo.CurrentCulture);
        }
        catch
        {
            // Any failure during the lookup falls back to the key itself, so the caller still gets
            // some text.
            return E;
        }
    }

    private static ResourceManager resourceManager = new ResourceManager("Briderix.PowerWEB.FileUpload.Strings",
                                                            typeof(ResourceHelper).Assembly);
    #endregion

    #region Code to do the actual argument checks

    internal ResourceHelper()
    {
    }

    internal static void ValidateEnumValue(string name, Enum value)
    {
        Array values = Enum.GetValues(value.GetType());
        bool found = false;
        if(value.GetType().GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0)
        {
            // Flags enums accept any combination of defined bits. With values 1, 2 and 4 the bits
            // is 7, so 5 passes because 5 & ~7 is 0, while 8 fails.
            int sum = 0;
            foreach(int i in values)
            {
                sum |= i;
            }
            int invert = ~sum;
            if( (invert & Convert.ToInt32(value)) == 0)
            {
                found = true;
            }
        }
        else
        {
            // Other enums must equal one defined value exactly, which is found by a linear search.
            foreach(int i in values)
            {
                if(i == Convert.ToInt32(value))
                {
                    found = true;
                    break;
                }
            }
        }
        if (!found)
        {
            // The exception reports the argument name, the integer value and the enum type.
            throw new InvalidEnumArgumentException(name, Convert.ToInt32(value), value.GetType());
        }

    }

    #endregion
}
}
