/*
 * Both enumerations take default values counting up from zero in declaration order, so each
 * member's number depends on where it sits.
 */
namespace SNMPGuard
{
    public enum EWSASnmpTimePeriod
    {
            WSASnmpTimePeriod_second,
            WSASnmpTimePeriod_minute,
            WSASnmpTimePeriod_hour,
            WSASnmpTimePeriod_day,
            WSASnmpTimePeriod_week,
            WSASnmpTimePeriod_month,
            WSASnmpTimePeriod_quard,
            WSASnmpTimePeriod_year
    }

    public enum SNMPGuardComparerEnum
    {
        /// <summary>
        /// These run from 0 to 5, so inserting or reordering members shifts the number of every
        /// member after that point.
        /// </summary>
        _comparer_eq,
        _comparer_ne,
        _comparer_gr,
        _comparer_lo,
        _comparer_ge,
        _comparer_le
    }
}
