/*
 * Routes a double-click on a leaf of the model tree to the matching model command, editor, report
 * or property view. It tests the parent node's text or name first, then the leaf's own name. The
 * handler splits on AssetRegInfo.IsWater(): water projects get pattern, curve, calibration, add-on
 * model and analysis entries, and every other category gets SWMM-style entries such as time
 * series, streets, land uses and simulation options. Most actions build a ModelCmdInfo and pass it
 * to ModelService.RunModelCmd, and most paths then raise AssetService.IsDigitalTwinDirty and the
 * project's dirty flag. The handler keeps no fields of its own and reads the AssetService and
 * ModelService singletons on each call.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Mapping;
using CsvHelper;
using DevExpress.XtraCharts;
using DevExpress.XtraPrinting;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor.SWMM;
using TelraTec.Model;
using System.Windows.Forms;


namespace CyneTra.AssetModule
{
    public partial class DocWinData : UserControl, IScenarioActivationHost
    {
        #region Digital TWin
        /// <summary>
        /// Handles a double-click on any model tree node. The guards run in a fixed order: right
        /// button, missing node, missing AssetService instance. The project is then marked dirty
        /// before the leaf test. Every action below ends the handler with a return or with a break
        /// out of the switch, so one double-click triggers at most one action.
        /// </summary>
        private void treeViewModel_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // A right-button double-click stops here and starts no model action. Left and middle
            // buttons continue.
            if (e.Button == MouseButtons.Right) return;
            if (e.Node == null) return;

            var nd = e.Node;
            if (nd == null) return;

            // Every later step calls AssetService.GetInstance() again and reads members from it,
            // so this exit keeps those reads from dereferencing null when no asset service exists.
            if (AssetService.GetInstance() == null) return;

            // This runs before the leaf test below. Double-clicking a folder node still marks the
            // project dirty, then returns without doing anything else.
            Project.Current.SetDirty(true);
            // Only leaf nodes act. A node with children returns here, so every parent test and
            // switch case below sees a childless node.
            if (nd.Nodes.Count > 0) return;

            // Water projects take this branch. Every other asset category, sewer included, takes
            // the else branch further down, which has its own parent tests and its own AssetType
            // numbering.
            if (AssetService.GetInstance().AssetRegInfo.IsWater())
            {
                // The parent tests run in this order and the first match wins. A parent qualifies
                // by its display text, or by a Name that contains the ATTAG_ marker anywhere,
                // because IndexOf >= 0 accepts any position. A parent named "Net_ATTAG_Pattern_2"
                // therefore matches just as a parent whose text is "Patterns" does.
                if (nd.Parent != null && (nd.Parent.Text == "Patterns" || nd.Parent.Name.IndexOf("ATTAG_Pattern") >= 0))
                {

                    // The command ID is the result of GetNodeID on the label, not the raw label. A
                    // null or empty result ends the handler with no command sent and no
                    // digital-twin flag raised.
                    string name = GetNodeID(nd.Text);
                    if (string.IsNullOrEmpty(name)) return;

                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Water_DTVRTAttributePattern,
                        ID = name,
                    };
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    // Each matched parent branch returns right after its action, so the switch
                    // below and the closing SetDirty never run for it. That is why the branch
                    // raises IsDigitalTwinDirty itself.
                    return;
                }
                else if (nd.Parent != null && (nd.Parent.Text == "Curves" || nd.Parent.Name.IndexOf("ATTAG_Curve") >= 0))
                {

                    // Curves use the same two-way parent match and GetNodeID extraction as
                    // patterns. Only the command type differs.
                    string name = GetNodeID(nd.Text);
                    if (string.IsNullOrEmpty(name)) return;

                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Water_DTVRTAttributeCurve,
                        ID = name,
                    };
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Name == "SystemSafety")
                {
                    // SystemSafety matches on the parent's Name, not its Text. The leaf label is
                    // passed unchanged as the ID, with no GetNodeID extraction.
                    string moduleName = nd.Text;
                    if (string.IsNullOrEmpty(moduleName)) return;
                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Water_DTSystemSafety,
                        ID = moduleName,
                    };

                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Text == "MSX")
                {
                    // The license is checked before the label is read. On failure a warning is
                    // shown and the handler returns without raising IsDigitalTwinDirty, although
                    // the project was already marked dirty at the top.
                    if (!AssetModule.IsWaterProLicenseEligible())
                    {
                        ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Warning);
                        return;
                    }

                    var projectName = nd.Text;
                    if (string.IsNullOrEmpty(projectName)) return;

                    // The label is passed through GetFirstToken with the "(Active)" marker. The
                    // first token it returns, not the whole label, is used as the file name for
                    // the editor.
                    string fileName = StringHandling.GetFirstToken(projectName, "(Active)");

                    EditMSXModel(fileName);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    // These add-on model branches mark the project dirty again after the editor
                    // call. They return before the closing SetDirty at the end of the handler.
                    Project.Current.SetDirty(true);
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Text == "Surge")
                {
                    // Surge is gated by its own license check instead of the Water Pro check used
                    // by the MSX, ATLive and UDF branches.
                    if (!AssetModule.IsSurgeLicenseEligible())
                    {
                        ServiceModule.ShowMsg("This function requires an AquaTwin Surge license.", MessageCategory.Warning);
                        return;
                    }

                    var projectName = nd.Text;
                    if (string.IsNullOrEmpty(projectName)) return;

                    string fileName = StringHandling.GetFirstToken(projectName, "(Active)");

                    EditSurgeModel(fileName);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    Project.Current.SetDirty(true);
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Text == "ATLive")
                {
                    // ATLive repeats the MSX pattern: a Water Pro license check, an empty-label
                    // exit, "(Active)" token extraction, then the editor call and both dirty
                    // flags.
                    if (!AssetModule.IsWaterProLicenseEligible())
                    {
                        ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Warning);
                        return;
                    }

                    var projectName = nd.Text;
                    if (string.IsNullOrEmpty(projectName)) return;

                    string fileName = StringHandling.GetFirstToken(projectName, "(Active)");

                    EditLiveModel(fileName);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    Project.Current.SetDirty(true);
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Text == "UDF")
                {
                    // UDF follows the same gate and token extraction, but hands the file name to
                    // UDFUtl.EditUDFZone rather than to an editor method on this control.
                    if (!AssetModule.IsWaterProLicenseEligible())
                    {
                        ServiceModule.ShowMsg("This function requires an AquaTwin Water Pro license.", MessageCategory.Warning);
                        return;
                    }

                    var projectName = nd.Text;
                    if (string.IsNullOrEmpty(projectName)) return;

                    string fileName = StringHandling.GetFirstToken(projectName, "(Active)");

                    UDFUtl.EditUDFZone(fileName);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    Project.Current.SetDirty(true);
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Name == "FireflowTest")
                {
                    // FireflowTest matches on the parent's Name and has no license check. The
                    // label goes to CalibUtl unchanged as the file name.
                    string fileName = nd.Text;
                    if (string.IsNullOrEmpty(fileName)) return;

                    CalibUtl.EditFireflowTest(fileName);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Name == "WaterCalibration")
                {
                    // The WaterCalibration leaf label is treated as a file path and passed
                    // unchanged. An empty label exits before CalibUtl is called.
                    string filepath = nd.Text;
                    if (string.IsNullOrEmpty(filepath)) return;

                    CalibUtl.EditWaterCalibration(filepath);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }

                // The leaf's Name chooses the action. A Name not listed here falls out of the
                // switch with nothing run, but still reaches the flag updates after it.
                switch (nd.Name)
                {
                    case "DigitalTwinSummary":
                        ModelWrapper.DigitalTWinSummary();
                        break;

                    case "DigitalTwinStatusReport":
                        ModelWrapper.DigitalTWinStatusReport();
                        break;

                    case "DigitalTwinSummaryReport":
                        // The summary report sets AssetType to 0 explicitly.
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_DTSummaryReport, AssetType = 0 });
                        break;

                    case "NetworkJunction":
                        // In the water branch the listing command takes AssetType 0 junction, 1
                        // tank, 2 reservoir, 3 pump, 4 valve and 5 pipe. The sewer branch numbers
                        // its types differently for the same command type, so a pump is 3 here and
                        // 4 there.
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 0 });
                        break;

                    case "NetworkTank":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 1 });
                        break;

                    case "NetworkReservoir":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 2 });
                        break;

                    case "NetworkPump":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 3 });
                        break;

                    case "NetworkValve":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 4 });
                        break;

                    case "NetworkPipe":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 5 });
                        break;

                    case "ControlSimple":
                        {
                            // The simple and rule-based control cases each send a listing command
                            // with no ID or AssetType.
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListControlSimple });
                            break;
                        }

                    case "ControlRuleBased":
                        {
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListControlRule });
                            break;
                        }

                    case "SimultaneousFireFlow":
                        {
                            // The two fire-flow cases differ only in command type and have no
                            // license check, unlike the analysis cases that follow.
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_EPANETSimultaneousFireFlow });
                            break;
                        }

                    case "GroupFireFlow":
                        {
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_EPANETGroupFireFlow });
                            break;
                        }

                    case "SystemCurve":
                    {
                            // The license required depends on the asset category. A sewer category
                            // needs the sewer license, and any other category needs the water
                            // license.
                            if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.sewer)
                            {
                                if (!AssetModule.IsSewerLicenseEligible())
                                {
                                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run system head curve.", MessageCategory.Warning);
                                    // A failed license check returns from the handler. Both
                                    // IsDigitalTwinDirty and the closing SetDirty are skipped,
                                    // though the project was already dirtied at the top.
                                    return;

                                }
                            }
                            else
                            {
                                if (!AssetModule.IsWaterLicenseEligible())
                                {
                                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to run system head curve.", MessageCategory.Warning);
                                    return;

                                }
                            }
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_HeadCurve });
                            break;
                        }

                    case "FireflowCapacityCurve":
                    {
                            // This case has a two-step gate: a sewer category is refused outright
                            // with a warning, and any other category must then pass the water
                            // license check. Isolation, valve prioritization and break analysis
                            // use the same gate.
                            if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.sewer)
                            {
                                ServiceModule.ShowMsg("This feature is only availale for water applications.", MessageCategory.Warning);
                                return;
                            }
                            else
                            {
                                if (!AssetModule.IsWaterLicenseEligible())
                                {
                                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to run fire flow capacity curve.", MessageCategory.Warning);
                                    return;

                                }
                            }


                            // The command is sent only after both gates pass, and it carries no
                            // ID.
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_FireflowCapacityCurve });
                            break;
                    }

                    case "Isolation":
                    {
                        // This is the same sewer refusal and water license check as the fire-flow
                        // capacity curve, with a warning text specific to isolation analysis.
                        if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.sewer)
                        {
                            ServiceModule.ShowMsg("This feature is only availale for water applications.", MessageCategory.Warning);
                            return;
                        }
                        else
                        {
                            if (!AssetModule.IsWaterLicenseEligible())
                            {
                                ServiceModule.ShowMsg("It requires an AquaTwin Water license to run isolation analysis.", MessageCategory.Warning);
                                return;

                            }
                        }

                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.Isolation });
                        break;
                    }

                    case "ValvePrioritization":
                    {
                        // Valve prioritization uses the same two-step gate before it sends its
                        // command.
                        if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.sewer)
                        {
                            ServiceModule.ShowMsg("This feature is only availale for water applications.", MessageCategory.Warning);
                            return;
                        }
                        else
                        {
                            if (!AssetModule.IsWaterLicenseEligible())
                            {
                                ServiceModule.ShowMsg("It requires an AquaTwin Water license to run Valve Replacement Prioritization.", MessageCategory.Warning);
                                return;

                            }
                        }

                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ValvePrioritization });
                        break;
                    }

                    case "BreakAnalysis":
                    {
                            // Break analysis uses the same two-step gate. A refusal returns and
                            // skips the digital-twin flag.
                            if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.sewer)
                            {
                                ServiceModule.ShowMsg("This feature is only availale for water applications.", MessageCategory.Warning);
                                return;
                            }
                            else
                            {
                                if (!AssetModule.IsWaterLicenseEligible())
                                {
                                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to run pipe break analysis.", MessageCategory.Warning);
                                    return;

                                }
                            }

                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_PipeBreakAnalysis });
                            break;

                    }

                    case "SCADADataManager":
                    {
                        // IsWater() is tested again here to pick the license. A water project
                        // needs the water license, and otherwise the sewer license is required
                        // before the calibration manager opens.
                        if (AssetService.GetInstance().AssetRegInfo.IsWater())
                        {
                                if (!AssetModule.IsWaterLicenseEligible())
                                {
                                    ServiceModule.ShowMsg("This requires an AquaTwin Water license to run.", MessageCategory.Warning);
                                    return;

                                }
                        }
                        else
                            {
                            if (!AssetModule.IsSewerLicenseEligible())
                            {
                                    ServiceModule.ShowMsg("This tool requires an AquaTwin Sewer license to run.", MessageCategory.Warning);
                                return;
                            }
                        }
                        // The launcher name is used exactly as spelled on AssetModule.
                        AssetModule.LuanchCalibrationManager();
                        break;
                    }

                    case "EnergyReport":
                    {
                        // The energy report checks only the water license and has no category
                        // test.
                        if (!AssetModule.IsWaterLicenseEligible())
                        {
                            ServiceModule.ShowMsg("It requires an AquaTwin Water license to run Energy Consumption Report.", MessageCategory.Warning);
                            return;

                        }

                        ModelWrapper.EnergyConsumption();
                        break;
                    }

                    case "OptionHydraulic":
                        {
                            // Each option case passes one option group of ModelService's ModelInfo
                            // to the shared property window through ReadRunOptions. Only the group
                            // differs among these six cases.
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().ModelInfo.OptionHydraulic);
                            break;
                        }

                    case "OptionQuality":
                        {
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().ModelInfo.OptionQuality);
                            break;
                        }

                    case "OptionReactions":
                        {
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().ModelInfo.OptionReaction);
                            break;
                        }

                    case "OptionTimes":
                        {
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().ModelInfo.OptionTime);
                            break;
                        }

                    case "OptionEnergy":
                        {
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().ModelInfo.OptionEnergy);
                            break;
                        }

                    case "OptionBeakConsequence":
                        {
                            // The case label must match the tree node's Name exactly as spelled.
                            // It maps to the OptionBreakConsequence group.
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().ModelInfo.OptionBreakConsequence);
                            break;
                        }
                    case "PressureZoneAnalysis":
                    {
                        // Pressure zone analysis opens with no license or category check.
                        AssetModule.LuanchPressureZoneAnalysis();
                        break;
                    }
                }
                // This line runs after any case that breaks, and after a Name no case matched.
                // Cases that return early on a license failure skip it.
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else
            {
                // Non-water projects check time series first, then patterns and curves. All three
                // use the same Text-or-ATTAG parent rule and GetNodeID extraction as the water
                // branch.
                if (nd.Parent != null && (nd.Parent.Text == "Time Series" || nd.Parent.Name.IndexOf("ATTAG_TimeSeries") >= 0))
                {

                    // An empty ID from GetNodeID ends the handler before any command is sent.
                    string name = GetNodeID(nd.Text);
                    if (string.IsNullOrEmpty(name)) return;

                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Water_DTVRTAttributeTimeSeries,
                        ID = name,
                    };
                    // Time series, patterns and curves use the same command types in this branch
                    // as in the water branch. Only the tree layout that leads to them differs.
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && (nd.Parent.Text == "Patterns" || nd.Parent.Name.IndexOf("ATTAG_Pattern") >= 0))
                {

                    string name = GetNodeID(nd.Text);
                    if (string.IsNullOrEmpty(name)) return;

                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Water_DTVRTAttributePattern,
                        ID = name,
                    };
                    // The pattern command is identical to the one in the water branch.
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && (nd.Parent.Text == "Curves" || nd.Parent.Name.IndexOf("ATTAG_Curve") >= 0))
                {

                    string name = GetNodeID(nd.Text);
                    if (string.IsNullOrEmpty(name)) return;

                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Water_DTVRTAttributeCurve,
                        ID = name,
                    };
                    // The curve command is identical to the one in the water branch.
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Name == "RDII")
                {
                    // The RDII leaf label is treated as a file path. An empty label exits before
                    // the calibration editor is called.
                    string filepath = nd.Text;
                    if (string.IsNullOrEmpty(filepath)) return;

                    EditRDIICalibration(filepath);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Name == "RDIISensitivity")
                {
                    // The RDII sensitivity leaf follows the same rule: the label is used as a
                    // path, and an empty one exits.
                    string filepath = nd.Text;
                    if (string.IsNullOrEmpty(filepath)) return;

                    EditRDIISensitivity(filepath);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Name == "SubcatchCalibration")
                {
                    // Subcatchment calibration hands the label path to CalibUtl, as the water
                    // calibration branch does.
                    string filepath = nd.Text;
                    if (string.IsNullOrEmpty(filepath)) return;

                    CalibUtl.EditSubcatchCalibration(filepath);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Name == "TemperatureModel")
                {
                    string filepath = nd.Text;
                    if (string.IsNullOrEmpty(filepath)) return;

                    // The temperature model sends the label, taken as a file path, as the ID of a
                    // model command rather than calling an editor directly.
                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Sewer_SWMMTemperature,
                        ID = filepath, 
                    };
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Name == "2DModeling")
                {
                    // This child branch passes the label as the ID with no empty check. It returns
                    // without raising IsDigitalTwinDirty, though the project was dirtied at the
                    // top.
                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.Launch2DModel,
                        ID = nd.Text,
                    };

                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Text == "Streets")
                {
                    // Streets, and each view branch after it down to LID Controls, match only on
                    // the parent's display Text. The label is passed unchanged as the ID of a view
                    // command.
                    string name = nd.Text;
                    if (string.IsNullOrEmpty(name)) return;

                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Sewer_SWMMView_Street,
                        ID = name,
                    };
                    // Empty labels have already exited above, so the view command always receives
                    // a non-empty name.
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Text == "Inlets")
                {
                    string name = nd.Text;
                    if (string.IsNullOrEmpty(name)) return;

                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Sewer_SWMMView_Inlet,
                        ID = name,
                    };
                    // Inlets use the same pattern with their own view command type.
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Text == "Transects")
                {
                    string name = nd.Text;
                    if (string.IsNullOrEmpty(name)) return;

                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Sewer_SWMMView_Transect,
                        ID = name,
                    };
                    // Transects use the same pattern with their own view command type.
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Text == "Pollutants")
                {
                    string name = nd.Text;
                    if (string.IsNullOrEmpty(name)) return;

                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Sewer_SWMMView_Pollutant,
                        ID = name,
                    };
                    // Pollutants use the same pattern with their own view command type.
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Text == "Land Uses")
                {
                    string name = nd.Text;
                    if (string.IsNullOrEmpty(name)) return;

                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Sewer_SWMMView_Landuse,
                        ID = name,
                    };
                    // The parent text must read "Land Uses" with the space, because matching is on
                    // exact display text.
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Text == "Aquifers")
                {
                    string name = nd.Text;
                    if (string.IsNullOrEmpty(name)) return;

                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Sewer_SWMMView_Aquifer,
                        ID = name,
                    };
                    // Aquifers use the same pattern with their own view command type.
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Text == "Snow Packs")
                {
                    string name = nd.Text;
                    if (string.IsNullOrEmpty(name)) return;

                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Sewer_SWMMView_SnowPack,
                        ID = name,
                    };
                    // The parent text must read "Snow Packs" exactly for this branch to match.
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Text == "Unit Hydrographs")
                {
                    string name = nd.Text;
                    if (string.IsNullOrEmpty(name)) return;

                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Sewer_SWMMView_UnitHydrograph,
                        ID = name,
                    };
                    // The parent text must read "Unit Hydrographs" exactly for this branch to
                    // match.
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }
                else if (nd.Parent != null && nd.Parent.Text == "LID Controls")
                {
                    string name = nd.Text;
                    if (string.IsNullOrEmpty(name)) return;

                    ModelCmdInfo cmdInfo = new ModelCmdInfo()
                    {
                        ModelCmdType = ModelCmdType.mct_Sewer_SWMMView_LID,
                        ID = name,
                    };
                    // This is the last parent test. A leaf whose parent matched none of the tests
                    // falls through to the Name switch below.
                    ModelService.GetInstance().RunModelCmd(cmdInfo);
                    AssetService.GetInstance().IsDigitalTwinDirty = true;
                    return;
                }

                // The leaf's Name chooses the action. This switch has no license checks, and names
                // not listed simply reach the flag updates after it.
                switch (nd.Name)
                {
                    case "DigitalTwinSummary":
                        ModelWrapper.DigitalTWinSummary();
                        break;

                    case "DigitalTwinStatusReport":
                        ModelWrapper.DigitalTWinStatusReport();
                        break;

                    case "NetworkJunction":
                        // In this branch the listing command takes AssetType 0 junction, 1
                        // outfall, 2 divider, 3 storage, 4 pump, 5 orifice, 6 weir, 7 outlet, 8
                        // conduit, 9 subcatchment, 10 rain gage and 11 2D mesh. A pump here is 4,
                        // while the water branch sends 3.
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 0 });
                        break;

                    case "NetworkOutfall":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 1 });
                        break;

                    case "NetworkDivider":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 2 });
                        break;

                    case "NetworkStorage":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 3 });
                        break;

                    case "NetworkPump":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 4 });
                        break;

                    case "NetworkOrifice":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 5 });
                        break;

                    case "NetworkWeir":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 6 });
                        break;

                    case "NetworkOutlet":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 7 });
                        break;

                    case "NetworkConduit":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 8 });
                        break;

                    case "NetworkSubcatchment":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 9 });
                        break;
                    
                    case "NetworkRaingage":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 10 });
                        break;

                    case "Network2DMesh":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListAsset, AssetType = 11 });
                        break;

                    case "Climatology":
                        // Climatology, interface files and time events each send a command with no
                        // ID.
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Sewer_Climatology });
                        break;

                    case "OptionInterfaceFiles":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Sewer_InterfaceFiles });
                        break;

                    case "OptionTimeEvents":
                        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Sewer_TimeEvents });
                        break;

                    case "OptionGeneral":
                        {
                            // The SWMM option cases return when no SWMM model info is loaded. That
                            // return skips both the property view and the flag updates.
                            if (ModelService.GetInstance().SWMMModelInfo == null) return;
                            // Each SWMM option case passes one group under OptionSimulation to the
                            // same ReadRunOptions window. Only the group differs among these five
                            // cases.
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().SWMMModelInfo.OptionSimulation.OptionGeneral);
                            break;
                        }

                    case "OptionDates":
                        {
                            if (ModelService.GetInstance().SWMMModelInfo == null) return;
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().SWMMModelInfo.OptionSimulation.OptionDates);
                            break;
                        }

                    case "OptionTimeSteps":
                        {
                            if (ModelService.GetInstance().SWMMModelInfo == null) return;
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().SWMMModelInfo.OptionSimulation.OptionTimeSteps);
                            break;
                        }

                    case "OptionDynamicWave":
                        {
                            if (ModelService.GetInstance().SWMMModelInfo == null) return;
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().SWMMModelInfo.OptionSimulation.OptionDynamicWave);
                            break;
                        }

                    case "OptionImplicit":
                        {
                            if (ModelService.GetInstance().SWMMModelInfo == null) return;
                            DocWinProperty.Instance.ReadRunOptions(ModelService.GetInstance().SWMMModelInfo.OptionSimulation.OptionImplicit);
                            break;
                        }

                    case "QualityH2S":
                        {
                            // H2S settings are created on first use and stored on the model info
                            // before display, so the window always receives an object. If there is
                            // no SWMM model info, nothing is shown, but the break still reaches
                            // the flag updates.
                            SWMMModelInfo nFrameSWMM = ModelService.GetInstance().SWMMModelInfo;
                            if (nFrameSWMM != null)
                            {
                                if (nFrameSWMM.H2S == null) nFrameSWMM.H2S = new H2S();
                                DocWinProperty.Instance.ReadRunOptions(nFrameSWMM.H2S);
                            }
                            break;
                        }

                    case "ControlRuleBased":
                        {
                            // This branch lists only rule-based controls and has no simple-control
                            // case.
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_ListControlRule });
                            break;
                        }

                    case "OutageAnalysis":
                        {
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Water_OutageAnalysis });
                            break;
                        }

                    case "2DModeling":
                        {
                            // The leaf guard at the top means Nodes.Count is zero whenever this
                            // case is reached. The launch therefore happens with no ID, unlike the
                            // child branch above, which passes the label.
                            if (nd.Nodes.Count == 0) ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.Launch2DModel });
                            break;
                        }

                    case "FloodModeling":
                        {
                            // Flood modeling runs FloodReach on a static tools class rather than
                            // sending a model command.
                            FloodModelingTools.FloodReach();
                            break;
                        }

                    case "ConduitCapacity":
                        {
                            // The conduit capacity, design HGL and tractive force cases each send
                            // one command with no ID.
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Sewer_ConduitCapacity});
                            break;
                        }
                    case "DesignHGL":
                        {
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Sewer_DesignHGL });
                            break;
                        }
                    case "TractiveForceDesign":
                        {
                            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.mct_Sewer_TractiveForceDesign });
                            break;
                        }
                    case "StormDesigner":
                        {
                            // The storm designer opens through AssetModule and has no license
                            // check here.
                            AssetModule.LaunchDStorm();
                            break;
                        }


                }
                // Raised after any sewer switch case that breaks, and after unmatched names.
                // Option cases that return on missing model info skip it.
                AssetService.GetInstance().IsDigitalTwinDirty = true;

            }


            // Reached only when no branch returned early. It repeats the dirty mark made before
            // the leaf test.
            Project.Current.SetDirty(true);
        }
        #endregion Digital TWin
    }
}
