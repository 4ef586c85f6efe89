using System;
using System.Collections;
using System.Resources;
using System.Runtime.Remoting.Lifetime;

using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common.Search;

using Lucene.Net;
using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// Summary description for SearchQuery.
	/// </summary>
	public class SearchQuery: MarshalByRefObject
	{
		private VirtualServer _oServer;
		private Newsgroup[] _oNewsgroups;
		private Query _oQuery;

		public SearchQuery(string search, Newsgroup[] newsgroups)
		{
			// Escaping runs before parsing so that a leading * or ? is not parsed as a wildcard.
			search = Escape(search);
			
			_oNewsgroups = newsgroups;

			try
			{
				// This parser form searches all four fields. Newsgroups stay unset, so Valid is
				// false until a newsgroup list is supplied some other way.
				_oQuery = Lucene.Net.QueryParsers.Classic.MultiFieldQueryParser.Parse(LuceneVersion.LUCENE_48, search, new string[] { "subject", "author", "body", "attachments" }, new Occur[] { Occur.SHOULD, Occur.SHOULD, Occur.SHOULD, Occur.SHOULD }, new LANNEVEL.BrariZo.Common.Search.Analyzer(CommonSettings.Current.CommonWords));
			}
			catch (Lucene.Net.QueryParsers.Classic.ParseException ex)
			{
				// Parse errors are rethrown as FormatException so callers need no reference to
				// Lucene types.
				throw new FormatException(ex.Message, ex);
			}
		}

		public SearchQuery(VirtualServer server)
		{
			_oServer = server;
			if (server != null)
			{
				ArrayList list = new ArrayList();
				foreach (Newsgroup newsgroup in server.Newsgroups)
				{
					list.Add(newsgroup);
				}
				// The list holds only the server's current newsgroups; groups added later are not
				// included.
				_oNewsgroups = (Newsgroup[])list.ToArray(typeof(Newsgroup));
			}
		}

		public SearchQuery(Newsgroup[] newsgroups)
		{
			_oNewsgroups = newsgroups;
		}

		public static string Escape(string search)
		{
			// Only a * or ? at the start or after a non-alphanumeric character is escaped. "a*"
			// stays a wildcard while " *x" becomes " \*x"; an already escaped \* is left alone.
			return System.Text.RegularExpressions.Regex.Replace(search, @"(^|[^a-zA-Z0-9\\])([*?])", @"$1\$2");
		}

		/// <summary>
		/// Searches for the specified message ID
		/// </summary>
		/// <param name="search"></param>
		public void SearchMessageID(string search)
		{
			search = Escape(search);

			PhraseQuery query = new PhraseQuery();
			// The message ID is one unanalysed term, so it must match the indexed value exactly,
			// case included.
			query.Add(new Term("messageid", search));
			UseQuery(query);
		}

		/// <summary>
		/// Searches for the specified subject
		/// </summary>
		/// <param name="search"></param>
		public void SearchSubject(string search)
		{
			search = Escape(search);
			AddQuery("subject", search);
		}

		/// <summary>
		/// Searches for the specified author
		/// </summary>
		/// <param name="search"></param>
		public void SearchAuthor(string search)
		{
			search = Escape(search);
			AddQuery("author", search);
		}

		/// <summary>
		/// Searches for the specified body
		/// </summary>
		/// <param name="search"></param>
		public void SearchBody(string search)
		{
			search = Escape(search);
			AddQuery("body", search);
		}

		/// <summary>
		/// Searches for the specified text in the body or the subject
		/// </summary>
		/// <param name="search"></param>
		public void SearchBodyOrSubject(string search)
		{
			search = Escape(search);
			BooleanQuery query = new BooleanQuery();
			// Both clauses are optional (not required, not prohibited), so a match in either field
			// is enough.
			query.Add(new QueryParser(LuceneVersion.LUCENE_48, "body", new LANNEVEL.BrariZo.Common.Search.Analyzer(CommonSettings.Current.CommonWords)).Parse(search), Occur.SHOULD);
			query.Add(new QueryParser(LuceneVersion.LUCENE_48, "subject", new LANNEVEL.BrariZo.Common.Search.Analyzer(CommonSettings.Current.CommonWords)).Parse(search), Occur.SHOULD);
			UseQuery(query);
		}

		/// <summary>
		/// Searches for the specified attachment
		/// </summary>
		/// <param name="search"></param>
		public void SearchAttachments(string search)
		{
			search = Escape(search);
			AddQuery("attachments", search);
		}

		/// <summary>
		/// Search for messages that occurred between the specified dates. If one date
		/// is MinDate, then it is treated as a null date and not included in the search
		/// </summary>
		/// <param name="before"></param>
		/// <param name="after"></param>
		public void SearchDate(DateTime after, DateTime before)
		{
			string afterTerm = null;
			string beforeTerm = null;
			// DateTime.MinValue means open-ended; a null bound makes TermRangeQuery unbounded on
			// that side.
			if (after != DateTime.MinValue)
			{
				// yyyyMMdd sorts as text in date order, for example 20070315 < 20070401. The time
				// of day is dropped.
				afterTerm = after.ToString("yyyyMMdd");
			}
			if (before != DateTime.MinValue)
			{
				beforeTerm = before.ToString("yyyyMMdd");
			}
			// Inclusive bounds, so articles on both end dates match. Passing MinValue for both
			// leaves the range unbounded on both ends.
			TermRangeQuery query = TermRangeQuery.NewStringRange("date", afterTerm, beforeTerm, true, true);

			UseQuery(query);
		}

		/// <summary>
		/// Limits the newsgroups to those defined
		/// </summary>
		/// <param name="newsgroups"></param>
		public void SearchNewsgroups(string newsgroups)
		{
			// With no newsgroup list yet, the filter does nothing. It only narrows the list and
			// never adds groups.
			if (_oNewsgroups != null)
			{
				Wildmat wildmat = Wildmat.Compile(newsgroups);
				System.Collections.ArrayList filteredGroups = new ArrayList();
				foreach (Newsgroup newsgroup in _oNewsgroups)
				{
					if (wildmat.Match(newsgroup.Name))
					{
						filteredGroups.Add(newsgroup);
					}
				}
				_oNewsgroups = (Newsgroup[])filteredGroups.ToArray(typeof(Newsgroup));
			}
		}

		/// <summary>
		/// Adds the specified query to the stack
		/// </summary>
		/// <param name="field"></param>
		/// <param name="search"></param>
		private void AddQuery(string field, string search)
		{
			try
			{
				Query query = new QueryParser(LuceneVersion.LUCENE_48, field, new LANNEVEL.BrariZo.Common.Search.Analyzer(CommonSettings.Current.CommonWords)).Parse(search);

				UseQuery(query);
			}
			catch (ParseException ex)
			{
				throw new System.FormatException(ex.Message, ex);
			}
		}

		private void UseQuery(Query query)
		{
			if (_oQuery != null)
			{
				// add to stack
				BooleanQuery wrapper = new BooleanQuery();
				// Both clauses are required, so each added criterion narrows the result (AND).
				wrapper.Add(_oQuery, Occur.MUST);
				wrapper.Add(query, Occur.MUST);
				_oQuery = wrapper;
			}
			else
			{
				// start stack
				_oQuery = query;
			}
		}

		internal Query Query
		{
			get
			{
				return _oQuery;
			}
		}

		internal Newsgroup[] Newsgroups
		{
			get
			{
				return _oNewsgroups;
			}
		}

		/// <summary>
		/// Executes the queries supplied to find a set of messages and returns it
		/// </summary>
		/// <returns></returns>
		public SearchResult[] FindMatches()
		{
			return FindMatches(false);
		}

		/// <summary>
		/// Executes the queries supplied to find a set of messages and returns it
		/// </summary>
		/// <returns></returns>
		public SearchResult[] FindMatches(bool highlight)
		{
			return CoreService.Current.SearchEngine.FindMessages(this, highlight);
		}

		/// <summary>
		/// Returns if a search query and a set of newsgroups have been defined for this search query
		/// </summary>
		public bool Valid
		{
			get
			{
				// A search needs both criteria and groups; the constructors taking only newsgroups
				// or a server leave the query null.
				return _oQuery != null && _oNewsgroups != null;
			}
		}
	}
}
