namespace LANNEVEL.Common.AspNetHandler
{
    /// <summary>
    /// Serves a folder with the plain handler.
    /// </summary>
    public class SimpleIpAspNetModule : IpAspNetModule<AspNetHandler>
    {
    }
}
