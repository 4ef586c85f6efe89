/*
 * Exposes the newest entries of the BrariZo event log as a web service. GetRecentEntryList walks
 * the log, skips all but the last count entries, wraps each kept entry in a serializable
 * EventLogEntry and reverses the list. GetRecentEntries copies that list into an array for the web
 * method.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.Web.Services3;

[WebService(Namespace = "http://www.newsserver.example/brarizo/webservices/host")]
[Policy("ServicePolicy")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class EventLogService : System.Web.Services.WebService
{
    public EventLogService()
    {
    }

    public IList<EventLogEntry> GetRecentEntryList(int count)
    {
        using (EventLog eventLog = new EventLog("BrariZo"))
        {
            // Count 0 means every entry. Otherwise, with 100 entries and count 10, start is 90, so
            // the first 90 entries are skipped. A count above the total makes start negative, so
            // all entries are kept.
            int start = (count == 0 ? 0 : eventLog.Entries.Count - count);

            List<EventLogEntry> entryList = new List<EventLogEntry>();

            foreach (System.Diagnostics.EventLogEntry entry in eventLog.Entries)
            {
                if (start > 0)
                {
                    start--;
                }
                else
                {
                    entryList.Add(new EventLogEntry(entry));
                }
            }

            // The log is read in stored order, so reversing puts the last stored entry first.
            entryList.Reverse();

            return entryList;
        }
    }

    /// <summary>
    /// Get recent entries from the event log
    /// </summary>
    [WebMethod]
    public EventLogEntry[] GetRecentEntries(int count)
    {
        IList<EventLogEntry> entryList = GetRecentEntryList(count);

        EventLogEntry[] entries = new EventLogEntry[entryList.Count];
        entryList.CopyTo(entries, 0);

        return entries;
    }
}

/// <summary>
/// Serializable copy of a log entry that holds only plain values, so it can be returned from the
/// web methods.
/// </summary>
[Serializable()]
public class EventLogEntry
{
    private string _strDescription;
    private long _lIdentifier;
    private EventLogEntrySeverity _eSeverity;
    private DateTime _dtDate;
    private string _strData;

    public EventLogEntry()
    {
    }

    public EventLogEntry(System.Diagnostics.EventLogEntry entry)
    {
        _strDescription = entry.Message;
        _lIdentifier = entry.InstanceId;
        _dtDate = entry.TimeGenerated;

        // Binary data becomes Base64 text; empty or missing data leaves Data null.
        if (entry.Data != null && entry.Data.Length > 0)
        {
            _strData = System.Convert.ToBase64String(entry.Data);
        }

        // The audit types fold into Information and Error; any other entry type leaves the default
        // severity.
        switch (entry.EntryType)
        {
            case EventLogEntryType.Information:
            case EventLogEntryType.SuccessAudit:
                _eSeverity = EventLogEntrySeverity.Information;
                break;
            case EventLogEntryType.Warning:
                _eSeverity = EventLogEntrySeverity.Warning;
                break;
            case EventLogEntryType.Error:
            case EventLogEntryType.FailureAudit:
                _eSeverity = EventLogEntrySeverity.Error;
                break;
        }
    }

    public string Description
    {
        get { return _strDescription; }
        set { _strDescription = value; }
    }

    public long Identifier
    {
        get { return _lIdentifier; }
        set { _lIdentifier = value; }
    }

    public EventLogEntrySeverity Severity
    {
        get { return _eSeverity; }
        set { _eSeverity = value; }
    }

    public DateTime Date
    {
        get { return _dtDate; }
        set { _dtDate = value; }
    }

    public string Data
    {
        get { return _strData; }
        set { _strData = value; }
    }
}
