/*
 * Lets the user name, describe and scope a symbology before it is saved. Init keeps the given
 * SymbologyInfo and lists the saved symbology names for its type in the name combo. ReadData then
 * shows only the check boxes that fit the symbology type and the network kind reported by IsWater,
 * and loads their states from ApplyAssetType. On OK, SaveData checks the name and writes the name,
 * comment and check states back into the held SymbologyInfo. Only if that succeeds is m_bOK set
 * and the form closed, so callers read m_bOK afterwards to learn whether the info was updated.
 */
using System;
using System.IO;
using System.Windows.Forms;

using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;

using CyneTra.Core.Info;
using CyneTra.Application;

namespace CyneTra.AssetModule
{
    public partial class frmCreateSymbology : Form
    {
        /// <summary>
        /// Set to true only by okButton_Click after SaveData succeeds, and reset by Init; closing
        /// with Cancel leaves it false.
        /// </summary>
        public bool m_bOK = false;
        private SymbologyInfo m_pDataInfo;

        public frmCreateSymbology()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Call before showing the form. Returns false when no asset registration info is
        /// available; in that case the combo is filled but the name, comment and check boxes are
        /// not loaded.
        /// </summary>
        public bool Init(SymbologyInfo pDataInfo)
        {
            m_pDataInfo = pDataInfo;
            m_bOK = false;

            cmbName.Items.Clear();
            string[] filenames = AssetService.GetInstance().GetSavedSymbologyFiles(m_pDataInfo.SymbologyType);
            if (filenames != null && filenames.Length > 0)
            {
                // A blank first entry is added only when saved files exist, so the user can clear
                // the choice.
                cmbName.Items.Add("");
                foreach (string filename in filenames)
                {
                    // Only the bare name goes into the list; for example "styles\Red.sym" becomes
                    // "Red", and entries that leave an empty name are skipped.
                    var name = Path.GetFileNameWithoutExtension(filename);
                    if (string.IsNullOrEmpty(name))
                        continue;
                    cmbName.Items.Add(name);
                }
            }

            return ReadData();
        }

        private bool ReadData()
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return false;

            cmbName.Text = m_pDataInfo.Name;
            txtComment.Text = m_pDataInfo.Comment;

            // Every box is hidden first so that only those for the current type become visible,
            // even when Init runs again on the same form.
            chkNodeType0.Visible = false;
            chkNodeType1.Visible = false;
            chkNodeType2.Visible = false;
            chkNodeType3.Visible = false;

            chkLinkType0.Visible = false;
            chkLinkType1.Visible = false;
            chkLinkType2.Visible = false;
            chkLinkType3.Visible = false;
            chkLinkType4.Visible = false;

            chkSubcatchment.Visible = false;

            if (m_pDataInfo.SymbologyType == SymbologyType.NodeSymbol)
            {
                chkNodeType0.Visible = true;
                chkNodeType1.Visible = true;
                chkNodeType2.Visible = true;
                // Non-water networks show four node boxes with their designer labels; water
                // networks relabel the first three and keep the fourth hidden.
                if (!pAssetRegInfo.IsWater())
                {
                    chkNodeType3.Visible = true;
                    chkNodeType0.Checked = m_pDataInfo.ApplyAssetType[0];
                    chkNodeType1.Checked = m_pDataInfo.ApplyAssetType[1];
                    chkNodeType2.Checked = m_pDataInfo.ApplyAssetType[2];
                    chkNodeType3.Checked = m_pDataInfo.ApplyAssetType[3];
                }
                else
                {
                    chkNodeType0.Text = "Junction";
                    chkNodeType1.Text = "Tank";
                    chkNodeType2.Text = "Reservoir";
                    chkNodeType0.Checked = m_pDataInfo.ApplyAssetType[0];
                    chkNodeType1.Checked = m_pDataInfo.ApplyAssetType[1];
                    chkNodeType2.Checked = m_pDataInfo.ApplyAssetType[2];
                }
            }

            else if (m_pDataInfo.SymbologyType == SymbologyType.LinkSymbol)
            {
                chkLinkType0.Visible = true;
                chkLinkType1.Visible = true;
                chkLinkType2.Visible = true;
                if (!pAssetRegInfo.IsWater())
                {
                    chkLinkType3.Visible = true;
                    chkLinkType4.Visible = true;
                    // Link boxes map to non-contiguous ApplyAssetType slots: here box 0 uses slot
                    // 8 and boxes 1 to 4 use slots 4 to 7, while the water branch uses slots 5, 3
                    // and 4. SaveData writes the same slots, so both mappings must change
                    // together.
                    chkLinkType0.Checked = m_pDataInfo.ApplyAssetType[8];
                    chkLinkType1.Checked = m_pDataInfo.ApplyAssetType[4];
                    chkLinkType2.Checked = m_pDataInfo.ApplyAssetType[5];
                    chkLinkType3.Checked = m_pDataInfo.ApplyAssetType[6];
                    chkLinkType4.Checked = m_pDataInfo.ApplyAssetType[7];
                }
                else
                {
                    chkLinkType0.Text = "Pipe";
                    chkLinkType1.Text = "Pump";
                    chkLinkType2.Text = "Valve";
                    chkLinkType0.Checked = m_pDataInfo.ApplyAssetType[5];
                    chkLinkType1.Checked = m_pDataInfo.ApplyAssetType[3];
                    chkLinkType2.Checked = m_pDataInfo.ApplyAssetType[4];
                }
            }

            else
            {
                // Any other type shows only the subcatchment box, forced on and locked;
                // ApplyAssetType is not read.
                chkSubcatchment.Visible = true;
                chkSubcatchment.Checked = true;
                chkSubcatchment.Enabled = false;
            }

            return true;
        }

        /// <summary>
        /// A false result keeps the dialog open with the user's input intact.
        /// </summary>
        private bool SaveData()
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return false;

            var name = cmbName.Text;
            if (string.IsNullOrEmpty(name))
            {
                System.Windows.Forms.MessageBox.Show(this, "Symbology name cannot be empty.", "Saved Symbology", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // Backslash, slash and comma are rejected, so "Main/North" fails while "Main North"
            // passes.
            if (name.IndexOf("\\") >= 0 || name.IndexOf("/") >= 0 || name.IndexOf(",") >= 0)
            {
                System.Windows.Forms.MessageBox.Show(this, "Symbology name contains an invalid symbol.", "Saved Symbology", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Reached only after the name passes both checks, so a rejected name leaves the
            // SymbologyInfo unchanged.
            m_pDataInfo.Name = cmbName.Text;
            m_pDataInfo.Comment = txtComment.Text;

            if (m_pDataInfo.SymbologyType == SymbologyType.NodeSymbol)
            {
                if (!pAssetRegInfo.IsWater())
                {
                    m_pDataInfo.ApplyAssetType[0] = chkNodeType0.Checked;
                    m_pDataInfo.ApplyAssetType[1] = chkNodeType1.Checked;
                    m_pDataInfo.ApplyAssetType[2] = chkNodeType2.Checked;
                    m_pDataInfo.ApplyAssetType[3] = chkNodeType3.Checked;
                }
                else
                {
                    m_pDataInfo.ApplyAssetType[0] = chkNodeType0.Checked;
                    m_pDataInfo.ApplyAssetType[1] = chkNodeType1.Checked;
                    m_pDataInfo.ApplyAssetType[2] = chkNodeType2.Checked;
                }
            }

            else if (m_pDataInfo.SymbologyType == SymbologyType.LinkSymbol)
            {
                if (!pAssetRegInfo.IsWater())
                {
                    m_pDataInfo.ApplyAssetType[8] = chkLinkType0.Checked;
                    m_pDataInfo.ApplyAssetType[4] = chkLinkType1.Checked;
                    m_pDataInfo.ApplyAssetType[5] = chkLinkType2.Checked;
                    m_pDataInfo.ApplyAssetType[6] = chkLinkType3.Checked;
                    m_pDataInfo.ApplyAssetType[7] = chkLinkType4.Checked;
                }
                else
                {
                    m_pDataInfo.ApplyAssetType[5] = chkLinkType0.Checked;
                    m_pDataInfo.ApplyAssetType[3] = chkLinkType1.Checked;
                    m_pDataInfo.ApplyAssetType[4] = chkLinkType2.Checked;
                }
            }

            else
            {
                // For other types nothing is written to ApplyAssetType; the box is only reset to
                // its forced state.
                chkSubcatchment.Visible = true;
                chkSubcatchment.Checked = true;
                chkSubcatchment.Enabled = false;
            }

            return true;
        }


        /// <summary>
        /// The OK button has no DialogResult, so the form closes only when SaveData succeeds.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                m_bOK = true;
                this.Close();
            }
        }
    }
}
