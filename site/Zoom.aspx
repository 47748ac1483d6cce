<%@ Page Language="C#" %>
<%@ Register TagPrefix="pw" Namespace="Briderix.PowerWEB.Zoom" Assembly="Briderix.PowerWEB.Zoom.Trial" %>
<script runat="server">
void Page_Load(object sender, EventArgs e)
{
    // Kept in the view state, which the CallbackManager keeps on the server for this page.
    if (!IsPostBack)
        Shown.Text = "First shown at " + DateTime.Now.ToString("HH:mm:ss.fff");
}

void Zoom1_LocationClick(object sender, LocationEventArgs e)
{
    Clicked.Text = "Clicked at " + e.X.Value + ", " + e.Y.Value + " of the image";
}
</script>
<!DOCTYPE html>
<html>
<head><title>Zoom</title></head>
<body>
  <form id="form1" runat="server">
    <pw:Zoom id="Zoom1" runat="server" SourceImage="images/sample.png" Width="480" Height="360" OnLocationClick="Zoom1_LocationClick" />
    <p><asp:Label id="Shown" runat="server" /></p>
    <p><asp:Label id="Clicked" runat="server" /> <asp:Button id="Refresh" runat="server" Text="Refresh" /></p>
  </form>
</body>
</html>
