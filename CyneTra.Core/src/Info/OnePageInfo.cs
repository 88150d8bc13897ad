/*
 * Holds the text for a one-page report header, such as serial number, location, disclaimer,
 * contact details and sign-off names, plus flags for auto zoom and hydrant curve inclusion.
 */
using CyneTra.Core.Utl;
using CyneTra.Core.Water;

namespace CyneTra.Core.Info
{
    public class OnePageInfo
    {
        //Table info. Serial No, Location etc

        public string SerialNo { get; set; }
        public string Location { get; set; }
        public string Disclaimer { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string Web { get; set; }
        public string CompletedBy { get; set; }
        public string ReviewedBy { get; set; }

        public bool AutoZoom { get; set; } = false;

        public bool IncludeHydrantCurve { get; set; } = false;

    }

}
