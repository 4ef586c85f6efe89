/*
 * Reads rows from a TurboDB engine table handle and serves them through the IDataReader interface.
 * Open loads the field specs and the base table and column names, and allocates a record buffer of
 * the engine's record size. Read moves to the first or next row and copies it into that buffer,
 * and the typed getters pull fields out of it by 1-based field number. Memo, blob and long binary
 * fields are streamed instead, through a shared transfer state of field, size and position.
 * BeginTransfer starts that state, TransferBytes and TransferChars advance it in blocks of at most
 * 4096, and EndTransfer releases it. lastField and wasNull remember the last field read, so
 * IsDBNull can answer without reading again.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace FenviRia.TurboDB
{

[LicenseProvider(typeof(TurboDBLicenseProvider))]
public class TurboDBCursor: MarshalByRefObject, System.Data.IDataReader
{
    /// <summary>
    /// Source table and column of one result column, with a flag for whether a single-field unique
    /// index covers it; Open fills the names and GetSchemaTable sets the flag.
    /// </summary>
    private struct BaseField
    {
        public string tableName;
        public string columnName;
        public bool unique;
    }

    /// <summary>
    /// Largest amount asked of the engine per block call and the size of the temporary block array;
    /// it is assigned to a short, so it must stay within short range.
    /// </summary>
    private const int maxBlockSize = 4096;

  // ********************
  // * IMPLEMENTATION   *
  // ********************

  // Variables
  
  private System.Data.CommandBehavior commandBehavior;
  /// <summary>
  /// Set to 1 in Open and never changed.
  /// </summary>
  private int depth;
  private int recordsAffected;
  /// <summary>
  /// Parallel to fieldDefs: entry i describes field i.
  /// </summary>
  private BaseField[] baseFields;

  // Variables for transfering memos or blobs

  private int currentTransferField;
  /// <summary>
  /// Total length reported by the engine's init call for the field being streamed, less the 2-byte
  /// prefix for long binary fields.
  /// </summary>
  private int currentTransferSize;
  /// <summary>
  /// Read position inside the streamed field; for blobs read as chars it still counts bytes, which
  /// is why GetChars compares it halved.
  /// </summary>
  private int currentTransferPos;
  /// <summary>
  /// Raw contents of the current row, filled by ReadRecord and read by the typed getters; the
  /// buffer parameter of TransferBytes hides this field inside that method.
  /// </summary>
  private byte[] buffer;

  // Miscellaneous Private Methods
  
  internal int TdbCheck(int tdbResult, string context)
  {
    // Negative engine results are errors; a non-negative result is returned unchanged, so a call
    // can be wrapped inline.
    if (tdbResult<0)
      throw new TurboDBException(SessionHandle, context, (short)tdbResult);

    return tdbResult;
  }

  /// <summary>
  /// Starts streaming field i. Only memo, blob and long binary fields are accepted; any other type
  /// throws before the transfer state is touched.
  /// </summary>
  private void BeginTransfer(int i)
  {
    if (fieldDefs[i].FldType==FldTypeList.fldMEMO ||
        fieldDefs[i].FldType==FldTypeList.fldBLOB ||
        fieldDefs[i].FldType==FldTypeList.fldLONGVARBINARY)
    {
      int fieldSize;

      if (fieldDefs[i].FldType==FldTypeList.fldMEMO)  {
        // Returns the memo length, or a negative error code.
        fieldSize = TurboDBEngine.TdbTableInitGetMemo(tableHdl, fieldDefs[i].Name);
        if (fieldSize<0)
          throw new TurboDBException(SessionHandle, "Starting transfer from memo", (short)fieldSize); }
      else
      {
        fieldSize = TurboDBEngine.TdbTableInitGetBlob(tableHdl, fieldDefs[i].Name);
        if (fieldSize<0)
          throw new TurboDBException(SessionHandle, "Starting transfer from blob", (short)fieldSize);
        // FldLONGVARBINARY has a 2 byte length prefix that belongs to the internal blob storage format
        if (fieldDefs[i].FldType==FldTypeList.fldLONGVARBINARY && fieldSize>=2)
          fieldSize -= 2;
      }

      // From here on TransferRunning reports true until EndTransfer.
      currentTransferField = i;
      currentTransferSize = fieldSize;
      currentTransferPos = 0;
    }
    else
      throw new System.ApplicationException("GetChars and GetBytes not allowed for fields other than memos and blobs");
  }

  /// <summary>
  /// Streams length units into buffer from the running transfer. It works strictly in sequence:
  /// fieldoffset must equal the current position, so random access means ending and restarting the
  /// transfer. For field types other than memo, blob and long binary it copies nothing.
  /// </summary>
  private void TransferBytes(long fieldoffset, byte[] buffer, int bufferoffset, int length)
  {
    if (fieldoffset!=currentTransferPos)
      throw new System.ApplicationException("TransferBytes must continue where it stopped last time");

    if (fieldDefs[currentTransferField].FldType==FldTypeList.fldMEMO ||
      fieldDefs[currentTransferField].FldType==FldTypeList.fldBLOB ||
      fieldDefs[currentTransferField].FldType==FldTypeList.fldLONGVARBINARY)
    {
      int done;
      int n = length;
      int k = bufferoffset;
      // One scratch block per call, refilled for each chunk.
      byte[] block = new byte[maxBlockSize];

      while (n>0)
      {
        // The chunk size is min(4096, remaining); for length 10000 the loop asks for 4096, 4096
        // and then 1808.
        short m = maxBlockSize;
        if (m>n)
          m = (short)n;

        if (fieldDefs[currentTransferField].FldType==FldTypeList.fldMEMO)  {
          done = TurboDBEngine.TdbTableGetMemoBlock(tableHdl, block, m);
          if (done<0)
            throw new TurboDBException(SessionHandle, "Transfering blob data", (short)done); }
        else {
          // FldLONGVARBINARY has a 2 byte length prefix that belongs to the internal blob storage format
          if (currentTransferPos==0 && fieldDefs[currentTransferField].FldType==FldTypeList.fldLONGVARBINARY)
            TurboDBEngine.TdbTableGetBlobBlock(tableHdl, block, 2);
          // The engine's result is checked only for a negative error code.
          done = TurboDBEngine.TdbTableGetBlobBlock(tableHdl, block, m);
          if (done<0)
            throw new TurboDBException(SessionHandle, "Transfering memo data", (short)done); }

        // Copies the chunk into the caller's array at the running offset k.
        Array.Copy(block, 0, buffer, k, m);

        k += m;
        n -= m;
        // The position advances with each chunk, so the next call must start at this new offset.
        currentTransferPos += m;
      }
    }
  }

  /// <summary>
  /// Char version of TransferBytes. For memos, positions and lengths are in chars. For blobs, each
  /// char takes two bytes, the offset is compared with the byte position halved, and the byte
  /// position advances.
  /// </summary>
  private void TransferChars(long fieldOffset, char[] buffer, int bufferOffset, int length)
  {
    if (fieldDefs[currentTransferField].FldType==FldTypeList.fldMEMO)
    {
      if (fieldOffset!=currentTransferPos)
        throw new System.ApplicationException("GetChars must continue where it stopped last time");

      int n = length;
      int k = bufferOffset;
      char[] block = new char[maxBlockSize];

      while (n>0)
      {
        short m = maxBlockSize;
        if (m>n)
          m = (short)n;

        TdbCheck(TurboDBEngine.TdbTableGetMemoBlock(tableHdl, block, m), "Transfering memo data");

        Array.Copy(block, 0, buffer, k, m);

        k += m;
        n -= m;
        currentTransferPos += m;
      }
    }
    else if (fieldDefs[currentTransferField].FldType==FldTypeList.fldBLOB)
    {
      // The blob position is in bytes, so a char offset of 1000 matches a position of 2000.
      if (fieldOffset!=currentTransferPos/2)
        throw new System.ApplicationException("GetChars must continue where it stopped last time");

      int n = length;
      int k = bufferOffset;
      // 2048 chars hold one 4096-byte block.
      char[] block = new char[maxBlockSize/2];

      while (n>0)
      {
        // m counts bytes, min(4096, 2*n); for n = 3000 chars the loop asks for 4096 bytes (2048
        // chars) and then 1904 bytes (952 chars).
        short m = maxBlockSize;
        if (m>n*2)
          m = (short)(n*2);

        TdbCheck(TurboDBEngine.TdbTableGetBlobBlock(tableHdl, block, m), "Transfering memo data");

        Array.Copy(block, 0, buffer, k, m/2);

        k += m/2;
        n -= m/2;
        // The position advances by bytes, not chars.
        currentTransferPos += m;
      }
    }
  }

  /// <summary>
  /// Releases the engine's memo or blob read for the current field and clears the transfer state,
  /// so the next BeginTransfer starts fresh.
  /// </summary>
  private void EndTransfer()
  {
    if (fieldDefs[currentTransferField].FldType==FldTypeList.fldMEMO)
      TurboDBEngine.TdbTableDoneGetMemo(tableHdl);
    else if (fieldDefs[currentTransferField].FldType==FldTypeList.fldLONGVARBINARY ||
             fieldDefs[currentTransferField].FldType==FldTypeList.fldBLOB)
      TurboDBEngine.TdbTableDoneGetBlob(tableHdl);

    // -1 means no transfer is running; TransferRunning and the getters test this value.
    currentTransferField = -1;
    currentTransferPos = 0;
    currentTransferSize = 0;
  }

  private bool TransferRunning()
  {
    return currentTransferField >= 0;
  }

  /// <summary>
  /// Two steps: a GetChars call with a null buffer returns the full length without reading, then a
  /// second call from offset 0 fills an array of that size. A 6000-byte blob gives 3000 chars.
  /// </summary>
  private string GetMemoString(int i)
  {
    long fieldSize = GetChars(i, 0, null, 0, 0);
    char[] buffer = new char[fieldSize];

    GetChars(i, 0, buffer, 0, (int)fieldSize);

    // A memo or blob string is never reported as null.
    wasNull = false;
    return new String(buffer);
  }

  // ********************
  // * INTERNAL METHODS *
  // ********************

  internal bool Fresh
  {
    // Setting it true makes the next Read jump to the first row; the enumerator's Reset uses this.
    get { return fresh; }
    set { fresh = value; }
  }

  /// <summary>
  /// Linear search with ordinal, case-sensitive string equality; returns -1 if no field has that
  /// name.
  /// </summary>
  internal int FindField(string fieldName)
  {
    int index = -1;

    for (int i=0; i < fieldDefs.Length; i++)
      if (fieldDefs[i].Name == fieldName) {
        index = i;
        break; }

    return index;
  }

  // **********************************
  // * PUBLIC IMPLEMENTATION          *
  // **********************************

  // Miscellaneous Protected Methods

  protected void Check(int tdbResult, string context)
  {
    // Same test as TdbCheck, without returning the value.
    if (tdbResult<0)
      throw new TurboDBException(SessionHandle, context, (short)tdbResult);
  }

  protected void ReadRecord()
  {
    // Copies the engine's current row into the record buffer; every fixed-size getter decodes from
    // that copy.
    Check(TurboDBEngine.TdbTableGetRecord(tableHdl, this.buffer), "Reading record");
  }

  protected short SessionHandle
  {
    // The owning connection's session handle, passed to TurboDBException so it can fetch the
    // engine's error text.
    get { return connection.Handle; }
  }

  /// <summary>
  /// Only ROWID fields count as read-only.
  /// </summary>
  protected bool IsReadOnly(int i)
  {
    // Extension: Readonly and ROWID fields
    return fieldDefs[i].FldType == FldTypeList.fldROWID;
  }

  // Open/Close

  protected void Open(TurboDBConnection connection, short aTableHdl, int recordsAffected, System.Data.CommandBehavior commandBehavior)
  {
    // Must run before any other member is used; the derived reader calls it from its constructor.
    this.connection = connection;
    this.tableHdl = aTableHdl;
    this.recordsAffected = recordsAffected;
    this.commandBehavior = commandBehavior;

    depth = 1;

    // Makes the first Read call TdbTableFirst instead of moving forward.
    fresh = true;
    // No transfer is running on a newly opened cursor.
    currentTransferField = -1;

    // A handle of 0 or less means there is no result table; the cursor then has zero fields and
    // Read returns false.
    if (tableHdl>0)
    {
      fieldCount = TurboDBEngine.TdbTableGetNumFields(tableHdl);

      fieldDefs = new TurboDBEngine.FieldSpec[fieldCount];
      baseFields = new BaseField[fieldCount];

      short i;
      for (i=0; i<fieldCount; i++)
      {
        // Engine field numbers are 1-based, so array slot i holds engine field i+1.
        TurboDBEngine.TdbTableGetFieldSpec(tableHdl, (short)(i+1), out fieldDefs[i]);

        System.Text.StringBuilder tableName = new System.Text.StringBuilder(255);
        System.Text.StringBuilder columnName = new System.Text.StringBuilder(255);
        // Each name is read into a buffer that holds up to 255 chars.
        TurboDBEngine.TdbTableGetBaseField(tableHdl, (short)(i+1), tableName, 255, columnName, 255);

        baseFields[i].tableName = tableName.ToString();
        baseFields[i].columnName = columnName.ToString();
      }
      
      // The record buffer must hold a whole row as the engine lays it out.
      int recordSize = TurboDBEngine.TdbTableGetRecordSize(tableHdl);
      buffer = new byte[recordSize];
    }
    else
    {
      fieldCount = 0;
      fieldDefs = null;
      buffer = null;
    }
  }

  // Constructors & Destructors

  public TurboDBCursor() {}

  /// <summary>
  /// A pending memo or blob transfer is ended before the table is deleted. The handle is then
  /// zeroed so IsClosed reports true. The connection is closed only when the command asked for
  /// CloseConnection.
  /// </summary>
  public void Close()
  {
    if (currentTransferField>=0)
      EndTransfer();
    TurboDBEngine.TdbTableDelete(tableHdl);
    tableHdl = 0;
    if (connection!=null && (commandBehavior & System.Data.CommandBehavior.CloseConnection)==System.Data.CommandBehavior.CloseConnection)
      connection.Close();
    connection = null;
  }

  // IDataReader methods

  public System.Data.DataTable GetSchemaTable()
  {
    // Schema info requires the connection to be open.
    if (connection.State != System.Data.ConnectionState.Open)
      throw new System.InvalidOperationException("The TurboDBDataReader is closed.");

    System.Data.DataTable dt = new System.Data.DataTable();
    System.Collections.Specialized.StringCollection uniqueFields = new System.Collections.Specialized.StringCollection();

    // Construct a list (uniqueFields) of table-qualified field names that correspond
    // to unique keys on the underlying tables. The name is table-qualified
    // because relations supporting ordered data sets can consist of fields
    // from more than one collection.

    for (int i=0; i<baseFields.Length; i++)
    {
      // Skip this column when processing if it corresponds to a table that
      // has already been processed.

      bool skip = false;

      // Only the first column from each base table triggers the index lookup, so each table's
      // indexes are read once.
      for (int j=0; j<i; j++)
        if (baseFields[j].tableName == baseFields[i].tableName)
        {
          skip = true;
          break;
        }

      if (!skip)
      {
        // Use the name of the table to get a relation handle.

        short rltnHdl = TurboDBEngine.TdbSessFindRltnHdl(connection.Handle, baseFields[i].tableName);

        // Get a comma separated list of all index names, including primary
        // key and foreign keys.

        System.Text.StringBuilder indexNames = new System.Text.StringBuilder(1023);
        // The engine writes all index names of the table as one comma-separated string into the
        // 1023-char buffer.
        short tdbResult = TurboDBEngine.TdbRltnGetIndexNames(rltnHdl, indexNames, (short)indexNames.Capacity);

        // Loop through all indexes and get only indexes that are unique and are not on
        // more than one field. Place their table-qualified name in the unqiueFields
        // list

        int startpos = 0;
        // A do-while, so it runs at least once, even for an empty name list. "PK,IdxA" is split
        // into "PK" and then "IdxA".
        do
        {
          int pos = indexNames.ToString().IndexOf(',', startpos);
          if (pos<0)
            pos = indexNames.Length;

          System.Text.StringBuilder indexDesc = new System.Text.StringBuilder(255);
          // A result of 1 with a comma-free description counts as a single-field unique index,
          // recorded as "table.field".
          tdbResult = TurboDBEngine.TdbRltnGetIndexDesc(rltnHdl, indexNames.ToString().Substring(startpos,pos-startpos),
            indexDesc, (short)indexDesc.Capacity, true, false);

          // Select optimization: unique fields as well as primary keys order set members uniquely!
          if (tdbResult==1 && indexDesc.ToString().IndexOf(',') < 0)
            uniqueFields.Add(baseFields[i].tableName + "." + indexDesc.ToString());

          // Skips past the comma; once it passes the end of the list, the loop stops.
          startpos = pos + 1;
        }
        while (startpos<indexNames.Length);
      }
    }

    // A column is unique when its "table.column" pair matches an entry collected above.
    for (int i=0; i<baseFields.Length; i++)
      if (uniqueFields.IndexOf(baseFields[i].tableName + "." + baseFields[i].columnName)>=0)
        baseFields[i].unique = true;

    // The column names follow the standard schema table layout, and each row below supplies values
    // in exactly this order.
    dt.Columns.Add("ColumnName", typeof(string));
    dt.Columns.Add("ColumnOrdinal", typeof(int));
    dt.Columns.Add("ColumnSize", typeof(int));
    dt.Columns.Add("NumericPrecision", typeof(short));
    dt.Columns.Add("NumericScale", typeof(short));
    dt.Columns.Add("DataType", typeof(System.Type));
    dt.Columns.Add("ProviderType", typeof(TurboDBType));
    dt.Columns.Add("IsLong", typeof(bool));
    dt.Columns.Add("AllowDBNull", typeof(bool));
    dt.Columns.Add("IsReadOnly", typeof(bool));      // Extension
    dt.Columns.Add("IsRowVersion", typeof(bool));    // Extension
    dt.Columns.Add("IsUnique", typeof(bool));
    dt.Columns.Add("IsKey", typeof(bool));
    dt.Columns.Add("IsAutoIncrement", typeof(bool));
    dt.Columns.Add("BaseSchemaName", typeof(string));
    dt.Columns.Add("BaseCatalogName", typeof(string));
    dt.Columns.Add("BaseTableName", typeof(string));
    dt.Columns.Add("BaseColumnName", typeof(string));
    dt.Columns.Add("TurboDBType", typeof(TurboDBType)); // Extension

    // One schema row per field. ColumnSize is the declared length for CHAR and WSTRING,
    // Int32.MaxValue for memo, blob and long binary, and 40 otherwise.
    for (int i=0; i<fieldCount; i++)
      dt.Rows.Add(new object[] {
        fieldDefs[i].Name,
        fieldDefs[i].No,
        (fieldDefs[i].FldType==FldTypeList.fldCHAR || fieldDefs[i].FldType==FldTypeList.fldWSTRING) ?
          fieldDefs[i].Base : (fieldDefs[i].FldType==FldTypeList.fldMEMO || fieldDefs[i].FldType==FldTypeList.fldBLOB ||
          fieldDefs[i].FldType==FldTypeList.fldLONGVARBINARY) ? (object)Int32.MaxValue : 40, // sorry!!! The db description lies about memo size
        10,  // This is a dumb way to present Numeric Precision -- in points or in digits?
        2,   // Probably the same nonsense as above
        GetFieldType(i),
        TurboDBEngine.EngineTypeToTurboDBType(fieldDefs[i].FldType),
        // IsLong refers to MEMO and image fields
        fieldDefs[i].FldType==FldTypeList.fldLONGVARBINARY ||
        fieldDefs[i].FldType==FldTypeList.fldMEMO,
        // The BLOB flag refers to field options in tdb: blank pad (trailing blanks
        // removed) and delete with 0 (Zero the unused portion of the current and all
        // subsequent records when the field value is updated or set to null.)
        fieldDefs[i].FldType==FldTypeList.fldLONGVARBINARY ||
        fieldDefs[i].FldType==FldTypeList.fldMEMO ||
        (fieldDefs[i].Options & 8)==8,
        // IsReadOnly indicates that there is no corresponding column in the physical table
        IsReadOnly(i),
        fieldDefs[i].FldType==FldTypeList.fldROWID,
        baseFields[i].unique || fieldDefs[i].FldType==FldTypeList.fldROWID,
        fieldDefs[i].FldType==FldTypeList.fldROWID,
        fieldDefs[i].FldType==FldTypeList.fldROWID,
        null,
        null,
        baseFields[i].tableName,
        baseFields[i].columnName,
        TurboDBEngine.EngineTypeToTurboDBType(fieldDefs[i].FldType)
      });

    // The unique flags stay set in baseFields after this call.
    return dt;
  }

  /// <summary>
  /// There is only one result set; a running transfer is ended and false is returned.
  /// </summary>
  public bool NextResult()
  {
    if (TransferRunning())
      EndTransfer();
    return false;
  }

  /// <summary>
  /// Returns false on a closed cursor. Otherwise it ends any running transfer, moves to the first
  /// row (after Open or Reset) or to the next one, and loads the row into the buffer on success. A
  /// negative engine result means there are no more rows.
  /// </summary>
  public bool Read()
  {
    bool result;

    if (tableHdl<=0)
      result = false;
    else
    {
      if (TransferRunning())
        EndTransfer();

      if (fresh)
      {
        result = TurboDBEngine.TdbTableFirst(tableHdl)>=0;
        fresh = false;
      }
      else
        result = TurboDBEngine.TdbTableMoveBy(tableHdl, 1)>=0;

      // Resets the remembered field, so IsDBNull reads again on the new row.
      lastField = -1;
      if (result)
        ReadRecord();
    }

    return result;
  }

  public int Depth
  {
    get { return depth; }
  }

  public bool IsClosed
  {
    // True before a valid Open and after Close, since both leave the handle at 0 or below.
    get { return tableHdl<=0; }
  }

  public int RecordsAffected
  {
    get { return recordsAffected; }
  }

  /// <summary>
  /// Reads the field as a 32-bit integer; any non-zero value is true, and a returned length of 0
  /// marks null.
  /// </summary>
  public bool GetBoolean(int i)
  {
    int val = 0, length=0;
    TurboDBEngine.TdbTableGetRecordField(tableHdl, buffer, i+1, (short)TFieldTypeList.fldtINT32, out val, 4, out length);
    // Recorded so IsDBNull on the same field can use wasNull directly.
    lastField = i;
    wasNull = length==0;
    return val!=0;
  }

  public byte GetByte(int i)
  {
    int val=0, length=0;
    TurboDBEngine.TdbTableGetRecordField(tableHdl, buffer, i+1, (short)TFieldTypeList.fldtINT32, out val, 4, out length);
    lastField = i;
    wasNull = length==0;
    // Only the low 8 bits of the 32-bit value are kept.
    return (byte)val;
  }

  /// <summary>
  /// With a null buffer, it returns the total length without reading. Otherwise it copies up to
  /// length bytes from fieldOffset and returns the count actually copied.
  /// </summary>
  public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
  {
    // Reading a different field, or a read that does not continue at the current position, ends
    // the running transfer; a size query on the same field keeps it.
    if (currentTransferField>=0 && (currentTransferField!=i || (buffer!=null && currentTransferPos!=fieldOffset)))
      EndTransfer();

    if (currentTransferField<0)
      BeginTransfer(i);

    int realLength;

    if (buffer==null)
      realLength = currentTransferSize;
    else
    {
      realLength = length;
      // Clamps to the bytes left: size 5000, position 4096 and length 4096 give 904.
      if (currentTransferPos+realLength > currentTransferSize)
        realLength = currentTransferSize - currentTransferPos;

      TransferBytes(fieldOffset, buffer, bufferoffset, realLength);
    }

    lastField = i;
    wasNull = false;
    return realLength;
  }

  public char GetChar(int i)
  {
    // The first character of the string form; an empty string makes Substring throw
    // ArgumentOutOfRangeException.
    string substring = GetString(i).Substring(0,1);
    
    return Convert.ToChar(substring);
  }

  /// <summary>
  /// Like GetBytes, but in chars. Blob fields are read as 2-byte chars, so their size and offsets
  /// are halved; memo fields count one unit per char.
  /// </summary>
  public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
  {
    int realLength;

    if (fieldDefs[i].FldType==FldTypeList.fldBLOB)
    {
      // A different field, or an offset other than the current one, ends the transfer so that it
      // starts again below.
      if ((currentTransferField>=0 && currentTransferField!=i) ||
          currentTransferPos/2!=fieldoffset)
        EndTransfer();

      if (currentTransferField<0)
        BeginTransfer(i);

      // The byte size halved: a 6000-byte blob reports 3000 chars.
      if (buffer==null)
        realLength = currentTransferSize/2;
      else
      {
        realLength = length;
        // Clamps to the chars left, computed from the remaining bytes halved.
        if (currentTransferPos/2 + realLength > currentTransferSize/2)
          realLength = (currentTransferSize - currentTransferPos)/2;
        TransferChars(fieldoffset, buffer, bufferoffset, realLength);
      }
    }
    else
    {
      if ((currentTransferField>=0 && currentTransferField!=i) || currentTransferPos!=fieldoffset)
        EndTransfer();

      if (currentTransferField<0)
        BeginTransfer(i);

      if (buffer==null)
        realLength = currentTransferSize;
      else
      {
        realLength = length;
        if (currentTransferPos + realLength > currentTransferSize)
          realLength = currentTransferSize - currentTransferPos;
        TransferChars(fieldoffset, buffer, bufferoffset, realLength);
      }
    }

    lastField = i;
    wasNull = false;
    return realLength;
  }

  public System.Data.IDataReader GetData(int i)
  {
    // Nested readers are not supported; this always returns null.
    return null;
  }

  public string GetDataTypeName(int i)
  {
    return TurboDBEngine.GetTurboDBTypeName(TurboDBEngine.EngineTypeToTurboDBType(fieldDefs[i].FldType));
  }

  /// <summary>
  /// The engine stores these fields as a double count of days. TIME counts from 0001-01-01, and
  /// DATE and DATETIME from 1899-12-30. The fraction gives the time of day, so 1.5 becomes
  /// 1899-12-31 12:00. A null field returns the base date with wasNull set, and other field types
  /// throw.
  /// </summary>
  public DateTime GetDateTime(int i)
  {
    DateTime nullDate; 
    if ((fieldDefs[i].FldType == FldTypeList.fldTIME))
      nullDate = new DateTime(1, 1, 1);
    else if ((fieldDefs[i].FldType == FldTypeList.fldDATE) ||
      (fieldDefs[i].FldType == FldTypeList.fldDATETIME))
      nullDate = new DateTime(1899, 12, 30);
    else
      throw new Exception("Unexpected field type in TurboDBDataReader.GetDateTime");
    
    double val=0;
    int length=0;
    TurboDBEngine.TdbTableGetRecordField(
      tableHdl, 
      this.buffer, 
      i+1, 
      (short)TFieldTypeList.fldtDOUBLE, 
      out val, 
      8, 
      out length);
    lastField = i;
    wasNull = length==0;
    if (!wasNull)
        nullDate = nullDate.AddDays(val);
    return nullDate;
  }

  public decimal GetDecimal(int i)
  {
    double val = 0;
    int length = 0;
    TurboDBEngine.TdbTableGetRecordField(tableHdl, buffer, i+1, (short)TFieldTypeList.fldtDOUBLE, out val, 8, out length);
    lastField = i;
    wasNull = length==0;
    // Converted from the engine's double, so precision is limited to a double's; a NaN or infinite
    // value makes the cast throw OverflowException.
    return (decimal)val;
  }

  public double GetDouble(int i)
  {
    double val = 0;
    int length = 0;
    TurboDBEngine.TdbTableGetRecordField(tableHdl, buffer, i+1, (short)TFieldTypeList.fldtDOUBLE, out val, 8, out length);
    lastField = i;
    wasNull = length==0;
    return val;
  }

  public System.Type GetFieldType(int i)
  {
    System.Type result;

    // Maps the engine field type to the CLR type given in the schema table; unlisted types give
    // null.
    switch (fieldDefs[i].FldType)
    {
      case FldTypeList.fldCHAR : result = typeof(string); break;
      case FldTypeList.fldINT16 : result = typeof(Int16); break;
      case FldTypeList.fldFLOAT : result = typeof(double); break;
      case FldTypeList.fldBYTE : result = typeof(byte); break;
      case FldTypeList.fldBOOLEAN : result = typeof(bool); break;
      case FldTypeList.fldDATE : result = typeof(DateTime); break;
      case FldTypeList.fldMEMO : result = typeof(string); break;
      case FldTypeList.fldSTRING : result = typeof(string); break;
      case FldTypeList.fldROWID : result = typeof(Int32); break;
      case FldTypeList.fldLONGUINT : result = typeof(string); break;
      case FldTypeList.fldLONGVARBINARY : result = typeof(byte[]); break;
      case FldTypeList.fldEXTLONGBINARY : result = typeof(string); break;
      case FldTypeList.fldTIME : result = typeof(DateTime); break;

      // Extensions
      case FldTypeList.fldUINT16 : result = typeof(Int32); break;
      case FldTypeList.fldDATETIME : result = typeof(DateTime); break;
      case FldTypeList.fldWSTRING : result = typeof(string); break;
      case FldTypeList.fldBLOB : result = typeof(string); break;
      case FldTypeList.fldINT64 : result = typeof(long); break;
      case FldTypeList.fldGUID : result = typeof(Guid); break;

      default : result = null; break; // Should never happen, anyway...
    }

    return result;
  }

  public float GetFloat(int i)
  {
    double val=0;
    int length=0;
    TurboDBEngine.TdbTableGetRecordField(tableHdl, buffer, i+1, (short)TFieldTypeList.fldtDOUBLE, out val, 8, out length);
    lastField = i;
    wasNull = length==0;
    // Narrowed from the engine's double.
    return (float)val;
  }

  // Extension
  public Guid GetGuid(int i)
  {
    // Read as text of at most 256 units. Empty text counts as null, and text the Guid constructor
    // rejects is also reported as null, with Guid.Empty returned.
    System.Text.StringBuilder val = new System.Text.StringBuilder(255);
    int length = 0;
    TurboDBEngine.TdbTableGetRecordField(tableHdl, this.buffer, i+1, (short)TFieldTypeList.fldtSTRING, val, 256, out length);
    lastField = i;
    if (val.Length == 0)
    {
      wasNull = true;
      return Guid.Empty;
    }
    try
    {
      wasNull = length == 0;
      return new Guid(val.ToString());
    }
    catch
    {
      wasNull = true;
      return Guid.Empty;
    }
  }

  public short GetInt16(int i)
  {
    int val=0;
    int length=0;
    TurboDBEngine.TdbTableGetRecordField(tableHdl, buffer, i+1, (short)TFieldTypeList.fldtINT32, out val, 4, out length);
    lastField = i;
    wasNull = length==0;
    // Truncated from the 32-bit value the engine returns.
    return (short)val;
  }

  public int GetInt32(int i)
  {
    int val=0;
    int length=0;
    TurboDBEngine.TdbTableGetRecordField(tableHdl, buffer, i+1, (short)TFieldTypeList.fldtINT32, out val, 4, out length);
    lastField = i;
    wasNull = length==0;
    return (int)val;
  }

  public long GetInt64(int i)
  {
    long val=0;
    int length=0;
    TurboDBEngine.TdbTableGetRecordField(tableHdl, buffer, i+1, (short)TFieldTypeList.fldtINT64, out val, 8, out length);
    lastField = i;
    wasNull = length==0;
    return val;
  }

  public string GetName(int i)
  {
    return fieldDefs[i].Name;
  }

  /// <summary>
  /// Returns -1 when no field has the name; the comparison is ordinal and case-sensitive.
  /// </summary>
  public int GetOrdinal(string name)
  {
    int result = -1;
    short i;
    for (i=0; i<fieldCount; i++)
      if (fieldDefs[i].Name==name)
      {
        result = i;
        break;
      }
    return result;
  }

  /// <summary>
  /// Memo and blob fields are streamed in full, WSTRING is read with the wide-char call, and any
  /// other type comes back as the engine's text form. This method always sets wasNull to false.
  /// </summary>
  public string GetString(int i)
  {
    if (fieldDefs[i].FldType==FldTypeList.fldMEMO || fieldDefs[i].FldType==FldTypeList.fldBLOB)
      return GetMemoString(i);

    if (fieldDefs[i].FldType==FldTypeList.fldWSTRING)
    {
      System.Text.StringBuilder val = new System.Text.StringBuilder(255);
      int length = 0;
      // 255 chars at 2 bytes each fit the 512-byte limit.
      TurboDBEngine.TdbTableGetRecordFieldW(tableHdl, this.buffer, i+1, (short)TFieldTypeList.fldtWSTRING, val, 512, out length);
      lastField = i;
      wasNull = false;
      return val.ToString();
    }
    else
    {
      System.Text.StringBuilder val = new System.Text.StringBuilder(255);
      int length=0;
      TurboDBEngine.TdbTableGetRecordField(tableHdl, this.buffer, i+1, (short)TFieldTypeList.fldtSTRING, val, 256, out length);
      // Special hack for converting SYSTEM_UTC format strings to DateTime
      if (fieldDefs[i].FldType==FldTypeList.fldDATETIME)
        val = val.Replace('_',' ').Remove(val.Length-4,4);
      // Another special hack to convert `.' to `,'...
      else if (fieldDefs[i].FldType==FldTypeList.fldFLOAT)
        val = val.Replace('.', ',');
      // FLOAT text has its decimal point turned into a comma.
      lastField = i;
      wasNull = false;
      return val.ToString();
    }
  }

  /// <summary>
  /// Dispatches on the field type to the matching getter, then turns the value into null if that
  /// getter set wasNull.
  /// </summary>
  public object GetValue(int i)
  {
    object result;

    switch (fieldDefs[i].FldType)
    {
      case FldTypeList.fldCHAR : result = GetString(i); break;
      case FldTypeList.fldINT16 : result = GetInt16(i); break;
      case FldTypeList.fldFLOAT : result = GetDouble(i); break;
      case FldTypeList.fldBYTE : result = GetByte(i); break;
      case FldTypeList.fldBOOLEAN : result = GetBoolean(i); break;
      case FldTypeList.fldDATE : result = GetDateTime(i); break;
      case FldTypeList.fldMEMO : result = GetString(i); break;
      case FldTypeList.fldSTRING : result = GetString(i); break;
      case FldTypeList.fldROWID : result = GetInt32(i); break;
      case FldTypeList.fldLONGUINT : result = GetInt32(i); break;
      case FldTypeList.fldLONGVARBINARY :
        // Two GetBytes calls: a null-buffer call returns the length, then a second call fills an
        // array of that size from offset 0.
        int val = (int)GetBytes(i, 0, null, 0, 0);
        byte[] result1 = new byte[val];
        result = result1;
        GetBytes(i, 0, result1, 0, val);
        break;
      case FldTypeList.fldEXTLONGBINARY : result = GetString(i); break;
      case FldTypeList.fldTIME : result = GetDateTime(i); break;

      // Extensions
      case FldTypeList.fldUINT16 : result = GetInt32(i); break;
      case FldTypeList.fldDATETIME : result = GetDateTime(i); break;
      case FldTypeList.fldWSTRING : result = GetString(i); break;
      case FldTypeList.fldBLOB : result = GetString(i); break;
      case FldTypeList.fldINT64 : result = GetInt64(i); break;
      case FldTypeList.fldGUID : result = GetGuid(i); break;

      default : result = null; break; // Should never happen, anyway...
    }

    // The getter above has already set lastField to i, so IsDBNull returns wasNull without calling
    // back here.
    if (IsDBNull(i))
      result = null;

    return result;
  }

  public int GetValues(object[] values)
  {
    // values must hold at least FieldCount entries.
    for (int i=0; i<FieldCount; i++)
      values[i] = GetValue(i);

    return FieldCount;
  }

  public bool IsDBNull(int i)
  {
    // Reads the field through GetValue only when it is not the one just read; that read sets
    // lastField and wasNull.
    if (lastField!=i)
      GetValue(i);
    return wasNull;
  }

  public int FieldCount
  {
    get { return fieldCount; }
  }

  public object this[string name]
  {
    get { return GetValue(GetOrdinal(name)); }
  }

  public object this[int i]
  {
    get { return GetValue(i); }
  }

  /// <summary>
  /// Close does all the cleanup.
  /// </summary>
  public void Dispose()
  {
    Close();
  }

  // Variable protected and private

  protected TurboDBConnection connection;

  /// <summary>
  /// Above 0 while a result table is open; Close sets it to 0.
  /// </summary>
  protected short tableHdl;
  protected short fieldCount;

  protected TurboDBEngine.FieldSpec[] fieldDefs;

  /// <summary>
  /// Null state of field lastField in the current row.
  /// </summary>
  private bool wasNull;
  /// <summary>
  /// True until the first Read after Open or Reset.
  /// </summary>
  private bool fresh;
  /// <summary>
  /// -1 after each Read, meaning no field of the row has been read yet.
  /// </summary>
  private int lastField;

}


/// <summary>
/// Enumerates a cursor's rows, each as an object[] of its field values. Reset sets Fresh, so the
/// next MoveNext starts again at the first row; the constructor calls Reset for this reason.
/// </summary>
public sealed class TurboDBCursorEnumerator:
  System.Collections.IEnumerator
{
    public TurboDBCursorEnumerator(TurboDBCursor cursor)
    {
        this.cursor = cursor;
        Reset();
    }

    TurboDBCursor cursor;
                 
    /// <summary>
    /// Each access allocates a new array and reads every field of the current row again.
    /// </summary>
    public object Current { get { object[] values = new object[cursor.FieldCount];
                                 cursor.GetValues(values); return values; } }

    public void Reset() { cursor.Fresh = true; }

    /// <summary>
    /// Advancing is just Read, so it returns false when no rows are left or the cursor is closed.
    /// </summary>
    public bool MoveNext() { return cursor.Read(); }
}

}
