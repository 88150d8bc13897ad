/*
 * Runs a three-page wizard that turns meter or parcel features into junction demands in the water
 * model and reports the demand each category received. Init copies a DemandManagementInfo into the
 * controls; leaving the first page validates input, and leaving the category page saves the
 * controls back and runs allocation on a progress form's background worker. Service-area polygons
 * gather intersecting features onto one junction; otherwise each meter goes to a named junction,
 * or to a named or closest pipe whose demand is split between its end nodes. AddDemand performs
 * every addition. Allocation and demand clearing set m_bDirty, prompting a save on Finish or
 * close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading.Tasks;

using DevExpress.XtraWizard;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Repository;

using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;

using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.AssetModule;
using CyneTra.Application;

namespace CyneTra.ModelModule.DemandManagement
{
    public partial class frmDemandManagement : System.Windows.Forms.Form
    {
        /// <summary>
        /// Settings object shared by every stage. ReadData copies it into the controls, SaveData
        /// copies the controls back, and the allocation code reads only this object. Its
        /// DemandCategories list is bound directly to the category grid, so grid edits and the
        /// Load, Add and Delete buttons change it in place.
        /// </summary>
        private DemandManagementInfo m_pDemandMgrInfo;

        /// <summary>
        /// True while Init fills the controls. The layer combo handlers return early while it is
        /// set, so ReadData alone decides when each field list is rebuilt and no handler refills a
        /// list around ReadData's own calls.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Set after an allocation run or a demand clear. Finish and FormClosing prompt to save
        /// only when it is true, and both clear it after a Yes or No answer.
        /// </summary>
        private bool m_bDirty = false;

        /// <summary>
        /// Counts of selected junctions and pipes, read once in ReadData. They enable the two
        /// "selected only" check boxes and gate the flags SaveData stores, so a checked box with
        /// nothing selected is saved as false.
        /// </summary>
        private int m_nJunctionSelCount = 0;
        private int m_nPipeSelCount = 0;

        public frmDemandManagement()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the form is shown. Fills the controls from pDemandMgrInfo while
        /// m_bInit suppresses the layer-change handlers, then marks the form clean so that merely
        /// opening it never triggers a save prompt.
        /// </summary>
        public async Task<bool> Init(DemandManagementInfo pDemandMgrInfo)
        {
            m_bInit = true;
            m_pDemandMgrInfo = pDemandMgrInfo;

            // The combo item lists must exist before ReadData sets SelectedIndex values from the
            // saved settings.
            bool bOK = InitControls();
            if (!bOK) return false;

            bOK = await ReadData();

            m_bInit = false;
            m_bDirty = false;
            return true;
        }

        /// <summary>
        /// Item order defines the integer codes stored in AssignMethod (0 service areas, 1 closest
        /// pipes, 2 designated junctions, 3 designated pipes) and in AllocateMethod (0
        /// proportional, 1 even, 2 closest, 3 upstream, 4 downstream). CheckControlStatus and the
        /// allocation routines compare against these indexes, so reordering the items changes what
        /// saved settings mean.
        /// </summary>
        private bool InitControls()
        {
            cmbAssignMethod.Items.Clear();
            cmbAssignMethod.Items.Add("Service areas");
            cmbAssignMethod.Items.Add("Closest pipes");
            cmbAssignMethod.Items.Add("Designated junctions");
            cmbAssignMethod.Items.Add("Designated pipes");

            cmbAllocateMethod.Items.Clear();
            cmbAllocateMethod.Items.Add("Proportionally divided");
            cmbAllocateMethod.Items.Add("Evenly divided");
            cmbAllocateMethod.Items.Add("Closest junctions");
            cmbAllocateMethod.Items.Add("Upstream junctions");
            cmbAllocateMethod.Items.Add("Downstream junctions");
           
            // Each populate call may preselect a layer by name; ReadData later replaces that
            // choice with the saved layer name.
            PopulateMeterLayerCombo();
            PopulateParcelLayerCombo();
            PopulateDemandAreaLayerCombo();

            return true;
        }

        private async Task<bool> ReadData()
        {
            // Selection counts are read before the check boxes are set so their captions can show
            // how many items are selected. With nothing selected, the designer caption stays.
            m_nJunctionSelCount = (int)await AssetModule.AssetModule.GetSelectionCount(AssetIDType.Junction);
            if (m_nJunctionSelCount > 0)
            {
                chkApplyJunctionSelection.Text = "Apply to selected junctions only (" + m_nJunctionSelCount.ToString() + " selected).";
            }
            chkApplyJunctionSelection.Checked = m_pDemandMgrInfo.JunctionSelection;

            m_nPipeSelCount = (int)await AssetModule.AssetModule.GetSelectionCount(AssetIDType.Pipe);
            if (m_nPipeSelCount > 0)
            {
                chkApplyPipeSelection.Text = "Apply to selected pipes only (" + m_nPipeSelCount.ToString() + " selected).";
            }
            chkApplyPipeSelection.Checked = m_pDemandMgrInfo.PipeSelection;


            // DatasourceType 0 checks the meter option and 1 the parcel option; any other value
            // leaves both unchecked. Checking either option raises CheckedChanged, which runs
            // CheckControlStatus even while m_bInit is true.
            optMeter.Checked = (m_pDemandMgrInfo.DatasourceType == 0);
            optLanduse.Checked = (m_pDemandMgrInfo.DatasourceType == 1);

            // Setting SelectedIndex raises SelectedIndexChanged, which reruns CheckControlStatus
            // with the restored method.
            cmbAssignMethod.SelectedIndex = m_pDemandMgrInfo.AssignMethod;
            cmbAllocateMethod.SelectedIndex = m_pDemandMgrInfo.AllocateMethod;

            // The order matters in each layer group. The saved layer is selected first, then the
            // awaited Reset call rebuilds its field lists, and only then are the saved field names
            // selected, because before the rebuild they are not yet in the lists.
            WinControl.SelectComboItem(cmbMeterLayer, m_pDemandMgrInfo.MeterLayer);
            await ResetMeterLayerControls();
            WinControl.SelectComboItem(cmbMeterDemandFld, m_pDemandMgrInfo.MeterDemandField);
            WinControl.SelectComboItem(cmbMeterUsageTypeFld, m_pDemandMgrInfo.MeterUsageTypeField);
            WinControl.SelectComboItem(cmbMeterJunctionIDFld, m_pDemandMgrInfo.MeterJunctionIDField);
            WinControl.SelectComboItem(cmbMeterPipeIDFld, m_pDemandMgrInfo.MeterPipeIDField);

            WinControl.SelectComboItem(cmbParcelLayer, m_pDemandMgrInfo.ParcelLayer);
            await ResetParcelLayerControls();
            WinControl.SelectComboItem(cmbParcelDemandFld, m_pDemandMgrInfo.ParcelDemandField);
            WinControl.SelectComboItem(cmbParcelUsageTypeFld, m_pDemandMgrInfo.ParcelUsageTypeField);
            WinControl.SelectComboItem(cmbParcelJunctionIDFld, m_pDemandMgrInfo.ParcelJunctionIDField);

            WinControl.SelectComboItem(cmbDemandAreaLayer, m_pDemandMgrInfo.DemandAreaLayer);
            await ResetDemandAreaLayerControls();
            WinControl.SelectComboItem(cmbDemandAreaJunctionIDFld, m_pDemandMgrInfo.DemandAreaJunctionIDField);

            // Repository
            RepositoryItemComboBox patternEditor = new RepositoryItemComboBox();
            // Drop-down editor offering the model's pattern IDs. With no model loaded, or a model
            // with no patterns, it stays empty.
            patternEditor.Items.Clear();
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo != null)
            {
                if (pModelInfo.Patterns != null)
                {
                    foreach (CyneTra.Core.Water.Pattern pattern in pModelInfo.Patterns)
                    {
                        patternEditor.Items.Add(pattern.ID);
                    }
                }
            }
            // The editor is registered with the grid so it can be assigned to a column's
            // ColumnEdit below.
            grid.RepositoryItems.Add(patternEditor);

            // The list itself is bound, not a copy, so edits made in the grid land in
            // m_pDemandMgrInfo.DemandCategories. The column check guards the configuration for the
            // case where the binding produced no columns.
            grid.DataSource = m_pDemandMgrInfo.DemandCategories;
            if (gridViewDemandCategory.Columns != null && gridViewDemandCategory.Columns.Count > 0)
            {
                // The column at index 3 gets the pattern drop-down, so this depends on the
                // property order of DemandCategoryInfo. The other pattern columns and
                // AssignedDemand are hidden here; AssignedDemand is shown on the report page.
                gridViewDemandCategory.Columns[3].ColumnEdit = patternEditor;
                gridViewDemandCategory.Columns["Pattern2"].Visible = false;
                gridViewDemandCategory.Columns["Pattern3"].Visible = false;
                gridViewDemandCategory.Columns["Pattern4"].Visible = false;
                gridViewDemandCategory.Columns["AssignedDemand"].Visible = false;
            }

            gridViewDemandCategory.RefreshData();
            return true;
        }

        /// <summary>
        /// Recomputes enabled and visible state from the data source option and the assign method
        /// index. Meter and parcel controls share locations in the Demand data group, so the option
        /// decides which set is shown. The allocation method applies only to pipe-based assignment
        /// (1 and 3). The junction ID field and its buttons apply to 0 and 2, and the pipe ID field
        /// and its buttons to 1 and 3. The service-area group applies to parcels, or to meter
        /// assignment 0.
        /// </summary>
        private void CheckControlStatus()
        {
            lblAssignMethod.Enabled = optMeter.Checked;
            cmbAssignMethod.Enabled = optMeter.Checked;
            lblAllocateMethod.Enabled = optMeter.Checked && (cmbAssignMethod.SelectedIndex == 1 || cmbAssignMethod.SelectedIndex == 3);
            cmbAllocateMethod.Enabled = optMeter.Checked && (cmbAssignMethod.SelectedIndex == 1 || cmbAssignMethod.SelectedIndex == 3);

            cmbMeterLayer.Visible = optMeter.Checked;
            cmbMeterDemandFld.Visible = optMeter.Checked;
            cmbMeterUsageTypeFld.Visible = optMeter.Checked;
            lblDemandJunctionIDFld.Visible = optMeter.Checked && (cmbAssignMethod.SelectedIndex == 0 || cmbAssignMethod.SelectedIndex == 2);
            cmbMeterJunctionIDFld.Visible = optMeter.Checked && (cmbAssignMethod.SelectedIndex == 0 || cmbAssignMethod.SelectedIndex == 2);
            btnDrawMeterJunction.Visible = optMeter.Checked && (cmbAssignMethod.SelectedIndex == 0 || cmbAssignMethod.SelectedIndex == 2);
            btnJunctionClear.Visible = optMeter.Checked && (cmbAssignMethod.SelectedIndex == 0 || cmbAssignMethod.SelectedIndex == 2);
            lblPipeIDFld.Visible = (optMeter.Checked && (cmbAssignMethod.SelectedIndex == 1 || cmbAssignMethod.SelectedIndex == 3));
            cmbMeterPipeIDFld.Visible = (optMeter.Checked && (cmbAssignMethod.SelectedIndex == 1 || cmbAssignMethod.SelectedIndex == 3));
            btnDrawMeterPipe.Visible = (optMeter.Checked && (cmbAssignMethod.SelectedIndex == 1 || cmbAssignMethod.SelectedIndex == 3));
            btnPipeClear.Visible = (optMeter.Checked && (cmbAssignMethod.SelectedIndex == 1 || cmbAssignMethod.SelectedIndex == 3));

            cmbParcelLayer.Visible = optLanduse.Checked;
            cmbParcelDemandFld.Visible = optLanduse.Checked;
            cmbParcelUsageTypeFld.Visible = optLanduse.Checked;

            cmbDemandAreaLayer.Enabled = optLanduse.Checked || (optMeter.Checked && (cmbAssignMethod.SelectedIndex == 0));
            lblServiceJunctionIDFld.Enabled = optLanduse.Checked || (optMeter.Checked && (cmbAssignMethod.SelectedIndex == 0));
            cmbDemandAreaJunctionIDFld.Enabled = optLanduse.Checked || (optMeter.Checked && (cmbAssignMethod.SelectedIndex == 0));

            // This label is the only one shared between the two sources, so its text follows the
            // option.
            lblDataLayer.Text = optMeter.Checked ? "Meter layer" : "Parcel layer";

            // Each selection box needs a nonzero count, and the pipe box is also meter-only. For
            // meter data, the box that does not match the assign method is then disabled: method 3
            // leaves only the pipe box usable, and method 0 or 2 leaves only the junction box.
            chkApplyJunctionSelection.Enabled = (m_nJunctionSelCount > 0);
            chkApplyPipeSelection.Enabled = (optMeter.Checked && m_nPipeSelCount > 0);

            if (optMeter.Checked)
            {
                if (cmbAssignMethod.SelectedIndex == 1 || cmbAssignMethod.SelectedIndex == 3)
                    chkApplyJunctionSelection.Enabled = false;
                else
                    chkApplyPipeSelection.Enabled = false;
            }
        }

        /// <summary>
        /// Lists the active map's point feature layers after a blank first entry, which lets the
        /// user choose no layer. A point layer whose upper-cased name matches METER becomes the
        /// selection, and the last such layer wins. With no active map view the list is left as it
        /// was.
        /// </summary>
        private void PopulateMeterLayerCombo()
        {
            MapView activeMapView = MapView.Active;
            if (activeMapView == null)
                return;

            var Layers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

            cmbMeterLayer.Items.Clear();
            cmbMeterLayer.Items.Add("");
            foreach (var pLayer in Layers)
            {
                if (pLayer.ShapeType != ArcGIS.Core.CIM.esriGeometryType.esriGeometryPoint)
                    continue;

                cmbMeterLayer.Items.Add(pLayer.Name);
                if (pLayer.Name.ToUpper().IndexOf("METER") > 0)
                {
                    cmbMeterLayer.SelectedIndex = cmbMeterLayer.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Same pattern as the meter list but for polygon layers, preselecting names that match
        /// PARCEL or LANDUSE.
        /// </summary>
        private void PopulateParcelLayerCombo()
        {
            MapView activeMapView = MapView.Active;
            if (activeMapView == null)
                return;

            var Layers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

            cmbParcelLayer.Items.Clear();
            cmbParcelLayer.Items.Add("");
            foreach (var pLayer in Layers)
            {
                if (pLayer.ShapeType != ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolygon)
                    continue;

                cmbParcelLayer.Items.Add(pLayer.Name);
                if (pLayer.Name.ToUpper().IndexOf("PARCEL") > 0 || pLayer.Name.ToUpper().IndexOf("LANDUSE") > 0)
                {
                    cmbParcelLayer.SelectedIndex = cmbParcelLayer.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Also lists polygon layers, so the parcel and service-area lists offer the same
        /// candidates. Names matching DEMANDAREA or SERVICE are preselected.
        /// </summary>
        private void PopulateDemandAreaLayerCombo()
        {
            MapView activeMapView = MapView.Active;
            if (activeMapView == null)
                return;

            var Layers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

            cmbDemandAreaLayer.Items.Clear();
            cmbDemandAreaLayer.Items.Add("");
            foreach (var pLayer in Layers)
            {
                if (pLayer.ShapeType != ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolygon)
                    continue;


                cmbDemandAreaLayer.Items.Add(pLayer.Name);
                if (pLayer.Name.ToUpper().IndexOf("DEMANDAREA") > 0 || pLayer.Name.ToUpper().IndexOf("SERVICE") > 0)
                {
                    cmbDemandAreaLayer.SelectedIndex = cmbDemandAreaLayer.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Ignored during Init, where ReadData calls ResetMeterLayerControls itself before
        /// restoring the saved fields.
        /// </summary>
        private async void cmbMeterLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit)
                return;

            await ResetMeterLayerControls();
        }

        /// <summary>
        /// Rebuilds the four meter field lists from the layer named in cmbMeterLayer. The lists are
        /// cleared first, so a blank or unmatched layer name leaves them empty. Eligible fields
        /// exclude the exact names Shape and OBJECTID and any type at or after Date in FieldType,
        /// which leaves numeric and string fields. The ID lists take only string fields, the
        /// category list takes any eligible field, and the demand list takes Integer, Single and
        /// Double. All lists except the demand list start with a blank entry, which makes those
        /// fields optional.
        /// </summary>
        private async Task ResetMeterLayerControls()
        {
            cmbMeterDemandFld.Items.Clear();
            cmbMeterJunctionIDFld.Items.Clear();
            cmbMeterPipeIDFld.Items.Clear();
            cmbMeterUsageTypeFld.Items.Clear();

            string sLayer = cmbMeterLayer.Text;
            if (string.IsNullOrEmpty(sLayer))
                return;

            // FindLayers matches by layer name; when several layers share the name, the first
            // feature layer found is used.
            FeatureLayer pLayer = MapView.Active.Map.FindLayers(sLayer).OfType<FeatureLayer>().FirstOrDefault();
            if (pLayer == null)
                return;

            List<string> oAssetField = new List<string>();
            IReadOnlyList<ArcGIS.Core.Data.Field> oList = await LayerWrapper.GetFields(pLayer);

            cmbMeterJunctionIDFld.Items.Add("");
            cmbMeterPipeIDFld.Items.Add("");
            cmbMeterUsageTypeFld.Items.Add("");

            foreach (ArcGIS.Core.Data.Field fld in oList)
            {
                if (fld.Name != "Shape" && fld.Name != "OBJECTID" && fld.FieldType < FieldType.Date)
                {
                    if (fld.FieldType == FieldType.String)
                        cmbMeterJunctionIDFld.Items.Add(fld.Name);
                    if (fld.FieldType == FieldType.String)
                        cmbMeterPipeIDFld.Items.Add(fld.Name);

                    cmbMeterUsageTypeFld.Items.Add(fld.Name);

                    if (fld.FieldType == FieldType.Integer || fld.FieldType == FieldType.Single || fld.FieldType == FieldType.Double)
                        cmbMeterDemandFld.Items.Add(fld.Name);
                }
            }
        }

        private async void cmbDemandAreaLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit)
                return;

            await ResetDemandAreaLayerControls();
        }

        /// <summary>
        /// Rebuilds the service-area junction ID list from cmbDemandAreaLayer with the same field
        /// filter, but it accepts numeric fields as well as string fields.
        /// </summary>
        private async Task ResetDemandAreaLayerControls()
        {
            cmbDemandAreaJunctionIDFld.Items.Clear();


            string sLayer = cmbDemandAreaLayer.Text;
            if (string.IsNullOrEmpty(sLayer))
                return;

            FeatureLayer pLayer = MapView.Active.Map.FindLayers(sLayer).OfType<FeatureLayer>().FirstOrDefault();
            if (pLayer == null)
                return;

            List<string> oAssetField = new List<string>();
            IReadOnlyList<ArcGIS.Core.Data.Field> oList = await LayerWrapper.GetFields(pLayer);

            cmbDemandAreaJunctionIDFld.Items.Add("");

            foreach (ArcGIS.Core.Data.Field fld in oList)
            {
                if (fld.Name != "Shape" && fld.Name != "OBJECTID" && fld.FieldType < FieldType.Date)
                {
                    cmbDemandAreaJunctionIDFld.Items.Add(fld.Name);
                }
            }
        }

        private async void cmbParcelLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit)
                return;

            await ResetParcelLayerControls();
        }
        /// <summary>
        /// Rebuilds the parcel field lists. The junction ID and category lists take every eligible
        /// field after a blank entry; the demand list takes only Integer, Single and Double and has
        /// no blank entry. cmbParcelJunctionIDFld is hidden in the designer but is still filled and
        /// saved.
        /// </summary>
        private async Task ResetParcelLayerControls()
        {
            cmbParcelDemandFld.Items.Clear();
            cmbParcelJunctionIDFld.Items.Clear(); 
            cmbParcelUsageTypeFld.Items.Clear();

            string sLayer = cmbParcelLayer.Text;
            if (string.IsNullOrEmpty(sLayer))
                return;

            FeatureLayer pLayer = MapView.Active.Map.FindLayers(sLayer).OfType<FeatureLayer>().FirstOrDefault();
            if (pLayer == null)
                return;

            List<string> oAssetField = new List<string>();
            IReadOnlyList<ArcGIS.Core.Data.Field> oList = await LayerWrapper.GetFields(pLayer);

            cmbParcelJunctionIDFld.Items.Add("");
            cmbParcelUsageTypeFld.Items.Add("");

            foreach (ArcGIS.Core.Data.Field fld in oList)
            {
                if (fld.Name != "Shape" && fld.Name != "OBJECTID" && fld.FieldType < FieldType.Date)
                {
                    cmbParcelJunctionIDFld.Items.Add(fld.Name);
                    cmbParcelUsageTypeFld.Items.Add(fld.Name);
                    if (fld.FieldType == FieldType.Integer || fld.FieldType == FieldType.Single || fld.FieldType == FieldType.Double)
                        cmbParcelDemandFld.Items.Add(fld.Name);
                }
            }
        }

        /// <summary>
        /// Switching options raises CheckedChanged on both radio buttons, so CheckControlStatus
        /// runs once for the button being unchecked and once for the button being checked.
        /// </summary>
        private void optMeter_CheckedChanged(object sender, EventArgs e)
        {
            CheckControlStatus();
        }

        private void optLanduse_CheckedChanged(object sender, EventArgs e)
        {
            CheckControlStatus();
        }

        /// <summary>
        /// Fills the category grid from the distinct values of the chosen source's category field.
        /// The layer and field come from whichever option is checked, and the layer must be on the
        /// active map. A field with more than 50 distinct values is refused. Values already present
        /// by exact name are skipped, so repeated loads add only new names, each built from the
        /// value, the number 1 and an empty string. Existing categories are never removed here.
        /// </summary>
        private async void btnLoad_Click(object sender, EventArgs e)
        {
            string sLayer = "";
            string sField = "";
            if (optMeter.Checked)
            {
                sLayer = cmbMeterLayer.Text;
                sField = cmbMeterUsageTypeFld.Text;
            }
            else if (optLanduse.Checked)
            {
                sLayer = cmbParcelLayer.Text;
                sField = cmbParcelUsageTypeFld.Text;
            }

            // With neither option checked, sLayer stays empty and the method returns without a
            // message.
            if (string.IsNullOrWhiteSpace(sLayer))
            {
                if (optMeter.Checked)
                {
                    ServiceModule.ShowMsg("Please select a meter layer.", MessageCategory.Error);
                }
                else if (optLanduse.Checked)
                {
                    ServiceModule.ShowMsg("Please select a parcel layer.", MessageCategory.Error);
                }

                return;
            }

            if (string.IsNullOrWhiteSpace(sField))
            {
                ServiceModule.ShowMsg("Please select a demand category field.", MessageCategory.Error);
                return;
            }

            FeatureLayer pFeatLayer = MapView.Active.Map.FindLayers(sLayer).OfType<FeatureLayer>().FirstOrDefault();
            if (pFeatLayer == null)
                return;

            List<string> pList = await CyneTra.AssetModule.LayerWrapper.GetFieldValueList(pFeatLayer, sField);
            if (pList == null || pList.Count < 1)
            {
                ServiceModule.ShowMsg("The demand category field is empty.", MessageCategory.Error);
                return;
            }

            if (pList.Count > 50)
            {
                ServiceModule.ShowMsg("The demand category field has more than 50 unique values.", MessageCategory.Error);
                return;
            }

            // A new settings object may have no list yet, so one is created on first use.
            if (m_pDemandMgrInfo.DemandCategories == null)
            {
                m_pDemandMgrInfo.DemandCategories = new List<DemandCategoryInfo>();
            }

            foreach (string item in pList)
            {
                if (m_pDemandMgrInfo.DemandCategories.Any(p => p.CategoryName == item))
                    continue;

                m_pDemandMgrInfo.DemandCategories.Add(new DemandCategoryInfo(item, 1, ""));
            }

            gridViewDemandCategory.RefreshData();
        }

        /// <summary>
        /// Clears all categories only after an explicit Yes; No and Cancel both leave the list
        /// unchanged. Nothing happens when the list is null or empty.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            if (m_pDemandMgrInfo.DemandCategories != null && m_pDemandMgrInfo.DemandCategories.Count > 0)
            {
                DialogResult dResult = MessageBox.Show("Do you want to clear all demand categories?",
                    "Demand Management", MessageBoxButtons.YesNoCancel);
                if (dResult != System.Windows.Forms.DialogResult.Yes)
                    return;

                m_pDemandMgrInfo.DemandCategories.Clear();
                gridViewDemandCategory.RefreshData();
            }
        }

        /// <summary>
        /// Appends a category built by the parameterless constructor, for the user to fill in on
        /// the grid.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (m_pDemandMgrInfo.DemandCategories == null)
            {
                m_pDemandMgrInfo.DemandCategories = new List<DemandCategoryInfo>();
            }

            m_pDemandMgrInfo.DemandCategories.Add(new DemandCategoryInfo());
            gridViewDemandCategory.RefreshData();
        }

        /// <summary>
        /// Removes the focused row's object from the bound list after a Yes. A focused row that is
        /// not a DemandCategoryInfo is ignored.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (gridViewDemandCategory.GetFocusedRow() == null)
                return;

            var pCategoryInfo = gridViewDemandCategory.GetFocusedRow() as DemandCategoryInfo;
            if (pCategoryInfo == null)
                return;

            DialogResult dResult = MessageBox.Show("Do you want to delete the active demand category?",
                    "Demand Management", MessageBoxButtons.YesNoCancel);
            if (dResult != System.Windows.Forms.DialogResult.Yes)
                return;

            if (m_pDemandMgrInfo.DemandCategories != null)
            {
                m_pDemandMgrInfo.DemandCategories.Remove(pCategoryInfo);
                gridViewDemandCategory.RefreshData();
            }
        }

        private void cmbAssignMethod_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckControlStatus();
        }

        /// <summary>
        /// CheckControlStatus reads no allocation index, so this call only reapplies the same
        /// control state.
        /// </summary>
        private void cmbAllocateMethod_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckControlStatus();
        }

        /// <summary>
        /// Checks the first page before the wizard moves forward, using control text rather than
        /// saved settings. Meter data needs a layer and a demand field, plus a junction ID field
        /// for assign method 2 or a pipe ID field for method 3; methods 0 and 1 leave the meter ID
        /// fields optional. Parcel data needs only a layer, so its demand and category fields may
        /// be blank. Service areas are required for parcel data and for meter method 0. Shows one
        /// message for the first missing item and returns false.
        /// </summary>
        private bool ValidateInput()
        {
            if (optMeter.Checked)
            {
                if (string.IsNullOrEmpty(cmbMeterLayer.Text))
                {
                    MessageBox.Show("Please select a meter layer.", "Demand Management");
                    return false;
                }

                if (string.IsNullOrEmpty(cmbMeterDemandFld.Text))
                {
                    MessageBox.Show("Please select a demand field.", "Demand Management");
                    return false;
                }

                if (cmbAssignMethod.SelectedIndex == 2 && string.IsNullOrEmpty(cmbMeterJunctionIDFld.Text))
                {
                    MessageBox.Show("Please select a junction ID field of the meter layer.", "Demand Management");
                    return false;
                }

                if (cmbAssignMethod.SelectedIndex == 3 && string.IsNullOrEmpty(cmbMeterPipeIDFld.Text))
                {
                    MessageBox.Show("Please select a pipe ID field of the meter layer.", "Demand Management");
                    return false;
                }
            }
            else if (optLanduse.Checked)
            {
                if (string.IsNullOrEmpty(cmbParcelLayer.Text))
                {
                    MessageBox.Show("Please select a parcel layer.", "Demand Management");
                    return false;
                }
            }

            if (optLanduse.Checked || (optMeter.Checked && cmbAssignMethod.SelectedIndex == 0))
            {
                if (string.IsNullOrEmpty(cmbDemandAreaLayer.Text))
                {
                    MessageBox.Show("Please select a service area layer.", "Demand Management");
                    return false;
                }

                if (string.IsNullOrEmpty(cmbDemandAreaJunctionIDFld.Text))
                {
                    MessageBox.Show("Please select a junction ID field of the service area layer.", "Demand Management");
                    return false;
                }
            }


            return true;
        }

        /// <summary>
        /// Copies every control into m_pDemandMgrInfo, including the values of hidden controls, so
        /// switching the source later still restores them. DatasourceType becomes 2 when neither
        /// option is checked. The selection flags are stored as false when their count is zero,
        /// even if the box is checked. Always returns true.
        /// </summary>
        private bool SaveData()
        {
            if (optMeter.Checked)
            {
                m_pDemandMgrInfo.DatasourceType = 0;
            }
            else if (optLanduse.Checked)
            {
                m_pDemandMgrInfo.DatasourceType = 1;
            }
            else
            {
                m_pDemandMgrInfo.DatasourceType = 2;
            }

            m_pDemandMgrInfo.AssignMethod = cmbAssignMethod.SelectedIndex;
            m_pDemandMgrInfo.AllocateMethod = cmbAllocateMethod.SelectedIndex;
            m_pDemandMgrInfo.JunctionSelection = (chkApplyJunctionSelection.Checked && m_nJunctionSelCount > 0);
            m_pDemandMgrInfo.PipeSelection = (chkApplyPipeSelection.Checked && m_nPipeSelCount > 0);

            m_pDemandMgrInfo.MeterLayer = cmbMeterLayer.Text;
            m_pDemandMgrInfo.MeterDemandField = cmbMeterDemandFld.Text;
            m_pDemandMgrInfo.MeterUsageTypeField = cmbMeterUsageTypeFld.Text;
            m_pDemandMgrInfo.MeterJunctionIDField = cmbMeterJunctionIDFld.Text;
            m_pDemandMgrInfo.MeterPipeIDField = cmbMeterPipeIDFld.Text;

            m_pDemandMgrInfo.ParcelLayer = cmbParcelLayer.Text;
            m_pDemandMgrInfo.ParcelDemandField = cmbParcelDemandFld.Text;
            m_pDemandMgrInfo.ParcelUsageTypeField = cmbParcelUsageTypeFld.Text;
            m_pDemandMgrInfo.ParcelJunctionIDField = cmbParcelJunctionIDFld.Text;

            m_pDemandMgrInfo.DemandAreaLayer = cmbDemandAreaLayer.Text;
            m_pDemandMgrInfo.DemandAreaJunctionIDField = cmbDemandAreaJunctionIDFld.Text;

            return true;
        }

        /// <summary>
        /// Runs on Next from the category page. SaveData runs first because the worker reads only
        /// m_pDemandMgrInfo, not the controls. The status form's BackgroundWorker is wired to
        /// DoWorkAllocate before Init; then the status object is published on ModelService and the
        /// form is shown without blocking. The return value only reports that the run was started,
        /// so the wizard moves to the report page while allocation continues.
        /// </summary>
        private bool Allocate()
        {
            if (!SaveData())
                return false;

            // Demand Status
            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Demand Builder Status");
            frmCreateProgressStatus pfrmStatus = new frmCreateProgressStatus();
            pfrmStatus.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkAllocate);

            if (!pfrmStatus.Init(pStatusInfo))
                return false;

            var pModelService = CyneTra.Application.ModelService.GetInstance();
            pModelService.ProgressStatusInfo = pStatusInfo;
            pfrmStatus.Show();

            return true;
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. It hands the worker and its event args to the
        /// status object from frmCreateProgressStatus.GetInstance(), so the allocation loops can
        /// report progress and honour cancellation. It then polls the allocation task every 100 ms,
        /// pumping messages between polls, until the task finishes. Exceptions are shown as an
        /// error message, and ModelService's status reference is cleared afterwards whether the run
        /// succeeded, failed or threw.
        /// </summary>
        private void DoWorkAllocate(object sender, DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = worker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;
                string sMsg = "Allocating demands ...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMsg;
            }

            try
            {
                Task<bool> task = DoWorkAllocateDemand(frmCreateProgressStatus.GetInstance().StatusInfo);

                while (!task.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }

            var pModelService = CyneTra.Application.ModelService.GetInstance();
            pModelService.ProgressStatusInfo = null;
        }

        /// <summary>
        /// Re-validates the saved settings, resolves the layers and field indexes, resets the
        /// category totals and runs one of two routines. Field indexes stay at -1 when a field is
        /// optional and blank. A service-area layer is resolved only for parcel data or meter
        /// assign method 0, and its presence selects AllocateServiceAreaAsync; otherwise
        /// AllocateDemandLayerAsync handles meter methods 1, 2 and 3. m_bDirty is set whenever the
        /// end is reached, whether or not the run succeeded.
        /// </summary>
        private async Task<bool> DoWorkAllocateDemand(ProgressStatusInfo pStatusInfo = null)
        {
            string sLayer = "";
            string sField = "";
            string sDmdCatFld = "";

            // DatasourceType 2 matches neither branch, leaves sLayer empty and returns false below
            // without a message.
            if (m_pDemandMgrInfo.DatasourceType == 0)
            {
                sLayer = m_pDemandMgrInfo.MeterLayer;
                sField = m_pDemandMgrInfo.MeterDemandField;
                sDmdCatFld = m_pDemandMgrInfo.MeterUsageTypeField;
            }
            else if (m_pDemandMgrInfo.DatasourceType == 1)
            {
                sLayer = m_pDemandMgrInfo.ParcelLayer;
                sField = m_pDemandMgrInfo.ParcelDemandField;
                sDmdCatFld = m_pDemandMgrInfo.ParcelUsageTypeField;
            }

            if (string.IsNullOrWhiteSpace(sLayer))
            {
                if (m_pDemandMgrInfo.DatasourceType == 0)
                {
                    ServiceModule.ShowMsg("Please select a meter layer.", MessageCategory.Error);
                }
                else if (m_pDemandMgrInfo.DatasourceType == 1)
                {
                    ServiceModule.ShowMsg("Please select a parcel layer.", MessageCategory.Error);
                }

                return false;
            }

            // Parcel data may omit the demand field; meter data may not.
            if (m_pDemandMgrInfo.DatasourceType == 0 && string.IsNullOrWhiteSpace(sField))
            {
                ServiceModule.ShowMsg("Please select a demand field.", MessageCategory.Error);
                return false;
            }

            FeatureLayer pServiceAreaLayer = null;
            int nServiceAreaJunctionIDFld = -1;
            if (m_pDemandMgrInfo.DatasourceType == 1 || (m_pDemandMgrInfo.DatasourceType == 0 && m_pDemandMgrInfo.AssignMethod == 0)) // parcel
            {
                if (string.IsNullOrWhiteSpace(m_pDemandMgrInfo.DemandAreaLayer))
                {
                    ServiceModule.ShowMsg("Please select a service area layer.", MessageCategory.Error);
                    return false;
                }

                if (string.IsNullOrWhiteSpace(m_pDemandMgrInfo.DemandAreaJunctionIDField))
                {
                    ServiceModule.ShowMsg("Please select a junction ID layer.", MessageCategory.Error);
                    return false;
                }

                pServiceAreaLayer = MapView.Active.Map.FindLayers(m_pDemandMgrInfo.DemandAreaLayer).OfType<FeatureLayer>().FirstOrDefault();
                if (pServiceAreaLayer == null)
                {
                    ServiceModule.ShowMsg("Could not find the service area layer.", MessageCategory.Error);
                    return false;
                }
                // A negative index is treated as a missing field.
                nServiceAreaJunctionIDFld = await LayerWrapper.FindFieldAsync(pServiceAreaLayer, m_pDemandMgrInfo.DemandAreaJunctionIDField);
                if (nServiceAreaJunctionIDFld < 0)
                {
                    ServiceModule.ShowMsg("Could not find junction ID field '" + m_pDemandMgrInfo.DemandAreaJunctionIDField + "'.", 
                        MessageCategory.Error);
                    return false;
                }

            }

            FeatureLayer pDemandLayer = MapView.Active.Map.FindLayers(sLayer).OfType<FeatureLayer>().FirstOrDefault();
            if (pDemandLayer == null )
            {
                ServiceModule.ShowMsg("Could not find the demand layer.", MessageCategory.Error);
                return false;
            }
            int nDemandFld = -1;

            // For parcels without a demand field, nDemandFld stays -1, which makes
            // AllocateServiceAreaAsync use the intersected area as the demand.
            if (m_pDemandMgrInfo.DatasourceType == 1 && string.IsNullOrEmpty(sField))
            {
            }
            else
            {
                nDemandFld = await LayerWrapper.FindFieldAsync(pDemandLayer, sField);
                if (nDemandFld < 0)
                {
                    ServiceModule.ShowMsg("Could not find demand field '" + sField + "'.", MessageCategory.Error);
                    return false;
                }
            }

            // The category field is optional. With -1, every feature falls into the default
            // category in AddDemand.
            int nDemandCatFld = -1;
            if (!string.IsNullOrEmpty(sDmdCatFld)) 
            {
                nDemandCatFld = await LayerWrapper.FindFieldAsync(pDemandLayer, sDmdCatFld);
                if (nDemandCatFld < 0)
                {
                    ServiceModule.ShowMsg("Could not find demand category field '" + sDmdCatFld + "'.", MessageCategory.Error);
                    return false;
                }
            }

            int nDemandJunctionIDFld = -1;
            int nDemandPipeIDFld = -1;
            // Meter ID field indexes are resolved only for the assign methods that use them: the
            // junction field for 0 and 2, the pipe field for 1 and 3. For method 0 the junction
            // field is only a write-back target; for method 2 it is where the junction comes from.
            if (m_pDemandMgrInfo.DatasourceType == 0)
            {
                if (m_pDemandMgrInfo.AssignMethod == 0 || m_pDemandMgrInfo.AssignMethod == 2)
                {
                    if (!string.IsNullOrEmpty(m_pDemandMgrInfo.MeterJunctionIDField))
                    {
                        nDemandJunctionIDFld = await LayerWrapper.FindFieldAsync(pDemandLayer, m_pDemandMgrInfo.MeterJunctionIDField);
                        if (nDemandJunctionIDFld < 0)
                        {
                            ServiceModule.ShowMsg("Could not find junction ID field '" + m_pDemandMgrInfo.MeterJunctionIDField + "'.", MessageCategory.Error);
                            return false;
                        }
                    }
                }
                else if (m_pDemandMgrInfo.AssignMethod == 1 || m_pDemandMgrInfo.AssignMethod == 3)
                {
                    if (!string.IsNullOrEmpty(m_pDemandMgrInfo.MeterPipeIDField))
                    {
                        nDemandPipeIDFld = await LayerWrapper.FindFieldAsync(pDemandLayer, m_pDemandMgrInfo.MeterPipeIDField);
                        if (nDemandPipeIDFld < 0)
                        {
                            ServiceModule.ShowMsg("Could not find pipe ID field '" + m_pDemandMgrInfo.MeterPipeIDField + "'.", MessageCategory.Error);
                            return false;
                        }
                    }
                }
            }

            var pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin is not defined.", MessageCategory.Error);
                return false;
            }
            if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("There are no junction records in the digital twin.", MessageCategory.Error);
                return false;
            }

            // Only the category totals are zeroed. Junction demands are increased with +=, so
            // values from an earlier run remain on the junctions unless they are cleared with the
            // Clear demand data button.
            this.ResetDemandResults();
            bool bResult = false;
            if (pServiceAreaLayer != null)
            {
                bResult = await this.AllocateServiceAreaAsync(pModelInfo, pServiceAreaLayer, pDemandLayer, nServiceAreaJunctionIDFld, nDemandFld, nDemandCatFld, nDemandJunctionIDFld,
                    pStatusInfo);
            }
            else if (pDemandLayer != null)
            {
                bResult = await this.AllocateDemandLayerAsync(pModelInfo, pDemandLayer, nDemandFld, nDemandCatFld, nDemandJunctionIDFld, nDemandPipeIDFld, m_pDemandMgrInfo.SearchDistance,
                    pStatusInfo);
            }

            if (bResult)
            {
                // ReportDemandResults updates WinForms grids and labels, so it is marshalled onto
                // the application's UI thread instead of running on the worker thread.
                System.Windows.Application.Current.Dispatcher.Invoke(() => {
                    this.ReportDemandResults();
                });
            }

            m_bDirty = true;
            return bResult;
        }

        /// <summary>
        /// Zeroes AssignedDemand on the default category and on each listed category, so the report
        /// reflects this run alone.
        /// </summary>
        private void ResetDemandResults()
        {
            if (m_pDemandMgrInfo.DefaultDemandCategory != null)
            {
                m_pDemandMgrInfo.DefaultDemandCategory.AssignedDemand = 0;
            }

            if (m_pDemandMgrInfo.DemandCategories != null && m_pDemandMgrInfo.DemandCategories.Count > 0)
            {
                foreach (DemandCategoryInfo p in m_pDemandMgrInfo.DemandCategories)
                {
                    p.AssignedDemand = 0;
                }
            }
        }

        /// <summary>
        /// Builds the report rows, with the default category first and then each listed category,
        /// and binds them to gridReport. AssignedDemand and the total label use N formatting with
        /// the registry's FlowPrecision as the number of decimals; with precision 2, 1234.567
        /// renders as 1,234.57. Nothing is shown when no asset registry is loaded.
        /// </summary>
        private void ReportDemandResults()
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            List<DemandCategoryInfo> pList = new List<DemandCategoryInfo>();
            if (m_pDemandMgrInfo.DefaultDemandCategory != null)
            {
                pList.Add(m_pDemandMgrInfo.DefaultDemandCategory);
            }

            if (m_pDemandMgrInfo.DemandCategories != null && m_pDemandMgrInfo.DemandCategories.Count > 0)
            {
                foreach (DemandCategoryInfo p in m_pDemandMgrInfo.DemandCategories)
                {
                    pList.Add(p);
                }
            }

            gridReport.DataSource = pList;
            gridViewReport.RefreshData();

            gridViewReport.Columns["Pattern2"].Visible = false;
            gridViewReport.Columns["Pattern3"].Visible = false;
            gridViewReport.Columns["Pattern4"].Visible = false;

            gridViewReport.Columns["AssignedDemand"].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            gridViewReport.Columns["AssignedDemand"].DisplayFormat.FormatString = "n" + pRegInfo.FlowPrecision.ToString();


            lblTotalDemand.Text = "Total demand: 0";
            if (pList.Count > 0)
            {
                double rTotal = pList.Sum(s => s.AssignedDemand);
                lblTotalDemand.Text = "Total demand: " + string.Format("{0:N" + pRegInfo.FlowPrecision.ToString() + "}", rTotal);
            }
        }

        /// <summary>
        /// Service-area allocation. Areas come from the layer's selection when it has selected
        /// features, and otherwise from the whole layer. An area is used only if its junction ID
        /// exists in the model, and, when the junction filter is on, only if that ID is in the
        /// selected set. Every demand feature intersecting a used area adds demand to that area's
        /// junction through AddDemand.
        /// </summary>
        private async Task<bool> AllocateServiceAreaAsync(WaterModelInfo pModelInfo, 
            FeatureLayer pServiceAreaLayer, FeatureLayer pDemandLayer, 
            int nServiceAreaJunctionIDFld,  int nDemandFld, int nDemandCatFld, int nDemandJunctionIDFld,
            ProgressStatusInfo pStatusInfo = null )
        {
            if (nServiceAreaJunctionIDFld < 0)
                return false;
            
            int nTotal = 0;
            RowCursor pAssetCursor = null;
            // Geodatabase access in ArcGIS Pro must run on the QueuedTask thread, so the selection
            // count and the cursor are obtained inside QueuedTask.Run.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () => {
                ArcGIS.Core.Data.Selection pSelection = pServiceAreaLayer.GetSelection();
                if (pSelection != null)
                    nTotal = (int)pSelection.GetCount();

                if (nTotal > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
            }, TaskCreationOptions.None);

            // With no selected features, or no selection object, the method falls back to all
            // features and takes the total from GetCount.
            if (pAssetCursor == null)
            {
                long lTotal = await LayerWrapper.GetCount(pServiceAreaLayer);
                nTotal = (int)lTotal;
                
                pAssetCursor = await LayerWrapper.Search(pServiceAreaLayer);
            }

            if (pAssetCursor == null || nTotal < 1)
                return false;

            int nTotalRec = nTotal;
            // Adds one percent of headroom to the progress denominator. For example, 250 records
            // give 252, so the last record reports 100*249/252 = 98 and the bar does not reach 100
            // inside the loop.
            nTotal = nTotal + (nTotal / 100);

            if (pStatusInfo != null)
            {
                pStatusInfo.NumberToCompute = nTotal;
                pStatusInfo.Message = "Allocating " + nTotalRec.ToString() + " service areas...";
            }
            int nCounter = 0;

            var pJunctionDict = pModelInfo.GetJunctionDictionary();

            HashSet<string> pSelJunctionSet = null;
            bool bApplyJunctionSel = m_pDemandMgrInfo.JunctionSelection;
            if (bApplyJunctionSel)
            {
                // ID set used to filter area junctions when JunctionSelection is on; a null set
                // makes every area be skipped.
                pSelJunctionSet = await ModelWrapper.GetSelectionIDSetAsync(0);
            }

            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () => {
                while (pAssetCursor.MoveNext())
                {
                    if (pStatusInfo != null)
                    {
                        // Cancellation sets Cancel on the worker's event args and stops the loop;
                        // demand added up to that point stays on the junctions.
                        if (pStatusInfo.Worker.CancellationPending == true)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return;
                        }

                        // Progress is reported only when the integer percentage rises, which
                        // limits ReportProgress to about one call per percent.
                        int percentComplete = (100 * nCounter / nTotal);
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }

                        nCounter++;
                    }
                    var pRow = pAssetCursor.Current;
                    string sJunctionID = StringHandling.DBObj2Str(pRow[nServiceAreaJunctionIDFld]);
                    if (string.IsNullOrEmpty(sJunctionID))
                        continue;


                    if (bApplyJunctionSel)
                    {
                        if (pSelJunctionSet == null)
                        {
                            continue;
                        }
                        else if (!pSelJunctionSet.Contains(sJunctionID))
                        {
                            continue;
                        }
                    }

                    // Area junction IDs that are not in the model's junction dictionary are
                    // skipped without a message.
                    if (!pJunctionDict.ContainsKey(sJunctionID))
                        continue;

                    Junction pJunction = pJunctionDict[sJunctionID];
                    if (pJunction == null)
                        continue;

                    ArcGIS.Core.Data.Feature pAreaFeature = (ArcGIS.Core.Data.Feature)pRow;
                    ArcGIS.Core.Geometry.Geometry pGeo = pAreaFeature.GetShape();

                    RowCursor pDemandCursor = await LayerWrapper.Search(pDemandLayer, pGeo, SpatialRelationship.Intersects, "");
                    if (pDemandCursor == null)
                        continue;

                    while (pDemandCursor.MoveNext())
                    {
                        var pDmdRow = pDemandCursor.Current;
                        double rDemand = 0;
                        string sCatName = "";

                        // Meter rows contribute their demand field value; zero and negative values
                        // are skipped.
                        if (m_pDemandMgrInfo.DatasourceType == 0)
                        {
                            rDemand = StringHandling.DBObj2Dbl(pDmdRow[nDemandFld]);
                            if (rDemand <= 0)
                                continue;
                        }
                        else if (m_pDemandMgrInfo.DatasourceType == 1)
                        {
                            // Parcel rows contribute by overlap. With a demand field, the parcel's
                            // value is scaled by overlap area over parcel area: value 100, parcel
                            // area 1000 and overlap 250 give 25. Without a demand field, the
                            // overlap area itself is the demand. Geometry exceptions and empty or
                            // zero-area overlaps skip the parcel.
                            ArcGIS.Core.Data.Feature pDemandFeature = (ArcGIS.Core.Data.Feature)pDmdRow;
                            ArcGIS.Core.Geometry.Geometry pDmdGeo = pDemandFeature.GetShape();

                            double rArea = 0;
                            try
                            {
                                ArcGIS.Core.Geometry.Geometry pIntersectedGeo = ArcGIS.Core.Geometry.GeometryEngine.Instance.Intersection(pGeo, pDmdGeo);
                                if (pIntersectedGeo == null)
                                    continue;

                                rArea = ArcGIS.Core.Geometry.GeometryEngine.Instance.Area(pIntersectedGeo);
                            }
                            catch 
                            {
                                continue;
                            }

                            if (rArea <= 0)
                                continue;

                            if (nDemandFld > 0)
                            {
                                double rDmdArea = ArcGIS.Core.Geometry.GeometryEngine.Instance.Area(pDmdGeo);
                                if (rDmdArea <= 0)
                                    continue;

                                
                                rDemand = (float)StringHandling.DBObj2Dbl(pDmdRow[nDemandFld]);
                                rDemand = rDemand * rArea / rDmdArea;
                            }
                            else
                            {
                                rDemand = rArea;
                            }
                        }

                        if (nDemandCatFld > -1)
                            sCatName = StringHandling.DBObj2Str(pDmdRow[nDemandCatFld]);

                        // The category name comes from the demand feature, not from the area.
                        AddDemand(pJunction, (float)rDemand, sCatName);

                        // For meters with a junction ID field chosen, the area's junction ID is
                        // written into that meter row and stored, linking the meter to the
                        // junction of its area.
                        if (m_pDemandMgrInfo.DatasourceType == 0 && nDemandJunctionIDFld > -1)
                        {
                            pDmdRow[nDemandJunctionIDFld] = sJunctionID;
                            pDmdRow.Store();
                        }
                    }

                }
            }, TaskCreationOptions.None);

            return true;
        }

        /// <summary>
        /// Per-feature allocation for meter data with assign methods 1, 2 and 3. Features come from
        /// the demand layer's selection if it has any, and otherwise from the whole layer. Method 2
        /// adds each meter's demand to the junction named in its junction ID field. Methods 1 and 3
        /// find a pipe, either the closest one within rDistance or the one named in the meter's
        /// pipe ID field, and split the demand between its end junctions according to
        /// AllocateMethod. The caller passes SearchDistance from the settings as rDistance.
        /// </summary>
        private async Task<bool> AllocateDemandLayerAsync(WaterModelInfo pModelInfo,
            FeatureLayer pDemandLayer, int nDemandFld, int nDemandCatFld, int nDemandJunctionIDFld, int nDemandPipeIDFld,
            double rDistance = 500, ProgressStatusInfo pStatusInfo = null)
        {
            if (nDemandFld < 0)
                return false;

            // The pipe layer and its ID field come from the asset registry mapping; the field
            // index is needed to read pipe IDs in the closest-pipe search.
            FeatureLayer pPipeLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pPipeLayer == null)
            {
                ServiceModule.ShowMsg("Could not found the pipe layer.", MessageCategory.Error);
                return false;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            string sPipeIDFld = pRegInfo.GetPipeLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sPipeIDFld))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Error);
                return false;
            }

            int nAssetIDFld = -1;

            nAssetIDFld  = await LayerWrapper.FindFieldAsync(pPipeLayer, sPipeIDFld);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate pipe ID field.", MessageCategory.Error);
                return false;
            }

            RowCursor pAssetCursor = null;
            int nTotal = 0;
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () => {
                ArcGIS.Core.Data.Selection pSelection = pDemandLayer.GetSelection();
                if (pSelection != null)
                    nTotal = (int)pSelection.GetCount();

                if (nTotal > 0)
                {
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }
            }, TaskCreationOptions.None);

            if (pAssetCursor == null)
            {
                long lTotal = await LayerWrapper.GetCount(pDemandLayer);
                nTotal = (int)lTotal;
                pAssetCursor = await LayerWrapper.Search(pDemandLayer);
            }

            if (pAssetCursor == null || nTotal < 1)
                return false;

            int nTotalDmdRec = nTotal;
            nTotal = nTotal + (nTotal / 100);

            if (pStatusInfo != null)
            {
                pStatusInfo.NumberToCompute = nTotal;
                pStatusInfo.Message = "Allocating " + nTotalDmdRec.ToString() + " demand records...";
            }
            int nCounter = 0;

            var pJunctionDict = pModelInfo.GetJunctionDictionary();
            var pPipeDict = pModelInfo.GetPipeDictionary(false);

            HashSet<string> pSelPipeIDSet = null;
            HashSet<string> pSelJunctionIDSet = null;
            bool bApplyJunctionSel =  m_pDemandMgrInfo.JunctionSelection;
            bool bApplyPipeSel = m_pDemandMgrInfo.PipeSelection;
            // Selection ID sets are loaded once, before the loop. Where a filter is on and its set
            // is null, every feature that depends on it is skipped.
            if (bApplyJunctionSel) 
                pSelJunctionIDSet = await ModelWrapper.GetSelectionIDSetAsync(0);
            if (bApplyPipeSel)
            {
                pSelPipeIDSet = await ModelWrapper.GetSelectionIDSetAsync(5);
            }

            ArcGIS.Core.Data.Selection pPipeSelection = null;
            // With the pipe filter on, the closest-pipe search runs against the pipe layer's
            // current selection instead of the whole layer.
            if (bApplyPipeSel)
            {
                pPipeSelection = await LayerWrapper.GetSelection(pPipeLayer);
            }

            // Object ID and pipe ID of each meter matched by the closest-pipe search, written back
            // to the meter layer after the loop.
            List<(long ObjID, string PipeID)> pMeterPipeList = new List<(long, string)>();

            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () => {
                while (pAssetCursor.MoveNext())
                {
                    if (pStatusInfo != null)
                    {
                        if (pStatusInfo.Worker.CancellationPending == true)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return;
                        }

                        int percentComplete = (100 * nCounter / nTotal);
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }

                        nCounter++;
                    }

                    var pRow = pAssetCursor.Current;
                    double rDemand = 0;

                    // Demand must be positive; rows with zero or negative values are skipped
                    // before any lookup.
                    rDemand = StringHandling.DBObj2Dbl(pRow[nDemandFld]);
                    if (rDemand <= 0)
                        continue;

                    string sCatName = "";
                    if (nDemandCatFld > -1)
                        sCatName = StringHandling.DBObj2Str(pRow[nDemandCatFld]);

                    // Designated junction: the junction filter is applied before the empty check,
                    // so with the filter on a blank ID is also skipped. ValidateInput requires the
                    // junction ID field for this method, so nDemandJunctionIDFld has been
                    // resolved.
                    if (m_pDemandMgrInfo.AssignMethod == 2) // junction
                    {
                        string sJunctionID = StringHandling.DBObj2Str(pRow[nDemandJunctionIDFld]);
                        if (bApplyJunctionSel && (pSelJunctionIDSet == null || !pSelJunctionIDSet.Contains(sJunctionID)))
                            continue;
                        if (string.IsNullOrEmpty(sJunctionID))
                            continue;

                        if (!pJunctionDict.ContainsKey(sJunctionID))
                            continue;

                        Junction pJunction = pJunctionDict[sJunctionID];
                        if (pJunction == null)
                            continue;

                        AddDemand(pJunction, (float)rDemand, sCatName);
                        continue;
                    }
                    else // pipe (3) or closest pipe (1)
                    {

                        ArcGIS.Core.Data.Feature pPipeFeature = null;

                        string sPipeID = "";
                        // The meter's shape is needed for the distance calculations below, even
                        // when the pipe comes from an ID field.
                        ArcGIS.Core.Geometry.Geometry pSelGeo = ((ArcGIS.Core.Data.Feature)pRow).GetShape();
                        if (pSelGeo == null)
                            continue;
                        // Designated pipe: the pipe ID comes from the meter row and is checked
                        // against the selected pipe ID set when PipeSelection is on.
                        if (m_pDemandMgrInfo.AssignMethod == 3)
                        {
                            sPipeID = StringHandling.DBObj2Str(pRow[nDemandPipeIDFld]);
                            if (bApplyPipeSel)
                            {
                                if (pSelPipeIDSet == null)
                                {
                                    continue;
                                }
                                else if (!pSelPipeIDSet.Contains(sPipeID))
                                {
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // Closest pipe: the search is limited to rDistance, within the
                            // selected pipes when filtering and otherwise over the whole pipe
                            // layer; a meter with no pipe in range is skipped. This branch filters
                            // by the pipe layer's map selection, while method 3 filters by the ID
                            // set.
                            if (bApplyPipeSel)
                            {
                                if (pPipeSelection == null)
                                {
                                    continue;
                                }

                                sPipeID = await LayerWrapper.GetClosestIDAsync(pSelGeo, pPipeSelection, nAssetIDFld, rDistance);
                            }
                            else
                                sPipeID = await LayerWrapper.GetClosestIDAsync(pSelGeo, pPipeLayer, nAssetIDFld, rDistance);

                            if (string.IsNullOrEmpty(sPipeID))
                            {
                                continue;
                            }

                            pMeterPipeList.Add( (pRow.GetObjectID(), sPipeID));
                        }

                        if (string.IsNullOrEmpty(sPipeID))
                            continue;

                        // The pipe must exist in the model. Its FromNodeId and ToNodeId name the
                        // junctions that receive the demand, and a pipe with neither is skipped.
                        if (!pPipeDict.ContainsKey(sPipeID))
                            continue;

                        Pipe pPipe = pPipeDict[sPipeID];
                        if (pPipe == null)
                            continue;

                        string sFromID = pPipe.FromNodeId;
                        string sToID = pPipe.ToNodeId;

                        if (string.IsNullOrEmpty(sFromID) && string.IsNullOrEmpty(sToID))
                            continue;

                        // Evenly: each end junction present in the model receives half, so demand
                        // 8 gives 4 to each end. An end that is blank or not in the junction
                        // dictionary receives no share.
                        if (m_pDemandMgrInfo.AllocateMethod == 1) // evenly
                        {
                            if (!string.IsNullOrEmpty(sFromID))
                            {
                                if (pJunctionDict.ContainsKey(sFromID))
                                {
                                    Junction pFromJunction = pJunctionDict[sFromID];
                                    if (pFromJunction != null)
                                    {
                                        AddDemand(pFromJunction, (float)rDemand / 2, sCatName);
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(sToID))
                            {
                                if (pJunctionDict.ContainsKey(sToID))
                                {
                                    Junction pToJunction = pJunctionDict[sToID];
                                    if (pToJunction != null)
                                    {
                                        AddDemand(pToJunction, (float)rDemand / 2, sCatName);
                                    }
                                }
                            }
                        }
                        else if (m_pDemandMgrInfo.AllocateMethod == 3) // upstreams
                        {
                            // Upstream (3): the whole demand goes to the from-node junction, and
                            // nothing is added when that junction is absent.
                            if (!string.IsNullOrEmpty(sFromID))
                            {
                                if (pJunctionDict.ContainsKey(sFromID))
                                {
                                    Junction pFromJunction = pJunctionDict[sFromID];
                                    if (pFromJunction != null)
                                    {
                                        AddDemand(pFromJunction, (float)rDemand, sCatName);
                                    }
                                }
                            }
                        }
                        else if (m_pDemandMgrInfo.AllocateMethod == 4) 
                        {
                            // Downstream (4): the whole demand goes to the to-node junction, and
                            // nothing is added when that junction is absent.
                            if (!string.IsNullOrEmpty(sToID))
                            {
                                if (pJunctionDict.ContainsKey(sToID))
                                {
                                    Junction pToJunction = pJunctionDict[sToID];
                                    if (pToJunction != null)
                                    {
                                        AddDemand(pToJunction, (float)rDemand, sCatName);
                                    }
                                }
                            }
                        }
                        else // proportionally (0), closests (2)
                        {
                            // Proportional (0) and closest (2) both measure the distance from each
                            // end junction's X,Y point to the meter geometry; an end junction that
                            // is absent keeps a distance of 0.
                            double rDistFrom = 0;
                            double rDistTo = 0;

                            Junction pFromJunction = null;
                            Junction pToJunction = null;

                            if (!string.IsNullOrEmpty(sFromID))
                            {
                                if (pJunctionDict.ContainsKey(sFromID))
                                {
                                    pFromJunction = pJunctionDict[sFromID];
                                    if (pFromJunction != null)
                                    {
                                        MapPoint ptFrom = MapPointBuilderEx.CreateMapPoint(pFromJunction.X, pFromJunction.Y);
                                        rDistFrom = ArcGIS.Core.Geometry.GeometryEngine.Instance.Distance(ptFrom, pSelGeo);
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(sToID))
                            {
                                if (pJunctionDict.ContainsKey(sToID))
                                {
                                    pToJunction = pJunctionDict[sToID];
                                    if (pToJunction != null)
                                    {
                                        MapPoint ptTo = MapPointBuilderEx.CreateMapPoint(pToJunction.X, pToJunction.Y);
                                        rDistTo = ArcGIS.Core.Geometry.GeometryEngine.Instance.Distance(ptTo, pSelGeo);
                                    }
                                }
                            }

                            double rFromRatio = 0;
                            double rToRatio = 0;
                            // Closest: the nearer end takes the whole demand, and a tie goes to
                            // the from-node.
                            if (m_pDemandMgrInfo.AllocateMethod == 2)
                            {
                                if (rDistFrom <= rDistTo)
                                {
                                    rFromRatio = 1;
                                }
                                else
                                {
                                    rToRatio = 1;
                                }
                            }
                            else if(m_pDemandMgrInfo.AllocateMethod == 0)
                            {
                                // Proportional: each end's share is the other end's distance over
                                // the sum, so the nearer junction gets more. Distances of 30 from
                                // and 10 to give ratios of 10/40 = 0.25 and 30/40 = 0.75, turning
                                // demand 8 into 2 and 6. When both distances are zero, the demand
                                // is split in halves instead of dividing by zero.
                                if (rDistFrom == 0 && rDistTo == 0)
                                {
                                    rFromRatio = 0.5;
                                    rToRatio = 0.5;
                                }
                                else
                                {
                                    rFromRatio = rDistTo / (rDistFrom + rDistTo);
                                    rToRatio = rDistFrom / (rDistFrom + rDistTo);
                                }
                            }
                            
                            // When one end junction is absent, the other takes the full demand,
                            // overriding the ratios above; with both present, the ratios stand.
                            if (pFromJunction == null)
                            {
                                rFromRatio = 0;
                                rToRatio = 1;
                            }
                            else if (pToJunction == null)
                            {
                                rFromRatio = 1;
                                rToRatio = 0;
                            }

                            // Zero shares are not passed to AddDemand, so a zero share adds
                            // nothing and does not relabel the junction's category.
                            if (pFromJunction != null && rFromRatio > 0)
                            {
                                AddDemand(pFromJunction, (float)(rDemand * rFromRatio), sCatName);
                            }

                            if (pToJunction != null && rToRatio > 0)
                            {
                                AddDemand(pToJunction, (float)(rDemand * rToRatio), sCatName);
                            }

                            pFromJunction = null;
                            pToJunction = null;
                        }

                        pPipeFeature = null;
                    }
                }

                // Write-back of the closest-pipe matches, done only for meter data with method 1
                // and a pipe ID field chosen. The whole demand layer is scanned, and each row's
                // object ID is looked up in the list; rows with no match get a default tuple with
                // a null PipeID and are left unchanged. A cancelled run returns before this step,
                // so nothing is written back.
                if (m_pDemandMgrInfo.DatasourceType == 0 && m_pDemandMgrInfo.AssignMethod == 1 && nDemandPipeIDFld > -1)
                {
                    if (pMeterPipeList.Count > 0)
                    {
                        RowCursor pMeterCursor = await LayerWrapper.Search(pDemandLayer);
                        if (pMeterCursor != null)
                        {
                            while (pMeterCursor.MoveNext())
                            {
                                var pMeterRow = pMeterCursor.Current;

                                long nObjId = pMeterRow.GetObjectID();

                                (long ObjID, string PipeID) pLinkage = pMeterPipeList.FirstOrDefault(p => p.ObjID == nObjId);
                                if (string.IsNullOrEmpty(pLinkage.PipeID))
                                    continue;

                                pMeterRow[nDemandPipeIDFld] = pLinkage.PipeID;
                                pMeterRow.Store();
                            }
                        }
                    }
                }

            }, TaskCreationOptions.None);

            return true;
        }

        /// <summary>
        /// Adds one share of demand to a junction. The value is multiplied by UnitConversionFactor
        /// and then by the category coefficient, so 10 with factor 0.5 and coefficient 2 adds 10.
        /// The category's DemandField picks which of the ten Demand/Pattern pairs is increased, and
        /// that pair's pattern is overwritten. BaseDemandName is also overwritten on each call, so
        /// it ends as the last category added.
        /// </summary>
        private void AddDemand(Junction pJunction, float rDmd, string sCatName)
        {
            if (pJunction == null)
                return;

            float rDemand = rDmd * (float)m_pDemandMgrInfo.UnitConversionFactor;

            string sCat = sCatName;
            string sPattern = "";
            float rCoefficient = (float)m_pDemandMgrInfo.DefaultDemandCategory.DemandCoefficient;
            DemandField nDmdFld = m_pDemandMgrInfo.DefaultDemandCategory.DemandField;
            bool bDefault = false;

            DemandCategoryInfo pCatInfo = null;
            // A blank category name, or one not found in DemandCategories, uses the default
            // category's name, pattern, coefficient and target slot.
            if (string.IsNullOrEmpty(sCat))
            {
                sCat = m_pDemandMgrInfo.DefaultDemandCategory.CategoryName;
                sPattern = m_pDemandMgrInfo.DefaultDemandCategory.Pattern;
                bDefault = true;
            }
            else
            {
                // The lookup uses ==, an ordinal case-sensitive match, so a field value that
                // differs only in case falls to the default category.
                pCatInfo = m_pDemandMgrInfo.DemandCategories.FirstOrDefault(p => p.CategoryName == sCat);
                if (pCatInfo != null)
                {
                    sPattern = pCatInfo.Pattern;
                    rCoefficient = (float)pCatInfo.DemandCoefficient;
                    nDmdFld = pCatInfo.DemandField;
                }
                else
                {
                    sCat = m_pDemandMgrInfo.DefaultDemandCategory.CategoryName;
                    sPattern = m_pDemandMgrInfo.DefaultDemandCategory.Pattern;
                    bDefault = true;
                }
            }

            rDemand = rDemand * rCoefficient;
            pJunction.BaseDemandName = sCat;

            switch (nDmdFld)
            {
                case DemandField.Demand1:
                    pJunction.Demand1 += rDemand;
                    pJunction.Pattern1 = sPattern;
                    break;
                case DemandField.Demand2:
                    pJunction.Demand2 += rDemand;
                    pJunction.Pattern2 = sPattern;
                    break;
                case DemandField.Demand3:
                    pJunction.Demand3 += rDemand;
                    pJunction.Pattern3 = sPattern;
                    break;
                case DemandField.Demand4:
                    pJunction.Demand4 += rDemand;
                    pJunction.Pattern4 = sPattern;
                    break;
                case DemandField.Demand5:
                    pJunction.Demand5 += rDemand;
                    pJunction.Pattern5 = sPattern;
                    break;
                case DemandField.Demand6:
                    pJunction.Demand6 += rDemand;
                    pJunction.Pattern6 = sPattern;
                    break;
                case DemandField.Demand7:
                    pJunction.Demand7 += rDemand;
                    pJunction.Pattern7 = sPattern;
                    break;
                case DemandField.Demand8:
                    pJunction.Demand8 += rDemand;
                    pJunction.Pattern8 = sPattern;
                    break;
                case DemandField.Demand9:
                    pJunction.Demand9 += rDemand;
                    pJunction.Pattern9 = sPattern;
                    break;
                case DemandField.Demand10:
                    pJunction.Demand10 += rDemand;
                    pJunction.Pattern10 = sPattern;
                    break;
            }

            // The scaled amount added to the junction is also accumulated in the matching
            // category's AssignedDemand for the report.
            if (bDefault)
            {
                m_pDemandMgrInfo.DefaultDemandCategory.AssignedDemand += rDemand;
            }
            else if (pCatInfo != null)
            {
                pCatInfo.AssignedDemand += rDemand;
            }
        }

        /// <summary>
        /// Moving forward from the first page requires ValidateInput to pass. Moving forward from
        /// the category page clears the old report binding and starts allocation, and if the start
        /// fails the page change is cancelled so the user stays on the category page. Backward
        /// moves are never blocked, and moving forward again reruns allocation.
        /// </summary>
        private async void wizardControl1_SelectedPageChanging(object sender, WizardPageChangingEventArgs e)
        {
            if (e.PrevPage.Name == "welcomeWizardPage1" && e.Direction == Direction.Forward)
            {
                if (!ValidateInput())
                {
                    e.Cancel = true;
                    return;
                }
            }
            else if (e.PrevPage.Name == "wizardPageDemandCategory" && e.Direction == Direction.Forward)
            {
                gridReport.DataSource = null;

                if (!Allocate())
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Null-guarded wrapper around Junction.ClearDemand.
        /// </summary>
        private void ClearDemand(Junction pJunction)
        {
            if (pJunction != null)
            {
                pJunction.ClearDemand();
            }
        }

        /// <summary>
        /// After a Yes, clears the demands on every junction of the loaded model, regardless of the
        /// wizard settings. It marks the form dirty so the cleared state can be saved on Finish or
        /// on close.
        /// </summary>
        private void btnClearDemand_Click(object sender, EventArgs e)
        {
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin is not defined.", MessageCategory.Error);
                return;
            } else if (pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("There are no junction records in the digital twin.", MessageCategory.Error);
                return;
            }

            DialogResult dResult = MessageBox.Show("Do you want to clear all demand records?",
                "Demand Management", MessageBoxButtons.YesNoCancel);
            if (dResult != System.Windows.Forms.DialogResult.Yes)
                return;

            foreach (Junction pJunction in pModelInfo.Junctions)
            {
                ClearDemand(pJunction);
            }

            m_bDirty = true;
        }

        /// <summary>
        /// Checks the meter layer and junction ID field, confirms the field exists on the layer,
        /// then asks AssetModule to draw linkages for that field with false as the first argument;
        /// btnDrawMeterPipe_Click passes true with the pipe ID field.
        /// </summary>
        private async void btnDrawMeterJunction_Click(object sender, EventArgs e)
        {
            string sLayer = cmbMeterLayer.Text;
            string sField = cmbMeterJunctionIDFld.Text;

            if (string.IsNullOrEmpty(sLayer))
            {
                MessageBox.Show("Please select a meter layer.", "Demand Management");
                return;
            }

            if (string.IsNullOrEmpty(sField))
            {
                MessageBox.Show("Please select a junction ID field of the meter layer.", "Demand Management");
                return;
            }
            

            FeatureLayer pDemandLayer = MapView.Active.Map.FindLayers(sLayer).OfType<FeatureLayer>().FirstOrDefault();
            if (pDemandLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the demand layer.", MessageCategory.Error);
                return;
            }
            int nDemandJunctionIDFld = -1;

            nDemandJunctionIDFld = await LayerWrapper.FindFieldAsync(pDemandLayer, sField);
            if (nDemandJunctionIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find junction ID field '" + sField + "'.", MessageCategory.Error);
                return;
            }

            await AssetModule.AssetModule.DrawLinkagesAsync(false, pDemandLayer, sField);
        }

        /// <summary>
        /// Same checks as btnDrawMeterJunction_Click, applied to the pipe ID field.
        /// </summary>
        private async void btnDrawMeterPipe_Click(object sender, EventArgs e)
        {
            string sLayer = cmbMeterLayer.Text;
            string sField = cmbMeterPipeIDFld.Text;

            if (string.IsNullOrEmpty(sLayer))
            {
                MessageBox.Show("Please select a meter layer.", "Demand Management");
                return;
            }
            
            if (string.IsNullOrEmpty(sField))
            {
                MessageBox.Show("Please select a pipe ID field of the meter layer.", "Demand Management");
                return;
            }
            

            FeatureLayer pDemandLayer = MapView.Active.Map.FindLayers(sLayer).OfType<FeatureLayer>().FirstOrDefault();
            if (pDemandLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the demand layer.", MessageCategory.Error);
                return;
            }
            int nDemandPipeIDFld = -1;

            nDemandPipeIDFld = await LayerWrapper.FindFieldAsync(pDemandLayer, sField);
            if (nDemandPipeIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find pipe ID field '" + sField + "'.", MessageCategory.Error);
                return;
            }

            await AssetModule.AssetModule.DrawLinkagesAsync(true, pDemandLayer, sField);
        }

        /// <summary>
        /// Runs only when there are unsaved results. Yes saves the settings and the active scenario
        /// data; No calls OpenAssociatedModel without saving; both clear m_bDirty, so a later
        /// FormClosing does not ask again. Cancel sets e.Cancel to keep the wizard open.
        /// </summary>
        private void wizardControl1_FinishClick(object sender, CancelEventArgs e)
        {
            if (!m_bDirty)
                return;

            DialogResult dResult = MessageBox.Show("Do you want to save demand assignment results to the digital twin?",
                "Demand Management", MessageBoxButtons.YesNoCancel);
            if (dResult == System.Windows.Forms.DialogResult.Yes)
            {
                AssetService.GetInstance().SaveDemandManagementInfo(m_pDemandMgrInfo);

                AssetService.GetInstance().SaveActiveScenarioData(true, null, null, null);
                m_bDirty = false;
            }
            else if (dResult == System.Windows.Forms.DialogResult.No)
            {
                AssetModule.DocWinData.Instance.OpenAssociatedModel();
                m_bDirty = false;
            }
            else if (dResult == System.Windows.Forms.DialogResult.Cancel)
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Opens the options dialog modally on the same settings object, so any changes it makes
        /// apply to the next allocation. The dialog is shown only when its Init succeeds.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            frmDemandManagementOptions pfrmOpt = new frmDemandManagementOptions();
            if (pfrmOpt.Init(m_pDemandMgrInfo))
            {
                pfrmOpt.ShowDialog(this);
            }
        }

        /// <summary>
        /// The junction and pipe clear buttons both call the same ClearGraphics.
        /// </summary>
        private void btnJunctionClear_Click(object sender, EventArgs e)
        {
            AssetModule.AssetModule.ClearGraphics();
        }

        private void btnPipeClear_Click(object sender, EventArgs e)
        {
            AssetModule.AssetModule.ClearGraphics();
        }

        /// <summary>
        /// Same three-way prompt as Finish, with a log entry written after a save. It is reached
        /// only while m_bDirty is true, and Cancel keeps the form open.
        /// </summary>
        private void frmDemandManagement_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!m_bDirty)
                return;

            DialogResult dResult = MessageBox.Show("Do you want to save demand assignment results to the digital twin?",
                "Demand Management", MessageBoxButtons.YesNoCancel);
            if (dResult == System.Windows.Forms.DialogResult.Yes)
            {
                AssetService.GetInstance().SaveDemandManagementInfo(m_pDemandMgrInfo);

                AssetService.GetInstance().SaveActiveScenarioData(true, null, null, null);
                m_bDirty = false;
                CyneTra.Application.Logger.AddLog(LogArea.Water, LogAction.Save, "Demand", "", "Save allocated demand.");
            }
            else if (dResult == System.Windows.Forms.DialogResult.No)
            {
                AssetModule.DocWinData.Instance.OpenAssociatedModel();
                m_bDirty = false;
            }
            else if (dResult == System.Windows.Forms.DialogResult.Cancel)
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// KeyPreview is on in the designer, so F1 reaches the form even when a child control has
        /// focus.
        /// </summary>
        private void frmDemandManagement_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.F1)
                AssetModule.AssetModule.ShowHelp(this, CyneTra.Application.HelpUtils.HelpList.DemandBuilder);
        }

        /// <summary>
        /// Same as the toolbar Options button, but reachable from every wizard page because the
        /// button sits on the wizard control itself.
        /// </summary>
        private void btnDemandOptions_Click(object sender, EventArgs e)
        {
            frmDemandManagementOptions pfrmOpt = new frmDemandManagementOptions();
            if (pfrmOpt.Init(m_pDemandMgrInfo))
            {
                pfrmOpt.ShowDialog(this);
            }
        }
    }
}
