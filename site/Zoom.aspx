<%@ Page Language="C#" %>
<%@ Register TagPrefix="pw" Namespace="Briderix.PowerWEB.Zoom" Assembly="Briderix.PowerWEB.Zoom" %>
<!DOCTYPE html>
<html>
<head><title>Zoom</title></head>
<body>
  <form id="form1" runat="server">
    <pw:Zoom id="Zoom1" runat="server" SourceImage="images/sample.png" Width="480" Height="360" />
  </form>
</body>
</html>
