namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.ComponentModel;
	using LANNEVEL.BrariZo.Common;

	/// <summary>
	/// Summary description for HtmlRule.
	/// </summary>
	[Description("Limit articles with HTML formatting")]
	public class HtmlRule : Rule
	{
		public HtmlRule()
		{
		}

		/// <summary>
		/// Test whether the rule is true for a connection
		/// </summary>
		/// <param name="connection">A connected user</param>
		/// <returns>True if the rule applies to the connection; otherwise false</returns>
		public override bool IsMatch(ConnectionData connection)
		{
			// Any nonempty HTML part counts, whatever else the article holds.
			return !String.IsNullOrEmpty(connection.CurrentCommand.PostedArticle.ClientArticle.Html);
		}

		public override void NotifySaved(ConnectionData connection)
		{
		}

		/// <summary>
		/// Gets a string representation of the html rule
		/// </summary>
		/// <returns>A string representation of the html rule</returns>
		public override string ToString()
		{
			return "the message contains HTML formatting";
		}
	}
}
