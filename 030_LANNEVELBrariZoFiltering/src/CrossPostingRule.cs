namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.ComponentModel;
	using LANNEVEL.BrariZo.Common;

	/// <summary>
	/// Summary description for CrossPostingRule.
	/// </summary>
	[Description("Limit crossposting of articles")]
	public class CrossPostingRule : Rule
	{
		private int _iMaxGroups;

		/// <summary>
		/// Initializes a new instance of the <see cref="CrossPostingRule"/> class.
		/// </summary>
		public CrossPostingRule()
		{
			// The default allows up to five newsgroups.
			_iMaxGroups = 5;
		}

		/// <summary>
		/// Gets or sets the MaxNewsgroups property
		/// </summary>
		/// <value>A <see cref="System.Int32"/> value containing the maximum number of newsgroups an article may be crossposted to.</value>
		[Category("Limits"), Description("The maximum number of newsgroups an article may be sent to")]
		public int MaxNewsgroups
		{
			get
			{
				return this._iMaxGroups;
			}
			set
			{
				this._iMaxGroups = value;
			}
		}

		/// <summary>
		/// Test whether the rule is true for a connection
		/// </summary>
		/// <param name="connection">A connected user</param>
		/// <returns>True if the rule applies to the connection; otherwise false</returns>
		public override bool IsMatch(ConnectionData connection)
		{
			string	newsgroups = connection.CurrentCommand.PostedArticle.Newsgroups;
			if (newsgroups != null)
			{
				// For example, "a,b,c" gives three groups; an empty entry from a trailing comma is
				// counted as well.
				return (newsgroups.Split(',').Length > this.MaxNewsgroups);
			}
			return false;
		}

		public override void NotifySaved(ConnectionData connection)
		{
		}
	
		/// <summary>
		/// Gets a string representation of the cross posting rule
		/// </summary>
		/// <returns>A string representation of the cross posting rule</returns>
		public override string ToString()
		{
			return String.Format("the message is crossposted to more than {0} newsgroups", MaxNewsgroups);
		}
	}
}
