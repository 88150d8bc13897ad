/*
 * Holds one value of a coefficient for one pipe or tank, identified by the coefficient id and the
 * asset id.
 */
using System;
using System.ComponentModel;

namespace CyneTra.Core.Water.MSX
{
    public class MsxParameter
    {
        [DisplayName("Parameter")]
        public string CoeffId { get; set; }  
        public MsxParameterType Type { get; set; }

        [DisplayName("Pipe/Tank ID")]
        public string AssetId { get; set; }

        [DisplayName("Value")]
        public double Parameter { get; set; }
    }
}
