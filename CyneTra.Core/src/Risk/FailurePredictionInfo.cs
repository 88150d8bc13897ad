/*
 * Holds the settings for one failure-prediction run. These are the asset layer and its ID and
 * installation-year fields, and the source of failure records, either a layer or a table, each
 * with its own asset-ID and year fields. It also holds the testing percentage and the attribute,
 * environmental and crossing features to use. The constructor fills in defaults for one of two
 * network kinds chosen by its flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CyneTra.Core.Risk
{
    public class FailurePredictionInfo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public virtual Guid UID { get; set; }
        public string ID { get; set; }
        public double PercentForTesting { get; set; } = 10;

        public int AssetType { get; set; }

        public string InstallationYearField { get; set; }
        public string AssetLabelField { get; set; }

        public int FailureDatasource { get; set; }
        public string FailureLayer { get; set; }
        public string FailureLayerAssetIDField { get; set; }

        public string FailureYearField { get; set; }

        public string FailureTable { get; set; }//table
        public string FailureTableAssetIDField { get; set; }//table ID field
        public string FailureTableYearField { get; set; }

        public string AssetLayer { get; set; }
        public string AssetIDField { get; set; }

        public int InspFailureFld { get; set; } = 0;//失效的字段
        public double InspFailureCutoff { get; set; } = 5;//失效的临界值

        /// <summary>
        /// The feature collections start empty; both dictionaries are keyed by whatever strings the
        /// caller chooses.
        /// </summary>
        public List<AttributeFeatureInfo> AttributeFeatures = new List<AttributeFeatureInfo>();
        public Dictionary<string, EnvironmentalFeatureInfo> EnvironmentalFeatures = new Dictionary<string, EnvironmentalFeatureInfo>();
        public Dictionary<string, CrossingFeatureInfo> CrossingFeatures = new Dictionary<string, CrossingFeatureInfo>();

        /// <summary>
        /// Without bIsWater the wastewater defaults apply. In both cases ID is "1",
        /// FailureDatasource is 0 and the installation-year and asset-ID field names are the same,
        /// so only AssetType, FailureYearField, AssetLayer and FailureLayer differ.
        /// </summary>
        public FailurePredictionInfo(bool bIsWater)
        {
            UID = Guid.NewGuid();

            this.ID = "1";
            if (bIsWater)//Water
            {
                this.AssetType = 5;//Pipe
                this.FailureYearField = "LEAK_YEAR";
                this.AssetLayer = "wPressurizedMain";
                this.FailureLayer = "Leaks";
            }
            else//Wastewater
            {
                this.AssetType = 8;//Pipe
                this.FailureYearField = "BREAK_YEAR";
                this.AssetLayer = "ssGravityMain";
                this.FailureLayer = "Breaks";
            }

            this.InstallationYearField = "InstallationYear";
            FailureDatasource = 0;
            this.FailureLayerAssetIDField = "FacilityID";
            this.AssetIDField = "FacilityID";
        }
    }
}
