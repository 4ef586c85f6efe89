using System;
using System.Globalization;

namespace LANNEVEL.Common.Globalization
{
    /// <summary>
    /// One of the system's time zones. Its StandardName is the zone's id, which names one zone
    /// only (the zone abbreviations that Linux gives are shared by several zones).
    /// </summary>
    [Serializable]
    public class Win32TimeZone : TimeZone
    {
        private TimeZoneInfo _oZone;
        private int _iIndex;

        internal Win32TimeZone(TimeZoneInfo zone, int index)
        {
            _oZone = zone;
            _iIndex = index;
        }

        /// <summary>
        /// The zone's place in the system's list.
        /// </summary>
        public int Index
        {
            get { return _iIndex; }
        }

        public override string StandardName
        {
            get { return _oZone.Id; }
        }

        public override string DaylightName
        {
            get { return _oZone.DaylightName; }
        }

        /// <summary>
        /// The offset at a time given in this zone, or at a UTC time.
        /// </summary>
        public override TimeSpan GetUtcOffset(DateTime time)
        {
            return _oZone.GetUtcOffset(time.Kind == DateTimeKind.Utc ? time : DateTime.SpecifyKind(time, DateTimeKind.Unspecified));
        }

        /// <summary>
        /// The time in this zone of a UTC time (or of a time in this machine's zone).
        /// </summary>
        public override DateTime ToLocalTime(DateTime time)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc), _oZone);
        }

        /// <summary>
        /// The year's change to daylight time and back, found hour by hour.
        /// </summary>
        public override DaylightTime GetDaylightChanges(int year)
        {
            DateTime dtStart = DateTime.MinValue;
            DateTime dtEnd = DateTime.MinValue;
            TimeSpan tsDelta = TimeSpan.Zero;
            bool bPrevious = _oZone.IsDaylightSavingTime(new DateTime(year, 1, 1));
            for (DateTime dt = new DateTime(year, 1, 1); dt.Year == year; dt = dt.AddHours(1))
            {
                bool bDaylight = _oZone.IsDaylightSavingTime(dt);
                if (bDaylight && !bPrevious)
                {
                    dtStart = dt;
                    tsDelta = _oZone.GetUtcOffset(dt) - _oZone.BaseUtcOffset;
                }
                else if (!bDaylight && bPrevious)
                {
                    dtEnd = dt;
                }
                bPrevious = bDaylight;
            }
            return new DaylightTime(dtStart, dtEnd, tsDelta);
        }

        public override string ToString()
        {
            TimeSpan ts = _oZone.BaseUtcOffset;
            return String.Format(CultureInfo.InvariantCulture, "(UTC{0}{1:hh\\:mm}) {2}", ts < TimeSpan.Zero ? "-" : "+", ts, _oZone.Id);
        }
    }
}
