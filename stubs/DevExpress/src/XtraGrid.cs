// Stands in for DevExpress.XtraGrid GridControl and its views (DevExpress WinForms, not served): the grid shows and
// edits the rows of its DataSource (DataTable, DataView, lists) in a DataGridView in virtual mode. Row handles are
// the positions of the shown rows after the view's filter and sort; the view raises the row and cell events.
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    public class GridControl : UserControl, ISupportInitialize
    {
        public const int InvalidRowHandle = int.MinValue;
        public const int NewItemRowHandle = int.MinValue + 1;
        public const int AutoFilterRowHandle = int.MinValue + 2;

        private object _dataSource;
        private BaseView _mainView;

        public GridControl()
        {
            Grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                VirtualMode = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoGenerateColumns = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                BackgroundColor = SystemColors.Window,
                RowHeadersWidth = 24,
            };
            FindBox = new TextBox { Dock = DockStyle.Top, Visible = false };
            FooterLabel = new Label { Dock = DockStyle.Bottom, Visible = false, AutoSize = false, Height = 20, TextAlign = ContentAlignment.MiddleLeft };
            Controls.Add(Grid);
            Controls.Add(FindBox);
            Controls.Add(FooterLabel);
            DetailSplitter = new Splitter { Dock = DockStyle.Bottom, Visible = false };
            DetailTabs = new TabControl { Dock = DockStyle.Bottom, Visible = false, Height = 160 };
            Controls.Add(DetailSplitter);
            Controls.Add(DetailTabs);
            Grid.KeyDown += (s, e) => ProcessGridKey?.Invoke(this, e);
            Grid.MouseDown += (s, e) => OnMouseDown(e);
            Grid.MouseUp += (s, e) => OnMouseUp(e);
            Grid.MouseClick += (s, e) => OnMouseClick(e);
            Grid.MouseDoubleClick += (s, e) => OnMouseDoubleClick(e);
            Grid.Click += (s, e) => OnClick(e);
            Grid.DoubleClick += (s, e) => OnDoubleClick(e);
            Grid.Enter += (s, e) => OnEnter(e);
            Size = new Size(400, 200);
        }

        internal DataGridView Grid { get; }
        internal TextBox FindBox { get; }
        internal Label FooterLabel { get; }
        internal Splitter DetailSplitter { get; }
        internal TabControl DetailTabs { get; }
        internal List<GridControl> DetailGrids { get; } = new List<GridControl>();

        public event KeyEventHandler ProcessGridKey;
        public event ViewOperationEventHandler ViewRegistered;

        public ViewRepositoryCollection ViewCollection { get; } = new ViewRepositoryCollection();
        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
        public GridLevelTree LevelTree { get; } = new GridLevelTree();
        public ControlNavigator EmbeddedNavigator { get; } = new ControlNavigator();
        public bool UseEmbeddedNavigator { get; set; }
        public string DataMember { get; set; } = "";
        /// <summary>
        /// This stub always reports printing as available, while DevExpress reports it only when
        /// the DevExpress printing library can be loaded.
        /// </summary>
        public bool IsPrintingAvailable => true;

        public BaseView MainView
        {
            get => _mainView;
            set
            {
                if (_mainView == value) return;
                _mainView?.Detach();
                _mainView = value;
                if (value != null)
                {
                    if (!ViewCollection.Contains(value)) ViewCollection.Add(value);
                    value.SetGridControl(this);
                    value.Attach(this);
                    ViewRegistered?.Invoke(this, new ViewOperationEventArgs(value));
                }
            }
        }

        public BaseView DefaultView => _mainView;
        /// <summary>
        /// The setter ignores its value and the getter always returns the main view, whereas
        /// DevExpress can move focus to a detail view and return it here.
        /// </summary>
        public BaseView FocusedView { get => _mainView; set { } }

        public object DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value;
                if (_mainView == null) MainView = new GridView(this);
                _mainView.OnDataSourceChanged();
            }
        }

        public void RefreshDataSource() => _mainView?.RefreshData();
        public void ForceInitialize() => _mainView?.OnDataSourceChanged(keepColumns: true);
        public void BeginUpdate() => _mainView?.BeginUpdate();
        public void EndUpdate() => _mainView?.EndUpdate();

        public void ShowPrintPreview() => (_mainView as GridView)?.ShowPrintPreview();
        /// <summary>
        /// Here Print only opens the print preview, while DevExpress sends the grid straight to the
        /// printer without a preview.
        /// </summary>
        public void Print() => ShowPrintPreview();
        public void ExportToCsv(string filePath) => (_mainView as GridView)?.ExportToCsv(filePath);
        /// <summary>
        /// This line and the two after it all write CSV text in this stub, whereas DevExpress
        /// writes real XLSX, XLS and plain-text exports.
        /// </summary>
        public void ExportToXlsx(string filePath) => (_mainView as GridView)?.ExportToCsv(filePath);
        public void ExportToXls(string filePath) => (_mainView as GridView)?.ExportToCsv(filePath);
        public void ExportToText(string filePath) => (_mainView as GridView)?.ExportToCsv(filePath);

        public void BeginInit() { }
        public void EndInit() { _mainView?.ApplyOptions(); }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    /// <summary>A view of the grid's data.</summary>
    public abstract class BaseView : Component, ISupportInitialize
    {
        private GridControl _grid;

        public string Name { get; set; }
        public string ViewCaption { get; set; }
        public object Tag { get; set; }
        /// <summary>
        /// This is always null in this stub, since no view here is ever a detail view; in
        /// DevExpress a detail view returns its master view.
        /// </summary>
        public BaseView ParentView => null;
        /// <summary>
        /// This is always false in this stub, while DevExpress returns true for views created as
        /// detail clones.
        /// </summary>
        public bool IsDetailView => false;

        /// <summary>The grid control that shows this view; a view given to a grid without a main view becomes it.</summary>
        public GridControl GridControl
        {
            get => _grid;
            set
            {
                if (_grid == value) return;
                _grid = value;
                if (value != null && value.MainView == null) value.MainView = this;
            }
        }

        internal void SetGridControl(GridControl grid) => _grid = grid;

        public bool IsMainView => _grid != null && _grid.MainView == this;

        public virtual object DataSource => IsMainView ? _grid.DataSource : null;

        internal abstract void Attach(GridControl grid);
        internal abstract void Detach();
        internal abstract void OnDataSourceChanged(bool keepColumns = false);
        internal abstract void ApplyOptions();

        public abstract void RefreshData();
        public virtual void BeginUpdate() { }
        public virtual void EndUpdate() { }
        public void BeginDataUpdate() => BeginUpdate();
        public void EndDataUpdate() => EndUpdate();
        public void Invalidate() => _grid?.Grid.Invalidate();
        public void LayoutChanged() => ApplyOptions();
        public void Focus() => _grid?.Grid.Focus();

        public virtual void BeginInit() => BeginUpdate();
        public virtual void EndInit() => EndUpdate();

        public event EventHandler Click;
        public event EventHandler DoubleClick;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseMove;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event KeyPressEventHandler KeyPress;
        public event EventHandler GotFocus;
        public event EventHandler LostFocus;

        protected void RaiseClick(EventArgs e) => Click?.Invoke(this, e);
        protected void RaiseDoubleClick(EventArgs e) => DoubleClick?.Invoke(this, e);
        protected void RaiseMouseDown(MouseEventArgs e) => MouseDown?.Invoke(this, e);
        protected void RaiseMouseUp(MouseEventArgs e) => MouseUp?.Invoke(this, e);
        protected void RaiseMouseMove(MouseEventArgs e) => MouseMove?.Invoke(this, e);
        protected void RaiseKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
        protected void RaiseKeyUp(KeyEventArgs e) => KeyUp?.Invoke(this, e);
        protected void RaiseKeyPress(KeyPressEventArgs e) => KeyPress?.Invoke(this, e);
        protected void RaiseGotFocus() => GotFocus?.Invoke(this, EventArgs.Empty);
        protected void RaiseLostFocus() => LostFocus?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>A view with columns over the rows of the data source, keeping the shown rows after filter and sort.</summary>
    public abstract class ColumnView : BaseView
    {
        private System.Collections.IList _list;
        private PropertyDescriptorCollection _properties;
        private readonly List<int> _rows = new List<int>();
        private int _updates;
        private bool _pendingColumns, _pendingRows;
        private CriteriaOperator _activeFilter;
        private bool _activeFilterEnabled = true;
        private string _findText = "";

        protected ColumnView()
        {
            Columns = new GridColumnCollection(this);
            SortInfo.View = this;
        }

        public GridColumnCollection Columns { get; }
        public GridColumnSortInfoCollection SortInfo { get; } = new GridColumnSortInfoCollection();

        internal System.Collections.IList List => _list;
        internal List<int> Rows => _rows;

        public event CellValueChangedEventHandler CellValueChanged;
        public event CellValueChangingEventHandler CellValueChanging;
        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event FocusedColumnChangedEventHandler FocusedColumnChanged;
        public event SelectionChangedEventHandler SelectionChanged;
        public event CustomColumnSortEventHandler CustomColumnSort;
        public event CustomColumnDataEventHandler CustomUnboundColumnData;
        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
        public event RowFilterEventHandler CustomRowFilter;
        public event EventHandler ColumnFilterChanged;
        public event EventHandler StartSorting;
        public event EventHandler EndSorting;
        public event EventHandler DataSourceChanged;
        public event EventHandler ColumnPositionChanged;
        public event ValidateRowEventHandler ValidateRow;
        public event RowObjectEventHandler RowUpdated;
        public event InitNewRowEventHandler InitNewRow;
        public event CancelEventHandler ShowingEditor;
        public event EventHandler ShownEditor;
        public event EventHandler HiddenEditor;
        public event BaseContainerValidateEditorEventHandler ValidatingEditor;
        public event RowAllowEventHandler BeforeLeaveRow;

        // ---- data source ----

        internal override void OnDataSourceChanged(bool keepColumns = false)
        {
            if (_list is IBindingList oldBinding) oldBinding.ListChanged -= OnListChanged;
            _list = ToList(GridControl?.DataSource, GridControl?.DataMember);
            _properties = _list == null ? null : ListBindingHelper.GetListItemProperties(_list);
            if (_list is IBindingList binding) binding.ListChanged += OnListChanged;
            if (Columns.Count == 0 && AutoPopulate) PopulateColumns();
            DataSourceChanged?.Invoke(this, EventArgs.Empty);
            OnColumnsChanged();
            RefreshData();
        }

        internal virtual bool AutoPopulate => true;

        private static System.Collections.IList ToList(object source, string member)
        {
            switch (source)
            {
                case null: return null;
                case DataSet set: return set.Tables.Count == 0 ? null : (string.IsNullOrEmpty(member) ? set.Tables[0] : set.Tables[member]).DefaultView;
                case DataTable table: return table.DefaultView;
                case System.Collections.IList list: return list;
                case IListSource listSource: return listSource.GetList();
                case System.Collections.IEnumerable items: return items.Cast<object>().ToList();
                default: return new List<object> { source };
            }
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged) { Invalidate(); return; }
            if (e.ListChangedType == ListChangedType.PropertyDescriptorAdded || e.ListChangedType == ListChangedType.PropertyDescriptorDeleted || e.ListChangedType == ListChangedType.PropertyDescriptorChanged)
                _properties = ListBindingHelper.GetListItemProperties(_list);
            RefreshData();
        }

        /// <summary>Builds the columns from the item properties of the given list, without binding it.</summary>
        public void PopulateColumns(object dataSource)
        {
            var bound = _properties;
            var list = ToList(dataSource, null);
            _properties = list == null ? null : ListBindingHelper.GetListItemProperties(list);
            PopulateColumns();
            if (_list != null) _properties = bound;
        }

        public void PopulateColumns()
        {
            BeginUpdate();
            Columns.Clear();
            if (_properties != null)
            {
                int index = 0;
                foreach (PropertyDescriptor p in _properties)
                {
                    if (typeof(System.Collections.IList).IsAssignableFrom(p.PropertyType) && p.PropertyType != typeof(byte[])) continue;
                    var column = new GridColumn { FieldName = p.Name, Caption = p.DisplayName, Name = "col" + p.Name };
                    Columns.Add(column);
                    column.VisibleIndex = index++;
                }
            }
            EndUpdate();
        }

        internal Type GetColumnType(GridColumn column)
        {
            switch (column.UnboundType)
            {
                case UnboundColumnType.Integer: return typeof(int);
                case UnboundColumnType.Decimal: return typeof(decimal);
                case UnboundColumnType.DateTime: return typeof(DateTime);
                case UnboundColumnType.String: return typeof(string);
                case UnboundColumnType.Boolean: return typeof(bool);
                case UnboundColumnType.Object: return typeof(object);
            }
            var property = _properties?.Find(column.FieldName, true);
            if (property == null) return typeof(object);
            return Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        }

        // ---- row handles ----

        public int RowCount => _rows.Count;
        public int DataRowCount => _rows.Count;
        /// <summary>
        /// Only handles from 0 to RowCount - 1 are valid here, so the new-item row handle and
        /// negative group-row handles are never valid in this stub, unlike DevExpress.
        /// </summary>
        public bool IsValidRowHandle(int rowHandle) => rowHandle >= 0 && rowHandle < _rows.Count;
        public bool IsDataRow(int rowHandle) => IsValidRowHandle(rowHandle);
        /// <summary>
        /// This is always false because this stub never groups rows, while DevExpress returns true
        /// for the negative handles of group rows.
        /// </summary>
        public bool IsGroupRow(int rowHandle) => false;
        public bool IsNewItemRow(int rowHandle) => rowHandle == GridControl.NewItemRowHandle;
        public bool IsFilterRow(int rowHandle) => rowHandle == GridControl.AutoFilterRowHandle;
        /// <summary>
        /// Row handles and visible indexes are the same number in this stub, because there are no
        /// group rows or collapsed groups to map through as DevExpress does.
        /// </summary>
        public int GetVisibleRowHandle(int rowVisibleIndex) => IsValidRowHandle(rowVisibleIndex) ? rowVisibleIndex : GridControl.InvalidRowHandle;
        public int GetVisibleIndex(int rowHandle) => IsValidRowHandle(rowHandle) ? rowHandle : -1;
        public int GetDataSourceRowIndex(int rowHandle) => IsValidRowHandle(rowHandle) ? _rows[rowHandle] : -1;
        public int GetRowHandle(int dataSourceIndex) { int h = _rows.IndexOf(dataSourceIndex); return h >= 0 ? h : GridControl.InvalidRowHandle; }

        public object GetRow(int rowHandle) => IsValidRowHandle(rowHandle) ? _list[_rows[rowHandle]] : null;

        public DataRow GetDataRow(int rowHandle) => (GetRow(rowHandle) as DataRowView)?.Row ?? GetRow(rowHandle) as DataRow;

        public object GetFocusedRow() => GetRow(FocusedRowHandle);
        public DataRow GetFocusedDataRow() => GetDataRow(FocusedRowHandle);

        // ---- cell values ----

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            var column = Columns.ColumnByFieldName(fieldName);
            if (column != null) return GetRowCellValue(rowHandle, column);
            return IsValidRowHandle(rowHandle) ? GetListValue(_rows[rowHandle], fieldName) : null;
        }

        public object GetRowCellValue(int rowHandle, GridColumn column)
        {
            if (!IsValidRowHandle(rowHandle) || column == null) return null;
            return GetListSourceValue(_rows[rowHandle], column);
        }

        public object GetListSourceRowCellValue(int listSourceRowIndex, string fieldName)
        {
            var column = Columns.ColumnByFieldName(fieldName);
            return column != null ? GetListSourceValue(listSourceRowIndex, column) : GetListValue(listSourceRowIndex, fieldName);
        }

        public object GetListSourceRowCellValue(int listSourceRowIndex, GridColumn column) => GetListSourceValue(listSourceRowIndex, column);

        internal object GetListSourceValue(int listIndex, GridColumn column)
        {
            if (column.UnboundType != UnboundColumnType.Bound)
            {
                var args = new CustomColumnDataEventArgs(column, listIndex, _list[listIndex], null, true);
                CustomUnboundColumnData?.Invoke(this, args);
                return args.Value;
            }
            return GetListValue(listIndex, column.FieldName);
        }

        private object GetListValue(int listIndex, string fieldName)
        {
            if (_list == null || listIndex < 0 || listIndex >= _list.Count || string.IsNullOrEmpty(fieldName)) return null;
            var row = _list[listIndex];
            if (row is DataRowView view) return view.Row.Table.Columns.Contains(fieldName) && view.Row.RowState != DataRowState.Deleted && view.Row.RowState != DataRowState.Detached ? view.Row[fieldName] : null;
            var property = _properties?.Find(fieldName, true) ?? TypeDescriptor.GetProperties(row).Find(fieldName, true);
            return property?.GetValue(row);
        }

        public object GetFocusedRowCellValue(string fieldName) => GetRowCellValue(FocusedRowHandle, fieldName);
        public object GetFocusedRowCellValue(GridColumn column) => GetRowCellValue(FocusedRowHandle, column);

        public void SetRowCellValue(int rowHandle, string fieldName, object value)
        {
            var column = Columns.ColumnByFieldName(fieldName);
            if (column != null) SetRowCellValue(rowHandle, column, value);
            else if (IsValidRowHandle(rowHandle)) { SetListValue(_rows[rowHandle], fieldName, value); Invalidate(); }
        }

        /// <summary>Writes a value into the data source row and raises CellValueChanged.</summary>
        public void SetRowCellValue(int rowHandle, GridColumn column, object value)
        {
            if (!IsValidRowHandle(rowHandle) || column == null) return;
            // This stub raises CellValueChanging for every programmatic write, whereas DevExpress
            // raises it only while a user edits a cell in its editor.
            CellValueChanging?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column, value));
            int listIndex = _rows[rowHandle];
            if (column.UnboundType != UnboundColumnType.Bound)
                CustomUnboundColumnData?.Invoke(this, new CustomColumnDataEventArgs(column, listIndex, _list[listIndex], value, false));
            else
                SetListValue(listIndex, column.FieldName, value);
            GridControl?.Grid.InvalidateRow(rowHandle);
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column, value));
        }

        public void SetFocusedRowCellValue(string fieldName, object value) => SetRowCellValue(FocusedRowHandle, fieldName, value);
        public void SetFocusedRowCellValue(GridColumn column, object value) => SetRowCellValue(FocusedRowHandle, column, value);

        private void SetListValue(int listIndex, string fieldName, object value)
        {
            var row = _list[listIndex];
            if (row is DataRowView view)
            {
                var dataColumn = view.Row.Table.Columns[fieldName];
                if (dataColumn == null) return;
                view.Row[dataColumn] = ConvertTo(value, dataColumn.DataType, true);
                return;
            }
            var property = _properties?.Find(fieldName, true) ?? TypeDescriptor.GetProperties(row).Find(fieldName, true);
            if (property == null || property.IsReadOnly) return;
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            property.SetValue(row, ConvertTo(value, type, false));
        }

        internal static object ConvertTo(object value, Type type, bool dbNull)
        {
            if (value == null || value is DBNull || (value is string s && s.Length == 0 && type != typeof(string)))
                return dbNull ? DBNull.Value : (type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null);
            if (type.IsInstanceOfType(value) || type == typeof(object)) return value;
            if (type.IsEnum) return value is string name ? Enum.Parse(type, name) : Enum.ToObject(type, value);
            return Convert.ChangeType(value, type, System.Globalization.CultureInfo.CurrentCulture);
        }

        public string GetRowCellDisplayText(int rowHandle, string fieldName) => GetRowCellDisplayText(rowHandle, Columns.ColumnByFieldName(fieldName));

        public string GetRowCellDisplayText(int rowHandle, GridColumn column)
        {
            if (column == null || !IsValidRowHandle(rowHandle)) return "";
            return GetDisplayText(_rows[rowHandle], rowHandle, column, GetRowCellValue(rowHandle, column));
        }

        public string GetFocusedDisplayText() => GetRowCellDisplayText(FocusedRowHandle, FocusedColumn);

        internal string GetDisplayText(int listIndex, int rowHandle, GridColumn column, object value)
        {
            string text;
            if (column.ColumnEdit != null) text = column.ColumnEdit.GetDisplayText(value);
            else text = column.DisplayFormat.GetDisplayText(value);
            if (CustomColumnDisplayText != null)
            {
                var args = new CustomColumnDisplayTextEventArgs(column, value, text, listIndex, rowHandle);
                CustomColumnDisplayText(this, args);
                text = args.DisplayText;
            }
            return text;
        }

        public int LocateByValue(string fieldName, object value) => LocateByValue(0, Columns.ColumnByFieldName(fieldName), value, fieldName);

        public int LocateByValue(int startRowHandle, GridColumn column, object value) => LocateByValue(startRowHandle, column, value, column?.FieldName);

        private int LocateByValue(int start, GridColumn column, object value, string fieldName)
        {
            for (int h = Math.Max(0, start); h < _rows.Count; h++)
            {
                var cell = column != null ? GetRowCellValue(h, column) : GetRowCellValue(h, fieldName);
                if (Equals(cell, value) || (!CriteriaOperator.IsNull(cell) && !CriteriaOperator.IsNull(value) && CriteriaCompare(cell, value) == 0)) return h;
            }
            return GridControl.InvalidRowHandle;
        }

        private static int CriteriaCompare(object a, object b) => new BinaryOperator(new OperandValue(a), new OperandValue(b), BinaryOperatorType.Equal).Fit(_ => null) ? 0 : 1;

        // ---- filter and sort ----

        public CriteriaOperator ActiveFilterCriteria
        {
            get => _activeFilter;
            set { _activeFilter = value; ColumnFilterChanged?.Invoke(this, EventArgs.Empty); RefreshData(); }
        }

        public string ActiveFilterString
        {
            get => CriteriaOperator.ToString(_activeFilter);
            set => ActiveFilterCriteria = CriteriaOperator.Parse(value);
        }

        public bool ActiveFilterEnabled
        {
            get => _activeFilterEnabled;
            set { _activeFilterEnabled = value; RefreshData(); }
        }

        public ViewFilter ActiveFilter => new ViewFilter(this);

        public string FindFilterText => _findText;

        /// <summary>Shows only the rows where a searched column's text contains the given text.</summary>
        public void ApplyFindFilter(string text)
        {
            _findText = text ?? "";
            if (GridControl != null && GridControl.FindBox.Text != _findText) GridControl.FindBox.Text = _findText;
            RefreshData();
        }

        public void ClearColumnsFilter() { ActiveFilterCriteria = null; }
        public void ClearFindFilter() => ApplyFindFilter("");
        public void ClearSorting() { SortInfo.Clear(); foreach (var c in Columns) c.SortOrderSilently(ColumnSortOrder.None); }

        internal virtual string FindFilterColumns => "*";

        internal void OnSortChanged() => RefreshData();

        internal void OnColumnSortChanged(GridColumn column)
        {
            var existing = SortInfo.FirstOrDefault(s => s.Column == column);
            if (existing != null) SortInfo.Remove(existing);
            else if (column.SortOrder != ColumnSortOrder.None) RefreshData();
            if (column.SortOrder != ColumnSortOrder.None) SortInfo.Add(column, column.SortOrder);
        }

        private void BuildRows()
        {
            _rows.Clear();
            if (_list == null) return;
            var findColumns = FindColumnSet();
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i] is DataRowView v && (v.Row.RowState == DataRowState.Deleted || v.Row.RowState == DataRowState.Detached)) continue;
                bool visible = true;
                if (_activeFilter != null && _activeFilterEnabled)
                {
                    int index = i;
                    visible = _activeFilter.Fit(field => { var c = Columns.ColumnByFieldName(field); return c != null ? GetListSourceValue(index, c) : GetListValue(index, field); });
                }
                if (visible && _findText.Length > 0)
                    visible = findColumns.Any(c => GetDisplayText(i, -1, c, GetListSourceValue(i, c)).IndexOf(_findText, StringComparison.CurrentCultureIgnoreCase) >= 0);
                if (CustomRowFilter != null)
                {
                    var args = new RowFilterEventArgs(i, visible);
                    CustomRowFilter(this, args);
                    if (args.Handled) visible = args.Visible;
                }
                if (visible) _rows.Add(i);
            }
            var sorts = SortInfo.Where(s => s.SortOrder != ColumnSortOrder.None && s.Column != null).ToList();
            if (sorts.Count == 0) return;
            StartSorting?.Invoke(this, EventArgs.Empty);
            var order = _rows.Select((listIndex, position) => (listIndex, position)).ToList();
            order.Sort((a, b) =>
            {
                foreach (var sort in sorts)
                {
                    int result = CompareRows(sort.Column, sort.SortOrder, a.listIndex, b.listIndex);
                    if (result != 0) return sort.SortOrder == ColumnSortOrder.Descending ? -result : result;
                }
                return a.position.CompareTo(b.position);
            });
            _rows.Clear();
            _rows.AddRange(order.Select(o => o.listIndex));
            EndSorting?.Invoke(this, EventArgs.Empty);
        }

        private int CompareRows(GridColumn column, ColumnSortOrder order, int a, int b)
        {
            var va = GetListSourceValue(a, column);
            var vb = GetListSourceValue(b, column);
            if (column.SortMode == ColumnSortMode.Custom && CustomColumnSort != null)
            {
                var args = new CustomColumnSortEventArgs(column, va, vb, order, a, b);
                CustomColumnSort(this, args);
                if (args.Handled) return args.Result;
            }
            if (column.SortMode == ColumnSortMode.DisplayText)
                return string.Compare(GetDisplayText(a, -1, column, va), GetDisplayText(b, -1, column, vb), StringComparison.CurrentCulture);
            return CriteriaOperatorCompare(va, vb);
        }

        private static int CriteriaOperatorCompare(object a, object b)
        {
            bool na = a == null || a is DBNull, nb = b == null || b is DBNull;
            if (na || nb) return na == nb ? 0 : na ? -1 : 1;
            if (a is IComparable ca && a.GetType() == b.GetType()) return ca.CompareTo(b);
            if (double.TryParse(Convert.ToString(a), out var da) && double.TryParse(Convert.ToString(b), out var db)) return da.CompareTo(db);
            return string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.CurrentCulture);
        }

        private List<GridColumn> FindColumnSet()
        {
            var spec = FindFilterColumns;
            if (string.IsNullOrEmpty(spec) || spec == "*") return Columns.Where(c => c.Visible).ToList();
            var names = new HashSet<string>(spec.Split(';').Select(s => s.Trim()), StringComparer.OrdinalIgnoreCase);
            return Columns.Where(c => names.Contains(c.FieldName)).ToList();
        }

        /// <summary>Rebuilds the shown rows from the data source, keeping the focused row where it can.</summary>
        public override void RefreshData()
        {
            if (_updates > 0) { _pendingRows = true; return; }
            _pendingRows = false;
            var focusedListIndex = GetDataSourceRowIndex(FocusedRowHandle);
            BuildRows();
            OnRowsRebuilt(focusedListIndex);
        }

        internal abstract void OnRowsRebuilt(int focusedListIndex);

        public void RefreshRow(int rowHandle) { if (IsValidRowHandle(rowHandle)) GridControl?.Grid.InvalidateRow(rowHandle); }

        public override void BeginUpdate() => _updates++;

        public override void EndUpdate()
        {
            if (_updates > 0) _updates--;
            if (_updates > 0) return;
            if (_pendingColumns) OnColumnsChanged();
            if (_pendingRows) RefreshData();
        }

        public void BeginSort() => BeginUpdate();
        public void EndSort() => EndUpdate();

        internal bool Updating => _updates > 0;

        internal void OnColumnsChanged()
        {
            if (_updates > 0 || GridControl == null) { _pendingColumns = true; return; }
            _pendingColumns = false;
            RebuildGridColumns();
        }

        internal abstract void RebuildGridColumns();
        internal virtual void OnColumnWidthChanged(GridColumn column) { }
        internal virtual void BestFitColumn(GridColumn column) { }

        // ---- focus (implemented by the grid view) ----

        public abstract int FocusedRowHandle { get; set; }
        public abstract GridColumn FocusedColumn { get; set; }

        protected void RaiseFocusedRowChanged(int prev, int current) => FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(prev, current));
        protected void RaiseFocusedColumnChanged(GridColumn prev, GridColumn current) => FocusedColumnChanged?.Invoke(this, new FocusedColumnChangedEventArgs(prev, current));
        protected void RaiseSelectionChanged(SelectionChangedEventArgs e) => SelectionChanged?.Invoke(this, e);
        protected void RaiseColumnPositionChanged() => ColumnPositionChanged?.Invoke(this, EventArgs.Empty);
        protected bool RaiseShowingEditor() { var args = new CancelEventArgs(); ShowingEditor?.Invoke(this, args); return !args.Cancel; }
        protected void RaiseShownEditor() => ShownEditor?.Invoke(this, EventArgs.Empty);
        protected void RaiseHiddenEditor() => HiddenEditor?.Invoke(this, EventArgs.Empty);
        protected bool RaiseValidatingEditor(ref object value, out string error)
        {
            var args = new BaseContainerValidateEditorEventArgs(value);
            ValidatingEditor?.Invoke(this, args);
            value = args.Value;
            error = args.ErrorText;
            return args.Valid && !args.Cancel;
        }
        protected bool RaiseBeforeLeaveRow(int rowHandle) { var args = new RowAllowEventArgs(rowHandle, true); BeforeLeaveRow?.Invoke(this, args); return args.Allow; }
        protected void RaiseRowUpdated(int rowHandle) => RowUpdated?.Invoke(this, new RowObjectEventArgs(rowHandle, GetRow(rowHandle)));
        protected void RaiseInitNewRow(int rowHandle) => InitNewRow?.Invoke(this, new InitNewRowEventArgs(rowHandle));
        protected bool RaiseValidateRow(int rowHandle, out string error)
        {
            var args = new ValidateRowEventArgs(rowHandle, GetRow(rowHandle));
            ValidateRow?.Invoke(this, args);
            error = args.ErrorText;
            return args.Valid;
        }

        internal bool HasCustomColumnDisplayText => CustomColumnDisplayText != null;
    }

    public class ViewFilter
    {
        private readonly ColumnView _view;
        internal ViewFilter(ColumnView view) { _view = view; }
        public void Clear() => _view.ActiveFilterCriteria = null;
        public bool IsEmpty => ReferenceEquals(_view.ActiveFilterCriteria, null);
        public CriteriaOperator Criteria => _view.ActiveFilterCriteria;
    }

    public delegate void RowObjectEventHandler(object sender, RowObjectEventArgs e);

    public class RowObjectEventArgs : EventArgs
    {
        public RowObjectEventArgs(int rowHandle, object row) { RowHandle = rowHandle; Row = row; }
        public int RowHandle { get; }
        public object Row { get; }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    internal static class GridColumnExtensions
    {
        internal static void SortOrderSilently(this GridColumn column, DevExpress.Data.ColumnSortOrder order)
        {
            var owner = column.Owner;
            column.Owner = null;
            column.SortOrder = order;
            column.Owner = owner;
        }
    }
}
