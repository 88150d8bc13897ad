/*
 * A dialog that lets the user pick a raster layer from the active map and name an output, then
 * runs the Spatial Analyst Fill tool on that layer's datasource and adds the result to the map.
 * Init must run before the form is shown. It binds the form to the shared SubcatchmentToolInfo
 * held by the asset service, fills the layer list and restores the last saved choices. Run and
 * Close both write the choices back through SaveData, so they persist even if the tool never runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Core.Geoprocessing;
using CyneTra.Core.Info;
using CyneTra.Application;
using CyneTra.Core.Common;

namespace CyneTra.AssetModule.SubcatchmentTool
{
	internal class frmFillSink : Form
	{
		#region Windows desinger required

		private PictureBox logoPictureBox;
		private Button btnClose;
		private Button btnRun;
		private ComboBox cmbInput;
		private Label label1;
		private Label label2;
		private TextBox txtOutput;
		private GroupBox groupBox1;
		private TextBox txtDescription;
		private Label lblOK;
		private Label lblError;
		#endregion

        /// <summary>
        /// Same object as AssetRegInfo.SubcatchToolInfo, so changes made here update the registry's
        /// settings directly.
        /// </summary>
        private SubcatchmentToolInfo m_pSubcatchToolInfo = null;
        private IContainer components = null;

		public frmFillSink()
        {
			InitializeComponent();
        }

        /// <summary>
        /// Returns false when the service has no registry info, and creates the tool settings the
        /// first time they are needed.
        /// </summary>
        public bool Init()
        {
            AssetRegInfo pAssetInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetInfo == null) return false;
            if (pAssetInfo.SubcatchToolInfo == null) pAssetInfo.SubcatchToolInfo = new SubcatchmentToolInfo();
            m_pSubcatchToolInfo = pAssetInfo.SubcatchToolInfo;

            if (!InitControls()) return false;
            // ReadData runs after the list is filled so that the saved layer name can match one of
            // the listed items.
            return ReadData();
        }

        private bool InitControls()
        {
            txtDescription.Text = "Fills sinks in a surface raster to remove small imperfections in the data.";
			PopulateElevationDataCombo();
            return true;
        }

        private void PopulateElevationDataCombo()
        {
            // With no active map view the null-conditional yields null, and the combo is left
            // untouched.
            var pRasterLayerList = MapView.Active?.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();
            if (pRasterLayerList == null) return;

            cmbInput.Items.Clear();
            foreach (RasterLayer pLayer in pRasterLayerList)
            {
                cmbInput.Items.Add(pLayer.Name);
            }

            // The first raster is only a default; ReadData may replace it with the saved layer.
            if (cmbInput.Items.Count > 0) cmbInput.SelectedIndex = 0;
        }

        private bool ReadData()
        {
            if (!string.IsNullOrEmpty(m_pSubcatchToolInfo.ElevationLyr)) WinControl.SelectComboItem(cmbInput, m_pSubcatchToolInfo.ElevationLyr);
            txtOutput.Text = m_pSubcatchToolInfo.OutputFill;
            return true;
        }

        private bool SaveData()
        {
            // This checks the combo's text, so a typed name that is not in the list passes here
            // and fails later in FindLayers.
            if (string.IsNullOrWhiteSpace(cmbInput.Text))
            {
                lblError.Text = "Elevation layer can not be empty.";
                lblError.Visible = true;
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtOutput.Text))
            {
                lblError.Text = "Please specify an output layer.";
                lblError.Visible = true;
                return false;
            }
            // Settings are written only after both checks pass.
            m_pSubcatchToolInfo.ElevationLyr = cmbInput.Text;
            m_pSubcatchToolInfo.OutputFill = txtOutput.Text;

            return true;
        }

        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;

            string sRasterLayer = m_pSubcatchToolInfo.ElevationLyr;

            lblOK.Visible = false;
            lblError.Visible = false;
            try
            {
                // Searches the map by layer name, including layers inside groups, and takes the
                // first raster match.
                var pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();
                if (pRasterLayer == null)
                {
                    lblError.Text = "Could not locate elevation layer.";
                    lblError.Visible = true;
                    return;
                }

                // The tool needs the layer's datasource path, not the layer itself.
                string sIputRaster = await LayerWrapper.GetDatasource(pRasterLayer);
                if (string.IsNullOrEmpty(sIputRaster))
                {
                    lblError.Text = "Could not locate the datasource of the elevation layer.";
                    lblError.Visible = true;
                    return;
                }

                string sPath = AssetService.GetInstance().GetGPFilePath();
                string sOutputPath = Path.Combine(sPath, m_pSubcatchToolInfo.OutputFill);
                // The output always goes to the service's geoprocessing folder. For example,
                // "dem_fill" becomes "dem_fill.tif" there, while "dem.TIF" is kept because the
                // check ignores case.
                if(sOutputPath.ToUpper().IndexOf(".TIF") < 0) sOutputPath += ".tif";
                IReadOnlyList<string> parameters = Geoprocessing.MakeValueArray(sIputRaster, sOutputPath);
                var cts = new CancellationTokenSource();
                // The token source is local and the event callback ignores all events, so the call
                // simply awaits the tool's completion.
                IGPResult results = await Geoprocessing.ExecuteToolAsync("Fill_sa", parameters, null,
                                    cts.Token,
                                    (eventName, o) =>
                                    {
                                    },
                                    GPExecuteToolFlags.None);
                if (results.IsFailed)
                {
                    lblError.Text = "Fill Sinks failed.";
                    lblError.Visible = true;

                    // The error code is shown first, then each tool message on its own line.
                    ServiceModule.ShowMsg("Failed to create fill layer. Error " + results.ErrorCode, MessageCategory.Error);
                    if (results.Messages != null && results.Messages.Count() > 0)
                    {
                        foreach (var message in results.Messages)
                        {
                            ServiceModule.ShowMsg(message.Text, MessageCategory.Error);
                        }
                    }
                    return;
                }

                // The output is added to the map only after the tool succeeds.
                if (!await LayerWrapper.AddRasterLayerAsync(sOutputPath))
                {
                    lblError.Text = "Failed to add output layer.";
                    lblError.Visible = true;
                    return;
                }
                lblOK.Text = "Fill Sinks ran successfully.";
                lblOK.Visible = true;
            }
            catch (Exception ex)
            {
                // Catches exceptions from the layer lookup, the datasource query, the tool call or
                // adding the layer.
                lblError.Text = "Fill Sinks failed.";
                lblError.Visible = true;
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Empty fields keep this handler from saving and stop it before it calls Close.
            if (!SaveData()) return;
            Close();
        }

        private void frmFillSink_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set, so the form sees F1 even when a child control has focus.
            if (e.KeyCode == Keys.F1) AssetModule.ShowHelp(this, 80);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// lblOK and lblError sit at the same location and start hidden. The handlers choose which
        /// one to show.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmFillSink));
            logoPictureBox = new PictureBox();
            btnClose = new Button();
            btnRun = new Button();
            cmbInput = new ComboBox();
            label1 = new Label();
            label2 = new Label();
            txtOutput = new TextBox();
            groupBox1 = new GroupBox();
            txtDescription = new TextBox();
            lblOK = new Label();
            lblError = new Label();
            ((ISupportInitialize)logoPictureBox).BeginInit();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // logoPictureBox
            // 
            logoPictureBox.Image = (Image)resources.GetObject("logoPictureBox.Image");
            logoPictureBox.Location = new Point(3, 8);
            logoPictureBox.Margin = new Padding(4, 5, 4, 5);
            logoPictureBox.Name = "logoPictureBox";
            logoPictureBox.Size = new Size(173, 290);
            logoPictureBox.TabIndex = 13;
            logoPictureBox.TabStop = false;
            // 
            // btnClose
            // 
            btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnClose.DialogResult = DialogResult.Cancel;
            btnClose.Location = new Point(192, 264);
            btnClose.Margin = new Padding(4, 5, 4, 5);
            btnClose.Name = "btnClose";
            btnClose.Size = new Size(100, 34);
            btnClose.TabIndex = 35;
            btnClose.Text = "Close";
            btnClose.Click += new EventHandler(btnClose_Click);
            // 
            // btnRun
            // 
            btnRun.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnRun.Location = new Point(410, 264);
            btnRun.Margin = new Padding(4, 5, 4, 5);
            btnRun.Name = "btnRun";
            btnRun.Size = new Size(100, 34);
            btnRun.TabIndex = 34;
            btnRun.Text = "Run";
            btnRun.Click += new EventHandler(btnRun_Click);
            // 
            // cmbInput
            // 
            cmbInput.FormattingEnabled = true;
            cmbInput.Location = new Point(333, 8);
            cmbInput.Name = "cmbInput";
            cmbInput.Size = new Size(177, 28);
            cmbInput.TabIndex = 36;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(192, 11);
            label1.Name = "label1";
            label1.Size = new Size(109, 20);
            label1.TabIndex = 37;
            label1.Text = "Elevation layer:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(192, 47);
            label2.Name = "label2";
            label2.Size = new Size(94, 20);
            label2.TabIndex = 38;
            label2.Text = "Output layer:";
            // 
            // txtOutput
            // 
            txtOutput.Location = new Point(333, 44);
            txtOutput.Name = "txtOutput";
            txtOutput.Size = new Size(177, 27);
            txtOutput.TabIndex = 39;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(txtDescription);
            groupBox1.Location = new Point(192, 87);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(318, 125);
            groupBox1.TabIndex = 40;
            groupBox1.TabStop = false;
            groupBox1.Text = "Description";
            // 
            // txtDescription
            // 
            txtDescription.Location = new Point(16, 26);
            txtDescription.Multiline = true;
            txtDescription.Name = "txtDescription";
            txtDescription.Size = new Size(285, 81);
            txtDescription.TabIndex = 40;
            // 
            // lblOK
            // 
            lblOK.AutoSize = true;
            lblOK.ForeColor = Color.DarkGreen;
            lblOK.Location = new Point(208, 229);
            lblOK.Name = "lblOK";
            lblOK.Size = new Size(29, 20);
            lblOK.TabIndex = 41;
            lblOK.Text = "OK";
            lblOK.Visible = false;
            // 
            // lblError
            // 
            lblError.AutoSize = true;
            lblError.ForeColor = Color.OrangeRed;
            lblError.Location = new Point(208, 229);
            lblError.Name = "lblError";
            lblError.Size = new Size(44, 20);
            lblError.TabIndex = 42;
            lblError.Text = "Error:";
            lblError.Visible = false;
            // 
            // frmFillSink
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(526, 323);
            Controls.Add(lblOK);
            Controls.Add(groupBox1);
            Controls.Add(txtOutput);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(cmbInput);
            Controls.Add(btnClose);
            Controls.Add(btnRun);
            Controls.Add(logoPictureBox);
            Controls.Add(lblError);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            KeyPreview = true;
            Margin = new Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmFillSink";
            Padding = new Padding(12, 14, 12, 14);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Fill Sinks";
            KeyDown += new KeyEventHandler(frmFillSink_KeyDown);
            ((ISupportInitialize)logoPictureBox).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
