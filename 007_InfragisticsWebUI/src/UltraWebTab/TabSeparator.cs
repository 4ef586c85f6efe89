/*
 * Provides a tab item subclass that adds nothing and forwards each constructor to the base.
 */
namespace Infragistics.WebUI.UltraWebTab
{
	public class TabSeparator : TabItem
	{
		public TabSeparator( ) : base()
		{
		}

		public TabSeparator( string text ) : base( text, true )
		{
		}

		internal TabSeparator( string text, bool isTrack ) : base( text, isTrack )
		{
		}
	}
}
