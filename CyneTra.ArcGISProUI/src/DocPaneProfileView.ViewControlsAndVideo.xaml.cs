/*
 * Drives the HoloView pane's 3D camera, defect-score legend, display options and inspection video.
 * Camera helpers reset, fit, nudge or pan the HelixToolkit viewport. They use shared flags such as
 * _suppressPipeVisibilityRedraw, _preservePipeViewDuringDraw and _ignorePipeVisibilityRedrawUntil
 * to keep visibility-triggered redraws from re-fitting the camera. Legend colors and
 * HoloViewOptions are read from and written back to AssetService's AssetRegInfo, which is saved to
 * the project's ".ATD" file. Video code keeps one LibVLC MediaPlayer and attaches it to the
 * VideoView only when every readiness condition holds. For that reason, RefreshVideoViewAttachment
 * must run before any Play().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Application;
using CyneTra.AssetModule;
using HelixToolkit.Wpf;
using LibVLCSharp.Shared;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Interaction logic for DocPaneProfileView.xaml
    /// </summary>
    public partial class DocPaneProfileView : System.Windows.Controls.UserControl
    {
        #region constructor
        /// <summary>
        /// Hooks the view cube's Clicked event once. It looks among the viewport's direct children
        /// first, then searches the whole visual tree. If the cube does not exist yet, it re-queues
        /// itself at Loaded priority and tries again after layout.
        /// </summary>
        private void AttachViewCubeFitHandler()
        {
            if (_viewCubeVisual != null)
            {
                return;
            }

            _viewCubeVisual = viewPort1.Children.OfType<ViewCubeVisual3D>().FirstOrDefault()
                ?? FindChild<ViewCubeVisual3D>(viewPort1);
            if (_viewCubeVisual == null)
            {
                _ = Dispatcher.BeginInvoke(new Action(AttachViewCubeFitHandler), DispatcherPriority.Loaded);
                return;
            }

            // Removing before adding keeps exactly one subscription, even if this path runs more
            // than once.
            _viewCubeVisual.Clicked -= ViewCubeVisual_Clicked;
            _viewCubeVisual.Clicked += ViewCubeVisual_Clicked;
        }
        /// <summary>
        /// Debounces view cube clicks: each click takes a new request number and waits 150 ms, and
        /// only the latest one resets the view. Example: clicks at 0 ms and 100 ms get numbers 1
        /// and 2. When the first wakes, the counter is 2, so it returns, and only the second
        /// resets, at about 250 ms.
        /// </summary>
        private async void ViewCubeVisual_Clicked(object sender, EventArgs e)
        {
            int fitRequest = ++_pendingViewCubeFitRequest;
            await Task.Delay(150);
            if (fitRequest != _pendingViewCubeFitRequest)
            {
                return;
            }

            ResetPipeOrientationAndRedraw();
        }

        private void btnPipeSpinAngle_Click(object sender, RoutedEventArgs e)
        {
            ResetPipeOrientationAndRedraw();
        }

        /// <summary>
        /// Zeroes the spin angle, clears any visibility-angle override and refreshes the label,
        /// then redraws the current view. Junction (manhole) views redraw and are re-fitted later
        /// at idle priority. Pipe views redraw with the visibility redraw suppressed so the camera
        /// is not re-fitted.
        /// </summary>
        private void ResetPipeOrientationAndRedraw()
        {
            _pipeSpinAngle = 0;
            _overridePipeVisibilitySpinAngle = null;
            UpdatePipeSpinAngleLabel();
            if (m_bDrawJunction)
            {
                DrawManholeInspection(m_pManholeInspection, m_pFaultViewPipe, bRefreshView: true, bPlayVideo: false, rDistance: 0, false, false, false, true);
                ScheduleManholeFitToView();
            }
            else
            {
                // The preserve flag is cleared only for this draw and restored in finally, so
                // later draws keep the caller's choice even if DrawInspection throws.
                bool preserveExistingView = _preservePipeViewDuringDraw;
                _preservePipeViewDuringDraw = false;
                // Internal PipeCAM view preserves camera on redraw — do not enable the
                // visibility-change full re-fit redraw here or we loop infinitely.
                // (red ring visibility change must update angle & labels WITHOUT ZoomExtents).
                _suppressPipeVisibilityRedraw = true;
                // Stopping the timer drops any visibility redraw already queued before suppression
                // was set.
                _pipeVisibilityRedrawTimer.Stop();
                try
                {
                    DrawInspection(m_pInspection, m_pFaultViewPipe, bRefreshView: true, bPlayVideo: false, rDistance: 0, false, false, true);
                }
                finally
                {
                    _preservePipeViewDuringDraw = preserveExistingView;
                    _suppressPipeVisibilityRedraw = false;
                }
            }
        }

        /// <summary>
        /// Puts the camera back to its default framing: spin and internal horizontal offset go to
        /// zero, PositionCamara places the camera, and pipe views then get a closer nudge. The spin
        /// transform is applied last so it uses the reset values.
        /// </summary>
        private void ApplyDefaultViewportView()
        {
            _pipeSpinAngle = 0;
            _pipeInternalHorizontalOffset = 0;
            UpdatePipeSpinAngleLabel();
            // Side manhole/structure views must fully re-fit after brick geometry finishes
            // drawing, so ignore early visibility-change redraws that would preserve the pipe camera.
            _ignorePipeVisibilityRedrawUntil = DateTime.UtcNow.AddMilliseconds(500);
            _pipeVisibilityRedrawTimer.Stop();
            PositionCamara();
            if (!m_bDrawJunction)
            {
                // Normal camera + rings lie in Z-planes; slightly closer start framing than slider 0.
                NudgeCameraCloser(0.6);
            }
            ApplyPipeSpinTransform();
        }

        /// <summary>
        /// Defers ZoomExtents to ContextIdle priority so it runs after layout and geometry updates
        /// have been processed. It does nothing outside junction mode.
        /// </summary>
        private void ScheduleManholeFitToView()
        {
            if (!m_bDrawJunction)
            {
                return;
            }

            _ = Dispatcher.BeginInvoke(new Action(() =>
            {
                // Junction mode or the viewport may have changed between scheduling and running,
                // so the condition is checked again.
                if (!m_bDrawJunction || viewPort1 == null)
                {
                    return;
                }

                try
                {
                    viewPort1.ZoomExtents();
                    // These overlays are placed from the camera, so they are rescheduled after the
                    // fit moves it.
                    SchedulePipeClockReferencePositionUpdate();
                    ScheduleManholeInspectionOverlayUpdate();
                    SchedulePipeBackShadowOverlayUpdate();
                }
                catch
                {
                    // Keep the last valid camera framing if the viewport is still settling.
                }
            }), DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Keeps the look-at point (Position + LookDirection) fixed and scales the distance to it
        /// by factor. Example: a camera 10 units from its target with factor 0.6 ends 6 units away,
        /// aimed at the same point. A factor above 1 moves the camera away.
        /// </summary>
        private void NudgeCameraCloser(double factor)
        {
            ProjectionCamera camera = viewPort1.Camera;
            if (camera == null)
            {
                return;
            }
            Point3D target = camera.Position + camera.LookDirection;
            Vector3D look = camera.LookDirection * factor;
            camera.Position = target - look;
            camera.LookDirection = look;
        }

        /// <summary>
        /// Shifts the pipe view sideways by one step in the sign of pipeScreenDirection. Junction
        /// views are not panned. Internal pipe views change a model offset instead of moving the
        /// camera. Other pipe views move the camera along its screen-right axis.
        /// </summary>
        private void PanPipeViewHorizontally(int pipeScreenDirection)
        {
            if (!m_bDrawJunction)
            {
                ProjectionCamera camera = viewPort1.Camera;
                if (camera == null)
                {
                    return;
                }

                if (IsInternalPipeView())
                {
                    // Each step moves the internal view by 0.45 model units.
                    // ApplyPipeSpinTransform consumes the new offset.
                    _pipeInternalHorizontalOffset += pipeScreenDirection * 0.45;
                    ApplyPipeSpinTransform();
                    viewPort1.InvalidateVisual();
                    return;
                }

                // LookDirection × UpDirection gives the camera's screen-right vector in WPF's
                // right-handed coordinates.
                Vector3D pan = Vector3D.CrossProduct(camera.LookDirection, camera.UpDirection);
                // A near-zero cross product means look and up are parallel or zero, so there is no
                // sideways direction to pan along.
                if (pan.LengthSquared <= 0.000001)
                {
                    return;
                }
                pan.Normalize();

                double panDistance;
                // Perspective pan is 8% of the visible width at the look distance. Example: look
                // length 10, field of view 45°. View height is 2·10·tan(22.5°) ≈ 8.28. With aspect
                // 1.5 the width is about 12.43, so the pan is about 0.99. Look length and aspect
                // are clamped to at least 1.
                if (camera is PerspectiveCamera perspective)
                {
                    double lookLength = Math.Max(1, perspective.LookDirection.Length);
                    double fieldOfViewRadians = perspective.FieldOfView * Math.PI / 180.0;
                    double viewHeight = 2 * lookLength * Math.Tan(fieldOfViewRadians / 2);
                    double aspectRatio = viewPort1.ActualHeight > 0
                        ? Math.Max(1, viewPort1.ActualWidth / viewPort1.ActualHeight)
                        : 1;
                    panDistance = viewHeight * aspectRatio * 0.08;
                }
                else if (camera is OrthographicCamera orthographic)
                {
                    // Orthographic cameras pan 8% of their Width, with at least 1 unit.
                    panDistance = Math.Max(1, orthographic.Width) * 0.08;
                }
                else
                {
                    panDistance = Math.Max(1, camera.LookDirection.Length) * 0.08;
                }

                // The camera moves opposite to pipeScreenDirection, so the scene appears to move
                // in that direction.
                Vector3D offset = pan * (-pipeScreenDirection * panDistance);
                camera.Position += offset;
                SchedulePipeDistanceScalePositionUpdate();
                SchedulePipeBackShadowOverlayUpdate();
                SchedulePipeClockReferencePositionUpdate();
                viewPort1.InvalidateVisual();
                return;
            }
        }

        #endregion
        #region Defect Severity legend
        /// <summary>
        /// Formats as #AARRGGBB hex. For example, opaque red becomes "#FFFF0000". ColorConverter
        /// parses this form back in TryDeserializeColor.
        /// </summary>
        private static string SerializeColor(System.Windows.Media.Color color)
        {
            return $"#{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        /// <summary>
        /// Parses a saved color string with WPF's ColorConverter, which accepts hex and named
        /// colors. On empty or unparsable input it returns false and leaves color Transparent.
        /// Conversion exceptions are swallowed so the caller can use the default palette.
        /// </summary>
        private static bool TryDeserializeColor(string value, out System.Windows.Media.Color color)
        {
            color = Colors.Transparent;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            try
            {
                object converted = ColorConverter.ConvertFromString(value);
                if (converted is System.Windows.Media.Color parsedColor)
                {
                    color = parsedColor;
                    return true;
                }
            }
            catch
            {
                // Fall back to the default palette.
            }

            return false;
        }

        /// <summary>
        /// FromRgb makes the default palette color fully opaque.
        /// </summary>
        private static System.Windows.Media.Color GetDefaultDefectScoreColor(int score)
        {
            DefectScorePaletteDefaults.GetRgb(score, out byte r, out byte g, out byte b);
            return System.Windows.Media.Color.FromRgb(r, g, b);
        }

        /// <summary>
        /// Stores the six legend colors (scores 0–5) as hex strings on AssetRegInfo and saves it.
        /// It needs brushes for keys 0–5 to exist. The file is the project key plus ".ATD", or an
        /// empty path when there is no project key. Returns false when there is no AssetRegInfo.
        /// </summary>
        private bool SaveDefectLegendColors()
        {
            AssetService service = AssetService.GetInstance();
            AssetRegInfo assetRegInfo = service?.AssetRegInfo;
            if (assetRegInfo == null)
            {
                return false;
            }

            assetRegInfo.HoloViewDefectScoreColors = Enumerable.Range(0, 6)
                .Select(index => SerializeColor(m_pDefectScoreBrushes[index].Color))
                .ToList();

            string projectPath = ProjectService.GetInstance()?.GetProjectKey();
            return string.IsNullOrWhiteSpace(projectPath)
                ? service.SaveAssetRegInfo(string.Empty)
                : service.SaveAssetRegInfo(projectPath + ".ATD");
        }

        /// <summary>
        /// Returns the stored HoloViewOptions instance itself, normalized in place, and creates and
        /// stores defaults when none exist. Without AssetRegInfo it returns unsaved defaults.
        /// </summary>
        private HoloViewOptions GetHoloViewOptions()
        {
            AssetRegInfo info = AssetService.GetInstance()?.AssetRegInfo;
            if (info == null)
            {
                return new HoloViewOptions();
            }

            if (info.HoloViewOptions == null)
            {
                info.HoloViewOptions = new HoloViewOptions();
            }

            info.HoloViewOptions.Normalize();
            return info.HoloViewOptions;
        }

        /// <summary>
        /// Saves options built from the working copy and current controls, using the same
        /// project-key ".ATD" path rule as SaveDefectLegendColors.
        /// </summary>
        private bool SaveHoloViewOptions()
        {
            AssetService service = AssetService.GetInstance();
            AssetRegInfo assetRegInfo = service?.AssetRegInfo;
            if (assetRegInfo == null)
            {
                return false;
            }

            assetRegInfo.HoloViewOptions = GetHoloViewOptionsFromControls();
            string projectPath = ProjectService.GetInstance()?.GetProjectKey();
            return string.IsNullOrWhiteSpace(projectPath)
                ? service.SaveAssetRegInfo(string.Empty)
                : service.SaveAssetRegInfo(projectPath + ".ATD");
        }

        private HoloViewOptions GetHoloViewOptionsFromControls()
        {
            HoloViewOptions options = CopyHoloViewOptions(_holoViewOptions);
            // Legend visibility comes from the panel rather than the working copy. A null panel
            // counts as hidden.
            options.ShowDefectScoreLegend = DefectScoreLegendPanel?.Visibility == Visibility.Visible;
            options.Normalize();
            return options;
        }

        /// <summary>
        /// Makes a detached copy: DraftRehabMethods is copied into a new list, and a null list
        /// becomes empty. A null source yields defaults. A property not copied here is lost
        /// whenever options pass through this method.
        /// </summary>
        private static HoloViewOptions CopyHoloViewOptions(HoloViewOptions pOptions)
        {
            HoloViewOptions options = new CyneTra.Core.Info.HoloViewOptions();
            if (pOptions == null)
            {
                return options;
            }

            options.ShowDefectLabel = pOptions.ShowDefectLabel;
            options.ShowDraftRehabLabel = pOptions.ShowDraftRehabLabel;
            options.ShowDefectScoreLegend = pOptions.ShowDefectScoreLegend;
            options.DraftRehabDisplayMode = pOptions.DraftRehabDisplayMode;
            options.ShowStructuralDefects = pOptions.ShowStructuralDefects;
            options.ShowOMDefects = pOptions.ShowOMDefects;
            options.ShowConstructionDefects = pOptions.ShowConstructionDefects;
            options.ShowMiscellaneousDefects = pOptions.ShowMiscellaneousDefects;
            options.MinDefectScore = pOptions.MinDefectScore;
            options.MaxDefectScore = pOptions.MaxDefectScore;
            options.FilterDraftRehabMethods = pOptions.FilterDraftRehabMethods;
            options.DraftRehabMethods = pOptions.DraftRehabMethods?.ToList() ?? new List<string>();
            options.Normalize();
            return options;
        }

        private void ApplySavedHoloViewOptions()
        {
            ApplyHoloViewOptions(GetHoloViewOptions());
        }

        /// <summary>
        /// Normalizes the given options in place, then keeps a private copy as the working options
        /// and updates the legend panel and the score range from it. _loadingHoloViewOptions is
        /// true only while this runs and is reset in finally, even if an update throws.
        /// </summary>
        private void ApplyHoloViewOptions(HoloViewOptions pOptions)
        {
            if (pOptions == null)
            {
                return;
            }

            pOptions.Normalize();
            _loadingHoloViewOptions = true;
            try
            {
                _holoViewOptions = CopyHoloViewOptions(pOptions);
                DefectScoreLegendPanel.Visibility = pOptions.ShowDefectScoreLegend ? Visibility.Visible : Visibility.Collapsed;
                UpdateScoreFilterFromControls();
            }
            finally
            {
                _loadingHoloViewOptions = false;
            }
        }
        /// <summary>
        /// Builds a frozen brush for each score from 0 up to the palette count. A saved color at
        /// the same index is used when it parses; otherwise the default is used. A shorter saved
        /// list leaves the remaining scores on defaults. The legend buttons are refreshed
        /// afterwards.
        /// </summary>
        private void InitializeDefectLegendColors()
        {
            List<string> savedColors = AssetService.GetInstance().AssetRegInfo?.HoloViewDefectScoreColors;
            for (int score = 0; score < DefectScorePaletteDefaults.Count; score++)
            {
                System.Windows.Media.Color color = GetDefaultDefectScoreColor(score);
                if (savedColors != null && score < savedColors.Count && TryDeserializeColor(savedColors[score], out System.Windows.Media.Color parsedColor))
                {
                    color = parsedColor;
                }

                m_pDefectScoreBrushes[score] = CreateFrozenBrush(color);
            }

            _defectLegendColorsInitialized = true;
            UpdateDefectLegendButtons();
        }

        private void EnsureDefectLegendColorsInitialized()
        {
            // Rebuilds when colors were never loaded or the brush map holds fewer entries than the
            // palette.
            if (_defectLegendColorsInitialized && m_pDefectScoreBrushes.Count >= DefectScorePaletteDefaults.Count)
            {
                return;
            }

            InitializeDefectLegendColors();
        }

        private void UpdatePipeSpinAngleLabel()
        {
            if (txtPipeSpinAngle == null)
            {
                return;
            }
            // C#'s % keeps the sign, so negative angles need +360. For example, −30 gives 330 and
            // 725 gives 5. The "0.#" format shows at most one decimal.
            double normalized = _pipeSpinAngle % 360;
            if (normalized < 0) normalized += 360;
            txtPipeSpinAngle.Text = $"Rotation: {normalized:0.#}°";
        }
        #endregion
        #region video code
        private void SetNoVideoOverlayVisibility(bool isVisible)
        {
            // The overlay and the video view are shown in turn, never together. Attachment is
            // refreshed afterwards because overlay visibility is one of its conditions.
            NoVideoOverlay.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;

            // VideoView may still contain the previously attached media player.
            // Never cover it while the overlay is hidden, or normal playback appears blank.
            if (myVideoView != null)
            {
                myVideoView.Visibility = isVisible ? Visibility.Collapsed : Visibility.Visible;
            }

            RefreshVideoViewAttachment();
        }


        /// <summary>
        /// Attaches/detaches the same MediaPlayer instance used by the timeline/load path.
        /// </summary>
        private void SetVideoViewAttached(bool isAttached)
        {
            // Only the request is stored. RefreshVideoViewAttachment attaches when every other
            // readiness condition also holds, and later refreshes re-evaluate it.
            _videoAttachmentRequested = isAttached;
            RefreshVideoViewAttachment();
        }

        /// <summary>
        /// Attaches _mediaPlayer to the VideoView only when attachment was requested, LibVLC is
        /// available, the player exists, the video tab is selected, and the view is loaded, visible
        /// and not covered by the overlay. Otherwise it detaches. Assignments happen only when the
        /// state changes, so repeated calls are harmless.
        /// </summary>
        private void RefreshVideoViewAttachment()
        {
            if (myVideoView == null)
            {
                return;
            }

            // IsVisible also reflects ancestors and layout, while Visibility is the view's own
            // setting. Both are checked.
            bool shouldBeAttached = _videoAttachmentRequested &&
                _libVlcAvailable &&
                _mediaPlayer != null &&
                IsVideoTabSelected() &&
                myVideoView.IsLoaded &&
                myVideoView.IsVisible &&
                myVideoView.Visibility == Visibility.Visible &&
                NoVideoOverlay.Visibility != Visibility.Visible;

            if (!shouldBeAttached)
            {
                // Detach if the video overlay is shown or if the view is not ready yet.
                if (myVideoView.MediaPlayer != null)
                {
                    myVideoView.MediaPlayer = null;
                }
            }
            else
            {
                // Attach only once, to the same MediaPlayer used by Play().
                if (!ReferenceEquals(myVideoView.MediaPlayer, _mediaPlayer))
                {
                    myVideoView.MediaPlayer = _mediaPlayer;
                }
            }
        }

        /// <summary>
        /// Verifies the renderer is attached before starting playback.
        /// LibVLC can succeed with state Playing while showing no frame if this attachment is stale.
        /// </summary>
        private bool IsVideoViewAttachedForPlayback()
        {
            // Re-evaluating first lets a stale or missing attachment be corrected before the
            // reference check.
            RefreshVideoViewAttachment();
            return myVideoView != null && ReferenceEquals(myVideoView.MediaPlayer, _mediaPlayer);
        }

        /// <summary>
        /// Plays only when the player exists and is attached to the view, and returns Play()'s own
        /// result. If Play throws, the error is logged under context, the attachment request is
        /// cleared, and the overlay shows an "unavailable" message.
        /// </summary>
        private bool TryPlayAttachedVideo(string context)
        {
            if (_mediaPlayer == null || !IsVideoViewAttachedForPlayback())
            {
                return false;
            }

            try
            {
                return _mediaPlayer.Play();
            }
            catch (Exception ex)
            {
                LogHoloViewIssue(context, ex);
                SetVideoViewAttached(false);
                NoVideoMessage.Text = "Video playback unavailable";
                SetNoVideoOverlayVisibility(true);
                return false;
            }
        }

        /// <summary>
        /// Gives the inspection's own video folder only when UseInspectionVideoPath is on, which is
        /// the default when there is no AssetRegInfo. Otherwise, or when the path is null, it gives
        /// an empty string.
        /// </summary>
        private string GetInspectionVideoLocation(Inspection inspection)
        {
            if (inspection == null)
            {
                return string.Empty;
            }

            bool useInspectionPaths = AssetService.GetInstance().AssetRegInfo?.UseInspectionVideoPath ?? true;
            return useInspectionPaths ? inspection.VideoLocation ?? string.Empty : string.Empty;
        }

        private string GetInspectionVideoLocation(ManholeInspection inspection)
        {
            if (inspection == null)
            {
                return string.Empty;
            }

            bool useInspectionPaths = AssetService.GetInstance().AssetRegInfo?.UseInspectionVideoPath ?? true;
            return useInspectionPaths ? inspection.VideoLocation ?? string.Empty : string.Empty;
        }

        /// <summary>
        /// Writes the chosen video folder and name to the stored inspection record and to the
        /// in-memory current inspection. The pipe inspection takes precedence over the manhole one.
        /// UseInspectionVideoPath is set on AssetRegInfo before the lookup, so it stays changed
        /// even when this returns false.
        /// </summary>
        private bool SaveCurrentInspectionVideoSettings(
            string videoLocation,
            string videoName,
            bool useInspectionVideoPath)
        {
            AssetService service = AssetService.GetInstance();
            AssetRegInfo assetRegInfo = service.AssetRegInfo;
            if (assetRegInfo == null)
            {
                return false;
            }

            assetRegInfo.UseInspectionVideoPath = useInspectionVideoPath;
            if (m_pInspection != null)
            {
                PipeInspectionInfo pipeInspectionInfo = ResolveVideoPipeInspectionInfo(service);
                Inspection inspection = pipeInspectionInfo?.Inspections?.FirstOrDefault(item => item.InspectionID == m_pInspection.InspectionID);
                if (inspection == null || pipeInspectionInfo == null)
                {
                    return false;
                }

                inspection.VideoLocation = videoLocation ?? string.Empty;
                inspection.VideoName = videoName ?? string.Empty;
                m_pInspection.VideoLocation = inspection.VideoLocation;
                m_pInspection.VideoName = inspection.VideoName;
                // && short-circuits: AssetRegInfo is saved only after the inspection database save
                // succeeds.
                return service.SavePipeInspectionInfoToDB(pipeInspectionInfo) && service.SaveAssetRegInfo(string.Empty);
            }

            if (m_pManholeInspection != null)
            {
                ManholeInspectionInfo manholeInspectionInfo = ResolveVideoManholeInspectionInfo(service);
                ManholeInspection manholeInspection = manholeInspectionInfo?.Inspections?.FirstOrDefault(item => item.InspectionID == m_pManholeInspection.InspectionID);
                if (manholeInspection == null || manholeInspectionInfo == null)
                {
                    return false;
                }

                manholeInspection.VideoLocation = videoLocation ?? string.Empty;
                manholeInspection.VideoName = videoName ?? string.Empty;
                m_pManholeInspection.VideoLocation = manholeInspection.VideoLocation;
                m_pManholeInspection.VideoName = manholeInspection.VideoName;
                return service.SaveManholeInspectionInfoToDB(manholeInspectionInfo) && service.SaveAssetRegInfo(string.Empty);
            }

            return false;
        }

        /// <summary>An inspection file matches when it holds the inspection shown in the view.</summary>
        private bool IsVideoPipeInspectionInfoMatch(PipeInspectionInfo info) =>
            info?.Inspections != null && m_pInspection != null && info.Inspections.Any(item => item.InspectionID == m_pInspection.InspectionID);

        /// <summary>
        /// Same rule for manhole inspection files.
        /// </summary>
        private bool IsVideoManholeInspectionInfoMatch(ManholeInspectionInfo info) =>
            info?.Inspections != null && m_pManholeInspection != null && info.Inspections.Any(item => item.InspectionID == m_pManholeInspection.InspectionID);

        /// <summary>The first visual of type T below parent, searched depth first.</summary>
        private static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match) return match;
                // A child's whole subtree is searched before its next sibling, so a deeper match
                // under an earlier child wins.
                T found = FindChild<T>(child);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Finds the pipe inspection file holding the shown inspection. It tries the file named by
        /// _currentPipeInspectionName, then the service's current file, then scans analysis files.
        /// A scan result is used only when exactly one file matches, so an ambiguous match gives
        /// null.
        /// </summary>
        private PipeInspectionInfo ResolveVideoPipeInspectionInfo(AssetService service)
        {
            if (!string.IsNullOrWhiteSpace(_currentPipeInspectionName))
            {
                PipeInspectionInfo loadedInfo = service.GetPipeInspectionInfo(_currentPipeInspectionName);
                if (IsVideoPipeInspectionInfoMatch(loadedInfo))
                {
                    return loadedInfo;
                }
            }

            PipeInspectionInfo currentInfo = service.GetPipeInspectionInfo();
            if (IsVideoPipeInspectionInfoMatch(currentInfo))
            {
                return currentInfo;
            }

            // Take(2) is enough to tell one match from several, and the lazy Select stops loading
            // files once two match.
            List<PipeInspectionInfo> uniqueCandidates = (service.GetAssetAnalysisFiles(8, AssetNameType.Inspection) ?? Array.Empty<string>())
                .Select(service.GetPipeInspectionInfo)
                .Where(IsVideoPipeInspectionInfoMatch)
                .Take(2)
                .ToList();

            return uniqueCandidates.Count == 1 ? uniqueCandidates[0] : null;
        }

        /// <summary>
        /// Manhole counterpart of the pipe resolver without the named-file step: it tries the
        /// current file, then a scan that must find exactly one match.
        /// </summary>
        private ManholeInspectionInfo ResolveVideoManholeInspectionInfo(AssetService service)
        {
            ManholeInspectionInfo currentInfo = service.GetManholeInspectionInfo();
            if (IsVideoManholeInspectionInfoMatch(currentInfo))
            {
                return currentInfo;
            }

            List<ManholeInspectionInfo> uniqueCandidates = (service.GetAssetAnalysisFiles(0, AssetNameType.Inspection) ?? Array.Empty<string>())
                .Select(service.GetManholeInspectionInfo)
                .Where(IsVideoManholeInspectionInfoMatch)
                .Take(2)
                .ToList();

            return uniqueCandidates.Count == 1 ? uniqueCandidates[0] : null;
        }

        /// <summary>
        /// Picks the video from the pipe inspection, then the manhole inspection, then the
        /// fault-view pipe. A later source is used only while the name is still empty, and the
        /// location is always taken from the same source as the name. Returns true only when a name
        /// was found.
        /// </summary>
        private bool TryGetCurrentInspectionVideoSource(out string videoLocation, out string videoName)
        {
            videoLocation = string.Empty;
            videoName = string.Empty;

            if (m_pInspection != null)
            {
                videoLocation = GetInspectionVideoLocation(m_pInspection);
                videoName = m_pInspection.VideoName;
            }

            if (string.IsNullOrEmpty(videoName) && m_pManholeInspection != null)
            {
                videoLocation = GetInspectionVideoLocation(m_pManholeInspection);
                videoName = m_pManholeInspection.VideoName;
            }

            if (string.IsNullOrEmpty(videoName) && m_pFaultViewPipe != null)
            {
                videoLocation = m_pFaultViewPipe.VideoLocation;
                videoName = m_pFaultViewPipe.VideoName;
            }

            return !string.IsNullOrEmpty(videoName);
        }

        private void RefreshCurrentInspectionMedia()
        {
            // The return value is ignored, so empty strings are passed on when no source exists.
            TryGetCurrentInspectionVideoSource(out string videoLocation, out string videoName);
            AssignInspectionVideo(videoName, videoLocation, bPlayVideo: false);
        }

        /// <summary>
        /// Restarts the current video from the beginning and plays it. Existing media is paused and
        /// disposed first, with failures ignored because AssignInspectionVideo tears down again.
        /// The timeline is reset without seeking. Playback flags are set to allow playing and to
        /// not pause on the first Playing state.
        /// </summary>
        private void ReplayCurrentInspectionMedia()
        {
            if (!TryGetCurrentInspectionVideoSource(out string videoLocation, out string videoName))
            {
                return;
            }

            try
            {
                ResetPlaybackVisualState();
                try { _mediaPlayer?.Pause(); } catch { }
                if (_mediaPlayer?.Media != null)
                {
                    _mediaPlayer.Media.Dispose();
                    _mediaPlayer.Media = null;
                }
            }
            catch
            {
                // AssignInspectionVideo will perform its normal guarded teardown.
            }

            _suppressTimelineSeek = true;
            try
            {
                // _suppressTimelineSeek stops this programmatic slider change from being treated
                // as a user seek, and finally clears it even if the set throws.
                timelineSlider.Value = 0;
            }
            finally
            {
                _suppressTimelineSeek = false;
            }

            _allowVideoPlayback = true;
            _pauseOnNextPlayingForPreview = false;
            _mediaReachedEnd = false;
            AssignInspectionVideo(videoName, videoLocation, bPlayVideo: true);
        }

        /// <summary>
        /// Stops playback without clearing VideoView.MediaPlayer.
        /// This keeps the renderer attachment stable and avoids nulling the VideoView while
        /// LibVLC may still be creating/replacing the video surface.
        /// </summary>
        private void ResetPlaybackVisualState(bool clearMapLocation = true)
        {
            // Clears the playback flags, stops the progress timer, optionally clears the map
            // marker, and repositions the distance scale now that the marker is hidden.
            _allowVideoPlayback = false;
            _pauseOnNextPlayingForPreview = false;
            _showPlaybackMarker = false;
            _mediaReachedEnd = false;
            timer.Stop();
            if (clearMapLocation)
            {
                CyneTra.AssetModule.AssetModule.ClearMapLocation();
            }
            SchedulePipeDistanceScalePositionUpdate();
        }

        /// <summary>
        /// Full teardown when switching assets (no video / different inspection): detach renderer and drop buffers.
        /// Use AssignInspectionVideo for same-asset media refresh so playback does not flash black.
        /// </summary>
        private void ClearCurrentInspectionMediaForSwitch()
        {
            ResetPlaybackVisualState();

            try
            {
                _mediaPlayer?.Pause();
            }
            catch
            {
                // Ignore if completed
            }

            try
            {
                if (_mediaPlayer != null && _mediaPlayer.Media != null)
                {
                    _mediaPlayer.Media.Dispose();
                    _mediaPlayer.Media = null;
                }
            }
            catch
            {
                // Ignore if already disposed
            }

            _suppressTimelineSeek = true;
            try
            {
                timelineSlider.Value = 0;
            }
            finally
            {
                _suppressTimelineSeek = false;
            }

            // The attachment stays requested, but the overlay shown next makes
            // RefreshVideoViewAttachment detach. Hiding the overlay later reattaches without a new
            // request.
            SetVideoViewAttached(true);
            SetNoVideoOverlayVisibility(true);
        }

        /// <summary>
        /// Opens the video-path dialog for the selected inspection, preferring the pipe inspection
        /// over the manhole one, and saves the result. Current media is refreshed without playing
        /// only after a successful save. The using block disposes the WinForms dialog.
        /// </summary>
        private void btnSetVideoPath_Click(object sender, RoutedEventArgs e)
        {
            if (m_pInspection == null && m_pManholeInspection == null)
            {
                ServiceModule.ShowMsg("No inspection is selected.", MessageCategory.Error);
                return;
            }

            string projectDefaultPath = AssetService.GetInstance().AssetRegInfo?.VideoLocation ?? string.Empty;
            string currentLocation = m_pInspection != null ? m_pInspection.VideoLocation : m_pManholeInspection?.VideoLocation;
            string currentName = m_pInspection != null ? m_pInspection.VideoName : m_pManholeInspection?.VideoName;
            bool useInspectionPath = AssetService.GetInstance().AssetRegInfo?.UseInspectionVideoPath ?? true;
            string inspectionIdentity = m_pInspection != null ? $"Inspection ID: {m_pInspection.InspectionID}" : m_pManholeInspection != null ? $"Inspection ID: {m_pManholeInspection.InspectionID}" : "Inspection";

            using (frmInspectionVideoPath frm = new frmInspectionVideoPath(projectDefaultPath, currentLocation, currentName, useInspectionPath, inspectionIdentity))
            {
                if (frm.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                if (!SaveCurrentInspectionVideoSettings(frm.InspectionVideoPath, frm.InspectionVideoName, frm.UseInspectionVideoPath))
                {
                    ServiceModule.ShowMsg("Could not save inspection video settings.", MessageCategory.Error);
                    return;
                }

                RefreshCurrentInspectionMedia();
            }
        }

        private void btnPlayVideo_Click(object sender, RoutedEventArgs e)
        {
            // The toolbar buttons reuse the mouse handlers, passing null sender and arguments.
            OnMouseDownPlayMedia(null, null);
        }

        private void btnPauseVideo_Click(object sender, RoutedEventArgs e)
        {
            OnMouseDownPauseMedia(null, null);
        }

        private void btnStopVideo_Click(object sender, RoutedEventArgs e)
        {
            OnMouseDownStopMedia(null, null);
        }

        private void btnReplayVideo_Click(object sender, RoutedEventArgs e)
        {
            ReplayCurrentInspectionMedia();
        }
        #endregion

        /// <summary>
        /// Assumes brushes for scores 0–5 exist and maps one to each legend button.
        /// </summary>
        private void UpdateDefectLegendButtons()
        {
            btnScore0.Background = m_pDefectScoreBrushes[0];
            btnScore1.Background = m_pDefectScoreBrushes[1];
            btnScore2.Background = m_pDefectScoreBrushes[2];
            btnScore3.Background = m_pDefectScoreBrushes[3];
            btnScore4.Background = m_pDefectScoreBrushes[4];
            btnScore5.Background = m_pDefectScoreBrushes[5];
        }

        /// <summary>
        /// Reads the selected ComboBoxItem's content as an integer. For example, content "3" gives
        /// 3. A non-numeric item or no selection gives defaultValue.
        /// </summary>
        private static int GetSelectedScoreFilterValue(System.Windows.Controls.ComboBox comboBox, int defaultValue)
        {
            if (comboBox?.SelectedItem is System.Windows.Controls.ComboBoxItem item && int.TryParse(item.Content?.ToString(), out int value))
            {
                return value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Takes the score range from the normalized working options, not from the combo boxes.
        /// </summary>
        private void UpdateScoreFilterFromControls()
        {
            _holoViewOptions.Normalize();
            _minScoreFilter = _holoViewOptions.MinDefectScore;
            _maxScoreFilter = _holoViewOptions.MaxDefectScore;
        }

        /// <summary>
        /// Only normalizes the working options in place; it does not read the given combo box or
        /// update _minScoreFilter and _maxScoreFilter.
        /// </summary>
        private void NormalizeScoreFilterSelection(System.Windows.Controls.ComboBox changedComboBox)
        {
            _holoViewOptions.Normalize();
        }

        /// <summary>
        /// Rounds the score to its 0–5 bucket and checks it against the inclusive range. Example:
        /// 2.5 becomes bucket 3, which is shown when the range is 3–5.
        /// </summary>
        private bool IsScoreVisible(double score)
        {
            int scoreBucket = GetDefectScoreBucket(score);
            return scoreBucket >= _minScoreFilter && scoreBucket <= _maxScoreFilter;
        }

        /// <summary>
        /// Unknown defect types are always shown. Null working options fall back to defaults.
        /// </summary>
        private bool IsDefectTypeVisible(DefectCodeType defectType)
        {
            HoloViewOptions options = _holoViewOptions ?? new HoloViewOptions();
            switch (defectType)
            {
                case DefectCodeType.Structural:
                    return options.ShowStructuralDefects;
                case DefectCodeType.OM:
                    return options.ShowOMDefects;
                case DefectCodeType.Construction:
                    return options.ShowConstructionDefects;
                case DefectCodeType.Miscellaneous:
                    return options.ShowMiscellaneousDefects;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Rounds half away from zero, then clamps to 0–5. For example, 2.5 gives 3, 4.4 gives 4,
        /// −0.6 rounds to −1 and clamps to 0, and 7 clamps to 5.
        /// </summary>
        private static int GetDefectScoreBucket(double score)
        {
            int rounded = (int)Math.Round(score, MidpointRounding.AwayFromZero);
            if (rounded < 0) return 0;
            if (rounded > 5) return 5;
            return rounded;
        }

        /// <summary>
        /// A score with no brush falls back to the score-0 brush.
        /// </summary>
        private SolidColorBrush GetDefectScoreBrush(int score)
        {
            return m_pDefectScoreBrushes.TryGetValue(score, out SolidColorBrush brush)
                ? brush
                : m_pDefectScoreBrushes[0];
        }

        /// <summary>
        /// Colors the defect tube with its score's brush. A null tube is ignored.
        /// </summary>
        private void ApplyPipeDefectDepthCue(TubeVisual3D defect, int defectScore, Point3D fallbackPoint)
        {
            if (defect == null)
            {
                return;
            }

            defect.Fill = GetDefectScoreBrush(defectScore);
        }

    }
}
