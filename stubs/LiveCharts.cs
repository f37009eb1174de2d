// Stand-in for LiveCharts 0.9, which is not served here: only what SGRModel.FillChart calls,
// a collection of series indexed by position, each with values that can be cleared and added to.
using System.Collections.Generic;

namespace LiveCharts
{
    public class SeriesCollection : List<Series>
    {
    }

    public class Series
    {
        public List<double> Values { get; set; } = new List<double>();
    }
}
