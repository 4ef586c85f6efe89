namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.ComponentModel;
	using LANNEVEL.BrariZo.Common;

	/// <summary>
	/// Summary description for UsernameRule.
	/// </summary>
	[Description("Limit articles not posted with a valid username")]
	public class UsernameRule : Rule
	{
		private string	_strValidUsername;

		/// <summary>
		/// Initializes a new instance of the <see cref="UsernameRule"/> class.
		/// </summary>
		public UsernameRule()
		{
			Username = String.Empty;
		}

		/// <summary>
		/// Gets or sets the Username property
		/// </summary>
		/// <value>A <see cref="System.String"/> value containing the username.</value>
		[Category("Username"), Description("The username that must be used to post articles")]
		public string Username
		{
			get
			{
				return _strValidUsername;
			}
			set
			{
				_strValidUsername = value;
			}
		}

		/// <summary>
		/// Test whether the rule is true for a connection
		/// </summary>
		/// <param name="connection">A connected user</param>
		/// <returns>True if the rule applies to the connection; otherwise false</returns>
		public override bool IsMatch(ConnectionData connection)
		{
			// An unauthenticated user always matches, whatever the configured username.
			if (!connection.UserNameValid)
			{
				return true;
			}

			if (Username == String.Empty)
			{
				// This always returns false here, since an invalid user already returned above;
				// any logged-in user passes.
				return !connection.UserNameValid;
			}

			// The comparison is ordinal and case-sensitive.
			return (connection.UserName != Username);
		}

		public override void NotifySaved(ConnectionData connection)
		{
		}

		/// <summary>
		/// Gets a string representation of the username rule
		/// </summary>
		/// <returns>A string representation of the username rule</returns>
		public override string ToString()
		{
			if (Username == String.Empty)
			{
				return "the user is not logged in with a valid username";
			}
			return "the user is not logged in with the username '" + Username + "'";
		}
	}
}
