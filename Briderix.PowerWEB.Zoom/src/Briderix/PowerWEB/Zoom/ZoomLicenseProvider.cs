/*
 * Supplies the product name, product number, license class type and licx entry string to the base
 * provider, which handles the actual licensing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Security.Permissions;
using System.Web.UI.WebControls;
using LiveControls;

namespace Briderix.PowerWEB.Zoom {
  internal class ZoomLicenseProvider : FileUploadHelpers.LicenseProviderBase {
    protected override String ProductName() { return "PowerWEB Zoom for ASP.NET"; }
    protected override String ProductNumber() { return "4210"; }
    protected override Type GetLicenseClassType() { return typeof(ZoomLicenseProvider); }
    protected override String LicXString() {
      String liceString = "'Briderix.PowerWEB.Zoom.Zoom, Briderix.PowerWEB.Zoom";
      liceString += ".Trial'";
      return liceString;
    }
  }
}
