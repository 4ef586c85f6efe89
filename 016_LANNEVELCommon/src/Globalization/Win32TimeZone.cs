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
        [NonSerialized]
        private TimeZoneInfo _oZone;
        private string _strId;
        private int _iIndex;

        internal Win32TimeZone(TimeZoneInfo zone, int index)
        {
            _oZone = zone;
            _strId = zone.Id;
            _iIndex = index;
        }

        /// <summary>
        /// Mono does not read back a TimeZoneInfo with its rules in another application domain, so
        /// a copy finds its zone again by id.
        /// </summary>
        private TimeZoneInfo Zone
        {
            get
            {
                if (_oZone == null)
                    _oZone = TimeZoneInfo.FindSystemTimeZoneById(_strId);
                return _oZone;
            }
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
            get { return Zone.Id; }
        }

        public override string DaylightName
        {
            get { return Zone.DaylightName; }
        }

        /// <summary>
        /// The offset at a time given in this zone, or at a UTC time.
        /// </summary>
        public override TimeSpan GetUtcOffset(DateTime time)
        {
            return Zone.GetUtcOffset(time.Kind == DateTimeKind.Utc ? time : DateTime.SpecifyKind(time, DateTimeKind.Unspecified));
        }

        /// <summary>
        /// The time in this zone of a UTC time (or of a time in this machine's zone).
        /// </summary>
        public override DateTime ToLocalTime(DateTime time)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc), Zone);
        }

        /// <summary>
        /// The year's change to daylight time and back, found hour by hour.
        /// </summary>
        public override DaylightTime GetDaylightChanges(int year)
        {
            DateTime dtStart = DateTime.MinValue;
            DateTime dtEnd = DateTime.MinValue;
            TimeSpan tsDelta = TimeSpan.Zero;
            bool bPrevious = Zone.IsDaylightSavingTime(new DateTime(year, 1, 1));
            for (DateTime dt = new DateTime(year, 1, 1); dt.Year == year; dt = dt.AddHours(1))
            {
                bool bDaylight = Zone.IsDaylightSavingTime(dt);
                if (bDaylight && !bPrevious)
                {
                    dtStart = dt;
                    tsDelta = Zone.GetUtcOffset(dt) - Zone.BaseUtcOffset;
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
            TimeSpan ts = Zone.BaseUtcOffset;
            return String.Format(CultureInfo.InvariantCulture, "(UTC{0}{1:hh\\:mm}) {2}", ts < TimeSpan.Zero ? "-" : "+", ts, Zone.Id);
        }
    }
}
