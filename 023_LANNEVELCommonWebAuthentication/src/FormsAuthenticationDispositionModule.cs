using System;
using System.Web;
using System.Web.Security;

namespace LANNEVEL.Common.WebAuthentication
{
	/// <summary>
	/// Turns a 401 that a module marked with ForceFormsAuth into the forms log-in redirect at the
	/// end of the request, instead of leaving it as a plain challenge.
	/// </summary>
	public class FormsAuthenticationDispositionModule : IHttpModule
	{
		private const string FORCE_FORMS_AUTH = "LANNEVEL.Common.WebAuthentication.ForceFormsAuth";

		public static void ForceFormsAuth(HttpContext context)
		{
			context.Items[FORCE_FORMS_AUTH] = true;
		}

		public void Init(HttpApplication application)
		{
			application.EndRequest += new EventHandler(OnEndRequest);
		}

		private void OnEndRequest(object sender, EventArgs e)
		{
			HttpContext oContext = ((HttpApplication)sender).Context;

			if (oContext.Response.StatusCode == 401 && oContext.Items[FORCE_FORMS_AUTH] != null)
			{
				oContext.Response.ClearContent();
				oContext.Response.Redirect(FormsAuthentication.LoginUrl + "?ReturnUrl=" + HttpUtility.UrlEncode(oContext.Request.RawUrl), false);
			}
		}

		public void Dispose()
		{
		}
	}
}
