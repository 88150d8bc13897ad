/*
 * Holds one asset's attributes and its per-time-step output values, and picks a single profile
 * value by parameter name and time step.
 */
#region

using ArcGIS.Desktop.Framework;

#endregion

namespace CyneTra.AssetModule {
    public class AssetProfileData {
        public List<Dictionary<string, float>> OutputPoints { get; set; }
        public int AssetType { get; set; }
        public string AssetID { get; set; }
        public float Elevation { get; set; }
        public float BaseDemand { get; set; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Distance { get; set; }
        public string Parameter { get; set; }
        public int TimeStep { get; set; }

        public float ProfileValue {
            get {
                var Param = Parameter;
                if (string.IsNullOrEmpty(Param)) Param = "Demand";
                if (Param == "Elevation") {
                    return Elevation;
                }
                if (Param == "Base Demand") {
                    return BaseDemand;
                }
                // Elevation and Base Demand return before this check, so they work without any
                // output data.
                if (OutputPoints == null || OutputPoints.Count <= 0) return 0;
                // For asset types 1 and 2, Demand is looked up under the Flow key instead.
                if (Param == "Demand" && (AssetType == 1 || AssetType == 2)) {
                    Param = "Flow";
                }
                if (TimeStep >= 0 && OutputPoints.Count > TimeStep) {
                    // A missing key throws KeyNotFoundException, while a time step outside the
                    // list falls through to 0.
                    return OutputPoints[TimeStep][Param];
                }
                return 0;
            }
        }
    }

}
