/*
 * WPF user control that puts a Windows Forms control inside its grid. It does this through a
 * WindowsFormsHost, and the hosted control is taken from DocWinProperty.Instance. A static slot
 * holds one view: the constructor fills it only when empty, and the Instance getter creates a view
 * lazily.
 */
using System.Windows.Controls;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Interaction logic for DockPanePropertyView.xaml
    /// </summary>
    public partial class DockPanePropertyView : UserControl
    {
        private static DockPanePropertyView m_pInstance = null;

        public DockPanePropertyView()
        {
            // Only the first view created takes the slot.
            if (m_pInstance == null) m_pInstance = this;
            InitializeComponent();

            SetDocWinControl();
        }

        public static DockPanePropertyView Instance
        {
            get
            {
                // The constructor stores the new view in the slot first, so this assignment stores
                // that same object again.
                if (m_pInstance == null) m_pInstance = new DockPanePropertyView();
                return m_pInstance;
            }
            set
            {
                // Setting null empties the slot, so the next get builds a fresh view.
                m_pInstance = value;
            }
        }

        private void SetDocWinControl()
        {
            // Clearing first leaves the host as the grid's only child.
            this.gridProperty.Children.Clear();
            System.Windows.Forms.Integration.WindowsFormsHost host = new System.Windows.Forms.Integration.WindowsFormsHost();
            host.Child = CyneTra.AssetModule.DocWinProperty.Instance;
            this.gridProperty.Children.Add(host);
        }
    }
}
