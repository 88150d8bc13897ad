/*
 * Places "12'" clock reference labels and draws screen-space overlays over a 3D pipe or manhole
 * view by projecting local model points through the viewport transform of mainPipe. The labels
 * live on pipeDistanceOverlayCanvas. They are created lazily, positioned from dispatcher
 * callbacks, and removed and nulled by ClearPipeClockReferenceLabel. m_bDrawJunction picks the
 * mode: pipe mode puts one label at each end of the pipe, and manhole mode puts labels on the
 * bottom and top openings. Overlay polylines are rebuilt on pipeBackShadowOverlayCanvas from
 * stored overlay paths, and manhole arcs are clipped to a front or rear screen half. The bounds
 * helpers sample the pipe or manhole surface to give a screen rectangle.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using HelixToolkit.Wpf;

namespace CyneTra.ArcGISProUI
{
    public partial class DocPaneProfileView
    {
        /// <summary>
        /// Creates the two pipe-end labels on first use and adds them to the overlay canvas; with a
        /// null canvas they stay null, and the caller then returns without positioning anything.
        /// </summary>
        private void EnsurePipeClockReferenceLabel()

        {

            if (pipeDistanceOverlayCanvas == null)

                return;



            // Each label is checked on its own, so a call after ClearPipeClockReferenceLabel,
            // which nulls both, rebuilds both, and repeated calls never add a label twice.
            if (_pipeClockReferenceLeftLabel == null)

            {

                _pipeClockReferenceLeftLabel = CreatePipeClockReferenceTextBlock();

                pipeDistanceOverlayCanvas.Children.Add(_pipeClockReferenceLeftLabel);

            }



            if (_pipeClockReferenceRightLabel == null)

            {

                _pipeClockReferenceRightLabel = CreatePipeClockReferenceTextBlock();

                pipeDistanceOverlayCanvas.Children.Add(_pipeClockReferenceRightLabel);

            }

        }



        /// <summary>
        /// Manhole counterpart of EnsurePipeClockReferenceLabel, creating the bottom-opening and
        /// top-opening labels on the same canvas.
        /// </summary>
        private void EnsureManholeClockReferenceLabel()

        {

            if (pipeDistanceOverlayCanvas == null)

                return;



            if (_manholeClockReferenceLabel == null)

            {

                _manholeClockReferenceLabel = CreatePipeClockReferenceTextBlock();

                // ZIndex 21 draws the label above canvas children left at a lower ZIndex, such as
                // the default of 0.
                Panel.SetZIndex(_manholeClockReferenceLabel, 21);

                pipeDistanceOverlayCanvas.Children.Add(_manholeClockReferenceLabel);

            }



            if (_manholeTopClockReferenceLabel == null)

            {

                _manholeTopClockReferenceLabel = CreatePipeClockReferenceTextBlock();

                Panel.SetZIndex(_manholeTopClockReferenceLabel, 21);

                pipeDistanceOverlayCanvas.Children.Add(_manholeTopClockReferenceLabel);

            }

        }



        /// <summary>
        /// Every clock label, pipe or manhole, starts as the same collapsed, non-hit-testable text,
        /// so it takes no mouse input from the canvas and stays hidden until a positioning call
        /// sets it Visible.
        /// </summary>
        private TextBlock CreatePipeClockReferenceTextBlock()

        {

            return new TextBlock()

            {

                Text = "12'",

                Foreground = Brushes.Black,

                FontSize = 12,

                FontWeight = FontWeights.Normal,

                IsHitTestVisible = false,

                Visibility = Visibility.Collapsed

            };

        }



        /// <summary>
        /// Resets all stored manhole geometry to null, which makes
        /// UpdateManholeClockReferencePosition and the top-label placement return early until new
        /// values are stored.
        /// </summary>
        private void ClearPipeClockReferenceLabel()

        {

            // Clearing the flag does not cancel a callback already queued by
            // SchedulePipeClockReferencePositionUpdate; it only lets the next schedule call queue
            // another one.
            _pipeClockReferenceUpdatePending = false;

            _manholeClockReferenceCenterPoint = null;

            _manholeClockReferenceRimPoint = null;

            _manholeTopOpeningRadius = null;

            _manholeTopOpeningZ = null;

            _manholeBottomOpeningRadius = null;

            _manholeBottomOpeningZ = null;



            // Children are removed before the fields are nulled; with a null canvas the fields are
            // still nulled, and the Ensure methods later build fresh labels.
            if (pipeDistanceOverlayCanvas != null)

            {

                if (_pipeClockReferenceLeftLabel != null)

                    pipeDistanceOverlayCanvas.Children.Remove(_pipeClockReferenceLeftLabel);

                if (_pipeClockReferenceRightLabel != null)

                    pipeDistanceOverlayCanvas.Children.Remove(_pipeClockReferenceRightLabel);

                if (_manholeClockReferenceLabel != null)

                    pipeDistanceOverlayCanvas.Children.Remove(_manholeClockReferenceLabel);

                if (_manholeTopClockReferenceLabel != null)

                    pipeDistanceOverlayCanvas.Children.Remove(_manholeTopClockReferenceLabel);

                if (_manholeClockReferenceHand != null)

                    pipeDistanceOverlayCanvas.Children.Remove(_manholeClockReferenceHand);

                if (_manholeBottomFrontRim != null)

                    pipeDistanceOverlayCanvas.Children.Remove(_manholeBottomFrontRim);

            }



            _pipeClockReferenceLeftLabel = null;

            _pipeClockReferenceRightLabel = null;

            _manholeClockReferenceLabel = null;

            _manholeTopClockReferenceLabel = null;

            _manholeClockReferenceHand = null;

            _manholeBottomFrontRim = null;

        }



        /// <summary>
        /// Coalesces bursts of requests: while a callback is queued, further calls return at once,
        /// so many changes before the next render lead to a single reposition at Render priority.
        /// </summary>
        private void SchedulePipeClockReferencePositionUpdate()

        {

            if (_pipeClockReferenceUpdatePending)

                return;



            _pipeClockReferenceUpdatePending = true;

            Dispatcher.BeginInvoke(

                new Action(() =>

                {

                    // The flag is cleared before the update runs, so a request made from this
                    // point on queues a fresh callback instead of being dropped.
                    _pipeClockReferenceUpdatePending = false;

                    UpdatePipeClockReferencePosition();

                }),

                System.Windows.Threading.DispatcherPriority.Render);

        }



        /// <summary>
        /// Queues at Loaded priority and, from there, again at ContextIdle, so the update runs
        /// after pending layout work and the canvas ActualWidth and ActualHeight reflect the new
        /// size. It sets no pending flag, so each call queues its own pair of callbacks.
        /// </summary>
        private void SchedulePipeClockReferencePositionUpdateAfterLayout()

        {

            Dispatcher.BeginInvoke(

                new Action(() =>

                {

                    Dispatcher.BeginInvoke(

                        new Action(UpdatePipeClockReferencePosition),

                        System.Windows.Threading.DispatcherPriority.ContextIdle);

                }),

                System.Windows.Threading.DispatcherPriority.Loaded);

        }



        /// <summary>
        /// Pipe mode places one label at each pipe end, at the point facing the current spin;
        /// junction mode hands off to the manhole path.
        /// </summary>
        private void UpdatePipeClockReferencePosition()

        {

            if (m_bDrawJunction)

            {

                UpdateManholeClockReferencePosition();

                return;

            }



            if (mainPipe == null || pipeDistanceOverlayCanvas == null)

            {

                SetPipeClockReferenceVisibility(Visibility.Collapsed);

                return;

            }



            EnsurePipeClockReferenceLabel();



            if (_pipeClockReferenceLeftLabel == null || _pipeClockReferenceRightLabel == null)

                return;



            double radius = mainPipe.Diameter / 2.0;

            // A zero or negative diameter gives no circle to place labels on, so all clock labels,
            // the manhole ones included, are hidden.
            if (radius <= 0)

            {

                SetPipeClockReferenceVisibility(Visibility.Collapsed);

                return;

            }



            // Spin degrees are doubled, negated and converted to radians. Example: _pipeSpinAngle
            // 45 gives -90 degrees, so localFrontY = -r·sin(-π/2) = r and localFrontZ =
            // r·cos(-π/2) = 0; spin 0 gives the local point (0, r) in Y/Z.
            double angle = (-2.0 * _pipeSpinAngle) * Math.PI / 180.0;

            double localFrontY = -radius * Math.Sin(angle);

            double localFrontZ = radius * Math.Cos(angle);



            var transform = Visual3DHelper.GetViewportTransform(mainPipe);



            // Local X = -5 and 5 are the ends of the range sampled in GetProjectedPipeBounds
            // (pipeLength 10); the front label sits on the circle at the -5 end.
            Point3D frontPoint = transform.Transform(new Point3D(-5.0, localFrontY, localFrontZ));

            Point3D centerPoint = transform.Transform(new Point3D(-5.0, 0.0, 0.0));

            // centerPoint2 is the axis point at the other end. With centers at screen X 100 and
            // 300 and front X 110, the rear label lands at X 310 on the same screen row as the
            // front label.
            Point3D centerPoint2 = transform.Transform(new Point3D(5.0, 0.0, 0.0));



            // The rear label is the front point shifted by the front/rear center-line delta.

            Point3D rearPoint = new Point3D(

                centerPoint2.X + (frontPoint.X - centerPoint.X),

                frontPoint.Y,

                frontPoint.Z);



            PositionPipeClockReferenceLabel(_pipeClockReferenceLeftLabel, frontPoint);

            PositionPipeClockReferenceLabel(_pipeClockReferenceRightLabel, rearPoint);

        }



        /// <summary>
        /// Hides the pipe-end labels first, so switching into junction mode leaves no stale pipe
        /// labels. Placement needs the stored center and rim points, though the placement itself
        /// reads the stored opening radii and heights.
        /// </summary>
        private void UpdateManholeClockReferencePosition()

        {

            if (_pipeClockReferenceLeftLabel != null)

                _pipeClockReferenceLeftLabel.Visibility = Visibility.Collapsed;

            if (_pipeClockReferenceRightLabel != null)

                _pipeClockReferenceRightLabel.Visibility = Visibility.Collapsed;



            if (mainPipe == null ||
                pipeDistanceOverlayCanvas == null ||
                !_manholeClockReferenceCenterPoint.HasValue ||
                !_manholeClockReferenceRimPoint.HasValue)
            {

                SetManholeClockReferenceVisibility(Visibility.Collapsed);

                return;

            }



            EnsureManholeClockReferenceLabel();



            if (_manholeClockReferenceLabel == null ||
                _manholeTopClockReferenceLabel == null)

                return;



            var transform = Visual3DHelper.GetViewportTransform(mainPipe);



            // A missing opening radius or height is handled inside by leaving that label as it is.
            PositionManholeClockReferenceLabels(transform);

        }



        /// <summary>
        /// Applies to both pipe-end labels and cascades to the manhole set, so hiding the pipe
        /// labels also hides the manhole labels.
        /// </summary>
        private void SetPipeClockReferenceVisibility(Visibility visibility)

        {

            if (_pipeClockReferenceLeftLabel != null)

                _pipeClockReferenceLeftLabel.Visibility = visibility;

            if (_pipeClockReferenceRightLabel != null)

                _pipeClockReferenceRightLabel.Visibility = visibility;



            SetManholeClockReferenceVisibility(visibility);

        }



        /// <summary>
        /// The hand line and the bottom rim are set Collapsed whatever value is passed; only
        /// PositionManholeClockReferenceHand and PositionManholeBottomFrontRim make them Visible
        /// again.
        /// </summary>
        private void SetManholeClockReferenceVisibility(Visibility visibility)

        {

            if (_manholeClockReferenceLabel != null)

                _manholeClockReferenceLabel.Visibility = visibility;

            if (_manholeTopClockReferenceLabel != null)

                _manholeTopClockReferenceLabel.Visibility = visibility;

            if (_manholeClockReferenceHand != null)

                _manholeClockReferenceHand.Visibility = Visibility.Collapsed;

            if (_manholeBottomFrontRim != null)

                _manholeBottomFrontRim.Visibility = Visibility.Collapsed;

        }



        /// <summary>
        /// The bottom-opening label is placed directly at its clock point; the top label is then
        /// derived from the bottom one, so both sit at the same angle on their ellipses.
        /// </summary>
        private void PositionManholeClockReferenceLabels(Matrix3D transform)

        {

            PositionManholeClockReferenceLabel(

                _manholeClockReferenceLabel,

                _manholeBottomOpeningRadius,

                _manholeBottomOpeningZ,

                transform);



            PositionManholeTopClockReferenceLabel(transform);

        }



        private void PositionManholeClockReferenceLabel(TextBlock label, double? radius, double? z, Matrix3D transform)

        {

            PositionManholeClockReferenceLabel(label, radius, z, transform, GetManholeRotatedClockReference());

        }



        /// <summary>
        /// Projects the local point that GetManholeClockPoint gives for this clock value, radius
        /// and height. A null label or a missing radius or height returns without changing the
        /// label's visibility.
        /// </summary>
        private void PositionManholeClockReferenceLabel(TextBlock label, double? radius, double? z, Matrix3D transform, double clock)

        {

            if (label == null || !radius.HasValue || !z.HasValue)

                return;



            Point3D clockPoint = transform.Transform(GetManholeClockPoint(clock, radius.Value, z.Value));

            if (!IsValidProjectedPoint(clockPoint))

            {

                label.Visibility = Visibility.Collapsed;

                return;

            }



            PositionPipeClockReferenceLabel(label, clockPoint);

        }



        /// <summary>
        /// Fixed at 12, so every manhole label uses the same clock position.
        /// </summary>
        private double GetManholeRotatedClockReference()
        {
            return 12.0;
        }

        private void PositionManholeTopClockReferenceLabel(Matrix3D transform)

        {

            // Needs the radius and height of both openings, because the top point is found from
            // the direction measured on the bottom ellipse.
            if (_manholeTopClockReferenceLabel == null ||
                !_manholeTopOpeningRadius.HasValue ||
                !_manholeTopOpeningZ.HasValue ||
                !_manholeBottomOpeningRadius.HasValue ||
                !_manholeBottomOpeningZ.HasValue)

                return;



            Point3D bottomCenterPoint = transform.Transform(new Point3D(0.0, 0.0, _manholeBottomOpeningZ.Value));

            Point3D bottomClockPoint = transform.Transform(

                GetManholeClockPoint(GetManholeRotatedClockReference(), _manholeBottomOpeningRadius.Value, _manholeBottomOpeningZ.Value));

            Point3D topCenterPoint = transform.Transform(new Point3D(0.0, 0.0, _manholeTopOpeningZ.Value));



            if (!IsValidProjectedPoint(bottomCenterPoint) ||
                !IsValidProjectedPoint(bottomClockPoint) ||
                !IsValidProjectedPoint(topCenterPoint))

            {

                _manholeTopClockReferenceLabel.Visibility = Visibility.Collapsed;

                return;

            }



            // A projected circle is an ellipse on screen, so the horizontal and vertical half-axes
            // are measured separately for each opening.
            double bottomHorizontalRadius = GetProjectedManholeOpeningRadius(

                transform,

                _manholeBottomOpeningRadius.Value,

                _manholeBottomOpeningZ.Value,

                true);

            double bottomVerticalRadius = GetProjectedManholeOpeningRadius(

                transform,

                _manholeBottomOpeningRadius.Value,

                _manholeBottomOpeningZ.Value,

                false);

            double topHorizontalRadius = GetProjectedManholeOpeningRadius(

                transform,

                _manholeTopOpeningRadius.Value,

                _manholeTopOpeningZ.Value,

                true);

            double topVerticalRadius = GetProjectedManholeOpeningRadius(

                transform,

                _manholeTopOpeningRadius.Value,

                _manholeTopOpeningZ.Value,

                false);



            // A zero half-axis would divide by zero below; in that case the top label falls back
            // to the direct projection of the top opening's clock point.
            if (bottomHorizontalRadius <= 0 ||
                bottomVerticalRadius <= 0 ||
                topHorizontalRadius <= 0 ||
                topVerticalRadius <= 0)

            {

                PositionManholeClockReferenceLabel(

                    _manholeTopClockReferenceLabel,

                    _manholeTopOpeningRadius,

                    _manholeTopOpeningZ,

                    transform);

                return;

            }



            // Expresses the bottom clock point as a direction scaled to the bottom ellipse, then
            // maps it onto the top ellipse. Example: bottom center (100,100), clock point (100,80)
            // and half-axes 40 and 20 give direction (0,-1); a top center at (100,50) with
            // half-axes 50 and 25 puts the label at (100,25).
            double directionX = (bottomClockPoint.X - bottomCenterPoint.X) / bottomHorizontalRadius;

            double directionY = (bottomClockPoint.Y - bottomCenterPoint.Y) / bottomVerticalRadius;



            Point3D topTextPoint = new Point3D(

                topCenterPoint.X + (directionX * topHorizontalRadius),

                topCenterPoint.Y + (directionY * topVerticalRadius),

                topCenterPoint.Z);



            PositionPipeClockReferenceLabel(_manholeTopClockReferenceLabel, topTextPoint);

        }



        /// <summary>
        /// Approximates a projected circle's screen half-axis by sampling 48 clock positions (0,
        /// 0.25 … 11.75 hours) and keeping the largest X or Y offset from the projected center. It
        /// returns 0 when the center or every sample fails to project, and callers treat 0 as
        /// unusable.
        /// </summary>
        private double GetProjectedManholeOpeningRadius(Matrix3D transform, double radius, double z, bool horizontal)

        {

            Point3D center = transform.Transform(new Point3D(0.0, 0.0, z));

            if (!IsValidProjectedPoint(center))

                return 0;



            double projectedRadius = 0;

            const int steps = 48;



            for (int i = 0; i < steps; i++)

            {

                double clock = 12.0 * i / steps;

                Point3D point = transform.Transform(GetManholeClockPoint(clock, radius, z));

                if (!IsValidProjectedPoint(point))

                    continue;



                double distance = horizontal

                    ? Math.Abs(point.X - center.X)

                    : Math.Abs(point.Y - center.Y);

                projectedRadius = Math.Max(projectedRadius, distance);

            }



            return projectedRadius;

        }



        /// <summary>
        /// Rebuilds the screen polyline for the near half of the bottom opening from 97 samples,
        /// clock 0 through 12 inclusive at 0.125-hour spacing.
        /// </summary>
        private void PositionManholeBottomFrontRim(Matrix3D transform)

        {

            if (_manholeBottomFrontRim == null ||
                !_manholeBottomOpeningRadius.HasValue ||
                !_manholeBottomOpeningZ.HasValue)

                return;



            Point3D centerPoint = transform.Transform(new Point3D(0.0, 0.0, _manholeBottomOpeningZ.Value));

            if (!IsValidProjectedPoint(centerPoint))

            {

                _manholeBottomFrontRim.Visibility = Visibility.Collapsed;

                return;

            }



            _manholeBottomFrontRim.Points.Clear();

            const int steps = 96;



            for (int i = 0; i <= steps; i++)

            {

                double clock = 12.0 * i / steps;

                Point3D point = transform.Transform(

                    GetManholeClockPoint(clock, _manholeBottomOpeningRadius.Value, _manholeBottomOpeningZ.Value));

                if (!IsValidProjectedPoint(point))

                    continue;



                // Only the points on or below the projected center line form the front rim.

                if (point.Y >= centerPoint.Y)

                    _manholeBottomFrontRim.Points.Add(new System.Windows.Point(point.X, point.Y));

            }



            // Fewer than two kept points cannot form a line, so the rim is hidden.
            _manholeBottomFrontRim.Visibility =

                _manholeBottomFrontRim.Points.Count >= 2

                    ? Visibility.Visible

                    : Visibility.Collapsed;

        }



        /// <summary>
        /// Draws a line from the projected center to the rim point and puts the bottom label 6
        /// pixels beyond the rim along that line, so the text does not cover the tip of the hand.
        /// </summary>
        private void PositionManholeClockReferenceHand(Point3D projectedCenterPoint, Point3D projectedRimPoint)

        {

            if (_manholeClockReferenceHand == null ||
                _manholeClockReferenceLabel == null)

                return;



            if (!IsValidProjectedPoint(projectedCenterPoint) ||
                !IsValidProjectedPoint(projectedRimPoint))

            {

                SetManholeClockReferenceVisibility(Visibility.Collapsed);

                return;

            }



            double viewportWidth = pipeDistanceOverlayCanvas.ActualWidth;

            double viewportHeight = pipeDistanceOverlayCanvas.ActualHeight;



            if (viewportWidth <= 0 || viewportHeight <= 0)

            {

                SetManholeClockReferenceVisibility(Visibility.Collapsed);

                return;

            }



            _manholeClockReferenceHand.X1 = projectedCenterPoint.X;

            _manholeClockReferenceHand.Y1 = projectedCenterPoint.Y;

            _manholeClockReferenceHand.X2 = projectedRimPoint.X;

            _manholeClockReferenceHand.Y2 = projectedRimPoint.Y;

            _manholeClockReferenceHand.Visibility = Visibility.Visible;



            double directionX = projectedRimPoint.X - projectedCenterPoint.X;

            double directionY = projectedRimPoint.Y - projectedCenterPoint.Y;

            double length = Math.Sqrt((directionX * directionX) + (directionY * directionY));



            // When the center and rim project to nearly the same point, the direction is
            // undefined; the label then goes 6 pixels straight up, because screen Y grows
            // downward.
            if (length > 0.000001)

            {

                directionX /= length;

                directionY /= length;

            }

            else

            {

                directionX = 0.0;

                directionY = -1.0;

            }



            const double textLabelOffset = 6.0;

            Point3D textPoint = new Point3D(

                projectedRimPoint.X + (directionX * textLabelOffset),

                projectedRimPoint.Y + (directionY * textLabelOffset),

                projectedRimPoint.Z);



            PositionPipeClockReferenceLabel(_manholeClockReferenceLabel, textPoint);

        }



        /// <summary>
        /// Only X and Y are checked, since only those become canvas coordinates; Z is ignored.
        /// </summary>
        private static bool IsValidProjectedPoint(Point3D projectedPoint)

        {

            return !double.IsNaN(projectedPoint.X) &&

                   !double.IsNaN(projectedPoint.Y) &&

                   !double.IsInfinity(projectedPoint.X) &&

                   !double.IsInfinity(projectedPoint.Y);

        }



        /// <summary>
        /// Shared placement step for every clock label. It measures the text at unlimited size to
        /// get its natural width and height before layout has run, then centers the label on the
        /// point.
        /// </summary>
        private void PositionPipeClockReferenceLabel(TextBlock label, Point3D projectedPoint)

        {

            if (label == null)

                return;



            if (double.IsNaN(projectedPoint.X) ||

                double.IsNaN(projectedPoint.Y) ||

                double.IsInfinity(projectedPoint.X) ||

                double.IsInfinity(projectedPoint.Y))

            {

                label.Visibility = Visibility.Collapsed;

                return;

            }



            label.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));



            double labelWidth = label.DesiredSize.Width;

            double labelHeight = label.DesiredSize.Height;



            double viewportWidth = pipeDistanceOverlayCanvas.ActualWidth;

            double viewportHeight = pipeDistanceOverlayCanvas.ActualHeight;



            // Before the canvas has a size, the clamping range would be empty, so the label stays
            // hidden until a later update after layout places it.
            if (viewportWidth <= 0 || viewportHeight <= 0)

            {

                label.Visibility = Visibility.Collapsed;

                return;

            }



            // Center the label on the projected point and keep it inside the overlay canvas.

            double left = projectedPoint.X - labelWidth / 2.0;

            double top = projectedPoint.Y - labelHeight / 2.0;



            // Clamping keeps the label inside the canvas. Example: point X 5, label width 20 and
            // canvas width 200 give left -5, which is clamped to 0; a label wider than the canvas
            // also ends at left 0.
            left = Math.Max(0.0, Math.Min(left, viewportWidth - labelWidth));

            top = Math.Max(0.0, Math.Min(top, viewportHeight - labelHeight));



            Canvas.SetLeft(label, left);

            Canvas.SetTop(label, top);

            label.Visibility = Visibility.Visible;

        }



        /// <summary>

        /// Draws the color overlays along the pipe or manhole walls as projected polylines.

        /// </summary>

        private void UpdatePipeBackShadowOverlay()

        {

            if (pipeBackShadowOverlayCanvas == null)

                return;



            // All children are removed on every call, so the overlays are rebuilt from the stored
            // lists each time and never pile up; with a null mainPipe the canvas is left empty.
            pipeBackShadowOverlayCanvas.Children.Clear();



            if (mainPipe == null)

                return;



            // One viewport transform for mainPipe maps every stored local path to canvas
            // coordinates, so the overlays follow the model as the view changes.
            var transform = Visual3DHelper.GetViewportTransform(mainPipe);



            // In junction mode only the manhole-specific overlays are drawn.
            if (m_bDrawJunction)
            {
                // Each entry is drawn with its own stroke and thickness; back-shadow paths are
                // drawn whole, while screen-arc overlays are clipped to one screen half.
                foreach (var overlay in _manholeBackShadowOverlays)
                {
                    AddProjectedBackShadowOverlay(
                        transform,
                        overlay.Path,
                        overlay.Stroke,
                        overlay.Thickness);
                }

                foreach (var overlay in _manholeScreenArcOverlays)
                {
                    AddProjectedManholeScreenArcOverlay(transform, overlay);
                }

                return;
            }

            if (_pipeBackShadowOverlays.Count == 0)
                return;



            foreach (var overlay in _pipeBackShadowOverlays)

            {

                AddProjectedBackShadowOverlay(

                    transform,

                    overlay.Path,

                    overlay.Stroke,

                    overlay.Thickness);

            }

        }



        /// <summary>
        /// Draws one stored path as a single polyline. Points that fail to project are skipped, so
        /// their neighbours are joined directly; fewer than two usable points adds nothing.
        /// </summary>
        private void AddProjectedBackShadowOverlay(Matrix3D transform, Point3DCollection path, Brush stroke, double thickness)

        {

            if (path == null || path.Count < 2 || stroke == null)

                return;



            var polyline = new Polyline

            {

                Stroke = stroke,

                StrokeThickness = thickness,

                StrokeStartLineCap = PenLineCap.Round,

                StrokeEndLineCap = PenLineCap.Round,

                StrokeLineJoin = PenLineJoin.Round,

                IsHitTestVisible = false

            };



            foreach (var localPoint in path)

            {

                Point3D point = transform.Transform(localPoint);



                if (double.IsNaN(point.X) ||

                    double.IsNaN(point.Y) ||

                    double.IsInfinity(point.X) ||

                    double.IsInfinity(point.Y))

                {

                    continue;

                }



                polyline.Points.Add(new System.Windows.Point(point.X, point.Y));

            }



            if (polyline.Points.Count < 2)

                return;



            pipeBackShadowOverlayCanvas.Children.Add(polyline);

        }



        /// <summary>

        /// Draws the part of a manhole overlay path that lies in the front or rear

        /// screen-space half, split at the projected center of the path.

        /// </summary>

        /// <summary>Starts a screen-space run of a manhole arc on the back-shadow canvas.</summary>
        private Polyline CreateManholeScreenArcPolyline(ManholeScreenArcOverlay overlay)
        {
            // Uses the overlay's own stroke and thickness, with round caps and joins, and takes no
            // hit testing.
            var polyline = new Polyline
            {
                Stroke = overlay.Stroke,
                StrokeThickness = overlay.Thickness,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,
                IsHitTestVisible = false
            };
            // The run is added to the canvas at once, so points the caller appends later appear
            // without another Add.
            pipeBackShadowOverlayCanvas.Children.Add(polyline);
            return polyline;
        }

        /// <summary>
        /// Keeps only the part of the path on the chosen side of a horizontal screen line. That
        /// line passes through the projected axis point at the path's mean height, and the path is
        /// split into separate runs wherever it crosses the line.
        /// </summary>
        private void AddProjectedManholeScreenArcOverlay(Matrix3D transform, ManholeScreenArcOverlay overlay)

        {

            if (overlay?.Path == null || overlay.Path.Count < 2 || overlay.Stroke == null)

                return;



            // Example: a ring path at heights 2.0 and 2.4 gives representativeZ 2.2, and
            // projecting the axis point (0,0,2.2) sets the dividing screen row.
            double representativeZ = overlay.Path.Average(point => point.Z);

            System.Windows.Media.Media3D.Point3D representative =

                transform.Transform(new System.Windows.Media.Media3D.Point3D(0.0, 0.0, representativeZ));



            // Increasing screen Y is the front side.

            double toggleY = representative.Y;

            // If the dividing row cannot be projected, nothing is drawn for this overlay.
            if (double.IsNaN(toggleY) || double.IsInfinity(toggleY))

                return;



            System.Windows.Media.Media3D.Point3D? previous = null;

            bool previousVisible = false;

            Polyline currentPolyline = null;



            foreach (var localPoint in overlay.Path)

            {

                System.Windows.Media.Media3D.Point3D projected = transform.Transform(localPoint);



                // A point that fails to project ends the current run and drops the previous point,
                // so no crossing is interpolated across the gap.
                if (double.IsNaN(projected.X) ||

                    double.IsNaN(projected.Y) ||

                    double.IsInfinity(projected.X) ||

                    double.IsInfinity(projected.Y))

                {

                    previous = null;

                    previousVisible = false;

                    currentPolyline = null;

                    continue;

                }



                // FrontHalf keeps points at or below the dividing line on screen (Y at least
                // toggleY); the rear half keeps points strictly above it.
                bool visible = overlay.FrontHalf

                    ? projected.Y >= toggleY

                    : projected.Y < toggleY;



                // On a change of side, the crossing with the dividing row is found by linear
                // interpolation in screen space. Example: previous Y 90, current Y 110 and toggleY
                // 100 give factor 0.5, so the crossing X is halfway between the two points. The
                // clamp keeps the crossing on the segment.
                if (previous.HasValue && previousVisible != visible)

                {

                    System.Windows.Media.Media3D.Point3D previousPoint = previous.Value;

                    double deltaY = projected.Y - previousPoint.Y;

                    double factor = Math.Abs(deltaY) > 0.000001

                        ? (toggleY - previousPoint.Y) / deltaY

                        : 0.0;

                    factor = Math.Max(0.0, Math.Min(1.0, factor));



                    Point crossing = new Point(

                        previousPoint.X + (projected.X - previousPoint.X) * factor,

                        toggleY);



                    // Leaving the visible side closes the run at the crossing; entering it opens a
                    // new run that starts at the crossing, so each run meets the dividing line
                    // exactly.
                    if (previousVisible)

                    {

                        currentPolyline?.Points.Add(crossing);

                        currentPolyline = null;

                    }

                    else

                    {

                        currentPolyline = CreateManholeScreenArcPolyline(overlay);

                        currentPolyline.Points.Add(crossing);

                    }

                }



                if (visible)

                {

                    // A run also starts here, without a crossing, for the first visible point or
                    // after a gap left by a point that could not be projected.
                    if (currentPolyline == null)

                        currentPolyline = CreateManholeScreenArcPolyline(overlay);



                    currentPolyline.Points.Add(new Point(projected.X, projected.Y));

                }



                previous = projected;

                previousVisible = visible;

            }



            currentPolyline = null;

        }





        /// <summary>
        /// Screen rectangle of the pipe, in pipe mode only. It samples a cylinder along local X
        /// from -5 to 5 (17 stations) with 24 points per ring in the Y-Z plane, the same frame used
        /// for the pipe-end labels.
        /// </summary>
        private Rect? GetProjectedPipeBounds()

        {

            if (mainPipe == null || m_bDrawJunction)

                return null;



            var viewportTransform = Visual3DHelper.GetViewportTransform(mainPipe);



            double radius = mainPipe.Diameter / 2.0;

            if (radius <= 0)

                return null;



            const int lengthSteps = 16;

            const int angleSteps = 24;

            const double pipeLength = 10.0;



            double minX = double.MaxValue;

            double maxX = double.MinValue;

            double minY = double.MaxValue;

            double maxY = double.MinValue;



            for (int i = 0; i <= lengthSteps; i++)

            {

                double x = -pipeLength / 2.0 + pipeLength * i / lengthSteps;



                for (int j = 0; j < angleSteps; j++)

                {

                    double angle = 2.0 * Math.PI * j / angleSteps;

                    double y = radius * Math.Cos(angle);

                    double z = radius * Math.Sin(angle);



                    Point3D projected = viewportTransform.Transform(new Point3D(x, y, z));



                    if (double.IsNaN(projected.X) ||

                        double.IsNaN(projected.Y) ||

                        double.IsInfinity(projected.X) ||

                        double.IsInfinity(projected.Y))

                    {

                        continue;

                    }



                    minX = Math.Min(minX, projected.X);

                    maxX = Math.Max(maxX, projected.X);

                    minY = Math.Min(minY, projected.Y);

                    maxY = Math.Max(maxY, projected.Y);

                }

            }



            // No valid sample, or an extent with zero width or height, gives null instead of an
            // empty Rect.
            if (minX == double.MaxValue ||

                minY == double.MaxValue ||

                maxX <= minX ||

                maxY <= minY)

            {

                return null;

            }



            return new Rect(new Point(minX, minY), new Point(maxX, maxY));

        }



        /// <summary>
        /// Manhole-mode counterpart. It samples a cylinder whose axis is local Z, from -5 to 5 at
        /// 25 levels with 32 points per ring in the X-Y plane, using the pipe diameter for the
        /// radius.
        /// </summary>
        private Rect? GetProjectedManholeBounds()

        {

            if (mainPipe == null || !m_bDrawJunction)

                return null;



            var transform = Visual3DHelper.GetViewportTransform(mainPipe);

            double radius = mainPipe.Diameter / 2.0;

            if (radius <= 0)

                return null;



            const int zSteps = 24;

            const int clockSteps = 32;

            const double manholeHeight = 10.0;



            double minX = double.MaxValue;

            double maxX = double.MinValue;

            double minY = double.MaxValue;

            double maxY = double.MinValue;



            for (int i = 0; i <= zSteps; i++)

            {

                double z = -manholeHeight / 2.0 + manholeHeight * i / zSteps;



                for (int j = 0; j < clockSteps; j++)

                {

                    // Here the loop value is an angle in radians, not the clock hours passed to
                    // GetManholeClockPoint elsewhere.
                    double clock = 2.0 * Math.PI * j / clockSteps;

                    Point3D local = new Point3D(

                        radius * Math.Cos(clock),

                        radius * Math.Sin(clock),

                        z);

                    Point3D projected = transform.Transform(local);



                    if (!IsValidProjectedPoint(projected))

                        continue;



                    minX = Math.Min(minX, projected.X);

                    maxX = Math.Max(maxX, projected.X);

                    minY = Math.Min(minY, projected.Y);

                    maxY = Math.Max(maxY, projected.Y);

                }

            }



            // The same null rules apply as for the pipe bounds.
            if (minX == double.MaxValue ||

                minY == double.MaxValue ||

                maxX <= minX ||

                maxY <= minY)

            {

                return null;

            }



            return new Rect(new Point(minX, minY), new Point(maxX, maxY));

        }

    }

}
