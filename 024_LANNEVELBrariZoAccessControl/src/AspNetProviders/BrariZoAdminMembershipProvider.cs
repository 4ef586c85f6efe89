namespace LANNEVEL.BrariZo.AccessControl.AspNetProviders
{
	using System;
	using System.Security.Principal;
	using System.Collections.Generic;
	using LANNEVEL.BrariZo.Common;
	using LANNEVEL.BrariZo.Web;
	using LANNEVEL.Common;
	using System.Web;

	/// <summary>
	/// Authentication provider for BrariZo admin area.
	/// </summary>
	public class BrariZoAdminMembershipProvider : BrariZoMembershipProvider
	{
		/// <summary>
		/// Obtains roles from the news server.
		/// </summary>
		/// <param name="username">Name of the user.</param>
		/// <param name="password">User&apos;s password.</param>
		/// <returns></returns>
		protected override string [] GetRoles (string username, string password)
		{
			List<string> oList;
			oList = new List<string>();

			oList.AddRange (base.GetRoles (username, password));

			// Add local administrators role
			if (oList.Contains ("Administrators") == false  ||  oList.Contains ("Host\0Administrators") == false)
			{
				// Only local requests are checked; the Windows identity logged on for the session
				// decides whether administrator roles are added.
				if (HttpContext.Current.Request.IsLocal)
				{
					AccessControlModule.LogonWindowsUser (BrariZoSession.Current);
					WindowsPrincipal oUser;
					oUser = System.Threading.Thread.CurrentPrincipal as WindowsPrincipal;
					if (oUser != null)
					{
						if (oUser.IsInRole (System.Security.Principal.WindowsBuiltInRole.Administrator))
						{
							// Both forms are added, so the role matches whether it came from this
							// server or, with the "Host\0" prefix, from the main server.
							oList.Add ("Administrators");
							oList.Add ("Host\0Administrators");
						}
					}
				}
			}

			return oList.ToArray();
		}
	}
}
