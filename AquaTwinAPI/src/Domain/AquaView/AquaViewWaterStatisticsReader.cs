/*
 * Reads per-timestep Water simulation results from a binary artifact and turns them into map layer
 * values or single-asset property sets. The constructor checks a fixed marker and the header
 * counts, derives where results start and how many bytes each timestep takes, and loads asset-name
 * and link-endpoint tables. Read pulls whole columns for one timestep, caching them until the
 * timestep changes, and caches each object type's ordered assets. ReadPlayback reshapes Status
 * output, and ReadAssetOutput seeks single values. ReleaseFile closes the file, and EnsureOpen
 * reopens it by path before later reads.
 */
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.Core.Common;
using System.Text;

namespace AquaTwinAPI.Domain.AquaView
{
    internal sealed class AquaViewWaterStatisticsReader : IDisposable
    {
        private FileStream? _stream;
        private BinaryReader? _reader;
        private readonly string _path;
        private readonly AquaViewMapDisplayModelSnapshot _snapshot;
        private readonly int _nodeCount, _linkCount;
        private readonly long _resultsOffset, _stepBytes;
        private readonly int[] _from, _to;
        private readonly IReadOnlyDictionary<string, int> _nodeIndices, _linkIndices;
        /// <summary>
        /// Node or link column floats for the timestep in _timestep, keyed by column number;
        /// cleared when Read moves to another timestep.
        /// </summary>
        private readonly Dictionary<int, float[]> _columns = new();
        /// <summary>
        /// Per object type: assets sorted by AssetId, their map keys and their result offsets, in
        /// matching order; built once per type and never invalidated.
        /// </summary>
        private readonly Dictionary<int, (AquaViewMapDisplayModelAsset[] Assets, string[] Keys, int[] Indices)> _layers = new();
        private readonly int _flowPrecision, _outputPrecision;
        private readonly float _demandFactor, _flowFactor;
        /// <summary>
        /// -1 matches no valid index, so the first Read always clears the column cache and sets it.
        /// </summary>
        private int _timestep = -1;

        /// <summary>
        /// Fields not listed for an object type, and any unknown type, are rejected; Read and
        /// ReadAssetOutput both check this before computing column numbers, which would otherwise
        /// fall through to default columns.
        /// </summary>
        internal static bool Supports(int objectTypeId, string fieldId) => (WaterAssetType)objectTypeId switch
        {
            WaterAssetType.Junction => fieldId is "Demand" or "Head" or "Pressure" or "Quality",
            WaterAssetType.Tank => fieldId is "Flow" or "Head" or "Pressure" or "Quality" or "Level",
            WaterAssetType.Reservoir => fieldId is "Flow" or "Head" or "Pressure" or "Quality",
            WaterAssetType.Pipe => fieldId is "Flow" or "Velocity" or "Headloss" or "UnitHeadloss" or "Pressure" or "Quality" or "Status",
            WaterAssetType.Pump => fieldId is "Flow" or "Headloss" or "Quality" or "Status" or "UpPress" or "DownPress" or "HeadGained",
            WaterAssetType.Valve => fieldId is "Flow" or "Headloss" or "Quality" or "Status" or "UpPress" or "DownPress",
            _ => false
        };

        internal AquaViewWaterStatisticsReader(AquaViewMapDisplayModelSnapshot snapshot, string path,
            int flowPrecision, int outputPrecision, float demandFactor = 1, float flowFactor = 1)
        {
            _snapshot = snapshot;
            _path = path;
            _flowPrecision = flowPrecision;
            _outputPrecision = outputPrecision;
            _demandFactor = demandFactor;
            _flowFactor = flowFactor;
            // FileShare.ReadWrite lets the artifact be opened while another handle still has it
            // open for writing.
            _stream = new(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _reader = new(_stream);
            // Any failure after opening disposes the reader and stream before rethrowing, so a
            // half-built instance does not keep the file open.
            try
            {
                // The first int must equal a fixed marker; the second and seventh header ints are
                // read and discarded.
                if (_reader.ReadInt32() != 0x1EC34859) throw new MapDisplayRequestException("Invalid Water result artifact.");
                _ = _reader.ReadInt32();
                _nodeCount = _reader.ReadInt32();
                int tanks = _reader.ReadInt32();
                _linkCount = _reader.ReadInt32();
                int controls = _reader.ReadInt32();
                _ = _reader.ReadInt32();
                if (_nodeCount < 0 || _linkCount < 0 || tanks < 0 || controls < 0)
                    throw new MapDisplayRequestException("Invalid Water result counts.");
                // Example: 2 nodes, 1 link, no tanks or controls gives identities 884+64+32=980, a
                // results offset of 980+20+8+4=1012, and 16*2+32*1=64 bytes per timestep, i.e.
                // four floats per node and eight per link.
                long identities = 884L + 32L * _nodeCount + 32L * _linkCount;
                _resultsOffset = identities + 20L * _linkCount + 8L * tanks + 4L * _nodeCount + 28L * controls + 4;
                _stepBytes = 16L * _nodeCount + 32L * _linkCount;
                // Requires every configured timestep to fit in the file before any table is read.
                if (_resultsOffset + _stepBytes * snapshot.Timestamps.Count > _stream.Length)
                    throw new MapDisplayRequestException("Water result artifact does not contain the configured timesteps.");
                // Name tables start at byte 884, nodes then links, followed by the link from-node
                // and to-node arrays, so the read order here must match.
                _stream.Position = 884;
                _nodeIndices = ReadAssetIndices(_nodeCount);
                _linkIndices = ReadAssetIndices(_linkCount);
                _from = ReadInts(_linkCount);
                _to = ReadInts(_linkCount);
            }
            catch { Dispose(); throw; }
        }

        internal AquaViewMapDisplayLayerValues Read(AquaViewMapDisplayLayerRequest layer, int timestepIndex)
        {
            if (!Supports(layer.ObjectTypeId, layer.FieldId)) throw new MapDisplayRequestException("Unsupported Water statistics column.");
            if (timestepIndex < 0 || timestepIndex >= _snapshot.Timestamps.Count) throw new MapDisplayRequestException("Invalid statistics timestep.");
            // Changing timestep drops cached columns, since each holds values for one timestep
            // only.
            if (_timestep != timestepIndex) { _columns.Clear(); _timestep = timestepIndex; }
            // Junctions, tanks and reservoirs index node results; every other supported type
            // indexes link results.
            bool node = (WaterAssetType)layer.ObjectTypeId is WaterAssetType.Junction or WaterAssetType.Tank or WaterAssetType.Reservoir;
            if (!_layers.TryGetValue(layer.ObjectTypeId, out var layerData))
            {
                // The ordinal sort by AssetId fixes the order of the Keys, values and states
                // returned.
                var ordered = _snapshot.Assets.Where(asset => asset.ObjectTypeId == layer.ObjectTypeId)
                    .OrderBy(asset => asset.AssetId, StringComparer.Ordinal).ToArray();
                layerData = new(ordered,
                    ordered.Select(asset => AquaViewMapDisplayAssetKey.Create(_snapshot.ProjectId, _snapshot.Domain,
                        asset.ObjectTypeId, asset.AssetId)).ToArray(),
                    ordered.Select(asset => (node ? _nodeIndices : _linkIndices).GetValueOrDefault(
                        asset.AssetId, asset.NetworkIndex - 1)).ToArray());
                _layers.Add(layer.ObjectTypeId, layerData);
            }
            // The unit is the first non-null unit among the layer's assets; an empty layer, or one
            // with no unit for the field, throws.
            var unit = layerData.Assets.Select(asset => asset.FieldUnits.GetValueOrDefault(layer.FieldId))
                .FirstOrDefault(value => value != null) ?? throw new MapDisplayRequestException("Water statistics field unit is unavailable.");
            // For links these four fields are taken from node columns at the link's two endpoints.
            bool convert = !node && layer.FieldId is "Pressure" or "UpPress" or "DownPress" or "HeadGained";
            // Node columns are 0 to 3 and link columns start at 4; HeadGained maps to node column
            // 1 and the link pressure fields to node column 2 because they are read through
            // endpoints.
            int column = node ? layer.FieldId switch
            {
                "Demand" or "Flow" => 0,
                "Head" or "Level" => 1,
                "Pressure" => 2,
                _ => 3
            } : layer.FieldId switch
            {
                "Flow" => 4,
                "Velocity" => 5,
                "Headloss" or "UnitHeadloss" => 6,
                "Quality" => 7,
                "Status" => 8,
                "HeadGained" => 1,
                _ => 2
            };
            // For endpoint fields the column is below 4, so values is the node array for this
            // timestep.
            float[] values = ReadColumn(column);
            var numbers = new double?[layerData.Assets.Length];
            var states = new string[layerData.Assets.Length];
            for (int index = 0; index < layerData.Assets.Length; index++)
            {
                var asset = layerData.Assets[index];
                int offset = layerData.Indices[index];
                // Inactive takes precedence over missing-result, and neither state gets a number.
                if (!asset.Active) states[index] = "inactive";
                else if (offset < 0 || offset >= (node ? _nodeCount : _linkCount)) states[index] = "missing-result";
                else
                {
                    // Level subtracts the asset's Elevation from the head column; a missing
                    // Elevation gives NaN and so an invalid state. Pipe Headloss is scaled by
                    // Length/1000 and rounded to two places, e.g. 3.5 with length 200 gives 0.7.
                    float value;
                    if (convert)
                    {
                        // The from and to arrays hold 1-based node numbers; EndpointValue turns an
                        // out-of-range endpoint into 0.
                        float upstream = EndpointValue(values, _from[offset]);
                        float downstream = EndpointValue(values, _to[offset]);
                        // Pressure is the unrounded mean of both endpoints; HeadGained is
                        // downstream minus upstream, e.g. 52 and 40 give 12.
                        value = layer.FieldId == "Pressure"
                            ? (upstream + downstream) / 2f
                            : layer.FieldId == "HeadGained"
                                ? (float)Math.Round(downstream - upstream, _outputPrecision)
                                : (float)Math.Round(layer.FieldId == "UpPress" ? upstream : downstream, _outputPrecision);
                    }
                    else if (layer.FieldId == "Level")
                        value = (float)Math.Round(values[offset] - Dimension(asset, "Elevation"), _outputPrecision);
                    else if (layer.ObjectTypeId == (int)WaterAssetType.Pipe && layer.FieldId == "Headloss")
                        value = (float)Math.Round(values[offset] * Dimension(asset, "Length") / 1000f, 2);
                    else
                    {
                        // Demand and link flow are scaled by their factors and rounded to
                        // _flowPrecision; every other column is unscaled and uses
                        // _outputPrecision.
                        float multiplier = column == 0 ? _demandFactor : column == 4 ? _flowFactor : 1f;
                        value = (float)Math.Round(values[offset] * multiplier, column is 0 or 4 ? _flowPrecision : _outputPrecision);
                    }
                    // Non-finite results such as NaN or infinity are marked invalid and leave the
                    // number null.
                    states[index] = float.IsFinite(value) ? "valid" : "invalid";
                    if (float.IsFinite(value)) numbers[index] = value;
                }
            }
            // For Status the numbers are also returned boxed as typed values, nulls included.
            return new(layer.ObjectTypeId, layer.FieldId, unit, layerData.Keys, numbers, states,
                layer.FieldId == "Status" ? numbers.Select(object? (value) => value).ToArray() : null);
        }

        internal AquaViewMapDisplayLayerValues ReadPlayback(AquaViewMapDisplayLayerRequest request, int timestepIndex)
        {
            // Reuses Read, so validation and caching are identical; only Status output is
            // rewritten.
            var output = Read(request, timestepIndex);
            if (request.FieldId != "Status") return output;
            var states = new object?[output.Values.Count];
            var valueStates = output.ValueStates.ToArray();
            for (int index = 0; index < states.Length; index++)
            {
                // Valid Status codes of 2 or below become Closed and above 2 become Open, e.g. 3
                // gives Open; invalid states are renamed null, while inactive and missing-result
                // keep their names with no typed value.
                if (valueStates[index] == "valid") states[index] = output.Values[index] <= 2 ? "Closed" : "Open";
                else if (valueStates[index] == "invalid") valueStates[index] = "null";
            }
            // Numeric values are replaced by an all-null array, so the status appears only as text
            // in TypedValues.
            return output with { Values = new double?[states.Length], ValueStates = valueStates, TypedValues = states };
        }

        internal IReadOnlyList<IReadOnlyDictionary<string, float>> ReadAssetOutput(
            AquaViewMapDisplayModelAsset asset, int timestepIndex)
        {
            if (timestepIndex < 0 || timestepIndex >= _snapshot.Timestamps.Count) throw new MapDisplayRequestException("Invalid property timestep.");
            // Every field listed in the asset's FieldUnits must be supported for its type,
            // otherwise the whole request fails.
            if (asset.FieldUnits.Keys.Any(field => !Supports(asset.ObjectTypeId, field)))
                throw new MapDisplayRequestException("Unsupported Water property field.");
            bool node = (WaterAssetType)asset.ObjectTypeId is WaterAssetType.Junction or WaterAssetType.Tank or WaterAssetType.Reservoir;
            int index = (node ? _nodeIndices : _linkIndices).GetValueOrDefault(asset.AssetId, asset.NetworkIndex - 1);
            // An asset with no result row returns an empty list instead of throwing; otherwise the
            // list holds one dictionary.
            if (index < 0 || index >= (node ? _nodeCount : _linkCount)) return Array.Empty<IReadOnlyDictionary<string, float>>();
            // Reopens the file if ReleaseFile closed it, since this path seeks the stream
            // directly.
            EnsureOpen();
            var values = new Dictionary<string, float>(StringComparer.Ordinal);
            foreach (string field in asset.FieldUnits.Keys)
            {
                // Same column mapping and conversions as Read, but each value is read with its own
                // seek instead of from a cached column, and NaN results stay in the dictionary.
                int column = node
                    ? field switch { "Demand" or "Flow" => 0, "Head" or "Level" => 1, "Pressure" => 2, _ => 3 }
                    : field switch { "Flow" => 4, "Velocity" => 5, "Headloss" or "UnitHeadloss" => 6, "Quality" => 7, "Status" => 8, "HeadGained" => 1, _ => 2 };
                bool convert = !node && field is "Pressure" or "UpPress" or "DownPress" or "HeadGained";
                float value = convert
                    ? field == "Pressure"
                        ? (Endpoint(column, _from[index], timestepIndex) + Endpoint(column, _to[index], timestepIndex)) / 2f
                        : field == "HeadGained"
                            ? (float)Math.Round(Endpoint(column, _to[index], timestepIndex) - Endpoint(column, _from[index], timestepIndex), _outputPrecision)
                            : (float)Math.Round(field == "UpPress" ? Endpoint(column, _from[index], timestepIndex) : Endpoint(column, _to[index], timestepIndex), _outputPrecision)
                    : field == "Level"
                        ? (float)Math.Round(ScalarValue(column, index, timestepIndex) - Dimension(asset, "Elevation"), _outputPrecision)
                        : asset.ObjectTypeId == (int)WaterAssetType.Pipe && field == "Headloss"
                            ? (float)Math.Round(ScalarValue(column, index, timestepIndex) * Dimension(asset, "Length") / 1000f, 2)
                            : (float)Math.Round(ScalarValue(column, index, timestepIndex) * (column == 0 ? _demandFactor : column == 4 ? _flowFactor : 1f),
                                column is 0 or 4 ? _flowPrecision : _outputPrecision);
                values.Add(field, value);
            }
            return new[] { values };
        }

        /// <summary>
        /// endpoint is a 1-based node number; 0, a negative value or anything above _nodeCount
        /// yields 0 instead of throwing.
        /// </summary>
        private float EndpointValue(float[] values, int endpoint)
            => endpoint <= 0 || endpoint > _nodeCount ? 0f : values[endpoint - 1];

        /// <summary>
        /// Same endpoint rule as EndpointValue, but it seeks the file for the given timestep
        /// instead of indexing a cached column.
        /// </summary>
        private float Endpoint(int column, int endpoint, int timestepIndex)
            => endpoint <= 0 || endpoint > _nodeCount ? 0f : ScalarValue(column, endpoint - 1, timestepIndex);

        private float ScalarValue(int column, int offset, int timestepIndex)
        {
            // Node columns come first, 4*_nodeCount bytes each, and link columns follow at
            // 16*_nodeCount; e.g. column 5 with 2 nodes and 3 links starts 32+12=44 bytes into the
            // timestep.
            long columnOffset = column < 4 ? 4L * column * _nodeCount : 16L * _nodeCount + 4L * (column - 4) * _linkCount;
            _stream!.Position = _resultsOffset + _stepBytes * timestepIndex + columnOffset + 4L * offset;
            return _reader!.ReadSingle();
        }

        /// <summary>
        /// A missing dimension yields NaN, which carries into the computed value.
        /// </summary>
        private static float Dimension(AquaViewMapDisplayModelAsset asset, string name) =>
            (float?)asset.Dimensions.FirstOrDefault(value => value.Name == name)?.Value ?? float.NaN;

        private float[] ReadColumn(int column)
        {
            // Cached columns belong to _timestep, so callers must set it first, as Read does.
            if (_columns.TryGetValue(column, out float[]? values)) return values;
            EnsureOpen();
            int count = column < 4 ? _nodeCount : _linkCount;
            long columnOffset = column < 4 ? 4L * column * _nodeCount : 16L * _nodeCount + 4L * (column - 4) * _linkCount;
            _stream!.Position = _resultsOffset + _stepBytes * _timestep + columnOffset;
            // checked makes an oversized count throw instead of wrapping, and a short read at the
            // end of the file throws below.
            byte[] raw = _reader!.ReadBytes(checked(count * 4));
            if (raw.Length != count * 4) throw new MapDisplayRequestException("Incomplete Water result column.");
            values = new float[count];
            Buffer.BlockCopy(raw, 0, values, 0, raw.Length);
            _columns.Add(column, values);
            return values;
        }

        private int[] ReadInts(int count)
        {
            var raw = _reader!.ReadBytes(checked(count * 4));
            if (raw.Length != count * 4) throw new MapDisplayRequestException("Incomplete Water result topology.");
            var values = new int[count];
            Buffer.BlockCopy(raw, 0, values, 0, raw.Length);
            return values;
        }

        private IReadOnlyDictionary<string, int> ReadAssetIndices(int count)
        {
            var raw = _reader!.ReadBytes(checked(count * 32));
            if (raw.Length != count * 32) throw new MapDisplayRequestException("Incomplete Water result asset identities.");
            var indices = new Dictionary<string, int>(count, StringComparer.Ordinal);
            for (int index = 0; index < count; index++)
            {
                // Each identity is a 32-byte slot of UTF-8 text, ended by a zero byte or filling
                // the slot.
                int end = Array.IndexOf<byte>(raw, 0, index * 32, 32);
                string identifier = Encoding.UTF8.GetString(raw, index * 32, end < 0 ? 32 : end - index * 32);
                // Empty names are skipped, and a repeated name keeps its first index.
                if (identifier.Length > 0) indices.TryAdd(identifier, index);
            }
            return indices;
        }

        private void EnsureOpen()
        {
            // A disposed FileStream reports CanRead as false, so after ReleaseFile a new stream
            // and reader are opened at the same path.
            if (_stream!.CanRead) return;
            _stream = new(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _reader = new(_stream);
        }

        /// <summary>
        /// Closes the file but keeps the tables and caches, so later reads can reopen it through
        /// EnsureOpen.
        /// </summary>
        internal void ReleaseFile()
        {
            _reader!.Dispose();
            _stream!.Dispose();
        }

        public void Dispose() => ReleaseFile();
    }
}
