// Stands in for the vendor's enums, event delegates and event arguments (FenviRia.TurboDB) that
// 001's connection, adapter and record set use; only the members they name.
using System;

namespace FenviRia.TurboDB
{
	public enum TurboDBType { AutoInc, Blob, Link, Memo, Relation, WideMemo }

	public enum EditMode { None, Add, Edit }

	public enum TurboDBRecordAction { Insert, Update, Delete }

	public enum TurboDBFlushMode { Fast, Secure }

	public delegate void TurboDBInfoMessageEventHandler(object sender, TurboDBInfoMessageEventArgs e);
	public delegate void TurboDBPasswordNeededEventHandler(object sender, TurboDBPasswordNeededEventArgs e);
	public delegate void TurboDBRecordMoveEventHandler(object sender, TurboDBRecordMoveEventArgs e);
	public delegate void TurboDBRecordChangeEventHandler(object sender, TurboDBRecordChangeEventArgs e);
	public delegate void TurboDBRowUpdatingEventHandler(object sender, System.Data.Common.RowUpdatingEventArgs e);
	public delegate void TurboDBRowUpdatedEventHandler(object sender, System.Data.Common.RowUpdatedEventArgs e);

	public class TurboDBInfoMessageEventArgs : EventArgs
	{
		public TurboDBInfoMessageEventArgs(short errorCode, string errorMessage, short reasonCode, string reasonMessage)
		{
			ErrorCode = errorCode;
			ErrorMessage = errorMessage;
			ReasonCode = reasonCode;
			ReasonMessage = reasonMessage;
		}

		public short ErrorCode { get; private set; }
		public string ErrorMessage { get; private set; }
		public short ReasonCode { get; private set; }
		public string ReasonMessage { get; private set; }
	}

	public class TurboDBPasswordNeededEventArgs : EventArgs
	{
		public TurboDBPasswordNeededEventArgs(string tableName)
		{
			TableName = tableName;
			Password = "";
		}

		public string TableName { get; private set; }
		public string Password { get; set; }
		public int Key { get; set; }
		public bool Retry { get; set; }
	}

	public class TurboDBRecordMoveEventArgs : EventArgs { }

	public class TurboDBRecordChangeEventArgs : EventArgs
	{
		public TurboDBRecordChangeEventArgs(TurboDBRecordAction action) { Action = action; }

		public TurboDBRecordAction Action { get; private set; }
	}
}
