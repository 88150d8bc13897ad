#nullable disable
namespace CyneTra.AssetModule.Utl
{
    partial class frmExportToGIS
    {
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmExportToGIS
            // 
            this.Name = "frmExportToGIS";
            this.Text = "Export to GIS";
            this.ResumeLayout(false);
        }
    }
}
