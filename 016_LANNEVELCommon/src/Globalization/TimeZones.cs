using System;

namespace LANNEVEL.Common.Globalization
{
    public static class TimeZones
    {
        /// <summary>
        /// Every time zone the system knows, numbered in the order the system lists them.
        /// </summary>
        public static Win32TimeZone[] GetTimeZones()
        {
            System.Collections.ObjectModel.ReadOnlyCollection<TimeZoneInfo> oZones = TimeZoneInfo.GetSystemTimeZones();
            Win32TimeZone[] oResult = new Win32TimeZone[oZones.Count];
            for (int i = 0; i < oZones.Count; i++)
            {
                oResult[i] = new Win32TimeZone(oZones[i], i);
            }
            return oResult;
        }
    }
}
