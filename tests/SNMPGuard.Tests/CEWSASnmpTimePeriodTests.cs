/*
 * Checks, for each period kind, that CEWSASnmpTimePeriod converts an interval to seconds and steps
 * a date back by one interval.
 */
using System;
using SNMPGuard;
using Xunit;

namespace SNMPGuard.Tests
{
    public class CEWSASnmpTimePeriodTests
    {
        /// <summary>
        /// The seconds use fixed lengths: a month is 30 days, a quard 90 and a year 366. The
        /// expected dates instead step back by calendar units, so one month back from the first of
        /// a month lands on the first of the previous month.
        /// </summary>
        [Theory]
        [InlineData(EWSASnmpTimePeriod.WSASnmpTimePeriod_second, 30, 30L, "2026-05-31 23:59:30")]
        [InlineData(EWSASnmpTimePeriod.WSASnmpTimePeriod_minute, 5, 300L, "2026-05-31 23:55:00")]
        [InlineData(EWSASnmpTimePeriod.WSASnmpTimePeriod_hour, 2, 7200L, "2026-05-31 22:00:00")]
        [InlineData(EWSASnmpTimePeriod.WSASnmpTimePeriod_day, 1, 86400L, "2026-05-31 00:00:00")]
        [InlineData(EWSASnmpTimePeriod.WSASnmpTimePeriod_week, 1, 604800L, "2026-05-25 00:00:00")]
        [InlineData(EWSASnmpTimePeriod.WSASnmpTimePeriod_month, 1, 2592000L, "2026-05-01 00:00:00")]
        [InlineData(EWSASnmpTimePeriod.WSASnmpTimePeriod_quard, 1, 7776000L, "2026-03-01 00:00:00")]
        [InlineData(EWSASnmpTimePeriod.WSASnmpTimePeriod_year, 1, 31622400L, "2025-06-01 00:00:00")]
        public void IntervalAndSubtractFollowThePeriod(EWSASnmpTimePeriod period, double interval, long seconds, string subtracted)
        {
            var timePeriod = new CEWSASnmpTimePeriod { eWSASnmpTimePeriod = period, Interval = interval };

            Assert.Equal(seconds, timePeriod.IntervalInSeconds());
            Assert.Equal(DateTime.Parse(subtracted), timePeriod.SubtractFrom(new DateTime(2026, 6, 1)));
        }
    }
}
