/*
 * Drives the module's forms end to end: the twin-set dialogs of water and sewer projects, creating
 * and cloning RDII sensitivities, the surge multiple graph read from a hand-written surge output
 * file, and a pipe inspection import served by a local HTTP listener. OpenProject gives each test
 * a started module and a fresh data folder, and Messages collects what the module publishes during
 * one call. Dialog steps are passed as functions that return false until their form is open, so
 * each modal dialog is filled and closed in turn. Each test clears the model info it set in a
 * finally block, so later tests in the shared collection start without it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.AssetModule.RDII;
using CyneTra.Core.Common;
using CyneTra.Core.Events;
using CyneTra.Core.Info;
using CyneTra.Editor;
using CyneTra.Editor.SWMM;
using Xunit;

namespace CyneTra.AssetModule.Tests;

/// <summary>Twin sets, RDII sensitivity, the surge multiple graph and the ITpipes import.</summary>
[Collection("AssetModule")]
public class TwinSetRdiiTests
{
    /// <summary>
    /// Single throws when the name matches no control or more than one, so a renamed or duplicated
    /// control fails the test here rather than later.
    /// </summary>
    private static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).Single();

    /// <summary>
    /// Tool strip items are not controls, so Controls.Find cannot reach them; every ToolStrip in
    /// the tree is searched, and the name must match exactly one item across all of them.
    /// </summary>
    private static ToolStripItem FindItem(Control root, string name) =>
        AllControls(root).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.Name == name);

    /// <summary>
    /// Depth first: each control comes before its own children, and the walk recurses through every
    /// level below the root.
    /// </summary>
    private static IEnumerable<Control> AllControls(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));

    /// <summary>A started module whose project, of the given kind, keeps its data in a fresh folder.</summary>
    internal static void OpenProject(AssetCategory category)
    {
        TestBootstrapper.Start();
        // A service is only made when GetInstance returns null, so one left by an earlier test in
        // the collection is reused.
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        // A GUID in "N" form (32 hex digits, no hyphens) makes the folder unique per call, so one
        // test's saved sets or sensitivities never show up in another.
        string folder = Path.Combine(Path.GetTempPath(), "cynetra-twin-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // Replacing the whole registration info sets both the project kind and the data path
        // together; later saves and reads in the test go under this folder.
        AssetService.GetInstance().AssetRegInfo = new AssetRegInfo { AssetCategory = category, AssetDataPath = folder };
    }

    /// <summary>The messages the module shows while the call runs.</summary>
    internal static List<string> Messages(Action call)
    {
        var messages = new List<string>();
        // The subscription is never removed, so this flag is what stops messages published after
        // the call, by later tests, from landing in this list.
        bool listening = true;
        // The aggregator is taken from the container rather than created, so it is the one the
        // module publishes on.
        var events = (Prism.Events.IEventAggregator)BaseService.Container.Resolve(typeof(Prism.Events.IEventAggregator), null);
        events.GetEvent<OnMsgEvent>().Subscribe(m => { if (listening) messages.Add(m.Description); });
        try { call(); }
        finally { listening = false; }
        return messages;
    }

    [Fact]
    public void OpeningTheTwinSetsOfAWaterProjectIsRefusedWithoutAWaterLicence()
    {
        OpenProject(AssetCategory.Water);

        var messages = Messages(() => DocWinData.Instance.LuanchTwinSets());

        Assert.Contains("This function requires an AquaTwin Water license.", messages);
        // The refusal must come before any dialog opens, so no twin-set form may be among the open
        // forms.
        Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), f => f is frmAlternativeSet);
    }

    [Theory]
    [InlineData(true, "Pipe")]
    [InlineData(false, "Conduit")]
    public void GlobalTwinSetsAreMadeForEachTypeAndListedWhenTheTwinSetsReopen(bool water, string link)
    {
        // Every type of the twin sets, Junction to Demand (water) or Inflow (sewer), in order.
        Type types = water ? typeof(WaterAlternativeType) : typeof(SewerAlternativeType);
        // The types are expected to run from 0 up to one below Ceiling; with Ceiling at 5, say,
        // the tree must hold nodes whose names parse to 0, 1, 2, 3 and 4 in that order.
        int count = water ? (int)WaterAlternativeType.Ceiling : (int)SewerAlternativeType.Ceiling;
        OpenProject(water ? AssetCategory.Water : AssetCategory.Sewer);
        // The model gets one link so the global set of the link type has an asset to hold, which
        // the file check below looks for.
        if (water) ModelService.GetInstance().ModelInfo = new Core.Water.WaterModelInfo { Pipes = new() { new Core.Water.Pipe { AssetId = "P1" } } };
        else ModelService.GetInstance().SWMMModelInfo = new Core.SWMM.SWMMModelInfo { Conduits = new() { new Core.SWMM.Conduit { AssetId = "C1" } } };
        // Builds the dialog for the project kind; Init must return true, and is called again for
        // the reopened dialog so both go through the same set-up.
        Form Open() { Form form = water ? new frmAlternativeSet() : new SWMM.frmSWMMAlternativeSet(); Assert.True(water ? ((frmAlternativeSet)form).Init() : ((SWMM.frmSWMMAlternativeSet)form).Init()); return form; }
        try
        {
            AssetFormTests.Drive(() => Open().ShowDialog(), forms =>
            {
                var form = forms.SingleOrDefault(f => f is frmAlternativeSet || f is SWMM.frmSWMMAlternativeSet);
                if (form == null) return false;
                var tree = Find<TreeView>(form, "tree");
                // Node names are enum names; parsing each back to its number checks that every
                // type appears once, in enum order, with none missing.
                Assert.Equal(Enumerable.Range(0, count), tree.Nodes.Cast<TreeNode>().Select(n => Convert.ToInt32(Enum.Parse(types, n.Name))));
                Assert.Equal("Run Options", tree.Nodes[Enum.GetName(types, water ? (int)WaterAlternativeType.Run : (int)SewerAlternativeType.Run)].Text);
                var global = ((ToolStripDropDownItem)FindItem(form, "btnNew")).DropDownItems["mnuCreateGlobal"];
                // Posted with BeginInvoke so this step returns before the click opens the name
                // dialog, which the next step fills; clicking directly would block here.
                form.BeginInvoke(new Action(global.PerformClick));
                return true;
            }, forms =>
            {
                var name = forms.OfType<frmCreateSelectionAlternative>().SingleOrDefault();
                if (name == null) return false;
                Find<DevExpress.XtraEditors.TextEdit>(name, "txtName").Text = "Wet";
                Find<Button>(name, "okButton").PerformClick();
                return true;
            }, forms =>
            {
                var form = forms.Single(f => f is frmAlternativeSet || f is SWMM.frmSWMMAlternativeSet);
                // Waits until the name dialog has closed, so the new set has been made before the
                // tree is read.
                if (forms.OfType<frmCreateSelectionAlternative>().Any()) return false;
                // The new set must be the only child of the link type's node, keyed "Pipe" or
                // "Conduit".
                Assert.Equal("Wet", Find<TreeView>(form, "tree").Nodes[link].Nodes.Cast<TreeNode>().Single().Text);
                // Close is posted for the same reason as the click above: the step must return
                // before the dialog goes away.
                form.BeginInvoke(new Action(form.Close));
                return true;
            });

            // The set of the link type holds the model's link, under the link type's folder, and a reopened dialog lists it.
            string file = AssetService.GetInstance().GetAlternativeFile(water ? (int)WaterAlternativeType.Pipe : (int)SewerAlternativeType.Conduit, "Wet");
            // The file lies under the link type's folder, and holding "P1" or "C1" shows the
            // global set took the model's link.
            Assert.Contains(water ? "P1" : "C1", File.ReadAllText(file));
            // A second dialog reads the sets from disk, so the set is listed because it was saved,
            // not because the first dialog still held it.
            using var reopened = Open();
            Assert.Equal("Wet", Find<TreeView>(reopened, "tree").Nodes[link].Nodes.Cast<TreeNode>().Single().Text);
        }
        finally
        {
            // Both infos are cleared whichever kind the case used, so no model is left for the
            // next test.
            ModelService.GetInstance().ModelInfo = null;
            ModelService.GetInstance().SWMMModelInfo = null;
        }
    }

    [Fact]
    public void ANewRdiiSensitivityIsNamedGivenItsJunctionAndMeasurementsAndSaved()
    {
        OpenProject(AssetCategory.Sewer);
        // Only UH1 is added to the combo data; J2's group UH2 is not, so it has no entry to pick.
        EditorComboData.AppendItem(ComboDataType.UHGroup, "UH1");
        ModelService.GetInstance().SWMMModelInfo = new Core.SWMM.SWMMModelInfo
        {
            Junctions = new()
            {
                new Core.SWMM.Junction { AssetId = "J1", Inflows = new Inflow { RDII = new Editor.SWMM.RDII { UHgroup = "UH1", SewerArea = 2 } } },
                new Core.SWMM.Junction { AssetId = "J2", Inflows = new Inflow { RDII = new Editor.SWMM.RDII { UHgroup = "UH2", SewerArea = 1 } } }
            }
        };
        try
        {
            HydraulicTests.RunModal(() => DocWinData.Instance.CreateNewRDIISensitivity(),
                forms =>
                {
                    var name = forms.OfType<frmCreateNewRDIICal>().SingleOrDefault();
                    if (name == null) return false;
                    Assert.Equal("New RDII Sensitivity", name.Text);
                    Find<DevExpress.XtraEditors.TextEdit>(name, "txtName").Text = "Wet2024";
                    Find<Button>(name, "okButton").PerformClick();
                    return true;
                },
                forms =>
                {
                    var form = forms.OfType<frmEditRDIISensitivity>().SingleOrDefault();
                    if (form == null) return false;
                    // Picking UH1 filters the asset list, which the next assert checks holds J1
                    // alone.
                    Find<ComboBox>(form, "cmbUHGroup").SelectedItem = "UH1";
                    // Only the junction of the chosen UH group is offered.
                    Assert.Equal(new[] { "J1" }, Find<ComboBox>(form, "cmbAssetID").Items.Cast<string>());
                    // J1 goes into the list of chosen assets; selecting it first lets the add
                    // button give it a measurement row, which is saved as data point number 1.
                    Find<Button>(form, "btnAddAsset").PerformClick();
                    Find<ListBox>(form, "lstAssetID").SelectedIndex = 0;
                    FindItem(form, "btnAdd").PerformClick();
                    // The close is posted; the last step answers the question that follows with
                    // Yes, and the asserts below read what was saved.
                    form.BeginInvoke(new Action(form.Close));
                    return true;
                },
                HydraulicTests.Answer("Yes"));

            var saved = AssetService.GetInstance().GetRDIISensitivityInfo("Wet2024");
            Assert.NotNull(saved);
            Assert.Equal("UH1", saved.UHGroupID);
            var junction = Assert.Single(saved.CalibData);
            Assert.Equal("J1", junction.AssetId);
            Assert.Equal(1, Assert.Single(junction.DataPoints).No);
            // It is kept apart from the RDII calibrations.
            Assert.Null(AssetService.GetInstance().GetRDIICalibrationInfo("Wet2024"));
        }
        finally
        {
            // Cleared in finally, together with the combo data, so neither the junctions nor UH1
            // reach later tests.
            ModelService.GetInstance().SWMMModelInfo = null;
            EditorComboData.Reset();
        }
    }

    /// <summary>Clone on the RDII sensitivity "Wet" in the model tree names a copy, which its editor saves.</summary>
    [Fact]
    public void CloneOnAnRdiiSensitivitySavesANamedCopy()
    {
        OpenProject(AssetCategory.Sewer);
        // The saved original holds one junction, J1, which the copy must carry over.
        Assert.True(AssetService.GetInstance().SaveRDIISensitivityInfo(new Core.Calibration.RDIICalibrationInfo { Name = "Wet", CalibData = new() { new Core.Calibration.CalibrationData { AssetId = "J1" } } }));
        var tree = (TreeView)DocWinData.Instance.Controls.Find("treeViewModel", true).Single();
        // The root is reused if the tree already has it, so running after other tests does not add
        // a second root with the same key.
        TreeNode root = tree.Nodes["RDIISensitivity"] ?? tree.Nodes.Add("RDIISensitivity", "Sensitivity Analysis - RDII");
        // The child's key joins the root key and the name, and it becomes the selected node, which
        // gives the sensitivity to clone.
        tree.SelectedNode = root.Nodes.Add("RDIISensitivityWet", "Wet");

        // The handler is private, so it is called through reflection with a null sender and empty
        // event args, as a menu click would pass.
        HydraulicTests.RunModal(() => typeof(DocWinData).GetMethod("mnuTwinClone_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(DocWinData.Instance, new object[] { null, EventArgs.Empty }),
            forms =>
            {
                var name = forms.OfType<frmCreateNewRDIICal>().SingleOrDefault();
                if (name == null) return false;
                Find<DevExpress.XtraEditors.TextEdit>(name, "txtName").Text = "Wet2";
                Find<Button>(name, "okButton").PerformClick();
                return true;
            },
            forms =>
            {
                var form = forms.OfType<frmEditRDIISensitivity>().SingleOrDefault();
                if (form == null) return false;
                form.BeginInvoke(new Action(form.Close));
                return true;
            },
            HydraulicTests.Answer("Yes"));

        // The copy under the new name must keep J1 as its only junction.
        Assert.Equal("J1", Assert.Single(AssetService.GetInstance().GetRDIISensitivityInfo("Wet2").CalibData).AssetId);
    }

    /// <summary>
    /// A surge run's output as the surge engine writes it: a header, the names, then per step the
    /// flows, forces and leakages of the links (no nodes or tanks here).
    /// </summary>
    internal static void WriteSurgeOutput(string file, string[] links, float[][] flows)
    {
        // A using declaration closes the file when the method returns, so the reader sees the
        // complete output.
        using var writer = new BinaryWriter(File.Create(file));
        // Header ints: the step count, a zero, the link count and a zero; with three steps and two
        // links this writes 3, 0, 2, 0.
        writer.Write(flows.Length); writer.Write(0); writer.Write(links.Length); writer.Write(0);
        // With three steps the doubles are 0, 2 and 1; the graph then reads points at x 0, 1 and
        // 2.
        writer.Write(0.0); writer.Write((double)(flows.Length - 1)); writer.Write(1.0);
        // Each name is padded with '\0' to 64 chars; BinaryWriter writes chars as UTF-8, so ASCII
        // names take exactly 64 bytes each.
        foreach (string link in links) writer.Write(link.PadRight(64, '\0').ToCharArray());
        // Per step the link flows are followed by 2 × links zeros, so each step holds 3 × links
        // floats; with two links that is six floats.
        foreach (float[] step in flows)
            foreach (float value in step.Concat(new float[2 * links.Length])) writer.Write(value);
    }

    [Fact]
    public void TheSurgeMultipleGraphChartsTheSurgeFlowOfEachSelectedPipe()
    {
        // RiskProject is disposed at the end, which also closes its folder for the output file.
        using var project = new RiskProject();
        if (ModelService.GetInstance() == null) new ModelService(new Prism.Events.EventAggregator());
        ModelService.GetInstance().ModelInfo = new Core.Water.WaterModelInfo
        {
            Pipes = new() { new Core.Water.Pipe { AssetId = "P1", Diameter = 100 }, new Core.Water.Pipe { AssetId = "P2", Diameter = 300 } }
        };
        // The file is named for the run "Base", which is why the series names end in "(Base)";
        // P2's flows run 20, 18, 16 over the three steps.
        WriteSurgeOutput(Path.Combine(project.Folder, "Base.surgeout"), new[] { "P1", "P2" },
            new[] { new[] { 10f, 20f }, new[] { 12f, 18f }, new[] { 15f, 16f } });
        var pipes = (ArcGIS.Desktop.Mapping.FeatureLayer)ArcGIS.Desktop.Mapping.MapView.Active.Map.GetLayersAsFlattenedList().Single(l => l.Name == "wPressurizedMain");
        // Both pipes are selected on the map layer inside QueuedTask, and Wait blocks until the
        // selection is made before the graph is asked for.
        ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => pipes.Select(new ArcGIS.Core.Data.QueryFilter { WhereClause = "FacilityID IN ('P1', 'P2')" })).Wait();
        // Setting Instance to null before reading it means the pane comes from this test's
        // selection and model, not from a pane kept by an earlier test.
        DocWinProperty.Instance = null;
        DocWinProperty pane = DocWinProperty.Instance;
        using var host = new Form();
        host.Controls.Add(pane);
        // The pane is removed before the form closes, because disposing a form disposes its child
        // controls and the pane must outlive this host.
        host.FormClosing += (s, e) => host.Controls.Remove(pane);
        host.Show();
        try
        {
            var graph = ((ToolStripSplitButton)FindItem(pane, "btnGraph")).DropDownItems["mnuSurgeMultipleGraph"];

            graph.PerformClick();
            Surge.frmSurgeGraphMultiple form = null;
            // Polls up to 500 times, 10 ms apart, about five seconds, pumping messages with
            // DoEvents so the graph can open on this thread.
            for (int i = 0; i < 500 && form == null; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(10);
                form = GraphWorkspaceService.CurrentWorkspace?.Graphs.OfType<Surge.frmSurgeGraphMultiple>().LastOrDefault();
            }

            Assert.NotNull(form);
            var chart = AllControls(form).OfType<DevExpress.XtraCharts.ChartControl>().Single();
            // One series per selected pipe, in selection order: P1 then P2.
            Assert.Equal(new[] { "P1 (Base)", "P2 (Base)" }, chart.Series.Cast<DevExpress.XtraCharts.Series>().Select(s => s.Name));
            // The selected parameter is the flow, one point a second.
            Assert.Equal(new[] { (0.0, 20.0), (1, 18), (2, 16) }, ((List<Core.Common.TSPoint>)chart.Series[1].DataSource).Select(p => (p.X, p.Y)));
        }
        finally
        {
            // Closing the host, the graph workspace and the model in finally keeps a failed assert
            // from leaving any of them for the next test.
            host.Close();
            GraphWorkspaceService.CurrentWorkspace?.Close();
            ModelService.GetInstance().ModelInfo = null;
        }
    }

    /// <summary>
    /// An ITpipes server on this machine: a token for the key "key-1", then, for that bearer
    /// token only, the answer of each path.
    /// </summary>
    private static System.Net.HttpListener ServeITPipes(Dictionary<string, string> answers)
    {
        // Binding to port 0 lets the system pick a free port, which is read and then released so
        // the HttpListener can take it.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new System.Net.HttpListener();
        listener.Prefixes.Add("http://localhost:" + port + "/");
        listener.Start();
        // Points the import at this listener, so no outside server is contacted.
        Core.Survey.ITPipesService.ServerUrl = "http://localhost:" + port;
        // A background thread does not keep the test process alive once the tests end.
        new System.Threading.Thread(() =>
        {
            while (listener.IsListening)
            {
                System.Net.HttpListenerContext context;
                // GetContext throws once the listener is stopped or disposed, which is how the
                // thread exits when the test's using block ends.
                try { context = listener.GetContext(); } catch (System.Net.HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                string path = context.Request.Url.AbsolutePath, body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // The token path answers only when the body holds "key-1"; other paths need the
                // bearer token it hands out and a known path, and anything else gets null.
                string answer = path == "/api/Token" ? (body.Contains("key-1") ? "{\"accessToken\":\"t-9\"}" : null)
                    : context.Request.Headers["Authorization"] == "Bearer t-9" && answers.TryGetValue(path, out var found) ? found : null;
                // A null answer becomes a 401 with an empty body, so a wrong key, missing token or
                // unknown path all fail the same way.
                context.Response.StatusCode = answer == null ? 401 : 200;
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(answer ?? "");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    [Fact]
    public void TheITPipesImportReadsAProjectsPipeInspectionsWithTheirAssetsAndObservations()
    {
        // Disposing the listener at the end of the test stops the serving thread through the
        // exception path above.
        using var server = ServeITPipes(new Dictionary<string, string>
        {
            ["/api/projects"] = "{\"projects\":{\"items\":[{\"projectId\":\"p1\",\"projectName\":\"Main St\"}]}}",
            ["/api/p1/assets/pipe"] = "{\"items\":[{\"assetId\":31,\"assetName\":\"S-1\",\"street\":\"Main St\",\"customFields\":[{\"fieldName\":\"US_MH\",\"fieldValue\":\"MH-1\"}]}],\"hasNext\":false}",
            ["/api/p1/inspections/pipe"] = "{\"items\":[{\"inspectionId\":7,\"assetId\":31,\"status\":\"Complete\"}],\"hasNext\":false}",
            ["/api/p1/observations/pipe"] = "{\"items\":[{\"observationId\":1,\"inspectionId\":7,\"distance\":12.5,\"code\":\"B\"},{\"observationId\":2,\"inspectionId\":7,\"distance\":30,\"code\":\"CL\"}],\"hasNext\":false}"
        });
        using var form = new frmInspectionImportITPipes();
        // Init with false must succeed before the form is shown.
        Assert.True(form.Init(false));
        form.Show();
        // A message box would wait for an answer: it is closed, and the import then fails.
        using var boxes = new System.Windows.Forms.Timer { Interval = 50 };
        // Every 50 ms any open form whose type name is "MessageBoxForm" is closed, so a failing
        // import ends rather than waiting for an answer that never comes.
        boxes.Tick += (s, e) => { foreach (var box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray()) box.Close(); };
        boxes.Start();

        Find<DevExpress.XtraEditors.TextEdit>(form, "txtAPIKey").Text = "key-1";
        // Connect fetches the token with the typed key; OK then reads the projects, assets,
        // inspections and observations.
        Find<Button>(form, "btnConnect").PerformClick();
        Find<Button>(form, "btnOK").PerformClick();

        Assert.True(form.m_bOK);
        var inspection = Assert.Single(form.m_pInspections);
        // Inspection 7 is joined to asset 31 by its asset id, which gives the segment name S-1,
        // the street and the US_MH custom field, MH-1.
        Assert.Equal((7L, "S-1", "Main St", "MH-1"), (inspection.InspectionID, inspection.Pipe_Segment_Reference, inspection.Street, inspection.Upstream_MH));
        // Both observations carry inspection id 7, so both belong to this inspection, kept in the
        // order served.
        Assert.Equal(new[] { "B", "CL" }, inspection.Conditions.Select(c => c.PACP_Code));
        Assert.Equal(12.5, inspection.Conditions[0].Distance);
    }
}
