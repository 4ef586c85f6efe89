namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.ComponentModel;
	using LANNEVEL.BrariZo.Common;

	/// <summary>
	/// Summary description for SizeRule.
	/// </summary>
	[Description("Limit articles over a specific size")]
	public class SizeRule : Rule
	{
		private int	_iMaxBytes;

		/// <summary>
		/// Initializes a new instance of the <see cref="SizeRule"/> class.
		/// </summary>
		public SizeRule()
		{
			// 10 * 1024 = 10240 bytes.
			MaxBytes = 10 * 1024;	// 10KB
		}

		/// <summary>
		/// Gets or sets the MaxBytes property
		/// </summary>
		/// <value>A <see cref="System.Int32"/> value containing the maximum allowed size, in bytes, of the article body.</value>
		[Category("Limits"), Description("The maximum size in bytes of the message body")]
		public int MaxBytes
		{
			get
			{
				return this._iMaxBytes;
			}
			set
			{
				this._iMaxBytes = value;
			}
		}

		/// <summary>
		/// Test whether the rule is true for a connection
		/// </summary>
		/// <param name="connection">A connected user</param>
		/// <returns>True if the rule applies to the connection; otherwise false</returns>
		public override bool IsMatch(ConnectionData connection)
		{
			// Only the body size is compared; headers do not count.
			return (connection.CurrentCommand.PostedArticle.BodyBytes > MaxBytes);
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
			// Whole units are shown, so 20000 bytes reads as 19 KB.
			if (MaxBytes < 1024)
			{
				return String.Format("the message has a body bigger than {0} bytes", MaxBytes);
			}
			if (MaxBytes < 1024 * 1024)
			{
				return String.Format("the message has a body bigger than {0} KB", MaxBytes / 1024);
			}

			return String.Format("the message has a body bigger than {0} MB", MaxBytes / 1024 / 1024);
		}
	}
}
