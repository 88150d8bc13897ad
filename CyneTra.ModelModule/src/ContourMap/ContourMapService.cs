/*
 * Builds an interpolated contour raster from junction values in the loaded water model and adds it
 * to the active map. CreateAsync first resolves the runtime state and a field name. It collects
 * point values through BuildPointValues and writes them into the DataPoints feature layer. It then
 * runs an IDW geoprocessing tool into Contour.tif and swaps the point layer for the new raster
 * layer. Field names are matched against SupportedFields, falling back to Pressure. After the null
 * check on the request, failures come back as a result with Success false and a reason rather than
 * as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule.ContourMap
{
    /// <summary>
    /// Chooses which junctions feed the contour: All uses every active junction, Selection uses the
    /// ids the caller passes to CreateAsync, and JunctionIds uses the ids carried in the request.
    /// </summary>
    public enum ContourMapScope
    {
        All = 0,
        Selection = 1,
        JunctionIds = 2
    }

    public sealed class ContourMapService
    {
        /// <summary>
        /// The same fixed name is used for the raster file in the asset data folder and to find an
        /// earlier raster layer to remove, so each run replaces the previous output.
        /// </summary>
        public const string OutputRasterName = "Contour.tif";
        /// <summary>
        /// These are the canonical spellings that TryResolveField returns and TryGetContourValue
        /// switches on. An entry added here without a matching case there makes every junction
        /// count as skipped.
        /// </summary>
        public static readonly IReadOnlyList<string> SupportedFields = new[]
        {
            "Demand",
            "Head",
            "Pressure",
            "Quality",
            "Available Fire Flow",
            "Residual Pressure",
            "Maximum Fire Flow",
            "Elevation",
            "Base Demand",
            "Initial Quality"
        };

        /// <summary>
        /// selectedJunctionIds is only read when the request scope is Selection.
        /// </summary>
        public async Task<ContourMapCreateResult> CreateAsync(
            ContourMapCreateRequest request,
            IReadOnlyCollection<string> selectedJunctionIds = null)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var runtime = ResolveRuntime();
            if (!runtime.Success)
            {
                // The stored default field is not consulted here because the asset registration
                // info was not resolved.
                return Fail(request, ResolveFieldOrDefault(request.Field), runtime.Message);
            }

            // A non-blank request field wins, a blank one falls back to the stored
            // ContourMapField, and an unknown name becomes Pressure. Example: " head " gives
            // "Head"; null with stored "Elevation" gives "Elevation"; "Flow" gives "Pressure".
            string field = ResolveFieldOrDefault(request.Field, runtime.AssetRegInfo.ContourMapField);
            if (request.PersistField)
            {
                // Only the resolved canonical name is stored, never the raw request text.
                runtime.AssetRegInfo.ContourMapField = field;
            }

            ContourMapPointBuildResult pointValues = BuildPointValues(
                runtime.ModelInfo.Junctions,
                field,
                request.Scope,
                selectedJunctionIds,
                request.JunctionIds);

            // The point list is empty when no active junction is in scope or every candidate
            // lacked a usable value.
            if (pointValues.Points.Count < 1)
            {
                return Fail(request, field, "Could not find any valid contour values in junction layer.", pointValues.CandidateCount, pointValues.SkippedCount);
            }

            // An existing DataPoints layer is reused; otherwise a geodatabase named after the
            // project key is created with the map's spatial reference and the layer is built from
            // its DataPoints feature class.
            FeatureLayer pointLayer = LayerWrapper.GetFeatureLayer("DataPoints");
            try
            {
                if (pointLayer == null)
                {
                    string projectKey = ProjectService.GetInstance().GetProjectKey();
                    if (string.IsNullOrWhiteSpace(projectKey))
                    {
                        return Fail(request, field, "Project key is not available.", pointValues.CandidateCount, pointValues.SkippedCount);
                    }

                    string geodatabasePath = projectKey + ".gdb";
                    if (!await GISTools.CreateContourGeodatabase(geodatabasePath, runtime.Map.SpatialReference))
                    {
                        return Fail(request, field, "Failed to create contour geodatabase.", pointValues.CandidateCount, pointValues.SkippedCount);
                    }

                    pointLayer = await LayerWrapper.CreateFeatureLayerAsync(
                        geodatabasePath + "\\DataPoints",
                        "DataPoints");
                }

                if (pointLayer == null)
                {
                    return Fail(request, field, "DataPoints layer is not available.", pointValues.CandidateCount, pointValues.SkippedCount);
                }

                // WritePointLayerAsync deletes all existing rows before inserting, so points from
                // an earlier run never mix with the current ones.
                if (!await WritePointLayerAsync(pointLayer, pointValues.Points))
                {
                    return Fail(request, field, "DataPoints feature class is not available.", pointValues.CandidateCount, pointValues.SkippedCount);
                }

                // The previous contour raster layer is taken off the map before the tool writes to
                // the same output path.
                RasterLayer existingRasterLayer = runtime.Map.FindLayers(OutputRasterName, true)
                    .OfType<RasterLayer>()
                    .FirstOrDefault();
                if (existingRasterLayer != null)
                {
                    await RemoveLayerAsync(runtime.Map, existingRasterLayer);
                }

                bool is3DAnalystAvailable = await GISTools.Is3DLicenseAvailable();
                // The 3D Analyst IDW tool is used when that license is available, otherwise the
                // Spatial Analyst one. The input layer name and the DataValue field must match
                // what WritePointLayerAsync writes.
                string idwTool = is3DAnalystAvailable ? "Idw_3d" : "Idw_sa";
                string outputRasterPath = AssetService.GetInstance().GetAssetDataPath(true) + "\\" + OutputRasterName;
                IReadOnlyList<string> parameters = Geoprocessing.MakeValueArray(
                    "DataPoints",
                    "DataValue",
                    outputRasterPath);

                // The token is never cancelled and the progress callback ignores all events, so
                // the tool always runs to completion or failure.
                using (var cts = new CancellationTokenSource())
                {
                    IGPResult results = await Geoprocessing.ExecuteToolAsync(
                        idwTool,
                        parameters,
                        null,
                        cts.Token,
                        (eventName, o) => { },
                        GPExecuteToolFlags.None);

                    if (results.IsFailed)
                    {
                        // The temporary point layer is removed on tool failure as well as after
                        // success, leaving only the raster on the map.
                        await RemoveLayerAsync(runtime.Map, pointLayer);
                        return Fail(
                            request,
                            field,
                            "Failed to create contour layer. Error " + results.ErrorCode,
                            pointValues.CandidateCount,
                            pointValues.SkippedCount,
                            outputRasterPath,
                            idwTool,
                            is3DAnalystAvailable,
                            results.ErrorCode);
                    }

                    await AddRasterLayerAsync(runtime.Map, outputRasterPath);
                    await RemoveLayerAsync(runtime.Map, pointLayer);

                    return new ContourMapCreateResult
                    {
                        Success = true,
                        Field = field,
                        Scope = request.Scope,
                        ScopeCount = pointValues.CandidateCount,
                        PointCount = pointValues.Points.Count,
                        SkippedCount = pointValues.SkippedCount,
                        OutputRasterName = OutputRasterName,
                        OutputRasterPath = outputRasterPath,
                        LayerName = OutputRasterName,
                        IdwTool = idwTool,
                        Is3DAnalystAvailable = is3DAnalystAvailable
                    };
                }
            }
            catch (Exception ex)
            {
                // Any exception from the layer, geodatabase or tool steps becomes a failed result
                // carrying the exception message and the point counts.
                return Fail(request, field, ex.Message, pointValues.CandidateCount, pointValues.SkippedCount);
            }
        }

        /// <summary>
        /// Null and inactive junctions, and those outside the scope filter, are counted nowhere.
        /// CandidateCount counts in-scope junctions and SkippedCount counts those without a usable
        /// value, so Points.Count equals CandidateCount minus SkippedCount. Example: 5 in scope, 2
        /// without output gives 5, 2 and 3 points.
        /// </summary>
        public static ContourMapPointBuildResult BuildPointValues(
            IEnumerable<Junction> junctions,
            string field,
            ContourMapScope scope,
            IEnumerable<string> selectedJunctionIds,
            IEnumerable<string> requestedJunctionIds)
        {
            string resolvedField = ResolveFieldOrDefault(field);
            // A null filter means no filtering (All scope). Selection or JunctionIds with no ids
            // gives an empty set, which excludes every junction.
            HashSet<string> filterSet = CreateScopeFilter(scope, selectedJunctionIds, requestedJunctionIds);
            var points = new List<ContourMapPointValue>();
            int candidateCount = 0;
            int skippedCount = 0;

            foreach (Junction junction in junctions ?? Array.Empty<Junction>())
            {
                if (junction == null || !junction.Active)
                {
                    continue;
                }

                // A null asset id becomes the empty string, which ToSet never holds, so junctions
                // without an id are dropped under a filtered scope.
                string assetId = junction.AssetId ?? string.Empty;
                if (filterSet != null && !filterSet.Contains(assetId))
                {
                    continue;
                }

                candidateCount++;
                if (!TryGetContourValue(junction, resolvedField, out double value))
                {
                    skippedCount++;
                    continue;
                }

                points.Add(new ContourMapPointValue
                {
                    AssetId = assetId,
                    X = junction.X,
                    Y = junction.Y,
                    Value = value
                });
            }

            return new ContourMapPointBuildResult
            {
                Points = points,
                CandidateCount = candidateCount,
                SkippedCount = skippedCount
            };
        }

        /// <summary>
        /// Matching trims the input and ignores case, and returns the canonical spelling from
        /// SupportedFields. Blank or unknown input returns false with an empty string.
        /// </summary>
        public static bool TryResolveField(string field, out string resolvedField)
        {
            if (string.IsNullOrWhiteSpace(field))
            {
                resolvedField = string.Empty;
                return false;
            }

            foreach (string supportedField in SupportedFields)
            {
                if (string.Equals(supportedField, field.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    resolvedField = supportedField;
                    return true;
                }
            }

            resolvedField = string.Empty;
            return false;
        }

        /// <summary>
        /// Any blank or unsupported name resolves to Pressure.
        /// </summary>
        public static string ResolveFieldOrDefault(string field)
        {
            return TryResolveField(field, out string resolvedField) ? resolvedField : "Pressure";
        }

        /// <summary>
        /// Only a blank field falls back to defaultField. A non-blank but unsupported field
        /// resolves to Pressure, and so does an unsupported defaultField.
        /// </summary>
        public static string ResolveFieldOrDefault(string field, string defaultField)
        {
            return ResolveFieldOrDefault(string.IsNullOrWhiteSpace(field) ? defaultField : field);
        }

        /// <summary>
        /// Applies the same null, active and scope rules as BuildPointValues without reading
        /// values, so it equals CandidateCount for the same inputs.
        /// </summary>
        public static int CountScope(
            IEnumerable<Junction> junctions,
            ContourMapScope scope,
            IEnumerable<string> selectedJunctionIds,
            IEnumerable<string> requestedJunctionIds)
        {
            HashSet<string> filterSet = CreateScopeFilter(scope, selectedJunctionIds, requestedJunctionIds);
            return (junctions ?? Array.Empty<Junction>()).Count(junction =>
                junction != null
                && junction.Active
                && (filterSet == null || filterSet.Contains(junction.AssetId ?? string.Empty)));
        }

        /// <summary>
        /// Fire flow, residual pressure and maximum fire flow below 0.001 count as missing, as does
        /// a null maximum fire flow. Elevation, base demand and initial quality are always
        /// accepted, with a null initial quality read as 0.
        /// </summary>
        private static bool TryGetContourValue(Junction junction, string field, out double value)
        {
            value = 0;
            switch (field)
            {
                case "Available Fire Flow":
                    value = junction.FireAvailableFlow;
                    return value >= 0.001;
                case "Residual Pressure":
                    value = junction.ResPress;
                    return value >= 0.001;
                case "Maximum Fire Flow":
                    value = junction.MFFlow ?? 0;
                    return junction.MFFlow.HasValue && value >= 0.001;
                case "Elevation":
                    value = junction.Elevation;
                    return true;
                case "Base Demand":
                    value = junction.BaseDemand;
                    return true;
                case "Initial Quality":
                    value = junction.InitQuality ?? 0;
                    return true;
                case "Demand":
                case "Head":
                case "Pressure":
                case "Quality":
                    // These four fields are simulation results read from the junction's output
                    // entries rather than junction properties.
                    return TryGetOutputValue(junction, field, out value);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only the first output entry is read, looked up by the field name. Its float value is
        /// widened to double.
        /// </summary>
        private static bool TryGetOutputValue(Junction junction, string field, out double value)
        {
            value = 0;
            if (junction.Output == null || junction.Output.Count < 1)
            {
                return false;
            }

            if (!junction.Output[0].TryGetValue(field, out float outputValue))
            {
                return false;
            }

            value = outputValue;
            return true;
        }

        private static HashSet<string> CreateScopeFilter(
            ContourMapScope scope,
            IEnumerable<string> selectedJunctionIds,
            IEnumerable<string> requestedJunctionIds)
        {
            switch (scope)
            {
                case ContourMapScope.Selection:
                    return ToSet(selectedJunctionIds);
                case ContourMapScope.JunctionIds:
                    return ToSet(requestedJunctionIds);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Blank ids are dropped, the rest are trimmed, and the comparer ignores case. Example: "
        /// J1 " matches an asset id of "j1", but an asset id with surrounding spaces is compared
        /// untrimmed.
        /// </summary>
        private static HashSet<string> ToSet(IEnumerable<string> values)
        {
            return new HashSet<string>(
                (values ?? Array.Empty<string>()).Where(value => !string.IsNullOrWhiteSpace(value)).Select(value => value.Trim()),
                StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns false only when the layer has no feature class. Each point writes Shape, AssetID
        /// and DataValue, reusing one row buffer for every insert.
        /// </summary>
        private static async Task<bool> WritePointLayerAsync(
            FeatureLayer pointLayer,
            IReadOnlyList<ContourMapPointValue> points)
        {
            return await QueuedTask.Run(() =>
            {
                FeatureClass pointFC = pointLayer.GetFeatureClass();
                if (pointFC == null)
                {
                    return false;
                }

                // An empty QueryFilter matches every row, so the feature class is cleared
                // completely.
                pointFC.DeleteRows(new QueryFilter());
                using (var cursor = pointFC.CreateInsertCursor())
                using (RowBuffer rowBuffer = pointFC.CreateRowBuffer())
                {
                    foreach (ContourMapPointValue point in points)
                    {
                        rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(point.X, point.Y);
                        rowBuffer["AssetID"] = point.AssetId;
                        rowBuffer["DataValue"] = point.Value;
                        cursor.Insert(rowBuffer);
                    }

                    // Flush pushes any inserts still buffered by the cursor before the tool reads
                    // the feature class.
                    cursor.Flush();
                    return true;
                }
            });
        }

        private static async Task AddRasterLayerAsync(Map map, string outputRasterPath)
        {
            await QueuedTask.Run(() =>
            {
                int layerCount = map.Layers.Count;
                // With more than 10 layers the raster goes to index 10, otherwise to the last
                // existing position. Example: 4 layers give index 3, 0 layers give 0, 15 layers
                // give 10.
                int layerIndex = layerCount > 10 ? 10 : Math.Max(0, layerCount - 1);
                var createdLayer = LayerFactory.Instance.CreateLayer(new Uri(outputRasterPath), map, layerIndex, "");
                if (!(createdLayer is RasterLayer rasterLayer))
                {
                    return;
                }

                CIMRasterColorizer colorizer = rasterLayer.GetColorizer();
                // Natural breaks are only set when the created colorizer is a classify colorizer;
                // any other colorizer is left as created.
                if (colorizer is CIMRasterClassifyColorizer classifier)
                {
                    classifier.ClassificationMethod = ArcGIS.Core.CIM.ClassificationMethod.NaturalBreaks;
                    rasterLayer.SetColorizer(classifier);
                }
            });
        }

        private static async Task RemoveLayerAsync(Map map, Layer layer)
        {
            await QueuedTask.Run(() => map.RemoveLayer(layer));
        }

        /// <summary>
        /// Checks run in order: asset service and registration info, model info, junctions, active
        /// map. The first missing item decides the message, and an active map view is required.
        /// </summary>
        private static ContourMapRuntimeState ResolveRuntime()
        {
            AssetService assetService = AssetService.GetInstance();
            AssetRegInfo assetRegInfo = assetService?.AssetRegInfo;
            if (assetService == null || assetRegInfo == null)
            {
                return ContourMapRuntimeState.Fail("Asset project data is not available.");
            }

            WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
            if (modelInfo == null)
            {
                return ContourMapRuntimeState.Fail("The digital twin is empty.");
            }

            if (modelInfo.Junctions == null || modelInfo.Junctions.Count < 1)
            {
                return ContourMapRuntimeState.Fail("Junction data is empty.");
            }

            Map map = MapView.Active?.Map;
            if (map == null)
            {
                return ContourMapRuntimeState.Fail("ArcGIS map is not available.");
            }

            return ContourMapRuntimeState.Ok(assetRegInfo, modelInfo, map);
        }

        /// <summary>
        /// Failed results always report zero points and an empty layer name, but still carry the
        /// fixed raster name.
        /// </summary>
        private static ContourMapCreateResult Fail(
            ContourMapCreateRequest request,
            string field,
            string failureReason,
            int scopeCount = 0,
            int skippedCount = 0,
            string outputRasterPath = "",
            string idwTool = "",
            bool is3DAnalystAvailable = false,
            int? errorCode = null)
        {
            return new ContourMapCreateResult
            {
                Success = false,
                Field = field,
                Scope = request.Scope,
                ScopeCount = scopeCount,
                PointCount = 0,
                SkippedCount = skippedCount,
                OutputRasterName = OutputRasterName,
                OutputRasterPath = outputRasterPath,
                LayerName = string.Empty,
                IdwTool = idwTool,
                Is3DAnalystAvailable = is3DAnalystAvailable,
                ErrorCode = errorCode,
                FailureReason = failureReason
            };
        }

        /// <summary>
        /// Success true comes only from Ok, which ResolveRuntime calls after checking that all
        /// three references are present. Fail leaves them null, so callers check Success before
        /// using them.
        /// </summary>
        private sealed class ContourMapRuntimeState
        {
            private ContourMapRuntimeState(
                bool success,
                string message,
                AssetRegInfo assetRegInfo,
                WaterModelInfo modelInfo,
                Map map)
            {
                Success = success;
                Message = message;
                AssetRegInfo = assetRegInfo;
                ModelInfo = modelInfo;
                Map = map;
            }

            public bool Success { get; }
            public string Message { get; }
            public AssetRegInfo AssetRegInfo { get; }
            public WaterModelInfo ModelInfo { get; }
            public Map Map { get; }

            public static ContourMapRuntimeState Ok(AssetRegInfo assetRegInfo, WaterModelInfo modelInfo, Map map)
            {
                return new ContourMapRuntimeState(true, string.Empty, assetRegInfo, modelInfo, map);
            }

            public static ContourMapRuntimeState Fail(string message)
            {
                return new ContourMapRuntimeState(false, message, null, null, null);
            }
        }
    }
}
