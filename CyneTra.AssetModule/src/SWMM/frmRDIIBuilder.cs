/*
 * Dialog that copies a sewershed area from each row of a chosen map layer or standalone table into
 * the RDII inflow of the model junction whose ID matches that row. The caller runs InitAsync
 * first, which fills the unit hydrograph groups and the datasource list and sets the selection
 * option. Picking a datasource fills both field lists. Import validates the scaling factor and
 * then runs ImportGISDataAsync, which checks every input, opens a cursor on the source and walks
 * its rows on the ArcGIS worker thread. That method edits the Junction objects held by the shared
 * SWMM model info in place, and the dialog itself saves nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.SWMM;
using CyneTra.Core.Common;
using CyneTra.Core.Rehab;
using System.Linq;
using CyneTra.Editor;
using System.Data.OleDb;
using CyneTra.Editor.SWMM;

namespace CyneTra.AssetModule.SWMM
{
    /// <summary>
    /// Dialog that writes sewershed areas from a map layer or standalone table into the RDII inflow
    /// of matching model junctions. The caller reads m_bImport after the dialog closes.
    /// </summary>
    internal class frmRDIIBuilder : Form {
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.RadioButton optFeatureLayer;
        private System.Windows.Forms.RadioButton optTable;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cmbIDField;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbTable;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbDemandFld;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbUHGroup;
        private System.Windows.Forms.CheckBox chkSelection;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtScalingFactor;
        private System.Windows.Forms.Label lblNote;

        /// <summary>
        /// Set to true whenever the ImportGISDataAsync call finishes without throwing, whatever it
        /// returns. InitAsync and the exception path reset it to false.
        /// </summary>
        public bool m_bImport = false;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Only builds the controls. InitAsync must run before the dialog is shown, or the combo
        /// boxes stay empty.
        /// </summary>
        public frmRDIIBuilder() {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false when there is no asset registration info, and the dialog should then not
        /// be shown.
        /// </summary>
        public async Task<bool> InitAsync() {
            // Reset here so a dialog instance that is shown again starts out as not imported.
            this.m_bImport = false;
            // When InitControl returns false, ReadDataAsync never runs and the selection and unit
            // controls keep their designer defaults.
            if (!this.InitControl()) return false;
            return await this.ReadDataAsync();
        }

        private bool InitControl() {
            // Only the presence of registration info is checked here. None of its values are read.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return false;

            // Checking this raises CheckedChanged, which fills cmbTable with layer names.
            // ReadDataAsync then switches the dialog to Table.
            optFeatureLayer.Checked = true;
            // When the list is null or empty, the group combo holds only the blank entry.
            List<string> lsList = EditorComboData.GetComboValueList(ComboDataType.RDIUnitHydrograph);
            cmbUHGroup.Items.Clear();
            // The blank first entry allows no group to be chosen. Whatever is chosen, blank
            // included, is written to every matched junction.
            cmbUHGroup.Items.Add("");
            if (lsList != null && lsList.Count > 0) {
                foreach (string sItem in lsList) {
                    cmbUHGroup.Items.Add(sItem);
                }
            }
            return true;
        }

        private async Task<bool> ReadDataAsync() {
            // Switching to Table raises CheckedChanged on both radio buttons, which refills
            // cmbTable with table names and clears its text. The ResetFieldsCombo call below
            // therefore returns at once, and the field lists fill only after the user picks a
            // datasource.
            this.optTable.Checked = true;
            await this.ResetFieldsCombo();

            // With no junctions selected, the box is unchecked and disabled, so the import applies
            // to every matching junction.
            int nCount = (int)await AssetModule.GetSelectionCount(AssetIDType.SWMMJunction);
            this.chkSelection.Checked = (nCount > 0);
            this.chkSelection.Enabled = (nCount > 0);
            if (nCount > 0) {
                // For example, 3 selected junctions give the text "Apply to selected junctions
                // only (3 selected).".
                this.chkSelection.Text = "Apply to selected junctions only (" + nCount.ToString() + " selected).";
            }

            // The default of 1 writes the source areas unchanged.
            txtScalingFactor.Text = "1";
            // The factor is meant to turn the source area unit into acres or hectares, whichever
            // matches the model's unit system.
            if (ModelWrapper.IsUSUnit()) lblNote.Text = "*Unit conversion factor for converting area to acres.";
            else lblNote.Text = "*Unit conversion factor for converting area to hectares.";

            return true;
        }

        /// <summary>
        /// Only validates the factor, and nothing is stored. False stops btnImport_Click before the
        /// wait cursor is set.
        /// </summary>
        private bool SaveData() {
            // Unparsable text falls back to 0, so it is rejected together with zero and negative
            // factors.
            double dFactor = StringHandling.Str2Dbl(txtScalingFactor.Text, 0);
            if (dFactor <= 0) {
                MessageBox.Show(this, "Invalid area scaling factor.", "RDII Builder");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the datasource names for whichever option is checked. It leaves the field
        /// combos alone, so they keep the previous source's fields until a new name is picked.
        /// </summary>
        private void ResetDatasourceCombox() {
            string[] lsList = null;
            // The argument -1 is passed to GetLayerList as it stands.
            if (optFeatureLayer.Checked) lsList = LayerWrapper.GetLayerList(-1).ToArray();
            else lsList = LayerWrapper.GetTableList().ToArray();
            cmbTable.Items.Clear();
            cmbTable.Text = "";
            if (lsList == null) return;

            foreach (string sItem in lsList) {
                cmbTable.Items.Add(sItem);
            }
        }

        /// <summary>
        /// Reads the datasource name from the combo text and gives both field combos the same list
        /// of field names. An empty name returns before anything is cleared.
        /// </summary>
        private async Task ResetFieldsCombo() {
            string sLayer = cmbTable.Text;
            if (String.IsNullOrEmpty(sLayer)) return;
            string[] sFields = null;
            if (optFeatureLayer.Checked) {
                // The second argument makes FindLayers search inside group layers as well. When
                // several feature layers share the name, the first one found is used.
                var pLayer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                if (pLayer != null) sFields = await LayerWrapper.GetGISFieldArray(pLayer);
            } else {
                var pLayer = MapView.Active.Map.FindStandaloneTables(sLayer).FirstOrDefault();
                if (pLayer != null) sFields = await LayerWrapper.GetGISFieldArray(pLayer);
            }

            // The combos are cleared before the null check, so a name that no longer resolves
            // leaves them empty and shows no stale fields.
            cmbIDField.Items.Clear();
            cmbDemandFld.Items.Clear();
            if (sFields == null) return;
            foreach (string sFld in sFields) {
                cmbIDField.Items.Add(sFld);
                cmbDemandFld.Items.Add(sFld);
            }
        }

        #region Events

        /// <summary>
        /// Switching options fires this handler and optTable's, so the list is rebuilt twice. Each
        /// rebuild reads whichever option is checked by then, so both rebuilds give the same list.
        /// </summary>
        private void optFeatureLayer_CheckedChanged(object sender, EventArgs e) {
            this.ResetDatasourceCombox();
        }

        private void optTable_CheckedChanged(object sender, EventArgs e) {
            this.ResetDatasourceCombox();
        }

        /// <summary>
        /// This handler is async void, so any exception not caught below would go to the WinForms
        /// thread rather than to a caller.
        /// </summary>
        private async void btnImport_Click(object sender, EventArgs e) {
            if (!SaveData()) return;
            this.UseWaitCursor = true;
            try {
                // The data source type starts as Table and switches to FeatureLayer only when that
                // option is checked, so the import opens the same kind of source the lists were
                // built from.
                int nDSType = (int)DataSourceType.Table;
                if (optFeatureLayer.Checked) nDSType = (int)DataSourceType.FeatureLayer;
                string sTable = cmbTable.Text;
                string sIDField = cmbIDField.Text;
                string sDemandFld = cmbDemandFld.Text;
                string sUHGroup = cmbUHGroup.Text;
                // Parsed again from the same text. SaveData has already ensured it is greater than
                // 0.
                double rFactor = StringHandling.Str2Dbl(txtScalingFactor.Text, 0);

                await this.ImportGISDataAsync(nDSType, sTable, sIDField, sDemandFld, sUHGroup, rFactor);
                m_bImport = true;
            } catch (Exception exc) {
                ServiceModule.ShowMsg(exc.Message, MessageCategory.Error);
                m_bImport = false;
            }
            // The cursor is reset after the try block, so it runs both after a successful import
            // and after a caught exception.
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// The call is not awaited, so the handler returns at once and the field lists fill when
        /// the lookup finishes. Because cmbTable is editable, typing a name does not change the
        /// selected index, so typed text fills no fields. That text is still what the import uses.
        /// </summary>
        private void cmbTable_SelectedIndexChanged(object sender, EventArgs e) {
            this.ResetFieldsCombo();
        }

        #endregion

        #region Private

        /// <summary>
        /// Each check shows a message and returns false. No junction is changed before the row loop
        /// starts.
        /// </summary>
        private async Task<bool> ImportGISDataAsync(int nDatasourceType, string sTable, string sIDField, string sAreaFld, string sUHGroup, double rScalingFactor) {
            //Model
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            // Any of the three conditions stops the import before the datasource is looked up.
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1) {
                ServiceModule.ShowMsg("Junction digital twin data is empty.", MessageCategory.Error);
                return false;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (String.IsNullOrEmpty(sTable)) {
                ServiceModule.ShowMsg("Datasource is empty.", MessageCategory.Error);
                return false;
            }
            if (String.IsNullOrEmpty(sIDField)) {
                ServiceModule.ShowMsg("ID field is empty.", MessageCategory.Error); 
                return false;
            }
            if (String.IsNullOrEmpty(sAreaFld)) {
                ServiceModule.ShowMsg("Sewershed area field is empty.", MessageCategory.Error); 
                return false;
            }
            // Index 0 is passed as it stands. The same index selects the IDs further down.
            FeatureLayer pAssetLayer = AssetModule.GetAssetLayer(0);
            if (pAssetLayer == null) {
                ServiceModule.ShowMsg("Could not find junction layer.", MessageCategory.Error); 
                return false;
            }
            // The layer must resolve to a feature class. The feature class is not read afterwards.
            FeatureClass pFeatureClass = await LayerWrapper.GetFeatureClass(pAssetLayer);
            if (pFeatureClass == null) {
                ServiceModule.ShowMsg("The junction layer is invalid.", MessageCategory.Error);
                return false;
            }

            RowCursor pGISCursor = null;
            // The source is found by the same name lookup that ResetFieldsCombo uses. If a map has
            // two sources with that name, both take the first match.
            if (nDatasourceType == (int)DataSourceType.FeatureLayer) {
                var pLayer = MapView.Active.Map.FindLayers(sTable, true).OfType<FeatureLayer>().FirstOrDefault();
                if (pLayer != null) pGISCursor = await LayerWrapper.Search(pLayer);
            } else {
                var pTable = MapView.Active.Map.FindStandaloneTables(sTable).FirstOrDefault();
                if (pTable != null) pGISCursor = await LayerWrapper.Search(pTable);
            }
            if (pGISCursor == null) {
                ServiceModule.ShowMsg("Could not locate source GIS data.", MessageCategory.Error);
                return false;
            }

            // Field positions are looked up once and reused for every row. This holds because all
            // rows come from the same cursor.
            int nIDFieldIndex = await LayerWrapper.FindFieldAsync(pGISCursor, sIDField);
            if (nIDFieldIndex < 0) {
                ServiceModule.ShowMsg("Could not locate ID field " + sIDField + " in the datasource.", MessageCategory.Error);
                return false;
            }

            int nDmdFieldIndex = await LayerWrapper.FindFieldAsync(pGISCursor, sAreaFld);
            if (nDmdFieldIndex < 0) {
                ServiceModule.ShowMsg("Could not locate sewershed area field " + sAreaFld + " in the datasource.", MessageCategory.Error);
                return false;
            }

            //Selection ids
            HashSet<string> pSelectedIDSet = null;
            // Enabled is checked as well, because the box is disabled when no junctions are
            // selected. Index 0 is the same asset layer used as the junction layer above.
            if (this.chkSelection.Enabled && this.chkSelection.Checked) { 
                pSelectedIDSet = await GISTools.GetSelectedAssetIDSet(0);
            }

            // The dictionary holds the model's own Junction objects, so writes through it change
            // the model directly. The argument false is passed as it stands.
            Dictionary<string,Junction> pJunctionDict = pModelInfo.GetJunctionDictionary(false);
            // nTotal is only changed inside the queued task. It is read after that task has been
            // awaited, so the total shown covers every row.
            int nTotal = 0; //Records number that is importing

            await QueuedTask.Run(async () => {
                // Row access runs inside QueuedTask.Run because ArcGIS Pro data calls must run on
                // its worker thread.
                while (pGISCursor.MoveNext()) {
                    Row pGISRow = pGISCursor.Current;

                    // Rows with a blank ID are skipped without a message, unlike unknown IDs.
                    string sAssetID = StringHandling.DBObj2Str(pGISRow[nIDFieldIndex]);
                    if (String.IsNullOrEmpty(sAssetID)) continue;
                    // The selection set and the junction dictionary both match IDs by exact
                    // string, so the ID field must hold the same text as the junction IDs.
                    if (pSelectedIDSet != null && !pSelectedIDSet.Contains(sAssetID)) {
                        //Check whether this record is located in the selection or not.
                        continue;
                    }

                    // An unknown ID is reported and skipped, and the import goes on with the
                    // remaining records.
                    if (!pJunctionDict.ContainsKey(sAssetID)) {
                        //Check whether this junction is in the Junctions table or not.
                        ServiceModule.ShowMsg("Junction " + sAssetID + " does not exist.", MessageCategory.Error);
                        continue;
                    }
                    Junction pObj = pJunctionDict[sAssetID];
                    // A key whose value is null is skipped without a message.
                    if (pObj == null) continue;

                    //Sewershed Area
                    double rArea = 0;
                    // Negative areas are taken as positive before scaling. For example, -12000
                    // with factor 0.0001 gives 1.2. Blank or unparsable values come back as 0 and
                    // fail the check below.
                    rArea = Math.Abs(StringHandling.DBObj2Dbl(pGISRow[nDmdFieldIndex]));
                    rArea = rArea * rScalingFactor;
                    if (rArea <= 0) {
                        ServiceModule.ShowMsg("Record " + sAssetID + "'s sewershed area is 0 or less than 0.", MessageCategory.Error);
                        continue;
                    }

                    // Inflows and RDII are created only when missing. An existing RDII keeps its
                    // object, but its SewerArea and UHgroup are overwritten.
                    if (pObj.Inflows == null) pObj.Inflows = new Editor.SWMM.Inflow();
                    if (pObj.Inflows.RDII == null) pObj.Inflows.RDII = new Editor.SWMM.RDII();
                    pObj.Inflows.RDII.SewerArea = rArea;
                    pObj.Inflows.RDII.UHgroup = sUHGroup;

                    // Counts only records that were written. A junction ID that appears twice is
                    // counted twice, and the later record's area is the one kept.
                    nTotal++;
                } //End While
            });

            // The total is shown even when every row was skipped. For example, a source whose IDs
            // match no junction shows "Total imported records: 0".
            ServiceModule.ShowMsg("Total imported records: " + nTotal.ToString(), MessageCategory.Error);
            return true;
        }

        #endregion

        /// <summary>
        /// components is disposed only when this is a managed dispose and the container exists. The
        /// base call then releases the form's controls.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places the controls and connects the radio, Import and datasource handlers.
        /// cmbTable takes free text, but the field and group combos are drop-down lists, so only
        /// listed values can be chosen there. lblNote's text here is replaced in ReadDataAsync.
        /// </summary>
        private void InitializeComponent() {
            this.btnImport = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.optFeatureLayer = new System.Windows.Forms.RadioButton();
            this.optTable = new System.Windows.Forms.RadioButton();
            this.label9 = new System.Windows.Forms.Label();
            this.cmbIDField = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbTable = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbDemandFld = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbUHGroup = new System.Windows.Forms.ComboBox();
            this.chkSelection = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtScalingFactor = new System.Windows.Forms.TextBox();
            this.lblNote = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnImport
            // 
            this.btnImport.Location = new System.Drawing.Point(292, 279);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(94, 29);
            this.btnImport.TabIndex = 2;
            this.btnImport.Text = "Import";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(14, 10);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(124, 20);
            this.label7.TabIndex = 3;
            this.label7.Text = "Source data type:";
            // 
            // optFeatureLayer
            // 
            this.optFeatureLayer.AutoSize = true;
            this.optFeatureLayer.Location = new System.Drawing.Point(185, 8);
            this.optFeatureLayer.Name = "optFeatureLayer";
            this.optFeatureLayer.Size = new System.Drawing.Size(118, 24);
            this.optFeatureLayer.TabIndex = 4;
            this.optFeatureLayer.TabStop = true;
            this.optFeatureLayer.Text = "Feature Layer";
            this.optFeatureLayer.UseVisualStyleBackColor = true;
            this.optFeatureLayer.CheckedChanged += new System.EventHandler(this.optFeatureLayer_CheckedChanged);
            // 
            // optTable
            // 
            this.optTable.AutoSize = true;
            this.optTable.Location = new System.Drawing.Point(321, 8);
            this.optTable.Name = "optTable";
            this.optTable.Size = new System.Drawing.Size(65, 24);
            this.optTable.TabIndex = 5;
            this.optTable.TabStop = true;
            this.optTable.Text = "Table";
            this.optTable.UseVisualStyleBackColor = true;
            this.optTable.CheckedChanged += new System.EventHandler(this.optTable_CheckedChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(14, 84);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(119, 20);
            this.label9.TabIndex = 21;
            this.label9.Text = "Junction ID field:";
            // 
            // cmbIDField
            // 
            this.cmbIDField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbIDField.FormattingEnabled = true;
            this.cmbIDField.Location = new System.Drawing.Point(217, 81);
            this.cmbIDField.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbIDField.Name = "cmbIDField";
            this.cmbIDField.Size = new System.Drawing.Size(170, 28);
            this.cmbIDField.TabIndex = 22;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 48);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(87, 20);
            this.label1.TabIndex = 23;
            this.label1.Text = "Datasource:";
            // 
            // cmbTable
            // 
            this.cmbTable.FormattingEnabled = true;
            this.cmbTable.Location = new System.Drawing.Point(217, 45);
            this.cmbTable.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTable.Name = "cmbTable";
            this.cmbTable.Size = new System.Drawing.Size(170, 28);
            this.cmbTable.TabIndex = 24;
            this.cmbTable.SelectedIndexChanged += new System.EventHandler(this.cmbTable_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 120);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(150, 20);
            this.label2.TabIndex = 25;
            this.label2.Text = "Sewershed area field:";
            // 
            // cmbDemandFld
            // 
            this.cmbDemandFld.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDemandFld.FormattingEnabled = true;
            this.cmbDemandFld.Location = new System.Drawing.Point(217, 117);
            this.cmbDemandFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbDemandFld.Name = "cmbDemandFld";
            this.cmbDemandFld.Size = new System.Drawing.Size(170, 28);
            this.cmbDemandFld.TabIndex = 26;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 156);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(130, 20);
            this.label3.TabIndex = 27;
            this.label3.Text = "Default UH group:";
            // 
            // cmbUHGroup
            // 
            this.cmbUHGroup.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbUHGroup.FormattingEnabled = true;
            this.cmbUHGroup.Location = new System.Drawing.Point(217, 153);
            this.cmbUHGroup.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbUHGroup.Name = "cmbUHGroup";
            this.cmbUHGroup.Size = new System.Drawing.Size(170, 28);
            this.cmbUHGroup.TabIndex = 28;
            // 
            // chkSelection
            // 
            this.chkSelection.AutoSize = true;
            this.chkSelection.Location = new System.Drawing.Point(14, 249);
            this.chkSelection.Name = "chkSelection";
            this.chkSelection.Size = new System.Drawing.Size(245, 24);
            this.chkSelection.TabIndex = 64;
            this.chkSelection.Text = "Apply to selected junctions only.";
            this.chkSelection.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(14, 191);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(146, 20);
            this.label4.TabIndex = 65;
            this.label4.Text = "Area scaling factor *:";
            // 
            // txtScalingFactor
            // 
            this.txtScalingFactor.Location = new System.Drawing.Point(217, 188);
            this.txtScalingFactor.Name = "txtScalingFactor";
            this.txtScalingFactor.Size = new System.Drawing.Size(169, 27);
            this.txtScalingFactor.TabIndex = 66;
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new System.Drawing.Point(17, 222);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(353, 20);
            this.lblNote.TabIndex = 67;
            this.lblNote.Text = "* Unit conversion factor for converting area to acres.";
            // 
            // frmRDIIBuilder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(409, 319);
            this.Controls.Add(this.lblNote);
            this.Controls.Add(this.txtScalingFactor);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.chkSelection);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmbUHGroup);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbDemandFld);
            this.Controls.Add(this.cmbTable);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.cmbIDField);
            this.Controls.Add(this.optTable);
            this.Controls.Add(this.optFeatureLayer);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.btnImport);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmRDIIBuilder";
            this.Padding = new System.Windows.Forms.Padding(20, 10, 20, 20);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "RDII Builder";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
} //End namespace
