/*
 * Exceptions for TurboDB engine failures. The engine builds the message from the session, the
 * context text and the negative result code. That code is kept as ErrorCode, and the session's
 * last-error reason code is fetched once, at construction, as ReasonCode.
 */
using System;

namespace FenviRia.TurboDB
{


public class TurboDBException: ApplicationException
{
    short errorCode, reasonCode;
 
  // ********************
  // * PUBLIC METHODS   *
  // ********************
  public TurboDBException() {}

  /// <summary>
  /// Without an engine result, ErrorCode is 0.
  /// </summary>
  public TurboDBException(string message): base(message) { errorCode = 0; }

  public TurboDBException(short sessHdl, string context, short tdbResult):
    base(TurboDBEngine.BuildErrorMessage(sessHdl, context, tdbResult))
  {
    errorCode = tdbResult;
    System.Text.StringBuilder moreInfoBuffer = new System.Text.StringBuilder(255);
    // The extra error text written into moreInfoBuffer is not kept; only the reason code is
    // stored.
    TurboDBEngine.TdbSessGetLastError(sessHdl, out reasonCode, moreInfoBuffer, 255);
  }
  public TurboDBException(short sessHdl, short stmtHdl, string context, short tdbResult):
    base(TurboDBEngine.BuildErrorMessage(sessHdl, stmtHdl, context, tdbResult))
  {
    errorCode = tdbResult;
    System.Text.StringBuilder moreInfoBuffer = new System.Text.StringBuilder(255);
    TurboDBEngine.TdbSessGetLastError(sessHdl, out reasonCode, moreInfoBuffer, 255);
  }
  public TurboDBException(short sessHdl, string context, short tdbResult, Exception inner):
    base(TurboDBEngine.BuildErrorMessage(sessHdl, context, tdbResult), inner)
  {
    errorCode = tdbResult;
    System.Text.StringBuilder moreInfoBuffer = new System.Text.StringBuilder(255);
    TurboDBEngine.TdbSessGetLastError(sessHdl, out reasonCode, moreInfoBuffer, 255);
  }

  public short ErrorCode { get { return errorCode; } }
  public short ReasonCode { get { return reasonCode; } }
}


/// <summary>
/// Adds no members to TurboDBException.
/// </summary>
public class TurboDBSQLError: TurboDBException
{
  public TurboDBSQLError() {}
}

}
