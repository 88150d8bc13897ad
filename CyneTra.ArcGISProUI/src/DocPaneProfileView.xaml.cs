/*
 * Hosts a HelixToolkit 3D view of pipe and manhole inspections next to a LibVLC video player, and
 * swaps the two panes between a side-by-side and a stacked arrangement. The constructor builds the
 * video engine and the timers. The Loaded handler then hooks viewport, grid and video-view events,
 * detaching each one first so repeated Loaded events never double-subscribe. Camera and size
 * changes fan out to the Schedule* methods that reposition 2D overlays. Camera changes also
 * restart a 120 ms debounce timer that redraws the pipe while keeping the view. Defect visuals go
 * into replaceable 3D layers, and the back-shadow and arc overlay lists are emptied together.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.IO;
using System.Net.Http;
using System.Windows.Threading;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Survey;
using HelixToolkit.Wpf;
using Prism.Events;
using Prism.Ioc;
using LibVLCSharp.Shared;
using LibVLCSharp.WPF;
using System.Reflection;
using CyneTra.AquaView.WebHost;
using System.Windows.Interop;
using WinInput = System.Windows.Input;


namespace CyneTra.ArcGISProUI
{
  /// <summary>
  /// Interaction logic for DocPaneProfileView.xaml
  /// </summary>
  public partial class DocPaneProfileView : UserControl
  {
    private const string DraftRehabMapLayerName = "PipeDraftRehab";

    #region Fields

    /// <summary>
    /// Set in the constructor and again on every Loaded, so it refers to the view most recently
    /// constructed or loaded.
    /// </summary>
    private static DocPaneProfileView m_pInstance;

    Dictionary<string, DefectCode> m_pPipeDefectCodeDict = null;
    Dictionary<string, DefectCode> m_pManholeDefectCodeDict = null;
    /// <summary>
    /// This and the lookups below are keyed by the defect description object itself, so per-defect
    /// visuals, inspections, survey lengths and ids are found by that reference.
    /// </summary>
    private readonly Dictionary<CondtionDescription, DefectVisualState> m_pDefectVisualStates = new Dictionary<CondtionDescription, DefectVisualState>();
    private readonly Dictionary<int, SolidColorBrush> m_pDefectScoreBrushes = new Dictionary<int, SolidColorBrush>();
    private bool _defectLegendColorsInitialized = false;
    private readonly Dictionary<CondtionDescription, Inspection> m_pDefectInspectionLookup = new Dictionary<CondtionDescription, Inspection>();
    private readonly Dictionary<CondtionDescription, double> m_pDefectSurveyLengthLookup = new Dictionary<CondtionDescription, double>();
    private readonly Dictionary<CondtionDescription, long> m_pDefectInspectionIdLookup = new Dictionary<CondtionDescription, long>();
    private readonly Dictionary<CondtionDescription, long> m_pDefectConditionIdLookup = new Dictionary<CondtionDescription, long>();
    private readonly Dictionary<DraftRehabResult, DraftRehabVisualState> m_pDraftRehabVisualStates = new Dictionary<DraftRehabResult, DraftRehabVisualState>();
    private List<DraftRehabResult> m_pManholeDraftRehabs = new List<DraftRehabResult>();
    private List<DraftRehabResult> m_pCurrentPipeDraftRehabs = new List<DraftRehabResult>();
    private readonly Dictionary<long, InspectionOverlayVisualState> _inspectionOverlayVisualStates = new Dictionary<long, InspectionOverlayVisualState>();
    /// <summary>
    /// While these layers are null, AddBackPipeDefectVisual and AddFrontPipeDefectVisual put
    /// visuals straight into sortingVisual1; ResetPipeDefectVisualLayers replaces all three with
    /// new empty layers.
    /// </summary>
    private ModelVisual3D _pipeBackDefectLayer = null;
    private ModelVisual3D _pipeFrontDefectLayer = null;
    private ModelVisual3D _pipeDraftRehabLayer = null;
    /// <summary>
    /// These four overlay collections are filled by the Add*Overlay methods and emptied together by
    /// ClearPipeBackShadowOverlay.
    /// </summary>
    private readonly List<PipeBackShadowOverlay> _pipeBackShadowOverlays = new List<PipeBackShadowOverlay>();
    private readonly List<ManholeBackShadowOverlay> _manholeBackShadowOverlays = new List<ManholeBackShadowOverlay>();
    private readonly List<ManholeScreenArcOverlay> _manholeScreenArcOverlays = new List<ManholeScreenArcOverlay>();
    private readonly Dictionary<TubeVisual3D, ManholeBackShadowOverlay> _manholeBackShadowOverlayByVisual = new Dictionary<TubeVisual3D, ManholeBackShadowOverlay>();
    private string _currentUpstreamManholeId = string.Empty;
    private string _currentDownstreamManholeId = string.Empty;
    private string _currentPipeInspectionName = string.Empty;
    private string _loadedPipeInspectionDataPipeId = string.Empty;
    private string _loadedPipeDraftRehabPipeId = string.Empty;
    private string _loadedPipeDraftRehabInspectionName = string.Empty;
    private HoloViewDraftRehabDisplayMode? _loadedPipeDraftRehabDisplayMode = null;
    private CondtionDescription m_pSelectedDefect = null;
    private DraftRehabResult m_pSelectedDraftRehab = null;
    private bool _pipeDistanceScaleUpdatePending = false;
    private bool _manholeInspectionOverlayUpdatePending = false;
    private bool _pipeBackShadowOverlayUpdatePending = false;
    private bool _pipeClockReferenceUpdatePending = false;
    private bool _isPortraitHoloLayout = false;
    private TextBlock _pipeClockReferenceLeftLabel = null;
    private TextBlock _pipeClockReferenceRightLabel = null;
    private TextBlock _manholeClockReferenceLabel = null;
    private TextBlock _manholeTopClockReferenceLabel = null;
    private Line _manholeClockReferenceHand = null;
    private Polyline _manholeBottomFrontRim = null;
    private Point3D? _manholeClockReferenceCenterPoint = null;
    private Point3D? _manholeClockReferenceRimPoint = null;
    private double? _manholeTopOpeningRadius = null;
    private double? _manholeTopOpeningZ = null;
    private double? _manholeBottomOpeningRadius = null;
    private double? _manholeBottomOpeningZ = null;
    private bool _suppressTimelineSeek = false;
    private bool _updatingTimelineFromPlayer = false;
    private bool _allowVideoPlayback = false;
    private double? _overridePipeVisibilitySpinAngle = null;
    private bool _suppressPipeVisibilityRedraw = false;
    /// <summary>
    /// Compared against DateTime.UtcNow by the redraw scheduler and timer; MinValue means no
    /// hold-off is in force.
    /// </summary>
    private DateTime _ignorePipeVisibilityRedrawUntil = DateTime.MinValue;
    /// <summary>
    /// Debounce timer for visibility redraws; its interval of 120 ms is set in the constructor.
    /// </summary>
    private readonly DispatcherTimer _pipeVisibilityRedrawTimer = new DispatcherTimer();
    private bool _preservePipeViewDuringDraw = false;
    private bool _libVlcAvailable = false;
    private bool _videoAttachmentRequested = false;
    private bool _mediaReachedEnd = false;
    private bool _loadingHoloViewOptions = false;
    private HoloViewOptions _holoViewOptions = new HoloViewOptions();
    private bool _showPlaybackMarker = false;
    private long? _pendingMediaSeekTime = null;
    private bool _isProcessingMediaSeek = false;
    private CondtionDescription _pendingDefectTimelineSync = null;
    /// <summary>
    /// Given a 300 ms interval in the constructor, with ManholeSingleClickTimer_Tick as its
    /// handler.
    /// </summary>
    private readonly DispatcherTimer _manholeSingleClickTimer = new DispatcherTimer();
    private string _pendingSingleClickManholeId = string.Empty;
    private int _defectFlashRequest = 0;
    private int _draftRehabFlashRequest = 0;

    private Inspection m_pInspection = null;
    private FaultViewPipe m_pFaultViewPipe = null;

    double m_rPipeLength = 0.0;
    /// <summary>
    /// The constructor attaches the handler named ticks_Tick to this 200 ms timer; the separate
    /// ticks field below is not wired in the constructor.
    /// </summary>
    private DispatcherTimer timer;
    private timerTick tick;
    double m_rLength = 0.0;
    double m_rLastTime = 0.0;
    bool m_bUSUnit = true;

    private bool _pauseOnNextPlayingForPreview = false;

    private ViewCubeVisual3D _viewCubeVisual = null;
    private int _pendingViewCubeFitRequest = 0;
    double _pipeSpinAngle = 0.0;
    double _pipeInternalHorizontalOffset = 0.0;
    int _minScoreFilter = 0;
    int _maxScoreFilter = 5;
    bool _updatingScoreFilterControls = false;
    List<Inspection> m_pCurrentPipeInspections = new List<Inspection>();
    List<ManholeInspection> m_pCurrentManholeInspections = new List<ManholeInspection>();
    ManholeInspection m_pManholeInspection = null;
    bool m_bDrawJunction = false;
    private readonly object _mediaUriCacheLock = new object();
    /// <summary>
    /// Keys compare case-insensitively, so paths differing only in letter case share one entry;
    /// _mediaUriCacheLock is the lock object paired with it.
    /// </summary>
    private readonly Dictionary<string, Uri> _mediaUriCache = new Dictionary<string, Uri>(StringComparer.OrdinalIgnoreCase);
    private int _videoAssignmentRequestId = 0;
    private int _pipeEndpointLabelRequestId = 0;

    DispatcherTimer ticks = new DispatcherTimer();
    private LibVLC _libVLC;
    private LibVLCSharp.Shared.MediaPlayer _mediaPlayer;

    #endregion

    public DocPaneProfileView()
    {
      m_pInstance = this;

      // InitializeComponent must run before InitializeVideoPlayer, because the video setup and its
      // failure path touch the XAML elements myVideoView and NoVideoMessage.
      InitializeComponent();

      InitializeVideoPlayer();
      _manholeSingleClickTimer.Interval = TimeSpan.FromMilliseconds(300);
      _manholeSingleClickTimer.Tick += ManholeSingleClickTimer_Tick;
      _pipeVisibilityRedrawTimer.Interval = TimeSpan.FromMilliseconds(120);
      _pipeVisibilityRedrawTimer.Tick += PipeVisibilityRedrawTimer_Tick;

      // Initialize the WPF timer
      timer = new DispatcherTimer();
      timer.Interval = TimeSpan.FromMilliseconds(200);
      timer.Tick += ticks_Tick;

      // Subscribe to the Loaded event so the ViewPort size is known and rendering transforms are active.
      Loaded += DocPaneProfileView_Loaded;
      Unloaded += DocPaneProfileView_Unloaded;

      SetNoVideoOverlayVisibility(false);
      InitializeDefectLegendColors();


    }

    /// <summary>
    /// Initializes LibVLC from a bundled folder when one is found, or else lets LibVLCSharp search
    /// its default locations. On success it creates the player, attaches it to the view and
    /// subscribes to the player events. Any exception leaves the player and engine null, marks
    /// video unavailable, logs the failure and shows the "Video engine unavailable" overlay.
    /// </summary>
    private void InitializeVideoPlayer()
    {
      try
      {
        string libVlcDirectory = ResolveLibVlcDirectory();
        if (!string.IsNullOrWhiteSpace(libVlcDirectory))
        {
          string pluginPath = System.IO.Path.Combine(libVlcDirectory, "plugins");
          // The directory returned by ResolveLibVlcDirectory already has a plugins folder, so this
          // check passes whenever that path is taken; the environment variable and the
          // --plugin-path option both point LibVLC at it.
          if (Directory.Exists(pluginPath))
            Environment.SetEnvironmentVariable("VLC_PLUGIN_PATH", pluginPath);

          LibVLCSharp.Shared.Core.Initialize(libVlcDirectory);
          _libVLC = new LibVLC(new[] { $"--plugin-path={pluginPath}" });
        }
        else
        {
          LibVLCSharp.Shared.Core.Initialize(null);
          _libVLC = new LibVLC();
        }

        _mediaPlayer = new LibVLCSharp.Shared.MediaPlayer(_libVLC);
        // The request flag is raised before RefreshVideoViewAttachment so that this call, and the
        // later calls from Loaded, visibility and size changes, know the player should be
        // attached.
        _videoAttachmentRequested = true;
        RefreshVideoViewAttachment();

        _mediaPlayer.LengthChanged += MediaPlayer_LengthChanged;
        _mediaPlayer.PositionChanged += MediaPlayer_PositionChanged;
        _mediaPlayer.EndReached += MediaPlayer_EndReached;
        _mediaPlayer.EncounteredError += MediaPlayer_EncounteredError;
        _mediaPlayer.Playing += MediaPlayer_Playing;
        _mediaPlayer.Paused += MediaPlayer_Paused;
        _mediaPlayer.Stopped += MediaPlayer_Stopped;
        _mediaPlayer.TimeChanged += MediaPlayer_TimeChanged;
        _libVlcAvailable = true;
      }
      catch (Exception ex)
      {
        _libVlcAvailable = false;
        _videoAttachmentRequested = false;
        _mediaPlayer = null;
        _libVLC = null;
        // Clears any player that RefreshVideoViewAttachment may have assigned before the exception
        // was thrown.
        myVideoView.MediaPlayer = null;
        LogHoloViewIssue("LibVLC initialization failed", ex);
        NoVideoMessage.Text = "Video engine unavailable";
        SetNoVideoOverlayVisibility(true);
      }
    }

    /// <summary>
    /// Checks up to three candidate folders in order and returns the first one holding both
    /// libvlc.dll and a plugins subfolder, or null if none qualifies. For a 64-bit process the
    /// candidates are &lt;assembly folder&gt;\libvlc\win-x64, then &lt;assembly
    /// folder&gt;\Install\libvlc\win-x64, then &lt;application base&gt;\libvlc\win-x64.
    /// </summary>
    private static string ResolveLibVlcDirectory()
    {
      string assemblyDirectory = System.IO.Path.GetDirectoryName(typeof(DocPaneProfileView).Assembly.Location);
      // Assembly.Location is an empty string for assemblies loaded from bytes, so there is no
      // folder to probe in that case.
      if (string.IsNullOrWhiteSpace(assemblyDirectory))
        return null;

      string architecture = Environment.Is64BitProcess ? "win-x64" : "win-x86";
      string[] candidates =
      {
        System.IO.Path.Combine(assemblyDirectory, "libvlc", architecture),
        System.IO.Path.Combine(assemblyDirectory, "Install", "libvlc", architecture),
        System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libvlc", architecture)
      };

      return candidates.FirstOrDefault(path =>
        File.Exists(System.IO.Path.Combine(path, "libvlc.dll")) &&
        Directory.Exists(System.IO.Path.Combine(path, "plugins")));
    }

    /// <summary>
    /// Appends a millisecond timestamp and the message to AquaTwin-HoloView.log in the user temp
    /// folder. The exception text follows on the next line, or a blank line when ex is null. Any
    /// I/O error is swallowed, so this is callable from catch blocks without throwing again.
    /// </summary>
    private static void LogHoloViewIssue(string message, Exception ex = null)
    {
      try
      {
        string logPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "AquaTwin-HoloView.log");
        File.AppendAllText(logPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}{ex}{Environment.NewLine}");
      }
      catch
      {
        // Diagnostics are best-effort only.
      }
    }

    /// <summary>
    /// A frozen brush is immutable, can be shared across threads and needs no change tracking,
    /// which suits brushes that are created once and reused.
    /// </summary>
    private static SolidColorBrush CreateFrozenBrush(Color color)
    {
      SolidColorBrush brush = new SolidColorBrush(color);
      brush.Freeze();
      return brush;
    }

    /// <summary>
    /// The pipe inspection takes precedence: the manhole inspection id is shown only when no pipe
    /// inspection is current, and the text is cleared when neither is set.
    /// </summary>
    private void UpdateVideoInspectionIndicator()
    {
      if (txtVideoInspectionId == null)
        return;

      if (m_pInspection != null)
        txtVideoInspectionId.Text = $"Inspection {m_pInspection.InspectionID}";
      else if (m_pManholeInspection != null)
        txtVideoInspectionId.Text = $"Inspection {m_pManholeInspection.InspectionID}";
      else
        txtVideoInspectionId.Text = string.Empty;
    }

    /// <summary>
    /// Only new empty layer objects are created here; the previous layers are not removed from any
    /// parent by this method. It also empties all overlay lists and the overlay canvas.
    /// </summary>
    private void ResetPipeDefectVisualLayers()
    {
      _pipeBackDefectLayer = new ModelVisual3D();
      _pipeFrontDefectLayer = new ModelVisual3D();
      _pipeDraftRehabLayer = new ModelVisual3D();
      ClearPipeBackShadowOverlay();
    }

    private void ClearPipeBackShadowOverlay()
    {
      _pipeBackShadowOverlays.Clear();
      _manholeBackShadowOverlays.Clear();
      _manholeScreenArcOverlays.Clear();
      _manholeBackShadowOverlayByVisual.Clear();
      // The null-conditional skips clearing when the XAML canvas is not available.
      pipeBackShadowOverlayCanvas?.Children.Clear();
    }

    private void AddBackPipeDefectVisual(Visual3D visual)
    {
      if (visual == null)
        return;

      (_pipeBackDefectLayer ?? sortingVisual1).Children.Add(visual);
    }

    private void AddFrontPipeDefectVisual(Visual3D visual)
    {
      if (visual == null)
        return;

      (_pipeFrontDefectLayer ?? sortingVisual1).Children.Add(visual);
    }

    /// <summary>
    /// A path needs at least two points to form a line, so shorter or null paths and a null stroke
    /// are silently dropped.
    /// </summary>
    private void AddBackPipeDefectOverlay(Point3DCollection path, System.Windows.Media.Brush stroke, double thickness)
    {
      if (path == null || path.Count < 2 || stroke == null)
        return;

      _pipeBackShadowOverlays.Add(new PipeBackShadowOverlay
      {
        Path = path,
        Stroke = stroke,
        Thickness = thickness
      });
    }

    /// <summary>
    /// Returns the stored overlay, or null when the input is rejected, so callers can keep a
    /// reference to it.
    /// </summary>
    private ManholeBackShadowOverlay AddBackManholeDefectOverlay(Point3DCollection path, System.Windows.Media.Brush stroke, double thickness)
    {
      if (path == null || path.Count < 2 || stroke == null)
        return null;

      ManholeBackShadowOverlay overlay = new ManholeBackShadowOverlay
      {
        Path = path,
        Stroke = stroke,
        Thickness = thickness
      };
      _manholeBackShadowOverlays.Add(overlay);
      return overlay;
    }

    /// <summary>
    /// Same validation as the other overlay adders; FrontHalf records which half of the arc the
    /// path belongs to.
    /// </summary>
    private ManholeScreenArcOverlay AddManholeScreenArcOverlay(Point3DCollection path, System.Windows.Media.Brush stroke, double thickness, bool frontHalf)
    {
      if (path == null || path.Count < 2 || stroke == null)
        return null;

      ManholeScreenArcOverlay overlay = new ManholeScreenArcOverlay
      {
        Path = path,
        Stroke = stroke,
        Thickness = thickness,
        FrontHalf = frontHalf
      };
      _manholeScreenArcOverlays.Add(overlay);
      return overlay;
    }

    private void DocPaneProfileView_Loaded(object sender, RoutedEventArgs e)
    {
      m_pInstance = this;
      InitializeDefectLegendColors();
      ApplySavedHoloViewOptions();
      UpdatePipeSpinAngleLabel();
      UpdateScoreFilterFromControls();
      AttachViewCubeFitHandler();

      // Listen for camera movements so we can map sphere-window coordinates into 3D
      viewPort1.CameraChanged -= ViewPort1_CameraChanged;
      viewPort1.CameraChanged += ViewPort1_CameraChanged;
      viewPort1.SizeChanged -= ViewPort1_SizeChanged;
      viewPort1.SizeChanged += ViewPort1_SizeChanged;
      MainGrid.SizeChanged -= MainGrid_SizeChanged;
      MainGrid.SizeChanged += MainGrid_SizeChanged;
      myVideoView.Loaded -= MyVideoView_Loaded;
      myVideoView.Loaded += MyVideoView_Loaded;
      myVideoView.IsVisibleChanged -= MyVideoView_IsVisibleChanged;
      myVideoView.IsVisibleChanged += MyVideoView_IsVisibleChanged;
      myVideoView.SizeChanged -= MyVideoView_SizeChanged;
      myVideoView.SizeChanged += MyVideoView_SizeChanged;
      SchedulePipeDistanceScalePositionUpdate();

      RefreshVideoViewAttachment();
      UpdateResponsiveHoloLayout();
      // ContextIdle priority defers the pending request until layout and rendering have settled,
      // so the viewport has a real size when it runs.
      Dispatcher.BeginInvoke(new Action(ProcessPendingHoloViewRequest), DispatcherPriority.ContextIdle);
    }

    private void MainGrid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      UpdateResponsiveHoloLayout();
    }

    private void MyVideoView_Loaded(object sender, RoutedEventArgs e)
    {
      RefreshVideoViewAttachment();
    }

    private void MyVideoView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      RefreshVideoViewAttachment();
    }

    private void MyVideoView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      RefreshVideoViewAttachment();
    }

    /// <summary>
    /// Chooses a stacked (portrait) layout when the grid is taller than it is wide and side-by-side
    /// otherwise. A zero width or height counts as landscape. It does nothing if the grid has fewer
    /// than three rows or columns, or if any named element is missing.
    /// </summary>
    private void UpdateResponsiveHoloLayout()
    {
      if (MainGrid == null || MainGrid.ColumnDefinitions.Count < 3 ||
          MainGrid.RowDefinitions.Count < 3 || HoloViewHostGrid == null ||
          HoloViewSplitter == null || pnlRightMenu == null)
      {
        return;
      }

      bool isPortrait = MainGrid.ActualWidth > 0 && MainGrid.ActualHeight > 0 &&
        MainGrid.ActualWidth < MainGrid.ActualHeight;
      // Returning when the orientation is unchanged keeps sizes the user dragged with the splitter
      // from being reset on every SizeChanged. Because the field starts false, the first landscape
      // pass returns here and the XAML sizes stay in effect.
      if (isPortrait == _isPortraitHoloLayout)
        return;

      _isPortraitHoloLayout = isPortrait;

      // Example: a 600x900 grid is portrait. The right menu moves to row 2 and gets 2 of the 5
      // star shares of height, with a minimum of 160 px. The splitter becomes a 5 px row resizing
      // rows, and columns 1 and 2 collapse to zero.
      if (isPortrait)
      {
        MainGrid.ColumnDefinitions[0].Width = new GridLength(1.0, GridUnitType.Star);
        MainGrid.ColumnDefinitions[1].Width = new GridLength(0);
        MainGrid.ColumnDefinitions[2].Width = new GridLength(0);
        MainGrid.ColumnDefinitions[2].MinWidth = 0;

        MainGrid.RowDefinitions[0].Height = new GridLength(3.0, GridUnitType.Star);
        MainGrid.RowDefinitions[1].Height = new GridLength(5);
        MainGrid.RowDefinitions[2].Height = new GridLength(2.0, GridUnitType.Star);
        MainGrid.RowDefinitions[2].MinHeight = 160;

        Grid.SetColumn(HoloViewHostGrid, 0);
        Grid.SetRow(HoloViewHostGrid, 0);
        Grid.SetColumnSpan(HoloViewHostGrid, 1);

        Grid.SetColumn(HoloViewSplitter, 0);
        Grid.SetRow(HoloViewSplitter, 1);
        HoloViewSplitter.Width = double.NaN;
        HoloViewSplitter.Height = 5;
        HoloViewSplitter.HorizontalAlignment = HorizontalAlignment.Stretch;
        HoloViewSplitter.VerticalAlignment = VerticalAlignment.Stretch;
        HoloViewSplitter.ResizeDirection = GridResizeDirection.Rows;

        Grid.SetColumn(pnlRightMenu, 0);
        Grid.SetRow(pnlRightMenu, 2);
      }
      else
      {
        // Landscape restores a 5 px splitter column that resizes columns and a 220 px menu column
        // with a 5 px minimum, and collapses rows 1 and 2.
        MainGrid.ColumnDefinitions[0].Width = new GridLength(1.0, GridUnitType.Star);
        MainGrid.ColumnDefinitions[1].Width = new GridLength(5);
        MainGrid.ColumnDefinitions[2].Width = new GridLength(220);
        MainGrid.ColumnDefinitions[2].MinWidth = 5;

        MainGrid.RowDefinitions[0].Height = new GridLength(1.0, GridUnitType.Star);
        MainGrid.RowDefinitions[1].Height = new GridLength(0);
        MainGrid.RowDefinitions[2].Height = new GridLength(0);
        MainGrid.RowDefinitions[2].MinHeight = 0;

        Grid.SetColumn(HoloViewHostGrid, 0);
        Grid.SetRow(HoloViewHostGrid, 0);
        Grid.SetColumnSpan(HoloViewHostGrid, 1);

        Grid.SetColumn(HoloViewSplitter, 1);
        Grid.SetRow(HoloViewSplitter, 0);
        HoloViewSplitter.Width = 5;
        HoloViewSplitter.Height = double.NaN;
        HoloViewSplitter.HorizontalAlignment = HorizontalAlignment.Stretch;
        HoloViewSplitter.VerticalAlignment = VerticalAlignment.Stretch;
        HoloViewSplitter.ResizeDirection = GridResizeDirection.Columns;

        Grid.SetColumn(pnlRightMenu, 2);
        Grid.SetRow(pnlRightMenu, 0);
      }

      // Moving the panes changes the viewport's screen position and size, so every projected
      // overlay and the video attachment must be recomputed.
      SchedulePipeDistanceScalePositionUpdate();
      ScheduleManholeInspectionOverlayUpdate();
      SchedulePipeBackShadowOverlayUpdate();
      SchedulePipeClockReferencePositionUpdate();
      RefreshVideoViewAttachment();
    }

    /// <summary>
    /// A camera move changes every 3D-to-screen projection, so all overlays are rescheduled; only
    /// camera moves trigger the visibility redraw.
    /// </summary>
    private void ViewPort1_CameraChanged(object sender, RoutedEventArgs e)
    {
      SchedulePipeDistanceScalePositionUpdate();
      ScheduleManholeInspectionOverlayUpdate();
      SchedulePipeBackShadowOverlayUpdate();
      SchedulePipeClockReferencePositionUpdate();
      SchedulePipeVisibilityRedraw();
    }

    /// <summary>
    /// Restarting the timer debounces the redraw: a burst of camera changes within 120 ms of each
    /// other yields a single redraw 120 ms after the last one. Nothing is scheduled while redraws
    /// are suppressed, during the hold-off window, or when there is no pipe source.
    /// </summary>
    private void SchedulePipeVisibilityRedraw()
    {
      if (_suppressPipeVisibilityRedraw || DateTime.UtcNow < _ignorePipeVisibilityRedrawUntil || !HasPipeHoloSource())
        return;

      _pipeVisibilityRedrawTimer.Stop();
      _pipeVisibilityRedrawTimer.Start();
    }

    private void PipeVisibilityRedrawTimer_Tick(object sender, EventArgs e)
    {
      // Stopping first makes each scheduled redraw fire once. The guards are checked again because
      // suppression, the hold-off or the source may have changed during the wait.
      _pipeVisibilityRedrawTimer.Stop();
      if (_suppressPipeVisibilityRedraw || DateTime.UtcNow < _ignorePipeVisibilityRedrawUntil || !HasPipeHoloSource())
        return;

      RedrawInspectionPreservingView(false);
    }

    /// <summary>
    /// In junction mode a manhole inspection or a fault-view pipe is needed; otherwise a pipe
    /// inspection or a fault-view pipe is needed.
    /// </summary>
    private bool HasPipeHoloSource()
    {
      return (m_bDrawJunction && (m_pManholeInspection != null || m_pFaultViewPipe != null)) ||
        (!m_bDrawJunction && (m_pInspection != null || m_pFaultViewPipe != null));
    }

    /// <summary>
    /// A viewport resize repositions the distance scale, back-shadow overlay and clock reference.
    /// It neither reschedules the manhole inspection overlay nor triggers a visibility redraw.
    /// </summary>
    private void ViewPort1_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      SchedulePipeDistanceScalePositionUpdate();
      SchedulePipeBackShadowOverlayUpdate();
      SchedulePipeClockReferencePositionUpdate();
    }
  }
}
