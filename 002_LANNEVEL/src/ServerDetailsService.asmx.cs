/*
 * Web service with one method that reports whether the current virtual server is running.
 */
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.Web.Services3;

using LANNEVEL.BrariZo.Common;

[WebService(Namespace = "http://www.newsserver.example/brarizo/webservices/server")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[Policy("ServicePolicy")]
public class ServerDetailsService : System.Web.Services.WebService
{
    public ServerDetailsService()
    {
    }

    [WebMethod]
    public bool GetServerStatus()
    {
        // Read on each call, so it reflects the state at request time.
        return VirtualServer.Current.Running;
    }
}
