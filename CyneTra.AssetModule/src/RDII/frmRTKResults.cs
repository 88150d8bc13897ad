/*
 * Shows a unit hydrograph group's RTK values in a grid, letting the user switch between the
 * original and the calibrated set, and on confirmation writes the calibrated set back onto the
 * group. Init must run first, since it stores the group and calibration info that ReadData and the
 * button handler read. When the caller asks for the area change, applying also scales the RDII
 * sewershed area of matching model junctions, and optionally their upstream junctions in the same
 * UH group, by the calibrated fractional change. The public m_bSave flag is set only when the user
 * confirms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Editor.SWMM;
using CyneTra.Core.Calibration;

namespace CyneTra.AssetModule.RDII
{
    internal partial class frmRTKResults : Form
    {
        public frmRTKResults()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the inputs, titles the form with the group's asset id and resets m_bSave so a
        /// reused form starts unapplied; returns false if control setup fails, otherwise what
        /// ReadData returns.
        /// </summary>
        public bool Init(UHGroup pValue, RDIICalibrationInfo pRDIICalibrationInfo, bool bShowAreaChange = false)
        {
            m_pValue = pValue;
            m_pRDIICalibrationInfo = pRDIICalibrationInfo;
            m_bShowAreaChange = bShowAreaChange;

            this.Text = "RTK Results - " + pValue.AssetId;

            m_bSave = false;
           
            if (!InitControls())
                return false;

            // Checking this radio raises the CheckedChanged handler of each radio whose state
            // flips, which loads the grid and sets the apply button; ReadData below loads it once
            // more regardless.
            this.optCalibrated.Checked = true;
            this.lblAreaChange.Visible = m_bShowAreaChange;

            return ReadData();
        }

        private bool InitControls()
        {
            return true;
        }


        /// <summary>
        /// Binds the grid to the original UHs or the calibrated UHs depending on the checked radio;
        /// a null list leaves an empty list bound, so the grid shows no rows instead of the
        /// previous data.
        /// </summary>
        private bool ReadData()
        {
            List<UnitHydrograph> uhs = new List<UnitHydrograph>();
            if (optOriginal.Checked)
            {
                if (m_pValue.UHs != null)
                    uhs = m_pValue.UHs;
            }
            else
            {
                if (m_pRDIICalibrationInfo.CalibUHs != null)
                    uhs = m_pRDIICalibrationInfo.CalibUHs;
            }

            this.grid.DataSource = uhs;

            // P2 shows the fraction as a percentage with two decimals, so an AreaChange of 0.125
            // reads as 12.50 percent, with the symbol placed by the current culture.
            lblAreaChange.Text = $"Sewershed area change: {m_pRDIICalibrationInfo.AreaChange:P2}";

            return true;
        }

        private bool SaveData()
        {
            return true;
        }
   
        /// <summary>
        /// Confirmation wording also mentions sewershed areas when they will change; only Yes
        /// applies, while No and Cancel leave the form open with nothing changed.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            string strInfo = "Are you sure you want to replace the original RTK values with the calibrated ones?";
            if (m_bShowAreaChange)
                strInfo = "Are you sure you want to replace the original RTK values and sewershed areas with the calibrated ones?";

            var dlgRes = MessageBox.Show(strInfo, "RDII Calibaration", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            if (dlgRes != DialogResult.Yes)
                return;

            // The group's UHs are replaced before the area update, so they change even if that
            // update returns early.
            m_pValue.UHs = m_pRDIICalibrationInfo.CalibUHs;
          
            if (m_bShowAreaChange)
                UpdateSewershedArea();

            // Set just before closing so callers can tell a confirmed apply from a plain close.
            m_bSave = true;
            Close();
        }

        /// <summary>
        /// Applies the calibrated area change to the junction of each calibrated asset in the
        /// current SWMM model; a zero change, no calibration data, or no model or junctions means
        /// nothing is changed.
        /// </summary>
        private void UpdateSewershedArea()
        {
            if(m_pRDIICalibrationInfo.AreaChange == 0.0)
                return;

            if (m_pRDIICalibrationInfo.CalibData == null || m_pRDIICalibrationInfo.CalibData.Count < 1)
                return;

            var modelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
            if (modelInfo == null || modelInfo.Junctions == null)
                return;

            foreach (var item in m_pRDIICalibrationInfo.CalibData)
            {
                // Takes the first junction with the same asset id; calibration items without a
                // matching junction are skipped.
                var junction = modelInfo.Junctions.FirstOrDefault(p => p.AssetId == item.AssetId);
                if (junction == null)
                    continue;

                UpdateSewerShedArea(junction, modelInfo, m_pRDIICalibrationInfo.AreaChange, m_pRDIICalibrationInfo.IncludeUpstramSewershed);
                
            }


        }


        /// <summary>
        /// Scales one junction's RDII sewer area and, when asked, that of its active upstream
        /// junctions in the same UH group; a junction without RDII inflow or with an empty UH group
        /// is left untouched, upstream ones included.
        /// </summary>
        private void UpdateSewerShedArea(Core.SWMM.Junction pJunction, Core.SWMM.SWMMModelInfo pModelInfo, double rAreaChange, bool bIncludeUpstream)
        {
            if (pJunction.Inflows == null || pJunction.Inflows.RDII == null)
                return;
            string uhgroup = pJunction.Inflows.RDII.UHgroup;
            if (string.IsNullOrEmpty(uhgroup))
                return;

            // rAreaChange is a fraction: an area of 40 with a change of -0.1 becomes 40 × 0.9 =
            // 36.
            pJunction.Inflows.RDII.SewerArea = pJunction.Inflows.RDII.SewerArea * (1+rAreaChange);

            if (!bIncludeUpstream)
                return;

            var upstreamNodes = ModelWrapper.GetUpstreamNodes(pModelInfo, pJunction.AssetId);
            if (upstreamNodes == null || upstreamNodes.Count < 1)
                return;

            var dictJunc = pModelInfo.GetJunctionDictionary();
            foreach (var nodeId in upstreamNodes)
            {
                if (string.IsNullOrEmpty(nodeId))
                    continue;
                // This junction was scaled above, so skipping it here keeps it from being scaled
                // twice if the upstream list includes it.
                if (nodeId == pJunction.AssetId)
                    continue;

                // Ids not in the junction dictionary are ignored, so only junctions are scaled.
                if (!dictJunc.ContainsKey(nodeId))
                    continue;

                var junction = dictJunc[nodeId];

                if (!junction.Active)
                    continue;

                // Matching the UH group keeps the change to junctions that use the same hydrograph
                // group as the calibrated one.
                if (junction.Inflows == null || junction.Inflows.RDII == null || junction.Inflows.RDII.UHgroup != uhgroup)
                    continue;

                junction.Inflows.RDII.SewerArea=junction.Inflows.RDII.SewerArea*(1+rAreaChange);
            }

        }

        /// <summary>
        /// Both radio handlers reload the grid and allow applying only while the calibrated view is
        /// shown, since applying writes the calibrated set.
        /// </summary>
        private void optOriginal_CheckedChanged(object sender, EventArgs e)
        {
            ReadData();
            btnOK.Enabled = optCalibrated.Checked;

        }

        private void optCalibrated_CheckedChanged(object sender, EventArgs e)
        {
            ReadData();
            btnOK.Enabled = optCalibrated.Checked;
        }
    }
}
