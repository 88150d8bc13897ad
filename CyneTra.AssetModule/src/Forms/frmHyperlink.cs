/*
 * Lets the user edit one asset's hyperlinks in a grid bound to copies of its links. Init must run
 * before the form is shown, because every button handler uses m_pLinks or m_pDataInfo. The buttons
 * add chosen files, remove or open the focused row, and Save writes the rows that have a path back
 * to the AssetHyperLink and sets m_bOK.
 */
#nullable disable
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Edits the hyperlinks (documents, photos, web pages) of one asset. The edited links are
    /// in m_pDataInfo on OK; the caller stores them with the project's hyperlinks.
    /// </summary>
    public partial class frmHyperlink : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Holds the copies shown in the grid. AllowNew lets the grid's bottom new-item row append
        /// entries, which may be left blank until Save filters them out.
        /// </summary>
        BindingList<Hyperlink> m_pLinks = null;
        public AssetHyperLink m_pDataInfo = null;
        /// <summary>
        /// Init resets this to false, and only Save sets it to true, so Cancel or closing the
        /// window leaves it false.
        /// </summary>
        public bool m_bOK = false;

        public frmHyperlink()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false and binds nothing when pDataInfo is null. A null Hyperlinks list opens an
        /// empty grid.
        /// </summary>
        public bool Init(AssetHyperLink pDataInfo)
        {
            if (pDataInfo == null)
                return false;
            m_pDataInfo = pDataInfo;
            m_bOK = false;
            // The links are edited on a copy, so Cancel leaves the asset's links as they were.
            m_pLinks = new BindingList<Hyperlink>((pDataInfo.Hyperlinks ?? new List<Hyperlink>())
                .Select(p => new Hyperlink { Path = p.Path, Description = p.Description }).ToList())
            { AllowNew = true, AllowRemove = true };
            gridControl1.DataSource = m_pLinks;
            gridView1.OptionsView.NewItemRowPosition = DevExpress.XtraGrid.Views.Grid.NewItemRowPosition.Bottom;
            gridView1.BestFitColumns();
            Text = "Hyperlinks - " + pDataInfo.AssetId;
            return true;
        }

        /// <summary>
        /// Returns null when no row is focused or the focused row holds no Hyperlink, and the
        /// callers then do nothing.
        /// </summary>
        private Hyperlink FocusedLink()
        {
            return gridView1.GetRow(gridView1.FocusedRowHandle) as Hyperlink;
        }

        private void btnAddFile_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog pDialog = new OpenFileDialog())
            {
                pDialog.Multiselect = true;
                pDialog.Filter = "All files (*.*)|*.*";
                if (pDialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // Each selected file becomes one row whose description defaults to the file name,
                // e.g. C:\Docs\pump.pdf gives pump.pdf.
                foreach (string sFile in pDialog.FileNames)
                    m_pLinks.Add(new Hyperlink { Path = sFile, Description = System.IO.Path.GetFileName(sFile) });
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            Hyperlink pLink = FocusedLink();
            if (pLink != null)
                m_pLinks.Remove(pLink);
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            Hyperlink pLink = FocusedLink();
            if (pLink == null || string.IsNullOrWhiteSpace(pLink.Path))
                return;
            HyperlinkUtl.OpenWithDefaultApp(pLink.Path);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Commits the cell being edited and the current row into m_pLinks first; otherwise the
            // last typed value would be missing from the list copied below.
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();
            // Drops rows without a path, such as a new row left empty. The kept objects are the
            // edited copies themselves.
            m_pDataInfo.Hyperlinks = m_pLinks.Where(p => p != null && !string.IsNullOrWhiteSpace(p.Path)).ToList();
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
