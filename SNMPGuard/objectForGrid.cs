/*
 * One chart point whose x and y accept any object value.
 */
using System.Web;

namespace SNMPGuard
{
    public class objectForGrid
    {
        public object x { get; set; }
        public object y { get; set; }
    }
}
