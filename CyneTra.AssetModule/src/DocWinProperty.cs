/*
 * Shows the properties of one selected map asset (water or sewer network feature, or mesh cell) in
 * a dockable panel of tabbed property grids: attributes, model results, inspection condition and
 * risk. A read request comes from the ID combo box, a restored session or another module and
 * resolves to a map feature. The four-argument ReadAssetData then fills each tab on the WPF
 * dispatcher and records the asset in the ID history combo. For sewer pipes with an inspection,
 * the pipe length is computed on the ArcGIS Pro worker thread before the condition tab and 3D
 * inspection view are drawn. A single shared instance is kept in a static field so other modules
 * reach the same panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule.Service;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.SWMM;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Summary description for DocWinProperty.
    /// </summary>
    public partial class DocWinProperty : UserControl
    {
        /// <summary>
        /// Shared panel instance: set by the first constructor call, by every DocWinProperty_Load
        /// call and by the Instance setter.
        /// </summary>
        private static DocWinProperty m_pInstance;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnHoloView;
        private System.Windows.Forms.ToolStripSeparator toolSeperator;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.PictureBox pictureBox1;
        private DevExpress.XtraTab.XtraTabControl tab;
        private DevExpress.XtraTab.XtraTabPage tabPageGeneral;
        private System.Windows.Forms.PropertyGrid propertyGridGeneral;
        private DevExpress.XtraTab.XtraTabPage tabPageModel;
        private System.Windows.Forms.PropertyGrid propertyGridModel;
        private DevExpress.XtraTab.XtraTabPage tabPageCondition;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.PropertyGrid propertyGridCondition;
        private DevExpress.XtraTab.XtraTabPage tabPageRisk;
        private System.Windows.Forms.PropertyGrid propertyGridRisk;
        private System.Windows.Forms.ToolStripButton btnIsolation;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripSplitButton btnReassignMeters;
        private System.Windows.Forms.ToolStripMenuItem mnuShowMeters;
        private System.Windows.Forms.ToolStripMenuItem mnuClearMap;
        private System.Windows.Forms.ToolStripSplitButton btnGraph;
        private System.Windows.Forms.ToolStripMenuItem mnuMultipleGraph;
        private System.Windows.Forms.ToolStripMenuItem mnuProfileGraph;
        private System.Windows.Forms.ToolStripButton btnControl;
        private System.Windows.Forms.ToolStripSplitButton btnLiveSelect;
        private System.Windows.Forms.ToolStripMenuItem mnuClearTraceNodes;
        private System.Windows.Forms.ToolStripDropDownButton btnMapTools;
        private System.Windows.Forms.ToolStripMenuItem mnuIsolation;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem mnuReverseGeometry;
        private System.Windows.Forms.ToolStripSeparator seperatorTrace;
        private System.Windows.Forms.ToolStripMenuItem mnuDelete;
        private System.Windows.Forms.ToolStripMenuItem mnuConvert;
        private System.Windows.Forms.ToolStripSplitButton btnSelect;
        private System.Windows.Forms.ToolStripMenuItem mnuApplySelection;
        private System.Windows.Forms.ToolStripMenuItem mnuChangeGeometry;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorSurge;
        private System.Windows.Forms.ToolStripMenuItem mnuSurgeGraph;
        private System.Windows.Forms.ToolStripMenuItem mnuSurgeProfile;
        private System.Windows.Forms.ToolStripMenuItem mnuSurgeMultipleGraph;
        private System.Windows.Forms.ToolStripSplitButton btnHyperlink;
        private System.Windows.Forms.ToolStripMenuItem mnuEditHyperlink;
        private System.Windows.Forms.ToolStripMenuItem mnuSaveAsDefault;
        private System.Windows.Forms.ToolStripSeparator seperatorInfoTable;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnAssetSave;
        private System.Windows.Forms.ToolStripButton btnAssetFieldOptions;
        private System.Windows.Forms.ComboBox cmbID;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2D;
        private System.Windows.Forms.ToolStripMenuItem mnu2DMultipleGraph;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ToolStrip toolStripSearch;
        private System.Windows.Forms.ToolStripSplitButton btnSearchID;
        private System.Windows.Forms.ToolStripMenuItem mnuMapFinder;
        private System.Windows.Forms.ToolStripButton btnEditField;
        private System.Windows.Forms.ToolStripMenuItem mnuTraceDown;
        private System.Windows.Forms.ToolStripMenuItem mnuTraceUp;
        private System.Windows.Forms.ToolStripMenuItem mnuPumpEfficiency;
        private System.Windows.Forms.ToolStripSeparator seperatorPumpEfficient;
        private System.Windows.Forms.ToolStripMenuItem mnuInfoTable;
        private System.Windows.Forms.ToolStripMenuItem mnuSimplify;
        private System.Windows.Forms.ToolStripMenuItem mnuScatterGraph;

        public event System.EventHandler<PropertyValueChangedEventArgs> PropertyGridValueChanged;

        private bool m_bRead = false;
        /// <summary>
        /// True only while AddIDHistory rewrites the combo, so that the SelectedIndexChanged it
        /// triggers does not start another asset read.
        /// </summary>
        private bool m_bAddHistory = false;
        private bool m_bAssetDirty = false;
        private Feature m_pAssetFeature = null;
        /// <summary>
        /// Builds the objects shown in the model grid from the asset type, ID and active time step.
        /// </summary>
        private readonly AssetDataService m_assetDataService = new AssetDataService();

        private System.ComponentModel.IContainer components = null;

        public DocWinProperty()
        {
            // Only the first constructed panel registers itself here; later instances replace it
            // only when their Load handler runs.
            if (m_pInstance == null) m_pInstance = this;

            InitializeComponent();
        }
        /// <summary>
        /// Lazily creates the panel, and on every get reruns the Load handler, which makes this
        /// instance the shared one again and hides the risk and condition tabs until a later read
        /// shows them.
        /// </summary>
        public static DocWinProperty Instance
        {
            get
            {
                if (m_pInstance == null) m_pInstance = new DocWinProperty();
                m_pInstance.DocWinProperty_Load(null, null);
                return m_pInstance;
            }
            set
            {
                m_pInstance = value;
            }
        }
        /// <summary>
        /// Risk and condition tabs start hidden because they only apply when a risk result or an
        /// inspection exists for the asset being read.
        /// </summary>
        public void DocWinProperty_Load(object sender, System.EventArgs e)
        {
            m_pInstance = this;

            tabPageRisk.PageVisible = false;
            tabPageCondition.PageVisible = false;
        }
        /// <summary>
        /// Clears the general and model grids and hides the optional tabs; any exception is
        /// swallowed, so a half-built control does not stop the caller.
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
            catch (System.Exception ex)
            {
            }
        }
        /// <summary>
        /// Restores the panel from the saved registry state: the last shown asset, the selected tab
        /// and, if flagged, the ribbon tab. Returns quietly when the asset service or its registry
        /// info is missing.
        /// </summary>
        public void UpdateWindow()
        {
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            try
            {
                // History is rebuilt from scratch; the read below puts the restored asset back as
                // its only entry once model data is found.
                cmbID.Items.Clear();
                if (!string.IsNullOrEmpty(pRegInfo.ActivePropertyAssetID))
                {
                    // Started without awaiting, so the tab selection below can run before the read
                    // has finished setting tab visibility.
                    ReadAssetData(pRegInfo.ActivePropertyAssetType, pRegInfo.ActivePropertyAssetID);
                }
                // A tab is only selected if it is visible; an index outside the tab collection
                // throws and is swallowed by the catch.
                if (tab.TabPages[pRegInfo.ActivePropertyTab].PageVisible) tab.SelectedTabPageIndex = pRegInfo.ActivePropertyTab;
                if (pRegInfo.ActiveATTab) FrameworkApplication.ActivateTab("CyneTra_ArcGISProUI_CyneTra");
            }
            catch
            {
            }
        }
        /// <summary>
        /// Feature-based read used when the inspection is already known. Attributes are awaited
        /// first, then the condition tab is shown only for a non-null inspection, and the pipe
        /// length is computed before the inspection is drawn.
        /// </summary>
        public async Task<bool> ReadAssetData(Feature pFeature, Inspection? pIsp = null)
        {
            await ReadAssetAttributes(pFeature);
            tabPageCondition.PageVisible = (pIsp != null);
            var pFaultViewPipe = await CreateHoloViewPipeInfoAsync(pFeature, pIsp);
            ReadAssetInspection(pIsp, pFaultViewPipe);
            return true;
        }
        /// <summary>
        /// Resolves an asset type and ID to a map feature and passes it to the four-argument
        /// overload. Mesh cells take a separate path because they are looked up in the "Mesh" layer
        /// by MeshID rather than through the asset registry. Returns false when no feature matches.
        /// </summary>
        public async Task<bool> ReadAssetData(int nAssetType, string sAssetID, bool bZoom = false, bool bFlash = false)
        {
            if (nAssetType == (int)SewerAssetType.Mesh)
            {
                return await ReadMeshData(sAssetID, bZoom, bFlash);
            }
            Feature pFeature = await AssetModule.SelectAssetByID(nAssetType, sAssetID, bZoom, bFlash);
            if (pFeature == null) return false;
            string sLayerName = AssetService.GetInstance().AssetRegInfo.GetLayerName(nAssetType);
            return await ReadAssetData(nAssetType, sAssetID, pFeature, sLayerName);
        }
        /// <summary>
        /// Mesh IDs must parse to a positive integer; for example "0" or non-numeric text returns
        /// false without touching the map.
        /// </summary>
        public async Task<bool> ReadMeshData(string sAssetID, bool bZoom = false, bool bFlash = false)
        {
            if (MapView.Active == null) return false;
            int nID = StringHandling.Str2Int(sAssetID);
            if (nID <= 0) return false;
            // Uses the first feature layer named "Mesh" in the active map, searching nested group
            // layers as well.
            FeatureLayer pFeatureLayer = MapView.Active.Map.FindLayers("Mesh", true).OfType<FeatureLayer>().FirstOrDefault();
            if (pFeatureLayer == null) return false;
            Feature pFeature = await LayerWrapper.GetFeatureByID(pFeatureLayer, "MeshID", nID);
            if (pFeature == null) return false;
            if (bZoom) AssetModule.ZoomToGeometry(pFeature.GetShape());
            if (bFlash)
            {
                // Flashing runs on the ArcGIS Pro worker thread and is not awaited, so the
                // attribute read below starts at once.
                QueuedTask.Run(() =>
                {
                    MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
                });
            }
            return await ReadAssetData((int)SewerAssetType.Mesh, sAssetID, pFeature, "Mesh");
        }
        /// <summary>
        /// Fills every tab for one resolved feature. All grid and tab updates run inside
        /// Dispatcher.Invoke because the caller may be on a worker thread. The inspection and
        /// visibility flag are captured inside that block and used after it, since the pipe length
        /// must be awaited outside the synchronous dispatcher call. Any exception returns false
        /// with the tabs left as far as they got.
        /// </summary>
        public async Task<bool> ReadAssetData(int nAssetType, string sAssetID, Feature pFeature, string sLayerName)
        {
            try
            {
                m_bRead = true;
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                Inspection? pInspection = null;
                bool showConditionTab = false;
             
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                  
                    ReadAssetAttributes(pFeature, sLayerName);
                    // Water networks take their model grid from the water model; sewer networks
                    // from the SWMM model, except mesh cells, which get their own attribute
                    // reader. With no model loaded the model tab is hidden.
                    if (pRegInfo.IsWater())
                    {
                        WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                        if (pWaterModelInfo == null)
                        {
                            tabPageModel.PageVisible = false;
                        }
                        else
                        {
                            var pSel = m_assetDataService.GetNativeDigitalTwinPropertyGridSource(nAssetType, sAssetID, ModelWrapper.GetActiveTimeStep());
                            tabPageModel.PageVisible = (pSel != null);
                            propertyGridModel.SelectedObject = pSel;
                            if (pSel != null)
                            {
                                // An asset enters the ID history only when the model has data for
                                // it, so history entries stay re-readable through the model
                                // lookup.
                                AddIDHistory(true, nAssetType, sAssetID);
                            }
                        }
                    }
                    else
                    {
                        if (nAssetType == (int)SewerAssetType.Mesh)
                        {
                            ReadMeshAttributes(sAssetID, ModelWrapper.IsUSUnit());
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
                                var pSel = m_assetDataService.GetNativeDigitalTwinPropertyGridSource(nAssetType, sAssetID, ModelWrapper.GetActiveTimeStep());
                                tabPageModel.PageVisible = (pSel != null);
                                propertyGridModel.SelectedObject = pSel;
                                if (pSel != null)
                                {
                                    AddIDHistory(false, nAssetType, sAssetID);
                                }
                            }
                        }
                    }
                    // Only sewer pipes carry inspections. When none exists the condition grid is
                    // cleared now; when one exists, drawing waits for the pipe length below.
                    if (!pRegInfo.IsWater() && nAssetType == (int)SewerAssetType.Pipe)
                    {
                        pInspection = AssetService.GetInstance().GetInspectionByPipeID(sAssetID);
                        showConditionTab = pInspection != null;
                        if (pInspection == null) ReadAssetInspection(pInspection);
                    }
                    else
                    {
                        tabPageCondition.PageVisible = false;
                    }
                    // Risk results are shown only for the registry's active asset type; any other
                    // type hides the risk tab.
                    if(nAssetType == AssetService.GetInstance().AssetRegInfo.GetActiveAssetType())
                    {
                        List<string> pLOFItems = null;
                        List<string> pCOFItems = null;
                        RiskResult pRisk = AssetService.GetInstance().GetRiskResult(out pLOFItems, out pCOFItems, sAssetID);
                        ReadAssetRiskResult(pRisk,pCOFItems,pLOFItems);
                    }
                    else
                    {
                        tabPageRisk.PageVisible = false;
                    }
                });

                // The length lookup is awaited here, then the dispatcher is re-entered to show the
                // condition tab and draw the inspection with that length.
                if (!pRegInfo.IsWater() && nAssetType == (int)SewerAssetType.Pipe && pInspection != null)
                {
                    var pFaultViewPipe = await CreateHoloViewPipeInfoAsync(pFeature, pInspection, sAssetID);
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        tabPageCondition.PageVisible = showConditionTab;
                        ReadAssetInspection(pInspection, pFaultViewPipe);
                    });
                }

                return true;
            }
            catch (System.Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Moves or adds "Type: ID" to the top of the history combo. A positive index means the
        /// entry exists lower down, so it is removed and reinserted at 0. Index 0 means it is
        /// already on top and is left alone. Any other result inserts it as new. The list is capped
        /// at 50: with 50 entries, a new insert makes 51 and the one at index 50 is dropped.
        /// </summary>
        public void AddIDHistory(bool bIsWater, int nAssetType, string sID)
        {
            if (string.IsNullOrEmpty(sID)) return;
            m_bAddHistory = true;
            string sType = "";
            if(bIsWater)
            {
                // The numeric type is named through the water or sewer enum, so the same number
                // gives different labels depending on the network kind.
                sType = ((WaterAssetType)nAssetType).ToString();
            }
            else
            {
                sType = ((SewerAssetType)nAssetType).ToString();
            }
            string sSearch = sType + ": " + sID;
            int nIndex = WinControl.GetComboItemIndex(cmbID, sSearch);
            if (nIndex > 0)
            {
                cmbID.Items.RemoveAt(nIndex);
            }
            if (nIndex != 0)
            {
                cmbID.Items.Insert(0, sSearch);
            }
            if (cmbID.Items.Count > 50) cmbID.Items.RemoveAt(50);
            // Setting the index raises SelectedIndexChanged, which returns at once because
            // m_bAddHistory is still true.
            cmbID.SelectedIndex = 0;
            m_bAddHistory = false;
        }
        /// <summary>
        /// Re-reads an asset picked from the history. Index 0 is ignored because it is the asset
        /// already shown. The entry is split at the first colon, for example "Pipe: P12" into type
        /// "Pipe" and ID "P12", and the type name must be known to the registry.
        /// </summary>
        private void cmbID_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_bAddHistory) return;
            if (cmbID.SelectedIndex < 1) return;
            string sIDSearch = cmbID.Text;
            if (string.IsNullOrEmpty(sIDSearch)) return;
            if (sIDSearch.IndexOf(":") < 0) return;

            if (AssetService.GetInstance() == null) return;
            string sType = StringHandling.GetFirstToken(sIDSearch, ":");
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            int nType = pRegInfo.GetAssetType(sType);
            if (nType < 0) return;
            string sID = StringHandling.TrimFirstToken(sIDSearch, ":");
            if (string.IsNullOrEmpty(sID)) return;
            // Not awaited; the asset is flashed but not zoomed to.
            ReadAssetData(nType, sID, false, true);
        }

        /// <summary>
        /// On Enter, accepts either "Type: ID" or a bare ID. A bare ID, or text whose colon is the
        /// first character, is looked up in the loaded water or SWMM model to find its type.
        /// Nothing happens when no model is loaded or the ID is unknown.
        /// </summary>
        private void cmbID_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter) return;
            string sIDSearch = cmbID.Text;
            if (string.IsNullOrEmpty(sIDSearch)) return;
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (sIDSearch.IndexOf(":") > 0)
            {
                string sType = StringHandling.GetFirstToken(sIDSearch, ":");                
                int nType = pRegInfo.GetAssetType(sType);
                if (nType < 0) return;
                string sID = StringHandling.TrimFirstToken(sIDSearch, ":");
                if (string.IsNullOrEmpty(sID)) return;
                ReadAssetData(nType, sID, false, true);
            }
            else
            {
                string sID = sIDSearch.Trim();
                if (string.IsNullOrEmpty(sID)) return;
                int nType = -1;
                WaterModelInfo pWaterInfo = null;
                SWMMModelInfo pSWMMInfo = null;
                if (pRegInfo.IsWater())
                {
                    pWaterInfo = ModelService.GetInstance().ModelInfo;
                    if (pWaterInfo == null) return;
                    nType = pWaterInfo.GetAssetTypeByID(sID);
                }
                else
                {
                    pSWMMInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (pSWMMInfo == null) return;
                    nType = pSWMMInfo.GetAssetTypeByID(sID);
                }
                if (nType >= 0)
                {
                    ReadAssetData(nType, sID, false, true);
                }
            }
        }
        /// <summary>
        /// Draws an inspection without a pipe length, so the 3D view gets an empty pipe
        /// description.
        /// </summary>
        public void ReadAssetInspection(Inspection? pIsp, bool bActivateTab = false)
        {
            ReadAssetInspection(pIsp, null, bActivateTab);
        }

        /// <summary>
        /// The pipe ID comes from the inspection, then the passed ID, then an empty string. Length
        /// is taken from the first positive source: the registry's mapped length field,
        /// "SHAPE_Length", "SHAPE_LENGTH", then the polyline's own length. Feature access runs on
        /// the ArcGIS Pro worker thread. A null feature, a failure or no positive length leaves
        /// Length at 0.
        /// </summary>
        private async Task<FaultViewPipe> CreateHoloViewPipeInfoAsync(Feature pFeature, Inspection? pIsp, string pipeId = null)
        {
            var faultViewPipe = new FaultViewPipe
            {
                PipeID = pIsp?.PipeID ?? pipeId ?? string.Empty,
                Length = 0
            };

            if (pFeature == null)
            {
                return faultViewPipe;
            }

            try
            {
                var assetRegInfo = AssetService.GetInstance().AssetRegInfo;
                var mappingInfo = assetRegInfo?.GetPipeLayerMappingInfo();
                var lengthField = mappingInfo?.LengthField;
                var length = await QueuedTask.Run(() =>
                {
                    var lengthFromAttributes = GetFeatureLengthValue(pFeature, lengthField);
                    if (lengthFromAttributes > 0)
                    {
                        return lengthFromAttributes;
                    }

                    var shapeLength = GetFeatureLengthValue(pFeature, "SHAPE_Length");
                    if (shapeLength > 0)
                    {
                        return shapeLength;
                    }

                    shapeLength = GetFeatureLengthValue(pFeature, "SHAPE_LENGTH");
                    if (shapeLength > 0)
                    {
                        return shapeLength;
                    }

                    if (pFeature.GetShape() is Polyline pPolyline && pPolyline.Length > 0)
                    {
                        return pPolyline.Length;
                    }

                    return 0d;
                });

                if (length > 0)
                {
                    faultViewPipe.Length = length;
                }
            }
            catch
            {
            }

            return faultViewPipe;
        }

        /// <summary>
        /// Reads a field as text and parses it as a double. A missing, null, unparseable or
        /// non-positive value, or a field access that throws, returns 0; for example "12.5" gives
        /// 12.5 and "-3" gives 0.
        /// </summary>
        private static double GetFeatureLengthValue(Feature pFeature, string lengthField)
        {
            if (pFeature == null || string.IsNullOrWhiteSpace(lengthField))
            {
                return 0d;
            }

            try
            {
                var value = pFeature[lengthField];
                if (value != null && double.TryParse(Convert.ToString(value), out var parsedValue) && parsedValue > 0)
                {
                    return parsedValue;
                }
            }
            catch
            {
            }

            return 0d;
        }

        /// <summary>
        /// Builds a dynamic property object for the condition grid. Fixed ID and rating properties
        /// are added first. The remaining public inspection properties are added only if the field
        /// display list names them, using that list's category and caption. A null inspection
        /// clears and hides the tab instead.
        /// </summary>
        public void ReadAssetInspection(Inspection? pIsp, FaultViewPipe pFaultViewPipe, bool bActivateTab = false)
        {
            if (pIsp == null)
            {
                propertyGridCondition.SelectedObject = null;
                propertyGridCondition.Refresh();
                tabPageCondition.PageVisible = false;
                return;
            }
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            List<FieldDisplayInfo> pFields = null;
            // Registry field settings win; the inspection's default field list is used when the
            // registry or its pipe inspection fields are missing.
            if (pRegInfo == null || pRegInfo.PipeInspFldInfos == null) pFields = Inspection.GetDefaultFieldInfos();
            else pFields = pRegInfo.PipeInspFldInfos;

            CustomClass pCusClass = new CustomClass();
            string sCat = "(ID)";
            pCusClass.Add(new CustomProperty("InspectionID", "Inspection ID", sCat, pIsp.InspectionID, typeof(long), true, true));
            pCusClass.Add(new CustomProperty("PipeID", "Pipe ID", sCat, pIsp.PipeID, typeof(string), true, true));

            sCat = "Overall Ratings";
            pCusClass.Add(new CustomProperty("QuickScore", "Quick Score", sCat, pIsp.QuickScore, typeof(string), true, true));
            pCusClass.Add(new CustomProperty("PeakScore", "Peak Score", sCat, pIsp.PeakScore, typeof(double), true, true));
            pCusClass.Add(new CustomProperty("TotalScore", "Total Score", sCat, pIsp.TotalScore, typeof(double), true, true));
            pCusClass.Add(new CustomProperty("MeanScore", "Mean Score", sCat, pIsp.MeanScore, typeof(double), true, true));

            sCat = "Structural Ratings";
            pCusClass.Add(new CustomProperty("StructuralQuickScore", "Struct. Quick Score", sCat, pIsp.StructuralQuickScore, typeof(string), true, true));
            pCusClass.Add(new CustomProperty("StructuralPeakScore", "Struct. Peak Score", sCat, pIsp.StructuralPeakScore, typeof(double), true, true));
            pCusClass.Add(new CustomProperty("StructuralTotalScore", "Struct. Total Score", sCat, pIsp.StructuralTotalScore, typeof(double), true, true));
            pCusClass.Add(new CustomProperty("StructuralMeanScore", "Struct. Mean Score", sCat, pIsp.StructuralMeanScore, typeof(double), true, true));

            sCat = "O&M Ratings";
            pCusClass.Add(new CustomProperty("OMQuickScore", "O&M Quick Score", sCat, pIsp.OMQuickScore, typeof(string), true, true));
            pCusClass.Add(new CustomProperty("OMPeakScore", "O&M Peak Score", sCat, pIsp.OMPeakScore, typeof(double), true, true));
            pCusClass.Add(new CustomProperty("OMTotalScore", "O&M Total Score", sCat, pIsp.OMTotalScore, typeof(double), true, true));
            pCusClass.Add(new CustomProperty("OMMeanScore", "O&M Mean Score", sCat, pIsp.OMMeanScore, typeof(double), true, true));

            PropertyInfo[] pInfos = pIsp.GetType().GetProperties();
            for (int i = 0; i < pInfos.Length; i++)
            {
                PropertyInfo prop = pInfos[i];
                if (string.IsNullOrEmpty(prop.Name)) continue;
                // Skips properties already added above, so the fixed rating entries are not listed
                // twice.
                if (pCusClass.IsExisting(prop.Name)) continue;
                FieldDisplayInfo pFldInfo = pFields.FirstOrDefault(p => p.Name == prop.Name);
                if (pFldInfo == null) continue; //not displayed
                sCat = pFldInfo.Category;
                string sField = pFldInfo.Caption;
                // An empty caption falls back to the property name.
                if (string.IsNullOrEmpty(sField)) sField = prop.Name;
                pCusClass.Add(new CustomProperty(prop.Name, sField, sCat, prop.GetValue(pIsp), prop.PropertyType, true, true));
            }
            tabPageCondition.PageVisible = true;
            propertyGridCondition.SelectedObject = pCusClass;
            propertyGridCondition.Refresh();
            // Conditions are sorted before the 3D view is built from them.
            pIsp.SortConditions();
            // A null pipe description is replaced by an empty one so the drawing call always gets
            // an object.
            ServiceModule.DrawInspection(new HoloViewInfo(pIsp, pFaultViewPipe ?? new FaultViewPipe(), true, 0, pPlayView: false));
            if (bActivateTab) tab.SelectedTabPage = tabPageCondition;
        }
        /// <summary>
        /// Builds the risk grid. With per-item LOF names it lists a total and one entry per item,
        /// reading properties LOF1, LOF2 and so on by reflection, so the risk type needs one such
        /// property per name. Without names only the single total LOF is shown. The COF section
        /// appears only when COF names are given. A null result hides the tab.
        /// </summary>
        private void ReadAssetRiskResult(RiskResult? pRisk, List<string> pLOFItems, List<string> pCOFItems)
        {
            if (pRisk == null)
            {
                propertyGridRisk.SelectedObject = null;
                propertyGridRisk.Refresh();
                tabPageRisk.PageVisible = false;
                return;
            }
            CustomClass pCusClass = new CustomClass();
            string sCat = "(ID)";
            pCusClass.Add(new CustomProperty("AssetID", "Asset ID", sCat, pRisk.AssetId, typeof(string), true, true));

            sCat = "LOF";
            if(pLOFItems != null && pLOFItems.Count > 0)
            {
                pCusClass.Add(new CustomProperty("Total LOF", "Total LOF", sCat, pRisk.TotalLOF, typeof(double), true, true));
                for(int i = 0; i < pLOFItems.Count; i++)
                {
                    PropertyInfo prop = pRisk.GetType().GetProperty("LOF" + (i + 1).ToString());
                    pCusClass.Add(new CustomProperty("LOF" + i.ToString(), pLOFItems[i], sCat, prop.GetValue(pRisk), typeof(double), true, true));
                }
            }
            else
            {
                pCusClass.Add(new CustomProperty("Total LOF", "Total LOF", sCat, pRisk.LOF, typeof(double), true, true));
            }
            if(pCOFItems != null && pCOFItems.Count > 0)
            {
                sCat = "COF";
                pCusClass.Add(new CustomProperty("Total COF", "Total COF", sCat, pRisk.COF, typeof(double), true, true));
                for(int i = 0; i < pCOFItems.Count; i++)
                {
                    PropertyInfo prop = pRisk.GetType().GetProperty("COF" + (i + 1).ToString());
                    pCusClass.Add(new CustomProperty("COF" + i.ToString(), pCOFItems[i], sCat, prop.GetValue(pRisk), typeof(double), true, true));
                }
            }
            
            sCat = "Risk";
            pCusClass.Add(new CustomProperty("Risk", "Risk Score", sCat, pRisk.RiskScore, typeof(double), true, true));
            pCusClass.Add(new CustomProperty("LOFLevel", "LOF Level", sCat, pRisk.LOFLevel, typeof(COFLevel), true, true));
            pCusClass.Add(new CustomProperty("COFLevel", "COF Level", sCat, pRisk.COFLevel, typeof(COFLevel), true, true));
            // Risk level is shown as its text rather than as an enum-typed value.
            pCusClass.Add(new CustomProperty("RiskLevel", "Risk Level", sCat, pRisk.RiskLevel.ToString(), typeof(string), true, true));
            tabPageRisk.PageVisible = true;
            propertyGridRisk.SelectedObject = pCusClass;
            propertyGridRisk.Refresh();
        }
        /// <summary>
        /// Shows an options object in the model grid alone, hiding the other three tabs including
        /// General, which asset reads do not show again in the code here.
        /// </summary>
        public void ReadRunOptions(object pOption)
        {
            if (pOption == null) return;
            tabPageGeneral.PageVisible = false;
            tabPageModel.PageVisible = true;
            tabPageCondition.PageVisible = false;
            tabPageRisk.PageVisible = false;

            propertyGridModel.SelectedObject = pOption;
            propertyGridModel.Refresh();
        }
        /// <summary>
        /// Refreshes the model grid after a time step change. Network nodes, links and assets have
        /// their time step reset before the refresh; rain gauges only refresh. Mesh cells, shown as
        /// a custom property object, are rebuilt from their MeshID, which must hold a string.
        /// Returns early when the model tab is hidden or nothing is selected.
        /// </summary>
        public void UpdateTimeStep(int nTimeStep)
        {
            if (!tabPageModel.PageVisible) return;
            object pSel = GetActiveAsset();
            if (pSel == null) return;
            if (pSel is INode)
            {
                INode pNode = (INode)pSel;
                pNode.SetTimeStep(0);
                propertyGridModel.Refresh();
            }
            else if (pSel is ILink)
            {
                ILink pLink = (ILink)pSel;
                pLink.SetTimeStep(0);
                propertyGridModel.Refresh();
            }
            else if (pSel is IAsset)
            {
                IAsset pAsset = (IAsset)pSel;
                pAsset.SetTimeStep(0);
                propertyGridModel.Refresh();
            }
            else if (pSel is Raingage)
            {
                propertyGridModel.Refresh();
            }
            else if (pSel is CustomClass)
            {
                CustomClass pCusClass = (CustomClass)pSel;
                if (pCusClass.IsExisting("MeshID"))
                {
                    CustomProperty pID = pCusClass.GetProperty("MeshID");
                    if (pID != null && pID.Value != null)
                    {
                        string sID = (string)pID.Value;
                        propertyGridModel.SelectedObject = GetMeshProperties(sID, ModelWrapper.IsUSUnit());
                        propertyGridModel.Refresh();
                    }
                }
            }
        }
  
        private void btnSelect_Click(object sender, System.EventArgs e)
        {
            // Switches the map to the asset selection tool; the call is not awaited.
            FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetSelect");
        }

        private void mnuApplySelection_Click(object sender, EventArgs e)
        {
            ApplySelection();
        }
    }
}
