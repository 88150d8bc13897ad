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
        /// <summary>
        /// The scenario tree (one node per asset kind) on the left, the comparison grid filling
        /// the rest, and the toolbar above: compare with, twin attributes, changes and copy.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.imageList1 = new ImageList(this.components);
            this.toolStrip1 = new ToolStrip();
            this.btnCompareWith = new ToolStripDropDownButton();
            this.btnTwinAttribute = new ToolStripButton();
            this.btnChanges = new ToolStripButton();
            this.btnCopy = new ToolStripButton();
            this.panel1 = new Panel();
            this.tree = new TreeView();
            this.gridReport = new GridControl();
            this.gridViewReport = new GridView();
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // toolStrip1
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.btnCompareWith, this.btnTwinAttribute, this.btnChanges, this.btnCopy });
            this.toolStrip1.Name = "toolStrip1";
            this.btnCompareWith.Name = "btnCompareWith";
            this.btnCompareWith.Text = "Compare With";
            this.btnCompareWith.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.btnCompareWith_DropDownItemClicked);
            this.btnTwinAttribute.Name = "btnTwinAttribute";
            this.btnTwinAttribute.Text = "Twin Attributes";
            this.btnTwinAttribute.Click += new EventHandler(this.btnTwinAttribute_Click);
            this.btnChanges.Name = "btnChanges";
            this.btnChanges.Text = "Changes";
            this.btnChanges.Click += new EventHandler(this.btnChanges_Click);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Text = "Copy";
            // tree
            this.tree.Dock = DockStyle.Left;
            this.tree.HideSelection = false;
            this.tree.ImageList = this.imageList1;
            this.tree.Name = "tree";
            this.tree.Width = 220;
            this.tree.AfterSelect += new TreeViewEventHandler(this.tree_AfterSelect);
            // gridReport
            this.gridReport.Dock = DockStyle.Fill;
            this.gridReport.MainView = this.gridViewReport;
            this.gridReport.Name = "gridReport";
            this.gridReport.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridViewReport });
            this.gridViewReport.GridControl = this.gridReport;
            this.gridViewReport.Name = "gridViewReport";
            this.gridViewReport.OptionsView.ShowGroupPanel = false;
            this.gridViewReport.RowCellStyle += new RowCellStyleEventHandler(this.gridViewReport_RowCellStyle);
            // panel1
            this.panel1.Controls.Add(this.gridReport);
            this.panel1.Controls.Add(this.tree);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Name = "panel1";
            // frmSWMMScenarioComparison
            this.ClientSize = new Size(1000, 600);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "frmSWMMScenarioComparison";
            this.Text = "Compare Scenario";
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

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
