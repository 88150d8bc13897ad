/*
 * Draws a selected manhole inspection into the 3D profile scene and assigns its inspection video.
 * The manhole is built as stacked shapes: frame, chimney, cone and the remaining shaft. Its real
 * depth is scaled to a fixed scene length of 10 units, from z = 5 at the top downward. Each
 * visible condition becomes a radial stub, a clock arc, or a run of arcs split into front and back
 * halves, and each drawn condition also gets a list row. Video assignment resolves the file to a
 * URI through a lock-guarded cache, resolving uncached names on a background task and applying the
 * result back on the dispatcher. A request counter makes only the most recent assignment take
 * effect, and playback itself is deferred until the video view is loaded.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.CIM;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Application;
using CyneTra.Mcp;
using HelixToolkit.Wpf;
using LibVLCSharp.Shared;
using System;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WpfBrushes = System.Windows.Media.Brushes;
using WpfColor = System.Windows.Media.Color;
using WpfMedia3D = System.Windows.Media.Media3D;
using Point = System.Windows.Point;
using Point3D = System.Windows.Media.Media3D.Point3D;
using Point3DCollection = System.Windows.Media.Media3D.Point3DCollection;
using System.Windows.Threading;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Interaction logic for DocPaneProfileView.xaml
    /// </summary>
    public partial class DocPaneProfileView : UserControl
    {
        #region 

        /// <summary>
        /// Every call supersedes earlier ones, even those still resolving. A cache hit is applied
        /// synchronously. A miss first clears the current media, then resolves off the UI thread.
        /// An empty name just clears the player and shows the no-video overlay.
        /// </summary>
        void AssignInspectionVideo(string sVideoName, string sVideoLocation, bool bPlayVideo = false)
        {
            // This id is captured for the async continuation. For example, call A takes id 5 and
            // call B takes id 6. If A's background lookup finishes after B starts,
            // ApplyInspectionVideoUri sees 5 != 6 and drops A's result.
            int videoAssignmentRequestId = ++_videoAssignmentRequestId;
            // Both playback flags are reset before any new media is chosen, so a preview pause
            // requested for the old media cannot carry over to the new one.
            _allowVideoPlayback = false;
            _pauseOnNextPlayingForPreview = false;

            // With no engine the view is detached and a message is shown in place of the video. No
            // URI is resolved.
            if (!_libVlcAvailable || _mediaPlayer == null || _libVLC == null)
            {
                LogHoloViewIssue("Video assignment skipped because LibVLC is unavailable.");
                SetVideoViewAttached(false);
                NoVideoMessage.Text = "Video engine unavailable";
                SetNoVideoOverlayVisibility(true);
                return;
            }
            else
            {
                SetVideoViewAttached(true);

                if (!string.IsNullOrEmpty(sVideoName))
                {
                    Uri cachedUri;
                    // The cache-hit path skips both the clear and the dispatcher hop, so a
                    // previously resolved video switches with no blank frame.
                    if (TryGetCachedUri(sVideoLocation, sVideoName, bIsVideo: true, out cachedUri))
                    {
                        ApplyInspectionVideoUri(cachedUri, bPlayVideo, videoAssignmentRequestId);
                        return;
                    }

                    // Clearing before the background lookup keeps the previous video from staying
                    // on screen while the new one resolves.
                    ClearAssignedInspectionVideo();
                    Task.Run(() => GetUri(sVideoLocation, sVideoName))
                        .ContinueWith(task =>
                        {
                            // A faulted or cancelled lookup becomes null, which
                            // ApplyInspectionVideoUri treats as "no video" and clears.
                            var videoUri = task.Status == TaskStatus.RanToCompletion ? task.Result : null;
                            // The continuation runs on a thread-pool thread, so the player and
                            // overlay are touched only after marshalling back to the dispatcher.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                ApplyInspectionVideoUri(videoUri, bPlayVideo, videoAssignmentRequestId);
                            }), DispatcherPriority.Background);
                        });
                }
                else
                {
                    ClearAssignedInspectionVideo();
                    return;
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. Stale requests are ignored. A URI equal to the current media's
        /// MRL only re-attaches, and plays if asked. Any other URI pauses and disposes the old
        /// media, then starts new embedded playback. A null URI clears the player.
        /// </summary>
        private void ApplyInspectionVideoUri(Uri videoUri, bool bPlayVideo, int videoAssignmentRequestId)
        {
            // A newer AssignInspectionVideo call has bumped the counter since this one started, so
            // its result must not replace the newer choice.
            if (videoAssignmentRequestId != _videoAssignmentRequestId)
            {
                return;
            }

            if (videoUri != null)
            {
                if (_mediaPlayer == null || _libVLC == null)
                {
                    SetVideoViewAttached(true);
                    SetNoVideoOverlayVisibility(true);
                    return;
                }

                string mediaLocation = videoUri.ToString();

                // The MRL comparison ignores case. Reselecting the same inspection therefore
                // reuses the loaded media instead of recreating it, rewinding first if it had
                // played to the end.
                if (_mediaPlayer.Media != null && string.Equals(_mediaPlayer.Media.Mrl, mediaLocation, StringComparison.OrdinalIgnoreCase))
                {
                    SetVideoViewAttached(true);
                    SetNoVideoOverlayVisibility(false);
                    if (bPlayVideo && IsVideoViewAttachedForPlayback())
                    {
                        ResetPlaybackToStartIfEnded();
                        TryPlayAttachedVideo("Video playback failed while reusing the current inspection media.");
                    }
                    return;
                }

                // The playback visuals are reset before tearing down the old media. Exceptions
                // from Pause are swallowed so that a player in an odd state cannot block the media
                // swap.
                ResetPlaybackVisualState(true);

                try
                {
                    _mediaPlayer.Pause();
                }
                catch
                {
                }

                if (_mediaPlayer.Media != null && !string.Equals(_mediaPlayer.Media.Mrl, mediaLocation, StringComparison.OrdinalIgnoreCase))
                {
                    // The old media is disposed and detached before new Media is created, so only
                    // one Media object stays attached to the player.
                    _mediaPlayer.Media.Dispose();
                    _mediaPlayer.Media = null;
                }

                var media = new Media(_libVLC, videoUri);
                StartEmbeddedPlayback(media, bPlayVideo);
                SetNoVideoOverlayVisibility(false);
            }
            else
            {
                ClearAssignedInspectionVideo();
            }
        }

        /// <summary>
        /// Stops and releases the current media but leaves the video view attached, with the
        /// no-video overlay covering it. Both Pause and Media use null-conditional access, so this
        /// also works when the player was never created.
        /// </summary>
        private void ClearAssignedInspectionVideo()
        {
            ResetPlaybackVisualState(true);

            try
            {
                _mediaPlayer?.Pause();
            }
            catch
            {
            }

            if (_mediaPlayer?.Media != null)
            {
                _mediaPlayer.Media.Dispose();
                _mediaPlayer.Media = null;
            }

            SetVideoViewAttached(true);
            SetNoVideoOverlayVisibility(true);
        }

        /// <summary>
        /// The media is assigned right away, but play is deferred by 120 ms at Background priority.
        /// The deferred step checks that the player still holds this same Media, that the view is
        /// loaded, and that it is attached for playback. If any check fails it gives up silently.
        /// </summary>
        private void StartEmbeddedPlayback(Media media, bool playImmediately)
        {
            if (_mediaPlayer == null || media == null)
            {
                return;
            }

            _mediaPlayer.Media = media;

            Dispatcher.BeginInvoke(new Action(async () =>
            {
                await Task.Delay(120);

                // A later assignment or clear during the delay replaces or nulls the media. The
                // reference check then stops this stale start from playing the wrong video.
                if (_mediaPlayer == null || !ReferenceEquals(_mediaPlayer.Media, media))
                {
                    return;
                }

                if (myVideoView == null || !myVideoView.IsLoaded)
                {
                    return;
                }

                SetVideoViewAttached(true);
                if (!IsVideoViewAttachedForPlayback())
                {
                    // The preview-pause flag is dropped here too, so it cannot linger for a later
                    // play that was not a preview.
                    _pauseOnNextPlayingForPreview = false;
                    return;
                }

                if (playImmediately)
                {
                    TryPlayAttachedVideo("Video playback failed while starting embedded inspection media.");
                }
                else
                {
                    // Preview mode still calls play, with the pause-on-next-playing flag set. A
                    // failed attempt resets the flag, so it does not pause some later, unrelated
                    // playback.
                    _pauseOnNextPlayingForPreview = true;
                    if (!TryPlayAttachedVideo("Video preview playback failed while preparing embedded inspection media."))
                    {
                        _pauseOnNextPlayingForPreview = false;
                    }
                }
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Create a text label positioned at a specific 3D point.
        /// </summary>
        private TextVisual3D CreateManholeTextLabel(string text,
            Point3D position, double height = 0.5)
        {
            var label = new TextVisual3D
            {
                Text = text,
                Position = position,
                Height = height,
                Foreground = new SolidColorBrush(Colors.White),
                Background = new SolidColorBrush(Color.FromArgb(200, 0, 0, 0)),
                UpDirection = new WpfMedia3D.Vector3D(0, 1, 0)
            };
            return label;
        }

        /// <summary>
        /// With bRefreshView false, only the overlay clearing, the video seek and the pause run;
        /// the scene and list are kept. bDeferredAfterVisualTreeChange marks the single retry after
        /// a visual-tree clash. bPreserveManholeSpin keeps the current rotation instead of
        /// refitting the view.
        /// </summary>
        private void DrawManholeInspection(ManholeInspection pInspection,
            FaultViewPipe pFaultViewPipe, bool bRefreshView = true,
            bool bPlayVideo = false, double rDistance = 0, bool bPauseVideo = false,
            bool bRefreshMedia = false, bool bDeferredAfterVisualTreeChange = false,
            bool bPreserveManholeSpin = false)
        {
            // These overlays are cleared on every call, including calls that do not refresh the
            // view, before any state changes.
            EnsureDefectLegendColorsInitialized();
            ClearPipeEndpointLabels();
            ClearPipeDistanceScaleLabels();
            ClearPipeClockReferenceLabel();
            ClearPipeBackShadowOverlay();
            ClearHighlightedDefectFeaturesOnMapAsync();
            if (bRefreshView)
            {
                // The view switches into manhole mode. The pipe inspection is nulled and the pipe
                // caches are emptied, so pipe-specific code sees no current pipe.
                m_bDrawJunction = true;
                m_pCurrentPipeInspections = new List<Inspection>();
                ClearCurrentPipeDataCache();
                m_pManholeInspection = pInspection;
                m_pInspection = null;
                m_pFaultViewPipe = pFaultViewPipe;
                UpdateVideoInspectionIndicator();
                // The state is already reset when this returns. Returning here also skips the
                // video assignment, the seek and the pause handling at the end.
                if (m_pManholeInspection == null && m_pFaultViewPipe == null)
                    return;
                LoadCurrentManholeInspections();

                // The defect-code dictionary is loaded lazily on the first manhole draw and reused
                // afterward.
                if (m_pManholeDefectCodeDict == null)
                    m_pManholeDefectCodeDict =
                        AssetService.GetInstance().GetDefectCodeDictionary((int)CyneTra.Core.Common.SewerAssetType.Manhole);

                // pipeSectors is the point count passed to CreatePath for every manhole section.
                // totalPipeLength is the fixed scene length that the real depth maps onto.
                int pipeSectors = 180;
                double totalPipeLength = 10;
                double rPipeDiameter, zFrame, zChemny, zCone, rCoverDiameter;
                try
                {
                    // Clearing can throw while WPF is changing the visual tree. When the message
                    // mentions VisualTreeChanged, the whole draw is re-posted at ApplicationIdle
                    // with the deferred flag set. A second failure then fails the exception filter
                    // and propagates, so the retry happens at most once.
                    sortingVisual1.Children.Clear();
                }
                catch (InvalidOperationException ex) when (
                    !bDeferredAfterVisualTreeChange &&
                    ex.Message.IndexOf("VisualTreeChanged", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    Dispatcher.BeginInvoke(new Action(() => DrawManholeInspection(pInspection,
                        pFaultViewPipe, bRefreshView, bPlayVideo, rDistance, bPauseVideo,
                        bRefreshMedia, true, bPreserveManholeSpin)), DispatcherPriority.ApplicationIdle);
                    return;
                }
                ClearDefectVisualStates();
                ClearDraftRehabVisualStates();
                lstView.Items.Clear();

                // The depth comes from the pipe length, else from Grade_to_Invert. If both are
                // zero or negative, the scene and list are already cleared and nothing is drawn,
                // including no video.
                m_rLength = 0;
                if (m_pFaultViewPipe != null)
                {
                    m_rLength = m_pFaultViewPipe.Length;
                }

                if (m_rLength <= 0 && m_pManholeInspection != null)
                {
                    m_rLength = m_pManholeInspection.Grade_to_Invert;
                }

                if (m_rLength <= 0)
                    return;//No Data

                UpdateManholeDistanceScaleLabels();

                // Scene scaling: a real depth d maps to 10 * d / m_rLength units. For example,
                // with m_rLength = 8 ft, a 6-inch frame (0.5 ft) spans 10 * 0.5 / 8 = 0.625 units,
                // so zFrame = 5 - 0.625 = 4.375.
                totalPipeLength = 10;
                rPipeDiameter = 4;
                rCoverDiameter = 2;

                // Extract dimension ratios
                double frameDepth = 0.1; // fraction of total length
                double chimneyDepth = m_rLength * 0.1; // fraction
                double coneDepth = m_rLength * 0.2; // fraction
                if (m_pManholeInspection != null)
                {
                    // A zero or negative wall or cover size keeps the 4 ft and 2 ft defaults. The
                    // frame, chimney and cone values are always taken from the inspection.
                    if (m_pManholeInspection.Wall_Diam > 0)
                        rPipeDiameter = m_pManholeInspection.Wall_Diam / 12;//inch to feet
                    if (m_pManholeInspection.Cover_Size > 0)
                        rCoverDiameter = m_pManholeInspection.Cover_Size / 12; //inch to feet
                    frameDepth = m_pManholeInspection.Frame_Depth / 12; //inch to feet
                    // Chimney_Depth and Cone_Depth are treated as cumulative depths from the top,
                    // so each section height is a difference. For example, Frame 6, Chimney 30 and
                    // Cone 54 inches give 0.5, 2 and 2 ft. A negative difference is clamped to
                    // zero and that section is not drawn.
                    chimneyDepth = (m_pManholeInspection.Chimney_Depth - m_pManholeInspection.Frame_Depth) / 12; //inch to feet
                    if (chimneyDepth < 0) chimneyDepth = 0;
                    coneDepth = (m_pManholeInspection.Cone_Depth - m_pManholeInspection.Chimney_Depth) / 12; //inch to feet
                    if (coneDepth < 0) coneDepth = 0;
                }


                // Main pipe section (split into sections for ratio-based ReferenceDistance assignment)
                double restPipeDepth = m_rLength - frameDepth - chimneyDepth - coneDepth;

                // The same translucent brown brush is shared by every manhole section.
                var brush = new SolidColorBrush(Color.FromArgb(80, 165, 42, 42));
                brush.Opacity = 0.5;

                zFrame = 5;
                // The top opening radius is half the scaled cover diameter at z = 5, whether or
                // not a frame is drawn.
                _manholeTopOpeningRadius = (totalPipeLength * rCoverDiameter / m_rLength) / 2;
                _manholeTopOpeningZ = zFrame;

                // Each section starts where the previous one ended. A zero-height section leaves
                // the running z unchanged, so the next section starts at the same z.
                if (frameDepth > 0)
                {
                    var frameVisual = new TubeVisual3D();
                    zFrame = zFrame - totalPipeLength * (frameDepth / m_rLength);
                    frameVisual.Path = CreatePath(pipeSectors,
                        new Point3D(0, 0, 5), new Point3D(0, 0, zFrame));
                    frameVisual.Fill = brush;
                    frameVisual.Diameter = totalPipeLength * rCoverDiameter / m_rLength;
                    sortingVisual1.Children.Add(frameVisual);
                }

                zChemny = zFrame;
                if (chimneyDepth > 0)
                {
                    var chimneyVisual = new TubeVisual3D();
                    zChemny = zFrame - totalPipeLength * (chimneyDepth / m_rLength);
                    chimneyVisual.Path = CreatePath(pipeSectors,
                        new Point3D(0, 0, zFrame), new Point3D(0, 0, zChemny));
                    chimneyVisual.Fill = brush;
                    chimneyVisual.Diameter = totalPipeLength * rCoverDiameter / m_rLength;
                    sortingVisual1.Children.Add(chimneyVisual);
                }

                zCone = zChemny;
                if (coneDepth > 0)
                {
                    // The frustum's Origin is its bottom at zCone, and it rises by Height to
                    // zChemny. Its top radius matches the scaled cover diameter and its base
                    // radius the scaled wall diameter, tapering between the two.
                    var frustum = new TruncatedConeVisual3D();
                    zCone = zChemny - totalPipeLength * (coneDepth / m_rLength);
                    frustum.Origin = new Point3D(0, 0, zCone);
                    frustum.TopRadius = 0.5 * totalPipeLength * rCoverDiameter / m_rLength;
                    frustum.Height = totalPipeLength * (coneDepth / m_rLength);
                    frustum.BaseRadius = 0.5 * totalPipeLength * rPipeDiameter / m_rLength;
                    frustum.Fill = brush;
                    sortingVisual1.Children.Add(frustum);
                }

                double zEnd = zCone;
                if (restPipeDepth > 0)
                {
                    zEnd = zCone - totalPipeLength * (restPipeDepth / m_rLength);
                    // mainPipe is assigned only when a shaft is drawn. Otherwise it keeps whatever
                    // it referenced before this draw.
                    mainPipe = new TubeVisual3D();
                    mainPipe.Path = CreatePath(pipeSectors,
                        new Point3D(0, 0, zCone), new Point3D(0, 0, zEnd));
                    mainPipe.Fill = brush;
                    mainPipe.Diameter = totalPipeLength * rPipeDiameter / m_rLength;
                    sortingVisual1.Children.Add(mainPipe);
                }

                // Despite its name this holds the scaled wall diameter. It is halved for the
                // bottom opening radius.
                double manholeRadiusForClock = totalPipeLength * rPipeDiameter / m_rLength;
                // The manhole's scene diameter at a depth from the top, which the clock positions
                // sit on: the cover diameter through frame and chimney, tapering through the cone
                // to the wall diameter below it.
                double GetManholeRadiusForClock(double sceneLength, double depth)
                {
                    // Worked case: cover 2 ft, wall 4 ft, coneTop 2.5, coneDepth 2, depth 3.5
                    // gives diameter 2 + 2 * 1 / 2 = 3 ft, and a scene value of 10 * 3 / 8 = 3.75
                    // when m_rLength = 8. The coneDepth <= 0 test guards the division.
                    double coneTop = frameDepth + chimneyDepth;
                    double diameter = depth <= coneTop ? rCoverDiameter
                        : coneDepth <= 0 || depth >= coneTop + coneDepth ? rPipeDiameter
                        : rCoverDiameter + (rPipeDiameter - rCoverDiameter) * (depth - coneTop) / coneDepth;
                    return sceneLength * diameter / m_rLength;
                }
                double bottomOpeningZ = zEnd;
                double bottomOpeningRadius = manholeRadiusForClock / 2.0;
                // The clock reference sits at the bottom opening, with its rim point at 12 o'clock
                // on the bottom radius. These fields are stored for the clock label and the
                // overlay updates scheduled below.
                _manholeClockReferenceCenterPoint = new Point3D(0, 0, bottomOpeningZ);
                _manholeClockReferenceRimPoint = GetManholeClockPoint(12,
                    bottomOpeningRadius, bottomOpeningZ);
                _manholeBottomOpeningRadius = bottomOpeningRadius;
                _manholeBottomOpeningZ = bottomOpeningZ;
                
                // Normal selection refresh needs to keep the user's rotated manhole intact.
                // The full fit (and its workaround) is only for initial structure load.
                if (bPreserveManholeSpin)
                {
                    ApplyPipeSpinTransform();
                }
                else
                {
                    ApplyDefaultViewportView();
                    ScheduleManholeFitToView();
                }

                // The clock label position and the inspection overlays are only scheduled here, so
                // they run after layout instead of during this draw.
                EnsureManholeClockReferenceLabel();
                SchedulePipeClockReferencePositionUpdateAfterLayout();
                ScheduleManholeInspectionOverlayUpdate();

                // Draw conditions
                if (m_pManholeInspection != null)
                {
                    // One offset table is shared by every visible inspection and by the draft
                    // rehabs drawn later. Labels landing near the same point are pushed apart
                    // across all of them.
                    var labelOffsets = new Dictionary<string, int>(StringComparer.Ordinal);
                    foreach (var currentManholeInspection in GetVisibleManholeInspections())
                    {
                        if (currentManholeInspection?.Conditions == null)
                            continue;

                        foreach (var condition in currentManholeInspection.Conditions)
                        {
                            // Filters: a condition is skipped for an empty or AMH code, an unknown
                            // defect type, or a type or score the user has hidden. Skipped
                            // conditions get no visual and no list row.
                            if (string.IsNullOrEmpty(condition.MACP_Code))
                                continue;
                            if (condition.MACP_Code.ToUpper() == "AMH")
                                continue;

                            var condType = CyneTra.Core.Survey.Condition.GetPACPDefectType(condition.MACP_Code);
                            if (condType == DefectCodeType.Type_None)
                                continue;
                            if (!IsDefectTypeVisible(condType))
                                continue;
                            if (!IsScoreVisible(condition.Score))
                                continue;

                            var defectVisual = new TubeVisual3D();
                            TubeVisual3D backVisual = null;
                            var extraTubes = new List<TubeVisual3D>();
                            List<ManholeScreenArcOverlay> screenArcOverlays = null;
                            int scoreBucket = GetDefectScoreBucket(condition.Score);
                            double? startMetre = null;
                            double? endMetre = null;
                            // This is the scene z of the condition. Distance 0 maps to the top (z
                            // = 5) and the full depth to z = -5. For example, 2 ft on an 8 ft
                            // manhole gives 5 - 2.5 = 2.5.
                            double reference = totalPipeLength / 2
                                               - condition.Distance * totalPipeLength / m_rLength;

                            // --- TRIBE: radial stub at the condition's clock position ---
                            if (CyneTra.Core.Survey.Condition.IsConnection(condition.MACP_Code))
                            {
                                // A connection becomes a 0.3-wide stub at its From clock position.
                                // It runs from 65% of the local wall radius to one scene unit
                                // beyond the wall.
                                double manholeSurfaceRadius = GetManholeRadiusForClock(totalPipeLength, reference) / 2d;
                                double tribeLength = 1;

                                defectVisual.Path = CreatePath(50,
                                    GetManholeClockPoint(condition.Clock_At_From, manholeSurfaceRadius * 0.65, reference),
                                    GetManholeClockPoint(condition.Clock_At_From, manholeSurfaceRadius + tribeLength, reference));
                                defectVisual.Diameter = 0.3;
                            }
                            // --- CONTINUOUS: arc segments from the Start to its matching Finish ---
                            else if (!string.IsNullOrEmpty(condition.Continuous)
                                && condition.Continuous.StartsWith("S",
                                    StringComparison.OrdinalIgnoreCase))
                            {
                                // Find matching Finish
                                var fin = condition.Continuous.ToUpper().Replace('S', 'F');
                                var finish = currentManholeInspection.Conditions
                                    .FirstOrDefault(c => !string.IsNullOrEmpty(c.Continuous)
                                                         && c.Continuous.ToUpper() == fin);
                                if (finish == null)
                                    continue;

                                double defectOff = totalPipeLength / 2
                                    - finish.Distance * totalPipeLength / m_rLength;
                                // The metre range is stored in ascending order regardless of which
                                // end of the run is deeper.
                                startMetre = Math.Min(condition.Distance, finish.Distance);
                                endMetre = Math.Max(condition.Distance, finish.Distance);

                                // Eight segments yield nine arcs at evenly spaced z values from
                                // start to finish. Each arc sits 0.015 outside the wall radius at
                                // its own z, so it follows the cone taper.
                                int segmentCount = 8;
                                for (int segmentIndex = 0; segmentIndex <= segmentCount; segmentIndex++)
                                {
                                    double progress = (double)segmentIndex / segmentCount;
                                    double distance = reference + (defectOff - reference) * progress;
                                    double arcRadius = GetManholeRadiusForClock(totalPipeLength, distance) / 2d + 0.015;
                                    var path = CreateFullManholeClockArcPath(distance, arcRadius, condition);

                                    // Front-half pieces are drawn in the score colour. The first
                                    // becomes the primary visual and the rest are extras.
                                    // Back-half pieces become shadow tubes, the first as
                                    // backVisual, all registered together.
                                    foreach (Point3DCollection clipped in ClipManholePathToFrontHalfSegments(path))
                                    {
                                        var visual = new TubeVisual3D
                                        {
                                            Path = clipped,
                                            Diameter = 0.05,
                                            AddCaps = false,
                                            Fill = GetDefectScoreBrush(scoreBucket)
                                        };
                                        sortingVisual1.Children.Add(visual);
                                        // A clipped visual that becomes defectVisual is already in
                                        // the scene. The Contains check further down keeps it from
                                        // being added twice.
                                        if (defectVisual.Path == null)
                                            defectVisual = visual;
                                        else
                                            extraTubes.Add(visual);
                                    }

                                    foreach (Point3DCollection clipped in ClipManholePathToBackHalfSegments(path))
                                    {
                                        var shadowVisual = CreateManholeBackSideShadowDefect(clipped,
                                            scoreBucket, 0.05);
                                        sortingVisual1.Children.Add(shadowVisual);

                                        if (backVisual == null)
                                            backVisual = shadowVisual;
                                        else
                                            extraTubes.Add(shadowVisual);
                                    }
                                }
                            }
                            else
                            {
                                // Skip Finish — covered by its Start
                                if (!string.IsNullOrEmpty(condition.Continuous)
                                    && condition.Continuous.StartsWith("F",
                                        StringComparison.OrdinalIgnoreCase))
                                    continue;

                                // Draw 3D arc at the manhole surface position using custom clock
                                // Arc radius = just outside the manhole wall
                                double arcRadius = GetManholeRadiusForClock(totalPipeLength, reference) / 2d + 0.015;

                                // The 3D tube is transparent. The visible arc comes from two
                                // screen-space overlays on the same path: a 120-alpha halo of the
                                // score colour at width 3 with frontHalf true, and the solid
                                // colour at width 4 with frontHalf false.
                                var clockArcPath = CreateFullManholeClockArcPath(reference, arcRadius, condition);
                                defectVisual.Path = clockArcPath;
                                defectVisual.Diameter = 0.05;
                                defectVisual.AddCaps = false;
                                defectVisual.Fill = WpfBrushes.Transparent;

                                screenArcOverlays = new List<ManholeScreenArcOverlay>();
                                var arcColor = GetDefectScoreBrush(scoreBucket);
                                var whiteHalo = CreateFrozenBrush(WpfColor.FromArgb(120,
                                    arcColor.Color.R, arcColor.Color.G, arcColor.Color.B));
                                var whiteHaloOverlay = AddManholeScreenArcOverlay(clockArcPath,
                                    whiteHalo, 3, frontHalf: true);
                                var colorOverlay = AddManholeScreenArcOverlay(clockArcPath,
                                    arcColor, 4, frontHalf: false);
                                if (whiteHaloOverlay != null) screenArcOverlays.Add(whiteHaloOverlay);
                                if (colorOverlay != null) screenArcOverlays.Add(colorOverlay);
                            }

                            // Only full arcs have screen overlays. Connection stubs and continuous
                            // runs colour their tube directly; a continuous run with no front
                            // piece still has an empty, pathless tube here.
                            if (screenArcOverlays == null)
                                defectVisual.Fill = GetDefectScoreBrush(scoreBucket);

                            // A visual needs at least two path points. When neither the front nor
                            // the back side has one, the condition gets no label, registration or
                            // list row.
                            bool hasFrontVisual = defectVisual.Path != null && defectVisual.Path.Count >= 2;
                            bool hasBackVisual = backVisual != null && backVisual.Path != null && backVisual.Path.Count >= 2;
                            if (!hasFrontVisual && !hasBackVisual)
                                continue;

                            if (hasFrontVisual && !sortingVisual1.Children.Contains(defectVisual))
                                sortingVisual1.Children.Add(defectVisual);

                            // The label point is computed even when labels are hidden, because
                            // RegisterDefectVisual always receives it. It sits left of the
                            // manhole, 0.5 units outside the wall.
                            Point3D labelPos = GetManholeLeftSideLabelPoint(
                                GetManholeRadiusForClock(totalPipeLength, reference) / 2d + 0.5, reference);
                            BillboardTextVisual3D label = null;
                            if (_holoViewOptions.ShowDefectLabel)
                            {
                                labelPos = OffsetManholeLabelForOverlap(labelPos, labelOffsets);

                                label = new BillboardTextVisual3D
                                {
                                    Text = condition.MACP_Code,
                                    Foreground = WpfBrushes.Black,
                                    FontSize = 10,
                                    Position = labelPos
                                };
                                sortingVisual1.Children.Add(label);
                            }

                            //Add into list for display
                            CondtionDescription desc = new CondtionDescription();
                            desc.Distance = condition.Distance;
                            desc.Code = condition.Code;
                            desc.Continuous = condition.Continuous;
                            desc.Clock_At_From = condition.Clock_At_From;
                            desc.Clock_To = condition.Clock_To;
                            desc.Score = condition.Score;
                            if (m_pManholeDefectCodeDict != null)
                            {
                                if (!string.IsNullOrEmpty(desc.Code) && m_pManholeDefectCodeDict.ContainsKey(desc.Code))
                                    desc.Description = m_pManholeDefectCodeDict[desc.Code].Description;
                            }

                            // A condition drawn only on the back side is registered with a null
                            // front visual but keeps its back shadow and extras.
                            RegisterDefectVisual(desc, hasFrontVisual ? defectVisual : null, labelPos,
                                condition.MACP_Code, label, backVisual, extraTubes, null,
                                startMetre, endMetre, screenArcOverlays);
                            RegisterDefectRecordKeys(desc, condition.InspectionID, condition.ConditionID);
                            lstView.Items.Add(desc);
                        }
                    }

                    // Draft rehabs reuse the same depth-to-radius mapping and the shared label
                    // offsets, so they line up with the conditions.
                    DrawDraftRehabsForCurrentManhole(totalPipeLength,
                        distance => GetManholeRadiusForClock(totalPipeLength, distance), labelOffsets);
                    SchedulePipeBackShadowOverlayUpdate();
                }

                //VLC Player
                string sVideoLocation = "", sVideoName = "";
                // The video location comes from the inspection, else the registry default. When
                // the inspection has no video name, both location and name are replaced with the
                // pipe's. An inspection's location with an empty name is therefore discarded.
                if (m_pManholeInspection != null)
                {
                    sVideoLocation = GetInspectionVideoLocation(m_pManholeInspection);
                    if (string.IsNullOrEmpty(sVideoLocation))
                        sVideoLocation = AssetService.GetInstance().AssetRegInfo.VideoLocation;
                    sVideoName = m_pManholeInspection.VideoName; ;
                }


                if (string.IsNullOrEmpty(sVideoName) && m_pFaultViewPipe != null)
                {
                    sVideoLocation = m_pFaultViewPipe.VideoLocation;
                    if (string.IsNullOrEmpty(sVideoLocation))
                        sVideoLocation = AssetService.GetInstance().AssetRegInfo.VideoLocation;
                    sVideoName = m_pFaultViewPipe.VideoName;
                }

                // Called only on a full refresh. A refresh with no video name clears the player.
                AssignInspectionVideo(sVideoName, sVideoLocation, bPlayVideo);
            }

            // The seek and pause run even when bRefreshView is false, so callers can reposition or
            // pause the video without redrawing the scene.
            if (rDistance > 0)
            {
                AdvanceVideo(rDistance);
            }

            // When bPlayVideo is set, playback is already requested through AssignInspectionVideo.
            // The pause path applies only when it is not set.
            if (bPlayVideo)
            {
            }
            else if (bPauseVideo)
                OnMouseDownPauseMedia(null, null);
        }

        /// <summary>
        /// Resolve a video or image filename to a playable URI, caching resolved results.
        /// </summary>
        private Uri GetUri(string sVideoLocation, string sFile, bool bIsVideo = true)
        {
            // Runs on a thread-pool thread when called from AssignInspectionVideo, so cache access
            // is locked. A null result is never cached and a later call retries resolution.
            // Resolution exceptions are swallowed and also yield null.
            string cacheKey = GetMediaUriCacheKey(sVideoLocation, sFile, bIsVideo);
            if (TryGetCachedUri(cacheKey, out Uri cachedUri))
                return cachedUri;

            Uri resolvedUri = null;
            try
            {
                resolvedUri = ResolveUriUncached(sVideoLocation, sFile, bIsVideo);
            }
            catch
            {
            }

            // Two concurrent misses for one key may each resolve. The last write wins, and both
            // see a URI built from the same inputs.
            lock (_mediaUriCacheLock)
            {
                if (resolvedUri != null)
                    _mediaUriCache[cacheKey] = resolvedUri;
            }

            return resolvedUri;
        }

        private bool TryGetCachedUri(string sVideoLocation, string sFile, bool bIsVideo, out Uri uri)
        {
            // Both overloads share the key builder, so AssignInspectionVideo's cache probe matches
            // what GetUri stores.
            return TryGetCachedUri(GetMediaUriCacheKey(sVideoLocation, sFile, bIsVideo), out uri);
        }

        private bool TryGetCachedUri(string cacheKey, out Uri uri)
        {
            lock (_mediaUriCacheLock)
            {
                return _mediaUriCache.TryGetValue(cacheKey, out uri);
            }
        }

        /// <summary>
        /// The key joins the media kind, the registry base location, the given location and the
        /// file name with "|". A change of the registry's video or image location therefore misses
        /// old entries instead of returning stale paths.
        /// </summary>
        private string GetMediaUriCacheKey(string sVideoLocation, string sFile, bool bIsVideo)
        {
            var registryInfo = AssetService.GetInstance()?.AssetRegInfo;
            string sourceLocation = bIsVideo
                ? registryInfo?.VideoLocation
                : registryInfo?.ImageLocation;

            return string.Join("|",
                bIsVideo ? "video" : "image",
                sourceLocation ?? string.Empty,
                sVideoLocation ?? string.Empty,
                sFile ?? string.Empty);
        }

        /// <summary>
        /// The file is tried, in order, as an absolute URI, an existing path, location plus name,
        /// registry base plus name, and registry base plus location plus name. The first that
        /// exists wins, otherwise null is returned.
        /// </summary>
        private Uri ResolveUriUncached(string sVideoLocation, string sFile, bool bIsVideo = true)
        {
            if (string.IsNullOrEmpty(sFile)) return null;

            // Strip leading backslash that can appear from VideoName parsing
            // e.g. \mov.mp4 -> mov.mp4  (but preserve UNC paths like \\server\share)
            if (sFile.Length > 1 && (sFile[0] == '\\' || sFile[0] == '/')
                && sFile[1] != '\\' && sFile[1] != '/')
            {
                sFile = sFile.Substring(1);
            }

            // 1. Absolute URI
            if (Uri.IsWellFormedUriString(sFile, UriKind.Absolute))
            {
                return new Uri(sFile);
            }

            // 2. Absolute file path - file exists
            if (System.IO.File.Exists(sFile))
            {
                return new Uri(System.IO.Path.GetFullPath(sFile));
            }

            // 3. Bare filename + video location (e.g. mov.mp4 + VideoLocation)
            if (!string.IsNullOrEmpty(sVideoLocation))
            {
                string videoLocationPath = System.IO.Path.Combine(sVideoLocation, sFile);
                if (System.IO.File.Exists(videoLocationPath))
                {
                    return new Uri(System.IO.Path.GetFullPath(videoLocationPath));
                }
            }

            // 4. Asset media location: AssetRegInfo.VideoLocation / sFile
            var assetInfo = AssetService.GetInstance().AssetRegInfo;
            // Without asset registry info, only the first three steps apply, and nothing is
            // logged.
            if (assetInfo == null)
                return null;

            string basePath = bIsVideo ? assetInfo.VideoLocation : assetInfo.ImageLocation;
            if (!string.IsNullOrEmpty(basePath))
            {
                string fullPath = System.IO.Path.Combine(basePath, sFile);
                if (System.IO.File.Exists(fullPath))
                {
                    return new Uri(System.IO.Path.GetFullPath(fullPath));
                }

                // If sVideoLocation is rooted, Path.Combine drops basePath. This step then repeats
                // step three's path.
                fullPath = System.IO.Path.Combine(basePath, sVideoLocation ?? string.Empty);
                fullPath = System.IO.Path.Combine(fullPath, sFile);
                if (System.IO.File.Exists(fullPath))
                {
                    return new Uri(System.IO.Path.GetFullPath(fullPath));
                }
            }

            // Debug.WriteLine is compiled only into DEBUG builds, so release builds fail here
            // silently.
            Debug.WriteLine($"Could not find file: {sFile} at location: {sVideoLocation} or asset location: {basePath}");
            return null;
        }
        #endregion
    }
}
