/*
 * Edits a single SWMM time pattern, with a grid of multipliers on the left and a bar chart of the
 * same values, plus an average line, on the right. Init must be called before the form is shown;
 * it loads the pattern's type, tag and values into the dataPoints list, which is the data source
 * for both the grid and the chart. Changing the type, editing or pasting cells, or running the
 * field calculator changes that list in place, then refreshes the grid and redraws the chart.
 * Edits set a dirty flag, and the pattern object is written back only when the user confirms
 * saving on close, after which m_bSave is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using DevExpress.XtraGrid.Columns;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;
using Size = System.Drawing.Size;

namespace CyneTra.ModelModule
{
    public class frmSWMMPattern : Form
    {
        /// <summary>
        /// Pattern being edited; its Type, Tag and Values are read in ReadData and overwritten only
        /// by SaveData.
        /// </summary>
        private Pattern m_pPattern;
        /// <summary>
        /// One entry per time period, shared by the grid and chart bindings; ResetPattern keeps its
        /// length equal to the period count of the selected type.
        /// </summary>
        private List<DataPoint> dataPoints;
        /// <summary>
        /// Set by cell edits, type changes and tag changes, and cleared by SaveData; while it is
        /// set, closing the form asks whether to save.
        /// </summary>
        private bool m_bDirty;

        /// <summary>
        /// Row for the grid and the chart; only Multiplier is saved, while TimePeriod is a label
        /// rebuilt from the row's position each time ResetPattern runs.
        /// </summary>
        private class DataPoint
        {
            public string TimePeriod { get; set; }
            public float Multiplier { get; set; }
        }

        private string ClipboardData
        {
            // Returns the clipboard text, or an empty string when the clipboard holds nothing or
            // no text format, so callers can split it without null checks.
            get
            {
                var d = Clipboard.GetDataObject();
                if (d == null) return "";
                return d.GetDataPresent(DataFormats.Text) ? (string)d.GetData(DataFormats.Text) : "";
            }
            set
            {
                Clipboard.SetDataObject(value);
            }
        }

        /// <summary>
        /// Read by the caller after the form closes: true only when the user chose Yes on close and
        /// SaveData succeeded.
        /// </summary>
        public bool m_bSave = false;
        private Panel panel1;
        private ToolStrip toolStrip1;
        private ToolStripButton btnZoom;
        private ChartControl chart;
        private Panel panel3;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView;
        private Panel panel2;
        private ToolStrip toolStrip2;
        private ToolStripButton btnCalculateField;
        private ComboBox cmbType;
        private Label label1;
        private Panel panel4;
        private TextBox txtTag;
        private Label label2;
        private IContainer components = null;

        public frmSWMMPattern()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads pPattern into the form and returns false when asset registration info is
        /// unavailable. bAddNew marks the form dirty up front, so a new pattern triggers the save
        /// prompt even if nothing is edited.
        /// </summary>
        public bool Init(Pattern pPattern, bool bAddNew = false)
        {
            m_pPattern = pPattern;

            this.Text = "Pattern - " + pPattern.AssetId + (string.IsNullOrWhiteSpace(pPattern.Description) ? "" : ", " + pPattern.Description);

            cmbType.Items.Clear();
            cmbType.Items.Add("Monthly");
            cmbType.Items.Add("Daily");
            cmbType.Items.Add("Hourly");
            cmbType.Items.Add("Weekend");
            cmbType.Items.Add("Weekly");
            // Setting the index raises cmbType_SelectedIndexChanged, which builds a default list
            // and marks the form dirty.
            cmbType.SelectedIndex = 0;

            bool bSuccess = ReadData();

            // Must run after ReadData, because setting the combo index and txtTag.Text inside it
            // raises handlers that set m_bDirty; the flag is reset here so it reflects only
            // bAddNew.
            m_bDirty = bAddNew ? true : false;
            m_bSave = false;

            return bSuccess;
        }

        /// <summary>
        /// Fills the controls from m_pPattern, rebuilds dataPoints from its Values, then configures
        /// the grid and draws the chart. Returns false before touching any control when
        /// AssetRegInfo is null.
        /// </summary>
        private bool ReadData()
        {
            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return false;

            // The combo index and PatternFormat values are cast to each other here, in
            // ResetPattern and in SaveData, so the item order added in Init must match the enum
            // order.
            cmbType.SelectedIndex = (int)m_pPattern.Type;
            txtTag.Text = m_pPattern.Tag;

            dataPoints = new List<DataPoint>();
            if (m_pPattern.Values != null && m_pPattern.Values.Length > 0)
            {
                for (int i = 0; i < m_pPattern.Values.Length; ++i)
                {
                    // TimePeriod stays empty here; ResetPattern then assigns labels and pads or
                    // trims to the type's size, e.g. a stored Hourly pattern with 20 values gains
                    // four rows with multiplier 1.
                    dataPoints.Add(new DataPoint { Multiplier = m_pPattern.Values[i] });
                }
            }
            // Works on the list just built, which replaces the one the combo change handler
            // created earlier.
            ResetPattern();

            grid.DataSource = dataPoints;
            // Shows the second grid column with FlowPrecision decimals: a FlowPrecision of 3 gives
            // format "n3", so 1.5 displays as 1.500.
            gridView.Columns[1].DisplayFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            gridView.Columns[1].DisplayFormat.FormatString = "n" + pAssetRegInfo.FlowPrecision.ToString();
            gridView.OptionsSelection.MultiSelect = true;
            // Cell selection lets the user pick rectangular blocks, matching the tab and newline
            // layout that the paste handler reads.
            gridView.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridView.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridView.OptionsView.ShowGroupPanel = false;
            gridView.OptionsCustomization.AllowSort = false;
            // Ctrl+V is handled here so that multi-line clipboard text is spread over several
            // rows.
            grid.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

            DrawCostCurve(dataPoints);

            return true;
        }

        /// <summary>
        /// Pastes clipboard text as a block: each line goes to the next row starting at the focused
        /// row, and each tab-separated field goes to the next column starting at the focused
        /// column.
        /// </summary>
        void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == Keys.V)
                {
                    // RemoveEmptyEntries drops blank lines and the empty piece between CR and LF,
                    // so a CRLF line ending does not produce an empty row.
                    var rawData = ClipboardData.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (rawData.Length < 1) return;

                    var rowStart = gridView.FocusedRowHandle;

                    foreach (var item in rawData)
                    {
                        AddRow(item, rowStart++);

                        // Pasting never adds rows. With 24 rows, focus on row 22 and five lines
                        // copied, rows 22 and 23 are written and the loop stops when the handle
                        // reaches 24.
                        if (!gridView.IsValidRowHandle(rowStart)) { break; }


                    }

                    // Marks the key as consumed so the grid's own paste does not also run on the
                    // same keystroke.
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
            }
        }
 
        /// <summary>
        /// Writes one pasted line into rowHandle; empty lines are ignored.
        /// </summary>
        private void AddRow(string data, int rowHandle)
        {
            if (data == string.Empty)
                return;

            var split_data = data.Split('\t');

            var columnHeader = gridView.FocusedColumn.VisibleIndex;
            for (int i = 0; i < split_data.Length; i++)
            {
                // Fields beyond the last visible column are dropped; e.g. two fields pasted with
                // focus on the last column write only the first.
                if (columnHeader + i >= gridView.VisibleColumns.Count)
                {
                    return;
                }

                gridView.SetRowCellValue(rowHandle, gridView.VisibleColumns[columnHeader + i], split_data[i]);
            }
        }

        private void GridView_ShownEditor(object sender, EventArgs e)
        {
            gridView.ActiveEditor.EditValueChanged += ActiveEditor_EditValueChanged;
        }

        private void ActiveEditor_EditValueChanged(object sender, EventArgs e)
        {
            if (gridView.PostEditor())
                gridView.UpdateCurrentRow();
        }

        /// <summary>
        /// Rebuilds the chart from scratch on each call, so repeated redraws after edits never
        /// stack series or average lines.
        /// </summary>
        private void DrawCostCurve(List<DataPoint> dataPoints)
        {
            chart.Series.Clear();

            chart.DataSource = dataPoints;

            Series series = new Series("Pattern", ViewType.Bar);
            chart.Series.Add(series);

            // Qualitative arguments keep the bars in list order and use the TimePeriod labels as
            // categories rather than sorting them as values.
            series.ArgumentScaleType = ScaleType.Qualitative;
            series.ArgumentDataMember = "TimePeriod";
            series.ValueScaleType = ScaleType.Numerical;
            series.ValueDataMembers.AddRange(new string[] { "Multiplier" });
            XYDiagram diagram = (XYDiagram)chart.Diagram;
            diagram.AxisX.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisX.Title.Alignment = StringAlignment.Center;
            diagram.AxisX.Title.Text = "Time Period";
            diagram.AxisY.Title.Visibility = DevExpress.Utils.DefaultBoolean.True;
            diagram.AxisY.Title.Alignment = StringAlignment.Center;
            diagram.AxisY.Title.Text = "Multiplier";

            // Cleared before adding so only one average line exists; an empty list draws no line,
            // since Average would throw on an empty sequence.
            diagram.AxisY.ConstantLines.Clear();
            if (dataPoints != null && dataPoints.Count() > 0)
            {
                // Example: multipliers 1, 1 and 2 give an average of 1.333..., drawn as a dotted
                // gold line titled "Avg: 1.33".
                var average = dataPoints.Average(p => p.Multiplier);
                var cl = new ConstantLine("Average");
                diagram.AxisY.ConstantLines.Add(cl);
                cl.AxisValue = average;
                cl.Visible = true;
                cl.ShowInLegend = true;
                cl.LegendText = "Average";
                cl.ShowBehind = false;
                cl.Title.Visible = true;
                cl.Title.Text = "Avg: " + Math.Round(average, 2).ToString();
                cl.Title.Alignment = ConstantLineTitleAlignment.Near;
                cl.Color = Color.Gold;
                cl.LineStyle.DashStyle = DashStyle.Dot;
                cl.LineStyle.Thickness = 2;
            }
        }

        /// <summary>
        /// Resizes dataPoints to the period count of the selected type and relabels every row.
        /// Values keep their positions, so switching types reinterprets them: Monthly to Hourly
        /// keeps the 12 values and adds 12 rows of 1, and Hourly to Daily keeps the first 7 and
        /// drops the rest.
        /// </summary>
        private void ResetPattern()
        {
            PatternFormat nPatternFormat = (PatternFormat)cmbType.SelectedIndex;

            if (dataPoints == null) dataPoints = new List<DataPoint>();

            // A type that matches no case leaves size at 0, which removes every row and skips
            // labelling.
            int size = 0;
            switch (nPatternFormat)
            {
                case PatternFormat.MONTHLY: size = 12; break;
                case PatternFormat.DAILY: size = 7; break;
                case PatternFormat.HOURLY: size = 24; break;
                case PatternFormat.WEEKEND: size = 24; break;
                case PatternFormat.WEEKLY: size = 168; break;
            }

            if (dataPoints.Count < size)
            {
                int nCount = size - dataPoints.Count;
                for (int i = 0; i < nCount; ++i)
                {
                    // New rows default to 1, a multiplier that leaves the base value unchanged.
                    dataPoints.Add(new DataPoint { Multiplier = 1 });
                }
            }
            else if (dataPoints.Count > size)
            {
                int nCount = dataPoints.Count - size;
                for (int i = 0; i < nCount; ++i)
                {
                    // Trims from the end, so leading values survive when the list shrinks.
                    dataPoints.RemoveAt(dataPoints.Count - 1);
                }
            }

            switch (nPatternFormat)
            {
                case PatternFormat.MONTHLY:
                    {
                        dataPoints[0].TimePeriod = "Jan";
                        dataPoints[1].TimePeriod = "Feb";
                        dataPoints[2].TimePeriod = "Mar";
                        dataPoints[3].TimePeriod = "Apr";
                        dataPoints[4].TimePeriod = "May";
                        dataPoints[5].TimePeriod = "Jun";
                        dataPoints[6].TimePeriod = "Jul";
                        dataPoints[7].TimePeriod = "Aug";
                        dataPoints[8].TimePeriod = "Sep";
                        dataPoints[9].TimePeriod = "Oct";
                        dataPoints[10].TimePeriod = "Nov";
                        dataPoints[11].TimePeriod = "Dec";
                    }
                    break;
                case PatternFormat.DAILY:
                    {
                        // Daily rows start on Sunday, whereas the Weekly layout below starts on
                        // Monday.
                        dataPoints[0].TimePeriod = "Sun";
                        dataPoints[1].TimePeriod = "Mon";
                        dataPoints[2].TimePeriod = "Tue";
                        dataPoints[3].TimePeriod = "Wed";
                        dataPoints[4].TimePeriod = "Thu";
                        dataPoints[5].TimePeriod = "Fri";
                        dataPoints[6].TimePeriod = "Sat";
                    }
                    break;
                case PatternFormat.HOURLY:
                // Weekend uses the same 24 hourly slots and labels as Hourly.
                case PatternFormat.WEEKEND:
                    {
                        dataPoints[0].TimePeriod = "12 AM";
                        dataPoints[1].TimePeriod = "1 AM";
                        dataPoints[2].TimePeriod = "2 AM";
                        dataPoints[3].TimePeriod = "3 AM";
                        dataPoints[4].TimePeriod = "4 AM";
                        dataPoints[5].TimePeriod = "5 AM";
                        dataPoints[6].TimePeriod = "6 AM";
                        dataPoints[7].TimePeriod = "7 AM";
                        dataPoints[8].TimePeriod = "8 AM";
                        dataPoints[9].TimePeriod = "9 AM";
                        dataPoints[10].TimePeriod = "10 AM";
                        dataPoints[11].TimePeriod = "11 AM";
                        dataPoints[12].TimePeriod = "12 PM";
                        dataPoints[13].TimePeriod = "1 PM";
                        dataPoints[14].TimePeriod = "2 PM";
                        dataPoints[15].TimePeriod = "3 PM";
                        dataPoints[16].TimePeriod = "4 PM";
                        dataPoints[17].TimePeriod = "5 PM";
                        dataPoints[18].TimePeriod = "6 PM";
                        dataPoints[19].TimePeriod = "7 PM";
                        dataPoints[20].TimePeriod = "8 PM";
                        dataPoints[21].TimePeriod = "9 PM";
                        dataPoints[22].TimePeriod = "10 PM";
                        dataPoints[23].TimePeriod = "11 PM";
                    }
                    break;
                case PatternFormat.WEEKLY:
                    {
                        for (int i = 1; i <= 7; ++i)
                        {
                            string strDay = "";
                            if (i == 1) strDay = "Mon";
                            else if (i == 2) strDay = "Tue";
                            else if (i == 3) strDay = "Wed";
                            else if (i == 4) strDay = "Thu";
                            else if (i == 5) strDay = "Fri";
                            else if (i == 6) strDay = "Sat";
                            else if (i == 7) strDay = "Sun";

                            // Row index is hour + 24 × (day − 1), with day 1 = Monday; for
                            // example, Wednesday 3 PM is 15 + 24 × 2 = 63.
                            dataPoints[24 * (i - 1)].TimePeriod = strDay + " 12 AM";
                            dataPoints[1 + 24 * (i - 1)].TimePeriod = strDay + " 1 AM";
                            dataPoints[2 + 24 * (i - 1)].TimePeriod = strDay + " 2 AM";
                            dataPoints[3 + 24 * (i - 1)].TimePeriod = strDay + " 3 AM";
                            dataPoints[4 + 24 * (i - 1)].TimePeriod = strDay + " 4 AM";
                            dataPoints[5 + 24 * (i - 1)].TimePeriod = strDay + " 5 AM";
                            dataPoints[6 + 24 * (i - 1)].TimePeriod = strDay + " 6 AM";
                            dataPoints[7 + 24 * (i - 1)].TimePeriod = strDay + " 7 AM";
                            dataPoints[8 + 24 * (i - 1)].TimePeriod = strDay + " 8 AM";
                            dataPoints[9 + 24 * (i - 1)].TimePeriod = strDay + " 9 AM";
                            dataPoints[10 + 24 * (i - 1)].TimePeriod = strDay + " 10 AM";
                            dataPoints[11 + 24 * (i - 1)].TimePeriod = strDay + " 11 AM";
                            dataPoints[12 + 24 * (i - 1)].TimePeriod = strDay + " 12 PM";
                            dataPoints[13 + 24 * (i - 1)].TimePeriod = strDay + " 1 PM";
                            dataPoints[14 + 24 * (i - 1)].TimePeriod = strDay + " 2 PM";
                            dataPoints[15 + 24 * (i - 1)].TimePeriod = strDay + " 3 PM";
                            dataPoints[16 + 24 * (i - 1)].TimePeriod = strDay + " 4 PM";
                            dataPoints[17 + 24 * (i - 1)].TimePeriod = strDay + " 5 PM";
                            dataPoints[18 + 24 * (i - 1)].TimePeriod = strDay + " 6 PM";
                            dataPoints[19 + 24 * (i - 1)].TimePeriod = strDay + " 7 PM";
                            dataPoints[20 + 24 * (i - 1)].TimePeriod = strDay + " 8 PM";
                            dataPoints[21 + 24 * (i - 1)].TimePeriod = strDay + " 9 PM";
                            dataPoints[22 + 24 * (i - 1)].TimePeriod = strDay + " 10 PM";
                            dataPoints[23 + 24 * (i - 1)].TimePeriod = strDay + " 11 PM";
                        }
                    }
                    break;
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (gridView.SelectedRowsCount > 0)
            {
                gridView.DeleteSelectedRows();
            }
            else
            {
                if (gridView.GetFocusedRow() == null) return;
                var row = gridView.GetFocusedRow() as DataPoint;
                if (row == null) return;

                if (dataPoints != null) dataPoints.Remove(row);
            }

            if (dataPoints != null)
            {
                ResetPattern();

                gridView.RefreshData();

                DrawCostCurve(dataPoints);
            }

            m_bDirty = true;
        }

        /// <summary>
        /// Copies the type, the tag and the multipliers, in row order, back into m_pPattern. An
        /// empty list is rejected with a message and leaves the pattern unchanged.
        /// </summary>
        private bool SaveData()
        {
            if (dataPoints == null || dataPoints.Count < 1)
            {
                MessageBox.Show("Invalid pattern data.", "Pattern");
                return false;
            }

            m_pPattern.Type = (PatternFormat)cmbType.SelectedIndex;
            m_pPattern.Tag = txtTag.Text;
            List<float> listValue = new List<float>();
            for (int i = 0; i < dataPoints.Count; ++i)
            {
                listValue.Add(dataPoints[i].Multiplier);
            }
            m_pPattern.Values = listValue.ToArray();

            m_bDirty = false;

            return true;
        }

        /// <summary>
        /// Validate runs first so that an edit still open in the grid or tag box is committed and
        /// counted before the dirty check. Yes saves and closes, or keeps the form open if the save
        /// fails; No closes and discards the changes; Cancel keeps the form open.
        /// </summary>
        private void frmPattern_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.Validate();

            if (!m_bDirty) return;

            DialogResult nResult = MessageBox.Show("Do you want to save changes of the pattern data?", "Pattern", MessageBoxButtons.YesNoCancel);

            if (nResult == DialogResult.Yes)
            {
                if (!SaveData())
                {
                    e.Cancel = true;
                    return;
                }
                else m_bSave = true;
            }
            else if (nResult == DialogResult.Cancel)
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Any committed cell change, typed or pasted, redraws the chart and marks the form dirty.
        /// </summary>
        private void gridView_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            if (dataPoints != null)
            {
                DrawCostCurve(dataPoints);
            }

            m_bDirty = true;
        }

        /// <summary>
        /// Opens the field calculator preset to multiply by 1 and applies the chosen operation to
        /// the Multiplier of every row.
        /// </summary>
        private void btnCalculateField_Click(object sender, EventArgs e)
        {
            if (dataPoints == null || dataPoints.Count < 1) return;

            string strFieldName = "Multiplier";
            if (string.IsNullOrEmpty(strFieldName)) return;

            CalculateFieldInfo pCalculateFieldInfo = new CalculateFieldInfo
            {
                FieldOperation = CalculateFieldOperation.multiply,
                CalculateValue = 1
            };

            frmCalculateField frm = new frmCalculateField();
            if (!frm.Init(pCalculateFieldInfo)) return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;
            // A division by zero is skipped without a message, leaving all values unchanged.
            if (pCalculateFieldInfo.FieldOperation == CalculateFieldOperation.divide && (float)pCalculateFieldInfo.CalculateValue == 0) return;

            foreach (var dp in dataPoints)
            {
                AssetModule.AssetModule.CalculateRecord(dp, pCalculateFieldInfo, strFieldName);
            }

            // The values are changed on the list objects rather than through the grid, so the grid
            // is reloaded, the chart redrawn and the dirty flag set here.
            grid.RefreshDataSource();

            DrawCostCurve(dataPoints);

            m_bDirty = true;
        }

        /// <summary>
        /// A type change may add or drop rows (see ResetPattern), so the grid and chart are
        /// refreshed from the resized list.
        /// </summary>
        private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetPattern();

            gridView.RefreshData();

            DrawCostCurve(dataPoints);

            m_bDirty = true;
        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so F1 reaches the form even while the grid or
        /// a text box has focus.
        /// </summary>
        private void frmSWMMPattern_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1) AssetModule.AssetModule.ShowHelp(this, (int)Core.Common.SewerAssetType.Pattern);
        }

        private void txtTag_TextChanged(object sender, EventArgs e)
        {
            m_bDirty = true;
        }

        /// <summary>
        /// Disposes the designer's component container together with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the left panel holds the type selector and calculator button at the
        /// top, the grid in the middle and the tag box at the bottom, and the chart fills the rest;
        /// the zoom toolbar is hidden. It also wires the event handlers used above.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmSWMMPattern));
            this.panel1 = new Panel();
            this.panel3 = new Panel();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.panel4 = new Panel();
            this.txtTag = new TextBox();
            this.label2 = new Label();
            this.panel2 = new Panel();
            this.cmbType = new ComboBox();
            this.label1 = new Label();
            this.toolStrip2 = new ToolStrip();
            this.btnCalculateField = new ToolStripButton();
            this.toolStrip1 = new ToolStrip();
            this.btnZoom = new ToolStripButton();
            this.chart = new ChartControl();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            ((ISupportInitialize)(this.grid)).BeginInit();
            ((ISupportInitialize)(this.gridView)).BeginInit();
            this.panel4.SuspendLayout();
            this.panel2.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            ((ISupportInitialize)(this.chart)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.toolStrip1);
            this.panel1.Dock = DockStyle.Left;
            this.panel1.Location = new Point(10, 12);
            this.panel1.Margin = new Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new Padding(0, 0, 10, 0);
            this.panel1.Size = new Size(267, 538);
            this.panel1.TabIndex = 0;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.grid);
            this.panel3.Controls.Add(this.panel4);
            this.panel3.Dock = DockStyle.Fill;
            this.panel3.Location = new Point(0, 72);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(257, 466);
            this.panel3.TabIndex = 23;
            // 
            // grid
            // 
            this.grid.Dock = DockStyle.Fill;
            this.grid.EmbeddedNavigator.Margin = new Padding(3, 4, 3, 4);
            this.grid.Location = new Point(0, 0);
            this.grid.MainView = this.gridView;
            this.grid.Margin = new Padding(3, 4, 3, 4);
            this.grid.Name = "grid";
            this.grid.Size = new Size(257, 427);
            this.grid.TabIndex = 20;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this.gridView });
            // 
            // gridView
            // 
            this.gridView.DetailHeight = 437;
            this.gridView.GridControl = this.grid;
            this.gridView.Name = "gridView";
            this.gridView.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView_CellValueChanged);
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.txtTag);
            this.panel4.Controls.Add(this.label2);
            this.panel4.Dock = DockStyle.Bottom;
            this.panel4.Location = new Point(0, 427);
            this.panel4.Name = "panel4";
            this.panel4.Size = new Size(257, 39);
            this.panel4.TabIndex = 23;
            // 
            // txtTag
            // 
            this.txtTag.Location = new Point(56, 9);
            this.txtTag.Name = "txtTag";
            this.txtTag.Size = new Size(198, 27);
            this.txtTag.TabIndex = 1;
            this.txtTag.TextChanged += new EventHandler(this.txtTag_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(3, 12);
            this.label2.Name = "label2";
            this.label2.Size = new Size(35, 20);
            this.label2.TabIndex = 0;
            this.label2.Text = "Tag:";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.cmbType);
            this.panel2.Controls.Add(this.label1);
            this.panel2.Controls.Add(this.toolStrip2);
            this.panel2.Dock = DockStyle.Top;
            this.panel2.Location = new Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(257, 72);
            this.panel2.TabIndex = 22;
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbType.FormattingEnabled = true;
            this.cmbType.Location = new Point(100, 30);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new Size(154, 28);
            this.cmbType.TabIndex = 25;
            this.cmbType.SelectedIndexChanged += new EventHandler(this.cmbType_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(3, 33);
            this.label1.Name = "label1";
            this.label1.Size = new Size(91, 20);
            this.label1.TabIndex = 24;
            this.label1.Text = "Pattern type:";
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new Size(20, 20);
            this.toolStrip2.Items.AddRange(new ToolStripItem[] { this.btnCalculateField });
            this.toolStrip2.Location = new Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new Size(257, 27);
            this.toolStrip2.TabIndex = 22;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnCalculateField
            // 
            this.btnCalculateField.Image = ((Image)(resources.GetObject("btnCalculateField.Image")));
            this.btnCalculateField.ImageTransparentColor = Color.Magenta;
            this.btnCalculateField.Name = "btnCalculateField";
            this.btnCalculateField.Size = new Size(208, 24);
            this.btnCalculateField.Text = "Calculate Field - Multiplier";
            this.btnCalculateField.Click += new EventHandler(this.btnCalculateField_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new Size(20, 20);
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.btnZoom });
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(257, 34);
            this.toolStrip1.TabIndex = 17;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.Visible = false;
            // 
            // btnZoom
            // 
            this.btnZoom.Image = ((Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new Size(73, 31);
            this.btnZoom.Text = "Zoom";
            // 
            // chart
            // 
            this.chart.Dock = DockStyle.Fill;
            this.chart.Legend.Name = "Default Legend";
            this.chart.Location = new Point(277, 12);
            this.chart.Margin = new Padding(4, 5, 4, 5);
            this.chart.Name = "chart";
            this.chart.SeriesSerializable = new Series[0];
            this.chart.Size = new Size(542, 538);
            this.chart.TabIndex = 29;
            // 
            // frmSWMMPattern
            // 
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(829, 562);
            this.Controls.Add(this.chart);
            this.Controls.Add(this.panel1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new Padding(3, 4, 3, 4);
            this.Name = "frmSWMMPattern";
            this.Padding = new Padding(10, 12, 10, 12);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Pattern";
            this.FormClosing += new FormClosingEventHandler(this.frmPattern_FormClosing);
            this.KeyDown += new KeyEventHandler(this.frmSWMMPattern_KeyDown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel3.ResumeLayout(false);
            ((ISupportInitialize)(this.grid)).EndInit();
            ((ISupportInitialize)(this.gridView)).EndInit();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((ISupportInitialize)(this.chart)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
