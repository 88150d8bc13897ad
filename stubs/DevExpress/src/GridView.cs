// Stands in for DevExpress.XtraGrid.Views.Grid.GridView (DevExpress WinForms, not served): the table view, drawn by
// the grid control's DataGridView in virtual mode; cell values come from and go to the view's data rows.
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
    public delegate void InitNewRowEventHandler(object sender, InitNewRowEventArgs e);

    public class InitNewRowEventArgs : EventArgs
    {
        public InitNewRowEventArgs(int rowHandle) { RowHandle = rowHandle; }
        public int RowHandle { get; }
    }

    public class GridView : ColumnView
    {
        private DataGridView _dgv;
        private int _focusedRowHandle = GridControl.InvalidRowHandle;
        private GridColumn _focusedColumn;
        private readonly List<GridColumn> _shownColumns = new List<GridColumn>();
        private bool _rebuilding;
        private int _indicatorWidth = -1;
        private int _rowHeight = -1;
        private InplaceEditor _activeEditor;

        public GridView()
        {
            OptionsView = new GridViewOptionsView { Owner = this };
            OptionsBehavior = new GridViewOptionsBehavior { Owner = this };
            OptionsSelection = new GridViewOptionsSelection { Owner = this };
            OptionsFind = new GridViewOptionsFind { Owner = this };
        }

        public GridView(GridControl grid) : this() { GridControl = grid; }

        public GridViewOptionsView OptionsView { get; }
        public GridViewOptionsBehavior OptionsBehavior { get; }
        public GridViewOptionsSelection OptionsSelection { get; }
        public GridViewOptionsFind OptionsFind { get; }
        public GridViewOptionsCustomization OptionsCustomization { get; } = new GridViewOptionsCustomization();
        public GridViewOptionsFilter OptionsFilter { get; } = new GridViewOptionsFilter();
        public GridViewOptionsMenu OptionsMenu { get; } = new GridViewOptionsMenu();
        public GridViewOptionsClipboard OptionsClipboard { get; } = new GridViewOptionsClipboard();
        public GridViewOptionsDetail OptionsDetail { get; } = new GridViewOptionsDetail();
        public GridViewOptionsEditForm OptionsEditForm { get; } = new GridViewOptionsEditForm();
        public GridViewOptionsNavigation OptionsNavigation { get; } = new GridViewOptionsNavigation();
        public GridViewOptionsPrint OptionsPrint { get; } = new GridViewOptionsPrint();
        public GridViewAppearances Appearance { get; } = new GridViewAppearances();
        public GridGroupSummaryItemCollection GroupSummary { get; } = new GridGroupSummaryItemCollection();
        /// <summary>
        /// DetailHeight is stored but never read in this stub. The detail tabs instead take at
        /// least a third of the grid's height. DevExpress uses DetailHeight to size the detail
        /// area.
        /// </summary>
        public int DetailHeight { get; set; } = 350;
        /// <summary>
        /// GroupCount is always 0 because this stub never groups rows. In DevExpress it counts the
        /// grouped columns.
        /// </summary>
        public int GroupCount => 0;
        /// <summary>
        /// GroupPanelText and NewItemRowText are only stored. No group panel and no new item row
        /// text is drawn here.
        /// </summary>
        public string GroupPanelText { get; set; }
        public string NewItemRowText { get; set; }

        public int IndicatorWidth { get => _indicatorWidth; set { _indicatorWidth = value; ApplyOptions(); } }
        public int RowHeight { get => _rowHeight; set { _rowHeight = value; ApplyOptions(); } }

        public event RowCellClickEventHandler RowCellClick;
        public event RowClickEventHandler RowClick;
        public event RowCellCustomDrawEventHandler CustomDrawCell;
        public event RowCellStyleEventHandler RowCellStyle;
        public event RowStyleEventHandler RowStyle;
        public event RowIndicatorCustomDrawEventHandler CustomDrawRowIndicator;
        public event CustomRowCellEditEventHandler CustomRowCellEdit;
        public event CustomRowCellEditEventHandler CustomRowCellEditForEditing;
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event MasterRowEmptyEventHandler MasterRowEmpty;
        public event MasterRowGetChildListEventHandler MasterRowGetChildList;
        public event MasterRowGetRelationNameEventHandler MasterRowGetRelationName;
        public event MasterRowGetRelationCountEventHandler MasterRowGetRelationCount;
        public event CustomMasterRowEventHandler MasterRowExpanded;
        public event CustomMasterRowEventHandler MasterRowCollapsed;
        public event EventHandler Enter;
        public event EventHandler Leave;

        public IEnumerable<GridColumn> VisibleColumnsEnumerable => _shownColumns;
        public GridColumnReadOnlyCollection VisibleColumns => new GridColumnReadOnlyCollection(Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList());

        internal override string FindFilterColumns => OptionsFind.FindFilterColumns;
        internal override bool AutoPopulate => OptionsBehavior.AutoPopulateColumns;

        /// <summary>
        /// ActiveEditor is always an InplaceEditor wrapped around the DataGridView's editing
        /// control, whatever the column's repository item is. It is never a ComboBoxEdit, CheckEdit
        /// or other typed editor as in DevExpress.
        /// </summary>
        public BaseEdit ActiveEditor => _dgv?.EditingControl != null ? _activeEditor : null;
        public bool IsEditing => _dgv?.IsCurrentCellInEditMode ?? false;
        public int TopRowIndex
        {
            get => _dgv == null ? 0 : Math.Max(0, _dgv.FirstDisplayedScrollingRowIndex);
            set { if (_dgv != null && value >= 0 && value < _dgv.RowCount) _dgv.FirstDisplayedScrollingRowIndex = value; }
        }

        // ---- attach to the grid control ----

        private readonly List<Action> _unhook = new List<Action>();

        private void Hook<T>(T handler, Action<T> add, Action<T> remove)
        {
            add(handler);
            _unhook.Add(() => remove(handler));
        }

        /// <summary>Becomes the grid control's main view: the DataGridView's events come to this view.</summary>
        internal override void Attach(GridControl grid)
        {
            var dgv = _dgv = grid.Grid;
            Hook<DataGridViewCellValueEventHandler>(OnCellValueNeeded, h => dgv.CellValueNeeded += h, h => dgv.CellValueNeeded -= h);
            Hook<DataGridViewCellValueEventHandler>(OnCellValuePushed, h => dgv.CellValuePushed += h, h => dgv.CellValuePushed -= h);
            Hook<DataGridViewCellFormattingEventHandler>(OnCellFormatting, h => dgv.CellFormatting += h, h => dgv.CellFormatting -= h);
            Hook<DataGridViewCellPaintingEventHandler>(OnCellPainting, h => dgv.CellPainting += h, h => dgv.CellPainting -= h);
            Hook<EventHandler>(OnCurrentCellChanged, h => dgv.CurrentCellChanged += h, h => dgv.CurrentCellChanged -= h);
            Hook<EventHandler>(OnDgvSelectionChanged, h => dgv.SelectionChanged += h, h => dgv.SelectionChanged -= h);
            Hook<DataGridViewCellMouseEventHandler>(OnCellMouseClick, h => dgv.CellMouseClick += h, h => dgv.CellMouseClick -= h);
            Hook<DataGridViewCellMouseEventHandler>(OnColumnHeaderMouseClick, h => dgv.ColumnHeaderMouseClick += h, h => dgv.ColumnHeaderMouseClick -= h);
            Hook<DataGridViewCellCancelEventHandler>(OnCellBeginEdit, h => dgv.CellBeginEdit += h, h => dgv.CellBeginEdit -= h);
            Hook<DataGridViewCellEventHandler>(OnCellEndEdit, h => dgv.CellEndEdit += h, h => dgv.CellEndEdit -= h);
            Hook<DataGridViewEditingControlShowingEventHandler>(OnEditingControlShowing, h => dgv.EditingControlShowing += h, h => dgv.EditingControlShowing -= h);
            Hook<DataGridViewDataErrorEventHandler>((s, e) => e.ThrowException = false, h => dgv.DataError += h, h => dgv.DataError -= h);
            Hook<DataGridViewColumnEventHandler>(OnDgvColumnWidthChanged, h => dgv.ColumnWidthChanged += h, h => dgv.ColumnWidthChanged -= h);
            Hook<DataGridViewColumnEventHandler>(OnDgvColumnDisplayIndexChanged, h => dgv.ColumnDisplayIndexChanged += h, h => dgv.ColumnDisplayIndexChanged -= h);
            Hook<DataGridViewCellCancelEventHandler>(OnRowValidating, h => dgv.RowValidating += h, h => dgv.RowValidating -= h);
            Hook<MouseEventHandler>(OnDgvMouseDown, h => dgv.MouseDown += h, h => dgv.MouseDown -= h);
            Hook<MouseEventHandler>((s, e) => RaiseMouseUp(e), h => dgv.MouseUp += h, h => dgv.MouseUp -= h);
            Hook<MouseEventHandler>((s, e) => RaiseMouseMove(e), h => dgv.MouseMove += h, h => dgv.MouseMove -= h);
            Hook<EventHandler>((s, e) => RaiseClick(e), h => dgv.Click += h, h => dgv.Click -= h);
            Hook<EventHandler>((s, e) => RaiseDoubleClick(e), h => dgv.DoubleClick += h, h => dgv.DoubleClick -= h);
            Hook<KeyEventHandler>(OnDgvKeyDown, h => dgv.KeyDown += h, h => dgv.KeyDown -= h);
            Hook<KeyEventHandler>((s, e) => RaiseKeyUp(e), h => dgv.KeyUp += h, h => dgv.KeyUp -= h);
            Hook<KeyPressEventHandler>((s, e) => RaiseKeyPress(e), h => dgv.KeyPress += h, h => dgv.KeyPress -= h);
            Hook<EventHandler>((s, e) => { Enter?.Invoke(this, EventArgs.Empty); RaiseGotFocus(); }, h => dgv.Enter += h, h => dgv.Enter -= h);
            Hook<EventHandler>((s, e) => { Leave?.Invoke(this, EventArgs.Empty); RaiseLostFocus(); }, h => dgv.Leave += h, h => dgv.Leave -= h);
            Hook<DataGridViewRowEventHandler>(OnNewRowNeeded, h => dgv.NewRowNeeded += h, h => dgv.NewRowNeeded -= h);
            var findBox = grid.FindBox;
            Hook<EventHandler>((s, e) => { if (findBox.Text != FindFilterText) ApplyFindFilter(findBox.Text); }, h => findBox.TextChanged += h, h => findBox.TextChanged -= h);
            if (grid.DataSource != null) OnDataSourceChanged(true);
            ApplyOptions();
            OnColumnsChanged();
        }

        internal override void Detach()
        {
            foreach (var unhook in _unhook) unhook();
            _unhook.Clear();
            _dgv = null;
        }

        internal override void ApplyOptions()
        {
            if (_dgv == null) return;
            bool editable = OptionsBehavior.Editable && !OptionsBehavior.ReadOnly;
            _dgv.ReadOnly = !editable;
            _dgv.MultiSelect = OptionsSelection.MultiSelect;
            _dgv.SelectionMode = OptionsSelection.MultiSelectMode == GridMultiSelectMode.CellSelect ? DataGridViewSelectionMode.CellSelect : DataGridViewSelectionMode.FullRowSelect;
            _dgv.RowHeadersVisible = OptionsView.ShowIndicator;
            if (_indicatorWidth > 0) _dgv.RowHeadersWidth = Math.Max(4, _indicatorWidth);
            _dgv.ColumnHeadersVisible = OptionsView.ShowColumnHeaders;
            _dgv.AutoSizeColumnsMode = OptionsView.ColumnAutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            _dgv.AutoSizeRowsMode = OptionsView.RowAutoHeight ? DataGridViewAutoSizeRowsMode.AllCells : DataGridViewAutoSizeRowsMode.None;
            if (OptionsView.RowAutoHeight) _dgv.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            if (_rowHeight > 0) _dgv.RowTemplate.Height = _rowHeight;
            _dgv.AllowUserToAddRows = editable && OptionsView.NewItemRowPosition != NewItemRowPosition.None;
            GridControl.FindBox.Visible = OptionsFind.AlwaysVisible;
            UpdateFooter();
        }

        // ---- columns ----

        internal override void RebuildGridColumns()
        {
            if (_dgv == null) return;
            _rebuilding = true;
            try
            {
                _dgv.CancelEdit();
                _dgv.Columns.Clear();
                _shownColumns.Clear();
                foreach (var column in Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex))
                {
                    var type = column.ColumnType;
                    DataGridViewColumn dgvColumn;
                    // Only bool columns without an editor and CheckEdit columns get check boxes.
                    // Every other repository item, including lookups and combo boxes, is edited as
                    // a plain text box cell in this stub.
                    if (type == typeof(bool) && column.ColumnEdit == null) dgvColumn = new DataGridViewCheckBoxColumn();
                    else if (column.ColumnEdit is RepositoryItemCheckEdit) dgvColumn = new DataGridViewCheckBoxColumn();
                    else dgvColumn = new DataGridViewTextBoxColumn();
                    dgvColumn.Name = string.IsNullOrEmpty(column.Name) ? column.FieldName : column.Name;
                    dgvColumn.HeaderText = column.Caption;
                    dgvColumn.ValueType = type == typeof(object) ? null : type;
                    dgvColumn.Width = Math.Max(column.MinWidth, Math.Max(5, column.Width));
                    if (column.MinWidth > 0) dgvColumn.MinimumWidth = column.MinWidth;
                    dgvColumn.ReadOnly = column.ReadOnly || column.ColumnEdit?.ReadOnly == true;
                    dgvColumn.SortMode = column.OptionsColumn.AllowSort != DefaultBoolean.False && OptionsCustomization.AllowSort ? DataGridViewColumnSortMode.Programmatic : DataGridViewColumnSortMode.NotSortable;
                    dgvColumn.Tag = column;
                    if (column.OptionsColumn.FixedWidth) dgvColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                    _dgv.Columns.Add(dgvColumn);
                    _shownColumns.Add(column);
                }
                ShowSortGlyphs();
            }
            finally { _rebuilding = false; }
            UpdateRowCount();
            UpdateFooter();
        }

        internal override void OnColumnWidthChanged(GridColumn column)
        {
            int index = _shownColumns.IndexOf(column);
            if (index >= 0 && _dgv != null && !_rebuilding) _dgv.Columns[index].Width = Math.Max(5, column.Width);
        }

        private void OnDgvColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (_rebuilding || !(e.Column.Tag is GridColumn column)) return;
            var owner = column.Owner;
            column.Owner = null;
            column.Width = e.Column.Width;
            column.Owner = owner;
        }

        private void OnDgvColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (_rebuilding) return;
            RaiseColumnPositionChanged();
        }

        internal override void BestFitColumn(GridColumn column)
        {
            int index = _shownColumns.IndexOf(column);
            if (index >= 0 && _dgv != null) _dgv.AutoResizeColumn(index, DataGridViewAutoSizeColumnMode.AllCells);
        }

        public void BestFitColumns()
        {
            if (_dgv == null) return;
            if (OptionsView.ColumnAutoWidth) return;
            _dgv.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
        }

        public void BestFitColumns(bool applyAutoWidth) => BestFitColumns();

        public GridColumn GetVisibleColumn(int visibleIndex) => visibleIndex >= 0 && visibleIndex < _shownColumns.Count ? _shownColumns[visibleIndex] : null;

        // ---- rows ----

        internal override void OnRowsRebuilt(int focusedListIndex)
        {
            UpdateRowCount();
            if (RowCount == 0) SetFocusedRow(GridControl.InvalidRowHandle, true);
            else
            {
                int handle = GetRowHandle(focusedListIndex);
                SetFocusedRow(handle >= 0 ? handle : Math.Min(Math.Max(0, _focusedRowHandle), RowCount - 1), true);
            }
            UpdateFooter();
            _dgv?.Invalidate();
        }

        private void UpdateRowCount()
        {
            if (_dgv == null) return;
            _rebuilding = true;
            try
            {
                _dgv.CancelEdit();
                if (_dgv.Columns.Count == 0) { _dgv.Rows.Clear(); return; }
                int count = RowCount + (_dgv.AllowUserToAddRows ? 1 : 0);
                if (_dgv.RowCount != count)
                {
                    if (_dgv.RowCount > 0 && count > 0 && !_dgv.AllowUserToAddRows) _dgv.Rows.Clear();
                    _dgv.RowCount = count;
                }
                _dgv.Invalidate();
            }
            catch (InvalidOperationException) { }
            finally { _rebuilding = false; }
        }

        public void RefreshRow(int rowHandle, bool updateEditor) => RefreshRow(rowHandle);

        // ---- cells ----

        private GridColumn ColumnAt(int columnIndex) => columnIndex >= 0 && columnIndex < _shownColumns.Count ? _shownColumns[columnIndex] : null;

        private void OnCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            var column = ColumnAt(e.ColumnIndex);
            if (column == null || !IsValidRowHandle(e.RowIndex)) return;
            var value = GetRowCellValue(e.RowIndex, column);
            e.Value = value is DBNull ? null : value;
        }

        private void OnCellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            var column = ColumnAt(e.ColumnIndex);
            if (column == null) return;
            if (!IsValidRowHandle(e.RowIndex)) return;
            object value = e.Value;
            if (!RaiseValidatingEditor(ref value, out _)) return;
            SetRowCellValue(e.RowIndex, column, value);
        }

        private void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var column = ColumnAt(e.ColumnIndex);
            if (column == null || !IsValidRowHandle(e.RowIndex)) return;
            if (!(_dgv.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn))
            {
                e.Value = GetDisplayText(GetDataSourceRowIndex(e.RowIndex), e.RowIndex, column, GetRowCellValue(e.RowIndex, column));
                e.FormattingApplied = true;
            }
            var appearance = new AppearanceObject();
            CopyAppearance(column.AppearanceCell, appearance);
            if (RowStyle != null) RowStyle(this, new RowStyleEventArgs(e.RowIndex, appearance));
            if (RowCellStyle != null) RowCellStyle(this, new RowCellStyleEventArgs(e.RowIndex, column, GetRowCellValue(e.RowIndex, column), appearance));
            if (!appearance.BackColor.IsEmpty) e.CellStyle.BackColor = appearance.BackColor;
            if (!appearance.ForeColor.IsEmpty) e.CellStyle.ForeColor = appearance.ForeColor;
            if (appearance.Font != null) e.CellStyle.Font = appearance.Font;
            var align = appearance.TextOptions.HAlignment;
            if (align == HorzAlignment.Center) e.CellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            else if (align == HorzAlignment.Far) e.CellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            else if (align == HorzAlignment.Near) e.CellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        }

        private static void CopyAppearance(AppearanceObject from, AppearanceObject to)
        {
            to.BackColor = from.BackColor;
            to.ForeColor = from.ForeColor;
            to.Font = from.Font;
            to.TextOptions.HAlignment = from.TextOptions.HAlignment;
        }

        private void OnCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || !IsValidRowHandle(e.RowIndex)) return;
            if (e.ColumnIndex < 0) { PaintIndicator(e); return; }
            if (CustomDrawCell == null) return;
            var column = ColumnAt(e.ColumnIndex);
            if (column == null) return;
            var appearance = new AppearanceObject { BackColor = e.CellStyle.BackColor, ForeColor = e.CellStyle.ForeColor, Font = e.CellStyle.Font };
            string text = Convert.ToString(e.FormattedValue);
            var args = new RowCellCustomDrawEventArgs(new GraphicsCache(e.Graphics), e.CellBounds, appearance, e.RowIndex, column, GetRowCellValue(e.RowIndex, column), text);
            CustomDrawCell(this, args);
            if (args.Handled) { e.Handled = true; return; }
            bool selected = (e.State & DataGridViewElementStates.Selected) != 0;
            if (args.DisplayText != text || appearance.BackColor != e.CellStyle.BackColor || appearance.ForeColor != e.CellStyle.ForeColor)
            {
                var back = selected ? e.CellStyle.SelectionBackColor : appearance.BackColor;
                var fore = selected ? e.CellStyle.SelectionForeColor : appearance.ForeColor;
                using (var brush = new SolidBrush(back)) e.Graphics.FillRectangle(brush, e.CellBounds);
                e.Paint(e.CellBounds, DataGridViewPaintParts.Border);
                TextRenderer.DrawText(e.Graphics, args.DisplayText ?? "", appearance.Font ?? e.CellStyle.Font, e.CellBounds, fore, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
                e.Handled = true;
            }
        }

        private void PaintIndicator(DataGridViewCellPaintingEventArgs e)
        {
            if (CustomDrawRowIndicator == null) return;
            var info = new IndicatorObjectInfoArgs { Bounds = e.CellBounds };
            var args = new RowIndicatorCustomDrawEventArgs(new GraphicsCache(e.Graphics), e.RowIndex, info);
            CustomDrawRowIndicator(this, args);
            if (args.Handled) { e.Handled = true; return; }
            if (!string.IsNullOrEmpty(info.DisplayText))
            {
                e.Paint(e.CellBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.Border);
                TextRenderer.DrawText(e.Graphics, info.DisplayText, e.CellStyle.Font, e.CellBounds, e.CellStyle.ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter);
                e.Handled = true;
            }
        }

        // ---- editing ----

        private void OnCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            var column = ColumnAt(e.ColumnIndex);
            if (column == null || !IsValidRowHandle(e.RowIndex) || column.ReadOnly || !OptionsBehavior.Editable || OptionsBehavior.ReadOnly) { e.Cancel = !IsNewRowIndex(e.RowIndex) || column == null; return; }
            if (!RaiseShowingEditor()) e.Cancel = true;
        }

        private bool IsNewRowIndex(int rowIndex) => _dgv.AllowUserToAddRows && rowIndex == _dgv.RowCount - 1;

        private void OnEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            var column = ColumnAt(_dgv.CurrentCell?.ColumnIndex ?? -1);
            RepositoryItem item = column?.ColumnEdit;
            if (CustomRowCellEdit != null || CustomRowCellEditForEditing != null)
            {
                var args = new CustomRowCellEditEventArgs(_focusedRowHandle, column, item);
                CustomRowCellEdit?.Invoke(this, args);
                CustomRowCellEditForEditing?.Invoke(this, args);
                item = args.RepositoryItem;
            }
            // A combo box item gives no drop-down list here. Its items only become autocomplete
            // suggestions on the text box.
            if (e.Control is TextBox box && item is RepositoryItemComboBox combo)
            {
                box.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                box.AutoCompleteSource = AutoCompleteSource.CustomSource;
                box.AutoCompleteCustomSource.Clear();
                box.AutoCompleteCustomSource.AddRange(combo.Items.Select(Convert.ToString).ToArray());
            }
            _activeEditor = new InplaceEditor(e.Control, item ?? new RepositoryItemTextEdit());
            RaiseShownEditor();
        }

        private void OnCellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            _activeEditor = null;
            RaiseHiddenEditor();
        }

        private void OnNewRowNeeded(object sender, DataGridViewRowEventArgs e)
        {
            if (List == null) return;
            if (List is DataView view)
            {
                var row = view.Table.NewRow();
                view.Table.Rows.Add(row);
            }
            else if (List is IBindingList binding && binding.AllowNew) binding.AddNew();
            else if (!List.IsFixedSize)
            {
                var itemType = ListBindingHelper.GetListItemType(List);
                List.Add(Activator.CreateInstance(itemType));
            }
            RefreshData();
            RaiseInitNewRow(RowCount - 1);
        }

        private void OnRowValidating(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (_rebuilding || !IsValidRowHandle(e.RowIndex)) return;
            if (!_dgv.IsCurrentRowDirty) return;
            if (!RaiseValidateRow(e.RowIndex, out var error)) { e.Cancel = true; if (!string.IsNullOrEmpty(error)) _dgv.Rows[e.RowIndex].ErrorText = error; }
            else RaiseRowUpdated(e.RowIndex);
        }

        public void ShowEditor() { if (_dgv?.CurrentCell != null) _dgv.BeginEdit(true); }
        public void HideEditor() => _dgv?.CancelEdit();
        public bool PostEditor() { if (_dgv == null) return true; return _dgv.EndEdit(); }
        public void CloseEditor() { if (_dgv != null && _dgv.IsCurrentCellInEditMode) _dgv.EndEdit(); }
        public bool UpdateCurrentRow() { CloseEditor(); (GetFocusedRow() as DataRowView)?.EndEdit(); return true; }
        public void CancelUpdateCurrentRow() { _dgv?.CancelEdit(); (GetFocusedRow() as DataRowView)?.CancelEdit(); }
        public void AddNewRow()
        {
            OnNewRowNeeded(this, null);
            FocusedRowHandle = RowCount - 1;
        }

        // ---- focus and selection ----

        public override int FocusedRowHandle
        {
            get => _focusedRowHandle;
            set => SetFocusedRow(value, false);
        }

        private void SetFocusedRow(int handle, bool fromRebuild)
        {
            if (!IsValidRowHandle(handle)) handle = RowCount > 0 && !fromRebuild ? _focusedRowHandle : GridControl.InvalidRowHandle;
            if (!IsValidRowHandle(handle) && RowCount > 0 && fromRebuild) handle = 0;
            int prev = _focusedRowHandle;
            if (_dgv != null && IsValidRowHandle(handle) && _dgv.Columns.Count > 0 && handle < _dgv.RowCount)
            {
                int columnIndex = Math.Max(0, Math.Min(_dgv.Columns.Count - 1, _dgv.CurrentCell?.ColumnIndex ?? 0));
                _rebuilding = true;
                try
                {
                    if (_dgv.CurrentCell == null || _dgv.CurrentCell.RowIndex != handle) _dgv.CurrentCell = _dgv.Rows[handle].Cells[columnIndex];
                    if (!_dgv.MultiSelect || !fromRebuild) { _dgv.ClearSelection(); _dgv.Rows[handle].Selected = true; }
                }
                catch (InvalidOperationException) { }
                finally { _rebuilding = false; }
            }
            _focusedRowHandle = handle;
            if (prev != handle) { RaiseFocusedRowChanged(prev, handle); UpdateDetails(); }
        }

        public override GridColumn FocusedColumn
        {
            get => _focusedColumn;
            set
            {
                int index = _shownColumns.IndexOf(value);
                if (_dgv != null && index >= 0 && IsValidRowHandle(_focusedRowHandle)) _dgv.CurrentCell = _dgv.Rows[_focusedRowHandle].Cells[index];
                else SetFocusedColumn(value);
            }
        }

        private void SetFocusedColumn(GridColumn column)
        {
            var prev = _focusedColumn;
            _focusedColumn = column;
            if (prev != column) RaiseFocusedColumnChanged(prev, column);
        }

        private void OnCurrentCellChanged(object sender, EventArgs e)
        {
            var cell = _dgv.CurrentCell;
            if (cell != null) SetFocusedColumn(ColumnAt(cell.ColumnIndex));
            if (_rebuilding || cell == null) return;
            int handle = IsValidRowHandle(cell.RowIndex) ? cell.RowIndex : (IsNewRowIndex(cell.RowIndex) ? GridControl.NewItemRowHandle : GridControl.InvalidRowHandle);
            if (handle != _focusedRowHandle)
            {
                if (IsValidRowHandle(_focusedRowHandle) && !RaiseBeforeLeaveRow(_focusedRowHandle)) return;
                int prev = _focusedRowHandle;
                _focusedRowHandle = handle;
                RaiseFocusedRowChanged(prev, handle);
                _detailsCollapsed = false;
                UpdateDetails();
            }
        }

        private void OnDgvSelectionChanged(object sender, EventArgs e)
        {
            if (_rebuilding) return;
            RaiseSelectionChanged(new SelectionChangedEventArgs(DevExpress.Data.CollectionChangeAction.Refresh, GridControl.InvalidRowHandle));
        }

        public int SelectedRowsCount => GetSelectedRows().Length;

        public int[] GetSelectedRows()
        {
            if (_dgv == null) return IsValidRowHandle(_focusedRowHandle) ? new[] { _focusedRowHandle } : new int[0];
            var rows = new SortedSet<int>();
            foreach (DataGridViewRow row in _dgv.SelectedRows) if (IsValidRowHandle(row.Index)) rows.Add(row.Index);
            foreach (DataGridViewCell cell in _dgv.SelectedCells) if (IsValidRowHandle(cell.RowIndex)) rows.Add(cell.RowIndex);
            if (rows.Count == 0 && IsValidRowHandle(_focusedRowHandle)) rows.Add(_focusedRowHandle);
            return rows.ToArray();
        }

        public GridCell[] GetSelectedCells()
        {
            if (_dgv == null) return new GridCell[0];
            var cells = new List<GridCell>();
            foreach (DataGridViewCell cell in _dgv.SelectedCells)
                if (IsValidRowHandle(cell.RowIndex) && ColumnAt(cell.ColumnIndex) != null) cells.Add(new GridCell(cell.RowIndex, ColumnAt(cell.ColumnIndex)));
            return cells.OrderBy(c => c.RowHandle).ThenBy(c => c.Column.VisibleIndex).ToArray();
        }

        public GridColumn[] GetSelectedCells(int rowHandle) => GetSelectedCells().Where(c => c.RowHandle == rowHandle).Select(c => c.Column).ToArray();

        public bool IsRowSelected(int rowHandle) => GetSelectedRows().Contains(rowHandle);
        public bool IsCellSelected(int rowHandle, GridColumn column)
        {
            int index = _shownColumns.IndexOf(column);
            if (_dgv == null || index < 0 || !IsValidRowHandle(rowHandle)) return false;
            return _dgv.Rows[rowHandle].Cells[index].Selected || _dgv.Rows[rowHandle].Selected;
        }

        public void SelectRow(int rowHandle) { if (_dgv != null && IsValidRowHandle(rowHandle)) _dgv.Rows[rowHandle].Selected = true; }
        public void UnselectRow(int rowHandle) { if (_dgv != null && IsValidRowHandle(rowHandle)) _dgv.Rows[rowHandle].Selected = false; }
        public void SelectRows(int startRowHandle, int endRowHandle) { for (int h = Math.Min(startRowHandle, endRowHandle); h <= Math.Max(startRowHandle, endRowHandle); h++) SelectRow(h); }
        public void SelectCell(int rowHandle, GridColumn column) { int i = _shownColumns.IndexOf(column); if (_dgv != null && i >= 0 && IsValidRowHandle(rowHandle)) _dgv.Rows[rowHandle].Cells[i].Selected = true; }
        public void SelectAll() => _dgv?.SelectAll();
        public void ClearSelection() => _dgv?.ClearSelection();

        public void MakeRowVisible(int rowHandle)
        {
            if (_dgv == null || !IsValidRowHandle(rowHandle)) return;
            try
            {
                int shown = _dgv.DisplayedRowCount(false);
                int first = _dgv.FirstDisplayedScrollingRowIndex;
                if (rowHandle < first || rowHandle >= first + Math.Max(1, shown)) _dgv.FirstDisplayedScrollingRowIndex = rowHandle;
            }
            catch (InvalidOperationException) { }
        }

        public void MakeRowVisible(int rowHandle, bool invalidate) => MakeRowVisible(rowHandle);

        public void MoveFirst() => FocusedRowHandle = 0;
        public void MoveLast() => FocusedRowHandle = RowCount - 1;
        public void MoveNext() => FocusedRowHandle = Math.Min(RowCount - 1, _focusedRowHandle + 1);
        public void MovePrev() => FocusedRowHandle = Math.Max(0, _focusedRowHandle - 1);

        // ---- deleting ----

        public void DeleteRow(int rowHandle)
        {
            if (!IsValidRowHandle(rowHandle)) return;
            DeleteListRows(new[] { GetDataSourceRowIndex(rowHandle) });
        }

        public void DeleteSelectedRows() => DeleteListRows(GetSelectedRows().Select(GetDataSourceRowIndex).ToArray());

        private void DeleteListRows(int[] listIndices)
        {
            BeginUpdate();
            try
            {
                foreach (var index in listIndices.Where(i => i >= 0).OrderByDescending(i => i))
                {
                    if (List[index] is DataRowView view) view.Row.Delete();
                    else if (!List.IsFixedSize && !List.IsReadOnly) List.RemoveAt(index);
                }
            }
            finally { EndUpdate(); }
            RefreshData();
        }

        // ---- mouse and menus ----

        private void OnCellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0 || !IsValidRowHandle(e.RowIndex)) return;
            var rect = _dgv.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false);
            var mouse = new MouseEventArgs(e.Button, e.Clicks, rect.X + e.X, rect.Y + e.Y, e.Delta);
            var column = ColumnAt(e.ColumnIndex);
            if (column != null) RowCellClick?.Invoke(this, new RowCellClickEventArgs(mouse, e.RowIndex, column, GetRowCellValue(e.RowIndex, column)));
            RowClick?.Invoke(this, new RowClickEventArgs(mouse, e.RowIndex) { HitInfo = CalcHitInfo(mouse.Location) });
        }

        private void OnColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            var column = ColumnAt(e.ColumnIndex);
            if (column == null || column.OptionsColumn.AllowSort == DefaultBoolean.False || !OptionsCustomization.AllowSort) return;
            var order = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            BeginUpdate();
            if ((Control.ModifierKeys & Keys.Shift) == 0)
            {
                foreach (var other in Columns.Where(c => c != column)) other.SortOrderSilently(ColumnSortOrder.None);
                SortInfo.Clear();
            }
            column.SortOrder = order;
            EndUpdate();
            ShowSortGlyphs();
        }

        private void ShowSortGlyphs()
        {
            if (_dgv == null) return;
            for (int i = 0; i < _shownColumns.Count; i++)
            {
                var order = _shownColumns[i].SortOrder;
                if (_dgv.Columns[i].SortMode == DataGridViewColumnSortMode.NotSortable) continue;
                _dgv.Columns[i].HeaderCell.SortGlyphDirection = order == ColumnSortOrder.Ascending ? SortOrder.Ascending : order == ColumnSortOrder.Descending ? SortOrder.Descending : SortOrder.None;
            }
        }

        private void OnDgvMouseDown(object sender, MouseEventArgs e)
        {
            RaiseMouseDown(e);
            if (e.Button != MouseButtons.Right || PopupMenuShowing == null) return;
            var hit = CalcHitInfo(e.Location);
            if (hit.InRow && !IsRowSelected(hit.RowHandle)) FocusedRowHandle = hit.RowHandle;
            var menuType = hit.InColumnPanel ? GridMenuType.Column : hit.InRow ? GridMenuType.Row : GridMenuType.User;
            var menu = menuType == GridMenuType.Column ? new Menu.GridViewColumnMenu(this) : new Menu.GridViewMenu(this);
            var args = new PopupMenuShowingEventArgs(menuType, menu, hit, e.Location);
            PopupMenuShowing(this, args);
            if (args.Allow && args.Menu != null && args.Menu.Items.Count > 0) args.Menu.ShowPopup(_dgv, e.Location);
        }

        private void OnDgvKeyDown(object sender, KeyEventArgs e)
        {
            RaiseKeyDown(e);
            if (e.Handled) return;
            if (e.Control && e.KeyCode == Keys.C) { CopyToClipboard(); e.Handled = true; }
            else if (e.Control && e.KeyCode == Keys.F && OptionsFind.AllowFindPanel) { GridControl.FindBox.Visible = true; GridControl.FindBox.Focus(); e.Handled = true; }
        }

        public GridHitInfo CalcHitInfo(Point point)
        {
            var info = new GridHitInfo { HitPoint = point };
            if (_dgv == null) return info;
            var hit = _dgv.HitTest(point.X, point.Y);
            // Hit tests here report only row cells, row indicators, column headers, the top-left
            // corner (as the column panel) and empty space. They report no footer, group row or
            // other regions that DevExpress distinguishes.
            switch (hit.Type)
            {
                case DataGridViewHitTestType.Cell:
                    if (IsValidRowHandle(hit.RowIndex)) { info.RowHandle = hit.RowIndex; info.Column = ColumnAt(hit.ColumnIndex); info.HitTest = GridHitTest.RowCell; }
                    break;
                case DataGridViewHitTestType.RowHeader:
                    if (IsValidRowHandle(hit.RowIndex)) { info.RowHandle = hit.RowIndex; info.HitTest = GridHitTest.RowIndicator; }
                    break;
                case DataGridViewHitTestType.ColumnHeader:
                    info.Column = ColumnAt(hit.ColumnIndex); info.HitTest = GridHitTest.Column;
                    break;
                case DataGridViewHitTestType.TopLeftHeader:
                    info.HitTest = GridHitTest.ColumnPanel;
                    break;
                default:
                    info.HitTest = GridHitTest.EmptyRow;
                    break;
            }
            return info;
        }

        public GridHitInfo CalcHitInfo(int x, int y) => CalcHitInfo(new Point(x, y));

        // ---- master-detail: the focused master row's details show in tabs below the rows ----

        private int _expandedRow = GridControl.InvalidRowHandle;
        private bool _detailsCollapsed;

        /// <summary>
        /// Only one master row, the focused one, can be expanded in this stub, and its details show
        /// in tabs below all rows. DevExpress opens details inside the master row and can keep
        /// several rows expanded at once.
        /// </summary>
        public bool GetMasterRowExpanded(int rowHandle) => rowHandle == _expandedRow && IsValidRowHandle(rowHandle);

        public void SetMasterRowExpanded(int rowHandle, bool expand)
        {
            if (!IsValidRowHandle(rowHandle)) return;
            _detailsCollapsed = !expand;
            if (expand && rowHandle != _focusedRowHandle) FocusedRowHandle = rowHandle;
            else UpdateDetails();
        }

        public void CollapseAllDetails() { _detailsCollapsed = true; UpdateDetails(); }

        /// <summary>
        /// Every expanded row shares the same MainView of the shared detail grid. DevExpress
        /// instead gives a view cloned for that master row.
        /// </summary>
        public BaseView GetDetailView(int rowHandle, int relationIndex)
        {
            if (!GetMasterRowExpanded(rowHandle) || GridControl == null || relationIndex < 0 || relationIndex >= GridControl.DetailGrids.Count) return null;
            return GridControl.DetailGrids[relationIndex].MainView;
        }

        /// <summary>Relation names of a master row: the level tree's, as the MasterRowGetRelation* handlers give them.</summary>
        private List<string> GetRelations(int rowHandle)
        {
            var levels = GridControl.LevelTree.Nodes;
            var count = new MasterRowGetRelationCountEventArgs(rowHandle) { RelationCount = levels.Count };
            if (count.RelationCount == 0 && GetRow(rowHandle) is DataRowView view) count.RelationCount = view.Row.Table.ChildRelations.Count;
            MasterRowGetRelationCount?.Invoke(this, count);
            var names = new List<string>();
            for (int i = 0; i < count.RelationCount; i++)
            {
                var name = new MasterRowGetRelationNameEventArgs(rowHandle, i)
                {
                    RelationName = i < levels.Count ? levels[i].RelationName : GetRow(rowHandle) is DataRowView v && i < v.Row.Table.ChildRelations.Count ? v.Row.Table.ChildRelations[i].RelationName : "Level" + (i + 1)
                };
                MasterRowGetRelationName?.Invoke(this, name);
                names.Add(name.RelationName);
            }
            return names;
        }

        private System.Collections.IList GetChildList(int rowHandle, int relationIndex, string relationName)
        {
            var args = new MasterRowGetChildListEventArgs(rowHandle, relationIndex);
            MasterRowGetChildList?.Invoke(this, args);
            if (args.ChildList != null) return args.ChildList;
            if (GetRow(rowHandle) is DataRowView view && view.Row.Table.ChildRelations.Contains(relationName)) return view.CreateChildView(relationName);
            return null;
        }

        private void UpdateDetails()
        {
            var grid = GridControl;
            if (grid == null || !IsMainView || _dgv == null) return;
            int previous = _expandedRow;
            int row = _detailsCollapsed ? GridControl.InvalidRowHandle : _focusedRowHandle;
            var relations = IsValidRowHandle(row) ? GetRelations(row) : new List<string>();
            var lists = relations.Select((name, i) => GetChildList(row, i, name)).ToList();
            bool any = false;
            for (int i = 0; i < relations.Count; i++)
            {
                var empty = new MasterRowEmptyEventArgs(row, i) { IsEmpty = lists[i] == null || lists[i].Count == 0 };
                MasterRowEmpty?.Invoke(this, empty);
                if (empty.IsEmpty) lists[i] = null; else any = true;
            }
            if (IsValidRowHandle(previous) && previous != row) MasterRowCollapsed?.Invoke(this, new CustomMasterRowEventArgs(previous, 0));
            _expandedRow = any ? row : GridControl.InvalidRowHandle;
            grid.DetailTabs.Visible = grid.DetailSplitter.Visible = any;
            if (!any) return;
            grid.DetailTabs.Height = Math.Max(grid.DetailTabs.Height, grid.Height / 3);
            for (int i = 0; i < relations.Count; i++)
            {
                while (grid.DetailGrids.Count <= i)
                {
                    var inner = new GridControl { Dock = DockStyle.Fill };
                    var levels = grid.LevelTree.Nodes;
                    var template = grid.DetailGrids.Count < levels.Count ? levels[grid.DetailGrids.Count].LevelTemplate : null;
                    inner.MainView = template ?? new GridView();
                    var page = new TabPage();
                    page.Controls.Add(inner);
                    grid.DetailTabs.TabPages.Add(page);
                    grid.DetailGrids.Add(inner);
                }
                var tab = grid.DetailTabs.TabPages[i];
                tab.Text = relations[i];
                grid.DetailGrids[i].DataSource = lists[i];
            }
            while (grid.DetailTabs.TabPages.Count > relations.Count) { grid.DetailTabs.TabPages.RemoveAt(relations.Count); grid.DetailGrids.RemoveAt(relations.Count); }
            for (int i = 0; i < relations.Count; i++)
                if (lists[i] != null) MasterRowExpanded?.Invoke(this, new CustomMasterRowEventArgs(row, i));
        }
        /// <summary>
        /// ExpandAllGroups and CollapseAllGroups do nothing, as this stub has no group rows.
        /// DevExpress expands or collapses every group row.
        /// </summary>
        public void ExpandAllGroups() { }
        public void CollapseAllGroups() { }

        // ---- clipboard, layout, export ----

        /// <summary>Copies the selected rows as tab-separated text, with the column captions when asked.</summary>
        public void CopyToClipboard()
        {
            var text = GetSelectedText();
            if (text.Length > 0) Clipboard.SetText(text);
        }

        internal string GetSelectedText()
        {
            var sb = new StringBuilder();
            var columns = _shownColumns.ToList();
            bool headers = OptionsClipboard.CopyColumnHeaders == DefaultBoolean.True || (OptionsClipboard.CopyColumnHeaders == DefaultBoolean.Default && OptionsBehavior.CopyToClipboardWithColumnHeaders);
            if (OptionsSelection.MultiSelectMode == GridMultiSelectMode.CellSelect)
            {
                var cells = GetSelectedCells();
                columns = columns.Where(c => cells.Any(cell => cell.Column == c)).ToList();
            }
            if (headers) sb.AppendLine(string.Join("\t", columns.Select(c => c.Caption)));
            foreach (var h in GetSelectedRows()) sb.AppendLine(string.Join("\t", columns.Select(c => GetRowCellDisplayText(h, c))));
            return sb.ToString();
        }

        internal void ExportToCsv(string filePath)
        {
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(",", _shownColumns.Select(c => Quote(c.Caption))));
            for (int h = 0; h < RowCount; h++) sb.AppendLine(string.Join(",", _shownColumns.Select(c => Quote(GetRowCellDisplayText(h, c)))));
            File.WriteAllText(filePath, sb.ToString());
        }

        private static string Quote(string text) => text.IndexOfAny(new[] { ',', '"', '\n' }) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;

        /// <summary>
        /// ExportToXlsx writes the same comma-separated text as ExportToCsv, not an Excel workbook.
        /// The options argument of the CSV overload is ignored.
        /// </summary>
        public void ExportToXlsx(string filePath) => ExportToCsv(filePath);
        public void ExportToCsv(string filePath, object options) => ExportToCsv(filePath);

        internal void ShowPrintPreview()
        {
            // The preview prints each row's display texts as plain lines joined by spaces, with
            // the captions in bold on the first page. It does not reproduce the grid's printed
            // look or OptionsPrint settings as DevExpress does.
            using (var doc = new System.Drawing.Printing.PrintDocument())
            using (var preview = new PrintPreviewDialog { Document = doc })
            {
                int row = 0;
                doc.PrintPage += (s, e) =>
                {
                    var font = _dgv?.Font ?? SystemFonts.DefaultFont;
                    float y = e.MarginBounds.Top, lineHeight = font.GetHeight(e.Graphics) + 2;
                    if (row == 0) { e.Graphics.DrawString(string.Join("    ", _shownColumns.Select(c => c.Caption)), new Font(font, FontStyle.Bold), Brushes.Black, e.MarginBounds.Left, y); y += lineHeight; }
                    while (row < RowCount && y + lineHeight < e.MarginBounds.Bottom)
                    {
                        e.Graphics.DrawString(string.Join("    ", _shownColumns.Select(c => GetRowCellDisplayText(row, c))), font, Brushes.Black, e.MarginBounds.Left, y);
                        y += lineHeight; row++;
                    }
                    e.HasMorePages = row < RowCount;
                };
                preview.ShowDialog();
            }
        }

        /// <summary>Writes the columns' order, width, visibility and sort to an XML file.</summary>
        public void SaveLayoutToXml(string xmlFile)
        {
            // Only each column's name, field, position, width and sort go into the file, in this
            // stub's own XML shape. A DevExpress layout also holds the view's options, filter and
            // appearance.
            var root = new XElement("GridLayout",
                Columns.Select(c => new XElement("Column",
                    new XAttribute("Name", c.Name ?? ""), new XAttribute("FieldName", c.FieldName),
                    new XAttribute("VisibleIndex", c.VisibleIndex), new XAttribute("Width", c.Width),
                    new XAttribute("SortOrder", c.SortOrder))));
            root.Save(xmlFile);
        }

        public void RestoreLayoutFromXml(string xmlFile)
        {
            if (!File.Exists(xmlFile)) return;
            var root = XElement.Load(xmlFile);
            BeginUpdate();
            foreach (var element in root.Elements("Column"))
            {
                var column = Columns.ColumnByFieldName((string)element.Attribute("FieldName"));
                if (column == null) continue;
                column.VisibleIndex = (int)element.Attribute("VisibleIndex");
                column.Width = (int)element.Attribute("Width");
                // A saved None sort order is skipped, so restoring a layout never clears a
                // column's current sort.
                if (Enum.TryParse((string)element.Attribute("SortOrder"), out ColumnSortOrder order) && order != ColumnSortOrder.None) column.SortOrder = order;
            }
            EndUpdate();
        }

        public void SaveLayoutToStream(Stream stream) { var path = Path.GetTempFileName(); SaveLayoutToXml(path); var bytes = File.ReadAllBytes(path); stream.Write(bytes, 0, bytes.Length); File.Delete(path); }
        public void RestoreLayoutFromStream(Stream stream) { var path = Path.GetTempFileName(); using (var file = File.Create(path)) stream.CopyTo(file); RestoreLayoutFromXml(path); File.Delete(path); }

        // ---- footer ----

        private void UpdateFooter()
        {
            if (GridControl == null) return;
            var label = GridControl.FooterLabel;
            var parts = new List<string>();
            // The footer here is one text label under the grid, listing each summary as caption
            // and value. It does not place cells under the columns as DevExpress does.
            if (OptionsView.ShowFooter)
                foreach (var column in _shownColumns)
                {
                    var item = column.SummaryItem;
                    // Custom summaries are skipped entirely. No CustomSummaryCalculate-style event
                    // is raised to compute them, unlike in DevExpress.
                    if (item.SummaryType == SummaryItemType.None || item.SummaryType == SummaryItemType.Custom) continue;
                    item.SummaryValue = Summarize(item.SummaryType, string.IsNullOrEmpty(item.FieldName) ? column : Columns.ColumnByFieldName(item.FieldName) ?? column);
                    var format = string.IsNullOrEmpty(item.DisplayFormat) ? "{0}" : item.DisplayFormat;
                    parts.Add(column.Caption + ": " + string.Format(format, item.SummaryValue));
                }
            label.Text = string.Join("    ", parts);
            label.Visible = parts.Count > 0;
        }

        private object Summarize(SummaryItemType type, GridColumn column)
        {
            if (type == SummaryItemType.Count) return RowCount;
            var numbers = Enumerable.Range(0, RowCount).Select(h => GetRowCellValue(h, column))
                .Where(v => v != null && !(v is DBNull)).Select(v => double.TryParse(Convert.ToString(v), out var d) ? (double?)d : null).Where(d => d.HasValue).Select(d => d.Value).ToList();
            if (numbers.Count == 0) return 0d;
            switch (type)
            {
                case SummaryItemType.Sum: return numbers.Sum();
                case SummaryItemType.Min: return numbers.Min();
                case SummaryItemType.Max: return numbers.Max();
                case SummaryItemType.Average: return numbers.Average();
                default: return null;
            }
        }

        /// <summary>The editor shown in a cell, relaying the DataGridView's editing control.</summary>
        private sealed class InplaceEditor : BaseEdit
        {
            private readonly Control _editing;

            public InplaceEditor(Control editing, RepositoryItem item) : base(item)
            {
                _editing = editing;
                SetEditValueCore(editing.Text, true);
                editing.TextChanged += (s, e) => OnInnerValueChanged(_editing.Text);
            }

            protected override Control InnerControl => _editing;
            protected override void ShowEditValue(object value) => _editing.Text = Convert.ToString(value);
            public override string Text { get => _editing.Text; set => _editing.Text = value; }
        }
    }

    public class GridColumnReadOnlyCollection : IEnumerable<GridColumn>
    {
        private readonly List<GridColumn> _columns;
        internal GridColumnReadOnlyCollection(List<GridColumn> columns) { _columns = columns; }
        public int Count => _columns.Count;
        public GridColumn this[int index] => _columns[index];
        public IEnumerator<GridColumn> GetEnumerator() => _columns.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
