#nullable disable
using CyneTra.AssetModule.UDF;
using CyneTra.Core.UDF;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Prints the flush book of a UDF zone: all sequences, the current one or a range of them.
    /// Each sequence in range gets a map image and a page of the flush book, which is saved as
    /// a PDF file. The caller sets m_pZoneInfo and m_pUDFOptions before Init.
    /// </summary>
    public partial class frmUDFPrintRange : Form
    {
        UDFSequencePrintRange m_pPrintRange = null;
        public UDFZoneInfo m_pZoneInfo = null;
        public UDFOptions m_pUDFOptions = null;
        public bool m_bOK = false;

        public frmUDFPrintRange()
        {
            InitializeComponent();
        }

        public bool Init(UDFSequencePrintRange pPrintRange)
        {
            if (pPrintRange == null || m_pZoneInfo?.Sequences == null || m_pZoneInfo.Sequences.Count < 1)
                return false;
            m_pPrintRange = pPrintRange;
            m_bOK = false;
            int nCount = m_pZoneInfo.Sequences.Count;
            numStart.Minimum = 1;
            numStart.Maximum = nCount;
            numEnd.Minimum = 1;
            numEnd.Maximum = nCount;
            numStart.Value = Math.Max(1, Math.Min(nCount, pPrintRange.Start));
            numEnd.Value = Math.Max(1, Math.Min(nCount, pPrintRange.End < 1 ? nCount : pPrintRange.End));
            rdoCurrent.Text = "Current sequence" + (string.IsNullOrEmpty(pPrintRange.Current) ? "" : " (" + pPrintRange.Current + ")");
            rdoCurrent.Enabled = !string.IsNullOrEmpty(pPrintRange.Current);
            rdoAll.Checked = pPrintRange.Type == SequencePrintRangeType.All || !rdoCurrent.Enabled;
            rdoCurrent.Checked = pPrintRange.Type == SequencePrintRangeType.Current && rdoCurrent.Enabled;
            rdoRange.Checked = pPrintRange.Type == SequencePrintRangeType.Range;
            Text = "Print Flush Book - " + m_pZoneInfo.Name;
            return true;
        }

        private async void okButton_Click(object sender, EventArgs e)
        {
            if (numEnd.Value < numStart.Value)
            {
                MessageBox.Show("The range must start before it ends.", Text);
                return;
            }
            m_pPrintRange.Type = rdoCurrent.Checked ? SequencePrintRangeType.Current : rdoRange.Checked ? SequencePrintRangeType.Range : SequencePrintRangeType.All;
            m_pPrintRange.Start = (int)numStart.Value;
            m_pPrintRange.End = (int)numEnd.Value;

            string sFile;
            using (SaveFileDialog pDialog = new SaveFileDialog())
            {
                pDialog.Filter = "PDF files (*.pdf)|*.pdf";
                pDialog.FileName = m_pZoneInfo.Name + ".pdf";
                if (pDialog.ShowDialog(this) != DialogResult.OK)
                    return;
                sFile = pDialog.FileName;
            }

            okButton.Enabled = false;
            Cursor = Cursors.WaitCursor;
            try
            {
                List<UDFSequencePrint> pPrints = await UDFUtl.GetPrintListAsync(m_pZoneInfo, m_pPrintRange, chkLandscape.Checked);
                if (pPrints == null || pPrints.Count < 1)
                {
                    MessageBox.Show("No sequence could be printed.", Text);
                    return;
                }
                RptFlushBook2 pReport = new RptFlushBook2();
                pReport.Landscape = chkLandscape.Checked;
                if (!pReport.Init(m_pZoneInfo.Name, pPrints, m_pUDFOptions ?? new UDFOptions()))
                    return;
                pReport.ExportToPdf(sFile);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not print the flush book. " + ex.Message, Text);
                return;
            }
            finally
            {
                Cursor = Cursors.Default;
                okButton.Enabled = true;
            }

            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
