/*
 * Tests SGRModel on a generated data file: LoadData builds the device tree, FillMSChart averages
 * hourly readings in batches of ten measures, and FillChart fills chart series and labels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SNMPGuard;
using Xunit;

namespace SNMPGuard.Tests
{
    public class SGRModelTests
    {
        static readonly DateTime start = new DateTime(2026, 1, 1, 0, 0, 0);
        static readonly DateTime end = new DateTime(2026, 1, 1, 2, 0, 0);
        /// <summary>
        /// Twelve measures make one full batch of ten and one batch of two.
        /// </summary>
        static readonly int[] measureIDs = Enumerable.Range(101, 12).ToArray();

        // SGRModel keeps one adapter for the process, so every test reads this one file.
        static SGRModelTests()
        {
            var lines = new List<string> { "# test data", "device;1;Сервер;3", "device;2;Коммутатор;7" };
            foreach (var id in measureIDs)
                lines.Add(string.Format("measure;{0};{1};Измерение {0};{2}", id, id < 107 ? 1 : 2, id - 80));
            // In hour one, measure 101 averages 1 and 3 to 2. In hour two, 110 has 7.5 and 112
            // averages 4 and 6 to 5. Other measures have no readings.
            lines.Add("value;101;2026-01-01 00:10:00;1");
            lines.Add("value;101;2026-01-01 00:50:00;3");
            lines.Add("value;110;2026-01-01 01:20:00;7.5");
            lines.Add("value;112;2026-01-01 01:30:00;4");
            lines.Add("value;112;2026-01-01 01:40:00;6");
            var path = Path.Combine(Path.GetTempPath(), "SGAdapter.tests." + Guid.NewGuid() + ".txt");
            File.WriteAllLines(path, lines);
            Environment.SetEnvironmentVariable("SGADAPTER_DATA", path);
        }

        [Fact]
        public void LoadDataBuildsTheDeviceTree()
        {
            // The test still expects two devices after a second load, so a reload must replace the
            // tree rather than append to it.
            SGRModel.Model.LoadData();
            SGRModel.Model.LoadData();

            var devices = SGRModel.Model.Devices;
            Assert.Equal(new[] { 1, 2 }, devices.Select(d => d.ID));
            Assert.Equal(new[] { "Сервер", "Коммутатор" }, devices.Select(d => d.Name));
            Assert.Equal(new[] { 3, 7 }, devices.Select(d => d.IconID));
            Assert.Equal(Enumerable.Range(101, 6), devices[0].Measures.Select(m => m.ID));
            Assert.Equal(Enumerable.Range(107, 6), devices[1].Measures.Select(m => m.ID));
            Assert.Equal("Измерение 112", devices[1].Measures[5].Name);
            Assert.Equal(32, devices[1].Measures[5].IconID);
        }

        [Fact]
        public void FillMSChartAveragesInBatchesOfTen()
        {
            var calls = new List<Tuple<int, int, DateTime, double[]>>();

            SGRModel.Model.FillMSChart(measureIDs, start, end, EWSASnmpTimePeriod.WSASnmpTimePeriod_hour, 1,
                (startNdx, count, x, y) => calls.Add(Tuple.Create(startNdx, count, x, y)));

            // There are four calls: both hours for measures 101 to 110, then both hours for 111
            // and 112, with startNdx as the batch offset.
            Assert.Equal(new[] { 0, 0, 10, 10 }, calls.Select(c => c.Item1));
            Assert.Equal(new[] { 10, 10, 2, 2 }, calls.Select(c => c.Item2));
            Assert.Equal(new[] { start, start.AddHours(1), start, start.AddHours(1) }, calls.Select(c => c.Item3));
            Assert.Equal(2, calls[0].Item4[0]);
            // An hour without readings comes back as double.MaxValue; index 9 of the first batch
            // is measure 110.
            Assert.Equal(double.MaxValue, calls[1].Item4[0]);
            Assert.Equal(7.5, calls[1].Item4[9]);
            Assert.Equal(double.MaxValue, calls[2].Item4[1]);
            Assert.Equal(5, calls[3].Item4[1]);
        }

        [Fact]
        public void FillChartLabelsRecordsAndZeroesMissingValues()
        {
            var collection = new LiveCharts.SeriesCollection();
            foreach (var id in measureIDs)
                collection.Add(new LiveCharts.Series { Values = new List<double> { -1 } });
            var labels = new List<string> { "old" };

            SGRModel.Model.FillChart(collection, labels, measureIDs, start, end, EWSASnmpTimePeriod.WSASnmpTimePeriod_hour);

            Assert.Equal(new[] { start, start.AddHours(1) }.Select(t => t.ToShortDateString() + " " + t.ToShortTimeString()), labels);
            // Here a missing hour becomes 0; collection[5] is measure 106, which has no readings.
            Assert.Equal(new double[] { 2, 0 }, collection[0].Values);
            Assert.Equal(new double[] { 0, 7.5 }, collection[9].Values);
            Assert.Equal(new double[] { 0, 5 }, collection[11].Values);
            Assert.Equal(new double[] { 0, 0 }, collection[5].Values);
        }
    }
}
