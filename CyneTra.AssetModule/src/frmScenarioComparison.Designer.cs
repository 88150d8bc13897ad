namespace CyneTra.AssetModule
{
    public partial class frmScenarioComparison : System.Windows.Forms.Form
    {
        private void gridViewReport_RowCellStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowCellStyleEventArgs e)
        {
            if (e.Column.FieldName == "AssetId" || e.Column.FieldName == "ID" || e.Column.FieldName == "CurrentScenario") return;
            var cellValue = e.CellValue;

            if (cellValue == null) return;

            DevExpress.XtraGrid.Views.Grid.GridView gridView = sender as DevExpress.XtraGrid.Views.Grid.GridView;


            if (e.Column.FieldName == "CompareScenario")
            {
                dynamic currentValue = gridView.GetRowCellValue(e.RowHandle, "CurrentScenario");

                if (currentValue != null && currentValue is string)
                {
                    if (currentValue.ToString() != cellValue.ToString())
                    {
                        e.Appearance.ForeColor = System.Drawing.Color.Red;
                    }
                }
            }
            else
            {
                dynamic currentValue = gridView.GetRowCellValue(e.RowHandle, "CurrentScenario");


                if (currentValue != null && currentValue.Count > 0)
                {

                    System.Reflection.PropertyInfo p = currentValue[0].GetType().GetProperty(e.Column.FieldName);


                    if (p == null) return;

                    var v = p.GetValue(currentValue[0]);

                    if (v == null)
                    {
                        e.Appearance.ForeColor = System.Drawing.Color.Red;
                        return;
                    }

                    if (v.ToString() != cellValue.ToString())
                    {
                        e.Appearance.ForeColor = System.Drawing.Color.Red;
                    }
                }
            }
        }
    }
}
