using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Editor.SWMM
{
    /// <summary>
    /// The assets a subcatchment drains to, read from its Outlet text: one node or subcatchment
    /// ID, or several separated by commas.
    /// </summary>
    public class SubcatchOutlet
    {
        public List<SubcatchOutletItem> Outelets { get; set; } = new List<SubcatchOutletItem>();

        /// <summary>The outlets named in the text, blanks dropped; none for empty text.</summary>
        public static SubcatchOutlet GetSubcatchOutlet(string sOutlet)
        {
            var pOutlet = new SubcatchOutlet();
            if (string.IsNullOrWhiteSpace(sOutlet)) return pOutlet;
            pOutlet.Outelets = sOutlet.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0)
                                      .Select(s => new SubcatchOutletItem { AssetId = s }).ToList();
            return pOutlet;
        }

        /// <summary>The Outlet text: the outlet IDs joined by commas.</summary>
        public override string ToString()
        {
            return Outelets == null ? "" : string.Join(",", Outelets.Where(p => !string.IsNullOrWhiteSpace(p?.AssetId)).Select(p => p.AssetId.Trim()));
        }
    }

    public class SubcatchOutletItem
    {
        public string AssetId { get; set; }
    }
}
