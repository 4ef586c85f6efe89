/*
 * A TimeZone fixed at UTC: the offset is zero at every time, and the standard and daylight names
 * are both UTC.
 */
using System;
using System.Globalization;

namespace LANNEVEL.Common.Globalization
{
    /// <summary>
    /// Coordinated Universal Time: no offset and no daylight time.
    /// </summary>
    [Serializable]
    public class UtcTimeZone : TimeZone
    {
        public override string StandardName
        {
            get { return "UTC"; }
        }

        public override string DaylightName
        {
            get { return "UTC"; }
        }

        public override TimeSpan GetUtcOffset(DateTime time)
        {
            return TimeSpan.Zero;
        }

        public override DaylightTime GetDaylightChanges(int year)
        {
            // A start and end of DateTime.MinValue with a zero delta mean there is no daylight
            // period in any year.
            return new DaylightTime(DateTime.MinValue, DateTime.MinValue, TimeSpan.Zero);
        }

        public override string ToString()
        {
            return "(UTC) UTC";
        }
    }
}
