<%@ Page Language="C#" %>
<%@ Import Namespace="LANNEVEL.BrariZo.Common" %>
<%@ Import Namespace="LANNEVEL.BrariZo.AccessControl" %>
<script runat="server">
  // Users/Profile.aspx?id=<key>, where an author's name links: the membership provider's user key,
  // the profile ID, or the user name when the profile is off. Shows the user's name as the profile
  // holds it (its display name, else the user name); an unknown key shows no user.
  protected void Page_Load(object sender, EventArgs e)
  {
    string strKey = Request.QueryString["id"];
    AccessControlModule oAccess = (AccessControlModule)CoreService.Current.GetModule(typeof(AccessControlModule));
    DefaultPrincipal oUser = oAccess.GetUserMetaData(strKey, VirtualServer.Current) as DefaultPrincipal;
    if (oUser == null)
      foreach (System.Security.Principal.IPrincipal oPrincipal in oAccess.GetPrincipalsFromUsername(VirtualServer.Current, strKey))
        oUser = oPrincipal as DefaultPrincipal;
    if (oUser != null)
      UserName.Text = String.IsNullOrEmpty(oUser.DisplayName) ? oUser.Username : oUser.DisplayName;
  }
</script>
<!DOCTYPE html>
<html>
<head><title>User</title></head>
<body>
<p><a href="/Default.aspx">Forums</a></p>
<h1><asp:Literal ID="UserName" runat="server" Mode="Encode" Text="No such user" /></h1>
</body>
</html>
