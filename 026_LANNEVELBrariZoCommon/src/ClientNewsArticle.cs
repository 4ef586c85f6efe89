/*
 * Wraps a stored news article and exposes its decoded headers, body text, HTML and attachments.
 * Each property fills its cache on first read. ParseBody turns the article into a MIME message. A
 * single-part body is either kept as HTML or has its uuencoded files cut out into attachments. A
 * multipart body is walked by ExtractMIMEParts. FullReferences follows the References header back
 * through older articles fetched from the main server's article collection.
 */
using System;
using System.Text;
using LANNEVEL.Common.Net;
using LANNEVEL.Common.MIME;

using MIME = LANNEVEL.Common.MIME;

namespace LANNEVEL.BrariZo.Common
{
	public class ClientNewsArticle : MarshalByRefObject
	{
		#region Fields
		/// <summary>
		/// The wrapped article is the only input; every other field is a cache filled from it on
		/// first read and not refreshed after that.
		/// </summary>
		private NewsArticle _oArticle;
		private string _strText;
		private string _strHTML;
		private ClientNewsArticleAttachments _oAttachments;

		private string _strMessageID;
		private string _strFrom;
		private string _strSubject;
		private string _strNewsgroups;
		private DateTimeTZ _dtDate;

		private string _strName;
		private string _strEMail;

		private string[] _strReferences;
		#endregion

		#region Constructors
		internal ClientNewsArticle(NewsArticle article)
		{
            _oArticle = article;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Fills all three body caches in one pass: attachments first, then HTML and text, which
		/// are set to empty strings when absent. Whichever of Text, Html or Attachments is read
		/// first causes the only parse.
		/// </summary>
		private void ParseBody()
		{
            _oAttachments = new ClientNewsArticleAttachments();
			string type = _oArticle.GetSingleHeaderString("Content-Type");
			if (type != null)
			{
				// The media type is lowercased and cut at the first ';', so "Text/HTML; charset=x"
				// becomes "text/html".
				type = type.ToLower();
			}
			if (type != null && type.IndexOf(';') > -1)
			{
				type = type.Substring(0, type.IndexOf(';'));
			}
			Message message;
			// A Content-Type that names a charset, or a UTF-8 body encoding, uses the two-flag
			// ToString overload; any other article is re-read with the body encoding's name passed
			// to the message.
			if ((type != null && _oArticle.GetSingleHeaderString("Content-Type").ToLower().IndexOf("charset=") != -1)
				||
				_oArticle.BodyEncoding == Encoding.UTF8)
			{
				message = new Message(_oArticle.ToString(true, true));
			}
			else
			{
				message = new Message(_oArticle.ToString(), _oArticle.BodyEncoding.BodyName);
			}
			// No MIME parts means a single-part body. It is kept as HTML only for text/html;
			// anything else is scanned for uuencoded files.
			if (message.Parts.Count == 0)
			{
				if (type != null && type == "text/html")
				{
					_strHTML = message.ToString();
				}
				else
				{
					string str = message.ToString();
					int offset = 0;
					LANNEVEL.Common.Encoding.UueMessage uueMessage = new LANNEVEL.Common.Encoding.UueMessage(str);
					foreach (LANNEVEL.Common.Encoding.UueFile file in uueMessage)
					{
						string begin = string.Empty;
						// File.Start and file.End are treated as inclusive positions in the
						// original text, and offset counts the characters already removed.
						// Example: for a 100-char body with a file at 10..29, the first 10 chars
						// and the chars from 30 on are kept, and offset becomes 20. A later file
						// at 50..59 is then cut at 30..39 of the shortened text.
						if (file.Start - offset - 1 > 0)
						{
							begin = str.Substring(0, file.Start - offset);
						}
						string end = string.Empty;
						if (file.End - offset < str.Length)
						{
							end = str.Substring(file.End - offset + 1);
						}
						str = begin + end;
						offset = offset + (file.End - file.Start) + 1;
						_oAttachments.Add(new ClientNewsArticleAttachment(file));
					}
					_strText = str;
				}
			}
			else
			{
				ExtractMIMEParts(message.Parts, type);
			}
			
			// Empty rather than null, so the lazy getters see the body as parsed and do not call
			// ParseBody again.
			if (_strHTML == null)
			{
				_strHTML = string.Empty;
			}
			if (_strText == null)
			{
				_strText = string.Empty;
			}
		}

		/// <summary>
		/// Walks the parts in order. Attachments are collected. The first text/plain and first
		/// text/html parts set the text and HTML. Any other part is recursed into with its own
		/// media type, stripped of parameters.
		/// </summary>
		private void ExtractMIMEParts(Parts parts, string contentType)
		{
			foreach (Part part in parts)
			{
				if (part.IsAttachment)
				{
					_oAttachments.Add(new ClientNewsArticleAttachment(part));
				}
				else if (part.ContentType.ToLower().StartsWith("text/plain"))
				{
					if (_strText == null)
					{
						_strText = part.ToString();
					}
					else
					{
						// Later text parts are appended only inside multipart/mixed; in any other
						// container, such as an alternative, the first one wins.
						if (contentType == "multipart/mixed")
						{
							_strText = _strText + "\r\n" + part.ToString();
						}
					}
				}
				else if (part.ContentType.ToLower().StartsWith("text/html"))
				{
					if (_strHTML == null)
					{
						_strHTML = part.ToString();
					}
					else
					{
						if (contentType == "multipart/mixed")
						{
							_strHTML = _strHTML + "\r\n" + part.ToString();
						}
					}
				}
				else
				{
					string type = part.ContentType.ToLower();
					if (type != null && type.IndexOf(';') > -1)
					{
						type = type.Substring(0, type.IndexOf(';'));
					}
					ExtractMIMEParts(part.Parts, type);		
				}
			}
		}
		#endregion

		public string Text
		{
			get
			{
				if (_strText == null)
				{
					ParseBody();
				}
				return _strText;
			}
		}

		public string Html
		{
			get
			{
				if (_strHTML == null)
				{
					ParseBody();
				}
				return _strHTML;
			}
		}

		public string MessageID
		{
			get
			{
				if (_strMessageID == null)
				{
					if (_oArticle.MessageID != null)
					{
						// A missing header is cached as an empty string, so the property never
						// returns null and the header is unescaped once.
						_strMessageID = LANNEVEL.Common.Encoding.MessageEncoder.UnescapeHeader(_oArticle.MessageID, false);
					}
					else
					{
						_strMessageID = string.Empty;
					}
				}
				return _strMessageID;
			}
		}

		public string Newsgroups
		{
			get
			{
				if (_strNewsgroups == null)
				{
					if (_oArticle.Newsgroups != null)
					{
						_strNewsgroups = LANNEVEL.Common.Encoding.MessageEncoder.UnescapeHeader(_oArticle.Newsgroups, false);
					}
					else
					{
						_strNewsgroups = string.Empty;
					}
				}
				return _strNewsgroups;
			}
		}

		public string From
		{
			get
			{
				if (_strFrom == null)
				{
					if (_oArticle.From != null)
					{
						_strFrom = LANNEVEL.Common.Encoding.MessageEncoder.UnescapeHeader(_oArticle.From, true);
					}
					else
					{
						_strFrom = string.Empty;
					}
				}
				return _strFrom;
			}
		}

		public string FromName
		{
			get
			{
				if (_strName == null)
				{
					// One decode fills both name and address, so reading either FromName or
					// FromEMail first caches both.
					MIME.Message.DecodeAddress(_oArticle.From, out _strName, out _strEMail);
				}
				return _strName;
			}
		}
		
		public string FromEMail
		{
			get
			{
				if (_strEMail == null)
				{
					MIME.Message.DecodeAddress(_oArticle.From, out _strName, out _strEMail);
				}
				return _strEMail;
			}
		}

		public string Subject
		{
			get
			{
				if (_strSubject == null)
				{
					if (_oArticle.Subject != null)
					{
						_strSubject = LANNEVEL.Common.Encoding.MessageEncoder.UnescapeHeader(_oArticle.Subject, false);
					}
					else
					{
						_strSubject = string.Empty;
					}
				}
				return _strSubject;
			}
		}

		public DateTimeTZ Date
		{
			get
			{
				// A missing or unparsable Date falls back to the current time. That value is
				// cached, so later reads return the time of the first read.
				if (_dtDate == null)
				{
					try
					{
						if (_oArticle.Date != null)
						{
							_dtDate = new DateTimeTZ(LANNEVEL.Common.Encoding.MessageEncoder.UnescapeHeader(_oArticle.Date, true));
						}
						else
						{
							_dtDate = DateTimeTZ.Now;
						}
					}
					catch (FormatException)
					{
						_dtDate = DateTimeTZ.Now;
					}
				}
				return _dtDate;
			}
		}

		public ClientNewsArticleAttachments Attachments
		{
			get
			{
				if (_oAttachments == null)
				{
					ParseBody();
				}
				return _oAttachments;
			}
		}

		public string[] FullReferences
		{
			get
			{
				if (_strReferences == null)
				{
					// Walks up the thread. Each pass puts the References of the current article in
					// front of those gathered so far and then loads the oldest article named so far
					// from the main server. The walk stops
					// at an article with no References, or when the lookup returns null.
					NewsArticle lookup = _oArticle;
					while (lookup != null)
					{
						string[] references = GetReferences(lookup);
						// The first pass stores this article's own list, which may be empty; an
						// empty list then stops the loop, and an empty array is returned.
						if (_strReferences == null)
						{
							_strReferences = references;
						}
						else if (references.Length > 0)
						{
							// Older references go in front. Example: this article has "r1 r2"; r1
							// has "r0"; the result becomes [r0, r1, r2], and r0 is looked up next.
							string[] newArray = new string[_strReferences.Length + references.Length];
							references.CopyTo(newArray, 0);
							_strReferences.CopyTo(newArray, references.Length);
							_strReferences = newArray;
						}
						if (references.Length == 0)
						{
							break;
						}
						lookup = CoreService.Current.VirtualServerCache.MainServer.Articles[_strReferences[0]];
					}
				}
				return _strReferences;
			}
		}

		private string[] GetReferences(NewsArticle article)
		{
			// A missing or empty header yields a zero-length array, so callers can test Length
			// without a null check. Otherwise the header is split on single spaces.
			string referencesRaw = article.GetSingleHeaderString(Headers.References);
			if (referencesRaw != null && referencesRaw != string.Empty)
			{
				return referencesRaw.Split(' ');
			}
			return new string[0];
		}
	}
}
