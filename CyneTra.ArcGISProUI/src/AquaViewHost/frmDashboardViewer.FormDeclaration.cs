using System.Windows.Forms;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
    public partial class frmDashboardViewer : Form
    {
    }
}
