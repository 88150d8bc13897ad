using DevExpress.XtraEditors;
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing.Drawing2D;
using DevExpress.XtraReports.UI;
using DevExpress.XtraLayout.Resizing;
using DevExpress.XtraGrid;
using DevExpress.XtraDiagram;
using DevExpress.Diagram.Core;
using DevExpress.Charts.Model;
using DevExpress.XtraCharts.Designer;
using DevExpress.XtraCharts;
using DevExpress.XtraCharts.UI;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraPrinting;
using DevExpress.XtraTabbedMdi;
using System.Diagnostics.Eventing.Reader;
using DevExpress.XtraWaitForm;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using System.Net.NetworkInformation;
using ArcGIS.Core.Internal.CIM;

namespace CyneTra.AssetModule.SWMM
{
    partial class frmSWMMScenarioComparison
    {
        private void gridViewReport_RowCellStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowCellStyleEventArgs e)
        {
            if (e.Column.FieldName == "AssetId" || e.Column.FieldName == "ID" || e.Column.FieldName == "CurrentScenario") return;
            Object cellvalue = e.CellValue;
            if (cellvalue == null) return;
            GridView view = sender as GridView;
            if (e.Column.FieldName == "CompareScenario")
            {
                dynamic CurrentScenario = view.GetRowCellValue(e.RowHandle, "CurrentScenario");
                if (CurrentScenario != null && CurrentScenario is string)
                {
                    if (CurrentScenario.ToString() != cellvalue.ToString())
                        e.Appearance.ForeColor = Color.Red;
                }
            }
            else
            {
                dynamic CurrentScenario = view.GetRowCellValue(e.RowHandle, "CurrentScenario");
                if (CurrentScenario != null && CurrentScenario.Count > 0)
                {
                    System.Reflection.PropertyInfo property = CurrentScenario[0].GetType().GetProperty(e.Column.FieldName);
                    if (property == null)
                        return;
                    var Value = property.GetValue(CurrentScenario[0]);
                    if (Value == null)
                    {
                        e.Appearance.ForeColor = Color.Red;
                        return;
                    }
                    if (Value.ToString() != cellvalue.ToString())
                    {
                        e.Appearance.ForeColor = Color.Red;
                    }
                }
            }
        }
    }
}
