/*
 * Speaks a stored captcha's text as audio. It finds the CaptchaImage the same way as the image
 * handler and answers 404 if it is absent. It then joins one embedded WAV clip per character, in
 * text order, and writes the combined wave to the response.
 */
using System;
using System.Web;
using System.IO;
using System.Web.SessionState;
using LANNEVEL.Common.Media;

namespace LANNEVEL.BrariZo.Web.UI
{
	public class CaptchaSoundHandler : IHttpHandler, IReadOnlySessionState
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

			WaveFile oOutputFile = null;

			string strText = img.Text;

			for ( int i = 0 ; i < strText.Length ; i++ )
			{
				char chrText = strText[ i ];

				// The character is lowercased to build the resource name, so 'K' and 'k' both load
				// the clip ending in "Sounds.k.wav".
				using ( Stream oSoundStream = this.GetType().Assembly.GetManifestResourceStream(
					"LANNEVEL.BrariZo.Web.UI.Controls.Captcha.Sounds." + new String( chrText, 1 ).ToLower() + ".wav" ) )
				{
					WaveFile oCurrentFile = new WaveFile( oSoundStream );

					// The first clip becomes the output, and each later clip is appended to it
					// with the WaveFile + operator.
					if ( oOutputFile == null ) oOutputFile = oCurrentFile;
					else oOutputFile += oCurrentFile;
				}
			}

			oOutputFile.SaveToStream( oApp.Context.Response.OutputStream );

			oApp.Response.ContentType = "audio/x-wav";
			oApp.Response.StatusCode = 200;
			context.ApplicationInstance.CompleteRequest();
		}

		public bool IsReusable
		{
			get { return true; }
		}
	}
}
