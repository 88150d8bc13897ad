/*
 * Static helpers behind the add-in's commands: a license gate, opening a URL through the shell, a
 * Yes/No prompt, launching the demand tools, reversing the direction of selected pipes, and
 * exporting a grid view to CSV. Each tool entry point checks the license first. It then loads the
 * demand management settings from AssetService, using an empty instance if none exist. Next it
 * initializes its form asynchronously and shows it modally only if that initialization succeeded.
 * Pipe reversal matches selected GIS rows to model records by asset ID and requests a digital twin
 * sync only when at least one record changed.
 */
using System;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System.IO;
using System.Text;
using DevExpress.XtraGrid.Views.Grid;
using System.Windows.Forms;
using DevExpress.XtraCharts.Native;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Application;
using CyneTra.Core.Data;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using WaterNetworkModel = CyneTra.Core.Water.WaterNetworkModel;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraGrid.Columns;
using CyneTra.Core.Info;
using System.Text;

using CyneTra.AssetModule;
using DevExpress.XtraCharts.Printing;
using DevExpress.XtraWaitForm;

namespace CyneTra.AssetModule
{
    public class ToolUtl
    {       
        /// <summary>
        /// The registration type chooses the check: water registrations need the water license, and
        /// every other registration falls to the sewer check. When the license is missing it shows
        /// an error and returns false, so callers simply return.
        /// </summary>
        public static bool CheckLicense()
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (pRegInfo.IsWater())
            {
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.Error);
                    return false;
                }
            }
            else
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Error);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// With UseShellExecute set to true, the operating system resolves the string to its
        /// registered handler, which is why a web address opens in the default browser. A failure
        /// is shown in a message box and is not rethrown.
        /// </summary>
        public static void OpenUrl(string url)
        {
            try
            {
                // Open the default web browser with the specified URL
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open the webpage. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Only Yes returns true; any other result counts as a refusal.
        /// </summary>
        private static bool GetConfirmed(string sMessage, string sCaption)
        {
            DialogResult result = MessageBox.Show(sMessage,
                                                sCaption,
                                                MessageBoxButtons.YesNo);

            if (result == DialogResult.Yes)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #region ZM Tools
        /// <summary>
        /// Because this is async void, callers cannot await it and cannot observe when the form
        /// closes. If InitAsync returns false, nothing more happens.
        /// </summary>
        public async static void CreateServiceArea()
        {
            if (!CheckLicense()) return;

            var pDemandMgrInfo = AssetService.GetInstance().GetDemandManagementInfo();
            // Substituting a default instance means the form never receives null settings.
            if (pDemandMgrInfo == null) pDemandMgrInfo = new DemandManagementInfo() ;

            var frm = new frmCreateThiessenPolygons();
            if (await frm.InitAsync(pDemandMgrInfo))
            {
                frm.ShowDialog();
            }
        }

        public async static void CreateMeterConnection()
        {
            if (!CheckLicense()) return;

            var pDemandMgrInfo = AssetService.GetInstance().GetDemandManagementInfo();
            if (pDemandMgrInfo == null) pDemandMgrInfo = new DemandManagementInfo();

            var frm = new frmCreateConnections();
            if (await frm.InitAsync(pDemandMgrInfo))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Unlike the other tools, this one requires the water license whatever the registration
        /// type, so it does not go through CheckLicense.
        /// </summary>
        public async static void CreateMeterPressureMap()
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (!AssetModule.IsWaterLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.Error);
                return;
            }

            var pDemandMgrInfo = AssetService.GetInstance().GetDemandManagementInfo();
            if (pDemandMgrInfo == null) pDemandMgrInfo = new DemandManagementInfo();

            var frm = new frmCreateMeterPressureMap();
            if (await frm.InitAsync(pDemandMgrInfo))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Guards run in order: license, pipe layer, registration, a non-empty model for the
        /// network type, selection, ID field name, then the field's position on the layer, and
        /// finally user confirmation. Any failure returns before anything is modified.
        /// </summary>
        public async static void ReversePipeDirection()
        {
            if (!CheckLicense()) return;

            var pAssetLayer = AssetModule.GetPipeLayer();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Unable to retrieve the pipe layer.", MessageCategory.Error);
                return;
            }

            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            bool bIsWater = pRegInfo.IsWater();

            // Both dictionaries are created so the worker lambda can use either one. Only the one
            // for the current network type is filled, and the other stays empty.
            Dictionary<string, Pipe> pPipeDict = new Dictionary<string, Pipe>();
            Dictionary<string, Conduit> pConduitDict = new Dictionary<string, Conduit>();

            if (bIsWater)
            {
                var pModelInfo = ModelService.GetInstance().ModelInfo;

                if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
                {
                    ServiceModule.ShowMsg("Pipe Digital Twin data is empty", MessageCategory.Error);
                    return;
                }

                // The dictionary is keyed by asset ID, which is the value later read from each
                // selected row's ID field.
                pPipeDict = pModelInfo.GetPipeDictionary(false);
            }
            else
            {
                var pModelInfo = ModelService.GetInstance().SWMMModelInfo;

                if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
                {
                    ServiceModule.ShowMsg("Pipe Digital Twin data is empty", MessageCategory.Error);
                    return;
                }

                pConduitDict = pModelInfo.GetPipeDictionary();
            }

            // Model data is checked before the selection, so an empty model is reported even when
            // nothing is selected.
            if (!await LayerWrapper.HasSelection(pAssetLayer))
            {
                ServiceModule.ShowMsg("Please select the pipes you want to reverse.", MessageCategory.Error);
                return;
            }

            string sIDFld = pRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sIDFld))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Error);
                return;
            }

            int nIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sIDFld);
            // A negative index means the layer has no field with the configured name.
            if(nIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Error);
                return;
            }

            // Declining here exits with the model untouched.
            if (!GetConfirmed("Are you sure you want to reverse the direction of the selected pipe(s)?", "GIS-Network Cleanup")) return;

            var pCursor = await LayerWrapper.SearchSelection(pAssetLayer);
            RowCursor pRowCursor = pCursor;

            if (pRowCursor == null) return;

            int nPipeUpdated = 0;

            // Cursor iteration and row value reads run inside QueuedTask.Run, the ArcGIS Pro
            // worker context that geodatabase access requires. The captured counter is incremented
            // there and read only after the await completes.
            await QueuedTask.Run(() =>
            {
                while (pRowCursor.MoveNext())
                {
                    Row pRow = pRowCursor.Current;
                    string sAssetID = StringHandling.DBObj2Str(pRow[nIDFld]);

                    // Rows with an empty ID, with an ID missing from the model, or pointing at an
                    // inactive record are skipped and are not counted.
                    if (string.IsNullOrEmpty(sAssetID))
                    {
                        continue;
                    }

                    if (bIsWater)
                    {
                        if (!pPipeDict.ContainsKey(sAssetID))
                        {
                            continue;
                        }

                        if (!pPipeDict[sAssetID].Active)
                        {
                            continue;
                        }

                        // A pipe is counted only when ReverseDirection reports success. For
                        // example, five selected pipes with one inactive and one unknown ID give
                        // at most three.
                        if (pPipeDict[sAssetID].ReverseDirection())
                        {
                            nPipeUpdated++;
                        }
                    }
                    else
                    {
                        if (!pConduitDict.ContainsKey(sAssetID))
                        {
                            continue;
                        }

                        if (!pConduitDict[sAssetID].Active)
                        {
                            continue;
                        }

                        if (pConduitDict[sAssetID].ReverseDirection())
                        {
                            nPipeUpdated++;
                        }
                    }
                }
            }); //end QueuedTask.Run          

            // A sync command is sent only if something changed, so a selection where every row was
            // skipped triggers no model command.
            if (nPipeUpdated > 0)
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.DigitalTwinSync, AssetType = -1 });
            }

            // The count is reported even when it is zero.
            ServiceModule.ShowMsg("Pipes successfully reversed: " + nPipeUpdated.ToString());
        }

        #endregion

        #region CSV export
        /// <summary>
        /// Fields that contain a comma, a quote, CR or LF are wrapped in quotes, with inner quotes
        /// doubled. For example, 6" main becomes "6"" main" (with the outer quotes added). Null and
        /// empty input become an empty field, and other text passes through unchanged.
        /// </summary>
        private static string EscapeCSV(string data)
        {
            if (string.IsNullOrEmpty(data))
                return "";
            if (data.Contains(",") || data.Contains("\"") || data.Contains("\n") || data.Contains("\r"))
                return "\"" + data.Replace("\"", "\"\"") + "\"";
            return data;
        }

        /// <summary>
        /// Output is a header of visible column captions in display order, followed by one line per
        /// visible data row. Any exception shows a message and returns false, in which case the
        /// file may not exist or may be incomplete.
        /// </summary>
        public static bool ExportGridViewToCSV(GridView pGridView, string sFile)
        {
            try
            {
                var sb = new StringBuilder();

                for (int i = 0; i < pGridView.VisibleColumns.Count; i++)
                {
                    sb.Append(EscapeCSV(pGridView.VisibleColumns[i].GetTextCaption()));
                    if (i < pGridView.VisibleColumns.Count - 1)
                        sb.Append(",");
                }

                // AppendLine uses Environment.NewLine, so lines end with CRLF on Windows.
                sb.AppendLine();

                // Write data rows
                for (int row = 0; row < pGridView.RowCount; row++)
                {
                    // Mapping the visible index to a row handle makes the export follow the grid's
                    // current sorting and filtering.
                    int rowHandle = pGridView.GetVisibleRowHandle(row);
                    // Group header rows carry no cell data. When the grid is grouped, the file
                    // therefore has fewer data lines than RowCount.
                    if (pGridView.IsGroupRow(rowHandle))
                        continue; // skip group rows

                    for (int i = 0; i < pGridView.VisibleColumns.Count; i++)
                    {
                        var value = pGridView.GetRowCellValue(rowHandle, pGridView.VisibleColumns[i]);
                        // Null cell values become empty fields rather than text such as "null".
                        var cell = value?.ToString() ?? string.Empty;
                        sb.Append(EscapeCSV(cell));
                        if (i < pGridView.VisibleColumns.Count - 1)
                            sb.Append(",");
                    }
                    sb.AppendLine();
                }

                // Save file
                File.WriteAllText(sFile, sb.ToString(), Encoding.UTF8);
                // This point is reached only after the whole text has been written. WriteAllText
                // replaces any existing file, and Encoding.UTF8 adds a byte order mark at its
                // start.
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Export failed: " + ex.Message);
                return false;

            }

        }
        #endregion


    }

}
