/*
 * Opens the fire flow one-page summary report for a record's asset. It checks the asset
 * registration info, the asset ID, the demand and the residual pressure, and can zoom the map to
 * the asset. It then exports the active map to a PNG in the project folder and shows the report
 * dialog. The file also declares private result holders for risk and project loading, and a pair
 * of pipe counters.
 */
using System;
using System.IO;
using System.Collections.Generic;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Dialogs;

using Prism.Modularity;

using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Water;


namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        public static bool SkipAssetRegister = false;

        private static List<IDisposable> m_pGraphics = null;
        private static Dictionary<string, IDisposable> m_pSWMMLinkages = null;
        private static List<IDisposable> m_pVideoLocation = null;
        private static string m_sTargetSelectionLayer = "";

        /// <summary>
        /// Being async void, callers cannot await completion, and exceptions thrown after the first
        /// await do not reach the caller.
        /// </summary>
        public static async void OpenFireflowOnepageReport(FireflowRecord pRecord, FireflowOption pFFOption, System.Windows.Forms.Form pParent)
        {

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sAssetID = pRecord.AssetId;
            if (string.IsNullOrEmpty(sAssetID)) return;

            // Created here so the AutoZoom read below never meets a null.
            if (pRegInfo.OnePageInfo == null) pRegInfo.OnePageInfo = new OnePageInfo();

            // Zero or negative demand is rejected, while residual pressure is rejected only when
            // exactly zero, so negative pressure passes.
            if (pRecord.FireflowDemand <= 0)
            {
                ServiceModule.ShowMsg("Fire flow demand is empty.", MessageCategory.Warning);
                return;
            }
            if (pRecord.ResPress == 0)
            {
                ServiceModule.ShowMsg("Residual pressure is empty.", MessageCategory.Warning);
                return;
            }

            string sPrjLoc = ProjectService.GetInstance().GetProjectLocation();
            // A missing project folder ends the call silently, unlike the value checks, which show
            // a warning.
            if (!Directory.Exists(sPrjLoc)) return;

            // Awaited before the export so that the snapshot is taken only after the asset read
            // finishes.
            if (pRegInfo.OnePageInfo.AutoZoom) await DocWinProperty.Instance.ReadAssetData(0, sAssetID, true, true);

            // export snapshot
            double imageWidth = 730;
            double imageHeight = 850;

            // The same path is used on every call, so each report writes the same Map.png.
            string sImageFile = Path.Combine(sPrjLoc, "Map.png");

            bool result = await MappingTool.ExportActiveMapToPNGAsync(sImageFile, false, imageWidth, imageHeight);
            if (!result)
            {
                ServiceModule.ShowMsg("Could not create map image.", MessageCategory.Warning);
                return;
            }

            frmSummaryReport frm = new frmSummaryReport();
            frm.m_sAssetID = sAssetID;
            frm.m_pDataSource = pRecord;
            frm.m_rValue = pFFOption.MinPressure;
            // The dialog opens only when Init succeeds; otherwise the method ends without any
            // message.
            if (frm.Init(SummaryReportType.Fireflow))
            {
                frm.ShowDialog(pParent);
            }
        }

        private class EditRiskLoadResult
        {
            public RiskInfo RiskInfo { get; set; }
            public List<COFItemInfo> LOFItems { get; set; }
            public List<COFItemInfo> COFItems { get; set; }
            public string ErrorMessage { get; set; }
        }

        private class RiskReportLoadResult
        {
            /// <summary>
            /// Typed as object, so consumers must cast it to the list type they expect.
            /// </summary>
            public object DataList { get; set; }
            public FieldDisplayInfo[] FieldDisplay { get; set; }
            public RiskInfo RiskInfo { get; set; }
            public string ErrorMessage { get; set; }
        }

        private class ProjectReportLoadResult
        {
            public ProjectManagementInfo ProjectInfo { get; set; }
            public string ErrorMessage { get; set; }
        }

        private class PipeRiskWeight
        {
            public int IsolateCount { get; set; }
            public int LowPressCount { get; set; }
        }
    }
}
