using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace CyneTra.AssetModule
{
    sealed partial class frmInspectionAssetUpdateHistory
    {
        /// <summary>
        /// Puts the view on the grid and adds exactly the listed columns. Other fields in the data
        /// source, such as the Batch id, stay hidden because auto-populating is off.
        /// </summary>
        private static void ConfigureGrid(GridControl grid, GridView view, IEnumerable<string> columns)
        {
            grid.MainView = view;
            grid.ViewCollection.Add(view);
            view.OptionsBehavior.Editable = false; view.OptionsBehavior.ReadOnly = true; view.OptionsBehavior.AutoPopulateColumns = false;
            view.OptionsView.ShowAutoFilterRow = false; view.OptionsView.ShowGroupPanel = false;
            view.OptionsView.ColumnAutoWidth = false;
            view.OptionsFind.AlwaysVisible = true; view.OptionsFind.FindDelay = 100;
            view.OptionsFilter.ShowAllTableValuesInFilterPopup = true;
            // Widths: "Date" is 145, a caption longer than 15 characters is 175 (for example
            // "Original Inspection Value", 25), and any other is 110.
            foreach (var name in columns)
                view.Columns.Add(new GridColumn { Caption = name, FieldName = name, Visible = true, VisibleIndex = view.Columns.Count, Width = name == "Date" ? 145 : name.Length > 15 ? 175 : 110 });
            // Limits the find panel to the columns added above.
            view.OptionsFind.FindFilterColumns = string.Join(";", view.Columns.Select(c => c.FieldName));
        }
    }
}
