/*
 * Checks AssetService against a fresh ProjectFixture folder. It covers project settings and
 * scenarios saved and read back, the project log written through Logger, and defect codes looked
 * up by a number and a standard name. Each test builds its own fixture, and disposing the fixture
 * resets the service and deletes the folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneTra.Core.Info;
using Xunit;

namespace CyneTra.Application.Tests;

public class AssetServiceTests
{
    [Fact]
    public void ProjectSettingsAndScenariosAreSavedAndReadBack()
    {
        using var fixture = new ProjectFixture();
        var assets = fixture.Assets;

        // The settings file is <project key>.ATD; a project without one starts from defaults.
        Assert.True(assets.InitializeAssetRegInfo(fixture.Key + ".ATD"));
        assets.AssetRegInfo.ActiveScenario = "Peak";
        assets.AssetRegInfo.ProjectLog = true;
        Assert.True(assets.SaveAssetRegInfo());
        Assert.True(File.Exists(fixture.Key + ".ATD"));
        // Clearing AssetRegInfo makes the next initialize read the saved file rather than keep the
        // object already in memory.
        assets.AssetRegInfo = null;
        Assert.True(assets.InitializeAssetRegInfo(fixture.Key + ".ATD"));
        Assert.Equal("Peak", assets.AssetRegInfo.ActiveScenario);
        Assert.True(assets.AssetRegInfo.ProjectLog);

        // Without a saved list the seed scenarios stand; a saved list replaces them.
        Assert.Equal(ScenarioInfo.GetScenarioSeeds().Select(s => s.Name), assets.GetScenarioInfos().Select(s => s.Name));
        var scenarios = new List<ScenarioInfo>
        {
            new ScenarioInfo { Name = "Base" },
            new ScenarioInfo { Name = "Peak", Parenent = "Base", Comment = "Summer peak" }
        };
        Assert.True(assets.SaveScenarioInfoToDB(scenarios));
        Assert.Equal(new[] { "Base", "Peak" }, assets.GetScenarioInfos().Select(s => s.Name));
        // The active scenario saved above is Peak, so its comment is the one that comes back.
        Assert.Equal("Summer peak", assets.GetActiveScenarioInfo().Comment);
        // The lookup by name is case-sensitive: "peak" does not find "Peak".
        Assert.Null(assets.GetScenarioInfo("peak"));
    }

    [Fact]
    public void LoggerWritesTheProjectLogOnlyWhenLoggingIsOn()
    {
        using var fixture = new ProjectFixture();
        var assets = fixture.Assets;
        fixture.Project.GetProjectFolder();

        Logger.AddLog("Asset", "Edit", "Pipe", "P-1", "off");
        // ProjectLog is still off, so the first entry leaves no log file, and ReadLogFile returns
        // null.
        Assert.Null(assets.ReadLogFile());

        assets.AssetRegInfo.ProjectLog = true;
        Logger.AddLog("Asset", "Edit", "Pipe", "P-1", "diameter 200");
        var logger = new Logger();
        logger.AddLogItm("Model", "Run", "Scenario", "Base");
        // FlushLogs writes the instance's queued item and empties its Logs list. The file then
        // holds two entries: the static AddLog entry first and this flushed one second, while the
        // entry made with logging off is absent.
        Logger.FlushLogs(logger);
        Assert.Empty(logger.Logs);

        var entries = assets.ReadLogFile();
        Assert.Equal(2, entries.Count);
        Assert.Equal("P-1", entries[0].Name);
        Assert.Equal("diameter 200", entries[0].Details);
        Assert.Equal("Base", entries[1].Name);
    }

    [Fact]
    public void EuPipeCodesScoreRootsAsRootsAndConnectionsAsConnections()
    {
        using var fixture = new ProjectFixture();
        // The checks pin BBA as roots with score 2 and cleaning, BAA with score 4, and BCA and BAH
        // as connection codes.
        var codes = fixture.Assets.GetDefectCodes(8, "eu-pipe");

        var roots = codes.Single(c => c.Code == "BBA");
        Assert.Equal(("Roots", 2d, "Cleaning"), (roots.Description, roots.DefaultScore, roots.RehabMethod));
        Assert.Equal(4, codes.Single(c => c.Code == "BAA").DefaultScore);
        Assert.Equal("Connection", codes.Single(c => c.Code == "BCA").Description);
        Assert.Equal("Defective connection", codes.Single(c => c.Code == "BAH").Description);
    }
}
