/*
 * Serves the sender image of the session's current article. A matching If-None-Match header gets
 * 304; otherwise the handler looks up avatar metadata through the article's user header or,
 * failing that, the membership user registered with the sender's e-mail, and redirects to the
 * avatar URL when one exists. Without a redirect it sends a PNG decoded from the article's X-Face
 * header, or a one-pixel transparent image, cached publicly for a year.
 */
using System;
using System.Drawing;
using System.IO;
using System.Web;
using System.Drawing.Imaging;
using LANNEVEL.Common.Encoding;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.AccessControl;
using System.Web.Security;

namespace LANNEVEL.BrariZo.Web.UI
{
  public class XfaceHandler : IHttpHandler
  {
    #region IHttpHandler Members

    /// <summary>
    /// No per-request state is kept in fields, so one instance can serve many requests.
    /// </summary>
    public bool IsReusable
    {
      get { return true; }
    }

    public void ProcessRequest(HttpContext context)
    {
      if (BrariZoSession.CurrentArticle == null) 
        return;

      // The tag is the article's message ID with $ and @ turned into underscores, wrapped in
      // quotes; the client's header must equal it exactly to get 304.
      string strETag = "\"" 
        + BrariZoSession.CurrentArticle.MessageID.Replace('$', '_').Replace('@', '_') + "\"";
      string strClientMatch = context.Request.Headers["If-None-Match"];

      if (strETag == strClientMatch)
      {
        // image is cached on client-side
        context.Response.StatusCode = 304;
        context.ApplicationInstance.CompleteRequest();
        return;
      }
      string strUserMetaData = BrariZoSession.CurrentArticle.GetSingleHeaderString("X-BrariZo-UserMetaData");
      string strUserName;
      MembershipUser user;
      // Without the header, the sender's address is mapped to a membership user, and that user's
      // provider key is used as the metadata key.
      if (string.IsNullOrEmpty(strUserMetaData))
      {
        strUserName = Membership.GetUserNameByEmail(BrariZoSession.CurrentArticle.ClientArticle.FromEMail);
        if (strUserName != null)
        {
          user = Membership.GetUser(strUserName, false);
          if (user != null && user.ProviderUserKey != null)
            strUserMetaData = user.ProviderUserKey.ToString();
        }
      }
      if (!string.IsNullOrEmpty(strUserMetaData))
      {
        AccessControlModule module = (AccessControlModule)CoreService.Current.GetModule(typeof(AccessControlModule));
        if (module != null)
        {
          IPrincipalMetaData metaData = module.GetUserMetaData(strUserMetaData, VirtualServer.Current);
          if (metaData != null && !string.IsNullOrEmpty(metaData.AvatarUrl))
          {
            context.Response.Redirect(metaData.AvatarUrl, true);
            context.ApplicationInstance.CompleteRequest();
          }
        }
      }
      
      context.Response.Cache.SetCacheability(HttpCacheability.Public);
      context.Response.Cache.SetETag(strETag);
      // The image depends only on the article, so a one-year public expiry lets caches keep it.
      context.Response.Cache.SetExpires(DateTime.Now.AddYears(1)); // we are stateless here
      string xface = BrariZoSession.CurrentArticle.GetSingleHeaderString("X-Face");
      using (Bitmap bmp = GetXFaceBitmap(xface))
      {
        context.Response.ContentType = "image/png";
        using (MemoryStream s = new MemoryStream())
        {
          bmp.Save(s, ImageFormat.Png);
          // Rewinds after Save so the copy loop reads the PNG from the start, in 1024-byte chunks.
          s.Position = 0;
          byte[] b = new byte[1024];
          int count;
          while (0 != (count = s.Read(b, 0, 1024)))
          {
            context.Response.OutputStream.Write(b, 0, count);
          }
        }
      }
    }

    private Bitmap GetXFaceBitmap(string xface)
    {
      if (!string.IsNullOrEmpty(xface))
      {
        // A decode that returns null falls back to the transparent pixel through the empty-input
        // branch.
        return XFaceEncoder.DecodeXFace(xface) ?? GetXFaceBitmap(null);
      }
      else
      { // transparent pixel
        Bitmap bmp = new Bitmap(1, 1);
        bmp.SetPixel(0, 0, System.Drawing.Color.Transparent);
        return bmp;
      }
    }
    #endregion
  }
}
