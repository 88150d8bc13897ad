/*
 * Serves validated reads against one run: static geometry, per-timestep frames, property request
 * checks and the property catalog. Every method works from the asset tables and metadata prepared
 * at construction and compares each request's run identity with them. A request that breaks the
 * contract raises MapDisplayRequestException. Frames go through ValidateFrameRequest and then
 * BuildFrame. BuildFrameSelective reuses BuildFrame with a per-layer reader that mixes static
 * fields, column reads and a snapshot fallback.
 */
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.AquaView;

internal sealed partial class AquaViewMapDisplayReadEngine
{
    /// <summary>
    /// Validates the request against the run metadata first. It then emits one geometry object per
    /// asset, in _assets order, with endpoints, composed coordinates and sorted neighbour keys.
    /// </summary>
    internal AquaViewMapDisplayStaticGeometryV1 BuildGeometry(AquaViewMapDisplayRunRequestV1 request)
    {
        var geometryError = AquaViewMapDisplayContractValidator.ValidateRunRequest(request, _metadata);
        if (geometryError is not null) throw new MapDisplayRequestException(geometryError);

        // Derive symmetric two-way adjacency from each asset's from/to endpoints.
        var connectionMap = _assets.ToDictionary(
            item => item.AssetKey,
            _ => new HashSet<string>(StringComparer.Ordinal),
            StringComparer.Ordinal);
        var objects = new List<AquaViewMapDisplayGeometryObject>(_assets.Count);
        foreach (var asset in _assets)
        {
            // Copies the source diagnostics, so anything added while resolving endpoints stays out
            // of the source list.
            var localDiagnostics = new List<AquaViewMapDisplayDiagnostic>(asset.Source.Diagnostics);
            var from = ResolveEndpoint(asset.Source.FromAssetId, asset.AssetKey, "from", localDiagnostics);
            var to = ResolveEndpoint(asset.Source.ToAssetId, asset.AssetKey, "to", localDiagnostics);
            // Each link is recorded on both assets. The indexer throws if a resolved endpoint is
            // not one of this engine's asset keys.
            if (from is not null) { connectionMap[asset.AssetKey].Add(from); connectionMap[from].Add(asset.AssetKey); }
            if (to is not null) { connectionMap[asset.AssetKey].Add(to); connectionMap[to].Add(asset.AssetKey); }

            var coordinates = ComposeCoordinates(asset, from, to);
            // Composed coordinates are labelled as model-derived; otherwise the source provenance is kept.
            var geometryProvenance = coordinates.Count > 0 ? "model-derived" : asset.Source.GeometryProvenance;
            // Connected keys start empty because later assets can still add links to this one;
            // they are filled in the following pass. Static attributes are copied as plain values.
            objects.Add(new AquaViewMapDisplayGeometryObject(
                asset.AssetKey, asset.Source.AssetId, asset.Source.ObjectTypeId, asset.Source.ObjectTypeName,
                asset.Source.Active, from, to, Array.Empty<string>(), asset.Source.GeometryKind, coordinates,
                asset.Source.Dimensions, asset.Source.CrossSectionShape, asset.Source.CrossSectionProvenance,
                geometryProvenance, localDiagnostics, asset.Source.StaticAttributes.ToDictionary(pair => pair.Key, pair => pair.Value.Value, StringComparer.Ordinal)));
        }

        // Runs only after every asset has been processed, so each neighbour set is complete.
        objects = objects.Select(item => item with
        {
            // Sort neighbor keys so the output is deterministic.
            ConnectedAssetKeys = connectionMap[item.AssetKey].OrderBy(value => value, StringComparer.Ordinal).ToArray(),
        }).ToList();
        // For each object type, in ascending type id order, records the index of its first object
        // and its object count. With types [5, 5, 2], this yields type 2 (start 2, count 1) and
        // type 5 (start 0, count 2).
        var typeRanges = objects.Select((item, index) => new
        {
            item.ObjectTypeId,
            index,
        }).GroupBy(item => item.ObjectTypeId)
            .OrderBy(group => group.Key)
            .Select(group => new AquaViewMapDisplayTypeRange(group.Key, group.Min(item => item.index), group.Count()))
            .ToArray();
        // The asset key order repeats the object order, and the geometry-level diagnostics list is
        // empty.
        var snapshot = new AquaViewMapDisplayStaticGeometryV1(
            "aquaview-map-display",
            1,
            _snapshot.ProjectId, _snapshot.Domain, _snapshot.ScenarioId, _snapshot.RunId,
            _snapshot.RunRevision, _snapshot.GeometryVersion, _snapshot.CoordinateReference,
            _snapshot.ContractLengthUnit, _snapshot.ContractElevationUnit,
            objects, objects.Select(item => item.AssetKey).ToArray(), typeRanges, Array.Empty<AquaViewMapDisplayDiagnostic>());
        return snapshot;
    }

    /// <summary>
    /// Checks run identity, request id and timestep, and requires at least one layer. It rejects
    /// two layers that the layer comparer treats as the same (object type, field) pair, then
    /// returns the validated timestep.
    /// </summary>
    internal AquaViewMapDisplayTimestep ValidateFrameRequest(AquaViewMapDisplayFrameRequestV1 request)
    {
        if (request is null) throw new MapDisplayRequestException("A Map Display frame request is required.");
        ValidateCompatibility(request.Contract, request.Version, request.ProjectId, request.Domain, request.ScenarioId,
            request.RunId, request.RunRevision, request.GeometryVersion);
        ValidateRequestId(request.RequestId);
        var timestep = ValidateTimestep(request.TimestepIndex, request.ExpectedTimestampUtc);
        if (request.Layers is null || request.Layers.Count < 1)
            throw new MapDisplayRequestException("At least one Map Display frame layer is required.");
        var duplicate = request.Layers.GroupBy(layer => (layer.ObjectTypeId, layer.FieldId), new LayerRequestComparer())
            .FirstOrDefault(group => group.Count() > 1);
        if (duplicate is not null) throw new MapDisplayRequestException($"Duplicate Map Display frame layer '{duplicate.Key.Item1}:{duplicate.Key.Item2}'.");
        return timestep;
    }

    /// <summary>
    /// Builds one checked timestep. Full-output readers can pass a snapshot that is validated
    /// against the current run; columnar readers can instead supply requested layers directly.
    /// </summary>
    internal AquaViewMapDisplayFrameV1 BuildFrame(AquaViewMapDisplayFrameRequestV1 request,
        AquaViewMapDisplayModelSnapshot? frameSnapshot = null,
        Func<AquaViewMapDisplayLayerRequest, int, AquaViewMapDisplayLayerValues>? layerAtTimestep = null)
    {
        var timestep = ValidateFrameRequest(request);
        IReadOnlyDictionary<string, AquaViewMapDisplayModelAsset>? frameAssets = null;

        // A supplied output snapshot must be loaded at the requested timestep, belong to the same
        // run and geometry version, and hold as many assets as the engine's snapshot; otherwise
        // the request fails.
        if (frameSnapshot is not null)
        {
            if (frameSnapshot.LoadedOutputTimestepIndex != timestep.Index ||
                frameSnapshot.ProjectId != _snapshot.ProjectId || frameSnapshot.Domain != _snapshot.Domain ||
                frameSnapshot.ScenarioId != _snapshot.ScenarioId || frameSnapshot.RunId != _snapshot.RunId ||
                frameSnapshot.RunRevision != _snapshot.RunRevision ||
                frameSnapshot.GeometryVersion != _snapshot.GeometryVersion ||
                frameSnapshot.Assets.Count != _snapshot.Assets.Count)
                throw new MapDisplayRequestException("Map Display frame output does not match the current run.");

            // Keys are rebuilt from the engine's project and domain so that they line up with
            // _assetsByKey. ToDictionary throws on duplicate keys.
            frameAssets = frameSnapshot.Assets.ToDictionary(
                asset => AquaViewMapDisplayAssetKey.Create(_snapshot.ProjectId, _snapshot.Domain, asset.ObjectTypeId, asset.AssetId),
                asset => asset, StringComparer.Ordinal);
        }
        // A supplied layer reader handles every layer, and frameAssets is then ignored. Otherwise
        // values come from frameAssets, which is null when no snapshot was given.
        var layers = request.Layers.Select(layer => layerAtTimestep is null
            ? BuildLayerValues(layer, timestep.Index, frameAssets)
            : layerAtTimestep(layer, timestep.Index)).ToArray();
        var frame = new AquaViewMapDisplayFrameV1("aquaview-map-display",
            1, _snapshot.ProjectId, _snapshot.Domain, request.RequestId,
            request.SessionGeneration, _snapshot.ScenarioId, _snapshot.RunId, _snapshot.RunRevision,
            _snapshot.GeometryVersion, timestep.Index, timestep.TimestampUtc, layers, Array.Empty<AquaViewMapDisplayDiagnostic>());
        // The assembled frame is returned in its compact encoding for this request.
        return AquaViewMapDisplayCompactFrame.Encode(frame, request);
    }


    /// <summary>
    /// Frame path that reads requested layers through a columnar reader where possible and
    /// loads the remaining object types through a snapshot fallback.
    /// </summary>
    internal AquaViewMapDisplayFrameV1 BuildFrameSelective(AquaViewMapDisplayFrameRequestV1 request,
        Func<AquaViewMapDisplayLayerRequest, bool> canReadColumn,
        Func<AquaViewMapDisplayLayerRequest, int, AquaViewMapDisplayLayerValues?> readColumn,
        Func<IReadOnlySet<int>, AquaViewMapDisplayModelSnapshot> readFallback)
    {
        ValidateFrameRequest(request);
        IReadOnlyDictionary<string, AquaViewMapDisplayModelAsset>? fallbackAssets = null;
        // Shared across the layer callbacks, this set holds the object types whose fallback output
        // is currently loaded.
        var loadedTypes = new HashSet<int>();
        return BuildFrame(request, null, (layer, stepIndex) =>
        {
            // Static fields are built without reading any output.
            if (_metadata.FieldCapabilities.Any(field => field.FieldId == layer.FieldId &&
                    field.TemporalKind == "static" && field.ObjectTypeIds.Contains(layer.ObjectTypeId)))
                return BuildLayerValues(layer, stepIndex, null);

            // A column reader that returns null falls through to the snapshot fallback.
            if (canReadColumn(layer) && readColumn(layer, stepIndex) is { } values) return values;
            // A single fallback read covers the type of every non-columnar layer, this layer's
            // type and any types loaded before. A later miss therefore reloads a superset instead
            // of dropping earlier types.
            if (!loadedTypes.Contains(layer.ObjectTypeId))
            {
                var types = request.Layers.Where(item => !canReadColumn(item)).Select(item => item.ObjectTypeId).ToHashSet();
                types.Add(layer.ObjectTypeId); types.UnionWith(loadedTypes);
                var snapshot = readFallback(types);
                // The expected row count is the engine's asset count summed over the requested
                // types. Types {3, 7} with 10 and 4 assets require exactly 14 fallback assets,
                // none of another type.
                var expectedFallbackSlots = types.Sum(type => _assetsByObjectType.GetValueOrDefault(type)?.Length ?? 0);
                if (snapshot.LoadedOutputTimestepIndex != stepIndex ||
                    snapshot.ProjectId != _snapshot.ProjectId || snapshot.Domain != _snapshot.Domain ||
                    snapshot.ScenarioId != _snapshot.ScenarioId || snapshot.RunId != _snapshot.RunId ||
                    snapshot.RunRevision != _snapshot.RunRevision ||
                    snapshot.GeometryVersion != _snapshot.GeometryVersion ||
                    snapshot.Assets.Count != expectedFallbackSlots ||
                    snapshot.Assets.Any(asset => !types.Contains(asset.ObjectTypeId)))
                    throw new MapDisplayRequestException("Map Display fallback output does not match the current run.");
                // The dictionary is replaced as a whole on each reload.
                fallbackAssets = snapshot.Assets.ToDictionary(asset => AquaViewMapDisplayAssetKey.Create(_snapshot.ProjectId, _snapshot.Domain, asset.ObjectTypeId, asset.AssetId), StringComparer.Ordinal);
                loadedTypes = types;
            }
            return BuildLayerValues(layer, stepIndex, fallbackAssets);
        });
    }

    /// <summary>
    /// Returns the source model asset for the requested key, after the same run, request id and
    /// timestep checks that frames use.
    /// </summary>
    internal AquaViewMapDisplayModelAsset ValidatePropertyRequest(AquaViewMapDisplayPropertyRequestV1 request)
    {
        if (request is null) throw new MapDisplayRequestException("A Map Display property request is required.");
        ValidateCompatibility(request.Contract, request.Version, request.ProjectId, request.Domain, request.ScenarioId,
            request.RunId, request.RunRevision, request.GeometryVersion);
        ValidateRequestId(request.RequestId);
        ValidateTimestep(request.TimestepIndex, request.TimestampUtc);
        var series = request.SeriesTimestepIndices;
        // When a series is given, it needs 1 to 16 distinct indices, must include the request's
        // own timestep and must stay within the metadata timesteps. With TimestepIndex 5, [4, 5,
        // 6] passes and [4, 6] fails.
        if (series is not null && ((series.Count is < 1 or > 16 || !series.Contains(request.TimestepIndex) || series.Distinct().Count() != series.Count) ||
            series.Any(index => index < 0 || index >= _metadata.Timesteps.Count)))
            throw new MapDisplayRequestException("Map Display property series requires 1 to 16 distinct valid timesteps.");
        if (!_assetsByKey.TryGetValue(request.AssetKey, out var resolved))
        {
            throw new MapDisplayRequestException("The requested Map Display assetKey is unavailable for this geometry version.");
        }
        return resolved.Source;
    }

    /// <summary>
    /// Builds one catalog entry per asset, in _assets order, from sections that are read per object
    /// type.
    /// </summary>
    internal AquaViewMapDisplayPropertyCatalogV1 BuildPropertyCatalog(AquaViewMapDisplayPropertyCatalogRequestV1 request,
        Func<int, IReadOnlyDictionary<string, IReadOnlyList<AssetDataSection>>> readSections)
    {
        if (request is null) throw new MapDisplayRequestException("A Map Display property catalog request is required.");
        ValidateCompatibility(request.Contract, request.Version, request.ProjectId, request.Domain,
            request.ScenarioId, request.RunId, request.RunRevision, request.GeometryVersion);
        var sectionsByType = new Dictionary<int, IReadOnlyDictionary<string, IReadOnlyList<AssetDataSection>>>();
        var diagnosticsByType = new Dictionary<int, string>();
        var assets = new List<AquaViewMapDisplayPropertyCatalogAssetV1>(_assets.Count);
        foreach (var asset in _assets)
        {
            var type = asset.Source.ObjectTypeId;
            // readSections runs at most once per object type. A read that throws is cached as
            // empty sections, and its message is kept as that type's diagnostic.
            if (!sectionsByType.TryGetValue(type, out var sections))
            {
                try { sections = readSections(type); }
                catch (Exception exception) { sections = new Dictionary<string, IReadOnlyList<AssetDataSection>>(); diagnosticsByType[type] = exception.Message; }
                sectionsByType[type] = sections;
            }
            // An asset missing from its type's sections gets no sections and a diagnostic: the
            // read failure message if there was one, otherwise a fixed text.
            if (!sections.TryGetValue(asset.Source.AssetId, out var assetSections))
            {
                assets.Add(new AquaViewMapDisplayPropertyCatalogAssetV1(asset.AssetKey, Array.Empty<AquaViewMapDisplayModelInputSection>(),
                    diagnosticsByType.TryGetValue(type, out var message) ? message : "Digital Twin model inputs were not returned during export."));
                continue;
            }
            assets.Add(new AquaViewMapDisplayPropertyCatalogAssetV1(asset.AssetKey, NormalizeCatalogSections(assetSections), null));
        }
        // The run-summary flag and reason pass through unchanged from construction.
        return new AquaViewMapDisplayPropertyCatalogV1(assets, _runSummaryPinned, _runSummaryUnavailableReason);
    }
}
