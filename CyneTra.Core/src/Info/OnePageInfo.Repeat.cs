/*
 * Holds a serial number, location and contact text, plus an AutoZoom flag that starts off false.
 */
namespace CyneTra.Core.Info
{
    public class OnePageInfo
    {
        public string SerialNo { get; set; }
        public string Location { get; set; }

        public string Address { get; set; }
        public string Phone { get; set; }
        public string Web { get; set; }

        public bool AutoZoom { get; set; } = false;

    }
}
