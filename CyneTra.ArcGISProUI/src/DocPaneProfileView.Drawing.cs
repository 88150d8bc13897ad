using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CyneTra.Core.Survey;
using HelixToolkit.Wpf;
using SM = System.Windows.Media.Media3D;
using WinMedia = System.Windows.Media;

namespace CyneTra.ArcGISProUI
    {
    public partial class DocPaneProfileView : UserControl
        {
        /// <summary>
        /// Chooses the junction or pipe layout; every junction exit ends in
        /// ScheduleManholeInspectionOverlayUpdate, and every pipe exit ends in either
        /// ClearInspectionOverlay or UpdateInspectionOverlay, so the inspection overlay always
        /// follows the current layout.
        /// </summary>
        private void UpdatePipeDistanceScalePosition()
            {
            if (m_bDrawJunction)
                {
                // Junction mode never shows the pipe scale or the pipe selection label.
                txtSelectedDefectDistance.Visibility = Visibility.Hidden;
                grdPipeDistanceScale.Visibility = Visibility.Hidden;
                // Canvas ActualWidth and ActualHeight stay 0 until layout has run, so nothing can
                // be placed yet; the overlay update is still scheduled so it can retry.
                if (m_rLength <= 0 || pipeDistanceOverlayCanvas.ActualWidth <= 0 || pipeDistanceOverlayCanvas.ActualHeight <= 0)
                    {
                    txtManholeStartDistance.Visibility = Visibility.Hidden;
                    txtManholeEndDistance.Visibility = Visibility.Hidden;
                    txtSelectedManholeDraftRehabStartDistance.Visibility = Visibility.Hidden;
                    txtSelectedManholeDraftRehabEndDistance.Visibility = Visibility.Hidden;
                    txtSelectedManholeDefectStartDistance.Visibility = Visibility.Hidden;
                    txtSelectedManholeDefectEndDistance.Visibility = Visibility.Hidden;
                    ScheduleManholeInspectionOverlayUpdate();
                    return;
                    }
                // Without projected manhole bounds there is no anchor for any label, so every
                // junction label is hidden.
                Rect? bounds = GetProjectedManholeBounds();
                if (!bounds.HasValue)
                    {
                    txtManholeStartDistance.Visibility = Visibility.Hidden;
                    txtManholeEndDistance.Visibility = Visibility.Hidden;
                    txtSelectedManholeDraftRehabStartDistance.Visibility = Visibility.Hidden;
                    txtSelectedManholeDraftRehabEndDistance.Visibility = Visibility.Hidden;
                    txtSelectedManholeDefectStartDistance.Visibility = Visibility.Hidden;
                    txtSelectedManholeDefectEndDistance.Visibility = Visibility.Hidden;
                    ScheduleManholeInspectionOverlayUpdate();
                    return;
                    }
                Rect manholeBounds = bounds.Value;
                // Measuring with infinite space gives each TextBlock its natural size in
                // DesiredSize, even before the canvas has arranged it.
                txtManholeStartDistance.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                txtManholeEndDistance.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double labelWidth = Math.Max(txtManholeStartDistance.DesiredSize.Width, txtManholeEndDistance.DesiredSize.Width);
                // Both labels share one column whose right edge sits 12 px left of the manhole,
                // sized to the wider label; e.g. Left 200 with widths 40 and 55 gives 200 - 55 -
                // 12 = 133. The column is clamped at 0, so the labels can overlap a manhole near
                // the left edge.
                double labelLeft = Math.Max(0, manholeBounds.Left - labelWidth - 12d);
                // The start label is centred on the manhole's top edge and the end label on its
                // bottom edge, each clamped so it stays inside the canvas; e.g. Top 10 with a 16
                // px label gives 10 - 8 = 2.
                double labelTop = Math.Max(0, Math.Min(manholeBounds.Top - txtManholeStartDistance.DesiredSize.Height / 2d, pipeDistanceOverlayCanvas.ActualHeight - txtManholeStartDistance.DesiredSize.Height));
                double endTop = Math.Max(0, Math.Min(manholeBounds.Bottom - txtManholeEndDistance.DesiredSize.Height / 2d, pipeDistanceOverlayCanvas.ActualHeight - txtManholeEndDistance.DesiredSize.Height));
                Canvas.SetLeft(txtManholeStartDistance, labelLeft);
                Canvas.SetTop(txtManholeStartDistance, labelTop);
                Canvas.SetLeft(txtManholeEndDistance, labelLeft);
                Canvas.SetTop(txtManholeEndDistance, endTop);
                txtManholeStartDistance.Visibility = Visibility.Visible;
                txtManholeEndDistance.Visibility = Visibility.Visible;
                // These helpers only reposition labels that are already Visible. The early exits
                // above set them Hidden, so they stay hidden until other code makes them Visible
                // again.
                PositionSelectedManholeDraftRehabDistanceLabels(manholeBounds);
                PositionSelectedManholeDefectDistanceLabels(manholeBounds);
                ScheduleManholeInspectionOverlayUpdate();
                return;
                }
            // Pipe mode hides every junction label before deciding what to show.
            txtManholeStartDistance.Visibility = Visibility.Hidden;
            txtManholeEndDistance.Visibility = Visibility.Hidden;
            txtSelectedManholeDraftRehabStartDistance.Visibility = Visibility.Hidden;
            txtSelectedManholeDraftRehabEndDistance.Visibility = Visibility.Hidden;
            txtSelectedManholeDefectStartDistance.Visibility = Visibility.Hidden;
            txtSelectedManholeDefectEndDistance.Visibility = Visibility.Hidden;
            if (IsInternalPipeView() || m_rPipeLength <= 0 || pipeDistanceOverlayCanvas.ActualWidth <= 0 || pipeDistanceOverlayCanvas.ActualHeight <= 0)
                {
                txtSelectedDefectDistance.Visibility = Visibility.Hidden;
                grdPipeDistanceScale.Visibility = Visibility.Hidden;
                ClearInspectionOverlay();
                return;
                }
            // With all three texts blank there is nothing to display, so the scale and the tracks
            // are removed.
            if (string.IsNullOrWhiteSpace(txtStartDistance.Text)
                && string.IsNullOrWhiteSpace(txtEndDistance.Text)
                && string.IsNullOrWhiteSpace(txtSelectedDefectDistance.Text))
                {
                txtSelectedDefectDistance.Visibility = Visibility.Hidden;
                grdPipeDistanceScale.Visibility = Visibility.Hidden;
                ClearInspectionOverlay();
                return;
                }
            Rect? pipeBounds = GetProjectedPipeBounds();
            if (!pipeBounds.HasValue)
                {
                txtSelectedDefectDistance.Visibility = Visibility.Hidden;
                grdPipeDistanceScale.Visibility = Visibility.Hidden;
                ClearInspectionOverlay();
                return;
                }
            Rect pipeOverlayBounds = pipeBounds.Value;
            // The scale is at least 120 px wide even for a short projected pipe. Width is set
            // before Measure so that DesiredSize.Height reflects the final width.
            double pipeScaleWidth = Math.Max(120d, pipeOverlayBounds.Width);
            grdPipeDistanceScale.Width = pipeScaleWidth;
            grdPipeDistanceScale.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double labelHeight = grdPipeDistanceScale.DesiredSize.Height;
            double desiredPipeLabelLeft = pipeOverlayBounds.Left;
            // The scale is left-aligned with the pipe, then pulled back inside the canvas; e.g.
            // canvas 800, scale 300 and pipe left 600 give min(600, 500) = 500.
            double labelLeftPipe = Math.Max(0, Math.Min(desiredPipeLabelLeft, pipeDistanceOverlayCanvas.ActualWidth - pipeScaleWidth));
            double desiredPipeLabelTop = pipeOverlayBounds.Bottom + 8d;
            double labelTopPipe = Math.Max(0, Math.Min(desiredPipeLabelTop, pipeDistanceOverlayCanvas.ActualHeight - labelHeight));
            Canvas.SetLeft(grdPipeDistanceScale, labelLeftPipe);
            Canvas.SetTop(grdPipeDistanceScale, labelTopPipe);
            grdPipeDistanceScale.Visibility = Visibility.Visible;
            // A selected defect takes precedence over a selected draft rehab; highlightedPoint is
            // only read when a visual was found.
            SM.Visual3D? highlightedVisual = null;
            SM.Point3D highlightedPoint = default;
            if (m_pSelectedDefect != null && m_pDefectVisualStates.TryGetValue(m_pSelectedDefect, out DefectVisualState? state))
                {
                highlightedVisual = state.Visual;
                highlightedPoint = state.SelectionPoint;
                }
            else if (m_pSelectedDraftRehab != null && m_pDraftRehabVisualStates.TryGetValue(m_pSelectedDraftRehab, out DraftRehabVisualState? draftState))
                {
                highlightedVisual = draftState.Visual;
                highlightedPoint = draftState.SelectionPoint;
                }
            if (highlightedVisual != null && !string.IsNullOrWhiteSpace(txtSelectedDefectDistance.Text))
                {
                // GetViewportTransform maps the visual's 3D coordinates into 2D viewport
                // coordinates, so screenPoint.X is where the selection appears on screen.
                var transform = Visual3DHelper.GetViewportTransform(highlightedVisual);
                SM.Point3D screenPoint = transform.Transform(highlightedPoint);
                txtSelectedDefectDistance.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double selectedLabelWidth = txtSelectedDefectDistance.DesiredSize.Width;
                double selectedLabelHeight = txtSelectedDefectDistance.DesiredSize.Height;
                double selectedLabelLeft = screenPoint.X - selectedLabelWidth / 2d;
                selectedLabelLeft = Math.Max(0, Math.Min(selectedLabelLeft, pipeDistanceOverlayCanvas.ActualWidth - selectedLabelWidth));
                // The selection label shares the scale's row and is centred horizontally on the
                // projected selection point, clamped into the canvas.
                double selectedLabelTop = labelTopPipe;
                selectedLabelTop = Math.Max(0, Math.Min(selectedLabelTop, pipeDistanceOverlayCanvas.ActualHeight - selectedLabelHeight));
                Canvas.SetLeft(txtSelectedDefectDistance, selectedLabelLeft);
                Canvas.SetTop(txtSelectedDefectDistance, selectedLabelTop);
                txtSelectedDefectDistance.Visibility = Visibility.Visible;
                }
            else
                txtSelectedDefectDistance.Visibility = Visibility.Hidden;
            // Inspection tracks start 12 px below the bottom of the scale.
            UpdateInspectionOverlay(pipeOverlayBounds, labelTopPipe + labelHeight + 12d);
            }

        /// <summary>
        /// The draft rehab labels move only while both are Visible and the selection has a visual
        /// state; otherwise both are hidden.
        /// </summary>
        private void PositionSelectedManholeDraftRehabDistanceLabels(Rect manholeBounds)
            {
            if (m_rLength <= 0
                || m_pSelectedDraftRehab == null
                || !m_pDraftRehabVisualStates.TryGetValue(m_pSelectedDraftRehab, out DraftRehabVisualState? draftState)
                || txtSelectedManholeDraftRehabStartDistance.Visibility != Visibility.Visible
                || txtSelectedManholeDraftRehabEndDistance.Visibility != Visibility.Visible)
                {
                txtSelectedManholeDraftRehabStartDistance.Visibility = Visibility.Hidden;
                txtSelectedManholeDraftRehabEndDistance.Visibility = Visibility.Hidden;
                return;
                }
            txtSelectedManholeDraftRehabStartDistance.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            txtSelectedManholeDraftRehabEndDistance.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            double labelWidth = Math.Max(txtSelectedManholeDraftRehabStartDistance.DesiredSize.Width, txtSelectedManholeDraftRehabEndDistance.DesiredSize.Width);
            // Uses the same column rule as the manhole start and end labels, so all labels on the
            // left line up.
            double labelLeft = Math.Max(0, manholeBounds.Left - labelWidth - 12d);
            // Distances become a 0..1 fraction of m_rLength, which is mapped linearly down the
            // manhole's height; e.g. length 4, start 1, Top 100 and Height 200 give ratio 0.25 and
            // Y = 150.
            double startRatio = Math.Max(0d, Math.Min(1d, draftState.StartDistance / m_rLength));
            double endRatio = Math.Max(0d, Math.Min(1d, draftState.EndDistance / m_rLength));
            double startY = manholeBounds.Top + manholeBounds.Height * startRatio;
            double endY = manholeBounds.Top + manholeBounds.Height * endRatio;
            PositionManholeDistanceLabel(txtSelectedManholeDraftRehabStartDistance, startY, labelLeft);
            PositionManholeDistanceLabel(txtSelectedManholeDraftRehabEndDistance, endY, labelLeft);
            }

        /// <summary>Places a distance label centred on y at left, kept within the overlay canvas.</summary>
        private void PositionManholeDistanceLabel(TextBlock label, double centerY, double labelLeft)
            {
            // A new context is built on every call, so nothing set while placing one label carries
            // over to the next.
            var context = new ManholeDistanceLabelPlacementContext { LabelLeft = labelLeft };
            PlaceManholeDistanceLabel(label, centerY, ref context);
            }

        /// <summary>
        /// Only the start label must be Visible here; the end label is optional.
        /// </summary>
        private void PositionSelectedManholeDefectDistanceLabels(Rect manholeBounds)
            {
            if (m_rLength <= 0
                || m_pSelectedDefect == null
                || !m_pDefectVisualStates.TryGetValue(m_pSelectedDefect, out DefectVisualState? state)
                || txtSelectedManholeDefectStartDistance.Visibility != Visibility.Visible)
                {
                txtSelectedManholeDefectStartDistance.Visibility = Visibility.Hidden;
                txtSelectedManholeDefectEndDistance.Visibility = Visibility.Hidden;
                return;
                }
            txtSelectedManholeDefectStartDistance.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            txtSelectedManholeDefectEndDistance.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // The end label widens the shared column only when it is Visible, so a hidden end
            // label does not push the start label further left.
            double labelWidth = Math.Max(txtSelectedManholeDefectStartDistance.DesiredSize.Width, txtSelectedManholeDefectEndDistance.Visibility == Visibility.Visible ? txtSelectedManholeDefectEndDistance.DesiredSize.Width : 0d);
            double labelLeft = Math.Max(0, manholeBounds.Left - labelWidth - 12d);
            double startRatio = Math.Max(0d, Math.Min(1d, state.StartDistance / m_rLength));
            double endRatio = Math.Max(0d, Math.Min(1d, state.EndDistance / m_rLength));
            double startY = manholeBounds.Top + manholeBounds.Height * startRatio;
            double endY = manholeBounds.Top + manholeBounds.Height * endRatio;
            PositionManholeDistanceLabel(txtSelectedManholeDefectStartDistance, startY, labelLeft);
            PositionManholeDistanceLabel(txtSelectedManholeDefectEndDistance, endY, labelLeft);
            }

        /// <summary>
        /// Draws one horizontal track per pipe inspection, stacked downward from startTop at 24 px
        /// intervals, with each track's x span showing the part of the pipe that inspection covers.
        /// </summary>
        private void UpdateInspectionOverlay(Rect pipeBounds, double startTop)
            {
            // Clearing happens before the guards, so stale tracks disappear even when nothing new
            // is drawn.
            ClearInspectionOverlay();
            if (m_bDrawJunction || m_rPipeLength <= 0 || inspectionOverlayCanvas.ActualWidth <= 0 || inspectionOverlayCanvas.ActualHeight <= 0)
                return;
            List<Inspection>? inspections = m_pCurrentPipeInspections;
            if (inspections == null || inspections.Count < 1)
                return;
            // The track spans the projected pipe, clipped to the canvas width; a pipe that lies
            // entirely off-canvas gives a width of 0 or less and draws nothing.
            double trackStartX = Math.Max(0d, pipeBounds.Left);
            double trackEndX = Math.Min(inspectionOverlayCanvas.ActualWidth, pipeBounds.Right);
            double trackWidth = trackEndX - trackStartX;
            if (trackWidth <= 0)
                return;
            const double trackSpacing = 24d;
            int trackIndex = 0;
            foreach (Inspection? inspection in inspections)
                {
                double trackY = startTop + trackIndex * trackSpacing;
                // Uses break rather than continue: once a track would pass the bottom of the
                // canvas, all later inspections are skipped.
                if (trackY + trackSpacing > inspectionOverlayCanvas.ActualHeight)
                    break;
                double startDistance = GetInspectionCoverageStart(inspection);
                double endDistance = GetInspectionCoverageEnd(inspection);
                // Coverage distances map linearly from pipe length to pixels; e.g. start X 100,
                // width 400, length 50 and coverage 10 to 35 give x1 = 180 and x2 = 380.
                double x1 = trackStartX + trackWidth * startDistance / m_rPipeLength;
                double x2 = trackStartX + trackWidth * endDistance / m_rPipeLength;
                // The values are swapped so that x1 is always the left end, whichever way the
                // coverage runs.
                if (x2 < x1)
                    (x1, x2) = (x2, x1);
                // Tag carries the InspectionID, and Checked and Unchecked share one handler. The
                // box sits 24 px left of the track start, clamped at 0.
                CheckBox visibilityCheckBox = new CheckBox
                    {
                    IsChecked = inspection.Active,
                    Tag = inspection.InspectionID,
                    Width = 16,
                    Height = 16,
                    Opacity = 0.8
                    };
                visibilityCheckBox.Checked += InspectionVisibilityCheckBox_Changed;
                visibilityCheckBox.Unchecked += InspectionVisibilityCheckBox_Changed;
                Canvas.SetLeft(visibilityCheckBox, Math.Max(0d, x1 - 24d));
                Canvas.SetTop(visibilityCheckBox, trackY - 2d);
                inspectionOverlayCanvas.Children.Add(visibilityCheckBox);
                // The line runs at trackY + 8, and the ticks span trackY + 2 to + 14 around it.
                // Inactive inspections use a lighter gray and a 3-on, 3-off dash.
                Line trackLine = new Line
                    {
                    X1 = x1, X2 = x2, Y1 = trackY + 8, Y2 = trackY + 8,
                    Stroke = inspection.Active ? WinMedia.Brushes.DimGray : WinMedia.Brushes.DarkGray,
                    StrokeThickness = 1.2
                    };
                if (!inspection.Active)
                    trackLine.StrokeDashArray = new DoubleCollection { 3, 3 };
                AttachInspectionOpenHandler(trackLine, inspection);
                inspectionOverlayCanvas.Children.Add(trackLine);
                // The marker and arrow reuse the line's brush, so they follow its active or
                // inactive colour.
                AddInspectionPlaybackMarker(inspection, x1, x2, trackY + 8, trackLine.Stroke);
                AddInspectionDirectionArrow(inspection, x1, x2, trackY + 8, trackLine.Stroke, inspection.Active);
                Line startTick = new Line { X1 = x1, X2 = x1, Y1 = trackY + 2, Y2 = trackY + 14, Stroke = trackLine.Stroke, StrokeThickness = 1.0 };
                if (!inspection.Active)
                    startTick.StrokeDashArray = new DoubleCollection { 3, 3 };
                AttachInspectionOpenHandler(startTick, inspection);
                inspectionOverlayCanvas.Children.Add(startTick);
                Line endTick = new Line { X1 = x2, X2 = x2, Y1 = trackY + 2, Y2 = trackY + 14, Stroke = trackLine.Stroke, StrokeThickness = 1.0 };
                if (!inspection.Active)
                    endTick.StrokeDashArray = new DoubleCollection { 3, 3 };
                AttachInspectionOpenHandler(endTick, inspection);
                inspectionOverlayCanvas.Children.Add(endTick);
                TextBlock label = new TextBlock
                    {
                    Text = FormatInspectionLabel(inspection),
                    Foreground = trackLine.Stroke,
                    FontSize = 10
                    };
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // A mostly opaque white backing keeps the label readable over the line and the 3D
                // view.
                Border labelBorder = new Border
                    {
                    Background = new SolidColorBrush(WinMedia.Color.FromArgb(235, 255, 255, 255)),
                    BorderBrush = WinMedia.Brushes.Transparent,
                    Padding = new Thickness(3d, 0d, 3d, 0d),
                    Child = label,
                    Opacity = inspection.Active ? 0.95 : 0.82
                    };
                labelBorder.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double lineWidth = Math.Abs(x2 - x1);
                double minimumLabelWidth = labelBorder.DesiredSize.Width;
                double labelCenterX = (x1 + x2) / 2d - labelBorder.DesiredSize.Width / 2d;
                // If the track is shorter than the label plus 28 px, the label moves outside it:
                // left of x1 when IsUpstream() is true, otherwise right of x2. E.g. a 60 px label
                // on a 70 px track moves because 70 < 88. The result is then clamped into the
                // canvas.
                if (lineWidth < minimumLabelWidth + 16d + 12d)
                    labelCenterX = inspection.IsUpstream() == true ? x1 - labelBorder.DesiredSize.Width - 6d : x2 + 6d;
                labelCenterX = Math.Max(0d, Math.Min(labelCenterX, inspectionOverlayCanvas.ActualWidth - labelBorder.DesiredSize.Width));
                double labelY = Math.Max(0d, trackY + 1d);
                Canvas.SetLeft(labelBorder, labelCenterX);
                Canvas.SetTop(labelBorder, labelY);
                AttachInspectionOpenHandler(labelBorder, inspection);
                inspectionOverlayCanvas.Children.Add(labelBorder);
                // Entries are keyed by InspectionID, so a duplicate ID overwrites the earlier
                // track's entry and only the last one is kept.
                _inspectionOverlayVisualStates[inspection.InspectionID] = new InspectionOverlayVisualState
                    {
                    Line = trackLine,
                    StartTick = startTick,
                    EndTick = endTick,
                    Label = label,
                    LineStrokeThickness = trackLine.StrokeThickness,
                    TickStrokeThickness = startTick.StrokeThickness
                };
                trackIndex++;
                }

            // Runs after every track's state is registered, so highlighting can find all of them.
            UpdateHighlightedInspectionOverlay();
            }

        /// <summary>
        /// Builds vertical inspection tracks beside the projected manhole in junction mode. Unlike
        /// the pipe version, it returns before clearing when not in junction mode.
        /// </summary>
        private void UpdateManholeInspectionOverlay()
            {
            if (!m_bDrawJunction)
                return;
            ClearInspectionOverlay();
            if (inspectionOverlayCanvas.ActualWidth <= 0 || inspectionOverlayCanvas.ActualHeight <= 0)
                return;
            List<ManholeInspection>? inspections = m_pCurrentManholeInspections;
            if (inspections == null || inspections.Count < 1)
                return;
            Rect? manholeBounds = GetProjectedManholeBounds();
            if (!manholeBounds.HasValue)
                return;
            Rect bounds = manholeBounds.Value;
            // Tracks run from 8 px inside the manhole's top to 8 px inside its bottom. The top
            // stays at least 24 px down to leave room for the checkbox drawn 22 px above it, and
            // the bottom stays 16 px above the canvas edge.
            double trackTop = Math.Max(24d, bounds.Top + 8d);
            double trackBottom = Math.Min(inspectionOverlayCanvas.ActualHeight - 16d, bounds.Bottom - 8d);
            // Tracks shorter than 24 px are not drawn at all.
            if (trackBottom <= trackTop + 24d)
                return;
            const double trackSpacing = 30d;
            // The first track sits 28 px right of the manhole. If it would not fit, it moves 28 px
            // left of the manhole instead, and later tracks still step 30 px to the right from
            // that start.
            double firstTrackX = bounds.Right + 28d;
            if (firstTrackX + 16d > inspectionOverlayCanvas.ActualWidth)
                firstTrackX = Math.Max(0d, bounds.Left - 28d);
            int trackIndex = 0;
            foreach (ManholeInspection? inspection in inspections)
                {
                double trackX = firstTrackX + trackIndex * trackSpacing;
                // Uses break, so inspections past the first track that falls outside the canvas
                // are not drawn.
                if (trackX < 0 || trackX > inspectionOverlayCanvas.ActualWidth - 16d)
                    break;
                WinMedia.Brush stroke = inspection.Active ? WinMedia.Brushes.DimGray : WinMedia.Brushes.DarkGray;
                CheckBox visibilityCheckBox = new CheckBox
                    {
                    IsChecked = inspection.Active,
                    Tag = inspection.InspectionID,
                    Width = 16,
                    Height = 16,
                    Opacity = 0.85
                    };
                visibilityCheckBox.Checked += ManholeInspectionVisibilityCheckBox_Changed;
                visibilityCheckBox.Unchecked += ManholeInspectionVisibilityCheckBox_Changed;
                // The checkbox is centred on the track line and sits 22 px above the track top,
                // clamped at 0.
                Canvas.SetLeft(visibilityCheckBox, Math.Max(0d, trackX - 8d));
                Canvas.SetTop(visibilityCheckBox, Math.Max(0d, trackTop - 22d));
                inspectionOverlayCanvas.Children.Add(visibilityCheckBox);
                Line guideLine = new Line
                    {
                    X1 = trackX, X2 = trackX, Y1 = trackTop, Y2 = trackBottom,
                    Stroke = stroke, StrokeThickness = 1.4
                    };
                if (!inspection.Active)
                    guideLine.StrokeDashArray = new DoubleCollection { 3, 3 };
                AttachManholeInspectionOpenHandler(guideLine, inspection);
                inspectionOverlayCanvas.Children.Add(guideLine);
                AddManholeInspectionDirectionArrow(trackX, trackBottom, stroke, inspection.Active);
                TextBlock label = new TextBlock
                    {
                    Text = FormatManholeInspectionLabel(inspection),
                    Foreground = stroke,
                    FontSize = 10
                    };
                label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // The label is rotated 90° about its own centre. RenderTransform does not change
                // layout, so DesiredSize stays the unrotated size.
                Border labelBorder = new Border
                    {
                    Background = new SolidColorBrush(WinMedia.Color.FromArgb(235, 255, 255, 255)),
                    BorderBrush = WinMedia.Brushes.Transparent,
                    Padding = new Thickness(3d, 0d, 3d, 0d),
                    Child = label,
                    Opacity = inspection.Active ? 0.95 : 0.82,
                    RenderTransformOrigin = new Point(0.5d, 0.5d),
                    RenderTransform = new RotateTransform(90d)
                    };
                labelBorder.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // Centring on the track X and on the track's midpoint uses the unrotated size.
                // Because rotation is about the centre, the rotated label keeps that same centre
                // point.
                double labelLeft = Math.Max(0d, Math.Min(trackX - labelBorder.DesiredSize.Width / 2d, inspectionOverlayCanvas.ActualWidth - labelBorder.DesiredSize.Width));
                double labelTop = Math.Max(0d, Math.Min((trackTop + trackBottom) / 2d - labelBorder.DesiredSize.Height / 2d, inspectionOverlayCanvas.ActualHeight - labelBorder.DesiredSize.Height));
                Canvas.SetLeft(labelBorder, labelLeft);
                Canvas.SetTop(labelBorder, labelTop);
                AttachManholeInspectionOpenHandler(labelBorder, inspection);
                inspectionOverlayCanvas.Children.Add(labelBorder);
                // Manhole tracks have no ticks, so a fixed tick thickness of 1.0 is stored.
                _inspectionOverlayVisualStates[inspection.InspectionID] = new InspectionOverlayVisualState
                    {
                    Line = guideLine,
                    Label = label,
                    LineStrokeThickness = guideLine.StrokeThickness,
                    TickStrokeThickness = 1.0
                    };
                trackIndex++;
                }

            UpdateHighlightedInspectionOverlay();
            }

        /// <summary>
        /// Draws a filled downward-pointing triangle whose tip is 8 px below the track bottom and
        /// whose 9 px base is 2 px above it, so it overlaps the end of the line. Inactive arrows
        /// are drawn more transparent.
        /// </summary>
        private void AddManholeInspectionDirectionArrow(double trackX, double trackBottom, WinMedia.Brush stroke, bool isActive)
            {
            System.Windows.Shapes.Polygon arrow = new System.Windows.Shapes.Polygon
                {
                Fill = stroke,
                Stroke = stroke,
                StrokeThickness = 0.8,
                Opacity = isActive ? 0.90 : 0.65,
                Points = new PointCollection
                    {
                    new Point(trackX, trackBottom + 8d),
                    new Point(trackX - 4.5d, trackBottom - 2d),
                    new Point(trackX + 4.5d, trackBottom - 2d)
                    }
                };
            inspectionOverlayCanvas.Children.Add(arrow);
            }
        }
    }
