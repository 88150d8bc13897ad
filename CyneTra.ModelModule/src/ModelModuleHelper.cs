/*
 * Helpers on the partial ModelModule class that summarise fire-flow results for a chart and drive
 * a field-calculation combo box. GetFireflowSummaryArray reads junctions and fire-flow demands
 * from the shared ModelService instance's ModelInfo, keeps the junctions that have a demand entry,
 * and counts them into five rating bands. PopulateFieldCalculateFields fills a ToolStripComboBox
 * with the editable field names for one asset type. IsNumaricalCalculateField then tells whether a
 * chosen name holds numbers or an ID/name. Both methods take the same integer asset type, read as
 * WaterAssetType when bIsWater is true and as SewerAssetType otherwise, so callers must pass
 * matching values to both.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using ArcGIS.Core.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;

namespace CyneTra.ModelModule
{
    public partial class ModelModule
    {
        #region [Model Helper]
        /// <summary>
        /// Casts the value at field index nIDFld to string. A stored null comes back as null, while
        /// any exception, such as a non-string value or a bad index, is swallowed and turns into an
        /// empty string, so callers cannot tell a failed read from an empty ID.
        /// </summary>
        private static string GetFeatureAssetID(Feature pFeature, int nIDFld)
        {
            try
            {
                return (string)pFeature[nIDFld];
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when there are no junctions, no demands or no
        /// junction with a matching demand. Otherwise it returns exactly five points in the fixed
        /// order Excellent, Good, Fair, Poor, High Risk.
        /// </summary>
        public static List<DataPoint> GetFireflowSummaryArray()
        {
            var modelInfo = ModelService.GetInstance().ModelInfo;
            var fireflowOption = modelInfo.FireflowOption;
            var junctions = modelInfo.Junctions;
            if (junctions == null || junctions.Count < 1) 
                return null;
            
            var demands = modelInfo.FireflowDemands;
            if (demands == null || demands.Count < 1) 
                return null;

            // Inner join on AssetId keeps only junctions that have a fire-flow demand entry; a
            // junction matching two demand entries appears twice and is counted twice. Only the
            // junction is kept, so the ratings below use the junction's own FireflowDemand and
            // FireAvailableFlow, not values from the demand list.
            junctions = junctions.Join(demands, pListJunctions => pListJunctions.AssetId,
                pListFF => pListFF.AssetId,
                (pListJunctions, pListFF) => (pListJunctions)).ToList();

            if (junctions == null || junctions.Count < 1) 
                return null;

            List<DataPoint> dataPoints = new List<DataPoint>();
            // Each band compares available flow against demand scaled by a Category multiplier.
            // For example, with Category1 = 1.5, Category2 = 1.0, demand 100 and available 120,
            // the junction is not Excellent (120 < 150) but is Good (120 >= 100 and < 150).
            int countExcellent = junctions.Count(p => p.FireAvailableFlow >= (p.FireflowDemand * fireflowOption.Category1));
            dataPoints.Add(new DataPoint { Argument = "Excellent", Value = countExcellent });
            // The middle bands are half-open ranges between neighbouring multipliers. They only
            // line up without gaps or overlaps when Category1 >= Category2 >= Category3 >=
            // Category4.
            int countGood = junctions.Count(p => p.FireAvailableFlow >= (p.FireflowDemand * fireflowOption.Category2) && p.FireAvailableFlow < (p.FireflowDemand * fireflowOption.Category1));
            dataPoints.Add(new DataPoint { Argument = "Good", Value = countGood });
            int countFair = junctions.Count(p => p.FireAvailableFlow >= (p.FireflowDemand * fireflowOption.Category3) && p.FireAvailableFlow < (p.FireflowDemand * fireflowOption.Category2));
            dataPoints.Add(new DataPoint { Argument = "Fair", Value = countFair });
            int countPoor = junctions.Count(p => p.FireAvailableFlow >= (p.FireflowDemand * fireflowOption.Category4) && p.FireAvailableFlow < (p.FireflowDemand * fireflowOption.Category3));
            dataPoints.Add(new DataPoint { Argument = "Poor", Value = countPoor });
            // High Risk takes everything below the Category4 threshold, so with ordered
            // multipliers each joined junction lands in exactly one of the five bands.
            int countHighRisk = junctions.Count(p => p.FireAvailableFlow < (p.FireflowDemand * fireflowOption.Category4));
            dataPoints.Add(new DataPoint { Argument = "High Risk", Value = countHighRisk });

            return dataPoints;
        }

        /// <summary>
        /// Starts from true and turns false only for the specific name and asset-type pairs below,
        /// which are pattern, curve or name fields. Any other field name, or an asset type with no
        /// case, is reported as numeric.
        /// </summary>
        public static bool IsNumaricalCalculateField(bool bIsWater, int nAssetType, string sField)
        {
            bool bNumaric = true;

            if (bIsWater)
            {
                // The integer is cast without a range check; a value with no matching case falls
                // out of the switch and leaves the result true.
                switch ((WaterAssetType)nAssetType)
                {
                    case WaterAssetType.Junction:
                        // A junction's demand pattern, demand name and source pattern are text
                        // identifiers, while BaseDemand and the other junction fields stay
                        // numeric.
                        if (sField == "Pattern" || sField == "BaseDemandName" || sField == "SourcePatternId")
                        {
                            bNumaric = false;
                        }
                        break;
                    case WaterAssetType.Tank:
                        if (sField == "VolumeCurveId" || sField == "SourcePatternId")
                        {
                            bNumaric = false;
                        }
                        break;
                    case WaterAssetType.Reservoir:
                        if (sField == "HeadPatternId" || sField == "SourcePatternId")
                        {
                            bNumaric = false;
                        }
                        break;
                    case WaterAssetType.Pump:
                        if (sField == "SpeedPatternId")
                        {
                            bNumaric = false;
                        }
                        break;
                    case WaterAssetType.Valve:
                        if (sField == "ValveCurveId")
                        {
                            bNumaric = false;
                        }
                        break;
                    // Every pipe field offered by PopulateFieldCalculateFields is numeric, so this
                    // case changes nothing.
                    case WaterAssetType.Pipe:
                        break;
                }
            }
            else
            {
                // On the sewer side only the pump has non-numeric fields; every other sewer case
                // leaves the result true.
                switch ((SewerAssetType)nAssetType)
                {
                    case SewerAssetType.Junction:
                        break;
                    case SewerAssetType.Storage:
                        break;
                    case SewerAssetType.Divider:
                        break;
                    case SewerAssetType.Outfall:
                        break;
                    case SewerAssetType.Pump:
                        if (sField == "Pcurve" || sField == "Curve")
                        {
                            bNumaric = false;
                        }
                        break;
                    case SewerAssetType.Orifice:
                        break;
                    case SewerAssetType.Weir:
                        break;
                    case SewerAssetType.Outlet:
                        break;
                    case SewerAssetType.Conduit:
                        break;
                    case SewerAssetType.SubCatchment:
                        break;
                    case SewerAssetType.LIDUnit:
                        break;
                }
            }
            return bNumaric;
        }

        /// <summary>
        /// Clears the box first so entries from a previous asset type never remain. An asset type
        /// with no case leaves it empty.
        /// </summary>
        public static void PopulateFieldCalculateFields(bool bIsWater, int nAssetType, ToolStripComboBox cmbField, bool bIsDemand = false)
        {
            cmbField.Items.Clear();

            if (bIsWater)
            {
                switch ((WaterAssetType)nAssetType)
                {
                    case WaterAssetType.Junction:
                        // These three demand-related fields come first and are the only ones
                        // offered when bIsDemand is true. That flag changes only the junction
                        // list.
                        cmbField.Items.Add("BaseDemand");
                        cmbField.Items.Add("Pattern");
                        cmbField.Items.Add("BaseDemandName");
                        if (!bIsDemand)
                        {
                            // Elevation, emitter, quality and source-pattern fields are added only
                            // for general, non-demand calculation.
                            cmbField.Items.Add("Elevation");
                            cmbField.Items.Add("EmitFlowCoeff");
                            cmbField.Items.Add("InitQuality");
                            cmbField.Items.Add("SourceQuality");
                            cmbField.Items.Add("SourcePatternId");
                        }
                        break;
                    case WaterAssetType.Tank:
                        cmbField.Items.Add("Elevation");
                        cmbField.Items.Add("Diameter");
                        cmbField.Items.Add("InitLevel");
                        cmbField.Items.Add("MinLevel");
                        cmbField.Items.Add("MaxLevel");
                        cmbField.Items.Add("MinVolume");
                        // VolumeCurveId is offered alongside numeric tank fields but is reported
                        // as text by IsNumaricalCalculateField.
                        cmbField.Items.Add("VolumeCurveId");
                        cmbField.Items.Add("MixingFraction");
                        cmbField.Items.Add("BulkReactionCoeff");
                        cmbField.Items.Add("InitQuality");
                        cmbField.Items.Add("SourceQuality");
                        cmbField.Items.Add("SourcePatternId");
                        break;
                    case WaterAssetType.Reservoir:
                        cmbField.Items.Add("Elevation");
                        // HeadPatternId and SourcePatternId are the reservoir's text fields; the
                        // rest are numeric.
                        cmbField.Items.Add("HeadPatternId");
                        cmbField.Items.Add("InitQuality");
                        cmbField.Items.Add("SourceQuality");
                        cmbField.Items.Add("SourcePatternId");
                        break;
                    case WaterAssetType.Pump:
                        cmbField.Items.Add("MinorLoss");
                        cmbField.Items.Add("Power");
                        cmbField.Items.Add("SpeedSetting");
                        // SpeedPatternId is the only pump field in this list treated as text.
                        cmbField.Items.Add("SpeedPatternId");
                        cmbField.Items.Add("EnergyPrice");
                        break;
                    case WaterAssetType.Valve:
                        cmbField.Items.Add("Diameter");
                        cmbField.Items.Add("InitialSetting");
                        // ValveCurveId is the valve's only text field; the other three are
                        // numeric.
                        cmbField.Items.Add("ValveCurveId");
                        cmbField.Items.Add("MinorLoss");
                        break;
                    case WaterAssetType.Pipe:
                        cmbField.Items.Add("Diameter");
                        cmbField.Items.Add("Roughness");
                        cmbField.Items.Add("MinorLoss");
                        cmbField.Items.Add("InitialSetting");
                        cmbField.Items.Add("BulkCoeff");
                        cmbField.Items.Add("WallCoeff");
                        break;
                }
            }
            else
            {
                // Sewer field lists follow the same pattern, with SewerAssetType selected by the
                // same integer value.
                switch ((SewerAssetType)nAssetType)
                {
                    case SewerAssetType.Junction:
                        cmbField.Items.Add("Elevation");
                        cmbField.Items.Add("DepthMax");
                        cmbField.Items.Add("DepthInit");
                        cmbField.Items.Add("DepthSur");
                        cmbField.Items.Add("PondedArea");
                        break;
                    case SewerAssetType.Storage:
                        cmbField.Items.Add("Elevation");
                        cmbField.Items.Add("Stage");
                        break;
                    case SewerAssetType.Divider:
                        // Dividers offer the same five fields as junctions.
                        cmbField.Items.Add("Elevation");
                        cmbField.Items.Add("DepthMax");
                        cmbField.Items.Add("DepthInit");
                        cmbField.Items.Add("DepthSur");
                        cmbField.Items.Add("PondedArea");
                        break;
                    case SewerAssetType.Outfall:
                        // Outfalls offer the junction fields except PondedArea.
                        cmbField.Items.Add("Elevation");
                        cmbField.Items.Add("DepthMax");
                        cmbField.Items.Add("DepthInit");
                        cmbField.Items.Add("DepthSur");
                        break;
                    case SewerAssetType.Pump:
                        cmbField.Items.Add("Startup");
                        cmbField.Items.Add("Shutoff");
                        // Curve is the only sewer field that IsNumaricalCalculateField reports as
                        // non-numeric.
                        cmbField.Items.Add("Curve");
                        break;
                    case SewerAssetType.Orifice:
                        // Orifices and weirs share the same two fields; outlets add Exponent.
                        cmbField.Items.Add("Offset");
                        cmbField.Items.Add("Coefficient");
                        break;
                    case SewerAssetType.Weir:
                        cmbField.Items.Add("Offset");
                        cmbField.Items.Add("Coefficient");
                        break;
                    case SewerAssetType.Outlet:
                        cmbField.Items.Add("Offset");
                        cmbField.Items.Add("Coefficient");
                        cmbField.Items.Add("Exponent");
                        break;
                    case SewerAssetType.Conduit:
                        cmbField.Items.Add("Length");
                        cmbField.Items.Add("Roughness");
                        cmbField.Items.Add("InletOffset");
                        cmbField.Items.Add("OutletOffset");
                        cmbField.Items.Add("FlowInit");
                        cmbField.Items.Add("FlowMax");
                        break;
                    case SewerAssetType.SubCatchment:
                        cmbField.Items.Add("Area");
                        cmbField.Items.Add("Imperv");
                        cmbField.Items.Add("Width");
                        cmbField.Items.Add("Slope");
                        cmbField.Items.Add("CurbLength");
                        break;
                    case SewerAssetType.LIDUnit:
                        // LID units expose a single calculable field.
                        cmbField.Items.Add("SnowCatchFactor");
                        break;
                }
            }
        }

        #endregion
    }
}
