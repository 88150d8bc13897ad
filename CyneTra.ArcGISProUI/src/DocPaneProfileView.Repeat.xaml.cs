/*
 * Draws one sewer inspection as a HelixToolkit 3D scene, fills a list with its condition codes and
 * plays the inspection video through LibVLC. A pipe is laid along X from -5 to 5, and a manhole is
 * stacked down Z from 5 to -5 as frame, chimney, cone and wall. Both map a surveyed distance onto
 * that 10-unit span through m_rLength, and m_bDrawJunction records which layout was drawn last.
 * The timeline slider holds video time in milliseconds: player events write into it, and slider,
 * list and viewport interactions map its value back to the location indicator, camera and distance
 * label in proportion to its Maximum. Callers reach the view through Instance and then
 * DrawInspection or DrawManholeInspection with a HoloViewInfo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CyneTra.AssetModule;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using HelixToolkit.Wpf;
using LibVLCSharp.Shared;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Condition = CyneTra.Core.Survey.Condition;
using MediaPlayer = LibVLCSharp.Shared.MediaPlayer;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Interaction logic for DocPaneProfileView.xaml
    /// </summary>
    public partial class DocPaneProfileView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Signature of the callback stored in tick, which ticks_Tick runs on the dispatcher.
        /// </summary>
        public delegate void timerTick();

        /// <summary>
        /// Shared view returned by Instance; the first constructed view registers itself here and
        /// later ones leave it unchanged.
        /// </summary>
        private static DocPaneProfileView m_pInstance;
        /// <summary>
        /// LibVLC engine created once in the constructor and used to build every Media object the
        /// player loads.
        /// </summary>
        private LibVLC _libVLC;
        /// <summary>
        /// Single player bound to myVideoView; AssignInspectionVideo swaps its Media when a new
        /// inspection is drawn.
        /// </summary>
        private MediaPlayer _mediaPlayer;
        /// <summary>
        /// 200 ms dispatcher timer started by the Playing event and stopped on pause, stop, end of
        /// media and when the Video tab is left; its Tick goes to ticks_Tick.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Per-tick callback; ticks_Tick returns at once while it is null.
        /// </summary>
        private timerTick tick;
        
        /// <summary>
        /// Pipe defect code table keyed by code, loaded on the first pipe draw and then reused to
        /// fill list descriptions.
        /// </summary>
        private Dictionary<string, DefectCode> m_pPipeDefectCodeDict = null;
        /// <summary>
        /// Manhole defect code table, loaded on the first manhole draw and reused after that.
        /// </summary>
        private Dictionary<string, DefectCode> m_pManholeDefectCodeDict = null;

        /// <summary>
        /// Pipe inspection drawn last; the checkbox redraws, the distance label, viewport clicks
        /// and border double-clicks read it.
        /// </summary>
        private Inspection m_pInspection = null;
        /// <summary>
        /// Fault-view record drawn last; its Length and video fields take priority over the
        /// inspection's own values.
        /// </summary>
        private FaultViewPipe m_pFaultViewPipe = null;
        /// <summary>
        /// Real-world distance spread over the 10 scene units and over the slider's full range; it
        /// stays zero or negative when nothing could be scaled.
        /// </summary>
        private double m_rLength = 0;
        private double m_rLastTime = 0;

        /// <summary>
        /// Picks the " ft" or " m" suffix of the distance label; each pipe draw refreshes it from
        /// the asset registry when one exists.
        /// </summary>
        private bool m_bUSUnit = true;
        /// <summary>
        /// Manhole inspection drawn last, used by the checkbox handlers to redraw in junction mode.
        /// </summary>
        private ManholeInspection m_pManholeInspection = null;
        /// <summary>
        /// True after a manhole draw and false after a pipe draw; it selects the vertical or
        /// horizontal mapping throughout the class.
        /// </summary>
        private bool m_bDrawJunction = false;

        /// <summary>
        /// Second dispatcher timer, which StopTimer stops and detaches from ticks_Tick at the start
        /// of each pipe draw.
        /// </summary>
        private DispatcherTimer ticks = new DispatcherTimer();

        /// <summary>
        /// The first instance claims the static slot so Instance returns the view the pane created,
        /// not a new one.
        /// </summary>
        public DocPaneProfileView()
        {
            if (m_pInstance == null)
                m_pInstance = this;

            // Creates the markup elements, so it must run before myVideoView, NoVideoMessage and
            // the other named controls are used below.
            InitializeComponent();

            // Init the LibVLC library
            LibVLCSharp.Shared.Core.Initialize();
            // An empty option list gives LibVLC its default settings; Core.Initialize above loads
            // the native library and must come first.
            _libVLC = new LibVLC(Array.Empty<string>());

            _mediaPlayer = new MediaPlayer(_libVLC);
            // Binding the player to the view lets video frames render in the pane as soon as media
            // is played.
            myVideoView.MediaPlayer = _mediaPlayer;

            // Attach event handlers to the media player
            _mediaPlayer.LengthChanged += MediaPlayer_LengthChanged!;
            // LibVLC raises these events from its own threads, so each handler routes its work to
            // the Dispatcher before touching WPF controls.
            _mediaPlayer.PositionChanged += MediaPlayer_PositionChanged!;
            _mediaPlayer.EndReached += MediaPlayer_EndReached!;
            _mediaPlayer.Playing += MediaPlayer_Playing!;
            _mediaPlayer.Paused += MediaPlayer_Paused!;
            _mediaPlayer.Stopped += MediaPlayer_Stopped!;
            _mediaPlayer.TimeChanged += MediaPlayer_TimeChanged!;

            timer = new DispatcherTimer();
            // At 200 ms the timer fires about five times a second while playback runs.
            timer.Interval = TimeSpan.FromMilliseconds(200);
            // The playback timer shares ticks_Tick with the ticks timer.
            timer.Tick += ticks_Tick!;

            this.Unloaded += DocPaneProfileView_Unloaded!;

            // Stays hidden until AssignInspectionVideo fails to find a video.
            NoVideoMessage.Visibility = Visibility.Hidden;
        }

        private void DocPaneProfileView_Unloaded(object? sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Sets the slider range to the media length in milliseconds, the divisor later used by
        /// SeekToMediaPosition, ShowDistanceLabel and lstView_MouseDoubleClick.
        /// </summary>
        private void MediaPlayer_LengthChanged(object? sender, MediaPlayerLengthChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // A zero or unknown length leaves the previous Maximum in place.
                if (e.Length > 0)
                    timelineSlider.Maximum = e.Length;
            });
        }

        /// <summary>
        /// Converts the player's 0 to 1 position fraction into milliseconds so it matches the
        /// values written by MediaPlayer_TimeChanged.
        /// </summary>
        private void MediaPlayer_PositionChanged(object? sender, MediaPlayerPositionChangedEventArgs e)
        {
            try
            {
                // InvokeAsync queues the update and returns, so the LibVLC thread that raised the
                // event does not wait for the UI.
                Dispatcher.InvokeAsync(() =>
                {
                    // Ensure position is within valid range to avoid the LibVLC error
                    if (_mediaPlayer.Length > 0 && e.Position >= 0 && e.Position <= 1.0f)
                    {
                        // Example: position 0.25 with a 120000 ms length sets the slider to 30000.
                        timelineSlider.Value = e.Position * _mediaPlayer.Length;
                    }
                });
            }
            catch (Exception)
            {
                // Suppress any errors from position updates at boundaries
            }
        }

        /// <summary>
        /// Writes the player's current time, already in milliseconds, straight into the slider.
        /// </summary>
        private void MediaPlayer_TimeChanged(object? sender, MediaPlayerTimeChangedEventArgs e)
        {
            try
            {
                Dispatcher.InvokeAsync(() =>
                {
                    // The catch around this covers queuing the update; the lambda itself runs
                    // later on the UI thread.
                    timelineSlider.Value = e.Time;
                });
            }
            catch (Exception)
            {
                // Suppress any errors from time updates
            }
        }

        /// <summary>
        /// At end of media the timer stops and the slider goes back to 0, the start of the
        /// inspection.
        /// </summary>
        private void MediaPlayer_EndReached(object? sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                timer.Stop();
                // Resetting the value moves everything driven by the slider back to distance zero.
                timelineSlider.Value = 0;
            });
        }

        /// <summary>
        /// The timer runs only between a Playing event and the next pause, stop or end event.
        /// </summary>
        private void MediaPlayer_Playing(object? sender, EventArgs e)
        {
            Dispatcher.Invoke(() => timer.Start());
        }

        /// <summary>
        /// Paused and Stopped both halt the timer, so ticks do not continue over a frozen frame.
        /// </summary>
        private void MediaPlayer_Paused(object? sender, EventArgs e)
        {
            Dispatcher.Invoke(() => timer.Stop());
        }

        private void MediaPlayer_Stopped(object? sender, EventArgs e)
        {
            Dispatcher.Invoke(() => timer.Stop());
        }

        /// <summary>
        /// Returns the registered view, or builds a new one when none exists yet.
        /// </summary>
        public static DocPaneProfileView Instance
        {
            get
            {
                if (m_pInstance == null)
                    m_pInstance = new DocPaneProfileView();
                return m_pInstance;
            }
            set
            {
                // Setting null makes the next get construct a fresh view.
                m_pInstance = value;
            }
        }

        /// <summary>
        /// Returns false when the application service or its AppInfo is missing or any step throws;
        /// otherwise it hides the no-image message and returns true.
        /// </summary>
        public bool UpdateDocWin()
        {
            try
            {
                CyneTra.Application.AppService service = AppService.GetInstance();
                if (service == null)
                    return false;

                AppInfo appInfo = service.AppInfo;
                if (appInfo == null)
                    return false;
                
                // Only reached when both the service and AppInfo are present.
                NoImageMessage.Visibility = Visibility.Hidden;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Public pipe entry: unpacks HoloViewInfo and passes bRefreshMedia true, so the video is
        /// reassigned even when playback is not requested.
        /// </summary>
        public void DrawInspection(HoloViewInfo pHoloViewInfo)
        {
            DrawInspection(pHoloViewInfo.Inspection, pHoloViewInfo.FaultViewPipe, pHoloViewInfo.RefreshView, pHoloViewInfo.PlayVideo, pHoloViewInfo.Distance, pHoloViewInfo.PauseVideo, true);
            // The pane title gets the asset ID only when one is given.
            if (string.IsNullOrEmpty(pHoloViewInfo.AssetID))
                DocPaneProfileViewModel.SetTitle("HoloView");
            else
                DocPaneProfileViewModel.SetTitle("HoloView - Pipe - " + pHoloViewInfo.AssetID);
        }
        
        /// <summary>
        /// Public manhole entry with the same unpacking and media refresh as the pipe entry.
        /// </summary>
        public void DrawManholeInspection(HoloViewInfo pHoloViewInfo)
        {
            DrawManholeInspection(pHoloViewInfo.ManholeInspection, pHoloViewInfo.FaultViewPipe, pHoloViewInfo.RefreshView, pHoloViewInfo.PlayVideo, pHoloViewInfo.Distance, pHoloViewInfo.PauseVideo, true);
            if (string.IsNullOrEmpty(pHoloViewInfo.AssetID))
                DocPaneProfileViewModel.SetTitle("HoloView");
            else
                DocPaneProfileViewModel.SetTitle("HoloView - Manhole - " + pHoloViewInfo.AssetID);
        }
        
        /// <summary>
        /// Rebuilds the pipe scene, condition list and video. The checkbox handlers call it with
        /// the defaults, so they redraw scene and list but keep the loaded media because
        /// bRefreshMedia and bPlayVideo stay false.
        /// </summary>
        private void DrawInspection(Inspection pInspection, FaultViewPipe pFaultViewPipe, bool bRefreshView = true, bool bPlayVideo = false, double rDistance = 0, bool bPauseVideo = false, bool bRefreshMedia = false)
        {
            // Stop the timer
            StopTimer();

            // With bRefreshView false the scene is left as is and only the distance and pause
            // steps at the end run.
            if (bRefreshView)
            {
                // Clears the shown image and switches every mode-dependent handler to the
                // horizontal pipe mapping.
                ddmImage.Source = null;
                m_bDrawJunction = false;
                m_pInspection = pInspection;
                m_pFaultViewPipe = pFaultViewPipe;

                // With neither record the method returns before the scene is cleared, so the
                // previous 3D drawing stays on screen.
                if (m_pInspection == null && m_pFaultViewPipe == null)
                    return;

                // The table is fetched once and kept for later draws.
                if (m_pPipeDefectCodeDict == null)
                    m_pPipeDefectCodeDict = AssetService.GetInstance().GetDefectCodeDictionary(8);
                
                var assetInfo = AssetService.GetInstance().AssetRegInfo;
                // Without a registry the unit from the last draw is kept.
                if (assetInfo != null)
                    m_bUSUnit = (assetInfo.DefaultAssetUnitType == AssetUnitType.eUS);

                // Number of points along the main tube path produced by CreatePath.
                int nPipeSegment = 180;
                // Scene length in units: the pipe runs from -5 to 5, and distances map into this
                // range.
                int nConditionSegment = 10;
                double rPipeDiameter = 1;

                // Removes all visuals from the previous draw before the new pipe is built.
                sortingVisual1.Children.Clear();

                //Initialize the pipe
                mainPipe = new TubeVisual3D();
                // The main tube runs from (-5,0,0) toward (5,0,0); the integer division of 10 by 2
                // gives exactly 5.
                mainPipe.Path = CreatePath(nPipeSegment,
                    new Point3D(-nConditionSegment / 2, 0, 0),
                    new Point3D(nConditionSegment / 2, 0, 0));
                // Semi-transparent brown, with extra Opacity on top of the alpha channel, keeps
                // the defect visuals inside the pipe visible.
                dynamic conBrush = new SolidColorBrush(Color.FromArgb(0x50, 0xA5, 0x2A, 0x2A));
                conBrush.Opacity = 0.5;
                mainPipe.Fill = conBrush;
                mainPipe.Diameter = rPipeDiameter;
                sortingVisual1.Children.Add(mainPipe);

                //Initialize location indicator
                locIndicator = new TruncatedConeVisual3D();
                var locBrush = new SolidColorBrush(Color.FromArgb(0x50, 0xFF, 0xFF, 0x00));
                // The indicator starts at x = -3, one unit above the axis; SeekToMediaPosition
                // moves its Origin as the slider changes.
                locIndicator.Origin = new Point3D(-nConditionSegment / 2 + 2, 0, 1);
                // The normal points almost straight down, so the cone tip faces the pipe.
                locIndicator.Normal = new Vector3D(-nConditionSegment / 2 + 2, 0, -1000);
                locIndicator.Height = 0.3;
                locIndicator.BaseRadius = 0.2;
                locIndicator.Fill = locBrush;
                sortingVisual1.Children.Add(locIndicator);

                // Reset camera position to view the pipe from the front at a fixed distance
                PositionCamara();
                        
                // The fault-view length wins; the inspection's surveyed length is the fallback.
                m_rLength = 0;
                if (m_pFaultViewPipe != null)
                {
                    m_rLength = m_pFaultViewPipe.Length;
                }

                if (m_rLength <= 0 && m_pInspection != null)
                    m_rLength = m_pInspection.Length_Surveyed;

                // With no usable length the method stops here: the bare pipe and indicator are
                // shown, the list keeps its old rows and no video is assigned.
                if (m_rLength <= 0)
                    return;

                // Each defect category has a pair of brushes: the opaque named colour marks point
                // defects and the semi-transparent ARGB colour marks continuous spans.
                SolidColorBrush pipeBrush = new SolidColorBrush(Colors.Orange);
                SolidColorBrush pipeFbrush = new SolidColorBrush(Color.FromArgb(0xC8, 0xFF, 0x00, 0x00)); //red
                SolidColorBrush pipeObrush = new SolidColorBrush(Colors.Turquoise);
                SolidColorBrush pipeAbrush = new SolidColorBrush(Color.FromArgb(0xC8, 0x30, 0xd5, 0xc8)); //aqua                
                SolidColorBrush pipeCbrush = new SolidColorBrush(Colors.MediumSpringGreen);
                SolidColorBrush pipeQbrush = new SolidColorBrush(Color.FromArgb(0xC8, 0x00, 0xFF, 0x00)); //lime
                SolidColorBrush pipeBbrush = new SolidColorBrush(Colors.Gray);
                SolidColorBrush pipeVbrush = new SolidColorBrush(Color.FromArgb(0xC8, 0x80, 0x80, 0x80)); //gray

                // The list is rebuilt in step with the drawn conditions.
                lstView.Items.Clear();

                if (m_pInspection != null)
                {
                    // Set per condition below; it chooses the continuous brush of the category's
                    // pair.
                    bool bContinuous = false;
                    foreach (Condition p in m_pInspection.Conditions)
                    {
                        if (string.IsNullOrEmpty(p.PACP_Code))
                            continue;
                        // Codes equal to AMH in any letter case are left out of both the scene and
                        // the list.
                        if (p.PACP_Code.ToUpper() == "AMH")
                            continue;
                        
                        var eCode = Condition.GetPACPDefectType(p.PACP_Code);
                        // Asset-inspected entries have no drawing and are skipped.
                        if (eCode == DefectCodeType.eAssetInspected)
                            continue;

                        // Each unchecked category box drops its conditions from both the scene and
                        // the list.
                        if (!chkStructural.IsChecked.Value && eCode == DefectCodeType.eStructuralDefect)
                            continue;

                        if (!chkOnM.IsChecked.Value && eCode == DefectCodeType.eOandM)
                            continue;

                        if (!chkConstruction.IsChecked.Value && eCode == DefectCodeType.eConstructionFeature)
                            continue;

                        if (!chkMiscellaneous.IsChecked.Value && eCode == DefectCodeType.eMiscellaneous)
                            continue;

                        var newPipe = new TubeVisual3D();
                        bContinuous = false;
                        // Maps a distance onto X in -5 to 5. Example: distance 30 of a 120 length
                        // gives 30 * 10 / 120 - 5 = -2.5.
                        double dist = p.Distance * nConditionSegment / m_rLength - nConditionSegment / 2;
                        
                        var isConnection = Condition.IsConnection(p.PACP_Code);
                        // Connections become a short radial tube at the from-clock angle, from
                        // radius 0.4 out to 1. At clock 12 the angle is 2π and the tube rises from
                        // (dist,0,0.4) to (dist,0,1); at clock 3 it runs from (dist,-0.4,0) to
                        // (dist,-1,0).
                        if (isConnection)
                        {
                            //position of the connection pipe, Clock is from 1 to 12
                            var ang = 2 * Math.PI * p.GetFromClock() / 12;

                            //Offset the coordinates for lateral pipeline
                            double rLateralEnd = 1;

                            // Fifty path points give the short lateral tube a smooth shape.
                            newPipe.Path = CreatePath(50,
                                new Point3D(dist, -(rPipeDiameter * 2 / 5) * Math.Sin(ang), rPipeDiameter * 2 / 5 * Math.Cos(ang)),
                                new Point3D(dist, -rLateralEnd * Math.Sin(ang), rLateralEnd * Math.Cos(ang)));

                            // Connections get a fixed 0.3 diameter and, further down, no text
                            // label.
                            newPipe.Diameter = 0.3;
                        }
                        else if (!string.IsNullOrEmpty(p.Continuous) && p.Continuous.Substring(0, 1).ToUpper() == "S")
                        {
                            //visual pipe
                            string sFinish = p.Continuous.ToUpper().Replace('S', 'F');
                            // The finish marker is the start marker with every S turned into F,
                            // compared without case, so "S01" pairs with "F01"; an unpaired start
                            // is dropped from both the scene and the list.
                            var fObj = m_pInspection.Conditions.FirstOrDefault(s => !string.IsNullOrEmpty(s.Continuous) && s.Continuous.ToUpper() == sFinish);
                            if (fObj == null)
                                continue;

                            dynamic d = fObj.Distance;
                            // The finish distance uses the same mapping as dist, giving the other
                            // end of the span on X.
                            double fDist = d * nConditionSegment / m_rLength - nConditionSegment / 2;//-5~0

                            newPipe.Path = CreatePath(50,
                                new Point3D(dist, 0, 0),
                                new Point3D(fDist, 0, 0));
                            // At 0.9 of the pipe diameter the span tube sits just inside the main
                            // pipe.
                            newPipe.Diameter = rPipeDiameter * 0.9;
                            bContinuous = true;
                        }
                        else
                        {
                            //mark pipe
                            if (!string.IsNullOrEmpty(p.Continuous) && p.Continuous.Substring(0, 1).ToUpper() == "F")//Skip finish continuous defect code.
                                continue;

                            // Finish markers were skipped above because their start marker already
                            // drew the span; point defects become a thin arc at dist from the
                            // from-clock to the to-clock position.
                            newPipe.Path = CreatePath(dist, p);
                            // A 0.05 diameter keeps the arc a thin line on the pipe wall.
                            newPipe.Diameter = 0.05;
                        }

                        // The category picks the colour; the continuous flag picks the span or
                        // point brush of the pair.
                        switch (eCode)
                        {
                            case DefectCodeType.eStructuralDefect:
                                newPipe.Fill = bContinuous ? pipeFbrush : pipeBrush;
                                break;
                            case DefectCodeType.eOandM:
                                newPipe.Fill = bContinuous ? pipeAbrush : pipeObrush;
                                break;
                            case DefectCodeType.eConstructionFeature:
                                newPipe.Fill = bContinuous ? pipeQbrush : pipeCbrush;
                                break;
                            case DefectCodeType.eMiscellaneous:
                                newPipe.Fill = bContinuous ? pipeVbrush : pipeBbrush;
                                break;
                            // Any other category skips the tube, its label and its list row.
                            default:
                                continue;
                        }

                        sortingVisual1.Children.Add(newPipe);
                        
                        // Labels are added only while the label box is checked, and never for
                        // connections.
                        if (chkDefectLabel.IsChecked.Value && !isConnection)
                        {
                            var text = new BillboardTextVisual3D
                            {
                                Text = p.PACP_Code,
                                Foreground = Brushes.Black,
                                FontSize = 10,                         
                            };

                            var x = p.Distance * nConditionSegment / m_rLength - nConditionSegment / 2;
                            // The label sits 0.1 beyond the pipe radius, here 0.6 on Y, at the
                            // same X as the defect.
                            var h = rPipeDiameter / 2 + 0.1;
                            var pt3 = new Point3D(x, h, 0);
                            text.Position = pt3;

                            sortingVisual1.Children.Add(text);
                        }

                        // Each drawn condition gets a list row with distance, code and image
                        // fields; the description is looked up by Code, not by PACP_Code.
                        CondtionDescription d1 = new CondtionDescription();
                        d1.Distance = p.Distance;
                        d1.Code = p.Code;
                        d1.Image = p.Image;
                        d1.Image_Loc = p.Image_Loc;
                        // A missing table, empty code or unknown code leaves the description
                        // unset.
                        if (m_pPipeDefectCodeDict != null)
                        {
                            if (!string.IsNullOrEmpty(d1.Code))
                            {
                                if (m_pPipeDefectCodeDict.ContainsKey(d1.Code))
                                {
                                    d1.Description = m_pPipeDefectCodeDict[d1.Code].Description;
                                }
                            }
                        }

                        lstView.Items.Add(d1);
                    }
                }

                SolidColorBrush indiBrush = new SolidColorBrush(Colors.Red);
                string sVideoLocation = "";
                string sVideoName = "";
                // The fault-view record supplies the video name, and its folder falls back to the
                // registry's video folder.
                if (m_pFaultViewPipe != null)
                {
                    sVideoLocation = m_pFaultViewPipe.VideoLocation;
                    if (string.IsNullOrEmpty(sVideoLocation))
                    {
                        // The null-conditional leaves the folder null when no registry is loaded.
                        sVideoLocation = AssetService.GetInstance().AssetRegInfo?.VideoLocation;
                    }
                    sVideoName = m_pFaultViewPipe.VideoName;
                }

                string sDefaultVideoLocation = AssetService.GetInstance().AssetRegInfo?.VideoLocation;                
                // When the fault view gave no name, both name and folder come from the inspection,
                // replacing any folder chosen above.
                if (string.IsNullOrEmpty(sVideoName) && m_pInspection != null)
                {
                    sVideoLocation = m_pInspection.VideoLocation;
                    sVideoName = m_pInspection.VideoName;
                }


                // Media is reassigned only for play or refresh requests, so a checkbox redraw
                // leaves the current video and its position alone.
                if (bPlayVideo || bRefreshMedia)
                    AssignInspectionVideo(sVideoName, sVideoLocation);
            }

            if (rDistance > 0)
            {
                AdvanceVideo(rDistance);
            }

            // A play request needs nothing more here; only a pause request acts.
            if (bPlayVideo)
            {
            }
            else if (bPauseVideo)
            {
                // Null sender and args are passed because the handler does not read them.
                OnMouseDownPauseMedia(null,null);//pause at first frame
            }
        }

        /// <summary>
        /// Resolves the video and loads it into the player, or clears the player and shows
        /// NoVideoMessage when there is no name or no file. Callers here pass only name and folder,
        /// so bPlayVideo stays false and the media is loaded without starting.
        /// </summary>
        private void AssignInspectionVideo(string sVideoName, string sVideoLocation, bool bPlayVideo = false)
        {
            // An empty name goes straight to the clearing branch.
            if (!string.IsNullOrEmpty(sVideoName))
            {
                // GetUri tries the name as given, then the supplied folder, then the registry
                // video folder.
                var fileUri = GetUri(sVideoLocation, sVideoName, true);
                if (fileUri != null)
                {

                    // Stopping first returns the player to the start before its media changes.
                    OnMouseDownStopMedia(null,null);//refresh video to the first frame
                    // The old media is disposed and detached only when its MRL differs from the
                    // new URI.
                    if (_mediaPlayer.Media != null && _mediaPlayer.Media.Mrl != fileUri.ToString())
                    {
                        _mediaPlayer.Media.Dispose();
                        _mediaPlayer.Media = null;
                    }

                    // A new Media is built from the resolved URI on every successful lookup.
                    var media = new Media(_libVLC, fileUri);
                    // Play(media) loads and starts at once; assigning Media only loads it.
                    if (bPlayVideo)
                        _mediaPlayer.Play(media);
                    else
                        _mediaPlayer.Media = media;

                    // A found video hides the missing-video notice.
                    NoVideoMessage.Visibility = Visibility.Hidden;
                }
                else
                {
                    // An unresolved file stops playback, disposes the loaded media and shows the
                    // notice, so no stale video stays on screen.
                    OnMouseDownStopMedia(null, null);
                    if (_mediaPlayer.Media != null)
                    {
                        _mediaPlayer.Media.Dispose();
                        _mediaPlayer.Media = null;
                    }
                    
                    NoVideoMessage.Visibility = Visibility.Visible;
                }
            }
            else
            {
                OnMouseDownStopMedia(null, null);
                if (_mediaPlayer.Media != null)
                {
                    _mediaPlayer.Media.Dispose();
                    _mediaPlayer.Media = null;
                }

                NoVideoMessage.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Builds a flat text label in white on semi-transparent black, with +Y as the text's up
        /// direction and a default height of 0.5.
        /// </summary>
        private TextVisual3D CreateManholeTextLabel(string text, Point3D position, double height = 0.5)
        {
            var textLabel = new TextVisual3D
            {
                Text = text,
                Position = position,
                Height = height,
                Foreground = new SolidColorBrush(Colors.White),
                Background = new SolidColorBrush(Color.FromArgb(0xC8, 0x00, 0x00, 0x00)),
                UpDirection = new Vector3D(0, 1, 0)
            };

            return textLabel;
        }

        /// <summary>
        /// Rebuilds the manhole as a vertical stack on Z, from the cover at z = 5 down to the
        /// bottom at -5, then draws its conditions on the same axis. Diameters and depths are
        /// scaled by 10 / m_rLength so all sections share one scale.
        /// </summary>
        private void DrawManholeInspection(ManholeInspection pInspection, FaultViewPipe pFaultViewPipe, bool bRefreshView = true, bool bPlayVideo = false, double rDistance = 0, bool bPauseVideo = false, bool bRefreshMedia = false)
        {
            // With bRefreshView false only the distance and pause steps at the end run.
            if (bRefreshView)
            {
                // Switches camera, slider mapping and viewport clicks to the vertical layout.
                m_bDrawJunction = true;
                m_pManholeInspection = pInspection;
                m_pFaultViewPipe = pFaultViewPipe;

                // With neither record the method returns before the scene is cleared.
                if (m_pManholeInspection == null && m_pFaultViewPipe == null)
                    return;

                // Loaded once and reused by later manhole draws.
                if (m_pManholeDefectCodeDict == null)
                    m_pManholeDefectCodeDict = AssetService.GetInstance().GetDefectCodeDictionary(0);

                int nPipeSegment = 180;
                int nConditionSegment = 10;
                // Cleared before the length check, so a missing length leaves an empty scene.
                sortingVisual1.Children.Clear();

                m_rLength = 0;
                if (m_pFaultViewPipe != null)
                {
                    m_rLength = m_pFaultViewPipe.Length;
                }

                // The fault-view length wins; Grade_to_Invert is the fallback depth.
                if (m_rLength <= 0 && m_pManholeInspection != null)
                    m_rLength = m_pManholeInspection.Grade_to_Invert;

                // A zero or negative depth stops the draw with the scene empty and no video
                // assigned.
                if (m_rLength <= 0)
                    return;

                // Initial sizing of the junction
                double rWallDiameter = 4;
                // Defaults for a manhole without inspection data: 4 wall and 2 cover diameter,
                // frame 0.1, chimney 10 % and cone 20 % of the depth.
                double rConeTopDiameter = 2;
                double rFrameDepth = 0.1;
                double rChimneyDepth = m_rLength * 0.1;
                double rConeDepth = m_rLength * 0.2;
                if (m_pManholeInspection != null)
                {
                    // Diameters are replaced only by positive inspection values, each divided by
                    // 12.
                    if (m_pManholeInspection.Wall_Diam > 0)
                        rWallDiameter = m_pManholeInspection.Wall_Diam/12;// inches to feet
                    if (m_pManholeInspection.Cover_Size > 0)
                        rConeTopDiameter = m_pManholeInspection.Cover_Size/12; //inches to feet

                    // All depths are divided by 12. Chimney and cone depths are the differences
                    // between successive cumulative depths, clamped at zero when the values are
                    // out of order.
                    rFrameDepth = m_pManholeInspection.Frame_Depth/12;
                    rChimneyDepth = (m_pManholeInspection.Chimney_Depth - m_pManholeInspection.Frame_Depth)/12;
                    if (rChimneyDepth < 0)
                        rChimneyDepth = 0;

                    rConeDepth = (m_pManholeInspection.Cone_Depth - m_pManholeInspection.Chimney_Depth)/12;
                    if (rConeDepth < 0)
                        rConeDepth = 0;

                }
                // The wall section takes whatever depth is left. Example: depth 10 with frame 6,
                // chimney 30 and cone 54 gives 0.5, 2 and 2, so the wall is 5.5.
                double rPipeDepth = m_rLength - rFrameDepth - rChimneyDepth - rConeDepth;

                // The same translucent brown as the pipe body is used for every manhole section.
                var brushJunction = new SolidColorBrush(Color.FromArgb(0x50, 0xA5, 0x2A, 0x2A));
                brushJunction.Opacity = 0.5;

                // start with the top of the inspection
                var startingZPoint = nConditionSegment / 2;
                // Each section starts where the previous one ended; this stays at the top when
                // there is no frame.
                double rFZPoint = startingZPoint;

                //Start with frame
                if (rFrameDepth > 0)
                {
                    var fCylinder = new TubeVisual3D();
                    // Depths scale by 10 / m_rLength. Continuing the example: the frame ends at 5
                    // - 10 * 0.5 / 10 = 4.5, the chimney at 2.5, the cone at 0.5 and the wall at
                    // -5.
                    rFZPoint = startingZPoint - nConditionSegment * (rFrameDepth / m_rLength);//+ calculated depth of the frame
                    fCylinder.Path = CreatePath(nPipeSegment,
                        new Point3D(0, 0, startingZPoint),
                        new Point3D(0, 0, rFZPoint)
                        );
                    fCylinder.Fill = brushJunction;
                    // The cover diameter uses the same scale, so a diameter of 2 over a depth of
                    // 10 is 2 scene units wide.
                    fCylinder.Diameter = nConditionSegment * rConeTopDiameter / m_rLength;
                    sortingVisual1.Children.Add(fCylinder);
                }

                // rFZPoint should be the bottom of the frame, here starting
                // the chimney
                var rCZPoint = rFZPoint;

                if (rChimneyDepth > 0)
                {
                    //New cylinder - Chimney
                    var fCylinder = new TubeVisual3D();
                    // When the chimney is skipped rCZPoint keeps the frame bottom, so later
                    // sections join without a gap.
                    rCZPoint = rFZPoint - nConditionSegment * (rChimneyDepth / m_rLength);//chimney depth down from frame
                    fCylinder.Path = CreatePath(nPipeSegment,
                        new Point3D(0, 0, rFZPoint),
                        new Point3D(0, 0, rCZPoint)
                        );
                    fCylinder.Fill = brushJunction;
                    fCylinder.Diameter = nConditionSegment * rConeTopDiameter / m_rLength;
                    sortingVisual1.Children.Add(fCylinder);
                }

                //For the base of the cone
                double rRZPoint = rCZPoint;
                //New cone
                if (rConeDepth > 0)
                {
                    var cone = new TruncatedConeVisual3D();
                    // Origin sits at the lower boundary rRZPoint and Height equals the cone's
                    // scaled depth, so the cone fills the band between rCZPoint and rRZPoint.
                    rRZPoint = rCZPoint - nConditionSegment * (rConeDepth / m_rLength);
                    cone.Origin = new Point3D(0, 0, rRZPoint);
                    // The top radius matches the cover diameter, so the cone meets the chimney
                    // above it.
                    cone.TopRadius = 0.5 * nConditionSegment * rConeTopDiameter / m_rLength;
                    cone.Height = nConditionSegment * (rConeDepth / m_rLength);
                    // The base radius matches the wall diameter, so the cone meets the wall below
                    // it.
                    cone.BaseRadius = 0.5 * nConditionSegment * rWallDiameter / m_rLength;
                    cone.Fill = brushJunction;
                    sortingVisual1.Children.Add(cone);
                }

                //New cylinder - this is the pipleine at the bottom of the invert 
                //down to the bottom of the inspection
                double rWZPoint = rRZPoint;
                // With no remaining depth no wall is drawn and mainPipe keeps the object from the
                // previous draw.
                if (rPipeDepth > 0) 
                {
                    rWZPoint = rRZPoint - nConditionSegment * (rPipeDepth / m_rLength);
                    // viewPort1_MouseDown projects its bounds through mainPipe, so this assignment
                    // sets which tube it uses.
                    mainPipe = new TubeVisual3D();
                    mainPipe.Path = CreatePath(nPipeSegment,
                        new Point3D(0, 0, rRZPoint),
                        new Point3D(0, 0, rWZPoint));

                    mainPipe.Fill = brushJunction;
                    mainPipe.Diameter = nConditionSegment * rWallDiameter / m_rLength;
                    sortingVisual1.Children.Add(mainPipe);
                }

                //Initialize location indicator
                locIndicator = new TruncatedConeVisual3D();
                var locBrush = new SolidColorBrush(Color.FromArgb(0x50, 0xFF, 0xFF, 0x00));
                // The indicator sits left of the wall at 0.6 of its scaled diameter; a wall of 4
                // over a depth of 10 puts it at x = -2.4.
                locIndicator.Origin = new Point3D(-0.6 * nConditionSegment * rWallDiameter / m_rLength, 0,1);
                // This normal points along +X, toward the manhole.
                locIndicator.Normal = new Vector3D(1000, 0, -3);
                locIndicator.Height = 0.3;
                locIndicator.BaseRadius = 0.2;
                locIndicator.Fill = locBrush;
                sortingVisual1.Children.Add(locIndicator);

                // Reset camera position to view the pipe from the front at a fixed distance
                PositionCamara();

                // Same category brush pairs as the pipe drawing: opaque for points,
                // semi-transparent for spans.
                SolidColorBrush pipeBrush = new SolidColorBrush(Colors.Orange);
                SolidColorBrush pipeFbrush = new SolidColorBrush(Color.FromArgb(0xC8, 0xFF, 0x00, 0x00)); //red
                SolidColorBrush pipeObrush = new SolidColorBrush(Colors.Turquoise);
                SolidColorBrush pipeAbrush = new SolidColorBrush(Color.FromArgb(0xC8, 0x30, 0xd5, 0xc8)); //aqua                
                SolidColorBrush pipeCbrush = new SolidColorBrush(Colors.MediumSpringGreen);
                SolidColorBrush pipeQbrush = new SolidColorBrush(Color.FromArgb(0xC8, 0x00, 0xFF, 0x00)); //lime
                SolidColorBrush pipeBbrush = new SolidColorBrush(Colors.Gray);
                SolidColorBrush pipeVbrush = new SolidColorBrush(Color.FromArgb(0xC8, 0x80, 0x80, 0x80)); //gray
                
                // Rows are rebuilt alongside the drawn conditions, with the same filters as the
                // pipe loop.
                lstView.Items.Clear();
                if (m_pManholeInspection != null)
                {
                    bool bContinuous = false;
                    foreach (ManholeCondition p in m_pManholeInspection.Conditions)
                    {
                        if (string.IsNullOrEmpty(p.MACP_Code))
                            continue;
                        if (p.MACP_Code.ToUpper() == "AMH")
                            continue;
                        
                        // Manhole codes are sorted into categories by the same lookup used for
                        // pipe codes.
                        var eCode = Condition.GetPACPDefectType(p.MACP_Code);
                        if (eCode == DefectCodeType.eAssetInspected)
                            continue;

                        if (!chkStructural.IsChecked.Value && eCode == DefectCodeType.eStructuralDefect)
                            continue;

                        if (!chkOnM.IsChecked.Value && eCode == DefectCodeType.eOandM)
                            continue;

                        if (!chkConstruction.IsChecked.Value && eCode == DefectCodeType.eConstructionFeature)
                            continue;

                        if (!chkMiscellaneous.IsChecked.Value && eCode == DefectCodeType.eMiscellaneous)
                            continue;

                        var newPipe = new TubeVisual3D();
                        bContinuous = false;
                        // Distance runs down from the top, reversing the pipe mapping. Example: 3
                        // of a 10 depth gives 5 - 3 = 2.
                        double dist = nConditionSegment / 2 - p.Distance * nConditionSegment / m_rLength;
                        
                        // Connections are radial tubes in the X-Y plane at depth dist, scaled to
                        // the wall. At clock 12 with a wall of 4 scene units the tube runs along
                        // +Y from 1.6 to 4, two units beyond the wall radius.
                        if (Condition.IsConnection(p.MACP_Code))
                        {
                            //position of the connection pipe, Clock is from 1 to 12
                            var ang = 2 * Math.PI * p.Clock_At_From / 12;

                            //Offset the coordinates for lateral pipeline
                            double rLateralEnd = 1;
                            // The wall diameter in scene units sets both the start and the end
                            // radius of the lateral.
                            double rWallScene = nConditionSegment * rWallDiameter / m_rLength;
                            // The clock is read straight from Clock_At_From here, not through
                            // GetFromClock as in the pipe loop.
                            newPipe.Path = CreatePath(50,
                                new Point3D(-(rWallScene * 2 / 5) * Math.Sin(ang), rWallScene * 2 / 5 * Math.Cos(ang), dist),
                                new Point3D(-rLateralEnd * rWallScene * Math.Sin(ang), rLateralEnd * rWallScene * Math.Cos(ang), dist));
                            newPipe.Diameter = 0.3;
                        }
                        else if (!string.IsNullOrEmpty(p.Continuous) && p.Continuous.Substring(0, 1).ToUpper() == "S")
                        {
                            //visual pipe
                            string sFinish = p.Continuous.ToUpper().Replace('S', 'F');
                            // The finish marker is found the same way as for pipes, and an
                            // unpaired start is dropped from the scene and the list.
                            var fObj = m_pManholeInspection.Conditions.FirstOrDefault(s => !string.IsNullOrEmpty(s.Continuous) && s.Continuous.ToUpper() == sFinish);
                            if (fObj == null)
                                continue;
                            
                            double fDist = nConditionSegment / 2 - fObj.Distance * nConditionSegment / m_rLength;//-5~0
                            newPipe.Path = CreatePath(50,
                                new Point3D(0, 0, dist),
                                new Point3D(0, 0, fDist));
                            // The span tube is 0.9 of the wall width and runs along Z from start
                            // to finish depth.
                            newPipe.Diameter = nConditionSegment * rWallDiameter / m_rLength * 0.9;
                            bContinuous = true;
                        }
                        else
                        {
                            //mark pipe
                            if (!string.IsNullOrEmpty(p.Continuous) && p.Continuous.Substring(0, 1).ToUpper() == "F")//Skip finish continuous defect code.
                                continue;
                           
                            // Point defects become a thin disc 0.04 tall centred at dist, and its
                            // width follows whichever section contains that depth.
                            newPipe.Path = CreatePath(50, new Point3D(0, 0, dist-0.02), new Point3D(0, 0, dist+0.02));
                            // dist is compared top-down against the frame, chimney and cone
                            // boundaries; frame and chimney share the cover diameter.
                            if (dist > rFZPoint)
                                newPipe.Diameter = nConditionSegment * rConeTopDiameter / m_rLength;
                            else if (dist > rCZPoint)
                                newPipe.Diameter = nConditionSegment * rConeTopDiameter / m_rLength;
                            else if (dist > rRZPoint)
                            {
                                //Linear calculation for the cone diameter
                                double curl = dist - rRZPoint;
                                // Inside the cone the width is interpolated from the cone top.
                                // Example: rCZPoint 2.5, rRZPoint 0.5 and dist 1.5 give curl 1 and
                                // total 2, so the diameter is 2 + (4 - 2) * 0.5 = 3, which is 3
                                // scene units over a depth of 10.
                                double total = rCZPoint - rRZPoint;
                                curl = total - curl;// make it a percentage
                                if (total <= 0)
                                    total = 1;//avoid dividing by 0
                                // curl is now the distance below the cone top, so the width grows
                                // from the cover size to the wall size.
                                double conedia = rConeTopDiameter + (rWallDiameter - rConeTopDiameter) * curl / total;
                                newPipe.Diameter = nConditionSegment * conedia / m_rLength;
                            }
                            else
                                newPipe.Diameter = nConditionSegment * rWallDiameter / m_rLength;
                        }

                        // Any other category skips the disc, its label and its list row.
                        switch (eCode)
                        {
                            case DefectCodeType.eStructuralDefect:
                                newPipe.Fill = bContinuous ? pipeFbrush : pipeBrush;
                                break;
                            case DefectCodeType.eOandM:
                                newPipe.Fill = bContinuous ? pipeAbrush : pipeObrush;
                                break;
                            case DefectCodeType.eConstructionFeature:
                                newPipe.Fill = bContinuous ? pipeQbrush : pipeCbrush;
                                break;
                            case DefectCodeType.eMiscellaneous:
                                newPipe.Fill = bContinuous ? pipeVbrush : pipeBbrush;
                                break;
                            default:
                                continue;
                        }

                        sortingVisual1.Children.Add(newPipe);

                        // Unlike pipe mode, connections also get labels here.
                        if (chkDefectLabel.IsChecked.Value)
                        {
                            var text = new BillboardTextVisual3D
                            {
                                Text = p.MACP_Code,
                                Foreground = Brushes.Black,
                                FontSize = 10,                                
                            };

                            var x = nConditionSegment / 2 - p.Distance * nConditionSegment / m_rLength;
                            var y = 0;
                            // Each label sits 0.15 above its condition's depth, on the manhole
                            // axis.
                            var z = x + 0.15;
                            var pt3 = new Point3D(0, y, z);
                            text.Position = pt3;

                            sortingVisual1.Children.Add(text);                            
                        }

                        // Manhole rows carry distance, code and description but no image fields.
                        CondtionDescription d1 = new CondtionDescription();
                        d1.Distance = p.Distance;
                        d1.Code = p.Code;
                        if (m_pManholeDefectCodeDict != null)
                        {
                            if (!string.IsNullOrEmpty(d1.Code))
                            {
                                if (m_pManholeDefectCodeDict.ContainsKey(d1.Code))
                                {
                                    d1.Description = m_pManholeDefectCodeDict[d1.Code].Description;
                                }
                            }
                        }
                        
                        lstView.Items.Add(d1);
                    }
                }

                SolidColorBrush indiBrush = new SolidColorBrush(Colors.Red);
                string sVideoLocation = "";
                string sVideoName = "";
                // Resolution order matches the pipe draw, except that an empty inspection folder
                // also falls back to the registry's video folder.
                if (m_pFaultViewPipe != null)
                {
                    sVideoLocation = m_pFaultViewPipe.VideoLocation;
                    if (string.IsNullOrEmpty(sVideoLocation))
                    {
                        sVideoLocation = AssetService.GetInstance().AssetRegInfo.VideoLocation;
                    }
                    sVideoName = m_pFaultViewPipe.VideoName;
                }
                // The inspection supplies the video only when the fault view gave no name.
                if (string.IsNullOrEmpty(sVideoName) && m_pManholeInspection != null)
                {
                    sVideoLocation = m_pManholeInspection.VideoLocation;
                    if (string.IsNullOrEmpty(sVideoLocation))
                    {
                        sVideoLocation = AssetService.GetInstance().AssetRegInfo.VideoLocation;
                    }
                    sVideoName = m_pManholeInspection.VideoName;
                }

                // Only play or media-refresh requests replace the loaded video.
                if (bPlayVideo || bRefreshMedia)
                    AssignInspectionVideo(sVideoName, sVideoLocation);
            }

            if (rDistance > 0)
            {
                AdvanceVideo(rDistance);
            }

            if (bPlayVideo)
            {
            }
            else if (bPauseVideo)
            {
                OnMouseDownPauseMedia(null, null);//pause at first frame
            }
        }

        /// <summary>
        /// Turns a file reference into a URI. It tries the reference as an absolute URI or an
        /// existing path, then under sVideoLocation, then under the registry video or image folder,
        /// then under that folder joined with sVideoLocation; it returns null when all fail.
        /// </summary>
        private Uri GetUri(string sVideoLocation, string sFile, bool bIsVideo = true)
        {
            if (string.IsNullOrEmpty(sFile))
                return null;
            else if (Uri.IsWellFormedUriString(sFile, UriKind.Absolute))
            {
                // Well-formed absolute URIs, such as http links, are returned without any
                // existence check.
                return new Uri(sFile);
            }
            else if (System.IO.File.Exists(sFile))
            {
                // An existing full or relative path is used as given.
                return new Uri(sFile);
            }
            else
            {
                // The caller's folder is tried first, joined with the file name.
                if (!string.IsNullOrEmpty(sVideoLocation))
                {
                    string sResult = System.IO.Path.Combine(sVideoLocation, sFile);
                    if (System.IO.File.Exists(sResult))
                    {
                        return new Uri(sResult);
                    }
                }

                // Without a registry no further folders can be tried.
                AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
                if (pInfo == null)
                    return null;

                // bIsVideo false makes the lookup use the image folder instead.
                string sLocation = bIsVideo ? (pInfo.VideoLocation) : pInfo.ImageLocation;
                if (!string.IsNullOrEmpty(sLocation))
                {
                    string sResult = System.IO.Path.Combine(sLocation, sFile);
                    if (System.IO.File.Exists(sResult))
                    {
                        return new Uri(sResult);
                    }

                    // The caller's folder is treated as a subfolder of the registry folder;
                    // Path.Combine returns the second part alone when it is rooted. Example:
                    // Videos, Job1 and a.mp4 give Videos\Job1\a.mp4.
                    sResult = System.IO.Path.Combine(sLocation, sVideoLocation ?? string.Empty);
                    sResult = System.IO.Path.Combine(sResult, sFile);
                    if (System.IO.File.Exists(sResult))
                    {
                        return new Uri(sResult);
                    }
                }

                // A failed lookup only writes a debug line before returning null.
                Debug.WriteLine($"Could not find file: {sFile} at location: {sVideoLocation} or asset location: {sLocation}");
                return null;
            }
        }

        /// <summary>
        /// Builds a new camera on each call, replacing any position set by the slider or by user
        /// navigation.
        /// </summary>
        private void PositionCamara()
        {
            PerspectiveCamera pCamera = new PerspectiveCamera();

            if (m_bDrawJunction)
            {
                // Profile mode looks at the manhole from the side along +Y with Z up, so depth
                // runs vertically on screen.
                if (optProfile.IsChecked.Value)
                {
                    //profile - top down
                    pCamera.Position = new Point3D(0, -60, 0);
                    // The camera sits 60 units back, far enough to take in the whole 10-unit
                    // height.
                    pCamera.LookDirection = new Vector3D(0, 15, 0);
                    pCamera.FieldOfView = 45;
                    pCamera.UpDirection = new Vector3D(0, 0, 1);
                }
                else
                {
                    //internal - bottom up
                    pCamera.Position = new Point3D(0, 0, 30);
                    // Internal mode looks straight down the manhole from z = 30; the slider
                    // handlers then move this camera along Z.
                    pCamera.LookDirection = new Vector3D(0, 0, -30);
                    pCamera.FieldOfView = 45;
                    pCamera.UpDirection = new Vector3D(0, 1, 0);
                }
            }
            else
            {
                // Pipe profile looks from -Y with Z up, so the pipe runs left to right across the
                // screen.
                if (optProfile.IsChecked.Value)
                {
                    //top down
                    pCamera.Position = new Point3D(0, -25, 0);
                    pCamera.LookDirection = new Vector3D(0, 15, 0);
                    pCamera.FieldOfView = 45;
                    pCamera.UpDirection = new Vector3D(0, 0, 1);
                }
                else
                {
                    //sectional
                    pCamera.Position = new Point3D(-30, 0, 0);
                    // Sectional mode sits on the pipe axis at x = -30 and looks along it; the
                    // slider handlers slide this camera along X.
                    pCamera.LookDirection = new Vector3D(30, 0, 0);
                    pCamera.FieldOfView = 45;
                    pCamera.UpDirection = new Vector3D(0, 0, 1);
                }
            }

            // Replacing the camera drops any user orbiting done in the viewport.
            viewPort1.Camera = pCamera;
        }

        /// <summary>
        /// Produces n evenly spaced points from fromPt toward toPt, stopping one step short of
        /// toPt. Example: n = 4 from x = 0 to 10 gives 0, 2.5, 5 and 7.5.
        /// </summary>
        private Point3DCollection CreatePath(int n, Point3D fromPt, Point3D toPt)
        {
            var path = new Point3DCollection(n);
            for (var i = 0; i < n; i++)
            {
                // Multiplying by i before dividing by n keeps the arithmetic in double precision.
                var x = fromPt.X + (toPt.X - fromPt.X) * i / n;
                var y = fromPt.Y + (toPt.Y - fromPt.Y) * i / n;
                var z = fromPt.Z + (toPt.Z - fromPt.Z) * i / n;
                path.Add(new Point3D(x, y, z));
            }

            return path;
        }

        /// <summary>
        /// pCondition: defect code in inspection data table
        /// </summary>
        /// <param name="rDistancePerSec"></param>
        /// <param name="pCondition">the param is column in table: Inspection </param>
        /// <returns>in vertical plan</returns>
        private Point3DCollection CreatePath(double rDistancePerSec, Condition pCondition)
        {
            // Builds a 21-point arc of radius 0.5 at X = rDistancePerSec, from the condition's
            // from-clock to its to-clock, using the same clock angles as the connection tubes.
            if (pCondition == null)
                return null;

            // angle from origin, the position of the lateral connection
            // 1 is at 1 o'clock
            double startingPoint = pCondition.GetFromClock();
            // Both clock values are adjusted below so the arc never has zero length.
            double endingPoint = pCondition.GetToClock();

            //if the pipe starts at 12 and ends at 12, make it a circle.
            if (startingPoint == 0 && endingPoint == 0)
            {
                // A from and to of 0 becomes a full ring, 0 to 12.
                endingPoint = 12; // complete the circle
            }
            else if (startingPoint == 12 && endingPoint == 12)
            {
                // A from and to of 12 becomes the half-hour arc 11.5 to 12.
                startingPoint = 11.5;
            }
            else if (startingPoint == endingPoint)
            {
                // Equal clock values widen to 0.1 either side, so 3 to 3 becomes 2.9 to 3.1.
                startingPoint -= 0.1;
                endingPoint += 0.1;
            }
            else if (startingPoint > 0 && endingPoint == 0)
            {
                // A from value with a to of 0 becomes a short arc ending at the from value, so 3
                // to 0 becomes 2.9 to 3.0.
                startingPoint -= 0.1;
                endingPoint = startingPoint + 0.1;
            }

            //one circle perimeter = 6.283185307179586
            var startingPointPosition = 6.283185307179586 * startingPoint / 12;//Percentage - 12/12 of 6.283185307179586
            // Each clock hour is 30 degrees, measured from clock 12 at the top.
            var endingPointPosition = 6.283185307179586 * endingPoint / 12;//the same as above for ending point

            // the diameter of the pipe
            double rPDia = 1;
            // the 20 points of the pipe path -- resolution
            // pDefectPipe => number of visibile points across the pipe            
            var pDefectPipe = new Point3DCollection(21);

            // start set of points are the current diameter, varying based on the location
            for (var j = 0; j <= 20; j++)
            {                
                //visual - Y, Z create vertical plane
                double x = rDistancePerSec;
                // The sine goes to -Y and the cosine to +Z, so clock 12 lies at the top (0, 0,
                // 0.5) and clock 3 at (x, -0.5, 0).
                double y = -(rPDia / 2) * Math.Sin(startingPointPosition + j * (endingPointPosition - startingPointPosition) / 20.0);
                double z = rPDia / 2 * Math.Cos(startingPointPosition + j * (endingPointPosition - startingPointPosition) / 20.0);
                
                pDefectPipe.Add(new Point3D(x, y, z));
            }

            return pDefectPipe;
        }
        
        /// <summary>
        /// Turns an outline whose X is a distance factor and whose Y is a clock hour into points on
        /// the pipe wall. Example: (2, 3) with rDistancePerSec 1.5 gives (-2, -0.5, 0).
        /// </summary>
        private Point3DCollection CreatePath(double rDistancePerSec, List<System.Drawing.PointF> pOutline)
        {
            if (pOutline == null || pOutline.Count < 0)
                return null;
            
            double rPDia = 1;// the diameter of the pipe(in ft or in)
            var path = new Point3DCollection(pOutline.Count);

            //create a horizontal plan
            for (var i = 0; i < pOutline.Count; i++)
            {
                var outline = pOutline[i];
                // The clock is converted to an angle the same way as in the other clock-based
                // paths.
                var clock = 2 * Math.PI * outline.Y / 12;// y=clock

                //(-5,0,0)---(5,0,0)
                double x = -5 + outline.X * rDistancePerSec;
                // The radius is fixed at half of rPDia, the same as the main pipe's.
                double y = -(rPDia / 2) * Math.Sin(clock);
                double z = rPDia / 2 * Math.Cos(clock);

                path.Add(new Point3D(x, y, z));
            }

            return path;
        }

        /// <summary>
        /// Each of the six checkbox handlers redraws in the current mode with default flags, which
        /// reapplies every filter and the label setting without reloading the video.
        /// </summary>
        private void chkStructural_Click(object sender, RoutedEventArgs e)
        {
            if (m_bDrawJunction)
                DrawManholeInspection(m_pManholeInspection, m_pFaultViewPipe);
            else
                DrawInspection(m_pInspection, m_pFaultViewPipe);
        }

        private void chkOnM_Click(object sender, RoutedEventArgs e)
        {
            if (m_bDrawJunction)
                DrawManholeInspection(m_pManholeInspection, m_pFaultViewPipe);
            else
                DrawInspection(m_pInspection, m_pFaultViewPipe);
        }

        private void chkConstruction_Click(object sender, RoutedEventArgs e)
        {
            if (m_bDrawJunction)
                DrawManholeInspection(m_pManholeInspection, m_pFaultViewPipe);
            else
                DrawInspection(m_pInspection, m_pFaultViewPipe);
        }

        private void chkMiscellaneous_Click(object sender, RoutedEventArgs e)
        {
            if (m_bDrawJunction)
                DrawManholeInspection(m_pManholeInspection, m_pFaultViewPipe);
            else
                DrawInspection(m_pInspection, m_pFaultViewPipe);
        }

        /// <summary>
        /// Labels are added or left out during the redraw according to chkDefectLabel.
        /// </summary>
        private void chkDefectLabel_Click(object sender, RoutedEventArgs e)
        {
            if (m_bDrawJunction)
                DrawManholeInspection(m_pManholeInspection, m_pFaultViewPipe);
            else
                DrawInspection(m_pInspection, m_pFaultViewPipe);
        }

        /// <summary>
        /// Redraws in the current mode like the category boxes.
        /// </summary>
        private void chkFaultView_Click(object sender, RoutedEventArgs e)
        {
            if (m_bDrawJunction)
                DrawManholeInspection(m_pManholeInspection, m_pFaultViewPipe);
            else
                DrawInspection(m_pInspection, m_pFaultViewPipe);
        }

        /// <summary>
        /// Switching view rebuilds the camera from the mode's preset.
        /// </summary>
        private void optProfile_Click(object sender, RoutedEventArgs e)
        {
            PositionCamara();
        }

        private void optInternal_Click(object sender, RoutedEventArgs e)
        {
            PositionCamara();
        }

        /// <summary>
        /// In internal mode moves the camera with the slider value divided by 10. Example: 100 puts
        /// a pipe camera at x = -5 and a manhole camera at z = 20.
        /// </summary>
        private void videoLocation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Profile mode keeps the camera fixed.
            if (optInternal.IsChecked.Value)
            {
                //pass e.NewValue, the drag event
                if (m_bDrawJunction)
                    viewPort1.Camera.Position = new Point3D(0,0,30 - e.NewValue/10);
                else
                    viewPort1.Camera.Position = new Point3D(e.NewValue/10 - 15, 0, 0);
            }
        }
        /// <summary>
        /// Resumes playback only when media is loaded; any LibVLC error goes to the debug output
        /// and a message box.
        /// </summary>
        private void OnMouseDownPlayMedia(object sender, MouseButtonEventArgs args)
        {
            try
            {
                if (_mediaPlayer != null && _mediaPlayer.Media != null)
                {
                    _mediaPlayer.Play();
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error playing media: " + ex.Message);
                MessageBox.Show("Error playing media: " + ex.Message, "Playback Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Also used by the draw methods after a redraw; it does nothing when no media is loaded.
        /// </summary>
        private void OnMouseDownPauseMedia(object sender, MouseButtonEventArgs args)
        {
            try
            {
                if (_mediaPlayer != null && _mediaPlayer.Media != null)
                {
                    _mediaPlayer.Pause();
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error pausing media: " + ex.Message);
                MessageBox.Show("Error pausing media: " + ex.Message, "Playback Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Called by AssignInspectionVideo before every media change; errors are reported the same
        /// way as for play and pause.
        /// </summary>
        private void OnMouseDownStopMedia(object sender, MouseButtonEventArgs args)
        {
            try
            {
                if (_mediaPlayer != null && _mediaPlayer.Media != null)
                {
                    _mediaPlayer.Stop();
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error stopping media: " + ex.Message);
                MessageBox.Show("Error stopping media: " + ex.Message, "Playback Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The Video tab is recognised by its header text, so renaming the header changes the
        /// result.
        /// </summary>
        private bool IsVideoTabSelected()
        {
            // The pattern match rejects a null selection before the header is read.
            if (tab.SelectedItem is TabItem selectedItem && selectedItem.Header.ToString() == "Video" )
            {

                return true;
            }
            else return false;
        }

        /// <summary>
        /// Updates the Media position depending on Media source
        /// </summary>
        private void ticks_Tick(object sender, object e)
        {
            // Nothing runs until a callback is assigned to tick.
            if (tick == null) return;
            // Ticks are ignored while another tab is showing.
            if (!IsVideoTabSelected()) return;
            // Invoke runs the callback synchronously on this view's dispatcher.
            this.Dispatcher.Invoke(tick);
        }

        /// <summary>
        /// Starts playback and the timer when the Video tab becomes selected, and pauses both when
        /// any other tab is selected.
        /// </summary>
        private async void Tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Ignores selection events raised before the tab control has loaded.
                if (!tab.IsLoaded)
                    return;

                if (IsVideoTabSelected())
                {
                    // Play the media
                    if (_mediaPlayer != null && _mediaPlayer.Media != null)
                    {
                        // Playback starts only when media has been loaded by
                        // AssignInspectionVideo.
                        _mediaPlayer.Play();
                        timer.Start();
                    }
                }
                else
                {
                    // Pause the media
                    if (_mediaPlayer != null)
                    {
                        // SetPause(true) always pauses, whatever the current state.
                        _mediaPlayer.SetPause(true);
                        timer.Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error in Tab_SelectionChanged: " + ex.Message);
            }
        }

        private bool fromEvent { get; set; }
        /// <summary>
        /// Maps the slider value to a scene coordinate for the indicator and the internal camera.
        /// Example: 30000 of 120000 gives -2.5 in pipe mode and 2.5 in manhole mode.
        /// </summary>
        private void SeekToMediaPosition(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            // The slider value is truncated to whole milliseconds.
            int rSliderValue = (int)timelineSlider.Value;
            // Without a range there is nothing to map, and dividing by Maximum would fail.
            if (timelineSlider.Maximum <= 0)
                return;

            double rDist = 0;
            // Manhole mode counts down from the top at 5; pipe mode counts up from -5.
            if (m_bDrawJunction)
                rDist = 5 - 10 * rSliderValue / timelineSlider.Maximum;
            else
                rDist = 10 * rSliderValue / timelineSlider.Maximum - 5;

            // More than one child means a draw has added the indicator, so locIndicator is set.
            if (sortingVisual1.Children.Count > 1)
            {
                if (m_bDrawJunction)
                {
                    // The manhole indicator moves only in Z, at a fixed x of -3.5.
                    locIndicator.Origin = new Point3D(-3.5, 0, rDist);
                }
                else
                    locIndicator.Origin = new Point3D(rDist, 0, 1);
            }

            // In internal mode the camera follows, keeping the same offsets as PositionCamara: z =
            // 30 - rDist or x = rDist - 15.
            if (optInternal.IsChecked.Value)
            {
                if (m_bDrawJunction)
                    viewPort1.Camera.Position = new Point3D(0, 0, 30 - rDist);
                else
                    viewPort1.Camera.Position = new Point3D(rDist - 15, 0, 0);
            }

            ShowDistanceLabel(rSliderValue);
        }
        
        /// <summary>
        /// Seeks the player to the slider's current value and labels the distance at that value
        /// plus the drag's horizontal change.
        /// </summary>
        private void timelineSlider_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {

            // The horizontal change is in pixels and is added to the millisecond value as is.
            int rSliderValue = (int)timelineSlider.Value + (int)e.HorizontalChange;
            TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0, rSliderValue);
            
            if (_mediaPlayer != null && _mediaPlayer.IsSeekable)
            {
                // The seek runs only when the player reports that the media is seekable.
                _mediaPlayer.Time = (long)(timelineSlider.Value);
            }

            ShowDistanceLabel(rSliderValue);
        }
        /// <summary>
        /// Shows the real distance for a slider value and, in pipe mode, sends it to the map.
        /// </summary>
        private void ShowDistanceLabel(double SliderValue)
        {
            // Negative values leave the label unchanged.
            if (SliderValue < 0)
                return;

            //if distance value is valid, show distance
            if (m_rLength > 0 && timelineSlider.Maximum > 0)
            {
                double dist = m_rLength;
                // Distance is m_rLength * value / Maximum. Example: 30000 of 120000 over 120 gives
                // 30, rounded to one decimal.
                double txtDist = dist * SliderValue / timelineSlider.Maximum;
                txtDist = Math.Round(txtDist, 1);
                // The rounded value is printed with default formatting, so 30.0 shows as 30.
                lblDistance.Content = "Distance: " + txtDist.ToString() + (m_bUSUnit ? " ft" : " m");

                if (!m_bDrawJunction && m_pInspection!=null)
                {
                    string sID = m_pInspection.PipeID;
                    if (string.IsNullOrEmpty(sID))
                        return;

                    // The pipe ID and distance go to the map, with the last flag false only when
                    // Direction is U.
                    AssetModule.AssetModule.DrawVideoLocation(sID, txtDist, m_pInspection.Direction!="U");
                }
            }
        }

        private void AdvanceVideo(double rDistance)
        {
        }

        /// <summary>
        /// Turns a left click on the scene into a slider position. It projects two scene corners to
        /// screen points, returns on clicks outside them and uses the click's fraction of the span;
        /// any exception ends the handler quietly.
        /// </summary>
        private void viewPort1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Only the left button moves the timeline.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    return;
                }

                var pt = e.GetPosition(viewPort1);

                if (m_bDrawJunction)
                {
                    // Check where the mouse was clicked before moving the label
                    // Check if the mouse click falls within the edit box bounds
                    // Get the bounds of the edit box by transforming one corner point to screen and measuring the canvas
                    var viewportTransform = HelixToolkit.Wpf.Visual3DHelper.GetViewportTransform(mainPipe);
                    // Projected through mainPipe; the rectangle runs 3 either side of the axis and
                    // from z = 5 down to -5.
                    var topLeftPp = viewportTransform.Transform(new Point3D(-3, 0, 5));
                    var sCorner = viewportTransform.Transform(new Point3D(3, 0, -5));
                    // The bounds test expects the first corner to project above and to the left of
                    // the second.
                    if (pt.X < topLeftPp.X || pt.Y < topLeftPp.Y)
                        return;

                    if (pt.X > sCorner.X || pt.Y > sCorner.Y)
                        return;

                    // In manhole mode the vertical span is used, since depth runs down the screen.
                    var actualWidth = sCorner.Y - topLeftPp.Y;
                    if (actualWidth <= 0)
                        return;

                    var mouseclickPercentage = pt.Y - topLeftPp.Y;
                    var percentage = mouseclickPercentage / actualWidth;

                    // A click a quarter of the way down sets the slider to a quarter of Maximum.
                    timelineSlider.Value = percentage * timelineSlider.Maximum;
                    var timeSpan = new TimeSpan(0, 0, 0, 0, (int)timelineSlider.Value);
                    if (_mediaPlayer != null && _mediaPlayer.IsSeekable)
                    {
                        // The player is seeked only when the media is seekable.
                        _mediaPlayer.Time = (long)timelineSlider.Value;
                    }

                    ShowDistanceLabel(timelineSlider.Value);
                }
                else
                {
                    // Check where the mouse was clicked before moving the label
                    // Check if the mouse click falls within the edit box bounds
                    // Get the bounds of the edit box by transforming one corner point to screen and measuring the canvas
                    var viewportTransform = HelixToolkit.Wpf.Visual3DHelper.GetViewportTransform(mainPipe);
                    // The pipe rectangle covers x from -5 to 5 and 0.5 above and below the axis.
                    var topLeftPp = viewportTransform.Transform(new Point3D(-5, 0, 0.5));
                    var sCorner = viewportTransform.Transform(new Point3D(5, 0, -0.5));

                    if (pt.X < topLeftPp.X || pt.Y < topLeftPp.Y)
                        return;

                    if (pt.X > sCorner.X || pt.Y > sCorner.Y)
                        return;

                    // In pipe mode the horizontal span is used. Example: corners at 100 and 500
                    // with a click at 200 give 0.25.
                    var actualWidth = sCorner.X - topLeftPp.X;
                    if (actualWidth <= 0)
                        return;

                    // The fraction is measured from the left corner.
                    var mouseclickPercentage = pt.X - topLeftPp.X;
                    var percentage = mouseclickPercentage / actualWidth;

                    timelineSlider.Value = percentage * timelineSlider.Maximum;
                    var timeSpan = new TimeSpan(0, 0, 0, 0, (int)timelineSlider.Value);
                    if (_mediaPlayer != null && _mediaPlayer.IsSeekable)
                    {
                        _mediaPlayer.Time = (long)timelineSlider.Value;
                    }

                    ShowDistanceLabel(timelineSlider.Value);
                    
                    // Find the defect code list item where the mouse clicked
                    if (m_rLength > 0 && m_pInspection!=null && m_pInspection.Conditions!=null && m_pInspection.Conditions.Count > 0)
                    {
                        // The click fraction times m_rLength gives the real distance.
                        var rDist = percentage * m_rLength;
                        // Picks the first condition in list order within 5 distance units of the
                        // click, not necessarily the nearest one.
                        var h = m_pInspection.Conditions.FirstOrDefault(p => Math.Abs(rDist - p.Distance) < 5.0);
                        if (h != null)
                        {
                            // Scroll the defect code list item into view
                            m_pInstance.lstView.ScrollIntoView(h);
                            m_pInstance.lstView.SelectedItem = h;
                            // Show image
                            if (!string.IsNullOrEmpty(h.Image))
                            {
                                // Images are resolved through GetUri with the image folder as the
                                // registry fallback.
                                var imgSource = GetImageSource(GetUri(h.Image_Loc, h.Image, false));
                                if (imgSource != null)
                                {
                                    ddmImage.Source = imgSource;
                                    NoImageMessage.Visibility = Visibility.Hidden;
                                }
                                else
                                    NoImageMessage.Visibility = Visibility.Visible;
                            }
                            else
                                NoImageMessage.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch
            {
                // Any failure during projection, seeking or image loading leaves the view as it
                // was.
                return;
            }           
        }
        
        /// <summary>
        /// Loads a bitmap from a URI, returning null for a null URI or when BitmapImage creation
        /// throws.
        /// </summary>
        private ImageSource GetImageSource(Uri pUri)
        {
            ImageSource imgSource = null;
            if (pUri == null)
                return imgSource;

            try
            {
                imgSource = new BitmapImage(pUri);
            }
            catch
            {
                imgSource = null;
            }

            return imgSource;
        }

        /// <summary>
        /// On a double-click over the Video tab, opens the current video outside the pane. It uses
        /// the player's MRL, or else the pipe inspection's resolved video; any failure is ignored.
        /// </summary>
        private void border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //If multiple clicks
            if (e.ClickCount !=2)
                return;

            try
            {
                TabItem tabItem = (TabItem)tab.SelectedItem;
                if (tabItem == null)
                    return;

                // Only the Video tab opens an outside player.
                if (tabItem.Header.ToString() != "Video")
                    return;

                string s = "";
                if (_mediaPlayer != null && _mediaPlayer.Media != null)
                {
                    s = _mediaPlayer.Media.Mrl;
                }

                // With no loaded media, the pipe inspection's video is resolved again through
                // GetUri.
                if (string.IsNullOrEmpty(s))
                {
                    if (m_pInspection != null)
                    {
                        string sName = m_pInspection.VideoName;
                        if (string.IsNullOrEmpty(sName))
                            return;

                        string sLocation = m_pInspection.VideoLocation;
                        Uri fileUri = GetUri(sLocation, sName);
                        if (fileUri == null)
                            return;

                        s = fileUri.ToString();

                    }
                }

                if (string.IsNullOrEmpty(s))
                    return;

                // Web addresses, checked without case, go to Windows Media Player when it is
                // installed at its standard path and otherwise to the shell's default handler.
                if (s.ToLower().StartsWith("http://") || s.ToLower().StartsWith("https://"))
                {

                    var wmplayer = @"C:\Program Files\Windows Media Player\wmplayer.exe";
                    // The path is checked before starting so a missing player falls back to the
                    // shell.
                    if (System.IO.File.Exists(wmplayer))
                    {
                        var startInfo = new ProcessStartInfo(wmplayer) { UseShellExecute = true };
                        startInfo.ArgumentList.Add(s);
                        Process.Start(startInfo);
                    }
                    else
                        Process.Start(new ProcessStartInfo(s) { UseShellExecute = true });
                }
                else
                {
                    // Local paths and other URIs open in their associated application through the
                    // shell.
                    Process.Start(new ProcessStartInfo(s) { UseShellExecute = true });
                }

            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Stops the ticks timer and detaches ticks_Tick; removing a handler that is not attached
        /// has no effect.
        /// </summary>
        public void StopTimer()
        {
            if (ticks != null)
            {
                ticks.Stop();
                // Detaching means a later Start on ticks would not reach ticks_Tick until the
                // handler is added again.
                ticks.Tick -= ticks_Tick;
            }
        }

        private void Element_MediaEnded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Double-clicking a list row seeks the slider and player to that row's distance and shows
        /// its image.
        /// </summary>
        private async void lstView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Clicks on empty list space carry no data context and are ignored.
            if (((FrameworkElement)e.OriginalSource).DataContext == null)
                return;

            //show image
            if (((FrameworkElement)e.OriginalSource).DataContext is CondtionDescription item)
            {
                if (item != null)
                {
                    if (m_rLength > 0 && timelineSlider.Maximum > 0)
                    {
                        // Distance is scaled to the slider range. Example: 30 of 120 with Maximum
                        // 120000 gives 30000.
                        double rSliderValue = item.Distance * timelineSlider.Maximum / m_rLength;
                        // Rows that map outside the slider range leave the view unchanged.
                        if (rSliderValue < 0 || rSliderValue > timelineSlider.Maximum)
                            return;

                        timelineSlider.Value = rSliderValue;
                        if (_mediaPlayer != null && _mediaPlayer.IsSeekable)
                        {
                            // The slider value is used directly as the player time in
                            // milliseconds.
                            _mediaPlayer.Time = (long)rSliderValue;
                        }

                        if (!string.IsNullOrEmpty(item.Image))
                        {
                            try
                            {
                                // A null URI or an unreadable file makes BitmapImage throw inside
                                // the try, and the current image stays.
                                ImageSource imgSource = new BitmapImage(GetUri(item.Image_Loc, item.Image, false));
                                if (imgSource != null)
                                {
                                    ddmImage.Source = imgSource;
                                }
                            }
                            catch
                            {
                                //ignore
                            }
                        }
                    }
                }
            }
        }
    }
}
