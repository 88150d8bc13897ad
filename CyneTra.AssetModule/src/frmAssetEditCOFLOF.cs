/*
 * Edits one COFItemInfo record in place. InitAsync must run before the form is shown. It fills the
 * lookup combos, loads the record into the controls and, while doing so, keeps the layer and table
 * change handlers from firing. Choosing a type in cmbType drives which overlapping field, layer
 * and table combos are visible or enabled. ValidateInput checks only the inputs that the chosen
 * type uses. btnOK_Click then writes the values back into the same object, clears its Classes if
 * anything changed and sets m_bOK for the caller to read after the form closes.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public partial class frmAssetEditCOFLOF : Form
    {
        /// <summary>
        /// The caller's record. btnOK_Click assigns its properties directly, so the caller sees the
        /// edits without any copy being returned.
        /// </summary>
        private COFItemInfo m_pCOFInfo;
        /// <summary>
        /// Becomes true only after validation passes and every value has been written back; Cancel
        /// or closing the window leaves it false.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// Set by the type, field, layer and table change handlers. InitAsync resets it after
        /// loading, because selecting items during loading fires those same handlers.
        /// </summary>
        public bool bDirty = false;
        /// <summary>
        /// True while InitAsync loads. cmbLayer_SelectedIndexChanged and
        /// cmbTable_SelectedIndexChanged return early while it is set, so ReadDataAsync can refill
        /// their dependent combos itself, in order.
        /// </summary>
        public bool m_bInit = false;

        /// <summary>
        /// Only builds the designer controls; all content is filled later by InitAsync.
        /// </summary>
        public frmAssetEditCOFLOF()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false when InitControl finds no asset registration info; otherwise ReadDataAsync
        /// completes and the method returns true with bDirty cleared.
        /// </summary>
        public async Task<bool> InitAsync(bool bIsCOF, bool bAddNew, COFItemInfo pCOFInfo)
        {
            m_bInit = true;
            this.Text = bIsCOF ? "Edit COF" : "Edit LOF";
            // The name can be typed only when a new item is being added; existing items keep their
            // name.
            txtName.Enabled = bAddNew;
            m_pCOFInfo = pCOFInfo;

            if (InitControl())
            {
                if (await ReadDataAsync())
                {
                    m_bInit = false;
                    bDirty = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills the type, layer, table, digital twin, time, inspection and DCI combos. Returns
        /// false only when AssetService has no AssetRegInfo.
        /// </summary>
        bool InitControl()
        {
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (null == assetRegInfo) return false;

            int assetType = assetRegInfo.GetActiveAssetType();

            // The code casts between cmbType.SelectedIndex and COFType in both directions, so the
            // order of these ten items must match the enum's values.
            cmbType.Items.Clear();

            cmbType.Items.Add("Attribute");
            cmbType.Items.Add("Proximity");
            cmbType.Items.Add("Crossing");
            cmbType.Items.Add("Digital Twin");
            cmbType.Items.Add("Saved Selection");
            cmbType.Items.Add("External Layer");
            cmbType.Items.Add("External Table");
            cmbType.Items.Add("Inspection");
            cmbType.Items.Add("DCI");
            cmbType.Items.Add("Saved Query");

            // Selecting an item fires cmbType_SelectedIndexChanged, which sets the initial
            // visibility of the controls and marks bDirty.
            cmbType.SelectedIndex = 0;

            string[] strArray = LayerWrapper.GetLayerList().ToArray();
            this.cmbLayer.Items.Clear();
            foreach (string item in strArray)
            {
                this.cmbLayer.Items.Add(item);
            }

            strArray = LayerWrapper.GetTableList().ToArray();
            cmbTable.Items.Clear();
            foreach (string item in strArray)
            {
                cmbTable.Items.Add(item);
            }

            cmbFieldOutput.Items.Clear();
            // For water registrations, the digital twin fields are listed whenever any exist;
            // otherwise they are listed only when AssetModule.IsAssetProLicenseEligible is true,
            // and the combo stays empty if it is not.
            string[] sField = AssetModule.GetDigitalTwinFieldArray(assetRegInfo.IsWater(), assetType, true, false);
            if (AssetService.GetInstance().AssetRegInfo.IsWater())
            {
                if (sField.Length > 0)
                {
                    foreach (string item in sField)
                    {
                        cmbFieldOutput.Items.Add(item);
                    }
                }
            }
            else
            {
                if (AssetModule.IsAssetProLicenseEligible())
                {
                    foreach (string item in sField)
                    {
                        cmbFieldOutput.Items.Add(item);
                    }
                }
            }

            if (cmbFieldOutput.Items.Count > 0) cmbFieldOutput.SelectedIndex = 0;

            // cmbTime and its label start hidden in the designer, so the filled list is not shown
            // unless something makes them visible.
            ModelWrapper.PopulateTimeCombo(cmbTime);

            cmbFieldInspection.Items.Clear();
            // For non-water pipes, the inspection choices are the public property names of
            // Inspection, read by reflection, minus its identifier properties. Other asset types
            // leave the combo empty.
            if (!AssetService.GetInstance().AssetRegInfo.IsWater() && assetType == (int)SURVEYED_ASSET_TYPE.PIPE)
            {
                Inspection pInspection = new Inspection();
                var tProperties = pInspection.GetType().GetProperties();
                foreach (var item in tProperties)
                {
                    if (item.Name == "UID" || item.Name == "InspectionID" || item.Name == "PipeID") continue;
                    cmbFieldInspection.Items.Add(item.Name);
                }
            }
            else if (!AssetService.GetInstance().AssetRegInfo.IsWater() && assetType == (int)SURVEYED_ASSET_TYPE.MANHOLE)
            {
                // Same reflection approach for manholes, using ManholeInspection and skipping
                // AssetID instead of PipeID.
                ManholeInspection pInspection = new ManholeInspection();
                var tProperties = pInspection.GetType().GetProperties();
                foreach (var item in tProperties)
                {
                    if (item.Name == "UID" || item.Name == "InspectionID" || item.Name == "AssetID") continue;
                    cmbFieldInspection.Items.Add(item.Name);
                }
            }

            // The DCI choices are a fixed list that is filled only for non-water pipes.
            cmbFieldDDM.Items.Clear();
            if (!AssetService.GetInstance().AssetRegInfo.IsWater() && assetType == (int)SURVEYED_ASSET_TYPE.PIPE)
            {
                cmbFieldDDM.Items.Add("DefectCount");
                cmbFieldDDM.Items.Add("DefectArea");
                cmbFieldDDM.Items.Add("DefectLength");
                cmbFieldDDM.Items.Add("MaxDepth");
                cmbFieldDDM.Items.Add("PeakScore");
                cmbFieldDDM.Items.Add("TotalScore");
                cmbFieldDDM.Items.Add("MeanScore");
                cmbFieldDDM.Items.Add("StructuralPeakScore");
                cmbFieldDDM.Items.Add("StructuralTotalScore");
                cmbFieldDDM.Items.Add("StructuralMeanScore");
                cmbFieldDDM.Items.Add("OMPeakScore");
                cmbFieldDDM.Items.Add("OMTotalScore");
                cmbFieldDDM.Items.Add("OMMeanScore");
            }

            return true;
        }

        /// <summary>
        /// The order of steps matters. Setting the type first applies visibility, and
        /// ResetFieldCombo fills cmbField. The layer or table is then set and its dependent combos
        /// are refilled explicitly, because m_bInit blocks the handlers, before the saved ID field
        /// is selected from them.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            txtName.Text = m_pCOFInfo.Name;
            txtWieght.Text = m_pCOFInfo.Weight.ToString();
            cmbType.SelectedIndex = (int)m_pCOFInfo.COFType;

            await ResetFieldCombo();

            if(m_pCOFInfo.COFType == COFType.External_Table)
            {
                // Setting Text selects a matching list item when one exists. If the saved table
                // name is not in the list, SelectedIndex stays -1 and ResetTableControls leaves
                // the field combos unfilled.
                cmbTable.Text = m_pCOFInfo.LayerName;
                await ResetTableControls();

                WinControl.SelectComboItem(cmbTableIDFld, m_pCOFInfo.IDField);
            }
            else
            {
                cmbLayer.Text = m_pCOFInfo.LayerName;
                await ResetLayerControls();

                WinControl.SelectComboItem(cmbLayerIDFld, m_pCOFInfo.IDField);
            }

            txtWhereClause.Text = m_pCOFInfo.WhereClause;
            txtMaxDistance.Text = m_pCOFInfo.MaxDistance.ToString();

            // Sends FieldName to the combo that belongs to the type, using the same mapping that
            // btnOK_Click uses to read it back.
            if (m_pCOFInfo.COFType == COFType.Digital_Twin)
            {
                cmbFieldOutput.Text = m_pCOFInfo.FieldName;
            }
            else if (m_pCOFInfo.COFType == COFType.External_Layer || m_pCOFInfo.COFType == COFType.Proximity || m_pCOFInfo.COFType == COFType.Crossing)
            {
                WinControl.SelectComboItem(cmbFieldLayer, m_pCOFInfo.FieldName);
            }
            else if (m_pCOFInfo.COFType == COFType.External_Table)
            {
                WinControl.SelectComboItem(cmbFieldTable, m_pCOFInfo.FieldName);
            }
            else if (m_pCOFInfo.COFType == COFType.Inspection)
            {
                WinControl.SelectComboItem(cmbFieldInspection, m_pCOFInfo.FieldName);
            }
            else if (m_pCOFInfo.COFType == COFType.DCI)
            {
                WinControl.SelectComboItem(cmbFieldDDM, m_pCOFInfo.FieldName);
            }
            else
            {
                cmbField.Text = m_pCOFInfo.FieldName;
            }

            // TimeStep is applied only when it fits the list; for example, with 3 time items a
            // saved TimeStep of 3 is skipped and the combo keeps its current selection.
            if (cmbTime.Items.Count > 0 && m_pCOFInfo.TimeStep < cmbTime.Items.Count)
            {
                cmbTime.SelectedIndex = m_pCOFInfo.TimeStep;
            }
            return true;
        }

        /// <summary>
        /// Tests only the inputs used by the selected type. At the first gap it shows a warning and
        /// returns false. Proximity and Crossing need only a layer, and Saved Selection and Saved
        /// Query need nothing.
        /// </summary>
        private bool ValidateInput()
        {
            if (cmbType.SelectedIndex == (int)COFType.Proximity || cmbType.SelectedIndex == (int)COFType.Crossing)
            {
                if (string.IsNullOrWhiteSpace(cmbLayer.Text))
                {
                    ServiceModule.ShowMsg("The layer is empty.", MessageCategory.Warning, null);
                    return false;
                }
            }
            else if (cmbType.SelectedIndex == (int)COFType.Digital_Twin)
            {
                if (string.IsNullOrWhiteSpace(cmbFieldOutput.Text))
                {
                    ServiceModule.ShowMsg("The data field is empty.", MessageCategory.Warning, null);
                    return false;
                }
            }
            else if (cmbType.SelectedIndex == (int)COFType.External_Layer)
            {
                if (string.IsNullOrWhiteSpace(cmbFieldLayer.Text))
                {
                    ServiceModule.ShowMsg("The data field is empty.", MessageCategory.Warning, null);
                    return false;
                }
                if (string.IsNullOrWhiteSpace(cmbLayerIDFld.Text))
                {
                    ServiceModule.ShowMsg("The ID field is empty.", MessageCategory.Warning, null);
                    return false;
                }
            }
            else if (cmbType.SelectedIndex == (int)COFType.External_Table)
            {
                if (string.IsNullOrWhiteSpace(cmbFieldTable.Text))
                {
                    ServiceModule.ShowMsg("The data field is empty.", MessageCategory.Warning, null);
                    return false;
                }
                if (string.IsNullOrWhiteSpace(cmbTableIDFld.Text))
                {
                    ServiceModule.ShowMsg("The ID field is empty.", MessageCategory.Warning, null);
                    return false;
                }
            }
            else if(cmbType.SelectedIndex == (int)COFType.Inspection)
            {
                if (string.IsNullOrWhiteSpace(cmbFieldInspection.Text))
                {
                    ServiceModule.ShowMsg("The data field is empty.", MessageCategory.Warning, null);
                    return false;
                }
            }
            else if (cmbType.SelectedIndex == (int)COFType.DCI)
            {
                if (string.IsNullOrWhiteSpace(cmbFieldDDM.Text))
                {
                    ServiceModule.ShowMsg("The data field is empty.", MessageCategory.Warning, null);
                    return false;
                }
            }
            else if(cmbType.SelectedIndex != (int)COFType.Saved_Selection && cmbType.SelectedIndex != (int)COFType.Saved_Query)
            {
                if (string.IsNullOrWhiteSpace(cmbField.Text))
                {
                    ServiceModule.ShowMsg("The data field is empty.", MessageCategory.Warning, null);
                    return false;
                }
            }

            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!ValidateInput()) return;

            m_pCOFInfo.Name = txtName.Text;
            // Weight and MaxDistance are parsed by StringHandling.Str2Dbl, which is given 0 as its
            // default, and are then narrowed to float.
            m_pCOFInfo.Weight = (float)StringHandling.Str2Dbl(txtWieght.Text, 0);
            m_pCOFInfo.COFType = (COFType)cmbType.SelectedIndex;
            // Only External Table takes the layer name and ID field from the table combos. Every
            // other type stores the layer combos' text, even when those combos are disabled.
            if (cmbType.SelectedIndex == (int)COFType.External_Table)
            {
                m_pCOFInfo.LayerName = cmbTable.Text;
                m_pCOFInfo.IDField = cmbTableIDFld.Text;
            }
            else
            {
                m_pCOFInfo.LayerName = cmbLayer.Text;
                m_pCOFInfo.IDField = cmbLayerIDFld.Text;
            }

            // Reads FieldName from the same combo that ReadDataAsync filled for each type.
            if (cmbType.SelectedIndex == (int)COFType.Digital_Twin)
            {
                m_pCOFInfo.FieldName = cmbFieldOutput.Text;
            }
            else if (cmbType.SelectedIndex == (int)COFType.External_Layer || cmbType.SelectedIndex == (int)COFType.Proximity || cmbType.SelectedIndex == (int)COFType.Crossing)
            {
                m_pCOFInfo.FieldName = cmbFieldLayer.Text;
            }
            else if (cmbType.SelectedIndex == (int)COFType.External_Table)
            {
                m_pCOFInfo.FieldName = cmbFieldTable.Text;
            }
            else if (cmbType.SelectedIndex == (int)COFType.Inspection)
            {
                m_pCOFInfo.FieldName = cmbFieldInspection.Text;
            }
            else if (cmbType.SelectedIndex == (int)COFType.DCI)
            {
                m_pCOFInfo.FieldName = cmbFieldDDM.Text;
            }
            else
            {
                m_pCOFInfo.FieldName = cmbField.Text;
            }

            m_pCOFInfo.WhereClause = txtWhereClause.Text.Trim();
            m_pCOFInfo.MaxDistance = (float)StringHandling.Str2Dbl(txtMaxDistance.Text, 0);
            m_pCOFInfo.TimeStep = cmbTime.SelectedIndex;
            // SelectedIndex is -1 when no time item is chosen, so it is stored as 0.
            if (m_pCOFInfo.TimeStep < 0) m_pCOFInfo.TimeStep = 0;

            // Any change recorded in bDirty empties the existing Classes list. A null list is left
            // as it is.
            if (bDirty)
            {
                if(m_pCOFInfo.Classes != null)
                {
                    m_pCOFInfo.Classes.Clear();
                }
            }

            m_bOK = true;
            Close();
        }

        /// <summary>
        /// Closes without touching m_pCOFInfo, so m_bOK stays false.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Fills cmbField with fields of the active asset layer found in the active map, leaving
        /// out the pipe asset ID field. It returns early with the combo unchanged when no active
        /// asset layer name is set.
        /// </summary>
        private async Task ResetFieldCombo()
        {
            string sLayer = "";
            string sAssetIDFld = "";

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            sLayer = regInfo.GetActiveAssetLayer();
            sAssetIDFld = regInfo.GetPipeAssetIDField();

            if (string.IsNullOrEmpty(sLayer)) return;

            FeatureLayer layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            string[] sFields = await GetCOFFieldArray(layer, sAssetIDFld);

            this.cmbField.Items.Clear();
            foreach (string item in sFields)
            {
                this.cmbField.Items.Add(item);
            }
            if (cmbField.Items.Count > 0) cmbField.SelectedIndex = 0;
        }

        /// <summary>
        /// Many field combos share one spot on the form (x 138, y 177 or 178), as do
        /// cmbLayer/cmbTable and the two ID field combos. Visibility therefore decides which of
        /// them the user sees for each type.
        /// </summary>
        private void cmbType_SelectedIndexChanged(object sender, EventArgs e)
        {
            lblField.Enabled = cmbType.SelectedIndex == (int)COFType.Attribute
                || cmbType.SelectedIndex == (int)COFType.Proximity
                || cmbType.SelectedIndex == (int)COFType.Crossing
                || cmbType.SelectedIndex == (int)COFType.Digital_Twin
                || cmbType.SelectedIndex == (int)COFType.External_Layer
                || cmbType.SelectedIndex == (int)COFType.External_Table
                || cmbType.SelectedIndex == (int)COFType.Inspection;

            // cmbField can be edited only for Attribute; for Proximity, Crossing and Saved
            // Selection it is shown but disabled.
            cmbField.Enabled = cmbType.SelectedIndex == (int)COFType.Attribute;
            cmbField.Visible = cmbType.SelectedIndex == (int)COFType.Attribute
                || cmbType.SelectedIndex == (int)COFType.Proximity
                || cmbType.SelectedIndex == (int)COFType.Crossing
                || cmbType.SelectedIndex == (int)COFType.Saved_Selection;

            cmbFieldOutput.Visible = cmbType.SelectedIndex == (int)COFType.Digital_Twin;

            cmbFieldLayer.Visible = cmbType.SelectedIndex == (int)COFType.Proximity
                || cmbType.SelectedIndex == (int)COFType.Crossing
                || cmbType.SelectedIndex == (int)COFType.External_Layer;

            cmbFieldTable.Visible = cmbType.SelectedIndex == (int)COFType.External_Table;
            cmbFieldInspection.Visible = cmbType.SelectedIndex == (int)COFType.Inspection;
            cmbFieldDDM.Visible = cmbType.SelectedIndex == (int)COFType.DCI;

            lblLayer.Text = cmbType.SelectedIndex == (int)COFType.External_Table ? "Table:" : "Layer:";
            lblLayer.Enabled = cmbType.SelectedIndex == (int)COFType.Proximity
                || cmbType.SelectedIndex == (int)COFType.Crossing
                || cmbType.SelectedIndex == (int)COFType.External_Layer
                || cmbType.SelectedIndex == (int)COFType.External_Table;

            cmbLayer.Enabled = cmbType.SelectedIndex == (int)COFType.Proximity
                || cmbType.SelectedIndex == (int)COFType.Crossing
                || cmbType.SelectedIndex == (int)COFType.External_Layer;
            // The layer and table combos overlap. External Table shows the table combo, and every
            // other type shows the layer combo.
            cmbLayer.Visible = cmbType.SelectedIndex != (int)COFType.External_Table;
            cmbTable.Visible = cmbType.SelectedIndex == (int)COFType.External_Table;

            lblIDField.Enabled = cmbType.SelectedIndex == (int)COFType.External_Layer
                || cmbType.SelectedIndex == (int)COFType.External_Table;

            cmbTableIDFld.Visible = cmbType.SelectedIndex == (int)COFType.External_Table;
            cmbLayerIDFld.Visible = cmbType.SelectedIndex != (int)COFType.External_Table;

            cmbLayerIDFld.Enabled = cmbType.SelectedIndex == (int)COFType.External_Layer;

            lblWhereClause.Enabled = cmbType.SelectedIndex == (int)COFType.Proximity || cmbType.SelectedIndex == (int)COFType.Crossing;
            txtWhereClause.Enabled = cmbType.SelectedIndex == (int)COFType.Proximity || cmbType.SelectedIndex == (int)COFType.Crossing;

            lblMaxDistance.Enabled = cmbType.SelectedIndex == (int)COFType.Proximity;
            txtMaxDistance.Enabled = cmbType.SelectedIndex == (int)COFType.Proximity;

            lblTimeStep.Enabled = cmbType.SelectedIndex == (int)COFType.Digital_Twin;
            cmbTime.Enabled = cmbType.SelectedIndex == (int)COFType.Digital_Twin;

            // Every type change counts as an edit, including the one made while loading, which
            // InitAsync then resets.
            bDirty = true;
        }

        /// <summary>
        /// Returns a leading empty string, then the name of each layer field except Shape, OBJECTID
        /// and the asset ID field, keeping only fields whose FieldType is at or below
        /// FieldType.Date in the enum. For example, fields OBJECTID, Shape, ASSET_ID and Diameter,
        /// with ASSET_ID as the ID field, give "" and Diameter if Diameter's type passes.
        /// </summary>
        private async Task<string[]> GetCOFFieldArray(FeatureLayer pFeatureLayer, string sAssetIDField)
        {
            List<string> oCOFField = new List<string>();

            IReadOnlyList<Field> oList = await LayerWrapper.GetFields(pFeatureLayer);

            oCOFField.Add("");
            foreach (Field fld in oList)
            {
                if (fld.Name != "Shape" && fld.Name != "OBJECTID" && fld.Name != sAssetIDField)
                {
                    if (fld.FieldType <= FieldType.Date)
                        oCOFField.Add(fld.Name);
                }
            }
            return oCOFField.ToArray();
        }

        /// <summary>
        /// Picking a digital twin field counts as an edit.
        /// </summary>
        private void cmbFieldOutput_SelectedIndexChanged(object sender, EventArgs e)
        {
            bDirty = true;
        }

        private void cmbField_SelectedIndexChanged(object sender, EventArgs e)
        {
            bDirty = true;
        }

        /// <summary>
        /// Clears and refills the data field and ID field combos from the selected layer. With no
        /// selection it returns before clearing, so the old items stay.
        /// </summary>
        private async Task ResetLayerControls()
        {
            if (cmbLayer.SelectedIndex < 0) return;

            this.cmbFieldLayer.Items.Clear();
            this.cmbLayerIDFld.Items.Clear();

            string sLayer = this.cmbLayer.Text;
            if (string.IsNullOrEmpty(sLayer)) return;

            await LayerWrapper.PopulateFieldCombo(sLayer, this.cmbFieldLayer, "", true);
            await LayerWrapper.PopulateFieldCombo(sLayer, this.cmbLayerIDFld, "", false);
        }

        /// <summary>
        /// An async void handler. It is skipped during loading because ReadDataAsync awaits
        /// ResetLayerControls itself; running it then would start a second refill of the same
        /// combos alongside that one.
        /// </summary>
        private async void cmbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;

            bDirty = true;

            await ResetLayerControls();
        }

        /// <summary>
        /// The table counterpart of ResetLayerControls. It refills both the data field combo and
        /// the ID field combo with the same table field list.
        /// </summary>
        private async Task ResetTableControls()
        {
            if (cmbTable.SelectedIndex < 0) return;

            this.cmbFieldTable.Items.Clear();
            this.cmbTableIDFld.Items.Clear();

            string sTable = this.cmbTable.Text;
            if (string.IsNullOrEmpty(sTable)) return;

            await LayerWrapper.PopulateTableFieldCombo(sTable, this.cmbFieldTable, "");
            await LayerWrapper.PopulateTableFieldCombo(sTable, this.cmbTableIDFld, "");
        }

        /// <summary>
        /// Skipped during loading for the same reason as cmbLayer_SelectedIndexChanged; afterwards,
        /// a new table marks bDirty and refills its field combos.
        /// </summary>
        private async void cmbTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;

            bDirty = true;

            await ResetTableControls();
        }

        /// <summary>
        /// Choosing a different table ID field counts as an edit.
        /// </summary>
        private void cmbTableIDFld_SelectedIndexChanged(object sender, EventArgs e)
        {
            bDirty = true;
        }
    }
}
