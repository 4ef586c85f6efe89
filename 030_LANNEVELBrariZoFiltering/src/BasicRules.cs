using System;
using System.ComponentModel;
using System.Text;
using LANNEVEL.BrariZo.Common;

namespace LANNEVEL.BrariZo.Filtering
{
	/// <summary>
	/// Filters articles containing a specific amount of quoted material.
	/// </summary>
	[Description("Limit articles with large amounts of quoted material")]
	public class QuotingRule : Rule
	{
		private int _iMaxQuoted;

		/// <summary>
		/// Constructs a new <see cref="QuotingRule"/> instance.
		/// </summary>
		public QuotingRule()
		{
			// Articles with half or more quoted lines match by default.
			_iMaxQuoted = 50;
		}

		/// <summary>
		///	Gets or sets the maximum percentage of quoted material in an article.
		/// </summary>
		[Category("Limits")]
		[Description("The maximum percentage of quoted material in the article")]
		public int MaxQuotedPercent
		{
			get { return _iMaxQuoted; }
			set { _iMaxQuoted = value; }
		}

		/// <summary>
		/// Returns a boolean indicating if the rule has matched the client's connection.
		/// </summary>
		/// <param name="connection">The client's connection.</param>
		/// <returns>True if the rule matches; otherwise false.</returns>
		public override bool IsMatch(ConnectionData connection)
		{
			int iLines = 0, iQuoted = 0;
			if(connection.CurrentCommand.PostedArticle.ClientArticle.Text == null)
			{
				return false;
			}

			string strBody = connection.CurrentCommand.PostedArticle.ClientArticle.Text;
			string strLine;
			// Splits on LF only, so CRLF lines keep a trailing CR, which does not affect the
			// first-character test.
			string[] lines = strBody.Split('\n');
			for(int i = 0; i < lines.Length; i++, iLines++)
			{
				strLine = lines[i];
				if(strLine.Length > 0)
				{
					switch(strLine[0])
					{
						case ':':
						case '>':
						case '|':
							iQuoted++;
							break;
						// A line starting with '<' subtracts one, so the quoted count can fall
						// below zero.
						case '<':
							iQuoted--;
							break;
					}
				}
			}

			// Every line counts, blank ones included; with 10 lines of which 6 start with '>',
			// this is 60 percent, which meets the default 50. Text is never null here, so Split
			// gives at least one line and the divisor is never zero.
			double iThisQuoted = ((double)iQuoted/(double)iLines) * 100.0;
			return iThisQuoted >= MaxQuotedPercent;
		}

		/// <summary>
		/// Notifies the <see cref="Rule"/> that the article was successfully saved.
		/// </summary>
		/// <param name="connection">The client's connection.</param>
		/// <remarks>
		/// This method allows the <see cref="Rule" /> or <see cref="Action" /> to
		/// save state information, for example updating the last-posted time. 
		/// </remarks>
		public override void NotifySaved(ConnectionData connection)
		{
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			return string.Format("the message contains more than {0}% quoted material", MaxQuotedPercent);
		}
	}

	/// <summary>
	/// Filters identical messages from the news server.
	/// </summary>
	[Description("Limit duplicate articles")]
	public class IdenticalRule : Rule
	{
		private string[] _strRecentMessages;
		private int _iNextMessage;
		private int _iMaxMessages;
		private System.Security.Cryptography.MD5 _oMD5;

		/// <summary>
		/// Create a new IdenticalRule instance.
		/// </summary>
		public IdenticalRule() : base()
		{
			_oMD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
			MaxMessages = 10;
		}

		/// <summary>
		///	Gets or sets the maximum number of messages to compare to.
		/// </summary>
		[Category("Data")]
		[Description("The number of messages that new messages will be compared to")]
		public int MaxMessages
		{
			get { return _iMaxMessages; }
			set 
			{ 
				_iMaxMessages = value;
				// Setting the size throws away every stored hash and restarts the write position.
				_strRecentMessages = new string[MaxMessages]; 
				_iNextMessage = 0;
			}
		}

		/// <summary>
		/// Returns a boolean indicating if the rule has matched the client's connection.
		/// </summary>
		/// <param name="connection">The client's connection.</param>
		/// <returns>True if the rule matches; otherwise false.</returns>
		public override bool IsMatch(ConnectionData connection)
		{
			if(connection.CurrentCommand.PostedArticle.BodyData.Length == 0)
			{
				return false;
			}

			string strMessageHash = GetHash(connection);
			// Unfilled slots are null and never equal a Base64 hash, so an empty history matches
			// nothing.
			foreach(string str in _strRecentMessages)
			{
				if(strMessageHash == str) return true;
			}
			return false;
		}
		
		/// <summary>
		/// Notifies the <see cref="Rule"/> that the article was successfully saved.
		/// </summary>
		/// <param name="connection">The client's connection.</param>
		/// <remarks>
		/// This method allows the <see cref="Rule" /> or <see cref="Action" /> to
		/// save state information, for example updating the last-posted time. 
		/// </remarks>
		public override void NotifySaved(ConnectionData connection)
		{
			lock(this)
			{
				_strRecentMessages[_iNextMessage] = GetHash(connection);
				_iNextMessage++;
				// The history is a ring buffer: after MaxMessages saves the oldest hash is
				// overwritten.
				if(_iNextMessage == MaxMessages) _iNextMessage = 0;
			}
		}

		private string GetHash(ConnectionData connection)
		{
			byte[] subject = Encoding.UTF8.GetBytes(connection.CurrentCommand.PostedArticle.ClientArticle.Subject);
			byte[] author = connection.CurrentCommand.PostedArticle.GetSingleHeader(Headers.From);
			byte[] newsgroups = connection.CurrentCommand.PostedArticle.GetSingleHeader(Headers.Newsgroups);
			byte[] body = Encoding.UTF8.GetBytes(GetBodyText(connection.CurrentCommand.PostedArticle));

			if(subject == null) subject = new byte[0];
			if(author == null)  author = new byte[0];
			if(newsgroups == null) newsgroups = new byte[0];
			if(body == null) body = new byte[0];
			
			// Body, subject, author and newsgroups are joined with no separators, so two articles
			// with the same joined bytes hash the same.
			byte[] toHash = new byte[body.Length + subject.Length + author.Length + newsgroups.Length];
			body.CopyTo(toHash, 0);
			subject.CopyTo(toHash, body.Length);
			author.CopyTo(toHash, body.Length + subject.Length);
			newsgroups.CopyTo(toHash, body.Length + subject.Length + author.Length);

			byte[] bHash;
			// The MD5 instance is shared by all callers, so hashing is serialized on it.
			lock(_oMD5)
			{
				bHash = _oMD5.ComputeHash(toHash);
			}
			return Convert.ToBase64String(bHash);
		}

		private string GetBodyText(NewsArticle article)
		{
			StringBuilder sbReturn = new StringBuilder();
			
			// Empty lines are dropped and every line is trimmed, so changes in blank lines and
			// indentation do not defeat duplicate detection.
			foreach(string line in article.ClientArticle.Text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				sbReturn.Append(line.Trim());
			}
			
			return sbReturn.ToString();
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			return string.Format(
				"the message is identical to one of the last {0} recently posted messages",
				MaxMessages);
		}
	}

	/// <summary>
	/// Filters articles containing a keyword.
	/// </summary>
	[Description("Limit articles containing specific keywords")]
	public class KeywordRule : Rule
	{
		private string[] _strKeywords;

		/// <summary>
		/// Create a new KeywordRule instance.
		/// </summary>
		public KeywordRule()
		{
			// The default list holds one empty keyword, and every body contains the empty string,
			// so the default rule matches any article with a body.
			_strKeywords = new string[] { "" };
		}

		/// <summary>
		///	Gets or sets the keywords to search for.
		/// </summary>
		[Description("The keywords to search for")]
		[Category("Data")]
		public string[] Keywords
		{
			get { return _strKeywords; }
			set { _strKeywords = value; }
		}

		/// <summary>
		/// Returns a boolean indicating if the rule has matched the client's connection.
		/// </summary>
		/// <param name="connection">The client's connection.</param>
		/// <returns>True if the rule matches; otherwise false.</returns>
		public override bool IsMatch(ConnectionData connection)
		{
			if(connection.CurrentCommand.PostedArticle.Body == null)
			{
				return false;
			}

			foreach(string strWord in Keywords)
			{
				// Ordinal, case-sensitive search for each keyword; the first hit matches.
				if(connection.CurrentCommand.PostedArticle.Body.IndexOf(strWord) > -1) 
					return true;
			}

			return false;
		}

		/// <summary>
		/// Notifies the <see cref="Rule"/> that the article was successfully saved.
		/// </summary>
		/// <param name="connection">The client's connection.</param>
		/// <remarks>
		/// This method allows the <see cref="Rule" /> or <see cref="Action" /> to
		/// save state information, for example updating the last-posted time. 
		/// </remarks>
		public override void NotifySaved(ConnectionData connection)
		{
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("the message contains any of the keywords");

			// Despite its name, this flag is set once the first keyword has been written, so
			// commas go only between keywords.
			bool bFirst = false;
			foreach(string k in Keywords)
			{
				if(bFirst)
				{
					sb.Append(",");
				}
				else
				{
					bFirst = true;
				}

				sb.Append(" ");
				sb.Append(k);
			}

			return sb.ToString();
		}
	}
}
