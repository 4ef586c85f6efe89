namespace LANNEVEL.BrariZo.AccessControl.AspNetProviders
{
	using System;
	using System.Web.Security;

	/// <summary>
	/// Provides automated BrariZo login when possible.
	/// </summary>
	/// <remarks>
	/// This is just a helper and is not required for pro4ess.
	/// Insert the element:
	/// <code>
	/// &lt;add name="BrariZoLoginModule" type="LANNEVEL.BrariZo.AccessControl.AspNetProviders.BrariZoLoginModule, LANNEVEL.BrariZo.AccessControl"/&gt;
	/// </code>
	/// to the list of HttpModules in your web.config file
	/// in order to use this functionality.
	/// </remarks>
	public class BrariZoLoginModule : System.Web.IHttpModule
	{
		/// <summary>
		/// Initialize the module.
		/// </summary>
		/// <param name="context">Reference to the application.</param>
		public void Init(System.Web.HttpApplication context)
		{
			// Hooked at BeginRequest, so the session is logged on before any handler runs.
			context.BeginRequest += new System.EventHandler(this.OnBeginRequest);
		}

		/// <summary>
		/// Called before a request is processed.
		/// </summary>
		/// <param name="sender">Reference to the application.</param>
		/// <param name="e">Event arguments.</param>
		private void OnBeginRequest(object sender, System.EventArgs e)
		{
			System.Web.HttpApplication oApplication =
				(System.Web.HttpApplication) sender;

			// The second cookie name equals LOGIN_NAME. Nothing is decoded once the session
			// already has a user.
			if (oApplication.Context.Request.Cookies[System.Web.Security.FormsAuthentication.FormsCookieName] != null &&
				oApplication.Context.Request.Cookies["{120FC86E-436D-4f2f-AA41-213E0F1A5F27}"] != null &&
				LANNEVEL.BrariZo.Web.BrariZoSession.Current.UserName == null)
			{
				// Any decrypt, decode or login failure leaves the request anonymous.
				try
				{
					System.Web.Security.FormsAuthenticationTicket oAuthTicket;
					oAuthTicket = System.Web.Security.FormsAuthentication.Decrypt(oApplication.Context.Request.Cookies[System.Web.Security.FormsAuthentication.FormsCookieName].Value);
					// Only a persistent, unexpired forms ticket leads to an automatic login.
					if (oAuthTicket.IsPersistent && oAuthTicket.Expired == false)
					{
						System.Web.HttpCookie oRolesCookie;
						oRolesCookie = LANNEVEL.BrariZo.Web.Security.HttpSecureCookie.Decode(oApplication.Context.Request.Cookies["{120FC86E-436D-4f2f-AA41-213E0F1A5F27}"]);

						// The value is user name and password joined by CR LF. GetRoles refuses
						// both when they hold line breaks, so a written cookie splits into exactly
						// two parts.
						string [] arrTmp = oRolesCookie.Value.Split(new string [] { "\r\n" }, StringSplitOptions.None);

						if (arrTmp.Length == 2)
						{
							// The result is unused; what matters is that ValidateUser
							// authenticates the session connection and rewrites the cookies.
							System.Web.Security.Membership.ValidateUser(arrTmp [0], arrTmp [1]);
						}
					}
				}
				catch
				{
					// Ignore
				}
			}
		}

		/// <summary>
		/// Cleanup
		/// </summary>
		public void Dispose()
		{
		}
	}
}
