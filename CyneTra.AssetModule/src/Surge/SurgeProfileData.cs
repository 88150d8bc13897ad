/*
 * Holds one asset's point on a surge profile: its position, elevation, distance, head and pressure
 * statistics, and its per-time-step outputs. ProfileValue reads the value named by Parameter at
 * TimeStep, taking it from Elevation or from OutputPoints.
 */
using CyneTra.Core.Info;
using System.Collections.Generic;

namespace CyneTra.AssetModule.Surge
{
    public class SurgeProfileData
    {
        /// <summary>
        /// Each entry is one time step, mapping parameter names to values, and TimeStep indexes
        /// this list.
        /// </summary>
        public List<Dictionary<string, float>> OutputPoints { get; set; }
        public int AssetType { get; set; }
        public string AssetID { get; set; }
        public float Elevation { get; set; }
        public double? MaxHead { get; set; }
        public double? MinHead { get; set; }
        public double? AvgHead { get; set; }
        public double? MaxPressure { get; set; }
        public double? MinPressure { get; set; }
        public double? AvgPressure { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Distance { get; set; }
        public string Parameter { get; set; }
        public int TimeStep { get; set; }

        /// <summary>
        /// 특정 시간에 대한 단면 값 리턴
        /// </summary>
        public float ProfileValue
        {
            get
            {
                string paramName = Parameter;
                // With no parameter chosen, the profile value is 0.
                if (string.IsNullOrEmpty(paramName)) return 0;
                else if (paramName == "Elevation")
                {
                    return Elevation;
                }
                else if (OutputPoints != null && OutputPoints.Count > 0)
                {
                    // For junctions and tanks, Demand is read from the "Flow" key.
                    if (paramName == "Demand" && (AssetType == (int)AssetIDType.JUNCTION || AssetType == (int)AssetIDType.TANK))
                    {
                        paramName = "Flow";
                    }

                    // With three stored steps, TimeStep 3 or more returns 0 instead of indexing
                    // past the list.
                    if (OutputPoints.Count > TimeStep)
                    {
                        return OutputPoints[TimeStep][paramName];
                    }
                    else return 0;
                }
                else return 0;
            }
        }
    }
}
