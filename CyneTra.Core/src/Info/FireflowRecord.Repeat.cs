/*
 * Holds one asset's fire-flow demand and results, with two computed checks of those results
 * against demand and a reset of the results. The grid attributes mark most result fields read-only
 * and hide FireflowDemand, and the two computed properties are left out of JSON.
 * ClearFireflowResult blanks the computed results but keeps AssetId and Demand.
 */
using CyneTra.Core;
using System.ComponentModel;
using Newtonsoft.Json;

namespace CyneTra.Core.Info
{
    public class FireflowRecord
    {
        public string AssetId { get; set; }

        [ReadOnly(true), DisplayName("Static Pressure")]
        public virtual float StaticPressure { get; set; }

        [DisplayName("Required Fire Flow")]
        public float Demand { get; set; }

        [Browsable(false)]
        public virtual float FireflowDemand { get; set; }

        [ReadOnly(true), DisplayName("Residual Pressure")]
        public virtual float ResPress { get; set; }

        [ReadOnly(true), DisplayName("Available Fire Flow")]
        public virtual float FireAvailableFlow { get; set; }

        [ReadOnly(true),  DisplayName("Satisfies Required Fire Flow"),JsonIgnore]
        public virtual bool SatisfyRequire { get
            {
                // A positive Demand is required, and available flow must reach it. When a maximum
                // fire flow is known it must reach Demand too, so Demand 500, available 600 and
                // MFFlow 450 give false.
                if (Demand <= 0) return false;
                if (FireAvailableFlow < Demand) return false;
                if (MFFlow == null || MFFlow >= Demand) return true;
                return false;
            }
        }

        [ReadOnly(true), DisplayName("% of Required Fire Flow"), JsonIgnore]
        public virtual float FFPercent
        {
            get
            {
                // MFFlow is used in place of available flow when it has a value, and the divisor
                // is FireflowDemand rather than Demand. For example, MFFlow 750 against
                // FireflowDemand 1000 gives 75.0.
                float flow = FireAvailableFlow;
                if (MFFlow != null)
                    flow = (float)MFFlow;
                // A zero or negative flow or demand gives 0, which also keeps the division below
                // from dividing by zero.
                if (flow <= 0 || FireflowDemand <= 0)
                    return 0;
                double rPercent = 100 * flow / FireflowDemand;
                // The result is rounded to one decimal, so flow 1 against demand 3 gives 33.3.
                return (float)Math.Round(rPercent, 1);
            }
        }

        [ReadOnly(true), DisplayName("Safety Rating")]
        public virtual string FireSaftyRating { get; set; }

        [ReadOnly(true), DisplayName("Critical Junction")]
        public virtual string CJnt { get; set; }

        [ReadOnly(true), DisplayName("Critical Pressure @ Avail. FF")]
        public virtual float CPress { get; set; }

        [ReadOnly(true), DisplayName("Critical Pipe")]
        public virtual string CPipe { get; set; }

        [ReadOnly(true), DisplayName("Critical Velocity @ Avail. FF")]
        public virtual float CVel { get; set; }

        /// <summary>
        /// Null means there is no maximum fire flow result; SatisfyRequire then checks only
        /// available flow, and FFPercent falls back to FireAvailableFlow.
        /// </summary>
        [ReadOnly(true), DisplayName("Maximum Fire Flow")]
        public virtual float? MFFlow { get; set; }

        [ReadOnly(true), DisplayName("Critical Pressure @ Max FF")]
        public virtual float MaxFFCPress{ get;set; }

        [ReadOnly(true), DisplayName("Critical Velocity @ Max FF")]
        public virtual float MaxFFCVel { get; set; }

        [ReadOnly(true), DisplayName("Min Pressure Time")]
        public virtual string MinPressTime { get; set; }
       
        [ReadOnly(true), DisplayName("Max Velocity Time")]
        public virtual string MaxVelTime { get; set; }

        [ReadOnly(true), DisplayName("Limiting Value")]
        public virtual string LimitingValue { get; set; }

        [ReadOnly(true), DisplayName("Limit Exceeded")]
        public virtual string LimitExceeded { get; set; }

        /// <summary>
        /// Resets every computed result to zero, null or an empty string; AssetId and Demand are
        /// left unchanged.
        /// </summary>
        public void ClearFireflowResult()
        {
            FireflowDemand = 0;
            StaticPressure = 0;
            FireAvailableFlow = 0;
            ResPress = 0;
            // MFFlow goes back to null rather than zero, so both computed properties treat it as
            // absent again.
            MFFlow = null;
            FireSaftyRating = "";
            CJnt = "";
            CPress = 0;
            MaxFFCPress = 0;
            MinPressTime = "";
            CPipe = "";
            CVel = 0.0f;
            MaxFFCVel = 0.0f;
            MaxVelTime = "";
            LimitingValue = "";
            LimitExceeded = "";
        }
    }
}
