<%@ Page Language="C#" Inherits="logout" %>
<html>
<head runat="server"><title>Log out</title></head>
<body>
<form runat="server">
<p>You are logged out. <a href="Default.aspx">Log in again</a></p>
</form>
</body>
</html>
