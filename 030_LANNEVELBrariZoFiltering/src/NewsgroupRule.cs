namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.ComponentModel;
	using LANNEVEL.BrariZo.Common;

	/// <summary>
	/// Summary description for NewsgroupRule.
	/// </summary>
	[Description("Limit articles posted to specific newsgroups")]
	public class NewsgroupRule : Rule
	{
		private string	_strNewsgroups;
		private Wildmat	_oWildmat;

		/// <summary>
		/// Initializes a new instance of the <see cref="NewsgroupRule"/> class.
		/// </summary>
		public NewsgroupRule()
		{
			// Setting through the property compiles the wildmat, so the matcher is never left
			// unset.
			Newsgroups = "*";
		}

		/// <summary>
		/// Gets or sets the Newsgroups property
		/// </summary>
		/// <value>A <see cref="System.String"/> value containing the wildmat pattern of newsgroup names.</value>
		[Category("Newsgroups"), Description("The wildmat pattern of newsgroups")]
		public string Newsgroups
		{
			get
			{
				return _strNewsgroups;
			}
			set
			{
				_strNewsgroups = value;
				// The pattern is compiled once here instead of on every match.
				_oWildmat = Wildmat.Compile(value);
			}
		}

		/// <summary>
		/// Test whether the rule is true for a connection
		/// </summary>
		/// <param name="connection">A connected user</param>
		/// <returns>True if the rule applies to the connection; otherwise false</returns>
		public override bool IsMatch(ConnectionData connection)
		{
			// An article without a Newsgroups header never matches.
			if (connection.CurrentCommand.PostedArticle.Newsgroups == null)
			{
				return false;
			}

			return _oWildmat.Match(connection.CurrentCommand.PostedArticle.Newsgroups);
		}

		public override void NotifySaved(ConnectionData connection)
		{
		}

		/// <summary>
		/// Gets a string representation of the rule
		/// </summary>
		/// <returns>A string representation of the rule</returns>
		public override string ToString()
		{
			return "the message is posted to newsgroups matching the pattern '" + Newsgroups + "'";
		}
	}
}
