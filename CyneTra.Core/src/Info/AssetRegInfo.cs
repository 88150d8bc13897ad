namespace CyneTra.Core.Info
{
    public class AssetRegInfo
    {
        /// <summary>
        /// risk matrices
        /// </summary>
        public System.Collections.Generic.List<CyneTra.Core.Risk.RiskMatrix> RiskMatrices;

        public CyneTra.Core.Common.AssetCategory AssetCategory { get; set; } // asset category, Water/Sewer
        public WaterDefaultAssetRecord WaterDefaultAssetRecord { get; set; } // default record for all water GIS features
        public SewerDefaultAssetRecord SewerDefaultAssetRecord { get; set; } // default record for all sewer GIS features
        public int ModelType { get; set; } // model type, standard or operational importer
        public string ModelPath { get; set; } // Model Path
        public string ActiveScenario { get; set; } // Active Scenario Name

        /// <summary>
        /// returns the graph parameter for the active asset type
        /// </summary>
        /// <returns></returns>
        public string GetActiveGraphParameter(int nAssetType)
        {
            // bIncludeSubcatchment is true here, so a sewer Subcatchment reads the node graph
            // parameter. Outlets, weirs and the other non-node types read the link graph. Water
            // ignores the flag.
            if (IsNode(nAssetType, true)) return ActiveNodeGraph;
            else return ActiveLinkGraph;
        }

        /// <summary>
        /// Sets the active graph parameter for a given asset
        /// </summary>
        /// <param name="nAssetType">  </param>
        /// <param name="sParameter">  </param>
        public void SetActiveGraphParameter(int nAssetType, string sParameter)
        {
            // This uses the same split as GetActiveGraphParameter, so a value set for a
            // Subcatchment is read back through ActiveNodeGraph.
            if (IsNode(nAssetType, true)) ActiveNodeGraph = sParameter;
            else ActiveLinkGraph = sParameter;
        }
        /// <summary>
        /// Returns the Surge graph parameter for the active asset type
        /// </summary>
        /// <returns></returns>
        public string GetActiveSurgeGraphParameter(int nAssetType)
        {
            if (IsNode(nAssetType, true)) return ActiveNodeSurgeGraph;
            else return ActiveLinkSurgeGraph;
        }
        /// <summary>
        /// Sets the active Surge graph parameter for a given asset
        /// </summary>
        /// <param name="nAssetType">  </param>
        /// <param name="sParameter">  </param>
        public void SetActiveSurgeGraphParameter(int nAssetType, string sParameter)
        {
            if (IsNode(nAssetType, true)) ActiveNodeSurgeGraph = sParameter;
            else ActiveLinkSurgeGraph = sParameter;
        }

        // layers and fields used by the elevation, building and invert tools
        public string ElevationLayer { get; set; }
        public string BuildingLayer { get; set; }
        public string PipeSlopeField { get; set; }
        public string InvertTraceID { get; set; }

        /// <summary>
        /// rehab cost calculation method of the active asset type
        /// </summary>
        public int DefaultRehabCostMethod
        {
            get
            {
                // Unlike the graph accessors, this passes false, so a Subcatchment counts as a
                // link here and uses RehabCostCalculationMethod. A water junction, tank or
                // reservoir uses the manhole method.
                if (IsNode(GetActiveAssetType(), false)) return ManholeRehabCostCalculationMethod;
                else return RehabCostCalculationMethod;
            }
            set
            {
                // The setter routes with the same test as the getter, so a value written while one
                // asset type is active is read back only while a type of the same node or link
                // kind is active.
                if (IsNode(GetActiveAssetType(), false)) ManholeRehabCostCalculationMethod = value;
                else RehabCostCalculationMethod = value;
            }
        }

        // media locations
        public string VideoLocation { get; set; }
        public string AIVideoLocation { get; set; }
        public string ImageLocation { get; set; }

        // isolation settings
        public string IsolationValveLayer { get; set; }
        public string IsolationClosablePipes { get; set; }
        public string IsolationCustomerLayer { get; set; }
        public double IsolationCustomerSearchDistance { get; set; }
        public string IsolationLateralLayer { get; set; }
        public string IsolationPipeIDField { get; set; }
        public bool IsolationApplyPipeSelection { get; set; }
        public string IsolationValveSizeFld { get; set; }
        public string IsolationCustomerCatFld { get; set; }

        // break consequence settings
        public bool RunBreakConsequence { get; set; }
        public string RunBreakSelectionID { get; set; }
        public bool RunSystemSafty { get; set; }

        // analysis information
        public OutageInfo OutageInfo { get; set; }
        public SWMMOutageInfo SWMMOutageInfo { get; set; }
        public EarthquakeInfo EarthquakeInfo { get; set; }
        public IsolationInfo IsolationInfo { get; set; }
        public PipeBreakAnalysisInfo PipeBreakAnalysisInfo { get; set; }

        // editing settings
        public bool EditAutoLength { get; set; }
        public double EditSelectionBuffer { get; set; }

        // risk project settings
        public CyneTra.Core.Rehab.ProjectGroupingMethod ProjectGroupingMethod { get; set; }
        public int ProjectSizingMethod { get; set; }
        public double ProjectMaxBudget { get; set; }
        public double ProjectMaxLength { get; set; }
        public CyneTra.Core.Common.RiskLevel ProjectMaxRiskLeve { get; set; }
        public int ProjectMaxTracingLinks { get; set; }
        public double ProjectMaxSearchDistance { get; set; }
        public bool ProjectNormalizeRisk { get; set; }

        // others
        public string ContourMapField { get; set; }
        public string RainfallGridLayer { get; set; }
        public string RainfallIDField { get; set; }
        public CyneTra.Core.Rehab.LCCAInfo LCCAInfo { get; set; }
        public CyneTra.Core.Risk.FailurePredictionInfo FailurePredictionInfo { get; set; }
        public MapDisplayInfo MapDisplayInfo { get; set; }
        public AssetMapDisplayInfo AssetMapDisplayInfo { get; set; }
        public FloodViewerNetworkOverlayInfo FloodViewerNetworkOverlayInfo { get; set; }
        public ImportSettings ImportSettings { get; set; }
        public NetworkImportSettings NetworkImportSettings { get; set; }
        public SubcatchmentToolInfo SubcatchToolInfo { get; set; }
        public FloodModelingInfo FloodModelingInfo { get; set; }
        public CyneTra.Core.Calibration.ScatterPlotInfo ScatterPlotInfo { get; set; }
        public CyneTra.Core.Calibration.SWMMScatterInfo SWMMScatterInfo { get; set; }
        public SkeletonizerInfo SkeletonizerInfo { get; set; }
        public bool Agent { get; set; } = false;

        /// <summary>
        ///  returns the active time step
        /// </summary>
        public int ActiveTimeStep { get; set; } = 0;

        /// <summary>
        /// returns the active node graph parameter,  it must be an valid report property parameter
        /// </summary>
        public string ActiveNodeGraph { get; set; } = "";
        /// <summary>
        /// returns the active link graph parameter,  it must be an valid report property parameter
        /// </summary>
        public string ActiveLinkGraph { get; set; } = "";
        /// <summary>
        /// Didsables inforamtion table popup triggered by any modifications
        /// </summary>
        /// <remarks> this parameter is not a part of the project file and will not be saved</remarks>
        public bool InforTableEnable { get; set; } = false;
        /// <summary>
        /// Defines the fields to be viewed on the data browser tab
        /// </summary>
        public bool[] PropertyVisible = new bool[20];

        /// <summary>
        /// unit information
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public UnitInfo[] WaterUnitInfos { get; set; } = null;
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public UnitInfo[] SWMMUnitInfos { get; set; } = null;

        /// <summary>
        /// Grows by one each time the registration is saved, so readers keyed on it notice edits
        /// made in place and saved.
        /// </summary>
        [Newtonsoft.Json.JsonIgnoreAttribute]
        public long ContextRevision { get; private set; }

        /// <summary>
        /// Surge graph entries
        /// </summary>

        public string ActiveNodeSurgeGraph { get; set; } = "";
        public string ActiveLinkSurgeGraph { get; set; } = "";
        /// <summary>
        /// the active data browser tab
        /// </summary>
        public int ActiveDataTab { get; set; } = 0;

        /// <summary>
        /// the active property page
        /// </summary>
        public int ActivePropertyTab { get; set; } = 0;
        /// <summary>
        /// the active Surge graph property page
        /// </summary>
        public int ActiveSurgeTab { get; set; } = 0;

        /// <summary>
        /// // the active MSX property page
        /// </summary>
        public int ActiveMSXTab { get; set; } = 0;
        /// <summary>
        /// the active property page asset type
        /// </summary>
        public int ActivePropertyAssetType { get; set; } = 0;
        /// <summary>
        /// the active property page asset ID
        /// </summary>
        public string ActivePropertyAssetID { get; set; } = "";
        /// <summary>
        /// the active asset creation mode
        /// </summary>
        public bool ActiveATTab { get; set; } = false;

        /// <summary>
        /// Set the offset value of invert to rim elevation for importer from other sources
        /// </summary>

        public double InvertOffset { get; set; } = 5;

        /// <summary>
        /// compensated storage information
        /// </summary>
        public CompensatedStorageInfo CompensatedStorageInfo { get; set; } = null;

        /// <summary>
        /// the information for graph lengend's label
        /// </summary>
        public GraphLegendLabelField GraphLegendLabelField { get; set; } = CyneTra.Core.Info.GraphLegendLabelField.ID;

        /// <summary>
        /// time lavel option for graph
        /// </summary>
        public TimeLabelOption GraphTimeLabel = TimeLabelOption.ElapsedTime;

        /// <summary>
        /// Show ground line in profile
        /// </summary>
        public bool ShowProfileGround { get; set; } = false;
        /// <summary>
        /// Show defect
        /// </summary>
        public bool ShowProfileDefect { get; set; } = false;
        /// <summary>
        /// Show defect label
        /// </summary>
        public bool ShowProfileDefectLabel { get; set; } = false;
        /// <summary>
        /// Show profile hgl/water depth label
        /// </summary>
        public bool ShowProfileHGLWaterDepth { get; set; } = true;
        /// <summary>
        /// Show profile dual drainage
        /// </summary>
        public bool ShowProfileDualDrainage { get; set; } = false;
        /// <summary>
        /// Show profile surface water line
        /// </summary>
        public bool ShowProfileSurfaceWater { get; set; } = false;

        /// <summary>
        /// Show the 1D model in profiles, and snap SCADA data to the output time range in graphs
        /// (the project defaults of the graph options)
        /// </summary>
        public bool ShowProfile1D { get; set; } = true;
        public bool GraphSnapSCADA { get; set; } = false;

        /// <summary>
        /// How many assets a multiple-asset graph shows at most
        /// </summary>
        public int GraphMaxAsset { get; set; } = 20;

        /// <summary>
        /// Whether asset ID searches match case
        /// </summary>
        public bool SearchMatchCase { get; set; } = false;

        /// <summary>
        /// How far along a pipe a video or image position is searched (ft or m)
        /// </summary>
        public double VideoSearchDistance { get; set; } = 10;

        /// <summary>
        /// The folder, the saved selection and whether every time step is written, as last used by
        /// the CSV output export
        /// </summary>
        public string CSVExportLocation { get; set; }
        public string CSVExportSelection { get; set; }
        public bool CSVExportAllTimeStep { get; set; } = false;

        /// <summary>
        /// default building height
        /// </summary>
        public double BuildingHeight { get; set; } = 10;

        /// <summary>
        /// Show preferred pump curve for all pumps
        /// </summary>
        public bool PumpShowPrefer { get; set; } = false;
        /// <summary>
        /// Show allowed pump curve for all pumps
        /// </summary>
        public bool PumpShowAllow { get; set; } = false;
        /// <summary>
        /// minimum pump speed
        /// </summary>
        public double PumpMinSpeed { get; set; } = 0.8;
        /// <summary>
        /// maximum pump speed
        /// </summary>
        public double PumpMaxSpeed { get; set; } = 1.2;
        /// <summary>
        /// Show scatter plot
        /// </summary>
        public bool PumpScatterPlot { get; set; } = false;

        /// <summary>
        /// dummy constant slope for all pipes
        /// </summary>
        public double ConstantPipeSlope { get; set; } = 0.001;


        /// <summary>
        /// inverted slope from
        /// </summary>
        public string InvertSlopeFromID { get; set; } = "";

        /// <summary>
        /// inverted slope to
        /// </summary>
        public string InvertSlopeToID { get; set; } = "";

        /// <summary>
        /// inverted slope option
        /// </summary>
        public int InvertSlopeOption { get; set; } = 0;

        /// <summary>
        /// last drop
        /// </summary>
        public double InvertDrop { get; set; } = 0.1;

        /// <summary>
        /// trace filled invert by flow or slop
        /// </summary>
        public int InvertTraceOption { get; set; } = 0;
        /// <summary>
        /// Calculate rim muster and override?
        /// </summary>
        public bool InvertCalculateRimElv { get; set; } = false;
        /// <summary>
        /// Overwite it
        /// </summary>
        public bool InvertCalculateOverwrite { get; set; } = false;
        /// <summary>
        /// Calculate lowest pipe invert master or all?
        /// </summary>
        public bool InvertCalculateLowestPipeInvert { get; set; } = false;

        /// <summary>
        /// transect ID
        /// </summary>
        public string TransectID { get; set; } = "";
        /// <summary>
        /// number of transect stations
        /// </summary>
        public int TransectStation { get; set; } = 20;
        /// <summary>
        /// number of transect lines
        /// </summary>
        public int TransectLines { get; set; } = 5;
        /// <summary>
        /// length of trasect
        /// </summary>
        public double TransectLength { get; set; } = 100;

        /// <summary>
        /// storage curve ID
        /// </summary>
        public string StroageCurveID { get; set; } = "";
        /// <summary>
        /// number of storage curve points
        /// </summary>
        public int StroageCurvePoints { get; set; } = 10;

        /// <summary>
        /// maximum depth difference allowed
        /// </summary>
        public double MaxDD { get; set; } = 0.7;

        /// <summary>
        /// conduit capacity
        /// </summary>
        public System.Collections.Generic.List<CyneTra.Editor.SWMM.ConduitCapacity> ConduitCapacities { get; set; } = null;

        /// <summary>
        /// maximum HGL
        /// </summary>
        public double MaxHGL { get; set; } = 2;

        /// <summary>
        /// active MSX Model
        /// </summary>
        public string MSXActiveModel { get; set; } = "";

        /// <summary>
        /// User specified reporting time range
        /// </summary>
        public bool SummaryRange { get; set; } = false;

        /// <summary>
        /// Start summary time in minutes
        /// </summary>
        public int SummaryStartTime { get; set; } = -1;

        /// <summary>
        /// End summary time in minute
        /// </summary>
        public int SummaryEndTime { get; set; } = -1;

        /// <summary>
        /// active asset type for water
        /// </summary>
        public int WaterActiveAssetType { get; set; } = (int)CyneTra.Core.Common.WaterAssetType.Pipe;
        /// <summary>
        /// active asset type for sewer
        /// </summary>
        public int SewerActiveAssetType { get; set; } = (int)CyneTra.Core.Common.SewerAssetType.Conduit;

        //
        // rehab, risk and LCC analysis settings are all in this class

        //databse version
        public int DatabaseVersion = 5;

        public int LOFDataSource = 0;
        public int RiskCaculationMethod = 1;
        public int RehabCostCalculationMethod = 1;
        public int ManholeRehabCostCalculationMethod = 0;
        public int RiskMatrixType = 0;
        /// <summary>
        /// For each scale, the four dividers rise from very low to very high, 0.1 &lt; 0.2 &lt; 0.8
        /// &lt; 0.9 by default.
        /// </summary>
        public double LOFVeryLowDivider = 0.1;
        public double LOFLowDivider = 0.2;
        public double LOFHighDivider = 0.8;
        public double LOFVeryHighDivider = 0.9;
        public bool LOFUsePeakValue = false;

        /// <summary>
        /// These rise in the same order as the LOF dividers.
        /// </summary>
        public double COFVeryLowDivider = 0.1;
        public double COFLowDivider = 0.2;
        public double COFHighDivider = 0.8;
        public double COFVeryHighDivider = 0.9;
        public bool COFUsePeakValue = false;

        public bool ApplyRiskWeighting = false;
        /// <summary>
        /// The two weightings default to halves that add up to 1 (0.5 + 0.5).
        /// </summary>
        public double LOFTotalWeighting = 0.5;
        public double COFTotalWeighting = 0.5;

        /// <summary>
        /// The categories rise 0.05 &lt; 0.1 &lt; 0.2 &lt; 0.5. These properties are virtual, so
        /// subclasses can supply other values.
        /// </summary>
        public virtual double RiskCategory1 { get; set; } = 0.05;
        public virtual double RiskCategory2 { get; set; } = 0.1;
        public virtual double RiskCategory3 { get; set; } = 0.2;
        public virtual double RiskCategory4 { get; set; } = 0.5;
        public bool RiskRatingUseAbsoluteValues = false;
        /// <summary>
        /// The breakers fall 95 &gt; 80 &gt; 60 &gt; 30, the reverse order of the RiskCategory
        /// values above.
        /// </summary>
        public virtual double RiskBreaker1 { get; set; } = 95;
        public virtual double RiskBreaker2 { get; set; } = 80;
        public virtual double RiskBreaker3 { get; set; } = 60;
        public virtual double RiskBreaker4 { get; set; } = 30;
        public bool DisplayWeightedLOFCOF { get; set; } = true;
        /// <summary>
        /// Taken from the clock when the object is built. A loaded project replaces it with the
        /// year that was saved.
        /// </summary>
        public int ReferenceYear = System.DateTime.Now.Year;
        public AssetUnitType DefaultAssetUnitType = AssetUnitType.US;
        public CyneTra.Core.Common.PredictionHorizon PredictionHorizon { get; set; } = CyneTra.Core.Common.PredictionHorizon.TenYears;

        public bool UseInspectionVideoPath { get; set; } = true;
        public System.Collections.Generic.List<string> HoloViewDefectScoreColors { get; set; } = null;
        public HoloViewOptions HoloViewOptions { get; set; } = new HoloViewOptions();
        public bool FullMediaPath { get; set; } = false;
        public bool ShowVideoMapLocation { get; set; } = false;
        public bool OverwriteExistingScore { get; set; } = true;
        public bool DeactivateOldInspRec { get; set; } = true;
        public bool DeactivateUsePipeSegRef { get; set; } = false;
        public double DeactivateBuffer { get; set; } = 10;
        public double DefectBufferDistance { get; set; } = 1;
        public double DefaultConnectionLength { get; set; } = 30;
        public string ManholeCodes { get; set; } = "AMH,MH";

        public string AssetDataPath { get; set; } = "";
        public bool AssetDataLock { get; set; } = false;
        public bool ProjectLog { get; set; } = false;

        public double FaultViewMinDefect { get; set; } = 30;
        /// <summary>
        /// Default of 20, used together with the 30 minimum above.
        /// </summary>
        public int FaultViewStep { get; set; } = 20;
        public bool FaultViewShowBackground { get; set; } = true;

        /// <summary>
        /// Field mapping information for inspection job QA/QC
        /// </summary>
        public System.Collections.Generic.List<FieldDisplayInfo> PipeInspFldInfos { get; set; } = null;
        public System.Collections.Generic.List<FieldDisplayInfo> ManholeInspFldInfos { get; set; } = null;

        /// <summary>
        /// Inspection format
        /// </summary>
        public CyneTra.Core.Survey.InspectionFormat InspectionFormat { get; set; } = CyneTra.Core.Survey.InspectionFormat.NASCCO;


        // Water leak detection settings
        public ValveIsolationMethod IsolationMethod { get; set; } = ValveIsolationMethod.SystemValve;
        public string IsolationValveIDFld { get; set; } = "";
        public string IsolationValveWhereClause { get; set; } = "";
        public string IsolationClosedValveClause { get; set; } = "";
        public CustomerSelectMethod IsolationCustomerSelectMethod { get; set; } = CustomerSelectMethod.WithinDistance;
        public double IsolationValveSizeCutoff { get; set; } = 12;
        public bool IsolationCustomerCat { get; set; } = false;
        public int IsolationCustomerCatMethod { get; set; } = 0; // 0: By Pipe Diameter, 1: By Valve Size
        public string IsolationTransmSel { get; set; } = "";
        public string IsolationTargetSel { get; set; } = "";
        public IsolationBased IsolationBasedOn { get; set; } = IsolationBased.DigitalTwin;

        // non-deteministic analysis
        public bool NDAAddToSelection { get; set; } = false;
        public int NDAMaxErrors { get; set; } = 500;

        // pipe break analysis
        public CyneTra.Core.Water.ResilienceTarget RunBreakTarget { get; set; } = CyneTra.Core.Water.ResilienceTarget.Pipes;
        public string RunBreakValveLayer { get; set; } = "";
        public string RunBreakValveIDFld { get; set; } = "";

        // Water Operational importer settings
        public WaterRunType WaterRunType { get; set; } = WaterRunType.Standard;
        public bool WaterBlankDisconnect { get; set; } = true;
        public bool RegenerateInput { get; set; } = true;
        /// <summary>
        /// Defaults to false.
        /// </summary>
        public bool TraceFlowBased { get; set; } = false;
        public bool TraceActiveOnly { get; set; } = false;
        public double LengthScale { get; set; } = 1;
        public double AreaScale { get; set; } = 1;

        // editing settings
        public bool EditAutoLink { get; set; } = true;
        public double EditConnectivityBuffer { get; set; } = 0.01;
        public double EditMergeDist { get; set; } = 0.1;
        public double EditValveLatDist { get; set; } = 0.1;
        public bool EditMultiSel { get; set; } = false;

        public bool AutoSimplify { get; set; } = false;
        public double SimplifyTol { get; set; } = 5;

        // scenario settings
        public bool ScenarioAutoMapRedraw { get; set; } = true;
        public bool ScenarioPreserveGeodata { get; set; } = true;
        public bool ScenarioRemoveNoExisting { get; set; } = false;
        public bool ScenarioHideInactive { get; set; } = false;

        // Map display settings
        public bool MapDisplayAutoRefresh { get; set; } = false;

        //numerical precision setting for output
        public int FlowPrecision { get; set; } = 2;
        public int OutputPrecision { get; set; } = 2; // for reports
        public int MSXPrecision { get; set; } = 3;

        /// <summary>
        /// Default rainfall data source, not necessary a valid layer or file name during setup
        /// </summary>
        public string RainfallDatasource { get; set; } = "";

        /// <summary>
        /// Insert link junction utilty to the junction layre
        /// </summary>
        public bool InsertLinkJnt { get; set; } = true;

        /// <summary>
        /// Peaking factor information
        /// </summary>
        public PeakingFactorInfo PeakingFactorInfo { get; set; } = null;

        /// <summary>
        /// user defined function active zone
        /// </summary>
        public string UDFActiveZone { get; set; } = "";
        /// <summary>
        /// user defined function active sequence
        /// </summary>
        public string UDFActiveSeq { get; set; } = "";

        /// <summary>
        /// logo image for one page report
        /// </summary>
        public string LogoImage { get; set; } = "";

        /// <summary>
        /// one page report settings
        /// </summary>
        public OnePageInfo OnePageInfo { get; set; } = new OnePageInfo();

        /// <summary>
        /// use unit as part of the header
        /// </summary>
        public bool DisplayUnit { get; set; } = true;

        /// <summary>
        /// Demand Categories
        /// </summary>
        public int DemandCats { get; set; } = 2;

        #region  Layer Mapping information

        /// <summary>
        /// These lengths are the number of asset types in each category (6 water, 11 sewer). The
        /// types are used directly as indices throughout.
        /// </summary>
        private LayerMappingInfo[] m_pWaterMappingInfo = new LayerMappingInfo[6];
        private LayerMappingInfo[] m_pSewerMappingInfo = new LayerMappingInfo[11];

        #endregion
        #region Active Asset analysis settings
        /// <summary>
        /// These are indexed by asset type and then by (int)AssetNameType. They are public fields,
        /// so they are serialized as two-dimensional arrays.
        /// </summary>
        public string[,] m_WaterActiveAssetAnalysis = new string[8, 10];
        public string[,] m_SewerActiveAssetAnalysis = new string[13, 10];

        #endregion

        #region Field mapping

        /// <summary>
        /// These have one list per asset type, and each list is null until SetFieldDisplayInfo
        /// stores one.
        /// </summary>
        private System.Collections.Generic.List<FieldDisplayInfo>[] m_pWaterFldDspInfo = new System.Collections.Generic.List<FieldDisplayInfo>[6];
        private System.Collections.Generic.List<FieldDisplayInfo>[] m_pSewerFldDspInfo = new System.Collections.Generic.List<FieldDisplayInfo>[11];

        #endregion

        #region category list

        /// <summary>
        /// This is longer than the six water asset types. It is indexed by category, and slot 6 and
        /// DemandSite are addressed by number.
        /// </summary>
        private bool[] m_bWaterCategaryVisible = new bool[12];
        #endregion

        #region UDF

        /// <summary>
        /// UDF Options
        /// </summary>
        public CyneTra.Core.UDF.UDFOptions UDFOptions { get; set; } // UDF Options

        /// <summary>
        /// 2D settings
        /// </summary>
        public TwoDSetting TwoDSetting { get; set; }= null;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public AssetRegInfo()
        {
            // Water is the starting category. The lookups further down all switch on this value,
            // and a loaded file replaces it.
            AssetCategory = CyneTra.Core.Common.AssetCategory.Water;
            // create water mapping
            // Junction
            m_pWaterMappingInfo[0] = new LayerMappingInfo();
            m_pWaterMappingInfo[0].assetType = 0;
            m_pWaterMappingInfo[0].LayerName = "wFitting";
            m_pWaterMappingInfo[0].IDField = "FacilityID";

            // tank
            m_pWaterMappingInfo[1] = new LayerMappingInfo();
            m_pWaterMappingInfo[1].assetType = 1;
            m_pWaterMappingInfo[1].LayerName = "wTank";
            m_pWaterMappingInfo[1].IDField = "FacilityID";

            // reservoir
            m_pWaterMappingInfo[2] = new LayerMappingInfo();
            m_pWaterMappingInfo[2].assetType = 2;
            m_pWaterMappingInfo[2].LayerName = "wClearWell";
            m_pWaterMappingInfo[2].IDField = "FacilityID";


            // pump
            m_pWaterMappingInfo[3] = new LayerMappingInfo();
            m_pWaterMappingInfo[3].assetType = 3;
            m_pWaterMappingInfo[3].LayerName = "wPump";
            m_pWaterMappingInfo[3].IDField = "FacilityID";

            // valve
            m_pWaterMappingInfo[4] = new LayerMappingInfo();
            m_pWaterMappingInfo[4].assetType = 4;
            m_pWaterMappingInfo[4].LayerName = "wControlValve";
            m_pWaterMappingInfo[4].IDField = "FacilityID";

            // pipe
            m_pWaterMappingInfo[5] = new LayerMappingInfo();
            m_pWaterMappingInfo[5].assetType = 5;
            m_pWaterMappingInfo[5].LayerName = "wPressurizedMain";
            m_pWaterMappingInfo[5].IDField = "FacilityID";
            m_pWaterMappingInfo[5].FromIDField = "FromStructureID";
            m_pWaterMappingInfo[5].ToIDField = "ToStructureID";


            // create sewer mapping
            // manhole
            m_pSewerMappingInfo[0] = new LayerMappingInfo();
            m_pSewerMappingInfo[0].assetType = 0;
            m_pSewerMappingInfo[0].LayerName = "ssManhole";
            m_pSewerMappingInfo[0].IDField = "FacilityID";

            // outfall
            m_pSewerMappingInfo[1] = new LayerMappingInfo();
            m_pSewerMappingInfo[1].assetType = 1;
            m_pSewerMappingInfo[1].LayerName = "ssNetworkStructure";
            m_pSewerMappingInfo[1].IDField = "FacilityID";

            // divider
            m_pSewerMappingInfo[2] = new LayerMappingInfo();
            m_pSewerMappingInfo[2].assetType = 2;
            m_pSewerMappingInfo[2].LayerName = "ssNetworkStructure";
            m_pSewerMappingInfo[2].IDField = "FacilityID";

            // storage
            m_pSewerMappingInfo[3] = new LayerMappingInfo();
            m_pSewerMappingInfo[3].assetType = 3;
            m_pSewerMappingInfo[3].LayerName = "ssNetworkStructure";
            m_pSewerMappingInfo[3].IDField = "FacilityID";


            // pump
            m_pSewerMappingInfo[4] = new LayerMappingInfo();
            m_pSewerMappingInfo[4].assetType = 4;
            m_pSewerMappingInfo[4].LayerName = "ssPump";
            m_pSewerMappingInfo[4].IDField = "FacilityID";

            // orifice
            m_pSewerMappingInfo[5] = new LayerMappingInfo();
            m_pSewerMappingInfo[5].assetType = 5;
            m_pSewerMappingInfo[5].LayerName = "ssGravityMain";
            m_pSewerMappingInfo[5].IDField = "FacilityID";

            // weir
            m_pSewerMappingInfo[6] = new LayerMappingInfo();
            m_pSewerMappingInfo[6].assetType = 6;
            m_pSewerMappingInfo[6].LayerName = "ssGravityMain";
            m_pSewerMappingInfo[6].IDField = "FacilityID";

            // outlet
            m_pSewerMappingInfo[7] = new LayerMappingInfo();
            m_pSewerMappingInfo[7].assetType = 7;
            m_pSewerMappingInfo[7].LayerName = "ssGravityMain";
            m_pSewerMappingInfo[7].IDField = "FacilityID";

            // pipe
            m_pSewerMappingInfo[8] = new LayerMappingInfo();
            m_pSewerMappingInfo[8].assetType = 8;
            m_pSewerMappingInfo[8].LayerName = "ssGravityMain";
            m_pSewerMappingInfo[8].IDField = "FacilityID";
            m_pSewerMappingInfo[8].FromIDField = "FromStructureID";
            m_pSewerMappingInfo[8].ToIDField = "ToStructureID";

            // Subcatchment
            m_pSewerMappingInfo[9] = new LayerMappingInfo();
            m_pSewerMappingInfo[9].assetType = 9;
            m_pSewerMappingInfo[9].LayerName = "Subcatchment";
            m_pSewerMappingInfo[9].IDField = "AssetID";


            //raingage
            m_pSewerMappingInfo[10] = new LayerMappingInfo();
            m_pSewerMappingInfo[10].assetType = 10;
            m_pSewerMappingInfo[10].LayerName = "Raingage";
            m_pSewerMappingInfo[10].IDField = "AssetID";

            // enable all the water categories
            for (int i = 0; i < 10; i++)
            {
                m_bWaterCategaryVisible[i] = true;
            }

            // disable zone by default
            m_bWaterCategaryVisible[6] = false;

            // enable all properties panes
            for (int i = 0; i < 20; i++)
            {
                PropertyVisible[i] = true;
            }


            // This must run after AssetCategory is set, because it only fills the prefixes for
            // that category's mapping array.
            InitIDConvetion(); // ID convention

            // other settings
            ModelType = 0; // default importer option
            ModelPath = "Base.inp"; // default file name
            VideoLocation = "C:\\Model\\Data\\Video"; // video path
            AIVideoLocation = "";
            // isolation valve and customer locations
            IsolationValveLayer="";
            IsolationCustomerLayer="";
            // Distances here and in the project settings below are in the units given in the
            // trailing comments, such as feet and screen pixels, and they apply until a loaded
            // file replaces them.
            IsolationCustomerSearchDistance=200; // customer search distance form leak location
            // break consequence
            RunBreakConsequence=false;
            RunBreakSelectionID="";

            // editing settings
            EditAutoLength=true;
            // Given in screen pixels, unlike EditConnectivityBuffer and the merge distances, which
            // are in map units.
            EditSelectionBuffer=3; // screen pixels

            // scenario settings
            ScenarioAutoMapRedraw=true;

            // Risk project setting
            ProjectGroupingMethod = CyneTra.Core.Rehab.ProjectGroupingMethod.GroupingRules;
            ProjectSizingMethod=0; // combine profecit into one
            ProjectMaxRiskLeve=CyneTra.Core.Common.RiskLevel.High; // starting from high
            ProjectMaxBudget=500000; // half milion
            ProjectMaxLength=10000; // ten thousand feet
            ProjectMaxSearchDistance=1000; // 1000 feet
            ProjectMaxTracingLinks=3; // maximum of three links
            ProjectNormalizeRisk=false; // do not use normalize risk to LOF and COF,revert back to classic

            // others
            ContourMapField="Pressure"; // default to hydraulic parameters

            // LCCA info class
            LCCAInfo = new CyneTra.Core.Rehab.LCCAInfo();


            // map display info
            MapDisplayInfo = new MapDisplayInfo();
            AssetMapDisplayInfo = new AssetMapDisplayInfo();
            FloodViewerNetworkOverlayInfo = new FloodViewerNetworkOverlayInfo();
        }
        #endregion

        #region properties

        /// <summary>
        /// Water Category visiable settings
        /// </summary>
        public bool[] WaterCategaryVisible
        {
            get { return m_bWaterCategaryVisible; }
            // The setter replaces the array, so its length follows the caller.
            // ResizeCategoryInfoArray only repairs arrays shorter than 10.
            set { m_bWaterCategaryVisible = value; }
        }


        public LayerMappingInfo[] WaterMappingInfo
        {
            get { return m_pWaterMappingInfo; }
            // The setter replaces the whole array, and the lookups assume at least 6 non-null
            // entries.
            set { m_pWaterMappingInfo = value; }
        }

        public LayerMappingInfo[] SewerMappingInfo
        {
            get { return m_pSewerMappingInfo; }
            // The lookups assume 11 entries. ResizeSewerLayerMappingInfo repairs shorter arrays
            // only through ReadData.
            set { m_pSewerMappingInfo = value; }
        }


        #endregion

        /// <summary>
        ///  used in burn elevation, reports
        /// </summary>
        /// <returns></returns>
        public LayerMappingInfo GetPipeLayerMappingInfo()
        {
            if (IsWater())
            {
                // This goes through LayerMappingInfo(int), so a null pipe slot is replaced by an
                // empty mapping instead of throwing.
                return LayerMappingInfo((int)CyneTra.Core.Common.WaterAssetType.Pipe);

            }
            else
            {
                return LayerMappingInfo((int)CyneTra.Core.Common.SewerAssetType.Conduit);
            }
        }

        /// <summary>
        /// returns the junction asset type
        /// </summary>
        /// <returns></returns>
        public int GetJunctionAssetType()
        {
            if (IsWater())
            {
                return (int)CyneTra.Core.Common.WaterAssetType.Junction;

            }
            else
            {
                // Both categories use their own Junction member, so the returned int must be read
                // against the current category.
                return (int)CyneTra.Core.Common.SewerAssetType.Junction;
            }
        }

        /// <summary>
        /// used in burn elevation
        /// </summary>
        /// <returns></returns>
        public LayerMappingInfo GetJunctionLayerMappingInfo()
        {
            if (IsWater())
            {
                return LayerMappingInfo((int)CyneTra.Core.Common.WaterAssetType.Junction);

            }
            else
            {
                return LayerMappingInfo((int)CyneTra.Core.Common.SewerAssetType.Junction);
            }
        }

        /// <summary>
        /// used in runoff calculation, threhold
        /// </summary>
        /// <returns></returns>
        public LayerMappingInfo GetSubcatchmentLayerMappingInfo()
        {
            if (IsWater())
            {
                // Water projects have no subcatchment mapping, so callers must handle null.
                return null;
            }
            else
            {
                return LayerMappingInfo((int)CyneTra.Core.Common.SewerAssetType.Subcatchment);
            }
        }


        #region read/write settings

        /// <summary>
        /// returns the layer mapping information
        /// </summary>
        /// <param name="nType">asset type</param>
        /// <returns></returns>
        public LayerMappingInfo LayerMappingInfo(int nType)
        {
            // This lazily fills a null slot, so callers always get an object back for an index
            // inside the array. An index outside the array still throws IndexOutOfRangeException.
            // The other lookups below index the arrays directly and do not fill nulls.
            if (AssetCategory == CyneTra.Core.Common.AssetCategory.Water)
            {
                LayerMappingInfo pInfo = m_pWaterMappingInfo[nType];
                // The new empty mapping is stored in the array, so later direct lookups such as
                // GetLayerName see it. Until it is configured, its LayerName and IDField hold
                // whatever LayerMappingInfo defaults to.
                if (pInfo == null) m_pWaterMappingInfo[nType] = new LayerMappingInfo();
                return m_pWaterMappingInfo[nType];
            }
            else
            {
                LayerMappingInfo pInfo = m_pSewerMappingInfo[nType];
                if (pInfo == null) m_pSewerMappingInfo[nType] = new LayerMappingInfo();
                return m_pSewerMappingInfo[nType];
            }
        }


        /// <summary>
        /// return the default asset record
        /// </summary>
        /// <param name="nType"></param>
        /// <returns></returns>
        public object GetDefaultAssetRecord(int nType)
        {
            if (AssetCategory == CyneTra.Core.Common.AssetCategory.Water)
            {
                // The default record holder is created the first time it is needed and kept, so a
                // later SaveData writes it out even if it was only read.
                if (WaterDefaultAssetRecord == null) WaterDefaultAssetRecord = new WaterDefaultAssetRecord();
                // nType is cast to the enum of the current category, so the same int selects
                // different asset kinds in water and sewer projects.
                return WaterDefaultAssetRecord.GetDefaultRecord((CyneTra.Core.Common.WaterAssetType)nType);
            }
            else
            {
                if (SewerDefaultAssetRecord == null) SewerDefaultAssetRecord = new SewerDefaultAssetRecord();
                return SewerDefaultAssetRecord.GetDefaultRecord((CyneTra.Core.Common.SewerAssetType)nType);
            }
        }

        /// <summary>
        /// set the default asset record
        /// </summary>
        /// <param name="pObj"></param>
        /// <param name="pInfoTable"></param>
        public void SetDefaultAssetRecord(object pObj, InfoTable pInfoTable = null)
        {
            if (AssetCategory == CyneTra.Core.Common.AssetCategory.Water)
            {
                if (WaterDefaultAssetRecord == null) WaterDefaultAssetRecord = new WaterDefaultAssetRecord();
                WaterDefaultAssetRecord.SetDefaultRecord(pObj);
            }
            else
            {
                if (SewerDefaultAssetRecord == null) SewerDefaultAssetRecord = new SewerDefaultAssetRecord();
                SewerDefaultAssetRecord.SetDefaultRecord(pObj);
            }
        }

        /// <summary>
        /// returns the name of asset analysis 
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="nType"></param>
        /// <returns></returns>
        public string GetActiveAssetAnalysis(int nAssetType, AssetNameType nType)
        {
            try
            {
                if (AssetCategory == CyneTra.Core.Common.AssetCategory.Water)
                {
                    // Out-of-range indices are swallowed and give "". A slot that was never set
                    // returns null, not "", so callers must handle both.
                    return m_WaterActiveAssetAnalysis[nAssetType, (int)nType];
                }
                else
                {
                    return m_SewerActiveAssetAnalysis[nAssetType, (int)nType];
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// sets the name of asset analysis 
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="nType"></param>
        /// <param name="sName"></param>
        public void SetActiveAssetAnalysis(int nAssetType, AssetNameType nType, string sName)
        {
            if (AssetCategory == CyneTra.Core.Common.AssetCategory.Water)
            {
                // Unlike the getter this is not wrapped in a try. An index outside the 8 by 10
                // water array or the 13 by 10 sewer array throws to the caller.
                m_WaterActiveAssetAnalysis[nAssetType, (int)nType] = sName;
            }
            else
            {
                m_SewerActiveAssetAnalysis[nAssetType, (int)nType] = sName;
            }
        }

        /// <summary>
        /// returns the active asset layer
        /// </summary>
        /// <returns></returns>
        public string GetActiveAssetLayer()
        {
            int nAssetType = GetActiveAssetType();
            // A negative active type gives "". There is no upper bound check, so a stored type
            // beyond the array length throws here, and so does a null mapping slot.
            if (nAssetType < 0) return "";
            if (IsWater())
            {
                return m_pWaterMappingInfo[nAssetType].LayerName;
            }
            else
            {
                return m_pSewerMappingInfo[nAssetType].LayerName;
            }
        }

        public string GetUDFHydrantLayer()
        {
            // With no UDF options, all six hydrant and valve accessors return "" rather than a
            // fallback layer.
            if (UDFOptions == null) return "";
            else if (UDFOptions.HydrantDatasource == CyneTra.Core.UDF.UDFHydrantDatasource.Layer)
            {
                return UDFOptions.HydrantLayer;
            }
            else
            {
                // When hydrants do not come from their own layer, they fall back to mapping slot
                // 0, the water junction layer. Any where clause then returns "".
                return m_pWaterMappingInfo[0].LayerName;
            }
        }

        public string GetUDFHydrantWhereClause()
        {
            if (UDFOptions == null) return "";
            else if (UDFOptions.HydrantDatasource == CyneTra.Core.UDF.UDFHydrantDatasource.Layer)
            {
                return UDFOptions.HydrantWhereClause;
            }
            else
            {
                return "";
            }
        }

        public string GetUDFHydrantIDField()
        {
            if (UDFOptions == null) return "";
            else if (UDFOptions.HydrantDatasource == CyneTra.Core.UDF.UDFHydrantDatasource.Layer)
            {
                return UDFOptions.HydrantIDFld;
            }
            else
            {
                return m_pWaterMappingInfo[0].IDField;
            }
        }

        public string GetUDFValveLayer()
        {
            if (UDFOptions == null) return "";
            else if (UDFOptions.ValveDatasource == CyneTra.Core.UDF.UDFValveDatasource.Layer)
            {
                return UDFOptions.ValveLayer;
            }
            else
            {
                // The valve fallback also uses slot 0, the junction layer, not the valve slot 4.
                // It reads m_pWaterMappingInfo even in a sewer project.
                return m_pWaterMappingInfo[0].LayerName;
            }
        }
        public string GetUDFValveIDField()
        {
            if (UDFOptions == null) return "";
            else if (UDFOptions.ValveDatasource == CyneTra.Core.UDF.UDFValveDatasource.Layer)
            {
                return UDFOptions.ValveIDFld;
            }
            else
            {
                return m_pWaterMappingInfo[0].IDField;
            }
        }
        public string GetUDFValveWhereClause()
        {
            if (UDFOptions == null) return "";
            else if (UDFOptions.ValveDatasource == CyneTra.Core.UDF.UDFValveDatasource.Layer)
            {
                return UDFOptions.ValveWhereClause;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// initialize ID convention 
        /// </summary>
        public void InitIDConvetion()
        {
            // Only the current category's mappings get prefixes. The constructor calls this while
            // AssetCategory is Water, so a new object's sewer mappings have no ID convention until
            // this is called again after switching to sewer. Each type counts from 100 in steps of
            // 2, giving 100, 102, 104 and so on.
            if (IsWater())
            {
                // wat mapping
                // junction
                m_pWaterMappingInfo[0].IDPrefix = "J";
                // These lines assume slots 0 to 5 are non-null. A mapping array reloaded with null
                // entries makes this throw.
                m_pWaterMappingInfo[0].IDStartingNum = 100;
                m_pWaterMappingInfo[0].IDIncrement = 2;

                // tank
                m_pWaterMappingInfo[1].IDPrefix = "TANK";
                m_pWaterMappingInfo[1].IDStartingNum = 100;
                m_pWaterMappingInfo[1].IDIncrement = 2;

                // reservoir
                m_pWaterMappingInfo[2].IDPrefix = "RES";
                m_pWaterMappingInfo[2].IDStartingNum = 100;
                m_pWaterMappingInfo[2].IDIncrement = 2;


                // pump
                m_pWaterMappingInfo[3].IDPrefix = "PUMP";
                m_pWaterMappingInfo[3].IDStartingNum = 100;
                m_pWaterMappingInfo[3].IDIncrement = 2;

                // valve
                m_pWaterMappingInfo[4].IDPrefix = "VALVE";
                m_pWaterMappingInfo[4].IDStartingNum = 100;
                m_pWaterMappingInfo[4].IDIncrement = 2;

                // pipe
                m_pWaterMappingInfo[5].IDPrefix = "P";
                m_pWaterMappingInfo[5].IDStartingNum = 100;
                m_pWaterMappingInfo[5].IDIncrement = 2;
            }
            else
            {
                // m_pSewserMapping array
                // manhole
                m_pSewerMappingInfo[0].IDPrefix = "J";
                m_pSewerMappingInfo[0].IDStartingNum = 100;
                m_pSewerMappingInfo[0].IDIncrement = 2;

                // outfall
                m_pSewerMappingInfo[1].IDPrefix = "O";
                m_pSewerMappingInfo[1].IDStartingNum = 100;
                m_pSewerMappingInfo[1].IDIncrement = 2;

                // divider
                m_pSewerMappingInfo[2].IDPrefix = "D";
                m_pSewerMappingInfo[2].IDStartingNum = 100;
                m_pSewerMappingInfo[2].IDIncrement = 2;

                // storage
                m_pSewerMappingInfo[3].IDPrefix = "STOR";
                m_pSewerMappingInfo[3].IDStartingNum = 100;
                m_pSewerMappingInfo[3].IDIncrement = 2;


                // pump
                m_pSewerMappingInfo[4].IDPrefix = "PUMP";
                m_pSewerMappingInfo[4].IDStartingNum = 100;
                m_pSewerMappingInfo[4].IDIncrement = 2;

                // orifice
                m_pSewerMappingInfo[5].IDPrefix = "ORI";
                m_pSewerMappingInfo[5].IDStartingNum = 100;
                m_pSewerMappingInfo[5].IDIncrement = 2;

                // weir
                m_pSewerMappingInfo[6].IDPrefix = "W";
                m_pSewerMappingInfo[6].IDStartingNum = 100;
                m_pSewerMappingInfo[6].IDIncrement = 2;

                // outlet
                m_pSewerMappingInfo[7].IDPrefix = "OLT";
                m_pSewerMappingInfo[7].IDStartingNum = 100;
                m_pSewerMappingInfo[7].IDIncrement = 2;

                // pipe
                m_pSewerMappingInfo[8].IDPrefix = "C";
                m_pSewerMappingInfo[8].IDStartingNum = 100;
                m_pSewerMappingInfo[8].IDIncrement = 2;

                // Subcatchment
                m_pSewerMappingInfo[9].IDPrefix = "S";
                m_pSewerMappingInfo[9].IDStartingNum = 100;
                m_pSewerMappingInfo[9].IDIncrement = 2;

                //rain gage
                m_pSewerMappingInfo[10].IDPrefix = "R";
                m_pSewerMappingInfo[10].IDStartingNum = 100;
                m_pSewerMappingInfo[10].IDIncrement = 2;
            }
        }

        #endregion

        #region Field conversion
        /// <summary>
        /// returns the ID type code of a given asset type
        /// </summary>
        /// <param name="nAssetType">asset type, such as manhole, conduit, etc.</param>
        /// <returns>ID type code, -1 if the asset type is unknown</returns>
        public int GetIDType(int nAssetType)
        {
            if (IsWater())
            {
                switch (nAssetType)
                {
                    // The codes are single bits (1, 2, 4, 8 ... 65536), so callers can OR them
                    // into a type mask. Water and sewer reuse 1 for junctions, 64 for pipes and
                    // conduits, and 128 for pumps, which means a mask is only meaningful within
                    // one asset category. An unknown type returns -1, and -1 has every bit set, so
                    // it must not be ORed into a mask.
                    case (int)CyneTra.Core.Common.WaterAssetType.Junction:
                        {
                            return 1;
                        }
                    case (int)CyneTra.Core.Common.WaterAssetType.Tank:
                        {
                            return 2;
                        }
                    case (int)CyneTra.Core.Common.WaterAssetType.Reservoir:
                        {
                            return 4;
                        }
                    case (int)CyneTra.Core.Common.WaterAssetType.Pump:
                        {
                            return 128;
                        }
                    case (int)CyneTra.Core.Common.WaterAssetType.Valve:
                        {
                            return 256;
                        }
                    case (int)CyneTra.Core.Common.WaterAssetType.Pipe:
                        {
                            return 64;
                        }
                    default:
                        {
                            // Also reached for water types after Pipe, such as DemandSite.
                            return -1;
                        }
                }

            }
            else
            {
                switch (nAssetType)
                {
                    case (int)CyneTra.Core.Common.SewerAssetType.Junction:
                        {
                            return 1;
                        }
                    case (int)CyneTra.Core.Common.SewerAssetType.Outfall:
                        {
                            return 16;
                        }
                    case (int)CyneTra.Core.Common.SewerAssetType.Divider:
                        {
                            return 32;
                        }
                    case (int)CyneTra.Core.Common.SewerAssetType.Storage:
                        {
                            return 8;
                        }
                    case (int)CyneTra.Core.Common.SewerAssetType.Pump:
                        {
                            return 128;
                        }
                    case (int)CyneTra.Core.Common.SewerAssetType.Orifice:
                        {
                            return 512;
                        }
                    case (int)CyneTra.Core.Common.SewerAssetType.Weir:
                        {
                            return 1024;
                        }
                    case (int)CyneTra.Core.Common.SewerAssetType.Outlet:
                        {
                            return 2048;
                        }
                    case (int)CyneTra.Core.Common.SewerAssetType.Conduit:
                        {
                            return 64;
                        }
                    case (int)CyneTra.Core.Common.SewerAssetType.Subcatchment:
                        {
                            return 4096;
                        }
                    case (int)CyneTra.Core.Common.SewerAssetType.Raingage:
                        {
                            return 65536;
                        }
                    default:
                        {
                            // Also reached for TwoD, which has a type value but no ID code.
                            return -1;
                        }
                }

            }
        }
        #endregion

        #region convertion

        /// <summary>
        /// returns asset type based on asset type name
        /// </summary>
        /// <param name="sAssetType"></param>
        /// <returns></returns>
        public int GetAssetType(string sAssetType)
        {
            if (IsWater())
            {
                // Water names are matched from Junction through Pipe only. Any later water enum
                // member, such as DemandSite, gives -1.
                for (CyneTra.Core.Common.WaterAssetType nAssetType = CyneTra.Core.Common.WaterAssetType.Junction; nAssetType <= CyneTra.Core.Common.WaterAssetType.Pipe; nAssetType = nAssetType + 1)
                {
                    // Enum names are compared, so renaming a WaterAssetType member changes which
                    // strings are accepted.
                    if (sAssetType == nAssetType.ToString())
                    {
                        return (int)nAssetType;
                    }
                }
                return -1;
            }
            else
            {
                // A sewer project also accepts "Pipe", so a water type name maps onto Conduit.
                // Every other name must equal an enum member name exactly, case included.
                if (sAssetType == "Conduit" || sAssetType == "Pipe") return (int)CyneTra.Core.Common.SewerAssetType.Conduit;
                // This scan runs up to TwoD, past Raingage. TwoD and any types in between can be
                // found by name even though they have no slot in the 11-entry mapping array.
                for (CyneTra.Core.Common.SewerAssetType nAssetType = CyneTra.Core.Common.SewerAssetType.Junction; nAssetType <= CyneTra.Core.Common.SewerAssetType.TwoD; nAssetType = nAssetType + 1)
                {
                    if (sAssetType == nAssetType.ToString())
                    {
                        return (int)nAssetType;
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// returns mapping layer name based on asset type
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <returns></returns>
        public string GetLayerName(int nAssetType)
        {
            if (IsWater())
            {
                // There is no bounds or null check, so an unknown type throws.
                return m_pWaterMappingInfo[nAssetType].LayerName;
            }
            else
            {
                return m_pSewerMappingInfo[nAssetType].LayerName;
            }
        }

        /// <summary>
        /// returns asset type name based on asset type
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <returns></returns>
        public string GetAssetTypeName(int nAssetType)
        {
            try
            {
                if (nAssetType < 0) return "";
                if (IsWater())
                {
                    // Casting an int that is not a member of the enum does not throw. ToString
                    // then returns the number as digits, for example "42", so the catch below
                    // rarely fires. Negative input is turned away above with "".
                    return ((CyneTra.Core.Common.WaterAssetType)nAssetType).ToString();
                }
                else
                {

                    return ((CyneTra.Core.Common.SewerAssetType)nAssetType).ToString();
                }
            }
            catch (System.Exception)
            {
                return "";
            }

        }

        /// <summary>
        /// returns asset ID field based on needed asset
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <returns></returns>
        public string GetAssetIDField(int nAssetType)
        {
            if (IsWater())
            {
                // There is no bounds or null check, so an unknown type throws.
                return m_pWaterMappingInfo[nAssetType].IDField;
            }
            else
            {
                return m_pSewerMappingInfo[nAssetType].IDField;
            }
        }

        /// <summary>
        /// returns size field for the pipe
        /// </summary>
        /// <returns></returns>
        public string GetPipeSizeIDField()
        {
            if (IsWater())
            {
                // This reads the array directly. If the pipe or conduit slot is null, this throws
                // instead of creating an empty mapping the way LayerMappingInfo(int) does.
                return m_pWaterMappingInfo[(int)CyneTra.Core.Common.WaterAssetType.Pipe].SizeField;
            }
            else
            {
                return m_pSewerMappingInfo[(int)CyneTra.Core.Common.SewerAssetType.Conduit].SizeField;
            }
          
        }

        public int GetAssetTypeByLayerName(string sLayer)
        {
            if (IsWater())
            {
                for (CyneTra.Core.Common.WaterAssetType nAssetType = CyneTra.Core.Common.WaterAssetType.Junction; nAssetType <= CyneTra.Core.Common.WaterAssetType.Pipe; nAssetType = nAssetType + 1)
                {
                    // A null mapping entry throws here, because this reads the array directly and
                    // does not go through the null-filling LayerMappingInfo(int).
                    if (m_pWaterMappingInfo[(int)nAssetType].LayerName == sLayer)
                    {
                        return (int)nAssetType;
                    }
                }
                return -1;
            }
            else
            {
                // The search runs in enum order and returns the first match. With the default
                // mapping several sewer types share a layer, so "ssNetworkStructure" resolves to
                // Outfall (never Divider or Storage) and "ssGravityMain" resolves to Orifice, not
                // Conduit. Indexing up to Raingage needs the 11-entry array that
                // ResizeSewerLayerMappingInfo guarantees.
                for (CyneTra.Core.Common.SewerAssetType nAssetType = CyneTra.Core.Common.SewerAssetType.Junction; nAssetType <= CyneTra.Core.Common.SewerAssetType.Raingage; nAssetType = nAssetType + 1)
                {
                    if (m_pSewerMappingInfo[(int)nAssetType].LayerName == sLayer)
                    {
                        return (int)nAssetType;
                    }
                }
                // The mesh name is matched without regard to case, and only after no mapped layer
                // matched. A mapped layer that happens to be named "Mesh" therefore wins over
                // TwoD.
                if (sLayer.ToUpper() == "MESH") return (int)CyneTra.Core.Common.SewerAssetType.TwoD;
                return -1;
            }
        }

        #endregion

        #region active asset methods

        /// <summary>
        /// returns the active asset type
        /// </summary>
        /// <returns></returns>
        public int GetActiveAssetType()
        {
            // Each category keeps its own active type. Switching AssetCategory swaps which one is
            // used without resetting either.
            if (IsWater()) return WaterActiveAssetType;
            return SewerActiveAssetType;
        }

        /// <summary>
        /// return the active asset type name
        /// </summary>
        /// <returns></returns>
        public string GetActiveAssetTypeName()
        {
            int nAssetType = GetActiveAssetType();
            // An unset or invalid active type gives "" or the number as digits, as
            // GetAssetTypeName returns.
            return GetAssetTypeName(nAssetType);
        }


        /// <summary>
        /// Pipe Asset type
        /// </summary>
        /// <returns></returns>
        public int GetPipeAssetType()
        {
            if (IsWater())
            {
                return (int)CyneTra.Core.Common.WaterAssetType.Pipe;

            }
            else
            {
                // Conduit is the sewer counterpart of the water pipe.
                return (int)CyneTra.Core.Common.SewerAssetType.Conduit;
            }
        }

        /// <summary>
        /// returns the active asset gis field that contains ID
        /// </summary>
        /// <returns></returns>
        public string GetActiveAssetIDField()
        {
            int nAssetType = GetActiveAssetType();
            // Same guard as GetActiveAssetLayer: negative gives "", and a too-large index or a
            // null slot throws.
            if (nAssetType < 0) return "";
            if (IsWater())
            {
                return m_pWaterMappingInfo[nAssetType].IDField;
            }
            else
            {
                return m_pSewerMappingInfo[nAssetType].IDField;
            }
        }

        /// <summary>
        /// returns the active asset gis field that contains installation year
        /// </summary>
        /// <returns></returns>
        public string GetActiveAssetInstallYrField()
        {
            int nAssetType = GetActiveAssetType();
            if (nAssetType < 0) return "";
            if (IsWater())
            {
                return m_pWaterMappingInfo[nAssetType].InstallYearField;
            }
            else
            {
                return m_pSewerMappingInfo[nAssetType].InstallYearField;
            }
        }

        /// <summary>
        /// returns pipe asset's gis field name for ID
        /// </summary>
        /// <returns></returns>
        public string GetPipeAssetIDField()
        {
            if (IsWater())
            {
                // Fixed to the pipe or conduit slot, whatever asset type is active.
                return m_pWaterMappingInfo[(int)CyneTra.Core.Common.WaterAssetType.Pipe].IDField;

            }
            else
            {
                return m_pSewerMappingInfo[(int)CyneTra.Core.Common.SewerAssetType.Conduit].IDField;
            }

        }

        /// <summary>
        /// returns junction asset's gis field name for ID
        /// </summary>
        /// <returns></returns>
        public string GetJunctionAssetIDField()
        {
            if (IsWater())
            {
                // Fixed to the junction slot in either category.
                return m_pWaterMappingInfo[(int)CyneTra.Core.Common.WaterAssetType.Junction].IDField;

            }
            else
            {
                return m_pSewerMappingInfo[(int)CyneTra.Core.Common.SewerAssetType.Junction].IDField;
            }

        }

        #endregion

        #region Field display info

        /// <summary>
        /// returns water field display info;
        /// </summary>
        public System.Collections.Generic.List<FieldDisplayInfo>[] WaterFieldDisplayInfo
        {
            get { return m_pWaterFldDspInfo; }
            // Replacing the array changes which asset types can be stored. Indices outside it make
            // the get and set methods return null or do nothing.
            set { m_pWaterFldDspInfo = value; }
        }

        /// <summary>
        /// returns sewer field display info
        /// </summary>
        public System.Collections.Generic.List<FieldDisplayInfo>[] SewerFieldDisplayInfo
        {
            get { return m_pSewerFldDspInfo; }
            set { m_pSewerFldDspInfo = value; }
        }

        /// <summary>
        /// returns field display info
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<FieldDisplayInfo> GetFieldDisplayInfo(int nAssetType)
        {
            // Out-of-range types and never-set slots both return null.
            try
            {
                if (IsWater())
                {
                    return m_pWaterFldDspInfo[nAssetType];
                }
                else
                {
                    return m_pSewerFldDspInfo[nAssetType];
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// sets field display info
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="pFieldDisplayInfo"></param>
        public void SetFieldDisplayInfo(int nAssetType, System.Collections.Generic.List<FieldDisplayInfo> pFieldDisplayInfo)
        {
            // An out-of-range type is silently ignored, and nothing records that the list was not
            // stored.
            try
            {
                if (IsWater())
                {
                    m_pWaterFldDspInfo[nAssetType] = pFieldDisplayInfo;
                }
                else
                {
                    m_pSewerFldDspInfo[nAssetType] = pFieldDisplayInfo;
                }
            }
            catch (System.Exception)
            {
            }

        }

        #endregion

        #region Helper methods

        /// <summary>
        /// returns pump flag based
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <returns></returns>
        public bool IsPump(int nAssetType)
        {
            if (IsWater())
            {
                // The type is compared against the current category's Pump value, which differs
                // between water and sewer.
                return (nAssetType == (int)CyneTra.Core.Common.WaterAssetType.Pump);

            }
            else
            {
                return (nAssetType == (int)CyneTra.Core.Common.SewerAssetType.Pump);
            }
        }

        /// <summary>
        /// returns pipe flag based
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <returns></returns>
        public bool IsPipe(int nAssetType)
        {
            if (IsWater())
            {
                // The type is compared against the current category's pipe value.
                return (nAssetType == (int)CyneTra.Core.Common.WaterAssetType.Pipe);

            }
            else
            {
                // The sewer pipe is Conduit, so code that tests pipes works in both categories
                // through this helper.
                return (nAssetType == (int)CyneTra.Core.Common.SewerAssetType.Conduit);
            }
        }

        /// <summary>
        /// returns valve flag based
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <returns></returns>
        public bool IsValve(int nAssetType)
        {
            if (IsWater())
            {
                // Only water has a valve type.
                return (nAssetType == (int)CyneTra.Core.Common.WaterAssetType.Valve);

            }
            else
            {
                // Sewer projects have no valve type, so this is always false for them.
                return false;
            }
        }

        /// <summary>
        /// returns the asset type based on a given asset and connetion type
        /// downstream link for instance
        /// </summary>
        /// <param name="nAssetType">  </param>
        /// <param name="nFieldType"> connected, upstream or dowsntream</param>
        /// <returns></returns>
        public int GetFieldAssetType(int nAssetType, int nFieldType)
        {
            // A zero or negative field type means the field belongs to the asset itself, and the
            // input type comes back unchanged. A field type that matches no case below also falls
            // through and returns the input type.
            if (nFieldType <= 0) return nAssetType;
            int nRtnAssetType = nAssetType;
            if (IsWater())
            {
                if (IsNode(nAssetType))
                {// node type
                    // The same int is cast to a different enum depending on whether the asset is a
                    // node or a link. nFieldType is only meaningful together with nAssetType, and
                    // the same number can mean different connections on each side.
                    WaterNodeFieldType nNodeFieldType = (WaterNodeFieldType)nFieldType;
                    switch (nNodeFieldType)
                    {
                        case WaterNodeFieldType.Connected_Pipe:
                        case WaterNodeFieldType.Upstream_Pipe:
                        case WaterNodeFieldType.Downstream_Pipe:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.WaterAssetType.Pipe;
                                break;
                            }
                        case WaterNodeFieldType.Connected_Pump:
                        case WaterNodeFieldType.Upstream_Pump:
                        case WaterNodeFieldType.Downstream_Pump:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.WaterAssetType.Pump;
                                break;
                            }
                        case WaterNodeFieldType.Connected_Valve:
                        case WaterNodeFieldType.Upstream_Valve:
                        case WaterNodeFieldType.Downstream_Valve:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.WaterAssetType.Valve;
                                break;
                            }
                    }

                }
                else
                {
                    // link type
                    WaterLinkFieldType nLinkFieldType = (WaterLinkFieldType)nFieldType;
                    switch (nLinkFieldType)
                    {
                        case WaterLinkFieldType.Connected_Junction:
                        case WaterLinkFieldType.Upstream_Junction:
                        case WaterLinkFieldType.Downstream_Junction:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.WaterAssetType.Junction;
                                break;
                            }
                        case WaterLinkFieldType.Connected_Tank:
                        case WaterLinkFieldType.Upstream_Tank:
                        case WaterLinkFieldType.Downstream_Tank:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.WaterAssetType.Tank;
                                break;
                            }
                        case WaterLinkFieldType.Connected_Reservoir:
                        case WaterLinkFieldType.Upstream_Reservoir:
                        case WaterLinkFieldType.Downstream_Reservoir:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.WaterAssetType.Reservoir;
                                break;
                            }
                    }
                }
            }
            else
            {
                // Subcatchment and Raingage are tested before IsNode. IsNode with its default
                // false flag rejects both, so without these branches they would drop into the link
                // branch and have their field types read as SewerLinkFieldType.
                if (nAssetType == (int)CyneTra.Core.Common.SewerAssetType.Subcatchment)
                {
                    SubcatchmentFieldType nNodeFieldType = (SubcatchmentFieldType)nFieldType;
                    switch (nNodeFieldType)
                    {
                        case SubcatchmentFieldType.Connected_Junction:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Junction;
                                break;
                            }
                        case SubcatchmentFieldType.Connected_Outfall:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Outfall;
                                break;
                            }
                        case SubcatchmentFieldType.Connected_Divider:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Divider;
                                break;
                            }
                        case SubcatchmentFieldType.Connected_Storage:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Storage;
                                break;
                            }
                        case SubcatchmentFieldType.Connected_Raingage:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Raingage;
                                break;
                            }

                    }

                }
                else if (nAssetType == (int)CyneTra.Core.Common.SewerAssetType.Raingage)
                {
                    RaingageFieldType nNodeFieldType = (RaingageFieldType)nFieldType;
                    switch (nNodeFieldType)
                    {
                        case RaingageFieldType.Connected_Subcatchment:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Subcatchment;
                                break;
                            }

                    }
                }
                else if (IsNode(nAssetType))
                {
                    // node type
                    SewerNodeFieldType nNodeFieldType = (SewerNodeFieldType)nFieldType;
                    switch (nNodeFieldType)
                    {
                        case SewerNodeFieldType.Connected_Conduit:
                        case SewerNodeFieldType.Upstream_Conduit:
                        case SewerNodeFieldType.Downstream_Conduit:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Conduit;
                                break;
                            }
                        case SewerNodeFieldType.Connected_Pump:
                        case SewerNodeFieldType.Upstream_Pump:
                        case SewerNodeFieldType.Downstream_Pump:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Pump;
                                break;
                            }
                        case SewerNodeFieldType.Connected_Orifice:
                        case SewerNodeFieldType.Upstream_Orifice:
                        case SewerNodeFieldType.Downstream_Orifice:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Orifice;
                                break;
                            }
                        case SewerNodeFieldType.Connected_Weir:
                        case SewerNodeFieldType.Upstream_Weir:
                        case SewerNodeFieldType.Downstream_Weir:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Weir;
                                break;
                            }
                        case SewerNodeFieldType.Connected_Outlet:
                        case SewerNodeFieldType.Upstream_Outlet:
                        case SewerNodeFieldType.Downstream_Outlet:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Outlet;
                                break;
                            }

                        case SewerNodeFieldType.Connected_Subcatchment:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Subcatchment;
                                break;
                            }

                    }
                }
                else
                {
                    // link type
                    SewerLinkFieldType nLinkFieldType = (SewerLinkFieldType)nFieldType;
                    switch (nLinkFieldType)
                    {
                        case SewerLinkFieldType.Connected_Junction:
                        case SewerLinkFieldType.Upstream_Junction:
                        case SewerLinkFieldType.Downstream_Junction:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Junction;
                                break;
                            }
                        case SewerLinkFieldType.Connected_Outfall:
                        case SewerLinkFieldType.Upstream_Outfall:
                        case SewerLinkFieldType.Downstream_Outfall:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Outfall;
                                break;
                            }
                        case SewerLinkFieldType.Connected_Divider:
                        case SewerLinkFieldType.Upstream_Divider:
                        case SewerLinkFieldType.Downstream_Divider:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Divider;
                                break;
                            }
                        case SewerLinkFieldType.Connected_Storage:
                        case SewerLinkFieldType.Upstream_Storage:
                        case SewerLinkFieldType.Downstream_Storage:
                            {
                                nRtnAssetType = (int)CyneTra.Core.Common.SewerAssetType.Storage;
                                break;
                            }
                    }
                }
            }
            return nRtnAssetType;
        }

        /// <summary>
        /// 
        ///     0 - " Junction",
        ///     1 - " Tank",
        ///     2 - " Reservoir",
        ///     3 - " Pump",
        ///     4 - " Valve",
        ///     5 - " Pipe"'
        ///     
        /// 0 - " Junction",
        /// 1 - " Outfall",
        /// 2 - " Divider",
        /// 3 - " Storage",
        /// 4 - " Pump",
        /// 5 - " Orifice",
        /// 6 - " Weir",
        /// 7 - " Outlet",
        /// 8 - " Conduit",
        /// 9 - "Subcatchment",
        /// 
        /// returns node flag based on asset type
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="bIncludeSubcatchment">whether include subcatchment in node category</param>
        /// <returns>true/false</returns>
        public bool IsNode(int nAssetType, bool bIncludeSubcatchment = false)
        {
            // bIncludeSubcatchment only matters for sewer. A water project always returns true for
            // exactly Junction, Tank and Reservoir.
            if (IsWater())
            {
                return (nAssetType == (int)CyneTra.Core.Common.WaterAssetType.Junction ||
                    nAssetType == (int)CyneTra.Core.Common.WaterAssetType.Tank ||
                    nAssetType == (int)CyneTra.Core.Common.WaterAssetType.Reservoir);
            }
            else
            {
                if (bIncludeSubcatchment)
                {
                    return (nAssetType == (int)CyneTra.Core.Common.SewerAssetType.Junction ||
                    nAssetType == (int)CyneTra.Core.Common.SewerAssetType.Storage ||
                    nAssetType == (int)CyneTra.Core.Common.SewerAssetType.Divider ||
                    nAssetType == (int)CyneTra.Core.Common.SewerAssetType.Outfall ||
                    nAssetType == (int)CyneTra.Core.Common.SewerAssetType.Subcatchment);
                }
                else
                {
                    return (nAssetType == (int)CyneTra.Core.Common.SewerAssetType.Junction ||
                    nAssetType == (int)CyneTra.Core.Common.SewerAssetType.Storage ||
                    nAssetType == (int)CyneTra.Core.Common.SewerAssetType.Divider ||
                    nAssetType == (int)CyneTra.Core.Common.SewerAssetType.Outfall);
                }
            }
        }

        /// <summary>
        /// returns true if it is water
        /// </summary>
        /// <returns></returns>
        public bool IsWater()
        {
            // Every category switch in this class comes down to this test, so any category other
            // than Water is treated as sewer.
            return AssetCategory == CyneTra.Core.Common.AssetCategory.Water;
        }

        /// <summary>
        /// Saves the data in json format
        /// </summary>
        /// <param name="sFile"></param>
        /// <returns></returns>
        public bool SaveData(string sFile)
        {
            // Everything public and not marked JsonIgnore is written, including runtime state such
            // as the active tabs and the active asset IDs. The two UnitInfo arrays are skipped, so
            // after a reload they are null until something sets them again.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
            // A write failure throws out of this method. The true below is returned only when the
            // write succeeded, and never reports a failure.
            System.IO.File.WriteAllText(sFile, json);
            ContextRevision++;
            return true;
        }

        /// <summary>
        /// backward compatibility call to update sewer mapping data
        /// </summary>
        public void ResizeSewerLayerMappingInfo()
        {
            // This only acts on arrays of 10 or fewer entries. A current 11-entry array is left
            // untouched, so calling this again does nothing. On an older array, the slots for
            // Subcatchment and Raingage get fresh default mappings, and the saved entries 0 to 8
            // are kept.
            if (m_pSewerMappingInfo.Length > 10) return;
            // Array.Resize copies the existing entries into a new 11-entry array and replaces the
            // reference. Anything still holding the old array through SewerMappingInfo will not
            // see the new slots.
            System.Array.Resize(ref m_pSewerMappingInfo, 11);
            // This overwrites slots 9 and 10 with default mappings and the type values read from
            // the enum.
            m_pSewerMappingInfo[9] = new LayerMappingInfo();
            m_pSewerMappingInfo[9].assetType = (int)CyneTra.Core.Common.SewerAssetType.Subcatchment;
            m_pSewerMappingInfo[9].LayerName = "Subcatchment";
            m_pSewerMappingInfo[9].IDField = "AssetID";

            //raingage
            m_pSewerMappingInfo[10] = new LayerMappingInfo();
            m_pSewerMappingInfo[10].assetType = (int)CyneTra.Core.Common.SewerAssetType.Raingage;
            m_pSewerMappingInfo[10].LayerName = "Raingage";
            m_pSewerMappingInfo[10].IDField = "AssetID";
        }

        /// <summary>
        /// backward compatititly to update the category info array
        /// </summary>
        public void ResizeCategoryInfoArray()
        {
            // This only runs for arrays shorter than 10. The constructor builds 12 entries, so
            // arrays of 10 or 11 are left as they are. After Array.Resize, entries 10 to 12 start
            // as false, and only the DemandSite slot is turned on.
            if (!(m_bWaterCategaryVisible.Length < 10)) return;
            System.Array.Resize(ref m_bWaterCategaryVisible, 13);
            // This indexes by the DemandSite enum value. That value must stay below 13, the new
            // length, or this line throws, and ReadData then returns null.
            m_bWaterCategaryVisible[(int)CyneTra.Core.Common.WaterAssetType.DemandSite] = true;
        }


        /// <summary>
        /// Reads and converts from json formatted file
        /// </summary>
        /// <param name="sFile">  </param>
        /// <returns>asset reg ojbect </returns>
        public static AssetRegInfo ReadData(string sFile)
        {
            // A missing file returns null without throwing.
            if (!System.IO.File.Exists(sFile)) return null;
            try
            {
                using (System.IO.StreamReader r = new System.IO.StreamReader(sFile))
                {
                    string json = r.ReadToEnd();
                    // The constructor runs first and fills in every default, and then the values
                    // found in the JSON replace them. Public fields and public properties are both
                    // read back, including the two-dimensional analysis arrays and the mapping
                    // arrays behind WaterMappingInfo and SewerMappingInfo. A setting missing from
                    // an older file therefore keeps its constructor or initializer default. If the
                    // file holds only a JSON null, pInfo is null, the next call throws, and the
                    // catch below returns null.
                    AssetRegInfo pInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<AssetRegInfo>(json);
                    // Both resize calls must run after deserialization. The saved arrays replace
                    // the constructor-built ones, so an older file can bring back shorter arrays
                    // that the lookups here would index past.
                    pInfo.ResizeSewerLayerMappingInfo();
                    pInfo.ResizeCategoryInfoArray();
                    return pInfo;
                }
            }
            catch
            {
                // Any failure to read, parse or upgrade the file gives null, the same result as a
                // missing file. Callers cannot tell the two cases apart.
                return null;
            }
        }
        #endregion
    }
}
