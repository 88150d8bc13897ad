/*
 * Links defect, draft rehab and manhole picks in the profile view to features on the ArcGIS Pro
 * map, and supplies the screen-space hit testing and the highlight and flash styling for defect
 * visuals in the 3D view. Map work runs inside QueuedTask.Run. The defect and draft rehab
 * highlighters first clear selection on their layers, then build a where clause from the item's
 * identity fields, resolve a single object ID, and select and flash it. Failures in the
 * highlighters are swallowed. Hit-test helpers project 3D points through a Matrix3D, drop Z, and
 * return a 2D distance, with double.MaxValue meaning nothing to hit. The flash animation
 * alternates the flashed and highlighted styles and uses a request counter to stop when a newer
 * flash or a different selection takes over.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Data;
using ArcGIS.Core.CIM;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using CyneTra.Core;
using CyneTra.Core.Survey;
using CyneTra.Core.Rehab;
using CyneTra.Core.Utl;
using CyneTra.Core.License;  // 로그인한 사용자 정보 사용을 위해
using CyneTra.ModelModule;
using CyneTra.AquaView.WebHost;
using CyneTra.Mcp;
using HelixToolkit.Wpf;
using System.Windows.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// DockPane profilesection UI.<para/>
    /// DockPane-hosted visualize inspection file information.<para/>
    /// Element3D 기반 interactive (회전, zoom, mouse 이동).
    /// </summary>
    public partial class DocPaneProfileView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Selects and flashes the map feature for a defect; passing null only clears the defect
        /// layers' selection. Because this is async void, the catch below is the only thing that
        /// stops an exception inside the queued work from escaping unobserved.
        /// </summary>
        private async void HighlightDefectFeatureOnMapAsync(CondtionDescription? defect)
        {
            if (MapView.Active?.Map is null)
                return;

            // In junction drawing mode, defect highlights are removed and nothing new is selected.
            if (m_bDrawJunction)
            {
                await ClearHighlightedDefectFeaturesOnMapAsync();
                return;
            }

            // Uses the inspection the defect was recorded under when the lookup has it, and
            // otherwise falls back to the current m_pInspection.
            Inspection? defectInspection;
            Inspection? inspection = defect != null && m_pDefectInspectionLookup.TryGetValue(defect, out defectInspection)
                ? defectInspection
                : m_pInspection;

            try
            {
                // Layer, table and cursor calls must run on the QueuedTask thread, so all of the
                // lookup and selection work happens inside this lambda.
                await QueuedTask.Run(() =>
                {
                    // Clears every defect layer first, so at most one defect stays selected and a
                    // null defect or a failed lookup below leaves the map with no defect
                    // selection.
                    foreach (string layerName in DefectMapLayerNames)
                    {
                        foreach (FeatureLayer selectedLayer in MapView.Active.Map.FindLayers(layerName, true).OfType<FeatureLayer>())
                        {
                            selectedLayer.ClearSelection();
                        }
                    }

                    if (defect == null || inspection == null)
                        return;

                    // The defect's layer type decides which single layer is searched; only the
                    // first layer found with that name is used.
                    DefectMapLayerType layerType = GetDefectMapLayerType(defect);
                    FeatureLayer? featureLayer = MapView.Active.Map.FindLayers(GetDefectMapLayerName(layerType), true).OfType<FeatureLayer>().FirstOrDefault();
                    // A hidden layer is skipped, but its selection has already been cleared above.
                    if (featureLayer == null || !featureLayer.IsVisible)
                        return;

                    using Table? table = featureLayer.GetTable();
                    if (table == null)
                        return;

                    // The clause is built against this table's schema; a blank clause means the
                    // defect cannot be identified, so no query is run.
                    string? whereClause = BuildDefectMapWhereClause(table.GetDefinition(), defect, inspection);
                    if (string.IsNullOrWhiteSpace(whereClause))
                        return;

                    // -1 is the "not found" value checked below; only the first matching row is
                    // read, even when several rows match.
                    long objectId = -1;
                    QueryFilter queryFilter = new QueryFilter { WhereClause = whereClause };
                    using (RowCursor rowCursor = table.Search(queryFilter, false))
                    {
                        if (rowCursor.MoveNext())
                        {
                            using Feature? feature = rowCursor.Current as Feature;
                            if (feature != null)
                                objectId = feature.GetObjectID();
                        }
                    }

                    // Continuous defects that have no exact match fall back to a nearest-feature
                    // search; other layer types stop here.
                    if (objectId < 0 && layerType == DefectMapLayerType.Continuous)
                        objectId = FindNearestContinuousFeatureObjectId(table, table.GetDefinition(), defect, inspection);

                    if (objectId < 0)
                        return;

                    // Replaces the layer selection with the single object ID, then flashes it in
                    // the active view.
                    featureLayer.Select(new QueryFilter { ObjectIDs = new List<long> { objectId } });
                    MapView.Active.FlashFeature(featureLayer, objectId);
                });
            }
            catch
            {
                // Defect selection highlighting is best-effort and should not block UI interactions.
            }
        }

        /// <summary>
        /// Builds the query that finds draft rehab candidates. Each clause is added only when the
        /// table has the field and the value is not blank. When AssetID is blank, the current pipe
        /// ID is used instead. For example, with AssetID "P1", blank InspectionIDs, InspectionID 7
        /// and method "X", the strict form is "AssetID = 'P1' AND InspectionIDs = '7' AND
        /// DraftRehabMethod = 'X'". With useTextIds false it becomes "AssetID = 'P1' AND
        /// DraftRehabMethod = 'X' AND InspectionID = 7", plus a Code clause when Code is set. The
        /// method returns null when no clause applies.
        /// </summary>
        private string? BuildDraftRehabCandidateWhereClause(TableDefinition? definition, DraftRehabResult draftRehab, bool useTextIds = true)
        {
            if (definition == null || draftRehab == null)
                return null;

            List<string> clauses = new List<string>();
            string assetId = string.IsNullOrWhiteSpace(draftRehab.AssetID) ? GetCurrentPipeId() : draftRehab.AssetID;

            if (HasField(definition, "AssetID") && !string.IsNullOrWhiteSpace(assetId))
                clauses.Add("AssetID = '" + EscapeSqlString(assetId) + "'");

            // When InspectionIDs is blank, the numeric InspectionID stands in as text; an
            // InspectionID of 0 or less gives an empty string, so that clause is skipped.
            string inspectionIds = string.IsNullOrWhiteSpace(draftRehab.InspectionIDs)
                ? (draftRehab.InspectionID > 0 ? draftRehab.InspectionID.ToString(CultureInfo.InvariantCulture) : string.Empty)
                : draftRehab.InspectionIDs;

            // Set when a text identity clause (InspectionIDs or ConditionIDs) was added; it
            // decides whether the numeric InspectionID and Code clauses are appended.
            bool hasStrongIdentity = false;
            if (useTextIds && HasField(definition, "InspectionIDs") && !string.IsNullOrWhiteSpace(inspectionIds))
            {
                clauses.Add("InspectionIDs = '" + EscapeSqlString(inspectionIds) + "'");
                hasStrongIdentity = true;
            }

            if (useTextIds && HasField(definition, "ConditionIDs") && !string.IsNullOrWhiteSpace(draftRehab.ConditionIDs))
            {
                clauses.Add("ConditionIDs = '" + EscapeSqlString(draftRehab.ConditionIDs) + "'");
                hasStrongIdentity = true;
            }

            if (HasField(definition, "DraftRehabMethod") && !string.IsNullOrWhiteSpace(draftRehab.DraftRehabMethod))
                clauses.Add("DraftRehabMethod = '" + EscapeSqlString(draftRehab.DraftRehabMethod) + "'");

            // With a text identity present, the query is returned without the numeric InspectionID
            // and Code clauses.
            if (hasStrongIdentity)
                return clauses.Count > 0 ? string.Join(" AND ", clauses) : null;

            // The numeric ID is written unquoted; the text values elsewhere are quoted and passed
            // through EscapeSqlString.
            if (HasField(definition, "InspectionID") && draftRehab.InspectionID > 0)
                clauses.Add($"InspectionID = {draftRehab.InspectionID}");

            if (HasField(definition, "Code") && !string.IsNullOrWhiteSpace(draftRehab.Code))
                clauses.Add("Code = '" + EscapeSqlString(draftRehab.Code) + "'");

            return clauses.Count > 0 ? string.Join(" AND ", clauses) : null;
        }

        /// <summary>
        /// Tries the strict query that includes the text ID fields first. If that yields no feature
        /// or no clause, it retries with useTextIds false for a looser match. It returns -1 when
        /// both passes fail.
        /// </summary>
        private long FindNearestDraftRehabFeatureObjectId(Table table, TableDefinition? definition, DraftRehabResult draftRehab)
        {
            string? whereClause = BuildDraftRehabCandidateWhereClause(definition, draftRehab, true);
            long objectId = FindNearestDraftRehabFeatureObjectId(table, definition, draftRehab, whereClause);
            if (objectId >= 0)
                return objectId;

            return FindNearestDraftRehabFeatureObjectId(table, definition, draftRehab, BuildDraftRehabCandidateWhereClause(definition, draftRehab, false));
        }

        /// <summary>
        /// Scans every feature matching the clause and keeps the one with the lowest score. The
        /// score is the absolute Distance difference plus the absolute Length difference, plus
        /// 100000 when ConditionIDs differs ignoring case. Missing or unreadable values fall back
        /// to the draft's own value, so they add 0. For example, with a draft at Distance 10 and
        /// Length 2, feature A at 11/2 scores 1, while B at 10/2 with other ConditionIDs scores
        /// 100000, so A wins. On equal scores the first feature is kept.
        /// </summary>
        private long FindNearestDraftRehabFeatureObjectId(Table table, TableDefinition? definition, DraftRehabResult draftRehab, string? whereClause)
        {
            // A blank clause returns -1 without querying, so an empty filter never matches the
            // whole table.
            if (string.IsNullOrWhiteSpace(whereClause))
                return -1;

            QueryFilter queryFilter = new QueryFilter { WhereClause = whereClause };
            long bestObjectId = -1;
            // Starts at MaxValue so the first feature with a finite score always becomes the best
            // candidate.
            double bestScore = double.MaxValue;

            using (RowCursor rowCursor = table.Search(queryFilter, false))
            {
                while (rowCursor.MoveNext())
                {
                    using Feature? feature = rowCursor.Current as Feature;
                    if (feature == null)
                        continue;

                    double score = 0;
                    if (HasField(definition, "Distance"))
                        score += Math.Abs(ReadDoubleField(feature, "Distance", draftRehab.Distance) - draftRehab.Distance);
                    if (HasField(definition, "Length"))
                        score += Math.Abs(ReadDoubleField(feature, "Length", draftRehab.Length) - draftRehab.Length);
                    if (HasField(definition, "ConditionIDs") && !string.IsNullOrWhiteSpace(draftRehab.ConditionIDs))
                    {
                        string conditionIds = CyneTra.Core.Utl.StringHandling.DBObj2Str(feature["ConditionIDs"]);
                        if (!string.Equals(conditionIds, draftRehab.ConditionIDs, StringComparison.OrdinalIgnoreCase))
                            score += 100000;
                    }

                    if (score < bestScore)
                    {
                        bestScore = score;
                        bestObjectId = feature.GetObjectID();
                    }
                }
            }

            return bestObjectId;
        }

        /// <summary>
        /// Reads a field as a double using the invariant culture, so a value such as "3.5" parses
        /// the same on every locale. A null row, a blank name, a null or DBNull value, a missing
        /// field or a conversion error all return the fallback, because every exception is caught.
        /// </summary>
        private static double ReadDoubleField(Row row, string fieldName, double fallback)
        {
            if (row == null || string.IsNullOrWhiteSpace(fieldName))
                return fallback;

            try
            {
                object? value = row[fieldName];
                if (value == null || value == DBNull.Value)
                    return fallback;

                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return fallback;
            }
        }

        /// <summary>
        /// Selects and flashes the best-matching feature on the draft rehab layer; passing null, or
        /// being in junction mode, only clears that layer's selection. Exceptions are absorbed by
        /// the catch.
        /// </summary>
        private async void HighlightDraftRehabFeatureOnMapAsync(DraftRehabResult? draftRehab)
        {
            if (MapView.Active?.Map is null)
                return;

            try
            {
                await QueuedTask.Run(() =>
                {
                    foreach (FeatureLayer selectedLayer in MapView.Active.Map.FindLayers(DraftRehabMapLayerName, true).OfType<FeatureLayer>())
                    {
                        selectedLayer.ClearSelection();
                    }

                    // This check comes after the clearing step, so junction mode still removes any
                    // earlier draft rehab selection.
                    if (draftRehab == null || m_bDrawJunction)
                        return;

                    FeatureLayer? featureLayer = MapView.Active.Map.FindLayers(DraftRehabMapLayerName, true).OfType<FeatureLayer>().FirstOrDefault();
                    if (featureLayer == null || !featureLayer.IsVisible)
                        return;

                    using Table? table = featureLayer.GetTable();
                    if (table == null)
                        return;

                    // The two-pass nearest search is used here, rather than a single exact query.
                    long objectId = FindNearestDraftRehabFeatureObjectId(table, table.GetDefinition(), draftRehab);
                    if (objectId < 0)
                        return;

                    featureLayer.Select(new QueryFilter { ObjectIDs = new List<long> { objectId } });
                    MapView.Active.FlashFeature(featureLayer, objectId);
                });
            }
            catch
            {
                // Draft Rehab highlighting is best-effort and should not block UI interactions.
            }
        }

        /// <summary>
        /// Clears the selection only on the draft rehab layers. It returns a completed task when
        /// there is no active map. Unlike the highlighters, an exception here reaches the awaiting
        /// caller.
        /// </summary>
        private Task ClearHighlightedDraftRehabFeaturesOnMapAsync()
        {
            if (MapView.Active?.Map is null)
                return Task.CompletedTask;

            return QueuedTask.Run(() =>
            {
                foreach (FeatureLayer featureLayer in MapView.Active.Map.FindLayers(DraftRehabMapLayerName, true).OfType<FeatureLayer>())
                {
                    featureLayer.ClearSelection();
                }
            });
        }

        /// <summary>
        /// Clears the selection on every layer named in DefectMapLayerNames; the defect highlighter
        /// awaits this in junction mode.
        /// </summary>
        private Task ClearHighlightedDefectFeaturesOnMapAsync()
        {
            if (MapView.Active?.Map is null)
                return Task.CompletedTask;

            return QueuedTask.Run(() =>
            {
                foreach (string layerName in DefectMapLayerNames)
                {
                    foreach (FeatureLayer featureLayer in MapView.Active.Map.FindLayers(layerName, true).OfType<FeatureLayer>())
                    {
                        featureLayer.ClearSelection();
                    }
                }
            });
        }

        /// <summary>
        /// Finds the manhole by ID in the junction layer, can zoom to the current pipe, and then
        /// flashes the manhole without changing any selection. It returns early when there is no
        /// ID, no map, no junction ID field, or a missing or hidden junction layer. When the
        /// manhole is not found and zoomToFeature is set, it zooms to the current pipe instead.
        /// </summary>
        private async void HighlightManholeOnMapAsync(string? manholeId, bool zoomToFeature = true)
        {
            if (string.IsNullOrWhiteSpace(manholeId) || MapView.Active?.Map is null)
                return;

            AssetRegInfo? assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            CyneTra.Core.Info.LayerMappingInfo? mappingInfo = assetRegInfo?.GetJunctionLayerMappingInfo();
            if (assetRegInfo == null || mappingInfo == null || string.IsNullOrWhiteSpace(mappingInfo.IDField))
                return;

            FeatureLayer? junctionLayer = AssetModule.AssetModule.GetAssetLayer(assetRegInfo.GetJunctionAssetType());
            if (junctionLayer == null || !junctionLayer.IsVisible)
                return;

            // Set inside the queued lambda and read after it completes, so the pipe zoom fallback
            // runs as a separate awaited call.
            bool zoomToPipeFallback = false;
            try
            {
                await QueuedTask.Run(async () =>
                {
                    // The ID is always compared as a quoted string after escaping, whatever the
                    // field's type.
                    string junctionWhereClause = mappingInfo.IDField + " = '" + EscapeSqlString(manholeId) + "'";
                    using RowCursor? cursor = await LayerWrapper.Search(junctionLayer, junctionWhereClause, string.Empty);
                    if (cursor == null || !cursor.MoveNext())
                    {
                        zoomToPipeFallback = zoomToFeature;
                        return;
                    }

                    using Feature? feature = cursor.Current as Feature;
                    // A row that is not a feature ends the method without a flash and without the
                    // pipe fallback.
                    if (feature == null)
                        return;

                    // The zoom targets the current pipe's geometry rather than the manhole. It is
                    // skipped silently when the pipe ID, mapping, layer, feature or geometry is
                    // missing.
                    if (zoomToFeature)
                    {
                        string pipeId = GetCurrentPipeId();
                        if (!string.IsNullOrWhiteSpace(pipeId))
                        {
                            CyneTra.Core.Info.LayerMappingInfo pipeMappingInfo = assetRegInfo.GetPipeLayerMappingInfo();
                            FeatureLayer? pipeLayer = AssetModule.AssetModule.GetAssetLayer(assetRegInfo.GetPipeAssetType());
                            if (pipeLayer != null && pipeMappingInfo != null && !string.IsNullOrWhiteSpace(pipeMappingInfo.IDField))
                            {
                                string pipeWhereClause = pipeMappingInfo.IDField + " = '" + EscapeSqlString(pipeId) + "'";
                                using RowCursor? pipeCursor = await LayerWrapper.Search(pipeLayer, pipeWhereClause, string.Empty);
                                if (pipeCursor != null && pipeCursor.MoveNext())
                                {
                                    using Feature? pipeFeature = pipeCursor.Current as Feature;
                                    ArcGIS.Core.Geometry.Geometry? pipeGeometry = pipeFeature?.GetShape();
                                    if (pipeGeometry != null && !pipeGeometry.IsEmpty)
                                        AssetModule.AssetModule.ZoomToGeometry(pipeGeometry);
                                }
                            }
                        }
                    }

                    // The manhole is flashed whether or not the pipe zoom happened.
                    MapView.Active.FlashFeature(junctionLayer, feature.GetObjectID());
                });

                if (zoomToPipeFallback)
                    await ZoomToCurrentPipeOnMapAsync(assetRegInfo);
            }
            catch
            {
                // Manhole highlighting is best-effort and should not block UI interactions.
            }
        }

        /// <summary>
        /// Zooms the map to the current pipe's geometry. It returns true only when the pipe feature
        /// is found with a non-empty shape. A missing ID, map, mapping, layer, feature or geometry,
        /// or any exception, gives false. Unlike the junction lookup, the pipe layer's visibility
        /// is not checked.
        /// </summary>
        private async Task<bool> ZoomToCurrentPipeOnMapAsync(AssetRegInfo? assetRegInfo = null)
        {
            string pipeId = GetCurrentPipeId();
            if (string.IsNullOrWhiteSpace(pipeId) || MapView.Active?.Map is null)
                return false;

            // Reuses the caller's AssetRegInfo when given, and otherwise reads it from
            // AssetService.
            assetRegInfo ??= AssetService.GetInstance().AssetRegInfo;
            CyneTra.Core.Info.LayerMappingInfo? pipeMappingInfo = assetRegInfo?.GetPipeLayerMappingInfo();
            if (assetRegInfo == null || pipeMappingInfo == null || string.IsNullOrWhiteSpace(pipeMappingInfo.IDField))
                return false;

            FeatureLayer? pipeLayer = AssetModule.AssetModule.GetAssetLayer(assetRegInfo.GetPipeAssetType());
            if (pipeLayer == null)
                return false;

            try
            {
                return await QueuedTask.Run(async () =>
                {
                    string pipeWhereClause = pipeMappingInfo.IDField + " = '" + EscapeSqlString(pipeId) + "'";
                    using RowCursor? pipeCursor = await LayerWrapper.Search(pipeLayer, pipeWhereClause, string.Empty);
                    if (pipeCursor == null || !pipeCursor.MoveNext())
                        return false;

                    using Feature? pipeFeature = pipeCursor.Current as Feature;
                    ArcGIS.Core.Geometry.Geometry? pipeGeometry = pipeFeature?.GetShape();
                    if (pipeGeometry == null || pipeGeometry.IsEmpty)
                        return false;

                    AssetModule.AssetModule.ZoomToGeometry(pipeGeometry);
                    return true;
                });
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gives the screen distance from the mouse to a defect's pick shape. With no SelectionPath
        /// it uses the projected SelectionPoint; otherwise it uses the projected polyline. The
        /// result is then reduced by each manhole back-shadow overlay's path, so clicking an
        /// overlay also hits the defect. Units are those of the transformed X and Y.
        /// </summary>
        private static double GetPathHitDistance(DefectVisualState state, Matrix3D transform, System.Windows.Point mousePoint)
        {
            double pathDistance = double.MaxValue;
            if (state.SelectionPath == null || state.SelectionPath.Count == 0)
            {
                Point3D center = transform.Transform(state.SelectionPoint);
                pathDistance = GetDistance(mousePoint, new System.Windows.Point(center.X, center.Y));
            }
            else
            {
                pathDistance = GetProjectedPathHitDistance(state.SelectionPath, transform, mousePoint);
            }

            if (state.ManholeBackShadowOverlays != null)
            {
                foreach (ManholeBackShadowOverlay overlay in state.ManholeBackShadowOverlays)
                {
                    // A null overlay Path becomes null through ?. and yields MaxValue, so it never
                    // wins the minimum.
                    pathDistance = Math.Min(pathDistance, GetProjectedPathHitDistance(overlay.Path?.ToList(), transform, mousePoint));
                }
            }

            return pathDistance;
        }

        /// <summary>
        /// Projects each point, drops Z, and takes the minimum over the distances to every vertex
        /// and to every segment between consecutive points. A single point gives a plain point
        /// distance; a null or empty path gives MaxValue.
        /// </summary>
        private static double GetProjectedPathHitDistance(IReadOnlyList<Point3D>? selectionPath, Matrix3D transform, System.Windows.Point mousePoint)
        {
            if (selectionPath == null || selectionPath.Count == 0)
                return double.MaxValue;

            double bestDistance = double.MaxValue;
            System.Windows.Point? previousPoint = null;

            foreach (Point3D point3D in selectionPath)
            {
                Point3D transformedPoint = transform.Transform(point3D);
                var point = new System.Windows.Point(transformedPoint.X, transformedPoint.Y);

                bestDistance = Math.Min(bestDistance, GetDistance(mousePoint, point));
                if (previousPoint.HasValue)
                    bestDistance = Math.Min(bestDistance, GetDistanceToSegment(mousePoint, previousPoint.Value, point));

                previousPoint = point;
            }

            return bestDistance;
        }

        /// <summary>
        /// Gives the Euclidean distance from the point to the nearest edge of the rectangle, and 0
        /// inside or on the border. For example, a rect from (0,0) to (10,10) with a point at
        /// (13,14) gives dx 3, dy 4 and a result of 5.
        /// </summary>
        private static double GetRectHitDistance(Rect rect, System.Windows.Point mousePoint)
        {
            if (rect.Contains(mousePoint))
                return 0.0;

            double dx = 0.0;
            if (mousePoint.X < rect.Left)
                dx = rect.Left - mousePoint.X;
            else if (mousePoint.X > rect.Right)
                dx = mousePoint.X - rect.Right;

            double dy = 0.0;
            if (mousePoint.Y < rect.Top)
                dy = rect.Top - mousePoint.Y;
            else if (mousePoint.Y > rect.Bottom)
                dy = mousePoint.Y - rect.Bottom;

            return Math.Sqrt((dx * dx) + (dy * dy));
        }

        /// <summary>
        /// Approximates hitting a mesh by its projected 2D bounding box, grown by 3 units on every
        /// side. Content that is not a GeometryModel3D with a MeshGeometry3D, or a mesh with no
        /// positions, gives MaxValue. For example, projected X from 10 to 20 and Y from 5 to 8 give
        /// a box from (7,2) to (23,11), and a mouse at (25,5) scores 2.
        /// </summary>
        private static double GetProjectedMeshHitDistance(ModelVisual3D visual, Matrix3D transform, System.Windows.Point mousePoint)
        {
            if (!(visual?.Content is GeometryModel3D geometryModel) ||
                !(geometryModel.Geometry is MeshGeometry3D mesh) ||
                mesh.Positions.Count < 1)
            {
                return double.MaxValue;
            }

            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            foreach (Point3D rawPoint in mesh.Positions)
            {
                Point3D transformed = transform.Transform(rawPoint);
                // Projected points with NaN or infinite X or Y are left out of the bounds.
                if (double.IsNaN(transformed.X) || double.IsNaN(transformed.Y) || double.IsInfinity(transformed.X) || double.IsInfinity(transformed.Y))
                    continue;

                minX = Math.Min(minX, transformed.X);
                minY = Math.Min(minY, transformed.Y);
                maxX = Math.Max(maxX, transformed.X);
                maxY = Math.Max(maxY, transformed.Y);
            }

            // Gives MaxValue when every point was left out or the box has zero width or height, so
            // a mesh that collapses to a line on screen cannot be hit.
            if (minX == double.MaxValue || minY == double.MaxValue || maxX <= minX || maxY <= minY)
                return double.MaxValue;

            Rect rect = new Rect(new System.Windows.Point(minX, minY), new System.Windows.Point(maxX, maxY));
            rect.Inflate(3.0, 3.0);
            return GetRectHitDistance(rect, mousePoint);
        }

        /// <summary>
        /// Grows a diameter by 25%, with at least 0.04 added; values of 0 or less are returned
        /// unchanged. For example, 1.0 becomes 1.25 and 0.1 becomes 0.14; applied twice for the
        /// flash, 0.1 becomes 0.18.
        /// </summary>
        private static double GetHighlightedDiameter(double diameter)
        {
            if (diameter <= 0)
                return diameter;

            return diameter + Math.Max(0.04, diameter * 0.25);
        }

        /// <summary>
        /// Applies the selected style: a fill brush chosen by score and diameters enlarged from the
        /// stored base diameters, so repeated calls do not keep growing them. The primary visual
        /// changes only when the state has neither continuous surface meshes nor screen arc
        /// overlays. ExtraDiameters is read at the same index as ExtraVisuals, so it must have at
        /// least as many entries. Overlays get the score brush at thickness 6.
        /// </summary>
        private void ApplyHighlightedDefectVisualState(DefectVisualState? state)
        {
            if (state == null)
                return;

            Brush highlightedFill = GetDefectScoreBrush(state.Score);
            if (!HasContinuousSurfaceVisual(state) && !HasManholeScreenArcOverlay(state))
            {
                state.Visual.Fill = highlightedFill;
                state.Visual.Diameter = GetHighlightedDiameter(state.Diameter);
            }

            if (state.SecondaryVisual != null)
            {
                state.SecondaryVisual.Fill = highlightedFill;
                state.SecondaryVisual.Diameter = GetHighlightedDiameter(state.SecondaryDiameter);
            }

            if (state.ExtraVisuals != null)
            {
                for (int i = 0; i < state.ExtraVisuals.Count; i++)
                {
                    state.ExtraVisuals[i].Fill = highlightedFill;
                    state.ExtraVisuals[i].Diameter = GetHighlightedDiameter(state.ExtraDiameters[i]);
                }
            }

            if (state.ExtraModelVisuals != null)
            {
                // Continuous surface meshes get the non-flashed variant of the highlight material
                // instead of a fill and diameter.
                Material highlightedMaterial = CreateHighlightedDefectSurfaceMaterial(state.Score, false);
                foreach (ModelVisual3D visual in state.ExtraModelVisuals)
                    SetModelVisualMaterial(visual, highlightedMaterial);
            }

            ApplyManholeBackShadowOverlayState(state, highlightedFill, 6.0);
            ApplyManholeScreenArcOverlayState(state, highlightedFill, 6.0);
        }

        /// <summary>
        /// Applies the flash peak: the same score brush, with diameters enlarged twice over the
        /// base values. Surfaces get the flashed material variant, and overlays turn white at
        /// thickness 8. FlashDefectOnHoloViewAsync alternates this with the highlighted style.
        /// </summary>
        private void ApplyFlashedDefectVisualState(DefectVisualState? state)
        {
            if (state == null)
                return;

            Brush flashedFill = GetDefectScoreBrush(state.Score);
            if (!HasContinuousSurfaceVisual(state) && !HasManholeScreenArcOverlay(state))
            {
                state.Visual.Fill = flashedFill;
                state.Visual.Diameter = GetHighlightedDiameter(GetHighlightedDiameter(state.Diameter));
            }

            if (state.SecondaryVisual != null)
            {
                state.SecondaryVisual.Fill = flashedFill;
                state.SecondaryVisual.Diameter = GetHighlightedDiameter(GetHighlightedDiameter(state.SecondaryDiameter));
            }

            if (state.ExtraVisuals != null)
            {
                for (int i = 0; i < state.ExtraVisuals.Count; i++)
                {
                    state.ExtraVisuals[i].Fill = flashedFill;
                    state.ExtraVisuals[i].Diameter = GetHighlightedDiameter(GetHighlightedDiameter(state.ExtraDiameters[i]));
                }
            }

            if (state.ExtraModelVisuals != null)
            {
                Material flashedMaterial = CreateHighlightedDefectSurfaceMaterial(state.Score, true);
                foreach (ModelVisual3D visual in state.ExtraModelVisuals)
                    SetModelVisualMaterial(visual, flashedMaterial);
            }

            ApplyManholeBackShadowOverlayState(state, System.Windows.Media.Brushes.White, 8.0);
            ApplyManholeScreenArcOverlayState(state, System.Windows.Media.Brushes.White, 8.0);
        }

        /// <summary>
        /// Sets the stroke and thickness on every back-shadow overlay, then schedules one overlay
        /// redraw. It does nothing when the state has no overlays.
        /// </summary>
        private void ApplyManholeBackShadowOverlayState(DefectVisualState? state, Brush stroke, double thickness)
        {
            if (state?.ManholeBackShadowOverlays == null || state.ManholeBackShadowOverlays.Count == 0)
                return;

            foreach (ManholeBackShadowOverlay overlay in state.ManholeBackShadowOverlays)
            {
                overlay.Stroke = stroke;
                overlay.Thickness = thickness;
            }

            SchedulePipeBackShadowOverlayUpdate();
        }

        /// <summary>
        /// Does the same for the screen arc overlays; both kinds share the same scheduled redraw.
        /// </summary>
        private void ApplyManholeScreenArcOverlayState(DefectVisualState? state, Brush stroke, double thickness)
        {
            if (state?.ManholeScreenArcOverlays == null || state.ManholeScreenArcOverlays.Count == 0)
                return;

            foreach (ManholeScreenArcOverlay overlay in state.ManholeScreenArcOverlays)
            {
                overlay.Stroke = stroke;
                overlay.Thickness = thickness;
            }

            SchedulePipeBackShadowOverlayUpdate();
        }

        /// <summary>
        /// A state counts as a continuous surface when it has at least one extra model visual; such
        /// states keep their primary visual unstyled.
        /// </summary>
        private static bool HasContinuousSurfaceVisual(DefectVisualState? state)
        {
            return state?.ExtraModelVisuals != null && state.ExtraModelVisuals.Count > 0;
        }

        private static bool HasManholeScreenArcOverlay(DefectVisualState? state)
        {
            return state?.ManholeScreenArcOverlays != null && state.ManholeScreenArcOverlays.Count > 0;
        }

        /// <summary>
        /// Selects the defect through HighlightDefect, then runs two cycles of flashed and
        /// highlighted styles, each held for 120 ms, about 480 ms in all. It ends highlighted and
        /// brought to the front. It does nothing when the defect has no visual state.
        /// </summary>
        private async Task FlashDefectOnHoloViewAsync(CondtionDescription? defect)
        {
            if (defect == null || !m_pDefectVisualStates.TryGetValue(defect, out DefectVisualState? state))
                return;

            // Each call takes a new token; an older run that sees a different counter value stops,
            // so overlapping clicks do not fight over the styles.
            int flashRequest = ++_defectFlashRequest;

            HighlightDefect(defect);

            for (int i = 0; i < 2; i++)
            {
                // Stops if a newer flash started or the selected defect changed, compared by
                // reference, before styles are touched.
                if (flashRequest != _defectFlashRequest || !ReferenceEquals(m_pSelectedDefect, defect))
                    return;

                ApplyFlashedDefectVisualState(state);
                BringDefectVisualToFront(state);

                await Task.Delay(120);

                // The same check after the delay, since the selection may change while waiting.
                if (flashRequest != _defectFlashRequest || !ReferenceEquals(m_pSelectedDefect, defect))
                    return;

                ApplyHighlightedDefectVisualState(state);

                await Task.Delay(120);
            }

            // The final settle runs only if this run is still current, leaving the defect in its
            // highlighted style.
            if (flashRequest == _defectFlashRequest && ReferenceEquals(m_pSelectedDefect, defect))
            {
                ApplyHighlightedDefectVisualState(state);
                BringDefectVisualToFront(state);
            }
        }
    }
}
