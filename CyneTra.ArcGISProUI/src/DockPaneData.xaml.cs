/*
 * The WPF view of the Data Explorer pane, which hosts the shared Windows Forms DocWinData control
 * inside its grid through a WindowsFormsHost. The first view built is kept in a static field, and
 * the Instance getter creates a view on demand when none exists.
 */
using System.Windows;
using System.Windows.Controls;

using System.Text.Json;
using Newtonsoft.Json;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Interaction logic for DockPaneData.xaml
    /// </summary>
    public partial class DockPaneDataView : UserControl
    {
        /// <summary>
        /// Only the first constructed view is stored; later constructions do not replace it, though
        /// the setter can.
        /// </summary>
        private static DockPaneDataView? m_pInstance;
        public DockPaneDataView()
        {
            if (m_pInstance == null)
                m_pInstance = this;
            InitializeComponent();
            SetDocWinControl();
        }

        public static DockPaneDataView? Instance
        {
            get
            {
                // The constructor it calls stores itself in m_pInstance, so this returns that new
                // view.
                if (m_pInstance == null)
                    m_pInstance = new DockPaneDataView();
                return m_pInstance;
            }
            set
            {
                m_pInstance = value;
            }
        }

        #region Private Methds
        /// <summary>
        /// Uses this view's own grid. The grid is
        /// cleared first, so repeated calls leave a single host.
        /// </summary>
        private void SetDocWinControl()
        {
            gridData.Children.Clear();
            // WindowsFormsHost lets the Windows Forms DocWinData control sit inside the WPF grid.
            System.Windows.Forms.Integration.WindowsFormsHost oWinHost = new System.Windows.Forms.Integration.WindowsFormsHost();
            oWinHost.Child = CyneTra.AssetModule.DocWinData.Instance;
            gridData.Children.Add(oWinHost);
        }
        #endregion
    }
}
