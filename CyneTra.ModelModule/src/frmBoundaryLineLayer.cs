/*
 * Edits a BoundaryLineLayer option object in a dialog, choosing a polyline layer from the active
 * map and, from that layer's fields, an ID field plus optional timeseries, level and rating-curve
 * fields. Init must run first: it stores the option, fills the layer list, then restores the saved
 * choices while m_bInit stops the layer-change handler from rebuilding the field lists. Changing
 * the layer afterwards refills the four field combos from the new layer's fields. OK copies the
 * selections back into the same option object and sets m_bOK. The dialog can also create a
 * BoundaryLine layer in the project geodatabase and apply a default line symbol.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.AssetModule;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.AquaView.Contracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Data;
using CyneTra.Application;

namespace CyneTra.ModelModule
{
    internal partial class frmBoundaryLineLayer : Form
    {
        public frmBoundaryLineLayer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The caller's option object, edited in place by SaveData, so the caller sees the changes
        /// through its own reference.
        /// </summary>
        private CyneTra.Core.Info.BoundaryLineLayer m_pOption;
        /// <summary>
        /// Set only after SaveData succeeds, so the caller can tell OK from Cancel or closing the
        /// window.
        /// </summary>
        public bool m_bOK = false;
        bool m_bInit = false;
        /// <summary>
        /// Returns false if either step fails. The flag is cleared at the end, after all awaited
        /// work, so later layer changes rebuild the field lists again.
        /// </summary>
        public async Task<bool> Init(CyneTra.Core.Info.BoundaryLineLayer pOption)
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
            // Without an active map view the layer combo stays as it was and Init still succeeds.
            if (ArcGIS.Desktop.Mapping.MapView.Active == null)
                return;
            var layers = ArcGIS.Desktop.Mapping.MapView.Active.Map.GetLayersAsFlattenedList().OfType<ArcGIS.Desktop.Mapping.FeatureLayer>();
            cmbLayer.Items.Clear();

            foreach (ArcGIS.Desktop.Mapping.FeatureLayer pLayer in layers)
            {
                if (pLayer.ShapeType != ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolyline) continue;
                cmbLayer.Items.Add(pLayer.Name);
                // Each matching name moves the selection, so the last match wins. For example,
                // with "Boundary" and then "MyBoundaryLine", the second is selected. The index
                // change fires during Init, where m_bInit suppresses the handler.
                if (pLayer.Name.ToUpper() == "Boundary".ToUpper() ||
                    pLayer.Name.ToUpper() == "BoundaryLine".ToUpper() ||
                    pLayer.Name.ToUpper().IndexOf("BoundaryLine".ToUpper()) >= 0)
                {
                    cmbLayer.SelectedIndex = cmbLayer.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// The combos are cleared before any checks, so an empty or missing layer leaves them empty
        /// rather than showing the previous layer's fields.
        /// </summary>
        private async Task ResetLayerControls()
        {
            cmbIDFld.Items.Clear();
            cmbTSFld.Items.Clear();
             cmbLevelFld.Items.Clear();
            cmbRCFld.Items.Clear();

            string sLayer = cmbLayer.Text;
            if (String.IsNullOrEmpty(sLayer)) return;

            ArcGIS.Desktop.Mapping.FeatureLayer pLayer = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sLayer, true).OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().FirstOrDefault();
            if (pLayer == null) return;
            List<string> oAssetField = new List<string>();

            var oList = await LayerWrapper.GetFields(pLayer);

            // The blank first entry lets an optional field be left unset.
            cmbIDFld.Items.Add("");
            cmbTSFld.Items.Add("");
            cmbLevelFld.Items.Add("");
            cmbRCFld.Items.Add("");

            foreach (Field fld in oList)
            {
                // Text fields can serve as ID, timeseries or rating-curve fields, and numeric
                // fields only as level fields. Other field types are skipped.
                if (fld.FieldType == ArcGIS.Core.Data.FieldType.String)
                {
                    cmbIDFld.Items.Add(fld.Name);
                    cmbTSFld.Items.Add(fld.Name);
                    cmbRCFld.Items.Add(fld.Name);
                    // This is an exact, case-sensitive match, so "Id" is not preselected.
                    if (fld.Name == "ID")
                    {
                        cmbIDFld.SelectedIndex = cmbIDFld.Items.Count - 1;
                    }
                    continue;
                }
                if (fld.FieldType == ArcGIS.Core.Data.FieldType.Integer ||
                    fld.FieldType == ArcGIS.Core.Data.FieldType.Double || 
                    fld.FieldType == ArcGIS.Core.Data.FieldType.Single)
                {
                    cmbLevelFld.Items.Add(fld.Name);
                    continue;
                }
            }
        }

        /// <summary>
        /// The saved layer must be selected before the field lists are rebuilt, and the saved
        /// fields after that, because ResetLayerControls clears the field combos.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            CyneTra.AssetModule.WinControl.SelectComboItem(cmbLayer, m_pOption.Layer, "");
            await ResetLayerControls();
            CyneTra.AssetModule.WinControl.SelectComboItem(cmbIDFld, m_pOption.IDField, "");
            CyneTra.AssetModule.WinControl.SelectComboItem(cmbTSFld, m_pOption.TSField, "");
            CyneTra.AssetModule.WinControl.SelectComboItem(cmbLevelFld, m_pOption.LevelField, "");
            CyneTra.AssetModule.WinControl.SelectComboItem(cmbRCFld, m_pOption.RCField, "");

            chkRemoveGIS.Checked = m_pOption.RemoveGIS;

            return true;
        }

        /// <summary>
        /// The combo texts are stored as shown, so a blank entry saves an empty field name.
        /// </summary>
        private bool SaveData()
        {
            m_pOption.Layer = cmbLayer.Text;
            m_pOption.IDField = cmbIDFld.Text;
            m_pOption.TSField = cmbTSFld.Text;
            m_pOption.LevelField = cmbLevelFld.Text;
            m_pOption.RCField = cmbRCFld.Text;
            m_pOption.RemoveGIS = chkRemoveGIS.Checked;
            return true;
        }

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


        /// <summary>
        /// The form's KeyPreview lets F1 reach this handler whichever control has focus.
        /// </summary>
        private void frmFireflowOption_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
                AssetModule.AssetModule.ShowHelp(this, 64);
        }

        /// <summary>
        /// Skipped during Init so ReadDataAsync controls when the fields are loaded.
        /// </summary>
        private async void cmbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            await ResetLayerControls();
        }

        private async void btnCreateLayer_Click(object sender, EventArgs e)
        {
            // Only the exact name "BoundaryLine" already in the list blocks creation.
            if (this.cmbLayer.Items.Contains("BoundaryLine"))
            {
                ServiceModule.ShowMsg("This project already has a Boundary Line layer created.", MessageCategory.Error);
                return;
            }

            try
            {
                // A layer with that name that exists in the map but is not listed is reused and
                // only gets added to the list and symbolised.
                ArcGIS.Desktop.Mapping.FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("BoundaryLine");

                bool bLayerCreated = false;
                await QueuedTask.Run(async () =>
                {
                    if (pLayer == null)
                    {
                        string sPath = ProjectService.GetInstance().GetProjectKey();
                        if (String.IsNullOrEmpty(sPath)) return;
                        // The geodatabase path is the project key plus ".gdb", so key "Proj" gives
                        // "Proj.gdb", and the feature class is created inside it.
                        sPath += ".gdb";

                        if (!GISTools.Create2DBoundaryLineGeodatabase(sPath, MapView.Active.Map.SpatialReference))
                        {
                            return;
                        }
                        pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\BoundaryLine", "BoundaryLine");
                        bLayerCreated = (pLayer != null);
                    }
                });

                // Each early return inside the queued task leaves pLayer null, so this one check
                // reports all creation failures.
                if (pLayer == null || string.IsNullOrEmpty(pLayer.Name))
                {
                    ServiceModule.ShowMsg("Could not create a Boundary Line layer.", MessageCategory.Error);
                    return;
                }
                this.cmbLayer.Items.Add(pLayer.Name);
                this.cmbLayer.Text = pLayer.Name;
                await ApplyDefaultSymbol(pLayer.Name);
            }
            catch(Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        private void btnUpdateSymbol_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(this.cmbLayer.Text)) return;
            ApplyDefaultSymbol(this.cmbLayer.Text);
        }

        /// <summary>
        /// Layer lookups and symbol changes run on QueuedTask, which ArcGIS Pro requires for map
        /// calls. The symbol is a solid line of width 4 in RGB(230, 153, 115), and a hidden layer
        /// is made visible.
        /// </summary>
        private async Task ApplyDefaultSymbol(string sLayer)
        {
            await QueuedTask.Run(async () =>
            {
                FeatureLayer lyr = LayerWrapper.GetFeatureLayer(sLayer);
                if (lyr == null) return;
                CIMLineSymbol pSymbol = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(230, 153, 115), 4d, SimpleLineStyle.Solid);
                MappingTool.SetFeatureLayerSymbolAsync(lyr, pSymbol);
                if (!lyr.IsVisible) lyr.SetVisibility(true);
            });
        }
    }
}
