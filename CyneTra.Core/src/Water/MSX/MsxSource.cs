/*
 * Holds one source entry: node, species, source type, strength and pattern id.
 */
using System;

namespace CyneTra.Core.Water.MSX
{
    public class MsxSource
    {
        public MsxSourceType Type { get; set; }
        public string NodeId { get; set; }
        public string SpecieId { get; set; }
        public double Strength { get; set; }

        public string PatternId { get; set; }
    }
}
