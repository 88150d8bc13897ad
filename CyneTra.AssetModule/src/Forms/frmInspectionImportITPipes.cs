/*
 * Connect signs in and lists projects through the service from ITPipesService.GetInstance; Import
 * then reads the chosen project's assets, inspections and observations and converts them into pipe
 * or manhole inspections. Init sets the mode and disables Import until a connect finds at least
 * one project. m_pProjects is filled in the same order as the combo items, so the combo's selected
 * index picks the project. After the dialog closes, the caller checks m_bOK and then reads
 * m_pInspections or m_pMHInspections, depending on the mode given to Init.
 */
#nullable disable
using CyneTra.Core.Survey;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Imports pipe or manhole inspections from an ITpipes project: signs in with the API key,
    /// lists the projects, then reads the chosen project's assets, inspections and observations
    /// and converts them through ITPipesService. The result is m_pInspections (pipes) or
    /// m_pMHInspections (manholes); m_bOK is set when there is something to import.
    /// </summary>
    public partial class frmInspectionImportITPipes : Form
    {
        private bool m_bManhole = false;
        /// <summary>
        /// Index-aligned with cmbProject's items; it is rebuilt on each successful connect.
        /// </summary>
        private List<CyneTra.Core.Survey.ITProject> m_pProjects = new List<CyneTra.Core.Survey.ITProject>();
        public bool m_bOK = false;
        public List<Inspection> m_pInspections = null;
        public List<ManholeInspection> m_pMHInspections = null;

        public frmInspectionImportITPipes()
        {
            InitializeComponent();
        }

        public bool Init(bool bManhole)
        {
            m_bManhole = bManhole;
            m_bOK = false;
            Text = "Import ITpipes " + (bManhole ? "Manhole" : "Pipe") + " Inspections";
            btnOK.Enabled = false;
            return true;
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            var pService = ITPipesService.GetInstance();
            Cursor = Cursors.WaitCursor;
            try
            {
                // A null or empty token means the sign-in failed. The return leaves the project
                // list and the Import button as they were, and the finally block still restores
                // the cursor.
                string sToken = pService.GetToken(txtAPIKey.Text.Trim());
                if (string.IsNullOrEmpty(sToken))
                {
                    MessageBox.Show("Could not sign in to ITpipes with this API key.", Text);
                    return;
                }

                // The token is stored on the service before AuthorizeEndPoints and the project
                // call. btnOK_Click gets the service again through GetInstance and relies on it
                // still holding this token.
                pService.m_sToken = sToken;
                pService.AuthorizeEndPoints();
                string sErrMsg = "";
                // A null result becomes an empty list, so the Count checks below need no null
                // test. The error text is shown only when no projects come back.
                m_pProjects = pService.GetProjects(ref sErrMsg) ?? new List<CyneTra.Core.Survey.ITProject>();
                cmbProject.Properties.Items.Clear();
                foreach (var pProject in m_pProjects)
                    cmbProject.Properties.Items.Add(pProject.ProjectName);
                if (m_pProjects.Count > 0)
                    cmbProject.SelectedIndex = 0;
                else
                    MessageBox.Show(string.IsNullOrEmpty(sErrMsg) ? "No ITpipes projects were found." : sErrMsg, Text);
                // A reconnect that finds no projects turns Import off again.
                btnOK.Enabled = m_pProjects.Count > 0;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            int nIndex = cmbProject.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected, so this guard keeps the list lookup in
            // range.
            if (nIndex < 0 || nIndex >= m_pProjects.Count)
            {
                MessageBox.Show("Please select a project.", Text);
                return;
            }

            string sProjectId = m_pProjects[nIndex].ProjectId;
            string sAssetType = m_bManhole ? "manhole" : "pipe";
            var pService = ITPipesService.GetInstance();
            Cursor = Cursors.WaitCursor;
            try
            {
                string sErrMsg = "";
                // The three calls share sErrMsg by ref. Any message left after all three stops the
                // import before conversion, and m_bOK stays false.
                var pAssets = pService.GetAssets(sProjectId, sAssetType, ref sErrMsg);
                var pInspections = pService.GetInspections(sProjectId, sAssetType, ref sErrMsg);
                var pObservations = pService.GetObservations(sProjectId, sAssetType, ref sErrMsg);
                if (!string.IsNullOrEmpty(sErrMsg))
                {
                    MessageBox.Show(sErrMsg, Text);
                    return;
                }

                // One asset per ID; the inspections refer to their asset by this ID.
                var pAssetDict = (pAssets ?? new List<ITAsset>())
                    .GroupBy(p => p.AssetId)
                    .ToDictionary(g => g.Key, g => g.First());
                int nCount;
                // Only the list for the current mode is filled; the other one is not touched.
                if (m_bManhole)
                {
                    m_pMHInspections = pService.ConvertMHInspectionData(pInspections, pObservations, pAssetDict);
                    nCount = m_pMHInspections?.Count ?? 0;
                }
                else
                {
                    m_pInspections = pService.ConvertInspectionData(pInspections, pObservations, pAssetDict);
                    nCount = m_pInspections?.Count ?? 0;
                }

                // A null or empty conversion result keeps the dialog open, so the user can pick
                // another project.
                if (nCount < 1)
                {
                    MessageBox.Show("No inspections were found in this project.", Text);
                    return;
                }

                // m_bOK is set before Close so the caller can test it once the dialog returns.
                m_bOK = true;
                Close();
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }
}
