#nullable disable
using CyneTra.Core.Info;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Import options: update of existing assets and their geometry, spatial join with its relation and search distance, the record query and pump and valve conversion. They are written to the import settings on OK.
    /// </summary>
    public partial class frmImportOptions : Form
    {
        OptionsPropertyView m_pView = null;
        public bool m_bOK = false;

        public frmImportOptions()
        {
            InitializeComponent();
        }

        public bool Init(ImportSettings pSettings)
        {
            if (pSettings == null)
                return false;
            m_pView = new OptionsPropertyView(pSettings, "UpdateExisting", "UpdateGeometry", "SpatialJoin", "SpatialRelType", "SearchDistance",
                "Query", "ConvertPump", "ConvertValve");
            propertyGrid1.SelectedObject = m_pView;
            m_bOK = false;
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            propertyGrid1.Refresh();
            m_pView.Apply();
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
