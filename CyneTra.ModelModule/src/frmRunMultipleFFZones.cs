/*
 * Fills a checked list with stored fire-flow scenario names and runs the checked ones through the
 * water model. The constructor only builds the controls, so the list stays empty until Init runs.
 * Each checked name is looked up through AssetService. The result goes to the junctions of
 * ModelService's current model, and the updated scenario is saved back through AssetService. The
 * list box is the only record of which scenarios are selected, and the three toolbar buttons act
 * on it.
 */
using ArcGIS.Desktop.Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Application;
using CyneTra.AquaView.Contracts;
using CyneTra.Core.Common;
using TelraTec.Model;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Lists the stored fire-flow scenarios and runs the checked ones one at a time. Each
    /// successful result is written to the model junctions and the scenario is saved.
    /// </summary>
    internal class frmRunMultipleFFZones : Form
    {
        private ToolStrip toolStrip2;
        private ToolStripButton btnSelectAll;
        private ToolStripButton btnDeselectAll;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnRunAll;
        private CheckedListBox listZones;
        private IContainer components = null;

        public frmRunMultipleFFZones()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the list and checks every entry. It returns true in every case.
        /// </summary>
        public bool Init()
        {
            PopulateList();

            return true;
        }

        private void PopulateList()
        {
            listZones.Items.Clear();

            // A null or empty list leaves the box empty. Blank names are skipped.
            List<string> lstFireflows = AssetService.GetInstance().GetFireflowFiles();
            if (lstFireflows != null && lstFireflows.Count > 0)
            {
                foreach (string sName in lstFireflows)
                {
                    var pDataInfo = sName;
                    if (string.IsNullOrEmpty(pDataInfo))
                        continue;

                    listZones.Items.Add(sName);
                }
            }

            // Every scenario starts checked. The handler ignores its sender and args, so null is
            // passed for both.
            btnSelectAll_Click(null, null);
        }

        private bool ReadData()
        {

            return true;
        }

        private bool SaveData()
        {

            return true;
        }

        private void frmRuleControl_FormClosing(object sender, FormClosingEventArgs e)
        {

        }

        /// <summary>
        /// Each model run is awaited before the next one starts, so scenarios never run at the same
        /// time.
        /// </summary>
        private async void btnRunAll_Click(object sender, EventArgs e)
        {
            // An empty list returns with no message. A list with nothing checked shows one.
            if (listZones.Items.Count < 1)
                return;

            if (listZones.CheckedItems.Count < 1)
            {
                ServiceModule.ShowMsg("No fire flow scenarios have been selected.");
                return;
            }

            DialogResult pResult = MessageBox.Show("Do you want to run selected scenarios?", "Fire Flow", MessageBoxButtons.YesNo);
            if (pResult != DialogResult.Yes)
                return;

            // Without registration info the batch ends silently, after the user has already
            // confirmed.
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Each item is the plain name string added in PopulateList, so ToString gives back the
            // scenario name used for the lookup below.
            foreach (object o in listZones.CheckedItems)
            {
                var sName = o.ToString();
                if (string.IsNullOrEmpty(sName))
                    continue;

                var pDataInfo = AssetService.GetInstance().GetFireflowZoneInfo(sName);
                // An unreadable scenario is reported and skipped, and the rest still run.
                if (pDataInfo == null)
                    ServiceModule.ShowMsg("Fire Flow Scenario " + sName + " is invalid.");
                else
                {
                    // The junction results, the saved scenario and the dirty flag are updated only
                    // when the run returns true. A failed run leaves all three unchanged.
                    if (await ModelModule.RunWaterModel(true, false, false, 0, true, true, false, false, false, false, false, false, -1, null, false, pDataInfo, false, null))
                    {
                        SaveFireflowResultToJunctions(pDataInfo);

                        AssetService.GetInstance().SaveFireflowZoneInfo(pDataInfo);

                        AssetService.GetInstance().IsDigitalTwinDirty = true;
                    }
                }
            }
            // Written once per confirmed batch, even when every scenario failed or was skipped.
            Logger.AddLog(LogArea.ModuleFireFlow, LogAction.Calculating, "Fire Flow", "", "Batch run Fire Flow scenarios.");
        }

        /// <summary>
        /// Calls the model's own junction writer only when both sides have data. A scenario with
        /// zero records, or a model with zero junctions, passes through without a call, and the
        /// caller still saves the scenario and sets the dirty flag.
        /// </summary>
        private void SaveFireflowResultToJunctions(FireflowZoneInfo pDataInfo)
        {
            // Nothing is written when the scenario has no records or the model has no junctions.
            if (pDataInfo.FireflowRecords != null && pDataInfo.FireflowRecords.Count > 0)
            {
                var modelInfo = ModelService.GetInstance().ModelInfo;
                if (modelInfo != null && modelInfo.Junctions != null && modelInfo.Junctions.Count > 0)
                {
                    modelInfo.SaveFireflowResultToJunctions(pDataInfo);
                }
            }
        }

        /// <summary>
        /// Checks each item by index. PopulateList also calls this with null sender and args, which
        /// this code never reads.
        /// </summary>
        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            if (listZones.Items.Count < 1)
                return;

            for (int i = 0; i < listZones.Items.Count; i++)
            {
                listZones.SetItemChecked(i, true);
            }
        }

        /// <summary>
        /// Mirrors Select All by clearing each check. An empty list returns at once.
        /// </summary>
        private void btnDeselectAll_Click(object sender, EventArgs e)
        {
            if (listZones.Items.Count < 1)
                return;

            for (int i = 0; i < listZones.Items.Count; i++)
            {
                listZones.SetItemChecked(i, false);
            }
        }

        /// <summary>
        /// Disposes the designer container when one exists. Controls on the form are released by
        /// the base Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar and list, and connects the three toolbar Click events and FormClosing
        /// to the handlers above. Button images come from this form's resource file under each
        /// button's name. Layout is suspended while the controls are set up, then resumed once at
        /// the end. The form is a fixed dialog with no minimise or maximise box, centred on its
        /// parent.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmRunMultipleFFZones));
            this.toolStrip2 = new ToolStrip();
            this.btnSelectAll = new ToolStripButton();
            this.btnDeselectAll = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.btnRunAll = new ToolStripButton();
            this.listZones = new CheckedListBox();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new Size(20, 20);
            this.toolStrip2.Items.AddRange(new ToolStripItem[] {
            this.btnSelectAll,
            this.btnDeselectAll,
            this.toolStripSeparator1,
            this.btnRunAll});
            this.toolStrip2.Location = new Point(10, 12);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new Size(504, 27);
            this.toolStrip2.TabIndex = 22;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Image = (Image)resources.GetObject("btnSelectAll.Image");
            this.btnSelectAll.ImageTransparentColor = Color.Magenta;
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new Size(95, 24);
            this.btnSelectAll.Text = "Select All";
            this.btnSelectAll.Click += new EventHandler(this.btnSelectAll_Click);
            // 
            // btnDeselectAll
            // 
            this.btnDeselectAll.Image = (Image)resources.GetObject("btnDeselectAll.Image");
            this.btnDeselectAll.ImageTransparentColor = Color.Magenta;
            this.btnDeselectAll.Name = "btnDeselectAll";
            this.btnDeselectAll.Size = new Size(112, 24);
            this.btnDeselectAll.Text = "Deselect All";
            this.btnDeselectAll.Click += new EventHandler(this.btnDeselectAll_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 27);
            // 
            // btnRunAll
            // 
            this.btnRunAll.Image = (Image)resources.GetObject("btnRunAll.Image");
            this.btnRunAll.ImageTransparentColor = Color.Magenta;
            this.btnRunAll.Name = "btnRunAll";
            this.btnRunAll.Size = new Size(163, 24);
            this.btnRunAll.Text = "Run Selected Zones";
            this.btnRunAll.Click += new EventHandler(this.btnRunAll_Click);
            // 
            // listZones
            // 
            this.listZones.FormattingEnabled = true;
            this.listZones.Location = new Point(13, 52);
            this.listZones.Name = "listZones";
            this.listZones.Size = new Size(498, 312);
            this.listZones.TabIndex = 23;
            // 
            // frmRunMultipleFFZones
            // 
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(524, 389);
            this.Controls.Add(this.listZones);
            this.Controls.Add(this.toolStrip2);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmRunMultipleFFZones";
            this.Padding = new Padding(10, 12, 10, 12);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Run Multiple Fire Flow Scenarios";
            this.FormClosing += new FormClosingEventHandler(this.frmRuleControl_FormClosing);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
