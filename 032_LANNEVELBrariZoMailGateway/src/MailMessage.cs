using System.IO;
using System.Text;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.Common.IO;

namespace LANNEVEL.BrariZo.MailGateway
{
	/// <summary>
	/// Wraps an incoming mail read from a line reader as a news article on the main virtual server.
	/// </summary>
	public class MailMessage
	{
		#region Instance Variables
		private NewsArticle _oArticle;
		#endregion

		#region Constructors
		protected MailMessage()
		{
		}

		internal MailMessage(BinaryLineReader reader)
		{
			Read(reader);
		}
		#endregion

		#region Protected Methods
		protected void Read(BinaryLineReader reader)
		{
			// Read the data
			_oArticle = new NewsArticle(CoreService.Current.VirtualServerCache.MainServer, reader, true);
		}
		#endregion

		#region Public Properties
		public NewsArticle Article
		{
			get
			{
				return _oArticle;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Mutates and returns the same wrapped article, so calling this twice applies the header
		/// changes again to the already converted article.
		/// </summary>
		public NewsArticle ConvertToNewsArticle(string newsgroups)
		{
			// The supplied newsgroups apply only when the mail did not name its own.
			if (_oArticle.Newsgroups == null)
			{
				_oArticle.Newsgroups = newsgroups;
			}

			// Required headers are checked before the name headers are rewritten, so the rewrite
			// works on a complete header set.
			_oArticle.CheckRequiredHeaders();

			FixNameHeader(_oArticle, "From");
			FixNameHeader(_oArticle, "Sender");
			FixNameHeader(_oArticle, "Approved");

			// RFC 1036 only enables a comma space separated list in the newsgroups header
			// This conflicts with RFC 822, which allows comma only
			_oArticle.DeleteHeaderValue("To");

			// Since we send return path as Sender, we don't need it when
			// it gets back from the server. Just use return-path instead of Sender, but this
			// might have to apply to other headers such as "In-Reply-To"
			string strReturnPath = _oArticle.GetSingleHeaderString("Return-Path");

			// When Return-Path is present it overwrites whatever Sender the mail carried.
			if (strReturnPath != null)
			{
				_oArticle.SetHeaderValue(Headers.Sender, strReturnPath);
			}

			// A mail reply normally carries only In-Reply-To; copying it into References lets news
			// threading find the parent, but an existing References header is left untouched.
			if (_oArticle.GetSingleHeaderString(Headers.References) == null)
			{
				string strInReplyTo = _oArticle.GetSingleHeaderString("In-Reply-To");

				if (strInReplyTo != null)
				{
					_oArticle.SetHeaderValue(Headers.References, strInReplyTo);
				}
			}

			// Don't send extended headers back to the client
			_oArticle.DeleteHeaderValue(Headers.Content_Language);
			_oArticle.DeleteHeaderValue(Headers.Content_Type);
			_oArticle.DeleteHeaderValue(Headers.Content_Transfer_Encoding);
			_oArticle.DeleteHeaderValue(Headers.MIME_Version);
			_oArticle.DeleteHeaderValue(Headers.Organization);
			_oArticle.DeleteHeaderValue(Headers.X_Mailer);
			_oArticle.DeleteHeaderValue(Headers.X_Original_Trace);
			_oArticle.DeleteHeaderValue(Headers.X_MimeOLE);
			_oArticle.DeleteHeaderValue(Headers.NNTPPostingHost);
			_oArticle.DeleteHeaderValue(Headers.X_Newsreader);
			_oArticle.DeleteHeaderValue(Headers.XTrace);

			return _oArticle;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Rewrites a mail-style name header into news form; a missing header is left absent rather
		/// than created empty.
		/// </summary>
		private void FixNameHeader(NewsArticle article, string header)
		{
			string strValue = article.GetSingleHeaderString(header);

			if (strValue != null)
			{
				strValue = LANNEVEL.Common.Encoding.MessageEncoder.MailToNewsName(strValue);
				article.SetHeaderValue(header, strValue);
			}
		}
		#endregion
	}
}
