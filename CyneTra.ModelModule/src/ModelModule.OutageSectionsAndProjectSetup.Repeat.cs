/*
 * Builds the tab-separated text sections that are added to a hydraulic model input file: outage
 * minimum pressures, a single leak entry, earthquake parameters with distances, fragility curve
 * points, and timed link close/open controls. It runs pipe-outage, general hydraulic and fire flow
 * simulations through the AssetService, ModelService and AppService singletons. Each run first
 * checks that the engine is loaded, that the active scenario has an input path, and that the model
 * is valid. It also manages the ArcGIS map layers for the network feature classes in the project
 * geodatabase. The SWMM settings and fire flow editors work on JSON deep copies, and a copy is
 * written back only when its dialog reports a save.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prism.Modularity;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Application;
using CyneTra.AssetModule;

//CyneTra.ModelModule - CyneTra Water Model Module
namespace CyneTra.ModelModule
{
    

    public partial class ModelModule: IModule
    {
        /// <summary>
        /// Builds the [OUTAGE] section and returns null when either the model info or the asset
        /// registry is missing. If node selection is off or its ID is blank, one line
        /// "ALL\t&lt;MinPressure&gt;" covers every node. Otherwise there is one line per model
        /// junction whose AssetId is in the saved selection's junction IDs. If the selection is not
        /// found, or it has no junction set, only the header is returned. Unlike the other
        /// builders, this one appends no trailing blank line.
        /// </summary>
        private static StringBuilder GetPipeOutageInpSection(PipeOutageInfo pOutageInfo)
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return null;
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return null;

            StringBuilder sbPipeOutage = new StringBuilder();
            string sHeader = "";
            double fHours = ModelUtl.GetHours(pOutageInfo.OutageTime);

            sHeader = "[OUTAGE]";
            sbPipeOutage.AppendLine(sHeader);
            string sContent = "";
            // Example: NodeSelection false and MinPressure 20 give the lines "[OUTAGE]" and
            // "ALL\t20". A NodeSelection of true with a whitespace-only ID takes the same branch.
            if (!pOutageInfo.NodeSelection || string.IsNullOrWhiteSpace(pOutageInfo.NodeSelectionID))
            {
                //ALL  Min Pressure Value
                sContent = string.Format("{0}\t{1}", "ALL", pOutageInfo.MinPressure);
                sbPipeOutage.AppendLine(sContent);
            }
            else
            {
                SelectionInfo pSInfo = AssetService.GetInstance().GetSelectionInfo(pOutageInfo.NodeSelectionID);
                if (pSInfo != null)
                {
                    var idSet = pSInfo.GetAssetIDs((int)WaterAssetType.Junction);
                    if (idSet != null && pModelInfo.Junctions != null)
                    {
                        // The loop walks the model's junctions and not the selection set, so the
                        // lines follow model order, and selected IDs that are not in the model are
                        // dropped.
                        foreach (var pJunc in pModelInfo.Junctions)
                        {
                            if (!idSet.Contains(pJunc.AssetId)) continue;
                            sContent = string.Format("{0}\t{1}", pJunc.AssetId, pOutageInfo.MinPressure);
                            sbPipeOutage.AppendLine(sContent);
                        }
                    }
                }
            }
            return sbPipeOutage;
        }
        /// <summary>
        /// Builds the [EPSLEAK] section from the registry's pipe break list. It returns null when
        /// the model, the registry or the break info is missing, when the list is empty, or when
        /// its first entry has an empty asset ID or a size of zero or less.
        /// </summary>
        public static StringBuilder GetPipeBreakAalysisSection()
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return null;
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return null;
            if (pAssetRegInfo.PipeBreakAnalysisInfo == null) return null;

            PipeBreakAnalysisInfo pPipeBreaks = pAssetRegInfo.PipeBreakAnalysisInfo;
            if (pPipeBreaks.PipeBraks == null || pPipeBreaks.PipeBraks.Count < 1) return null;
            // Only entry 0 is checked and written; any later entries in the list do not reach the
            // output.
            if (string.IsNullOrEmpty(pPipeBreaks.PipeBraks[0].AssetID) || pPipeBreaks.PipeBraks[0].Size <= 0) return null;

            StringBuilder sbPipeBreakAnalysis = new StringBuilder();
            string sHeader = "";
            sHeader = "[EPSLEAK]";
            sbPipeBreakAnalysis.AppendLine(sHeader);

            string sContent = "";
            // The columns are asset ID, size, the fixed value 2.7778, and the break time, followed
            // by a blank separator line.
            sContent = string.Format("{0}\t{1}\t{2}\t{3}", pPipeBreaks.PipeBraks[0].AssetID, pPipeBreaks.PipeBraks[0].Size, 2.7778, pPipeBreaks.PipeBraks[0].PipeBreakTime);
            sbPipeBreakAnalysis.AppendLine(sContent);

            sbPipeBreakAnalysis.AppendLine();
            return sbPipeBreakAnalysis;
        }
        /// <summary>
        /// Builds the [EARTHQUAKE] parameter line, then a [DISTANCE] block listing each active pipe
        /// and tank with its distance from the event point and an optional per-asset curve name. It
        /// returns null when the model, the registry or the earthquake info is missing.
        /// </summary>
        public static StringBuilder GetEarthquakeInpSection()
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return null;
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return null;
            if (pAssetRegInfo.EarthquakeInfo == null) return null;
            EarthquakeInfo pEQ = pAssetRegInfo.EarthquakeInfo;

            StringBuilder sbEarthquake = new StringBuilder();
            string sContent = "";
            // This writes default curves back into the shared EarthquakeInfo.
            // GetEarthquakeFRGCurve creates no defaults, so it emits these curve points only if
            // the curves already exist, for example after this method has run.
            if (pEQ.FragilityCurve == null) pEQ.FragilityCurve = pEQ.GetNewPipeFragilityCurve();
            if (pEQ.TankCurve == null) pEQ.TankCurve = pEQ.GetNewTankFragilityCurve();
            // The names written here ("AT_FRG", and "AT_TANKFRG" for tanks) are the same names
            // GetEarthquakeFRGCurve gives to the curve points. When a curve has no values, the
            // pipe column becomes "*" and the tank column is left empty.
            string sCurveName = "*";
            if (pEQ.FragilityCurve != null && pEQ.FragilityCurve.Values != null)
            {
                //FMGPWRXXX(-55, 0), (-46, 1), (-15, 1), (-8, 1)
                sCurveName = "AT_FRG";
            }

            string sTankCurve = "";
            //FMGTKNXXX(22, 1), (34, 1)
            if (pEQ.TankCurve != null && pEQ.TankCurve.Values != null)
            {
                sTankCurve = "AT_TANKFRG";
            }

            sbEarthquake.AppendLine("[EARTHQUAKE]");
            //Tag Param      MI    KM   KRockRatio   KSoilRatio  PWR-FRG  TANK-FRG
            sContent = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", pEQ.Magnitude, 1000, pEQ.RockRatio, pEQ.SoilRatio, sCurveName, sTankCurve);
            sbEarthquake.AppendLine(sContent);
            sbEarthquake.AppendLine();

            // Tanks are listed only inside this block, so a model with no pipes gets no [DISTANCE]
            // section at all, even if it has tanks.
            if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
            {
                sbEarthquake.AppendLine("[DISTANCE]");
                //Tag   Type   ID   Dist   FRG
                foreach (var pPipe in pModelInfo.Pipes)
                {
                    if (!pPipe.Active) continue;
                    // Pipes whose midpoint cannot be computed are left out of the distance list.
                    var pMid = CyneTra.AssetModule.GISTools.GetMidPoint(pPipe.Points);
                    if (pMid == null) continue;

                    // This is the straight-line distance in the model's X/Y units. Example: a
                    // midpoint at (3,4) and an event point at (0,0) give 5.
                    double dDist = Math.Sqrt((pMid.X - pEQ.X) * (pMid.X - pEQ.X) + (pMid.Y - pEQ.Y) * (pMid.Y - pEQ.Y));
                    string sCurve = "";
                    // A per-pipe curve from the dictionary overrides the default. Without one, the
                    // fourth column is empty.
                    if (pEQ.PipeCurveDictionary != null && pEQ.PipeCurveDictionary.ContainsKey(pPipe.AssetId))
                        sCurve = pEQ.PipeCurveDictionary[pPipe.AssetId];

                    sContent = string.Format("{0}\t{1}\t{2}\t{3}", "PIPE", pPipe.AssetId, dDist, sCurve);
                    sbEarthquake.AppendLine(sContent);
                }

                if (pModelInfo.Tanks != null)
                {
                    // The tank curve map is fetched once, before the loop, and is not rebuilt for
                    // each tank.
                    var pTankCurveDict = pEQ.GetTankCurveDictionary();
                    foreach (var pTank in pModelInfo.Tanks)
                    {
                        if (!pTank.Active) continue;
                        double dDist = Math.Sqrt((pTank.X - pEQ.X) * (pTank.X - pEQ.X) + (pTank.Y - pEQ.Y) * (pTank.Y - pEQ.Y));

                        string sCurve = "";
                        if (pTankCurveDict != null && pTankCurveDict.ContainsKey(pTank.AssetId))
                            sCurve = pTankCurveDict[pTank.AssetId];

                        sContent = string.Format("{0}\t{1}\t{2}\t{3}", "TANK", pTank.AssetId, dDist, sCurve);
                        sbEarthquake.AppendLine(sContent);
                    }
                }
                sbEarthquake.AppendLine();
            }
            return sbEarthquake;
        }
        /// <summary>
        /// Writes one line per curve point, in the form "&lt;name&gt;\t&lt;x&gt;\t&lt;y&gt;", for
        /// the pipe curve ("AT_FRG") and then the tank curve ("AT_TANKFRG"). Each Values[i] must
        /// hold at least two numbers. No section header is written. The method returns an empty
        /// builder, not null, when neither curve has values.
        /// </summary>
        public static StringBuilder GetEarthquakeFRGCurve()
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return null;
            if (pAssetRegInfo.EarthquakeInfo == null) return null;
            EarthquakeInfo pEQ = pAssetRegInfo.EarthquakeInfo;

            StringBuilder sbEatthquakeFRG = new StringBuilder();
            string sContent = "";
            //Power Fragility Curve
            //FMGPWRXXX(-55, 0), (-46, 1), (-15, 1), (-8, 1)
            if (pEQ.FragilityCurve != null && pEQ.FragilityCurve.Values != null)
            {
                Curve pCurve = pEQ.FragilityCurve;
                for (int i = 0; i < pCurve.Values.Length; i++)
                {
                    sContent = string.Format("{0}\t{1}\t{2}", "AT_FRG", pCurve.Values[i][0], pCurve.Values[i][1]);
                    sbEatthquakeFRG.AppendLine(sContent);
                }
            }
            if (pEQ.TankCurve != null && pEQ.TankCurve.Values != null)
            {
                //FMGTKNXXX(22, 1), (34, 1)
                Curve pCurve = pEQ.TankCurve;
                for (int i = 0; i < pCurve.Values.Length; i++)
                {
                    sContent = string.Format("{0}\t{1}\t{2}", "AT_TANKFRG", pCurve.Values[i][0], pCurve.Values[i][1]);
                    sbEatthquakeFRG.AppendLine(sContent);
                }
            }
            return sbEatthquakeFRG;
        }
        /// <summary>
        /// Builds control lines that close each isolated link at the outage time and, if Duration
        /// is positive, reopen it after Duration hours. A non-null pPipeDict acts as a filter, so
        /// IDs not in it are skipped; null writes every isolated link. It returns null when there
        /// is no isolation info or no isolated pipes.
        /// </summary>
        public static StringBuilder GetIsolationControls(Dictionary<string, Pipe> pPipeDict = null)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return null;
            if (pAssetRegInfo.IsolationInfo == null) return null;
            IsolationInfo pIsolation = pAssetRegInfo.IsolationInfo;
            if (pIsolation.IsolatedPipes == null || pIsolation.IsolatedPipes.Count < 1) return null;
           
            StringBuilder sbIsolation = new StringBuilder();
            string sContent = "";
            // The reopen time is the outage hours plus the duration, converted to whole seconds
            // and then formatted. Example: an outage at 2 hours with a Duration of 1.5 gives 3.5
            // hours, which is 12600 seconds. Fractions of a second are truncated by the int cast.
            double dHours = ModelUtl.GetHours(pIsolation.OutageTime) + pIsolation.Duration;
            string sNewTime = ModelUtl.GetControlTime((int)(dHours * 3600));


            if (pIsolation.IsolatedPipes != null && pIsolation.IsolatedPipes.Count > 0)
            {
                foreach (var sLinkID in pIsolation.IsolatedPipes)
                {
                    if (pPipeDict != null)
                    {
                        if (!pPipeDict.ContainsKey(sLinkID)) continue;
                    }
                    // The close line uses OutageTime exactly as stored, while the open line uses
                    // the reformatted sNewTime.
                    sContent = "LINK " + sLinkID + " CLOSED AT TIME " + pIsolation.OutageTime;
                    sbIsolation.AppendLine(sContent);

                    if (pIsolation.Duration > 0)
                    {
                        sContent = "LINK " + sLinkID + " OPEN AT TIME " + sNewTime;
                        sbIsolation.AppendLine(sContent);
                    }
                }
            }
            return sbIsolation;
        }
        /// <summary>
        /// Runs a pipe outage on the active scenario. It checks the engine, the input path, the
        /// model info and the pipe selection, saves the scenario data, and then passes the
        /// selections to ModelService.RunPipeOutage, which fills sErrMsg. Each failure before the
        /// run returns false; exceptions are caught and shown as a message.
        /// </summary>
        public static bool RunPipeOutage(PipeOutageInfo pPipeOutageInfo, ref string sErrMsg)
        {
            bool bResult = false;
            try
            {
                //Check nulls
                if (AssetService.GetInstance() == null) return false;

                // The engine check comes before any file work, so a missing engine fails without
                // touching the scenario files.
                if (!AppService.GetInstance().HasEngineDllLoaded())
                {
                    ServiceModule.ShowMsg("Error: engine dll hasn't been loaded.", MessageCategory.Error);
                    return false;
                }

                AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
                string sScenario = pAssetRegInfo.ActiveScenario;

                string sInpFile = AssetService.GetInstance().GetModelPath(sScenario, true);
                // An empty path means the scenario has no input file. The message differs for the
                // base scenario (empty or "BASE" in any case) and for a named scenario.
                if (string.IsNullOrEmpty(sInpFile))
                {
                    //no associated epanet file
                    if (string.IsNullOrEmpty(sScenario) || sScenario.ToUpper() == "BASE")
                        ServiceModule.ShowMsg("The project is not associated with any model.", MessageCategory.Error);
                    else
                        ServiceModule.ShowMsg("Could not find the associated input file for scenario '" + sScenario + "'.", MessageCategory.Error);
                    return bResult;
                }
                string sScnText = sScenario;
                if (string.IsNullOrEmpty(sScnText)) sScnText = "Base";

                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                // This exit shows no message.
                if (pModelInfo == null) return bResult;

                SelectionInfo pPipeSelection = AssetService.GetInstance().GetSelectionInfo(pPipeOutageInfo.PipeSelectionID);
                if (pPipeSelection == null)
                {
                    ServiceModule.ShowMsg("Outage pipe saved selection is empty.", MessageCategory.Error);
                    return false;
                }

                SelectionInfo pNodeSelection = null;
                // The node and tank selections are optional. Each stays null when its flag is off,
                // its ID is empty, or the saved selection is not found.
                if (pPipeOutageInfo.NodeSelection && !string.IsNullOrEmpty(pPipeOutageInfo.NodeSelectionID))
                {
                    pNodeSelection = AssetService.GetInstance().GetSelectionInfo(pPipeOutageInfo.NodeSelectionID);
                }

                SelectionInfo pTankSelection = null;
                if (pPipeOutageInfo.TankSelection && !string.IsNullOrEmpty(pPipeOutageInfo.TankSelectionID))
                {
                    pTankSelection = AssetService.GetInstance().GetSelectionInfo(pPipeOutageInfo.TankSelectionID);
                }

                // Saving first makes the input file on disk reflect the current scenario data
                // before the run reads it.
                if (!AssetService.GetInstance().SaveActiveScenarioData(true))
                {
                    ServiceModule.ShowMsg("Could not create INP file '" + sInpFile + "'.", MessageCategory.Error);
                    return false;
                }
                string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario);

                // The wait cursor is set only after every early return, so each path that sets it
                // reaches the reset after the try/catch, including the exception path.
                Cursor.Current = Cursors.WaitCursor;
                bool bIsRunComplete = false;
                //Call Csharp part
                bResult = ModelService.GetInstance().RunPipeOutage(sInpFile, pPipeOutageInfo, pPipeSelection, pNodeSelection, pTankSelection, ref sErrMsg, sOutputFile);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Error on model run. " + ex.Message, MessageCategory.Error);
            }
            Cursor.Current = Cursors.Default;
            return bResult;
        }
        /// <summary>
        /// Runs the main hydraulic simulation. It decides whether to use the ModelService model
        /// info or reload it from the CriticalityTool XML file, validates the model, exports the
        /// input file, and forwards all run flags to RunHydaulicModel. It returns false with a
        /// message on each failure, and exceptions are caught and shown.
        /// </summary>
        public static async Task<bool> RunWaterModel(bool bForceFireflowRun = false, bool bForceRunSystemCurve = false, bool bForceRunFFCapacityCurve = false,
            int nWKid = 0,
            bool bSilenceRun = false, bool bSkipMainSim = false, bool bRunSimuFF = false, bool bRunGroupFF = false, bool bRunResilence = false, bool bRunOutage = false, bool bRunEarthquake = false, bool bRunIsolation = false, double rMinPressure = -1, List<ValvePipeInfo> pValvePipeList = null, bool bSkipPopupMsg = false,
            FireflowZoneInfo pFFZoneInfo = null, bool bRunBreakAnalysis = false)
        {
            bool bResult = false;
            try
            {
                //Check nulls
                if (AssetService.GetInstance() == null) return false;

                if (!AppService.GetInstance().HasEngineDllLoaded())
                {
                    ServiceModule.ShowMsg("Error: engine dll hasn't been loaded.", MessageCategory.Error);
                    return false;
                }

                AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
                string sScenario = pAssetRegInfo.ActiveScenario;

                string sInpFile = AssetService.GetInstance().GetModelPath(sScenario, true);
                if (string.IsNullOrEmpty(sInpFile))
                {
                    //no associated epanet file
                    if (string.IsNullOrEmpty(sScenario) || sScenario.ToUpper() == "BASE")
                        ServiceModule.ShowMsg("The project is not associated with any model.", MessageCategory.Error);
                    else
                        ServiceModule.ShowMsg("Could not find the associated input file for scenario '" + sScenario + "'.", MessageCategory.Error);
                    return bResult;
                }
                string sScnText = sScenario;
                if (string.IsNullOrEmpty(sScnText)) sScnText = "Base";

                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return bResult;

                string sErrMsg = "";
                bool bReReadModelInfo = false;
                string sInpFile2 = CyneTra.AssetModule.CriticalityTool.GetWaterModelFilePath();
                string sModelInfoFilePath2 = CyneTra.AssetModule.CriticalityTool.GetWaterModelInfoFilePath();

                // A reload is wanted when CriticalityTool has no loaded model info or its input
                // path differs from the scenario's. Otherwise the current model info is validated
                // here.
                if (CyneTra.AssetModule.CriticalityTool._pWMI == null || sInpFile != sInpFile2)
                {
                    bReReadModelInfo = true;
                }
                else
                {
                    if (!pModelInfo.ValidateModel(ref sErrMsg))
                    {
                        ServiceModule.ShowMsg(sErrMsg, MessageCategory.Error);
                        return bResult;
                    }
                }

                // A fire flow solve is requested when either the RunFF flag or the ForceFFRun flag
                // is set in the registry.
                bool bFireFlowSolve = pAssetRegInfo.RunFF || pAssetRegInfo.ForceFFRun;

                if (bReReadModelInfo)
                {
                    if (!string.IsNullOrEmpty(sModelInfoFilePath2))
                    {
                        // The reload happens only when the XML path starts with the tool's input
                        // path, ignoring case (for example "net.inp" and "net.inp.xml"), and the
                        // file exists. Otherwise the ModelService model info is kept.
                        bool bFilePathHasInpFileBase = sModelInfoFilePath2.StartsWith(sInpFile2, StringComparison.CurrentCultureIgnoreCase);
                        if (bFilePathHasInpFileBase && System.IO.File.Exists(sModelInfoFilePath2))
                        {
                            pModelInfo = new WaterModelInfo();
                            // Only the local variable is replaced. The freshly loaded model is
                            // what gets exported and run, while ModelService.ModelInfo keeps its
                            // old instance.
                            pModelInfo.LoadXml(sModelInfoFilePath2);
                            if (!pModelInfo.ValidateModel(ref sErrMsg))
                            {
                                ServiceModule.ShowMsg(sErrMsg, MessageCategory.Error);
                                return bResult;
                            }
                        }
                    }
                }

                bool bGenerateInpFile = true;
                if (bGenerateInpFile)
                {
                    System.Text.StringBuilder sbAnalysisTime = null;
                    System.Text.StringBuilder sbOutageSection = null;
                    System.Text.StringBuilder sbDFSections = null;
                    double fSampleTime = -1;

                    WaterModelInfo pCurrModelInfo = ModelService.GetInstance().ModelInfo;

                    // This sets the run type on the shared registry before export, and it stays
                    // set after the method returns.
                    pAssetRegInfo.WaterRunType = WaterRunType.InpFileOnly;

                    if (pModelInfo != null)
                    {
                        if (!pModelInfo.ValidateModel(ref sErrMsg))
                        {
                            ServiceModule.ShowMsg(sErrMsg, MessageCategory.Error);
                            return false;
                        }

                        // No analysis-time, outage or extra sections are passed (all are null),
                        // and the sample time is -1; only the fire flow zone is supplied.
                        if (!pModelInfo.ExportEPANETInpFile(sInpFile, sbAnalysisTime, sbOutageSection, sbDFSections, fSampleTime, false, pFFZoneInfo, null, null, null, null, null))
                        {
                            ServiceModule.ShowMsg("Could not create INP file '" + sInpFile + "'.", MessageCategory.Error);
                            return false;
                        }
                    }
                }

                string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario);
                

                bResult = false;

                Cursor.Current = Cursors.WaitCursor;

                // pModelInfo may be the reloaded copy here, and bFireFlowSolve carries the
                // registry's fire flow flags alongside the forced-run argument.
                bResult = ModelService.GetInstance().RunHydaulicModel(pModelInfo, sInpFile, bForceFireflowRun,
                    bSkipMainSim, bRunSimuFF, bRunGroupFF, bRunResilence, bRunOutage, bRunEarthquake,bRunIsolation, rMinPressure, bFireFlowSolve, pValvePipeList, bSkipPopupMsg,
                    pFFZoneInfo, ref sErrMsg, sOutputFile);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Error on model run. " + ex.Message, MessageCategory.Error);
            }
            
            Cursor.Current = Cursors.Default;
            return bResult;
        }
        /// <summary>
        /// Runs one fire flow scenario on the given model info. It validates the model, sets the
        /// run type to FireflowScenario, exports the input file, calls RunFireflow, and shows a
        /// message when the run succeeds. Exceptions are caught and shown as a message.
        /// </summary>
        public static async Task<bool> RunHydrantFireflowModel(FireflowZoneInfo pFFZoneInfo, WaterModelInfo pModelInfo, bool bSilenceRun = false)
        {
            bool bResult = false;
            try
            {
                //Check nulls
                if (AssetService.GetInstance() == null) return false;

                if (!AppService.GetInstance().HasEngineDllLoaded())
                {
                    ServiceModule.ShowMsg("Error: engine dll hasn't been loaded.", MessageCategory.Error);
                    return false;
                }

                AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
                string sScenario = pAssetRegInfo.ActiveScenario;

                string sInpFile = AssetService.GetInstance().GetModelPath(sScenario, true);
                if (string.IsNullOrEmpty(sInpFile))
                {
                    //no associated epanet file
                    if (string.IsNullOrEmpty(sScenario) || sScenario.ToUpper() == "BASE")
                        ServiceModule.ShowMsg("The project is not associated with any model.", MessageCategory.Error);
                    else
                        ServiceModule.ShowMsg("Could not find the associated input file for scenario '" + sScenario + "'.", MessageCategory.Error);
                    return bResult;
                }

                string sScnText = sScenario;
                if (string.IsNullOrEmpty(sScnText)) sScnText = "Base";
                // This branch reads pFFZoneInfo.Name, so pFFZoneInfo must be non-null whenever
                // bSilenceRun is true.
                if (bSilenceRun)
                {
                    ServiceModule.ShowMsg("Running simulation of Fire Flow Scenario '" + pFFZoneInfo.Name + "'...", MessageCategory.Error);
                }

                string sErrMsg = "";
                bool bReReadModelInfo = true;

                if (pModelInfo != null)
                {
                    if (!pModelInfo.ValidateModel(ref sErrMsg))
                    {
                        ServiceModule.ShowMsg(sErrMsg, MessageCategory.Error);
                        return false;
                    }
                }

                pAssetRegInfo.WaterRunType = WaterRunType.FireflowScenario;
                //Export an inp file under the project folder
                if (!pModelInfo.ExportEPANETInpFile(sInpFile, null, null, null, -1, false, null))
                {
                    ServiceModule.ShowMsg("Could not create INP file '" + sInpFile + "'.", MessageCategory.Error);
                    return false;
                }
                string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario);

                Cursor.Current = Cursors.WaitCursor;
                bResult = ModelService.GetInstance().RunFireflow(pModelInfo, sInpFile, pFFZoneInfo, ref sErrMsg, sOutputFile);

                // The success message needs both a true result and a zone, because the message
                // uses the zone's name.
                if (bResult && pFFZoneInfo != null) ServiceModule.ShowMsg("Run was successful on Fire Flow Scenario '" + pFFZoneInfo.Name + "'.", MessageCategory.Error);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Error on model run. " + ex.Message, MessageCategory.Error);
            }
            Cursor.Current = Cursors.Default;

            return bResult;
        }
        /// <summary>
        /// Removes the registered asset layer for each asset type of the project's network kind,
        /// looping from the Last enum value down to 0, and then removes leftover layers of the
        /// other kind. ArcGIS Pro requires Map.RemoveLayer to run on its main CIM thread;
        /// LoadExistingTwinLayersAsync calls this inside QueuedTask.Run.
        /// </summary>
        public static void RemoveDuplicatedLayer()
        {
            if (MapView.Active == null) return;
            if (MapView.Active.Map == null) return;

            bool bIsWater = AssetService.GetInstance().AssetRegInfo.IsWater();
            if (bIsWater)
            {
                // The int cast indexes the asset layer lookup, and the loop visits every integer
                // from Last down to 0.
                for (WaterAssetType iAssetType = WaterAssetType.Last; (int)iAssetType >= 0; iAssetType--)
                {
                    FeatureLayer pLayer = AssetModule.AssetModule.GetAssetLayer((int)iAssetType);
                    if (pLayer == null) continue;
                    MapView.Active.Map.RemoveLayer(pLayer);
                }
            }
            else
            {
                for (SewerAssetType iAssetType = SewerAssetType.Last; (int)iAssetType >= 0; iAssetType--)
                {
                    FeatureLayer pLayer = AssetModule.AssetModule.GetAssetLayer((int)iAssetType);
                    if (pLayer == null) continue;
                    MapView.Active.Map.RemoveLayer(pLayer);
                }
            }
            RemoveLeftoverLayers();
        }
        /// <summary>
        /// Removes layers of the opposite network kind, found by enum name: a water project drops
        /// layers named after sewer asset types, and a sewer project drops layers named after water
        /// asset types. This clears layers left from a previous project of the other kind.
        /// </summary>
        public static void RemoveLeftoverLayers()
        {
            if (MapView.Active == null) return;
            if (MapView.Active.Map == null) return;

            bool bIsWater = AssetService.GetInstance().AssetRegInfo.IsWater();
            if (!bIsWater)
            {
                for (WaterAssetType iAssetType = WaterAssetType.Last; (int)iAssetType >= 0; iAssetType--)
                {
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(iAssetType.ToString());
                    if (pLayer == null) continue;
                    MapView.Active.Map.RemoveLayer(pLayer);
                }
            }
            else
            {
                for (SewerAssetType iAssetType = SewerAssetType.Last; (int)iAssetType >= 0; iAssetType--)
                {
                    FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(iAssetType.ToString());
                    if (pLayer == null) continue;
                    MapView.Active.Map.RemoveLayer(pLayer);
                }
            }
        }
        /// <summary>
        /// If Init fails, the dialog is never shown.
        /// </summary>
        public static void CreateNewAquaTwinProject(ArcGIS.Desktop.Mapping.Map pMap)
        {
            frmCreateNewGeodatabase frmCreateDB = new frmCreateNewGeodatabase();
            if (!frmCreateDB.Init(pMap)) return;
            frmCreateDB.ShowDialog();
        }
        /// <summary>
        /// Clears the existing asset layers, then adds one layer per asset type from
        /// Model.gdb\Network\&lt;type name&gt; in the project folder, and points the registry's
        /// layer mapping for that type at the name with "AssetID" as the ID field. It then resets
        /// the map and zooms to the junction layer. It returns false only when there is no project
        /// folder.
        /// </summary>
        public static async Task<bool> LoadExistingTwinLayersAsync(ArcGIS.Desktop.Mapping.Map pMap)
        {
            string sProjectFolder = ProjectService.GetInstance().GetProjectFolder(true);
            if (string.IsNullOrEmpty(sProjectFolder))
                return false;

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            bool bIsWater = regInfo.IsWater();

            // The layer removal and creation run inside QueuedTask.Run because ArcGIS Pro requires
            // map changes to happen on its main CIM thread.
            await QueuedTask.Run(() =>
            {
                RemoveDuplicatedLayer();

                if (bIsWater)
                {
                    for (WaterAssetType iAssetType = WaterAssetType.Last; (int)iAssetType >= 0; iAssetType--)
                    {
                        try
                        {
                            // A failed layer creation, for example a missing feature class, is
                            // swallowed so the other types still load.
                            Uri featureClassPath = new Uri(sProjectFolder + "\\Model.gdb\\Network\\" + iAssetType.ToString());
                            LayerFactory.Instance.CreateLayer(featureClassPath, pMap);
                        }
                        catch { }

                        // The mapping is updated even when creating the layer threw, so the
                        // registry can name a layer that is not in the map.
                        regInfo.LayerMappingInfo((int)iAssetType).LayerName = iAssetType.ToString();
                        regInfo.LayerMappingInfo((int)iAssetType).IDField = "AssetID";
                    }
                }
                else
                {
                    for (SewerAssetType iAssetType = SewerAssetType.Last; (int)iAssetType >= 0; iAssetType--)
                    {
                        try
                        {
                            Uri featureClassPath = new Uri(sProjectFolder + "\\Model.gdb\\Network\\" + iAssetType.ToString());
                            LayerFactory.Instance.CreateLayer(featureClassPath, pMap);
                        }
                        catch { }

                        regInfo.LayerMappingInfo((int)iAssetType).LayerName = iAssetType.ToString();
                        regInfo.LayerMappingInfo((int)iAssetType).IDField = "AssetID";
                    }
                }
            });

            // This runs after the queued work completes, so the map reset and the zoom see the new
            // layers.
            MappingTool.ResetMapAsync();
            if (bIsWater) MappingTool.ZoomToLayer((int)WaterAssetType.InpJunction);
            else MappingTool.ZoomToLayer((int)SewerAssetType.InpJunction);

            return true;
        }
        /// <summary>
        /// Creates Model.gdb in the project folder with the water or sewer schema and the given
        /// spatial reference. When bAddToMap is set, it then loads its layers. It returns true
        /// whenever the geodatabase is created, whatever the layer load returns, and returns false
        /// when there is no project folder or creation fails.
        /// </summary>
        public static async Task<bool> CreateNewDatabaseAsync(ArcGIS.Core.Geometry.SpatialReference pSpatialRef, ArcGIS.Desktop.Mapping.Map pMap, bool bAddToMap = true, bool bIncludeModelingFields = true)
        {
            string sProjectFolder = ProjectService.GetInstance().GetProjectFolder(true);
            if (string.IsNullOrEmpty(sProjectFolder)) return false;

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            bool bIsWater = regInfo.IsWater();
            if (AssetModule.GISTools.CreateWaterGeodatabase(bIsWater, sProjectFolder + "\\Model.gdb", pSpatialRef))
            {
                if (bAddToMap)
                {
                    await LoadExistingTwinLayersAsync(pMap);
                }
                return true;
            }

            return false;
        }
        /// <summary>
        /// Edits the SWMM climatology through a dialog. A missing climatology is replaced by a new
        /// default object for editing, and it is stored only if the user saves.
        /// </summary>
        public static void EditClimatology()
        {
            CyneTra.Core.SWMM.SWMMModelInfo pSModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pSModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Error);
                return;
            }

            //Object class that stores input data for the project
            Editor.SWMM.Climatology pClimatology = pSModelInfo.Climatology;
            if (pClimatology == null) pClimatology = new CyneTra.Editor.SWMM.Climatology();

            // The JSON round trip gives an independent deep copy, so cancelling leaves the stored
            // climatology untouched. On save, the dialog's m_pValue replaces it.
            var pEditData = Newtonsoft.Json.JsonConvert.DeserializeObject<CyneTra.Editor.SWMM.Climatology>(Newtonsoft.Json.JsonConvert.SerializeObject(pClimatology));
            CyneTra.ModelModule.SWMM.frmClimatology frmCla = new CyneTra.ModelModule.SWMM.frmClimatology();
            if (!frmCla.Init(pEditData)) return;
            frmCla.ShowDialog();
            if (!frmCla.m_bSave) return;
            pSModelInfo.Climatology = frmCla.m_pValue;
        }
        /// <summary>
        /// Edits the SWMM interface file list in the same way: an empty list stands in for null,
        /// the dialog edits a JSON deep copy, and the model is updated only when the dialog saves.
        /// </summary>
        public static void EditInterfaceFiles()
        {
            CyneTra.Core.SWMM.SWMMModelInfo pSModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pSModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Error);
                return;
            }

            var pValue = pSModelInfo.InterfaceFiles;
            if (pValue == null) pValue = new List<CyneTra.Editor.SWMM.InterfaceFile>();

            var pEditData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CyneTra.Editor.SWMM.InterfaceFile>>(Newtonsoft.Json.JsonConvert.SerializeObject(pValue));
            CyneTra.ModelModule.SWMM.frmInterfaceFile frmDialog = new CyneTra.ModelModule.SWMM.frmInterfaceFile();
            if (!frmDialog.Init(pEditData)) return;
            frmDialog.ShowDialog();
            if (!frmDialog.m_bSave) return;
            pSModelInfo.InterfaceFiles = frmDialog.m_pValue;
        }
        /// <summary>
        /// Edits the SWMM time events list through the same copy, edit and save-back sequence as
        /// the interface files.
        /// </summary>
        public static void EditTimeEvents()
        {
            CyneTra.Core.SWMM.SWMMModelInfo pSModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (pSModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Error);
                return;
            }

            var pValue = pSModelInfo.TimeEvents;
            if (pValue == null) pValue = new List<CyneTra.Editor.SWMM.TimeEvent>();

            var pEditData = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CyneTra.Editor.SWMM.TimeEvent>>(Newtonsoft.Json.JsonConvert.SerializeObject(pValue));
            CyneTra.ModelModule.SWMM.frmTimeEvents frmDialog = new CyneTra.ModelModule.SWMM.frmTimeEvents();
            if (!frmDialog.Init(pEditData)) return;
            frmDialog.ShowDialog();
            if (!frmDialog.m_bSave) return;
            pSModelInfo.TimeEvents = frmDialog.m_pValue;
        }
        /// <summary>
        /// Opens the system safety editor for a named fire flow scenario, and does nothing if the
        /// name is unknown. Without bClone, the dialog edits the registered object itself. With
        /// bClone, the user first names a new scenario; a deep copy of the existing one is renamed
        /// and edited, and it is added to the tree and logged only if that dialog is confirmed.
        /// </summary>
        public static void EditFireflowZone(string sName, bool bClone=false)
        {
            FireflowZoneInfo pInfo = AssetService.GetInstance().GetFireflowZoneInfo(sName);
            if (pInfo == null) return;
            if(bClone)
            {
                AssetNameInfo pAssetNameInfo = new AssetNameInfo();
                frmCreateNewFireflowZone frmDialog2 = new frmCreateNewFireflowZone();
                if (!frmDialog2.Init(pAssetNameInfo)) return;
                frmDialog2.ShowDialog();
                if (!frmDialog2.m_bOK) return;
                // A cancelled naming dialog or an empty name ends the clone before any copy is
                // made.
                if (string.IsNullOrEmpty(pAssetNameInfo.Name)) return;

                // Round-tripping through JSON gives the clone its own nested objects, so edits to
                // it do not change the source scenario.
                var pNewInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<FireflowZoneInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(pInfo));
                pInfo = pNewInfo;
                pInfo.Name = pAssetNameInfo.Name;
                pInfo.Description = pAssetNameInfo.Comment;
            }

            frmSystemSafety frmSS = new frmSystemSafety();
            if (frmSS.Init(pInfo))
            {
                frmSS.ShowDialog();
            }
            if (bClone && frmSS.m_bOK)
            {
                CyneTra.AssetModule.DocWinData.Instance.AddFireflowToTree(pInfo.Name);
                Logger.AddLog(LogArea.HydraulicScenario, LogAction.Clone, "Fire Flow", pInfo.Name, "Clone Fire Flow scenario.");
            }
        }
        /// <summary>
        /// Opens the editor without blocking and returns the form, or null when it cannot be
        /// opened.
        /// </summary>
        public static frmSystemSafety OpenFireflowSystemSafety(string sName, bool bCreateIfMissing = false)
        {
            return OpenFireflowSystemSafetyCore(sName, bCreateIfMissing, false, null);
        }
        // added for showing modal dialog from Project Outliner double click editor
        public static void OpenFireflowSystemSafetyModal(string sName, bool bCreateIfMissing, Action<frmSystemSafety> onShown)
        {
            // Opens the editor as a modal dialog and discards the returned form. onShown runs
            // before ShowDialog blocks, so the caller can adjust the form first.
            OpenFireflowSystemSafetyCore(sName, bCreateIfMissing, true, onShown);
        }

        /// <summary>
        /// Returns null for a blank name, for an unknown name when bCreateIfMissing is false, or
        /// when Init fails. A missing scenario is created only as an unregistered object, named
        /// sName with an empty description.
        /// </summary>
        private static frmSystemSafety OpenFireflowSystemSafetyCore(string sName, bool bCreateIfMissing, bool showModal, Action<frmSystemSafety> onShown)
        {
            if (string.IsNullOrWhiteSpace(sName))
                return null;

            var pInfo = AssetService.GetInstance().GetFireflowZoneInfo(sName);
            bool bCreatingNew = pInfo == null && bCreateIfMissing;
            if (pInfo == null && bCreateIfMissing)
            {
                pInfo = new FireflowZoneInfo
                {
                    Name = sName,
                    Description = ""
                };
            }

            if (pInfo == null)
                return null;

            var frm = new frmSystemSafety();
            if (!frm.Init(pInfo))
                return null;

            if (bCreatingNew)
            {
                // The handler is attached only for new scenarios. It adds the scenario to the tree
                // and logs it only if the form closes with OK, which covers both modal and
                // modeless use. In the modeless case it runs after this method has returned.
                frm.FormClosed += (_, _) =>
                {
                    if (frm.m_bOK && DocWinData.Instance != null)
                    {
                        DocWinData.Instance.AddFireflowToTree(pInfo.Name);
                        Logger.AddLog(LogArea.HydraulicScenario, LogAction.Add, "Fire Flow", pInfo.Name, "Create Fire Flow scenario.");
                    }
                };
            }

            // onShown is invoked before the form is displayed.
            onShown?.Invoke(frm);

            if (showModal)
            {
                frm.ShowDialog();
            }
            else
            {
                // Show returns at once. The caller receives the open form, and any new-scenario
                // registration waits for FormClosed.
                frm.Show();
                frm.BringToFront();
            }

            return frm;
        }

    }
}
