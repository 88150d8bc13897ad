/*
 * Handles several actions on the pipe inspection form: importing inspections from a remote paged
 * web API, clearing all inspections, reversing one inspection's survey direction, opening help,
 * and tracking grid edits. The import dialog supplies the first page of results and an access
 * token. The remaining pages are then fetched here, and every page is accumulated into shared
 * inspection and condition lists before a single ImportData call. Each action that changes data
 * sets m_bDirty and enables btnSave. The changes stay in memory until they are saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraEditors;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Common;
using CyneTra.Application;
using Newtonsoft.Json;

namespace CyneTra.AssetModule
{
    public partial class frmPipeInspection: Form
    {
        private void mnuImportT4Vault_Click(object sender, EventArgs e)
        {
            frmInspectionImport pFrmImport = new frmInspectionImport();
            // If Init fails, the dialog is never shown and nothing is imported.
            if (!pFrmImport.Init())
                return;

            pFrmImport.ShowDialog(this);
            if (!pFrmImport.m_bOK)
                return;

            var data = pFrmImport.m_pData;
            if (data == null)
                return;

            string sToken = pFrmImport.m_sToken;
            if (string.IsNullOrEmpty(sToken))
                return;
            
            // New IDs continue after the largest existing inspection and condition IDs. With no
            // existing inspections, numbering starts after 0.
            long nLastInspectionID = 0;
            long nLastConditionID = 0;
            if (m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0)
            {
                nLastInspectionID = m_pInspectionInfo.Inspections.Max(p => p.InspectionID);
                // Takes the highest condition ID within each inspection, then the highest of
                // those. DefaultIfEmpty makes an inspection without conditions count as 0 instead
                // of throwing. For example, condition sets {3, 7} and {} give 7 and 0, so the
                // result is 7.
                nLastConditionID = m_pInspectionInfo.Inspections.Max(p => p.Conditions.Select(a => a.ConditionID).DefaultIfEmpty(0).Max());
            }
            // Negative maxima are clamped so numbering never continues below zero. For example, a
            // maximum of -5 becomes 0.
            if (nLastInspectionID < 0)
                nLastInspectionID = 0;
            if (nLastConditionID < 0)
                nLastConditionID = 0;

            List<Inspection> pInspections = new List<Inspection>();
            List<Condition> pConditions = new List<Condition>();
            // The ref counters let each page call advance the running IDs, so the next page
            // continues from the updated values. A failure on the first page stops the whole
            // import, and ImportData is not called.
            if (!ImportT4VaultPage(data.entries, pInspections, pConditions, nLastInspectionID, nLastConditionID, ref nLastInspectionID, ref nLastConditionID))
                ServiceModule.ShowMsg("Failed to import t4 Vault data.", MessageCategory.Warning);
            else
            {
                var metadata = data.metadata;

                if (metadata != null)
                {
                    int nTotalPages = metadata.total_pages;
                    if (nTotalPages > 1)
                    {
                        // Page 1 already came from the dialog, so only pages 2 through total_pages
                        // are requested. For example, total_pages = 3 fetches pages 2 and 3.
                        for (int i = 2; i <= nTotalPages; i++)
                        {
                            // Each page has its own try block, so a failed page only produces a
                            // warning. The loop continues, and the pages that did import are still
                            // passed to ImportData.
                            try
                            {
                                string url = "https://api.vault.t4spatial.com:443/v2/inspections/pacp?page=" + i.ToString() + "&page_size=10";
                                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                                request.Accept = "application/json";
                                request.Headers["Authorization"] = "Bearer " + sToken;

                                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                                using (var sr = new StreamReader(response.GetResponseStream()))
                                {
                                    var r = sr.ReadToEnd();
                                    if (!string.IsNullOrEmpty(r))
                                    {
                                        // The JSON is parsed into a dynamic object, and a page
                                        // with no entries member is skipped silently.
                                        dynamic obj = JsonConvert.DeserializeObject(r);
                                        if (obj.entries != null)
                                        {
                                            if (!ImportT4VaultPage(obj.entries, pInspections, pConditions, nLastInspectionID, nLastConditionID, ref nLastInspectionID, ref nLastConditionID))
                                                ServiceModule.ShowMsg("Failed to import t4 Vault data at page " + i.ToString() + ".", MessageCategory.Warning);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ServiceModule.ShowMsg("Failed to import t4 Vault data at page " + i.ToString() + ". " + ex.Message, MessageCategory.Warning);
                            }
                        }
                    }
                }
                // Runs once, after every page has been attempted, with all accumulated inspections
                // and conditions.
                ImportData(pInspections, pConditions);
            }
        }
        private void btnClear_Click(object sender, EventArgs e)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1)
                return;
                            
            // Only Yes clears the data; No and Cancel both leave the inspections untouched.
            var dlgResult = System.Windows.Forms.MessageBox.Show("Do you want to clear all inspections and their defect records?", "Inspection", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
            if (dlgResult != System.Windows.Forms.DialogResult.Yes)
                return;
            
            // The clear happens only in memory, and it takes effect permanently only when the user
            // saves.
            m_pInspectionInfo.Inspections.Clear();
            this.gridMaster.RefreshData();
                        
            m_bDirty = true;
            this.btnSave.Enabled = true;

            m_pLogger.AddLogItem(LogArea.Pipe, LogAction.Update, "Pipe Inspection", m_pInspectionInfo.Name, "Clear inspection data.");
        }
        private void gridMaster_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // Any cell edit marks the form both dirty and edited and enables saving.
            m_bDirty = true;
            m_bEdit = true;
            this.btnSave.Enabled = true;
        }

        private void frmPipeInspection_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode== System.Windows.Forms.Keys.F1)
                AssetModule.ShowAssetHelp(this, 19);
        }

        private void mnuReverseDirection_Click(object sender, EventArgs e)
        {
            if (gridMaster.GetFocusedRow() == null)
                return;

            var pInsp = gridMaster.GetFocusedRow() as Inspection;
            if (pInsp == null)
                return;
            
            // An empty direction cannot be reversed, so the user is warned and nothing changes.
            string str = pInsp.Direction;
            if (string.IsNullOrEmpty(str))
            {
                ServiceModule.ShowMsg("Direction of Inspection " + pInsp.InspectionID.ToString() + " is unknown.", MessageCategory.Warning);
                return;
            }

            var dlgResult = System.Windows.Forms.MessageBox.Show("Do you want to reverse survey direction of Inspection " + pInsp.InspectionID.ToString() + "?", "Inspection", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
            if (dlgResult != System.Windows.Forms.DialogResult.Yes)
                return;

            // Any direction that IsUpstream does not report as upstream becomes "Upstream". For
            // example, "Downstream" turns into "Upstream".
            if (pInsp.IsUpstream())
                pInsp.Direction = "Downstream";
            else
                pInsp.Direction = "Upstream";
            
            this.gridMaster.RefreshData();
                        
            m_bDirty = true;
            m_bEdit = true;
            this.btnSave.Enabled = true;
        }
    }
}
