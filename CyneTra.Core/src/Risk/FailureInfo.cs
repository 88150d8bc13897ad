/*
 * Records one failure of an asset: the asset's ID, the year and the reason.
 */
using System.Text.Json.Serialization;

namespace CyneTra.Core.Risk
{
    public class FailureInfo
    {
        public string AssetID { get; set; }
        public int FailureYear { get; set; }
        public string FailureReason { get; set; }
    }
}
