/*
 * Chart data made of long-valued labels plus a list of datasets.
 */
using System.Collections.Generic;
using System.Web;

namespace SNMPGuard
{
    public class GridConfigData
    {
        public List<long> labels { get; set; }
        public List<GridConfigDataSet> datasets { get; set; }
    }
}
