/*
 * Shows draft rehab records for the current pipe as translucent bands around the 3D pipe, fills
 * the draft rehab list and its total cost, and supplies clock-position geometry for pipe and
 * manhole condition paths. DrawDraftRehabsForCurrentPipe loads records either per condition from
 * the visible inspections or from a per-inspection JSON file, filters them by the chosen methods,
 * maps each distance range onto the model's X axis and builds a band with an optional stacked
 * label. Each record's visual state is kept in m_pDraftRehabVisualStates so
 * ApplyDraftRehabSelection can recolour the record held in m_pSelectedDraftRehab. The manhole
 * helpers turn clock hours into points on a circle and split paths into runs on the camera-facing
 * or far half, using the spin angle and camera direction. Label stacking uses one slot dictionary
 * passed across calls so nearby labels step upward instead of overlapping.
 */
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using HelixToolkit.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace CyneTra.ArcGISProUI
{
    public partial class DocPaneProfileView : UserControl
    {
        /// <summary>
        /// Rebuilds the draft rehab layer, list and cost total from scratch on every call.
        /// totalPipeLength is the model-space length of the pipe; record distances are in the same
        /// units as m_rPipeLength. Passing reuseLoadedData as true keeps the cached
        /// m_pCurrentPipeDraftRehabs when pipe, inspection and display mode are unchanged.
        /// </summary>
        private void DrawDraftRehabsForCurrentPipe(double totalPipeLength, double pipeDiameter, Dictionary<string, int> labelStackSlots = null, bool reuseLoadedData = false)
        {
            // Clearing first means every early return below leaves an empty layer and list and a
            // zero total rather than bands from the previous pipe.
            _pipeDraftRehabLayer?.Children.Clear();
            m_pDraftRehabVisualStates.Clear();
            lstDraftRehab?.Items.Clear();
            // Called here so the total reads zero while nothing is listed; it is called again once
            // the list is filled.
            UpdateDraftRehabSummaryCost();

            if (m_rPipeLength <= 0) return;
            // With method filtering on but no methods chosen, no record could pass
            // IsDraftRehabMethodVisible, so drawing stops before any load.
            if ((_holoViewOptions?.FilterDraftRehabMethods ?? false) && (_holoViewOptions.DraftRehabMethods == null || _holoViewOptions.DraftRehabMethods.Count == 0))
            {
                return;
            }

            var pipeId = GetCurrentPipeId()?.Trim() ?? string.Empty;
            var displayMode = _holoViewOptions?.DraftRehabDisplayMode ?? HoloViewDraftRehabDisplayMode.Merged;
            // Reload when the caller asks for fresh data or when the cached pipe id, inspection
            // name (both compared ignoring case) or display mode differ from the current ones; the
            // cache keys are only updated together with the data.
            bool needsReload = !reuseLoadedData
                || !string.Equals(_loadedPipeDraftRehabPipeId, pipeId, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(_loadedPipeDraftRehabInspectionName, _currentPipeInspectionName, StringComparison.OrdinalIgnoreCase)
                || _loadedPipeDraftRehabDisplayMode != displayMode;
            if (needsReload)
            {
                m_pCurrentPipeDraftRehabs = LoadCurrentPipeDraftRehabResults();
                _loadedPipeDraftRehabPipeId = pipeId ?? string.Empty;
                _loadedPipeDraftRehabInspectionName = _currentPipeInspectionName ?? string.Empty;
                _loadedPipeDraftRehabDisplayMode = displayMode;
            }

            // Sorted by start distance, then method name, so list order and drawing order follow
            // the pipe from its start.
            var records = m_pCurrentPipeDraftRehabs
                .Where(IsDraftRehabMethodVisible)
                .OrderBy(item => item.Distance)
                .ThenBy(item => item.DraftRehabMethod)
                .ToList();

            foreach (var draftRehab in records)
            {
                lstDraftRehab?.Items.Add(draftRehab);

                // Start is clamped to zero and end to the pipe length; e.g. Distance -3, Length 10
                // on a 100-long pipe gives 0..10, and a record starting past the end gives an
                // empty range and is not drawn. Its list entry was already added, so it still
                // counts toward the total.
                var fromDistance = Math.Max(0, draftRehab.Distance);
                var toDistance = Math.Min(m_rPipeLength, fromDistance + Math.Max(0, draftRehab.Length));
                if (toDistance <= fromDistance) continue;

                // Maps distance onto the model X axis with the pipe centred on the origin; e.g. a
                // 100-long pipe drawn 10 units long puts distance 25 at 25*10/100 - 5 = -2.5 and
                // distance 100 at 5.
                var startX = fromDistance * totalPipeLength / m_rPipeLength - (totalPipeLength / 2);
                var endX = toDistance * totalPipeLength / m_rPipeLength - (totalPipeLength / 2);
                var visualState = CreateDraftRehabBandVisual(draftRehab, startX, endX, pipeDiameter / 2, fromDistance, toDistance, labelStackSlots);
                _pipeDraftRehabLayer?.Children.Add(visualState.Visual);
                if (visualState.LabelVisual != null)
                {
                    _pipeDraftRehabLayer?.Children.Add(visualState.LabelVisual);
                }
                // Keyed by the record instance, which is what ApplyDraftRehabSelection compares
                // with the selected record.
                m_pDraftRehabVisualStates[draftRehab] = visualState;
            }

            UpdateDraftRehabSummaryCost();
            // Re-applies the highlight to the new visuals so a selection survives the redraw when
            // the selected object is one of the current records.
            ApplyDraftRehabSelection();
        }

        /// <summary>
        /// Sums Cost over every DraftRehabResult in the list, including records whose range was too
        /// short to draw, and shows it with group separators and no decimals in the current
        /// culture; e.g. 1234.6 and 500 show as 1,735 in an English culture.
        /// </summary>
        private void UpdateDraftRehabSummaryCost()
        {
            if (txtDraftRehabTotalCost == null) return;

            double total = 0;
            if (lstDraftRehab?.Items != null)
            {
                foreach (var record in lstDraftRehab.Items.OfType<DraftRehabResult>())
                {
                    total += record.Cost;
                }
            }

            txtDraftRehabTotalCost.Text = $"Total Cost: {total:N0}";
        }

        /// <summary>
        /// Individual mode builds one record per qualifying inspection condition; any other mode,
        /// including null options, reads the merged JSON results.
        /// </summary>
        private List<DraftRehabResult> LoadCurrentPipeDraftRehabResults()
        {
            return _holoViewOptions?.DraftRehabDisplayMode == HoloViewDraftRehabDisplayMode.Individual
                ? LoadCurrentPipeIndividualDraftRehabResults()
                : LoadCurrentPipeMergedDraftRehabResults();
        }

        /// <summary>
        /// Builds draft rehab records directly from the visible inspections of the current pipe,
        /// pricing each condition's draft method through the active asset type's rehab cost table.
        /// Returns an empty list when there is no pipe id, pipe length, asset registry or cost
        /// table; any exception is logged and the records gathered so far are returned.
        /// </summary>
        private List<DraftRehabResult> LoadCurrentPipeIndividualDraftRehabResults()
        {
            var results = new List<DraftRehabResult>();
            var pipeId = GetCurrentPipeId();
            if (string.IsNullOrWhiteSpace(pipeId) || m_rPipeLength <= 0) return results;

            try
            {
                var assetRegInfo = AssetService.GetInstance()?.AssetRegInfo;
                if (assetRegInfo == null) return results;

                var rehabCosts = AssetService.GetInstance()?.GetRehabCosts(assetRegInfo.GetActiveAssetType());
                if (rehabCosts == null || rehabCosts.Count < 1) return results;

                // Every record is stamped with the pipe's current inspection name, whichever
                // visible inspection it came from.
                var inspectionName = _currentPipeInspectionName;
                foreach (Inspection inspection in GetVisiblePipeInspections())
                {
                    // Only inspections of the current pipe (case-insensitive id match) that have a
                    // conditions collection contribute.
                    if (inspection == null || !inspection.PipeID.StrMatch(pipeId, StringComparison.OrdinalIgnoreCase) || inspection.Conditions == null)
                    {
                        continue;
                    }

                    // Diameter falls back from width to height to 8 whenever a value is zero or
                    // negative, so the cost lookup always gets a positive size.
                    var diameter = inspection.Width;
                    if (diameter <= 0) diameter = inspection.Height;
                    if (diameter <= 0) diameter = 8;

                    foreach (Condition condition in inspection.Conditions)
                    {
                        if (condition == null || string.IsNullOrWhiteSpace(condition.DraftRehabMethod)) continue;
                        // A condition with a Continuous value is used only when that value starts
                        // with F, ignoring case and leading spaces; conditions with a blank
                        // Continuous are always used.
                        if (!string.IsNullOrWhiteSpace(condition.Continuous) && !condition.Continuous.Trim().StartsWith("F", StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // When no cost record matches this method, material and diameter, the
                        // condition is left out entirely.
                        var rehab = AssetModule.AssetModule.GetRehabCostRec(condition.DraftRehabMethod, inspection.Material, diameter, 0, rehabCosts);
                        if (rehab == null) continue;

                        double clockStart = 0, clockEnd = 0;
                        // The two out values become the record's Distance and Length; a
                        // non-positive second value drops the condition.
                        frmPipeInspection.GetDraftConditionRehabPipeRange(inspection, condition, rehab, m_rPipeLength, out clockStart, out clockEnd);
                        if (clockEnd <= 0) continue;

                        results.Add(new DraftRehabResult()
                        {
                            AssetID = inspection.PipeID,
                            InspectionName = inspectionName,
                            InspectionID = inspection.InspectionID,
                            InspectionIDs = inspection.InspectionID > 0 ? inspection.InspectionID.ToString() : string.Empty,
                            ConditionIDs = GetIndividualDraftRehabConditionIds(inspection, condition),
                            Distance = clockStart,
                            Length = clockEnd,
                            Code = GetIndividualDraftRehabCode(inspection, condition),
                            DraftRehabMethod = condition.DraftRehabMethod,
                            Cost = condition.Cost,
                            isConnection = Condition.IsConnection(condition.PACP_Code) ? 1 : 0
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                LogHoloViewIssue("Could not load individual draft rehab HoloView results", exception);
            }

            return results;
        }

        /// <summary>
        /// Lists the condition's own id and, for an F-type continuous condition, the id of the
        /// start condition found by GetStartContinuos. The sorted set drops ids of zero or less and
        /// duplicates and orders ascending, so start 57 and current 42 yield "42,57".
        /// </summary>
        private static string GetIndividualDraftRehabConditionIds(Inspection inspection, Condition condition)
        {
            if (condition == null) return string.Empty;

            var conditionIds = new SortedSet<long>();
            if (!string.IsNullOrWhiteSpace(condition.Continuous) && condition.Continuous.Trim().StartsWith("F", StringComparison.OrdinalIgnoreCase))
            {
                Condition startCondition = inspection?.GetStartContinuos(condition);
                if (startCondition?.ConditionID > 0) conditionIds.Add(startCondition.ConditionID);
            }

            if (condition.ConditionID > 0) conditionIds.Add(condition.ConditionID);

            return string.Join(",", conditionIds);
        }

        /// <summary>
        /// Joins the start condition's code (for F-type continuous conditions) and the condition's
        /// own code in that order, dropping blanks and case-insensitive repeats; e.g. "AB" and "ab"
        /// yield just "AB".
        /// </summary>
        private static string GetIndividualDraftRehabCode(Inspection inspection, Condition condition)
        {
            if (condition == null) return string.Empty;

            var codes = new List<string>();
            if (!string.IsNullOrWhiteSpace(condition.Continuous) && condition.Continuous.Trim().StartsWith("F", StringComparison.OrdinalIgnoreCase))
            {
                Condition startCondition = inspection?.GetStartContinuos(condition);
                if (!string.IsNullOrWhiteSpace(startCondition?.PACP_Code)) codes.Add(startCondition.PACP_Code);
            }

            if (!string.IsNullOrWhiteSpace(condition.PACP_Code)) codes.Add(condition.PACP_Code);

            return string.Join(",", codes
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Distinct(StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Reads the merged results from the inspection's JSON file and keeps records for the
        /// current pipe (case-insensitive) with positive Length. A missing pipe id, inspection name
        /// or file gives an empty list, as does any read or parse error once it is logged.
        /// </summary>
        private List<DraftRehabResult> LoadCurrentPipeMergedDraftRehabResults()
        {
            var results = new List<DraftRehabResult>();
            var sPipeId = GetCurrentPipeId();
            var sInspectionName = _currentPipeInspectionName;
            if (string.IsNullOrWhiteSpace(sPipeId) || string.IsNullOrWhiteSpace(sInspectionName)) return results;

            var filePath = GetDraftRehabJsonFilePath(sInspectionName);
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath)) return results;

            try
            {
                var records = JsonConvert.DeserializeObject<List<DraftRehabResult>>(File.ReadAllText(filePath));
                if (records == null) return results;

                return records.Where(item => item != null
                    && item.AssetID.StrMatch(sPipeId, StringComparison.OrdinalIgnoreCase)
                    && item.Length > 0)
                    .ToList();
            }
            catch (Exception exception)
            {
                LogHoloViewIssue("Could not load draft rehab HoloView results", exception);
                return results;
            }
        }

        /// <summary>
        /// Builds &lt;parent of the asset data folder&gt;\DraftRehab\&lt;inspection name&gt;.json
        /// from the asset data path returned for the arguments shown; returns an empty string when
        /// the name, the data path or its parent is unavailable.
        /// </summary>
        private static string GetDraftRehabJsonFilePath(string sInspectionName)
        {
            if (string.IsNullOrWhiteSpace(sInspectionName)) return string.Empty;

            var sPipeDataPath = AssetService.GetInstance().GetAssetDataPath(8, AssetNameType.None, false);
            if (string.IsNullOrWhiteSpace(sPipeDataPath)) return string.Empty;

            var sRootPath = Directory.GetParent(sPipeDataPath)?.FullName;
            if (string.IsNullOrWhiteSpace(sRootPath)) return string.Empty;

            return Path.Combine(sRootPath, "DraftRehab", sInspectionName + ".json");
        }

        /// <summary>
        /// Null records are hidden; with method filtering off every other record is visible; with
        /// it on, only records whose method is in the chosen list, ignoring case, and none when
        /// that list is empty.
        /// </summary>
        private bool IsDraftRehabMethodVisible(DraftRehabResult pDraftRehab)
        {
            if (pDraftRehab == null) return false;

            var visibleMethods = _holoViewOptions?.DraftRehabMethods;
            if (_holoViewOptions?.FilterDraftRehabMethods != true)
            {
                return true;
            }

            if (visibleMethods == null || visibleMethods.Count < 1)
            {
                return false;
            }

            return visibleMethods.Contains(pDraftRehab.DraftRehabMethod, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds an open tube band around the pipe between fromX and toX and packages it with
        /// normal and selected materials, an optional billboard label and the points used for
        /// picking. The two distances are carried through unchanged into the state.
        /// </summary>
        private DraftRehabVisualState CreateDraftRehabBandVisual(DraftRehabResult pDraftRehab, double fromX, double toX, double pipeRadius, double startDistance, double endDistance, Dictionary<string, int> labelStackSlots = null)
        {
            // Swapping keeps fromX as the smaller value so rows are laid out in increasing X.
            if (toX < fromX)
            {
                var temp = fromX;
                fromX = toX;
                toX = temp;
            }

            // The band radius is slightly larger than the pipe radius so it sits just outside the
            // pipe surface.
            var innerRadius = pipeRadius + 0.012;
            var geoMesh = new MeshGeometry3D();
            const int lengthSegments = 12;
            const int circSegments = 72;
            // Builds a 13 by 73 vertex grid (949 points): each row is a ring at one X, and column
            // 72 repeats column 0's position at a full turn so the seam has its own vertices.
            // Angle 0 puts a vertex at +Z and a quarter turn puts it at -Y.
            for (int row = 0; row <= lengthSegments; row++)
            {
                var tRow = (double)row / lengthSegments;
                var x = fromX + (toX - fromX) * tRow;
                for (int column = 0; column <= circSegments; column++)
                {
                    var tCol = (double)column / circSegments;
                    var angle = 2 * Math.PI * tCol;
                    var y = -innerRadius * Math.Sin(angle);
                    var z = innerRadius * Math.Cos(angle);
                    geoMesh.Positions.Add(new Point3D(x, y, z));
                }
            }

            // Two triangles per grid cell, 12*72*2 = 1728 in all; rows are stride = 73 vertices
            // apart, so i2 and i3 are the neighbours one row further along X.
            var stride = circSegments + 1;
            for (int row = 0; row < lengthSegments; row++)
            {
                for (int column = 0; column < circSegments; column++)
                {
                    var i0 = row * stride + column;
                    var i1 = i0 + 1;
                    var i2 = i0 + stride;
                    var i3 = i2 + 1;
                    geoMesh.TriangleIndices.Add(i0);
                    geoMesh.TriangleIndices.Add(i2);
                    geoMesh.TriangleIndices.Add(i1);
                    geoMesh.TriangleIndices.Add(i1);
                    geoMesh.TriangleIndices.Add(i2);
                    geoMesh.TriangleIndices.Add(i3);
                }
            }

            // Both states share the same RGB with alpha 105 for normal and 190 for selected, so
            // the selected band is more opaque.
            var material = MaterialHelper.CreateMaterial(Color.FromArgb(105, 80, 210, 245));
            var selectedMaterial = MaterialHelper.CreateMaterial(Color.FromArgb(190, 80, 230, 255));
            var labelX = (fromX + toX) / 2;
            // The label starts 0.12 above the band's top at its X midpoint, before any stacking
            // offset.
            var labelPosition = new Point3D(labelX, 0, innerRadius + 0.12);
            BillboardTextVisual3D labelVisual = null;
            if (_holoViewOptions.ShowDraftRehabLabel)
            {
                labelPosition = OffsetPipeLabelForOverlap(labelPosition, labelStackSlots);
                labelVisual = new BillboardTextVisual3D
                {
                    Text = pDraftRehab?.DraftRehabMethod ?? string.Empty,
                    Position = labelPosition,
                    Foreground = Brushes.Black,
                    FontSize = 10
                };
            }

            // The same material on both faces means the band is also drawn when seen from inside.
            var visual = new ModelVisual3D
            {
                Content = new GeometryModel3D
                {
                    Geometry = geoMesh,
                    Material = material,
                    BackMaterial = material
                }
            };
            // The selection point is the final label position after stacking, and the selection
            // path runs along the top of the band from one end to the other.
            return new DraftRehabVisualState
            {
                Visual = visual,
                NormalMaterial = material,
                SelectedMaterial = selectedMaterial,
                LabelVisual = labelVisual,
                LabelForeground = labelVisual?.Foreground,
                LabelFontSize = labelVisual?.FontSize ?? 10,
                LabelPosition = labelPosition,
                SelectionPoint = labelPosition,
                SelectionPath = new List<Point3D>
                {
                    new Point3D(fromX, 0, innerRadius),
                    new Point3D(toX, 0, innerRadius)
                },
                StartDistance = startDistance,
                EndDistance = endDistance
            };
        }

        /// <summary>
        /// Highlights the one visual state whose record is the same instance as
        /// m_pSelectedDraftRehab and restores all others, then refreshes the cost calculation
        /// button. An equal-valued record from a later load does not match.
        /// </summary>
        private void ApplyDraftRehabSelection()
        {
            foreach (var item in m_pDraftRehabVisualStates)
            {
                var isSelected = ReferenceEquals(item.Key, m_pSelectedDraftRehab);
                SetModelVisualMaterial(item.Value.Visual, isSelected ? item.Value.SelectedMaterial : item.Value.NormalMaterial);
                if (isSelected)
                {
                    BringVisualToFront(item.Value.Visual);
                    if (item.Value.LabelVisual != null)
                    {
                        item.Value.LabelVisual.Foreground = Brushes.DodgerBlue;
                        // Enlarges the font by 2 points or 20 percent, whichever is larger: 10
                        // becomes 12 and 20 becomes 24. Because it starts from the stored
                        // LabelFontSize, repeated calls do not keep growing it.
                        item.Value.LabelVisual.FontSize = Math.Max(item.Value.LabelFontSize + 2, item.Value.LabelFontSize * 1.2);
                        BringVisualToFront(item.Value.LabelVisual);
                    }
                }
                else if (item.Value.LabelVisual != null)
                {
                    // Restores the foreground and size captured when the label was created.
                    item.Value.LabelVisual.Foreground = item.Value.LabelForeground;
                    item.Value.LabelVisual.FontSize = item.Value.LabelFontSize;
                }
            }
            UpdateDraftRehabCostCalculationButtonState();
        }

        /// <summary>
        /// Returns 41 points on a unit-diameter ring at X = rDistancePerSec, running from the start
        /// clock to the end clock given by GetPipeClockRange, one clock hour being 30 degrees. E.g.
        /// 12 maps to +Z and 3 to -Y, so a 12-to-3 range sweeps a quarter circle. Returns null for
        /// a null condition.
        /// </summary>
        private Point3DCollection CreateFullPipeClockPath(double rDistancePerSec, Condition pCondition, Inspection inspection)
        {
            if (pCondition == null) return null;

            GetPipeClockRange(pCondition, inspection, out var rFromClock, out var rToClock);
            var startAngle = 2 * Math.PI * rFromClock / 12;
            var endAngle = 2 * Math.PI * rToClock / 12;
            var defaultDiameter = 1.0;
            const int segments = 40;
            var path = new Point3DCollection(segments + 1);
            for (int i = 0; i <= segments; i++)
            {
                var t = (double)i / segments;
                var angle = startAngle + t * (endAngle - startAngle);
                var xPos = rDistancePerSec;
                var yPos = -(defaultDiameter / 2) * Math.Sin(angle);
                var zPos = (defaultDiameter / 2) * Math.Cos(angle);
                path.Add(new Point3D(xPos, yPos, zPos));
            }

            return path;
        }

        /// <summary>
        /// The override angle, when set, replaces the pipe's spin angle for visibility tests.
        /// </summary>
        private double GetPipeVisibilitySpinAngle()
        {
            return _overridePipeVisibilitySpinAngle ?? _pipeSpinAngle;
        }

        /// <summary>
        /// Widens or unwraps the condition's clock range so it always has a drawable span: full
        /// circle becomes 0..12, a single clock step becomes half an hour centred on it, equal ends
        /// widen by 0.1 each way, and an end before the start gets 12 added. Uses the Condition
        /// overloads of the classification checks.
        /// </summary>
        private void GetManholeClockRange(Condition condition, out double fromClock, out double toClock)
        {
            fromClock = condition?.GetFromClock() ?? 0;
            toClock = condition?.GetToClock() ?? 0;
            if (IsFullCircleClockCondition(condition))
            {
                fromClock = 0;
                toClock = 12;
            }
            else if (IsSingleClockStepCondition(condition))
            {
                var clock = fromClock;
                fromClock = clock - 0.25;
                toClock = clock + 0.25;
            }
            else if (fromClock == toClock)
            {
                fromClock -= 0.1;
                toClock += 0.1;
            }
            else if (toClock < fromClock)
            {
                toClock += 12;
            }
        }

        /// <summary>
        /// Same normalisation for manhole conditions. The full-circle test runs first because 0/0
        /// would otherwise fall into the equal-ends case. Examples: 3 to 0 gives 2.75..3.25, 5 to 5
        /// gives 4.9..5.1, and 10 to 2 gives 10..14.
        /// </summary>
        private void GetManholeClockRange(ManholeCondition condition, out double fromClock, out double toClock)
        {
            fromClock = condition?.Clock_At_From ?? 0;
            toClock = condition?.Clock_To ?? 0;
            if (IsFullCircleClockCondition(condition))
            {
                fromClock = 0;
                toClock = 12;
            }
            else if (IsSingleClockStepCondition(condition))
            {
                var clock = fromClock;
                fromClock = clock - 0.25;
                toClock = clock + 0.25;
            }
            else if (fromClock == toClock)
            {
                fromClock -= 0.1;
                toClock += 0.1;
            }
            else if (toClock < fromClock)
            {
                // Ranges passing 12 o'clock end above 12; GetManholeClockPoint still places them
                // correctly because sine and cosine repeat every 12 hours.
                toClock += 12;
            }
        }

        /// <summary>
        /// Both ends at 0 or both at 12 mean the whole circumference.
        /// </summary>
        private bool IsFullCircleClockCondition(ManholeCondition condition)
        {
            if (condition == null) return false;
            var rFromClock = condition.Clock_At_From;
            var rToClock = condition.Clock_To;
            return (rFromClock == 0 && rToClock == 0) || (rFromClock == 12 && rToClock == 12);
        }

        /// <summary>
        /// A start above 0 and up to 12 with a zero end marks a single clock position.
        /// </summary>
        private bool IsSingleClockStepCondition(ManholeCondition condition)
        {
            if (condition == null) return false;
            var rFromClock = condition.Clock_At_From;
            var rToClock = condition.Clock_To;
            return rFromClock > 0 && rFromClock <= 12 && rToClock == 0;
        }

        /// <summary>
        /// Places a clock hour on a horizontal circle at height z: 12 o'clock is +Y, 3 is +X, 6 is
        /// -Y and 9 is -X.
        /// </summary>
        private Point3D GetManholeClockPoint(double clock, double radius, double z)
        {
            var angle = 2 * Math.PI * clock / 12;
            var x = radius * Math.Sin(angle);
            var y = radius * Math.Cos(angle);
            return new Point3D(x, y, z);
        }

        /// <summary>
        /// Clock 9 one unit outside the radius, about (-(radius + 1), 0, z).
        /// </summary>
        private Point3D GetManholeLeftSideLabelPoint(double radius, double z)
        {
            return GetManholeClockPoint(9, radius + 1, z);
        }

        /// <summary>
        /// Stacks pipe labels that fall in the same 0.45-wide X bucket by raising each later one
        /// 0.18 in Z; without a dictionary the position is returned unchanged.
        /// </summary>
        private static Point3D OffsetPipeLabelForOverlap(Point3D labelPosition, Dictionary<string, int> labelStackSlots)
        {
            if (labelStackSlots == null) return labelPosition;
            var slot = ReserveLabelStackSlot(labelStackSlots, labelPosition.X, 0.45);
            return new Point3D(labelPosition.X, labelPosition.Y, labelPosition.Z + (slot * 0.18));
        }

        /// <summary>
        /// Manhole labels are bucketed by their Z in 0.35 steps, then raised 0.18 for each slot
        /// already taken.
        /// </summary>
        private static Point3D OffsetManholeLabelForOverlap(Point3D labelPosition, Dictionary<string, int> labelStackSlots)
        {
            if (labelStackSlots == null) return labelPosition;
            var slot = ReserveLabelStackSlot(labelStackSlots, labelPosition.Z, 0.35);
            return new Point3D(labelPosition.X, labelPosition.Y, labelPosition.Z + (slot * 0.18));
        }

        /// <summary>
        /// Returns how many labels already occupy the bucket of keyValue and counts this one. E.g.
        /// keyValue 1.0 with bucket 0.45 rounds 2.22 to key "2"; the first call returns 0 and
        /// stores 1, the second returns 1 and stores 2. Math.Round's default sends exact midpoints
        /// to the even neighbour.
        /// </summary>
        private static int ReserveLabelStackSlot(Dictionary<string, int> labelStackSlots, double keyValue, double bucketSize)
        {
            // Keeps the divisor positive so a zero or negative bucket size cannot divide by zero
            // or flip buckets.
            var safeBucketSize = Math.Max(0.001, bucketSize);
            var key = Math.Round(keyValue / safeBucketSize).ToString(CultureInfo.InvariantCulture);
            if (!labelStackSlots.TryGetValue(key, out var slot))
            {
                labelStackSlots[key] = 1;
                return 0;
            }

            labelStackSlots[key] = slot + 1;
            return slot;
        }

        /// <summary>
        /// Midpoint of the normalised range, e.g. 10 to 2 normalises to 10..14 and gives 12; a null
        /// condition gives 6 o'clock.
        /// </summary>
        private double GetManholeClockLabelClock(ManholeCondition condition)
        {
            if (condition == null) return 6;
            GetManholeClockRange(condition, out var fromClock, out var toClock);
            return fromClock + ((toClock - fromClock) / 2);
        }

        /// <summary>
        /// Returns the condition's clock arc on a circle at height z with about eight segments per
        /// clock hour and never fewer than six; a full circle (span 12) uses 96 segments and 97
        /// points. Null for a null condition or a non-positive radius.
        /// </summary>
        private Point3DCollection CreateFullManholeClockArcPath(double z, double radius, ManholeCondition condition)
        {
            if (condition == null || radius <= 0) return null;

            GetManholeClockRange(condition, out var rFromClock, out var rToClock);
            // A span of at least 0.1 hour keeps the arc from collapsing to a point.
            var rClockSpan = Math.Max(0.1, rToClock - rFromClock);
            var segments = Math.Max(6, (int)Math.Ceiling(rClockSpan * 8));

            var path = new Point3DCollection(segments + 1);
            for (int i = 0; i <= segments; i++)
            {
                var t = (double)i / segments;
                var clock = rFromClock + (rClockSpan * t);
                path.Add(GetManholeClockPoint(clock, radius, z));
            }

            return path;
        }

        /// <summary>
        /// Runs from height fromZ to toZ at the mid-clock position of the condition, handing both
        /// end points and 50 to the CreatePath overload that takes two points.
        /// </summary>
        private Point3DCollection CreateFullManholeContinuousClockPath(double fromZ, double toZ, double radius, ManholeCondition condition)
        {
            if (condition == null || radius <= 0) return null;

            GetManholeClockRange(condition, out var rFromClock, out var rToClock);
            var labelClock = rFromClock + ((rToClock - rFromClock) / 2);
            return CreatePath(50,
                GetManholeClockPoint(labelClock, radius, fromZ),
                GetManholeClockPoint(labelClock, radius, toZ));
        }

        private List<Point3DCollection> ClipManholePathToFrontHalfSegments(Point3DCollection path)
        {
            return ClipManholePathToVisibilitySegments(path, frontHalf: true);
        }

        private List<Point3DCollection> ClipManholePathToBackHalfSegments(Point3DCollection path)
        {
            return ClipManholePathToVisibilitySegments(path, frontHalf: false);
        }

        /// <summary>
        /// Splits a path into the runs lying on the requested half of the manhole as seen from the
        /// camera. Whenever consecutive points change halves, the crossing point is interpolated
        /// and either ends the current run or starts a new one, so runs meet the boundary exactly.
        /// Paths with fewer than two points give no runs.
        /// </summary>
        private List<Point3DCollection> ClipManholePathToVisibilitySegments(Point3DCollection path, bool frontHalf)
        {
            var visibleSegments = new List<Point3DCollection>();
            if (path == null || path.Count < 2)
            {
                return visibleSegments;
            }

            Point3DCollection currentSegment = null;
            var previousPoint = path[0];
            var previousInVisibleHalf = IsPointInRequestedManholeHalf(previousPoint, frontHalf);
            if (previousInVisibleHalf)
            {
                currentSegment = new Point3DCollection { previousPoint };
            }

            for (int i = 1; i < path.Count; i++)
            {
                var currentPoint = path[i];
                var currentInVisibleHalf = IsPointInRequestedManholeHalf(currentPoint, frontHalf);
                if (previousInVisibleHalf != currentInVisibleHalf)
                {
                    var boundaryPoint = InterpolatePointAtManholeFrontBoundary(previousPoint, currentPoint);
                    if (previousInVisibleHalf)
                    {
                        currentSegment.Add(boundaryPoint);
                        // Each finished run goes through AddPathSegmentIfVisibleLength, as does
                        // the run still open after the loop, which may be null.
                        AddPathSegmentIfVisibleLength(visibleSegments, currentSegment);
                        currentSegment = null;
                    }
                    else
                    {
                        currentSegment = new Point3DCollection { boundaryPoint };
                    }
                }

                if (currentInVisibleHalf)
                {
                    if (currentSegment == null) currentSegment = new Point3DCollection();
                    currentSegment.Add(currentPoint);
                }

                previousPoint = currentPoint;
                previousInVisibleHalf = currentInVisibleHalf;
            }

            AddPathSegmentIfVisibleLength(visibleSegments, currentSegment);
            return visibleSegments;
        }

        /// <summary>
        /// A visibility of exactly zero counts as front, so interpolated boundary points belong to
        /// the front half.
        /// </summary>
        private bool IsPointInRequestedManholeHalf(Point3D point, bool frontHalf)
        {
            var visibilityY = GetManholeVisibilityY(point);
            return frontHalf ? visibilityY <= 0 : visibilityY > 0;
        }

        /// <summary>
        /// Rotates the point's X and Y by the pipe spin angle in degrees and takes the dot product
        /// with the camera's look direction projected onto the XY plane and normalised; negative
        /// values lie on the camera side of the axis. Without a projection camera, or when the look
        /// direction is almost parallel to Z, the view direction defaults to +Y.
        /// </summary>
        private double GetManholeVisibilityY(Point3D point)
        {
            var spinRad = _pipeSpinAngle * Math.PI / 180.0;
            var yRotated = point.X * Math.Cos(spinRad) - point.Y * Math.Sin(spinRad);
            var zRotated = point.X * Math.Sin(spinRad) + point.Y * Math.Cos(spinRad);
            var viewerX = 0.0;
            var viewerZ = 1.0;
            if (viewPort1?.Camera is ProjectionCamera camera)
            {
                var lookDirection = camera.LookDirection;
                var lookLength = Math.Sqrt((lookDirection.X * lookDirection.X) + (lookDirection.Y * lookDirection.Y));
                if (lookLength > 1e-6)
                {
                    viewerX = lookDirection.X / lookLength;
                    viewerZ = lookDirection.Y / lookLength;
                }
            }

            return (yRotated * viewerX) + (zRotated * viewerZ);
        }

        /// <summary>
        /// Visibility is linear in the point's coordinates, so linear interpolation finds where it
        /// reaches zero; e.g. -0.2 at fromPoint and 0.3 at toPoint give t = 0.2 / 0.5 = 0.4. When
        /// both values are nearly equal, fromPoint is returned instead of dividing by almost zero.
        /// </summary>
        private Point3D InterpolatePointAtManholeFrontBoundary(Point3D fromPoint, Point3D toPoint)
        {
            var fromVisibility = GetManholeVisibilityY(fromPoint);
            var toVisibility = GetManholeVisibilityY(toPoint);
            var deltaVisibility = toVisibility - fromVisibility;
            if (Math.Abs(deltaVisibility) < 1e-6)
            {
                return fromPoint;
            }

            var t = -fromVisibility / deltaVisibility;
            return new Point3D(
                fromPoint.X + ((toPoint.X - fromPoint.X) * t),
                fromPoint.Y + ((toPoint.Y - fromPoint.Y) * t),
                fromPoint.Z + ((toPoint.Z - fromPoint.Z) * t));
        }

        /// <summary>
        /// The full ring path for the condition, reduced by ClipPathToFrontHalf.
        /// </summary>
        private Point3DCollection CreatePath(double rDistancePerSec, Condition pCondition, Inspection inspection)
        {
            return ClipPathToFrontHalf(CreateFullPipeClockPath(rDistancePerSec, pCondition, inspection));
        }

        /// <summary>
        /// Maps outline points onto a unit-diameter pipe: X is scaled by rDistancePerSec and
        /// shifted by -5, and Y is read as a clock hour. E.g. (2, 3) with rDistancePerSec 0.5 gives
        /// x = -4, y = -0.5, z about 0.
        /// </summary>
        private Point3DCollection CreatePath(double rDistancePerSec, List<System.Drawing.PointF> pOutline)
        {
            if (pOutline == null || pOutline.Count < 0) return null;

            var defaultDiameter = 1.0;
            var path = new Point3DCollection(pOutline.Count);
            for (int i = 0; i < pOutline.Count; i++)
            {
                var point = pOutline[i];
                var angle = 2 * Math.PI * point.Y / 12;
                var xPos = -5.0 + (point.X * rDistancePerSec);
                var yPos = -(defaultDiameter / 2) * Math.Sin(angle);
                var zPos = (defaultDiameter / 2) * Math.Cos(angle);
                path.Add(new Point3D(xPos, yPos, zPos));
            }

            return path;
        }
    }
}
