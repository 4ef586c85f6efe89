namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.ComponentModel;
	using LANNEVEL.BrariZo.Common;

	/// <summary>
	/// Summary description for NewThreadRule.
	/// </summary>
	[Description("Limit articles starting a new thread")]
	public class NewThreadRule : Rule
	{
		public NewThreadRule()
		{
		}

		/// <summary>
		/// Test whether the rule is true for a connection
		/// </summary>
		/// <param name="connection">A connected user</param>
		/// <returns>True if the rule applies to the connection; otherwise false</returns>
		public override bool IsMatch(ConnectionData connection)
		{
			// A Subject starting with "Re:" in any case, or any References header, marks a reply;
			// the && binds before ||, so a null Subject still falls through to the References
			// check.
			if (connection.CurrentCommand.PostedArticle.Subject != null &&
				connection.CurrentCommand.PostedArticle.Subject.ToUpper(System.Globalization.CultureInfo.InvariantCulture).StartsWith("RE:") ||
				connection.CurrentCommand.PostedArticle.GetSingleHeader(Headers.References) != null)
			{
				return false;
			}
			// An article without a Subject or References counts as a new thread.
			return true;
		}

		public override void NotifySaved(ConnectionData connection)
		{
		}


		/// <summary>
		/// Gets a string representation of the new thread rule
		/// </summary>
		/// <returns>A string representation of the new thread rule</returns>
		public override string ToString()
		{
			return "the message is the start of a new thread";
		}
	}
}
