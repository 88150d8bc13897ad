/*
 * Shows a dialog where the user picks a polyline feature layer for walls and chooses its ID,
 * porousness and crest-level fields, then copies those choices back into a WallLayer option object
 * when OK is pressed. Init stores the option, fills the layer list, and then ReadDataAsync selects
 * the saved layer and awaits ResetLayerControls. ResetLayerControls reloads the field lists and
 * resolves the layer's data path on the ArcGIS queued thread. A version counter lets only the
 * newest layer change apply its results after each await. The last known path is kept together
 * with its layer name, so a saved path survives when a layer's path cannot be read.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Common;
using CyneTra.Application;
using CyneTra.AssetModule;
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
    internal class frmWallLayer : Form
    {
        private WallLayer m_pOption;
        /// <summary>
        /// Raised by every ResetLayerControls call. A call that resumes after an await compares its
        /// captured value with this one and stops if a newer call has started, so stale field lists
        /// and paths are never applied.
        /// </summary>
        private int m_layerSelectionVersion;
        private Button okButton;
        private Button button1;
        private ComboBox cmbLayer;
        private ComboBox cmbIDFld;
        private Label lblHydrantIDFld;
        private Button btnCreateLayer;
        private Label label1;
        private CheckBox chkRemoveGIS;
        private Button btnUpdateSymbol;
        private ComboBox cmbPorousnessFld;
        private Label label2;
        private ComboBox cmbCrestLevelFld;
        private Label label3;
        /// <summary>
        /// Set to true only after SaveData has succeeded from the OK button; the caller reads it
        /// after the form closes.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// True while Init runs, so that SelectedIndexChanged events raised by filling the layer
        /// combo in code do not start a reset; ReadDataAsync runs the reset itself.
        /// </summary>
        private bool m_bInit = false;
        private string m_selectedLayerPath = string.Empty;
        /// <summary>
        /// m_preservedPathLayer names the layer that m_preservedLayerPath belongs to; together they
        /// hold the last non-empty path, seeded from the option object.
        /// </summary>
        private string m_preservedPathLayer = string.Empty;
        private string m_preservedLayerPath = string.Empty;
        private IContainer components = null;

        public frmWallLayer()
        {
            InitializeComponent();
        }
        public async Task<bool> Init(WallLayer pOption)
        {
            m_bInit = true;
            m_pOption = pOption;
            m_preservedPathLayer = pOption.Layer ?? string.Empty;
            m_preservedLayerPath = pOption.Path ?? string.Empty;
            m_selectedLayerPath = m_preservedLayerPath;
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
        /// <summary>
        /// Lists only polyline layers. The name test ignores case and the last match stays
        /// selected; for example, layers "Wall" then "OldWallLine" leave "OldWallLine" selected.
        /// With no active map view the combo is left unchanged.
        /// </summary>
        private void PopulateLayerCombo()
        {
            if (MapView.Active == null) return;
            IEnumerable<FeatureLayer> vecLayer = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            cmbLayer.Items.Clear();
            foreach (FeatureLayer layer in vecLayer)
            {
                if (layer.ShapeType != ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolyline)
                    continue;
                cmbLayer.Items.Add(layer.Name);
                if (layer.Name.ToUpper() == "Wall".ToUpper() || layer.Name.ToUpper() == "WallLine".ToUpper() || layer.Name.ToUpper().IndexOf("WallLine".ToUpper()) >= 0)
                {
                    cmbLayer.SelectedIndex = cmbLayer.Items.Count - 1;
                }
            }
        }
        private async Task ResetLayerControls()
        {
            // Captured before the first await so that later checks can tell whether this call is
            // still the latest.
            int selectionVersion = ++m_layerSelectionVersion;
            cmbIDFld.Items.Clear();
            cmbPorousnessFld.Items.Clear();
            cmbCrestLevelFld.Items.Clear();
            string sLayer = cmbLayer.Text;
            // An empty layer name clears the stored path, so saving writes an empty Path.
            if (string.IsNullOrEmpty(sLayer))
            {
                m_selectedLayerPath = string.Empty;
                return;
            }
            // Uses the first feature layer the map returns for this name; unlike
            // PopulateLayerCombo, this line assumes an active map view.
            FeatureLayer layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (layer == null)
            {
                // The layer is not in the map, so the path can only come from the preserved pair,
                // and only if its name matches.
                ApplyResolvedLayerPath(sLayer, resolvedPath: string.Empty);
                return;
            }
            string resolvedLayerPath = await ResolveLayerPathAsync(layer);
            // A newer selection started while the path was being resolved, so this call drops its
            // result.
            if (selectionVersion != m_layerSelectionVersion)
                return;
            ApplyResolvedLayerPath(sLayer, resolvedLayerPath);
            IReadOnlyList<Field> oList = await LayerWrapper.GetFields(layer);
            if (selectionVersion != m_layerSelectionVersion)
                return;
            // A blank first entry lets "no field" be chosen and gives a fallback when nothing
            // matches.
            cmbIDFld.Items.Add("");
            cmbPorousnessFld.Items.Add("");
            cmbCrestLevelFld.Items.Add("");
            foreach (Field fld in oList)
            {
                // String fields go only to the ID list. Single, Double and Integer fields go to
                // both the porousness and crest lists, and other types are skipped. Default picks
                // match field names exactly, with case.
                if (fld.FieldType == FieldType.String)
                {
                    cmbIDFld.Items.Add(fld.Name);
                    if (fld.Name == "ID")
                    {
                        cmbIDFld.SelectedIndex = cmbIDFld.Items.Count - 1;
                    }
                    continue;
                }

                if ((fld.FieldType == FieldType.Single) || (fld.FieldType == FieldType.Double) || (fld.FieldType == FieldType.Integer))
                {
                    cmbPorousnessFld.Items.Add(fld.Name);
                    cmbCrestLevelFld.Items.Add(fld.Name);
                    if (fld.Name == "Porousness")
                    {
                        cmbPorousnessFld.SelectedIndex = cmbPorousnessFld.Items.Count - 1;
                    }
                    else if (fld.Name == "CrestLevel")
                    {
                        cmbCrestLevelFld.SelectedIndex = cmbCrestLevelFld.Items.Count - 1;
                    }
                    continue;
                }
            }
        }
        private async Task<bool> ReadDataAsync()
        {
            // The layer is selected first so that the field lists come from it; the saved field
            // names are applied afterwards and override the defaults picked during the reset.
            WinControl.SelectComboItem(cmbLayer, m_pOption.Layer, "");
            await ResetLayerControls();

            WinControl.SelectComboItem(cmbIDFld, m_pOption.IDField, "");
            WinControl.SelectComboItem(cmbPorousnessFld, m_pOption.PorousnessField, "");
            WinControl.SelectComboItem(cmbCrestLevelFld, m_pOption.CrestLevelField, "");
            chkRemoveGIS.Checked = m_pOption.RemoveGIS;
            return true;
        }
        private bool SaveData()
        {
            m_pOption.Layer = cmbLayer.Text;
            m_pOption.IDField = cmbIDFld.Text;
            m_pOption.PorousnessField = cmbPorousnessFld.Text;
            m_pOption.CrestLevelField = cmbCrestLevelFld.Text;
            // Takes the path from the last resolution, not from the option's original value.
            m_pOption.Path = m_selectedLayerPath;
            m_pOption.RemoveGIS = chkRemoveGIS.Checked;
            return true;
        }

        /// <summary>
        /// A non-empty resolved path replaces the preserved pair, so it becomes the fallback for
        /// that layer name in later selections.
        /// </summary>
        private void ApplyResolvedLayerPath(string layerName, string resolvedPath)
        {
            if (!string.IsNullOrWhiteSpace(resolvedPath))
            {
                m_preservedPathLayer = layerName;
                m_preservedLayerPath = resolvedPath;
            }

            m_selectedLayerPath = SelectPersistedLayerPath(layerName, resolvedPath, m_preservedPathLayer, m_preservedLayerPath);
        }

        /// <summary>
        /// Order of choice: blank name gives empty; then a resolved path; then the preserved path
        /// if the names match ignoring case. Example: name "Walls", resolved empty, preserved name
        /// "walls" with path P gives P, while preserved name "Other" gives empty.
        /// </summary>
        internal static string SelectPersistedLayerPath(string layerName, string resolvedPath, string preservedLayerName, string preservedPath)
        {
            if (string.IsNullOrWhiteSpace(layerName))
                return string.Empty;

            if (!string.IsNullOrWhiteSpace(resolvedPath))
                return resolvedPath;

            if (string.Equals(layerName, preservedLayerName, StringComparison.OrdinalIgnoreCase))
                return preservedPath ?? string.Empty;

            return string.Empty;
        }

        /// <summary>
        /// Runs on the queued thread, which layer and feature class calls need. It tries the layer
        /// itself first, then its feature class, which the using statement disposes. Any exception
        /// gives an empty string.
        /// </summary>
        private static Task<string> ResolveLayerPathAsync(FeatureLayer layer)
        {
            return QueuedTask.Run(() =>
            {
                string layerPath = TryReadPathValue(layer);
                if (!string.IsNullOrWhiteSpace(layerPath))
                    return layerPath;

                try
                {
                    using FeatureClass featureClass = layer.GetFeatureClass();
                    if (featureClass == null)
                        return string.Empty;

                    return TryReadPathValue(featureClass);
                }
                catch
                {
                    return string.Empty;
                }
            });
        }

        /// <summary>
        /// Uses reflection to call a public parameterless GetPath if the object's runtime type has
        /// one. A Uri gives its LocalPath, a string is returned as is, and any other value gives
        /// its ToString. No method, a null value or an exception all give an empty string.
        /// </summary>
        private static string TryReadPathValue(object source)
        {
            try
            {
                System.Reflection.MethodInfo method = source.GetType().GetMethod("GetPath", Type.EmptyTypes);
                object value = method?.Invoke(source, null);
                return value switch
                {
                    Uri uri => uri.LocalPath,
                    string text => text,
                    _ => value?.ToString() ?? string.Empty
                };
            }
            catch
            {
                return string.Empty;
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                m_bOK = true;
                Close();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void frmWallLayer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
                AssetModule.AssetModule.ShowHelp(this, 64);
        }

        private async void cmbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skipped during Init because ReadDataAsync resets the field lists itself after
            // selecting the saved layer.
            if (m_bInit) return;

            await ResetLayerControls();
        }

        private async void btnCreateLayer_Click(object sender, EventArgs e)
        {
            // Exact, case-sensitive check on the listed names, so a layer named differently does
            // not block creation.
            if (cmbLayer.Items.Contains("WallLine"))
            {
                ServiceModule.ShowMsg("This project already has a Wall Line layer created.", MessageCategory.Warning, null);
                return;
            }
            try
            {
                // If a WallLine layer already exists in the map, nothing is created, but it is
                // still added to the combo and given the default symbol.
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("WallLine");
                bool bLayerCreated = false;

                await QueuedTask.Run(async () =>
                {
                    if (pLayer == null)
                    {
                        string sPath = ProjectService.GetInstance().GetProjectKey();
                        if (string.IsNullOrEmpty(sPath)) return;

                        // The geodatabase is named after the project key with ".gdb" added; an
                        // empty key or a failed creation leaves pLayer null, which leads to the
                        // warning below.
                        sPath += ".gdb";
                        if (!GISTools.Create2DWallLineGeodatabase(sPath, MapView.Active.Map.SpatialReference)) return;

                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + @"\WallLine", "WallLine");
                        bLayerCreated = pLayer != null;
                    }
                });
                if (pLayer == null || string.IsNullOrEmpty(pLayer.Name))
                {
                    ServiceModule.ShowMsg("Could not create a Wall Line layer.", MessageCategory.Warning, null);
                    return;
                }
                cmbLayer.Items.Add(pLayer.Name);
                // Selects the new entry by its text so that it becomes the chosen layer.
                cmbLayer.Text = pLayer.Name;
                await ApplyDefaultSymbol(pLayer.Name);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning, null);
            }
        }

        private void btnUpdateSymbol_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(cmbLayer.Text)) return;

            ApplyDefaultSymbol(cmbLayer.Text);
        }

        private async Task ApplyDefaultSymbol(string sLayer)
        {
            await QueuedTask.Run(async () =>
            {
                FeatureLayer lyr = LayerWrapper.GetFeatureLayer(sLayer);
                if (lyr == null) return;

                CIMLineSymbol pSymbol = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(120, 120, 120, 100), 4, SimpleLineStyle.Solid);
                MappingTool.SetFeatureLayerSymbolAsync(lyr, pSymbol);
                if (!lyr.IsVisible) lyr.SetVisibility(true);
            });
        }

        /// <summary>
        /// Disposes the designer component container when disposing is true, then runs the base
        /// form disposal.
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
        /// Designer layout. button1 has DialogResult.Cancel, and KeyPreview lets F1 reach the
        /// form's KeyDown handler from any control.
        /// </summary>
        private void InitializeComponent()
        {
            okButton = new Button();
            button1 = new Button();
            btnCreateLayer = new Button();
            cmbIDFld = new ComboBox();
            lblHydrantIDFld = new Label();
            cmbLayer = new ComboBox();
            label1 = new Label();
            chkRemoveGIS = new CheckBox();
            btnUpdateSymbol = new Button();
            cmbPorousnessFld = new ComboBox();
            label2 = new Label();
            cmbCrestLevelFld = new ComboBox();
            label3 = new Label();
            SuspendLayout();
            // 
            // okButton
            // 
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.Location = new Point(420, 260);
            okButton.Margin = new Padding(4, 5, 4, 5);
            okButton.Name = "okButton";
            okButton.Size = new Size(100, 34);
            okButton.TabIndex = 25;
            okButton.Text = "&OK";
            okButton.Click += new EventHandler(okButton_Click);
            // 
            // button1
            // 
            button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            button1.DialogResult = DialogResult.Cancel;
            button1.Location = new Point(19, 260);
            button1.Margin = new Padding(4, 5, 4, 5);
            button1.Name = "button1";
            button1.Size = new Size(100, 34);
            button1.TabIndex = 26;
            button1.Text = "&Cancel";
            button1.Click += new EventHandler(button1_Click);
            // 
            // btnCreateLayer
            // 
            btnCreateLayer.Location = new Point(19, 168);
            btnCreateLayer.Name = "btnCreateLayer";
            btnCreateLayer.Size = new Size(372, 34);
            btnCreateLayer.TabIndex = 63;
            btnCreateLayer.Text = "Create Wall Layer";
            btnCreateLayer.UseVisualStyleBackColor = true;
            btnCreateLayer.Click += new EventHandler(btnCreateLayer_Click);
            // 
            // cmbIDFld
            // 
            cmbIDFld.FormattingEnabled = true;
            cmbIDFld.Location = new Point(211, 60);
            cmbIDFld.Margin = new Padding(3, 4, 3, 4);
            cmbIDFld.Name = "cmbIDFld";
            cmbIDFld.Size = new Size(180, 28);
            cmbIDFld.TabIndex = 57;
            // 
            // lblHydrantIDFld
            // 
            lblHydrantIDFld.AutoSize = true;
            lblHydrantIDFld.Location = new Point(19, 63);
            lblHydrantIDFld.Name = "lblHydrantIDFld";
            lblHydrantIDFld.Size = new Size(96, 20);
            lblHydrantIDFld.TabIndex = 56;
            lblHydrantIDFld.Text = "Wall ID field:";
            // 
            // cmbLayer
            // 
            cmbLayer.FormattingEnabled = true;
            cmbLayer.Location = new Point(211, 16);
            cmbLayer.Margin = new Padding(3, 4, 3, 4);
            cmbLayer.Name = "cmbLayer";
            cmbLayer.Size = new Size(180, 28);
            cmbLayer.TabIndex = 53;
            cmbLayer.SelectedIndexChanged += new EventHandler(cmbLayer_SelectedIndexChanged);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(19, 19);
            label1.Name = "label1";
            label1.Size = new Size(113, 20);
            label1.TabIndex = 56;
            label1.Text = "Wall line layer:";
            // 
            // chkRemoveGIS
            // 
            chkRemoveGIS.AutoSize = true;
            chkRemoveGIS.Location = new Point(19, 208);
            chkRemoveGIS.Name = "chkRemoveGIS";
            chkRemoveGIS.Size = new Size(333, 24);
            chkRemoveGIS.TabIndex = 66;
            chkRemoveGIS.Text = "Remove associated GIS feature upon deletion";
            chkRemoveGIS.UseVisualStyleBackColor = true;
            // 
            // btnUpdateSymbol
            // 
            btnUpdateSymbol.Location = new Point(397, 15);
            btnUpdateSymbol.Name = "btnUpdateSymbol";
            btnUpdateSymbol.Size = new Size(126, 29);
            btnUpdateSymbol.TabIndex = 67;
            btnUpdateSymbol.Text = "Update Symbols";
            btnUpdateSymbol.UseVisualStyleBackColor = true;
            btnUpdateSymbol.Click += new EventHandler(btnUpdateSymbol_Click);
            // 
            // cmbPorousnessFld
            // 
            cmbPorousnessFld.FormattingEnabled = true;
            cmbPorousnessFld.Location = new Point(211, 96);
            cmbPorousnessFld.Margin = new Padding(3, 4, 3, 4);
            cmbPorousnessFld.Name = "cmbPorousnessFld";
            cmbPorousnessFld.Size = new Size(180, 28);
            cmbPorousnessFld.TabIndex = 69;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(19, 99);
            label2.Name = "label2";
            label2.Size = new Size(154, 20);
            label2.TabIndex = 68;
            label2.Text = "Porousness field:";
            // 
            // cmbCrestLevelFld
            // 
            cmbCrestLevelFld.FormattingEnabled = true;
            cmbCrestLevelFld.Location = new Point(211, 132);
            cmbCrestLevelFld.Margin = new Padding(3, 4, 3, 4);
            cmbCrestLevelFld.Name = "cmbCrestLevelFld";
            cmbCrestLevelFld.Size = new Size(180, 28);
            cmbCrestLevelFld.TabIndex = 71;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(19, 135);
            label3.Name = "label3";
            label3.Size = new Size(128, 20);
            label3.TabIndex = 70;
            label3.Text = "Crest level field:";
            // 
            // frmWallLayer
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(536, 313);
            Controls.Add(cmbCrestLevelFld);
            Controls.Add(label3);
            Controls.Add(cmbPorousnessFld);
            Controls.Add(label2);
            Controls.Add(btnUpdateSymbol);
            Controls.Add(chkRemoveGIS);
            Controls.Add(button1);
            Controls.Add(okButton);
            Controls.Add(cmbIDFld);
            Controls.Add(btnCreateLayer);
            Controls.Add(cmbLayer);
            Controls.Add(label1);
            Controls.Add(lblHydrantIDFld);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            KeyPreview = true;
            Margin = new Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmWallLayer";
            Padding = new Padding(12, 14, 12, 14);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Set Wall Line Layer";
            KeyDown += new KeyEventHandler(frmWallLayer_KeyDown);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
