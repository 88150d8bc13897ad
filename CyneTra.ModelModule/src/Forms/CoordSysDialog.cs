using System;
using System.Globalization;
using System.Windows.Forms;
using ArcGIS.Core.Geometry;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Picks a coordinate system by its well-known ID for the new geodatabase and Twin Builder.
    /// SpatialReference stays null unless a valid ID is accepted with OK.
    /// </summary>
    public partial class CoordSysDialog : Form
    {
        public CoordSysDialog()
        {
            InitializeComponent();
        }

        public SpatialReference SpatialReference { get; private set; }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!int.TryParse(txtWkid.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int nWkid) || nWkid <= 0)
            {
                MessageBox.Show("Enter the WKID of a coordinate system.", "Coordinate System");
                return;
            }
            SpatialReference = SpatialReferenceBuilder.CreateSpatialReference(nWkid);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
