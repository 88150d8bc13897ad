/*
 * Edits the default design d/D and a size-to-d/D table on an AssetRegInfo. Init copies the
 * registry values into a Settings object for the property grid and into grid rows of size and d/D.
 * OnOK reads the rows back and validates everything before writing anything. It then replaces the
 * registry values and recomputes the SWMM model's design capacities from them, so nothing reaches
 * the registry unless OK succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;

namespace CyneTra.ModelModule.SWMM
{
    /// <summary>
    /// Design capacity of sewer conduits: the design d/D by conduit size (diameter or maximum
    /// depth), and the default d/D for sizes not listed. OK stores them on the registry and
    /// recomputes every conduit's design capacity and remaining capacity from them.
    /// </summary>
    public class frmConduitCapacity : frmGridValuesEditor
    {
        /// <summary>
        /// Holds a copy of MaxDD for the property grid, so edits stay off the registry until OK
        /// passes.
        /// </summary>
        private class Settings
        {
            [DisplayName("Default Design d/D"), Description("Design d/D of the conduit sizes not listed below.")]
            public double MaxDD { get; set; }
        }

        private AssetRegInfo m_pRegInfo;
        private Settings m_pSettings;
        /// <summary>
        /// Set true only after a successful OK; the caller reads it once the dialog closes.
        /// </summary>
        public bool m_bOK = false;

        public frmConduitCapacity()
        {
            Name = "frmConduitCapacity";
            Text = "Conduit Capacity";
            // Column order matches the point layout: index 0 is the size and index 1 the d/D.
            SetColumns("Diameter/Max. Depth", "Design d/D");
        }

        public bool Init(AssetRegInfo pRegInfo)
        {
            if (pRegInfo == null) return false;
            if (ModelService.GetInstance().SWMMModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return false;
            }
            m_pRegInfo = pRegInfo;
            m_pSettings = new Settings { MaxDD = pRegInfo.MaxDD };
            propertyGrid.SelectedObject = m_pSettings;
            var pPoints = new List<float[]>();
            // A null capacity list loads as an empty grid.
            foreach (var pCapacity in pRegInfo.ConduitCapacities ?? new List<ConduitCapacity>())
                pPoints.Add(new[] { (float)pCapacity.MaxDepth, (float)pCapacity.MaxDD });
            GridValues.Fill(gridValues, pPoints.ToArray());
            return true;
        }

        protected override void OnOK()
        {
            if (!GridValues.TryReadPoints(gridValues, out float[][] pPoints)) return;
            var pCapacities = new List<ConduitCapacity>();
            foreach (float[] pPoint in pPoints)
            {
                // Any bad row aborts the whole save: a size of 0 or a d/D of 1.2 is rejected,
                // while a d/D of 1.0 passes.
                if (pPoint[0] <= 0 || pPoint[1] <= 0 || pPoint[1] > 1)
                {
                    ServiceModule.ShowMsg("Each size must be above zero and its design d/D between 0 and 1.", MessageCategory.Warning);
                    return;
                }
                pCapacities.Add(new ConduitCapacity(pPoint[0], pPoint[1]));
            }
            if (m_pSettings.MaxDD <= 0 || m_pSettings.MaxDD > 1)
            {
                ServiceModule.ShowMsg("The default design d/D must be between 0 and 1.", MessageCategory.Warning);
                return;
            }

            m_pRegInfo.MaxDD = m_pSettings.MaxDD;
            m_pRegInfo.ConduitCapacities = pCapacities;
            // Runs after the registry is updated so the recompute uses the new values; when no
            // SWMM model is loaded it is skipped.
            ModelService.GetInstance().SWMMModelInfo?.UpdateDesignCapacity(m_pRegInfo.MaxDD, m_pRegInfo.ConduitCapacities, m_pRegInfo.FlowPrecision, m_pRegInfo.SWMMUnitInfos);
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            m_bOK = true;
            Close();
        }

    }
}
