/*
 * Previews, applies and reverts inspection-to-asset field updates for a registered sewer asset
 * project in ArcGIS Pro, and reads the update history. Prepare reads one inspection dataset JSON,
 * adapts and scopes its records, and has the shared workflow build a change plan. It applies any
 * requested resolutions and returns rows, a summary, digests and a serialized target, with the
 * workflow and plan carried in PreparedState. Apply and Revert hand the workflow a callback that
 * prepares again and asks the authorization for a start with that fresh target. A hashed context
 * key of project, asset and registration revisions plus the active scenario lets each stage reject
 * a project that changed in between.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.SecondaryData;
using CyneTra.AssetModule.ServiceInspection;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>Executes generic inspection→asset updates through CyneTra's shared SDK workflow and supported history records.</summary>
internal sealed class ArcGisInspectionAssetUpdateRunner : IInspectionAssetUpdateRunner
{
    /// <summary>
    /// Any EnsureProject failure, such as no project or a water project, becomes the Unavailable
    /// reason through its exception message.
    /// </summary>
    public static CapabilityAvailability GetAvailability(string capabilityId)
    {
        try
        {
            _ = EnsureProject();
            // The `is not … and not …` pattern binds before `&&`, so only the two history-read
            // capabilities skip the open-map requirement; every other id needs an active map view
            // with a map.
            return capabilityId is not "asset.inspection.assetUpdate.history.read"
                and not "asset.inspection.assetUpdate.history.rows.read"
                && ArcGIS.Desktop.Mapping.MapView.Active?.Map == null
                ? CapabilityAvailability.Unavailable("Open the registered asset map to update assets from inspections.")
                : CapabilityAvailability.Available();
        }
        catch (Exception ex) { return CapabilityAvailability.Unavailable(ex.Message); }
    }

    /// <summary>
    /// Requires both registration info and a non-empty project key, then rejects water projects. It
    /// returns the asset service so callers can reuse the checked instance.
    /// </summary>
    private static CyneTra.Application.AssetService EnsureProject()
    {
        var service = CyneTra.Application.AssetService.GetInstance();
        if (service?.AssetRegInfo is null || string.IsNullOrEmpty(CyneTra.Application.ProjectService.GetInstance()?.GetProjectKey()))
            throw new InvalidOperationException("An active registered asset project is required.");
        if (service.AssetRegInfo.IsWater())
            throw new InvalidOperationException("CCTV/MACP asset updates require a sewer project.");
        return service;
    }

    /// <summary>
    /// Any change to one of the three revisions or to the active scenario yields a different hash.
    /// PrepareAsync, Apply's callback and PrepareRevert compare these keys to detect a project that
    /// changed between steps.
    /// </summary>
    public string GetContextKey()
    {
        var service = EnsureProject();
        var project = CyneTra.Application.ProjectService.GetInstance();
        var asset = service.AssetRegInfo;
        return Hash(new
        {
            project = project.GetProjectKey(),
            projectRevision = project.ContextRevision,
            assetRevision = service.ContextRevision,
            registrationRevision = asset.ContextRevision,
            scenario = asset.ActiveScenario
        });
    }

    /// <summary>
    /// "MACP" selects the junction layer and its mapping, and every other kind selects the pipe
    /// layer. Layer and mapping access runs inside QueuedTask.Run, and a missing layer, mapping or
    /// ID field aborts.
    /// </summary>
    private static async Task<Target> ResolveTargetAsync(string kind)
    {
        var service = EnsureProject();
        var source = InspectionAssetSource.ForKind(kind);
        return await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
        {
            var mapping = kind == "MACP" ? service.AssetRegInfo.GetJunctionLayerMappingInfo() : service.AssetRegInfo.GetPipeLayerMappingInfo();
            var layer = kind == "MACP" ? CyneTra.AssetModule.AssetModule.GetJunctionLayer() : CyneTra.AssetModule.AssetModule.GetPipeLayer();
            if (mapping == null || layer == null || string.IsNullOrWhiteSpace(mapping.IDField))
                throw new InvalidOperationException($"The registered {kind} asset layer and ID field are unavailable. Add or repair the layer before updating.");
            return new Target(source, layer, mapping);
        });
    }

    /// <summary>
    /// Synchronous wrapper that blocks the caller until the async metadata read finishes.
    /// </summary>
    public object ReadMetadata(string inspectionKind, CancellationToken token) => ReadMetadataAsync(inspectionKind, token).GetAwaiter().GetResult();

    private async Task<object> ReadMetadataAsync(string kind, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var target = await ResolveTargetAsync(kind);
        // This workflow gets an empty dataset id, and only its asset field list is read here.
        var workflow = new InspectionAssetUpdateWorkflow(target.Layer, target.Mapping, "", target.Source);
        var fields = await workflow.GetFieldsAsync();
        // Describes what a caller may pass to Prepare. Source fields are sorted ordinally, and
        // blankByDefault asks the source whether zero counts as blank for each field. The three
        // year fields are flagged ignoredByDefault.
        return new
        {
            inspectionKind = kind,
            assetLayer = target.Layer.Name,
            sourceFields = target.Source.Fields.Values.OrderBy(p => p.Name, StringComparer.Ordinal).Select(p => new { name = p.Name, type = p.PropertyType.Name, blankByDefault = target.Source.IsBlank(p.Name, 0d), supportsConversionFactor = InspectionAssetUpdatePlan.SupportsConversionFactor(p.Name, null, target.Source), ignoredByDefault = p.Name is "Year_Laid" or "Year_Constructed" or "Year_Renewed" }).ToArray(),
            assetFields = fields.Select(f => new { name = f.Name, type = f.ValueType.Name, nullable = f.Nullable, maxLength = f.Length }).ToArray(),
            defaultMappings = target.Source.DefaultMappings(fields, target.Mapping).Select(m =>
                {
                    // fields.Single below throws unless the default mapping's asset field names
                    // exactly one asset field. A factor of 1 is offered only where a conversion
                    // factor is supported.
                    string conduit = m.ConduitField;
                    string inspection = m.InspectionField;
                    return new
                    {
                        inspectionField = inspection,
                        assetField = conduit,
                        factor = InspectionAssetUpdatePlan.SupportsConversionFactor(m.InspectionField, fields.Single(f => f.Name == m.ConduitField).ValueType, target.Source) ? (double?)1 : null
                    };
                }).ToArray(),
            scopeValues = new[] { "allActive", "inspectionIds" },
            existingValueModes = new[] { "updateEmptyOnly", "overwrite" },
            blankValueModes = new[] { "ignore", "overwriteWithEmptyValues" },
            defaults = new { scope = "allActive", existingValues = "updateEmptyOnly", blankValues = "ignore" },
            latestInspectionRule = "Latest survey date; highest inspection ID breaks ties. Unchosen tied inspections appear as Ignored.",
            blankRule = "Null/empty text, default dates, and zero in designated dimension/year fields are blank. Score/count zero and false are values."
        };
    }

    /// <summary>
    /// Synchronous wrapper over PrepareAsync, which Apply also calls again from its pre-edit
    /// callback.
    /// </summary>
    public InspectionUpdatePreview Prepare(InspectionUpdateArguments arguments, CancellationToken token) => PrepareAsync(arguments, token).GetAwaiter().GetResult();

        /// <summary>
        /// The context key is captured before any await and compared again just before returning,
        /// so a project change while preparing fails the preview instead of returning stale rows.
        /// </summary>
        private async Task<InspectionUpdatePreview> PrepareAsync(InspectionUpdateArguments arguments, CancellationToken token)
        {
            var contextKey = GetContextKey();
            token.ThrowIfCancellationRequested();
            var target = await ResolveTargetAsync(arguments.InspectionKind);
            var inspections = ReadInspections(arguments) ?? throw new InvalidOperationException("The requested inspection dataset is unavailable.");
            // ToList materializes the adapted records once, so the filters, digest and preview
            // below do not adapt them again.
            IEnumerable<InspectionAssetRecord> candidates = inspections.Select(target.Source.Adapt).ToList();
            // With the inspectionIds scope, every requested id must exist in the dataset, and
            // selection ignores the Active flag. Any other scope keeps only Active records.
            if (arguments.Scope == "inspectionIds")
            {
                var selected = arguments.InspectionIds.ToHashSet();
                if (selected.Except(candidates.Select(r => r.InspectionID)).Any()) throw new ArgumentException("One or more inspectionIds do not exist in this dataset.");
                candidates = candidates.Where(r => selected.Contains(r.InspectionID));
            }
            else candidates = candidates.Where(r => r.Active);
            var requested = candidates.ToList();
            // An empty scope is an error rather than an empty preview.
            if (requested.Count == 0) throw new ArgumentException("There are no inspections in the requested scope.");
            // Evidence digest over the scoped records, ordered by asset id, inspection id and sort
            // key, with every source field cleaned and keyed in ordinal order. Any edit to the
            // inspection data in scope changes it.
            var digest = Hash(candidates.OrderBy(r => r.AssetId, StringComparer.Ordinal).ThenBy(r => r.InspectionID).ThenBy(r => r.SortKey).Select(r => new { inspection = r.SortKey, data = target.Source.Fields.OrderBy(p => p.Key, StringComparer.Ordinal).ToDictionary(p => p.Key, p => Clean(p.Value.GetValue(r.Data))) }));
            var workflow = new InspectionAssetUpdateWorkflow(target.Layer, target.Mapping, arguments.DatasetId, target.Source);
            var fields = await workflow.GetFieldsAsync();
            // Only the exact strings count: any ExistingValues other than "updateEmptyOnly" means
            // overwrite, and any BlankValues other than "ignore" means blanks are written.
            var settings = new InspectionAssetUpdateSettings
            {
                InspectionKind = arguments.InspectionKind,
                UpdateEmptyOnly = arguments.ExistingValues == "updateEmptyOnly",
                IgnoreBlanks = arguments.BlankValues == "ignore",
                Mappings = arguments.Mappings.Select(m => new InspectionAssetMapping { InspectionField = m.InspectionField, ConduitField = m.AssetField, Factor = m.Factor }).ToList()
            };
            var changes = await workflow.PreviewAsync(requested, fields, settings);
            // Layer URI, path and name are read on the QueuedTask. The mapping is serialized with
            // Newtonsoft so it can be hashed and echoed in the target.
            var scope = await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => new { URI = target.Layer.URI, Path = target.Layer.GetPath()?.ToString(), target.Layer.Name, MappingJson = JsonConvert.SerializeObject(target.Mapping) });
            var fieldManifest = fields.OrderBy(f => f.Name, StringComparer.Ordinal).Select(f => new { name = f.Name, type = f.ValueType.FullName, nullable = f.Nullable, length = f.Length }).ToArray();
            // The base digest hashes the rows before any resolution is applied, so it identifies
            // the unresolved preview. The resolved rows are covered later by rowSha256.
            var baseDigest = Hash(new { context = contextKey, evidence = digest, scope, fields = fieldManifest, settings, changes = changes.Select(c => ToRow(c, target.Source, fields)).ToArray() });
            foreach (var resolution in arguments.Resolutions)
            {
                token.ThrowIfCancellationRequested();
                // A resolution must match exactly one row by RowKey, and that row must report
                // CanResolve. Duplicate or unknown keys are rejected.
                var rows = changes.Where(c => RowKey(c) == resolution.RowKey).ToList();
                if (rows.Count != 1 || !rows[0].CanResolve) throw new ArgumentException("Each resolution must reference one invalid field row in the base preview.");
                // The JSON value becomes a scalar first. The workflow must return exactly one
                // result, and its value and status are then stored on the change itself.
                var result = await workflow.ResolveAsync(rows, Scalar(resolution.Value));
                var resolved = result.Single();
                resolved.Change.SetResolution(resolved.Value, resolved.Status);
            }
            // Output rows are sorted by asset, inspection and asset field, so the same plan yields
            // the same order and the same rowSha256.
            var rowsOut = changes.Select(c => ToRow(c, target.Source, fields)).OrderBy(r => r.Asset, StringComparer.Ordinal).ThenBy(r => r.Inspection).ThenBy(r => r.AssetField, StringComparer.Ordinal).ToArray();
            // Changes with an empty Field are not field-value rows. The last summary argument
            // counts them as changes.Count minus fieldRows.Length.
            var fieldRows = changes.Where(c => c.Field.Length > 0).ToArray();
            // Inspections that update are the distinct (ObjectId, Inspection) pairs among field
            // rows. For example, 5 requested inspections whose field rows cover 3 pairs give 3
            // updating and 2 not updating.
            int updateInspections = fieldRows.Select(c => (c.ObjectId, c.Inspection)).Distinct().Count();
            // Assets to update counts distinct ObjectIds among all applicable changes. The
            // Unchanged, Invalid and Ignored counts match on StatusLabel text.
            var summary = new InspectionUpdateSummary(requested.Count, updateInspections, requested.Count - updateInspections, fieldRows.Length, changes.Where(c => c.CanApply).Select(c => c.ObjectId).Distinct().Count(), fieldRows.Count(c => c.CanApply), fieldRows.Count(c => c.StatusLabel == "Unchanged"), fieldRows.Count(c => c.StatusLabel == "Invalid"), fieldRows.Count(c => c.StatusLabel == "Ignored"), changes.Count - fieldRows.Length);
            if (contextKey != GetContextKey()) throw new InvalidOperationException("The project changed while preparing the update. Generate a new preview.");
            // Target records the apply operation, context, dataset, scope, evidence, base digest
            // and a hash of the final rows, so a resolution change alters it. Constraints carry
            // the side effects as text.
            return new InspectionUpdatePreview
            {
                ContextKey = contextKey,
                BaseDigest = baseDigest,
                Summary = summary,
                Rows = rowsOut,
                Sample = rowsOut.Take(10).ToArray(),
                PreparedState = new PreparedUpdate(workflow, changes),
                Target = JsonSerializer.SerializeToElement(new { operation = "apply", context = contextKey, kind = arguments.InspectionKind, dataset = arguments.DatasetId, scope, evidence = digest, baseDigest, rowSha256 = Hash(rowsOut), summary, sample = rowsOut.Take(10), constraints = new[] { "Writes every Ready field value; preview filters only affect viewing.", "Automatically saves ALL pending ArcGIS Pro edits.", "Creates project-wide asset update history with origin MCP." } })
            };
        }

    /// <summary>
    /// Key built from asset, object id, inspection, asset field and inspection field. Equal change
    /// identities give equal keys across separate preparations, which is how resolutions and option
    /// lookups find their row.
    /// </summary>
    private static string RowKey(InspectionAssetChange change) => Hash(new { asset = change.Conduit, change.ObjectId, change.Inspection, change.Field, change.InspectionField });

    /// <summary>
    /// Layer and mapping resolved for one inspection kind, plus the inspection source that adapts
    /// its records.
    /// </summary>
    private sealed record Target(InspectionAssetSource Source, ArcGIS.Desktop.Mapping.FeatureLayer Layer, LayerMappingInfo Mapping);
    /// <summary>
    /// Carries the workflow and its change plan from Prepare into ReadResolutionOptions and Apply
    /// through PreparedState.
    /// </summary>
    private sealed record PreparedUpdate(InspectionAssetUpdateWorkflow Workflow, List<InspectionAssetChange> Plan);
    private sealed record PreparedRevert(InspectionAssetUpdateHistory History, Guid BatchId);

    /// <summary>
    /// Conversion columns are filled only when the asset field exists and a conversion factor is
    /// supported for that inspection field and type. UpdateValue is shown only for applicable or
    /// Unchanged rows.
    /// </summary>
    internal static InspectionUpdateRow ToRow(InspectionAssetChange c, InspectionAssetSource source, IReadOnlyCollection<InspectionAssetField> fields)
    {
        var field = fields.FirstOrDefault(f => f.Name == c.Field);
        bool hasInspectionConversion = field != null && InspectionAssetUpdatePlan.SupportsConversionFactor(c.InspectionField, field.ValueType, source);
        return new InspectionUpdateRow
        {
            RowKey = RowKey(c),
            Asset = c.Conduit,
            Inspection = c.Inspection,
            InspectionField = c.InspectionField,
            AssetField = c.Field,
            AssetValue = Clean(c.CurrentValue),
            OriginalInspectionValue = Clean(c.SourceValue),
            ConversionFactor = hasInspectionConversion ? c.ConversionFactor : null,
            ConvertedInspectionValue = hasInspectionConversion ? Clean(c.ProposedValue) : null,
            HasResolution = c.HasResolvedValue,
            ResolvedValue = Clean(c.ResolvedValue),
            UpdateValue = c.CanApply || c.StatusLabel == "Unchanged" ? Clean(c.EffectiveValue) : null,
            Status = c.StatusLabel,
            Description = c.Description
        };
    }

    /// <summary>
    /// DBNull becomes null. NaN and infinities become invariant strings such as "NaN" because
    /// System.Text.Json refuses non-finite numbers by default, and Hash and SerializeToElement
    /// would otherwise throw.
    /// </summary>
    private static object Clean(object value) => value is DBNull ? null : value switch { double d when double.IsNaN(d) || double.IsInfinity(d) => d.ToString(CultureInfo.InvariantCulture), float f when float.IsNaN(f) || float.IsInfinity(f) => f.ToString(CultureInfo.InvariantCulture), _ => value };

    /// <summary>
    /// Numbers try long first, then decimal, then double. So 3 becomes a long and 2.5 a decimal,
    /// while objects and arrays are rejected.
    /// </summary>
    private static object Scalar(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.Null => null,
        JsonValueKind.String => value.GetString(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Number => value.TryGetInt64(out var l) ? l : value.TryGetDecimal(out var d) ? d : value.GetDouble(),
        _ => throw new ArgumentException("Resolution must be scalar.")
    };

    /// <summary>
    /// Uppercase hex SHA-256 of the System.Text.Json form. Anonymous types serialize in declaration
    /// order, so equal inputs give equal hashes.
    /// </summary>
    private static string Hash(object value) => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(value))));

    /// <summary>Reads only the registered inspection dataset JSON selected by datasetId.</summary>
    private static IEnumerable<object> ReadInspections(InspectionUpdateArguments arguments)
    {
        // The data folder index differs by kind: 0 for MACP and 8 for all others.
        var service = EnsureProject();
        var folder = service.GetAssetDataPath(arguments.InspectionKind == "MACP" ? 0 : 8);
        if (string.IsNullOrWhiteSpace(folder)) throw new InvalidOperationException("The inspection data folder is unavailable.");
        // The path is normalized and its directory must equal the registered folder, ignoring
        // case. A datasetId that climbs out with ".." or points into a subfolder is refused.
        var path = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, arguments.DatasetId + ".json"));
        if (!string.Equals(System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("datasetId must identify a dataset in the registered inspection folder.");
        return ReadInspectionFile(path, arguments.InspectionKind);
    }

    internal static IEnumerable<object> ReadInspectionFile(string path, string kind)
    {
        // The ForKind result is discarded here.
        _ = InspectionAssetSource.ForKind(kind);
        var file = new System.IO.FileInfo(path);
        if (!file.Exists) throw new InvalidOperationException("The requested inspection dataset is unavailable.");
        // Size is checked from file metadata before the whole file is read into memory.
        if (file.Length > 64L * 1024 * 1024) throw new InvalidOperationException("The inspection dataset exceeds the 64 MiB MCP preparation limit.");
        var text = System.IO.File.ReadAllText(path);
        var root = JObject.Parse(text);
        // MACP inspections are returned as deserialized, without UID handling.
        if (kind == "MACP") return root.ToObject<ManholeInspectionInfo>()?.Inspections?.Cast<object>();
        var info = root.ToObject<PipeInspectionInfo>();
        // Pipe UIDs are taken from the raw JSON by the same index as the deserialized list, so
        // both must be in the same order.
        if (info?.Inspections != null && root.GetValue("Inspections", StringComparison.OrdinalIgnoreCase) is JArray rawInspections)
            for (int i = 0; i < info.Inspections.Count; i++)
                if (rawInspections[i] is JObject raw)
                {
                    var v = raw.GetValue("UID", StringComparison.OrdinalIgnoreCase);
                    if (v != null)
                    {
                        // A UID present but unparsable fails the whole dataset instead of being
                        // replaced.
                        if (!Guid.TryParse(v.Value<string>(), out var uid)) throw new ArgumentException("An inspection UID is invalid.");
                        info.Inspections[i].UID = uid;
                    }
                    else info.Inspections[i].UID = new Guid(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(raw.ToString(Formatting.None))).Take(16).ToArray());
                }
        return info?.Inspections?.Cast<object>();
    }

    /// <summary>
    /// Looks up the row in the prepared plan by RowKey. Single throws when the key is absent. It
    /// returns the field's type, limits, coded domain and choices with values cleaned for JSON.
    /// </summary>
    public object ReadResolutionOptions(InspectionUpdatePreview preview, string rowKey, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var prepared = preview.PreparedState as PreparedUpdate ?? throw new ArgumentException("This is not an update preview.");
        var row = prepared.Plan.Single(c => RowKey(c) == rowKey);
        var options = prepared.Workflow.GetResolutionOptionsAsync(row).GetAwaiter().GetResult();
        return new
        {
            rowKey,
            options.Field.Name,
            ValueType = options.Field.ValueType.Name,
            options.Field.Nullable,
            options.Field.Length,
            options.HasCodedDomain,
            minimum = Clean(options.MinimumValue),
            maximum = Clean(options.MaximumValue),
            choices = options.Choices.Select(c => new { value = Clean(c.Code), label = c.Label }).ToArray()
        };
    }

    private static InspectionAssetUpdateHistory History() => new(EnsureProject().GetAssetDataPath(false));

    /// <summary>
    /// Any history read error aborts the read instead of returning a partial list.
    /// </summary>
    private static List<InspectionAssetHistoryBatch> Batches()
    {
        var batches = History().ReadAll(out var errors);
        if (errors.Count > 0) throw new InvalidOperationException("Asset update history could not be read completely: " + string.Join("; ", errors));
        return batches;
    }

    public IReadOnlyList<InspectionUpdateHistoryEntry> ReadHistory(CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var batches = Batches();
        // Only the first batch can be marked revertable, and only if it succeeded with at least
        // one change. PrepareRevert treats that same first batch as the latest.
        return batches.Select((b, i) => new InspectionUpdateHistoryEntry(b.Id, b.StartedUtc, b.User, b.InspectionDataset, b.InspectionKind, b.AssetLayer, b.Origin, b.Outcome, b.Changes.Select(c => c.ObjectId).Distinct().Count(), b.Changes.Count, i == 0 && b.Outcome == "Succeeded" && b.Changes.Count > 0)).ToArray();
    }

    public IReadOnlyList<InspectionUpdateRow> ReadHistoryRows(Guid batchId, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var batch = Batches().SingleOrDefault(b => b.Id == batchId) ?? throw new ArgumentException("The history batch does not exist in this project.");
        return HistoryRows(batch);
    }

    /// <summary>
    /// Row keys hash batch id, object id and asset field. Succeeded batches show the written value
    /// as Updated, and other batches show Ignored with no update value.
    /// </summary>
    private static InspectionUpdateRow[] HistoryRows(InspectionAssetHistoryBatch batch) => batch.Changes.Select(c =>
    {
        bool isConversionField = InspectionAssetUpdateHistory.HasConversionDetails(c, batch.InspectionKind);
        // AssetValue and PreviousValue both show the recorded previous value, and Description
        // carries the batch message.
        return new InspectionUpdateRow { RowKey = Hash(new { batch = batch.Id, c.ObjectId, c.AssetField }), Asset = c.Asset, Inspection = c.Inspection, InspectionField = c.InspectionField, AssetField = c.AssetField, AssetValue = TokenValue(c.PreviousValue), PreviousValue = TokenValue(c.PreviousValue), OriginalInspectionValue = TokenValue(c.SourceValue), ConversionFactor = isConversionField ? c.ConversionFactor : null, ConvertedInspectionValue = isConversionField ? TokenValue(c.InspectionValue) : null, HasResolution = c.HasResolution, ResolvedValue = c.HasResolution ? TokenValue(c.ResolvedValue) : null, UpdateValue = batch.Outcome == "Succeeded" ? TokenValue(c.WrittenValue) : null, Status = batch.Outcome == "Succeeded" ? "Updated" : "Ignored", Description = batch.Message };
    }).ToArray();

    /// <summary>
    /// Only scalar JValue tokens give a value; arrays and objects give null.
    /// </summary>
    private static object TokenValue(JToken token) => token is JValue value ? Clean(value.Value) : null;

    /// <summary>
    /// Reverts are limited to the first batch in history, and only when its id matches, it
    /// succeeded and it has changes.
    /// </summary>
    public InspectionUpdatePreview PrepareRevert(Guid batchId, CancellationToken token)
    {
        var context = GetContextKey();
        token.ThrowIfCancellationRequested();
        var batch = Batches().FirstOrDefault() ?? throw new InvalidOperationException("There is no asset update history to revert.");
        if (batch.Id != batchId || batch.Outcome != "Succeeded" || batch.Changes.Count == 0) throw new InvalidOperationException("Only the latest successful project-wide history batch can be reverted.");
        // Layer and schema checks run on the QueuedTask, and the caller blocks until they finish.
        var scope = ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
        {
            var map = ArcGIS.Desktop.Mapping.MapView.Active?.Map ?? throw new InvalidOperationException("Open the asset map before reverting.");
            // The layer is matched by recorded URI when one exists, otherwise by recorded name,
            // and exactly one match is required.
            var matches = map.GetLayersAsFlattenedList().OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().Where(l => (string.IsNullOrEmpty(batch.AssetLayerUri) ? l.Name == batch.AssetLayer : l.URI == batch.AssetLayerUri)).ToArray();
            if (matches.Length != 1) throw new InvalidOperationException("The original asset layer could not be uniquely identified.");
            var layer = matches[0];
            using var featureClass = InspectionAssetUpdateWorkflow.OpenFeatureClass(layer);
            using var definition = featureClass.GetDefinition();
            var fields = definition.GetFields().ToDictionary(f => f.Name, StringComparer.OrdinalIgnoreCase);
            var assetId = batch.AssetIdField;
            if (string.IsNullOrEmpty(assetId))
            {
                // Without a recorded ID field, the layer name is looked up in the registration,
                // where a negative type means it is no longer registered.
                var registration = EnsureProject().AssetRegInfo; int type = registration.GetAssetTypeByLayerName(batch.AssetLayer);
                if (type < 0) throw new InvalidOperationException("The original asset layer is no longer registered."); assetId = registration.LayerMappingInfo(type).IDField;
            }
            if (!fields.ContainsKey(assetId)) throw new InvalidOperationException("The asset ID field is unavailable.");
            // Each recorded feature must still exist and keep the recorded asset id.
            foreach (var group in batch.Changes.GroupBy(c => c.ObjectId))
            {
                token.ThrowIfCancellationRequested();
                using var cursor = featureClass.Search(new ArcGIS.Core.Data.QueryFilter { ObjectIDs = new[] { group.Key } }, false);
                if (!cursor.MoveNext()) throw new InvalidOperationException("An asset recorded in the update no longer exists.");
                using var row = cursor.Current;
                if (Convert.ToString(row[assetId]) != group.First().Asset) throw new InvalidOperationException("An asset's ID/link changed since the recorded update.");
                foreach (var change in group)
                {
                    // Each recorded field must still be editable and have the recorded value type.
                    // Its previous value must still fit, so a null needs a nullable field and an
                    // 11-character string fails a length-10 field.
                    if (!fields.TryGetValue(change.AssetField, out var field) || !field.IsEditable) throw new InvalidOperationException("An asset field is unavailable or no longer writable: " + change.AssetField);
                    var type = InspectionAssetUpdateWorkflow.TypeFor(field.FieldType); if (type == null || (!string.IsNullOrEmpty(change.AssetValueType) && change.AssetValueType != type.FullName)) throw new InvalidOperationException("The asset field type changed: " + change.AssetField);
                    var value = InspectionAssetUpdateHistory.RestoreValue(change.PreviousValue, type); if ((value == DBNull.Value && !field.IsNullable) || (value is string s && field.Length > 0 && s.Length > field.Length)) throw new InvalidOperationException("The asset field can no longer store its recorded previous value: " + change.AssetField);
                }
            }
            // The returned scope records the layer and the current schema of every touched field,
            // sorted ordinally.
            return new { URI = layer.URI, Path = layer.GetPath()?.ToString(), AssetIdField = assetId, FieldTypes = batch.Changes.Select(c => c.AssetField).Distinct().OrderBy(f => f, StringComparer.Ordinal).Select(f => new { name = f, type = fields[f].FieldType.ToString(), nullable = fields[f].IsNullable, length = fields[f].Length }).ToArray() };
        }).GetAwaiter().GetResult();
        var rows = HistoryRows(batch);
        return new InspectionUpdatePreview
        {
            ContextKey = context,
            Rows = rows,
            Sample = rows.Take(10).ToArray(),
            PreparedState = new PreparedRevert(History(), batch.Id),
            Target = JsonSerializer.SerializeToElement(new
            {
                operation = "revert",
                context,
                batchId = batch.Id,
                scope,
                baseDigest = Hash(JsonConvert.SerializeObject(batch)),
                assets = batch.Changes.Select(c => c.ObjectId).Distinct().Count(),
                fieldValues = batch.Changes.Count,
                sample = rows.Take(10),
                constraints = new[] { "Restores recorded previous values regardless of current values, including later changes.", "Automatically saves ALL pending ArcGIS Pro edits.", "Deletes this update history record after successful restore/save." }
            })
        };
    }

    /// <summary>
    /// Requires the PreparedUpdate from Prepare and refuses a preview with no Ready field values.
    /// </summary>
    public object Apply(InspectionUpdatePreview preview, InspectionUpdateArguments arguments, ExecutionStartAuthorization authorization, CancellationToken token)
    {
        var prepared = preview.PreparedState as PreparedUpdate ?? throw new InvalidOperationException("The approved update state is unavailable.");
        if (preview.Summary?.ReadyFieldValues == 0) throw new InvalidOperationException("There are no Ready field values to update.");
        try
        {
            // The callback runs PrepareAsync again with the same arguments and passes its fresh
            // target to the authorization. It turns on project editing if needed and then compares
            // the preview's context key with the current one. Any throw stops the apply, while the
            // stored plan, not the fresh one, is what ApplyAsync receives.
            int updated = prepared.Workflow.ApplyAsync(prepared.Plan, "MCP", async () =>
            {
                token.ThrowIfCancellationRequested();
                var fresh = await PrepareAsync(arguments, token);
                if (!authorization.TryStart(fresh.GetAuthorizationTarget(), out var reason)) throw new InvalidOperationException(reason);
                var project = ArcGIS.Desktop.Core.Project.Current;
                if (!project.IsEditingEnabled && !await project.SetIsEditingEnabledAsync(true))
                    throw new InvalidOperationException("Editing could not be enabled for the asset layer.");
                if (preview.ContextKey != GetContextKey()) throw new InvalidOperationException("The project changed before editing. Generate a new preview.");
            }, token).GetAwaiter().GetResult();
            return new { updatedFieldValues = updated, readyFieldValues = prepared.Plan.Count(c => c.CanApply), historyBatch = prepared.Workflow.LastHistoryBatchId, historyRecorded = true, historyWarning = prepared.Workflow.HistoryWarning };
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
        catch (Exception ex)
        {
            // Other failures are wrapped with the workflow's applied, saved and history flags so
            // the caller can tell how far the apply got.
            throw new InspectionUpdateExecutionException(ex.Message, new { editsApplied = prepared.Workflow.EditsApplied, editsSaved = prepared.Workflow.EditsSaved, historyBatch = prepared.Workflow.LastHistoryBatchId, historyWarning = prepared.Workflow.HistoryWarning }, ex);
        }
    }

    /// <summary>
    /// Requires the PreparedRevert from PrepareRevert. The progress object records restore, save
    /// and history-delete steps for a failure report.
    /// </summary>
    public object Revert(InspectionUpdatePreview preview, Guid batchId, ExecutionStartAuthorization authorization, CancellationToken token)
    {
        var prepared = preview.PreparedState as PreparedRevert ?? throw new InvalidOperationException("The approved revert state is unavailable.");
        var progress = new InspectionAssetUpdateWorkflow.RevertProgress();
        try
        {
            // The callback runs PrepareRevert again, repeating all layer and schema checks, and
            // passes its fresh target to the authorization before the workflow reverts the batch.
            InspectionAssetUpdateWorkflow.RevertLatestAsync(prepared.History, batchId, () =>
            {
                token.ThrowIfCancellationRequested();
                var fresh = PrepareRevert(batchId, token);
                if (!authorization.TryStart(fresh.GetAuthorizationTarget(), out var reason)) throw new InvalidOperationException(reason);
                return Task.CompletedTask;
            }, token, progress).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
        catch (Exception ex)
        {
            throw new InspectionUpdateExecutionException(ex.Message, new { batchId, restored = progress.Restored, editsSaved = progress.Saved, historyDeleted = progress.HistoryDeleted }, ex);
        }
        // Reached only when RevertLatestAsync completed without throwing, so every flag is
        // reported as true.
        return new { batchId, restored = true, editsSaved = true, historyDeleted = true };
    }
}
