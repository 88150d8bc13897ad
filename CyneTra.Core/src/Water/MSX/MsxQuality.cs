/*
 * Holds one quality entry, a species concentration. Global entries leave AssetId unset.
 */
using System;
using System.ComponentModel;

namespace CyneTra.Core.Water.MSX
{
    public class MsxQuality
    {
        public MsxQualityType Type { get; set; }
        public string AssetId { get; set; }
        public string SpecieId { get; set; }

        [DisplayName("Concentration")]
        public double Concen { get; set; }
    }
}
