/*
 * Stores news articles in database tables and maps them back into NewsArticle objects. A save runs
 * in two steps. Save writes the Messages row and one Headers row per extra header inside a
 * transaction held by the returned DatabaseStorageToken, and Saved commits it. Any error inside
 * Save disposes the token and its transaction. LoadArticle rebuilds an article from the same
 * columns and fetches bodies marked with BODY_DATABASE_TAG through DatabaseFunctions.Current;
 * header and body bytes pass through SerializeHeaderValue and DeserializeHeaderValue. The
 * IArticleIndexLookup members read and write the GroupMessages table, which ties a Message-ID to
 * newsgroup article numbers.
 */
using System;
using System.Text;
using System.Data;
using System.Collections.Generic;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.Common.Net;

namespace LANNEVEL.BrariZo.Database
{
	/// <summary>
	/// Carries a pending save from Save to Saved: the Message-ID, the group indexes already
	/// recorded for it, and the open transaction that Saved commits or Dispose releases.
	/// </summary>
	internal class DatabaseStorageToken : MarshalByRefObject, IStorageToken, IDisposable
	{
		private	string							_strMessageID;
		private	List<ArticleIndex>	_oIndexes;
		private	bool							_bExisting;
		private	BrariZoTransaction	_oTransaction;

		public DatabaseStorageToken(string messageid, ArticleIndex[] indexes)
		{
			_strMessageID = messageid;
			_oIndexes = new List<ArticleIndex>();
			if (indexes != null)
			{
				_oIndexes.AddRange(indexes);
			}
			// Existing is fixed here and is true only when a non-empty array is passed, so indexes
			// added later through Indexes do not change it.
			_bExisting = indexes != null && indexes.Length > 0;
			_oTransaction = new BrariZoTransaction();
		}

		#region Properties

		public	string			MessageID
		{
			get { return _strMessageID; }
		}

		public	IList<ArticleIndex>	Indexes
		{
			get { return _oIndexes; }
		}

		public	bool			Existing
		{
			get { return _bExisting; }
		}

		public	BrariZoTransaction Transaction
		{
			get { return _oTransaction; }
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// Save calls this when it fails, so a failed save leaves nothing for Saved to commit.
			_oTransaction.Dispose();
		}

		#endregion
	}

  [BrariZoModule("Database", "Provides access to a database to store and retrieve messages", 5, 0, 0, 0, true)]
  public class DatabaseStorage : MarshalByRefObject, IStorage, IArticleIndexLookup, IDisposable
	{
		/// <summary>
		/// Prefix stored in Messages.Body when the body is kept outside the row; the text after it
		/// is the key that SaveBody returned and that LoadBody receives.
		/// </summary>
		internal	const string	BODY_DATABASE_TAG = "\x02\r\nDatabase\r\n";

		private	IVirtualServerList	_oVirtualServerList;
		private	INewsgroupList	_oMasterNewsgroupList;

	  public DatabaseStorage()
		{
			// Replaces the process-wide DatabaseFunctions.Current, which Settings and the body
			// save and load calls in this file all read, so the most recently constructed instance
			// sets the module they use.
			DatabaseFunctions.Current = new DatabaseModule();
			_oVirtualServerList = new DatabaseVirtualServerList();
			_oMasterNewsgroupList = new DatabaseNewsgroupList(this);
		}

    public ModuleSettings Settings
    {
			get { return DatabaseFunctions.Current.Settings; }
      set { DatabaseFunctions.Current.Settings = value; }
		}

		public	IVirtualServerList VirtualServerList
		{
			get { return _oVirtualServerList; }
		}

		public	IArticleIndexLookup ArticleLookup
		{
			get { return this; }
		}

		public	INewsgroupList	MasterNewsgroupList
		{
			get { return _oMasterNewsgroupList; }
		}

		public	INewsgroupList	GetVirtualServerNewsgroupList(VirtualServer server)
		{
			return new DatabaseVirtualServerNewsgroupList(server.ID);
		}

		public	INewsgroupStorage Open(Newsgroup newsgroup)
		{
			return new DatabaseNewsgroup(this, newsgroup);
		}

		#region IArticleRepository Members

    /// <summary>
    /// LoadArticle closes the reader itself and throws ArgumentOutOfRangeException when no row
    /// matches the Message-ID.
    /// </summary>
    public NewsArticle Load(string messageid)
    {
	    ParameterSettings param = DatabaseFunctions.CreateParam("Messages.MessageID", messageid);
	    using (BrariZoTransaction trans = new BrariZoTransaction(true))
		    {
			    IDataReader	data = trans.ExecuteQuery("SELECT MessageID, Subject, PostedDate, TimeZoneBias, FromName, Body, ReferencedMessages, BodyLines, BodyBytes FROM Messages WHERE MessageID = ?", param);
			    return LoadArticle(trans, data);
	    }
    }

		public IStorageToken Save(NewsArticle article, bool unique)
    {
			// Passing null indexes makes the token report Existing as false; if the message is
			// already stored, its group indexes are added further down instead.
			DatabaseStorageToken	result = new DatabaseStorageToken(article.MessageID, null);
			BrariZoTransaction		trans = result.Transaction;
			try
			{

			DateTimeTZ	dt;
			try
			{
				// An unparsable Date header falls back to the current time rather than failing the
				// save.
				dt = new LANNEVEL.Common.Net.DateTimeTZ(article.Date);
			}
			catch (FormatException)
			{
				dt = LANNEVEL.Common.Net.DateTimeTZ.Now;
			}

			// SaveBody may keep the body elsewhere and return a key; a null return means the
			// serialized body bytes go into the Body column directly.
			string bodyData = DatabaseFunctions.Current.SaveBody(article);
			string bodyString;
			if (bodyData != null)
			{
				bodyString = DatabaseStorage.BODY_DATABASE_TAG + bodyData;
			}
			else
			{
				bodyString = DatabaseStorage.SerializeHeaderValue(article.BodyData);
			}

			ParameterSettings paramID = DatabaseFunctions.CreateParam("Messages.MessageID", article.MessageID);
			ParameterSettings paramSubject = DatabaseFunctions.CreateParam("Messages.Subject", DatabaseStorage.SerializeHeaderValue(article.GetSingleHeader(Headers.Subject)));
			ParameterSettings paramPosted = DatabaseFunctions.CreateParam("Messages.PostedDate", dt.DateTime);
			ParameterSettings paramTimeZone = DatabaseFunctions.CreateParam("Messages.TimeZoneBias", dt.TimeZoneBias);
			ParameterSettings paramFrom = DatabaseFunctions.CreateParam("Messages.FromName", DatabaseStorage.SerializeHeaderValue(article.GetSingleHeader(Headers.From)));
			ParameterSettings paramBody = DatabaseFunctions.CreateParam("Messages.Body", bodyString);
			ParameterSettings paramRef = DatabaseFunctions.CreateParam("Messages.ReferencedMessages", DatabaseStorage.SerializeHeaderValue(article.GetSingleHeader(Headers.References)));
			ParameterSettings paramBodyLines = DatabaseFunctions.CreateParam("Messages.BodyLines", article.BodyLines);
			ParameterSettings paramBodyBytes = DatabaseFunctions.CreateParam("Messages.BodyBytes", article.BodyBytes);
			try
			{
				// The insert is tried first, and any failure is then sorted out by checking
				// whether the Message-ID already has a row.
				trans.ExecuteNonQuery("INSERT INTO Messages (MessageID, Subject, PostedDate, TimeZoneBias, FromName, Body, ReferencedMessages, BodyLines, BodyBytes) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)", paramID, paramSubject, paramPosted, paramTimeZone, paramFrom, paramBody, paramRef, paramBodyLines, paramBodyBytes);
			}
			catch (Exception insertError)
			{
				bool	newArticle = false;
				IDataReader	lookup = trans.ExecuteQuery("SELECT MessageID FROM Messages WHERE MessageID = ?", paramID);
				try
				{
					// An existing row is an error only when unique is set; otherwise the stored
					// row is overwritten below. No row means the insert failed for another reason,
					// which is reported with the original error text.
					if (lookup.Read())
					{
						if (unique)
						{
							throw new ArgumentException("Another message with the same Message-ID already exists");
						}
						newArticle = true;
					}
					else
					{
						throw new ArgumentException(string.Format("Unexpected error saving message - {0}", insertError.Message));
					}
				}
				finally
				{
					trans.CloseResults(lookup);
				}

				if (newArticle)
				{
					try
					{
						trans.ExecuteNonQuery("UPDATE Messages SET Subject = ?, PostedDate = ?, TimeZoneBias = ?, FromName = ?, Body = ?, ReferencedMessages = ?, BodyLines = ?, BodyBytes = ? WHERE MessageID = ?", paramSubject, paramPosted, paramTimeZone, paramFrom, paramBody, paramRef, paramBodyLines, paramBodyBytes, paramID);
						// Old extra headers are removed so that only the set inserted by the loop
						// below remains for this Message-ID.
						trans.ExecuteNonQuery("DELETE FROM Headers WHERE MessageID = ?", paramID);
					}
					catch (Exception ex)
					{
						throw new ArgumentException(string.Format("Unexpected error saving message - {0}", ex.Message));
					}

					// Group numbers the message already holds are copied into the token, where the
					// caller sees them through Indexes.
					IDataReader	groups = trans.ExecuteQuery("SELECT Groups.Name, GroupMessages.ID FROM GroupMessages, Groups WHERE GroupMessages.GroupID = Groups.ID AND MessageID = ?", paramID);
					try
					{
						while (groups.Read())
						{
							string	Name = groups.GetString(0).Trim();
							int		ID = (int) groups.GetInt32(1);
							result.Indexes.Add(new ArticleIndex(Name, ID));
						}
					}
					finally
					{
						trans.CloseResults(groups);
					}
				}
			}

			foreach (string header in article.HeaderNames)
			{
				// The five headers kept in Messages columns are skipped, compared without regard
				// to case.
				if (StringComparer.InvariantCultureIgnoreCase.Compare(header, "Message-ID") != 0
					&& StringComparer.InvariantCultureIgnoreCase.Compare(header, "Subject") != 0
					&& StringComparer.InvariantCultureIgnoreCase.Compare(header, "From") != 0
					&& StringComparer.InvariantCultureIgnoreCase.Compare(header, "Date") != 0
					&& StringComparer.InvariantCultureIgnoreCase.Compare(header, "References") != 0)
				{
					IEnumerable<byte[]>	values = article.GetMultilineHeader(header);
					StringBuilder	sb = new StringBuilder();
					// first turns true after the first value, so \x01 goes between values and
					// never before the first: values "a" and "b" give "a\x01b".
					bool	first = false;
					foreach (byte[] val in values)
					{
						if (first)
						{
							sb.Append("\x01");
						}
						else
						{
							first = true;
						}
						sb.Append(DatabaseStorage.SerializeHeaderValue(val));
					}
					string	valueBody = sb.ToString();
					ParameterSettings paramHeader = DatabaseFunctions.CreateParam("Headers.HeaderName", header);
					ParameterSettings paramValue = DatabaseFunctions.CreateParam("Headers.HeaderValue", valueBody);
					try
					{
						trans.ExecuteNonQuery("INSERT INTO Headers (MessageID, HeaderName, HeaderValue) VALUES (?, ?, ?)", paramID, paramHeader, paramValue);
					}
					catch (Exception ex)
					{
						throw new ArgumentException(string.Format("Unexpected error saving headers - {0}", ex.Message));
					}
				}
			}
			// The transaction is still open here; nothing is committed until Saved is called with
			// this token.
			return result;
			}
			catch
			{
				result.Dispose();
				throw;
			}
    }

		/// <summary>
		/// Commits the transaction that Save left open; the token is cast to DatabaseStorageToken,
		/// so it must come from Save.
		/// </summary>
		public void Saved(IStorageToken token)
		{
			((DatabaseStorageToken)token).Transaction.Commit();
		}

		public void Delete(string messageid)
		{
			ParameterSettings param = DatabaseFunctions.CreateParam("GroupMessages.MessageID", messageid);
			using (BrariZoTransaction trans = new BrariZoTransaction())
			{
				// Both deletions run in one transaction and are committed together.
				trans.ExecuteNonQuery("DELETE FROM Headers WHERE MessageID = ?", param);
				trans.ExecuteNonQuery("DELETE FROM Messages WHERE MessageID = ?", param);
				trans.Commit();
			}
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion

		/// <summary>
		/// Builds an article from a reader over a Messages row with the nine columns in Load's
		/// order, then adds the extra headers and resolves a body stored elsewhere. The first
		/// reader is closed in every case, and an empty reader gives ArgumentOutOfRangeException.
		/// </summary>
		internal static NewsArticle LoadArticle(BrariZoTransaction transaction, IDataReader data)
		{
			NewsArticle message;

			string	id;
			string	subject;
			DateTime datePosted;
			int		timeBias;
			string	author;
			string	body;
			object	refs;
			int		bodyLines;
			int		bodyBytes;

			try
			{
				if (!data.Read())
				{
					throw new ArgumentOutOfRangeException();
				}

				message = new NewsArticle();
				id = (string)data.GetString(0);
				subject = (string)data.GetString(1);
				datePosted = (DateTime)data.GetDateTime(2);
				timeBias = (int)data.GetInt32(3);
				author = (string)data.GetString(4);
				body = (string)data.GetString(5);
				refs = data.GetValue(6);
				bodyLines = (int)data.GetInt32(7);
				bodyBytes = (int)data.GetInt32(8);

				LANNEVEL.Common.Net.DateTimeTZ	dt = new LANNEVEL.Common.Net.DateTimeTZ(datePosted, timeBias);

				message.SetHeaderValue(Headers.MessageID, id.Trim());
				message.SetHeaderValue(Headers.Subject, DatabaseStorage.DeserializeHeaderValue(subject.Trim()));
				message.SetHeaderValue(Headers.Date, dt.ToString());
				message.SetHeaderValue(Headers.From, DatabaseStorage.DeserializeHeaderValue(author.Trim()));
				if (refs != null)
				{
					message.SetHeaderValue(Headers.References, DatabaseStorage.DeserializeHeaderValue(((string)refs).Trim()));
				}
				message.BodyData = DatabaseStorage.DeserializeHeaderValue(body);
				message.BodyLines = bodyLines;
				message.BodyBytes = bodyBytes;
			}
			finally
			{
				// The row reader is closed before the Headers query runs on the same transaction.
				transaction.CloseResults(data);
			}

			ParameterSettings param = DatabaseFunctions.CreateParam("GroupMessages.MessageID", message.MessageID);
			IDataReader	headers = transaction.ExecuteQuery("SELECT HeaderName, HeaderValue FROM Headers WHERE MessageID = ?", param);
			try
			{
				while (headers.Read())
				{
					string	name = (string)headers.GetString(0);
					string	data1 = (string)headers.GetString(1);
					name = name.Trim();
					// Values that Save joined with \x01 are split back into separate values of the
					// same header.
					string[]	values = data1.Split('\x01');
					foreach (string value in values)
					{
						message.AddHeaderValue(name, DatabaseStorage.DeserializeHeaderValue(value));
					}
				}
			}
			finally
			{
				transaction.CloseResults(headers);
			}

			// A tagged body holds only a key, and LoadBody fills in the real body. If it fails,
			// the article is logged, deleted and reported as missing with
			// ArgumentOutOfRangeException.
			if (message.Body.StartsWith(DatabaseStorage.BODY_DATABASE_TAG))
			{
				string id2 = message.Body.Substring(DatabaseStorage.BODY_DATABASE_TAG.Length);
				if (!DatabaseFunctions.Current.LoadBody(message, id2))
				{
					LANNEVEL.BrariZo.Common.CoreService.Current.LogError(string.Format("The body of article {0} cannot be found, so the article is being deleted", message.MessageID), System.Diagnostics.EventLogEntryType.Error, LANNEVEL.BrariZo.Common.FailureTypes.LAFSError, LANNEVEL.BrariZo.Common.FailureCategories.Database);
					message.Delete();
					throw new ArgumentOutOfRangeException();
				}
			}

			return message;
		}

		/// <summary>
		/// Returns the bytes as plain text when they survive an ASCII round trip unchanged;
		/// otherwise returns \x03 followed by Base64. For example, {0x48, 0xE9} decodes to "H?" and
		/// re-encodes to {0x48, 0x3F}, which does not match, so the result is "\x03SOk=".
		/// </summary>
		public static string SerializeHeaderValue(byte[] value)
		{
			if (value == null)
			{
				return null;
			}
			string result = System.Text.Encoding.ASCII.GetString(value);
			byte[] recon = System.Text.Encoding.ASCII.GetBytes(result);
			bool asciiMatch = recon.Length == value.Length;
			if (asciiMatch)
			{
				for (int i = 0; i < value.Length; i++)
				{
					if (value[i] != recon[i])
					{
						asciiMatch = false;
						break;
					}
				}
			}
			if (!asciiMatch)
			{
				result = "\x03" + System.Convert.ToBase64String(value);
			}
			return result;
		}

		/// <summary>
		/// Reverses SerializeHeaderValue: a \x03 prefix means the rest is Base64. If the rest is
		/// not valid Base64, the whole string, prefix included, is converted to ASCII bytes.
		/// </summary>
		public static byte[] DeserializeHeaderValue(string value)
		{
			if (value == null)
			{
				return null;
			}
			byte[]	result;
			if (value.StartsWith("\x03"))
			{
				try
				{
					result = System.Convert.FromBase64String(value.Substring(1));
				}
				catch (FormatException)
				{
					result = System.Text.Encoding.ASCII.GetBytes(value);
				}
			}
			else
			{
				result = System.Text.Encoding.ASCII.GetBytes(value);
			}
			return result;
		}

		#region IArticleIndexLookup Members

		/// <summary>
		/// Lists every newsgroup name and article number recorded for the Message-ID; an unknown ID
		/// gives an empty array.
		/// </summary>
		ArticleIndex[] IArticleIndexLookup.FindArticle(string messageid)
		{
			ParameterSettings param = DatabaseFunctions.CreateParam("Messages.MessageID", messageid);
			List<ArticleIndex>	result = new List<ArticleIndex>();
			using (BrariZoTransaction trans = new BrariZoTransaction(true))
			{
				IDataReader	groups = trans.ExecuteQuery("SELECT Groups.Name, GroupMessages.ID FROM GroupMessages, Groups WHERE GroupMessages.MessageID = ? AND GroupMessages.GroupID = Groups.ID", param);
				try
				{
					while (groups.Read())
					{
						ArticleIndex index;
						index.Newsgroup = groups.GetString(0);
						index.Index = groups.GetInt32(1);
						result.Add(index);
					}
				}
				finally
				{
					trans.CloseResults(groups);
				}
			}
			return result.ToArray();
		}

		void IArticleIndexLookup.StoreArticle(string messageid, ArticleIndex[] indexes)
		{
			// The three parameters are created once and reused, with only the group and index
			// values changing per row.
			ParameterSettings param1 = DatabaseFunctions.CreateParam("GroupMessages.MessageID", messageid);
			ParameterSettings param2 = DatabaseFunctions.CreateParam("GroupMessages.GroupID", 0);
			ParameterSettings param3 = DatabaseFunctions.CreateParam("GroupMessages.ID", 0);
			using (BrariZoTransaction trans = new BrariZoTransaction())
			{
				foreach (ArticleIndex index in indexes)
				{
					// Indexes that name a newsgroup missing from the cache are skipped and store
					// nothing.
					Newsgroup	newsgroup = LANNEVEL.BrariZo.Common.CoreService.Current.NewsgroupCache[index.Newsgroup];
					if (newsgroup != null)
					{
						param2.Value = (int)newsgroup.ID;
						param3.Value = (int)index.Index;
						trans.ExecuteNonQuery("INSERT INTO GroupMessages (MessageID, GroupID, ID) VALUES (?, ?, ?)", param1, param2, param3);
					}
				}
				// All inserts from the loop are committed together once it finishes.
				trans.Commit();
			}
		}

		void IArticleIndexLookup.DeleteArticle(string messageid)
		{
		}

		#endregion
	}
}
