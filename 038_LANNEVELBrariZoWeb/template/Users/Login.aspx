<%@ Page Language="C#" %>
<script runat="server">
  // The forms log-in page (web.config loginUrl). The membership provider logs the reader's
  // connection in with AUTHINFO, so the server's users and groups decide.
  protected void Page_Load(object sender, EventArgs e)
  {
    // Set by BrariZoSession when a logged-in reader's connection was refused.
    if (Request["BrariZoLoginExpired"] == "true")
    {
      Response.Cookies["BrariZoLoginExpired"].Value = "false";
      Response.Cookies["BrariZoLoginExpired"].Expires = DateTime.Now.AddYears(-30);
      Reason.Text = "Your login has expired - please log in again.";
    }
  }

  protected void LogIn_Click(object sender, EventArgs e)
  {
    if (Membership.ValidateUser(UserName.Text, Password.Text))
      FormsAuthentication.RedirectFromLoginPage(UserName.Text, Remember.Checked);
    else
      Reason.Text = "Unknown user name or wrong password.";
  }
</script>
<!DOCTYPE html>
<html>
<head><title>Log in</title></head>
<body>
<form id="form1" runat="server">
<p><a href="/Default.aspx">Forums</a></p>
<p><asp:Label ID="Reason" runat="server" EnableViewState="false" /></p>
<p>User name: <asp:TextBox ID="UserName" runat="server" /></p>
<p>Password: <asp:TextBox ID="Password" runat="server" TextMode="Password" /></p>
<p><asp:CheckBox ID="Remember" runat="server" Text="Remember me" /></p>
<p><asp:Button ID="LogIn" runat="server" Text="Log in" OnClick="LogIn_Click" /></p>
</form>
</body>
</html>
