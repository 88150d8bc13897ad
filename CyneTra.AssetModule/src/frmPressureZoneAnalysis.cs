/*
 * Finds pressure zones in the water network and lets the user inspect, map, rename and export
 * them. A run starts a background worker that walks the graph map built from m_pPZAInfo, depth
 * first from each unvisited node. The walk stops at boundary nodes (tanks and reservoirs) and
 * boundary links (pumps, chosen valves, closed pipes, check valves and selected links), so every
 * connected group becomes one ZoneInfo in m_pPZAInfo.Zones. Link zone names, tanks, reservoirs,
 * descriptions and results are then filled in, and the grid is rebound on the UI thread. Init must
 * run first because every other handler reads m_pPZAInfo. m_bDirty decides whether closing the
 * form offers to save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Application;
using CyneTra.Core.GraphTree;
using CyneTra.AssetModule.Utl;
using DevExpress.XtraTreeList.Data;
using CyneTra.Editor;
using System.Windows.Threading;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Window for tracing pressure zones over the graph map and showing, mapping, renaming and
    /// exporting them. Results live in m_pPZAInfo.Zones.
    /// </summary>
    public class frmPressureZoneAnalysis : Form
    {
        /// <summary>
        /// Set by a run, the options dialog, clear, delete, any cell edit and rename. Cleared only
        /// by SaveData. FormClosing asks about saving only while it is true.
        /// </summary>
        private bool m_bDirty = false;

        /// <summary>
        /// Rebuilt from m_pPZAInfo at the start of each run. The trace keeps its progress in the
        /// Visited flags of this map's nodes.
        /// </summary>
        CyneTra.Core.GraphTree.Map m_pGraphMap = null;
        /// <summary>
        /// Zone currently being traced. TraceZone writes into it rather than into a parameter.
        /// </summary>
        ZoneInfo m_pZone = null;
        /// <summary>
        /// Assigned in Init and shared with the options, plot, map and export dialogs. Its option
        /// flags decide what counts as a boundary, and its Zones list is the grid's data source.
        /// </summary>
        PZAInfo m_pPZAInfo;

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripButton btnGraph;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewReport;
        private System.Windows.Forms.ToolStripButton btnSelect;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.ToolStripButton btnClearSelection;
        private System.Windows.Forms.ToolStripButton btnSelectAll;
        private System.Windows.Forms.ToolStripButton btnDeselectAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnResetMap;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripDropDownButton btnExport;
        private System.Windows.Forms.ToolStripMenuItem mnuNode;
        private System.Windows.Forms.ToolStripMenuItem mnuLink;
        private System.Windows.Forms.ToolStripButton btnRename;
        /// <summary>
        /// Designer container, released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public frmPressureZoneAnalysis()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds the zone list to the grid and sets unit captions. Returns false, leaving the grid
        /// unbound, when there is no asset registry.
        /// </summary>
        public bool Init(PZAInfo pPZAInfo)
        {
            // Without an asset registry the form stays unbound, and m_pPZAInfo is never set.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            this.m_pPZAInfo = pPZAInfo;
            // Figures are recomputed only for zones loaded with the info. An empty or null list
            // skips this.
            if (m_pPZAInfo.Zones != null && m_pPZAInfo.Zones.Count > 0)
            {
                PZAUtl.ComputeZoneResults(m_pPZAInfo);
            }
            // The grid needs a non-null list to bind to, even when no analysis has run yet.
            if (m_pPZAInfo.Zones == null) m_pPZAInfo.Zones = new List<ZoneInfo>();
            // The grid is bound to this list object itself, so in-place changes such as Clear show
            // after a refresh. A run replaces the list and therefore rebinds the grid.
            grid.DataSource = m_pPZAInfo.Zones;
            grid.ForceInitialize();

            // Columns exist only after ForceInitialize has populated them from the data source.
            // Lengths and heads use ft or m, and flows use the model's flow unit.
            if (gridViewReport.Columns.Count > 0)
            {
                // Unit system and flow unit come from the loaded model, so the captions follow
                // whatever model is open when Init runs.
                bool bUSUnit = ModelWrapper.IsUSUnit();
                FlowUnit pFlowUnit = ModelWrapper.GetFlowUnit();

                gridViewReport.Columns["Length"].Caption = "Length" + (bUSUnit ? " (ft)":" (m)");
                gridViewReport.Columns["MinElv"].Caption = "Min Elevation" + (bUSUnit ? " (ft)" : " (m)");
                gridViewReport.Columns["MaxElv"].Caption = "Max Elevation" + (bUSUnit ? " (ft)" : " (m)");
                gridViewReport.Columns["MinHead"].Caption = "Min Head" + (bUSUnit ? " (ft)" : " (m)");
                gridViewReport.Columns["MaxHead"].Caption = "Max Head" + (bUSUnit ? " (ft)" : " (m)");

                gridViewReport.Columns["Supply"].Caption = "Supply (" + pFlowUnit.ToString() + ")";
                gridViewReport.Columns["Demand"].Caption = "Demand (" + pFlowUnit.ToString() + ")";
                gridViewReport.Columns["Inflow"].Caption = "Inflow (" + pFlowUnit.ToString() + ")";
                gridViewReport.Columns["Outflow"].Caption = "Outflow (" + pFlowUnit.ToString() + ")";
            }

            // Every later editor is hooked through this event, so edits commit value by value.
            gridViewReport.ShownEditor += GridView_ShownEditor;

            return true;
        }

        /// <summary>
        /// Hooks each editor as it is shown so an edit is posted on every value change, not only
        /// when the cell loses focus.
        /// </summary>
        private void GridView_ShownEditor(object sender, EventArgs e)
        {
            // Runs each time an editor opens, attaching the change handler to that editor
            // instance.
            gridViewReport.ActiveEditor.EditValueChanged += ActiveEditor_EditValueChanged;
        }

        private void ActiveEditor_EditValueChanged(object sender, EventArgs e)
        {
            // PostEditor writes the editor value into the bound ZoneInfo. The row is updated only
            // when that post succeeds, so a rejected value leaves the row as it was.
            if (gridViewReport.PostEditor())
                gridViewReport.UpdateCurrentRow();
        }        

        /// <summary>
        /// Only clears the dirty flag and reports success, so callers never see false from it. The
        /// database write happens in FormClosing through SavePZAInfoToDB.
        /// </summary>
        bool SaveData()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // need save back to database only
            m_bDirty = false;

            return true;
        }

        /// <summary>
        /// SaveData clears the dirty flag before the run. The flag is set again as soon as the
        /// progress window is shown, not when tracing finishes.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (!SaveData())  return;

            // The status object carries the caption, step count, message and highest percentage
            // that DoWorkRun updates through frmCreateProgressStatus.GetInstance().
            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Pressure Zone Analysis Status");

            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            // The tracing code runs as the progress window's DoWork handler, so it executes on
            // that worker's thread and not on the UI thread.
            frm.BackgroundWorker.DoWork += DoWorkRun;
            // If the progress window refuses to initialise, the handler returns with the dirty
            // flag already cleared by SaveData.
            if (!frm.Init(pProgressInfo, true)) return;
            // Show is modeless, so this handler returns while the progress window stays open.
            frm.Show();

            m_bDirty = true;
        }

        private async void DoWorkRun(object sender, DoWorkEventArgs e)
        {
            // When the sender is not a BackgroundWorker, worker is null and the progress and
            // cancellation steps are skipped, but tracing still runs.
            BackgroundWorker worker = sender as BackgroundWorker;
            try
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                // With no model loaded the handler returns before the zone list is touched, so
                // earlier results stay.
                if (pModelInfo == null) return;

                // The sets start empty so the later Contains checks work when the model has no
                // tanks or reservoirs.
                HashSet<string> pTankSet = new HashSet<string>();
                HashSet<string> pResSet = new HashSet<string>();

                // Only active tanks and reservoirs are listed per zone. The boundary node test in
                // GetBoundaryNodes does not filter on Active.
                if (pModelInfo.Tanks != null && pModelInfo.Tanks.Count > 0)
                    pTankSet = new HashSet<string>(pModelInfo.Tanks.Where(p => p.Active).Select(p => p.AssetId));
                if (pModelInfo.Reservoirs != null && pModelInfo.Reservoirs.Count > 0)
                    pResSet = new HashSet<string>(pModelInfo.Reservoirs.Where(p => p.Active).Select(p => p.AssetId));

                // A map with no node list ends the run here, again leaving the previous zones in
                // place.
                m_pGraphMap = PZAUtl.CreateTreeMap(m_pPZAInfo);
                if (m_pGraphMap.Nodes == null) return;

                // Descriptions are read from the old zones before the list is replaced, keyed by
                // zone name. A new zone that gets an old name, for example PZ2, takes PZ2's
                // earlier description even if it now covers a different area.
                Dictionary<string, string> pDescriptDict = null;
                if (m_pPZAInfo.SaveDescription)
                {
                    pDescriptDict = m_pPZAInfo.GetZoneDesciptDictionary();
                }

                // Used both as the progress step count and as the divisor for the percentage
                // below.
                int nTotal = m_pGraphMap.Nodes.Count;
                int nZoneCounter = 0;

                // Earlier results are discarded before tracing. The grid is rebound to the new
                // list on the UI thread at the end.
                m_pPZAInfo.Zones = new List<ZoneInfo>();

                if (worker != null)
                {
                    // Sets the progress total and message on the shared progress window instance.
                    frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = nTotal;
                    frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Tracing pressure zones ...";
                }

                // turn closed pipes active if checked for pressure zone analysis
                bool bRefreshOutput = false;
                int nActiveTimeStep = 0;
                System.Windows.Application.Current.Dispatcher.Invoke(() => { nActiveTimeStep = ModelWrapper.GetActiveTimeStep(); });
                // Boundary pipes come from the current output Status, so the output is switched to
                // the analysis time step before GetBoundaryLinks reads it. The active step was
                // read above through the dispatcher because this runs on a worker thread. The step
                // is restored only after tracing and the tank and reservoir pass.
                if (m_pPZAInfo.ClosedPipes && !m_pPZAInfo.ClosedInitStatus &&
                    (m_pPZAInfo.TimeStep != nActiveTimeStep))
                {
                    AssetModule.RefreshTimeStepOutput(m_pPZAInfo.TimeStep, false);
                    bRefreshOutput = true;
                }

                // Lookup from node name to graph node. Model asset IDs are used as keys in it when
                // tanks and reservoirs are checked.
                Dictionary<string, CyneTra.Core.GraphTree.Node> pNodeDict = m_pGraphMap.GetNodeDictionary();
                // Boundary nodes depend only on the graph and the options. Boundary links are
                // computed after the time-step switch above because closed-pipe status can come
                // from the output.
                HashSet<string> pBoundaryNodes = GetBoundaryNodes(pModelInfo, pNodeDict);
                HashSet<string> pBoundaryLinks = GetBoundaryLinks(pModelInfo);
                
                int nCounter = 0;
                // Each node in turn can seed a new zone. Nodes reached by an earlier trace are
                // skipped through their Visited flag.
                foreach (CyneTra.Core.GraphTree.Node pNode in m_pGraphMap.Nodes)
                {
                    if (worker != null)
                    {
                        if (worker.CancellationPending)
                        {
                            // Cancelling leaves the loop, but the naming pass, output restore,
                            // result computation and grid rebind below still run for the zones
                            // traced so far.
                            e.Cancel = true;
                            break;
                        }
                    }
                    // Integer percentage of nodes visited so far. For example, 37 of 250 nodes
                    // gives 14. Progress is reported only when this exceeds the highest value
                    // already reached. With zero nodes the loop never runs, so there is no
                    // division.
                    int percentComplete = 100 * nCounter / nTotal;
                    if (worker != null)
                    {
                        if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                        {
                            frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                            worker.ReportProgress(percentComplete);
                        }
                    }
                    nCounter ++;
                    // Nodes already absorbed by an earlier zone, including boundary nodes, start
                    // no new zone.
                    if (pNode.Visited || pBoundaryNodes.Contains(pNode.Name)) continue;

                    // Each zone starts with empty collections because TraceZone adds to them
                    // without null checks.
                    m_pZone = new ZoneInfo();
                    m_pZone.Nodes = new HashSet<string>();
                    m_pZone.Links = new HashSet<string>();
                    m_pZone.BoundaryNodes = new List<string>();
                    m_pZone.BoundaryLinks = new List<string>();
                    m_pZone.InboundLinks = new List<ZoneLink>();
                    m_pZone.OutboundLinks = new List<ZoneLink>();

                    CyneTra.Core.GraphTree.Node pFirstNode = pNode;
                    // The bounding box starts as the seed node's point, and TraceZone widens it as
                    // members are added.
                    m_pZone.MinX = pFirstNode.Point.X;
                    m_pZone.MaxX = pFirstNode.Point.X;
                    m_pZone.MinY = pFirstNode.Point.Y;
                    m_pZone.MaxY = pFirstNode.Point.Y;

                    // A trace that throws returns false. That zone is dropped and the name counter
                    // does not advance, so names stay consecutive.
                    if (TraceZone(pFirstNode, pBoundaryNodes, pBoundaryLinks))
                    {
                        // Names are the prefix plus a counter from 1 that advances only for traces
                        // that succeed. For example, prefix "PZ" gives PZ1, PZ2, PZ3.
                        m_pZone.Name = m_pPZAInfo.ZonePrefix + (++nZoneCounter).ToString();
                        m_pPZAInfo.Zones.Add(m_pZone);
                    }
                }

                // populate names for inbound zone and outbound zone
                if (m_pPZAInfo.Zones.Count > 0)
                {
                    // Link endpoints were stored as node names during tracing. This pass turns
                    // them into zone names: the owning zone on one side, and GetZoneName applied
                    // to the far-end node on the other.
                    foreach (ZoneInfo pZone in m_pPZAInfo.Zones)
                    {
                        if (pZone.OutboundLinks != null && pZone.OutboundLinks.Count > 0)
                        {
                            foreach (ZoneLink outLink in pZone.OutboundLinks)
                            {
                                outLink.FromZone = pZone.Name;
                                outLink.ToZone = m_pPZAInfo.GetZoneName(outLink.ToNode);
                            }
                        }
                        if (pZone.InboundLinks != null && pZone.InboundLinks.Count > 0)
                        {
                            foreach (ZoneLink inLink in pZone.InboundLinks)
                            {
                                inLink.FromZone = m_pPZAInfo.GetZoneName(inLink.FromNode);
                                inLink.ToZone = pZone.Name;
                            }
                        }

                        // check if certain nodes are tanks and reservoirs
                        pZone.Tanks = new List<PZADataPoint>();
                        pZone.Reservoirs = new List<PZADataPoint>();
                        if (pZone.Nodes != null && pZone.Nodes.Count > 0)
                        {
                            foreach (string sNode in pZone.Nodes)
                            {
                                // Because of the else-if, an ID present in both the tank set and
                                // the reservoir set is listed only as a tank.
                                if (pTankSet.Contains(sNode))
                                {
                                    // A tank or reservoir that is missing from the graph, or has
                                    // no connections, is skipped without a message.
                                    if (!pNodeDict.ContainsKey(sNode)) continue;
                                    CyneTra.Core.GraphTree.Node pTNode = pNodeDict[sNode];
                                    if (pTNode.Connections == null || pTNode.Connections.Count < 1) continue;
                                    // The tank's first connection is reported as the link it
                                    // attaches through.
                                    CyneTra.Core.GraphTree.Edge pConnect = pTNode.Connections[0];
                                    pZone.Tanks.Add(new PZADataPoint() { AssetID = sNode, Type = PZADataType.Tank , LinkType = pConnect.AssetType, LinkID = pConnect.Name});
                                }
                                else if (pResSet.Contains(sNode))
                                {
                                    if (!pNodeDict.ContainsKey(sNode)) continue;
                                    CyneTra.Core.GraphTree.Node pTNode = pNodeDict[sNode];
                                    if (pTNode.Connections == null || pTNode.Connections.Count < 1) continue;
                                    CyneTra.Core.GraphTree.Edge pConnect = pTNode.Connections[0];
                                    pZone.Reservoirs.Add(new PZADataPoint() { AssetID = sNode, Type = PZADataType.Reservoir , LinkType = pConnect.AssetType, LinkID = pConnect.Name});
                                }
                            }
                        }
                        // fill the description
                        if (pDescriptDict != null && pDescriptDict.ContainsKey(pZone.Name)) pZone.Description = pDescriptDict[pZone.Name];
                    }
                }
                // Puts the output back on the step that was active before the run, but only if
                // this run changed it.
                if( bRefreshOutput)
                {
                    AssetModule.RefreshTimeStepOutput(nActiveTimeStep, false);
                }
                PZAUtl.ComputeZoneResults(m_pPZAInfo);
                // Grid access must happen on the UI thread because this handler runs on the
                // background worker.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // The worker thread replaced the Zones list, so the grid is pointed at the new
                    // object before it is refreshed.
                    grid.DataSource = m_pPZAInfo.Zones;
                    grid.RefreshDataSource();

                    Logger.AddLog(LogArea.Model, LogAction.Run, "Pressure Zone Analysis", "", "Run Pressure Zone Analysis.");
                });
            }
            catch (Exception ex)
            {
                // Zones traced before the failure remain in m_pPZAInfo.Zones, but the grid is not
                // rebound on this path.
                ServiceModule.ShowMsg(ex.Message);
            }
        }

        /// <summary>
        /// Depth-first trace from pFirstNode into m_pZone, which the caller must create first.
        /// Boundary links are recorded but never crossed. Boundary nodes join the zone and are
        /// marked Visited but are not expanded, so each one belongs to the first zone that reaches
        /// it. The zone-side end of every inbound or outbound link is stored as pFirstNode, a
        /// member of the zone, so the later name pass can resolve it. Returns false only when an
        /// exception was caught, and any nodes marked Visited before that stay marked.
        /// </summary>
        bool TraceZone(CyneTra.Core.GraphTree.Node pFirstNode, 
            HashSet<string> pBoundNodes,
            HashSet<string> pBoundLinks)
        {
            try
            {
                // An explicit stack keeps the walk's depth independent of how large a zone is.
                Stack<CyneTra.Core.GraphTree.Node> curNodes = new Stack<CyneTra.Core.GraphTree.Node>();
                curNodes.Push(pFirstNode);

                while (curNodes.Count > 0)
                {
                    CyneTra.Core.GraphTree.Node curNode = curNodes.Pop();
                    // Visited is set on pop, so a node pushed twice is marked by whichever pop
                    // comes first.
                    curNode.Visited = true;
                    // The same node can be pushed more than once before it is popped, so
                    // membership and the bounding box are updated only on its first pop.
                    if (!m_pZone.Nodes.Contains(curNode.Name))
                    {
                        m_pZone.Nodes.Add(curNode.Name);
                        if (m_pZone.MinX > curNode.Point.X) m_pZone.MinX = curNode.Point.X;
                        if (m_pZone.MaxX < curNode.Point.X) m_pZone.MaxX = curNode.Point.X;
                        if (m_pZone.MinY > curNode.Point.Y) m_pZone.MinY = curNode.Point.Y;
                        if (m_pZone.MaxY < curNode.Point.Y) m_pZone.MaxY = curNode.Point.Y;
                    }

                    // A node with no connections still joins the zone, as a zone of one node when
                    // it is the seed.
                    if (curNode.Connections == null || curNode.Connections.Count < 1) continue;

                    // found all connected nodes and links
                    foreach (CyneTra.Core.GraphTree.Edge pLink in curNode.Connections)
                    {
                        // Boundary links are added to Links too, so every link is handled once per
                        // zone even when both of its end nodes are reached.
                        if (m_pZone.Links.Contains(pLink.Name)) continue;   // link already becomes part of the zone

                        // A boundary link is recorded but its far node is not pushed, which is
                        // what separates two zones.
                        if (pBoundLinks.Contains(pLink.Name))
                        {
                            // a boundary link found
                            if (m_pZone.BoundaryLinks.Contains(pLink.Name)) continue;   // link already becomes part of zone boundary
                            m_pZone.BoundaryLinks.Add(pLink.Name);
                            // Direction > 0 marks flow leaving this zone. Zero or negative is
                            // recorded as inbound.
                            if (pLink.Direction > 0)
                            {
                                // Example: a zone seeded at J1 reaches pump P1 from J7, and P1 has
                                // Direction 1 towards J9. The outbound entry is then P1 from J1 to
                                // J9, with J1 standing for the zone.
                                m_pZone.OutboundLinks.Add(new ZoneLink() { AssetId = pLink.Name, AssetType = pLink.AssetType, FromNode = pFirstNode.Name, ToNode = pLink.ConnectedNode.Name });
                            }
                            else 
                            {
                                m_pZone.InboundLinks.Add(new ZoneLink() { AssetId = pLink.Name, AssetType = pLink.AssetType, FromNode = pLink.ConnectedNode.Name, ToNode = pFirstNode.Name});
                            }
                            m_pZone.Links.Add(pLink.Name);
                        }
                        else
                        {
                            // The far end of the link, as seen from curNode.
                            CyneTra.Core.GraphTree.Node pConnectedNode = pLink.ConnectedNode;
                            // The neighbour is already traced, either into this zone or into an
                            // earlier one, so the link is kept as a member but the node is not
                            // pushed again.
                            if (pConnectedNode != null && pConnectedNode.Visited)
                            {
                                m_pZone.Links.Add(pLink.Name);
                                continue;
                            }
                            else if (pBoundNodes.Contains(pConnectedNode.Name))
                            {
                                m_pZone.BoundaryNodes.Add(pConnectedNode.Name);
                                m_pZone.Nodes.Add(pConnectedNode.Name);
                                pConnectedNode.Visited = true;

                                if (pLink.Direction > 0)
                                {
                                    m_pZone.OutboundLinks.Add(new ZoneLink() { AssetId = pLink.Name, AssetType = pLink.AssetType, FromNode = pFirstNode.Name, ToNode = pLink.ConnectedNode.Name });
                                }
                                else
                                {
                                    m_pZone.InboundLinks.Add(new ZoneLink() { AssetId = pLink.Name, AssetType = pLink.AssetType, FromNode = pLink.ConnectedNode.Name, ToNode = pFirstNode.Name });
                                }
                                continue;
                            }

                            // An ordinary link joins the zone and its neighbour is queued. A
                            // neighbour queued twice is deduplicated when popped.
                            m_pZone.Links.Add(pLink.Name);
                            curNodes.Push(pLink.ConnectedNode);
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the IDs of tanks and reservoirs, for the types switched on in the options, whose
        /// graph node has two or more connections.
        /// </summary>
        HashSet<string> GetBoundaryNodes(WaterModelInfo pModelInfo, Dictionary<string, CyneTra.Core.GraphTree.Node> pNodeDict)
        {
            HashSet<string> pSet = new HashSet<string>();
            if (m_pPZAInfo.Reservoirs)
            {
                if (pModelInfo.Reservoirs != null)
                {
                    foreach (Reservoir pRes in pModelInfo.Reservoirs)
                    {
                        // Assets that are not in the graph cannot stop a trace, so they are left
                        // out.
                        if (!pNodeDict.ContainsKey(pRes.AssetId)) continue; // no data / no need
                        // A tank or reservoir with fewer than two connections cannot separate two
                        // parts of the network, so it is not treated as a boundary.
                        if (pNodeDict[pRes.AssetId].Connections == null || pNodeDict[pRes.AssetId].Connections.Count < 2) continue; // just a hydrant
                        pSet.Add(pRes.AssetId);
                    }
                }
            }
            if (m_pPZAInfo.Tanks)
            {
                if (pModelInfo.Tanks != null)
                {
                    foreach (Tank pTank in pModelInfo.Tanks)
                    {
                        if (!pNodeDict.ContainsKey(pTank.AssetId)) continue; // no data / no need
                        if (pNodeDict[pTank.AssetId].Connections == null || pNodeDict[pTank.AssetId].Connections.Count < 2) continue; // just a hydrant
                        pSet.Add(pTank.AssetId);
                    }
                }
            }
            return pSet;
        }

        /// <summary>
        /// Returns the IDs of links the trace must never cross. The result is the union of every
        /// category switched on below.
        /// </summary>
        HashSet<string> GetBoundaryLinks(WaterModelInfo pModelInfo)
        {
            HashSet<string> pSet = new HashSet<string>();
            if (m_pPZAInfo.Pumps)
            {
                if (pModelInfo.Pumps != null)
                {
                    // Every pump counts when the pump option is on, whatever its status.
                    foreach (Pump pPump in pModelInfo.Pumps) { pSet.Add(pPump.AssetId); }
                }
            }
            if ( pModelInfo.Valves != null)
            {
                foreach (Valve pValve in pModelInfo.Valves)
                {
                    // The numeric value of the valve type picks the option flag, so the Valves
                    // array must have an entry for each type value.
                    int nType = (int)pValve.ValveType;
                    // Valves is indexed by the numeric value of ValveType. Each flag selects which
                    // valve types count as boundaries.
                    if (m_pPZAInfo.Valves[nType])
                    {
                        // With ClosedTCVOnly set, a TCV is a boundary only when its initial status
                        // is CLOSED. Other selected types always are.
                        if (pValve.ValveType == ValveType.TCV && m_pPZAInfo.ClosedTCVOnly)
                        {
                            if (pValve.InitialStatus == ValveStatus.CLOSED) pSet.Add(pValve.AssetId);
                        }
                        else pSet.Add(pValve.AssetId);
                    }
                }
            }
            // Closed pipes are included only when this option is set. ClosedInitStatus then picks
            // the source of the status.
            if (m_pPZAInfo.ClosedPipes)
            {
                if (pModelInfo.Pipes != null)
                {
                    foreach (Pipe pPipe in pModelInfo.Pipes) 
                    {
                        // ClosedInitStatus chooses between the initial pipe status and the status
                        // in the currently loaded time-step output.
                        if (m_pPZAInfo.ClosedInitStatus)
                        {
                            if (pPipe.InitialStatus == LinkStatus.CLOSED) pSet.Add(pPipe.AssetId);
                        }
                        else
                        {
                            // Output status is compared as text, so only an exact "Closed"
                            // matches.
                            if (pPipe.Status == "Closed") pSet.Add(pPipe.AssetId);
                        }
                    }
                }
            }
            // Pipes with a check valve are boundaries whatever their open or closed state.
            if (m_pPZAInfo.CheckValve)
            {
                if (pModelInfo.Pipes != null)
                {
                    foreach (Pipe pPipe in pModelInfo.Pipes)
                    {
                        if (pPipe.CheckValve)
                        {
                            if (pSet.Contains(pPipe.AssetId)) continue ;
                            pSet.Add(pPipe.AssetId);
                        }
                    }
                }
            }

            // Links in the named selection for asset types 3 to 5 are added as extra boundaries.
            // The set already ignores duplicates.
            if (!string.IsNullOrWhiteSpace(m_pPZAInfo.BoundarySelectionID))
            {
                // The same selection is fetched on each pass. Only the asset type asked for in
                // GetAssetIDs changes between passes.
                for (int nType = 3; nType <= 5; nType++)
                {
                    SelectionInfo pInfo = AssetService.GetInstance().GetSelectionInfo(m_pPZAInfo.BoundarySelectionID);
                    if (pInfo != null)
                    {
                        HashSet<string> pIDSet = pInfo.GetAssetIDs(nType);
                        if (pIDSet != null)
                        {
                            foreach (string t in pIDSet)
                            {
                                if (pSet.Contains(t)) continue;
                                pSet.Add(t);
                            }
                        }
                    }
                }
            }

            return pSet;
        }
        private void btnOptions_Click(object sender, EventArgs e)
        {
            // The options dialog edits m_pPZAInfo directly. The form is marked dirty whatever the
            // dialog returns, and new options apply only to the next run.
            frmPressureZoneAnalysisOptions frm = new frmPressureZoneAnalysisOptions();
            if (!frm.Init(m_pPZAInfo)) return;
            frm.ShowDialog(this);
            m_bDirty = true;
        }

        /// <summary>
        /// The zone's bounding box from the trace becomes the zoom envelope. ArcGIS geometry and
        /// map calls run on QueuedTask.
        /// </summary>
        private async void btnZoom_Click(object sender, EventArgs e)
        {
            // Zoom, highlight and rename all act on the focused row only.
            if (gridViewReport.GetFocusedRow() == null) return;
            ZoneInfo pRec = gridViewReport.GetFocusedRow() as ZoneInfo;
            if (pRec == null) return;

            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                // A single-node zone has equal minimum and maximum values, which gives a zero-size
                // envelope.
                ArcGIS.Core.Geometry.Envelope pEnvelope = ArcGIS.Core.Geometry.EnvelopeBuilderEx.CreateEnvelope(pRec.MinX, pRec.MinY, pRec.MaxX, pRec.MaxY);
                AssetModule.ZoomTo(pEnvelope);
            });
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            if (m_pPZAInfo == null || m_pPZAInfo.Zones == null) return;

            // Empties the bound list in place, so a refresh is enough and no rebind is needed.
            m_pPZAInfo.Zones.Clear();
            grid.RefreshDataSource();

            m_bDirty = true;
        }

        /// <summary>
        /// Only marks the data as changed.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            m_bDirty = true;
        }

        private void btnGraph_Click(object sender, EventArgs e)
        {
            // The plot dialog reads the same PZA info and is shown modally without an owner.
            frmPressureZoneAnalysisPlot frm = new frmPressureZoneAnalysisPlot();
            if (!frm.Init(m_pPZAInfo)) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// Yes saves, refreshing the info tables first when InfoTableUpdate is set. Cancel keeps
        /// the form open. No closes without saving.
        /// </summary>
        private void frmPressureZoneAnalysis_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Nothing was changed since the last save or run, so the form closes without asking.
            if (!m_bDirty) return;

            DialogResult ret = MessageBox.Show("Do you want to save changes of the Pressure Zone Analysis data?", "Pressure Zone Analysis", MessageBoxButtons.YesNoCancel);
            if (ret == DialogResult.Yes)
            {
                // SaveData always returns true, so the Yes path continues to the info tables and
                // the database save.
                if (!SaveData()) e.Cancel = true;
                else
                {
                    if(m_pPZAInfo.InfoTableUpdate) PZAUtl.PopulateInfoTables(m_pPZAInfo);
                    // The whole PZA info, zones and options together, goes to the database in one
                    // call.
                    bool bFlag = AssetService.GetInstance().SavePZAInfoToDB(m_pPZAInfo);
                    // The save shows its own message when it fails.
                    if (!bFlag) e.Cancel = true;
                }
            }
            else if (ret == DialogResult.Cancel) e.Cancel = true;
        }

        /// <summary>
        /// The map selection is replaced, not extended: it is cleared, then the zone's nodes and
        /// links are added.
        /// </summary>
        private async void btnSelect_Click(object sender, EventArgs e)
        {
            if (gridViewReport.GetFocusedRow() == null) return;
            ZoneInfo pRec = gridViewReport.GetFocusedRow() as ZoneInfo;
            if (pRec == null) return;

            // Zone member sets are copied into lists for the selection calls.
            List<string> pAssetNodeList = pRec.Nodes.ToList();
            List<string> pAssetLinkList = pRec.Links.ToList();

            // The old selection is cleared first, then nodes are added and links after them. The
            // first argument picks nodes (true) or links (false).
            GISTools.ClearSelection();

            await AssetModule.AddAssetListSelection(true, pAssetNodeList, true);
            await AssetModule.AddAssetListSelection(false, pAssetLinkList, true);
        }       

        /// <summary>
        /// Color coding covers only zones with Active set, so at least one must be ticked.
        /// </summary>
        private async void btnMap_Click(object sender, EventArgs e)
        {
            if (!(m_pPZAInfo != null && m_pPZAInfo.Zones != null) ||
                m_pPZAInfo.Zones.Count < 1) return;

            // The Active check box on each row marks the zones to map. The check runs here so the
            // map call never gets an empty set.
            if (!m_pPZAInfo.Zones.Any(p => p.Active))
            {
                ServiceModule.ShowMsg("No pressure zones have been selected.");
                return;
            }

            // The wait cursor covers only the awaited map call.
            UseWaitCursor = true;
            await PZAUtl.CreatePressureZoneMapAsync(m_pPZAInfo);
            UseWaitCursor = false;
        }

        private async void btnClearSelection_Click(object sender, EventArgs e)
        {
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                // The selection is cleared on the ArcGIS worker thread and only when the active
                // view has a map.
                if (ArcGIS.Desktop.Mapping.MapView.Active.Map != null)
                {
                    ArcGIS.Desktop.Mapping.MapView.Active.Map.SetSelection(null);
                }
            });
        }

        private void gridViewReport_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            // Any cell edit, including ticking Active, marks the data as changed.
            m_bDirty = true;
        }

        /// <summary>
        /// Active drives Color Code and GIS export. This needs RefreshData because the list items
        /// are changed directly.
        /// </summary>
        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            // After Init, Zones is never null, so only its count is checked here.
            if (m_pPZAInfo == null || m_pPZAInfo.Zones.Count < 1) return;

            foreach (ZoneInfo pZone in m_pPZAInfo.Zones)
            {
                pZone.Active = true;
            }
            gridViewReport.RefreshData();
        }

        private void btnDeselectAll_Click(object sender, EventArgs e)
        {
            if (m_pPZAInfo == null || m_pPZAInfo.Zones.Count < 1) return;

            foreach (ZoneInfo pZone in m_pPZAInfo.Zones)
            {
                pZone.Active = false;
            }
            gridViewReport.RefreshData();
        }

        private void btnResetMap_Click(object sender, EventArgs e)
        {
            AssetModule.HidePressureZoneDisplay();
        }

        /// <summary>
        /// MultiSelect is enabled only long enough to select and copy every row, then single
        /// selection is restored.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            // CopyToClipboard copies only selected rows, which is why multi-selection is enabled
            // for the duration of the copy.
            gridViewReport.OptionsSelection.MultiSelect = true;
            this.gridViewReport.SelectAll();
            gridViewReport.CopyToClipboard();
            gridViewReport.OptionsSelection.MultiSelect = false;
        }

        private async void mnuNode_Click(object sender, EventArgs e)
        {
            // Node export needs the registry for its layer name and ID field defaults.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            if (!(m_pPZAInfo != null && m_pPZAInfo.Zones != null) ||
                m_pPZAInfo.Zones.Count < 1) return;

            if (!m_pPZAInfo.Zones.Any(p => p.Active))
            {
                ServiceModule.ShowMsg("No pressure zones have been selected.");
                return;
            }
            // Rows come from the PZA info, and the Active guard above is required before they are
            // requested.
            List<AssetZoneInfo> pDataList = m_pPZAInfo.GetNodeAssetZoneInfos();
            if (pDataList == null || pDataList.Count < 1)
            {
                ServiceModule.ShowMsg("Node zone information is empty.");
                return;
            }
            // Export settings are created on first use from the registry defaults and kept on the
            // PZA info, so later exports reuse the user's choices.
            if (m_pPZAInfo.NodeGISExportSettings == null)
            {
                m_pPZAInfo.NodeGISExportSettings = new GISExportSettings();
                // Default node target: layer index 0 with the junction asset ID field.
                m_pPZAInfo.NodeGISExportSettings.Table = pRegInfo.GetLayerName(0);
                m_pPZAInfo.NodeGISExportSettings.IDField = pRegInfo.GetJunctionAssetIDField();
            }
            frmExportToGIS frm = new frmExportToGIS();
            // If the export dialog cannot initialise, no dialog is shown and the settings stay as
            // they are.
            if (!await frm.Init(pDataList, "AssetID", m_pPZAInfo.NodeGISExportSettings)) return;

            frm.ShowDialog(this);
        }

        private async void mnuLink_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            if (!(m_pPZAInfo != null && m_pPZAInfo.Zones != null) ||
                m_pPZAInfo.Zones.Count < 1) return;

            if (!m_pPZAInfo.Zones.Any(p => p.Active))
            {
                ServiceModule.ShowMsg("No pressure zones have been selected.");
                return;
            }

            // Same flow as the node export, but with link rows.
            List<AssetZoneInfo> pDataList = m_pPZAInfo.GetLinkAssetZoneInfos();
            if (pDataList == null || pDataList.Count < 1)
            {
                ServiceModule.ShowMsg("Link zone information is empty.");
                return;
            }
            // Same first-use default as the node export, using layer index 5 and the pipe ID
            // field.
            if (m_pPZAInfo.LinkGISExportSettings == null)
            {
                m_pPZAInfo.LinkGISExportSettings = new GISExportSettings();
                m_pPZAInfo.LinkGISExportSettings.Table = pRegInfo.GetLayerName(5);
                m_pPZAInfo.LinkGISExportSettings.IDField = pRegInfo.GetPipeAssetIDField();
            }
            frmExportToGIS frm = new frmExportToGIS();
            if (!await frm.Init(pDataList, "AssetID", m_pPZAInfo.LinkGISExportSettings)) return;

            frm.ShowDialog(this);
        }

        /// <summary>
        /// Renames the focused zone and rewrites every link endpoint that carried the old name.
        /// Nothing else that stores zone names is changed.
        /// </summary>
        private void btnRename_Click(object sender, EventArgs e)
        {
            if (gridViewReport.GetFocusedRow() == null) return;
            ZoneInfo pRec = gridViewReport.GetFocusedRow() as ZoneInfo;
            if (pRec == null) return;

            // Renaming needs at least one zone in the list to check the new name against.
            if (m_pPZAInfo.Zones == null || m_pPZAInfo.Zones.Count < 1) return;

            string sOldName = pRec.Name;
            string sOldDescription = pRec.Description;
            if (string.IsNullOrEmpty(sOldName)) return;

            // a map of existing names
            var pNameSet = m_pPZAInfo.Zones.Select(x => x.Name).ToHashSet();
            frmChangeName frm = new frmChangeName();
            frm.m_pExistingNames = pNameSet;    // check against names or allow same name
            if (!frm.Init(sOldName, sOldDescription, "Zone")) return;
            frm.ShowDialog(this);

            // Cancelling the dialog keeps both the name and the description.
            if (!frm.m_bOK) return;
            string sNewName = frm.m_sNewName;
            // An empty or unchanged name returns here, before the description from the dialog is
            // applied.
            if (string.IsNullOrEmpty(sNewName) || sNewName == sOldName) return;

            // Name and description change together, and only after the checks above pass.
            pRec.Name = sNewName;
            pRec.Description = frm.m_sDescription;

            // update related records with the new name
            // IMPORTANT: this updates upstream and downstream zone names only
            foreach (ZoneInfo pOtherZone in m_pPZAInfo.Zones)
            {
                if (pOtherZone.InboundLinks != null)
                {
                    foreach (ZoneLink pLink in pOtherZone.InboundLinks)
                    {
                        if (pLink.FromZone == sOldName) pLink.FromZone = sNewName;
                        if (pLink.ToZone == sOldName) pLink.ToZone = sNewName;
                    }
                }
                if (pOtherZone.OutboundLinks != null)
                {
                    foreach (ZoneLink pLink in pOtherZone.OutboundLinks)
                    {
                        if (pLink.FromZone == sOldName) pLink.FromZone = sNewName;
                        if (pLink.ToZone == sOldName) pLink.ToZone = sNewName;
                    }
                }
            }
            // The rows were changed directly, so the grid is told to re-read them.
            gridViewReport.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Releases designer components before the base form disposes itself.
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
        /// Builds the toolbar and grid and wires each button, the cell change event and FormClosing
        /// to the handlers above. Grid columns are not defined here; they come from the data source
        /// bound in Init.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPressureZoneAnalysis));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.btnSelectAll = new System.Windows.Forms.ToolStripButton();
            this.btnDeselectAll = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.btnClearSelection = new System.Windows.Forms.ToolStripButton();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnGraph = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.btnResetMap = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnExport = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuNode = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuLink = new System.Windows.Forms.ToolStripMenuItem();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridViewReport = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.btnRename = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnCopy,
            this.btnRename,
            this.btnSelectAll,
            this.btnDeselectAll,
            this.toolStripSeparator3,
            this.btnClear,
            this.btnRun,
            this.toolStripSeparator1,
            this.btnSelect,
            this.btnClearSelection,
            this.btnZoom,
            this.btnGraph,
            this.btnMap,
            this.btnResetMap,
            this.toolStripSeparator4,
            this.btnExport,
            this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1007, 27);
            this.toolStrip1.TabIndex = 20;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnCopy
            // 
            this.btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(29, 24);
            this.btnCopy.Text = "Copy";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectAll.Image")));
            this.btnSelectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(95, 24);
            this.btnSelectAll.Text = "Select All";
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // btnDeselectAll
            // 
            this.btnDeselectAll.Image = ((System.Drawing.Image)(resources.GetObject("btnDeselectAll.Image")));
            this.btnDeselectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDeselectAll.Name = "btnDeselectAll";
            this.btnDeselectAll.Size = new System.Drawing.Size(112, 24);
            this.btnDeselectAll.Text = "Deselect All";
            this.btnDeselectAll.Click += new System.EventHandler(this.btnDeselectAll_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnClear
            // 
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(67, 24);
            this.btnClear.Text = "Clear";
            this.btnClear.ToolTipText = "Clear pressue zone data";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnRun
            // 
            this.btnRun.Image = ((System.Drawing.Image)(resources.GetObject("btnRun.Image")));
            this.btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(58, 24);
            this.btnRun.Text = "Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSelect
            // 
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(95, 24);
            this.btnSelect.Text = "Highlight";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnClearSelection
            // 
            this.btnClearSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClearSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnClearSelection.Image")));
            this.btnClearSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearSelection.Name = "btnClearSelection";
            this.btnClearSelection.Size = new System.Drawing.Size(29, 24);
            this.btnClearSelection.Text = "Clear Selection";
            this.btnClearSelection.Click += new System.EventHandler(this.btnClearSelection_Click);
            // 
            // btnZoom
            // 
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(73, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // btnGraph
            // 
            this.btnGraph.Image = ((System.Drawing.Image)(resources.GetObject("btnGraph.Image")));
            this.btnGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGraph.Name = "btnGraph";
            this.btnGraph.Size = new System.Drawing.Size(59, 24);
            this.btnGraph.Text = "Plot";
            this.btnGraph.Click += new System.EventHandler(this.btnGraph_Click);
            // 
            // btnMap
            // 
            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(108, 24);
            this.btnMap.Text = "Color Code";
            this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
            // 
            // btnResetMap
            // 
            this.btnResetMap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnResetMap.Image = ((System.Drawing.Image)(resources.GetObject("btnResetMap.Image")));
            this.btnResetMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnResetMap.Name = "btnResetMap";
            this.btnResetMap.Size = new System.Drawing.Size(29, 24);
            this.btnResetMap.Text = "Reset Map";
            this.btnResetMap.Click += new System.EventHandler(this.btnResetMap_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
            // 
            // btnExport
            // 
            this.btnExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnExport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuNode,
            this.mnuLink});
            this.btnExport.Image = ((System.Drawing.Image)(resources.GetObject("btnExport.Image")));
            this.btnExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(34, 24);
            this.btnExport.Text = "Export";
            this.btnExport.ToolTipText = "Export to GIS";
            // 
            // mnuNode
            // 
            this.mnuNode.Name = "mnuNode";
            this.mnuNode.Size = new System.Drawing.Size(129, 26);
            this.mnuNode.Text = "Node";
            this.mnuNode.Click += new System.EventHandler(this.mnuNode_Click);
            // 
            // mnuLink
            // 
            this.mnuLink.Name = "mnuLink";
            this.mnuLink.Size = new System.Drawing.Size(129, 26);
            this.mnuLink.Text = "Link";
            this.mnuLink.Click += new System.EventHandler(this.mnuLink_Click);
            // 
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Location = new System.Drawing.Point(10, 27);
            this.grid.MainView = this.gridViewReport;
            this.grid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(1007, 396);
            this.grid.TabIndex = 22;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewReport});
            // 
            // gridViewReport
            // 
            this.gridViewReport.DetailHeight = 437;
            this.gridViewReport.GridControl = this.grid;
            this.gridViewReport.Name = "gridViewReport";
            this.gridViewReport.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewReport_CellValueChanged);
            // 
            // btnRename
            // 
            this.btnRename.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRename.Image = ((System.Drawing.Image)(resources.GetObject("btnRename.Image")));
            this.btnRename.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRename.Name = "btnRename";
            this.btnRename.Size = new System.Drawing.Size(29, 24);
            this.btnRename.Text = "Rename";
            this.btnRename.ToolTipText = "Rename a pressure zone";
            this.btnRename.Click += new System.EventHandler(this.btnRename_Click);
            // 
            // frmPressureZoneAnalysis
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1027, 435);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmPressureZoneAnalysis";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Pressure Zone Analysis";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmPressureZoneAnalysis_FormClosing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
