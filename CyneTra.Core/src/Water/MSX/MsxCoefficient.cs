/*
 * Holds one coefficient: its id, whether it is a parameter or a constant, its value and its
 * description.
 */
using System;
using System.ComponentModel;

namespace CyneTra.Core.Water.MSX
{
    public class MsxCoefficient
    {
        [DisplayName("Coefficient")]
        public string AssetId { get; set; }  //variable id
        public MsxCoeffType Type { get; set; }

        [DisplayName("Global Value")]
        public double Coeff { get; set; }

        public string Description { get; set; }
    }
}
