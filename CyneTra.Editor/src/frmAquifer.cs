/*
 * Dialog that shows an Aquifer in a PropertyGrid. The grid edits the passed object in place.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CyneTra.Editor.SWMM
{
    public partial class frmAquifer : Form
    {
        Aquifer m_pValue;
        bool m_bDirty;
        public bool m_bSave = false;

        public frmAquifer()
        {

            InitializeComponent();
        }

        /// <summary>
        /// Call Init before ShowDialog. It binds the grid and clears m_bSave.
        /// </summary>
        public bool Init(Aquifer pValue, bool bAddNew = false)
        {
            m_pValue = pValue;
            this.Text = "Aquifer - " + pValue.AssetId;
            m_bDirty = bAddNew;	// if add new, set dirty
            m_bSave = false;
            return ReadData();
        }
        private bool ReadData()
        {
            propertyGrid1.SelectedObject = m_pValue;
            return true;
        }

        private bool SaveData()
        {
            m_bDirty = false;
            return true;
        }

        /// <summary>
        /// Because edits are applied live, m_bSave only tells the caller whether OK was pressed.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!SaveData())
                return;

            m_bSave = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
