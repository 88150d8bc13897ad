using System;
using System.Windows.Forms;
using CyneTra.Core.Info;
using Newtonsoft.Json;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Edits a wall or road structure of a 2D model (description, type, crest level, porousness,
    /// weir coefficient, road surface and width) in a property grid that works on a copy. OK
    /// writes the values into the structure and sets m_bOK; its outline is not touched.
    /// </summary>
    public partial class frmStructureProperties : Form
    {
        private WallLine m_pValue;
        private WallLine m_pEdit;
        public bool m_bOK = false;

        public frmStructureProperties()
        {
            InitializeComponent();
        }

        public bool Init(WallLine pValue)
        {
            if (pValue == null) return false;
            m_pValue = pValue;
            m_bOK = false;
            m_pEdit = JsonConvert.DeserializeObject<WallLine>(JsonConvert.SerializeObject(pValue));
            Text = "Structure - " + pValue.ID;
            propertyGrid.SelectedObject = m_pEdit;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            m_pValue.Description = m_pEdit.Description;
            m_pValue.WallType = m_pEdit.WallType;
            m_pValue.CrestLevel = m_pEdit.CrestLevel;
            m_pValue.Porousness = m_pEdit.Porousness;
            m_pValue.Coeff = m_pEdit.Coeff;
            m_pValue.RoadSurface = m_pEdit.RoadSurface;
            m_pValue.RoadWidth = m_pEdit.RoadWidth;
            m_bOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
