/*
 * Loads asset-register and demand-management settings into the controls of an options dialog, then
 * writes them back when OK is pressed. InitAsync must run before the form is shown: it fills the
 * layer combos from the active map, the asset-type list and the demand-category list, then
 * ReadDataAsync copies the stored settings into the controls. m_bInit stays set during that load
 * so the two SelectedIndexChanged handlers do not rerun work that ReadDataAsync does itself. The
 * Information tab edits the info table for the asset type picked in cmbAssetType, using the combo
 * index as the table index for ModelService.GetInfoTable.
 */
using ArcGIS.Core.Data;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    internal partial class DocWinPropertyOptions : Form
    {
        /// <summary>
        /// Settings object handed to InitAsync; ReadDataAsync reads from it and SaveData writes the
        /// control values back into it.
        /// </summary>
        AssetRegInfo m_pAssetRegInfo;
        DemandManagementInfo m_pDemandMgrInfo;

        /// <summary>
        /// Set from the start of InitAsync until the end of ReadDataAsync; while true, the
        /// asset-type and meter-layer change handlers return at once.
        /// </summary>
        bool m_bInit = false;
        /// <summary>
        /// Asset-type index to select after loading; -1 leaves the first entry selected.
        /// </summary>
        int m_nAssetType = -1;

        public DocWinPropertyOptions()
        {
            InitializeComponent();
        }
        public async Task<bool> InitAsync(
            int nAssetType,
            AssetRegInfo pAssetRegInfo,
            DemandManagementInfo pDemandMgrInfo)
        {
            m_bInit = true;
            m_nAssetType = nAssetType;

            m_pAssetRegInfo = pAssetRegInfo;

            m_pDemandMgrInfo = pDemandMgrInfo;

            PopulateSystemValveLayerCombo();
            PopulateCustomerLayerCombo();
            PopulateMeterLayerCombo();

            cmbAssetType.Items.Clear();
            // Enum values are added by name from Junction up to the last type inclusive, so a
            // combo index is the offset from Junction and serves as the info-table index.
            if (m_pAssetRegInfo.IsWater())
            {
                for (WaterAssetType eType = WaterAssetType.Junction; eType <= WaterAssetType.Pipe; eType++)
                {
                    cmbAssetType.Items.Add(eType.ToString());
                }
            }
            else
            {
                for (SewerAssetType eType = SewerAssetType.Junction; eType <= SewerAssetType.Raingage; eType++)
                {
                    cmbAssetType.Items.Add(eType.ToString());
                }
            }
            // The change handler fires here but returns early because m_bInit is set.
            cmbAssetType.SelectedIndex = 0;

            cmbDemandCats.Items.Clear();
            // Adds "0" through "10", eleven entries.
            for (int i = 0; i < 11; i++)
            {
                cmbDemandCats.Items.Add(i.ToString());
            }
            // ReadDataAsync only ever returns true, so this does too.
            return await ReadDataAsync();
        }
        private void PopulateMeterLayerCombo()
        {
            // With no active map view the combo is left as it was, not cleared.
            if (ArcGIS.Desktop.Mapping.MapView.Active == null) return;
            var pLayers = ArcGIS.Desktop.Mapping.MapView.Active.Map.GetLayersAsFlattenedList().OfType<ArcGIS.Desktop.Mapping.FeatureLayer>();

            cmbMeterLayer.Items.Clear();
            // Leading blank entry lets the user choose no meter layer; ResetMeterLayerControls
            // treats empty text as none.
            cmbMeterLayer.Items.Add("");

            foreach (var layer in pLayers)
            {
                if (layer.ShapeType != ArcGIS.Core.CIM.esriGeometryType.esriGeometryPoint) continue;

                cmbMeterLayer.Items.Add(layer.Name);

                // IndexOf > 0 needs "METER" after the first character: "Water Meters" matches at
                // 6, "Meters" gives 0 and does not. A later match overrides an earlier one, so the
                // last matching layer stays selected.
                if (layer.Name.ToUpper().IndexOf("METER") > 0)
                {
                    cmbMeterLayer.SelectedIndex = cmbMeterLayer.Items.Count - 1;
                }
            }
        }
        private void PopulateSystemValveLayerCombo()
        {
            if (ArcGIS.Desktop.Mapping.MapView.Active == null) return;
            var pLayers = ArcGIS.Desktop.Mapping.MapView.Active.Map.GetLayersAsFlattenedList().OfType<ArcGIS.Desktop.Mapping.FeatureLayer>();

            cmbSystemValve.Items.Clear();

            foreach (var layer in pLayers)
            {
                cmbSystemValve.Items.Add(layer.Name);

                // Exact names or a "SYSTEM VALVE"/"SYSTEMVALVE" substring not at the start select
                // the layer; the last match in map order wins.
                if (layer.Name.ToUpper() == "SYSTEM VALVES" || layer.Name.ToUpper() == "SYSTEMVALVES" || layer.Name.ToUpper().IndexOf("SYSTEM VALVE") > 0 ||
                    layer.Name.ToUpper().IndexOf("SYSTEMVALVE") > 0)

                {
                    cmbSystemValve.SelectedIndex = cmbSystemValve.Items.Count - 1;
                }
            }
        }
        private void PopulateCustomerLayerCombo()
        {
           if (ArcGIS.Desktop.Mapping.MapView.Active == null) return;
            var pLayers = ArcGIS.Desktop.Mapping.MapView.Active.Map.GetLayersAsFlattenedList().OfType<ArcGIS.Desktop.Mapping.FeatureLayer>();

            cmbCustomer.Items.Clear();

            foreach (var layer in pLayers)
            {
                cmbCustomer.Items.Add(layer.Name);

                // "SERVICECONNECTION" uses > -1 so it matches anywhere, even at the start, while
                // "CUSTOMER" must appear after the first character.
                if (layer.Name.ToUpper() == "METER" || layer.Name.ToUpper() == "METERS" || 
                    layer.Name.ToUpper().IndexOf("SERVICECONNECTION") > -1
                    || layer.Name.ToUpper().IndexOf("CUSTOMER") > 0)
                {
                    cmbCustomer.SelectedIndex = cmbCustomer.Items.Count - 1;
                }
            }
        }
        private async Task<bool> ReadDataAsync()
        {
            // PropertyVisible index 7 is neither read nor written by this form; the
            // index-to-checkbox mapping must match SaveData.
            chkGeometry.Checked = m_pAssetRegInfo.PropertyVisible[0];
            chkHydraulic.Checked = m_pAssetRegInfo.PropertyVisible[1];
            chkQuality.Checked = m_pAssetRegInfo.PropertyVisible[2];
            chkSystemSafety.Checked = m_pAssetRegInfo.PropertyVisible[3];
            chkResilence.Checked = m_pAssetRegInfo.PropertyVisible[4];
            chkOutput.Checked = m_pAssetRegInfo.PropertyVisible[5];
            chkSummary.Checked = m_pAssetRegInfo.PropertyVisible[6];
            chkMSX.Checked = m_pAssetRegInfo.PropertyVisible[8];
            chkSurge.Checked = m_pAssetRegInfo.PropertyVisible[9];

            chkInformationTable.Checked = m_pAssetRegInfo.InforTableEnable;

            // Setting Text shows the stored layer name even when it is not among the listed
            // layers.
            cmbSystemValve.Text = m_pAssetRegInfo.IsolationValveLayer;
            cmbCustomer.Text = m_pAssetRegInfo.IsolationCustomerLayer;
            txtDistance.Text = m_pAssetRegInfo.IsolationCustomerSearchDistance.ToString();

            // The meter layer must be selected and its fields loaded before the field combos are
            // set, or SelectComboItem would search empty lists; the change handler is suppressed
            // during load, so the reload is called explicitly.
            WinControl.SelectComboItem(cmbMeterLayer, m_pDemandMgrInfo.MeterLayer);
            await ResetMeterLayerControls();

            WinControl.SelectComboItem(cmbMeterJunctionIDFld, m_pDemandMgrInfo.MeterJunctionIDField);
            WinControl.SelectComboItem(cmbMeterPipeIDFld, m_pDemandMgrInfo.MeterPipeIDField);
            // Applying the requested type does not rebind the grid here because the handler is
            // suppressed; SetDataSource below does it.
            if (m_nAssetType >= 0)
            {
                cmbAssetType.SelectedIndex = m_nAssetType;
            }
            SetDataSource();

            // Setting Checked to an unchanged value raises no event, so the group's enabled state
            // is synced by hand.
            chkInformationTable_CheckedChanged(null, null);
            cmbDemandCats.Text = m_pAssetRegInfo.DemandCats.ToString();
            m_bInit = false;

            return true;
        }
        /// <summary>
        /// Binds the grid to the field list of the selected type's info table, falling back to
        /// index 0. When the table has no TableInfo one is created with seed fields; the flag
        /// passed is true only for a non-water network at index 0.
        /// </summary>
        private void SetDataSource()
        {
            int nSel = cmbAssetType.SelectedIndex;
            if (nSel < 0) nSel = 0;

            var pInfoTable = ModelService.GetInstance().GetInfoTable(nSel);
            if (pInfoTable == null) return;

            if (pInfoTable.TableInfo == null)
            {
                pInfoTable.TableInfo = new TableInfo();
                pInfoTable.TableInfo.AddSeadFields(m_pAssetRegInfo.IsWater() ? false : nSel == 0);
            }

            gridControl1.DataSource = pInfoTable.TableInfo.Fields;
            gridControl1.RefreshDataSource();
        }

        /// <summary>
        /// Meter settings are persisted at once through AssetService; no save call is made here for
        /// the asset settings, which are only updated in the object. Text that Str2Dbl or Str2Int
        /// cannot use gets the 0 fallback passed to them.
        /// </summary>
        private bool SaveData()
        {

            m_pAssetRegInfo.PropertyVisible[0] = chkGeometry.Checked;
            m_pAssetRegInfo.PropertyVisible[1] = chkHydraulic.Checked;
            m_pAssetRegInfo.PropertyVisible[2] = chkQuality.Checked;
            m_pAssetRegInfo.PropertyVisible[3] = chkSystemSafety.Checked;
            m_pAssetRegInfo.PropertyVisible[4] = chkResilence.Checked;
            m_pAssetRegInfo.PropertyVisible[5] = chkOutput.Checked;
            m_pAssetRegInfo.PropertyVisible[6] = chkSummary.Checked;
            m_pAssetRegInfo.PropertyVisible[8] = chkMSX.Checked;
            m_pAssetRegInfo.PropertyVisible[9] = chkSurge.Checked;

            m_pAssetRegInfo.InforTableEnable = chkInformationTable.Checked;


            m_pAssetRegInfo.IsolationValveLayer = cmbSystemValve.Text;
            m_pAssetRegInfo.IsolationCustomerLayer = cmbCustomer.Text;
            m_pAssetRegInfo.IsolationCustomerSearchDistance = StringHandling.Str2Dbl(txtDistance.Text, 0);

            m_pDemandMgrInfo.MeterLayer = cmbMeterLayer.Text;
            m_pDemandMgrInfo.MeterJunctionIDField = cmbMeterJunctionIDFld.Text;
            m_pDemandMgrInfo.MeterPipeIDField = cmbMeterPipeIDFld.Text;

            AssetService.GetInstance().SaveDemandManagementInfo(m_pDemandMgrInfo);

            m_pAssetRegInfo.DemandCats = StringHandling.Str2Int(cmbDemandCats.Text, 0);

            return true;
        }

        /// <summary>
        /// SaveData always returns true, so the form always closes after saving.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
                Close();
        }

        private async void cmbMeterLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            await ResetMeterLayerControls();
        }
        /// <summary>
        /// Both field combos are cleared first, so a blank or unfound layer leaves them empty. The
        /// layer is looked up by name and the first feature layer found is used; only string fields
        /// are listed, in both combos, after a blank entry.
        /// </summary>
        private async Task ResetMeterLayerControls()
        {
            cmbMeterJunctionIDFld.Items.Clear();
            cmbMeterPipeIDFld.Items.Clear();

            var sLayer = cmbMeterLayer.Text;
            if (String.IsNullOrEmpty(sLayer)) return;

            var pLayers = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sLayer, true).OfType<ArcGIS.Desktop.Mapping.FeatureLayer>();
            var layer = pLayers.OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().FirstOrDefault();

            if (layer == null) return;

            var oList = await LayerWrapper.GetFields(layer);

            cmbMeterJunctionIDFld.Items.Add("");
            cmbMeterPipeIDFld.Items.Add("");

            foreach (var fld in oList)
            {
                if (fld.FieldType == FieldType.String) cmbMeterJunctionIDFld.Items.Add(fld.Name);
                if (fld.FieldType == FieldType.String) cmbMeterPipeIDFld.Items.Add(fld.Name);
            }
        }

        /// <summary>
        /// Rebinds the grid to the newly selected type's info table.
        /// </summary>
        private void cmbAssetType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            SetDataSource();
        }

        /// <summary>
        /// Uses the AssetService's register object, not the one passed to InitAsync, for the water
        /// flag; the grid is refreshed after the modal dialog so a created field shows.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            var info = AssetService.GetInstance().AssetRegInfo;
            if (info == null) return;
            int nSel = cmbAssetType.SelectedIndex;

            if (nSel < 0) return;

            var pInfoTable = ModelService.GetInstance().GetInfoTable(nSel);
            if (pInfoTable == null) return;

            Utl.frmCreateNewField frm = new();
            if (!frm.Init(pInfoTable, info.IsWater(), nSel)) return;
            frm.ShowDialog(this);
            gridView1.RefreshData();
        }

        /// <summary>
        /// After confirmation the field is removed from the info table by name, then from the
        /// grid's list when the grid is bound to a List&lt;FieldInfo&gt;.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (gridView1.GetFocusedRow() == null) return;
            var oField = gridView1.GetFocusedRow() as FieldInfo;
            if (oField == null || String.IsNullOrEmpty(oField.Name)) return;
            var res = MessageBox.Show("Are you sure you want to delete the selected field and its data?",
                "Information Table",
                MessageBoxButtons.YesNo);
            if (res != DialogResult.Yes) return;

            int nSel = cmbAssetType.SelectedIndex;

            if (nSel < 0) return;

            var pInfoTable = ModelService.GetInstance().GetInfoTable(nSel);

            if (pInfoTable != null)
            {
                pInfoTable.RemoveField(oField.Name);
            }

            var fieldInfos = gridView1.DataSource as List<FieldInfo>;

            if (fieldInfos != null)
            {
                fieldInfos.Remove(oField);
                gridView1.RefreshData();
            }

        }

        /// <summary>
        /// Enabling the group box gates the whole field grid and its toolbar.
        /// </summary>
        private void chkInformationTable_CheckedChanged(object sender, EventArgs e)
        {
            groupInformation.Enabled = chkInformationTable.Checked;
        }
        /// <summary>
        /// bGIS picks the GIS import dialog, otherwise the table import dialog; both get the same
        /// table, water flag and type index, and the grid is refreshed after either closes.
        /// </summary>
        private void ImportData(bool bGIS)
        {
            var info = AssetService.GetInstance().AssetRegInfo;
            if (info == null) return;
            int nSel = cmbAssetType.SelectedIndex;

            if (nSel < 0) return;

            var pInfoTable = ModelService.GetInstance().GetInfoTable(nSel);
            if (pInfoTable == null) return;

            if (bGIS)
            {
                Utl.frmImportInforTableGIS frm = new();
                if (!frm.Init(pInfoTable, info.IsWater(), nSel)) return;
                frm.ShowDialog(this);
            }
            else
            {
                Utl.frmImportInforTable frm = new();
                if (!frm.Init(pInfoTable, info.IsWater(), nSel)) return;
                frm.ShowDialog(this);
            }

            gridView1.RefreshData();
        }
        /// <summary>
        /// Clicking the split button's main part does the same as the DBF menu item.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            ImportData(false);
        }

        /// <summary>
        /// Opens the data-table editor modally for the selected type's info table; nothing opens if
        /// the table or register object is missing or Init fails.
        /// </summary>
        private void btnTable_Click(object sender, EventArgs e)
        {
            var info = AssetService.GetInstance().AssetRegInfo;
            if (info == null) return;
            int nSel = cmbAssetType.SelectedIndex;

            if (nSel < 0) return;

            var pInfoTable = ModelService.GetInstance().GetInfoTable(nSel);
            if (pInfoTable == null) return;

            Utl.frmEditDataTable frm = new();
            if (!frm.Init(pInfoTable, nSel, null)) return;
            frm.ShowDialog(this);

        }

        private void mnuImportDBF_Click(object sender, EventArgs e)
        {
            ImportData(false);
        }

        private void mnuImportGIS_Click(object sender, EventArgs e)
        {
            ImportData(true);
        }
    }
}
