<%@ Application Language="C#" %>
<script runat="server">
// Error/Exception.aspx shows the exception whose cache key the LastException cookie holds.
void Application_Error(object sender, EventArgs e)
{
    string key = Guid.NewGuid().ToString();
    Context.Cache.Insert(key, Server.GetLastError(), null, DateTime.Now.AddMinutes(10), System.Web.Caching.Cache.NoSlidingExpiration);
    Response.Cookies.Add(new HttpCookie("LastException", key));
}
</script>
