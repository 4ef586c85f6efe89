using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace LANNEVEL.Common.Net
{
    /// <summary>
    /// A date and time together with the offset of its time zone from UTC, read from and written
    /// as an RFC 822/1036 date ("Sun, 13 Dec 2026 10:20:05 +0100"). Serializable, since an article
    /// made in a web site's domain hands its date to the core's.
    /// </summary>
    [Serializable]
    public class DateTimeTZ
    {
        private static readonly string[] Months = { "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };
        private static readonly string[] Days = { "MON", "TUE", "WED", "THU", "FRI", "SAT", "SUN" };
        private static readonly Dictionary<string, int> Zones = new Dictionary<string, int>
        {
            { "UT", 0 }, { "UTC", 0 }, { "GMT", 0 }, { "Z", 0 },
            { "EST", -300 }, { "EDT", -240 }, { "CST", -360 }, { "CDT", -300 },
            { "MST", -420 }, { "MDT", -360 }, { "PST", -480 }, { "PDT", -420 }
        };

        private DateTime _dtDateTime;
        private int _iBias;

        /// <summary>
        /// Reads an RFC 822/1036 date: an optional day name, then "13 Dec 2026", "13-Dec-26" or
        /// the asctime order "Dec 13 10:20:05 2026", the time with or without seconds and a zone
        /// as "+hhmm" or a name. Comments in parentheses are skipped; a missing or unknown zone
        /// counts as UTC. Throws FormatException when the text is no such date.
        /// </summary>
        public DateTimeTZ(string date)
        {
            if (date == null)
            {
                throw new FormatException("No date given");
            }
            try
            {
                List<string> oTokens = Tokenize(date);
                if (oTokens.Count > 0 && IndexOf(Days, oTokens[0]) >= 0)
                {
                    oTokens.RemoveAt(0);
                }
                if (oTokens.Count > 0 && oTokens[0].IndexOf('-') > 0)
                {
                    string[] strParts = oTokens[0].Split('-');
                    oTokens.RemoveAt(0);
                    oTokens.InsertRange(0, strParts);
                }

                string strDay, strMonth, strYear, strTime;
                if (Char.IsDigit(oTokens[0][0]))
                {
                    strDay = oTokens[0];
                    strMonth = oTokens[1];
                    strYear = oTokens[2];
                    strTime = oTokens[3];
                }
                else
                {
                    strMonth = oTokens[0];
                    strDay = oTokens[1];
                    strTime = oTokens[2];
                    strYear = oTokens[3];
                }

                int iMonth = IndexOf(Months, strMonth) + 1;
                if (iMonth == 0)
                {
                    throw new FormatException("Unknown month " + strMonth);
                }
                int iYear = Int32.Parse(strYear, CultureInfo.InvariantCulture);
                if (strYear.Length == 2)
                {
                    iYear += iYear < 50 ? 2000 : 1900;
                }
                else if (strYear.Length == 3)
                {
                    iYear += 1900;
                }
                string[] strTimeParts = strTime.Split(':');
                _dtDateTime = new DateTime(iYear, iMonth, Int32.Parse(strDay, CultureInfo.InvariantCulture),
                    Int32.Parse(strTimeParts[0], CultureInfo.InvariantCulture),
                    Int32.Parse(strTimeParts[1], CultureInfo.InvariantCulture),
                    strTimeParts.Length > 2 ? Int32.Parse(strTimeParts[2], CultureInfo.InvariantCulture) : 0);
                _iBias = oTokens.Count > 4 ? ParseZone(oTokens[4]) : 0;
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new FormatException("Invalid date " + date);
            }
            catch (OverflowException)
            {
                throw new FormatException("Invalid date " + date);
            }
            catch (IndexOutOfRangeException)
            {
                throw new FormatException("Invalid date " + date);
            }
        }

        /// <summary>
        /// A date and time in the zone that is <paramref name="bias"/> minutes ahead of UTC.
        /// </summary>
        public DateTimeTZ(DateTime dateTime, int bias)
        {
            _dtDateTime = dateTime;
            _iBias = bias;
        }

        public DateTimeTZ(DateTime dateTime, DateTimeTZSpecification specification)
        {
            _dtDateTime = dateTime.Kind == DateTimeKind.Utc ? dateTime.ToLocalTime() : dateTime;
            _iBias = (int)Math.Round(TimeZone.CurrentTimeZone.GetUtcOffset(_dtDateTime).TotalMinutes);
        }

        /// <summary>
        /// The current time in this machine's time zone.
        /// </summary>
        public static DateTimeTZ Now
        {
            get { return GetCurrentTime(TimeZone.CurrentTimeZone); }
        }

        /// <summary>
        /// The current time in the given time zone.
        /// </summary>
        public static DateTimeTZ GetCurrentTime(TimeZone timeZone)
        {
            DateTime dtUtc = DateTime.UtcNow;
            DateTime dtLocal = timeZone.ToLocalTime(dtUtc);
            return new DateTimeTZ(DateTime.SpecifyKind(dtLocal, DateTimeKind.Unspecified), (int)Math.Round((dtLocal - dtUtc).TotalMinutes));
        }

        /// <summary>
        /// The date and time as written, in its own time zone.
        /// </summary>
        public DateTime DateTime
        {
            get { return _dtDateTime; }
        }

        public DateTime UtcDateTime
        {
            get { return DateTime.SpecifyKind(_dtDateTime.AddMinutes(-_iBias), DateTimeKind.Utc); }
        }

        /// <summary>
        /// Minutes the time zone is ahead of UTC.
        /// </summary>
        public int TimeZoneBias
        {
            get { return _iBias; }
        }

        public override string ToString()
        {
            int iBias = Math.Abs(_iBias);
            return _dtDateTime.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture)
                + (_iBias < 0 ? "-" : "+") + (iBias / 60).ToString("00") + (iBias % 60).ToString("00");
        }

        private static List<string> Tokenize(string date)
        {
            StringBuilder oText = new StringBuilder();
            int iComment = 0;
            foreach (char c in date)
            {
                if (c == '(')
                {
                    iComment++;
                }
                else if (c == ')' && iComment > 0)
                {
                    iComment--;
                }
                else if (iComment == 0)
                {
                    oText.Append(c == ',' ? ' ' : c);
                }
            }
            return new List<string>(oText.ToString().Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private static int IndexOf(string[] names, string token)
        {
            return token.Length < 3 ? -1 : Array.IndexOf(names, token.Substring(0, 3).ToUpperInvariant());
        }

        private static int ParseZone(string zone)
        {
            if (zone[0] == '+' || zone[0] == '-')
            {
                string strDigits = zone.Substring(1).Replace(":", "");
                int iValue = Int32.Parse(strDigits, NumberStyles.None, CultureInfo.InvariantCulture);
                int iMinutes = strDigits.Length <= 2 ? iValue * 60 : (iValue / 100) * 60 + iValue % 100;
                return zone[0] == '-' ? -iMinutes : iMinutes;
            }
            int iBias;
            return Zones.TryGetValue(zone.ToUpperInvariant(), out iBias) ? iBias : 0;
        }
    }
}
