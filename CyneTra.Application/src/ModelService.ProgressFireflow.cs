/*
 * Runs fire flow analyses through the water engine and relays the engine's progress and cancel
 * requests to a background worker. RunFireflow works out the report and fire flow file paths,
 * builds the junction and pipe ID sets, and writes the fire flow input file. It then calls one or
 * two engine runs and reads their output back into the zone info. The progress methods share a
 * ProgressStatusInfo whose Worker, Canceled flag and HighestPercentageReached they update on each
 * engine callback.
 */
using CyneTra.Application.Engine;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CT = CyneTra.Core.Water.CountType;

namespace CyneTra.Application
{
    public partial class ModelService : BaseService, IModelService
    {       







        /// <summary>
        /// Forwards to the static overload using the instance's ProgressStatusInfo property, so the
        /// work done is the same as the callback built by CreateProgressCallback.
        /// </summary>
        void ProgressRun(int nPrecentage, string sMessage, out int nCancel)
        {
            ProgressRun(ProgressStatusInfo, nPrecentage, sMessage, out nCancel);
        }
        /// <summary>
        /// Callback body for engine runs: a pending cancellation on the worker marks the status
        /// canceled and returns nCancel = 1 to the engine; otherwise it posts the message and
        /// percentage. With no status info it only reports nCancel = 0.
        /// </summary>
        static void ProgressRun(ProgressStatusInfo progressStatusInfo, int nPrecentage, string sMessage, out int nCancel)
        {
            // Default of 0 tells the engine to keep going whenever no cancellation is found.
            nCancel = 0;
            if (progressStatusInfo != null)
            {
                if (progressStatusInfo.Worker != null && progressStatusInfo.Worker.CancellationPending)
                {
                    progressStatusInfo.Canceled = true;
                    // WorkEventArgs.Cancel is set as well so the worker's completion sees the run
                    // as canceled.
                    if (progressStatusInfo.WorkEventArgs != null)
                        progressStatusInfo.WorkEventArgs.Cancel = true;
                    nCancel = 1;
                }
                else
                {
                    progressStatusInfo.Message = sMessage;

                    // Integer arithmetic returns the input unchanged for normal values, e.g. 37
                    // gives 3700 / 100 = 37.
                    var rValue = 100 * (nPrecentage) / 100;
                    // Overwritten on every call, so a lower percentage from the engine replaces a
                    // higher one here, unlike in ProgressRunAutoCal.
                    progressStatusInfo.HighestPercentageReached = rValue;

                    if (progressStatusInfo.Worker != null)
                        progressStatusInfo.Worker.ReportProgress(rValue);
                }
            }
        }

        /// <summary>
        /// Builds the delegate handed to the engine; a null status info yields a null callback, so
        /// the engine runs without progress or cancel support.
        /// </summary>
        static Engine.EngineCallback.ProgressCallbackCancel CreateProgressCallback(ProgressStatusInfo progressStatusInfo)
        {
            if (progressStatusInfo == null)
                return null;
            else
                return delegate (int nPrecentage, string sMessage, out int nCancel) { ProgressRun(progressStatusInfo, nPrecentage, sMessage, out nCancel); };
        }


        /// <summary>
        /// Progress callback for calibration runs: it shows the generation number as the message
        /// and the deviation as the status, and hides the percentage display.
        /// </summary>
        void ProgressRunAutoCal(int rPercentage, int nGeneration, double rValue, string sMessage, out int nCancel)
        {
            nCancel = 0;
            if (ProgressStatusInfo != null)
            {
                if (ProgressStatusInfo.Worker != null && ProgressStatusInfo.Worker.CancellationPending)
                {
                    ProgressStatusInfo.Canceled = true;
                    if (ProgressStatusInfo.WorkEventArgs != null)
                        ProgressStatusInfo.WorkEventArgs.Cancel = true;
                    nCancel = 1;
                }
                else
                {
                    // The deviation is rounded to four decimals, e.g. 0.123456 is shown as
                    // "Deviation: 0.1235".
                    String sDeviation = "Deviation: " + Math.Round(rValue, 4).ToString();
                    String sGenertion = "Generation no.: " + nGeneration.ToString();

                    ProgressStatusInfo.ShowPercentage = false;
                    ProgressStatusInfo.Message = sGenertion;
                    ProgressStatusInfo.Status = sDeviation;

                    var rv = 100 * (rPercentage) / 100;
                    // Progress is only reported when it rises, so HighestPercentageReached never
                    // decreases: after 40, a callback with 35 updates the text but not the
                    // worker's percentage.
                    if (rv > ProgressStatusInfo.HighestPercentageReached)
                    {
                        ProgressStatusInfo.HighestPercentageReached = rv;

                        if (ProgressStatusInfo.Worker != null)
                            ProgressStatusInfo.Worker.ReportProgress(rv);

                    }
                }
            }
        }




        /// <summary>
        /// Uses the service's current ModelInfo as the model.
        /// </summary>
        public bool RunFireflow(string inpFile, FireflowZoneInfo pFFZoneInfo, ref string sErrMsg, string sOutfile, ProgressStatusInfo progressStatusInfo)
        {
            return RunFireflow(ModelInfo, inpFile, pFFZoneInfo, ref sErrMsg, sOutfile, progressStatusInfo);
        }


        /// <summary>
        /// Returns true once results are read and ratings populated; errors are either shown
        /// through ServiceModule or left in sErrMsg, and false is returned.
        /// </summary>
        public bool RunFireflow(WaterModelInfo pModelInfo, string inpFile, FireflowZoneInfo pFFZoneInfo, ref string sErrMsg, string sOutfile, ProgressStatusInfo progressStatusInfo)
        {
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin is empty.", MessageCategory.Exception, null);
                return false;
            }

            var bENOpen = false;
            sErrMsg = "";
            try
            {
                DateTime started = DateTime.Now;

                // Paths are derived by extension swap: "net.inp" gives "net.rpt", and with no
                // output file also "net.out", "net.ffi" and "net.ffo".
                String sRptFile = inpFile.Replace(".inp", ".rpt");
                String sOutFile = sOutfile;
                String sFFIFile = "";
                String sFFOFile = "";
                if (String.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = inpFile.Replace(".inp", ".out");
                    sFFIFile = inpFile.Replace(".inp", ".ffi");
                    sFFOFile = inpFile.Replace(".inp", ".ffo");
                }
                else
                {
                    // When an output path such as "res.out" is given, the report and fire flow
                    // files follow it: "res.rpt", "res.ffi", "res.ffo".
                    sRptFile = sOutFile.Replace(".out", ".rpt");
                    sFFIFile = sOutFile.Replace(".out", ".ffi");
                    sFFOFile = sOutFile.Replace(".out", ".ffo");
                }

                if (pFFZoneInfo == null)
                {
                    sErrMsg = "Fire flow information is empty.";
                    return false;
                }

                // A missing option object is replaced with defaults so the option checks below do
                // not need null tests.
                if (pFFZoneInfo.FireflowOption == null)
                    pFFZoneInfo.FireflowOption = new FireflowOption();

                var pSelInfo = (SelectionInfo)null;
                var fftHSSet = (HashSet<string>)null;
                var fftPipeSet = (HashSet<string>)null;
                // A saved selection, if applied and found, supplies both the junction and the pipe
                // sets; either set that comes back empty is rebuilt below.
                if (pFFZoneInfo.FireflowOption.ApplySelection && !String.IsNullOrEmpty(pFFZoneInfo.FireflowOption.SavedSelectionID))
                {
                    pSelInfo = AssetService.GetInstance().GetSelectionInfo(pFFZoneInfo.FireflowOption.SavedSelectionID);
                    if (pSelInfo != null)
                    {
                        fftHSSet = pSelInfo.GetAssetIDs((int)WaterAssetType.Junction);
                        fftPipeSet = pSelInfo.GetAssetIDs((int)WaterAssetType.Pipe);
                    }
                }

                // Without selected junctions, the targets come from the zone's fire flow records.
                if(fftHSSet == null || fftHSSet.Count < 1)
                {
                    var hydrantDict = (Dictionary<string, string>)null;
                    if (pFFZoneInfo.FireflowOption == null)
                        pFFZoneInfo.FireflowOption = new FireflowOption();

                    // For hydrant targets the hydrant-to-junction dictionary is built from the
                    // model's junctions.
                    if (pFFZoneInfo.FireflowOption.FireflowTarget == FireflowTarget.Hydrant)
                    {
                        var juncDic = pModelInfo.GetJunctionDictionary();
                        hydrantDict = pFFZoneInfo.GetJunctionHydrantDictionary(juncDic);
                    }

                    fftHSSet = new HashSet<string>();
                    if (pFFZoneInfo.FireflowRecords != null)
                    {
                        foreach (var f in pFFZoneInfo.FireflowRecords)
                        {
                            var hsID = f.AssetId;

                            if (pFFZoneInfo.FireflowOption.FireflowTarget == FireflowTarget.Hydrant)
                            {
                                // Hydrant record IDs are prefixed with "HYDRANT_" and replaced by
                                // the dictionary value when that key exists; otherwise the
                                // prefixed ID is kept as is.
                                hsID = "HYDRANT_" + hsID;

                                if (hydrantDict != null && hydrantDict.ContainsKey(hsID))
                                    hsID = hydrantDict[hsID];
                            }

                            // Repeated IDs are skipped so each target appears once in the set.
                            if (fftHSSet.Contains(hsID))
                                continue;

                            fftHSSet.Add(hsID);
                        }
                    }
                }

                // Without selected pipes, every active pipe in the model is used; an empty set can
                // only remain if the model has no active pipes.
                if (fftPipeSet == null || fftPipeSet.Count < 1)
                {
                    fftPipeSet = new HashSet<string>();                    
                    if(pModelInfo.Pipes != null)
                    {
                        foreach (var pipe in pModelInfo.Pipes)
                        {
                            if (!pipe.Active)
                                continue;

                            if (fftPipeSet.Contains(pipe.AssetId))
                                continue;

                            fftPipeSet.Add(pipe.AssetId);
                        }
                    }
                }

                // The .ffi file must exist before any engine run, since every run below reads it.
                if (!pFFZoneInfo.CreateInputFile(pModelInfo, sFFIFile, true, fftHSSet, fftPipeSet))
                {
                    sErrMsg = "Could not create fire flow input file.";
                    return false;
                }

                ErrorCode nCode = ErrorCode.Code_OK;

                var bMaxFlow = false;
                // Max flow is computed only for non-extended runs that ask for both available and
                // max flow.
                if (pFFZoneInfo != null && pFFZoneInfo.FireflowOption != null && !pFFZoneInfo.FireflowOption.ExtendRun && pFFZoneInfo.FireflowOption.CalAvaiFlow && pFFZoneInfo.FireflowOption.CalMaxFlow)
                {
                    bMaxFlow = true;
                }

                // Mapping: residual pressure only gives 2, both available flow and residual
                // pressure give 3, and any other mix, including neither, stays at 1.
                var nAnalysisOption = 1; // available flow
                if (!pFFZoneInfo.FireflowOption.CalAvaiFlow && pFFZoneInfo.FireflowOption.CalResPress)
                    nAnalysisOption = 2; // residual pressure
                else if (pFFZoneInfo.FireflowOption.CalAvaiFlow && pFFZoneInfo.FireflowOption.CalResPress)
                    nAnalysisOption = 3; // both

                var bRunMax = false;
                // Only when max flow is the sole extra result with analysis option 1 is the
                // regular run skipped, so only the max flow run below is made; with option 3 both
                // runs are made.
                if (bMaxFlow && nAnalysisOption == 1)
                    bRunMax = true;

                nCode = ErrorCode.Code_OK;
                var callbackcancel = CreateProgressCallback(progressStatusInfo);

                // Extended runs take the extended engine entry with a fixed option of 2, whatever
                // the analysis option.
                if (pFFZoneInfo.FireflowOption.ExtendRun)
                {
                    nCode = WaterEngineAPI.epanet_fireflowrunext(inpFile, sRptFile, sFFIFile, sFFOFile, 2, callbackcancel);
                }
                else if (!bRunMax)
                {
                    nCode = WaterEngineAPI.epanet_fireflowrun(inpFile, sRptFile, sFFIFile, sFFOFile, nAnalysisOption, callbackcancel);
                }

                // A user abort is only reported here; the method goes on to read results. Only
                // codes above 100 stop the run, after opening the report file.
                if (nCode == ErrorCode.Code_UserAbort)
                {                    
                    ServiceModule.ShowMsg("Fire flow run canceled.", MessageCategory.Warning, nCode);
                }
                else if ((int)nCode > 100)
                {
                    OpenReport(sRptFile);
                    ServiceModule.ShowMsg("Unable to run fire flow. " + GetRunErrorMessage(nCode), MessageCategory.Error, nCode);
                    return false;
                }

                // Read calcuation results
                pFFZoneInfo.ClearFireflowResults();

                // Regular results are read only when the regular run was made, from the extended
                // or the standard output format to match the engine call used.
                if (!bRunMax)
                {
                    if (pFFZoneInfo.FireflowOption.ExtendRun)
                    {
                        if (!pFFZoneInfo.ReadExtendFFOutputFile(pModelInfo, sFFOFile, ref sErrMsg))
                        {
                            ServiceModule.ShowMsg("Unable to read fire flow output file. " + sErrMsg, MessageCategory.Error, nCode);
                            return false;
                        }
                    }
                    else
                    {
                        if (!pFFZoneInfo.ReadOutputFile(pModelInfo, sFFOFile, ref sErrMsg))
                        {
                            ServiceModule.ShowMsg("Unable to read fire flow output file. " + sErrMsg, MessageCategory.Error, nCode);
                            return false;
                        }
                    }
                    
                }

                // The max flow run writes to the same .ffo path, so its results are read after the
                // regular results have been read.
                if (bMaxFlow)
                {
                    // Dual constraints and max velocity both need the pipe set; the pressure-only
                    // run needs the junction set. An empty required set stops the run with a
                    // message in sErrMsg.
                    if (pFFZoneInfo.FireflowOption.DualConstraints)
                    {
                        if (fftPipeSet == null || fftPipeSet.Count < 1)
                        {
                            sErrMsg = "Could not create the pipe list for max. velocity constraint.";
                            return false;
                        }

                        nCode = WaterEngineAPI.epanet_maxfireflowrunpandv(inpFile, sRptFile, sFFIFile, sFFOFile, 2, callbackcancel);
                    }
                    else
                    {
                        if (pFFZoneInfo.FireflowOption.ApplyMaxVelocity)
                        {
                            if (fftPipeSet == null || fftPipeSet.Count < 1)
                            {
                                sErrMsg = "Could not create the pipe list for max. velocity constraint.";
                                return false;
                            }

                            nCode = WaterEngineAPI.epanet_maxfireflowrunv(inpFile, sRptFile, sFFIFile, sFFOFile, 2, callbackcancel);
                        }
                        else
                        {
                            if (fftHSSet == null || fftHSSet.Count < 1)
                            {
                                sErrMsg = "Could not create the junction list for min. pressure constraint.";
                                return false;
                            }
                            nCode = WaterEngineAPI.epanet_maxfireflowrunp(inpFile, sRptFile, sFFIFile, sFFOFile, 2, callbackcancel);
                        }
                    }
                    

                    // As with the first run, an abort is shown as a warning and reading continues,
                    // while codes above 100 open the report and fail.
                    if (nCode == ErrorCode.Code_UserAbort)
                    {                        
                        ServiceModule.ShowMsg("Fire flow flow run canceled.", MessageCategory.Warning, nCode);
                    }
                    else if ((int)nCode > 100)
                    {
                        OpenReport(sRptFile);
                        ServiceModule.ShowMsg("Unable to calculate max. fire flow. " + GetRunErrorMessage(nCode), MessageCategory.Error, nCode);
                        return false;
                    }

                    // The reader must match the engine call: dual constraint output has its own
                    // reader, and the velocity and pressure variants share ReadMaxFlowOutputFile.
                    if (pFFZoneInfo.FireflowOption.DualConstraints)
                    {
                        if (!pFFZoneInfo.ReadDualConstraintOutputFile(pModelInfo, sFFOFile, ref sErrMsg))
                        {
                            ServiceModule.ShowMsg("Unable to read max. fire flow output results. " + sErrMsg, MessageCategory.Error, nCode);
                            return false;
                        }
                    }
                    else
                    {
                        if (!pFFZoneInfo.ReadMaxFlowOutputFile(pModelInfo, sFFOFile, ref sErrMsg))
                        {
                            ServiceModule.ShowMsg("Unable to read max. fire flow output results. " + sErrMsg, MessageCategory.Error, nCode);
                            return false;
                        }
                    }
                }

                // Ratings are worked out only after all requested results have been read into the
                // zone info.
                pFFZoneInfo.PopulateFFRating();

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the file or engine calls, is shown to the user
                // and turned into a false result.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Exception, null);
                return false;
            }
            finally
            {
                // The engine is closed only when bENOpen has been set.
                if (bENOpen)
                    WaterEngineAPI.ENclose();
            }


        }

    }
}
