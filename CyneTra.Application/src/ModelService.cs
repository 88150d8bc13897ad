/*
 * Holds the currently loaded water distribution and SWMM models and the asset info tables, and
 * drives the native SWMM, water distribution and MSX engines through their open, run and close
 * sequences. Replacing either model instance bumps a shared revision counter that callers can
 * compare to notice that the model was swapped. The info table helpers remove elements from a
 * table or move them into another asset type's table. The run methods build report and output file
 * names from the input path, show the report when the engine fails, and close each engine they
 * opened. Read2DOutputTSData reads one mesh's time series straight from the 2D binary output file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using Prism.Events;
using Prism.Regions;
using CyneTra.Application;
using CyneTra.Application.Engine;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.Core.Events;
using CyneTra.EntityFrameworkCore;
using SQLitePCL;

namespace CyneTra.Application
{
    /// <summary>
    /// Hydraulic model
    /// </summary>
    public partial class ModelService : BaseService, IModelService
    {
        #region Member Variables
        /// <summary>
        /// Current water distribution model; assigning a different instance through ModelInfo
        /// increments the context revision.
        /// </summary>
        private WaterModelInfo m_pModelInfo;
        private SWMMModelInfo m_pSwmmModelInfo;
        /// <summary>
        /// Starts at 1 and is incremented with Interlocked whenever either model reference changes,
        /// so a reader can keep a value from ContextRevision and later compare it to detect a
        /// swapped model.
        /// </summary>
        private long m_contextRevision = 1;


        // Save a database context, for read and write


        #endregion

        #region Read-Write properties

        /// <summary>
        /// Hydraulic model
        /// </summary>
        public WaterModelInfo ModelInfo
        {
            get { return m_pModelInfo; }
            set
            {
                // Only a change of reference counts: assigning the same instance again, or null
                // over null, leaves the revision unchanged, and edits made inside the current
                // model never change it.
                if (!ReferenceEquals(m_pModelInfo, value))
                    Interlocked.Increment(ref m_contextRevision);
                m_pModelInfo = value;
            }
        }

        /// <summary>
        /// SWMM model
        /// </summary>
        public SWMMModelInfo SWMMModelInfo
        {
            get
            {
                return m_pSwmmModelInfo;
            }
            set
            {
                // Same rule as ModelInfo; both setters share one counter, so swapping either model
                // yields a new revision.
                if (!ReferenceEquals(m_pSwmmModelInfo, value))
                    Interlocked.Increment(ref m_contextRevision);
                m_pSwmmModelInfo = value;
            }
        }

        /// <summary>
        /// Interlocked.Read returns an untorn 64-bit value even on a 32-bit process while another
        /// thread increments the counter.
        /// </summary>
        public long ContextRevision => Interlocked.Read(ref m_contextRevision);

        /// <summary>
        /// Asset Table Info
        /// </summary>
        public InfoTables InfoTables { get; set; }

        /// <summary>
        /// Coordinates the native SWMM worker.
        /// </summary>
        public NativeWorkSlot NativeWork { get; }

        #endregion

        #region Method


        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="eventAggregator">Event Aggregator</param>
        public ModelService(IEventAggregator eventAggregator)
        {
            // The slot receives IsOtherNativeWorkerBusy as a delegate, so it can ask this service
            // at any later time whether a different progress status holds a running worker.
            NativeWork = new NativeWorkSlot(IsOtherNativeWorkerBusy);
            m_pEventAggregator = eventAggregator;
            m_pService = this;
        }


        private bool IsOtherNativeWorkerBusy(ProgressStatusInfo owner)
        {
            // ProgressStatusInfo is read once into a local so the null checks and the reference
            // comparison all test the same object.
            ProgressStatusInfo current = ProgressStatusInfo;
            // True only when a status exists, its worker is busy and that status is not the
            // caller's own; a null status, a null worker or the owner's own busy worker all give
            // false.
            return current?.Worker?.IsBusy == true && !ReferenceEquals(current, owner);
        }



        /// <summary>
        /// Get asset info table
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <returns>Asset info table</returns>
        public InfoTable GetInfoTable(int nAssetType)
        {
            // With no tables loaded every lookup yields null, which the removal and conversion
            // methods treat as nothing to do.
            if (InfoTables == null) return null;

            return InfoTables.InfoTable(nAssetType);
        }

        /// <summary>
        /// Delete element from asset info table
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="sID"></param>
        public void RemoveInfoTableELm(int nAssetType, string sID)
        {
            // Null or empty IDs, unknown asset types, tables without elements and IDs absent from
            // the table all return without change.
            if (string.IsNullOrEmpty(sID)) return;

            InfoTable pTable = GetInfoTable(nAssetType);
            if (pTable == null || pTable.ElmInfos == null) return;

            if (!pTable.ElmInfos.ContainsKey(sID)) return;

            pTable.ElmInfos.Remove(sID);
        }

        /// <summary>
        /// Hashset, key is ID
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="pIDSet"></param>
        public void RemoveInfoTableELm(int nAssetType, HashSet<string> pIDSet)
        {
            // A null set does nothing; null, empty or unknown IDs are skipped one at a time, so
            // the remaining IDs in the set are still removed.
            if (pIDSet == null) return;

            InfoTable pTable = GetInfoTable(nAssetType);
            if (pTable == null || pTable.ElmInfos == null) return;

            foreach (string sID in pIDSet)
            {
                if (string.IsNullOrEmpty(sID)) continue;

                if (!pTable.ElmInfos.ContainsKey(sID)) continue;

                pTable.ElmInfos.Remove(sID);
            }
        }

        /// <summary>
        /// Convert element infomate from some asset to another asset
        /// </summary>
        /// <param name="nAssetType"></param>
        /// <param name="nToAssetType"></param>
        /// <param name="sID"></param>
        public void ConvertInfoTableELm(int nAssetType, int nToAssetType, string sID)
        {
            if (string.IsNullOrEmpty(sID)) return;

            InfoTable pTable = GetInfoTable(nAssetType);
            if (pTable == null || pTable.ElmInfos == null) return;

            if (!pTable.ElmInfos.ContainsKey(sID)) return;

            // The key exists at this point, but its stored value may still be null, which ends the
            // method without removing the entry.
            ElementInfo pElm = pTable.ElmInfos[sID];
            if (pElm == null) return;

            // Attributes are copied only when the source has an attribute dictionary and the
            // target table defines at least one field; otherwise no copy is made and the element
            // is just dropped below.
            if (pElm.ElmInfo != null)
            {
                InfoTable pTo = GetInfoTable(nToAssetType);
                if (pTo != null && pTo.TableInfo != null)
                {
                    List<CyneTra.Core.Info.FieldInfo> fList = pTo.TableInfo.Fields;
                    if (fList != null && fList.Count > 0)
                    {
                        ElementInfo pElmTo = new ElementInfo();
                        pElmTo.ElmInfo = new Dictionary<string, object>();

                        // Only names in the target schema are carried over, so other attributes
                        // are lost: source {Diameter, Material} into a table with fields
                        // {Material, Length} gives {Material}.
                        foreach (CyneTra.Core.Info.FieldInfo info in fList)
                        {
                            if (pElm.ElmInfo.ContainsKey(info.Name)) pElmTo.ElmInfo[info.Name] = pElm.ElmInfo[info.Name];
                        }

                        if (pTo.ElmInfos == null) pTo.ElmInfos = new Dictionary<string, ElementInfo>();

                        // An element with the same ID already in the target table is overwritten.
                        pTo.ElmInfos[sID] = pElmTo;
                    }
                }
            }

            // The source entry is removed whether or not a copy was made, including when the
            // target table is missing.
            pTable.ElmInfos.Remove(sID);
        }

        /// <summary>
        /// Publish run model command event
        /// </summary>
        /// <param name="pCmdInfo"></param>
        public void RunModelCmd(ModelCmdInfo pCmdInfo)
        {
            // Only publishes the command; the run itself is carried out by subscribers of
            // OnModelCmdEvent.
            OnModelCmdEvent onModelCmd = this.m_pEventAggregator.GetEvent<OnModelCmdEvent>();
            onModelCmd.Publish(pCmdInfo);
        }

        /// <summary>
        /// For Model Calibration module, simulation for subcatchment sensitivity
        /// </summary>
        /// <param name="inpFile"></param>
        /// <param name="pPChanges"></param>
        /// <param name="sOutfile"></param>
        /// <returns></returns>
        public bool RunSubcatchSensitivityModel(string inpFile, double[] pPChanges, string sOutfile = "")
        {
            // Tracks whether swmm_open succeeded, so the finally block calls swmm_close only for
            // an engine that was actually opened.
            bool mFlowOpend = false;

            try
            {
                string sPath = inpFile;

                string sReportFile = sPath.Replace(".inp", ".rpt");
                string sOutFile = sOutfile;

                // Names follow the input unless an output path is given, in which case the report
                // sits beside it: x.inp with no output gives x.rpt and x.out; output r.out gives
                // r.rpt.
                if (string.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = sPath.Replace(".inp", ".out");
                }
                else
                {
                    sReportFile = sOutFile.Replace(".out", ".rpt");
                }

                SWMMErrorCode nErrCode = SWMMEngineAPI.swmm_open(inpFile, sReportFile, sOutFile, this.ProgressRun);
                if (nErrCode != SWMMErrorCode.Ok)
                {
                    mFlowOpend = false;

                    // On an open failure the report, where the engine writes its messages, is
                    // shown to the user and false is returned without closing.
                    OpenReport(sReportFile);

                    return false;
                }

                mFlowOpend = true;

                double[] rValueChanges = new double[8];

                // pPChanges must hold at least eight fractions, each sent as a percent: 0.1
                // becomes 10, -0.25 becomes -25. A shorter array throws, which the catch shows and
                // turns into false.
                for (int i = 0; i < 8; i++)
                {
                    rValueChanges[i] = pPChanges[i] * 100;
                }

                nErrCode = SWMMEngineAPI.swmm_setSubcatchValue(rValueChanges);

                // Each stage runs only if the one before it succeeded, so the code checked at the
                // end is the first failing one.
                if (nErrCode == SWMMErrorCode.NOError)
                    nErrCode = SWMMEngineAPI.swmm_start(SWMMSaveFlag.EN_SAVE);

                if (nErrCode == SWMMErrorCode.Ok)
                {
                    nErrCode = SWMMEngineAPI.swmm_solve();
                }

                // swmm_end runs once the engine is open, even when start or solve failed, and
                // always before swmm_close in the finally block.
                SWMMEngineAPI.swmm_end();

                if (nErrCode != SWMMErrorCode.Ok)
                {
                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
            finally
            {
                if (mFlowOpend) SWMMEngineAPI.swmm_close();
            }
        }

        /// <summary>
        /// For Model Calibration module, simulation for RDII Model parameter sensitivity
        /// </summary>
        /// <param name="inpFile"></param>
        /// <param name="rRTKValues"></param>
        /// <param name="rAreaChange"></param>
        /// <param name="sOutfile"></param>
        /// <returns></returns>
        public bool RunRDIISensitivityModel(string inpFile, double[] rRTKValues, double rAreaChange, string sOutfile = "")
        {
            bool mFlowOpend = false;

            try
            {
                string sPath = inpFile;

                string sReportFile = sPath.Replace(".inp", ".rpt");
                string sOutFile = sOutfile;

                if (string.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = sPath.Replace(".inp", ".out");
                }
                else
                {
                    sReportFile = sOutFile.Replace(".out", ".rpt");
                }

                SWMMErrorCode nErrCode = SWMMEngineAPI.swmm_open(inpFile, sReportFile, sOutFile, this.ProgressRun);
                // Same open, set, start, solve, end and close sequence as the subcatchment run,
                // with the engine closed in the finally block once opened.
                if (nErrCode != SWMMErrorCode.NOError)
                {
                    mFlowOpend = false;

                    OpenReport(sReportFile);

                    return false;
                }

                mFlowOpend = true;

                // Transposes a 3x3 block: input read as rows of three (indices 0-2, 3-5, 6-8) is
                // written column by column, so input index 3 lands at 1 and index 1 lands at 3.
                // rRTKValues needs at least nine entries.
                double[] rValues = new double[9];

                rValues[0] = rRTKValues[0];
                rValues[1] = rRTKValues[3];
                rValues[2] = rRTKValues[6];

                rValues[3] = rRTKValues[1];
                rValues[4] = rRTKValues[4];
                rValues[5] = rRTKValues[7];

                rValues[6] = rRTKValues[2];
                rValues[7] = rRTKValues[5];
                rValues[8] = rRTKValues[8];

                // The area change is a fraction sent as a percent: 0.15 becomes 15.
                double rAreaPercent = rAreaChange * 100;

                nErrCode = SWMMEngineAPI.swmm_setRTKValues(rValues, rAreaPercent);

                if (nErrCode == SWMMErrorCode.NOError)
                    nErrCode = SWMMEngineAPI.swmm_start(SWMMSaveFlag.EN_SAVE);

                if (nErrCode == SWMMErrorCode.NOError)
                {
                    nErrCode = SWMMEngineAPI.swmm_solve();
                }

                SWMMEngineAPI.swmm_end();

                if (nErrCode != SWMMErrorCode.NOError)
                {
                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
            finally
            {
                if (mFlowOpend) SWMMEngineAPI.swmm_close();
            }
        }


        /// <summary>
        /// SWMM Engine run, analysis model(or 1D and 2D), reporting progress
        /// through the given progress status.
        /// </summary>
        public bool RunSWMMModel(ProgressStatusInfo progressStatusInfo, string inpFile, string sOutfile = "", string s2DDirectory = "", int nRainOnMesh = 1, SteadyStateType nSteadyStateType = SteadyStateType.None)
        {
            // Passes true for exact progress, so the run reports through a callback built for the
            // given progress status.
            return RunSWMMModelCore(inpFile, sOutfile, s2DDirectory, nRainOnMesh, nSteadyStateType, progressStatusInfo, true);
        }

        private bool RunSWMMModelCore(string inpFile, string sOutfile, string s2DDirectory,
            int nRainOnMesh, SteadyStateType nSteadyStateType, ProgressStatusInfo progressStatusInfo, bool useExactProgress)
        {
            bool mFlowOpend = false;

            try
            {
                string sPath = inpFile;

                string sReportFile = sPath.Replace(".inp", ".rpt");
                string sOutFile = sOutfile;

                if (string.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = sPath.Replace(".inp", ".out");
                }
                else
                {
                    sReportFile = sOutFile.Replace(".out", ".rpt");
                }

                // Called before any engine work, so it happens even when the run later fails.
                if (SWMMModelInfo != null) SWMMModelInfo.ResetContinuityError();

                SWMMErrorCode nErrCode = SWMMErrorCode.NOError;

                // The exact-progress path uses a callback created for the given progress status.
                EngineCallback.ProgressCallbackCancel progressCallback = useExactProgress
                    ? CreateProgressCallback(progressStatusInfo)
                    : ProgressRun;

                if (string.IsNullOrEmpty(s2DDirectory))
                {
                    // Without a 2D directory, Peak and Full steady-state types use swmm_peakrun
                    // and every other type uses swmm_run; with a 2D directory the steady-state
                    // type is ignored and swmm_2drun also gets nRainOnMesh.
                    if (nSteadyStateType == SteadyStateType.Peak || nSteadyStateType == SteadyStateType.Full)
                        nErrCode = SWMMEngineAPI.swmm_peakrun(inpFile, sReportFile, sOutFile, progressCallback);
                    else
                        nErrCode = SWMMEngineAPI.swmm_run(inpFile, sReportFile, sOutFile, progressCallback);

                }
                else
                {
                    // 1D and 2D
                    nErrCode = SWMMEngineAPI.swmm_2drun(inpFile, sReportFile, sOutFile, s2DDirectory, nRainOnMesh, progressCallback);
                }

                if (nErrCode != SWMMErrorCode.NOError)
                {
                    mFlowOpend = false;

                    OpenReport(sReportFile);

                    return false;
                }

                float rRunoffError = 0;
                float rFlowError = 0;
                float rQualError = 0;

                // If this query fails the method still returns true and the model's stored error
                // values are not written.
                nErrCode = SWMMEngineAPI.swmm_getMassBalErr(out rRunoffError, out rFlowError, out rQualError);

                if (nErrCode == SWMMErrorCode.NOError)
                {
                    // Save mass balance error
                    if (SWMMModelInfo != null)
                    {
                        // Rounded to three decimals before storing, e.g. 1.23456 is kept as 1.235.
                        SWMMModelInfo.ErrRunoff = (float)Math.Round(rRunoffError, 3);
                        SWMMModelInfo.ErrFlow = (float)Math.Round(rFlowError, 3);
                        SWMMModelInfo.ErrQuality = (float)Math.Round(rQualError, 3);
                    }
                }

                // The SWMM engine is not closed here, its state remains in memory.

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);

                return false;
            }
            finally
            {
            }
        }


        /// <summary>
        /// Water distribution engine run, analysis multi-species Water Quality model
        /// </summary>
        /// <param name="msxFile"></param>
        /// <param name="sOutfile"></param>
        /// <param name="sCompilerPath"></param>
        /// <param name="sErrMsg"></param>
        /// <returns></returns>
        public bool RunMSXModel(string msxFile, string sOutfile, string sCompilerPath, ref string sErrMsg)
        {
            // Cleared on entry so a successful run hands back an empty message.
            sErrMsg = "";

            bool mFlowOpend = false;
            bool msxOpened = false;

            try
            {
                // All names derive from the MSX path: net.msx with no output gives net.inp,
                // net.msxrpt, net.out and net.msxout; output r.out gives r.msxrpt and r.msxout.
                string inpFile = msxFile.Replace(".msx", ".inp");
                string sReportFile = msxFile.Replace(".msx", ".msxrpt");

                string sOutFile = sOutfile;
                string sBinFile = sOutfile;

                if (string.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = inpFile.Replace(".inp", ".out");
                    sBinFile = msxFile.Replace(".msx", ".msxout");
                }
                else
                {
                    sBinFile = sOutFile.Replace(".out", ".msxout");
                    sReportFile = sOutFile.Replace(".out", ".msxrpt");
                }

                // Open water quality model file
                ErrorCode nErrCode = WaterEngineAPI.ENopen(inpFile, sReportFile, sOutFile, this.ProgressRun, 1);

                // On an open failure the water engine writes its report and is closed here;
                // mFlowOpend stays false so the finally block does not close it twice. The user
                // gets a warning and sErrMsg stays empty.
                if (nErrCode != ErrorCode.NO_ERROR)
                {
                    WaterEngineAPI.ENreport();
                    WaterEngineAPI.ENclose();

                    mFlowOpend = false;

                    OpenReport(sReportFile);

                    ServiceModule.ShowMsg("Unable to read inp file. " + ModelService.GetRunErrorMessage(nErrCode), MessageCategory.Warning, nErrCode);

                    return false;
                }

                mFlowOpend = true;

                float quality = 0.0F;
                float _lcon = 0.0F;
                float loss = 0.0F;

                // Open MSX file
                MSXErrorCode msxErrCode = MSXEngineAPI.MSXopen(msxFile, this.ProgressRun);

                // If MSX cannot open it is reported and closed here, leaving msxOpened false; the
                // water engine, already open, is still closed in the finally block.
                if (msxErrCode != MSXErrorCode.Ok)
                {
                    MSXEngineAPI.MSXreport();
                    MSXEngineAPI.MSXclose();

                    OpenReport(sReportFile);
                    sErrMsg = GetMsxRunErrorMessage(msxErrCode);
                    return false;
                }

                msxOpened = true;

                // Solve hydraulics
                msxErrCode = MSXEngineAPI.MSXsolveH();

                // Hydraulics are solved before water quality; a failure in either writes the MSX
                // report, shows it and returns the MSX error text.
                if (msxErrCode != MSXErrorCode.Ok)
                {
                    MSXEngineAPI.MSXreport();

                    OpenReport(sReportFile);
                    sErrMsg = GetMsxRunErrorMessage(msxErrCode);
                    return false;
                }

                // Solve water quality
                msxErrCode = MSXEngineAPI.MSXsolveQ();

                if (msxErrCode != MSXErrorCode.Ok)
                {
                    MSXEngineAPI.MSXreport();

                    OpenReport(sReportFile);
                    sErrMsg = GetMsxRunErrorMessage(msxErrCode);
                    return false;
                }

                // The report and binary output are written only after both solves succeed;
                // failures here set sErrMsg without showing the report.
                msxErrCode = MSXEngineAPI.MSXreport();

                if (msxErrCode != MSXErrorCode.Ok)
                {
                    sErrMsg = GetMsxRunErrorMessage(msxErrCode);
                    return false;
                }

                msxErrCode = MSXEngineAPI.MSXsaveoutfile(sBinFile);

                if (msxErrCode != MSXErrorCode.Ok)
                {
                    sErrMsg = GetMsxRunErrorMessage(msxErrCode);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                sErrMsg = ex.Message;

                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
            finally
            {
                // MSX is closed before the water engine it was opened on top of.
                if (msxOpened) MSXEngineAPI.MSXclose();

                if (mFlowOpend) WaterEngineAPI.ENclose();
            }
        }




        /// <summary>
        /// Open text file
        /// </summary>
        /// <param name="sReportFile"></param>
        public void OpenReport(string sReportFile)
        {
            // A missing report does nothing; otherwise Notepad is started with the path, the
            // returned process object is disposed at once without waiting for it, and any failure
            // to start is ignored.
            if (!File.Exists(sReportFile)) return;

            try
            {
                // Use ProcessStartInfo class
                ProcessStartInfo startInfo = new ProcessStartInfo("Notepad.exe", sReportFile);

                using (Process folderProcess = Process.Start(startInfo))
                {
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Read the time series results of one mesh from the 2D output file
        /// </summary>
        /// <param name="outputFile"></param>
        /// <param name="meshIndex"></param>
        /// <param name="elevation"></param>
        /// <param name="maxDepth"></param>
        /// <param name="output"></param>
        /// <param name="errMessage"></param>
        /// <param name="flowPrecision"></param>
        /// <param name="outputPrecision"></param>
        /// <returns></returns>
        public bool Read2DOutputTSData(string outputFile, long meshIndex, double elevation, ref double maxDepth, ref List<Dictionary<string, float>> output, ref string errMessage, int flowPrecision = 2, int outputPrecision = 2)
        {
            errMessage = "";

            if (!File.Exists(outputFile))
            {
                errMessage = "Output file doesn't exist.";
                return false;
            }

            // The loaded SWMM model is needed after the time series loop to obtain the maximum
            // depth.
            SWMMModelInfo pSwmmModel = GetInstance().SWMMModelInfo;
            if (pSwmmModel == null)
            {
                errMessage = "Digital Twin data is empty.";
                return false;
            }

            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            FileStream pStream = new FileStream(outputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader pReader = new BinaryReader(pStream);

            try
            {
                // The file starts with two Int32 values, periods then mesh count, forming an
                // 8-byte header.
                int nPeriods = pReader.ReadInt32();
                int nMeshCount = pReader.ReadInt32();

                if (nMeshCount < 1)
                {
                    errMessage = "Invalid mesh number.";
                    return false;
                }

                if (nPeriods < 1)
                {
                    errMessage = "Empty output data.";
                    return false;
                }

                if (meshIndex < 0 || meshIndex >= nMeshCount)
                {
                    errMessage = $"Invalid mesh index '{meshIndex}'. Valid range is 0 to {nMeshCount - 1}.";
                    return false;
                }

                // Records are appended, so a list passed in keeps its existing entries ahead of
                // the new ones.
                if (output == null) output = new List<Dictionary<string, float>>();

                float[] rValues = new float[9];

                // Seeking per period skips all other meshes; e.g. period 1 of 10 meshes, mesh 2: 8
                // + 1*(8 + 360) + 8 + 2*36 = 456.
                for (int nPeriod = 0; nPeriod < nPeriods; nPeriod++)
                {
                    // Header, then per period an 8 byte header and 9 floats per mesh
                    long nOffset = 8L + nPeriod * (8L + 36L * nMeshCount) + 8L + meshIndex * 9L * 4L;
                    pStream.Seek(nOffset, SeekOrigin.Begin);

                    // Of the nine floats per mesh, indices 1, 2 and 4 are read but not stored.
                    for (int i = 0; i < 9; i++)
                    {
                        rValues[i] = pReader.ReadSingle();
                    }

                    Dictionary<string, float> pRecord = new Dictionary<string, float>();
                    pRecord.Add("Depth", (float)Math.Round(rValues[0], outputPrecision));
                    pRecord.Add("Velocity", (float)Math.Round(rValues[3], outputPrecision));
                    // Head is the depth plus the elevation passed in by the caller.
                    pRecord.Add("Head", (float)Math.Round(rValues[0] + elevation, outputPrecision));
                    // Flow terms are rounded with flowPrecision, while depth, velocity and head
                    // use outputPrecision.
                    pRecord.Add("Outflow", (float)Math.Round(rValues[5], flowPrecision));
                    pRecord.Add("Infiltration", (float)Math.Round(rValues[6], flowPrecision));
                    pRecord.Add("Rainfall", (float)Math.Round(rValues[7], flowPrecision));
                    pRecord.Add("Evaporation", (float)Math.Round(rValues[8], flowPrecision));

                    output.Add(pRecord);
                }

                // maxDepth is set only when this whole-file read succeeds and includes the mesh;
                // otherwise the caller's value is kept and true is still returned, though
                // errMessage may carry that read's error.
                if (pSwmmModel.Read2DOutputBinary(outputFile, -1L, true, ref errMessage))
                {
                    MeshResult[] pMeshResults = pSwmmModel.MeshResults;
                    if (pMeshResults != null && pMeshResults.Length > meshIndex) maxDepth = pMeshResults[meshIndex].MD;
                }

                return true;
            }
            catch (Exception ex)
            {
                errMessage = ex.Message;
                return false;
            }
            finally
            {
                // Closing here covers every early return and exception inside the try block.
                pReader.Close();
                pStream.Close();
            }
        }

        #endregion
    }

}
