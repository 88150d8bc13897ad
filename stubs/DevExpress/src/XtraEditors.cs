// Stands in for DevExpress.XtraEditors (DevExpress WinForms, not served): forms, buttons, labels, groups and value
// editors built on the System.Windows.Forms controls. Each editor holds its EditValue and raises EditValueChanged.
// Also DevExpress.Data.Mask's numeric mask kind and DevExpress.XtraCharts.Designer's chart designer dialog (a property
// grid over the chart).
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>The kind of edit value a CheckedComboBoxEdit keeps.</summary>
    public enum EditValueTypeCollection { CSV, List }

    /// <summary>
    /// Editors here pair a repository settings object with one hosted WinForms control. The
    /// settings are linked back through OwnerEdit, and AttachInner docks the control and forwards
    /// its input events. A value moves one direction at a time through SetEditValueCore: user
    /// changes come in through OnInnerValueChanged, and values set from code go out through
    /// ShowEditValue. The shared _syncing flag keeps each direction from echoing into the other.
    /// Popup editors add QueryPopUp, Popup and CloseUp around their drop-downs, while the plain
    /// controls only add appearance settings.
    /// </summary>
    public class XtraForm : Form
    {
        public XtraForm() { }
    }

    /// <summary>Message boxes, shown through System.Windows.Forms.MessageBox.</summary>
    public static class XtraMessageBox
    {
        public static DialogResult Show(string text) => MessageBox.Show(text);
        public static DialogResult Show(string text, string caption) => MessageBox.Show(text, caption);
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(text, caption, buttons);
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(text, caption, buttons, icon);
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => MessageBox.Show(text, caption, buttons, icon, defaultButton);
        public static DialogResult Show(IWin32Window owner, string text) => MessageBox.Show(owner, text);
        public static DialogResult Show(IWin32Window owner, string text, string caption) => MessageBox.Show(owner, text, caption);
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons) => MessageBox.Show(owner, text, caption, buttons);
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon) => MessageBox.Show(owner, text, caption, buttons, icon);
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
    }

    public class ImageOptions
    {
        public Image Image { get; set; }
        public int ImageWidth { get; set; }
        public ImageAlignToText ImageToTextAlignment { get; set; }
        public Locations Location { get; set; }
        public ImageLayout Layout { get; set; }
    }

    public enum ImageAlignToText { None, LeftCenter, RightCenter, TopCenter, BottomCenter }

    public class SimpleButton : Button, ISupportInitialize
    {
        private readonly ImageOptions _imageOptions = new ImageOptions();

        public ImageOptions ImageOptions => _imageOptions;
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public void BeginInit() { }
        /// <summary>
        /// Button.Image is set only here, so an ImageOptions.Image assigned after EndInit, or on a
        /// button never initialized through ISupportInitialize, is never shown in this stub, unlike
        /// DevExpress, where the image appears as soon as it is set.
        /// </summary>
        public void EndInit() { if (_imageOptions.Image != null) Image = _imageOptions.Image; }
    }

    /// <summary>A button that shows its drop-down menu beside it.</summary>
    public class DropDownButton : SimpleButton
    {
        public object DropDownControl { get; set; }

        /// <summary>
        /// Every click opens the menu in this stub, unlike DevExpress, where the main part of a
        /// DropDownButton raises Click and the menu opens from its arrow unless ActAsDropDown is
        /// set.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if (DropDownControl is Utils.Menu.DXPopupMenu dxMenu) dxMenu.ShowPopup(this, new Point(0, Height));
            else ContextMenuStrip?.Show(this, new Point(0, Height));
        }
    }

    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }

    public class LabelControl : Label, ISupportInitialize
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public LabelAutoSizeMode AutoSizeMode { get; set; }
        public void BeginInit() { }
        /// <summary>
        /// AutoSizeMode is read only here and only None has an effect, so Horizontal and Vertical
        /// behave as Default in this stub, unlike DevExpress, where each mode sizes the label in
        /// its own way.
        /// </summary>
        public void EndInit() { if (AutoSizeMode == LabelAutoSizeMode.None) AutoSize = false; }
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        public AppearanceObject AppearanceCaption { get; } = new AppearanceObject();
        public Locations CaptionLocation { get; set; }
        /// <summary>
        /// ShowCaption and CaptionLocation are stored but never read, so the GroupBox always draws
        /// its caption at the top in this stub, unlike DevExpress, where ShowCaption set to false
        /// hides the caption.
        /// </summary>
        public bool ShowCaption { get; set; } = true;
        public void BeginInit() { }
        public void EndInit() { }
    }

    public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

    public class ChangingEventArgs : CancelEventArgs
    {
        public ChangingEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; }
        public object NewValue { get; set; }
    }

    /// <summary>Base of the value editors: a control that hosts one WinForms control and keeps the edit value.</summary>
    public abstract class BaseEdit : Control, ISupportInitialize
    {
        private object _editValue;
        private bool _syncing;

        protected BaseEdit(RepositoryItem properties)
        {
            PropertiesCore = properties;
            properties.OwnerEdit = this;
            Size = new Size(100, 22);
        }

        internal RepositoryItem PropertiesCore { get; }
        public RepositoryItem Properties => PropertiesCore;

        /// <summary>The hosted WinForms control that shows the value.</summary>
        protected abstract Control InnerControl { get; }

        protected void AttachInner()
        {
            InnerControl.Dock = DockStyle.Fill;
            Controls.Add(InnerControl);
            InnerControl.Enter += (s, e) => OnEnter(e);
            InnerControl.KeyDown += (s, e) => OnKeyDown(e);
            InnerControl.KeyPress += (s, e) => OnKeyPress(e);
            InnerControl.KeyUp += (s, e) => OnKeyUp(e);
            InnerControl.MouseClick += (s, e) => OnMouseClick(e);
            InnerControl.Click += (s, e) => OnClick(e);
            InnerControl.DoubleClick += (s, e) => OnDoubleClick(e);
            InnerControl.Validating += (s, e) => OnValidating(e);
            InnerControl.Leave += (s, e) => OnLeave(e);
        }

        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;
        public event EventHandler PropertiesChanged;

        public virtual object EditValue
        {
            get => _editValue;
            set => SetEditValueCore(value, true);
        }

        public object OldEditValue { get; private set; }

        public bool IsModified { get; set; }

        public virtual bool ReadOnly
        {
            get => Properties.ReadOnly;
            set => Properties.ReadOnly = value;
        }

        /// <summary>Stores a new value; when it comes from code the hosted control is updated to show it.</summary>
        protected void SetEditValueCore(object value, bool fromCode)
        {
            if (Equals(_editValue, value)) { if (fromCode) ShowValue(); return; }
            var changing = new ChangingEventArgs(_editValue, value);
            EditValueChanging?.Invoke(this, changing);
            if (changing.Cancel) { ShowValue(); return; }
            OldEditValue = _editValue;
            _editValue = changing.NewValue;
            if (fromCode) ShowValue();
            else IsModified = true;
            OnEditValueChanged();
        }

        protected virtual void OnEditValueChanged()
        {
            EditValueChanged?.Invoke(this, EventArgs.Empty);
            Properties.RaiseEditValueChanged(this);
        }

        private void ShowValue()
        {
            if (_syncing) return;
            _syncing = true;
            try { ShowEditValue(_editValue); }
            finally { _syncing = false; }
        }

        protected bool Syncing => _syncing;

        /// <summary>Called by the hosted control when the user changed the value.</summary>
        protected void OnInnerValueChanged(object value)
        {
            if (_syncing) return;
            _syncing = true;
            try { SetEditValueCore(value, false); }
            finally { _syncing = false; }
        }

        protected abstract void ShowEditValue(object value);

        public override string Text
        {
            get => Properties.GetDisplayText(EditValue);
            set => EditValue = value;
        }

        internal virtual void OnPropertiesChanged()
        {
            ApplyProperties();
            PropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void ApplyProperties() { }

        public virtual void ShowPopup() { }
        public virtual void ClosePopup() { }
        public virtual void SelectAll() { }
        public virtual void Reset() { EditValue = null; }
        /// <summary>
        /// This always returns true and ignores a Cancel set by a Validating handler in this stub,
        /// unlike DevExpress, where DoValidate returns false when validation fails.
        /// </summary>
        public bool DoValidate() { OnValidating(new CancelEventArgs()); OnValidated(EventArgs.Empty); return true; }

        public new bool Focus() => InnerControl.Focus();

        public virtual void BeginInit() { Properties.BeginInit(); }
        public virtual void EndInit() { Properties.EndInit(); }
    }

    public delegate void CloseUpEventHandler(object sender, CloseUpEventArgs e);

    public class CloseUpEventArgs : EventArgs
    {
        public CloseUpEventArgs(object value, bool acceptValue) { Value = value; AcceptValue = acceptValue; }
        public object Value { get; set; }
        public bool AcceptValue { get; set; }
    }

    /// <summary>Base of the editors with a drop-down: raises QueryPopUp, BeforePopup, Popup and CloseUp around it.</summary>
    public abstract class PopupBaseEdit : BaseEdit
    {
        protected PopupBaseEdit(RepositoryItem properties) : base(properties) { }

        public event CancelEventHandler QueryPopUp;
        public event EventHandler BeforePopup;
        public event EventHandler Popup;
        public event CloseUpEventHandler CloseUp;
        public event EventHandler Closed;

        public bool IsPopupOpen { get; protected set; }

        /// <summary>Asks QueryPopUp (editor and settings); false when a handler cancels.</summary>
        protected bool RaiseOpening()
        {
            var args = new CancelEventArgs();
            QueryPopUp?.Invoke(this, args);
            (PropertiesCore as RepositoryItemPopupBase)?.RaiseQueryPopUp(this, args);
            if (args.Cancel) return false;
            BeforePopup?.Invoke(this, EventArgs.Empty);
            IsPopupOpen = true;
            Popup?.Invoke(this, EventArgs.Empty);
            return true;
        }

        protected void RaiseClosed(bool accept)
        {
            IsPopupOpen = false;
            CloseUp?.Invoke(this, new CloseUpEventArgs(EditValue, accept));
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A single-line text editor on a TextBox.</summary>
    public class TextEdit : BaseEdit
    {
        private readonly TextBox _box;

        public TextEdit() : this(new RepositoryItemTextEdit()) { }

        protected TextEdit(RepositoryItem properties) : base(properties)
        {
            _box = new TextBox();
            _box.TextChanged += (s, e) => OnInnerValueChanged(_box.Text);
            // Of the mask settings, only UseMaskAsDisplayFormat is read, and only to redisplay the
            // value on Leave. Typed input is neither masked nor checked in this stub, unlike
            // DevExpress, which enforces the mask while the user types.
            _box.Leave += (s, e) => { if (!Syncing && Properties is RepositoryItemTextEdit p && p.Mask.UseMaskAsDisplayFormat) ShowEditValue(EditValue); };
            AttachInner();
            ApplyProperties();
        }

        protected override Control InnerControl => _box;
        protected TextBox TextBox => _box;
        public new RepositoryItemTextEdit Properties => (RepositoryItemTextEdit)PropertiesCore;

        public bool Multiline { get => _box.Multiline; set => _box.Multiline = value; }
        public int SelectionStart { get => _box.SelectionStart; set => _box.SelectionStart = value; }
        public int SelectionLength { get => _box.SelectionLength; set => _box.SelectionLength = value; }

        public override string Text
        {
            get => _box.Text;
            set => EditValue = value;
        }

        protected override void ShowEditValue(object value) => _box.Text = Properties.GetDisplayText(value);

        protected override void ApplyProperties()
        {
            _box.ReadOnly = PropertiesCore.ReadOnly;
            if (PropertiesCore is RepositoryItemTextEdit p)
            {
                if (p.MaxLength > 0) _box.MaxLength = p.MaxLength;
                if (p.PasswordChar != '\0') _box.PasswordChar = p.PasswordChar;
            }
        }

        public override void SelectAll() => _box.SelectAll();
    }

    public class ButtonEdit : TextEdit
    {
        public ButtonEdit() : this(new RepositoryItemButtonEdit()) { }
        protected ButtonEdit(RepositoryItem properties) : base(properties) { }
        public new RepositoryItemButtonEdit Properties => (RepositoryItemButtonEdit)PropertiesCore;
    }

    /// <summary>A drop-down list editor on a ComboBox; EditValue is the selected item or the typed text.</summary>
    public class ComboBoxEdit : PopupBaseEdit
    {
        private readonly ComboBox _combo;

        public ComboBoxEdit() : this(new RepositoryItemComboBox()) { }

        protected ComboBoxEdit(RepositoryItem properties) : base(properties)
        {
            _combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown };
            _combo.SelectedIndexChanged += (s, e) =>
            {
                if (Syncing) return;
                OnInnerValueChanged(_combo.SelectedItem);
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                SelectedValueChanged?.Invoke(this, EventArgs.Empty);
            };
            _combo.TextUpdate += (s, e) => OnInnerValueChanged(_combo.Text);
            _combo.DropDown += (s, e) => { if (!RaiseOpening()) BeginInvoke(new Action(() => _combo.DroppedDown = false)); };
            _combo.DropDownClosed += (s, e) => RaiseClosed(true);
            AttachInner();
            if (properties is RepositoryItemComboBox p) p.Items.Changed += (s, e) => SyncItems();
            ApplyProperties();
        }

        protected override Control InnerControl => _combo;
        public new RepositoryItemComboBox Properties => (RepositoryItemComboBox)PropertiesCore;

        public event EventHandler SelectedIndexChanged;
        public event EventHandler SelectedValueChanged;

        public int SelectedIndex
        {
            get => Properties.Items.IndexOf(EditValue);
            set => EditValue = value >= 0 && value < Properties.Items.Count ? Properties.Items[value] : null;
        }

        public object SelectedItem
        {
            get => SelectedIndex >= 0 ? EditValue : null;
            set => EditValue = value;
        }

        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            if (Syncing) return;
        }

        protected override void ShowEditValue(object value)
        {
            int index = Properties.Items.IndexOf(value);
            int oldIndex = _combo.SelectedIndex;
            _combo.SelectedIndex = index;
            if (index < 0) _combo.Text = Properties.GetDisplayText(value);
            if (oldIndex != index)
            {
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                SelectedValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void SyncItems()
        {
            _combo.BeginUpdate();
            _combo.Items.Clear();
            foreach (var item in Properties.Items) _combo.Items.Add(item ?? "");
            _combo.EndUpdate();
            ShowEditValue(EditValue);
        }

        protected override void ApplyProperties()
        {
            if (!(PropertiesCore is RepositoryItemComboBox p)) return;
            _combo.DropDownStyle = p.TextEditStyle == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            _combo.Enabled = !p.ReadOnly;
            if (p.DropDownRows > 0) _combo.MaxDropDownItems = p.DropDownRows;
        }

        public override void ShowPopup() => _combo.DroppedDown = true;
        public override void ClosePopup() => _combo.DroppedDown = false;
    }

    /// <summary>A drop-down of check boxes; EditValue is the checked values joined by the separator.</summary>
    public class CheckedComboBoxEdit : PopupBaseEdit
    {
        private readonly TextBox _box = new TextBox { ReadOnly = true };
        private readonly Button _button = new Button { Text = "▼", Dock = DockStyle.Right, Width = 20 };
        private readonly Panel _panel = new Panel();
        private bool _applyingChecks;

        public CheckedComboBoxEdit() : base(new RepositoryItemCheckedComboBoxEdit())
        {
            _box.Dock = DockStyle.Fill;
            _panel.Controls.Add(_box);
            _panel.Controls.Add(_button);
            _button.Click += (s, e) => ShowPopup();
            _box.Click += (s, e) => ShowPopup();
            AttachInner();
            Properties.Items.Changed += (s, e) => { if (!_applyingChecks) UpdateFromChecks(); };
        }

        protected override Control InnerControl => _panel;
        public new RepositoryItemCheckedComboBoxEdit Properties => (RepositoryItemCheckedComboBoxEdit)PropertiesCore;

        public event EventHandler SelectedIndexChanged;
        public event ItemCheckEventHandler ItemCheck;

        public override string Text
        {
            get => _box.Text;
            set => EditValue = value;
        }

        /// <summary>Checks the items whose values are listed in the value (a separated string or a list).</summary>
        public void SetEditValue(object value) => EditValue = value;

        public void CheckAll() { Properties.Items.SetAllChecked(true); }
        public void UnCheckAll() { Properties.Items.SetAllChecked(false); }

        public void RefreshEditValue() => UpdateFromChecks();

        private void UpdateFromChecks()
        {
            var checkedValues = Properties.Items.Where(i => i.CheckState == CheckState.Checked).Select(i => i.Value);
            if (Properties.EditValueType == EditValueTypeCollection.List) OnInnerValueChanged(checkedValues.ToList());
            else OnInnerValueChanged(string.Join(Properties.SeparatorChar + " ", checkedValues.Select(Convert.ToString)));
            _box.Text = Properties.GetCheckedDisplayText();
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void ShowEditValue(object value)
        {
            var wanted = new HashSet<string>(SplitValue(value));
            _applyingChecks = true;
            try
            {
                foreach (var item in Properties.Items)
                    item.CheckState = wanted.Contains(Convert.ToString(item.Value)) ? CheckState.Checked : CheckState.Unchecked;
            }
            finally { _applyingChecks = false; }
            _box.Text = Properties.Items.Count == 0 ? Convert.ToString(value) : Properties.GetCheckedDisplayText();
        }

        private IEnumerable<string> SplitValue(object value)
        {
            if (value == null || value is DBNull) return Enumerable.Empty<string>();
            if (value is string s) return s.Split(Properties.SeparatorChar).Select(p => p.Trim()).Where(p => p.Length > 0);
            if (value is System.Collections.IEnumerable list) return list.Cast<object>().Select(Convert.ToString);
            return new[] { Convert.ToString(value) };
        }

        public override void ShowPopup()
        {
            if (ReadOnly || !RaiseOpening()) return;
            var list = new CheckedListBox { CheckOnClick = true, BorderStyle = BorderStyle.None, Width = Math.Max(Width, 150) };
            foreach (var item in Properties.Items) list.Items.Add(item, item.CheckState == CheckState.Checked);
            list.Height = Math.Min(300, Math.Max(1, Properties.Items.Count) * list.ItemHeight + 6);
            list.ItemCheck += (s, e) =>
            {
                var item = (CheckedListBoxItem)list.Items[e.Index];
                ItemCheck?.Invoke(this, new ItemCheckEventArgs(e.Index, e.NewValue, e.CurrentValue));
                _applyingChecks = true;
                item.CheckState = e.NewValue;
                _applyingChecks = false;
                BeginInvoke(new Action(UpdateFromChecks));
            };
            var host = new ToolStripControlHost(list) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = list.Size };
            var dropDown = new ToolStripDropDown { Padding = Padding.Empty };
            dropDown.Items.Add(host);
            dropDown.Closed += (s, e) => RaiseClosed(true);
            dropDown.Show(this, new Point(0, Height));
        }
    }

    /// <summary>The panel a PopupContainerEdit shows as its drop-down; OwnerEdit is the editor that opened it.</summary>
    public class PopupContainerControl : Panel
    {
        public PopupContainerEdit OwnerEdit { get; internal set; }
    }

    /// <summary>A text editor whose drop-down shows the PopupControl of its settings.</summary>
    public class PopupContainerEdit : TextEdit
    {
        private ToolStripDropDown _dropDown;

        public PopupContainerEdit() : this(new RepositoryItemPopupContainerEdit()) { }
        public PopupContainerEdit(RepositoryItemPopupContainerEdit properties) : base(properties) { TextBox.Click += (s, e) => ShowPopup(); }

        public new RepositoryItemPopupContainerEdit Properties => (RepositoryItemPopupContainerEdit)PropertiesCore;
        public bool IsPopupOpen => _dropDown != null && _dropDown.Visible;

        /// <summary>
        /// Only the QueryPopUp of the settings is raised here. The editor's own QueryPopUp,
        /// BeforePopup, Popup, CloseUp and Closed events never fire in this stub, unlike
        /// DevExpress, which raises them around the popup.
        /// </summary>
        public override void ShowPopup()
        {
            var popup = Properties.PopupControl;
            if (ReadOnly || popup == null) return;
            var args = new CancelEventArgs();
            Properties.RaiseQueryPopUp(this, args);
            if (args.Cancel) return;
            popup.OwnerEdit = this;
            var host = new ToolStripControlHost(popup) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = popup.Size };
            _dropDown = new ToolStripDropDown { Padding = Padding.Empty };
            _dropDown.Items.Add(host);
            _dropDown.Closed += (s, e) => { _dropDown.Items.Clear(); _dropDown = null; };
            _dropDown.Show(this, new Point(0, Height));
        }

        public override void ClosePopup() => _dropDown?.Close();
    }

    /// <summary>A drop-down that lists the rows of its data source; EditValue is the ValueMember of the chosen row.</summary>
    public class LookUpEdit : PopupBaseEdit
    {
        private readonly ComboBox _combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly List<object> _rows = new List<object>();

        public LookUpEdit() : this(new RepositoryItemLookUpEdit()) { }

        protected LookUpEdit(RepositoryItem properties) : base(properties)
        {
            _combo.SelectedIndexChanged += (s, e) =>
            {
                if (Syncing) return;
                var row = _combo.SelectedIndex >= 0 ? _rows[_combo.SelectedIndex] : null;
                OnInnerValueChanged(row == null ? null : LookUpProperties.GetRowValue(row, LookUpProperties.ValueMember));
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            };
            _combo.DropDown += (s, e) => { if (!RaiseOpening()) BeginInvoke(new Action(() => _combo.DroppedDown = false)); };
            _combo.DropDownClosed += (s, e) => RaiseClosed(true);
            AttachInner();
            LookUpProperties.DataChanged += (s, e) => SyncRows();
        }

        protected override Control InnerControl => _combo;
        internal RepositoryItemLookUpEditBase LookUpProperties => (RepositoryItemLookUpEditBase)PropertiesCore;
        public new RepositoryItemLookUpEdit Properties => (RepositoryItemLookUpEdit)PropertiesCore;

        public event EventHandler SelectedIndexChanged;

        public int ItemIndex
        {
            get => _combo.SelectedIndex;
            set => EditValue = value >= 0 && value < _rows.Count ? LookUpProperties.GetRowValue(_rows[value], LookUpProperties.ValueMember) : null;
        }

        public object GetSelectedDataRow() => ItemIndex >= 0 ? _rows[ItemIndex] : null;

        public object GetColumnValue(string fieldName)
        {
            var row = GetSelectedDataRow();
            return row == null ? null : LookUpProperties.GetRowValue(row, fieldName);
        }

        public override string Text
        {
            get => _combo.Text;
            set => EditValue = value;
        }

        private void SyncRows()
        {
            _rows.Clear();
            _rows.AddRange(LookUpProperties.GetRows());
            _combo.BeginUpdate();
            _combo.Items.Clear();
            foreach (var row in _rows) _combo.Items.Add(Convert.ToString(LookUpProperties.GetRowValue(row, LookUpProperties.DisplayMember)));
            _combo.EndUpdate();
            ShowEditValue(EditValue);
        }

        protected override void ShowEditValue(object value)
        {
            int index = _rows.FindIndex(r => Equals(Convert.ToString(LookUpProperties.GetRowValue(r, LookUpProperties.ValueMember)), Convert.ToString(value)) && value != null);
            _combo.SelectedIndex = index;
        }

        public override void ShowPopup() => _combo.DroppedDown = true;
        public override void ClosePopup() => _combo.DroppedDown = false;
    }

    /// <summary>A lookup whose list is a tree; shown here as a flat list of its data rows.</summary>
    public class TreeListLookUpEdit : LookUpEdit
    {
        public TreeListLookUpEdit() : base(new RepositoryItemTreeListLookUpEdit()) { }
        public new RepositoryItemTreeListLookUpEdit Properties => (RepositoryItemTreeListLookUpEdit)PropertiesCore;
    }

    /// <summary>A check box; EditValue is the Checked state.</summary>
    public class CheckEdit : BaseEdit
    {
        private readonly CheckBox _check = new CheckBox();

        public CheckEdit() : base(new RepositoryItemCheckEdit())
        {
            _check.CheckedChanged += (s, e) => { OnInnerValueChanged(_check.Checked); CheckedChanged?.Invoke(this, EventArgs.Empty); };
            AttachInner();
            SetEditValueCore(false, true);
        }

        protected override Control InnerControl => _check;
        public new RepositoryItemCheckEdit Properties => (RepositoryItemCheckEdit)PropertiesCore;
        public event EventHandler CheckedChanged;

        public bool Checked
        {
            get => EditValue is bool b && b;
            set => EditValue = value;
        }

        public CheckState CheckState
        {
            get => _check.CheckState;
            // Setting Indeterminate stores false in this stub, unlike DevExpress, where a
            // CheckEdit with AllowGrayed keeps the indeterminate state.
            set => EditValue = value == CheckState.Checked;
        }

        protected override void ShowEditValue(object value) => _check.Checked = value is bool b && b;

        protected override void ApplyProperties()
        {
            _check.Text = Properties.Caption;
            _check.Enabled = !Properties.ReadOnly;
        }

        public override string Text { get => Properties.Caption; set => Properties.Caption = value; }
    }

    /// <summary>A set of radio buttons; EditValue is the Value of the chosen item.</summary>
    public class RadioGroup : BaseEdit
    {
        private readonly TableLayoutPanel _panel = new TableLayoutPanel();
        private readonly List<RadioButton> _buttons = new List<RadioButton>();

        public RadioGroup() : base(new RepositoryItemRadioGroup())
        {
            AttachInner();
            Properties.Items.Changed += (s, e) => ApplyProperties();
        }

        protected override Control InnerControl => _panel;
        public new RepositoryItemRadioGroup Properties => (RepositoryItemRadioGroup)PropertiesCore;
        public event EventHandler SelectedIndexChanged;

        public int SelectedIndex
        {
            get => Properties.Items.FindIndex(i => Equals(i.Value, EditValue));
            set => EditValue = value >= 0 && value < Properties.Items.Count ? Properties.Items[value].Value : null;
        }

        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void ShowEditValue(object value)
        {
            int index = SelectedIndex;
            for (int i = 0; i < _buttons.Count; i++) _buttons[i].Checked = i == index;
        }

        protected override void ApplyProperties()
        {
            _panel.Controls.Clear();
            _buttons.Clear();
            _panel.ColumnCount = Math.Max(1, Properties.Columns == 0 ? Properties.Items.Count : Properties.Columns);
            foreach (var item in Properties.Items)
            {
                var button = new RadioButton { Text = item.Description, AutoSize = true, Enabled = item.Enabled && !Properties.ReadOnly };
                var value = item.Value;
                button.CheckedChanged += (s, e) => { if (button.Checked) OnInnerValueChanged(value); };
                _buttons.Add(button);
                _panel.Controls.Add(button);
            }
            ShowEditValue(EditValue);
        }
    }

    /// <summary>A track bar; EditValue and Value are the position.</summary>
    public class TrackBarControl : BaseEdit
    {
        private readonly TrackBar _bar = new TrackBar();

        public TrackBarControl() : base(new RepositoryItemTrackBar())
        {
            _bar.ValueChanged += (s, e) => { OnInnerValueChanged(_bar.Value); ValueChanged?.Invoke(this, EventArgs.Empty); };
            _bar.Scroll += (s, e) => Scroll?.Invoke(this, EventArgs.Empty);
            AttachInner();
            ApplyProperties();
            SetEditValueCore(0, true);
        }

        protected override Control InnerControl => _bar;
        public new RepositoryItemTrackBar Properties => (RepositoryItemTrackBar)PropertiesCore;
        public event EventHandler ValueChanged;
        public event EventHandler Scroll;

        public int Value
        {
            get => EditValue == null ? 0 : Convert.ToInt32(EditValue);
            set => EditValue = value;
        }

        protected override void ShowEditValue(object value)
        {
            int v = value == null ? 0 : Convert.ToInt32(value);
            _bar.Value = Math.Max(_bar.Minimum, Math.Min(_bar.Maximum, v));
        }

        protected override void ApplyProperties()
        {
            var p = Properties;
            _bar.Minimum = Math.Min(p.Minimum, p.Maximum);
            _bar.Maximum = Math.Max(p.Minimum, p.Maximum);
            _bar.TickFrequency = Math.Max(1, p.TickFrequency);
            _bar.TickStyle = p.TickStyle;
            _bar.Orientation = p.Orientation;
            _bar.SmallChange = Math.Max(1, p.SmallChange);
            _bar.LargeChange = Math.Max(1, p.LargeChange);
            _bar.Enabled = !p.ReadOnly;
        }
    }

    public class ListBoxControl : ListBox, ISupportInitialize
    {
        public ListBoxControl() { Items = new ListBoxItemCollection(base.Items); }

        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public new ListBoxItemCollection Items { get; }

        /// <summary>
        /// Only NoBorder is kept distinct here: every other BorderStyles value draws a Fixed3D
        /// border and reads back as Default in this stub, unlike DevExpress, which draws and
        /// returns each style that is set.
        /// </summary>
        public new BorderStyles BorderStyle
        {
            get => base.BorderStyle == System.Windows.Forms.BorderStyle.None ? BorderStyles.NoBorder : BorderStyles.Default;
            set => base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.Fixed3D;
        }
        public void BeginInit() { }
        public void EndInit() { }
    }

}

namespace DevExpress.Data.Mask
{
    /// <summary>Names the numeric mask kind for MaskSettings.Set("MaskManagerType", ...).</summary>
    public class NumericMaskManager
    {
    }
}

namespace DevExpress.XtraCharts.Designer
{
    using System.Windows.Forms;

    /// <summary>Stands in for the chart designer dialog: a property grid over the chart's series, diagram and titles.</summary>
    public class ChartDesigner : IDisposable
    {
        private readonly XtraCharts.ChartControl _chart;

        public ChartDesigner(XtraCharts.ChartControl chart) { _chart = chart; }

        public DialogResult ShowDialog()
        {
            using (var form = new Form { Text = "Chart Designer", Size = new System.Drawing.Size(600, 500), StartPosition = FormStartPosition.CenterParent })
            {
                var list = new ListBox { Dock = DockStyle.Left, Width = 180 };
                var grid = new PropertyGrid { Dock = DockStyle.Fill };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                var items = new List<object>();
                if (_chart.Diagram != null) items.Add(_chart.Diagram);
                items.Add(_chart.Legend);
                items.AddRange(_chart.Titles);
                items.AddRange(_chart.Series);
                foreach (var item in items) list.Items.Add(item is XtraCharts.Series s ? "Series " + s.Name : item is XtraCharts.ChartTitle t ? "Title " + t.Text : item.GetType().Name);
                list.SelectedIndexChanged += (s, e) => grid.SelectedObject = list.SelectedIndex >= 0 ? items[list.SelectedIndex] : null;
                form.Controls.Add(grid);
                form.Controls.Add(list);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                var result = form.ShowDialog();
                _chart.RefreshData();
                return result;
            }
        }

        public void Dispose() { }
    }
}
