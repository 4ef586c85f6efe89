<%@ Application Language="C#" %>
<script runat="server">
    // An unhandled error is kept in the cache under a new key, which the "LastException" cookie
    // carries to the error page that shows it.
    void Application_Error(object sender, EventArgs e)
    {
        string key = Guid.NewGuid().ToString();
        Context.Cache.Insert(key, Server.GetLastError(), null, DateTime.Now.AddMinutes(10), System.Web.Caching.Cache.NoSlidingExpiration);
        Response.Cookies.Add(new HttpCookie("LastException", key));
        Server.ClearError();
        Response.Redirect("~/Error/Exception.aspx");
    }
</script>
