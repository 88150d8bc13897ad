/*
 * Walks NotebookLibrary through create, import from a folder, duplicate, list and export inside a
 * ProjectFixture, with every call taking the context captured once at the start. Results carry
 * Succeeded, Status, Message and Value, and the ids returned by create and import drive the later
 * duplicate and export calls.
 */
using System.IO;
using System.Linq;
using System.Text;
using CyneTra.Application.Notebooks;
using CyneTra.Application.Scripts;
using Xunit;

namespace CyneTra.Application.Tests;

public class NotebookLibraryTests
{
    /// <summary>
    /// A minimal nbformat 4 notebook with one code cell, used as the valid content throughout.
    /// </summary>
    private const string Notebook = "{\"nbformat\": 4, \"nbformat_minor\": 5, \"metadata\": {}, \"cells\": [{\"cell_type\": \"code\", \"source\": [\"1 + 1\"], \"metadata\": {}, \"outputs\": []}]}";

    [Fact]
    public void NotebooksAreCreatedImportedDuplicatedAndExported()
    {
        using var fixture = new ProjectFixture();
        var notebooks = new NotebookLibrary();
        var context = notebooks.CaptureContext();

        var created = notebooks.Create(context, "Flows", "Weekly flows", Encoding.UTF8.GetBytes(Notebook));
        Assert.True(created.Succeeded, created.Message);
        Assert.Equal("Flows.ipynb", created.Value.MainRelativePath);
        Assert.True(created.Value.MainFileExists);
        // Content that declares nbformat 3 is refused with InvalidArgument.
        Assert.Equal(ScriptStatus.InvalidArgument, notebooks.Create(context, "Bad", "", Encoding.UTF8.GetBytes("{\"nbformat\": 3}")).Status);

        string source = Path.Combine(fixture.Folder, "incoming");
        Directory.CreateDirectory(Path.Combine(source, "sub", ".ipynb_checkpoints"));
        File.WriteAllText(Path.Combine(source, "sub", "Analysis.ipynb"), Notebook);
        File.WriteAllText(Path.Combine(source, "sub", ".ipynb_checkpoints", "Analysis-checkpoint.ipynb"), Notebook);
        File.WriteAllText(Path.Combine(source, "data.csv"), "a,b\n1,2\n");
        // Only the notebook counts as a candidate: the checkpoint copy and the CSV are left out,
        // and the path is relative with forward slashes.
        Assert.Equal(new[] { "sub/Analysis.ipynb" }, notebooks.FindImportCandidates(context, source).Value);
        var imported = notebooks.ImportFolder(context, source, "sub/Analysis.ipynb");
        Assert.True(imported.Succeeded, imported.Message);
        Assert.Equal("Analysis", imported.Value.Name);

        var copy = notebooks.Duplicate(context, created.Value.NotebookId);
        Assert.True(copy.Succeeded, copy.Message);
        Assert.Equal("Flows (Copy)", copy.Value.Name);
        // The list comes back ordered by name.
        Assert.Equal(new[] { "Analysis", "Flows", "Flows (Copy)" }, notebooks.List(context).Value.Select(n => n.Name));

        string export = Path.Combine(fixture.Folder, "Analysis export");
        Assert.True(notebooks.ExportFolder(context, imported.Value.NotebookId, export).Succeeded);
        Assert.Equal(Notebook, File.ReadAllText(Path.Combine(export, "sub", "Analysis.ipynb")));
        Assert.True(File.Exists(Path.Combine(export, "data.csv")));
        // Export copies the notebook text unchanged and the data file, but not the checkpoint
        // folder.
        Assert.False(Directory.Exists(Path.Combine(export, "sub", ".ipynb_checkpoints")));
    }
}
