using System;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace CyneTra.Editor.SWMM
{
    /// <summary>
    /// Edits a SWMM pollutant in its property grid. The grid works on a copy; OK writes the copy's
    /// values into the caller's object and sets m_bSave, Cancel leaves it as it was.
    /// </summary>
    public partial class frmPollutant : Form
    {
        private Pollutant m_pEdit;
        public Pollutant m_pValue;
        public bool m_bSave = false;

        public frmPollutant()
        {
            InitializeComponent();
        }

        /// <summary>bNew tells a pollutant that is being created from one that is edited.</summary>
        public bool Init(Pollutant pValue, bool bNew)
        {
            if (pValue == null) return false;
            m_pValue = pValue;
            m_bSave = false;
            m_pEdit = JsonConvert.DeserializeObject<Pollutant>(JsonConvert.SerializeObject(pValue));
            Text = (bNew ? "New Pollutant - " : "Pollutant - ") + pValue.AssetId;
            propertyGrid.SelectedObject = m_pEdit;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(m_pEdit), m_pValue, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            m_bSave = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
