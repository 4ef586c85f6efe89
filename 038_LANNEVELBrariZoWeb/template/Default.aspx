<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Forums</title></head>
<body>
<form id="form1" runat="server">
<p><a href="Search.aspx">Search</a> | <a href="Users/Login.aspx">Log in</a></p>
<h1>Forums</h1>
<bz:NewsgroupList ID="Forums" runat="server" />
</form>
</body>
</html>
