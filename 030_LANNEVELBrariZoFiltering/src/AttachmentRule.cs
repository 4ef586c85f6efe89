namespace LANNEVEL.BrariZo.Filtering
{
	using System;
	using System.IO;
	using System.ComponentModel;
	using LANNEVEL.BrariZo.Common;

	/// <summary>
	/// Summary description for AttachmentRule.
	/// </summary>
	[Description("Limit articles with attached files")]
	public class AttachmentRule : Rule
	{
		private string	_strExtension;

		/// <summary>
		/// Initializes a new instance of the <see cref="AttachmentRule"/> class.
		/// </summary>
		public AttachmentRule()
		{
			// An empty extension means any attachment matches.
			Extension = String.Empty;
		}

		/// <summary>
		/// Gets or sets the Extension property
		/// </summary>
		/// <value>A <see cref="System.String"/> value containing the filename extension.</value>
		[Category("Data"), Description("The filename extension, if any, an attached file must have")]
		public string Extension
		{
			get
			{
				return _strExtension;
			}
			set
			{
				// A missing leading dot is added, so "exe" and ".exe" are stored the same way; a
				// null value would throw here.
				if (value != String.Empty && !value.StartsWith("."))
				{
					value = "." + value;
				}
				_strExtension = value;
			}
		}

		/// <summary>
		/// Test whether the rule is true for a connection
		/// </summary>
		/// <param name="connection">A connected user</param>
		/// <returns>True if the rule applies to the connection; otherwise false</returns>
		public override bool IsMatch(ConnectionData connection)
		{
			foreach (ClientNewsArticleAttachment attachment in connection.CurrentCommand.PostedArticle.ClientArticle.Attachments)
			{
				// With no extension set, the first attachment is enough; an article with no
				// attachments never matches.
				if (Extension == string.Empty)
				{
					return true;
				}

				// Path.GetExtension keeps the dot, which is why Extension is stored with one; the
				// comparison ignores case.
				if (StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetExtension(attachment.FileName), Extension) == 0)
				{
					return true;
				}
			}

			return false;
		}

		public override void NotifySaved(ConnectionData connection)
		{
		}


		/// <summary>
		/// Gets a string representation of the attachment rule
		/// </summary>
		/// <returns>A string representation of the attachment rule</returns>
		public override string ToString()
		{
			string	str = "the message contains attached files";

			if (Extension != String.Empty)
			{
				str += " with the extension '" + Extension + "'";
			}

			return str;
		}
	}
}
