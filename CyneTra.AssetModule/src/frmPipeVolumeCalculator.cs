/*
 * Modal dialog that sums the length and water volume of the pipes selected on the pipe layer and
 * writes them as formatted text in a rich text box. CalculateAsync is the single refresh path.
 * Init, the Apply and Clear buttons, and map selection-change events all call it. A shared version
 * counter makes a run that is overtaken while awaiting the selection query write nothing. The
 * selection can come from a saved selection in the combo box or from the map tool started by
 * Select, or it can be cleared. The selection-change subscription made by Select is removed when
 * the form closes.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.Utl;
using CyneTra.Core.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Interop;
using DevExpress.XtraBars;
using DevExpress.XtraLayout.Utils;
using CyneTra.AssetModule.SavedItems;

namespace CyneTra.AssetModule
{
    internal class frmPipeVolumeCalculator : System.Windows.Forms.Form
    {
        /// <summary>
        /// Incremented at the start of every CalculateAsync call. Each run keeps its own number and
        /// compares it after the awaited selection query.
        /// </summary>
        private int m_nCalculationVersion;
        /// <summary>
        /// Prevents OnMapSelectionChanged from being subscribed more than once when Select is
        /// clicked repeatedly. It is reset after unsubscribing on close.
        /// </summary>
        private bool m_bSelectionChangedSubscribed;

        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.ComboBox cmbSelection;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RichTextBox txtSummary;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnSelect;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripButton btnClearSelection;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.ComponentModel.IContainer components = null;

        public frmPipeVolumeCalculator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the saved-selection combo with file names without extension, skipping entries
        /// whose name is empty. It then starts a calculation for the current map selection without
        /// awaiting it.
        /// </summary>
        public bool Init()
        {
            //combo box for saved selection
            cmbSelection.Items.Clear();
            var sFiles = AssetService.GetInstance().GetSelectionFiles();
            if (sFiles != null)
            {
                foreach (var sFile in sFiles)
                {
                    //name
                    var sName = System.IO.Path.GetFileNameWithoutExtension(sFile);
                    if (string.IsNullOrEmpty(sName)) continue;
                    cmbSelection.Items.Add(sName);
                }
            }

            //show current selection
            _ = CalculateAsync();
            return true;
        }

        public async System.Threading.Tasks.Task CalculateAsync()
        {
            // Interlocked keeps the increment atomic. The returned number identifies this run.
            var nCalculationVersion = Interlocked.Increment(ref m_nCalculationVersion);
            var pAssetLayer = AssetModule.GetPipeLayer();
            if (pAssetLayer == null) return;

            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            var sPipeIDField = pRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.LogFile);
                return;
            }

            var nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, sPipeIDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not find the pipe asset ID field.", MessageCategory.LogFile);
                return;
            }

            var pIDSet = await LayerWrapper.GetSelectionIDSet(pAssetLayer, sPipeIDField);
            // If another call incremented the counter while this run awaited the selection, this
            // run returns and leaves the summary untouched. No further awaits follow, so a run
            // that passes this check writes its whole summary in one go.
            if (nCalculationVersion != Volatile.Read(ref m_nCalculationVersion)) return;

            var nSelectionCount = 0;
            // A null ID set counts as zero selected. The method then stops after printing the
            // count, so pIDSet is never read while null.
            if (pIDSet != null)
                nSelectionCount = pIDSet.Count;

            //collect pipes
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.LogFile);
                return;
            }

            //show
            txtSummary.Clear();
            // Each piece is appended right after SelectionFont is set, so captions come out bold
            // and values regular.
            txtSummary.DeselectAll();

            // Add bold text
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText("Selected Pipes: \t");

            // Add non-bold text
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText($"{nSelectionCount}" + "\r\r");

            // With nothing selected, only the count line is shown.
            if (nSelectionCount < 1) return;

            var bUSUnit = pModelInfo.IsUSUnit();
            double rTotalLen = 0, rTotalVol = 0;
            foreach (var pipe in pModelInfo.Pipes)
            {
                if (pipe == null) continue;
                var sID = pipe.AssetId;
                if (string.IsNullOrEmpty(sID)) continue;
                // Pipes join the selection through their asset ID. A pipe with no ID, or one not
                // in the set, adds nothing.
                if (!pIDSet.Contains(sID)) continue;

                rTotalLen += pipe.Length;
                // The diameter unit follows the model units: inches become feet for US units, and
                // millimetres become metres otherwise. This matches the length unit, so the volume
                // comes out in ft3 or m3.
                var rDiameter = bUSUnit ? pipe.Diameter / 12.0 : pipe.Diameter / 1000.0;
                // Per-pipe volume is pi times radius squared times length. For example, a 12 in
                // pipe 100 ft long has a radius of 0.5 ft, an area of 0.785 ft2 and a volume of
                // about 78.54 ft3.
                rTotalVol += Math.PI * (rDiameter/2) * (rDiameter/2) * pipe.Length;
            }

            // 0.000189394 is 1/5280, converting feet to miles. Metric length is divided by 1000 to
            // give km.
            var rKLength = bUSUnit ? rTotalLen * 0.000189394 : rTotalLen / 1000.0;
            // Takes about 7.48 gallons per ft3, in millions. For example, 78.54 ft3 gives
            // 0.000587, which is shown as 0.0006. This value is computed for both unit systems but
            // printed only for US units.
            var rMgal = rTotalVol * 0.00000748;
            // Rounding is for display only. Every conversion above uses the unrounded totals.
            rKLength = Math.Round(rKLength, 2);
            rMgal = Math.Round(rMgal, 4);
            rTotalLen = Math.Round(rTotalLen, 1);
            rTotalVol = Math.Round(rTotalVol, 1);

            // Add bold text
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText("Total Length: \t");

            // Add non-bold text
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText($"{rTotalLen} {(bUSUnit ? "ft" : "m")}\r");

            // Add bold text
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            // The bold segment holds only tabs, leaving the caption column blank so the second
            // unit lines up under the first value.
            txtSummary.AppendText("\t\t");

            // Add non-bold text
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText($"{rKLength} {(bUSUnit ? "miles" : "km")}\r\r");

            // Add bold text
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
            txtSummary.AppendText("Total Volume: \t");

            // Add non-bold text
            txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
            txtSummary.AppendText($"{rTotalVol} {(bUSUnit ? "ft3" : "m3")}\r");

            // The million-gallon line is added only for US units. Metric output ends at m3.
            if (bUSUnit)
            {
                // Add bold text
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Bold);
                txtSummary.AppendText("\t\t");

                // Add non-bold text
                txtSummary.SelectionFont = new Font(txtSummary.SelectionFont, FontStyle.Regular);
                txtSummary.AppendText($"{rMgal} Mgal\r");
            }
        }

        /// <summary>
        /// Resolves the saved selection named in the combo, whether typed or picked. It replaces
        /// the current map selection with it and recalculates. An empty name or a failed resolve
        /// leaves everything unchanged.
        /// </summary>
        private async void btnApply_Click(object sender, EventArgs e)
        {
            var sName = cmbSelection.Text;
            if (string.IsNullOrEmpty(sName)) return;

            // Resolve the saved selection info, then add the matching
            // selections to the current map.
            var pSelectionInfo = new CyneTra.AssetModule.SavedItems.SavedAssetItemService().ResolveSavedSelectionInfo(null, sName);
            if (!pSelectionInfo.IsSuccess || pSelectionInfo.Value == null) return;

            GISTools.ClearSelection();
            await AssetModule.AddSelection(pSelectionInfo.Value, true);
            await CalculateAsync();
        }

        /// <summary>
        /// Clears the map selection, then refreshes so the summary shows a count of zero.
        /// </summary>
        private async void btnClearSelection_Click(object sender, EventArgs e)
        {
            GISTools.ClearSelection();
            await CalculateAsync();
        }

        /// <summary>
        /// Starts the add-selection map tool, then re-enables the main window, which ShowDialog
        /// disables, so the map can take clicks for the tool. The subscription makes the summary
        /// refresh as the user changes the selection.
        /// </summary>
        private async void btnSelect_Click(object sender, EventArgs e)
        {
            await ArcGIS.Desktop.Framework.FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAddSelection");
            var pHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            WinAPI.EnableWindow(pHandle, true);

            if (!m_bSelectionChangedSubscribed)
            {
                MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged);
                m_bSelectionChangedSubscribed = true;
            }
        }

        /// <summary>
        /// Unsubscribing here stops selection events from reaching the closed form.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (m_bSelectionChangedSubscribed)
            {
                MapSelectionChangedEvent.Unsubscribe(OnMapSelectionChanged);
                m_bSelectionChangedSubscribed = false;
            }

            base.OnFormClosed(e);
        }

        /// <summary>
        /// An exception escaping an async void method cannot be caught by the event source and
        /// would go to the synchronization context, so every refresh failure ends here.
        /// </summary>
        private async void OnMapSelectionChanged(MapSelectionChangedEventArgs args)
        {
            try
            {
                await CalculateAsync();
            }
            catch
            {
                // Ignore asynchronous refresh failures after selection changes.
            }
        }

        /// <summary>
        /// Copies the summary as plain text, without the bold formatting. Clipboard.SetText rejects
        /// an empty string, hence the early return.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            var sText = txtSummary.Text;
            if(string.IsNullOrEmpty(sText)) return;

            Clipboard.SetText(sText);
        }

        /// <summary>
        /// Releases the designer components when disposing, before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a toolstrip with Select, Clear Selection and Copy above the summary
        /// box, and the saved-selection combo and Apply button along the bottom. The click handlers
        /// are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPipeVolumeCalculator));
            this.btnApply = new System.Windows.Forms.Button();
            this.cmbSelection = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtSummary = new System.Windows.Forms.RichTextBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.btnClearSelection = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnApply
            // 
            this.btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnApply.Location = new System.Drawing.Point(421, 264);
            this.btnApply.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(100, 34);
            this.btnApply.TabIndex = 25;
            this.btnApply.Text = "Apply";
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // cmbSelection
            // 
            this.cmbSelection.FormattingEnabled = true;
            this.cmbSelection.Location = new System.Drawing.Point(141, 267);
            this.cmbSelection.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbSelection.Name = "cmbSelection";
            this.cmbSelection.Size = new System.Drawing.Size(272, 28);
            this.cmbSelection.TabIndex = 34;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 270);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(115, 20);
            this.label3.TabIndex = 33;
            this.label3.Text = "Saved selection:";
            // 
            // txtSummary
            // 
            this.txtSummary.Location = new System.Drawing.Point(18, 35);
            this.txtSummary.Name = "txtSummary";
            this.txtSummary.Size = new System.Drawing.Size(503, 212);
            this.txtSummary.TabIndex = 35;
            this.txtSummary.Text = "";
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelect,
            this.btnClearSelection,
            this.toolStripSeparator1,
            this.btnCopy});
            this.toolStrip1.Location = new System.Drawing.Point(12, 5);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(514, 27);
            this.toolStrip1.TabIndex = 36;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnSelect
            // 
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(73, 24);
            this.btnSelect.Text = "Select";
            this.btnSelect.ToolTipText = "Select assets on the map";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnClearSelection
            // 
            this.btnClearSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClearSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnClearSelection.Image")));
            this.btnClearSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearSelection.Name = "btnClearSelection";
            this.btnClearSelection.Size = new System.Drawing.Size(29, 24);
            this.btnClearSelection.Text = "Clear Selection";
            this.btnClearSelection.Click += new System.EventHandler(this.btnClearSelection_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnCopy
            // 
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(67, 24);
            this.btnCopy.Text = "Copy";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // frmPipeVolumeCalculator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(538, 317);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.txtSummary);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.cmbSelection);
            this.Controls.Add(this.label3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPipeVolumeCalculator";
            this.Padding = new System.Windows.Forms.Padding(12, 5, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Water Volume Calculator";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
