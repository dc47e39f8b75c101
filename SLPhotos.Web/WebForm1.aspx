<%@ Page Language="C#" Inherits="SLPhotos.Web.WebForm1" %>
<!DOCTYPE html>
<html>
<head><title>SLPhotos</title></head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
