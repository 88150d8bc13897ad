/*
 * Lets the user pair properties of an in-memory list of records with fields of an ArcGIS Pro
 * feature layer, then writes the mapped values into the layer rows whose ID matches a record's ID.
 * Init loads the layer's field names into the list box, loads the record type's simple property
 * names as ListView rows, and restores a saved mapping. The Add, Remove, Auto Map and Clear
 * buttons move GIS field names between the list box and the ListView's second column. Export
 * stores the mapping and the selection flag in the shared settings object, then runs the export on
 * a progress form's background worker, which walks a cursor over the layer or its selection and
 * stores each matched row.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Utl
{
    public partial class frmExportToAssetLayer : Form
    {
        #region attributes 

        /// <summary>
        /// Source records, read only through reflection. PopulateDatasourceList accepts them only
        /// as a List&lt;T&gt;, and GetDataDictionary enumerates them.
        /// </summary>
        Object m_pDataList = null;
        /// <summary>
        /// Name of the record property holding each record's ID. It is left out of the mapping rows
        /// and supplies the keys of GetDataDictionary.
        /// </summary>
        string m_sIDField = "AssetId";
        /// <summary>
        /// Name of the layer field compared against record IDs. It is left out of the GIS field
        /// list so it cannot be mapped.
        /// </summary>
        string m_sGISIDField = "AssetID";

        /// <summary>
        /// Settings object passed in by the caller. SaveData writes the mapping and selection flag
        /// into it, and the export reads them back from it.
        /// </summary>
        GISExportSettings m_pSettings = null;

        FeatureLayer m_pFeatureLayer = null;
        public bool m_bOK = false;

        #endregion

        #region constructors

        public frmExportToAssetLayer()
        {
            InitializeComponent();
        }
        #endregion

        #region private methods

        /// <summary>
        /// Indexes records by the string form of their ID property, so an AssetId of 42 becomes key
        /// "42". Records without the property, or with a null value, are skipped. A later record
        /// with the same ID replaces the earlier one. Returns null when the data is not enumerable.
        /// </summary>
        private Dictionary<string, object> GetDataDictionary()
        {
            var arr = m_pDataList as System.Collections.IEnumerable;
            if (arr != null) 
            {
                Dictionary<string, object> vResult = new Dictionary<string, object>();
                foreach (var item in arr)
                {
                    Type type = item.GetType();
                    PropertyInfo? pInfo = type.GetProperty(m_sIDField);
                    if (pInfo == null) continue;
                    object value = pInfo.GetValue(item);
                    if (value == null) continue;
                    string sAssetID = value.ToString();
                    vResult[sAssetID] = item;
                }

                return vResult;
            }

            return null;
        }

        #endregion

        #region public methods

        /// <summary>
        /// The order matters: ResetFieldCombo must fill the GIS field list and
        /// PopulateDatasourceList must create the rows before ReadDataAsync restores the mapping,
        /// because ReadMapping moves names from that list into those rows. Returns false for a null
        /// layer or for source data that is not a List&lt;T&gt;.
        /// </summary>
        public async Task<bool> Init(Object pDataList,string sIDField,FeatureLayer pFeatureLayer,string sGISIDField,GISExportSettings pSettings)
        {
            m_pDataList = pDataList;
            m_sIDField = sIDField;
            m_sGISIDField = sGISIDField;
            m_pSettings = pSettings;
            m_pFeatureLayer = pFeatureLayer;
            m_bOK = false;
            if (m_pFeatureLayer == null) return false;

            await ResetFieldCombo();
            if(!PopulateDatasourceList()) return false;

            return await ReadDataAsync();
        }     
        /// <summary>
        /// Refuses to save when no row has a GIS field assigned. The selection flag is stored as
        /// true only if the checkbox was enabled, which ResetFieldCombo allows only when the layer
        /// had a selection as the form opened.
        /// </summary>
        private bool SaveData()
        {
            Dictionary<string, string> vFieldMapping = GetFieldMapping(lstFieldMapping);
            if (vFieldMapping == null || vFieldMapping.Count < 1) 
            { 
                ServiceModule.ShowMsg("Field mapping is empty.", MessageCategory.Information, null);
                return false;
            }

            m_pSettings.FieldMappings = GetFieldMapping(lstFieldMapping);
            m_pSettings.ApplySelection = chkSelection.Enabled && chkSelection.Checked;

            return true;
        }

        private async Task<bool> ReadDataAsync() 
        {
            txtDescription.Text = "Name:\t" + m_pFeatureLayer.Name;
            txtDescription.Text += Environment.NewLine + "ID Field:\t" + m_sIDField;
            ReadMapping(lstGISField, lstFieldMapping, m_pSettings.FieldMappings);
            // The saved flag is copied into the checkbox even when the checkbox is disabled, but
            // SaveData ignores the flag in that case.
            chkSelection.Checked = m_pSettings.ApplySelection;

            return true;
        }

        /// <summary>
        /// Builds source-field to GIS-field pairs from the rows, where column 0 is the record
        /// property and column 1 the assigned layer field. Rows without a second column, or with
        /// empty text, are left out. Returns null when the ListView has no rows.
        /// </summary>
        private Dictionary<string, string> GetFieldMapping(ListView lstMapping)
        {
            if (lstMapping.Items == null || lstMapping.Items.Count < 1) return null;
            Dictionary<string, string> vResult = new Dictionary<string, string>();
            foreach (ListViewItem item in lstMapping.Items) 
            { 
                string sSourceField = item.Text;
                if (string.IsNullOrEmpty(sSourceField)) continue;
                if (item.SubItems.Count < 2) continue;
                string sGISField = item.SubItems[1].Text;
                if(string.IsNullOrEmpty(sGISField)) continue;
                vResult.Add(sSourceField, sGISField);
            }

            return vResult;
        }

        /// <summary>
        /// Reverses GetFieldMapping. It first returns every assigned name to the list box. Then
        /// each listed GIS field that appears as a mapping value moves into the row named by that
        /// value's key, matched ignoring case. If several keys share the value, only the first key
        /// found gets it. Names with no matching row stay in the list box.
        /// </summary>
        private void ReadMapping(ListBox lstSource, ListView lstTarget,Dictionary<string,string> pMappings)
        {
            ClearMapping(lstSource, lstTarget);
            if (pMappings == null || pMappings.Count < 1) return;
            if (lstSource.Items == null || lstSource.Items.Count < 1) return;

            int n = lstSource.Items.Count;
            // Walking backwards lets RemoveAt(i) drop the current entry without shifting the
            // entries still to be visited.
            for (int i = n - 1; i >= 0; i--) 
            {
                object item = lstSource.Items[i];
                if (item == null) continue;
                string sSourceField = item.ToString();
                if (string.IsNullOrEmpty(sSourceField)) continue;
                if (!pMappings.ContainsValue(sSourceField)) continue;
                string sGISField = pMappings.FirstOrDefault(p => p.Value == sSourceField).Key;
                ListViewItem itemTarget = GetTargetItem(lstTarget, sGISField);
                if (itemTarget == null) continue;
                lstSource.Items.RemoveAt(i);
                itemTarget.SubItems.Add(sSourceField);
            }
        }

        /// <summary>
        /// Finds the row whose first column equals sField ignoring case, so "assetname" matches
        /// "AssetName". Returns null if no row matches.
        /// </summary>
        private ListViewItem GetTargetItem(ListView lstTarget,string sField) 
        {
            foreach (ListViewItem item in lstTarget.Items) 
            {
                string sItemField = item.SubItems[0].Text;
                if (string.IsNullOrEmpty(sItemField)) continue;
                if (sItemField.ToUpper() == sField.ToUpper()) 
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Rebuilds the ListView with one row per public instance property of the list's element
        /// type whose type is primitive or string, skipping the ID property. Decimal, DateTime and
        /// nullable numeric types are not primitive, so they get no row. Returns false for null
        /// data or for anything other than a List&lt;T&gt;.
        /// </summary>
        private bool PopulateDatasourceList() 
        {
            lstFieldMapping.Columns.Clear();
            lstFieldMapping.Columns.Add("Source Data Fields");
            lstFieldMapping.Columns.Add("GIS Fields");
            // The columns take 40% and 50% of the control width, which is 139 and 174 pixels for
            // the designed width of 348.
            lstFieldMapping.Columns[0].Width = this.lstFieldMapping.Width * 4 / 10;
            lstFieldMapping.Columns[1].Width = this.lstFieldMapping.Width * 5 / 10;

            lstFieldMapping.MultiSelect = false;
            lstFieldMapping.Items.Clear();
            if (m_pDataList == null) return false;

            var arr = m_pDataList as System.Collections.IEnumerable;
            if (arr == null) return false;


            var type = m_pDataList.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type genericArgument = type.GetGenericArguments()[0];
                var props = genericArgument.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                   .Where(p => p.PropertyType.IsPrimitive || p.PropertyType == typeof(string))
                                   .Select(p => p.Name)
                                   .ToList();
                foreach (string sField in props) 
                {
                    if (sField == m_sIDField) continue;
                    lstFieldMapping.Items.Add(sField);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The mapping is saved first so the worker reads the current settings. The progress form
        /// is shown modeless, and the export handler is attached to its background worker.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;

            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Export Status");
            frmCreateProgressStatus pFrm = new frmCreateProgressStatus();
            pFrm.BackgroundWorker.DoWork += DoWorkExport;
            if (!pFrm.Init(pStatusInfo, true)) return;

            ModelService.GetInstance().ProgressStatusInfo = pStatusInfo;
            pFrm.Show();
        }

        /// <summary>
        /// Publishes the worker and its event arguments through the progress form's shared status
        /// object, so the export loop can report progress and honour cancellation. The export task
        /// is polled every 100 ms while messages are pumped, rather than awaited. Any exception is
        /// shown as a message, and the shared status is cleared afterwards in either case.
        /// </summary>
        private async void DoWorkExport(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = worker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;

                string sMessage = "Exporting to GIS data ...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMessage;
            }

            try
            {
                Task<bool> pResult = ExportToGISDataAsync(m_pSettings,frmCreateProgressStatus.GetInstance().StatusInfo);
                while (!pResult.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Information, null);
            }

            ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// Validates the inputs, opens a cursor on the ArcGIS Pro worker thread, then updates
        /// matching rows. Each failed check shows a message and returns false. When ApplySelection
        /// is set but nothing is selected, the cursor stays null and the layer is reported as not
        /// found.
        /// </summary>
        private async Task<bool> ExportToGISDataAsync(GISExportSettings pExportSettings, ProgressStatusInfo pStatusInfo = null)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            Dictionary<string, object> vDataDict = GetDataDictionary();
            if (vDataDict == null || vDataDict.Count < 1) 
            {
                ServiceModule.ShowMsg("Source data is empty.", MessageCategory.Information, null);
                return false;
            }

            string sGISIDField = m_sGISIDField;
            if (string.IsNullOrEmpty(sGISIDField)) 
            { 
                ServiceModule.ShowMsg("GIS ID field is empty.", MessageCategory.Information, null);
                return false;
            }

            Dictionary<string, string> vFieldMapping = pExportSettings.FieldMappings;
            bool bHasFieldMapping = vFieldMapping != null && vFieldMapping.Count > 0;
            if (!bHasFieldMapping)
            {
                ServiceModule.ShowMsg("Nothing to update since there is no data mapping defined.", MessageCategory.Information, null);
                return false;
            }

            int nTotal = 0;
            RowCursor? pGISCursor = null;
            Dataset pDataSet = null;
            FeatureLayer layer = m_pFeatureLayer;
            if (layer != null)
            {
                // ArcGIS Pro requires layer and geodatabase access to run on its queued thread, so
                // the cursor and the counts are obtained inside QueuedTask.Run.
                await QueuedTask.Run(async () =>
                {
                    if (pExportSettings.ApplySelection)
                    {
                        Selection pSelection = layer.GetSelection();
                        if (pSelection != null && pSelection.GetCount() > 0)
                        {
                            pGISCursor = await LayerWrapper.Search(pSelection, true);
                            nTotal = (int)pSelection.GetCount();
                        }
                    }
                    else
                    {
                        pGISCursor = await LayerWrapper.Search(layer);
                        nTotal = (int)await LayerWrapper.GetCount(layer);
                    }

                    pDataSet = layer.GetFeatureClass();
                });
            }

            if (pGISCursor == null || nTotal <= 0)
            {
                pGISCursor?.Dispose();
                ServiceModule.ShowMsg("Could not locate target GIS data.", MessageCategory.Information, null);
                return false;
            }

            // The ID field index is resolved once from the cursor and reused for every row.
            int nIDFieldIndex = await LayerWrapper.FindFieldAsync(pGISCursor, sGISIDField);
            if (nIDFieldIndex < 0) 
            {
                pGISCursor.Dispose();
                ServiceModule.ShowMsg("Could not locate ID field " + sGISIDField + " in the GIS.", MessageCategory.Information, null);
                return false;
            }

            int nTotalUpdated = 0;
            string sMsg = "";
            // The using declaration disposes the cursor when this block ends, including after a
            // cancellation break.
            await QueuedTask.Run(async () =>
            {
                using RowCursor pCursorScope = pGISCursor;
                if (nTotal <= 0) nTotal = 1;
                // Padding the total by 1% in integer arithmetic keeps the loop's percentage below
                // 100. For example, 250 rows give 252, so the last row reports 100*249/252 = 98.
                // Totals under 100 get no padding.
                nTotal = nTotal + nTotal / 100;
                if (pStatusInfo != null) pStatusInfo.NumberToCompute = nTotal;
                int nCounter = 0;
                while (pGISCursor.MoveNext())
                {
                    if (pStatusInfo != null)
                    {
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            break;
                        }

                        // Progress is reported only when the whole percentage rises, so
                        // ReportProgress is called at most about 100 times however many rows there
                        // are.
                        int percentComplete = 100 * nCounter / nTotal;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }

                        nCounter++;
                    }

                    Row row = pGISCursor.Current;
                    // Rows are matched to records by the string form of the ID field value, the
                    // same form GetDataDictionary uses for its keys. Rows with an empty ID, or
                    // with no matching record, are left untouched.
                    string sAssetID = StringHandling.DBObj2Str(row[nIDFieldIndex]);
                    if (string.IsNullOrEmpty(sAssetID)) continue;

                    if (!vDataDict.ContainsKey(sAssetID)) continue;
                    object pObj = vDataDict[sAssetID];
                    row = LayerWrapper.SetRowValues(row, pObj, pExportSettings.FieldMappings);
                    nTotalUpdated++;
                    // The row is stored only when SetRowValues returns a row.
                    if (row == null) continue;
                    row.Store();
                }
            });


            if (!string.IsNullOrEmpty(sMsg))
            {
                ServiceModule.ShowMsg(sMsg, MessageCategory.Information, null);
                return false;
            }
            else
            {
                ServiceModule.ShowMsg("Total exported records: " + nTotalUpdated.ToString(), MessageCategory.Information, null);
            }

            return true;
        }

        /// <summary>
        /// Returns every assigned GIS field to the list box and removes it from its row, leaving
        /// only source names in the ListView.
        /// </summary>
        private void ClearMapping(ListBox lstSource, ListView lstTarget)
        {
            if (lstTarget.Items == null || lstTarget.Items.Count < 1) return;
           
            foreach (ListViewItem item in lstTarget.Items)
            {
                if (item.SubItems.Count < 2) continue;
                string sGISField = item.SubItems[1].Text;
                if (string.IsNullOrEmpty(sGISField)) continue;
                item.SubItems.RemoveAt(1);
                lstSource.Items.Add(sGISField);
            }
        }

        /// <summary>
        /// Fills the GIS field list with the layer's field names, except the GIS ID field, and
        /// enables the selection option only when the layer currently has a selection. The checkbox
        /// state is set before a null field array ends the method.
        /// </summary>
        private async Task ResetFieldCombo() 
        {
            if (m_pFeatureLayer == null) return;

            bool bHasSelection= false;
            String[] sFields = await LayerWrapper.GetGISFieldArray(m_pFeatureLayer, "", -1);
            bHasSelection = await LayerWrapper.HasSelection(m_pFeatureLayer);

            chkSelection.Enabled = bHasSelection;

            lstGISField.Items.Clear();
            if (sFields == null) return;
            foreach (string sField in sFields) 
            {
                if (sField == m_sGISIDField) continue;
                lstGISField.Items.Add(sField);
            }
        }

        /// <summary>
        /// Assigns the selected GIS field to the selected row. If the row already held a different
        /// field, that field goes back to the list box, so each GIS field sits either in the list
        /// box or in one row. Picking the row's current field changes nothing.
        /// </summary>
        private void AddMapping(ListBox lstSource, ListView lstTarget)
        {
            if (lstSource.SelectedItem == null) return;
            if (lstTarget.SelectedItems == null || lstTarget.SelectedItems.Count < 1) return;

            string sField = lstSource.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sField)) return;

            string sOldField = "";
            if (lstTarget.SelectedItems[0].SubItems.Count > 1) sOldField = lstTarget.SelectedItems[0].SubItems[1].Text;

            if (sField == sOldField) return;

            lstSource.Items.Remove(lstSource.SelectedItem);
            if (!string.IsNullOrEmpty(sOldField)) lstSource.Items.Add(sOldField);

            if (lstTarget.SelectedItems[0].SubItems.Count > 1) lstTarget.SelectedItems[0].SubItems[1].Text = sField;
            else lstTarget.SelectedItems[0].SubItems.Add(sField);

        }

        private void btnTwinAdd_Click(object sender, EventArgs e)
        {
            AddMapping(lstGISField, lstFieldMapping);
        }

        /// <summary>
        /// Unassigns the selected row's GIS field and returns it to the list box. Rows without an
        /// assigned field are ignored.
        /// </summary>
        private void RemoveMapping(ListBox lstSource, ListView lstTarget)
        {
            if (lstTarget.SelectedItems == null || lstTarget.SelectedItems.Count < 1) return;
            if (lstTarget.SelectedItems[0].SubItems.Count < 2) return;

            string sGISField = lstTarget.SelectedItems[0].SubItems[1].Text;
            if (string.IsNullOrEmpty(sGISField)) return;
            lstSource.Items.Add(sGISField);

            lstTarget.SelectedItems[0].SubItems.RemoveAt(1);       
        }

        private void btnTwinRemove_Click(object sender, EventArgs e)
        {
            RemoveMapping(lstGISField, lstFieldMapping);
        }

        /// <summary>
        /// Clears the existing pairs, then assigns each GIS field to the row whose source name
        /// equals it ignoring case, so layer field "STATUS" goes to property "Status". Unmatched
        /// fields stay in the list box. The loop runs backwards for the same reason as in
        /// ReadMapping.
        /// </summary>
        private void AutoMapping(ListBox lstSource, ListView lstTarget)
        {
            ClearMapping(lstSource, lstTarget);
            if (lstSource.Items == null || lstSource.Items.Count < 1) return;

            int n = lstSource.Items.Count;
            for (int i = n - 1; i >= 0; i--)
            {
                object item = lstSource.Items[i];
                if (item == null) continue;
                string sSourceField = item.ToString();
                if (string.IsNullOrEmpty(sSourceField)) continue;
                ListViewItem itemTarget = GetTargetItem(lstTarget, sSourceField);
                if (itemTarget == null) continue;
                lstSource.Items.RemoveAt(i);
                itemTarget.SubItems.Add(sSourceField);
            }
        }

        private void btnTwinAutoMap_Click(object sender, EventArgs e)
        {
            AutoMapping(lstGISField, lstFieldMapping);
        }

        private void btnTwinClear_Click(object sender, EventArgs e)
        {
            ClearMapping(lstGISField, lstFieldMapping);
        }
        #endregion
    }
}
