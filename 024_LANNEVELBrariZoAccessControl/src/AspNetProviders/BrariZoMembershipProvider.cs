namespace LANNEVEL.BrariZo.AccessControl.AspNetProviders
{
	using LANNEVEL.BrariZo.Common;
	using LANNEVEL.Common;
	using System;
	using System.IO;
	using System.Linq;
	using System.Configuration.Provider;
	using System.Security.Principal;
	using System.Web.Security;
    using System.Security.Cryptography;
    using System.Text;

	/// <summary>
	/// Implements the MembershipProvider for the BrariZo Access Control plugin.
	/// </summary>
	/// <remarks>
	/// Use the following web.config settings to enable this provider:
	/// <code>
	/// &lt;authentication mode="Forms"&gt;
	///   &lt;forms name="BRARIZO"
	///          loginUrl="/Users/Login.aspx"
	///          timeout="30000"
	///          defaultUrl="/Default.aspx"/&gt;
	/// &lt;/authentication&gt;
	/// 
	/// &lt;membership defaultProvider="BrariZoMembershipProvider" userIsOnlineTimeWindow="2880"&gt;
	///   &lt;providers&gt;
	///     &lt;add name="BrariZoMembershipProvider" type="LANNEVEL.BrariZo.AccessControl.AspNetProviders.BrariZoMembershipProvider, LANNEVEL.BrariZo.AccessControl" /&gt;
	///   &lt;/providers&gt;
	/// &lt;/membership&gt;
	/// </code>
	/// Additionally, you must specify that you want to use cookies for your session:
	/// <code>
	/// &lt;sessionState cookieless="false"/&gt;
	/// </code>
	/// </remarks>
	public class BrariZoMembershipProvider : System.Web.Security.MembershipProvider
	{
		/// <summary>
		/// Cookie name for roles.
		/// </summary>
		public const string ROLES_NAME = "{7D18A6DB-793D-47c4-9985-00D361CF0186}";
		/// <summary>
		/// Cookie name for login.
		/// </summary>
		public const string LOGIN_NAME = "{120FC86E-436D-4f2f-AA41-213E0F1A5F27}";

		private string _strApplicationName;

		/// <summary>
		/// Gets the name of the application
		/// </summary>
		public override string ApplicationName
		{
			/// <summary>
			/// Gets the name of the application.
			/// </summary>
			get
			{
				return this._strApplicationName;
			}
			/// <summary>
			/// Sets the name of the application.
			/// </summary>
			set
			{
				this._strApplicationName = value;
			}
		}

		/// <summary>
		/// Changes the password for the specified membership user
		/// </summary>
		/// <param name="username">The name of the user to update</param>
		/// <param name="oldPassword">The current password</param>
		/// <param name="newPassword">The new password</param>
		/// <returns>If the password was updated successfully, true will be returned; otherwise false is returned</returns>
		public override bool ChangePassword(string username, string oldPassword, string newPassword)
		{
			AccessControlModule oModule;
			// The module is fetched from the core service on each call; the cast assumes it is
			// registered as AccessControlModule.
			oModule = (AccessControlModule) LANNEVEL.BrariZo.Common.CoreService.Current.GetModule(typeof(AccessControlModule));

			// The change is scoped to the current virtual server.
			return oModule.ChangePassword(username, oldPassword, newPassword, VirtualServer.Current);
		}
  
		/// <summary>
		/// Changes the password question and answer for the specified membership user
		/// </summary>
		/// <param name="username">The name of the user</param>
		/// <param name="password">The membership password</param>
		/// <param name="newPasswordQuestion">The new question for the user</param>
		/// <param name="newPasswordAnswer">The new answer for the user</param>
		/// <returns>If the password question and answer are updated successfully, true is returned; otherwise false is returned</returns>
		public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
		{
			// Password questions are not supported; RequiresQuestionAndAnswer is false
			// accordingly.
			return false;
		}
  
		/// <summary>
		/// Adds a new membership user to the data source.
		/// </summary>
		/// <param name="username">The user name for the new user</param>
		/// <param name="password">The password for the new user</param>
		/// <param name="email">The e-mail address for the new  user</param>
		/// <param name="passwordQuestion">The password question for the new user</param>
		/// <param name="passwordAnswer">The password answer for the new user</param>
		/// <param name="isApproved">Whether or not the new user is approved to be validated.</param>
		/// <param name="providerUserKey">The unique identifier from the membership data source for the user.</param>
		/// <param name="status">A <see cref="System.Web.Security.MembershipCreateStatus"/> enumeration value indicating whether the user was created successfully.</param>
		/// <returns></returns>
		public override MembershipUser CreateUser(string username, 
													string password, 
													string email, 
													string passwordQuestion,
													string passwordAnswer,
													bool isApproved, 
													object providerUserKey, 
													out MembershipCreateStatus status)
		{
			AccessControlModule oModule;
			oModule = (AccessControlModule) LANNEVEL.BrariZo.Common.CoreService.Current.GetModule(typeof(AccessControlModule));

			string [] arrToken;
			try
			{
				// One confirmation token comes back per created principal. Any exception here is
				// reported as DuplicateUserName, whatever its cause, and no mail is sent.
				arrToken = oModule.CreatePrincipal(username, password, email, VirtualServer.Current);
			}
			catch (Exception)
			{
				status = MembershipCreateStatus.DuplicateUserName;
				return null;
			}

			String strEMail;

			// Each token gets its own link, so two tokens give two confirmation lines under the
			// greeting.
			strEMail = String.Format ("Thank you for creating a {0} user account. To activate your account, please follow the link below.\r\n", VirtualServer.Current.Name);
			foreach (string strToken in arrToken)
				strEMail += String.Format ("\r\n{0}/Users/Confirm.aspx?token={1}", LANNEVEL.BrariZo.Web.HostHelper.GetProtocolAndHost(), strToken);

			try
			{
				AccessControlSettings.ServerSetting oCustomSetting;
				string strFromAddress;

				// The cast assumes the settings entry for the current server is a ServerSetting.
				oCustomSetting = ((AccessControlSettings.ServerSetting) oModule.Settings [VirtualServer.Current]);
				strFromAddress = oCustomSetting.SignupFromAddress;
				// With a sender name the header becomes "Name" <address>; without one the bare
				// address is used.
				if (string.IsNullOrEmpty (oCustomSetting.SignupFromName) == false)
					strFromAddress = String.Format ("\"{0}\" <{1}>", oCustomSetting.SignupFromName, strFromAddress);

				LANNEVEL.BrariZo.Common.CoreService.Current.SendMail (
					strFromAddress,
					email,
					VirtualServer.Current.Name + " account activation",
					strEMail);

				// Success is set only after the mail went out, since a throwing SendMail jumps to
				// the rollback below.
				status = MembershipCreateStatus.Success;
  
				// Return the new user!
				MembershipUser oUser;
				// The user is returned unapproved, matching the activation mail. The first token
				// serves as the provider key.
				oUser = new MembershipUser (
					this.Name,
					username,
					arrToken [0],
					email,
					null,
					null,
					false,
					false,
					DateTime.Now,
					DateTime.Now,
					DateTime.Now,
					DateTime.Now,
					DateTime.MinValue);
				return oUser;
			}
			catch (System.Exception oException)
			{
				// Something went wrong - remove all principals that where created.
				foreach (string strToken in arrToken)
					oModule.DeletePrincipal (strToken, VirtualServer.Current);

				// Log exception
				LANNEVEL.BrariZo.Common.CoreService.Current.LogError (oException.Message, System.Diagnostics.EventLogEntryType.Error, FailureTypes.Monitor, FailureCategories.SystemError);
				// The error is logged, not rethrown. The caller gets ProviderError and a null user
				// after every created principal has been deleted.
				status = MembershipCreateStatus.ProviderError;
			}
			return null;
		}
  
		/// <summary>
		/// Deletes a user from the membership data source
		/// </summary>
		/// <param name="username">The name of the user to delete</param>
		/// <param name="deleteAllRelatedData">Indicates whether all data related to the user should be removed from the data source as well</param>
		/// <returns>If the user was successfully deleted, true is returned; otherwise false is returned</returns>
		/// <remarks>NOT IMPLEMENTED</remarks>
		public override bool DeleteUser(string username, bool deleteAllRelatedData)
		{
			// Deletion is not supported; this always returns false.
			return false;
		}
  
		/// <summary>
		/// Indicates the provider is configured to allow password resets when an end user has logged on but cannot remember the password.
		/// </summary>
		/// <value></value>
		/// <returns>true if resetting the password is supported; otherwise false, if the end user does not have to supply the correct security answer  in order to successfully reset his password.</returns>
		public override bool EnablePasswordReset
		{
			get
			{
				// A reset needs no answer: RequiresQuestionAndAnswer is false and ResetPassword
				// ignores the answer.
				return true;
			}
		}
  
		/// <summary>
		/// Indicates whether the provider is configured to support password retrieval.
		/// </summary>
		/// <value></value>
		/// <returns>true if passwords can be retrieved from the membership data store; otherwise, false, if the end user cannot retrieve his password from the data store.</returns>
		public override bool EnablePasswordRetrieval
		{
			get
			{
				// Passwords are stored hashed, so they cannot be read back; GetPassword returns
				// null to match.
				return false;
			}
		}

		/// <summary>
		/// Gets a collection of membership users where the e-mail address contains the specified e-mail address to match.
		/// </summary>
		/// <param name="emailToMatch">The e-mail address to search for</param>
		/// <param name="pageIndex">The index of the page of results to return</param>
		/// <param name="pageSize">The size of the page of results to return</param>
		/// <param name="totalRecords">The total number of matched users</param>
		/// <returns>A MembershipUserCollection containing the list of matching users</returns>
		/// <remarks>NOT IMPLEMENTED</remarks>
		public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
		{
			// Searching is not supported: the result is always empty with a total of zero,
			// whatever the paging values.
			totalRecords = 0;
			return new MembershipUserCollection ();
		}

		/// <summary>
		/// Gets a collection of membership users where the user name contains the specified user name to match.
		/// </summary>
		/// <param name="usernameToMatch">The user name to search for</param>
		/// <param name="pageIndex">The index of the page of results to return</param>
		/// <param name="pageSize">The size of the page of results to return</param>
		/// <param name="totalRecords">The total number of matched users</param>
		/// <returns>A MembershipUserCollection containing the list of matching users</returns>
		/// <remarks>NOT IMPLEMENTED</remarks>
		public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
		{
			// Same as FindUsersByEmail: empty result, zero total.
			totalRecords = 0;
			return new MembershipUserCollection ();
		}

		/// <summary>
		/// Gets a collection of all the users in the membership data source
		/// </summary>
		/// <param name="pageIndex">The index of the page of results to return</param>
		/// <param name="pageSize">The size of the page of results to return</param>
		/// <param name="totalRecords">The total number of users</param>
		/// <returns>A MembershipUserCollection containing the list of users</returns>
		/// <remarks>NOT IMPLEMENTED</remarks>
		public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
		{
			// Same as FindUsersByEmail: empty result, zero total.
			totalRecords = 0;
			return new MembershipUserCollection ();
		}
  
		/// <summary>
		/// Returns the number of users currently accessing the application.
		/// </summary>
		/// <returns>The number of users currently accessing the application.</returns>
		public override int GetNumberOfUsersOnline()
		{
			// No online tracking is kept, so this is always zero.
			return 0;
		}
  
		/// <summary>
		/// Gets the password for the specified user name from the data source.
		/// </summary>
		/// <param name="username">The name of the user to get the  password for.</param>
		/// <param name="answer">The password answer for the specified user.</param>
		/// <returns>The password for the specified user name.</returns>
		public override string GetPassword(string username, string answer)
		{
			return null;
		}

		/// <summary>
		/// Gets information from the data source for a user based on the user name.
		/// </summary>
		/// <param name="username">The name of the user to get information for</param>
		/// <param name="userIsOnline">true to update the last-activity date/time stamp for the user; false to return user information without updating the last-activity date/time stamp for the user</param>
		/// <returns>A <see cref="MembershipUser">MembershipUser</see> object populated with the specified user&apos;s information from the data source</returns>
		public override MembershipUser GetUser(string username, bool userIsOnline)
		{
			AccessControlModule oModule;
			oModule = (AccessControlModule) LANNEVEL.BrariZo.Common.CoreService.Current.GetModule(typeof(AccessControlModule));

    		IPrincipal [] arrUsers;
            // Only the first principal found is used, and null is returned when there is none.
            // userIsOnline is ignored.
            arrUsers = oModule.GetPrincipalsFromUsername(VirtualServer.Current, username);
            foreach (IPrincipal oPrincipal in arrUsers)
            {
                return this.GetMembershipUser(oPrincipal);
            }

			return null;
		}

        /// <summary>
        /// Builds a user from a principal. The identity name is the key unless metadata is enabled;
        /// in that case the metadata ID, e-mail and comment are used. The user is always approved
        /// and never locked out.
        /// </summary>
        private MembershipUser GetMembershipUser(IPrincipal oPrincipal)
        {
          string strEMail = null;
          string strComment = null;
          object oReferenceID = oPrincipal.Identity.Name;
          IPrincipalMetaData oMetaData = oPrincipal as IPrincipalMetaData;
          if (oMetaData != null && oMetaData.EnableMetaData)
          {
            strEMail = oMetaData.EMailAddress;
            strComment = oMetaData.Comments;
            oReferenceID = oMetaData.MetaDataID;
          }

          return new MembershipUser(
            this.Name,
            oPrincipal.Identity.Name,
            oReferenceID,
            strEMail,
            null, strComment, true, false,
            DateTime.Now,
            DateTime.Now,
            DateTime.Now,
            DateTime.MinValue,
            DateTime.MinValue);
        }

		/// <summary>
		/// Gets information from the data source for a user based on the unique identifier for the membership user.
		/// </summary>
		/// <param name="providerUserKey">The unique identifier for the membership user to get information for.</param>
		/// <param name="userIsOnline">true to update the last-activity date/time stamp for the user; false to return user information without updating the last-activity date/time stamp for the user</param>
		/// <returns>A <see cref="MembershipUser">MembershipUser</see> object populated with the specified user&apos;s information from the data source.</returns>
		public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
		{
			AccessControlModule oModule;
			oModule = (AccessControlModule) LANNEVEL.BrariZo.Common.CoreService.Current.GetModule(typeof(AccessControlModule));

            // The key is first looked up as a metadata ID. If nothing is found, or the result is
            // not a principal, the key is treated as a user name. That fallback casts it, so the
            // key must then be a string.
            IPrincipalMetaData oPrincipalMetaData = oModule.GetUserMetaData(providerUserKey.ToString(), VirtualServer.Current);
            if (oPrincipalMetaData != null && oPrincipalMetaData is IPrincipal)
                return this.GetMembershipUser(oPrincipalMetaData as IPrincipal);

            return this.GetUser((string) providerUserKey, userIsOnline);
		}
  
		/// <summary>
		/// Gets the user name associated with the specified e-mail address.
		/// </summary>
		/// <param name="email">The e-mail address to search for.</param>
		/// <returns>The user name associated with the specified e-mail address.</returns>
    	public override string GetUserNameByEmail(string email)
		{
			AccessControlModule oModule;
			oModule = (AccessControlModule) LANNEVEL.BrariZo.Common.CoreService.Current.GetModule(typeof(AccessControlModule));

			IPrincipal [] arrUsers;
			// E-mail addresses need not be unique, so the first matching principal wins. Null when
			// none match.
			arrUsers = oModule.GetPrincipalsFromEmail(VirtualServer.Current, email);

			if (arrUsers != null  &&  arrUsers.Length > 0)
				return arrUsers [0].Identity.Name;

			return null;
		}
  
		/// <summary>
		/// Gets the number of invalid password or password-answer attempts allowed before the membership user is locked out.
		/// </summary>
		/// <value></value>
		/// <returns>The number of invalid password or password-answer attempts allowed before the membership user is locked out.</returns>
		/// <remarks>NOT IMPLEMENTED</remarks>
		public override int MaxInvalidPasswordAttempts
		{
			get
			{
				// This value is reported only; nothing in this provider counts failed attempts or
				// locks users out.
				return 3;
			}
		}

		/// <summary>
		/// Gets the number of non-alphanumeric characters that must be present in a password for the Membership feature.
		/// </summary>
		/// <value></value>
		/// <returns>The minimum number of special characters that must be present in a valid password.</returns>
		/// <remarks>NOT IMPLEMENTED</remarks>
		public override int MinRequiredNonAlphanumericCharacters
		{
			get
			{
				return 0;
			}
		}
  
		/// <summary>
		/// Gets the minimum length required for a password.
		/// </summary>
		/// <value></value>
		/// <returns>The minimum length for a valid password.</returns>
		public override int MinRequiredPasswordLength
		{
			get
			{
				// This provider passes passwords on to the module without checking this length
				// itself.
				return 6;
			}
		}

		/// <summary>
		/// Gets the number of minutes in which a maximum number of invalid password or password-answer attempts are allowed before the membership user is locked out.
		/// </summary>
		/// <value></value>
		/// <returns>Returns the number of allowable password attempts for this provider in the specified time frame.</returns>
		/// <remarks>NOT IMPLEMENTED</remarks>
	    public override int PasswordAttemptWindow
		{
			get
			{
				return 3;
			}
		}
  
		/// <summary>
		/// Gets a value indicating the format for storing passwords in the membership data store.
		/// </summary>
		/// <value></value>
		/// <returns>One of the <see cref="System.Web.Security.MembershipPasswordFormat">MembershipPasswordFormat</see> values indicating the format for storing passwords in the data store.</returns>
		public override MembershipPasswordFormat PasswordFormat
        {
            get
            {
				return MembershipPasswordFormat.Hashed;
            }
        }
  
		/// <summary>
		/// Gets the regular expression used to evaluate a password.
		/// </summary>
		/// <value></value>
		/// <returns>A regular expression used to evaluate a password.</returns>
		public override string PasswordStrengthRegularExpression
		{
			get
			{
				// Empty: no regular expression is demanded of passwords.
				return string.Empty;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the membership provider is configured to require the user to answer a password question for password reset and retrieval.
		/// </summary>
		/// <value></value>
		/// <returns>true if a password answer is required for password reset and retrieval; otherwise, false.</returns>
		public override bool RequiresQuestionAndAnswer
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the membership provider is configured to require a unique e-mail address for each user name.
		/// </summary>
		/// <value></value>
		/// <returns>True if the membership provider requires a unique e-mail address; otherwise, false. The default is true.</returns>
		public override bool RequiresUniqueEmail
		{
			get
			{
				// Shared addresses are allowed, which is why GetUserNameByEmail takes the first
				// match.
				return false;
			}
		}

		/// <summary>
		/// Resets a user&apos;s password to a new, automatically generated password.
		/// </summary>
		/// <param name="username">The user to reset the password for</param>
		/// <param name="answer">The password answer for the specified user</param>
		/// <returns>The new password for the specified user</returns>
		public override string ResetPassword(string username, string answer)
		{
      // A reset needs a known user with an e-mail address, because the module resets by address;
      // otherwise null.
      MembershipUser oUser = this.GetUser(username, false);
			if (oUser == null || String.IsNullOrEmpty (oUser.Email))
				return null;

      StringBuilder sb = new StringBuilder();
      // These are 32 characters, leaving out I, O, 0 and 1. Since 256 is 8 × 32, byte % 32 picks
      // each character equally often; a set whose size does not divide 256 would favour its first
      // characters. Ten characters give 32^10 = 2^50 possible passwords.
      string strChars = "ABCDEFGHJLKMNPQRSTUVWXYZ23456789";
      using (RandomNumberGenerator ran = RandomNumberGenerator.Create())
      {
          byte[] arrByte = new byte[1];
          for (int i = 0; i < 10; i++)
          {
              ran.GetBytes(arrByte);
              sb.Append(strChars[arrByte[0] % strChars.Length]);
          }
      }
      
			AccessControlModule oModule;
			oModule = (AccessControlModule) LANNEVEL.BrariZo.Common.CoreService.Current.GetModule(typeof(AccessControlModule));

      // The new password is returned only when the module accepted it.
      if (oModule.ResetPassword(oUser.Email, sb.ToString(), VirtualServer.Current))
        return sb.ToString();
      else
        return null;
		}
  
		/// <summary>
		/// Unlocks the specified user.
		/// </summary>
		/// <param name="userName">The user name of the user that should be unlocked.</param>
		/// <returns>true if the user is successfully unlocked; otherwise false.</returns>
    public override bool UnlockUser(string userName)
    {
      // Unlocking is not supported; this always returns false.
      return false;
    }
  
		/// <summary>
		/// Updates e-mail, comment, approved, and last login information for the specified user in the membership data store.
		/// </summary>
		/// <param name="user">The <see cref="MembershipUser">MembershipUser</see> object for the user whose information you want to update. </param>
		/// <remarks>NOT IMPLEMENTED</remarks>
    	public override void UpdateUser(MembershipUser user)
		{
			// Ignored
		}

		/// <summary>
		/// Obtains roles from the news server.
		/// </summary>
		/// <param name="username">Name of the user.</param>
		/// <param name="password">User&apos;s password.</param>
		/// <returns></returns>
		protected virtual string [] GetRoles (string username, string password)
		{
			// Authenticates by sending AUTHINFO USER and PASS through the command processor on the
			// session's connection, then gathers the roles of the resulting principals. On a
			// virtual server other than the main one, the main server is asked too and its roles
			// get the "Host\0" prefix. Returns an empty array when the credentials hold line
			// breaks or no principal carries the user's name.
			System.Collections.Generic.List<string> oList;
			oList = new System.Collections.Generic.List<string>();

			// Line breaks would inject further commands
			if ((username != null  &&  username.IndexOfAny (new char [] { '\r', '\n' }) >= 0)  ||
				(password != null  &&  password.IndexOfAny (new char [] { '\r', '\n' }) >= 0))
				return oList.ToArray ();

			AccessControlModule oModule;
			oModule = (AccessControlModule) LANNEVEL.BrariZo.Common.CoreService.Current.GetModule(typeof(AccessControlModule));

			IPrincipal [] arrUsers;
			ConnectionData oConnection;
			oConnection = LANNEVEL.BrariZo.Web.BrariZoSession.Current;
			// The lock keeps two requests sharing this session from interleaving their USER and
			// PASS commands or reading each other's principals. PASS must follow USER.
			lock (oConnection)
			{
                oConnection.CurrentCommand = new CommandData("AUTHINFO USER " + username);
                CoreService.Current.ProcessCommand(oConnection);

                oConnection.CurrentCommand = new CommandData("AUTHINFO PASS " + password);
                CoreService.Current.ProcessCommand(oConnection);

				arrUsers = oModule.GetPrincipalsFromConnection(oConnection);
			}

			bool blnMatch;
			blnMatch = false;
			foreach (IPrincipal oUser in arrUsers)
			{
				// The name match is culture-invariant and ignores case. Roles are gathered from
				// every principal, but kept only if one of them matched.
				if (StringComparer.InvariantCultureIgnoreCase.Compare (oUser.Identity.Name, username) == 0)
					blnMatch = true;
				if (oUser is Principal)
					oList.AddRange(((Principal) oUser).Roles);
			}

			// Try to get roles from host
			if (oConnection.VirtualServer != null  &&  oConnection.VirtualServer != CoreService.Current.VirtualServerCache.MainServer)
			{
				ConnectionData oHostConnection;
				// A separate connection to the main server with the same client and local
				// addresses, so the user's own session connection is left as it is.
				oHostConnection = new ConnectionData (oConnection.ClientAddress, oConnection.LocalAddress, CoreService.Current.VirtualServerCache.MainServer);

				CoreService.Current.ConnectUser (oHostConnection);
				// Same USER then PASS order as above.
				oHostConnection.CurrentCommand = new CommandData("AUTHINFO USER " + username);
				CoreService.Current.ProcessCommand(oHostConnection);
				oHostConnection.CurrentCommand = new CommandData("AUTHINFO PASS " + password);
				CoreService.Current.ProcessCommand(oHostConnection);
				arrUsers = oModule.GetPrincipalsFromConnection(oHostConnection);
				foreach (IPrincipal oUser in arrUsers)
					if (oUser is Principal)
						foreach (string strRole in ((Principal) oUser).Roles)
							oList.Add ("Host\0" + strRole);

				// The host connection is closed once its principals have been read.
				CoreService.Current.DisconnectUser (oHostConnection);
			}

			// Without a matching name every role is dropped, host roles included, so failed
			// credentials yield an empty array.
			if (blnMatch == false)
				oList.Clear();

			// A role is listed once, though the anonymous principal and the user may both hold it
			// (a default group such as Public).
			return oList.Distinct ().ToArray ();
		}

		/// <summary>
		/// Verifies that the specified user name and password exist in the data source.
		/// </summary>
		/// <param name="username">The name of the user to validate</param>
		/// <param name="password">The password for the specified user</param>
		/// <returns>true if the specified username and password are valid; otherwise, false</returns>
		public override bool ValidateUser(string username, string password)
		{
			string [] arrRoles;
			// A login counts as valid exactly when it yields at least one role.
			arrRoles = this.GetRoles (username, password);

			if (arrRoles.Length > 0)
			{
				System.Text.StringBuilder oBuilder;
				oBuilder = new System.Text.StringBuilder();
				// Roles are joined by '\n': { "Users", "Host\0Administrators" } gives
				// "Users\nHost\0Administrators".
				foreach (string strRole in arrRoles)
				{
					if (oBuilder.Length > 0)
						oBuilder.Append ('\n');
					oBuilder.Append (strRole);
				}

				System.Web.HttpCookie oRolesCookie;
				oRolesCookie = LANNEVEL.BrariZo.Web.Security.HttpSecureCookie.Encode (new System.Web.HttpCookie(ROLES_NAME, oBuilder.ToString()));
				// The cookie is added to the request as well, so code later in this request sees
				// it before the browser sends it back.
				System.Web.HttpContext.Current.Request.Cookies.Add (oRolesCookie);
				System.Web.HttpContext.Current.Response.Cookies.Add (oRolesCookie);

				// Also add login information so that other BrariZo based portlets can automatically log in
				oRolesCookie = LANNEVEL.BrariZo.Web.Security.HttpSecureCookie.Encode (new System.Web.HttpCookie (LOGIN_NAME, username + "\r\n" + password));
				// One year ahead makes this cookie persistent; the roles cookie has no expiry and
				// so ends with the browser session. The value is user name and password joined by
				// CR LF, which BrariZoLoginModule splits again.
				oRolesCookie.Expires = DateTime.Now.AddYears(1);	// Persistent cookie
				System.Web.HttpContext.Current.Request.Cookies.Add (oRolesCookie);
				System.Web.HttpContext.Current.Response.Cookies.Add (oRolesCookie);
				return true;
			}
			return false;
		}
	}
}
