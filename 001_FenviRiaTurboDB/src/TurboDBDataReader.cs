/*
 * Makes the cursor a concrete data reader: the constructor opens it on an engine table handle, and
 * enumeration yields each row as an object array through TurboDBCursorEnumerator.
 */
using System.ComponentModel;

namespace FenviRia.TurboDB
{
[LicenseProvider(typeof(TurboDBLicenseProvider))]
public sealed class TurboDBDataReader:
  TurboDBCursor,
  System.Data.IDataReader,
  System.Collections.IEnumerable
{
  // Constructors & Destructors

  public TurboDBDataReader(TurboDBConnection connection,
    short aTableHdl, int recordsAffected, System.Data.CommandBehavior commandBehavior)
  {
    Open(connection, aTableHdl, recordsAffected, commandBehavior);
  }

  // IEnumerable methods

  public System.Collections.IEnumerator GetEnumerator() { return new TurboDBCursorEnumerator(this); }
}

}
