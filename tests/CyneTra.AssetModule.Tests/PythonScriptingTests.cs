/*
 * Drives the tool tree's script and notebook nodes the way a user would. Each test opens a fresh
 * project in the data pane, fires context-menu items found by their text, and waits on the UI
 * thread for the background run to record its outcome. Saved scripts can also run straight through
 * the runner toolbox, using a pipe and relay the test makes itself, so their output, logs and
 * failure reports can be checked without the run's own pipe. The two gallery tests share one
 * helper that picks an example and presses the create button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Desktop.Core.Geoprocessing;
using CyneTra.Application;
using CyneTra.Application.Notebooks;
using CyneTra.Application.Scripts;
using CyneTra.AssetModule.Notebooks;
using CyneTra.AssetModule.Scripts;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The Data Explorer's "Python Scripting" and "Notebooks" nodes, used through their menus.</summary>
[Collection("AssetModule")]
public sealed class PythonScriptingTests
{
    /// <summary>A water project opened in the Data Explorer; its tool tree holds both nodes.</summary>
    private static TreeView OpenTools()
    {
        // Each call gets its own temporary folder, named by a new GUID, so projects from earlier
        // tests never share files with this one.
        TestBootstrapper.Start();
        string folder = Path.Combine(Path.GetTempPath(), "cynetra-python-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string key = Path.Combine(folder, "Site.aprx");
        // The key and the path are both set before the asset registry is loaded from the key plus
        // the ATD extension. The assertion fails the test at once if that registry can't be
        // initialised.
        ProjectService.GetInstance().SetProjectKey(key);
        ProjectService.GetInstance().SetProjectPath(folder + "\\Site");
        Assert.True(AssetService.GetInstance().InitializeAssetRegInfo(key + ".ATD"));
        DocWinData pane = DocWinData.Instance;
        // UpdateWindow fills the pane, so the tree control is searched only after it. Single
        // throws unless exactly one control of that name exists anywhere under the pane.
        pane.UpdateWindow();
        return (TreeView)pane.Controls.Find("treeViewTool", true).Single();
    }

    /// <summary>Opens the node's menu as a right-click does and gives the item of that text.</summary>
    private static ToolStripItem MenuItem(TreeView tree, TreeNode node, string text)
    {
        // The node is selected first, as a right-click would leave it before its menu opens.
        tree.SelectedNode = node;
        var opening = new System.ComponentModel.CancelEventArgs();
        // OnOpening is protected, so reflection calls it to raise the Opening event without
        // showing the menu on screen. A cancelled opening means the node offered no menu.
        typeof(ToolStripDropDown).GetMethod("OnOpening", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .Invoke(node.ContextMenuStrip, new object[] { opening });
        Assert.False(opening.Cancel);
        // Single fails the test when no item, or more than one, carries the given text.
        return node.ContextMenuStrip!.Items.Cast<ToolStripItem>().Single(item => item.Text == text);
    }

    /// <summary>
    /// Polls the condition every 20 ms for up to 20 seconds and pumps the message loop between
    /// tries, so posted UI work can finish. Returns false on timeout and leaves the caller to
    /// assert.
    /// </summary>
    private static bool Until(Func<bool> condition)
    {
        using var ui = UiThread.Own();
        for (var wait = System.Diagnostics.Stopwatch.StartNew(); wait.ElapsedMilliseconds < 20000; Thread.Sleep(20))
        {
            if (condition()) return true;
            System.Windows.Forms.Application.DoEvents();
        }
        return false;
    }

    private static void CloseModuleForms()
    {
        // Disposes every open form whose type comes from the module's assembly, so windows from
        // one test don't linger into the next. The ToArray snapshot is needed because disposing a
        // form changes OpenForms while it is being walked.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
    }

    /// <summary>
    /// The values sum to 7.5 (1.5 + 2 + 2 + 2). Because one term is a float, Python prints 7.5,
    /// which the toolbox test expects on standard output.
    /// </summary>
    private const string DemandSum = "demands = [1.5, 2, 2, 2]\nprint(sum(demands))\n";

    /// <summary>
    /// Under Mono the run's pipe, made current-user-only by an access rule for the user's SID, can't be
    /// made (Mono has no WindowsIdentity.User): the run stops there, and its failure shows in View last run.
    /// </summary>
    [Fact]
    public void RunFromTheProgramMenuIsRecordedUpToTheRunsPipeAndViewLastRunShowsIt()
    {
        TreeView tree = OpenTools();
        var library = new ScriptLibrary();
        var context = library.CaptureContext()!;
        // Create returns a result whose value holds the new script's id; that id is also the key
        // of its node once the tree is refreshed.
        string id = library.Create(context, "Demand Sum").Value.ScriptId;
        Assert.True(library.SaveSource(context, id, DemandSum).Succeeded);
        TreeNode root = tree.Nodes["ScriptRoot"];
        // Refresh rebuilds the root's children, so the script saved through the library appears as
        // a node.
        MenuItem(tree, root, "Refresh").PerformClick();
        try
        {
            MenuItem(tree, root.Nodes[id], "Run").PerformClick();

            // The run happens off the test thread, so the test waits until the coordinator has
            // recorded a latest run for this script.
            Assert.True(Until(() => ScriptRunCoordinator.Instance.GetLatest(context, id) is not null));
            var outcome = ScriptRunCoordinator.Instance.GetLatest(context, id)!;
            Assert.Equal(ScriptRunState.Failed, outcome.State);
            // The expected text is the standard message of NotImplementedException, the failure
            // the run meets when it makes its pipe.
            Assert.Contains("The method or operation is not implemented", outcome.Error);
            var view = MenuItem(tree, root.Nodes[id], "View last run");
            // With a run now recorded, the item is expected to be enabled.
            Assert.True(view.Enabled);
            view.PerformClick();
            Assert.Contains(System.Windows.Forms.Application.OpenForms.Cast<Form>(), form => form is ScriptRunStatusForm && form.Text.Contains("Demand Sum"));
        }
        finally { CloseModuleForms(); }
    }

    /// <summary>
    /// Runs a saved main as the run does past its pipe: the runner toolbox beside the module, its
    /// RunScript tool run through the host's geoprocessing, the run's relay taking its messages.
    /// The pipe here is made without the current-user rule, which Mono can't apply.
    /// </summary>
    private static (ScriptRunnerPayload Payload, IGPResult Result, List<ScriptRunnerLog> Logs) RunThroughTheToolbox(string source, string inputsJson = "{}", string? sha256 = null)
    {
        // Each call writes its main to a new temporary folder, which is also passed to the tool as
        // the program folder.
        string program = Path.Combine(Path.GetTempPath(), "cynetra-program-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(program);
        string main = Path.Combine(program, "script.py");
        File.WriteAllText(main, source);
        // Unless the caller passes a hash, the helper uses the lowercase hex SHA-256 of the bytes
        // just written, so the runner finds the main unchanged.
        sha256 ??= Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(main))).ToLowerInvariant();
        // The pipe name is built from the run id, and both are handed to the tool so it reaches
        // this relay's pipe.
        string runId = Guid.NewGuid().ToString("N"), pipeName = "AquaTwin.ScriptRun." + runId;
        string toolbox = Path.Combine(Path.GetDirectoryName(typeof(ScriptRunCoordinator).Assembly.Location)!, "Python", "ScriptRunner.pyt");
        var logs = new List<ScriptRunnerLog>();
        // A single-instance asynchronous byte pipe that the relay serves for the length of the
        // run.
        using var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        // One 60-second token bounds both the relay and the tool, so a hung run can't stall the
        // suite for longer than that.
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(60));
        // The prompt callback throws, so any request for user input fails the run instead of
        // waiting. Every log entry is added to the list in the order the relay hands it over.
        var relay = ScriptRunnerSession.RelayAsync(pipe, runId, (prompt, token) => throw new InvalidOperationException(prompt), stop.Token, stop.Token, null, logs.Add);
        // The arguments follow the tool's parameter order: main, hash, inputs JSON, run id, pipe
        // name and program folder. Result blocks until geoprocessing ends.
        var result = Geoprocessing.ExecuteToolAsync(Path.Combine(toolbox, "RunScript"),
            Geoprocessing.MakeValueArray(main, sha256, inputsJson, runId, pipeName, program), null, stop.Token, null, GPExecuteToolFlags.GPThread).Result;
        // As the run does once its executor ends: the relay gets a moment for the last message (Mono's
        // wait for a connection doesn't heed its token).
        if (!relay.Wait(TimeSpan.FromSeconds(10))) pipe.Dispose();
        // The relay must have finished normally. If it didn't, the tool's messages become the
        // assertion text, which shows why the run broke.
        Assert.True(relay.IsCompleted && relay.Status == TaskStatus.RanToCompletion, string.Join("\n", result.Messages.Select(m => m.Text)));
        return (relay.Result, result, logs);
    }

    [Fact]
    public void TheRunnerToolboxRunsASavedMainThroughGeoprocessingAndTheRelayTakesItsOutput()
    {
        // The inputs JSON sets site to North, so the script prints 7.5 and then North.
        var (payload, result, logs) = RunThroughTheToolbox(DemandSum + "print(site)\n", "{\"site\": \"North\"}");

        Assert.False(result.IsFailed, string.Join("\n", result.Messages.Select(m => m.Text)));
        Assert.Equal("completed", payload.Outcome);
        Assert.Equal("7.5\nNorth\n", payload.StandardOutput);
        Assert.Equal("7.5\nNorth\n", string.Concat(logs.Where(l => l.Stream == "stdout").Select(l => l.Text)));
        // Log sequence numbers start at 1 and rise by one with no gaps; for three entries they are
        // 1, 2 and 3.
        Assert.Equal(Enumerable.Range(1, logs.Count).Select(n => (long)n), logs.Select(l => l.Sequence));
    }

    [Fact]
    public void TheRunnerRefusesASavedMainChangedSinceItWasApprovedAndReportsAFailingProgram()
    {
        // The given hash replaces the one the helper would compute, so the runner treats the main
        // as changed and runs none of it, leaving no output.
        var changed = RunThroughTheToolbox(DemandSum, sha256: new string('0', 64)).Payload;
        Assert.Equal("failed", changed.Outcome);
        Assert.Equal("", changed.StandardOutput);
        Assert.Contains("changed", changed.Error);

        // This program prints before it raises. Its printed line is kept, the exception's message
        // becomes the error, and the traceback goes to standard error.
        var failing = RunThroughTheToolbox("print('before')\nraise ValueError('no junctions')\n").Payload;
        Assert.Equal("failed", failing.Outcome);
        Assert.Equal("before\n", failing.StandardOutput);
        Assert.Equal("no junctions", failing.Error);
        Assert.Contains("ValueError: no junctions", failing.StandardError);
    }

    /// <summary>Plays the user at a gallery: picks the example of that title and uses it.</summary>
    private static Func<Form[], bool> Use(string title) => forms =>
    {
        // Returns false while no gallery is open.
        var gallery = forms.OfType<ScriptExampleGallery>().FirstOrDefault();
        if (gallery is null) return false;
        // Walks every nested control depth-first, because the example and create buttons sit
        // inside containers.
        IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        All(gallery).OfType<Button>().First(b => b.AccessibleName == title).PerformClick();
        // The create button's text differs between the script and notebook galleries, so either
        // text is accepted, and only an enabled button is clicked.
        All(gallery).OfType<Button>().First(b => b.Enabled && b.Text is "Create program" or "Create notebook").PerformClick();
        return true;
    };

    [Fact]
    public void ScriptExamplesMakeAProgramFromTheChosenExampleAndItRunsUpToTheApi()
    {
        TreeView tree = OpenTools();
        var library = new ScriptLibrary();
        var context = library.CaptureContext()!;
        TreeNode root = tree.Nodes["ScriptRoot"];
        try
        {
            // The menu item opens the gallery modally, so RunModal plays the user against the
            // gallery while the click is still blocked.
            HydraulicTests.RunModal(() => MenuItem(tree, root, "Script Examples…").PerformClick(), Use("Inspect project"));

            // A fresh project holds exactly the one program the gallery made.
            var program = Assert.Single(library.List(context).Value);
            Assert.Equal("Inspect project", program.Name);
            string source = library.Read(context, program.ScriptId).Value.Source;
            Assert.Contains("aquatwin.project_status()", source);
            // Without the run's API pipe (the Mono limit above) the example stops at its first call.
            var payload = RunThroughTheToolbox(source).Payload;
            Assert.Equal("failed", payload.Outcome);
            Assert.Contains("No AquaTwin API binding", payload.Error);
        }
        finally { CloseModuleForms(); }
    }

    /// <summary>The host's notebook catalog, as the add-in hands it in: it records what it was asked to open.</summary>
    private sealed class NotebookCatalog : INotebookNativeHost
    {
        /// <summary>
        /// Paths of the notebooks the controller asked to open, in call order.
        /// </summary>
        public List<string> Opened { get; } = new();
        public Task EnsureRegisteredAsync(ScriptProjectContext context, string mainPath) => Task.CompletedTask;
        /// <summary>
        /// Records the path and completes at once with an empty string.
        /// </summary>
        public Task<string> OpenAsync(ScriptProjectContext context, string mainPath) { Opened.Add(mainPath); return Task.FromResult(""); }
        public Task RequireClosedAsync(ScriptProjectContext context) => Task.CompletedTask;
        public void RequireClosed(ScriptProjectContext context) { }
        public Task<bool> RemoveReferenceAsync(ScriptProjectContext context, string mainPath) => Task.FromResult(true);
    }

    [Fact]
    public void NotebookExamplesMakeANotebookOfTheChosenExample()
    {
        OpenTools();
        var library = new NotebookLibrary();
        var catalog = new NotebookCatalog();
        var messages = new List<string>();
        using var tree = new TreeView();
        // The controller gets a throwaway tree, the notebook library, its context source and this
        // fake catalog. Any message it shows lands in the list.
        using var controller = new NotebookTreeController(tree, library, library.CaptureContext, null, () => catalog, showMessage: messages.Add);
        controller.AttachRoot();
        tree.SelectedNode = tree.Nodes["NotebookRoot"];

        // Any exception from the command or the modal gallery is caught here, so it can be
        // asserted null after the check on messages.
        var picked = Record.Exception(() => HydraulicTests.RunModal(() => controller.ExecuteAsync("Notebook Examples…").Wait(), Use("List scenarios")));

        Assert.Empty(messages);
        Assert.Null(picked);
        Assert.Equal("List scenarios", Assert.Single(library.List(library.CaptureContext()).Value).Name);
        // The notebook opened through the catalog is the one made from the example. Its file holds
        // the setup marker and the example's scenario call.
        string notebook = File.ReadAllText(Assert.Single(catalog.Opened));
        Assert.Contains("AQUATWIN_NOTEBOOK_SETUP_V1", notebook);
        Assert.Contains("model.scenario.list", notebook);
    }
}
