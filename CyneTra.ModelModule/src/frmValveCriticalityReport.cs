/*
 * Shows valve criticality results in three grids, one per tab (pounded areas, isolation valves and
 * pipes), all built from the one ValveCriticalityInfo passed to Init. SetDatasourceAsync refills
 * the three grids. The pond grid always lists every pound. The valve and pipe grids list either
 * every record or only the rows whose asset IDs are selected on the matching map layer. Toolbar
 * actions read the focused row of the active tab to zoom, copy or open the affected-customers
 * dialog. The File menu exports customers of fully selected pound rows. m_bDirty tracks edits so
 * that closing can offer to save the results to the database.
 */
namespace CyneTra.ModelModule
{
    using ArcGIS.Core.CIM;
    using ArcGIS.Core.Data;
    using ArcGIS.Core.Geometry;
    using ArcGIS.Desktop.Catalog;
    using ArcGIS.Desktop.Editing;
    using ArcGIS.Desktop.Framework;
    using ArcGIS.Desktop.Framework.Contracts;
    using ArcGIS.Desktop.Framework.Threading.Tasks;
    using ArcGIS.Desktop.Mapping;
    using ArcGIS.Desktop.Mapping.Events;
    using CyneTra.Application;
    using CyneTra.AssetModule;
    using CyneTra.AssetModule.Utl;
    using CyneTra.Core.Common;
    using CyneTra.Core.Info;
    using CyneTra.Core.Survey;
    using CyneTra.Core.Utl;
    using CyneTra.Core.Water;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using System.Windows.Interop;
    using Grid = DevExpress.XtraGrid.Views.Grid;

    public partial class frmValveCriticalityReport : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set by a grid cell edit or by the Change ID dialog; read only when the form closes,
        /// where it gates the save prompt.
        /// </summary>
        public bool m_bDirty = false;
        /// <summary>
        /// Single source for all three grids, the export menus and the dialogs opened from here;
        /// assigned once in Init.
        /// </summary>
        private ValveCriticalityInfo m_pDataInfo = null;
        /// <summary>
        /// Second condition for the save prompt on closing; when false, unsaved changes are dropped
        /// without asking.
        /// </summary>
        private bool m_bSaveToFile = false;
        /// <summary>
        /// Written only by SetPipeDatasourceAsync: the number of pipe IDs found in the map
        /// selection, or 0 when no selection was read.
        /// </summary>
        public long m_nSelectCount = 0;
        /// <summary>
        /// Written only by SetPipeDatasourceAsync: the number of pipe records before any selection
        /// filter is applied.
        /// </summary>
        public long m_nTotalCount = 0;

        //*************************************
        public frmValveCriticalityReport()
        {
            // Builds the grids, toolbar and tabs; no data is bound until Init runs.
            this.InitializeComponent();
        }

        //*************************************
        public bool Init(ValveCriticalityInfo pDataInfo,
                         bool bSaveToFile = false)
        {
            // The data must be stored before the grids are filled, because every datasource setter
            // returns false when m_pDataInfo is null.
            this.m_pDataInfo = pDataInfo;

            // The first load asks for selected records only, but each setter falls back to all
            // rows when the map selection is empty. For example, with nothing selected, every
            // valve and pipe is listed.
            this.SetDatasourceAsync(true);

            this.m_bSaveToFile = bSaveToFile;
            // Filling the grids does not count as a change, so the dirty flag is reset after the
            // data is bound.
            this.m_bDirty = false;

            // Returns true in every case; a failed grid load is not reported to the caller.
            return true;
        }

        //*******************************************************************
        private async Task<bool> SetPondDatasourceAsync(bool bSelectedOnly)
        {
            // The registry is checked even though the pond grid does not use it, so without it the
            // pond tab stays empty, like the other two.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            if (this.m_pDataInfo == null) return false;

            List<PoundInfo> pList = this.m_pDataInfo.PoundInfos;

            // Binds the PoundInfos list object itself, so the grid rows are the same PoundInfo
            // instances that btnZoom, btnAffected and GetSelectedPoundIDs cast back from GetRow.
            // bSelectedOnly is not consulted here.
            this.gridPond.DataSource = pList;
            this.gridViewPond.PopulateColumns();

            this.gridViewPond.OptionsBehavior.Editable = false;
            this.gridViewPond.OptionsView.ColumnAutoWidth = false;

            this.gridViewPond.OptionsSelection.MultiSelect = true;
            // Cell-level multi selection is what lets GetSelectedPoundIDs require that every
            // visible cell of a row be selected before it counts that row.
            this.gridViewPond.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;

            // PopulateColumns yields no columns for an empty or null list, so the summary is added
            // only when there is something to group.
            if (this.gridViewPond.Columns.Count > 0)
            {
                this.gridViewPond.GroupSummary.Clear();
                this.gridViewPond.GroupSummary.Add(DevExpress.Data.SummaryItemType.Count, "ServiceDisrupted");
            }

            return true;
        }

        //*******************************************************************
        private async Task<bool> SetVavleDatasourceAsync(bool bSelectedOnly)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            if (this.m_pDataInfo == null) return false;

            // A fresh list from the data object; the optional join below replaces this local only,
            // leaving the stored data untouched.
            List<ValvePoundInfo> pList = this.m_pDataInfo.GetValvePondInfoList();

            List<string> pSelectionFilter = null;
            // The selection is read from the configured isolation valve layer and ID field. If
            // either setting is empty or the layer is not found, the filter stays null and all
            // valves are shown.
            if (bSelectedOnly)
            {
                string sValveLayer = pRegInfo.IsolationValveLayer;
                string sValveIDField = pRegInfo.IsolationValveIDFld;

                FeatureLayer pValveLayer = null;
                if (!string.IsNullOrEmpty(sValveLayer) &&
                    !string.IsNullOrEmpty(sValveIDField))
                {
                    pValveLayer = LayerWrapper.GetFeatureLayer(sValveLayer);
                    if (pValveLayer != null && !string.IsNullOrEmpty(sValveIDField))
                    {
                        pSelectionFilter = await LayerWrapper.GetSelectionIDList(pValveLayer, sValveIDField);
                    }
                }
            }

            int nSelectCount = 0;
            if (pSelectionFilter != null) nSelectCount = pSelectionFilter.Count;

            int nTotalCount = pList.Count;

            // Filters only when the selection holds at least one ID, so an empty selection shows
            // everything rather than nothing. The join keeps the order of pList and repeats a row
            // for each matching selected ID. For example, rows A, B, C with selection C, A give A,
            // C.
            if (nTotalCount > 0 && pSelectionFilter != null && pSelectionFilter.Count > 0)
                pList = pList.Join(pSelectionFilter,
                                   up => up.AssetID,
                                   id => id,
                                   (up, id) => up).ToList();

            this.gridValve.DataSource = pList;
            // Columns are regenerated from the ValvePoundInfo properties on every reload, so
            // grouping or column changes made by the user are rebuilt each time.
            this.gridViewValve.PopulateColumns();

            this.gridViewValve.OptionsBehavior.Editable = false;
            this.gridViewValve.OptionsView.ColumnAutoWidth = false;

            if (this.gridViewValve.Columns.Count > 0)
            {
                this.gridViewValve.GroupSummary.Clear();
                this.gridViewValve.GroupSummary.Add(DevExpress.Data.SummaryItemType.Count, "PipeCount");
            }

            // Width fitting runs after the data is bound so it measures the actual cell contents.
            this.gridViewValve.BestFitColumns();
            return true;
        }

        //*******************************************************************
        private async Task<bool> SetPipeDatasourceAsync(bool bSelectedOnly)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;
            if (this.m_pDataInfo == null) return false;

            // Pipe rows come as PipePoundInfo, then are flattened below into a DataTable with one
            // column per customer category.
            List<PipePoundInfo> pList = this.m_pDataInfo.GetPipePondInfoList();

            List<string> pSelectionFilter = null;

            // The pipe layer and its ID field come from the asset registry's Pipe mapping, unlike
            // the valve tab, which uses the isolation valve settings.
            FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer((int)Core.Common.WaterAssetType.Pipe);
            string sIDField = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)Core.Common.WaterAssetType.Pipe).IDField;

            if (bSelectedOnly)
            {
                if (pFeatureLayer != null && !string.IsNullOrEmpty(sIDField))
                {
                    pSelectionFilter = await LayerWrapper.GetSelectionIDList(pFeatureLayer, sIDField);
                }
            }

            this.m_nSelectCount = 0;
            if (pSelectionFilter != null) this.m_nSelectCount = pSelectionFilter.Count;

            this.m_nTotalCount = pList.Count;

            // The same rule as the valve tab applies here: the selection filter applies only when
            // it holds at least one ID, and the row order of pList is kept.
            if (this.m_nTotalCount > 0 && pSelectionFilter != null && pSelectionFilter.Count > 0)
                pList = pList.Join(pSelectionFilter,
                                   up => up.AssetID,
                                   id => id,
                                   (up, id) => up).ToList();

            // Column positions matter: indexes 3 and 4 ("Small Valves" and "Large Valves") are
            // hidden or re-captioned by position after the grid columns are generated.
            DataTable pTable = new DataTable();
            pTable.Columns.Add("Pipe ID", typeof(string));
            pTable.Columns.Add("Pound ID", typeof(string));
            pTable.Columns.Add("Total Isolation Valves", typeof(int));
            pTable.Columns.Add("Small Valves", typeof(int));
            pTable.Columns.Add("Large Valves", typeof(int));
            pTable.Columns.Add("Total Isolated Customers", typeof(int));
            pTable.Columns.Add("Total Low Pressure Customers", typeof(int));

            HashSet<string> pCustomerTypes = this.m_pDataInfo.GetCustomerTypes();
            if (pCustomerTypes != null && pCustomerTypes.Count > 0)
            {
                // All "Isolated" category columns are added first and all "Low Pressure" columns
                // after them, so the two groups stay adjacent in the grid. Empty type names get no
                // column.
                for (int i=0; i < pCustomerTypes.Count; i++)
                {
                    string sType = pCustomerTypes.ElementAt(i);
                    if (string.IsNullOrEmpty(sType)) continue;

                    pTable.Columns.Add("Isolated " + sType, typeof(int));
                }

                for (int i = 0; i < pCustomerTypes.Count; i++)
                {
                    string sType = pCustomerTypes.ElementAt(i);
                    if (string.IsNullOrEmpty(sType)) continue;

                    pTable.Columns.Add("Low Pressure " + sType, typeof(int));
                }
            }

            if (pList != null && pList.Count > 0)
            {
                // Each pipe row is enriched from the pound it belongs to. A pipe whose pound ID
                // has no entry here, or maps to null, keeps DBNull in every count column.
                Dictionary<string, PoundInfo> pPoundDict = this.m_pDataInfo.GetPoundInfoDict();

                foreach (PipePoundInfo pPipeInfo in pList)
                {
                    DataRow pDataRow = pTable.NewRow();
                    pDataRow["Pipe ID"] = pPipeInfo.AssetID;
                    pDataRow["Pound ID"] = pPipeInfo.PoundID;

                    if (pPoundDict.ContainsKey(pPipeInfo.PoundID))
                    {
                        PoundInfo pPoundInfo = pPoundDict[pPipeInfo.PoundID];

                        if (pPoundInfo != null)
                        {
                            pDataRow["Total Isolation Valves"] = pPoundInfo.ValveCount;
                            pDataRow["Small Valves"] = pPoundInfo.SmallValves;
                            pDataRow["Large Valves"] = pPoundInfo.LargeValves;
                            pDataRow["Total Isolated Customers"] = pPoundInfo.CustomerCount;

                            if (pPoundInfo.CatCustomers != null)
                            {
                                // Each category key fills its own "Isolated <key>" column. The key
                                // is expected to be one of the types that produced the columns
                                // above.
                                foreach (KeyValuePair<string, CustomerCount> pCustomer in pPoundInfo.CatCustomers)
                                {
                                    pDataRow["Isolated " + pCustomer.Key] = pCustomer.Value.Count;
                                }
                            }

                            // The low-pressure total is summed from the categories, whereas the
                            // isolated total is taken from CustomerCount. For example, categories
                            // with 3 and 2 customers give 5.
                            int nLowPressCustomers = 0;
                            if (pPoundInfo.LowPressureCustomers != null)
                            {
                                foreach (KeyValuePair<string, CustomerCount> pCustomer in pPoundInfo.LowPressureCustomers)
                                {
                                    pDataRow["Low Pressure " + pCustomer.Key] = pCustomer.Value.Count;
                                    nLowPressCustomers += pCustomer.Value.Count;
                                }
                            }

                            pDataRow["Total Low Pressure Customers"] = nLowPressCustomers;
                        }
                    }   

                    pTable.Rows.Add(pDataRow);
                }
            }

            this.gridPipe.DataSource = pTable;
            this.gridViewPipe.PopulateColumns();

            if (this.gridViewPipe.Columns.Count > 0)
            {
                if (string.IsNullOrEmpty(pRegInfo.IsolationValveSizeFld))
                {
                    // Without a valve size field, the small/large split cannot be meaningful, so
                    // both columns are hidden. Their captions are still updated below.
                    this.gridViewPipe.Columns[3].Visible = false;
                    this.gridViewPipe.Columns[4].Visible = false;
                }

                // The cutoff is written into the captions. For example, a cutoff of 12 gives
                // "Isolation Valves (<=12)" and "Isolation Valves (>12)".
                this.gridViewPipe.Columns[3].Caption = "Isolation Valves (<=" + pRegInfo.IsolationValveSizeCutoff.ToString() + ")";
                this.gridViewPipe.Columns[4].Caption = "Isolation Valves (>" + pRegInfo.IsolationValveSizeCutoff.ToString() + ")";
            }

            this.gridViewPipe.OptionsBehavior.Editable = false;
            this.gridViewPipe.OptionsView.ColumnAutoWidth = false;

            if (this.gridViewPipe.Columns.Count > 0)
            {
                this.gridViewPipe.GroupSummary.Clear();
                this.gridViewPipe.GroupSummary.Add(DevExpress.Data.SummaryItemType.Count, "PoundID");
            }

            this.gridViewPipe.BestFitColumns();
            return true;
        }

        //*******************************************************************
        private async Task<bool> SetDatasourceAsync(bool bSelectedOnly)
        {
            // The three setters are started in order without awaiting. The pond setter has no
            // await and finishes synchronously. The valve and pipe setters can pause at their
            // selection query, so the pipe grid may be filled before the valve grid.
            this.SetPondDatasourceAsync(bSelectedOnly);
            this.SetVavleDatasourceAsync(bSelectedOnly);
            this.SetPipeDatasourceAsync(bSelectedOnly);

            return true;
        }

        //****************************************************
        private async void ZoomPoundArea(PoundInfo pPoundInfo, 
                                         Dictionary<string, Pipe> pPipeDict)
        {
            // A pound with no pipes leaves the map view unchanged.
            if (pPoundInfo.PipeIDs == null || pPoundInfo.PipeIDs.Count < 1) return;

            double rMinX = 0;
            double rMaxX = 0;
            double rMinY = 0;
            double rMaxY = 0;

            // The counter marks the first vertex found, which seeds all four extents. For example,
            // vertices (2,5) and (7,1) give min (2,1) and max (7,5). If no listed pipe is found in
            // the dictionary or has points, the extents stay at zero.
            long nCounter = 0;
            foreach (string sID in pPoundInfo.PipeIDs)
            {
                // Pipe IDs missing from the model dictionary are skipped rather than stopping the
                // extent calculation.
                if (!pPipeDict.ContainsKey(sID)) continue;

                Pipe pPipe = pPipeDict[sID];
                if (pPipe == null || pPipe.Points == null ||
                    pPipe.Points.Count < 1)
                {
                    continue;
                }

                foreach (Vertix pPt in pPipe.Points)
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

                    nCounter ++;
                }
            }

            // Geometry is built and the map is zoomed inside QueuedTask.Run, the ArcGIS Pro worker
            // used for map and geometry calls. The envelope is created with no spatial reference.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                Envelope pZoomEnvelop = EnvelopeBuilderEx.CreateEnvelope(rMinX, rMinY, rMaxX, 
                                                                         rMaxY, null);
                AssetModule.ZoomTo(pZoomEnvelop);
            });
        }

        //****************************************************
        private async void btnZoom_ClickAsync(object sender,
                                         EventArgs e)
        {
            // Tab indexes follow the order in which the pages were added: 0 is pounded areas, 1 is
            // valves, 2 is pipes.
            if (this.tabControl1.SelectedIndex == 0)
            {
                if (this.m_pDataInfo.ModelInfo == null || this.m_pDataInfo.ModelInfo.Pipes == null) return;
                if (this.gridViewPond.GetFocusedRow() == null) return;

                PoundInfo pRec = this.gridViewPond.GetFocusedRow() as PoundInfo;
                if (pRec == null) return;

                Dictionary<string, Pipe> pPipeDict = this.m_pDataInfo.ModelInfo.GetPipeDictionary();
                Dictionary<string, Junction> pJunctionDict = this.m_pDataInfo.ModelInfo.GetJunctionDictionary();

                // The pound outline is drawn from model pipes and junctions before the view is
                // zoomed to the bounding box of its pipes.
                AssetModule.DrawPoundArea(pRec, pPipeDict, pJunctionDict);
                this.ZoomPoundArea(pRec, pPipeDict);
            }
            else if (this.tabControl1.SelectedIndex == 1)
            {
                if (this.gridViewValve.GetFocusedRow() == null) return;

                ValvePoundInfo pRec = this.gridViewValve.GetFocusedRow() as ValvePoundInfo;
                if (pRec == null) return;

                if (string.IsNullOrEmpty(pRec.AssetID))
                {
                    ServiceModule.ShowMsg("Valve ID is empty.", MessageCategory.Attention);

                    return;
                }

                // Each missing configuration item stops the zoom with its own message, so the user
                // can tell which setting is absent.
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null) return;
                string sValveLayer = pRegInfo.IsolationValveLayer;
                if (string.IsNullOrEmpty(sValveLayer))
                {
                    ServiceModule.ShowMsg("Valve layer is empty.", MessageCategory.Attention);

                    return;
                }

                FeatureLayer pValveLayer = LayerWrapper.GetFeatureLayer(sValveLayer);
                if (pValveLayer == null)
                {
                    ServiceModule.ShowMsg("Could not locate valve layer.", MessageCategory.Attention);

                    return;
                }

                string sValveIDField = pRegInfo.IsolationValveIDFld;
                if (string.IsNullOrEmpty(sValveIDField))
                {
                    ServiceModule.ShowMsg("Valve ID field is empty.", MessageCategory.Attention);

                    return;
                }

                // A negative index means the ID field is not on the layer; the lookup by ID below
                // depends on it.
                int nValveIDFld = await LayerWrapper.FindFieldAsync(pValveLayer, sValveIDField);
                if (nValveIDFld < 0)
                {
                    ServiceModule.ShowMsg("Could not locate valve ID field.", MessageCategory.Attention);

                    return;
                }

                Feature pFeature = await LayerWrapper.GetFeatureByID(pValveLayer, sValveIDField, pRec.AssetID);
                if (pFeature != null)
                {
                    // The feature's attributes are loaded into the property pane first, then the
                    // map zooms to its shape on the ArcGIS worker.
                    await DocWinProperty.Instance.ReadAssetData(pFeature);
                    await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => 
                    {
                        AssetModule.ZoomToGeometry(pFeature.GetShape());
                    });                    
                }
            }
            else
            {
                // The pipe grid is bound to a DataTable, so the focused row comes back as a
                // DataRow, not a typed record.
                DataRow pRec = this.gridViewPipe.GetFocusedDataRow();
                if (pRec == null) return;
                if (string.IsNullOrEmpty((string)pRec["Pipe ID"]))
                {
                    ServiceModule.ShowMsg("Pipe ID is empty.", MessageCategory.Attention);

                    return;
                }

                // Selection and zoom are delegated to SelectAssetByID for the Pipe asset type. The
                // feature it returns is then shown in the property pane.
                Feature pFeature = await AssetModule.SelectAssetByID((int)Core.Common.WaterAssetType.Pipe,
                                                                     (string)pRec["Pipe ID"],
                                                                     true, true);
                if (pFeature != null)
                {
                    await DocWinProperty.Instance.ReadAssetData(pFeature);
                }
            }
        }
        private void gridViewReport_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
        }

        private async void btnMap_Click(object sender, EventArgs e)
        {
            this.UseWaitCursor = true;

            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Custom ordering is applied only to the "RiskLevel" column; every other column keeps the
        /// grid's default sort.
        /// </summary>
        private void gridViewReport_CustomColumnSort(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnSortEventArgs e)
        {
            DevExpress.XtraGrid.Views.Grid.GridView pGridView = sender as DevExpress.XtraGrid.Views.Grid.GridView;
            if (pGridView == null) return;
            try
            {
                if (e.Column.FieldName == "RiskLevel")
                {
                    int nFirstValue = 0;
                    int nSecondValue = 0;

                    // Values are read by list source index, so the comparison uses the bound data
                    // regardless of how rows are currently displayed.
                    object firstRow = pGridView.GetListSourceRowCellValue(e.ListSourceRowIndex1, "RiskLevel");
                    if (firstRow != null)
                    {
                        nFirstValue = (int)firstRow;
                    }

                    object secondRow = pGridView.GetListSourceRowCellValue(e.ListSourceRowIndex2, "RiskLevel");
                    if (secondRow != null)
                    {
                        nSecondValue = (int)secondRow;
                    }

                    e.Handled = true;
                    // A null risk level sorts as 0. For example, comparing 3 with null compares 3
                    // with 0 and places the null row first in ascending order.
                    e.Result = Comparer.Default.Compare(nFirstValue, nSecondValue);
                }
            }
            catch (Exception)
            {
            }
        }
        private void btnCopy_Click(object sender, EventArgs e)
        {
            // Copies from the grid on the active tab, using the same index mapping as the zoom
            // button.
            if (this.tabControl1.SelectedIndex == 0) WinControl.CopyGridView(this.gridViewPond, false);
            else if (this.tabControl1.SelectedIndex == 1) WinControl.CopyGridView(this.gridViewValve, false);
            else WinControl.CopyGridView(this.gridViewPipe, false);
        }

        //********************************************************
        private void gridViewReport_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            this.m_bDirty = true;
        }

        //********************************************************
        private void frmAssetDetailReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A prompt appears only when there are unsaved changes, saving was requested in Init
            // and data is present. Otherwise the form closes silently.
            if (this.m_bDirty && this.m_bSaveToFile && this.m_pDataInfo != null)
            {
                DialogResult pResult = System.Windows.Forms.MessageBox.Show("Do you want to save Valve Criticality results to DB?", 
                                                                            "Valve Criticality",
                                                                            MessageBoxButtons.YesNoCancel);
                // Yes saves and then closes, No closes without saving, and Cancel keeps the form
                // open by cancelling the close.
                if (pResult == DialogResult.Yes)
                {
                    AssetService.GetInstance().SaveValveCriticalityInfoToDB(this.m_pDataInfo);
                }
                else if (pResult == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        //********************************************************
        private void btnAllRecords_Click(object sender, EventArgs e)
        {
            // With false, the selection filters are skipped, so the valve and pipe tabs list every
            // record.
            this.SetDatasourceAsync(false);
        }

        //********************************************************
        private void btnSelectedRecords_Click(object sender, EventArgs e)
        {
            // With true, valves and pipes are narrowed to the current map selection when it is
            // non-empty.
            this.SetDatasourceAsync(true);
        }

        //********************************************************
        private void btnSelect_Click(object sender, EventArgs e)
        {
            // Switches ArcGIS Pro to rectangle selection. The tool change is started without
            // awaiting.
            FrameworkApplication.SetCurrentToolAsync("esri_mapping_selectByRectangleTool");
            IntPtr pHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            // Enables input to the application main window so that the selection tool can be used
            // on the map.
            WinAPI.EnableWindow(pHandle,true);
            // The second argument asks for a weakly held subscription. Every later selection
            // change reloads the grids through OnMapSelectionChanged.
            ArcGIS.Desktop.Mapping.Events.MapSelectionChangedEvent.Subscribe(OnMapSelectionChanged,false);
        }

        private void OnMapSelectionChanged(ArcGIS.Desktop.Mapping.Events.MapSelectionChangedEventArgs args)
        {
            try
            {
                // Each map selection change reloads all grids in selected-only mode. Exceptions
                // thrown while starting the reload are ignored.
                this.SetDatasourceAsync(true);
            }
            catch { }
        }

        private void btnAffected_Click(object sender, EventArgs e)
        {
            string sPoundID = "";

            if (this.tabControl1.SelectedIndex == 0)
            {
                // The focused-row check is nested under the model check, so when model pipes exist
                // it is skipped, and the cast below handles a missing row instead.
                if (this.m_pDataInfo.ModelInfo == null || this.m_pDataInfo.ModelInfo.Pipes == null) if (this.gridViewPond.GetFocusedRow() == null) return;

                PoundInfo pRec = this.gridViewPond.GetFocusedRow() as PoundInfo;
                if (pRec == null) return;

                sPoundID = pRec.PoundID;
            }
            else if (this.tabControl1.SelectedIndex == 1)
            {
                if (this.gridViewValve.GetFocusedRow() == null) return;

                ValvePoundInfo pRec = this.gridViewValve.GetFocusedRow() as ValvePoundInfo;
                if (pRec == null) return;

                // The valve record supplies its Pounds value as the pound identifier passed to the
                // affected-customers dialog.
                sPoundID = pRec.Pounds;
            }
            else
            {
                DataRow pRec = this.gridViewPipe.GetFocusedDataRow();
                if (pRec == null) return;

                // The pipe table stores the pound ID as a string column filled from
                // PipePoundInfo.PoundID.
                sPoundID = (string)pRec["Pound ID"];
            }

            // Nothing is shown when the focused record has no pound identifier.
            if (string.IsNullOrEmpty(sPoundID)) return;

            frmAffectedCustomers pForm = new frmAffectedCustomers();
            // The dialog is shown only if it initialises successfully with the shared data and the
            // chosen pound.
            if (!pForm.Init(this.m_pDataInfo, sPoundID)) return;

            pForm.ShowDialog(this);
        }

        //***************************************************
        private HashSet<string> GetSelectedPoundIDs(bool bWholeRow = false)
        {
            // Collects distinct, non-empty pound IDs from the selected rows of the pond grid,
            // whichever tab is active.
            HashSet<string> pPoundIDs = new HashSet<string>();

            var view = this.gridPond.MainView as Grid.GridView;
            if (view != null && view.SelectedRowsCount > 0)
            {
                int[] selectedRows = view.GetSelectedRows();

                List<DevExpress.XtraGrid.Columns.GridColumn> cols = view.VisibleColumns.ToList();

                DevExpress.XtraGrid.Views.Base.GridCell[] gridCells = view.GetSelectedCells(); // custom column can be moved, need to use this way to get value by row & column coorinate
                foreach (var rowHandle in selectedRows)
                {
                    // In whole-row mode, a row counts only when every visible column has a
                    // selected cell in it. For example, with 5 visible columns and 3 selected
                    // cells in a row, that row is skipped.
                    if (bWholeRow)
                    {
                        // Missing column or cell lists end the scan and return whatever was
                        // collected, normally an empty set.
                        if (cols == null || gridCells == null) break;

                        bool bValidRow = true;
                        foreach (var col in cols)
                        {
                            if (!gridCells.Any(c => c.RowHandle == rowHandle && c.Column == col))
                            {
                                bValidRow = false;
                                break;
                            }
                        }
                        if (!bValidRow) continue;
                    }

                    object pRow = view.GetRow(rowHandle);
                    PoundInfo pRec = pRow as PoundInfo;
                    if (pRec != null)
                    {
                        // Rows without a pound ID are ignored. The Contains test also keeps
                        // duplicates out of the set.
                        if (string.IsNullOrEmpty(pRec.PoundID)) continue;

                        if (!pPoundIDs.Contains(pRec.PoundID)) pPoundIDs.Add(pRec.PoundID);
                    }
                }
            }

            return pPoundIDs;
        }

        private void mnuExportIsolatedCustomers_Click(object sender, EventArgs e)
        {
            if (this.m_pDataInfo == null || this.m_pDataInfo.PoundInfos == null) return;

            // Only fully selected pond rows count. When none are, the count is 0 and customers of
            // every pound are exported.
            HashSet<string> pPoundIDs = this.GetSelectedPoundIDs(true);
            int nPoundIDs = 0;
            if (pPoundIDs != null) nPoundIDs = pPoundIDs.Count;

            List<CustomerInfo> pCustomerList = new List<CustomerInfo>();

            foreach (PoundInfo pPoundInfo in this.m_pDataInfo.PoundInfos)
            {
                // Pounds without isolated-customer categories add nothing, whether or not they are
                // selected.
                if (pPoundInfo.CatCustomers == null || pPoundInfo.CatCustomers.Count < 1) continue;

                if (nPoundIDs > 0)
                {
                    if (string.IsNullOrEmpty(pPoundInfo.PoundID)) continue;
                    if (!pPoundIDs.Contains(pPoundInfo.PoundID)) continue;
                }

                foreach (var pCat in pPoundInfo.CatCustomers)
                {
                    string sCat = pCat.Key;
                    if (pCat.Value == null || pCat.Value.Count < 1)
                    {
                        continue;
                    }

                    // Each customer becomes its own CSV record with its pound ID and category. For
                    // example, a category holding 4 customers adds 4 records.
                    foreach (string sCustomer in pCat.Value.Customers)
                    {
                        pCustomerList.Add(new CustomerInfo(sCustomer, pPoundInfo.PoundID, sCat));
                    }
                }
            }

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
            sfd.FilterIndex = 1;
            sfd.RestoreDirectory = true;

            // The customer list is built before the dialog, and cancelling the dialog writes no
            // file.
            if (sfd.ShowDialog() != DialogResult.OK) return;

            string sFile = sfd.FileName;
            // A confirmation appears only when the export reports success.
            if (IOUtl.ExportToCsv(pCustomerList.ToArray(), sFile))
            {
                ServiceModule.ShowMsg("Isolated customer information has been exported to " + sFile + ".",
                                      MessageCategory.Attention);
            }
        }

        private void mnuExportLowPressureCustomers_Click(object sender, EventArgs e)
        {
            if (this.m_pDataInfo == null || this.m_pDataInfo.PoundInfos == null) return;

            // The pound filter works as in the isolated export: whole selected pond rows, or all
            // pounds when none are selected.
            HashSet<string> pPoundIDs = this.GetSelectedPoundIDs(true);
            int nPoundIDs = 0;
            if (pPoundIDs != null) nPoundIDs = pPoundIDs.Count;

            List<CustomerInfo> pCustomerList = new List<CustomerInfo>();

            foreach (PoundInfo pPoundInfo in this.m_pDataInfo.PoundInfos)
            {
                // Pounds without low-pressure categories are skipped, matching the category test
                // in the isolated export.
                if (pPoundInfo.LowPressureCustomers == null || pPoundInfo.LowPressureCustomers.Count < 1) continue;

                if (nPoundIDs > 0)
                {
                    if (string.IsNullOrEmpty(pPoundInfo.PoundID)) continue;
                    if (!pPoundIDs.Contains(pPoundInfo.PoundID)) continue;
                }

                foreach (var pCat in pPoundInfo.LowPressureCustomers)
                {
                    string sCat = pCat.Key;
                    if (pCat.Value == null || pCat.Value.Count < 1)
                    {
                        continue;
                    }

                    // Each low-pressure customer becomes one record with its pound ID and
                    // category, in the same layout as the isolated export.
                    foreach (string sCustomer in pCat.Value.Customers)
                    {
                        pCustomerList.Add(new CustomerInfo(sCustomer, pPoundInfo.PoundID, sCat));
                    }
                }
            }

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
            sfd.FilterIndex = 1;
            sfd.RestoreDirectory = true;

            if (sfd.ShowDialog() != DialogResult.OK) return;

            string sFile = sfd.FileName;
            if (IOUtl.ExportToCsv(pCustomerList.ToArray(), sFile))
            {
                ServiceModule.ShowMsg("Low pressure customer information has been exported to " + sFile + ".",
                                      MessageCategory.Attention);
            }
        }

        private void mnuChangeID_Click(object sender, EventArgs e)
        {
            if (this.m_pDataInfo == null || this.m_pDataInfo.PoundInfos == null) return;

            List<string> pIDs = null;
            HashSet<string> pPoundIDs = this.GetSelectedPoundIDs(true);
            // With no fully selected pond rows, pIDs stays null and the dialog receives no ID
            // list.
            if (pPoundIDs != null && pPoundIDs.Count > 0)
            {
                pIDs = pPoundIDs.ToList();
            }

            frmChangeID pForm = new frmChangeID();
            if (!pForm.Init(this.m_pDataInfo, pIDs)) return;

            pForm.ShowDialog(this);
            // The form is marked dirty once the dialog closes, whatever the user did in it, so
            // closing will offer to save.
            this.m_bDirty = true;

            // Reloads all grids so that changed pound IDs appear, using the selected-only mode
            // with its fallback to all rows.
            this.SetDatasourceAsync(true);
        }
    }
}
