/*
 * Edits the model's list of simultaneous fire flows in a grid and runs the water model for them.
 * Init binds the grid directly to the model's SimuFFDmds list, so every grid edit changes the
 * model at once. Run checks each row against the model's junctions and patterns, then starts an
 * asynchronous run. Both Run and Close mark the digital twin dirty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Edits the simultaneous fire flows of the water model (junction, fire flow, pattern) and
    /// runs them: each flow replaces the first demand of its junction for the run. A new row
    /// starts with the default simultaneous demand and pattern of the fire flow options.
    /// </summary>
    public partial class frmSimultaneousFireflow : Form
    {
        private FireflowOption m_pFireflowOption;
        private WaterModelInfo m_pModelInfo;
        private BindingList<SimuFFDemand> m_pRows;

        public frmSimultaneousFireflow()
        {
            InitializeComponent();
        }

        public bool Init(FireflowOption pFireflowOption)
        {
            m_pModelInfo = ModelService.GetInstance().ModelInfo;
            if (m_pModelInfo == null) return false;
            m_pFireflowOption = pFireflowOption ?? new FireflowOption();
            // A missing list is created so that the grid has a backing list and later rows are
            // kept in the model.
            if (m_pModelInfo.SimuFFDmds == null) m_pModelInfo.SimuFFDmds = new List<SimuFFDemand>();

            // BindingList wraps the model's list without copying it, which is why CheckData and
            // btnRun_Click read SimuFFDmds rather than m_pRows.
            m_pRows = new BindingList<SimuFFDemand>(m_pModelInfo.SimuFFDmds) { AllowNew = true };
            // Rows added from the grid start with the defaults in the fire flow options.
            m_pRows.AddingNew += (s, e) => e.NewObject = new SimuFFDemand
            {
                Demand = m_pFireflowOption.DefaultSimuDmd,
                Pattern = m_pFireflowOption.DefaultSimuPtn,
            };
            gridValues.DataSource = m_pRows;
            return true;
        }

        /// <summary>Every row must name a junction of the model and a pattern it holds (or none).</summary>
        private bool CheckData()
        {
            // Commits the cell being edited so that its value is in the list before it is checked.
            gridValues.EndEdit();
            var pJunctions = new HashSet<string>(m_pModelInfo.Junctions?.Select(j => j.AssetId) ?? Enumerable.Empty<string>());
            var pPatterns = new HashSet<string>(m_pModelInfo.Patterns?.Select(p => p.ID) ?? Enumerable.Empty<string>());
            foreach (var pRow in m_pModelInfo.SimuFFDmds)
            {
                // A null junction ID is checked as "" and fails unless some junction has an empty
                // ID; checking stops at the first bad row.
                if (!pJunctions.Contains(pRow.AssetId ?? ""))
                {
                    ServiceModule.ShowMsg($"Could not find junction '{pRow.AssetId}'.", MessageCategory.Warning);
                    return false;
                }
                // A blank pattern is allowed, but a named one must exist in the model.
                if (!string.IsNullOrEmpty(pRow.Pattern) && !pPatterns.Contains(pRow.Pattern))
                {
                    ServiceModule.ShowMsg($"Could not find pattern '{pRow.Pattern}'.", MessageCategory.Warning);
                    return false;
                }
            }
            return true;
        }

        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo.SimuFFDmds.Count < 1)
            {
                ServiceModule.ShowMsg("Please enter at least one fire flow.", MessageCategory.Warning);
                return;
            }
            if (!CheckData()) return;

            AssetService.GetInstance().IsDigitalTwinDirty = true;
            btnRun.Enabled = false;
            try
            {
                // The button stays disabled while the run is awaited, and finally turns it back on
                // even when the run throws.
                await ModelModule.RunWaterModel(bSkipMainSim: true, bRunSimuFF: true, pProgressStatusInfo: ModelService.GetInstance().ProgressStatusInfo);
            }
            finally
            {
                btnRun.Enabled = true;
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Commits a pending cell edit into the model list, which is then marked dirty even if
            // nothing changed.
            gridValues.EndEdit();
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            Close();
        }
    }
}
