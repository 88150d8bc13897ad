// Stands in for DevExpress.XtraGrid columns, options and event arguments (DevExpress WinForms, not served).
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using ShowButtonModeEnum = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum;

namespace DevExpress.XtraGrid
{
    /// <summary>
    /// Models a grid's columns, summaries, sort list, detail-level tree, option groups and event
    /// arguments, with a ColumnView as the owner that each piece reports changes to.
    /// GridColumnCollection.Add sets a column's Owner, taking it out of any other view first, and
    /// Remove or Clear sets Owner back to null. While a column or an option group has an owner, its
    /// setters call back into that view (OnColumnsChanged, OnColumnWidthChanged,
    /// OnColumnSortChanged, ApplyOptions, OnSortChanged). With no owner, those calls are skipped.
    /// The event argument classes only carry values that the view fills in and that handlers read
    /// or overwrite.
    /// </summary>
    public enum ColumnSortMode { Default, Value, DisplayText, Custom }

    public class GridSummaryItem
    {
        public GridSummaryItem() { }
        public GridSummaryItem(SummaryItemType summaryType, string fieldName, string displayFormat) { SummaryType = summaryType; FieldName = fieldName; DisplayFormat = displayFormat; }
        public SummaryItemType SummaryType { get; set; } = SummaryItemType.None;
        public string FieldName { get; set; }
        public string DisplayFormat { get; set; }
        public object Tag { get; set; }
        public object SummaryValue { get; internal set; }
    }

    public class GridGroupSummaryItem : GridSummaryItem
    {
        public GridGroupSummaryItem() { }
        public GridGroupSummaryItem(SummaryItemType summaryType, string fieldName, Columns.GridColumn showInColumn, string displayFormat) : base(summaryType, fieldName, displayFormat) { ShowInGroupColumnFooter = showInColumn; }
        public Columns.GridColumn ShowInGroupColumnFooter { get; set; }
    }

    public class GridGroupSummaryItemCollection : System.Collections.ObjectModel.Collection<GridGroupSummaryItem>
    {
        public GridGroupSummaryItem Add(SummaryItemType summaryType, string fieldName, Columns.GridColumn showInColumn, string displayFormat)
        {
            var item = new GridGroupSummaryItem(summaryType, fieldName, showInColumn, displayFormat);
            Add(item);
            return item;
        }
        public GridGroupSummaryItem Add(SummaryItemType summaryType, string fieldName, Columns.GridColumn showInColumn) => Add(summaryType, fieldName, showInColumn, "");
        public GridGroupSummaryItem Add(SummaryItemType summaryType, string fieldName) => Add(summaryType, fieldName, null);
    }

    public class GridColumnSortInfo
    {
        public GridColumnSortInfo(Columns.GridColumn column, ColumnSortOrder sortOrder) { Column = column; SortOrder = sortOrder; }
        public Columns.GridColumn Column { get; }
        public ColumnSortOrder SortOrder { get; }
    }

    public class GridColumnSortInfoCollection : System.Collections.ObjectModel.Collection<GridColumnSortInfo>
    {
        internal ColumnView View { get; set; }
        public GridColumnSortInfo Add(Columns.GridColumn column, ColumnSortOrder sortOrder) { var info = new GridColumnSortInfo(column, sortOrder); Add(info); return info; }
        protected override void InsertItem(int index, GridColumnSortInfo item) { base.InsertItem(index, item); View?.OnSortChanged(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); View?.OnSortChanged(); }
        protected override void ClearItems() { base.ClearItems(); View?.OnSortChanged(); }
    }

    /// <summary>A level of the grid's detail tree: a relation name and the view that shows it.</summary>
    public class GridLevelNode
    {
        public string RelationName { get; set; }
        public BaseView LevelTemplate { get; set; }
        public GridLevelNodeCollection Nodes { get; } = new GridLevelNodeCollection();
    }

    public class GridLevelNodeCollection : System.Collections.ObjectModel.Collection<GridLevelNode>
    {
        public void AddRange(GridLevelNode[] nodes) { foreach (var n in nodes) Add(n); }
        public GridLevelNode Add(string relationName, BaseView template)
        {
            var node = new GridLevelNode { RelationName = relationName, LevelTemplate = template };
            Add(node);
            return node;
        }
    }

    public class GridLevelTree : GridLevelNode
    {
    }

    public class ViewRepositoryCollection : System.Collections.ObjectModel.Collection<BaseView>
    {
        public void AddRange(BaseView[] views) { foreach (var v in views) Add(v); }
    }

    public class ControlNavigator
    {
        public Padding Margin { get; set; }
        public bool Visible { get; set; }
    }

    public delegate void ViewOperationEventHandler(object sender, ViewOperationEventArgs e);

    public class ViewOperationEventArgs : EventArgs
    {
        public ViewOperationEventArgs(BaseView view) { View = view; }
        public BaseView View { get; }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public enum FixedStyle { None, Left, Right }

    public class OptionsColumn
    {
        internal GridColumn Owner { get; set; }
        private bool _allowEdit = true, _readOnly;
        public bool AllowEdit { get => _allowEdit; set { _allowEdit = value; Owner?.Changed(); } }
        public bool ReadOnly { get => _readOnly; set { _readOnly = value; Owner?.Changed(); } }
        public DefaultBoolean AllowSort { get; set; } = DefaultBoolean.Default;
        public bool AllowFocus { get; set; } = true;
        public bool AllowMove { get; set; } = true;
        public bool AllowSize { get; set; } = true;
        public bool AllowGroup { get; set; } = true;
        public bool FixedWidth { get; set; }
        public bool ShowCaption { get; set; } = true;
        public bool ShowInCustomizationForm { get; set; } = true;
        public DefaultBoolean AllowCellMerge { get; set; }
    }

    public class OptionsColumnFilter
    {
        public bool AllowFilter { get; set; } = true;
        public bool AllowAutoFilter { get; set; } = true;
        public bool ImmediateUpdateAutoFilter { get; set; } = true;
    }

    /// <summary>A column of a grid view: the field it shows, its caption, format, editor and sort.</summary>
    public class GridColumn
    {
        private string _fieldName = "";
        private string _caption;
        private bool _visible;
        private int _visibleIndex = -1;
        private int _width = 75;
        private RepositoryItem _columnEdit;
        private ColumnSortOrder _sortOrder;

        public GridColumn()
        {
            OptionsColumn = new OptionsColumn { Owner = this };
        }

        internal ColumnView Owner { get; set; }
        public ColumnView View => Owner;

        public string Name { get; set; } = "";
        public string FieldName { get => _fieldName; set { _fieldName = value ?? ""; Changed(); } }
        public string Caption { get => _caption ?? _fieldName; set { _caption = value; Changed(); } }
        public string ToolTip { get; set; }
        public object Tag { get; set; }
        public int MinWidth { get; set; }
        public int MaxWidth { get; set; }
        public FixedStyle Fixed { get; set; }
        public int GroupIndex { get; set; } = -1;
        public int SortIndex { get; set; } = -1;
        public string UnboundExpression { get; set; }
        public UnboundColumnType UnboundType { get; set; }
        public ColumnSortMode SortMode { get; set; }
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public OptionsColumn OptionsColumn { get; }
        public OptionsColumnFilter OptionsFilter { get; } = new OptionsColumnFilter();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public GridSummaryItem SummaryItem { get; } = new GridSummaryItem();
        public GridColumnSummaryItemCollection Summary { get; } = new GridColumnSummaryItemCollection();
        public ShowButtonModeEnum ShowButtonMode { get; set; }

        /// <summary>A column filter: its criteria become the view's filter.</summary>
        public ColumnFilterInfo FilterInfo
        {
            get => _filterInfo;
            // Assigning a filter here replaces the view's whole ActiveFilterCriteria with this one
            // column's criteria. In DevExpress, each column's filter is combined with the filters
            // of the other columns.
            set { _filterInfo = value ?? new ColumnFilterInfo(); if (Owner != null) Owner.ActiveFilterCriteria = _filterInfo.FilterCriteria; }
        }

        private ColumnFilterInfo _filterInfo = new ColumnFilterInfo();

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible == value) return;
                _visible = value;
                if (value && _visibleIndex < 0) _visibleIndex = Owner == null ? 0 : Owner.Columns.Where(c => c != this && c.Visible).Select(c => c.VisibleIndex).DefaultIfEmpty(-1).Max() + 1;
                if (!value) _visibleIndex = -1;
                Changed();
            }
        }

        public int VisibleIndex
        {
            get => _visibleIndex;
            set { _visibleIndex = value; _visible = value >= 0; Changed(); }
        }

        public int Width { get => _width; set { _width = value; Owner?.OnColumnWidthChanged(this); } }
        public RepositoryItem ColumnEdit { get => _columnEdit; set { _columnEdit = value; Changed(); } }
        /// <summary>
        /// Returns only the editor assigned to ColumnEdit, so it is null when none was set. In
        /// DevExpress, RealColumnEdit falls back to a default editor picked for the column's data
        /// type.
        /// </summary>
        public RepositoryItem RealColumnEdit => _columnEdit;

        public ColumnSortOrder SortOrder
        {
            get => _sortOrder;
            set { _sortOrder = value; Owner?.OnColumnSortChanged(this); }
        }

        public bool ReadOnly => OptionsColumn.ReadOnly || !OptionsColumn.AllowEdit;

        public int AbsoluteIndex => Owner?.Columns.IndexOf(this) ?? -1;

        /// <summary>Type of the field's values, from the data source or the unbound type.</summary>
        public Type ColumnType => Owner?.GetColumnType(this) ?? typeof(object);

        public string GetCaption() => Caption;
        public string GetTextCaption() => Caption;
        public void BestFit() => Owner?.BestFitColumn(this);

        internal void Changed() => Owner?.OnColumnsChanged();

        public override string ToString() => Caption;
    }

    public class ColumnFilterInfo
    {
        public ColumnFilterInfo() { }
        public ColumnFilterInfo(string filterString) { FilterString = filterString; }
        public ColumnFilterInfo(DevExpress.Data.Filtering.CriteriaOperator criteria) { FilterString = DevExpress.Data.Filtering.CriteriaOperator.ToString(criteria); }
        public string FilterString { get; } = "";
        public DevExpress.Data.Filtering.CriteriaOperator FilterCriteria => DevExpress.Data.Filtering.CriteriaOperator.Parse(FilterString);
    }

    public class GridColumnSummaryItemCollection : System.Collections.ObjectModel.Collection<GridSummaryItem>
    {
        public GridSummaryItem Add(SummaryItemType summaryType, string fieldName, string displayFormat) { var item = new GridSummaryItem(summaryType, fieldName, displayFormat); Add(item); return item; }
        public GridSummaryItem Add(SummaryItemType summaryType) => Add(summaryType, null, "");
    }

    public class GridColumnCollection : IEnumerable<GridColumn>
    {
        private readonly List<GridColumn> _columns = new List<GridColumn>();
        private readonly ColumnView _view;

        internal GridColumnCollection(ColumnView view) { _view = view; }

        public int Count => _columns.Count;
        public GridColumn this[int index] => _columns[index];
        public GridColumn this[string fieldName] => ColumnByFieldName(fieldName) ?? ColumnByName(fieldName);

        public GridColumn ColumnByFieldName(string fieldName) => _columns.FirstOrDefault(c => string.Equals(c.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));
        public GridColumn ColumnByName(string name) => _columns.FirstOrDefault(c => c.Name == name);

        public GridColumn Add() => Add(new GridColumn());

        public GridColumn Add(GridColumn column)
        {
            if (column.Owner != null && column.Owner != _view) column.Owner.Columns.Remove(column);
            if (!_columns.Contains(column)) _columns.Add(column);
            column.Owner = _view;
            _view.OnColumnsChanged();
            return column;
        }

        public GridColumn AddField(string fieldName) => Add(new GridColumn { FieldName = fieldName });

        public GridColumn AddVisible(string fieldName) => AddVisible(fieldName, fieldName);

        public GridColumn AddVisible(string fieldName, string caption)
        {
            var column = new GridColumn { FieldName = fieldName, Caption = caption, Name = "col" + fieldName };
            Add(column);
            column.Visible = true;
            return column;
        }

        public void AddRange(GridColumn[] columns)
        {
            _view.BeginUpdate();
            foreach (var c in columns) Add(c);
            _view.EndUpdate();
        }

        public void Remove(GridColumn column) { if (_columns.Remove(column)) { column.Owner = null; _view.OnColumnsChanged(); } }
        public void RemoveAt(int index) => Remove(_columns[index]);
        public void Clear() { foreach (var c in _columns) c.Owner = null; _columns.Clear(); _view.OnColumnsChanged(); }
        public int IndexOf(GridColumn column) => _columns.IndexOf(column);
        public bool Contains(GridColumn column) => _columns.Contains(column);

        public IEnumerator<GridColumn> GetEnumerator() => _columns.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class GridCell
    {
        public GridCell(int rowHandle, Columns.GridColumn column) { RowHandle = rowHandle; Column = column; }
        public int RowHandle { get; }
        public Columns.GridColumn Column { get; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, Columns.GridColumn column, object value) { RowHandle = rowHandle; Column = column; Value = value; }
        public int RowHandle { get; }
        public Columns.GridColumn Column { get; }
        public object Value { get; }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle) { PrevFocusedRowHandle = prevFocusedRowHandle; FocusedRowHandle = focusedRowHandle; }
        public int PrevFocusedRowHandle { get; }
        public int FocusedRowHandle { get; }
    }

    public delegate void FocusedColumnChangedEventHandler(object sender, FocusedColumnChangedEventArgs e);

    public class FocusedColumnChangedEventArgs : EventArgs
    {
        public FocusedColumnChangedEventArgs(Columns.GridColumn prev, Columns.GridColumn focused) { PrevFocusedColumn = prev; FocusedColumn = focused; }
        public Columns.GridColumn PrevFocusedColumn { get; }
        public Columns.GridColumn FocusedColumn { get; }
    }

    public class GridCellInfo
    {
        public Rectangle Bounds { get; internal set; }
    }

    public class GraphicsCache
    {
        public GraphicsCache(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; }
        public void FillRectangle(Brush brush, Rectangle rect) => Graphics.FillRectangle(brush, rect);
        public void FillRectangle(Color color, Rectangle rect) { using (var b = new SolidBrush(color)) Graphics.FillRectangle(b, rect); }
        public void DrawString(string text, Font font, Brush brush, Rectangle rect, StringFormat format) => Graphics.DrawString(text, font, brush, rect, format);
        public void DrawRectangle(Pen pen, Rectangle rect) => Graphics.DrawRectangle(pen, rect);
        /// <summary>
        /// Creates a new brush on every call, which this cache never stores or disposes. DevExpress
        /// GraphicsCache hands back brushes that it caches itself.
        /// </summary>
        public Brush GetSolidBrush(Color color) => new SolidBrush(color);
        public Pen GetPen(Color color) => new Pen(color);
    }

    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);

    public class RowCellCustomDrawEventArgs : EventArgs
    {
        public RowCellCustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, int rowHandle, Columns.GridColumn column, object cellValue, string displayText)
        { Cache = cache; Bounds = bounds; Appearance = appearance; RowHandle = rowHandle; Column = column; CellValue = cellValue; DisplayText = displayText; }
        public GraphicsCache Cache { get; }
        public Graphics Graphics => Cache.Graphics;
        public Rectangle Bounds { get; }
        public AppearanceObject Appearance { get; }
        public int RowHandle { get; }
        public Columns.GridColumn Column { get; }
        public object CellValue { get; }
        public string DisplayText { get; set; }
        public bool Handled { get; set; }
        /// <summary>
        /// Empty body: nothing is painted. In DevExpress, DefaultDraw paints the cell with the
        /// grid's standard drawing.
        /// </summary>
        public void DefaultDraw() { }
    }

    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

    public class CustomColumnSortEventArgs : EventArgs
    {
        public CustomColumnSortEventArgs(Columns.GridColumn column, object value1, object value2, ColumnSortOrder sortOrder, int listSourceRowIndex1, int listSourceRowIndex2)
        { Column = column; Value1 = value1; Value2 = value2; SortOrder = sortOrder; ListSourceRowIndex1 = listSourceRowIndex1; ListSourceRowIndex2 = listSourceRowIndex2; }
        public Columns.GridColumn Column { get; }
        public object Value1 { get; }
        public object Value2 { get; }
        public ColumnSortOrder SortOrder { get; }
        public int ListSourceRowIndex1 { get; }
        public int ListSourceRowIndex2 { get; }
        public int Result { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void CustomColumnDataEventHandler(object sender, CustomColumnDataEventArgs e);

    public class CustomColumnDataEventArgs : EventArgs
    {
        public CustomColumnDataEventArgs(Columns.GridColumn column, int listSourceRowIndex, object row, object value, bool isGetData)
        { Column = column; ListSourceRowIndex = listSourceRowIndex; Row = row; Value = value; IsGetData = isGetData; }
        public Columns.GridColumn Column { get; }
        public int ListSourceRowIndex { get; }
        public object Row { get; }
        public object Value { get; set; }
        public bool IsGetData { get; }
        public bool IsSetData => !IsGetData;
    }

    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public CustomColumnDisplayTextEventArgs(Columns.GridColumn column, object value, string displayText, int listSourceRowIndex, int rowHandle)
        { Column = column; Value = value; DisplayText = displayText; ListSourceRowIndex = listSourceRowIndex; GroupRowHandle = rowHandle; }
        public Columns.GridColumn Column { get; }
        public object Value { get; }
        public string DisplayText { get; set; }
        public int ListSourceRowIndex { get; }
        public int GroupRowHandle { get; }
        /// <summary>
        /// Always false here, even for group rows. In DevExpress, it is true when the text is being
        /// asked for a group row.
        /// </summary>
        public bool IsForGroupRow => false;
    }

    public delegate void RowFilterEventHandler(object sender, RowFilterEventArgs e);

    public class RowFilterEventArgs : EventArgs
    {
        public RowFilterEventArgs(int listSourceRow, bool visible) { ListSourceRow = listSourceRow; Visible = visible; }
        public int ListSourceRow { get; }
        public bool Visible { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void RowAllowEventHandler(object sender, RowAllowEventArgs e);

    public class RowAllowEventArgs : EventArgs
    {
        public RowAllowEventArgs(int rowHandle, bool allow) { RowHandle = rowHandle; Allow = allow; }
        public int RowHandle { get; }
        public bool Allow { get; set; }
    }

    public delegate void CellValueChangingEventHandler(object sender, CellValueChangedEventArgs e);

    public delegate void ValidateRowEventHandler(object sender, ValidateRowEventArgs e);

    public class ValidateRowEventArgs : EventArgs
    {
        public ValidateRowEventArgs(int rowHandle, object row) { RowHandle = rowHandle; Row = row; }
        public int RowHandle { get; }
        public object Row { get; }
        public bool Valid { get; set; } = true;
        public string ErrorText { get; set; }
    }

    public class BaseContainerValidateEditorEventArgs : CancelEventArgs
    {
        public BaseContainerValidateEditorEventArgs(object value) { Value = value; }
        public object Value { get; set; }
        public bool Valid { get; set; } = true;
        public string ErrorText { get; set; }
    }

    public delegate void BaseContainerValidateEditorEventHandler(object sender, BaseContainerValidateEditorEventArgs e);

    public enum ShowFilterPanelMode { Default, ShowAlways, Never }

    public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowForFocusedCell, ShowOnlyInEditor }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum GridMultiSelectMode { RowSelect, CellSelect, CheckBoxRowSelect }

    public enum NewItemRowPosition { None, Top, Bottom }

    public enum GridMenuType { User, Summary, Column, Group, Row }

    public delegate void RowCellClickEventHandler(object sender, RowCellClickEventArgs e);

    public class RowCellClickEventArgs : MouseEventArgs
    {
        public RowCellClickEventArgs(MouseEventArgs e, int rowHandle, Columns.GridColumn column, object cellValue)
            : base(e.Button, e.Clicks, e.X, e.Y, e.Delta) { RowHandle = rowHandle; Column = column; CellValue = cellValue; }
        public int RowHandle { get; }
        public Columns.GridColumn Column { get; }
        public object CellValue { get; }
        public bool Handled { get; set; }
    }

    public delegate void RowClickEventHandler(object sender, RowClickEventArgs e);

    public class RowClickEventArgs : MouseEventArgs
    {
        public RowClickEventArgs(MouseEventArgs e, int rowHandle) : base(e.Button, e.Clicks, e.X, e.Y, e.Delta) { RowHandle = rowHandle; }
        public int RowHandle { get; }
        public bool Handled { get; set; }
        public ViewInfo.GridHitInfo HitInfo { get; internal set; }
    }

    public delegate void RowCellStyleEventHandler(object sender, RowCellStyleEventArgs e);

    public class RowCellStyleEventArgs : EventArgs
    {
        public RowCellStyleEventArgs(int rowHandle, Columns.GridColumn column, object cellValue, AppearanceObject appearance) { RowHandle = rowHandle; Column = column; CellValue = cellValue; Appearance = appearance; }
        public int RowHandle { get; }
        public Columns.GridColumn Column { get; }
        public object CellValue { get; }
        public AppearanceObject Appearance { get; }
    }

    public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);

    public class RowStyleEventArgs : EventArgs
    {
        public RowStyleEventArgs(int rowHandle, AppearanceObject appearance) { RowHandle = rowHandle; Appearance = appearance; }
        public int RowHandle { get; }
        public AppearanceObject Appearance { get; }
        public bool HighPriority { get; set; }
    }

    public class IndicatorObjectInfoArgs
    {
        public string DisplayText { get; set; }
        public int ImageIndex { get; set; } = -1;
        public bool IsRowIndicator { get; internal set; } = true;
        public Rectangle Bounds { get; internal set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public delegate void RowIndicatorCustomDrawEventHandler(object sender, RowIndicatorCustomDrawEventArgs e);

    public class RowIndicatorCustomDrawEventArgs : EventArgs
    {
        public RowIndicatorCustomDrawEventArgs(Views.Base.GraphicsCache cache, int rowHandle, IndicatorObjectInfoArgs info) { Cache = cache; RowHandle = rowHandle; Info = info; }
        public Views.Base.GraphicsCache Cache { get; }
        public Graphics Graphics => Cache.Graphics;
        public int RowHandle { get; }
        public IndicatorObjectInfoArgs Info { get; }
        public Rectangle Bounds => Info.Bounds;
        public AppearanceObject Appearance => Info.Appearance;
        public bool Handled { get; set; }
    }

    public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);

    public class CustomRowCellEditEventArgs : EventArgs
    {
        public CustomRowCellEditEventArgs(int rowHandle, Columns.GridColumn column, RepositoryItem item) { RowHandle = rowHandle; Column = column; RepositoryItem = item; }
        public int RowHandle { get; }
        public Columns.GridColumn Column { get; }
        public RepositoryItem RepositoryItem { get; set; }
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(GridMenuType menuType, Menu.GridViewMenu menu, ViewInfo.GridHitInfo hitInfo, Point point) { MenuType = menuType; Menu = menu; HitInfo = hitInfo; Point = point; }
        public GridMenuType MenuType { get; }
        public Menu.GridViewMenu Menu { get; set; }
        public ViewInfo.GridHitInfo HitInfo { get; }
        public Point Point { get; }
        public bool Allow { get; set; } = true;
    }

    public delegate void MasterRowEmptyEventHandler(object sender, MasterRowEmptyEventArgs e);

    public class MasterRowEmptyEventArgs : EventArgs
    {
        public MasterRowEmptyEventArgs(int rowHandle, int relationIndex) { RowHandle = rowHandle; RelationIndex = relationIndex; }
        public int RowHandle { get; }
        public int RelationIndex { get; }
        public bool IsEmpty { get; set; }
    }

    public delegate void MasterRowGetChildListEventHandler(object sender, MasterRowGetChildListEventArgs e);

    public class MasterRowGetChildListEventArgs : EventArgs
    {
        public MasterRowGetChildListEventArgs(int rowHandle, int relationIndex) { RowHandle = rowHandle; RelationIndex = relationIndex; }
        public int RowHandle { get; }
        public int RelationIndex { get; }
        public System.Collections.IList ChildList { get; set; }
    }

    public delegate void MasterRowGetRelationNameEventHandler(object sender, MasterRowGetRelationNameEventArgs e);

    public class MasterRowGetRelationNameEventArgs : EventArgs
    {
        public MasterRowGetRelationNameEventArgs(int rowHandle, int relationIndex) { RowHandle = rowHandle; RelationIndex = relationIndex; }
        public int RowHandle { get; }
        public int RelationIndex { get; }
        public string RelationName { get; set; }
    }

    public delegate void MasterRowGetRelationCountEventHandler(object sender, MasterRowGetRelationCountEventArgs e);

    public class MasterRowGetRelationCountEventArgs : EventArgs
    {
        public MasterRowGetRelationCountEventArgs(int rowHandle) { RowHandle = rowHandle; }
        public int RowHandle { get; }
        public int RelationCount { get; set; }
    }

    public delegate void CustomMasterRowEventHandler(object sender, CustomMasterRowEventArgs e);

    public class CustomMasterRowEventArgs : EventArgs
    {
        public CustomMasterRowEventArgs(int rowHandle, int relationIndex) { RowHandle = rowHandle; RelationIndex = relationIndex; }
        public int RowHandle { get; }
        public int RelationIndex { get; }
    }

    public class GridViewOptionsView
    {
        internal GridView Owner { get; set; }
        private bool _columnAutoWidth = true, _showIndicator = true, _rowAutoHeight, _showFooter, _showColumnHeaders = true;
        private NewItemRowPosition _newItemRowPosition;
        public bool ShowGroupPanel { get; set; } = true;
        public bool ColumnAutoWidth { get => _columnAutoWidth; set { _columnAutoWidth = value; Owner?.ApplyOptions(); } }
        public bool ShowIndicator { get => _showIndicator; set { _showIndicator = value; Owner?.ApplyOptions(); } }
        public bool RowAutoHeight { get => _rowAutoHeight; set { _rowAutoHeight = value; Owner?.ApplyOptions(); } }
        public bool ShowFooter { get => _showFooter; set { _showFooter = value; Owner?.ApplyOptions(); } }
        public bool ShowColumnHeaders { get => _showColumnHeaders; set { _showColumnHeaders = value; Owner?.ApplyOptions(); } }
        public NewItemRowPosition NewItemRowPosition { get => _newItemRowPosition; set { _newItemRowPosition = value; Owner?.ApplyOptions(); } }
        public bool ShowAutoFilterRow { get; set; }
        public bool ShowGroupedColumns { get; set; }
        public bool ShowHorizontalLines { get; set; } = true;
        public bool ShowVerticalLines { get; set; } = true;
        public bool EnableAppearanceEvenRow { get; set; }
        public bool EnableAppearanceOddRow { get; set; }
        public int BestFitMaxRowCount { get; set; } = -1;
        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
        public bool ShowDetailButtons { get; set; } = true;
        public bool AllowCellMerge { get; set; }
    }

    public class GridViewOptionsBehavior
    {
        internal GridView Owner { get; set; }
        private bool _editable = true, _readOnly;
        public bool Editable { get => _editable; set { _editable = value; Owner?.ApplyOptions(); } }
        public bool ReadOnly { get => _readOnly; set { _readOnly = value; Owner?.ApplyOptions(); } }
        public bool AutoPopulateColumns { get; set; } = true;
        public bool CopyToClipboardWithColumnHeaders { get; set; } = true;
        public bool AllowDeleteRows { get; set; } = true;
        public bool AllowAddRows { get; set; } = true;
        public bool AllowIncrementalSearch { get; set; }
        public DevExpress.Utils.DefaultBoolean AllowFixedGroups { get; set; }
        public bool AutoExpandAllGroups { get; set; }
        public EditorShowMode EditorShowMode { get; set; }
    }

    public enum EditorShowMode { Default, MouseDown, MouseUp, Click, MouseDownFocused }

    public class GridViewOptionsSelection
    {
        internal GridView Owner { get; set; }
        private bool _multiSelect;
        private GridMultiSelectMode _mode;
        public bool MultiSelect { get => _multiSelect; set { _multiSelect = value; Owner?.ApplyOptions(); } }
        public GridMultiSelectMode MultiSelectMode { get => _mode; set { _mode = value; Owner?.ApplyOptions(); } }
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public bool EnableAppearanceFocusedRow { get; set; } = true;
        public bool EnableAppearanceHideSelection { get; set; } = true;
    }

    public class GridViewOptionsCustomization
    {
        public bool AllowSort { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool AllowGroup { get; set; } = true;
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowColumnResizing { get; set; } = true;
        public bool AllowQuickHideColumns { get; set; } = true;
    }

    public class GridViewOptionsFind
    {
        internal GridView Owner { get; set; }
        private bool _alwaysVisible;
        public bool AllowFindPanel { get; set; } = true;
        public bool AlwaysVisible { get => _alwaysVisible; set { _alwaysVisible = value; Owner?.ApplyOptions(); } }
        public int FindDelay { get; set; } = 1000;
        public string FindFilterColumns { get; set; } = "*";
        public bool ShowCloseButton { get; set; } = true;
        public bool ShowFindButton { get; set; } = true;
        public bool ShowClearButton { get; set; } = true;
        public string FindNullPrompt { get; set; }
    }

    public class GridViewOptionsFilter
    {
        public bool ShowAllTableValuesInFilterPopup { get; set; }
        public bool AllowFilterEditor { get; set; } = true;
        public bool AllowColumnMRUFilterList { get; set; } = true;
    }

    public class GridViewOptionsMenu
    {
        public bool EnableColumnMenu { get; set; } = true;
        public bool EnableFooterMenu { get; set; } = true;
        public bool EnableGroupPanelMenu { get; set; } = true;
        public bool ShowAutoFilterRowItem { get; set; } = true;
    }

    public class GridViewOptionsClipboard
    {
        public DefaultBoolean CopyColumnHeaders { get; set; }
        public DefaultBoolean AllowCopy { get; set; }
    }

    public class GridViewOptionsDetail
    {
        public bool ShowDetailTabs { get; set; } = true;
        public bool EnableMasterViewMode { get; set; } = true;
        public bool AllowZoomDetail { get; set; } = true;
        public bool SmartDetailExpand { get; set; } = true;
    }

    public class GridViewOptionsEditForm
    {
        public int PopupEditFormWidth { get; set; }
    }

    public class GridViewOptionsNavigation
    {
        public bool EnterMoveNextColumn { get; set; }
        public bool AutoFocusNewRow { get; set; }
        public bool UseTabKey { get; set; } = true;
    }

    public class GridViewOptionsPrint
    {
        public bool AutoWidth { get; set; } = true;
        public bool PrintHeader { get; set; } = true;
    }

    public class GridViewAppearances
    {
        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
        public AppearanceObject FocusedRow { get; } = new AppearanceObject();
        public AppearanceObject FocusedCell { get; } = new AppearanceObject();
        public AppearanceObject SelectedRow { get; } = new AppearanceObject();
        public AppearanceObject EvenRow { get; } = new AppearanceObject();
        public AppearanceObject OddRow { get; } = new AppearanceObject();
        public AppearanceObject FooterPanel { get; } = new AppearanceObject();
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public enum GridHitTest { None, RowCell, Row, Column, ColumnPanel, RowIndicator, EmptyRow, Footer }

    public class GridHitInfo
    {
        public int RowHandle { get; internal set; } = GridControl.InvalidRowHandle;
        public Columns.GridColumn Column { get; internal set; }
        public GridHitTest HitTest { get; internal set; }
        public Point HitPoint { get; internal set; }
        public bool InRow => HitTest == GridHitTest.RowCell || HitTest == GridHitTest.Row || HitTest == GridHitTest.RowIndicator;
        public bool InRowCell => HitTest == GridHitTest.RowCell;
        public bool InColumn => HitTest == GridHitTest.Column;
        public bool InColumnPanel => HitTest == GridHitTest.Column || HitTest == GridHitTest.ColumnPanel;
        /// <summary>
        /// Always false here. In DevExpress, it is true when the point lies over a group row.
        /// </summary>
        public bool InGroupRow => false;
        public bool InDataRow => InRow;
        public bool IsValid => true;
    }
}

namespace DevExpress.XtraGrid.Menu
{
    public class GridViewMenu : Utils.Menu.DXPopupMenu
    {
        public GridViewMenu(GridView view) { View = view; }
        public GridView View { get; }
        public Utils.Menu.DXMenuItem Find(Localization.GridStringId id) => Items.FirstOrDefault(i => Equals(i.Tag, id));
    }

    public class GridViewColumnMenu : GridViewMenu
    {
        public GridViewColumnMenu(GridView view) : base(view) { }
    }
}

namespace DevExpress.XtraGrid.Localization
{
    public enum GridStringId { MenuColumnColumns, MenuColumnAutoFilter, MenuColumnSortAscending, MenuColumnSortDescending, MenuColumnClearSorting, MenuColumnFindFilterShow }
}
