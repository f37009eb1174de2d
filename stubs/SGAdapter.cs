// Stand-in for the monitoring server's data adapter (a native library over the server's
// database), which can't be had here. It reads devices, measures and readings from a plain text
// file, one record a line, ';'-separated, invariant culture, '#' lines ignored:
//   device;ID;Name;IconID
//   measure;ID;DeviceID;Name;IconID
//   value;MeasureID;yyyy-MM-dd HH:mm:ss;Value
// It keeps no users: every user sees all devices.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SNMPGuard
{
    /// <summary>
    /// Loads the whole text file into memory on connect, which first calls disconect so a repeated
    /// connect starts from empty lists, and answers the device, measure and name queries from those
    /// lists. Each name call allocates a new unmanaged string that stays valid only until the next
    /// disconect or connect frees it. dllloadData10 must run before the reader getters. It cuts
    /// start to end into buckets whose width comes from IntervalInSeconds, rounding the count up,
    /// then averages each of the eleven slots' readings per bucket and puts double.MaxValue where
    /// none fell. For example, 10:00 to 10:12 with a 300-second width gives (720 + 299) / 300 = 3
    /// buckets at 10:00, 10:05 and 10:10, and a reading at 10:11 lands in bucket 2. A slot whose
    /// measure ID is -1 gets no readings.
    /// </summary>
    public class SGAdapter
    {
        public static List<CEWSASnmpTimePeriod> WSASnmpTimePeriod = new List<CEWSASnmpTimePeriod>
        {
            new CEWSASnmpTimePeriod { Name = "1 минута", eWSASnmpTimePeriod = EWSASnmpTimePeriod.WSASnmpTimePeriod_minute, Interval = 1 },
            new CEWSASnmpTimePeriod { Name = "5 минут", eWSASnmpTimePeriod = EWSASnmpTimePeriod.WSASnmpTimePeriod_minute, Interval = 5 },
            new CEWSASnmpTimePeriod { Name = "10 минут", eWSASnmpTimePeriod = EWSASnmpTimePeriod.WSASnmpTimePeriod_minute, Interval = 10 },
            new CEWSASnmpTimePeriod { Name = "15 минут", eWSASnmpTimePeriod = EWSASnmpTimePeriod.WSASnmpTimePeriod_minute, Interval = 15 },
            new CEWSASnmpTimePeriod { Name = "30 минут", eWSASnmpTimePeriod = EWSASnmpTimePeriod.WSASnmpTimePeriod_minute, Interval = 30 },
            new CEWSASnmpTimePeriod { Name = "1 час", eWSASnmpTimePeriod = EWSASnmpTimePeriod.WSASnmpTimePeriod_hour, Interval = 1 },
            new CEWSASnmpTimePeriod { Name = "2 часа", eWSASnmpTimePeriod = EWSASnmpTimePeriod.WSASnmpTimePeriod_hour, Interval = 2 },
            new CEWSASnmpTimePeriod { Name = "6 часов", eWSASnmpTimePeriod = EWSASnmpTimePeriod.WSASnmpTimePeriod_hour, Interval = 6 },
            new CEWSASnmpTimePeriod { Name = "12 часов", eWSASnmpTimePeriod = EWSASnmpTimePeriod.WSASnmpTimePeriod_hour, Interval = 12 },
            new CEWSASnmpTimePeriod { Name = "1 день", eWSASnmpTimePeriod = EWSASnmpTimePeriod.WSASnmpTimePeriod_day, Interval = 1 },
            new CEWSASnmpTimePeriod { Name = "1 неделя", eWSASnmpTimePeriod = EWSASnmpTimePeriod.WSASnmpTimePeriod_week, Interval = 1 },
            new CEWSASnmpTimePeriod { Name = "1 месяц", eWSASnmpTimePeriod = EWSASnmpTimePeriod.WSASnmpTimePeriod_month, Interval = 1 }
        };

        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);

        private class Reading
        {
            public int MeasureID;
            public DateTime Time;
            public double Value;
        }

        private readonly string path;
        private List<NamedObject> devices = new List<NamedObject>();
        private List<KeyValuePair<int, NamedObject>> measures = new List<KeyValuePair<int, NamedObject>>();
        private List<Reading> readings = new List<Reading>();
        private List<IntPtr> names = new List<IntPtr>();
        private long[] recordTimes = new long[0];
        private double[,] recordData = new double[11, 0];

        public SGAdapter(string path)
        {
            if (String.IsNullOrEmpty(path))
                path = Environment.GetEnvironmentVariable("SGADAPTER_DATA");
            if (String.IsNullOrEmpty(path))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SGAdapter.txt");
            this.path = path;
        }

        public void connect()
        {
            disconect();
            foreach (var line in File.ReadAllLines(path))
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                    continue;
                var f = line.Split(';');
                switch (f[0].Trim())
                {
                    case "device":
                        devices.Add(new NamedObject { ID = ParseInt(f[1]), Name = f[2], IconID = ParseInt(f[3]) });
                        break;
                    case "measure":
                        measures.Add(new KeyValuePair<int, NamedObject>(ParseInt(f[2]),
                            new NamedObject { ID = ParseInt(f[1]), Name = f[3], IconID = ParseInt(f[4]) }));
                        break;
                    case "value":
                        readings.Add(new Reading
                        {
                            MeasureID = ParseInt(f[1]),
                            Time = DateTime.ParseExact(f[2].Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                            Value = double.Parse(f[3], CultureInfo.InvariantCulture)
                        });
                        break;
                }
            }
        }

        public void disconect()
        {
            foreach (var ptr in names)
                Marshal.FreeHGlobal(ptr);
            names.Clear();
            devices.Clear();
            measures.Clear();
            readings.Clear();
        }

        private static int ParseInt(string text)
        {
            return int.Parse(text, CultureInfo.InvariantCulture);
        }

        private IntPtr NamePtr(NamedObject obj)
        {
            if (obj == null)
                return IntPtr.Zero;
            var ptr = Marshal.StringToHGlobalUni(obj.Name);
            names.Add(ptr);
            return ptr;
        }

        private List<NamedObject> DeviceMeasures(int deviceID)
        {
            return measures.Where(v => v.Key == deviceID).Select(v => v.Value).ToList();
        }

        public static string PtrToString(IntPtr ptr)
        {
            return Marshal.PtrToStringUni(ptr);
        }

        public static long ConvertToUnixTimestamp(DateTime date)
        {
            return (long)(date - epoch).TotalSeconds;
        }

        public int dllgetUserDeviceCount(string domain, string username)
        {
            return devices.Count;
        }

        public int dllgetUserDeviceID(string username, string domain, int ndx)
        {
            return devices[ndx].ID;
        }

        public int dllgetUserMeasureCount(string username, string domain, int deviceID)
        {
            return DeviceMeasures(deviceID).Count;
        }

        public int dllgetUserMeasureID(string username, string domain, int deviceID, int ndx)
        {
            return DeviceMeasures(deviceID)[ndx].ID;
        }

        public IntPtr dllgetDeviceName(int id)
        {
            return NamePtr(devices.FirstOrDefault(v => v.ID == id));
        }

        public IntPtr dllgetMeasureName(int id)
        {
            return NamePtr(measures.Select(v => v.Value).FirstOrDefault(v => v.ID == id));
        }

        public int dllgetObjectIconID(int id)
        {
            var obj = devices.FirstOrDefault(v => v.ID == id) ?? measures.Select(v => v.Value).FirstOrDefault(v => v.ID == id);
            return obj == null ? 0 : obj.IconID;
        }

        public void dllloadData10(int m0, int m1, int m2, int m3, int m4, int m5, int m6, int m7, int m8, int m9, int m10,
            int startYear, int startMonth, int startDay, int startHour, int startMinute, int startSecond,
            int endYear, int endMonth, int endDay, int endHour, int endMinute, int endSecond,
            int period, double interval)
        {
            int[] measureIDs = { m0, m1, m2, m3, m4, m5, m6, m7, m8, m9, m10 };
            long start = ConvertToUnixTimestamp(new DateTime(startYear, startMonth, startDay, startHour, startMinute, startSecond));
            long end = ConvertToUnixTimestamp(new DateTime(endYear, endMonth, endDay, endHour, endMinute, endSecond));
            long width = new CEWSASnmpTimePeriod { eWSASnmpTimePeriod = (EWSASnmpTimePeriod)period, Interval = interval }.IntervalInSeconds();
            long count = (width > 0 && end > start) ? (end - start + width - 1) / width : 0;

            recordTimes = new long[count];
            recordData = new double[measureIDs.Length, count];
            var sums = new double[measureIDs.Length, count];
            var counts = new int[measureIDs.Length, count];
            for (long i = 0; i < count; i++)
                recordTimes[i] = start + i * width;
            for (int b = 0; b < measureIDs.Length; b++)
            {
                foreach (var reading in readings.Where(v => v.MeasureID == measureIDs[b] && measureIDs[b] != -1))
                {
                    long time = ConvertToUnixTimestamp(reading.Time);
                    if (time < start || time >= end)
                        continue;
                    long i = (time - start) / width;
                    sums[b, i] += reading.Value;
                    counts[b, i]++;
                }
                for (long i = 0; i < count; i++)
                    recordData[b, i] = counts[b, i] > 0 ? sums[b, i] / counts[b, i] : double.MaxValue;
            }
        }

        public long dllgetReaderRecordCount()
        {
            return recordTimes.Length;
        }

        public long dllgetReaderDateTime(int i)
        {
            return recordTimes[i];
        }

        public double dllgetMeasureData(int b, int i)
        {
            return recordData[b, i];
        }
    }
}
