/*
 * Lets the user edit a grid of original and new asset IDs and then rename those assets in both the
 * hydraulic model and the GIS asset layer. The grid is bound to a shared list of Record objects,
 * filled with blank rows, loaded from the layer, typed in or pasted from the clipboard. Any code
 * that changes that list must call RefreshData so the grid shows it. Init must run before the form
 * is used, because it fills the asset type combo, binds the list and hooks the paste and edit
 * handlers. Change IDs checks the input, asks which scenarios to change, updates the active
 * scenario feature by feature, saves it, and can then push the same list to other scenarios.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.AssetModule.Utl;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace CyneTra.AssetModule
{
	public class frmChangeAssetID : System.Windows.Forms.Form
	{
		private string ClipboardData
		{
			get
			{
				// Returns the clipboard text, or an empty string when the clipboard holds no
				// object or holds no text format.
				IDataObject iData = Clipboard.GetDataObject();
				if (iData == null) return "";
				if (iData.GetDataPresent(DataFormats.Text)) return (String)iData.GetData(DataFormats.Text);
				return "";
			}
			set
			{
				Clipboard.SetDataObject(value);
			}
		}
		/// <summary>
		/// The list the grid is bound to. Record numbering is kept in list order by ResetRecords.
		/// </summary>
		private System.Collections.Generic.List<Record> m_pList = null;
		
		private System.ComponentModel.IContainer components = null;

		public frmChangeAssetID()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Returns false and leaves the grid unbound when no asset registration is loaded.
		/// Otherwise it builds the combo, binds a ten-row list and sets up the grid for cell-range
		/// selection and pasting.
		/// </summary>
		public bool Init()
		{
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            cmbAssetType.Items.Clear();
            if (pRegInfo.IsWater())
            {
                // Items are added in enum order from Junction to Pipe, so combo index i is
                // Junction plus i. Other handlers cast SelectedIndex back to the enum on this
                // basis.
                for (WaterAssetType i = WaterAssetType.Junction; i <= WaterAssetType.Pipe; i++)
                {
                    cmbAssetType.Items.Add(i.ToString());
                }
            }
            else
            {
                for (SewerAssetType i = SewerAssetType.Junction; i <= SewerAssetType.Pipe; i++)
                {
                    cmbAssetType.Items.Add(i.ToString());
                }
            }
            cmbAssetType.SelectedIndex = 0;

            m_pList = GetDataSource();
            gridControl1.DataSource = m_pList;
            gridView1.OptionsSelection.MultiSelect = true;
            gridView1.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;

            gridView1.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridView1.OptionsView.ShowGroupPanel = false;
            gridView1.OptionsCustomization.AllowSort = false;
            // Ctrl+V is handled by the custom paste below. Each editor that opens gets a handler
            // that commits every keystroke.
            gridControl1.ProcessGridKey += new KeyEventHandler(this.gridControl1_ProcessGridKey);
            gridView1.ShownEditor += new EventHandler(this.GridView_ShownEditor);

            return true;
            
        }

		/// <summary>
		/// Numbers the records 1 to n in list order. For example, after the third of five rows is
		/// deleted, the remaining four become 1 to 4.
		/// </summary>
		private void ResetRecords()
		{
			if (m_pList == null && m_pList.Count < 1) return;
			
			int i = 0;
			foreach(Record record in m_pList)
			{
				i++;
				record.No = i;
			}
		}

		private void gridControl1_ProcessGridKey(object sender, KeyEventArgs e)
		{
			try
			{
				if (e.Control && e.KeyCode == Keys.V)
				{
					// Splitting on both CR and LF with empty entries removed turns a CRLF line
					// break into a single row break. Blank clipboard lines are dropped and do not
					// use up a grid row.
					string[] rows = ClipboardData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
					if (rows.Length < 1) return;

					// Lines go into consecutive rows starting at the focused row, and no new rows
					// are created. With rows 0 to 9 and row 8 focused, a three-line paste fills
					// rows 8 and 9. After that, handle 10 is invalid and the third line is
					// discarded.
					int grdHandle = gridView1.FocusedRowHandle;
					foreach (string line in rows)
					{
						AddRow(line, grdHandle++);
						if (!gridView1.IsValidRowHandle(grdHandle))
						{
							break;
						}
					}
					// Marks the key as handled so the grid's own paste does not run as well. Any
					// exception raised while pasting is ignored.
					e.SuppressKeyPress = true;
					e.Handled = true;
				}
			}
			catch { }
		}

		/// <summary>
		/// Writes tab-separated cells across the row, starting at the focused column's visible
		/// index. With three visible columns and focus on index 1, a three-cell line fills indices
		/// 1 and 2 and drops the last cell.
		/// </summary>
		private void AddRow(String data, int rowHandle)
		{
			if (data == String.Empty) return;

			string[] rows = data.Split('\t');
			
			var selcell = gridView1.FocusedColumn.VisibleIndex;
			for (int i = 0; i < rows.Length; i++)
			{
				if (selcell + i >= gridView1.VisibleColumns.Count) return;
				gridView1.SetRowCellValue(rowHandle, gridView1.VisibleColumns[selcell + i], rows[i]);
			}
		}

		private void GridView_ShownEditor(object sender, EventArgs e)
		{
			gridView1.ActiveEditor.EditValueChanged += ActiveEditor_EditValueChanged;
		}

		private void ActiveEditor_EditValueChanged(object sender, EventArgs e)
		{
			// Posts the editor value to the bound Record on every change. This way m_pList already
			// holds what is being typed when a toolbar button is clicked.
			if (gridView1.PostEditor()) gridView1.UpdateCurrentRow();
		}

		private System.Collections.Generic.List<Record> GetDataSource()
		{
			System.Collections.Generic.List<Record> pList = new System.Collections.Generic.List<Record>();
			for (int i = 0; i < 10; i++) pList.Add(new Record() { No = i + 1, OriginalID = "", NewID = "" });

			return pList;
		}

		private void btnAdd_Click(object sender, EventArgs e)
		{
			if (m_pList == null) return;

            // A new Record has no number yet. ResetRecords assigns it n + 1.
            m_pList.Add(new Record());
            ResetRecords();
            gridView1.RefreshData();
        }

		private void btnDelete_Click(object sender, EventArgs e)
		{
			if (gridView1.GetFocusedRow() == null) return;
			
			Record pRecord = gridView1.GetFocusedRow() as Record;
			if (pRecord == null) return;

			if (m_pList != null)
			{
				m_pList.Remove(pRecord);
				ResetRecords();
				gridView1.RefreshData();
			}
		}

		private void btnClear_Click(object sender, EventArgs e)
		{
			if (m_pList == null) return;

			// Leaves the grid with zero rows. Rows, Add, Load or paste targets are needed before
			// more input can be entered.
			m_pList.Clear();
			gridView1.RefreshData();
		}

        private void btnRows_Click(object sender, EventArgs e)
        {
            string sInput = Interaction.InputBox("Please enter the number of rows.", "Number of Rows", "10");
            if (String.IsNullOrEmpty(sInput)) return;

            // Text that cannot be parsed becomes 0 and is rejected with the message below.
            int nRows = StringHandling.Str2Int(sInput, 0);
            if (nRows <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.");
                return;
            }


            if (m_pList == null) m_pList = new System.Collections.Generic.List<Record>();
            int nCount = m_pList.Count;

            if (nCount == nRows) return;

            if (nCount > nRows)
            {
                // Trims rows from the end. With 12 rows and a target of 10, indices 11 and then 10
                // are removed, and the numbering of the kept rows does not change.
                for (int i = 0; i < nCount - nRows; i++)
                {
                    m_pList.RemoveAt(nCount - i - 1);
                }
            }
            else
            {
                // Appends numbered blank rows. Going from 10 rows to 13 adds rows numbered 11, 12
                // and 13.
                for (int i = 0; i < nRows - nCount; i++)
                {
                    m_pList.Add(new Record() { No = nCount + i + 1, OriginalID = "", NewID = "" });
                }
            }

            gridView1.RefreshData();

        }

        private async void btnChangeID_Click(object sender, EventArgs e)
		{
			if (m_pList == null || m_pList.Count < 1) return;

			// At least one row must have a non-blank new ID. Otherwise nothing is attempted.
			if (!m_pList.Any(p => !string.IsNullOrWhiteSpace(p.NewID)))
			{
                ServiceModule.ShowMsg("No new IDs found.");
				return;
			}
            bool bChangeIDAllScenario = false;

            List<ScenarioInfo> pScenarioList = AssetService.GetInstance().GetScenarioInfos();
            // With fewer than two scenarios only the current one is changed, and any answer other
            // than Yes aborts. With more scenarios a three-way choice is shown. Yes selects all
            // scenarios, No selects the current scenario only, and Cancel aborts.
            if (pScenarioList == null || pScenarioList.Count < 2)
            {
                DialogResult bResult = MessageBox.Show("Do you want to change the following asset IDs?",
            "Change Asset ID", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (bResult != DialogResult.Yes) return;
            }
            else
            {
                string sMessage = "The following asset IDs may also exist in other scenarios. " +
                    "Do you want to change their IDs from those scenarios as well? ";
                sMessage += Environment.NewLine + Environment.NewLine + "Please select one of the following options." ;

                ConfirmationInfo pConfirmInfo = new ConfirmationInfo();
                pConfirmInfo.Title = "Change Asset ID";
                pConfirmInfo.Message = sMessage;
                pConfirmInfo.YesText = "Change IDs in all scenarios";
                pConfirmInfo.NoText = "Change IDs only in the current scenario";
                pConfirmInfo.CancelText = "Cancel the action";

                ConfirmResult pResult = CommonUtl.GetConfirmation(pConfirmInfo);
                if (pResult == ConfirmResult.Cancel) return;
                else if (pResult == ConfirmResult.Yes) bChangeIDAllScenario = true;
            }

            // The asset type is read before awaiting, so later changes to the combo do not affect
            // this run. The same number is passed to the scenario service.
            int nAssetType = cmbAssetType.SelectedIndex;
            this.UseWaitCursor = true;
            try
            {
                bool bDataUpdated = await ChangeIDAsync(nAssetType, m_pList);
                // The active scenario is saved even when ChangeIDAsync stopped during validation
                // and returned false.
                AssetService.GetInstance().SaveActiveScenarioData(false);
                // Other scenarios are updated only when the user chose all scenarios and the
                // active-scenario pass completed.
                if (bChangeIDAllScenario && bDataUpdated)
                {
                    ScenarioInfo pActiveScenarioInfo = AssetService.GetInstance().GetActiveScenarioInfo();
                    if (pActiveScenarioInfo != null && !String.IsNullOrEmpty(pActiveScenarioInfo.Name))
                    {
                        ServiceModule.ShowMsg("Scenario " + pActiveScenarioInfo.Name + " has been updated.");
                    }

                    var pScenDeleteSrv = new ScenarioChangeAssetIDSrv();
                    pScenDeleteSrv.ChangeScenarioAssetID(nAssetType, m_pList);

                }
                MapView.Active.RedrawAsync(true);
                if (nAssetType == 10) DocWinData.Instance.UpdateComboValueList();
            }
            catch (Exception ex)
            {
                // Any exception from the update, save or scenario steps is shown as a message
                // instead of being rethrown.
                ServiceModule.ShowMsg(ex.Message);
            }
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Returns false, after showing a message, if the ID field, layer, feature class, cursor,
        /// ID field index or model is missing. Otherwise it walks every feature the cursor returns
        /// and renames those whose ID matches a grid row. It returns true whenever the loop
        /// finishes, even if nothing was renamed.
        /// </summary>
        private async Task<bool> ChangeIDAsync(int nAssetType, List<Record> pList)
        {
            #region Validation

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            string sAssetIDField = pRegInfo.LayerMappingInfo(nAssetType).IDField;
            if (String.IsNullOrEmpty(sAssetIDField))
            {
                ServiceModule.ShowMsg("Asset ID field is empty.");
                return false;
            }

            ArcGIS.Desktop.Mapping.FeatureLayer pAssetLayer = null;
            pAssetLayer = AssetModule.GetAssetLayer(nAssetType);
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find target layer.");
                return false;
            }

            FeatureClass pFeatureClass = await LayerWrapper.GetFeatureClass(pAssetLayer);
            if (pFeatureClass == null)
            {
                ServiceModule.ShowMsg("The target layer is invalid.");
                return false;
            }

            RowCursor pGISCursor = await LayerWrapper.Search(pAssetLayer);
            if (pGISCursor == null)
            {
                ServiceModule.ShowMsg("Could not locate source GIS data.");
                return false;
            }

            // The field index is found on the search cursor and reused later to write into the row
            // fetched for update.
            int nIDFieldIndex = await LayerWrapper.FindFieldAsync(pGISCursor, sAssetIDField);
            if (nIDFieldIndex < 0)
            {
                ServiceModule.ShowMsg("Could not locate ID field " + sAssetIDField + " in the datasource.");
                return false;
            }

            WaterModelInfo pWaterModelInfo = null;
            SWMMModelInfo pSWMMModelInfo = null;
            if (pRegInfo.IsWater())
            {
                pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null)
                {
                    ServiceModule.ShowMsg("Water digital twin is empty.");
                    return false;
                }
            }
            else
            {
                pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null)
                {
                    ServiceModule.ShowMsg("Sewer digital twin is empty.");
                    return false;
                }
            }

            #endregion

            int nTotal = 0;
            // Geodatabase rows are read and stored inside QueuedTask.Run, because ArcGIS Pro
            // requires that access to happen on its main CIM thread.
            await QueuedTask.Run(async () =>
            {
                // The loop is driven by the layer's features. Grid rows whose original ID matches
                // no feature are passed over without any message.
                while (pGISCursor.MoveNext())
                {
                    var row = pGISCursor.Current as Row;

                    string sAssetID = StringHandling.DBObj2Str(row[nIDFieldIndex]);
                    if (String.IsNullOrEmpty(sAssetID)) continue;

                    // Matching is exact and case-sensitive. If several rows share an original ID,
                    // the first one wins.
                    Record pID = pList.FirstOrDefault(p => p.OriginalID == sAssetID);
                    if (pID == null) continue;
                    if (String.IsNullOrEmpty(pID.NewID)) continue;

                    if (!ModelWrapper.AssetIDValid(pID.NewID))
                    {
                        ServiceModule.ShowMsg("Asset " + pID.NewID + " is invalid.");
                        continue;
                    }

                    // A new ID that differs only in letter case is skipped without a message. For
                    // example, j1 to J1 is not applied.
                    if (pID.OriginalID.ToUpper() == pID.NewID.ToUpper()) continue;

                    if (ModelWrapper.IsAssetIDDuplicated(nAssetType, pID.NewID))
                    {
                        ServiceModule.ShowMsg("Asset " + pID.NewID + " already exists.");
                        continue;
                    }


                    bool bIDChanged = false;
                    // The model is renamed first. If the model reports that the asset does not
                    // exist, the GIS feature is left unchanged.
                    if (pRegInfo.IsWater()) bIDChanged = pWaterModelInfo.ChangeAssetID((WaterAssetType)nAssetType, sAssetID, pID.NewID);
                    else bIDChanged = pSWMMModelInfo.ChangeAssetID((SewerAssetType)nAssetType, sAssetID, pID.NewID);
                    if (!bIDChanged)
                    {
                        ServiceModule.ShowMsg("Asset " + sAssetID + " does not exist.");
                        continue;
                    }

                    // The feature is fetched again by its old ID, and the new value is written at
                    // the cursor's field index. If no feature is found, the model keeps the new ID
                    // but the counter does not increase.
                    Row pUpdateRow = await LayerWrapper.GetFeatureByID(pAssetLayer, sAssetIDField, sAssetID);
                    if (pUpdateRow != null)
                    {
                        pUpdateRow[nIDFieldIndex] = pID.NewID;
                        pUpdateRow.Store();
                        nTotal++;
                    }
                }
            });
            
            ServiceModule.ShowMsg("Total changed IDs: " + nTotal.ToString());

			return true;
        }

		/// <summary>
		/// Replaces the grid contents with the layer's asset IDs of the selected type. IDs with no
		/// matching element in the model are left out, and new IDs are left blank for the user to
		/// fill in.
		/// </summary>
		private async void btnLoad_Click(object sender, EventArgs e)
		{
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            WaterModelInfo pModelInfo = null;
            SWMMModelInfo pSWMMModelInfo = null;
            if (pRegInfo.IsWater())
            {
                pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital Twin data is empty.");
                    return;
                }
            }
            else
            {
                pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null)
                {
                    ServiceModule.ShowMsg("Digital Twin data is empty.");
                    return;
                }
            }

            int nAssetType = cmbAssetType.SelectedIndex;

            FeatureLayer layer = AssetModule.GetAssetLayer(nAssetType);
            if (layer == null)
            {
                ServiceModule.ShowMsg("Could not locate asset layer.");
                return;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(layer, CyneTra.Application.AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nAssetType).IDField);
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not locate asset ID field.");
                return;
            }

            // Asset ID values are read from the layer using the field index found above.
            List<string> pList = await AssetModule.GetAssetListAsync(layer, nAssetIDField, "", true, false);
            if (pList == null || pList.Count < 1)
            {
                ServiceModule.ShowMsg("Digital Twin records are empty.");
                return;
            }

            if (m_pList == null) m_pList = new List<Record>();
            // Existing rows, including any new IDs already typed, are discarded before the load.
            m_pList.Clear();

            foreach (string sAssetID in pList)
            {
                if (String.IsNullOrEmpty(sAssetID)) continue;

                object pModelElm = null;
                if (pRegInfo.IsWater())
                {
                    pModelElm = pModelInfo.GetModelElmInfo((WaterAssetType)nAssetType, sAssetID);
                    if (pModelElm == null) continue;
                }
                else
                {
                    pModelElm = pSWMMModelInfo.GetModelElmInfo((SewerAssetType)nAssetType, sAssetID);
                    if (pModelElm == null) continue;
                }

                m_pList.Add(new Record() { OriginalID = sAssetID });
            }

            // Loaded records have no numbers until this call assigns 1 to n.
            ResetRecords();
            gridView1.RefreshData();
        }

        /// <summary>
        /// KeyPreview is set on the form, so F1 reaches this handler even while the grid has focus.
        /// The help topic depends on whether the registration is for a water or a sewer network.
        /// </summary>
        private void frmChangeAssetID_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null) return;

                if (pRegInfo.IsWater()) AssetModule.ShowHelp(this, 57);
                else AssetModule.ShowHelp(this, 71);
            }
       }

        protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Lays out the toolbar in the order Asset Type, Load, Clear, Rows, Add, Delete and Change
        /// IDs above a grid that fills the form. The grid view defines no columns, so its columns
        /// come from the bound Record properties.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmChangeAssetID));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.cmbAssetType = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnLoad = new System.Windows.Forms.ToolStripButton();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRows = new System.Windows.Forms.ToolStripButton();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnChangeID = new System.Windows.Forms.ToolStripButton();
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel1,
            this.cmbAssetType,
            this.toolStripSeparator2,
            this.btnLoad,
            this.btnClear,
            this.toolStripSeparator3,
            this.btnRows,
            this.btnAdd,
            this.btnDelete,
            this.toolStripSeparator1,
            this.btnChangeID});
            this.toolStrip1.Location = new System.Drawing.Point(10, 5);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(774, 28);
            this.toolStrip1.TabIndex = 25;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(82, 25);
            this.toolStripLabel1.Text = "Asset Type:";
            // 
            // cmbAssetType
            // 
            this.cmbAssetType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAssetType.Name = "cmbAssetType";
            this.cmbAssetType.Size = new System.Drawing.Size(121, 28);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            this.toolStripSeparator2.Visible = false;
            // 
            // btnLoad
            // 
            this.btnLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnLoad.Image")));
            this.btnLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(66, 25);
            this.btnLoad.Text = "Load";
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // btnClear
            // 
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(67, 25);
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 28);
            // 
            // btnRows
            // 
            this.btnRows.Image = ((System.Drawing.Image)(resources.GetObject("btnRows.Image")));
            this.btnRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRows.Name = "btnRows";
            this.btnRows.Size = new System.Drawing.Size(68, 25);
            this.btnRows.Text = "Rows";
            this.btnRows.Click += new System.EventHandler(this.btnRows_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(61, 25);
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(77, 25);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // btnChangeID
            // 
            this.btnChangeID.Image = ((System.Drawing.Image)(resources.GetObject("btnChangeID.Image")));
            this.btnChangeID.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnChangeID.Name = "btnChangeID";
            this.btnChangeID.Size = new System.Drawing.Size(108, 25);
            this.btnChangeID.Text = "Change IDs";
            this.btnChangeID.Click += new System.EventHandler(this.btnChangeID_Click);
            // 
            // gridControl1
            // 
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridControl1.Location = new System.Drawing.Point(10, 33);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Margin = new System.Windows.Forms.Padding(4);
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(774, 407);
            this.gridControl1.TabIndex = 26;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.DetailHeight = 431;
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            // 
            // frmChangeAssetID
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(794, 450);
            this.Controls.Add(this.gridControl1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "frmChangeAssetID";
            this.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Change Asset ID";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmChangeAssetID_KeyDown);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private ToolStrip toolStrip1;
        private ToolStripLabel toolStripLabel1;
        /// <summary>
        /// Its SelectedIndex is the numeric asset type used for layer lookups, model calls and the
        /// scenario service.
        /// </summary>
        private ToolStripComboBox cmbAssetType;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnRows;
        private ToolStripButton btnAdd;
        private ToolStripButton btnDelete;
        private ToolStripButton btnClear;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnChangeID;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private ToolStripButton btnLoad;
        private ToolStripSeparator toolStripSeparator3;
    }
}
