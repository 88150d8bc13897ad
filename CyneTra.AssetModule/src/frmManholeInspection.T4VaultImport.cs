/*
 * Imports manhole inspections from a remote paged inspection service and handles the form's clear,
 * copy, load and grid-edit events. The import dialog supplies the first page of entries, a bearer
 * token and paging metadata. Each later page is fetched and passed through ImportT4VaultPage with
 * the running highest inspection and condition IDs, so new records continue numbering after
 * existing ones. The lists gathered from all pages are handed to ImportData in one call. Clearing,
 * editing cells and importing leave changes in memory and enable Save through the shared m_bDirty
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using Newtonsoft.Json;
using System.IO;
using System.IO.Compression;
using Microsoft.Win32;
using System.Windows.Interop;
using CyneTra.Core.Survey;
using CyneTra.ArcGISNative;
using CyneTra.Core.Utl;
using CyneTra.Application;
using System.Net;
using System.Net.Http;

namespace CyneTra.AssetModule
{
    public partial class frmManholeInspection : Form
    {
        private void mnuImportT4Vault_Click(object sender, EventArgs e)
        {

            // Import stops quietly if the dialog fails to initialise, is cancelled, or returns no
            // data or no token.
            frmInspectionImport pFrm = new frmInspectionImport();
            if (!pFrm.Init()) return;
            pFrm.ShowDialog(this);
            if (!pFrm.m_bOK) return;
            dynamic? pMetadata = pFrm.m_pData;
            if (pMetadata == null) return;
            string pTok = pFrm.m_sToken;
            if (string.IsNullOrEmpty(pTok)) return;
            long lngInspectionID = 0;
            long lngID = 0;

            if (m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0)
            {
                // New inspection IDs continue from the highest existing one; a negative maximum is
                // clamped to 0 below.
                lngInspectionID = m_pInspectionInfo.Inspections.Max(p => p.InspectionID);
            }
            if (lngInspectionID < 0) lngInspectionID = 0;

            if (m_pInspectionInfo.Inspections != null && m_pInspectionInfo.Inspections.Count > 0)
            {
                // Takes each inspection's highest ConditionID, or 0 when it has none, then the
                // largest of those; for example, condition IDs {3, 7} and {} give 7.
                lngID = m_pInspectionInfo.Inspections.Max(p => p.Conditions.Any() ? p.Conditions.Max(a => a.ConditionID) : 0);
            }
            if (lngID < 0) lngID = 0;

            var pInspections = new List<ManholeInspection>();
            var pConditions = new List<ManholeCondition>();
            // The first page comes from the dialog's data, not a request. A failure here aborts
            // the whole import, unlike later pages, which are skipped.
            if (!ImportT4VaultPage(pMetadata.entries, pInspections, pConditions, lngInspectionID, lngID, out lngInspectionID, out lngID))
            {
                ServiceModule.ShowMsg("Failed to import t4 Vault data.", CyneTra.Core.Common.MessageCategory.rmcError);
                return;
            }
            var pPages = pMetadata.metadata;
            if (pPages != null)
            {
                int intTot = pPages.total_pages;
                if (intTot > 1)
                {
                    // Pages 2 to total_pages are requested with a page size of 10; nothing more is
                    // fetched when the total is 1 or less.
                    for (int i = 2; i <= intTot; i++)
                    {
                        try
                        {
                            string sUrl = "https://api.vault.t4spatial.com:443/v2/inspections/pacp?page=" + i.ToString() + "&page_size=10";

                            HttpWebRequest pReqS1 = (HttpWebRequest)WebRequest.Create(sUrl);
                            pReqS1.Accept = "application/json";
                            pReqS1.Headers["Authorization"] = "Bearer " + pTok;

                            HttpWebResponse pResS1 = (HttpWebResponse)pReqS1.GetResponse();

                            using (StreamReader pRedS1 = new StreamReader(pResS1.GetResponseStream()))
                            {
                                string sResulttS1 = pRedS1.ReadToEnd();

                                if (!string.IsNullOrEmpty(sResulttS1))
                                {
                                    // Deserialize the JSON response
                                    dynamic? pData = JsonConvert.DeserializeObject(sResulttS1);
                                    if (pData.entries != null)
                                    {
                                        // The out IDs replace the running values, so the next page
                                        // keeps numbering after the last ID this page assigned.
                                        if (!ImportT4VaultPage(pData.entries, pInspections, pConditions, lngInspectionID, lngID, out lngInspectionID, out lngID))
                                        {
                                            ServiceModule.ShowMsg("Failed to import t4 Vault data at page " + i.ToString() + ".", CyneTra.Core.Common.MessageCategory.rmcError);
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception pEx1)
                        {
                            // A request or parse error on one page is reported and that page is
                            // skipped, so the other pages still import.
                            ServiceModule.ShowMsg("Failed to import t4 Vault data at page " + i.ToString() + ". " + pEx1.Message, CyneTra.Core.Common.MessageCategory.rmcError);
                            continue;
                        }
                    }
                }
            }

            // All pages are merged in one call, even when some pages failed.
            ImportData(pInspections, pConditions, null);
        }
        private void btnClear_Click(object sender, EventArgs e)
        {
            if (m_pInspectionInfo.Inspections == null || m_pInspectionInfo.Inspections.Count < 1) return;
            // Only Yes clears; No and Cancel both leave the inspections unchanged.
            DialogResult pR = MessageBox.Show("Do you want to clear all inspections and their defect records?", "Inspection", MessageBoxButtons.YesNoCancel);
            if (pR != DialogResult.Yes) return;

            //update the data
            m_pInspectionInfo.Inspections.Clear();

            // Clearing changes only the in-memory list, so the form is marked dirty and Save is
            // enabled.
            gridMaster.RefreshData();

            m_bDirty = true;
            btnSave.Enabled = true;
        }
        private void gridMaster_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            // Any cell edit marks the form dirty and enables Save.
            m_bDirty = true;
            btnSave.Enabled = true;
        }
        private void btnCopy_Click(object sender, EventArgs e)
        {
            // Headers are switched on only for this copy and set back to off afterwards.
            gridMaster.OptionsBehavior.CopyToClipboardWithColumnHeaders = true;
            WinControl.CopyGridView(gridMaster, true);
            gridMaster.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
        }
        private void frmManholeInspection_Load(object sender, EventArgs e)
        {
            //enable parent window
            try
            {
                // Re-enables the host application's main WPF window through its native handle. Any
                // failure, such as having no current WPF application or main window, is ignored.
                var pHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                CyneTra.Core.Utl.WinAPI.EnableWindow(pHandle, true);
            }
            catch { }
        }


        private int GetSelectedCells()
        {
            int i = 0;
            // Returns 0 when the grid returns no selection array.
            DevExpress.XtraGrid.Views.Base.GridCell[] arrSelCells = gridMaster.GetSelectedCells();
            if (arrSelCells != null) i = arrSelCells.Length;
            return i;
        }
    }
}
