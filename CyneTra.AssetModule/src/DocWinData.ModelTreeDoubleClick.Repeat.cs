/*
 * Handles a double-click on a leaf of the model tree by opening an editor, table, report or
 * analysis tool. The choice depends on the parent node's text or name, or on the node's own name.
 * The water registration and the other (storm/sewer) registration have separate dispatch blocks
 * that share a few commands. Most actions build a ModelCmdInfo with a command type and either an
 * ID taken from the node text or an AssetType index, then pass it to ModelService's RunModelCmd;
 * the rest call editors or launchers directly. Handled actions mark the project and the asset
 * service's digital twin as dirty. The rest of the file resizes the scenario and time controls
 * with the panel, forwards a time step to the property window once output has refreshed, and reads
 * the run's start date from the time list.
 */
using System;
using System.Windows.Forms;
using ArcGIS.Desktop.Core;
using CyneTra.Editor.SWMM;
using DevExpress.XtraEditors;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor;
using CyneTra.Editor.DDM;
using CyneTra.Editor.DDM.Shapes;
using CyneTra.Editor.Water;
using TreeView = System.Windows.Forms.TreeView;
using System.Drawing.Text;
using Newtonsoft.Json;
using System.Net.Http;
using CyneTra.Core.Map;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Internal.Mapping.FieldPresenter;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Internal.Core;
using ArcGIS.Core.Internal.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Internal.Core.FGDB;
using CyneTra.Editor.Drawing;
using CyneTra.Core.Surge;
using CyneTra.Model.Water;
using NetTopologySuite.Triangulate;

namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl
    {
        #region Function Events

        /// <summary>
        /// Ignores right-button double-clicks and does nothing without a node or an asset service.
        /// It marks the project dirty before checking whether the node is a leaf. For the water
        /// registration it tests Patterns, Curves, SystemSafety, MSX, Surge, ATLive, UDF,
        /// FireflowTest and WaterCalibration parents, in that order, then falls back to a switch on
        /// the node name, and returns before the second block. Otherwise it tests Time Series,
        /// Patterns, Curves, RDII, calibration, temperature and the SWMM object folders, then falls
        /// back to its own name switch.
        /// </summary>
        private void treeViewModel_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                return;
            }

            if (e.Node == null)
                return;
            TreeNode tn = e.Node;
            if (tn == null)
                return;
            // The asset service supplies the registration info that picks the water or non-water
            // block, so nothing can be dispatched without it.
            if (AssetService.GetInstance() == null)
                return;

            // This runs before the leaf check, so double-clicking a folder node also marks the
            // project dirty even though no action follows.
            Project.Current.SetDirty(true);

            // drill down if has children
            if (tn.Nodes.Count > 0)
                return;

            // Everything in this block ends at the return below, so a water registration never
            // reaches the storm/sewer dispatch that follows.
            if (AssetService.GetInstance().AssetRegInfo.IsWater())
            {
                //Network - Open network editor to edit object 
                if (tn.Parent != null && (tn.Parent.Text == "Patterns" || tn.Parent.Name.IndexOf("ATTAG_Pattern") >= 0))    //"Patterns"
                {
                    // Patterns and Curves take their ID through GetNodeID rather than the raw node
                    // text, which the branches from SystemSafety on use as is. An empty ID ends
                    // handling before any command runs and before any digital twin flag is set.
                    string strPatternID = GetNodeID(tn.Text);
                    if (string.IsNullOrEmpty(strPatternID))
                        return;
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Pattern, ID = strPatternID });
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                }
                else if(tn.Parent != null && (tn.Parent.Text == "Curves" || tn.Parent.Name.IndexOf("ATTAG_Curve") >= 0))   //"Curves"
                {
                    string strCurveID = GetNodeID(tn.Text);
                    if (string.IsNullOrEmpty(strCurveID))
                        return;
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Curve, ID = strCurveID });
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                }

                else if (tn.Parent != null && tn.Parent.Name == "SystemSafety")   
                {
                    string strEstablishmentID = tn.Text;
                    if (string.IsNullOrEmpty(strEstablishmentID))
                        return;
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SystemSafety, ID = strEstablishmentID });
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                }
               
                else if (tn.Parent != null  && tn.Parent.Text == "MSX")   //"MSX"
                {
                    // The license check comes before the ID check, so a user without the Water Pro
                    // license sees the message even for a node with empty text.
                    if(!AssetModule.IsWaterProLicenseEligible())
                    {
                        ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.");
                        return;
                    }

                    string strMSXID = tn.Text;
                    if (string.IsNullOrEmpty(strMSXID))
                        return;

                    // active mark if present, click active to change
                    string firstToken = StringHandling.GetFirstToken(strMSXID, "(Active)");
                    EditMSXModel(firstToken, false);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    Project.Current.SetDirty(true);
                }
                else if (tn.Parent != null && tn.Parent.Text == "Surge")   //"Surge"
                {
                    // Surge nodes need the Surge license, while MSX, ATLive and UDF need Water
                    // Pro. Each shows its message and returns without setting the digital twin
                    // flag.
                    if (!AssetModule.IsSurgeLicenseEligible())
                    {
                        ServiceModule.ShowMsg("This function requires an AquaTwin Surge license.");
                        return;
                    }
                    string strSurgeID = tn.Text;
                    if (string.IsNullOrEmpty(strSurgeID))
                        return;

                    // active mark if present, click active to change
                    string firstToken = StringHandling.GetFirstToken(strSurgeID, "(Active)");
                    EditSurgeModel(firstToken, false);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    Project.Current.SetDirty(true);
                }
                else if (tn.Parent != null && tn.Parent.Text == "ATLive")   //"ATLive"
                {
                    if (!AssetModule.IsWaterProLicenseEligible())
                    {
                        ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.");
                        return;
                    }
                    string strLiveID = tn.Text;
                    if (string.IsNullOrEmpty(strLiveID))
                        return;

                    // active mark if present, click active to change
                    string firstToken = StringHandling.GetFirstToken(strLiveID, "(Active)");
                    EditLiveModel(firstToken, false);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    Project.Current.SetDirty(true);
                }
                else if (tn.Parent != null && tn.Parent.Text == "UDF")   //"UDF"
                {
                    if (!AssetModule.IsWaterProLicenseEligible())
                    {
                        ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.");
                        return;
                    }
                    string strID = tn.Text;
                    if (string.IsNullOrEmpty(strID))
                        return;

                    // active mark if present, click active to change
                    string firstToken = StringHandling.GetFirstToken(strID, "(Active)");
                    // UDF zones open through UDFUtl with the same stripped ID; the last argument
                    // is passed as an empty string.
                    UDFUtl.EditUDFZone(firstToken, false, "");
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    Project.Current.SetDirty(true);
                }
                else if (tn.Parent != null && tn.Parent.Name == "FireflowTest")   //"FireflowTest"
                {
                    string strID = tn.Text;
                    if (string.IsNullOrEmpty(strID))
                        return;

                    // Fire-flow tests and water calibrations pass the node text unchanged. No
                    // "(Active)" marker is stripped here, unlike the MSX, Surge, ATLive and UDF
                    // branches.
                    CalibUtl.EditFireflowTest(strID, false);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                }
                else if (tn.Parent != null && tn.Parent.Name == "WaterCalibration")   //"WaterCalibration"
                {
                    string strID = tn.Text;
                    if (string.IsNullOrEmpty(strID))
                        return;

                    CalibUtl.EditWaterCalibration(strID, false);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                }
                //Network - Simulation
                else
                {
                    // The fallback keys on the node's Name, so the tree's node names must match
                    // these case labels exactly, including "OptionBeakConsequence" as written.
                    // Unknown names fall to default and still set the digital twin flag below.
                    switch (tn.Name)
                    {
						case "DigitalTwinSummary":
							ModelWrapper.DigitalTWinSummary();
							break;
						case "DigitalTwinStatusReport":
							ModelWrapper.DigitalTWinStatusReport();
							break;
                        case "DigitalTwinSummaryReport":
							// The system summary report is sent as a SystemSummary command with
							// AssetType 0.
							ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SystemSummary, AssetType = 0 });
							break;
                        // In the water block the NetworkTable index runs Junction 0, Tank 1,
                        // Reservoir 2, Pump 3, Valve 4, Pipe 5. The non-water block reuses the
                        // same command with its own 0 to 10 mapping, so each mapping must stay in
                        // step with how the table handler reads AssetType for that registration.
                        case "NetworkJunction":
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 0 });
                            break;
                        case "NetworkTank":
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 1 });
                            break;
                        case "NetworkReservoir":
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 2 });
                            break;
                        case "NetworkPump":
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 3 });
                            break;
                        case "NetworkValve":
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 4 });
                            break;
                        case "NetworkPipe":
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 5 });
                            break;
                        case "ControlSimple":
							ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ControlSimple });
							break;
						case "ControlRuleBased":
							ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ControlRuleBased });
							break;
                        case "SimultaneousFireFlow":
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SimultaneousFireFlow });
                            break;
                        case "GroupFireFlow":
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.GroupFireFlow });
                            break;
                        case "SystemCurve":
                            // The license needed for the system head curve depends on the asset
                            // category: a Sewer category needs the Sewer license, any other
                            // category needs the Water license. A failed check returns before the
                            // command and before the dirty flag at the end of the block.
                            if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Sewer)
                            {
                                if(!AssetModule.IsSewerLicenseEligible())
                                {
                                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run system head curve.");
                                    return;
                                }
                            }
                            else
                            {
                                if (!AssetModule.IsWaterLicenseEligible())
                                {
                                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to run system head curve.");
                                    return;
                                }
                            }
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SystemCurve });
                            break;
                        case "FireflowCapacityCurve":
                            // Fire-flow capacity, isolation, valve prioritization and break
                            // analysis follow the same two steps. A Sewer category is refused with
                            // a message first, and then the Water license is required.
                            if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Sewer)
                            {
                                ServiceModule.ShowMsg("This feature is only availale for water applications.");
                                return;
                            }
                            if (!AssetModule.IsWaterLicenseEligible())
                            {
                                ServiceModule.ShowMsg("It requires an AquaTwin Water license to run fire flow capacity curve.");
                                return;
                            }
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.FireflowCapacityCurve });
                            break;
                        case "Isolation":
                            if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Sewer)
                            {
                                ServiceModule.ShowMsg("This feature is only availale for water applications.");
                                return;
                            }
                            if (!AssetModule.IsWaterLicenseEligible())
                            {
                                ServiceModule.ShowMsg("It requires an AquaTwin Water license to run isolation analysis.");
                                return;
                            }
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Isolation });
                            break;
                        case "ValvePrioritization":
                            if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Sewer)
                            {
                                ServiceModule.ShowMsg("This feature is only availale for water applications.");
                                return;
                            }
                            if (!AssetModule.IsWaterLicenseEligible())
                            {
                                ServiceModule.ShowMsg("It requires an AquaTwin Water license to run Valve Replacement Prioritization.");
                                return;
                            }
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ValvePrioritization });
                            break;
                        case "BreakAnalysis":
                            if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Sewer)
                            {
                                ServiceModule.ShowMsg("This feature is only availale for water applications.");
                                return;
                            }
                            if (!AssetModule.IsWaterLicenseEligible())
                            {
                                ServiceModule.ShowMsg("It requires an AquaTwin Water license to run pipe break analysis.");
                                return;
                            }
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.BreakAnalysis });
                            break;
                        case "SCADADataManager":
                            // The SCADA data manager picks its license from IsWater rather than
                            // from the asset category used by the system curve case.
                            if(AssetService.GetInstance().AssetRegInfo.IsWater())
                            {
                                if (!AssetModule.IsWaterLicenseEligible())
                                {
                                    ServiceModule.ShowMsg("This requires an AquaTwin Water license to run.");
                                    return;
                                }
                            }
                            else
                            {
                                if (!AssetModule.IsSewerLicenseEligible())
                                {
                                    ServiceModule.ShowMsg("This tool requires an AquaTwin Sewer license to run.");
                                    return;
                                }
                            }
                            AssetModule.LuanchCalibrationManager();
                            break;
                        case "EnergyReport":
                            // The energy report checks only the Water license, with no category
                            // test, and runs through ModelWrapper instead of a model command.
                            if (!AssetModule.IsWaterLicenseEligible())
                            {
                                ServiceModule.ShowMsg("It requires an AquaTwin Water license to run Energy Consumption Report.");
                                return;
                            }
                            ModelWrapper.EnergyConsumption();
                            break;

                        case "OptionHydraulic":
                            // The Option cases load the matching options object from ModelInfo
                            // into the property window for editing. They need no license and run
                            // no command.
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().ModelInfo.OptionHydraulic);
                            break;
                        case "OptionQuality":
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().ModelInfo.OptionQuality);
                            break;
                        case "OptionReactions":
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().ModelInfo.OptionReaction);
                            break;
                        case "OptionTimes":
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().ModelInfo.OptionTime);
                            break;
                        case "OptionEnergy":
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().ModelInfo.OptionEnergy);
                            break;
                        case "OptionBeakConsequence":
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().ModelInfo.OptionBreakConsequence);
                            break;
                        case "PressureZoneAnalysis":
                            // Pressure zone analysis starts through AssetModule with no license or
                            // category check here.
                            AssetModule.LuanchPressureZoneAnalysis();
                            break;
                        default:
                            break;
                    }
                }
                // Reached by every water action that did not return early, including the default
                // case, so a double-click on an unrecognised leaf still flags the digital twin as
                // changed.
                AssetService.GetInstance().IsDigitalTwinDirty = true;
                // Skips the final project SetDirty at the end of the method. That call is not
                // needed here because the project was already marked dirty before the leaf check.
                return;
            }

            //Network - Open network editor to edit object 
            if (tn.Parent != null && (tn.Parent.Text == "Time Series" || tn.Parent.Name.IndexOf("ATTAG_TimeSeries") >= 0) )
            {
                string strTimeSeriesID = GetNodeID(tn.Text);
                if (string.IsNullOrEmpty(strTimeSeriesID))
                    return;

                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TimeSeries, ID = strTimeSeriesID });
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && (tn.Parent.Text == "Patterns" || tn.Parent.Name.IndexOf("ATTAG_Pattern") >= 0) )
            {
                string strPatternID = GetNodeID(tn.Text);
                if (string.IsNullOrEmpty(strPatternID))
                    return;

             
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Pattern, ID = strPatternID });
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && (tn.Parent.Text == "Curves" || tn.Parent.Name.IndexOf("ATTAG_Curve") >= 0))
            {
                string strCurveID = GetNodeID(tn.Text);
                if (string.IsNullOrEmpty(strCurveID))
                    return;

                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Curve, ID = strCurveID });
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && tn.Parent.Name == "RDII") 
            {
                string strID = tn.Text;
                if (string.IsNullOrEmpty(strID))
                    return;

                EditRDIICalibration(strID, false);
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && tn.Parent.Name == "RDIISensitivity")  
            {
                string strID = tn.Text;
                if (string.IsNullOrEmpty(strID))
                    return;

                EditRDIISensitivity(strID, false);
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && tn.Parent.Name == "SubcatchCalibration")
            {
                string strID = tn.Text;
                if (string.IsNullOrEmpty(strID))
                    return;

               // Subcatchment calibrations open through CalibUtl with the node text as ID, like
               // the fire-flow and water calibration editors in the water block.
               CalibUtl.EditSubcatchCalibration(strID, false);
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && tn.Parent.Name == "TemperatureModel")  
            {
                string strTemperatureModelID = tn.Text;
                if (string.IsNullOrEmpty(strTemperatureModelID))
                    return;

                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TemperatureModel, ID = strTemperatureModelID });
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && tn.Parent.Text == "Streets")    
            {
                // The folders from Streets to LID Controls match on the parent's display text, so
                // changing a folder caption stops its children from opening.
                string strBasementID = tn.Text;
                if (string.IsNullOrEmpty(strBasementID))
                    return;

                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Street, ID = strBasementID });
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && tn.Parent.Text == "Inlets")    
            {
                string strInletID = tn.Text;
                if (string.IsNullOrEmpty(strInletID))
                    return;

                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Inlet, ID = strInletID });
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && tn.Parent.Text == "Transects")     
            {
                string strTransectID = tn.Text;
                if (string.IsNullOrEmpty(strTransectID))
                    return;

                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Transect, ID = strTransectID });
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && tn.Parent.Text == "Pollutants") 
            {
                string strPollutantID = tn.Text;
                if (string.IsNullOrEmpty(strPollutantID))
                    return;

                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Pollutant, ID = strPollutantID });
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && tn.Parent.Text == "Land Uses")     
            {
                string strLandUseID = tn.Text;
                if (string.IsNullOrEmpty(strLandUseID))
                    return;

                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.LandUse, ID = strLandUseID });
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && tn.Parent.Text == "Aquifers")   
            {
                string strAquiferID = tn.Text;
                if (string.IsNullOrEmpty(strAquiferID))
                    return;

                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Aquifer, ID = strAquiferID });
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && tn.Parent.Text == "Snow Packs")   
            {
                string strSnowPackID = tn.Text;
                if (string.IsNullOrEmpty(strSnowPackID))
                    return;

                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.SnowPack, ID = strSnowPackID });
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && tn.Parent.Text == "Unit Hydrographs")    
            {
                string strHydroGraphID = tn.Text;
                if (string.IsNullOrEmpty(strHydroGraphID))
                    return;

                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.UnitHydrograph, ID = strHydroGraphID });
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (tn.Parent != null && tn.Parent.Text == "LID Controls") 
            {
                string strLIDControlID = tn.Text;
                if (string.IsNullOrEmpty(strLIDControlID))
                    return;

                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.LIDControl, ID = strLIDControlID });
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            //Network - Simulation
            else
            {
                // Fallback for non-water leaves, keyed on the node's Name. As in the water switch,
                // unknown names reach default and still set both dirty flags after the switch.
                switch (tn.Name)
                {
                    case "DigitalTwinSummary":
                        ModelWrapper.DigitalTWinSummary();
                        break;
                    case "DigitalTwinStatusReport":
                        ModelWrapper.DigitalTWinStatusReport();
                        break;
                    case "NetworkJunction":
                        // In this block the NetworkTable index runs from Junction 0 through
                        // Raingage 10, in the order of these cases. Index values overlap with the
                        // water mapping but name different objects.
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 0 });
                        break;
                    case "NetworkOutfall":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 1 });
                        break;
                    case "NetworkDivider":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 2 });
                        break;
                    case "NetworkStorage":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 3 });
                        break;
                    case "NetworkPump":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 4 });
                        break;
                    case "NetworkOrifice":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 5 });
                        break;
                    case "NetworkWeir":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 6 });
                        break;
                    case "NetworkOutlet":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 7 });
                        break;
                    case "NetworkConduit":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 8 });
                        break;
                    case "NetworkSubcatchment":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 9 });
                        break;
                    case "NetworkRaingage":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.NetworkTable, AssetType = 10 });
                        break;
                    case "Climatology":
                        // Climatology, interface files and time events open as model commands with
                        // no ID or AssetType.
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Climatology });
                        break;
                    case "OptionInterfaceFiles":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.InterfaceFiles });
                        break;
                    case "OptionTimeEvents":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.TimeEvents });
                        break;
                    case "OptionGeneral":
                        // If no SWMM model is loaded, the option cases return at once. This skips
                        // the digital twin flag below, although the project was already marked
                        // dirty at the start.
                        if (ModelService.GetInstance().SWMMModelInfo == null)
                            return;
                        DocWinProperty.Instance.ReadRunOptions(
                          ModelService.GetInstance().SWMMModelInfo.OptionSimulation.OptionGeneral);
                        break;
                    case "OptionDates":
                        if (ModelService.GetInstance().SWMMModelInfo == null)
                            return;
                        DocWinProperty.Instance.ReadRunOptions(
                          ModelService.GetInstance().SWMMModelInfo.OptionSimulation.OptionDates);
                        break;
                    case "OptionTimeSteps":
                        if (ModelService.GetInstance().SWMMModelInfo == null)
                            return;
                        DocWinProperty.Instance.ReadRunOptions(
                          ModelService.GetInstance().SWMMModelInfo.OptionSimulation.OptionTimeSteps);
                        break;
                    case "OptionDynamicWave":
                        if (ModelService.GetInstance().SWMMModelInfo == null)
                            return;
                        DocWinProperty.Instance.ReadRunOptions(
                          ModelService.GetInstance().SWMMModelInfo.OptionSimulation.OptionDynamicWave);
                        break;
                    case "OptionImplicit":
                        if (ModelService.GetInstance().SWMMModelInfo == null)
                            return;
                        DocWinProperty.Instance.ReadRunOptions(
                          ModelService.GetInstance().SWMMModelInfo.OptionSimulation.OptionImplicit);
                        break;
                    case "QualityH2S":
                        // When a SWMM model is loaded, an empty H2S section is created on demand
                        // so the property window always has an object to edit. Without a model the
                        // case breaks and the flags below are still set.
                        SWMMModelInfo hInfo = ModelService.GetInstance().SWMMModelInfo;
                        if (hInfo != null)
                        {
                            if (hInfo.H2S == null)
                                hInfo.H2S = new H2S();
                            DocWinProperty.Instance.ReadRunOptions(hInfo.H2S);
                        }
                        break;
                    case "ControlRuleBased":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ControlRuleBased });
                        break;
                    case "OutageAnalysis":
                        // Outage analysis, 2D modeling, conduit capacity and design HGL are model
                        // commands, while flood modeling and the storm designer launch their tools
                        // directly.
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.OutageAnalysis });
                        break;

                    case "2DModeling":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Modeling2D });
                        break;
                    case "FloodModeling":
                        FloodModelingTools.FloodReach();
                        break;
                    case "ConduitCapacity":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.ConduitCapacity });
                        break;
                    case "DesignHGL":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.DesignHGL });
                        break;
                    case "StormDesigner":
                        AssetModule.LaunchDStorm();
                        break;
                    default:
                        break;
                }

                // Set for every fallback case that did not return early, including unmatched node
                // names.
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            // Ends the non-water path; this duplicates the dirty mark made before the leaf check.
            Project.Current.SetDirty(true);
        }
        #endregion

        /// <summary>
        /// Keeps the scenario combo, its button and the time controls stretched to the panel width.
        /// The left offset of the scenario label serves as the margin unit. Each width is changed
        /// only when the computed value is positive, so on a very narrow panel the earlier widths
        /// stay.
        /// </summary>
        private void DocWinData_Resize(object sender, EventArgs e)
        {
            int deltaX = lblScenario.Left;
            int newWidth = Width;
            int dbtnWidth = btnScenario.Width;
            // The create-scenario button is kept the same height as the scenario combo.
            btnCreateScenario.Height = cmbScenario.Height;
            if (newWidth - cmbScenario.Left - 4 * deltaX - dbtnWidth > 0)
            {
                // Example: with a panel width of 300, the combo at left 60, a margin of 8 and a
                // button width of 24, the combo becomes 300 - 60 - 32 - 24 = 184 wide. The button
                // then moves to 60 + 184 + 8 = 252, one margin right of the combo.
                cmbScenario.Width = newWidth - cmbScenario.Left - 4 * deltaX - dbtnWidth;
                btnScenario.Left = cmbScenario.Left + cmbScenario.Width + deltaX;
            }
            if (newWidth - cmbTime.Left - 4 * deltaX > 0)
            {
                // With the same numbers and the time combo at left 60, it becomes 300 - 60 - 32 =
                // 208 wide.
                cmbTime.Width = newWidth - cmbTime.Left - 4 * deltaX;
            }
            if (newWidth - 6 * deltaX > 0)
            {
                // The time slider takes the panel width minus six margins, for example 300 - 48 =
                // 252.
                trackTime.Width = newWidth - 6 * deltaX;
            }
        }
        /// <summary>
        /// Forwards a time step to the property window, but only when AssetModule reports that
        /// output for that step was refreshed. If the property window does not exist, the refresh
        /// is not requested either.
        /// </summary>
        private void UpdateTimeStep(int nTimeStep)
        {
            if (DocWinProperty.Instance == null)
                return;
            if ( AssetModule.RefreshTimeStepOutput(nTimeStep))
            {
                DocWinProperty.Instance.UpdateTimeStep(nTimeStep);
            }
        }
        /// <summary>
        /// Returns the current time when the time list is empty. Otherwise it parses the first
        /// entry of the list with StringHandling.StrToDate, so the list's first item is treated as
        /// the start of the run.
        /// </summary>
        public DateTime GetStartDateTime()
        {
            DateTime startDate = System.DateTime.Now;
            if(cmbTime.Items.Count > 0)
            {
                startDate = StringHandling.StrToDate(cmbTime.Items[0].ToString());
            }
            return startDate;
        }
    }
}
