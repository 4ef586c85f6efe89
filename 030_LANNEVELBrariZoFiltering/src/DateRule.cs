namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.ComponentModel;
	using LANNEVEL.BrariZo.Common;
	using LANNEVEL.Common.Net;

	/// <summary>
	/// Summary description for DateRule.
	/// </summary>
	[Description("Limit articles posted with wrong date")]
	public class DateRule : Rule
	{
		private int _iMaxDifference;

		/// <summary>
		/// Initializes a new instance of the <see cref="DateRule"/> class.
		/// </summary>
		public DateRule()
		{
			_iMaxDifference = 60;	// 1 hour by default
		}

		/// <summary>
		/// Gets or sets the MaxDifference property
		/// </summary>
		/// <value>A <see cref="System.Int32"/> value containing the time in minutes.</value>
		[Category("Limits"), Description("The maximum difference between the article date and the server clock, in minutes")]
		public int MaxDifference
		{
			get
			{
				return this._iMaxDifference;
			}
			set
			{
				this._iMaxDifference = value;
			}
		}

		/// <summary>
		/// Test whether the rule is true for a connection
		/// </summary>
		/// <param name="connection">A connected user</param>
		/// <returns>True if the rule applies to the connection; otherwise false</returns>
		public override bool IsMatch(ConnectionData connection)
		{
			string	date = connection.CurrentCommand.PostedArticle.Date;
			// An article with no Date header never matches this rule.
			if (String.IsNullOrEmpty(date))
			{
				return false;
			}

			try
			{
				DateTimeTZ	articleTime = new DateTimeTZ(date);
				DateTime	currentTime = System.DateTime.UtcNow;
				// The difference is taken in UTC on both sides, so the article's time zone does
				// not matter.
				TimeSpan	difference = articleTime.UtcDateTime - currentTime;

				// Rounded up, so a skew of 60.2 minutes counts as 61 and exceeds the default of
				// 60.
				int diffMinutes = (int)Math.Ceiling(Math.Abs(difference.TotalMinutes));
				
				return (diffMinutes > MaxDifference);
			}
			catch
			{
				// A date that cannot be parsed is let through rather than treated as wrong.
				return false;
			}
		}

		public override void NotifySaved(ConnectionData connection)
		{
		}

		/// <summary>
		/// Gets a string representation of the date rule
		/// </summary>
		/// <returns>A string representation of the date rule</returns>
		public override string ToString()
		{
			return String.Format("the message is posted with a date more than {0} minutes different from the server clock", MaxDifference);
		}
	}
}
