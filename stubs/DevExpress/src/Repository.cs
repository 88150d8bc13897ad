// Stands in for DevExpress.XtraEditors.Repository and DevExpress.XtraEditors.Controls (DevExpress WinForms, not
// served): the settings objects of the editors, which the editors and the grid's in-place editors read.
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>
    /// Settings objects read by the editors and in-place editors, such as enums, buttons, item
    /// types, change-notifying collections, mask settings and the RepositoryItem family. A setter
    /// that calls Changed reaches the owning editor's OnPropertiesChanged, unless a BeginInit or
    /// BeginUpdate count is open. Item collections forward their Changed events the same way.
    /// Lookup settings read their rows from a DataTable, a list source or an enumerable, and take
    /// values from those rows by member name.
    /// </summary>
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public enum PictureSizeMode { Clip, Stretch, Zoom, StretchHorizontal, StretchVertical, Squeeze }

    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }

    public enum ButtonPredefines { Glyph, Close, Right, Left, Up, Down, Ellipsis, Combo, Plus, Minus, Delete, OK, Search, Clear, Redo, Undo }

    public class EditorButton
    {
        public EditorButton() { }
        public EditorButton(ButtonPredefines kind) { Kind = kind; }
        public EditorButton(ButtonPredefines kind, string caption) : this(kind) { Caption = caption; }
        public ButtonPredefines Kind { get; set; } = ButtonPredefines.Ellipsis;
        public string Caption { get; set; }
        public object Tag { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public string ToolTip { get; set; }
    }

    public class EditorButtonCollection : System.Collections.ObjectModel.Collection<EditorButton>
    {
        public void AddRange(EditorButton[] buttons) { foreach (var b in buttons) Add(b); }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; }
    }

    /// <summary>A collection that tells its owner when it changes.</summary>
    public class NotifyingCollection<T> : System.Collections.ObjectModel.Collection<T>
    {
        private int _updates;
        public event EventHandler Changed;

        public void AddRange(IEnumerable<T> items) { BeginUpdate(); foreach (var item in items) Add(item); EndUpdate(); }
        public void BeginUpdate() => _updates++;
        public void EndUpdate() { if (--_updates <= 0) { _updates = 0; OnChanged(); } }
        public int FindIndex(Predicate<T> match) { for (int i = 0; i < Count; i++) if (match(this[i])) return i; return -1; }
        public void Assign(IEnumerable<T> items) { BeginUpdate(); Clear(); AddRange(items); EndUpdate(); }

        protected internal void OnChanged() { if (_updates == 0) Changed?.Invoke(this, EventArgs.Empty); }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); OnChanged(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); OnChanged(); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); OnChanged(); }
        protected override void ClearItems() { base.ClearItems(); OnChanged(); }
    }

    /// <summary>The items of a list box control, kept in the list box itself.</summary>
    public class ListBoxItemCollection : System.Collections.IList
    {
        private readonly ListBox.ObjectCollection _items;
        internal ListBoxItemCollection(ListBox.ObjectCollection items) { _items = items; }

        public int Count => _items.Count;
        public object this[int index] { get => _items[index]; set => _items[index] = value; }
        public int Add(object item) => _items.Add(item);
        public void AddRange(object[] items) => _items.AddRange(items);
        public void AddRange(IEnumerable<object> items) => _items.AddRange(items.ToArray());
        public void Insert(int index, object item) => _items.Insert(index, item);
        public void Remove(object item) => _items.Remove(item);
        public void RemoveAt(int index) => _items.RemoveAt(index);
        public void Clear() => _items.Clear();
        public bool Contains(object item) => _items.Contains(item);
        public int IndexOf(object item) => _items.IndexOf(item);
        /// <summary>
        /// Both methods are empty here, so a bulk fill is not batched and the list box's repainting
        /// is not suspended, whereas the DevExpress collection defers its update handling until
        /// EndUpdate.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
        public bool IsReadOnly => false;
        public bool IsFixedSize => false;
        public object SyncRoot => this;
        public bool IsSynchronized => false;
        public void CopyTo(Array array, int index) { foreach (var item in _items) array.SetValue(item, index++); }
        public System.Collections.IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class ComboBoxItemCollection : NotifyingCollection<object>
    {
        public void AddRange(object[] items) => base.AddRange(items);
        public void AddRange(System.Collections.ICollection items) => base.AddRange(items.Cast<object>());
    }

    public class CheckedListBoxItem
    {
        private CheckState _state;

        public CheckedListBoxItem() { }
        public CheckedListBoxItem(object value) { Value = value; }
        public CheckedListBoxItem(object value, bool isChecked) : this(value) { _state = isChecked ? CheckState.Checked : CheckState.Unchecked; }
        public CheckedListBoxItem(object value, string description) : this(value) { Description = description; }
        public CheckedListBoxItem(object value, string description, CheckState state) : this(value, description) { _state = state; }
        public CheckedListBoxItem(object value, string description, CheckState state, bool enabled) : this(value, description, state) { Enabled = enabled; }

        internal CheckedListBoxItemCollection Owner { get; set; }
        public object Value { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; } = true;
        public object Tag { get; set; }

        public CheckState CheckState
        {
            get => _state;
            set { if (_state == value) return; _state = value; Owner?.OnChanged(); }
        }

        public override string ToString() => Description ?? Convert.ToString(Value);
    }

    public class CheckedListBoxItemCollection : NotifyingCollection<CheckedListBoxItem>
    {
        public CheckedListBoxItem Add(object value) => Add(value, false);
        public CheckedListBoxItem Add(object value, bool isChecked) { var item = value as CheckedListBoxItem ?? new CheckedListBoxItem(value, isChecked); base.Add(item); return item; }
        public CheckedListBoxItem Add(object value, string description) { var item = new CheckedListBoxItem(value, description); base.Add(item); return item; }
        public CheckedListBoxItem Add(object value, string description, CheckState state, bool enabled) { var item = new CheckedListBoxItem(value, description, state, enabled); base.Add(item); return item; }
        public void AddRange(CheckedListBoxItem[] items) => base.AddRange(items);
        public IEnumerable<object> GetCheckedValues() => this.Where(i => i.CheckState == CheckState.Checked).Select(i => i.Value);

        internal void SetAllChecked(bool isChecked)
        {
            BeginUpdate();
            foreach (var item in this) item.CheckState = isChecked ? CheckState.Checked : CheckState.Unchecked;
            EndUpdate();
        }

        protected override void InsertItem(int index, CheckedListBoxItem item) { item.Owner = this; base.InsertItem(index, item); }
    }

    public class RadioGroupItem
    {
        public RadioGroupItem() { }
        public RadioGroupItem(object value, string description) { Value = value; Description = description; }
        public RadioGroupItem(object value, string description, bool enabled) : this(value, description) { Enabled = enabled; }
        public object Value { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class RadioGroupItemCollection : NotifyingCollection<RadioGroupItem>
    {
        public void AddRange(RadioGroupItem[] items) => base.AddRange(items);
    }

    public class LookUpColumnInfo
    {
        public LookUpColumnInfo() { }
        public LookUpColumnInfo(string fieldName) { FieldName = fieldName; Caption = fieldName; }
        public LookUpColumnInfo(string fieldName, string caption) { FieldName = fieldName; Caption = caption; }
        public LookUpColumnInfo(string fieldName, string caption, int width) : this(fieldName, caption) { Width = width; }
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public int Width { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class LookUpColumnInfoCollection : NotifyingCollection<LookUpColumnInfo>
    {
        public void AddRange(LookUpColumnInfo[] columns) => base.AddRange(columns);
        public LookUpColumnInfo this[string fieldName] => this.FirstOrDefault(c => c.FieldName == fieldName);
    }

}

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, Custom, TimeSpan }

    public class MaskProperties
    {
        public string EditMask { get; set; } = "";
        public MaskType MaskType { get; set; }
        public bool UseMaskAsDisplayFormat { get; set; }
        public bool ShowPlaceHolders { get; set; } = true;
        public bool IgnoreMaskBlank { get; set; } = true;
    }

    /// <summary>Mask settings given as one call (a mask manager's type and its mask).</summary>
    public class MaskSettings
    {
        private readonly MaskProperties _mask;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal MaskSettings(MaskProperties mask) { _mask = mask; }

        public string MaskExpression { get => _mask.EditMask; set => _mask.EditMask = value; }

        public void Set(string name, object value)
        {
            _values[name] = value;
            if (name == "mask") _mask.EditMask = Convert.ToString(value);
            if (name == "MaskManagerType" && value is Type type && type == typeof(DevExpress.Data.Mask.NumericMaskManager)) _mask.MaskType = MaskType.Numeric;
        }

        public object Get(string name) => _values.TryGetValue(name, out var value) ? value : null;
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Settings of an editor, shared by a stand-alone editor and by a grid column's in-place editor.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        private bool _readOnly;
        private int _init;

        internal BaseEdit OwnerEdit { get; set; }

        public bool ReadOnly { get => _readOnly; set { _readOnly = value; Changed(); } }
        public bool AutoHeight { get; set; } = true;
        public string NullText { get; set; } = "";
        public object Tag { get; set; }
        public string Name { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public AppearanceObject AppearanceReadOnly { get; } = new AppearanceObject();
        public AppearanceObject AppearanceFocused { get; } = new AppearanceObject();
        public AppearanceObject AppearanceDisabled { get; } = new AppearanceObject();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public FormatInfo EditFormat { get; } = new FormatInfo();
        public Controls.BorderStyles BorderStyle { get; set; }

        public event EventHandler EditValueChanged;
        /// <summary>
        /// This stub never raises this event, since only RepositoryItem could invoke it and no
        /// member here does; DevExpress raises it before the edit value changes, so a handler can
        /// cancel the change.
        /// </summary>
        public event ChangingEventHandler EditValueChanging;

        internal void RaiseEditValueChanged(object editor) => EditValueChanged?.Invoke(editor, EventArgs.Empty);

        /// <summary>Text shown for a value: the display format, or the null text.</summary>
        public virtual string GetDisplayText(object value)
        {
            if (value == null || value is DBNull) return NullText ?? "";
            return DisplayFormat.GetDisplayText(value);
        }

        protected void Changed() { if (_init == 0) OwnerEdit?.OnPropertiesChanged(); }

        public void BeginInit() => _init++;
        public void EndInit() { if (--_init <= 0) { _init = 0; Changed(); } }
        public void BeginUpdate() => BeginInit();
        public void EndUpdate() => EndInit();
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private int _maxLength;

        public RepositoryItemTextEdit() { MaskSettings = new MaskSettings(Mask); }

        public MaskProperties Mask { get; } = new MaskProperties();
        public MaskSettings MaskSettings { get; }
        public int MaxLength { get => _maxLength; set { _maxLength = value; Changed(); } }
        public char PasswordChar { get; set; }
        public bool UseSystemPasswordChar { get; set; }
        public CharacterCasing CharacterCasing { get; set; }

        public override string GetDisplayText(object value)
        {
            if (Mask.UseMaskAsDisplayFormat && Mask.MaskType == MaskType.Numeric && !string.IsNullOrEmpty(Mask.EditMask)
                && value != null && double.TryParse(Convert.ToString(value), out var number))
                return number.ToString(Mask.EditMask);
            return base.GetDisplayText(value);
        }
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        private TextEditStyles _style;

        public RepositoryItemButtonEdit() { Buttons.Add(new EditorButton()); }

        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public TextEditStyles TextEditStyle { get => _style; set { _style = value; Changed(); } }
        public event ButtonPressedEventHandler ButtonClick;
        public event ButtonPressedEventHandler ButtonPressed;

        public void PerformButtonClick(EditorButton button, object editor)
        {
            ButtonPressed?.Invoke(editor, new ButtonPressedEventArgs(button));
            ButtonClick?.Invoke(editor, new ButtonPressedEventArgs(button));
        }
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        public ScrollBars ScrollBars { get; set; } = ScrollBars.Vertical;
        public bool WordWrap { get; set; } = true;
    }

    public class RepositoryItemPopupBase : RepositoryItemButtonEdit
    {
        public int DropDownRows { get; set; }
        public bool ShowDropDown { get; set; } = true;
        /// <summary>
        /// This stub never raises Popup or CloseUp, since only QueryPopUp has a raiser here;
        /// DevExpress raises Popup when the drop-down opens and CloseUp when it closes.
        /// </summary>
        public event EventHandler Popup;
        public event EventHandler CloseUp;
        public event CancelEventHandler QueryPopUp;

        internal void RaiseQueryPopUp(object editor, CancelEventArgs e) => QueryPopUp?.Invoke(editor, e);
    }

    public class RepositoryItemPopupContainerEdit : RepositoryItemPopupBase
    {
        public PopupContainerControl PopupControl { get; set; }
        public bool ShowPopupCloseButton { get; set; }
    }

    public class RepositoryItemComboBox : RepositoryItemPopupBase
    {
        public RepositoryItemComboBox() { Items.Changed += (s, e) => Changed(); }
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
        public bool Sorted { get; set; }
        public bool ImmediatePopup { get; set; }
        /// <summary>
        /// This stub never raises this event, since no member of this class invokes it; DevExpress
        /// raises it when the selected item changes.
        /// </summary>
        public event EventHandler SelectedIndexChanged;
    }

    public class RepositoryItemCheckedComboBoxEdit : RepositoryItemPopupBase
    {
        public RepositoryItemCheckedComboBoxEdit() { Items.Changed += (s, e) => Changed(); }

        public CheckedListBoxItemCollection Items { get; } = new CheckedListBoxItemCollection();
        public char SeparatorChar { get; set; } = ',';
        public bool SelectAllItemVisible { get; set; } = true;
        public string SelectAllItemCaption { get; set; } = "(Select All)";
        public object DataSource { get; set; }
        public string DisplayMember { get; set; } = "";
        public string ValueMember { get; set; } = "";
        /// <summary>CSV makes the edit value a separated string of the checked values; List makes it a List&lt;object&gt; of them.</summary>
        public EditValueTypeCollection EditValueType { get; set; } = EditValueTypeCollection.CSV;

        internal string GetCheckedDisplayText()
            => string.Join(SeparatorChar + " ", Items.Where(i => i.CheckState == CheckState.Checked).Select(i => i.ToString()));

        public string GetCheckedItems() => string.Join(SeparatorChar + " ", Items.GetCheckedValues().Select(Convert.ToString));
    }

    /// <summary>Lookup settings: rows of a DataTable, a DataView or a list, and the members shown and kept.</summary>
    public class RepositoryItemLookUpEditBase : RepositoryItemPopupBase
    {
        private object _dataSource;
        private string _displayMember = "";
        private string _valueMember = "";

        public object DataSource { get => _dataSource; set { _dataSource = value; OnDataChanged(); } }
        public string DisplayMember { get => _displayMember; set { _displayMember = value ?? ""; OnDataChanged(); } }
        public string ValueMember { get => _valueMember; set { _valueMember = value ?? ""; OnDataChanged(); } }
        public bool ShowHeader { get; set; } = true;
        public bool ShowFooter { get; set; } = true;
        public int PopupWidth { get; set; }

        internal event EventHandler DataChanged;
        private void OnDataChanged() { DataChanged?.Invoke(this, EventArgs.Empty); Changed(); }

        internal IEnumerable<object> GetRows()
        {
            switch (_dataSource)
            {
                case null: return Enumerable.Empty<object>();
                case DataTable table: return table.DefaultView.Cast<object>();
                case System.ComponentModel.IListSource source: return source.GetList().Cast<object>();
                case System.Collections.IEnumerable list: return list.Cast<object>();
                default: return Enumerable.Empty<object>();
            }
        }

        internal object GetRowValue(object row, string member)
        {
            if (row == null) return null;
            if (string.IsNullOrEmpty(member)) return row;
            switch (row)
            {
                case DataRowView view: return view.Row.Table.Columns.Contains(member) ? view[member] : null;
                case DataRow dataRow: return dataRow.Table.Columns.Contains(member) ? dataRow[member] : null;
                case System.Collections.IDictionary dictionary: return dictionary.Contains(member) ? dictionary[member] : null;
            }
            var property = TypeDescriptor.GetProperties(row)[member];
            return property?.GetValue(row);
        }

        /// <summary>The display text of the row whose value member equals the given value.</summary>
        public override string GetDisplayText(object value)
        {
            var row = GetRows().FirstOrDefault(r => Equals(Convert.ToString(GetRowValue(r, ValueMember)), Convert.ToString(value)));
            return row == null ? base.GetDisplayText(value) : Convert.ToString(GetRowValue(row, DisplayMember));
        }

        public object GetDataSourceRowByKeyValue(object keyValue)
            => GetRows().FirstOrDefault(r => Equals(Convert.ToString(GetRowValue(r, ValueMember)), Convert.ToString(keyValue)));

        public object GetDataSourceValue(string fieldName, int rowIndex)
        {
            var row = GetRows().ElementAtOrDefault(rowIndex);
            return GetRowValue(row, fieldName);
        }
    }

    public class RepositoryItemLookUpEdit : RepositoryItemLookUpEditBase
    {
        public LookUpColumnInfoCollection Columns { get; } = new LookUpColumnInfoCollection();
        public void PopulateColumns()
        {
            Columns.Clear();
            var first = GetRows().FirstOrDefault();
            if (first is DataRowView view) foreach (DataColumn c in view.Row.Table.Columns) Columns.Add(new LookUpColumnInfo(c.ColumnName));
            else if (first != null) foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(first)) Columns.Add(new LookUpColumnInfo(p.Name));
        }
        /// <summary>
        /// This method is empty in the stub, whereas DevExpress uses it to finish the editor's
        /// initialization before the settings are used.
        /// </summary>
        public void ForceInitialize() { }
    }

    public class RepositoryItemTreeListLookUpEdit : RepositoryItemLookUpEditBase
    {
        public XtraTreeList.TreeList TreeList { get; set; } = new XtraTreeList.TreeList();
        public bool AutoExpandAllNodes { get; set; }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private string _caption = "";
        public string Caption { get => _caption; set { _caption = value ?? ""; Changed(); } }
        public object ValueChecked { get; set; } = true;
        public object ValueUnchecked { get; set; } = false;
        public bool AllowGrayed { get; set; }
        public HorzAlignment GlyphAlignment { get; set; }
        /// <summary>
        /// This stub never raises this event, since no member of this class invokes it; DevExpress
        /// raises it when the check state changes.
        /// </summary>
        public event EventHandler CheckedChanged;
    }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        private int _columns;
        public RepositoryItemRadioGroup() { Items.Changed += (s, e) => Changed(); }
        public RadioGroupItemCollection Items { get; } = new RadioGroupItemCollection();
        public int Columns { get => _columns; set { _columns = value; Changed(); } }
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public decimal Increment { get; set; } = 1;
        public bool IsFloatValue { get; set; } = true;
    }

    public class RepositoryItemDateEdit : RepositoryItemPopupBase
    {
        public string EditMask { get => Mask.EditMask; set => Mask.EditMask = value; }
    }

    public class RepositoryItemPictureEdit : RepositoryItem
    {
        public PictureSizeMode SizeMode { get; set; }
    }

    public class RepositoryItemTrackBar : RepositoryItem
    {
        private int _minimum;
        private int _maximum = 10;
        private int _tickFrequency = 1;
        private TickStyle _tickStyle = TickStyle.BottomRight;
        private Orientation _orientation = Orientation.Horizontal;

        public RepositoryItemTrackBar() { Labels.Changed += (s, e) => Changed(); }

        public int Minimum { get => _minimum; set { _minimum = value; Changed(); } }
        public int Maximum { get => _maximum; set { _maximum = value; Changed(); } }
        public int TickFrequency { get => _tickFrequency; set { _tickFrequency = value; Changed(); } }
        public TickStyle TickStyle { get => _tickStyle; set { _tickStyle = value; Changed(); } }
        public Orientation Orientation { get => _orientation; set { _orientation = value; Changed(); } }
        public int SmallChange { get; set; } = 1;
        public int LargeChange { get; set; } = 5;
        public bool ShowLabels { get; set; }
        public TrackBarLabelCollection Labels { get; } = new TrackBarLabelCollection();
        public AppearanceObject LabelAppearance { get; } = new AppearanceObject();
    }

    public class TrackBarLabel
    {
        public TrackBarLabel() { }
        public TrackBarLabel(string label, int value) { Label = label; Value = value; }
        public string Label { get; set; }
        public int Value { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class TrackBarLabelCollection : NotifyingCollection<TrackBarLabel>
    {
        public void AddRange(TrackBarLabel[] labels) => base.AddRange(labels);
    }

    public class RepositoryItemCollection : System.Collections.ObjectModel.Collection<RepositoryItem>
    {
        public void AddRange(RepositoryItem[] items) { foreach (var item in items) Add(item); }
    }
}
