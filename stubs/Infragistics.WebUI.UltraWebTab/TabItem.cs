// Stands in for the vendor's UltraWebTab TabItem (Infragistics.WebUI.UltraWebTab), the base of the
// commit's TabSeparator; compiled into part 007. The tab control itself is not rebuilt.
namespace Infragistics.WebUI.UltraWebTab
{
	public class TabItem
	{
		public TabItem()
		{
		}

		internal TabItem(string text, bool isTrack)
		{
			Text = text;
		}

		public string Text { get; set; }
	}
}
