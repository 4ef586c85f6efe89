/*
 * Serves a stored captcha as a JPEG. The "guid" query value keys a CaptchaImage, read from the
 * application cache or, when "s" is non-empty, from the session. If no entry is found the response
 * is a 404; otherwise the image is rendered and streamed out.
 */
using System;
using System.Web;
using System.Drawing;

namespace LANNEVEL.BrariZo.Web.UI
{
	public class CaptchaImageHandler : IHttpHandler, System.Web.SessionState.IReadOnlySessionState
	{
		public void ProcessRequest( HttpContext context )
		{
			HttpApplication oApp = context.ApplicationInstance;
			String strGuid = oApp.Request.QueryString[ "guid" ];
			CaptchaImage img = null;

			if ( strGuid != "" )
			{
				if ( String.IsNullOrEmpty( oApp.Request.QueryString[ "s" ] ) )
				{
					img = (CaptchaImage) HttpRuntime.Cache.Get( strGuid );
				}
				else
				{
					img = (CaptchaImage) HttpContext.Current.Session[ strGuid ];
				}
			}

			if (img == null)
			{
				oApp.Response.StatusCode = 404;
				context.ApplicationInstance.CompleteRequest();
				return;
			}

			// The rendered bitmap is disposed once it has been written, so its GDI+ resources are
			// released on every request.
			using (Bitmap bitmap = img.RenderImage())
			{
				bitmap.Save( oApp.Context.Response.OutputStream,
					System.Drawing.Imaging.ImageFormat.Jpeg );
			}

			oApp.Response.ContentType = "image/jpeg";
			oApp.Response.StatusCode = 200;
			context.ApplicationInstance.CompleteRequest();
		}

		public bool IsReusable
		{
			get { return true; }
		}
	}
}
