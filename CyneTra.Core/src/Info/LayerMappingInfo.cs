/*
 * Describes how one source layer maps onto a network asset type. It records where the features
 * live, which fields hold ID, connectivity, size and other attributes, and how new IDs are
 * numbered. GetSubtypeSet turns the subtype code text into a set of integer codes.
 */
using System;
using System.Collections.Generic;


namespace CyneTra.Core.Info
{
    public class LayerMappingInfo
    {
        public int assetType { get; set; }
        public string LayerName { get; set; }
        public string DataSourcePath { get; set; }
        public string FeatureClassName { get; set; }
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
        /// Splits SubtypeCode on ';' or ',', trims each piece and keeps only pieces that parse as
        /// integers. It returns null, not an empty set, when the code is blank or nothing parses;
        /// "1; 3,x,3" gives {1, 3}.
        /// </summary>
        public HashSet<int> GetSubtypeSet()
        {
            if (String.IsNullOrEmpty(SubtypeCode)) return null;

            HashSet<int> types = new HashSet<int>();
            string[] splits = SubtypeCode.Split(new char[] {';', ','}, StringSplitOptions.RemoveEmptyEntries);
            foreach(string s in splits)
            {
                int nValue;
                if (int.TryParse(s.Trim(), out nValue)) types.Add(nValue);
            }

            return types.Count > 0 ? types : null;
        }
    }
}
