/*
 * Links a LibVLC media player to a WPF timeline slider, and builds the HelixToolkit 3D pipe scene
 * for the HoloView pane. Player events arrive off the UI thread and are sent to the Dispatcher at
 * Background priority. QueueMediaPlayerUi drops queued work if `_videoAssignmentRequestId` has
 * changed since the event. Slider writes made from code are wrapped in the
 * `_updatingTimelineFromPlayer` or `_suppressTimelineSeek` flags. Seeks are merged through
 * `_pendingMediaSeekTime` and applied on a worker thread. Draw requests enter through the static
 * RequestDrawInspection, which parks the request and defers it to the live instance;
 * DrawInspection then rebuilds the scene, adds defects and conditions, and picks the video.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using Color = System.Windows.Media.Color;
using Condition = CyneTra.Core.Survey.Condition;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Interaction logic for DocPaneProfileView.xaml
    /// </summary>
    public partial class DocPaneProfileView
    {
        /// <summary>
        /// Reverses each event subscription on the view cube, viewport, main grid and video view,
        /// so these objects no longer call back into this unloaded view. It then stops both timers
        /// and the player, and finally detaches the video view.
        /// </summary>
        private void DocPaneProfileView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_viewCubeVisual != null)
            {
                _viewCubeVisual.Clicked -= ViewCubeVisual_Clicked;
                // The view cube is dropped only after its Clicked handler is removed, so the next
                // load starts without a stale reference.
                _viewCubeVisual = null;
            }

            viewPort1.CameraChanged -= ViewPort1_CameraChanged;
            viewPort1.SizeChanged -= ViewPort1_SizeChanged;

            if (MainGrid != null)
            {
                MainGrid.SizeChanged -= MainGrid_SizeChanged;
            }

            if (myVideoView != null)
            {
                myVideoView.Loaded -= MyVideoView_Loaded;
                myVideoView.IsVisibleChanged -= MyVideoView_IsVisibleChanged;
                myVideoView.SizeChanged -= MyVideoView_SizeChanged;
            }

            // `_pipeVisibilityRedrawTimer` is stopped directly, while `timer` is stopped through a
            // null-conditional call.
            _pipeVisibilityRedrawTimer.Stop();
            timer?.Stop();

            // A failing Stop is only logged, so the unload still reaches
            // SetVideoViewAttached(false) below.
            try
            {
                if (_mediaPlayer != null)
                {
                    _mediaPlayer.Stop();
                }
            }
            catch (Exception ex)
            {
                LogHoloViewIssue("Failed to stop video during HoloView unload.", ex);
            }

            SetVideoViewAttached(false);
        }

        /// <summary>
        /// Captures the request id when the work is queued and compares it when the work runs.
        /// Example: id 3 is captured, a new video assignment moves the field to 4 before the
        /// Background item runs, and the stale action is skipped. Nothing is queued once the
        /// dispatcher has begun shutting down.
        /// </summary>
        private void QueueMediaPlayerUi(Action action)
        {
            if (Dispatcher.HasShutdownStarted ||
                Dispatcher.HasShutdownFinished) return;

            int requestId = _videoAssignmentRequestId;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (requestId != _videoAssignmentRequestId) return;
                action();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
       

        /// <summary>
        /// LibVLC reports Length in milliseconds, and the slider Maximum is set to it, so slider
        /// values are player times in ms. Zero or negative lengths leave the Maximum unchanged. The
        /// pending defect sync is retried only after a real length is known.
        /// </summary>
        private void MediaPlayer_LengthChanged(object sender,
            LibVLCSharp.Shared.MediaPlayerLengthChangedEventArgs e)
        {
            QueueMediaPlayerUi(() =>
            {
                if (e.Length > 0)
                {
                    timelineSlider.Maximum = e.Length;
                    TryApplyPendingDefectTimelineSync();
                }
            });
        }

        /// <summary>
        /// Position is a fraction from 0 to 1 of the media, so it is scaled by Length to get ms.
        /// Example: Position 0.25 with Length 80000 puts the slider at 20000. Updates while the
        /// length is unknown, or with a position out of range, are ignored.
        /// </summary>
        private void MediaPlayer_PositionChanged(object sender, LibVLCSharp.Shared.MediaPlayerPositionChangedEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_mediaPlayer.Length > 0 &&
                        e.Position >= 0.0f &&
                        e.Position <= 1.0f)
                    {
                        _mediaReachedEnd = false;
                        // The flag marks this slider change as coming from the player, and the
                        // finally block clears it even if the setter throws.
                        _updatingTimelineFromPlayer = true;
                        try
                        {
                            timelineSlider.Value = e.Position * _mediaPlayer.Length;
                        }
                        finally
                        {
                            _updatingTimelineFromPlayer = false;
                        }
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception)
            {
            }

        }
       

        /// <summary>
        /// Time is already in milliseconds, so it goes to the slider unscaled. This handler and
        /// PositionChanged both write the slider, and whichever queued update runs last sets the
        /// value.
        /// </summary>
        private void MediaPlayer_TimeChanged(object sender,
            LibVLCSharp.Shared.MediaPlayerTimeChangedEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    _mediaReachedEnd = false;
                    _updatingTimelineFromPlayer = true;
                    try
                    {
                        timelineSlider.Value = e.Time;
                    }
                    finally
                    {
                        _updatingTimelineFromPlayer = false;
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Pins the playback state to the end: the timer stops and `_mediaReachedEnd` is set for
        /// IsPlaybackAtEndOrNearEnd. The marker stays visible only while media is still loaded.
        /// </summary>
        private void MediaPlayer_EndReached(object sender, EventArgs e)
        {
            QueueMediaPlayerUi(() =>
            {
                timer.Stop();
                _mediaReachedEnd = true;
                _showPlaybackMarker = _mediaPlayer != null && _mediaPlayer.Media != null;

                // The slider jumps to Maximum only when a length was ever reported; otherwise the
                // label uses the current value.
                if (timelineSlider.Maximum > 0)
                {
                    _updatingTimelineFromPlayer = true;
                    try
                    {
                        timelineSlider.Value = timelineSlider.Maximum;
                    }
                    finally
                    {
                        _updatingTimelineFromPlayer = false;
                    }
                }

                ShowDistanceLabel(timelineSlider.Value);

                SchedulePipeDistanceScalePositionUpdate();
            });
        }

        /// <summary>
        /// Chooses one of three paths each time playback starts. A one-shot preview request plays
        /// briefly and then pauses. Playback that is not allowed, or happens while the video tab is
        /// hidden, is paused. The last branch is reached only when playback is allowed and the tab
        /// is selected, and it starts the timer.
        /// </summary>
        private void MediaPlayer_Playing(object sender, EventArgs e)
        {
            QueueMediaPlayerUi(() =>
            {
                _mediaReachedEnd = false;
                _showPlaybackMarker = true;

                if (_pauseOnNextPlayingForPreview)
                {
                    // The preview flag is cleared first, so only the first Playing event after a
                    // preview request is frozen.
                    _pauseOnNextPlayingForPreview = false;
                    timer.Stop();

                    Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        // Let VLC emit its first real frame before freezing it for defect preview.
                        await Task.Delay(120);

                        // Player state is checked again after the delay, because media may have
                        // been cleared or paused during those 120 ms.
                        if (_mediaPlayer != null &&
                            _mediaPlayer.Media != null &&
                            _mediaPlayer.IsPlaying)
                        {
                            _mediaPlayer.Pause();
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
                else if (!_allowVideoPlayback || !IsVideoTabSelected())
                {
                    timer.Stop();
                    // The pause is queued as its own dispatcher item rather than called inside the
                    // Playing handling, and any error from it is ignored.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            if (_mediaPlayer != null &&
                                _mediaPlayer.Media != null &&
                                _mediaPlayer.IsPlaying)
                            {
                                _mediaPlayer.Pause();
                            }
                        }
                        catch
                        {
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
                }
                else if (IsVideoTabSelected())
                {
                    timer.Start();
                }

            });
        }

        /// <summary>
        /// If media is still loaded, the marker and distance label stay at the slider position. If
        /// not, the map location is cleared and the marker is hidden.
        /// </summary>
        private void MediaPlayer_Paused(object sender, EventArgs e)
        {
            QueueMediaPlayerUi(() =>
            {
                timer.Stop();
                if (_mediaPlayer != null && _mediaPlayer.Media != null)
                {
                    _showPlaybackMarker = true;
                    ShowDistanceLabel(timelineSlider.Value);
                }
                else
                {
                    _showPlaybackMarker = false;
                    AssetModule.AssetModule.ClearMapLocation();
                    SchedulePipeDistanceScalePositionUpdate();
                }
            });
        }

        /// <summary>
        /// A stop always hides the marker and clears the map location, whether or not media is
        /// loaded, and clears the end flag so the next play is not treated as finished.
        /// </summary>
        private void MediaPlayer_Stopped(object sender, EventArgs e)
        {
            QueueMediaPlayerUi(() =>
            {
                timer.Stop();
                _mediaReachedEnd = false;
                _showPlaybackMarker = false;
                AssetModule.AssetModule.ClearMapLocation();
                SchedulePipeDistanceScalePositionUpdate();
            });
        }

        /// <summary>
        /// Tears down the failed media in steps, each in its own try, so a failing Stop or Dispose
        /// does not skip the rest. The player's Media is set to null, then the video view is
        /// detached and the no-video overlay is shown.
        /// </summary>
        private void MediaPlayer_EncounteredError(object sender, EventArgs e)
        {
            QueueMediaPlayerUi(() =>
            {
                ResetPlaybackVisualState(true);
                try
                {
                    _mediaPlayer?.Stop();
                }
                catch
                {
                }

                if (_mediaPlayer != null && _mediaPlayer.Media != null)
                {
                    try
                    {
                        _mediaPlayer.Media.Dispose();
                    }
                    catch
                    {
                    }

                    _mediaPlayer.Media = null;
                }

                SetVideoViewAttached(false);
                SetNoVideoOverlayVisibility(true);
            });
        }

        /// <summary>
        /// Returns true if any of three tests holds, checked in order: the end-reached flag; player
        /// time within 250 ms of the length; or the slider within 1 of its Maximum. Example: length
        /// 60000 and time 59800 gives 59800 &gt;= 59750, which is true. With no media it is always
        /// false.
        /// </summary>
        private bool IsPlaybackAtEndOrNearEnd()
        {
            // treat "near end" as within one timeline tick (same resolution as Value=Timespan.TotalMilliseconds)
            if (_mediaPlayer == null || _mediaPlayer.Media == null)
            {
                return false;
            }

            long len = _mediaPlayer.Length;
            long t = _mediaPlayer.Time;

            bool atEnd = _mediaReachedEnd;
            if (!atEnd && len > 0)
            {
                atEnd = t >= System.Math.Max(0, len - 250);
            }

            if (!atEnd && timelineSlider.Maximum > 0)
            {
                atEnd = timelineSlider.Value >= System.Math.Max(0, timelineSlider.Maximum - 1);
            }

            return atEnd;
        }

        /// <summary>
        /// Clamps the target to the range 0 to length minus 250 ms, so a seek never lands on the
        /// very end. Example: length 60000 and target 70000 gives 59750, and target -5 gives 0.
        /// When the length is unknown (0), only the lower bound applies. No seek is made without
        /// seekable media.
        /// </summary>
        private void QueueMediaSeek(long targetTime)
        {
            if (_mediaPlayer == null ||
                _mediaPlayer.Media == null ||
                !_mediaPlayer.IsSeekable) return;

            var len = _mediaPlayer.Length;
            if (len > 0)
            {
                targetTime = Math.Min(targetTime, Math.Max(0, len - 250));
            }

            if (targetTime < 0) targetTime = 0;

            // Only the newest target is kept. While a worker is already running, later calls just
            // overwrite this value, so rapid scrubbing collapses to the final position.
            _pendingMediaSeekTime = targetTime;
            if (_isProcessingMediaSeek)
                return;

            _isProcessingMediaSeek = true;

            // The worker drains the pending value in a loop. Each target is applied only if it
            // differs from the player time by more than 100 ms, which avoids seeking to where the
            // player already is.
            Task.Run(() =>
            {
                try
                {
                    // Keep applying the last requested time if user scrubbed during this call.
                    while (_pendingMediaSeekTime.HasValue)
                    {
                        var next = _pendingMediaSeekTime.Value;
                        // The value is cleared before seeking, so a request that arrives during
                        // the seek is seen by the next loop pass.
                        _pendingMediaSeekTime = null;

                        // Background thread touches LibVLC only (never WPF/Shell UI).
                        try
                        {
                            if (_mediaPlayer != null &&
                                _mediaPlayer.Media != null &&
                                _mediaPlayer.IsSeekable)
                            {
                                if (Math.Abs(_mediaPlayer.Time - next) > 100)
                                {
                                    _mediaPlayer.Time = next;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                finally
                {
                    // The busy flag is cleared before the pending check, so the restarted
                    // QueueMediaSeek call is not turned away as already busy.
                    _isProcessingMediaSeek = false;
                    // If a new request arrived after the loop checked and kicked us out,
                    // recursively start again so it isn't dropped.
                    if (_pendingMediaSeekTime.HasValue)
                    {
                        QueueMediaSeek(_pendingMediaSeekTime.Value);
                    }
                }
            });
        }

        /// <summary>
        /// Rewinds only when playback is at or near the end, so a later Play starts from the
        /// beginning. In order, it stops the player, zeroes the slider, queues a seek to 0 and
        /// clears the end flag.
        /// </summary>
        private void ResetPlaybackToStartIfEnded()
        {

            if (!IsPlaybackAtEndOrNearEnd())
            {
                return;
            }

            // stop resets the internal player position to 0 so the next play starts from the beginning
            try
            {
                _mediaPlayer.Stop();
            }
            catch
            {
            }

            // `_suppressTimelineSeek` brackets the slider reset, and the finally block lowers it
            // even if the assignment throws.
            _suppressTimelineSeek = true;
            try
            {
                timelineSlider.Value = 0;
            }
            finally
            {
                _suppressTimelineSeek = false;
            }

            // keep the timeline/VLC player time at the beginning
            if (_mediaPlayer.IsSeekable)
            {
                try
                {
                    // QueueMediaSeek returns early on its own when media is missing or not
                    // seekable, and exceptions here are ignored.
                    QueueMediaSeek(0);
                }

                catch
                {
                }
            }

            _mediaReachedEnd = false;
        }

        /// <summary>
        /// A static accessor over `m_pInstance`, read by RequestDrawInspection to reach the live
        /// view.
        /// </summary>
        public static DocPaneProfileView Instance
        {
            get { return m_pInstance; }
            set { m_pInstance = value; }
        }

        /// <summary>
        /// Stores the request as the single pending item, so a newer call replaces one not yet
        /// processed, and shows the pane. With a live instance, processing is queued at
        /// ContextIdle. With no instance, the request stays pending in `m_pPendingHoloViewInfo`.
        /// Null requests are ignored.
        /// </summary>
        public static void RequestDrawInspection(HoloViewInfo pHoloViewInfo)
        {
            if (pHoloViewInfo == null)
            {
                return;
            }

            m_pPendingHoloViewInfo = pHoloViewInfo;
            DocPaneProfileViewModel.Show();

            DocPaneProfileView pInstance = m_pInstance;
            if (pInstance == null)
            {
                return;
            }

            pInstance.Dispatcher.BeginInvoke(new Action(pInstance.ProcessPendingHoloViewRequest), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        private void ProcessPendingHoloViewRequest()
        {
            // Before the view is loaded, the request is left pending rather than drawn.
            if (!IsLoaded || m_pPendingHoloViewInfo == null)
            {
                return;
            }

            HoloViewInfo pHoloViewInfo = m_pPendingHoloViewInfo;
            // The pending field is cleared before drawing, so a second queued call for the same
            // request finds nothing and returns.
            m_pPendingHoloViewInfo = null;

            // DrawManhole selects the manhole path; otherwise the pipe inspection path is drawn.
            if (pHoloViewInfo.DrawManhole)
            {
                DrawManholeInspection(pHoloViewInfo);
            }
            else
            {
                DrawInspection(pHoloViewInfo);
            }
        }

        /// <summary>
        /// Returns false if the app service or its AppInfo is missing, or if anything throws.
        /// Otherwise it collapses the no-image message and returns true.
        /// </summary>
        public bool UpdateDocWin()
        {
            try
            {
                if (AppService.GetInstance() == null)
                    return false;

                AppInfo objAppInfo = AppService.GetInstance().AppInfo;
                if (objAppInfo == null)
                    return false;

                NoImageMessage.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Forwards the request fields with bRefreshMedia set, so the video is always reassigned.
        /// The pane title then includes the asset id when one is given.
        /// </summary>
        public void DrawInspection(HoloViewInfo pHoloViewInfo)
        {
            DrawInspection(pHoloViewInfo.Inspection, pHoloViewInfo.FaultViewPipe, pHoloViewInfo.RefreshView,
                           pHoloViewInfo.PlayVideo, pHoloViewInfo.Distance, pHoloViewInfo.PauseVideo, bRefreshMedia: true);
            if (string.IsNullOrEmpty(pHoloViewInfo.AssetID))
                DocPaneProfileViewModel.SetTitle("HoloView");
            else
                DocPaneProfileViewModel.SetTitle("HoloView - Pipe - " + pHoloViewInfo.AssetID);
        }

        public void DrawManholeInspection(HoloViewInfo pHoloViewInfo)
        {
            // A null draft-rehab list is replaced with an empty one, so later manhole drawing can
            // iterate it without a null check.
            m_pManholeDraftRehabs = pHoloViewInfo.ManholeDraftRehabs ?? new List<CyneTra.Core.Rehab.DraftRehabResult>();
            DrawManholeInspection(pHoloViewInfo.ManholeInspection, pHoloViewInfo.FaultViewPipe, pHoloViewInfo.RefreshView,
                                  pHoloViewInfo.PlayVideo, pHoloViewInfo.Distance, pHoloViewInfo.PauseVideo, true, false, false);
            if (string.IsNullOrEmpty(pHoloViewInfo.AssetID))
                DocPaneProfileViewModel.SetTitle("HoloView");
            else
                DocPaneProfileViewModel.SetTitle("HoloView - Manhole - " + pHoloViewInfo.AssetID);
        }

        /// <summary>
        /// Rebuilds the pipe scene only when bRefreshView is set. The rest of the time it only
        /// applies the distance advance and the pause request at the end. Any exception is shown as
        /// an error message instead of being thrown.
        /// </summary>
        private void DrawInspection(Inspection pInspection, FaultViewPipe pFaultViewPipe
            , bool bRefreshView = true, bool bPlayVideo = false, double rDistance = 0, bool bPauseVideo = false, bool bRefreshMedia = false, bool bReusePipeData = false)
        {
            try
            {
                EnsureDefectLegendColorsInitialized();
                bool bReusePreviousInspection = false;
                // Earlier labels and map highlights are cleared first, so even an early return
                // below does not leave them from the previous draw.
                StopTimer();
                if (!_preservePipeViewDuringDraw)
                {
                    ClearPipeEndpointLabels();
                }

                ClearPipeDistanceScaleLabels();
                ClearPipeClockReferenceLabel();
                ClearHighlightedDefectFeaturesOnMapAsync();

                if (bRefreshView)
                {
                    ddmImage.Source = null;
                    m_bDrawJunction = false;
                    // Switches the view to pipe mode by resetting the manhole inspection and
                    // manhole lists, so no manhole state carries over.
                    m_pInspection = pInspection;
                    m_pManholeInspection = null;
                    m_pManholeDraftRehabs = new List<CyneTra.Core.Rehab.DraftRehabResult>();
                    m_pCurrentManholeInspections = new List<CyneTra.Core.Survey.ManholeInspection>();
                    m_pFaultViewPipe = pFaultViewPipe;
                    UpdateVideoInspectionIndicator();

                    // With neither an inspection nor a fault view pipe, this returns before the
                    // scene is cleared.
                    if (m_pInspection == null && m_pFaultViewPipe == null)
                        return;

                    // Loaded pipe data is reused only when the caller asks for it and
                    // CanReuseCurrentPipeInspectionData agrees; otherwise the inspections are
                    // loaded again.
                    bReusePreviousInspection = bReusePipeData && CanReuseCurrentPipeInspectionData();
                    if (bReusePreviousInspection)
                    {
                        SyncCurrentInspectionToPipeInspectionList();
                    }
                    else
                    {
                        LoadCurrentPipeInspections();
                    }

                    // The defect code dictionary is fetched once, on the first draw, and kept for
                    // later draws.
                    if (m_pPipeDefectCodeDict == null)
                        m_pPipeDefectCodeDict = AssetService.GetInstance().GetDefectCodeDictionary((int)SewerAssetType.Conduit);

                    AssetRegInfo objAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
                    if (objAssetRegInfo != null)
                        m_bUSUnit = objAssetRegInfo.DefaultAssetUnitType == AssetUnitType.US;

                    // rForwardViewX is the pipe's drawn length along X, matching the main tube
                    // from -5 to 5. A distance d on a pipe of length L maps to d*10/L - 5.
                    // Example: L 50 m and d 20 gives x = -1.
                    int rForwardViewDist = 180;
                    int rForwardViewX = 10;
                    double pipeDiameter = 1;
                    // One shared dictionary for every defect label drawn, so
                    // OffsetPipeLabelForOverlap can move labels that would overlap.
                    Dictionary<string, int> occupiedLabelPositions = new Dictionary<string, int>(StringComparer.Ordinal);
                    sortingVisual1.Children.Clear();
                    ResetPipeDefectVisualLayers();
                    ClearDefectVisualStates();
                    ClearDraftRehabVisualStates();
                    lstView.Items.Clear();

                    Dictionary<string, CondtionDescription> dctCodeDesc = new Dictionary<string, CondtionDescription>(StringComparer.OrdinalIgnoreCase);

                    mainPipe = new TubeVisual3D();
                    mainPipe.Path = CreatePath(rForwardViewDist, new System.Windows.Media.Media3D.Point3D(-5, 0, 0), new System.Windows.Media.Media3D.Point3D(5, 0, 0));
                    // An alpha of 80 makes the pipe translucent, so defects behind or inside it
                    // can still be seen.
                    SolidColorBrush objMainPipeBrush = new SolidColorBrush(Color.FromArgb(80, 165, 42, 42));
                    mainPipe.Fill = objMainPipeBrush;
                    mainPipe.Diameter = pipeDiameter;

                    // The children are added in this fixed order: back defect layer, front defect
                    // layer, pipe, then draft rehab layer.
                    sortingVisual1.Children.Add(_pipeBackDefectLayer);
                    sortingVisual1.Children.Add(_pipeFrontDefectLayer);
                    sortingVisual1.Children.Add(mainPipe);
                    sortingVisual1.Children.Add(_pipeDraftRehabLayer);
                    EnsurePipeClockReferenceLabel();
                    // A preserved view keeps the user's camera and only applies the pipe spin
                    // again; otherwise the default viewport view is restored.
                    if (!_preservePipeViewDuringDraw)
                    {
                        ApplyDefaultViewportView();
                    }
                    else
                    {
                        ApplyPipeSpinTransform();
                    }
                    SchedulePipeClockReferencePositionUpdateAfterLayout();
                    // Pipe length falls back in order: the fault view pipe length, then the
                    // longest surveyed length among loaded inspections, then this inspection's
                    // surveyed length.
                    m_rPipeLength = 0;

                    if (m_pFaultViewPipe != null)
                    {
                        m_rPipeLength = m_pFaultViewPipe.Length;
                    }

                    if (m_rPipeLength <= 0 && m_pCurrentPipeInspections != null && m_pCurrentPipeInspections.Count > 0)
                    {
                        m_rPipeLength = m_pCurrentPipeInspections.Max(item => item?.Length_Surveyed ?? 0d);
                    }

                    if (m_rPipeLength <= 0 && m_pInspection != null)
                    {
                        m_rPipeLength = m_pInspection.Length_Surveyed;
                    }

                    m_rLength = GetInspectionSurveyedLength(m_pInspection);

                    // When the inspection has no surveyed length of its own, the pipe length is
                    // used.
                    if (m_rLength <= 0)
                    {
                        m_rLength = m_rPipeLength;
                    }
        
                    // Stops here when no positive length was found, since every X position below
                    // divides by m_rPipeLength.
                    if (m_rPipeLength <= 0)
                        return;

                    UpdatePipeDistanceScaleLabels();
                    if (!_preservePipeViewDuringDraw)
                    {
                        UpdatePipeEndpointLabelsAsync();
                    }

                    // The returned dictionary replaces the empty one above and seeds the lookups
                    // for the condition descriptions.
                    dctCodeDesc = PopulatePipeDefectListFromInspectionData();

                    DrawDraftRehabsForCurrentPipe(rForwardViewX, pipeDiameter, occupiedLabelPositions, bReusePreviousInspection);

                    if (m_pCurrentPipeInspections != null && m_pCurrentPipeInspections.Count > 0)
                    {
                        // For each visible inspection, each condition is skipped if its code is
                        // empty, its code is AMH, its type is Container, or its type or score is
                        // filtered out.
                        IReadOnlyList<Inspection> visiblePipeInspections = GetVisiblePipeInspections().ToList();
                        foreach (Inspection inspForClearing in visiblePipeInspections)
                        {
                            bool bHasErpChipClearingItems = false;
                            if (inspForClearing?.Conditions == null)
                            {
                                continue;
                            }

                            foreach (Condition initialCondition in inspForClearing.Conditions)
                            {
                                if (string.IsNullOrEmpty(initialCondition.PACP_Code))
                                {
                                    continue;
                                }

                                if (initialCondition.PACP_Code.ToUpper() == "AMH")
                                {
                                    continue;
                                }

                                DefectCodeType defectType = Condition.GetPACPDefectType(initialCondition.PACP_Code);
                                if (defectType == DefectCodeType.Container)
                                {
                                    continue;
                                }

                                if (!IsDefectTypeVisible(defectType))
                                {
                                    continue;
                                }

                                if (!IsScoreVisible(initialCondition.Score))
                                {
                                    continue;
                                }

                                TubeVisual3D pipeDefect = new TubeVisual3D();
                                TubeVisual3D pBackDefect = null;
                                List<TubeVisual3D> lstBackDefects = new List<TubeVisual3D>();
                                List<ModelVisual3D> lstContinuousBackVisuals = new List<ModelVisual3D>();
                                List<TubeVisual3D> lstFullBackDefectParts = new List<TubeVisual3D>();
                                double? rContinuousBackStartMeters = null;
                                double? rContinuousBackEndMeters = null;
                                double? rLabelDistanceMeters = null;
                                // m_pInspection is swapped to the inspection being drawn, so
                                // helpers that read it see the right one. It is restored on every
                                // continue path and after registration.
                                Inspection originalInspection = m_pInspection;
                                m_pInspection = inspForClearing;

                                if (!IsConditionInsidePipeTolerance(initialCondition))
                                {
                                    m_pInspection = originalInspection;
                                    continue;
                                }

                                if (!TryGetPipeDisplayDistance(initialCondition.Distance, inspForClearing, out double conditionDistance))
                                {
                                    m_pInspection = originalInspection;
                                    continue;
                                }

                                // The 0.08 argument is passed through to GetPipeRenderX along with
                                // the condition.
                                double pipeX = GetPipeRenderX(conditionDistance, rForwardViewX, initialCondition, 0.08);

                                // A connection is drawn as a short radial tube at its clock angle,
                                // going outward from the pipe wall. Angle 0 points along +Z, and
                                // the angle moves toward -Y as it grows. Example: diameter 1 in
                                // external view runs from radius 0.5 to max(0.6, 1) = 1.
                                if (Condition.IsConnection(initialCondition.PACP_Code))
                                {
                                    double clockAngle = GetPipeClockAngleRadians(initialCondition.GetFromClock(), inspForClearing);
                                    double railInsetRadius = 0.3;
                                    double railRadius = pipeDiameter / 2;
                                    double railClockRadius = railRadius + (IsInternalPipeView() ? 0.02 : 0);
                                    double railClockEndRadius = Math.Max(railClockRadius + 0.1, 1);

                                    pipeDefect.Path = CreatePath(50,
                                        new System.Windows.Media.Media3D.Point3D(pipeX, -railClockRadius * Math.Sin(clockAngle), railClockRadius * Math.Cos(clockAngle)),
                                        new System.Windows.Media.Media3D.Point3D(pipeX, -railClockEndRadius * Math.Sin(clockAngle), railClockEndRadius * Math.Cos(clockAngle)));
                                    pipeDefect.Diameter = railInsetRadius;
                                    pipeDefect.AddCaps = false;
                                }
                                else if (!string.IsNullOrEmpty(initialCondition.Continuous) && initialCondition.Continuous.Substring(0, 1).ToUpper() == "S")
                                {
                                    string sFinish = initialCondition.Continuous.ToUpper().Replace('S', 'F');
                                    Condition finishCondition = inspForClearing.Conditions.FirstOrDefault(s => !string.IsNullOrEmpty(s.Continuous) &&
                                                               s.Continuous.ToUpper() == sFinish);

                                    if (finishCondition == null)
                                    {
                                        m_pInspection = originalInspection;
                                        continue;
                                    }

                                    if (!IsConditionInsidePipeTolerance(finishCondition))
                                    {
                                        m_pInspection = originalInspection;
                                        continue;
                                    }

                                    if (!TryGetPipeDisplayDistance(finishCondition.Distance, inspForClearing, out double finishConditionDistance))
                                    {
                                        m_pInspection = originalInspection;
                                        continue;
                                    }

                                    // The end X uses the same linear map as the comment above,
                                    // without GetPipeRenderX. The start and end meters are ordered
                                    // with Min and Max, so reversed records still give a valid
                                    // span. The label goes at the midpoint; example: 12 and 18
                                    // give 15.
                                    double pipeEndX = finishConditionDistance * rForwardViewX / m_rPipeLength - rForwardViewX / 2;
                                    rContinuousBackStartMeters = Math.Min(conditionDistance, finishConditionDistance);
                                    rContinuousBackEndMeters = Math.Max(conditionDistance, finishConditionDistance);
                                    rLabelDistanceMeters = (rContinuousBackStartMeters.Value + rContinuousBackEndMeters.Value) / 2.0;

                                    int continuousScoreBucket = GetDefectScoreBucket(initialCondition.Score);
                                    ModelVisual3D continuousClockDefect = CreateContinuousPipeClockSurfaceVisual(
                                        pipeX,
                                        pipeEndX,
                                        initialCondition,
                                        inspForClearing,
                                        continuousScoreBucket);
                                    AddFrontPipeDefectVisual(continuousClockDefect);
                                    lstContinuousBackVisuals.Add(continuousClockDefect);

                                    pipeDefect.Path = CreateContinuousPipeClockPath(pipeX, pipeEndX, initialCondition, inspForClearing);
                                    // The tube's 0.001 diameter makes it nearly invisible. It
                                    // gives the defect a front path that passes the validity
                                    // check, while the surface visual shows the span.
                                    pipeDefect.Diameter = 0.001;
                                    pipeDefect.AddCaps = true;
                                    bHasErpChipClearingItems = true;
                                }
                                else if (!string.IsNullOrEmpty(initialCondition.Continuous) && initialCondition.Continuous.Substring(0, 1).ToUpper() == "F")
                                {
                                    m_pInspection = originalInspection;
                                    continue;
                                }
                                else
                                {
                                    pipeDefect.Diameter = 0.05;
                                    pipeDefect.AddCaps = false;
                                    Point3DCollection defectClockPath = CreateFullPipeClockPath(pipeX, initialCondition, inspForClearing);
                                    bool bIsFullCircleDefect = IsFullCircleClockCondition(initialCondition);
                                    List<Point3DCollection> visibleDefectSegments =
                                        bIsFullCircleDefect ? new List<Point3DCollection> { defectClockPath } : ClipPathToFrontHalfSegments(defectClockPath);
                                    List<Point3DCollection> hiddenDefectSegments =
                                        bIsFullCircleDefect ? new List<Point3DCollection>() : ClipPathToBackHalfSegments(defectClockPath);
                                    int defectScoreBucket = GetDefectScoreBucket(initialCondition.Score);
                                    Point3D defectCenter = new Point3D(pipeX, 0, 0);

                                    if (visibleDefectSegments.Count > 0)
                                    {
                                        pipeDefect.Path = visibleDefectSegments[0];
                                        for (int iSegment = 1; iSegment < visibleDefectSegments.Count; iSegment++)
                                        {
                                            TubeVisual3D extraSegment = new TubeVisual3D
                                            {
                                                Path = visibleDefectSegments[iSegment],
                                                Diameter = 0.05,
                                                AddCaps = false
                                            };
                                            ApplyPipeDefectDepthCue(extraSegment, defectScoreBucket, defectCenter);
                                            lstFullBackDefectParts.Add(extraSegment);
                                        }
                                    }
                                    for (int i = 0; i < hiddenDefectSegments.Count; i++)
                                    {
                                        TubeVisual3D backDefect = CreateBackSideShadowDefect(hiddenDefectSegments[i], defectScoreBucket, defectCenter);
                                        AddBackPipeDefectVisual(backDefect);
                                        if (pBackDefect == null)
                                        {
                                            pBackDefect = backDefect;
                                        }
                                        else
                                        {
                                            lstBackDefects.Add(backDefect);
                                        }
                                    }
                                }

                                // A tube path needs at least two points. A defect with neither a
                                // usable front path nor a usable back path is skipped.
                                bool bFrontPathValid = pipeDefect.Path != null && pipeDefect.Path.Count >= 2;
                                bool bBackPathValid = pBackDefect != null && pBackDefect.Path != null && pBackDefect.Path.Count >= 2;
                                if (!bFrontPathValid && !bBackPathValid)
                                {
                                    m_pInspection = originalInspection;
                                    continue;
                                }

                                if (bFrontPathValid)
                                {
                                    int frontScoreBucket = GetDefectScoreBucket(initialCondition.Score);
                                    ApplyPipeDefectDepthCue(pipeDefect, frontScoreBucket, new Point3D(pipeX, 0, 0));
                                    AddFrontPipeDefectVisual(pipeDefect);
                                    // Extra front segments are added to the front layer and also
                                    // to lstBackDefects, so they are registered and handled with
                                    // the defect's other parts.
                                    foreach (TubeVisual3D extraFront in lstFullBackDefectParts)
                                    {
                                        AddFrontPipeDefectVisual(extraFront);
                                        lstBackDefects.Add(extraFront);
                                    }
                                }

                                // Descriptions are keyed by inspection id plus condition id. A
                                // missing one is created, registered, listed and cached, so later
                                // conditions with the same key reuse it instead of adding a
                                // duplicate row.
                                CondtionDescription conditionDesc = null;
                                dctCodeDesc.TryGetValue(
                                    GetDefectRecordKey(initialCondition.InspectionID, initialCondition.ConditionID),
                                    out conditionDesc);

                                if (conditionDesc == null)
                                {
                                    conditionDesc = CreatePipeConditionDescription(initialCondition);
                                    if (conditionDesc != null)
                                    {
                                        RegisterDefectInspection(conditionDesc, inspForClearing);
                                        RegisterDefectRecordKeys(conditionDesc, initialCondition.InspectionID, initialCondition.ConditionID);
                                        lstView.Items.Add(conditionDesc);
                                        dctCodeDesc[GetDefectRecordKey(initialCondition.InspectionID, initialCondition.ConditionID)] = conditionDesc;
                                    }
                                }

                                if (conditionDesc == null)
                                {
                                    m_pInspection = originalInspection;
                                    continue;
                                }

                                // Continuous defects put their label at the span midpoint; others
                                // use pipeX. The label sits 0.18 above the pipe surface.
                                double labelPipeX = rLabelDistanceMeters.HasValue
                                    ? (rLabelDistanceMeters.Value * rForwardViewX / m_rPipeLength - rForwardViewX / 2.0)
                                    : pipeX;
                                Point3D labelPos = new Point3D(labelPipeX, 0, pipeDiameter / 2 + 0.18);
                                BillboardTextVisual3D codeLabel = null;
                                bool bIsConnectionClockCondition = Condition.IsConnection(initialCondition.PACP_Code);

                                // Code labels are added only when the option is on, and never for
                                // connections. Connections still pass the unadjusted position to
                                // RegisterDefectVisual.
                                if (_holoViewOptions.ShowDefectLabel && !bIsConnectionClockCondition)
                                {
                                    labelPos = OffsetPipeLabelForOverlap(labelPos, occupiedLabelPositions);
                                    codeLabel = new BillboardTextVisual3D { Text = initialCondition.PACP_Code };
                                    codeLabel.Position = labelPos;
                                    codeLabel.Foreground = Brushes.Black;
                                    codeLabel.FontSize = 10;
                                    AddFrontPipeDefectVisual(codeLabel);
                                }

                                // The front tube is passed only when its path is valid, along with
                                // all back, extra and continuous visuals and the continuous span
                                // in meters.
                                RegisterDefectVisual(conditionDesc, bFrontPathValid ? pipeDefect : null, labelPos, initialCondition.PACP_Code, codeLabel, pBackDefect, lstBackDefects, lstContinuousBackVisuals, rContinuousBackStartMeters, rContinuousBackEndMeters);
                                m_pInspection = originalInspection;
                            }
                        }
                    }

                    // The video is reassigned when the data was freshly loaded, or when the caller
                    // forces a media refresh.
                    if (bReusePreviousInspection == false || bRefreshMedia)
                    {
                        string strFile = "";
                        string strVideoLocation = "";

                        if (m_pInspection != null)
                        {
                            // The inspection's own video location is used first, then the asset
                            // registry default.
                            strVideoLocation = GetInspectionVideoLocation(m_pInspection);
                            if (string.IsNullOrEmpty(strVideoLocation))
                            {
                                strVideoLocation = AssetService.GetInstance().AssetRegInfo?.VideoLocation;
                            }
                            strFile = m_pInspection.VideoName;
                        }

                        string strDefault = AssetService.GetInstance().AssetRegInfo?.VideoLocation;
                        // When the inspection gives no file name, the fault view pipe's video name
                        // and location are used, with the same registry default as fallback.
                        if (string.IsNullOrEmpty(strFile) && m_pFaultViewPipe != null)
                        {
                            strVideoLocation = m_pFaultViewPipe.VideoLocation;
                            if (string.IsNullOrEmpty(strVideoLocation))
                            {
                                strVideoLocation = strDefault;
                            }
                            strFile = m_pFaultViewPipe.VideoName;
                        }

                        AssignInspectionVideo(strFile, strVideoLocation, bPlayVideo);
                    }
                }
                // The distance advance runs even when bRefreshView is false, but only for positive
                // distances.
                if (rDistance > 0)
                {
                    AdvanceVideo(rDistance);
                }
                if (bPlayVideo)
                {
                }
                else if (bPauseVideo)
                {
                    // A pause is applied only when playback was not requested; null sender and
                    // args are passed straight to the mouse handler.
                    OnMouseDownPauseMedia(null, null);
                }
            }
            catch (Exception err)
            {
                ServiceModule.ShowMsg(err.Message, MessageCategory.Error, null);
            }
        }
    }
}
