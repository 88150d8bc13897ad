/*
 * Collects survey file paths, reads a default connection length, and converts the files into
 * inspections through the static ImportFiles. ImportFiles depends only on its arguments. It
 * carries the highest inspection and condition IDs from one file to the next, so numbering
 * continues across the batch. Init must run first: it sets the ID maxima, clears earlier results
 * and puts "1" in the length box.
 */
#nullable disable
using CyneTra.Core.Survey;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Imports pipe inspections from EU (EN 13508-2) XML survey files, the direct optical
    /// format and the ZZA exchange format. Inspection and condition IDs continue from the
    /// maxima given to Init. The converted inspections are m_pInspections on OK.
    /// </summary>
    public partial class frmEUInspectionImport : Form
    {
        long m_lMaxInspID = 0;
        long m_lMaxCondID = 0;
        public List<Inspection> m_pInspections = null;
        public bool m_bOK = false;

        public frmEUInspectionImport()
        {
            InitializeComponent();
        }

        public bool Init(long lMaxInspID, long lMaxCondID)
        {
            // Negative maxima are clamped to 0.
            m_lMaxInspID = Math.Max(0, lMaxInspID);
            m_lMaxCondID = Math.Max(0, lMaxCondID);
            m_pInspections = null;
            m_bOK = false;
            txtConnectionLength.Text = "1";
            return true;
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog pDialog = new OpenFileDialog())
            {
                pDialog.Filter = "EU survey files (*.xml)|*.xml|All files (*.*)|*.*";
                pDialog.Multiselect = true;
                if (pDialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // Paths already in the list are skipped by exact string match, so the same file
                // can be added only once per spelling.
                foreach (string sFile in pDialog.FileNames.Where(f => !lstFiles.Items.Contains(f)))
                    lstFiles.Items.Add(sFile);
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            // The selection is copied first, because removing items changes SelectedItems during
            // the loop.
            foreach (object pItem in lstFiles.SelectedItems.Cast<object>().ToList())
                lstFiles.Items.Remove(pItem);
        }

        /// <summary>
        /// Reads and converts the files; IDs of each file continue after the previous one.
        /// Unreadable files are listed in sErrors and skipped.
        /// </summary>
        public static List<Inspection> ImportFiles(IEnumerable<string> pFiles, long lMaxInspID, long lMaxCondID, double rConnectionLength, out string sErrors)
        {
            List<Inspection> pResult = new List<Inspection>();
            List<string> pErrors = new List<string>();
            foreach (string sFile in pFiles)
            {
                try
                {
                    object pSurvey = EUInspectionInfo.ImportEUSurvey(sFile);
                    // Only the direct format uses the connection length. Any other result,
                    // including null, gives a null list and is reported as "no inspection found".
                    List<Inspection> pList = pSurvey is EUInspection pDirect ? EUInspectionInfo.ConvertInspectionData(pDirect, lMaxInspID, lMaxCondID, rConnectionLength)
                        : pSurvey is ZZA pZZA ? EUInspectionInfo.ConvertInspectionData(pZZA, lMaxInspID, lMaxCondID)
                        : null;
                    if (pList == null || pList.Count == 0)
                    {
                        pErrors.Add(Path.GetFileName(sFile) + ": no inspection found");
                        continue;
                    }
                    pResult.AddRange(pList);
                    // Each file raises the maxima to its own highest IDs. For example, with a
                    // start of 10 and a file that yields inspections 11 and 12, the next file is
                    // converted with 12. A file whose inspections have no conditions counts as 0
                    // and leaves the condition maximum unchanged.
                    lMaxInspID = Math.Max(lMaxInspID, pList.Max(p => p.InspectionID));
                    lMaxCondID = Math.Max(lMaxCondID, pList.Max(p => p.Conditions == null || p.Conditions.Count == 0 ? 0L : p.Conditions.Max(c => c.ConditionID)));
                }
                catch (Exception ex)
                {
                    // A failing file is recorded and the loop goes on with the remaining files.
                    pErrors.Add(Path.GetFileName(sFile) + ": " + ex.Message);
                }
            }
            // Empty when every file succeeded.
            sErrors = string.Join(Environment.NewLine, pErrors);
            return pResult;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (lstFiles.Items.Count < 1)
            {
                MessageBox.Show("Please add the survey files to import.", Text);
                return;
            }
            // Invariant culture is tried first, then the current culture. NumberStyles.Float does
            // not allow thousands separators, so "1,5" fails the first parse and becomes 1.5 under
            // a culture that uses a decimal comma.
            if (!double.TryParse(txtConnectionLength.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double rLength) &&
                !double.TryParse(txtConnectionLength.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out rLength))
            {
                MessageBox.Show("Invalid connection length.", Text);
                return;
            }

            Cursor = Cursors.WaitCursor;
            List<Inspection> pInspections;
            string sErrors;
            try
            {
                pInspections = ImportFiles(lstFiles.Items.Cast<string>(), m_lMaxInspID, m_lMaxCondID, rLength, out sErrors);
            }
            finally
            {
                // The cursor is restored even if the import throws.
                Cursor = Cursors.Default;
            }
            // Errors are shown even when other files were imported.
            if (!string.IsNullOrEmpty(sErrors))
                MessageBox.Show("Some files could not be imported:" + Environment.NewLine + sErrors, Text);
            // When nothing was imported, the dialog stays open and m_bOK stays false.
            if (pInspections.Count == 0)
                return;

            m_pInspections = pInspections;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
