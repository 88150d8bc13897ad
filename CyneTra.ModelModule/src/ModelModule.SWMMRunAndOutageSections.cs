/*
 * Runs the sewer engine for the active scenario and builds text sections for water model input
 * files from settings kept on the asset registry. RunSWMMModelCore reserves native work, checks
 * the engine and input file, and loads or reuses the cached model info. It then saves scenario
 * data, regenerating the input when options require it, and optionally exports 2D files. After the
 * run it reads the results into the model info and publishes it back on ModelService. The section
 * builders each read ModelService.ModelInfo and AssetService.AssetRegInfo and return null when
 * these are missing. RunPipeOutage and RunWaterModel pass their work on to ModelService and
 * RunWaterModelCore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Pump = CyneTra.Core.Water.Pump;
using Junction = CyneTra.Core.Water.Junction;
using CyneTra.Core.Utl;
using COMMON = CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using System.Windows.Forms;
using System.IO;
using CyneTra.AssetModule;
using ArcGIS.Core.Geometry;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : Prism.Modularity.IModule
    {
        /// <summary>
        /// Returns true only when the engine run reports success and the output has been read
        /// without an exception. Any supplied temperature, 2D area or outage info forces the input
        /// file to be rewritten before the run. bSilenceRun sends status through ShowMsg instead of
        /// message boxes, and nWKid overrides the spatial reference taken from GIS when it is
        /// positive.
        /// </summary>
        static async Task<bool> RunSWMMModelCore(int nWKid, bool bSilenceRun, TemperatureModelInfo pTempModelInfo,
            TwoDAreaInfo p2DAreaInfo, SWMMOutageInfo pOutageInfo, string s2DModelName, CyneTra.Core.Info.ProgressStatusInfo pProgressStatusInfo,
            ModelRunTerminalPresentation terminalPresentation)
        {
            // The reservation is disposed when the method exits, including every early return. If
            // there is no ModelService instance, or TryReserve gives back null, the method returns
            // false before any message or cursor change.
            using var nativeReservation = ModelService.GetInstance()?.NativeWork
                .TryReserve(pProgressStatusInfo);
            if (nativeReservation == null) return false;

            bool bResult = false;
            try
            {
                // A missing AssetService ends the run with false and shows no message.
                if (AssetService.GetInstance() == null) return false;

                if (!AppService.GetInstance().HasSWMMEngineDllLoaded())
                {
                    ServiceModule.ShowMsg("Error: sewer engine dll hasn't been loaded.", MessageCategory.Error);
                    return false;
                }

                AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
                string sScenario = pAssetRegInfo.ActiveScenario;
                // An empty path gets one of two messages. The base wording is used when the
                // scenario is empty or equals "BASE" in any letter case.
                string sInpFile = AssetService.GetInstance().GetModelPath(sScenario);
                if (String.IsNullOrEmpty(sInpFile))
                {
                    if (String.IsNullOrEmpty(sScenario) || sScenario.ToUpper() == "BASE")
                        ServiceModule.ShowMsg("The project is not associated with any model.", MessageCategory.Error);
                    else
                        ServiceModule.ShowMsg("Could not find the associated input file for scenario '" + sScenario + "'.", MessageCategory.Error);
                    return bResult;
                }
                // The file only has to exist already when regeneration is off. With regeneration
                // on, SaveActiveScenarioData below writes it before the run.
                if (!pAssetRegInfo.RegenerateInput)
                {
                    if (!File.Exists(sInpFile))
                    {
                        ServiceModule.ShowMsg("File '" + sInpFile + "' doesn't exist. To create an input file, please turn on option 'Re-generate input file before model run' on Digital Twin Options dialog box.", MessageCategory.Error);
                        return bResult;
                    }
                }
                
                // The name used in status messages; an empty scenario is shown as "Base".
                string sScnText = sScenario;
                if (String.IsNullOrEmpty(sScnText)) sScnText = "Base";

                if (bSilenceRun)
                {
                    ServiceModule.ShowMsg("Running simulation of scenario '" + sScnText + "'...");
                }
                string sErrMessage = "";

                #region Read model info
                // The cached model info from ModelService is reused when it holds data, so a
                // repeat run does not parse the input file again.
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                bool bReReadModelInfo = true;
                if (pModelInfo != null)
                {
                    string sRunFile = AssetService.GetInstance().GetModelRunPath(sScenario);
                    if (!File.Exists(sRunFile))
                    {
                        bReReadModelInfo = true;
                    }
                    else
                    {
                        if (!pModelInfo.IsModelEmpty())
                        {
                            bReReadModelInfo = false;
                        }
                    }
                }

                // The input file is parsed only when there is no cache or the cache is empty, and
                // only if the file is on disk. Otherwise pModelInfo keeps its cached value, or
                // null.
                if ((pModelInfo == null || pModelInfo.IsModelEmpty()) && File.Exists(sInpFile))
                {
                    // On failure GetSWMMModelInfo returns null and leaves the reason in
                    // sErrMessage, which is then shown as an error.
                    pModelInfo = SWMMModelInfo.GetSWMMModelInfo(sInpFile, ref sErrMessage);
                    if (pModelInfo == null)
                    {
                        ServiceModule.ShowMsg(sErrMessage, MessageCategory.Error);
                        return false;
                    }
                }
                if (pModelInfo != null)
                {
                    // Validation runs on either the cached or the freshly parsed model, and a
                    // failure stops the run before any file is saved.
                    if (!pModelInfo.ValidateModel(ref sErrMessage))
                    {
                        ServiceModule.ShowMsg(sErrMessage, MessageCategory.Error);
                        return false;
                    }
                }
                #endregion

                // Regeneration happens when RegenerateInput is on, when temperature or 2D info is
                // given, or when outage info is given. Example: RegenerateInput false with all
                // three infos null goes to the else branch; the same case with an outage info
                // still regenerates.
                if (!(pAssetRegInfo.RegenerateInput == false && pTempModelInfo == null && p2DAreaInfo == null) || pOutageInfo != null)
                {
                    if (!AssetService.GetInstance().SaveActiveScenarioData(true, null, null, null, -1, pTempModelInfo, p2DAreaInfo, false, null, pOutageInfo))
                    {
                        ServiceModule.ShowMsg("Could not create INP file '" + sInpFile + "'.", MessageCategory.Error);
                        return false;
                    }
                }
                else
                {
                    // Saves scenario data with false as the first argument and ignores the result,
                    // so a failed save here does not stop the run.
                    AssetService.GetInstance().SaveActiveScenarioData(false, null, null, null, -1, null, null, false);
                }
                // The 2D model name is stored on the model info before the run, so it is part of
                // what is published after a successful run.
                pModelInfo.TwoDModel = s2DModelName;
                //assuming run outputs to project directory
                string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario, "");
                // With no 2D area, the engine gets an empty 2D directory and nRainOnMesh stays 1.
                // With an area, its sidecar files are exported first and Rain2D sets the flag to 1
                // or 0.
                string s2DDirectory = "";

                int nRainOnMesh = 1;
                if (p2DAreaInfo != null)
                {
                    s2DDirectory = AssetService.GetInstance().Get2DModelDirectory(s2DModelName);
                    // A failed export stops the run with the export error appended, so the engine
                    // never runs on stale 2D inputs.
                    if (!TwoDModelUtl.ExportAreaSidecarFiles(p2DAreaInfo, s2DDirectory, ref sErrMessage))
                    {
                        ServiceModule.ShowMsg("Could not refresh 2D model input files. " + sErrMessage, MessageCategory.Error);
                        return false;
                    }
                    nRainOnMesh = p2DAreaInfo.Rain2D == true ? 1 : 0;
                }

                // Disabled is kept when any step of the OptionSimulation.OptionGeneral chain is
                // null.
                SteadyStateType nSteadyStateType = SteadyStateType.Disabled;
                if (pModelInfo != null && pModelInfo.OptionSimulation != null && pModelInfo.OptionSimulation.OptionGeneral != null)
                {
                    nSteadyStateType = pModelInfo.OptionSimulation.OptionGeneral.SteadyStateType;
                }

                // Wait cursor during the engine run; it is reset to Default after the try/catch on
                // normal completion and after a caught exception.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                bool runSucceeded;
                // The overload taking pProgressStatusInfo is used only when the caller supplied
                // one.
                if (pProgressStatusInfo == null)
                    runSucceeded = ModelService.GetInstance().RunSWMMModel(sInpFile, sOutputFile, s2DDirectory, nRainOnMesh, nSteadyStateType);
                else
                    runSucceeded = ModelService.GetInstance().RunSWMMModel(pProgressStatusInfo, sInpFile, sOutputFile, s2DDirectory, nRainOnMesh, nSteadyStateType);
                // After success, the network index is built from the output file, the peaking
                // results are cleared, the summary is read, and design capacity is recomputed. The
                // last two use the registry's precision, unit and capacity settings.
                if (runSucceeded)
                {
                    pModelInfo.PopulateNetworkIndex(sOutputFile, ref sErrMessage);
                    pModelInfo.ResetPeakingResults();
                    pModelInfo.ReadOutputSummary(sOutputFile, ref sErrMessage, pAssetRegInfo.FlowPrecision, pAssetRegInfo.OutputPrecision, pAssetRegInfo.SWMMUnitInfos);
                    pModelInfo.UpdateDesignCapacity(pAssetRegInfo.MaxDD, pAssetRegInfo.ConduitCapacities, pAssetRegInfo.FlowPrecision, pAssetRegInfo.SWMMUnitInfos);

                    // Publishing the updated model info on ModelService makes these results the
                    // current ones for any later reader of SWMMModelInfo.
                    ModelService.GetInstance().SWMMModelInfo = pModelInfo;

                    string outfile = "";
                    string sProjectPath = AssetService.GetInstance().GetAssetDataPath();
                    if (String.IsNullOrEmpty(sScenario) || sScenario.ToUpper() == "BASE")
                    {
                        outfile = sProjectPath + "\\Base.run";
                    }
                    else
                    {
                        outfile = sProjectPath + "\\" + sScenario + "\\model.run";
                    }
                    // This is the only await in the method. The GIS spatial reference is fetched
                    // only when the caller passed zero or a negative WKid.
                    if (nWKid > 0)
                        ModelService.GetInstance().SWMMModelInfo.WKid = nWKid;
                    else
                        ModelService.GetInstance().SWMMModelInfo.WKid = await GISTools.GetSpatialReferenceWkidAsync();
                    // Saves scenario data again without regeneration, after the results and WKid
                    // have been set on the model info.
                    AssetService.GetInstance().SaveActiveScenarioData(false);

                    if (!bSilenceRun)
                    {
                        // The modal appears only when the presentation policy allows it. A
                        // canceled status produces the interrupted message, even though the engine
                        // reported success.
                        if (ModelRunTerminalPresentationPolicy.ShouldShowRunStatusModal(terminalPresentation))
                        {
                            // Cancel state comes from the caller's progress info, falling back to
                            // the service's own progress info.
                            var pStatusInfo = pProgressStatusInfo ?? ModelService.GetInstance().ProgressStatusInfo;
                            if (pStatusInfo != null && pStatusInfo.Canceled)
                                System.Windows.Forms.MessageBox.Show("The simulation run was interrupted. You can still view the results up to the point you stopped the simulation.", "Run Status",
                                    MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                            else
                                System.Windows.Forms.MessageBox.Show("Run was successful.", "Run Status",
                                    MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                        }
                    }
                    else
                        ServiceModule.ShowMsg("Run was successful on scenario '" + sScnText + "'.");
                    bResult = true;
                }
                else
                {
                    // On a failed interactive run, the failure goes to the message log when any
                    // progress info is available, and to a message box otherwise.
                    if (!bSilenceRun)
                    {
                        var pStatusInfo = pProgressStatusInfo ?? ModelService.GetInstance().ProgressStatusInfo;
                        if (pStatusInfo != null)
                        {
                            ServiceModule.ShowMsg("Run failed.");
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("Run failed.", "Run Status");
                        }
                    }
                    else
                        ServiceModule.ShowMsg("Run failed on scenario '" + sScnText + "'.");
                }
            }
            catch (Exception ex)
            {
                // The exception text is shown and bResult stays false, because it is set to true
                // only as the last step of the success branch.
                ServiceModule.ShowMsg("Error on model run. " + ex.Message);
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            return bResult;
        }

        /// <summary>
        /// Builds an [OUTAGE] section from the registry's OutageInfo, creating and storing a
        /// default OutageInfo when none exists. Pump lines carry ID, outage start in hours and
        /// duration. They are followed by node lines carrying ID and minimum pressure.
        /// </summary>
        public static StringBuilder GetOutageInpSection()
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return null;

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return null;

            if (pAssetRegInfo.OutageInfo == null)
                pAssetRegInfo.OutageInfo = new OutageInfo();
            OutageInfo pOutageInfo = pAssetRegInfo.OutageInfo;

            StringBuilder sbInpSection = new StringBuilder();
            string sLine = "";
            double rHours = ModelUtl.GetHours(pOutageInfo.OutageTime);

            sbInpSection.AppendLine("[OUTAGE]");
            // Pump selection off, or an empty selection ID, gives a single line such as
            // "ALL\t<hours>\t<duration>" covering every pump.
            if (!pOutageInfo.PumpSelection || String.IsNullOrWhiteSpace(pOutageInfo.PumpSelectionID))
            {
                sLine = String.Format("{0}\t{1}\t{2}", "ALL", rHours, pOutageInfo.Duration);
                sbInpSection.AppendLine(sLine);
            }
            else
            {
                // A selection that cannot be found, or a model without pumps, writes no pump lines
                // at all, and the section still goes on to the node part.
                SelectionInfo pSelInfo = AssetService.GetInstance().GetSelectionInfo(pOutageInfo.PumpSelectionID);
                if (pSelInfo != null)
                {
                    HashSet<string> pIds = pSelInfo.GetAssetIDs(SelectionInfo.enumLayerTypeID.PUMP);
                    if (pIds!=null && pModelInfo.Pumps != null)
                    {
                        // Pumps are listed in model order. Selected IDs that match no model pump
                        // are silently left out.
                        foreach (Pump pPump in pModelInfo.Pumps)
                        {
                            if (!pIds.Contains(pPump.AssetId)) continue;
                            sLine = String.Format("{0}\t{1}\t{2}", pPump.AssetId, rHours, pOutageInfo.Duration);
                            sbInpSection.AppendLine(sLine);
                        }
                    }
                }
            }

            // Same rule for nodes: one "ALL\t<pressure>" line unless a named node selection is on.
            if (!pOutageInfo.NodeSelection || String.IsNullOrWhiteSpace(pOutageInfo.NodeSelectionID))
            {
                sLine = String.Format("{0}\t{1}", "ALL", pOutageInfo.MinPressure);
                sbInpSection.AppendLine(sLine);
            }
            else
            {
                SelectionInfo pSelInfo = AssetService.GetInstance().GetSelectionInfo(pOutageInfo.NodeSelectionID);
                if (pSelInfo != null)
                {
                    HashSet<string> pIds = pSelInfo.GetAssetIDs(SelectionInfo.enumLayerTypeID.JUNCTION);
                    if (pIds != null && pModelInfo.Junctions != null)
                    {
                        // Only junctions whose AssetId is in the selection get a line, each with
                        // the same MinPressure.
                        foreach (Junction pJunction in pModelInfo.Junctions)
                        {
                            if (!pIds.Contains(pJunction.AssetId)) continue;
                            sLine = String.Format("{0}\t{1}", pJunction.AssetId, pOutageInfo.MinPressure);
                            sbInpSection.AppendLine(sLine);
                        }
                    }
                }
            }
            return sbInpSection;
        }
        /// <summary>
        /// Writes only the node part of an [OUTAGE] section for the given pipe outage, with no pump
        /// lines. The rules are the same as the node block of GetOutageInpSection, but the settings
        /// come from the argument.
        /// </summary>
        static StringBuilder GetPipeOutageInpSection(PipeOutageInfo pOutageInfo)
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return null;

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return null;

            StringBuilder sbInpSection = new StringBuilder();
            string sLine = "";
            double rHours = ModelUtl.GetHours(pOutageInfo.OutageTime);

            sbInpSection.AppendLine("[OUTAGE]");
            if (!pOutageInfo.NodeSelection || String.IsNullOrWhiteSpace(pOutageInfo.NodeSelectionID))
            {
                sLine = String.Format("{0}\t{1}", "ALL", pOutageInfo.MinPressure);
                sbInpSection.AppendLine(sLine);
            }
            else
            {
                SelectionInfo pSelInfo = AssetService.GetInstance().GetSelectionInfo(pOutageInfo.NodeSelectionID);
                if (pSelInfo != null)
                {
                    HashSet<string> pIds = pSelInfo.GetAssetIDs(SelectionInfo.enumLayerTypeID.JUNCTION);
                    if (pIds != null && pModelInfo.Junctions != null)
                    {
                        foreach (Junction pJunction in pModelInfo.Junctions)
                        {
                            if (!pIds.Contains(pJunction.AssetId)) continue;
                            sLine = String.Format("{0}\t{1}", pJunction.AssetId, pOutageInfo.MinPressure);
                            sbInpSection.AppendLine(sLine);
                        }
                    }
                }
            }
            return sbInpSection;
        }

        /// <summary>
        /// Builds an [EPSLEAK] section from the first entry of PipeBraks only. It returns null when
        /// there is no entry, when that entry's AssetID is empty, or when its Size is zero or
        /// negative.
        /// </summary>
        public static StringBuilder GetPipeBreakAalysisSection()
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return null;
            //EPS system has only 1 leak so far
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return null;
            if (pAssetRegInfo.PipeBreakAnalysisInfo == null) return null;

            PipeBreakAnalysisInfo pInfo = pAssetRegInfo.PipeBreakAnalysisInfo;
            if (pInfo.PipeBraks == null || pInfo.PipeBraks.Count < 1) return null;
            if (string.IsNullOrEmpty(pInfo.PipeBraks[0].AssetID) || pInfo.PipeBraks[0].Size <= 0) return null;

            StringBuilder sbInpSection = new StringBuilder();
            string sLine = "";
            sbInpSection.AppendLine("[EPSLEAK]");
            // The line fields are asset ID, size, the fixed value 2.7778, and break time. A blank
            // line ends the section.
            sLine = String.Format("{0}\t{1}\t{2}\t{3}", pInfo.PipeBraks[0].AssetID, pInfo.PipeBraks[0].Size, 2.7778, pInfo.PipeBraks[0].PipeBreakTime);
            sbInpSection.AppendLine(sLine);
            sbInpSection.AppendLine();
            return sbInpSection;
        }

        /// <summary>
        /// Builds an [EARTHQUAKE] header line plus a [DISTANCE] list of active pipes and tanks with
        /// their distance to the epicentre. Missing fragility curves are first created and stored
        /// on the registry's EarthquakeInfo.
        /// </summary>
        public static StringBuilder GetEarthquakeInpSection()
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null) return null;

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return null;

            if (pAssetRegInfo.EarthquakeInfo == null) return null;
            EarthquakeInfo pEQInfo = pAssetRegInfo.EarthquakeInfo;

            StringBuilder sbInpSection = new StringBuilder();
            string sLine = "";

            if (pEQInfo.FragilityCurve == null)
                pEQInfo.FragilityCurve = pEQInfo.GetNewPipeFragilityCurve();
            if (pEQInfo.TankCurve == null)
                pEQInfo.TankCurve = pEQInfo.GetNewTankFragilityCurve();

            // The curve names match the names GetEarthquakeFRGCurve writes. They are emitted only
            // when a curve has values; otherwise the pipe field is "*" and the tank field is
            // empty.
            string sFragilityCurve = "*";
            if (pEQInfo.FragilityCurve!=null && pEQInfo.FragilityCurve.Values != null)
            {
                sFragilityCurve = "AT_FRG";
            }
            string sTankCurve = "";
            if (pEQInfo.TankCurve != null && pEQInfo.TankCurve.Values != null)
            {
                sTankCurve = "AT_TANKFRG";
            }

            sbInpSection.AppendLine("[EARTHQUAKE]");
            // The fields are magnitude, the fixed value 1000, rock ratio, soil ratio, and the pipe
            // and tank curve names.
            sLine = String.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}", pEQInfo.Magnitude, 1000, pEQInfo.RockRatio, pEQInfo.SoilRatio, sFragilityCurve, sTankCurve);
            sbInpSection.AppendLine(sLine);
            sbInpSection.AppendLine();

            // The tank lines sit inside this block, so a model with no pipes writes neither pipes
            // nor tanks.
            if (pModelInfo.Pipes != null && pModelInfo.Pipes.Count > 0)
            {
                sbInpSection.AppendLine("[DISTANCE]");
                foreach (Pipe pPipe in pModelInfo.Pipes)
                {
                    if (!pPipe.Active) continue;
                    // Pipes without a midpoint are skipped, so they get no distance line.
                    var pVertix = GISTools.GetMidPoint(pPipe.Points);
                    if (pVertix == null)
                    {
                        continue;
                    }
                    // Planar distance from the pipe midpoint to the epicentre. Example: a midpoint
                    // at (300, 400) and an epicentre at (0, 0) give sqrt(90000 + 160000) = 500.
                    double dDistance = Math.Sqrt((pVertix.X - pEQInfo.X) * (pVertix.X - pEQInfo.X) + (pVertix.Y - pEQInfo.Y) * (pVertix.Y - pEQInfo.Y));
                    string sCurve = "";
                    // The per-pipe curve name comes from PipeCurveDictionary; a pipe with no entry
                    // gets an empty fourth field.
                    if (pEQInfo.PipeCurveDictionary!=null && pEQInfo.PipeCurveDictionary.ContainsKey(pPipe.AssetId)) sCurve = pEQInfo.PipeCurveDictionary[pPipe.AssetId];
                    sLine = String.Format("{0}\t{1}\t{2}\t{3}", "PIPE", pPipe.AssetId, dDistance, sCurve);
                    sbInpSection.AppendLine(sLine);
                }
                if (pModelInfo.Tanks != null)
                {
                    // Tank curve names come from GetTankCurveDictionary; a tank with no entry gets
                    // an empty curve field.
                    Dictionary<string, string> pTankCurveDict = pEQInfo.GetTankCurveDictionary();
                    foreach (Tank pTank in pModelInfo.Tanks)
                    {
                        if (!pTank.Active) continue;
                        // Tanks use their own X/Y directly, with the same distance formula as
                        // pipes.
                        double dDistance = Math.Sqrt((pTank.X - pEQInfo.X) * (pTank.X - pEQInfo.X) + (pTank.Y - pEQInfo.Y) * (pTank.Y - pEQInfo.Y));
                        string sCurve = "";
                        if (pTankCurveDict!=null && pTankCurveDict.ContainsKey(pTank.AssetId)) sCurve = pTankCurveDict[pTank.AssetId];
                        sLine = String.Format("{0}\t{1}\t{2}\t{3}", "TANK", pTank.AssetId, dDistance, sCurve);
                        sbInpSection.AppendLine(sLine);
                    }
                }
                sbInpSection.AppendLine();
            }                

            return sbInpSection;
        }

        /// <summary>
        /// Writes one row per curve point, in the form name, x, y, taken from columns 0 and 1 of
        /// each Values row. The pipe curve comes first, then the tank curve. No section header is
        /// written, and the result is an empty builder, not null, when neither curve has values.
        /// </summary>
        public static StringBuilder GetEarthquakeFRGCurve()
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return null;

            if (pAssetRegInfo.EarthquakeInfo == null) return null;
            EarthquakeInfo pEQInfo = pAssetRegInfo.EarthquakeInfo;

            StringBuilder sbInpSection = new StringBuilder();
            string sLine = "";
            if (pEQInfo.FragilityCurve != null && pEQInfo.FragilityCurve.Values != null)
            {
                Curve pCurve = pEQInfo.FragilityCurve;
                for (int i = 0; i < pCurve.Values.Length; i++)
                {
                    sLine = String.Format("{0}\t{1}\t{2}", "AT_FRG", pCurve.Values[i][0], pCurve.Values[i][1]);
                    sbInpSection.AppendLine(sLine);
                }
            }
            if (pEQInfo.TankCurve != null && pEQInfo.TankCurve.Values != null)
            {
                Curve pCurve = pEQInfo.TankCurve;
                for (int i = 0; i < pCurve.Values.Length; i++)
                {
                    sLine = String.Format("{0}\t{1}\t{2}", "AT_TANKFRG", pCurve.Values[i][0], pCurve.Values[i][1]);
                    sbInpSection.AppendLine(sLine);
                }
            }            

            return sbInpSection;
        }

        /// <summary>
        /// Builds link control lines that close each isolated pipe at the outage time and, when
        /// Duration is positive, reopen it at the end time. When pPipeDict is given, pipes missing
        /// from it are skipped.
        /// </summary>
        public static StringBuilder GetIsolationControls(Dictionary<string, Pipe> pPipeDict = null)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return null;

            if (pAssetRegInfo.IsolationInfo == null) return null;
            IsolationInfo pIsoInfo = pAssetRegInfo.IsolationInfo;
            if (pIsoInfo.IsolatedPipes == null || pIsoInfo.IsolatedPipes.Count < 1) return null;

            StringBuilder sbInpSection = new StringBuilder();
            string sLine = "";

            // End time equals outage hours plus Duration, converted to whole seconds by
            // truncation. Example: 6 hours plus a Duration of 2.5 gives 8.5 h, or 30600 s, which
            // is then formatted by GetControlTime.
            double rEndHours = ModelUtl.GetHours(pIsoInfo.OutageTime) + pIsoInfo.Duration;
            string sEndTime = ModelUtl.GetControlTime((int)(rEndHours * 3600));
            if (pIsoInfo.IsolatedPipes != null && pIsoInfo.IsolatedPipes.Count > 0)
            {
                foreach (string sPipe in pIsoInfo.IsolatedPipes)
                {
                    if (pPipeDict != null)
                    {
                        if (!pPipeDict.ContainsKey(sPipe))
                        {
                            continue;
                        }
                    }
                    // The CLOSED line uses OutageTime exactly as stored, while the OPEN line uses
                    // the converted sEndTime.
                    sLine = "LINK " + sPipe + " CLOSED AT TIME " + pIsoInfo.OutageTime;
                    sbInpSection.AppendLine(sLine);
                    // A Duration of zero or less leaves the pipe closed for the rest of the run.
                    if (pIsoInfo.Duration > 0)
                    {
                        sLine = "LINK " + sPipe + " OPEN AT TIME " + sEndTime;
                        sbInpSection.AppendLine(sLine);
                    }
                }
            }

            return sbInpSection;
        }

        /// <summary>
        /// Runs the water engine's pipe outage for the active scenario. It requires the pipe
        /// selection, while the node and tank selections are optional. The input is always
        /// regenerated first, and the result and sErrMsg come from ModelService.RunPipeOutage.
        /// </summary>
        public static bool RunPipeOutage(PipeOutageInfo pPipeOutageInfo, ref string sErrMsg)
        {
            bool bResult = false;
            try
            {
                if (AssetService.GetInstance() == null) return false;

                // This checks the water engine DLL, not the sewer engine checked in
                // RunSWMMModelCore.
                if (!AppService.GetInstance().HasEngineDllLoaded())
                {
                    ServiceModule.ShowMsg("Error: engine dll hasn't been loaded.", MessageCategory.Error);
                    return false;
                }

                AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
                string sScenario = pAssetRegInfo.ActiveScenario;
                string sInpFile = AssetService.GetInstance().GetModelPath(sScenario);
                if (String.IsNullOrEmpty(sInpFile))
                {
                    if (String.IsNullOrEmpty(sScenario) || sScenario.ToUpper() == "BASE")
                        ServiceModule.ShowMsg("The project is not associated with any model.", MessageCategory.Error);
                    else
                        ServiceModule.ShowMsg("Could not find the associated input file for scenario '" + sScenario + "'.", MessageCategory.Error);
                    return bResult;
                }
                string sScnText = sScenario;
                if (String.IsNullOrEmpty(sScnText)) sScnText = "Base";

                //Set up scenario model and selections for the run
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                // No loaded water model ends the run with false and shows no message.
                if (pModelInfo == null) return bResult;

                // A pipe selection ID that resolves to nothing stops the run, because the outage
                // has no pipes to act on.
                SelectionInfo pPipeSelInfo = AssetService.GetInstance().GetSelectionInfo(pPipeOutageInfo.PipeSelectionID);
                if (pPipeSelInfo == null)
                {
                    ServiceModule.ShowMsg("Outage pipe saved selection is empty.", MessageCategory.Error);
                    return false;
                }
                // The node and tank selections stay null when their toggle is off or their ID is
                // empty, and a lookup that finds nothing also leaves them null.
                SelectionInfo pNodeSelInfo = null;
                if (pPipeOutageInfo.NodeSelection && !String.IsNullOrEmpty(pPipeOutageInfo.NodeSelectionID))
                {
                    pNodeSelInfo = AssetService.GetInstance().GetSelectionInfo(pPipeOutageInfo.NodeSelectionID);
                }
                SelectionInfo pTankSelInfo = null;
                if (pPipeOutageInfo.TankSelection && !String.IsNullOrEmpty(pPipeOutageInfo.TankSelectionID))
                {
                    pTankSelInfo = AssetService.GetInstance().GetSelectionInfo(pPipeOutageInfo.TankSelectionID);
                }

                
                // Unlike the sewer run, the input file is always rewritten here, whatever
                // RegenerateInput says.
                if (!AssetService.GetInstance().SaveActiveScenarioData(true))
                {
                    ServiceModule.ShowMsg("Could not create INP file '" + sInpFile + "'.", MessageCategory.Error);
                    return false;
                }

                string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario,"");
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                
                // The method reads no results after this call; the success flag from ModelService
                // is returned as-is.
                bResult = ModelService.GetInstance().RunPipeOutage(sInpFile, pPipeOutageInfo, pPipeSelInfo, pNodeSelInfo, pTankSelInfo, ref sErrMsg, sOutputFile);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Error on model run. " + ex.Message);
            }

            // The cursor is reset after the try/catch on normal completion and after a caught
            // exception.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            return bResult;
        }

        /// <summary>
        /// Public entry point that fixes the presentation to NativeInteractive and passes every
        /// argument, in the same order, to RunWaterModelCore.
        /// </summary>
        public static Task<bool> RunWaterModel(bool bForceFireflowRun = false, bool bForceRunSystemCurve = false, bool bForceRunFFCapacityCurve = false,
            int nWKid = 0, bool bSilenceRun = false, bool bSkipMainSim = false, bool bRunSimuFF = false, bool bRunGroupFF = false,
            bool bRunResilence = false, bool bRunOutage = false, bool bRunEarthquake = false, bool bRunIsolation = false,
            double rMinPressure = -1, List<ValvePipeInfo> pValvePipeList = null, bool bSkipPopupMsg = false,
            FireflowZoneInfo pFFZoneInfo = null, bool bRunBreakAnalysis = false, CyneTra.Core.Info.ProgressStatusInfo pProgressStatusInfo = null)
        {
            return RunWaterModelCore(ModelRunTerminalPresentation.NativeInteractive, bForceFireflowRun, bForceRunSystemCurve, bForceRunFFCapacityCurve,
                nWKid, bSilenceRun, bSkipMainSim, bRunSimuFF, bRunGroupFF, bRunResilence, bRunOutage, bRunEarthquake, bRunIsolation,
                rMinPressure, pValvePipeList, bSkipPopupMsg, pFFZoneInfo, bRunBreakAnalysis, pProgressStatusInfo);
        }
    }
}
