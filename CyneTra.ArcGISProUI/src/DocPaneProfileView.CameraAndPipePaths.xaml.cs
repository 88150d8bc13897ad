/*
 * Builds and positions the 3D inspection view: it picks a fixed camera for pipe or manhole
 * (junction) drawing, spins the drawn content, and redraws while keeping the user's camera and
 * spin. The pipe spins about the X axis and the manhole about the vertical Z axis, both by a
 * transform on sortingVisual1. Clock-position conditions are converted into angles, with upstream
 * inspections mirrored, and drawn as centreline paths or surface patches. Paths are clipped into
 * the half facing the viewer and the half behind by the same spin angle. Draft rehab results for
 * the open manhole inspection are listed and drawn as translucent bands around the manhole.
 */
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using Core = ArcGIS.Core;
using Geom = ArcGIS.Core.Geometry;
using Cal = ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Rehab;
using CyneTra.Core.Utl;
using HelixToolkit.Wpf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using LibVLCSharp.Shared;
using LibVLCSharp.WPF;
using System.Text.RegularExpressions;
using LibVLCSharp.Shared.Structures;
using System.Text.Json;
using System.Windows.Media.Animation;
using Condition = CyneTra.Core.Survey.Condition;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Interaction logic for DocPaneProfileView.xaml
    /// </summary>
    public partial class DocPaneProfileView : UserControl
    {
        /// <summary>
        /// Chooses one of four fixed perspective cameras from two flags: manhole versus pipe
        /// drawing, and whether the profile option is checked. After the camera is replaced, the
        /// current spin angle is reapplied to the drawn content.
        /// </summary>
        private void PositionCamara()
        {
            if (m_bDrawJunction)
            {
                if (this.optProfile.IsChecked.Value)
                {
                    // Manhole profile camera: it stands on the negative Y side, looks along +Y and
                    // keeps Z up, so the manhole's vertical Z axis appears upright.
                    viewPort1.Camera = new PerspectiveCamera
                    {
                        Position = new Point3D(0, -25, 0),
                        LookDirection = new Vector3D(0, 15, 0),
                        FieldOfView = 45,
                        UpDirection = new Vector3D(0, 0, 1)
                    };
                }
                else
                {
                    // Other manhole view: the camera is above the model at Z = 30 and looks
                    // straight down, so Y has to serve as the up direction.
                    viewPort1.Camera = new PerspectiveCamera
                    {
                        Position = new Point3D(0, 0, 30),
                        LookDirection = new Vector3D(0, 0, -30),
                        FieldOfView = 45,
                        UpDirection = new Vector3D(0, 1, 0)
                    };
                }
            }
            else
            {
                if (this.optProfile.IsChecked.Value)
                {
                    // Pipe profile camera: same placement as the manhole profile, with a slight
                    // -0.1 Z tilt in the look direction.
                    viewPort1.Camera = new PerspectiveCamera
                    {
                        Position = new Point3D(0, -25, 0),
                        LookDirection = new Vector3D(0, 15, -0.1),
                        FieldOfView = 45,
                        UpDirection = new Vector3D(0, 0, 1)
                    };
                }
                else
                {
                    // Other pipe view: the camera sits on the pipe's X axis at -30 and looks along
                    // +X, the same axis the pipe spins about.
                    viewPort1.Camera = new PerspectiveCamera
                    {
                        Position = new Point3D(-30, 0, 0),
                        LookDirection = new Vector3D(30, 0, 0),
                        FieldOfView = 45,
                        UpDirection = new Vector3D(0, 0, 1)
                    };
                }
            }

            // The spin lives on sortingVisual1, not on the camera, so it survives the camera swap.
            // This call also refreshes the angle label and schedules the overlay position updates.
            ApplyPipeSpinTransform();
        }

        /// <summary>
        /// Copies a camera's settings into a new instance, so a later draw that replaces or changes
        /// viewPort1.Camera cannot alter the saved copy. Any camera that is neither perspective nor
        /// orthographic, or a null camera, gives null.
        /// </summary>
        private static ProjectionCamera CloneCamera(ProjectionCamera camera)
        {
            if (camera is PerspectiveCamera perspectiveCamera)
            {
                return new PerspectiveCamera
                {
                    Position = perspectiveCamera.Position,
                    LookDirection = perspectiveCamera.LookDirection,
                    UpDirection = perspectiveCamera.UpDirection,
                    FieldOfView = perspectiveCamera.FieldOfView,
                    NearPlaneDistance = perspectiveCamera.NearPlaneDistance,
                    FarPlaneDistance = perspectiveCamera.FarPlaneDistance
                };
            }

            if (camera is OrthographicCamera orthographicCamera)
            {
                return new OrthographicCamera
                {
                    Position = orthographicCamera.Position,
                    LookDirection = orthographicCamera.LookDirection,
                    UpDirection = orthographicCamera.UpDirection,
                    Width = orthographicCamera.Width,
                    NearPlaneDistance = orthographicCamera.NearPlaneDistance,
                    FarPlaneDistance = orthographicCamera.FarPlaneDistance
                };
            }

            return null;
        }

        /// <summary>
        /// Redraws the open pipe or manhole inspection without losing the user's view. It snapshots
        /// the camera and spin angle, forces the draw to clip against that angle, then restores
        /// both afterwards. The flags are set before the draw and restored in finally blocks, so a
        /// draw that throws does not leave visibility redraws suppressed.
        /// </summary>
        private void RedrawInspectionPreservingView(bool refreshMedia = false)
        {
            ProjectionCamera currentCamera = CloneCamera(viewPort1.Camera);
            double currentPipeSpinAngle = _pipeSpinAngle;
            bool previousPreserveState = _preservePipeViewDuringDraw;

            // While this override is set, visibility clipping during the draw uses the captured
            // angle.
            _overridePipeVisibilitySpinAngle = currentPipeSpinAngle;
            _suppressPipeVisibilityRedraw = true;
            _preservePipeViewDuringDraw = true;
            // Stops any queued visibility redraw so it cannot fire in the middle of this draw.
            _pipeVisibilityRedrawTimer.Stop();

            try
            {
                try
                {
                    // Manhole drawing uses the manhole inspection; pipe drawing uses the pipe
                    // inspection. Both get m_pFaultViewPipe and the refreshMedia flag.
                    if (m_bDrawJunction)
                        DrawManholeInspection(m_pManholeInspection, m_pFaultViewPipe, true, false, 0, false, refreshMedia, false, true);
                    else
                        DrawInspection(m_pInspection, m_pFaultViewPipe, true, false, 0, false, refreshMedia, true);
                }
                finally
                {
                    // The override and the preserve flag are reset in the inner finally, so they
                    // never outlive the draw, even if it fails.
                    _overridePipeVisibilitySpinAngle = null;
                    _preservePipeViewDuringDraw = previousPreserveState;
                }

                // Reassigned so the angle captured before the draw is the one in effect
                // afterwards, whatever the draw set.
                _pipeSpinAngle = currentPipeSpinAngle;
                UpdatePipeSpinAngleLabel();

                if (currentCamera != null)
                {
                    // Restoring the camera can trigger camera-change handling. For the next 500
                    // ms, visibility redraws are ignored so this restore does not immediately
                    // cause another redraw.
                    _ignorePipeVisibilityRedrawUntil = DateTime.UtcNow.AddMilliseconds(500);
                    viewPort1.Camera = currentCamera;
                    ApplyPipeSpinTransform();
                }
            }
            finally
            {
                // Cleared last and in the outer finally, so suppression always ends, even when the
                // draw or the camera restore throws.
                _suppressPipeVisibilityRedraw = false;
            }
        }

        private void ApplyPipeSpinTransform()
        {
            // The internal-view offset applies only when the internal pipe view is active and the
            // offset exceeds 1e-6 in magnitude. An offset of 0.2 gives a shift of (0, -0.2, 0).
            TranslateTransform3D internalOffsetTransform = IsInternalPipeView() && Math.Abs(_pipeInternalHorizontalOffset) > 0.000001
                ? new TranslateTransform3D(0, -_pipeInternalHorizontalOffset, 0)
                : null;

            // Manhole branch: the content rotates about the vertical Z axis through x = y = 0. The
            // pivot height is the middle of the combined Z extent of all child bounds.
            if (m_bDrawJunction)
            {
                // Keep manhole internal/profile views unmirrored so top/bottom orientation stays stable.
                List<Rect3D> aSortingBounds = sortingVisual1.Children
                    .OfType<ModelVisual3D>()
                    .Select(item => item.Content?.Bounds ?? Rect3D.Empty)
                    .Where(item => !item.IsEmpty)
                    .ToList();

                // With no child that has non-empty bounds, there is nothing to pivot around, so
                // the spin is cleared. Only the distance-scale and clock-reference updates are
                // scheduled.
                if (aSortingBounds.Count < 1)
                {
                    sortingVisual1.Transform = Transform3D.Identity;
                    SchedulePipeDistanceScalePositionUpdate();
                    SchedulePipeClockReferencePositionUpdate();
                    return;
                }

                // Example: child bounds spanning Z -1..2 and 0..4 give rMinZ = -1 and rMaxZ = 4,
                // so the pivot is at Z = 1.5.
                double rMinZ = aSortingBounds.Min(item => item.Z);
                double rMaxZ = aSortingBounds.Max(item => item.Z + item.SizeZ);
                Point3D pCenter = new Point3D(0, 0, (rMinZ + rMaxZ) / 2.0);
                AxisAngleRotation3D pAxisAngle = new AxisAngleRotation3D(new Vector3D(0, 0, 1), _pipeSpinAngle);
                sortingVisual1.Transform = new RotateTransform3D(pAxisAngle, pCenter);

                UpdatePipeSpinAngleLabel();
                SchedulePipeDistanceScalePositionUpdate();
                ScheduleManholeInspectionOverlayUpdate();
                SchedulePipeBackShadowOverlayUpdate();
                SchedulePipeClockReferencePositionUpdate();
                return;
            }

            // Pipe branch: the pivot is the centre of the main pipe's bounding box. When the main
            // pipe has no content, the spin is cleared as in the manhole case.
            Rect3D pBounds = mainPipe.Content?.Bounds ?? Rect3D.Empty;
            if (pBounds.IsEmpty)
            {
                sortingVisual1.Transform = Transform3D.Identity;
                SchedulePipeDistanceScalePositionUpdate();
                SchedulePipeClockReferencePositionUpdate();
                return;
            }

            Point3D pPipeCenter = new Point3D(
                pBounds.X + pBounds.SizeX / 2.0,
                pBounds.Y + pBounds.SizeY / 2.0,
                pBounds.Z + pBounds.SizeZ / 2.0);

            // Spin the pipe as an axis-angle rotation about its centerline.
            AxisAngleRotation3D pPipeAxisAngle = new AxisAngleRotation3D(new Vector3D(1, 0, 0), _pipeSpinAngle);
            RotateTransform3D pPipeSpinTransform = new RotateTransform3D(pPipeAxisAngle, pPipeCenter);

            // In a Transform3DGroup the children apply in order: the spin first, then the offset.
            // The offset is therefore a fixed world-space Y shift that does not rotate with the
            // pipe.
            if (internalOffsetTransform == null)
            {
                sortingVisual1.Transform = pPipeSpinTransform;
            }
            else
            {
                Transform3DGroup pTransformGroup = new Transform3DGroup();
                pTransformGroup.Children.Add(pPipeSpinTransform);
                pTransformGroup.Children.Add(internalOffsetTransform);
                sortingVisual1.Transform = pTransformGroup;
            }
            UpdatePipeSpinAngleLabel();
            SchedulePipeDistanceScalePositionUpdate();
            SchedulePipeBackShadowOverlayUpdate();
            SchedulePipeClockReferencePositionUpdate();
        }

        /// <summary>
        /// Returns at once while the score filter controls are being set from code or the saved
        /// view options are loading. This keeps programmatic changes from re-entering and saving.
        /// </summary>
        private void cmbScoreFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_updatingScoreFilterControls || _loadingHoloViewOptions)
                return;

            NormalizeScoreFilterSelection(sender as ComboBox);
            UpdateScoreFilterFromControls();
            // Before the control is loaded, the filter state is still updated from the controls,
            // but nothing is saved or redrawn.
            if (!IsLoaded)
                return;

            SaveHoloViewOptions();
            RedrawInspectionPreservingView();
        }

        /// <summary>
        /// Returns n evenly spaced points starting at fromPt. Because i runs only to n - 1, toPt
        /// itself is never included. Example: n = 4 from X 0 to X 8 gives X = 0, 2, 4, 6. An n of
        /// zero gives an empty collection.
        /// </summary>
        private Point3DCollection CreatePath(int n, Point3D fromPt, Point3D toPt)
        {
            Point3DCollection path = new Point3DCollection(n);

            for (int i = 0; i < n; i++)
            {
                double X = fromPt.X + (toPt.X - fromPt.X) * i / n;
                double Y = fromPt.Y + (toPt.Y - fromPt.Y) * i / n;
                double Z = fromPt.Z + (toPt.Z - fromPt.Z) * i / n;

                path.Add(new Point3D(X, Y, Z));
            }
            return path;
        }

        /// <summary>
        /// Finds where the segment crosses the plane where the spun Y is zero. The spun Y is linear
        /// in the point, so interpolating the 3D point by the same t lands exactly on that plane.
        /// Example: fromY = -2 and toY = 6 give t = 0.25. If both ends have almost the same Y,
        /// fromPoint is returned.
        /// </summary>
        private Point3D InterpolatePointAtFrontBoundary(Point3D fromPoint, Point3D toPoint, double? visibilitySpinAngle = null)
        {
            double fromY = GetPipeVisibilityY(fromPoint, visibilitySpinAngle);
            double toY = GetPipeVisibilityY(toPoint, visibilitySpinAngle);
            double deltaY = toY - fromY;

            if (Math.Abs(deltaY) < 0.000001)
                return fromPoint;

            double t = -fromY / deltaY;
            return new Point3D(
                fromPoint.X + (toPoint.X - fromPoint.X) * t,
                fromPoint.Y + (toPoint.Y - fromPoint.Y) * t,
                fromPoint.Z + (toPoint.Z - fromPoint.Z) * t);
        }

        /// <summary>
        /// Gives a point's Y after rotating it by the spin angle about the X axis. When no angle is
        /// passed, GetPipeVisibilitySpinAngle supplies it. Example: at 90° the point (x, 0, 1)
        /// gives -1, which puts it in the front half.
        /// </summary>
        private double GetPipeVisibilityY(Point3D point, double? visibilitySpinAngle = null)
        {
            double spinAngle = visibilitySpinAngle ?? GetPipeVisibilitySpinAngle();
            double spinRadians = spinAngle * Math.PI / 180;

            // Match the Helix transform applied to the pipe children: rotate the local model-space
            // point about the spin axis, then use Helix's positive Y depth convention for culling.
            return point.Y * Math.Cos(spinRadians) - point.Z * Math.Sin(spinRadians);
        }

        /// <summary>
        /// Returns only the first visible segment, or null when the path has none.
        /// </summary>
        private Point3DCollection ClipPathToFrontHalf(Point3DCollection path, double? visibilitySpinAngle = null)
        {
            List<Point3DCollection> segments = ClipPathToFrontHalfSegments(path, visibilitySpinAngle);
            return segments.Count > 0 ? segments[0] : null;
        }

        /// <summary>
        /// Same as the front-half version for the back half: only the first segment, or null.
        /// </summary>
        private Point3DCollection ClipPathToBackHalf(Point3DCollection path, double? visibilitySpinAngle = null)
        {
            List<Point3DCollection> segments = ClipPathToBackHalfSegments(path, visibilitySpinAngle);
            return segments.Count > 0 ? segments[0] : null;
        }

        private List<Point3DCollection> ClipPathToFrontHalfSegments(Point3DCollection path, double? visibilitySpinAngle = null)
        {
            return ClipPathToVisibilitySegments(path, visibilitySpinAngle, true);
        }

        private List<Point3DCollection> ClipPathToBackHalfSegments(Point3DCollection path, double? visibilitySpinAngle = null)
        {
            return ClipPathToVisibilitySegments(path, visibilitySpinAngle, false);
        }

        /// <summary>
        /// Walks the path point by point and splits it into runs that lie in the requested half. At
        /// each change of half it inserts the exact boundary point to close one run or open the
        /// next. Example: spun Y values -1, -1, 1, 1 give the front-half run [p0, p1, boundary] and
        /// no other. A null path or one with fewer than two points gives an empty list.
        /// </summary>
        private List<Point3DCollection> ClipPathToVisibilitySegments(Point3DCollection path, double? visibilitySpinAngle, bool frontHalf)
        {
            List<Point3DCollection> visibleSegments = new List<Point3DCollection>();

            if (path == null || path.Count < 2)
                return visibleSegments;

            Point3DCollection currentSegment = null;

            Point3D previousPoint = path[0];
            bool previousIsVisible = IsPointInRequestedPipeHalf(previousPoint, visibilitySpinAngle, frontHalf);

            if (previousIsVisible)
            {
                currentSegment = new Point3DCollection { previousPoint };
            }

            for (int i = 1; i < path.Count; i++)
            {
                Point3D currentPoint = path[i];
                bool currentIsVisible = IsPointInRequestedPipeHalf(currentPoint, visibilitySpinAngle, frontHalf);

                if (previousIsVisible != currentIsVisible)
                {
                    Point3D boundaryPoint = InterpolatePointAtFrontBoundary(previousPoint, currentPoint, visibilitySpinAngle);

                    if (previousIsVisible)
                    {
                        // currentSegment is non-null here: a visible previous point was either the
                        // visible first point or was added to a segment on the previous step.
                        currentSegment.Add(boundaryPoint);
                        AddPathSegmentIfVisibleLength(visibleSegments, currentSegment);
                        currentSegment = null;
                    }
                    else
                    {
                        // Entering the requested half opens a new run at the crossing point; the
                        // current point is added just below.
                        currentSegment = new Point3DCollection { boundaryPoint };
                    }
                }

                if (currentIsVisible)
                {
                    if (currentSegment == null)
                        currentSegment = new Point3DCollection();

                    currentSegment.Add(currentPoint);
                }

                previousPoint = currentPoint;
                previousIsVisible = currentIsVisible;
            }

            // Flushes the run that is still open when the path ends inside the requested half.
            AddPathSegmentIfVisibleLength(visibleSegments, currentSegment);
            return visibleSegments;
        }

        private bool IsPointInRequestedPipeHalf(Point3D point, double? visibilitySpinAngle, bool frontHalf)
        {
            double pointY = GetPipeVisibilityY(point, visibilitySpinAngle);
            // A spun Y of exactly zero counts as front. The back half is strictly positive, so
            // every point falls into exactly one half.
            return frontHalf ? pointY <= 0 : pointY > 0;
        }

        /// <summary>
        /// Keeps a run only if some point lies more than 0.0001 from its first point, measured from
        /// the first point rather than between neighbours. A run made of two coincident boundary
        /// points is dropped.
        /// </summary>
        private void AddPathSegmentIfVisibleLength(List<Point3DCollection> segments, Point3DCollection segment)
        {
            if (segments == null || segment == null || segment.Count < 2)
                return;

            Point3D firstPoint = segment[0];
            for (int i = 1; i < segment.Count; i++)
            {
                const double minimumSegmentLength = 0.0001;
                if ((segment[i] - firstPoint).Length > minimumSegmentLength)
                {
                    segments.Add(segment);
                    return;
                }
            }
        }

        /// <summary>
        /// A from/to pair of 0-0 or 12-12 means the whole circumference. A null condition is never
        /// treated as full.
        /// </summary>
        private bool IsFullCircleClockCondition(Condition condition)
        {
            if (condition == null)
                return false;

            double fromClock = condition.GetFromClock();
            double toClock = condition.GetToClock();
            return (fromClock == 0 && toClock == 0) ||
                (fromClock == 12 && toClock == 12);
        }

        /// <summary>
        /// A start in (0, 12] with an end of 0 means a single clock position. So 12-0 counts, while
        /// 0-0 is left to the full-circle check.
        /// </summary>
        private bool IsSingleClockStepCondition(Condition condition)
        {
            if (condition == null)
                return false;

            double fromClock = condition.GetFromClock();
            double toClock = condition.GetToClock();
            return fromClock > 0 &&
                fromClock <= 12 &&
                toClock == 0;
        }

        /// <summary>
        /// Only upstream inspections are mirrored. Otherwise the value is returned unchanged, even
        /// when it is outside 0..12. Upstream values are first wrapped into 0..12; 0 and 12 stay as
        /// they are, and any other value v becomes 12 - v. Examples: 3 becomes 9, and 14 wraps to 2
        /// and becomes 10.
        /// </summary>
        private double GetPipeClockValue(double clockValue, Inspection inspection)
        {
            if (inspection == null || !inspection.IsUpstream())
                return clockValue;

            while (clockValue > 12)
                clockValue -= 12;

            while (clockValue < 0)
                clockValue += 12;

            if (clockValue == 0 || clockValue == 12)
                return clockValue;

            return 12 - clockValue;
        }

        private double GetPipeClockAngleRadians(double clockValue, Inspection inspection)
        {
            double pipeClockValue = GetPipeClockValue(clockValue, inspection);
            // One clock hour is 30°. Clock 3 gives π/2 downstream, but 3π/2 upstream because it is
            // mirrored to 9.
            return 2 * Math.PI * pipeClockValue / 12;
        }

        /// <summary>
        /// Turns a condition's clock fields into an increasing range, from &lt;= to. It reads the
        /// condition directly, so it expects a non-null condition. A full-circle condition becomes
        /// 0..12 and returns before mirroring.
        /// </summary>
        private void GetPipeClockRange(Condition condition, Inspection inspection, out double fromClock, out double toClock)
        {
            fromClock = condition.GetFromClock();
            toClock = condition.GetToClock();

            if (IsFullCircleClockCondition(condition))
            {
                fromClock = 0;
                toClock = 12;
                return;
            }

            // A single clock position is drawn as a half-hour span. For example, 12 becomes
            // 12..12.5.
            if (IsSingleClockStepCondition(condition))
            {
                toClock = fromClock + 0.5;
            }
            else if (fromClock == toClock)
            {
                // Equal ends are widened by 0.1 on each side, so the range is never empty.
                fromClock -= 0.1;
                toClock += 0.1;
            }
            else if (toClock < fromClock)
            {
                // A range that passes 12 is unwrapped: 10 to 2 becomes 10..14.
                toClock += 12;
            }

            // Upstream, mirroring reverses the direction of travel, so the ends are swapped as
            // well as mirrored. Example: 2..4 becomes mirror(4)..mirror(2) = 8..10. The wrapped
            // 10..14 gives 10..2, which unwraps back to 10..14.
            if (inspection != null && inspection.IsUpstream())
            {
                double rFromClock = GetPipeClockValue(toClock, inspection);
                double rToClock = GetPipeClockValue(fromClock, inspection);
                fromClock = rFromClock;
                toClock = rToClock;

                if (toClock < fromClock)
                    toClock += 12;
            }
        }

        /// <summary>
        /// Gives a straight line along the pipe at radius 0.32, placed at the middle clock of the
        /// condition's range. Clock 12 maps to +Z and clock 3 to -Y. With 50 points from
        /// CreatePath, toX itself is not reached. A null condition gives null.
        /// </summary>
        private Point3DCollection CreateContinuousPipeClockPath(double fromX, double toX, Condition condition, Inspection inspection)
        {
            if (condition == null)
                return null;

            GetPipeClockRange(condition, inspection, out double fromClock, out double toClock);

            double midClock = fromClock + (toClock - fromClock) / 2.0;
            double angle = 2 * Math.PI * midClock / 12;
            double radius = 0.32;
            double y = -radius * Math.Sin(angle);
            double z = radius * Math.Cos(angle);

            // The path follows the pipe from fromX to toX at the middle clock position.
            return CreatePath(50, new Point3D(fromX, y, z), new Point3D(toX, y, z));
        }

        /// <summary>
        /// Builds a curved surface patch over the condition's clock range on a cylinder of radius
        /// 0.505, outside the 0.32 path radius. The mesh is a grid of 13 rings along X, each with
        /// angularSegments + 1 vertices. The patch uses the same clock-to-angle mapping as the
        /// path, so the two line up.
        /// </summary>
        private ModelVisual3D CreateContinuousPipeClockSurfaceVisual(double fromX, double toX, Condition condition, Inspection inspection, int defectScore)
        {
            GetPipeClockRange(condition, inspection, out double fromClock, out double toClock);

            double clockSpan = Math.Max(0.1, toClock - fromClock);
            // About four segments per clock hour, with a minimum of four. A 3-hour span gives 12
            // segments; a 0.5-hour span gives ceil(2) = 2, which is raised to 4.
            int angularSegments = Math.Max(4, (int)Math.Ceiling(clockSpan * 4.0));
            int longitudinalSegments = 12;
            double offsetRadius = 0.505;

            MeshGeometry3D mesh = new MeshGeometry3D();

            for (int longitudinalIndex = 0; longitudinalIndex <= longitudinalSegments; longitudinalIndex++)
            {
                double longitudinalT = (double)longitudinalIndex / longitudinalSegments;
                double x = fromX + (toX - fromX) * longitudinalT;

                for (int angleIndex = 0; angleIndex <= angularSegments; angleIndex++)
                {
                    double angleT = (double)angleIndex / angularSegments;
                    double clock = fromClock + clockSpan * angleT;
                    double angle = 2 * Math.PI * clock / 12;
                    double y = -offsetRadius * Math.Sin(angle);
                    double z = offsetRadius * Math.Cos(angle);
                    mesh.Positions.Add(new Point3D(x, y, z));
                }
            }

            // Each grid cell is split into two triangles. startIndex is the current vertex, +1 is
            // the next angle in the same ring, and +ringVertexCount is the same angle in the next
            // ring.
            int ringVertexCount = angularSegments + 1;
            for (int longitudinalIndex = 0; longitudinalIndex < longitudinalSegments; longitudinalIndex++)
            {
                for (int angleIndex = 0; angleIndex < angularSegments; angleIndex++)
                {
                    int startIndex = longitudinalIndex * ringVertexCount + angleIndex;
                    int nextAngleIndex = startIndex + 1;
                    int nextLongitudinalIndex = startIndex + ringVertexCount;
                    int nextBothIndex = nextLongitudinalIndex + 1;

                    mesh.TriangleIndices.Add(startIndex);
                    mesh.TriangleIndices.Add(nextLongitudinalIndex);
                    mesh.TriangleIndices.Add(nextAngleIndex);

                    mesh.TriangleIndices.Add(nextAngleIndex);
                    mesh.TriangleIndices.Add(nextLongitudinalIndex);
                    mesh.TriangleIndices.Add(nextBothIndex);
                }
            }

            SolidColorBrush brush = GetDefectScoreBrush(defectScore);
            // The colour comes from the defect score. The same material is set as BackMaterial so
            // the patch is visible from inside and outside the pipe.
            Material material = MaterialHelper.CreateMaterial(brush, 100, 255, true);
            return new ModelVisual3D
            {
                Content = new GeometryModel3D
                {
                    Geometry = mesh,
                    Material = material,
                    BackMaterial = material
                }
            };
        }

        // Draws the draft rehab bands of the current manhole inspection and lists them.
        private void DrawDraftRehabsForCurrentManhole(double totalPipeLength, Func<double, double> getManholeRenderDiameter, Dictionary<string, int> labelStackSlots = null)
        {
            // The previous bands, list items and cost summary are cleared first, so an early
            // return leaves an empty list and a cost with no bands.
            m_pDraftRehabVisualStates.Clear();
            lstDraftRehab?.Items.Clear();
            UpdateDraftRehabSummaryCost();

            if (m_pManholeDraftRehabs == null || m_pManholeDraftRehabs.Count < 1 || m_rLength <= 0 || getManholeRenderDiameter == null)
                return;

            // A blank manhole id accepts rehabs of any asset. A missing inspection gives id 0,
            // which the inspection check treats as a match for all.
            string sManholeId = GetCurrentManholeId();
            long nInspectionId = m_pManholeInspection?.InspectionID ?? 0;
            List<DraftRehabResult> aManholeDraftRehabs = m_pManholeDraftRehabs
                .Where(p => p != null
                    && IsDraftRehabMethodVisible(p)
                    && (string.IsNullOrWhiteSpace(sManholeId) || StringHandling.StrMatch(p.AssetID, sManholeId, StringComparison.OrdinalIgnoreCase))
                    // Draft rehab must belong to the open manhole inspection, not only to the asset id.
                    && IsDraftRehabForManholeInspection(p, nInspectionId))
                .OrderBy(p => p.Distance)
                .ThenBy(p => p.DraftRehabMethod)
                .ToList();

            foreach (DraftRehabResult pDraftRehab in aManholeDraftRehabs)
            {
                lstDraftRehab?.Items.Add(pDraftRehab);

                // The band is clamped to the inspection length. A start beyond m_rLength gives an
                // end below the start, which is then collapsed to a zero-length band.
                double rStartDistance = Math.Max(0, pDraftRehab.Distance);
                double rEndDistance = Math.Min(m_rLength, rStartDistance + Math.Max(0, pDraftRehab.Length));
                if (rEndDistance < rStartDistance)
                    rEndDistance = rStartDistance;

                DraftRehabVisualState pVisualState = CreateManholeDraftRehabBandVisual(
                    pDraftRehab,
                    rStartDistance,
                    rEndDistance,
                    totalPipeLength,
                    getManholeRenderDiameter,
                    labelStackSlots);
                if (pVisualState?.Visual == null)
                    continue;

                // Bands and labels are added to sortingVisual1, so they turn with the manhole spin
                // transform.
                sortingVisual1.Children.Add(pVisualState.Visual);
                if (pVisualState.LabelVisual != null)
                    sortingVisual1.Children.Add(pVisualState.LabelVisual);

                // Keyed by the rehab instance, so each result keeps one visual state. Selection is
                // reapplied after all bands are built.
                m_pDraftRehabVisualStates[pDraftRehab] = pVisualState;
            }

            UpdateDraftRehabSummaryCost();
            ApplyDraftRehabSelection();
        }

        /// <summary>
        /// A null rehab or an inspection id of 0 or less is accepted. Otherwise the rehab matches
        /// on its own InspectionID, or on any entry in its comma-separated InspectionIDs. For
        /// example, "12, 34" matches 34 after trimming. Entries that do not parse are skipped.
        /// </summary>
        private static bool IsDraftRehabForManholeInspection(DraftRehabResult pDraftRehab, long nInspectionId)
        {
            if (pDraftRehab == null || nInspectionId <= 0)
                return true;
            if (pDraftRehab.InspectionID == nInspectionId)
                return true;
            if (string.IsNullOrWhiteSpace(pDraftRehab.InspectionIDs))
                return false;
            foreach (string sInspectionId in pDraftRehab.InspectionIDs.Split(','))
            {
                if (long.TryParse(sInspectionId.Trim(), out long nParsedInspectionId) && nParsedInspectionId == nInspectionId)
                    return true;
            }
            return false;
        }

        // The draft rehab band is built against the same render diameter as the manhole surface
        // (getManholeRenderDiameter), slightly offset outward.
        private DraftRehabVisualState CreateManholeDraftRehabBandVisual(DraftRehabResult pDraftRehab, double rStartDistance, double rEndDistance, double totalPipeLength, Func<double, double> getManholeRenderDiameter, Dictionary<string, int> labelStackSlots = null)
        {
            // Both distances are clamped into 0..m_rLength and put in order. Callers must keep
            // m_rLength above zero because the mapping below divides by it.
            double rBoundedStartDistance = Math.Max(0, Math.Min(m_rLength, rStartDistance));
            double rBoundedEndDistance = Math.Max(0, Math.Min(m_rLength, rEndDistance));
            if (rBoundedEndDistance < rBoundedStartDistance)
            {
                double rSwap = rBoundedStartDistance;
                rBoundedStartDistance = rBoundedEndDistance;
                rBoundedEndDistance = rSwap;
            }

            // Maps inspection distance to the render axis: distance 0 sits at +totalPipeLength/2
            // and the full length at -totalPipeLength/2. Example: totalPipeLength 10, m_rLength 5
            // and distance 1 give 5 - 2 = 3.
            double x1 = totalPipeLength / 2 - rBoundedStartDistance * totalPipeLength / m_rLength;
            double x2 = totalPipeLength / 2 - rBoundedEndDistance * totalPipeLength / m_rLength;
            // Bands thinner than 0.06 are widened to exactly 0.06 around their centre, so a
            // zero-length rehab still shows as a ring.
            if (Math.Abs(x2 - x1) < 0.06)
            {
                double xCenter = (x1 + x2) / 2;
                x1 = xCenter + 0.03;
                x2 = xCenter - 0.03;
            }

            const int profileIndexCount = 25;
            const int angularSegments = 72;
            const double bandOffsetRadius = 0.055;
            MeshGeometry3D pMesh = new MeshGeometry3D();
            // 25 rings along the band. At each ring the radius follows the manhole's render
            // diameter at that height plus 0.055, so the band hugs a manhole whose diameter
            // changes.
            for (int p = 0; p <= profileIndexCount - 1; p++)
            {
                double longitudinalT = p / (double)(profileIndexCount - 1);
                double x = x1 + (x2 - x1) * longitudinalT;
                double manholeRenderRadius = getManholeRenderDiameter(x) / 2.0;
                double surfaceRadius = manholeRenderRadius + bandOffsetRadius;

                // 73 vertices per ring: the last one repeats the first at 2π to close the ring.
                for (int a = 0; a <= angularSegments; a++)
                {
                    double angleT = a / (double)angularSegments;
                    double angle = 2 * Math.PI * angleT;
                    double y = surfaceRadius * Math.Cos(angle);
                    double z = -surfaceRadius * Math.Sin(angle);
                    // The distance coordinate x is stored as Z, matching the vertical axis the
                    // manhole spins about.
                    pMesh.Positions.Add(new Point3D(y, z, x));
                }
            }

            int ringVertexCount = angularSegments + 1;
            for (int p = 0; p < profileIndexCount - 1; p++)
            {
                for (int a = 0; a < angularSegments; a++)
                {
                    int nSourceIndex = p * ringVertexCount + a;
                    int nNextAngleIndex = nSourceIndex + 1;
                    int nNextProfileIndex = nSourceIndex + ringVertexCount;
                    int nNextBothIndex = nNextProfileIndex + 1;

                    // The triangles use the winding opposite to the pipe surface patch. The band
                    // also gets BackMaterial, so it shows from either side.
                    pMesh.TriangleIndices.Add(nSourceIndex);
                    pMesh.TriangleIndices.Add(nNextAngleIndex);
                    pMesh.TriangleIndices.Add(nNextProfileIndex);

                    pMesh.TriangleIndices.Add(nNextAngleIndex);
                    pMesh.TriangleIndices.Add(nNextBothIndex);
                    pMesh.TriangleIndices.Add(nNextProfileIndex);
                }
            }

            // Translucent band material; the selected state is brighter.
            Material pNormalMaterial = MaterialHelper.CreateMaterial(Color.FromArgb(105, 80, 210, 245));
            Material pSelectedMaterial = MaterialHelper.CreateMaterial(Color.FromArgb(190, 80, 230, 255));
            double rLabelX = (x1 + x2) / 2.0;
            // The label sits at the band's middle height, 0.35 outside the render radius.
            double rLabelRadius = getManholeRenderDiameter(rLabelX) / 2.0 + 0.35;
            Point3D pLabelPoint = GetManholeLeftSideLabelPoint(rLabelRadius, rLabelX);
            BillboardTextVisual3D pLabelVisual = null;
            // Labels are only created when the option is on, and the overlap offset is applied
            // only then. The stored label and selection points are therefore the unshifted point
            // when no label is shown.
            if (_holoViewOptions.ShowDraftRehabLabel)
            {
                pLabelPoint = OffsetManholeLabelForOverlap(pLabelPoint, labelStackSlots);
                pLabelVisual = new BillboardTextVisual3D
                {
                    Text = pDraftRehab?.DraftRehabMethod ?? string.Empty,
                    Position = pLabelPoint,
                    Foreground = Brushes.Black,
                    FontSize = 10
                };
            }

            ModelVisual3D pVisual = new ModelVisual3D
            {
                Content = new GeometryModel3D
                {
                    Geometry = pMesh,
                    Material = pNormalMaterial,
                    BackMaterial = pNormalMaterial
                }
            };

            // Both materials are stored with the visual, which starts with the normal one. The
            // selection path runs between the band's two ends at label radius. The font size
            // defaults to 10 when there is no label.
            return new DraftRehabVisualState
            {
                Visual = pVisual,
                NormalMaterial = pNormalMaterial,
                SelectedMaterial = pSelectedMaterial,
                LabelVisual = pLabelVisual,
                LabelForeground = pLabelVisual?.Foreground,
                LabelFontSize = pLabelVisual?.FontSize ?? 10,
                LabelPosition = pLabelPoint,
                SelectionPoint = pLabelPoint,
                SelectionPath = new List<Point3D>
                {
                    GetManholeLeftSideLabelPoint(rLabelRadius, x1),
                    GetManholeLeftSideLabelPoint(rLabelRadius, x2)
                },
                StartDistance = rBoundedStartDistance,
                EndDistance = rBoundedEndDistance
            };
        }
    }
}
