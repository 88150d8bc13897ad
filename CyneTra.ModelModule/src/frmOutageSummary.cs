/*
 * Builds a read-only outage summary from the asset register's outage settings and the current
 * digital twin model, writing bold labels and regular values into a rich text box. After
 * constructing the form, a caller runs Init, which locks the box, resets m_bOK and returns what
 * ReadData returns. ReadData stops with false, leaving the box empty, when the asset register, its
 * outage settings or the model is missing. Otherwise it counts pumps and junctions from the whole
 * model or from a named selection, counts selected junctions under the minimum pressure, totals
 * tank outage volume and finds tank draining times.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule
{
    internal partial class frmOutageSummary : Form
    {
        /// <summary>
        /// Init resets this to false each time it runs.
        /// </summary>
        public bool m_bOK = false;

        public frmOutageSummary()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The summary text is written only here, so a form shown without calling Init stays blank.
        /// </summary>
        public bool Init()
        {
            txtSummary.ReadOnly = true;
            m_bOK = false;
            return ReadData();
        }
        private bool ReadData()
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Unlike the two checks below, a missing asset register returns false without showing
            // a message.
            if (assetRegInfo == null) { return false; }

            OutageInfo outageInfo = assetRegInfo.OutageInfo;
            if (outageInfo == null) { ServiceModule.ShowMsg("Outage settings are empty.", MessageCategory.Warning); return false; }

            WaterModelInfo digitalTwin = ModelService.GetInstance().ModelInfo;
            if (digitalTwin == null) { ServiceModule.ShowMsg("Digital Twin is empty.", MessageCategory.Warning); return false; }

            // Picks the volume unit label used for the tank total further down.
            bool isUSUnit = ModelWrapper.IsUSUnit();

            // Pumps
            int numPumps = 0;
            // The whole model's pumps are counted when selection is off or the selection ID is
            // blank or whitespace, even if PumpSelection is true.
            if (!outageInfo.PumpSelection || String.IsNullOrWhiteSpace(outageInfo.PumpSelectionID))
            {
                if (digitalTwin.Pumps != null)
                    numPumps = digitalTwin.Pumps.Count;
            }
            else
            {
                SelectionInfo inputSelInfo = AssetService.GetInstance().GetSelectionInfo(outageInfo.PumpSelectionID);
                // An unknown selection or one with no pump IDs leaves numPumps at 0.
                if (inputSelInfo != null)
                {
                    HashSet<string> layerEleIds = inputSelInfo.GetAssetIDs((int)WaterAssetType.Pump);
                    if (layerEleIds != null)
                    { numPumps = layerEleIds.Count; }
                }
            }

            //Junctions
            int numNodes = 0;
            List<Junction> selectedJunctions = null;
            // Same rule as for pumps; selectedJunctions also feeds the pressure count below.
            if (!outageInfo.NodeSelection || String.IsNullOrWhiteSpace(outageInfo.NodeSelectionID))
            {
                if (digitalTwin.Junctions != null)
                {
                    numNodes = digitalTwin.Junctions.Count;
                    selectedJunctions = digitalTwin.Junctions;
                }
            }
            else
            {
                SelectionInfo inputSelInfo1 = AssetService.GetInstance().GetSelectionInfo(outageInfo.NodeSelectionID);
                if (inputSelInfo1 != null)
                {
                    HashSet<string> layerEleIds = inputSelInfo1.GetAssetIDs((int)WaterAssetType.Junction);
                    if (layerEleIds != null)
                    {
                        numNodes = layerEleIds.Count;
                        // numNodes counts selection IDs, while the join keeps only model junctions
                        // whose AssetId matches; a selection {A, B, C} over a model holding A and
                        // B gives 3 nodes but 2 junctions to test. A null junction list leaves
                        // selectedJunctions null.
                        selectedJunctions = digitalTwin.Junctions?.Join(layerEleIds, up => up.AssetId, id => id, (up, id) => up).ToList();
                    }
                }
            }

            int numPressBelowLimit = 0;
            if (selectedJunctions != null && selectedJunctions.Count > 0)
            {
                // Strict comparison, so a junction exactly at MinPressure is not counted.
                numPressBelowLimit = selectedJunctions.Count(p => p.GetSummaryValue((int)JunctionSummaryValType.OutagePressure) < outageInfo.MinPressure);
            }

            ////Tanks
            double sumTankVol = 0;
            double minTankEmptyingTime = 0;
            double maxTankEmptyingTime = 0;
            if (digitalTwin.Tanks != null && digitalTwin.Tanks.Any())
            {
                // Tanks without an OutageVol add 0 to the total.
                sumTankVol = digitalTwin.Tanks.Sum(item => item.OutageVol ?? 0);
                // A tank with no OutageEmpty never emptied and is skipped. For example, 4, null
                // and 10 give a minimum of 4 and a maximum of 10; both stay 0 when none emptied.
                minTankEmptyingTime = digitalTwin.Tanks.Min(item => item.OutageEmpty) ?? 0;
                maxTankEmptyingTime = digitalTwin.Tanks.Max(item => item.OutageEmpty) ?? 0;
            }

            // Rounded to three decimals, so 1.23456 becomes "1.235 Mgal" in US units or "1.235 m3"
            // otherwise.
            string tankVolUnit = Convert.ToString(Math.Round(sumTankVol, 3)) + " " + (isUSUnit ? "Mgal" : "m3");

            //Result
            txtSummary.DeselectAll();

            // Each label and value pair sets SelectionFont before AppendText so the appended text
            // takes that style; the new Font copies the current font and changes only its style.
            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Bold);
            this.txtSummary.AppendText("Outage Start: \t\t\t\t");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Regular);
            // A null outage time is shown as an empty value.
            this.txtSummary.AppendText(outageInfo.OutageTime ?? "");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Bold);
            this.txtSummary.AppendText(Environment.NewLine + "Outage Duration: \t\t\t");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Regular);
            this.txtSummary.AppendText(outageInfo.Duration.ToString() + " hrs");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Bold);
            this.txtSummary.AppendText(Environment.NewLine + "Critical Nodes: \t\t\t\t");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Regular);
            this.txtSummary.AppendText(numNodes.ToString() ?? "");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Bold);
            this.txtSummary.AppendText(Environment.NewLine + "Pumps to Shutoff: \t\t\t");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Regular);
            this.txtSummary.AppendText(numPumps.ToString() ?? "");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Bold);
            this.txtSummary.AppendText(Environment.NewLine + "Critical Junctions Below Min. Pressure: \t");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Regular);
            this.txtSummary.AppendText(numPressBelowLimit.ToString() ?? "");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Bold);
            this.txtSummary.AppendText(Environment.NewLine + "Time to Reach Minimum Pressure: \t");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Regular);
            // Without a recorded time the value stays blank and no "hrs" suffix is added.
            if (!digitalTwin.OutageMinPressTime.HasValue)
            {
                this.txtSummary.AppendText("");
            }
            else
            {
                this.txtSummary.AppendText(digitalTwin.OutageMinPressTime.ToString() + " hrs");
            }

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Bold);
            this.txtSummary.AppendText(Environment.NewLine + "Tank Volume Supplied During Outage: \t");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Regular);
            this.txtSummary.AppendText(tankVolUnit);

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Bold);
            this.txtSummary.AppendText(Environment.NewLine + "Min Tank Draining Duration: \t\t");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Regular);
            // Shows "0 hrs" when there are no tanks or no tank emptied.
            this.txtSummary.AppendText(minTankEmptyingTime.ToString() + " hrs");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Bold);
            this.txtSummary.AppendText(Environment.NewLine + "Max Tank Draining Duration: \t\t");

            this.txtSummary.SelectionFont = new Font(this.txtSummary.SelectionFont, FontStyle.Regular);
            this.txtSummary.AppendText(maxTankEmptyingTime.ToString() + " hrs");

            // Reached only after every summary line has been appended.
            return true;
        }
        /// <summary>
        /// Returns true without reading or writing any data.
        /// </summary>
        private bool SaveData()
        {
            return true;
        }
    }
}
