/*
 * Prepares and executes Twin Set create, clone, merge and delete actions in two phases over the
 * TwinSetService. Preview captures the host context and resolves the affected types. It also
 * captures the selection ObjectID-to-asset-id bindings, each JSON artifact's file state (length,
 * write time, SHA-256) and the offered merge targets. All of this is frozen, with a digest of
 * scenario references, into a prepared plan. Run takes the approved plan, re-checks context,
 * bindings, references, merge targets and artifacts against the live state, and starts the
 * execution authorization. Only then does it call the service, and it reports each type's outcome
 * by re-observing the target file. No rollback is performed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.Model;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Service;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// ArcGIS Pro Twin Sets mutation runner that delegates to the existing native interfaces.
/// </summary>
internal sealed partial class ArcGisTwinSetsActionRunner : ITwinSetsActionRunner
{
    /// <summary>
    /// Source of host snapshots; Capture is called once during preview and twice during Run, so
    /// project or version drift between phases is detected.
    /// </summary>
    private readonly LiveArcGisTwinSetsCatalogHostContext _context;
    private readonly TwinSetService _service;

    /// <summary>
    /// Default wiring used by the host: a live context for the "Twin Sets" catalog and a fresh
    /// TwinSetService.
    /// </summary>
    internal ArcGisTwinSetsActionRunner() : this(new LiveArcGisTwinSetsCatalogHostContext("Twin Sets"), new TwinSetService()) { }

    internal ArcGisTwinSetsActionRunner(LiveArcGisTwinSetsCatalogHostContext context, TwinSetService service)
    {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    /// Unknown capability ids are unavailable outright. Delete only needs the host to be available,
    /// while every other action also needs the digital twin model for the host's current category.
    /// Any exception while checking is turned into an Unavailable result instead of propagating.
    /// </summary>
    public CapabilityAvailability GetAvailability(string capabilityId)
    {
        if (!TwinSetsActionIds.Contains(capabilityId)) return CapabilityAvailability.Unavailable("Unknown Twin Sets action capability.");
        try
        {
            var host = _context.Capture();
            if (!host.Availability.IsAvailable) return host.Availability;
            // Delete needs no model, matching Run, where the delete path never resolves one.
            if (string.Equals(capabilityId, "model.twinSet.delete", StringComparison.Ordinal)) return CapabilityAvailability.Available();
            return GetModel(host.Category) is null ? CapabilityAvailability.Unavailable("Digital twin model data is not available in the active scenario.") : CapabilityAvailability.Available();
        }
        catch (Exception)
        {
            return CapabilityAvailability.Unavailable("Twin Sets action readiness could not be evaluated from the current host state.");
        }
    }

    /// <summary>
    /// The returned token changes whenever the host version, the model's context revision or the
    /// presence of either model info changes. When ModelService has no instance, the revision part
    /// is 0 and both presence flags are False.
    /// </summary>
    public string GetAvailabilityVersion()
    {
        var host = _context.Capture();
        var model = ModelService.GetInstance();
        return string.Join("|", host.Version, model?.ContextRevision ?? 0L, model?.ModelInfo is not null, model?.SWMMModelInfo is not null);
    }

    /// <summary>
    /// ResolveTarget does all the capture work. Argument problems become InvalidRequest and host or
    /// state problems become NotReady; other exceptions, including cancellation, propagate to the
    /// caller.
    /// </summary>
    public ActionResult Preview(TwinSetsActionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        try
        {
            return ActionResult.Success(request.CapabilityId, nameof(ArcGisTwinSetsActionRunner), ResolveTarget(request),
                "Twin Sets target resolved without opening the Twin Sets dialog.");
        }
        catch (ArgumentException ex)
        {
            return ActionResult.InvalidRequest(request.CapabilityId, ex.Message);
        }
        catch (InvalidOperationException ex)
        {
            return ActionResult.NotReady(request.CapabilityId, ex.Message);
        }
    }

    /// <summary>
    /// Order matters: cheap context checks first, then bindings, references, merge targets and
    /// artifact hashes, then a second context check. Only after all of these does executionStart
    /// authorize the mutation. Nothing is mutated before TryStart succeeds.
    /// </summary>
    public ActionResult Run(TwinSetsActionRequest request, TwinSetsActionPreview preparedPreview, ExecutionStartAuthorization executionStart)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(preparedPreview);
        ArgumentNullException.ThrowIfNull(executionStart);
        // Selects which catch handles a failure: before it is set, failures mean rejection with
        // nothing changed; after it is set, target files must be re-observed.
        bool mutationStarted = false;
        TwinSetsPreparedPlan? preparedPlan = null;
        try
        {
            request.CancellationToken.ThrowIfCancellationRequested();
            // Kept outside the local so the mutation catch can still report on the plan even if a
            // later step throws.
            var plan = preparedPreview.PreparedPlan ?? throw new InvalidOperationException("The approved Twin Sets prepared plan is unavailable.");
            preparedPlan = plan;
            ValidatePreparedContext(plan, _context.Capture());
            RevalidatePreparedBindings(plan, request.CancellationToken);
            RevalidateReferences(plan);
            RevalidateMergeTargets(plan);
            request.CancellationToken.ThrowIfCancellationRequested();
            // Delete proceeds with a null model; other operations need the model of the plan's
            // domain, not the host's current one, although ValidatePreparedContext already
            // requires them to match.
            var model = string.Equals(request.Operation, "delete", StringComparison.Ordinal) ? null : GetModel(plan.IsWater ? AssetCategory.Water : AssetCategory.Sewer) ?? throw new InvalidOperationException("Digital twin model data is not available in the active scenario.");
            // Recaptures each artifact with the same names and order as preview so
            // ValidatePreparedArtifacts can compare them index by index.
            var artifacts = RecapturePreparedArtifacts(plan);
            ValidatePreparedArtifacts(plan.Artifacts, artifacts);
            // Checked again because hashing files and querying layers takes time; a project or
            // version change during those steps is caught before authorization.
            ValidatePreparedContext(plan, _context.Capture());
            // A rejected start is reported as a stale execution context with mutationStarted
            // false, so the caller knows nothing was written.
            if (!executionStart.TryStart(((IExecutionAuthorizationTarget)preparedPreview).GetAuthorizationTarget(), out var rejectReason)) return Stale(request.CapabilityId, rejectReason);
            mutationStarted = true;
            return ExecutePrepared(request, plan, model);
        }
        catch (OperationCanceledException) when (!mutationStarted && request.CancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception) when (mutationStarted && preparedPlan is not null)
        {
            return MutationExceptionResult(request, preparedPlan);
        }
        catch (Exception)
        {
            return ActionResult.NotReady(request.CapabilityId, "Twin Sets execution was rejected because the approved project state could not be revalidated.", new { mutationStarted = false, rollbackAvailable = false });
        }
    }

    /// <summary>
    /// Builds both the prepared plan kept for Run and the client-facing preview from a single host
    /// snapshot. Type ids are resolved first because selections, artifacts and the references
    /// digest are all keyed by them. Validation errors surface as ArgumentException and host
    /// readiness problems as InvalidOperationException.
    /// </summary>
    private TwinSetsActionPreview ResolveTarget(TwinSetsActionRequest request)
    {
        request.CancellationToken.ThrowIfCancellationRequested();
        var host = _context.Capture();
        if (!host.Availability.IsAvailable) throw new InvalidOperationException(host.Availability.UnavailableReason ?? "Twin Sets is unavailable.");
        var isWater = host.Category == AssetCategory.Water;
        if (!string.Equals(request.Operation, "delete", StringComparison.Ordinal) && GetModel(host.Category) is null)
            throw new InvalidOperationException("Digital twin model data is not available in the active scenario.");
        var typeIds = ResolveAffectedTypes(request, isWater);
        var selections = ResolveSelections(request, typeIds, isWater);
        var artifacts = ResolveArtifacts(request, typeIds);
        var mergeTargets = ResolveMergeTargets(request, isWater);
        // Applied after merge targets are known, because a merge destination must appear in the
        // discovered target list.
        ValidateArtifactRules(request, artifacts, mergeTargets);
        var referencesDigest = CaptureReferencesDigest(typeIds, artifacts, isWater);
        var plan = new TwinSetsPreparedPlan
        {
            ProjectKey = host.ProjectKey,
            ContextVersion = host.Version,
            Domain = host.Category.ToString().ToLowerInvariant(),
            IsWater = isWater,
            Operation = request.Operation,
            CreateMode = request.CreateMode,
            TypeId = typeIds.Count == 1 ? typeIds[0] : null,
            Name = request.Name,
            SourceName = request.SourceName,
            DestinationName = request.DestinationName,
            ExistingTargetPolicy = request.ExistingTargetPolicy,
            UseCurrentSelection = request.UseCurrentSelection,
            ReferencesDigest = referencesDigest,
            Artifacts = artifacts,
            Selections = selections,
            MergeTargets = mergeTargets
        };
        var types = typeIds.Select(typeId =>
        {
            // First cannot fail here, because ResolveArtifacts adds exactly one target artifact
            // for every type id; a source artifact exists only for clone and merge.
            var targetArtifact = artifacts.First(artifact => string.Equals(artifact.TypeId, typeId, StringComparison.Ordinal) && artifact.Role == "target");
            var sourceArtifact = artifacts.FirstOrDefault(artifact => string.Equals(artifact.TypeId, typeId, StringComparison.Ordinal) && artifact.Role == "source");
            var selection = selections.FirstOrDefault(item => string.Equals(item.TypeId, typeId, StringComparison.Ordinal));
            // Selection status is "notUsed" when no selection was captured for the type. Otherwise
            // it is "resolved" or "unresolvable", depending on whether the layer and id field
            // could be read.
            return new TwinSetsTypePreview(typeId, targetArtifact.Exists, sourceArtifact?.Exists, selection?.Ids?.Count, selection is null ? "notUsed" : selection.SelectionWasResolvable ? "resolved" : "unresolvable", DescribeTypeEffect(request.Operation, isWater, typeId));
        }).ToArray();
        return new TwinSetsActionPreview
        {
            Action = request.Operation,
            ProjectIdentity = Hash(host.ProjectKey),
            ProjectDisplayName = host.ProjectDisplayName,
            ActiveScenario = host.ActiveScenario,
            Domain = plan.Domain,
            CreateMode = request.CreateMode,
            TypeId = plan.TypeId,
            Name = request.Name,
            SourceName = request.SourceName,
            DestinationName = request.DestinationName,
            ExistingTargetPolicy = request.ExistingTargetPolicy,
            UseCurrentSelection = request.UseCurrentSelection,
            Types = types,
            RollbackAvailable = false,
            PartialCompletionPossible = request.Operation == "create" && typeIds.Count > 1,
            SideEffects = DescribeSideEffects(request, isWater, typeIds),
            PreparedPlan = plan
        };
    }

    /// <summary>
    /// Create in any mode other than singleType expands to a contiguous range of type names in enum
    /// order. "global" covers the full range ending at PROJECTED_DEMAND or OPTIONAL_EXTENSIONS. Any
    /// other create mode uses the shorter selection range ending at SELECTED_DEMAND or SELECTION.
    /// All other operations and singleType validate the one requested type id.
    /// </summary>
    internal static IReadOnlyList<string> ResolveAffectedTypes(TwinSetsActionRequest request, bool isWater)
    {
        if (string.Equals(request.Operation, "create", StringComparison.Ordinal) && !string.Equals(request.CreateMode, "singleType", StringComparison.Ordinal))
            return string.Equals(request.CreateMode, "global", StringComparison.Ordinal)
                ? isWater ? EnumRange(WaterAlternativeType.NONE, WaterAlternativeType.PROJECTED_DEMAND) : EnumRange(SewerAlternativeType.ORIGINAL, SewerAlternativeType.OPTIONAL_EXTENSIONS)
                // selectionAcrossTypes uses the exact native UD_SETS enum order used by the service.
                : isWater ? EnumRange(WaterAlternativeType.NONE, WaterAlternativeType.SELECTED_DEMAND) : EnumRange(SewerAlternativeType.ORIGINAL, SewerAlternativeType.SELECTION);
        return new[] { ResolveType(request.TypeId, isWater, request.Operation) };
    }

    /// <summary>
    /// Matches the requested id case-insensitively against the enum names and returns the enum's
    /// own spelling, so "induced_demand" becomes "INDUCED_DEMAND". A null or unmatched id is
    /// invalid.
    /// </summary>
    private static string ResolveType(string? requested, bool isWater, string operation)
    {
        string canonical;
        bool valid;
        if (isWater)
        {
            var matched = Enum.GetNames(typeof(WaterAlternativeType)).SingleOrDefault(name => string.Equals(name, requested, StringComparison.OrdinalIgnoreCase));
            WaterAlternativeType type = default;
            // Only values from zero up to INDUCED_DEMAND are accepted; names declared after it are
            // rejected even though they parse.
            valid = matched is not null && Enum.TryParse(matched, false, out type) && type >= 0 && type <= WaterAlternativeType.INDUCED_DEMAND;
            canonical = valid ? type.ToString() : string.Empty;
            // EXISTING_EXTENSIONS is not offered as a Merge destination.
            valid = valid && (!string.Equals(operation, "merge", StringComparison.Ordinal) || type != WaterAlternativeType.EXISTING_EXTENSIONS);
        }
        else
        {
            var matched = Enum.GetNames(typeof(SewerAlternativeType)).SingleOrDefault(name => string.Equals(name, requested, StringComparison.OrdinalIgnoreCase));
            SewerAlternativeType type = default;
            valid = matched is not null && Enum.TryParse(matched, false, out type) && type >= 0 && type <= SewerAlternativeType.INDUCED_DEMAND;
            canonical = valid ? type.ToString() : string.Empty;
            // EXISTING_EXTENSIONS is not offered as a Merge destination.
            valid = valid && (!string.Equals(operation, "merge", StringComparison.Ordinal) || type != SewerAlternativeType.EXISTING_EXTENSIONS);
        }
        // The message names Merge separately because the excluded merge type is valid for the
        // other operations.
        if (!valid) throw new ArgumentException(string.Equals(operation, "merge", StringComparison.Ordinal)
            ? "typeId is not offered by the current Twin Sets Merge UI."
            : "typeId is not valid for the current authoritative domain.");
        return canonical;
    }

    /// <summary>
    /// Selections apply only to create, and only when the current selection is requested or the
    /// mode is selectionAcrossTypes. Before capturing, it checks that a selection actually exists.
    /// When it does, one entry is captured per affected type. A missing selection raises
    /// ArgumentException, which Preview reports as an invalid request.
    /// </summary>
    private IReadOnlyList<TwinSetsPreparedSelection> ResolveSelections(TwinSetsActionRequest request, IReadOnlyList<string> typeIds, bool isWater)
    {
        if (!string.Equals(request.Operation, "create", StringComparison.Ordinal)) return Array.Empty<TwinSetsPreparedSelection>();
        bool acrossTypes = string.Equals(request.CreateMode, "selectionAcrossTypes", StringComparison.Ordinal);
        if (!request.UseCurrentSelection && !acrossTypes) return Array.Empty<TwinSetsPreparedSelection>();
        var registration = AssetService.GetInstance()?.AssetRegInfo ?? throw new InvalidOperationException("Active asset registration data is unavailable.");
        if (acrossTypes)
        {
            // Across-types mode only requires a non-empty selection somewhere in the network;
            // individual types may still have nothing selected.
            if (!AssetModule.AssetModule.HasSelectionAsync(AssetIDType.AllNetwork).GetAwaiter().GetResult()) throw new ArgumentException("The current network selection is empty.");
        }
        else
        {
            var assetType = TypeOrdinal(typeIds[0], isWater);
            var layerAssetType = registration.GetIDType(assetType);
            // The type must map to a positive layer id type, lie within the selectable range and
            // have a current selection; otherwise preview fails.
            if (!(layerAssetType > 0 && SupportsSelection(typeIds[0], isWater)) || !AssetModule.AssetModule.HasSelectionAsync((AssetIDType)layerAssetType).GetAwaiter().GetResult())
                throw new ArgumentException("The requested Twin Set type has no current selection.");
        }
        return typeIds.Select(typeId => CaptureSelection(registration, typeId, TypeOrdinal(typeId, isWater))).ToArray();
    }

    /// <summary>
    /// Runs on the ArcGIS Pro main CIM thread through QueuedTask and blocks the caller until it
    /// finishes. A missing layer, empty id field or id field not found in the table yields an entry
    /// marked unresolvable with no ids. A selection with zero rows is still resolvable, with empty
    /// lists.
    /// </summary>
    private static TwinSetsPreparedSelection CaptureSelection(AssetRegInfo registration, string typeId, int assetType)
    {
        return QueuedTask.Run(() =>
        {
            var layerMapping = registration.LayerMappingInfo(assetType);
            var layerName = layerMapping?.LayerName ?? string.Empty;
            var idField = layerMapping?.IDField ?? string.Empty;
            var layer = AssetModule.AssetModule.GetAssetLayer(assetType);
            if (layer is null || string.IsNullOrEmpty(idField)) return new TwinSetsPreparedSelection { TypeId = typeId, AssetType = assetType, LayerName = layerName, IdField = idField, SelectionWasResolvable = false, Ids = null, Bindings = null };
            using var table = layer.GetTable();
            using var definition = table.GetDefinition();
            var fieldIndex = definition.FindField(idField);
            if (fieldIndex < 0) return new TwinSetsPreparedSelection { TypeId = typeId, AssetType = assetType, LayerName = layerName, LayerIdentity = LayerIdentity(layer), IdField = idField, SelectionWasResolvable = false, Ids = null, Bindings = null };
            var ids = new List<string>();
            var bindings = new List<TwinSetsObjectIdBinding>();
            var selection = layer.GetSelection();
            if (selection is not null && selection.GetCount() > 0)
            {
                // The second argument requests a recycling cursor, so each row's ObjectID and id
                // value are read inside the loop before MoveNext advances.
                using var cursor = selection.Search(null, true);
                while (cursor.MoveNext())
                {
                    var row = cursor.Current;
                    var id = StringHandling.DBObj2Str(row[fieldIndex]);
                    // Rows with an empty asset id are skipped and get no binding, so ids and
                    // bindings stay the same length.
                    if (string.IsNullOrEmpty(id)) continue;
                    ids.Add(id);
                    // Persist the native ObjectID→asset-id relationship.
                    bindings.Add(new TwinSetsObjectIdBinding(row.GetObjectID(), id));
                }
            }
            return new TwinSetsPreparedSelection { TypeId = typeId, AssetType = assetType, LayerName = layerName, LayerIdentity = LayerIdentity(layer), IdField = idField, SelectionWasResolvable = true, Ids = ids, Bindings = bindings };
        }).GetAwaiter().GetResult();
    }

    /// <summary>
    /// For each resolvable prepared selection, it requires that the same layer (by identity hash)
    /// and id field still exist. Every bound ObjectID must still exist and carry the same asset id.
    /// Unresolvable selections and empty binding lists are skipped. Cancellation is checked once
    /// per selection. The check runs on QueuedTask and blocks until done.
    /// </summary>
    private static void RevalidatePreparedBindings(TwinSetsPreparedPlan plan, CancellationToken cancellationToken)
    {
        QueuedTask.Run(() =>
        {
            foreach (var selection in plan.Selections)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!selection.SelectionWasResolvable) continue;
                var layer = AssetModule.AssetModule.GetAssetLayer(selection.AssetType) ?? throw new InvalidOperationException($"Prepared Twin Sets selection layer is no longer available for {selection.TypeId}.");
                if (!string.Equals(LayerIdentity(layer), selection.LayerIdentity, StringComparison.Ordinal)) throw new InvalidOperationException($"Prepared Twin Sets selection layer changed for {selection.TypeId}.");
                using var table = layer.GetTable();
                using var definition = table.GetDefinition();
                var fieldIndex = definition.FindField(selection.IdField);
                if (fieldIndex < 0) throw new InvalidOperationException($"Prepared Twin Sets selection ID field changed for {selection.TypeId}.");
                var bindings = selection.Bindings ?? Array.Empty<TwinSetsObjectIdBinding>();
                if (bindings.Count == 0) continue;
                // Distinct because one ObjectID can only map to one row; the query returns current
                // values for just the bound rows.
                var objectIds = bindings.Select(binding => binding.ObjectId).Distinct().ToList();
                var currentById = new Dictionary<long, string>();
                using var cursor = layer.Search(new QueryFilter { ObjectIDs = objectIds });
                while (cursor.MoveNext())
                {
                    var row = cursor.Current;
                    currentById[row.GetObjectID()] = StringHandling.DBObj2Str(row[fieldIndex]);
                }
                foreach (var binding in bindings)
                {
                    // A deleted row or a row whose asset id now differs, compared ordinally,
                    // invalidates the whole plan.
                    if (!currentById.TryGetValue(binding.ObjectId, out var currentAssetId) || !string.Equals(currentAssetId, binding.AssetId, StringComparison.Ordinal))
                        throw new InvalidOperationException($"A prepared Twin Sets ObjectID-to-ID binding changed for {selection.TypeId}.");
                }
            }
        }).GetAwaiter().GetResult();
    }

    /// <summary>
    /// For each type, clone and merge add a source artifact named SourceName before the target. The
    /// target is named DestinationName for clone and merge and Name otherwise.
    /// RecapturePreparedArtifacts and ValidatePreparedArtifacts rely on this exact order. The water
    /// flag here comes from the asset registration, not from the host category.
    /// </summary>
    private static IReadOnlyList<TwinSetsPreparedArtifact> ResolveArtifacts(TwinSetsActionRequest request, IReadOnlyList<string> typeIds)
    {
        var asset = AssetService.GetInstance() ?? throw new InvalidOperationException("Asset service is unavailable.");
        var artifacts = new List<TwinSetsPreparedArtifact>();
        foreach (var typeId in typeIds)
        {
            var type = TypeOrdinal(typeId, asset.AssetRegInfo.IsWater());
            if (request.Operation is "clone" or "merge")
                artifacts.Add(CaptureArtifact(asset, typeId, type, request.SourceName, "source"));
            var targetName = request.Operation == "clone" || request.Operation == "merge" ? request.DestinationName : request.Name;
            artifacts.Add(CaptureArtifact(asset, typeId, type, targetName, "target"));
        }
        return artifacts;
    }

    /// <summary>
    /// Only merge has targets. The type id has already been validated by ResolveType, so parsing
    /// cannot fail for a prepared request. A null answer from the service is kept as null, which
    /// ValidateArtifactRules rejects.
    /// </summary>
    private IReadOnlyList<string>? ResolveMergeTargets(TwinSetsActionRequest request, bool isWater)
    {
        if (!string.Equals(request.Operation, "merge", StringComparison.Ordinal)) return null;
        var typeId = request.TypeId!;
        var targets = isWater
            ? _service.GetWaterMergeTargets(Enum.Parse<WaterAlternativeType>(typeId, true), request.SourceName!)
            : _service.GetSewerMergeTargets(Enum.Parse<SewerAlternativeType>(typeId, true), request.SourceName!);
        return targets?.ToArray();
    }

    /// <summary>
    /// Maps a Twin Set name to "&lt;name&gt;.json" inside the type directory and records its file
    /// state. For example, "../x" resolves to a relative path starting with ".." plus a separator,
    /// and "a/b" contains a separator; both are rejected. A missing file is recorded with length 0,
    /// zero ticks and an empty hash.
    /// </summary>
    private static TwinSetsPreparedArtifact CaptureArtifact(AssetService asset, string typeId, int type, string? name, string role)
    {
        var directory = asset.GetAlternativeTypeDirectory(type);
        if (string.IsNullOrWhiteSpace(directory)) throw new InvalidOperationException("The authoritative Twin Sets type directory is unavailable.");
        // Trailing separators are trimmed so the directory hash and relative-path check are the
        // same whether or not the service returns a trailing slash.
        var root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var fileName = name + ".json";
        var fullPath = Path.GetFullPath(Path.Combine(root, fileName));
        var relative = Path.GetRelativePath(root, fullPath);
        var safeLeaf = !Path.IsPathRooted(relative) && relative != ".." && !relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal) && relative.IndexOf(Path.DirectorySeparatorChar) < 0 && relative.IndexOf(Path.AltDirectorySeparatorChar) < 0;
        if (!safeLeaf) throw new ArgumentException("Twin Set name escapes the authoritative type directory.");
        var exists = File.Exists(fullPath);
        long length = 0;
        long lastWriteUtcTicks = 0;
        var sha256 = string.Empty;
        if (exists)
        {
            var info = new FileInfo(fullPath);
            length = info.Length;
            lastWriteUtcTicks = info.LastWriteTimeUtc.Ticks;
            using var file = new FileStream(fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var sha = SHA256.Create();
            // Uppercase hex SHA-256 of the whole file, compared later against re-observations to
            // detect any content change.
            sha256 = Convert.ToHexString(sha.ComputeHash(file));
        }
        return new TwinSetsPreparedArtifact
        {
            TypeId = typeId,
            Role = role,
            TypeDirectory = root,
            FileName = fileName,
            DirectoryIdentity = Hash(root),
            FullPath = fullPath,
            Exists = exists,
            Length = length,
            LastWriteTimeUtcTicks = lastWriteUtcTicks,
            Sha256 = sha256,
            Contained = safeLeaf
        };
    }

    /// <summary>
    /// Rules per operation. Clone and merge need distinct, existing source and target files. Merge
    /// also needs an existing destination that appears in the discovered targets, compared
    /// case-insensitively. Delete needs an existing target. Create and clone reject existing
    /// targets only when the policy is exactly "fail"; any other policy value lets them proceed.
    /// Violations raise ArgumentException.
    /// </summary>
    internal static void ValidateArtifactRules(TwinSetsActionRequest request, IReadOnlyList<TwinSetsPreparedArtifact> artifacts, IReadOnlyList<string>? mergeTargets = null)
    {
        if (request.Operation is "clone" or "merge")
        {
            // Single relies on clone and merge resolving exactly one type, so there is exactly one
            // source and one target.
            var source = artifacts.Single(artifact => artifact.Role == "source");
            var target = artifacts.Single(artifact => artifact.Role == "target");
            // Paths are compared case-insensitively, so names differing only in case count as the
            // same artifact.
            if (string.Equals(Path.GetFullPath(source.FullPath), Path.GetFullPath(target.FullPath), StringComparison.OrdinalIgnoreCase)) throw new ArgumentException("sourceName and destinationName must resolve to different Twin Set artifacts.");
        }
        if (request.Operation is "clone" or "merge" && artifacts.Any(artifact => artifact.Role == "source" && !artifact.Exists)) throw new ArgumentException("The requested source Twin Set does not exist.");
        if (string.Equals(request.Operation, "merge", StringComparison.Ordinal) && artifacts.Any(artifact => artifact.Role == "target" && !artifact.Exists))
            throw new ArgumentException("The requested destination Twin Set does not exist.");
        if (string.Equals(request.Operation, "merge", StringComparison.Ordinal) && (mergeTargets is null || !mergeTargets.Contains(request.DestinationName!, StringComparer.OrdinalIgnoreCase)))
            throw new ArgumentException("The requested destination Twin Set is not offered by the current native merge target discovery.");
        if (string.Equals(request.Operation, "delete", StringComparison.Ordinal) && artifacts.Any(artifact => artifact.Role == "target" && !artifact.Exists))
            throw new ArgumentException("The requested Twin Set to delete does not exist.");
        if (request.Operation is "create" or "clone" && string.Equals(request.ExistingTargetPolicy, "fail", StringComparison.Ordinal) && artifacts.Any(artifact => artifact.Role == "target" && artifact.Exists))
            throw new ArgumentException("A target Twin Set already exists. Use existingTargetPolicy 'overwrite' to approve replacement.");
    }

    /// <summary>
    /// Records which scenarios point at any source or target name for the affected types, either as
    /// the active alternative or, for INDUCED_DEMAND, as an applied demand set. Each hit becomes
    /// "scenario|type|name", e.g. "Base|INDUCED_DEMAND|Plan". The lines are hashed in
    /// scenario-then-type order, so no references gives the hash of an empty string.
    /// </summary>
    private string CaptureReferencesDigest(IReadOnlyList<string> typeIds, IReadOnlyList<TwinSetsPreparedArtifact> artifacts, bool isWater)
    {
        var producingNamesByType = artifacts.GroupBy(artifact => artifact.TypeId, StringComparer.Ordinal).ToDictionary(group => group.Key, group => group.Select(item => Path.GetFileNameWithoutExtension(item.FileName)).ToHashSet(StringComparer.Ordinal), StringComparer.Ordinal);
        var references = new List<string>();
        foreach (var scenario in _context.ReadScenarios())
        {
            foreach (var typeId in typeIds)
            {
                var type = TypeOrdinal(typeId, isWater);
                var activeName = scenario.GetAlternativeName(type);
                if (!string.IsNullOrEmpty(activeName) && producingNamesByType.TryGetValue(typeId, out var activeNames) && activeNames.Contains(activeName))
                    references.Add((scenario.Name ?? string.Empty) + "|" + typeId + "|" + activeName);
                bool demandReference = isWater ? string.Equals(typeId, WaterAlternativeType.INDUCED_DEMAND.ToString(), StringComparison.Ordinal) : string.Equals(typeId, SewerAlternativeType.INDUCED_DEMAND.ToString(), StringComparison.Ordinal);
                if (demandReference && scenario.ApplyDemand && !string.IsNullOrEmpty(scenario.DemandSetID) && producingNamesByType.TryGetValue(typeId, out var demandNames) && demandNames.Contains(scenario.DemandSetID))
                    references.Add((scenario.Name ?? string.Empty) + "|" + typeId + "|" + scenario.DemandSetID);
            }
        }
        return Hash(string.Join("\n", references));
    }

    /// <summary>
    /// Target artifacts occur once per type, in the order preview resolved the types, so the
    /// recomputed digest equals the prepared one unless scenario references changed.
    /// </summary>
    private void RevalidateReferences(TwinSetsPreparedPlan plan)
    {
        var typeIds = plan.Artifacts.Where(artifact => artifact.Role == "target").Select(artifact => artifact.TypeId).ToArray();
        var current = CaptureReferencesDigest(typeIds, plan.Artifacts, plan.IsWater);
        if (!string.Equals(current, plan.ReferencesDigest, StringComparison.Ordinal)) throw new InvalidOperationException("Prepared Twin Sets references changed.");
    }

    /// <summary>
    /// Rebuilds a minimal request from the plan and asks the service again. Order is significant,
    /// so a reordered target list also counts as a change.
    /// </summary>
    private void RevalidateMergeTargets(TwinSetsPreparedPlan plan)
    {
        if (!string.Equals(plan.Operation, "merge", StringComparison.Ordinal)) return;
        var request = new TwinSetsActionRequest { Operation = plan.Operation, TypeId = plan.TypeId, SourceName = plan.SourceName, DestinationName = plan.DestinationName };
        var current = ResolveMergeTargets(request, plan.IsWater);
        if (!OrderedEqual(plan.MergeTargets, current)) throw new InvalidOperationException("Prepared native merge target discovery changed.");
    }

    /// <summary>
    /// Two nulls are equal; a null and a non-null list never are.
    /// </summary>
    private static bool OrderedEqual<T>(IReadOnlyList<T>? expected, IReadOnlyList<T>? current)
    {
        if (expected is null || current is null) return expected is null && current is null;
        return expected.SequenceEqual(current);
    }

    /// <summary>
    /// Applies the same name-per-role rule as ResolveArtifacts, in the plan's artifact order, so
    /// each recaptured entry lines up with its approved counterpart.
    /// </summary>
    private static IReadOnlyList<TwinSetsPreparedArtifact> RecapturePreparedArtifacts(TwinSetsPreparedPlan plan)
    {
        var asset = AssetService.GetInstance() ?? throw new InvalidOperationException("Asset service is unavailable.");
        return plan.Artifacts.Select(prepared =>
        {
            var name = prepared.Role == "source" ? plan.SourceName : (plan.Operation is "clone" or "merge" ? plan.DestinationName : plan.Name);
            return CaptureArtifact(asset, prepared.TypeId, TypeOrdinal(prepared.TypeId, plan.IsWater), name, prepared.Role);
        }).ToArray();
    }

    /// <summary>
    /// Compares index by index. Any difference in identity, path, existence, length, write time or
    /// hash, or a non-contained artifact on either side, rejects the run. Paths are compared
    /// case-insensitively after normalization.
    /// </summary>
    private static void ValidatePreparedArtifacts(IReadOnlyList<TwinSetsPreparedArtifact> approved, IReadOnlyList<TwinSetsPreparedArtifact> current)
    {
        if (approved.Count != current.Count) throw new InvalidOperationException("Prepared Twin Sets artifacts changed.");
        for (int i = 0; i < approved.Count; i++)
        {
            var expected = approved[i];
            var actual = current[i];
            if (expected.TypeId != actual.TypeId || expected.Role != actual.Role || expected.FileName != actual.FileName ||
                expected.DirectoryIdentity != actual.DirectoryIdentity || !string.Equals(Path.GetFullPath(expected.FullPath), Path.GetFullPath(actual.FullPath), StringComparison.OrdinalIgnoreCase) ||
                expected.Exists != actual.Exists || expected.Length != actual.Length || expected.LastWriteTimeUtcTicks != actual.LastWriteTimeUtcTicks ||
                expected.Sha256 != actual.Sha256 || !expected.Contained || !actual.Contained)
                throw new InvalidOperationException("Prepared Twin Sets artifact state changed.");
        }
    }

    /// <summary>
    /// The snapshot must still be available and match the plan's project key, context version,
    /// water flag and lowercase domain name exactly.
    /// </summary>
    private static void ValidatePreparedContext(TwinSetsPreparedPlan plan, ArcGisTwinSetsCatalogHostSnapshot snapshot)
    {
        var isWater = snapshot.Category == AssetCategory.Water;
        if (!snapshot.Availability.IsAvailable || !string.Equals(plan.ProjectKey, snapshot.ProjectKey, StringComparison.Ordinal) ||
            !string.Equals(plan.ContextVersion, snapshot.Version, StringComparison.Ordinal) || plan.IsWater != isWater ||
            !string.Equals(plan.Domain, snapshot.Category.ToString().ToLowerInvariant(), StringComparison.Ordinal))
            throw new InvalidOperationException("Prepared Twin Sets project context changed.");
    }

    /// <summary>
    /// Dispatches on the request's operation; anything other than create, clone or merge is handled
    /// as delete.
    /// </summary>
    private ActionResult ExecutePrepared(TwinSetsActionRequest request, TwinSetsPreparedPlan plan, TwinSetModelHandle model) => request.Operation switch
    {
        "create" => ExecuteCreate(request, plan, model),
        "clone" => ExecuteClone(request, plan, model),
        "merge" => ExecuteMerge(request, plan, model),
        _ => ExecuteDelete(request, plan)
    };

    /// <summary>
    /// singleType passes the first prepared selection's ids, or null when none were captured.
    /// global passes no selection. The remaining mode supplies each type's prepared ids when the
    /// service asks for them. Each returned (type, saved) pair is then checked against that type's
    /// target file to classify the outcome.
    /// </summary>
    private ActionResult ExecuteCreate(TwinSetsActionRequest request, TwinSetsPreparedPlan plan, TwinSetModelHandle model)
    {
        var observations = new List<(string TypeId, bool Saved)>();
        if (string.Equals(plan.CreateMode, "singleType", StringComparison.Ordinal))
        {
            var typeId = plan.TypeId!;
            var selection = plan.Selections.FirstOrDefault()?.Ids?.ToList();
            var result = plan.IsWater
                ? _service.CreateWaterAsync(model, Enum.Parse<WaterAlternativeType>(typeId), plan.Name!, plan.UseCurrentSelection, () => Task.FromResult(selection), () => { }).GetAwaiter().GetResult()
                : _service.CreateSewerAsync(model, Enum.Parse<SewerAlternativeType>(typeId), plan.Name!, plan.UseCurrentSelection, () => Task.FromResult(selection), () => { }).GetAwaiter().GetResult();
            observations.Add((typeId, result));
        }
        else if (string.Equals(plan.CreateMode, "global", StringComparison.Ordinal))
        {
            if (plan.IsWater) observations.AddRange(_service.CreateWaterGlobal(model, plan.Name!, _ => { }).Select(item => (item.Type.ToString(), item.Saved)));
            else observations.AddRange(_service.CreateSewerGlobal(model, plan.Name!, _ => { }).Select(item => (item.Type.ToString(), item.Saved)));
        }
        else
        {
            if (plan.IsWater)
            {
                observations.AddRange(_service.CreateWaterFromSelectionAsync(model, plan.Name!,
                    type =>
                    {
                        // Every type the service asks about must have a prepared selection, since
                        // First has no fallback; null prepared ids are passed through as null.
                        var ids = plan.Selections.First(item => item.TypeId == type.ToString()).Ids;
                        return Task.FromResult(ids is null ? null! : ids.ToList());
                    },
                    _ => { }).GetAwaiter().GetResult().Select(item => (item.Type.ToString(), item.Saved)));
            }
            else
            {
                observations.AddRange(_service.CreateSewerFromSelectionAsync(model, plan.Name!,
                    type =>
                    {
                        var ids = plan.Selections.First(item => item.TypeId == type.ToString()).Ids;
                        return Task.FromResult(ids is null ? null! : ids.ToList());
                    },
                    _ => { }).GetAwaiter().GetResult().Select(item => (item.Type.ToString(), item.Saved)));
            }
        }
        var results = observations.Select(observation =>
        {
            // The service's type name must match a prepared target artifact, which holds because
            // both derive from the same enum names.
            var targetArtifact = plan.Artifacts.First(item => item.TypeId == observation.TypeId && item.Role == "target");
            var after = ObserveArtifact(targetArtifact.FullPath);
            var status = ClassifySaveOrCloneResult(observation.Saved, targetArtifact, after);
            return new TwinSetsTypeResult(
                observation.TypeId,
                status,
                targetArtifact.Exists,
                after.Exists,
                observation.Saved ? null : status == "failed" ? "Legacy save returned false and no target change was observed." : "Legacy save returned false after target state changed or became unverifiable.",
                observation.Saved,
                observation.Saved ? "saved" : "saveReturnedFalse",
                ContentChanged(targetArtifact, after));
        }).ToArray();
        return Result(request, plan, Aggregate(results), results, "Twin Set create returned legacy per-type observations.");
    }

    /// <summary>
    /// Only TwinSetCloneStatus.Success counts as saved. The status name is reported as the reason,
    /// so callers see which non-success status occurred.
    /// </summary>
    private ActionResult ExecuteClone(TwinSetsActionRequest request, TwinSetsPreparedPlan plan, TwinSetModelHandle model)
    {
        var typeId = plan.TypeId!;
        var result = plan.IsWater
            ? _service.CloneWater(model, Enum.Parse<WaterAlternativeType>(typeId), plan.SourceName!, plan.DestinationName!, () => { })
            : _service.CloneSewer(model, Enum.Parse<SewerAlternativeType>(typeId), plan.SourceName!, plan.DestinationName!, () => { });
        var targetArtifact = plan.Artifacts.First(item => item.Role == "target");
        var after = ObserveArtifact(targetArtifact.FullPath);
        var saved = result.Status == TwinSetCloneStatus.Success;
        var status = ClassifySaveOrCloneResult(saved, targetArtifact, after);
        var typeResult = new TwinSetsTypeResult(
            typeId,
            status,
            targetArtifact.Exists,
            after.Exists,
            saved ? null : status == "failed" ? "Legacy clone did not complete and no target change was observed." : "Legacy clone did not complete after target state changed or became unverifiable.",
            saved,
            result.Status.ToString(),
            ContentChanged(targetArtifact, after));
        return Result(request, plan, status, new[] { typeResult }, "Twin Set clone returned the legacy service observation.");
    }

    /// <summary>
    /// ClassifyMergeResult never yields "failed": a true result with an existing target is
    /// complete, and anything else is unknown because the destination may already have been
    /// rewritten.
    /// </summary>
    private ActionResult ExecuteMerge(TwinSetsActionRequest request, TwinSetsPreparedPlan plan, TwinSetModelHandle model)
    {
        var typeId = plan.TypeId!;
        var result = plan.IsWater
            ? _service.MergeWater(model, Enum.Parse<WaterAlternativeType>(typeId), plan.SourceName!, plan.DestinationName!)
            : _service.MergeSewer(model, Enum.Parse<SewerAlternativeType>(typeId), plan.SourceName!, plan.DestinationName!);
        var targetArtifact = plan.Artifacts.First(item => item.Role == "target");
        var after = ObserveArtifact(targetArtifact.FullPath);
        var status = ClassifyMergeResult(result, after);
        var typeResult = new TwinSetsTypeResult(
            typeId,
            status,
            targetArtifact.Exists,
            after.Exists,
            result ? null : "Legacy merge returned false; resulting target state is unknown.",
            result,
            result ? "merged" : "mergeReturnedFalse",
            ContentChanged(targetArtifact, after));
        return Result(request, plan, status, new[] { typeResult }, "Twin Set merge returned the legacy service observation.");
    }

    /// <summary>
    /// The service's own observation decides between unknown (missing before, or an exception) and
    /// a file-based verdict. For example, ExistedBefore true, no exception and the file now gone
    /// give "complete" with reason "deleted". Succeeded requires the delete to have been invoked
    /// without exception and the file confirmed gone.
    /// </summary>
    private ActionResult ExecuteDelete(TwinSetsActionRequest request, TwinSetsPreparedPlan plan)
    {
        var typeId = plan.TypeId!;
        var target = plan.Artifacts.First(item => item.Role == "target");
        // Do not call File.Exists before deletion; legacy delete owns existence/failure semantics.
        var observation = _service.Delete(TypeOrdinal(typeId, plan.IsWater), plan.Name!);
        var after = ObserveArtifact(target.FullPath);
        var state = !observation.ExistedBefore || observation.DeleteException is not null
            ? "unknown"
            : after.Exists switch { true => "failed", false => "complete", null => "unknown" };
        var reason = observation.ExistedBefore ? observation.DeleteException is not null ? "error" : observation.ExistsAfter switch { true => "stillExists", false => "deleted", null => "unverifiable" } : "missing";
        var typeResult = new TwinSetsTypeResult(
            typeId,
            state,
            observation.ExistedBefore,
            after.Exists,
            state == "complete" ? null : "Legacy delete did not establish complete target removal.",
            observation.DeleteInvoked && observation.DeleteException is null && observation.ExistsAfter == false,
            reason,
            ContentChanged(target, after));
        return Result(request, plan, state, new[] { typeResult }, "Twin Set delete returned the legacy file observation.");
    }

    /// <summary>
    /// Only an overall "complete" is a success; partial, failed and unknown return NotReady with
    /// the same per-type data attached.
    /// </summary>
    private static ActionResult Result(TwinSetsActionRequest request, TwinSetsPreparedPlan plan, string status, IReadOnlyList<TwinSetsTypeResult> results, string message)
    {
        var data = new TwinSetsActionResult
        {
            Status = status,
            Operation = plan.Operation,
            Domain = plan.Domain,
            RollbackAvailable = false,
            Types = results
        };
        return status == "complete" ? ActionResult.Success(request.CapabilityId, nameof(ArcGisTwinSetsActionRunner), data, message) : ActionResult.NotReady(request.CapabilityId, message, data);
    }

    private TwinSetModelHandle? GetModel(AssetCategory category) => category == AssetCategory.Water ? _service.GetWaterModel() : _service.GetSewerModel();
    private static ActionResult Stale(string capabilityId, string message) => ActionResult.NotReady(capabilityId, message, new { rejectReason = "staleExecutionContext", mutationStarted = false });
    /// <summary>
    /// For each target, an unchanged state is "failed" and anything else is "unknown". The
    /// aggregate tells the caller whether some types may have been written. Messages carry no file
    /// paths.
    /// </summary>
    private static ActionResult MutationExceptionResult(TwinSetsActionRequest request, TwinSetsPreparedPlan plan)
    {
        var results = plan.Artifacts.Where(artifact => artifact.Role == "target").Select(artifact =>
        {
            var observed = ObserveArtifact(artifact.FullPath);
            var status = ArtifactStateUnchanged(artifact, observed) ? "failed" : "unknown";
            return new TwinSetsTypeResult(
                artifact.TypeId,
                status,
                artifact.Exists,
                observed.Exists,
                "Legacy mutation raised an error; no rollback was performed.",
                null,
                "error",
                ContentChanged(artifact, observed));
        }).ToArray();
        return Result(request, plan, Aggregate(results), results, "Twin Sets legacy mutation raised an error; resulting state was observed without exposing host paths.");
    }

    /// <summary>
    /// Returns Exists true with a hash, or false with no hash. Both are null when the file cannot
    /// be read, which callers treat as unverifiable rather than missing.
    /// </summary>
    private static TwinSetsObservedArtifact ObserveArtifact(string path)
    {
        try
        {
            if (!File.Exists(path)) return new TwinSetsObservedArtifact(false, null);
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var sha = SHA256.Create();
            return new TwinSetsObservedArtifact(true, Convert.ToHexString(sha.ComputeHash(stream)));
        }
        catch
        {
            return new TwinSetsObservedArtifact(null, null);
        }
    }

    /// <summary>
    /// Success with an existing target is complete, and success with a missing or unreadable target
    /// is unknown. Failure with an unchanged target is failed, and failure with a changed or
    /// unreadable target is unknown.
    /// </summary>
    internal static string ClassifySaveOrCloneResult(bool legacySucceeded, TwinSetsPreparedArtifact before, TwinSetsObservedArtifact after)
        => legacySucceeded ? after.Exists == true ? "complete" : "unknown" : ArtifactStateUnchanged(before, after) ? "failed" : "unknown";

    internal static string ClassifyMergeResult(bool legacySucceeded, TwinSetsObservedArtifact after)
        => legacySucceeded && after.Exists == true ? "complete" : "unknown";

    /// <summary>
    /// Unreadable after-state never counts as unchanged, because a null Exists differs from both
    /// true and false. Two missing files are unchanged, and two existing files are unchanged only
    /// when their hashes match.
    /// </summary>
    private static bool ArtifactStateUnchanged(TwinSetsPreparedArtifact before, TwinSetsObservedArtifact after)
    {
        if (after.Exists != before.Exists) return false;
        if (!before.Exists) return true;
        return after.Sha256 is not null && string.Equals(before.Sha256, after.Sha256, StringComparison.Ordinal);
    }

    /// <summary>
    /// Null when the after-state is unreadable. True when existence flipped and false when the file
    /// is missing both times. Otherwise it compares the before and after hashes.
    /// </summary>
    private static bool? ContentChanged(TwinSetsPreparedArtifact before, TwinSetsObservedArtifact after) => after.Exists is null ? null : before.Exists != after.Exists ? true : !before.Exists ? false : after.Sha256 is null ? null : !string.Equals(before.Sha256, after.Sha256, StringComparison.Ordinal);
    internal readonly record struct TwinSetsObservedArtifact(bool? Exists, string? Sha256);

    /// <summary>
    /// Examples: [complete, complete] is complete, [complete, failed] is partial, [failed, unknown]
    /// is unknown, [failed, failed] is failed, and an empty list is unknown.
    /// </summary>
    internal static string Aggregate(IReadOnlyList<TwinSetsTypeResult> results)
    {
        if (results.Count == 0) return "unknown";
        var complete = results.Count(item => item.Status == "complete");
        if (complete == results.Count) return "complete";
        if (complete > 0) return "partial";
        return results.Any(item => item.Status == "unknown") ? "unknown" : "failed";
    }
    /// <summary>
    /// True for types within the selection range that ResolveAffectedTypes uses for
    /// selectionAcrossTypes.
    /// </summary>
    private static bool SupportsSelection(string typeId, bool isWater) => isWater ? Enum.Parse<WaterAlternativeType>(typeId) <= WaterAlternativeType.SELECTED_DEMAND : Enum.Parse<SewerAlternativeType>(typeId) <= SewerAlternativeType.SELECTION;
    /// <summary>The type's value in its alternative-type enum, as the native services index types.</summary>
    private static int TypeOrdinal(string typeId, bool isWater) => isWater ? (int)Enum.Parse<WaterAlternativeType>(typeId) : (int)Enum.Parse<SewerAlternativeType>(typeId);
    /// <summary>
    /// Inclusive range over the enum's numeric values, e.g. values 0 and 3 give Range(0, 4) and the
    /// names for 0 through 3.
    /// </summary>
    private static IReadOnlyList<string> EnumRange<T>(T first, T last) where T : struct, Enum
    {
        int start = Convert.ToInt32(first); int end = Convert.ToInt32(last);
        return Enumerable.Range(start, end - start + 1).Select(value => ((T)Enum.ToObject(typeof(T), value)).ToString()).ToArray();
    }
    /// <summary>
    /// Hashes the layer name and data path together, so renaming the layer or repointing its source
    /// changes the identity.
    /// </summary>
    private static string LayerIdentity(FeatureLayer layer) => Hash((layer.Name ?? string.Empty) + "|" + (layer.GetPath()?.ToString() ?? string.Empty));
    /// <summary>
    /// Uppercase hex SHA-256 of the UTF-8 bytes; null hashes the same as an empty string.
    /// </summary>
    private static string Hash(string value) => Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(value ?? string.Empty)));

    /// <summary>
    /// Non-merge operations get a fixed label. Merge labels depend on the type: Water
    /// INDUCED_DEMAND is destructive, three specific types report success without merging, and all
    /// other types merge with the source winning.
    /// </summary>
    internal static string DescribeTypeEffect(string operation, bool isWater, string typeId)
    {
        if (!string.Equals(operation, "merge", StringComparison.Ordinal))
            return operation switch { "create" => "writesTargetArtifact", "clone" => "overwritesDestinationArtifact", _ => "deletesTargetArtifact" };
        if (isWater && string.Equals(typeId, WaterAlternativeType.INDUCED_DEMAND.ToString(), StringComparison.Ordinal))
            return "destructiveLegacyMerge";
        return (isWater && string.Equals(typeId, WaterAlternativeType.PROJECTED_DEMAND.ToString(), StringComparison.Ordinal)) ||
               (!isWater && (string.Equals(typeId, SewerAlternativeType.TREE_HIERARCHY.ToString(), StringComparison.Ordinal) ||
                             string.Equals(typeId, SewerAlternativeType.OPTIONAL_EXTENSIONS.ToString(), StringComparison.Ordinal)))
            ? "apparentSuccessNoOp"
            : "sourceWinsDestinationMerge";
    }

    /// <summary>
    /// Create text depends on how many types are written and on the overwrite policy. Merge text
    /// uses the first type's effect label, which is the only type for merge. Any operation other
    /// than create, clone or merge is described as a delete.
    /// </summary>
    internal static string[] DescribeSideEffects(TwinSetsActionRequest request, bool isWater, IReadOnlyList<string> typeIds) => request.Operation switch
    {
        "create" when typeIds.Count > 1 => new[] { $"writes {typeIds.Count} Twin Set JSON artifacts in the displayed type order using legacy save behavior", "continues across types after individual save failures; partial completion is possible", request.ExistingTargetPolicy == "overwrite" ? "existing target artifacts may be overwritten" : "execution is blocked if any target artifact exists" },
        "create" => new[] { "writes one Twin Set JSON artifact using legacy save behavior", request.ExistingTargetPolicy == "overwrite" ? "an existing target artifact may be overwritten" : "execution is blocked if the target artifact exists" },
        "clone" => new[] { "copies the source Twin Set JSON artifact to the destination", request.ExistingTargetPolicy == "overwrite" ? "an existing destination artifact is overwritten" : "execution is blocked if the destination artifact exists" },
        "merge" when DescribeTypeEffect(request.Operation, isWater, typeIds[0]) == "destructiveLegacyMerge" => new[] { "Water Demand legacy merge replaces the destination artifact with empty content" },
        "merge" when DescribeTypeEffect(request.Operation, isWater, typeIds[0]) == "apparentSuccessNoOp" => new[] { "legacy merge reports success while preserving destination content; the destination file is still rewritten" },
        "merge" => new[] { "legacy merge rewrites the destination; duplicate identities from the source replace destination values" },
        _ => new[] { "deletes the existing Twin Set JSON artifact; scenario references are not protected" }
    };
}
