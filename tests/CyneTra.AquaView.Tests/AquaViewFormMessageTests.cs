/*
 * Drives AquaViewForm through AquaViewHarness: each test sends JSON web messages to the form's
 * handler, then inspects its private fields, the standalone-state.json file, the recent items and
 * the crash log. xUnit creates a new instance per test, so each test gets its own harness and
 * temporary folder, and disposes it afterwards. Most tests first open a generated project through
 * a recent item, because that path loads flood data, the network and the terrain server together.
 */
using System.Net;
using System.Reflection;
using System.Text.Json;
using Xunit;

namespace CyneTra.AquaView.Tests;

public sealed class AquaViewFormMessageTests : IDisposable
{
    private readonly AquaViewHarness _host = new();

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Opens a project the same way the start page does, by sending openStartupRecent with the id
    /// of a stored recent item.
    /// </summary>
    private void OpenProjectRecent(string project, string scenario)
    {
        _host.Recents.AddOrUpdateProjectFolderRecent(project, Path.Combine(project, "AquaView"), scenario, "Project");
        // Takes the first valid item as the one just added. Tests call this before adding any
        // other recent.
        var id = _host.Recents.LoadValidItems().First().Id;
        _host.Send($$"""{"type":"openStartupRecent","id":"{{id}}"}""");
    }

    private JsonElement ScenarioState(string project, string scenario)
    {
        // The state file holds one entry per scenario under "scenarios", and the scenario name is
        // matched without regard to case.
        using var state = JsonDocument.Parse(File.ReadAllText(Path.Combine(project, "AquaView", "standalone-state.json")));
        // Clone keeps the element usable after the using block disposes the document.
        return state.RootElement.GetProperty("scenarios").EnumerateObject()
            .Single(entry => string.Equals(entry.Name, scenario, StringComparison.OrdinalIgnoreCase)).Value.Clone();
    }

    [Fact]
    public void OpeningProjectFolderLoadsTheRecentScenarioAndRemembersIt()
    {
        var project = _host.WriteProject("Base", "Storm");

        // With one recent pointing at the Storm scenario, the form loads Storm without asking,
        // logs nothing and names the window after the scenario.
        OpenProjectRecent(project, "Storm");

        Assert.Empty(_host.LogLines());
        Assert.Equal("AquaView - Storm", _host.Form.Text);
        Assert.Equal(Path.Combine(project, "AquaView", "Storm", "flood-data.json"), _host.Get<string>("_loadedFloodPath"));
        // The generated flood file has three frames.
        Assert.Equal(3, _host.Get<AquaViewStandaloneModel>("_document").Frames.Count);
        Assert.Equal(Path.Combine(project, "AquaView", "Storm", "network.json"), _host.Get<string>("_loadedNetworkPath"));
        using var state = JsonDocument.Parse(File.ReadAllText(Path.Combine(project, "AquaView", "standalone-state.json")));
        Assert.Equal("Storm", state.RootElement.GetProperty("lastOpenedScenario").GetString());
        // Opening updates the existing entry for this project, so there is still a single recent,
        // now recording Storm.
        var recent = Assert.Single(_host.Recents.LoadValidItems());
        Assert.Equal("Storm", recent.ScenarioName);
    }

    [Fact]
    public void OpeningProjectFolderAsksForTheScenarioWhenThereAreSeveral()
    {
        var project = _host.WriteProject("Base", "Storm");
        // With no scenario named, a project with two scenarios makes the handler open a selection
        // dialog.
        _host.Set("_selectedFolderPath", project);

        _host.WhileDialogOpen(
            dialog =>
            {
                var controls = AquaViewHarness.Descendants(dialog).ToArray();
                var scenarios = controls.OfType<ListBox>().FirstOrDefault();
                // Index 1 picks Storm in the scenario list; other dialogs are only confirmed.
                if (scenarios is not null && dialog is StandaloneScenarioSelectionForm)
                {
                    scenarios.SelectedIndex = 1;
                }

                // The "&" is dropped because button texts may carry mnemonic markers.
                controls.OfType<Button>().First(button => button.Text.Replace("&", "") is "OK" or "Open").PerformClick();
            },
            () => _host.Send("""{"type":"openStartupProjectFolder"}"""));

        Assert.Empty(_host.LogLines());
        Assert.Equal("AquaView - Storm", _host.Form.Text);
        Assert.Equal("Storm", Assert.Single(_host.Recents.LoadValidItems()).ScenarioName);
    }

    [Fact]
    public void RecentsReopenManualSessionAndRemoveEntries()
    {
        var flood = Path.Combine(_host.Root, "manual", "flood.json");
        AquaViewHarness.WriteFlood(flood);
        _host.Recents.AddOrUpdateManualSessionRecent(flood, null, null, "flood");
        var id = _host.Recents.LoadValidItems().Single().Id;

        // A manual session recent stores only a flood path, and the window is named after the
        // recent's display name.
        _host.Send($$"""{"type":"openStartupRecent","id":"{{id}}"}""");
        var loadedFlood = _host.Get<string>("_loadedFloodPath");
        _host.Send($$"""{"type":"removeStartupRecent","id":"{{id}}"}""");
        // The second removal has no id, so it is logged and nothing else changes; the first
        // removal has already emptied the list.
        _host.Send("""{"type":"removeStandaloneRecent"}""");

        Assert.Equal(flood, loadedFlood);
        Assert.Equal("AquaView - flood", _host.Form.Text);
        Assert.Empty(_host.Recents.LoadValidItems());
        var error = Assert.Single(_host.LogLines());
        Assert.Contains("Recent item id was not provided.", error);
    }

    [Fact]
    public void ReopeningAManualSessionDropsTheNetworkOfTheProjectBefore()
    {
        // A project is opened first so a network is loaded when the manual session replaces it.
        OpenProjectRecent(_host.WriteProject("Base"), "Base");
        var flood = Path.Combine(_host.Root, "manual", "flood.json");
        AquaViewHarness.WriteFlood(flood);
        _host.Recents.AddOrUpdateManualSessionRecent(flood, null, null, "flood");
        var id = _host.Recents.LoadValidItems().Single(item => item.EntryType == StandaloneRecentEntryType.ManualSession).Id;

        // Since the manual session has no network path, the network of the earlier project is
        // cleared instead of carried over, both in the form and in the stored recent.
        _host.Send($$"""{"type":"openStartupRecent","id":"{{id}}"}""");

        Assert.Null(_host.Get<string?>("_loadedNetworkPath"));
        Assert.Null(_host.Recents.LoadValidItems().Single(item => item.EntryType == StandaloneRecentEntryType.ManualSession).NetworkPath);
    }

    [Fact]
    public void ManualSessionStartsFromPickedFiles()
    {
        var project = _host.WriteProject("Base");
        var scenarioRoot = Path.Combine(project, "AquaView", "Base");
        // The draft paths stand for files picked on the start page; the session starts from them.
        _host.Set("_startupDraftFloodPath", Path.Combine(scenarioRoot, "flood-data.json"));
        _host.Set("_startupDraftNetworkPath", Path.Combine(scenarioRoot, "network.json"));
        _host.Set("_startupDraftTerrainPath", Path.Combine(scenarioRoot, "Terrain"));

        _host.Send("""{"type":"startStartupManualSession"}""");

        Assert.Empty(_host.LogLines());
        Assert.NotNull(_host.Get<AquaViewStandaloneModel>("_document"));
        // The tiles folder is found under the picked terrain folder, and the draft flood path is
        // cleared once the session starts.
        Assert.Equal(Path.Combine(scenarioRoot, "Terrain", "tiles"), _host.Get<string>("_loadedTerrainTilesPath"));
        Assert.Null(_host.Get<string?>("_startupDraftFloodPath"));
        var recent = Assert.Single(_host.Recents.LoadValidItems());
        Assert.Equal(StandaloneRecentEntryType.ManualSession, recent.EntryType);
        Assert.Equal(Path.Combine(scenarioRoot, "network.json"), recent.NetworkPath);
    }

    [Fact]
    public void FrameRequestsDeliverFramesInRangeAndEvictDistantOnes()
    {
        OpenProjectRecent(_host.WriteProject("Base"), "Base");

        // Frame 0 is already delivered when the project opens and frame 2 is added by the request.
        // Index 99 is past the three frames, and the message without an index adds nothing;
        // neither is logged.
        _host.Send("""{"type":"requestFrame","frameIndex":2}""");
        _host.Send("""{"type":"requestFrame","frameIndex":99}""");
        _host.Send("""{"type":"requestFrame"}""");

        Assert.Empty(_host.LogLines());
        Assert.Equal(new[] { 0, 2 }, _host.Get<HashSet<int>>("_standaloneDeliveredFrameIndices").OrderBy(index => index));
    }

    [Fact]
    public void NetworkAssetsAreServedAsGeoJson()
    {
        OpenProjectRecent(_host.WriteProject("Base"), "Base");
        // "NETWORK" enables the one network asset written by WriteNetwork.
        using var request = JsonDocument.Parse("""{"type":"requestNetworkAssets","requestId":4,"enabledAssetIds":["NETWORK"]}""");

        _host.Send(request.RootElement.GetRawText());
        var assets = _host.Get<Dictionary<string, StandaloneNetworkAsset>>("_networkAssets").Values;
        // The response is rebuilt here from the same request and the form's loaded assets; it must
        // echo requestId 4 and carry the line as GeoJSON.
        var response = AquaViewStandaloneNetworkImportStore.BuildAssetResponse(request.RootElement, assets);

        Assert.Empty(_host.LogLines());
        using var payload = JsonDocument.Parse(response.PayloadJson);
        Assert.Equal(4, payload.RootElement.GetProperty("requestId").GetInt32());
        var geoJson = payload.RootElement.GetProperty("assets")[0].GetProperty("geoJson").GetString();
        Assert.Contains("\"LineString\"", geoJson);
    }

    [Fact]
    public void TerrainTilesAreServedOnLoopbackUntilCleared()
    {
        OpenProjectRecent(_host.WriteProject("Base"), "Base");
        var server = _host.Get<TerrainTileHttpServer>("_terrainTileServer");
        // The private listener is read through reflection to learn the random loopback port the
        // server bound to.
        var listener = (HttpListener)typeof(TerrainTileHttpServer).GetField("_listener", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(server)!;
        var baseUrl = listener.Prefixes.Single();

        using var client = new WebClient();
        // Tile 5/16/10 is the one file WriteProject puts under the tiles folder.
        var tile = client.DownloadData(baseUrl + "5/16/10.png");
        // A path that climbs out of the tiles folder gets 404 instead of a file from the scenario
        // folder.
        var missing = Assert.Throws<WebException>(() => client.DownloadData(baseUrl + "../manifest.json"));
        // Regeneration replaces the server with a new instance, and clearing the cache then stops
        // it and forgets the terrain path, so the same tile URL no longer answers.
        _host.Send("""{"type":"requestTerrainGeneration"}""");
        var regenerated = _host.Get<TerrainTileHttpServer>("_terrainTileServer");
        _host.Send("""{"type":"clearTerrainCache"}""");

        Assert.StartsWith("http://127.0.0.1:", baseUrl);
        Assert.Equal(AquaViewHarness.TileBytes, tile);
        Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
        Assert.NotSame(server, regenerated);
        Assert.Null(_host.Get<TerrainTileHttpServer?>("_terrainTileServer"));
        Assert.Null(_host.Get<string?>("_loadedTerrainPath"));
        Assert.Throws<WebException>(() => client.DownloadData(baseUrl + "5/16/10.png"));
    }

    [Fact]
    public void TwoDimensionalGraphOpensForSelectedCells()
    {
        OpenProjectRecent(_host.WriteProject("Base"), "Base");
        var scripts = new List<string>();
        var capability = _host.Get<AquaViewStandaloneGraphCapability>("_standaloneGraphCapability");
        // The private script runner is swapped for one that records the scripts, so the graph code
        // runs without a web view.
        typeof(AquaViewStandaloneGraphCapability).GetField("_executeScriptAsync", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(capability, (Func<string, Task>)(script => { scripts.Add(script); return Task.CompletedTask; }));

        // Mesh ids may arrive as numbers or strings; opening must neither log an error nor show a
        // popup.
        _host.Send("""{"type":"open2DGraph","meshIds":[1,"0",7]}""");

        Assert.Empty(_host.LogLines());
        Assert.Empty(_host.Popups);
        Assert.Contains(scripts, script => script.Contains("setStandaloneGraphSettings"));
    }

    [Fact]
    public void GraphSettingsAreSavedWithTheScenarioAndReadBack()
    {
        var project = _host.WriteProject("Base");
        OpenProjectRecent(project, "Base");

        _host.Send("""{"type":"saveStandaloneGraphSettings","settings":{"parameter":"Velocity","absoluteValue":true,"timeLabelMode":"clock"}}""");
        _host.Send("""{"type":"closeStandaloneProject"}""");
        // Closing resets the settings in memory to the default parameter, Depth.
        var afterClose = _host.Get<StandaloneGraphSettingsData>("_standaloneGraphSettings").Parameter;
        OpenProjectRecent(project, "Base");
        // After reopening, the settings come back from the state file, which also holds the saved
        // parameter under the scenario's entry.
        _host.Send("""{"type":"requestStandaloneGraphSettings"}""");

        Assert.Equal("Depth", afterClose);
        var settings = _host.Get<StandaloneGraphSettingsData>("_standaloneGraphSettings");
        Assert.Equal("Velocity", settings.Parameter);
        Assert.True(settings.AbsoluteValue);
        Assert.Equal("Velocity", ScenarioState(project, "Base").GetProperty("graphSettings").GetProperty("parameter").GetString());
    }

    /// <summary>Storm has only the older viewer settings file; opening it keeps Base's saved state.</summary>
    [Fact]
    public void OpeningAScenarioWithOlderSettingsFilesKeepsTheOtherScenarios()
    {
        var project = _host.WriteProject("Base", "Storm");
        OpenProjectRecent(project, "Base");
        _host.Send("""{"type":"saveStandaloneGraphSettings","settings":{"parameter":"Velocity"}}""");
        // Storm gets only a legacy viewer-settings.json file, so opening it must bring that file
        // into the shared state file.
        File.WriteAllText(Path.Combine(project, "AquaView", "Storm", "viewer-settings.json"), """{"darkMode":true}""");

        OpenProjectRecent(project, "Storm");

        // Opening Storm rewrites the state file, and Base's saved graph settings must still be
        // there.
        Assert.Equal("Velocity", ScenarioState(project, "Base").GetProperty("graphSettings").GetProperty("parameter").GetString());
        Assert.True(ScenarioState(project, "Storm").GetProperty("viewerSettings").GetProperty("darkMode").GetBoolean());
    }

    [Fact]
    public void GraphCsvIsWrittenToTheChosenFile()
    {
        OpenProjectRecent(_host.WriteProject("Base"), "Base");
        var target = Path.Combine(_host.Root, "graph.csv");

        _host.WhileDialogOpen(
            dialog =>
            {
                var controls = AquaViewHarness.Descendants(dialog).ToArray();
                // The editable combo box holds the file name; the click on Save writes the CSV
                // content from the message.
                controls.OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = target;
                controls.OfType<Button>().First(button => button.Text.Replace("&", "") == "Save").PerformClick();
            },
            () => _host.Send("""{"type":"exportStandaloneGraphCsv","csvContent":"Time,Cell 0 Depth\n0.17,0.2\n"}"""));
        // The second export has no csvContent, so it only logs an error and leaves the file as
        // written.
        _host.Send("""{"type":"exportStandaloneGraphCsv"}""");

        Assert.Equal("Time,Cell 0 Depth\n0.17,0.2\n", File.ReadAllText(target));
        var error = Assert.Single(_host.LogLines());
        Assert.Contains("Graph CSV content was not provided.", error);
    }

    [Fact]
    public void ViewerSettingsAreSavedForTheScenario()
    {
        var project = _host.WriteProject("Base");
        OpenProjectRecent(project, "Base");

        // The blank basemap is normalised before saving, while the other settings are stored as
        // sent.
        _host.Send("""{"type":"saveViewerSettings","settings":{"darkMode":true,"basemap":"","symbology":{"displayMode":"polygon2d"}}}""");

        Assert.Empty(_host.LogLines());
        var saved = ScenarioState(project, "Base").GetProperty("viewerSettings");
        Assert.True(saved.GetProperty("darkMode").GetBoolean());
        Assert.Equal("world-street", saved.GetProperty("basemap").GetString());
        Assert.Equal("polygon2d", saved.GetProperty("symbology").GetProperty("displayMode").GetString());
    }

    [Fact]
    public void CloseResetsTheSession()
    {
        OpenProjectRecent(_host.WriteProject("Base"), "Base");

        // Closing puts the window title back, clears the document, scenario and network assets,
        // and stops the terrain server.
        _host.Send("""{"type":"closeStandaloneProject"}""");

        Assert.Equal("AquaView", _host.Form.Text);
        Assert.Null(_host.Get<AquaViewStandaloneModel?>("_document"));
        Assert.Null(_host.Get<string?>("_selectedScenarioName"));
        Assert.Null(_host.Get<TerrainTileHttpServer?>("_terrainTileServer"));
        Assert.Empty(_host.Get<Dictionary<string, StandaloneNetworkAsset>>("_networkAssets"));
    }

    [Fact]
    public void ViewerErrorsAndBrokenMessagesAreLogged()
    {
        // The viewer's error is logged with source viewer-js; its stack goes into details and its
        // context into contextJson as raw JSON text.
        _host.Send("""{"type":"reportStandaloneError","message":"boom","stack":"at draw","context":{"frame":3}}""");
        // A jsError with this message writes no log line, since only two lines are expected.
        _host.Send("""{"type":"jsError","message":"ignored"}""");
        // Text that is not JSON is logged with source host-webmessage. Each of the two logged
        // errors also raises one popup.
        _host.Send("{not json");

        var lines = _host.LogLines().Select(line => JsonDocument.Parse(line).RootElement).ToArray();
        Assert.Equal(2, lines.Length);
        Assert.Equal("viewer-js", lines[0].GetProperty("source").GetString());
        Assert.Equal("boom", lines[0].GetProperty("message").GetString());
        Assert.Equal("at draw", lines[0].GetProperty("details").GetString());
        Assert.Equal("{\"frame\":3}", lines[0].GetProperty("contextJson").GetString());
        Assert.Equal("host-webmessage", lines[1].GetProperty("source").GetString());
        Assert.Equal(2, _host.Popups.Count);
    }
}
