/*
 * Provides the model service's shared plumbing and run tools: a single shared instance, a lazily
 * created project database context, and result and error helpers. Read2DOutputBinary seeks inside
 * a 2D mesh results file and copies one time step and/or the maximum record into MeshResult
 * objects. RunSWMMModel derives report and output paths, picks one of three engine entry points,
 * and on success stores rounded mass-balance errors. UpgradeEPANETFile opens an input file through
 * the water engine, copies it to a backup and saves it back in place. Two switch helpers turn
 * engine error codes into text, and LuanchSystemSafety publishes the fire-flow option through the
 * event aggregator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Events;
using Prism.Mvvm;
using CyneTra.Core;
using CyneTra.Core.Calibration;
using CyneTra.Core.Events;
using CyneTra.Core.Common;
using CyneTra.EntityFrameworkCore;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Application.Engine;
using System.IO;
using static CyneTra.Application.Engine.EngineCallback;
using System.Windows;
using System.Diagnostics;

namespace CyneTra.Application
{
    /// <summary>
    /// Model service
    /// </summary>
    public partial class ModelService : BaseService, IModelService
    {
        /// <summary>
        /// Event aggregator returned by EventAggregator and used by LuanchSystemSafety to publish;
        /// it is not assigned in this part of the class, so publishing needs it set elsewhere
        /// first.
        /// </summary>
        private IEventAggregator m_pEventAggregator;

        /// <summary>
        /// Holds the most recently constructed ModelService; the constructor sets it and
        /// GetInstance returns it, so it is null until one instance exists.
        /// </summary>
        private static ModelService m_pService;

        /// <summary>
        /// Reads a binary 2D results file laid out as an 8-byte header (step count, mesh count),
        /// then one record per step of 8 bytes plus 9 floats per mesh, then a final record of
        /// maximum values. Returns false with errMessage set on a missing file, bad header or read
        /// error. meshResult is replaced only when timeStep is non-negative or readMaxDepth is
        /// true; otherwise it returns true and leaves meshResult unchanged.
        /// </summary>
        public bool Read2DOutputBinary(string outputFile, long timeStep, bool readMaxDepth, ref MeshResult[] meshResult, ref string errMessage)
        {
            errMessage = "";
            // Checked before opening, so a missing file yields a message rather than an exception.
            if (File.Exists(outputFile) == false)
            {
                errMessage = "Output file doesn't exist.";
                return false;
            }

            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            FileStream fileStream = new FileStream(outputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader binaryReader = new BinaryReader(fileStream);
            try
            {
                // The first int32 is the last step index, which is also where the maximum record
                // starts; the second int32 is the mesh count.
                int outputStep = binaryReader.ReadInt32();
                int nMesh = binaryReader.ReadInt32();
                if (nMesh < 1)
                {
                    errMessage = "Invalid mesh number.";
                    return false;
                }
                // A timeStep equal to outputStep passes this check, and a negative timeStep passes
                // too but skips the per-step read below.
                if (timeStep > outputStep)
                {
                    errMessage = "Invalid time step.";
                    return false;
                }

                // Columns 0 to 8 take the nine floats of a step record and columns 9 to 12 take
                // the four floats of the maximum record, so one array serves both reads.
                float[,] meshResults = new float[nMesh, 13];
                if (timeStep >= 0)
                {
                    // Skips the 8-byte header, whole earlier records of 8 + 36 × nMesh bytes each
                    // (9 floats of 4 bytes per mesh), then this record's own 8-byte prefix.
                    // Example: nMesh = 100 and timeStep = 2 give a record size of 3608 and a
                    // position of 8 + 7216 + 8 = 7232.
                    long position = 8 + timeStep * (8 + 36 * nMesh) + 8;
                    fileStream.Seek(position, SeekOrigin.Begin);
                    for (int i = 0; i < nMesh; i++)
                    {
                        for (int j = 0; j < 9; j++)
                        {
                            meshResults[i, j] = binaryReader.ReadSingle();
                        }
                    }
                }

                if (readMaxDepth)
                {
                    // The maximum record starts right after outputStep step records, with no
                    // 8-byte prefix skipped. Example: nMesh = 100 and outputStep = 10 give 8 + 10
                    // × 3608 = 36088. The cast to long keeps the product in 64-bit arithmetic.
                    long position = 8 + (long)outputStep * (8 + 36 * nMesh);
                    fileStream.Seek(position, SeekOrigin.Begin);
                    for (int i = 0; i < nMesh; i++)
                    {
                        // Reads four floats per mesh into columns 9 to 12.
                        for (int j = 9; j < 13; j++)
                        {
                            meshResults[i, j] = binaryReader.ReadSingle();
                        }
                    }
                }

                if (timeStep >= 0 || readMaxDepth)
                {
                    meshResult = new MeshResult[nMesh];
                    for (int i = 0; i < nMesh; i++)
                    {
                        meshResult[i] = new MeshResult();
                        // Step values are copied only when a step was read, so with readMaxDepth
                        // alone these fields keep MeshResult's defaults.
                        if (timeStep >= 0)
                        {
                            meshResult[i].D = meshResults[i, 0];
                            meshResult[i].V = meshResults[i, 3];//Velocity
                            meshResult[i].A = meshResults[i, 4];
                            meshResult[i].O = meshResults[i, 5];
                            meshResult[i].I = meshResults[i, 6];
                            meshResult[i].R = meshResults[i, 7];
                            meshResult[i].E = meshResults[i, 8];
                        }

                        if (readMaxDepth)
                        {
                            // Of the four maximum floats, only column 10 feeds MD.
                            meshResult[i].MD = meshResults[i, 10];
                        }
                    }
                }
                // Early returns inside the try still pass through the finally block, so the reader
                // and stream are closed on every path.
                return true;
            }
            catch (Exception e)
            {
                errMessage = e.Message;
                return false;
            }
            finally
            {
                binaryReader.Close();
                fileStream.Close();
            }
        }





        public ProgressStatusInfo ProgressStatusInfo { get; set; } = null;

        /// <summary>
        /// Array of eleven list slots; as a reference-type array its elements stay null until code
        /// assigns each list.
        /// </summary>
        public List<TMDataPoint>[] m_pTelemetryDataList = new List<TMDataPoint>[11];
        private CyneTraDbContext m_pDBContext = null;


        /// <summary>
        /// Registers this object as the shared instance, so constructing another ModelService
        /// replaces what GetInstance returns.
        /// </summary>
        public ModelService()
        {
            m_pService = this;
        }

        /// <summary>
        /// get model service
        /// </summary>
        /// <returns></returns>
        public static ModelService GetInstance()
        {
            return m_pService;
        }

        /// <summary>
        /// get event aggregator
        /// </summary>
        public IEventAggregator EventAggregator
        {
            get { return m_pEventAggregator; }
        }

        /// <summary>
        /// Get Database
        /// </summary>
        /// <returns></returns>
        private CyneTraDbContext GetDBContext()
        {
            // The context is built once on first use and reused, taking its connection string from
            // the project service at that moment; later changes to the project connection do not
            // rebuild it.
            if (m_pDBContext == null)
            {
                m_pDBContext = new CyneTraDbContext(ProjectService.GetInstance().GetProjectDBConnectionString());
                // The SQLite provider is set before Create so that the native e_sqlite3 library is
                // in place when the database is first touched.
                SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
                m_pDBContext.Create();
            }
            return m_pDBContext;
        }

        #region Interface method         



        #endregion


        #region Water Modeling



        /// <summary>
        /// Runs a SWMM simulation and returns true on success; engine failures open the report
        /// file, and exceptions show a modal message, both returning false. Mass-balance errors are
        /// stored only when SWMMModelInfo exists and the engine reports them without error.
        /// </summary>
        public bool RunSWMMModel(string inpFile, string sOutfile = "", string s2DDirectory = "", int nRainOnMesh = 1, SteadyStateType nSteadyStateType = 0)
        {
            bool pHydraulicOpen = false;
            try
            {
                // Paths come from text replacement: for "a.inp" with no output given, the report
                // is "a.rpt" and the output "a.out"; with sOutfile "b.out" the report becomes
                // "b.rpt" instead.
                string rptFile = inpFile.Replace(".inp", ".rpt");
                string outFile = sOutfile;
                if (String.IsNullOrEmpty(outFile))
                {
                    outFile = inpFile.Replace(".inp", ".out");
                }
                else
                {
                    rptFile = outFile.Replace(".out", ".rpt");
                }


                // Clears earlier continuity errors before the run so a failed run does not leave
                // stale values from a previous one.
                if(SWMMModelInfo != null)
                    SWMMModelInfo.ResetContinuityError();

                SWMMErrorCode nErrCode = SWMMErrorCode.Ok;
                // With no 2D directory, MaxHGL and MaxVelocity steady states use the peak run and
                // any other type uses the plain run; with a directory the 2D run is used and
                // receives nRainOnMesh. ProgressRun is passed as the progress callback in all
                // three cases.
                if (String.IsNullOrEmpty(s2DDirectory))
                {
                    if (nSteadyStateType == SteadyStateType.MaxHGL || nSteadyStateType == SteadyStateType.MaxVelocity)
                        nErrCode = SWMMEngineAPI.swmm_peakrun(inpFile, rptFile, outFile, new ProgressCallbackCancel(ProgressRun));
                    else
                        nErrCode = SWMMEngineAPI.swmm_run(inpFile, rptFile, outFile, new ProgressCallbackCancel(ProgressRun));
                }
                else
                    nErrCode = SWMMEngineAPI.swmm_2drun(inpFile, rptFile, outFile, s2DDirectory, nRainOnMesh, new ProgressCallbackCancel(ProgressRun));

                // Any non-Ok code counts as failure; the report file is opened so the user can see
                // the engine's own diagnostics.
                if (nErrCode != 0)
                {
                    pHydraulicOpen = false;
                    OpenReport(rptFile);
                    return false;
                }

                float rErrRunoff = 0, rErrFlow = 0, rErrQual = 0;
                // Runoff, flow and quality continuity errors are fetched after the run; if this
                // call fails, the method still returns true and the values are left as reset.
                nErrCode = SWMMEngineAPI.swmm_getMassBalErr(out rErrRunoff, out rErrFlow, out rErrQual);
                if (nErrCode == SWMMErrorCode.Ok)
                {
                    if (SWMMModelInfo != null)
                    {
                        // Rounded to three decimals, for example 0.12345 becomes 0.123.
                        SWMMModelInfo.ErrRunoff = (float)Math.Round(rErrRunoff, 3);
                        SWMMModelInfo.ErrFlow = (float)Math.Round(rErrFlow, 3);
                        SWMMModelInfo.ErrQuality = (float)Math.Round(rErrQual, 3);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Modal, null);
                return false;
            }
        }

        /// <summary>
        /// get run error message
        /// </summary>
        /// <param name="nErrCode"></param>
        /// <returns></returns>
        private static string GetMsxRunErrorMessage(MSXErrorCode nErrCode)
        {
            string errMsg = "Error Code " + ((int)nErrCode).ToString() + ": ";
            switch (nErrCode)
            {
                case MSXErrorCode.Ok: break;
                case MSXErrorCode.Err200: errMsg += "Cannot read EPANET-MSX file."; break;
                case MSXErrorCode.Err501: errMsg += "insufficient memory available."; break;
                case MSXErrorCode.Err502: errMsg += "no EPANET data file supplied."; break;
                case MSXErrorCode.Err503: errMsg += "could not open MSX input file."; break;
                case MSXErrorCode.Err504: errMsg += "could not open hydraulic results file."; break;
                case MSXErrorCode.Err505: errMsg += "could not read hydraulic results file."; break;
                case MSXErrorCode.Err506: errMsg += "could not read MSX input file."; break;
                case MSXErrorCode.Err507: errMsg += "too few pipe reaction expressions."; break;
                case MSXErrorCode.Err508: errMsg += "too few tank reaction expressions."; break;
                case MSXErrorCode.Err509: errMsg += "could not open differential equation solver."; break;
                case MSXErrorCode.Err510: errMsg += "could not open algebraic solver."; break;
                case MSXErrorCode.Err511: errMsg += "could not open binary results file."; break;
                case MSXErrorCode.Err512: errMsg += "read/write error on binary results file."; break;
                case MSXErrorCode.Err513: errMsg += "could not integrate reaction rate expressions."; break;
                case MSXErrorCode.Err514: errMsg += "could not solve reaction equilibrium expressions."; break;
                case MSXErrorCode.Err515: errMsg += "reference made to an unknown type of object."; break;
                case MSXErrorCode.Err516: errMsg += "reference made to an illegal object index."; break;
                case MSXErrorCode.Err517: errMsg += "reference made to an undefined object ID."; break;
                case MSXErrorCode.Err518: errMsg += "invalid property values were specified."; break;
                case MSXErrorCode.Err519: errMsg += "an MSX project was not opened."; break;
                case MSXErrorCode.Err520: errMsg += "an MSX project is already opened."; break;
                case MSXErrorCode.Err521: errMsg += "could not open MSX report file."; break;
                case MSXErrorCode.Err522: errMsg += "could not compile chemistry functions."; break;
                case MSXErrorCode.Err523: errMsg += "could not load functions from compiled chemistry file."; break;
                case MSXErrorCode.Err524: errMsg += "illegal math operation."; break;

            }
            return errMsg;
        }


        /// <summary>
        /// Luanch SystemSafety
        /// </summary>
        public void LuanchSystemSafety()
        {
            // Creates a default WaterModelInfo when none exists so that FireflowOption can be read
            // and published.
            if (ModelInfo == null) ModelInfo = new WaterModelInfo();
            OnSystemSafetyEvent cmdEvent = m_pEventAggregator.GetEvent<OnSystemSafetyEvent>();
            cmdEvent.Publish(ModelInfo.FireflowOption);
        }

        #endregion

        #region Other Modeling

        /// <summary>
        /// Get Run error message
        /// </summary>
        /// <param name="nErrCode"></param>
        /// <returns></returns>
        public static string GetRunErrorMessage(ErrorCode nErrCode)
        {
            string errMsg = "Error Code: " + ((int)nErrCode).ToString();
            switch (nErrCode)
            {
                case ErrorCode.None:
                    errMsg = "No error.";
                    break;
                case ErrorCode.Unbalanced:
                    errMsg = "WARNING: System hydraulically unbalanced.";
                    break;
                case ErrorCode.Unstable:
                    errMsg = "WARNING: System may be hydraulically unstable";
                    break;
                case ErrorCode.Disconnected:
                    errMsg = "WARNING: System disconnected.";
                    break;
                case ErrorCode.PumpOverload:
                    errMsg = "WARNING: Pumps cannot deliver enough flow or head.";
                    break;
                case ErrorCode.ValveOverload:
                    errMsg = "WARNING: Valves cannot deliver enough flow.";
                    break;
                case ErrorCode.NegativePressures:
                    errMsg = "WARNING: System has negative pressures.";
                    break;
                case ErrorCode.InsufficientMemory:
                    errMsg = "System Error 101: insufficient memory available.";
                    break;
                case ErrorCode.NoNetworkData:
                    errMsg = "System Error 102: no network data available.";
                    break;
                case ErrorCode.HydraulicsNotInitialized:
                    errMsg = "System Error 103: hydraulics not initialized.";
                    break;
                case ErrorCode.NoHydraulicsForWaterQuality:
                    errMsg = "System Error 104: no hydraulics for water quality analysis.";
                    break;
                case ErrorCode.WaterQualityNotInitialized:
                    errMsg = "System Error 105: water quality not initialized.";
                    break;
                case ErrorCode.NoResultsSaved:
                    errMsg = "System Error 106: no results saved to report on.";
                    break;
                case ErrorCode.NotUseExternalFile:
                    errMsg = "System Error 107: hydraulics supplied from external file.";
                    break;
                case ErrorCode.NotUseExternalFileWhenSolverActive:
                    errMsg = "System Error 108: cannot use external file while hydraulics solver is active.";
                    break;
                case ErrorCode.NotChangeTimeParameterWhenSolverActive:
                    errMsg = "System Error 109: cannot change time parameter when solver is active.";
                    break;
                case ErrorCode.CannotSolveNetwork:
                    errMsg = "System Error 110: cannot solve network hydraulic equations.";
                    break;
                case ErrorCode.CannotSolveWaterQuality:
                    errMsg = "System Error 120: cannot solve water quality transport equations.";
                    break;
                case ErrorCode.TooManyErrors:
                    errMsg = "Input Error 200: one or more errors in input file.";
                    break;
                case ErrorCode.Err201:
                    errMsg = "Input Error 201: syntax error.";
                    break;
                case ErrorCode.Err202:
                    errMsg = "";
                    break;
                case ErrorCode.Err203:
                    errMsg = "Input Error 203: refers to undefined node";
                    break;
                case ErrorCode.Err204:
                    errMsg = "";
                    break;

                case ErrorCode.Err205:
                    errMsg = "";
                    break;
                case ErrorCode.Err206:
                    errMsg = "";
                    break;
                case ErrorCode.Err207:
                    errMsg = "";
                    break;
                case ErrorCode.Err208:
                    errMsg = "";
                    break;
                case ErrorCode.Err209:
                    errMsg = "";
                    break;
                case ErrorCode.Err210:
                    errMsg = "";
                    break;
                case ErrorCode.Err211:
                    errMsg = "";
                    break;
                case ErrorCode.Err212:
                    errMsg = "";
                    break;
                case ErrorCode.Err213:
                    errMsg = "";
                    break;
                case ErrorCode.Err214:
                    errMsg = "";
                    break;
                case ErrorCode.Err215:
                    errMsg = "";
                    break;
                case ErrorCode.Err216:
                    errMsg = "";
                    break;
                case ErrorCode.Err217:
                    errMsg = "";
                    break;
                case ErrorCode.Err219:
                    errMsg = "";
                    break;
                case ErrorCode.Err220:
                    errMsg = "";
                    break;

                case ErrorCode.Err222:
                    errMsg = "";
                    break;
                case ErrorCode.Err223:
                    errMsg = "Input Error 223: not enough nodes in network";
                    break;
                case ErrorCode.Err224:
                    errMsg = "";
                    break;
                case ErrorCode.Err225:
                    errMsg = "";
                    break;
                case ErrorCode.Err226:
                    errMsg = "";
                    break;
                case ErrorCode.Err227:
                    errMsg = "";
                    break;

                case ErrorCode.Err230:
                    errMsg = "";
                    break;
                case ErrorCode.Err233:
                    errMsg = "Input Error 233: network has unconnected nodes.";
                    break;

                case ErrorCode.Err240:
                    errMsg = "";
                    break;
                case ErrorCode.Err241:
                    errMsg = "";
                    break;

                case ErrorCode.Err250:
                    errMsg = "";
                    break;
                case ErrorCode.Err251:
                    errMsg = "";
                    break;
                case ErrorCode.Err252:
                    errMsg = "";
                    break;
                case ErrorCode.Err253:
                    errMsg = "";
                    break;

                case ErrorCode.Err254:
                    errMsg = "";
                    break;
                case ErrorCode.Err257:
                    errMsg = "";
                    break;
                case ErrorCode.Err258:
                    errMsg = "";
                    break;
                case ErrorCode.Err259:
                    errMsg = "";
                    break;

                case ErrorCode.Err260:
                    errMsg = "";
                    break;
                case ErrorCode.Err261:
                    errMsg = "";
                    break;
                case ErrorCode.Err262:
                    errMsg = "";
                    break;
                case ErrorCode.Err301:
                    errMsg = "";
                    break;
                case ErrorCode.Err302:
                    errMsg = "";
                    break;

                case ErrorCode.Err303:
                    errMsg = "";
                    break;
                case ErrorCode.Err304:
                    errMsg = "";
                    break;
                case ErrorCode.Err305:
                    errMsg = "";
                    break;
                case ErrorCode.Err306:
                    errMsg = "";
                    break;
                case ErrorCode.Err307:
                    errMsg = "";
                    break;
                case ErrorCode.Err308:
                    errMsg = "";
                    break;
                case ErrorCode.Err309:
                    errMsg = "";
                    break;
            }

            return errMsg;
        }


        #endregion

        /// <summary>
        /// Upgrade the EPANET inp file, keeping a backup copy of the original
        /// </summary>
        /// <returns></returns>
        public bool UpgradeEPANETFile(string inpFile, string sOutputFile = "")
        {
            bool pHydraulicOpen = false;
            try
            {
                // Report, output and backup paths are derived by replacing ".inp" in the input
                // path.
                string rptFile = inpFile.Replace(".inp", ".rpt");
                string outFile = inpFile.Replace(".inp", ".out");

                string backupFile = inpFile.Replace(".inp", "_AquaTwinBackup.inp");

                ErrorCode nErrCode = ErrorCode.None;

                // Opens the input through the water engine; the engine must be open for
                // ENsaveinpfile to write the file back out.
                nErrCode = WaterEngineAPI.ENopen(inpFile, rptFile, outFile, null,1);

                if (nErrCode != 0)
                {
                    // Closed here because pHydraulicOpen is still false, so the finally block will
                    // not close it.
                    WaterEngineAPI.ENclose();

                    pHydraulicOpen = false;
                    ServiceModule.ShowMsg("Unable to read inp file. " + GetRunErrorMessage(nErrCode), MessageCategory.Error, nErrCode);
                    return false;
                }
                // From here the finally block closes the engine on every exit, including
                // exceptions from the copy or save.
                pHydraulicOpen = true;

                // Copied before saving so the backup holds the file as it was before the engine
                // rewrites it. File.Copy does not overwrite, so an existing backup throws and the
                // catch reports it.
                File.Copy(inpFile, backupFile);

                // Writes the engine's current version of the model over the input path.
                WaterEngineAPI.ENsaveinpfile(inpFile);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Modal, null);
                return false;
            }
            finally
            {
                if (pHydraulicOpen)
                    WaterEngineAPI.ENclose();
            }
        }
    }
}
