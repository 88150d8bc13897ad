/*
 * Hosts graph windows as MDI children and keeps three things in step. m_pGraphs holds the
 * documents in order, m_pDocumentIds gives each one a stable string id used by the agent methods
 * and by saved workspaces, and the tab strip is rebuilt from the list by UpdateTabs. A graph joins
 * through AddGraph and leaves only through its FormClosed event, so closing its form is the way to
 * remove it. Floating a graph clears its MdiParent and makes the workspace its owner, and the
 * layouts arrange docked children only. CaptureWorkspace and RestoreWorkspaceAsync convert this
 * state to a GraphWorkspaceInfo and back, and every reopen goes through
 * GraphWorkspaceService.RestoreGraphAsync under the same id.
 */
#nullable disable
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using DevExpress.XtraCharts;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// The shared graph workspace: an MDI window that hosts the open graph forms
    /// (IGraphWorkspaceDocument) as documents, one tab each. It arranges them (tabs, side by side,
    /// stacked, grid), lets a graph float outside and dock back, passes the map's time step and
    /// the controls' visibility on to the graphs, and saves and restores the set of graphs as a
    /// saved workspace (GraphWorkspaceInfo). GraphWorkspaceService creates and tracks it.
    /// </summary>
    public partial class frmAssetGraphWorkspace : Form
    {
        /// <summary>
        /// The Win32 message sent to a window clicked while inactive, and two of its return codes;
        /// PreserveActivatingMouseClick turns the activate-and-eat answer into a plain activate.
        /// </summary>
        const int WM_MOUSEACTIVATE = 0x21;
        const int MA_ACTIVATE = 1;
        const int MA_ACTIVATEANDEAT = 2;

        readonly List<IGraphWorkspaceDocument> m_pGraphs = new List<IGraphWorkspaceDocument>();
        /// <summary>
        /// The ids live beside the list rather than on the graphs. Every graph in m_pGraphs has an
        /// entry here, and Graph_FormClosed removes both together.
        /// </summary>
        readonly Dictionary<IGraphWorkspaceDocument, string> m_pDocumentIds = new Dictionary<IGraphWorkspaceDocument, string>();
        /// <summary>
        /// Messages from the last RestoreWorkspaceAsync. The list is cleared when a restore starts
        /// and is reported by ReadWorkspaceState.
        /// </summary>
        readonly List<string> m_pRestoreErrors = new List<string>();
        GraphWorkspaceLayout m_nLayout = GraphWorkspaceLayout.Tabs;
        bool m_bControlsVisible = true;
        bool m_bLegendsVisible = true;
        /// <summary>
        /// Set by adding, closing or arranging graphs and by chart layout changes; cleared after a
        /// restore or a successful save.
        /// </summary>
        bool m_bModified = false;
        /// <summary>
        /// Guards tabDocuments_SelectedIndexChanged while tabs are rebuilt or selected by code, so
        /// those changes do not activate a graph a second time and recurse.
        /// </summary>
        bool m_bUpdatingTabs = false;
        /// <summary>
        /// A value of -1 means no time step has been received yet; AddGraph passes the step on only
        /// once it is 0 or more.
        /// </summary>
        int m_nTimeStep = -1;

        /// <summary>Set before Close when the workspace is closed by code, so the host is not activated.</summary>
        public bool SuppressCloseActivation { get; set; }

        /// <summary>The name the workspace was last saved or opened under; null for a new workspace.</summary>
        public string SavedWorkspaceName { get; private set; }

        /// <summary>The graphs in the workspace, docked or floating, in the order they were added.</summary>
        public IReadOnlyList<IGraphWorkspaceDocument> Graphs => m_pGraphs.ToList();

        public int GraphCount => m_pGraphs.Count;

        /// <summary>The host program's main window, which takes the map selection.</summary>
        public IntPtr HostWindowHandle => WinControl.GetMainWindow()?.Handle ?? IntPtr.Zero;

        public frmAssetGraphWorkspace()
        {
            InitializeComponent();
            // The New Graph menu is built once, from the project registration present when the
            // form is created.
            BuildNewGraphMenu();
        }

        /// <summary>
        /// A click on an inactive workspace's toolbar both activates the window and runs the
        /// button: the activating click is not eaten.
        /// </summary>
        public static IntPtr PreserveActivatingMouseClick(int nMsg, IntPtr nResult)
        {
            // Only the activate-and-eat answer to WM_MOUSEACTIVATE is changed; every other message
            // and result is returned as given.
            if (nMsg == WM_MOUSEACTIVATE && nResult == (IntPtr)MA_ACTIVATEANDEAT)
                return (IntPtr)MA_ACTIVATE;
            return nResult;
        }

        #region documents
        /// <summary>Adds a graph form as a document (a new id when none is given) and activates it.</summary>
        public void AddGraph(IGraphWorkspaceDocument pGraph, string sDocumentId = null)
        {
            if (pGraph == null) throw new ArgumentNullException(nameof(pGraph));
            Form pForm = pGraph.WorkspaceForm;
            // A graph already present is only activated, so no second set of event handlers is
            // attached to it.
            if (m_pGraphs.Contains(pGraph))
            {
                ActivateGraph(pGraph);
                return;
            }

            m_pGraphs.Add(pGraph);
            // A blank id gets a new GUID written as 32 digits without hyphens. A restored graph
            // passes its saved id, so references to that id stay valid.
            m_pDocumentIds[pGraph] = string.IsNullOrWhiteSpace(sDocumentId) ? Guid.NewGuid().ToString("N") : sDocumentId;
            // MdiParent is set before Show so the form opens inside the workspace. The handlers
            // and the current state are attached before the form is shown.
            pForm.MdiParent = this;
            pForm.FormClosed += Graph_FormClosed;
            pGraph.WorkspacePresentationChanged += Graph_PresentationChanged;
            pGraph.SetWorkspaceControlsVisible(m_bControlsVisible);
            // Only graphs that follow the map's time receive the step, and only after SetTimeStep
            // has supplied one.
            if (m_nTimeStep >= 0 && pGraph is IGraphWorkspaceTimeStepAware pTimeStepAware)
                pTimeStepAware.SetWorkspaceTimeStep(m_nTimeStep);
            pForm.Show();
            m_bModified = true;
            // Tabs are rebuilt and the layout reapplied before activation, so the new tab already
            // exists when ActivateGraph selects it.
            UpdateTabs();
            ApplyLayout(m_nLayout);
            ActivateGraph(pGraph);
        }

        public void ActivateGraph(IGraphWorkspaceDocument pGraph)
        {
            if (pGraph == null || !m_pGraphs.Contains(pGraph)) return;
            Form pForm = pGraph.WorkspaceForm;
            if (pForm == null || pForm.IsDisposed) return;
            if (pForm.MdiParent == this)
            {
                // In tab layout the active docked graph fills the client area; in the other
                // layouts its size is left to the arrangement.
                if (m_nLayout == GraphWorkspaceLayout.Tabs)
                    pForm.WindowState = FormWindowState.Maximized;
                pForm.Activate();
            }
            else
            {
                // A floating graph is an owned top-level window, so it is brought forward rather
                // than activated as an MDI child.
                pForm.BringToFront();
                pForm.Activate();
            }
            // The tab is selected after the form is activated, and the graph is told last so it
            // can react to being current.
            SelectTab(pGraph);
            pGraph.OnWorkspaceActivated();
        }

        public string GetDocumentId(IGraphWorkspaceDocument pGraph)
        {
            return pGraph != null && m_pDocumentIds.TryGetValue(pGraph, out string sId) ? sId : null;
        }

        IGraphWorkspaceDocument GetDocument(string sDocumentId)
        {
            // Throws rather than returning null, so every agent call with an unknown id fails with
            // a message that names the id.
            IGraphWorkspaceDocument pGraph = m_pGraphs.FirstOrDefault(g => m_pDocumentIds[g] == sDocumentId);
            if (pGraph == null)
                throw new ArgumentException("Graph document " + sDocumentId + " is not in the workspace.");
            return pGraph;
        }

        /// <summary>Runs activate, float, dock or close on one document.</summary>
        public void InvokeDocumentCommand(string sDocumentId, string sCommand)
        {
            IGraphWorkspaceDocument pGraph = GetDocument(sDocumentId);
            Form pForm = pGraph.WorkspaceForm;
            switch (sCommand)
            {
                case "activate":
                    ActivateGraph(pGraph);
                    break;
                case "float":
                    // The window is restored to normal first, so a maximized MDI child does not
                    // carry that state out. It then becomes an owned window, which stays in front
                    // of the workspace. Floating a graph that already floats does nothing.
                    if (pForm.MdiParent == this)
                    {
                        pForm.WindowState = FormWindowState.Normal;
                        pForm.MdiParent = null;
                        pForm.Owner = this;
                        pForm.Show();
                        UpdateTabs();
                        ApplyLayout(m_nLayout);
                    }
                    break;
                case "dock":
                    if (pForm.MdiParent != this)
                    {
                        // The form is hidden while its parent changes and then shown again inside
                        // the client area. Docking a graph that is already docked does nothing.
                        pForm.Hide();
                        pForm.Owner = null;
                        pForm.MdiParent = this;
                        pForm.Show();
                        UpdateTabs();
                        ApplyLayout(m_nLayout);
                        ActivateGraph(pGraph);
                    }
                    break;
                case "close":
                    // Closing goes through the form, so Graph_FormClosed removes the graph as it
                    // does for any other close.
                    pForm.Close();
                    break;
                default:
                    // Command names are case-sensitive, and any other name throws.
                    throw new ArgumentException("Unknown document command " + sCommand + ".");
            }
        }

        private void Graph_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The event sender is the form, not the document, so the graph is looked up by its
            // form.
            IGraphWorkspaceDocument pGraph = m_pGraphs.FirstOrDefault(g => ReferenceEquals(g.WorkspaceForm, sender));
            if (pGraph == null) return;
            pGraph.WorkspacePresentationChanged -= Graph_PresentationChanged;
            m_pGraphs.Remove(pGraph);
            m_pDocumentIds.Remove(pGraph);
            m_bModified = true;
            // When the workspace itself is being disposed, the tabs and layout are not rebuilt.
            if (!IsDisposed && !Disposing)
            {
                UpdateTabs();
                ApplyLayout(m_nLayout);
            }
        }

        private void Graph_PresentationChanged(object sender, EventArgs e)
        {
            UpdateTabs();
        }

        private void UpdateTabs()
        {
            m_bUpdatingTabs = true;
            try
            {
                tabDocuments.TabPages.Clear();
                foreach (IGraphWorkspaceDocument pGraph in m_pGraphs)
                {
                    // Pages are rebuilt from scratch in m_pGraphs order, floating graphs included.
                    // A graph without its own caption uses its form's title.
                    var pPage = new TabPage(pGraph.WorkspaceTabCaption ?? pGraph.WorkspaceForm.Text)
                    {
                        Tag = pGraph,
                        ToolTipText = pGraph.WorkspaceTabTooltip ?? ""
                    };
                    tabDocuments.TabPages.Add(pPage);
                }
                // The tab strip is hidden when no graphs are open.
                tabDocuments.Visible = m_pGraphs.Count > 0;
                Form pActive = ActiveMdiChild;
                IGraphWorkspaceDocument pActiveGraph = m_pGraphs.FirstOrDefault(g => g.WorkspaceForm == pActive);
                if (pActiveGraph != null) SelectTab(pActiveGraph);
            }
            finally
            {
                m_bUpdatingTabs = false;
            }
        }

        private void SelectTab(IGraphWorkspaceDocument pGraph)
        {
            foreach (TabPage pPage in tabDocuments.TabPages)
            {
                if (pPage.Tag == pGraph && tabDocuments.SelectedTab != pPage)
                {
                    // The flag is saved and restored rather than cleared. SelectTab also runs
                    // inside UpdateTabs, which must keep the flag set until its finally block.
                    bool bUpdating = m_bUpdatingTabs;
                    m_bUpdatingTabs = true;
                    tabDocuments.SelectedTab = pPage;
                    m_bUpdatingTabs = bUpdating;
                }
            }
        }

        private void tabDocuments_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bUpdatingTabs) return;
            // Only a tab change made by the user reaches this point; picking a floating graph's
            // tab brings that window forward.
            if (tabDocuments.SelectedTab?.Tag is IGraphWorkspaceDocument pGraph)
                ActivateGraph(pGraph);
        }

        protected override void OnMdiChildActivate(EventArgs e)
        {
            base.OnMdiChildActivate(e);
            // Keeps the tab strip in step when a child is activated by a click on it or by the MDI
            // window itself.
            IGraphWorkspaceDocument pGraph = m_pGraphs.FirstOrDefault(g => g.WorkspaceForm == ActiveMdiChild);
            if (pGraph != null) SelectTab(pGraph);
        }
        #endregion

        #region layout, controls, time step
        /// <summary>Arranges the docked graphs; floating graphs stay where they are.</summary>
        public bool ApplyLayout(GraphWorkspaceLayout nLayout)
        {
            m_nLayout = nLayout;
            // Only live docked forms are arranged. With none, the layout is still stored and true
            // is returned without marking the workspace modified.
            List<Form> pDocked = m_pGraphs.Select(g => g.WorkspaceForm).Where(f => f != null && !f.IsDisposed && f.MdiParent == this).ToList();
            if (pDocked.Count == 0) return true;

            switch (nLayout)
            {
                case GraphWorkspaceLayout.Tabs:
                    (ActiveMdiChild ?? pDocked[pDocked.Count - 1]).WindowState = FormWindowState.Maximized;
                    break;
                case GraphWorkspaceLayout.SideBySide:
                    pDocked.ForEach(f => f.WindowState = FormWindowState.Normal);
                    LayoutMdi(MdiLayout.TileVertical);
                    break;
                case GraphWorkspaceLayout.Stacked:
                    pDocked.ForEach(f => f.WindowState = FormWindowState.Normal);
                    LayoutMdi(MdiLayout.TileHorizontal);
                    break;
                case GraphWorkspaceLayout.Grid:
                    Rectangle pArea = GetMdiClientArea();
                    // Uses the smallest square-root column count that fits. For 5 graphs,
                    // ceil(sqrt 5) gives 3 columns and ceil(5/3) gives 2 rows, so each cell is a
                    // third of the width and half the height. Cells fill row by row, leaving 2
                    // graphs in the last row, and each cell is at least 1 pixel in each direction.
                    int nColumns = (int)Math.Ceiling(Math.Sqrt(pDocked.Count));
                    int nRows = (int)Math.Ceiling(pDocked.Count / (double)nColumns);
                    int nWidth = Math.Max(1, pArea.Width / nColumns), nHeight = Math.Max(1, pArea.Height / nRows);
                    for (int i = 0; i < pDocked.Count; i++)
                    {
                        pDocked[i].WindowState = FormWindowState.Normal;
                        pDocked[i].SetBounds((i % nColumns) * nWidth, (i / nColumns) * nHeight, nWidth, nHeight);
                    }
                    break;
                default:
                    // An unknown layout value is stored, but nothing is arranged and false is
                    // returned.
                    return false;
            }
            m_bModified = true;
            return true;
        }

        private Rectangle GetMdiClientArea()
        {
            // The MdiClient is the area the children are placed in. Without one, the form's whole
            // client rectangle is used.
            MdiClient pClient = Controls.OfType<MdiClient>().FirstOrDefault();
            return pClient?.ClientRectangle ?? ClientRectangle;
        }

        public void SetWorkspaceControlsVisible(bool bVisible)
        {
            m_bControlsVisible = bVisible;
            btnControls.Checked = bVisible;
            // The value is kept so that AddGraph gives it to graphs added later.
            foreach (IGraphWorkspaceDocument pGraph in m_pGraphs)
                pGraph.SetWorkspaceControlsVisible(bVisible);
        }

        /// <summary>Passes the map's time step to the graphs that follow it.</summary>
        public void SetTimeStep(int nTimeStep)
        {
            // The step is stored even when negative. Graphs already open receive any value, but
            // AddGraph passes it to new graphs only when it is 0 or more.
            m_nTimeStep = nTimeStep;
            foreach (IGraphWorkspaceTimeStepAware pGraph in m_pGraphs.OfType<IGraphWorkspaceTimeStepAware>())
                pGraph.SetWorkspaceTimeStep(nTimeStep);
        }

        /// <summary>A chart's designer layout changed: the workspace has unsaved changes.</summary>
        public void NotifyChartLayoutChanged(Control pChart)
        {
            // Only a chart inside one of this workspace's graph forms marks it modified; Contains
            // searches all of the form's descendants.
            if (pChart != null && m_pGraphs.Any(g => g.WorkspaceForm != null && g.WorkspaceForm.Contains(pChart)))
                m_bModified = true;
        }

        public async Task RefreshAllGraphsAsync()
        {
            // Graphs refresh one at a time over a copy of the list, so a graph that closes during
            // an await does not disturb the loop. An exception stops the remaining refreshes and
            // reaches the caller.
            foreach (IGraphWorkspaceDocument pGraph in m_pGraphs.ToList())
                await pGraph.RefreshWorkspaceDataAsync();
            UpdateTabs();
        }

        /// <summary>
        /// Brings the host's main window to the front for a map selection, after the graph
        /// windows are hidden.
        /// </summary>
        public void ActivateHostForMapSelection()
        {
            IntPtr hWnd = HostWindowHandle;
            if (hWnd == IntPtr.Zero) return;
            // A host window in this process is activated through WinForms. Only a window outside
            // it needs the native call, and a missing library or entry point for that call is
            // ignored.
            if (Control.FromHandle(hWnd) is Form pHost)
            {
                pHost.Activate();
                return;
            }
            try
            {
                SetForegroundWindow(hWnd);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // No native window manager call here: the host keeps its place.
            }
        }

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        #endregion

        #region state, chart data, screenshots
        /// <summary>The workspace as the agent interface reads it.</summary>
        public object ReadWorkspaceState()
        {
            // Returns anonymous objects for the agent interface to serialise. The active id is
            // null when no graph is the active MDI child.
            Form pActive = ActiveMdiChild;
            return new
            {
                name = SavedWorkspaceName,
                layout = m_nLayout.ToString(),
                controlsVisible = m_bControlsVisible,
                modified = m_bModified,
                activeDocumentId = GetDocumentId(m_pGraphs.FirstOrDefault(g => g.WorkspaceForm == pActive)),
                documents = m_pGraphs.Select(g => new
                {
                    documentId = m_pDocumentIds[g],
                    caption = g.WorkspaceTabCaption,
                    tooltip = g.WorkspaceTabTooltip,
                    graphType = (g as IGraphWorkspacePersistable)?.CaptureWorkspaceGraphInfo()?.GraphType.ToString(),
                    floating = g.WorkspaceForm.MdiParent != this
                }).ToArray(),
                restoreErrors = m_pRestoreErrors.ToArray()
            };
        }

        /// <summary>One page of the points of one series of a document's chart, as drawn.</summary>
        public object ReadRenderedChart(string sDocumentId, int nSeriesIndex, int nOffset, int nLimit)
        {
            // A page holds 1 to 512 points. An offset past the end gives an empty page with
            // hasMore false.
            if (nOffset < 0 || nLimit < 1 || nLimit > 512)
                throw new ArgumentException("Use offset >= 0 and limit 1..512.");
            IGraphWorkspaceDocument pGraph = GetDocument(sDocumentId);
            // The series of every chart in the form are numbered together in control-tree order,
            // so index 0 is the first series of the first chart found.
            List<Series> pSeries = FindControls<ChartControl>(pGraph.WorkspaceForm).SelectMany(c => c.Series.Cast<Series>()).ToList();
            if (nSeriesIndex < 0 || nSeriesIndex >= pSeries.Count)
                throw new ArgumentException("The graph has " + pSeries.Count + " series; seriesIndex " + nSeriesIndex + " is out of range.");
            Series pOne = pSeries[nSeriesIndex];
            // For 300 points, offset 256 and limit 128, 384 < 300 is false, so this page of 44
            // points is marked as the last. Dates use the round-trip O format, and NaN or infinite
            // values become null.
            return new
            {
                documentId = sDocumentId,
                seriesCount = pSeries.Count,
                series = pOne.Name,
                pointCount = pOne.Points.Count,
                offset = nOffset,
                hasMore = nOffset + nLimit < pOne.Points.Count,
                points = pOne.Points.Skip(nOffset).Take(nLimit).Select(p => new
                {
                    argument = p.Argument is DateTime d ? (object)d.ToString("O") : p.Argument?.ToString(),
                    values = p.Values.Select(v => double.IsNaN(v) || double.IsInfinity(v) ? (double?)null : v).ToArray()
                }).ToArray()
            };
        }

        /// <summary>
        /// Walks the whole control tree depth first, yielding each match before its own
        /// descendants.
        /// </summary>
        static IEnumerable<T> FindControls<T>(Control pRoot) where T : Control
        {
            foreach (Control pChild in pRoot.Controls)
            {
                if (pChild is T pFound) yield return pFound;
                foreach (T pInner in FindControls<T>(pChild)) yield return pInner;
            }
        }

        /// <summary>Saves a picture of each graph as a PNG file in the temporary folder; returns the files.</summary>
        public object ExportWorkspaceScreenshots()
        {
            // Each export goes into a new folder stamped to the millisecond, so earlier exports
            // are kept. Files are named by document id.
            string sFolder = Path.Combine(Path.GetTempPath(), "GraphWorkspace", DateTime.Now.ToString("yyyyMMdd_HHmmss_fff"));
            Directory.CreateDirectory(sFolder);
            var pFiles = new List<object>();
            foreach (IGraphWorkspaceDocument pGraph in m_pGraphs)
            {
                Form pForm = pGraph.WorkspaceForm;
                // Width and height are at least 1, since a Bitmap cannot be created with a zero
                // size.
                int nWidth = Math.Max(1, pForm.Width), nHeight = Math.Max(1, pForm.Height);
                string sFile = Path.Combine(sFolder, m_pDocumentIds[pGraph] + ".png");
                using (var pBitmap = new Bitmap(nWidth, nHeight))
                {
                    pForm.DrawToBitmap(pBitmap, new Rectangle(0, 0, nWidth, nHeight));
                    pBitmap.Save(sFile, ImageFormat.Png);
                }
                pFiles.Add(new { documentId = m_pDocumentIds[pGraph], caption = pGraph.WorkspaceTabCaption, file = sFile, width = nWidth, height = nHeight });
            }
            return pFiles.ToArray();
        }
        #endregion

        #region selection through the graph's own inputs
        /// <summary>
        /// Points a document at another asset: its graph is captured, given the asset and
        /// opened again under the same document id. Returns the first series as drawn.
        /// </summary>
        public async Task<object> SelectDocumentAssetAsync(string sDocumentId, int nAssetType, string sAssetId)
        {
            if (string.IsNullOrWhiteSpace(sAssetId)) throw new ArgumentException("assetId is required.");
            GraphInfo pInfo = CaptureGraph(sDocumentId);
            pInfo.AssetType = nAssetType;
            pInfo.AssetId = sAssetId;
            // Profile and multiple-graph types draw from an asset list, so that list is replaced
            // by the single chosen asset.
            if (pInfo.GraphType is GraphType.Profile or GraphType.SurgeProfile or GraphType.MultipleGraph or GraphType.SurgeMultipleGraph)
                pInfo.AssetList = new List<string> { sAssetId };
            return await ReopenAsync(sDocumentId, pInfo);
        }

        /// <summary>Gives a path (2D profile) document its points and opens it again under the same id.</summary>
        public async Task<object> SelectDocumentPathAsync(string sDocumentId, List<Vertix> pPoints)
        {
            // Fewer than two points throw before the graph is touched.
            if (pPoints == null || pPoints.Count < 2) throw new ArgumentException("A path needs at least two points.");
            GraphInfo pInfo = CaptureGraph(sDocumentId);
            pInfo.Points = pPoints;
            return await ReopenAsync(sDocumentId, pInfo);
        }

        GraphInfo CaptureGraph(string sDocumentId)
        {
            IGraphWorkspaceDocument pGraph = GetDocument(sDocumentId);
            if (pGraph is not IGraphWorkspacePersistable pPersistable)
                throw new InvalidOperationException("This graph cannot take a selection.");
            // A graph that does not persist, or that returns no state, cannot be reopened and
            // throws.
            return pPersistable.CaptureWorkspaceGraphInfo() ?? throw new InvalidOperationException("The graph has no state to select into.");
        }

        async Task<object> ReopenAsync(string sDocumentId, GraphInfo pInfo)
        {
            IGraphWorkspaceDocument pOld = GetDocument(sDocumentId);
            // The old form is closed first so Graph_FormClosed frees the id. RestoreGraphAsync
            // then adds the new form under that id, and GetDocument confirms it arrived.
            pOld.WorkspaceForm.Close();
            await GraphWorkspaceService.RestoreGraphAsync(this, pInfo, sDocumentId);
            IGraphWorkspaceDocument pNew = GetDocument(sDocumentId);
            // An empty chart throws, but the reopened graph stays open.
            if (!FindControls<ChartControl>(pNew.WorkspaceForm).Any(c => c.Series.Cast<Series>().Any(s => s.Points.Count > 0)))
                throw new InvalidOperationException("The graph shows no data for this selection.");
            // Returns the first 128 points of series 0.
            return ReadRenderedChart(sDocumentId, 0, 0, 128);
        }
        #endregion

        #region save and restore
        /// <summary>
        /// Asks whether the open graphs may be closed before another workspace is loaded;
        /// false leaves them open.
        /// </summary>
        public bool PrepareToLoadWorkspace()
        {
            // With no graphs open, the method returns true without asking.
            if (m_pGraphs.Count > 0)
            {
                if (MessageBox.Show(this, "Close the open graphs and load the workspace?", Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                    return false;
                CloseAllGraphs();
            }
            return true;
        }

        void CloseAllGraphs()
        {
            foreach (IGraphWorkspaceDocument pGraph in m_pGraphs.ToList())
            {
                // Each graph is told before its form closes. The loop runs over a copy because
                // closing a form removes its entry from m_pGraphs.
                pGraph.OnWorkspaceClosing();
                pGraph.WorkspaceForm.Close();
            }
        }

        /// <summary>
        /// Opens the saved workspace's window size, layout and graphs. A graph that fails is
        /// listed in the restore errors and the others still open.
        /// </summary>
        public async Task RestoreWorkspaceAsync(GraphWorkspaceInfo pInfo, int nTimeStep)
        {
            if (pInfo == null) throw new ArgumentNullException(nameof(pInfo));
            m_pRestoreErrors.Clear();
            SavedWorkspaceName = string.IsNullOrWhiteSpace(pInfo.Name) ? null : pInfo.Name;
            // Size is applied only when both values are positive, and position only when both are
            // stored. Maximizing comes last so the restored bounds remain the normal ones.
            if (pInfo.WindowWidth > 0 && pInfo.WindowHeight > 0)
                Size = new Size(pInfo.WindowWidth, pInfo.WindowHeight);
            if (pInfo.WindowLeft.HasValue && pInfo.WindowTop.HasValue)
                Location = new Point(pInfo.WindowLeft.Value, pInfo.WindowTop.Value);
            if (pInfo.WindowMaximized == true)
                WindowState = FormWindowState.Maximized;
            m_bLegendsVisible = pInfo.LegendsVisible ?? true;
            m_bControlsVisible = pInfo.ControlsVisible;
            btnControls.Checked = m_bControlsVisible;
            // An unknown or empty layout name falls back to tabs, and the name match ignores case.
            if (!Enum.TryParse(pInfo.LayoutXml, true, out GraphWorkspaceLayout nLayout))
                nLayout = GraphWorkspaceLayout.Tabs;
            m_nLayout = nLayout;
            // A negative nTimeStep keeps the step already held.
            if (nTimeStep >= 0)
                m_nTimeStep = nTimeStep;

            // Graphs open one after another in saved order, each under its saved id. A null list,
            // or an entry without a graph, is skipped, and one failure does not stop the rest.
            foreach (GraphWorkspaceDocumentInfo pDocument in pInfo.Documents ?? new List<GraphWorkspaceDocumentInfo>())
            {
                if (pDocument?.Graph == null) continue;
                try
                {
                    await GraphWorkspaceService.RestoreGraphAsync(this, pDocument.Graph, pDocument.Id);
                }
                catch (Exception ex)
                {
                    m_pRestoreErrors.Add(GraphWorkspaceService.GetNewGraphLabel(pDocument.Graph.GraphType) + ": " + ex.Message);
                }
            }

            // The layout is applied once after every graph has opened, and the saved active graph
            // is then activated if it opened.
            ApplyLayout(m_nLayout);
            IGraphWorkspaceDocument pActive = m_pGraphs.FirstOrDefault(g => m_pDocumentIds[g] == pInfo.ActiveDocumentId);
            if (pActive != null) ActivateGraph(pActive);
            // A fresh restore counts as unmodified, even though AddGraph set the flag for each
            // graph.
            m_bModified = false;
            if (m_pRestoreErrors.Count > 0)
                ServiceModule.ShowMsg("Some graphs could not be opened: " + string.Join("; ", m_pRestoreErrors), MessageCategory.Warning, null);
        }

        /// <summary>The workspace and its graphs as they are now.</summary>
        GraphWorkspaceInfo CaptureWorkspace(string sName)
        {
            Form pActive = ActiveMdiChild;
            bool bMaximized = WindowState == FormWindowState.Maximized;
            // A maximized window saves its normal bounds, so a restore gets a usable size and
            // WindowMaximized maximizes it again.
            Rectangle pBounds = bMaximized ? RestoreBounds : Bounds;
            var pInfo = new GraphWorkspaceInfo
            {
                Name = sName,
                LegendsVisible = m_bLegendsVisible,
                ControlsVisible = m_bControlsVisible,
                WindowWidth = pBounds.Width,
                WindowHeight = pBounds.Height,
                WindowLeft = pBounds.Left,
                WindowTop = pBounds.Top,
                WindowMaximized = bMaximized,
                ActiveDocumentId = GetDocumentId(m_pGraphs.FirstOrDefault(g => g.WorkspaceForm == pActive)),
                LayoutXml = m_nLayout.ToString()
            };
            foreach (IGraphWorkspaceDocument pGraph in m_pGraphs)
            {
                // Graphs that cannot persist, or that return no state, are left out of the saved
                // workspace.
                if (pGraph is not IGraphWorkspacePersistable pPersistable) continue;
                GraphInfo pGraphInfo = pPersistable.CaptureWorkspaceGraphInfo();
                if (pGraphInfo == null) continue;
                // The chart's current designer layout replaces the stored one whenever it can be
                // captured.
                pGraphInfo.ChartLayout = ChartDesignerLayoutManager.CaptureLayout(pGraph.WorkspaceForm) ?? pGraphInfo.ChartLayout;
                pInfo.Documents.Add(new GraphWorkspaceDocumentInfo { Id = m_pDocumentIds[pGraph], Graph = pGraphInfo });
            }
            return pInfo;
        }

        /// <summary>
        /// Saves the workspace under a name. An existing saved workspace of that name is replaced
        /// only when bOverwrite is true; its comment and tag are kept.
        /// </summary>
        public bool SaveWorkspaceNamed(string sName, bool bOverwrite)
        {
            sName = sName?.Trim();
            // Names must be usable as file names and may not contain commas; a name that is empty
            // after trimming is refused.
            if (string.IsNullOrEmpty(sName) || sName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || sName.Contains(","))
                return false;
            AssetService pService = AssetService.GetInstance();
            GraphWorkspaceInfo pExisting = pService?.GetSavedWorkspaceInfo(sName);
            // Nothing is saved without the asset service, or when the name is already taken and
            // bOverwrite is false.
            if (pService == null || (pExisting != null && !bOverwrite))
                return false;
            GraphWorkspaceInfo pInfo = CaptureWorkspace(sName);
            pInfo.Comment = pExisting?.Comment;
            pInfo.Tag = pExisting?.Tag;
            return Save(pInfo);
        }

        bool Save(GraphWorkspaceInfo pInfo)
        {
            // The name and the modified flag change only after the service reports success; the
            // saved-workspace list is then refreshed.
            if (!AssetService.GetInstance().SaveWorkspaceInfo(pInfo))
                return false;
            SavedWorkspaceName = pInfo.Name;
            m_bModified = false;
            DocWinData.Instance?.UpdateSavedWorkspaceItems();
            return true;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // A workspace that was never saved goes through Save As to get a name.
            if (string.IsNullOrEmpty(SavedWorkspaceName))
            {
                btnSaveAs_Click(sender, e);
                return;
            }
            if (!SaveWorkspaceNamed(SavedWorkspaceName, true))
                MessageBox.Show(this, "The workspace could not be saved.", Text);
        }

        private void btnSaveAs_Click(object sender, EventArgs e)
        {
            // The captured info is handed to frmCreateSavedWorkspace, and its Name is read after
            // that dialog closes with OK.
            GraphWorkspaceInfo pInfo = CaptureWorkspace(SavedWorkspaceName);
            var frm = new frmCreateSavedWorkspace();
            if (!frm.Init(pInfo)) return;
            frm.ShowDialog(this);
            if (!frm.m_bOK) return;
            // Replacing a different saved workspace needs confirmation. Saving again under the
            // current name, ignoring case, does not.
            if (!string.Equals(pInfo.Name, SavedWorkspaceName, StringComparison.OrdinalIgnoreCase)
                && AssetService.GetInstance().GetSavedWorkspaceInfo(pInfo.Name) != null
                && MessageBox.Show(this, "Replace the saved workspace " + pInfo.Name + "?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;
            if (!Save(pInfo))
                MessageBox.Show(this, "The workspace could not be saved.", Text);
        }
        #endregion

        #region toolbar
        /// <summary>One menu item per graph type this project offers; the unlicensed ones are disabled.</summary>
        private void BuildNewGraphMenu()
        {
            btnNewGraph.DropDownItems.Clear();
            AssetRegInfo pRegInfo = AssetService.GetInstance()?.AssetRegInfo;
            if (pRegInfo == null) return;
            foreach (GraphType nType in GraphWorkspaceService.GetNewGraphTypes(pRegInfo.IsWater()))
            {
                // A separator goes before each project-specific group, but never at the top of the
                // menu.
                if (GraphWorkspaceService.StartsNewGraphProjectSpecificGroup(nType) && btnNewGraph.DropDownItems.Count > 0)
                    btnNewGraph.DropDownItems.Add(new ToolStripSeparator());
                var pItem = new ToolStripMenuItem(GraphWorkspaceService.GetNewGraphLabel(nType))
                {
                    Tag = nType,
                    Enabled = GraphWorkspaceService.IsNewGraphAvailable(nType)
                };
                pItem.Click += NewGraphItem_Click;
                btnNewGraph.DropDownItems.Add(pItem);
            }
        }

        private async void NewGraphItem_Click(object sender, EventArgs e)
        {
            // The graph type is carried in the clicked item's Tag.
            if (sender is not ToolStripItem { Tag: GraphType nType }) return;
            try
            {
                await GraphWorkspaceService.CreateNewGraphAsync(nType);
            }
            catch (Exception ex)
            {
                // Errors are shown here because an async void handler has no caller to catch them.
                MessageBox.Show(this, ex.Message, Text);
            }
        }

        private void btnTabs_Click(object sender, EventArgs e) => ApplyLayout(GraphWorkspaceLayout.Tabs);
        private void btnSideBySide_Click(object sender, EventArgs e) => ApplyLayout(GraphWorkspaceLayout.SideBySide);
        private void btnStacked_Click(object sender, EventArgs e) => ApplyLayout(GraphWorkspaceLayout.Stacked);
        private void btnGrid_Click(object sender, EventArgs e) => ApplyLayout(GraphWorkspaceLayout.Grid);
        private void btnControls_Click(object sender, EventArgs e) => SetWorkspaceControlsVisible(!m_bControlsVisible);

        private async void btnRefresh_Click(object sender, EventArgs e)
        {
            try
            {
                await RefreshAllGraphsAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text);
            }
        }
        #endregion

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // If a FormClosing handler cancelled the close, the graphs are left untouched.
            if (e.Cancel) return;
            // Every graph is told first, and then the floating ones are closed; docked graphs
            // close with their MDI parent.
            foreach (IGraphWorkspaceDocument pGraph in m_pGraphs.ToList())
                pGraph.OnWorkspaceClosing();
            // Floating graphs belong to the workspace and close with it.
            foreach (Form pForm in m_pGraphs.Select(g => g.WorkspaceForm).Where(f => f.MdiParent != this && !f.IsDisposed).ToList())
                pForm.Close();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (!SuppressCloseActivation)
                ActivateHostForMapSelection();
        }
    }
}
