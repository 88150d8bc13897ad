/*
 * Drives a multi-page registration wizard that maps the layers of the active ArcGIS Pro map onto a
 * fixed set of numbered asset slots and saves the choices into an AssetRegInfo. InitAsync fills
 * the fixed pickers and builds one AssetLayerOption per feature layer on a QueuedTask. It loads
 * those options into eleven overlapping layer list boxes, and ReadDataAsync then restores the
 * stored layers and field names. Choosing an asset type only changes which list box and field
 * combos are visible, while choosing a layer refills that slot's field combos unless m_bInit
 * suppresses the handlers during setup or list rebuilding. Finishing the wizard runs SaveData,
 * which writes the settings, a relative model path and every selected slot back; the toolbar
 * buttons copy folders between a shared data location and the project folder.
 */
using System;
using System.Linq;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping.Events;
using CyneTra.Application;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Form for asset registration
    /// </summary>
    public partial class frmAssetRegistration : System.Windows.Forms.Form
    {
        /// <summary>
        /// Registration settings handed to InitAsync. ReadDataAsync reads the form's starting
        /// values from it and SaveData writes the edits back into it. It stays null until InitAsync
        /// runs, so the asset type, layer and finish handlers all assume InitAsync came first.
        /// </summary>
        private CyneTra.Core.Info.AssetRegInfo m_pAssetReginfo;
        /// <summary>
        /// One entry per feature layer in the active map, built once in InitAsync. The same option
        /// objects are shared by all eleven layer list boxes, and PopulateAssetLayerLists uses
        /// their identity to restore selections after a rebuild.
        /// </summary>
        private readonly System.Collections.Generic.List<AssetLayerOption> m_assetLayerOptions = new();
        /// <summary>
        /// While true, every layer list SelectedIndexChanged handler returns at once. It covers all
        /// of InitAsync, so restoring stored selections does not refill field combos with defaults
        /// before ReadDataAsync applies the stored names. It also covers each list rebuild in
        /// PopulateAssetLayerLists.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Only builds the designer controls. Callers must then await InitAsync before the form is
        /// used, because the handlers and SaveData rely on the state it sets.
        /// </summary>
        public frmAssetRegistration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Prepares the wizard for one AssetRegInfo and returns false, leaving the form unfilled,
        /// if there is no active map view. The steps run in a fixed order: fixed pickers, asset
        /// type list, layer options, then ReadDataAsync, because restoring the stored mapping needs
        /// the layer lists already filled. Code after each await touches controls, so this method
        /// must be awaited from the form's UI thread.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> InitAsync(CyneTra.Core.Info.AssetRegInfo pAssetReginfo)
        {
            // The layer lists come from MapView.Active, so without an active view there is nothing
            // to map. This check runs before m_bInit is set.
            if (MapView.Active == null)
            {
                System.Windows.Forms.MessageBox.Show("The map is empty.  Please add your asset layers and try again.");
                return false;
            }
            // Suppresses the layer handlers for the whole setup. The flag is cleared again only at
            // the end, after ReadDataAsync has succeeded.
            m_bInit = true;

            // Must be assigned before lstAssetType.SelectedIndex is set below, because that fires
            // lstAssetType_SelectedIndexChanged, which calls IsWater on it.
            m_pAssetReginfo = pAssetReginfo;
            welcomeWizardPage1.IntroductionText = "This wizard will guide you to register your existing asset data resource or create a new one.";
            // Adds every year from 2000 up to and including the current year. In year Y the combo
            // holds Y − 1999 items, and the last one, Y, is selected by default. ReadDataAsync
            // later overwrites the text with the stored year.
            int nNow = System.DateTime.Now.Year;
            for (int i = 2000; i < nNow+1; i++)
            {
                this.cmbReferenceYear.Items.Add(i);
            }
            this.cmbReferenceYear.SelectedIndex = cmbReferenceYear.Items.Count - 1;

            // Item order matters. SaveData casts SelectedIndex straight to AssetUnitType, and
            // ReadDataAsync casts the stored value back to an index, so "US" must stay at index 0
            // and "SI" at index 1 in both directions.
            this.cmbUnitType.Items.Clear();
            this.cmbUnitType.Items.Add("US");
            this.cmbUnitType.Items.Add("SI");
            this.cmbUnitType.SelectedIndex = 0;

            this.lstAssetType.Items.Clear();
            // Each entry's position is its enum value, and that same number indexes
            // lstAssetLayerN, cmbIDFieldN and LayerMappingInfo(N). Water uses six slots (0–5) and
            // starts on slot 5, the slot whose selection shows the from/to node and optional
            // fields. Other categories use eleven slots (0–10) and start on slot 8, which plays
            // that role for them.
            if (pAssetReginfo.AssetCategory == AssetCategory.WATER)
            {
                for (int i = 0; i <= 5; i++)
                {
                    this.lstAssetType.Items.Add(((WaterAssetType)i).ToString());
                }
                // Setting SelectedIndex fires lstAssetType_SelectedIndexChanged. That handler only
                // changes visibility and is not gated by m_bInit.
                this.lstAssetType.SelectedIndex = 5;
            }
            else
            {
                for (int i = 0; i <= 10; i++)
                {
                    this.lstAssetType.Items.Add(((SewerAssetType)i).ToString());
                }
                this.lstAssetType.SelectedIndex = 8;
            }

            // The list is flattened so feature layers inside group layers are included; OfType
            // drops every other kind of layer.
            global::ArcGIS.Desktop.Mapping.FeatureLayer[] featureLayers = MapView.Active.Map.GetLayersAsFlattenedList()
                .OfType<global::ArcGIS.Desktop.Mapping.FeatureLayer>()
                .ToArray();

            // CreateAssetLayerOption queries each layer's data source, so it runs on the
            // QueuedTask worker rather than the UI thread. The layer array was collected
            // beforehand on the calling thread.
            AssetLayerOption[] layerOptions = await QueuedTask.Run(() => featureLayers.Select(CreateAssetLayerOption).ToArray());

            // Replaces any options from an earlier call, then fills every list box from scratch.
            // Selections are not preserved because ReadDataAsync sets them from the stored mapping
            // next.
            m_assetLayerOptions.Clear();
            m_assetLayerOptions.AddRange(layerOptions);
            PopulateAssetLayerLists(preserveSelections: false);

            // Only the caption of the first model option depends on the category. Its Checked
            // state comes from the designer default or from ReadDataAsync.
            this.optModelEpanet.Text = (pAssetReginfo.AssetCategory == AssetCategory.WATER) ? "EPANET" : "EPA SWMM";

            // The vendor combo and the real-time type combo each get a single fixed entry, which
            // is selected so neither combo starts blank.
            this.cmbCMMSVendor.Items.Clear();
            this.cmbCMMSVendor.Items.Add("Cityworks");
            this.cmbCMMSVendor.SelectedIndex = 0;

            this.cmbRealTimeType.Items.Clear();
            this.cmbRealTimeType.Items.Add("MS SQL Server");
            this.cmbRealTimeType.SelectedIndex = 0;

            // On success the flag is cleared here, after every stored selection is in place. From
            // then on, user selections refill the field combos.
            if (!await ReadDataAsync()) return false;

            m_bInit = false;
            return true;
        }

        /// <summary>
        /// Returns the layer's own name rather than the shown text, so the value saved in
        /// LayerMappingInfo does not depend on whether data source paths are displayed. It returns
        /// an empty string when nothing is selected, which every caller treats as "skip this slot".
        /// An item that is not a wrapper falls back to its ToString.
        /// </summary>
        private string GetSelectListItem(System.Windows.Forms.ListBox listBox)
        {
            string sLayer = "";
            if (listBox.SelectedItem == null) return sLayer;

            if (listBox.SelectedItem is AssetLayerListItem selectedListItem)
            {
                return selectedListItem.Option.LayerName;
            }

            return listBox.SelectedItem.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Returns null when nothing is selected or when the item is not an AssetLayerListItem.
        /// </summary>
        private FeatureLayer GetSelectedFeatureLayer(System.Windows.Forms.ListBox listBox)
        {
            return (listBox.SelectedItem as AssetLayerListItem)?.Option.Layer;
        }

        /// <summary>
        /// Fills one field combo from the layer selected in listBox by delegating to
        /// LayerWrapper.PopulateFieldCombo. With no selected layer it returns an already completed
        /// task and leaves the combo as it was. The ID and from/to combos pass FieldType.String as
        /// fieldType; the optional attribute combos leave fieldType at its default and pass it
        /// through unchanged.
        /// </summary>
        private System.Threading.Tasks.Task PopulateSelectedLayerFieldCombo(
            System.Windows.Forms.ListBox listBox,
            System.Windows.Forms.ComboBox comboBox,
            string defaultField = "",
            bool blankFirstItem = false,
            int fieldType = -1)
        {
            FeatureLayer featureLayer = GetSelectedFeatureLayer(listBox);
            if (featureLayer == null)
            {
                return System.Threading.Tasks.Task.CompletedTask;
            }

            // Callers await the returned task, so the combos of one slot fill one after another
            // rather than at the same time.
            return LayerWrapper.PopulateFieldCombo(featureLayer, comboBox, defaultField, blankFirstItem, fieldType);
        }

        /// <summary>
        /// Array position equals slot number, so index N here matches lstAssetType index N and
        /// LayerMappingInfo(N). Keep this order if slots are added or moved.
        /// </summary>
        private System.Windows.Forms.ListBox[] GetAssetLayerLists()
        {
            return new System.Windows.Forms.ListBox[]
            {
                lstAssetLayer0,
                lstAssetLayer1,
                lstAssetLayer2,
                lstAssetLayer3,
                lstAssetLayer4,
                lstAssetLayer5,
                lstAssetLayer6,
                lstAssetLayer7,
                lstAssetLayer8,
                lstAssetLayer9,
                lstAssetLayer10
            };
        }

        /// <summary>
        /// Runs on the QueuedTask worker. When FileGdbDataSourceHelper resolves the layer to a
        /// geodatabase and feature class, the display path joins the two. Otherwise the raw data
        /// source path serves as both the source and the display path, and the feature class name
        /// is left empty.
        /// </summary>
        private static AssetLayerOption CreateAssetLayerOption(FeatureLayer layer)
        {
            var resolvedSource = FileGdbDataSourceHelper.TryResolveLayerSource(layer);

            if (resolvedSource != null)
            {
                string dataSourcePath = resolvedSource.ModelGdbPath;
                // Example: geodatabase C:\proj\Model.gdb and feature class Pipes give the display
                // path C:\proj\Model.gdb\Pipes.
                string displayPath = BuildLayerDisplayPath(resolvedSource.ModelGdbPath, resolvedSource.FeatureClassName);
                return new AssetLayerOption(layer, dataSourcePath, resolvedSource.FeatureClassName, displayPath);
            }

            string unresolvedPath = GetLayerDataSourcePath(layer);
            return new AssetLayerOption(layer, unresolvedPath, string.Empty, unresolvedPath);
        }

        /// <summary>
        /// Joins a geodatabase path and a feature class name for display. If either one is blank,
        /// the other is returned alone; when both are blank, the name is returned as given.
        /// </summary>
        private static string BuildLayerDisplayPath(string dataSourcePath, string featureClassName)
        {
            if (string.IsNullOrWhiteSpace(dataSourcePath))
            {
                return featureClassName;
            }

            if (string.IsNullOrWhiteSpace(featureClassName))
            {
                return dataSourcePath;
            }

            // Trailing separators are removed from the path. The name is converted to the primary
            // separator and its leading separators are removed, because Path.Combine returns the
            // second argument unchanged when that argument starts with a separator. On Windows,
            // C:\proj\Model.gdb\ with Network/Pipes becomes C:\proj\Model.gdb\Network\Pipes.
            return System.IO.Path.Combine(
                dataSourcePath.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar),
                featureClassName.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar)
                    .TrimStart(System.IO.Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Supplies the source text for layers that the geodatabase helper could not resolve.
        /// </summary>
        private static string GetLayerDataSourcePath(FeatureLayer layer)
        {
            try
            {
                // A file URI is reduced to its local Windows path; any other URI keeps its full
                // string form.
                var uri = layer.GetPath();
                if (uri != null)
                {
                    return uri.IsFile ? uri.LocalPath : uri.ToString();
                }
            }
            catch
            {
            }

            // Reached when GetPath returns null or throws. Any exception is swallowed so one bad
            // layer cannot stop the lists from being built, and the layer name is shown instead.
            return layer.Name;
        }

        /// <summary>
        /// Rebuilds all eleven layer lists from m_assetLayerOptions in the current display mode.
        /// Each list gets fresh AssetLayerListItem wrappers around the shared options, because a
        /// wrapper's display text is fixed when it is created.
        /// </summary>
        private void PopulateAssetLayerLists(bool preserveSelections)
        {
            var listBoxes = GetAssetLayerLists();
            // Captures each list's selected option before the list is cleared. With
            // preserveSelections false every entry is null, so no list is reselected.
            var selectedOptions = listBoxes.ToDictionary(
                listBox => listBox,
                listBox => preserveSelections ? (listBox.SelectedItem as AssetLayerListItem)?.Option : null);

            // Clearing and refilling the lists fires SelectedIndexChanged. Forcing m_bInit on
            // keeps the handlers from refilling field combos, so the combos keep their current
            // fields and chosen values. The previous value is restored in finally, so a rebuild
            // during InitAsync leaves the flag set.
            bool bPreviousInit = m_bInit;
            m_bInit = true;

            try
            {
                foreach (var listBox in listBoxes)
                {
                    // BeginUpdate and EndUpdate hold off repainting while the items are replaced.
                    // The finally block makes sure EndUpdate runs even if filling throws.
                    listBox.BeginUpdate();
                    try
                    {
                        // Full paths can be wider than the list, so the horizontal scrollbar is
                        // turned on only in path mode.
                        listBox.HorizontalScrollbar = chkShowLayerDataSourcePath.Checked;
                        listBox.Items.Clear();

                        foreach (var option in m_assetLayerOptions)
                        {
                            listBox.Items.Add(new AssetLayerListItem(option, chkShowLayerDataSourcePath.Checked));
                        }

                        var selectedOption = selectedOptions[listBox];
                        if (selectedOption != null)
                        {
                            // Matches the option object by reference, not by name, so two layers
                            // with the same name stay distinct. The rebuilt list holds the same
                            // option objects, so the earlier selection is found again.
                            listBox.SelectedItem = listBox.Items.OfType<AssetLayerListItem>()
                                .FirstOrDefault(item => ReferenceEquals(item.Option, selectedOption));
                        }
                    }
                    finally
                    {
                        listBox.EndUpdate();
                    }
                }
            }
            finally
            {
                m_bInit = bPreviousInit;
            }
        }

        /// <summary>
        /// Restores a stored slot by layer name, compared case-insensitively, and the first list
        /// item with that name wins when several layers share it. A missing or blank mapping clears
        /// the selection. A name with no matching layer sets SelectedItem to null, which also
        /// leaves the slot unselected.
        /// </summary>
        private void SelectLayerItem(System.Windows.Forms.ListBox listBox, global::CyneTra.Core.Info.LayerMappingInfo mapping)
        {
            if (mapping == null || string.IsNullOrWhiteSpace(mapping.LayerName))
            {
                listBox.ClearSelected();
                return;
            }

            listBox.SelectedItem = listBox.Items.OfType<AssetLayerListItem>()
                .FirstOrDefault(item => string.Equals(item.Option.LayerName, mapping.LayerName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Toggling path display rebuilds every list in the new mode and keeps each list's current
        /// layer.
        /// </summary>
        private void chkShowLayerDataSourcePath_CheckedChanged(object sender, EventArgs e)
        {
            PopulateAssetLayerLists(preserveSelections: true);
        }

        /// <summary>
        /// Copies the stored settings into the controls. For each category it first selects the
        /// stored layer in every slot, then fills the field combos of the selected layers using
        /// default field names, and only then selects the stored field names. That order matters
        /// because a combo must hold the layer's fields before a stored name can be picked in it.
        /// It returns true on every path shown.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> ReadDataAsync()
        {
            // Setting Text rather than SelectedIndex lets a stored year show even if it lies
            // outside the 2000-to-now range. SaveData reads it back with int.Parse, so the text
            // has to stay an integer.
            cmbReferenceYear.Text = m_pAssetReginfo.ReferenceYear.ToString();
            // Casts the enum's numeric value to a combo index, which relies on the "US", "SI"
            // order set in InitAsync.
            cmbUnitType.SelectedIndex = (int)m_pAssetReginfo.DefaultAssetUnitType;

            this.txtDataLocation.Text = m_pAssetReginfo.AssetDataPath;

            this.chkLogChanges.Checked = m_pAssetReginfo.ProjectLog;
            this.chkAssetDataLock.Checked = m_pAssetReginfo.AssetDataLock;

            // Water uses slots 0–5. Slot 5 carries the from/to node fields and the optional
            // attribute fields, held in the shared combos.
            if (m_pAssetReginfo.AssetCategory == AssetCategory.WATER)
            {
                // m_bInit is still true here, so these selections do not trigger the layer
                // handlers; the combos are filled explicitly below.
                SelectLayerItem(this.lstAssetLayer0, m_pAssetReginfo.LayerMappingInfo(0));
                SelectLayerItem(this.lstAssetLayer1, m_pAssetReginfo.LayerMappingInfo(1));
                SelectLayerItem(this.lstAssetLayer2, m_pAssetReginfo.LayerMappingInfo(2));
                SelectLayerItem(this.lstAssetLayer3, m_pAssetReginfo.LayerMappingInfo(3));
                SelectLayerItem(this.lstAssetLayer4, m_pAssetReginfo.LayerMappingInfo(4));
                SelectLayerItem(this.lstAssetLayer5, m_pAssetReginfo.LayerMappingInfo(5));

                string sLayer = "";

                // A slot without a stored or matching layer yields an empty name, and its combo is
                // left untouched.
                sLayer = GetSelectListItem(this.lstAssetLayer0);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    // "FacilityID" is passed as the default ID field name, and the field list is
                    // restricted to string fields.
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer0, this.cmbIDField0, "FacilityID", false, (int)FieldType.String);
                }

                sLayer = GetSelectListItem(this.lstAssetLayer1);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer1, this.cmbIDField1, "FacilityID", false, (int)FieldType.String);
                }

                sLayer = GetSelectListItem(this.lstAssetLayer2);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer2, this.cmbIDField2, "FacilityID", false, (int)FieldType.String);
                }

                sLayer = GetSelectListItem(this.lstAssetLayer3);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer3, this.cmbIDField3, "FacilityID", false, (int)FieldType.String);
                }

                sLayer = GetSelectListItem(this.lstAssetLayer4);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer4, this.cmbIDField4, "FacilityID", false, (int)FieldType.String);
                }

                sLayer = GetSelectListItem(this.lstAssetLayer5);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    // Slot 5 fills eight combos from the same layer. The from/to and optional
                    // combos are shared with slot 8 of the other category.
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbIDField5, "FacilityID", false, (int)FieldType.String);
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbFromIDField, "FromStructureID", false, (int)FieldType.String);
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbToIDField, "ToStructureID", false, (int)FieldType.String);
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbDiameterField, "Diameter");
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbLengthField, "Length");
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbMaterialField, "Material");
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbInstllYearField, "InstallDate");
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbDepthField, "Depth");
                }

                
                
                // Stored field names are applied only after all combos are filled, and
                // SelectComboItem receives the saved name for each.
                WinControl.SelectComboItem(this.cmbIDField0, m_pAssetReginfo.LayerMappingInfo(0).IDField);
                WinControl.SelectComboItem(this.cmbIDField1, m_pAssetReginfo.LayerMappingInfo(1).IDField);
                WinControl.SelectComboItem(this.cmbIDField2, m_pAssetReginfo.LayerMappingInfo(2).IDField);
                WinControl.SelectComboItem(this.cmbIDField3, m_pAssetReginfo.LayerMappingInfo(3).IDField);
                WinControl.SelectComboItem(this.cmbIDField4, m_pAssetReginfo.LayerMappingInfo(4).IDField);
                WinControl.SelectComboItem(this.cmbIDField5, m_pAssetReginfo.LayerMappingInfo(5).IDField);
                WinControl.SelectComboItem(this.cmbFromIDField, m_pAssetReginfo.LayerMappingInfo(5).FromIDField);
                WinControl.SelectComboItem(this.cmbToIDField, m_pAssetReginfo.LayerMappingInfo(5).ToIDField);

                WinControl.SelectComboItem(this.cmbDiameterField, m_pAssetReginfo.LayerMappingInfo(5).SizeField);
                WinControl.SelectComboItem(this.cmbLengthField, m_pAssetReginfo.LayerMappingInfo(5).LengthField);
                WinControl.SelectComboItem(this.cmbMaterialField, m_pAssetReginfo.LayerMappingInfo(5).MaterialField);
                WinControl.SelectComboItem(this.cmbInstllYearField, m_pAssetReginfo.LayerMappingInfo(5).InstallYearField);
                WinControl.SelectComboItem(this.cmbDepthField, m_pAssetReginfo.LayerMappingInfo(5).DepthField);
            }
            else
            {
                // Other categories use all eleven slots. Slot 0 has its own optional attribute
                // combos (the ones ending in 0), slot 8 uses the shared from/to and optional
                // combos, and slots 9 and 10 default their ID field to "AssetID" instead of
                // "FacilityID".
                SelectLayerItem(this.lstAssetLayer0, m_pAssetReginfo.LayerMappingInfo(0));
                SelectLayerItem(this.lstAssetLayer1, m_pAssetReginfo.LayerMappingInfo(1));
                SelectLayerItem(this.lstAssetLayer2, m_pAssetReginfo.LayerMappingInfo(2));
                SelectLayerItem(this.lstAssetLayer3, m_pAssetReginfo.LayerMappingInfo(3));
                SelectLayerItem(this.lstAssetLayer4, m_pAssetReginfo.LayerMappingInfo(4));
                SelectLayerItem(this.lstAssetLayer5, m_pAssetReginfo.LayerMappingInfo(5));
                SelectLayerItem(this.lstAssetLayer6, m_pAssetReginfo.LayerMappingInfo(6));
                SelectLayerItem(this.lstAssetLayer7, m_pAssetReginfo.LayerMappingInfo(7));
                SelectLayerItem(this.lstAssetLayer8, m_pAssetReginfo.LayerMappingInfo(8));
                SelectLayerItem(this.lstAssetLayer9, m_pAssetReginfo.LayerMappingInfo(9));
                SelectLayerItem(this.lstAssetLayer10, m_pAssetReginfo.LayerMappingInfo(10));

                string sLayer = "";

                sLayer = GetSelectListItem(this.lstAssetLayer0);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    // Slot 0 fills its own optional combos, which
                    // lstAssetType_SelectedIndexChanged shows in the same group box positions as
                    // the shared ones.
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer0, this.cmbIDField0, "FacilityID", false, (int)FieldType.String);
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer0, this.cmbDiameterField0, "Diameter");
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer0, this.cmbLengthField0, "Length");
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer0, this.cmbMaterialField0, "Material");
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer0, this.cmbInstllYearField0, "InstallDate");
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer0, this.cmbDepthField0, "Depth");
                }

                sLayer = GetSelectListItem(this.lstAssetLayer1);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer1, this.cmbIDField1, "FacilityID", false, (int)FieldType.String);
                }

                sLayer = GetSelectListItem(this.lstAssetLayer2);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer2, this.cmbIDField2, "FacilityID", false, (int)FieldType.String);
                }

                sLayer = GetSelectListItem(this.lstAssetLayer3);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer3, this.cmbIDField3, "FacilityID", false, (int)FieldType.String);
                }

                sLayer = GetSelectListItem(this.lstAssetLayer4);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer4, this.cmbIDField4, "FacilityID", false, (int)FieldType.String);
                }

                sLayer = GetSelectListItem(this.lstAssetLayer5);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbIDField5, "FacilityID", false, (int)FieldType.String);
                }

                sLayer = GetSelectListItem(this.lstAssetLayer6);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer6, this.cmbIDField6, "FacilityID", false, (int)FieldType.String);
                }

                sLayer = GetSelectListItem(this.lstAssetLayer7);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer7, this.cmbIDField7, "FacilityID", false, (int)FieldType.String);
                }

                sLayer = GetSelectListItem(this.lstAssetLayer8);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    // This is the same set of shared combos as water slot 5, now filled from the
                    // slot 8 layer.
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbIDField8, "FacilityID", false, (int)FieldType.String);
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbFromIDField, "FromStructureID", false, (int)FieldType.String);
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbToIDField, "ToStructureID", false, (int)FieldType.String);
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbDiameterField, "Diameter");
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbLengthField, "Length");
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbMaterialField, "Material");
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbInstllYearField, "InstallDate");
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbDepthField, "Depth");
                }

                sLayer = GetSelectListItem(this.lstAssetLayer9);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    // Slots 9 and 10 use "AssetID" as the default ID field.
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer9, this.cmbIDField9, "AssetID", false, (int)FieldType.String);
                }

                sLayer = GetSelectListItem(this.lstAssetLayer10);
                if (!string.IsNullOrEmpty(sLayer))
                {
                    await PopulateSelectedLayerFieldCombo(this.lstAssetLayer10, this.cmbIDField10, "AssetID", false, (int)FieldType.String);
                }


                
                // Restores the stored field names in slot order, including slot 0's own optional
                // fields and slot 8's from/to and optional fields.
                WinControl.SelectComboItem(this.cmbIDField0, m_pAssetReginfo.LayerMappingInfo(0).IDField);
                WinControl.SelectComboItem(this.cmbDiameterField0, m_pAssetReginfo.LayerMappingInfo(0).SizeField);
                WinControl.SelectComboItem(this.cmbLengthField0, m_pAssetReginfo.LayerMappingInfo(0).LengthField);
                WinControl.SelectComboItem(this.cmbMaterialField0, m_pAssetReginfo.LayerMappingInfo(0).MaterialField);
                WinControl.SelectComboItem(this.cmbInstllYearField0, m_pAssetReginfo.LayerMappingInfo(0).InstallYearField);
                WinControl.SelectComboItem(this.cmbDepthField0, m_pAssetReginfo.LayerMappingInfo(0).DepthField);
                WinControl.SelectComboItem(this.cmbIDField1, m_pAssetReginfo.LayerMappingInfo(1).IDField);
                WinControl.SelectComboItem(this.cmbIDField2, m_pAssetReginfo.LayerMappingInfo(2).IDField);
                WinControl.SelectComboItem(this.cmbIDField3, m_pAssetReginfo.LayerMappingInfo(3).IDField);
                WinControl.SelectComboItem(this.cmbIDField4, m_pAssetReginfo.LayerMappingInfo(4).IDField);
                WinControl.SelectComboItem(this.cmbIDField5, m_pAssetReginfo.LayerMappingInfo(5).IDField);
                WinControl.SelectComboItem(this.cmbIDField6, m_pAssetReginfo.LayerMappingInfo(6).IDField);
                WinControl.SelectComboItem(this.cmbIDField7, m_pAssetReginfo.LayerMappingInfo(7).IDField);
                WinControl.SelectComboItem(this.cmbIDField8, m_pAssetReginfo.LayerMappingInfo(8).IDField);
                WinControl.SelectComboItem(this.cmbFromIDField, m_pAssetReginfo.LayerMappingInfo(8).FromIDField);
                WinControl.SelectComboItem(this.cmbToIDField, m_pAssetReginfo.LayerMappingInfo(8).ToIDField);

                WinControl.SelectComboItem(this.cmbDiameterField, m_pAssetReginfo.LayerMappingInfo(8).SizeField);
                WinControl.SelectComboItem(this.cmbLengthField, m_pAssetReginfo.LayerMappingInfo(8).LengthField);
                WinControl.SelectComboItem(this.cmbMaterialField, m_pAssetReginfo.LayerMappingInfo(8).MaterialField);
                WinControl.SelectComboItem(this.cmbInstllYearField, m_pAssetReginfo.LayerMappingInfo(8).InstallYearField);
                WinControl.SelectComboItem(this.cmbDepthField, m_pAssetReginfo.LayerMappingInfo(8).DepthField);

                WinControl.SelectComboItem(this.cmbIDField9, m_pAssetReginfo.LayerMappingInfo(9).IDField);
                WinControl.SelectComboItem(this.cmbIDField10, m_pAssetReginfo.LayerMappingInfo(10).IDField);
            }

            // ModelType is held as an int, so each case casts the enum. A value that matches none
            // of the three cases leaves the designer default, in which the first option is
            // checked.
            switch (m_pAssetReginfo.ModelType)
            {
                case (int)CyneTra.Core.Common.ModelType.EPANET:
                    this.optModelEpanet.Checked = true;
                    break;
                case (int)CyneTra.Core.Common.ModelType.INFOWATER:
                    this.optModelInfoWater.Checked = true;
                    break;
                case (int)CyneTra.Core.Common.ModelType.WATERGEM:
                    this.optModelWaterGEM.Checked = true;
                    break;
            }

            // The model path shown in the text box comes from AssetService rather than from
            // m_pAssetReginfo.
            string sPath = AssetService.GetInstance().GetModelPath(true);
            this.txtModelFile.Text = sPath;

            return true;
        }

        /// <summary>
        /// Writes the control values back into m_pAssetReginfo and returns true on every path
        /// shown. Slots whose list has no selection are skipped, so their stored mapping stays as
        /// it was rather than being cleared.
        /// </summary>
        private bool SaveData()
        {
            // int.Parse throws a FormatException if the combo text is not an integer, for example
            // when the text is blank.
            m_pAssetReginfo.ReferenceYear = int.Parse(this.cmbReferenceYear.Text);
            m_pAssetReginfo.DefaultAssetUnitType = (global::CyneTra.Core.Info.AssetUnitType)this.cmbUnitType.SelectedIndex;

            m_pAssetReginfo.AssetDataPath = this.txtDataLocation.Text;
            // Trimmed so the stored path matches the trimmed value that wizd_FinishClick compared
            // it with.
            m_pAssetReginfo.AssetDataPath = m_pAssetReginfo.AssetDataPath.Trim();

            m_pAssetReginfo.ProjectLog = this.chkLogChanges.Checked;
            m_pAssetReginfo.AssetDataLock = this.chkAssetDataLock.Checked;

            // A model file inside the asset data folder or the project folder is stored relative
            // to that folder, and the asset data folder is checked first. Example: asset data
            // folder D:\Shared with model D:\Shared\Models\net.inp stores Models\net.inp. A file
            // outside both folders keeps its full path, and an empty box stores an empty path.
            string sPath = this.txtModelFile.Text;
            if (!string.IsNullOrEmpty(sPath))
            {
                // IndexOf == 0 is a case-insensitive prefix test. The appended backslash keeps a
                // sibling folder such as D:\Shared2 from matching D:\Shared.
                if (sPath.IndexOf(AssetService.GetInstance().GetAssetDataPath(true) + "\\", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    sPath = sPath.Replace(AssetService.GetInstance().GetAssetDataPath(true) + "\\", "", StringComparison.OrdinalIgnoreCase);
                }
                else if (sPath.IndexOf(ProjectService.GetInstance().GetProjectFolder(true) + "\\", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    sPath = sPath.Replace(ProjectService.GetInstance().GetProjectFolder(true) + "\\", "", StringComparison.OrdinalIgnoreCase);
                }
            }

            m_pAssetReginfo.ModelPath = sPath;

            // Water writes slots 0–5. Slot 5 also takes the from/to, size, length, material,
            // install year and depth field names from the shared combos.
            if (m_pAssetReginfo.IsWater())
            {
                // SelectedItem decides whether a slot is written, so an unselected slot keeps
                // whatever was stored before.
                if (this.lstAssetLayer0.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(0).LayerName = GetSelectListItem(this.lstAssetLayer0);
                    m_pAssetReginfo.LayerMappingInfo(0).IDField = this.cmbIDField0.Text;
                }

                if (this.lstAssetLayer1.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(1).LayerName = GetSelectListItem(this.lstAssetLayer1);
                    m_pAssetReginfo.LayerMappingInfo(1).IDField = this.cmbIDField1.Text;
                }

                if (this.lstAssetLayer2.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(2).LayerName = GetSelectListItem(this.lstAssetLayer2);
                    m_pAssetReginfo.LayerMappingInfo(2).IDField = this.cmbIDField2.Text;
                }

                if (this.lstAssetLayer3.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(3).LayerName = GetSelectListItem(this.lstAssetLayer3);
                    m_pAssetReginfo.LayerMappingInfo(3).IDField = this.cmbIDField3.Text;
                }

                if (this.lstAssetLayer4.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(4).LayerName = GetSelectListItem(this.lstAssetLayer4);
                    m_pAssetReginfo.LayerMappingInfo(4).IDField = this.cmbIDField4.Text;
                }

                if (this.lstAssetLayer5.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(5).LayerName = GetSelectListItem(this.lstAssetLayer5);
                    m_pAssetReginfo.LayerMappingInfo(5).IDField = this.cmbIDField5.Text;
                    m_pAssetReginfo.LayerMappingInfo(5).FromIDField = this.cmbFromIDField.Text;
                    m_pAssetReginfo.LayerMappingInfo(5).ToIDField = this.cmbToIDField.Text;
                    m_pAssetReginfo.LayerMappingInfo(5).SizeField = this.cmbDiameterField.Text;
                    m_pAssetReginfo.LayerMappingInfo(5).LengthField = this.cmbLengthField.Text;
                    m_pAssetReginfo.LayerMappingInfo(5).MaterialField = this.cmbMaterialField.Text;
                    m_pAssetReginfo.LayerMappingInfo(5).InstallYearField = this.cmbInstllYearField.Text;
                    m_pAssetReginfo.LayerMappingInfo(5).DepthField = cmbDepthField.Text;
                }
            }
            else
            {
                // Other categories write slots 0–10. Slot 0 takes its optional fields from its own
                // combos, and slot 8 takes them from the shared ones.
                if (this.lstAssetLayer0.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(0).LayerName = GetSelectListItem(this.lstAssetLayer0);
                    m_pAssetReginfo.LayerMappingInfo(0).IDField = this.cmbIDField0.Text;
                    m_pAssetReginfo.LayerMappingInfo(0).SizeField = this.cmbDiameterField0.Text;
                    m_pAssetReginfo.LayerMappingInfo(0).LengthField = this.cmbLengthField0.Text;
                    m_pAssetReginfo.LayerMappingInfo(0).MaterialField = this.cmbMaterialField0.Text;
                    m_pAssetReginfo.LayerMappingInfo(0).InstallYearField = this.cmbInstllYearField0.Text;
                    m_pAssetReginfo.LayerMappingInfo(0).DepthField = this.cmbDepthField0.Text;
                }

                if (this.lstAssetLayer1.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(1).LayerName = GetSelectListItem(this.lstAssetLayer1);
                    m_pAssetReginfo.LayerMappingInfo(1).IDField = this.cmbIDField1.Text;
                }

                if (this.lstAssetLayer2.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(2).LayerName = GetSelectListItem(this.lstAssetLayer2);
                    m_pAssetReginfo.LayerMappingInfo(2).IDField = this.cmbIDField2.Text;
                }

                if (this.lstAssetLayer3.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(3).LayerName = GetSelectListItem(this.lstAssetLayer3);
                    m_pAssetReginfo.LayerMappingInfo(3).IDField = this.cmbIDField3.Text;
                }

                if (this.lstAssetLayer4.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(4).LayerName = GetSelectListItem(this.lstAssetLayer4);
                    m_pAssetReginfo.LayerMappingInfo(4).IDField = this.cmbIDField4.Text;
                }

                if (this.lstAssetLayer5.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(5).LayerName = GetSelectListItem(this.lstAssetLayer5);
                    m_pAssetReginfo.LayerMappingInfo(5).IDField = this.cmbIDField5.Text;
                }

                if (this.lstAssetLayer6.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(6).LayerName = GetSelectListItem(this.lstAssetLayer6);
                    m_pAssetReginfo.LayerMappingInfo(6).IDField = this.cmbIDField6.Text;
                }

                if (this.lstAssetLayer7.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(7).LayerName = GetSelectListItem(this.lstAssetLayer7);
                    m_pAssetReginfo.LayerMappingInfo(7).IDField = this.cmbIDField7.Text;
                }

                if (this.lstAssetLayer8.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(8).LayerName = GetSelectListItem(this.lstAssetLayer8);
                    m_pAssetReginfo.LayerMappingInfo(8).IDField = this.cmbIDField8.Text;
                    m_pAssetReginfo.LayerMappingInfo(8).FromIDField = this.cmbFromIDField.Text;
                    m_pAssetReginfo.LayerMappingInfo(8).ToIDField = this.cmbToIDField.Text;
                    m_pAssetReginfo.LayerMappingInfo(8).SizeField = this.cmbDiameterField.Text;
                    m_pAssetReginfo.LayerMappingInfo(8).LengthField = this.cmbLengthField.Text;
                    m_pAssetReginfo.LayerMappingInfo(8).MaterialField = this.cmbMaterialField.Text;
                    m_pAssetReginfo.LayerMappingInfo(8).InstallYearField = this.cmbInstllYearField.Text;
                    m_pAssetReginfo.LayerMappingInfo(8).DepthField = this.cmbDepthField.Text;
                }

                // Slots 9 and 10 store only a layer name and an ID field.
                if (this.lstAssetLayer9.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(9).LayerName = GetSelectListItem(this.lstAssetLayer9);
                    m_pAssetReginfo.LayerMappingInfo(9).IDField = this.cmbIDField9.Text;
                }

                if (this.lstAssetLayer10.SelectedItem != null)
                {
                    m_pAssetReginfo.LayerMappingInfo(10).LayerName = GetSelectListItem(this.lstAssetLayer10);
                    m_pAssetReginfo.LayerMappingInfo(10).IDField = this.cmbIDField10.Text;
                }
            }

            return true;
        }

        /// <summary>
        /// Shows only the controls for the chosen slot. All layer lists share one screen position
        /// and all ID combos share another, as do the two sets of optional combos inside
        /// frmOptionalFields. So everything is hidden first and then exactly one set is shown;
        /// without the reset, earlier slots would stay on top. With no selection (index -1), every
        /// control stays hidden.
        /// </summary>
        private void lstAssetType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.lstAssetLayer0.Visible = false;
            this.lstAssetLayer1.Visible = false;
            this.lstAssetLayer2.Visible = false;
            this.lstAssetLayer3.Visible = false;
            this.lstAssetLayer4.Visible = false;
            this.lstAssetLayer5.Visible = false;
            this.lstAssetLayer6.Visible = false;
            this.lstAssetLayer7.Visible = false;
            this.lstAssetLayer8.Visible = false;
            this.lstAssetLayer9.Visible = false;
            this.lstAssetLayer10.Visible = false;

            this.cmbIDField0.Visible = false;
            this.cmbIDField1.Visible = false;
            this.cmbIDField2.Visible = false;
            this.cmbIDField3.Visible = false;
            this.cmbIDField4.Visible = false;
            this.cmbIDField5.Visible = false;
            this.cmbIDField6.Visible = false;
            this.cmbIDField7.Visible = false;
            this.cmbIDField8.Visible = false;
            this.cmbIDField9.Visible = false;
            this.cmbIDField10.Visible = false;
            this.cmbFromIDField.Visible = false;
            this.cmbToIDField.Visible = false;
            this.lblFromIDFld.Visible = false;
            this.lblToIDField.Visible = false;

            // The optional group box is hidden along with both of its combo sets. Its labels sit
            // inside it, so they show whenever the group does.
            this.frmOptionalFields.Visible = false;
            this.cmbDiameterField.Visible = false;
            this.cmbLengthField.Visible = false;
            this.cmbMaterialField.Visible = false;
            this.cmbInstllYearField.Visible = false;
            this.cmbDepthField.Visible = false;

            this.cmbDiameterField0.Visible = false;
            this.cmbLengthField0.Visible = false;
            this.cmbMaterialField0.Visible = false;
            this.cmbInstllYearField0.Visible = false;
            this.cmbDepthField0.Visible = false;

            // The case number is the slot number. Only cases 0, 5 and 8 add extra controls, and
            // which ones depends on the category.
            switch (this.lstAssetType.SelectedIndex)
            {
                case 0:
                    this.lstAssetLayer0.Visible = true;
                    this.cmbIDField0.Visible = true;
                    // For non-water categories, slot 0 shows the optional group with its own
                    // combos ending in 0.
                    if (!m_pAssetReginfo.IsWater())
                    {
                        this.frmOptionalFields.Visible = true;
                        this.cmbDiameterField0.Visible = true;
                        this.cmbLengthField0.Visible = true;
                        this.cmbMaterialField0.Visible = true;
                        this.cmbInstllYearField0.Visible = true;
                        this.cmbDepthField0.Visible = true;
                    }
                    break;
                case 1:
                    this.lstAssetLayer1.Visible = true;
                    this.cmbIDField1.Visible = true;
                    break;
                case 2:
                    this.lstAssetLayer2.Visible = true;
                    this.cmbIDField2.Visible = true;
                    break;
                case 3:
                    this.lstAssetLayer3.Visible = true;
                    this.cmbIDField3.Visible = true;
                    break;
                case 4:
                    this.lstAssetLayer4.Visible = true;
                    this.cmbIDField4.Visible = true;
                    break;
                case 5:
                    this.lstAssetLayer5.Visible = true;
                    this.cmbIDField5.Visible = true;
                    // Water slot 5 shows the from/to node fields and the shared optional combos.
                    if (m_pAssetReginfo.IsWater())
                    {
                        this.cmbFromIDField.Visible = true;
                        this.cmbToIDField.Visible = true;
                        this.lblFromIDFld.Visible = true;
                        this.lblToIDField.Visible = true;
                        this.frmOptionalFields.Visible = true;
                        this.cmbDiameterField.Visible = true;
                        this.cmbLengthField.Visible = true;
                        this.cmbMaterialField.Visible = true;
                        this.cmbInstllYearField.Visible = true;
                        this.cmbDepthField.Visible = true;
                    }
                    break;
                case 6:
                    this.lstAssetLayer6.Visible = true;
                    this.cmbIDField6.Visible = true;
                    break;
                case 7:
                    this.lstAssetLayer7.Visible = true;
                    this.cmbIDField7.Visible = true;
                    break;
                case 8:
                    this.lstAssetLayer8.Visible = true;
                    this.cmbIDField8.Visible = true;
                    // Non-water slot 8 shows the same from/to and shared optional combos as water
                    // slot 5.
                    if (!m_pAssetReginfo.IsWater())
                    {
                        this.cmbFromIDField.Visible = true;
                        this.cmbToIDField.Visible = true;
                        this.lblFromIDFld.Visible = true;
                        this.lblToIDField.Visible = true;
                        this.frmOptionalFields.Visible = true;
                        this.cmbDiameterField.Visible = true;
                        this.cmbLengthField.Visible = true;
                        this.cmbMaterialField.Visible = true;
                        this.cmbInstllYearField.Visible = true;
                        this.cmbDepthField.Visible = true;
                    }
                    break;
                case 9:
                    this.lstAssetLayer9.Visible = true;
                    this.cmbIDField9.Visible = true;
                    break;
                case 10:
                    this.lstAssetLayer10.Visible = true;
                    this.cmbIDField10.Visible = true;
                    break;
            }
        }

        /// <summary>
        /// Each layer list handler follows one pattern: ignore the change while m_bInit is set,
        /// ignore a cleared selection, then refill that slot's combos from the newly chosen layer
        /// using default field names. Because the handler is async void, the event returns at the
        /// first await, and the rest resumes later on the UI thread.
        /// </summary>
        private async void lstAssetLayer0_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;

            string sLayer = GetSelectListItem(this.lstAssetLayer0);

            if (string.IsNullOrEmpty(sLayer)) return;

            await PopulateSelectedLayerFieldCombo(this.lstAssetLayer0, this.cmbIDField0, "FacilityID", false, (int)FieldType.String);


            // Only non-water categories have slot 0 optional combos to fill.
            if (!m_pAssetReginfo.IsWater())
            {
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer0, this.cmbDiameterField0, "Diameter");
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer0, this.cmbLengthField0, "Length");
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer0, this.cmbMaterialField0, "Material");
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer0, this.cmbInstllYearField0, "InstallDate");
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer0, this.cmbDepthField0, "Depth");
            }
        }

        private async void lstAssetLayer1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;

            string sLayer = GetSelectListItem(this.lstAssetLayer1);

            if (string.IsNullOrEmpty(sLayer)) return;

            await PopulateSelectedLayerFieldCombo(this.lstAssetLayer1, this.cmbIDField1, "FacilityID", false, (int)FieldType.String);
        }

        private async void lstAssetLayer2_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;

            string sLayer = GetSelectListItem(this.lstAssetLayer2);

            if (string.IsNullOrEmpty(sLayer)) return;

            await PopulateSelectedLayerFieldCombo(this.lstAssetLayer2, this.cmbIDField2, "FacilityID", false, (int)FieldType.String);
        }

        private async void lstAssetLayer3_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;

            string sLayer = GetSelectListItem(this.lstAssetLayer3);

            if (string.IsNullOrEmpty(sLayer)) return;

            await PopulateSelectedLayerFieldCombo(this.lstAssetLayer3, this.cmbIDField3, "FacilityID", false, (int)FieldType.String);
        }

        private async void lstAssetLayer4_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;

            string sLayer = GetSelectListItem(this.lstAssetLayer4);

            if (string.IsNullOrEmpty(sLayer)) return;

            await PopulateSelectedLayerFieldCombo(this.lstAssetLayer4, this.cmbIDField4, "FacilityID", false, (int)FieldType.String);
        }

        private async void lstAssetLayer5_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;

            string sLayer = GetSelectListItem(this.lstAssetLayer5);

            if (string.IsNullOrEmpty(sLayer)) return;

            await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbIDField5, "FacilityID", false, (int)FieldType.String);
            // Water slot 5 also refills the shared from/to and optional combos.
            if (m_pAssetReginfo.IsWater())
            {
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbFromIDField, "FromStructureID", false, (int)FieldType.String);
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbToIDField, "ToStructureID", false, (int)FieldType.String);
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbDiameterField, "Diameter");
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbLengthField, "Length");
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbMaterialField, "Material");
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbInstllYearField, "InstallDate");
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer5, this.cmbDepthField, "Depth");
            }
        }

        /// <summary>
        /// Works like the other ID-only slots; the Async suffix appears only in the handler name
        /// that the designer wires up.
        /// </summary>
        private async void lstAssetLayer6_SelectedIndexChangedAsync(object sender, EventArgs e)
        {
            if (m_bInit) return;

            string sLayer = GetSelectListItem(this.lstAssetLayer6);

            if (string.IsNullOrEmpty(sLayer)) return;

            await PopulateSelectedLayerFieldCombo(this.lstAssetLayer6, this.cmbIDField6, "FacilityID", false, (int)FieldType.String);
        }

        private async void lstAssetLayer7_SelectedIndexChangedAsync(object sender, EventArgs e)
        {
            if (m_bInit) return;

            string sLayer = GetSelectListItem(this.lstAssetLayer7);

            if (string.IsNullOrEmpty(sLayer)) return;

            await PopulateSelectedLayerFieldCombo(this.lstAssetLayer7, this.cmbIDField7, "FacilityID", false, (int)FieldType.String);
        }

        private async void lstAssetLayer8_SelectedIndexChangedAsync(object sender, EventArgs e)
        {
            if (m_bInit) return;

            string sLayer = GetSelectListItem(this.lstAssetLayer8);

            if (string.IsNullOrEmpty(sLayer)) return;

            await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbIDField8, "FacilityID", false, (int)FieldType.String);

            // Non-water slot 8 also refills the shared from/to and optional combos from its layer.
            if (!m_pAssetReginfo.IsWater())
            {
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbFromIDField, "FromStructureID", false, (int)FieldType.String);
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbToIDField, "ToStructureID", false, (int)FieldType.String);
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbDiameterField, "Diameter");
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbLengthField, "Length");
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbMaterialField, "Material");
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbInstllYearField, "InstallYear");
                await PopulateSelectedLayerFieldCombo(this.lstAssetLayer8, this.cmbDepthField, "Depth");
            }

        }

        /// <summary>
        /// Slots 9 and 10 use "AssetID" as the default ID field, matching ReadDataAsync.
        /// </summary>
        private async void lstAssetLayer9_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;

            string sLayer = GetSelectListItem(this.lstAssetLayer9);

            if (string.IsNullOrEmpty(sLayer)) return;

            await PopulateSelectedLayerFieldCombo(this.lstAssetLayer9, this.cmbIDField9, "AssetID", false, (int)FieldType.String);
        }

        private async void lstAssetLayer10_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;

            string sLayer = GetSelectListItem(this.lstAssetLayer10);

            if (string.IsNullOrEmpty(sLayer)) return;

            await PopulateSelectedLayerFieldCombo(this.lstAssetLayer10, this.cmbIDField10, "AssetID", false, (int)FieldType.String);

        }

        /// <summary>
        /// Runs when the wizard's Finish button is clicked. e.Cancel is left unset, so finishing
        /// goes ahead after the data is saved.
        /// </summary>
        private void wizd_FinishClick(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool bUpdate = false;

            // The comparison runs before SaveData because SaveData overwrites AssetDataPath. It is
            // trimmed and case-insensitive through ToUpper, so " C:\Data" against a stored
            // "c:\data" counts as unchanged.
            string newValue = this.txtDataLocation.Text;
            newValue = newValue.Trim();

            if (newValue.ToUpper() != m_pAssetReginfo.AssetDataPath.ToUpper())
            {
                bUpdate = true;
            }

            if (!SaveData()) return;


            // Only a changed data location prompts. Answering Yes asks the docked window to
            // refresh, and the refresh is skipped when DocWinData has no instance.
            if (bUpdate)
            {
                System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show("The location to store your data has been changed.  Do you want to refresh Asset and Digital Twin tabs?", "Confirmation", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                if (dr == System.Windows.Forms.DialogResult.Yes)
                {
                    if (DocWinData.Instance != null)
                    {
                        DocWinData.Instance.UpdateWindow();
                    }
                }
            }

        }

        /// <summary>
        /// Lets the user pick a model file. Only .inp files are offered, and the text box changes
        /// only when the dialog returns OK.
        /// </summary>
        private void btnModelFile_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofile = new System.Windows.Forms.OpenFileDialog();
            ofile.DefaultExt = ".inp";
            ofile.Filter = "EPANet Files (*.inp)|*.inp";
            if (ofile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.txtModelFile.Text = ofile.FileName;
            }
        }

        /// <summary>
        /// KeyPreview is on in the designer, so F1 reaches the form even while a child control has
        /// focus. The help topic number is passed as given.
        /// </summary>
        private void frmAssetRegistration_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.F1) AssetModule.ShowAssetHelp(this, 21);
        }

        /// <summary>
        /// Fills the data location box from a folder picker that allows new folders. Nothing is
        /// saved until Finish runs SaveData.
        /// </summary>
        private void btnDataLocation_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.txtDataLocation.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// Reconciles the data location with the project folder, and both must exist. An empty data
        /// location is offered the project's files, and an empty project folder is offered the data
        /// location's files. Otherwise both folders are taken as filled, and a confirmed copy in
        /// both directions follows. GetProjectFolder is called with false here, while SaveData
        /// passes true.
        /// </summary>
        private void btnSync_Click(object sender, EventArgs e)
        {
            string path = this.txtDataLocation.Text;
            path = path.Trim();
            // A blank location returns silently, as does a blank project folder below.
            if (string.IsNullOrEmpty(path)) return;

            if (!System.IO.Directory.Exists(path))
            {
                System.Windows.Forms.MessageBox.Show(path + " doesn't exist.");
                return;
            }

            string folder =ProjectService.GetInstance().GetProjectFolder(false);
            if (string.IsNullOrEmpty(folder)) return;

            if (!System.IO.Directory.Exists(folder))
            {
                System.Windows.Forms.MessageBox.Show("AquaTwin project directory (" + folder + ") doesn't exist.");
                return;
            }

            // If both folders are empty, this first branch wins and offers a copy from the project
            // folder to the location.
            if (IOUtl.IsFolderEmpty(path))
            {

                System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show(path +" is empty.  Do you want to copy AquaTwin project files from the following location? \n\n" + folder, "Confirmation", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);

                // The message box offers Yes, No and Cancel, but No and Cancel both abort.
                if (dr != System.Windows.Forms.DialogResult.Yes) return;

                // The whole project folder is copied into the empty location, and the method stops
                // there.
                CyneTra.Core.Utl.IOUtl.CopyFolder(folder, path);
                CyneTra.Application.ServiceModule.ShowMsg("Data has been synchronized.");

                return;
            }
            else if (IOUtl.IsFolderEmpty(folder))
            {

                System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show("AquaTwin project directory "+ folder + " is empty.  Do you want to copy AquaTwin project files from the following location? \n\n" + path, "Confirmation", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);

                if (dr != System.Windows.Forms.DialogResult.Yes) return;

                CyneTra.Core.Utl.IOUtl.CopyFolder(path, folder);
                CyneTra.Application.ServiceModule.ShowMsg("Data has been synchronized.");

                return;
            }

            // A non-empty location counts as a project data location if it holds either an
            // AssetData folder or a Base.run file; either one is enough.
            string sDataFolder = System.IO.Path.Combine(path, "AssetData");
            string sBaseRun = System.IO.Path.Combine(path, "Base.run");

            if (!System.IO.Directory.Exists(sDataFolder) && !System.IO.File.Exists(sBaseRun))
            {
                System.Windows.Forms.MessageBox.Show(path + " seems not a valid AquaTwin data location.");
                return;
            }

            System.Windows.Forms.DialogResult dr2 = System.Windows.Forms.MessageBox.Show("You are about to synchronize AquaTwin project files between the following locations. This action cannot be undone. Are you sure you want to continue?\n\n" +
                            path + "\n" + folder, "Confirmation", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);

            if (dr2 != System.Windows.Forms.DialogResult.Yes) return;

            // Copies the data location into the project folder with "Model.gdb" passed as a third
            // argument. Then, if the project folder has a Model.gdb directory, that directory is
            // copied back into the data location. Files therefore move from location to project,
            // while the Model.gdb directory moves from project to location.
            CyneTra.Core.Utl.IOUtl.CopyFolder(path, folder,"Model.gdb");

            string sModelGDB = System.IO.Path.Combine(folder, "Model.gdb");
            if (System.IO.Directory.Exists(sModelGDB))
            {
                CyneTra.Core.Utl.IOUtl.CopyFolder(sModelGDB, System.IO.Path.Combine(path, "Model.gdb"));
            }

            CyneTra.Application.ServiceModule.ShowMsg("Data has been synchronized.");

        }

        /// <summary>
        /// Copies the project folder into the data location, but only when the location exists and
        /// is empty. The project folder must exist and hold files.
        /// </summary>
        private void btnUpload_Click(object sender, EventArgs e)
        {

            string path = this.txtDataLocation.Text;
            path = path.Trim();
            if (string.IsNullOrEmpty(path)) return;

            if (!System.IO.Directory.Exists(path))
            {
                System.Windows.Forms.MessageBox.Show(path + " doesn't exist.");
                return;
            }

            string folder = ProjectService.GetInstance().GetProjectFolder(false);
            if (string.IsNullOrEmpty(folder)) return;

            if (!System.IO.Directory.Exists(folder))
            {
                System.Windows.Forms.MessageBox.Show("AquaTwin project directory (" + folder + ") doesn't exist.");
                return;
            }

            // An empty project folder has nothing to upload, so it is reported and no copy is
            // offered.
            if (IOUtl.IsFolderEmpty(folder))
            {
                System.Windows.Forms.MessageBox.Show("AquaTwin project directory (" + folder + ") is empty.");
                return;
            }

            if (IOUtl.IsFolderEmpty(path))
            {

                System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show(path + " is empty.  Do you want to upload AquaTwin project files from the following location? \n\n" + folder, "Confirmation", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);

                if (dr != System.Windows.Forms.DialogResult.Yes) return;

                CyneTra.Core.Utl.IOUtl.CopyFolder(folder, path);
                CyneTra.Application.ServiceModule.ShowMsg("Data has been uploaded.");
                return;
            }
        }

        /// <summary>
        /// Brings files from the data location into the project folder, and the location must exist
        /// and be non-empty. An empty project folder is offered a plain copy. Otherwise the
        /// location must look like a project data location, and the same confirmed two-step copy as
        /// btnSync_Click runs.
        /// </summary>
        private void btnDownload_Click(object sender, EventArgs e)
        {
            string path = this.txtDataLocation.Text;
            path = path.Trim();
            if (string.IsNullOrEmpty(path)) return;

            if (!System.IO.Directory.Exists(path))
            {
                System.Windows.Forms.MessageBox.Show(path + " doesn't exist.");
               
                return;
            }

            // Unlike in btnSync_Click, an empty location is an error here, because there is
            // nothing to download.
            if (IOUtl.IsFolderEmpty(path))
            {
                System.Windows.Forms.MessageBox.Show(path + " is empty.");
                return;
            }


            string folder = ProjectService.GetInstance().GetProjectFolder(false);
            if (string.IsNullOrEmpty(folder)) return;

            if (!System.IO.Directory.Exists(folder))
            {
                System.Windows.Forms.MessageBox.Show("AquaTwin project directory (" + folder + ") doesn't exist.");
                return;
            }

            if (IOUtl.IsFolderEmpty(folder))
            {
                System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show("AquaTwin project directory " + folder + " is empty.  Do you want to dowload AquaTwin project files from the following location? \n\n" + path, "Confirmation", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
                if (dr != System.Windows.Forms.DialogResult.Yes) return;

                CyneTra.Core.Utl.IOUtl.CopyFolder(path, folder);
                CyneTra.Application.ServiceModule.ShowMsg("Data has been downloaded.");
                return;
            }

            string sDataFolder = System.IO.Path.Combine(path, "AssetData");
            string sBaseRun = System.IO.Path.Combine(path, "Base.run");

            if (!System.IO.Directory.Exists(sDataFolder) && !System.IO.File.Exists(sBaseRun))
            {
                System.Windows.Forms.MessageBox.Show(path + " seems not a valid AquaTwin data location.");
                return;
            }

            System.Windows.Forms.DialogResult dr2 = System.Windows.Forms.MessageBox.Show("You are about to synchronize AquaTwin project files between the following locations. This action cannot be undone. Are you sure you want to continue?\n\n" +
                            path + "\n" + folder, "Confirmation", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);

            if (dr2 != System.Windows.Forms.DialogResult.Yes) return;

            // Location files go to the project folder with "Model.gdb" as the third argument. Then
            // an existing project Model.gdb directory is copied to the location, as in
            // btnSync_Click.
            CyneTra.Core.Utl.IOUtl.CopyFolder(path, folder, "Model.gdb");

            string sModelGDB = System.IO.Path.Combine(folder, "Model.gdb");
            if (System.IO.Directory.Exists(sModelGDB))
            {
                CyneTra.Core.Utl.IOUtl.CopyFolder(sModelGDB, System.IO.Path.Combine(path, "Model.gdb"));
            }

            CyneTra.Application.ServiceModule.ShowMsg("Data has been synchronized.");

        }

        /// <summary>
        /// Snapshot of one feature layer, taken once during InitAsync. LayerName is read at
        /// construction, so a layer renamed later keeps its old name here and in what SaveData
        /// stores. FeatureClassName is empty when the geodatabase helper could not resolve the
        /// source.
        /// </summary>
        private sealed class AssetLayerOption
        {
            public AssetLayerOption(FeatureLayer layer, string dataSourcePath, string featureClassName, string displayPath)
            {
                Layer = layer;
                LayerName = layer.Name;
                DataSourcePath = dataSourcePath;
                FeatureClassName = featureClassName;
                DisplayPath = displayPath;
            }

            public FeatureLayer Layer { get; }
            public string LayerName { get; }
            public string DataSourcePath { get; }
            public string FeatureClassName { get; }
            public string DisplayPath { get; }
        }

        /// <summary>
        /// One list box entry that wraps a shared AssetLayerOption. The list box shows ToString, so
        /// the display mode is fixed into DisplayText at construction. Switching modes needs new
        /// items, which PopulateAssetLayerLists creates.
        /// </summary>
        private sealed class AssetLayerListItem
        {
            public AssetLayerListItem(AssetLayerOption option, bool showDataSourcePath)
            {
                Option = option;
                // Path mode shows the joined geodatabase and feature class path, or the raw
                // source, instead of the layer name.
                DisplayText = showDataSourcePath ? option.DisplayPath : option.LayerName;
            }

            public AssetLayerOption Option { get; }
            public string DisplayText { get; }

            public override string ToString()
            {
                return DisplayText;
            }
        }
    }
}
