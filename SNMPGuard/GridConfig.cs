/*
 * Chart configuration pairing a chart type, default "line", with its data.
 */
using System.Web;

namespace SNMPGuard
{
    public class GridConfig
    {
        public string type { get; set; } = "line";
        public GridConfigData data { get; set; }
    }
}
