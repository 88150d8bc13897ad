/*
 * Supplies three kinds of helpers for the model module: reading an asset id from a feature,
 * grading fire-flow junctions into five rating bands for a dashboard, and choosing which calculate
 * fields apply to a water or sewer asset type. The fire-flow summary reads shared model state from
 * the ModelService singleton. It does not change that state. The two field helpers take the asset
 * type as an integer and cast it to the water or sewer enum, depending on the water flag. Every
 * field that IsNumaricalCalculateField marks as non-numeric is also one of the fields
 * PopulateFieldCalculateFields offers for the same asset type, so both rely on the same field-name
 * strings.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Data;

using CyneTra.Core.Common;
using CyneTra.Core.Water;
using Prism.Modularity;

using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Get feature asset id.
        /// </summary>
        /// <param name="pFeature">The feature.</param>
        /// <param name="nIDFld">The field index.</param>
        /// <returns></returns>
        private static string GetFeatureAssetID(Feature pFeature, int nIDFld)
        {
            // Any exception in the read or the cast is caught, such as a bad field index or a
            // value that is not a string. A DBNull or numeric value fails the explicit string
            // cast. A null reference passes the cast and is returned as null.
            try
            {
                string sID = (string)pFeature[nIDFld];
                return sID;
            }
            catch
            {
                // The empty string is the single fallback for every failure, so callers cannot
                // tell a missing id from a failed read.
                return "";
            }
        }

        /// <summary>
        /// Get fire flow summary for dash board.
        /// </summary>
        /// <returns></returns>
        public static List<DataPoint> GetFireflowSummaryArray()
        {
            // Model info comes from the application-wide ModelService instance. Its fire-flow
            // option supplies the four Category multipliers that set the band thresholds below.
            WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            FireflowOption pFireflowOption = pModelInfo.FireflowOption;                       
            List<Junction> pListJunctions = pModelInfo.Junctions;
            // This returns null rather than an empty list, so the dashboard caller must handle
            // null when there are no junctions or no fire-flow demands.
            if (pListJunctions == null || pListJunctions.Count < 1) return null;

            List<FireflowDemand> pListFireflowDemands = pModelInfo.FireflowDemands;
            if (pListFireflowDemands == null || pListFireflowDemands.Count < 1) return null;

            // This inner join on AssetId, using default equality, keeps only the junctions that
            // have a matching fire-flow demand record. The result selector returns the junction
            // itself. A junction whose id matches two demand records therefore appears twice and
            // is counted in two band totals.
            pListJunctions = pListJunctions.Join(pListFireflowDemands, pListJunctions => pListJunctions.AssetId, pListFF => pListFF.AssetId, (pListJunctions, pListFF) => pListJunctions).ToList();
            // ToList never yields null, so in practice this check catches the case where no
            // junction matched any demand.
            if (pListJunctions == null || pListJunctions.Count < 1) return null;

            List<DataPoint> pListData = new List<DataPoint>();
            // Excellent counts junctions whose available flow is at least their own demand times
            // Category1. For example, with demand 1000 and Category1 of 1.5, the junction needs
            // 1500 or more.
            int nVal = pListJunctions.Count(p => p.FireAvailableFlow >= p.FireflowDemand * pFireflowOption.Category1);
            pListData.Add(new DataPoint() { Argument = "Excellent", Value = nVal });

            // Good is the half-open range from demand times Category2 up to, but not including,
            // demand times Category1. With Category1 1.5, Category2 1.0 and demand 1000, an
            // available flow of 1200 counts here. A flow of exactly 1500 counts as Excellent
            // instead.
            nVal = pListJunctions.Count(p => p.FireAvailableFlow >= p.FireflowDemand * pFireflowOption.Category2 
                                        && p.FireAvailableFlow < p.FireflowDemand * pFireflowOption.Category1);
            pListData.Add(new DataPoint() { Argument = "Good", Value = nVal });

            // Fair follows the same half-open pattern one step down. When the multipliers decrease
            // from Category1 to Category4, each junction falls in exactly one band. If they do not
            // decrease, some bands can be empty or overlap.
            nVal = pListJunctions.Count(p => p.FireAvailableFlow >= p.FireflowDemand * pFireflowOption.Category3 
                                        && p.FireAvailableFlow < p.FireflowDemand * pFireflowOption.Category2);
            pListData.Add(new DataPoint() { Argument = "Fair", Value = nVal });

            // Poor covers demand times Category4 up to, but not including, demand times Category3.
            nVal = pListJunctions.Count(p => p.FireAvailableFlow >= p.FireflowDemand * pFireflowOption.Category4
                                        && p.FireAvailableFlow < p.FireflowDemand * pFireflowOption.Category3);
            pListData.Add(new DataPoint() { Argument = "Poor", Value = nVal });

            // High Risk takes everything below demand times Category4, so it has no lower bound,
            // and zero available flow lands here.
            nVal = pListJunctions.Count(p => p.FireAvailableFlow < p.FireflowDemand * pFireflowOption.Category4);
            pListData.Add(new DataPoint() { Argument = "High Risk", Value = nVal });
            // The list always holds five points in a fixed order, from Excellent to High Risk. The
            // counts can be zero.
            return pListData;
        }

        
        /// <summary>
        /// Checks whether a given calculate field type is numerical or not.
        /// </summary>
        /// <param name="bIsWater">If true Water model else Sewer model.</param>
        /// <param name="nAssetType">The asset type as integer.</param>
        /// <param name="sField">The field name.</param>
        /// <returns></returns>
        public static bool IsNumaricalCalculateField(bool bIsWater, int nAssetType, string sField)
        {
            // The result defaults to true, so any field or asset type that no case below names is
            // reported as numeric. This includes integers that match no enum member.
            bool bIsNumberical = true;
            if (bIsWater)
            {
                // Casting an integer to an enum does not check that the value is defined. An
                // undefined value matches no case and leaves the default of true.
                switch ((WaterAssetType)nAssetType)
                {
                    case WaterAssetType.Junction:
                        // Comparisons are exact and case-sensitive, so the strings here must match
                        // the combo entries added in PopulateFieldCalculateFields character for
                        // character.
                        if (sField == "Pattern" || sField == "BaseDemandName" || sField == "SourcePatternId")
                        {
                            bIsNumberical = false;
                        }                          
                        break;

                    case WaterAssetType.Reservoir:
                        if (sField == "VolumeCurveId" || sField == "SourcePatternId")
                        {                            
                            bIsNumberical = false;
                        }
                        break;

                    case WaterAssetType.Tank:
                        if (sField == "HeadPatternId" || sField == "SourcePatternId")
                        {                            
                            bIsNumberical = false;
                        }
                        break;

                    case WaterAssetType.Pump:
                        if (sField == "SpeedPatternId")
                        {                            
                            bIsNumberical = false;
                        }
                        break;

                    case WaterAssetType.Valve:
                        if (sField == "ValveCurveId")
                        {                            
                            bIsNumberical = false;
                        }
                        break;

                    // Pipe has a case but no non-numeric fields, so every pipe field is treated as
                    // numeric.
                    case WaterAssetType.Pipe:                        
                        break;
                }
            }
            else
            {
                // Among the sewer asset types, only Pump has a non-numeric field. The other cases
                // break without changing the default.
                switch ((SewerAssetType)nAssetType)
                {
                    case SewerAssetType.Node:                        
                        break;

                    case SewerAssetType.Outfall:                        
                        break;

                    case SewerAssetType.Divider:                        
                        break;

                    case SewerAssetType.Storage:                        
                        break;

                    case SewerAssetType.Pump:
                        // Curve is the only sewer entry reported as non-numeric.
                        if (sField == "Curve")
                        {                            
                            bIsNumberical = false;
                        }
                        break;

                    case SewerAssetType.Conduit:                        
                        break;

                    case SewerAssetType.Xsectn:                        
                        break;

                    case SewerAssetType.Subcatch:                        
                        break;

                    case SewerAssetType.Raingage:                        
                        break;

                    case SewerAssetType.Groundwater:                        
                        break;

                    case SewerAssetType.Snowpack:
                        break;
                }
            }

            return bIsNumberical;
        }

        /// <summary>
        /// Populate the field combo box with supported calculate fields based on asset type.
        /// </summary>
        /// <param name="bIsWater">If true Water model else Sewer model.</param>
        /// <param name="nAssetType">The asset type as integer.</param>
        /// <param name="cmbField">The combo box instance that to be populated.</param>
        /// <param name="bIsDemand">Flag to check whether from demand model.</param>
        public static void PopulateFieldCalculateFields(bool bIsWater, int nAssetType, ToolStripComboBox cmbField, bool bIsDemand = false)
        {
            // The list is cleared first, so calling this again for another asset type replaces the
            // items instead of appending to them. An undefined asset type leaves the combo box
            // empty.
            cmbField.Items.Clear();//reset existing supported fileds
            if (bIsWater)
            {
                switch ((WaterAssetType)nAssetType)
                {
                    case WaterAssetType.Junction:
                        cmbField.Items.Add("BaseDemand");
                        cmbField.Items.Add("Pattern");
                        cmbField.Items.Add("BaseDemandName");

                        // The demand flag only affects junctions. It limits them to the three
                        // demand-related fields, and every other asset type ignores it.
                        if (!bIsDemand)
                        {
                            cmbField.Items.Add("Elevation");
                            cmbField.Items.Add("EmitFlowCoeff");
                            cmbField.Items.Add("InitQuality");
                            cmbField.Items.Add("SourceQuality");
                            cmbField.Items.Add("SourcePatternId");
                        }
                        break;

                    // Reservoir is the longest water list. VolumeCurveId and SourcePatternId are
                    // the entries reported as non-numeric.
                    case WaterAssetType.Reservoir:
                        cmbField.Items.Add("Elevation");
                        cmbField.Items.Add("Diameter");
                        cmbField.Items.Add("InitLevel");
                        cmbField.Items.Add("MinLevel");
                        cmbField.Items.Add("MaxLevel");
                        cmbField.Items.Add("MinVolume");
                        cmbField.Items.Add("VolumeCurveId");
                        cmbField.Items.Add("MixingFraction");
                        cmbField.Items.Add("BulkReactionCoeff");
                        cmbField.Items.Add("InitQuality");
                        cmbField.Items.Add("SourceQuality");
                        cmbField.Items.Add("SourcePatternId");
                        break;

                    case WaterAssetType.Tank:
                        cmbField.Items.Add("Elevation");
                        cmbField.Items.Add("HeadPatternId");                        
                        cmbField.Items.Add("InitQuality");
                        cmbField.Items.Add("SourceQuality");
                        cmbField.Items.Add("SourcePatternId");
                        break;

                    // SpeedPatternId is the one pump entry reported as non-numeric. The other pump
                    // fields count as numeric.
                    case WaterAssetType.Pump:
                        cmbField.Items.Add("MinorLoss");
                        cmbField.Items.Add("Power");
                        cmbField.Items.Add("SpeedSetting");
                        cmbField.Items.Add("SpeedPatternId");
                        cmbField.Items.Add("EnergyPrice");
                        break;

                    case WaterAssetType.Valve:
                        cmbField.Items.Add("Diameter");
                        cmbField.Items.Add("InitialSetting");
                        cmbField.Items.Add("ValveCurveId");                        
                        cmbField.Items.Add("MinorLoss");
                        break;

                    // Every pipe entry counts as numeric, matching the empty Pipe case in
                    // IsNumaricalCalculateField.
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
                // The same integer is reinterpreted as a sewer asset type here, so its meaning
                // depends entirely on the water flag.
                switch((SewerAssetType)nAssetType)
                {
                    case SewerAssetType.Node:
                        cmbField.Items.Add("Elevation");
                        cmbField.Items.Add("DepthMax");
                        cmbField.Items.Add("DepthInit");
                        cmbField.Items.Add("DepthSur");
                        cmbField.Items.Add("PondedArea");
                        break;

                    case SewerAssetType.Outfall:
                        cmbField.Items.Add("Elevation");
                        cmbField.Items.Add("Stage");
                        break;

                    // Divider offers the same five fields as Node, in the same order.
                    case SewerAssetType.Divider:
                        cmbField.Items.Add("Elevation");
                        cmbField.Items.Add("DepthMax");
                        cmbField.Items.Add("DepthInit");
                        cmbField.Items.Add("DepthSur");
                        cmbField.Items.Add("PondedArea");
                        break;

                    case SewerAssetType.Storage:
                        cmbField.Items.Add("Elevation");
                        cmbField.Items.Add("DepthMax");
                        cmbField.Items.Add("DepthInit");
                        cmbField.Items.Add("DepthSur");
                        break;

                    // Curve is added last, and it is the only sewer field that
                    // IsNumaricalCalculateField treats as non-numeric.
                    case SewerAssetType.Pump:
                        cmbField.Items.Add("Startup");
                        cmbField.Items.Add("Shutoff");
                        cmbField.Items.Add("Curve");                        
                        break;

                    case SewerAssetType.Subcatch:
                        cmbField.Items.Add("Offset");
                        cmbField.Items.Add("Coefficient");                        
                        break;

                    case SewerAssetType.Raingage:
                        cmbField.Items.Add("Offset");
                        cmbField.Items.Add("Coefficient");                        
                        break;

                    // Groundwater extends the Offset and Coefficient pair used by Subcatch and
                    // Raingage with Exponent.
                    case SewerAssetType.Groundwater:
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

                    // The Xsectn entries are added as they stand, and every one of them is treated
                    // as numeric.
                    case SewerAssetType.Xsectn:
                        cmbField.Items.Add("Area");
                        cmbField.Items.Add("Imperv");
                        cmbField.Items.Add("Width");
                        cmbField.Items.Add("Slope");
                        cmbField.Items.Add("CurbLength");
                        break;

                    // Snowpack offers only one field, and it counts as numeric.
                    case SewerAssetType.Snowpack:
                        cmbField.Items.Add("SnowCatchFactor");
                        break;
                }
            }
        }        
    }
}
