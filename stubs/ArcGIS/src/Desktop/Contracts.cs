// Stand-in for the ArcGIS Pro add-in framework (ArcGIS.Desktop.Framework,
// ArcGIS.Desktop.Framework.Contracts, ArcGIS.Desktop.Framework.Dialogs,
// ArcGIS.Desktop.Framework.Controls): the plug-in base classes, the application's modules,
// states, tabs, current tool and dock panes, the host's own commands (Core.cs), and the add-in
// loading the host does from an add-in's Config.daml. Host dialogs have no window here: a message
// is written to the console and answered with its default result.
using System.ComponentModel;

using System.Runtime.CompilerServices;
using System.Xml.Linq;
using ArcGIS.Desktop.Framework.Contracts;

namespace ArcGIS.Desktop.Framework.Contracts
{
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }
        protected void NotifyPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> property) => NotifyPropertyChanged(((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);
        protected bool SetProperty<T>(ref T field, T value, System.Linq.Expressions.Expression<Func<T>> property) => SetProperty(ref field, value, ((System.Linq.Expressions.MemberExpression)property.Body).Member.Name);
    }

    /// <summary>A control of the ribbon, created by the host from the add-in's DAML.</summary>
    public abstract class PlugIn : PropertyChangedBase
    {
        private string _caption = "", _tooltip = "", _tooltipHeading = "", _disabledTooltip = "";
        private bool _enabled = true, _checked, _visible = true;
        private object? _largeImage, _smallImage;
        public string ID { get; internal set; } = "";
        public string Caption { get => _caption; set => SetProperty(ref _caption, value); }
        public string Tooltip { get => _tooltip; set => SetProperty(ref _tooltip, value); }
        public string TooltipHeading { get => _tooltipHeading; set => SetProperty(ref _tooltipHeading, value); }
        public string DisabledTooltip { get => _disabledTooltip; set => SetProperty(ref _disabledTooltip, value); }
        public bool Enabled { get => _enabled; set => SetProperty(ref _enabled, value); }
        public bool IsChecked { get => _checked; set => SetProperty(ref _checked, value); }
        public bool Checked { get => _checked; set => SetProperty(ref _checked, value); }
        public bool IsVisible { get => _visible; set => SetProperty(ref _visible, value); }
        public object? LargeImage { get => _largeImage; set => SetProperty(ref _largeImage, value); }
        public object? SmallImage { get => _smallImage; set => SetProperty(ref _smallImage, value); }
        protected internal virtual void OnUpdate() { }
        internal virtual void Run() { }
    }

    public abstract class Button : PlugIn
    {
        protected internal virtual void OnClick() { }
        internal override void Run() => OnClick();
    }

    public abstract class Tool : PlugIn
    {
        internal override void Run() => FrameworkApplication.SetCurrentToolAsync(ID).GetAwaiter().GetResult();
    }

    public class ComboBoxItem
    {
        public ComboBoxItem(string text, object? icon = null, string? tooltip = null) { Text = text; Icon = icon; Tooltip = tooltip; }
        public string Text { get; set; }
        public object? Icon { get; set; }
        public string? Tooltip { get; set; }
        public override string ToString() => Text;
    }

    public abstract class ComboBox : PlugIn
    {
        private object? _selectedItem;
        private string _text = "";
        public System.Collections.ObjectModel.ObservableCollection<ComboBoxItem> ItemCollection { get; } = new();
        public object? SelectedItem
        {
            get => _selectedItem;
            set { if (SetProperty(ref _selectedItem, value) && value is ComboBoxItem item) { _text = item.Text; OnSelectionChange(item); } }
        }
        public string Text { get => _text; set { if (SetProperty(ref _text, value)) OnTextChange(value); } }
        public bool IsEditable { get; set; }
        public int SelectedIndex
        {
            get => _selectedItem is ComboBoxItem item ? ItemCollection.IndexOf(item) : -1;
            set => SelectedItem = value >= 0 && value < ItemCollection.Count ? ItemCollection[value] : null;
        }
        public void Add(ComboBoxItem item) => ItemCollection.Add(item);
        public void Add(IEnumerable<ComboBoxItem> items) { foreach (var item in items) ItemCollection.Add(item); }
        public void Clear() { ItemCollection.Clear(); _selectedItem = null; }
        protected virtual void OnSelectionChange(ComboBoxItem item) { }
        protected virtual void OnTextChange(string text) { }
        protected internal virtual void OnDropDownOpened() { }
        internal override void Run() => OnDropDownOpened();
    }

    public abstract class CustomControl : PlugIn { }

    public abstract class Module : PropertyChangedBase
    {
        public string ID { get; internal set; } = "";
        protected internal virtual bool Initialize() => true;
        protected internal virtual void Uninitialize() { }
        protected internal virtual bool CanUnload() => true;
        protected internal virtual Func<Task>? ExecuteCommand(string id) => null;
    }

    /// <summary>A pane docked in the host's window; its view is WPF content that the host shows.</summary>
    public abstract class DockPane : PropertyChangedBase
    {
        private string _caption = "";
        private bool _visible;
        public string ID { get; internal set; } = "";
        public string DAMLID => ID;
        public string Caption { get => _caption; set => SetProperty(ref _caption, value); }
        public bool IsVisible => _visible;
        public object? Content { get; set; }
        public void Activate(bool focus = false) { _visible = true; OnShow(true); OnActivate(true); NotifyPropertyChanged(nameof(IsVisible)); }
        public void Hide() { if (!_visible) return; _visible = false; OnShow(false); NotifyPropertyChanged(nameof(IsVisible)); }
        protected virtual void OnShow(bool isVisible) { }
        protected virtual void OnActivate(bool isActive) { }
        protected internal virtual Task InitializeAsync() => Task.CompletedTask;
        protected internal virtual Task UninitializeAsync() => Task.CompletedTask;
    }
}

namespace ArcGIS.Desktop.Framework
{
    /// <summary>The host's handle on a DAML control: its caption and state, and its command.</summary>
    public interface IPlugInWrapper : System.Windows.Input.ICommand
    {
        string ID { get; }
        string Caption { get; set; }
        string Tooltip { get; set; }
        bool Enabled { get; set; }
        bool Checked { get; set; }
        bool IsChecked { get; set; }
    }

    /// <summary>The application's named states and conditions.</summary>
    public sealed class StateCollection
    {
        private readonly HashSet<string> _active = new(StringComparer.Ordinal);
        public void Activate(string id) { lock (_active) _active.Add(id); }
        public void Deactivate(string id) { lock (_active) _active.Remove(id); }
        public bool Contains(string id) { lock (_active) return _active.Contains(id); }
    }

    public sealed class DockPaneManager
    {
        internal readonly Dictionary<string, Func<DockPane>> Registered = new(StringComparer.Ordinal);
        private readonly Dictionary<string, DockPane> _created = new(StringComparer.Ordinal);
        /// <summary>The dock pane with this DAML id, created (and initialized) on first use; null if the add-in declares none.</summary>
        public DockPane? Find(string id)
        {
            lock (_created)
            {
                if (_created.TryGetValue(id, out var pane)) return pane;
                if (!Registered.TryGetValue(id, out var create)) return null;
                pane = create();
                pane.ID = id;
                _created[id] = pane;
                pane.InitializeAsync().GetAwaiter().GetResult();
                return pane;
            }
        }
        public bool IsDockPaneCreated(string id) { lock (_created) return _created.ContainsKey(id); }
    }

    public static partial class FrameworkApplication
    {
        private static readonly Dictionary<string, Module> Modules = new(StringComparer.Ordinal);
        // The host's own commands that add-ins run by id, then the add-ins' controls from their DAML.
        private static readonly Dictionary<string, Func<PlugIn>> PlugIns = new(StringComparer.Ordinal) { ["esri_notebookOpenButton"] = () => new ArcGIS.Desktop.Core.NotebookOpenButton() };
        private static readonly Dictionary<string, PlugInWrapper> Wrappers = new(StringComparer.Ordinal);
        // DAML conditions by id (the states each needs), and the condition each control names.
        private static readonly Dictionary<string, XElement> Conditions = new(StringComparer.Ordinal);
        private static readonly Dictionary<string, string> ControlConditions = new(StringComparer.Ordinal);

        public static StateCollection State { get; } = new();
        public static DockPaneManager DockPaneManager { get; } = new();
        public static string ActiveTab { get; private set; } = "";
        public static string CurrentTool { get; private set; } = "";
        public static object? Current => null;

        public static Module? FindModule(string id) { lock (Modules) return Modules.TryGetValue(id, out var module) ? module : null; }
        public static void ActivateTab(string id) => ActiveTab = id;

        /// <summary>Makes the tool with this DAML id current: the old tool is deactivated and the new one activated.</summary>
        public static async Task SetCurrentToolAsync(string id)
        {
            var old = CurrentTool;
            if (old == id) return;
            if (old.Length > 0 && GetPlugInWrapper(old) is PlugInWrapper { PlugIn: Mapping.MapTool previous }) await previous.OnToolDeactivateAsync(false);
            CurrentTool = id;
            if (GetPlugInWrapper(id) is PlugInWrapper { PlugIn: Mapping.MapTool next }) await next.OnToolActivateAsync(false);
        }

        public static IPlugInWrapper? GetPlugInWrapper(string id, bool create = false)
        {
            lock (Wrappers)
            {
                if (Wrappers.TryGetValue(id, out var wrapper)) return wrapper;
                if (!PlugIns.TryGetValue(id, out var factory)) return null;
                var plugIn = factory();
                plugIn.ID = id;
                return Wrappers[id] = new PlugInWrapper(plugIn, ControlConditions.TryGetValue(id, out var condition) ? condition : null);
            }
        }

        /// <summary>Context menus are WPF; the host builds them from DAML, which is not done here.</summary>
        public static System.Windows.Controls.ContextMenu? CreateContextMenu(string menuId) => null;

        /// <summary>
        /// Loads an add-in as the host does: reads its Config.daml, registers its buttons, tools,
        /// combo boxes, custom controls and dock panes by DAML id, then creates and initializes
        /// each module. Class names resolve in the add-in assembly, also under its default namespace.
        /// </summary>
        public static IReadOnlyList<Module> LoadAddIn(string configDamlPath, System.Reflection.Assembly addIn)
        {
            // The host is a WPF application, made on its UI thread before any add-in loads.
            if (System.Windows.Application.Current == null) new System.Windows.Application();
            var document = XDocument.Load(configDamlPath);
            var defaultNamespace = document.Root?.Attribute("defaultNamespace")?.Value ?? "";
            Type Resolve(string className) =>
                addIn.GetType(className) ?? addIn.GetType(defaultNamespace + "." + className)
                ?? Loadable(addIn).FirstOrDefault(type => type.Name == className.Split('.').Last())
                ?? throw new TypeLoadException($"{className} is not in {addIn.GetName().Name}.");
            object Create(Type type) => Activator.CreateInstance(type, true)!;
            foreach (var element in document.Descendants())
            {
                var id = element.Attribute("id")?.Value; var className = element.Attribute("className")?.Value;
                if (id is null || className is null) continue;
                switch (element.Name.LocalName)
                {
                    case "button": case "tool": case "comboBox": case "customControl":
                        lock (Wrappers)
                        {
                            PlugIns[id] = () => (PlugIn)Create(Resolve(className));
                            if (element.Attribute("condition")?.Value is { Length: > 0 } condition) ControlConditions[id] = condition;
                        }
                        break;
                    case "dockPane":
                        DockPaneManager.Registered[id] = () => (DockPane)Create(Resolve(className));
                        break;
                }
            }
            foreach (var element in document.Descendants().Where(element => element.Name.LocalName == "insertCondition"))
                lock (Wrappers) Conditions[element.Attribute("id")!.Value] = element;
            var loaded = new List<Module>();
            foreach (var element in document.Descendants().Where(element => element.Name.LocalName == "insertModule"))
            {
                var module = (Module)Create(Resolve(element.Attribute("className")!.Value));
                module.ID = element.Attribute("id")!.Value;
                lock (Modules) Modules[module.ID] = module;
                if (!module.Initialize()) throw new InvalidOperationException($"Module {module.ID} did not initialize.");
                loaded.Add(module);
            }
            return loaded;
        }

        private static IEnumerable<Type> Loadable(System.Reflection.Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException error) { return error.Types.Where(type => type is not null)!; }
        }

        /// <summary>
        /// Unloads the modules that allow it, as the host does when it closes: a module whose
        /// Uninitialize fails is reported and the host closes all the same.
        /// </summary>
        public static void UnloadAddIns()
        {
            List<Module> modules;
            lock (Modules) modules = Modules.Values.ToList();
            foreach (var module in modules.Where(module => module.CanUnload()))
            {
                try { module.Uninitialize(); }
                catch (Exception error) { Console.Error.WriteLine($"{module.ID} failed to unload: {error.Message}"); }
                lock (Modules) Modules.Remove(module.ID);
            }
        }

        /// <summary>
        /// A control with a DAML condition is enabled only while the condition holds: a condition
        /// id names an insertCondition (its states, and/or/not), any other id is a state.
        /// </summary>
        private static bool ConditionHolds(string id)
        {
            XElement? condition;
            lock (Wrappers) Conditions.TryGetValue(id, out condition);
            return condition is null ? State.Contains(id) : condition.Elements().All(Holds);
        }

        private static bool Holds(XElement element) => element.Name.LocalName switch
        {
            "state" => State.Contains(element.Attribute("id")!.Value),
            "or" => element.Elements().Any(Holds),
            "not" => !element.Elements().All(Holds),
            _ => element.Elements().All(Holds),
        };

        private sealed class PlugInWrapper : IPlugInWrapper
        {
            private readonly string? _condition;
            public PlugInWrapper(PlugIn plugIn, string? condition = null) { PlugIn = plugIn; _condition = condition; }
            public PlugIn PlugIn { get; }
            public string ID => PlugIn.ID;
            public string Caption { get => PlugIn.Caption; set => PlugIn.Caption = value; }
            public string Tooltip { get => PlugIn.Tooltip; set => PlugIn.Tooltip = value; }
            public bool Enabled { get => PlugIn.Enabled; set => PlugIn.Enabled = value; }
            public bool Checked { get => PlugIn.IsChecked; set => PlugIn.IsChecked = value; }
            public bool IsChecked { get => PlugIn.IsChecked; set => PlugIn.IsChecked = value; }
            public event EventHandler? CanExecuteChanged;
            public bool CanExecute(object? parameter)
            {
                if (_condition is not null && !ConditionHolds(_condition)) return false;
                PlugIn.OnUpdate();
                return PlugIn.Enabled;
            }
            public void Execute(object? parameter) => PlugIn.Run();
        }
    }
}

namespace ArcGIS.Desktop.Framework.Dialogs
{
    /// <summary>The host's message box: with no window here, the message goes to the console and the default answer is returned.</summary>
    public static class MessageBox
    {
        public static void Show(string messageText) => Console.WriteLine(messageText);
        public static void Show(string messageText, string caption) => Console.WriteLine(caption + ": " + messageText);
        public static System.Windows.MessageBoxResult Show(string messageText, string caption, System.Windows.MessageBoxButton button, System.Windows.MessageBoxImage icon = System.Windows.MessageBoxImage.None, System.Windows.MessageBoxResult defaultResult = System.Windows.MessageBoxResult.None)
        {
            Show(messageText, caption);
            return defaultResult != System.Windows.MessageBoxResult.None ? defaultResult : button is System.Windows.MessageBoxButton.OK or System.Windows.MessageBoxButton.OKCancel ? System.Windows.MessageBoxResult.OK : System.Windows.MessageBoxResult.Yes;
        }
    }
}

namespace ArcGIS.Desktop.Framework.Controls
{
    /// <summary>The host's WPF window base; WPF does not run here, so it is only compiled against.</summary>
    public class ProWindow : System.Windows.Window
    {
        public bool SaveWindowPosition { get; set; }
    }
}
