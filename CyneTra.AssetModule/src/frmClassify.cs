/*
 * Lets the user edit the scoring classes of a COFItemInfo. Init makes a JSON deep copy of the
 * caller's object, binds the copy's Classes list to the grid, generates five classes when the list
 * is empty, loads the NULL-score controls and then applies read-only mode. Toolbar buttons, Ctrl+V
 * paste and the OK button edit only that copy, which stays in the public m_pClassifyInfo field,
 * with m_bOK telling whether it was confirmed. A second, string-keyed path (ReadSemanticState,
 * SetSemanticValueAsync, InvokeSemanticCommandAsync) reads and drives the same state, parsing
 * class rows from ClassInfo sequences or JSON text and attaching ScoringInputDiagnostic details to
 * bad input. The constructor leaves m_pClassifyInfo null, so Init must complete before any handler
 * or semantic call uses it.
 */
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Utl;
using CyneTra.AssetModule.Risk;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Grid;

namespace CyneTra.AssetModule
{
    public partial class frmClassify : Form
    {
        //plugin param
        public COFItemInfo m_pClassifyInfo;
        /// <summary>
        /// Hint attached to every JSON-related diagnostic so a reported path such as
        /// "value.classes[0].score" is read against the parsed text.
        /// </summary>
        private const string ClassJsonPathHint = "Path refers to the JSON text parsed from the supplied value.";

        #region property
        private String ClipboardData
        {
            //Clear cipboard and set text
            set { Clipboard.SetDataObject(value); }
            //Return text or empty string if clipboard contains no text
            get
            {
                // No data object, or one without text, both yield an empty string, so callers can
                // always Split the result.
                IDataObject iData = Clipboard.GetDataObject();
                if (iData == null) return "";
                else if (iData.GetDataPresent(DataFormats.Text)) return (String)iData.GetData(DataFormats.Text);
                else return "";
            }
        }
        #endregion property

        #region member variables
        /// <summary>
        /// Set to true only by the OK button and the "save" command; closing or cancelling leaves
        /// it false.
        /// </summary>
        public bool m_bOK = false;
        #endregion member variables
        /// <summary>
        /// Set once by Init and checked by InitControlAsync, ApplyReadOnlyStatus and
        /// EnsureWritable.
        /// </summary>
        private bool m_bReadOnly = false;
        private string m_sReadOnlyReason = "";
        ////
        //INITIALIZATION
        ////
        public frmClassify()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false when setup fails, for example a read-only session whose item has no
        /// classes; the caller then should not show the form.
        /// </summary>
        public async Task<bool> Init(COFItemInfo pClassifyInfo, bool readOnly = false, string readOnlyReason = "")
        {
            btnValueRange.Enabled = false;
            m_bReadOnly = readOnly;
            m_sReadOnlyReason = readOnlyReason ?? "";

            // Work on a copy so Cancel leaves the caller's rows and scoring settings
            // untouched and avoids reference aliasing between the grid and caller.
            m_pClassifyInfo = JsonConvert.DeserializeObject<COFItemInfo>(JsonConvert.SerializeObject(pClassifyInfo));
            // Each step runs only if the previous one succeeded. ApplyReadOnlyStatus comes last so
            // it can switch off controls that ReadData and ValueRangeStatus have just enabled.
            bool bOK = true;
            if (bOK) bOK = await InitControlAsync();
            if (bOK) bOK = ReadData();
            if (bOK) ValueRangeStatus();
            if (bOK) ApplyReadOnlyStatus();

            return bOK;
        }

        /// <summary>
        /// The value-range dialog is offered only in range mode (UniqueValue false) and only when
        /// at least one class exists. For example, five classes with UniqueValue true leave the
        /// button disabled.
        /// </summary>
        private void ValueRangeStatus()
        {
            btnValueRange.Enabled = false;
            if (m_pClassifyInfo == null || m_pClassifyInfo.Classes == null || m_pClassifyInfo.Classes.Count < 1) return;

            if(m_pClassifyInfo.UniqueValue == false) btnValueRange.Enabled = true;
        }

        private void ApplyReadOnlyStatus()
        {
            if (!m_bReadOnly) return;

            // Appends the suffix to the current title, or uses a default title when the title is
            // blank.
            Text = string.IsNullOrWhiteSpace(Text) ? "Scoring (Read Only)" : Text + " (Read Only)";
            if (!string.IsNullOrWhiteSpace(m_sReadOnlyReason))
            {
                // The reason is shown as a tooltip over the whole grid.
                var tooltip = new ToolTip();
                tooltip.SetToolTip(grid, m_sReadOnlyReason);
            }

            btnReclassify.Enabled = false;
            btnAdd.Enabled = false;
            btnDelete.Enabled = false;
            btnValueRange.Enabled = false;
            okButton.Enabled = false;
            button1.Text = "Close";
            chkNullValueScore.Enabled = false;
            txtNullValueScore.Enabled = false;

            // Both flags are set, which blocks in-place editing and also programmatic edits
            // through the view.
            gridView1.OptionsBehavior.Editable = false;
            gridView1.OptionsBehavior.ReadOnly = true;
        }

        /// <summary>
        /// An empty class list is filled with five generated classes unless the form is read-only,
        /// in which case the method returns false and Init stops. The result of
        /// CreateClassification only decides whether to refresh; the grid is bound either way.
        /// </summary>
        private async Task<bool> InitControlAsync()
        {
            if (m_pClassifyInfo.Classes == null || m_pClassifyInfo.Classes.Count == 0)
            {
                if (m_bReadOnly)
                {
                    return false;
                }
                AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                bool isWater = pRegInfo.IsWater();
                bool bOK = await AssetModule.CreateClassification(isWater, m_pClassifyInfo, 5);
                if (bOK) gridView1.RefreshData();
            }

            // ForceInitialize makes the grid create its columns from the bound list now, so the
            // index-based column setup below finds them.
            grid.DataSource = m_pClassifyInfo.Classes;
            grid.ForceInitialize();

            // Set up the ScoreEditor
            RepositoryItemComboBox _riEditor = new RepositoryItemComboBox();
            // Scores offered in the editor are the integers 0 to 10.
            _riEditor.Items.AddRange(new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 });
            grid.RepositoryItems.Add(_riEditor);

            ////Style grid
            //Hide some component controller the grid
            gridView1.OptionsView.ShowGroupPanel = false;  //Hide "Drag a column here..." bar

            //Hids ID, SEQ, Label columns
            gridView1.Columns[0].Visible = false;
            // Columns are addressed by position, so their meaning follows the property order of
            // ClassInfo; reordering those properties shifts every setting here.
            gridView1.Columns[1].Visible = false;
            gridView1.Columns[2].Visible = false;

            // Set valid ranges
            gridView1.Columns[3].ColumnEdit = _riEditor;
            // Column 5 holds the upper bound of a range. Range mode shows column 5 and hides
            // column 4, unique-value mode does the reverse; ApplyUniqueValueColumnVisibility
            // repeats this rule.
            gridView1.Columns[5].Caption = " <=";
            gridView1.Columns[6].Visible = false;
            gridView1.Columns[7].OptionsColumn.ReadOnly = true;

            // Adjust column names
            if (m_pClassifyInfo.UniqueValue) gridView1.Columns[5].Visible = false;
            else gridView1.Columns[4].Visible = false;

            ////Controll user selections and Copy-Past
            //Enable multiple selection
            gridView1.OptionsSelection.MultiSelect = true;
            // Cell selection lets a paste start at the focused cell instead of at the start of the
            // row.
            gridView1.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;

            //Copy rows to the clipboard without column header captions
            gridView1.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            //Hide "Drag a column here..." bar
            gridView1.OptionsView.ShowGroupPanel = false;
            //Lock columns sorting
            gridView1.OptionsCustomization.AllowSort = false;
            //Handle GridControl's ControlKey event (cntl-v)
            grid.ProcessGridKey += grid_ProcessGridKey;

            return true;
        }

        /// <summary>
        /// On Ctrl+V, each clipboard line fills one row, starting at the focused row, and pasting
        /// stops at the last existing row, so no rows are ever added. For example, with rows 0 to 4
        /// and row 3 focused, four pasted lines fill rows 3 and 4, then handle 5 is invalid and the
        /// loop ends. Any exception raised while pasting is caught and ignored.
        /// </summary>
        void grid_ProcessGridKey(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == Keys.V)
                {
                    // Splitting on both CR and LF with empty entries removed treats "\r\n" as one
                    // line break and drops blank lines.
                    string[] records = ClipboardData.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (records.Length < 1) return;

                    int iRow = gridView1.FocusedRowHandle;
                    foreach (var item in records)
                    {
                        AddRow(item, iRow++);
                        if (!gridView1.IsValidRowHandle(iRow))
                        {
                            break;
                        }
                    }

                    // Marking the key as handled stops the grid from running its own paste on the
                    // same keystroke.
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
                          
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes tab-separated fields into visible columns, beginning at the focused column's
        /// visible index; fields past the last visible column are dropped. For example, focus on
        /// visible index 1 with four visible columns and five fields writes fields 0 to 2 into
        /// columns 1 to 3.
        /// </summary>
        private void AddRow(string data, int rowHandle)
        {
            if (data == string.Empty) return;
            string[] fields = data.Split('\t');
            //select the first column 
            int startCol = gridView1.FocusedColumn.VisibleIndex;

            for (int i = 0; i < fields.Length; i++)
            {
                if (!(startCol + i < gridView1.VisibleColumns.Count)) return;
                gridView1.SetRowCellValue(rowHandle, gridView1.VisibleColumns[startCol + i], fields[i]);
            }
        }

        /// <summary>
        /// The handler is called directly because setting Checked to its current value raises no
        /// CheckedChanged event, and the text box's enabled state would then stay out of step.
        /// </summary>
        private Boolean ReadData()
        {
            chkNullValueScore.Checked = m_pClassifyInfo.ApplyNullValue;
            txtNullValueScore.Text = m_pClassifyInfo.NullValueScore.ToString();
            chkNullValueScore_CheckedChanged(null, null);

            return true;
        }

        /// <summary>
        /// Copies the NULL-score controls into the copy of the item; class rows need no copying
        /// because the grid edits the bound list in place.
        /// </summary>
        private bool SaveData()
        {
            m_pClassifyInfo.ApplyNullValue = chkNullValueScore.Checked;
            m_pClassifyInfo.NullValueScore = txtNullValueScore.Text.Str2Single();

            return true;
        }

        ////  EVENTS
        ////
        private async void btnReclassify_ClickAsync(object sender, EventArgs e)
        {
            await ReclassifyAsync();
        }

        /// <summary>
        /// Regenerates five classes and rebinds, so the grid also shows the result when Classes now
        /// refers to a different list object.
        /// </summary>
        private async Task ReclassifyAsync()
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            bool isWater = pRegInfo.IsWater();
            bool bOK = await AssetModule.CreateClassification(isWater, m_pClassifyInfo, 5);

            if (bOK) {
                grid.DataSource = m_pClassifyInfo.Classes;
                gridView1.RefreshData();
            }
        }

        /// <summary>
        /// A new row carries the item's ID and default values for every other field; nothing
        /// happens when there is no class list.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (m_pClassifyInfo.Classes == null) return;
            m_pClassifyInfo.Classes.Add(new ClassInfo() { ID = m_pClassifyInfo.ID.ToString() });
            gridView1.RefreshData();
        }

        /// <summary>
        /// Removes only the focused row, even when several cells are selected.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (gridView1.GetFocusedRow() == null) return;
            ClassInfo pInfo = gridView1.GetFocusedRow() as ClassInfo;
            if (pInfo != null)
            {
                m_pClassifyInfo.Classes.Remove(pInfo);
                gridView1.RefreshData();
            }
        }

        private void gridView1_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
        }

        /// <summary>
        /// The dialog works on this form's copy of the item. The grid is rebound only when the
        /// dialog reports OK, and nothing is shown when its Init fails.
        /// </summary>
        private void btnValueRange_Click(object sender, EventArgs e)
        {
            frmClassifyValueRange frmValueRange = new frmClassifyValueRange();
            if (!frmValueRange.Init(m_pClassifyInfo)) return;
            //Show 
            frmValueRange.ShowDialog();
            if (!frmValueRange.m_bOK) return;

            grid.DataSource = m_pClassifyInfo.Classes;
            gridView1.RefreshData();
        }

        /// <summary>
        /// Selects every cell and copies it; headers are left out because of the clipboard option
        /// set in InitControlAsync.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            gridView1.OptionsSelection.MultiSelect = true;
            gridView1.SelectAll();
            gridView1.CopyToClipboard();
        }

        /// <summary>
        /// Unlike the "save" command, this path does not sort range classes by Breaker.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;
            m_bOK = true;
            Close();
        }

        /// <summary>
        /// Only closes the form; m_bOK stays false, so the edits to the copy are not confirmed.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void chkNullValueScore_CheckedChanged(object sender, EventArgs e)
        {
            txtNullValueScore.Enabled = chkNullValueScore.Checked;
        }

        /// <summary>
        /// Gives a snapshot that is safe even before Init runs. nullValueScore is the raw text box
        /// content, not yet saved, and selectedClassIndex is the grid's focused row handle, which
        /// is negative when no row is focused.
        /// </summary>
        public IReadOnlyDictionary<string, object> ReadSemanticState() =>
            new Dictionary<string, object>
            {
                ["title"] = Text,
                ["name"] = m_pClassifyInfo?.Name ?? string.Empty,
                ["uniqueValue"] = m_pClassifyInfo?.UniqueValue ?? false,
                ["defaultScore"] = m_pClassifyInfo?.DefaultScore ?? 0,
                ["applyNullValue"] = chkNullValueScore.Checked,
                ["nullValueScore"] = txtNullValueScore.Text,
                ["classes"] = ClassRows(m_pClassifyInfo?.Classes),
                ["selectedClassIndex"] = gridView1.FocusedRowHandle,
                ["readOnly"] = m_bReadOnly,
                ["readOnlyReason"] = m_sReadOnlyReason,
                ["valueRangeAvailable"] = btnValueRange.Enabled
            };

        /// <summary>
        /// Applies one named value. Every key except selectedClassIndex first calls EnsureWritable.
        /// uniqueValue, defaultScore and classes change the copy directly, while applyNullValue and
        /// nullValueScore change only the controls and reach the copy on save. The work is
        /// synchronous, so a completed task is returned.
        /// </summary>
        public Task SetSemanticValueAsync(string elementId, object value)
        {
            switch (elementId)
            {
                case "uniqueValue":
                    EnsureWritable();
                    m_pClassifyInfo.UniqueValue = ToBoolean(value);
                    ApplyUniqueValueColumnVisibility();
                    ValueRangeStatus();
                    break;
                case "defaultScore":
                    EnsureWritable();
                    m_pClassifyInfo.DefaultScore = ToInt32(value);
                    break;
                case "applyNullValue":
                    EnsureWritable();
                    chkNullValueScore.Checked = ToBoolean(value);
                    // Called explicitly so the text box's enabled state follows even when Checked
                    // did not change.
                    chkNullValueScore_CheckedChanged(this, EventArgs.Empty);
                    break;
                case "nullValueScore":
                    EnsureWritable();
                    txtNullValueScore.Text = ToStringValue(value);
                    break;
                case "classes":
                    EnsureWritable();
                    // Rows are rebuilt and stamped with this item's ID, and the grid is rebound to
                    // the new list.
                    m_pClassifyInfo.Classes = ParseClassRows(value, m_pClassifyInfo.ID.ToString());
                    grid.DataSource = m_pClassifyInfo.Classes;
                    gridView1.RefreshData();
                    ValueRangeStatus();
                    break;
                case "selectedClassIndex":
                    SelectClassIndex(ToInt32(value));
                    break;
                default:
                    // The unknown key is JSON-serialized into the diagnostic, so it appears quoted
                    // and escaped.
                    throw ScoringInputDiagnostic.Attach(new InvalidOperationException($"Unknown scoring element '{elementId}'."), "invalidValue", "elementId", "a registered scoring element", System.Text.Json.JsonSerializer.Serialize(elementId), null);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// "close" and "cancel" both close without confirming. "copy" is allowed in read-only mode;
        /// every other command except close and cancel calls EnsureWritable first.
        /// </summary>
        public async Task InvokeSemanticCommandAsync(string elementId)
        {
            switch (elementId)
            {
                case "close":
                case "cancel":
                    Close();
                    break;
                case "save":
                    EnsureWritable();
                    if (!SaveData()) return;
                    // Range classes are ordered by Breaker before m_bOK is set and the form
                    // closes.
                    SortRangeClasses();
                    m_bOK = true;
                    Close();
                    break;
                case "add":
                    EnsureWritable();
                    btnAdd_Click(this, EventArgs.Empty);
                    break;
                case "delete":
                    EnsureWritable();
                    btnDelete_Click(this, EventArgs.Empty);
                    break;
                case "copy":
                    btnCopy_Click(this, EventArgs.Empty);
                    break;
                case "reclassify":
                    EnsureWritable();
                    await ReclassifyAsync();
                    break;
                default:
                    throw new InvalidOperationException($"Unknown scoring command '{elementId}'.");
            }
        }

        /// <summary>
        /// Throws the stored reason, or a default message when none was given.
        /// </summary>
        private void EnsureWritable()
        {
            if (m_bReadOnly)
            {
                throw new InvalidOperationException(string.IsNullOrWhiteSpace(m_sReadOnlyReason) ? "Scoring is read-only." : m_sReadOnlyReason);
            }
        }

        /// <summary>
        /// The index is used directly as a row handle and must be from 0 to Count - 1. With five
        /// classes, 5 throws and 4 focuses the last row.
        /// </summary>
        private void SelectClassIndex(int rowIndex)
        {
            if (rowIndex < 0 || m_pClassifyInfo?.Classes == null || rowIndex >= m_pClassifyInfo.Classes.Count)
            {
                throw ScoringInputDiagnostic.Attach(new InvalidOperationException("Class row index is out of range."), "invalidValue", "value", "a zero-based index below the current scoring class count", rowIndex.ToString(CultureInfo.InvariantCulture), "Read the current classes from session state; select an existing row.");
            }

            gridView1.FocusedRowHandle = rowIndex;
        }

        private void ApplyUniqueValueColumnVisibility()
        {
            // Skips the change when the grid has not created the columns addressed below.
            if (gridView1.Columns.Count <= 5) return;
            gridView1.Columns[5].Visible = !m_pClassifyInfo.UniqueValue;
            gridView1.Columns[4].Visible = m_pClassifyInfo.UniqueValue;
        }

        /// <summary>
        /// Only in range mode: rows are reordered by ascending Breaker, so breakers 30, 10, 20
        /// become 10, 20, 30. OrderBy is stable, so rows with equal breakers keep their relative
        /// order.
        /// </summary>
        private void SortRangeClasses()
        {
            if (m_pClassifyInfo == null || m_pClassifyInfo.UniqueValue || m_pClassifyInfo.Classes == null)
            {
                return;
            }

            m_pClassifyInfo.Classes = m_pClassifyInfo.Classes
                .OrderBy(item => item.Breaker)
                .ToList();
        }

        /// <summary>
        /// Projects each class with its position in the list as Index. A null list gives an empty
        /// array.
        /// </summary>
        private static IReadOnlyList<object> ClassRows(IEnumerable<ClassInfo> classes) =>
            (classes?.Select((item, index) => new
            {
                Index = index,
                Score = NativeScalarDelivery.Value(item.Score),
                Class = item.Class ?? string.Empty,
                Breaker = NativeScalarDelivery.Value(item.Breaker),
                Label = item.Label ?? string.Empty,
                Amount = NativeScalarDelivery.Value(item.Amount)
            }).Cast<object>().ToArray()) ?? Array.Empty<object>();

        /// <summary>
        /// Accepts either a sequence of ClassInfo, which is copied row by row, or JSON text. The
        /// JSON may be a bare array, or an object that wraps the array under "value" (checked
        /// first) or "classes". Blank text gives an empty list. For example,
        /// {"classes":[{"score":3}]} yields one row with Score 3, reported under the path
        /// "value.classes".
        /// </summary>
        private static List<ClassInfo> ParseClassRows(object value, string itemId)
        {
            if (value is IEnumerable<ClassInfo> rows)
            {
                return rows.Select(item => CopyClassRow(item, itemId)).ToList();
            }

            string json = ToStringValue(value).Trim();
            if (string.IsNullOrEmpty(json))
            {
                return new List<ClassInfo>();
            }

            try
            {
                using var document = JsonDocument.Parse(json);
                var element = document.RootElement;
                var path = "value";
                if (element.ValueKind == JsonValueKind.Object)
                {
                    // These wrapper names are matched case-sensitively, unlike the row fields read
                    // through TryGetPropertyIgnoreCase.
                    if (element.TryGetProperty("value", out var nested))
                    {
                        element = nested;
                        path += ".value";
                    }
                    else if (element.TryGetProperty("classes", out var wrapped))
                    {
                        element = wrapped;
                        path += ".classes";
                    }
                }
                if (element.ValueKind != JsonValueKind.Array)
                {
                    throw ScoringInputDiagnostic.Attach(new InvalidOperationException("Scoring classes must be a JSON array."), "wrongType", path, "a JSON array", element.ValueKind.ToString(), ClassJsonPathHint);
                }

                var result = new List<ClassInfo>();
                foreach (var row in element.EnumerateArray())
                {
                    // result.Count equals the current array position, so the second element's path
                    // is "value[1]".
                    result.Add(ParseClassRow(row, itemId, $"{path}[{result.Count.ToString(CultureInfo.InvariantCulture)}]"));
                }
                return result;
            }
            catch (System.Text.Json.JsonException startupGuardianException)
            {
                // Only parse errors land here; the diagnostic exceptions thrown above are
                // InvalidOperationException and pass through unchanged.
                throw ScoringInputDiagnostic.Attach(new InvalidOperationException("Invalid scoring classes JSON. " + startupGuardianException.Message, startupGuardianException), "invalidJson", "value", "valid scoring classes JSON", "malformed JSON text", ClassJsonPathHint);
            }
        }

        /// <summary>
        /// Missing fields take defaults. SEQ comes from "seq", falls back to "index", then 0, so
        /// {"Index":2,"Score":4} gives SEQ 2, Score 4 and empty Class and Label.
        /// </summary>
        private static ClassInfo ParseClassRow(JsonElement row, string itemId, string path)
        {
            if (row.ValueKind != JsonValueKind.Object)
            {
                throw ScoringInputDiagnostic.Attach(new InvalidOperationException("Each scoring class must be a JSON object."), "wrongType", path, "a JSON object", row.ValueKind.ToString(), ClassJsonPathHint);
            }

            return new ClassInfo
            {
                ID = itemId,
                SEQ = GetInt(row, "seq", GetInt(row, "index", 0, path), path),
                Score = GetFloat(row, "score", 0f, path),
                Class = GetString(row, "class"),
                Breaker = GetDouble(row, "breaker", 0d, path),
                Label = GetString(row, "label"),
                Amount = GetDouble(row, "amount", 0d, path)
            };
        }

        /// <summary>
        /// Builds new objects so the form never shares rows with the supplied sequence. A blank ID
        /// is replaced with the item's ID.
        /// </summary>
        private static ClassInfo CopyClassRow(ClassInfo item, string itemId) =>
            new ClassInfo
            {
                ID = string.IsNullOrWhiteSpace(item.ID) ? itemId : item.ID,
                SEQ = item.SEQ,
                Score = item.Score,
                Class = item.Class,
                Breaker = item.Breaker,
                Label = item.Label,
                Amount = item.Amount
            };

        /// <summary>
        /// Non-string values come back as their JSON text, so 5 becomes "5"; a missing property
        /// gives an empty string.
        /// </summary>
        private static string GetString(JsonElement row, string propertyName) =>
            TryGetPropertyIgnoreCase(row, propertyName, out var value) ? value.ToString() ?? string.Empty : string.Empty;

        /// <summary>
        /// TryGetInt32 throws InvalidOperationException when the value is not a JSON number; that
        /// case gets a diagnostic and is rethrown. A number that is not a whole Int32, such as 2.5,
        /// silently gives the default.
        /// </summary>
        private static int GetInt(JsonElement row, string propertyName, int defaultValue, string path)
        {
            if (!TryGetPropertyIgnoreCase(row, propertyName, out var value, out var actualName)) return defaultValue;
            try { return value.TryGetInt32(out var number) ? number : defaultValue; }
            catch (InvalidOperationException invalidOperation) { ScoringInputDiagnostic.Attach(invalidOperation, "wrongType", $"{path}.{actualName}", "a JSON number read as Int32", value.ValueKind.ToString(), ClassJsonPathHint); throw; }
        }

        /// <summary>
        /// Same rules as GetInt, with the value read as Single.
        /// </summary>
        private static float GetFloat(JsonElement row, string propertyName, float defaultValue, string path)
        {
            if (!TryGetPropertyIgnoreCase(row, propertyName, out var value, out var actualName)) return defaultValue;
            try { return value.TryGetSingle(out var number) ? number : defaultValue; }
            catch (InvalidOperationException invalidOperation) { ScoringInputDiagnostic.Attach(invalidOperation, "wrongType", $"{path}.{actualName}", "a JSON number read as Single", value.ValueKind.ToString(), ClassJsonPathHint); throw; }
        }

        /// <summary>
        /// Same rules as GetInt, with the value read as Double.
        /// </summary>
        private static double GetDouble(JsonElement row, string propertyName, double defaultValue, string path)
        {
            if (!TryGetPropertyIgnoreCase(row, propertyName, out var value, out var actualName)) return defaultValue;
            try { return value.TryGetDouble(out var number) ? number : defaultValue; }
            catch (InvalidOperationException invalidOperation) { ScoringInputDiagnostic.Attach(invalidOperation, "wrongType", $"{path}.{actualName}", "a JSON number read as Double", value.ValueKind.ToString(), ClassJsonPathHint); throw; }
        }

        private static bool TryGetPropertyIgnoreCase(JsonElement row, string propertyName, out JsonElement value) =>
            TryGetPropertyIgnoreCase(row, propertyName, out value, out _);

        /// <summary>
        /// Returns the first property whose name matches without regard to case. actualName keeps
        /// the spelling from the JSON for diagnostic paths, or the requested name when nothing
        /// matches.
        /// </summary>
        private static bool TryGetPropertyIgnoreCase(JsonElement row, string propertyName, out JsonElement value, out string actualName)
        {
            foreach (var property in row.EnumerateObject())
            {
                if (string.Equals(property.Name, propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    value = property.Value;
                    actualName = property.Name;
                    return true;
                }
            }

            value = default;
            actualName = propertyName;
            return false;
        }

        /// <summary>
        /// A null value gives an empty string.
        /// </summary>
        private static string ToStringValue(object value) => Convert.ToString(value) ?? string.Empty;

        /// <summary>
        /// Accepts a bool, text that bool.TryParse reads ("true" or "false" in any case), or
        /// anything Convert.ToBoolean handles, where a non-zero number means true. Other text
        /// raises FormatException, which gets a diagnostic and is rethrown.
        /// </summary>
        private static bool ToBoolean(object value)
        {
            try
            {
                return value switch
                {
                    bool boolean => boolean,
                    string text when bool.TryParse(text, out var parsed) => parsed,
                    _ => Convert.ToBoolean(value)
                };
            }
            catch (FormatException exception)
            {
                ScoringInputDiagnostic.Attach(exception, "wrongType", "value", "Boolean, Boolean text, or a value supported by Convert.ToBoolean", ScoringInputDiagnostic.Describe(value), "Use true/false or Boolean text.");
                throw;
            }
        }

        /// <summary>
        /// Accepts an int, integer text, or anything Convert.ToInt32 handles. Doubles are rounded
        /// to the nearest even integer, so 2.5 gives 2 and 3.5 gives 4, and null gives 0. Text such
        /// as "2.5" fails int.TryParse, and Convert then throws FormatException, which is reported
        /// as invalidValue. InvalidCastException is reported as wrongType.
        /// </summary>
        private static int ToInt32(object value)
        {
            try
            {
                return value switch
                {
                    int number => number,
                    string text when int.TryParse(text, out var parsed) => parsed,
                    _ => Convert.ToInt32(value)
                };
            }
            catch (Exception exception) when (exception is FormatException or InvalidCastException or OverflowException)
            {
                ScoringInputDiagnostic.Attach(exception, exception is InvalidCastException ? "wrongType" : "invalidValue", "value", "Int32 number or integer text such as 3; native double rounding and Boolean/null conversion are also accepted", ScoringInputDiagnostic.Describe(value), "Use integer text rather than fractional text; numbers must fit Int32 after native rounding.");
                throw;
            }
        }
    }
}
