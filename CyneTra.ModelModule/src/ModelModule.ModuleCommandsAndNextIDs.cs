/*
 * Routes model commands published on the event aggregator to the matching editor, analysis or map
 * tool, and supplies helpers that propose unused names for new model objects or test whether a
 * name is taken. RegisterTypes stores the container, registers IModelService, gives the container
 * to BaseService, and then subscribes RunModelCmd and SystemSafety on the ModelService singleton's
 * aggregator. RunModelCmd switches on the command type and maps water aliases, sewer aliases and
 * Data Explorer aliases of one action to a single handler. The GetNext*ID and *Exists helpers read
 * the current water (ModelInfo) or sewer (SWMMModelInfo) model from ModelService and compare IDs
 * case-insensitively by upper-casing both sides.
 */
using System;
using System.Linq;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Events;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using CyneTra.Editor.Water;
using CyneTra.ModelModule.TemperatureModel;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraSplashScreen;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using Unity;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Static, so the flag is shared by every instance of the module and can be read through
        /// IsModelRunning without one.
        /// </summary>
        private static bool m_bRunning = false;
        /// <summary>
        /// Captured in RegisterTypes and null before Prism calls it.
        /// </summary>
        private IUnityContainer m_pContainer;

        /// <summary>
        /// Read-only view of m_bRunning for callers outside the module.
        /// </summary>
        public static Boolean IsModelRunning
        {
            get { return m_bRunning; }
        }
        public void Initialize()
        {
        }

        /// <summary>
        /// Order matters here: the container is captured and assigned to BaseService.Container
        /// before the named Resolve and the GetInstance call, so both run with the container
        /// already in place.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            m_pContainer = containerRegistry.GetContainer();
            containerRegistry.Register<IModelService, ModelService>();
            BaseService.Container = m_pContainer;
            // The resolved object is overwritten on the next line by ModelService.GetInstance().
            // Only that instance gets the subscriptions, and when it returns null the module never
            // receives OnSystemSafetyEvent or OnModelCmdEvent.
            ModelService pService = (ModelService)m_pContainer.Resolve(typeof(ModelService), "ModelService");
            if ((pService = ModelService.GetInstance()) != null)
            {
                // With Prism's default Subscribe options, the handlers run on the publisher's
                // thread, so a publish call runs RunModelCmd up to its first await before it
                // returns.
                pService.EventAggregator.GetEvent<OnSystemSafetyEvent>().Subscribe(obj => SystemSafety(obj));
                pService.EventAggregator.GetEvent<OnModelCmdEvent>().Subscribe(obj => RunModelCmd(obj));
            }
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {

        }

        /// <summary>
        /// async void, so the publisher cannot await it. Control returns to the caller at the first
        /// await that does not complete at once. The try/catch covers exceptions thrown
        /// synchronously by any handler and those from awaited calls. A null command does nothing,
        /// and an unknown command type falls to the default case and is ignored.
        /// </summary>
        public static async void RunModelCmd(ModelCmdInfo pModelCmdInfo)
        {
            try
            {
                if (pModelCmdInfo != null)
                {
                    switch (pModelCmdInfo.ModelCmdType)
                    {
                        // View and edit share one editor. The third argument tells a demand
                        // (water) or inflow (sewer) set: false here, true for TwinEditSetEditor.
                        case ModelCmdType.TwinViewSetEditor:
                        case ModelCmdType.GetFacility:
                        case ModelCmdType.EditAltAttribute:
                            TwinSetEditor(pModelCmdInfo.AssetType, pModelCmdInfo.ID, false);
                            break;

                        case ModelCmdType.TwinEditSetEditor:
                            TwinSetEditor(pModelCmdInfo.AssetType, pModelCmdInfo.ID, true);
                            break;

                        // A rule twin set (water GetRule, sewer EditAlternative) holds rule text,
                        // which the rule editor edits.
                        case ModelCmdType.GetRule:
                        case ModelCmdType.EditAlternative:
                            RuleTwinSetEditor(pModelCmdInfo.ID);
                            break;

                        case ModelCmdType.LocateAsset:
                            // Awaited, so a failure in the selection reaches the catch below and
                            // is shown as a message.
                            await AssetModule.AssetModule.SelectAssetByID(pModelCmdInfo.AssetType, pModelCmdInfo.ID, true);
                            break;

                        case ModelCmdType.TwinEditor:
                        case ModelCmdType.mct_Water_ListAsset:
                        case ModelCmdType.LoadReport:
                            // The report is passed only when DataObject is a ReportInfo. Null or
                            // any other object type opens the editor with a null report. For
                            // example, a DataObject holding a string gives TwinEditor(assetType,
                            // null).
                            if (pModelCmdInfo.DataObject != null && pModelCmdInfo.DataObject is ReportInfo)
                                TwinEditor(pModelCmdInfo.AssetType, (ReportInfo)pModelCmdInfo.DataObject);
                            else
                                TwinEditor(pModelCmdInfo.AssetType, null);
                            break;

                        // Both the generic and the water digital-twin summary command open the
                        // range report for the command's AssetType.
                        case ModelCmdType.ReportRange:
                        case ModelCmdType.mct_Water_DTSummaryReport:
                            RangeReport(pModelCmdInfo.AssetType);
                            break;

                        // These View cases carry no ID or data. Only the EditTableType given to
                        // EditTable differs, so each command maps to exactly one table kind.
                        case ModelCmdType.ViewSource:
                            EditTable(EditTableType.Source);
                            break;

                        case ModelCmdType.ViewPump:
                            EditTable(EditTableType.Pumpparameters);
                            break;

                        case ModelCmdType.ViewControl:
                            EditTable(EditTableType.Controlrule);
                            break;

                        case ModelCmdType.ViewCurve:
                            EditTable(EditTableType.PumpCurves);
                            break;

                        case ModelCmdType.ViewOption:
                            EditTable(EditTableType.HydOption);
                            break;

                        // The Data Explorer's table menus: the controls table, and the header and
                        // detail tables of patterns and unit hydrographs.
                        case ModelCmdType.UpdateControlTable:
                            EditTable(EditTableType.SimpleControlsTimed);
                            break;

                        case ModelCmdType.ModelCmdModifyPatternMultiplierTable:
                            EditTable(EditTableType.PatternsHeaders);
                            break;

                        case ModelCmdType.ModelCmdEditPatterns:
                            EditTable(EditTableType.PatternsDetails);
                            break;

                        case ModelCmdType.ModelCmdEditUnitHydrograph:
                            EditTable(EditTableType.UHHeader);
                            break;

                        case ModelCmdType.ModelCmdEditUnitHydrographUH:
                            EditTable(EditTableType.UHDetails);
                            break;

                        // From here on, a generic command and its water- or sewer-prefixed alias
                        // usually share one case, so either menu opens the same tool.
                        case ModelCmdType.Climatology:
                        case ModelCmdType.mct_Sewer_Climatology:
                            EditClimatology();
                            break;

                        case ModelCmdType.DataExchange:
                        case ModelCmdType.mct_Sewer_InterfaceFiles:
                            EditInterfaceFiles();
                            break;

                        case ModelCmdType.TimeEvents:
                        case ModelCmdType.mct_Sewer_TimeEvents:
                            EditTimeEvents();
                            break;

                        case ModelCmdType.Fireflow:
                        case ModelCmdType.NEW_FIREFLOW:
                        case ModelCmdType.MODEL_SYSTEMSAFETY:
                        case ModelCmdType.mct_Water_DTSystemSafety:
                            // A null or empty ID creates a new fireflow zone. Any other ID edits
                            // the zone of that ID, with CloneObject passed through unchanged.
                            if (string.IsNullOrEmpty(pModelCmdInfo.ID))
                                CreateNewFireflowZone();
                            else
                                EditFireflowZone(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                            break;

                        // The zone report and the safety-model run both start the batch fireflow
                        // run; neither uses the command's ID or data.
                        case ModelCmdType.FireflowZoneReport:
                        case ModelCmdType.RunSafetyModel:
                            BatchRunFireflow();
                            break;

                        case ModelCmdType.Pattern:
                        case ModelCmdType.NEW_PATTERN:
                        case ModelCmdType.EDIT_PATTERN:
                        case ModelCmdType.mct_Water_DTVRTAttributePattern:
                        case ModelCmdType.ShowAssetPattern:
                        case ModelCmdType.EditTimePattern:
                            // All pattern commands, whether new, edit or view from an asset, go to
                            // EditPattern with ID, CloneObject and Tag; the branching is left to
                            // EditPattern.
                            EditPattern(pModelCmdInfo.ID, pModelCmdInfo.CloneObject, pModelCmdInfo.Tag);
                            break;

                        case ModelCmdType.Curve:
                        case ModelCmdType.NEW_CURVE:
                        case ModelCmdType.EDIT_CURVE:
                        case ModelCmdType.mct_Water_DTVRTAttributeCurve:
                        case ModelCmdType.ShowAssetCurve:
                        case ModelCmdType.EditCurve:
                        case ModelCmdType.WaterCurveEdit:
                        case ModelCmdType.ModifyCurve:
                        case ModelCmdType.Model_ModifyCurve:
                            // A float[][] in DataObject is treated as curve points. EditCurve gets
                            // true, the points and SubType, and its return value replaces
                            // pModelCmdInfo.ID. No await comes before this case, so the new ID is
                            // set before RunModelCmd first returns to a publisher on the same
                            // thread. Any other DataObject passes CloneObject, null points and
                            // SubType -1, and the return value is dropped.
                            if (pModelCmdInfo.DataObject != null && pModelCmdInfo.DataObject is float[][])
                            {
                                pModelCmdInfo.ID = EditCurve(pModelCmdInfo.ID, true, (float[][])pModelCmdInfo.DataObject, pModelCmdInfo.SubType, pModelCmdInfo.Tag);
                            }
                            else
                            {
                                EditCurve(pModelCmdInfo.ID, pModelCmdInfo.CloneObject, null, -1, pModelCmdInfo.Tag);
                            }
                            break;

                        // The surge model's pump curves: the same contract as Curve, on the pump
                        // operating curve editor.
                        case ModelCmdType.Pump:
                        case ModelCmdType.RenameCurve:
                            // Same split as the curve case: points in DataObject give a returned
                            // ID written back into the command, and otherwise the clone flag is
                            // passed with no points and SubType -1.
                            if (pModelCmdInfo.DataObject != null && pModelCmdInfo.DataObject is float[][])
                                pModelCmdInfo.ID = EditPumpOpCurve(pModelCmdInfo.ID, true, (float[][])pModelCmdInfo.DataObject, pModelCmdInfo.SubType, pModelCmdInfo.Tag);
                            else
                                EditPumpOpCurve(pModelCmdInfo.ID, pModelCmdInfo.CloneObject, null, -1, pModelCmdInfo.Tag);
                            break;

                        case ModelCmdType.Timeseries:
                        case ModelCmdType.NEW_TIMESERIES:
                        case ModelCmdType.EDIT_TIMESERIES:
                        case ModelCmdType.mct_Water_DTVRTAttributeTimeSeries:
                        case ModelCmdType.ShowAssetTimeSeries:
                        case ModelCmdType.ModelCmdEditTS:
                        case ModelCmdType.SWMMOutTimeSeriesEditor:
                            // Every time-series alias, including the SWMM output time-series
                            // editor, opens the same editor with ID, CloneObject and Tag.
                            EditTimeseries(pModelCmdInfo.ID, pModelCmdInfo.CloneObject, pModelCmdInfo.Tag);
                            break;

                        case ModelCmdType.Street:
                        case ModelCmdType.NEW_STREET2DD:
                        case ModelCmdType.EDIT_STREET:
                        case ModelCmdType.mct_Sewer_SWMMView_Street:
                            // The sewer object editors from here to LIDControl all take the object
                            // ID and CloneObject. Their names for new objects come from the
                            // matching GetNext*ID helper below, and name clashes are checked by
                            // the matching *Exists helper.
                            EditStreet(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                            break;

                        case ModelCmdType.Inlet:
                        case ModelCmdType.NEW_INLET2DD:
                        case ModelCmdType.EDIT_INLET:
                        case ModelCmdType.mct_Sewer_SWMMView_Inlet:
                            EditInlet(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                            break;

                        case ModelCmdType.Transect:
                        case ModelCmdType.NEW_TRANSECT:
                        case ModelCmdType.EDIT_TRANSECT:
                        case ModelCmdType.mct_Sewer_SWMMView_Transect:
                        case ModelCmdType.ShowAssetTransect:
                            EditTransect(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                            break;

                        case ModelCmdType.Pollutant:
                        case ModelCmdType.NEW_POLLUTANT:
                        case ModelCmdType.EDIT_HYDQUALITYPOLLUTANT:
                        case ModelCmdType.mct_Sewer_SWMMView_Pollutant:
                            EditPollutant(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                            break;

                        case ModelCmdType.Landuse:
                        case ModelCmdType.NEW_LANDUSE:
                        case ModelCmdType.EDIT_HYDQUALITYLANDUSE:
                        case ModelCmdType.mct_Sewer_SWMMView_Landuse:
                            EditLanduse(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                            break;

                        case ModelCmdType.Aquifer:
                        case ModelCmdType.NEW_AQUIFER:
                        case ModelCmdType.EDIT_HYDLIDAQUIFER:
                        case ModelCmdType.mct_Sewer_SWMMView_Aquifer:
                            EditAquifer(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                            break;

                        case ModelCmdType.SnowPack:
                        case ModelCmdType.NEW_SNOWPACK:
                        case ModelCmdType.EDIT_HYDLIDSNOWPACK:
                        case ModelCmdType.mct_Sewer_SWMMView_SnowPack:
                            EditSnowPack(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                            break;

                        case ModelCmdType.UHGroup:
                        case ModelCmdType.NEW_UNITHYDROGRAPH:
                        case ModelCmdType.EDIT_HYDLIDUNITHYDROGRAPH:
                        case ModelCmdType.mct_Sewer_SWMMView_UnitHydrograph:
                            EditUH(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                            break;

                        case ModelCmdType.LIDControl:
                        case ModelCmdType.NEW_LIDCONTROL:
                        case ModelCmdType.EDIT_HYDLIDCONTROL:
                        case ModelCmdType.mct_Sewer_SWMMView_LID:
                            EditLIDControl(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                            break;

                        case ModelCmdType.Conduits:
                        case ModelCmdType.mct_Sewer_ConduitCapacity:
                            // The design and analysis launchers below take no ID or data from the
                            // command; each opens its tool on the current model.
                            LaunchConduitCapacity();
                            break;

                        case ModelCmdType.CalculateInvert:
                        case ModelCmdType.mct_Sewer_DesignHGL:
                            LaunchDesignHGL();
                            break;

                        case ModelCmdType.mct_Sewer_TractiveForceDesign:
                            LaunchTractiveForceDesign();
                            break;

                        case ModelCmdType.CurveReport:
                        case ModelCmdType.mct_Water_HeadCurve:
                            RunSystemCurve();
                            break;

                        case ModelCmdType.FFCalculate:
                        case ModelCmdType.mct_Water_FireflowCapacityCurve:
                            RunFFCapacityCurve();
                            break;

                        case ModelCmdType.Isolation:
                            RunIsolation();
                            break;

                        case ModelCmdType.ValvePrioritization:
                        case ModelCmdType.mct_Water_ValvePrioritization:
                            RunValvePrioritization();
                            break;

                        case ModelCmdType.RunModel:
                            // Awaited, so a failure during the simulation run is caught and shown
                            // below. DataObject is passed through untyped.
                            await SilenceRunSimulation(pModelCmdInfo.DataObject);
                            break;

                        // DataObject must hold a boxed int. Null or any other type throws at the
                        // cast, and that exception is shown by the catch below.
                        case ModelCmdType.Model_Run:
                            // The sewer scenario designer's Run All: a silent run of the scenario
                            // it made active, with the WKID it fetched.
                            await RunSWMMModel((int)pModelCmdInfo.DataObject, true);
                            break;

                        case ModelCmdType.SimultaneousFF:
                        case ModelCmdType.mct_Water_EPANETSimultaneousFireFlow:
                            RunSimultaneousFF();
                            break;

                        case ModelCmdType.GroupElementsFF:
                        case ModelCmdType.mct_Water_EPANETGroupFireFlow:
                            RunGroupFF();
                            break;
                        case ModelCmdType.TemperatureModel:
                        case ModelCmdType.NEW_TEMPMODEL:
                        case ModelCmdType.EDIT_TEMPERATUREMODEL:
                        case ModelCmdType.mct_Sewer_SWMMTemperature:
                            // Same new-or-edit rule as fireflow zones: an empty ID creates a
                            // temperature model, and otherwise the model with that ID is edited,
                            // passing CloneObject.
                            if(string.IsNullOrEmpty(pModelCmdInfo.ID))
                                TemperatureUtl.CreateNewTemperatureModel();
                            else
                                TemperatureUtl.EditTemperatureModel(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                            break;

                        case ModelCmdType.SWMMOutage:
                        case ModelCmdType.mct_Water_OutageAnalysis:
                            RunSWMMOutage();
                            break;

                        // The Tag test ignores case, so "new" or "NEW" also counts. A null Tag is
                        // not equal to "New" and so goes down the edit/clone path.
                        case ModelCmdType.Launch2DModel:
                            // A named model is edited, or cloned; a Tag of "New" starts a new one.
                            TwoDModelUtl.Launch2DModel(pModelCmdInfo.ID, pModelCmdInfo.CloneObject, string.Equals(pModelCmdInfo.Tag, "New", StringComparison.OrdinalIgnoreCase));
                            break;

                        case ModelCmdType.Launch2DGraph:
                        case ModelCmdType.Sewer2DMultipleGraph:
                            // The graph and profile commands pass DataObject through unchanged;
                            // its contents are interpreted by TwoDModelUtl.
                            TwoDModelUtl.Launch2DGraph(pModelCmdInfo.DataObject);
                            break;

                        case ModelCmdType.Launch2DProfile:
                        case ModelCmdType.Sewer2DProfile:
                            TwoDModelUtl.Launch2DProfile(pModelCmdInfo.DataObject);
                            break;

                        case ModelCmdType.PipeBreakAnalysis:
                        case ModelCmdType.mct_Water_PipeBreakAnalysis:
                            RunPipeBreakAnalysis();
                            break;

                        case ModelCmdType.SimpleControl:
                        case ModelCmdType.mct_Water_ListControlSimple:
                        case ModelCmdType.EditControl:
                            // Simple controls are opened for the command's AssetType and ID. Rule
                            // controls below take neither.
                            EditSimpleControl(pModelCmdInfo.AssetType, pModelCmdInfo.ID);
                            break;
                        case ModelCmdType.RuleControl:
                        case ModelCmdType.mct_Water_ListControlRule:
                            EditRuleControl();
                            break;
                        case ModelCmdType.RefreshINPFile:
                        case ModelCmdType.ExportNetwork:
                            // Refreshing the INP file and exporting the network both run
                            // RefectINPFile.
                            RefectINPFile();
                            break;
                        case ModelCmdType.ImportScenario:
                        case ModelCmdType.ImportNetwork:
                            ImportDigitalTwinNetworkFile();
                            break;
                        case ModelCmdType.ImportMultipleScenario:
                            ImportMultipleScenarios();
                            break;
                        case ModelCmdType.OpenExchangeCenter:
                        case ModelCmdType.LuanchExportCenter:
                            LuanchExportCenter();
                            break;
                        case ModelCmdType.ExportExportSummaryToCsv:
                            ExportExportSummaryToCsv();
                            break;
                        case ModelCmdType.LuanchDemandManagement:
                        case ModelCmdType.DynamicDemand:
                            // Not awaited, so RunModelCmd moves on without waiting for the demand
                            // management tool to finish.
                            LuanchDemandManagementAsync();
                            break;
                        case ModelCmdType.PopulateConnectivity:
                            PopulateConnectivity();
                            break;
                        case ModelCmdType.StorageCompensation:
                        case ModelCmdType.CreateStorageCompensation:
                            RunStorageCompensation();
                            break;
                        case ModelCmdType.LuanchElevationManagement:
                            LuanchElevationManagement();
                            break;
                        case ModelCmdType.CalculateInvertEntry:
                            LuanchCalculateInvert();
                            break;
                        case ModelCmdType.LuanchCalculateGeometry:
                        case ModelCmdType.CalculateGeometry:
                            LuanchCalculateGeometry();
                            break;
                        case ModelCmdType.UpdateGeometry:
                        case ModelCmdType.ReflectMapUpdate:
                            // The network kind decides which geometry update runs: water goes to
                            // UpdateGeometryToTwin and anything else to the SWMM version. A null
                            // AssetRegInfo throws here and is shown by the catch.
                            if (AssetService.GetInstance().AssetRegInfo.IsWater())
                                UpdateGeometryToTwin();
                            else
                                UpdateSWMMGeometryToTwin();
                            break;
                        case ModelCmdType.RedrawMap:
                            // A single-layer redraw passes true with the command's AssetType. The
                            // all-map variants below pass false with -1 in place of an asset type.
                            RedrawMapFromTwin(true, pModelCmdInfo.AssetType, false);
                            break;
                        case ModelCmdType.RedrawAllMap:
                        case ModelCmdType.RefectModelUpdate:
                        case ModelCmdType.R_ImportActiveScenario:
                            RedrawMapFromTwin(false, -1, false);
                            break;
                        case ModelCmdType.CreateContourMap:
                            CreateContourMap();
                            break;
                        // The second GISNetworkCleanup argument separates a search (false) from
                        // its fix (true). The six cases below cover three checks, each with a
                        // search and a fix.
                        case ModelCmdType.GISNetworkCleanupWater:
                            GISNetworkCleanup(GISNetworkCleanupCmd.ShortPipes, false);
                            break;
                        case ModelCmdType.GISNetworkCleanupWaterFix:
                            GISNetworkCleanup(GISNetworkCleanupCmd.ShortPipes, true);
                            break;
                        case ModelCmdType.GISNetworkCleanupLoops:
                            GISNetworkCleanup(GISNetworkCleanupCmd.ClosedLoops, false);
                            break;
                        case ModelCmdType.GISNetworkCleanupLoopsFix:
                            GISNetworkCleanup(GISNetworkCleanupCmd.ClosedLoops, true);
                            break;
                        case ModelCmdType.GISNetworkCleanupNode:
                            GISNetworkCleanup(GISNetworkCleanupCmd.Overlapping, false);
                            break;
                        case ModelCmdType.GISNetworkCleanupNodeFix:
                            GISNetworkCleanup(GISNetworkCleanupCmd.Overlapping, true);
                            break;
                        // The Data Explorer's cleanup tools: a search and its fix run the same
                        // check through GISNetworkCleanup.
                        case ModelCmdType.SearchPipeSplit:
                        case ModelCmdType.FixPipeSplit:
                            // The fix flag comes from the command type. FixPipeSplit gives true
                            // and SearchPipeSplit gives false, with the same check kind in both.
                            GISNetworkCleanup(GISNetworkCleanupCmd.FixIsolatedPipes, pModelCmdInfo.ModelCmdType == ModelCmdType.FixPipeSplit);
                            break;
                        case ModelCmdType.SearchVicinityJunction:
                        case ModelCmdType.MergeVicinityJunction:
                            GISNetworkCleanup(GISNetworkCleanupCmd.FixVicinityJunctions, pModelCmdInfo.ModelCmdType == ModelCmdType.MergeVicinityJunction);
                            break;
                        case ModelCmdType.SearchCrossingPipe:
                        case ModelCmdType.FixCrossingPipe:
                            GISNetworkCleanup(GISNetworkCleanupCmd.FixCrossingPipes, pModelCmdInfo.ModelCmdType == ModelCmdType.FixCrossingPipe);
                            break;
                        case ModelCmdType.SearchParallelPipe:
                            // Only the search form exists here, and its flag is always false.
                            SearchParallelPipe(false);
                            break;
                        case ModelCmdType.SearchDisconnectedPipe:
                        case ModelCmdType.SearchClosedPipe:
                        {
                            // Braces give each case its own scope. Water networks run the
                            // EPANET-side search and others the SWMM one, both in search-only mode
                            // (false).
                            if (AssetService.GetInstance().AssetRegInfo.IsWater())
                            {
                                SearchDisconnetctedPipeAsync(false);
                            }
                            else
                            {
                                SearchSWMMDisconnetctedPipeAsync(false);
                            }

                            break;
                        }
                        case ModelCmdType.SearchDisconnectedJunction:
                        case ModelCmdType.SearchClosedJunction:
                        {
                            // The junction search splits on network kind the same way, also in
                            // search-only mode.
                            if (AssetService.GetInstance().AssetRegInfo.IsWater())
                            {
                                SearchDisconnetctedJunctionAsync(false);
                            }
                            else
                            {
                                SearchSWMMDisconnetctedJunctionAsync(false);
                            }
                            break;
                        }
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is shown and not rethrown. Without this catch, an exception escaping
                // an async void method would be rethrown on the calling context.
                ServiceModule.ShowMsg(ex.Message);
            }
        }

        /// <summary>
        /// Opens the rule twin set in the rule editor of the network kind and writes the rules back
        /// to the set when the editor closes.
        /// </summary>
        public static void RuleTwinSetEditor(string sTwinSetID)
        {
            // Quietly does nothing when no asset registration is loaded or no twin set ID is
            // given.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null || string.IsNullOrEmpty(sTwinSetID))
                return;

            bool bWater = pRegInfo.IsWater();
            // The rule alternative file is looked up with the Rule type of the current network
            // kind, water or sewer, for this twin set.
            string sFile = AssetService.GetInstance().GetAlternativeFile(bWater ? (int)WaterAlternativeType.Rule : (int)SewerAlternativeType.Rule, sTwinSetID);
            // A missing file is reported and no editor opens, so nothing is saved.
            if (!System.IO.File.Exists(sFile))
            {
                ServiceModule.ShowMsg("Could not locate file " + sFile, MessageCategory.Logic);
                return;
            }

            if (bWater)
            {
                // The rule text is loaded into a fresh model info that exists only to carry the
                // text to and from the editor.
                var pModelInfo = new WaterModelInfo { RuleBasedControls = (string)AlternativeInfo.ReadAlternative(WaterAlternativeType.Rule, sFile) };
                frmRuleControl frm = new frmRuleControl();
                // The dialog opens only when Init accepts the model info.
                if (frm.Init(pModelInfo))
                    frm.ShowDialog();
                // The save runs whatever happened above: when Init failed, when the dialog was
                // cancelled, or when it was accepted. A null rule text is written as an empty
                // string.
                AlternativeInfo.SaveAlternative(WaterAlternativeType.Rule, pModelInfo.RuleBasedControls ?? "", sFile);
            }
            else
            {
                // Sewer counterpart: the same read, edit and save cycle using the SWMM rule editor
                // and the sewer alternative type.
                var pModelInfo = new SWMMModelInfo { RuleBasedControls = (string)AlternativeInfo.ReadAlternative(SewerAlternativeType.Rule, sFile) };
                frmSWMMRuleControl frm = new frmSWMMRuleControl();
                if (frm.Init(pModelInfo))
                    frm.ShowDialog();
                AlternativeInfo.SaveAlternative(SewerAlternativeType.Rule, pModelInfo.RuleBasedControls ?? "", sFile);
            }
        }

        /// <summary>
        /// Returns the first "PATTERNn" with n counting up from 1 that no water pattern uses,
        /// ignoring case. With patterns "pattern1" and "PATTERN2" it returns "PATTERN3". It returns
        /// "PATTERN1" when no water model or pattern list is loaded. Only the water model is read.
        /// </summary>
        public static string GetNextPatternID()
        {
            string sName = "PATTERN1";

            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Patterns == null)
                return sName;
            else
            {
                int i = 1;
                // The loop ends because the collection is finite, so some n past its size is
                // always free.
                while (pModelInfo.Patterns.Any(p => p.ID.ToUpper() == sName.ToUpper()))
                {
                    i += 1;
                    sName = "PATTERN" + i.ToString();
                }
            }
            return sName;
        }

        /// <summary>
        /// Water patterns are matched on ID and SWMM patterns on AssetId, both upper-cased, so
        /// "Pat1" matches "PAT1". A missing model or list counts as not existing.
        /// </summary>
        public static bool PatternExists(bool bIsWater, string sName)
        {
            if (bIsWater)
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null || pModelInfo.Patterns == null)
                    return false;
                else return pModelInfo.Patterns.Any(p => p.ID.ToUpper() == sName.ToUpper());
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null || pModelInfo.Patterns == null)
                    return false;
                else return pModelInfo.Patterns.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
            }
        }

        /// <summary>
        /// Same search as GetNextPatternID over the water model's Curves. For example, with CURVE1
        /// and CURVE2 taken, the result is "CURVE3". Unlike CurveExists, there is no sewer branch
        /// here.
        /// </summary>
        public static string GetNextCurveID()
        {
            string sName = "CURVE1";

            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Curves == null)
                return sName;
            else
            {
                int i = 1;
                while (pModelInfo.Curves.Any(p => p.ID.ToUpper() == sName.ToUpper()))
                {
                    i += 1;
                    sName = "CURVE" + i.ToString();
                }
            }
            return sName;
        }

        /// <summary>
        /// Scans only the SWMM model's TimeSeries. It starts at "TS1" and gives "TS1" when no SWMM
        /// model or list is loaded.
        /// </summary>
        public static string GetNextTimeSeriesID()
        {
            string sName = "TS1";

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.TimeSeries == null)
                return sName;
            else
            {
                int i = 1;
                while (pModelInfo.TimeSeries.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
                {
                    i += 1;
                    sName = "TS" + i.ToString();
                }
            }
            return sName;
        }

        /// <summary>
        /// First unused "TRANSECTn" among SWMM transects, compared on AssetId without regard to
        /// case.
        /// </summary>
        public static string GetNextTransectID()
        {
            string sName = "TRANSECT1";

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Transects == null)
                return sName;
            else
            {
                int i = 1;
                while (pModelInfo.Transects.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
                {
                    i += 1;
                    sName = "TRANSECT" + i.ToString();
                }
            }
            return sName;
        }

        /// <summary>
        /// First unused "STREETn" among SWMM streets. For example, with "street1" present the
        /// result is "STREET2".
        /// </summary>
        public static string GetNextStreetID()
        {
            string sName = "STREET1";

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Streets == null)
                return sName;
            else
            {
                int i = 1;
                while (pModelInfo.Streets.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
                {
                    i += 1;
                    sName = "STREET" + i.ToString();
                }
            }
            return sName;
        }

        /// <summary>
        /// First unused "INLETn" among SWMM inlets, with "INLET1" when the model or list is
        /// missing.
        /// </summary>
        public static string GetNextInletID()
        {
            string sName = "INLET1";

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Inlets == null)
                return sName;
            else
            {
                int i = 1;
                while (pModelInfo.Inlets.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
                {
                    i += 1;
                    sName = "INLET" + i.ToString();
                }
            }
            return sName;
        }

        /// <summary>
        /// First unused "POLLUTANTn" among SWMM pollutants, matched on AssetId ignoring case.
        /// </summary>
        public static string GetNextPollutantID()
        {
            string sName = "POLLUTANT1";

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Pollutants == null)
                return sName;
            else
            {
                int i = 1;
                while (pModelInfo.Pollutants.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
                {
                    i += 1;
                    sName = "POLLUTANT" + i.ToString();
                }
            }
            return sName;
        }

        /// <summary>
        /// First unused "LANDUSEn" among SWMM land uses. Gaps are filled first, so with LANDUSE2
        /// taken and LANDUSE1 free it returns "LANDUSE1".
        /// </summary>
        public static string GetNextLanduseID()
        {
            string sName = "LANDUSE1";

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Landuses == null)
                return sName;
            else
            {
                int i = 1;
                while (pModelInfo.Landuses.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
                {
                    i += 1;
                    sName = "LANDUSE" + i.ToString();
                }
            }
            return sName;
        }

        /// <summary>
        /// First unused "AQUIFERn" among SWMM aquifers, with "AQUIFER1" when the model or list is
        /// missing.
        /// </summary>
        public static string GetNextAquiferID()
        {
            string sName = "AQUIFER1";

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Aquifers == null)
                return sName;
            else
            {
                int i = 1;
                while (pModelInfo.Aquifers.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
                {
                    i += 1;
                    sName = "AQUIFER" + i.ToString();
                }
            }
            return sName;
        }

        /// <summary>
        /// First unused "SNOWPACKn" among SWMM snow packs, matched on AssetId ignoring case.
        /// </summary>
        public static string GetNextSnowPackID()
        {
            string sName = "SNOWPACK1";

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.SnowPacks == null)
                return sName;
            else
            {
                int i = 1;
                while (pModelInfo.SnowPacks.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
                {
                    i += 1;
                    sName = "SNOWPACK" + i.ToString();
                }
            }
            return sName;
        }

        /// <summary>
        /// First unused "UHn" among SWMM unit hydrograph groups. For example, with UH1 to UH3 taken
        /// it returns "UH4".
        /// </summary>
        public static string GetNextUHID()
        {
            string sName = "UH1";

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.UHGroups == null)
                return sName;
            else
            {
                int i = 1;
                while (pModelInfo.UHGroups.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
                {
                    i += 1;
                    sName = "UH" + i.ToString();
                }
            }
            return sName;
        }

        /// <summary>
        /// First unused "LIDn" among SWMM LID controls, with "LID1" when the model or list is
        /// missing.
        /// </summary>
        public static string GetNextLIDControlID()
        {
            string sName = "LID1";

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.LIDControls == null)
                return sName;
            else
            {
                int i = 1;
                while (pModelInfo.LIDControls.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
                {
                    i += 1;
                    sName = "LID" + i.ToString();
                }
            }
            return sName;
        }

        /// <summary>
        /// Water curves are matched on ID and SWMM curves on AssetId, both ignoring case. A missing
        /// model or list gives false.
        /// </summary>
        public static bool CurveExists(bool bIsWater, string sName)
        {
            if (bIsWater)
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null || pModelInfo.Curves == null)
                    return false;
                else return pModelInfo.Curves.Any(p => p.ID.ToUpper() == sName.ToUpper());
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null || pModelInfo.Curves == null)
                    return false;
                else return pModelInfo.Curves.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
            }
        }

        /// <summary>
        /// Only the SWMM model is searched, on AssetId ignoring case, and a missing model or list
        /// gives false. The sewer *Exists checks below follow the same rule, each over its own
        /// collection.
        /// </summary>
        public static bool TimeseriesExists(string sName)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.TimeSeries == null)
                return false;
            else return pModelInfo.TimeSeries.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// True when a SWMM transect's AssetId equals the name, ignoring case.
        /// </summary>
        public static bool TransectExists(string sName)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Transects == null)
                return false;
            else return pModelInfo.Transects.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// True when a SWMM street has this name, ignoring case.
        /// </summary>
        public static bool StreetExists(string sName)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Streets == null)
                return false;
            else return pModelInfo.Streets.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// True when a SWMM inlet has this name, ignoring case.
        /// </summary>
        public static bool InletExists(string sName)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Inlets == null)
                return false;
            else return pModelInfo.Inlets.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// True when a SWMM pollutant has this name, ignoring case.
        /// </summary>
        public static bool PollutantExists(string sName)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Pollutants == null)
                return false;
            else return pModelInfo.Pollutants.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// True when a SWMM land use has this name, ignoring case.
        /// </summary>
        public static bool LanduseExists(string sName)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Landuses == null)
                return false;
            else return pModelInfo.Landuses.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// True when a SWMM aquifer has this name, ignoring case.
        /// </summary>
        public static bool AquiferExists(string sName)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Aquifers == null)
                return false;
            else return pModelInfo.Aquifers.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// True when a SWMM snow pack has this name, ignoring case.
        /// </summary>
        public static bool SnowPackExists(string sName)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.SnowPacks == null)
                return false;
            else return pModelInfo.SnowPacks.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// True when a SWMM unit hydrograph group has this name, ignoring case.
        /// </summary>
        public static bool UHExists(string sName)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.UHGroups == null)
                return false;
            else return pModelInfo.UHGroups.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// True when a SWMM LID control has this name, ignoring case. It pairs with
        /// GetNextLIDControlID for naming new controls.
        /// </summary>
        public static bool LIDControlExists(string sName)
        {
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.LIDControls == null)
                return false;
            else return pModelInfo.LIDControls.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }
    }
}
