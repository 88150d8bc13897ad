/*
 * Holds one species with its bulk or wall type, units and tolerances, as read from a species line.
 */
using System;
using System.ComponentModel;

namespace CyneTra.Core.Water.MSX
{
    public class MsxSpecie
    {
        [DisplayName("Species")]
        public string AssetId { get; set; }  //variable id
        public MsxSpecieType Type { get; set; }
        public string Units { get; set; }

        [DisplayName("Absolute Tolerance")]
        public double ATol { get; set; }

        [DisplayName("Relative Tolerance")]
        public double RTol { get; set; }

        /// <summary>
        /// The reader fills this from a [DIFFUSIVITY] line whose id matches AssetId. It otherwise
        /// remains 0.
        /// </summary>
        [DisplayName("Relative Diffusivity")]
        public double Diffusivity { get; set; } = 0;
        public string Description { get; set; }
    }
}
