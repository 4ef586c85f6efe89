using System.Data;

namespace FenviRia.TurboDB {
	/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBRowUpdatingEventArgs/doc/*'/>

	public sealed class TurboDBRowUpdatingEventArgs :
		System.Data.Common.RowUpdatingEventArgs {
		/// <summary>
		/// Set by the adapter when it creates these args.
		/// </summary>
		internal TurboDBDataAdapter turboDBDataAdapter;
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBRowUpdatingEventArgs/TurboDBRowUpdatingEventArgs/doc/*'/>
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBRowUpdatingEventArgs/Usage/doc/*'/>
		public TurboDBRowUpdatingEventArgs(DataRow dataRow, IDbCommand command,
			StatementType statementType, System.Data.Common.DataTableMapping tableMapping)
			: base(dataRow, command, statementType, tableMapping) {
		}
		/// <include file='./Doc/XMLDoc.xml' path='XMLDocumentation/TurboDBRowUpdatingEventArgs/Command/doc/*'/>

		public TurboDBCommand Command {
			// Gives the command the base args were built with, which matches the statement type.
			get { return (TurboDBCommand)base.Command; }
		}
	}
}
