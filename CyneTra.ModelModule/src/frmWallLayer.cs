/*
 * Lets the user pick a polyline feature layer from the active map and choose which string field
 * holds structure IDs and which numeric fields hold porosity and crest level, then writes those
 * choices back into a WallLayer option object. Init copies the option's saved layer name and path
 * into preserved fields and fills the layer list. ReadDataAsync then selects the saved layer,
 * rebuilds the field lists and reselects the saved fields, while m_bInit stops the layer combo
 * handler from running. Each later layer change resolves a data source path on the ArcGIS worker
 * thread, and a version counter drops results from selections that have since been replaced. The
 * form can also create a default layer in the project geodatabase and apply a grey line symbol to
 * the chosen layer.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Reflection;

using ArcGIS.Core.Data;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Editing;

using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.AssetModule;
using CyneTra.Application;

namespace CyneTra.ModelModule
{
    internal class frmWallLayer : System.Windows.Forms.Form
    {
        /// <summary>
        /// Becomes true only when OK has saved the choices; it stays false on Cancel or when the
        /// form is closed any other way.
        /// </summary>
        public bool m_bOK = false;
        private WallLayer m_pOption;
        /// <summary>
        /// True while Init runs, so that combo selections made by code do not rebuild the field
        /// lists through cmbLayer_SelectedIndexChanged.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Incremented on each ResetLayerControls call; a continuation that finds a different value
        /// knows a newer selection has started and discards its own results.
        /// </summary>
        private int m_layerSelectionVersion = 0;
        /// <summary>
        /// The path SaveData stores in the option; it is set through ApplyResolvedLayerPath, or
        /// cleared when no layer is chosen.
        /// </summary>
        private string m_selectedLayerPath = string.Empty;
        /// <summary>
        /// Layer name that m_preservedLayerPath belongs to; it starts as the option's saved layer
        /// and changes whenever a non-blank path is resolved.
        /// </summary>
        private string m_preservedPathLayer = string.Empty;
        /// <summary>
        /// Last known non-blank path, reused when a layer with the matching name can't be resolved,
        /// so a saved path survives a failed lookup.
        /// </summary>
        private string m_preservedLayerPath = string.Empty;

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ComboBox cmbLayer;
        private System.Windows.Forms.ComboBox cmbIDFld;
        private System.Windows.Forms.Label lblHydrantIDFld;
        private System.Windows.Forms.Button btnCreateLayer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkRemoveGIS;
        private System.Windows.Forms.Button btnUpdateSymbol;
        private System.Windows.Forms.ComboBox cmbPorousnessFld;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbCrestLevelFld;
        private System.Windows.Forms.Label label3;
        private System.ComponentModel.IContainer components = null;

        //------------------------------------------------------------------------
        public frmWallLayer()
        {
            InitializeComponent();
        }

        //------------------------------------------------------------------------
        public async Task<bool> Init(WallLayer pOption)
        {
            // Set before filling the combos, because PopulateLayerCombo and ReadDataAsync both
            // change SelectedIndex and would otherwise trigger a second, overlapping field
            // refresh.
            m_bInit = true;
            m_pOption = pOption;
            m_preservedPathLayer = pOption.Layer ?? string.Empty;
            m_preservedLayerPath = pOption.Path ?? string.Empty;
            // Starts from the saved path so SaveData keeps it if no later lookup replaces it.
            m_selectedLayerPath = m_preservedLayerPath;

            bool bOK = InitControl();
            if (bOK)
                bOK = await ReadDataAsync();
            // Cleared only after the awaited reads, so from here on user selections refresh the
            // field lists.
            m_bInit = false;

            return bOK;
        }

        //------------------------------------------------------------------------
        private bool InitControl()
        {
            // Layer
            PopulateLayerCombo();
            //
            return true;
        } //InitControl

        //------------------------------------------------------------------------
        private void PopulateLayerCombo()
        {
            // With no active map view, the list is left as it was and no layer is selected.
            if (ArcGIS.Desktop.Mapping.MapView.Active == null)
                return;
            IEnumerable<FeatureLayer> lyrList = ArcGIS.Desktop.Mapping.MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            cmbLayer.Items.Clear();
            foreach (FeatureLayer lyr in lyrList)
            {
                // Only polyline layers are offered.
                if (lyr.ShapeType != ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolyline)
                    continue;
                cmbLayer.Items.Add(lyr.Name);
                // Names are compared ignoring case, and each match selects the item just added, so
                // the last matching layer in map order ends up selected.
                if (lyr.Name.ToUpper() == "LinearStructure".ToUpper() || lyr.Name.ToUpper() == "WallLine".ToUpper() ||
                    lyr.Name.ToUpper().IndexOf("WallLine".ToUpper()) >= 0)
                    cmbLayer.SelectedIndex = cmbLayer.Items.Count - 1;
            } //foreach
        } //PopulateLayerCombo

        //------------------------------------------------------------------------
        private async Task ResetLayerControls()
        {
            // A quick change from layer A (version 1) to B (version 2) means A's lookup finds 2
            // when it returns and stops, leaving the controls to B.
            int selectionVersion = ++m_layerSelectionVersion;

            // Lists are cleared before any lookup, so they stay empty if no layer is found.
            cmbIDFld.Items.Clear();
            cmbPorousnessFld.Items.Clear();
            cmbCrestLevelFld.Items.Clear();

            string sLayer = cmbLayer.Text;
            if (string.IsNullOrEmpty(sLayer))
            {
                // An empty selection leads SaveData to store an empty path.
                m_selectedLayerPath = string.Empty;
                return;
            }

            var foundLayers = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sLayer, true);
            // Only the first feature layer with the given name is used.
            var layer = foundLayers.OfType<FeatureLayer>().FirstOrDefault();
            if (layer == null)
            {
                // A blank resolved path keeps the preserved path only if this name matches the
                // preserved layer name.
                ApplyResolvedLayerPath(sLayer, string.Empty);
                return;
            }

            string resolvedLayerPath = await ResolveLayerPathAsync(layer);
            if (selectionVersion != m_layerSelectionVersion)
                return;

            ApplyResolvedLayerPath(sLayer, resolvedLayerPath);

            IReadOnlyList<Field> oList = await LayerWrapper.GetFields(layer);
            if (selectionVersion != m_layerSelectionVersion)
                return;

            //ID field
            cmbIDFld.Items.Add("");
            cmbPorousnessFld.Items.Add("");
            cmbCrestLevelFld.Items.Add("");
            foreach (Field fld in oList)
            {
                // Only string fields can be ID fields; Double, Single and Integer fields feed both
                // numeric lists, and fields of other types are left out.
                if (fld.FieldType == ArcGIS.Core.Data.FieldType.String)
                {
                    cmbIDFld.Items.Add(fld.Name);
                    if (fld.Name == "ID")
                    {
                        cmbIDFld.SelectedIndex = cmbIDFld.Items.Count - 1;
                    }
                }
                else if (fld.FieldType == ArcGIS.Core.Data.FieldType.Double || fld.FieldType == ArcGIS.Core.Data.FieldType.Single ||
                    fld.FieldType == ArcGIS.Core.Data.FieldType.Integer)
                {
                    cmbPorousnessFld.Items.Add(fld.Name);
                    cmbCrestLevelFld.Items.Add(fld.Name);
                    // Default picks use exact, case-sensitive names; ReadDataAsync may then
                    // replace them with the saved field names.
                    if (fld.Name == "Porousness")
                    {
                        cmbPorousnessFld.SelectedIndex = cmbPorousnessFld.Items.Count - 1;
                    }
                    else if (fld.Name == "CrestLevel")
                    {
                        cmbCrestLevelFld.SelectedIndex = cmbCrestLevelFld.Items.Count - 1;
                    }
                }                       
            } //foreach
        } //ResetLayerControls


        //------------------------------------------------------------------------
        private async Task<bool> ReadDataAsync()
        {
            // Layer
            WinControl.SelectComboItem(cmbLayer, m_pOption.Layer, "");
            // Awaited first, because the saved field names can only be selected once the field
            // lists have been rebuilt for the chosen layer.
            await ResetLayerControls();
            // Fields
            WinControl.SelectComboItem(cmbIDFld, m_pOption.IDField, "");
            WinControl.SelectComboItem(cmbPorousnessFld, m_pOption.PorousnessField, "");
            WinControl.SelectComboItem(cmbCrestLevelFld, m_pOption.CrestLevelField, "");

            chkRemoveGIS.Checked = m_pOption.RemoveGIS;
            return true;
        } //ReadDataAsync

        //------------------------------------------------------------------------
        private bool SaveData()
        {
            // Layer
            m_pOption.Layer = cmbLayer.Text;
            m_pOption.IDField = cmbIDFld.Text;
            m_pOption.PorousnessField = cmbPorousnessFld.Text;
            m_pOption.CrestLevelField = cmbCrestLevelFld.Text;
            // The path is not looked up again here; it reflects the last ResetLayerControls call
            // that ran to completion.
            m_pOption.Path = m_selectedLayerPath;
            m_pOption.RemoveGIS = chkRemoveGIS.Checked;

            return true;
        } //SaveData

        private void ApplyResolvedLayerPath(string layerName, string resolvedPath)
        {
            // A non-blank path replaces the preserved pair, so a later failed lookup of the same
            // layer name can fall back to it.
            if (!string.IsNullOrWhiteSpace(resolvedPath))
            {
                m_preservedPathLayer = layerName;
                m_preservedLayerPath = resolvedPath;
            }

            m_selectedLayerPath = SelectPersistedLayerPath(
                layerName,
                resolvedPath,
                m_preservedPathLayer,
                m_preservedLayerPath);
        }

        internal static string SelectPersistedLayerPath(
            string layerName,
            string resolvedPath,
            string preservedLayerName,
            string preservedPath)
        {
            // Order matters: a blank name gives empty, a fresh path wins, and only then is the
            // preserved path used. For example, ("WallLine", "", "wallline", P) returns P, while
            // ("Other", "", "wallline", P) returns an empty string.
            if (string.IsNullOrWhiteSpace(layerName))
                return string.Empty;
            if (!string.IsNullOrWhiteSpace(resolvedPath))
                return resolvedPath;

            return string.Equals(layerName, preservedLayerName, StringComparison.OrdinalIgnoreCase)
                ? preservedPath ?? string.Empty
                : string.Empty;
        }

        private static Task<string> ResolveLayerPathAsync(FeatureLayer layer)
        {
            // Runs on the ArcGIS worker thread, where GetFeatureClass must be called. It tries the
            // layer's own path first, then the feature class's path, and any exception gives an
            // empty string.
            return QueuedTask.Run(() =>
            {
                string layerPath = TryReadPathValue(layer);
                if (!string.IsNullOrWhiteSpace(layerPath))
                    return layerPath;

                try
                {
                    using FeatureClass? featureClass = layer.GetFeatureClass();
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

        private static string TryReadPathValue(object source)
        {
            try
            {
                // A public parameterless GetPath is found by reflection, so any object can be
                // probed; a missing method gives null and so an empty string.
                MethodInfo? method = source.GetType().GetMethod("GetPath", Type.EmptyTypes);
                object? value = method?.Invoke(source, null);
                // A Uri yields its LocalPath, a string is returned as is, and any other value
                // falls back to ToString.
                return value switch
                {
                    Uri uri => uri.LocalPath,
                    string text => text,
                    null => string.Empty,
                    _ => value.ToString() ?? string.Empty
                };
            }
            catch
            {
                // Exceptions, including those thrown inside GetPath, give an empty path instead of
                // propagating.
                return string.Empty;
            }
        }

        //------------------------------------------------------------------------
        private void okButton_Click(object sender, System.EventArgs e)
        {
            // The form closes and m_bOK is set only after the save succeeds.
            if (SaveData())
            {
                m_bOK = true;
                this.Close();
            }
        } //end okButton_Click

        //------------------------------------------------------------------------
        private void button1_Click(object sender, System.EventArgs e)
        {
            // Closes without saving, so m_bOK stays false.
            this.Close();
        } //end button1_Click

        //------------------------------------------------------------------------
        private void frmWallLayer_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is enabled, so F1 reaches the form even while a child control has focus.
            if (e.KeyCode == Keys.F1)
                AssetModule.AssetModule.ShowHelp(this, 64);
        }

        //------------------------------------------------------------------------
        private async void cmbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            //
            if (m_bInit) return;
            //
            await ResetLayerControls();
        }

        //------------------------------------------------------------------------
        private async void btnCreateLayer_Click(object sender, EventArgs e)
        {
            // do nothing if layer exists
            if (cmbLayer.Items.Contains("LinearStructure"))
            {
                // Checks for the exact, case-sensitive item "LinearStructure" among the listed
                // names.
                ServiceModule.ShowMsg("This project already has a Linear Structure layer created.");
                return;
            }

            try
            {
                //try to create layer
                ArcGIS.Desktop.Mapping.FeatureLayer? pLayer = LayerWrapper.GetFeatureLayer("LinearStructure");
                bool bLayerCreated = false;
                // Runs on the worker thread, and creates a layer only when no layer named
                // "LinearStructure" was found in the map.
                await QueuedTask.Run(async () =>
                {
                    if (pLayer == null)
                    {
                        // With no project key nothing is created, pLayer stays null, and the
                        // failure message below is shown.
                        string sPath = CyneTra.Application.ProjectService.GetInstance().GetProjectKey();
                        if (string.IsNullOrEmpty(sPath))
                            return;
                        sPath += ".gdb";
                        // The geodatabase takes the active map's spatial reference.
                        if (!GISTools.Create2DWallLineGeodatabase(sPath, ArcGIS.Desktop.Mapping.MapView.Active.Map.SpatialReference))
                            return;
                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\" + "LinearStructure", "LinearStructure");
                        bLayerCreated = pLayer != null;
                    }
                });

                //update if not created
                if (pLayer == null || string.IsNullOrEmpty(pLayer.Name))
                {
                    // Also reached when the queued work returned early without creating a layer.
                    ServiceModule.ShowMsg("Could not create a Wall Line layer.");
                    return;
                }

                // add to combo
                cmbLayer.Items.Add(pLayer.Name);
                // Setting Text to a listed value selects that item, which raises
                // SelectedIndexChanged and refreshes the field lists for the new layer.
                cmbLayer.Text = pLayer.Name;

                // set default symbol
                await ApplyDefaultSymbol(pLayer.Name);
            }  // try
            catch (Exception ex)
            {
                // Any exception is shown to the user and not rethrown.
                ServiceModule.ShowMsg(ex.Message);
            }
        }

        //------------------------------------------------------------------------
        private void btnUpdateSymbol_Click(object sender, EventArgs e)
        {
            // Without a layer name there is nothing to restyle.
            if (string.IsNullOrEmpty(cmbLayer.Text)) return;
            ApplyDefaultSymbol(cmbLayer.Text);
        }

        //------------------------------------------------------------------------
        async Task ApplyDefaultSymbol(string sLayer)
        {
            await QueuedTask.Run(async () =>
            {
                var lyr = LayerWrapper.GetFeatureLayer(sLayer);
                // A layer name not found in the map leaves it unchanged.
                if (lyr == null)
                    return;
                // Grey RGB 120, 120, 120 with 100 as the fourth colour argument, a width of 4 and
                // a solid style.
                CIMLineSymbol? pSymbol = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(
                    120, 120, 120, 100), 4, ArcGIS.Desktop.Mapping.SimpleLineStyle.Solid);
                MappingTool.SetFeatureLayerSymbolAsync(lyr, pSymbol);
                // A hidden layer is made visible so the new symbol can be seen.
                if (!lyr.IsVisible) lyr.SetVisibility(true);
            });
        }

        //------------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // components is null when the designer added no components, hence the check.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //------------------------------------------------------------------------
        private void InitializeComponent()
        {
            this.okButton = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.btnCreateLayer = new System.Windows.Forms.Button();
            this.cmbIDFld = new System.Windows.Forms.ComboBox();
            this.lblHydrantIDFld = new System.Windows.Forms.Label();
            this.cmbLayer = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkRemoveGIS = new System.Windows.Forms.CheckBox();
            this.btnUpdateSymbol = new System.Windows.Forms.Button();
            this.cmbPorousnessFld = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbCrestLevelFld = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(420, 260);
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
            this.button1.Location = new System.Drawing.Point(19, 260);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 26;
            this.button1.Text = "&Cancel";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // btnCreateLayer
            // 
            this.btnCreateLayer.Location = new System.Drawing.Point(19, 168);
            this.btnCreateLayer.Name = "btnCreateLayer";
            this.btnCreateLayer.Size = new System.Drawing.Size(372, 34);
            this.btnCreateLayer.TabIndex = 63;
            this.btnCreateLayer.Text = "Create Linear Structure Layer";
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
            this.lblHydrantIDFld.Size = new System.Drawing.Size(124, 20);
            this.lblHydrantIDFld.TabIndex = 56;
            this.lblHydrantIDFld.Text = "Structure ID field:";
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
            this.label1.Size = new System.Drawing.Size(151, 20);
            this.label1.TabIndex = 56;
            this.label1.Text = "Linear Structure layer:";
            // 
            // chkRemoveGIS
            // 
            this.chkRemoveGIS.AutoSize = true;
            this.chkRemoveGIS.Location = new System.Drawing.Point(19, 208);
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
            // cmbPorousnessFld
            // 
            this.cmbPorousnessFld.FormattingEnabled = true;
            this.cmbPorousnessFld.Location = new System.Drawing.Point(211, 96);
            this.cmbPorousnessFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbPorousnessFld.Name = "cmbPorousnessFld";
            this.cmbPorousnessFld.Size = new System.Drawing.Size(180, 28);
            this.cmbPorousnessFld.TabIndex = 69;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 99);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(98, 20);
            this.label2.TabIndex = 68;
            this.label2.Text = "Porosity field:";
            // 
            // cmbCrestLevelFld
            // 
            this.cmbCrestLevelFld.FormattingEnabled = true;
            this.cmbCrestLevelFld.Location = new System.Drawing.Point(211, 132);
            this.cmbCrestLevelFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbCrestLevelFld.Name = "cmbCrestLevelFld";
            this.cmbCrestLevelFld.Size = new System.Drawing.Size(180, 28);
            this.cmbCrestLevelFld.TabIndex = 71;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(19, 135);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(114, 20);
            this.label3.TabIndex = 70;
            this.label3.Text = "Crest level field:";
            // 
            // frmWallLayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(536, 313);
            this.Controls.Add(this.cmbCrestLevelFld);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmbPorousnessFld);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnUpdateSymbol);
            this.Controls.Add(this.chkRemoveGIS);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cmbIDFld);
            this.Controls.Add(this.btnCreateLayer);
            this.Controls.Add(this.cmbLayer);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblHydrantIDFld);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmWallLayer";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Set Linear Structure Layer";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmWallLayer_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    } //end frmWallLayer
} //end CyneTra.ModelModule
