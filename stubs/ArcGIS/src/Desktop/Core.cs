// Stand-in for the ArcGIS Pro project and geoprocessing API (ArcGIS.Desktop.Core,
// ArcGIS.Desktop.Core.Events, ArcGIS.Desktop.Core.Geoprocessing): the open project with its items
// (maps, layouts, styles) and events, the Catalog pane as its selection of the project's items, and
// the host's Open notebook command, which opens a notebook pane for the selected notebook (the
// notebook view's cells and kernel are the host's and are not here). Geoprocessing runs the tools
// of GeoprocessingTools.cs; any other tool call returns a failed result that says the tool did not
// run here.
using System.Collections;
using System.Globalization;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;

namespace ArcGIS.Desktop.Core
{
    public interface IProjectItem
    {
        string Name { get; }
        string Path { get; }
    }

    public abstract class Item : IProjectItem
    {
        protected Item(string name, string path, string type) { Name = name; Path = path; Type = type; }
        public string Name { get; internal set; }
        public string Path { get; internal set; }
        public string Type { get; }
        public string TypeID => Type;
    }

    /// <summary>A project item for a folder, file or geodatabase on disk.</summary>
    public sealed class PathItem : Item
    {
        internal PathItem(string path) : base(System.IO.Path.GetFileName(path.TrimEnd('/', '\\')), path, System.IO.Path.GetExtension(path).ToLowerInvariant() == ".gdb" ? "GDB" : Directory.Exists(path) ? "Folder" : "File") { }
    }

    public sealed class ItemFactory
    {
        public enum ItemType { PathItem, PortalItem }
        public static ItemFactory Instance { get; } = new();
        /// <summary>
        /// The type argument is ignored and a PathItem is always made, so no portal item can be
        /// created, unlike ArcGIS.
        /// </summary>
        public Item Create(string path, ItemType type = ItemType.PathItem) => new PathItem(path);
    }

    /// <summary>The Catalog pane's project view: the open project's items selected in it.</summary>
    public interface IProjectWindow
    {
        IEnumerable<Item> SelectedItems { get; }
        void ClearSelection();
        Task SelectItemAsync(Item item);
    }

    /// <summary>The host's one Catalog pane, as its selection; an item is selectable while the open project holds it.</summary>
    internal sealed class CatalogPane : IProjectWindow
    {
        private readonly List<Item> _selected = new();
        internal static CatalogPane Instance { get; } = new();
        private static bool InProject(Item item) => Project.Current?.GetItems<Item>().Contains(item) == true;
        public IEnumerable<Item> SelectedItems => _selected.Where(InProject).ToList();
        public void ClearSelection() => _selected.Clear();
        public Task SelectItemAsync(Item item)
        {
            if (InProject(item) && !_selected.Contains(item)) _selected.Add(item);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The host's Open notebook command (esri_notebookOpenButton): enabled while exactly one notebook
    /// (.ipynb) is selected in the Catalog pane, it opens that notebook's pane, or activates the one
    /// already open for it. The pane stands for the host's notebook view, whose cells and kernel are
    /// not rebuilt here.
    /// </summary>
    internal sealed class NotebookOpenButton : ArcGIS.Desktop.Framework.Contracts.Button
    {
        private static Item? Selected => CatalogPane.Instance.SelectedItems.ToList() is { Count: 1 } items
            && System.IO.Path.GetExtension(items[0].Path).Equals(".ipynb", StringComparison.OrdinalIgnoreCase) ? items[0] : null;
        protected internal override void OnUpdate() => Enabled = Selected is not null;
        protected internal override void OnClick()
        {
            if (Selected is not { } item) return;
            var open = ArcGIS.Desktop.Framework.FrameworkApplication.Panes.Find(NotebookPane.Id).OfType<NotebookPane>()
                .FirstOrDefault(pane => string.Equals(pane.Path, item.Path, StringComparison.OrdinalIgnoreCase));
            if (open is not null) open.Activate();
            else ArcGIS.Desktop.Framework.FrameworkApplication.Panes.Add(new NotebookPane(item));
        }
    }

    /// <summary>A notebook's pane (esri_geoprocessing_proNotebookPane): its caption and file; the view in it is the host's.</summary>
    internal sealed class NotebookPane : ArcGIS.Desktop.Framework.Pane
    {
        internal const string Id = "esri_geoprocessing_proNotebookPane";
        public NotebookPane(Item item) : base(item.Name) { Path = item.Path; ContentID = Id; }
        public string Path { get; }
    }

    public sealed class GeneralOptions
    {
        public bool CreateProjectBackups { get; set; } = true;
    }

    /// <summary>The application's option settings.</summary>
    public static class ApplicationOptions
    {
        public static GeneralOptions GeneralOptions { get; } = new();
    }

    public sealed class CreateProjectSettings
    {
        public string Name { get; set; } = "";
        public string LocationPath { get; set; } = "";
        public string? TemplatePath { get; set; }
        public bool CreateNewProjectFolder { get; set; } = true;
    }

    /// <summary>The open project: its file, home folder, default geodatabase and items.</summary>
    public sealed class Project
    {
        private readonly List<IProjectItem> _items = new();

        private Project(string path)
        {
            Path = System.IO.Path.GetFullPath(path);
            Name = System.IO.Path.GetFileNameWithoutExtension(Path);
            HomeFolderPath = Directory.Exists(Path) ? Path : System.IO.Path.GetDirectoryName(Path)!;
            DefaultGeodatabasePath = System.IO.Path.Combine(HomeFolderPath, Name + ".gdb");
            // Every host project has its default geodatabase, made with the project when missing.
            Directory.CreateDirectory(DefaultGeodatabasePath);
            DefaultToolboxPath = System.IO.Path.Combine(HomeFolderPath, Name + ".atbx");
            _items.Add(ArcGIS.Desktop.Mapping.StyleHelper.SystemColors());
        }

        public static Project Current { get; private set; } = null!;
        public string Name { get; }
        public string Path { get; }
        public string URI => Path;
        public string HomeFolderPath { get; }
        public string DefaultGeodatabasePath { get; set; }
        public string DefaultToolboxPath { get; }
        public bool IsDirty { get; internal set; }
        public bool IsEditingEnabled => true;
        public bool HasEdits { get; internal set; }

        /// <summary>Opens a project file or folder; the project that was open closes.</summary>
        public static Task<Project> OpenAsync(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path)) throw new FileNotFoundException("The project was not found.", path);
            var previous = Current;
            if (previous is not null)
            {
                var closing = new ProjectClosingEventArgs(previous);
                ProjectClosingEvent.Publish(closing);
                if (closing.Cancel) { ProjectCloseCanceledEvent.Publish(new ProjectEventArgs(previous)); return Task.FromResult(previous); }
            }
            Current = new Project(path);
            if (previous is not null) ProjectClosedEvent.Publish(new ProjectEventArgs(previous));
            ProjectOpenedEvent.Publish(new ProjectEventArgs(Current));
            ProjectOpenedAsyncEvent.Publish(new ProjectEventArgs(Current));
            return Task.FromResult(Current);
        }

        public static Task<Project> CreateAsync(CreateProjectSettings settings)
        {
            var folder = settings.CreateNewProjectFolder ? System.IO.Path.Combine(settings.LocationPath, settings.Name) : settings.LocationPath;
            Directory.CreateDirectory(folder);
            var path = System.IO.Path.Combine(folder, settings.Name + ".aprx");
            // An empty .aprx file stands for the project and TemplatePath is ignored, where ArcGIS
            // builds the project from the template or its default one.
            if (!File.Exists(path)) File.WriteAllText(path, "");
            return OpenAsync(path);
        }

        /// <summary>The Catalog pane, one for the host.</summary>
        public static IProjectWindow? GetCatalogPane(bool createIfNecessary = true) => CatalogPane.Instance;
        public IEnumerable<T> GetItems<T>() where T : class => _items.OfType<T>().ToList();
        public bool AddItem(IProjectItem item)
        {
            if (_items.Contains(item)) return false;
            _items.Add(item); IsDirty = true; return true;
        }
        public bool RemoveItem(IProjectItem item)
        {
            if (!_items.Remove(item)) return false;
            IsDirty = true; return true;
        }
        public void SetDirty(bool dirty = true) => IsDirty = dirty;
        /// <summary>
        /// Nothing is written to the project file and only the flags are cleared between the two
        /// events, while ArcGIS writes the project to disk.
        /// </summary>
        public Task<bool> SaveAsync() { ProjectSavingEvent.Publish(new ProjectEventArgs(this)); IsDirty = false; HasEdits = false; ProjectSavedEvent.Publish(new ProjectEventArgs(this)); return Task.FromResult(true); }
        /// <summary>
        /// No edits are saved or discarded in any data; only HasEdits is cleared.
        /// </summary>
        public Task<bool> SaveEditsAsync() { HasEdits = false; return Task.FromResult(true); }
        public Task<bool> DiscardEditsAsync() { HasEdits = false; return Task.FromResult(true); }
        /// <summary>
        /// The argument is ignored and editing stays enabled, as IsEditingEnabled is always true,
        /// while ArcGIS turns editing on or off.
        /// </summary>
        public Task<bool> SetIsEditingEnabledAsync(bool enabled) => Task.FromResult(true);
    }
}

namespace ArcGIS.Desktop.Core.Events
{
    public class ProjectEventArgs : EventArgs
    {
        public ProjectEventArgs(Project project) => Project = project;
        public Project Project { get; }
        public string ProjectPath => Project.Path;
        public bool IsSavingBackup { get; init; }
    }
    public sealed class ProjectClosingEventArgs : ProjectEventArgs
    {
        public ProjectClosingEventArgs(Project project) : base(project) { }
        public bool Cancel { get; set; }
    }
    public sealed class ProjectOpenedEvent : HostEvent<ProjectOpenedEvent, ProjectEventArgs> { }
    public sealed class ProjectOpenedAsyncEvent : HostEvent<ProjectOpenedAsyncEvent, ProjectEventArgs> { }
    public sealed class ProjectClosedEvent : HostEvent<ProjectClosedEvent, ProjectEventArgs> { }
    public sealed class ProjectClosingEvent : HostEvent<ProjectClosingEvent, ProjectClosingEventArgs> { }
    public sealed class ProjectSavedEvent : HostEvent<ProjectSavedEvent, ProjectEventArgs> { }
    public sealed class ProjectSavingEvent : HostEvent<ProjectSavingEvent, ProjectEventArgs> { }
    public sealed class ProjectCloseCanceledEvent : HostEvent<ProjectCloseCanceledEvent, ProjectEventArgs> { }
}

namespace ArcGIS.Desktop.Core.Geoprocessing
{
    public enum GPMessageType { Informative = 0, Error = 2, Warning = 1, Empty = 3, Process = 4, Abort = 5 }

    [Flags]
    public enum GPExecuteToolFlags { None = 0, AddOutputsToMap = 1, GPThread = 2, RefreshProjectItems = 4, AddToHistory = 8, InheritGPOptions = 16, Default = AddOutputsToMap | RefreshProjectItems | AddToHistory }

    public delegate void GPToolExecuteEventHandler(string eventName, object o);

    public interface IGPMessage
    {
        GPMessageType Type { get; }
        int ErrorCode { get; }
        string Text { get; }
    }

    public interface IGPResult
    {
        bool IsFailed { get; }
        bool IsCanceled { get; }
        int ErrorCode { get; }
        bool HasWarnings { get; }
        string ReturnValue { get; }
        IEnumerable<string> Values { get; }
        IEnumerable<IGPMessage> Messages { get; }
        IEnumerable<IGPMessage> ErrorMessages { get; }
    }

    internal sealed record GPMessage(GPMessageType Type, int ErrorCode, string Text) : IGPMessage;

    internal sealed class GPResult : IGPResult
    {
        public bool IsFailed { get; init; }
        public bool IsCanceled { get; init; }
        public int ErrorCode { get; init; }
        public bool HasWarnings => Messages.Any(message => message.Type == GPMessageType.Warning);
        public string ReturnValue { get; init; } = "";
        public IEnumerable<string> Values { get; init; } = Array.Empty<string>();
        public IEnumerable<IGPMessage> Messages { get; init; } = Array.Empty<IGPMessage>();
        public IEnumerable<IGPMessage> ErrorMessages => Messages.Where(message => message.Type == GPMessageType.Error);
    }

    public static class Geoprocessing
    {
        /// <summary>Turns each value into the text form a tool parameter takes; lists join with ';'.</summary>
        public static IReadOnlyList<string> MakeValueArray(params object?[] values) => values.Select(Text).ToList();

        private static string Text(object? value) => value switch
        {
            null => "",
            string text => text,
            bool flag => flag ? "true" : "false",
            SpatialReference reference => reference.Wkid != 0 ? reference.Wkid.ToString(CultureInfo.InvariantCulture) : reference.Wkt,
            Envelope envelope => string.Join(" ", new[] { envelope.XMin, envelope.YMin, envelope.XMax, envelope.YMax }.Select(number => number.ToString(CultureInfo.InvariantCulture))),
            ArcGIS.Core.Geometry.Geometry geometry => geometry.ToJson(),
            Dataset dataset => System.IO.Path.Combine(dataset.GetDatastore().GetPath().LocalPath, dataset.GetName()),
            Mapping.MapMember member => member.Name,
            IFormattable number => number.ToString(null, CultureInfo.InvariantCulture),
            IEnumerable list => string.Join(";", list.Cast<object?>().Select(Text)),
            _ => value.ToString() ?? ""
        };

        /// <summary>Runs one of the tools the stand-in has (GeoprocessingTools.cs); any other tool does not run and the result says so.</summary>
        public static Task<IGPResult> ExecuteToolAsync(string toolPath, IEnumerable<string> values, IEnumerable<KeyValuePair<string, string>>? environments = null,
            CancellationToken? cancellationToken = null, GPToolExecuteEventHandler? callback = null, GPExecuteToolFlags flags = GPExecuteToolFlags.Default)
        {
            if (Path.GetExtension(Path.GetDirectoryName(toolPath)).Equals(".pyt", StringComparison.OrdinalIgnoreCase)) return PythonToolbox.ExecuteAsync(toolPath, values, cancellationToken);
            // The environments and flags are never used, so no environment applies, no output is
            // added to the map and nothing goes into the history, unlike ArcGIS.
            var canceled = cancellationToken?.IsCancellationRequested == true;
            if (!canceled && GeoprocessingTools.Tools.ContainsKey(toolPath)) return Task.FromResult(GeoprocessingTools.Run(toolPath, values.ToList(), callback));
            var message = new GPMessage(GPMessageType.Error, 1,
                canceled ? $"{toolPath} was cancelled before it started." : $"The geoprocessing tool {toolPath} did not run: geoprocessing is not available in this ArcGIS Pro stand-in.");
            callback?.Invoke("OnMessage", message);
            return Task.FromResult<IGPResult>(new GPResult { IsFailed = !canceled, IsCanceled = canceled, ErrorCode = 1, Messages = new IGPMessage[] { message } });
        }

        public static Task<IGPResult> ExecuteToolAsync(string toolPath, IEnumerable<string> values, IEnumerable<KeyValuePair<string, string>>? environments,
            CancelableProgressor? progressor, GPExecuteToolFlags flags = GPExecuteToolFlags.Default) =>
            ExecuteToolAsync(toolPath, values, environments, progressor?.CancellationToken, null, flags);

        /// <summary>
        /// Only four environments can be set here, while ArcGIS takes many more named environment
        /// arguments.
        /// </summary>
        public static IReadOnlyList<KeyValuePair<string, string>> MakeEnvironmentArray(object? workspace = null, object? outputCoordinateSystem = null, object? overwriteoutput = null, object? extent = null) =>
            new[] { ("workspace", workspace), ("outputCoordinateSystem", outputCoordinateSystem), ("overwriteoutput", overwriteoutput), ("extent", extent) }
                .Where(pair => pair.Item2 is not null).Select(pair => new KeyValuePair<string, string>(pair.Item1, MakeValueArray(pair.Item2)[0])).ToList();

        /// <summary>
        /// Throws where ArcGIS opens the tool in the Geoprocessing pane.
        /// </summary>
        public static Task OpenToolDialogAsync(string toolPath, IEnumerable<string>? values = null, IEnumerable<KeyValuePair<string, string>>? environments = null, bool newWindow = false, GPToolExecuteEventHandler? callback = null) =>
            throw new NotSupportedException("Geoprocessing tool dialogs are not available in this ArcGIS Pro stand-in.");
    }
}
