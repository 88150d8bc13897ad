using System.Collections.Generic;

namespace CyneTra.Core.Rehab
{
    /// <summary>
    /// DraftRehabResult stores the output of a draft rehabilitation proposal. 
    /// This entity container represents a preliminary rehabilitation action 
    /// planned on an asset segment based on assessed defects, detailing costs 
    /// and method assignments.
    /// </summary>
    public class DraftRehabResult
    {
        /// <summary>
        /// water asset ID primarily. Can also be sewer assets.
        /// </summary>
        public string AssetID { get; set; }
        /// <summary>
        /// InspectionIDs, ConditionIDs and ComponentIDs hold lists as single strings, unlike the
        /// typed lists in CombinedRehab.
        /// </summary>
        public string InspectionName { get; set; }
        /// <summary>
        /// the first inspection which triggered lining decision.
        /// </summary>
        public long InspectionID { get; set; }
        /// <summary>
        /// list of inspection included in this lining section
        /// </summary>
        public string InspectionIDs { get; set; }

        /// <summary>
        /// List of Condition IDs used for decision
        /// </summary>
        public string ConditionIDs { get; set; }
        /// <summary>
        /// optional : facility component IDs corresponding to the conditions used for decision.
        /// </summary>
        public string ComponentIDs { get; set; }

        /// <summary>
        /// From node extract buffer length. This could be updated and cost reevaluated.
        /// </summary>
        public double Distance { get; set; }
        /// <summary>
        /// Length and Distance are plain values; nothing here ties Length to the Distance buffer or
        /// to Cost, so changing one does not recompute the others.
        /// </summary>
        public double Length { get; set; }
        /// <summary>
        /// Inspection code for the conditions triggered rehabilitation (typically NASSCO PACP) code. 
        /// Could contain codes of multiple conditions.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// DEPRECATED
        /// </summary>
        public string DraftRehabMethod { get; set; }

        /// <summary>
        /// The total estimated financial cost for this draft rehabilitation action.
        /// </summary>
        public double Cost { get; set; }

        /// <summary>
        /// Flag indicating whether the section ends at a connection (1=true, 0=false)
        /// </summary>
        public int isConnection { get; set; }
    }
}
