/*
 * Edits the break list of a PipeBreakAnalysisInfo in place and starts a solve from it. Init must
 * run first: it binds the grid to the info's own list, so grid edits land there with no copy-back.
 * Run and Close commit the open cell edit before reading that list, and Run checks the first row
 * against the loaded model's pipes before it marks the twin dirty and awaits the solver.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Sets up and runs a pipe break analysis: the broken pipe, when it breaks and the break
    /// size, edited in the registry's own PipeBreakAnalysisInfo. The engine takes one break a run,
    /// so Run writes the first row into the model input and solves the scenario.
    /// </summary>
    public partial class frmBreakAnalysis : Form
    {
        private PipeBreakAnalysisInfo m_pInfo;
        private BindingList<PipeBreakInfo> m_pRows;

        public frmBreakAnalysis()
        {
            InitializeComponent();
        }

        public bool Init(PipeBreakAnalysisInfo pInfo)
        {
            if (pInfo == null) return false;
            if (ModelService.GetInstance().ModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return false;
            }
            m_pInfo = pInfo;
            // A null list is replaced on the info itself, so the grid binds to a list the info
            // keeps.
            if (m_pInfo.PipeBraks == null) m_pInfo.PipeBraks = new List<PipeBreakInfo>();
            // The BindingList wraps that list rather than copying it, and AllowNew gives the grid
            // a row for adding breaks.
            m_pRows = new BindingList<PipeBreakInfo>(m_pInfo.PipeBraks) { AllowNew = true };
            gridValues.DataSource = m_pRows;
            return true;
        }

        private async void btnRun_Click(object sender, EventArgs e)
        {
            // Commits the cell being edited so its value is in the list before the first row is
            // read.
            gridValues.EndEdit();
            var pBreak = m_pInfo.PipeBraks.FirstOrDefault();
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pBreak == null || string.IsNullOrWhiteSpace(pBreak.AssetID) || pBreak.Size <= 0)
            {
                ServiceModule.ShowMsg("Please enter the broken pipe and a break size above zero.", MessageCategory.Warning);
                return;
            }
            // The ID must equal a model pipe's AssetId exactly, and a null pipe list also fails
            // this check.
            if (pModelInfo?.Pipes == null || !pModelInfo.Pipes.Any(p => p.AssetId == pBreak.AssetID))
            {
                ServiceModule.ShowMsg($"Could not find pipe '{pBreak.AssetID}' in the model.", MessageCategory.Warning);
                return;
            }

            AssetService.GetInstance().IsDigitalTwinDirty = true;
            // Disabled while the run is awaited so it can't start twice; the finally block
            // re-enables it even if the run throws.
            btnRun.Enabled = false;
            try
            {
                if (await ModelModule.RunWaterModel(bRunBreakAnalysis: true))
                    Logger.AddLog(LogArea.Hydraulic, LogAction.Run, "Pipe Break Analysis", pBreak.AssetID, "Run pipe break analysis.");
            }
            finally
            {
                btnRun.Enabled = true;
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            gridValues.EndEdit();
            Close();
        }
    }
}
