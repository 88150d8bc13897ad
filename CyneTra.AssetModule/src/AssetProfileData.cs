/*
 * Holds one asset's data for a profile graph and exposes ProfileValue, the value of the selected
 * Parameter for that asset. Elevation and Base Demand come from stored properties. Any other
 * parameter is read from the output row at TimeStep, and Demand is read as Flow for tanks and
 * reservoirs.
 */
using System;
using System.Collections.Generic;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Water;

namespace CyneTra.AssetModule
{
public class AssetProfileData
{
        public List<Dictionary<string, float>>? OutputPoints { get; set; }

        public int AssetType { get; set; }
        public string AssetID { get; set; }   
        public float Elevation { get; set; }
        public float BaseDemand { get; set; }

        public double X { get; set; }
        public double Y { get; set; }        

        public double Distance { get; set; }  
        public string Parameter { get; set; }
        public int TimeStep { get; set; }

        public float ProfileValue
        {
            
            get
            {
                String sParameter = Parameter;
                // A null or empty Parameter is treated as Demand.
                if (string.IsNullOrEmpty(sParameter))
                    sParameter = "Demand";

                if (sParameter == "Elevation")
                {
                    return Elevation;
                }
                else if (sParameter == "Base Demand")
                {
                    return BaseDemand;
                }

                // Elevation and Base Demand were handled above, so they still return a value when
                // there are no output rows.
                if (OutputPoints == null || OutputPoints.Count <= 0)
                    return 0;

                // For tanks and reservoirs, "Demand" is read from the "Flow" key instead.
                if (sParameter == "Demand" && (AssetType == (int)WaterAssetType.Tank || AssetType == (int)WaterAssetType.Reservoir))
                {
                    sParameter = "Flow";
                }

                // TimeStep indexes OutputPoints directly. With 3 rows, step 2 is the last readable
                // one and step 3 returns 0.
                if (OutputPoints.Count < (this.TimeStep + 1))
                {
                    return 0;
                }
                return OutputPoints[this.TimeStep][sParameter];
            }
        }
    }
}
