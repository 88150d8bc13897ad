/*
 * Reads per-asset values from the run snapshot for the Map Display in three shapes: a property
 * catalog across object types, one asset's property panel with its model inputs, and one layer's
 * values for every asset of an object type. Values come either from the snapshot's stored output
 * at a validated timestep or, when a caller passes a selected frame, from that frame's first
 * output entry. Both routes end in ReadFrameValue, which turns a raw float into a value plus a
 * state string. Failures while reading model inputs through the readSections and _modelInputRead
 * delegates become an unavailable reason. Request problems raise MapDisplayRequestException.
 */
using System.Globalization;
using System.Text.Json;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.AquaView;

internal sealed partial class AquaViewMapDisplayReadEngine
{
    /// <summary>
    /// Lazy iterator: the compatibility check and each readSections call run only as the result is
    /// enumerated, one object type at a time. Every asset of every type is yielded once, either
    /// with its sections or with empty sections and a reason. Example: with three assets, if the
    /// reader returns two and then throws, those two carry sections and the third carries the
    /// exception message.
    /// </summary>
    internal IEnumerable<AquaViewMapDisplayPropertyCatalogAssetV1> EnumeratePropertyCatalog(
        AquaViewMapDisplayPropertyCatalogRequestV1 request,
        Func<int, IEnumerable<KeyValuePair<string, IReadOnlyList<AssetDataSection>>>> readSections)
    {
        ValidateCompatibility(request.Contract, request.Version, request.ProjectId, request.Domain, request.ScenarioId, request.RunId, request.RunRevision, request.GeometryVersion);
        foreach (var type in _assetsByObjectType)
        {
            // ToDictionary throws if two assets of one type share a Source.AssetId, so ids must be
            // unique within a type.
            var byId = type.Value.ToDictionary(asset => asset.Source.AssetId, StringComparer.Ordinal);
            // Tracks the ids already yielded, both to reject a second entry for the same asset and
            // to find the assets the reader skipped.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            string? unavailable = null;
            IEnumerator<KeyValuePair<string, IReadOnlyList<AssetDataSection>>>? reader = null;
            // Opening the enumerator is guarded on its own. If it fails, reader stays null, the
            // loop below never runs, and every asset of this type gets the exception message.
            try { reader = readSections(type.Key).GetEnumerator(); }
            catch (Exception ex) { unavailable = ex.Message; }
            // The enumerator is driven by hand because a yield return cannot sit inside a try that
            // has a catch. A failure in MoveNext or Current then stops only this type's read. A
            // using on a null reader disposes nothing.
            using (reader)
            while (reader is not null)
            {
                KeyValuePair<string, IReadOnlyList<AssetDataSection>> item;
                try { if (!reader.MoveNext()) break; item = reader.Current; }
                catch (Exception ex) { unavailable = ex.Message; break; }
                // Entries whose ids are not among this type's assets are ignored, not reported.
                if (!byId.TryGetValue(item.Key, out var asset)) continue;
                // A repeated id is a hard error rather than a reason string, and it ends the whole
                // enumeration.
                if (!seen.Add(item.Key)) throw new InvalidOperationException("Duplicate model property asset during Map Display export.");
                yield return new(asset.AssetKey, NormalizeCatalogSections(item.Value), null);
            }
            // Assets the reader never returned get empty sections. Their reason is the caught
            // exception message if there was one; otherwise it is the fixed text, which also
            // covers a reader that simply ended early.
            foreach (var asset in type.Value) if (!seen.Contains(asset.Source.AssetId))
                    yield return new(asset.AssetKey, Array.Empty<AquaViewMapDisplayModelInputSection>(), unavailable ?? "Digital Twin model inputs were not returned during export.");
        }
    }

    /// <summary>
    /// A numeric prefix before the first colon is stripped only to decide whether a section is the
    /// output section; the returned section keeps its original name. Example: "2: Output" trims to
    /// "Output", so its values become null and their state becomes "selected-frame-only". "A:
    /// Output" and ":Output" keep their prefix and count as input sections.
    /// </summary>
    private static AquaViewMapDisplayModelInputSection[] NormalizeCatalogSections(IReadOnlyList<AssetDataSection> sections) =>
        sections.Select(section =>
        {
            var sectionName = section.Name.Trim();
            var separator = sectionName.IndexOf(':');
            if (separator > 0 && sectionName[..separator].All(char.IsDigit))
                sectionName = sectionName[(separator + 1)..].Trim();
            var isOutput = string.Equals(sectionName, "Output", StringComparison.OrdinalIgnoreCase);
            return new AquaViewMapDisplayModelInputSection(section.Name, section.Fields.Select(field => new AquaViewMapDisplayModelInputField(field.Name, field.DisplayName, isOutput ? null : NormalizeModelInputValue(field.Value), field.Unit, isOutput ? "selected-frame-only" : field.MissingState)).ToArray());
        }).ToArray();

    internal AquaViewMapDisplayPropertyResultV1 BuildProperties(AquaViewMapDisplayPropertyRequestV1 request, IReadOnlyList<IReadOnlyDictionary<string, float>>? frameOutput = null)
    {
        // The FieldUnits of the resolved source asset decide which fields appear in the result.
        var source = ValidatePropertyRequest(request);
        // Throws unless the index and the timestamp name the same run timestep, so callers must
        // supply both consistently.
        var timestep = ValidateTimestep(request.TimestepIndex, request.TimestampUtc);
        // Fields are sorted by ordinal key so the output order is stable; the key also serves as
        // the display name.
        var fields = source.FieldUnits
            .OrderBy(item => item.Key, StringComparer.Ordinal)
            .Select(item =>
            {
                // With frameOutput, only its first entry is read and the timestep index plays no
                // part. Without it, ReadValue maps the index onto the snapshot's stored output.
                var value = frameOutput is null
                    ? ReadValue(source, timestep.Index, item.Key)
                    : ReadFrameValue(source.Active, frameOutput, item.Key);
                return new AquaViewMapDisplayPropertyField(item.Key, item.Key, value.Value, item.Value, value.State);
            })
            .ToArray();
        var modelInputSections = Array.Empty<AquaViewMapDisplayModelInputSection>();
        string? modelInputUnavailableReason = null;
        // A null IncludeModelInputs counts as asking for inputs; only an explicit false skips
        // them. With no reader delegate, the sections stay empty and the reason stays null.
        if (_modelInputRead is not null && request.IncludeModelInputs != false)
        {
            // Sewer model inputs are read at the model-native first frame.
            var modelInputStep = string.Equals(_snapshot.Domain, "sewer", StringComparison.OrdinalIgnoreCase) ? 0 : timestep.Index;
            try
            {
                var modelRequest = new AssetDigitalTwinPropertiesRequest(
                    _snapshot.Domain,
                    source.ObjectTypeId.ToString(CultureInfo.InvariantCulture),
                    source.AssetId,
                    ScenarioName: _snapshot.ScenarioName,
                    TimeStep: modelInputStep);
                var modelInputs = _modelInputRead(modelRequest);
                // This fallback applies only to water runs past step 0. It triggers only on a
                // reason that matches this text word for word for this step and asset, and it is
                // kept only if the step-0 read is ready.
                if (string.Equals(_snapshot.Domain, "water", StringComparison.OrdinalIgnoreCase)
                    && modelInputStep > 0
                    && !modelInputs.Ready
                    && string.Equals(
                        modelInputs.Reason,
                        $"Digital twin timeStep '{modelInputStep}' is out of range for asset '{source.AssetId}'.",
                        StringComparison.Ordinal))
                {
                    // Fall back to the first native frame when the requested water frame is out of range.
                    var anchorInputs = _modelInputRead(modelRequest with { TimeStep = 0 });
                    if (anchorInputs.Ready)
                    {
                        modelInputs = anchorInputs;
                        // The step is updated so that the identity check below compares against
                        // the step that was actually read.
                        modelInputStep = 0;
                    }
                }
                // A not-ready answer keeps the reader's reason. A ready answer must echo the
                // requested domain, type, id, scenario and step, or it is discarded. Domain and
                // scenario compare case-insensitively, and the asset id compares ordinally.
                if (!modelInputs.Ready)
                {
                    modelInputUnavailableReason = modelInputs.Reason ?? "Digital Twin model inputs are unavailable.";
                }
                else if (!string.Equals(modelInputs.AssetDomain, _snapshot.Domain, StringComparison.OrdinalIgnoreCase)
                    || modelInputs.AssetTypeId != source.ObjectTypeId
                    || !string.Equals(modelInputs.AssetId, source.AssetId, StringComparison.Ordinal)
                    || !string.Equals(modelInputs.ScenarioName, _snapshot.ScenarioName, StringComparison.OrdinalIgnoreCase)
                    || modelInputs.TimeStep != modelInputStep)
                {
                    modelInputUnavailableReason = "Digital Twin model inputs do not match the selected asset and run.";
                }
                else
                {
                    // Applies the same numeric-prefix stripping and output-section handling as
                    // NormalizeCatalogSections.
                    modelInputSections = modelInputs.Sections.Select(section =>
                        {
                            var sectionName = section.Name.Trim();
                            var separator = sectionName.IndexOf(':');
                            if (separator > 0 && sectionName[..separator].All(char.IsDigit))
                            {
                                sectionName = sectionName[(separator + 1)..].Trim();
                            }

                            var isOutput = string.Equals(sectionName, "Output", StringComparison.OrdinalIgnoreCase);
                            return new AquaViewMapDisplayModelInputSection(
                                section.Name,
                                section.Fields.Select(field => new AquaViewMapDisplayModelInputField(
                                    field.Name,
                                    field.DisplayName,
                                    isOutput ? null : NormalizeModelInputValue(field.Value),
                                    field.Unit,
                                    isOutput ? "selected-frame-only" : field.MissingState)).ToArray());
                        }).ToArray();
                }
            }
            catch (Exception exception)
            {
                // Any exception from reading or mapping inputs becomes the reason, and the fields
                // built above are still returned.
                modelInputUnavailableReason = exception.Message;
            }
        }
        // The contract name and version 1 are fixed, and the last two members are always null
        // here.
        return new AquaViewMapDisplayPropertyResultV1(
            "aquaview-map-display",
            1,
            _snapshot.ProjectId,
            _snapshot.Domain,
            request.RequestId,
            request.SessionGeneration,
            request.AssetKey,
            source.AssetId,
            source.ObjectTypeId,
            _snapshot.ScenarioId,
            _snapshot.RunId,
            _snapshot.RunRevision,
            _snapshot.GeometryVersion,
            timestep.Index,
            timestep.TimestampUtc,
            fields,
            source.Diagnostics,
            modelInputSections,
            modelInputUnavailableReason,
            _runSummaryPinned,
            _runSummaryUnavailableReason,
            null,
            null);
    }

    /// <summary>
    /// Strings, booleans, integer types, decimal, and finite float or double values pass through
    /// unchanged. Anything else becomes its invariant-culture string; for example, double.NaN
    /// becomes "NaN".
    /// </summary>
    private static object? NormalizeModelInputValue(object? value) =>
        value switch
        {
            null => null,
            string or bool or byte or sbyte or short or ushort or int or uint or long or ulong or decimal => value,
            float number when float.IsFinite(number) => number,
            double number when double.IsFinite(number) => number,
            _ => Convert.ToString(value, CultureInfo.InvariantCulture),
        };

    /// <summary>
    /// Builds one layer with a value, a state and a display value per asset, in the order of this
    /// type's asset array, paired with _assetOrdersByObjectType for the same type. A field that is
    /// a static attribute on any asset takes precedence over outputs. Otherwise values come from
    /// stored output, or from the same-key frame asset when frameAssets is given.
    /// </summary>
    private AquaViewMapDisplayLayerValues BuildLayerValues(AquaViewMapDisplayLayerRequest layer, int timestepIndex, IReadOnlyDictionary<string, AquaViewMapDisplayModelAsset>? frameAssets = null)
    {
        if (string.IsNullOrWhiteSpace(layer.FieldId))
        {
            throw new MapDisplayRequestException("Map Display frame fieldId is required.");
        }

        // An unknown type and a type with no assets are both reported as unsupported.
        var assets = _assetsByObjectType.GetValueOrDefault(layer.ObjectTypeId) ?? Array.Empty<ResolvedMapDisplayAsset>();
        if (assets.Length == 0)
        {
            throw new MapDisplayRequestException($"Map Display object type '{layer.ObjectTypeId}' is unsupported for this run.");
        }

        // If any asset has a static attribute for this field, the whole layer is static, and its
        // unit symbol comes from the first asset that has it.
        var staticAttribute = assets
            .Select(item => item.Source.StaticAttributes.TryGetValue(layer.FieldId, out var attribute) ? attribute : null)
            .FirstOrDefault(static item => item is not null);
        if (staticAttribute is not null)
        {
            // Assets lacking the attribute contribute a null value with state "null".
            // timestepIndex and frameAssets play no part in this branch.
            var staticValues = assets.Select(item =>
                item.Source.StaticAttributes.TryGetValue(layer.FieldId, out var attribute) ? attribute.Value : null).ToArray();
            return new AquaViewMapDisplayLayerValues(
                layer.ObjectTypeId,
                layer.FieldId,
                new AquaViewMapDisplayUnit(layer.FieldId, staticAttribute.UnitSymbol, "unknown", 1d, 0d),
                _assetOrdersByObjectType[layer.ObjectTypeId],
                staticValues.Select(ToNumericValue).ToArray(),
                staticValues
                    .Select(static value =>
                        value is null
                            ? "null"
                            : "valid")
                    .ToArray(),
                staticValues);
        }

        // The unit comes from the first asset that declares the field, either in FieldUnits or in
        // its output field list. If none does, the field is rejected for this type.
        var unit = assets
            .Select(item => item.Source.FieldUnits.TryGetValue(layer.FieldId, out var value)
                ? value
                : item.Source.OutputFields?.FirstOrDefault(field => field.Name == layer.FieldId)?.Unit)
            .FirstOrDefault(static item => item is not null);
        if (unit is null)
        {
            throw new MapDisplayRequestException($"Map Display field '{layer.FieldId}' is unsupported for object type '{layer.ObjectTypeId}'.");
        }

        var values = new List<double?>(assets.Length);
        var states = new List<string>(assets.Length);
        var sourceDisplayValues = new List<object?>(assets.Length);
        foreach (var item in assets)
        {
            // In frame mode every asset must appear in frameAssets or the request fails; the frame
            // asset's active flag and first output entry are read.
            var value = frameAssets is null
                ? ReadValue(item.Source, timestepIndex, layer.FieldId)
                : ReadFrameValue(
                    (frameAssets.TryGetValue(item.AssetKey, out var frameAsset)
                        ? frameAsset
                        : throw new MapDisplayRequestException($"Map Display frame output is missing asset '{item.AssetKey}'.")).Active,
                    frameAssets.TryGetValue(item.AssetKey, out var selectedFrameAsset)
                        ? selectedFrameAsset.Output
                        : item.Source.Output,
                    layer.FieldId);
            values.Add(value.Value);
            states.Add(value.State);
            // Typed output can replace the numeric value. It is read from the frame asset in frame
            // mode and from the stored asset otherwise.
            var displaySource = frameAssets is not null && frameAssets.TryGetValue(item.AssetKey, out var displayFrameAsset)
                ? displayFrameAsset
                : item.Source;
            // Uses the same index mapping as ReadValue, except that in frame mode position 0 holds
            // the selected step. Example: with loaded index 7, a request for 7 gives 0 and a
            // request for 6 gives -1, which skips the typed override.
            var displayIndex = frameAssets is not null
                ? 0
                : _snapshot.LoadedOutputTimestepIndex.HasValue
                    ? _snapshot.LoadedOutputTimestepIndex.Value == timestepIndex ? 0 : -1
                    : timestepIndex;
            object? display = null;
            // Only active assets use the typed value; an inactive asset keeps its "inactive" state
            // and a null number.
            if (displaySource.TypedOutput is { } typedOutput && displayIndex >= 0 && displayIndex < typedOutput.Count
                && typedOutput[displayIndex].TryGetValue(layer.FieldId, out display) && displaySource.Active)
            {
                // JSON values are unwrapped to double, bool or string; arrays, objects and JSON
                // null become null.
                if (display is JsonElement element)
                {
                    display = element.ValueKind switch
                    {
                        JsonValueKind.Number => element.GetDouble(),
                        JsonValueKind.True => true,
                        JsonValueKind.False => false,
                        JsonValueKind.String => element.GetString(),
                        _ => null,
                    };
                }

                // true counts as 1 and false as 0 in the numeric list, while the display list
                // keeps the bool. Any non-null typed value is marked valid.
                values[^1] = display switch { bool typedBool => typedBool ? 1d : 0d, _ => ToNumericValue(display) };
                states[^1] = display is null ? "null" : "valid";
                sourceDisplayValues.Add(display);
            }
            else
            {
                // Without typed output, the display value is the numeric value, which is null
                // whenever the state is not "valid".
                sourceDisplayValues.Add(value.Value);
            }
        }

        return new AquaViewMapDisplayLayerValues(layer.ObjectTypeId, layer.FieldId, unit, _assetOrdersByObjectType[layer.ObjectTypeId], values, states, sourceDisplayValues);
    }

    private MapDisplayValue ReadValue(AquaViewMapDisplayModelAsset asset, int timestepIndex, string fieldId)
    {
        // When LoadedOutputTimestepIndex is set, position 0 stands for that step alone, and any
        // other index resolves to -1, giving "missing-result" for active assets. Example: loaded 3
        // and requested 3 gives 0. Otherwise the index addresses the output list directly.
        var index = _snapshot.LoadedOutputTimestepIndex.HasValue
            ? _snapshot.LoadedOutputTimestepIndex.Value == timestepIndex ? 0 : -1
            : timestepIndex;

        return ReadFrameValue(
            asset.Active,
            asset.Output is not null && index >= 0 && index < asset.Output.Count ? asset.Output[index] : null,
            fieldId);
    }

    /// <summary>
    /// A frame list is read at its first entry only; an empty list counts as a missing result.
    /// </summary>
    private static MapDisplayValue ReadFrameValue(
        bool active,
        IReadOnlyList<IReadOnlyDictionary<string, float>> output,
        string fieldId) =>
        ReadFrameValue(active, output.Count > 0 ? output[0] : null, fieldId);

    /// <summary>
    /// The checks run in order, so an inactive asset reports "inactive" even if its value is
    /// missing or invalid. An absent frame or field gives "missing-result", and NaN or infinity
    /// gives "invalid".
    /// </summary>
    private static MapDisplayValue ReadFrameValue(
        bool active,
        IReadOnlyDictionary<string, float>? values,
        string fieldId)
    {
        if (!active)
        {
            return new MapDisplayValue(null, "inactive");
        }

        if (values is null)
        {
            return new MapDisplayValue(null, "missing-result");
        }

        if (!values.TryGetValue(fieldId, out var rawValue))
        {
            return new MapDisplayValue(null, "missing-result");
        }

        if (float.IsNaN(rawValue) || float.IsInfinity(rawValue))
        {
            return new MapDisplayValue(null, "invalid");
        }

        return new MapDisplayValue(rawValue, "valid");
    }

    /// <summary>
    /// The index must fall within the run's timestep list, and that timestep's timestamp must equal
    /// the supplied one. DateTimeOffset equality compares instants, so the same moment written with
    /// another offset passes.
    /// </summary>
    private AquaViewMapDisplayTimestep ValidateTimestep(int index, DateTimeOffset expectedTimestamp)
    {
        if (index < 0 || index >= _metadata.Timesteps.Count)
        {
            throw new MapDisplayRequestException($"Map Display timestep index '{index}' is out of range.");
        }

        var timestep = _metadata.Timesteps[index];
        if (timestep.TimestampUtc != expectedTimestamp)
        {
            throw new MapDisplayRequestException("Map Display timestep index and timestamp do not identify the same run timestep.");
        }

        return timestep;
    }

    private void ValidateCompatibility(
        string contract,
        int version,
        string projectId,
        string domain,
        string scenarioId,
        string runId,
        string runRevision,
        string geometryVersion)
    {
        // Any non-null reason from the validator becomes a request error carrying that text.
        var reason = AquaViewMapDisplayContractValidator.ValidateCompatibility(
            contract,
            version,
            projectId,
            domain,
            scenarioId,
            runId,
            runRevision,
            geometryVersion,
            _metadata);
        if (reason is not null)
        {
            throw new MapDisplayRequestException(reason);
        }
    }

    private static void ValidateRequestId(string requestId)
    {
        if (string.IsNullOrWhiteSpace(requestId))
        {
            throw new MapDisplayRequestException("Map Display requestId is required.");
        }
    }

    /// <summary>
    /// Maps a link endpoint's asset id to the key of the single topology node with that id. A blank
    /// id returns null with no diagnostic. An id with no entry is recorded as
    /// "unresolved-endpoint", and an entry with any count other than one is recorded as
    /// "ambiguous-endpoint"; both return null.
    /// </summary>
    private string? ResolveEndpoint(
        string? endpointAssetId,
        string linkAssetKey,
        string endpointName,
        ICollection<AquaViewMapDisplayDiagnostic> diagnostics)
    {
        if (string.IsNullOrWhiteSpace(endpointAssetId))
        {
            return null;
        }

        if (_topologyNodesById.TryGetValue(endpointAssetId, out var nodes) && nodes.Length == 1)
        {
            return nodes[0].AssetKey;
        }

        diagnostics.Add(new AquaViewMapDisplayDiagnostic(
            nodes is null ? "unresolved-endpoint" : "ambiguous-endpoint",
            $"The {endpointName} endpoint for '{linkAssetKey}' could not be resolved to one model node."));
        return null;
    }
}
