using System;
using System.Globalization;
using System.Linq;
using SNMPGuard;

namespace SGReport
{
    /// <summary>
    /// Prints the device tree and the averaged readings of all its measures.
    /// Usage: SGReport "yyyy-MM-dd HH:mm" "yyyy-MM-dd HH:mm" period interval,
    /// where period is second, minute, hour, day, week, month, quard or year.
    /// The data file is the one SGAdapter finds (SGADAPTER_DATA, else SGAdapter.txt beside it).
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var start = DateTime.Parse(args[0], CultureInfo.InvariantCulture);
            var end = DateTime.Parse(args[1], CultureInfo.InvariantCulture);
            var period = (EWSASnmpTimePeriod)Enum.Parse(typeof(EWSASnmpTimePeriod), "WSASnmpTimePeriod_" + args[2]);
            var interval = double.Parse(args[3], CultureInfo.InvariantCulture);

            SGRModel.Model.LoadData();
            foreach (var device in SGRModel.Model.Devices)
            {
                Console.WriteLine("{0} {1}", device.ID, device.Name);
                foreach (var measure in device.Measures)
                    Console.WriteLine("    {0} {1}", measure.ID, measure.Name);
            }

            var measureIDs = SGRModel.Model.Devices.SelectMany(d => d.Measures).Select(m => m.ID).ToArray();
            SGRModel.Model.FillMSChart(measureIDs, start, end, period, interval, (startNdx, count, x, y) =>
                Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}", x, string.Join(" ",
                    y.Take(count).Select(v => v < 1.7e+307 ? v.ToString("F2", CultureInfo.InvariantCulture) : "-"))));
        }
    }
}
