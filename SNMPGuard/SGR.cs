/*
 * Loads devices with their measures, and reads measure time series into chart data, through one
 * static SGAdapter. Each public SGRModel method creates the adapter on first use, connects it at
 * the start and disconnects it at the end. SGRModel.LoadData passes the connected adapter to
 * SGDevice.LoadData, which passes it to SGMeasure.LoadData for each measure index. Both chart
 * methods request measure IDs ten at a time, then read the record count, timestamps and per-slot
 * values back before the next batch replaces them.
 */
using System;
using System.Collections.Generic;

namespace SNMPGuard
{
    public class SGRModel
    {
        public static SGRModel Model = new SGRModel();
        public List<SGDevice> Devices = new List<SGDevice>();
        private string username = "";
        private string domain = "";
        /// <summary>
        /// Static, so every SGRModel instance, including the shared Model, uses one adapter and one
        /// connection state.
        /// </summary>
        private static SGAdapter adapter = null;

        public SGRModel()
        {
        }

        public void LoadData()
        {
            // Clearing first makes each call a full reload rather than an append.
            Devices.Clear();
            if (adapter == null)
                adapter = new SGAdapter("");
            adapter.connect();
            int count = adapter.dllgetUserDeviceCount(domain, username);
            for (int i = 0; i < count; i++)
            {
                SGDevice device = new SGDevice();
                // Runs while the adapter is connected, because the device and its measures read
                // through it.
                device.LoadData(adapter, i, username, domain);
                Devices.Add(device);
            }
            adapter.disconect();
        }

        /// <summary>
        /// collection must hold at least measureIDs.Length series, in the same order as measureIDs.
        /// </summary>
        public void FillChart(LiveCharts.SeriesCollection collection, System.Collections.Generic.List<string> labels,
            int[] measureIDs, DateTime startDate, DateTime endDate, EWSASnmpTimePeriod period)
        {
            if (adapter == null)
                adapter = new SGAdapter("");
            adapter.connect();
            // With 23 IDs the loop runs at measureNdx 0, 10 and 20, and the last call passes IDs
            // 20 to 22 plus seven -1 slots.
            for (int measureNdx = 0; measureNdx < measureIDs.Length; measureNdx += 10)
            {
                // Unused slots are padded with -1, an eleventh -1 follows the ten IDs, and each
                // date is passed as separate year-to-second parts.
                adapter.dllloadData10(
                    measureIDs.Length > measureNdx ? measureIDs[measureNdx] : -1,
                    measureIDs.Length > measureNdx + 1 ? measureIDs[measureNdx + 1] : -1,
                    measureIDs.Length > measureNdx + 2 ? measureIDs[measureNdx + 2] : -1,
                    measureIDs.Length > measureNdx + 3 ? measureIDs[measureNdx + 3] : -1,
                    measureIDs.Length > measureNdx + 4 ? measureIDs[measureNdx + 4] : -1,
                    measureIDs.Length > measureNdx + 5 ? measureIDs[measureNdx + 5] : -1,
                    measureIDs.Length > measureNdx + 6 ? measureIDs[measureNdx + 6] : -1,
                    measureIDs.Length > measureNdx + 7 ? measureIDs[measureNdx + 7] : -1,
                    measureIDs.Length > measureNdx + 8 ? measureIDs[measureNdx + 8] : -1,
                    measureIDs.Length > measureNdx + 9 ? measureIDs[measureNdx + 9] : -1,
                    -1,
                    startDate.Year, startDate.Month, startDate.Day, startDate.Hour, startDate.Minute, startDate.Second,
                    endDate.Year, endDate.Month, endDate.Day, endDate.Hour, endDate.Minute, endDate.Second,
                    (int)period, 1);
                long recordCount = adapter.dllgetReaderRecordCount();
                // Labels are rebuilt from the first batch's timestamps only, and later batches
                // reuse them.
                if(measureNdx==0)
                {
                    labels.Clear();
                    for (int i = 0; i < recordCount; i++)
                    {
                        long time = adapter.dllgetReaderDateTime(i);
                        // Timestamps count seconds after 1970-01-01 00:00:00, so 86400 becomes
                        // 1970-01-02 midnight, shown as a short date plus a short time.
                        labels.Add(new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(time).ToShortDateString() + " " +
                            new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(time).ToShortTimeString());
                    }
                }
                // Only the series in this batch are cleared, so values from earlier batches stay.
                for (int b = 0; b < 10 && measureNdx + b < measureIDs.Length; b++)
                {
                    collection[measureNdx + b].Values.Clear();
                }
                for (int i = 0; i < recordCount; i++)
                {
                    for (int b = 0; b < 10 && measureNdx + b < measureIDs.Length; b++)
                    {
                        // Reader slot b holds the values for measureIDs[measureNdx + b].
                        double val = adapter.dllgetMeasureData(b, i);
                        // Values at or above 1e12 are stored as 0.
                        if (val < 1000000000000)
                            collection[measureNdx + b].Values.Add(val);
                        else collection[measureNdx + b].Values.Add((double)0);
                    }
                }
            }
            adapter.disconect();
        }

        /// <summary>
        /// startNdx is the measureIDs index of y[0], and count says how many of y's ten entries
        /// hold data.
        /// </summary>
        public delegate void AppendDataPoint(int startNdx, int count, DateTime x, double[] y);

        /// <summary>
        /// Uses the same batching as FillChart, but hands each record to appendData and passes
        /// interval where FillChart passes 1.
        /// </summary>
        public void FillMSChart(int[] measureIDs, DateTime startDate, DateTime endDate, EWSASnmpTimePeriod period, double interval,
            AppendDataPoint appendData)
        {
            if (adapter == null)
                adapter = new SGAdapter("");
            adapter.connect();
            for (int measureNdx = 0; measureNdx < measureIDs.Length; measureNdx += 10)
            {
                adapter.dllloadData10(
                    measureIDs.Length > measureNdx ? measureIDs[measureNdx] : -1,
                    measureIDs.Length > measureNdx + 1 ? measureIDs[measureNdx + 1] : -1,
                    measureIDs.Length > measureNdx + 2 ? measureIDs[measureNdx + 2] : -1,
                    measureIDs.Length > measureNdx + 3 ? measureIDs[measureNdx + 3] : -1,
                    measureIDs.Length > measureNdx + 4 ? measureIDs[measureNdx + 4] : -1,
                    measureIDs.Length > measureNdx + 5 ? measureIDs[measureNdx + 5] : -1,
                    measureIDs.Length > measureNdx + 6 ? measureIDs[measureNdx + 6] : -1,
                    measureIDs.Length > measureNdx + 7 ? measureIDs[measureNdx + 7] : -1,
                    measureIDs.Length > measureNdx + 8 ? measureIDs[measureNdx + 8] : -1,
                    measureIDs.Length > measureNdx + 9 ? measureIDs[measureNdx + 9] : -1,
                    -1,
                    startDate.Year, startDate.Month, startDate.Day, startDate.Hour, startDate.Minute, startDate.Second,
                    endDate.Year, endDate.Month, endDate.Day, endDate.Hour, endDate.Minute, endDate.Second,
                    (int)period, interval);
                long recordCount = adapter.dllgetReaderRecordCount();
                for (int i = 0; i < recordCount; i++)
                {
                    long time = adapter.dllgetReaderDateTime(i);
                    DateTime x = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(time);
                    // A new ten-slot array is made for each record, and slots past the batch's
                    // last ID stay 0.
                    var y = new double[10];
                    for (int b = 0; b < 10 && measureNdx + b < measureIDs.Length; b++)
                    {
                        // Values pass through without the 1e12 cap that FillChart applies.
                        y[b] = adapter.dllgetMeasureData(b, i);
                    }
                    // count is 10 for a full batch and the remainder otherwise, so 23 IDs give
                    // counts of 10, 10 and 3.
                    appendData(measureNdx, measureIDs.Length > measureNdx + 10 ? 10 : measureIDs.Length - measureNdx, x, y);
                }
            }
            adapter.disconect();
        }
    }

    public class NamedObject {
        public int ID;
        public string Name;
        public int IconID;

        public NamedObject()
        {
        }
    }

    public class SGDevice : NamedObject
    {
        public List<SGMeasure> Measures = new List<SGMeasure>();

        public SGDevice()
        {
        }

        /// <summary>
        /// Expects an adapter that is already connected, and clears and refills Measures on each
        /// call.
        /// </summary>
        public void LoadData(SGAdapter adapter, int ndx, string username, string domain)
        {
            Measures.Clear();
            // ndx is a list position, and the ID it resolves to keys the name, icon and measure
            // lookups that follow.
            ID = adapter.dllgetUserDeviceID(username, domain, ndx);
            Name = SGAdapter.PtrToString(adapter.dllgetDeviceName(ID));
            IconID = adapter.dllgetObjectIconID(ID);
            int count = adapter.dllgetUserMeasureCount(username, domain, ID);
            for (int i=0;i<count;i++)
            {
                SGMeasure measure = new SGMeasure();
                measure.LoadData(adapter, ID, i, username, domain);
                Measures.Add(measure);
            }
        }
    }

    public class SGMeasure : NamedObject
    {
        public SGMeasure()
        {
        }

        /// <summary>
        /// Resolves the measure at position ndx under deviceID, then looks up its name and icon by
        /// that ID, and expects a connected adapter.
        /// </summary>
        public void LoadData(SGAdapter adapter, int deviceID, int ndx, string username, string domain)
        {
            ID = adapter.dllgetUserMeasureID(username, domain, deviceID, ndx);
            Name = SGAdapter.PtrToString(adapter.dllgetMeasureName(ID));
            IconID = adapter.dllgetObjectIconID(ID);
        }
    }

}
