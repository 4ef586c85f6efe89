// Stands in for the vendor's TurboDBDataRow and TurboDBRecordSetView (FenviRia.TurboDB), the row
// buffer and the master view that 001's TurboDBRecordSet uses, with the members it calls. Rows are
// read from and written to the engine's record buffer, and the native engine is not part of this
// build: loading, reading and writing a row throw the engine's TurboDBException.
using System;

namespace FenviRia.TurboDB
{
	internal sealed class TurboDBDataRow
	{
		private bool updated;

		public TurboDBDataRow(TurboDBRecordSet recordSet) { }

		public bool Updated { get { return updated; } }
		public bool Modified { get { return false; } }
		public byte[] RecordBuffer { get { throw TurboDBEngine.NotAvailable(); } }
		public void Invalidate() { updated = false; }
		public void Update() { throw TurboDBEngine.NotAvailable(); }

		public object GetBlob(int i) { throw TurboDBEngine.NotAvailable(); }
		public bool IsDBNull(int i) { throw TurboDBEngine.NotAvailable(); }
		public bool GetBoolean(int i) { throw TurboDBEngine.NotAvailable(); }
		public byte GetByte(int i) { throw TurboDBEngine.NotAvailable(); }
		public short GetInt16(int i) { throw TurboDBEngine.NotAvailable(); }
		public int GetInt32(int i) { throw TurboDBEngine.NotAvailable(); }
		public long GetInt64(int i) { throw TurboDBEngine.NotAvailable(); }
		public float GetFloat(int i) { throw TurboDBEngine.NotAvailable(); }
		public double GetDouble(int i) { throw TurboDBEngine.NotAvailable(); }
		public decimal GetDecimal(int i) { throw TurboDBEngine.NotAvailable(); }
		public char GetChar(int i) { throw TurboDBEngine.NotAvailable(); }
		public string GetString(int i) { throw TurboDBEngine.NotAvailable(); }
		public DateTime GetDateTime(int i) { throw TurboDBEngine.NotAvailable(); }
		public Guid GetGuid(int i) { throw TurboDBEngine.NotAvailable(); }
		public long GetChars(int i, long fieldOffset, char[] buffer, int bufferOffset, int length) { throw TurboDBEngine.NotAvailable(); }
		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length) { throw TurboDBEngine.NotAvailable(); }
		public object GetValue(int i) { throw TurboDBEngine.NotAvailable(); }
		public int GetValues(object[] values) { throw TurboDBEngine.NotAvailable(); }

		public void SetBoolean(int i, bool value, bool isNull) { throw TurboDBEngine.NotAvailable(); }
		public void SetByte(int i, byte value, bool isNull) { throw TurboDBEngine.NotAvailable(); }
		public void SetInt16(int i, short value, bool isNull) { throw TurboDBEngine.NotAvailable(); }
		public void SetInt32(int i, int value, bool isNull) { throw TurboDBEngine.NotAvailable(); }
		public void SetInt64(int i, long value, bool isNull) { throw TurboDBEngine.NotAvailable(); }
		public void SetFloat(int i, float value, bool isNull) { throw TurboDBEngine.NotAvailable(); }
		public void SetDouble(int i, double value, bool isNull) { throw TurboDBEngine.NotAvailable(); }
		public void SetDecimal(int i, decimal value, bool isNull) { throw TurboDBEngine.NotAvailable(); }
		public void SetChar(int i, char value, bool isNull) { throw TurboDBEngine.NotAvailable(); }
		public void SetString(int i, string value, bool isNull) { throw TurboDBEngine.NotAvailable(); }
		public void SetDateTime(int i, DateTime value, bool isNull) { throw TurboDBEngine.NotAvailable(); }
		public void SetGuid(int i, Guid value, bool isNull) { throw TurboDBEngine.NotAvailable(); }
		public void SetBytes(int i, byte[] buffer) { throw TurboDBEngine.NotAvailable(); }
		public void SetChars(int i, char[] buffer) { throw TurboDBEngine.NotAvailable(); }
		public void SetValue(int i, object value) { throw TurboDBEngine.NotAvailable(); }
	}

	public class TurboDBRecordSetView
	{
		public TurboDBRecordSet RecordSet { get; set; }

		internal void SyncRecordSet(int position) { throw TurboDBEngine.NotAvailable(); }
	}
}
