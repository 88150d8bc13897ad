/*
 * Result record keyed by ID, with AssetId capped at 64 characters, a label and predicted demand.
 */
using System.ComponentModel.DataAnnotations;

namespace TelraTec.Model
{
    public class DFModelResult
    {
        [Key]
        public string ID { get; set; }
        [StringLength(64)]
        public string AssetId { get; set; }

        public float Label { get; set; }

        public float PredictedDemand { get; set; }
    }
}
