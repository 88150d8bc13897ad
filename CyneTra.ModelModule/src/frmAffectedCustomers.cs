/*
 * Shows the customers affected by one valve criticality result for one pond, in two read-only
 * grids for isolated and low-pressure customers, and lets the user copy rows, zoom the map to the
 * customers of the active tab, or flash one customer. Init must be called after construction: it
 * stores the result and pond id and fills both grids through ReadData. Zoom takes the active
 * grid's bound list, flattens it to a set of customer ids, scans the customer layer for features
 * whose object id is in that set, then draws and zooms to their points. Expanding a master row
 * hooks the detail view so that focusing a customer id flashes that feature on the active map.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    internal partial class frmAffectedCustomers : Form
    {
        /// <summary>
        /// Source of both customer lists; if it is null, ReadData binds empty lists and both counts
        /// are 0.
        /// </summary>
        public ValveCriticalityInfo m_pValue = null;
        public string m_sPondID = "";
        /// <summary>
        /// Set to true only by the OK button; closing the form any other way leaves it false.
        /// </summary>
        public bool m_bOK = false;

        public frmAffectedCustomers()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Call before the form is shown so the grids and captions are filled; the return value is
        /// ReadData's, which is true on every path.
        /// </summary>
        public bool Init(ValveCriticalityInfo pValue, string sPondID)
        {
            m_pValue = pValue;
            m_sPondID = sPondID;
            return ReadData();
        }

        private bool InitControls()
        {
            
            return true;
        }

        /// <summary>
        /// Null lists are replaced by empty lists, so Sum gives 0 and the grids still bind to a
        /// list that btnZoom can read back from DataSource.
        /// </summary>
        private bool ReadData() 
        {
            int isolatedCount = 0;
            int lowPressureCount = 0;

            List<CustomerCount> isolatedList = null;
            List<CustomerCount> lowPressureList = null;
            if (m_pValue != null)
            {
                isolatedList = m_pValue.GetCategorizedCustomers(m_sPondID);
                lowPressureList = m_pValue.GetLowPressureCustomers(m_sPondID);
            }

            if (isolatedList == null) isolatedList = new List<CustomerCount>();
            // The caption count is the sum of each row's Count, not the row count: rows with
            // counts 3 and 5 give "Isolated Customers (8)".
            isolatedCount = isolatedList.Sum(p => p.Count);

            if (lowPressureList == null) lowPressureList = new List<CustomerCount>();
            lowPressureCount = lowPressureList.Sum(p => p.Count);

            // Isolated grid
            gridIsolated.DataSource = isolatedList;
            gridViewIsolated.OptionsBehavior.Editable = false;
            gridViewIsolated.OptionsView.ShowGroupPanel = false;
            // Multi-select lets the copy button take several selected rows at once.
            gridViewIsolated.OptionsSelection.MultiSelect = true;

            // Low pressure grid
            gridLowPressure.DataSource = lowPressureList;
            gridViewLowPressure.OptionsBehavior.Editable = false;
            gridViewLowPressure.OptionsView.ShowGroupPanel = false;
            gridViewLowPressure.OptionsSelection.MultiSelect = true;

            // Tab titles with counts
            tabControl1.TabPages[0].Text = "Isolated Customers (" + isolatedCount.ToString() + ")";
            tabControl1.TabPages[1].Text = "Low Pressure Customers (" + lowPressureCount.ToString() + ")";

            this.Text = "Affected Customers - Pound - " + m_sPondID;
            return true;
        }

        void btnOK_Click(object sender, EventArgs e)
        {
            m_bOK = true;
            this.Close();
        }

        /// <summary>
        /// Copies from the view of the selected tab; an index other than 0 or 1 copies nothing.
        /// </summary>
        void btnCopy_Click(object sender, EventArgs e)
        {
            if (tabControl1.SelectedIndex == 0)
                AssetModule.WinControl.CopyGridView(gridViewIsolated, true);
            else if (tabControl1.SelectedIndex == 1)
                AssetModule.WinControl.CopyGridView(gridViewLowPressure, true);
        }

        /// <summary>
        /// Flattens the Customers of every row into distinct ids, so a customer listed under
        /// several rows is counted once; null or empty rows are skipped, and a null or empty list
        /// gives an empty set, never null.
        /// </summary>
        private HashSet<string> GetCustomerSet(List<CustomerCount> pList)
        {
            HashSet<string> pSet = new HashSet<string>();

            if (pList == null || pList.Count < 1)
                return pSet;
            else
            {
                foreach (CustomerCount pCustomerCount in pList)
                {
                    if (pCustomerCount.Customers == null || pCustomerCount.Customers.Count < 1)
                        continue;

                    foreach (string sCustomerId in pCustomerCount.Customers)
                    {
                        if (!pSet.Contains(sCustomerId))
                            pSet.Add(sCustomerId);
                    }
                }
                return pSet;
            }
        }

        /// <summary>
        /// Builds the bounding box in a single pass, with the first point seeding all four bounds.
        /// Points (1,5) and (3,2) give min (1,2) and max (3,5); a single point gives a zero-size
        /// envelope. Being async void, the caller does not wait for the zoom to finish.
        /// </summary>
        private async void ZoomArea(List<MapPoint> pPts)
        {
            if (pPts == null || pPts.Count < 1) return;


            double rMinX = 0;
            double rMaxX = 0;
            double rMinY = 0;
            double rMaxY = 0;
            long nCounter = 0;

            foreach (MapPoint pPt in pPts)
            {
                if (nCounter == 0)
                {
                    rMinX = pPt.X;
                    rMaxX = pPt.X;
                    rMinY = pPt.Y;
                    rMaxY = pPt.Y;
                }

                if (pPt.X < rMinX) rMinX = pPt.X;
                if (pPt.Y < rMinY) rMinY = pPt.Y;
                if (pPt.X > rMaxX) rMaxX = pPt.X;
                if (pPt.Y > rMaxY) rMaxY = pPt.Y;

                nCounter++;
            }

            // The envelope is created with a null spatial reference, and the zoom runs on the
            // queued task thread.
            await QueuedTask.Run(() =>
            {
                ArcGIS.Core.Geometry.Envelope pEnvelope = ArcGIS.Core.Geometry.EnvelopeBuilderEx.CreateEnvelope(rMinX, rMinY, rMaxX, rMaxY, null);
                AssetModule.AssetModule.ZoomTo(pEnvelope);
            });
        }

        /// <summary>
        /// Uses the list bound to the active tab's grid; any tab index other than 0 falls through
        /// to the low-pressure grid.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            CyneTra.Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Pick customer list from the active tab
            List<CustomerCount> pList = null;
            if (tabControl1.SelectedIndex == 0)
            {
                if (gridIsolated.DataSource != null && gridIsolated.DataSource is List<CustomerCount>)
                {
                    pList = (List<CustomerCount>)gridIsolated.DataSource;
                }
            }
            else
            {
                if (gridLowPressure.DataSource != null && gridLowPressure.DataSource is List<CustomerCount>)
                {
                    pList = (List<CustomerCount>)gridLowPressure.DataSource;
                }
            }

            if (pList == null || pList.Count < 1)
                return;

            HashSet<string> pCustomerSet = GetCustomerSet(pList);

            if (pCustomerSet == null || pCustomerSet.Count < 1)
                return;

            // An unset layer name is reported to the user; the flash handler below returns
            // silently in the same case.
            if (string.IsNullOrEmpty(pRegInfo.IsolationCustomerLayer))
            {
                Application.ServiceModule.ShowMsg("Customer layer is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            ArcGIS.Desktop.Mapping.FeatureLayer pLayer = AssetModule.LayerWrapper.GetFeatureLayer(pRegInfo.IsolationCustomerLayer);
            if (pLayer == null)
            {
                Application.ServiceModule.ShowMsg("Could not locate customer layer.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            // The search is given only the layer, and matching happens below by comparing each
            // feature's object id, as a string, with the customer ids, so those ids must be object
            // id strings.
            ArcGIS.Core.Data.RowCursor pCursor = await AssetModule.LayerWrapper.Search(pLayer);
            if (pCursor == null)
                return;

            List<MapPoint> pPointList = new List<MapPoint>();
            // The cursor is read inside QueuedTask.Run, and pPointList is only read after the
            // await returns.
            await QueuedTask.Run(() =>
            {
                while (pCursor.MoveNext())
                {
                    ArcGIS.Core.Data.Feature pFeature = (ArcGIS.Core.Data.Feature)pCursor.Current;
                    string sId = pFeature.GetObjectID().ToString();
                    if (!pCustomerSet.Contains(sId))
                        continue;

                    ArcGIS.Core.Geometry.Geometry pGeom = pFeature.GetShape();
                    if (pGeom == null || pGeom.IsEmpty)
                        continue;

                    // Point features are used as they are; any other geometry is reduced to its
                    // centroid.
                    MapPoint pPoint = null;
                    if (pGeom is MapPoint)
                        pPoint = (MapPoint)pGeom;
                    else
                        pPoint = ArcGIS.Core.Geometry.GeometryEngine.Instance.Centroid(pGeom);

                    pPointList.Add(pPoint);
                }
            });

            if (pPointList.Count < 1)
                return;

            // Draws the points first, then zooms to their bounding box.
            AssetModule.AssetModule.DrawPoints(pPointList);
            ZoomArea(pPointList);
        }
        /// <summary>
        /// Takes the first detail relation (index 0) of the expanded row and hooks its focus
        /// changes so that selecting a customer flashes it.
        /// </summary>
        private void gridViewIsolated_MasterRowExpanded(object sender, DevExpress.XtraGrid.Views.Grid.CustomMasterRowEventArgs e)
        {
            DevExpress.XtraGrid.Views.Grid.GridView detailView = gridViewIsolated.GetDetailView(e.RowHandle, 0) as DevExpress.XtraGrid.Views.Grid.GridView;
            if (detailView == null) return;

            detailView.FocusedRowChanged += childView_FocusedRowChanged;
        }
        private void gridViewLowPressure_MasterRowExpanded(object sender, DevExpress.XtraGrid.Views.Grid.CustomMasterRowEventArgs e)
        {
            DevExpress.XtraGrid.Views.Grid.GridView detailView = gridViewLowPressure.GetDetailView(e.RowHandle, 0) as DevExpress.XtraGrid.Views.Grid.GridView;
            if (detailView == null) return;

            detailView.FocusedRowChanged += childView_FocusedRowChanged;
        }

        /// <summary>
        /// The focused detail row must be a string customer id; empty or non-string rows are
        /// ignored.
        /// </summary>
        private async void childView_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            DevExpress.XtraGrid.Views.Grid.GridView childView = sender as DevExpress.XtraGrid.Views.Grid.GridView;
            if (childView == null) return;
            if (childView.GetFocusedRow() == null) return;

            string sId = childView.GetFocusedRow() as string;
            if (string.IsNullOrEmpty(sId)) return;

            CyneTra.Core.Info.AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (string.IsNullOrEmpty(pRegInfo.IsolationCustomerLayer))
                return;


            ArcGIS.Desktop.Mapping.FeatureLayer pLayer = AssetModule.LayerWrapper.GetFeatureLayer(pRegInfo.IsolationCustomerLayer);
            if (pLayer == null)
                return;

            string sObjIDField = await AssetModule.LayerWrapper.GetObjectIDFieldAsync(pLayer);
            if (string.IsNullOrEmpty(sObjIDField)) return;

            // The id is converted with Str2Int using 0 as the fallback value, and the feature is
            // then looked up through the layer's object id field.
            ArcGIS.Core.Data.Feature pFeature = await AssetModule.LayerWrapper.GetFeatureByObjectID(pLayer, sObjIDField, Core.Utl.StringHandling.Str2Int(sId, 0));
            if (pFeature == null) return;

            // Flashing runs on the queued task thread against whichever map view is active.
            await QueuedTask.Run(() => { ArcGIS.Desktop.Mapping.MapView.Active.FlashFeature(pLayer, pFeature.GetObjectID()); });
        }

    }
}
