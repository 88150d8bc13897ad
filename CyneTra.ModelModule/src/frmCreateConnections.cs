/*
 * A modal dialog for picking a point layer of meters and the string field that holds each meter's
 * pipe or junction ID, which then saves those choices to the demand management settings. InitAsync
 * must run after construction: it fills the layer list, restores the saved layer and field names,
 * and only then clears m_bInit so user changes rebuild the field lists. The Create button writes
 * the combo texts back through AssetService and closes the form. The two radio buttons switch
 * which field combo is shown, since both combos sit at the same spot.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using MaxRev.Gdal.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    internal partial class frmCreateConnections : System.Windows.Forms.Form
    {
        /// <summary>
        /// True while InitAsync restores saved values, so cmbMeterLayer_SelectedIndexChanged does
        /// not rebuild the field lists in the middle of that restore.
        /// </summary>
        private bool m_bInit = false;
        private AssetRegInfo m_pAssetRegInfo;
        private DemandManagementInfo m_pDemandMgrInfo;

        public frmCreateConnections()
        {
            InitializeComponent();
        }

        public async System.Threading.Tasks.Task<bool> InitAsync(AssetRegInfo pAssetRegInfo, DemandManagementInfo pDemandMgrInfo)
        {
            m_bInit = true;
            m_pAssetRegInfo = pAssetRegInfo;
            m_pDemandMgrInfo = pDemandMgrInfo;

            PopulateMeterLayerCombo();

            return await ReadDataAsync();
        }

        private void PopulateMeterLayerCombo()
        {
            // With no active map view the layer combo is left unfilled.
            if (MapView.Active is null) return;

            var m_layers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

            this.cmbMeterLayer.Items.Clear();
            // The blank first entry stands for no layer, and ResetMeterLayerControls stops early
            // on it.
            this.cmbMeterLayer.Items.Add("");

            foreach (FeatureLayer pLayer in m_layers)
            {
                if (pLayer.ShapeType != ArcGIS.Core.CIM.esriGeometryType.esriGeometryPoint) continue;

                this.cmbMeterLayer.Items.Add(pLayer.Name);
                // Each name match overwrites the selection, so the last one wins; with point
                // layers "Meters", "WaterMeter" the second, at index 2, is selected.
                if (pLayer.Name.ToUpper().IndexOf("METER") >= 0)
                {
                    this.cmbMeterLayer.SelectedIndex = (this.cmbMeterLayer.Items.Count - 1);
                }
            }
        }

        private async System.Threading.Tasks.Task<bool> ReadDataAsync()
        {
            WinControl.SelectComboItem(this.cmbMeterLayer, m_pDemandMgrInfo.MeterLayer, "");

            // The field combos are rebuilt for the restored layer before their saved values are
            // selected.
            await ResetMeterLayerControls();

            WinControl.SelectComboItem(this.cmbMeterJunctionIDFld, m_pDemandMgrInfo.MeterJunctionIDField, "");
            WinControl.SelectComboItem(this.cmbMeterPipeIDFld, m_pDemandMgrInfo.MeterPipeIDField, "");

            m_bInit = false;

            return true;
        }

        private bool SaveData()
        {
            // Saves the text shown, so a blank selection is stored as an empty string. Both field
            // names are saved whichever radio button is checked.
            m_pDemandMgrInfo.MeterLayer = this.cmbMeterLayer.Text;
            m_pDemandMgrInfo.MeterJunctionIDField = this.cmbMeterJunctionIDFld.Text;
            m_pDemandMgrInfo.MeterPipeIDField = this.cmbMeterPipeIDFld.Text;

            AssetService.GetInstance().SaveDemandManagementInfo(m_pDemandMgrInfo);
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // SaveData always returns true, so Create always closes the dialog.
            if (SaveData())
            {
                this.Close();
            }
        }

        private async void cmbMeterLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;

            await ResetMeterLayerControls();
        }

        private async System.Threading.Tasks.Task ResetMeterLayerControls()
        {
            cmbMeterJunctionIDFld.Items.Clear();
            cmbMeterPipeIDFld.Items.Clear();

            var sLayer = this.cmbMeterLayer.Text;
            if (string.IsNullOrEmpty(sLayer)) return;

            // Uses the first feature layer whose name matches the combo text.
            var layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (layer is null) return;

            var oList = await LayerWrapper.GetFields(layer);
            cmbMeterJunctionIDFld.Items.Add("");
            cmbMeterPipeIDFld.Items.Add("");
            foreach (var fld in oList)
            {
                // Only string fields are offered, and both combos get the same list.
                if (fld.FieldType == FieldType.String) cmbMeterJunctionIDFld.Items.Add(fld.Name);
                if (fld.FieldType == FieldType.String) cmbMeterPipeIDFld.Items.Add(fld.Name);
            }
        }

        private void ControlStatus()
        {
            // The designer checks neither option, so until one is chosen both field combos are
            // hidden.
            lblAssetIDFld.Text = optPipe.Checked ? "Pipe ID field:" : "Junction ID field:";
            cmbMeterPipeIDFld.Visible = optPipe.Checked;
            cmbMeterJunctionIDFld.Visible = optJunction.Checked;
        }

        private void optPipe_CheckedChanged(object sender, EventArgs e)
        {
            ControlStatus();
        }

        private void optJunction_CheckedChanged(object sender, EventArgs e)
        {
            ControlStatus();
        }
    }
}
