/*
 * Drives the asset module's script, notebook, scenario, data analysis, table import and child
 * scenario features through their controllers and forms, using a fresh temporary folder as the
 * project for each test. The constructor starts the test host and points the project service at
 * that folder. Dispose closes the module's leftover forms and deletes the folder. The tests that
 * touch the AssetService or ModelService singletons set them inside try and reset them in finally,
 * because other tests in the collection share them. The data analysis tests collect validation
 * messages from the event aggregator and pump the UI loop until one arrives or 20 seconds pass.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Application.Notebooks;
using CyneTra.Application.Scripts;
using CyneTra.AssetModule.Notebooks;
using CyneTra.AssetModule.Scripts;
using ScintillaNET;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>The Python script library as the data pane shows it: a tree of the project's programs.</summary>
[Collection("AssetModule")]
public sealed class ScriptScenarioTests : IDisposable
{
    /// <summary>
    /// A new GUID per instance, and xUnit builds a new instance for each test, so every test gets
    /// its own folder and never sees another test's scripts, notebooks or scenarios.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "cynetra-scripts-" + Guid.NewGuid().ToString("N"));

    public ScriptScenarioTests()
    {
        // The host is started before the project service is used below.
        TestBootstrapper.Start();
        Directory.CreateDirectory(folder);
        // Both the project key and the project path point inside the temporary folder, which
        // Dispose deletes.
        ProjectService.GetInstance().SetProjectKey(Path.Combine(folder, "Site.aprx"));
        ProjectService.GetInstance().SetProjectPath(folder + "\\Site");
    }

    /// <summary>
    /// The forms are snapshotted with ToArray before they are disposed, because disposing a form
    /// takes it out of OpenForms while that collection is being walked. Forms from other assemblies
    /// are left open.
    /// </summary>
    public void Dispose()
    {
        // The editors and the analysis' progress window stay open after a test; they belong to the module.
        foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Assembly == typeof(AssetModule).Assembly).ToArray()) form.Dispose();
        // An IOException from the delete is swallowed so that cleanup cannot fail a test. The
        // folder then stays in the temp path.
        try { Directory.Delete(folder, true); } catch (IOException) { }
    }

    /// <summary>
    /// Searches depth first: the parent's own children of type T are checked first, then each
    /// child's subtree in order. Returns null when no control of type T exists anywhere below the
    /// parent.
    /// </summary>
    private static T? Find<T>(Control parent) where T : Control =>
        parent.Controls.OfType<T>().FirstOrDefault() ?? parent.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(found => found is not null);

    [Fact]
    public void EditOpensTheScriptEditorAndSaveWritesTheScript()
    {
        var library = new ScriptLibrary();
        var context = library.CaptureContext();
        // The script is created straight in the library before the tree exists, so AttachRoot has
        // to show it as a program node.
        string id = library.Create(context, "Flows").Value.ScriptId;
        using var tree = new TreeView();
        using var controller = new ScriptTreeController(tree, library);
        controller.AttachRoot();
        // Program nodes sit one level under the roots and are named by script id. Single fails the
        // test if that id matches no node or more than one.
        tree.SelectedNode = tree.Nodes.Cast<TreeNode>().SelectMany(root => root.Nodes.Cast<TreeNode>()).Single(node => node.Name == id);

        controller.Execute("Edit");

        // The open editor is looked up by the same context and id that the library was given.
        var editor = ScriptEditorForm.FindOpen(context!, id);
        Assert.NotNull(editor);
        Assert.True(editor!.Visible);
        // The source text lives in a Scintilla control nested somewhere inside the editor.
        var text = Find<Scintilla>(editor);
        Assert.NotNull(text);
        text!.Text = "print('flows')\n";
        // Save must report success, and the text must have reached the library, which is checked
        // through a separate Read call.
        Assert.True(editor.Save());
        // Line endings are folded to \n, so the check holds whether the stored source uses \r\n or
        // \n.
        Assert.Equal("print('flows')\n", library.Read(context!, id).Value.Source.Replace("\r\n", "\n"));
        // The open files and layout are kept for the next time the script opens.
        Assert.Contains(library.ReadEditorWorkspace(context!, id).Value.OpenFiles, file => file.RelativePath == "script.py");
    }

    /// <summary>The user's answers: every question is confirmed, names are typed as given.</summary>
    private sealed class Answers : IScriptDialogs
    {
        /// <summary>
        /// Errors, warnings and run errors all land in this one list, so asserting that it is empty
        /// proves none of the three was shown.
        /// </summary>
        public System.Collections.Generic.List<string> Errors { get; } = new();
        /// <summary>
        /// While Name is null, both name prompts return the suggested name. A test sets Name before
        /// a New or Rename to type a name of its own.
        /// </summary>
        public string? Name { get; set; }
        /// <summary>
        /// The description is always empty.
        /// </summary>
        public (string name, string description)? PromptNewScript(IWin32Window owner, string suggested) => (Name ?? suggested, "");
        public string? PromptName(IWin32Window? owner, string title, string suggested) => Name ?? suggested;
        public void ShowError(IWin32Window? owner, string message) => Errors.Add(message);
        public void ShowWarning(IWin32Window? owner, string message) => Errors.Add(message);
        public void ShowRunError(IWin32Window? owner, string message) => Errors.Add(message);
        /// <summary>
        /// Every confirmation answers true, so deletes, path changes and imports go ahead without
        /// showing a dialog.
        /// </summary>
        public bool ConfirmDelete(IWin32Window? owner, string name) => true;
        public bool ConfirmPathChange(IWin32Window? owner, string program, string source, string destination, bool folder, bool moving) => true;
        /// <summary>
        /// The directory and path choosers all return null, meaning no location is chosen.
        /// </summary>
        public string? ChooseProgramExportDirectory(IWin32Window? owner) => null;
        public string? ChooseImportDirectory(IWin32Window? owner) => null;
        public bool ConfirmImport(IWin32Window? owner, ScriptFolderImport import) => true;
        public string? ChooseExportPath(IWin32Window? owner, string suggestedFileName) => null;
    }

    /// <summary>
    /// Finds a program under any root by its shown text. Single fails unless exactly one node
    /// matches.
    /// </summary>
    private static TreeNode Program(TreeView tree, string name) =>
        tree.Nodes.Cast<TreeNode>().SelectMany(root => root.Nodes.Cast<TreeNode>()).Single(node => node.Text == name);

    [Fact]
    public void TheLibraryMenuCreatesRenamesDuplicatesAndDeletesPrograms()
    {
        var library = new ScriptLibrary();
        var context = library.CaptureContext();
        // Name is read at each prompt, so changing it between commands types a different name for
        // the next command.
        var answers = new Answers { Name = "Pressure" };
        using var tree = new TreeView();
        using var controller = new ScriptTreeController(tree, library, answers);
        controller.AttachRoot();

        tree.SelectedNode = tree.Nodes[0];
        controller.Execute("New");
        // After New, the program shows under the root with the name the prompt returned.
        tree.SelectedNode = Program(tree, "Pressure");
        answers.Name = "Pressure check";
        controller.Execute("Rename");
        tree.SelectedNode = Program(tree, "Pressure check");
        controller.Execute("Duplicate");
        // The names are sorted because the order of the library's list is not what is being
        // checked. Duplicate adds " (Copy)" to the name of its copy.
        Assert.Equal(new[] { "Pressure check", "Pressure check (Copy)" }, library.List(context).Value.Select(p => p.Name).OrderBy(n => n));

        tree.SelectedNode = Program(tree, "Pressure check");
        controller.Execute("Delete");

        // None of the four commands raised an error, warning or run error.
        Assert.Empty(answers.Errors);
        Assert.Equal(new[] { "Pressure check (Copy)" }, library.List(context).Value.Select(p => p.Name));
        // The tree is refreshed as well: the root now holds exactly one node, the copy.
        Assert.Equal("Pressure check (Copy)", Assert.Single(tree.Nodes[0].Nodes.Cast<TreeNode>()).Text);
    }

    /// <summary>The user's answers to the notebook dialogs.</summary>
    private sealed class NotebookAnswers : INotebookDialogs
    {
        /// <summary>
        /// Every error message the controller shows is collected here instead of appearing in a
        /// dialog.
        /// </summary>
        public System.Collections.Generic.List<string> Errors { get; } = new();
        /// <summary>
        /// Every new notebook gets these two values, whatever name is suggested.
        /// </summary>
        public NewNotebookChoice NewNotebook(IWin32Window owner, string suggested) => new("Pump study", "Station curves");
        /// <summary>
        /// Rename hands back the name unchanged.
        /// </summary>
        public string Rename(IWin32Window owner, string name) => name;
        public bool ConfirmDelete(IWin32Window owner, string name) => true;
        /// <summary>
        /// The folder prompts return null, so no import folder, main file or export folder is ever
        /// chosen.
        /// </summary>
        public string ImportFolder(IWin32Window owner) => null!;
        /// <summary>
        /// The first candidate is taken as the imported notebook's main file.
        /// </summary>
        public string ChooseImportMain(IWin32Window owner, string folder, System.Collections.Generic.IReadOnlyList<string> candidates) => candidates[0];
        public string SelectMain(IWin32Window owner, string folder) => null!;
        /// <summary>
        /// Every repair is declined.
        /// </summary>
        public bool ConfirmRepair(IWin32Window owner, string path) => false;
        public string ExportFolder(IWin32Window owner, string notebookName) => null!;
        public void ShowError(IWin32Window owner, string message) => Errors.Add(message);
    }

    /// <summary>The host's notebook catalog, as the add-in hands it in: it records what it was asked to register and open.</summary>
    private sealed class NotebookCatalog : INotebookNativeHost
    {
        /// <summary>
        /// These lists record the paths passed to EnsureRegisteredAsync and OpenAsync, in call
        /// order.
        /// </summary>
        public System.Collections.Generic.List<string> Registered { get; } = new();
        public System.Collections.Generic.List<string> Opened { get; } = new();
        public System.Threading.Tasks.Task EnsureRegisteredAsync(ScriptProjectContext context, string mainPath) { Registered.Add(mainPath); return System.Threading.Tasks.Task.CompletedTask; }
        public System.Threading.Tasks.Task<string> OpenAsync(ScriptProjectContext context, string mainPath) { Opened.Add(mainPath); return System.Threading.Tasks.Task.FromResult(""); }
        public System.Threading.Tasks.Task RequireClosedAsync(ScriptProjectContext context) => System.Threading.Tasks.Task.CompletedTask;
        public void RequireClosed(ScriptProjectContext context) { }
        /// <summary>
        /// Removing a reference succeeds only for a path that was registered, and it takes that
        /// path off the list.
        /// </summary>
        public System.Threading.Tasks.Task<bool> RemoveReferenceAsync(ScriptProjectContext context, string mainPath) => System.Threading.Tasks.Task.FromResult(Registered.Remove(mainPath));
    }

    [Fact]
    public async System.Threading.Tasks.Task ANewNotebookIsSavedRegisteredAndOpened()
    {
        var library = new NotebookLibrary();
        var answers = new NotebookAnswers();
        var catalog = new NotebookCatalog();
        var messages = new System.Collections.Generic.List<string>();
        using var tree = new TreeView();
        // The controller receives CaptureContext as a method to call, not an already captured
        // context. The host factory always returns this same catalog, and messages collects
        // anything the controller would show.
        using var controller = new NotebookTreeController(tree, library, library.CaptureContext, answers, () => catalog, showMessage: messages.Add);
        controller.AttachRoot();
        // The root node is keyed NotebookRoot, and the command runs against it.
        tree.SelectedNode = tree.Nodes["NotebookRoot"];

        // The command is named by its menu text, including the ellipsis character.
        await controller.ExecuteAsync("New Notebook…");

        Assert.Empty(messages);
        var notebook = Assert.Single(library.List(library.CaptureContext()).Value);
        Assert.Equal("Pump study", notebook.Name);
        // The notebook that was opened is the only one registered, and its main file exists on
        // disk as a .ipynb file.
        string path = Assert.Single(catalog.Opened);
        Assert.Equal(new[] { path }, catalog.Registered);
        Assert.True(File.Exists(path));
        Assert.Equal(".ipynb", Path.GetExtension(path));
        Assert.Equal("Pump study", Assert.Single(tree.Nodes["NotebookRoot"].Nodes.Cast<TreeNode>()).Text);
    }

    [Fact]
    public void ANewScenarioCopiesItsParentsModelAndJoinsTheCatalog()
    {
        var service = AssetService.GetInstance();
        // AssetDataPath is set to the test folder, so the scenario catalog reads and writes there.
        // The finally block sets the registration back to null for the other tests that share the
        // singleton.
        service.AssetRegInfo = new CyneTra.Core.Info.AssetRegInfo { AssetDataPath = folder };
        try
        {
            // This is the parent's model; its text is what the copy must hold.
            File.WriteAllText(Path.Combine(folder, "Base.inp"), "[TITLE]\nBase network\n");
            var scenarios = service.GetScenarioInfos();

            var created = new ScenarioService().CreateScenario(scenarios, "Base", "Fire2030", "Hydrant study");

            Assert.True(created.Success, created.Message);
            // The new scenario gets a folder named after it, and that folder holds the parent's
            // model as model.inp with the same text.
            Assert.Equal("[TITLE]\nBase network\n", File.ReadAllText(Path.Combine(folder, "Fire2030", "model.inp")));
            var saved = service.GetScenarioInfos().Single(s => s.Name == "Fire2030");
            // Parenent holds the name of the parent scenario.
            Assert.Equal("Base", saved.Parenent);
            // The lookup is given the name in lower case and still finds Fire2030.
            Assert.True(AssetModule.ScenarioExists("fire2030"));
            // A second scenario of the same name is refused.
            Assert.False(new ScenarioService().CreateScenario(service.GetScenarioInfos(), "Base", "Fire2030").Success);
        }
        finally { service.AssetRegInfo = null; }
    }

    [Fact]
    public void NetworkDataAnalysisReportsAPipeWhoseEndNodeIsMissing()
    {
        var service = AssetService.GetInstance();
        service.AssetRegInfo = new CyneTra.Core.Info.AssetRegInfo { AssetDataPath = folder, AssetCategory = CyneTra.Core.Common.AssetCategory.Water };
        // J9 is not one of the junctions, so P2's end node is missing while P1 has both of its
        // ends.
        var model = new CyneTra.Core.Water.WaterModelInfo
        {
            Junctions = new() { new CyneTra.Core.Water.Junction { AssetId = "J1" }, new CyneTra.Core.Water.Junction { AssetId = "J2" } },
            Pipes = new()
            {
                new CyneTra.Core.Water.Pipe { AssetId = "P1", FromNodeId = "J1", ToNodeId = "J2" },
                new CyneTra.Core.Water.Pipe { AssetId = "P2", FromNodeId = "J2", ToNodeId = "J9" }
            }
        };
        // The model module registers the model service; the asset module's tests make it as CoreTests does.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        // The analysis reads this model from the ModelService singleton, and the finally block
        // clears it again.
        ModelService.GetInstance().ModelInfo = model;
        // Messages come from the analysis worker's thread; the subscription stays, so it stops listening when the test ends.
        var found = new System.Collections.Concurrent.ConcurrentQueue<CyneTra.Core.Info.MsgInfo>();
        bool listening = true;
        var aggregator = (Prism.Events.IEventAggregator)BaseService.Container.Resolve(typeof(Prism.Events.IEventAggregator), null);
        aggregator.GetEvent<CyneTra.Core.Events.OnMsgEvent>().Subscribe(message => { if (listening) found.Enqueue(message); });
        try
        {
            var rules = CyneTra.Core.Info.ValidateRule.GetWaterValidationSeeds();
            // Only rule 203 is selected, so no other rule can add a validation message.
            foreach (var rule in rules) rule.Selected = rule.Code == "203";
            using var form = new frmNetworkDataAnalysis();
            Assert.True(form.Init(rules));
            form.Show();
            // The Analyze button is found by name on the form's first tool strip.
            var analyze = Find<ToolStrip>(form)!.Items.OfType<ToolStripButton>().Single(b => b.Name == "btnAnalyze");

            analyze.PerformClick();
            var until = DateTime.UtcNow.AddSeconds(20);
            // DoEvents lets the form handle its own messages while the worker runs. The loop ends
            // at the first validation message or after 20 seconds; a timeout shows up as the
            // Single below failing.
            while (!found.Any(m => m.IsValidation) && DateTime.UtcNow < until) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(20); }

            // Exactly one validation message is expected: P1 is not reported, and P2 is reported
            // only once.
            var reported = Assert.Single(found.Where(m => m.IsValidation));
            Assert.Equal("P2", reported.AssetID);
            // The description starts with the rule's code and a colon.
            Assert.StartsWith("203:", reported.Description);
        }
        finally
        {
            listening = false;
            ModelService.GetInstance().ModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    [Fact]
    public void SewerNetworkDataAnalysisReportsEachMissingDepthOnceAndGoesOnPastAConduitWithoutAFromNode()
    {
        var service = AssetService.GetInstance();
        service.AssetRegInfo = new CyneTra.Core.Info.AssetRegInfo { AssetDataPath = folder, AssetCategory = CyneTra.Core.Common.AssetCategory.Sewer };
        // C1 has no from node, and the analysis has to step past it instead of stopping there.
        var model = new CyneTra.Core.SWMM.SWMMModelInfo
        {
            Junctions = new() { new CyneTra.Core.SWMM.Junction { AssetId = "J1" } },
            Conduits = new() { new CyneTra.Core.SWMM.Conduit { AssetId = "C1", ToNodeId = "J1", XSection = new CyneTra.Editor.SWMM.XSection { G1 = 1 } } }
        };
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        ModelService.GetInstance().SWMMModelInfo = model;
        var found = new System.Collections.Concurrent.ConcurrentQueue<CyneTra.Core.Info.MsgInfo>();
        bool listening = true;
        var aggregator = (Prism.Events.IEventAggregator)BaseService.Container.Resolve(typeof(Prism.Events.IEventAggregator), null);
        aggregator.GetEvent<CyneTra.Core.Events.OnMsgEvent>().Subscribe(message => { if (listening) found.Enqueue(message); });
        try
        {
            var rules = CyneTra.Core.Info.ValidateRule.GetSWMMValidationSeeds();
            // Only rules 400 and 408 are selected.
            foreach (var rule in rules) rule.Selected = rule.Code == "400" || rule.Code == "408";
            using var form = new frmNetworkDataAnalysis();
            Assert.True(form.Init(rules));
            form.Show();

            Find<ToolStrip>(form)!.Items.OfType<ToolStripButton>().Single(b => b.Name == "btnAnalyze").PerformClick();
            var until = DateTime.UtcNow.AddSeconds(20);
            // The loop waits for the 408 message, which comes after the 400 message in the
            // expected order, so both are in the queue when it ends.
            while (!found.Any(m => m.IsValidation && m.Description.StartsWith("408:")) && DateTime.UtcNow < until) { System.Windows.Forms.Application.DoEvents(); System.Threading.Thread.Sleep(20); }

            // J1 has no maximum depth, so C1, one foot deep, is deeper than the junction it runs into.
            Assert.Equal(new[] { ("J1", "Junction", "400:"), ("C1", "Conduit", "408:") }, found.Where(m => m.IsValidation).Select(m => (m.AssetID, m.Table, m.Description.Substring(0, 4))));
        }
        finally
        {
            listening = false;
            ModelService.GetInstance().SWMMModelInfo = null;
            service.AssetRegInfo = null;
        }
    }

    [Fact]
    public void AnInformationTableIsImportedFromADbfFile()
    {
        string dbf = Path.Combine(folder, "JUNCTION.dbf");
        // Writes a two-row dBASE file with an ID column, which the table is keyed on, and two
        // attribute columns.
        using (var writer = new NetTopologySuite.IO.Esri.Dbf.DbfWriter(dbf, new NetTopologySuite.IO.Esri.Dbf.Fields.DbfField[]
        {
            new NetTopologySuite.IO.Esri.Dbf.Fields.DbfCharacterField("ID", 10),
            new NetTopologySuite.IO.Esri.Dbf.Fields.DbfCharacterField("CREW", 10),
            new NetTopologySuite.IO.Esri.Dbf.Fields.DbfNumericDoubleField("SURVEYYR", 8, 0),
        }, System.Text.Encoding.UTF8))
        {
            writer.Write(new System.Collections.Generic.Dictionary<string, object> { ["ID"] = "J1", ["CREW"] = "North", ["SURVEYYR"] = 2021.0 });
            writer.Write(new System.Collections.Generic.Dictionary<string, object> { ["ID"] = "J2", ["CREW"] = "South", ["SURVEYYR"] = 2019.0 });
        }
        var table = new CyneTra.Core.Info.InfoTable();
        using var form = new CyneTra.AssetModule.Utl.frmImportInforTable();
        // The import targets junctions, and Init must report that the form is ready.
        Assert.True(form.Init(table, true, (int)CyneTra.Core.Common.WaterAssetType.Junction));
        form.Show();
        // The file path is typed into txtFile, found by name anywhere in the form, the way a user
        // would enter it.
        form.Controls.Find("txtFile", true).OfType<TextBox>().Single().Text = dbf;

        form.Controls.Find("okButton", true).OfType<Button>().Single().PerformClick();

        Assert.True(form.m_bOK);
        // ID is not imported as a field: it becomes the key of ElmInfos, and the other fields keep
        // their order from the file.
        Assert.Equal(new[] { "CREW", "SURVEYYR" }, table.TableInfo.Fields.Select(f => f.Name));
        // dBASE character fields come back padded to their width of 10, which is why the value is
        // trimmed.
        Assert.Equal("South", table.ElmInfos["J2"].ElmInfo["CREW"].ToString().Trim());
        Assert.Equal(2021.0, Convert.ToDouble(table.ElmInfos["J1"].ElmInfo["SURVEYYR"]));
    }

    [Fact]
    public void UpdatingChildScenariosPushesTheActiveScenariosJunctions()
    {
        var service = AssetService.GetInstance();
        service.AssetRegInfo = new CyneTra.Core.Info.AssetRegInfo { AssetDataPath = folder, AssetCategory = CyneTra.Core.Common.AssetCategory.Water };
        try
        {
            File.WriteAllText(Path.Combine(folder, "Base.inp"), "[TITLE]\nBase network\n");
            // Child starts as a copy of Base.inp and is then given its own model, with J1 at X 1.
            Assert.True(new ScenarioService().CreateScenario(service.GetScenarioInfos(), "Base", "Child").Success);
            Assert.True(service.SaveScenarioData(service.GetScenarioInfo("Child"), new CyneTra.Core.Water.WaterModelInfo
            {
                Junctions = new() { new CyneTra.Core.Water.Junction { AssetId = "J1", X = 1, Elevation = 7 } }
            }));
            if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
            // The active (base) scenario moved J1 and added J2.
            ModelService.GetInstance().ModelInfo = new CyneTra.Core.Water.WaterModelInfo
            {
                Junctions = new() { new CyneTra.Core.Water.Junction { AssetId = "J1", X = 5, Elevation = 7 }, new CyneTra.Core.Water.Junction { AssetId = "J2", X = 9 } }
            };

            // The update raises a modal question, and RunModal answers it with Yes.
            HydraulicTests.RunModal(() => ScenarioUtl.UpdateChildScenarios(false), HydraulicTests.Answer("Yes"));

            // The child model is reopened by scenario name to read what the update saved.
            var junctions = service.OpenModelInfo("Child").Junctions.ToDictionary(j => j.AssetId);
            Assert.Equal(new[] { "J1", "J2" }, junctions.Keys.OrderBy(k => k));
            // J1 now has the active scenario's X of 5 instead of 1, and J2 was added.
            Assert.Equal(5, junctions["J1"].X);
        }
        finally
        {
            ModelService.GetInstance().ModelInfo = null;
            service.AssetRegInfo = null;
        }
    }
}
