/*
 * Drives ScriptLibrary end to end in a temporary project from ProjectFixture: a program is
 * created, saved, renamed, summarised, exported to a folder and imported back. Every call reuses
 * the one context captured at the start. The header line at the top of the source is what the
 * summary reads as the program's input schema.
 */
using System.IO;
using System.Linq;
using CyneTra.Application.Scripts;
using Xunit;

namespace CyneTra.Application.Tests;

public class ScriptLibraryTests
{
    /// <summary>
    /// The first line is the input header, and its JSON object becomes summary.Inputs; the second
    /// line is the body. Export and import must both keep this text byte for byte.
    /// </summary>
    private const string Source = "# aquatwin-inputs: {\"threshold\": {\"type\": \"number\", \"default\": 40, \"min\": 0}, \"label\": {\"type\": \"string\", \"required\": false}}\nprint(inputs['threshold'])\n";

    [Fact]
    public void AProgramIsCreatedRenamedExportedAndImported()
    {
        using var fixture = new ProjectFixture();
        var library = new ScriptLibrary();
        var context = library.CaptureContext();

        var created = library.Create(context, "Flows");
        Assert.True(created.Succeeded, created.Message);
        string id = created.Value.ScriptId;
        // Names are compared without regard to case, so "flows" is refused while "Flows" exists.
        Assert.Equal(ScriptStatus.NameCollision, library.Create(context, "flows").Status);
        Assert.True(library.SaveSource(context, id, Source).Succeeded);
        // Rename trims the new name, so the stored name has no surrounding spaces.
        Assert.Equal("Pressure check", library.Rename(context, id, " Pressure check ").Value.Name);

        // The header's inputs come back as the program's input schema.
        var summary = library.ReadProgramSummary(context, id).Value;
        Assert.True(summary.MainAvailable);
        var threshold = summary.Inputs.Value.GetProperty("threshold");
        Assert.Equal("number", threshold.GetProperty("type").GetString());
        Assert.Equal(40, threshold.GetProperty("default").GetDouble());
        Assert.Equal(0, threshold.GetProperty("min").GetDouble());
        Assert.False(summary.Inputs.Value.GetProperty("label").GetProperty("required").GetBoolean());

        string exports = Path.Combine(fixture.Folder, "exports");
        Directory.CreateDirectory(exports);
        Assert.True(library.ExportProgram(context, id, exports).Succeeded);
        // The export folder takes the program's current name, not the name it was created with.
        string exported = Path.Combine(exports, "Pressure check");
        Assert.Equal(Source, File.ReadAllText(Path.Combine(exported, "script.py")));
        Assert.False(File.Exists(Path.Combine(exported, "metadata.json")));
        // A second export into the same folder does not overwrite; it reports AlreadyExists.
        Assert.Equal(ScriptStatus.AlreadyExists, library.ExportProgram(context, id, exports).Status);

        var import = library.PrepareFolderImport(context, exported, "createNew", "Pressure check");
        Assert.True(import.Succeeded, import.Message);
        var report = library.CommitFolderImport(import.Value);
        Assert.True(report.Succeeded, report.Message);
        // With createNew, an import whose name is already taken gets the first free suffix, here "
        // (1)", and List then returns both programs.
        Assert.Equal("Pressure check (1)", report.Value.Program.Name);
        Assert.Equal(Source, library.Read(context, report.Value.Program.ScriptId).Value.Source);
        Assert.Equal(new[] { "Pressure check", "Pressure check (1)" }, library.List(context).Value.Select(p => p.Name));
    }

    [Fact]
    public void ABadInputHeaderBlocksTheRunButNotTheProgram()
    {
        using var fixture = new ProjectFixture();
        var library = new ScriptLibrary();
        var context = library.CaptureContext();
        string id = library.Create(context, "Broken").Value.ScriptId;
        // A key that starts with a digit makes the whole header invalid.
        library.SaveSource(context, id, "# aquatwin-inputs: {\"1st\": {\"type\": \"number\"}}\n");

        // The summary can still be read, but Inputs is null and InputError says why, so only a run
        // is blocked.
        var summary = library.ReadProgramSummary(context, id).Value;
        Assert.Null(summary.Inputs);
        Assert.Contains("invalid input declaration", summary.InputError);
    }
}
