using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;

namespace CyneTra.Core.Rehab
{
    /// <summary>
    /// One planned action on a single asset, with its cost, risk values and the decision path that
    /// led to it.
    /// </summary>
    public class RehabPlan : BaseAssetInfo
    {
        /// <summary>
        /// this is for data grid: a real unique id
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [JsonIgnore]
        public virtual Guid UID { get; set; }
        /// <summary>
        /// asset ID
        /// </summary>
        public override string AssetId { get ; set ; }
        /// <summary>
        /// asset category
        /// </summary>
        public string AssetCategory { get; set; }
        /// <summary>
        /// asset type
        /// </summary>
        public Common.WaterAssetType AssetType { get; set; }

        /// <summary>
        /// rehabilitation action
        /// </summary>
        public string Action { get; set; }
        /// <summary>
        /// rehabilitation length
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public double Length { get; set; }
        /// <summary>
        /// rehabilitation cost
        /// </summary>
        public double Cost { get; set; }
        /// <summary>
        /// risk score
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public float RiskScore { get; set; }
        /// <summary>
        /// noramlized risk
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public float NormalizedRisk { get; set; }
        /// <summary>
        /// risk level
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public Common.RiskLevel RiskLevel { get; set; }

        /// <summary>
        /// comments typically from output logging...
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string Comments { get; set; } = "";

        /// <summary>
        /// Total isolated customer count
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        [DisplayName("Isolated Customers")]
        [System.ComponentModel.Browsable(false)]
        public int IsolateCount { get; set; }
        /// <summary>
        /// low pressure customer count
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        [DisplayName("Low Pressure Customers")]
        [System.ComponentModel.Browsable(false)]
        public int LowPressCount { get; set; }

        /// <summary>
        /// customer weighted risk score.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        [DisplayName("Avg Risk Score")]
        [System.ComponentModel.Browsable(false)]
        public float WeightedRiskScore { get; set; }
        /// <summary>
        /// customer weighted normalized risk 
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        [DisplayName("Avg Normalized Risk")]
        [System.ComponentModel.Browsable(false)]
        public float WeightedNormalizedRisk { get; set; }

        /// <summary>
        /// Decision path based on condition tree
        /// </summary>
        public string DecisionPath { get; set; }

        /// <summary>
        /// Reason of decision; driver for rehab
        /// </summary>
        public string Reason { get; set; }
        /// <summary>
        /// New plans default to category Water and type Pipe; callers must override these for other
        /// assets.
        /// </summary>
        public RehabPlan() 
        {
            // A fresh UID is created per instance for grid rows; it is excluded from JSON, so a
            // deserialized plan gets a new UID rather than the saved one.
            UID = Guid.NewGuid();
            AssetCategory = "Water";
            AssetType = Common.WaterAssetType.Pipe;
        }
    }
}
