/*
 * A dialog that edits the velocity constraint list of a UDF asset model info object in a
 * DevExpress grid. InitAsync must run before the form is shown: it keeps the data object, fills
 * the pipe group field combo from the pipe layer's fields, binds the grid to the constraint list
 * and hooks Ctrl+V paste. Load reads every pipe feature on a queued task and appends one
 * constraint per new non-empty group value. Delete, Clear and Load change the bound list in place,
 * so their edits land directly in the caller's object.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraGrid.Views.Base;
using CyneTra.AssetModule.Utl;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public class frmVelocityConstraints : Form
    {
        /// <summary>
        /// Set by InitAsync; every handler reads and writes its VelocityConstraints list and
        /// PipeGroupField directly.
        /// </summary>
        UDFAssetModelInfo m_pDataInfo = null;

        public frmVelocityConstraints()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns an empty string when the clipboard has no data object or no text format, so a
        /// paste of non-text data splits into zero rows and ends quietly.
        /// </summary>
        private string ClipboardData
        {
            get
            {
              IDataObject iData = Clipboard.GetDataObject();
              if (iData == null)
                return "";
              else if (iData.GetDataPresent(DataFormats.Text))
                return (String)iData.GetData(DataFormats.Text);
              else
                return "";
            }
            set
            {
              Clipboard.SetDataObject(value);
            }
        }

        /// <summary>
        /// Returns false without binding anything when the asset registration settings or pDataInfo
        /// is null. The combo is filled before the saved PipeGroupField is selected so that the
        /// stored name can be matched against the loaded field names.
        /// </summary>
        public async Task<bool> InitAsync(UDFAssetModelInfo pDataInfo)
        {
            // find asset module settings
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return (false);

            if (pDataInfo == null)
                return (false);

            // hold our reference to data and model
            this.m_pDataInfo = pDataInfo;

            // fill in the fields combo
            await ResetFieldsCombo();

            // update pipe group field
            if(!String.IsNullOrEmpty(m_pDataInfo.PipeGroupField))
                WinControl.SelectComboItem(cmbPipeGroupField, m_pDataInfo.PipeGroupField);

            // grid setup        
            gridControl1.DataSource = m_pDataInfo.VelocityConstraints;
            this.gridView1.OptionsSelection.MultiSelect = true;
            this.gridView1.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            this.gridView1.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            // With sorting off, consecutive row handles stay in the bound list's order, which the
            // paste handler relies on when it writes line after line into handle, handle + 1, and
            // so on.
            this.gridView1.OptionsCustomization.AllowSort = false;
            gridControl1.ProcessGridKey += new KeyEventHandler(gridControl1_ProcessGridKey);

            // Binding and setup do not count as edits, so the dirty flag starts clear.
            m_bDirty = false;

            return (true);
        }

        /// <summary>
        /// Leaves the combo empty when there is no pipe layer or the layer yields no field array.
        /// </summary>
        private async Task ResetFieldsCombo()
        {
            String[] sFields = null;
            FeatureLayer pLayer = AssetModule.GetPipeLayer();
            if (pLayer != null)
                sFields = await LayerWrapper.GetGISFieldArray(pLayer, "", -1);

            // Fill the Pipe Group Field combo
            this.cmbPipeGroupField.Items.Clear();
            if (sFields == null)
                return;

            // iterate and add
            foreach (String s in sFields)
            {
                this.cmbPipeGroupField.Items.Add(s);
            }
        }

        /// <summary>
        /// Any exception during a paste is discarded; cells written before the failure keep their
        /// new values.
        /// </summary>
        void gridControl1_ProcessGridKey(object sender, KeyEventArgs e) 
        {
            try 
            {
                if (e.Control && e.KeyCode == Keys.V) 
                {
                    // Splitting on both CR and LF and dropping empty entries turns
                    // "a\tb\r\nc\td\r\n" into two rows, and blank lines are skipped without using
                    // up a grid row.
                    String[] sRows = ClipboardData.Split(new Char[] {'\r','\n'}, StringSplitOptions.RemoveEmptyEntries);
                    if (sRows.Length < 1)
                        return;

                    // Pasting starts at the focused row and never adds rows. With a focused handle
                    // of 3 in a five-row grid (handles 0 to 4) and four lines, lines go to handles
                    // 3 and 4, then handle 5 is invalid and the rest are dropped.
                    int i = gridView1.FocusedRowHandle;
                    foreach (String s in sRows)
                    {
                        AddRow(s, i++);              
                        if (!gridView1.IsValidRowHandle(i))
                            break;
                    }        
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            } catch
            { }
        }

        /// <summary>
        /// Tab-separated values go into consecutive visible columns from the focused column onward.
        /// With three visible columns, focus on index 1 and "x\ty\tz", x lands in column 1, y in
        /// column 2 and z is dropped. Values are passed as strings, so the grid does the
        /// conversion.
        /// </summary>
        void AddRow(String data, int rowHandle) 
        {
              if (data == String.Empty) return;
              String[] s = data.Split('\t');
              int i = gridView1.FocusedColumn.VisibleIndex;
              for (int j = 0; j < s.Length; j++) 
              {
                   if (i + j >= gridView1.VisibleColumns.Count)
                       return;
                   gridView1.SetRowCellValue(rowHandle, gridView1.VisibleColumns[i + j], s[j]);
              }
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Removes the focused object from the list itself, then refreshes so the grid re-reads the
        /// shortened list.
        /// </summary>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (gridView1.GetFocusedRow() == null)
                return;

            // get selected constraint
            UDFVelocityConstraint pRow = gridView1.GetFocusedRow() as UDFVelocityConstraint;
            if (pRow == null)
                return;

            // delete
            if (this.m_pDataInfo.VelocityConstraints != null)
            {
                this.m_pDataInfo.VelocityConstraints.Remove(pRow);
                gridView1.RefreshData();
            }

            m_bDirty = true;
        }

        /// <summary>
        /// Empties the shared list at once, with no confirmation.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            if (this.m_pDataInfo.VelocityConstraints == null)
                return;  

            // clear
            this.m_pDataInfo.VelocityConstraints.Clear();
            gridView1.RefreshData();

            m_bDirty = true;
        }

        private void btnRows_Click(object sender, EventArgs e)
        {
        }

        private bool SaveData()
        {
            return true;
        }

        /// <summary>
        /// Set by Delete, Clear and cell edits, and reset by InitAsync.
        /// </summary>
        private Boolean m_bDirty = false;
        private Boolean m_bAppendable = true;
        private Boolean m_bSaveButton = true;

        /// <summary>
        /// Validate commits any open cell editor value into the bound object before the form
        /// closes.
        /// </summary>
        private void frmEditTable_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.Validate();
        }

        private void gridView1_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        /// <summary>
        /// Selects every cell, copies it without headers, and then leaves MultiSelect off for the
        /// rest of the form's life, although InitAsync had turned it on.
        /// </summary>
        private void btnCopy_Click(object sender, EventArgs e)
        {
            gridView1.OptionsSelection.MultiSelect = true;
            gridView1.SelectAll();
            gridView1.CopyToClipboard();
            gridView1.OptionsSelection.MultiSelect = false;
        }

        /// <summary>
        /// No dialog opens when the bulk editing form refuses the grid view in Init.
        /// </summary>
        private void btnBulkEditing_ButtonClick(object sender, EventArgs e) // bulk editing
        {
            frmBulkEditing frm = new frmBulkEditing();
            if (!frm.Init(gridView1))
                return;
            frm.ShowDialog(this);
        }

        private void mnuFieldCalculator_Click(object sender, EventArgs e)
        {
            frmFieldCalculator frm = new frmFieldCalculator();
            if (!frm.Init(gridView1))
                return;
            frm.ShowDialog(this);
        }

        /// <summary>
        /// Checks run in order and the first failure ends the load. The chosen field is stored in
        /// PipeGroupField before the layer and fields are checked, so it is kept even when a later
        /// check stops the load. Both the group field and the pipe asset ID field must exist in the
        /// pipe layer, and model pipe data must be present.
        /// </summary>
        private async void btnLoad_Click(object sender, EventArgs e)
        {
            if (m_pDataInfo == null) 
                return;

            // find asset module settings
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // get selected field
            String sField = cmbPipeGroupField.Text;
            if (String.IsNullOrWhiteSpace(sField)) 
            {
                ServiceModule.ShowMsg("Please select a pipe group field.", MessageCategory.Warning, null);
                return;
            }
            m_pDataInfo.PipeGroupField = sField;

            // find the pipe polyline layer
            FeatureLayer pLayer = AssetModule.GetPipeLayer();
            if (pLayer == null)
                return;

            // find the pipe group field
            int nGroupFld = await LayerWrapper.FindFieldAsync(pLayer, sField);
            if (nGroupFld < 0) 
            {
                ServiceModule.ShowMsg("Could not find pipe group field.", MessageCategory.Warning, null);
                return;
            }

            // find the asset ID field of the pipe asset type
            String sAssetIDFld = pRegInfo.GetAssetIDField(5);
            if (String.IsNullOrEmpty(sAssetIDFld)) 
            {
                ServiceModule.ShowMsg("Pipe Asset ID field is empty.", MessageCategory.Warning, null);
                return;
            }

            // find asset ID
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pLayer, sAssetIDFld);
            if (nAssetIDFld < 0) 
            {
                ServiceModule.ShowMsg("Could not find pipe asset ID field.", MessageCategory.Warning, null);
                return;
            }

            // gotta have a model
            WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Pipes == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Warning, null);
                return;
            }

            // create a dictionary of pipes to build UDF records, the dictionary is keyed by AssetID, GISID
            // so the dictionary list might contain duplicates based on the GISID
            Dictionary<String, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);

            // make sure dictionary is ready
            if (m_pDataInfo.VelocityConstraints == null)
                m_pDataInfo.VelocityConstraints = new List<UDFVelocityConstraint>();

            // create the distinct dictionary
            Dictionary<String, UDFVelocityConstraint> pUDFDict = m_pDataInfo.GetGroupDictionary();

            // iterate all the records in the table and add each group one time
            await QueuedTask.Run(async () =>
            {
                // Rows are read on the ArcGIS worker thread through QueuedTask. A null cursor ends
                // the scan with no changes, but the grid is still refreshed afterward.
                RowCursor pAssetCursor = await LayerWrapper.Search(pLayer);
                if (pAssetCursor == null)
                    return;

                using (pAssetCursor)
                while (pAssetCursor.MoveNext())
                using (Row pRow = pAssetCursor.Current)
                {
                    // Group values are read as strings, and empty ones are skipped. Rows with
                    // groups "A", "B", "A" and "" add two new constraints, A and B, each with only
                    // Group set.
                    String sGroup = StringHandling.DBObj2Str(pRow[nGroupFld]);
                    if (String.IsNullOrEmpty(sGroup))
                        continue;

                    // if we've already found it, continue
                    if (pUDFDict.ContainsKey(sGroup))
                        continue;

                    // if we are here add a new record
                    UDFVelocityConstraint pPipeRec = new UDFVelocityConstraint();
                    pPipeRec.Group = sGroup;

                    // add to dictionary and our list
                    m_pDataInfo.VelocityConstraints.Add(pPipeRec);
                    pUDFDict[sGroup] = pPipeRec;
                }
            });
            // refresh grid
            gridControl1.DataSource = m_pDataInfo.VelocityConstraints;
            gridView1.RefreshData();
        }

        /// <summary>
        /// Commits any open cell edit to the bound list whenever a toolbar item is clicked.
        /// </summary>
        private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.Validate();
        }

        private ToolStrip toolStrip1;
        private ToolStripButton btnRows;
        private ToolStripButton btnAdd;
        private ToolStripButton btnDelete;
        private ToolStripButton btnClear;
        private ToolStripSeparator toolStripSeparator1;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private ToolStripButton btnCopy;
        private ToolStripSplitButton btnBulkEditing;
        private ToolStripMenuItem mnuFieldCalculator;
        private ToolStripButton btnLoad;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripLabel toolStripLabel1;
        private ToolStripComboBox cmbPipeGroupField;
        private IContainer components = null;

        /// <summary>
        /// Disposes designer components only on explicit disposal, then defers to the base Form.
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
        /// Designer layout: the grid fills the client area below the toolbar, and the Rows and Add
        /// buttons are created hidden.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmVelocityConstraints));
            this.toolStrip1 = new ToolStrip();
            this.btnCopy = new ToolStripButton();
            this.btnLoad = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.btnRows = new ToolStripButton();
            this.btnAdd = new ToolStripButton();
            this.btnDelete = new ToolStripButton();
            this.btnClear = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.btnBulkEditing = new ToolStripSplitButton();
            this.mnuFieldCalculator = new ToolStripMenuItem();
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.toolStripLabel1 = new ToolStripLabel();
            this.cmbPipeGroupField = new ToolStripComboBox();
            this.toolStrip1.SuspendLayout();
            ((ISupportInitialize)(this.gridControl1)).BeginInit();
            ((ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.btnCopy,
            this.toolStripSeparator3,
            this.toolStripLabel1,
            this.cmbPipeGroupField,
            this.btnLoad,
            this.toolStripSeparator2,
            this.btnRows,
            this.btnAdd,
            this.btnDelete,
            this.btnClear,
            this.toolStripSeparator1,
            this.btnBulkEditing});
            this.toolStrip1.Location = new System.Drawing.Point(10, 5);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(737, 28);
            this.toolStrip1.TabIndex = 25;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.ItemClicked += new ToolStripItemClickedEventHandler(this.toolStrip1_ItemClicked);
            // 
            // btnCopy
            // 
            this.btnCopy.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(29, 25);
            this.btnCopy.Text = "Copy";
            this.btnCopy.Click += new EventHandler(this.btnCopy_Click);
            // 
            // btnLoad
            // 
            this.btnLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnLoad.Image")));
            this.btnLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(66, 25);
            this.btnLoad.Text = "Load";
            this.btnLoad.Click += new EventHandler(this.btnLoad_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            // 
            // btnRows
            // 
            this.btnRows.Image = ((System.Drawing.Image)(resources.GetObject("btnRows.Image")));
            this.btnRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRows.Name = "btnRows";
            this.btnRows.Size = new System.Drawing.Size(68, 25);
            this.btnRows.Text = "Rows";
            this.btnRows.Visible = false;
            this.btnRows.Click += new EventHandler(this.btnRows_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(61, 25);
            this.btnAdd.Text = "Add";
            this.btnAdd.Visible = false;
            this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(77, 25);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
            // 
            // btnClear
            // 
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(67, 25);
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new EventHandler(this.btnClear_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // btnBulkEditing
            // 
            this.btnBulkEditing.DropDownItems.AddRange(new ToolStripItem[] {
            this.mnuFieldCalculator});
            this.btnBulkEditing.Image = ((System.Drawing.Image)(resources.GetObject("btnBulkEditing.Image")));
            this.btnBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBulkEditing.Name = "btnBulkEditing";
            this.btnBulkEditing.Size = new System.Drawing.Size(127, 25);
            this.btnBulkEditing.Text = "Bulk Editing";
            this.btnBulkEditing.ButtonClick += new EventHandler(this.btnBulkEditing_ButtonClick);
            // 
            // mnuFieldCalculator
            // 
            this.mnuFieldCalculator.Image = ((System.Drawing.Image)(resources.GetObject("mnuFieldCalculator.Image")));
            this.mnuFieldCalculator.Name = "mnuFieldCalculator";
            this.mnuFieldCalculator.Size = new System.Drawing.Size(195, 26);
            this.mnuFieldCalculator.Text = "Field Calculator";
            this.mnuFieldCalculator.Click += new EventHandler(this.mnuFieldCalculator_Click);
            // 
            // gridControl1
            // 
            this.gridControl1.Dock = DockStyle.Fill;
            this.gridControl1.EmbeddedNavigator.Margin = new Padding(4);
            this.gridControl1.Location = new System.Drawing.Point(10, 33);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Margin = new Padding(4);
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(737, 341);
            this.gridControl1.TabIndex = 26;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.DetailHeight = 431;
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            this.gridView1.CellValueChanged += new CellValueChangedEventHandler(this.gridView1_CellValueChanged);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 28);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(122, 25);
            this.toolStripLabel1.Text = "Pipe Group Field:";
            // 
            // cmbPipeGroupField
            // 
            this.cmbPipeGroupField.Name = "cmbPipeGroupField";
            this.cmbPipeGroupField.Size = new System.Drawing.Size(140, 28);
            // 
            // frmVelocityConstraints
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(757, 384);
            this.Controls.Add(this.gridControl1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmVelocityConstraints";
            this.Padding = new Padding(10, 5, 10, 10);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Flushing Velocity Constraints";
            this.FormClosing += new FormClosingEventHandler(this.frmEditTable_FormClosing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((ISupportInitialize)(this.gridControl1)).EndInit();
            ((ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
