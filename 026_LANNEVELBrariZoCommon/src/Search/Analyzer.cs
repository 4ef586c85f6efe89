using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;

namespace LANNEVEL.BrariZo.Common.Search
{
	class Analyzer: StandardAnalyzer
	{
		private string[] _oStopWords;

		public Analyzer(string[] stopWords)
		{
			_oStopWords = stopWords;
		}

		/// <summary>
		/// Builds a new pipeline on each call: tokenize, standard filter, lowercase, then stop
		/// words. Lowercasing runs before stop-word removal, so stop words only match in lowercase.
		/// </summary>
		public override TokenStream TokenStream(string fieldName, TextReader reader)
		{
			TokenStream ts;
			ts = new Tokenizer(reader);
			ts = new StandardFilter(ts);
			ts = new LowerCaseFilter(ts);
			ts = new StopFilter(ts, _oStopWords);
			return ts;
		}
	}
}
