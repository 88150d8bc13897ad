/*
 * A WPF dialog that edits a private copy of HoloViewOptions: label toggles, defect-type filters, a
 * min/max defect score range, and which R&R methods are shown. The constructor copies the caller's
 * options, builds one checkbox per distinct method name, and loads everything into the controls
 * while m_bLoading is set. Checkbox, radio and score changes all funnel into RaiseOptionsChanged,
 * which reads every control back into Options and raises OptionsChanged so a listener can follow
 * edits live. Bulk buttons set the guard, change many controls, then raise once. Once the window
 * handle exists, Win32 calls remove the title-bar icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CyneTra.Core.Info;
namespace CyneTra.ArcGISProUI
{
    public partial class HoloOptions : Window
    {
        /// <summary>
        /// Win32 constants for the window-style, icon and frame calls made in RemoveWindowIcon.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_DLGMODALFRAME = 0x00000001;
        private const int WM_SETICON = 0x0080;
        private const int ICON_SMALL = 0;
        private const int ICON_BIG = 1;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOZORDER = 0x0004;
        private const int SWP_FRAMECHANGED = 0x0020;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int flags);

        /// <summary>
        /// While true, RaiseOptionsChanged and cmbScore_SelectionChanged return at once, so
        /// programmatic control updates neither fire one event per control nor re-enter the
        /// handlers.
        /// </summary>
        private bool m_bLoading = false;
        /// <summary>
        /// Sorted, de-duplicated names of every method that can be chosen; its Count is compared
        /// with the checked count to decide whether method filtering is on.
        /// </summary>
        private List<string> m_pDraftRehabMethods = new List<string>();

        /// <summary>
        /// Working copy updated in place by ReadOptionsFromControls, so a listener reading it
        /// inside OptionsChanged sees the current control state; the parameterless constructor
        /// leaves defaults.
        /// </summary>
        public HoloViewOptions Options
        {
            get;
            private set;
        } = new HoloViewOptions();

        public event EventHandler OptionsChanged;

        /// <summary>
        /// Handlers are attached after InitializeComponent because the named controls do not exist
        /// before it.
        /// </summary>
        public HoloOptions()
        {
            InitializeComponent();
            SourceInitialized += HoloOptions_SourceInitialized;
            SubscribeOptionChanges();
        }

        /// <summary>
        /// SourceInitialized is the first point at which the window has a native handle to modify.
        /// </summary>
        private void HoloOptions_SourceInitialized(object sender, EventArgs e)
        {
            RemoveWindowIcon();
        }

        private void RemoveWindowIcon()
        {
            IntPtr hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Without a native handle there is nothing to change, so the call does nothing.
            if (hWnd == IntPtr.Zero) { return; }

            // Both the small and big icons are cleared, since the title bar and the task switcher
            // can use different ones.
            SendMessage(hWnd, WM_SETICON, ICON_SMALL, IntPtr.Zero);
            SendMessage(hWnd, WM_SETICON, ICON_BIG, IntPtr.Zero);

            // Adding the dialog-frame extended style drops the icon from the caption, and
            // SWP_FRAMECHANGED makes the new frame take effect without moving, resizing or
            // reordering the window.
            int iExStyle = GetWindowLong(hWnd, GWL_EXSTYLE);
            SetWindowLong(hWnd, GWL_EXSTYLE, iExStyle | WS_EX_DLGMODALFRAME);
            SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0,
                SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER | SWP_FRAMECHANGED);
        }

        /// <summary>
        /// Chaining to this() ensures controls and subscriptions exist before ApplyOptions runs.
        /// For example, {" CIPP", "cipp", "", "Liner"} becomes ["CIPP", "Liner"]: the blank entry
        /// is dropped, the first spelling wins the case-insensitive Distinct, and a null argument
        /// gives an empty list.
        /// </summary>
        public HoloOptions(HoloViewOptions pOptions, IEnumerable<string> pDraftRehabMethods = null) : this()
        {
            m_pDraftRehabMethods = pDraftRehabMethods?
                                      .Where(item => !string.IsNullOrWhiteSpace(item))
                                      .Select(item => item.Trim())
                                      .Distinct(StringComparer.OrdinalIgnoreCase)
                                      .OrderBy(item => item)
                                      .ToList() ?? new List<string>();

            Options = CopyOptions(pOptions);
            ApplyOptions(Options);
        }

        /// <summary>
        /// A null source yields default options. The method list is copied with ToList, so the
        /// dialog and the caller never share one list instance.
        /// </summary>
        private static HoloViewOptions CopyOptions(HoloViewOptions pOptions)
        {
            HoloViewOptions oOptions = new HoloViewOptions();
            if (pOptions == null) { return oOptions; }

            oOptions.ShowDefectLabel = pOptions.ShowDefectLabel;
            oOptions.ShowDraftRehabLabel = pOptions.ShowDraftRehabLabel;
            oOptions.ShowDefectScoreLegend = pOptions.ShowDefectScoreLegend;
            oOptions.DraftRehabDisplayMode = pOptions.DraftRehabDisplayMode;
            oOptions.ShowStructuralDefects = pOptions.ShowStructuralDefects;
            oOptions.ShowOMDefects = pOptions.ShowOMDefects;
            oOptions.ShowConstructionDefects = pOptions.ShowConstructionDefects;
            oOptions.ShowMiscellaneousDefects = pOptions.ShowMiscellaneousDefects;
            oOptions.MinDefectScore = pOptions.MinDefectScore;
            oOptions.MaxDefectScore = pOptions.MaxDefectScore;
            oOptions.FilterDraftRehabMethods = pOptions.FilterDraftRehabMethods;
            oOptions.DraftRehabMethods = pOptions.DraftRehabMethods?.ToList() ?? new List<string>();
            oOptions.Normalize();

            return oOptions;
        }

        private void ApplyOptions(HoloViewOptions pOptions)
        {
            if (pOptions == null) { return; }

            // Setting IsChecked and SelectedIndex raises the controls' change events, so the guard
            // keeps loading from reading half-loaded controls back; finally clears it even if
            // loading throws.
            m_bLoading = true;
            try
            {
                chkShowDefectLabel.IsChecked = pOptions.ShowDefectLabel;
                chkShowDraftRehabLabel.IsChecked = pOptions.ShowDraftRehabLabel;
                chkShowDefectScoreLegend.IsChecked = pOptions.ShowDefectScoreLegend;
                // Each radio is checked only when the mode matches its value exactly.
                optShowMergedDraftRehab.IsChecked = pOptions.DraftRehabDisplayMode == HoloViewDraftRehabDisplayMode.Merged;
                optShowIndividualDraftRehab.IsChecked = pOptions.DraftRehabDisplayMode == HoloViewDraftRehabDisplayMode.IndividualItems;
                chkStructural.IsChecked = pOptions.ShowStructuralDefects;
                chkOM.IsChecked = pOptions.ShowOMDefects;
                chkConstruction.IsChecked = pOptions.ShowConstructionDefects;
                chkMiscellaneous.IsChecked = pOptions.ShowMiscellaneousDefects;
                // Score values are used directly as combo indexes, so item i stands for score i.
                cmbMinScore.SelectedIndex = pOptions.MinDefectScore;
                cmbMaxScore.SelectedIndex = pOptions.MaxDefectScore;
                PopulateDraftRehabMethods(pOptions);
            }
            finally
            {
                m_bLoading = false;
            }
        }

        private void PopulateDraftRehabMethods(HoloViewOptions pOptions)
        {
            lstDraftRehabMethods.Items.Clear();
            // The gray placeholder is not a CheckBox, so ReadSelectedDraftRehabMethods and
            // SetDraftRehabMethodSelection skip it through OfType.
            if (m_pDraftRehabMethods.Count < 1)
            {
                TextBlock oText = new TextBlock()
                {
                    Text = "No R&R methods found.",
                    Foreground = Brushes.Gray
                };
                lstDraftRehabMethods.Items.Add(oText);
                return;
            }

            List<string> oSelectedMethods = pOptions?.DraftRehabMethods ?? new List<string>();
            // When filtering is off, or no options were given, every method starts checked. With
            // filtering on and ["cipp"], only the "CIPP" box is checked, because the match ignores
            // case.
            bool bSelectAll = pOptions?.FilterDraftRehabMethods != true;

            foreach (string sMethod in m_pDraftRehabMethods)
            {
                CheckBox chk = new CheckBox()
                {
                    Content = sMethod,
                    Tag = sMethod,
                    Margin = new Thickness(0, 0, 12, 4),
                    IsChecked = bSelectAll || oSelectedMethods.Contains(sMethod, StringComparer.OrdinalIgnoreCase)
                };
                // Handlers are attached after IsChecked is set in the initializer, so creating the
                // box does not raise a change.
                chk.Checked += OptionControl_Changed;
                chk.Unchecked += OptionControl_Changed;
                lstDraftRehabMethods.Items.Add(chk);
            }
        }

        /// <summary>
        /// IsChecked == true treats an indeterminate (null) state as false.
        /// </summary>
        private void ReadOptionsFromControls()
        {
            Options.ShowDefectLabel = chkShowDefectLabel.IsChecked == true;
            Options.ShowDraftRehabLabel = chkShowDraftRehabLabel.IsChecked == true;
            Options.ShowDefectScoreLegend = chkShowDefectScoreLegend.IsChecked == true;
            // Only the individual-items radio is tested, so any other state maps to Merged.
            Options.DraftRehabDisplayMode = optShowIndividualDraftRehab.IsChecked == true ? HoloViewDraftRehabDisplayMode.IndividualItems : HoloViewDraftRehabDisplayMode.Merged;
            Options.ShowStructuralDefects = chkStructural.IsChecked == true;
            Options.ShowOMDefects = chkOM.IsChecked == true;
            Options.ShowConstructionDefects = chkConstruction.IsChecked == true;
            Options.ShowMiscellaneousDefects = chkMiscellaneous.IsChecked == true;
            // Math.Max turns -1 (no selection) into score 0.
            Options.MinDefectScore = Math.Max(0, cmbMinScore.SelectedIndex);
            Options.MaxDefectScore = Math.Max(0, cmbMaxScore.SelectedIndex);
            Options.DraftRehabMethods = ReadSelectedDraftRehabMethods();
            // Filtering is on only when some method is unchecked. With 3 methods and 2 checked, it
            // is on with those 2 names. With all 3 checked, it is off and the list is cleared.
            // With no methods available, 0 equals 0, so it is off. With all unchecked, it is on
            // with an empty list.
            Options.FilterDraftRehabMethods = Options.DraftRehabMethods.Count != m_pDraftRehabMethods.Count;
            if (Options.FilterDraftRehabMethods == false)
            {
                Options.DraftRehabMethods.Clear();
            }
            Options.Normalize();
        }

        private List<string> ReadSelectedDraftRehabMethods()
        {
            List<string> oMethods = lstDraftRehabMethods.Items
                                       .OfType<CheckBox>()
                                       .Where(item => item.IsChecked == true)
                                       .Select(item => item.Tag?.ToString())
                                       .Where(item => !string.IsNullOrWhiteSpace(item))
                                       .ToList();

            return oMethods;
        }

        /// <summary>
        /// Radios subscribe only to Checked, because selecting one unchecks the other and a single
        /// event per switch suffices. Method checkboxes are wired in PopulateDraftRehabMethods, and
        /// the score combos are handled by cmbScore_SelectionChanged.
        /// </summary>
        private void SubscribeOptionChanges()
        {
            chkShowDefectLabel.Checked += OptionControl_Changed;
            chkShowDefectLabel.Unchecked += OptionControl_Changed;
            chkShowDraftRehabLabel.Checked += OptionControl_Changed;
            chkShowDraftRehabLabel.Unchecked += OptionControl_Changed;
            chkShowDefectScoreLegend.Checked += OptionControl_Changed;
            chkShowDefectScoreLegend.Unchecked += OptionControl_Changed;
            optShowMergedDraftRehab.Checked += OptionControl_Changed;
            optShowIndividualDraftRehab.Checked += OptionControl_Changed;
            chkStructural.Checked += OptionControl_Changed;
            chkStructural.Unchecked += OptionControl_Changed;
            chkOM.Checked += OptionControl_Changed;
            chkOM.Unchecked += OptionControl_Changed;
            chkConstruction.Checked += OptionControl_Changed;
            chkConstruction.Unchecked += OptionControl_Changed;
            chkMiscellaneous.Checked += OptionControl_Changed;
            chkMiscellaneous.Unchecked += OptionControl_Changed;
        }

        private void OptionControl_Changed(object sender, RoutedEventArgs e)
        {
            RaiseOptionsChanged();
        }

        /// <summary>
        /// The guard suppresses the four individual change events; the single RaiseOptionsChanged
        /// runs after finally, once the guard is false again.
        /// </summary>
        private void SetDefectTypeSelection(bool bSelected)
        {
            m_bLoading = true;
            try
            {
                chkStructural.IsChecked = bSelected;
                chkOM.IsChecked = bSelected;
                chkConstruction.IsChecked = bSelected;
                chkMiscellaneous.IsChecked = bSelected;
            }
            finally
            {
                m_bLoading = false;
            }

            RaiseOptionsChanged();
        }

        /// <summary>
        /// Same pattern as SetDefectTypeSelection: one notification after all method boxes are set.
        /// </summary>
        private void SetDraftRehabMethodSelection(bool bSelected)
        {
            m_bLoading = true;
            try
            {
                foreach (CheckBox chk in lstDraftRehabMethods.Items.OfType<CheckBox>())
                {
                    chk.IsChecked = bSelected;
                }
            }
            finally
            {
                m_bLoading = false;
            }

            RaiseOptionsChanged();
        }

        private void RaiseOptionsChanged()
        {
            if (m_bLoading) { return; }

            ReadOptionsFromControls();
            OptionsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps min at or below max by moving the other combo. With min 2 and max 4, choosing max
        /// 1 gives iMin 2 &gt; iMax 1; the sender is the max combo, so min is set to 1. The guard
        /// stops that second SelectionChanged from re-entering.
        /// </summary>
        private void cmbScore_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_bLoading) { return; }

            int iMin = Math.Max(0, cmbMinScore.SelectedIndex);
            int iMax = Math.Max(0, cmbMaxScore.SelectedIndex);
            if (iMin > iMax)
            {
                m_bLoading = true;
                try
                {
                    if (ReferenceEquals(sender, cmbMinScore))
                    {
                        cmbMaxScore.SelectedIndex = iMin;
                    }
                    else
                    {
                        cmbMinScore.SelectedIndex = iMax;
                    }
                }
                finally
                {
                    m_bLoading = false;
                }
            }

            RaiseOptionsChanged();
        }

        private void btnSelectAllDefectTypes_Click(object sender, RoutedEventArgs e)
        {
            SetDefectTypeSelection(true);
        }

        private void btnClearDefectTypes_Click(object sender, RoutedEventArgs e)
        {
            SetDefectTypeSelection(false);
        }

        private void btnSelectAllDraftRehabMethods_Click(object sender, RoutedEventArgs e)
        {
            SetDraftRehabMethodSelection(true);
        }

        private void btnClearDraftRehabMethods_Click(object sender, RoutedEventArgs e)
        {
            SetDraftRehabMethodSelection(false);
        }

        /// <summary>
        /// Reading the controls again here makes Options current even if no change event fired
        /// before OK.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ReadOptionsFromControls();
            DialogResult = true;
            Close();
        }
    }
}
