/*
 * Lets the user pick one datasource for manhole inspections and one for conditions, either map
 * feature layers or standalone tables, pair each source field with a property of ManholeInspection
 * or ManholeCondition, and read every row into those objects. Init must run after construction to
 * build the mapping rows from the two classes' public properties and to fill the datasource
 * combos. Each tab pairs a ListBox of unmapped source fields with a ListView whose rows are target
 * properties and whose subitem 1, when present, holds the mapped source field; the mapping helpers
 * move a field between the two, so a field normally sits either in the list or in one row. Import
 * validates the choices, reads both sources on the ArcGIS Pro worker thread, stores the lists in
 * m_pInspections and m_pConditions, sets m_bImport and closes the form. ReadSemanticState,
 * SetSemanticValueAsync and InvokeSemanticCommandAsync read and drive the same controls from code,
 * throwing exceptions where the buttons show messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading.Tasks;

using CyneTra.Application;
using CyneTra.AssetModule.Risk;
using CyneTra.Core.Common;
using CyneTra.Core.Survey;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Data;

namespace CyneTra.AssetModule
{
    public partial class frmManholeImportSurveyData : Form
    {
        /// <summary>
        /// Set only while InvokeSemanticCommandAsync runs an import; ThrowIfImportRunning rejects
        /// overlapping commands and ReadSemanticState reports it, but the Import button does not
        /// check it.
        /// </summary>
        private bool m_semanticImportInProgress;

        /// <summary>
        /// Results of the last successful import, assigned together just before m_bImport is set;
        /// they stay null until then and are not cleared when the settings change later.
        /// </summary>
        public List<ManholeInspection> m_pInspections = null;
        public List<ManholeCondition> m_pConditions = null;
        /// <summary>
        /// True only after ImportSemanticAsync has read both sources; Init and every semantic
        /// setter reset it, so a caller can tell a completed import from a form closed any other
        /// way.
        /// </summary>
        public bool m_bImport = false;

        public frmManholeImportSurveyData()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resets the import flag, rebuilds the mapping rows and the datasource lists, and returns
        /// false if control setup fails. InitControl and ReadData both only return true, so Init
        /// returns true whenever no exception escapes.
        /// </summary>
        public bool Init()
        {
            m_bImport = false;

            if (!InitControl())
                return false;
            
            return ReadData();
        }

        private bool InitControl()
        {
            // Checking Table fires optTable_CheckedChanged when its state changes, which fills
            // both datasource combos with the map's standalone tables.
            optTable.Checked = true;

            lstInspectionMapping.Columns.Clear();
            lstInspectionMapping.Columns.Add("Inspection Fields");
            lstInspectionMapping.Columns.Add("Source Data Fields");
            // Widths are fractions of the list width in integer arithmetic: for the 427-pixel
            // inspection list, 427*4/10 gives 170 and 427*5/10 gives 213.
            lstInspectionMapping.Columns[0].Width = lstInspectionMapping.Width * 4 / 10;
            lstInspectionMapping.Columns[1].Width = lstInspectionMapping.Width * 5 / 10;
            lstInspectionMapping.MultiSelect = false;
            lstInspectionMapping.Items.Clear();

            // Each public property of ManholeInspection except UID becomes a row whose text is the
            // property name; these names become the keys of the mapping handed to
            // LayerWrapper.ReadRowObject.
            ManholeInspection oInspection = new ManholeInspection();
            System.Type oType = oInspection.GetType();
            PropertyInfo[] infoFields = oType.GetProperties();
            foreach (PropertyInfo info in infoFields)
            {
                try
                {
                    if (info.Name == "UID")
                        continue;

                    lstInspectionMapping.Items.Add(info.Name);
                }
                catch { }
            }

            // The condition list gets the same two columns, sized from the inspection list's
            // width.
            lstConditionMapping.Columns.Add("Inspection Fields");
            lstConditionMapping.Columns.Add("Source Data Fields");
            lstConditionMapping.Columns[0].Width = lstInspectionMapping.Width * 4 / 10;
            lstConditionMapping.Columns[1].Width = lstInspectionMapping.Width * 5 / 10;
            lstConditionMapping.MultiSelect = false;
            lstConditionMapping.Items.Clear();

            // Condition rows are built the same way from ManholeCondition's properties, again
            // leaving out UID.
            ManholeCondition oCondition = new ManholeCondition();
            oType = oCondition.GetType();
            infoFields = oType.GetProperties();
            foreach (PropertyInfo info in infoFields)
            {
                try
                {
                    if (info.Name == "UID")
                        continue;

                    lstConditionMapping.Items.Add(info.Name);
                }
                catch { }
            }

            return true;
        }

        /// <summary>
        /// Nothing is preloaded; datasource names come from ResetDatasourceCombox and field names
        /// from the combo selections.
        /// </summary>
        private bool ReadData()
        {
            return true;
        }

        /// <summary>
        /// Refills both datasource combos with the same names, map layers when Feature Layer is
        /// checked and standalone tables otherwise, and blanks their text so no selection of the
        /// other type is left behind.
        /// </summary>
        private void ResetDatasourceCombox()
        {
            string[] sTables = null;
            if (optFeatureLayer.Checked)
                sTables = LayerWrapper.GetLayerList(-1).ToArray();
            else
                sTables = LayerWrapper.GetTableList().ToArray();

            cmbTableInspection.Items.Clear();
            cmbTableCondition.Items.Clear();

            cmbTableInspection.Text = "";
            cmbTableCondition.Text = "";

            if (sTables == null) return;

            foreach (string sTable in sTables)
            {
                cmbTableInspection.Items.Add(sTable);
                cmbTableCondition.Items.Add(sTable);
            }
        }
        
        /// <summary>
        /// Lists the layer's field names except one named exactly Shape (ordinal, case-sensitive
        /// comparison), so a geometry field of that name is not offered for mapping.
        /// </summary>
        private async Task<string[]> GetSurveyFieldArray(FeatureLayer pFeatureLayer)
        {
            List<string> oCOFField = new List<string>();

            IReadOnlyList<Field> oList = await LayerWrapper.GetFields(pFeatureLayer);
            foreach (Field fld in oList)
            {
                if (fld.Name != "Shape")
                {
                    oCOFField.Add(fld.Name);
                }
            }

            return oCOFField.ToArray();
        }

        /// <summary>
        /// Tables have no such exclusion; every field name is returned in the order
        /// LayerWrapper.GetFields gives.
        /// </summary>
        private async Task<string[]> GetSurveyFieldArray(StandaloneTable pTable)
        {
            List<string> oCOFField = new List<string>();

            IReadOnlyList<Field> oList = await LayerWrapper.GetFields(pTable);
            foreach (Field fld in oList)
            {
                oCOFField.Add(fld.Name);
            }

            return oCOFField.ToArray();
        }

        /// <summary>
        /// Reloads the inspection field list for the datasource named in the combo text. An empty
        /// name returns before the list is cleared, while a name not found in the active map clears
        /// the list and leaves it empty.
        /// </summary>
        private async Task ResetInspectionFieldCombo()
        {
            string sLayer = cmbTableInspection.Text;
            if (string.IsNullOrEmpty(sLayer)) return;

            string[] sFields = null;
            if (optFeatureLayer.Checked)
            {
                // FindLayers with true also searches inside group layers and may return several
                // layers of that name; only the first feature layer is used.
                FeatureLayer layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                if (layer != null)
                    sFields = await GetSurveyFieldArray(layer);
            }
            else
            {
                // Standalone tables are matched by name too, and the first match wins.
                StandaloneTable tabale = MapView.Active.Map.FindStandaloneTables(sLayer).FirstOrDefault();
                if (tabale != null)
                    sFields = await GetSurveyFieldArray(tabale);
            }

            lstInspectionField.Items.Clear();
            if (sFields == null) return;

            foreach (string sField in sFields)
            {
                lstInspectionField.Items.Add(sField);
            }
        }

        /// <summary>
        /// Same as ResetInspectionFieldCombo, for the condition combo and field list.
        /// </summary>
        private async Task ResetConditionFieldCombo()
        {
            string sLayer = cmbTableCondition.Text;
            if (string.IsNullOrEmpty(sLayer)) return;

            string[] sFields = null;
            if (optFeatureLayer.Checked)
            {
                FeatureLayer layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                if (layer != null)
                    sFields = await GetSurveyFieldArray(layer);
            }
            else
            {
                StandaloneTable tabale = MapView.Active.Map.FindStandaloneTables(sLayer).FirstOrDefault();
                if (tabale != null)
                    sFields = await GetSurveyFieldArray(tabale);
            }

            lstConditionField.Items.Clear();
            if (sFields == null) return;

            foreach (string sField in sFields)
            {
                lstConditionField.Items.Add(sField);
            }
        }

        /// <summary>
        /// When the selection moves, the button being unchecked and the one being checked both
        /// fire, so the combos may be rebuilt twice in a row.
        /// </summary>
        private void optFeatureLayer_CheckedChanged(object sender, EventArgs e)
        {
            ResetDatasourceCombox();
        }

        private void optTable_CheckedChanged(object sender, EventArgs e)
        {
            ResetDatasourceCombox();
        }

        /// <summary>
        /// Mapped fields are first returned to the old field list, then the list is rebuilt from
        /// the new source; the reload is started without awaiting, so the list fills after this
        /// handler returns.
        /// </summary>
        private void cmbTableInspection_SelectedIndexChanged(object sender, EventArgs e)
        {
            ClearMapping(lstInspectionField, lstInspectionMapping);
            ResetInspectionFieldCombo();
        }

        private void cmbTableCondition_SelectedIndexChanged(object sender, EventArgs e)
        {
            ClearMapping(lstConditionField, lstConditionMapping);
            ResetConditionFieldCombo();
        }

        /// <summary>
        /// Assigns the selected source field to the selected target row, swapping out any field
        /// already there. Example: row InspectionID holds INSP_ID and ID is selected; ID leaves the
        /// list, INSP_ID is appended back, and the row now shows ID. Nothing happens without both
        /// selections or when the selected field is already the row's field.
        /// </summary>
        private void AddMapping(ListBox lstSource, ListView lstTarget)
        {
            if (lstSource.SelectedItem == null) return;
            if (lstTarget.SelectedItems == null || lstTarget.SelectedItems.Count < 1) return;

            string sFld = lstSource.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sFld)) return;

            // A row with no subitem 1 is unmapped, so srcFld stays empty and nothing goes back to
            // the list.
            string srcFld = "";
            if (lstTarget.SelectedItems[0].SubItems.Count > 1)
                srcFld = lstTarget.SelectedItems[0].SubItems[1].Text;

            if (sFld == srcFld) return;

            lstSource.Items.Remove(lstSource.SelectedItem);
            if (!string.IsNullOrEmpty(srcFld))
                lstSource.Items.Add(srcFld);

            // A ListViewItem's own text is subitem 0, so the mapping lives at index 1 and is added
            // when absent.
            if (lstTarget.SelectedItems[0].SubItems.Count > 1)
                lstTarget.SelectedItems[0].SubItems[1].Text = sFld;
            else
                lstTarget.SelectedItems[0].SubItems.Add(sFld);
        }

        private void btnInspectionAdd_Click(object sender, EventArgs e)
        {
            AddMapping(lstInspectionField, lstInspectionMapping);
        }

        private void btnConditionAdd_Click(object sender, EventArgs e)
        {
            AddMapping(lstConditionField, lstConditionMapping);
        }

        /// <summary>
        /// Unmaps the selected row: its field is appended back to the source list and subitem 1 is
        /// removed, returning the row to the unmapped shape the other helpers test with
        /// SubItems.Count &lt; 2.
        /// </summary>
        private void RemoveMapping(ListBox lstSource, ListView lstTarget)
        {
            if (lstTarget.SelectedItems == null || lstTarget.SelectedItems.Count < 1) return;
            if (lstTarget.SelectedItems[0].SubItems.Count < 2) return;

            string sFld = lstTarget.SelectedItems[0].SubItems[1].Text;
            if (string.IsNullOrEmpty(sFld)) return;

            lstSource.Items.Add(sFld);

            lstTarget.SelectedItems[0].SubItems.RemoveAt(1);
        }

        private void btnInspectionRemove_Click(object sender, EventArgs e)
        {
            RemoveMapping(lstInspectionField, lstInspectionMapping);
        }

        private void btnConditionRemove_Click(object sender, EventArgs e)
        {
            RemoveMapping(lstConditionField, lstConditionMapping);
        }

        /// <summary>
        /// Starts from a clean slate, then pairs each source field with the target row whose name
        /// matches ignoring case, moving each matched field out of the list.
        /// </summary>
        private void AutoMapping(ListBox lstSource, ListView lstTarget)
        {
            ClearMapping(lstSource, lstTarget);
            if (lstSource.Items == null || lstSource.Items.Count < 1) return;

            int nCount = lstSource.Items.Count;
            // Walking backward keeps RemoveAt(i) from shifting indices not yet visited; with
            // fields [A, B, C], removing C at 2 leaves A and B still at 0 and 1.
            for (int i = nCount - 1; i >= 0; i--)
            {
                object pItem = lstSource.Items[i];
                if (pItem == null) continue;

                string sFld = pItem.ToString();
                if (string.IsNullOrEmpty(sFld)) continue;

                ListViewItem item = GetTargetItem(lstTarget, sFld);
                if (item == null) continue;

                lstSource.Items.RemoveAt(i);
                item.SubItems.Add(sFld);
            }
        }

        /// <summary>
        /// Returns the first row whose name equals sField after upper-casing both, so source field
        /// inspectionid matches row InspectionID; null when no row matches.
        /// </summary>
        private ListViewItem GetTargetItem(ListView lstTarget, string sField)
        {
            foreach (ListViewItem item in lstTarget.Items)
            {
                string sItem = item.SubItems[0].Text;
                if (string.IsNullOrEmpty(sItem)) continue;

                if (sItem.ToUpper() == sField.ToUpper()) return item;
            }

            return null;
        }

        private void btnInspectionAutoMap_Click(object sender, EventArgs e)
        {
            AutoMapping(lstInspectionField, lstInspectionMapping);
        }

        private void btnConditionAutoMap_Click(object sender, EventArgs e)
        {
            AutoMapping(lstConditionField, lstConditionMapping);
        }

        /// <summary>
        /// Moves each mapped source field back to the end of the field list and strips subitem 1
        /// from its row, skipping unmapped rows. Only subitems change, so enumerating Items stays
        /// valid.
        /// </summary>
        private void ClearMapping(ListBox lstSource, ListView lstTarget)
        {
            if (lstTarget.Items == null || lstTarget.Items.Count < 1) return;

            foreach (ListViewItem item in lstTarget.Items)
            {
                if (item.SubItems.Count < 2) continue;

                string sFld = item.SubItems[1].Text;
                if (string.IsNullOrEmpty(sFld)) continue;

                item.SubItems.RemoveAt(1);

                lstSource.Items.Add(sFld);
            }
        }

        private void btnInspectionClear_Click(object sender, EventArgs e)
        {
            ClearMapping(lstInspectionField, lstInspectionMapping);
        }

        private void btnConditionClear_Click(object sender, EventArgs e)
        {
            ClearMapping(lstConditionField, lstConditionMapping);
        }

        /// <summary>
        /// Returns the source field mapped to the row named exactly InspectionID (case-sensitive),
        /// or an empty string when that row is missing or unmapped. Import also calls it on the
        /// condition list, whose InspectionID row links each condition to its inspection.
        /// </summary>
        private string GetInspectionIDFld(ListView lstInspection)
        {
            if (lstInspection.Items == null || lstInspection.Items.Count < 1) return "";

            foreach (ListViewItem item in lstInspection.Items)
            {
                if (item.Text == "InspectionID")
                {
                    if (item.SubItems.Count < 2) return "";

                    return item.SubItems[1].Text;
                }
            }

            return "";
        }

        /// <summary>
        /// Same lookup for the row named ConditionID.
        /// </summary>
        private string GetConditionIDFld(ListView lstCondition)
        {
            if (lstCondition.Items == null || lstCondition.Items.Count < 1) return "";

            foreach (ListViewItem item in lstCondition.Items)
            {
                if (item.Text == "ConditionID")
                {
                    if (item.SubItems.Count < 2) return "";

                    return item.SubItems[1].Text;
                }
            }

            return "";
        }

        /// <summary>
        /// Builds a target-property to source-field dictionary from mapped rows, skipping unmapped
        /// ones. Returns null for a list with no rows but an empty dictionary when rows exist and
        /// none is mapped; the import treats both as empty. Add throws if a row name repeats.
        /// </summary>
        private Dictionary<string, string> GetFieldMapping(ListView lstMapping)
        {
            if (lstMapping.Items == null || lstMapping.Items.Count < 1) return null;

            Dictionary<string, string> pMapping = new Dictionary<string, string>();

            foreach (ListViewItem item in lstMapping.Items)
            {
                string dstFld = item.Text;
                if (string.IsNullOrEmpty(dstFld)) continue;
                
                if (item.SubItems.Count < 2) continue;

                string srcFld = item.SubItems[1].Text;
                if (string.IsNullOrEmpty(srcFld)) continue;

                pMapping.Add(dstFld, srcFld);
            }

            return pMapping;
        }

        /// <summary>
        /// Event handlers must return void, so the import task is awaited here rather than
        /// returned.
        /// </summary>
        private async void btnImport_Click(object sender, EventArgs e)
        {
            await ImportSemanticAsync();
        }

        /// <summary>
        /// Checks, in order, both datasources, the three ID mappings and both field mappings,
        /// stopping at the first failure with a message. Then opens a cursor on each source, reads
        /// both into object lists and, only when both are non-empty, stores them, sets m_bImport
        /// and closes the form.
        /// </summary>
        public async Task ImportSemanticAsync()
        {
            string sInspectionTable = cmbTableInspection.Text;
            if (string.IsNullOrEmpty(sInspectionTable))
            {
                ServiceModule.ShowMsg("Please select an inspection datasource.");
                return;
            }

            string sConditionTable = cmbTableCondition.Text;
            if (string.IsNullOrEmpty(sConditionTable))
            {
                ServiceModule.ShowMsg("Please select a condition datasource.");
                return;
            }

            string sInsptionIDFld = GetInspectionIDFld(lstInspectionMapping);
            if (string.IsNullOrEmpty(sInsptionIDFld))
            {
                ServiceModule.ShowMsg("Please select an inspection ID field for inspection datasource.");
                return;
            }

            string sConditionIDFld = GetConditionIDFld(lstConditionMapping);
            if (string.IsNullOrEmpty(sConditionIDFld))
            {
                ServiceModule.ShowMsg("Please select a condition ID field for condition datasource.");
                return;
            }

            // The condition side needs its own InspectionID mapping so each condition row carries
            // the key of its inspection.
            string sConditionInspIDFld = GetInspectionIDFld(lstConditionMapping);
            if (string.IsNullOrEmpty(sConditionInspIDFld))
            {
                ServiceModule.ShowMsg("Please select an inspection ID field for condition datasource.");
                return;
            }

            Dictionary<string, string> pInspectionMapping = GetFieldMapping(lstInspectionMapping);
            if (pInspectionMapping == null || pInspectionMapping.Count < 1)
            {
                ServiceModule.ShowMsg("Inspection field mapping is empty.");
                return;
            }

            Dictionary<string, string> pConditionMapping = GetFieldMapping(lstConditionMapping);
            if (pConditionMapping == null || pConditionMapping.Count < 1)
            {
                ServiceModule.ShowMsg("Condition field mapping is empty.");
                return;
            }

            // Both sources use the type chosen by the radio buttons, and the lookups match
            // ResetInspectionFieldCombo, so the combo names resolve to the same layers or tables
            // that supplied the field lists.
            RowCursor pInspectionCursor = null;
            RowCursor pConditionCursor = null;
            if (optFeatureLayer.Checked)
            {
                FeatureLayer layer = MapView.Active.Map.FindLayers(sInspectionTable, true).OfType<FeatureLayer>().FirstOrDefault();
                if (layer != null)
                {
                    pInspectionCursor = await LayerWrapper.Search(layer);
                }

                FeatureLayer layerConditon = MapView.Active.Map.FindLayers(sConditionTable, true).OfType<FeatureLayer>().FirstOrDefault();
                if (layerConditon != null)
                {
                    pConditionCursor = await LayerWrapper.Search(layerConditon);
                }
            }
            else
            {
                StandaloneTable table = MapView.Active.Map.FindStandaloneTables(sInspectionTable).FirstOrDefault();
                if (table != null)
                    pInspectionCursor = await LayerWrapper.Search(table);

                StandaloneTable tableCondition = MapView.Active.Map.FindStandaloneTables(sConditionTable).FirstOrDefault();
                if (tableCondition != null)
                    pConditionCursor = await LayerWrapper.Search(tableCondition);
            }

            // Reached with no message when a named layer or table is not in the active map,
            // leaving m_bImport false.
            if (pInspectionCursor == null || pConditionCursor == null) return;

            List<ManholeInspection> pInspections = await GetInspectionList(pInspectionCursor, pInspectionMapping);
            if (pInspections == null || pInspections.Count < 1)
            { 
                ServiceModule.ShowMsg("Inspection data is empty.");
                return; 
            }

            List<ManholeCondition> pConditions = await GetConditionList(pConditionCursor, pConditionMapping);
            if (pConditions == null || pConditions.Count < 1)
            {
                ServiceModule.ShowMsg("Condition data is empty.");
                return;
            }

            // Results are published only after both lists are non-empty, so a failed attempt
            // leaves earlier results in place.
            m_pInspections = pInspections;
            m_pConditions = pConditions;

            m_bImport = true;
            this.Close();
        }

        /// <summary>
        /// Runs on the ArcGIS Pro worker thread through QueuedTask.Run, where Pro data access such
        /// as RowCursor.MoveNext belongs. Each row fills a new ManholeInspection through the
        /// property-to-field mapping; rows for which ReadRowObject returns null are skipped.
        /// </summary>
        private Task<List<ManholeInspection>> GetInspectionList(RowCursor pRowCursor, Dictionary<string, string> pFieldMapping)
        {
            return QueuedTask.Run<List<ManholeInspection>>(() =>
            {
                List<ManholeInspection> pInspections = new List<ManholeInspection>();

                while (pRowCursor.MoveNext())
                {
                    Row pRow = pRowCursor.Current as Row;

                    object pItem = LayerWrapper.ReadRowObject(pRow, new ManholeInspection(), pFieldMapping);
                    if (pItem == null) continue;

                    ManholeInspection oInspection = (ManholeInspection)pItem;

                    pInspections.Add(oInspection);
                }

                return pInspections;
            });
        }

        /// <summary>
        /// Same as GetInspectionList, producing ManholeCondition objects.
        /// </summary>
        private Task<List<ManholeCondition>> GetConditionList(RowCursor pRowCursor, Dictionary<string, string> pFieldMapping)
        {
            return QueuedTask.Run<List<ManholeCondition>>(() =>
            {
                List<ManholeCondition> pConditions = new List<ManholeCondition>();

                while (pRowCursor.MoveNext())
                {
                    Row pRow = pRowCursor.Current as Row;

                    object pItem = LayerWrapper.ReadRowObject(pRow, new ManholeCondition(), pFieldMapping);
                    if (pItem == null) continue;

                    ManholeCondition oCondition = (ManholeCondition)pItem;

                    pConditions.Add(oCondition);
                }

                return pConditions;
            });
        }

        /// <summary>
        /// Builds a snapshot of the dialog for code that drives it: chosen type and sources with
        /// their options, unmapped fields, target rows, current mappings, validation errors and
        /// import results. Mappings come from MappingRows, so row names compare case-insensitively
        /// and whitespace-only fields count as unmapped.
        /// </summary>
        public IReadOnlyDictionary<string, object> ReadSemanticState()
        {
            IReadOnlyDictionary<string, string> pInspectionMappings = MappingRows(lstInspectionMapping);
            IReadOnlyDictionary<string, string> pConditionMappings = MappingRows(lstConditionMapping);
            IReadOnlyList<string> pErrors = GetImportValidationErrors(pInspectionMappings, pConditionMappings);

            Dictionary<string, object> pState = new Dictionary<string, object>();
            pState["title"] = this.Text;
            pState["assetKind"] = "manhole";
            pState["datasourceType"] = optTable.Checked ? "table" : "featureLayer";
            pState["datasourceTypeOptions"] = new string[] { "table", "featureLayer" };
            pState["inspectionSource"] = cmbTableInspection.Text;
            pState["inspectionSourceOptions"] = ComboOptions(cmbTableInspection);
            pState["conditionSource"] = cmbTableCondition.Text;
            pState["conditionSourceOptions"] = ComboOptions(cmbTableCondition);
            pState["inspectionSourceFields"] = ListBoxItems(lstInspectionField);
            pState["conditionSourceFields"] = ListBoxItems(lstConditionField);
            pState["inspectionTargetFields"] = lstInspectionMapping.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
            pState["conditionTargetFields"] = lstConditionMapping.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
            pState["inspectionMappings"] = pInspectionMappings;
            pState["conditionMappings"] = pConditionMappings;
            pState["inspectionMappingCount"] = pInspectionMappings.Count;
            pState["conditionMappingCount"] = pConditionMappings.Count;
            pState["canAutoMapInspections"] = CanAutoMap(lstInspectionField, pInspectionMappings);
            pState["canAutoMapConditions"] = CanAutoMap(lstConditionField, pConditionMappings);
            // Import is offered only when no semantic import is running and
            // GetImportValidationErrors found nothing; whether the sources exist in the map is
            // only found out by the import itself.
            pState["canImport"] = !m_semanticImportInProgress && pErrors.Count == 0;
            pState["importInProgress"] = m_semanticImportInProgress;
            pState["importValidationErrors"] = pErrors;
            // importReady and importCompleted both mirror m_bImport.
            pState["importReady"] = m_bImport;
            pState["importCompleted"] = m_bImport;
            pState["importedInspectionCount"] = m_pInspections?.Count ?? 0;
            pState["importedConditionCount"] = m_pConditions?.Count ?? 0;

            return pState;
        }

        /// <summary>
        /// Applies one writable value by element ID. Every accepted change clears m_bImport so old
        /// results are not reported as ready; source changes also strip that tab's mappings and
        /// await the field-list reload, unlike the combo handlers.
        /// </summary>
        public async Task SetSemanticValueAsync(string elementId, object value)
        {
            switch (elementId)
            {
                case "datasourceType":
                    SetDatasourceType(ToStringValue(value));
                    break;
                case "inspectionSource":
                    m_bImport = false;
                    // Any name is accepted; one the map does not contain leaves the field list
                    // empty.
                    cmbTableInspection.Text = ToStringValue(value);
                    ClearMapping(lstInspectionField, lstInspectionMapping);
                    await ResetInspectionFieldCombo();
                    break;
                case "conditionSource":
                    m_bImport = false;
                    cmbTableCondition.Text = ToStringValue(value);
                    ClearMapping(lstConditionField, lstConditionMapping);
                    await ResetConditionFieldCombo();
                    break;
                case "inspectionMappings":
                    m_bImport = false;
                    SetMappings(lstInspectionField, lstInspectionMapping, value);
                    break;
                case "conditionMappings":
                    m_bImport = false;
                    SetMappings(lstConditionField, lstConditionMapping, value);
                    break;
                default:
                    // Unknown IDs fail with a diagnostic that lists the accepted IDs.
                    throw ScoringInputDiagnostic.Attach(
                        new InvalidOperationException("Unknown manhole survey import element '" + elementId + "'."),
                        "unknown",
                        "elementId",
                        "datasourceType, inspectionSource, conditionSource, inspectionMappings or conditionMappings",
                        JsonSerializer.Serialize(elementId),
                        "Use one of the writable survey import element IDs.");
            }
        }

        /// <summary>
        /// Runs one command by ID. close and cancel just close the form, leaving m_bImport and the
        /// results as they are.
        /// </summary>
        public async Task InvokeSemanticCommandAsync(string elementId)
        {
            switch (elementId)
            {
                case "close":
                case "cancel":
                    this.Close();
                    return;
                case "autoMapInspections":
                    ThrowIfImportRunning();
                    AutoMapping(lstInspectionField, lstInspectionMapping);
                    m_bImport = false;
                    return;
                case "autoMapConditions":
                    ThrowIfImportRunning();
                    AutoMapping(lstConditionField, lstConditionMapping);
                    m_bImport = false;
                    return;
                case "import":
                    ThrowIfImportRunning();
                    ThrowIfImportConfigurationInvalid();
                    m_bImport = false;
                    // The flag is set before awaiting so overlapping commands are rejected, and
                    // the finally clears it even when the import throws.
                    m_semanticImportInProgress = true;
                    try
                    {
                        await ImportSemanticAsync();
                    }
                    finally
                    {
                        m_semanticImportInProgress = false;
                    }

                    // ImportSemanticAsync reports its failures by message and returns normally;
                    // m_bImport still false is the only sign of that here, so it becomes an
                    // exception.
                    if (!m_bImport)
                        throw new InvalidOperationException("Manhole survey data import did not complete. Review the datasource contents.");
                    break;
                default:
                    throw new InvalidOperationException("Unknown manhole survey import command '" + elementId + "'.");
            }
        }

        /// <summary>
        /// Normalize removes underscores and hyphens, trims and lower-cases, so Feature_Layer,
        /// feature-layer and FEATURELAYER all select the feature-layer option.
        /// </summary>
        private void SetDatasourceType(string datasourceType)
        {
            m_bImport = false;

            switch (Normalize(datasourceType))
            {
                case "table":
                    optTable.Checked = true;
                    break;
                case "featurelayer":
                    optFeatureLayer.Checked = true;
                    break;
                default:
                    throw ScoringInputDiagnostic.Attach(
                        new InvalidOperationException("Unknown datasource type '" + datasourceType + "'."),
                        "invalidValue",
                        "value",
                        "table or featureLayer",
                        JsonSerializer.Serialize(datasourceType),
                        "Use table or featureLayer; the existing case, underscore and hyphen normalization is retained.");
            }

            // Called directly because CheckedChanged does not fire when the chosen option was
            // already checked; when it did change, the combos are just rebuilt once more.
            ResetDatasourceCombox();
        }

        private void ThrowIfImportRunning()
        {
            if (m_semanticImportInProgress)
                throw new InvalidOperationException("A manhole survey import is already running in this dialog.");
        }

        /// <summary>
        /// Turns the validation list into one exception whose message joins all errors with spaces.
        /// </summary>
        private void ThrowIfImportConfigurationInvalid()
        {
            IReadOnlyList<string> pErrors = GetImportValidationErrors(MappingRows(lstInspectionMapping), MappingRows(lstConditionMapping));
            if (pErrors.Count > 0)
                throw new InvalidOperationException(string.Join(" ", pErrors));
        }

        /// <summary>
        /// Collects every missing prerequisite instead of stopping at the first: both non-blank
        /// datasource names and the InspectionID, ConditionID and condition-side InspectionID
        /// mappings. Key lookups use the dictionaries' comparers, which are case-insensitive when
        /// built by MappingRows.
        /// </summary>
        private IReadOnlyList<string> GetImportValidationErrors(IReadOnlyDictionary<string, string> inspectionMappings, IReadOnlyDictionary<string, string> conditionMappings)
        {
            List<string> pErrors = new List<string>();

            if (string.IsNullOrWhiteSpace(cmbTableInspection.Text))
                pErrors.Add("Select an inspection datasource.");
            if (string.IsNullOrWhiteSpace(cmbTableCondition.Text))
                pErrors.Add("Select a condition datasource.");
            if (!inspectionMappings.ContainsKey("InspectionID"))
                pErrors.Add("Map the inspection InspectionID field.");
            if (!conditionMappings.ContainsKey("ConditionID"))
                pErrors.Add("Map the condition ConditionID field.");
            if (!conditionMappings.ContainsKey("InspectionID"))
                pErrors.Add("Map the condition InspectionID field.");

            return pErrors;
        }

        /// <summary>
        /// Auto map has something to do when unmapped fields remain or existing mappings can be
        /// cleared and rematched; false only when the field list and the mappings are both empty.
        /// </summary>
        private static bool CanAutoMap(ListBox sourceFields, IReadOnlyDictionary<string, string> mappings)
        {
            return sourceFields.Items.Count > 0 || mappings.Count > 0;
        }

        /// <summary>
        /// Reads mapped rows into a case-insensitive dictionary; rows with no subitem 1 or a blank
        /// one are left out, and a repeated row name keeps the later field.
        /// </summary>
        private static IReadOnlyDictionary<string, string> MappingRows(ListView listView)
        {
            Dictionary<string, string> pRows = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (ListViewItem item in listView.Items)
            {
                if (item.SubItems.Count < 2) continue;

                string srcFld = item.SubItems[1].Text;
                if (string.IsNullOrWhiteSpace(srcFld)) continue;

                pRows[item.Text] = srcFld;
            }

            return pRows;
        }

        /// <summary>
        /// Replaces the whole mapping of one tab. Every entry is checked first, so a bad entry
        /// throws before any control changes: the target must be an existing row, the source must
        /// be an unmapped field or one already mapped in this tab, and no source may appear twice.
        /// Targets missing from the input end up unmapped. Example: {"InspectionID":"INSP_ID"}
        /// returns all mapped fields to the list, then maps INSP_ID to InspectionID and removes it
        /// from the list.
        /// </summary>
        private static void SetMappings(ListBox sourceFields, ListView targetMappings, object value)
        {
            string sPath;
            IReadOnlyDictionary<string, string> pMappings = ParseMappings(value, out sPath);

            // Fields mapped now count as available because ClearExistingMappings returns them to
            // the list before the new mappings are applied. ListBoxItems drops empty names, so an
            // empty source value is rejected below.
            HashSet<string> pAvailable = new HashSet<string>(ListBoxItems(sourceFields).Concat(MappingRows(targetMappings).Values), StringComparer.OrdinalIgnoreCase);
            HashSet<string> pAssigned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (KeyValuePair<string, string> mapping in pMappings)
            {
                ListViewItem row = targetMappings.Items.Cast<ListViewItem>().FirstOrDefault(item => string.Equals(item.Text, mapping.Key, StringComparison.OrdinalIgnoreCase));
                if (row == null)
                {
                    throw ScoringInputDiagnostic.Attach(
                        new InvalidOperationException("Unknown target field '" + mapping.Key + "'."),
                        "invalidValue",
                        ScoringInputDiagnostic.PropertyPath(sPath, mapping.Key),
                        "target field present in the current mapping rows",
                        JsonSerializer.Serialize(mapping.Key),
                        "Choose a target field from the current inspection or condition mapping rows.");
                }

                if (!pAvailable.Contains(mapping.Value))
                {
                    throw ScoringInputDiagnostic.Attach(
                        new InvalidOperationException("Unknown source field '" + mapping.Value + "'."),
                        "invalidValue",
                        ScoringInputDiagnostic.PropertyPath(sPath, mapping.Key),
                        "source field available in the current datasource",
                        JsonSerializer.Serialize(mapping.Value),
                        "Choose a source field from the current datasource fields.");
                }

                // HashSet.Add returns false on a repeat, so one source field given for two targets
                // fails even when spelled with different case.
                if (!pAssigned.Add(mapping.Value))
                {
                    throw ScoringInputDiagnostic.Attach(
                        new InvalidOperationException("Source field '" + mapping.Value + "' is mapped more than once."),
                        "invalidValue",
                        ScoringInputDiagnostic.PropertyPath(sPath, mapping.Key),
                        "source field assigned to one target",
                        JsonSerializer.Serialize(mapping.Value),
                        "Choose a source field that is not already assigned to another target.");
                }
            }

            ClearExistingMappings(sourceFields, targetMappings);

            foreach (KeyValuePair<string, string> mapping in pMappings)
            {
                // First cannot fail here because the validation pass already found a row for every
                // key.
                ListViewItem row = targetMappings.Items.Cast<ListViewItem>().First(item => string.Equals(item.Text, mapping.Key, StringComparison.OrdinalIgnoreCase));
                if (row.SubItems.Count > 1)
                    row.SubItems[1].Text = mapping.Value;
                else
                    row.SubItems.Add(mapping.Value);

                // Removes the case-insensitive match from the list, while the row keeps the
                // spelling given in the input.
                RemoveListBoxItem(sourceFields, mapping.Value);
            }
        }

        /// <summary>
        /// Overload for callers that do not need the diagnostic path.
        /// </summary>
        private static IReadOnlyDictionary<string, string> ParseMappings(object value)
        {
            string sPath;
            return ParseMappings(value, out sPath);
        }

        /// <summary>
        /// Accepts null, a ready dictionary (returned as is, with its own comparer), or JSON text.
        /// The JSON may be the mapping object itself or an object wrapping it under value, in which
        /// case the reported path gains that segment. Properties whose values are not strings are
        /// dropped.
        /// </summary>
        private static IReadOnlyDictionary<string, string> ParseMappings(object value, out string path)
        {
            path = "value";

            // An empty result passed through SetMappings clears every mapping of the tab.
            if (value == null)
                return new Dictionary<string, string>();

            IReadOnlyDictionary<string, string> pDictionary = value as IReadOnlyDictionary<string, string>;
            if (pDictionary != null)
                return pDictionary;

            string sText = ToStringValue(value).Trim();
            if (string.IsNullOrEmpty(sText))
                return new Dictionary<string, string>();

            try
            {
                using (JsonDocument document = JsonDocument.Parse(sText))
                {
                    JsonElement root = document.RootElement;
                    JsonElement inner;
                    // The kind is checked first because TryGetProperty throws on JSON values that
                    // are not objects.
                    if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("value", out inner))
                    {
                        root = inner;
                        path = ScoringInputDiagnostic.PropertyPath(path, "value");
                    }

                    // A JSON array, or an object whose value property is a string, is rejected
                    // here as wrongType.
                    if (root.ValueKind != JsonValueKind.Object)
                    {
                        throw ScoringInputDiagnostic.Attach(
                            new InvalidOperationException("Mappings must be a JSON object of targetField: sourceField."),
                            "wrongType",
                            path,
                            "JSON mapping object",
                            ScoringInputDiagnostic.Describe(root),
                            "Supply a JSON object whose target-field properties contain source-field strings.");
                    }

                    IEnumerable<JsonProperty> pProperties = root.EnumerateObject().Where(property => property.Value.ValueKind == JsonValueKind.String);
                    try
                    {
                        // Target names compare case-insensitively, so InspectionID and
                        // inspectionid in one object collide and ToDictionary throws
                        // ArgumentException.
                        return pProperties.ToDictionary(property => property.Name, property => property.Value.GetString() ?? string.Empty, StringComparer.OrdinalIgnoreCase);
                    }
                    catch (ArgumentException ex)
                    {
                        // Finds the first colliding name to attach a duplicate diagnostic to the
                        // same exception, then throw; rethrows it with its original stack.
                        HashSet<string> pNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        foreach (JsonProperty property in pProperties)
                        {
                            if (!pNames.Add(property.Name))
                            {
                                ScoringInputDiagnostic.Attach(
                                    ex,
                                    "duplicate",
                                    ScoringInputDiagnostic.PropertyPath(path, property.Name),
                                    "one string-valued mapping per case-insensitive target field",
                                    JsonSerializer.Serialize(property.Name),
                                    "Remove the duplicate target-field mapping; nonstring properties remain ignored.");
                                break;
                            }
                        }

                        throw;
                    }
                }
            }
            catch (JsonException ex)
            {
                // Only parsing errors land here; the wrongType and duplicate exceptions are not
                // JsonException and pass through unchanged.
                throw ScoringInputDiagnostic.Attach(
                    new InvalidOperationException("Invalid manhole survey import mapping JSON. " + ex.Message, ex),
                    "invalidJson",
                    "value",
                    "valid mapping JSON",
                    "malformed JSON text",
                    "Supply valid JSON text containing an object of target-field to source-field mappings.");
            }
        }

        /// <summary>
        /// Unlike ClearMapping, strips subitem 1 even when it is blank, and returns a field to the
        /// list only if no entry matches it ignoring case, so repeated clears do not duplicate
        /// entries.
        /// </summary>
        private static void ClearExistingMappings(ListBox sourceFields, ListView targetMappings)
        {
            foreach (ListViewItem item in targetMappings.Items)
            {
                if (item.SubItems.Count < 2) continue;

                string srcFld = item.SubItems[1].Text;
                item.SubItems.RemoveAt(1);

                if (!string.IsNullOrWhiteSpace(srcFld) && !ContainsListBoxItem(sourceFields, srcFld))
                    sourceFields.Items.Add(srcFld);
            }
        }

        /// <summary>
        /// Removes one matching entry, the last, ignoring case; nothing happens when none matches.
        /// </summary>
        private static void RemoveListBoxItem(ListBox listBox, string value)
        {
            for (int i = listBox.Items.Count - 1; i >= 0; i--)
            {
                if (string.Equals(Convert.ToString(listBox.Items[i]), value, StringComparison.OrdinalIgnoreCase))
                {
                    listBox.Items.RemoveAt(i);
                    return;
                }
            }
        }

        private static bool ContainsListBoxItem(ListBox listBox, string value)
        {
            return listBox.Items.Cast<object>().Any(item => string.Equals(Convert.ToString(item), value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Item strings in list order, with null or empty entries dropped.
        /// </summary>
        private static IReadOnlyList<string> ComboOptions(ComboBox combo)
        {
            return combo.Items.Cast<object>().Select(item => Convert.ToString(item)).Where(item => !string.IsNullOrEmpty(item)).ToArray();
        }

        private static IReadOnlyList<string> ListBoxItems(ListBox listBox)
        {
            return listBox.Items.Cast<object>().Select(item => Convert.ToString(item)).Where(item => !string.IsNullOrEmpty(item)).ToArray();
        }

        /// <summary>
        /// Never returns null, so callers can Trim or Normalize the result directly.
        /// </summary>
        private static string ToStringValue(object value)
        {
            return Convert.ToString(value) ?? string.Empty;
        }

        /// <summary>
        /// Needs a non-null string; " Feature-Layer " becomes featurelayer.
        /// </summary>
        private static string Normalize(string value)
        {
            return value.Replace("_", string.Empty).Replace("-", string.Empty).Trim().ToLowerInvariant();
        }
    }
}
