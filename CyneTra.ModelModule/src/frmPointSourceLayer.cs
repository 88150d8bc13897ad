/*
 * A modal dialog for choosing which point feature layer in the active map holds point sources,
 * which string fields on that layer give the source ID and the optional timeseries, and whether
 * deleting a source also removes its GIS feature. The caller passes a PointSourceLayer to Init.
 * Init fills the layer list from the map and then loads the saved choices into the controls. OK
 * writes the control values back to that same object and sets m_bOK, while Cancel leaves the
 * object untouched. The create button builds a PointSource feature class in a project geodatabase
 * when the map has none, adds it to the list and gives it the default point-source renderer.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    internal class frmPointSourceLayer : Form
    {
        /// <summary>
        /// Settings object supplied to Init. It is read into the controls and written back only by
        /// SaveData, so closing without OK leaves it unchanged.
        /// </summary>
        private CyneTra.Core.Info.PointSourceLayer m_pOption;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ComboBox cmbLayer;
        private System.Windows.Forms.ComboBox cmbIDFld;
        private System.Windows.Forms.Label lblHydrantIDFld;
        private System.Windows.Forms.Button btnCreateLayer;
        private System.Windows.Forms.ComboBox cmbTSFld;
        private System.Windows.Forms.Label lblHydrantPipeIDFld;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkRemoveGIS;
        private System.Windows.Forms.Button btnUpdateSymbol;
        /// <summary>
        /// Set to true only after OK saves the settings. Callers read it after the dialog closes,
        /// because Cancel and the close box both leave it false.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// True while Init runs, so that cmbLayer_SelectedIndexChanged does not reload the field
        /// lists while ReadDataAsync is still selecting the saved values.
        /// </summary>
        private bool m_bInit = false;
        private System.ComponentModel.IContainer components = null;
        public frmPointSourceLayer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The layer combo must be filled before ReadDataAsync tries to select the saved layer in
        /// it. Because InitControl and ReadDataAsync both return true, the result is effectively
        /// always true.
        /// </summary>
        public async Task<bool> Init(PointSourceLayer pOption)
        {
            m_bInit = true;
            m_pOption = pOption;

            bool bOK = InitControl();
            if (bOK)
                bOK = await ReadDataAsync();

            m_bInit = false;
            return bOK;
        }
        private bool InitControl()
        {
            PopulateLayerCombo();

            return true;
        }
        private void PopulateLayerCombo()
        {
            // With no active map view the combo stays empty, so no saved layer can be selected.
            if (MapView.Active == null) return;

            IEnumerable<FeatureLayer> pAllLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

            cmbLayer.Items.Clear();
            foreach (FeatureLayer pLayer in pAllLayers)
            {
                if (pLayer.ShapeType != ArcGIS.Core.CIM.esriGeometryType.esriGeometryPoint)
                    continue;

                // Names are compared in upper case, so "pointsource", "Source" or "MyPointSource"
                // all become the default. When several layers match, the last one listed wins,
                // because each match overwrites SelectedIndex.
                cmbLayer.Items.Add(pLayer.Name);  // populate combo
                //set default layer name
                if (pLayer.Name.ToUpper() == "SOURCE" ||
                    pLayer.Name.ToUpper() == "POINTSOURCE" || 
                    pLayer.Name.ToUpper().IndexOf("POINTSOURCE") >= 0)
                    cmbLayer.SelectedIndex = cmbLayer.Items.Count - 1;
            }
        }
        private async Task ResetLayerControls()
        {
            cmbIDFld.Items.Clear();
            cmbTSFld.Items.Clear();

            string sLayer = cmbLayer.Text;
            if (string.IsNullOrEmpty(sLayer)) return;

            // The layer is found again by the name shown in the combo, taking the first feature
            // layer with that name.
            FeatureLayer pLayer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pLayer == null) return;

            var  oList = await LayerWrapper.GetFields(pLayer);
            // The blank first entry lets the user choose no field, which suits the optional
            // timeseries field.
            cmbIDFld.Items.Add("");
            cmbTSFld.Items.Add("");
            foreach (var fld in oList)
            {
                // Only string fields are offered for both the ID and the timeseries choice.
                if (fld.FieldType == FieldType.String)
                {
                    cmbIDFld.Items.Add(fld.Name);
                    cmbTSFld.Items.Add(fld.Name);
                    //try to default the ID field
                    if (fld.Name == "ID") 
                    {
                        // The match is exact and case-sensitive, so a field named "id" is not
                        // picked by default.
                        cmbIDFld.SelectedIndex = cmbIDFld.Items.Count - 1;
                    }
                }
            }
        }
        private async Task<bool> ReadDataAsync()
        {
            // The layer must be selected first, because ResetLayerControls reads cmbLayer.Text.
            // Only after that reload can the saved field names be found among the items.
            WinControl.SelectComboItem(cmbLayer, m_pOption.Layer);
            await ResetLayerControls();
            WinControl.SelectComboItem(cmbIDFld, m_pOption.IDField);
            WinControl.SelectComboItem(cmbTSFld, m_pOption.TSField);
            chkRemoveGIS.Checked = m_pOption.RemoveGIS;
            return true;
        }
        /// <summary>
        /// Copies the control text back without validation. Because it always returns true, OK
        /// always closes the dialog.
        /// </summary>
        private bool SaveData()
        {
            m_pOption.Layer = cmbLayer.Text;
            m_pOption.IDField = cmbIDFld.Text;
            m_pOption.TSField = cmbTSFld.Text;
            m_pOption.RemoveGIS = chkRemoveGIS.Checked;
            return true;
        }
        #region event handlers

        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                m_bOK = true;
                this.Close();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void frmFireflowOption_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens help topic 64. KeyPreview is set on the form, so the key is seen even while
            // a child control has focus.
            if (e.KeyCode == Keys.F1) AssetModule.AssetModule.ShowHelp(this,64);
        }

        private async void cmbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            await ResetLayerControls();
        }
        private async void btnCreateLayer_Click(object sender, EventArgs e)
        {
            // This is an exact, case-sensitive check for an item named "PointSource", so a layer
            // with any other spelling does not block creation.
            if (cmbLayer.Items.Contains("PointSource"))
            {
                CyneTra.Application.ServiceModule.ShowMsg("This project already has a point source layer created.", MessageCategory.Error, null);
                return;
            }

            try
            {
                // If a layer named PointSource is already found, the creation block is skipped and
                // that existing layer is listed and symbolized instead.
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("PointSource");
                bool bLayerCreated = false;
                await QueuedTask.Run(async () =>
                {
                    if (pLayer == null)
                    {
                        // The geodatabase path is the project key plus ".gdb". For example, the
                        // key "Model" gives "Model.gdb", holding the feature class
                        // "Model.gdb\PointSource". An empty key, or a failure to create the
                        // geodatabase, leaves pLayer null.
                        string sPath = CyneTra.Application.ProjectService.GetInstance().GetProjectKey();
                        if (string.IsNullOrEmpty(sPath)) return;

                        sPath += ".gdb";
                        if (!CyneTra.AssetModule.GISTools.Create2DPointSourceGeodatabase(sPath, MapView.Active.Map.SpatialReference))
                            return;

                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + @"\PointSource", "PointSource");
                        bLayerCreated = (pLayer != null);
                    }
                });

                // This one check reports both early returns made inside the queued task.
                if (pLayer == null || string.IsNullOrEmpty(pLayer.Name))
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Could not create a point source layer.", MessageCategory.Error, null);
                    return;
                }

                cmbLayer.Items.Add(pLayer.Name);  // populate combo
                // Setting Text to the new item selects it. Because m_bInit is false here, the
                // index change reloads the field lists for the new layer.
                cmbLayer.Text = pLayer.Name;
                await ApplyDefaultSymbol(pLayer.Name);
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error, null);
            }
        }
        private void btnUpdateSymbol_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(cmbLayer.Text)) return;
            ApplyDefaultSymbol(cmbLayer.Text);
        }
        /// <summary>
        /// Looks the layer up again by name on the queued task, where layer calls run. If no
        /// default renderer definition is returned, the current renderer is kept, but the layer is
        /// still made visible.
        /// </summary>
        private async Task ApplyDefaultSymbol(string sLayer)
        {
            await QueuedTask.Run(async () =>
            {
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pLayer == null) return;

                SimpleRendererDefinition simpleRender = TwoDMapping.GetDefaultPointSourceRendererDef();
                if (simpleRender != null)
                {
                    CIMRenderer render = pLayer.CreateRenderer(simpleRender);
                    pLayer.SetRenderer(render);
                }
                if (!pLayer.IsVisible)
                    pLayer.SetVisibility(true);
            });
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.okButton = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.cmbTSFld = new System.Windows.Forms.ComboBox();
            this.lblHydrantPipeIDFld = new System.Windows.Forms.Label();
            this.btnCreateLayer = new System.Windows.Forms.Button();
            this.cmbIDFld = new System.Windows.Forms.ComboBox();
            this.lblHydrantIDFld = new System.Windows.Forms.Label();
            this.cmbLayer = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkRemoveGIS = new System.Windows.Forms.CheckBox();
            this.btnUpdateSymbol = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(420, 222);
            this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 25;
            this.okButton.Text = "&OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(19, 222);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 26;
            this.button1.Text = "&Cancel";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // cmbTSFld
            // 
            this.cmbTSFld.FormattingEnabled = true;
            this.cmbTSFld.Location = new System.Drawing.Point(211, 104);
            this.cmbTSFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTSFld.Name = "cmbTSFld";
            this.cmbTSFld.Size = new System.Drawing.Size(180, 28);
            this.cmbTSFld.TabIndex = 65;
            // 
            // lblHydrantPipeIDFld
            // 
            this.lblHydrantPipeIDFld.AutoSize = true;
            this.lblHydrantPipeIDFld.Location = new System.Drawing.Point(19, 107);
            this.lblHydrantPipeIDFld.Name = "lblHydrantPipeIDFld";
            this.lblHydrantPipeIDFld.Size = new System.Drawing.Size(186, 20);
            this.lblHydrantPipeIDFld.TabIndex = 64;
            this.lblHydrantPipeIDFld.Text = "Timeseries field (optional):";
            // 
            // btnCreateLayer
            // 
            this.btnCreateLayer.Location = new System.Drawing.Point(19, 141);
            this.btnCreateLayer.Name = "btnCreateLayer";
            this.btnCreateLayer.Size = new System.Drawing.Size(372, 34);
            this.btnCreateLayer.TabIndex = 63;
            this.btnCreateLayer.Text = "Create Point Source Layer";
            this.btnCreateLayer.UseVisualStyleBackColor = true;
            this.btnCreateLayer.Click += new System.EventHandler(this.btnCreateLayer_Click);
            // 
            // cmbIDFld
            // 
            this.cmbIDFld.FormattingEnabled = true;
            this.cmbIDFld.Location = new System.Drawing.Point(211, 60);
            this.cmbIDFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbIDFld.Name = "cmbIDFld";
            this.cmbIDFld.Size = new System.Drawing.Size(180, 28);
            this.cmbIDFld.TabIndex = 57;
            // 
            // lblHydrantIDFld
            // 
            this.lblHydrantIDFld.AutoSize = true;
            this.lblHydrantIDFld.Location = new System.Drawing.Point(19, 63);
            this.lblHydrantIDFld.Name = "lblHydrantIDFld";
            this.lblHydrantIDFld.Size = new System.Drawing.Size(145, 20);
            this.lblHydrantIDFld.TabIndex = 56;
            this.lblHydrantIDFld.Text = "Point source ID field:";
            // 
            // cmbLayer
            // 
            this.cmbLayer.FormattingEnabled = true;
            this.cmbLayer.Location = new System.Drawing.Point(211, 16);
            this.cmbLayer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbLayer.Name = "cmbLayer";
            this.cmbLayer.Size = new System.Drawing.Size(180, 28);
            this.cmbLayer.TabIndex = 53;
            this.cmbLayer.SelectedIndexChanged += new System.EventHandler(this.cmbLayer_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(128, 20);
            this.label1.TabIndex = 56;
            this.label1.Text = "Point source layer:";
            // 
            // chkRemoveGIS
            // 
            this.chkRemoveGIS.AutoSize = true;
            this.chkRemoveGIS.Location = new System.Drawing.Point(19, 181);
            this.chkRemoveGIS.Name = "chkRemoveGIS";
            this.chkRemoveGIS.Size = new System.Drawing.Size(333, 24);
            this.chkRemoveGIS.TabIndex = 66;
            this.chkRemoveGIS.Text = "Remove associated GIS feature upon deletion";
            this.chkRemoveGIS.UseVisualStyleBackColor = true;
            // 
            // btnUpdateSymbol
            // 
            this.btnUpdateSymbol.Location = new System.Drawing.Point(397, 15);
            this.btnUpdateSymbol.Name = "btnUpdateSymbol";
            this.btnUpdateSymbol.Size = new System.Drawing.Size(126, 29);
            this.btnUpdateSymbol.TabIndex = 67;
            this.btnUpdateSymbol.Text = "Update Symbols";
            this.btnUpdateSymbol.UseVisualStyleBackColor = true;
            this.btnUpdateSymbol.Click += new System.EventHandler(this.btnUpdateSymbol_Click);
            // 
            // frmPointSourceLayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(536, 275);
            this.Controls.Add(this.btnUpdateSymbol);
            this.Controls.Add(this.chkRemoveGIS);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cmbTSFld);
            this.Controls.Add(this.cmbIDFld);
            this.Controls.Add(this.lblHydrantPipeIDFld);
            this.Controls.Add(this.btnCreateLayer);
            this.Controls.Add(this.cmbLayer);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblHydrantIDFld);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPointSourceLayer";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Set Point Source Layer";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmFireflowOption_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
