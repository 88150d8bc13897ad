// Stands in for DevExpress.XtraTab and DevExpress.XtraWizard (DevExpress WinForms, not served): tab pages on a
// TabControl, and wizard pages shown one at a time with Back, Next, Finish and Cancel buttons.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraTab
{
    public enum TabHeaderLocation { Top, Bottom, Left, Right }

    public enum ClosePageButtonShowMode { Default, InActiveTabPageHeader, InAllTabPageHeaders, InTabControlHeader }

    public class XtraTabPage : TabPage
    {
        private bool _pageVisible = true;

        public XtraTabPage() { UseVisualStyleBackColor = true; }
        public XtraTabPage(string text) : this() { Text = text; }

        internal XtraTabControl Owner { get; set; }
        internal int HiddenIndex { get; set; }

        /// <summary>Hides the page by taking it out of its tab control, and shows it again in its place.</summary>
        public bool PageVisible
        {
            get => _pageVisible;
            set
            {
                if (_pageVisible == value) return;
                _pageVisible = value;
                Owner?.OnPageVisibleChanged(this);
            }
        }

        public bool PageEnabled { get => Enabled; set => Enabled = value; }
        public bool ShowCloseButton { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        /// <summary>
        /// The header image and tooltip are only stored in this stub; DevExpress shows the image in
        /// the page's tab header and the tooltip when the pointer rests on that header.
        /// </summary>
        public Image Image { get; set; }
        public string Tooltip { get; set; }
    }

    public delegate void TabPageChangedEventHandler(object sender, TabPageChangedEventArgs e);

    public class TabPageChangedEventArgs : EventArgs
    {
        public TabPageChangedEventArgs(XtraTabPage prevPage, XtraTabPage page) { PrevPage = prevPage; Page = page; }
        public XtraTabPage PrevPage { get; }
        public XtraTabPage Page { get; }
    }

    public delegate void TabPageChangingEventHandler(object sender, TabPageChangingEventArgs e);

    public class TabPageChangingEventArgs : TabPageChangedEventArgs
    {
        public TabPageChangingEventArgs(XtraTabPage prevPage, XtraTabPage page) : base(prevPage, page) { }
        public bool Cancel { get; set; }
    }

    public class XtraTabPageCollection : IEnumerable<XtraTabPage>
    {
        private readonly XtraTabControl _owner;
        internal readonly List<XtraTabPage> All = new List<XtraTabPage>();

        internal XtraTabPageCollection(XtraTabControl owner) { _owner = owner; }

        public int Count => All.Count;
        public XtraTabPage this[int index] => All[index];

        public XtraTabPage Add() => Add("");
        public XtraTabPage Add(string text) { var page = new XtraTabPage(text); Add(page); return page; }

        public void Add(XtraTabPage page)
        {
            if (All.Contains(page)) return;
            All.Add(page);
            page.Owner = _owner;
            if (page.PageVisible) _owner.ShowPage(page);
        }

        public void AddRange(XtraTabPage[] pages) { foreach (var page in pages) Add(page); }
        public void Insert(int index, XtraTabPage page) { All.Insert(index, page); page.Owner = _owner; if (page.PageVisible) _owner.ShowPage(page); }
        public void Remove(XtraTabPage page) { All.Remove(page); _owner.TabPages.Remove(page); page.Owner = null; }
        public void RemoveAt(int index) => Remove(All[index]);
        public void Clear() { foreach (var page in All.ToList()) Remove(page); }
        public bool Contains(XtraTabPage page) => All.Contains(page);
        public int IndexOf(XtraTabPage page) => All.IndexOf(page);

        public IEnumerator<XtraTabPage> GetEnumerator() => All.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A tab control whose pages can be hidden; SelectedPageChanged reports the old and new page.</summary>
    public class XtraTabControl : TabControl, ISupportInitialize
    {
        private XtraTabPage _previous;
        private TabHeaderLocation _headerLocation;

        public XtraTabControl()
        {
            XtraTabPages = new XtraTabPageCollection(this);
        }

        internal XtraTabPageCollection XtraTabPages { get; }
        public new XtraTabPageCollection TabPages => XtraTabPages;
        internal TabPageCollection BaseTabPages => base.TabPages;

        public event TabPageChangedEventHandler SelectedPageChanged;
        public event TabPageChangingEventHandler SelectedPageChanging;
        /// <summary>
        /// This stub never raises CloseButtonClick and draws no close buttons, whatever
        /// ShowCloseButton or ClosePageButtonShowMode say; in DevExpress the event fires when a
        /// page close button shown under those settings is clicked.
        /// </summary>
        public event EventHandler CloseButtonClick;

        public ClosePageButtonShowMode ClosePageButtonShowMode { get; set; }

        /// <summary>The space around the pages (the control's padding, not the tab header padding).</summary>
        public new Padding Padding { get => ((Control)this).Padding; set => ((Control)this).Padding = value; }
        /// <summary>
        /// The page appearance, like each page's Appearance, is only stored in this stub and never
        /// applied to how pages look; DevExpress paints pages and headers with these settings.
        /// </summary>
        public AppearanceObject AppearancePage { get; } = new AppearanceObject();
        /// <summary>
        /// ShowTabHeader is only stored in this stub, so the headers always show; in DevExpress,
        /// False hides the tab headers.
        /// </summary>
        public DefaultBoolean ShowTabHeader { get; set; }

        public TabHeaderLocation HeaderLocation
        {
            get => _headerLocation;
            set
            {
                _headerLocation = value;
                Alignment = value == TabHeaderLocation.Bottom ? TabAlignment.Bottom : value == TabHeaderLocation.Left ? TabAlignment.Left : value == TabHeaderLocation.Right ? TabAlignment.Right : TabAlignment.Top;
            }
        }

        public XtraTabPage SelectedTabPage
        {
            get => SelectedTab as XtraTabPage;
            set { if (value != null && base.TabPages.Contains(value)) SelectedTab = value; }
        }

        public int SelectedTabPageIndex
        {
            get => SelectedTabPage == null ? -1 : XtraTabPages.IndexOf(SelectedTabPage);
            set { if (value >= 0 && value < XtraTabPages.Count) SelectedTabPage = XtraTabPages[value]; }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control is XtraTabPage page && !XtraTabPages.All.Contains(page)) { XtraTabPages.All.Add(page); page.Owner = this; }
        }

        internal void ShowPage(XtraTabPage page)
        {
            if (base.TabPages.Contains(page)) return;
            int position = 0;
            foreach (var other in XtraTabPages.All) { if (other == page) break; if (base.TabPages.Contains(other)) position++; }
            base.TabPages.Insert(position, page);
        }

        internal void OnPageVisibleChanged(XtraTabPage page)
        {
            if (page.PageVisible) ShowPage(page);
            else base.TabPages.Remove(page);
        }

        protected override void OnSelecting(TabControlCancelEventArgs e)
        {
            base.OnSelecting(e);
            if (SelectedPageChanging == null) return;
            var args = new TabPageChangingEventArgs(SelectedTab as XtraTabPage, e.TabPage as XtraTabPage);
            SelectedPageChanging(this, args);
            if (args.Cancel) e.Cancel = true;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            var current = SelectedTabPage;
            SelectedPageChanged?.Invoke(this, new TabPageChangedEventArgs(_previous, current));
            _previous = current;
        }

        public void BeginInit() { }
        public void EndInit() { _previous = SelectedTabPage; }
    }
}

namespace DevExpress.XtraWizard
{
    public enum WizardStyle { Wizard97, WizardAero }

    public enum WizardCommandButton { Cancel, Finish, Help, Next, Prev, Custom }

    public class BaseWizardPage : Panel
    {
        private string _text = "";

        public BaseWizardPage() { Dock = DockStyle.Fill; Visible = false; }

        public override string Text { get => _text; set { _text = value ?? ""; (Parent as WizardControl)?.UpdateHeader(); } }
        public bool AllowNext { get; set; } = true;
        public bool AllowBack { get; set; } = true;
        public bool AllowCancel { get; set; } = true;
        public bool AllowFinish { get; set; } = true;
        public WizardControl Owner => Parent as WizardControl;

        public event WizardPageValidatingEventHandler PageValidating;
        public event WizardPageInitEventHandler PageInit;
        public event WizardPageCommitEventHandler PageCommit;
        public event WizardPageRollbackEventHandler PageRollback;

        internal bool Validate(WizardCommandButton direction)
        {
            var args = new WizardPageValidatingEventArgs(direction);
            PageValidating?.Invoke(this, args);
            if (!args.Valid && !string.IsNullOrEmpty(args.ErrorText)) MessageBox.Show(args.ErrorText);
            return args.Valid;
        }

        internal void RaiseInit() => PageInit?.Invoke(this, EventArgs.Empty);
        internal void RaiseCommit() => PageCommit?.Invoke(this, EventArgs.Empty);
        internal void RaiseRollback() => PageRollback?.Invoke(this, EventArgs.Empty);
    }

    public class WizardPage : BaseWizardPage
    {
        /// <summary>
        /// The description is only stored in this stub, whose header shows just the page's Text;
        /// DevExpress shows the description beneath the title on interior pages.
        /// </summary>
        public string DescriptionText { get; set; }
    }

    public class WelcomeWizardPage : BaseWizardPage
    {
        /// <summary>
        /// The introduction and proceed texts are only stored in this stub and never drawn;
        /// DevExpress shows them on the welcome page.
        /// </summary>
        public string IntroductionText { get; set; }
        public string ProceedText { get; set; }
        public AppearanceObject AppearanceProceed { get; } = new AppearanceObject();
    }

    public class CompletionWizardPage : BaseWizardPage
    {
        public string FinishText { get; set; }
        public string ProceedText { get; set; }
    }

    public delegate void WizardPageValidatingEventHandler(object sender, WizardPageValidatingEventArgs e);

    public class WizardPageValidatingEventArgs : EventArgs
    {
        public WizardPageValidatingEventArgs(WizardCommandButton direction) { Direction = direction; }
        public WizardCommandButton Direction { get; }
        public bool Valid { get; set; } = true;
        public string ErrorText { get; set; }
    }

    public delegate void WizardPageInitEventHandler(object sender, EventArgs e);
    public delegate void WizardPageCommitEventHandler(object sender, EventArgs e);
    public delegate void WizardPageRollbackEventHandler(object sender, EventArgs e);

    public delegate void WizardCommandButtonClickEventHandler(object sender, WizardCommandButtonClickEventArgs e);

    public class WizardCommandButtonClickEventArgs : EventArgs
    {
        public WizardCommandButtonClickEventArgs(BaseWizardPage page) { Page = page; }
        public BaseWizardPage Page { get; }
        public bool Handled { get; set; }
    }

    public delegate void WizardPageChangingEventHandler(object sender, WizardPageChangingEventArgs e);

    public class WizardPageChangingEventArgs : EventArgs
    {
        public WizardPageChangingEventArgs(BaseWizardPage prevPage, BaseWizardPage page, Direction direction) { PrevPage = prevPage; Page = page; Direction = direction; }
        public BaseWizardPage PrevPage { get; }
        public BaseWizardPage Page { get; set; }
        public Direction Direction { get; }
        public bool Cancel { get; set; }
    }

    public delegate void WizardPageChangedEventHandler(object sender, WizardPageChangedEventArgs e);

    public class WizardPageChangedEventArgs : EventArgs
    {
        public WizardPageChangedEventArgs(BaseWizardPage prevPage, BaseWizardPage page, Direction direction) { PrevPage = prevPage; Page = page; Direction = direction; }
        public BaseWizardPage PrevPage { get; }
        public BaseWizardPage Page { get; }
        public Direction Direction { get; }
    }

    public enum Direction { Forward, Backward }

    public class WizardImageOptions
    {
        public Image Image { get; set; }
        public int ImageWidth { get; set; }
        public ImageLayout Layout { get; set; }
    }

    public class WizardPageCollection : IEnumerable<BaseWizardPage>
    {
        private readonly WizardControl _owner;
        internal WizardPageCollection(WizardControl owner) { _owner = owner; }

        private IEnumerable<BaseWizardPage> Pages => _owner.Controls.OfType<BaseWizardPage>().OrderBy(p => _owner.PageOrder(p));

        public int Count => Pages.Count();
        public BaseWizardPage this[int index] => Pages.ElementAt(index);
        public void Add(BaseWizardPage page) => _owner.AddPage(page);
        public void AddRange(BaseWizardPage[] pages) { foreach (var page in pages) Add(page); }
        public void Remove(BaseWizardPage page) => _owner.Controls.Remove(page);
        public int IndexOf(BaseWizardPage page) => Pages.ToList().IndexOf(page);
        public bool Contains(BaseWizardPage page) => Pages.Contains(page);

        public IEnumerator<BaseWizardPage> GetEnumerator() => Pages.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Shows its pages one at a time; Back and Next move between them, Finish and Cancel end the wizard.</summary>
    public class WizardControl : Control, ISupportInitialize
    {
        private readonly Panel _header = new Panel { Dock = DockStyle.Top, Height = 48, BackColor = Color.White };
        private readonly Label _title = new Label { Dock = DockStyle.Fill, Font = new Font(SystemFonts.DefaultFont.FontFamily, 11f, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(8, 0, 0, 0) };
        private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };
        private readonly Button _cancel = new Button { Text = "Cancel" };
        private readonly Button _finish = new Button { Text = "Finish" };
        private readonly Button _next = new Button { Text = "Next >" };
        private readonly Button _back = new Button { Text = "< Back" };
        private readonly List<BaseWizardPage> _order = new List<BaseWizardPage>();
        private BaseWizardPage _selected;

        public WizardControl()
        {
            Pages = new WizardPageCollection(this);
            _header.Controls.Add(_title);
            _buttons.Controls.AddRange(new Control[] { _cancel, _finish, _next, _back });
            Controls.Add(_header);
            Controls.Add(_buttons);
            _next.Click += (s, e) => GoForward();
            _back.Click += (s, e) => GoBack();
            _finish.Click += (s, e) => Finish();
            _cancel.Click += (s, e) => Cancel();
            Size = new Size(500, 350);
        }

        public WizardPageCollection Pages { get; }
        /// <summary>
        /// The wizard image options, and Image below, are only stored in this stub; no image is
        /// ever drawn, while DevExpress shows the image on its welcome and completion pages.
        /// </summary>
        public WizardImageOptions ImageOptions { get; } = new WizardImageOptions();
        /// <summary>
        /// WizardStyle is only stored in this stub, which lays out Wizard97 and WizardAero alike;
        /// in DevExpress the two styles look different.
        /// </summary>
        public WizardStyle WizardStyle { get; set; }
        public string NextText { get => _next.Text; set => _next.Text = value; }
        public string PreviousText { get => _back.Text; set => _back.Text = value; }
        public string FinishText { get => _finish.Text; set => _finish.Text = value; }
        public string CancelText { get => _cancel.Text; set => _cancel.Text = value; }
        public Image Image { get => ImageOptions.Image; set => ImageOptions.Image = value; }
        public bool UseCancelButton { get => _cancel.Visible; set => _cancel.Visible = value; }
        public bool UseAcceptButton { get; set; } = true;
        public bool UseCancelButtonVisible { get; set; } = true;
        public bool AllowPagePadding { get; set; } = true;

        public event WizardCommandButtonClickEventHandler NextClick;
        public event WizardCommandButtonClickEventHandler PrevClick;
        public event CancelEventHandler FinishClick;
        public event CancelEventHandler CancelClick;
        public event WizardPageChangingEventHandler SelectedPageChanging;
        public event WizardPageChangedEventHandler SelectedPageChanged;

        internal int PageOrder(BaseWizardPage page) { int i = _order.IndexOf(page); return i < 0 ? int.MaxValue : i; }

        internal void AddPage(BaseWizardPage page)
        {
            _order.Remove(page);
            _order.Add(page);
            if (!Controls.Contains(page)) Controls.Add(page);
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control is BaseWizardPage page)
            {
                if (!_order.Contains(page)) _order.Add(page);
                page.Visible = false;
                page.BringToFront();
                if (_selected == null) ShowPage(page);
            }
        }

        protected override void OnControlRemoved(ControlEventArgs e)
        {
            base.OnControlRemoved(e);
            if (e.Control is BaseWizardPage page) { _order.Remove(page); if (_selected == page) { _selected = null; if (_order.Count > 0) ShowPage(_order[0]); } }
        }

        public BaseWizardPage SelectedPage
        {
            get => _selected;
            set { if (value != null) ShowPage(value); }
        }

        public int SelectedPageIndex => _selected == null ? -1 : _order.IndexOf(_selected);

        private void ShowPage(BaseWizardPage page)
        {
            if (_selected == page) { UpdateButtons(); return; }
            if (_selected != null) _selected.Visible = false;
            _selected = page;
            page.Visible = true;
            page.BringToFront();
            page.RaiseInit();
            UpdateHeader();
            UpdateButtons();
        }

        internal void UpdateHeader() => _title.Text = _selected?.Text ?? "";

        private void UpdateButtons()
        {
            int index = SelectedPageIndex;
            bool last = index == _order.Count - 1;
            _back.Enabled = index > 0 && (_selected?.AllowBack ?? false);
            _next.Visible = !last && !(_selected is CompletionWizardPage);
            _next.Enabled = _selected?.AllowNext ?? false;
            _finish.Visible = last || _selected is CompletionWizardPage;
            _finish.Enabled = _selected?.AllowFinish ?? false;
            _cancel.Enabled = _selected?.AllowCancel ?? true;
        }

        /// <summary>Refreshes the buttons after the page's Allow settings changed.</summary>
        public void UpdateCommandButtons() => UpdateButtons();

        private bool ChangePage(BaseWizardPage target, Direction direction)
        {
            if (target == null) return false;
            var args = new WizardPageChangingEventArgs(_selected, target, direction);
            SelectedPageChanging?.Invoke(this, args);
            if (args.Cancel || args.Page == null) return false;
            var prev = _selected;
            ShowPage(args.Page);
            SelectedPageChanged?.Invoke(this, new WizardPageChangedEventArgs(prev, args.Page, direction));
            return true;
        }

        public bool SelectNextPage()
        {
            int index = SelectedPageIndex;
            return index + 1 < _order.Count && ChangePage(_order[index + 1], Direction.Forward);
        }

        public bool SelectPrevPage()
        {
            int index = SelectedPageIndex;
            return index > 0 && ChangePage(_order[index - 1], Direction.Backward);
        }

        private void GoForward()
        {
            if (_selected != null && !_selected.Validate(WizardCommandButton.Next)) return;
            var args = new WizardCommandButtonClickEventArgs(_selected);
            NextClick?.Invoke(this, args);
            if (args.Handled) return;
            _selected?.RaiseCommit();
            SelectNextPage();
        }

        private void GoBack()
        {
            var args = new WizardCommandButtonClickEventArgs(_selected);
            PrevClick?.Invoke(this, args);
            if (args.Handled) return;
            _selected?.RaiseRollback();
            SelectPrevPage();
        }

        private void Finish()
        {
            if (_selected != null && !_selected.Validate(WizardCommandButton.Finish)) return;
            var args = new CancelEventArgs();
            FinishClick?.Invoke(this, args);
            if (args.Cancel) return;
            _selected?.RaiseCommit();
            var form = FindForm();
            if (form != null && form.Modal) form.DialogResult = DialogResult.OK;
        }

        private void Cancel()
        {
            var args = new CancelEventArgs();
            CancelClick?.Invoke(this, args);
            if (args.Cancel) return;
            var form = FindForm();
            if (form != null && form.Modal) form.DialogResult = DialogResult.Cancel;
        }

        public void PerformClick(WizardCommandButton button)
        {
            switch (button)
            {
                case WizardCommandButton.Next: GoForward(); break;
                case WizardCommandButton.Prev: GoBack(); break;
                case WizardCommandButton.Finish: Finish(); break;
                case WizardCommandButton.Cancel: Cancel(); break;
            }
        }

        public void BeginInit() { }
        public void EndInit() { if (_selected != null) ShowPage(_selected); UpdateButtons(); }
    }
}
