using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Util;

namespace LANNEVEL.BrariZo.Common.Search
{
	class Analyzer: Lucene.Net.Analysis.Analyzer
	{
		private string[] _oStopWords;

		public Analyzer(string[] stopWords)
		{
			_oStopWords = stopWords;
		}

		/// <summary>
		/// Builds a new pipeline for each analyzer and thread (Lucene reuses it after that):
		/// tokenize, standard filter, lowercase, then stop words. Lowercasing runs before stop-word
		/// removal, so stop words only match in lowercase.
		/// </summary>
		protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
		{
			TokenStream ts;
			Tokenizer source = new Tokenizer(reader);
			ts = new StandardFilter(LuceneVersion.LUCENE_48, source);
			ts = new LowerCaseFilter(LuceneVersion.LUCENE_48, ts);
			ts = new StopFilter(LuceneVersion.LUCENE_48, ts, StopFilter.MakeStopSet(LuceneVersion.LUCENE_48, _oStopWords));
			return new TokenStreamComponents(source, ts);
		}
	}
}
