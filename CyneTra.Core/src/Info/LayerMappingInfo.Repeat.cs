/*
 * Describes how one source layer maps onto a network asset type. It names the layer and the source
 * fields for ID, end nodes, size, length, install year, material, depth and subtype. It also holds
 * the prefix, start number and step used to generate IDs. GetSubtypeSet turns the SubtypeCode text
 * into a set of integer codes.
 */
using System;
using System.Collections.Generic;

namespace CyneTra.Core.Info
{
    public class LayerMappingInfo
    {
        public int assetType { get; set; }

        public string LayerName { get; set; }
        public string IDField { get; set; }
        public string FromIDField { get; set; }
        public string ToIDField { get; set; }
        public string SizeField { get; set; }
        public string LengthField { get; set; }
        public string InstallYearField { get; set; }
        public string MaterialField { get; set; }
        public string DepthField { get; set; }
        public string SubtypeField { get; set; }
        public string SubtypeCode { get; set; }
        public string SubtypeName { get; set; }
        public string IDPrefix { get; set; }
        public int IDStartingNum { get; set; }
        public int IDIncrement { get; set; }

        /// <summary>
        /// Get subtype set from SubtypeCode string (handles semicolon or comma-separated values)
        /// </summary>
        public HashSet<int>? GetSubtypeSet()
        {
            // Both a missing SubtypeCode and one with no parsable code return null rather than an
            // empty set. For example, "1; 2,x,,3" yields {1,2,3}, because empty pieces are
            // dropped, spaces are trimmed and "x" fails to parse and is skipped.
            if (string.IsNullOrEmpty(SubtypeCode))
                return null;

            var subtypeSet = new HashSet<int>();
            
            // Support both semicolon and comma as separators
            string[] parts = SubtypeCode.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
            
            foreach (string part in parts)
            {
                if (int.TryParse(part.Trim(), out int code))
                {
                    subtypeSet.Add(code);
                }
            }

            return subtypeSet.Count > 0 ? subtypeSet : null;
        }
    }
}
