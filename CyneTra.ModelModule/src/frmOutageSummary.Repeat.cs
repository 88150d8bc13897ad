/*
 * Shows a read-only text summary of a water network outage in a dialog. The summary is built from
 * the asset service's outage settings and the model's results. Init makes the box read-only,
 * resets m_bOK and returns ReadData's result. ReadData counts pumps and nodes, either for the
 * whole model or for named selections, and counts junctions under the minimum pressure. It also
 * totals tank outage volume and empty times, then appends one labelled line per figure. When asset
 * info, outage settings or the model is missing, nothing is written and Init returns false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Core.Common;
using CyneTra.Core.Config;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.GeoDB;
using CyneTra.Core.Info;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule
{
    internal class frmOutageSummary : Form
    {
        private RichTextBox txtSummary;
        /// <summary>
        /// Init sets this back to false on every call.
        /// </summary>
        public bool m_bOK = false;
        private System.ComponentModel.IContainer components = null;

        public frmOutageSummary()
        {
            InitializeComponent();
        }

        public bool Init()
        {
            txtSummary.ReadOnly = true;
            m_bOK = false;
            // A false result means ReadData stopped before appending any text.
            return ReadData();
        }

        private bool ReadData()
        {
            // Unlike the two checks below, a missing registration info returns false without
            // showing a message.
            var pInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null)
                return false;

            var pOutageInfo = pInfo.OutageInfo;
            if (pOutageInfo == null)
            {
                ServiceModule.ShowMsg("Outage settings are empty.", MessageCategory.Warning);
                return false;
            }

            var model = ModelService.GetInstance().ModelInfo;
            if (model == null)
            {
                ServiceModule.ShowMsg("Digital Twin is empty.", MessageCategory.Warning);
                return false;
            }

            var bUSUnit = ModelWrapper.IsUSUnit();

            int iPumpCnt = 0;
            // With selection off or a blank ID, every model pump counts. Otherwise only pump-layer
            // IDs of the named selection count. A missing selection or null ID list leaves the
            // count at 0.
            if (!pOutageInfo.PumpSelection || string.IsNullOrWhiteSpace(pOutageInfo.PumpSelectionID))
            {
                if (model.Pumps != null)
                    iPumpCnt = model.Pumps.Count;
            }
            else
            {
                var pPumpSelInfo = AssetService.GetInstance().GetSelectionInfo(pOutageInfo.PumpSelectionID);
                if (pPumpSelInfo != null)
                {
                    var pPumpIDs = pPumpSelInfo.GetAssetIDs((int)WaterNetworkTypes.PumpLayer);
                    if (pPumpIDs != null)
                    {
                        iPumpCnt = pPumpIDs.Count;
                    }
                }
            }

            int iNodeCnt = 0;
            List<Junction> junctions = null;
            // Same rule as for pumps, but the matching junction objects are also kept for the
            // pressure check below.
            if (!pOutageInfo.NodeSelection || string.IsNullOrWhiteSpace(pOutageInfo.NodeSelectionID))
            {
                if (model.Junctions != null)
                {
                    iNodeCnt = model.Junctions.Count;
                    junctions = model.Junctions;
                }
            }
            else
            {
                var pNodeSelInfo = AssetService.GetInstance().GetSelectionInfo(pOutageInfo.NodeSelectionID);
                if (pNodeSelInfo != null)
                {
                    var pJunctionIDs = pNodeSelInfo.GetAssetIDs((int)WaterNetworkTypes.JunctionLayer);
                    if (pJunctionIDs != null)
                    {
                        iNodeCnt = pJunctionIDs.Count;
                        // iNodeCnt is the selection's size, but the Join keeps only model
                        // junctions whose AssetId is in it. Selection {A, B, X} against a model
                        // holding A and B gives a count of 3 and two junctions. If the model has
                        // no junction list, junctions stays null and the pressure count is 0.
                        junctions = model.Junctions?.Join(pJunctionIDs, up => up.AssetId, id => id, (up, id) => up).ToList();
                    }
                }
            }

            int iCnt = 0;
            if (junctions != null && junctions.Count > 0)
            {
                // The comparison is strict. With a minimum of 20 and pressures 18, 20 and 25, only
                // one junction counts.
                iCnt = junctions.Count(p => p.GetSummaryValue((int)TelraTecClient.PropertyTypeEnum.PressureValue) < pOutageInfo.MinPressure);
            }

            double dVolume = 0d, dMinDur = 0d, dMaxDur = 0d;
            if (model.Tanks != null && model.Tanks.Any())
            {
                // Tanks with no outage volume count as 0, and tanks that never emptied are skipped.
                // With empty times of 4, none and 10, min is 4 and max is 10.
                dVolume = model.Tanks.Sum(item => item.OutageVol.GetValueOrDefault());
                // If no tank has an empty time, Min and Max return null and both durations fall
                // back to 0.
                dMinDur = model.Tanks.Min(item => item.OutageEmpty) ?? 0d;
                dMaxDur = model.Tanks.Max(item => item.OutageEmpty) ?? 0d;
            }

            // Only the unit label depends on the unit flag; the value is not converted. A volume
            // of 1.23456 shows as "1.235 Mgal" or "1.235 m3".
            var strVolume = Math.Round(dVolume, 3).ToString() + " " + (bUSUnit ? "Mgal" : "m3");

            // display temp dig twin results in summary window
            txtSummary.DeselectAll();
            // Each label is appended after switching SelectionFont to bold, and each value after
            // switching back to regular, so styles alternate along the text. The box is never
            // cleared, so each successful call adds another full summary.
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            // Tab counts differ per label so that values line up despite labels of different
            // lengths.
            txtSummary.AppendText("Outage Start: \t\t\t\t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(pOutageInfo.OutageTime ?? "");

            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText(Environment.NewLine + "Outage Duration: \t\t\t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(pOutageInfo.Duration.ToString() + " hrs");

            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText(Environment.NewLine + "Critical Nodes: \t\t\t\t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(iNodeCnt.ToString() ?? "");

            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText(Environment.NewLine + "Pumps to Shutoff: \t\t\t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(iPumpCnt.ToString() ?? "");

            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText(Environment.NewLine + "Critical Junctions Below Min. Pressure: \t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(iCnt.ToString() ?? "");

            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText(Environment.NewLine + "Time to Reach Minimum Pressure: \t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            // Without a minimum pressure time the value is left blank, with no unit.
            if (!model.OutageMinPressTime.HasValue)
            {
                txtSummary.AppendText("");
            }
            else
            {
                txtSummary.AppendText(model.OutageMinPressTime.ToString() + " hrs");
            }

            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText(Environment.NewLine + "Tank Volume Supplied During Outage: \t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(strVolume);

            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText(Environment.NewLine + "Min Tank Draining Duration: \t\t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            // Durations are printed unrounded, unlike the volume.
            txtSummary.AppendText(dMinDur.ToString() + " hrs");

            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText(Environment.NewLine + "Max Tank Draining Duration: \t\t");
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText(dMaxDur.ToString() + " hrs");

            return true;
        }

        private bool SaveData()
        {
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit dispose and only if they were
            // created. The base call disposes the child controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The text box is docked to fill the form inside its padding, so its Location and Size
        /// values are overridden. The dialog opens centred on its parent, without minimize or
        /// maximize buttons, and stays out of the taskbar.
        /// </summary>
        private void InitializeComponent()
        {
            txtSummary = new RichTextBox();
            SuspendLayout();
            // 
            // txtSummary
            // 
            txtSummary.Dock = DockStyle.Fill;
            txtSummary.Location = new Point(12, 14);
            txtSummary.Name = "txtSummary";
            txtSummary.Size = new Size(533, 364);
            txtSummary.TabIndex = 4;
            txtSummary.Text = "";
            // 
            // frmOutageSummary
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(557, 392);
            Controls.Add(txtSummary);
            Margin = new Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmOutageSummary";
            Padding = new Padding(12, 14, 12, 14);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Outage Summary";
            ResumeLayout(false);
        }
    }
}
