/*
 * Builds a live AquaViewForm whose web-page messages are fed straight to its private handler, with
 * the crash log, popups and recent items held in a temporary folder, and writes sample projects,
 * flood and network files for the tests. Send pumps the WinForms message loop until the handler's
 * task completes, and WhileDialogOpen lets a test act on dialogs the handler opens modally. Get
 * and Set read and replace the form's private fields by name. Dispose stops the terrain server
 * before disposing the form and deleting the folder.
 */
using System.Reflection;
using System.Text.Json;
using Xunit;


namespace CyneTra.AquaView.Tests;

/// <summary>
/// An AquaViewForm (not shown) whose web-page messages are handed to its own message handler, with
/// the crash log, popups and recent items kept in a temporary folder.
/// </summary>
internal sealed class AquaViewHarness : IDisposable
{
    public AquaViewHarness()
    {
        // A fresh folder per harness keeps logs, recents and projects apart between tests.
        Root = Path.Combine(Path.GetTempPath(), "aquaview-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Root);
        LogPath = Path.Combine(Root, "logs", "aquaview-standalone.log");
        // The reporter appends log lines to LogPath and records popup messages in Popups instead
        // of showing them.
        Reporter = new StandaloneCrashReporter(LogPath, File.AppendAllText, (_, message, _, _) => Popups.Add(message));
        Form = new AquaViewForm(Reporter);
        Recents = new StandaloneRecentItemsStore(Path.Combine(Root, "recent-items.json"));
        // The form's recent store is replaced so the tests read and write the recent file in Root.
        Set("_recentItemsStore", Recents);
    }

    public string Root { get; }
    public string LogPath { get; }
    public List<string> Popups { get; } = new();
    public StandaloneCrashReporter Reporter { get; }
    public AquaViewForm Form { get; }
    public StandaloneRecentItemsStore Recents { get; }

    public void Send(string json)
    {
        var handler = typeof(AquaViewForm).GetMethod("HandleWebMessageReceivedAsync", BindingFlags.Instance | BindingFlags.NonPublic)!;
        // The handler is private, so it is found and invoked by name through reflection.
        var task = (Task)handler.Invoke(Form, new object[] { new QueuedWebViewMessage(json) })!;
        // The form installed the WinForms synchronization context on this thread, so continuations
        // need this thread's message loop, as on the program's UI thread.
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (!task.IsCompleted && DateTime.UtcNow < deadline)
        {
            Application.DoEvents();
            Thread.Sleep(5);
        }

        // GetResult rethrows any exception from the handler, so a handler failure fails the test.
        task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// The field name must match a private instance field of AquaViewForm; a wrong name leaves
    /// GetField null and the call throws.
    /// </summary>
    public T Get<T>(string field) => (T)typeof(AquaViewForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(Form)!;

    public void Set(string field, object? value) => typeof(AquaViewForm).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(Form, value);

    /// <summary>
    /// The log file exists only after the first error, so with no file there are no lines.
    /// </summary>
    public string[] LogLines() => File.Exists(LogPath) ? File.ReadAllLines(LogPath) : [];

    /// <summary>
    /// Writes Project/AquaView/&lt;scenario&gt; with manifest.json, flood-data.json, network.json
    /// and one terrain tile, and returns the project folder.
    /// </summary>
    public string WriteProject(params string[] scenarios)
    {
        // All scenarios go under the same Root/Project folder, so the returned path is the same on
        // each call.
        var project = Path.Combine(Root, "Project");
        foreach (var scenario in scenarios)
        {
            var scenarioRoot = Path.Combine(project, "AquaView", scenario);
            Directory.CreateDirectory(Path.Combine(scenarioRoot, "Terrain", "tiles", "5", "16"));
            // The manifest's terrain bounds match the flood data's bounds.
            File.WriteAllText(Path.Combine(scenarioRoot, "manifest.json"), JsonSerializer.Serialize(new
            {
                scenarioName = scenario,
                floodDataFile = "flood-data.json",
                networkFile = "network.json",
                terrain = new { rootPath = "Terrain", tilesPath = "Terrain/tiles", minLon = 10.0, maxLon = 10.02, minLat = 50.0, maxLat = 50.02 }
            }));
            WriteFlood(Path.Combine(scenarioRoot, "flood-data.json"));
            WriteNetwork(Path.Combine(scenarioRoot, "network.json"));
            // The tile lands at zoom 5, column 16, row 10, the path the terrain test requests.
            File.WriteAllBytes(Path.Combine(scenarioRoot, "Terrain", "tiles", "5", "16", "10.png"), TileBytes);
        }

        return project;
    }

    public static readonly byte[] TileBytes = [0x89, 0x50, 0x4E, 0x47, 1, 2, 3];

    public static void WriteFlood(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Two cells and three frames with two depths each. The ring offsets 0 and 8 split the
        // sixteen floats into two rings of four coordinate pairs, and elapsedHours 0.17 is the
        // time used in the CSV test.
        File.WriteAllText(path, JsonSerializer.Serialize(new
        {
            format = "aquaview-flood-data",
            version = 1,
            metadata = new { totalFrames = 3, globalMaxDepth = 0.5, bounds = new { minLon = 10.0, maxLon = 10.02, minLat = 50.0, maxLat = 50.02 } },
            mesh = new
            {
                meshIds = new[] { 0, 1 },
                elevations = new[] { 10f, 11f },
                polygonCoordsFlat = new[] { 10f, 50f, 10.01f, 50f, 10.01f, 50.01f, 10f, 50f, 10.01f, 50f, 10.02f, 50f, 10.02f, 50.01f, 10.01f, 50f },
                polygonRingOffsets = new[] { 0u, 8u },
                centroidCoordsFlat = new[] { 10.006f, 50.003f, 10.016f, 50.003f }
            },
            timeline = new { labels = new[] { "0:00", "0:10", "0:20" }, elapsedHours = new[] { 0.0, 0.17, 0.33 } },
            frames = new[]
            {
                new { index = 0, depths = new[] { 0f, 0f }, velocities = new[] { 0f, 0f } },
                new { index = 1, depths = new[] { 0.2f, 0.1f }, velocities = new[] { 0.4f, 0.1f } },
                new { index = 2, depths = new[] { 0.5f, 0.3f }, velocities = new[] { 0.6f, 0.2f } }
            }
        }));
    }

    public static void WriteNetwork(string path)
    {
        // One LineString feature, which the network asset test looks for in the GeoJSON it gets
        // back.
        File.WriteAllText(path, """{"type":"FeatureCollection","features":[{"type":"Feature","properties":{"id":"P1"},"geometry":{"type":"LineString","coordinates":[[10.0,50.0],[10.01,50.01]]}}]}""");
    }

    /// <summary>
    /// Runs action once on each other form (a dialog the handler opened) from a timer on this
    /// thread, while the handler's modal loops run.
    /// </summary>
    public void WhileDialogOpen(Action<Form> action, Action run)
    {
        // A form is acted on only once: Add returns false for a form already handled.
        var handled = new HashSet<Form>();
        // A WinForms timer ticks on this thread, so it still fires while a modal dialog runs its
        // own message loop inside the handler.
        using var timer = new System.Windows.Forms.Timer { Interval = 300 };
        timer.Tick += (_, _) =>
        {
            // Every open form except the main one counts as a dialog; ToArray takes a copy of the
            // list before the action can close one.
            foreach (var open in Application.OpenForms.Cast<Form>().Where(open => open != Form && handled.Add(open)).ToArray())
            {
                action(open);
            }
        };
        timer.Start();
        // The timer is disposed when this method returns, so it acts only on dialogs opened during
        // run.
        run();
    }

    public static IEnumerable<Control> Descendants(Control control)
        => control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child)));

    public void Dispose()
    {
        // The terrain server is stopped before the form goes away; the tile test reads its
        // listener.
        typeof(AquaViewForm).GetMethod("StopTerrainTileServer", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(Form, null);
        Form.Dispose();
        try
        {
            // Cleanup that fails with an IOException is ignored so that it does not fail the test.
            Directory.Delete(Root, recursive: true);
        }
        catch (IOException)
        {
        }
    }
}
