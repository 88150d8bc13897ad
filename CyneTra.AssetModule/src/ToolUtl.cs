/*
 * Static entry points that start the asset tools. Most of them check the licence for the
 * registered network type, load the stored demand-management settings or fall back to defaults,
 * and show a dialog modally only after its asynchronous initialisation succeeds.
 * ReversePipeDirection works directly on the selected features of the pipe layer. It matches each
 * row's asset ID to the in-memory water pipe or sewer conduit model and requests a map redraw when
 * anything changed. ExportGridViewToCSV writes the visible columns and non-group rows of a grid
 * view to a UTF-8 file, quoting cells through EscapeCSV.
 */
using System;
using CyneTra.Core.Common;
using System.Windows.Forms;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Utl;
using System.Collections.Generic;
using CyneTra.Core.Info;
using ArcGIS.Core.Data;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Application;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using System.Text;
using NetTopologySuite.Operation.Valid;
using System.Diagnostics;

namespace CyneTra.AssetModule
{
    public class ToolUtl
    {
        /// <summary>
        /// Returns false and logs a message when the needed licence is missing. A water
        /// registration needs the water licence, and any other registration is checked against the
        /// sewer licence. Callers that check it stop on false, so their tool does not open.
        /// </summary>
        public static bool CheckLicense()
        {
            //check license
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            
            if (pRegInfo.IsWater())
            {
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.LogFile);
                    return false;
                }
            }    
            else
            {
                if (!AssetModule.IsSewerLicenseEligible()) 
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.LogFile);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Hands the URL to the operating system shell (UseShellExecute) so it opens in its default
        /// handler. A failure to start is shown in a message box instead of being thrown.
        /// </summary>
        public static void OpenUrl(string url)
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };

                Process.Start(psi);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open the webpage. Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Only the Yes button confirms. No, Cancel and closing the box all return false.
        /// </summary>
        private static bool GetConfirmed(string sMessage, string sCaption)
        {
            var ret = MessageBox.Show(sMessage, sCaption, MessageBoxButtons.YesNoCancel);
            return ret == DialogResult.Yes;
        }

        /// <summary>
        /// When no demand-management settings are stored, a default DemandManagementInfo is passed
        /// so the dialog can still initialise. The dialog is shown modally only if InitAsync
        /// returns true.
        /// </summary>
        public static async void CreateServiceArea()
        {
            //check license
            if (!CheckLicense()) return;

            //demand management info
            var pDemandMgrInfo = AssetService.GetInstance().GetDemandManagementInfo();
            if (pDemandMgrInfo == null) pDemandMgrInfo = new DemandManagementInfo();

            //generate meter service area
            var frm = new frmCreateThiessenPolygons();
            if (await frm.InitAsync(pDemandMgrInfo))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Follows the same licence, settings and InitAsync sequence as CreateServiceArea, but
        /// opens the connection dialog.
        /// </summary>
        public static async void CreateMeterConnection()
        {
            //check license
            if (!CheckLicense()) return;

            //demand management info
            var pDemandMgrInfo = AssetService.GetInstance().GetDemandManagementInfo();
            if (pDemandMgrInfo == null) pDemandMgrInfo = new DemandManagementInfo();

            var frm = new frmCreateConnections();
            if (await frm.InitAsync(pDemandMgrInfo))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Requires the water licence whatever the registered network type is, instead of going
        /// through CheckLicense.
        /// </summary>
        public static async void CreateMeterPressureMap()
        {
            //check license
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (!AssetModule.IsWaterLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.LogFile);
                return;
            }

            //demand management info
            var pDemandMgrInfo = AssetService.GetInstance().GetDemandManagementInfo();
            if (pDemandMgrInfo == null) pDemandMgrInfo = new DemandManagementInfo();

            var frm = new frmCreateMeterPressureMap();
            if (await frm.InitAsync(pDemandMgrInfo))
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Reverses the flow direction of the selected pipes in the in-memory model. The registered
        /// network type picks the source: water pipes from ModelInfo or sewer conduits from
        /// SWMMModelInfo, each keyed by asset ID. Checks run in this order: licence, pipe layer,
        /// model data, selection, ID field, then user confirmation. Any failure returns before
        /// anything is changed.
        /// </summary>
        public static async void ReversePipeDirection()
        {
            //check license
            if (!CheckLicense()) return;

            //get pipe layer
            var pAssetLayer = AssetModule.GetPipeLayer();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Unable to retrieve the pipe layer.", MessageCategory.LogFile);
                return;
            }

            //get asset reg info
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            var bIsWater = pRegInfo.IsWater();
            Dictionary<string, Pipe> pPipeDict = new Dictionary<string, Pipe>();
            Dictionary<string, Conduit> pConduitDict = new Dictionary<string, Conduit>();
            // Only one of the two dictionaries is filled. The other stays empty and is never
            // looked up, because the loop branches on the same bIsWater flag.
            if (bIsWater)
            {
                var pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
                {
                    ServiceModule.ShowMsg("Pipe Digital Twin data is empty", MessageCategory.LogFile);
                    return;
                }
                pPipeDict = pModelInfo.GetPipeDictionary(false);
            }
            else
            {
                var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
                {
                    ServiceModule.ShowMsg("Pipe Digital Twin data is empty", MessageCategory.LogFile);
                    return;
                }
                pConduitDict = pModelInfo.GetPipeDictionary();
            }

            //check selection
            if (! await LayerWrapper.HasSelection(pAssetLayer))
            {
                ServiceModule.ShowMsg("Please select the pipes you want to reverse.", MessageCategory.LogFile);
                return;
            }

            // The asset ID field links GIS rows to model elements. Its name comes from the
            // registration and its column index from the layer.
            var sIDFld = pRegInfo.GetPipeAssetIDField();
            if(string.IsNullOrEmpty(sIDFld))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.LogFile);
                return;
            }

            //find asset id fields
            var nIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sIDFld);
            if (nIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.LogFile);
                return;
            }

            // Confirmation is asked only after every check has passed, so the user is never asked
            // when nothing could be reversed.
            if (!GetConfirmed("Are you sure you want to reverse the direction of the selected pipe(s)?", "GIS-Network Cleanup")) return;

            //search pipe
            var pRowCursor = await LayerWrapper.SearchSelection(pAssetLayer);
            if (pRowCursor == null) return;

            var nPipeUpdated = 0;
            // The row cursor is read inside QueuedTask.Run, the ArcGIS Pro worker used for
            // geodatabase access. A row is skipped when its ID is empty, missing from the model,
            // or belongs to an inactive element. It counts only when ReverseDirection reports a
            // change. Example: 5 selected rows, one with no ID and one inactive, give a count of
            // at most 3.
            await QueuedTask.Run(() =>
            {
                while (pRowCursor.MoveNext())
                {
                    //get row
                    var pRow = pRowCursor.Current;

                    //read id
                    var sObjID = StringHandling.DBObj2Str(pRow[nIDFld]);
                    if (string.IsNullOrEmpty(sObjID)) continue;

                    if (bIsWater)
                    {
                        if(!pPipeDict.ContainsKey(sObjID)) continue;
                        if (!pPipeDict[sObjID].Active) continue;

                        if (pPipeDict[sObjID].ReverseDirection()) nPipeUpdated++;
                    }
                    else
                    {
                        if (!pConduitDict.ContainsKey(sObjID)) continue;
                        if (!pConduitDict[sObjID].Active) continue;

                        if (pConduitDict[sObjID].ReverseDirection()) nPipeUpdated++;
                    }
                }
            });

            //update if any updated
            if (nPipeUpdated > 0)
            {
                //run model cmd
                var cmdInfo = new ModelCmdInfo()
                {
                    ModelCmdType = ModelCmdType.RedrawAllMap,
                    AssetType = -1
                };
                // A redraw is requested only when at least one pipe changed. The count message
                // after it is shown in every case, including zero.
                ModelService.GetInstance().RunModelCmd(cmdInfo);
            }

            //message
            ServiceModule.ShowMsg("Pipes successfully reversed: " + nPipeUpdated.ToString(), MessageCategory.LogFile);
        }

        /// <summary>
        /// A value containing a comma, double quote, CR or LF is wrapped in quotes, with each inner
        /// quote doubled. For example, a,"b" becomes "a,""b""". Null or empty gives an empty field,
        /// and other values pass through unchanged.
        /// </summary>
        private static string EscapeCSV(string data)
        {
            if (string.IsNullOrEmpty(data))
                return "";

            if (data.Contains(",") || data.Contains("\"") || data.Contains("\n") || data.Contains("\r"))
            {
                return "\"" + data.Replace("\"", "\"\"") + "\"";   // escape double quotes
            }
            return data;
        }

        /// <summary>
        /// Writes a header of visible column captions, then one line per data row, with cells in
        /// the same visible-column order so each field lines up with its header. Returns true once
        /// the file is written, replacing any existing file. If anything throws, it shows the error
        /// and returns false.
        /// </summary>
        public static bool ExportGridViewToCSV(DevExpress.XtraGrid.Views.Grid.GridView pGridView, string sFile)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                // Add column headers
                for (int i = 0; i < pGridView.VisibleColumns.Count; i++)
                {
                    sb.Append(EscapeCSV(pGridView.VisibleColumns[i].GetTextCaption()));
                    if (i < pGridView.VisibleColumns.Count - 1)
                        sb.Append(",");
                }
                sb.AppendLine();

                // Add data rows
                for (int r = 0; r < pGridView.RowCount; r++)
                {
                    // Each visible row index is turned into a row handle. Group rows of a grouped
                    // view are skipped so that only data rows reach the file.
                    var nRowHandle = pGridView.GetVisibleRowHandle(r);
                    if (pGridView.IsGroupRow(nRowHandle))
                        continue; // skip group rows

                    for (int c = 0; c < pGridView.VisibleColumns.Count; c++)
                    {
                        object value = pGridView.GetRowCellValue(nRowHandle, pGridView.VisibleColumns[c]);
                        // Null cell values become empty fields.
                        string sText = value?.ToString() ?? string.Empty;
                        sb.Append(EscapeCSV(sText));
                        if (c < pGridView.VisibleColumns.Count - 1)
                            sb.Append(",");
                    }
                    sb.AppendLine();
                }

                // Save to file
                System.IO.File.WriteAllText(sFile, sb.ToString(), Encoding.UTF8);

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Export failed: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Opens the break history dialog without a licence check, and only when its InitAsync
        /// succeeds.
        /// </summary>
        public static async void GeoBreakHistoryData() 
        {
            //break history form
            var frm = new frmGeoBreakHistory();
            if (await frm.InitAsync())
            {
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Init always returns true and starts the first calculation without waiting for it, so the
        /// dialog opens straight away.
        /// </summary>
        public static void PipeVolumeCalculator()
        {
            var dlg = new frmPipeVolumeCalculator();
            if(dlg.Init())
            {
                dlg.ShowDialog();
            }
        }
    }
}
