/*
 * Imports fire flow demand values from a feature layer or standalone table in the active map into
 * the FireflowRecords list of the zone info passed to InitAsync. InitAsync stores that zone info,
 * checks that asset registry info exists and sets the source type radio buttons, whose
 * CheckedChanged handlers refill the datasource list. Picking a datasource refills the ID and
 * demand field lists. Import reads every source row and updates or adds one record per asset ID,
 * then leaves the outcome in m_bImport for the caller. InitAsync has to run before Import, since
 * the import writes through m_pFFZoneInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using ArcGIS.Core.Data;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

using CyneTra.Core.Water;
using CyneTra.Core.Utl;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Application;
using AssetModule = CyneTra.AssetModule.AssetModule;
using LayerWrapper = CyneTra.AssetModule.LayerWrapper;

namespace CyneTra.ModelModule
{
    partial class frmFireflowImport : Form
    {
        /// <summary>
        /// Zone info whose FireflowRecords list receives the imported demands. It is set by
        /// InitAsync and the records are changed in place.
        /// </summary>
        FireflowZoneInfo m_pFFZoneInfo = null;
        /// <summary>
        /// Outcome the caller reads after the dialog closes. It is true when ImportGISDataAsync
        /// reached its end, even if no rows were accepted.
        /// </summary>
        public bool m_bImport = false;

        // Whether the asset registry is a water network.
        bool m_bIsWater = true;

        /// <summary>
        /// Constructor.
        /// </summary>
        public frmFireflowImport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Start the form.
        /// </summary>
        /// <param name="pFFZoneInfo"></param>
        /// <returns></returns>
        public async Task<bool> InitAsync(FireflowZoneInfo pFFZoneInfo)
        {
            // Reset so a reused form reports false until a new import completes.
            m_bImport = false;
            m_pFFZoneInfo = pFFZoneInfo;

            // InitControl fails only when there is no asset registry info, and then no data is
            // read.
            if (!this.InitControl())
                return false;

            return await this.ReadDataAsync();
        }

        /// <summary>
        /// Initialize controls.
        /// </summary>
        /// <returns></returns>
        bool InitControl()
        {
            AssetRegInfo info = AssetService.GetInstance().AssetRegInfo;
            if (info == null)
                return false;

            m_bIsWater = info.IsWater();
            // Checking this button fires optFeatureLayer_CheckedChanged, which fills the
            // datasource list with layer names.
            optFeatureLayer.Checked = true;

            return true;
        }

        /// <summary>
        /// Read data to the form.
        /// </summary>
        /// <returns></returns>
        async Task<bool> ReadDataAsync()
        {
            // Switching to Table fires the CheckedChanged handlers again, so the form opens
            // listing tables. Those handlers blank cmbTable.Text, so ResetFieldsCombo returns at
            // once here and the field lists stay empty until a datasource is picked.
            this.optTable.Checked = true;
            await this.ResetFieldsCombo();
            return true;
        }

        /// <summary>
        /// Save data.
        /// </summary>
        bool SaveData()
        {
            // Returns true, so btnImport_Click always goes on to the import.
            return true;
        }

        /// <summary>
        /// Reset the combox of datasource.
        /// </summary>
        void ResetDatasourceCombox()
        {
            string[] layers = null;

            if (this.optFeatureLayer.Checked)
                layers = LayerWrapper.GetLayerList().ToArray();
            else
                layers = LayerWrapper.GetTableList().ToArray();


            // The text is blanked as well as the items, so a name left over from the other source
            // type is not kept.
            this.cmbTable.Items.Clear();
            this.cmbTable.Text = "";

            if (layers == null)
                return;

            foreach (string sLayer in layers)
            {
                this.cmbTable.Items.Add(sLayer);
            }
        }

        /// <summary>
        /// Reset the combox list of fields.
        /// </summary>
        async Task ResetFieldsCombo()
        {
            // Reads Text because cmbTable is editable, but the field lists are refreshed only from
            // SelectedIndexChanged, not from typing.
            string sLayer = this.cmbTable.Text;
            if (String.IsNullOrEmpty(sLayer))
                return;

            String[] sFields = null;

            if (this.optFeatureLayer.Checked)
            {
                // The first feature layer with this name is used, searching inside group layers
                // too.
                FeatureLayer? layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();

                if (layer != null)
                    sFields = await LayerWrapper.GetGISFieldArray(layer);
            }
            else
            {
                StandaloneTable? tabale = MapView.Active.Map.FindStandaloneTables(sLayer).FirstOrDefault();
                if (tabale != null)
                    sFields = await LayerWrapper.GetGISFieldArray(tabale);
            }

            // Both lists are cleared before filling, and each gets the same full field list.
            cmbIDField.Items.Clear();
            cmbDemandFld.Items.Clear();

            if (sFields == null)
                return;

            foreach (string sFld in sFields)
            {
                cmbIDField.Items.Add(sFld);
                cmbDemandFld.Items.Add(sFld);
            }
        }

        private void optFeatureLayer_CheckedChanged(object sender, EventArgs e)
        {
            this.ResetDatasourceCombox();
        }

        private void optTable_CheckedChanged(object sender, EventArgs e)
        {
            this.ResetDatasourceCombox();
        }

        /// <summary>
        /// Runs as async void, so every exception is caught here and shown, and the wait cursor is
        /// restored after the try/catch.
        /// </summary>
        private async void btnImport_Click(object sender, EventArgs e)
        {
            if (!this.SaveData())
                return;

            this.UseWaitCursor = true;
            try
            {
                // 0 means feature layer and 1 means table, matching the check in
                // ImportGISDataAsync.
                int nDSType = 1;

                if (this.optFeatureLayer.Checked)
                    nDSType = 0;

                string sTable = this.cmbTable.Text;
                string sIDField = this.cmbIDField.Text;
                string sDemandFld = this.cmbDemandFld.Text;

                bool bImported = await this.ImportGISDataAsync(nDSType, sTable, sIDField, sDemandFld);

                m_bImport = bImported;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                m_bImport = false;
            }
            this.UseWaitCursor = false;
        }

        private void cmbTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The task is discarded and not awaited, so its exceptions are not observed here.
            _ = this.ResetFieldsCombo();
        }

        /// <summary>
        /// Import GIS data.
        /// </summary>
        /// <returns></returns>
        async Task<bool> ImportGISDataAsync(int nDatasourceType, string sTable, string sIDField, string sFFDemandFld)
        {
            // Get the water model.
            ModelService modelService = ModelService.GetInstance();
            // The import is refused unless the model holds at least one junction.
            WaterModelInfo pWaterModelInfo = modelService.ModelInfo;

            if (pWaterModelInfo == null || pWaterModelInfo.Junctions == null ||
                pWaterModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("Junction digital twin data is empty.", MessageCategory.Error);
                return false;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            if (String.IsNullOrEmpty(sTable))
            {
                ServiceModule.ShowMsg("Datasource is empty.", MessageCategory.Error);
                return false;
            }

            if (String.IsNullOrEmpty(sIDField))
            {
                ServiceModule.ShowMsg("ID field is empty.", MessageCategory.Error);
                return false;
            }

            if (String.IsNullOrEmpty(sFFDemandFld))
            {
                ServiceModule.ShowMsg("Fire Flow Demand field is empty.", MessageCategory.Error);
                return false;
            }

            // Open the junction asset layer.
            FeatureLayer? pAssetLayer = AssetModule.AssetModule.GetAssetLayer((int)WaterAssetType.Junction);
            // The junction asset layer and its feature class must both resolve, or the import
            // stops with a message.
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find junction layer.", MessageCategory.Error);
                return false;
            }
            FeatureClass? pFeatureClass = await LayerWrapper.GetFeatureClass(pAssetLayer);
            if (pFeatureClass == null)
            {
                ServiceModule.ShowMsg("The junction layer is invalid.", MessageCategory.Error);
                return false;
            }

            RowCursor? pGISCursor = null;

            if (nDatasourceType == 0)
            {
                FeatureLayer? layer = MapView.Active.Map.FindLayers(sTable, true).OfType<FeatureLayer>().FirstOrDefault();
                if (layer != null)
                    pGISCursor = await LayerWrapper.Search(layer);
            }
            else 
            {
                StandaloneTable? table = MapView.Active.Map.FindStandaloneTables(sTable).FirstOrDefault();
                if (table != null)
                    pGISCursor = await LayerWrapper.Search(table);
            }


            // The cursor is null when no layer or table with that name is in the active map, or
            // when the search returned none.
            if (pGISCursor == null)
            {
                ServiceModule.ShowMsg("Could not locate source GIS data.", MessageCategory.Error);
                return false;
            }

            // A negative index means the field is not in the cursor's fields.
            int nIDFieldIndex = await LayerWrapper.FindFieldAsync(pGISCursor, sIDField);
            if (nIDFieldIndex < 0)
            {
                ServiceModule.ShowMsg("Could not locate ID field " + sIDField + " in the datasource.", MessageCategory.Error);
                return false;
            }

            int nDmdFieldIndex = await LayerWrapper.FindFieldAsync(pGISCursor, sFFDemandFld);
            if (nDmdFieldIndex < 0)
            {
                ServiceModule.ShowMsg("Could not locate fire flow demand field " + sFFDemandFld + " in the datasource.", MessageCategory.Error);
                return false;
            }

            // Fire flow records.
            if (m_pFFZoneInfo.FireflowRecords == null)
                m_pFFZoneInfo.FireflowRecords = new List<FireflowRecord>();

            // Existing records are kept, so a repeat import updates matching asset IDs and appends
            // new ones.
            List<FireflowRecord> pFFDemands = m_pFFZoneInfo.FireflowRecords;

            // Total features.
            int nTotal = 0;
            // The cursor is read inside QueuedTask.Run, ArcGIS Pro's worker thread for data
            // access. nTotal is captured by the lambda and read after it completes.
            await QueuedTask.Run(async () =>
            {
                while (pGISCursor.MoveNext())
                {
                    Row row = pGISCursor.Current;

                    // Read the asset ID.
                    String sAssetID = StringHandling.DBObj2Str(row[nIDFieldIndex]);
                    // Rows with an empty asset ID are skipped with no message.
                    if (String.IsNullOrEmpty(sAssetID))
                        continue;

                    float rDemand = 0;

                    // The value is read as a double and narrowed to float. A demand of 0 or below
                    // shows a message for that row, and no record is created or changed for it.
                    rDemand = (float)StringHandling.DBObj2Dbl(row[nDmdFieldIndex]);
                    if (rDemand <= 0)
                    {
                        ServiceModule.ShowMsg("Record " + sAssetID + "'s fire flow demand is 0 or less than 0.", MessageCategory.Error);
                        continue;
                    }

                    // Find Asset in the list
                    FireflowRecord? pDmd = pFFDemands.FirstOrDefault(p => p.AssetId == sAssetID);
                    if (pDmd == null)
                    {
                        pDmd = new FireflowRecord();
                        pDmd.AssetId = sAssetID;
                        pFFDemands.Add(pDmd);
                    }

                    pDmd.Demand = rDemand;
                    nTotal++;
                }
            });

            // The count is of accepted rows, duplicates included, and it is shown under
            // MessageCategory.Error.
            ServiceModule.ShowMsg("Total imported assets: " + nTotal.ToString(), MessageCategory.Error);
 
            // Returns true even when nTotal is 0, so m_bImport is then true.
            return true;
        }
    }
}
