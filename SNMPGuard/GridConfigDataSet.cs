/*
 * Pairs a label with a list of objectForGrid entries and has no logic.
 */
using System.Collections.Generic;
using System.Web;

namespace SNMPGuard
{
    public class GridConfigDataSet
    {
        public string label { get; set; }
        public List<objectForGrid> data { get; set; }
    }
}
