/*
 * Edits one flushing step of a zone at a time in a Windows Forms dialog: its date, start time,
 * duration, hydrants, multipliers, pipe order, valve statuses and comments, alongside grids that
 * show the run results. Init binds a zone and a step, and ReadData fills the controls from them.
 * SaveData and ApplyEditableValues copy the controls back into the in-memory step, and
 * PersistCurrentSequence then writes the zone and the results through AssetService. Previous,
 * Next, append and semantic selection all rebind this same form through Init, so the dirty flag
 * and the snapshot dictionaries cover every step visited. On close, Yes persists, No puts every
 * visited step back from its snapshot, and Cancel keeps the form open; ReadSemanticState,
 * SetSemanticValueAsync and InvokeSemanticCommandAsync let code read and drive the same controls
 * and commands.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Application;
using CyneTra.Core.Utl;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;
using CyneTra.Core.Water;
using CyneTra.Editor;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// The form holds one zone and one current step at a time. Moving to another step calls Init
    /// again on this same instance, so the fields below outlive any single step and track the whole
    /// session until the form closes.
    /// </summary>
    public class frmUDFSequence : Form
    {
        #region Class Data
        /* Flush Data */
        private UDFSequenceInfo m_pSeqInfo;
        /// <summary>
        /// Zone whose Sequences list is searched by Order for Previous and Next, and by name for
        /// restore and save. btnOptions_Click can replace it with the object returned by the zone
        /// options dialog.
        /// </summary>
        private UDFZoneInfo m_pZoneInfo;
        /// <summary>
        /// True while edits made in this dialog are not stored. Init carries it across step
        /// changes. Only a successful PersistCurrentSequence or a discard through
        /// RestoreUnsavedSequenceChanges sets it back to false.
        /// </summary>
        private bool m_bDirty;
        /// <summary>
        /// True only inside Init, while ReadData fills the controls.
        /// </summary>
        private bool m_bLoading;
        /// <summary>
        /// Set once InitControls has attached its handlers, so later Init calls skip that work.
        /// </summary>
        private bool m_bControlsInitialized;
        /// <summary>
        /// Set after any successful save, so the caller can tell that data was written.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// Working copy of the current step's valves, bound to the valve grid.
        /// </summary>
        private List<UDFValveStatus> m_pValves = null;
        /// <summary>
        /// Snapshot of each step visited, keyed by name, as it was when first opened or last saved.
        /// Used to undo on discard.
        /// </summary>
        private readonly Dictionary<string, UDFSequenceInfo> m_originalSequences = new Dictionary<string, UDFSequenceInfo>(StringComparer.Ordinal);
        /// <summary>
        /// Serialized results for each step, taken before any run in this session.
        /// </summary>
        private readonly Dictionary<string, string> m_originalResultStates = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Steps that were run in this session. Their results are kept in memory and written out on
        /// save.
        /// </summary>
        private readonly HashSet<string> m_modifiedResultSequences = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Steps appended in this dialog and not yet saved. They are removed on discard.
        /// </summary>
        private readonly HashSet<string> m_unsavedNewSequences = new HashSet<string>(StringComparer.Ordinal);
        private ToolStrip toolStrip7;
        private ToolStripButton btnRun;
        private Panel panel1;
        private GroupBox groupBox1;
        private Panel panel2;
        /// <summary>
        /// Flushing pipe ids of the current step. The item order is what ApplyEditableValues stores
        /// as FlushPipes, and additions from the map or the auto sequence dialog go to the end or
        /// replace the list.
        /// </summary>
        private System.Windows.Forms.ListBox lstAssetID;
        private Panel panel3;
        private Label label3;
        private Label label2;
        private ComboBox cmbStartTime;
        private Label label1;
        private Button btnPrimaryHydrant;
        private ToolStrip toolStrip1;
        private ToolStripButton btnRemovePipe;
        private ToolStripButton btnClearPipes;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnZoomPipe;
        private TextBox txtDate;
        private Label label4;
        private TextBox txt1StHydrant;
        private TextBox txt2ndHydrant;
        private Button btnSecondaryHydrant;
        private Label label5;
        private GroupBox groupBox3;
        private TextBox txtTurnOvers;
        private RadioButton optTurnovers;
        private TextBox txtMinutes;
        private RadioButton optMinutes;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private DevExpress.XtraGrid.GridControl gridValve;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewValve;
        private ToolStrip toolStrip2;
        private ToolStripButton btnSelectValveClose;
        private ToolStripButton btnDeleteValve;
        private ToolStripButton btnValveRows;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private TabPage tabPage4;
        private TabPage tabPage5;
        private ToolStripButton btnAutoSequence;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btnSelectPipe;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnAutoIsolate;
        private ToolStripButton btnClearValve;
        private DevExpress.XtraGrid.GridControl gridSeq;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewSeq;
        private DevExpress.XtraGrid.GridControl gridPipe;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewPipe;
        private DevExpress.XtraGrid.GridControl gridJunction;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewJunction;
        private ToolStripButton btnZoom;
        private ToolStripButton btnAddClosed;
        private ToolStrip toolbarPipes;
        private ToolStripButton btnFlushingPipes;
        private ToolStripButton btnAllPipes;
        private ToolStrip toolStrip3;
        private ToolStripButton btnCriticalJunctions;
        private ToolStripButton btnAllJunctions;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton btnAddSequence;
        private ToolStripButton btnClearSelection;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton btnPreSequence;
        private ToolStripButton btnNextSequence;
        private ToolStripButton btnSelectValveOpen;
        private ToolStripButton btnZoomValve;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton btnPipeZoom;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripButton btnJunctionZoom;
        private ToolStripButton btnHighlightPipeSeq;
        private ToolStripButton btnSave;
        private TextBox txtComments;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripButton btnOptions;
        private TextBox txtSequenceStatus;
        private Panel panelPreviousClosedValves;
        private Label labelPreviousClosedValves;
        /// <summary>
        /// Read-only list filled by UpdatePreviousClosedValves. Picking an item selects that valve
        /// on the map and changes no data.
        /// </summary>
        private System.Windows.Forms.ListBox lstPreviousClosedValves;
        private TextBox textBox1;
        private Label label6;
        private TextBox txt2ndMultiplier;
        private Label label7;
        private TextBox txt1stMultiplier;
        /// <summary>
        /// Close answer set in advance by the semantic commands. Null means ask the user.
        /// </summary>
        private DialogResult? m_semanticCloseDecision;
        /// <summary>
        /// Designer container, disposed in Dispose.
        /// </summary>
        private IContainer components = null;
        #endregion

        #region Clipboard
        /// <summary>
        /// Text-only view of the system clipboard, read by the grid paste handler. Windows Forms
        /// clipboard calls need the UI thread, which is where the key handler runs.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                IDataObject iData = Clipboard.GetDataObject();
                // Returns an empty string when the clipboard is empty or holds no text.
                if (iData == null)
                    return "";
                if (iData.GetDataPresent(DataFormats.Text))
                    return (string)iData.GetData(DataFormats.Text);
                return "";
            }
            set => Clipboard.SetDataObject(value);
        }

        /// <summary>
        /// Shared key handler for all four grids. Only Ctrl+V is handled here, and every other key
        /// falls through to the grid. Any exception during a paste is caught and dropped, and rows
        /// written before it stay written.
        /// </summary>
        private void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == Keys.V)
                {
                    // Paste splits the text into lines, one grid row each, and each line into
                    // tab-separated fields, one column each. Pasting starts at the focused cell.
                    // For example, "A\tB\r\nC\tD" with row 0 and visible column 1 focused puts A
                    // and B into row 0, columns 1 and 2, and C and D into row 1.
                    string[] data = ClipboardData.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (data.Length < 1) return;
                    // The target view is the one for the selected tab, not the sender.
                    GridView view = GetActiveGridView();
                    if (view == null) return;

                    // rowHandle++ passes the current handle to AddRow and then moves on, so pasted
                    // line n lands n rows below the focused row.
                    int rowHandle = view.FocusedRowHandle;
                    foreach (var item in data)
                    {
                        AddRow(view, item, rowHandle++);
                        // Paste never adds rows. Lines past the last row are dropped.
                        if (!view.IsValidRowHandle(rowHandle)) { break; }
                    }
                    // Marking the key handled and suppressed keeps the grid from running its own
                    // Ctrl+V after this paste.
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the tab-separated fields of one pasted line into one row, left to right from the
        /// focused column.
        /// </summary>
        private void AddRow(GridView gridView, String data, int rowHandle)
        {
            if (data == string.Empty) return;

            string[] fields = data.Split('\t');
            // Columns are counted in visible order, so hidden columns are skipped and the mapping
            // follows what the user sees.
            int startIndex = gridView.FocusedColumn.VisibleIndex;
            for (int i = 0; i < fields.Length; i++)
            {
                // Fields past the last visible column are dropped.
                if (startIndex + i >= gridView.VisibleColumns.Count) return;
                // On the valve and hydrant grids each write raises CellValueChanged, which marks
                // the form dirty.
                gridView.SetRowCellValue(rowHandle, gridView.VisibleColumns[startIndex + i], fields[i]);
            }
        }

        private void GridView_ShownEditor(object sender, EventArgs e)
        {
            GridView gridView = GetActiveGridView();
            if (gridView == null) return;
            // A handler is added each time an editor is shown on the valve grid. It posts every
            // keystroke, so CellValueChanged fires, and the form becomes dirty, before the cell
            // loses focus.
            gridView.ActiveEditor.EditValueChanged += ActiveEditor_EditValueChanged;
        }

        private void ActiveEditor_EditValueChanged(object sender, EventArgs e)
        {
            GridView gridView = GetActiveGridView();
            if (gridView == null) return;
            // Push the editor value into the row right away. Without this, a close while typing
            // could miss the edit.
            if (gridView.PostEditor()) gridView.UpdateCurrentRow();
        }

        private GridView GetActiveGridView()
        {
            // Maps tab index to grid: 0 valves, 1 hydrant report, 2 pipes, 3 junctions. The
            // comments tab has no grid, so it gives null.
            if (tabControl1.SelectedIndex == 0) return gridViewValve;
            else if (tabControl1.SelectedIndex == 1) return gridViewSeq;
            else if (tabControl1.SelectedIndex == 2) return gridViewPipe;
            else if (tabControl1.SelectedIndex == 3) return gridViewJunction;
            else return null;
        }
        #endregion

        /// <summary>
        /// Only builds the controls. Nothing is bound, and no handler from InitControls is
        /// attached, until Init runs.
        /// </summary>
        public frmUDFSequence()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Binds a zone and a step to the form and fills the controls from them. ReadData reads
        /// members of both arguments, so neither may be null. Returns false when InitControls or
        /// ReadData reports failure.
        /// </summary>
        public bool Init(UDFZoneInfo pZoneInfo, UDFSequenceInfo pSeqInfo, bool isNewSequence = false)
        {
            m_pZoneInfo = pZoneInfo;
            m_pSeqInfo = pSeqInfo;
            // A null name is keyed as the empty string. Every snapshot dictionary and tracking set
            // in this form uses the same rule.
            var sequenceName = pSeqInfo?.Name ?? string.Empty;
            // The first snapshot of each step name is kept for the whole session, up to the next
            // save. Choosing No on close returns every step visited to that state, not just the
            // step on screen.
            CaptureSequenceBackup(pSeqInfo);
            if (isNewSequence) m_unsavedNewSequences.Add(sequenceName);

            // Taken before loading, so the change events raised while the controls are filled
            // cannot decide the result.
            var previousDirty = m_bDirty;
            // Filling the controls fires their change events. While this flag is set, MarkDirty
            // ignores them, so loading a step does not count as an edit.
            m_bLoading = true;
            try
            {
                // ReadData runs only when InitControls succeeds, and both feed the single return
                // value.
                var isOk = InitControls();
                if (isOk) isOk = ReadData();
                return isOk;
            }
            finally
            {
                m_bLoading = false;
                // Keep any dirty state from the step being left, so moving between steps never
                // hides edits made earlier in this dialog. A newly added step always counts as
                // unsaved, even before anything is typed into it.
                m_bDirty = previousDirty || isNewSequence;
            }
        }

        /// <summary>
        /// Attaches the change, paste and editor handlers that the designer does not wire. The
        /// designer attaches the button, list and row click handlers.
        /// </summary>
        private bool InitControls()
        {
            // Init runs again on every step change. Without this guard each handler would be
            // attached once more per visit and fire several times.
            if (m_bControlsInitialized) return true;

            // Each text field routes its change to MarkDirty, so a typed value or a value set from
            // code counts as an edit.
            txtDate.TextChanged += EditableControl_Changed;
            cmbStartTime.TextChanged += EditableControl_Changed;
            txtMinutes.TextChanged += EditableControl_Changed;
            txtTurnOvers.TextChanged += EditableControl_Changed;
            txt1StHydrant.TextChanged += EditableControl_Changed;
            txt2ndHydrant.TextChanged += EditableControl_Changed;
            txtComments.TextChanged += EditableControl_Changed;
            // Both option buttons are hooked. Switching the choice raises CheckedChanged on each,
            // which only sets the same flag twice.
            optMinutes.CheckedChanged += EditableControl_Changed;
            optTurnovers.CheckedChanged += EditableControl_Changed;
            // Cell edits in the valve and hydrant grids count as changes. The pipe and junction
            // grids are read-only reports.
            gridViewValve.CellValueChanged += (sender, e) => MarkDirty();
            gridViewSeq.CellValueChanged += (sender, e) => MarkDirty();
            // Paste is wired on all four grid controls, including the read-only pipe and junction
            // reports.
            gridValve.ProcessGridKey += grid_ProcessGridKey;
            gridViewValve.ShownEditor += GridView_ShownEditor;
            gridSeq.ProcessGridKey += grid_ProcessGridKey;
            gridPipe.ProcessGridKey += grid_ProcessGridKey;
            gridJunction.ProcessGridKey += grid_ProcessGridKey;
            m_bControlsInitialized = true;
            return true;
        }

        private void EditableControl_Changed(object sender, EventArgs e)
        {
            MarkDirty();
        }

        /// <summary>
        /// Single gate for edit tracking. Every handler that changes data calls it, and it does
        /// nothing while Init is loading.
        /// </summary>
        private void MarkDirty()
        {
            if (!m_bLoading) m_bDirty = true;
        }

        /// <summary>
        /// Fills each control from m_pSeqInfo, makes the working valve copy, loads or keeps the
        /// results, then refreshes the report grids, the status box and the remaining closed valve
        /// list. It only ever returns true, so failures come out as exceptions.
        /// </summary>
        private bool ReadData()
        {
            // The title shows name, optional description, and position. For example, "Flush
            // Sequence - S2 - North loop (2 of 5)". The position is left out when the zone has no
            // steps.
            Text = "Flush Sequence - " + m_pSeqInfo.Name + (string.IsNullOrEmpty(m_pSeqInfo.Description) ? "" : " - ") + m_pSeqInfo.Description;
            int nTotalSequences = 0;
            if (m_pZoneInfo.Sequences != null) nTotalSequences = m_pZoneInfo.Sequences.Count;
            if (nTotalSequences > 0) Text += " (" + m_pSeqInfo.Order + " of " + nTotalSequences + ")";

            txtDate.Text = m_pSeqInfo.FlushDate;
            cmbStartTime.Text = m_pSeqInfo.StartTime;
            // Any FlushDuration other than Minute is shown as turnovers.
            if (m_pSeqInfo.FlushDuration == FlushDuration.Minute) optMinutes.Checked = true;
            else optTurnovers.Checked = true;

            // Numbers are shown with ToString and are read back with Str2Dbl in
            // ApplyEditableValues.
            txtMinutes.Text = m_pSeqInfo.Minutes.ToString();
            txtTurnOvers.Text = m_pSeqInfo.TurnOvers.ToString();
            txt1StHydrant.Text = m_pSeqInfo.PrimaryHydrant;
            txt1stMultiplier.Text = m_pSeqInfo.PrimaryMultiplier.ToString();
            txt2ndHydrant.Text = m_pSeqInfo.SecondaryHydrant;
            txt2ndMultiplier.Text = m_pSeqInfo.SecondaryMultiplier.ToString();

            // Cleared first, so pipes from the step being left never carry over. The selection
            // handler ignores change events while the list is empty.
            lstAssetID.Items.Clear();
            if (m_pSeqInfo.FlushPipes != null && m_pSeqInfo.FlushPipes.Count > 0)
            {
                foreach (string sAssetID in m_pSeqInfo.FlushPipes)
                {
                    lstAssetID.Items.Add(sAssetID);
                }
                // Setting the first index raises SelectedIndexChanged, so loading a step that has
                // pipes also selects and flashes its first pipe on the map.
                if (lstAssetID.Items.Count > 0) lstAssetID.SelectedIndex = 0;
            }

            if (m_pSeqInfo.Valves != null)
            {
                // The valve grid edits a JSON deep copy. The sequence's own list changes only in
                // ApplyEditableValues, so closing without saving leaves it as it was.
                m_pValves = JsonConvert.DeserializeObject<List<UDFValveStatus>>(JsonConvert.SerializeObject(m_pSeqInfo.Valves));
            }
            else
            {
                m_pValves = new List<UDFValveStatus>();
            }
            // The grid edits the objects in m_pValves in place, so ApplyEditableValues sees every
            // committed cell edit.
            gridValve.DataSource = m_pValves;

            // View options are set again on every load. Sorting is off, so rows always show in
            // list order, which is the order the Rows button trims from the end.
            gridViewValve.OptionsSelection.MultiSelect = true;
            gridViewValve.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewValve.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewValve.OptionsView.ShowGroupPanel = false;
            gridViewValve.OptionsCustomization.AllowSort = false;

            var sequenceName = m_pSeqInfo.Name ?? string.Empty;
            // A step that was run in this session keeps its in-memory results. Reloading from the
            // database here would throw away a run that has not been saved yet.
            if (!m_modifiedResultSequences.Contains(sequenceName))
                AssetService.GetInstance().GetUDFSequenceResult(m_pZoneInfo.Name, m_pSeqInfo);
            // The result snapshot is taken once, before any run, so discarding can put the stored
            // results back.
            if (!m_originalResultStates.ContainsKey(sequenceName))
                m_originalResultStates[sequenceName] = SerializeSequenceResult(m_pSeqInfo);

            // Runs after the results were loaded or kept, so the grids show either the stored
            // results or the run from this session.
            ReadSequenceResults(m_pSeqInfo);
            UpdateSequenceStatusMessage();
            UpdatePreviousClosedValves();
            txtComments.Text = m_pSeqInfo.Comments;

            return true;
        }

        /// <summary>
        /// Rebinds the hydrant, pipe and junction report grids from one step's results. It is
        /// called on every load and after each successful run.
        /// </summary>
        private void ReadSequenceResults(UDFSequenceInfo pSeqInfo)
        {
            // sequence report
            gridSeq.DataSource = pSeqInfo.HydrantParameters;
            gridViewSeq.OptionsSelection.MultiSelect = true;
            gridViewSeq.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewSeq.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewSeq.OptionsView.ShowGroupPanel = false;
            gridViewSeq.OptionsCustomization.AllowSort = false;
            // With auto width off, BestFitColumns sizes each column to its content, and wide
            // tables scroll sideways instead of squeezing.
            gridViewSeq.OptionsView.ColumnAutoWidth = false;
            gridViewSeq.BestFitColumns();
            gridViewSeq.RefreshData();

            // pipe report
            gridPipe.DataSource = pSeqInfo.GetPipeResults(false);
            gridViewPipe.OptionsSelection.MultiSelect = true;
            gridViewPipe.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewPipe.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewPipe.OptionsBehavior.ReadOnly = true;
            // This replaces the all-pipes source set above, so the pipe tab opens with only the
            // flushing pipes.
            btnFlushingPipes_Click(null, null);

            // junction report
            gridJunction.DataSource = pSeqInfo.GetJunctionResults(false, 20.0);
            gridViewJunction.OptionsSelection.MultiSelect = true;
            gridViewJunction.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewJunction.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewJunction.OptionsBehavior.ReadOnly = true;
            gridViewJunction.RefreshData();
        }

        /// <summary>
        /// Builds the read-only status box from a status line, the run message when there is one,
        /// and a catch basin line. A step with a message gives three lines, and a step without one
        /// gives two.
        /// </summary>
        private void UpdateSequenceStatusMessage()
        {
            if (m_pSeqInfo == null)
            {
                txtSequenceStatus.Text = string.Empty;
                return;
            }

            var sStatus = "";

            // status
            sStatus = $"Status: {m_pSeqInfo.Status}";

            // message
            if (!string.IsNullOrEmpty(m_pSeqInfo.Message)) sStatus += System.Environment.NewLine + m_pSeqInfo.Message;

            // catch basin
            sStatus += System.Environment.NewLine + "Catch Basin Available: " + m_pSeqInfo.CatchBasin.ToString();

            txtSequenceStatus.Text = sStatus;
        }

        /// <summary>
        /// Lists the closed valves that UDFUtl.GetRemainingClosedValves returns for the current
        /// zone and step. The list is cleared first, so a null or empty result leaves it empty.
        /// </summary>
        private void UpdatePreviousClosedValves()
        {
            lstPreviousClosedValves.Items.Clear();
            if (m_pZoneInfo == null || m_pSeqInfo == null) return;

            // get previous closed valves
            var pValveList = UDFUtl.GetRemainingClosedValves(m_pZoneInfo, m_pSeqInfo);
            if (pValveList == null || pValveList.Count < 1) return;

            // AddRange takes an object array, hence the Cast.
            lstPreviousClosedValves.Items.AddRange(pValveList.Cast<object>().ToArray());
        }

        /// <summary>
        /// Writes the controls into the in-memory sequence and marks it as the active step. Nothing
        /// goes to the database here.
        /// </summary>
        private bool SaveData()
        {
            // The registry info is needed to record the active step name below.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Without registry info nothing is applied, and every caller stops.
            if (pRegInfo == null) return false;

            // Returns false with nothing applied when no step is bound.
            if (m_pSeqInfo == null) return false;

            // Open grid editors are posted first, so a cell still being typed into is part of what
            // gets copied.
            CommitPendingGridEdits();
            ApplyEditableValues(m_pSeqInfo);
            // Records this step's name as the active one on the registry info.
            pRegInfo.UDFActiveSeq = m_pSeqInfo.Name;

            return true;
        }

        /// <summary>
        /// Posts any open editor in the valve and hydrant grids into its row. SaveData and
        /// FormClosing both call it before they look at the data.
        /// </summary>
        private void CommitPendingGridEdits()
        {
            gridViewValve.PostEditor();
            gridViewValve.UpdateCurrentRow();
            gridViewSeq.PostEditor();
            gridViewSeq.UpdateCurrentRow();
        }

        /// <summary>
        /// Copies every control value into the given sequence. Only in-memory objects change here,
        /// and PersistCurrentSequence writes the database later.
        /// </summary>
        private void ApplyEditableValues(UDFSequenceInfo sequence)
        {
            sequence.FlushDate = txtDate.Text;
            sequence.StartTime = cmbStartTime.Text;
            // An unchecked Minutes option means TurnOverVolume.
            sequence.FlushDuration = optMinutes.Checked ? FlushDuration.Minute : FlushDuration.TurnOverVolume;
            sequence.Minutes = StringHandling.Str2Dbl(txtMinutes.Text);
            sequence.TurnOvers = StringHandling.Str2Dbl(txtTurnOvers.Text);
            sequence.PrimaryHydrant = txt1StHydrant.Text;
            // Str2Dbl converts the text, and the value is then narrowed to float before the range
            // check below.
            sequence.PrimaryMultiplier = (float)StringHandling.Str2Dbl(txt1stMultiplier.Text);
            // A multiplier that is zero or negative falls back to 1.0.
            if (sequence.PrimaryMultiplier <= 0) sequence.PrimaryMultiplier = 1.0f;
            sequence.SecondaryHydrant = txt2ndHydrant.Text;
            sequence.SecondaryMultiplier = (float)StringHandling.Str2Dbl(txt2ndMultiplier.Text);
            if (sequence.SecondaryMultiplier <= 0) sequence.SecondaryMultiplier = 1.0f;

            // The list box order is kept as the flushing order of the pipes.
            sequence.FlushPipes = lstAssetID.Items.Cast<object>().Select(item => item?.ToString() ?? string.Empty).ToList();
            // Hand the sequence its own copy of the valves. Later grid edits must not alias the
            // stored list, or they would bypass both save and discard.
            sequence.Valves = JsonConvert.DeserializeObject<List<UDFValveStatus>>(JsonConvert.SerializeObject(m_pValves)) ?? new List<UDFValveStatus>();
            sequence.Comments = txtComments.Text;
        }

        /// <summary>
        /// Deep copy by a Json.NET round trip. Only what Json.NET serializes is copied, so a
        /// snapshot holds exactly the members that survive serialization.
        /// </summary>
        private static UDFSequenceInfo CloneSequence(UDFSequenceInfo sequence)
        {
            return JsonConvert.DeserializeObject<UDFSequenceInfo>(JsonConvert.SerializeObject(sequence));
        }

        /// <summary>
        /// Stores a deep copy of a step the first time its name is seen. A null sequence is
        /// ignored.
        /// </summary>
        private void CaptureSequenceBackup(UDFSequenceInfo sequence)
        {
            if (sequence == null) return;
            var sequenceName = sequence.Name ?? string.Empty;
            // A later visit to the same name keeps the older snapshot, so the rollback point does
            // not move while browsing between steps.
            if (m_originalSequences.ContainsKey(sequenceName)) return;

            m_originalSequences[sequenceName] = CloneSequence(sequence);
        }

        /// <summary>
        /// Json.NET writes "null" for a missing sequence or missing results, and reading "null"
        /// back gives null. A step that had no results is therefore restored to having none.
        /// </summary>
        private static string SerializeSequenceResult(UDFSequenceInfo sequence)
        {
            return JsonConvert.SerializeObject(sequence?.SeqResults);
        }

        /// <summary>
        /// Ordinal, case-sensitive lookup by name. Returns null when neither the current step nor
        /// any zone step matches.
        /// </summary>
        private UDFSequenceInfo FindSequence(string sequenceName)
        {
            // Check the current step first. A just-appended step is bound through Init before
            // AddSequence puts it into the zone's list.
            if (m_pSeqInfo != null && string.Equals(m_pSeqInfo.Name, sequenceName, StringComparison.Ordinal))
            {
                return m_pSeqInfo;
            }

            return m_pZoneInfo?.Sequences?.FirstOrDefault(item => string.Equals(item.Name, sequenceName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Undoes this session's edits on every step visited, in this order: step data, then
        /// results, then appended steps. Steps that can no longer be found are skipped.
        /// </summary>
        private void RestoreUnsavedSequenceChanges()
        {
            foreach (var backup in m_originalSequences)
            {
                var sequence = FindSequence(backup.Key);
                if (sequence == null) continue;

                // ObjectCreationHandling.Replace makes Json.NET build new collections instead of
                // appending to the existing ones, so restored lists hold the backup items without
                // duplicates. The data is written into the same instance, so the zone's list and
                // other holders still point to it.
                JsonConvert.PopulateObject(
                    JsonConvert.SerializeObject(backup.Value),
                    sequence,
                    new JsonSerializerSettings
                    {
                        ObjectCreationHandling = ObjectCreationHandling.Replace
                    });
            }

            // Applied after the step data, so this result snapshot wins over any results carried
            // in the step snapshot above.
            foreach (var original in m_originalResultStates)
            {
                var sequence = FindSequence(original.Key);
                if (sequence == null) continue;
                // Results are restored from their own snapshot, taken before any run in this
                // dialog.
                sequence.SeqResults = JsonConvert.DeserializeObject<UDFSequenceResult>(original.Value);
            }

            if (m_pZoneInfo?.Sequences != null && m_unsavedNewSequences.Count > 0)
            {
                // Steps added in this dialog but never saved are dropped, and the remaining steps
                // are renumbered so Order stays continuous.
                m_pZoneInfo.Sequences.RemoveAll(sequence => m_unsavedNewSequences.Contains(sequence.Name ?? string.Empty));
                m_pZoneInfo.SetSequenceOrder();
            }

            // The discarded state counts as clean, so nothing prompts again.
            m_bDirty = false;
        }

        /// <summary>
        /// Moves the rollback point to what was just stored, and clears the tracking of runs and
        /// appended steps.
        /// </summary>
        private void RefreshBackupsAfterSave()
        {
            // Take new snapshots of everything now stored, so a later No on close rolls back only
            // to this save and not to the first visit.
            foreach (var sequenceName in m_originalSequences.Keys.ToList())
            {
                var sequence = FindSequence(sequenceName);
                if (sequence != null) m_originalSequences[sequenceName] = CloneSequence(sequence);
            }

            foreach (var sequenceName in m_originalResultStates.Keys.ToList())
            {
                var sequence = FindSequence(sequenceName);
                if (sequence != null) m_originalResultStates[sequenceName] = SerializeSequenceResult(sequence);
            }

            // The current step is snapshotted directly as well, so it has a rollback point even if
            // no key above matched it.
            if (m_pSeqInfo != null)
            {
                var sequenceName = m_pSeqInfo.Name ?? string.Empty;
                m_originalSequences[sequenceName] = CloneSequence(m_pSeqInfo);
                m_originalResultStates[sequenceName] = SerializeSequenceResult(m_pSeqInfo);
            }

            // Runs and appended steps are now stored, so a later discard must neither restore
            // older results nor remove those steps.
            m_modifiedResultSequences.Clear();
            m_unsavedNewSequences.Clear();
            m_bDirty = false;
        }

        /// <summary>
        /// Stores the current step and the runs of this session. It applies the controls to memory,
        /// writes the zone, writes each step's results, then refreshes the snapshots. Returns false
        /// at the first failure.
        /// </summary>
        private bool PersistCurrentSequence()
        {
            // When this fails, nothing has reached the database.
            if (!SaveData())
                return false;

            AssetService pAssetService = AssetService.GetInstance();
            // The zone record is written before any results. If a result write fails after this,
            // the zone is already stored.
            if (!pAssetService.SaveUDFZoneInfoToDB(m_pZoneInfo))
                return false;

            // The step on screen is always saved, together with every step that was run in this
            // session. A run step that was then left through Previous or Next still gets its
            // results stored.
            var persistedSequences = new HashSet<string>(m_modifiedResultSequences, StringComparer.Ordinal)
            {
                m_pSeqInfo.Name ?? string.Empty
            };

            // For example, if steps S1 and S3 were run and S2 is shown, the set holds S1, S2 and
            // S3. If S2 was also run it still appears once, because the set drops duplicates.
            foreach (var sequenceName in persistedSequences)
            {
                var sequence = FindSequence(sequenceName);
                if (sequence == null)
                    continue;

                // Stop at the first failed write. Backups, the modified set and the dirty flag
                // stay as they were, so closing still offers to save.
                if (!pAssetService.SaveUDFSeqResultToDB(m_pZoneInfo.Name, sequence))
                    return false;
            }

            // Reached only when every write succeeded.
            RefreshBackupsAfterSave();
            return true;
        }

        /// <summary>
        /// Runs on every close attempt, including Close calls from the semantic commands. A clean
        /// form closes with no prompt.
        /// </summary>
        private void frmUDFSequence_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Post any cell that is still being edited, so its CellValueChanged can mark the form
            // dirty before the check below.
            CommitPendingGridEdits();

            if (!m_bDirty)
            {
                // Live map selection ends with the form.
                AssetModule.CancelLiveSelect();
                return;
            }

            // A decision passed in through InvokeSemanticCommandAsync replaces the prompt. It is
            // cleared at once, so the next close asks again.
            var result = m_semanticCloseDecision ?? MessageBox.Show("Do you want to save Flush Sequence data to DB?", "UDF", MessageBoxButtons.YesNoCancel);
            m_semanticCloseDecision = null;

            if (result == DialogResult.Yes)
            {
                // A failed save keeps the form open, so nothing is lost.
                if (!PersistCurrentSequence())
                {
                    e.Cancel = true;
                    return;
                }

                m_bOK = true;
                // Logged only after a successful save.
                Logger.AddLog(LogArea.Asset, LogAction.Save, "UDF Sequence", m_pZoneInfo.Name, "Save UDF Sequences.");
            }
            else if (result == DialogResult.No)
            {
                RestoreUnsavedSequenceChanges();
            }
            else if (result == DialogResult.Cancel)
            {
                e.Cancel = true;
            }

            // Live map selection is cancelled only when the form really closes. It stays active
            // after Cancel or a failed save.
            if (!e.Cancel)
                AssetModule.CancelLiveSelect();
        }

        /// <summary>
        /// Resizes the valve list to a typed row count, trimming from the end or padding with blank
        /// rows.
        /// </summary>
        private void btnValveRows_Click(object sender, EventArgs e)
        {
            var input = Microsoft.VisualBasic.Interaction.InputBox("Please enter the number of rows.", "Number of Rows", "10");
            // Cancel in the input box returns an empty string and changes nothing.
            if (string.IsNullOrEmpty(input)) return;
            // Str2Int converts the text. A count of zero or less is refused with a message.
            var nRequestedRows = StringHandling.Str2Int(input);
            if (nRequestedRows <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.");
                return;
            }

            if (gridValve.DataSource == null) gridValve.DataSource = new List<UDFValveStatus>();
            var pValves = gridValve.DataSource as List<UDFValveStatus>;
            var nRows = pValves.Count;
            if (nRows == nRequestedRows) return;

            // Trim rows from the end, or pad with blank rows. For example, 3 rows and an input of
            // 5 adds 2 blanks, and an input of 1 removes the last 2.
            if (nRows > nRequestedRows)
            {
                for (int i = 0; i < nRows - nRequestedRows; i++)
                {
                    // With 5 rows and 2 requested, i runs 0, 1 and 2 and removes indexes 4, 3 and
                    // 2, which is the current last row each time.
                    pValves.RemoveAt(nRows - i - 1);
                }
            }
            else
            {
                for (int i = 0; i < nRequestedRows - nRows; i++)
                {
                    // Blank rows carry the default AssetId and Status of a new UDFValveStatus.
                    pValves.Add(new UDFValveStatus());
                }
            }
            // A plain List raises no change events, so the grid is told to reload.
            gridViewValve.RefreshData();
            MarkDirty();
        }

        /// <summary>
        /// Runs the current step with the on-screen values, then refreshes the results, marks them
        /// for saving and updates the map data.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            // Write the control values into the sequence first, so the run uses what is on screen.
            if (!SaveData()) return;

            // get asset model
            UDFAssetModelInfo pUDFModel = AssetService.GetInstance().GetUDFAssetModelInfo();
            // A missing asset model is replaced by an empty one, so the run still goes ahead.
            if (pUDFModel == null) pUDFModel = new UDFAssetModelInfo();

            // The wait cursor is set back to the default both on the failure path and at the end.
            Cursor.Current = Cursors.WaitCursor;
            if (!await UDFUtl.RunSequenceAsync(m_pZoneInfo, m_pSeqInfo, pUDFModel))
            {
                // The run tells why it failed only in the sequence's status message.
                UpdateSequenceStatusMessage();
                Cursor.Current = Cursors.Default;
                return;
            }

            ReadSequenceResults(m_pSeqInfo);
            UpdateSequenceStatusMessage();
            UpdatePreviousClosedValves();
            // Marks the results as changed in memory. ReadData will not reload them from the
            // database, and saving will store them.
            m_modifiedResultSequences.Add(m_pSeqInfo.Name ?? string.Empty);
            MarkDirty();

            // Reached only after a successful run, once its results are marked as modified.
            await UDFUtl.PopulateSequenceGISData(m_pZoneInfo, m_pSeqInfo, true);

            // Save Asset Model
            if (pUDFModel.Dirty)
            {
                AssetService.GetInstance().SaveUDFAssetModelInfo(pUDFModel);
            }
            Cursor.Current = Cursors.Default;
            Logger.AddLog(LogArea.Asset, LogAction.Run, "UDF Sequence", m_pSeqInfo.Name, "Run UDF Sequence.");
        }

        /// <summary>
        /// Removes the selected pipe id. Nothing happens without a selection or for a blank item.
        /// </summary>
        private void btnRemovePipe_Click(object sender, EventArgs e)
        {
            if (lstAssetID.SelectedIndex == -1) return;
            var strValue = lstAssetID.SelectedItem as string;
            if (string.IsNullOrWhiteSpace(strValue)) return;
            lstAssetID.Items.RemoveAt(lstAssetID.SelectedIndex);
            MarkDirty();
        }

        /// <summary>
        /// Only Yes clears the list. No and Cancel both leave it as it was.
        /// </summary>
        private void btnClearPipe_Click(object sender, EventArgs e)
        {
            if (lstAssetID.Items.Count < 1) return;
            var rDlgRes = MessageBox.Show("Do you want to clear selected pipes?", "UDF", MessageBoxButtons.YesNoCancel);
            if (rDlgRes != DialogResult.Yes) return;
            lstAssetID.Items.Clear();
            MarkDirty();
        }

        /// <summary>
        /// Selects the chosen pipe by id. When the feature is found, its data is shown in the
        /// property window using the pipe layer name from the registry.
        /// </summary>
        private async void btnZoomPipe_Click(object sender, EventArgs e)
        {
            if (lstAssetID.SelectedIndex == -1) return;
            var sID = lstAssetID.SelectedItem as string;
            if (string.IsNullOrWhiteSpace(sID)) return;

            Feature pFeature = await AssetModule.SelectAssetByID((int)AssetIDType.Pipe, sID, true);
            if (pFeature != null)
            {
                await DocWinProperty.Instance.ReadAssetData((int)AssetIDType.Pipe, sID, pFeature, AssetService.GetInstance().AssetRegInfo.LayerMappingInfo((int)AssetIDType.Pipe).LayerName);
            }
        }

        /// <summary>
        /// Starts a live map pick of one hydrant for the first hydrant field. Setting the text
        /// raises TextChanged, which marks the form dirty.
        /// </summary>
        private void btnPrimaryHydrant_Click(object sender, EventArgs e)
        {
            // Any live selection still running is stopped before a new hydrant pick starts.
            AssetModule.CancelLiveSelect();
            ServiceModule.ShowMsg("Please select a hydrant.");
            string sAssetID = AssetModule.GetLiveSelectUDFAsset(this, AssetIDType.UDFHydrant);
            // An empty or null id means no hydrant was picked, so the field keeps its value.
            if (string.IsNullOrEmpty(sAssetID)) return;
            txt1StHydrant.Text = sAssetID;
        }

        private void btnSecondaryHydrant_Click(object sender, EventArgs e)
        {
            AssetModule.CancelLiveSelect();
            ServiceModule.ShowMsg("Please select a hydrant.");
            string sAssetID = AssetModule.GetLiveSelectUDFAsset(this, AssetIDType.UDFHydrant);
            if (string.IsNullOrEmpty(sAssetID)) return;
            txt2ndHydrant.Text = sAssetID;
        }

        /// <summary>
        /// Opens the auto sequence dialog with the current hydrant texts and source node, and
        /// replaces the pipe list with the pipes it returns.
        /// </summary>
        private void btnAutoSequence_Click(object sender, EventArgs e)
        {
            var frmDlg = new frmUDFAutoSequence();
            // When the dialog's Init fails, it is never shown and nothing changes.
            if (!frmDlg.Init(txt1StHydrant.Text, txt2ndHydrant.Text, m_pSeqInfo.SourceNode)) return;
            frmDlg.ShowDialog(this);
            var pAssetList = frmDlg.m_pAssetList;
            if (pAssetList == null || pAssetList.Count < 1) return;

            // The returned pipes replace the list rather than being appended to it.
            lstAssetID.Items.Clear();
            foreach (string sPipeID in pAssetList)
            {
                lstAssetID.Items.Add(sPipeID);
            }
            // The source node is taken from the auto-sequence dialog only when it returned pipes.
            // Cancelling or an empty result leaves both the pipes and the node as they were.
            m_pSeqInfo.SourceNode = frmDlg.m_sSourceNode;
            MarkDirty();
        }

        /// <summary>
        /// Callback for map picks started by btnSelectPipe_Click. Appends the picked id to the pipe
        /// list unless it is already there.
        /// </summary>
        private void AfterAssetSelected(int nAssetType, string sAssetID)
        {
            var sPipeID = sAssetID;
            if (string.IsNullOrEmpty(sPipeID)) return;
            // Duplicate pipes are rejected with a message. The match is exact and case-sensitive.
            if (lstAssetID.Items.Count > 0)
            {
                for (int i = 0; i < lstAssetID.Items.Count; i++)
                {
                    if ((string)lstAssetID.Items[i] == sPipeID)
                    {
                        ServiceModule.ShowMsg("Pipe " + sPipeID + " has been selected.");
                        return;
                    }
                }
            }
            lstAssetID.Items.Add(sPipeID);
            MarkDirty();
        }

        /// <summary>
        /// Hands AfterAssetSelected to the map selection as the callback for picked assets.
        /// </summary>
        private void btnSelectPipe_Click(object sender, EventArgs e)
        {
            ServiceModule.ShowMsg("Please select an asset on the map.");
            AssetModule.ContinueSelectAsset(AssetIDType.WLAsset, AfterAssetSelected);
        }

        /// <summary>
        /// Selects the chosen pipe on the map and flashes it. An empty id, a missing feature or a
        /// missing layer ends the handler quietly.
        /// </summary>
        private async void lstAssetID_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstAssetID.Items.Count < 1) return;
            if (lstAssetID.SelectedItem == null) return;
            var sID = lstAssetID.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sID)) return;

            Feature pFeature = await AssetModule.SelectAssetByID((int)AssetIDType.Pipe, sID, false);
            if (pFeature == null) return;
            FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer((int)AssetIDType.Pipe);
            if (pFeatureLayer == null) return;
            // ArcGIS Pro map calls run on the main CIM thread, so the flash is queued through
            // QueuedTask.
            await QueuedTask.Run(() => { MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID()); });
        }

        /// <summary>
        /// Picks a valve on the map and records it with the requested status: open when bOpen is
        /// true, closed otherwise. An existing row is updated, and a new valve is appended.
        /// </summary>
        private void SelectAValve(bool bOpen)
        {
            // Any live selection still running is stopped before the valve pick starts.
            AssetModule.CancelLiveSelect();
            ServiceModule.ShowMsg("Please select a valve to operate.");
            string sID = AssetModule.GetLiveSelectUDFAsset(this, AssetIDType.UDFValve);
            if (string.IsNullOrEmpty(sID)) return;

            if (m_pValves == null) m_pValves = new List<UDFValveStatus>();
            // Valves are matched by exact AssetId, so picks keep one row per valve id.
            var pValveItem = m_pValves.FirstOrDefault(p => p.AssetId == sID);
            var bDataChanged = false;
            if (pValveItem != null)
            {
                // The comparison treats underlying value 0 as Open and 1 as Close. A valve already
                // in the requested state is left unchanged and reported.
                if ((int)pValveItem.Status == (bOpen ? 0 : 1))
                {
                    ServiceModule.ShowMsg("Valve " + sID + " has been selected.");
                    return;
                }
                pValveItem.Status = bOpen ? SEQVavleStatus.Open : SEQVavleStatus.Close;
                bDataChanged = true;
            }
            else
            {
                m_pValves.Add(new UDFValveStatus() { AssetId = sID, Status = bOpen ? SEQVavleStatus.Open : SEQVavleStatus.Close });
                bDataChanged = true;
            }
            // RefreshDataSource picks up both a status change and a new row.
            gridValve.RefreshDataSource();

            if (bDataChanged) MarkDirty();
        }

        /// <summary>
        /// Picks a valve to close, then returns focus to the form.
        /// </summary>
        private void btnSelectValveClose_Click(object sender, EventArgs e)
        {
            SelectAValve(false);
            try
            {
                // Focus returns to the form after the map pick. Any failure to take focus is
                // ignored.
                Focus();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Picks a valve to open, then returns focus to the form.
        /// </summary>
        private void btnSelectValveOpen_Click(object sender, EventArgs e)
        {
            SelectAValve(true);
            try
            {
                Focus();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Removes the object behind the focused row from the working list. It does nothing when no
        /// row is focused.
        /// </summary>
        private void btnDeleteValve_Click(object sender, EventArgs e)
        {
            if (gridViewValve.GetFocusedRow() == null) return;
            var pItem = gridViewValve.GetFocusedRow() as UDFValveStatus; if (pItem == null) return;
            if (m_pValves != null)
            {
                m_pValves.Remove(pItem);
                gridViewValve.RefreshData();
                MarkDirty();
            }

        }

        /// <summary>
        /// After a Yes, clears the list in place, so the grid stays bound to m_pValves.
        /// </summary>
        private void btnClearValve_Click(object sender, EventArgs e)
        {
            if (m_pValves == null || m_pValves.Count < 1) return;
            var rDlgRes = MessageBox.Show("Do you want to clear the valves?", "UDF", MessageBoxButtons.YesNoCancel);
            if (rDlgRes != DialogResult.Yes) return;
            m_pValves.Clear();
            gridViewValve.RefreshData();
            MarkDirty();
        }

        /// <summary>
        /// Clicking the field selects the hydrant with that id on the map. The field's text is not
        /// changed.
        /// </summary>
        private async void txt1StHydrant_Click(object sender, EventArgs e)
        {
            string sAssetID = txt1StHydrant.Text;
            if (string.IsNullOrEmpty(sAssetID)) return;
            var pFeature = await UDFUtl.SelectHydrantByID(sAssetID, false);
        }

        private async void txt2ndHydrant_Click(object sender, EventArgs e)
        {
            string sAssetID = txt2ndHydrant.Text;
            if (string.IsNullOrEmpty(sAssetID)) return;
            var pFeature = await UDFUtl.SelectHydrantByID(sAssetID, false);
        }

        /// <summary>
        /// Applies the controls first, so the zoom uses the pipes and valves on screen.
        /// </summary>
        private void btnZoom_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;
            UDFMapping.ZoomSequence(m_pSeqInfo, false);
        }

        /// <summary>
        /// Adds the closed valves that UDFUtl.GetClosedValves reports for this zone and step,
        /// skipping ids already in the grid.
        /// </summary>
        private void btnAddClosed_Click(object sender, EventArgs e)
        {
            if (m_pZoneInfo == null || m_pSeqInfo == null) return;

            // get previous closed valves
            var pValveList = UDFUtl.GetClosedValves(m_pZoneInfo, m_pSeqInfo.Name, true);
            if (pValveList == null || pValveList.Count < 1)
            {
                ServiceModule.ShowMsg("No previously closed valves have been found.");
                return;
            }

            if (m_pValves == null) m_pValves = new List<UDFValveStatus>();
            var bChanged = false;
            foreach (var id in pValveList)
            {
                // A valve already in the list keeps its status. Only missing ones are added, each
                // as Open.
                var pValveItem = m_pValves.FirstOrDefault(p => p.AssetId == id);
                if (pValveItem == null)
                {
                    m_pValves.Add(new UDFValveStatus() { AssetId = id, Status = SEQVavleStatus.Open });
                    bChanged = true;
                }
            }

            gridViewValve.RefreshData();
            if (bChanged) MarkDirty();
        }

        /// <summary>
        /// Replaces the valve list with the statuses returned by UDFUtl.AutoIsolateAsync. The
        /// controls are applied first, so the hydrant check below and the isolation both use the
        /// values on screen.
        /// </summary>
        private async void btnAutoIsolate_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;
            if (string.IsNullOrEmpty(m_pSeqInfo.PrimaryHydrant))
            {
                ServiceModule.ShowMsg("The 1st flushing hydrant is empty.");
                return;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            UDFOptions pUDFOptions = AssetService.GetInstance().GetUDFOptions();
            if (pUDFOptions == null) return;

            // The loaded model must have pipes before isolation starts.
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null || pWaterModelInfo.Pipes == null)
            {
                ServiceModule.ShowMsg("The digital twin data is empty.");
                return;
            }

            // get asset model
            UDFAssetModelInfo pUDFModel = AssetService.GetInstance().GetUDFAssetModelInfo();
            if (pUDFModel == null) pUDFModel = new UDFAssetModelInfo();

            var pValveList = await UDFUtl.AutoIsolateAsync(m_pZoneInfo, m_pSeqInfo, pUDFModel);
            if (pValveList == null) return;
            // Auto isolate replaces the whole valve list, so manual rows are lost. A null result
            // leaves the list untouched.
            m_pValves = new List<UDFValveStatus>();
            foreach (var item in pValveList)
            {
                // Each returned pair gives the valve id as Key and its status as Value.
                m_pValves.Add(new UDFValveStatus() { AssetId = item.Key, Status = item.Value });
            }
            // Rebind the grid, because m_pValves now refers to a new list.
            gridValve.DataSource = m_pValves;
            gridViewValve.RefreshData();
            MarkDirty();
        }

        /// <summary>
        /// Shows only the flushing pipes of the current step.
        /// </summary>
        private void btnFlushingPipes_Click(object sender, EventArgs e)
        {
            if (m_pSeqInfo == null) return;
            gridPipe.DataSource = m_pSeqInfo.GetPipeResults(true);
            gridViewPipe.RefreshData();
        }

        /// <summary>
        /// Shows all pipes of the current step.
        /// </summary>
        private void btnAllPipes_Click(object sender, EventArgs e)
        {
            if (m_pSeqInfo == null) return;
            gridPipe.DataSource = m_pSeqInfo.GetPipeResults(false);
            gridViewPipe.RefreshData();
        }

        /// <summary>
        /// Shows only the critical junctions, judged against the zone's MinSysPress.
        /// </summary>
        private void btnCriticalJunctions_Click(object sender, EventArgs e)
        {
            if (m_pSeqInfo == null) return;
            gridJunction.DataSource = m_pSeqInfo.GetJunctionResults(true, m_pZoneInfo.MinSysPress);
            gridViewJunction.RefreshData();
        }

        /// <summary>
        /// Shows all junctions, passing the zone's MinSysPress.
        /// </summary>
        private void btnAllJunctions_Click(object sender, EventArgs e)
        {
            if (m_pSeqInfo == null) return;
            gridJunction.DataSource = m_pSeqInfo.GetJunctionResults(false, m_pZoneInfo.MinSysPress);
            gridViewJunction.RefreshData();
        }

        /// <summary>
        /// Saves the current step, asks for a new name and comment, then binds and appends an empty
        /// step with them. The new step itself is not stored until the next save.
        /// </summary>
        private void btnAddSequence_Click(object sender, EventArgs e)
        {
            if (m_pZoneInfo == null || string.IsNullOrEmpty(m_pZoneInfo.Name)) return;
            // The current step is saved before a new one is created. A failed save stops the
            // append, so the unsaved work is kept.
            if (!PersistCurrentSequence())
            {
                ServiceModule.ShowMsg("Could not save the current sequence data.");
                return;
            }

            var frmDlg = new frmCreateNewUDFSequence();
            // Filled in by the name dialog. Its Name and Comment become the new step's Name and
            // Description.
            var tNameInfo = new AssetNameInfo();
            if (!frmDlg.Init(tNameInfo, m_pZoneInfo)) return;
            frmDlg.ShowDialog(this);
            // Stops when the name dialog was not confirmed. The save above has already been made.
            if (!frmDlg.m_bOK) return;

            var pNewSeq = new UDFSequenceInfo
            {
                Name = tNameInfo.Name,
                Description = tNameInfo.Comment
            };

            // Binding with isNewSequence = true records the step for removal if the dialog is
            // later closed without saving.
            if (!Init(m_pZoneInfo, pNewSeq, true))
            {
                ServiceModule.ShowMsg("Could not read the new sequence data.");
                return;
            }

            // The step is added after Init, so its Order is set by AddSequence and not during
            // binding.
            m_pZoneInfo.AddSequence(pNewSeq);
            MarkDirty();
        }

        /// <summary>
        /// Clears the whole map selection.
        /// </summary>
        private void btnClearSelection_Click(object sender, EventArgs e)
        {
            // Map selection is cleared on the CIM thread. This handler does not wait for it.
            QueuedTask.Run(() =>
            {
                if (MapView.Active != null && MapView.Active.Map != null)
                {
                    MapView.Active.Map.SetSelection(null);
                }
            });
        }

        /// <summary>
        /// Moves to the step with the next lower Order. For example, on step 3 of 5 it looks for
        /// Order 2, and on step 1 it does nothing.
        /// </summary>
        private void btnPreSequence_Click(object sender, EventArgs e)
        {
            // A zone with fewer than two steps has nowhere to move.
            if (m_pZoneInfo == null || string.IsNullOrEmpty(m_pZoneInfo.Name) || m_pZoneInfo.Sequences == null || m_pZoneInfo.Sequences.Count <= 1) return;
            // Steps are found by Order, starting at 1. The first step has no previous one.
            if (m_pSeqInfo == null || m_pSeqInfo.Order <= 1) return;

            var nOrder = m_pSeqInfo.Order - 1;
            var pSeqInfo = m_pZoneInfo.Sequences.FirstOrDefault(p => p.Order == nOrder);
            if (pSeqInfo == null) return;
            // Only writes the controls into memory. The step being left stays unsaved, and Init
            // keeps the dirty flag, so the close prompt still covers it.
            if (!SaveData())
            {
                ServiceModule.ShowMsg("Could not save the current sequence data.");
                return;
            }
            if (!Init(m_pZoneInfo, pSeqInfo))
            {
                ServiceModule.ShowMsg("Could not read the previous sequence.");
            }
        }

        /// <summary>
        /// Moves to the step with the next higher Order. On step 3 of 5 it looks for Order 4, and
        /// on step 5 it stops.
        /// </summary>
        private void btnNextSequence_Click(object sender, EventArgs e)
        {
            if (m_pZoneInfo == null || string.IsNullOrEmpty(m_pZoneInfo.Name) || m_pZoneInfo.Sequences == null || m_pZoneInfo.Sequences.Count <= 1) return;
            // The last step, whose Order equals the count, has no next one.
            if (m_pSeqInfo == null || m_pSeqInfo.Order >= m_pZoneInfo.Sequences.Count) return;

            var nOrder = m_pSeqInfo.Order + 1;
            var pSeqInfo = m_pZoneInfo.Sequences.FirstOrDefault(p => p.Order == nOrder);
            if (pSeqInfo == null) return;
            // As with Previous, this only writes the controls into memory before rebinding.
            if (!SaveData())
            {
                ServiceModule.ShowMsg("Could not save the current sequence data.");
                return;
            }
            if (!Init(m_pZoneInfo, pSeqInfo))
            {
                ServiceModule.ShowMsg("Could not read the next sequence.");
            }
        }

        /// <summary>
        /// Selects the valve of the clicked row on the map. A row with no AssetId throws on
        /// ToString, and the catch turns that into no action.
        /// </summary>
        private void gridViewValve_RowClick(object sender, RowClickEventArgs e)
        {
            try
            {
                if ((sender as GridView).GetFocusedRow() == null) return;
                var sID = (sender as GridView).GetFocusedRowCellValue("AssetId").ToString();
                if (string.IsNullOrWhiteSpace(sID)) return;
                UDFUtl.SelectValveByID(sID, false);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Selects the focused valve with true as the last argument, where row clicks pass false.
        /// </summary>
        private void btnZoomValve_Click(object sender, EventArgs e)
        {
            if (gridViewValve.GetFocusedRow() == null) return;
            var pItem = gridViewValve.GetFocusedRow() as UDFValveStatus; if (pItem == null) return;
            string sID = pItem.AssetId;
            if (string.IsNullOrWhiteSpace(sID)) return;
            UDFUtl.SelectValveByID(sID, true);
        }

        /// <summary>
        /// Opens the focused pipe's data in the property window.
        /// </summary>
        private void btnPipeZoom_Click(object sender, EventArgs e)
        {
            if (gridViewPipe.GetFocusedRow() == null) return;
            var pPipe = (UDFPipeResult)gridViewPipe.GetFocusedRow();

            string sPipeID = pPipe.AssetId;
            if (string.IsNullOrEmpty(sPipeID)) return;

            DocWinProperty.Instance.ReadAssetData((int)AssetIDType.Pipe, sPipeID, true);
        }

        /// <summary>
        /// Opens the focused junction's data in the property window.
        /// </summary>
        private void btnJunctionZoom_Click(object sender, EventArgs e)
        {
            if (gridViewJunction.GetFocusedRow() == null) return;
            var pJunction = (UDFJunctionResult)gridViewJunction.GetFocusedRow();

            string sID = pJunction.AssetId;
            if (string.IsNullOrEmpty(sID)) return;

            DocWinProperty.Instance.ReadAssetData((int)AssetIDType.Junction, sID, true);
        }

        /// <summary>
        /// Adds the flushing pipe ids to the map selection in list order. Null items are skipped.
        /// </summary>
        private async void btnHighlightPipeSeq_Click(object sender, EventArgs e)
        {
            if (lstAssetID.Items == null || lstAssetID.Items.Count < 1) return;

            List<string> pAssetList = new List<string>();
            foreach (var item in lstAssetID.Items)
            {
                if (item == null) continue;
                pAssetList.Add((string)item);
            }
            if (pAssetList.Count < 1) return;
            await AssetModule.AddAssetListSelection(false, pAssetList);
        }

        /// <summary>
        /// Stores the current step and this session's runs without closing the form, and sets
        /// m_bOK.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            // After a successful save, a later No on close rolls back only to this point.
            if (PersistCurrentSequence())
            {
                m_bOK = true;

                // Runs only after a fully successful save. The result backup command works on the
                // step now shown.
                if (m_pSeqInfo != null) ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.BackupSeqResults, DataObject = m_pZoneInfo, ID = m_pSeqInfo.Name });
            }
        }

        private void frmUDFSequence_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so F1 reaches the form from any child control.
            if (e.KeyCode == Keys.F1)
                AssetModule.ShowHelp(this, 85);
        }

        /// <summary>
        /// Selects the clicked pipe on the map. Errors are swallowed.
        /// </summary>
        private void gridViewPipe_RowClick(object sender, RowClickEventArgs e)
        {
            try
            {
                if ((sender as GridView).GetFocusedRow() == null) return;
                var sID = (sender as GridView).GetFocusedRowCellValue("AssetId").ToString();
                if (string.IsNullOrWhiteSpace(sID)) return;
                AssetModule.SelectAssetByID((int)AssetIDType.Pipe, sID, false);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Selects the clicked junction on the map. Errors are swallowed.
        /// </summary>
        private void gridViewJunction_RowClick(object sender, RowClickEventArgs e)
        {
            try
            {
                if ((sender as GridView).GetFocusedRow() == null) return;
                var sID = (sender as GridView).GetFocusedRowCellValue("AssetId").ToString();
                if (string.IsNullOrWhiteSpace(sID)) return;
                AssetModule.SelectAssetByID((int)AssetIDType.Junction, sID, false);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens the zone options dialog and takes its zone object on OK. The zone is serialized
        /// before and after, to tell whether anything changed.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            if (m_pZoneInfo == null) return;
            var previousZoneState = JsonConvert.SerializeObject(m_pZoneInfo);
            var frmDlg = new frmUDFZoneOptions();
            // When the dialog's Init fails, it is not shown and the zone stays as it was.
            if (!frmDlg.Init(m_pZoneInfo)) return;
            frmDlg.ShowDialog(this);
            if (!frmDlg.m_bOK) return;
            // The dialog's zone object becomes the zone used for all later lookups and saves.
            m_pZoneInfo = frmDlg.m_pUDFZoneInfo;
            var currentZoneState = JsonConvert.SerializeObject(m_pZoneInfo);
            // The zone is marked dirty only if its JSON is different after the options dialog.
            // Pressing OK without changes does not prompt to save.
            if (!string.Equals(previousZoneState, currentZoneState, StringComparison.Ordinal))
                MarkDirty();
        }

        /// <summary>
        /// Picking a remaining closed valve selects it on the map. No data changes.
        /// </summary>
        private void lstPreviousClosedValves_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstPreviousClosedValves.Items.Count < 1) return;
            if (lstPreviousClosedValves.SelectedItem == null) return;
            var sID = lstPreviousClosedValves.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sID)) return;
            UDFUtl.SelectValveByID(sID, false);
        }

        #region Designer Code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on an explicit dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base class disposes the child controls.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmUDFSequence));
            this.toolStrip7 = new System.Windows.Forms.ToolStrip();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPreSequence = new System.Windows.Forms.ToolStripButton();
            this.btnNextSequence = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnAddSequence = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lstAssetID = new System.Windows.Forms.ListBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnAutoSequence = new System.Windows.Forms.ToolStripButton();
            this.btnHighlightPipeSeq = new System.Windows.Forms.ToolStripButton();
            this.btnClearSelection = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSelectPipe = new System.Windows.Forms.ToolStripButton();
            this.btnRemovePipe = new System.Windows.Forms.ToolStripButton();
            this.btnClearPipes = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnZoomPipe = new System.Windows.Forms.ToolStripButton();
            this.panel3 = new System.Windows.Forms.Panel();
            this.txt2ndMultiplier = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.txt1stMultiplier = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.txtTurnOvers = new System.Windows.Forms.TextBox();
            this.optTurnovers = new System.Windows.Forms.RadioButton();
            this.txtMinutes = new System.Windows.Forms.TextBox();
            this.optMinutes = new System.Windows.Forms.RadioButton();
            this.txt2ndHydrant = new System.Windows.Forms.TextBox();
            this.txt1StHydrant = new System.Windows.Forms.TextBox();
            this.txtDate = new System.Windows.Forms.TextBox();
            this.btnSecondaryHydrant = new System.Windows.Forms.Button();
            this.btnPrimaryHydrant = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbStartTime = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.gridValve = new DevExpress.XtraGrid.GridControl();
            this.gridViewValve = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.panelPreviousClosedValves = new System.Windows.Forms.Panel();
            this.lstPreviousClosedValves = new System.Windows.Forms.ListBox();
            this.labelPreviousClosedValves = new System.Windows.Forms.Label();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnSelectValveClose = new System.Windows.Forms.ToolStripButton();
            this.btnSelectValveOpen = new System.Windows.Forms.ToolStripButton();
            this.btnDeleteValve = new System.Windows.Forms.ToolStripButton();
            this.btnValveRows = new System.Windows.Forms.ToolStripButton();
            this.btnAddClosed = new System.Windows.Forms.ToolStripButton();
            this.btnClearValve = new System.Windows.Forms.ToolStripButton();
            this.btnZoomValve = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAutoIsolate = new System.Windows.Forms.ToolStripButton();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.gridSeq = new DevExpress.XtraGrid.GridControl();
            this.gridViewSeq = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.gridPipe = new DevExpress.XtraGrid.GridControl();
            this.gridViewPipe = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolbarPipes = new System.Windows.Forms.ToolStrip();
            this.btnFlushingPipes = new System.Windows.Forms.ToolStripButton();
            this.btnAllPipes = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPipeZoom = new System.Windows.Forms.ToolStripButton();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.gridJunction = new DevExpress.XtraGrid.GridControl();
            this.gridViewJunction = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.btnCriticalJunctions = new System.Windows.Forms.ToolStripButton();
            this.btnAllJunctions = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.btnJunctionZoom = new System.Windows.Forms.ToolStripButton();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.txtComments = new System.Windows.Forms.TextBox();
            this.txtSequenceStatus = new System.Windows.Forms.TextBox();
            this.toolStrip7.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridValve)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewValve)).BeginInit();
            this.panelPreviousClosedValves.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridSeq)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSeq)).BeginInit();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPipe)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPipe)).BeginInit();
            this.toolbarPipes.SuspendLayout();
            this.tabPage4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridJunction)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewJunction)).BeginInit();
            this.toolStrip3.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip7
            // 
            this.toolStrip7.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip7.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnZoom,
            this.btnRun,
            this.toolStripSeparator5,
            this.btnPreSequence,
            this.btnNextSequence,
            this.toolStripSeparator4,
            this.btnSave,
            this.btnAddSequence,
            this.toolStripSeparator8,
            this.btnOptions});
            this.toolStrip7.Location = new System.Drawing.Point(10, 5);
            this.toolStrip7.Name = "toolStrip7";
            this.toolStrip7.Size = new System.Drawing.Size(894, 27);
            this.toolStrip7.TabIndex = 34;
            this.toolStrip7.Text = "toolStrip7";
            // 
            // btnZoom
            // 
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(73, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.ToolTipText = "Zoom to the current sequence";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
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
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 27);
            // 
            // btnPreSequence
            // 
            this.btnPreSequence.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPreSequence.Image = ((System.Drawing.Image)(resources.GetObject("btnPreSequence.Image")));
            this.btnPreSequence.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPreSequence.Name = "btnPreSequence";
            this.btnPreSequence.Size = new System.Drawing.Size(29, 24);
            this.btnPreSequence.Text = "Previous Sequence";
            this.btnPreSequence.Click += new System.EventHandler(this.btnPreSequence_Click);
            // 
            // btnNextSequence
            // 
            this.btnNextSequence.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnNextSequence.Image = ((System.Drawing.Image)(resources.GetObject("btnNextSequence.Image")));
            this.btnNextSequence.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnNextSequence.Name = "btnNextSequence";
            this.btnNextSequence.Size = new System.Drawing.Size(29, 24);
            this.btnNextSequence.Text = "Next Sequence";
            this.btnNextSequence.Click += new System.EventHandler(this.btnNextSequence_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(29, 24);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnAddSequence
            // 
            this.btnAddSequence.Image = ((System.Drawing.Image)(resources.GetObject("btnAddSequence.Image")));
            this.btnAddSequence.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddSequence.Name = "btnAddSequence";
            this.btnAddSequence.Size = new System.Drawing.Size(154, 24);
            this.btnAddSequence.Text = "Append Sequence";
            this.btnAddSequence.Click += new System.EventHandler(this.btnAddSequence_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(6, 27);
            // 
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(123, 24);
            this.btnOptions.Text = "Zone Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(10, 32);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(5);
            this.panel1.Size = new System.Drawing.Size(255, 533);
            this.panel1.TabIndex = 36;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lstAssetID);
            this.groupBox1.Controls.Add(this.toolStrip1);
            this.groupBox1.Controls.Add(this.panel3);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(5, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2, 2, 2, 0);
            this.groupBox1.Size = new System.Drawing.Size(245, 523);
            this.groupBox1.TabIndex = 36;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Sequence Information";
            // 
            // lstAssetID
            // 
            this.lstAssetID.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstAssetID.FormattingEnabled = true;
            this.lstAssetID.ItemHeight = 20;
            this.lstAssetID.Location = new System.Drawing.Point(2, 359);
            this.lstAssetID.Name = "lstAssetID";
            this.lstAssetID.Size = new System.Drawing.Size(241, 164);
            this.lstAssetID.TabIndex = 5;
            this.lstAssetID.SelectedIndexChanged += new System.EventHandler(this.lstAssetID_SelectedIndexChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAutoSequence,
            this.btnHighlightPipeSeq,
            this.btnClearSelection,
            this.toolStripSeparator3,
            this.btnSelectPipe,
            this.btnRemovePipe,
            this.btnClearPipes,
            this.toolStripSeparator2,
            this.btnZoomPipe});
            this.toolStrip1.Location = new System.Drawing.Point(2, 332);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(241, 27);
            this.toolStrip1.TabIndex = 24;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnAutoSequence
            // 
            this.btnAutoSequence.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAutoSequence.Image = ((System.Drawing.Image)(resources.GetObject("btnAutoSequence.Image")));
            this.btnAutoSequence.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAutoSequence.Name = "btnAutoSequence";
            this.btnAutoSequence.Size = new System.Drawing.Size(29, 24);
            this.btnAutoSequence.Text = "Auto Sequence";
            this.btnAutoSequence.Click += new System.EventHandler(this.btnAutoSequence_Click);
            // 
            // btnHighlightPipeSeq
            // 
            this.btnHighlightPipeSeq.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnHighlightPipeSeq.Image = ((System.Drawing.Image)(resources.GetObject("btnHighlightPipeSeq.Image")));
            this.btnHighlightPipeSeq.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnHighlightPipeSeq.Name = "btnHighlightPipeSeq";
            this.btnHighlightPipeSeq.Size = new System.Drawing.Size(29, 24);
            this.btnHighlightPipeSeq.Text = "Highlight Pipe Sequence";
            this.btnHighlightPipeSeq.Click += new System.EventHandler(this.btnHighlightPipeSeq_Click);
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
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSelectPipe
            // 
            this.btnSelectPipe.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelectPipe.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectPipe.Image")));
            this.btnSelectPipe.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectPipe.Name = "btnSelectPipe";
            this.btnSelectPipe.Size = new System.Drawing.Size(29, 24);
            this.btnSelectPipe.Text = "Select a Pipe";
            this.btnSelectPipe.Click += new System.EventHandler(this.btnSelectPipe_Click);
            // 
            // btnRemovePipe
            // 
            this.btnRemovePipe.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRemovePipe.Image = ((System.Drawing.Image)(resources.GetObject("btnRemovePipe.Image")));
            this.btnRemovePipe.ImageTransparentColor = System.Drawing.Color.White;
            this.btnRemovePipe.Name = "btnRemovePipe";
            this.btnRemovePipe.Size = new System.Drawing.Size(29, 24);
            this.btnRemovePipe.Text = "Delete";
            this.btnRemovePipe.Click += new System.EventHandler(this.btnRemovePipe_Click);
            // 
            // btnClearPipes
            // 
            this.btnClearPipes.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClearPipes.Image = ((System.Drawing.Image)(resources.GetObject("btnClearPipes.Image")));
            this.btnClearPipes.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearPipes.Name = "btnClearPipes";
            this.btnClearPipes.Size = new System.Drawing.Size(29, 24);
            this.btnClearPipes.Text = "Clear";
            this.btnClearPipes.Click += new System.EventHandler(this.btnClearPipe_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnZoomPipe
            // 
            this.btnZoomPipe.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZoomPipe.Image = ((System.Drawing.Image)(resources.GetObject("btnZoomPipe.Image")));
            this.btnZoomPipe.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoomPipe.Name = "btnZoomPipe";
            this.btnZoomPipe.Size = new System.Drawing.Size(29, 24);
            this.btnZoomPipe.Text = "Zoom";
            this.btnZoomPipe.Click += new System.EventHandler(this.btnZoomPipe_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.txt2ndMultiplier);
            this.panel3.Controls.Add(this.label7);
            this.panel3.Controls.Add(this.txt1stMultiplier);
            this.panel3.Controls.Add(this.label6);
            this.panel3.Controls.Add(this.groupBox3);
            this.panel3.Controls.Add(this.txt2ndHydrant);
            this.panel3.Controls.Add(this.txt1StHydrant);
            this.panel3.Controls.Add(this.txtDate);
            this.panel3.Controls.Add(this.btnSecondaryHydrant);
            this.panel3.Controls.Add(this.btnPrimaryHydrant);
            this.panel3.Controls.Add(this.label5);
            this.panel3.Controls.Add(this.label3);
            this.panel3.Controls.Add(this.label2);
            this.panel3.Controls.Add(this.cmbStartTime);
            this.panel3.Controls.Add(this.label4);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(2, 22);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(241, 310);
            this.panel3.TabIndex = 4;
            // 
            // txt2ndMultiplier
            // 
            this.txt2ndMultiplier.Location = new System.Drawing.Point(153, 255);
            this.txt2ndMultiplier.Name = "txt2ndMultiplier";
            this.txt2ndMultiplier.Size = new System.Drawing.Size(47, 27);
            this.txt2ndMultiplier.TabIndex = 15;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(3, 258);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(141, 20);
            this.label7.TabIndex = 14;
            this.label7.Text = "2nd coef. multiplier:";
            // 
            // txt1stMultiplier
            // 
            this.txt1stMultiplier.Location = new System.Drawing.Point(153, 193);
            this.txt1stMultiplier.Name = "txt1stMultiplier";
            this.txt1stMultiplier.Size = new System.Drawing.Size(47, 27);
            this.txt1stMultiplier.TabIndex = 13;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(3, 196);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(135, 20);
            this.label6.TabIndex = 12;
            this.label6.Text = "1st coef. multiplier:";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.txtTurnOvers);
            this.groupBox3.Controls.Add(this.optTurnovers);
            this.groupBox3.Controls.Add(this.txtMinutes);
            this.groupBox3.Controls.Add(this.optMinutes);
            this.groupBox3.Location = new System.Drawing.Point(3, 70);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(235, 87);
            this.groupBox3.TabIndex = 11;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Flush Duration";
            // 
            // txtTurnOvers
            // 
            this.txtTurnOvers.Location = new System.Drawing.Point(108, 48);
            this.txtTurnOvers.Name = "txtTurnOvers";
            this.txtTurnOvers.Size = new System.Drawing.Size(117, 27);
            this.txtTurnOvers.TabIndex = 11;
            // 
            // optTurnovers
            // 
            this.optTurnovers.AutoSize = true;
            this.optTurnovers.Location = new System.Drawing.Point(6, 51);
            this.optTurnovers.Name = "optTurnovers";
            this.optTurnovers.Size = new System.Drawing.Size(97, 24);
            this.optTurnovers.TabIndex = 0;
            this.optTurnovers.TabStop = true;
            this.optTurnovers.Text = "Turnovers:";
            this.optTurnovers.UseVisualStyleBackColor = true;
            // 
            // txtMinutes
            // 
            this.txtMinutes.Location = new System.Drawing.Point(108, 15);
            this.txtMinutes.Name = "txtMinutes";
            this.txtMinutes.Size = new System.Drawing.Size(117, 27);
            this.txtMinutes.TabIndex = 11;
            // 
            // optMinutes
            // 
            this.optMinutes.AutoSize = true;
            this.optMinutes.Location = new System.Drawing.Point(6, 18);
            this.optMinutes.Name = "optMinutes";
            this.optMinutes.Size = new System.Drawing.Size(85, 24);
            this.optMinutes.TabIndex = 0;
            this.optMinutes.TabStop = true;
            this.optMinutes.Text = "Minutes:";
            this.optMinutes.UseVisualStyleBackColor = true;
            // 
            // txt2ndHydrant
            // 
            this.txt2ndHydrant.Location = new System.Drawing.Point(94, 226);
            this.txt2ndHydrant.Name = "txt2ndHydrant";
            this.txt2ndHydrant.Size = new System.Drawing.Size(106, 27);
            this.txt2ndHydrant.TabIndex = 10;
            this.txt2ndHydrant.Click += new System.EventHandler(this.txt2ndHydrant_Click);
            // 
            // txt1StHydrant
            // 
            this.txt1StHydrant.Location = new System.Drawing.Point(94, 164);
            this.txt1StHydrant.Name = "txt1StHydrant";
            this.txt1StHydrant.Size = new System.Drawing.Size(106, 27);
            this.txt1StHydrant.TabIndex = 10;
            this.txt1StHydrant.Click += new System.EventHandler(this.txt1StHydrant_Click);
            // 
            // txtDate
            // 
            this.txtDate.Location = new System.Drawing.Point(111, 3);
            this.txtDate.Name = "txtDate";
            this.txtDate.Size = new System.Drawing.Size(117, 27);
            this.txtDate.TabIndex = 10;
            // 
            // btnSecondaryHydrant
            // 
            this.btnSecondaryHydrant.Image = ((System.Drawing.Image)(resources.GetObject("btnSecondaryHydrant.Image")));
            this.btnSecondaryHydrant.Location = new System.Drawing.Point(206, 225);
            this.btnSecondaryHydrant.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnSecondaryHydrant.Name = "btnSecondaryHydrant";
            this.btnSecondaryHydrant.Size = new System.Drawing.Size(32, 27);
            this.btnSecondaryHydrant.TabIndex = 9;
            this.btnSecondaryHydrant.UseVisualStyleBackColor = true;
            this.btnSecondaryHydrant.Click += new System.EventHandler(this.btnSecondaryHydrant_Click);
            // 
            // btnPrimaryHydrant
            // 
            this.btnPrimaryHydrant.Image = ((System.Drawing.Image)(resources.GetObject("btnPrimaryHydrant.Image")));
            this.btnPrimaryHydrant.Location = new System.Drawing.Point(206, 164);
            this.btnPrimaryHydrant.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnPrimaryHydrant.Name = "btnPrimaryHydrant";
            this.btnPrimaryHydrant.Size = new System.Drawing.Size(32, 27);
            this.btnPrimaryHydrant.TabIndex = 9;
            this.btnPrimaryHydrant.UseVisualStyleBackColor = true;
            this.btnPrimaryHydrant.Click += new System.EventHandler(this.btnPrimaryHydrant_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(3, 228);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(91, 20);
            this.label5.TabIndex = 6;
            this.label5.Text = "2nd hydrant:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 287);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(106, 20);
            this.label3.TabIndex = 8;
            this.label3.Text = "Flushing pipes:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 167);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 20);
            this.label2.TabIndex = 6;
            this.label2.Text = "1st hydrant:";
            // 
            // cmbStartTime
            // 
            this.cmbStartTime.FormattingEnabled = true;
            this.cmbStartTime.Location = new System.Drawing.Point(111, 36);
            this.cmbStartTime.Name = "cmbStartTime";
            this.cmbStartTime.Size = new System.Drawing.Size(117, 28);
            this.cmbStartTime.TabIndex = 5;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 6);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(79, 20);
            this.label4.TabIndex = 4;
            this.label4.Text = "Flush date:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 20);
            this.label1.TabIndex = 4;
            this.label1.Text = "Start time:";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.tabControl1);
            this.panel2.Controls.Add(this.txtSequenceStatus);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(265, 32);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(5);
            this.panel2.Size = new System.Drawing.Size(639, 533);
            this.panel2.TabIndex = 37;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage4);
            this.tabControl1.Controls.Add(this.tabPage5);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(5, 5);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(629, 428);
            this.tabControl1.TabIndex = 1;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.gridValve);
            this.tabPage1.Controls.Add(this.panelPreviousClosedValves);
            this.tabPage1.Controls.Add(this.toolStrip2);
            this.tabPage1.Location = new System.Drawing.Point(4, 29);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(621, 395);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Operation Valves";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // gridValve
            // 
            this.gridValve.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridValve.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridValve.Location = new System.Drawing.Point(3, 30);
            this.gridValve.MainView = this.gridViewValve;
            this.gridValve.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridValve.Name = "gridValve";
            this.gridValve.Size = new System.Drawing.Size(425, 362);
            this.gridValve.TabIndex = 24;
            this.gridValve.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewValve});
            // 
            // gridViewValve
            // 
            this.gridViewValve.DetailHeight = 437;
            this.gridViewValve.GridControl = this.gridValve;
            this.gridViewValve.Name = "gridViewValve";
            this.gridViewValve.RowClick += new DevExpress.XtraGrid.Views.Grid.RowClickEventHandler(this.gridViewValve_RowClick);
            // 
            // panelPreviousClosedValves
            // 
            this.panelPreviousClosedValves.Controls.Add(this.lstPreviousClosedValves);
            this.panelPreviousClosedValves.Controls.Add(this.labelPreviousClosedValves);
            this.panelPreviousClosedValves.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelPreviousClosedValves.Location = new System.Drawing.Point(428, 30);
            this.panelPreviousClosedValves.Name = "panelPreviousClosedValves";
            this.panelPreviousClosedValves.Padding = new System.Windows.Forms.Padding(6, 4, 0, 0);
            this.panelPreviousClosedValves.Size = new System.Drawing.Size(190, 362);
            this.panelPreviousClosedValves.TabIndex = 26;
            // 
            // lstPreviousClosedValves
            // 
            this.lstPreviousClosedValves.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstPreviousClosedValves.ItemHeight = 20;
            this.lstPreviousClosedValves.Location = new System.Drawing.Point(6, 48);
            this.lstPreviousClosedValves.Name = "lstPreviousClosedValves";
            this.lstPreviousClosedValves.Size = new System.Drawing.Size(184, 314);
            this.lstPreviousClosedValves.TabIndex = 0;
            this.lstPreviousClosedValves.SelectedIndexChanged += new System.EventHandler(this.lstPreviousClosedValves_SelectedIndexChanged);
            // 
            // labelPreviousClosedValves
            // 
            this.labelPreviousClosedValves.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelPreviousClosedValves.Location = new System.Drawing.Point(6, 4);
            this.labelPreviousClosedValves.Name = "labelPreviousClosedValves";
            this.labelPreviousClosedValves.Size = new System.Drawing.Size(184, 44);
            this.labelPreviousClosedValves.TabIndex = 1;
            this.labelPreviousClosedValves.Text = "Remaining Closed Valves";
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelectValveClose,
            this.btnSelectValveOpen,
            this.btnDeleteValve,
            this.btnValveRows,
            this.btnAddClosed,
            this.btnClearValve,
            this.btnZoomValve,
            this.toolStripSeparator1,
            this.btnAutoIsolate});
            this.toolStrip2.Location = new System.Drawing.Point(3, 3);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(615, 27);
            this.toolStrip2.TabIndex = 25;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnSelectValveClose
            // 
            this.btnSelectValveClose.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectValveClose.Image")));
            this.btnSelectValveClose.ImageTransparentColor = System.Drawing.Color.White;
            this.btnSelectValveClose.Name = "btnSelectValveClose";
            this.btnSelectValveClose.Size = new System.Drawing.Size(69, 24);
            this.btnSelectValveClose.Text = "Close";
            this.btnSelectValveClose.ToolTipText = "Select a valve to close";
            this.btnSelectValveClose.Click += new System.EventHandler(this.btnSelectValveClose_Click);
            // 
            // btnSelectValveOpen
            // 
            this.btnSelectValveOpen.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectValveOpen.Image")));
            this.btnSelectValveOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectValveOpen.Name = "btnSelectValveOpen";
            this.btnSelectValveOpen.Size = new System.Drawing.Size(69, 24);
            this.btnSelectValveOpen.Text = "Open";
            this.btnSelectValveOpen.ToolTipText = "Select a valve to open";
            this.btnSelectValveOpen.Click += new System.EventHandler(this.btnSelectValveOpen_Click);
            // 
            // btnDeleteValve
            // 
            this.btnDeleteValve.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDeleteValve.Image = ((System.Drawing.Image)(resources.GetObject("btnDeleteValve.Image")));
            this.btnDeleteValve.ImageTransparentColor = System.Drawing.Color.White;
            this.btnDeleteValve.Name = "btnDeleteValve";
            this.btnDeleteValve.Size = new System.Drawing.Size(29, 24);
            this.btnDeleteValve.Text = "Delete";
            this.btnDeleteValve.Click += new System.EventHandler(this.btnDeleteValve_Click);
            // 
            // btnValveRows
            // 
            this.btnValveRows.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnValveRows.Image = ((System.Drawing.Image)(resources.GetObject("btnValveRows.Image")));
            this.btnValveRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnValveRows.Name = "btnValveRows";
            this.btnValveRows.Size = new System.Drawing.Size(29, 24);
            this.btnValveRows.Text = "Rows";
            this.btnValveRows.Click += new System.EventHandler(this.btnValveRows_Click);
            // 
            // btnAddClosed
            // 
            this.btnAddClosed.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAddClosed.Image = ((System.Drawing.Image)(resources.GetObject("btnAddClosed.Image")));
            this.btnAddClosed.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddClosed.Name = "btnAddClosed";
            this.btnAddClosed.Size = new System.Drawing.Size(29, 24);
            this.btnAddClosed.Text = "Add Closed Valves";
            this.btnAddClosed.ToolTipText = "Add closed valves from previous sequences";
            this.btnAddClosed.Click += new System.EventHandler(this.btnAddClosed_Click);
            // 
            // btnClearValve
            // 
            this.btnClearValve.Image = ((System.Drawing.Image)(resources.GetObject("btnClearValve.Image")));
            this.btnClearValve.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearValve.Name = "btnClearValve";
            this.btnClearValve.Size = new System.Drawing.Size(67, 24);
            this.btnClearValve.Text = "Clear";
            this.btnClearValve.Click += new System.EventHandler(this.btnClearValve_Click);
            // 
            // btnZoomValve
            // 
            this.btnZoomValve.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZoomValve.Image = ((System.Drawing.Image)(resources.GetObject("btnZoomValve.Image")));
            this.btnZoomValve.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoomValve.Name = "btnZoomValve";
            this.btnZoomValve.Size = new System.Drawing.Size(29, 24);
            this.btnZoomValve.Text = "Zoom";
            this.btnZoomValve.Click += new System.EventHandler(this.btnZoomValve_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnAutoIsolate
            // 
            this.btnAutoIsolate.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnAutoIsolate.Image = ((System.Drawing.Image)(resources.GetObject("btnAutoIsolate.Image")));
            this.btnAutoIsolate.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAutoIsolate.Name = "btnAutoIsolate";
            this.btnAutoIsolate.Size = new System.Drawing.Size(113, 24);
            this.btnAutoIsolate.Text = "Auto Isolate";
            this.btnAutoIsolate.Click += new System.EventHandler(this.btnAutoIsolate_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.gridSeq);
            this.tabPage2.Location = new System.Drawing.Point(4, 29);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(621, 395);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Sequence Report";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // gridSeq
            // 
            this.gridSeq.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSeq.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridSeq.Location = new System.Drawing.Point(3, 3);
            this.gridSeq.MainView = this.gridViewSeq;
            this.gridSeq.Margin = new System.Windows.Forms.Padding(4);
            this.gridSeq.Name = "gridSeq";
            this.gridSeq.Size = new System.Drawing.Size(615, 389);
            this.gridSeq.TabIndex = 29;
            this.gridSeq.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewSeq});
            // 
            // gridViewSeq
            // 
            this.gridViewSeq.DetailHeight = 431;
            this.gridViewSeq.GridControl = this.gridSeq;
            this.gridViewSeq.Name = "gridViewSeq";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.gridPipe);
            this.tabPage3.Controls.Add(this.toolbarPipes);
            this.tabPage3.Location = new System.Drawing.Point(4, 29);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(621, 395);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Pipe Report";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // gridPipe
            // 
            this.gridPipe.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPipe.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridPipe.Location = new System.Drawing.Point(3, 30);
            this.gridPipe.MainView = this.gridViewPipe;
            this.gridPipe.Margin = new System.Windows.Forms.Padding(4);
            this.gridPipe.Name = "gridPipe";
            this.gridPipe.Size = new System.Drawing.Size(615, 362);
            this.gridPipe.TabIndex = 30;
            this.gridPipe.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewPipe});
            // 
            // gridViewPipe
            // 
            this.gridViewPipe.DetailHeight = 431;
            this.gridViewPipe.GridControl = this.gridPipe;
            this.gridViewPipe.Name = "gridViewPipe";
            this.gridViewPipe.RowClick += new DevExpress.XtraGrid.Views.Grid.RowClickEventHandler(this.gridViewPipe_RowClick);
            // 
            // toolbarPipes
            // 
            this.toolbarPipes.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolbarPipes.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnFlushingPipes,
            this.btnAllPipes,
            this.toolStripSeparator6,
            this.btnPipeZoom});
            this.toolbarPipes.Location = new System.Drawing.Point(3, 3);
            this.toolbarPipes.Name = "toolbarPipes";
            this.toolbarPipes.Size = new System.Drawing.Size(615, 27);
            this.toolbarPipes.TabIndex = 31;
            // 
            // btnFlushingPipes
            // 
            this.btnFlushingPipes.Image = ((System.Drawing.Image)(resources.GetObject("btnFlushingPipes.Image")));
            this.btnFlushingPipes.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFlushingPipes.Name = "btnFlushingPipes";
            this.btnFlushingPipes.Size = new System.Drawing.Size(126, 24);
            this.btnFlushingPipes.Text = "Flushing Pipes";
            this.btnFlushingPipes.Click += new System.EventHandler(this.btnFlushingPipes_Click);
            // 
            // btnAllPipes
            // 
            this.btnAllPipes.Image = ((System.Drawing.Image)(resources.GetObject("btnAllPipes.Image")));
            this.btnAllPipes.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAllPipes.Name = "btnAllPipes";
            this.btnAllPipes.Size = new System.Drawing.Size(90, 24);
            this.btnAllPipes.Text = "All Pipes";
            this.btnAllPipes.Click += new System.EventHandler(this.btnAllPipes_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 27);
            // 
            // btnPipeZoom
            // 
            this.btnPipeZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPipeZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnPipeZoom.Image")));
            this.btnPipeZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPipeZoom.Name = "btnPipeZoom";
            this.btnPipeZoom.Size = new System.Drawing.Size(29, 24);
            this.btnPipeZoom.Text = "Zoom";
            this.btnPipeZoom.Click += new System.EventHandler(this.btnPipeZoom_Click);
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.gridJunction);
            this.tabPage4.Controls.Add(this.toolStrip3);
            this.tabPage4.Location = new System.Drawing.Point(4, 29);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(621, 407);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "Junction Report";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // gridJunction
            // 
            this.gridJunction.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridJunction.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridJunction.Location = new System.Drawing.Point(3, 30);
            this.gridJunction.MainView = this.gridViewJunction;
            this.gridJunction.Margin = new System.Windows.Forms.Padding(4);
            this.gridJunction.Name = "gridJunction";
            this.gridJunction.Size = new System.Drawing.Size(615, 374);
            this.gridJunction.TabIndex = 30;
            this.gridJunction.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewJunction});
            // 
            // gridViewJunction
            // 
            this.gridViewJunction.DetailHeight = 431;
            this.gridViewJunction.GridControl = this.gridJunction;
            this.gridViewJunction.Name = "gridViewJunction";
            this.gridViewJunction.RowClick += new DevExpress.XtraGrid.Views.Grid.RowClickEventHandler(this.gridViewJunction_RowClick);
            // 
            // toolStrip3
            // 
            this.toolStrip3.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnCriticalJunctions,
            this.btnAllJunctions,
            this.toolStripSeparator7,
            this.btnJunctionZoom});
            this.toolStrip3.Location = new System.Drawing.Point(3, 3);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(615, 27);
            this.toolStrip3.TabIndex = 32;
            // 
            // btnCriticalJunctions
            // 
            this.btnCriticalJunctions.Image = ((System.Drawing.Image)(resources.GetObject("btnCriticalJunctions.Image")));
            this.btnCriticalJunctions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCriticalJunctions.Name = "btnCriticalJunctions";
            this.btnCriticalJunctions.Size = new System.Drawing.Size(143, 24);
            this.btnCriticalJunctions.Text = "Critical Junctions";
            this.btnCriticalJunctions.Click += new System.EventHandler(this.btnCriticalJunctions_Click);
            // 
            // btnAllJunctions
            // 
            this.btnAllJunctions.Image = ((System.Drawing.Image)(resources.GetObject("btnAllJunctions.Image")));
            this.btnAllJunctions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAllJunctions.Name = "btnAllJunctions";
            this.btnAllJunctions.Size = new System.Drawing.Size(115, 24);
            this.btnAllJunctions.Text = "All Junctions";
            this.btnAllJunctions.ToolTipText = "All Junctions";
            this.btnAllJunctions.Click += new System.EventHandler(this.btnAllJunctions_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 27);
            // 
            // btnJunctionZoom
            // 
            this.btnJunctionZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnJunctionZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnJunctionZoom.Image")));
            this.btnJunctionZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnJunctionZoom.Name = "btnJunctionZoom";
            this.btnJunctionZoom.Size = new System.Drawing.Size(29, 24);
            this.btnJunctionZoom.Text = "Zoom";
            this.btnJunctionZoom.Click += new System.EventHandler(this.btnJunctionZoom_Click);
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.txtComments);
            this.tabPage5.Location = new System.Drawing.Point(4, 29);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(621, 407);
            this.tabPage5.TabIndex = 4;
            this.tabPage5.Text = "Comments";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // txtComments
            // 
            this.txtComments.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtComments.Location = new System.Drawing.Point(3, 3);
            this.txtComments.Multiline = true;
            this.txtComments.Name = "txtComments";
            this.txtComments.Size = new System.Drawing.Size(615, 401);
            this.txtComments.TabIndex = 0;
            // 
            // txtSequenceStatus
            // 
            this.txtSequenceStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.txtSequenceStatus.Location = new System.Drawing.Point(5, 433);
            this.txtSequenceStatus.Multiline = true;
            this.txtSequenceStatus.Name = "txtSequenceStatus";
            this.txtSequenceStatus.ReadOnly = true;
            this.txtSequenceStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtSequenceStatus.Size = new System.Drawing.Size(629, 95);
            this.txtSequenceStatus.TabIndex = 2;
            this.txtSequenceStatus.TabStop = false;
            // 
            // frmUDFSequence
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(914, 575);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip7);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "frmUDFSequence";
            this.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "UDF Flush Sequence";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmUDFSequence_FormClosing);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmUDFSequence_KeyUp);
            this.toolStrip7.ResumeLayout(false);
            this.toolStrip7.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridValve)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewValve)).EndInit();
            this.panelPreviousClosedValves.ResumeLayout(false);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridSeq)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSeq)).EndInit();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPipe)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPipe)).EndInit();
            this.toolbarPipes.ResumeLayout(false);
            this.toolbarPipes.PerformLayout();
            this.tabPage4.ResumeLayout(false);
            this.tabPage4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridJunction)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewJunction)).EndInit();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.tabPage5.ResumeLayout(false);
            this.tabPage5.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Gives a snapshot of the dialog as plain values. Step names are listed in Order.
        /// </summary>
        public IReadOnlyDictionary<string, object> ReadSemanticState()
        {
            // Text and option values come from the controls, so they include unsaved edits, and
            // the valves come from the working copy. Status, message and resultAvailable come from
            // the bound step, and resultAvailable is true when that step holds results.
            return new Dictionary<string, object>
            {
                ["title"] = Text,
                ["surfaceKind"] = "udfSequence",
                ["dataPath"] = AssetService.GetInstance().GetUDFDataPath(false),
                ["zoneName"] = m_pZoneInfo?.Name ?? string.Empty,
                ["sequenceName"] = m_pSeqInfo?.Name ?? string.Empty,
                ["sequenceOptions"] = (m_pZoneInfo?.Sequences?.OrderBy(item => item.Order).Select(item => item.Name ?? string.Empty).ToArray() ?? Array.Empty<string>()),
                ["isDirty"] = m_bDirty,
                ["flushDate"] = txtDate.Text,
                ["startTime"] = cmbStartTime.Text,
                ["durationMode"] = optMinutes.Checked ? "Minutes" : "Turnovers",
                ["minutes"] = txtMinutes.Text,
                ["turnovers"] = txtTurnOvers.Text,
                ["primaryHydrant"] = txt1StHydrant.Text,
                ["secondaryHydrant"] = txt2ndHydrant.Text,
                ["comments"] = txtComments.Text,
                ["pipeIds"] = (lstAssetID.Items.Cast<object>().Select(item => Convert.ToString(item) ?? string.Empty).ToArray()),
                ["valves"] = (m_pValves?.Select(item => new { assetId = item.AssetId, status = item.Status.ToString() }).Cast<object>().ToArray() ?? Array.Empty<object>()),
                ["status"] = m_pSeqInfo?.Status.ToString() ?? string.Empty,
                ["message"] = m_pSeqInfo?.Message ?? string.Empty,
                ["resultAvailable"] = m_pSeqInfo?.SeqResults != null
            };
        }

        /// <summary>
        /// Sets one named field the way typing would, then returns a completed task, since nothing
        /// is awaited. It touches controls, so it must run on the UI thread.
        /// </summary>
        public Task SetSemanticValueAsync(string elementId, object value)
        {
            switch (elementId)
            {
                case "sequenceName":
                    // Changes step the same way Previous and Next do: it writes the controls into
                    // memory first, then binds the new step.
                    SelectSemanticSequence(WaterUdfSemanticInput.ToText(value));
                    break;
                case "flushDate":
                    // These setters go through the controls, so their change events mark the form
                    // dirty just like typing.
                    txtDate.Text = WaterUdfSemanticInput.ToText(value);
                    break;
                case "startTime":
                    cmbStartTime.Text = WaterUdfSemanticInput.ToText(value);
                    break;
                case "durationMode":
                    // DurationMode turns the value into a bool. True picks Minutes and false picks
                    // Turnovers.
                    if (WaterUdfSemanticInput.DurationMode(value)) optMinutes.Checked = true; else optTurnovers.Checked = true;
                    break;
                case "minutes":
                    txtMinutes.Text = WaterUdfSemanticInput.ToText(value);
                    break;
                case "turnovers":
                    txtTurnOvers.Text = WaterUdfSemanticInput.ToText(value);
                    break;
                case "primaryHydrant":
                    txt1StHydrant.Text = WaterUdfSemanticInput.ToText(value);
                    break;
                case "secondaryHydrant":
                    txt2ndHydrant.Text = WaterUdfSemanticInput.ToText(value);
                    break;
                case "comments":
                    txtComments.Text = WaterUdfSemanticInput.ToText(value);
                    // The comments tab is brought forward so the set text is visible and focused.
                    tabControl1.SelectedTab = tabPage5;
                    txtComments.Select();
                    break;
                default:
                    // Unknown element ids throw, so callers never have a value silently ignored.
                    throw new InvalidOperationException($"Unknown UDF sequence element '{elementId}'.");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs a named command synchronously and returns a completed task. A failed save throws.
        /// Previous and next go through the button handlers, which show messages rather than
        /// throwing.
        /// </summary>
        public Task InvokeSemanticCommandAsync(string elementId)
        {
            switch (elementId)
            {
                case "save":
                    // A failed save is raised as an exception. The form stays dirty and open.
                    if (!PersistCurrentSequence()) throw new InvalidOperationException("The UDF sequence could not be saved.");
                    m_bOK = true;
                    break;
                case "close":
                    // A plain close still prompts if the form is dirty. The close variants below
                    // answer that prompt ahead of time.
                    Close();
                    break;
                case "closeYes":
                    // FormClosing reads this answer instead of showing the prompt, and then clears
                    // it.
                    m_semanticCloseDecision = DialogResult.Yes;
                    Close();
                    break;
                case "closeNo":
                    m_semanticCloseDecision = DialogResult.No;
                    Close();
                    break;
                case "closeCancel":
                    m_semanticCloseDecision = DialogResult.Cancel;
                    Close();
                    break;
                case "previous":
                    btnPreSequence_Click(this, EventArgs.Empty);
                    break;
                case "next":
                    btnNextSequence_Click(this, EventArgs.Empty);
                    break;
                default:
                    throw new InvalidOperationException($"Unknown UDF sequence command '{elementId}'.");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Switches the form to a step named by code. This name match ignores case, unlike the
        /// ordinal match in FindSequence.
        /// </summary>
        private void SelectSemanticSequence(string sequenceName)
        {
            var pSeqInfo = m_pZoneInfo?.Sequences?.FirstOrDefault(item =>
                string.Equals(item.Name, sequenceName, StringComparison.OrdinalIgnoreCase));
            if (pSeqInfo == null) throw WaterUdfSemanticInput.Error($"Unknown UDF sequence '{sequenceName}'.", "unknown", "value", "a current UDF sequence name", sequenceName);
            // Picking the step already shown does nothing, so its unsaved edits stay in the
            // controls.
            if (pSeqInfo == m_pSeqInfo) return;
            // When SaveData fails, Init is skipped and the form stays on the current step.
            if (!SaveData() || !Init(m_pZoneInfo, pSeqInfo))
                throw new InvalidOperationException($"UDF sequence '{sequenceName}' could not be selected.");
        }
    }
}
