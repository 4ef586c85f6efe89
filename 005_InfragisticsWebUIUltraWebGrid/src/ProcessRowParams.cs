using System;

namespace Infragistics.WebUI.UltraWebGrid
{

	/// <summary>
	/// Provides parameters for the row export events of the grid.
	/// </summary>
	public class ProcessRowParams
	{

		/// <summary>
		/// If set to true, descendent rows are not sent to the export process.
		/// </summary>
		public Boolean SkipDescendants = false;
		
		/// <summary>
		/// If set to true, sibling rows and descendent rows are not sent to the export process.
		/// </summary>
		public Boolean SkipSiblings = false;
		
		/// <summary>
		/// If set to true, the export process ends.
		/// </summary>
		public Boolean TerminateExport = false;

		/// <summary>
		/// All three flags return to false. This clears any skip or terminate request before the
		/// object is used again.
		/// </summary>
		internal void Reset()
		{
			this.SkipDescendants = false;
			this.SkipSiblings = false;
			this.TerminateExport = false;
		}
	}
}
