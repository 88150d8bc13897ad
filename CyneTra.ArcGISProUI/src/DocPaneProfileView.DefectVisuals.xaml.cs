/*
 * Builds and restyles the 3D defect visuals of the pipe and manhole profile view, and links each
 * defect description to its inspection, record IDs and survey length. RegisterDefectVisual copies
 * the fill, diameter, material, overlay stroke and label style of each visual that belongs to a
 * defect into m_pDefectVisualStates. ResetDefectVisualState later uses that copy to put the
 * selected defect back as it was, and ClearDefectVisualStates resets first and then empties every
 * lookup. PopulatePipeDefectListFromInspectionData fills the list and those lookups from the
 * visible inspections. The distance helpers turn a survey distance into a display distance along
 * the pipe, then into a render X coordinate. They clamp values that overshoot the pipe length by
 * less than one unit and reject larger overshoots.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using CyneTra.Core.Survey;
using HelixToolkit.Wpf;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using Material = System.Windows.Media.Media3D.Material;
using Model3DGroup = System.Windows.Media.Media3D.Model3DGroup;
using Path = System.IO.Path;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Windows.Size;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using Vector = System.Windows.Vector;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace CyneTra.ArcGISProUI
{
    public partial class DocPaneProfileView : UserControl
    {
        /// <summary>
        /// Builds the thin tube for the far side of a pipe defect. ApplyPipeDefectDepthCue colours
        /// it first. If that leaves a solid fill, the fill is swapped for the same colour at alpha
        /// 70, that colour is used for both materials, and a screen overlay of the path is added
        /// with the same brush. If the fill is not solid, the tube keeps what the depth cue set and
        /// gets no overlay.
        /// </summary>
        private TubeVisual3D CreateBackSideShadowDefect(Point3DCollection path, int defectScore, Point3D fallbackPoint)
        {
            var backDefect = new TubeVisual3D
            {
                Path = path,
                Diameter = 0.05,
                AddCaps = false
            };

            // This has to run before the brush check below, because the shadow colour is read from
            // the fill this call sets.
            ApplyPipeDefectDepthCue(backDefect, defectScore, fallbackPoint);
            if (backDefect.Fill is SolidColorBrush backBrush)
            {
                var shadowColor = Color.FromArgb(70, backBrush.Color.R, backBrush.Color.G, backBrush.Color.B);
                var shadowBrush = CreateFrozenBrush(shadowColor);
                var shadowMaterial = MaterialHelper.CreateMaterial(shadowColor);
                backDefect.Fill = shadowBrush;
                backDefect.Material = shadowMaterial;
                backDefect.BackMaterial = shadowMaterial;
                AddBackPipeDefectOverlay(path, shadowBrush, 4);
            }

            return backDefect;
        }

        /// <summary>
        /// Builds the far-side tube of a manhole defect. The path is pushed outward by 0.9 ×
        /// diameter and the tube is 0.8 × diameter thick, coloured with the score colour at alpha
        /// 150. For example, diameter 0.5 gives an offset of 0.45 and a tube 0.4 thick. The overlay
        /// is stored under the tube in _manholeBackShadowOverlayByVisual so that
        /// RegisterDefectVisual can find it and save its stroke.
        /// </summary>
        private TubeVisual3D CreateManholeBackSideShadowDefect(Point3DCollection path, int defectScore, double diameter)
        {
            var backDefect = new TubeVisual3D
            {
                Path = OffsetManholePathOutward(path, diameter * 0.9),
                Diameter = diameter * 0.8,
                AddCaps = false
            };

            var brush = GetDefectScoreBrush(defectScore);
            var shadowColor = Color.FromArgb(150, brush.Color.R, brush.Color.G, brush.Color.B);
            var shadowBrush = CreateFrozenBrush(shadowColor);
            var shadowMaterial = MaterialHelper.CreateMaterial(shadowColor);
            backDefect.Fill = shadowBrush;
            backDefect.Material = shadowMaterial;
            backDefect.BackMaterial = shadowMaterial;
            // Passes the already offset path, so the overlay follows the shifted tube and not the
            // original path.
            var manholeOverlay = AddBackManholeDefectOverlay(backDefect.Path, shadowBrush, 4);
            if (manholeOverlay != null)
            {
                _manholeBackShadowOverlayByVisual[backDefect] = manholeOverlay;
            }
            return backDefect;
        }

        /// <summary>
        /// Moves each point away from the Z axis within its XY plane and keeps Z. For example,
        /// point (3,4,z) with offset 0.45 has unit radial (0.6,0.8) and becomes (3.27,4.36,z). A
        /// null or empty path, or an offset of zero or less, returns the same collection and builds
        /// no new one.
        /// </summary>
        private Point3DCollection OffsetManholePathOutward(Point3DCollection path, double offset)
        {
            if (path == null || path.Count < 1 || offset <= 0)
            {
                return path;
            }

            Point3DCollection offsetPath = new Point3DCollection(path.Count);
            foreach (Point3D point in path)
            {
                Vector3D radial = new Vector3D(point.X, point.Y, 0);
                // A point within 0.001 of the axis (squared length 1e-6) has no defined outward
                // direction, so it is copied unchanged.
                if (radial.LengthSquared <= 0.000001)
                {
                    offsetPath.Add(point);
                    continue;
                }

                radial.Normalize();
                offsetPath.Add(point + radial * offset);
            }

            return offsetPath;
        }

        /// <summary>
        /// Restores the selected defect's visuals from the values saved in RegisterDefectVisual.
        /// Each extra list is indexed in parallel with its saved fills, diameters, materials or
        /// strokes, because they were built from the same list. The selection is cleared even when
        /// the defect has no saved state.
        /// </summary>
        private void ResetDefectVisualState()
        {
            if (m_pSelectedDefect != null &&
                m_pDefectVisualStates.TryGetValue(m_pSelectedDefect, out DefectVisualState state))
            {
                state.Visual.Fill = state.Fill;
                state.Visual.Diameter = state.Diameter;
                if (state.SecondaryVisual != null)
                {
                    state.SecondaryVisual.Fill = state.SecondaryFill;
                    state.SecondaryVisual.Diameter = state.SecondaryDiameter;
                }

                if (state.ExtraVisuals != null)
                {
                    for (int i = 0; i < state.ExtraVisuals.Count; i++)
                    {
                        state.ExtraVisuals[i].Fill = state.ExtraFills[i];
                        state.ExtraVisuals[i].Diameter = state.ExtraDiameters[i];
                    }
                }

                if (state.ExtraModelVisuals != null)
                {
                    for (int i = 0; i < state.ExtraModelVisuals.Count; i++)
                    {
                        SetModelVisualMaterial(state.ExtraModelVisuals[i], state.ExtraModelMaterials[i]);
                    }
                }

                if (state.ManholeBackShadowOverlays != null)
                {
                    for (int i = 0; i < state.ManholeBackShadowOverlays.Count; i++)
                    {
                        state.ManholeBackShadowOverlays[i].Stroke = state.ManholeBackShadowStrokes[i];
                        state.ManholeBackShadowOverlays[i].Thickness = state.ManholeBackShadowThicknesses[i];
                    }

                    // Overlay strokes and thicknesses are screen elements, so a redraw is
                    // scheduled once they change. When both overlay kinds exist, this is scheduled
                    // twice.
                    SchedulePipeBackShadowOverlayUpdate();
                }

                if (state.ManholeScreenArcOverlays != null)
                {
                    for (int i = 0; i < state.ManholeScreenArcOverlays.Count; i++)
                    {
                        state.ManholeScreenArcOverlays[i].Stroke = state.ManholeScreenArcStrokes[i];
                        state.ManholeScreenArcOverlays[i].Thickness = state.ManholeScreenArcThicknesses[i];
                    }

                    SchedulePipeBackShadowOverlayUpdate();
                }

                if (state.LabelVisual != null)
                {
                    state.LabelVisual.Foreground = state.LabelForeground;
                    state.LabelVisual.FontSize = state.LabelFontSize;
                }
            }

            m_pSelectedDefect = null;
        }

        /// <summary>
        /// Resets first, while the selected defect's state is still in the dictionary. Clearing
        /// first would leave its highlighted styling on screen.
        /// </summary>
        private void ClearDefectVisualStates()
        {
            ResetDefectVisualState();
            m_pDefectVisualStates.Clear();
            m_pDefectInspectionLookup.Clear();
            m_pDefectSurveyLengthLookup.Clear();
            m_pDefectInspectionIdLookup.Clear();
            m_pDefectConditionIdLookup.Clear();
        }

        /// <summary>
        /// Drops the draft rehab selection, the saved states and the list items, then refreshes the
        /// cost summary, the cost button and the distance label. Passing null to the label means
        /// nothing is selected.
        /// </summary>
        private void ClearDraftRehabVisualStates()
        {
            m_pSelectedDraftRehab = null;
            m_pDraftRehabVisualStates.Clear();
            lstDraftRehab?.Items.Clear();
            UpdateDraftRehabSummaryCost();
            UpdateDraftRehabCostCalculationButtonState();
            UpdateSelectedDraftRehabDistanceLabel(null);
        }

        /// <summary>
        /// Takes the middle path point as index Count/2: 5 points give index 2, and 4 points also
        /// give index 2. An empty or missing path falls back to the given point.
        /// </summary>
        private static Point3D GetSelectionPoint(TubeVisual3D defect, Point3D fallbackPoint)
        {
            if (defect?.Path != null && defect.Path.Count > 0)
            {
                return defect.Path[defect.Path.Count / 2];
            }

            return fallbackPoint;
        }

        /// <summary>
        /// Saves the current look of every visual that belongs to a defect so the selection
        /// highlight can be undone later. Calling it again for the same description replaces the
        /// earlier entry. Nothing is saved when description is null or when both defect and
        /// secondaryVisual are null.
        /// </summary>
        private void RegisterDefectVisual(CondtionDescription description, TubeVisual3D defect, Point3D labelPosition,
            string labelText, BillboardTextVisual3D labelVisual = null, TubeVisual3D secondaryVisual = null,
            IReadOnlyList<TubeVisual3D> extraVisuals = null,
            IReadOnlyList<ModelVisual3D> extraModelVisuals = null,
            double? startDistance = null,
            double? endDistance = null,
            IReadOnlyList<ManholeScreenArcOverlay> manholeScreenArcOverlays = null)
        {
            // When there is no main tube, the secondary tube stands in as the primary visual.
            TubeVisual3D visibleState = defect ?? secondaryVisual;
            if (description == null || visibleState == null)
                return;

            var extraVisualList = new List<TubeVisual3D>();
            if (extraVisuals != null)
            {
                foreach (var visual in extraVisuals)
                {
                    // Leaves out extras that are the primary or the secondary visual, so no visual
                    // is saved, and later restored, twice.
                    if (visual != null && !ReferenceEquals(visual, visibleState) &&
                        !ReferenceEquals(visual, secondaryVisual))
                    {
                        extraVisualList.Add(visual);
                    }
                }
            }

            var extraModelVisualList = extraModelVisuals?.Where(item => item != null).ToList() ?? new List<ModelVisual3D>();
            var manholeOverlays = new List<ManholeBackShadowOverlay>();
            // Collects the manhole shadow overlays that CreateManholeBackSideShadowDefect
            // registered for any of these tubes. An overlay shared by two tubes is added only
            // once.
            foreach (var visual in new[] { visibleState, secondaryVisual }.Concat(extraVisualList))
            {
                if (visual != null && _manholeBackShadowOverlayByVisual.TryGetValue(visual, out var overlay) &&
                    overlay != null && !manholeOverlays.Contains(overlay))
                {
                    manholeOverlays.Add(overlay);
                }
            }

            var manholeArcOverlays = manholeScreenArcOverlays?.Where(item => item != null).ToList() ?? new List<ManholeScreenArcOverlay>();

            m_pDefectVisualStates[description] = new DefectVisualState
            {
                Visual = visibleState,
                Fill = visibleState.Fill,
                Diameter = visibleState.Diameter,
                SecondaryVisual = ReferenceEquals(visibleState, secondaryVisual) ? null : secondaryVisual,
                SecondaryFill = ReferenceEquals(visibleState, secondaryVisual) ? null : secondaryVisual?.Fill,
                SecondaryDiameter = ReferenceEquals(visibleState, secondaryVisual) ? 0 : secondaryVisual?.Diameter ?? 0,
                ExtraVisuals = extraVisualList,
                ExtraFills = extraVisualList.Select(item => item.Fill).ToList(),
                ExtraDiameters = extraVisualList.Select(item => item.Diameter).ToList(),
                ExtraModelVisuals = extraModelVisualList,
                ExtraModelMaterials = extraModelVisualList.Select(GetModelVisualMaterial).ToList(),
                ManholeBackShadowOverlays = manholeOverlays,
                ManholeBackShadowStrokes = manholeOverlays.Select(item => item.Stroke).ToList(),
                ManholeBackShadowThicknesses = manholeOverlays.Select(item => item.Thickness).ToList(),
                ManholeScreenArcOverlays = manholeArcOverlays,
                ManholeScreenArcStrokes = manholeArcOverlays.Select(item => item.Stroke).ToList(),
                ManholeScreenArcThicknesses = manholeArcOverlays.Select(item => item.Thickness).ToList(),
                Score = GetDefectScoreBucket(description.Score),
                LabelPosition = labelPosition,
                LabelText = labelText,
                LabelVisual = labelVisual,
                LabelForeground = labelVisual?.Foreground,
                LabelFontSize = labelVisual?.FontSize ?? 10,
                SelectionPoint = GetSelectionPoint(visibleState, labelPosition),
                SelectionPath = visibleState.Path?.ToList() ?? new List<Point3D> { labelPosition },
                StartDistance = startDistance ?? description.Distance,
                EndDistance = endDistance ?? description.Distance
            };
        }

        /// <summary>
        /// Moves every part of the defect to the end of its layer: the primary and secondary tubes,
        /// the extra tubes, the model visuals and the label. Does nothing when the state or its
        /// primary visual is null.
        /// </summary>
        private void BringDefectVisualToFront(DefectVisualState state)
        {
            if (state?.Visual == null)
            {
                return;
            }

            BringVisualToFront(state.Visual);
            if (state.SecondaryVisual != null)
            {
                BringVisualToFront(state.SecondaryVisual);
            }

            if (state.ExtraVisuals != null)
            {
                foreach (var visual in state.ExtraVisuals)
                {
                    BringVisualToFront(visual);
                }
            }

            if (state.ExtraModelVisuals != null)
            {
                foreach (var visual in state.ExtraModelVisuals)
                {
                    BringVisualToFront(visual);
                }
            }


            if (state.LabelVisual != null)
            {
                BringVisualToFront(state.LabelVisual);
            }
        }

        /// <summary>
        /// Returns null when the visual's content is not a GeometryModel3D. SetModelVisualMaterial
        /// then ignores that null on reset.
        /// </summary>
        private static Material GetModelVisualMaterial(ModelVisual3D visual)
        {
            return (visual?.Content as GeometryModel3D)?.Material;
        }

        /// <summary>
        /// Sets the front and back material to the same value. A null material or non-geometry
        /// content leaves the visual unchanged.
        /// </summary>
        private static void SetModelVisualMaterial(ModelVisual3D visual, Material material)
        {
            if (!(visual?.Content is GeometryModel3D geometryModel) || material == null)
            {
                return;
            }

            geometryModel.Material = material;
            geometryModel.BackMaterial = material;
        }

        /// <summary>
        /// Gives a flash frame a near-opaque white. Otherwise it uses the complement of the score
        /// colour at alpha 230; for example, a score colour of (255,0,0) gives (0,255,255).
        /// </summary>
        private Material CreateHighlightedDefectSurfaceMaterial(int score, bool flash)
        {
            if (flash)
            {
                return MaterialHelper.CreateMaterial(Color.FromArgb(235, 255, 255, 255));
            }

            Color color = GetDefectScoreBrush(score).Color;
            return MaterialHelper.CreateMaterial(Color.FromArgb(230, InvertColorChannel(color.R), InvertColorChannel(color.G), InvertColorChannel(color.B)));
        }

        /// <summary>The channel's complement, so a highlight stands out from its score colour.</summary>
        private static byte InvertColorChannel(byte channel) => (byte)(255 - channel);

        /// <summary>
        /// Removing and re-adding a child moves it to the end of that collection, so it is drawn
        /// after its siblings. The layers are checked in order: front, back, draft rehab, then
        /// sortingVisual1. Only the first layer that holds the visual is changed, and a visual in
        /// none of them stays where it is.
        /// </summary>
        private void BringVisualToFront(Visual3D visual)
        {
            if (visual == null)
            {
                return;
            }

            if (_pipeFrontDefectLayer != null && _pipeFrontDefectLayer.Children.Contains(visual))
            {
                _pipeFrontDefectLayer.Children.Remove(visual);
                _pipeFrontDefectLayer.Children.Add(visual);
                return;
            }

            if (_pipeBackDefectLayer != null && _pipeBackDefectLayer.Children.Contains(visual))
            {
                _pipeBackDefectLayer.Children.Remove(visual);
                _pipeBackDefectLayer.Children.Add(visual);
                return;
            }

            if (_pipeDraftRehabLayer != null && _pipeDraftRehabLayer.Children.Contains(visual))
            {
                _pipeDraftRehabLayer.Children.Remove(visual);
                _pipeDraftRehabLayer.Children.Add(visual);
                return;
            }

            if (sortingVisual1 != null && sortingVisual1.Children.Contains(visual))
            {
                sortingVisual1.Children.Remove(visual);
                sortingVisual1.Children.Add(visual);
            }
        }

        /// <summary>
        /// Saves the surveyed length at the time of registration, so GetDefectSurveyLength can
        /// return it without reading the inspection again.
        /// </summary>
        private void RegisterDefectInspection(CondtionDescription description, CyneTra.Core.Survey.Inspection inspection)
        {
            if (description == null || inspection == null)
                return;

            m_pDefectInspectionLookup[description] = inspection;
            m_pDefectSurveyLengthLookup[description] = GetInspectionSurveyedLength(inspection);
        }

        private void RegisterDefectRecordKeys(CondtionDescription description, long inspectionId, long conditionId)
        {
            if (description == null)
                return;

            m_pDefectInspectionIdLookup[description] = inspectionId;
            m_pDefectConditionIdLookup[description] = conditionId;
        }

        /// <summary>
        /// Combines both IDs with a colon; for example, inspection 12 and condition 7 give "12:7".
        /// </summary>
        private static string GetDefectRecordKey(long inspectionId, long conditionId)
        {
            return $"{inspectionId}:{conditionId}";
        }

        /// <summary>
        /// Copies the condition's fields into a new description. The description text is filled in
        /// only when the code is non-empty and present in m_pPipeDefectCodeDict; otherwise it stays
        /// unset.
        /// </summary>
        private CondtionDescription CreatePipeConditionDescription(CyneTra.Core.Survey.Condition condition)
        {
            if (condition == null)
                return null;

            CondtionDescription description = new CondtionDescription
            {
                Distance = condition.Distance,
                Code = condition.Code,
                Continuous = condition.Continuous,
                Clock_At_From = condition.Clock_At_From,
                Clock_To = condition.Clock_To,
                Image = condition.Image,
                Image_Loc = condition.Image_Loc,
                Score = condition.Score
            };

            if (m_pPipeDefectCodeDict != null &&
                !string.IsNullOrEmpty(description.Code) &&
                m_pPipeDefectCodeDict.ContainsKey(description.Code))
            {
                description.Description = m_pPipeDefectCodeDict[description.Code].Description;
            }

            return description;
        }

        /// <summary>
        /// Adds one list row per coded condition of each visible inspection and registers its
        /// inspection and record keys. It returns the new descriptions keyed by inspection and
        /// condition ID. If there are no current inspections, it returns an empty map and adds
        /// nothing.
        /// </summary>
        private Dictionary<string, CondtionDescription> PopulatePipeDefectListFromInspectionData()
        {
            var addedConditions = new Dictionary<string, CondtionDescription>(StringComparer.OrdinalIgnoreCase);

            if (m_pCurrentPipeInspections == null || m_pCurrentPipeInspections.Count == 0)
            {
                return addedConditions;
            }

            foreach (var inspection in GetVisiblePipeInspections())
            {
                if (inspection?.Conditions == null)
                {
                    continue;
                }

                foreach (var condition in inspection.Conditions)
                {
                    // Conditions with a blank PACP_Code are not listed. A null condition is
                    // skipped here as well.
                    if (condition == null || string.IsNullOrWhiteSpace(condition.PACP_Code))
                    {
                        continue;
                    }

                    var description = CreatePipeConditionDescription(condition);
                    if (description == null)
                    {
                        continue;
                    }

                    RegisterDefectInspection(description, inspection);
                    RegisterDefectRecordKeys(description, condition.InspectionID, condition.ConditionID);
                    lstView.Items.Add(description);
                    // If two conditions share a key, the later one replaces the earlier one in the
                    // returned map, but both stay in the list.
                    addedConditions[GetDefectRecordKey(condition.InspectionID, condition.ConditionID)] = description;
                }
            }

            return addedConditions;
        }

        /// <summary>
        /// Uses the cached length if it is positive. Otherwise it recomputes from the linked
        /// inspection, and without one it uses the current m_rLength. A null defect gives 0.
        /// </summary>
        private double GetDefectSurveyLength(CondtionDescription defect)
        {
            if (defect == null)
                return 0;

            if (m_pDefectSurveyLengthLookup.TryGetValue(defect, out var surveyLength) && surveyLength > 0)
                return surveyLength;

            if (m_pDefectInspectionLookup.TryGetValue(defect, out var inspection) && inspection != null)
                return GetInspectionSurveyedLength(inspection);

            return m_rLength;
        }

        /// <summary>
        /// Only a defect with a known inspection changes the current inspection and length.
        /// Otherwise the current state is kept.
        /// </summary>
        private void UpdateCurrentInspectionFromDefect(CondtionDescription defect)
        {
            if (defect == null)
                return;

            if (m_pDefectInspectionLookup.TryGetValue(defect, out var inspection) && inspection != null)
            {
                m_pInspection = inspection;
                m_rLength = GetInspectionSurveyedLength(inspection);
                UpdateVideoInspectionIndicator();
            }
        }

        /// <summary>
        /// Makes the defect's inspection current. It returns true only when the inspection changed
        /// and its resolved media URI is non-empty and differs, ignoring case, from the player's
        /// current media. A defect with no inspection returns false and changes nothing.
        /// </summary>
        private bool UpdateInspectionAndMediaFromDefect(CondtionDescription defect)
        {
            if (defect == null)
            {
                return false;
            }

            if (!m_pDefectInspectionLookup.TryGetValue(defect, out CyneTra.Core.Survey.Inspection inspection) || inspection == null)
            {
                return false;
            }

            bool inspectionChanged = !ReferenceEquals(m_pInspection, inspection);
            m_pInspection = inspection;
            m_rLength = GetInspectionSurveyedLength(inspection);
            UpdateVideoInspectionIndicator();

            bool mediaChanged = false;
            if (inspectionChanged)
            {
                string inspectionMediaLocation = GetInspectionVideoLocation(inspection);
                if (string.IsNullOrWhiteSpace(inspectionMediaLocation))
                {
                    // If the inspection has no video location of its own, the asset registry's
                    // default video location is used.
                    inspectionMediaLocation = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.VideoLocation;
                }

                TryGetCachedUri(inspectionMediaLocation, inspection.VideoName, true, out Uri inspectionMediaUri);
                string inspectionMedia = inspectionMediaUri?.ToString();
                string currentMedia = _mediaPlayer?.Media?.Mrl;

                // If no URI was resolved, inspectionMedia is null, so mediaChanged stays false
                // even though the video is still assigned.
                mediaChanged = !string.IsNullOrWhiteSpace(inspectionMedia) &&
                    !string.Equals(currentMedia, inspectionMedia, StringComparison.OrdinalIgnoreCase);
                AssignInspectionVideo(inspection.VideoName, inspectionMediaLocation, false);
            }

            return mediaChanged;
        }

        /// <summary>
        /// Saves the defect as the pending sync target and replaces any earlier one. When
        /// waitForMediaLength is true, the sync waits for a later call to
        /// TryApplyPendingDefectTimelineSync.
        /// </summary>
        private void QueueDefectTimelineSync(CondtionDescription defect, bool waitForMediaLength = false)
        {
            _pendingDefectTimelineSync = defect;
            if (!waitForMediaLength)
            {
                TryApplyPendingDefectTimelineSync();
            }
        }

        private void TryApplyPendingDefectTimelineSync()
        {
            if (_pendingDefectTimelineSync == null)
            {
                return;
            }

            // A slider maximum of zero or less means the timeline has no length yet, so the
            // pending defect is kept for a later try.
            if (timelineSlider.Maximum <= 0)
            {
                return;
            }

            CondtionDescription defect = _pendingDefectTimelineSync;
            // The pending field is cleared before syncing, so each queued defect is applied only
            // once.
            _pendingDefectTimelineSync = null;
            SyncDistanceToDefect(defect);
        }

        private static double GetDistance(Point first, Point second)
        {
            double dx = first.X - second.X;
            double dy = first.Y - second.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Projects the point onto the segment, clamps t to [0,1] and measures the distance to that
        /// point. For segment (0,0)-(4,0): point (2,3) gives t=0.5, projection (2,0) and distance
        /// 3. Point (6,1) gives t=1.5, clamped to 1, projection (4,0) and distance √5 ≈ 2.24.
        /// </summary>
        private static double GetDistanceToSegment(Point point, Point start, Point end)
        {
            double dx = end.X - start.X;
            double dy = end.Y - start.Y;
            // A zero-length segment cannot be divided by, so the distance to its start point is
            // used instead.
            if (Math.Abs(dx) < double.Epsilon && Math.Abs(dy) < double.Epsilon)
            {
                return GetDistance(point, start);
            }

            double t = ((point.X - start.X) * dx + (point.Y - start.Y) * dy) / (dx * dx + dy * dy);
            if (t < 0) t = 0;
            if (t > 1) t = 1;

            Point projection = new Point(start.X + t * dx, start.Y + t * dy);
            return GetDistance(point, projection);
        }

        /// <summary>
        /// Transforms two points one radius from the centre, along Y and along Z, measures their 2D
        /// distance from the projected centre and doubles the larger one. For example, diameter 0.2
        /// under a uniform scale of 10 gives radius 0.1, both distances 1, and a result of 2. A
        /// diameter of zero or less returns 0.
        /// </summary>
        private static double GetProjectedDiameter(Matrix3D transform, Point3D centerPoint, double diameter)
        {
            if (diameter <= 0) return 0;

            Point center2d = new Point(centerPoint.X, centerPoint.Y);
            // If the matrix has no inverse, the centre's untransformed X and Y are used as the 2D
            // centre.
            if (transform.HasInverse)
            {
                Point3D projectedCenter = transform.Transform(centerPoint);
                center2d = new Point(projectedCenter.X, projectedCenter.Y);
            }

            double radius = diameter / 2;
            Point3D point1 = transform.Transform(new Point3D(centerPoint.X, centerPoint.Y + radius, centerPoint.Z));
            Point3D point2 = transform.Transform(new Point3D(centerPoint.X, centerPoint.Y, centerPoint.Z + radius));

            double dist1 = GetDistance(center2d, new Point(point1.X, point1.Y));
            double dist2 = GetDistance(center2d, new Point(point2.X, point2.Y));
            return Math.Max(dist1, dist2) * 2;
        }

        /// <summary>
        /// Uses the inspection's surveyed length if it is positive, otherwise the pipe length if
        /// that is positive, otherwise 0.
        /// </summary>
        private double GetInspectionSurveyedLength(CyneTra.Core.Survey.Inspection inspection)
        {
            if (inspection == null)
            {
                return 0;
            }

            if (inspection.Length_Surveyed > 0)
            {
                return inspection.Length_Surveyed;
            }

            return m_rPipeLength > 0 ? m_rPipeLength : 0;
        }

        /// <summary>
        /// For an upstream inspection the distance is measured from the far end. With length 100, a
        /// distance of 30 becomes 70. A result that overshoots either end by less than 1 is
        /// clamped: -0.4 becomes 0, and 100.5 becomes 100. An overshoot of 1 or more, such as 101.2
        /// or -1.5, returns false.
        /// </summary>
        private bool TryGetPipeDisplayDistance(double distance, CyneTra.Core.Survey.Inspection inspection, out double displayDistance)
        {
            double totalHalfLength = m_rPipeLength > 0 ? m_rPipeLength : m_rLength;

            displayDistance = distance;
            if (inspection != null && inspection.IsUpstream() && totalHalfLength > 0)
            {
                displayDistance = totalHalfLength - distance;
            }

            if (displayDistance < 0)
            {
                if (Math.Abs(displayDistance) >= 1)
                {
                    return false;
                }

                displayDistance = 0;
            }

            if (totalHalfLength > 0 && displayDistance > totalHalfLength)
            {
                if (displayDistance - totalHalfLength >= 1)
                {
                    return false;
                }

                displayDistance = totalHalfLength;
            }

            return true;
        }

        /// <summary>
        /// Accepts distances strictly below length + 1. With length 100, 100.9 passes and 101
        /// fails. If the length is unknown (zero or less), every condition passes.
        /// </summary>
        private bool IsConditionInsidePipeTolerance(CyneTra.Core.Survey.Condition condition)
        {
            if (condition == null)
            {
                return false;
            }

            double totalHalfLength = m_rPipeLength > 0 ? m_rPipeLength : m_rLength;
            if (totalHalfLength <= 0)
            {
                return true;
            }

            return condition.Distance < totalHalfLength + 1;
        }

        /// <summary>
        /// Applies the same length + 1 rule as IsConditionInsidePipeTolerance, but to a
        /// description's distance.
        /// </summary>
        private bool IsDefectInsidePipeTolerance(CondtionDescription defect)
        {
            if (defect == null)
            {
                return false;
            }

            double totalHalfLength = m_rPipeLength > 0 ? m_rPipeLength : m_rLength;
            if (totalHalfLength <= 0)
            {
                return true;
            }

            return defect.Distance < totalHalfLength + 1;
        }

        /// <summary>
        /// The message is shown only when a pipe length is known and a defect is given.
        /// </summary>
        private void ShowDefectOutsidePipeMessage(CondtionDescription defect)
        {
            double totalHalfLength = m_rPipeLength > 0 ? m_rPipeLength : m_rLength;
            if (totalHalfLength > 0 && defect != null)
            {
                MessageBox.Show($"Defect distance {FormatDistanceValue(defect.Distance, true)} exceeds pipe length {FormatDistanceValue(totalHalfLength, true)} and will not be drawn in HoloView.");
            }
        }

        /// <summary>
        /// A distance outside tolerance is pinned to 0 for an upstream inspection and to the full
        /// length otherwise.
        /// </summary>
        private double GetPipeDisplayDistance(double distance, CyneTra.Core.Survey.Inspection inspection)
        {
            if (TryGetPipeDisplayDistance(distance, inspection, out double displayDistance))
            {
                return displayDistance;
            }

            double totalHalfLength = m_rPipeLength > 0 ? m_rPipeLength : m_rLength;
            return inspection != null && inspection.IsUpstream() ? 0 : totalHalfLength;
        }

        /// <summary>
        /// Scales the display distance from [0, m_rPipeLength] onto [-L/2, L/2], then keeps it the
        /// inset away from each end. With m_rPipeLength 50 and L 10, a distance of 25 gives 0, and
        /// a distance of 0 gives -5, which is clamped to -4.92.
        /// </summary>
        private double GetPipeRenderX(double displayDistance, double totalPipeLength, double inset = 0.08)
        {
            double renderX = displayDistance * totalPipeLength / m_rPipeLength - totalPipeLength / 2.0;
            double minRenderX = -totalPipeLength / 2.0 + inset;
            double maxRenderX = totalPipeLength / 2.0 - inset;
            if (renderX < minRenderX) return minRenderX;
            if (renderX > maxRenderX) return maxRenderX;
            return renderX;
        }

        /// <summary>
        /// The condition is not used; the call goes straight to the overload without it.
        /// </summary>
        private double GetPipeRenderX(double displayDistance, double totalPipeLength, CyneTra.Core.Survey.Condition condition, double inset = 0.08)
        {
            return GetPipeRenderX(displayDistance, totalPipeLength, inset);
        }
    }
}
