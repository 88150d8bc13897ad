/*
 * Builds training data for an asset failure-prediction model from a wizard form. InitAsync fills
 * the choice lists and loads a saved FailurePredictionInfo, keeping m_bInit true so the selection
 * handlers stay idle while ReadDataAsync awaits each field-list rebuild in turn. SaveData copies
 * the controls back into that same object. When the attribute page is left, wizd_NextClick reads
 * failures from a GIS layer or table, from pipe inspections or from DDM fault data, and joins them
 * by asset ID to every asset feature. It then passes the rows to the asset service for the
 * database and for a CSV file built with the testing fraction. Every layer and table comes from
 * the active ArcGIS Pro map, and the row reads run inside QueuedTask.Run.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using ArcGIS.Core.CIM;


using System;
using System.Linq;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Wizard form. The first page picks the asset source, the install-year field, the testing
    /// share and the failure source. The attribute page picks the feature fields. Leaving the
    /// attribute page builds and stores the training rows.
    /// </summary>
    public class frmAssetFailureModelBuilder : Form
    {
        /// <summary>
        /// Only creates the controls. The lists and saved values appear once InitAsync is awaited,
        /// and m_bInit stays true until that call ends, so selection changes raised before then do
        /// not rebuild any field list.
        /// </summary>
        public frmAssetFailureModelBuilder()
        {
            // Wires the SelectedIndexChanged, NextClick and KeyUp handlers, so every handler below
            // is reached only through the events set there.
            InitializeComponent();
        }
        /// <summary>
        /// In layer mode (SkipAssetRegister), the items are the active map's feature layer names,
        /// and the last name passing the PRESSURIZEDMAIN test is preselected. In register mode, the
        /// items are enum names, and the selected index is what SaveData stores as AssetType.
        /// </summary>
        private void PopulateAssetTypeCombo()
        {
            // Cleared first so that a repeated call does not append the same names a second time.
            cmbAssetType.Items.Clear();
            if (AssetModule.SkipAssetRegister)
            {
                // GetLayersAsFlattenedList also returns layers nested in group layers, and OfType
                // keeps only feature layers, so the items follow the map's flattened layer order.
                IEnumerable<FeatureLayer> pFeatureLayers = (IEnumerable<FeatureLayer>)(ArcGIS.Desktop.Mapping.MapView.Active.Map.GetLayersAsFlattenedList()).OfType<FeatureLayer>();
                cmbAssetType.Items.Clear();
                foreach (FeatureLayer pFeatureLayer in pFeatureLayers)
                {
                    cmbAssetType.Items.Add(pFeatureLayer.Name);
                    if (pFeatureLayer.Name.ToUpper().IndexOf("PRESSURIZEDMAIN") > 0)
                    {
                        // This runs inside InitAsync while m_bInit is true, so the
                        // SelectedIndexChanged raised by this assignment does not rebuild the
                        // field lists.
                        cmbAssetType.SelectedIndex = cmbAssetType.Items.Count - 1;
                    }
                }
            }
            else
            {
                // m_pAssetReginfo must already be set, which InitAsync does before it calls
                // InitControl.
                if (m_pAssetReginfo.IsWater())
                {
                    // Incrementing the enum value walks every integer from Junction to Pipe. An
                    // item's index is therefore its value minus Junction's value, and any value
                    // without a name would show as its number.
                    for (CyneTra.Core.Common.WaterAssetType i = CyneTra.Core.Common.WaterAssetType.Junction;
                         i <= CyneTra.Core.Common.WaterAssetType.Pipe; ++i)
                    {
                        cmbAssetType.Items.Add(i.ToString());
                    }
                    // Setting SelectedIndex at or past Items.Count throws
                    // ArgumentOutOfRangeException, so this default needs the loop above to add at
                    // least six items.
                    cmbAssetType.SelectedIndex = 5;
                }
                else
                {
                    for (CyneTra.Core.Common.SewerAssetType i = CyneTra.Core.Common.SewerAssetType.Manhole;
                         i <= CyneTra.Core.Common.SewerAssetType.Pipe; ++i)
                    {
                        cmbAssetType.Items.Add(i.ToString());
                    }
                    // As in the water branch, this fixed default needs at least nine items from
                    // the loop above.
                    cmbAssetType.SelectedIndex = 8;
                }
            }
        }

        /// <summary>
        /// Returns without touching the combos when no map view or map is active. The layer and
        /// table combos are filled independently, and in each the last name passing the BREAK/LEAK
        /// test stays selected.
        /// </summary>
        private void PopulateFailureLayerCombo()
        {
            if (ArcGIS.Desktop.Mapping.MapView.Active == null) return;
            if (ArcGIS.Desktop.Mapping.MapView.Active.Map == null) return;

            // Group layers are searched too, and only feature layers become items, so the failure
            // layer combo and the asset type combo in layer mode list the same names.
            IEnumerable<FeatureLayer> pFeatureLayers = (IEnumerable<FeatureLayer>)(ArcGIS.Desktop.Mapping.MapView.Active.Map.GetLayersAsFlattenedList()).OfType<FeatureLayer>();
            cmbFailureLayer.Items.Clear();
            foreach (FeatureLayer pFeatureLayer in pFeatureLayers)
            {
                cmbFailureLayer.Items.Add(pFeatureLayer.Name);
                if (pFeatureLayer.Name.ToUpper().IndexOf("BREAK") > 0 || pFeatureLayer.Name.ToUpper().IndexOf("LEAK") > 0)
                {
                    cmbFailureLayer.SelectedIndex = cmbFailureLayer.Items.Count - 1;
                }
            }

            // Standalone tables come from their own list, so the table combo holds only table
            // names and never a feature layer name.
            var standaloneTables = ArcGIS.Desktop.Mapping.MapView.Active.Map.GetStandaloneTablesAsFlattenedList();
            cmbFailureTable.Items.Clear();
            foreach (var pTable in standaloneTables)
            {
                cmbFailureTable.Items.Add(pTable.Name);
                if (pTable.Name.ToUpper().IndexOf("BREAK") > 0 || pTable.Name.ToUpper().IndexOf("LEAK") > 0)
                {
                    cmbFailureTable.SelectedIndex = cmbFailureTable.Items.Count - 1;
                }
            }

        }

        /// <summary>
        /// The datasource order (0 layer, 1 table, 2 inspection, 3 DCI) is the index stored as
        /// FailureDatasource and tested in wizd_NextClick and PopulateGISFailureDataAsync. The
        /// asset ID combo is editable only in layer mode, since register mode takes the ID field
        /// from the mapping.
        /// </summary>
        private bool InitControl()
        {
            // Returning false here leaves every combo empty, and InitAsync then skips
            // ReadDataAsync and returns false.
            if (CyneTra.Application.AssetService.GetInstance() == null) return false;
            // Same register object that InitAsync stores in m_pAssetReginfo. Only the water test
            // below reads it.
            CyneTra.Core.Info.AssetRegInfo pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            welcomeWizardPage1.IntroductionText = "This wizard will guide you to predict the failure probability of your assets using our state-of-art machine learning algorithms.";

            cmbAssetIDFld.Enabled = AssetModule.SkipAssetRegister;
            lblAssetIDFld.Enabled = AssetModule.SkipAssetRegister;

            // Choices are whole percentages stored as text. SaveData parses Text, so a typed value
            // outside 5 to 20 is clamped there. Index 1 selects "10".
            cmbPercentTesting.Items.Clear();
            cmbPercentTesting.Items.Add("5");
            cmbPercentTesting.Items.Add("10");
            cmbPercentTesting.Items.Add("15");
            cmbPercentTesting.Items.Add("20");
            cmbPercentTesting.SelectedIndex = 1;

            // The position of each item is the FailureDatasource code. Water registers get only
            // the first two items, so their selection can only be 0 or 1.
            cmbFailureDatasource.Items.Clear();
            cmbFailureDatasource.Items.Add("External Layer");
            cmbFailureDatasource.Items.Add("External Table");

            if (!pAssetReginfo.IsWater())
            {
                cmbFailureDatasource.Items.Add("Inspection");
                cmbFailureDatasource.Items.Add("DCI");
            }

            // After Clear, SelectedIndex is -1, so this assignment always raises the datasource
            // handler and gives the layer set its starting enabled and visible state.
            cmbFailureDatasource.SelectedIndex = 0;

            cmbInspectionField.Items.Clear();
            // The order of these four items is the InspFailureFld code that both failure readers
            // switch on. Inserting or reordering an item changes which score is tested.
            cmbInspectionField.Items.Add("Peak Score");
            cmbInspectionField.Items.Add("Peak Structual Score");
            cmbInspectionField.Items.Add("Peak O&M Score");
            cmbInspectionField.Items.Add("Total Score");
            cmbInspectionField.SelectedIndex = 0;

            cmbInspectionScore.Items.Clear();
            // Cutoff choices are 1 to 5, and the default is 5.
            for (int i = 1; i <= 5; ++i)
            {
                // Items are ints. SaveData reads Text, which shows the int as a string, and
                // ReadDataAsync writes the saved cutoff back as text.
                cmbInspectionScore.Items.Add(i);
            }
            cmbInspectionScore.SelectedIndex = 4;

            // Both lists are filled here, before ReadDataAsync, because that method selects saved
            // names into the combos these calls fill.
            PopulateAssetTypeCombo();
            PopulateFailureLayerCombo();

            return true;
        }

        /// <summary>
        /// The settings object given to InitAsync. ReadDataAsync reads it, SaveData overwrites it,
        /// and the build in wizd_NextClick reads it again.
        /// </summary>
        private CyneTra.Core.Risk.FailurePredictionInfo m_pFailurePredict = null;
        /// <summary>
        /// Cached by InitAsync. It supplies the water test, the layer mappings by index, and
        /// ReferenceYear, which is used for ages and default failure years.
        /// </summary>
        private CyneTra.Core.Info.AssetRegInfo m_pAssetReginfo = null;
        /// <summary>
        /// Fills the static choices, then loads the saved settings of pFailurePredict into the
        /// controls. Returns false when the asset service is missing. SaveData later writes back
        /// into the same object.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> InitAsync(CyneTra.Core.Risk.FailurePredictionInfo pFailurePredict)
        {
            // Set again here, so that a second InitAsync call on the same form also keeps the
            // handlers quiet while the controls are reloaded.
            m_bInit = true;
            // Read before InitControl, because PopulateAssetTypeCombo and the build both depend on
            // this cached register.
            m_pAssetReginfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            m_pFailurePredict = pFailurePredict;

            bool bResult = InitControl();
            // ReadDataAsync runs only when InitControl succeeded. When it fails, the saved
            // settings are never loaded into the controls.
            if (bResult) bResult = await ReadDataAsync();

            // Only from here on do user changes to the combos repopulate the field lists.
            m_bInit = false;

            return bResult;

        }
        /// <summary>
        /// Runs while m_bInit is true, so the asset type, failure layer and failure table handlers
        /// return at once. Each Reset call is awaited here instead, so every field combo is filled
        /// before the saved field name is selected into it. Selecting a name before its combo is
        /// populated finds nothing.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> ReadDataAsync()
        {
            // In layer mode the saved name goes into the editable combo's Text, and a matching
            // item becomes selected. A name missing from the list leaves SelectedIndex at -1, so
            // ResetAssetTypeControls returns without filling any field list. In register mode, an
            // out-of-range saved index keeps the default chosen by PopulateAssetTypeCombo.
            if (AssetModule.SkipAssetRegister) cmbAssetType.Text = GetAssetLayer();
            else if (m_pFailurePredict.AssetType >= 0 && m_pFailurePredict.AssetType < cmbAssetType.Items.Count) cmbAssetType.SelectedIndex = m_pFailurePredict.AssetType;
            await ResetAssetTypeControls();			
			// Assigned as Text, so a saved ID field name that the combo does not list still shows.
			// In register mode the combo is disabled and SaveData does not read it.
			cmbAssetIDFld.Text = m_pFailurePredict.AssetIDField;
			WinControl.SelectComboItem(cmbInstallationYearFld, m_pFailurePredict.InstallationYearField, "");

            // PercentForTesting is a double, so a saved 10 shows as "10" and matches the item
            // text. A value such as 12.5 shows as typed text with no matching item.
            cmbPercentTesting.Text = m_pFailurePredict.PercentForTesting.ToString();

            // The datasource handler does not check m_bInit, so this assignment also applies the
            // enabled and visible state for the saved source. When the value does not change, the
            // assignment in InitControl has already applied it.
            cmbFailureDatasource.SelectedIndex = m_pFailurePredict.FailureDatasource;

			// An empty saved name keeps the BREAK/LEAK preselection made by
			// PopulateFailureLayerCombo.
			if (!string.IsNullOrEmpty(m_pFailurePredict.FailureLayer))
			{
				WinControl.SelectComboItem(cmbFailureLayer, m_pFailurePredict.FailureLayer, "");
			}
            await ResetFailureLayerControls();

			WinControl.SelectComboItem(cmbFaulureAssetIDField, m_pFailurePredict.FailureLayerAssetIDField, "");
			WinControl.SelectComboItem(cmbFailureYearField, m_pFailurePredict.FailureYearField, "");

            // As for the layer, an empty saved table name keeps the preselection from
            // PopulateFailureLayerCombo.
            if (!string.IsNullOrEmpty(m_pFailurePredict.FailureTable))
            {
                WinControl.SelectComboItem(cmbFailureTable, m_pFailurePredict.FailureTable, "");
            }
            await ResetFailureTableControls();

            WinControl.SelectComboItem(cmbTableAssetIDField, m_pFailurePredict.FailureTableAssetIDField, "");
            WinControl.SelectComboItem(cmbTableYearField, m_pFailurePredict.FailureTableYearField, "");

            // cmbInspectionField is a DropDownList and the index is applied directly, so the saved
            // value must be -1 or 0 to 3. A larger value throws ArgumentOutOfRangeException.
            cmbInspectionField.SelectedIndex = m_pFailurePredict.InspFailureFld;
            // cmbInspectionScore is editable, so a saved cutoff such as 2.5 shows as text even
            // though none of the items 1 to 5 matches it.
            cmbInspectionScore.Text = m_pFailurePredict.InspFailureCutoff.ToString();

            List<CyneTra.Core.Risk.AttributeFeatureInfo> lst = m_pFailurePredict.AttributeFeatures;
            // PopulateFieldList checks every item, so each item's state is set here from the saved
            // list. Names found in AttributeFeatures end up checked and all others unchecked. With
            // an empty saved list, nothing stays checked.
            for (int i = 0; i < lstAttributeFld.Items.Count; ++i)
            {
                // This test and SaveData both take the name with GetFirstToken on "(" from the
                // same item text. A stored FieldName therefore compares equal to the token made
                // from its own list item.
                if (lst.Exists(x => x.FieldName == CyneTra.Core.Utl.StringHandling.GetFirstToken(lstAttributeFld.Items[i].ToString(), "(")))
                {
                    lstAttributeFld.SetItemChecked(i, true);
                    continue;
                }

                lstAttributeFld.SetItemChecked(i, false);
            }

            return true;
        }
        /// <summary>
        /// Copies the control state into m_pFailurePredict. In register mode only the combo index
        /// is stored, as AssetType. The layer name and ID field are looked up later through
        /// LayerMappingInfo. Always returns true.
        /// </summary>
        private bool SaveData()
        {
            if(AssetModule.SkipAssetRegister)
            {
                m_pFailurePredict.AssetLayer = cmbAssetType.Text;
                // Read from Text, so a typed field name that is not in the list is stored as it
                // is. It is checked only by FindField during the build.
                m_pFailurePredict.AssetIDField = cmbAssetIDFld.Text;
            }
            else
            {
                m_pFailurePredict.AssetType = cmbAssetType.SelectedIndex;
            }
            // This name is also checked only during the build, where FindField failing to locate
            // it ends the asset row read with a message.
            m_pFailurePredict.InstallationYearField = cmbInstallationYearFld.Text;

            // Text that yields 0 is raised to 5 with a message. The stored value is a percentage,
            // and wizd_NextClick divides it by 100, so 10 becomes 0.1.
            m_pFailurePredict.PercentForTesting = CyneTra.Core.Utl.StringHandling.Str2Dbl(cmbPercentTesting.Text, 0);
            if (m_pFailurePredict.PercentForTesting < 5)
            {
                ServiceModule.ShowMsg("Sampling data for testing can not be less than 5%.  5% is assumed.");
                m_pFailurePredict.PercentForTesting = 5;
            }
            else if(m_pFailurePredict.PercentForTesting > 20)
            {
                // Example: typed text 25 stores 20 after this message. A value such as 12.5 lies
                // within 5 to 20 and is kept unchanged.
                ServiceModule.ShowMsg("Sampling data for testing can not be more than 20%.  20% is assumed.");
                m_pFailurePredict.PercentForTesting = 20;
            }

            // wizd_NextClick branches on 2 and 3, and PopulateGISFailureDataAsync on 1. Any other
            // value, including 0 or -1 when nothing is selected, takes the failure layer path.
            m_pFailurePredict.FailureDatasource = cmbFailureDatasource.SelectedIndex;
            // The layer and table settings are both stored whatever the source is, so switching
            // sources keeps the other set's choices for the next run.
            m_pFailurePredict.FailureLayer = cmbFailureLayer.Text;
            m_pFailurePredict.FailureLayerAssetIDField = cmbFaulureAssetIDField.Text;
            m_pFailurePredict.FailureYearField = cmbFailureYearField.Text;
            m_pFailurePredict.FailureTable = cmbFailureTable.Text;
            m_pFailurePredict.FailureTableAssetIDField = cmbTableAssetIDField.Text;
            m_pFailurePredict.FailureTableYearField = cmbTableYearField.Text;

            // Stored as the combo position, which the readers' switch maps to a score. -1, from no
            // selection, matches no case and scores 0.
            m_pFailurePredict.InspFailureFld = cmbInspectionField.SelectedIndex;
            // A failure is a score at or above this cutoff, matching the ">=" label. A cutoff of 0
            // admits every non-negative score.
            m_pFailurePredict.InspFailureCutoff = CyneTra.Core.Utl.StringHandling.Str2Dbl(cmbInspectionScore.Text, 0);

            // Replaced rather than appended, so each save reflects exactly the items checked now,
            // and an earlier run's features do not linger.
            m_pFailurePredict.AttributeFeatures = new List<CyneTra.Core.Risk.AttributeFeatureInfo>();
            // nAttCount numbers the non-string fields and nNumCount numbers the string fields,
            // according to the type test below.
            int nAttCount = 0;
            int nNumCount = 0;
            // CheckedItems follows the item order, so slot numbers follow the order of the fields
            // in the list box.
            foreach (object pItem in lstAttributeFld.CheckedItems)
            {
                string sText = pItem.ToString();
                string sFld = CyneTra.Core.Utl.StringHandling.GetFirstToken(sText, "(");

                // Item text has the form "NAME (3: Double)", as written by PopulateFieldList. The
                // part after the first "(" and before ":" is the FieldType code, so int.Parse
                // depends on that exact format.
                string sType = CyneTra.Core.Utl.StringHandling.GetFirstToken(CyneTra.Core.Utl.StringHandling.TrimFirstToken(sText, "("), ":");
                int nType = int.Parse(sType);
                // Field type code 4 is FieldType.String. Checked string fields take model slots 21
                // to 40, which the build step reads with DBObj2Str. Every other checked type takes
                // slots 1 to 20, read with DBObj2Float. Once a group holds 20 fields, further
                // checked fields of that group are not added. Example: the third checked string
                // field gets MLFieldIndex 23, and the second numeric one gets 2.
                if (nType == 4)
                {
                    ++nNumCount;
                    if(nNumCount <= 20) m_pFailurePredict.AttributeFeatures.Add(new CyneTra.Core.Risk.AttributeFeatureInfo { FieldName = sFld, FieldType = nType, MLFieldIndex = nNumCount+20 });
                    continue;
                }

                ++nAttCount;
                if (nAttCount <= 20) m_pFailurePredict.AttributeFeatures.Add(new CyneTra.Core.Risk.AttributeFeatureInfo { FieldName = sFld, FieldType = nType, MLFieldIndex = nAttCount });
            }
            return true;
        }
        /// <summary>
        /// Starts true so the combo handlers ignore selection changes raised before InitAsync has
        /// finished loading.
        /// </summary>
        private bool m_bInit = true;
        /// <summary>
        /// Rebuilds the checked list from the layer's fields. Geometry, OBJECTID, the given ID and
        /// install-year fields, and types from Date upward are left out. ReadDataAsync later sets
        /// each item's check from the saved features.
        /// </summary>
        private async System.Threading.Tasks.Task PopulateFieldList(FeatureLayer pFeatureLayer, CheckedListBox oListBox, string sAssetIDField, string sInstallField)
        {
            // Cleared before the await, so the list stays empty while the fields are loading.
            oListBox.Items.Clear();
            IReadOnlyList<Field> oList = await LayerWrapper.GetFields(pFeatureLayer);
            foreach (Field fld in oList)
            {
                // FieldType codes below Date are the numeric types and String. Shape, OBJECTID,
                // the given ID field and the current install-year field are left out. Every added
                // item starts checked.
                if (fld.Name != "Shape" && fld.Name != "OBJECTID" && fld.Name != sAssetIDField && fld.Name != sInstallField &&  fld.FieldType < FieldType.Date)
                {
                    // SaveData parses the "(code: name)" suffix back to choose the model slot, so
                    // both places must keep the same format.
                    int nIndex = oListBox.Items.Add(fld.Name + " (" + ((int)fld.FieldType).ToString() + ": " + fld.FieldType.ToString() + ")");
                    oListBox.SetItemChecked(nIndex, true);
                }
            }
        }

		/// <summary>
		/// Rebuilds the install-year combo, the layer-mode ID combo and the attribute list for the
		/// selected asset type. The asset type handler calls it after init, and ReadDataAsync
		/// awaits it during init.
		/// </summary>
		private async System.Threading.Tasks.Task ResetAssetTypeControls()
		{
            // With no selection, the existing lists are kept rather than cleared.
            if (cmbAssetType.SelectedIndex < 0) return;

			cmbInstallationYearFld.Items.Clear();
			lstAttributeFld.Items.Clear();

			string sLayer = "";
			string sAssetIDFld = "";

            if(AssetModule.SkipAssetRegister)
            {
                sLayer = cmbAssetType.Text;
            }
            else
            {
                // Register mode takes the layer and ID field from the mapping at the combo index.
                // Layer mode uses the combo text as the layer name and leaves the ID field empty.
                sLayer = m_pAssetReginfo.LayerMappingInfo(cmbAssetType.SelectedIndex).LayerName;
                sAssetIDFld = m_pAssetReginfo.LayerMappingInfo(cmbAssetType.SelectedIndex).IDField;
            }
			// Past the clearing above, a missing layer name or layer leaves the field lists empty.
			if (string.IsNullOrEmpty(sLayer)) return;

			
			if (ArcGIS.Desktop.Mapping.MapView.Active == null) return;
			// The second argument of FindLayers makes the search include group layers, and the
			// first feature layer with this name is used.
			FeatureLayer layer = (FeatureLayer)(ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sLayer, true)).OfType<FeatureLayer>().FirstOrDefault();
			if (layer == null) return;

			await LayerWrapper.PopulateFieldCombo(layer, cmbInstallationYearFld, "InstallationYear", false, -1);
			// Only layer mode fills the ID combo from the layer. There sAssetIDFld stays empty, so
			// PopulateFieldList does not leave the chosen ID field out of the attribute list.
			if (AssetModule.SkipAssetRegister) await LayerWrapper.PopulateFieldCombo(layer, cmbAssetIDFld, "FacilityID", false, -1);

			// The install-year field excluded here is whatever PopulateFieldCombo has just
			// selected. Choosing another year field afterwards does not rebuild this list.
			await PopulateFieldList(layer, lstAttributeFld, sAssetIDFld, cmbInstallationYearFld.Text);
		}

		/// <summary>
		/// Async void lets the event await the rebuild. With no Task to observe, an exception from
		/// the rebuild is raised on the UI synchronization context.
		/// </summary>
		private async void cmbAssetType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (m_bInit) return;
			await ResetAssetTypeControls();
		}

        /// <summary>
        /// Both getters read the saved settings, so in wizd_NextClick they return the values
        /// SaveData has just stored.
        /// </summary>
        private string GetAssetLayer()
        {
            if (AssetModule.SkipAssetRegister) return m_pFailurePredict.AssetLayer;
            // Register mode uses the stored AssetType as the mapping index, the same index that
            // ResetAssetTypeControls took from the combo selection.
            return m_pAssetReginfo.LayerMappingInfo(m_pFailurePredict.AssetType).LayerName;
        }
        private string GetAssetIDField()
        {
            if (AssetModule.SkipAssetRegister) return m_pFailurePredict.AssetIDField;
            return m_pAssetReginfo.LayerMappingInfo(m_pFailurePredict.AssetType).IDField;
        }

        /// <summary>
        /// Turns pipe inspections into failures. Each inspection with a PipeID whose chosen score
        /// reaches the cutoff adds one entry dated by the inspection year. InspFailureFld follows
        /// the cmbInspectionField order: 0 peak, 1 structural, 2 O&amp;M, 3 total. Any other value
        /// scores 0. Returns null after a message when there is no inspection data.
        /// </summary>
        private List<CyneTra.Core.Risk.FailureInfo> PopulateInspectionFailureData()
        {
            List<CyneTra.Core.Survey.Inspection> pInspList = CyneTra.Application.AssetService.GetInstance().GetPipeInspectionData(true);
            if (pInspList == null || pInspList.Count < 1)
            {
                ServiceModule.ShowMsg("Inspection data is empty.");
                return null;
            }

            List <CyneTra.Core.Risk.FailureInfo> pList = new List<CyneTra.Core.Risk.FailureInfo>();
            foreach (CyneTra.Core.Survey.Inspection pInsp in pInspList)
            {
                // An inspection without a PipeID cannot be joined to an asset, so it is skipped.
                string sID = pInsp.PipeID;
                if(string.IsNullOrEmpty(sID)) continue;

                double dbl = 0;
                switch (m_pFailurePredict.InspFailureFld)
                {
                    case 0:
                        dbl = pInsp.PeakScore;
                        break;
                    case 1:
                        dbl = pInsp.StructuralPeakScore;
                        break;
                    case 2:
                        dbl = pInsp.OMPeakScore;
                        break;
                    case 3:
                        dbl = pInsp.TotalScore;
                        break;
                }
                // Example: with cutoff 4, scores of 4 and 4.5 count as failures and a score of 3.9
                // is skipped.
                if (dbl < m_pFailurePredict.InspFailureCutoff)
                {
                    continue;
                }

                // The year comes from the inspection date. The build later takes the age at
                // failure as this year minus the install year.
                int year = pInsp.Date.Year;

                // Several qualifying inspections of one pipe give several entries, and each later
                // becomes its own labelled row.
                pList.Add(new CyneTra.Core.Risk.FailureInfo { AssetID = sID, FailureYear = year });
            }
            // An empty list comes back when no inspection qualifies. wizd_NextClick checks only
            // the GIS result for emptiness, so this case yields asset rows that match no failure.
            return pList;
        }
        /// <summary>
        /// Same rule as PopulateInspectionFailureData, applied to the FaultViewPipe list.
        /// </summary>
        private List<CyneTra.Core.Risk.FailureInfo> PopulateDDMFailureData()
        {
            List<CyneTra.Core.Survey.FaultViewPipe> pInspList = CyneTra.Application.AssetService.GetInstance().GetFaultViewPipes();
            if (pInspList == null || pInspList.Count < 1)
            {
                ServiceModule.ShowMsg("DDM data is empty.");
                return null;
            }

            List <CyneTra.Core.Risk.FailureInfo> pList = new List<CyneTra.Core.Risk.FailureInfo>();
            foreach (CyneTra.Core.Survey.FaultViewPipe pInsp in pInspList)
            {
                string sID = pInsp.PipeID;
                if(string.IsNullOrEmpty(sID)) continue;

                double dbl = 0;
                // These records are scored with the same inspection field and cutoff controls,
                // because the inspection and DDM sources share them.
                switch (m_pFailurePredict.InspFailureFld)
                {
                    case 0:
                        dbl = pInsp.PeakScore;
                        break;
                    case 1:
                        dbl = pInsp.StructuralPeakScore;
                        break;
                    case 2:
                        dbl = pInsp.OMPeakScore;
                        break;
                    case 3:
                        dbl = pInsp.TotalScore;
                        break;
                }
                if (dbl < m_pFailurePredict.InspFailureCutoff)
                {
                    continue;
                }

                int year = pInsp.Date.Year;

                pList.Add(new CyneTra.Core.Risk.FailureInfo { AssetID = sID, FailureYear = year });
            }
            return pList;
        }

        /// <summary>
        /// Turns every row of the chosen layer (source 0) or table (source 1) into one FailureInfo,
        /// so several rows for one asset give several entries. Returns null when the source is not
        /// set or cannot be opened. Returns an empty list when a field is missing.
        /// </summary>
        private async System.Threading.Tasks.Task<List<CyneTra.Core.Risk.FailureInfo>> PopulateGISFailureDataAsync()
        {
            string sSubFields = "";

            ArcGIS.Core.Data.RowCursor pCursor = null;
            ArcGIS.Core.Data.TableDefinition pDefinition = null;
            string sAssetIDFld = "";
            string sFailureYearFld = "";

            // Source 1 reads the standalone table, and every other value reads the feature layer.
            if (m_pFailurePredict.FailureDatasource == 1)
            {
                // Get the failure table.
                string sTable = m_pFailurePredict.FailureTable;
                if (string.IsNullOrEmpty(sTable))
                {
                    MessageBox.Show("Could not find asset failure data.");
                    return null;
                }

                // Tables are matched by name, and the first match is used.
                var table = ArcGIS.Desktop.Mapping.MapView.Active.Map.FindStandaloneTables(sTable).FirstOrDefault();
                if (table == null)
                {
                    MessageBox.Show("Could not open asset failure data.");
                    return null;
                }

                sAssetIDFld = m_pFailurePredict.FailureTableAssetIDField;
                sFailureYearFld = m_pFailurePredict.FailureTableYearField;
                
                // The where clause "1=1" selects every row of the table.
                pCursor = await LayerWrapper.Search(table, "1=1", sSubFields);
                pDefinition = await LayerWrapper.GetDefinition(table);
            }
            else
            {
                // Get the failure layer.
                string sLayer = m_pFailurePredict.FailureLayer;
                if (string.IsNullOrEmpty(sLayer))
                {
                    MessageBox.Show("Could not find asset failure data.");
                    return null;
                }

                FeatureLayer layer = (FeatureLayer)(ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sLayer, true)).OfType<FeatureLayer>().FirstOrDefault();
                if (layer == null)
                {
                    MessageBox.Show("Could not open asset failure data.");
                    return null;
                }

                sAssetIDFld = m_pFailurePredict.FailureLayerAssetIDField;
                sFailureYearFld = m_pFailurePredict.FailureYearField;
                pCursor = await LayerWrapper.Search(layer, "1=1", sSubFields);
                pDefinition = await LayerWrapper.GetDefinition(layer);
            }
            // A null from either wrapper ends the read with null and no message here.
            // wizd_NextClick then shows its own failure message.
            if (pCursor == null || pDefinition == null) return null;

            sSubFields = sAssetIDFld + "," + sFailureYearFld;

            List<CyneTra.Core.Risk.FailureInfo> pList = new List<CyneTra.Core.Risk.FailureInfo>();
            // Cursor and definition access run on the ArcGIS Pro main CIM thread through
            // QueuedTask.Run. A return inside this lambda only leaves the lambda, and the caller
            // then receives the empty list.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
             {
                 // FindField returns -1 for a name that is absent, so an empty or mistyped field
                 // name from SaveData stops the read here.
                 int nAssetIDFld = pDefinition.FindField(sAssetIDFld);
                 if (nAssetIDFld < 0)
                 {
                     ServiceModule.ShowMsg("Could not find field '" + sAssetIDFld + "'.");
                     return;
                 }

                 int nFailureYearFld = pDefinition.FindField(sFailureYearFld);
                 if (nFailureYearFld < 0)
                 {
                     ServiceModule.ShowMsg("Could not find field '" + sFailureYearFld + "'.");
                     return;
                 }

                 // The year field's type picks the conversion used for every row. bIsDOubleType is
                 // true only for String fields.
                 bool bIsDateType = (pDefinition.GetFields()[nFailureYearFld].FieldType == FieldType.Date);
                 bool bIsDOubleType = false;
                 if (!bIsDateType)
                 {
                     bIsDOubleType = (pDefinition.GetFields()[nFailureYearFld].FieldType == FieldType.String);
                 }

                 // MoveNext returns false after the last row, so each row is visited once.
                 while (pCursor.MoveNext())
                 {
                     Row pRow = pCursor.Current;
                     string sAssetID = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                     // Rows with an empty asset ID cannot be joined to assets and are skipped.
                     if (string.IsNullOrEmpty(sAssetID)) continue;

                     // The year defaults to the register's reference year. A null value, or a date
                     // or string value that yields 0, keeps that default. Other field types take
                     // whatever DBObj2Int returns.
                     int nFailureYear = m_pAssetReginfo.ReferenceYear;
                     if (!string.IsNullOrEmpty(sAssetID))
                     {
                         if (pRow[nFailureYearFld] != null)
                         {
                             if (bIsDateType)
                             {
                                 // Example: with ReferenceYear 2020, a date in 2005 gives 2005,
                                 // while a value that DBObj2Year turns into 0 gives 2020.
                                 nFailureYear = CyneTra.Core.Utl.StringHandling.DBObj2Year(pRow[nFailureYearFld]);
                                 if (nFailureYear == 0) nFailureYear = m_pAssetReginfo.ReferenceYear;
                             }
                             else if (bIsDOubleType)
                             {
                                 nFailureYear = CyneTra.Core.Utl.StringHandling.DBObj2Year(pRow[nFailureYearFld]);
                                 if (nFailureYear == 0) nFailureYear = m_pAssetReginfo.ReferenceYear;
                             }
                             else
                             {
                                 nFailureYear = CyneTra.Core.Utl.StringHandling.DBObj2Int(pRow[nFailureYearFld]);
                             }
                         }
                         // Each row adds one entry, even when an earlier row had the same asset ID
                         // and year.
                         pList.Add(new CyneTra.Core.Risk.FailureInfo { AssetID = sAssetID, FailureYear = nFailureYear });
                     }
                 }
             });
            return pList;
        }

        private async void wizd_FinishClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the failure ID and year combos from the selected failure layer.
        /// PopulateFieldCombo is given the layer name here rather than a FeatureLayer.
        /// </summary>
        private async System.Threading.Tasks.Task ResetFailureLayerControls()
        {
            // With no selection, the previous field lists are left as they are.
            if (cmbFailureLayer.SelectedIndex < 0) return;

            cmbFaulureAssetIDField.Items.Clear();
            cmbFailureYearField.Items.Clear();

            string sLayer = cmbFailureLayer.Text;
            if (string.IsNullOrEmpty(sLayer)) return;

            // Now find the associated field.
            try
            {
                // The ID combo is filled before the year combo in one try block. An exception from
                // the first call leaves the year combo as it was just cleared, which is empty.
                await LayerWrapper.PopulateFieldCombo(sLayer, cmbFaulureAssetIDField, "FacilityID", false, -1);
                await LayerWrapper.PopulateFieldCombo(sLayer, cmbFailureYearField, "LEAK_YEAR", false, -1);
            }
            catch
            {
            }
        }


        /// <summary>
        /// Runs only after InitAsync. During init, ReadDataAsync awaits the same rebuild directly.
        /// </summary>
        private async void cmbFailureLayer_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_bInit) return;
            await ResetFailureLayerControls();
        }

        /// <summary>
        /// Table counterpart of ResetFailureLayerControls. It fills the table ID and year combos
        /// through the table variant of the populator.
        /// </summary>
        private async System.Threading.Tasks.Task ResetFailureTableControls()
        {
            if (cmbFailureTable.SelectedIndex < 0) return;

            cmbTableAssetIDField.Items.Clear();
            cmbTableYearField.Items.Clear();

            string sTable = cmbFailureTable.Text;
            if (string.IsNullOrEmpty(sTable)) return;

            // Now find the associated field.
            try
            {
                // Same order and the same single try block as for the layer, so an exception on
                // the ID combo also leaves the year combo empty.
                await LayerWrapper.PopulateTableFieldCombo(sTable, cmbTableAssetIDField, "FacilityID", -1);
                await LayerWrapper.PopulateTableFieldCombo(sTable, cmbTableYearField, "LEAK_YEAR", -1);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ignored during InitAsync, where ReadDataAsync awaits ResetFailureTableControls after
        /// selecting the saved table.
        /// </summary>
        private async void cmbFailureTable_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_bInit) return;
            await ResetFailureTableControls();
        }

        /// <summary>
        /// The layer and table combos share one position, as do their asset ID and year combos. For
        /// source 1 only the table set is shown. For every other source the layer set is shown, but
        /// it is enabled only for source 0. The inspection controls are enabled for sources 2 and
        /// 3.
        /// </summary>
        private void cmbFailureDatasource_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Example: source 2 leaves the layer combos visible but disabled, hides the table
            // combos and enables the four inspection controls.
            lblFailureHistoryData.Enabled = (cmbFailureDatasource.SelectedIndex == 0 || cmbFailureDatasource.SelectedIndex == 1);

            cmbFailureLayer.Enabled = (cmbFailureDatasource.SelectedIndex == 0);
            cmbFailureLayer.Visible = (cmbFailureDatasource.SelectedIndex != 1);
            cmbFailureTable.Enabled = (cmbFailureDatasource.SelectedIndex == 1);
            cmbFailureTable.Visible = (cmbFailureDatasource.SelectedIndex == 1);
            
            lblFailureAssetIDFld.Enabled = (cmbFailureDatasource.SelectedIndex == 0 || cmbFailureDatasource.SelectedIndex == 1);
            cmbFaulureAssetIDField.Enabled = (cmbFailureDatasource.SelectedIndex == 0);
            cmbFaulureAssetIDField.Visible = (cmbFailureDatasource.SelectedIndex != 1);
            cmbTableAssetIDField.Enabled = (cmbFailureDatasource.SelectedIndex == 1);
            cmbTableAssetIDField.Visible = (cmbFailureDatasource.SelectedIndex == 1);

            lblFailureYearFld.Enabled = (cmbFailureDatasource.SelectedIndex == 0 || cmbFailureDatasource.SelectedIndex == 1);
            cmbFailureYearField.Enabled = (cmbFailureDatasource.SelectedIndex == 0);
            cmbFailureYearField.Visible = (cmbFailureDatasource.SelectedIndex != 1);
            cmbTableYearField.Enabled = (cmbFailureDatasource.SelectedIndex == 1);
            cmbTableYearField.Visible = (cmbFailureDatasource.SelectedIndex == 1);

            // Sources 2 and 3 share these controls, so one field and cutoff choice feeds both the
            // inspection reader and the DDM reader.
            lblInspectionFailureData.Enabled = (cmbFailureDatasource.SelectedIndex == 2 || cmbFailureDatasource.SelectedIndex == 3);
            cmbInspectionField.Enabled = (cmbFailureDatasource.SelectedIndex == 2 || cmbFailureDatasource.SelectedIndex == 3);
            lblScoreGreaterThan.Enabled = (cmbFailureDatasource.SelectedIndex == 2 || cmbFailureDatasource.SelectedIndex == 3);
            cmbInspectionScore.Enabled = (cmbFailureDatasource.SelectedIndex == 2 || cmbFailureDatasource.SelectedIndex == 3);
        }

        /// <summary>
        /// Builds the model when the attribute page is left. SaveData must come first, because
        /// GetAssetLayer, GetAssetIDField and the failure readers read m_pFailurePredict, not the
        /// controls.
        /// </summary>
        private async void wizd_NextClick(object sender, DevExpress.XtraWizard.WizardCommandButtonClickEventArgs e)
        {
            // The string must match the page Name set in InitializeComponent, spelling included.
            // Next on any other page passes through untouched.
            if (e.Page.Name == "wizardPageAssetAtribute")
            {
                if (!SaveData()) return;

                // Finish stays disabled until the build completes, and the catch below does not
                // re-enable it.
                completionWizardPage1.AllowFinish = false;
                // Because the handler is async void, the wizard acts on e as soon as the first
                // await is reached. The page change therefore does not wait for the build, and
                // FinishText and AllowFinish report its progress instead.
                completionWizardPage1.FinishText = "Please wait while the program is creating the ML model...";
                List<CyneTra.Core.Risk.FailureInfo> pList = null;
                if (m_pFailurePredict.FailureDatasource == 2)
                {
                    // Water registers are never offered sources 2 and 3, so this return shows no
                    // message.
                    if (m_pAssetReginfo.IsWater()) return;
                    // AssetType holds the combo's SelectedIndex, and the combo lists
                    // SewerAssetType values starting at Manhole. The index therefore equals the
                    // enum value only while Manhole is 0 and the values are contiguous.
                    if (m_pFailurePredict.AssetType != (int)CyneTra.Core.Common.SewerAssetType.Pipe)
                    {
                        MessageBox.Show("Inspection options only applies to pipe assets.");
                        return;
                    }
                    pList = PopulateInspectionFailureData();
                }
                else if (m_pFailurePredict.FailureDatasource == 3)
                {
                    if (m_pAssetReginfo.IsWater()) return;
                    if (m_pFailurePredict.AssetType != (int)CyneTra.Core.Common.SewerAssetType.Pipe)
                    {
                        MessageBox.Show("DDM options only applies to pipe assets.");
                        return;
                    }
                    pList = PopulateDDMFailureData();
                }
                else
                {
                    // Only this path is checked for an empty result. Sources 0 and 1 stop here
                    // when no row had an asset ID or a field lookup failed inside the reader.
                    pList = await PopulateGISFailureDataAsync();
                    if (pList == null || pList.Count < 1)
                    {
                        MessageBox.Show("Failed to populate failure data.");
                        return;
                    }
                }

                string sAssetLayer = GetAssetLayer();
                if (string.IsNullOrEmpty(sAssetLayer))
                {
                    MessageBox.Show("Could not find asset data.");
                    return;
                }

                // In layer mode this is the chosen or typed ID field, and in register mode it is
                // the mapping's IDField for the stored index.
                string sIDField = GetAssetIDField();
                if (string.IsNullOrEmpty(sIDField))
                {
                    MessageBox.Show("Could not find asset ID field.");
                    return;
                }

                // Not checked for emptiness here. An empty or unknown name fails FindField inside
                // the row read and ends it with a message.
                string sInstallYearField = m_pFailurePredict.InstallationYearField;

                // Searched through group layers as well, and the first feature layer with the
                // saved name is used.
                FeatureLayer assetlayer = (FeatureLayer)(ArcGIS.Desktop.Mapping.MapView.Active.Map.FindLayers(sAssetLayer, true)).OfType<FeatureLayer>().FirstOrDefault();
                if (assetlayer == null)
                {
                    MessageBox.Show("Could not open asset data.");
                    return;
                }

                try
                {
                    ServiceModule.ShowMsg("Please wait while the program is creating the ML model...");
                    // UseWaitCursor is cleared both on success and in the catch, so an exception
                    // does not leave the wait cursor showing.
                    this.UseWaitCursor = true;

                    ArcGIS.Core.Data.TableDefinition pAssetDefinition = await LayerWrapper.GetDefinition(assetlayer);

                    // Index 0 is never used. MLFieldIndex runs 1 to 40, matching Feature1 to
                    // Feature40. A slot left at -1 keeps whatever InitMLRec put in the record.
                    int[] nFldIndex = new int[41];
                    for(int i = 0; i <= 40; ++i)
                    {
                        nFldIndex[i] = -1;
                    }
                    List<CyneTra.Core.ML.MLModelInput> pMLList = new List<CyneTra.Core.ML.MLModelInput>();
                    // All field lookups and the asset cursor run on the main CIM thread. A missing
                    // ID or install-year field leaves the lambda with pMLList empty, and nothing
                    // is then saved.
                    await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                    {
                        int nIdFld = pAssetDefinition.FindField(sIDField);
                        if (nIdFld < 0)
                        {
                            ServiceModule.ShowMsg("Could not locate asset ID field '" + sIDField + "' in DB.");
                            return;
                        }

                        int nInstallFld = pAssetDefinition.FindField(sInstallYearField);
                        if (nInstallFld < 0)
                        {
                            ServiceModule.ShowMsg("Could not locate installation year field '" + sInstallYearField + "' in DB.");
                            return;
                        }
                        
                        bool bIsDateType = false;
                        bool bIsDOubleType = false;
                        if (nInstallFld > -1)
                        {
                            bIsDateType = (pAssetDefinition.GetFields()[nInstallFld].FieldType == FieldType.Date);
                            if(!bIsDateType)
                            {
                                bIsDOubleType = (pAssetDefinition.GetFields()[nInstallFld].FieldType == FieldType.String);
                            }
                        }

                        // Each saved feature maps its slot to a field position in the asset layer.
                        // A field that this layer lacks gets -1 from FindField.
                        foreach (var pFeature in m_pFailurePredict.AttributeFeatures)
                        {
                            if(!string.IsNullOrEmpty(pFeature.FieldName) && pFeature.MLFieldIndex > 0)
                            {
                                nFldIndex[pFeature.MLFieldIndex] = pAssetDefinition.FindField(pFeature.FieldName);
                            }
                        }

                        // The cursor has no filter, and each of the three branches below adds the
                        // record, so every asset feature produces at least one row in pMLList.
                        ArcGIS.Core.Data.RowCursor pAssetCursor = assetlayer.Search();
                        while (pAssetCursor.MoveNext())
                        {
                            Row pRow = pAssetCursor.Current;
                            string sID = "";
                            if (nIdFld > -1) sID = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nIdFld]);

                            // A fresh record is made per asset row and given the InitMLRec
                            // defaults before any feature slot is set.
                            CyneTra.Core.ML.MLModelInput pML = new CyneTra.Core.ML.MLModelInput();
                            AssetModule.InitMLRec(pML);
                            // Each of the forty lines copies one slot. Adding slots needs a larger
                            // nFldIndex array, a matching Feature property, and a new limit in
                            // SaveData.
                            if (nFldIndex[1] > -1) pML.Feature1 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[1]]);
                            if (nFldIndex[2] > -1) pML.Feature2 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[2]]);
                            if (nFldIndex[3] > -1) pML.Feature3 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[3]]);
                            if (nFldIndex[4] > -1) pML.Feature4 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[4]]);
                            if (nFldIndex[5] > -1) pML.Feature5 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[5]]);
                            if (nFldIndex[6] > -1) pML.Feature6 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[6]]);
                            if (nFldIndex[7] > -1) pML.Feature7 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[7]]);
                            if (nFldIndex[8] > -1) pML.Feature8 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[8]]);
                            if (nFldIndex[9] > -1) pML.Feature9 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[9]]);
                            if (nFldIndex[10] > -1) pML.Feature10 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[10]]);
                            if (nFldIndex[11] > -1) pML.Feature11 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[11]]);
                            if (nFldIndex[12] > -1) pML.Feature12 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[12]]);
                            if (nFldIndex[13] > -1) pML.Feature13 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[13]]);
                            if (nFldIndex[14] > -1) pML.Feature14 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[14]]);
                            if (nFldIndex[15] > -1) pML.Feature15 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[15]]);
                            if (nFldIndex[16] > -1) pML.Feature16 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[16]]);
                            if (nFldIndex[17] > -1) pML.Feature17 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[17]]);
                            if (nFldIndex[18] > -1) pML.Feature18 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[18]]);
                            if (nFldIndex[19] > -1) pML.Feature19 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[19]]);
                            if (nFldIndex[20] > -1) pML.Feature20 = CyneTra.Core.Utl.StringHandling.DBObj2Float(pRow[nFldIndex[20]]);
                            if (nFldIndex[21] > -1) pML.Feature21 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[21]]);
                            if (nFldIndex[22] > -1) pML.Feature22 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[22]]);
                            if (nFldIndex[23] > -1) pML.Feature23 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[23]]);
                            if (nFldIndex[24] > -1) pML.Feature24 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[24]]);
                            if (nFldIndex[25] > -1) pML.Feature25 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[25]]);
                            if (nFldIndex[26] > -1) pML.Feature26 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[26]]);
                            if (nFldIndex[27] > -1) pML.Feature27 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[27]]);
                            if (nFldIndex[28] > -1) pML.Feature28 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[28]]);
                            if (nFldIndex[29] > -1) pML.Feature29 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[29]]);
                            if (nFldIndex[30] > -1) pML.Feature30 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[30]]);
                            if (nFldIndex[31] > -1) pML.Feature31 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[31]]);
                            if (nFldIndex[32] > -1) pML.Feature32 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[32]]);
                            if (nFldIndex[33] > -1) pML.Feature33 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[33]]);
                            if (nFldIndex[34] > -1) pML.Feature34 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[34]]);
                            if (nFldIndex[35] > -1) pML.Feature35 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[35]]);
                            if (nFldIndex[36] > -1) pML.Feature36 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[36]]);
                            if (nFldIndex[37] > -1) pML.Feature37 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[37]]);
                            if (nFldIndex[38] > -1) pML.Feature38 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[38]]);
                            if (nFldIndex[39] > -1) pML.Feature39 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[39]]);
                            if (nFldIndex[40] > -1) pML.Feature40 = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nFldIndex[40]]);

                            pML.AssetId = sID;

                            int nAge = 0;
                            int install = 0;
                            if (nInstallFld > -1)
                            {
                                install = 0;
                                if (bIsDateType)
                                {
                                    // A null date leaves install at 0.
                                    if (pRow[nInstallFld] != null) install = System.Convert.ToDateTime(pRow[nInstallFld]).Year;
                                }
                                else if (bIsDOubleType)
                                {
                                    // bIsDOubleType marks a String install field, which is read
                                    // with DBObj2Year in the same way as a String failure year.
                                    install = CyneTra.Core.Utl.StringHandling.DBObj2Year(pRow[nInstallFld]);
                                }
                                else
                                {
                                    // Numeric install fields are taken as the year itself, so a
                                    // stored 1980 stays 1980.
                                    install = CyneTra.Core.Utl.StringHandling.DBObj2Int(pRow[nInstallFld]);
                                }
                                // Example: reference year 2020 and install year 1980 give age 40.
                                // An install value of 0 or less leaves the age at 0, and the
                                // failure-year age below is then skipped as well.
                                if (install > 0) nAge = m_pAssetReginfo.ReferenceYear - install;
                            }
                            // These hold the reference-year age and the install year. For assets
                            // with failures, the age is overwritten for each failure below.
                            pML.AssetAge = nAge;
                            pML.InstallYear = install;

                            // An asset with a non-empty ID yields one row per matching failure
                            // entry, each labelled true, or a single row when it has no failures.
                            // Assets with an empty ID are added once and never matched against
                            // failures.
                            if (!string.IsNullOrEmpty(sID))
                            {
                                // IDs are matched by exact, case-sensitive string comparison.
                                // pList is scanned once per asset row, so the work grows with the
                                // number of assets times the number of failures.
                                var pFailList = pList.Where(fail => fail.AssetID == sID);
                                // Count() enumerates the query once, and the foreach below
                                // enumerates it again.
                                if (pFailList.Count() > 0)
                                {
                                    bool bFirst = true;
                                    foreach (var pFailureInfo in pFailList)
                                    {
                                        if(!bFirst)
                                        {
                                            // The first failure reuses pML itself. Each later
                                            // failure copies it first, because the previous record
                                            // is already in pMLList and changing its age in place
                                            // would change that row too.
                                            pML = AssetModule.CopyMLRec(pML);
                                        }
                                        // With a known install year, the age is taken at the
                                        // failure year instead of the reference year. Example:
                                        // installed 1975 with failures in 2001 and 2010 gives two
                                        // labelled rows aged 26 and 35.
                                        if (install > 0)
                                        {
                                            pML.AssetAge = pFailureInfo.FailureYear - install;
                                        }
                                        // Label true marks a failure row. Rows with no matching
                                        // failure keep whatever Label InitMLRec gave them.
                                        pML.Label = true;
                                        pMLList.Add(pML);
                                        bFirst = false;
                                    }
                                }
                                else
                                {
                                    pMLList.Add(pML);
                                }
                            }
                            else
                            {
                                pMLList.Add(pML);
                            }
                        }
                    });

                    // Rows go to the database whenever any exist. The register info is saved only
                    // when the CSV file is produced.
                    bool bCreated = false;
                    if (pMLList.Count > 0)
                    {
                        CyneTra.Application.AssetService.GetInstance().SaveFailurePredictionModelDataToDB(pMLList);
                        // After SaveData, PercentForTesting lies between 5 and 20, so the fraction
                        // passed is 0.05 to 0.2.
                        if (CyneTra.Application.AssetService.GetInstance().ProduceMLInputCSVFile(m_pFailurePredict.PercentForTesting / 100, CyneTra.Application.AssetService.GetInstance().GetAssetDataPath(true)))
                        {
                            CyneTra.Application.AssetService.GetInstance().SaveAssetRegInfo("");
                            ServiceModule.ShowMsg("The ML model has been created successfully.");
                            bCreated = true;
                        }
                    }

                    // An empty pMLList, for example after a missing ID or install field, reaches
                    // this line with bCreated still false.
                    completionWizardPage1.FinishText = bCreated ? "The ML model has been created successfully." : "Failed to create the ML model.";
                    this.UseWaitCursor = false;
                    completionWizardPage1.AllowFinish = true;

                }
                catch (Exception ex)
                {
                    // Exceptions from the row read, the database save or the CSV step all land
                    // here. The message shows both on the completion page and through ShowMsg.
                    completionWizardPage1.FinishText = "Failed to create the ML model. " + ex.Message;
                    ServiceModule.ShowMsg(ex.Message);
                    this.UseWaitCursor = false;
                }
            }
        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so F1 reaches the form even when a child
        /// control has focus.
        /// </summary>
        private void frmAssetFailureModelBuilder_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1) AssetModule.ShowAssetHelp(this, (int)CyneTra.Core.Common.ModuleHelpTopic.MLModelBuilding);
        }

        private DevExpress.XtraWizard.WizardControl wizd;
        private DevExpress.XtraWizard.WelcomeWizardPage welcomeWizardPage1;
        private DevExpress.XtraWizard.WizardPage wizardPageAssetAtribute;
        private DevExpress.XtraWizard.CompletionWizardPage completionWizardPage1;
        private ComboBox cmbAssetType;
        private Label label1;
        private ComboBox cmbInstallationYearFld;
        private Label label2;
        private CheckedListBox lstAttributeFld;
        private CheckBox chkApplyAttribute;
        private GroupBox groupBox1;
        private ComboBox cmbFaulureAssetIDField;
        private Label lblFailureAssetIDFld;
        private ComboBox cmbFailureLayer;
        private Label lblFailureHistoryData;
        private ComboBox cmbFailureYearField;
        private Label lblFailureYearFld;
        private DevExpress.XtraWizard.WizardPage wizardPage2;
        private CheckedListBox lstModelData;
        private CheckBox checkBox1;
        private ComboBox cmbAssetIDFld;
        private Label lblAssetIDFld;
        private ComboBox cmbFailureDatasource;
        private Label label5;
        private ComboBox cmbTableYearField;
        private ComboBox cmbTableAssetIDField;
        private ComboBox cmbFailureTable;
        private ComboBox cmbInspectionScore;
        private Label lblScoreGreaterThan;
        private ComboBox cmbInspectionField;
        private Label lblInspectionFailureData;
        private ComboBox cmbPercentTesting;
        private Label label3;
        /// <summary>
        /// Stays null in InitializeComponent, so Dispose only reaches the base call.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out every control and adds the four wizard pages in the order welcome,
        /// attribute, model data, completion. It also wires the handlers used above.
        /// cmbInspectionField is the only DropDownList, so the other combos accept typed text,
        /// which SaveData reads through Text.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAssetFailureModelBuilder));
            this.wizd = new DevExpress.XtraWizard.WizardControl();
            this.welcomeWizardPage1 = new DevExpress.XtraWizard.WelcomeWizardPage();
            this.cmbPercentTesting = new ComboBox();
            this.label3 = new Label();
            this.cmbAssetIDFld = new ComboBox();
            this.lblAssetIDFld = new Label();
            this.groupBox1 = new GroupBox();
            this.cmbInspectionScore = new ComboBox();
            this.lblScoreGreaterThan = new Label();
            this.cmbInspectionField = new ComboBox();
            this.lblInspectionFailureData = new Label();
            this.cmbTableYearField = new ComboBox();
            this.cmbTableAssetIDField = new ComboBox();
            this.cmbFailureTable = new ComboBox();
            this.cmbFailureDatasource = new ComboBox();
            this.label5 = new Label();
            this.cmbFailureYearField = new ComboBox();
            this.lblFailureYearFld = new Label();
            this.cmbFaulureAssetIDField = new ComboBox();
            this.lblFailureAssetIDFld = new Label();
            this.cmbFailureLayer = new ComboBox();
            this.lblFailureHistoryData = new Label();
            this.cmbInstallationYearFld = new ComboBox();
            this.label2 = new Label();
            this.cmbAssetType = new ComboBox();
            this.label1 = new Label();
            this.wizardPageAssetAtribute = new DevExpress.XtraWizard.WizardPage();
            this.lstAttributeFld = new CheckedListBox();
            this.chkApplyAttribute = new CheckBox();
            this.completionWizardPage1 = new DevExpress.XtraWizard.CompletionWizardPage();
            this.wizardPage2 = new DevExpress.XtraWizard.WizardPage();
            this.lstModelData = new CheckedListBox();
            this.checkBox1 = new CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.wizd)).BeginInit();
            this.wizd.SuspendLayout();
            this.welcomeWizardPage1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.wizardPageAssetAtribute.SuspendLayout();
            this.wizardPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizd
            // 
            this.wizd.Controls.Add(this.welcomeWizardPage1);
            this.wizd.Controls.Add(this.wizardPageAssetAtribute);
            this.wizd.Controls.Add(this.completionWizardPage1);
            this.wizd.Controls.Add(this.wizardPage2);
            this.wizd.Dock = DockStyle.Fill;
            this.wizd.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("wizd.ImageOptions.Image")));
            this.wizd.ImageOptions.ImageWidth = 247;
            this.wizd.ImageOptions.Layout = ImageLayout.Zoom;
            this.wizd.Margin = new Padding(4, 5, 4, 5);
            this.wizd.MinimumSize = new System.Drawing.Size(133, 154);
            this.wizd.Name = "wizd";
            this.wizd.Pages.AddRange(new DevExpress.XtraWizard.BaseWizardPage[] {
            this.welcomeWizardPage1,
            this.wizardPageAssetAtribute,
            this.wizardPage2,
            this.completionWizardPage1});
            this.wizd.Size = new System.Drawing.Size(1067, 692);
            this.wizd.Text = "Asset Attribute Data";
            this.wizd.FinishClick += new System.ComponentModel.CancelEventHandler(this.wizd_FinishClick);
            this.wizd.NextClick += new DevExpress.XtraWizard.WizardCommandButtonClickEventHandler(this.wizd_NextClick);
            // 
            // welcomeWizardPage1
            // 
            this.welcomeWizardPage1.Controls.Add(this.cmbPercentTesting);
            this.welcomeWizardPage1.Controls.Add(this.label3);
            this.welcomeWizardPage1.Controls.Add(this.cmbAssetIDFld);
            this.welcomeWizardPage1.Controls.Add(this.lblAssetIDFld);
            this.welcomeWizardPage1.Controls.Add(this.groupBox1);
            this.welcomeWizardPage1.Controls.Add(this.cmbInstallationYearFld);
            this.welcomeWizardPage1.Controls.Add(this.label2);
            this.welcomeWizardPage1.Controls.Add(this.cmbAssetType);
            this.welcomeWizardPage1.Controls.Add(this.label1);
            this.welcomeWizardPage1.Margin = new Padding(4, 5, 4, 5);
            this.welcomeWizardPage1.Name = "welcomeWizardPage1";
            this.welcomeWizardPage1.Size = new System.Drawing.Size(780, 528);
            // 
            // cmbPercentTesting
            // 
            this.cmbPercentTesting.FormattingEnabled = true;
            this.cmbPercentTesting.Location = new System.Drawing.Point(497, 193);
            this.cmbPercentTesting.Margin = new Padding(4, 5, 4, 5);
            this.cmbPercentTesting.Name = "cmbPercentTesting";
            this.cmbPercentTesting.Size = new System.Drawing.Size(211, 28);
            this.cmbPercentTesting.TabIndex = 10;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(4, 196);
            this.label3.Margin = new Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(274, 20);
            this.label3.TabIndex = 9;
            this.label3.Text = "Percentage of data sampling for testing:";
            // 
            // cmbAssetIDFld
            // 
            this.cmbAssetIDFld.FormattingEnabled = true;
            this.cmbAssetIDFld.Location = new System.Drawing.Point(497, 106);
            this.cmbAssetIDFld.Margin = new Padding(4, 5, 4, 5);
            this.cmbAssetIDFld.Name = "cmbAssetIDFld";
            this.cmbAssetIDFld.Size = new System.Drawing.Size(211, 28);
            this.cmbAssetIDFld.TabIndex = 8;
            // 
            // lblAssetIDFld
            // 
            this.lblAssetIDFld.AutoSize = true;
            this.lblAssetIDFld.Location = new System.Drawing.Point(4, 110);
            this.lblAssetIDFld.Margin = new Padding(4, 0, 4, 0);
            this.lblAssetIDFld.Name = "lblAssetIDFld";
            this.lblAssetIDFld.Size = new System.Drawing.Size(100, 20);
            this.lblAssetIDFld.TabIndex = 7;
            this.lblAssetIDFld.Text = "Asset ID field:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbInspectionScore);
            this.groupBox1.Controls.Add(this.lblScoreGreaterThan);
            this.groupBox1.Controls.Add(this.cmbInspectionField);
            this.groupBox1.Controls.Add(this.lblInspectionFailureData);
            this.groupBox1.Controls.Add(this.cmbTableYearField);
            this.groupBox1.Controls.Add(this.cmbTableAssetIDField);
            this.groupBox1.Controls.Add(this.cmbFailureTable);
            this.groupBox1.Controls.Add(this.cmbFailureDatasource);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.cmbFailureYearField);
            this.groupBox1.Controls.Add(this.lblFailureYearFld);
            this.groupBox1.Controls.Add(this.cmbFaulureAssetIDField);
            this.groupBox1.Controls.Add(this.lblFailureAssetIDFld);
            this.groupBox1.Controls.Add(this.cmbFailureLayer);
            this.groupBox1.Controls.Add(this.lblFailureHistoryData);
            this.groupBox1.Location = new System.Drawing.Point(8, 239);
            this.groupBox1.Margin = new Padding(4, 5, 4, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new Padding(4, 5, 4, 5);
            this.groupBox1.Size = new System.Drawing.Size(736, 242);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Asset Failure Data";
            // 
            // cmbInspectionScore
            // 
            this.cmbInspectionScore.FormattingEnabled = true;
            this.cmbInspectionScore.Location = new System.Drawing.Point(550, 186);
            this.cmbInspectionScore.Margin = new Padding(4, 5, 4, 5);
            this.cmbInspectionScore.Name = "cmbInspectionScore";
            this.cmbInspectionScore.Size = new System.Drawing.Size(150, 28);
            this.cmbInspectionScore.TabIndex = 15;
            // 
            // lblScoreGreaterThan
            // 
            this.lblScoreGreaterThan.AutoSize = true;
            this.lblScoreGreaterThan.Location = new System.Drawing.Point(504, 189);
            this.lblScoreGreaterThan.Margin = new Padding(4, 0, 4, 0);
            this.lblScoreGreaterThan.Name = "lblScoreGreaterThan";
            this.lblScoreGreaterThan.Size = new System.Drawing.Size(29, 20);
            this.lblScoreGreaterThan.TabIndex = 14;
            this.lblScoreGreaterThan.Text = ">=";
            // 
            // cmbInspectionField
            // 
            this.cmbInspectionField.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbInspectionField.FormattingEnabled = true;
            this.cmbInspectionField.Location = new System.Drawing.Point(297, 186);
            this.cmbInspectionField.Margin = new Padding(4, 5, 4, 5);
            this.cmbInspectionField.Name = "cmbInspectionField";
            this.cmbInspectionField.Size = new System.Drawing.Size(187, 28);
            this.cmbInspectionField.TabIndex = 13;
            // 
            // lblInspectionFailureData
            // 
            this.lblInspectionFailureData.AutoSize = true;
            this.lblInspectionFailureData.Location = new System.Drawing.Point(8, 189);
            this.lblInspectionFailureData.Margin = new Padding(4, 0, 4, 0);
            this.lblInspectionFailureData.Name = "lblInspectionFailureData";
            this.lblInspectionFailureData.Size = new System.Drawing.Size(194, 20);
            this.lblInspectionFailureData.TabIndex = 12;
            this.lblInspectionFailureData.Text = "Inspection failure definition:";
            // 
            // cmbTableYearField
            // 
            this.cmbTableYearField.FormattingEnabled = true;
            this.cmbTableYearField.Location = new System.Drawing.Point(489, 148);
            this.cmbTableYearField.Margin = new Padding(4, 5, 4, 5);
            this.cmbTableYearField.Name = "cmbTableYearField";
            this.cmbTableYearField.Size = new System.Drawing.Size(211, 28);
            this.cmbTableYearField.TabIndex = 11;
            // 
            // cmbTableAssetIDField
            // 
            this.cmbTableAssetIDField.FormattingEnabled = true;
            this.cmbTableAssetIDField.Location = new System.Drawing.Point(489, 110);
            this.cmbTableAssetIDField.Margin = new Padding(4, 5, 4, 5);
            this.cmbTableAssetIDField.Name = "cmbTableAssetIDField";
            this.cmbTableAssetIDField.Size = new System.Drawing.Size(211, 28);
            this.cmbTableAssetIDField.TabIndex = 10;
            // 
            // cmbFailureTable
            // 
            this.cmbFailureTable.FormattingEnabled = true;
            this.cmbFailureTable.Location = new System.Drawing.Point(489, 72);
            this.cmbFailureTable.Margin = new Padding(4, 5, 4, 5);
            this.cmbFailureTable.Name = "cmbFailureTable";
            this.cmbFailureTable.Size = new System.Drawing.Size(211, 28);
            this.cmbFailureTable.TabIndex = 9;
            this.cmbFailureTable.SelectedIndexChanged += new System.EventHandler(this.cmbFailureTable_SelectedIndexChanged);
            // 
            // cmbFailureDatasource
            // 
            this.cmbFailureDatasource.FormattingEnabled = true;
            this.cmbFailureDatasource.Location = new System.Drawing.Point(489, 34);
            this.cmbFailureDatasource.Margin = new Padding(4, 5, 4, 5);
            this.cmbFailureDatasource.Name = "cmbFailureDatasource";
            this.cmbFailureDatasource.Size = new System.Drawing.Size(211, 28);
            this.cmbFailureDatasource.TabIndex = 8;
            this.cmbFailureDatasource.SelectedIndexChanged += new System.EventHandler(this.cmbFailureDatasource_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(8, 37);
            this.label5.Margin = new Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(180, 20);
            this.label5.TabIndex = 7;
            this.label5.Text = "Failure history datasource:";
            // 
            // cmbFailureYearField
            // 
            this.cmbFailureYearField.FormattingEnabled = true;
            this.cmbFailureYearField.Location = new System.Drawing.Point(489, 148);
            this.cmbFailureYearField.Margin = new Padding(4, 5, 4, 5);
            this.cmbFailureYearField.Name = "cmbFailureYearField";
            this.cmbFailureYearField.Size = new System.Drawing.Size(211, 28);
            this.cmbFailureYearField.TabIndex = 6;
            // 
            // lblFailureYearFld
            // 
            this.lblFailureYearFld.AutoSize = true;
            this.lblFailureYearFld.Location = new System.Drawing.Point(8, 151);
            this.lblFailureYearFld.Margin = new Padding(4, 0, 4, 0);
            this.lblFailureYearFld.Name = "lblFailureYearFld";
            this.lblFailureYearFld.Size = new System.Drawing.Size(121, 20);
            this.lblFailureYearFld.TabIndex = 5;
            this.lblFailureYearFld.Text = "Failure year field:";
            // 
            // cmbFaulureAssetIDField
            // 
            this.cmbFaulureAssetIDField.FormattingEnabled = true;
            this.cmbFaulureAssetIDField.Location = new System.Drawing.Point(489, 110);
            this.cmbFaulureAssetIDField.Margin = new Padding(4, 5, 4, 5);
            this.cmbFaulureAssetIDField.Name = "cmbFaulureAssetIDField";
            this.cmbFaulureAssetIDField.Size = new System.Drawing.Size(211, 28);
            this.cmbFaulureAssetIDField.TabIndex = 4;
            // 
            // lblFailureAssetIDFld
            // 
            this.lblFailureAssetIDFld.AutoSize = true;
            this.lblFailureAssetIDFld.Location = new System.Drawing.Point(8, 113);
            this.lblFailureAssetIDFld.Margin = new Padding(4, 0, 4, 0);
            this.lblFailureAssetIDFld.Name = "lblFailureAssetIDFld";
            this.lblFailureAssetIDFld.Size = new System.Drawing.Size(174, 20);
            this.lblFailureAssetIDFld.TabIndex = 3;
            this.lblFailureAssetIDFld.Text = "Associated asset ID field:";
            // 
            // cmbFailureLayer
            // 
            this.cmbFailureLayer.FormattingEnabled = true;
            this.cmbFailureLayer.Location = new System.Drawing.Point(489, 72);
            this.cmbFailureLayer.Margin = new Padding(4, 5, 4, 5);
            this.cmbFailureLayer.Name = "cmbFailureLayer";
            this.cmbFailureLayer.Size = new System.Drawing.Size(211, 28);
            this.cmbFailureLayer.TabIndex = 2;
            this.cmbFailureLayer.SelectedIndexChanged += new System.EventHandler(this.cmbFailureLayer_SelectedIndexChanged);
            // 
            // lblFailureHistoryData
            // 
            this.lblFailureHistoryData.AutoSize = true;
            this.lblFailureHistoryData.Location = new System.Drawing.Point(8, 75);
            this.lblFailureHistoryData.Margin = new Padding(4, 0, 4, 0);
            this.lblFailureHistoryData.Name = "lblFailureHistoryData";
            this.lblFailureHistoryData.Size = new System.Drawing.Size(234, 20);
            this.lblFailureHistoryData.TabIndex = 0;
            this.lblFailureHistoryData.Text = "Select a failure history layer/table:";
            // 
            // cmbInstallationYearFld
            // 
            this.cmbInstallationYearFld.FormattingEnabled = true;
            this.cmbInstallationYearFld.Location = new System.Drawing.Point(497, 148);
            this.cmbInstallationYearFld.Margin = new Padding(4, 5, 4, 5);
            this.cmbInstallationYearFld.Name = "cmbInstallationYearFld";
            this.cmbInstallationYearFld.Size = new System.Drawing.Size(211, 28);
            this.cmbInstallationYearFld.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 151);
            this.label2.Margin = new Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(309, 20);
            this.label2.TabIndex = 2;
            this.label2.Text = "Select the data field of asset installation year:";
            // 
            // cmbAssetType
            // 
            this.cmbAssetType.FormattingEnabled = true;
            this.cmbAssetType.Location = new System.Drawing.Point(497, 61);
            this.cmbAssetType.Margin = new Padding(4, 5, 4, 5);
            this.cmbAssetType.Name = "cmbAssetType";
            this.cmbAssetType.Size = new System.Drawing.Size(211, 28);
            this.cmbAssetType.TabIndex = 1;
            this.cmbAssetType.SelectedIndexChanged += new System.EventHandler(this.cmbAssetType_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(4, 65);
            this.label1.Margin = new Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(419, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Please select the asset type to create machine learning model:";
            // 
            // wizardPageAssetAtribute
            // 
            this.wizardPageAssetAtribute.Controls.Add(this.lstAttributeFld);
            this.wizardPageAssetAtribute.Controls.Add(this.chkApplyAttribute);
            this.wizardPageAssetAtribute.DescriptionText = "Collect asset attribute data.";
            this.wizardPageAssetAtribute.Margin = new Padding(4, 5, 4, 5);
            this.wizardPageAssetAtribute.Name = "wizardPageAssetAtribute";
            this.wizardPageAssetAtribute.Size = new System.Drawing.Size(1027, 514);
            this.wizardPageAssetAtribute.Text = "Asset Attribute";
            // 
            // lstAttributeFld
            // 
            this.lstAttributeFld.CheckOnClick = true;
            this.lstAttributeFld.FormattingEnabled = true;
            this.lstAttributeFld.Location = new System.Drawing.Point(4, 16);
            this.lstAttributeFld.Margin = new Padding(4, 5, 4, 5);
            this.lstAttributeFld.Name = "lstAttributeFld";
            this.lstAttributeFld.Size = new System.Drawing.Size(400, 488);
            this.lstAttributeFld.TabIndex = 1;
            // 
            // chkApplyAttribute
            // 
            this.chkApplyAttribute.AutoSize = true;
            this.chkApplyAttribute.Location = new System.Drawing.Point(4, 5);
            this.chkApplyAttribute.Margin = new Padding(4, 5, 4, 5);
            this.chkApplyAttribute.Name = "chkApplyAttribute";
            this.chkApplyAttribute.Size = new System.Drawing.Size(202, 24);
            this.chkApplyAttribute.TabIndex = 0;
            this.chkApplyAttribute.Text = "Apply asset attribute data";
            this.chkApplyAttribute.UseVisualStyleBackColor = true;
            this.chkApplyAttribute.Visible = false;
            // 
            // completionWizardPage1
            // 
            this.completionWizardPage1.FinishText = "";
            this.completionWizardPage1.Margin = new Padding(4, 5, 4, 5);
            this.completionWizardPage1.Name = "completionWizardPage1";
            this.completionWizardPage1.Size = new System.Drawing.Size(780, 528);
            // 
            // wizardPage2
            // 
            this.wizardPage2.Controls.Add(this.lstModelData);
            this.wizardPage2.Controls.Add(this.checkBox1);
            this.wizardPage2.DescriptionText = "Apply your model data.";
            this.wizardPage2.Margin = new Padding(4, 5, 4, 5);
            this.wizardPage2.Name = "wizardPage2";
            this.wizardPage2.Size = new System.Drawing.Size(1027, 514);
            this.wizardPage2.Text = "Model Data";
            this.wizardPage2.Visible = false;
            // 
            // lstModelData
            // 
            this.lstModelData.CheckOnClick = true;
            this.lstModelData.FormattingEnabled = true;
            this.lstModelData.Location = new System.Drawing.Point(4, 59);
            this.lstModelData.Margin = new Padding(4, 5, 4, 5);
            this.lstModelData.Name = "lstModelData";
            this.lstModelData.Size = new System.Drawing.Size(400, 378);
            this.lstModelData.TabIndex = 3;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new System.Drawing.Point(4, 5);
            this.checkBox1.Margin = new Padding(4, 5, 4, 5);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(151, 24);
            this.checkBox1.TabIndex = 2;
            this.checkBox1.Text = "Apply model data";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // frmAssetFailureModelBuilder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1067, 692);
            this.Controls.Add(this.wizd);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new Padding(4, 5, 4, 5);
            this.Name = "frmAssetFailureModelBuilder";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Asset Failure Model Builder";
            this.KeyUp += new KeyEventHandler(this.frmAssetFailureModelBuilder_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.wizd)).EndInit();
            this.wizd.ResumeLayout(false);
            this.welcomeWizardPage1.ResumeLayout(false);
            this.welcomeWizardPage1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.wizardPageAssetAtribute.ResumeLayout(false);
            this.wizardPageAssetAtribute.PerformLayout();
            this.wizardPage2.ResumeLayout(false);
            this.wizardPage2.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
