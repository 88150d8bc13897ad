using System;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using Newtonsoft.Json;
using Transect = CyneTra.Editor.SWMM.Transect;
namespace CyneTra.ModelModule.SWMM
{
    /// <summary>
    /// Edits a Transect: its header values in the property grid and its (Station, Elevation) points in the
    /// table. OK writes them into the caller's object and sets m_bSave; Cancel leaves it as it
    /// was.
    /// </summary>
    public class frmTransect : frmGridValuesEditor
    {
        private Transect m_pValue;
        private Transect m_pEdit;
        public bool m_bSave = false;

        public frmTransect()
        {
            Name = "frmTransect";
            Text = "Transect";
            SetColumns("Station", "Elevation");
        }

        /// <summary>bNew tells an object that is being created from one that is edited.</summary>
        public bool Init(Transect pValue, bool bNew)
        {
            if (pValue == null) return false;
            m_pValue = pValue;
            m_bSave = false;
            m_pEdit = JsonConvert.DeserializeObject<Transect>(JsonConvert.SerializeObject(pValue));
            Text = (bNew ? "New Transect - " : "Transect - ") + pValue.AssetId;
            propertyGrid.SelectedObject = m_pEdit;
            GridValues.Fill(gridValues, pValue.Values);
            return true;
        }

        protected override void OnOK()
        {
            if (!GridValues.TryReadPoints(gridValues, out float[][] pPoints)) return;
            if (pPoints.Length < 1)
            {
                ServiceModule.ShowMsg("At least one point is needed.", MessageCategory.Warning);
                return;
            }

            // The header values (roughness, bank stations, modifiers) come from the grid's copy.
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(m_pEdit), m_pValue, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            m_pValue.Values = pPoints;
            m_bSave = true;
            Close();
        }

    }
}
