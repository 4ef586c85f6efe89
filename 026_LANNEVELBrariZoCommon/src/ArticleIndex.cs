using System;

namespace LANNEVEL.BrariZo.Common
{
	/// <summary>
	/// The place of an article: the name of a newsgroup and its number in that group. It is passed
	/// by value across application domains, and storage modules fill in the fields directly.
	/// </summary>
	[Serializable]
	public struct ArticleIndex
	{
		public string Newsgroup;
		public int Index;

		public ArticleIndex(string newsgroup, int index)
		{
			Newsgroup = newsgroup;
			Index = index;
		}
	}
}
