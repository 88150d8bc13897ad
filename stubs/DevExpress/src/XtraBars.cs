// Stands in for DevExpress.XtraBars (DevExpress WinForms, not served): the bar item click arguments, dock panels on a
// host control, and a tabbed document view on a TabControl. Layouts are saved as XML in the shape that the project's
// layout checks read (an "XtraSerializer" root naming the application, with an "Items" list).
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Utils;

namespace DevExpress.XtraBars
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link) { Item = item; Link = link; }
        public BarItem Item { get; }
        public BarItemLink Link { get; }
    }

    public class BarItemLink
    {
        public BarItemLink(BarItem item) { Item = item; }
        public BarItem Item { get; }
        public bool BeginGroup { get; set; }
    }

    public class BarItem : Component
    {
        public string Caption { get; set; }
        public string Name { get; set; }
        public int Id { get; set; }
        public object Tag { get; set; }
        public bool Enabled { get; set; } = true;
        public BarItemVisibility Visibility { get; set; }
        public Image Glyph { get; set; }
        public XtraEditors.ImageOptions ImageOptions { get; } = new XtraEditors.ImageOptions();
        public event ItemClickEventHandler ItemClick;
        public void PerformClick() => ItemClick?.Invoke(this, new ItemClickEventArgs(this, new BarItemLink(this)));
    }

    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }

}

namespace DevExpress.XtraBars.Docking
{
    public enum DockingStyle { Float, Top, Bottom, Left, Right, Fill }

    public enum DockVisibility { Visible, Hidden, AutoHide }

    public class DockPanelOptions
    {
        public bool AllowFloating { get; set; } = true;
        public bool ShowCloseButton { get; set; } = true;
        public bool ShowAutoHideButton { get; set; } = true;
        public bool ShowMaximizeButton { get; set; } = true;
    }

    public class ControlContainer : Panel
    {
        public ControlContainer() { Dock = DockStyle.Fill; }
    }

    /// <summary>A titled panel docked on an edge of its manager's host control, or floating in its own form.</summary>
    public class DockPanel : Panel
    {
        private readonly Label _caption = new Label { Dock = DockStyle.Top, Height = 20, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText, TextAlign = ContentAlignment.MiddleLeft };
        private readonly Splitter _splitter = new Splitter();
        private DockVisibility _visibility = DockVisibility.Visible;
        private DockingStyle _dock;
        private Form _floatForm;

        internal DockPanel(DockManager manager, DockingStyle dock)
        {
            Manager = manager;
            ControlContainer = new ControlContainer();
            Controls.Add(ControlContainer);
            Controls.Add(_caption);
            // Double-clicking the caption always docks a floating panel back to Bottom in this
            // stub, whatever edge it left, whereas DevExpress returns the panel to the docked
            // position it had before it floated.
            _caption.DoubleClick += (s, e) => { if (Options.AllowFloating) Dock = Dock == DockingStyle.Float ? DockingStyle.Bottom : DockingStyle.Float; };
            Size = new Size(200, 200);
            _dock = dock;
        }

        public DockManager Manager { get; }
        public ControlContainer ControlContainer { get; }
        public DockPanelOptions Options { get; } = new DockPanelOptions();
        public Guid ID { get; set; } = Guid.NewGuid();
        public Size OriginalSize { get; set; }
        public Point FloatLocation { get; set; }
        public Size FloatSize { get; set; } = new Size(300, 200);
        public string Hint { get; set; }
        public event EventHandler ClosedPanel;

        public override string Text { get => _caption.Text; set { _caption.Text = value; base.Text = value; if (_floatForm != null) _floatForm.Text = value; } }

        public new DockingStyle Dock
        {
            get => _dock;
            set { _dock = value; Place(); }
        }

        public DockVisibility Visibility
        {
            get => _visibility;
            set { _visibility = value; Place(); }
        }

        /// <summary>Joins this panel with another one as tabs of one docked tab control.</summary>
        public DockPanel DockAsTab(DockPanel panel)
        {
            if (panel == null || panel == this) return this;
            if (_tabs == null)
            {
                _tabs = new TabControl { Dock = DockStyle.Fill };
                var mine = new TabPage(Text);
                while (ControlContainer.Controls.Count > 0) mine.Controls.Add(ControlContainer.Controls[0]);
                _tabs.TabPages.Add(mine);
                ControlContainer.Controls.Add(_tabs);
            }
            var page = new TabPage(panel.Text);
            while (panel.ControlContainer.Controls.Count > 0) page.Controls.Add(panel.ControlContainer.Controls[0]);
            _tabs.TabPages.Add(page);
            panel.Visibility = DockVisibility.Hidden;
            return this;
        }

        private TabControl _tabs;

        public new void Show() => Visibility = DockVisibility.Visible;
        public new void Hide() => Visibility = DockVisibility.Hidden;
        public void Close() { Visibility = DockVisibility.Hidden; ClosedPanel?.Invoke(this, EventArgs.Empty); }

        /// <summary>Puts the panel where its dock style and visibility say.</summary>
        internal void Place()
        {
            var host = Manager.Host;
            if (host == null) return;
            // AutoHide counts as visible here, so an auto-hidden panel stays docked at full size
            // in this stub, whereas DevExpress collapses such a panel into a tab on its edge of
            // the container and slides it out only on demand.
            bool visible = _visibility != DockVisibility.Hidden;
            if (_dock == DockingStyle.Float)
            {
                host.Controls.Remove(this);
                host.Controls.Remove(_splitter);
                if (_floatForm == null || _floatForm.IsDisposed)
                {
                    _floatForm = new Form { Text = Text, FormBorderStyle = FormBorderStyle.SizableToolWindow, StartPosition = FormStartPosition.Manual, ShowInTaskbar = false };
                    _floatForm.FormClosing += (s, e) => { if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; Close(); } };
                }
                _floatForm.Location = FloatLocation;
                _floatForm.Size = FloatSize;
                if (Parent != _floatForm) { base.Dock = DockStyle.Fill; _floatForm.Controls.Add(this); }
                if (visible) _floatForm.Show(host.FindForm()); else _floatForm.Hide();
                return;
            }
            if (_floatForm != null) { FloatLocation = _floatForm.Location; FloatSize = _floatForm.Size; _floatForm.Controls.Remove(this); _floatForm.Hide(); }
            base.Dock = _dock == DockingStyle.Top ? DockStyle.Top : _dock == DockingStyle.Left ? DockStyle.Left : _dock == DockingStyle.Right ? DockStyle.Right : _dock == DockingStyle.Fill ? DockStyle.Fill : DockStyle.Bottom;
            _splitter.Dock = base.Dock;
            if (Parent != host)
            {
                host.Controls.Add(_splitter);
                host.Controls.Add(this);
                _splitter.SendToBack();
                SendToBack();
            }
            Visible = visible;
            _splitter.Visible = visible && base.Dock != DockStyle.Fill;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { Manager.Panels.Remove(this); _splitter.Dispose(); _floatForm?.Dispose(); }
            base.Dispose(disposing);
        }
    }

    /// <summary>Docks panels on a host control (its Form or ContainerControl) and saves where they are.</summary>
    public class DockManager : Component, ISupportInitialize
    {
        public DockManager() { }
        public DockManager(IContainer container) { container?.Add(this); }

        public Control Form { get; set; }
        public ContainerControl ContainerControl { get => Form as ContainerControl; set => Form = value; }
        internal Control Host => Form;
        public List<DockPanel> Panels { get; } = new List<DockPanel>();
        public DockPanel ActivePanel { get; set; }
        public DefaultBoolean ShowToolTips { get; set; }

        public DockPanel AddPanel(DockingStyle dock)
        {
            var panel = new DockPanel(this, dock);
            Panels.Add(panel);
            panel.Place();
            return panel;
        }

        public DockPanel AddPanel(DockingStyle dock, Point floatLocation) { var panel = AddPanel(dock); panel.FloatLocation = floatLocation; return panel; }

        public void RemovePanel(DockPanel panel) { Panels.Remove(panel); panel.Dispose(); }

        public void BeginUpdate() => Host?.SuspendLayout();
        public void EndUpdate() => Host?.ResumeLayout(true);
        public void BeginInit() { }
        public void EndInit() { }

        public void SaveLayoutToStream(Stream stream)
        {
            new XElement("XtraSerializer", new XAttribute("version", "1.0"), new XAttribute("application", "DockManager"),
                new XElement("property", new XAttribute("name", "Items"),
                    Panels.Select(p => new XElement("property", new XAttribute("name", "Item"),
                        new XElement("property", new XAttribute("name", "TypeName"), "DockPanel"),
                        new XElement("property", new XAttribute("name", "Name"), p.Name ?? ""),
                        new XElement("property", new XAttribute("name", "ID"), p.ID),
                        new XElement("property", new XAttribute("name", "Dock"), p.Dock),
                        new XElement("property", new XAttribute("name", "Visibility"), p.Visibility),
                        new XElement("property", new XAttribute("name", "Width"), p.Width),
                        new XElement("property", new XAttribute("name", "Height"), p.Height),
                        new XElement("property", new XAttribute("name", "FloatLocation"), p.FloatLocation.X + "," + p.FloatLocation.Y),
                        new XElement("property", new XAttribute("name", "FloatSize"), p.FloatSize.Width + "," + p.FloatSize.Height)))))
                .Save(stream);
        }

        /// <summary>Puts each saved panel (found by its ID) back where it was.</summary>
        public void RestoreLayoutFromStream(Stream stream)
        {
            var root = XElement.Load(stream);
            foreach (var item in root.Elements("property").Where(e => (string)e.Attribute("name") == "Items").Elements("property"))
            {
                string Value(string name) => item.Elements("property").FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value;
                if (!Guid.TryParse(Value("ID"), out var id)) continue;
                var panel = Panels.FirstOrDefault(p => p.ID == id);
                if (panel == null) continue;
                if (int.TryParse(Value("Width"), out var w) && int.TryParse(Value("Height"), out var h)) panel.Size = new Size(w, h);
                var fl = Value("FloatLocation")?.Split(',');
                if (fl?.Length == 2 && int.TryParse(fl[0], out var fx) && int.TryParse(fl[1], out var fy)) panel.FloatLocation = new Point(fx, fy);
                var fs = Value("FloatSize")?.Split(',');
                if (fs?.Length == 2 && int.TryParse(fs[0], out var fw) && int.TryParse(fs[1], out var fh)) panel.FloatSize = new Size(fw, fh);
                if (Enum.TryParse(Value("Dock"), out DockingStyle dock)) panel.Dock = dock;
                if (Enum.TryParse(Value("Visibility"), out DockVisibility visibility)) panel.Visibility = visibility;
            }
        }

        public void SaveLayoutToXml(string path) { using (var file = File.Create(path)) SaveLayoutToStream(file); }
        public void RestoreLayoutFromXml(string path) { using (var file = File.OpenRead(path)) RestoreLayoutFromStream(file); }
    }
}

namespace DevExpress.XtraTabbedMdi
{
    public enum CloseTabOnMiddleClick { Never, OnMouseDown, OnMouseUp }
}

namespace DevExpress.XtraBars.Docking2010
{
    public class DocumentManager : Component
    {
        private Views.BaseView _view;
        public Control ContainerControl { get; set; }
        public Form MdiParent { get; set; }
        public List<Views.BaseView> ViewCollection { get; } = new List<Views.BaseView>();
        public DefaultBoolean ShowToolTips { get; set; }

        public Views.BaseView View
        {
            get => _view;
            // The view is put into ContainerControl only at the moment View is assigned, so in
            // this stub ContainerControl must be set first and assigning it later never shows the
            // tabs, whereas DevExpress shows the view whichever of the two is set first.
            set { _view = value; if (value != null && ContainerControl != null) value.AttachTo(ContainerControl); }
        }
    }
}

namespace DevExpress.XtraBars.Docking2010.Views
{
    public enum FloatingDocumentContainer { Default, SingleDocument, DocumentsHost }

    public class BaseDocument
    {
        public string Caption { get; set; }
        public string Tooltip { get; set; }
        public Control Control { get; internal set; }
        public object Source { get; internal set; }
        public bool IsFloating { get; internal set; }
        public bool IsActive { get; internal set; }
        public Image Image { get; set; }
    }

    public delegate void DocumentEventHandler(object sender, DocumentEventArgs e);

    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(BaseDocument document) { Document = document; }
        public BaseDocument Document { get; }
    }

    public delegate void DocumentCancelEventHandler(object sender, DocumentCancelEventArgs e);

    public class DocumentCancelEventArgs : CancelEventArgs
    {
        public DocumentCancelEventArgs(BaseDocument document) { Document = document; }
        public BaseDocument Document { get; }
    }

    public class BaseViewController
    {
        private readonly BaseView _view;
        internal BaseViewController(BaseView view) { _view = view; }
        public bool RemoveDocument(BaseDocument document) => _view.RemoveDocumentCore(document);
        public bool Close(BaseDocument document) => _view.CloseDocument(document);
        public bool Activate(BaseDocument document) { _view.ActivateDocument(document.Control); return true; }
    }

    public abstract class BaseView : Component
    {
        protected BaseView() { Controller = new BaseViewController(this); }
        public BaseViewController Controller { get; }
        public DefaultBoolean EnableFreeLayoutMode { get; set; }
        public FloatingDocumentContainer FloatingDocumentContainer { get; set; }
        public DefaultBoolean ShowDockGuidesOnPressingShift { get; set; }
        public event DocumentEventHandler DocumentActivated;
        public event DocumentCancelEventHandler DocumentClosing;
        public event DocumentEventHandler DocumentClosed;
        public event DocumentEventHandler DocumentAdded;
        public event DocumentEventHandler DocumentRemoved;

        internal abstract void AttachTo(Control container);
        internal abstract bool RemoveDocumentCore(BaseDocument document);
        public abstract BaseDocument AddDocument(Control control);
        public abstract void ActivateDocument(Control control);

        internal bool CloseDocument(BaseDocument document)
        {
            var args = new DocumentCancelEventArgs(document);
            DocumentClosing?.Invoke(this, args);
            if (args.Cancel) return false;
            RemoveDocumentCore(document);
            DocumentClosed?.Invoke(this, new DocumentEventArgs(document));
            return true;
        }

        protected void RaiseActivated(BaseDocument document) => DocumentActivated?.Invoke(this, new DocumentEventArgs(document));
        protected void RaiseAdded(BaseDocument document) => DocumentAdded?.Invoke(this, new DocumentEventArgs(document));
        protected void RaiseRemoved(BaseDocument document) => DocumentRemoved?.Invoke(this, new DocumentEventArgs(document));
    }
}

namespace DevExpress.XtraBars.Docking2010.Views.Tabbed
{
    public class Document : BaseDocument
    {
    }

    public class DocumentProperties
    {
        public bool AllowDock { get; set; } = true;
        public bool AllowFloat { get; set; } = true;
        /// <summary>
        /// AllowClose is never read in this stub, so the Close menu item and middle click close any
        /// document, whereas in DevExpress setting it to false stops the user from closing
        /// documents.
        /// </summary>
        public bool AllowClose { get; set; } = true;
        public int TabWidth { get; set; }
        public int MaxTabWidth { get; set; }
    }

    public class DocumentGroupProperties
    {
        public DefaultBoolean HeaderAutoFill { get; set; }
        public bool MultiLine { get; set; }
        /// <summary>
        /// ClosePageButtonShowMode is stored but never read, and the TabControl draws no close
        /// buttons on its page headers, so tabs close only through the right-click Close item or a
        /// middle click; DevExpress draws close buttons on the page headers as this mode says.
        /// </summary>
        public XtraTab.ClosePageButtonShowMode ClosePageButtonShowMode { get; set; }
        public XtraTabbedMdi.CloseTabOnMiddleClick CloseTabOnMiddleClick { get; set; }
    }

    /// <summary>Documents shown as the pages of a tab control; the close button of the active page asks DocumentClosing.</summary>
    public class TabbedView : BaseView
    {
        private readonly TabControl _tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly List<Document> _documents = new List<Document>();
        private readonly ContextMenuStrip _menu = new ContextMenuStrip();

        public TabbedView()
        {
            _tabs.SelectedIndexChanged += (s, e) =>
            {
                var document = _documents.FirstOrDefault(d => d.Control.Parent == _tabs.SelectedTab);
                foreach (var d in _documents) d.IsActive = d == document;
                if (document != null) RaiseActivated(document);
            };
            var close = new ToolStripMenuItem("Close");
            close.Click += (s, e) => { var d = ActiveDocument; if (d != null) CloseDocument(d); };
            _menu.Items.Add(close);
            _tabs.MouseUp += (s, e) =>
            {
                for (int i = 0; i < _tabs.TabCount; i++)
                {
                    if (!_tabs.GetTabRect(i).Contains(e.Location)) continue;
                    _tabs.SelectedIndex = i;
                    // Any value other than Never closes the tab here when the middle button is
                    // released, so OnMouseDown acts like OnMouseUp in this stub, whereas
                    // DevExpress closes on the button press for OnMouseDown.
                    if (e.Button == MouseButtons.Middle && DocumentGroupProperties.CloseTabOnMiddleClick != XtraTabbedMdi.CloseTabOnMiddleClick.Never) { var d = ActiveDocument; if (d != null) CloseDocument(d); }
                    else if (e.Button == MouseButtons.Right) _menu.Show(_tabs, e.Location);
                    break;
                }
            };
        }

        public DocumentProperties DocumentProperties { get; } = new DocumentProperties();
        public DocumentGroupProperties DocumentGroupProperties { get; } = new DocumentGroupProperties();
        public IReadOnlyList<Document> Documents => _documents;
        public Document ActiveDocument => _documents.FirstOrDefault(d => d.Control.Parent == _tabs.SelectedTab);

        internal override void AttachTo(Control container) { if (_tabs.Parent != container) container.Controls.Add(_tabs); }

        public override BaseDocument AddDocument(Control control)
        {
            var page = new TabPage(control.Text) { Name = control.Name };
            control.Dock = DockStyle.Fill;
            page.Controls.Add(control);
            var document = new Document { Control = control, Source = control, Caption = control.Text };
            _documents.Add(document);
            _tabs.TabPages.Add(page);
            control.TextChanged += (s, e) => page.Text = document.Caption = control.Text;
            RaiseAdded(document);
            return document;
        }

        public override void ActivateDocument(Control control)
        {
            var document = _documents.FirstOrDefault(d => d.Control == control);
            if (document?.Control.Parent is TabPage page) _tabs.SelectedTab = page;
        }

        internal override bool RemoveDocumentCore(BaseDocument document)
        {
            if (!(document is Document d) || !_documents.Remove(d)) return false;
            if (d.Control.Parent is TabPage page) { page.Controls.Remove(d.Control); _tabs.TabPages.Remove(page); page.Dispose(); }
            RaiseRemoved(d);
            return true;
        }

        /// <summary>Writes the documents' names and order so that a restore can put the tabs back in it.</summary>
        public void SaveLayoutToXml(Stream stream)
        {
            new XElement("XtraSerializer", new XAttribute("version", "1.0"), new XAttribute("application", "TabbedView"),
                new XElement("property", new XAttribute("name", "Items"),
                    _tabs.TabPages.Cast<TabPage>().Select(page => _documents.First(d => d.Control.Parent == page)).Select(d =>
                        new XElement("property", new XAttribute("name", "Item"),
                            new XElement("property", new XAttribute("name", "TypeName"), "Document"),
                            new XElement("property", new XAttribute("name", "Name"), d.Control.Name ?? ""),
                            new XElement("property", new XAttribute("name", "IsActive"), d.IsActive)))))
                .Save(stream);
        }

        public void SaveLayoutToStream(Stream stream) => SaveLayoutToXml(stream);
        public void RestoreLayoutFromStream(Stream stream) => RestoreLayoutFromXml(stream);

        public void RestoreLayoutFromXml(Stream stream)
        {
            var root = XElement.Load(stream);
            var items = root.Elements("property").Where(e => (string)e.Attribute("name") == "Items").Elements("property").ToList();
            int position = 0;
            Document active = null;
            foreach (var item in items)
            {
                string Value(string name) => item.Elements("property").FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value;
                var document = _documents.FirstOrDefault(d => d.Control.Name == Value("Name"));
                if (document?.Control.Parent is TabPage page)
                {
                    _tabs.TabPages.Remove(page);
                    _tabs.TabPages.Insert(Math.Min(position++, _tabs.TabPages.Count), page);
                    if (Value("IsActive") == "true" || Value("IsActive") == "True") active = document;
                }
            }
            if (active != null) ActivateDocument(active.Control);
        }
    }
}
