<%@ Page Language="C#" %>
<%@ Register TagPrefix="pw" Namespace="Briderix.PowerWEB.FileUpload" Assembly="Briderix.PowerWEB.FileUpload.Trial" %>
<script runat="server">
void Page_Load(object sender, EventArgs e)
{
    Received.Text = (string)Session["Received"];
}

// Runs on the upload frame's post; the list is shown when the page posts back after the uploads.
void Manager_UploadComplete(object sender, EventArgs e)
{
    foreach (PostedFile file in Manager.PostedFiles)
        Session["Received"] = Session["Received"] + "Received " + file.FileName + " (" + file.FileSize + " bytes). ";
}
</script>
<!DOCTYPE html>
<html>
<head><title>Upload</title></head>
<body>
  <form id="form1" runat="server">
    <pw:UploadManager id="Manager" runat="server" SaveFolder="~/Uploads" OnUploadComplete="Manager_UploadComplete" />
    <p><pw:Upload id="Upload1" runat="server" /></p>
    <p><pw:Upload id="Upload2" runat="server" /></p>
    <pw:ProgressPanel id="Progress" runat="server" />
    <p><asp:Button id="Send" runat="server" Text="Upload" /></p>
    <p><asp:Label id="Received" runat="server" /></p>
  </form>
</body>
</html>
