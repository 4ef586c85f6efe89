/*
 * Formats a time-zone-aware date as a UTC string, naming today or yesterday instead of the date.
 * It also reports whether the date is on or after the end of the last session.
 */
using System;
using LANNEVEL.Common.Net;

namespace LANNEVEL.BrariZo.Web.UI
{
  public static class DateHelper
  {
    public static string FormatDate(DateTimeTZ date)
    {
      bool recent;

      return FormatDate(date, out recent);
    }

    public static string FormatDate(DateTimeTZ date, out bool recent)
    {
      DateTime now = DateTime.UtcNow;
      DateTime utc = date.UtcDateTime;

      // Recent means at or after BrariZoSession.LastSessionEnd, whatever the calendar day.
      recent = (utc >= BrariZoSession.LastSessionEnd);

      string d;
      if (utc.Date == now.Date)
      {
        d = "Today";
      }
      else if (utc.Date == now.Date - TimeSpan.FromDays(1))
      {
        d = "Yesterday";
      }
      else
      {
        d = utc.Date.ToShortDateString();
      }

      return d + " " + utc.ToShortTimeString() + " UTC";
    }
  }
}
