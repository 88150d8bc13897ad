/*
 * Edits a SnowPack in a tabbed dialog where four property grids are bound to its Plowable,
 * Impervious, Pervious and Removal values. The caller runs Init first, which stores the object,
 * puts its AssetId in the title and binds the grids. The grids edit those bound objects directly.
 * OK only sets m_bSave and closes, so the caller reads m_bSave after the dialog returns to learn
 * whether the user confirmed.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;
using TelraTec.Model;
using System;
using System.Data.Common;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Windows.Forms;
using ArcGIS.Core.Geometry;
using Newtonsoft.Json;

namespace CyneTra.ModelModule.SWMM
{
    internal partial class frmSnowPack : Form
    {
        /// <summary>
        /// The SnowPack passed to Init; the grids edit the values read from its properties.
        /// </summary>
        public SnowPack m_pValue = null;
        bool m_bDirty = false;
        bool m_bIsUSUnit = true;
        public bool m_bSave = false;

        public frmSnowPack()
        {
            InitializeComponent();
        }

        public bool Init(SnowPack pValue, bool bAddNew = false)
        {
            m_pValue = pValue;
            this.Text = "Snow Pack - " + pValue.AssetId;
            // A new item counts as changed from the start, so bAddNew seeds the dirty flag.
            m_bDirty = bAddNew;
            // Reset here so a reused form does not report an earlier OK.
            m_bSave = false;

            if (!InitControls())
                return false;

            return ReadData();
        }

        bool InitControls()
        {
            return true;
        }
        bool ReadData()
        {
            gridPlowable.SelectedObject = m_pValue.Plowable;
            gridImpervious.SelectedObject = m_pValue.Impervious;
            gridPervious.SelectedObject = m_pValue.Pervious;
            gridRemoval.SelectedObject = m_pValue.Removal;
            return true;
        }
        bool SaveData()
        {
            return true;
        }
        private void btnOK_Click(object sender, EventArgs e)
        {
            // SaveData returns true, so OK always marks the dialog saved and closes it.
            if (!SaveData())
                return;

            m_bSave = true;
            Close();
        }
        private void frmSnowPack_KeyDown(object sender, KeyEventArgs e)
        {
            // The form sees F1 before the focused grid because KeyPreview is set in the designer.
            if (e.KeyCode == Keys.F1)
                AssetModule.AssetModule.ShowHelp(this, 41);
        }
    }
}
