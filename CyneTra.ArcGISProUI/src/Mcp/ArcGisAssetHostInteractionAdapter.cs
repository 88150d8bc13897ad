/*
 * Carries out asset commands against the active ArcGIS Pro map for the host interaction layer:
 * reading project and selection state, selecting, flashing, zooming to and overlaying assets,
 * clearing graphics or selection, and listing or applying selection presets. Open checks
 * capability and arguments, then hands most commands through HostOperationStartBoundary to
 * OpenStartedHostOperation, which routes by capability and then by target form: asset query, saved
 * selection or query, or explicit type and ID lists. Map work runs on QueuedTask or the UI
 * dispatcher and is waited on synchronously. Successful sessions with the asset id prefix go into
 * a locked, bounded cache that GetState reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.AssetQuery;
using AquaTwinAPI.Domain.HostInteraction;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.ArcGISProUI.Python;
using CyneTra.AssetModule;
using CyneTra.AssetModule.SavedItems;
using CyneTra.AssetModule.Service;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ArcGISProUI.Mcp
{
    /// <summary>
    /// Instance state is limited to the injected query service and the remembered session cache;
    /// every other member is static and reads the current project, map view and asset registry on
    /// each call, so a result reflects whatever is active in ArcGIS Pro at that moment.
    /// </summary>
    internal sealed class ArcGisAssetHostInteractionAdapter : IHostInteractionAdapter
    {
        /// <summary>
        /// Compared case-insensitively in CanOpen, but written verbatim as HostKind into every
        /// session this adapter builds.
        /// </summary>
        private const string HostKind = "arcgis";
        private const string AdapterName = nameof(ArcGisAssetHostInteractionAdapter);
        /// <summary>
        /// Shared by routing and caching: CanHandleInteraction accepts any id with this prefix, and
        /// RememberAssetSession stores only sessions whose id has it. Builders append a GUID in "N"
        /// format (32 hex digits) to make each id unique.
        /// </summary>
        private const string AssetInteractionIdPrefix = "arcgis.asset.";
        /// <summary>
        /// Fixed id for host state; GetState recomputes the state for it on every call instead of
        /// reading the session cache.
        /// </summary>
        private const string HostStateInteractionId = "arcgis.host.state";
        /// <summary>
        /// Applied by IsValidAssetId to both the single assetId form and every entry of an
        /// assets[].assetIds list.
        /// </summary>
        private const int MaxAssetIdLength = 128;
        /// <summary>
        /// Counted over the raw IDs of all groups before each group is de-duplicated, so duplicates
        /// still count toward the limit.
        /// </summary>
        private const int MaxAssetTargets = 500;
        /// <summary>
        /// Upper bound on cached sessions; once exceeded, RememberAssetSession drops the oldest
        /// first-inserted ids until the count is back at this value.
        /// </summary>
        private const int MaxRememberedAssetSessions = 256;
        /// <summary>
        /// Together with the poll interval below, WaitForSelectionPresetSelection rechecks the
        /// selection roughly 50 times (5000 / 100) before giving up and returning the last count.
        /// </summary>
        private const int SelectionPresetSettleTimeoutMilliseconds = 5000;
        private const int SelectionPresetPollMilliseconds = 100;
        /// <summary>
        /// Capabilities handled by the command path; host.state.read is accepted separately in
        /// CanOpen, so CanOpen returns true for nine capability ids in all.
        /// </summary>
        private static readonly HashSet<string> AssetCommandCapabilityIds = new(StringComparer.Ordinal)
        {
            "host.asset.highlight",
            "host.asset.select",
            "host.asset.zoom",
            "host.asset.overlay",
            "host.map.clearGraphics",
            "host.asset.clearSelection",
            "host.asset.selectionPreset.registry",
            "host.asset.selectionPreset.apply"
        };
        /// <summary>
        /// Used only for targets whose sourceKind is "assetQuery"; explicit and saved-source
        /// targets go to the map layers directly.
        /// </summary>
        private readonly IAssetQueryService _assetQueryService;

        /// <summary>
        /// Production constructor: builds the query service from the module's own asset data
        /// services and delegates to the injecting constructor.
        /// </summary>
        public ArcGisAssetHostInteractionAdapter()
            : this(new AssetQueryService(
                new AssetDataService(),
                new AssetSecondaryDataService()))
        {
        }

        /// <summary>
        /// Rejects a null service up front so ExecuteAssetQueryCommand can call it without a check.
        /// </summary>
        internal ArcGisAssetHostInteractionAdapter(IAssetQueryService assetQueryService)
        {
            _assetQueryService = assetQueryService
                ?? throw new ArgumentNullException(nameof(assetQueryService));
        }

        /// <summary>
        /// One lock guards the dictionary and the order queue together, so the two always describe
        /// the same set of ids.
        /// </summary>
        private readonly object _sessionGate = new();
        /// <summary>
        /// Keys are interaction ids compared ordinally; values are the latest session stored under
        /// that id.
        /// </summary>
        private readonly Dictionary<string, HostInteractionSession> _assetSessions = new(StringComparer.Ordinal);
        /// <summary>
        /// First-insertion order of the ids in the dictionary; each id appears once because it is
        /// enqueued only when first added.
        /// </summary>
        private readonly Queue<string> _assetSessionOrder = new();

        /// <summary>
        /// The host kind must equal "arcgis" ignoring case before the capability id is checked
        /// ordinally; any other host kind returns false regardless of capability.
        /// </summary>
        public bool CanOpen(string capabilityId, string hostKind)
        {
            if (!string.Equals(hostKind, HostKind, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return AssetCommandCapabilityIds.Contains(capabilityId)
                || string.Equals(capabilityId, "host.state.read", StringComparison.Ordinal);
        }

        public bool CanHandleInteraction(string interactionId)
        {
            // Normalising null to empty makes a null id fall through both checks and return false
            // instead of throwing.
            interactionId = interactionId?.Trim() ?? string.Empty;
            return string.Equals(interactionId, HostStateInteractionId, StringComparison.Ordinal)
                || interactionId.StartsWith(AssetInteractionIdPrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// Order matters: unsupported capabilities are rejected first, argument validation runs
        /// before any host work, state read and preset registry run directly on the calling thread,
        /// and all other commands go through HostOperationStartBoundary.Run with the request's
        /// token.
        /// </summary>
        public HostInteractionResult Open(HostInteractionOpenRequest request)
        {
            if (!CanOpen(request.CapabilityId, request.HostKind))
            {
                return HostInteractionResult.NotSupported(request.CapabilityId);
            }

            if (HostAssetArguments.Owns(request.CapabilityId))
            {
                // Cancellation is checked here only for capabilities owned by HostAssetArguments,
                // before their validation runs.
                request.CancellationToken.ThrowIfCancellationRequested();
                var argumentError = HostAssetArguments.Validate(request.CapabilityId, request.Arguments);
                if (argumentError is not null)
                {
                    return HostInteractionResult.InvalidRequest(
                        request.CapabilityId,
                        argumentError.Message,
                        argumentError);
                }
                // Parsing the overlay arguments now surfaces drawing errors as a structured
                // validation error before any host operation starts; the parsed value is discarded
                // and parsed again later in the command path.
                if (request.CapabilityId == "host.asset.overlay")
                {
                    try
                    {
                        SharedMapOverlayRequest.Parse(request.Arguments);
                    }
                    catch (ArgumentException ex)
                    {
                        // When the exception carries no diagnostic, the exception message is
                        // returned and the validation error is left null.
                        var diagnostic = SharedMapOverlayRequest.GetDiagnostic(ex);
                        return HostInteractionResult.InvalidRequest(
                            request.CapabilityId,
                            diagnostic?.Message ?? ex.Message,
                            diagnostic is null ? null : new ArgumentValidationError
                            {
                                Code = diagnostic.Code,
                                Path = diagnostic.Path,
                                Expected = diagnostic.Expected,
                                Actual = diagnostic.Actual,
                                Message = diagnostic.Message
                            });
                    }
                }
            }

            // Host state is read without the boundary and never remembered, since its id does not
            // start with the asset prefix.
            if (string.Equals(request.CapabilityId, "host.state.read", StringComparison.Ordinal))
            {
                return ReadHostState(request.CapabilityId, request.Arguments);
            }
            if (string.Equals(
                request.CapabilityId,
                "host.asset.selectionPreset.registry",
                StringComparison.Ordinal))
            {
                // The registry session uses a fixed id, so each read overwrites the same cache
                // entry instead of adding a new one.
                var presetResult = ReadSelectionPresetRegistry(request.Arguments);
                RememberAssetSession(presetResult);
                return presetResult;
            }
            // The caller's token goes only to the boundary; the copied request carries
            // CancellationToken.None, so work inside OpenStartedHostOperation, including the
            // preset's UI dispatch, gets no token once started.
            return HostOperationStartBoundary.Run(
                request.CancellationToken,
                () => OpenStartedHostOperation(new HostInteractionOpenRequest
                {
                    CapabilityId = request.CapabilityId,
                    HostKind = request.HostKind,
                    Arguments = request.Arguments,
                    CancellationToken = CancellationToken.None
                }));
        }

        /// <summary>
        /// Routes in a fixed order: clear graphics, apply preset and clear selection need no asset
        /// registry; a drawing-only overlay is next; then, with the registry required, an asset
        /// query target, a saved source target, and finally explicit asset targets. Each successful
        /// branch result is passed to RememberAssetSession.
        /// </summary>
        private HostInteractionResult OpenStartedHostOperation(HostInteractionOpenRequest request)
        {
            if (string.Equals(request.CapabilityId, "host.map.clearGraphics", StringComparison.Ordinal))
            {
                var clearValidation = HostReadArguments.Validate(request.CapabilityId, request.Arguments);
                if (clearValidation is not null)
                {
                    return HostInteractionResult.InvalidRequest(
                        request.CapabilityId,
                        clearValidation.Message,
                        clearValidation);
                }
                // Blocks until the graphics are cleared on the ArcGIS worker thread, so the
                // success result is built only after the clear finished.
                QueuedTask.Run(() => AssetModule.AssetModule.ClearGraphics()).GetAwaiter().GetResult();
                var clearResult = HostInteractionResult.Success(
                    request.CapabilityId,
                    AdapterName,
                    BuildOverlaySession(request.CapabilityId, new { cleared = true }),
                    "Shared AquaTwin map graphics were cleared.");
                RememberAssetSession(clearResult);
                return clearResult;
            }
            if (string.Equals(request.CapabilityId, "host.asset.selectionPreset.apply", StringComparison.Ordinal))
            {
                var result = ApplySelectionPreset(request.Arguments, request.CancellationToken);
                RememberAssetSession(result);
                return result;
            }
            if (string.Equals(request.CapabilityId, "host.asset.clearSelection", StringComparison.Ordinal))
            {
                var clearSelectionValidation = HostReadArguments.Validate(request.CapabilityId, request.Arguments);
                if (clearSelectionValidation is not null)
                {
                    return HostInteractionResult.InvalidRequest(
                        request.CapabilityId,
                        clearSelectionValidation.Message,
                        clearSelectionValidation);
                }

                var clearResult = ExecuteClearSelection();
                RememberAssetSession(clearResult);
                return clearResult;
            }

            // An overlay that only carries a drawing and names no asset source is drawn without
            // resolving any features.
            if (request.CapabilityId == "host.asset.overlay")
            {
                try
                {
                    var drawing = SharedMapOverlayRequest.Parse(request.Arguments);
                    // Any of assets, assetType, target or sourceKind present means features must
                    // be resolved, so the request falls through to the target readers below.
                    if (drawing.HasDrawing
                        && !request.Arguments.TryGetProperty("assets", out _)
                        && !request.Arguments.TryGetProperty("assetType", out _)
                        && !request.Arguments.TryGetProperty("target", out _)
                        && !request.Arguments.TryGetProperty("sourceKind", out _))
                    {
                        var result = ExecuteOverlay(
                            _ => Array.Empty<OverlayFeatureGroup>(),
                            new { sourceKind = "nativeGraphics" },
                            drawing);
                        RememberAssetSession(result);
                        return result;
                    }
                }
                catch (ArgumentException ex)
                {
                    // ArgumentException from parsing here returns a plain invalid request with
                    // only the exception message.
                    return HostInteractionResult.InvalidRequest(request.CapabilityId, ex.Message);
                }
            }

            // Every remaining target form resolves types and layers through the registry, so
            // nothing proceeds until it exists.
            var regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo is null)
            {
                return NotReady(request.CapabilityId, "Asset registry is not ready.", "assetRegistryNotReady");
            }

            // A false return with an empty error means the arguments are not an asset query
            // target, and the next reader is tried; a false return with an error rejects the
            // request.
            if (TryReadAssetQueryTarget(request.Arguments, out var queryArguments, out var queryError))
            {
                var result = ExecuteAssetQueryCommand(
                    request.CapabilityId,
                    regInfo,
                    queryArguments,
                    request.Arguments);
                RememberAssetSession(result);
                return result;
            }
            if (!string.IsNullOrWhiteSpace(queryError))
            {
                return HostInteractionResult.InvalidRequest(
                    request.CapabilityId,
                    queryError);
            }

            // Same contract as the query reader: a target object whose sourceKind is not
            // "assetQuery" ends up here and must be a valid saved source, otherwise its error is
            // returned.
            if (TryReadSavedSourceTarget(
                request.Arguments,
                out var sourceKind,
                out var sourceName,
                out var sourceAssetType,
                out var sourceError))
            {
                var result = ExecuteSavedSourceCommand(
                    request.CapabilityId,
                    regInfo,
                    sourceKind,
                    sourceName,
                    sourceAssetType,
                    request.Arguments);
                RememberAssetSession(result);
                return result;
            }

            if (!string.IsNullOrWhiteSpace(sourceError))
            {
                return HostInteractionResult.InvalidRequest(
                    request.CapabilityId,
                    sourceError);
            }

            // Reached only when neither a target nor a top-level sourceKind is present; the error
            // from here becomes the invalid-request message.
            if (!TryReadAssetTargets(request.Arguments, out var targetGroups, out var error))
            {
                return HostInteractionResult.InvalidRequest(request.CapabilityId, error);
            }

            var resolvedTargetGroups = new List<AssetTargetGroup>();
            // Groups arrive with AssetType -1 and an empty resolved name; each is resolved here,
            // and the first unknown type rejects the whole request before any map work.
            foreach (var targetGroup in targetGroups)
            {
                var assetType = ResolveAssetType(regInfo, targetGroup.AssetTypeName);
                if (assetType < 0)
                {
                    return HostInteractionResult.InvalidRequest(
                        request.CapabilityId,
                        $"Unknown assetType '{targetGroup.AssetTypeName}' for the active AquaTwin asset registry.");
                }

                resolvedTargetGroups.Add(targetGroup with
                {
                    AssetType = assetType,
                    ResolvedAssetTypeName = regInfo.GetAssetTypeName(assetType)
                });
            }
            var assetResult = ExecuteAssetCommand(
                request.CapabilityId,
                regInfo,
                resolvedTargetGroups,
                request.Arguments);
            RememberAssetSession(assetResult);
            return assetResult;
        }

        /// <summary>
        /// Resolves the query through the injected service, refuses results that are not ready,
        /// partial or empty, turns the matched IDs into one query target group, and then overlays,
        /// or replaces the map selection and optionally flashes or zooms it.
        /// </summary>
        private HostInteractionResult ExecuteAssetQueryCommand(
            string capabilityId,
            AssetRegInfo regInfo,
            JsonElement queryArguments,
            JsonElement overlayArguments)
        {
            if (!AssetQueryRequestParser.TryParse(
                queryArguments,
                out var queryRequest,
                out var queryError,
                out var queryValidationError,
                "arguments.target.query"))
            {
                return HostInteractionResult.InvalidRequest(
                    capabilityId,
                    queryError,
                    queryValidationError);
            }

            // ArcGIS host is an adapter over shared asset query ownership.
            var selection = _assetQueryService.ResolveSelection(queryRequest);
            // A not-ready selection is reported with its domain, type, layer and warnings so the
            // caller can see which part of the query failed.
            if (!selection.Ready)
            {
                return HostInteractionResult.NotReady(
                    capabilityId,
                    selection.Reason ?? "Asset query is not ready.",
                    new
                    {
                        reasonCode = "assetQueryNotReady",
                        assetDomain = selection.AssetDomain,
                        assetType = selection.AssetType,
                        assetTypeName = selection.AssetTypeName,
                        layerName = selection.LayerName,
                        reason = selection.Reason,
                        warnings = selection.Warnings
                    });
            }

            // Partial source data is rejected outright even when some IDs were returned, because
            // the selected set could omit matching assets.
            if (selection.Partial)
            {
                return HostInteractionResult.NotReady(
                    capabilityId,
                    "Asset query source data is partial or incomplete; selection targets cannot be trusted.",
                    new
                    {
                        reasonCode = "assetQueryPartial",
                        partial = selection.Partial,
                        truncated = selection.Truncated,
                        matchedCount = selection.MatchedCount,
                        selectedCount = selection.AssetIds.Count,
                        warnings = selection.Warnings
                    });
            }

            var ids = selection.AssetIds.ToArray();
            // An empty match is reported as not ready, not as a successful no-op.
            if (ids.Length == 0)
            {
                return HostInteractionResult.NotReady(
                    capabilityId,
                    "Asset query returned no matching assets.",
                    new { reasonCode = "assetQueryEmpty", matchedCount = selection.MatchedCount });
            }

            // Prefers the type name reported by the query service and falls back to the request's
            // own assetType.
            var assetType = !string.IsNullOrWhiteSpace(selection.AssetTypeName)
                ? selection.AssetTypeName!
                : queryRequest.AssetType!;
            var resolvedAssetType = ResolveAssetType(regInfo, assetType);
            // When the name does not resolve against the registry, the numeric type id from the
            // query service is used instead; -1 remains only when both fail.
            if (resolvedAssetType < 0 && selection.AssetTypeId.HasValue)
            {
                resolvedAssetType = selection.AssetTypeId.Value;
            }

            if (resolvedAssetType < 0)
            {
                return HostInteractionResult.InvalidRequest(
                    capabilityId,
                    $"Unknown assetType '{assetType}' for the active AquaTwin asset registry.");
            }

            // IsQueryTarget routes resolution to the layer's selection list instead of one feature
            // lookup per ID.
            var groups = new[]
            {
                new AssetTargetGroup(
                    assetType,
                    resolvedAssetType,
                    regInfo.GetAssetTypeName(resolvedAssetType),
                    ids,
                    IsQueryTarget: true)
            };

            var resolved = ResolveAssetTargets(capabilityId, regInfo, groups);
            if (resolved.Result is not null)
            {
                return resolved.Result;
            }

            if (string.Equals(capabilityId, "host.asset.overlay", StringComparison.Ordinal))
            {
                // Overlay draws the resolved features and leaves the map selection untouched.
                return ExecuteAssetOverlay(
                    assets: resolved.Assets,
                    missing: resolved.Missing,
                    drawing: SharedMapOverlayRequest.Parse(overlayArguments));
            }

            // The whole map selection is cleared before selecting, so after this command only the
            // query's assets are selected in any layer.
            ClearMapSelection();
            ApplySelection(resolved.Assets);
            // Highlight and zoom act on the current selection because query targets carry no
            // extent for ZoomToAssets to use.
            if (string.Equals(capabilityId, "host.asset.highlight", StringComparison.Ordinal))
            {
                FlashCurrentSelection();
            }
            else if (string.Equals(capabilityId, "host.asset.zoom", StringComparison.Ordinal))
            {
                ZoomToCurrentSelection();
            }

            return HostInteractionResult.Success(
                capabilityId,
                AdapterName,
                BuildAssetSession(capabilityId, resolved.Assets, resolved.Missing),
                BuildAssetQueryCommandMessage(
                    resolved.Assets,
                    resolved.Missing.Count,
                    selection.MatchedCount,
                    selection.Partial,
                    selection.Truncated));
        }

        /// <summary>
        /// Host state is recomputed for its fixed id; any other handled id is served from the
        /// session cache, and an evicted or unknown id returns NotSupported with an empty
        /// capability.
        /// </summary>
        public HostInteractionResult GetState(HostInteractionStateRequest request)
        {
            var interactionId = request.InteractionId?.Trim() ?? string.Empty;
            if (!CanHandleInteraction(interactionId))
            {
                return HostInteractionResult.NotSupported(string.Empty);
            }

            if (string.Equals(interactionId, HostStateInteractionId, StringComparison.Ordinal))
            {
                // Passing default arguments makes GetOptionalBoolean fall back to including the
                // selection.
                return ReadHostState("host.state.read", default);
            }

            return TryGetAssetSession(interactionId, out var assetSession)
                ? HostInteractionResult.Success(assetSession.CapabilityId, AdapterName, assetSession)
                : HostInteractionResult.NotSupported(string.Empty);
        }

        /// <summary>
        /// Element writes are not supported; the result names host.state.read as its capability.
        /// </summary>
        public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
        {
            return HostInteractionResult.NotSupported("host.state.read");
        }

        /// <summary>
        /// Element invocation is likewise not supported and reports host.state.read.
        /// </summary>
        public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
        {
            return HostInteractionResult.NotSupported("host.state.read");
        }

        /// <summary>
        /// Requires the asset registry, validates the arguments, then lists Data Explorer presets
        /// as view-only elements whose id is the preset id and whose enabled flag is the preset's
        /// availability.
        /// </summary>
        private static HostInteractionResult ReadSelectionPresetRegistry(JsonElement arguments)
        {
            if (AssetService.GetInstance().AssetRegInfo is null)
            {
                return HostInteractionResult.NotReady(
                    "host.asset.selectionPreset.registry",
                    "Asset registry is not ready.",
                    new { reasonCode = "assetRegistryNotReady" });
            }

            var registryValidation = HostSelectionPresetArguments.ValidateRegistry(arguments);
            if (registryValidation is not null)
            {
                return HostInteractionResult.InvalidRequest(
                    "host.asset.selectionPreset.registry",
                    registryValidation.Message,
                    registryValidation);
            }
            // Unavailable presets are left out unless the caller passes includeUnavailable true.
            var includeUnavailable = GetOptionalBoolean(arguments, "includeUnavailable", false);
            var presets = DocWinData.GetAddAssetSelectionPresets(includeUnavailable)
                .Select(item => new
                {
                    presetId = item.PresetId,
                    displayName = item.DisplayName,
                    domain = item.Domain,
                    isAvailable = item.IsAvailable,
                    unavailableReason = item.UnavailableReason
                })
                .ToArray();
            var session = new HostInteractionSession
            {
                InteractionId = "arcgis.asset.selectionPreset.registry",
                CapabilityId = "host.asset.selectionPreset.registry",
                HostKind = HostKind,
                Elements = presets
                    .Select(item => new HostInteractionElement
                    {
                        ElementId = item.presetId,
                        DisplayName = item.displayName,
                        ElementType = "asset",
                        Mode = "view",
                        IsEnabled = item.isAvailable,
                        IsVisible = true,
                        Value = item
                    })
                    .ToArray()
            };

            return HostInteractionResult.Success(
                "host.asset.selectionPreset.registry",
                AdapterName,
                session,
                "Data Explorer selection presets were read from the active host.");
        }

        /// <summary>
        /// Validates target and options, optionally clears the selection, applies the preset
        /// through Data Explorer on the UI thread, waits for the resulting selection to settle, and
        /// can zoom to it; the session reports the settled count.
        /// </summary>
        private static HostInteractionResult ApplySelectionPreset(
            JsonElement arguments,
            CancellationToken cancellationToken)
        {
            var targetValidation = HostSelectionPresetArguments.ValidateTarget(arguments);
            if (targetValidation is not null)
            {
                return HostInteractionResult.InvalidRequest(
                    "host.asset.selectionPreset.apply",
                    targetValidation.Message,
                    targetValidation);
            }
            // "presetId" is read first and "id" is the fallback; if both are missing or not
            // strings, the empty string is passed on.
            var presetId = ReadRequiredString(arguments, "presetId");
            if (string.IsNullOrWhiteSpace(presetId))
            {
                presetId = ReadRequiredString(arguments, "id");
            }
            var docWinData = DocWinData.Instance;
            if (docWinData is null)
            {
                return HostInteractionResult.NotReady(
                    "host.asset.selectionPreset.apply",
                    "Data Explorer is not ready.",
                    new { reasonCode = "dataExplorerNotReady" });
            }
            var optionValidation = HostSelectionPresetArguments.ValidateOptions(arguments);
            if (optionValidation is not null)
            {
                return HostInteractionResult.InvalidRequest(
                    "host.asset.selectionPreset.apply",
                    optionValidation.Message,
                    optionValidation);
            }
            // A missing or blank mode is treated as "new".
            var mode = ReadRequiredString(arguments, "mode");
            if (string.IsNullOrWhiteSpace(mode))
            {
                mode = "new";
            }

            var regInfo = AssetService.GetInstance().AssetRegInfo;
            var replacesSelection = string.Equals(mode, "new", StringComparison.OrdinalIgnoreCase);
            // Baseline is the selection count across all asset types before applying, or 0 without
            // a registry; for example with 3 selected and mode "add", 3 is passed to the wait,
            // which returns once the count differs from 3.
            var baseline = regInfo is null ? 0 : CountCurrentSelection(regInfo, null);
            if (replacesSelection)
            {
                // In new mode the map selection is cleared here and the baseline reset to 0, so
                // the wait only needs to see any selected feature.
                ClearMapSelection();
                baseline = 0;
            }

            // A false return from Data Explorer is reported as an unavailable preset, not as a
            // not-ready host.
            if (!RunOnUiThread(
                    cancellationToken,
                    () => docWinData.ApplyAddAssetSelectionPreset(presetId, mode)))
            {
                return HostInteractionResult.InvalidRequest(
                    "host.asset.selectionPreset.apply",
                    $"Selection preset '{presetId}' is not available for the active project.");
            }

            if (regInfo is not null)
            {
                // Without a registry no count can be taken, so the wait is skipped and the session
                // reports the pre-apply baseline.
                baseline = WaitForSelectionPresetSelection(regInfo, null, baseline, replacesSelection);
            }
            var zoom = GetOptionalBoolean(arguments, "zoom", false);
            // Zoom is skipped when the settled selection is empty.
            if (zoom && baseline > 0)
            {
                ZoomToCurrentSelection();
            }
            // Highlighted is always 0 here; zoomed repeats the selected count only when zoom was
            // requested.
            var session = BuildSavedSourceSession(
                "host.asset.selectionPreset.apply",
                "selectionPreset",
                presetId,
                baseline,
                0,
                zoom ? baseline : 0);
            return HostInteractionResult.Success(
                "host.asset.selectionPreset.apply",
                AdapterName,
                session,
                $"Selection preset '{presetId}' was applied through Data Explorer.");
        }

        /// <summary>
        /// Reports not ready when there is no active map; otherwise returns a session with a fixed
        /// id and an empty current selection.
        /// </summary>
        private static HostInteractionResult ExecuteClearSelection()
        {
            if (!TryClearMapSelection())
            {
                return HostInteractionResult.NotReady(
                    "host.asset.clearSelection",
                    "Active ArcGIS map view is not ready.",
                    new { reasonCode = "activeMapViewNotReady" });
            }

            return HostInteractionResult.Success(
                "host.asset.clearSelection",
                AdapterName,
                BuildClearSelectionSession(),
                "Host map selection was cleared.");
        }

        /// <summary>
        /// Polls CountCurrentSelection until the preset's selection appears, returning early on
        /// change; after the timeout it returns whatever count it last read, so a slow preset can
        /// be reported with a stale number.
        /// </summary>
        private static int WaitForSelectionPresetSelection(
            AssetRegInfo regInfo,
            string? assetType,
            int initialSelectedCount,
            bool isNewMode)
        {
            var timeoutAt = DateTime.UtcNow.AddMilliseconds(SelectionPresetSettleTimeoutMilliseconds);
            var latestSelectedCount = CountCurrentSelection(regInfo, assetType);
            while (DateTime.UtcNow < timeoutAt)
            {
                // In new mode the selection was cleared beforehand, so the first positive count
                // means the preset landed; for example 0, 0, 12 returns 12 after about 200 ms.
                if (isNewMode)
                {
                    if (latestSelectedCount > 0)
                    {
                        return latestSelectedCount;
                    }
                }
                else if (latestSelectedCount != initialSelectedCount
                    || (initialSelectedCount == 0 && latestSelectedCount > 0))
                {
                    return latestSelectedCount;
                }

                Thread.Sleep(SelectionPresetPollMilliseconds);
                latestSelectedCount = CountCurrentSelection(regInfo, assetType);
            }

            return latestSelectedCount;
        }

        /// <summary>
        /// Runs the action through ArcGisUiDispatcher with the current WPF application's
        /// dispatcher, which is null when there is no current application.
        /// </summary>
        private static T RunOnUiThread<T>(CancellationToken cancellationToken, Func<T> action)
        {
            return ArcGisUiDispatcher.Invoke(
                System.Windows.Application.Current?.Dispatcher,
                cancellationToken,
                action);
        }

        /// <summary>
        /// Select goes to ExecuteMultiSelect; other commands resolve the features and then overlay
        /// them, flash each one, or zoom to their combined extent, leaving the map selection
        /// unchanged.
        /// </summary>
        private static HostInteractionResult ExecuteAssetCommand(
            string capabilityId,
            AssetRegInfo regInfo,
            IReadOnlyList<AssetTargetGroup> targetGroups,
            JsonElement overlayArguments)
        {
            if (string.Equals(capabilityId, "host.asset.select", StringComparison.Ordinal))
            {
                return ExecuteMultiSelect(capabilityId, regInfo, targetGroups);
            }

            var resolved = ResolveAssetTargets(capabilityId, regInfo, targetGroups);
            if (resolved.Result is not null)
            {
                return resolved.Result;
            }

            if (string.Equals(capabilityId, "host.asset.overlay", StringComparison.Ordinal))
            {
                return ExecuteAssetOverlay(resolved.Assets, resolved.Missing, SharedMapOverlayRequest.Parse(overlayArguments));
            }

            if (string.Equals(capabilityId, "host.asset.highlight", StringComparison.Ordinal))
            {
                // Each asset is flashed individually by layer and object ID, so nothing is
                // selected.
                FlashAssets(resolved.Assets);
            }
            else if (string.Equals(capabilityId, "host.asset.zoom", StringComparison.Ordinal)
                && !ZoomToAssets(resolved.Assets))
            {
                return NotReady(capabilityId, "The map zoom did not complete.", "zoomNotCompleted");
            }

            return HostInteractionResult.Success(
                capabilityId,
                AdapterName,
                BuildAssetSession(capabilityId, resolved.Assets, resolved.Missing),
                BuildAssetCommandMessage(resolved.Assets, resolved.Missing.Count));
        }

        /// <summary>
        /// Only successful results whose payload is a session with an asset-prefixed id are cached;
        /// everything else is ignored without error.
        /// </summary>
        private void RememberAssetSession(HostInteractionResult result)
        {
            if (!string.Equals(result.Outcome, "success", StringComparison.Ordinal)
                || result.Payload is not HostInteractionSession session
                || string.IsNullOrWhiteSpace(session.InteractionId)
                || !session.InteractionId.StartsWith(AssetInteractionIdPrefix, StringComparison.Ordinal))
            {
                return;
            }

            lock (_sessionGate)
            {
                // Re-storing an existing id replaces the session but keeps its original queue
                // position, so eviction follows first insertion, not last use.
                if (!_assetSessions.ContainsKey(session.InteractionId))
                {
                    _assetSessionOrder.Enqueue(session.InteractionId);
                }

                _assetSessions[session.InteractionId] = session;
                // With 256 ids cached, adding a 257th new id makes the count 257, so the oldest
                // queued id is removed and the count returns to 256.
                while (_assetSessions.Count > MaxRememberedAssetSessions && _assetSessionOrder.Count > 0)
                {
                    _assetSessions.Remove(_assetSessionOrder.Dequeue());
                }
            }
        }

        /// <summary>
        /// Lookup is under the same lock as writes so it never sees the dictionary mid-update.
        /// </summary>
        private bool TryGetAssetSession(string interactionId, out HostInteractionSession session)
        {
            lock (_sessionGate)
            {
                return _assetSessions.TryGetValue(interactionId, out session!);
            }
        }

        /// <summary>
        /// Applies a saved selection or saved query to the host selection, then overlays, flashes
        /// or zooms the resulting map selection, and reports the selected count filtered by the
        /// optional asset type.
        /// </summary>
        private static HostInteractionResult ExecuteSavedSourceCommand(
            string capabilityId,
            AssetRegInfo regInfo,
            string sourceKind,
            string sourceName,
            string assetType,
            JsonElement overlayArguments)
        {
            // A new saved-item service is created for each command.
            var service = new SavedAssetItemService();
            var select = string.Equals(sourceKind, "savedSelection", StringComparison.Ordinal)
                ? SelectSavedSelection(capabilityId, service, sourceName)
                : SelectSavedQuery(capabilityId, service, sourceName);
            if (select.Result is not null)
            {
                return select.Result;
            }

            if (string.Equals(capabilityId, "host.asset.overlay", StringComparison.Ordinal))
            {
                // The overlay takes every selected feature layer in the map, not only asset
                // layers, together with its selected object IDs.
                return ExecuteOverlay(
                    map => map.GetSelection().ToDictionary()
                        .Where(pair => pair.Key is FeatureLayer)
                        .Select(pair => new OverlayFeatureGroup(
                            (FeatureLayer)pair.Key,
                            pair.Value))
                        .ToArray(),
                    new { sourceKind, sourceName },
                    SharedMapOverlayRequest.Parse(overlayArguments));
            }

            if (string.Equals(capabilityId, "host.asset.highlight", StringComparison.Ordinal))
            {
                FlashCurrentSelection();
            }
            else if (string.Equals(capabilityId, "host.asset.zoom", StringComparison.Ordinal))
            {
                ZoomToCurrentSelection();
            }

            // Counted after the saved item was applied; an unresolvable or empty assetType counts
            // selected features across all asset types.
            var selectedCount = CountCurrentSelection(regInfo, assetType);
            var highlighted = string.Equals(capabilityId, "host.asset.highlight", StringComparison.Ordinal)
                ? selectedCount
                : 0;
            var zoomed = string.Equals(capabilityId, "host.asset.zoom", StringComparison.Ordinal)
                ? selectedCount
                : 0;

            return HostInteractionResult.Success(
                capabilityId,
                AdapterName,
                BuildSavedSourceSession(
                    capabilityId,
                    sourceKind,
                    sourceName,
                    selectedCount,
                    highlighted,
                    zoomed),
                $"{sourceKind} '{sourceName}' selected through the ArcGIS host.");
        }

        /// <summary>
        /// Resolves the saved selection by name and adds it to the host selection; a non-null
        /// Result in the returned record tells the caller to stop and return it.
        /// </summary>
        private static SavedSourceSelectionResult SelectSavedSelection(
            string capabilityId,
            SavedAssetItemService service,
            string sourceName)
        {
            // Invalid targets become InvalidRequest; unresolved or null values become NotReady
            // with reason savedSelectionNotReady.
            var resolved = service.ResolveSavedSelectionInfo(null, sourceName);
            if (resolved.InvalidRequest)
            {
                return new SavedSourceSelectionResult(
                    false,
                    HostInteractionResult.InvalidRequest(
                        capabilityId,
                        resolved.Message ?? "Invalid saved selection target."));
            }

            if (!resolved.IsSuccess || resolved.Value is null)
            {
                return new SavedSourceSelectionResult(
                    false,
                    HostInteractionResult.NotReady(
                        capabilityId,
                        resolved.Message ?? "Saved selection is not ready.",
                        new { reasonCode = "savedSelectionNotReady", sourceName }));
            }

            // Blocks until the selection is applied; false becomes NotReady with reason
            // savedSelectionApplyFailed.
            var selected = AssetModule.AssetModule
                .AddSelection(resolved.Value, true)
                .GetAwaiter()
                .GetResult();
            return new SavedSourceSelectionResult(
                selected,
                selected
                    ? null
                    : HostInteractionResult.NotReady(
                        capabilityId,
                        "Saved selection could not be applied to the active host selection.",
                        new { reasonCode = "savedSelectionApplyFailed", sourceName }));
        }

        /// <summary>
        /// Same flow as SelectSavedSelection, but resolves a saved query and runs it as a
        /// selection, with savedQuery reason codes.
        /// </summary>
        private static SavedSourceSelectionResult SelectSavedQuery(
            string capabilityId,
            SavedAssetItemService service,
            string sourceName)
        {
            var resolved = service.ResolveSavedQueryInfo(null, sourceName);
            if (resolved.InvalidRequest)
            {
                return new SavedSourceSelectionResult(
                    false,
                    HostInteractionResult.InvalidRequest(
                        capabilityId,
                        resolved.Message ?? "Invalid saved query target."));
            }

            if (!resolved.IsSuccess || resolved.Value is null)
            {
                return new SavedSourceSelectionResult(
                    false,
                    HostInteractionResult.NotReady(
                        capabilityId,
                        resolved.Message ?? "Saved query is not ready.",
                        new { reasonCode = "savedQueryNotReady", sourceName }));
            }

            var selected = AssetModule.AssetModule
                .RunSelection(resolved.Value, true)
                .GetAwaiter()
                .GetResult();
            return new SavedSourceSelectionResult(
                selected,
                selected
                    ? null
                    : HostInteractionResult.NotReady(
                        capabilityId,
                        "Saved query could not be applied to the active host selection.",
                        new { reasonCode = "savedQueryApplyFailed", sourceName }));
        }

        /// <summary>
        /// Flashes the whole current map selection; does nothing when there is no active view or
        /// map.
        /// </summary>
        private static void FlashCurrentSelection()
        {
            QueuedTask.Run(() =>
            {
                var mapView = MapView.Active;
                var selection = mapView?.Map?.GetSelection();
                if (selection is null)
                {
                    return;
                }

                mapView!.FlashFeature(selection);
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Zooms the active view to the selected features; a missing view is skipped silently.
        /// </summary>
        private static void ZoomToCurrentSelection()
        {
            QueuedTask.Run(() =>
            {
                MapView.Active?.ZoomToSelected();
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Sums selected object IDs over the layer of one asset type, or over every type from
        /// GetAssetTypes when assetType is blank or unknown; types with no layer in the map add
        /// nothing.
        /// </summary>
        private static int CountCurrentSelection(AssetRegInfo regInfo, string? assetType)
        {
            var assetTypes = new List<int>();
            if (!string.IsNullOrWhiteSpace(assetType))
            {
                var resolved = ResolveAssetType(regInfo, assetType);
                if (resolved >= 0)
                {
                    assetTypes.Add(resolved);
                }
            }

            if (assetTypes.Count == 0)
            {
                assetTypes.AddRange(GetAssetTypes(regInfo));
            }

            var count = 0;
            foreach (var candidateAssetType in assetTypes)
            {
                var layer = AssetModule.AssetModule.GetAssetLayer(candidateAssetType);
                if (layer is null)
                {
                    continue;
                }

                // Each layer's selection is read synchronously, one layer after another.
                var selected = LayerWrapper.GetSelectionObjectIDs(layer).GetAwaiter().GetResult();
                count += selected?.Count ?? 0;
            }

            return count;
        }

        /// <summary>
        /// Builds a session with a fresh asset-prefixed id whose single element reports the saved
        /// source and its selected, highlighted and zoomed counts.
        /// </summary>
        private static HostInteractionSession BuildSavedSourceSession(
            string capabilityId,
            string sourceKind,
            string sourceName,
            int selectedCount,
            int highlightedCount,
            int zoomedCount)
        {
            return new HostInteractionSession
            {
                InteractionId = $"{AssetInteractionIdPrefix}{Guid.NewGuid():N}",
                CapabilityId = capabilityId,
                HostKind = HostKind,
                Elements = new[]
                {
                    new HostInteractionElement
                    {
                        ElementId = "host.asset.target",
                        DisplayName = "Saved asset source",
                        ElementType = "asset",
                        Mode = "view",
                        Value = new
                        {
                            sourceKind,
                            sourceName,
                            selectedCount,
                            highlightedCount,
                            zoomedCount
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Yields the integer asset types 0 through 5 for a water registry and 0 through 10
        /// otherwise; CountCurrentSelection uses them when no single type applies.
        /// </summary>
        private static IEnumerable<int> GetAssetTypes(AssetRegInfo regInfo)
        {
            if (regInfo.IsWater())
            {
                for (var assetType = 0; assetType <= 5; assetType++)
                {
                    yield return assetType;
                }

                yield break;
            }

            for (var assetType = 0; assetType <= 10; assetType++)
            {
                yield return assetType;
            }
        }

        /// <summary>
        /// Reads project edit state on the ArcGIS worker thread, then the active view, the registry
        /// context and optionally the active type's selection, and returns them as five state
        /// elements in a session with the fixed host state id.
        /// </summary>
        private static HostInteractionResult ReadHostState(string capabilityId, JsonElement arguments)
        {
            // All fields are null when no project is open.
            var queued = QueuedTask.Run(() =>
            {
                var project = Project.Current;
                return new
                {
                    projectPath = project?.URI,
                    editingEnabled = project?.IsEditingEnabled,
                    hasUnsavedEdits = project?.HasEdits,
                    source = "ArcGIS.Desktop.Core.Project.Current.HasEdits"
                };
            }).GetAwaiter().GetResult();

            var regInfo = AssetService.GetInstance().AssetRegInfo;
            // The active view is read on the calling thread, while the project fields above come
            // from QueuedTask.
            var mapView = MapView.Active;
            var validation = HostReadArguments.Validate(capabilityId, arguments);
            if (validation is not null)
            {
                return HostInteractionResult.InvalidRequest(
                    capabilityId,
                    validation.Message,
                    validation);
            }
            // Selection is included unless includeSelection is explicitly false, and only when a
            // registry exists.
            var includeSelection = GetOptionalBoolean(arguments, "includeSelection", true);
            var selection = Array.Empty<object>();

            if (includeSelection && regInfo is not null)
            {
                selection = ReadSelection(regInfo);
            }
            return HostInteractionResult.Success(
                capabilityId,
                AdapterName,
                new HostInteractionSession
                {
                    InteractionId = HostStateInteractionId,
                    CapabilityId = capabilityId,
                    HostKind = HostKind,
                    Elements = new[]
                    {
                        new HostInteractionElement
                        {
                            ElementId = "host.editState",
                            DisplayName = "Project edit state",
                            ElementType = "state",
                            Mode = "view",
                            Value = queued
                        },
                        new HostInteractionElement
                        {
                            ElementId = "host.activeView",
                            DisplayName = "Active view",
                            ElementType = "state",
                            Mode = "view",
                            Value = new
                            {
                                exists = mapView is not null,
                                mapName = mapView?.Map?.Name
                            }
                        },
                        new HostInteractionElement
                        {
                            ElementId = "host.context",
                            DisplayName = "Host context",
                            ElementType = "state",
                            Mode = "view",
                            Value = BuildHostContext(regInfo)
                        },
                        new HostInteractionElement
                        {
                            ElementId = "host.currentSelection",
                            DisplayName = "Current selection",
                            ElementType = "state",
                            Mode = "view",
                            Value = selection
                        },
                        new HostInteractionElement
                        {
                            ElementId = "host.paneState",
                            DisplayName = "Pane state",
                            ElementType = "state",
                            Mode = "view",
                            Value = new
                            {
                                reasonCode = "paneStateNotReady",
                                message = "Pane state needs feature-local semantic UI adapters before it can be reported reliably."
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Without a registry a not-ready reason is returned; otherwise utility, scenario, active
        /// type and type name, with a blank scenario reported as "Base" and a negative type
        /// reported with an empty name.
        /// </summary>
        private static object BuildHostContext(AssetRegInfo? regInfo)
        {
            if (regInfo is null)
            {
                return new { reasonCode = "assetRegistryNotReady", message = "Asset registry is not ready." };
            }

            var assetType = regInfo.GetActiveAssetType();
            var assetTypeName = assetType >= 0 ? regInfo.GetAssetTypeName(assetType) : string.Empty;
            var scenario = string.IsNullOrWhiteSpace(regInfo.ActiveScenario) ? "Base" : regInfo.ActiveScenario;

            return new
            {
                utility = regInfo.IsWater() ? "water" : "sewer",
                scenario,
                assetType,
                assetTypeName
            };
        }

        /// <summary>
        /// Reports only the active asset type's selected IDs; a negative active type or an empty
        /// selection gives an empty array.
        /// </summary>
        private static object[] ReadSelection(AssetRegInfo regInfo)
        {
            var assetType = regInfo.GetActiveAssetType();
            if (assetType < 0)
            {
                return Array.Empty<object>();
            }

            var ids = GISTools.GetSelectedAssetIDSet(assetType).GetAwaiter().GetResult();
            if (ids is null || ids.Count == 0)
            {
                return Array.Empty<object>();
            }

            var assetTypeName = regInfo.GetAssetTypeName(assetType);
            // Ordinal sorting keeps the reported selection in a stable order across reads.
            return ids.OrderBy(id => id, StringComparer.Ordinal)
                .Select(id => (object)new
                {
                    assetType = assetTypeName,
                    assetId = id
                })
                .ToArray();
        }

        /// <summary>
        /// Unlike the query path, the map selection is not cleared first, so layers not named in
        /// the request keep their current selection.
        /// </summary>
        private static HostInteractionResult ExecuteMultiSelect(
            string capabilityId,
            AssetRegInfo regInfo,
            IReadOnlyList<AssetTargetGroup> targetGroups)
        {
            var resolved = ResolveAssetTargets(capabilityId, regInfo, targetGroups);
            if (resolved.Result is not null)
            {
                return resolved.Result;
            }

            ApplySelection(resolved.Assets);

            return HostInteractionResult.Success(
                capabilityId,
                AdapterName,
                BuildAssetSession(capabilityId, resolved.Assets, resolved.Missing),
                BuildAssetCommandMessage(resolved.Assets, resolved.Missing.Count));
        }

        /// <summary>
        /// Layer and object IDs to draw; ExecuteOverlay checks that the layer is still in the
        /// active map before searching it.
        /// </summary>
        private sealed record OverlayFeatureGroup(
            FeatureLayer Layer,
            IReadOnlyList<long> ObjectIds);

        /// <summary>
        /// AssetType is -1 and ResolvedAssetTypeName empty until OpenStartedHostOperation resolves
        /// them; IsQueryTarget selects selection-list resolution.
        /// </summary>
        private sealed record AssetTargetGroup(
            string AssetTypeName,
            int AssetType,
            string ResolvedAssetTypeName,
            IReadOnlyList<string> AssetIds,
            bool IsQueryTarget = false);

        /// <summary>
        /// Extent comes from the feature's shape for explicit targets and is null for query
        /// targets.
        /// </summary>
        private sealed record ResolvedAssetTarget(
            int AssetType,
            string AssetTypeName,
            string AssetId,
            long ObjectId,
            Envelope Extent,
            FeatureLayer Layer);

        /// <summary>
        /// A non-null Result means resolution failed and the caller must return it; otherwise
        /// Assets holds at least one target.
        /// </summary>
        private sealed record AssetResolution(
            IReadOnlyList<ResolvedAssetTarget> Assets,
            IReadOnlyList<object> Missing,
            HostInteractionResult? Result);

        /// <summary>
        /// Result is null only when Selected is true.
        /// </summary>
        private sealed record SavedSourceSelectionResult(
            bool Selected,
            HostInteractionResult? Result);

        /// <summary>
        /// Resolves each group's IDs to features in its asset layer, collecting found targets and
        /// missing entries; a group whose layer or ID field is unavailable fails the whole request,
        /// and finding nothing at all is reported as not found.
        /// </summary>
        private static AssetResolution ResolveAssetTargets(
            string capabilityId,
            AssetRegInfo regInfo,
            IReadOnlyList<AssetTargetGroup> targetGroups)
        {
            var assets = new List<ResolvedAssetTarget>();
            var missing = new List<object>();

            foreach (var targetGroup in targetGroups)
            {
                var layer = AssetModule.AssetModule.GetAssetLayer(targetGroup.AssetType);
                if (layer is null)
                {
                    // An early return discards targets already resolved for earlier groups.
                    return new AssetResolution(
                        Array.Empty<ResolvedAssetTarget>(),
                        Array.Empty<object>(),
                        HostInteractionResult.NotReady(
                            capabilityId,
                            "Asset layer is not available in the active host map.",
                            new
                            {
                                reasonCode = "assetLayerNotReady",
                                assetType = targetGroup.ResolvedAssetTypeName
                            }));
                }

                var layerMapping = regInfo.LayerMappingInfo(targetGroup.AssetType);
                if (layerMapping is null || string.IsNullOrWhiteSpace(layerMapping.IDField))
                {
                    return new AssetResolution(
                        Array.Empty<ResolvedAssetTarget>(),
                        Array.Empty<object>(),
                        HostInteractionResult.NotReady(
                            capabilityId,
                            "Asset ID field is not available for the active asset type.",
                            new
                            {
                                reasonCode = "assetIdFieldNotReady",
                                assetType = targetGroup.ResolvedAssetTypeName
                            }));
                }

                // The layer name is read on the ArcGIS worker thread and only used to label
                // missing entries.
                var layerName = QueuedTask.Run(() => layer.Name).GetAwaiter().GetResult();
                if (targetGroup.IsQueryTarget)
                {
                    ResolveAssetTargetsFromSelectionList(
                        targetGroup,
                        layer,
                        layerName,
                        layerMapping.IDField,
                        assets,
                        missing);
                    continue;
                }

                foreach (var assetId in targetGroup.AssetIds)
                {
                    // One synchronous lookup per ID, so time grows with the number of requested
                    // IDs.
                    var feature = LayerWrapper.GetFeatureByID(layer, layerMapping.IDField, assetId)
                        .GetAwaiter()
                        .GetResult();
                    if (feature is null)
                    {
                        missing.Add(new
                        {
                            assetType = targetGroup.ResolvedAssetTypeName,
                            assetId,
                            layerName,
                            idField = layerMapping.IDField
                        });
                        continue;
                    }

                    // Object ID and extent are each read in a separate QueuedTask call; a feature
                    // without a shape gets a null extent.
                    var objectId = QueuedTask.Run(() => feature.GetObjectID()).GetAwaiter().GetResult();
                    var extent = QueuedTask.Run(() => feature.GetShape()?.Extent).GetAwaiter().GetResult();

                    assets.Add(new ResolvedAssetTarget(
                        targetGroup.AssetType,
                        targetGroup.ResolvedAssetTypeName,
                        assetId,
                        objectId,
                        extent,
                        layer));
                }
            }

            // Some missing IDs still give success; only an empty result set is not ready, and it
            // carries the full missing list.
            if (assets.Count == 0)
            {
                return new AssetResolution(
                    assets,
                    missing,
                    HostInteractionResult.NotReady(
                        capabilityId,
                        "No requested assets were found in the active host map.",
                        new { reasonCode = "assetNotFound", missing }));
            }

            return new AssetResolution(assets, missing, null);
        }

        /// <summary>
        /// Matches requested IDs against the layer's asset selection list instead of querying each
        /// feature, matching ignoring case.
        /// </summary>
        private static void ResolveAssetTargetsFromSelectionList(
            AssetTargetGroup targetGroup,
            FeatureLayer layer,
            string layerName,
            string idField,
            List<ResolvedAssetTarget> assets,
            List<object> missing)
        {
            // De-duplicates ignoring case, keeping the first spelling; for example "A1" then "a1"
            // leaves only "A1".
            var requestedIdToken = targetGroup.AssetIds
                .Where(assetId => !string.IsNullOrWhiteSpace(assetId))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToDictionary(assetId => assetId, assetId => assetId, StringComparer.OrdinalIgnoreCase);
            var selectionRows = LayerWrapper.GetAssetSelectionList(
                    layer,
                    idField,
                    true)
                .GetAwaiter()
                .GetResult();
            // Rows whose ID differs only in case are merged, and the first row's object ID wins;
            // for example rows (42, "a1") and (57, "A1") map "A1" to 42.
            var selectionListLookup = selectionRows
                .Where(row => !string.IsNullOrWhiteSpace(row.Item2))
                .GroupBy(row => row.Item2, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    group => group.Key,
                    group => group.First().Item1,
                    StringComparer.OrdinalIgnoreCase);

            foreach (var requestedId in requestedIdToken.Keys)
            {
                if (!selectionListLookup.TryGetValue(requestedId, out var objectId))
                {
                    missing.Add(new
                    {
                        assetType = targetGroup.ResolvedAssetTypeName,
                        assetId = requestedId,
                        layerName,
                        idField
                    });
                    continue;
                }

                // No extent is available from the selection list, so zoom for query targets relies
                // on the map selection.
                assets.Add(new ResolvedAssetTarget(
                    targetGroup.AssetType,
                    targetGroup.ResolvedAssetTypeName,
                    requestedId,
                    objectId,
                    null,
                    layer));
            }
        }

        private static void ApplySelection(IReadOnlyList<ResolvedAssetTarget> assets)
        {
            // Groups are per asset type, and each type maps to one layer. Each layer's selection
            // is replaced, so every requested layer ends up holding exactly its requested IDs.
            foreach (var group in assets.GroupBy(asset => asset.AssetType))
            {
                var layer = group.First().Layer;
                // Duplicate object IDs within a type are removed before the selection call.
                var objectIds = group.Select(asset => asset.ObjectId).Distinct().ToList();
                LayerWrapper.Select(layer, objectIds, SelectionCombinationMethod.New)
                    .GetAwaiter()
                    .GetResult();
            }
        }

        /// <summary>
        /// Wraps TryClearMapSelection for callers that ignore whether an active map existed.
        /// </summary>
        private static void ClearMapSelection()
        {
            TryClearMapSelection();
        }

        /// <summary>
        /// Returns false when there is no active map, otherwise clears the map selection on the
        /// ArcGIS worker thread and returns true.
        /// </summary>
        private static bool TryClearMapSelection()
        {
            return QueuedTask.Run(() =>
            {
                var map = MapView.Active?.Map;
                if (map is null)
                {
                    return false;
                }

                map.ClearSelection();
                return true;
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Groups resolved targets by layer into distinct object IDs and reports requested,
        /// resolved and missing counts plus per-asset details as the overlay target.
        /// </summary>
        private static HostInteractionResult ExecuteAssetOverlay(
            IReadOnlyList<ResolvedAssetTarget> assets,
            IReadOnlyList<object> missing,
            SharedMapOverlayRequest drawing)
        {
            return ExecuteOverlay(
                _ => assets.GroupBy(asset => asset.Layer)
                    .Select(group => new OverlayFeatureGroup(
                        group.Key,
                        group.Select(asset => asset.ObjectId).Distinct().ToList()))
                    .ToArray(),
                new
                {
                    requestedCount = assets.Count + missing.Count,
                    resolvedCount = assets.Count,
                    missingCount = missing.Count,
                    assets = assets.Select(asset => new
                    {
                        assetType = asset.AssetTypeName,
                        assetId = asset.AssetId,
                        objectId = asset.ObjectId
                    }).ToArray(),
                    missing
                },
                drawing);
        }

        /// <summary>
        /// Captures the active view on the UI thread, then on the ArcGIS worker thread checks it is
        /// still active, fetches each group's feature geometries, prepares shared graphics and
        /// draws them, replacing or appending.
        /// </summary>
        private static HostInteractionResult ExecuteOverlay(
            Func<Map, IReadOnlyList<OverlayFeatureGroup>> getFeatureGroups,
            object target,
            SharedMapOverlayRequest drawing)
        {
            var mapView = RunOnUiThread(CancellationToken.None, () => MapView.Active);
            if (mapView is null)
            {
                return NotReady("host.asset.overlay", "Active ArcGIS map view is not ready.", "activeMapViewNotReady");
            }

            return QueuedTask.Run(() =>
            {
                // Returns not ready if the active view changed between the UI-thread capture and
                // this queued work.
                if (!ReferenceEquals(mapView, MapView.Active))
                {
                    return NotReady("host.asset.overlay", "Active ArcGIS map view changed before drawing.", "activeMapViewChanged");
                }

                var map = mapView.Map;
                var layers = map.GetLayersAsFlattenedList();
                var overlayGeometries = new List<Geometry>();
                var resolvedCount = 0;
                foreach (var group in getFeatureGroups(map!))
                {
                    // A layer removed from the map fails the whole overlay before anything is
                    // drawn.
                    if (!layers.Contains(group.Layer))
                    {
                        return NotReady(
                            "host.asset.overlay",
                            "Asset layer is no longer in the active map.",
                            "assetLayerNotReady");
                    }
                    if (group.ObjectIds.Count == 0)
                    {
                        continue;
                    }

                    resolvedCount += group.ObjectIds.Count;
                    var layer = group.Layer;
                    // Features are fetched by object ID; features without a shape or with an empty
                    // shape add no geometry.
                    var queryFilter = new QueryFilter { ObjectIDs = group.ObjectIds };
                    using var cursor = layer.Search(queryFilter);
                    while (cursor.MoveNext())
                    {
                        using var feature = cursor.Current as Feature;
                        var geometry = feature?.GetShape();
                        if (geometry is not null && !geometry.IsEmpty)
                        {
                            overlayGeometries.Add(geometry);
                        }
                    }
                }

                // A drawing-only overlay may proceed with no asset geometry; without a drawing
                // there is nothing to show.
                if (overlayGeometries.Count == 0 && !drawing.HasDrawing)
                {
                    return NotReady(
                        "host.asset.overlay",
                        "No drawable asset geometry was found.",
                        "assetGeometryNotReady");
                }

                IReadOnlyList<CIMGraphic> graphics;
                try
                {
                    graphics = SharedMapGraphics.Prepare(
                        overlayGeometries,
                        drawing,
                        map.SpatialReference);
                    // Append mode validates the existing shared graphics on the map, and
                    // ArgumentException from preparation or that check becomes an invalid request.
                    if (drawing.Append)
                    {
                        SharedMapGraphics.ValidateAppend(map);
                    }
                }
                catch (ArgumentException ex)
                {
                    return HostInteractionResult.InvalidRequest("host.asset.overlay", ex.Message);
                }

                // Draws the prepared graphics on the captured view; the returned count is reported
                // as drawingCount next to preparedCount.
                var graphicCount = AssetModule.AssetModule.DrawGraphics(
                    mapView,
                    graphics,
                    drawing.Append);

                // missingGeometryCount is requested object IDs minus found geometries; for example
                // 5 IDs with 4 drawable shapes gives 1.
                return HostInteractionResult.Success(
                    "host.asset.overlay",
                    AdapterName,
                    BuildOverlaySession("host.asset.overlay", new
                    {
                        drawingCount = graphicCount,
                        preparedCount = graphics.Count,
                        mode = drawing.Append ? "append" : "replace",
                        overlaySource = "shared native graphics snapshot",
                        missingGeometryCount = resolvedCount - overlayGeometries.Count,
                        graphicsOwner = "shared",
                        target
                    }),
                    $"Created {graphics.Count} temporary overlay(s); shared AquaTwin map graphics {(drawing.Append ? "appended" : "replaced")}.");
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Builds a session with a fresh asset-prefixed id and one graphics-result element holding
        /// the given value.
        /// </summary>
        private static HostInteractionSession BuildOverlaySession(string capabilityId, object value)
        {
            return new HostInteractionSession
            {
                InteractionId = $"{AssetInteractionIdPrefix}{Guid.NewGuid():N}",
                CapabilityId = capabilityId,
                HostKind = HostKind,
                Elements = new[]
                {
                    new HostInteractionElement
                    {
                        ElementId = "host.map.graphics.result",
                        DisplayName = "Shared map graphics command result",
                        ElementType = "state",
                        Mode = "view",
                        Value = value
                    }
                }
            };
        }

        /// <summary>
        /// Flashes each asset in turn on one queued task; with no active view nothing is flashed.
        /// </summary>
        private static void FlashAssets(IReadOnlyList<ResolvedAssetTarget> assets)
        {
            QueuedTask.Run(() =>
            {
                foreach (var asset in assets)
                {
                    MapView.Active?.FlashFeature(asset.Layer, asset.ObjectId);
                }
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Zooms to the union of known extents; with none it reports success unless notebook
        /// invocation requires completion, in which case it returns false.
        /// </summary>
        private static bool ZoomToAssets(IReadOnlyList<ResolvedAssetTarget> assets)
        {
            var extents = assets.Select(asset => asset.Extent).Where(extent => extent is not null && !extent.IsEmpty).ToList();
            if (extents.Count == 0)
            {
                return !NotebookDirectInvocation.RequiresCompletion;
            }

            // Takes the extreme corners of all extents; for example (0,0)-(10,10) and
            // (5,-2)-(20,8) give (0,-2)-(20,10), in the first extent's spatial reference.
            var combined = ArcGIS.Core.Geometry.EnvelopeBuilderEx.CreateEnvelope(
                extents.Min(extent => extent.XMin),
                extents.Min(extent => extent.YMin),
                extents.Max(extent => extent.XMax),
                extents.Max(extent => extent.YMax),
                extents[0].SpatialReference);
            // With completion required, the zoom runs on the worker thread with the envelope grown
            // by 0.2 of its width and height passed as absolute amounts, and the map view's zoom
            // result is returned.
            if (NotebookDirectInvocation.RequiresCompletion)
            {
                return QueuedTask.Run(() =>
                {
                    var mapView = MapView.Active;
                    return mapView is not null && mapView.ZoomTo(
                        combined.Expand(combined.Width * 0.2, combined.Height * 0.2, false));
                }).GetAwaiter().GetResult();
            }

            // Otherwise the zoom is delegated to the asset module and reported as done without
            // waiting for a result.
            AssetModule.AssetModule.ZoomTo(combined);
            return true;
        }

        /// <summary>
        /// Builds a session with a fresh asset-prefixed id whose single element describes the
        /// resolved and missing targets.
        /// </summary>
        private static HostInteractionSession BuildAssetSession(
            string capabilityId,
            IReadOnlyList<ResolvedAssetTarget> assets,
            IReadOnlyList<object> missing)
        {
            return new HostInteractionSession
            {
                InteractionId = $"{AssetInteractionIdPrefix}{Guid.NewGuid():N}",
                CapabilityId = capabilityId,
                HostKind = HostKind,
                Elements = new[]
                {
                    new HostInteractionElement
                    {
                        ElementId = "host.asset.target",
                        DisplayName = assets.Count == 1 && missing.Count == 0 ? "Asset target" : "Asset targets",
                        ElementType = "asset",
                        Mode = "view",
                        Value = BuildAssetTargetValue(capabilityId, assets, missing)
                    }
                }
            };
        }

        /// <summary>
        /// The fixed id means every clear overwrites one cache entry, and its element always
        /// reports an empty selection.
        /// </summary>
        private static HostInteractionSession BuildClearSelectionSession()
        {
            return new HostInteractionSession
            {
                InteractionId = "arcgis.asset.clearSelection",
                CapabilityId = "host.asset.clearSelection",
                HostKind = HostKind,
                Elements = new[]
                {
                    new HostInteractionElement
                    {
                        ElementId = "host.currentSelection",
                        DisplayName = "Current selection",
                        ElementType = "state",
                        Mode = "view",
                        Value = Array.Empty<object>()
                    }
                }
            };
        }

        /// <summary>
        /// Only the count matching the capability is filled; for example a highlight of 3 found and
        /// 1 missing gives requested 4, highlighted 3, selected 0 and zoomed 0.
        /// </summary>
        private static object BuildAssetTargetValue(
            string capabilityId,
            IReadOnlyList<ResolvedAssetTarget> assets,
            IReadOnlyList<object> missing)
        {
            var requestedCount = assets.Count + missing.Count;
            var selectedCount = string.Equals(capabilityId, "host.asset.select", StringComparison.Ordinal)
                ? assets.Count
                : 0;
            var highlightedCount = string.Equals(capabilityId, "host.asset.highlight", StringComparison.Ordinal)
                ? assets.Count
                : 0;
            var zoomedCount = string.Equals(capabilityId, "host.asset.zoom", StringComparison.Ordinal)
                ? assets.Count
                : 0;

            // One found target and nothing missing gives a flat shape with the asset's own fields;
            // any other mix gives the list shape with target, found and not-found counts.
            if (assets.Count == 1 && missing.Count == 0)
            {
                var asset = assets[0];
                return new
                {
                    assetType = asset.AssetTypeName,
                    assetId = asset.AssetId,
                    objectId = asset.ObjectId,
                    requestedCount,
                    resolvedCount = assets.Count,
                    missingCount = missing.Count,
                    selectedCount,
                    highlightedCount,
                    zoomedCount
                };
            }

            return new
            {
                targetCount = assets.Count + missing.Count,
                foundCount = assets.Count,
                notFoundCount = missing.Count,
                requestedCount,
                resolvedCount = assets.Count,
                missingCount = missing.Count,
                selectedCount,
                highlightedCount,
                zoomedCount,
                assets = assets.Select(asset => new
                {
                    assetType = asset.AssetTypeName,
                    assetId = asset.AssetId,
                    objectId = asset.ObjectId
                }).ToArray(),
                missing
            };
        }

        /// <summary>
        /// Names the single asset when exactly one was handled with no failures; for example 3
        /// handled and 1 failed reads "3 asset target(s) handled through the ArcGIS host; 1
        /// target(s) were not found."
        /// </summary>
        private static string BuildAssetCommandMessage(IReadOnlyList<ResolvedAssetTarget> assets, int failed)
        {
            if (assets.Count == 1 && failed == 0)
            {
                var asset = assets[0];
                return $"{asset.AssetTypeName} '{asset.AssetId}' handled through the ArcGIS host.";
            }

            return failed == 0
                ? $"{assets.Count} asset target(s) handled through the ArcGIS host."
                : $"{assets.Count} asset target(s) handled through the ArcGIS host; {failed} target(s) were not found.";
        }

        /// <summary>
        /// Adds matched, selected and missing counts from the query, plus the partial and truncated
        /// flags when either is set.
        /// </summary>
        private static string BuildAssetQueryCommandMessage(
            IReadOnlyList<ResolvedAssetTarget> assets,
            int failed,
            int matchedCount,
            bool partial,
            bool truncated)
        {
            var queryMetadata = partial || truncated
                ? $" from asset query (matched {matchedCount}, selected {assets.Count}, missing {failed}, partial={partial}, truncated={truncated})"
                : $" from asset query (matched {matchedCount}, selected {assets.Count}, missing {failed})";
            if (failed == 0)
            {
                return $"{assets.Count} asset query target(s) handled through the ArcGIS host{queryMetadata}.";
            }

            return $"{assets.Count} asset query target(s) handled through the ArcGIS host{queryMetadata}; {failed} target(s) were not found.";
        }

        /// <summary>
        /// Accepts either an assets array of typed ID groups or a single assetType and assetId
        /// pair; the array wins when both are given.
        /// </summary>
        private static bool TryReadAssetTargets(
            JsonElement arguments,
            out IReadOnlyList<AssetTargetGroup> targetGroups,
            out string error)
        {
            targetGroups = Array.Empty<AssetTargetGroup>();
            error = string.Empty;

            if (arguments.ValueKind != JsonValueKind.Object)
            {
                error = "arguments must be an object.";
                return false;
            }

            if (arguments.TryGetProperty("assets", out var assetsElement))
            {
                return TryReadAssetGroups(assetsElement, out targetGroups, out error);
            }

            var assetType = ReadRequiredString(arguments, "assetType");
            var assetId = ReadRequiredString(arguments, "assetId");
            if (string.IsNullOrWhiteSpace(assetType))
            {
                error = "assetType is required.";
                return false;
            }

            if (string.IsNullOrWhiteSpace(assetId))
            {
                error = "assetId is required.";
                return false;
            }

            if (!IsValidAssetId(assetId))
            {
                error = "assetId contains unsupported characters.";
                return false;
            }

            // A single target becomes one unresolved group with AssetType -1.
            targetGroups = new[]
            {
                new AssetTargetGroup(assetType, -1, string.Empty, new[] { assetId })
            };
            return true;
        }

        /// <summary>
        /// Reads a saved source from the target object, or from the top-level arguments when there
        /// is no target but a sourceKind is present; returns false with an empty error when neither
        /// applies.
        /// </summary>
        private static bool TryReadSavedSourceTarget(
            JsonElement arguments,
            out string sourceKind,
            out string sourceName,
            out string? assetType,
            out string error)
        {
            sourceKind = string.Empty;
            sourceName = string.Empty;
            assetType = null;
            error = string.Empty;

            if (arguments.ValueKind != JsonValueKind.Object)
            {
                return false;
            }

            var target = arguments;
            if (arguments.TryGetProperty("target", out var targetElement))
            {
                if (targetElement.ValueKind != JsonValueKind.Object)
                {
                    error = "target must be an object.";
                    return false;
                }

                target = targetElement;
            }
            else if (!arguments.TryGetProperty("sourceKind", out _))
            {
                return false;
            }

            sourceKind = ReadRequiredString(target, "sourceKind");
            sourceName = ReadRequiredString(target, "sourceName");
            // assetType is optional and only filters the reported selection count; a missing value
            // becomes the empty string.
            assetType = ReadRequiredString(target, "assetType");

            if (string.IsNullOrWhiteSpace(sourceKind))
            {
                error = "sourceKind is required for saved asset source targets.";
                return false;
            }

            if (!string.Equals(sourceKind, "savedSelection", StringComparison.Ordinal)
                && !string.Equals(sourceKind, "savedQuery", StringComparison.Ordinal))
            {
                error = "sourceKind must be 'savedSelection' or 'savedQuery'.";
                return false;
            }

            if (string.IsNullOrWhiteSpace(sourceName))
            {
                error = "sourceName is required for saved asset source targets.";
                return false;
            }

            // Names with invalid file name characters or directory separators are rejected, so
            // only plain saved item names get through.
            if (sourceName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                || sourceName.Contains(Path.DirectorySeparatorChar)
                || sourceName.Contains(Path.AltDirectorySeparatorChar))
            {
                error = "sourceName must be a saved item name, not a path.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Recognises only a target object whose sourceKind is exactly "assetQuery"; any other
        /// target returns false with an empty error so the saved-source reader can try it.
        /// </summary>
        private static bool TryReadAssetQueryTarget(
            JsonElement arguments,
            out JsonElement query,
            out string error)
        {
            query = default;
            error = string.Empty;

            if (arguments.ValueKind != JsonValueKind.Object)
            {
                return false;
            }

            if (!arguments.TryGetProperty("target", out var target))
            {
                return false;
            }

            if (target.ValueKind != JsonValueKind.Object)
            {
                error = "target must be an object.";
                return false;
            }

            var sourceKind = ReadRequiredString(target, "sourceKind");
            if (!string.Equals(sourceKind, "assetQuery", StringComparison.Ordinal))
            {
                return false;
            }

            if (!target.TryGetProperty("query", out query))
            {
                error = "target.query is required for assetQuery targets.";
                return false;
            }

            if (query.ValueKind != JsonValueKind.Object)
            {
                error = "target.query must be a JSON object.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each item needs a non-empty assetType and a non-empty array of valid string IDs; the
        /// first bad item rejects the whole list with its error.
        /// </summary>
        private static bool TryReadAssetGroups(
            JsonElement assetsElement,
            out IReadOnlyList<AssetTargetGroup> targetGroups,
            out string error)
        {
            targetGroups = Array.Empty<AssetTargetGroup>();
            error = string.Empty;

            if (assetsElement.ValueKind != JsonValueKind.Array)
            {
                error = "assets must be an array.";
                return false;
            }

            var groups = new List<AssetTargetGroup>();
            var totalAssetIds = 0;
            foreach (var item in assetsElement.EnumerateArray())
            {
                if (item.ValueKind != JsonValueKind.Object)
                {
                    error = "Each assets item must be an object.";
                    return false;
                }

                var assetType = ReadRequiredString(item, "assetType");
                if (string.IsNullOrWhiteSpace(assetType))
                {
                    error = "assetType is required for each assets item.";
                    return false;
                }

                if (!item.TryGetProperty("assetIds", out var idsElement)
                    || idsElement.ValueKind != JsonValueKind.Array)
                {
                    error = "assetIds must be an array for each assets item.";
                    return false;
                }

                var ids = new List<string>();
                foreach (var idElement in idsElement.EnumerateArray())
                {
                    if (idElement.ValueKind != JsonValueKind.String)
                    {
                        error = "assetIds must contain strings.";
                        return false;
                    }

                    var assetId = idElement.GetString() ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(assetId))
                    {
                        error = "assetIds cannot contain empty values.";
                        return false;
                    }
                    if (!IsValidAssetId(assetId))
                    {
                        error = "assetIds contains unsupported characters.";
                        return false;
                    }

                    ids.Add(assetId);
                }

                if (ids.Count == 0)
                {
                    error = "assetIds must contain at least one value.";
                    return false;
                }

                totalAssetIds += ids.Count;
                // The running total is checked after each item; for example two items of 300 IDs
                // fail on the second with 600 > 500.
                if (totalAssetIds > MaxAssetTargets)
                {
                    error = $"assets cannot contain more than {MaxAssetTargets} total asset IDs.";
                    return false;
                }

                // IDs are de-duplicated within each group using ordinal comparison, so "A1" and
                // "a1" both stay.
                groups.Add(new AssetTargetGroup(assetType, -1, string.Empty, ids.Distinct(StringComparer.Ordinal).ToArray()));
            }

            if (groups.Count == 0)
            {
                error = "assets must contain at least one item.";
                return false;
            }

            targetGroups = groups;
            return true;
        }

        /// <summary>
        /// IDs longer than MaxAssetIdLength or containing a single quote are rejected.
        /// </summary>
        private static bool IsValidAssetId(string assetId)
        {
            return assetId.Length <= MaxAssetIdLength && !assetId.Contains("'");
        }

        /// <summary>
        /// Returns the empty string when the property is missing or not a JSON string, so callers
        /// test with IsNullOrWhiteSpace instead of catching.
        /// </summary>
        private static string ReadRequiredString(JsonElement arguments, string propertyName)
        {
            return arguments.TryGetProperty(propertyName, out var value) && value.ValueKind == JsonValueKind.String
                ? value.GetString() ?? string.Empty
                : string.Empty;
        }

        /// <summary>
        /// Checks for an object first, so default or non-object arguments return the fallback;
        /// non-boolean values also return the fallback.
        /// </summary>
        private static bool GetOptionalBoolean(JsonElement arguments, string propertyName, bool fallback)
        {
            return arguments.ValueKind == JsonValueKind.Object
                && arguments.TryGetProperty(propertyName, out var value)
                && (value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False)
                ? value.GetBoolean()
                : fallback;
        }

        /// <summary>
        /// Tries the registry's own name lookup, then the water or sewer enum member names ignoring
        /// case, then the special name "pipe"; -1 means unknown and callers reject it.
        /// </summary>
        private static int ResolveAssetType(AssetRegInfo regInfo, string assetType)
        {
            var resolved = regInfo.GetAssetType(assetType);
            if (resolved >= 0)
            {
                return resolved;
            }

            if (regInfo.IsWater())
            {
                foreach (WaterAssetType item in Enum.GetValues(typeof(WaterAssetType)))
                {
                    if (string.Equals(item.ToString(), assetType, StringComparison.OrdinalIgnoreCase))
                    {
                        return (int)item;
                    }
                }
            }
            else
            {
                foreach (SewerAssetType item in Enum.GetValues(typeof(SewerAssetType)))
                {
                    if (string.Equals(item.ToString(), assetType, StringComparison.OrdinalIgnoreCase))
                    {
                        return (int)item;
                    }
                }
            }

            return string.Equals(assetType, "pipe", StringComparison.OrdinalIgnoreCase)
                ? regInfo.GetPipeAssetType()
                : -1;
        }

        /// <summary>
        /// Shorthand for a not-ready result whose payload carries only the reason code.
        /// </summary>
        private static HostInteractionResult NotReady(string capabilityId, string message, string reasonCode)
        {
            return HostInteractionResult.NotReady(capabilityId, message, new { reasonCode });
        }
    }
}
