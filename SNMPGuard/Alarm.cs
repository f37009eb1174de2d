/*
 * Repeats ActiveAlarm's leading fields in the same order and adds release time, value, comparer
 * and name. Both structs therefore share one unmanaged layout up to the comparer field.
 */
using System.Runtime.InteropServices;

namespace SNMPGuard
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Alarm
    {
        public long recordTime;
        public int deviceID;
        public int measureID;
        public double value;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string deviceCaption;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string measureCaption;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string alarmName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string comparer;

        /// <summary>
        /// The release fields come after the four fixed 256-element buffers, so their offsets
        /// depend on those buffer sizes.
        /// </summary>
        public long releaseTime;

        public double relaseValue;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string releaseComparer;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string releaseAlarmName;
    }
}
