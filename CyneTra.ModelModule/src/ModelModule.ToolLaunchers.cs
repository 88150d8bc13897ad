/*
 * Static entry points for the model tools: a summary export to CSV files, dialog launchers, an
 * export to geodatabase and a fire flow run. Almost every launcher follows the same order: check
 * the AssetService singleton and its AssetRegInfo, build a form, run its Init or InitAsync, and
 * show the form modally only if that returned true. Where water and non-water projects differ,
 * IsWater() chooses the form or model type. State is shared through the AssetService and
 * ModelService singletons rather than passed between these methods, so a dialog edits objects
 * those services still hold.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Threading.Tasks;
using System.Windows.Forms;

using Prism.Ioc;
using Prism.Modularity;
using Prism.Navigation;
using Prism.Regions;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Extensions;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;

using DevExpress.Utils;
using DevExpress.XtraCharts;

using MaxRev.Gdal.Core;

using Newtonsoft.Json;

using CyneTra.Application;

using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.ML;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;

using CyneTra.ModelModule.DemandManagement;
using CyneTra.AquaView.Contracts;
using CyneTra.AssetModule;
using CyneTra.ModelModule.SWMM;
using CyneTra.Core;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Writes each available result set as its own CSV file in the asset data folder, then
        /// exports the digital twin output. Each block runs on its own: a null or empty list is
        /// skipped, and a message appears only when the write succeeds. Later blocks still run
        /// after an earlier one is skipped or fails.
        /// </summary>
        public static void ExportExportSummaryToCsv()
        {
            // Without registration info nothing is written and no message is shown.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // The file names below are joined to this folder with a backslash, so sOutputFile is
            // rebuilt for every block.
            string sFilePath = AssetService.GetInstance().GetAssetDataPath(true);
            string sOutputFile = "";
            bool isWater = pRegInfo.IsWater();

            List<FailureCountInfo> pFailureList = AssetModule.AssetModule.GetHistoryFailureArrey();
            if (pFailureList != null && pFailureList.Count > 0)
            {
                sOutputFile = sFilePath + "\\SummaryHistoricalFailures.csv";
                if (IOUtl.WriteListToCSVFile(pFailureList.ToArray(), sOutputFile))
                {
                    ServiceModule.ShowMsg("Historical failure summary has been exported to " + sOutputFile);
                }
            }

            // The prediction horizon is read once and passed to the predicted failure query.
            int pHorizon = AssetService.GetInstance().GetPredictHorizon();
            List<FailureCountInfo> pPredictList = AssetModule.AssetModule.GetPredictedFailureArrey(pHorizon);
            if (pPredictList != null && pPredictList.Count > 0)
            {
                sOutputFile = sFilePath + "\\SummaryPredictedFailure.csv";
                if (IOUtl.WriteListToCSVFile(pPredictList.ToArray(), sOutputFile))
                {
                    ServiceModule.ShowMsg("Predicted failure summary has been exported to " + sOutputFile);
                }
            }

            List<PFI> pPFIList = AssetService.GetInstance().GetPFIResult();
            if (pPFIList != null && pPFIList.Count > 0)
            {
                sOutputFile = sFilePath + "\\SummaryRootCauses.csv";
                if (IOUtl.WriteListToCSVFile(pPFIList.ToArray(), sOutputFile))
                {
                    ServiceModule.ShowMsg("Root cause summary of asset failure has been exported to " + sOutputFile);
                }
            }

            List<TelraTec.Model.ModelResult> pMLResult = AssetService.GetInstance().GetMLPredictionData();
            if (pMLResult != null && pMLResult.Count > 0)
            {
                sOutputFile = sFilePath + "\\DetailPredictedFailure.csv";
                if (IOUtl.WriteListToCSVFile(pMLResult.ToArray(), sOutputFile))
                {
                    ServiceModule.ShowMsg("Predicted failure data has been exported to " + sOutputFile);
                }
            }

            List<Core.Risk.RiskResult> pRiskResultList = AssetService.GetInstance().GetRiskResults();
            if (pRiskResultList != null && pRiskResultList.Count > 0)
            {
                sOutputFile = sFilePath + "\\RiskResults.csv";
                if (IOUtl.WriteListToCSVFile(pRiskResultList.ToArray(), sOutputFile))
                {
                    ServiceModule.ShowMsg("Risk result data has been exported to " + sOutputFile);
                }
            }

            // Rehab plans are requested only for the registration's pipe asset type.
            List<Core.Rehab.RehabPlan> pRehabList = AssetService.GetInstance().GetRehabPlans(pRegInfo.GetPipeAssetType());
            if (pRehabList != null && pRehabList.Count > 0)
            {
                sOutputFile = sFilePath + "\\RehabPlan.csv";
                if (IOUtl.WriteListToCSVFile(pRehabList.ToArray(), sOutputFile))
                {
                    ServiceModule.ShowMsg("CIP data has been exported to " + sOutputFile);
                }
            }

            // A water project exports WaterModelInfo output; any other project exports
            // SWMMModelInfo output. Both write to the folder, so the message names the folder
            // rather than a file.
            if (isWater)
            {
                Core.Water.WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo != null)
                {
                    if (pModelInfo.ExportOutputToCSV(sFilePath, true))
                    {
                        ServiceModule.ShowMsg("Digital twin output has been exported to " + sFilePath);
                    }
                }
            }
            else
            {
                SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo != null)
                {
                    if (pSWMMModelInfo.ExportOutputToCSV(sFilePath, true))
                    {
                        ServiceModule.ShowMsg("Digital twin output has been exported to " + sFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the water or SWMM demand management form, depending on the project type.
        /// </summary>
        public static async void LuanchDemandManagementAsync()
        {
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            DemandManagementInfo pDemandMgrInfo = AssetService.GetInstance().GetDemandManagementInfo();
            // When the service has no demand management info, a new empty one goes to the form, so
            // the form always receives a non-null object.
            if (pDemandMgrInfo == null) pDemandMgrInfo = new DemandManagementInfo();

            if (pRegInfo.IsWater())
            {
                frmDemandManagement frm = new frmDemandManagement();

                // Init is awaited before the form is shown; false ends the launch with no dialog.
                if (!(await frm.Init(pDemandMgrInfo))) return;
                frm.ShowDialog();
            }
            else
            {
                frmSWMMDemandManagement frm = new frmSWMMDemandManagement();

                if (!(await frm.Init(pDemandMgrInfo))) return;
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Opens the storage compensation form on the CompensatedStorageInfo held by the
        /// registration info.
        /// </summary>
        public static async void RunStorageCompensation()
        {
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // The info is created on the registration object itself, so the form edits the
            // instance that pRegInfo keeps.
            if (pRegInfo.CompensatedStorageInfo == null)
                pRegInfo.CompensatedStorageInfo = new CompensatedStorageInfo();

            frmStorageCompensation frm = new frmStorageCompensation();
            if (!(await frm.InitAsync(pRegInfo.CompensatedStorageInfo))) return;

            frm.ShowDialog();
        }

        /// <summary>
        /// Needs only the asset service; unlike the other launchers, it does not check the
        /// registration info.
        /// </summary>
        public static async void PopulateConnectivity()
        {
            if (AssetService.GetInstance() == null) return;

            frmPopulateConnectivity frm = new frmPopulateConnectivity();
            if (!(await frm.InitAsync())) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// Opens the elevation manager on the current registration info once its async init
        /// succeeds.
        /// </summary>
        public static async void LuanchElevationManagement()
        {
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            frmElevationManager frm = new frmElevationManager();
            if (!(await frm.InitAsync(pRegInfo))) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// Opens the invert calculation form on the current registration info once its async init
        /// succeeds.
        /// </summary>
        public static async void LuanchCalculateInvert()
        {
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            frmCalculateInvert frm = new frmCalculateInvert();
            if (!(await frm.InitAsync(pRegInfo))) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// The exchange tree's "Export to Geodatabase": the digital twin written into a file
        /// geodatabase the user names, in the active map's spatial reference.
        /// </summary>
        public static async void LuanchExportCenter()
        {
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sPath;
            // The dialog is disposed by the using block, so the chosen path is copied out first;
            // cancelling ends the export.
            using (SaveFileDialog dlg = new SaveFileDialog { Title = "Export to Geodatabase", Filter = "File Geodatabase (*.gdb)|*.gdb" })
            {
                if (dlg.ShowDialog() != DialogResult.OK) return;
                sPath = dlg.FileName;
            }

            // With no active map view or map, the null-conditional chain gives a null spatial
            // reference, which is passed on as is.
            SpatialReference pSpatialRef = MapView.Active?.Map?.SpatialReference;
            // The geodatabase must be created before anything is exported into it. Both calls take
            // the same run of boolean flags, with only the last set to true.
            if (!await GISTools.CreateExportGeodatabase(sPath, pSpatialRef, false, false, false, false, false, false, true))
            {
                ServiceModule.ShowMsg("Could not create the export geodatabase.", MessageCategory.Error);
                return;
            }
            // Only success is reported here; a failed export shows no message from this method.
            if (await GISTools.ExportToGeodatabase(sPath, false, false, false, false, false, false, true))
                ServiceModule.ShowMsg("The digital twin has been exported to " + sPath, MessageCategory.Normal);
        }

        /// <summary>
        /// Same launch order as the others, but Init here is synchronous.
        /// </summary>
        public static void LuanchCalculateGeometry()
        {
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            frmCalculateGeometry frm = new frmCalculateGeometry();
            if (!(frm.Init(pRegInfo))) return;
            frm.ShowDialog();
        }

        public static async void CreateContourMap()
        {
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            frmCreateContourMap frm = new frmCreateContourMap();

            if (!(await frm.Init(pRegInfo))) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// Opens the custom unit manager as a modal owned by the main window. Displays are
        /// refreshed only when the user confirms.
        /// </summary>
        public static void LuanchCustomUnitManager()
        {
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            frmCustomUnitManager frm = new frmCustomUnitManager();
            if (!(frm.Init())) return;
            IWin32Window owner = WinControl.GetMainWindow();
            frm.ShowDialog(owner);
            // m_bOK is read after the dialog closes; if it is false, the unit change is treated as
            // cancelled and nothing is refreshed.
            if (!frm.m_bOK) return;

            // Summary output, the active time step and the twin data are refreshed in that order,
            // so all of them show the new units.
            AssetModule.AssetModule.RefreshSummaryOutput();
            DocWinData.Instance.RefreshActiveTimeStep();
            DocWinProperty.Instance.RefreshTwinData();
        }

        /// <summary>
        /// Opens the water or SWMM run options form on the shared registration info.
        /// </summary>
        public static async void LuanchRunOptions()
        {
            if (AssetService.GetInstance() == null) return;
            if (AssetService.GetInstance().AssetRegInfo == null) return;

            if (AssetService.GetInstance().AssetRegInfo.IsWater())
            {
                frmRunOptions frm = new frmRunOptions();
                if (await frm.Init(AssetService.GetInstance().AssetRegInfo))
                {
                    frm.ShowDialog();
                }
            }
            else
            {
                // For SWMM, FlowPrecision is saved before the dialog so a change can be found
                // afterwards. For example, a change from 2 to 3 triggers the refresh below;
                // leaving it at 2 does not.
                int oldPrecision = AssetService.GetInstance().AssetRegInfo.FlowPrecision;

                frmSWMMRunOptions frm = new frmSWMMRunOptions();
                if (await frm.Init(AssetService.GetInstance().AssetRegInfo))
                {
                    frm.ShowDialog();
                }

                // This comparison also runs when Init failed and no dialog was shown; in that case
                // it normally finds no change.
                if (!(oldPrecision == AssetService.GetInstance().AssetRegInfo.FlowPrecision))
                {
                    // The wait cursor covers only the refresh and is restored afterwards; the
                    // water branch never refreshes here.
                    Cursor.Current = Cursors.WaitCursor;
                    AssetModule.AssetModule.RefreshSummaryOutput();
                    DocWinData.Instance.RefreshActiveTimeStep();
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        /// <summary>
        /// Runs one fire flow scenario for the active scenario's model. It checks that the engine
        /// DLL is loaded, writes a fresh INP file carrying the fire flow zone, and then hands that
        /// file to ModelService.RunFireflow. It returns RunFireflow's result, or false on any early
        /// exit or exception.
        /// </summary>
        public static async Task<bool> RunFireflowInINPMode(Core.Water.WaterModelInfo pModelInfo, ProgressStatusInfo pProgressStatusInfo, bool bSilenceRun, FireflowZoneInfo pFFZoneInfo)
        {
            bool bRet = false;
            try
            {
                if (AssetService.GetInstance() == null) return false;
                if (!AppService.GetInstance().HasEngineDllLoaded())
                {
                    ServiceModule.ShowMsg("Error: engine dll hasn't been loaded.", MessageCategory.Error);
                    return false;
                }

                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                string sActiveScenario = pRegInfo.ActiveScenario;

                string sInpFile = AssetService.GetInstance().GetModelPath(sActiveScenario, true);
                // An empty model path stops the run. The message depends on whether the active
                // scenario is unnamed or "BASE" (compared case-insensitively), or is a named
                // scenario with no input file.
                if (string.IsNullOrEmpty(sInpFile))
                {
                    if (string.IsNullOrEmpty(sActiveScenario) || sActiveScenario.ToUpper() == "BASE")
                        ServiceModule.ShowMsg("The project is not associated with any model.");
                    else
                        ServiceModule.ShowMsg("Could not find the associated input file for scenario '" + sActiveScenario + "'.");
                    return bRet;
                }
                string sScenarioName = sActiveScenario;
                if (string.IsNullOrEmpty(sScenarioName)) sScenarioName = "Base";

	            // When bSilenceRun is true, this message reads pFFZoneInfo.Name, so the zone must
	            // be non-null in that case.
	            if (bSilenceRun) {
                    ServiceModule.ShowMsg("Running simulation of Fire Flow Scenario '" + pFFZoneInfo.Name + "'...");
	            }

                string sMsg = "";
                bool bSkipMainSim = true;

                if (pModelInfo != null)
                {
                    // ValidateModel fills sMsg by reference with the reason for failure, and that
                    // reason is shown as an error.
                    if (!pModelInfo.ValidateModel(ref sMsg))
                    {
                        ServiceModule.ShowMsg(sMsg, MessageCategory.Error);
                        return false;
                    }
                }

                // The run type is set on the shared registration info before the INP export and is
                // not reset in this method.
                pRegInfo.WaterRunType = WaterRunType.FIRE_STATUS;
                // The INP file is written to the same path that the run reads. Only the fire flow
                // zone and a few flags are supplied; the other optional inputs are null.
                if (!pModelInfo.ExportEPANETInpFile(sInpFile, null, null, null, -1, false, pFFZoneInfo, null, null, null, null, null, false))
                {
                    ServiceModule.ShowMsg("Could not create INP file '" + sInpFile + "'.");
                    return false;
                }

                // The output path is resolved for the active scenario, with an empty second
                // argument.
                string sOutputpath = AssetService.GetInstance().GetModelOutputPath(sActiveScenario, "", true);

                Cursor.Current = Cursors.WaitCursor;

                // When the caller passes no progress object, the service's shared
                // ProgressStatusInfo is used.
                if (pProgressStatusInfo == null) pProgressStatusInfo = ModelService.GetInstance().ProgressStatusInfo;
                // sMsg is passed by reference again; the success message appears only when the run
                // returned true and a zone was given.
                bRet = ModelService.GetInstance().RunFireflow(pModelInfo, sInpFile, pFFZoneInfo, ref sMsg, sOutputpath, pProgressStatusInfo);
                if (bRet && pFFZoneInfo != null)
                    ServiceModule.ShowMsg("Run was successful on Fire Flow Scenario '" + pFFZoneInfo.Name + "'.");
            }
            catch (Exception ex)
            {
                // Any exception is reported as an error, and bRet keeps the value it had when the
                // exception was thrown.
                ServiceModule.ShowMsg("Error on model run. " + ex.Message, MessageCategory.Error);
            }
            finally
            {
                // The finally block restores the default cursor on every exit path, including the
                // early returns made before the wait cursor was set.
                Cursor.Current = Cursors.Default;
            }

            return bRet;
        }

        /// <summary>
        /// Parameterless constructor that does no work; none of the static members above need an
        /// instance.
        /// </summary>
        public ModelModule()
        {
        }
    }
}
