/*
 * Runs a dialog where the user picks an inspection datasource and a condition datasource from the
 * active map, either feature layers or standalone tables. The user then pairs each public property
 * of Inspection and Condition with a source field, and the dialog reads matching rows into lists.
 * InitAsync builds the target rows by reflection and restores saved settings through
 * ReadDataAsync. Field names move between the unmapped list box and the second column of the
 * mapping list view, through buttons, auto-mapping or the semantic API. ImportSemanticAsync
 * validates and stores the settings, reads rows on QueuedTask with progress and cancellation,
 * keeps the results in m_pInspections and m_pConditions, sets m_bImport and closes.
 * m_pImportCancellation is non-null only while an import runs, and the Import button doubles as
 * Cancel during that time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Data;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework.Controls;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Survey;
using CyneTra.Core.Common;
using ArcGIS.Core.Data;
using Newtonsoft.Json;
using CyneTra.AssetModule.Risk;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.AssetModule.ServiceInspection;
using System.Threading;
using ArcGIS.Desktop.Editing;


namespace CyneTra.AssetModule
{
    /// <summary>
    /// Modal form whose public result fields are read back by the caller after it closes; all
    /// control access happens on the UI thread, while row reading is handed to QueuedTask.
    /// </summary>
    public class frmImportSurveyData : Form
    {
        /// <summary>
        /// Settings that the dialog reads from and writes back to. InitAsync or Open sets them,
        /// ReadDataAsync applies them to the controls, and SaveData overwrites them from the
        /// controls before every import and save.
        /// </summary>
        public SurveyImportSettings m_pImportSettings;
        /// <summary>
        /// Non-null exactly while an import runs. btnImport_Click uses it to turn a click into a
        /// cancel, ThrowIfImportRunning and ReadSemanticState test it, and the finally block in
        /// ImportSemanticAsync disposes it and resets it to null.
        /// </summary>
        private CancellationTokenSource m_pImportCancellation;
        /// <summary>
        /// Stays null until an import succeeds; it is then replaced with the list read from the
        /// inspection datasource.
        /// </summary>
        public List<Inspection> m_pInspections = null;
        /// <summary>
        /// Set together with m_pInspections after a successful import; it may be an empty list,
        /// because missing conditions only raise a warning.
        /// </summary>
        public List<Condition> m_pConditions = null;
        /// <summary>
        /// True only after ImportSemanticAsync stores results; every semantic write and auto-map
        /// resets it to false, so ReadSemanticState does not report results from an earlier
        /// configuration as ready.
        /// </summary>
        public bool m_bImport = false;
        private System.ComponentModel.IContainer components = null;
        public frmImportSurveyData()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before the dialog is shown: it stores the settings, resets the import flag,
        /// builds the mapping rows and then restores the saved selections and mappings. The result
        /// is whatever ReadDataAsync returns once InitControl reports success.
        /// </summary>
        public async Task<bool> InitAsync(SurveyImportSettings pImportSettings)
        {
            m_pImportSettings = pImportSettings;
            m_bImport = false;
            bool bOK = InitControl();
            if (bOK)
            {
                 return await ReadDataAsync();
            }
            return bOK;
        }

        private bool InitControl()
        {
            // Checking optTable raises its CheckedChanged handler only if it was not already
            // checked; when it fires, the datasource combos are refilled with table names.
            optTable.Checked = true;

            this.lstInspectionMapping.Columns.Clear();
            lstInspectionMapping.Columns.Add("Inspection Fields");
            lstInspectionMapping.Columns.Add("Source Data Fields");
            // Integer division gives 40% and 50% of the list view width; for the designer width of
            // 427 that is 1708/10 = 170 and 2135/10 = 213 pixels.
            this.lstInspectionMapping.Columns[0].Width = this.lstInspectionMapping.Width * 4 / 10;
            this.lstInspectionMapping.Columns[1].Width = this.lstInspectionMapping.Width * 5 / 10;
            this.lstInspectionMapping.MultiSelect = false;
            this.lstInspectionMapping.Items.Clear();
            // Each public property of Inspection except UID becomes one row whose Text is the
            // property name. The mapped source field later goes into SubItems[1], and
            // GetFieldMapping and the import mapper key on exactly these names.
            Inspection pInspection = new Inspection();
            Type type = pInspection.GetType();
            PropertyInfo[] pinfos = type.GetProperties();
            foreach (PropertyInfo info in pinfos)
            {
                try
                {
                    if (info.Name == "UID") continue;
                    lstInspectionMapping.Items.Add(info.Name);
                }
                catch { }
            }

            // Builds the condition rows the same way from Condition's public properties, again
            // skipping UID.
            this.lstConditionMapping.Columns.Add("Inspection Fields");
            this.lstConditionMapping.Columns.Add("Source Data Fields");
            this.lstConditionMapping.Columns[0].Width = this.lstInspectionMapping.Width * 4 / 10;
            this.lstConditionMapping.Columns[1].Width = this.lstInspectionMapping.Width * 5 / 10;
            this.lstConditionMapping.MultiSelect = false;
            this.lstConditionMapping.Items.Clear();
            Condition pCondition = new Condition();
            type = pCondition.GetType();
            pinfos = type.GetProperties();
            foreach (PropertyInfo info in pinfos)
            {
                try
                {
                    if (info.Name == "UID") continue;
                    lstConditionMapping.Items.Add(info.Name);
                }
                catch { }
            }
            return true;
        }

        /// <summary>
        /// Applies m_pImportSettings to the controls. DatasourceType 1 selects Table and any other
        /// value selects Feature Layer, matching the 1/0 written by SaveData. The radio is set
        /// first because changing it refills and blanks the combos. Each combo is selected before
        /// its field list is loaded, since the loaders read the combo Text. Mappings come last,
        /// because ReadMapping moves names out of the loaded field lists.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            if (m_pImportSettings.DatasourceType == 1)
            {
                optTable.Checked = true;
            }
            else
            {
                optFeatureLayer.Checked = true;
            }
            // WinControl.SelectComboItem is called with the saved inspection datasource name and
            // an empty string; ResetInspectionFieldCombo then loads fields for whatever name the
            // combo now shows.
            WinControl.SelectComboItem(this.cmbTableInspection, m_pImportSettings.InspectionTable, "");
            await this.ResetInspectionFieldCombo();
            WinControl.SelectComboItem(this.cmbTableCondition, m_pImportSettings.ConditionTable, "");
            await this.ResetConditionFieldCombo();
            ReadMapping(this.lstInspectionField, this.lstInspectionMapping, m_pImportSettings.InspectionMappings);
            ReadMapping(this.lstConditionField, this.lstConditionMapping, m_pImportSettings.ConditionMappings);
            return true;
        }

        /// <summary>
        /// Rebuilds one side's mappings from a saved target-to-source dictionary. It first returns
        /// any current mappings to the list box, then moves each listed source field that appears
        /// as a saved value onto its target row. Fields whose target row no longer exists stay
        /// unmapped. With no saved mappings or no source fields, the list simply ends up fully
        /// unmapped.
        /// </summary>
        private void ReadMapping(ListBox lstSource, ListView lstTarget, Dictionary<string, string> pMappings)
        {
            ClearMapping(lstSource, lstTarget);
            if (pMappings == null || pMappings.Count < 1) return;
            if (lstSource.Items == null || lstSource.Items.Count < 1) return;
            int count = lstSource.Items.Count;
            // Walking backwards keeps RemoveAt from shifting indexes not yet visited. For example,
            // with items [A, B, C] and mappings {InspectionID: B}, i=2 skips C, i=1 moves B onto
            // the InspectionID row, and the list becomes [A, C].
            for (int i = count - 1; i >= 0; i--)
            {
                object pSourceObject = lstSource.Items[i];
                if (pSourceObject == null) continue;
                string sSourceField = pSourceObject.ToString(); 
                if (string.IsNullOrEmpty(sSourceField)) continue;
                if (!pMappings.ContainsValue(sSourceField)) continue;
                // Looks up the target by value, so if two saved targets point at the same source
                // field, only the first key in enumeration order receives it.
                string sTargetField = pMappings.FirstOrDefault(p => p.Value == sSourceField).Key;
                // Target rows are matched ignoring case, so a saved key "inspectionid" still lands
                // on the InspectionID row.
                ListViewItem pTargetField = GetTargetItem(lstTarget, sTargetField);
                if (pTargetField == null) continue;
                lstSource.Items.RemoveAt(i);
                pTargetField.SubItems.Add(sSourceField);
            }
        }

        /// <summary>
        /// Validates the UI in a fixed order and shows only the first problem as a warning. It
        /// returns false without touching m_pImportSettings. The checks are: both datasource names
        /// non-empty, InspectionID mapped on the inspection rows, ConditionID and InspectionID
        /// mapped on the condition rows, and non-empty mapping dictionaries. On success it copies
        /// every setting from the controls.
        /// </summary>
        private bool SaveData()
        {
            string sInspectionTable = this.cmbTableInspection.Text;
            if (string.IsNullOrEmpty(sInspectionTable))
            {
                ServiceModule.ShowMsg("Please select an inspection datasource.", MessageCategory.Warning);
                return false;
            }

            string sConditionTable = this.cmbTableCondition.Text;
            if (string.IsNullOrEmpty(sConditionTable))
            {
                ServiceModule.ShowMsg("Please select a condition datasource.", MessageCategory.Warning);
                return false;
            }

            string sInspectionIDFld_InspectionTable = this.GetInspectionIDFld(this.lstInspectionMapping);
            if (string.IsNullOrEmpty(sInspectionIDFld_InspectionTable))
            {
                ServiceModule.ShowMsg("Please select an inspection ID field for inspection datasource.", MessageCategory.Warning);
                return false;
            }
            string sConditionIDFld_InspectionTable = this.GetConditionIDFld(this.lstConditionMapping);
            if (string.IsNullOrEmpty(sConditionIDFld_InspectionTable))
            {
                ServiceModule.ShowMsg("Please select a condition ID field for condition datasource.", MessageCategory.Warning);
                return false;
            }

            // The condition rows carry their own InspectionID target, which links each condition
            // to its inspection and is read as a required key in GetConditionList.
            string sInspectionIDFld_ConditionTable = this.GetInspectionIDFld(this.lstConditionMapping);
            if (string.IsNullOrEmpty(sInspectionIDFld_ConditionTable))
            {
                ServiceModule.ShowMsg("Please select an inspection ID field for condition datasource.", MessageCategory.Warning);
                return false;
            }

            // GetFieldMapping returns null only when the list view has no rows. Once the ID checks
            // above have passed, each dictionary holds at least the ID entries.
            Dictionary<string, string> pInspectionMappings = this.GetFieldMapping(this.lstInspectionMapping);
            if (pInspectionMappings == null || pInspectionMappings.Count < 1)
            {
                ServiceModule.ShowMsg("Inspection field mapping is empty.", MessageCategory.Warning);
                return false;
            }
            Dictionary<string, string> pConditionMappings = this.GetFieldMapping(this.lstConditionMapping);
            if (pConditionMappings == null || pConditionMappings.Count < 1)
            {
                ServiceModule.ShowMsg("Condition field mapping is empty.", MessageCategory.Warning);
                return false;
            }

            // Stores 1 for Table and 0 for Feature Layer, the encoding ReadDataAsync decodes.
            m_pImportSettings.DatasourceType = this.optTable.Checked ? 1 : 0;
            m_pImportSettings.InspectionTable = sInspectionTable;
            m_pImportSettings.InsptionIDFld = sInspectionIDFld_InspectionTable;
            m_pImportSettings.ConditionTable = sConditionTable;
            m_pImportSettings.ConditionIDFld = sConditionIDFld_InspectionTable;
            m_pImportSettings.ConditionInspIDFld = sInspectionIDFld_ConditionTable;
            // Builds fresh dictionaries from the list views, so later UI edits do not change the
            // stored settings.
            m_pImportSettings.InspectionMappings = this.GetFieldMapping(this.lstInspectionMapping);
            m_pImportSettings.ConditionMappings = this.GetFieldMapping(this.lstConditionMapping);
            return true;
        }

        /// <summary>
        /// Fills both datasource combos with the same names, layer names for Feature Layer and
        /// table names otherwise, and blanks their Text. A selection from the other datasource type
        /// therefore never carries over. A null list leaves both combos empty.
        /// </summary>
        private void ResetDatasourceCombox()
        {
            string[] sNames = null;
            if (this.optFeatureLayer.Checked)
                sNames = LayerWrapper.GetLayerList().ToArray();
            else sNames = LayerWrapper.GetTableList().ToArray();

            this.cmbTableInspection.Items.Clear();
            this.cmbTableCondition.Items.Clear();
            this.cmbTableInspection.Text = "";
            this.cmbTableCondition.Text = "";
            if (sNames == null) return;
            foreach (string item in sNames)
            {
                this.cmbTableInspection.Items.Add(item);
                this.cmbTableCondition.Items.Add(item);
            }
        }

        /// <summary>
        /// Returns every field name of the feature layer except one named exactly "Shape"; the
        /// comparison is case-sensitive.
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
        /// Returns every field name of the standalone table, with no exclusions.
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
        /// Reloads the inspection source-field list for the name shown in the combo. An empty name
        /// returns before the list is cleared. It expects an active map view. Feature layers are
        /// searched recursively through group layers and the first FeatureLayer with that name
        /// wins; tables use the first standalone table with that name. If nothing matches, the list
        /// is cleared and stays empty.
        /// </summary>
        private async Task ResetInspectionFieldCombo()
        {
            string sLayer = this.cmbTableInspection.Text;
            if (string.IsNullOrEmpty(sLayer)) return;
            string[] sFields = null;
            if (this.optFeatureLayer.Checked)
            {
                FeatureLayer layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                if (layer != null) sFields = await this.GetSurveyFieldArray(layer);
            }
            else
            {
                StandaloneTable tabale = MapView.Active.Map.FindStandaloneTables(sLayer).FirstOrDefault();
                if (tabale != null) sFields = await this.GetSurveyFieldArray(tabale);
            }
            this.lstInspectionField.Items.Clear();
            if (sFields == null) return;
            foreach (string item in sFields)
            {
                this.lstInspectionField.Items.Add(item);
            }
        }

        /// <summary>
        /// Same lookup as ResetInspectionFieldCombo, but it reads the condition combo and fills
        /// lstConditionField.
        /// </summary>
        private async Task ResetConditionFieldCombo()
        {
            string sLayer = this.cmbTableCondition.Text;
            if (string.IsNullOrEmpty(sLayer)) return;
            string[] sFields = null;
            if (this.optFeatureLayer.Checked)
            {
                FeatureLayer layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                if (layer != null) sFields = await this.GetSurveyFieldArray(layer);
            }
            else
            {
                StandaloneTable tabale = MapView.Active.Map.FindStandaloneTables(sLayer).FirstOrDefault();
                if (tabale != null) sFields = await this.GetSurveyFieldArray(tabale);
            }
            this.lstConditionField.Items.Clear();
            if (sFields == null) return;
            foreach (string item in sFields)
            {
                this.lstConditionField.Items.Add(item);
            }
        }

        /// <summary>
        /// Switching datasource type checks one radio and unchecks the other, and both raise
        /// CheckedChanged, so the combos are rebuilt twice; the second rebuild gives the same
        /// result.
        /// </summary>
        private void optFeatureLayer_CheckedChanged(object sender, EventArgs e)
        {
            this.ResetDatasourceCombox();
        }

        private void optTable_CheckedChanged(object sender, EventArgs e)
        {
            this.ResetDatasourceCombox();
        }

        /// <summary>
        /// Returns the mapped fields to the source list before the reload replaces that list, so
        /// names from the previous datasource do not stay in the mapping column.
        /// </summary>
        private void cmbTableInspection_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ClearMapping(this.lstInspectionField, this.lstInspectionMapping);
            this.ResetInspectionFieldCombo();
        }

        private void cmbTableCondition_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ClearMapping(this.lstConditionField, this.lstConditionMapping);
            this.ResetConditionFieldCombo();
        }

        /// <summary>
        /// Assigns the selected source field to the selected target row. If the row already held a
        /// field, that field goes back to the source list, so each name sits in exactly one place.
        /// Picking the field the row already shows does nothing. For example, with row Depth mapped
        /// to D1 and D2 selected, D2 leaves the list, D1 returns, and the row shows D2.
        /// </summary>
        private void AddMapping(ListBox lstSource, ListView lstTarget)
        {
            if (lstSource.SelectedItem == null) return;
            if (lstTarget.SelectedItems == null || lstTarget.SelectedItems.Count < 1) return;
            string sSourceField = lstSource.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sSourceField)) return;
            string sSeletedSourceField = "";
            if (lstTarget.SelectedItems[0].SubItems.Count > 1)
                sSeletedSourceField = lstTarget.SelectedItems[0].SubItems[1].Text;
            if (sSourceField == sSeletedSourceField) return;
            lstSource.Items.Remove(lstSource.SelectedItem);
            if (!string.IsNullOrEmpty(sSeletedSourceField))
                lstSource.Items.Add(sSeletedSourceField);

            // A row with only one subitem is unmapped, so the field is appended as SubItems[1]
            // rather than overwritten.
            if (lstTarget.SelectedItems[0].SubItems.Count > 1)
                lstTarget.SelectedItems[0].SubItems[1].Text = sSourceField;
            else lstTarget.SelectedItems[0].SubItems.Add(sSourceField);
        }

        private void btnInspectionAdd_Click(object sender, EventArgs e)
        {
            this.AddMapping(this.lstInspectionField, this.lstInspectionMapping);
        }

        private void btnConditionAdd_Click(object sender, EventArgs e)
        {
            this.AddMapping(this.lstConditionField, this.lstConditionMapping);
        }

        /// <summary>
        /// Unmaps the selected row: its field is appended to the end of the source list, not put
        /// back at its earlier position, and SubItems[1] is removed. Rows without a mapping are
        /// left alone.
        /// </summary>
        private void RemoveMapping(ListBox lstSource, ListView lstTarget)
        {
            if (lstTarget.SelectedItems == null || lstTarget.SelectedItems.Count < 1) return;
            if (lstTarget.SelectedItems[0].SubItems.Count < 2) return;
            string sSourceField = lstTarget.SelectedItems[0].SubItems[1].Text;
            if (string.IsNullOrEmpty(sSourceField)) return;

            lstSource.Items.Add(sSourceField);
            lstTarget.SelectedItems[0].SubItems.RemoveAt(1);
        }

        private void btnInspectionRemove_Click(object sender, EventArgs e)
        {
            this.RemoveMapping(this.lstInspectionField, this.lstInspectionMapping);
        }

        private void btnConditionRemove_Click(object sender, EventArgs e)
        {
            this.RemoveMapping(this.lstConditionField, this.lstConditionMapping);
        }

        /// <summary>
        /// Starts from a clean state by returning all mappings to the list. It then moves each
        /// source field whose name equals a target row name, ignoring case, onto that row. For
        /// example, a source field "inspectionid" maps to the InspectionID row. The loop runs
        /// backwards for the same index reason as in ReadMapping.
        /// </summary>
        private void AutoMapping(ListBox lstSource, ListView lstTarget)
        {
            this.ClearMapping(lstSource, lstTarget);
            if (lstSource.Items == null || lstSource.Items.Count < 1) return;
            int count = lstSource.Items.Count;
            for (int i = count - 1; i >= 0; i--)
            {
                object pSourceObject = lstSource.Items[i];
                if (pSourceObject == null) continue;
                string sSourceField = pSourceObject.ToString();
                if (string.IsNullOrEmpty(sSourceField)) continue;
                ListViewItem pTargetField = this.GetTargetItem(lstTarget, sSourceField);
                if (pTargetField == null) continue;
                lstSource.Items.RemoveAt(i);
                pTargetField.SubItems.Add(sSourceField);
            }
        }

        /// <summary>
        /// Returns the first row whose name equals sField after upper-casing both, or null when
        /// there is no match. Rows with an empty name are skipped.
        /// </summary>
        private ListViewItem GetTargetItem(ListView lstTarget, string sField)
        {
            foreach (ListViewItem item in lstTarget.Items)
            {
                string sTargetField = item.SubItems[0].Text;
                if (string.IsNullOrEmpty(sTargetField)) continue;
                if (sTargetField.ToUpper() == sField.ToUpper())
                    return item;
            }
            return null;
        }

        private void btnInspectionAutoMap_Click(object sender, EventArgs e)
        {
            this.AutoMapping(this.lstInspectionField, this.lstInspectionMapping);
        }

        private void btnConditionAutoMap_Click(object sender, EventArgs e)
        {
            this.AutoMapping(this.lstConditionField, this.lstConditionMapping);
        }

        /// <summary>
        /// Moves every mapped field back to the source list and drops its SubItems[1]. Only
        /// subitems change, not the Items collection, so the foreach stays valid. Rows whose second
        /// column is empty keep that empty subitem.
        /// </summary>
        private void ClearMapping(ListBox lstSource, ListView lstTarget)
        {
            if (lstTarget.Items == null || lstTarget.Items.Count < 1) return;
            foreach (ListViewItem item in lstTarget.Items)
            {
                if (item.SubItems.Count < 2) continue;
                string sSourceField = item.SubItems[1].Text;
                if (string.IsNullOrEmpty(sSourceField)) continue;
                item.SubItems.RemoveAt(1);
                lstSource.Items.Add(sSourceField);
            }
        }

        private void btnInspectionClear_Click(object sender, EventArgs e)
        {
            this.ClearMapping(this.lstInspectionField, this.lstInspectionMapping);
        }

        private void btnConditionClear_Click(object sender, EventArgs e)
        {
            this.ClearMapping(this.lstConditionField, this.lstConditionMapping);
        }

        /// <summary>
        /// Finds the row named exactly "InspectionID" (case-sensitive) and returns its mapped
        /// source field. It returns "" when the row is missing or unmapped. It is used on both list
        /// views, because each has an InspectionID row.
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
        /// Same as GetInspectionIDFld but for the row named exactly "ConditionID", which only the
        /// condition list view has.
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
        /// Converts the rows into a target-name to source-field dictionary, skipping unnamed or
        /// unmapped rows. The result is null when there are no rows at all, and possibly empty
        /// otherwise. Dictionary.Add would throw if two rows had the same name.
        /// </summary>
        private Dictionary<string, string> GetFieldMapping(ListView lstMapping)
        {
            if (lstMapping.Items == null || lstMapping.Items.Count < 1) return null;
            Dictionary<string, string> pMapping = new Dictionary<string, string>();
            foreach (ListViewItem item in lstMapping.Items)
            {
                string sName = item.Text;
                if (string.IsNullOrEmpty(sName)) continue;
                if (item.SubItems.Count < 2) continue;
                string sField = item.SubItems[1].Text;
                if (string.IsNullOrEmpty(sField)) continue;
                pMapping.Add(sName, sField);
            }
            return pMapping;
        }

        /// <summary>
        /// The Import button has two roles. While an import runs it requests cancellation and
        /// disables itself until SetImportRunning(false) re-enables it in ImportSemanticAsync's
        /// finally block. Otherwise it starts a new import.
        /// </summary>
        private async void btnImport_Click(object sender, EventArgs e)
        {
            if (m_pImportCancellation != null)
            {
                m_pImportCancellation.Cancel();
                btnImport.Enabled = false;
                lblImportStatus.Text = "Canceling import...";
                return;
            }

            await this.ImportSemanticAsync();
        }

        /// <summary>
        /// Shared by the button and the semantic "import" command. It refuses to start a second
        /// run. It returns quietly, leaving the previous state intact, if SaveData rejects the UI.
        /// It reads inspections first and stops if none are valid, then reads conditions. An empty
        /// condition list is only a warning. Results and m_bImport are set, and the form closed,
        /// only when every stage finished.
        /// </summary>
        public async Task ImportSemanticAsync()
        {
            if (m_pImportCancellation != null)
            {
                throw new InvalidOperationException("A survey import is already running in this dialog.");
            }

            if (!this.SaveData()) return;

            m_pImportCancellation = new CancellationTokenSource();
            CancellationToken cancellationToken = m_pImportCancellation.Token;
            // Progress created on the UI thread posts UpdateImportProgress back to it, even though
            // reports come from the QueuedTask worker.
            Progress<ImportReadProgress> progress = new Progress<ImportReadProgress>(this.UpdateImportProgress);
            // The total timer spans the whole read; the stage timer is restarted before each stage
            // so TraceImportStage logs per-stage durations.
            Stopwatch totalTimer = Stopwatch.StartNew();
            Stopwatch stageTimer = Stopwatch.StartNew();
            List<Inspection> pInspections = new List<Inspection>();
            List<Condition> pConditions = new List<Condition>();
            bool importSucceeded = false;
            // Set before the try so the matching SetImportRunning(false) in finally always undoes
            // it.
            this.SetImportRunning(true);

            try
            {
                this.lblImportStatus.Text = "Opening inspection datasource...";
                RowCursor pInspectionCursor = await this.OpenSurveyCursorAsync(this.m_pImportSettings.InspectionTable);
                if (pInspectionCursor == null)
                {
                    ServiceModule.ShowMsg("Could not open the inspection datasource.", MessageCategory.Warning);
                    // Returning inside the try still runs the finally block; importSucceeded stays
                    // false, so nothing is stored.
                    return;
                }
                TraceImportStage("Opened inspection datasource", stageTimer);

                stageTimer.Restart();
                pInspections = await this.GetInspectionList(
                    pInspectionCursor,
                    this.m_pImportSettings.InspectionMappings,
                    cancellationToken,
                    progress);
                TraceImportStage("Read inspection records", stageTimer, pInspections.Count);
                if (pInspections.Count < 1)
                {
                    ServiceModule.ShowMsg("Inspection data is empty.", MessageCategory.Warning);
                    return;
                }

                stageTimer.Restart();
                this.lblImportStatus.Text = "Opening condition datasource...";
                RowCursor pConditionCursor = await this.OpenSurveyCursorAsync(this.m_pImportSettings.ConditionTable);
                if (pConditionCursor == null)
                {
                    ServiceModule.ShowMsg("Could not open the condition datasource.", MessageCategory.Warning);
                    return;
                }
                TraceImportStage("Opened condition datasource", stageTimer);

                stageTimer.Restart();
                pConditions = await this.GetConditionList(
                    pConditionCursor,
                    this.m_pImportSettings.ConditionMappings,
                    cancellationToken,
                    progress);
                TraceImportStage("Read condition records", stageTimer, pConditions.Count);

                if (pConditions.Count < 1)
                {
                    ServiceModule.ShowMsg("No valid condition records were found. Inspection records will be imported without conditions.", MessageCategory.Warning);
                }
                // Reached only when both read stages finished without an exception.
                importSucceeded = true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation comes from ThrowIfCancellationRequested in the readers. It only
                // updates the status label and shows no message box.
                this.lblImportStatus.Text = "Import canceled.";
                System.Diagnostics.Debug.WriteLine("[Inspection Import] Import canceled after " + totalTimer.Elapsed.TotalSeconds.ToString("0.000") + " seconds.");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("[Inspection Import] Import failed: " + ex?.ToString());
                // Any other failure is logged in full and shown to the user with its message; the
                // dialog stays open with the previous results untouched.
                ServiceModule.ShowMsg("Inspection import failed. " + ex.Message, MessageCategory.Warning);
            }
            finally
            {
                totalTimer.Stop();
                System.Diagnostics.Debug.WriteLine("[Inspection Import] Data reading finished in " + totalTimer.Elapsed.TotalSeconds.ToString("0.000") + " seconds.");
                // The token source is disposed and cleared before SetImportRunning(false), so the
                // button reads Import again and a new import may start.
                this.m_pImportCancellation?.Dispose();
                this.m_pImportCancellation = null;
                this.SetImportRunning(false);
            }

            if (!importSucceeded)
            {
                return;
            }

            // Results are assigned only on success, so a failed or canceled run never replaces
            // earlier lists.
            this.m_pInspections = pInspections;
            this.m_pConditions = pConditions;
            this.m_bImport = true;
            this.Close();
        }
        /// <summary>
        /// Opens a row cursor on the named datasource using the current radio selection, which
        /// SaveData has just copied into the settings. It returns null with no active map, an empty
        /// name or no matching layer or table. The caller passes the cursor to a reader that
        /// disposes it.
        /// </summary>
        private async Task<RowCursor> OpenSurveyCursorAsync(string datasourceName)
        {
            Map map = MapView.Active?.Map;
            if (map == null || string.IsNullOrEmpty(datasourceName))
            {
                return null;
            }

            if (this.optFeatureLayer.Checked)
            {
                FeatureLayer layer = map.FindLayers(datasourceName, true).OfType<FeatureLayer>().FirstOrDefault();
                return layer == null ? null : await LayerWrapper.Search(layer);
            }

            StandaloneTable table = map.FindStandaloneTables(datasourceName).FirstOrDefault();
            return table == null ? null : await LayerWrapper.Search(table);
        }

        /// <summary>
        /// Reads inspections on QueuedTask, ArcGIS Pro's main CIM thread, where row access must
        /// happen. It prepares one mapper from the field mapping and counts rows, rows with a bad
        /// key and other conversion failures. A row is kept only if InspectionID maps and is
        /// positive; the remaining mapped fields are then filled and their failures counted without
        /// dropping the row.
        /// </summary>
        private Task<List<Inspection>> GetInspectionList(
            RowCursor pRowCursor,
            Dictionary<string, string> pFieldMapping,
            CancellationToken cancellationToken,
            IProgress<ImportReadProgress> progress)
        {
            return QueuedTask.Run(() =>
            {
                List<Inspection> pListData = new List<Inspection>();
                PreparedSurveyRowMapper<Inspection> mapper = new PreparedSurveyRowMapper<Inspection>(pFieldMapping);
                int rowCount = 0;
                int invalidKeyRows = 0;
                int mappingErrorCount = 0;
                // The reader owns the cursor and disposes it however the loop ends, including on
                // cancellation.
                using (pRowCursor)
                {
                    while (pRowCursor.MoveNext())
                    {
                        rowCount++;
                        // The test is true when rowCount is a multiple of 256 (256, 512, …), so
                        // cancellation is noticed within 255 rows. Progress is reported every 500
                        // rows.
                        if ((rowCount & 255) == 0) cancellationToken.ThrowIfCancellationRequested();
                        if (rowCount % 500 == 0)
                        {
                            progress?.Report(new ImportReadProgress("Reading inspections", rowCount));
                        }

                        // Each Row is disposed at the end of its iteration, including when
                        // continue skips it.
                        using (ArcGIS.Core.Data.Row pRow = pRowCursor.Current)
                        {
                            Inspection pInspection = new Inspection();
                            if (!mapper.TryMapRequired(pRow, pInspection, "InspectionID"))
                            {
                                invalidKeyRows++;
                                continue;
                            }
                            if (pInspection.InspectionID <= 0)
                            {
                                invalidKeyRows++;
                                continue;
                            }
                            // InspectionID is excluded because TryMapRequired has already set it;
                            // the returned count of failed conversions is only logged.
                            mappingErrorCount += mapper.MapRemaining(pRow, pInspection, "InspectionID", null);
                            pListData.Add(pInspection);
                        }
                    }
                }
                // A final check catches a cancel requested during the last rows before the list is
                // returned. The closing report shows the exact total, for example 1234 rows
                // reports 500, 1000 and then 1234.
                cancellationToken.ThrowIfCancellationRequested();
                progress?.Report(new ImportReadProgress("Reading inspections", rowCount));
                System.Diagnostics.Debug.WriteLine("[Inspection Import] Inspection cursor rows=" + rowCount.ToString() + ", imported=" + pListData.Count.ToString() + ", invalid IDs=" + invalidKeyRows.ToString() + ", other conversion failures=" + mappingErrorCount.ToString() + ", prepared mappings=" + mapper.MappingCount.ToString() + ".");
                return pListData;
            });
        }

        /// <summary>
        /// Reads conditions like GetInspectionList, but a row needs two positive keys, ConditionID
        /// and InspectionID. The checks short-circuit in order, so InspectionID is not mapped once
        /// ConditionID fails, and a row failing either counts once as invalid. MapRemaining skips
        /// both keys.
        /// </summary>
        private Task<List<Condition>> GetConditionList(
            RowCursor pRowCursor,
            Dictionary<string, string> pFieldMapping,
            CancellationToken cancellationToken,
            IProgress<ImportReadProgress> progress)
        {
            return QueuedTask.Run(() =>
            {
                List<Condition> pListData = new List<Condition>();
                PreparedSurveyRowMapper<Condition> mapper = new PreparedSurveyRowMapper<Condition>(pFieldMapping);
                int rowCount = 0;
                int invalidKeyRows = 0;
                int mappingErrorCount = 0;
                using (pRowCursor)
                {
                    while (pRowCursor.MoveNext())
                    {
                        rowCount++;
                        if ((rowCount & 255) == 0) cancellationToken.ThrowIfCancellationRequested();
                        if (rowCount % 500 == 0)
                        {
                            progress?.Report(new ImportReadProgress("Reading conditions", rowCount));
                        }

                        using (ArcGIS.Core.Data.Row pRow = pRowCursor.Current)
                        {
                            Condition pCondition = new Condition();
                            if (!mapper.TryMapRequired(pRow, pCondition, "ConditionID") ||
                                pCondition.ConditionID <= 0 ||
                                !mapper.TryMapRequired(pRow, pCondition, "InspectionID") ||
                                pCondition.InspectionID <= 0)
                            {
                                invalidKeyRows++;
                                continue;
                            }
                            mappingErrorCount += mapper.MapRemaining(pRow, pCondition, "ConditionID", "InspectionID");
                            pListData.Add(pCondition);
                        }
                    }
                }
                cancellationToken.ThrowIfCancellationRequested();
                progress?.Report(new ImportReadProgress("Reading conditions", rowCount));
                System.Diagnostics.Debug.WriteLine("[Inspection Import] Condition cursor rows=" + rowCount.ToString() + ", imported=" + pListData.Count.ToString() + ", invalid IDs=" + invalidKeyRows.ToString() + ", other conversion failures=" + mappingErrorCount.ToString() + ", prepared mappings=" + mapper.MappingCount.ToString() + ".");
                return pListData;
            });
        }

        /// <summary>
        /// Locks the configuration during a read by disabling the tabs, the type radios and
        /// Open/Save, and hides the title-bar control box so the dialog cannot be closed mid-read.
        /// Import always stays enabled and is relabelled Cancel while running.
        /// </summary>
        private void SetImportRunning(bool isRunning)
        {
            this.UseWaitCursor = isRunning;
            this.ControlBox = !isRunning;
            this.tab.Enabled = !isRunning;
            this.optFeatureLayer.Enabled = !isRunning;
            this.optTable.Enabled = !isRunning;
            this.btnOpen.Enabled = !isRunning;
            this.btnSave.Enabled = !isRunning;
            this.btnImport.Enabled = true;
            this.btnImport.Text = isRunning ? "Cancel" : "Import";
        }

        /// <summary>
        /// Progress callbacks are posted asynchronously and may arrive after the form is disposed,
        /// so those and null reports are ignored. N0 adds group separators from the current
        /// culture, for example 12500 becomes "12,500" in English cultures.
        /// </summary>
        private void UpdateImportProgress(ImportReadProgress progress)
        {
            if (progress == null || this.IsDisposed) return;
            this.lblImportStatus.Text = progress.Stage + ": " + progress.RowCount.ToString("N0") + " rows";
        }

        /// <summary>
        /// A recordCount of -1 (the default) omits the records suffix, while 0 is still printed.
        /// For example, a stage of 1.2345 seconds with 10 records logs "Read inspection records in
        /// 1.235 seconds, records=10."
        /// </summary>
        private static void TraceImportStage(string stage, Stopwatch timer, int recordCount = -1)
        {
            string recordText = recordCount >= 0 ? ", records=" + recordCount.ToString() : string.Empty;
            System.Diagnostics.Debug.WriteLine("[Inspection Import] " + stage + " in " + timer.Elapsed.TotalSeconds.ToString("0.000") + " seconds" + recordText + ".");
        }

        /// <summary>
        /// Immutable snapshot passed from the reading thread to the UI thread through Progress, so
        /// the values cannot change after reporting.
        /// </summary>
        private sealed class ImportReadProgress
        {
            public ImportReadProgress(string stage, int rowCount)
            {
                this.Stage = stage;
                this.RowCount = rowCount;
            }

            public string Stage { get; }
            public int RowCount { get; }
        }

        /// <summary>
        /// Runs SaveData first so the file reflects the current controls; nothing is written if
        /// validation fails. The whole settings object is written as indented Newtonsoft JSON, even
        /// though the dialog offers a .dat extension.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (!this.SaveData()) return;
            if (this.m_pImportSettings == null) return;
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "DAT files (*.dat)|*.dat|All files (*.*)|*.*";
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                var filePath = saveFileDialog.FileName;
                string sJsonContent = JsonConvert.SerializeObject(this.m_pImportSettings, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(filePath, sJsonContent);
            }
        }

        /// <summary>
        /// Loads a JSON settings file into m_pImportSettings and reapplies it to the controls. A
        /// JSON null result leaves the current settings unchanged. Read or parse errors show a
        /// warning and keep the existing settings.
        /// </summary>
        private void btnOpen_Click(object sender, EventArgs e)
        {
            var openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "DAT files (*.dat)|*.dat|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    var filePath = openFileDialog.FileName;
                    using (var reader = new StreamReader(filePath))
                    {
                        string jsonString = reader.ReadToEnd();
                        SurveyImportSettings pSurveyImportSettings = JsonConvert.DeserializeObject<SurveyImportSettings>(jsonString);
                        if (pSurveyImportSettings != null)
                        {
                            this.m_pImportSettings = pSurveyImportSettings;
                            ReadDataAsync();
                        }
                    }
                }
                catch (Exception)
                {
                    ServiceModule.ShowMsg("Could not read survey import settings data.", MessageCategory.Warning);
                }
            }
        }

#region Semantic API

/// <summary>
/// Builds a read-only snapshot of the dialog for automation. Mappings come from MappingRows, so
/// keys are case-insensitive. canImport requires that no import is running and no validation error
/// exists. importReady and importCompleted both mirror m_bImport, and the counts are 0 until an
/// import has stored results.
/// </summary>
public IReadOnlyDictionary<string, object> ReadSemanticState()
{
    IReadOnlyDictionary<string, string> inspectionMappings = MappingRows(lstInspectionMapping);
    IReadOnlyDictionary<string, string> conditionMappings = MappingRows(lstConditionMapping);
    IReadOnlyList<string> importValidationErrors = GetImportValidationErrors(inspectionMappings, conditionMappings);
    bool importRunning = m_pImportCancellation != null;

    return new Dictionary<string, object>
    {
        ["title"] = Text,
        ["assetKind"] = "pipe",
        ["datasourceType"] = optTable.Checked ? "table" : "featureLayer",
        ["datasourceTypeOptions"] = new[] { "table", "featureLayer" },
        ["inspectionSource"] = cmbTableInspection.Text,
        ["inspectionSourceOptions"] = ComboOptions(cmbTableInspection),
        ["conditionSource"] = cmbTableCondition.Text,
        ["conditionSourceOptions"] = ComboOptions(cmbTableCondition),
        ["inspectionSourceFields"] = ListBoxItems(lstInspectionField),
        ["conditionSourceFields"] = ListBoxItems(lstConditionField),
        ["inspectionTargetFields"] = lstInspectionMapping.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray(),
        ["conditionTargetFields"] = lstConditionMapping.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray(),
        ["inspectionMappings"] = inspectionMappings,
        ["conditionMappings"] = conditionMappings,
        ["inspectionMappingCount"] = inspectionMappings.Count,
        ["conditionMappingCount"] = conditionMappings.Count,
        ["canAutoMapInspections"] = CanAutoMap(lstInspectionField, inspectionMappings),
        ["canAutoMapConditions"] = CanAutoMap(lstConditionField, conditionMappings),
        ["canImport"] = !importRunning && importValidationErrors.Count == 0,
        ["importInProgress"] = importRunning,
        ["importValidationErrors"] = importValidationErrors,
        ["importReady"] = m_bImport,
        ["importCompleted"] = m_bImport,
        ["importedInspectionCount"] = m_pInspections?.Count ?? 0,
        ["importedConditionCount"] = m_pConditions?.Count ?? 0
    };
}

/// <summary>
/// Applies one writable value by element ID. Source and mapping writes reset m_bImport here, and
/// SetDatasourceType resets it itself. Setting a source writes the combo Text directly, returns
/// current mappings to the list and reloads the fields. Unknown IDs throw an
/// InvalidOperationException passed through ScoringInputDiagnostic.Attach.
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
            throw ScoringInputDiagnostic.Attach(new InvalidOperationException($"Unknown survey import element '{elementId}'."), "unknown", "elementId", "datasourceType, inspectionSource, conditionSource, inspectionMappings or conditionMappings", System.Text.Json.JsonSerializer.Serialize(elementId), "Use one of the writable survey import element IDs.");
    }
}

/// <summary>
/// Runs one command by ID. "save" validates and then runs SaveData, which updates m_pImportSettings
/// in memory but writes no file. "import" throws if an import is running or the configuration is
/// invalid. After the awaited run it throws when m_bImport is still false, which covers SaveData
/// rejection, empty inspections, cancellation and handled errors.
/// </summary>
public async Task InvokeSemanticCommandAsync(string elementId)
{
    switch (elementId)
    {
        case "close":
        case "cancel":
            Close();
            break;
        case "save":
            ThrowIfImportConfigurationInvalid();
            if (!SaveData()) throw new InvalidOperationException("Survey import settings could not be saved.");
            break;
        case "autoMapInspections":
            ThrowIfImportRunning();
            AutoMapping(lstInspectionField, lstInspectionMapping);
            m_bImport = false;
            break;
        case "autoMapConditions":
            ThrowIfImportRunning();
            AutoMapping(lstConditionField, lstConditionMapping);
            m_bImport = false;
            break;
        case "import":
            ThrowIfImportRunning();
            ThrowIfImportConfigurationInvalid();
            m_bImport = false;
            await ImportSemanticAsync();
            if (!m_bImport)
            {
                throw new InvalidOperationException("Survey data import did not complete. Review the import status and datasource contents.");
            }
            break;
        default:
            throw new InvalidOperationException($"Unknown survey import command '{elementId}'.");
    }
}

/// <summary>
/// Normalize folds case, underscores, hyphens and surrounding spaces, so "Feature_Layer",
/// "feature-layer" and "FeatureLayer" all select Feature Layer. The combos are rebuilt explicitly
/// because re-checking an already checked radio raises no event. An unknown type throws before any
/// rebuild.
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
            throw ScoringInputDiagnostic.Attach(new InvalidOperationException($"Unknown datasource type '{datasourceType}'."), "invalidValue", "value", "table or featureLayer", System.Text.Json.JsonSerializer.Serialize(datasourceType), "Use table or featureLayer; the existing case, underscore and hyphen normalization is retained.");
    }
    ResetDatasourceCombox();
}

private void ThrowIfImportRunning()
{
    if (m_pImportCancellation != null) throw new InvalidOperationException("A survey import is already running in this dialog.");
}

/// <summary>
/// Joins every validation message into one exception so automation callers see all problems at
/// once.
/// </summary>
private void ThrowIfImportConfigurationInvalid()
{
    IReadOnlyList<string> errors = GetImportValidationErrors(MappingRows(lstInspectionMapping), MappingRows(lstConditionMapping));
    if (errors.Count > 0) throw new InvalidOperationException(string.Join(" ", errors));
}

/// <summary>
/// Collects all problems instead of stopping at the first. Whitespace-only datasource names count
/// as missing. The key lookups work on MappingRows' case-insensitive dictionaries, so they match
/// the rows built from the property names.
/// </summary>
private IReadOnlyList<string> GetImportValidationErrors(
    IReadOnlyDictionary<string, string> inspectionMappings,
    IReadOnlyDictionary<string, string> conditionMappings)
{
    List<string> errors = new List<string>();
    if (string.IsNullOrWhiteSpace(cmbTableInspection.Text)) errors.Add("Select an inspection datasource.");
    if (string.IsNullOrWhiteSpace(cmbTableCondition.Text)) errors.Add("Select a condition datasource.");
    if (!inspectionMappings.ContainsKey("InspectionID")) errors.Add("Map the inspection InspectionID field.");
    if (!conditionMappings.ContainsKey("ConditionID")) errors.Add("Map the condition ConditionID field.");
    if (!conditionMappings.ContainsKey("InspectionID")) errors.Add("Map the condition InspectionID field.");
    return errors;
}
/// <summary>
/// True when any source field is left to match or any mapping exists, since AutoMapping first
/// returns existing mappings to the list.
/// </summary>
private static bool CanAutoMap(ListBox sourceFields, IReadOnlyDictionary<string, string> mappings)
{
    return sourceFields.Items.Count > 0 || mappings.Count > 0;
}

/// <summary>
/// Case-insensitive target-to-source dictionary of the mapped rows. Whitespace-only fields are
/// skipped, and a later row with the same name overwrites an earlier one instead of throwing.
/// </summary>
private static IReadOnlyDictionary<string, string> MappingRows(ListView listView)
{
    Dictionary<string, string> mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    foreach (ListViewItem row in listView.Items)
    {
        if (row.SubItems.Count < 2) continue;
        string sourceField = row.SubItems[1].Text;
        if (string.IsNullOrWhiteSpace(sourceField)) continue;
        mappings[row.Text] = sourceField;
    }
    return mappings;
}

/// <summary>
/// Replaces one side's mappings with the given set and validates every entry before changing
/// anything, so a bad entry leaves the UI untouched. Allowed source fields are the unmapped list
/// plus fields already mapped, so a field can move between targets. A source used twice is
/// rejected. Targets left out of the payload end up unmapped.
/// </summary>
private static void SetMappings(ListBox sourceFields, ListView targetMappings, object value)
{
    string rootPath;
    IReadOnlyDictionary<string, string> mappings = ParseMappings(value, out rootPath);
    HashSet<string> knownFields = new HashSet<string>(ListBoxItems(sourceFields).Concat(MappingRows(targetMappings).Values), StringComparer.OrdinalIgnoreCase);
    HashSet<string> assignedFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    foreach (var mapping in mappings)
    {
        ListViewItem target = targetMappings.Items.Cast<ListViewItem>().FirstOrDefault(row => string.Equals(row.Text, mapping.Key, StringComparison.OrdinalIgnoreCase));
        if (target == null) throw ScoringInputDiagnostic.Attach(new InvalidOperationException($"Unknown target field '{mapping.Key}'."), "invalidValue", ScoringInputDiagnostic.PropertyPath(rootPath, mapping.Key), "target field present in the current mapping rows", System.Text.Json.JsonSerializer.Serialize(mapping.Key), "Choose a target field from the current inspection or condition mapping rows.");
        if (!knownFields.Contains(mapping.Value)) throw ScoringInputDiagnostic.Attach(new InvalidOperationException($"Unknown source field '{mapping.Value}'."), "invalidValue", ScoringInputDiagnostic.PropertyPath(rootPath, mapping.Key), "source field available in the current datasource", System.Text.Json.JsonSerializer.Serialize(mapping.Value), "Choose a source field from the current datasource fields.");
        if (!assignedFields.Add(mapping.Value)) throw ScoringInputDiagnostic.Attach(new InvalidOperationException($"Source field '{mapping.Value}' is mapped more than once."), "invalidValue", ScoringInputDiagnostic.PropertyPath(rootPath, mapping.Key), "source field assigned to one target", System.Text.Json.JsonSerializer.Serialize(mapping.Value), "Choose a source field that is not already assigned to another target.");
    }
    // Example: {"InspectionID":"INSP_ID"} with INSP_ID in the list passes validation. All rows are
    // then cleared, the InspectionID row gets INSP_ID, and INSP_ID leaves the list.
    ClearExistingMappings(sourceFields, targetMappings);
    foreach (var mapping in mappings)
    {
        ListViewItem target = targetMappings.Items.Cast<ListViewItem>().First(row => string.Equals(row.Text, mapping.Key, StringComparison.OrdinalIgnoreCase));
        if (target.SubItems.Count > 1) target.SubItems[1].Text = mapping.Value; else target.SubItems.Add(mapping.Value);
        RemoveListBoxItem(sourceFields, mapping.Value);
    }
}

/// <summary>
/// Convenience form that parses the same way but drops the diagnostic path.
/// </summary>
private static IReadOnlyDictionary<string, string> ParseMappings(object value)
{
    string path;
    return ParseMappings(value, out path);
}

/// <summary>
/// Accepts null or blank text as an empty mapping and returns an already-typed dictionary
/// unchanged. Anything else is parsed as JSON text. A top-level "value" property is unwrapped once
/// and path extended, for error reporting. The root must then be an object. Non-string properties
/// are ignored and keys compare case-insensitively.
/// </summary>
private static IReadOnlyDictionary<string, string> ParseMappings(object value, out string path)
{
    path = "value";
    if (value == null) return new Dictionary<string, string>();
    if (value is IReadOnlyDictionary<string, string> typed) return typed;
    string jsonText = ToStringValue(value).Trim();
    if (string.IsNullOrEmpty(jsonText)) return new Dictionary<string, string>();
    try
    {
        // The document is disposed when the method exits; the strings are copied into the
        // dictionary before that.
        using var document = System.Text.Json.JsonDocument.Parse(jsonText);
        var root = document.RootElement;
        if (root.ValueKind == System.Text.Json.JsonValueKind.Object && root.TryGetProperty("value", out var payload))
        {
            root = payload;
            path = ScoringInputDiagnostic.PropertyPath(path, "value");
        }
        if (root.ValueKind != System.Text.Json.JsonValueKind.Object) throw ScoringInputDiagnostic.Attach(new InvalidOperationException("Mappings must be a JSON object of targetField: sourceField."), "wrongType", path, "JSON mapping object", ScoringInputDiagnostic.Describe(root), "Supply a JSON object whose target-field properties contain source-field strings.");
        try
        {
            return root.EnumerateObject()
                .Where(property => property.Value.ValueKind == System.Text.Json.JsonValueKind.String)
                .ToDictionary(property => property.Name, property => property.Value.GetString() ?? string.Empty, StringComparer.OrdinalIgnoreCase);
        }
        catch (ArgumentException innerException)
        {
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var property in root.EnumerateObject().Where(candidate => candidate.Value.ValueKind == System.Text.Json.JsonValueKind.String))
            {
                if (!seen.Add(property.Name))
                {
                    ScoringInputDiagnostic.Attach(innerException, "duplicate", ScoringInputDiagnostic.PropertyPath(path, property.Name), "one string-valued mapping per case-insensitive target field", System.Text.Json.JsonSerializer.Serialize(property.Name), "Remove the duplicate target-field mapping; nonstring properties remain ignored.");
                    break;
                }
            }
            throw;
        }
    }
    catch (System.Text.Json.JsonException ex)
    {
        // Malformed JSON from Parse is rethrown as InvalidOperationException with the
        // JsonException kept as inner; the wrongType exception thrown above is not a JsonException
        // and passes through unchanged.
        throw ScoringInputDiagnostic.Attach(new InvalidOperationException("Invalid survey import mapping JSON. " + ex.Message, ex), "invalidJson", "value", "valid mapping JSON", "malformed JSON text", "Supply valid JSON text containing an object of target-field to source-field mappings.");
    }
}

/// <summary>
/// Unmaps every row, including rows whose second column is blank. A field goes back to the source
/// list only if the list does not already contain it (ignoring case), so repeated calls add no
/// duplicates.
/// </summary>
private static void ClearExistingMappings(ListBox sourceFields, ListView targetMappings)
{
    foreach (ListViewItem row in targetMappings.Items)
    {
        if (row.SubItems.Count < 2) continue;
        string sourceField = row.SubItems[1].Text;
        row.SubItems.RemoveAt(1);
        if (!string.IsNullOrWhiteSpace(sourceField) && !ContainsListBoxItem(sourceFields, sourceField)) sourceFields.Items.Add(sourceField);
    }
}

/// <summary>
/// Scans from the end and removes only the last case-insensitive match, leaving earlier duplicates
/// in place.
/// </summary>
private static void RemoveListBoxItem(ListBox listBox, string value)
{
    for (int index = listBox.Items.Count - 1; index >= 0; index--)
    {
        if (string.Equals(Convert.ToString(listBox.Items[index]), value, StringComparison.OrdinalIgnoreCase))
        {
            listBox.Items.RemoveAt(index);
            return;
        }
    }
}

private static bool ContainsListBoxItem(ListBox listBox, string value)
{
    return listBox.Items.Cast<object>().Any(item => string.Equals(Convert.ToString(item), value, StringComparison.OrdinalIgnoreCase));
}

/// <summary>
/// Item texts of the combo, without null or empty entries.
/// </summary>
private static IReadOnlyList<string> ComboOptions(ComboBox combo)
{
    return combo.Items.Cast<object>().Select(Convert.ToString).Where(item => !string.IsNullOrEmpty(item)).ToArray();
}

/// <summary>
/// Item texts of the list box, without null or empty entries; SetMappings uses them as the known
/// unmapped fields.
/// </summary>
private static IReadOnlyList<string> ListBoxItems(ListBox listBox)
{
    return listBox.Items.Cast<object>().Select(Convert.ToString).Where(item => !string.IsNullOrEmpty(item)).ToArray();
}

private static string ToStringValue(object value)
{
    // Convert.ToString turns null into an empty string; the ?? also covers objects whose ToString
    // returns null.
    return Convert.ToString(value) ?? string.Empty;
}

private static string Normalize(string value)
{
    // Example: " Feature_Layer" becomes "featurelayer"; removals happen before Trim and
    // lower-casing.
    return value.Replace("_", string.Empty).Replace("-", string.Empty).Trim().ToLowerInvariant();
}

#endregion API

#region UI Init Code

        /// <summary>
        /// Disposes designer components when present, then lets the base form release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires every click, selection and radio handler.
        /// Each tab holds a parallel set: datasource combo, source-field list box, mapping list
        /// view and Add/Remove/Auto Map/Clear buttons. InitControl runs after this, so its optTable
        /// change reaches the wired handler.
        /// </summary>
        private void InitializeComponent()
        {
            tab = new TabControl();
            tabInspection = new TabPage();
            btnInspectionClear = new Button();
            btnInspectionAutoMap = new Button();
            btnInspectionRemove = new Button();
            btnInspectionAdd = new Button();
            lstInspectionMapping = new ListView();
            label3 = new Label();
            label2 = new Label();
            lstInspectionField = new ListBox();
            cmbTableInspection = new ComboBox();
            label1 = new Label();
            tabCondition = new TabPage();
            btnConditionClear = new Button();
            btnConditionAutoMap = new Button();
            btnConditionRemove = new Button();
            btnConditionAdd = new Button();
            lstConditionMapping = new ListView();
            label4 = new Label();
            label5 = new Label();
            lstConditionField = new ListBox();
            cmbTableCondition = new ComboBox();
            label6 = new Label();
            btnImport = new Button();
            label7 = new Label();
            optFeatureLayer = new RadioButton();
            optTable = new RadioButton();
            btnOpen = new Button();
            btnSave = new Button();
            lblImportStatus = new Label();
            tab.SuspendLayout();
            tabInspection.SuspendLayout();
            tabCondition.SuspendLayout();
            SuspendLayout();
            // 
            // tab
            // 
            tab.Controls.Add(tabInspection);
            tab.Controls.Add(tabCondition);
            tab.Location = new System.Drawing.Point(3, 42);
            tab.Name = "tab";
            tab.SelectedIndex = 0;
            tab.Size = new System.Drawing.Size(704, 360);
            tab.TabIndex = 1;
            // 
            // tabInspection
            // 
            tabInspection.Controls.Add(btnInspectionClear);
            tabInspection.Controls.Add(btnInspectionAutoMap);
            tabInspection.Controls.Add(btnInspectionRemove);
            tabInspection.Controls.Add(btnInspectionAdd);
            tabInspection.Controls.Add(lstInspectionMapping);
            tabInspection.Controls.Add(label3);
            tabInspection.Controls.Add(label2);
            tabInspection.Controls.Add(lstInspectionField);
            tabInspection.Controls.Add(cmbTableInspection);
            tabInspection.Controls.Add(label1);
            tabInspection.Location = new System.Drawing.Point(4, 29);
            tabInspection.Name = "tabInspection";
            tabInspection.Padding = new Padding(3);
            tabInspection.Size = new System.Drawing.Size(696, 327);
            tabInspection.TabIndex = 0;
            tabInspection.Text = "Inspections";
            tabInspection.UseVisualStyleBackColor = true;
            // 
            // btnInspectionClear
            // 
            btnInspectionClear.Location = new System.Drawing.Point(165, 188);
            btnInspectionClear.Name = "btnInspectionClear";
            btnInspectionClear.Size = new System.Drawing.Size(94, 29);
            btnInspectionClear.TabIndex = 35;
            btnInspectionClear.Text = "Clear";
            btnInspectionClear.UseVisualStyleBackColor = true;
            btnInspectionClear.Click += btnInspectionClear_Click;
            // 
            // btnInspectionAutoMap
            // 
            btnInspectionAutoMap.Location = new System.Drawing.Point(165, 153);
            btnInspectionAutoMap.Name = "btnInspectionAutoMap";
            btnInspectionAutoMap.Size = new System.Drawing.Size(94, 29);
            btnInspectionAutoMap.TabIndex = 34;
            btnInspectionAutoMap.Text = "Auto Map";
            btnInspectionAutoMap.UseVisualStyleBackColor = true;
            btnInspectionAutoMap.Click += btnInspectionAutoMap_Click;
            // 
            // btnInspectionRemove
            // 
            btnInspectionRemove.Location = new System.Drawing.Point(165, 118);
            btnInspectionRemove.Name = "btnInspectionRemove";
            btnInspectionRemove.Size = new System.Drawing.Size(94, 29);
            btnInspectionRemove.TabIndex = 33;
            btnInspectionRemove.Text = "Remove";
            btnInspectionRemove.UseVisualStyleBackColor = true;
            btnInspectionRemove.Click += btnInspectionRemove_Click;
            // 
            // btnInspectionAdd
            // 
            btnInspectionAdd.Location = new System.Drawing.Point(165, 83);
            btnInspectionAdd.Name = "btnInspectionAdd";
            btnInspectionAdd.Size = new System.Drawing.Size(94, 29);
            btnInspectionAdd.TabIndex = 32;
            btnInspectionAdd.Text = "Add";
            btnInspectionAdd.UseVisualStyleBackColor = true;
            btnInspectionAdd.Click += btnInspectionAdd_Click;
            // 
            // lstInspectionMapping
            // 
            lstInspectionMapping.Location = new System.Drawing.Point(262, 83);
            lstInspectionMapping.Name = "lstInspectionMapping";
            lstInspectionMapping.Size = new System.Drawing.Size(427, 224);
            lstInspectionMapping.TabIndex = 24;
            lstInspectionMapping.UseCompatibleStateImageBehavior = false;
            lstInspectionMapping.View = View.Details;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(262, 56);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(108, 20);
            label3.TabIndex = 23;
            label3.Text = "Field mapping:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(9, 56);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(131, 20);
            label2.TabIndex = 22;
            label2.Text = "Source data fields:";
            // 
            // lstInspectionField
            // 
            lstInspectionField.FormattingEnabled = true;
            lstInspectionField.ItemHeight = 20;
            lstInspectionField.Location = new System.Drawing.Point(9, 83);
            lstInspectionField.Name = "lstInspectionField";
            lstInspectionField.Size = new System.Drawing.Size(150, 224);
            lstInspectionField.TabIndex = 21;
            // 
            // cmbTableInspection
            // 
            cmbTableInspection.FormattingEnabled = true;
            cmbTableInspection.Location = new System.Drawing.Point(262, 13);
            cmbTableInspection.Margin = new Padding(3, 4, 3, 4);
            cmbTableInspection.Name = "cmbTableInspection";
            cmbTableInspection.Size = new System.Drawing.Size(148, 28);
            cmbTableInspection.TabIndex = 20;
            cmbTableInspection.SelectedIndexChanged += cmbTableInspection_SelectedIndexChanged;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(9, 16);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(157, 20);
            label1.TabIndex = 0;
            label1.Text = "Inspection datasource:";
            // 
            // tabCondition
            // 
            tabCondition.Controls.Add(btnConditionClear);
            tabCondition.Controls.Add(btnConditionAutoMap);
            tabCondition.Controls.Add(btnConditionRemove);
            tabCondition.Controls.Add(btnConditionAdd);
            tabCondition.Controls.Add(lstConditionMapping);
            tabCondition.Controls.Add(label4);
            tabCondition.Controls.Add(label5);
            tabCondition.Controls.Add(lstConditionField);
            tabCondition.Controls.Add(cmbTableCondition);
            tabCondition.Controls.Add(label6);
            tabCondition.Location = new System.Drawing.Point(4, 29);
            tabCondition.Name = "tabCondition";
            tabCondition.Padding = new Padding(3);
            tabCondition.Size = new System.Drawing.Size(696, 327);
            tabCondition.TabIndex = 1;
            tabCondition.Text = "Conditions";
            tabCondition.UseVisualStyleBackColor = true;
            // 
            // btnConditionClear
            // 
            btnConditionClear.Location = new System.Drawing.Point(173, 190);
            btnConditionClear.Name = "btnConditionClear";
            btnConditionClear.Size = new System.Drawing.Size(94, 29);
            btnConditionClear.TabIndex = 45;
            btnConditionClear.Text = "Clear";
            btnConditionClear.UseVisualStyleBackColor = true;
            btnConditionClear.Click += btnConditionClear_Click;
            // 
            // btnConditionAutoMap
            // 
            btnConditionAutoMap.Location = new System.Drawing.Point(173, 155);
            btnConditionAutoMap.Name = "btnConditionAutoMap";
            btnConditionAutoMap.Size = new System.Drawing.Size(94, 29);
            btnConditionAutoMap.TabIndex = 44;
            btnConditionAutoMap.Text = "Auto Map";
            btnConditionAutoMap.UseVisualStyleBackColor = true;
            btnConditionAutoMap.Click += btnConditionAutoMap_Click;
            // 
            // btnConditionRemove
            // 
            btnConditionRemove.Location = new System.Drawing.Point(173, 120);
            btnConditionRemove.Name = "btnConditionRemove";
            btnConditionRemove.Size = new System.Drawing.Size(94, 29);
            btnConditionRemove.TabIndex = 43;
            btnConditionRemove.Text = "Remove >";
            btnConditionRemove.UseVisualStyleBackColor = true;
            btnConditionRemove.Click += btnConditionRemove_Click;
            // 
            // btnConditionAdd
            // 
            btnConditionAdd.Location = new System.Drawing.Point(173, 85);
            btnConditionAdd.Name = "btnConditionAdd";
            btnConditionAdd.Size = new System.Drawing.Size(94, 29);
            btnConditionAdd.TabIndex = 42;
            btnConditionAdd.Text = "Add >";
            btnConditionAdd.UseVisualStyleBackColor = true;
            btnConditionAdd.Click += btnConditionAdd_Click;
            // 
            // lstConditionMapping
            // 
            lstConditionMapping.Location = new System.Drawing.Point(270, 85);
            lstConditionMapping.Name = "lstConditionMapping";
            lstConditionMapping.Size = new System.Drawing.Size(419, 220);
            lstConditionMapping.TabIndex = 41;
            lstConditionMapping.UseCompatibleStateImageBehavior = false;
            lstConditionMapping.View = View.Details;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(270, 60);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(108, 20);
            label4.TabIndex = 40;
            label4.Text = "Field mapping:";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(17, 59);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(131, 20);
            label5.TabIndex = 39;
            label5.Text = "Source data fields:";
            // 
            // lstConditionField
            // 
            lstConditionField.FormattingEnabled = true;
            lstConditionField.ItemHeight = 20;
            lstConditionField.Location = new System.Drawing.Point(17, 85);
            lstConditionField.Name = "lstConditionField";
            lstConditionField.Size = new System.Drawing.Size(150, 224);
            lstConditionField.TabIndex = 38;
            // 
            // cmbTableCondition
            // 
            cmbTableCondition.FormattingEnabled = true;
            cmbTableCondition.Location = new System.Drawing.Point(270, 15);
            cmbTableCondition.Margin = new Padding(3, 4, 3, 4);
            cmbTableCondition.Name = "cmbTableCondition";
            cmbTableCondition.Size = new System.Drawing.Size(148, 28);
            cmbTableCondition.TabIndex = 37;
            cmbTableCondition.SelectedIndexChanged += cmbTableCondition_SelectedIndexChanged;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(17, 18);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(154, 20);
            label6.TabIndex = 36;
            label6.Text = "Condition datasource:";
            // 
            // btnImport
            // 
            btnImport.Location = new System.Drawing.Point(609, 408);
            btnImport.Name = "btnImport";
            btnImport.Size = new System.Drawing.Size(94, 29);
            btnImport.TabIndex = 2;
            btnImport.Text = "Import";
            btnImport.UseVisualStyleBackColor = true;
            btnImport.Click += btnImport_Click;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(16, 15);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(122, 20);
            label7.TabIndex = 3;
            label7.Text = "Survey data type:";
            // 
            // optFeatureLayer
            // 
            optFeatureLayer.AutoSize = true;
            optFeatureLayer.Location = new System.Drawing.Point(182, 13);
            optFeatureLayer.Name = "optFeatureLayer";
            optFeatureLayer.Size = new System.Drawing.Size(118, 24);
            optFeatureLayer.TabIndex = 4;
            optFeatureLayer.TabStop = true;
            optFeatureLayer.Text = "Feature Layer";
            optFeatureLayer.UseVisualStyleBackColor = true;
            optFeatureLayer.CheckedChanged += optFeatureLayer_CheckedChanged;
            // 
            // optTable
            // 
            optTable.AutoSize = true;
            optTable.Location = new System.Drawing.Point(359, 13);
            optTable.Name = "optTable";
            optTable.Size = new System.Drawing.Size(65, 24);
            optTable.TabIndex = 5;
            optTable.TabStop = true;
            optTable.Text = "Table";
            optTable.UseVisualStyleBackColor = true;
            optTable.CheckedChanged += optTable_CheckedChanged;
            // 
            // btnOpen
            // 
            btnOpen.Location = new System.Drawing.Point(107, 408);
            btnOpen.Name = "btnOpen";
            btnOpen.Size = new System.Drawing.Size(94, 29);
            btnOpen.TabIndex = 31;
            btnOpen.Text = "Open";
            btnOpen.UseVisualStyleBackColor = true;
            btnOpen.Click += btnOpen_Click;
            // 
            // btnSave
            // 
            btnSave.Location = new System.Drawing.Point(7, 408);
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(94, 29);
            btnSave.TabIndex = 30;
            btnSave.Text = "Save";
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += btnSave_Click;
            // 
            // lblImportStatus
            // 
            lblImportStatus.AutoEllipsis = true;
            lblImportStatus.Location = new System.Drawing.Point(211, 408);
            lblImportStatus.Name = "lblImportStatus";
            lblImportStatus.Size = new System.Drawing.Size(388, 29);
            lblImportStatus.TabIndex = 32;
            lblImportStatus.Text = "Ready.";
            lblImportStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // frmImportSurveyData
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(711, 444);
            Controls.Add(lblImportStatus);
            Controls.Add(btnOpen);
            Controls.Add(btnSave);
            Controls.Add(optTable);
            Controls.Add(optFeatureLayer);
            Controls.Add(label7);
            Controls.Add(btnImport);
            Controls.Add(tab);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Margin = new Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmImportSurveyData";
            Padding = new Padding(20, 10, 20, 20);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Import Survey Data";
            tab.ResumeLayout(false);
            tabInspection.ResumeLayout(false);
            tabInspection.PerformLayout();
            tabCondition.ResumeLayout(false);
            tabCondition.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        /// <summary>
        /// Designer-created controls; the list boxes and mapping list views below hold all mapping
        /// state, and the methods above move field names between them.
        /// </summary>
        private TabControl tab;
        private TabPage tabInspection;
        private ComboBox cmbTableInspection;
        private Label label1;
        private TabPage tabCondition;
        /// <summary>
        /// Rows hold a target property name in SubItems[0] and, when mapped, the source field name
        /// in SubItems[1].
        /// </summary>
        private ListView lstInspectionMapping;
        private Label label3;
        private Label label2;
        /// <summary>
        /// Holds the inspection source fields not currently mapped; a field name sits either here
        /// or in one mapping row, never both.
        /// </summary>
        private ListBox lstInspectionField;
        private Button btnImport;
        private Button btnInspectionClear;
        private Button btnInspectionAutoMap;
        private Button btnInspectionRemove;
        private Button btnInspectionAdd;
        private Button btnConditionClear;
        private Button btnConditionAutoMap;
        private Button btnConditionRemove;
        private Button btnConditionAdd;
        private ListView lstConditionMapping;
        private Label label4;
        private Label label5;
        /// <summary>
        /// Holds the condition source fields not currently mapped; lstConditionMapping holds the
        /// rest.
        /// </summary>
        private ListBox lstConditionField;
        private ComboBox cmbTableCondition;
        private Label label6;
        private Label label7;
        private RadioButton optFeatureLayer;
        private RadioButton optTable;
        private Button btnOpen;
        private Button btnSave;
        /// <summary>
        /// Shows the current stage, row progress and cancellation state during an import.
        /// </summary>
        private Label lblImportStatus;

#endregion
}
}
