/*
 * Fills a read-only rich text box with a report on an isolation run. The data comes from the
 * AssetRegInfo held by AssetService and the WaterModelInfo held by ModelService. ReadData returns
 * false and writes nothing if either object or the isolation results are missing, and it warns for
 * the last two. Otherwise it counts each list, with a null list counting as zero, then writes one
 * labelled line per figure and lists the IDs of closed, isolated and no-flow pipes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule
{
    internal partial class frmIsolationSummary : Form
    {
        public bool m_bOK = false;
        public frmIsolationSummary()
        {
            InitializeComponent();
        }

        public bool Init()
        {
            // The box only displays the report, so editing is turned off before it is filled.
            txtSummary.ReadOnly = true;
            m_bOK = false;
            return ReadData();
        }

        private bool ReadData()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // With no registration info it returns false without a message, unlike the warned
            // checks below.
            if (pRegInfo == null) return false;

            IsolationInfo pIsolationInfo = pRegInfo.IsolationInfo;
            if (pIsolationInfo == null)
            {
                ServiceModule.ShowMsg("Outage settings are empty.", Core.Common.MessageCategory.Warn);
                return false;
            }               

            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin is empty.", Core.Common.MessageCategory.Warn);
                return false;
            }
            bool bUSUnit = ModelWrapper.IsUSUnit();
            // The flow unit is written in lower case after the isolated demand figure.
            FlowUnit flowUnit = ModelWrapper.GetFlowUnit();

            #region 1. Isolated Pipes
            int nIsolatedPipes = 0;
            if (pIsolationInfo.IsolatedPipes != null)
                nIsolatedPipes = pIsolationInfo.IsolatedPipes.Count;
            #endregion
            #region 2. Disrupted Pipes
            int nDisruptedPipes = 0;
            // The list is fetched once and then used for both the count and the ID listing at the
            // end.
            List<string> disruptedPipes = pIsolationInfo.GetDisruptedPipes();
            if (disruptedPipes != null)
                nDisruptedPipes = disruptedPipes.Count;
            #endregion
            #region 3. Pipes with Avg Pressure below Min
            // The count is taken directly from LowPressurePipes, and no pressure is compared
            // against MinPressure here.
            int nPressureBelowAvg = 0;
            if (pIsolationInfo.LowPressurePipes != null)
                nPressureBelowAvg = pIsolationInfo.LowPressurePipes.Count;
            #endregion
            #region 4. Junctions with Pressure Drop
            int nJunctionPressureDrop = 0;
            if (pModelInfo.Junctions != null)
            {
                // The threshold is made negative whatever sign MinPressureChange was stored with,
                // so only drops count. For example, with a setting of 5 or -5, a junction whose
                // IsolatePressChange is -7 is counted, while -3 or +6 is not. Exactly -5 is not
                // counted because the test is strict.
                double rMinChange = -1f * Math.Abs(pIsolationInfo.MinPressureChange);
                nJunctionPressureDrop = pModelInfo.Junctions.Count(x => x.IsolatePressChange < rMinChange);
            }
            #endregion

            #region 5. Closed Pipes/Valves
            int nClosedPipesOrValvesCount = 0;
            // The isolation method decides which list is counted here and which label and IDs are
            // written later. Any method other than ClosePipes uses ClosedValves.
            if (pRegInfo.IsolationMethod == ValveIsolationMethod.ClosePipes)
            {
                if (pIsolationInfo.ClosedPipes != null)
                    nClosedPipesOrValvesCount = pIsolationInfo.ClosedPipes.Count;
            }
            else
            {
                if (pIsolationInfo.ClosedValves != null)
                    nClosedPipesOrValvesCount = pIsolationInfo.ClosedValves.Count;
            }         
            #endregion

            // Summary
            txtSummary.DeselectAll();
            // The text is cleared so the report is rebuilt from scratch on each call.
            txtSummary.Text = "";
            // Setting SelectionFont before AppendText gives the appended text that style: bold for
            // each label, then regular for its value. Each new Font is built from the current one,
            // so only the style changes.
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText("Target Pipe: \t\t\t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(pIsolationInfo.TargetPipe ?? "");

            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            // Each label starts with a line break and ends with tabs so the values line up in a
            // column.
            txtSummary.AppendText("\r\nAffected Customers: \t\t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(pIsolationInfo.IsolatedCustomers.ToString() ?? "");
           
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText("\r\nIsolated Demands: \t\t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(pIsolationInfo.IsolatedDemand.ToString() + " " + flowUnit.ToString().ToLower());

            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText("\r\nPipes w/Avg. Pressure Below Min. Level:\t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(nPressureBelowAvg.ToString() ?? "");

            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText("\r\nJunctions w/Pressure Drop: \t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(nJunctionPressureDrop.ToString() ?? "");

            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            if (pRegInfo.IsolationMethod == ValveIsolationMethod.ClosePipes)
                txtSummary.AppendText("\r\nPipes Closed: \t\t\t");
            else
                txtSummary.AppendText("\r\nValves Closed: \t\t\t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(nClosedPipesOrValvesCount.ToString() ?? "");

            // Append individual ones
            if (pRegInfo.IsolationMethod == ValveIsolationMethod.ClosePipes)
            {
                // Each closed ID goes on its own line under the closed count, in list order.
                if (pIsolationInfo.ClosedPipes != null)
                    foreach(string id in pIsolationInfo.ClosedPipes)
                    {
                        txtSummary.AppendText("\r\n" + id);
                    }
            }
            else
            {
                if (pIsolationInfo.ClosedValves != null)
                    foreach (string id in pIsolationInfo.ClosedValves)
                    {
                        txtSummary.AppendText("\r\n" + id);
                    }
            }

            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText("\r\nPipes Isolated: \t\t\t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(nIsolatedPipes.ToString() ?? "");

            // Append
            if (pIsolationInfo.IsolatedPipes != null)
                foreach (string id in pIsolationInfo.IsolatedPipes)
                {
                    txtSummary.AppendText("\r\n" + id);
                }

            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText("\r\nPipes w/No Flow: \t\t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            // This count always matches the IDs listed below because both come from the same list.
            txtSummary.AppendText(nDisruptedPipes.ToString() ?? "");

            // Append
            if (disruptedPipes != null)
            foreach (string id in disruptedPipes)
            {
                txtSummary.AppendText("\r\n" + id);
            }

            // The caret is moved to the start and scrolled into view, so the report opens at its
            // first line rather than at the end where appending left it.
            txtSummary.SelectionStart = 0;
            txtSummary.ScrollToCaret();
            return true;
        }

        private bool SaveData()
        {
            return true;
        }
    }
}
