using System.Data;

namespace FenviRia.TurboDB {
	/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBRowUpdatedEventArgs/doc/*'/>

	public sealed class TurboDBRowUpdatedEventArgs :
		System.Data.Common.RowUpdatedEventArgs {
		/// <summary>
		/// Set by the adapter when it creates these args.
		/// </summary>
		internal TurboDBDataAdapter turboDBDataAdapter;
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBRowUpdatedEventArgs/TurboDBRowUpdatedEventArgs/doc/*'/>
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBRowUpdatedEventArgs/Usage/doc/*'/>
		public TurboDBRowUpdatedEventArgs(DataRow dataRow, IDbCommand command,
			StatementType statementType, System.Data.Common.DataTableMapping tableMapping) :
			base(dataRow, command, statementType, tableMapping) {
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBRowUpdatedEventArgs/Command/doc/*'/>

		public TurboDBCommand Command {
			// Gives the command the base args were built with, the one executed for this row.
			get { return base.Command as TurboDBCommand; }
		}
	}
}
