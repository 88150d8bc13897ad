/*
 * Dialog for adding or editing one branch of a rehab decision tree. A branch is a ProcessInfo that
 * is either an action or a query over one data source, plus its "Yes" and "No" links to other
 * branches. InitAsync has to run first, because m_bInit starts true and only InitAsync clears it.
 * InitAsync fixes the asset type, takes the shared branch and connector lists, fills the combos in
 * InitControl, and loads the branch in ReadDataAsync while the change handlers stay quiet. After
 * that, changing the data source, layer, table, ID field or detail table rebuilds the field lists
 * and hands a fresh QueryEditorContext to the query editor, and SetControlVisibility shows only
 * the controls those choices use. OK validates, writes the controls back into the branch (adding a
 * new one to the shared list), replaces the branch's outgoing connectors and sets m_bOK.
 */
namespace CyneTra.AssetModule
{
    using ArcGIS.Core.Data;
    using ArcGIS.Desktop.Mapping;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using CyneTra.Application;
    using CyneTra.Core.Common;
    using CyneTra.Core.Info;
    using CyneTra.Core.Rehab;
    using CyneTra.Core.Risk;
    using CyneTra.Core.Survey;
    using CyneTra.Core.Utl;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.OleDb;
    using System.Drawing;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    public partial class frmAssetRehabAddBranch : Form
    {
        /// <summary>
        /// Pairs a DetailTableType with the caption shown in cmbDetailTableType. The combo displays
        /// each item through ToString, so Caption is what the user sees, while Value is what
        /// GetSelectedDetailTableType and SelectDetailTableType compare.
        /// </summary>
        private class DetailTableComboItem
        {
            public DetailTableComboItem(DetailTableType nValue, string sCaption)
            {
                this.Value = nValue;
                this.Caption = sCaption;
            }
            public DetailTableType Value { get; }
            public string Caption { get; }
            public override string ToString()
            {
                return this.Caption;
            }
        }
        /// <summary>
        /// The branch being edited, or null when adding one. After OK on a new branch it points at
        /// the ProcessInfo that was created and added to m_pList, so whenever m_bOK is true it
        /// holds the saved branch.
        /// </summary>
        public ProcessInfo m_pProcessInfo = null;
        /// <summary>
        /// Set to true only at the end of btnOK_Click, just before closing; Cancel leaves it false.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// Branch list shared with the caller. InitControl reads it for the Yes/No choices,
        /// GetNextID reads it for the next ID, and OK appends new branches to it. It must not be
        /// null, because InitControl loops over it without a check.
        /// </summary>
        private List<ProcessInfo> m_pList;
        /// <summary>
        /// Connector list shared with the caller. ReadDataAsync reads this branch's outgoing links
        /// from it, and OK removes and re-adds them.
        /// </summary>
        private List<ConnectorInfo> m_pConnectors;

        /// <summary>
        /// Asset type used for the registry layer mapping, the detail-table choices, the field
        /// lists, the rehab costs and new ProcessInfo/QueryInfo objects. InitAsync sets it before
        /// InitControl reads it.
        /// </summary>
        private int m_nAssetType;
        /// <summary>
        /// Checked lists for multi-value comparisons with the "Contains" operator. The handlers
        /// that use them return early while either one is null.
        /// </summary>
        private CheckedComboBoxEdit cmbCompareValueList1;
        private CheckedComboBoxEdit cmbCompareValueList2;
        /// <summary>
        /// True from construction until InitAsync finishes loading. While it is true, the
        /// data-source, layer, table, ID-field, detail-table check box and detail-table handlers
        /// return at once, so selections made in code during loading don't start field and editor
        /// refreshes.
        /// </summary>
        private bool m_bInit = true;
        /// <summary>
        /// Yes/No target IDs taken from the combos on OK for query branches. They stay empty for
        /// action branches, so no connectors are added for those.
        /// </summary>
        private string m_sYesID = "";
        private string m_sNoID = "";

        public frmAssetRehabAddBranch()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns one more than the largest numeric branch ID in m_pList, as a string. The running
        /// maximum starts at 1, so IDs that Str2Int turns into 1 or less never lower it. IDs "2"
        /// and "5" give "6", and a list holding only "1" gives "2".
        /// </summary>
        private string GetNextID()
        {
            // No branches yet, so the first ID is "1".
            if (this.m_pList == null || this.m_pList.Count < 1) return "1";

            int nID = 1;
            foreach (ProcessInfo pInfo in this.m_pList)
            {
                int nCurrID = StringHandling.Str2Int(pInfo.ID, 0);
                if (nCurrID > nID) nID = nCurrID;
            }
            return (nID + 1).ToString();
        }

        /// <summary>
        /// A negative nAssetType (the default) takes the active asset type from the registry. The
        /// method stores the shared lists and the branch, fills the combos, and loads the branch.
        /// Only then does it clear m_bInit, so later user changes run the refresh handlers. It
        /// returns false when InitControl fails and otherwise returns ReadDataAsync's result.
        /// </summary>
        public async Task<bool> InitAsync(List<ProcessInfo> pList, List<ConnectorInfo> pConnectors,
            ProcessInfo pProcessInfo, int nAssetType = -1)
        {
            this.m_nAssetType = nAssetType < 0 ? 
                    AssetService.GetInstance().AssetRegInfo.GetActiveAssetType() : 
                    nAssetType;
            // Set again here so that a second InitAsync call on the same form also loads with the
            // handlers quiet.
            m_bInit = true;
            this.m_pList = pList;
            this.m_pConnectors = pConnectors;
            this.m_pProcessInfo = pProcessInfo;
            
            if (!this.InitControl()) { return false; }
            bool bOK = await this.ReadDataAsync();
            this.m_bInit = false;
            return bOK;
        }

        /// <summary>
        /// Fills every list control that doesn't depend on the branch: layers and tables from the
        /// map, Yes/No targets, actions, data sources, operators, connection types, risk values and
        /// special-query statements. Several of these combos are read back by position and cast to
        /// enums elsewhere, so the order of the adds is part of how the form works.
        /// </summary>
        private bool InitControl()
        {
            AssetRegInfo oRegInfo = AssetService.GetInstance().AssetRegInfo;
            string[] sItem = LayerWrapper.GetLayerList().ToArray<string>();
            this.cmbLayer.Items.Clear();
            foreach (string s in sItem)
            {
                this.cmbLayer.Items.Add(s);
            }

            string[] sTables = LayerWrapper.GetTableList().ToArray();
            this.cmbTable.Items.Clear();
            foreach (string s in sTables)
            {
                this.cmbTable.Items.Add(s);
            }

            // An existing branch changes the title to the edit caption.
            if (this.m_pProcessInfo != null)
            {
                this.Text = "Edit Branch";
            }

            string sCurrentID = "";
            if (this.m_pProcessInfo != null) sCurrentID = this.m_pProcessInfo.ID;
            this.cmbYes.Items.Clear();
            this.cmbNo.Items.Clear();

            // Any other branch can be a Yes or No target. The branch itself is skipped so it can't
            // link to itself. For a new branch sCurrentID is empty, so all existing IDs are
            // offered.
            foreach (ProcessInfo pInfo in this.m_pList)
            {
                string sID = pInfo.ID;
                if (sID == sCurrentID) continue;
                this.cmbYes.Items.Add(sID);
                this.cmbNo.Items.Add(sID);
            }

            this.cmbAction.Properties.Items.Clear();
            List<string> pActionList = AssetService.GetInstance().GetRehabActionList(); // User can specify their own
            // With no configured list, three defaults are used. Wastewater registries (not
            // IsWater) also get the two combined point-repair actions, added after whichever list
            // was used.
            if (pActionList == null || pActionList.Count < 1)
            {
                this.cmbAction.Properties.Items.Add("No Action");
                this.cmbAction.Properties.Items.Add("Replace");
                this.cmbAction.Properties.Items.Add("Repair");
            } else
            {
                this.cmbAction.Properties.Items.AddRange(pActionList);
            }

            if (!oRegInfo.IsWater())
            {
                this.cmbAction.Properties.Items.Add("Point Repair + Lining");
                this.cmbAction.Properties.Items.Add("Point Repair + Full Lining");
            }

            // Selects the first action, so a new action branch starts with a real action instead
            // of blank text.
            this.cmbAction.SelectedIndex = 0;

            // Positions here are read back as DataSourceType by casting SelectedIndex, so each
            // item's index must equal its enum value. Special Query is added last and only for
            // wastewater, so water registries cannot pick it.
            this.cmbDataSource.Properties.Items.Add("Attribute");
            this.cmbDataSource.Properties.Items.Add("Risk");
            this.cmbDataSource.Properties.Items.Add("Inspection");
            this.cmbDataSource.Properties.Items.Add("Digital Twin");
            this.cmbDataSource.Properties.Items.Add("Remaining Useful Life");
            this.cmbDataSource.Properties.Items.Add("Exernal Layer");
            this.cmbDataSource.Properties.Items.Add("External Table");
            if (!oRegInfo.IsWater()) this.cmbDataSource.Properties.Items.Add("Special Query");
            this.chkConditionTable.Text = "Detail table:";
            // Starts the detail-table combo on Conditions. It needs m_nAssetType, which InitAsync
            // sets before calling InitControl.
            this.ResetDetailTableTypeCombo(DetailTableType.Condition);

            // ReadDataAsync uses the saved FieldOperation1/FieldOperation2 values as positions in
            // these lists. Index 6 ("Contains") is the one CompareFieldsStatus tests for the
            // checked-list editor. Both operator combos must therefore keep this order.
            this.cmbFieldOperation1.Properties.Items.Add("=");
            this.cmbFieldOperation1.Properties.Items.Add(">");
            this.cmbFieldOperation1.Properties.Items.Add(">=");
            this.cmbFieldOperation1.Properties.Items.Add("<");
            this.cmbFieldOperation1.Properties.Items.Add("<=");
            this.cmbFieldOperation1.Properties.Items.Add("<>");
            this.cmbFieldOperation1.Properties.Items.Add("Contains");
            // Both operator combos share one handler, which is hooked up here rather than at
            // construction.
            this.cmbFieldOperation1.SelectedIndexChanged += new EventHandler(cmbFieldOperation_SelectedIndexChanged);

            this.cmbFieldOperation2.Properties.Items.Add("=");
            this.cmbFieldOperation2.Properties.Items.Add(">");
            this.cmbFieldOperation2.Properties.Items.Add(">=");
            this.cmbFieldOperation2.Properties.Items.Add("<");
            this.cmbFieldOperation2.Properties.Items.Add("<=");
            this.cmbFieldOperation2.Properties.Items.Add("<>");
            this.cmbFieldOperation2.Properties.Items.Add("Contains");
            this.cmbFieldOperation2.SelectedIndexChanged += new EventHandler(cmbFieldOperation_SelectedIndexChanged);

            // Index 0 (blank) means there is no second condition: CompareFieldsStatus hides the
            // second row, and ReadDataAsync selects it when Field2 is empty. Index 1 is "and" and
            // index 2 is "or".
            this.cmbConnectionType.Items.Add("");
            this.cmbConnectionType.Items.Add("and");
            this.cmbConnectionType.Items.Add("or");

            // Both ID-field combos share one handler, which rebuilds the field list and the query
            // editor context.
            this.cmbLayerIDFld.SelectedIndexChanged += new EventHandler(cmbExternalIDFld_SelectedIndexChanged);
            this.cmbTableIDFld.SelectedIndexChanged += new EventHandler(cmbExternalIDFld_SelectedIndexChanged);

            // Both risk combos start with the RiskLevel names, so they have items before any field
            // is chosen.
            this.ResetRiskCompareValueItems(this.cmbCompareValue1, "RiskLevel");
            this.ResetRiskCompareValueItems(this.cmbCompareValue2, "RiskLevel");

            this.chkIsAction.Checked = false;

            this.cmbSQType.Items.Clear();
            // Adds one statement for each SpecialQuery value from ReplaceMain through RepairMHC,
            // passing "###" and "##" as placeholders and taking the metric flag from the
            // registry's default unit type. Later code casts cmbSQType.SelectedIndex straight to
            // SpecialQuery, so a combo position is read as an enum value.
            for (int i = (int)SpecialQuery.ReplaceMain; i <= (int)SpecialQuery.RepairMHC; i++)
            {
                this.cmbSQType.Items.Add(QueryInfo.GetSpecialQueryStatement(
                            (SpecialQuery)i,
                            "###",
                            "##",
                            oRegInfo.DefaultAssetUnitType == AssetUnitType.Metric
                            ));
            }
            // Selecting the first statement raises cmbSQType_SelectedIndexChanged, which updates
            // visibility regardless of m_bInit.
            if (this.cmbSQType.Items.Count > 0) this.cmbSQType.SelectedIndex = 0;

            return true;
        }

        /// <summary>
        /// Builds the field choices for a feature layer: a blank first entry, then every field
        /// except Shape, OBJECTID and the asset ID field, compared with exact case. For fields
        /// OBJECTID, Shape, AssetID and Diameter with sAssetIDField "AssetID", the result is "" and
        /// "Diameter". When no field list comes back, only the blank entry is returned.
        /// </summary>
        private async Task<string[]> GetQueryFieldArray(FeatureLayer pFeatureLayer, string sAssetIDField)
        {
            List<string> oCOFField = new List<string>();
            IReadOnlyList<Field> oList = await LayerWrapper.GetFields(pFeatureLayer);
            oCOFField.Add("");
            if (oList != null)
            {
                foreach (Field fld in oList)
                {
                    if ((fld.Name != "Shape") && (fld.Name != "OBJECTID") && (fld.Name != sAssetIDField))
                    {
                        oCOFField.Add(fld.Name);
                    }
                }
            }
            return oCOFField.ToArray();
        }

        /// <summary>
        /// Same as the feature-layer overload, but for a standalone table, with FID excluded in
        /// place of Shape.
        /// </summary>
        private async Task<string[]> GetQueryFieldArray(StandaloneTable pTable, string sAssetIDField)
        {
            List<string> oCOFField = new List<string>();
            IReadOnlyList<Field> oList = await LayerWrapper.GetFields(pTable);
            oCOFField.Add("");
            if (oList != null)
            {
                foreach (Field fld in oList)
                {
                    if ((fld.Name != "FID") && (fld.Name != "OBJECTID") && (fld.Name != sAssetIDField))
                    {
                        oCOFField.Add(fld.Name);
                    }
                }
            }
            return oCOFField.ToArray();
        }

        /// <summary>
        /// Rebuilds the detail-table choices for the current registry and asset type, then selects
        /// nPreferredType. Conditions is always first. A wastewater pipe adds Pipe Score, and a
        /// wastewater manhole adds Connections and Manhole Score. Water registries and other asset
        /// types get Conditions alone.
        /// </summary>
        private void ResetDetailTableTypeCombo(DetailTableType nPreferredType)
        {
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            int assetType = this.m_nAssetType;
            bool isWastewaterPipe = !regInfo.IsWater() && assetType == (int)SURVEYED_ASSET_TYPE.PIPE;
            bool isWastewaterManhole = !regInfo.IsWater() && assetType == (int)SURVEYED_ASSET_TYPE.MANHOLE;

            this.cmbDetailTableType.Items.Clear();
            this.cmbDetailTableType.Items.Add(new DetailTableComboItem(DetailTableType.Condition, "Conditions"));
            if (isWastewaterPipe) this.cmbDetailTableType.Items.Add(new DetailTableComboItem(DetailTableType.PipeScore, "Pipe Score"));
            else if (isWastewaterManhole)
            {
                this.cmbDetailTableType.Items.Add(new DetailTableComboItem(DetailTableType.ManholeConnection, "Connections"));
                this.cmbDetailTableType.Items.Add(new DetailTableComboItem(DetailTableType.ManholeScore, "Manhole Score"));
            }

            this.SelectDetailTableType(nPreferredType);
        }

        /// <summary>
        /// Returns the detail table the query should target. With the check box cleared it is
        /// Condition whatever the combo shows, and it is also Condition when no item is selected.
        /// </summary>
        private DetailTableType GetSelectedDetailTableType()
        {
            if (!this.chkConditionTable.Checked) return DetailTableType.Condition;
            if (this.cmbDetailTableType.SelectedItem is DetailTableComboItem selectedItem)
            {
                return selectedItem.Value;
            }
            return DetailTableType.Condition;
        }

        /// <summary>
        /// Selects the item whose Value equals nDetailTableType, or the first item when none does.
        /// For example, asking for PipeScore on a manhole selects Conditions. An empty combo is
        /// left alone.
        /// </summary>
        private void SelectDetailTableType(DetailTableType nDetailTableType)
        {
            int index = 0;
            for (int i = 0; i < this.cmbDetailTableType.Items.Count; i++)
            {
                if (this.cmbDetailTableType.Items[i] is DetailTableComboItem item && item.Value == nDetailTableType)
                {
                    index = i;
                    break;
                }
            }

            if (this.cmbDetailTableType.Items.Count > 0) this.cmbDetailTableType.SelectedIndex = index;
        }


        /// <summary>
        /// Refills cmbField1 and cmbField2 with the field names the chosen data source offers, then
        /// selects the first. The early returns (no ID field mapped for Attribute, no layer or
        /// table name, a table not found in the active map) leave both combos with their old items,
        /// because clearing happens only after the switch. Special Query, water Inspection, and
        /// Digital Twin without eligibility end with both combos empty.
        /// </summary>
        private async Task ResetFieldCombo()
        {
            DataSourceType nDatasourceType = (DataSourceType)this.cmbDataSource.SelectedIndex;
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            int nAssetType = this.m_nAssetType;
            bool bIsNode = regInfo.IsNode(nAssetType, false);

            string[] sFields = null;

            switch (nDatasourceType)
            {
                case DataSourceType.Attribute:
                case DataSourceType.ExternalLayer:
                case DataSourceType.ExternalTable:
                    {
                        string sLayer = "";
                        string sAssetIDFld = "";
                        // Attribute uses the registry's layer mapping for this asset type. The
                        // external sources use whatever the layer or table combo and its ID-field
                        // combo hold.
                        if (nDatasourceType == DataSourceType.Attribute)
                        {
                            sLayer = regInfo.LayerMappingInfo(nAssetType).LayerName;
                            sAssetIDFld = regInfo.LayerMappingInfo(nAssetType).IDField;
                            if (string.IsNullOrEmpty(sAssetIDFld)) return;
                        }
                        else if (nDatasourceType == DataSourceType.ExternalLayer)
                        {
                            sLayer = this.cmbLayer.Text;
                            sAssetIDFld = this.cmbLayerIDFld.Text;
                        }
                        else if (nDatasourceType == DataSourceType.ExternalTable)
                        {
                            sLayer = this.cmbTable.Text;
                            sAssetIDFld = this.cmbTableIDFld.Text;
                        }

                        if (string.IsNullOrEmpty(sLayer)) return;

                        if (nDatasourceType == DataSourceType.Attribute || nDatasourceType == DataSourceType.ExternalLayer)
                        {
                            // The first feature layer with this name supplies the fields; the
                            // second argument makes the search include group layers.
                            FeatureLayer layer = MapView.Active.Map.FindLayers(sLayer, true)
                                            .OfType<FeatureLayer>()
                                            .FirstOrDefault();
                            sFields = await this.GetQueryFieldArray(layer, sAssetIDFld);
                        } else
                        {
                            // Standalone tables are looked up by name in the active map, and the
                            // first match is used.
                            StandaloneTable table = MapView.Active.Map.FindStandaloneTables(sLayer)
                                                            .FirstOrDefault();
                            if (table == null) return;
                            sFields = await this.GetQueryFieldArray(table, sAssetIDFld);
                        }
                        break;
                    }

                // Risk offers a fixed set of result field names. The three *Level names are the
                // ones IsRiskLevelField maps to named-level pick lists.
                case DataSourceType.Risk:
                    {
                        sFields = new string[] {
                                "LOF",
                                "TotalLOF",
                                "COF",
                                "RiskScore",
                                "NormalizedRisk",
                                "RiskLevel",
                                "LOFLevel",
                                "COFLevel"
                            };

                        break;
                    }

                // Inspection fields come from the wastewater inspection model types through
                // GetFieldNames, and water registries get none. Manholes (IsNode) and pipes use
                // different types. With the detail-table box checked, the selected detail table
                // picks the type.
                case DataSourceType.Inspection:
                    {
                        if (!regInfo.IsWater())
                        {
                            List<String> pFieldList;

                            if (bIsNode)
                            {
                                if (chkConditionTable.Checked)
                                {
                                    switch (this.GetSelectedDetailTableType())
                                    {
                                        case DetailTableType.ManholeConnection:
                                            pFieldList = ExtensionMethod.GetFieldNames<ManholeConnection>();
                                            break;
                                        case DetailTableType.ManholeScore:
                                            pFieldList = ExtensionMethod.GetFieldNames<ManholeScoreResult>();
                                            break;
                                        default:
                                            pFieldList = ExtensionMethod.GetFieldNames<ManholeCondition>();
                                            break;
                                    }
                                }
                                else
                                {
                                    pFieldList = ExtensionMethod.GetFieldNames<ManholeInspection>();
                                }

                                if (pFieldList != null && pFieldList.Count > 0)
                                {
                                    // For the Conditions detail table, MACP_Code is removed from
                                    // the list.
                                    if (chkConditionTable.Checked && this.GetSelectedDetailTableType() == DetailTableType.Condition)
                                        pFieldList = pFieldList.Where(p => p != "MACP_Code").ToList();
                                    sFields = pFieldList.ToArray();
                                }
                            }
                            else
                            {
                                if (chkConditionTable.Checked)
                                {
                                    pFieldList = GetSelectedDetailTableType() == DetailTableType.PipeScore ?
                                                ExtensionMethod.GetFieldNames<PipeScoreResult>() :
                                                ExtensionMethod.GetFieldNames<Condition>();
                                }
                                else
                                {
                                    pFieldList = ExtensionMethod.GetFieldNames<Inspection>();
                                }
                                if (pFieldList != null && pFieldList.Count > 0) {
                                    // The pipe case works the same way: PACP_Code is dropped from
                                    // the Conditions field list.
                                    if (chkConditionTable.Checked && this.GetSelectedDetailTableType() == DetailTableType.Condition)
                                        pFieldList = pFieldList.Where(p => p != "PACP_Code").ToList();
                                    sFields = pFieldList.ToArray();
                                }
                            }
                        }
                        break;
                    }

                case DataSourceType.DT:
                    {
                        // Digital Twin fields are offered for water registries. Wastewater
                        // registries get them only when the AssetPro license check passes;
                        // otherwise the combos end up empty.
                        if (regInfo.IsWater() || AssetModule.IsAssetProLicenseEligible())
                        {
                            sFields = AssetModule.GetDigitalTwinFieldArray(regInfo.IsWater(), nAssetType, 
                                                                            true, true);
                        }
                        break;
                    }

                case DataSourceType.RUL:
                    {
                        sFields = RULResult.GetRULFields();
                        break;
                    }
            }

            // The combos are cleared only here, after every early return above.
            this.cmbField1.Items.Clear();
            this.cmbField2.Items.Clear();
            if (sFields != null && sFields.Length != 0)
            {
                foreach (string s in sFields)
                {
                    this.cmbField1.Items.Add(s);
                    this.cmbField2.Items.Add(s);
                }
                // Inspection without a detail table gets an extra DefectCode choice after the
                // model fields, on both rows.
                if (nDatasourceType == DataSourceType.Inspection && !chkConditionTable.Checked)
                {
                    this.cmbField1.Items.Add("DefectCode");
                    this.cmbField2.Items.Add("DefectCode");
                }
                // Only the first row is preselected, which raises cmbField1_SelectedIndexChanged.
                // The second row stays unselected until the user picks a field.
                if (this.cmbField1.Items.Count > 0) this.cmbField1.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Loads the branch into the controls while m_bInit is still true. A null branch, or one
        /// with no ID, gets GetNextID's value instead of the stored top fields. Order matters: the
        /// data source and detail table come first, then the layer or table and its ID field, then
        /// ResetFieldCombo, because the field list depends on all of them. The saved field names
        /// can only match items that are already in that list.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            if ((this.m_pProcessInfo == null) ||
                (string.IsNullOrEmpty(this.m_pProcessInfo.ID)))
            {
                this.txtID.Text = this.GetNextID();
            }
            else
            {
                this.txtID.Text = this.m_pProcessInfo.ID;
                this.txtDescription.Text = this.m_pProcessInfo.Description;
                this.chkIsAction.Checked = this.m_pProcessInfo.IsAction;
                // The data-source handler returns here because m_bInit is set, so the refreshes it
                // would do are done explicitly below.
                this.cmbDataSource.SelectedIndex = (int)this.m_pProcessInfo.QueryInfo.DataSourceType;
                this.chkConditionTable.Checked = this.m_pProcessInfo.QueryInfo.ConditionTable;
                // Selects the saved type among the items InitControl offered. A type not offered
                // for this asset falls back to Conditions.
                this.SelectDetailTableType(this.m_pProcessInfo.QueryInfo.DetailTableType);
                this.txtQuery.Text = this.m_pProcessInfo.QueryInfo.GetQueryStatement(true);
                this.cmbAction.Text = this.m_pProcessInfo.Action;
            }

            // Called directly with null arguments to run SetControlVisibility for the loaded
            // action flag and data source.
            this.chkIsAction_CheckedChanged(null, null);
            this.cmbDataSource_SelectedValueChanged(null, null);

            // Restores the layer or table before the field list is built. Setting Text on a
            // drop-down list selects the item with that name, which the reset methods need because
            // they return when nothing is selected. The saved ID field is then picked from the
            // refilled list. Every source except External Table restores into the layer combos.
            if (this.m_pProcessInfo != null && this.m_pProcessInfo.QueryInfo != null)
            {
                if (this.m_pProcessInfo.DataSource == DataSourceType.ExternalTable)
                {
                    this.cmbTable.Text = this.m_pProcessInfo.QueryInfo.LayerName;
                    await this.ResetTableControls();
                    WinControl.SelectComboItem(this.cmbTableIDFld, this.m_pProcessInfo.QueryInfo.IDField);
                } else
                {
                    this.cmbLayer.Text = this.m_pProcessInfo.QueryInfo.LayerName;
                    await this.ResetLayerControls();
                    WinControl.SelectComboItem(this.cmbLayerIDFld, this.m_pProcessInfo.QueryInfo.IDField);
                }
            }

            // Populates the item list
            await this.ResetFieldCombo();

            // The saved field names are applied after ResetFieldCombo so they can match items in
            // the refilled lists.
            if (this.m_pProcessInfo != null)
            {
                // Set selected text
                this.cmbField1.Text = this.m_pProcessInfo.QueryInfo.Field1;
                // The saved operator enum is used as the combo position, which relies on the
                // operator order set in InitControl.
                this.cmbFieldOperation1.SelectedIndex = (int)this.m_pProcessInfo.QueryInfo.FieldOperation1;
                // Both editors are filled. The text box gets the raw value, and for a Risk level
                // field the pick list is rebuilt and set, with the first level chosen when nothing
                // was saved. CompareFieldsStatus later decides which editor is visible.
                if (this.m_pProcessInfo.QueryInfo.CompareValue1 == null)
                {
                    this.txtCompareValue1.Text = "";
                    if (this.cmbDataSource.SelectedIndex == (int)DataSourceType.Risk && this.IsRiskLevelField(this.cmbField1.Text))
                    {
                        this.ResetRiskCompareValueItems(this.cmbCompareValue1, this.cmbField1.Text);
                        this.cmbCompareValue1.SelectedIndex = 0;
                    }
                }
                else
                {
                    this.txtCompareValue1.Text = this.m_pProcessInfo.QueryInfo.CompareValue1.ToString();
                    if (this.cmbDataSource.SelectedIndex == (int)DataSourceType.Risk && this.IsRiskLevelField(this.cmbField1.Text))
                    {
                        this.ResetRiskCompareValueItems(this.cmbCompareValue1, this.cmbField1.Text);
                        this.SelectRiskCompareValue(this.cmbCompareValue1, this.cmbField1.Text, this.m_pProcessInfo.QueryInfo.CompareValue1);
                    }
                }

                // No second field means no connection (index 0). Otherwise IsAnd picks "and" (1)
                // or "or" (2).
                if (string.IsNullOrEmpty(this.m_pProcessInfo.QueryInfo.Field2))
                {
                    this.cmbConnectionType.SelectedIndex = 0;
                }
                else
                {
                    this.cmbConnectionType.SelectedIndex = this.m_pProcessInfo.QueryInfo.IsAnd ? 1 : 2;
                }
                this.cmbField2.Text = this.m_pProcessInfo.QueryInfo.Field2;
                this.cmbFieldOperation2.SelectedIndex = (int)this.m_pProcessInfo.QueryInfo.FieldOperation2;
                if (this.m_pProcessInfo.QueryInfo.CompareValue2 == null)
                {
                    this.txtCompareValue2.Text = "";
                    if (this.cmbDataSource.SelectedIndex == (int)DataSourceType.Risk && this.IsRiskLevelField(this.cmbField2.Text))
                    {
                        this.ResetRiskCompareValueItems(this.cmbCompareValue2, this.cmbField2.Text);
                        this.cmbCompareValue2.SelectedIndex = 0;
                    }
                }
                else
                {
                    this.txtCompareValue2.Text = this.m_pProcessInfo.QueryInfo.CompareValue2.ToString();
                    if (this.cmbDataSource.SelectedIndex == (int)DataSourceType.Risk && this.IsRiskLevelField(this.cmbField2.Text))
                    {
                        this.ResetRiskCompareValueItems(this.cmbCompareValue2, this.cmbField2.Text);
                        this.SelectRiskCompareValue(this.cmbCompareValue2, this.cmbField2.Text, this.m_pProcessInfo.QueryInfo.CompareValue2);
                    }
                }

                // Special-query settings are restored for every branch, whatever its data source.
                this.cmbSQType.SelectedIndex = (int)this.m_pProcessInfo.QueryInfo.SQType;
                this.txtSQValue.Text = this.m_pProcessInfo.QueryInfo.SQValue.ToString();
                this.txtSQValueType.Text = this.m_pProcessInfo.QueryInfo.SQValueType;

                // The editor gets the saved QueryInfo with a context built from the controls
                // restored above, so the context must be built after them.
                await this.queryEditor.LoadQueryAsync(this.m_pProcessInfo.QueryInfo, this.GetQueryEditorContext());
            }
            else
            {
                // A new branch gives the editor an empty QueryInfo for the asset type, with the
                // current data-source position.
                QueryInfo pQueryInfo = new QueryInfo(this.m_nAssetType)
                {
                    DataSourceType = (DataSourceType)this.cmbDataSource.SelectedIndex
                };
                await this.queryEditor.LoadQueryAsync(pQueryInfo, this.GetQueryEditorContext());
            }


            string sCurrentId = "";
            string sYesID = "";
            string sNoID = "";
            string sYesComments = "";
            string sNoComments = "";

            // Outgoing Yes/No links and their comments are looked up in the connector list by this
            // branch's ID. A new branch has none, so the combos and comment boxes are cleared.
            if (this.m_pProcessInfo != null) sCurrentId = this.m_pProcessInfo.ID;
            if (!string.IsNullOrEmpty(sCurrentId))
            {
                RehabInfo.GetChildBranches(sCurrentId, this.m_pConnectors, ref sYesID, ref sNoID,
                    ref sYesComments, ref sNoComments);
            }
            this.cmbYes.Text = sYesID;
            this.cmbNo.Text = sNoID;
            this.txtYesComments.Text = sYesComments;
            this.txtNoComments.Text = sNoComments;

            return true;
        }

        /// <summary>
        /// Action branches need no query, so they always pass. External Layer requires a layer and
        /// an ID field, and External Table requires a table and an ID field; whitespace-only text
        /// counts as empty. Every other source passes. The first failure shows a warning and stops
        /// the save.
        /// </summary>
        private bool ValidateInput()
        {
            if (chkIsAction.Checked) return true;
            if (this.cmbDataSource.SelectedIndex == (int)DataSourceType.ExternalLayer)
            {
                if (string.IsNullOrWhiteSpace(this.cmbLayer.Text)) {
                    ServiceModule.ShowMsg("The layer field is empty.", MessageCategory.Warning);
                    return false;
                }
                if (string.IsNullOrWhiteSpace(this.cmbLayerIDFld.Text)) {
                    ServiceModule.ShowMsg("The ID field is empty.", MessageCategory.Warning);
                    return false;
                }
            }
            else if (this.cmbDataSource.SelectedIndex == (int)DataSourceType.ExternalTable)
            {
                if (string.IsNullOrWhiteSpace(this.cmbTable.Text)) {
                    ServiceModule.ShowMsg("The table field is empty.", MessageCategory.Warning);
                    return false;
                }
                if (string.IsNullOrWhiteSpace(this.cmbTableIDFld.Text)) {
                    ServiceModule.ShowMsg("The ID field is empty.", MessageCategory.Warning);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Describes the current choices to the query editor. Layer and ID field are filled only
        /// for the two external sources; every other source sends empty strings for both.
        /// </summary>
        private QueryEditorContext GetQueryEditorContext()
        {
            DataSourceType nDataSourceType = (DataSourceType)this.cmbDataSource.SelectedIndex;
            string sLayerName = "";
            string sIDField = "";
            if (nDataSourceType == DataSourceType.ExternalTable)
            {
                sLayerName = this.cmbTable.Text;
                sIDField = this.cmbTableIDFld.Text;
            }
            else if (nDataSourceType == DataSourceType.ExternalLayer)
            {
                sLayerName = this.cmbLayer.Text;
                sIDField = this.cmbLayerIDFld.Text;
            }

            return new QueryEditorContext
            {
                AssetType = this.m_nAssetType,
                DataSourceType = nDataSourceType,
                ConditionTable = this.chkConditionTable.Checked,
                DetailTableType = this.GetSelectedDetailTableType(),
                LayerName = sLayerName,
                IDField = sIDField
            };
        }

        /// <summary>
        /// Writes the controls into the branch and its links. A new branch is created for the
        /// current asset type, filled, appended to m_pList and kept in m_pProcessInfo. An existing
        /// branch is updated in place. The outgoing connectors are then replaced, m_bOK is set and
        /// the form closes. Nothing is written when validation fails.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!this.ValidateInput()) return;

            if (this.m_pProcessInfo == null)
            {
                int assetType = this.m_nAssetType;
                ProcessInfo info = new ProcessInfo(assetType);
                info.ID = this.txtID.Text;
                info.Description = this.txtDescription.Text;
                info.IsAction = this.chkIsAction.Checked;
                info.QueryInfo.DataSourceType = (DataSourceType)this.cmbDataSource.SelectedIndex;
                info.QueryInfo.ConditionTable = this.chkConditionTable.Checked;
                info.QueryInfo.DetailTableType = this.GetSelectedDetailTableType();
                info.Action = this.cmbAction.Text;

                // Only External Table reads the table combos. Every other source, Attribute
                // included, stores whatever the layer combos hold.
                if (info.QueryInfo.DataSourceType == DataSourceType.ExternalTable)
                {
                    info.QueryInfo.LayerName = this.cmbTable.Text;
                    info.QueryInfo.IDField = this.cmbTableIDFld.Text;
                } else
                {
                    info.QueryInfo.LayerName = this.cmbLayer.Text;
                    info.QueryInfo.IDField = this.cmbLayerIDFld.Text;
                }

                // The query editor writes into QueryInfo before the three special-query values
                // below, so those values stand even if it sets the same properties.
                this.queryEditor.ApplyTo(info.QueryInfo);

                info.QueryInfo.SQType = (SpecialQuery)this.cmbSQType.SelectedIndex;
                info.QueryInfo.SQValue = StringHandling.Str2Dbl(this.txtSQValue.Text);
                info.QueryInfo.SQValueType = this.txtSQValueType.Text;

                // Appending makes the branch visible to the caller through the shared list.
                // Keeping it in m_pProcessInfo lets the code below treat new and existing branches
                // the same way.
                this.m_pList.Add(info);
                m_pProcessInfo = info;
            }
            else
            {
                // txtID is created disabled, so the user cannot change the ID in this dialog.
                m_pProcessInfo.ID = this.txtID.Text;
                m_pProcessInfo.Description = this.txtDescription.Text;
                m_pProcessInfo.IsAction = this.chkIsAction.Checked;
                m_pProcessInfo.QueryInfo.DataSourceType = (DataSourceType)this.cmbDataSource.SelectedIndex;
                m_pProcessInfo.QueryInfo.ConditionTable = this.chkConditionTable.Checked;
                m_pProcessInfo.QueryInfo.DetailTableType = this.GetSelectedDetailTableType();
                m_pProcessInfo.Action = this.cmbAction.Text;

                if (m_pProcessInfo.QueryInfo.DataSourceType == DataSourceType.ExternalTable)
                {
                    m_pProcessInfo.QueryInfo.LayerName = this.cmbTable.Text;
                    m_pProcessInfo.QueryInfo.IDField = this.cmbTableIDFld.Text;
                }
                else
                {
                    m_pProcessInfo.QueryInfo.LayerName = this.cmbLayer.Text;
                    m_pProcessInfo.QueryInfo.IDField = this.cmbLayerIDFld.Text;
                }

                this.queryEditor.ApplyTo(m_pProcessInfo.QueryInfo);

                m_pProcessInfo.QueryInfo.SQType = (SpecialQuery)this.cmbSQType.SelectedIndex;
                m_pProcessInfo.QueryInfo.SQValue = StringHandling.Str2Dbl(this.txtSQValue.Text);
                m_pProcessInfo.QueryInfo.SQValueType = this.txtSQValueType.Text;
            }

            // Comments are cleared first, so an action branch is saved with none.
            this.m_pProcessInfo.YesComments = "";
            this.m_pProcessInfo.NoComments = "";

            // Only query branches take Yes/No targets and comments. For actions, m_sYesID and
            // m_sNoID stay empty, so the branch ends up with no outgoing connectors.
            if (!this.m_pProcessInfo.IsAction)
            {
                this.m_sYesID = this.cmbYes.Text;
                this.m_sNoID = this.cmbNo.Text;
                this.m_pProcessInfo.YesComments = this.txtYesComments.Text;
                this.m_pProcessInfo.NoComments = this.txtNoComments.Text;
            }

            // All existing links from this branch are removed before the new ones are added, so
            // saving again doesn't duplicate them. For example, branch "3" with Yes "5" and an
            // empty No ends with one connector from 3 to 5, labelled "Yes", carrying the Yes
            // comments.
            if (this.m_pConnectors != null)
            {
                this.m_pConnectors.RemoveAll(p => p.FromID == this.m_pProcessInfo.ID);
            }

            if ((!string.IsNullOrEmpty(this.m_sYesID)) || (!string.IsNullOrEmpty(m_sNoID)))
            {
                if (this.m_pConnectors == null) this.m_pConnectors = new List<ConnectorInfo>();
                if (!string.IsNullOrEmpty(this.m_sYesID)) this.m_pConnectors.Add(new ConnectorInfo(this.m_pProcessInfo.ID, this.m_sYesID, "Yes", this.m_pProcessInfo.YesComments));
                if (!string.IsNullOrEmpty(this.m_sNoID)) this.m_pConnectors.Add(new ConnectorInfo(this.m_pProcessInfo.ID, this.m_sNoID, "No", this.m_pProcessInfo.NoComments));
            }

            this.m_bOK = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void frmAssetRehabAddBranch_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Shows and enables controls from three inputs: the action check box, the data-source
        /// position and the special-query type. An action branch shows the action combo and hides
        /// the data source, query, detail-table and branch controls. A query branch shows the Query
        /// box or, for Special Query, the Special Query box, never both.
        /// </summary>
        private void SetControlVisibility()
        {
            this.lblDataSource.Visible = !this.chkIsAction.Checked;
            this.cmbDataSource.Visible = !this.chkIsAction.Checked;
            this.boxQuery.Visible = (!this.chkIsAction.Checked) && (this.cmbDataSource.SelectedIndex != (int)DataSourceType.SpecialQuery);
            this.boxSpecialQuery.Visible = (!this.chkIsAction.Checked) && (this.cmbDataSource.SelectedIndex == (int)DataSourceType.SpecialQuery);

            this.lblAction.Visible = this.chkIsAction.Checked;
            this.cmbAction.Visible = this.chkIsAction.Checked;
            // The detail-table check box and combo appear only for Inspection, and the combo is
            // usable only while the box is checked.
            this.chkConditionTable.Visible = (!this.chkIsAction.Checked) &&
                    (this.cmbDataSource.SelectedIndex == (int)DataSourceType.Inspection);
            this.cmbDetailTableType.Visible = (!this.chkIsAction.Checked) &&
                    (this.cmbDataSource.SelectedIndex == (int)DataSourceType.Inspection);
            this.cmbDetailTableType.Enabled = this.cmbDetailTableType.Visible && chkConditionTable.Checked;

            // The type row appears only for the eight special-query types that
            // GetSpecialQueryValueBuilderItems has values for, and the builder button follows the
            // text box.
            this.lblSQValueType.Visible = (this.cmbSQType.SelectedIndex == (int)SpecialQuery.ReplaceMainDefect) ||
                                            (this.cmbSQType.SelectedIndex == (int)SpecialQuery.ReplaceLateralDefect) ||
                                            (this.cmbSQType.SelectedIndex == (int)SpecialQuery.ReplaceMHAtSubtype) ||
                                            (this.cmbSQType.SelectedIndex == (int)SpecialQuery.ReplaceMHBySize) ||
                                            (this.cmbSQType.SelectedIndex == (int)SpecialQuery.ReplaceMHByType) ||
                                            (this.cmbSQType.SelectedIndex == (int)SpecialQuery.ReplaceVH) ||
                                            (this.cmbSQType.SelectedIndex == (int)SpecialQuery.ReplaceMHComponentByType) ||
                                            (this.cmbSQType.SelectedIndex == (int)SpecialQuery.RepairMHC);
            this.lblSQValueType.Text = "Type:";
            this.txtSQValueType.Visible = (this.cmbSQType.SelectedIndex == (int)SpecialQuery.ReplaceMainDefect) ||
                                        (this.cmbSQType.SelectedIndex == (int)SpecialQuery.ReplaceLateralDefect) ||
                                        (this.cmbSQType.SelectedIndex == (int)SpecialQuery.ReplaceMHAtSubtype) ||
                                        (this.cmbSQType.SelectedIndex == (int)SpecialQuery.ReplaceMHBySize) ||
                                        (this.cmbSQType.SelectedIndex == (int)SpecialQuery.ReplaceMHByType) ||
                                        (this.cmbSQType.SelectedIndex == (int)SpecialQuery.ReplaceVH) ||
                                        (this.cmbSQType.SelectedIndex == (int)SpecialQuery.ReplaceMHComponentByType) ||
                                        (this.cmbSQType.SelectedIndex == (int)SpecialQuery.RepairMHC);
            this.btnSQValueTypeBuilder.Visible = this.txtSQValueType.Visible;
            this.btnSQValueTypeBuilder.Enabled = this.txtSQValueType.Visible;
            // The value box is hidden for the type at combo position 0 and shown for all others,
            // including when nothing is selected (-1).
            this.txtSQValue.Visible = this.cmbSQType.SelectedIndex != 0;
            this.lblSQValue.Visible = this.cmbSQType.SelectedIndex != 0;

            // The layer and table combos share one spot, as do the two ID-field combos: the table
            // pair shows for External Table and the layer pair otherwise. Each pair is enabled
            // only for its own external source, so for Attribute and the other sources the layer
            // pair is visible but disabled.
            this.lblLayer.Text = (this.cmbDataSource.SelectedIndex == (int)DataSourceType.ExternalTable) ? "Table" : "Layer";
            this.lblLayer.Visible = !this.chkIsAction.Checked;
            this.lblLayer.Enabled = ((this.cmbDataSource.SelectedIndex == (int)DataSourceType.ExternalLayer) ||
                                                ((this.cmbDataSource.SelectedIndex == (int)DataSourceType.ExternalTable)));

            this.lblIDField.Visible = !this.chkIsAction.Checked;
            this.lblIDField.Enabled = ((this.cmbDataSource.SelectedIndex == (int)DataSourceType.ExternalLayer) ||
                                                ((this.cmbDataSource.SelectedIndex == (int)DataSourceType.ExternalTable)));

            this.cmbLayer.Visible = !this.chkIsAction.Checked && (this.cmbDataSource.SelectedIndex != (int)DataSourceType.ExternalTable);
            this.cmbLayer.Enabled = (this.cmbDataSource.SelectedIndex == (int)DataSourceType.ExternalLayer);
            this.cmbTable.Visible = !this.chkIsAction.Checked && this.cmbDataSource.SelectedIndex == (int)DataSourceType.ExternalTable;
            this.cmbTable.Enabled = this.cmbDataSource.SelectedIndex == (int)DataSourceType.ExternalTable;

            this.cmbLayerIDFld.Visible = !this.chkIsAction.Checked && (this.cmbDataSource.SelectedIndex != (int)DataSourceType.ExternalTable);
            this.cmbLayerIDFld.Enabled = (this.cmbDataSource.SelectedIndex == (int)DataSourceType.ExternalLayer);
            this.cmbTableIDFld.Visible = !this.chkIsAction.Checked && this.cmbDataSource.SelectedIndex == (int)DataSourceType.ExternalTable;
            this.cmbTableIDFld.Enabled = (this.cmbDataSource.SelectedIndex == (int)DataSourceType.ExternalTable);

            // Yes/No branches apply only to query branches.
            this.groupBranches.Visible = !this.chkIsAction.Checked;
        }

        /// <summary>
        /// Opens the value builder for the selected special-query type, seeded with the current
        /// type text. It copies SelectedValueText back only when the dialog returns OK. If the type
        /// has no values, it warns and stops.
        /// </summary>
        private void btnSQValueTypeBuilder_Click(object sender, EventArgs e)
        {
                List<SpecialQueryValueItem> pValueItems = this.GetSpecialQueryValueBuilderItems();
                if (pValueItems == null || pValueItems.Count < 1)
                {
                    ServiceModule.ShowMsg("No values are available for this query type.", MessageCategory.Warning);
                    return;
                }

                using (frmSpecialQueryValueBuilder pFrm = new frmSpecialQueryValueBuilder("Select Type Values", pValueItems, this.txtSQValueType.Text))
                {
                    if (pFrm.ShowDialog(this) == DialogResult.OK)
                    {
                        this.txtSQValueType.Text = pFrm.SelectedValueText;
                    }
                }
        }

        /// <summary>
        /// Maps the special-query type to the list the builder offers. The two defect replacements
        /// get defect codes, the four manhole and VH replacements get rehab methods, and the two
        /// component types get manhole components. Anything else, or no selection, gets an empty
        /// list.
        /// </summary>
        private List<SpecialQueryValueItem> GetSpecialQueryValueBuilderItems()
        {
            if (this.cmbSQType.SelectedIndex < 0) return new List<SpecialQueryValueItem>();

            SpecialQuery nSpecialQueryType = (SpecialQuery)this.cmbSQType.SelectedIndex;
            switch (nSpecialQueryType)
            {
                case SpecialQuery.ReplaceMainDefect:
                case SpecialQuery.ReplaceLateralDefect:
                    return this.GetDefectCodeValueItems();

                case SpecialQuery.ReplaceMHAtSubtype:
                case SpecialQuery.ReplaceMHBySize:
                case SpecialQuery.ReplaceMHByType:
                case SpecialQuery.ReplaceVH:
                    return this.GetRehabMethodValueItems();

                case SpecialQuery.ReplaceMHComponentByType:
                case SpecialQuery.RepairMHC:
                    return this.GetManholeComponentValueItems();

                default:
                    return new List<SpecialQueryValueItem>();
            }
        }

        /// <summary>
        /// Defect codes for the registry's active sewer asset type, one item per code. Codes are
        /// trimmed and grouped ignoring case, and the first of each group wins: "DAE" and " dae "
        /// give one item with value "DAE". The display text adds " - " and the trimmed description
        /// when there is one. A missing registry or an empty code list gives an empty list.
        /// </summary>
        private List<SpecialQueryValueItem> GetDefectCodeValueItems()
        {
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null) return new List<SpecialQueryValueItem>();

            List<DefectCode> pDefectCodes = AssetService.GetInstance().GetActiveInspectionDefectCodes(regInfo.SewerActiveAssetType);
            if (pDefectCodes == null || pDefectCodes.Count < 1) return new List<SpecialQueryValueItem>();

            return pDefectCodes
                    .Where(p => p != null && !string.IsNullOrWhiteSpace(p.Code))
                    .GroupBy(p => p.Code.Trim(), StringComparer.OrdinalIgnoreCase)
                    .Select(p => p.First())
                    .Select(p => new SpecialQueryValueItem
                    {
                        Value = p.Code.Trim(),
                        DisplayText = string.IsNullOrWhiteSpace(p.Description) ?
                                        p.Code.Trim() :
                                        p.Code.Trim() + " - " + p.Description.Trim()
                    })
                    .ToList();
        }

        /// <summary>
        /// Rehab method names from the rehab costs for this form's asset type, trimmed, with blank
        /// names dropped, in the order GetRehabList returns them. Value and display text are the
        /// same.
        /// </summary>
        private List<SpecialQueryValueItem> GetRehabMethodValueItems()
        {
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo == null) return new List<SpecialQueryValueItem>();

            List<RehabCost> pRehabCosts = AssetService.GetInstance().GetRehabCosts(this.m_nAssetType);
            List<string> pRehabList = RehabCost.GetRehabList(pRehabCosts);
            if (pRehabList == null || pRehabList.Count < 1) return new List<SpecialQueryValueItem>();

            return pRehabList
                    .Where(p => !string.IsNullOrWhiteSpace(p))
                    .Select(p => new SpecialQueryValueItem
                    {
                        Value = p.Trim(),
                        DisplayText = p.Trim()
                    })
                    .ToList();
        }

        /// <summary>
        /// MACP components grouped by trimmed code ignoring case, one item per group, sorted by
        /// value. The value is the trimmed code of the group's first member. That member's
        /// description is appended after " - " when it isn't blank.
        /// </summary>
        private List<SpecialQueryValueItem> GetManholeComponentValueItems()
        {
            return ManholeComponentInfo.GetMACPComponents()
                .Where(p => p != null && !string.IsNullOrWhiteSpace(p.Code))
                .GroupBy(p => p.Code.Trim(), StringComparer.OrdinalIgnoreCase)
                .Select(p => new SpecialQueryValueItem
                {
                    Value = p.Key,
                    DisplayText = string.IsNullOrWhiteSpace(p.First().Description) ?
                                    p.Key :
                                    p.Key + " - " + p.First().Description.Trim()
                })
                .OrderBy(p => p.Value)
                .ToList();
        }

        /// <summary>
        /// The action check box only changes which controls apply, so it just updates visibility.
        /// </summary>
        private void chkIsAction_CheckedChanged(object sender, EventArgs e)
        {
            this.SetControlVisibility();
        }

        private async void cmbDataSource_SelectedValueChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs only after loading. It rebuilds the field list for the new source, hands the query
        /// editor the new context, updates the comparison editors, and then updates the rest of the
        /// form's visibility.
        /// </summary>
        private async void cmbDataSource_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            await this.ResetFieldCombo();
            await this.queryEditor.SetContextAsync(this.GetQueryEditorContext());
            this.CompareFieldsStatus();
            this.SetControlVisibility();
        }

        /// <summary>
        /// Shows or hides the second condition row when the connection type changes.
        /// </summary>
        private void cmbConnectionType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cmbCompareValueList1 == null || this.cmbCompareValueList2 == null) return;

            this.CompareFieldsStatus();
        }
        
        /// <summary>
        /// Picks which comparison editor each row shows. A row uses its checked list when its
        /// operator is "Contains" (index 6) and the list has values. It uses the risk combo when
        /// the source is Risk and the field is a *Level field; this takes priority over the checked
        /// list. Otherwise it uses the text box. Row two is hidden entirely while the connection
        /// type is blank (index 0).
        /// </summary>
        private void CompareFieldsStatus()
        {
            if (this.cmbCompareValueList1 == null || this.cmbCompareValueList2 == null) return;

            this.cmbField2.Visible = this.cmbConnectionType.SelectedIndex > 0;
            this.cmbFieldOperation2.Visible = this.cmbConnectionType.SelectedIndex > 0;
            bool bUsePickCompareValueList2 = this.cmbFieldOperation2.SelectedIndex == 6 && this.cmbCompareValueList2.Properties.Items.Count > 0;
            // When the risk combo is used, its items are rebuilt for the field, keeping the
            // current choice if it is still in the list.
            bool bUseRiskCompareValue2 = this.cmbDataSource.SelectedIndex == (int)DataSourceType.Risk && this.IsRiskLevelField(this.cmbField2.Text);
            if (bUseRiskCompareValue2) this.ResetRiskCompareValueItems(this.cmbCompareValue2, this.cmbField2.Text);
            this.txtCompareValue2.Visible = this.cmbConnectionType.SelectedIndex > 0 &&
                                                (!bUsePickCompareValueList2) && (!bUseRiskCompareValue2);
            this.cmbCompareValueList2.Visible = this.cmbConnectionType.SelectedIndex > 0 & (bUsePickCompareValueList2) && (!bUseRiskCompareValue2);
            this.cmbCompareValue2.Visible = this.cmbConnectionType.SelectedIndex > 0 & bUseRiskCompareValue2;

            bool bUsePickCompareValueList = this.cmbFieldOperation1.SelectedIndex == 6 && this.cmbCompareValueList1.Properties.Items.Count > 0;
            bool bUseRiskCompareValue1 = this.cmbDataSource.SelectedIndex == (int)DataSourceType.Risk && this.IsRiskLevelField(this.cmbField1.Text);
            if (bUseRiskCompareValue1) this.ResetRiskCompareValueItems(this.cmbCompareValue1, this.cmbField1.Text);
            this.txtCompareValue1.Visible = ((!bUsePickCompareValueList) && (!bUseRiskCompareValue1));
            this.cmbCompareValueList1.Visible = (bUsePickCompareValueList ) && (!bUseRiskCompareValue1);
            this.cmbCompareValue1.Visible = bUseRiskCompareValue1;
        }

        /// <summary>
        /// The three Risk fields that are compared against named levels instead of free text,
        /// matched ignoring case.
        /// </summary>
        private bool IsRiskLevelField(string sField)
        {
            return string.Equals(sField, "RiskLevel", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(sField, "LOFLevel", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(sField, "COFLevel", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Fills a risk combo with level names for the field: RiskLevel names for RiskLevel, and
        /// COFLevel names for both LOFLevel and COFLevel. Any other field leaves the combo
        /// untouched. The current text is kept when it is one of the new names (exact case);
        /// otherwise the first name is selected if nothing is selected.
        /// </summary>
        private void ResetRiskCompareValueItems(ComboBoxEdit pCombo, string sField)
        {
            if (pCombo == null) return;

            List<string> pRiskValues = null;
            if (string.Equals(sField, "RiskLevel", StringComparison.OrdinalIgnoreCase))
            {
                pRiskValues = Enum.GetNames(typeof(RiskLevel)).ToList();
            }
            else if (string.Equals(sField, "LOFLevel", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(sField, "COFLevel", StringComparison.OrdinalIgnoreCase))
            {
                pRiskValues = Enum.GetNames(typeof(COFLevel)).ToList();
            }

            if (pRiskValues == null) return;

            string sCurrentValue = pCombo.Text;
            pCombo.Properties.Items.Clear();
            pCombo.Properties.Items.AddRange(pRiskValues);
            if (!string.IsNullOrEmpty(sCurrentValue) && pRiskValues.Contains(sCurrentValue)) pCombo.Text = sCurrentValue;
            else if (pCombo.Properties.Items.Count > 0 && pCombo.SelectedIndex < 0) pCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// Selects a saved risk value. The value is stripped of quotes and matched against the
        /// level names ignoring case. Failing that, it is read as a position, so a stored "2"
        /// selects the third name when there are at least three. An empty value keeps the rebuilt
        /// combo's default selection.
        /// </summary>
        private void SelectRiskCompareValue(ComboBoxEdit pCombo, string sField, object pValue)
        {
            if (pCombo == null) return;
            this.ResetRiskCompareValueItems(pCombo, sField);

            string sValue = this.NormalizeValue(pValue == null ? "" : pValue.ToString());
            if (string.IsNullOrEmpty(sValue)) return;

            for (int i = 0; i < pCombo.Properties.Items.Count; i++)
            {
                string sItem = pCombo.Properties.Items[i].ToString();
                if (string.Equals(sItem, sValue, StringComparison.OrdinalIgnoreCase))
                {
                    pCombo.SelectedIndex = i;
                    return;
                }
            }

            int nValue = StringHandling.Str2Int(sValue, 0);
            if (nValue >= 0 && nValue < pCombo.Properties.Items.Count) pCombo.SelectedIndex = nValue;
        }

        /// <summary>
        /// Fills a checked list with the values of a string field from the source layer or table,
        /// each wrapped by QuoteValue. The list is cleared first. It stays empty for a blank field,
        /// a source other than Attribute or the external ones, a missing layer or table, or a field
        /// that is not a string.
        /// </summary>
        private async Task PopulateCompareValueItemsAsync(string sField, CheckedComboBoxEdit pMultiValue)
        {
            pMultiValue.Properties.Items.Clear();
            if (string.IsNullOrEmpty(sField)) return;

            DataSourceType nDatasourceType = (DataSourceType)this.cmbDataSource.SelectedIndex;
            if (nDatasourceType != DataSourceType.Attribute && nDatasourceType != DataSourceType.ExternalLayer &&
                nDatasourceType != DataSourceType.ExternalTable) return;

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            int nAssetType = this.m_nAssetType;
            string sLayer = "";
            if (nDatasourceType == DataSourceType.Attribute)
                sLayer = regInfo.LayerMappingInfo(nAssetType).LayerName;
            else if (nDatasourceType == DataSourceType.ExternalLayer)
                sLayer = this.cmbLayer.Text;
            else if (nDatasourceType == DataSourceType.ExternalTable)
                sLayer = this.cmbTable.Text;
            if (string.IsNullOrEmpty(sLayer)) return;

            List<string> pList;
            if (nDatasourceType == DataSourceType.ExternalTable)
            {
                StandaloneTable table = MapView.Active.Map.FindStandaloneTables(sLayer)
                                                .FirstOrDefault();
                if (table == null) return;
                var pFields = await LayerWrapper.GetFields(table);
                var pField = pFields?.FirstOrDefault(p => p.Name == sField);
                if (pField == null || pField.FieldType != FieldType.String) return;   // Pick only for string fields
                pList = await LayerWrapper.GetFieldValueList(table, sField);
            }
            else
            { 
                FeatureLayer layer = MapView.Active.Map.FindLayers(sLayer, true)
                                            .OfType<FeatureLayer>()
                                            .FirstOrDefault();
                if (layer == null) return;

                Field pField = await LayerWrapper.GetField(layer, sField);
                if (pField == null || pField.FieldType != FieldType.String) return;   // Pick only for string fields
                pList = await LayerWrapper.GetFieldValueList(layer, sField);
            }

            if (pList == null || pList.Count < 1) return;
            foreach (string sValue in pList)
            {
                // Values are stored quoted, so O'Brien becomes 'O''Brien'. NormalizeValue undoes
                // this when matching.
                pMultiValue.Properties.Items.Add(this.QuoteValue(sValue));
            }
        }

        private string GetCompareValue(TextEdit pSingleValue, CheckedComboBoxEdit pMultiValue)
        {
            if (!pMultiValue.Visible) return pSingleValue.Text;

            List<string> pValues = new List<string>();
            for (int i = 0; i < pMultiValue.Properties.Items.Count; i++)
            {
                if (pMultiValue.Properties.Items[i].CheckState != CheckState.Checked) continue;
                pValues.Add(pMultiValue.Properties.Items[i].ToString());
            }
            return String.Join(",", pValues);
        }

        /// <summary>
        /// Checks the items named in a stored comparison text and unchecks all others. Both sides
        /// go through NormalizeValue and are compared ignoring case, so "('a', 'B')" checks the
        /// items 'A' and 'B'.
        /// </summary>
        private void SetCheckedCompareValues(CheckedComboBoxEdit pCombo, string sValues)
        {
            HashSet<string> pChecked = new HashSet<string>(this.SplitCompareValues(sValues)
                                                            .Select(p => this.NormalizeValue(p)),
                                                            StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < pCombo.Properties.Items.Count; i++)
            {
                string sItem = this.NormalizeValue(pCombo.Properties.Items[i].ToString());
                pCombo.Properties.Items[i].CheckState = pChecked.Contains(sItem) ? CheckState.Checked : CheckState.Unchecked;
            }
        }

        /// <summary>
        /// Splits a comparison list into trimmed items, dropping one outer pair of parentheses and
        /// any blank entries. "('A', 'B',)" yields 'A' and 'B', and null or whitespace yields
        /// nothing.
        /// </summary>
        private IEnumerable<string> SplitCompareValues(string sValues)
        {
            if (string.IsNullOrWhiteSpace(sValues)) yield break;

            string sList = sValues.Trim();
            if (sList.StartsWith("(") && sList.EndsWith(")") && sList.Length > 1)
                sList = sList.Substring(1, sList.Length - 2);

            foreach (string sItem in sList.Split(','))
            {
                if (string.IsNullOrWhiteSpace(sItem)) continue;
                yield return sItem.Trim();
            }
        }

        /// <summary>
        /// Reverses QuoteValue for comparison. It trims, removes one surrounding pair of single or
        /// double quotes, then turns doubled single quotes into one, so "'O''Brien'" becomes
        /// O'Brien. The length check keeps a lone quote character from being stripped.
        /// </summary>
        private string NormalizeValue(string sValue)
        {
            if (string.IsNullOrWhiteSpace(sValue)) return "";

            sValue = sValue.Trim();
            if (sValue.StartsWith("'") && sValue.EndsWith("'") && sValue.Length > 1)
                sValue = sValue.Substring(1, sValue.Length - 2);
            else if (sValue.StartsWith("\"") && sValue.EndsWith("\"") && sValue.Length > 1)
                sValue = sValue.Substring(1, sValue.Length - 2);

            return sValue.Replace("''", "'");
        }

        /// <summary>
        /// Wraps a value in single quotes and doubles any single quote inside it. Null becomes an
        /// empty quoted string.
        /// </summary>
        private string QuoteValue(string sValue)
        {
            if (sValue == null) return "''";

            return "'" + sValue.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Rebuilds the first row's pick list for the new field, then updates editor visibility. It
        /// does nothing until the checked list exists.
        /// </summary>
        private async void cmbField1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cmbCompareValueList1 == null) return;

            await this.PopulateCompareValueItemsAsync(this.cmbField1.Text, this.cmbCompareValueList1);
            this.CompareFieldsStatus();
        }

        /// <summary>
        /// Same as the first-row handler, for the second row.
        /// </summary>
        private async void cmbField2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cmbCompareValueList2 == null) return;

            await this.PopulateCompareValueItemsAsync(this.cmbField2.Text, this.cmbCompareValueList2);
            this.CompareFieldsStatus();
        }

        /// <summary>
        /// When an operator changes, both checked lists are re-checked from the current text boxes,
        /// so switching to "Contains" shows the typed values as checked. Visibility is updated
        /// afterwards.
        /// </summary>
        private void cmbFieldOperation_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cmbCompareValueList1 == null || this.cmbCompareValueList2 == null) return;

            this.SetCheckedCompareValues(this.cmbCompareValueList1, this.txtCompareValue1.Text);
            this.SetCheckedCompareValues(this.cmbCompareValueList2, this.txtCompareValue2.Text);
            this.CompareFieldsStatus();
        }

        /// <summary>
        /// Refills the layer ID-field combo from the selected layer and picks a default. With no
        /// layer selected it returns before clearing, so the previous ID fields stay.
        /// </summary>
        private async Task ResetLayerControls()
        {
            if (this.cmbLayer.SelectedIndex < 0) return;
            this.cmbLayerIDFld.Items.Clear();

            string sLayer = this.cmbLayer.Text;
            if (string.IsNullOrEmpty(sLayer)) return;
            await LayerWrapper.PopulateFieldCombo(sLayer, this.cmbLayerIDFld, "", false);
            this.SelectDefaultExternalIDField(this.cmbLayerIDFld);
        }

        /// <summary>
        /// Handles a layer picked by the user. ID fields are reset first, because ResetFieldCombo
        /// reads the chosen ID field and leaves it out; the field list and editor context follow.
        /// When a default ID field gets selected, the ID-field handler also fires and repeats the
        /// last two steps.
        /// </summary>
        private async void cmbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;

            await this.ResetLayerControls();
            await this.ResetFieldCombo();
            await this.queryEditor.SetContextAsync(this.GetQueryEditorContext());
        }

        /// <summary>
        /// Table counterpart of ResetLayerControls; it fills the table ID-field combo.
        /// </summary>
        private async Task ResetTableControls()
        {
            if (this.cmbTable.SelectedIndex < 0) return;
            this.cmbTableIDFld.Items.Clear();

            string sTable = this.cmbTable.Text;
            if (string.IsNullOrEmpty(sTable)) return;
            await LayerWrapper.PopulateTableFieldCombo(sTable, this.cmbTableIDFld, "", -1);
            this.SelectDefaultExternalIDField(this.cmbTableIDFld);
        }

        /// <summary>
        /// Picks an ID field only when the combo has items and nothing is selected yet. Candidates
        /// are tried in order, ignoring case: the registry's ID field for this asset type, then
        /// common ID names. If none exists, it takes the first item that is not blank, Shape,
        /// OBJECTID or FID. For items OBJECTID, Shape, FACILITYID and Name with no registry match,
        /// FACILITYID is chosen.
        /// </summary>
        private void SelectDefaultExternalIDField(ComboBox pCombo)
        {
            if (pCombo == null || pCombo.Items.Count < 1 || pCombo.SelectedIndex >= 0) return;

            // A missing registry or mapping gives a null first entry, which the filter below
            // skips.
            string[] sPreferred = new string[]
                {
                    AssetService.GetInstance().AssetRegInfo?.LayerMappingInfo(this.m_nAssetType)?.IDField,
                    "AssetID", "AssetId", "Asset_ID", "PipeID", "PipeId", "FacilityID", "FACILITYID", "ID"
                };
            foreach (string sFld in sPreferred.Where(p => !string.IsNullOrWhiteSpace(p)))
            {
                for (int i = 0; i < pCombo.Items.Count; i++)
                {
                    if (string.Equals(pCombo.Items[i]?.ToString(), sFld, StringComparison.OrdinalIgnoreCase))
                    {
                        pCombo.SelectedIndex = i;
                        return;
                    }
                }
            }

            for (int i = 0; i < pCombo.Items.Count; i++)
            {
                string sFld = pCombo.Items[i]?.ToString();
                if (string.IsNullOrWhiteSpace(sFld)) continue;
                if (string.Equals(sFld, "Shape", StringComparison.OrdinalIgnoreCase)) continue;
                if (string.Equals(sFld, "OBJECTID", StringComparison.OrdinalIgnoreCase)) continue;
                if (string.Equals(sFld, "FID", StringComparison.OrdinalIgnoreCase)) continue;
                pCombo.SelectedIndex = i;
                return;
            }
        }

        /// <summary>
        /// The chosen ID field is the one ResetFieldCombo leaves out, so the field list and editor
        /// context are rebuilt.
        /// </summary>
        private async void cmbExternalIDFld_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            await this.ResetFieldCombo();
            await this.queryEditor.SetContextAsync(this.GetQueryEditorContext());
        }

        /// <summary>
        /// Table counterpart of cmbLayer_SelectedIndexChanged.
        /// </summary>
        private async void cmbTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            
            await this.ResetTableControls();
            await this.ResetFieldCombo();
            await this.queryEditor.SetContextAsync(this.GetQueryEditorContext());
        }
        
        /// <summary>
        /// The special-query type only affects which value controls show, and this handler is not
        /// gated by m_bInit.
        /// </summary>
        private void cmbSQType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SetControlVisibility();
        }

        /// <summary>
        /// Toggling the detail table switches between the plain inspection fields and the
        /// detail-table fields, so visibility, fields and editor context are all refreshed.
        /// </summary>
        private async void chkConditionTable_CheckedChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            this.SetControlVisibility();
            await this.ResetFieldCombo();
            await this.queryEditor.SetContextAsync(this.GetQueryEditorContext());
        }

        /// <summary>
        /// A different detail table means a different model type in ResetFieldCombo, so the fields
        /// and the editor context are rebuilt.
        /// </summary>
        private async void cmbDetailTableType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            await this.ResetFieldCombo();
            await this.queryEditor.SetContextAsync(this.GetQueryEditorContext());
        }
    }
}
