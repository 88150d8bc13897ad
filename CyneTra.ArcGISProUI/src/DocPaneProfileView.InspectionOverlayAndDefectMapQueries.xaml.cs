/*
 * Drives the inspection overlay on the profile view and finds the map features behind its defects.
 * The selected defect's inspection is looked up in the defect lookups and its overlay shapes are
 * thickened. Overlay elements carry their inspection in Tag, so a double-click opens the pipe or
 * manhole inspection editor, depending on m_bDrawJunction. A playback marker and a direction arrow
 * are drawn onto inspectionOverlayCanvas. Active-checkbox changes are saved to the database before
 * the cached inspections are updated and the view is redrawn. Upstream and downstream manhole
 * labels come from an async pipe-layer query, and defect rows are matched by SQL where clauses
 * built from ids or attributes.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Interaction logic for DocPaneProfileView.xaml
    /// </summary>
    public partial class DocPaneProfileView : UserControl
    {
        /// <summary>
        /// Finds the inspection id for the selected defect and highlights only that inspection's
        /// overlay, resetting every other state to its base thickness and normal font weight, so
        /// repeated calls give the same result. An id of 0 means nothing is selected or found, and
        /// then nothing is highlighted.
        /// </summary>
        private void UpdateHighlightedInspectionOverlay()
        {
            long highlightedInspectionId = 0;
            // An explicitly stored selected defect wins over the list view's current selection.
            var selectedDefect = m_pSelectedDefect ?? lstView?.SelectedItem as CyneTra.Core.Survey.CondtionDescription;
            // The object lookup is tried first; the id-only lookup is the fallback when the defect
            // has no entry there or its entry is null.
            if (selectedDefect != null && m_pDefectInspectionLookup.TryGetValue(selectedDefect, out var inspection) && inspection != null)
            {
                highlightedInspectionId = inspection.InspectionID;
            }
            else if (selectedDefect != null && m_pDefectInspectionIdLookup.TryGetValue(selectedDefect, out var inspectionId))
            {
                highlightedInspectionId = inspectionId;
            }

            foreach (var visualState in _inspectionOverlayVisualStates)
            {
                // The id must be greater than zero, so states keyed 0 or negative are never
                // highlighted even when no defect is selected.
                bool isHighlighted = highlightedInspectionId > 0 && visualState.Key == highlightedInspectionId;
                var state = visualState.Value;
                if (state == null)
                    continue;

                if (state.Line != null)
                {
                    // The highlighted width is the base width plus 1.4, but never below 2.6: a
                    // base of 1.0 gives max(2.4, 2.6) = 2.6, and a base of 2.0 gives 3.4, so a
                    // highlighted line is always thicker than its base.
                    state.Line.StrokeThickness = isHighlighted
                        ? Math.Max(state.LineStrokeThickness + 1.4, 2.6)
                        : state.LineStrokeThickness;
                }

                if (state.StartTick != null)
                {
                    // Ticks grow by 0.8 with a floor of 2.0: a base of 1.0 gives 2.0, and a base
                    // of 1.5 gives 2.3.
                    state.StartTick.StrokeThickness = isHighlighted
                        ? Math.Max(state.TickStrokeThickness + 0.8, 2.0)
                        : state.TickStrokeThickness;
                }

                if (state.EndTick != null)
                {
                    state.EndTick.StrokeThickness = isHighlighted
                        ? Math.Max(state.TickStrokeThickness + 0.8, 2.0)
                        : state.TickStrokeThickness;
                }

                if (state.Label != null)
                {
                    state.Label.FontWeight = isHighlighted ? FontWeights.Bold : FontWeights.Normal;
                }
            }
        }

        /// <summary>
        /// Stores the inspection in the element's Tag so the shared click handler can recover it.
        /// Elements that are not FrameworkElements, and null inspections, are ignored.
        /// </summary>
        private void AttachInspectionOpenHandler(UIElement element, CyneTra.Core.Survey.Inspection inspection)
        {
            if (!(element is FrameworkElement fe) || inspection == null)
                return;

            fe.Tag = inspection;
            // Removing the handler before adding it keeps exactly one subscription when the same
            // element is attached again, so a double-click opens the editor only once.
            fe.MouseLeftButtonDown -= InspectionOverlayElement_MouseLeftButtonDown;
            fe.MouseLeftButtonDown += InspectionOverlayElement_MouseLeftButtonDown;
        }

        private void InspectionOverlayElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Single clicks return without setting Handled, so they still reach other handlers.
            if (e.ClickCount < 2)
                return;

            if (!(sender is FrameworkElement fe) || !(fe.Tag is CyneTra.Core.Survey.Inspection inspection))
                return;

            OpenPipeInspectionForOverlayInspection(inspection);
            // The event is marked handled only after the editor was asked to open, so the
            // double-click does not also reach parent elements.
            e.Handled = true;
        }

        private void OpenPipeInspectionForOverlayInspection(CyneTra.Core.Survey.Inspection inspection)
        {
            // Pipe inspections open only when the view is not in junction mode; the manhole
            // counterpart requires the opposite.
            if (inspection == null || m_bDrawJunction)
                return;

            var pInspection = CyneTra.Application.AssetService.GetInstance().GetPipeInspectionInfo();
            string inspectionName = pInspection?.Name;
            if (string.IsNullOrWhiteSpace(inspectionName))
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find the current pipe inspection table.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            // When the inspection has no pipe id of its own, the pipe currently shown in the view
            // is used.
            string pipeId = !string.IsNullOrWhiteSpace(inspection.PipeID)
                ? inspection.PipeID
                : GetCurrentPipeId();

            CyneTra.AssetModule.AssetModule.EditPipeInspection(inspectionName, inspection.InspectionID, pipeId);
        }

        /// <summary>
        /// Manhole counterpart of AttachInspectionOpenHandler, with its own handler so pipe and
        /// manhole elements never share a click path.
        /// </summary>
        private void AttachManholeInspectionOpenHandler(UIElement element, CyneTra.Core.Survey.ManholeInspection inspection)
        {
            if (!(element is FrameworkElement fe) || inspection == null)
                return;

            fe.Tag = inspection;
            fe.MouseLeftButtonDown -= ManholeInspectionOverlayElement_MouseLeftButtonDown;
            fe.MouseLeftButtonDown += ManholeInspectionOverlayElement_MouseLeftButtonDown;
        }

        private void ManholeInspectionOverlayElement_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount < 2)
                return;

            if (!(sender is FrameworkElement fe) || !(fe.Tag is CyneTra.Core.Survey.ManholeInspection inspection))
                return;

            OpenManholeInspectionForOverlayInspection(inspection);
            e.Handled = true;
        }

        private void OpenManholeInspectionForOverlayInspection(CyneTra.Core.Survey.ManholeInspection inspection)
        {
            // Opens only in junction mode, and the manhole editor takes no pipe id.
            if (inspection == null || !m_bDrawJunction)
                return;

            var pInspection = CyneTra.Application.AssetService.GetInstance().GetManholeInspectionInfo();
            string inspectionName = pInspection?.Name;
            if (string.IsNullOrWhiteSpace(inspectionName))
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not find the current manhole inspection table.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            CyneTra.AssetModule.AssetModule.EditManholeInspection(inspectionName, inspection.InspectionID);
        }

        /// <summary>
        /// Draws the playback position dot only for the inspection currently loaded in
        /// m_pInspection, and only while _showPlaybackMarker is set. The position is the slider's
        /// progress, clamped to the range 0 to 1, laid along the span from startX to endX.
        /// </summary>
        private void AddInspectionPlaybackMarker(
            CyneTra.Core.Survey.Inspection inspection,
            double startX,
            double endX,
            double centerY,
            Brush stroke)
        {
            if (!_showPlaybackMarker || inspection == null || m_pInspection == null)
                return;

            if (inspection.InspectionID != m_pInspection.InspectionID)
                return;

            // A zero slider maximum would divide by zero, and a span where endX does not exceed
            // startX has no length to mark.
            if (timelineSlider.Maximum <= 0 || endX <= startX)
                return;

            double progressRatio = timelineSlider.Value / timelineSlider.Maximum;
            if (double.IsNaN(progressRatio) || double.IsInfinity(progressRatio))
                return;

            // Clamping keeps the dot inside the span even if the slider value lies outside 0 to
            // Maximum.
            progressRatio = Math.Max(0, Math.Min(1, progressRatio));

            // Upstream inspections run from right to left. With startX 100, endX 300 and ratio
            // 0.25, a downstream inspection puts the dot at 150 and an upstream one puts it at
            // 250.
            double markerX = inspection.IsUpstream()
                ? endX - (endX - startX) * progressRatio
                : startX + (endX - startX) * progressRatio;

            var marker = new Ellipse
            {
                Width = 8,
                Height = 8,
                Fill = Brushes.OrangeRed,
                Stroke = Brushes.White,
                StrokeThickness = 1,
                Opacity = 0.95
            };

            // Subtracting half the 8-pixel size centres the dot on (markerX, centerY).
            Canvas.SetLeft(marker, markerX - marker.Width / 2);
            Canvas.SetTop(marker, centerY - marker.Height / 2);
            inspectionOverlayCanvas.Children.Add(marker);
        }

        /// <summary>
        /// Draws a filled triangle near the end of the span the inspection travels toward: left for
        /// upstream, right otherwise. Spans narrower than 12 pixels get no arrow.
        /// </summary>
        private void AddInspectionDirectionArrow(
            CyneTra.Core.Survey.Inspection inspection,
            double startX,
            double endX,
            double centerY,
            Brush stroke,
            bool isActive)
        {
            if (inspection == null || endX <= startX)
                return;

            double fullWidth = endX - startX;
            if (fullWidth < 12)
                return;

            const double arrowHalfHeight = 4;
            const double arrowHalfWidth = 5;
            const double arrowCenterOffset = 6;
            const double endpointPadding = 5;

            bool pointsLeft = inspection.IsUpstream();
            // With startX 100 and endX 300, a left-pointing arrow is centred at 100 + 5 + 6 = 111
            // with its tip at 106, and a right-pointing one is centred at 289 with its tip at 294.
            // Each arrow is 10 pixels wide and 8 pixels tall.
            double arrowCenterX = pointsLeft
                ? startX + endpointPadding + arrowCenterOffset
                : endX - endpointPadding - arrowCenterOffset;

            var arrow = new Polygon
            {
                Fill = stroke,
                Stroke = stroke,
                StrokeThickness = 0.8,
                Opacity = isActive ? 0.9 : 0.65
            };

            if (pointsLeft)
            {
                arrow.Points = new PointCollection
                {
                    new Point(arrowCenterX - arrowHalfWidth, centerY),
                    new Point(arrowCenterX + arrowHalfWidth, centerY - arrowHalfHeight),
                    new Point(arrowCenterX + arrowHalfWidth, centerY + arrowHalfHeight)
                };
            }
            else
            {
                arrow.Points = new PointCollection
                {
                    new Point(arrowCenterX + arrowHalfWidth, centerY),
                    new Point(arrowCenterX - arrowHalfWidth, centerY - arrowHalfHeight),
                    new Point(arrowCenterX - arrowHalfWidth, centerY + arrowHalfHeight)
                };
            }

            inspectionOverlayCanvas.Children.Add(arrow);
        }

        /// <summary>
        /// The checkbox Tag holds the inspection id. The new active state is saved to the database
        /// first; if saving fails, the method reports an error and stops before any media, cached
        /// data or view is touched. On success it clears the current media, updates the cached
        /// inspection, refreshes the pipe's defects and draft rehab results, drops the cached draft
        /// rehab data and redraws, keeping the current view.
        /// </summary>
        private async void InspectionVisibilityCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.CheckBox checkBox) || checkBox.Tag == null)
                return;

            if (!long.TryParse(checkBox.Tag.ToString(), out long inspectionId))
                return;

            bool isActive = checkBox.IsChecked == true;
            if (!SaveInspectionActiveState(inspectionId, isActive, out string inspectionName))
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not save inspection active state.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            // Reached only after a successful save, so a failed save leaves the current media
            // playing.
            ClearCurrentInspectionMediaForSwitch();

            // The cached list is updated to the saved value so the redraw shows the new state.
            var inspection = m_pCurrentPipeInspections?.FirstOrDefault(item => item.InspectionID == inspectionId);
            if (inspection != null)
            {
                inspection.Active = isActive;
            }

            // The table name is remembered only when the save reported a non-blank one.
            if (!string.IsNullOrWhiteSpace(inspectionName))
            {
                _currentPipeInspectionName = inspectionName;
            }

            // The pipe of the loaded inspection takes precedence over the toggled inspection's own
            // pipe.
            string currentPipeId = m_pInspection?.PipeID ?? inspection?.PipeID;
            if (!string.IsNullOrWhiteSpace(currentPipeId) && m_pCurrentPipeInspections != null)
            {
                // Defects and draft rehab data are refreshed only when a pipe id and the cached
                // inspection list both exist. A failed rehab refresh is reported, but the
                // invalidate and redraw below still run.
                await CyneTra.AssetModule.InspectionUtl.RefreshPipeDefectsForPipeAsync(inspectionName, currentPipeId, m_pCurrentPipeInspections);
                var refreshResult = CyneTra.AssetModule.frmPipeInspection.RefreshDraftRehabResultsForPipe(inspectionName, currentPipeId, m_pCurrentPipeInspections, m_rPipeLength);
                if (!refreshResult)
                {
                    CyneTra.Application.ServiceModule.ShowMsg("Could not refresh draft rehab data for the current pipe.", CyneTra.Core.Common.MessageCategory.Error);
                }
            }

            InvalidateCurrentPipeDraftRehabData();
            RedrawInspectionPreservingView(true);
        }

        /// <summary>
        /// Sets Active on the matching inspection inside the info object returned by AssetService
        /// and saves that whole object. It returns false when the info or the id is not found, and
        /// then inspectionName stays empty.
        /// </summary>
        private bool SaveInspectionActiveState(long inspectionId, bool isActive, out string inspectionName)
        {
            inspectionName = string.Empty;

            var pAssetService = CyneTra.Application.AssetService.GetInstance();
            var pInspectionInfo = pAssetService.GetPipeInspectionInfo();
            var pInspection = pInspectionInfo?.Inspections?.FirstOrDefault(item => item.InspectionID == inspectionId);
            if (pInspection == null || pInspectionInfo == null)
                return false;

            inspectionName = pInspectionInfo.Name ?? string.Empty;
            pInspection.Active = isActive;

            return pAssetService.SavePipeInspectionInfoToDB(pInspectionInfo);
        }

        /// <summary>
        /// Manhole counterpart of the pipe checkbox handler. It runs synchronously and does no
        /// defect or draft rehab refresh after the save.
        /// </summary>
        private void ManholeInspectionVisibilityCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            if (!(sender is System.Windows.Controls.CheckBox checkBox) || checkBox.Tag == null)
                return;

            if (!long.TryParse(checkBox.Tag.ToString(), out long inspectionId))
                return;

            bool isActive = checkBox.IsChecked == true;
            if (!SaveManholeInspectionActiveState(inspectionId, isActive))
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not save manhole inspection active state.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            ClearCurrentInspectionMediaForSwitch();

            var inspection = m_pCurrentManholeInspections?.FirstOrDefault(item => item.InspectionID == inspectionId);
            if (inspection != null)
            {
                inspection.Active = isActive;
            }

            RedrawInspectionPreservingView(true);
        }

        /// <summary>
        /// Same lookup-set-save sequence as SaveInspectionActiveState, for the manhole inspection
        /// info; it reports no table name.
        /// </summary>
        private bool SaveManholeInspectionActiveState(long inspectionId, bool isActive)
        {
            var pAssetService = CyneTra.Application.AssetService.GetInstance();
            var pInspectionInfo = pAssetService.GetManholeInspectionInfo();
            var pInspection = pInspectionInfo?.Inspections?.FirstOrDefault(item => item.InspectionID == inspectionId);
            if (pInspection == null || pInspectionInfo == null)
                return false;

            pInspection.Active = isActive;

            return pAssetService.SaveManholeInspectionInfoToDB(pInspectionInfo);
        }

        /// <summary>
        /// Each call takes a new request number and clears the labels first. Every early return
        /// therefore leaves them cleared, and a query result is applied only if no later call has
        /// started in the meantime.
        /// </summary>
        private async void UpdatePipeEndpointLabelsAsync()
        {
            int requestId = ++_pipeEndpointLabelRequestId;
            ClearPipeEndpointLabels();

            if (m_bDrawJunction)
                return;

            string pipeId = GetCurrentPipeId();
            if (string.IsNullOrWhiteSpace(pipeId))
            {
                return;
            }

            var pAssetRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            var pPipeMapping = pAssetRegInfo?.GetPipeLayerMappingInfo();
            // The ID field locates the pipe row, and the From and To fields supply the two manhole
            // ids, so all three must be mapped.
            if (pPipeMapping == null ||
                string.IsNullOrWhiteSpace(pPipeMapping.IDField) ||
                string.IsNullOrWhiteSpace(pPipeMapping.FromIDField) ||
                string.IsNullOrWhiteSpace(pPipeMapping.ToIDField))
            {
                return;
            }

            var pPipeLayer = CyneTra.AssetModule.AssetModule.GetAssetLayer(pAssetRegInfo.GetPipeAssetType());
            if (pPipeLayer == null)
            {
                return;
            }

            try
            {
                // Doubling single quotes keeps the id inside the SQL string literal: A'1 becomes
                // 'A''1'.
                string escapedPipeId = pipeId.Replace("'", "''");
                string whereClause = $"{pPipeMapping.IDField} = '{escapedPipeId}'";
                string subFields = $"{pPipeMapping.FromIDField},{pPipeMapping.ToIDField}";
                var cursor = await CyneTra.AssetModule.LayerWrapper.Search(pPipeLayer, whereClause, subFields);
                string upstream = string.Empty;
                string downstream = string.Empty;

                // The returned cursor is read inside QueuedTask.Run, where ArcGIS Pro core data
                // access runs. Only the first matching row is used, and the cursor is disposed
                // whether or not a row is found.
                await QueuedTask.Run(() =>
                {
                    using (cursor)
                    {
                        if (cursor == null || !cursor.MoveNext())
                        {
                            return;
                        }

                        using var row = cursor.Current;
                        upstream = CyneTra.Core.Utl.StringHandling.DBObj2Str(row[pPipeMapping.FromIDField]);
                        downstream = CyneTra.Core.Utl.StringHandling.DBObj2Str(row[pPipeMapping.ToIDField]);
                    }
                });

                // A newer call has superseded this one, so its results are dropped so they cannot
                // overwrite the labels for a different pipe.
                if (requestId != _pipeEndpointLabelRequestId)
                    return;

                _currentUpstreamManholeId = upstream ?? string.Empty;
                _currentDownstreamManholeId = downstream ?? string.Empty;

                // A blank id gives an empty label rather than a label with empty quotes.
                txtUpstreamManhole.Text = string.IsNullOrWhiteSpace(upstream) ? string.Empty : $"Upstream Manhole '{upstream}'";
                txtDownstreamManhole.Text = string.IsNullOrWhiteSpace(downstream) ? string.Empty : $"Downstream Manhole '{downstream}'";
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps each layer type to the name of its map layer; any value other than Connections or
        /// Continuous, including PipeDefects, maps to "Pipe Defects".
        /// </summary>
        private static string GetDefectMapLayerName(DefectMapLayerType layerType)
        {
            return layerType switch
            {
                DefectMapLayerType.Connections => "Connections",
                DefectMapLayerType.Continuous => "Continous",
                _ => "Pipe Defects",
            };
        }

        private static string EscapeSqlString(string value)
        {
            // Null becomes an empty string, and single quotes are doubled for use inside SQL
            // literals.
            return value?.Replace("'", "''") ?? string.Empty;
        }

        private static string FormatSqlNumber(double value)
        {
            // The invariant culture always gives '.' as the decimal separator. Up to 15 decimals
            // are kept without trailing zeros, so 12.5 gives "12.5" and 3.0 gives "3".
            return value.ToString("0.###############", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// FindField returns a negative index when the field is absent, so a missing table
        /// definition, a blank name or an unknown field all give false.
        /// </summary>
        private static bool HasField(TableDefinition definition, string fieldName)
        {
            return definition != null
                && !string.IsNullOrWhiteSpace(fieldName)
                && definition.FindField(fieldName) >= 0;
        }

        /// <summary>
        /// A continuous marker takes precedence over a connection code, and a null defect falls
        /// back to PipeDefects.
        /// </summary>
        private static DefectMapLayerType GetDefectMapLayerType(CyneTra.Core.Survey.CondtionDescription defect)
        {
            if (defect == null)
                return DefectMapLayerType.PipeDefects;

            if (!string.IsNullOrWhiteSpace(defect.Continuous))
                return DefectMapLayerType.Continuous;

            if (CyneTra.Core.Survey.Condition.IsConnection(defect.Code))
                return DefectMapLayerType.Connections;

            return DefectMapLayerType.PipeDefects;
        }

        /// <summary>
        /// Returns 0 when the defect is null or not in the lookup; callers treat only values above
        /// zero as real ids.
        /// </summary>
        private long GetDefectInspectionId(CyneTra.Core.Survey.CondtionDescription defect)
        {
            return defect != null && m_pDefectInspectionIdLookup.TryGetValue(defect, out long inspectionId)
                ? inspectionId
                : 0;
        }

        private long GetDefectConditionId(CyneTra.Core.Survey.CondtionDescription defect)
        {
            return defect != null && m_pDefectConditionIdLookup.TryGetValue(defect, out long conditionId)
                ? conditionId
                : 0;
        }

        /// <summary>
        /// Returns the defect's own condition id, when it is above zero, plus the id of its paired
        /// start or finish condition from the same inspection. The list holds at most two distinct
        /// ids. A code shorter than 2 characters, or one not starting with S or F, yields only the
        /// primary id.
        /// </summary>
        private List<long> GetContinuousConditionIds(CyneTra.Core.Survey.CondtionDescription defect, CyneTra.Core.Survey.Inspection inspection)
        {
            var conditionIds = new List<long>();
            long primaryConditionId = GetDefectConditionId(defect);
            if (primaryConditionId > 0)
            {
                conditionIds.Add(primaryConditionId);
            }

            if (defect == null || inspection?.Conditions == null || string.IsNullOrWhiteSpace(defect.Continuous))
            {
                return conditionIds;
            }

            // Trimmed and upper-cased, so " s02 " becomes "S02", whose pair is "F02"; an "F02"
            // defect pairs with "S02".
            string startCode = defect.Continuous.Trim().ToUpperInvariant();
            if (startCode.Length < 2)
            {
                return conditionIds;
            }

            string pairedContinuousCode = null;
            if (startCode.StartsWith("S", StringComparison.Ordinal))
            {
                pairedContinuousCode = "F" + startCode.Substring(1);
            }
            else if (startCode.StartsWith("F", StringComparison.Ordinal))
            {
                pairedContinuousCode = "S" + startCode.Substring(1);
            }

            if (string.IsNullOrWhiteSpace(pairedContinuousCode))
            {
                return conditionIds;
            }

            // The first condition whose trimmed Continuous value equals the paired code, ignoring
            // case, is taken as the other end of the run.
            var matchingEndCondition = inspection.Conditions.FirstOrDefault(item =>
                !string.IsNullOrWhiteSpace(item.Continuous) &&
                string.Equals(item.Continuous.Trim(), pairedContinuousCode, StringComparison.OrdinalIgnoreCase));

            if (matchingEndCondition != null && matchingEndCondition.ConditionID > 0 && !conditionIds.Contains(matchingEndCondition.ConditionID))
            {
                conditionIds.Add(matchingEndCondition.ConditionID);
            }

            return conditionIds;
        }

        /// <summary>
        /// Tries an id-based clause first and uses it only when both the InspectionID and the
        /// ConditionID clauses could be built; a lone id clause is discarded. Otherwise it falls
        /// back to matching by attributes. It returns null when neither approach yields a clause.
        /// </summary>
        private string BuildDefectMapWhereClause(TableDefinition definition, CyneTra.Core.Survey.CondtionDescription defect, CyneTra.Core.Survey.Inspection inspection)
        {
            if (definition == null || defect == null)
                return null;

            long inspectionId = GetDefectInspectionId(defect);
            long conditionId = GetDefectConditionId(defect);
            var clauses = new List<string>();

            if (HasField(definition, "InspectionID") && inspectionId > 0)
            {
                clauses.Add($"InspectionID = {inspectionId}");
            }

            if (HasField(definition, "ConditionID") && conditionId > 0)
            {
                if (!string.IsNullOrWhiteSpace(defect.Continuous))
                {
                    var continuousConditionIds = GetContinuousConditionIds(defect, inspection);
                    if (continuousConditionIds.Count > 1)
                    {
                        // The OR group is parenthesised so that the AND joining it to the
                        // InspectionID clause applies to the whole group, for example InspectionID
                        // = 7 AND (ConditionID = 31 OR ConditionID = 35).
                        clauses.Add("(ConditionID = " + string.Join(" OR ConditionID = ", continuousConditionIds) + ")");
                    }
                    else
                    {
                        clauses.Add($"ConditionID = {conditionId}");
                    }
                }
                else
                {
                    clauses.Add($"ConditionID = {conditionId}");
                }
            }

            if (clauses.Count >= 2)
            {
                return string.Join(" AND ", clauses);
            }

            // Fallback: each clause is added only when the table has that field and the defect has
            // a value for it. Distance is always added when the field exists, even when it is 0.
            clauses.Clear();

            if (HasField(definition, "InspectionID") && inspectionId > 0)
            {
                clauses.Add($"InspectionID = {inspectionId}");
            }

            if (HasField(definition, "Code") && !string.IsNullOrWhiteSpace(defect.Code))
            {
                clauses.Add($"Code = '{EscapeSqlString(defect.Code)}'");
            }

            if (HasField(definition, "Continuous") && !string.IsNullOrWhiteSpace(defect.Continuous))
            {
                clauses.Add($"Continuous = '{EscapeSqlString(defect.Continuous)}'");
            }

            if (HasField(definition, "Distance"))
            {
                clauses.Add($"Distance = {FormatSqlNumber(defect.Distance)}");
            }

            if (HasField(definition, "AssetID") && !string.IsNullOrWhiteSpace(inspection?.PipeID))
            {
                clauses.Add($"AssetID = '{EscapeSqlString(inspection.PipeID)}'");
            }

            return clauses.Count > 0 ? string.Join(" AND ", clauses) : null;
        }

        /// <summary>
        /// Omits ConditionID, Continuous and Distance, so the clause matches every feature with
        /// this code in the inspection and pipe. The nearest one is then chosen by distance.
        /// </summary>
        private string BuildContinuousDefectCandidateWhereClause(TableDefinition definition, CyneTra.Core.Survey.CondtionDescription defect, CyneTra.Core.Survey.Inspection inspection)
        {
            if (definition == null || defect == null)
                return null;

            var clauses = new List<string>();
            long inspectionId = GetDefectInspectionId(defect);

            if (HasField(definition, "InspectionID") && inspectionId > 0)
            {
                clauses.Add($"InspectionID = {inspectionId}");
            }

            if (HasField(definition, "Code") && !string.IsNullOrWhiteSpace(defect.Code))
            {
                clauses.Add($"Code = '{EscapeSqlString(defect.Code)}'");
            }

            if (HasField(definition, "AssetID") && !string.IsNullOrWhiteSpace(inspection?.PipeID))
            {
                clauses.Add($"AssetID = '{EscapeSqlString(inspection.PipeID)}'");
            }

            return clauses.Count > 0 ? string.Join(" AND ", clauses) : null;
        }

        /// <summary>
        /// Returns the object id of the candidate feature whose Distance is closest to the
        /// defect's, or -1 when no clause can be built or no feature matches. The search is made
        /// without recycling, and rows that are not features are skipped.
        /// </summary>
        private long FindNearestContinuousFeatureObjectId(Table table, TableDefinition definition, CyneTra.Core.Survey.CondtionDescription defect, CyneTra.Core.Survey.Inspection inspection)
        {
            string continuousWhereClause = BuildContinuousDefectCandidateWhereClause(definition, defect, inspection);
            if (string.IsNullOrWhiteSpace(continuousWhereClause))
                return -1;

            var filter = new QueryFilter
            {
                WhereClause = continuousWhereClause,
            };

            long nearestObjectId = -1;
            double smallestDistanceDelta = double.MaxValue;

            using var cursor = table.Search(filter, false);
            while (cursor.MoveNext())
            {
                using (var Row = cursor.Current as Feature)
                {
                    if (Row == null)
                        continue;

                    double rowDistance = defect.Distance;
                    if (HasField(definition, "Distance"))
                    {
                        try
                        {
                            // A value that cannot be converted falls back to the defect's own
                            // distance, giving a delta of 0, which any later row cannot beat.
                            rowDistance = Convert.ToDouble(Row["Distance"], CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            rowDistance = defect.Distance;
                        }
                    }

                    double distanceDelta = Math.Abs(rowDistance - defect.Distance);
                    // The strict comparison keeps the first of equally near rows. For a defect at
                    // 12.0 with rows at 10.5, 12.4 and 15, the row at 12.4 wins with a delta of
                    // 0.4.
                    if (distanceDelta < smallestDistanceDelta)
                    {
                        smallestDistanceDelta = distanceDelta;
                        nearestObjectId = Row.GetObjectID();
                    }
                }
            }

            return nearestObjectId;
        }

    }
}
