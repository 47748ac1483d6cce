/*
 * Builds the designer preview of a progress panel by marking the control as in design time and
 * rendering it into a string, which becomes the preview HTML.
 */
using System;
using System.Web.UI;
using System.IO;

using System.ComponentModel;
using System.Web.UI.Design;

using Briderix.PowerWEB.FileUpload;

namespace FileUploadHelpers {
    internal class ProgressPanelDesigner : Designers.UploadControlDesigner
    {
        public override string GetDesignTimeHtml()
        {
			ControlCollection controls = ((Control) Component).Controls;
            ProgressPanel aspControl = (ProgressPanel) Component;

			// This must be set before RenderControl so that the render sees the design-time flag.
			aspControl.isDesignTime = true;

			StringWriter  stringWriter=new StringWriter();
			HtmlTextWriter htmlTextWriter=new HtmlTextWriter(stringWriter);

			aspControl.RenderControl(htmlTextWriter);
			return stringWriter.ToString();

        }

    }
}
