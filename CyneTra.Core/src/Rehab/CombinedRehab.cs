using System;
using System.Collections.Generic;
using System.Linq;

namespace CyneTra.Core.Rehab
{
    /// <summary>
    /// Represents an individual segment or cluster of a rehabilitation plan.
    /// Stores the specific cost breakdown alongside the physical boundaries 
    /// of the segment (lower 'X1' and upper 'X2' boundaries).
    /// </summary>
    public class CombinedRehab
    {
        /// <summary>
        /// Gets or sets the detailed cost and treatment record 
        /// associated with this rehabilitation section.
        /// </summary>
        public RehabCost CostRec { get; set; }

        /// <summary>
        /// Gets or sets the lower spatial boundary identifier or coordinate 
        /// marking the start of this segment.
        /// </summary>
        public double X1 { get; set; }

        /// <summary>
        /// Gets or sets the upper spatial boundary identifier or coordinate 
        /// marking the end of this segment.
        /// </summary>
        public double X2 { get; set; }

        /// <summary>
        /// Gets or sets the total financial cost calculated for this segment.
        /// </summary>
        public double Cost { get; set; }

        /// <summary>
        /// Gets a comma-separated, distinctly ordered string combining the <see cref="ConditionIDList"/> elements.
        /// </summary>
        public string ConditionIDs
        {
            get
            {
                // Returns an empty string, not null, for a null or empty list.
                if (ConditionIDList == null || ConditionIDList.Count < 1)
                    return string.Empty;
                else
                    return string.Join(",", ConditionIDList.Distinct().OrderBy(p => p));
            }
        }

        /// <summary>
        /// Gets a comma-separated, distinctly ordered string combining the valid string elements in <see cref="CodeList"/>.
        /// </summary>
        public string Codes
        {
            get
            {
                if (CodeList == null || CodeList.Count < 1)
                    return string.Empty;
                else
                    return string.Join(",", CodeList.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct().OrderBy(p => p));
            }
        }

        /// <summary>
        /// list of IDs for conditions having particular rehabilitation method in this group
        /// </summary>
        public List<long> ConditionIDList { get; set; } = new List<long>();
        /// <summary>
        /// list of inspection code for conditions having particular rehabilitation method in this group
        /// </summary>
        public List<string> CodeList { get; set; } = new List<string>();
    }
}
