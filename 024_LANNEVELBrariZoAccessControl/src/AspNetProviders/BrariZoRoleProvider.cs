using System.Security.Principal;
using LANNEVEL.BrariZo.Web.Security;

namespace LANNEVEL.BrariZo.AccessControl.AspNetProviders
{
	#region Using Directives

	using System;
	using System.Web;
	using System.Web.Security;

	#endregion

	/// <summary>Provides integration between BrariZo and the ASP.NET role management system.</summary>
	/// <remarks>
	///		<para>
	///			This provider is primarily intended for use with the ASP.NET login
	///			controls - it is strongly recommended that you use the <see cref="AccessControlController"/>
	///			class to log in users manually.
	///		</para>
	/// </remarks>
	public class BrariZoRoleProvider : RoleProvider
	{
		#region private members

		private string _strApplicationName;

		/// <summary>Gets the user's roles.</summary>
		private string[] GetRoles()
		{
			// Roles come only from this cookie, never from the user database.
			HttpCookie cookie = HttpContext.Current.Request.Cookies["{7D18A6DB-793D-47c4-9985-00D361CF0186}"];
			string[] roles = null;

			if (cookie != null)
			{
				try
				{
					// The decoded value holds role names separated by newlines. If decoding
					// throws, roles stays null and an empty array is returned.
					string value = HttpSecureCookie.Decode(cookie).Value;
					roles = value.Split('\n');
				}
				catch
				{
				}
			}

			if (roles == null)
				return new string[] {};

			return roles;
		}

		#endregion

		#region RoleProvider Members

		/// <summary>Adds the specified <paramref name="usernames"/> to the specified <paramref name="roleNames"/>.</summary>
		/// <remarks>Does nothing.</remarks>
		public override void AddUsersToRoles(string[] usernames, string[] roleNames)
		{
		}

		/// <summary>Gets or sets the name of the application to store and retrieve role information for.</summary>
		/// <remarks>You can specify anything for this property - it is ignored by this provider.</remarks>
		public override string ApplicationName
		{
			get { return _strApplicationName; }
			set { _strApplicationName = value; }
		}

		/// <summary>Adds a new role to the user database and to the specified <paramref name="roleName"/>.</summary>
		/// <remarks>Does nothing.</remarks>
		public override void CreateRole(string roleName)
		{
		}

		/// <summary>Removes the role identified by <paramref name="roleName"/> from the user database and all users possessing that role.</summary>
		/// <returns><strong>false</strong> in all cases since this class cannot modify user information.</returns>
		/// <remarks>Does nothing.</remarks>
		public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
		{
			return false;
		}

		/// <summary>Gets an array of user names currently matching the specified <paramref name="usernameToMatch"/> in the specified <paramref name="roleName"/>.</summary>
		/// <remarks>Returns an empty array in all cases since this class cannot list users.</remarks>
		public override string[] FindUsersInRole(string roleName, string usernameToMatch)
		{
			return new string[0];
		}

		/// <summary>Gets a list of all available roles.</summary>
		/// <remarks>Returns an empty array in all cases since this class cannot list roles.</remarks>
		public override string[] GetAllRoles()
		{
			return new string[0];
		}

		/// <summary>Gets a list of the roles that the specified <paramref name="username"/> belongs to.</summary>
		public override string[] GetRolesForUser(string username)
		{
			// The username is not used. The roles returned are those in the current request's
			// cookie.
			return GetRoles();
		}

		/// <summary>Gets a list of users who belong to the specified <paramref name="roleName"/>.</summary>
		/// <remarks>Returns an empty array in all cases since this class cannot list roles.</remarks>
		public override string[] GetUsersInRole(string roleName)
		{
			return new string[0];
		}

		/// <summary>Determines whether the specified <paramref name="username"/> is in ths specified <paramref name="roleName"/>.</summary>
		/// <returns><strong>true</strong> if the specified <paramref name="username"/> is a member of the specified <paramref name="roleName"/>.</returns>
		public override bool IsUserInRole(string username, string roleName)
		{
			// Role names are compared exactly and case-sensitively against the cookie's list.
			return (Array.IndexOf(GetRoles(), roleName) != -1);
		}

		/// <summary>Removes the specified <paramref name="usernames"/> from the specified <paramref name="roleNames"/>.</summary>
		/// <remarks>Does nothing.</remarks>
		public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
		{
		}

		/// <summary>Gets a value indicating whether the specified <paramref name="roleName"/> exists.</summary>
		/// <returns><strong>true</strong> in all cases since this class cannot list roles.</returns>
		public override bool RoleExists(string roleName)
		{
			// Every role name is reported as existing, whatever it is.
			return true;
		}

		#endregion
	}
}
