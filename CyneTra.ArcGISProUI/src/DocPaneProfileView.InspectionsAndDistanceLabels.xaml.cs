/*
 * Supports a profile view that shows either a pipe or a manhole (junction mode, m_bDrawJunction),
 * with its inspections, distance labels and playback. The loaders build a per-asset inspection
 * list sorted newest first, and the Sync methods pick which entry becomes the current inspection
 * and set m_rLength from it. The distance-label methods read m_rPipeLength, m_rLength, the
 * junction flag and the per-item visual state maps, and they switch between the pipe labels and
 * the manhole labels. Label and overlay changes ask for repositioning through Schedule methods,
 * which merge repeated requests into one dispatcher callback at Render priority. ClearPipeHoloView
 * stops playback and returns all of this shared state to empty.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.ArcGISNative;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using CyneTra.Core.License;
using LibVLCSharp.Shared;
using Microsoft.Win32;

namespace CyneTra.ArcGISProUI
{
    public partial class DocPaneProfileView : UserControl
    {
        /// <summary>
        /// True when the distance lies within tolerance of either end of the pipe. For example,
        /// with a length of 50, both 0.004 and 49.995 count as near an end, while 25 does not.
        /// </summary>
        private bool IsNearPipeEnd(double displayDistance, double tolerance = 0.01)
        {
            // Falls back to m_rLength when the pipe length is unknown. If neither length is
            // positive there is no end to test against, so the method returns false.
            double nPipeLength = m_rPipeLength > 0 ? m_rPipeLength : m_rLength;
            if (nPipeLength <= 0)
                return false;

            return displayDistance <= tolerance ||
                   Math.Abs(nPipeLength - displayDistance) <= tolerance;
        }

        private double GetPipeDisplayDistance(double distance)
        {
            // Uses the current inspection. Callers that hold a defect from another inspection pass
            // that inspection to the two-argument overload instead.
            return GetPipeDisplayDistance(distance, m_pInspection);
        }

        private bool IsCurrentInspectionUpstream()
        {
            // Junction mode never counts as upstream. A null inspection also counts as downstream,
            // because the null-propagated comparison gives false.
            return !m_bDrawJunction && m_pInspection?.IsUpstream() == true;
        }

        /// <summary>
        /// Turns the slider position into a 0–1 ratio along the drawn pipe and reverses it for
        /// upstream inspections. For example, with Maximum 200 and a value of 50 the ratio is 0.25,
        /// or 0.75 when upstream.
        /// </summary>
        private double GetDisplayRatioFromSliderValue(double sliderValue)
        {
            double nMax = timelineSlider.Maximum;
            // With a zero or negative Maximum the ratio cannot be computed, so the start of the
            // pipe is returned.
            if (nMax <= 0)
                return 0.0;

            double nRatio = sliderValue / nMax;
            if (nRatio < 0.0) nRatio = 0.0;
            if (nRatio > 1.0) nRatio = 1.0;

            return IsCurrentInspectionUpstream() ? (1.0 - nRatio) : nRatio;
        }

        /// <summary>
        /// Inverse of GetDisplayRatioFromSliderValue, so the two round-trip. For an upstream
        /// inspection with Maximum 200, a display ratio of 0.75 is flipped to 0.25, which gives a
        /// slider value of 50.
        /// </summary>
        private double GetSliderValueFromDisplayRatio(double displayRatio)
        {
            double nMax = timelineSlider.Maximum;
            if (nMax <= 0)
                return 0.0;

            if (displayRatio < 0.0) displayRatio = 0.0;
            if (displayRatio > 1.0) displayRatio = 1.0;

            double nValueRatio = IsCurrentInspectionUpstream() ? (1.0 - displayRatio) : displayRatio;
            return nValueRatio * nMax;
        }

        private string GetCurrentPipeId()
        {
            // The current inspection's PipeID takes priority over the fault-view pipe. The method
            // returns an empty string rather than null when neither has an ID.
            if (!string.IsNullOrWhiteSpace(m_pInspection?.PipeID))
            {
                return m_pInspection.PipeID;
            }

            if (!string.IsNullOrWhiteSpace(m_pFaultViewPipe?.PipeID))
            {
                return m_pFaultViewPipe.PipeID;
            }

            return string.Empty;
        }

        /// <summary>
        /// The cached inspection list can be reused only when it exists, a pipe ID is known, and
        /// that ID matches the one recorded at load time, ignoring case. Both IDs are trimmed
        /// before the comparison.
        /// </summary>
        private bool CanReuseCurrentPipeInspectionData()
        {
            string pipeId = GetCurrentPipeId()?.Trim() ?? string.Empty;
            return m_pCurrentPipeInspections != null &&
                   !string.IsNullOrWhiteSpace(pipeId) &&
                   string.Equals(
                       _loadedPipeInspectionDataPipeId,
                       pipeId,
                       StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Empties the draft rehab cache and blanks the pipe ID, inspection name and display mode
        /// keys recorded with it, so those keys no longer describe any loaded data.
        /// </summary>
        private void InvalidateCurrentPipeDraftRehabData()
        {
            m_pCurrentPipeDraftRehabs = new List<DraftRehabResult>();
            _loadedPipeDraftRehabPipeId = string.Empty;
            _loadedPipeDraftRehabInspectionName = string.Empty;
            _loadedPipeDraftRehabDisplayMode = null;
        }

        /// <summary>
        /// Blanking the loaded pipe ID makes CanReuseCurrentPipeInspectionData return false. The
        /// inspection list object itself is left as it is.
        /// </summary>
        private void ClearCurrentPipeDataCache()
        {
            _currentPipeInspectionName = string.Empty;
            _loadedPipeInspectionDataPipeId = string.Empty;
            InvalidateCurrentPipeDraftRehabData();
        }

        /// <summary>
        /// Rebuilds m_pCurrentPipeInspections for the current pipe and then re-selects the current
        /// inspection from it. Every earlier cache key is reset first, so a failed or empty lookup
        /// leaves nothing stale behind.
        /// </summary>
        private void LoadCurrentPipeInspections()
        {
            m_pCurrentPipeInspections = new List<Inspection>();
            _currentPipeInspectionName = string.Empty;
            InvalidateCurrentPipeDraftRehabData();

            // Junction mode keeps no pipe inspections. The empty recorded ID keeps the reuse check
            // failing.
            if (m_bDrawJunction)
            {
                _loadedPipeInspectionDataPipeId = string.Empty;
                return;
            }

            string pipeId = GetCurrentPipeId();
            _loadedPipeInspectionDataPipeId = pipeId?.Trim() ?? string.Empty;

            // With no pipe ID there is nothing to match against, so the list holds only the
            // current inspection, if there is one.
            if (string.IsNullOrWhiteSpace(pipeId))
            {
                if (m_pInspection != null)
                {
                    m_pCurrentPipeInspections.Add(m_pInspection);
                }

                return;
            }

            var pipeInspectionInfo = AssetService.GetInstance().GetPipeInspectionInfo();
            _currentPipeInspectionName = pipeInspectionInfo?.Name ?? string.Empty;

            // Keeps the inspections whose PipeID matches, ignoring case, and sorts them newest
            // first. The sort key adds the date part of Date to the time of day from Time, and an
            // unset Date or Time counts as MinValue or zero. For example, of two inspections on
            // the same day, one at 14:00 sorts ahead of one with no time. Ties are ordered by
            // InspectionID. If the info or its Inspections is null, the whole chain yields null.
            var pipeInspections = pipeInspectionInfo?.Inspections
                ?.Where(item =>
                    string.Equals(item.PipeID, pipeId, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(item => (item.Date > DateTime.MinValue ? item.Date.Date : DateTime.MinValue)
                                          + (item.Time > DateTime.MinValue ? item.Time.TimeOfDay : TimeSpan.Zero))
                .ThenBy(item => item.InspectionID)
                .ToList();

            // If nothing matches, the current inspection alone is used, so the view still has
            // something to show.
            if (pipeInspections != null && pipeInspections.Count > 0)
            {
                m_pCurrentPipeInspections = pipeInspections;
            }
            else if (m_pInspection != null)
            {
                m_pCurrentPipeInspections.Add(m_pInspection);
            }

            // Must run after the list is assigned, because it replaces m_pInspection with an entry
            // from that list.
            SyncCurrentInspectionToPipeInspectionList();
        }

        private string GetCurrentManholeId()
        {
            // AssetId takes priority, and Manhole_Number is used when AssetId is blank.
            if (!string.IsNullOrWhiteSpace(m_pManholeInspection?.AssetId))
            {
                return m_pManholeInspection.AssetId;
            }

            if (!string.IsNullOrWhiteSpace(m_pManholeInspection?.Manhole_Number))
            {
                return m_pManholeInspection.Manhole_Number;
            }

            return string.Empty;
        }

        /// <summary>
        /// The manhole counterpart of LoadCurrentPipeInspections. It does not check junction mode
        /// itself; the Sync call at the end does nothing outside junction mode.
        /// </summary>
        private void LoadCurrentManholeInspections()
        {
            m_pCurrentManholeInspections = new List<ManholeInspection>();

            string manholeId = GetCurrentManholeId();
            if (string.IsNullOrWhiteSpace(manholeId))
            {
                if (m_pManholeInspection != null)
                {
                    m_pCurrentManholeInspections.Add(m_pManholeInspection);
                }

                return;
            }

            // A record matches when either its AssetId or its Manhole_Number equals the chosen ID,
            // ignoring case, because GetCurrentManholeId may have returned either field. Null
            // entries are skipped. Sorting is newest first by Inspection_Date plus the time of day
            // from Inspection_Time, then by InspectionID.
            var manholeInspections = AssetService.GetInstance()
                .GetManholeInspectionData(false)?
                .Where(item =>
                    item != null &&
                    (string.Equals(item.AssetId, manholeId, StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(item.Manhole_Number, manholeId, StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(item => (item.Inspection_Date > DateTime.MinValue ? item.Inspection_Date.Date : DateTime.MinValue)
                                          + (item.Inspection_Time > DateTime.MinValue ? item.Inspection_Time.TimeOfDay : TimeSpan.Zero))
                .ThenBy(item => item.InspectionID)
                .ToList();

            if (manholeInspections != null && manholeInspections.Count > 0)
            {
                m_pCurrentManholeInspections = manholeInspections;
            }
            else if (m_pManholeInspection != null)
            {
                m_pCurrentManholeInspections.Add(m_pManholeInspection);
            }

            SyncCurrentInspectionToManholeInspectionList();
        }

        private void SyncCurrentInspectionToManholeInspectionList()
        {
            // Acts only in junction mode with a non-empty list.
            if (!(m_bDrawJunction && m_pCurrentManholeInspections != null) || m_pCurrentManholeInspections.Count == 0)
            {
                return;
            }

            // Keeps the current manhole inspection if an entry with the same InspectionID is in
            // the list and is Active. Otherwise it takes the first Active entry, then the first
            // non-null entry. The list instance replaces the held object even when the IDs match.
            var pCurrent = m_pManholeInspection != null
                ? m_pCurrentManholeInspections.FirstOrDefault(item => item != null && item.InspectionID == m_pManholeInspection.InspectionID)
                : null;

            if (pCurrent == null || !pCurrent.Active)
            {
                pCurrent = m_pCurrentManholeInspections.FirstOrDefault(item => item != null && item.Active)
                           ?? m_pCurrentManholeInspections.FirstOrDefault(item => item != null);
            }

            if (pCurrent == null)
            {
                return;
            }

            m_pManholeInspection = pCurrent;
            // In junction mode the drawn length comes from Grade_to_Invert.
            // UpdateManholeDistanceScaleLabels uses this value as the end of its scale.
            m_rLength = m_pManholeInspection.Grade_to_Invert;
            UpdateVideoInspectionIndicator();
        }

        private IEnumerable<ManholeInspection> GetVisibleManholeInspections()
        {
            // Only Active, non-null entries are returned. A null list gives an empty sequence.
            return (m_pCurrentManholeInspections ?? Enumerable.Empty<ManholeInspection>())
                .Where(item => item != null && item.Active);
        }

        private void SyncCurrentInspectionToPipeInspectionList()
        {
            // The pipe counterpart of SyncCurrentInspectionToManholeInspectionList. It acts only
            // outside junction mode with a non-empty list, and it uses the same rule: keep the
            // current entry by ID if Active, else the first Active entry, else the first non-null
            // entry.
            if (!(!m_bDrawJunction && m_pCurrentPipeInspections != null) || m_pCurrentPipeInspections.Count == 0)
            {
                return;
            }

            var pCurrent = m_pInspection != null
                ? m_pCurrentPipeInspections.FirstOrDefault(item => item != null && item.InspectionID == m_pInspection.InspectionID)
                : null;

            if (pCurrent == null || !pCurrent.Active)
            {
                pCurrent = m_pCurrentPipeInspections.FirstOrDefault(item => item != null && item.Active)
                           ?? m_pCurrentPipeInspections.FirstOrDefault(item => item != null);
            }

            if (pCurrent == null)
            {
                return;
            }

            m_pInspection = pCurrent;
            // m_rLength becomes the selected inspection's surveyed length, not the full pipe
            // length held in m_rPipeLength.
            m_rLength = GetInspectionSurveyedLength(pCurrent);
            UpdateVideoInspectionIndicator();
        }

        private IEnumerable<Inspection> GetVisiblePipeInspections()
        {
            return (m_pCurrentPipeInspections ?? Enumerable.Empty<Inspection>())
                .Where(item => item != null && item.Active);
        }

        /// <summary>
        /// Start of the stretch of pipe an inspection covers, measured from the start of the pipe.
        /// The surveyed length is capped at the pipe length. An upstream survey covers the far end:
        /// with a pipe of 100 and a survey of 30 it starts at 70, while a downstream survey starts
        /// at 0. A null inspection or an unknown pipe length gives 0.
        /// </summary>
        private double GetInspectionCoverageStart(Inspection inspection)
        {
            if (inspection == null || m_rPipeLength <= 0.0)
                return 0.0;

            double surveyedLength = GetInspectionSurveyedLength(inspection);
            if (surveyedLength > m_rPipeLength)
                surveyedLength = m_rPipeLength;
            return inspection.IsUpstream() ? Math.Max(0.0, m_rPipeLength - surveyedLength) : 0.0;
        }

        /// <summary>
        /// End of the covered stretch, using the same cap. In the example above an upstream survey
        /// ends at 100 and a downstream survey ends at 30. A survey of 120 is capped, so both
        /// directions end at 100.
        /// </summary>
        private double GetInspectionCoverageEnd(Inspection inspection)
        {
            if (inspection == null || m_rPipeLength <= 0.0)
                return 0.0;

            double surveyedLength = GetInspectionSurveyedLength(inspection);
            if (surveyedLength > m_rPipeLength)
                surveyedLength = m_rPipeLength;
            return inspection.IsUpstream() ? m_rPipeLength : surveyedLength;
        }

        private string FormatInspectionLabel(Inspection inspection)
        {
            if (inspection == null)
                return string.Empty;

            bool hasDate = inspection.Date > DateTime.MinValue;
            // A time counts only when it is set and not exactly midnight, so a midnight value is
            // treated as having no time.
            bool hasTime = inspection.Time > DateTime.MinValue && inspection.Time.TimeOfDay != TimeSpan.Zero;
            if (!hasDate && !hasTime)
                return $"Inspection {inspection.InspectionID}";

            // For example, inspection 7 with only a 9:05:00 time becomes "Inspection 7 (9:05:00)".
            // With a date as well, the date comes first, separated by a space.
            string dateText = hasDate ? inspection.Date.ToString("M/d/yyyy") : string.Empty;
            string timeText = hasTime ? inspection.Time.ToString("H:mm:ss") : string.Empty;
            string stamp = string.Join(" ", new[] { dateText, timeText }.Where(item => !string.IsNullOrWhiteSpace(item)));
            return string.IsNullOrEmpty(stamp)
                ? $"Inspection {inspection.InspectionID}"
                : $"Inspection {inspection.InspectionID} ({stamp})";
        }

        /// <summary>
        /// Same labelling rule as FormatInspectionLabel, applied to the Inspection_Date and
        /// Inspection_Time fields.
        /// </summary>
        private string FormatManholeInspectionLabel(ManholeInspection inspection)
        {
            if (inspection == null)
                return string.Empty;

            bool hasDate = inspection.Inspection_Date > DateTime.MinValue;
            bool hasTime = inspection.Inspection_Time > DateTime.MinValue && inspection.Inspection_Time.TimeOfDay != TimeSpan.Zero;
            if (!hasDate && !hasTime)
                return $"Inspection {inspection.InspectionID}";

            string dateText = hasDate ? inspection.Inspection_Date.ToString("M/d/yyyy") : string.Empty;
            string timeText = hasTime ? inspection.Inspection_Time.ToString("H:mm:ss") : string.Empty;
            string stamp = string.Join(" ", new[] { dateText, timeText }.Where(item => !string.IsNullOrWhiteSpace(item)));
            return string.IsNullOrEmpty(stamp)
                ? $"Inspection {inspection.InspectionID}"
                : $"Inspection {inspection.InspectionID} ({stamp})";
        }

        private void ClearInspectionOverlay()
        {
            // The canvas children and their visual-state entries are cleared together, so no state
            // is left pointing at a removed element.
            inspectionOverlayCanvas.Children.Clear();
            _inspectionOverlayVisualStates.Clear();
        }

        /// <summary>
        /// Returns the view to an empty state. It stops playback, then resets the selection, the
        /// inspection lists, the lengths and the labels. With both lengths set to 0, later
        /// distance-label updates collapse their labels.
        /// </summary>
        public void ClearPipeHoloView()
        {
            ResetPlaybackVisualState(true);
            try
            {
                // The current media is disposed and detached. Any exception during this teardown
                // is ignored, so the state reset below always runs.
                if (_mediaPlayer != null)
                {
                    _mediaPlayer.Pause();
                    if (_mediaPlayer.Media != null)
                    {
                        _mediaPlayer.Media.Dispose();
                        _mediaPlayer.Media = null;
                    }
                }
            }
            catch
            {
            }
            SetVideoViewAttached(false);
            SetNoVideoOverlayVisibility(true);

            m_bDrawJunction = false;
            m_pInspection = null;
            m_pManholeInspection = null;
            m_pFaultViewPipe = null;
            m_pCurrentPipeInspections = new List<Inspection>();
            m_pCurrentManholeInspections = new List<ManholeInspection>();
            m_pManholeDraftRehabs = new List<DraftRehabResult>();
            // Runs after the lists are replaced, so the reuse check fails until the next load.
            ClearCurrentPipeDataCache();
            m_pSelectedDefect = null;
            _pipeSpinAngle = 0;
            _pipeInternalHorizontalOffset = 0;
            UpdatePipeSpinAngleLabel();
            m_rPipeLength = 0.0;
            m_rLength = 0.0;
            ClearPipeEndpointLabels();
            ClearPipeDistanceScaleLabels();
            ClearPipeClockReferenceLabel();
            ClearPipeBackShadowOverlay();
            ClearDefectVisualStates();
            lstView.Items.Clear();
            sortingVisual1.Children.Clear();
            mainPipe = null;
            UpdateVideoInspectionIndicator();
            ClearHighlightedDefectFeaturesOnMapAsync();
            // Queued last, so the repositioning runs once after all of the clears above.
            SchedulePipeDistanceScalePositionUpdate();
        }

        private void ClearPipeEndpointLabels()
        {
            _currentUpstreamManholeId = string.Empty;
            _currentDownstreamManholeId = string.Empty;
            txtUpstreamManhole.Text = string.Empty;
            txtDownstreamManhole.Text = string.Empty;
        }

        /// <summary>
        /// Rounds to one decimal and drops a trailing zero. For example, 12.04 gives "12" and 12.46
        /// gives "12.5", or "12.5 ft" with units when m_bUSUnit is set and "12.5 m" otherwise.
        /// Math.Round with two arguments rounds midpoints to even, so 12.25 gives 12.2.
        /// </summary>
        private string FormatDistanceValue(double distance, bool includeUnits = false)
        {
            double rounded = Math.Round(distance, 1);
            string formatted = rounded.ToString("0.#");
            if (includeUnits)
            {
                formatted += m_bUSUnit ? " ft" : " m";
            }

            return formatted;
        }

        /// <summary>
        /// Empties and collapses every pipe and manhole distance label, hides the pipe scale grid
        /// and clears the inspection overlay.
        /// </summary>
        private void ClearPipeDistanceScaleLabels()
        {
            txtStartDistance.Text = string.Empty;
            txtEndDistance.Text = string.Empty;
            txtManholeStartDistance.Text = string.Empty;
            txtManholeEndDistance.Text = string.Empty;
            txtManholeStartDistance.Visibility = Visibility.Collapsed;
            txtManholeEndDistance.Visibility = Visibility.Collapsed;
            txtSelectedManholeDraftRehabStartDistance.Text = string.Empty;
            txtSelectedManholeDraftRehabEndDistance.Text = string.Empty;
            txtSelectedManholeDraftRehabStartDistance.Visibility = Visibility.Collapsed;
            txtSelectedManholeDraftRehabEndDistance.Visibility = Visibility.Collapsed;
            txtSelectedManholeDefectStartDistance.Text = string.Empty;
            txtSelectedManholeDefectEndDistance.Text = string.Empty;
            txtSelectedManholeDefectStartDistance.Visibility = Visibility.Collapsed;
            txtSelectedManholeDefectEndDistance.Visibility = Visibility.Collapsed;
            txtSelectedDefectDistance.Text = string.Empty;
            txtSelectedDefectDistance.Visibility = Visibility.Collapsed;
            grdPipeDistanceScale.Visibility = Visibility.Collapsed;
            ClearInspectionOverlay();
        }

        private bool IsInternalPipeView()
        {
            // The internal view is never reported in junction mode, and it counts as off when the
            // optInternal control is null.
            return !m_bDrawJunction &&
                   optInternal != null &&
                   optInternal.IsChecked == true;
        }

        /// <summary>
        /// Junction mode hands off to the manhole labels. In the pipe internal view, or when the
        /// pipe length is unknown, all labels are cleared. Otherwise the pipe scale shows 0 and the
        /// full pipe length, and the manhole-only labels are hidden.
        /// </summary>
        private void UpdatePipeDistanceScaleLabels()
        {
            if (m_bDrawJunction)
            {
                UpdateManholeDistanceScaleLabels();
                return;
            }

            if (IsInternalPipeView() || m_rPipeLength <= 0.0)
            {
                ClearPipeDistanceScaleLabels();
                return;
            }

            txtStartDistance.Text = FormatDistanceValue(0.0, true);
            txtEndDistance.Text = FormatDistanceValue(m_rPipeLength, true);
            txtManholeStartDistance.Visibility = Visibility.Collapsed;
            txtManholeEndDistance.Visibility = Visibility.Collapsed;
            txtSelectedManholeDraftRehabStartDistance.Visibility = Visibility.Collapsed;
            txtSelectedManholeDraftRehabEndDistance.Visibility = Visibility.Collapsed;
            txtSelectedManholeDefectStartDistance.Visibility = Visibility.Collapsed;
            txtSelectedManholeDefectEndDistance.Visibility = Visibility.Collapsed;
            grdPipeDistanceScale.Visibility = Visibility.Visible;
            SchedulePipeDistanceScalePositionUpdate();
        }

        /// <summary>
        /// Shows a 0-to-m_rLength scale on the manhole labels and hides the pipe grid. It then
        /// refreshes the selected draft rehab and defect labels, which also depend on m_rLength.
        /// </summary>
        private void UpdateManholeDistanceScaleLabels()
        {
            if (!m_bDrawJunction || m_rLength <= 0.0)
            {
                ClearPipeDistanceScaleLabels();
                return;
            }

            txtStartDistance.Text = string.Empty;
            txtEndDistance.Text = string.Empty;
            txtManholeStartDistance.Text = FormatDistanceValue(0.0, true);
            txtManholeEndDistance.Text = FormatDistanceValue(m_rLength, true);
            txtSelectedDefectDistance.Text = string.Empty;
            txtSelectedDefectDistance.Visibility = Visibility.Collapsed;
            grdPipeDistanceScale.Visibility = Visibility.Collapsed;
            txtManholeStartDistance.Visibility = Visibility.Visible;
            txtManholeEndDistance.Visibility = Visibility.Visible;
            UpdateSelectedManholeDraftRehabDistanceLabel(m_pSelectedDraftRehab);
            UpdateSelectedManholeDefectDistanceLabel(m_pSelectedDefect);
            SchedulePipeDistanceScalePositionUpdate();
        }

        /// <summary>
        /// Outside junction mode this shows the selected defect's position on the pipe. A
        /// continuous defect with a non-zero drawn span is shown as a range, and any other defect
        /// as a single distance. The label is hidden in the internal view, for a null defect, or
        /// for a defect outside the pipe tolerance.
        /// </summary>
        private void UpdateSelectedDefectDistanceLabel(CondtionDescription defect)
        {
            if (m_bDrawJunction)
            {
                txtSelectedDefectDistance.Text = string.Empty;
                txtSelectedDefectDistance.Visibility = Visibility.Collapsed;
                UpdateSelectedManholeDefectDistanceLabel(defect);
                SchedulePipeDistanceScalePositionUpdate();
                return;
            }

            txtSelectedManholeDefectStartDistance.Visibility = Visibility.Collapsed;
            txtSelectedManholeDefectEndDistance.Visibility = Visibility.Collapsed;

            if (IsInternalPipeView() || defect == null || !IsDefectInsidePipeTolerance(defect))
            {
                txtSelectedDefectDistance.Text = string.Empty;
                txtSelectedDefectDistance.Visibility = Visibility.Collapsed;
                SchedulePipeDistanceScalePositionUpdate();
                return;
            }

            // A defect belongs to the inspection recorded in the lookup, which may differ from the
            // current one. The current inspection is used when the defect is not in the lookup.
            Inspection pInspection = m_pDefectInspectionLookup.TryGetValue(defect, out var inspection)
                ? inspection
                : m_pInspection;

            // Uses the drawn span from the visual state and orders its two ends. The start is
            // floored at 0 and both ends are capped at the pipe length. For example, a state from
            // 42 to 38 on a 40 pipe reads "38 - 40 ft". A span under 0.000001 falls through to the
            // single-distance form.
            if (!string.IsNullOrWhiteSpace(defect.Continuous) &&
                m_pDefectVisualStates.TryGetValue(defect, out var state) &&
                Math.Abs(state.EndDistance - state.StartDistance) > 0.000001)
            {
                double nStart = Math.Max(0.0, Math.Min(state.StartDistance, state.EndDistance));
                double nEnd = Math.Max(state.StartDistance, state.EndDistance);
                if (m_rPipeLength > 0.0)
                {
                    nStart = Math.Min(nStart, m_rPipeLength);
                    nEnd = Math.Min(nEnd, m_rPipeLength);
                }

                txtSelectedDefectDistance.Text =
                    FormatDistanceValue(nStart, true) + " - " +
                    FormatDistanceValue(nEnd, true);
            }
            else
            {
                txtSelectedDefectDistance.Text = FormatDistanceValue(GetPipeDisplayDistance(defect.Distance, pInspection), true);
            }

            txtSelectedDefectDistance.Visibility = Visibility.Visible;
            SchedulePipeDistanceScalePositionUpdate();
        }

        private void UpdateSelectedManholeDefectDistanceLabel(CondtionDescription defect)
        {
            // Requires junction mode and a visual state for the defect. Otherwise both manhole
            // defect labels are blanked and collapsed.
            if (!m_bDrawJunction || defect == null || !m_pDefectVisualStates.TryGetValue(defect, out var state))
            {
                txtSelectedManholeDefectStartDistance.Text = string.Empty;
                txtSelectedManholeDefectEndDistance.Text = string.Empty;
                txtSelectedManholeDefectStartDistance.Visibility = Visibility.Collapsed;
                txtSelectedManholeDefectEndDistance.Visibility = Visibility.Collapsed;
                return;
            }

            // Orders the two ends, floors the start at 0 and caps both at m_rLength. The end label
            // appears only when the ends differ by more than 0.000001, so a point defect shows one
            // value.
            double nStart = Math.Max(0.0, Math.Min(state.StartDistance, state.EndDistance));
            double nEnd = Math.Max(state.StartDistance, state.EndDistance);
            if (m_rLength > 0.0)
            {
                nStart = Math.Min(nStart, m_rLength);
                nEnd = Math.Min(nEnd, m_rLength);
            }

            txtSelectedManholeDefectStartDistance.Text = FormatDistanceValue(nStart, true);
            txtSelectedManholeDefectStartDistance.Visibility = Visibility.Visible;

            if (Math.Abs(nEnd - nStart) > 0.000001)
            {
                txtSelectedManholeDefectEndDistance.Text = FormatDistanceValue(nEnd, true);
                txtSelectedManholeDefectEndDistance.Visibility = Visibility.Visible;
            }
            else
            {
                txtSelectedManholeDefectEndDistance.Text = string.Empty;
                txtSelectedManholeDefectEndDistance.Visibility = Visibility.Collapsed;
            }
        }

        private void UpdateSelectedDraftRehabDistanceLabel(DraftRehabResult draftRehab)
        {
            // In junction mode the pipe label and the manhole defect labels are cleared first, so
            // only the draft rehab labels remain visible.
            if (m_bDrawJunction)
            {
                txtSelectedDefectDistance.Text = string.Empty;
                txtSelectedDefectDistance.Visibility = Visibility.Collapsed;
                UpdateSelectedManholeDefectDistanceLabel(null);
                UpdateSelectedManholeDraftRehabDistanceLabel(draftRehab);
                SchedulePipeDistanceScalePositionUpdate();
                return;
            }

            txtSelectedManholeDraftRehabStartDistance.Visibility = Visibility.Collapsed;
            txtSelectedManholeDraftRehabEndDistance.Visibility = Visibility.Collapsed;

            if (IsInternalPipeView() ||
                draftRehab == null ||
                !m_pDraftRehabVisualStates.TryGetValue(draftRehab, out var state))
            {
                txtSelectedDefectDistance.Text = string.Empty;
                txtSelectedDefectDistance.Visibility = Visibility.Collapsed;
                SchedulePipeDistanceScalePositionUpdate();
                return;
            }

            // Shows the visual state's start and end as stored. Unlike the defect range, they are
            // not reordered or capped.
            txtSelectedDefectDistance.Text =
                FormatDistanceValue(state.StartDistance, true) + " - " +
                FormatDistanceValue(state.EndDistance, true);
            txtSelectedDefectDistance.Visibility = Visibility.Visible;
            SchedulePipeDistanceScalePositionUpdate();
        }

        private void UpdateSelectedManholeDraftRehabDistanceLabel(DraftRehabResult draftRehab)
        {
            // Requires junction mode and a visual state for the draft rehab, and it shows start
            // and end as stored. Otherwise both labels are blanked and collapsed.
            if (!m_bDrawJunction ||
                draftRehab == null ||
                !m_pDraftRehabVisualStates.TryGetValue(draftRehab, out var state))
            {
                txtSelectedManholeDraftRehabStartDistance.Text = string.Empty;
                txtSelectedManholeDraftRehabEndDistance.Text = string.Empty;
                txtSelectedManholeDraftRehabStartDistance.Visibility = Visibility.Collapsed;
                txtSelectedManholeDraftRehabEndDistance.Visibility = Visibility.Collapsed;
                return;
            }

            txtSelectedManholeDraftRehabStartDistance.Text = FormatDistanceValue(state.StartDistance, true);
            txtSelectedManholeDraftRehabEndDistance.Text = FormatDistanceValue(state.EndDistance, true);
            txtSelectedManholeDraftRehabStartDistance.Visibility = Visibility.Visible;
            txtSelectedManholeDraftRehabEndDistance.Visibility = Visibility.Visible;
        }

        private void SchedulePipeDistanceScalePositionUpdate()
        {
            // A request is dropped while one is already queued, so any number of calls before the
            // dispatcher runs produce one repositioning pass.
            if (_pipeDistanceScaleUpdatePending)
                return;

            _pipeDistanceScaleUpdatePending = true;
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // The flag is cleared before the update runs, so a request made during or
                    // after that update queues a new pass.
                    _pipeDistanceScaleUpdatePending = false;
                    UpdatePipeDistanceScalePosition();
                }),
                DispatcherPriority.Render);
        }

        private void ScheduleManholeInspectionOverlayUpdate()
        {
            // Besides merging repeated requests, nothing is queued outside junction mode.
            if (_manholeInspectionOverlayUpdatePending || !m_bDrawJunction)
                return;

            _manholeInspectionOverlayUpdatePending = true;
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    _manholeInspectionOverlayUpdatePending = false;
                    UpdateManholeInspectionOverlay();
                }),
                DispatcherPriority.Render);
        }

        private void SchedulePipeBackShadowOverlayUpdate()
        {
            // Merges repeated requests the same way, producing one back-shadow overlay update per
            // Render-priority pass.
            if (_pipeBackShadowOverlayUpdatePending)
                return;

            _pipeBackShadowOverlayUpdatePending = true;
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    _pipeBackShadowOverlayUpdatePending = false;
                    UpdatePipeBackShadowOverlay();
                }),
                DispatcherPriority.Render);
        }

    }
}
