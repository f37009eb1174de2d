/*
 * Describes a named time span, with Interval counted in the unit that eWSASnmpTimePeriod selects.
 * The span can be turned into a fixed number of seconds, or subtracted from a date using calendar
 * arithmetic. ID is the second count, so two periods of equal length in seconds share an ID, while
 * ToString shows Name.
 */
using System;
using System.Web;

namespace SNMPGuard
{
    public class CEWSASnmpTimePeriod
    {
        public string Name { get; set; }
        public EWSASnmpTimePeriod eWSASnmpTimePeriod { get; set; }
        public double Interval { get; set; }
        public override string ToString()
        {
            return Name;
        }
        /// <summary>
        /// Uses fixed unit lengths: a month is 30 days, the quard member is three such months (90
        /// days), and a year is 366 days. The cast truncates fractions, so Interval 1.5 in hours
        /// gives 5400. An enum value not listed here yields 0.
        /// </summary>
        public long IntervalInSeconds()
        {
            switch (eWSASnmpTimePeriod)
            {
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_second:
                    return (long)this.Interval;
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_minute:
                    return (long)(this.Interval * 60);
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_hour:
                    return (long)(this.Interval * 60 * 60);
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_day:
                    return (long)(this.Interval * 60 * 60 * 24);
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_week:
                    return (long)(this.Interval * 60 * 60 * 24 * 7);
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_month:
                    return (long)(this.Interval * 60 * 60 * 24 * 30);
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_quard:
                    return (long)(this.Interval * 60 * 60 * 24 * 30 * 3);
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_year:
                    return (long)(this.Interval * 60 * 60 * 24 * 366);
                default:
                    return 0;
            }
        }
        /// <summary>
        /// Unlike IntervalInSeconds, this follows real month and year lengths. For month, quard and
        /// year, the negated Interval is truncated toward zero before use: 2.7 months subtracts 2
        /// months, and 1.5 in quard subtracts 3 months. Unlisted values return dt unchanged.
        /// </summary>
        public DateTime SubtractFrom(DateTime dt)
        {
            switch (eWSASnmpTimePeriod)
            {
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_second:
                    return dt.AddSeconds(-this.Interval);
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_minute:
                    return dt.AddMinutes(-this.Interval);
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_hour:
                    return dt.AddHours(-this.Interval);
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_day:
                    return dt.AddDays(-this.Interval);
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_week:
                    return dt.AddDays(-this.Interval * 7);
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_month:
                    return dt.AddMonths((int)-this.Interval);
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_quard:
                    return dt.AddMonths((int)-this.Interval * 3);
                case EWSASnmpTimePeriod.WSASnmpTimePeriod_year:
                    return dt.AddYears((int)-this.Interval);
                default:
                    return dt;
            }
        }
        /// <summary>
        /// Computed on every read from IntervalInSeconds rather than stored.
        /// </summary>
        public long ID
        {
            get
            {
                return IntervalInSeconds();
            }
        }
    }
}
