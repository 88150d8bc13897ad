/*
 * Reads bundled notebook files embedded in the assembly as raw bytes. CreateRecipe serves catalog
 * example recipes by id. Create serves the two fixed templates by enum value.
 */
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Notebooks;

public enum NotebookTemplate { Starter, PipeInspection }

/// <summary>Bundled notebook factories share one topological kernel sequence.</summary>
public static class NotebookTemplates
{
    public static byte[] CreateRecipe(string id)
    {
        var catalog = ScriptExampleCatalog.Load();
        // Only ids present in a successfully loaded catalog reach the resource lookup; a catalog
        // that fails to load also yields this ArgumentException.
        if (!catalog.Succeeded || !catalog.Value!.Any(example => example.Id == id))
            throw new ArgumentException("Unknown notebook example.", nameof(id));
        return ReadResource(id);
    }

    private static byte[] ReadResource(string name)
    {
        // The resource name is the namespace prefix plus the name plus ".ipynb"; a missing
        // resource is treated as a broken installation.
        using var stream = typeof(NotebookTemplates).Assembly.GetManifestResourceStream("CyneTra.AssetModule.Notebooks." + name + ".ipynb")
            ?? throw new InvalidOperationException("The bundled notebook template is missing. Repair the AquaTwin installation.");
        using var output = new MemoryStream();
        stream.CopyTo(output);
        return output.ToArray();
    }

    public static byte[] Create(NotebookTemplate template)
    {
        // Maps each template to its resource name; an undefined enum value throws.
        string name = template switch
        {
            NotebookTemplate.Starter => "Starter",
            NotebookTemplate.PipeInspection => "PipeInspection",
            _ => throw new ArgumentOutOfRangeException(nameof(template))
        };
        return ReadResource(name);
    }
}
