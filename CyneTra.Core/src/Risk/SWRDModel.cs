/*
 * Holds settings and result shapes for risk analysis: named weights that can be switched off, LOF
 * and COF limits with display flags, per-level counts and lengths, and feature counts or values at
 * a distance.
 */
using CyneTra.Core.Info;
using System.ComponentModel;

namespace CyneTra.Core.Risk
{
    public class WeightInfo
    {
        /// <summary>
        /// Enable starts true through its backing field, so a new weight counts until disabled;
        /// Browsable(false) hides it from property grids.
        /// </summary>
        private bool m_bEnable = true;
        [DisplayName("Parameter Name")]
        public string Name { get; set; }
        public double Weight { get; set; }
        [Browsable(false)]
        public bool Enable 
        { 
            get => m_bEnable;
            set => m_bEnable = value;
        }
    }

    public class RiskSensibilityOption
    {
        public double MaxLOFLimit { get; set; }
        public double MinLOFLimit { get; set; }
        public double MaxCOFLimit { get; set; }
        public double MinCOFLimit { get; set; }
        public bool AutoRun { get; set; }
        public bool LabelPercentage { get; set; }
        public bool SummaryByLength { get; set; }

        /// <summary>
        /// Both the LOF and COF limits default to the range 0 to 10, with auto-run and percentage
        /// labels on and length-based summary off.
        /// </summary>
        public RiskSensibilityOption()
        {
            MaxLOFLimit = 10;
            MinLOFLimit = 0;

            MaxCOFLimit = 10;
            MinCOFLimit = 0;

            AutoRun = true;
            LabelPercentage = true;
            SummaryByLength = false;
        }
    }
    public class RiskSummary
    {
        public string RiskLevel { get; set; }
        public int Count { get; set; }
        public double Length { get; set; }
    }

    public class SpatialFeature
    { 
        public double Distance { get; set; }
        public int Count { get; set; }
        public object FeatureValue { get; set; }
    }
}
