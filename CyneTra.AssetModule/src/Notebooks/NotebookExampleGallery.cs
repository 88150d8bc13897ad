/*
 * Shows the script example gallery for notebook creation and turns the user's pick into a
 * NotebookExample. CreateDialog loads the example catalog and keeps only entries that support
 * notebooks. It rewrites their requirement text for notebook use and gives each a source preview
 * built from its bundled .ipynb recipe. It then puts the pipe-inspection entry first. Pick shows
 * that dialog and maps the chosen entry back to a template.
 */
using System.Text.Json;
using DevExpress.XtraEditors;
using CyneTra.Application.Scripts;
using CyneTra.AssetModule.Scripts;

namespace CyneTra.AssetModule.Notebooks;

internal static class NotebookExampleGallery
{
    /// <summary>
    /// Gallery id that Pick uses to recognise the inserted pipe-inspection entry.
    /// </summary>
    private const string PipeInspectionId = "pipe_inspection";

    /// <summary>
    /// Returns null when the dialog is cancelled or closed without a selection.
    /// </summary>
    internal static NotebookExample? Pick(IWin32Window owner, Func<ScriptExampleEligibility>? eligibility)
    {
        ScriptExample? selected;
        using (var dialog = CreateDialog(eligibility))
        {
            if (dialog.ShowDialog(owner) != DialogResult.OK || dialog.SelectedExample is null)
                return null;
            // The selection is copied out so the dialog can be disposed before the result is
            // mapped.
            selected = dialog.SelectedExample;
        }
        // Any other id becomes a Starter notebook that carries the example id in ScriptId.
        return selected.Id == PipeInspectionId
            ? NotebookExample.PipeInspection
            : new NotebookExample(
                selected.Title, selected.Description, NotebookTemplate.Starter, selected.Id);
    }

    /// <summary>Create the dialog without syntax highlighting until it is shown.</summary>
    internal static ScriptExampleGallery CreateDialog(Func<ScriptExampleEligibility>? eligibility = null)
    {
        var catalog = ScriptExampleCatalog.Load();
        // A catalog load failure surfaces as an exception carrying the catalog's message, so no
        // gallery is shown.
        if (!catalog.Succeeded)
            throw new InvalidOperationException(catalog.Message);
        // The catalog entries are replaced by copies whose editor-oriented requirement wording is
        // swapped for notebook wording. Each copy's Source is replaced by a text preview of its
        // recipe notebook.
        var examples = catalog.Value!
            .Where(example => example.SupportsNotebook)
            .Select(example => example with
            {
                Requirements = example.Requirements
                    .Replace("Use Run Main in the editor.", "Run notebook cells in order.")
                    .Replace("authorized saved-script API context", "installed direct notebook API connection")
                    + " Review parameters and explicit effect opt-ins. Run calls and their result cells in order. Nothing executes on creation.",
                Source = Preview(NotebookTemplates.CreateRecipe(example.Id))
            })
            .ToList();
        var pipeInspection = NotebookExample.PipeInspection;
        // Added at index 0 so the pipe-inspection entry is listed first; its preview comes from
        // the PipeInspection template rather than a catalog recipe.
        examples.Insert(0, new ScriptExample(
            PipeInspectionId, pipeInspection.Name, "Map selection",
            pipeInspection.Description,
            "An open AquaTwin water project with Pipe data and permission to select and zoom.",
            "A Pipe ID, selection result and zoom result. Model data and the saved project are unchanged.",
            ScriptExampleEffect.Undoable, Preview(NotebookTemplates.Create(pipeInspection.Template)),
            ScriptExampleFamily.Map, true));
        return ScriptExampleGallery.ForNotebookCreation(examples, eligibility);
    }

    /// <summary>
    /// Flattens notebook JSON into one readable text: code cells keep their source, and every other
    /// cell has each line prefixed with "# ". Cells are joined by blank lines. Line endings are
    /// first reduced to LF and then expanded to CRLF, so existing CRLFs are not doubled.
    /// </summary>
    private static string Preview(byte[] bytes)
    {
        using var document = JsonDocument.Parse(bytes);
        return string.Join(
            "\r\n\r\n",
            document.RootElement.GetProperty("cells").EnumerateArray().Select(cell =>
                cell.GetProperty("cell_type").GetString() == "code"
                    ? string.Concat(cell.GetProperty("source").EnumerateArray().Select(line => line.GetString()))
                    : "# " + string.Concat(cell.GetProperty("source").EnumerateArray().Select(line => line.GetString())).Replace("\n", "\n# "))).Replace("\r\n", "\n").Replace("\n", "\r\n");
    }
}
