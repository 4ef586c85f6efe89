// Stands in for the vendor's TurboDBEngine (FenviRia.TurboDB), the entry points into the native
// TurboDB engine that part 001's files call, and its engine enums and structures. The native engine
// is not part of this build: every entry point throws a TurboDBException saying so. (The licence
// provider refuses first, so 001's connection is not even created.) Only the members 001 calls.
using System;
using System.Text;

namespace FenviRia.TurboDB
{
	/// <summary>
	/// Engine field type codes. 001 compares FieldSpec.FldType both with these names and with plain
	/// numbers (CHAR and WSTRING 1 and 18, the long types 7, 11 and 19, ROWID 9), so they are
	/// constants; the other values are only distinct.
	/// </summary>
	public static class FldTypeList
	{
		public const short fldCHAR = 1, fldINT16 = 2, fldFLOAT = 3, fldBYTE = 4, fldBOOLEAN = 5,
			fldDATE = 6, fldMEMO = 7, fldSTRING = 8, fldROWID = 9, fldLONGUINT = 10,
			fldLONGVARBINARY = 11, fldEXTLONGBINARY = 12, fldTIME = 13, fldUINT16 = 14,
			fldDATETIME = 15, fldINT64 = 16, fldGUID = 17, fldWSTRING = 18, fldBLOB = 19;
	}

	public enum TFieldTypeList { fldtDOUBLE, fldtINT32, fldtINT64, fldtSTRING, fldtWSTRING }

	public enum TurboDBErrorCode { OK = 0 }

	public static class TurboDBEngine
	{
		public delegate short TdbPasswordCallback(short sessHdl, string tableName, out TdbOutPassword password, out int key);

		public struct TdbOutPassword { public string Password; }

		public struct NetParams { }

		public struct FieldSpec
		{
			public string Name;
			public short No;
			public short FldType;
			public string SelectOrLink;
			public int Base;
			public int Options;
		}

		public struct FullTextSearch
		{
			public string IndexTable;
			public string RelationList;
			public string Expression;
			public string ExtendedCharSet;
			public string Operators;
			public int Mask;
		}

		internal static Exception NotAvailable()
		{
			return new TurboDBException("The TurboDB engine is not available: its native library is not part of this build. Choose another database (Database.xml ConnectionType).");
		}

		public static string BuildErrorMessage(short sessHdl, string context, short tdbResult) { throw NotAvailable(); }
		public static string BuildErrorMessage(short sessHdl, short stmtHdl, string context, short tdbResult) { throw NotAvailable(); }
		public static TurboDBType EngineTypeToTurboDBType(short type) { throw NotAvailable(); }
		public static Type EngineTypeToCLSType(short type) { throw NotAvailable(); }
		public static string GetTurboDBTypeName(TurboDBType type) { throw NotAvailable(); }

		public static short TdbCreateSession() { throw NotAvailable(); }
		public static short TdbCreateDatabaseFile(string fileName, int size) { throw NotAvailable(); }
		public static void TdbGetDefaultNetParams(out NetParams netParams) { throw NotAvailable(); }
		public static short TdbSessOpen(short sessHdl, string dataSource, ushort flags) { throw NotAvailable(); }
		public static short TdbSessClose(short sessHdl) { throw NotAvailable(); }
		public static short TdbSessDelete(short sessHdl) { throw NotAvailable(); }
		public static short TdbSessCloseAllRelations(short sessHdl) { throw NotAvailable(); }
		public static int TdbSessCompressDatabase(short sessHdl) { throw NotAvailable(); }
		public static short TdbSessFindRltnHdl(short sessHdl, string rltnName) { throw NotAvailable(); }
		public static short TdbSessOpenRelation(short sessHdl, string rltnName, string password, int key, int flags) { throw NotAvailable(); }
		public static int TdbSessGetTableNames(short sessHdl, StringBuilder buffer, int size) { throw NotAvailable(); }
		public static short TdbSessIsSingleFile(short sessHdl) { throw NotAvailable(); }
		public static short TdbSessGetLastError(short sessHdl, out short reasonCode, StringBuilder moreInfo, int size) { throw NotAvailable(); }
		public static short TdbSessSetNetParams(short sessHdl, ref NetParams netParams) { throw NotAvailable(); }
		public static short TdbSessSetPasswordCallback(short sessHdl, TdbPasswordCallback callback) { throw NotAvailable(); }

		public static short TdbRltnGetIndexNames(short rltnHdl, StringBuilder names, short size) { throw NotAvailable(); }
		public static short TdbRltnGetIndexDesc(short rltnHdl, string indexName, StringBuilder desc, short size, bool fields, bool options) { throw NotAvailable(); }
		public static short TdbRltnFullTextIndexGetIndexNames(short rltnHdl, StringBuilder names, short size) { throw NotAvailable(); }
		public static short TdbRltnFullTextIndexGetRelationNames(short rltnHdl, short indexRltnHdl, StringBuilder names, short size) { throw NotAvailable(); }

		public static short TdbTableFirst(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableLast(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableMoveBy(short tableHdl, int delta) { throw NotAvailable(); }
		public static int TdbTableGetRecNo(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableSetRecNo(short tableHdl, int recNo) { throw NotAvailable(); }
		public static int TdbTableRecordCount(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableGetRecord(short tableHdl, byte[] buffer) { throw NotAvailable(); }
		public static short TdbTableSetRecord(short tableHdl, byte[] buffer) { throw NotAvailable(); }
		public static short TdbTableGetRecordField(short tableHdl, byte[] buffer, int fieldNo, short type, out int val, int size, out int length) { throw NotAvailable(); }
		public static short TdbTableGetRecordField(short tableHdl, byte[] buffer, int fieldNo, short type, out double val, int size, out int length) { throw NotAvailable(); }
		public static short TdbTableGetRecordField(short tableHdl, byte[] buffer, int fieldNo, short type, out long val, int size, out int length) { throw NotAvailable(); }
		public static short TdbTableGetRecordField(short tableHdl, byte[] buffer, int fieldNo, short type, StringBuilder val, int size, out int length) { throw NotAvailable(); }
		public static short TdbTableGetRecordFieldW(short tableHdl, byte[] buffer, int fieldNo, short type, StringBuilder val, int size, out int length) { throw NotAvailable(); }
		public static int TdbTableGetRecordSize(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableGetNumFields(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableGetFieldSpec(short tableHdl, short fieldNo, out FieldSpec spec) { throw NotAvailable(); }
		public static short TdbTableGetBaseField(short tableHdl, short fieldNo, StringBuilder tableName, int tableNameSize, StringBuilder columnName, int columnNameSize) { throw NotAvailable(); }
		public static short TdbTableEdit(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableEditConfirm(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableEditCancel(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableAppend(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableAppendConfirm(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableAppendCancel(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableDelete(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableDeleteRecord(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableSetIndex(short tableHdl, string indexName) { throw NotAvailable(); }
		public static short TdbTableSetFilter(short tableHdl, string filter, int mode) { throw NotAvailable(); }
		public static short TdbTableActivateFilter(short tableHdl, int active) { throw NotAvailable(); }
		public static short TdbTableTranslateSQLFilter(short tableHdl, string sqlFilter, StringBuilder tdbFilter, int size) { throw NotAvailable(); }
		public static int TdbTableMark(short tableHdl, string filter, int mode, int flags) { throw NotAvailable(); }
		public static int TdbTableMarkFullText(short tableHdl, ref FullTextSearch search, byte searchType, int flags) { throw NotAvailable(); }
		public static short TdbTableIsSequenced(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableGetRltnHdl(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableCreateLinkedTable(short masterTableHdl, short detailRltnHdl, string relation, string filter) { throw NotAvailable(); }
		public static int TdbTableInitGetMemo(short tableHdl, string fieldName) { throw NotAvailable(); }
		public static short TdbTableGetMemoBlock(short tableHdl, byte[] block, short size) { throw NotAvailable(); }
		public static short TdbTableGetMemoBlock(short tableHdl, char[] block, short size) { throw NotAvailable(); }
		public static short TdbTableDoneGetMemo(short tableHdl) { throw NotAvailable(); }
		public static int TdbTableInitGetBlob(short tableHdl, string fieldName) { throw NotAvailable(); }
		public static short TdbTableGetBlobBlock(short tableHdl, byte[] block, short size) { throw NotAvailable(); }
		public static short TdbTableGetBlobBlock(short tableHdl, char[] block, short size) { throw NotAvailable(); }
		public static short TdbTableDoneGetBlob(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableInitPutMemo(short tableHdl, string fieldName) { throw NotAvailable(); }
		public static short TdbTablePutMemoBlock(short tableHdl, string block, int size) { throw NotAvailable(); }
		public static short TdbTableDonePutMemo(short tableHdl) { throw NotAvailable(); }
		public static short TdbTableInitPutBlob(short tableHdl, string fieldName) { throw NotAvailable(); }
		public static short TdbTablePutBlobBlock(short tableHdl, string block, int size) { throw NotAvailable(); }
		public static short TdbTablePutBlobBlock(short tableHdl, byte[] block, int size) { throw NotAvailable(); }
		public static short TdbTableDonePutBlob(short tableHdl) { throw NotAvailable(); }
	}
}
