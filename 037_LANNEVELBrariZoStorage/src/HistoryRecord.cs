/*
 * Converts between a space-separated list of newsgroup:index pairs and an ArticleIndex array,
 * keeping both forms so Text and Indexes need no further work.
 */
using System;

namespace LANNEVEL.BrariZo.Storage
{
	class HistoryRecord
	{
		private string _strText;
		private LANNEVEL.BrariZo.Common.ArticleIndex[] _oLinks;

		public HistoryRecord(string text)
		{
			_strText=text;

			string []strArticles=text.Split(' ');
			_oLinks=new LANNEVEL.BrariZo.Common.ArticleIndex[strArticles.Length];

			for(int i=0; i<strArticles.Length; i++)
			{
				// Splitting on the last colon lets a group name hold colons; e.g. "a.b:c:17" gives
				// group "a.b:c" and index 17. A token without a colon makes Substring throw.
				int nSplit=strArticles[i].LastIndexOf(':');
				_oLinks[i].Newsgroup=strArticles[i].Substring(0, nSplit);
				_oLinks[i].Index=int.Parse(strArticles[i].Substring(nSplit+1));
			}
		}

		public HistoryRecord(LANNEVEL.BrariZo.Common.ArticleIndex []links)
		{
			_oLinks=links;

			_strText=string.Empty;
			foreach(LANNEVEL.BrariZo.Common.ArticleIndex index in links)
			{
				if(_strText.Length>0) _strText+=" ";
				_strText+=index.Newsgroup+":"+index.Index;
			}
		}

		public string Text
		{
			get
			{
				return _strText;
			}
		}

		public LANNEVEL.BrariZo.Common.ArticleIndex []Indexes
		{
			get
			{
				return _oLinks;
			}
		}
	}
}
