/*
 * Edits a single COF or LOF definition for one asset type and moves it between the dialog's
 * controls and a COFItemInfo. InitAsync fills the lists from the asset registry, the active map's
 * layers and tables, saved selection files, saved queries and the other analysis files of the same
 * kind. ReadDataAsync then copies the definition into the controls while m_bInit holds back the
 * layer, table and peak-source change handlers. The type combo decides which controls are shown
 * and which control SaveData, ValidateInput and the automation helpers read, so its index has to
 * match COFType. SaveData validates the controls and writes them back into m_pCOFInfo, dropping
 * the saved scoring classes when bDirty is set; OK stores the result in the database, Run
 * calculates on a progress form's worker, and Scoring hands the definition to a separate editor
 * whose result replaces it.
 */
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraCharts;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.AssetModule.Risk;
using CyneTra.Application;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Dialog that edits one COF or LOF definition held in m_pCOFInfo. It runs the calculation,
    /// opens the scoring editor and saves through AssetService. It also exposes string-keyed state
    /// and commands for automation.
    /// </summary>
    public class frmCreateAssetCOFLOF : Form
    {
        /// <summary>
        /// Reads through m_pCOFInfo, so it is null until InitAsync has stored a definition. After a
        /// scoring round it gives the name on the object the scoring editor returned.
        /// </summary>
        public string AnalysisName => m_pCOFInfo?.Name;

        /// <summary>
        /// -1 until InitAsync runs. After that it holds the value passed in, or the registry's
        /// active asset type when a negative value was passed.
        /// </summary>
        public int AssetType => m_nAssetType;

        /// <summary>
        /// Set once by InitAsync. It picks the COF or LOF wording and the kind of analysis file
        /// listed as peak sources. It is passed to the database save as is and to
        /// RiskUtl.RunLOFCOFAsync negated.
        /// </summary>
        public bool IsCOF => m_bIsCOF;

        /// <summary>
        /// Becomes true only in btnOK_Click, after both SaveData and SaveLOFCOFInfoToDB succeed.
        /// Cancel, the close box and a failed save all leave it false, so it marks that the
        /// definition reached the database.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// Read and reset by SaveData, and cleared once more at the end of InitAsync. While it is
        /// set, the next SaveData call empties m_pCOFInfo.Classes, so a changed type, layer or
        /// field also drops the saved scoring classes.
        /// </summary>
        public bool bDirty = false;
        /// <summary>
        /// Set at the start of InitAsync and cleared only after ReadDataAsync succeeds. If
        /// InitControl fails, InitAsync returns false with the flag still set, and the layer, table
        /// and peak-source handlers go on ignoring changes on that instance.
        /// </summary>
        public bool m_bInit = false;

        private bool m_bIsCOF = false;
        private int m_nAssetType = -1;
        /// <summary>
        /// The definition being edited. SaveData writes into this object, which stays the one
        /// passed to InitAsync until btnLOFClassify_Click replaces the reference with the scoring
        /// editor's result. Run and Scoring therefore change the caller's object even if the dialog
        /// is later cancelled.
        /// </summary>
        private COFItemInfo m_pCOFInfo;

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.TextEdit txtName;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.TextEdit txtWieght;
        private DevExpress.XtraEditors.LabelControl lblMaxDistance;
        private DevExpress.XtraEditors.LabelControl lblField;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ComboBox cmbField;
        private DevExpress.XtraEditors.LabelControl lblType;
        private DevExpress.XtraEditors.LabelControl lblLayer;
        private DevExpress.XtraEditors.TextEdit txtMaxDistance;
        private System.Windows.Forms.ComboBox cmbLayer;
        private System.Windows.Forms.ComboBox cmbType;
        private System.Windows.Forms.ComboBox cmbTime;
        private DevExpress.XtraEditors.LabelControl lblTimeStep;
        private System.Windows.Forms.ComboBox cmbFieldOutput;
        private DevExpress.XtraEditors.LabelControl lblWhereClause;
        private DevExpress.XtraEditors.TextEdit txtWhereClause;
        private System.Windows.Forms.ComboBox cmbLayerIDFld;
        private DevExpress.XtraEditors.LabelControl lblIDField;
        private System.Windows.Forms.ComboBox cmbTable;
        private System.Windows.Forms.ComboBox cmbTableIDFld;
        private System.Windows.Forms.ComboBox cmbFieldLayer;
        private System.Windows.Forms.ComboBox cmbFieldTable;
        private System.Windows.Forms.ComboBox cmbFieldInspection;
        private System.Windows.Forms.ComboBox cmbFieldDDM;
        private DevExpress.XtraEditors.LabelControl lblPeakSources;
        private System.Windows.Forms.CheckedListBox chkPeakSources;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnLOFClassify;
        private System.Windows.Forms.ToolStripButton btnResult;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.ComboBox cmbSelection;
        private System.Windows.Forms.RadioButton optScopeSavedSelection;
        private System.Windows.Forms.RadioButton optScopeSelection;
        private System.Windows.Forms.RadioButton optScopeAllAssets;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ComboBox cmbQuery;
        private System.Windows.Forms.RadioButton optScopeSavedQuery;

        /// <summary>
        /// Builds the controls only. The lists are empty and m_pCOFInfo is null until InitAsync has
        /// been awaited, and most handlers read m_pCOFInfo, so InitAsync has to complete before the
        /// form is shown.
        /// </summary>
        public frmCreateAssetCOFLOF()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns false only when InitControl fails, which leaves the lists partly filled.
        /// pCOFInfo must not be null, because the title reads its Name before anything checks it.
        /// bAddNew only decides whether the name box is editable; the same object is edited either
        /// way.
        /// </summary>
        public async Task<bool> InitAsync(bool bIsCOF, bool bAddNew, COFItemInfo pCOFInfo, int nAssetType = -1)
        {
            // While m_bInit is set, the layer, table and peak-source handlers neither mark the
            // form dirty nor refill field lists as ReadDataAsync applies saved values.
            // ReadDataAsync refills those lists itself, in the order it needs.
            m_bInit = true;
            // Set before InitControl because the label of the last type entry and the kind of file
            // ResetPeakSourceList lists both depend on it.
            m_bIsCOF = bIsCOF;
            // A negative asset type means the active one. It must be set before InitControl, which
            // builds its lists from it.
            m_nAssetType = nAssetType >= 0 ? nAssetType : AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
            // For example, a LOF with Name "Age" and an empty Comment gives "Edit LOF - Age", and
            // with Comment "v2" gives "Edit LOF - Age - v2". The title is built once here and does
            // not follow later edits to the name box.
            Text = (m_bIsCOF ? "Edit COF" : "Edit LOF") + " - " + pCOFInfo.Name + (string.IsNullOrEmpty(pCOFInfo.Comment) ? "" : " - " + pCOFInfo.Comment);
            // The name can be edited only for a new definition.
            txtName.Enabled = bAddNew;
            m_pCOFInfo = pCOFInfo;
            // InitControl fails only when there is no asset registry info. ReadDataAsync always
            // returns true.
            if (InitControl())
            {
                if (await ReadDataAsync())
                {
                    m_bInit = false;
                    // cmbType_SelectedIndexChanged has no m_bInit check and sets bDirty while the
                    // saved type is applied, so the flag is cleared here. If it stayed set, the
                    // first save would clear the saved scoring classes.
                    bDirty = false;
                    return true;
                }
            }
            // On this path m_bInit stays true, and bDirty keeps whatever the handlers fired during
            // InitControl set.
            return false;
        }
        /// <summary>
        /// Builds the choices only; ReadDataAsync selects the stored values afterwards. It returns
        /// false when the registry has no asset info, before any list is touched, and true
        /// otherwise.
        /// </summary>
        private bool InitControl()
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return false;

            int nAssetType = m_nAssetType;
            // The label names the unit of the registry's default asset unit type. The value typed
            // in the box is stored as a plain number in MaxDistance.
            lblMaxDistance.Text = "Max. distance (" + RiskUtl.GetSystemDistanceUnitAbbreviation(pAssetRegInfo.DefaultAssetUnitType) + "):";

            // The position of each entry is its COFType value. SaveData, ValidateInput and the
            // visibility code cast SelectedIndex straight to COFType, so entries must stay in enum
            // order and must never be sorted or filtered.
            cmbType.Items.Clear();
            cmbType.Items.Add("Attribute");
            cmbType.Items.Add("Proximity");
            cmbType.Items.Add("Crossing");
            cmbType.Items.Add("Digital Twin");
            cmbType.Items.Add("Saved Selection");
            cmbType.Items.Add("External Layer");
            cmbType.Items.Add("External Table");
            cmbType.Items.Add("Inspection");
            cmbType.Items.Add("DCI");
            cmbType.Items.Add("Saved Query");
            cmbType.Items.Add(m_bIsCOF ? "Peak COF" : "Peak LOF");

            // Setting the index fires cmbType_SelectedIndexChanged, so the Attribute layout is in
            // place before ReadDataAsync applies the stored type.
            cmbType.SelectedIndex = 0;

            // layers
            cmbLayer.Items.Clear();

            // A null list leaves the combo empty. A stored layer name can still be shown later as
            // free text.
            List<string> oList = LayerWrapper.GetLayerList();
            if (oList != null)
            {
                foreach (string str in oList)
                {
                    cmbLayer.Items.Add(str);
                }
            }

            cmbTable.Items.Clear();

            oList = LayerWrapper.GetTableList();
            if (oList != null)
            {
                foreach (string str in oList)
                {
                    cmbTable.Items.Add(str);
                }
            }

            cmbFieldOutput.Items.Clear();
            // The output field list is fetched for every network; the IsWater branch below decides
            // whether its entries are shown.
            string[] sOutputFieldArray = AssetModule.GetDigitalTwinFieldArray(
                AssetService.GetInstance().AssetRegInfo.IsWater(), nAssetType, true, false);
            // Digital twin output fields are listed for water networks, and for other networks
            // only when the license check passes.
            if (AssetService.GetInstance().AssetRegInfo.IsWater())
            {
                if (sOutputFieldArray.Length > 0)
                {
                    foreach (string sField in sOutputFieldArray)
                        cmbFieldOutput.Items.Add(sField);
                }
            }
            else
            {
                if (AssetModule.IsAssetProLicenseEligible())
                {
                    foreach (string sField in sOutputFieldArray)
                    {
                        cmbFieldOutput.Items.Add(sField);
                    }
                }
            }

            // Selecting the first output field fires cmbFieldOutput_SelectedIndexChanged and sets
            // bDirty. InitAsync clears the flag again after loading.
            if (cmbFieldOutput.Items.Count > 0)
                cmbFieldOutput.SelectedIndex = 0;

            // ReadDataAsync later moves the selection to the stored TimeStep only when that index
            // exists in the list filled here.
            ModelWrapper.PopulateTimeCombo(cmbTime);

            //cmbFieldInspection
            cmbFieldInspection.Items.Clear();
            if(!AssetService.GetInstance().AssetRegInfo.IsWater())
            {
                // Inspection fields come from the public properties of the inspection class, minus
                // its key columns. They exist only for gravity mains and manholes on non-water
                // networks.
                if (nAssetType == (int)SewerAssetType.Conduit)
                {
                    // GetProperties returns the public properties in an order .NET does not
                    // promise, so the order of this list is not fixed.
                    Inspection oInspection = new Inspection();
                    System.Collections.Generic.IEnumerable<PropertyInfo> oPropInfos = oInspection.GetType().GetProperties();
                    foreach (PropertyInfo oPropInfo in oPropInfos)
                    {
                        if (oPropInfo.Name == "UID" || oPropInfo.Name == "InspectionID" || oPropInfo.Name == "PipeID")
                            continue;
                        cmbFieldInspection.Items.Add(oPropInfo.Name);

                    }
                }
                else if (nAssetType == (int)SewerAssetType.Manhole)
                {
                    ManholeInspection oInspection = new ManholeInspection();
                    System.Collections.Generic.IEnumerable<PropertyInfo> oPropInfos = oInspection.GetType().GetProperties();
                    foreach (PropertyInfo oPropInfo in oPropInfos)
                    {
                        // Manhole inspections skip AssetID where pipe inspections skip PipeID; the
                        // other two key names are the same.
                        if (oPropInfo.Name == "UID" || oPropInfo.Name == "InspectionID" || oPropInfo.Name == "AssetID")
                            continue;
                        cmbFieldInspection.Items.Add(oPropInfo.Name);
                    }
                }
            }
            //cmbFieldDDM
            cmbFieldDDM.Items.Clear();
            // DDM fields exist only for gravity mains on non-water networks. For other assets the
            // list is empty, and ValidateInput rejects the DDM type.
            if(!AssetService.GetInstance().AssetRegInfo.IsWater() && nAssetType == (int)SewerAssetType.Conduit)
            {
                // These thirteen names are fixed; unlike the inspection lists they are not read
                // from a class.
                cmbFieldDDM.Items.Add("DefectCount");
                cmbFieldDDM.Items.Add("DefectArea");
                cmbFieldDDM.Items.Add("DefectLength");
                cmbFieldDDM.Items.Add("MaxDepth");
                cmbFieldDDM.Items.Add("PeakScore");
                cmbFieldDDM.Items.Add("TotalScore");
                cmbFieldDDM.Items.Add("MeanScore");
                cmbFieldDDM.Items.Add("StructuralPeakScore");
                cmbFieldDDM.Items.Add("StructuralTotalScore");
                cmbFieldDDM.Items.Add("StructuralMeanScore");
                cmbFieldDDM.Items.Add("OMPeakScore");
                cmbFieldDDM.Items.Add("OMTotalScore");
                cmbFieldDDM.Items.Add("OMMeanScore");
            }

            //scope options:
            cmbSelection.Items.Clear();
            // Saved selections are listed by file name without extension. Entries that would be
            // empty are skipped.
            string[] sSelectionFiles = AssetService.GetInstance().GetSelectionFiles();
            if(sSelectionFiles != null)
            {
                foreach(string file in sSelectionFiles)
                {
                    string sAdd = Path.GetFileNameWithoutExtension(file);
                    if (string.IsNullOrEmpty(sAdd))
                    {
                        continue;
                    }
                    cmbSelection.Items.Add(sAdd);
                }
            }

            cmbQuery.Items.Clear();
            // Saved queries are filtered by the current asset type. A null or empty result leaves
            // the combo empty.
            List<QueryInfo> pInfos = AssetService.GetInstance().GetQueryInfos(nAssetType);
            if (pInfos != null && pInfos.Count > 0)
            {
                foreach(QueryInfo info in pInfos)
                {
                    string name = info.Name;
                    if (string.IsNullOrEmpty(name))
                        continue;

                    cmbQuery.Items.Add(name);
                }
            }
            // The peak source list depends on m_pCOFInfo, which InitAsync sets before calling
            // InitControl.
            ResetPeakSourceList(nAssetType);
            return true;
        }
        /// <summary>
        /// Applies the stored definition in dependency order: the type first, which sets visibility
        /// and routes the later writes, then the asset field list, then the layer or table lists,
        /// and last the names picked from them. It always returns true; an exception from an
        /// awaited call reaches InitAsync instead.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            txtName.Text = m_pCOFInfo.Name;
            // The weight is shown with default formatting. SaveData parses it back and stores 0 if
            // the text is not a number.
            txtWieght.Text = m_pCOFInfo.Weight.ToString();

            // A stored type beyond the end of the list falls back to index 0, Attribute.
            cmbType.SelectedIndex = (int)m_pCOFInfo.COFType < cmbType.Items.Count ? (int)m_pCOFInfo.COFType : 0;
            // ResetFieldCombo clears cmbField and selects its blank entry, so it must run before
            // the saved field name is written into cmbField.
            await ResetFieldCombo();

            // Only the table type reads LayerName into cmbTable. Every other type, Attribute and
            // the peak type included, puts it into cmbLayer.
            if (m_pCOFInfo.COFType == COFType.ExteralTable)
            {
                // The table name is set first because ResetTableControls only fills the field
                // lists when cmbTable has a selected item. With m_bInit set, the change handler
                // does not fill them.
                cmbTable.Text = m_pCOFInfo.LayerName;
                await ResetTableControls();
                // This runs after the lists are refilled. An ID field missing from the refilled
                // list is still shown as text, so a later save keeps it.
                SelectComboItemOrKeepText(cmbTableIDFld, m_pCOFInfo.IDField);
            }
            else
            {
                // The layer name is set first because ResetLayerControls only fills the field
                // lists when cmbLayer has a selected item. With m_bInit set, the change handler
                // does not fill them.
                cmbLayer.Text = m_pCOFInfo.LayerName;
                await ResetLayerControls();
                SelectComboItemOrKeepText(cmbLayerIDFld, m_pCOFInfo.IDField);
            }

            txtWhereClause.Text = m_pCOFInfo.WhereClause;
            txtMaxDistance.Text = m_pCOFInfo.MaxDistance.ToString();
            // The output field is written as plain text, so a stored name that is missing from the
            // output list is still displayed and is saved again.
            if (m_pCOFInfo.COFType == COFType.DT)
            {
                cmbFieldOutput.Text = m_pCOFInfo.FieldName;
            }
            else if (m_pCOFInfo.COFType == COFType.ExternalLayer ||  m_pCOFInfo.COFType == COFType.Proximity || m_pCOFInfo.COFType == COFType.Crossing)
            {
                // External Layer, Proximity and Crossing share cmbFieldLayer, so switching among
                // these three keeps the chosen field.
                SelectComboItemOrKeepText(cmbFieldLayer, m_pCOFInfo.FieldName);
            }
            else if(m_pCOFInfo.COFType == COFType.ExteralTable)
            {
                SelectComboItemOrKeepText(cmbFieldTable, m_pCOFInfo.FieldName);
            }
            else if (m_pCOFInfo.COFType == COFType.Inspection)
            {
                // Inspection and DDM names use SelectComboItem without the free-text fallback that
                // the layer and table fields get.
                WinControl.SelectComboItem(cmbFieldInspection, m_pCOFInfo.FieldName);
            }
            else if (m_pCOFInfo.COFType == COFType.DDM)
            {
                WinControl.SelectComboItem(cmbFieldDDM, m_pCOFInfo.FieldName);
            }
            else
            {
                // Types without a branch of their own, such as Attribute, Saved Selection, Saved
                // Query and the peak type, land here. The peak type is saved with an empty field
                // name, so for it this writes empty text.
                cmbField.Text = m_pCOFInfo.FieldName;
            }
            // TimeStep is applied only when it falls inside the list. Otherwise cmbTime keeps
            // whatever PopulateTimeCombo selected.
            if (cmbTime.Items.Count > 0 && m_pCOFInfo.TimeStep < cmbTime.Items.Count)
            {
                // For example, TimeStep 2 with five entries selects the third entry, while
                // TimeStep 7 with five entries is ignored.
                cmbTime.SelectedIndex = m_pCOFInfo.TimeStep;
            }

            // Checking a radio button fires its CheckedChanged handler, which runs
            // CheckScopeStatus and enables the matching combo. Any scope other than the three
            // named here shows as All Assets.
            if (m_pCOFInfo.Scope == RiskScope.Selection)
                optScopeSelection.Checked = true;
            else if (m_pCOFInfo.Scope == RiskScope.SavedSelection)
                optScopeSavedSelection.Checked = true;
            else if (m_pCOFInfo.Scope == RiskScope.SavedQuery)
                optScopeSavedQuery.Checked = true;
            else
                optScopeAllAssets.Checked = true;

            // SaveData later stores the trimmed Text of these two combos whatever the scope, so
            // what these calls leave in them is what the next save writes.
            WinControl.SelectComboItem(cmbSelection, m_pCOFInfo.SavedSelection);
            WinControl.SelectComboItem(cmbQuery, m_pCOFInfo.SavedQuery);
            // Saved source names that are not among the files listed by ResetPeakSourceList stay
            // unchecked. They drop out at the next save, because SaveData rebuilds the list from
            // the checked items.
            SelectPeakSources(m_pCOFInfo.GetSourceNameList());

            return true;
        }
        /// <summary>
        /// Selects the value when it is in the list and otherwise keeps it as free text. A null,
        /// empty or whitespace value leaves the combo as it is instead of blanking it.
        /// </summary>
        private static void SelectComboItemOrKeepText(ComboBox combo, string value)
        {
            // For example, an IDField of "" keeps whatever ResetLayerControls left in the ID
            // combo, and the next save stores that text instead of the empty value.
            if (combo == null || string.IsNullOrWhiteSpace(value))
                return;

            if (!WinControl.SelectComboItem(combo, value))
            {
                combo.Text = value;
            }
        }
        /// <summary>
        /// Checks only the control the current type reads, shows one warning for the first problem
        /// and stops. Weight, distance, name and scope are not checked, so a saved-selection scope
        /// with an empty selection name passes.
        /// </summary>
        private bool ValidateInput()
        {
            // An unselected type (-1) falls through to the last branch and gets the Attribute
            // rule. Proximity and Crossing require only a layer. Saved Selection and Saved Query
            // need no field.
            if (cmbType.SelectedIndex == (int)COFType.Proximity ||
                cmbType.SelectedIndex == (int)COFType.Crossing)
            {
                if (string.IsNullOrWhiteSpace(cmbLayer.Text))
                {
                    ServiceModule.ShowMsg("The layer is empty.", MessageCategory.Warning);
                    return false;
                }
            }
            else if (cmbType.SelectedIndex == (int)COFType.DT)
            {
                if (string.IsNullOrWhiteSpace(cmbFieldOutput.Text))
                {
                    ServiceModule.ShowMsg("The data field is empty.", MessageCategory.Warning);
                    return false;
                }
            }
            else if (cmbType.SelectedIndex == (int)COFType.ExternalLayer)
            {
                if (string.IsNullOrWhiteSpace(cmbFieldLayer.Text))
                {
                    ServiceModule.ShowMsg("The data field is empty.", MessageCategory.Warning);
                    return false;
                }
                if (string.IsNullOrWhiteSpace(cmbLayerIDFld.Text))
                {
                    ServiceModule.ShowMsg("The ID field is empty.", MessageCategory.Warning);
                    return false;
                }
            }
            else if (cmbType.SelectedIndex == (int)COFType.ExteralTable)
            {
                if (string.IsNullOrWhiteSpace(cmbFieldTable.Text))
                {
                    ServiceModule.ShowMsg("The data field is empty.", MessageCategory.Warning);
                    return false;
                }
                if (string.IsNullOrWhiteSpace(cmbTableIDFld.Text))
                {
                    ServiceModule.ShowMsg("The ID field is empty.", MessageCategory.Warning);
                    return false;
                }
            }
            else if (cmbType.SelectedIndex == (int)COFType.Inspection)
            {
                if (string.IsNullOrWhiteSpace(cmbFieldInspection.Text))
                {
                    ServiceModule.ShowMsg("The data field is empty.", MessageCategory.Warning);
                    return false;
                }
            }
            else if (cmbType.SelectedIndex == (int)COFType.DDM)
            {
                if (string.IsNullOrWhiteSpace(cmbFieldDDM.Text))
                {
                    ServiceModule.ShowMsg("The data field is empty.", MessageCategory.Warning);
                    return false;
                }
            }
            else if (cmbType.SelectedIndex == (int)COFType.PeakCOF)
            {
                // The peak type needs no layer or field; at least one checked source is its only
                // requirement.
                if (GetCheckedPeakSourceNames().Count < 1)
                {
                    ServiceModule.ShowMsg("Please select at least one " + (m_bIsCOF ? "COF" : "LOF") + ".", MessageCategory.Warning);
                    return false;
                }
            }
            else if (cmbType.SelectedIndex != (int)COFType.SavedSelection && cmbType.SelectedIndex != (int)COFType.SavedQuery)
            {
                if (string.IsNullOrWhiteSpace(cmbField.Text))
                {
                    ServiceModule.ShowMsg("The data field is empty.", MessageCategory.Warning);
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// ValidateInput runs before anything is written, so rejected input leaves m_pCOFInfo and
        /// bDirty unchanged. After that, each field the dialog edits is overwritten from the
        /// controls, including fields the current type hides.
        /// </summary>
        private bool SaveData()
        {
            if (!ValidateInput())
                return false;

            m_pCOFInfo.Name = txtName.Text;
            // A weight or distance that does not parse is stored as 0 without a warning.
            m_pCOFInfo.Weight = (float)StringHandling.Str2Dbl(txtWieght.Text, 0);
            m_pCOFInfo.COFType = (COFType)cmbType.SelectedIndex;
            //Some modules do not use these fields, set them to empty
            if (cmbType.SelectedIndex == (int)COFType.PeakCOF)
            {
                m_pCOFInfo.LayerName = "";
                m_pCOFInfo.IDField = "";
            }
            else if (cmbType.SelectedIndex == (int)COFType.ExteralTable)
            {
                m_pCOFInfo.LayerName = cmbTable.Text;
                m_pCOFInfo.IDField = cmbTableIDFld.Text;
            }
            else
            {
                m_pCOFInfo.LayerName = cmbLayer.Text;
                m_pCOFInfo.IDField = cmbLayerIDFld.Text;
            }

            if (cmbType.SelectedIndex == (int)COFType.DT)
            {
                m_pCOFInfo.FieldName = cmbFieldOutput.Text;
            }
            else if (cmbType.SelectedIndex == (int)COFType.ExternalLayer || cmbType.SelectedIndex == (int)COFType.Proximity || cmbType.SelectedIndex == (int)COFType.Crossing)
            {
                m_pCOFInfo.FieldName = cmbFieldLayer.Text;
            }
            else if(cmbType.SelectedIndex == (int)COFType.ExteralTable)
            {
                m_pCOFInfo.FieldName = cmbFieldTable.Text;
            }
            else if (cmbType.SelectedIndex == (int)COFType.Inspection)
            {
                m_pCOFInfo.FieldName = cmbFieldInspection.Text;
            }
            else if (cmbType.SelectedIndex == (int)COFType.DDM)
            {
                m_pCOFInfo.FieldName = cmbFieldDDM.Text;
            }
            else if (cmbType.SelectedIndex == (int)COFType.PeakCOF)
            {
                m_pCOFInfo.FieldName = "";
            }
            else
            {
                m_pCOFInfo.FieldName = cmbField.Text;
            }

            // Trimmed, so "  X > 1 " is stored as "X > 1". It is stored for every type, though
            // only Proximity and Crossing enable the box.
            m_pCOFInfo.WhereClause = txtWhereClause.Text.Trim();
            m_pCOFInfo.MaxDistance = (float)StringHandling.Str2Dbl(txtMaxDistance.Text, 0);
            // With no time step selected, SelectedIndex is -1, which is stored as 0.
            m_pCOFInfo.TimeStep = cmbTime.SelectedIndex;
            if (m_pCOFInfo.TimeStep < 0)
                m_pCOFInfo.TimeStep = 0;

            if (optScopeSelection.Checked)
                m_pCOFInfo.Scope = RiskScope.Selection;
            else if (optScopeSavedSelection.Checked)
                m_pCOFInfo.Scope = RiskScope.SavedSelection;
            else if (optScopeSavedQuery.Checked)
                m_pCOFInfo.Scope = RiskScope.SavedQuery;
            else
                m_pCOFInfo.Scope = RiskScope.All;

            // Both names are stored whatever scope is chosen, so ReadDataAsync can select the
            // earlier name again if the scope is switched back later.
            m_pCOFInfo.SavedSelection = cmbSelection.Text.Trim();
            m_pCOFInfo.SavedQuery = cmbQuery.Text.Trim();
            // The checked list is filled for every type but shown only for the peak type, so a
            // non-peak definition stores whatever sources happen to be checked.
            m_pCOFInfo.SetSourceNameList(GetCheckedPeakSourceNames());

            // Only the type, field-combo, layer, table, table ID field and peak-source handlers
            // set bDirty. Edits to the name, weight, where clause, distance or scope keep the
            // existing classes. bDirty is reset below, so a second save with no new change leaves
            // the classes intact.
            if (bDirty)
            {
                //hot fix for incorrect LOF and COF classification
                if (m_pCOFInfo.Classes != null)
                {
                    m_pCOFInfo.Classes.Clear();
                }
            }
            bDirty = false;
            return true;
        }
        /// <summary>
        /// The asset type and COF flag set in InitAsync go to SaveLOFCOFInfoToDB together with the
        /// definition.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!SaveData())
                return;

            // m_pCOFInfo already holds the edits at this point. If the database save fails, the
            // dialog stays open and m_bOK stays false.
            if (!AssetService.GetInstance().SaveLOFCOFInfoToDB(m_nAssetType, m_bIsCOF, m_pCOFInfo))
                return;

            m_bOK = true;
            Close();
        }
        /// <summary>
        /// Closes without a database save. m_pCOFInfo still holds any values copied in by an
        /// earlier Run or Scoring, because both of those call SaveData.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Fills cmbField from the layer the registry maps to the current asset type, leaving out
        /// that mapping's asset ID field. It returns early, keeping the old items, when the
        /// registry maps no layer name.
        /// </summary>
        private async Task ResetFieldCombo()
        {
            string sLayer = "";
            string sAssetIDFld = "";

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            sLayer = regInfo.LayerMappingInfo(m_nAssetType).LayerName;
            sAssetIDFld = regInfo.LayerMappingInfo(m_nAssetType).IDField;

            if (string.IsNullOrEmpty(sLayer))
                return;

            // Without an active map view the method returns before cmbField is cleared, so
            // cmbField keeps its previous items.
            if (MapView.Active == null)
                return;

            // FindLayers with recursive set to true also searches inside group layers. The first
            // FeatureLayer with that name is used, and pLayer is null when none matches.
            FeatureLayer pLayer = (FeatureLayer)MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            string[] sFields = await GetCOFFieldArray(pLayer, sAssetIDFld);
            cmbField.Items.Clear();
            // The leading blank entry lets the field stay unset. ComboOptions leaves it out of the
            // reported options, and ValidateInput rejects it for Attribute.
            cmbField.Items.Add("");
            // The derived "Age" entry is offered only when an install-year field is mapped and the
            // layer has no real Age field, so Age never appears twice.
            if (pLayer != null && sFields != null && !sFields.Contains("Age"))
            {
                string sInstallYrFld = regInfo.LayerMappingInfo(m_nAssetType).InstallYearField;
                if (!string.IsNullOrEmpty(sInstallYrFld))
                    cmbField.Items.Add("Age");
            }
            // GetCOFFieldArray always returns an array, possibly empty, so sFields is not null
            // here.
            foreach (string item in sFields)
            {
                // The upper-case test catches shape columns whose spelling passes the exact
                // "Shape" check in GetCOFFieldArray.
                if(item == null || item.ToUpper() == "SHAPE")
                {
                    continue;
                }
                cmbField.Items.Add(item);
            }
            // The blank entry makes the count at least one, so index 0, the blank, is always
            // selected. That fires cmbField_SelectedIndexChanged and sets bDirty.
            if (cmbField.Items.Count > 0)
                cmbField.SelectedIndex = 0;
        }

        /// <summary>
        /// This also fires when SelectedIndex is set in code, as in InitControl, ReadDataAsync and
        /// SetSemanticValueAsync. The peak type hides the layer, ID, field, where-clause, distance
        /// and time rows because chkPeakSources occupies the same area.
        /// </summary>
        private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            COFType cofType = GetSelectedCOFType();
            bool bPeakSources = cofType == COFType.PeakCOF;

            // Only the Attribute type can change cmbField. The six field combos have disjoint
            // visibility rules, so at most one of them is shown for any type.
            cmbField.Enabled = cofType == COFType.Attribute;
            // For Saved Selection the attribute field stays visible but disabled.
            cmbField.Visible = (cofType == COFType.Attribute || cofType == COFType.SavedSelection) && !bPeakSources;
            cmbFieldOutput.Visible = cofType == COFType.DT && !bPeakSources;
            cmbFieldLayer.Visible = (cofType == COFType.ExternalLayer || cofType == COFType.Proximity || cofType == COFType.Crossing) && !bPeakSources;
            cmbFieldTable.Visible = cofType == COFType.ExteralTable && !bPeakSources;
            cmbFieldInspection.Visible = cofType == COFType.Inspection && !bPeakSources;
            cmbFieldDDM.Visible = cofType == COFType.DDM && !bPeakSources;

            // One label serves both combos. For the table type it reads "Table:", and cmbTable
            // takes cmbLayer's place at the same position.
            lblLayer.Text = cofType == COFType.ExteralTable ? "Table:" : "Layer:";

            lblLayer.Enabled = cofType == COFType.Proximity ||
                cofType == COFType.Crossing ||
                cofType == COFType.ExternalLayer ||
                cofType == COFType.ExteralTable;
            lblLayer.Visible = !bPeakSources;

            // cmbTable is never disabled here, so for the table type both the label and the combo
            // are active.
            cmbLayer.Enabled = cofType == COFType.Proximity ||
                cofType == COFType.Crossing ||
                cofType == COFType.ExternalLayer;
            // cmbLayer stays visible for every non-table type but is enabled only for Proximity,
            // Crossing and External Layer. SaveData still stores its text as LayerName for the
            // other types.
            cmbLayer.Visible = cofType != COFType.ExteralTable && !bPeakSources;

            cmbTable.Visible = cofType == COFType.ExteralTable && !bPeakSources;
            // The layer ID combo is shown for every non-table type but enabled only for External
            // Layer. For Proximity and Crossing its text is still saved as IDField.
            lblIDField.Enabled = cofType == COFType.ExternalLayer || cofType == COFType.ExteralTable;
            lblIDField.Visible = !bPeakSources;
            cmbTableIDFld.Visible = cofType == COFType.ExteralTable && !bPeakSources;
            cmbLayerIDFld.Visible = cofType != COFType.ExteralTable && !bPeakSources;
            cmbLayerIDFld.Enabled = cofType == COFType.ExternalLayer;

            lblWhereClause.Enabled = cofType == COFType.Proximity || cofType == COFType.Crossing;
            lblWhereClause.Visible = !bPeakSources;
            txtWhereClause.Enabled = cofType == COFType.Proximity || cofType == COFType.Crossing;
            txtWhereClause.Visible = !bPeakSources;

            lblField.Visible = !bPeakSources;
            // The distance is editable only for Proximity, although SaveData stores the box for
            // every type.
            lblMaxDistance.Enabled = cofType == COFType.Proximity;
            lblMaxDistance.Visible = !bPeakSources;
            txtMaxDistance.Enabled = cofType == COFType.Proximity;
            txtMaxDistance.Visible = !bPeakSources;

            lblTimeStep.Enabled = cofType == COFType.DT;
            lblTimeStep.Visible = !bPeakSources;
            cmbTime.Enabled = cofType == COFType.DT;
            // lblTimeStep stays visible, but disabled, for every non-peak type, while cmbTime
            // itself appears only for DT.
            cmbTime.Visible = !bPeakSources && cofType == COFType.DT;

            lblPeakSources.Text = m_bIsCOF ? "COFs:" : "LOFs:";
            lblPeakSources.Visible = bPeakSources;
            chkPeakSources.Visible = bPeakSources;

            // Scoring is not available for the peak type.
            btnLOFClassify.Enabled = !bPeakSources;
            // Set on every call, so a type set through automation clears the scoring classes at
            // the next save, even when it is the same type.
            bDirty = true;
        }
        /// <summary>
        /// Maps an unselected combo (-1) to Attribute so the visibility code always has a valid
        /// type; ValidateInput treats -1 the same way.
        /// </summary>
        private COFType GetSelectedCOFType()
        {
            if (cmbType.SelectedIndex < 0)
                return COFType.Attribute;

            return (COFType)cmbType.SelectedIndex;
        }
        /// <summary>
        /// Lists the analysis files of the same kind, COF or LOF, for the given asset type, by file
        /// name without extension. Items are added unchecked, so checks come only from
        /// SelectPeakSources or the user.
        /// </summary>
        private void ResetPeakSourceList(int nAssetType)
        {
            chkPeakSources.Items.Clear();

            AssetNameType eNameType = m_bIsCOF ? AssetNameType.COF : AssetNameType.LOF;
            string[] files = AssetService.GetInstance().GetAssetAnalysisFiles(nAssetType, eNameType);
            if (files == null)
                return;

            foreach (string file in files)
            {
                string sName = Path.GetFileNameWithoutExtension(file);
                if (string.IsNullOrWhiteSpace(sName))
                    continue;

                // The definition being edited is left out, so a peak cannot list itself. The match
                // ignores case, as SelectPeakSources does.
                if (m_pCOFInfo != null && !string.IsNullOrWhiteSpace(m_pCOFInfo.Name) &&
                    string.Equals(sName, m_pCOFInfo.Name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                chkPeakSources.Items.Add(sName);
            }
        }
        /// <summary>
        /// Called during InitAsync while m_bInit is set, so the ItemCheck events it raises leave
        /// bDirty alone. A null or empty list returns early and leaves every item unchecked.
        /// </summary>
        private void SelectPeakSources(List<string> pSourceNames)
        {
            if (pSourceNames == null || pSourceNames.Count < 1)
                return;

            for (int i = 0; i < chkPeakSources.Items.Count; i++)
            {
                string sName = Convert.ToString(chkPeakSources.Items[i]);
                // The match ignores case: a stored "pipeage" checks the item "PipeAge".
                chkPeakSources.SetItemChecked(i, pSourceNames.Contains(sName, StringComparer.OrdinalIgnoreCase));
            }
        }
        /// <summary>
        /// Returns the item texts, not the stored names, so in the example above the next save
        /// writes "PipeAge". Names come in the order of the checked items.
        /// </summary>
        private List<string> GetCheckedPeakSourceNames()
        {
            List<string> pNames = new List<string>();
            foreach (object item in chkPeakSources.CheckedItems)
            {
                string sName = Convert.ToString(item);
                if (string.IsNullOrWhiteSpace(sName))
                    continue;

                pNames.Add(sName);
            }
            return pNames;
        }
        /// <summary>
        /// Keeps each field that is not the shape field, OBJECTID or the asset ID field and whose
        /// type sorts at or before Date. For example, fields OBJECTID, Shape, AssetID as the ID
        /// field, Material as String and InstallYear as Integer give {Material, InstallYear}, in
        /// the order LayerWrapper.GetFields returned them.
        /// </summary>
        private async Task<string[]> GetCOFFieldArray(FeatureLayer pFeatureLayer, string sAssetIDField)
        {
            List<string> oCOFField = new List<string>();
            System.Collections.Generic.IReadOnlyList<ArcGIS.Core.Data.Field> oList = await LayerWrapper.GetFields(pFeatureLayer);
            if (oList != null)
            {
                foreach (ArcGIS.Core.Data.Field fld in oList)
                {
                    // The test relies on the order of the ArcGIS FieldType enum: SmallInteger
                    // through Date come first, and OID, Geometry, Blob, GUID and later members
                    // sort after Date. Name tests here are case-sensitive.
                    if (fld.Name != "Shape" && fld.Name != "OBJECTID" && fld.Name != sAssetIDField && fld.FieldType <= ArcGIS.Core.Data.FieldType.Date)
                    {
                        oCOFField.Add(fld.Name);
                    }
                }
            }

            return oCOFField.ToArray();
        }
        /// <summary>
        /// Fires for selections made in code as well, such as the first entry InitControl selects.
        /// </summary>
        private void cmbFieldOutput_SelectedIndexChanged(object sender, EventArgs e)
        {
            bDirty = true;
        }
        private void cmbField_SelectedIndexChanged(object sender, EventArgs e)
        {
            bDirty = true;
        }
        /// <summary>
        /// Refills both the data field list and the ID field list of the selected layer from that
        /// layer's fields.
        /// </summary>
        private async Task ResetLayerControls()
        {
            // With no selected item the method returns before clearing anything, so a layer name
            // typed by hand keeps the previous field lists.
            if (cmbLayer.SelectedIndex < 0)
                return;

            cmbFieldLayer.Items.Clear();
            cmbLayerIDFld.Items.Clear();
            string sLayer = cmbLayer.Text;
            if (string.IsNullOrEmpty(sLayer))
                return;

            await LayerWrapper.PopulateFieldCombo(sLayer, cmbFieldLayer, "", true);
            await LayerWrapper.PopulateFieldCombo(sLayer, cmbLayerIDFld, "", false);
        }
        /// <summary>
        /// The handler is async void: it returns to WinForms at the first await, and the field
        /// lists are refilled afterwards on the UI thread.
        /// </summary>
        private async void cmbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit)
                return;

            bDirty = true;

            await ResetLayerControls();
        }
        /// <summary>
        /// The same table field list fills both the data field combo and the ID field combo.
        /// </summary>
        private async Task ResetTableControls()
        {
            if (cmbTable.SelectedIndex < 0)
                return;

            cmbFieldTable.Items.Clear();
            cmbTableIDFld.Items.Clear();
            string sTable = cmbTable.Text;
            if (string.IsNullOrEmpty(sTable))
                return;

            await LayerWrapper.PopulateTableFieldCombo(sTable, cmbFieldTable);
            await LayerWrapper.PopulateTableFieldCombo(sTable, cmbTableIDFld);
        }
        private async void cmbTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit)
                return;

            bDirty = true;

            await ResetTableControls();
        }
        private void cmbTableIDFld_SelectedIndexChanged(object sender, EventArgs e)
        {
            bDirty = true;
        }
        /// <summary>
        /// ItemCheck is raised before the check state changes, so this handler only records that a
        /// change is under way.
        /// </summary>
        private void chkPeakSources_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_bInit)
                return;

            bDirty = true;
        }
        /// <summary>
        /// Copies the controls into m_pCOFInfo first, so the run uses the values on screen. Nothing
        /// is written to the database here.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            if (m_pCOFInfo == null)
                return;
            if (!SaveData())
                return;

            ProgressStatusInfo pInfo = new ProgressStatusInfo("Calculate " + (m_bIsCOF ? "COF" : "LOF"));
            frmCreateProgressStatus pForm = new frmCreateProgressStatus();
            // DoWorkLOFCOF runs on the worker's thread, not the form's thread.
            pForm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkLOFCOF);
            // When Init fails, the progress form is never shown and DoWorkLOFCOF does not run.
            if (!pForm.Init(pInfo, true))
                return;

            pForm.AutoClose = true;
            // When the progress form closes, focus returns to this dialog unless it was closed or
            // hidden in the meantime.
            pForm.FormClosed += (_, _) =>
            {
                if (!IsDisposed && Visible)
                {
                    Activate();
                    BringToFront();
                }
            };
            // Shown modeless with this dialog as owner, so btnRun_Click returns at once while the
            // worker runs.
            pForm.Show(this);
        }
        private List<COFResult> CalculateLOFCOF(BackgroundWorker worker, DoWorkEventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                var task = RiskUtl.RunLOFCOFAsync(worker, e, m_pCOFInfo, !m_bIsCOF, m_nAssetType);
                while (!task.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                return task.Result;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not calculate LOF/COF. " + ex.Message, MessageCategory.Error);
                return null;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Runs the calculation for the current definition, stores the results in
        /// m_pCOFInfo.Results and opens the results report when there is at least one result. The
        /// worker and its DoWorkEventArgs are passed through to RiskUtl.RunLOFCOFAsync.
        /// </summary>
        private void DoWorkLOFCOF(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            try
            {
                var task = RiskUtl.RunLOFCOFAsync(worker, e, m_pCOFInfo, !m_bIsCOF, m_nAssetType);
                // The task is polled in 100 ms slices with DoEvents between them instead of being
                // awaited, because a DoWork handler finishes when it returns.
                while (!task.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                // Results is overwritten even with null or an empty list, and the Results button
                // then reports that they are empty.
                m_pCOFInfo.Results = task.Result;

                // The results report opens windows, so it is started through the host's WPF
                // dispatcher. It opens only when there is at least one result.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Dispatcher.Invoke is synchronous, so the worker does not finish until the
                    // report call has returned.
                    if (m_pCOFInfo.Results != null && m_pCOFInfo.Results.Count > 0)
                        btnResult_Click(null, null);
                });

            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not calculate LOF/COF. " + ex.Message, MessageCategory.Error);
            }
        }
        /// <summary>
        /// Picks the COF or LOF report type from m_bIsCOF and passes the results, the name and the
        /// asset type. A missing or empty result list shows a message instead.
        /// </summary>
        private void btnResult_Click(object sender, EventArgs e)
        {
            // The run paths call this with a null sender.
            if (m_pCOFInfo.Results == null || m_pCOFInfo.Results.Count < 1)
            {
                MessageBox.Show("The results of " + (m_bIsCOF ? "COF " : "LOF ") + m_pCOFInfo.Name + " are empty.");
                return;
            }
            if(m_bIsCOF)
            {
                AssetModule.AssetRiskDetailReport(Report.DetailReportType.COFResult, m_pCOFInfo.Results, m_pCOFInfo.Name, m_nAssetType);
            }
            else
            {
                AssetModule.AssetRiskDetailReport(Report.DetailReportType.LOFResult, m_pCOFInfo.Results, m_pCOFInfo.Name, m_nAssetType);
            }
        }
        private async void btnLOFClassify_Click(object sender, EventArgs e)
        {
            // SaveData runs first so the scoring editor sees the current settings. If anything
            // marked the form dirty, the editor also starts with no classes.
            if (!SaveData())
                return;

            if (m_pCOFInfo == null)
                return;

            // Only an external layer or table whose data cannot be opened makes scoring read-only.
            // In that case the editor opens only when there are saved classes to view.
            var (readOnly, readOnlyReason) = await GetClassificationReadOnlyStatusAsync();
            if (readOnly && (m_pCOFInfo.Classes == null || m_pCOFInfo.Classes.Count < 1))
            {
                ServiceModule.ShowMsg(readOnlyReason + " No saved scoring is available.", MessageCategory.Info);
                return;
            }

            frmClassify pForm = new frmClassify();
            // When the editor's Init fails, m_pCOFInfo stays as SaveData left it.
            if (!await pForm.Init(m_pCOFInfo, readOnly, readOnlyReason))
                return;

            pForm.ShowDialog(this);
            // Cancelling the editor also leaves m_pCOFInfo as it was after SaveData.
            if (!pForm.m_bOK)
                return;

            COFItemInfo pClassifyInfo = pForm.m_pClassifyInfo;
            // Unique-value scoring skips the sort. An empty or null class list is left as it is.
            if (pClassifyInfo != null && !pClassifyInfo.UniqueValue)
            {
                if (pClassifyInfo.Classes != null && pClassifyInfo.Classes.Count > 0)
                {
                    // Range classes are sorted ascending by Breaker, so breakers 50, 10, 30 are
                    // kept as 10, 30, 50. Unique-value classes keep the order the editor returned.
                    pClassifyInfo.Classes = pClassifyInfo.Classes.OrderBy(p => p.Breaker).ToList();
                }
            }
            // The scoring result replaces m_pCOFInfo. It reaches the database only through
            // btnOK_Click.
            m_pCOFInfo = pClassifyInfo;
        }
        /// <summary>
        /// Only the external layer and external table types can be read-only. The reason string is
        /// empty when scoring is editable.
        /// </summary>
        private async Task<(bool ReadOnly, string Reason)> GetClassificationReadOnlyStatusAsync()
        {
            if (m_pCOFInfo == null)
                return (false, "");

            if (m_pCOFInfo.COFType == COFType.ExternalLayer)
            {
                // The name is trimmed before the lookup, so spaces around the stored name do not
                // affect it. A layer missing from the map is reported before its data source is
                // tried.
                string layerName = m_pCOFInfo.LayerName?.Trim() ?? "";
                FeatureLayer layer = LayerWrapper.GetFeatureLayer(layerName);
                if (layer == null)
                    return (true, $"External layer '{layerName}' is not available in the current map.");
                if (!await CanOpenFeatureLayerDataAsync(layer))
                    return (true, $"External layer '{layerName}' data source is not available.");
            }
            else if (m_pCOFInfo.COFType == COFType.ExteralTable)
            {
                string tableName = m_pCOFInfo.LayerName?.Trim() ?? "";
                ArcGIS.Desktop.Mapping.StandaloneTable table = LayerWrapper.GetTable(tableName);
                if (table == null)
                    return (true, $"External table '{tableName}' is not available in the current map.");
                if (!await CanOpenStandaloneTableDataAsync(table))
                    return (true, $"External table '{tableName}' data source is not available.");
            }

            return (false, "");
        }
        /// <summary>
        /// Returns true only when the layer's feature class and its definition can both be
        /// obtained. A null layer returns false without queuing work on the CIM thread.
        /// </summary>
        private static async Task<bool> CanOpenFeatureLayerDataAsync(FeatureLayer layer)
        {
            if (layer == null)
                return false;

            try
            {
                // Geodatabase objects must be opened on the ArcGIS Pro main CIM thread, hence
                // QueuedTask.Run. Reading the definition forces the data source itself to be
                // opened, not just the layer reference. Any exception counts as unavailable.
                return await QueuedTask.Run(() =>
                {
                    using ArcGIS.Core.Data.FeatureClass featureClass = layer.GetFeatureClass();
                    if (featureClass == null)
                        return false;

                    using ArcGIS.Core.Data.FeatureClassDefinition definition = featureClass.GetDefinition();
                    return definition != null;
                });
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true only when the table and its definition can both be obtained. The using
        /// declarations dispose both before the queued task ends.
        /// </summary>
        private static async Task<bool> CanOpenStandaloneTableDataAsync(ArcGIS.Desktop.Mapping.StandaloneTable? standaloneTable)
        {
            if (standaloneTable == null)
                return false;

            try
            {
                // Same check as for feature layers: the call runs on the main CIM thread, the
                // definition read opens the source, and any exception means unavailable.
                return await QueuedTask.Run(() =>
                {
                    using ArcGIS.Core.Data.Table table = standaloneTable.GetTable();
                    if (table == null)
                        return false;

                    using ArcGIS.Core.Data.TableDefinition definition = table.GetDefinition();
                    return definition != null;
                });
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// For All Assets and ArcGIS Pro Selection both combos end up disabled. Their text is kept
        /// and is still saved.
        /// </summary>
        private void CheckScopeStatus()
        {
            // CheckedChanged fires for the button being cleared as well as the one being set, so
            // each handler recomputes both combos from the current state.
            cmbSelection.Enabled = optScopeSavedSelection.Checked;
            cmbQuery.Enabled = optScopeSavedQuery.Checked;
        }
        private void optScopeAllAssets_CheckedChanged(object sender, EventArgs e)
        {
            CheckScopeStatus();
        }
        private void optScopeSelection_CheckedChanged(object sender, EventArgs e)
        {
            CheckScopeStatus();
        }
        private void optScopeSavedSelection_CheckedChanged(object sender, EventArgs e)
        {
            CheckScopeStatus();
        }
        private void optScopeSavedQuery_CheckedChanged(object sender, EventArgs e)
        {
            CheckScopeStatus();
        }
        private void cmbFieldDDM_SelectedIndexChanged(object sender, EventArgs e)
        {
            bDirty = true;
        }
        private void cmbFieldLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            bDirty = true;
        }
        private void cmbFieldTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            bDirty = true;
        }
        private void cmbFieldInspection_SelectedIndexChanged(object sender, EventArgs e)
        {
            bDirty = true;
        }
        /// <summary>
        /// Builds a new snapshot on each call. Values are the controls' current texts, so a
        /// free-text value not in its list is reported as typed. layerName, idField and fieldName
        /// follow the current type, and maxDistanceUnit falls back to meters when the registry has
        /// no asset info.
        /// </summary>
        public IReadOnlyDictionary<string, object?> ReadSemanticState()
        {
            return new Dictionary<string, object?>
            {
                ["title"] = Text,
                ["name"] = txtName.Text,
                ["nameEditable"] = txtName.Enabled,
                ["weight"] = txtWieght.Text,
                ["type"] = CurrentComboValue(cmbType),
                ["typeOptions"] = ComboOptions(cmbType),
                ["layerName"] = CurrentLayerOrTable(),
                ["layerOptions"] = ComboOptions(cmbLayer),
                ["tableOptions"] = ComboOptions(cmbTable),
                ["idField"] = CurrentIdField(),
                ["fieldName"] = CurrentFieldName(),
                ["whereClause"] = txtWhereClause.Text,
                ["maxDistance"] = txtMaxDistance.Text,
                ["maxDistanceUnit"] = RiskUtl.GetSystemDistanceUnitAbbreviation(AssetService.GetInstance().AssetRegInfo?.DefaultAssetUnitType ?? AssetUnitType.Meters),
                ["timeStep"] = CurrentComboValue(cmbTime),
                ["timeStepOptions"] = ComboOptions(cmbTime),
                ["scope"] = CurrentScope(),
                ["savedSelection"] = cmbSelection.Text,
                ["savedSelectionOptions"] = ComboOptions(cmbSelection),
                ["savedQuery"] = cmbQuery.Text,
                ["savedQueryOptions"] = ComboOptions(cmbQuery)
            };
        }
        /// <summary>
        /// layerName, idField and fieldName are routed by the current type, so "type" must be set
        /// before them. This returns a completed task at once. Changing the layer or table starts
        /// the async change handler, which may still be refilling field lists.
        /// </summary>
        public Task SetSemanticValueAsync(string elementId, object? value)
        {
            // Each key writes one control directly. Nothing here calls SaveData, so the values
            // reach m_pCOFInfo only through a later save, run or scoring command.
            switch (elementId)
            {
                case "name":
                    // The name is read-only for an existing definition, as InitAsync sets it.
                    if (!txtName.Enabled)
                        throw new InvalidOperationException("Name is read-only for an existing LOF/COF definition.");
                    txtName.Text = ToStringValue(value);
                    break;
                // Convert.ToString uses the current culture, so a number such as 2.5 can arrive as
                // "2,5". SaveData later parses the text with StringHandling.Str2Dbl.
                case "weight":
                    txtWieght.Text = ToStringValue(value);
                    break;
                case "type":
                    // When the index changes, the SelectedIndexChanged event also runs the
                    // handler, so the layout is computed twice; both runs give the same result.
                    SelectComboValue(cmbType, value);
                    // The explicit call updates visibility and bDirty even when the index does not
                    // change. That happens, for example, when the value is not in the list and
                    // only Text was set.
                    cmbType_SelectedIndexChanged(this, EventArgs.Empty);
                    break;
                // Routed by the type selected at the time of the call, so after a switch to the
                // table type a layerName goes into cmbTable.
                case "layerName":
                    if (cmbType.SelectedIndex == (int)COFType.ExteralTable)
                        SelectComboValue(cmbTable, value);
                    else
                        SelectComboValue(cmbLayer, value);
                    break;
                case "idField":
                    if (cmbType.SelectedIndex == (int)COFType.ExteralTable)
                        SelectComboValue(cmbTableIDFld, value);
                    else
                        SelectComboValue(cmbLayerIDFld, value);
                    break;
                case "fieldName":
                    SetCurrentFieldName(value);
                    break;
                case "whereClause":
                    txtWhereClause.Text = ToStringValue(value);
                    break;
                case "maxDistance":
                    txtMaxDistance.Text = ToStringValue(value);
                    break;
                case "timeStep":
                    SelectComboValue(cmbTime, value);
                    break;
                case "scope":
                    SetScope(ToStringValue(value));
                    break;
                case "savedSelection":
                    SelectComboValue(cmbSelection, value);
                    break;
                case "savedQuery":
                    SelectComboValue(cmbQuery, value);
                    break;
                default:
                    throw new InvalidOperationException($"Unknown LOF/COF element '{elementId}'.");
            }

            return Task.CompletedTask;
        }
        /// <summary>
        /// "save" and "ok" run the same click handler. A failed validation or database save shows a
        /// message there and returns without throwing, leaving m_bOK false.
        /// </summary>
        public void InvokeSemanticCommand(string elementId)
        {
            switch (elementId)
            {
                case "save":
                case "ok":
                    btnOK_Click(this, EventArgs.Empty);
                    break;
                case "cancel":
                case "close":
                    btnCancel_Click(this, EventArgs.Empty);
                    break;
                // This goes through RunAndSaveSemanticResults instead of the progress form that
                // the Run button uses.
                case "run":
                    RunAndSaveSemanticResults();
                    break;
                case "scoring":
                    // The async handler is not awaited, so this command returns before the scoring
                    // editor is closed.
                    btnLOFClassify_Click(this, EventArgs.Empty);
                    break;
                default:
                    throw new InvalidOperationException($"Unknown LOF/COF command '{elementId}'.");
            }
        }
        /// <summary>
        /// This throws instead of showing a message. SaveData only copies the control values into
        /// m_pCOFInfo; nothing is written to the database here.
        /// </summary>
        private void RunAndSaveSemanticResults()
        {
            // The calculation runs through AssetAnalysisRunService on the calling thread, with no
            // progress form. A failed validation shows SaveData's warning and returns without
            // throwing.
            if (m_pCOFInfo == null)
                return;
            if (!SaveData())
                return;

            var result = AssetAnalysisRunService.RunLofCof(
                AssetService.GetInstance(),
                m_pCOFInfo,
                m_bIsCOF);
            if (!result.Success)
            {
                throw new InvalidOperationException(result.Message);
            }

            // The results are copied into a new list on m_pCOFInfo, and the report opens right
            // away; btnResult_Click shows its empty-results message when the list is empty.
            m_pCOFInfo.Results = result.Results.ToList();
            btnResult_Click(null, null);
        }
        /// <summary>
        /// Reports the table name for the table type and the layer name for every other type.
        /// </summary>
        private string CurrentLayerOrTable()
        {
            return cmbType.SelectedIndex == (int)COFType.ExteralTable ? cmbTable.Text : cmbLayer.Text;
        }
        private string CurrentIdField()
        {
            return cmbType.SelectedIndex == (int)COFType.ExteralTable ? cmbTableIDFld.Text : cmbLayerIDFld.Text;
        }
        /// <summary>
        /// Follows SaveData's field routing. The default arm covers Attribute, Saved Selection,
        /// Saved Query and any other type without its own arm.
        /// </summary>
        private string CurrentFieldName()
        {
            return cmbType.SelectedIndex switch
            {
                (int)COFType.DT => cmbFieldOutput.Text,
                (int)COFType.ExternalLayer or (int)COFType.Proximity or (int)COFType.Crossing => cmbFieldLayer.Text,
                (int)COFType.ExteralTable => cmbFieldTable.Text,
                (int)COFType.Inspection => cmbFieldInspection.Text,
                (int)COFType.DDM => cmbFieldDDM.Text,
                _ => cmbField.Text
            };
        }
        /// <summary>
        /// Writes through SelectComboValue, so a name missing from the list becomes free text,
        /// which ValidateInput accepts as long as it is not blank.
        /// </summary>
        private void SetCurrentFieldName(object? value)
        {
            switch (cmbType.SelectedIndex)
            {
                case (int)COFType.DT:
                    SelectComboValue(cmbFieldOutput, value);
                    break;
                case (int)COFType.ExternalLayer:
                case (int)COFType.Proximity:
                case (int)COFType.Crossing:
                    SelectComboValue(cmbFieldLayer, value);
                    break;
                case (int)COFType.ExteralTable:
                    SelectComboValue(cmbFieldTable, value);
                    break;
                case (int)COFType.Inspection:
                    SelectComboValue(cmbFieldInspection, value);
                    break;
                case (int)COFType.DDM:
                    SelectComboValue(cmbFieldDDM, value);
                    break;
                default:
                    SelectComboValue(cmbField, value);
                    break;
            }
        }
        /// <summary>
        /// The returned names match SetScope's cases after Normalize, so reading the state and
        /// writing it back keeps the same scope.
        /// </summary>
        private string CurrentScope()
        {
            if (optScopeSelection.Checked) return "selection";
            if (optScopeSavedSelection.Checked) return "savedSelection";
            if (optScopeSavedQuery.Checked) return "savedQuery";
            return "all";
        }
        private void SetScope(string scope)
        {
            // Normalize removes underscores and hyphens, trims and lower-cases, so "Saved_Query"
            // and "saved-query" both become "savedquery".
            switch (Normalize(scope))
            {
                case "selection":
                    optScopeSelection.Checked = true;
                    break;
                case "savedselection":
                    optScopeSavedSelection.Checked = true;
                    break;
                case "savedquery":
                    optScopeSavedQuery.Checked = true;
                    break;
                case "all":
                    optScopeAllAssets.Checked = true;
                    break;
                default:
                    // An unknown scope throws and leaves the radio buttons unchanged. A null scope
                    // arrives as "" and lands here too.
                    throw ScoringInputDiagnostic.Attach(
                        new InvalidOperationException($"Unknown scope '{scope}'."),
                        "invalidValue",
                        "value",
                        "all, selection, savedSelection or savedQuery after native normalization",
                        JsonSerializer.Serialize(scope));
            }
            // Run here as well because setting a button that is already checked raises no
            // CheckedChanged, which would leave the combos' enabled state unrefreshed.
            CheckScopeStatus();
        }
        /// <summary>
        /// Returns Text, which can be free text that is not among the Items.
        /// </summary>
        private static string CurrentComboValue(ComboBox combo)
        {
            return combo.Text;
        }
        /// <summary>
        /// Empty entries, such as the leading blank in cmbField, are dropped.
        /// </summary>
        private static IReadOnlyList<string> ComboOptions(ComboBox combo)
        {
            return combo.Items.Cast<object>()
                .Select(item => Convert.ToString(item))
                .Where(item => !string.IsNullOrEmpty(item))
                .ToArray();
        }
        /// <summary>
        /// FindStringExact ignores case. A value with no match is kept as free text, so an unknown
        /// layer or field is accepted without error.
        /// </summary>
        private static void SelectComboValue(ComboBox combo, object? value)
        {
            // For example, "material" selects an item "Material", while "Materials" matches
            // nothing and is set as Text.
            string requested = ToStringValue(value);
            int index = combo.FindStringExact(requested);
            if (index >= 0)
            {
                combo.SelectedIndex = index;
                return;
            }

            combo.Text = requested;
        }
        /// <summary>
        /// null becomes "".
        /// </summary>
        private static string ToStringValue(object? value)
        {
            return Convert.ToString(value) ?? string.Empty;
        }
        /// <summary>
        /// SetScope passes the result of ToStringValue, so value is never null here.
        /// </summary>
        private static string Normalize(string value)
        {
            // For example, " Saved-Selection" becomes "savedselection".
            return value.Replace("_", string.Empty).Replace("-", string.Empty).Trim().ToLowerInvariant();
        }

        /// <summary>
        /// base.Dispose also disposes the child controls, including the group boxes and their
        /// contents.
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
        /// Several controls share a position. The type-specific field combos all sit at about
        /// (143,198), cmbLayer and cmbTable both sit at (143,126), and chkPeakSources covers the
        /// layer-to-field rows. cmbType_SelectedIndexChanged must leave only one control of each
        /// group visible.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCreateAssetCOFLOF));
            txtName = new DevExpress.XtraEditors.TextEdit();
            labelControl1 = new DevExpress.XtraEditors.LabelControl();
            labelControl2 = new DevExpress.XtraEditors.LabelControl();
            txtWieght = new DevExpress.XtraEditors.TextEdit();
            lblMaxDistance = new DevExpress.XtraEditors.LabelControl();
            lblField = new DevExpress.XtraEditors.LabelControl();
            btnOK = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            cmbField = new System.Windows.Forms.ComboBox();
            lblType = new DevExpress.XtraEditors.LabelControl();
            lblLayer = new DevExpress.XtraEditors.LabelControl();
            txtMaxDistance = new DevExpress.XtraEditors.TextEdit();
            cmbLayer = new System.Windows.Forms.ComboBox();
            cmbType = new System.Windows.Forms.ComboBox();
            cmbTime = new System.Windows.Forms.ComboBox();
            lblTimeStep = new DevExpress.XtraEditors.LabelControl();
            cmbFieldOutput = new System.Windows.Forms.ComboBox();
            lblWhereClause = new DevExpress.XtraEditors.LabelControl();
            txtWhereClause = new DevExpress.XtraEditors.TextEdit();
            cmbLayerIDFld = new System.Windows.Forms.ComboBox();
            lblIDField = new DevExpress.XtraEditors.LabelControl();
            cmbTable = new System.Windows.Forms.ComboBox();
            cmbTableIDFld = new System.Windows.Forms.ComboBox();
            cmbFieldLayer = new System.Windows.Forms.ComboBox();
            cmbFieldTable = new System.Windows.Forms.ComboBox();
            cmbFieldInspection = new System.Windows.Forms.ComboBox();
            cmbFieldDDM = new System.Windows.Forms.ComboBox();
            lblPeakSources = new DevExpress.XtraEditors.LabelControl();
            chkPeakSources = new System.Windows.Forms.CheckedListBox();
            toolStrip2 = new System.Windows.Forms.ToolStrip();
            btnRun = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            btnLOFClassify = new System.Windows.Forms.ToolStripButton();
            btnResult = new System.Windows.Forms.ToolStripButton();
            groupBox1 = new System.Windows.Forms.GroupBox();
            groupBox3 = new System.Windows.Forms.GroupBox();
            cmbQuery = new System.Windows.Forms.ComboBox();
            optScopeSavedQuery = new System.Windows.Forms.RadioButton();
            cmbSelection = new System.Windows.Forms.ComboBox();
            optScopeSavedSelection = new System.Windows.Forms.RadioButton();
            optScopeSelection = new System.Windows.Forms.RadioButton();
            optScopeAllAssets = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)txtName.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtWieght.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtMaxDistance.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)txtWhereClause.Properties).BeginInit();
            toolStrip2.SuspendLayout();
            groupBox1.SuspendLayout();
            groupBox3.SuspendLayout();
            SuspendLayout();
            // 
            // txtName
            // 
            txtName.Location = new System.Drawing.Point(143, 27);
            txtName.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            txtName.Name = "txtName";
            txtName.Size = new System.Drawing.Size(247, 22);
            txtName.TabIndex = 0;
            // 
            // labelControl1
            // 
            labelControl1.Location = new System.Drawing.Point(23, 30);
            labelControl1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            labelControl1.Name = "labelControl1";
            labelControl1.Size = new System.Drawing.Size(38, 16);
            labelControl1.TabIndex = 1;
            labelControl1.Text = "Name:";
            // 
            // labelControl2
            // 
            labelControl2.Location = new System.Drawing.Point(23, 69);
            labelControl2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            labelControl2.Name = "labelControl2";
            labelControl2.Size = new System.Drawing.Size(45, 16);
            labelControl2.TabIndex = 2;
            labelControl2.Text = "Weight:";
            // 
            // txtWieght
            // 
            txtWieght.Location = new System.Drawing.Point(143, 60);
            txtWieght.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            txtWieght.Name = "txtWieght";
            txtWieght.Size = new System.Drawing.Size(57, 22);
            txtWieght.TabIndex = 3;
            // 
            // lblMaxDistance
            // 
            lblMaxDistance.Location = new System.Drawing.Point(23, 264);
            lblMaxDistance.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            lblMaxDistance.Name = "lblMaxDistance";
            lblMaxDistance.Size = new System.Drawing.Size(83, 16);
            lblMaxDistance.TabIndex = 5;
            lblMaxDistance.Text = "Max. distance:";
            // 
            // lblField
            // 
            lblField.Location = new System.Drawing.Point(23, 208);
            lblField.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            lblField.Name = "lblField";
            lblField.Size = new System.Drawing.Size(32, 16);
            lblField.TabIndex = 9;
            lblField.Text = "Field:";
            // 
            // btnOK
            // 
            btnOK.Location = new System.Drawing.Point(352, 500);
            btnOK.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(75, 36);
            btnOK.TabIndex = 11;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += btnOK_Click;
            // 
            // btnCancel
            // 
            btnCancel.Location = new System.Drawing.Point(20, 500);
            btnCancel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 36);
            btnCancel.TabIndex = 12;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // cmbField
            // 
            cmbField.FormattingEnabled = true;
            cmbField.Location = new System.Drawing.Point(143, 197);
            cmbField.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbField.Name = "cmbField";
            cmbField.Size = new System.Drawing.Size(247, 28);
            cmbField.TabIndex = 13;
            cmbField.SelectedIndexChanged += cmbField_SelectedIndexChanged;
            // 
            // lblType
            // 
            lblType.Location = new System.Drawing.Point(23, 99);
            lblType.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            lblType.Name = "lblType";
            lblType.Size = new System.Drawing.Size(33, 16);
            lblType.TabIndex = 14;
            lblType.Text = "Type:";
            // 
            // lblLayer
            // 
            lblLayer.Location = new System.Drawing.Point(23, 137);
            lblLayer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            lblLayer.Name = "lblLayer";
            lblLayer.Size = new System.Drawing.Size(36, 16);
            lblLayer.TabIndex = 16;
            lblLayer.Text = "Layer:";
            // 
            // txtMaxDistance
            // 
            txtMaxDistance.Location = new System.Drawing.Point(143, 261);
            txtMaxDistance.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            txtMaxDistance.Name = "txtMaxDistance";
            txtMaxDistance.Size = new System.Drawing.Size(57, 22);
            txtMaxDistance.TabIndex = 18;
            // 
            // cmbLayer
            // 
            cmbLayer.FormattingEnabled = true;
            cmbLayer.Location = new System.Drawing.Point(143, 126);
            cmbLayer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbLayer.Name = "cmbLayer";
            cmbLayer.Size = new System.Drawing.Size(247, 28);
            cmbLayer.TabIndex = 19;
            cmbLayer.SelectedIndexChanged += cmbLayer_SelectedIndexChanged;
            // 
            // cmbType
            // 
            cmbType.FormattingEnabled = true;
            cmbType.Location = new System.Drawing.Point(143, 90);
            cmbType.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbType.Name = "cmbType";
            cmbType.Size = new System.Drawing.Size(247, 28);
            cmbType.TabIndex = 20;
            cmbType.SelectedIndexChanged += cmbType_SelectedIndexChanged;
            // 
            // cmbTime
            // 
            cmbTime.FormattingEnabled = true;
            cmbTime.Location = new System.Drawing.Point(143, 295);
            cmbTime.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbTime.Name = "cmbTime";
            cmbTime.Size = new System.Drawing.Size(247, 28);
            cmbTime.TabIndex = 22;
            cmbTime.Visible = false;
            // 
            // lblTimeStep
            // 
            lblTimeStep.Location = new System.Drawing.Point(23, 301);
            lblTimeStep.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            lblTimeStep.Name = "lblTimeStep";
            lblTimeStep.Size = new System.Drawing.Size(62, 16);
            lblTimeStep.TabIndex = 21;
            lblTimeStep.Text = "Time step:";
            lblTimeStep.Visible = false;
            // 
            // cmbFieldOutput
            // 
            cmbFieldOutput.FormattingEnabled = true;
            cmbFieldOutput.Location = new System.Drawing.Point(143, 198);
            cmbFieldOutput.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbFieldOutput.Name = "cmbFieldOutput";
            cmbFieldOutput.Size = new System.Drawing.Size(247, 28);
            cmbFieldOutput.TabIndex = 23;
            cmbFieldOutput.SelectedIndexChanged += cmbFieldOutput_SelectedIndexChanged;
            // 
            // lblWhereClause
            // 
            lblWhereClause.Location = new System.Drawing.Point(23, 237);
            lblWhereClause.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            lblWhereClause.Name = "lblWhereClause";
            lblWhereClause.Size = new System.Drawing.Size(83, 16);
            lblWhereClause.TabIndex = 24;
            lblWhereClause.Text = "Where clause:";
            // 
            // txtWhereClause
            // 
            txtWhereClause.Location = new System.Drawing.Point(143, 231);
            txtWhereClause.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            txtWhereClause.Name = "txtWhereClause";
            txtWhereClause.Size = new System.Drawing.Size(247, 22);
            txtWhereClause.TabIndex = 25;
            // 
            // cmbLayerIDFld
            // 
            cmbLayerIDFld.FormattingEnabled = true;
            cmbLayerIDFld.Location = new System.Drawing.Point(143, 162);
            cmbLayerIDFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbLayerIDFld.Name = "cmbLayerIDFld";
            cmbLayerIDFld.Size = new System.Drawing.Size(247, 28);
            cmbLayerIDFld.TabIndex = 27;
            // 
            // lblIDField
            // 
            lblIDField.Location = new System.Drawing.Point(23, 173);
            lblIDField.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            lblIDField.Name = "lblIDField";
            lblIDField.Size = new System.Drawing.Size(80, 16);
            lblIDField.TabIndex = 26;
            lblIDField.Text = "Asset ID field:";
            // 
            // cmbTable
            // 
            cmbTable.FormattingEnabled = true;
            cmbTable.Location = new System.Drawing.Point(143, 126);
            cmbTable.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbTable.Name = "cmbTable";
            cmbTable.Size = new System.Drawing.Size(247, 28);
            cmbTable.TabIndex = 28;
            cmbTable.SelectedIndexChanged += cmbTable_SelectedIndexChanged;
            // 
            // cmbTableIDFld
            // 
            cmbTableIDFld.FormattingEnabled = true;
            cmbTableIDFld.Location = new System.Drawing.Point(143, 162);
            cmbTableIDFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbTableIDFld.Name = "cmbTableIDFld";
            cmbTableIDFld.Size = new System.Drawing.Size(247, 28);
            cmbTableIDFld.TabIndex = 29;
            cmbTableIDFld.SelectedIndexChanged += cmbTableIDFld_SelectedIndexChanged;
            // 
            // cmbFieldLayer
            // 
            cmbFieldLayer.FormattingEnabled = true;
            cmbFieldLayer.Location = new System.Drawing.Point(143, 198);
            cmbFieldLayer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbFieldLayer.Name = "cmbFieldLayer";
            cmbFieldLayer.Size = new System.Drawing.Size(247, 28);
            cmbFieldLayer.TabIndex = 30;
            cmbFieldLayer.SelectedIndexChanged += cmbFieldLayer_SelectedIndexChanged;
            // 
            // cmbFieldTable
            // 
            cmbFieldTable.FormattingEnabled = true;
            cmbFieldTable.Location = new System.Drawing.Point(143, 197);
            cmbFieldTable.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbFieldTable.Name = "cmbFieldTable";
            cmbFieldTable.Size = new System.Drawing.Size(247, 28);
            cmbFieldTable.TabIndex = 31;
            cmbFieldTable.SelectedIndexChanged += cmbFieldTable_SelectedIndexChanged;
            // 
            // cmbFieldInspection
            // 
            cmbFieldInspection.FormattingEnabled = true;
            cmbFieldInspection.Location = new System.Drawing.Point(143, 198);
            cmbFieldInspection.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbFieldInspection.Name = "cmbFieldInspection";
            cmbFieldInspection.Size = new System.Drawing.Size(247, 28);
            cmbFieldInspection.TabIndex = 32;
            cmbFieldInspection.SelectedIndexChanged += cmbFieldInspection_SelectedIndexChanged;
            // 
            // cmbFieldDDM
            // 
            cmbFieldDDM.FormattingEnabled = true;
            cmbFieldDDM.Location = new System.Drawing.Point(143, 198);
            cmbFieldDDM.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbFieldDDM.Name = "cmbFieldDDM";
            cmbFieldDDM.Size = new System.Drawing.Size(247, 28);
            cmbFieldDDM.TabIndex = 33;
            cmbFieldDDM.SelectedIndexChanged += cmbFieldDDM_SelectedIndexChanged;
            // 
            // lblPeakSources
            // 
            lblPeakSources.Location = new System.Drawing.Point(23, 137);
            lblPeakSources.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            lblPeakSources.Name = "lblPeakSources";
            lblPeakSources.Size = new System.Drawing.Size(49, 16);
            lblPeakSources.TabIndex = 34;
            lblPeakSources.Text = "Sources:";
            lblPeakSources.Visible = false;
            // 
            // chkPeakSources
            // 
            chkPeakSources.CheckOnClick = true;
            chkPeakSources.FormattingEnabled = true;
            chkPeakSources.Location = new System.Drawing.Point(143, 126);
            chkPeakSources.Name = "chkPeakSources";
            chkPeakSources.Size = new System.Drawing.Size(247, 158);
            chkPeakSources.TabIndex = 35;
            chkPeakSources.Visible = false;
            chkPeakSources.ItemCheck += chkPeakSources_ItemCheck;
            // 
            // toolStrip2
            // 
            toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btnRun, toolStripSeparator1, btnLOFClassify, btnResult });
            toolStrip2.Location = new System.Drawing.Point(5, 5);
            toolStrip2.Name = "toolStrip2";
            toolStrip2.Size = new System.Drawing.Size(438, 27);
            toolStrip2.TabIndex = 34;
            toolStrip2.Text = "toolStrip2";
            // 
            // btnRun
            // 
            btnRun.Image = (System.Drawing.Image)resources.GetObject("btnRun.Image");
            btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnRun.Name = "btnRun";
            btnRun.Size = new System.Drawing.Size(58, 24);
            btnRun.Text = "Run";
            btnRun.Click += btnRun_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnLOFClassify
            // 
            btnLOFClassify.Image = (System.Drawing.Image)resources.GetObject("btnLOFClassify.Image");
            btnLOFClassify.ImageTransparentColor = System.Drawing.Color.White;
            btnLOFClassify.Name = "btnLOFClassify";
            btnLOFClassify.Size = new System.Drawing.Size(83, 24);
            btnLOFClassify.Text = "Scoring";
            btnLOFClassify.Click += btnLOFClassify_Click;
            // 
            // btnResult
            // 
            btnResult.Image = (System.Drawing.Image)resources.GetObject("btnResult.Image");
            btnResult.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnResult.Name = "btnResult";
            btnResult.Size = new System.Drawing.Size(79, 24);
            btnResult.Text = "Results";
            btnResult.Click += btnResult_Click;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(txtName);
            groupBox1.Controls.Add(chkPeakSources);
            groupBox1.Controls.Add(lblPeakSources);
            groupBox1.Controls.Add(cmbFieldDDM);
            groupBox1.Controls.Add(cmbTable);
            groupBox1.Controls.Add(lblTimeStep);
            groupBox1.Controls.Add(cmbFieldInspection);
            groupBox1.Controls.Add(cmbField);
            groupBox1.Controls.Add(cmbTime);
            groupBox1.Controls.Add(cmbFieldTable);
            groupBox1.Controls.Add(cmbFieldOutput);
            groupBox1.Controls.Add(cmbFieldLayer);
            groupBox1.Controls.Add(labelControl1);
            groupBox1.Controls.Add(cmbTableIDFld);
            groupBox1.Controls.Add(labelControl2);
            groupBox1.Controls.Add(cmbLayerIDFld);
            groupBox1.Controls.Add(txtWieght);
            groupBox1.Controls.Add(lblIDField);
            groupBox1.Controls.Add(lblMaxDistance);
            groupBox1.Controls.Add(txtWhereClause);
            groupBox1.Controls.Add(lblField);
            groupBox1.Controls.Add(lblWhereClause);
            groupBox1.Controls.Add(lblType);
            groupBox1.Controls.Add(lblLayer);
            groupBox1.Controls.Add(cmbType);
            groupBox1.Controls.Add(txtMaxDistance);
            groupBox1.Controls.Add(cmbLayer);
            groupBox1.Location = new System.Drawing.Point(20, 201);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(407, 292);
            groupBox1.TabIndex = 35;
            groupBox1.TabStop = false;
            groupBox1.Text = "Settings";
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(cmbQuery);
            groupBox3.Controls.Add(optScopeSavedQuery);
            groupBox3.Controls.Add(cmbSelection);
            groupBox3.Controls.Add(optScopeSavedSelection);
            groupBox3.Controls.Add(optScopeSelection);
            groupBox3.Controls.Add(optScopeAllAssets);
            groupBox3.Location = new System.Drawing.Point(20, 36);
            groupBox3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            groupBox3.Name = "groupBox3";
            groupBox3.Padding = new System.Windows.Forms.Padding(5);
            groupBox3.Size = new System.Drawing.Size(407, 158);
            groupBox3.TabIndex = 36;
            groupBox3.TabStop = false;
            groupBox3.Text = "Scope";
            // 
            // cmbQuery
            // 
            cmbQuery.FormattingEnabled = true;
            cmbQuery.Location = new System.Drawing.Point(206, 117);
            cmbQuery.Name = "cmbQuery";
            cmbQuery.Size = new System.Drawing.Size(178, 28);
            cmbQuery.TabIndex = 45;
            // 
            // optScopeSavedQuery
            // 
            optScopeSavedQuery.AutoSize = true;
            optScopeSavedQuery.Location = new System.Drawing.Point(23, 118);
            optScopeSavedQuery.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            optScopeSavedQuery.Name = "optScopeSavedQuery";
            optScopeSavedQuery.Size = new System.Drawing.Size(116, 24);
            optScopeSavedQuery.TabIndex = 44;
            optScopeSavedQuery.TabStop = true;
            optScopeSavedQuery.Text = "Saved Query:";
            optScopeSavedQuery.UseVisualStyleBackColor = true;
            optScopeSavedQuery.CheckedChanged += optScopeSavedQuery_CheckedChanged;
            // 
            // cmbSelection
            // 
            cmbSelection.FormattingEnabled = true;
            cmbSelection.Location = new System.Drawing.Point(206, 83);
            cmbSelection.Name = "cmbSelection";
            cmbSelection.Size = new System.Drawing.Size(178, 28);
            cmbSelection.TabIndex = 43;
            // 
            // optScopeSavedSelection
            // 
            optScopeSavedSelection.AutoSize = true;
            optScopeSavedSelection.Location = new System.Drawing.Point(23, 84);
            optScopeSavedSelection.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            optScopeSavedSelection.Name = "optScopeSavedSelection";
            optScopeSavedSelection.Size = new System.Drawing.Size(138, 24);
            optScopeSavedSelection.TabIndex = 2;
            optScopeSavedSelection.TabStop = true;
            optScopeSavedSelection.Text = "Saved Selection:";
            optScopeSavedSelection.UseVisualStyleBackColor = true;
            optScopeSavedSelection.CheckedChanged += optScopeSavedSelection_CheckedChanged;
            // 
            // optScopeSelection
            // 
            optScopeSelection.AutoSize = true;
            optScopeSelection.Location = new System.Drawing.Point(23, 52);
            optScopeSelection.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            optScopeSelection.Name = "optScopeSelection";
            optScopeSelection.Size = new System.Drawing.Size(165, 24);
            optScopeSelection.TabIndex = 1;
            optScopeSelection.TabStop = true;
            optScopeSelection.Text = "ArcGIS Pro Selection";
            optScopeSelection.UseVisualStyleBackColor = true;
            optScopeSelection.CheckedChanged += optScopeSelection_CheckedChanged;
            // 
            // optScopeAllAssets
            // 
            optScopeAllAssets.AutoSize = true;
            optScopeAllAssets.Location = new System.Drawing.Point(23, 20);
            optScopeAllAssets.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            optScopeAllAssets.Name = "optScopeAllAssets";
            optScopeAllAssets.Size = new System.Drawing.Size(93, 24);
            optScopeAllAssets.TabIndex = 0;
            optScopeAllAssets.TabStop = true;
            optScopeAllAssets.Text = "All Assets";
            optScopeAllAssets.UseVisualStyleBackColor = true;
            optScopeAllAssets.CheckedChanged += optScopeAllAssets_CheckedChanged;
            // 
            // frmCreateAssetCOFLOF
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(448, 555);
            Controls.Add(groupBox3);
            Controls.Add(groupBox1);
            Controls.Add(toolStrip2);
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmCreateAssetCOFLOF";
            Padding = new System.Windows.Forms.Padding(5);
            ShowIcon = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Edit LOF/COF";
            ((System.ComponentModel.ISupportInitialize)txtName.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtWieght.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtMaxDistance.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)txtWhereClause.Properties).EndInit();
            toolStrip2.ResumeLayout(false);
            toolStrip2.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

    }
}
