/*
 * Edits a list of dual drainage records in a grid and turns each one into a major conduit, both in
 * the in-memory SWMM model and as features in the conduit and junction layers. Init binds the grid
 * directly to the record list held by m_pDataInfo, so grid edits, Load, Delete and Clear all
 * change that one list in place, and SaveData persists it. Init has to run before the toolbar
 * handlers, since most of them read m_pDataInfo without a null check. Generate runs Validate, asks
 * for confirmation and calls SaveData before it builds any geometry, then writes conduits and
 * auxiliary junctions inside a single QueuedTask. m_bDirty and the Save button's enabled state
 * move together: a cell edit sets both, and Init or SaveData clears both.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using CyneTra.AssetModule.Utl;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.SWMM
{
    public partial class frmDualDrainageGenerator : Form
    {
        /// <summary>
        /// The record set being edited. The grid's data source is its DualDrainages list itself, so
        /// rows in the grid are these same record instances.
        /// </summary>
        DualDrainageInfo m_pDataInfo = null;
        public frmDualDrainageGenerator()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Writes the whole info object through the asset service, then marks the form clean. It
        /// returns false only when Init never supplied data, and btnGenerate relies on that result
        /// to stop before generating.
        /// </summary>
        bool SaveData()
        {
            if (m_pDataInfo == null) return false;

            Application.AssetService.GetInstance().SaveDualDrainageInfoToDB(m_pDataInfo);

            m_bDirty = false;
            btnSave.Enabled = false;
            return true;
        }

        /// <summary>
        /// m_pDataInfo is assigned before the null checks, so a false result caused by missing
        /// registration info still leaves the data stored on the form.
        /// </summary>
        public bool Init(DualDrainageInfo pDataInfo)
        {
            m_pDataInfo = pDataInfo;
            if (m_pDataInfo == null) return false;

            AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            // A missing list is replaced with an empty one so the grid always has a source, and so
            // later Add and Clear calls have a list to work on.
            if (m_pDataInfo.DualDrainages == null) m_pDataInfo.DualDrainages = new List<DualDrainageRecord>();
            // List<T> raises no change notifications, so every change to the list made outside the
            // grid is followed by a RefreshData call.
            gridControl1.DataSource = m_pDataInfo.DualDrainages;
            // Cell-mode multi-selection with header-free copying means a copied block reaches the
            // clipboard as bare tab-separated rows, which is the format the Ctrl+V handler reads
            // back.
            gridView1.OptionsSelection.MultiSelect = true;
            gridView1.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridView1.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridControl1.ProcessGridKey += new KeyEventHandler(gridControl1_ProcessGridKey);
            gridView1.ShownEditor += new EventHandler(GridView_ShownEditor);

            // Columns exist only after the data source has generated them, and the combo editors
            // below look up the "Inlet" and "Street" columns by name.
            if (gridView1.Columns.Count > 0)
            {
                SWMMModelInfo pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;

                if (pModelInfo != null && pModelInfo.Inlets != null && pModelInfo.Inlets.Count > 0)
                {
                    // The blank first entry lets the user clear a cell. For inlets with ids A and
                    // B, the list becomes "", "A", "B".
                    List<string> pValues = pModelInfo.Inlets.Select(obj => obj.AssetId).ToList();
                    if (pValues != null) pValues.Insert(0, "");

                    RepositoryItemComboBox pRepositoryItemCboBox = new RepositoryItemComboBox();
                    pRepositoryItemCboBox.Items.AddRange(pValues.ToArray());
                    gridControl1.RepositoryItems.Add(pRepositoryItemCboBox);
                    gridView1.Columns["Inlet"].ColumnEdit = pRepositoryItemCboBox;
                }

                // Same construction as the inlet combo, built from the model's street ids for the
                // Street column.
                if (pModelInfo != null && pModelInfo.Streets != null && pModelInfo.Streets.Count > 0)
                {
                    List<string> pValues = pModelInfo.Streets.Select(obj => obj.AssetId).ToList();
                    if (pValues != null) pValues.Insert(0, "");

                    RepositoryItemComboBox pRepositoryItemCboBox = new RepositoryItemComboBox();
                    pRepositoryItemCboBox.Items.AddRange(pValues.ToArray());
                    gridControl1.RepositoryItems.Add(pRepositoryItemCboBox);
                    gridView1.Columns["Street"].ColumnEdit = pRepositoryItemCboBox;
                }
            }

            // The form starts clean, so Save stays disabled until a cell value changes.
            m_bDirty = false;
            btnSave.Enabled = false;

            return true;
        }

        /// <summary>
        /// Returns the clipboard's text, or an empty string when the clipboard is empty or holds no
        /// text. The setter puts the given value on the clipboard.
        /// </summary>
        string ClipboardData
        {
            get
            {
                IDataObject o = Clipboard.GetDataObject();

                if (o == null) return "";
                else if (o.GetDataPresent(DataFormats.Text))
                    return (string)o.GetData(DataFormats.Text);
                else return "";
            }
            set
            {
                Clipboard.SetDataObject(value);
            }
        }

        /// <summary>
        /// Ctrl+V handler. Each line of clipboard text goes into a consecutive row, starting at the
        /// focused row. Empty entries are removed by the split, so both CRLF pairs and blank lines
        /// produce no rows.
        /// </summary>
        private void gridControl1_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == Keys.V)
                {
                    string[] lines = ClipboardData.Split(
                      new char[] { '\r', '\n' },
                      StringSplitOptions.RemoveEmptyEntries);
                    if (lines.Length < 1) return;

                    // Pasting never adds rows. After each row is written, the next handle is
                    // checked, and any remaining lines are dropped. For example, with the focus on
                    // row 3 of a five-row grid (handles 0–4), three lines fill rows 3 and 4, and
                    // the third line is discarded.
                    int iRow = gridView1.FocusedRowHandle;
                    foreach (string line in lines)
                    {
                        AddRow(line, iRow++);
                        if (!gridView1.IsValidRowHandle(iRow))
                        {
                            break;
                        }
                    }

                    // Marking the key handled keeps the grid from running its own paste on top of
                    // this one. An exception is swallowed before this point, so in that case the
                    // key is not marked handled.
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Writes the tab-separated fields of one line into a single row, starting at the focused
        /// column's visible index. For example, with the focus at visible index 2, five visible
        /// columns and four fields, the fields land in columns 2, 3 and 4, and the fourth field is
        /// dropped. Values are passed as strings.
        /// </summary>
        private void AddRow(string data, int rowHandle)
        {
            if (data == string.Empty)
                return;
            string[] fields = data.Split('\t');

            int iColumn = gridView1.FocusedColumn.VisibleIndex;

            for (int i = 0; i < fields.Length; i++)
            {
                if (iColumn + i >= gridView1.VisibleColumns.Count)
                    break;
                gridView1.SetRowCellValue(rowHandle,
                  gridView1.VisibleColumns[iColumn + i], fields[i]);
            }
        }

        /// <summary>
        /// Hooks the editor's value changes each time an editor opens, so a combo choice or typed
        /// value is committed right away instead of when the cell loses focus.
        /// </summary>
        void GridView_ShownEditor(object sender, EventArgs e)
        {
            gridView1.ActiveEditor.EditValueChanged += new EventHandler(ActiveEditor_EditValueChanged);
        }

        /// <summary>
        /// Pushes the editor value into the cell, and only if that succeeds commits the row to the
        /// bound record, which also raises CellValueChanged.
        /// </summary>
        void ActiveEditor_EditValueChanged(object sender, EventArgs e)
        {
            if (gridView1.PostEditor())
                gridView1.UpdateCurrentRow();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Removes only the focused row's record, even when several cells are selected, then
        /// refreshes the grid because the list does not notify it.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (gridView1.GetFocusedRow() == null) return;

            DualDrainageRecord pRec = gridView1.GetFocusedRow() as DualDrainageRecord;
            if (pRec == null) return;

            if (m_pDataInfo.DualDrainages != null)
            {
                m_pDataInfo.DualDrainages.Remove(pRec);
                gridView1.RefreshData();
            }
        }

        /// <summary>
        /// Empties the bound list in place, so the grid stays bound to the same list object.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            if (m_pDataInfo.DualDrainages == null) return;
            m_pDataInfo.DualDrainages.Clear();
            gridView1.RefreshData();
        }

        private void btnRows_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Guard order matters. An empty list, missing registration info or a failed Validate ends
        /// the handler quietly. Only a Yes answer continues, so both No and Cancel abort. SaveData
        /// runs before any geometry work, so the stored settings match what gets generated.
        /// </summary>
        private async void btnGenerate_Click(object sender, EventArgs e)
        {
            if (m_pDataInfo.DualDrainages == null || m_pDataInfo.DualDrainages.Count < 1) return;

            AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            if (!Validate()) return;

            DialogResult result = MessageBox.Show("Do you want to create dual drainage conduits?", "Dual Drainage Generator", MessageBoxButtons.YesNoCancel);
            if (result != DialogResult.Yes) return;

            if (!SaveData()) return;

            try
            {
                // Every layer or field lookup that fails shows a warning and returns before any
                // model or layer change.
                FeatureLayer pLayer = AssetModule.GetPipeLayer();
                if (pLayer == null)
                {
                    Application.ServiceModule.ShowMsg("Could not find conduit layer.", MessageCategory.Warning);
                    return;
                }

                string sAssetIDFld = pRegInfo.GetPipeAssetIDField();
                if (string.IsNullOrEmpty(sAssetIDFld))
                {
                    Application.ServiceModule.ShowMsg("Conduit ID field is empty.", MessageCategory.Warning);
                    return;
                }

                int nAssetIDFld = await LayerWrapper.FindFieldAsync(pLayer, sAssetIDFld);
                if (nAssetIDFld < 0)
                {
                    Application.ServiceModule.ShowMsg("Could not find conduit ID field.", MessageCategory.Warning);
                    return;
                }

                FeatureLayer pJunctionLayer = AssetModule.GetJunctionLayer();
                if (pJunctionLayer == null)
                {
                    Application.ServiceModule.ShowMsg("Could not find junction layer.", MessageCategory.Warning);
                    return;
                }

                string sJunctionIDFld = pRegInfo.GetJunctionAssetIDField();
                if (string.IsNullOrEmpty(sJunctionIDFld))
                {
                    Application.ServiceModule.ShowMsg("Junction ID field is empty.", MessageCategory.Warning);
                    return;
                }

                int nJunctionIDFld = await LayerWrapper.FindFieldAsync(pJunctionLayer, sJunctionIDFld);
                if (nJunctionIDFld < 0)
                {
                    Application.ServiceModule.ShowMsg("Could not find junction ID field.", MessageCategory.Warning);
                    return;
                }

                SWMMModelInfo pModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                {
                    Application.ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Warning);
                    return;
                }

                // Both dictionaries are keyed by asset id. Auxiliary junctions are added to
                // pJunctionDict as they are created, so a later record that shares an end node
                // reuses the same auxiliary junction instead of adding a second one.
                Dictionary<string, Conduit> pPipeDict = pModelInfo.GetPipeDictionary();
                Dictionary<string, Junction> pJunctionDict = pModelInfo.GetJunctionDictionary(false);

                if (pModelInfo.Conduits == null) pModelInfo.Conduits = new List<Conduit>();
                if (pModelInfo.Junctions == null) pModelInfo.Junctions = new List<Junction>();

                int nTotal = 0;

                // Geodatabase calls run on the ArcGIS Pro queued task. The two insert cursors and
                // row buffers are created once and reused for every record, and each insert
                // overwrites the buffer's shape and id fields. If either feature class is missing,
                // the lambda returns and nTotal stays 0.
                await QueuedTask.Run(async () =>
                {

                    FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                    if (pFeatureClass == null) return;

                    using InsertCursor pipeInsertCursor = pFeatureClass.CreateInsertCursor();
                    using RowBuffer pipeBuffer = pFeatureClass.CreateRowBuffer();

                    FeatureClass pJunctionFeatureClass = pJunctionLayer.GetFeatureClass();
                    if (pJunctionFeatureClass == null) return;

                    using InsertCursor junctionInsertCursor = pJunctionFeatureClass.CreateInsertCursor();
                    using RowBuffer junctionBuffer = pJunctionFeatureClass.CreateRowBuffer();

                    // A record is skipped, and not counted in nTotal, when any of the following
                    // holds: it has no asset id; its pipe is not in the model; the pipe has no
                    // from or to node; a node is not in the junction dictionary; or a line cannot
                    // be built.
                    foreach (DualDrainageRecord pRec in m_pDataInfo.DualDrainages)
                    {
                        if (string.IsNullOrEmpty(pRec.AssetId))
                        {
                            continue;
                        }

                        if (!pPipeDict.ContainsKey(pRec.AssetId))
                        {
                            continue;
                        }

                        Conduit pPipe = pPipeDict[pRec.AssetId];
                        if (pPipe == null)
                        {
                            continue;
                        }

                        if (string.IsNullOrEmpty(pPipe.FromNodeId) || string.IsNullOrEmpty(pPipe.ToNodeId))
                        {
                            continue;
                        }

                        if (!pJunctionDict.ContainsKey(pPipe.FromNodeId) || !pJunctionDict.ContainsKey(pPipe.ToNodeId))
                        {
                            continue;
                        }

                        Junction pFromJunction = pJunctionDict[pPipe.FromNodeId];
                        Junction pToJunction = pJunctionDict[pPipe.ToNodeId];

                        Polyline pPipeLine;

                        // A pipe with fewer than two stored vertices is drawn as a straight line
                        // between its two junctions, with z set to 0.
                        if (pPipe.Points == null || pPipe.Points.Count < 2)
                        {
                            List<Vertix> pPipePts = new List<Vertix>();

                            pPipePts.Add(new Vertix(pFromJunction.X, pFromJunction.Y, 0));
                            pPipePts.Add(new Vertix(pToJunction.X, pToJunction.Y, 0));

                            pPipeLine = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipePts));
                        }
                        else pPipeLine =  PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(pPipe.Points));
                        
                        if (pPipeLine == null)
                        {
                            continue;
                        }

                        LineLengthReference pReference = new LineLengthReference(pPipeLine);

                        // The minor pipe's line is offset by pRec.Distance. The second argument is
                        // true only for Parallel connections, and the third only when Side is
                        // Downstream.
                        Polyline pMajorLine = pReference.GetParallelLine(pRec.Distance, pRec.ConnectionType == DualDrainageConnectionType.Parallel, pRec.Side == DualDrainageSide.Downstream);
                        if (pMajorLine == null)
                        {
                            continue;
                        }

                        // For Parallel connections, the offset line's ends are joined to the real
                        // junction locations, so the major conduit shares its nodes with the minor
                        // pipe.
                        if (pRec.ConnectionType == DualDrainageConnectionType.Parallel)
                        {
                            MapPoint pPt1 = MapPointBuilderEx.CreateMapPoint(pFromJunction.X, pFromJunction.Y);
                            MapPoint pPt2 = MapPointBuilderEx.CreateMapPoint(pToJunction.X, pToJunction.Y);

                            pMajorLine = GISTools.ConnectEnds(pMajorLine, pPt1, pPt2, false);

                            if (pMajorLine == null)
                            {
                                continue;
                            }
                        }

                        // A conduit that already exists under MajorId is reused and updated, so
                        // running the generator again changes existing major conduits instead of
                        // adding new ones. The new conduit object is appended to the model list
                        // only.
                        Conduit pMajorConduit = null;
                        if (pPipeDict.ContainsKey(pRec.MajorId))
                        {
                            pMajorConduit = pPipeDict[pRec.MajorId];
                        }

                        if (pMajorConduit == null)
                        {
                            pMajorConduit = new Conduit();
                            pMajorConduit.AssetId = pRec.MajorId;

                            pModelInfo.Conduits.Add(pMajorConduit);
                        }

                        pMajorConduit.FromNodeId = pFromJunction.AssetId;
                        pMajorConduit.ToNodeId = pToJunction.AssetId;

                        // G2 is set to 5 only when a new cross-section is created, so an existing
                        // conduit keeps its G2. Shape, street and maximum depth are overwritten
                        // from the record on every run.
                        if (pMajorConduit.XSection == null)
                        {
                            pMajorConduit.XSection = new XSection();
                            pMajorConduit.XSection.G2 = 5;
                        }

                        pMajorConduit.XSection.Shape = pRec.Shape;
                        pMajorConduit.XSection.Street = pRec.Street;
                        pMajorConduit.DepthMax = pRec.MaxDepth;

                        // The length is copied from the minor pipe, not measured from the offset
                        // line. The inlet is reset first, so only a Separated record that names an
                        // inlet ends up with one.
                        pMajorConduit.Length = pPipe.Length;
                        pMajorConduit.Inlet = null;

                        // For Separated connections, the conduit runs between auxiliary nodes
                        // named after the real junctions, for example J12 becomes J12_AUX. Its
                        // inlet usage points at the real downstream junction.
                        if (pRec.ConnectionType == DualDrainageConnectionType.Separated)
                        {
                            pMajorConduit.FromNodeId = pFromJunction.AssetId + "_AUX";
                            pMajorConduit.ToNodeId = pToJunction.AssetId + "_AUX";

                            if (!string.IsNullOrEmpty(pRec.Inlet))
                            {
                                pMajorConduit.Inlet = new InletUsage();
                                pMajorConduit.Inlet.Node = pToJunction.AssetId;
                                pMajorConduit.Inlet.Inlet = pRec.Inlet;
                                pMajorConduit.Inlet.Number = pRec.NumOfInlet;
                            }
                        }
                        
                        // In depth-offset mode, a Parallel conduit is raised by each junction's
                        // maximum depth, which places it at rim level above the junction invert. A
                        // Separated conduit gets zero offsets, because its auxiliary junctions are
                        // created with the rim elevation as their invert. In elevation mode, both
                        // cases use the rim elevations directly.
                        if (pModelInfo.IsDepthOffset())
                        {
                            if( pRec.ConnectionType == DualDrainageConnectionType.Separated)
                            {
                                pMajorConduit.InletOffset = 0;
                                pMajorConduit.OutletOffset = 0;
                            }
                            else
                            {
                                pMajorConduit.InletOffset = pFromJunction.DepthMax;
                                pMajorConduit.OutletOffset = pToJunction.DepthMax;
                            }
                            
                        }
                        else
                        {
                            pMajorConduit.InletOffset = pFromJunction.RimElv;
                            pMajorConduit.OutletOffset = pToJunction.RimElv;
                        }
                        
                        // The model's vertices are taken from the line as it stands here. The end
                        // snapping further down in the Separated branch changes only the geometry
                        // that is written to the layer.
                        pMajorConduit.Points = GISTools.GetVertixPoints(pMajorLine);

                        if (pRec.ConnectionType == DualDrainageConnectionType.Separated)
                        {
                            // Auxiliary junctions are placed at the offset line's first and last
                            // points, with the real junction's rim elevation as their elevation
                            // and a maximum depth of 0. An auxiliary junction already in the
                            // dictionary is reused and moved.
                            ReadOnlyPointCollection pPts = pMajorLine.Points;

                            if (pPts != null && pPts.Count > 1)
                            {
                                MapPoint pFromPt = pPts[0];
                                MapPoint pToPt = pPts[pPts.Count - 1];

                                Junction pFromAuxJunction = null;
                                if (pJunctionDict.ContainsKey(pMajorConduit.FromNodeId)) pFromAuxJunction = pJunctionDict[pMajorConduit.FromNodeId];

                                if (pFromAuxJunction == null)
                                {
                                    pFromAuxJunction = new Junction();
                                    pFromAuxJunction.AssetId = pMajorConduit.FromNodeId;
                                    pModelInfo.Junctions.Add(pFromAuxJunction);
                                    pJunctionDict[pMajorConduit.FromNodeId] = pFromAuxJunction;
                                }

                                pFromAuxJunction.X = pFromPt.X;
                                pFromAuxJunction.Y = pFromPt.Y;
                                pFromAuxJunction.Elevation = pFromJunction.RimElv;
                                pFromAuxJunction.DepthMax = 0;

                                using Feature pFromAuxFeature = await LayerWrapper.GetFeatureByID(pJunctionLayer, sJunctionIDFld, pMajorConduit.FromNodeId);
                                // With no feature yet for this auxiliary id, a point feature is
                                // inserted at the line's end and flushed at once, so it is written
                                // before any later lookup of the same id. If a feature already
                                // exists, the model junction takes that feature's location, and
                                // the line's start is moved onto it.
                                if (pFromAuxFeature == null)
                                {
                                    junctionBuffer["Shape"] = pFromPt;
                                    junctionBuffer[nJunctionIDFld] = pMajorConduit.FromNodeId;

                                    junctionInsertCursor.Insert(junctionBuffer);
                                    junctionInsertCursor.Flush();
                                }
                                else
                                {
                                    MapPoint pPt = (MapPoint)pFromAuxFeature.GetShape();
                                    pFromAuxJunction.X = pPt.X;
                                    pFromAuxJunction.Y = pPt.Y;

                                    pMajorLine = GISTools.ConnectEnds(pMajorLine, pPt, null, true);
                                }

                                Junction pToAuxJunction = null;
                                if (pJunctionDict.ContainsKey(pMajorConduit.ToNodeId)) pToAuxJunction = pJunctionDict[pMajorConduit.ToNodeId];

                                if (pToAuxJunction == null)
                                {
                                    pToAuxJunction = new Junction();
                                    pToAuxJunction.AssetId = pMajorConduit.ToNodeId;
                                    pModelInfo.Junctions.Add(pToAuxJunction);
                                    pJunctionDict[pMajorConduit.ToNodeId] = pToAuxJunction;
                                }
                                pToAuxJunction.X = pToPt.X;
                                pToAuxJunction.Y = pToPt.Y;
                                pToAuxJunction.Elevation = pToJunction.RimElv;
                                pToAuxJunction.DepthMax = 0;

                                using Feature pToAuxFeature = await LayerWrapper.GetFeatureByID(pJunctionLayer, sJunctionIDFld, pMajorConduit.ToNodeId);
                                // Same handling as the upstream auxiliary junction, except that a
                                // matching existing feature moves the line's end instead of its
                                // start.
                                if (pToAuxFeature == null)
                                {
                                    junctionBuffer["Shape"] = pToPt;
                                    junctionBuffer[nJunctionIDFld] = pMajorConduit.ToNodeId;

                                    junctionInsertCursor.Insert(junctionBuffer);
                                    junctionInsertCursor.Flush();
                                }
                                else
                                {
                                    MapPoint pPt = (MapPoint)pToAuxFeature.GetShape();
                                    pToAuxJunction.X = pPt.X;
                                    pToAuxJunction.Y = pPt.Y;

                                    pMajorLine = GISTools.ConnectEnds(pMajorLine, null, pPt, true);
                                }

                                pFromAuxJunction = null;
                                pToAuxJunction = null;
                            }
                        }

                        using Feature pPipeFeature = await LayerWrapper.GetFeatureByID(pLayer, sAssetIDFld, pRec.MajorId);


                        // A conduit feature is inserted when none has MajorId as its id; otherwise
                        // the existing feature's shape is replaced. Pipe inserts are flushed once,
                        // after the loop.
                        if (pPipeFeature == null)
                        {
                            pipeBuffer["Shape"] = pMajorLine;
                            pipeBuffer[nAssetIDFld] = pRec.MajorId;

                            pipeInsertCursor.Insert(pipeBuffer);
                        }
                        else
                        {
                            pPipeFeature.SetShape(pMajorLine);
                            pPipeFeature.Store();
                        }

                        // The count covers both inserted and updated conduits.
                        nTotal++;

                        pMajorConduit = null;

                        
                    }

                    pipeInsertCursor.Flush();
                });

                // The scenario is saved, a log entry is written and the map is redrawn only when
                // at least one conduit was produced. The count message is shown even when it is 0.
                if (nTotal > 0)
                {
                    Application.AssetService.GetInstance().SaveActiveScenarioData(false);
                    Application.Logger.AddLog(LogArea.Parallel, LogAction.Create, "Dual Drainage", "", "Create dual drainages.");
                    if (MapView.Active != null) MapView.Active.RedrawAsync(true);
                }

                Application.ServiceModule.ShowMsg("Total dual drainage conduits created: " + nTotal, MessageCategory.Warning);
            }
            catch (Exception ex)
            {
                Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
        }

        /// <summary>
        /// Adds one record for each asset id returned from the pipe layer's asset id field. Ids
        /// that are empty, end with "_MAJOR" (case-insensitive), are already listed, are missing
        /// from the model, or belong to an inactive conduit are skipped.
        /// </summary>
        private async void btnLoad_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            SWMMModelInfo pSWMMModelInfo = Application.ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null)
            {
                Application.ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return;
            }

            FeatureLayer layer = AssetModule.GetPipeLayer();
            if (layer == null)
            {
                Application.ServiceModule.ShowMsg("Could not locate pipe layer.", MessageCategory.Warning);
                return;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(layer, Application.AssetService.GetInstance().AssetRegInfo.GetPipeAssetIDField());
            if (nAssetIDField < 0)
            {
                Application.ServiceModule.ShowMsg("Could not locate asset ID field.", MessageCategory.Warning);
                return;
            }

            List<string> pList = await AssetModule.GetAssetListAsync(layer, nAssetIDField, "", true, true);

            if (pList == null || pList.Count < 1)
            {
                Application.ServiceModule.ShowMsg("No conduits in selection.", MessageCategory.Warning);
                return;
            }

            Dictionary<string, Conduit> pPipeDict = pSWMMModelInfo.GetPipeDictionary();


            if (m_pDataInfo.DualDrainages == null) m_pDataInfo.DualDrainages = new List<DualDrainageRecord>();

            // The set holds only the records that existed before this load started, and it is not
            // extended while the loop runs.
            HashSet<string> pIDSet = new HashSet<string>(m_pDataInfo.DualDrainages.Select(p => p.AssetId));

            foreach (string sAssetID in pList)
            {
                if (string.IsNullOrEmpty(sAssetID))
                {
                    continue;
                }

                if( StringHandling.EndsWithString(sAssetID, "_MAJOR", StringComparison.CurrentCultureIgnoreCase))
                {
                    continue;
                }

                if(pIDSet.Contains(sAssetID))
                {
                    continue;
                }

                if (!pPipeDict.ContainsKey(sAssetID))
                {
                    continue;
                }

                if (!pPipeDict[sAssetID].Active)
                {
                    continue;
                }

                DualDrainageRecord pRec = new DualDrainageRecord();
                pRec.AssetId = sAssetID;
                // The major id is the asset id with "_MAJOR" appended, for example P100 becomes
                // P100_MAJOR. That suffix is why such ids are skipped above. Properties not set
                // here keep the record's own defaults.
                pRec.MajorId = sAssetID + "_MAJOR";
                pRec.Inlet = m_pDataInfo.DefaultInlet;

                m_pDataInfo.DualDrainages.Add(pRec); 
            }

            gridView1.RefreshData();
               
        }

        /// <summary>
        /// The form has KeyPreview set, so F1 reaches this handler from any control. The help topic
        /// depends on whether the registration is for water.
        /// </summary>
        private void frmChangeAssetID_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                var pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null) return;

                if (pRegInfo.IsWater()) AssetModule.ShowHelp(this, 57);
                else AssetModule.ShowHelp(this, 71);
            }
        }

        /// <summary>
        /// Both bulk tools work on the grid view itself, and their dialog is not shown when Init on
        /// that view returns false.
        /// </summary>
        private void btnBulkEditing_ButtonClick(object sender, EventArgs e)
        {
            frmBulkEditing pForm = new frmBulkEditing();
            if (!pForm.Init(gridView1)) return;

            pForm.ShowDialog(this);
        }

        private void mnuFieldCalculator_Click(object sender, EventArgs e)
        {
            frmFieldCalculator pForm = new frmFieldCalculator();
            if (!pForm.Init(gridView1)) return;

            pForm.ShowDialog(this);
        }

        /// <summary>
        /// Stops at the first failing record and shows one message for it. Only open cross-section
        /// shapes are allowed, and a Street shape also needs a street id. An empty list returns
        /// false with no message, so btnValidate then shows nothing.
        /// </summary>
        private bool Validate()
        {
            if (m_pDataInfo.DualDrainages == null || m_pDataInfo.DualDrainages.Count < 1) return false;

            foreach(DualDrainageRecord pRec in m_pDataInfo.DualDrainages)
            {
                if (pRec.Shape != XsectType.Rectangular_Open && pRec.Shape != XsectType.Trapezoidal &&
                    pRec.Shape != XsectType.Triangular && pRec.Shape != XsectType.Irregular && pRec.Shape != XsectType.Street)
                {
                    Application.ServiceModule.ShowMsg("Conduit " + pRec.AssetId + ": only cross-section types allowed for parallel conduits are Rectangular Open, Trapezoidal, Triangular, Irregular and Street.", MessageCategory.Warning);
                    return false;
                }

                if (pRec.Shape == XsectType.Street && string.IsNullOrEmpty(pRec.Street))
                {
                    Application.ServiceModule.ShowMsg("Conduit " + pRec.AssetId + ": street ID is empty.", MessageCategory.Warning);
                    return false;
                }
            }

            return true;
        }

        private void btnValidate_Click(object sender, EventArgs e)
        {
            if (!Validate()) return;

            MessageBox.Show("Dual Drainage settings have been successfully validated.", "Dual Drainage");
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            SaveData();
        }

        /// <summary>
        /// Any cell change, including one committed through the editor hook, marks the data as
        /// unsaved and enables Save.
        /// </summary>
        private void gridView1_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            m_bDirty = true;
            btnSave.Enabled = true;
        }

        /// <summary>
        /// Set on cell edits and cleared by Init and SaveData. Its value is kept together with the
        /// Save button's enabled state.
        /// </summary>
        bool m_bDirty = false;
    }
}
