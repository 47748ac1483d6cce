/*
 * Holds two tables that are shared across the whole process through static fields.
 */
using System.Web;
using System.ComponentModel.Design;
using System.Collections;
using System.Resources;
using System.Drawing.Design;
using System.Security.Permissions;
using System.Web.UI;
using System.Web.Caching;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace LiveControls {
  internal class LicenseRegistry{
    /// <summary>
    /// Both fields start null until some code assigns them.
    /// </summary>
    internal static Hashtable ResourceTypes;
    internal static Hashtable LicenseTable;
  }
}
