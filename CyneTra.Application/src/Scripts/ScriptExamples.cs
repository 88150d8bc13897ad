/*
 * Builds the catalog of bundled example scripts, decides which ones a project may show, and guards
 * a saved script's execution. ScriptExampleCatalog pairs fixed metadata with embedded source text,
 * and rejects the whole catalog if any entry breaks its rules. Eligible and Filter then narrow the
 * validated list by product family and by search text. ScriptExampleContext snapshots the asset
 * service state and returns a delegate that recomputes eligibility only while that snapshot still
 * holds. ScriptExecutionSource pins a saved script's path and SHA-256 hash, and re-checks both
 * under the context's mutation lock before each dispatch.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System;
using System.Linq;
using System.Text;

namespace CyneTra.Application.Scripts;

/// <summary>
/// Groups holds the union of family flags a project qualifies for; an example is shown when its own
/// Families overlap these flags.
/// </summary>
public sealed record ScriptExampleEligibility(ScriptExampleFamily Groups)
{
    /// <summary>
    /// Empty eligibility: no family flags intersect it, so Eligible returns nothing.
    /// </summary>
    public static readonly ScriptExampleEligibility None = new(ScriptExampleFamily.None);

    public static ScriptExampleEligibility ForDomain(string? domain, bool asset, bool assetPro, bool current = true)
    {
        // A caller that passes current as false gets no examples, whatever the domain or licenses.
        if (!current) return None;
        // The domain is lowercased, so "Water" and "WATER" both map to Water; null or any other
        // text adds no model family.
        var families = domain?.ToLowerInvariant() switch { "water" => ScriptExampleFamily.Water, "sewer" => ScriptExampleFamily.Sewer, _ => ScriptExampleFamily.None };
        // Either license adds Asset. For example, domain "sewer" with only assetPro true gives
        // Sewer|Asset, and a null domain with asset true gives Asset alone.
        return new(families | ((asset || assetPro) ? ScriptExampleFamily.Asset : 0));
    }
}

/// <summary>
/// Metadata for one example. Source stays empty in the static definitions and is filled in by Load;
/// Families defaults to All.
/// </summary>
public sealed record ScriptExample(
    string Id,
    string Title,
    string Category,
    string Description,
    string Requirements,
    string Output,
    ScriptExampleEffect Effect,
    string Source,
    ScriptExampleFamily Families = ScriptExampleFamily.All,
    bool SupportsNotebook = true)
{
    /// <summary>
    /// An undefined Effect throws here; Validate rejects such entries first, which keeps Filter,
    /// which reads this label, from throwing on a validated catalog.
    /// </summary>
    public string EffectLabel => Effect switch
    {
        ScriptExampleEffect.ReadOnly => "Read only",
        ScriptExampleEffect.WritesFile => "Writes file",
        ScriptExampleEffect.ChangesData => "Changes data",
        ScriptExampleEffect.ChangesMapView => "Changes map selection and view",
        _ => throw new InvalidOperationException("Unknown script example effect.")
    };
}

public static class ScriptExampleCatalog
{
    /// <summary>
    /// 64 KiB. Load compares it with the resource length in bytes, and Validate compares it with
    /// the decoded string length in characters.
    /// </summary>
    private const int MaximumSourceLength = 64 * 1024;

    /// <summary>
    /// Static metadata in display order. Entries without a family argument default to All.
    /// </summary>
    private static readonly ScriptExample[] Definitions =
    [
        new("inspect_project", "Inspect project", "Project & capabilities", "Print the current project's status without changing project data.", "An open AquaTwin project and its authorized saved-script API context. Use Run Main in the editor.", "Project status JSON in Output.", ScriptExampleEffect.ReadOnly, ""),
        new("discover_capabilities", "Discover capabilities", "Project & capabilities", "List the first 20 available API capabilities and their discovery metadata.", "An open AquaTwin project and its authorized saved-script API context. Available capabilities depend on the active host.", "Capability discovery JSON in Output. Edit offset and limit to explore another page.", ScriptExampleEffect.ReadOnly, ""),
        new("export_project_status", "Export project status", "Results & exports", "Save project status as a new JSON file at a path you provide when running.", "An open AquaTwin project, its authorized saved-script API context, and a writable existing destination folder. Existing files are not overwritten.", "One UTF-8 JSON file and its path in Output. Project data is unchanged.", ScriptExampleEffect.WritesFile, ""),
        new("list_scenarios", "List scenarios", "Scenarios & simulation", "List available model scenarios and identify the active scenario.", "An open model project.", "Scenario names and the active scenario in Output.", ScriptExampleEffect.ReadOnly, "", ScriptExampleFamily.Water | ScriptExampleFamily.Sewer),
        new("list_fields_water", "List an asset's fields (Water)", "Asset data", "Read one asset's field names and values.", "The specified asset must exist; edit its type and exact quoted ID.", "Field names and values, or an explicit no-row result.", ScriptExampleEffect.ReadOnly, "", ScriptExampleFamily.Water),
        new("list_fields_sewer", "List an asset's fields (Sewer)", "Asset data", "Read one asset's field names and values.", "The specified asset must exist; edit its type and exact quoted ID.", "Field names and values, or an explicit no-row result.", ScriptExampleEffect.ReadOnly, "", ScriptExampleFamily.Sewer),
        new("list_fields_asset", "List an asset's fields (Asset)", "Asset data", "Read one asset's field names and values.", "The specified asset must exist; edit its type and exact quoted ID.", "Field names and values, or an explicit no-row result.", ScriptExampleEffect.ReadOnly, "", ScriptExampleFamily.Asset),
        new("select_saved_selection", "Select and zoom to a saved selection", "Map selection", "Apply an existing saved selection and zoom to its assets.", "An existing saved selection in the current project and an available map host.", "Checked selection and zoom outcomes. Map selection and view change.", ScriptExampleEffect.ChangesMapView, ""),
        new("query_assets", "Query assets by attribute", "Asset data", "Find Sewer Gravity Mains with diameter at most 8 and report diameter and material.", "Registered Sewer Gravity Mains fields diameter and material. Asset license; sewer API domain is intentional.", "All matching rows within provider scan bounds, printed as JSON.", ScriptExampleEffect.ReadOnly, "", ScriptExampleFamily.Asset),
        new("read_risk_build_up", "Read one asset's risk build-up", "Risk analysis", "Inspect one asset's current risk components in raw view.", "Existing current Risk results for Sewer Gravity Mains; Asset license.", "Raw persisted risk build-up JSON. No analysis is run.", ScriptExampleEffect.ReadOnly, "", ScriptExampleFamily.Asset),
        new("find_low_pressure", "Find low-pressure junctions", "Results & exports", "Query model output, export all matching rows to a new CSV, and select matching assets.", "Existing simulation results and registered output fields. Review pressure units before using 40.", "A new CSV when rows match, plus checked map selection. No file for empty results.", ScriptExampleEffect.ChangesMapView, "", ScriptExampleFamily.Water),
        new("find_surcharged_conduits", "Find surcharged conduits", "Results & exports", "Query model output, export all matching rows to a new CSV, and select matching assets.", "Existing simulation results with the MaxDD surcharge ratio; threshold is 1.", "A new CSV when rows match, plus checked map selection. No file for empty results.", ScriptExampleEffect.ChangesMapView, "", ScriptExampleFamily.Sewer),
        new("run_scenario_batch_water", "Run a scenario batch (Water)", "Scenarios & simulation", "Activate and run each named scenario with standard simulation.", "Named scenarios, model inputs, simulation license and host approval. Execution changes active scenario and results.", "Checked terminal completion for each scenario. Stops on failure; no automatic rollback or replay.", ScriptExampleEffect.ChangesData, "", ScriptExampleFamily.Water),
        new("run_scenario_batch_sewer", "Run a scenario batch (Sewer)", "Scenarios & simulation", "Activate and run each named scenario with standard simulation.", "Named scenarios, model inputs, simulation license and host approval. Execution changes active scenario and results.", "Checked terminal completion for each scenario. Stops on failure; no automatic rollback or replay.", ScriptExampleEffect.ChangesData, "", ScriptExampleFamily.Sewer),
        new("run_risk_report", "Run a risk analysis and report results", "Risk analysis", "Run Risk and export its saved results to a new CSV. In Run Main, you can run selected LOF and COF analyses first.", "An existing Risk definition, Asset license and host approval. Run Main uses the active asset type. The notebook uses Sewer Gravity Mains.", "Confirmed Risk completion, then a CSV only when result rows exist.", ScriptExampleEffect.ChangesData, "", ScriptExampleFamily.Asset),
        new("run_risk_update_asset_scores", "Copy saved Risk, LOF and COF to asset fields", "Risk analysis", "Copy saved Risk, total LOF and total COF scores to three fields by asset ID. Does not run analyses.", "In ArcGIS Pro with an Asset license, edit the Risk ID, target layer and destination field constants for your project, save, then select Run Main. Requires a nonversioned local file geodatabase and registered TEXT IDs.", "Creates missing DOUBLE fields or updates editable DOUBLE fields on the source feature class, not just selected rows. New fields can remain after a later failure.", ScriptExampleEffect.ChangesData, "", ScriptExampleFamily.Asset, false),
        new("run_flood_simulation", "Run a 1D/2D simulation and open Flood Viewer", "Scenarios & simulation", "Run the active Sewer 2D model, then request the Flood Viewer.", "Sewer 2D license, configured 2D model and host approval. Simulation writes outputs.", "Confirmed simulation completion and viewer launch response; launch is not rendered completion.", ScriptExampleEffect.ChangesData, "", ScriptExampleFamily.Sewer),
        new("export_junction_time_series", "Export junction pressure time series", "Results & exports", "Export saved Junction Pressure and Demand across all saved time steps as JSONL.", "Saved Water scenario simulation output containing Pressure and Demand. The API owns export placement.", "API export path and row count, with explicit completeness checks.", ScriptExampleEffect.WritesFile, "", ScriptExampleFamily.Water),
    ];

    public static ScriptResult<IReadOnlyList<ScriptExample>> Load() => Load(id =>
    {
        // Each id maps to an embedded resource named from the id with a .py suffix.
        using var stream = typeof(ScriptExampleCatalog).Assembly.GetManifestResourceStream($"AquaTwin.ScriptExamples.{id}.py");
        // A missing resource yields null, which becomes an empty Source and makes Validate reject
        // the catalog.
        if (stream is null) return null;
        // Size is checked before reading, so an oversized resource is never decoded.
        if (stream.Length > MaximumSourceLength) throw new InvalidDataException("Example source is too large.");
        // The encoding throws on invalid UTF-8 instead of substituting characters. BOM detection
        // is off, so bytes are always decoded as UTF-8.
        using var reader = new StreamReader(stream, new UTF8Encoding(false, true), false);
        return reader.ReadToEnd();
    });

    /// <summary>
    /// readSource is passed in so that sources can come from somewhere other than the assembly; the
    /// public overload passes the resource reader.
    /// </summary>
    internal static ScriptResult<IReadOnlyList<ScriptExample>> Load(Func<string, string?> readSource)
    {
        try
        {
            // The with expression copies each definition, so the static Definitions array keeps
            // its empty sources.
            var examples = Definitions.Select(example => example with { Source = readSource(example.Id) ?? "" }).ToArray();
            return Validate(examples);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException or ArgumentException)
        {
            // Only I/O, data, access and argument exceptions become an IoFailure result; this
            // covers UTF-8 decode errors, whose exception type derives from ArgumentException.
            // Other exceptions propagate.
            return ScriptResult<IReadOnlyList<ScriptExample>>.Fail(ScriptStatus.IoFailure, "Script Examples could not be loaded. Repair the AquaTwin installation. " + ex.Message);
        }
    }

    internal static ScriptResult<IReadOnlyList<ScriptExample>> Validate(IEnumerable<ScriptExample> source)
    {
        // The input is materialized once, and the returned list wraps this same array.
        var examples = source.ToArray();
        // Duplicate ids are detected case-insensitively, although the character rule below already
        // allows only lowercase letters.
        var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Every entry must pass every check, or the whole catalog fails. The rules are: a
        // non-empty input; a non-null entry; an id made only of a–z, 0–9 and underscore that is
        // not already seen; non-blank text fields; a defined effect; at least one family and no
        // bits outside All; and a non-blank source within the length limit with no NUL character.
        // Because || short-circuits, an id is added to the set only after it passes the character
        // check.
        if (examples.Length == 0 || examples.Any(example => example is null || string.IsNullOrWhiteSpace(example.Id) || example.Id.Any(c => !(c is >= 'a' and <= 'z' or >= '0' and <= '9' or '_')) || !ids.Add(example.Id) || string.IsNullOrWhiteSpace(example.Title) || string.IsNullOrWhiteSpace(example.Category) || string.IsNullOrWhiteSpace(example.Description) || string.IsNullOrWhiteSpace(example.Requirements) || string.IsNullOrWhiteSpace(example.Output) || !Enum.IsDefined(typeof(ScriptExampleEffect), example.Effect) || example.Families == ScriptExampleFamily.None || (example.Families & ~ScriptExampleFamily.All) != 0 || string.IsNullOrWhiteSpace(example.Source) || example.Source.Length > MaximumSourceLength || example.Source.Contains('\0')))
            return ScriptResult<IReadOnlyList<ScriptExample>>.Fail(ScriptStatus.InvalidArgument, "The bundled Script Examples catalog is invalid. Repair the AquaTwin installation. No files were changed.");
        return ScriptResult<IReadOnlyList<ScriptExample>>.Ok(Array.AsReadOnly(examples));
    }

    /// <summary>
    /// An example passes when its families, the eligibility and the group share at least one flag.
    /// For example, Water|Sewer with eligibility Water|Asset and group All shares Water, so it is
    /// kept. DistinctBy then keeps the first entry for each id.
    /// </summary>
    public static IReadOnlyList<ScriptExample> Eligible(IEnumerable<ScriptExample> examples, ScriptExampleEligibility eligibility, ScriptExampleFamily group = ScriptExampleFamily.All)
        => Array.AsReadOnly(examples.Where(example => (example.Families & eligibility.Groups & group) != 0).DistinctBy(example => example.Id, StringComparer.OrdinalIgnoreCase).ToArray());

    public static IReadOnlyList<ScriptExample> Filter(IEnumerable<ScriptExample> examples, string query, string category)
    {
        // A null separator splits on any whitespace, and empty entries are dropped. A null or
        // blank query gives no terms, so every example passes the text test.
        var terms = (query ?? "").Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        // A null, empty or exactly "All" category matches every example; any other category is
        // compared case-insensitively. Every term must occur, case-insensitively, somewhere in the
        // title, category, description, requirements, output or effect label.
        return Array.AsReadOnly(examples.Where(example => (string.IsNullOrEmpty(category) || category == "All" || string.Equals(example.Category, category, StringComparison.OrdinalIgnoreCase)) && terms.All(term => string.Join(" ", example.Title, example.Category, example.Description, example.Requirements, example.Output, example.EffectLabel).Contains(term, StringComparison.OrdinalIgnoreCase))).ToArray());
    }
}

public static class ScriptExampleContext
{
    /// <summary>
    /// Capture reads the asset service immediately; the returned delegate is evaluated later, when
    /// eligibility is needed.
    /// </summary>
    public static Func<ScriptExampleEligibility> Capture(ScriptProjectContext? owner, Func<ScriptProjectContext?> current)
    {
        // These four values form the snapshot that later calls compare with the live service.
        var asset = AssetService.GetInstance();
        var registry = asset?.AssetRegInfo;
        var revision = asset?.ContextRevision;
        var domain = registry?.AssetCategory;
        return () =>
        {
            // The delegate returns None if the owner context no longer matches the current one, if
            // the service instance, registry object, context revision or domain has changed since
            // capture, or if any of them was null at capture time.
            if (owner is null || !owner.Matches(current()) || registry is null || asset is null || !ReferenceEquals(asset, AssetService.GetInstance()) ||
                !ReferenceEquals(registry, asset.AssetRegInfo) || revision != asset.ContextRevision || domain != registry.AssetCategory)
                return ScriptExampleEligibility.None;
            // License state is read on each call rather than captured, so a license change takes
            // effect without a new Capture.
            var app = AppService.GetInstance()?.AppInfo;
            // Water and Sewer categories become the strings that ForDomain recognizes; any other
            // category passes null, leaving only the Asset family if a license is valid.
            return ScriptExampleEligibility.ForDomain(domain switch { CyneTra.Core.Common.AssetCategory.Water => "water", CyneTra.Core.Common.AssetCategory.Sewer => "sewer", _ => null }, app?.ProductValid(CyneTra.Core.License.ProductType.Asset) == true, app?.ProductValid(CyneTra.Core.License.ProductType.AssetPro) == true);
        };
    }
}

/// <summary>
/// Execution authority for one saved script in one project context. It can be used until a
/// validation fails, and after that it stays invalid.
/// </summary>
internal sealed class ScriptExecutionSource
{
    private readonly ScriptLibrary owner;
    private readonly ScriptProjectContext context;
    private readonly string scriptId;
    private bool invalidated;
    public ScriptDocument Document { get; }
    public string Path { get; }
    public string ProgramRoot { get; }
    public string ExpectedSha256 { get; }

    /// <summary>
    /// ExpectedSha256 is the lowercase hex SHA-256 of the document bytes captured at issue time;
    /// later validation compares against it.
    /// </summary>
    private ScriptExecutionSource(ScriptLibrary owner, ScriptProjectContext context, string scriptId, ScriptDocument document, string path, string programRoot)
    { this.owner = owner; this.context = context; this.scriptId = scriptId; Document = document; Path = path; ProgramRoot = programRoot; ExpectedSha256 = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(document.SourceBytes)).ToLowerInvariant(); }

    internal static ScriptResult<ScriptExecutionSource> Issue(ScriptLibrary owner, ScriptProjectContext context, string scriptId)
    {
        // The library supplies the document and its path together, so the hash and the path
        // describe the same capture.
        var source = owner.CaptureExecutionSource(context, scriptId);
        if (!source.Succeeded) return ScriptResult<ScriptExecutionSource>.Fail(source.Status, source.Message);
        var (document, path) = source.Value;
        // ProgramRoot is the directory that contains the script file; the null-forgiving operator
        // assumes the captured path has a directory.
        return ScriptResult<ScriptExecutionSource>.Ok(new(owner, context, scriptId, document, path, System.IO.Path.GetDirectoryName(path)!));
    }

    internal T DispatchValidated<T>(Func<string, string, T> dispatch)
    {
        // The lock is keyed by context, and the dispatch callback runs while the lock is still
        // held, so code that takes the same gate waits until dispatch returns.
        lock (ScriptLibrary.MutationGate(context))
        {
            // After one failed validation, every later call throws without validating again.
            if (invalidated) throw new InvalidOperationException("This saved program execution authority is no longer valid.");
            var validation = owner.ValidateExecutionSource(context, scriptId, Path, ProgramRoot, ExpectedSha256);
            // A failed check marks this instance invalid before throwing, so it cannot be retried.
            if (!validation.Succeeded) { invalidated = true; throw new InvalidOperationException(validation.Message); }
            // The callback receives the program root first and the script path second.
            return dispatch(ProgramRoot, Path);
        }
    }
}
