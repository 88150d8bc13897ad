/*
 * Event handlers for the pipe inspection form. The import handler gets the first page of data and
 * an access token from an import dialog, then fetches any further pages with that token. It feeds
 * every page through ImportT4VaultPage with ID counters that carry over from page to page, and
 * finally passes the collected lists to ImportData. The other handlers clear all inspections,
 * reverse one inspection's direction, or react to grid edits. Each change sets m_bDirty and
 * enables btnSave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Newtonsoft.Json;
using CyneTra.Core.Info;
using DevExpress.XtraGrid.Views.Base;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Survey;

namespace CyneTra.AssetModule
{
    public partial class frmPipeInspection : Form
    {
        private void mnuImportT4Vault_Click(object sender, EventArgs e)
        {
            frmInspectionImport fInspImport = new frmInspectionImport();
            // If Init fails, the dialog is never shown.
            if (!fInspImport.Init()) return;
            fInspImport.ShowDialog(this);

            // The dialog supplies page one (m_pData) and the bearer token. A cancelled dialog or
            // missing data or token ends the import silently.
            if (!fInspImport.m_bOK) return;
            dynamic jsonAssetData = fInspImport.m_pData;
            if (jsonAssetData == null) return;
            string token = fInspImport.m_sToken;
            if (string.IsNullOrEmpty(token)) return;

            // New IDs continue from the highest existing ones. For example, inspections 3 and 7
            // seed nInspectionID with 7. Condition IDs take the largest per-inspection maximum,
            // with 0 for inspections that have no conditions.
            long nInspectionID = 0;
            long nConditionID = 0;
            if (m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0) nInspectionID = m_pInspectionInfo.Inspections.Max(p => p.InspectionID);
            // Negative maxima are clamped so numbering never starts below zero.
            if (nInspectionID < 0) nInspectionID = 0;
            if (m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0) nConditionID = m_pInspectionInfo.Inspections.Max(p => p.Conditions.Select(a => a.ConditionID).DefaultIfEmpty(0L).Max());
            if (nConditionID < 0) nConditionID = 0;

            List<Core.Survey.Inspection> aInspectionList = new List<Inspection>();
            List<Core.Survey.Condition> aConditionList = new List<Condition>();
            // The counters go in by value and come back advanced through the out parameters. The
            // same two lists gather records from every page. A failure on page one aborts the
            // whole import.
            if (!ImportT4VaultPage(jsonAssetData.entries, aInspectionList, aConditionList, nInspectionID, nConditionID, out nInspectionID, out nConditionID))
            {
                ServiceModule.ShowMsg("Failed to import t4 Vault data.", MessageCategory.Error, null);
                return;
            }

            dynamic jsonAdditional = jsonAssetData.metadata;
            if (jsonAdditional != null)
            {
                // Page one came from the dialog, so fetching starts at page 2. For example,
                // total_pages 3 fetches pages 2 and 3.
                int nTotalPages = (int)jsonAdditional.total_pages;
                if (nTotalPages > 1)
                {
                    for (int i = 2; i <= nTotalPages; i++)
                    {
                        try
                        {
                            // The page size is fixed at 10 per request.
                            string sURL = "https://api.vault.t4spatial.com:443/v2/inspections/pacp?page=" + i.ToString() + "&page_size=10";
                            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sURL);
                            request.Accept = "application/json";
                            request.Headers["Authorization"] = "Bearer " + token;
                            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                            {
                                var result = sr.ReadToEnd();
                                if (!string.IsNullOrEmpty(result))
                                {
                                    dynamic jObj = JsonConvert.DeserializeObject(result);
                                    if (jObj.entries != null)
                                    {
                                        // A failed page is reported, and the loop goes on with the
                                        // next page.
                                        if (!ImportT4VaultPage(jObj.entries, aInspectionList, aConditionList, nInspectionID, nConditionID, out nInspectionID, out nConditionID))
                                        {
                                            ServiceModule.ShowMsg("Failed to import t4 Vault data at page " + i.ToString() + ".", MessageCategory.Error, null);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Network, HTTP and JSON errors are reported per page and do not stop
                            // later pages.
                            ServiceModule.ShowMsg("Failed to import t4 Vault data at page " + i.ToString() + ". " + ex.Message, MessageCategory.Error, null);
                        }
                    }
                }
            }

            // Whatever the lists hold after all pages is imported, even if some pages failed.
            ImportData(aInspectionList, aConditionList);
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            // With nothing to clear, no prompt is shown.
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1) return;
            DialogResult reply = MessageBox.Show("Do you want to clear all inspections and their defect records?", "Inspection", MessageBoxButtons.YesNoCancel);
            // Only Yes proceeds. No and Cancel both leave the data unchanged.
            if (reply != DialogResult.Yes) return;
            m_pInspectionInfo.Inspections.Clear();
            gridMaster.RefreshData();
            m_bDirty = true;
            btnSave.Enabled = true;
            // The clear is logged as a delete against this inspection set's name.
            m_pLogger.AddLogItem(LogArea.Survey, LogAction.Delete, "Pipe Inspection", m_pInspectionInfo.Name, "Clear inspection data.");
        }

        private void gridMaster_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // Any cell edit marks the form dirty and edited and enables saving.
            m_bDirty = true;
            m_bEdit = true;
            btnSave.Enabled = true;
        }

        private void frmPipeInspection_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1) AssetModule.ShowAssetHelp(this, 19);
        }

        private void mnuReverseDirection_Click(object sender, EventArgs e)
        {
            // Only a focused row that is an Inspection can be reversed.
            if (gridMaster.GetFocusedRow() == null) return;
            Core.Survey.Inspection pInspectionInfo = gridMaster.GetFocusedRow() as Core.Survey.Inspection;
            if (pInspectionInfo == null) return;
            string sDir = pInspectionInfo.Direction;
            // An empty direction cannot be reversed, so the user is told and nothing changes.
            if (string.IsNullOrEmpty(sDir))
            {
                ServiceModule.ShowMsg("Direction of Inspection " + pInspectionInfo.InspectionID.ToString() + " is unknown.", MessageCategory.Error, null);
                return;
            }
            DialogResult reply = MessageBox.Show("Do you want to reverse survey direction of Inspection " + pInspectionInfo.InspectionID.ToString() + "?", "Inspection", MessageBoxButtons.YesNoCancel);
            if (reply != DialogResult.Yes) return;
            // Any direction for which IsUpstream returns false becomes "Upstream".
            if (pInspectionInfo.IsUpstream()) pInspectionInfo.Direction = "Downstream";
            else pInspectionInfo.Direction = "Upstream";
            gridMaster.RefreshData();
            m_bDirty = true;
            m_bEdit = true;
            btnSave.Enabled = true;
        }
    }
}
