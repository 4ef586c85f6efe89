// Stands in for the vendor's enums, event delegates and event arguments (FenviRia.TurboDB) that
// 001's connection, adapter and record set use; only the members they name.
using System;

namespace FenviRia.TurboDB
{
	public enum TurboDBType { AutoInc, Blob, Link, Memo, Relation, WideMemo }

	public enum EditMode { None, Add, Edit }

	public enum TurboDBRecordAction { Insert, Update, Delete }

	public enum TurboDBFlushMode { Secure }

	public delegate void TurboDBInfoMessageEventHandler(object sender, TurboDBInfoMessageEventArgs e);
	public delegate void TurboDBPasswordNeededEventHandler(object sender, TurboDBPasswordNeededEventArgs e);
	public delegate void TurboDBRecordMoveEventHandler(object sender, TurboDBRecordMoveEventArgs e);
	public delegate void TurboDBRecordChangeEventHandler(object sender, TurboDBRecordChangeEventArgs e);
	public delegate void TurboDBRowUpdatingEventHandler(object sender, System.Data.Common.RowUpdatingEventArgs e);
	public delegate void TurboDBRowUpdatedEventHandler(object sender, System.Data.Common.RowUpdatedEventArgs e);

	public class TurboDBInfoMessageEventArgs : EventArgs
	{
		/// <summary>
		/// Drops all four arguments and exposes none, so an info-message handler here learns
		/// nothing; the vendor's arguments carry the codes and messages.
		/// </summary>
		public TurboDBInfoMessageEventArgs(short errorCode, string errorMessage, short reasonCode, string reasonMessage) { }
	}

	public class TurboDBPasswordNeededEventArgs : EventArgs
	{
		public TurboDBPasswordNeededEventArgs(string tableName)
		{
			Password = "";
		}

		public string Password { get; set; }
		public int Key { get; set; }
		public bool Retry { get; set; }
	}

	public class TurboDBRecordMoveEventArgs : EventArgs { }

	public class TurboDBRecordChangeEventArgs : EventArgs
	{
		public TurboDBRecordChangeEventArgs(TurboDBRecordAction action) { }
	}
}
