/*
 * Hooks the model tools into a Prism and Unity application and dispatches model commands to the
 * routines that carry them out. When Prism calls RegisterTypes, the module keeps the Unity
 * container, registers the model service, hands the container to BaseService, and subscribes two
 * static handlers to the service's event aggregator. After that, each published ModelCmdInfo goes
 * through RunModelCmd, which picks one editor, analysis or map routine by command type. The
 * utility methods read the current water or SWMM model info at call time. They produce the next
 * free default ID for a collection and report whether a name is already taken, comparing names
 * case-insensitively.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using System;
using System.Linq;
using Unity;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Core.Info;
using CyneTra.ModelModule.Block;
using CyneTra.Editor;
using CyneTra.Core.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using CyneTra.Core.Interface;
using CyneTra.Core.Events;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping.Events;
using System.Linq.Expressions;
using DevExpress.XtraCharts;
using CyneTra.ModelModule.Graph;
using CyneTra.ModelModule.Isolation;
using CyneTra.ModelModule.Control;
using System.Security.Cryptography;
using CyneTra.Core.SWMM;
using CyneTra.ModelModule.ValvePrioritization;


namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Static, so one running flag is shared by every module instance and can be read through
        /// IsModelRunning without an instance. It starts as false.
        /// </summary>
        private static bool m_bRunning = false;
        /// <summary>
        /// Set in RegisterTypes. It then feeds BaseService.Container and the named ModelService
        /// resolution.
        /// </summary>
        private IUnityContainer m_pContainer;

        /// <summary>
        /// Read-only, static view of m_bRunning for callers outside the module.
        /// </summary>
        public static Boolean IsModelRunning
        {
            get { return m_bRunning; }
        }

        /// <summary>
        /// Notifies the module that it should initialize. Once <see cref="RegisterTypes(IContainerRegistry)"/> is
        /// complete, the module is initialized.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Registers the <see cref="Type"/>s in the <see cref="IContainerRegistry"/> that will be made
        /// available to the entire application.
        /// </summary>
        /// <param name="containerRegistry">The container provider.</param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Must run first, because every later step in this method reads m_pContainer.
            m_pContainer = containerRegistry.GetContainer();

            // Maps IModelService to ModelService in the Prism registry, so other modules can
            // resolve the service through the interface.
            containerRegistry.Register<IModelService, ModelService>();

            // Assigned before the Resolve and GetInstance calls below, so the shared container is
            // in place before any model service is obtained.
            BaseService.Container = m_pContainer;
            ModelService pModelList = (ModelService)m_pContainer.Resolve(typeof(ModelService), "ModelService");
            // GetInstance can return null. In that case neither subscription is made, and this
            // module then receives no safety events or model commands.
            ModelService pService = ModelService.GetInstance();
            if (pService != null)
            {
                // SystemSafety receives every OnSystemSafetyEvent published on this aggregator.
                pService.EventAggregator.GetEvent<OnSystemSafetyEvent>().Subscribe(SystemSafety);
                // RunModelCmd is static and becomes the one entry point for OnModelCmdEvent
                // payloads.
                pService.EventAggregator.GetEvent<OnModelCmdEvent>().Subscribe(RunModelCmd);
            }
        }

        /// <summary>
        /// Notifies the module that the container has been finalized and that dependency resolution can occur safely.
        /// This method is primarily useful for registering view-based navigation targets.
        /// </summary>
        /// <param name="containerProvider"></param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        #region 运行模型
        /// <summary>
        /// 启动模型的各种功能
        /// </summary>
        /// <param name="pModelCmdInfo"></param>
        public static async void RunModelCmd(ModelCmdInfo pModelCmdInfo)
        {
            // The method is async void, so the publisher cannot await it. Exceptions from the
            // synchronous calls and from the awaited SilenceRunSimulation task end up in the catch
            // below instead of reaching the publisher.
            try
            {
                // A null command is ignored quietly rather than reported.
                if (pModelCmdInfo == null) return;

                // There is no default case. A command type not listed here is dropped without any
                // message.
                switch (pModelCmdInfo.ModelCmdType)
                {
                    // TWINSET_EDIT and TWINPARAM_WIZARD call the same editor with the same asset
                    // type and ID. The wizard case adds a trailing true argument.
                    case ModelCmdType.TWINSET_EDIT:
                        TwinSetEditor(pModelCmdInfo.AssetType, pModelCmdInfo.ID);
                        break;
                    case ModelCmdType.TWINPARAM_WIZARD:
                        TwinSetEditor(pModelCmdInfo.AssetType, pModelCmdInfo.ID, true);
                        break;
                    case ModelCmdType.TWIN_EDIT:
                        // The report is passed only when DataObject is a ReportInfo. Any other
                        // payload, null included, opens the twin editor with null.
                        if (pModelCmdInfo.DataObject != null && pModelCmdInfo.DataObject is ReportInfo)
                            TwinEditor(pModelCmdInfo.AssetType, (ReportInfo)pModelCmdInfo.DataObject);
                        else
                            TwinEditor(pModelCmdInfo.AssetType, null);
                        break;
                    case ModelCmdType.RANGE_REPORT:
                        RangeReport(pModelCmdInfo.AssetType);
                        break;
                    // The five table commands share one editor and differ only in the
                    // EditTableType value they pass.
                    case ModelCmdType.UDP_EDIT:
                        EditTable(EditTableType.UDP);
                        break;
                    case ModelCmdType.UVP_EDIT:
                        EditTable(EditTableType.UVP);
                        break;
                    case ModelCmdType.SP_EDIT:
                        EditTable(EditTableType.SP);
                        break;
                    case ModelCmdType.SPR_EDIT:
                        EditTable(EditTableType.SPR);
                        break;
                    case ModelCmdType.SPF_EDIT:
                        EditTable(EditTableType.SPF);
                        break;
                    case ModelCmdType.CLIMATOLOGY_EDIT:
                        EditClimatology();
                        break;
                    case ModelCmdType.INTERFACE_FILES:
                        EditInterfaceFiles();
                        break;
                    case ModelCmdType.TIME_EVENTS:
                        EditTimeEvents();
                        break;
                    case ModelCmdType.FIREFLOW_ZONE:
                        // A null or empty ID means create a new fire-flow zone. Otherwise the zone
                        // with that ID is edited, and CloneObject is passed along.
                        if (string.IsNullOrEmpty(pModelCmdInfo.ID))
                            CreateNewFireflowZone();
                        else
                            EditFireflowZone(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                        break;
                    case ModelCmdType.BATCH_RUN_FIREFLOW:
                        BatchRunFireflow();
                        break;
                    case ModelCmdType.WATERPATTERN_EDIT:
                        // Pattern editing passes the ID, the CloneObject flag and the Tag string
                        // unchanged.
                        EditPattern(pModelCmdInfo.ID, pModelCmdInfo.CloneObject, pModelCmdInfo.Tag);
                        break;
                    case ModelCmdType.WATERCURVE_EDIT:
                        {
                            // When the payload holds curve points as float[][], EditCurve is
                            // called with true, the points and the SubType. The ID it returns is
                            // written back into the command object's ID.
                            if (pModelCmdInfo.DataObject != null && pModelCmdInfo.DataObject is float[][])
                            {
                                pModelCmdInfo.ID = EditCurve(pModelCmdInfo.ID, true, (float[][])pModelCmdInfo.DataObject, pModelCmdInfo.SubType, pModelCmdInfo.Tag);
                            }
                            else
                            {
                                // Without point data, CloneObject, null points and a SubType of -1
                                // are passed instead, and the returned ID is not kept.
                                EditCurve(pModelCmdInfo.ID, pModelCmdInfo.CloneObject, null, -1, pModelCmdInfo.Tag);
                            }
                        }
                        break;
                    case ModelCmdType.WATERPUMPOP_EDIT:
                        {
                            // Same split as the curve case: float[][] points give a returned ID
                            // that is stored on the command, and any other payload edits by ID
                            // with -1 as the subtype.
                            if (pModelCmdInfo.DataObject != null && pModelCmdInfo.DataObject is float[][])
                            {
                                pModelCmdInfo.ID = EditPumpOpCurve(pModelCmdInfo.ID, true, (float[][])pModelCmdInfo.DataObject, pModelCmdInfo.SubType, pModelCmdInfo.Tag);
                            }
                            else
                            {
                                EditPumpOpCurve(pModelCmdInfo.ID, pModelCmdInfo.CloneObject, null, -1, pModelCmdInfo.Tag);
                            }
                        }
                        break;
                    case ModelCmdType.WATERTIMESERIES_EDIT:
                        // Time series editing takes the same ID, CloneObject and Tag trio as
                        // pattern editing.
                        EditTimeseries(pModelCmdInfo.ID, pModelCmdInfo.CloneObject, pModelCmdInfo.Tag);
                        break;
                    // Each SWMM object editor from here to LID controls takes only the ID and the
                    // CloneObject flag.
                    case ModelCmdType.SWMM_STREET_EDIT:
                        EditStreet(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                        break;
                    case ModelCmdType.SWMM_INLET_EDIT:
                        EditInlet(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                        break;
                    case ModelCmdType.SWMM_TRANSECT_EDIT:
                        EditTransect(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                        break;
                    case ModelCmdType.SWMM_POLLUTANT_EDIT:
                        EditPollutant(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                        break;
                    case ModelCmdType.SWMM_LANDUSE_EDIT:
                        EditLanduse(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                        break;
                    case ModelCmdType.SWMM_AQUIFER_EDIT:
                        EditAquifer(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                        break;
                    case ModelCmdType.SWMM_SNOWPACK_EDIT:
                        EditSnowPack(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                        break;
                    case ModelCmdType.SWMM_UH_EDIT:
                        EditUH(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                        break;
                    case ModelCmdType.SWMM_LIDCONTROL_EDIT:
                        EditLIDControl(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                        break;
                    // The design and analysis launchers in this run of cases take no arguments
                    // from the command.
                    case ModelCmdType.CONDUIT_CAPACITY:
                        LaunchConduitCapacity();
                        break;
                    case ModelCmdType.MTF_DESIGN:
                        LaunchTractiveForceDesign();
                        break;
                    case ModelCmdType.DESIGN_HGL:
                        LaunchDesignHGL();
                        break;
                    case ModelCmdType.RUN_SYSTEM_CURVE:
                        RunSystemCurve();
                        break;
                    case ModelCmdType.RUN_FF_CAP_CURVE:
                        RunFFCapacityCurve();
                        break;
                    case ModelCmdType.RUN_ISOLATION:
                        RunIsolation();
                        break;
                    case ModelCmdType.RUN_VALVE_PRIORITIZE:
                        RunValvePrioritization();
                        break;
                    // This is the only awaited call in the switch, so the method suspends here
                    // until the silent simulation task completes.
                    case ModelCmdType.SILENCE_SIMULATION:
                        await SilenceRunSimulation(pModelCmdInfo.DataObject);
                        break;
                    case ModelCmdType.RUN_SIMULFF:
                        RunSimultaneousFF();
                        break;
                    case ModelCmdType.RUN_GROUPFF:
                        RunGroupFF();
                        break;
                    case ModelCmdType.TEMPERATURE_MODEL:
                        // Temperature models follow the fire-flow rule: no ID creates a new one,
                        // and an ID edits that model.
                        if (string.IsNullOrEmpty(pModelCmdInfo.ID))
                            CyneTra.ModelModule.TemperatureModel.TemperatureUtl.CreateNewTemperatureModel();
                        else
                            CyneTra.ModelModule.TemperatureModel.TemperatureUtl.EditTemperatureModel(pModelCmdInfo.ID, pModelCmdInfo.CloneObject);
                        break;
                    case ModelCmdType.WATER_SWMM_OUTAGE:
                        RunSWMMOutage();
                        break;
                    case ModelCmdType.LAUNCH_2DMODEL:
                        // The third argument is true only when Tag equals "New" ignoring case. For
                        // example, "new" or "NEW" give true, while "New1" or a null Tag give
                        // false.
                        TwoDModelUtl.Launch2DModel(pModelCmdInfo.ID, pModelCmdInfo.CloneObject, string.Equals(pModelCmdInfo.Tag, "New", StringComparison.OrdinalIgnoreCase));
                        break;
                    case ModelCmdType.LAUNCH_2DGRAPH:
                        // The 2D graph and profile launchers receive the raw DataObject, whatever
                        // its type.
                        TwoDModelUtl.Launch2DGraph(pModelCmdInfo.DataObject);
                        break;
                    case ModelCmdType.LAUNCH_2DPROFILE:
                        TwoDModelUtl.Launch2DProfile(pModelCmdInfo.DataObject);
                        break;
                    case ModelCmdType.WATER_PIPE_BREAK_ANALYSIS:
                        RunPipeBreakAnalysis();
                        break;
                    case ModelCmdType.Simple_Control:
                        // The simple-control editor always gets an empty string as its third
                        // argument here.
                        EditSimpleControl(pModelCmdInfo.AssetType, pModelCmdInfo.ID, "");
                        break;
                    case ModelCmdType.Rule_Control:
                        EditRuleControl();
                        break;
                    case ModelCmdType.SWMM_REFLECT_INP:
                        RefectINPFile();
                        break;
                    case ModelCmdType.IMPORT_NETWORK_FROM_INP:
                        ImportDigitalTwinNetworkFile();
                        break;
                    case ModelCmdType.IMPORT_MULTIPLE_SCENARIOS:
                        ImportMultipleScenarios();
                        break;
                    case ModelCmdType.Export_Center:
                        LuanchExportCenter();
                        break;
                    case ModelCmdType.Export_Summary:
                        ExportExportSummaryToCsv();
                        break;
                    case ModelCmdType.POPULATE_CONNECTIVITY:
                        PopulateConnectivity();
                        break;
                    case ModelCmdType.Launch_Demand_Management:
                        LuanchDemandManagementAsync();
                        break;
                    case ModelCmdType.STORAGE_COMPENSATION:
                        RunStorageCompensation();
                        break;
                    case ModelCmdType.REFRESH_ASSET_GEOMETRY:
                        LuanchElevationManagement();
                        break;
                    case ModelCmdType.CALCULATE_INVERT:
                        LuanchCalculateInvert();
                        break;
                    case ModelCmdType.CALCULATE_GEOMETRY:
                        LuanchCalculateGeometry();
                        break;
                    case ModelCmdType.REFRESH_GEOMETRY_TO_TWIN:
                        // The registered asset type decides the variant: a water network uses the
                        // water geometry update, and anything else uses the SWMM one. An exception
                        // from this lookup is caught below.
                        if (AssetService.GetInstance().AssetRegInfo.IsWater())
                            UpdateGeometryToTwin();
                        else
                            UpdateSWMMGeometryToTwin();
                        break;
                    case ModelCmdType.REFRESH_MAP:
                        // REFRESH_MAP passes true and the command's AssetType. REDRAW_MAP below
                        // passes false and -1.
                        RedrawMapFromTwin(true, pModelCmdInfo.AssetType, false);
                        break;
                    case ModelCmdType.REDRAW_MAP:
                        RedrawMapFromTwin(false, -1, false);
                        break;
                    case ModelCmdType.CREATE_CONTOUR:
                        CreateContourMap();
                        break;
                    case ModelCmdType.WATER_NETWORK_EXTEND:
                        // The six network cleanup commands form three pairs (extend, snap, trim).
                        // The plain form passes false and the past-tense form passes true.
                        GISNetworkCleanup(GISNetworkCleanupCmd.eExtend, false);
                        break;
                    case ModelCmdType.WATER_NETWORK_EXTENDED:
                        GISNetworkCleanup(GISNetworkCleanupCmd.eExtend, true);
                        break;
                    case ModelCmdType.WATER_NETWORK_SNAP:
                        GISNetworkCleanup(GISNetworkCleanupCmd.eSnap, false);
                        break;
                    case ModelCmdType.WATER_NETWORK_SNAPPED:
                        GISNetworkCleanup(GISNetworkCleanupCmd.eSnap, true);
                        break;
                    case ModelCmdType.WATER_NETWORK_TRIM:
                        GISNetworkCleanup(GISNetworkCleanupCmd.eTrim, false);
                        break;
                    case ModelCmdType.WATER_NETWORK_TRIMED:
                        GISNetworkCleanup(GISNetworkCleanupCmd.eTrim, true);
                        break;
                    case ModelCmdType.WATER_SEARCH_PARALLEL_PIPE:
                        SearchParallelPipe();
                        break;
                    case ModelCmdType.WATER_DISCONNECTED_PIPE:
                        // Disconnected pipe and junction searches both choose between the water
                        // and SWMM routines by the registered asset type.
                        if (AssetService.GetInstance().AssetRegInfo.IsWater())
                        {
                            SearchDisconnetctedPipeAsync();
                        }
                        else
                        {
                            SearchSWMMDisconnetctedPipeAsync();
                        }
                        break;
                    case ModelCmdType.WATER_DISCONNECTED_JUNCTION:
                        if (AssetService.GetInstance().AssetRegInfo.IsWater())
                        {
                            SearchDisconnetctedJunctionAsync();
                        }
                        else
                        {
                            SearchSWMMDisconnetctedJunctionAsync();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Every failure ends as an error message with no rethrow, so the subscription
                // stays active for later commands.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.eError, null);
            }
        }
        #endregion

        #region Utility
        /// <summary>
        /// Returns PATTERN1 when no water model or pattern list is loaded. Otherwise it counts up
        /// from 1 until the name is unused. For example, with PATTERN1 and pattern2 present it
        /// tests PATTERN1 and PATTERN2, both taken, and returns PATTERN3. It fills the first gap:
        /// with only PATTERN2 present it returns PATTERN1.
        /// </summary>
        public static string GetNextPatternID()
        {
            string sName = "PATTERN1";
            WaterModelInfo pInfo = ModelService.GetInstance().ModelInfo;
            if (pInfo == null || pInfo.Patterns == null)
                return sName;

            int iIndex = 1;
            // IDs are compared after ToUpper on both sides, so names differing only in case count
            // as the same. Each pass scans the whole list again.
            while (pInfo.Patterns.Any(p => p.ID.ToUpper() == sName.ToUpper()))
            {
                ++iIndex;
                sName = $"PATTERN{iIndex}";
            }

            return sName;
        }

        /// <summary>
        /// bIsWater picks the model. Water patterns are matched on ID and SWMM patterns on AssetId.
        /// A missing model or list returns false, the same answer as an unused name.
        /// </summary>
        public static bool PatternExists(bool bIsWater, string sName)
        {
            if (bIsWater)
            {
                WaterModelInfo pInfo = ModelService.GetInstance().ModelInfo;
                if (pInfo == null || pInfo.Patterns == null)
                    return false;

                return pInfo.Patterns.Any(p => p.ID.ToUpper() == sName.ToUpper());
            }
            else
            {
                SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pInfo == null || pInfo.Patterns == null)
                    return false;

                return pInfo.Patterns.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
            }
        }

        /// <summary>
        /// Same counting scheme as GetNextPatternID, over the water model's curves with the CURVE
        /// prefix. SWMM curves are not consulted.
        /// </summary>
        public static string GetNextCurveID()
        {
            string sName = "CURVE1";
            WaterModelInfo pInfo = ModelService.GetInstance().ModelInfo;
            if (pInfo == null || pInfo.Curves == null)
                return sName;

            int iIndex = 1;
            while (pInfo.Curves.Any(p => p.ID.ToUpper() == sName.ToUpper()))
            {
                ++iIndex;
                sName = $"CURVE{iIndex}";
            }

            return sName;
        }

        /// <summary>
        /// The generators from here on read the SWMM model and match on AssetId. This one uses the
        /// TS prefix for time series, so it returns TS1 when none exist.
        /// </summary>
        public static string GetNextTimeSeriesID()
        {
            string sName = "TS1";
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.TimeSeries == null)
                return sName;

            int iIndex = 1;
            while (pInfo.TimeSeries.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
            {
                ++iIndex;
                sName = $"TS{iIndex}";
            }

            return sName;
        }

        /// <summary>
        /// Transects use the TRANSECT prefix. The result is TRANSECT1 when the model or list is
        /// absent.
        /// </summary>
        public static string GetNextTransectID()
        {
            string sName = "TRANSECT1";
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.Transects == null)
                return sName;

            int iIndex = 1;
            while (pInfo.Transects.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
            {
                ++iIndex;
                sName = $"TRANSECT{iIndex}";
            }

            return sName;
        }

        /// <summary>
        /// Streets use the STREET prefix. For example, with STREET1 and STREET3 present it returns
        /// STREET2.
        /// </summary>
        public static string GetNextStreetID()
        {
            string sName = "STREET1";
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.Streets == null)
                return sName;

            int iIndex = 1;
            while (pInfo.Streets.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
            {
                ++iIndex;
                sName = $"STREET{iIndex}";
            }

            return sName;
        }

        /// <summary>
        /// Inlets use the INLET prefix and follow the same rules as the other SWMM generators.
        /// </summary>
        public static string GetNextInletID()
        {
            string sName = "INLET1";
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.Inlets == null)
                return sName;

            int iIndex = 1;
            while (pInfo.Inlets.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
            {
                ++iIndex;
                sName = $"INLET{iIndex}";
            }

            return sName;
        }

        /// <summary>
        /// Pollutants use the POLLUTANT prefix and are matched case-insensitively on AssetId.
        /// </summary>
        public static string GetNextPollutantID()
        {
            string sName = "POLLUTANT1";
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.Pollutants == null)
                return sName;

            int iIndex = 1;
            while (pInfo.Pollutants.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
            {
                ++iIndex;
                sName = $"POLLUTANT{iIndex}";
            }

            return sName;
        }

        /// <summary>
        /// Land uses use the LANDUSE prefix. A null Landuses list returns LANDUSE1 without any
        /// scan.
        /// </summary>
        public static string GetNextLanduseID()
        {
            string sName = "LANDUSE1";
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.Landuses == null)
                return sName;

            int iIndex = 1;
            while (pInfo.Landuses.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
            {
                ++iIndex;
                sName = $"LANDUSE{iIndex}";
            }

            return sName;
        }

        /// <summary>
        /// Aquifers use the AQUIFER prefix and fill the lowest free number first.
        /// </summary>
        public static string GetNextAquiferID()
        {
            string sName = "AQUIFER1";
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.Aquifers == null)
                return sName;

            int iIndex = 1;
            while (pInfo.Aquifers.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
            {
                ++iIndex;
                sName = $"AQUIFER{iIndex}";
            }

            return sName;
        }

        /// <summary>
        /// Snow packs use the SNOWPACK prefix against the SnowPacks list.
        /// </summary>
        public static string GetNextSnowPackID()
        {
            string sName = "SNOWPACK1";
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.SnowPacks == null)
                return sName;

            int iIndex = 1;
            while (pInfo.SnowPacks.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
            {
                ++iIndex;
                sName = $"SNOWPACK{iIndex}";
            }

            return sName;
        }

        /// <summary>
        /// Unit hydrograph groups use the short UH prefix and are checked against UHGroups.
        /// </summary>
        public static string GetNextUHID()
        {
            string sName = "UH1";
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.UHGroups == null)
                return sName;

            int iIndex = 1;
            while (pInfo.UHGroups.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
            {
                ++iIndex;
                sName = $"UH{iIndex}";
            }

            return sName;
        }

        /// <summary>
        /// LID controls use the LID prefix, not the collection name, and are checked against
        /// LIDControls.
        /// </summary>
        public static string GetNextLIDControlID()
        {
            string sName = "LID1";
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.LIDControls == null)
                return sName;

            int iIndex = 1;
            while (pInfo.LIDControls.Any(p => p.AssetId.ToUpper() == sName.ToUpper()))
            {
                ++iIndex;
                sName = $"LID{iIndex}";
            }

            return sName;
        }

        /// <summary>
        /// The curve check can look at either model, but GetNextCurveID reads only the water model.
        /// A name it produces can therefore still collide with a SWMM curve, and only this method
        /// with bIsWater false detects that.
        /// </summary>
        public static bool CurveExists(bool bIsWater, string sName)
        {
            if (bIsWater)
            {
                WaterModelInfo pInfo = ModelService.GetInstance().ModelInfo;
                if (pInfo == null || pInfo.Curves == null)
                    return false;

                return pInfo.Curves.Any(p => p.ID.ToUpper() == sName.ToUpper());
            }
            else
            {
                SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pInfo == null || pInfo.Curves == null)
                    return false;

                return pInfo.Curves.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
            }
        }

        /// <summary>
        /// The SWMM-only existence checks from here on share one rule. They return false when no
        /// SWMM model or list is loaded, and otherwise match sName against AssetId ignoring case.
        /// </summary>
        public static bool TimeseriesExists(string sName)
        {
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.TimeSeries == null)
                return false;

            return pInfo.TimeSeries.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// Pairs with GetNextTransectID and uses the same collection and comparison.
        /// </summary>
        public static bool TransectExists(string sName)
        {
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.Transects == null)
                return false;

            return pInfo.Transects.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// Pairs with GetNextStreetID and searches the Streets list.
        /// </summary>
        public static bool StreetExists(string sName)
        {
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.Streets == null)
                return false;

            return pInfo.Streets.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// Pairs with GetNextInletID and searches the Inlets list.
        /// </summary>
        public static bool InletExists(string sName)
        {
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.Inlets == null)
                return false;

            return pInfo.Inlets.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// Pairs with GetNextPollutantID and searches the Pollutants list.
        /// </summary>
        public static bool PollutantExists(string sName)
        {
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.Pollutants == null)
                return false;

            return pInfo.Pollutants.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// Pairs with GetNextLanduseID and searches the Landuses list.
        /// </summary>
        public static bool LanduseExists(string sName)
        {
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.Landuses == null)
                return false;

            return pInfo.Landuses.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// Pairs with GetNextAquiferID and searches the Aquifers list.
        /// </summary>
        public static bool AquiferExists(string sName)
        {
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.Aquifers == null)
                return false;

            return pInfo.Aquifers.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// Pairs with GetNextSnowPackID and searches the SnowPacks list.
        /// </summary>
        public static bool SnowPackExists(string sName)
        {
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.SnowPacks == null)
                return false;

            return pInfo.SnowPacks.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// Pairs with GetNextUHID and searches UHGroups.
        /// </summary>
        public static bool UHExists(string sName)
        {
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.UHGroups == null)
                return false;

            return pInfo.UHGroups.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }

        /// <summary>
        /// Pairs with GetNextLIDControlID and searches LIDControls. As with the others, a missing
        /// model reads as not found.
        /// </summary>
        public static bool LIDControlExists(string sName)
        {
            SWMMModelInfo pInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pInfo == null || pInfo.LIDControls == null)
                return false;

            return pInfo.LIDControls.Any(p => p.AssetId.ToUpper() == sName.ToUpper());
        }
        #endregion
    }
}
