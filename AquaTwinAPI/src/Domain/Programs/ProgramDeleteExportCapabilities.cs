/*
 * Parses the JSON arguments for deleting or exporting a saved program into typed records, and
 * declares both operations as approval-gated capabilities with matching JSON schemas. Each parser
 * works in stages. It first checks the keys that either target may use, then reads the target,
 * then checks again against the keys for that target alone, and then validates each field. Once a
 * step reports an error, the later steps are skipped and that first error comes back as Invalid.
 * The provider builds both capability entries from shared schema helpers; runtime listings use the
 * injected availability, while definitions always report Available.
 */
using System.IO;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Programs;

/// <summary>
/// Exact-argument host requests.
/// </summary>
public sealed record ProgramStructuralDeleteArguments(
    string Target,
    string ProgramId,
    string? RelativePath,
    bool Recursive);

/// <summary>
/// Export request after parsing. RelativePath is null for target "program", and Destination has
/// passed the fully qualified path check.
/// </summary>
public sealed record ProgramStructuralExportArguments(
    string Target,
    string ProgramId,
    string? RelativePath,
    string Destination);

public static class ProgramStructuralArguments
{
    /// <summary>
    /// The first ArgumentReader.Object call is given every key either target accepts, so target can
    /// be read before its branch is known. The second call is given only the keys for the chosen
    /// target, so {"target":"program","recursive":true} fails at that step.
    /// </summary>
    public static ProgramContentParseResult<ProgramStructuralDeleteArguments> ParseDelete(
        JsonElement arguments)
    {
        var error = ArgumentReader.Object(arguments, "$", "target", "programId", "relativePath", "recursive");
        if (error is not null) return ProgramContentParseResult<ProgramStructuralDeleteArguments>.Invalid(error);
        error = ProgramContentArguments.Choice(arguments, "target", ["program", "path"], out var target);
        if (error is not null) return ProgramContentParseResult<ProgramStructuralDeleteArguments>.Invalid(error);
        error = ArgumentReader.Object(
            arguments, "$",
            target == "program"
                ? ["target", "programId"]
                : ["target", "programId", "relativePath", "recursive"]);
        // With target "program", relativePath stays null and recursive stays false. With target
        // "path", recursive also stays false when it is omitted.
        string? programId = null; string? relativePath = null; bool recursive = false;
        // Each later step runs only while error is still null, so the caller gets the first
        // failure and never a merged list.
        if (error is null) error = ProgramContentArguments.ProgramId(arguments, out programId);
        if (target == "path")
        {
            if (error is null) error = ProgramContentArguments.String(
                arguments, "relativePath", required: true, emptyAllowed: false, out relativePath);
            // recursive is optional but strictly typed. Only JSON true or false is accepted, so
            // "true", 1 or null yields a WrongType error at $.recursive.
            if (error is null && arguments.TryGetProperty("recursive", out var recursiveElement))
            {
                if (recursiveElement.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
                    error = ArgumentReader.WrongType("$.recursive", "boolean", recursiveElement);
                else recursive = recursiveElement.GetBoolean();
            }
        }
        // Valid is reached only when no step reported an error.
        return error is null
            ? ProgramContentParseResult<ProgramStructuralDeleteArguments>.Valid(
                new ProgramStructuralDeleteArguments(target, programId!, relativePath, recursive))
            : ProgramContentParseResult<ProgramStructuralDeleteArguments>.Invalid(error);
    }

    /// <summary>
    /// Follows the same staged checks as ParseDelete, with targets "program" and "file".
    /// destination is required for both targets, and relativePath is required only for "file".
    /// </summary>
    public static ProgramContentParseResult<ProgramStructuralExportArguments> ParseExport(
        JsonElement arguments)
    {
        var error = ArgumentReader.Object(arguments, "$", "target", "programId",
            "relativePath", "destination");
        if (error is not null) return ProgramContentParseResult<ProgramStructuralExportArguments>.Invalid(error);
        error = ProgramContentArguments.Choice(arguments, "target", ["program", "file"], out var target);
        if (error is not null) return ProgramContentParseResult<ProgramStructuralExportArguments>.Invalid(error);
        error = ArgumentReader.Object(
            arguments, "$",
            target == "program"
                ? ["target", "programId", "destination"]
                : ["target", "programId", "relativePath", "destination"]);
        string? programId = null; string? relativePath = null; string? destination = null;
        if (error is null) error = ProgramContentArguments.ProgramId(arguments, out programId);
        // Only a file export names a path inside the program; a whole-program export takes none.
        var needsPath = target == "file";
        if (needsPath && error is null) error = ProgramContentArguments.String(
            arguments, "relativePath", required: true, emptyAllowed: false, out relativePath);
        if (error is null) error = ProgramContentArguments.String(
            arguments, "destination", required: true, emptyAllowed: false, out destination);
        // Path.IsPathFullyQualified rejects "Exports/raw.bin", drive-relative "C:raw.bin" and
        // rooted-but-driveless "\Exports" on Windows, and it accepts "C:/Exports/raw.bin". This
        // step checks only the form of the path; whether the parent exists is not tested here.
        if (error is null && !Path.IsPathFullyQualified(destination!))
            error = ProgramContentArguments.Error("invalidPath", "destination",
                "an explicit fully qualified host path", "relative destination",
                "Use an absolute host destination with an existing parent. Drive-relative and current-directory-relative paths are not accepted.");
        return error is null
            ? ProgramContentParseResult<ProgramStructuralExportArguments>.Valid(
                new ProgramStructuralExportArguments(target, programId!, relativePath, destination!))
            : ProgramContentParseResult<ProgramStructuralExportArguments>.Invalid(error);
    }
}

/// <summary>Independently declares the exact structural delete/export operation schemas.</summary>
public sealed class ProgramStructuralCapabilityProvider :
    ICapabilityProvider, ICapabilityDefinitionProvider
{
    /// <summary>
    /// This is thirty-two lowercase hex characters, so it matches the Id pattern below; it appears
    /// only in the example arguments.
    /// </summary>
    private const string ExampleId = "0123456789abcdef0123456789abcdef";
    /// <summary>
    /// Called on each GetCapabilities call, so the reported availability can change between
    /// listings.
    /// </summary>
    private readonly Func<CapabilityAvailability> availability;

    /// <summary>
    /// Without a resolver, both capabilities are always reported as unavailable with this fixed
    /// reason.
    /// </summary>
    public ProgramStructuralCapabilityProvider()
        : this(() => CapabilityAvailability.Unavailable(
            "Saved programs require the current ArcGIS project and a composed shared program owner."))
    {
    }

    /// <summary>
    /// A null resolver throws at construction rather than failing later in GetCapabilities.
    /// </summary>
    public ProgramStructuralCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
        => availability = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver));

    public IReadOnlyList<CapabilityInfo> GetCapabilities() => Create(availability());
    /// <summary>
    /// Definitions always report Available, so schemas and examples can be listed whatever the
    /// current host state.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
        => Create(CapabilityAvailability.Available());

    /// <summary>
    /// Builds exactly two entries, delete first and export second, and both use the same
    /// availability value. The long descriptions state limits that the parsers and schemas here do
    /// not enforce themselves.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> Create(CapabilityAvailability available) => new CapabilityInfo[]
    {
        Capability("automation.program.delete", "Delete saved programs or paths",
            "Required target is program (programId only) or path (programId, relativePath and optional " +
            "strict boolean recursive). Whole-program deletion explicitly removes the selected saved " +
            "program. A file or empty folder may be deleted with recursive omitted or false; a nonempty " +
            "folder requires recursive=true. Nonrecursive emptiness is rechecked at execution and commit. " +
            "recursive=true authorizes the entire selected subtree, including children added after preview; " +
            "this is not a source snapshot. Root script.py cannot be individually deleted, but whole-program " +
            "deletion is supported. Metadata/cache/staging, traversal, links, aliases and unsafe paths " +
            "cannot be selected. Saved entries are removed " +
            "without saving or closing editor buffers; affected bindings are invalidated. Deletion is not " +
            "transactional: partial failures return bounded actual removed/remaining scope, count " +
            "completeness and owner-relative recovery location, never a false success or raw filesystem " +
            "error paths. No trash or undo is promised. Exact-argument one-use preview/approval is required; a " +
            "changed target or recursive flag requires a new preview. Unknown, duplicate, contradictory and null fields are rejected. The " +
            "existing 1 MiB request, 256 KiB canonical preview and 4 MiB result envelopes apply.",
            DeleteSchema(), available,
            Example("Delete a saved file", new { target = "path", programId = ExampleId, relativePath = "data/old.json" }),
            Example("Delete an empty folder", new { target = "path", programId = ExampleId, relativePath = "empty", recursive = false }),
            Example("Delete an entire subtree", new { target = "path", programId = ExampleId, relativePath = "data", recursive = true }),
            Example("Delete the whole program", new { target = "program", programId = ExampleId })),
        Capability("automation.program.export", "Export saved program bytes",
            "Required target is program (programId and destination) or file (programId, relativePath and destination). " +
            "destination is an explicit fully qualified host path, not a program-relative path: a new directory " +
            "for program export or a new file for selected-file export. Its parent must already exist. " +
            "Existing destinations, overwrite, directory merge, links, and overlap with the selected program " +
            "source are refused and rechecked at commit. Whole-program export copies saved bytes and empty " +
            "folders, excluding owner metadata, generated cache and staging. File export copies only that " +
            "ordinary saved file, including binary files beyond the text read/write limit; it does not collect " +
            "dependencies. Dirty editor buffers are not saved, copied or reloaded. Preview authorizes the " +
            "selected saved target and exact destination, not a source revision snapshot. No zip or arbitrary external-root import is supported. " +
            "The normal exact-argument one-use preview/approval flow is required. Unknown, duplicate, " +
            "contradictory and null fields are rejected. The existing 1 MiB request, 256 KiB canonical " +
            "preview and 4 MiB result envelopes apply.",
            ExportSchema(), available,
            Example("Export an independent program directory",
                new { target = "program", programId = ExampleId, destination = "C:/Exports/PressureCheck" }),
            Example("Export one binary file",
                new { target = "file", programId = ExampleId, relativePath = "data/raw.bin", destination = "C:/Exports/raw.bin" }))
    };

    /// <summary>
    /// Every entry gets the same fixed metadata: Action lane, MutatingAction risk and
    /// RequiresApproval true. Domain, HostMode and Licenses use collection initializers, which add
    /// items to the collections the new CapabilityInfo already holds.
    /// </summary>
    private static CapabilityInfo Capability(
        string id, string title, string description, JsonElement schema,
        CapabilityAvailability available, params CapabilityExample[] examples) => new()
    {
        SchemaVersion = "2026-10-18",
        CapabilityId = id,
        DisplayName = title,
        Description = description,
        Lane = CapabilityLane.Action,
        Domain = { "automation" },
        ObjectType = "program",
        HostMode = { "arcgis" },
        Licenses = { "Asset", "Asset Pro", "Water", "Water Pro", "Sewer", "Sewer 2D" },
        Risk = CapabilityRisk.MutatingAction,
        RequiresApproval = true,
        Availability = available,
        ArgumentSchema = schema,
        Examples = examples.ToList()
    };

    /// <summary>
    /// Serializes the anonymous object with default options, so member names pass through
    /// unchanged, for example {"target":"program","programId":"0123…"}. Members whose value is
    /// false, such as recursive = false, are still written.
    /// </summary>
    private static CapabilityExample Example(string label, object arguments) => new()
    {
        Label = label,
        ArgumentsJson = JsonSerializer.Serialize(arguments)
    };

    /// <summary>
    /// minLength 1 rejects "". The pattern is unanchored, so it matches when at least one character
    /// falls outside the listed whitespace set, which rejects "   " at the schema level as well.
    /// </summary>
    private static object String(string description) => new
    {
        type = "string", minLength = 1,
        pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]",
        description
    };

    /// <summary>
    /// A property rather than a field, so each access builds a new schema object. The anchored
    /// pattern allows only lowercase hex, the same form ProgramContentArguments.ProgramId is
    /// expected to enforce.
    /// </summary>
    private static object Id => new
    {
        type = "string",
        pattern = "^[0-9a-f]{32}$",
        description = "Exact host-issued programId; names and caller-chosen identities are not accepted."
    };

    /// <summary>
    /// Produces {"type":"string","const":value}. Pinning target to one value in each branch makes
    /// the oneOf branches mutually exclusive.
    /// </summary>
    private static object Literal(string value) => new Dictionary<string, object>
    {
        ["type"] = "string", ["const"] = value
    };

    /// <summary>
    /// Each branch closes its object with additionalProperties false, matching the second
    /// ArgumentReader.Object check in the parsers. ToDictionary throws if two fields share a name.
    /// </summary>
    private static object Branch(string[] required, params (string Name, object Schema)[] fields) => new
    {
        type = "object",
        additionalProperties = false,
        required = required,
        properties = fields.ToDictionary(field => field.Name, field => field.Schema)
    };

    private static JsonElement DeleteSchema() => JsonSerializer.SerializeToElement(new
    {
        type = "object",
        oneOf = new object[]
        {
            Branch(["target", "programId"],
                ("target", Literal("program")), ("programId", Id)),
            Branch(["target", "programId", "relativePath"],
                ("target", Literal("path")), ("programId", Id),
                ("relativePath", String("Nonempty program-relative ordinary file or folder using / separators; root script.py is protected.")),
                ("recursive", new
                {
                    type = "boolean",
                    @default = false,
                    description = "True explicitly authorizes removal of all descendants. Omitted/false permits files or empty folders only; strings, numbers and null are rejected."
                }))
        }
    });

    /// <summary>
    /// Both branches require destination. relativePath appears only in the "file" branch, which
    /// mirrors needsPath in ParseExport.
    /// </summary>
    private static JsonElement ExportSchema() => JsonSerializer.SerializeToElement(new
    {
        type = "object",
        oneOf = new object[]
        {
            Branch(["target", "programId", "destination"],
                ("target", Literal("program")), ("programId", Id),
                ("destination", String("Fully qualified host path of a new directory under an existing parent; no overwrite or overlap with the selected program source."))),
            Branch(["target", "programId", "relativePath", "destination"],
                ("target", Literal("file")), ("programId", Id),
                ("relativePath", String("Nonempty program-relative ordinary saved file using / separators. Binary bytes are preserved without a text-size limit.")),
                ("destination", String("Fully qualified host path of a new file under an existing parent; no overwrite or overlap with the selected program source.")))
        }
    });
}
