/*
 * Web service that lists the current virtual server's activity log files by date and returns pages
 * of entries from one of them. Each call reads the logging module's settings anew through the core
 * service, and a date selects the file whose Date equals it. Entries are fetched as a remote
 * collection, flattened to rows of eight named fields and rebuilt as ActivityLogEntry objects,
 * plain serializable copies. The list-returning methods are public, but only the array-returning
 * ones marked WebMethod are exposed by the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.Web.Services3;

using LANNEVEL.Common;
using LANNEVEL.Common.Collections;
using LANNEVEL.BrariZo.Common;
using LANNEVEL.BrariZo.Logging;

[WebService(Namespace = "http://www.newsserver.example/brarizo/webservices/server")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
[Policy("ServicePolicy")]
public class LoggingService : System.Web.Services.WebService
{
    public LoggingService()
    {
    }

    /// <summary>
    /// The casts expect the module's settings to be LoggingSettings and the current virtual
    /// server's entry to be a ServerLoggingSetting.
    /// </summary>
    private LogFiles GetSettings()
    {
        CoreService oService = CoreService.Current;

        // Get the log files
        LoggingSettings oSettings = oService.GetModuleSettings(typeof(LoggingModule)) as LoggingSettings;
        LoggingSettings.ServerLoggingSetting oCurrentSettings = (LoggingSettings.ServerLoggingSetting)oSettings[VirtualServer.Current];
        return oCurrentSettings.LogFiles;
    }

    public IList<DateTime> GetLogFileList()
    {
        // This is the results
        List<DateTime> oRet = new List<DateTime>();

        foreach (LogFile oLogFile in GetSettings())
        {
            oRet.Add(oLogFile.Date);
        }

        return oRet;
    }

    /// <summary>
    /// Copies the list into an array for the SOAP response; no log files gives an empty array.
    /// </summary>
    [WebMethod]
    public DateTime[] GetLogFiles()
    {
        // Main function
        IList<DateTime> oResults = GetLogFileList();

        DateTime[] oRet = new DateTime[oResults.Count];
        oResults.CopyTo(oRet, 0);
        return oRet;
    }

    /// <summary>
    /// Exact DateTime equality, so the time part must match too; the first match wins and null
    /// means none.
    /// </summary>
    private LogFile GetLogFile(DateTime date)
    {
        foreach (LogFile oLogFile in GetSettings())
        {
            if (oLogFile.Date == date)
            {
                return oLogFile;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null when no log file has that date.
    /// </summary>
    public string GetLogFileName(DateTime date)
    {
        LogFile oLogFile = GetLogFile(date);
        if (oLogFile != null)
        {
            return oLogFile.FileName;
        }
        return null;
    }

    /// <summary>
    /// start and count go to the log file unchanged to choose which entries to read; with no
    /// matching file the list is empty.
    /// </summary>
    public IList<ActivityLogEntry> GetRecentEntryList(
        DateTime date,
        int start, 
        int count
    )
    {
        // Results
        List<ActivityLogEntry> oRet = new List<ActivityLogEntry>();

        LogFile oLogFile = GetLogFile(date);
        if (oLogFile != null)
        {
            RemoteCollection oEntries = oLogFile.GetContents(start, count);
            // The field names set the column order of each row, so the reads below use positions 0
            // (Date) to 7 (Response); changing this order means changing those indexes.
            SerializedRemoteCollection oData = oEntries.ToArray(
                new string[] { 
                    "Date", "Severity", "Type", "IPAddress", "Host", 
                    "Command", "MessageID", "Response" 
                },
                RemoteArrayMethod.CallSafe
            );

            foreach (RemoteData oEntry in oData)
            {
                DateTime dtDate = (DateTime)((object[])oEntry.Data)[0];
                System.Diagnostics.EventLogEntryType eSeverity = 
                    (System.Diagnostics.EventLogEntryType)((object[])oEntry.Data)[1];
                LogType eType = (LogType)((object[])oEntry.Data)[2];
                string strIPAddress = (string)((object[])oEntry.Data)[3];
                string strHost = (string)((object[])oEntry.Data)[4];
                string strCommand = (string)((object[])oEntry.Data)[5];
                string strMessageID = (string)((object[])oEntry.Data)[6];
                string strResponse = (string)((object[])oEntry.Data)[7];

                oRet.Add(new ActivityLogEntry(
                    dtDate,
                    eSeverity,
                    eType,
                    strIPAddress,
                    strHost,
                    strCommand,
                    strMessageID,
                    strResponse
                ));
            }
        }

        return oRet;
    }

    /// <summary>
    /// Array form of GetRecentEntryList for the web method.
    /// </summary>
    [WebMethod]
    public ActivityLogEntry[] GetRecentEntries(
        DateTime date,
        int start, 
        int count
    )
    {
        IList<ActivityLogEntry> oResults = GetRecentEntryList(date, start, count);

        ActivityLogEntry[] oRet = new ActivityLogEntry[oResults.Count];
        oResults.CopyTo(oRet, 0);
        return oRet;
    }
}

/// <summary>
/// Serializable copy of one log entry returned by the web service; the XML serializer needs the
/// parameterless constructor, the service builds each with the full one.
/// </summary>
public class ActivityLogEntry
{
    public ActivityLogEntry()
    {
    }

    private DateTime _dtDate;
    private System.Diagnostics.EventLogEntryType _eSeverity;
    private LogType _eType;
    private string _strIPAddress;
    private string _strHost;
    private string _strCommand;
    private string _strMessageID;
    private string _strResponse;

    public ActivityLogEntry(
        DateTime date, 
        System.Diagnostics.EventLogEntryType severity, 
        LogType type, 
        string ipAddress, 
        string host, 
        string command, 
        string messageID, 
        string response
    )
    {
        _dtDate = date;
        _eSeverity = severity;
        _eType = type;
        _strIPAddress = ipAddress;
        _strHost = host;
        _strCommand = command;
        _strMessageID = messageID;
        _strResponse = response;
    }

    public DateTime Date
    {
        get { return _dtDate; }
        set { _dtDate = value; }
    }

    public System.Diagnostics.EventLogEntryType Severity
    {
        get { return _eSeverity; }
        set { _eSeverity = value;  }
    }

    public LogType Type
    {
        get { return _eType; }
        set { _eType = value; }
    }

    public string IPAddress
    {
        get { return _strIPAddress; }
        set { _strIPAddress = value; }
    }

    public string Host
    {
        get { return _strHost; }
        set { _strHost = value; }
    }

    public string Command
    {
        get { return _strCommand; }
        set { _strCommand = value; }
    }

    public string MessageID
    {
        get { return _strMessageID; }
        set { _strMessageID = value; }
    }

    public string Response
    {
        get { return _strResponse; }
        set { _strResponse = value; }
    }
}
