/*
 * Shows one asset at a time in four tabbed property grids: map attributes (General), hydraulic
 * model results (Model), sewer pipe inspection scores (Condition) and risk scores (Risk). An asset
 * is picked from the ID history combo, by typing an ID and pressing Enter, or from the stored
 * state through UpdateWindow. Each path ends in ReadAssetData(type, id), which selects the feature
 * on the map and then fills every grid inside one dispatcher call, turning each tab on or off
 * depending on whether data was found. One static instance is shared. The m_bAddHistory flag keeps
 * the combo's selection handler from reloading while AddIDHistory rewrites its items.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Dialogs;
using DevExpress.Diagram.Core;
using DevExpress.XtraDiagram;
using DevExpress.XtraEditors.Controls;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraTab;
using System.Windows;
using System.Reflection;
using CyneTra.Core.SWMM;

namespace CyneTra.AssetModule
{
    public partial class DocWinProperty : UserControl
    {
        /// <summary>
        /// Shared instance. It holds the first instance constructed, and is replaced by the
        /// Instance setter or by any later call to DocWinProperty_Load.
        /// </summary>
        private static DocWinProperty m_pInstance;
        private ToolStrip toolStrip1;
        private ToolStripButton btnHoloView;
        private ToolStripSeparator toolSeperator;
        private ToolStripButton btnDelete;
        private PictureBox pictureBox1;
        private XtraTabControl tab;
        private XtraTabPage tabPageGeneral;
        private PropertyGrid propertyGridGeneral;
        private XtraTabPage tabPageModel;
        private PropertyGrid propertyGridModel;
        private XtraTabPage tabPageCondition;
        private ToolStripButton btnZoom;
        private PropertyGrid propertyGridCondition;
        private XtraTabPage tabPageRisk;
        private PropertyGrid propertyGridRisk;
        private ToolStripButton btnIsolation;
        private ToolStripButton btnOptions;
        private ToolStripSplitButton btnReassignMeters;
        private ToolStripMenuItem mnuShowMeters;
        private ToolStripMenuItem mnuClearMap;
        private ToolStripSplitButton btnGraph;
        private ToolStripMenuItem mnuMultipleGraph;
        private ToolStripMenuItem mnuProfileGraph;
        private ToolStripButton btnControl;
        private ToolStripSplitButton btnLiveSelect;
        private ToolStripMenuItem mnuClearTraceNodes;
        private ToolStripDropDownButton btnMapTools;
        private ToolStripMenuItem mnuIsolation;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem mnuReverseGeometry;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem mnuDelete;
        private ToolStripMenuItem mnuConvert;
        private ToolStripSplitButton btnSelect;
        private ToolStripMenuItem mnuApplySelection;
        private ToolStripMenuItem mnuChangeGeometry;
        private ToolStripSeparator toolStripSeparatorSurge;
        private ToolStripMenuItem mnuSurgeGraph;
        private ToolStripMenuItem mnuSurgeProfile;
        private ToolStripMenuItem mnuSurgeMultipleGraph;
        private ToolStripSplitButton btnHyperlink;
        private ToolStripMenuItem mnuEditHyperlink;
        private ToolStripMenuItem mnuSaveAsDefault;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStrip toolStrip2;
        private ToolStripButton btnAssetSave;
        private ToolStripButton btnAssetFieldOptions;
        private ComboBox cmbID;
        private ToolStripSeparator toolStripSeparator2D;
        private ToolStripMenuItem mnu2DMultipleGraph;
        private Panel panel1;
        private Panel panel2;
        private ToolStrip toolStripSearch;
        private ToolStripSplitButton btnSearchID;
        private ToolStripMenuItem mnuMapFinder;
        private ToolStripButton btnEditField;
        private ToolStripMenuItem mnuTraceDown;
        private ToolStripMenuItem mnuTraceUp;
        private ToolStripMenuItem mnuPumpEfficiency;
        private ToolStripSeparator seperatorPumpEfficient;
        private ToolStripMenuItem mnuInfoTable;
        private ToolStripMenuItem mnuSimplify;
        private ToolStripMenuItem mnuScatterGraph;
        public event EventHandler<PropertyValueChangedEventArgs> PropertyGridValueChanged;

        /// <summary>
        /// Set to true when the four-argument ReadAssetData starts.
        /// </summary>
        private bool m_bRead = false;
        /// <summary>
        /// True only while AddIDHistory edits cmbID. cmbID_SelectedIndexChanged checks it so that
        /// setting SelectedIndex = 0 there does not start another asset read.
        /// </summary>
        private bool m_bAddHistory = false;
        private bool m_bAssetDirty = false;
        private ArcGIS.Core.Data.Feature m_pAssetFeature = null;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only the first instance becomes the shared one here. Later instances take over only once
        /// DocWinProperty_Load runs on them.
        /// </summary>
        public DocWinProperty()
        {
            if (m_pInstance == null) m_pInstance = this;
            InitializeComponent();
        }

        /// <summary>
        /// Every read of the getter calls DocWinProperty_Load, so each access both makes the stored
        /// instance current again and hides the Risk and Condition tabs. It is not a plain
        /// accessor.
        /// </summary>
        public static DocWinProperty Instance
        {
            get
            {
                if (m_pInstance == null)
                    m_pInstance = new DocWinProperty();

                m_pInstance.DocWinProperty_Load(null, null);
                return m_pInstance;
            }
            set
            {
                m_pInstance = value;
            }
        }

        /// <summary>
        /// Runs as a load handler and is also called directly with null arguments from Instance, so
        /// it must not use sender or e.
        /// </summary>
        public void DocWinProperty_Load(object sender, EventArgs e)
        {
            m_pInstance = this;

            tabPageRisk.PageVisible = false;
            tabPageCondition.PageVisible = false;
        }

        /// <summary>
        /// Clears only the General and Model grids. The Condition and Risk grids keep their objects
        /// but their tabs are hidden. Any exception is swallowed.
        /// </summary>
        public void ResetWindow()
        {
            try
            {
                propertyGridGeneral.SelectedObject = null;
                propertyGridGeneral.Refresh();
                propertyGridModel.SelectedObject = null;
                propertyGridModel.Refresh();

                tabPageRisk.PageVisible = false;
                tabPageCondition.PageVisible = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds the panel from the state stored in AssetRegInfo. It returns quietly if the
        /// service or its registry info is missing.
        /// </summary>
        public void UpdateWindow()
        {
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null) return;
                
            try
            {
                // The ID history is emptied first. The read below then adds back only the active
                // asset, as the sole entry.
                cmbID.Items.Clear();
                if (!string.IsNullOrEmpty(pInfo.ActivePropertyAssetID))
                {
                    ReadAssetData(pInfo.ActivePropertyAssetType, pInfo.ActivePropertyAssetID);
                }

                // A stored tab index is reselected only if that page is visible. An out-of-range
                // index throws and is absorbed by the empty catch.
                if (tab.TabPages[pInfo.ActivePropertyTab].PageVisible) tab.SelectedTabPageIndex = pInfo.ActivePropertyTab;
                if (pInfo.ActiveATTab) ArcGIS.Desktop.Framework.FrameworkApplication.ActivateTab("CyneTra_ArcGISProUI_CyneTra");
            }
            catch { }
        }





        /// <summary>
        /// Overload for a caller that already has the feature and an inspection. Attributes are
        /// read with an empty layer name, and no model or risk data is loaded. It always returns
        /// true.
        /// </summary>
        public async Task<bool> ReadAssetData(Feature pFeature, Inspection pIsp)
        {
            await ReadAssetAttributes(pFeature, "");

            // ReadAssetInspection also hides the tab on null. Setting it here first keeps the tab
            // state right before the grid is filled.
            tabPageCondition.PageVisible = pIsp!=null;
            ReadAssetInspection(pIsp);
            return true;
        }

        /// <summary>
        /// Finds and selects the feature on the map, optionally zooming or flashing it. It returns
        /// false without touching the grids when no feature matches the type and ID. Otherwise it
        /// resolves the layer name for the type and hands off to the full overload.
        /// </summary>
        public async Task<bool> ReadAssetData(int nAssetType, string sAssetID, bool bZoom = false, bool bFlash = false)
        {
            Feature pFeature = await AssetModule.SelectAssetByID(nAssetType, sAssetID, bZoom, bFlash);
            if (pFeature == null) return false;
            string sLayerName = AssetService.GetInstance().AssetRegInfo.GetLayerName(nAssetType);

            return await ReadAssetData(nAssetType, sAssetID, pFeature, sLayerName);
        }

 
        /// <summary>
        /// Full read. The integer asset type is cast to WaterAssetType or SewerAssetType, depending
        /// on whether the registry is in water mode, so it must match those enum values. Any
        /// exception thrown inside the dispatcher delegate is caught here and reported as false.
        /// </summary>
        public async Task<bool> ReadAssetData(int nAssetType, string sAssetID, Feature pFeature, string sLayerName)
        {
            try
            {
                m_bRead = true;

                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

                // Dispatcher.Invoke runs the whole block synchronously on the WPF application
                // dispatcher thread. All the grid and tab changes below therefore happen on that
                // thread.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    ReadAssetAttributes(pFeature, sLayerName);

                    // Water mode reads from the water model (WaterModelInfo). Otherwise the SWMM
                    // model is used. If the matching model is not loaded, the Model tab is simply
                    // hidden.
                    if (pRegInfo.IsWater())
                    {
                        WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                        if (pModelInfo == null)
                        {
                            tabPageModel.PageVisible = false;
                        }
                        else
                        {
                            InfoTable pTable = null;
                            // The info table is looked up only when info tables are enabled in the
                            // registry. Otherwise pTable stays null and the descriptor gets no
                            // table info.
                            if (pRegInfo.InforTableEnable) pTable = ModelService.GetInstance().GetInfoTable(nAssetType);
                            // Model values are taken at the currently active simulation time step.
                            // They are shown in the registry's water unit settings.
                            object pModelElmInfo = pModelInfo.GetModelElmInfo((WaterAssetType)nAssetType, sAssetID, ModelWrapper.GetActiveTimeStep(), pTable, pRegInfo.WaterUnitInfos);

                            // The Model tab appears only when the model holds an element with this
                            // type and ID.
                            tabPageModel.PageVisible = pModelElmInfo != null;

                            HashSet<string> vHidenFields = null;
                            if (pModelElmInfo != null)
                            {
                                // Hidden fields depend on the asset type, the registry's property
                                // visibility settings and its demand categories.
                                vHidenFields = WaterModelInfo.GetHiddenFields((WaterAssetType)nAssetType, pRegInfo.PropertyVisible, pRegInfo.DemandCats);

                                // An enabled info table with no TableInfo yet gets a new one
                                // seeded by AddSeadFields. It is stored on the table, so later
                                // reads of the same type reuse it.
                                if (pTable != null && pTable.TableInfo == null)
                                {
                                    pTable.TableInfo = new TableInfo();
                                    pTable.TableInfo.AddSeadFields();
                                }

                                // The descriptor wraps the model element with the optional table
                                // info and the hidden-field set, and it is what the grid displays.
                                CustomerClassDescriptor pCCDesc = new CustomerClassDescriptor(pModelElmInfo, pTable?.TableInfo, vHidenFields);
                                propertyGridModel.SelectedObject = pCCDesc;
                            }
                            else
                            {
                                propertyGridModel.SelectedObject = pModelElmInfo;
                            }
                            if (pModelElmInfo != null)
                            {
                                // Only assets found in the model are added to the ID history. An
                                // ID missing from the model never shows up in the combo.
                                AddIDHistory(true, nAssetType, sAssetID);
                            }
                            // Marked dirty whenever a water model is loaded, even if no element
                            // matched.
                            AssetService.GetInstance().IsDigitalTwinDirty = true;
                        }
                    }
                    else
                    {
                        SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                        if (pModelInfo == null)
                        {
                            tabPageModel.PageVisible = false;
                        }
                        else
                        {
                            InfoTable pTable = null;
                            if (pRegInfo.InforTableEnable) pTable = ModelService.GetInstance().GetInfoTable(nAssetType);
                            // SWMM counterpart of the water lookup. It passes an extra true
                            // argument and the SWMM unit settings.
                            object pModelElmInfo = pModelInfo.GetModelElmInfo((SewerAssetType)nAssetType, sAssetID, ModelWrapper.GetActiveTimeStep(), true, pTable, pRegInfo.SWMMUnitInfos);

                            tabPageModel.PageVisible = pModelElmInfo != null;

                            HashSet<string> vHidenFields = null;
                            if (pModelElmInfo != null)
                            {
                                // The sewer hidden-field set takes no demand categories, unlike
                                // the water one.
                                vHidenFields = SWMMModelInfo.GetHiddenFields((SewerAssetType)nAssetType, pRegInfo.PropertyVisible);

                                if (pTable != null && pTable.TableInfo == null)
                                {
                                    pTable.TableInfo = new TableInfo();
                                    pTable.TableInfo.AddSeadFields();
                                }

                                CustomerClassDescriptor pCCDesc = new CustomerClassDescriptor(pModelElmInfo, pTable?.TableInfo, vHidenFields);
                                propertyGridModel.SelectedObject = pCCDesc;
                            }
                            else
                            {
                                propertyGridModel.SelectedObject = pModelElmInfo;
                            }
                            if (pModelElmInfo != null)
                            {
                                AddIDHistory(false, nAssetType, sAssetID);
                            }
                            AssetService.GetInstance().IsDigitalTwinDirty = true;
                        }
                    }

                    //read inspection data
                    if (!pRegInfo.IsWater() && nAssetType == (int)SewerAssetType.Pipe)
                    {
                        // Only sewer pipes can have an inspection, so water assets and every other
                        // sewer type fall to the else branch and hide the Condition tab.
                        Inspection pIsp = AssetService.GetInstance().GetInspectionByPipeID(sAssetID);

                        ReadAssetInspection(pIsp);
                    }
                    else
                    {
                        tabPageCondition.PageVisible = false;
                    }

                    // Risk results are read only for the registry's active asset type. For any
                    // other type the Risk tab is hidden.
                    if (nAssetType == AssetService.GetInstance().AssetRegInfo.GetActiveAssetType())
                    {
                        List<string> pLOFItems = null;
                        List<string> pCOFItems = null;
                        // Besides the result, GetRiskResult returns the LOF and COF item names
                        // through out parameters. Those names become row captions.
                        RiskResult pRiskResult = AssetService.GetInstance().GetRiskResult(out pLOFItems, out pCOFItems, sAssetID);
                        ReadAssetRiskResult(pRiskResult, pCOFItems, pLOFItems);
                    }
                    else
                    {
                        tabPageRisk.PageVisible = false;
                    }

                });

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Keeps a most-recent-first history of "Type: ID" entries in cmbID, at most 50 long. The
        /// type text is the enum member name of the water or sewer asset type.
        /// </summary>
        public void AddIDHistory(bool bIsWater, int nAssetType, string sID)
        {
            if (string.IsNullOrEmpty(sID)) return;

            m_bAddHistory = true;

            string sDescrption = "";
            if (bIsWater)
            {
                sDescrption = ((WaterAssetType)nAssetType).ToString();
            }
            else
            {
                sDescrption = ((SewerAssetType)nAssetType).ToString();
            }

            string sTemp = sDescrption + ": " + sID;
            // Example with the items ["Pipe: A", "Node: B"]. Adding "Node: B" finds index 1,
            // removes it and reinserts it at 0. Adding "Pipe: A" finds index 0 and changes
            // nothing. Any other result inserts a new entry at the top.
            int nIndex = WinControl.GetComboItemIndex(cmbID, sTemp);
            if (nIndex > 0)// and remove
            {
                cmbID.Items.RemoveAt(nIndex);
            }

            if (nIndex != 0)// if not newly added)
            {
                cmbID.Items.Insert(0, sTemp);
            }

            // Each call adds at most one item, so the list holds at most 51 here. Removing index
            // 50 brings it back to 50.
            if (cmbID.Items.Count > 50) cmbID.Items.RemoveAt(50);

            // Selecting the top entry raises SelectedIndexChanged. The handler ignores it because
            // m_bAddHistory is still true.
            cmbID.SelectedIndex = 0;
            m_bAddHistory = false;
        }


        /// <summary>
        /// Picking an older history entry reloads that asset with a map flash and no zoom.
        /// ReadAssetData then moves the entry back to the top.
        /// </summary>
        private void cmbID_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bAddHistory) return;

            // Index 0 is the asset already shown, and -1 means nothing is selected, so neither one
            // triggers a reload.
            if (cmbID.SelectedIndex < 1) return;

            string sID = cmbID.Text;
            if (string.IsNullOrEmpty(sID)) return;
            if (sID.IndexOf(":") < 0) return;

            if (AssetService.GetInstance() == null) return;

            // Entries are parsed as "description:ID". For example, "Pipe: P12" gives the
            // description "Pipe", which the registry maps to a type number, while the text after
            // the first colon becomes the asset ID.
            string sDesc = StringHandling.GetFirstToken(sID, ":");

            AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
            if (pInfo == null) return;

            int nType = pInfo.GetAssetType(sDesc);//type in
            // A description the registry does not recognise gives a negative type, and nothing is
            // loaded.
            if (nType < 0) return;

            string sAssetID = StringHandling.TrimFirstToken(sID, ":");

            if (string.IsNullOrEmpty(sAssetID)) return;

            ReadAssetData(nType, sAssetID, false, true);
        }

        /// <summary>
        /// Enter loads the typed text. If it has a colon after the first character, it is read as
        /// "description:ID" like a history entry. Otherwise the whole trimmed text is taken as a
        /// bare asset ID.
        /// </summary>
        private void cmbID_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;

            string sID = cmbID.Text;
            if (string.IsNullOrEmpty(sID)) return;

            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo==null) return;

            // A colon at position 0 does not count, so text such as ":P12" goes to the bare-ID
            // branch with the colon kept in the ID.
            if (sID.IndexOf(":") > 0)
            {
                string sDesc = StringHandling.GetFirstToken(sID, ":");
                int nType = pRegInfo.GetAssetType(sDesc);//type in
                if (nType < 0) return;
                string sAssetID = StringHandling.TrimFirstToken(sID, ":");
                if (string.IsNullOrEmpty(sAssetID)) return;
                ReadAssetData(nType, sAssetID, false, true);
            }
            else
            {
                string sAssetID = sID.Trim();
                if (string.IsNullOrEmpty(sAssetID)) return;
                int nType = -1;

                // The type of a bare ID comes from whichever model is active. If no model is
                // loaded, nothing happens.
                if (pRegInfo.IsWater())
                {
                    WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                    if (pModelInfo == null) return;
                    nType = pModelInfo.GetAssetTypeByID(sAssetID);
                }
                else
                {
                    SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (pModelInfo == null) return;
                    nType = pModelInfo.GetAssetTypeByID(sAssetID);
                }

                if (nType < 0) return;

                ReadAssetData(nType, sAssetID, false, true);
            }
        }

        /// <summary>
        /// Builds a read-only property set for one inspection. The fixed rows come first: the IDs,
        /// then the overall, structural and O&amp;M ratings. After them come any other public
        /// properties that have a field display entry. With a null inspection the grid is cleared
        /// and the tab hidden.
        /// </summary>
        public void ReadAssetInspection(Inspection pIsp, bool bActivateTab = false)
        {
            if (pIsp == null)
            {
                propertyGridCondition.SelectedObject = null;
                propertyGridCondition.Refresh();
                tabPageCondition.PageVisible = false;
            }
            else
            {
                AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
                List<FieldDisplayInfo> vFldInfos = null;
                // The registry's pipe inspection field settings are used when present. Otherwise
                // Inspection supplies its default list.
                if (pInfo != null && pInfo.PipeInspFldInfos != null) vFldInfos = pInfo.PipeInspFldInfos;
                else vFldInfos = Inspection.GetDefaultFieldInfos();
                CustomClass pCustomClass = new CustomClass();
                string category = "(ID)";
                pCustomClass.Add(new CustomProperty("InspectionID", "Inspection ID", category,
                pIsp.InspectionID, typeof(long), true));
                pCustomClass.Add(new CustomProperty("PipeID", "Pipe ID", category,
                pIsp.PipeID, typeof(string), true));
                //quick score
                category = "Overall Ratings";
                pCustomClass.Add(new CustomProperty("QuickScore", "Quick Score", category,
                    pIsp.QuickScore, typeof(string), true));

                pCustomClass.Add(new CustomProperty("PeakScore", "Peak Score", category,
                    pIsp.PeakScore, typeof(double), true));

                pCustomClass.Add(new CustomProperty("TotalScore", "Total Score", category,
                    pIsp.TotalScore, typeof(double), true));

                pCustomClass.Add(new CustomProperty("MeanScore", "Mean Score", category,
                pIsp.MeanScore, typeof(double), true));

                //structural ratings
                category = "Structural Ratings";
                pCustomClass.Add(new CustomProperty("StructuralQuickScore", "Struct. Quick Score", category,
                    pIsp.StructuralQuickScore, typeof(string), true));

                pCustomClass.Add(new CustomProperty("StructuralPeakScore", "Struct. Peak Score", category,
                    pIsp.StructuralPeakScore, typeof(double), true));

                pCustomClass.Add(new CustomProperty("StructuralTotalScore", "Struct. Total Score", category,
                    pIsp.StructuralTotalScore, typeof(double), true));

                pCustomClass.Add(new CustomProperty("StructuralMeanScore", "Struct. Mean Score", category,
                pIsp.StructuralMeanScore, typeof(double), true));

                ///O&M ratings
                category = "O&M Ratings";
                pCustomClass.Add(new CustomProperty("OMQuickScore", "O&M Quick Score", category,
                    pIsp.OMQuickScore, typeof(string), true));

                pCustomClass.Add(new CustomProperty("OMPeakScore", "O&M Peak Score", category,
                    pIsp.OMPeakScore, typeof(double), true));

                pCustomClass.Add(new CustomProperty("OMTotalScore", "O&M Total Score", category,
                    pIsp.OMTotalScore, typeof(double), true));

                pCustomClass.Add(new CustomProperty("OMMeanScore", "O&M Mean Score", category, 
                    pIsp.OMMeanScore, typeof(double), true));

                PropertyInfo[] props = pIsp.GetType().GetProperties();
                foreach (PropertyInfo prop in props)
                {
                    if (string.IsNullOrEmpty(prop.Name)) continue;
                    // Properties already added as fixed rows are skipped, so each name appears
                    // only once.
                    if (pCustomClass.IsExisting(prop.Name)) continue;
   
                    FieldDisplayInfo pField = vFldInfos.FirstOrDefault(p => p.Name == prop.Name);
                    // Properties with no matching field entry are left out of the grid. The entry
                    // supplies the category, and the caption falls back to the property name.
                    if (pField == null) continue;
                    category = pField.Category;

                    string displayName = pField.Caption;
                    if (string.IsNullOrEmpty(displayName)) displayName = prop.Name;

                    pCustomClass.Add(new CustomProperty(prop.Name, displayName, category, prop.GetValue(pIsp), prop.PropertyType, true));
                }


                tabPageCondition.PageVisible = true;
                propertyGridCondition.SelectedObject = pCustomClass;
                propertyGridCondition.Refresh();
                // Conditions are sorted after the grid is set and before the inspection is drawn
                // in the HoloView.
                pIsp.SortConditions();
                ServiceModule.DrawInspection(new HoloViewInfo(pIsp, new FaultViewPipe(), true));

                if (bActivateTab) tab.SelectedTabPage = tabPageCondition;
            }
        }

        /// <summary>
        /// Builds the read-only Risk grid from a risk result. With a null result the grid is
        /// cleared and the tab hidden.
        /// </summary>
        private void ReadAssetRiskResult(RiskResult pRisk, List<string> pLOFItems, List<string> pCOFItems)
        {
            if (pRisk == null)
            {
                propertyGridRisk.SelectedObject = null;
                propertyGridRisk.Refresh();
                tabPageRisk.PageVisible = false;
            }
            else
            {
                CustomClass pCustomClass = new CustomClass();
                string category = "(ID)";

                pCustomClass.Add(new CustomProperty("AssetID", "Asset ID", category,
                pRisk.AssetId, typeof(string), true));

                category = "LOF";
                // With LOF item names, the total comes from TotalLOF and one row is added per
                // item. Without them, a single "Total LOF" row is shown from pRisk.LOF instead.
                if (pLOFItems != null && pLOFItems.Count > 0)
                {
                    pCustomClass.Add(new CustomProperty("Total LOF", "Total LOF", category,
                        pRisk.TotalLOF, typeof(double), true));

                    for (int i = 0; i < pLOFItems.Count; i++)
                    {
                        // Values are read by reflection from properties numbered from 1, while row
                        // keys are numbered from 0. For example, three items read LOF1, LOF2 and
                        // LOF3 into rows keyed LOF0 to LOF2, each captioned with the item's name.
                        PropertyInfo pInfo = pRisk.GetType().GetProperty("LOF" + (i + 1).ToString());
                        pCustomClass.Add(new CustomProperty("LOF" + i.ToString(), pLOFItems[i], category,
                            pInfo.GetValue(pRisk), typeof(double), true));
                    }
                }
                else
                {
                    pCustomClass.Add(new CustomProperty("Total LOF", "Total LOF", category,
                        pRisk.LOF, typeof(double), true));
                }

                // The COF category appears only when COF item names exist. Its total row uses
                // pRisk.COF.
                if (pCOFItems != null && pCOFItems.Count > 0)
                {
                    category = "COF";
                    pCustomClass.Add(new CustomProperty("Total COF", "Total COF", category,
                        pRisk.COF, typeof(double), true));

                    for (int i = 0; i < pCOFItems.Count; i++)
                    {
                        // As with LOF, item i reads property "COF" + (i + 1) by reflection into a
                        // row keyed "COF" + i.
                        PropertyInfo pInfo = pRisk.GetType().GetProperty("COF" + (i + 1).ToString());
        
                        pCustomClass.Add(new CustomProperty("COF" + i.ToString(), pCOFItems[i], category,
                            pInfo.GetValue(pRisk), typeof(double), true));
                    }

                }

                category = "Risk";

                pCustomClass.Add(new CustomProperty("Risk", "Risk Score", category,
                    pRisk.RiskScore, typeof(double), true));

                pCustomClass.Add(new CustomProperty("LOFLevel", "LOF Level", category,
                pRisk.LOFLevel, typeof(COFLevel), true));

                pCustomClass.Add(new CustomProperty("COFLevel", "COF Level", category,
                    pRisk.COFLevel, typeof(COFLevel), true));

                // The risk level is shown as its string form rather than its enum type.
                pCustomClass.Add(new CustomProperty("RiskLevel", "Risk Level", category,
                pRisk.RiskLevel.ToString(), typeof(string), true));

                //property
                tabPageRisk.PageVisible = true;
                propertyGridRisk.SelectedObject = pCustomClass;
                propertyGridRisk.Refresh();
            }
        }

        /// <summary>
        /// Shows an arbitrary run-options object in the Model grid and hides the other three tabs,
        /// including General. A null object leaves the panel unchanged.
        /// </summary>
        public void ReadRunOptions(Object pOption)
        {
            if (pOption == null) return;
            tabPageGeneral.PageVisible = false;
            tabPageModel.PageVisible = true;
            tabPageCondition.PageVisible = false;
            tabPageRisk.PageVisible = false;

            propertyGridModel.SelectedObject = pOption;
            propertyGridModel.Refresh();
            AssetService.GetInstance().IsDigitalTwinDirty = true;
        }



        /// <summary>
        /// Does nothing unless the Model tab is visible and GetActiveAsset returns an object.
        /// </summary>
        public void UpdateTimeStep(int nTimeStep)
        {
            if (!tabPageModel.PageVisible) return;
            Object pModelElmInfo = GetActiveAsset();

            if (pModelElmInfo == null) return;

            // Checks run in order, so an object that is both a node and a link takes the INode
            // branch. For nodes, links and other assets, SetTimeStep(0) is called before the
            // refresh. A rain gauge is only refreshed.
            if (pModelElmInfo is INode)
            {
                INode pObj = (INode)pModelElmInfo;
                pObj.SetTimeStep(0);
                propertyGridModel.Refresh();
            }
            else if (pModelElmInfo is ILink)
            {
                ILink pObj = (ILink)pModelElmInfo;
                pObj.SetTimeStep(0);
                propertyGridModel.Refresh();
            }
            else if (pModelElmInfo is IAsset)
            {
                IAsset pObj = (IAsset)pModelElmInfo;
                pObj.SetTimeStep(0);
                propertyGridModel.Refresh();
            }
            else if (pModelElmInfo is Raingage)
            {
                Raingage pObj = (Raingage)pModelElmInfo;
                propertyGridModel.Refresh();
            }
        }

        /// <summary>
        /// Switches ArcGIS Pro to the asset selection tool named by its DAML ID.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            ArcGIS.Desktop.Framework.FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetSelect");
        }

        private void mnuApplySelection_Click(object sender, EventArgs e)
        {

            ApplySelection();
        }


    }
}
