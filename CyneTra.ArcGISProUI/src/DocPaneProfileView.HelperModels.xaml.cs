/*
 * Holds the private state records and small drawing helpers that the profile view uses for
 * defects, manholes, draft rehabs and inspection overlays, which are drawn in a 3D scene with 2D
 * canvases on top. Each state class keeps its visuals together with brushes, sizes, label and
 * selection geometry, and a start and end distance. Back-shadow lines are built through a run
 * builder passed by ref: start a polyline, add points, then flush it onto the back-shadow canvas.
 * Distance labels are centred on a given height and kept inside the distance overlay canvas.
 */
namespace CyneTra.ArcGISProUI
{
    using CyneTra.Core.Info;
    using CyneTra.Core.Survey;
    using HelixToolkit.Wpf;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;
    using System.Windows.Shapes;

    /// <summary>
    /// Interaction logic for DocPaneProfileView.xaml
    /// </summary>
    public partial class DocPaneProfileView : UserControl
    {
        #region Constants

        private static readonly string[] DefectMapLayerNames = {
            "Pipe Defects",
            "Connections",
            "Continous"
        };

        #endregion

        #region Private Members

        /// <summary>
        /// Static, so one pending value is shared by every instance of the view; it starts as null.
        /// </summary>
        static HoloViewInfo m_pPendingHoloViewInfo = null;
        #endregion

        #region Helper Models

        /// <summary>
        /// Bundles one defect's tube visuals with their fills and diameters, its overlays, label
        /// and selection geometry, so they can all be found again from one object.
        /// </summary>
        private sealed class DefectVisualState
        {
            public TubeVisual3D Visual { get; init; }
            public Brush Fill { get; init; }
            public double Diameter { get; init; }
            public TubeVisual3D SecondaryVisual { get; init; }
            public Brush SecondaryFill { get; init; }
            public double SecondaryDiameter { get; init; }
            /// <summary>
            /// Extra visuals, fills and diameters are held in separate lists rather than in one
            /// combined record.
            /// </summary>
            public IReadOnlyList<TubeVisual3D> ExtraVisuals { get; init; }
            public IReadOnlyList<Brush> ExtraFills { get; init; }
            public IReadOnlyList<double> ExtraDiameters { get; init; }
            public IReadOnlyList<ModelVisual3D> ExtraModelVisuals { get; init; }
            public IReadOnlyList<Material> ExtraModelMaterials { get; init; }
            public IReadOnlyList<ManholeBackShadowOverlay> ManholeBackShadowOverlays { get; init; }
            public IReadOnlyList<Brush> ManholeBackShadowStrokes { get; init; }
            public IReadOnlyList<double> ManholeBackShadowThicknesses { get; init; }
            public IReadOnlyList<ManholeScreenArcOverlay> ManholeScreenArcOverlays { get; init; }
            public IReadOnlyList<Brush> ManholeScreenArcStrokes { get; init; }
            public IReadOnlyList<double> ManholeScreenArcThicknesses { get; init; }
            public int Score { get; init; }
            public Point3D LabelPosition { get; init; }
            public string LabelText { get; init; }
            public BillboardTextVisual3D LabelVisual { get; init; }
            public Brush LabelForeground { get; init; }
            public double LabelFontSize { get; init; }
            public Point3D SelectionPoint { get; init; }
            public IReadOnlyList<Point3D> SelectionPath { get; init; }
            public double StartDistance { get; init; }
            public double EndDistance { get; init; }
        }

        /// <summary>
        /// One run of back-shadow points: the overlay it draws and the polyline being filled.
        /// </summary>
        private struct PipeBackShadowRunBuilder
        {
            public PipeBackShadowOverlay Overlay;
            public Polyline? CurrentPolyline;
        }

        /// <summary>Where pipe distance labels start across the overlay canvas.</summary>
        private struct DistanceLabelPlacementContext
        {
            public double LabelLeft;
        }

        /// <summary>Where manhole distance labels start across the overlay canvas.</summary>
        private struct ManholeDistanceLabelPlacementContext
        {
            public double LabelLeft;
        }

        /// <summary>
        /// All three properties are init-only, so a pipe overlay cannot be restyled after it is
        /// built.
        /// </summary>
        private sealed class PipeBackShadowOverlay
        {
            public Point3DCollection Path { get; init; }
            public Brush Stroke { get; init; }
            public double Thickness { get; init; }
        }

        /// <summary>
        /// Unlike the pipe overlay, Stroke and Thickness have setters, so they can change after the
        /// overlay is created; only Path is fixed.
        /// </summary>
        private sealed class ManholeBackShadowOverlay
        {
            public Point3DCollection Path { get; init; }
            public Brush Stroke { get; set; }
            public double Thickness { get; set; }
        }

        private sealed class ManholeScreenArcOverlay
        {
            public Point3DCollection Path { get; init; }
            public Brush Stroke { get; set; }
            public double Thickness { get; set; }
            /// <summary>
            /// Set only at creation; it marks whether this arc belongs to the front half.
            /// </summary>
            public bool FrontHalf { get; init; }
        }

        /// <summary>
        /// Groups the 2D line, its two end ticks and its label with the stroke thicknesses stored
        /// beside them.
        /// </summary>
        private sealed class InspectionOverlayVisualState
        {
            public Line Line { get; init; }
            public Line StartTick { get; init; }
            public Line EndTick { get; init; }
            public TextBlock Label { get; init; }
            public double LineStrokeThickness { get; init; }
            public double TickStrokeThickness { get; init; }
        }

        /// <summary>
        /// Keeps both a normal and a selected material, so selection state can be shown by swapping
        /// between them.
        /// </summary>
        private sealed class DraftRehabVisualState
        {
            public ModelVisual3D Visual { get; init; }
            public Material NormalMaterial { get; init; }
            public Material SelectedMaterial { get; init; }
            public BillboardTextVisual3D LabelVisual { get; init; }
            public Brush LabelForeground { get; init; }
            public double LabelFontSize { get; init; }
            public Point3D LabelPosition { get; init; }
            public Point3D SelectionPoint { get; init; }
            public IReadOnlyList<Point3D> SelectionPath { get; init; }
            public double StartDistance { get; init; }
            public double EndDistance { get; init; }
        }
        #endregion

        #region Selection

        /// <summary>
        /// Matches by InspectionID alone; m_pInspection must already be set when this is called.
        /// </summary>
        private bool IsCurrentInspection(Inspection item) => item.InspectionID == m_pInspection.InspectionID;

        private bool IsCurrentManholeInspection(ManholeInspection item) => item.InspectionID == m_pManholeInspection.InspectionID;

        /// <summary>
        /// Joins the calendar day of Date with the time of day of Time; a Date left at MinValue
        /// adds nothing beyond MinValue, and a Time at MinValue adds zero, so a Time of 14:30 on a
        /// set Date gives that day at 14:30.
        /// </summary>
        private DateTime GetInspectionTimestamp(Inspection item) =>
            (item.Date > DateTime.MinValue ? item.Date.Date : DateTime.MinValue) +
            (item.Time > DateTime.MinValue ? item.Time.TimeOfDay : TimeSpan.Zero);

        private long GetInspectionId(Inspection item) => item.InspectionID;

        #endregion

        #region Pipe arc back shadow overlay

        /// <summary>
        /// Moves the channel 55% of the way toward white: 100 becomes 100 + 155 × 0.55 = 185.25,
        /// which the byte cast truncates to 185; 255 stays 255.
        /// </summary>
        private static byte LightenChannel(byte channel)
        {
            return (byte)Math.Min(255, channel + (255 - channel) * 0.55);
        }

        #endregion

        #region Profile screen-space back-shadow overlay

        /// <summary>
        /// Any polyline already in the builder is replaced without being added to a canvas, so
        /// flush before starting a new one. Hit testing is off so clicks pass through to the view
        /// beneath.
        /// </summary>
        private void StartBackShadowPolyline(ref PipeBackShadowRunBuilder builder)
        {
            var overlay = builder.Overlay;
            builder.CurrentPolyline = new Polyline
            {
                Stroke = overlay.Stroke,
                StrokeThickness = overlay.Thickness,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                StrokeLineJoin = PenLineJoin.Round,
                IsHitTestVisible = false
            };
        }

        private void FlushBackShadowPolyline(ref PipeBackShadowRunBuilder builder)
        {
            // A null polyline, or one with fewer than two points, fails the check and is dropped,
            // since it cannot draw a segment.
            if (builder.CurrentPolyline?.Points.Count >= 2)
                pipeBackShadowOverlayCanvas.Children.Add(builder.CurrentPolyline);

            // Cleared in every case, so the next point must start a fresh polyline.
            builder.CurrentPolyline = null;
        }

        /// <summary>
        /// Relies on the label having been measured, since DesiredSize is zero before a measure
        /// pass.
        /// </summary>
        private void PlaceDistanceLabel(TextBlock label, double centerY, ref DistanceLabelPlacementContext context)
        {
            // The left edge is pulled in so the label fits: with a 300-wide canvas, an 80-wide
            // label and LabelLeft 250, left becomes 220. The next line keeps it from going
            // negative.
            var left = Math.Min(context.LabelLeft, pipeDistanceOverlayCanvas.ActualWidth - label.DesiredSize.Width);
            left = Math.Max(0, left);

            var top = centerY - label.DesiredSize.Height / 2;
            // The label is centred on centerY, then clamped so it stays between the top and bottom
            // edges of the canvas.
            top = Math.Max(0, Math.Min(top, pipeDistanceOverlayCanvas.ActualHeight - label.DesiredSize.Height));

            Canvas.SetLeft(label, left);
            Canvas.SetTop(label, top);
        }

        private void PlaceManholeDistanceLabel(TextBlock label, double centerY, ref ManholeDistanceLabelPlacementContext context)
        {
            // Hidden or collapsed labels are left where they are rather than repositioned.
            if (label.Visibility != Visibility.Visible)
                return;

            // Uses the pipe distance canvas for its bounds, with the same clamping as the pipe
            // labels.
            var left = Math.Min(context.LabelLeft, pipeDistanceOverlayCanvas.ActualWidth - label.DesiredSize.Width);
            left = Math.Max(0, left);

            var top = centerY - label.DesiredSize.Height / 2;
            top = Math.Max(0, Math.Min(top, pipeDistanceOverlayCanvas.ActualHeight - label.DesiredSize.Height));

            Canvas.SetLeft(label, left);
            Canvas.SetTop(label, top);
        }

        #endregion
    }
}
