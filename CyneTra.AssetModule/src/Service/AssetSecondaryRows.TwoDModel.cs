/*
 * Builds tabular rows for a 2D model dataset so the secondary-rows reader can expose them. It
 * picks a dataset id, checks that the dataset's Model.json file exists, and loads the model info
 * from the asset service. It then matches the requested table name, ignoring case, to one branch.
 * Each branch turns part of the model info into dictionaries built by Row, paired with a field
 * list from PropertyFields. The "result" branch instead reads an existing 2D output file through
 * the model service, for the mesh that the request's asset id resolves to.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule.Service
{
    internal static partial class AssetSecondaryRows
    {
        /// <summary>
        /// Returns false only when the table name matches none of the branches, so the caller can
        /// try another reader. Every other path returns true with either read filled or reason set,
        /// including when the service, files or model info are missing. Read and reason are never
        /// both set by this method.
        /// </summary>
        private static bool TryReadTwoDModel(
            AssetSecondaryRowsRequest request,
            AssetSecondaryDatasetDescriptor descriptor,
            string table,
            out AssetSecondaryRowsRead read,
            out string reason)
        {
            // Out parameters must be assigned before the first return; null here means "no rows
            // yet" and "no failure yet".
            read = null;
            reason = null;
            var service = CyneTra.Application.AssetService.GetInstance();
            // Returning true with a reason, rather than false, reports a real failure instead of
            // an unknown table.
            if (service == null)
            {
                reason = "AssetService is not available.";
                return true;
            }

            // A blank or whitespace-only request id falls back to the descriptor's default and
            // then to "Base". For example, DatasetId "  " with DefaultDatasetId null gives "Base".
            string datasetId = string.IsNullOrWhiteSpace(request.DatasetId)
                ? descriptor.DefaultDatasetId ?? "Base"
                : request.DatasetId;
            var modelJsonPath = Path.Combine(service.Get2DModelDataPath(false, datasetId), "Model.json");
            // Model.json is checked before Get2DModelInfo is called, so a missing file produces a
            // file-specific reason rather than the generic missing-dataset message.
            if (!File.Exists(modelJsonPath))
            {
                reason = $"No 2D model Model.json is available for dataset '{datasetId}'.";
                return true;
            }

            var modelInfo = service.Get2DModelInfo(datasetId);
            if (modelInfo == null)
            {
                reason = $"No 2D model dataset named '{datasetId}' is available.";
                return true;
            }

            // The configuration table is always exactly one summary row. Null layer lists count as
            // 0. The single wall layer counts as 0 or 1, and the boundary line and point source
            // layers are reported as true/false presence flags.
            if (string.Equals(table, "configuration", StringComparison.OrdinalIgnoreCase))
            {
                var rows = new List<IReadOnlyDictionary<string, object>> { Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("name", modelInfo.Name),
                    ("areaCount", modelInfo.TwoDAreas?.Count ?? 0),
                    ("voidLayerCount", modelInfo.VoidLayers?.Count ?? 0),
                    ("meshAreaLayerCount", modelInfo.MeshAreaLayers?.Count ?? 0),
                    ("breakLineLayerCount", modelInfo.BreakLineLayers?.Count ?? 0),
                    ("wallLayerCount", modelInfo.WallLayer == null ? 0 : 1),
                    ("hasBoundaryLineLayer", modelInfo.BoundaryLineLayer != null),
                    ("hasPointSourceLayer", modelInfo.PointSourceLayer != null),
                    ("source", "AssetService.Get2DModelInfo")) };
                // The field list is taken from the row's own keys, so adding a tuple above adds a
                // column without a second edit. rows[0] always exists in this branch.
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "configuration", rows[0].Keys.ToArray()), rows);
                return true;
            }

            if (string.Equals(table, "twoDAreas", StringComparison.OrdinalIgnoreCase))
            {
                // One row per 2D area, with seq as the 1-based list position. The infiltration
                // type and the P1 to P5 values are fetched by property name through
                // GetPropertyValue rather than by direct member access.
                var rows = (modelInfo.TwoDAreas ?? new List<TwoDAreaInfo>()).Select((item, index) => Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("seq", index + 1),
                    ("boundaryType", DisplayValue(item.Type)),
                    ("level", item.Level),
                    ("timeseries", item.Timeseries),
                    ("ratingCurve", item.RatingCurve),
                    ("area", item.Area),
                    ("defaultInfiltration", DisplayValue(GetPropertyValue(item.Infiltration, "InfilType"))),
                    ("infiltrationP1", GetPropertyValue(item.Infiltration, "P1")),
                    ("infiltrationP2", GetPropertyValue(item.Infiltration, "P2")),
                    ("infiltrationP3", GetPropertyValue(item.Infiltration, "P3")),
                    ("infiltrationP4", GetPropertyValue(item.Infiltration, "P4")),
                    ("infiltrationP5", GetPropertyValue(item.Infiltration, "P5")),
                    ("roughness", item.Roughness),
                    ("initDepth", item.InitDepth),
                    ("maxTimeStep", item.MaxTimeStep),
                    ("conformingDelaunay", item.ConformingDelaunay),
                    ("maxTriangleArea", item.MaxTriangleArea),
                    ("tuningTol", item.TuningTol),
                    ("minMeshArea", item.MinMeshArea),
                    ("minAngle", item.MinAngle),
                    ("cells", item.Cells),
                    ("orificeCoeff", item.OrificeCoeff),
                    ("diameter", item.Diameter),
                    ("rainGage", item.Raingage),
                    ("rain2D", item.Rain2D),
                    ("dem", item.DEM),
                    ("maxDepth", item.MaxDepth),
                    ("source", "TwoDModelInfo.TwoDAreas"))).ToList();
                // With no areas, FirstOrDefault yields null and the field list falls back to the
                // four shared columns. An empty twoDAreas table therefore lacks the area-specific
                // columns.
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "twoDAreas", rows.FirstOrDefault()?.Keys.ToArray() ??
                        new[] { "datasetType", "datasetId", "table", "source" }), rows);
                return true;
            }

            if (string.Equals(table, "voids", StringComparison.OrdinalIgnoreCase))
            {
                // Voids and break lines share the NamedLayerRow shape, so the fixed field list
                // below must stay in step with the keys that NamedLayerRow writes.
                var rows = (modelInfo.VoidLayers ?? new List<VoidLayer>()).Select((item, index) =>
                    NamedLayerRow(descriptor, datasetId, table, index, item.Name, item.Description, item.Layer, "TwoDModelInfo.VoidLayers")).ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "voids", new[] { "datasetType", "datasetId", "table", "seq", "name", "description", "layer", "source" }), rows);
                return true;
            }

            if (string.Equals(table, "landUses", StringComparison.OrdinalIgnoreCase))
            {
                // Land uses come from MeshAreaLayers, one row per layer with a 1-based seq.
                // Infiltration is read the same way as for areas.
                var rows = (modelInfo.MeshAreaLayers ?? new List<MeshAreaLayer>()).Select((item, index) => Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("seq", index + 1),
                    ("name", item.Name),
                    ("description", item.Description),
                    ("layer", item.Layer),
                    ("roughness", item.Roughness),
                    ("elevationOffset", item.ElevationOffset),
                    ("initDepth", item.InitDepth),
                    ("specialMeshing", item.SpecialMeshing),
                    ("maxTriangleArea", item.MaxTriangleArea),
                    ("applyInfiltration", item.ApplyInfiltration),
                    ("infiltrationType", DisplayValue(GetPropertyValue(item.Infiltration, "InfilType"))),
                    ("infiltrationP1", GetPropertyValue(item.Infiltration, "P1")),
                    ("infiltrationP2", GetPropertyValue(item.Infiltration, "P2")),
                    ("infiltrationP3", GetPropertyValue(item.Infiltration, "P3")),
                    ("infiltrationP4", GetPropertyValue(item.Infiltration, "P4")),
                    ("infiltrationP5", GetPropertyValue(item.Infiltration, "P5")),
                    ("source", "TwoDModelInfo.MeshAreaLayers"))).ToList();
                // Same empty-table fallback as twoDAreas: with no layers only the four shared
                // columns are reported.
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "landUses", rows.FirstOrDefault()?.Keys.ToArray() ??
                        new[] { "datasetType", "datasetId", "table", "source" }), rows);
                return true;
            }

            if (string.Equals(table, "breakLines", StringComparison.OrdinalIgnoreCase))
            {
                // Break lines follow the voids pattern and draw from BreakLineLayers.
                var rows = (modelInfo.BreakLineLayers ?? new List<BreakLineLayer>()).Select((item, index) =>
                    NamedLayerRow(descriptor, datasetId, table, index, item.Name, item.Description, item.Layer, "TwoDModelInfo.BreakLineLayers")).ToList();
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "breakLines", new[] { "datasetType", "datasetId", "table", "seq", "name", "description", "layer", "source" }), rows);
                return true;
            }

            if (string.Equals(table, "walls", StringComparison.OrdinalIgnoreCase))
            {
                // The wall layer is a single optional object, so the table has zero or one row.
                // The field list is fixed, so an empty result still reports the full schema.
                var rows = modelInfo.WallLayer == null ? new List<IReadOnlyDictionary<string, object>>() :
                    new List<IReadOnlyDictionary<string, object>> { Row(
                        ("datasetType", descriptor.DatasetType),
                        ("datasetId", datasetId),
                        ("table", table),
                        ("layer", modelInfo.WallLayer.Layer),
                        ("path", modelInfo.WallLayer.Path),
                        ("idField", modelInfo.WallLayer.IDField),
                        ("porousnessField", modelInfo.WallLayer.PorousnessField),
                        ("crestLevelField", modelInfo.WallLayer.CrestLevelField),
                        ("removeGis", modelInfo.WallLayer.RemoveGIS),
                        ("source", "TwoDModelInfo.WallLayer")) };
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "walls", new[] { "datasetType", "datasetId", "table", "layer", "path", "idField", "porousnessField", "crestLevelField", "removeGis", "source" }), rows);
                return true;
            }

            if (string.Equals(table, "boundaryLines", StringComparison.OrdinalIgnoreCase))
            {
                // Boundary lines follow the walls pattern: zero or one row, plus a fixed schema.
                var rows = modelInfo.BoundaryLineLayer == null ? new List<IReadOnlyDictionary<string, object>>() :
                    new List<IReadOnlyDictionary<string, object>> { Row(
                        ("datasetType", descriptor.DatasetType),
                        ("datasetId", datasetId),
                        ("table", table),
                        ("layer", modelInfo.BoundaryLineLayer.Layer),
                        ("idField", modelInfo.BoundaryLineLayer.IDField),
                        ("levelField", modelInfo.BoundaryLineLayer.LevelField),
                        ("tsField", modelInfo.BoundaryLineLayer.TSField),
                        ("rcField", modelInfo.BoundaryLineLayer.RCField),
                        ("removeGis", modelInfo.BoundaryLineLayer.RemoveGIS),
                        ("source", "TwoDModelInfo.BoundaryLineLayer")) };
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "boundaryLines", new[] { "datasetType", "datasetId", "table", "layer", "idField", "levelField", "tsField", "rcField", "removeGis", "source" }), rows);
                return true;
            }

            if (string.Equals(table, "pointSources", StringComparison.OrdinalIgnoreCase))
            {
                // Point sources follow the same zero-or-one row pattern, with a fixed schema.
                var rows = modelInfo.PointSourceLayer == null ? new List<IReadOnlyDictionary<string, object>>() :
                    new List<IReadOnlyDictionary<string, object>> { Row(
                        ("datasetType", descriptor.DatasetType),
                        ("datasetId", datasetId),
                        ("table", table),
                        ("layer", modelInfo.PointSourceLayer.Layer),
                        ("idField", modelInfo.PointSourceLayer.IDField),
                        ("tsField", modelInfo.PointSourceLayer.TSField),
                        ("removeGis", modelInfo.PointSourceLayer.RemoveGIS),
                        ("source", "TwoDModelInfo.PointSourceLayer")) };
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "pointSources", new[] { "datasetType", "datasetId", "table", "layer", "idField", "tsField", "removeGis", "source" }), rows);
                return true;
            }

            if (string.Equals(table, "mesh", StringComparison.OrdinalIgnoreCase))
            {
                // Meshes from every area are flattened into one list. areaSeq and meshSeq are
                // 1-based positions, and meshIndex is a 0-based running count across all areas. If
                // area 1 has 3 meshes and area 2 has 2, the second mesh of area 2 gets areaSeq 2,
                // meshSeq 2 and meshIndex 4.
                var rows = new List<IReadOnlyDictionary<string, object>>();
                foreach (var area in (modelInfo.TwoDAreas ?? new List<TwoDAreaInfo>()).Select((item, index) => new { item, index }))
                    foreach (var mesh in (area.item.Meshes ?? new List<MeshRecord>()).Select((item, index) => new { item, index }))
                    {
                        // The count is read before Add, so the first mesh gets index 0 and each
                        // later mesh gets the next integer. The value is used both as id and as
                        // meshIndex.
                        int meshIndex = rows.Count;
                        rows.Add(Row(
                            ("datasetType", descriptor.DatasetType),
                            ("datasetId", datasetId),
                            ("table", table),
                            ("areaSeq", area.index + 1),
                            ("meshSeq", mesh.index + 1),
                            ("id", meshIndex),
                            ("meshIndex", meshIndex),
                            ("z", mesh.item.Z),
                            ("pointCount", mesh.item.Points?.Count ?? 0),
                            ("source", "TwoDAreaInfo.Meshes")));
                    }
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "mesh", new[] { "datasetType", "datasetId", "table", "areaSeq", "meshSeq", "id", "meshIndex", "z", "pointCount", "source" }), rows);
                return true;
            }

            if (string.Equals(table, "result", StringComparison.OrdinalIgnoreCase))
            {
                // "2D" is appended directly to the returned output path with no separator. The
                // branch only reads an existing file and never produces one.
                var outputPath = service.GetModelOutputPath(datasetId, string.Empty, false) + "2D";
                if (!File.Exists(outputPath))
                {
                    reason = $"2D Modeling result time series requires existing output file '{outputPath}'. This read lane does not run 2D Modeling.";
                    return true;
                }

                // The request's asset id must resolve to a mesh. On failure, the reason set by
                // TryResolveTwoDMesh is returned as-is, with true.
                if (!TryResolveTwoDMesh(modelInfo, request.AssetId, out long meshIndex, out int areaSeq, out int meshSeq, out double resolutionFactor, out reason))
                    return true;

                // These buffers are filled by the reader through ref parameters. The error text
                // stays empty unless the reader sets it.
                var timeSeries = new List<Dictionary<string, float>>();
                double maxDepth = 0d;
                string error = string.Empty;
                var regInfo = service.AssetRegInfo;
                // When AssetRegInfo is null, both the flow precision and the output precision
                // default to 2.
                if (!CyneTra.Application.ModelService.GetInstance().Read2DOutputTSData(
                        outputPath, meshIndex, resolutionFactor, ref maxDepth, ref timeSeries, ref error,
                        regInfo?.FlowPrecision ?? 2, regInfo?.OutputPrecision ?? 2))
                {
                    // The reader's error text is appended so the caller sees why the read failed.
                    reason = $"2D Modeling result reader failed for output file '{outputPath}': {error}";
                    return true;
                }

                // Each time step's dictionary yields one row per variable, and timeStep is the
                // step's 0-based position. For example, 3 steps with 2 variables each give 6 rows
                // with timeStep 0, 0, 1, 1, 2, 2. The single maxDepth value is repeated on every
                // row.
                var rows = timeSeries.SelectMany((step, timeStep) => step.Select(variable => Row(
                    ("datasetType", descriptor.DatasetType),
                    ("datasetId", datasetId),
                    ("table", table),
                    ("timeStep", timeStep),
                    ("objectType", "mesh"),
                    ("objectId", meshIndex.ToString()),
                    ("areaSeq", areaSeq),
                    ("meshSeq", meshSeq),
                    ("meshIndex", meshIndex),
                    ("variable", variable.Key),
                    ("value", variable.Value),
                    ("maxDepth", maxDepth),
                    ("source", "ModelService.Read2DOutputTSData")))).ToList();
                // objectId holds the mesh index as text, and meshIndex holds the same value as a
                // number.
                read = new AssetSecondaryRowsRead(descriptor.SourceName,
                    PropertyFields(descriptor.SourceName, "result", new[] { "datasetType", "datasetId", "table", "timeStep", "objectType", "objectId", "areaSeq", "meshSeq", "meshIndex", "variable", "value", "maxDepth", "source" }), rows);
                return true;
            }

            // Unrecognized table names leave both out values null, so the caller can hand the
            // request to another reader.
            return false;
        }

    }
}
