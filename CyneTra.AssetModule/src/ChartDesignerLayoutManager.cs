/*
 * Keeps a saved chart definition attached to each ChartControl and reapplies it whenever the
 * chart's series change, while keeping the chart's live data. ShowDesigner and CaptureLayout
 * produce the stored text by serializing a data-free clone to base64, and RestoreLayout and
 * ReapplyLayout load it back through ApplyTrackedLayout. The first registration of a chart hooks
 * Invalidated. Chart_Invalidated then compares the series signature with the one recorded after
 * the last apply, and queues a reapply when they differ. ApplyTrackedLayout snapshots the current
 * series, axes and constant lines, loads the stored definition, merges the snapshot back, and
 * records a fresh signature so that its own redraw does not start another apply.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.Designer;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Owns the native DevExpress ChartDesigner lifecycle for a host-specific ChartControl.
    ///
    /// Layout is tracked per ChartControl instance via ConditionalWeakTable:
    ///   Layout        — base64 of the last chart definition saved (by user or programmatically).
    ///   Applying      — guard set while LoadFromStream runs so Chart_Invalidated and
    ///                   RestoreLayout cannot recurse or capture an incomplete state.
    ///   SeriesSignature — starts with the series count and mixes in (value * 397 XOR
    ///                     RuntimeHelpers.GetHashCode(series)) for every loaded Series,
    ///                     giving an O(Count) change-detection key without LINQ allocations.
    /// </summary>
    public static class ChartDesignerLayoutManager
    {
        // ── State ─────────────────────────────────────────────────────────────

        private sealed class LayoutState
        {
            public string? Layout { get; set; }
            public bool    Applying { get; set; }
            /// <summary>
            /// Set when a reapply has been queued with BeginInvoke, so Invalidated events that
            /// arrive before it runs do not queue a second one; the queued delegate clears it.
            /// </summary>
            public bool    ApplyScheduled { get; set; }
            public int     SeriesSignature { get; set; }
        }

        /// <summary>
        /// ConditionalWeakTable holds each entry only while its chart is reachable elsewhere, so
        /// the table alone does not keep a closed chart alive; entries are also removed explicitly
        /// on Disposed.
        /// </summary>
        private static readonly ConditionalWeakTable<ChartControl, LayoutState> s_states = new();

        // ── Designer ──────────────────────────────────────────────────────────

        public static bool ShowDesigner(ChartControl chart)
        {
            if (chart == null) return false;
            var designer = new DevExpress.XtraCharts.Designer.ChartDesigner(chart);
            // Cancelling the designer leaves the tracked layout untouched and returns false.
            if (designer.ShowDialog() != DialogResult.OK) return false;

            // The edited chart is stored together with its current series signature, so the next
            // Invalidated event does not reapply the layout that was just saved.
            SetTrackedLayout(chart, CaptureLayout(chart));
            // Listeners are notified only after the new layout is tracked.
            GraphWorkspaceService.NotifyChartLayoutChanged(chart);
            return true;
        }

        // ── Capture / Restore ─────────────────────────────────────────────────

        /// <summary>
        /// Walks the control tree to find a ChartControl, then serializes it.
        /// </summary>
        public static string? CaptureLayout(Control? graphForm)
        {
            // Returns null when no ChartControl is found, because the ChartControl overload
            // rejects null.
            return CaptureLayout(FindChart(graphForm));
        }

        public static string? CaptureLayout(ChartControl? chart)
        {
            if (chart == null || chart.IsDisposed)
                return null;

            using var snapshot = (ChartControl)chart.Clone();
            // Data sources and points are removed from the clone, so the saved definition carries
            // layout and series settings but no data; using disposes the clone afterwards.
            snapshot.DataSource = null;
            foreach (Series series in snapshot.Series)
            {
                series.DataSource = null;
                series.Points.Clear();
            }

            using var stream = new MemoryStream();
            snapshot.SaveToStream(stream);
            // Base64 turns the binary stream into a string; ApplyTrackedLayout decodes it with
            // Convert.FromBase64String.
            return Convert.ToBase64String(stream.ToArray());
        }

        public static bool RestoreLayout(Control? graphForm, string? layout)
        {
            return RestoreLayout(FindChart(graphForm), layout);
        }

        public static bool RestoreLayout(ChartControl? chart, string? layout)
        {
            // Blank layout text is rejected before any state is created, so the chart is not
            // registered for Invalidated handling.
            if (chart == null || chart.IsDisposed || string.IsNullOrWhiteSpace(layout)) return false;

            // Creating state here also subscribes the chart to Invalidated, so later series
            // changes reapply this layout.
            var state = GetOrCreateState(chart);
            state.Layout = layout;
            // With preserveRenderedState false, the definition's own axis titles, secondary axes
            // and label settings win; only series data and constant lines are carried over.
            var restored = ApplyTrackedLayout(chart, state, false);
            // The signature is refreshed even when the apply fails, so the next Invalidated event
            // does not retry the same series set.
            state.SeriesSignature = GetSeriesSignature(chart);
            return restored;
        }

        /// <summary>
        /// Re-applies the last known layout to the ChartControl.
        /// No-op if no layout has been captured yet.
        /// </summary>
        public static bool ReapplyLayout(Control? graphForm)
        {
            return ReapplyLayout(FindChart(graphForm));
        }

        public static bool ReapplyLayout(ChartControl? chart)
        {
            // Unlike RestoreLayout, this never registers a chart: a chart without tracked state,
            // or with blank layout text, returns false.
            if (chart == null || chart.IsDisposed ||
                !s_states.TryGetValue(chart, out var state) || string.IsNullOrWhiteSpace(state.Layout))
                return false;

            return ApplyTrackedLayout(chart, state, preserveRenderedState: true);
        }

        /// <summary>
        /// Depth-first search in Controls order: the root itself wins, otherwise the first
        /// ChartControl in the first child subtree that contains one.
        /// </summary>
        internal static ChartControl? FindChart(Control? root)
        {
            if (root == null)
                return null;

            if (root is ChartControl direct)
                return direct;

            foreach (Control child in root.Controls)
            {
                var chart = FindChart(child);
                if (chart != null)
                    return chart;
            }

            return null;
        }

        // ── Private ───────────────────────────────────────────────────────────

        private static LayoutState GetOrCreateState(ChartControl chart)
        {
            if (s_states.TryGetValue(chart, out var existing))
                return existing;

            var state = new LayoutState();
            s_states.Add(chart, state);
            // State is created once per chart, so the handler is attached once; the Disposed
            // handler drops the table entry when the chart goes away.
            chart.Invalidated += Chart_Invalidated;
            chart.Disposed    += (_, _) => s_states.Remove(chart);
            // Initialize signature to the chart's state at registration time so the
            // first Chart_Invalidated call sees a matching signature and skips the
            // no-op restore.
            state.SeriesSignature = GetSeriesSignature(chart);
            return state;
        }

        private static void SetTrackedLayout(ChartControl chart, string? layout)
        {
            // Null or blank text is accepted; Chart_Invalidated and ApplyTrackedLayout then do
            // nothing for this chart.
            var state = GetOrCreateState(chart);
            state.Layout = layout;
            state.SeriesSignature = GetSeriesSignature(chart);
        }

        /// <summary>
        /// Called whenever ChartControl fires Invalidated.
        /// We compare the current series signature to the one captured after the last
        /// full layout application. If they match, nothing structural has changed — skip.
        /// If they differ (new data loaded), re-apply the tracked layout.
        /// The guard ensures RestoreLayout's own LoadFromStream cannot re-enter this handler.
        /// </summary>
        private static void Chart_Invalidated(object? sender, InvalidateEventArgs e)
        {
            if (sender is not ChartControl chart || chart.IsDisposed ||
                !s_states.TryGetValue(chart, out var state) || state.Applying ||
                string.IsNullOrWhiteSpace(state.Layout))
                return;

            var currentSignature = GetSeriesSignature(chart);
            // Example: a data reload that replaces two Series with new instances changes their
            // identity hashes, so the signatures differ and a reapply is queued; a repaint with
            // the same instances returns here.
            if (currentSignature == state.SeriesSignature || state.ApplyScheduled)
                return;

            state.ApplyScheduled = true;
            // BeginInvoke needs a window handle, so a chart without one is updated at once; the
            // flag is cleared first so that later changes can queue again.
            if (!chart.IsHandleCreated)
            {
                state.ApplyScheduled = false;
                ApplyTrackedLayout(chart, state, preserveRenderedState: true);
                return;
            }

            // The apply is queued on the chart's message loop instead of running inside the
            // Invalidated handler; disposal is checked again because the chart may be gone before
            // the delegate runs.
            chart.BeginInvoke(new MethodInvoker(() =>
            {
                state.ApplyScheduled = false;
                if (!chart.IsDisposed)
                    ApplyTrackedLayout(chart, state, preserveRenderedState: true);
            }));
        }

        /// <summary>
        /// Loads the stored layout into <paramref name="chart"/> unless an apply is already running.
        /// Sets the Applying guard while actually touching the control.
        /// Updates SeriesSignature on success.
        /// Returns true if an apply was attempted and succeeded.
        /// </summary>
        private static bool ApplyTrackedLayout(ChartControl chart, LayoutState state,
            bool preserveRenderedState)
        {
            // A nested call returns false here instead of loading twice.
            if (state.Applying || string.IsNullOrWhiteSpace(state.Layout))
                return false;

            state.Applying = true;
            try
            {
                // Clones of the live series are taken before LoadFromStream replaces the
                // collection; they carry the data, names and view settings that are merged back
                // afterwards.
                var currentSeries = chart.Series.Cast<Series>().Select(series => (Series)series.Clone()).ToList();
                var xyDiagram = chart.Diagram as XYDiagram;
                // Constant lines are captured whenever the diagram is an XYDiagram, whatever
                // preserveRenderedState is; titles and secondary axes are captured only in
                // preserve mode.
                var renderedConstantLines = xyDiagram?.AxisX.ConstantLines.Cast<ConstantLine>()
                    .Select(line => (ConstantLine)line.Clone()).ToList();
                var renderedXAxisTitle = preserveRenderedState ? (chart.Diagram as XYDiagram)?.AxisX.Title.Text : null;
                var renderedYAxisTitle = preserveRenderedState ? (chart.Diagram as XYDiagram)?.AxisY.Title.Text : null;
                var renderedSecondaryAxes = preserveRenderedState
                    ? (chart.Diagram as XYDiagram)?.SecondaryAxesY.Cast<SecondaryAxisY>()
                        .Select(axis => (SecondaryAxisY)axis.Clone()).ToList()
                    : null;
                byte[] data;
                try
                {
                    data = Convert.FromBase64String(state.Layout);
                }
                catch (FormatException)
                {
                    // A stored string that is not valid base64 returns false before the chart is
                    // touched; the outer finally still clears Applying.
                    return false;
                }

                // The chart-level DataSource is remembered because loading the definition may
                // replace it; the finally puts it back even when loading or merging throws.
                object? existingDataSource = chart.DataSource;
                try
                {
                    using var stream = new MemoryStream(data, writable: false);
                    chart.LoadFromStream(stream);
                    RestoreCurrentSeriesData(chart, currentSeries, preserveRenderedState);
                }
                finally
                {
                    if (!ReferenceEquals(chart.DataSource, existingDataSource))
                        chart.DataSource = existingDataSource;
                }

                // Constant lines and the preserved axis state are restored only when the chart had
                // an XYDiagram before loading and still has one after.
                if (renderedConstantLines != null &&
                    chart.Diagram is XYDiagram reappliedDiagram)
                {
                    reappliedDiagram.AxisX.ConstantLines.Clear();
                    foreach (var line in renderedConstantLines)
                        reappliedDiagram.AxisX.ConstantLines.Add(line);
                    if (preserveRenderedState)
                    {
                        reappliedDiagram.AxisX.Title.Text = renderedXAxisTitle;
                        reappliedDiagram.AxisY.Title.Text = renderedYAxisTitle;
                        RestoreRenderedSecondaryAxes(reappliedDiagram, renderedSecondaryAxes);
                        // Indexing chart.Series by currentSeries positions stays in range because
                        // RestoreCurrentSeriesData adds exactly one series per current series, in
                        // the same order.
                        for (var index = 0; index < currentSeries.Count; index++)
                        {
                            if (currentSeries[index].View is XYDiagramSeriesViewBase renderedView &&
                                chart.Series[index].View is XYDiagramSeriesViewBase reappliedView)
                                reappliedView.AxisYName = renderedView.AxisYName;
                        }
                    }
                }

                // The signature is recorded after the series were replaced, so Invalidated events
                // caused by this apply see a match and do not queue another apply.
                state.SeriesSignature = GetSeriesSignature(chart);
                return true;
            }
            catch
            {
                // Any other exception from loading or merging reports failure; Applying is still
                // reset, and SeriesSignature keeps its previous value.
                return false;
            }
            finally
            {
                state.Applying = false;
            }
        }

        /// <summary>
        /// Merges live data into the newly loaded series. Each current series is paired with a
        /// loaded one by name, or by position when both lists have the same length. The loaded
        /// clone keeps its designer styling and takes the live data, unpaired current series are
        /// kept as they are, and unpaired loaded series are dropped. Example: current [A,B] and
        /// loaded [B,C]: A has no name match and takes position 0 (loaded B), renamed A; B's name
        /// match is taken, so B takes position 1 (C), renamed B.
        /// </summary>
        private static void RestoreCurrentSeriesData(
            ChartControl chart,
            IReadOnlyList<Series> currentSeries,
            bool preserveRenderedState)
        {
            var loadedSeries = chart.Series.Cast<Series>().Select(series => (Series)series.Clone()).ToList();
            var matched = new bool[loadedSeries.Count];
            var restored = new List<Series>(currentSeries.Count);

            for (var currentIndex = 0; currentIndex < currentSeries.Count; currentIndex++)
            {
                var current = currentSeries[currentIndex];
                var targetIndex = -1;
                for (var index = 0; index < loadedSeries.Count; index++)
                {
                    if (matched[index] || loadedSeries[index].Name != current.Name)
                        continue;

                    targetIndex = index;
                    break;
                }

                // The positional fallback applies only when both lists have the same count and
                // that slot is still free, so a renamed series can still take the styling at its
                // own index.
                if (targetIndex < 0 && loadedSeries.Count == currentSeries.Count &&
                    currentIndex < loadedSeries.Count && !matched[currentIndex])
                    targetIndex = currentIndex;

                if (targetIndex < 0)
                {
                    restored.Add(current);
                    continue;
                }

                matched[targetIndex] = true;
                var target = loadedSeries[targetIndex];
                // In preserve mode, a series whose loaded view type differs from the rendered one
                // is kept as rendered, so the definition cannot switch its view type.
                if (preserveRenderedState && target.View.GetType() != current.View.GetType())
                {
                    restored.Add(current);
                    continue;
                }

                RestoreSeriesData(target, current);
                if (preserveRenderedState)
                {
                    // Label visibility and text pattern follow the rendered chart only in preserve
                    // mode.
                    target.LabelsVisibility = current.LabelsVisibility;
                    target.Label.TextPattern = current.Label.TextPattern;
                }
                restored.Add(target);
            }

            // The collection is rebuilt in current-series order, so its count equals
            // currentSeries.Count.
            chart.Series.Clear();
            chart.Series.AddRange(restored.ToArray());
        }

        /// <summary>
        /// Axes are compared by name, position by position. If the count or any name differs, the
        /// axes are replaced by the rendered clones. Otherwise the loaded axes stay and take only
        /// title text, title visibility and the zero-level setting from the rendered ones.
        /// </summary>
        private static void RestoreRenderedSecondaryAxes(XYDiagram diagram, IReadOnlyList<SecondaryAxisY>? renderedAxes)
        {
            if (renderedAxes == null) return;

            var currentAxes = diagram.SecondaryAxesY.Cast<SecondaryAxisY>().ToList();
            if (currentAxes.Count != renderedAxes.Count ||
                currentAxes.Where((axis, index) => axis.Name != renderedAxes[index].Name).Any())
            {
                diagram.SecondaryAxesY.Clear();
                foreach (var axis in renderedAxes)
                    diagram.SecondaryAxesY.Add(axis);
                return;
            }

            for (var index = 0; index < currentAxes.Count; index++)
            {
                currentAxes[index].Title.Text = renderedAxes[index].Title.Text;
                currentAxes[index].Title.Visibility = renderedAxes[index].Title.Visibility;
                currentAxes[index].WholeRange.AlwaysShowZeroLevel =
                    renderedAxes[index].WholeRange.AlwaysShowZeroLevel;
            }
        }

        /// <summary>
        /// Moves the binding and data identity of current onto target, which keeps its view and
        /// styling. Target is cleared first so that no data from the loaded definition remains. A
        /// data source takes precedence, and the cloned points are added only when there is none.
        /// </summary>
        private static void RestoreSeriesData(Series target, Series current)
        {
            var dataSource = current.DataSource;
            var name = current.Name;
            var tag = current.Tag;
            var argumentDataMember = current.ArgumentDataMember;
            var valueDataMembers = current.ValueDataMembers.Cast<string>().ToArray();
            var points = current.Points.Cast<SeriesPoint>().Select(point => (SeriesPoint)point.Clone()).ToArray();

            target.DataSource = null;
            target.Points.Clear();
            target.Name = name;
            target.Tag = tag;
            target.ArgumentDataMember = argumentDataMember;
            target.ValueDataMembers.Clear();
            target.ValueDataMembers.AddRange(valueDataMembers);
            if (dataSource is not null)
            {
                target.DataSource = dataSource;
            }
            else if (points.Length > 0)
            {
                target.Points.AddRange(points);
            }
        }

        /// <summary>
        /// O(Count) fingerprint of the chart's series collection.
        /// Starts with the series count (distinguishes 1 loaded field from 3 loaded fields)
        /// then mixes in the identity hash of every Series instance, multiplying by 397
        /// before each XOR, without LINQ allocations.
        /// </summary>
        private static int GetSeriesSignature(ChartControl chart)
        {
            // An empty collection yields 0; one series with identity hash h yields (1 * 397) ^ h.
            // Int arithmetic wraps on overflow unless checked arithmetic is enabled, and a
            // collision makes a real change look unchanged.
            var sig = chart.Series.Count;
            foreach (Series s in chart.Series)
            {
                sig = (sig * 397) ^ RuntimeHelpers.GetHashCode(s);
            }
            return sig;
        }
}
}
