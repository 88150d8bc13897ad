/*
 * Lets the user choose an asset type and a GIS layer or standalone table, map its fields onto
 * three target lists (digital twin fields, asset-layer fields and information-table fields), and
 * run an import. InitAsync builds the controls through InitControl and then loads the stored
 * settings into them with ReadDataAsync. SaveData copies the form back into the shared
 * ImportSettings object, which Import, Save and the options dialog all use. A mapping moves a
 * source field out of a ListBox and onto the second subitem of a ListView row, so each source
 * field sits either in its list or on exactly one row. Combo indexes are used directly as
 * WaterAssetType, SewerAssetType and SpatialRelType values, so the item order must stay in step
 * with those enums. The import runs on a BackgroundWorker through one of three GISTools calls,
 * chosen by asset type and join type.
 */
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// A fixed-size dialog. InitAsync must run before the form is used. The public fields
    /// m_pImportSettings and m_bImport carry the result out of the form.
    /// </summary>
    internal class frmImportManager : Form
    {
        /// <summary>
        /// Holds the current import settings. SaveData writes it and btnOpen may replace it with a
        /// freshly read object.
        /// </summary>
        public ImportSettings m_pImportSettings;

        /// <summary>
        /// Cleared by InitAsync, and set to true by DoWorkImport once an import finishes without an
        /// exception.
        /// </summary>
        public bool m_bImport = false;
        /// <summary>
        /// True only while InitControl runs inside InitAsync. cmbAssetType_SelectedIndexChanged
        /// tests it.
        /// </summary>
        public bool m_bInitControl = false;

        /// <summary>
        /// Chooses between the water and sewer enum sets in every index test. It is set from
        /// AssetRegInfo in InitControl and stays true until then.
        /// </summary>
        private bool m_bIsWater = true;

        /// <summary>
        /// Only creates and lays out the controls. The lists, combos and settings stay empty until
        /// InitAsync runs.
        /// </summary>
        public frmImportManager()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false when no asset registry info is available. The settings are shown on the
        /// form only after the controls are set up.
        /// </summary>
        public async Task<bool> InitAsync(ImportSettings pImportSettings)
        {
            m_pImportSettings = pImportSettings;
            m_bImport = false;

            // While this flag is set, cmbAssetType_SelectedIndexChanged returns at once, so
            // selecting index 0 below does not build the mapping rows before the lists and columns
            // exist.
            m_bInitControl = true;
            // If InitControl fails, the method returns with m_bInitControl still true, so asset
            // type changes do nothing on this form afterwards.
            if (!InitControl()) return false;
            m_bInitControl = false;

            // ReadDataAsync always returns true, so InitAsync returns false only when no
            // AssetRegInfo is available.
            bool bOK = await ReadDataAsync();

            return bOK;
        }

        private bool InitControl()
        {
            // The null check comes before any control is touched, so a failed init leaves the form
            // unchanged.
            AssetRegInfo pARInfo = AssetService.GetInstance().AssetRegInfo;
            if (pARInfo == null) return false;

            // Read once here. Every later enum comparison on the asset type combo depends on this
            // value.
            m_bIsWater = pARInfo.IsWater();

            // Designer-wired CheckedChanged handlers fire here, so this already fills the
            // datasource combo and sets the enabled state of the controls.
            optFeatureLayer.Checked = true;
            optCreateNew.Checked = true;

            // SaveData and ReadDataAsync cast the selected index to and from SpatialRelType, so
            // these items must stay in that enum's order.
            cmbSpatialRel.Items.Clear();
            cmbSpatialRel.Items.Add("Intersect");
            cmbSpatialRel.Items.Add("Within a distance");
            cmbSpatialRel.Items.Add("Completely within");
            cmbSpatialRel.Items.Add("Contains (for Subcatchments only)");
            // Intersect is only the starting choice. ReadDataAsync replaces it with the stored
            // SpatialRelType.
            cmbSpatialRel.SelectedIndex = 0;

            if (m_bIsWater)
            {
                // The combo index is used as the asset type value everywhere else (ReadDataAsync,
                // SaveData, ResetTargetMappingFields), so this loop must add every enum member
                // from Junction (value 0) to Pump in enum order.
                for (WaterAssetType AssetType = WaterAssetType.Junction; AssetType <= WaterAssetType.Pump; AssetType++)
                {
                    cmbAssetType.Items.Add(AssetType.ToString());
                }
                // These captions must follow Pump in the same order as WaterAssetType.Pattern,
                // PatDetail, Curve and CurveDetail, because ResetAdditionalMappingFields compares
                // the combo index with those enum values.
                cmbAssetType.Items.Add("Pattern Header");
                cmbAssetType.Items.Add("Pattern Detail");
                cmbAssetType.Items.Add("Curve Header");
                cmbAssetType.Items.Add("Curve Detail");
            }
            else
            {
                for (SewerAssetType AssetType = SewerAssetType.Manhole; AssetType <= SewerAssetType.Outlet; AssetType++)
                {
                    cmbAssetType.Items.Add(AssetType.ToString());
                }
                // These captions must follow Outlet in the same order as the SewerAssetType
                // members that ResetAdditionalMappingFields switches on: Pattern, PatDetail,
                // Curve, CurveDetail, TSHeader, TSDetail, UHGroup, UH.
                cmbAssetType.Items.Add("Pattern Header");
                cmbAssetType.Items.Add("Pattern Detail");
                cmbAssetType.Items.Add("Curve Header");
                cmbAssetType.Items.Add("Curve Detail");
                cmbAssetType.Items.Add("Timeseries Header");
                cmbAssetType.Items.Add("Timeseries Detail");
                cmbAssetType.Items.Add("UH Group Header");
                cmbAssetType.Items.Add("UH Group Detail");
            }


            if (cmbAssetType.Items.Count > 0)
            {
                // The guard flag is still set, so this selection builds no mapping rows yet.
                // ReadDataAsync selects the stored type later.
                cmbAssetType.SelectedIndex = 0;
            }

            lstTwinMapping.Columns.Clear();
            lstTwinMapping.Columns.Add("Digital Twin Fields");
            lstTwinMapping.Columns.Add("Source GIS Fields");
            // At the designer width of 427 this gives columns of 170 and 213 (integer division),
            // leaving about a tenth free for the border and scrollbar.
            lstTwinMapping.Columns[0].Width = lstTwinMapping.Width * 4 / 10;
            lstTwinMapping.Columns[1].Width = lstTwinMapping.Width * 5 / 10;
            lstTwinMapping.MultiSelect = false;

            lstAssetMapping.Columns.Add("Asset Fields");
            lstAssetMapping.Columns.Add("Source GIS Fields");
            // The widths come from lstTwinMapping, so this list also gets 170 and 213 even though
            // its own width is 419.
            lstAssetMapping.Columns[0].Width = lstTwinMapping.Width * 4 / 10;
            lstAssetMapping.Columns[1].Width = lstTwinMapping.Width * 5 / 10;
            lstAssetMapping.MultiSelect = false;

            lstInfoMapping.Columns.Add("Information Table Fields");
            lstInfoMapping.Columns.Add("Source GIS Fields");
            // Uses this list's own width of 419, giving 167 and 209 after integer division.
            lstInfoMapping.Columns[0].Width = lstInfoMapping.Width * 4 / 10;
            lstInfoMapping.Columns[1].Width = lstInfoMapping.Width * 5 / 10;
            lstInfoMapping.MultiSelect = false;

            return true;
        }


        /// <summary>
        /// The header and detail types have fixed target names instead of model properties. An
        /// index that matches none of the cases leaves all three lists empty.
        /// </summary>
        private void ResetAdditionalMappingFields(int nAssetType)
        {
            // All three mapping lists are emptied because header/detail types use only the twin
            // list.
            lstTwinMapping.Items.Clear();
            lstAssetMapping.Items.Clear();
            lstInfoMapping.Items.Clear();

            if (m_bIsWater)
            {
                switch (nAssetType)
                {
                    case (int)WaterAssetType.Pattern:
                        lstTwinMapping.Items.Add("Description");
                        lstTwinMapping.Items.Add("Tag");
                        lstTwinMapping.Items.Add("Type");
                        break;
                    case (int)WaterAssetType.PatDetail:
                        lstTwinMapping.Items.Add("Multiplier");
                        break;
                    case (int)WaterAssetType.Curve:
                        lstTwinMapping.Items.Add("Description");
                        lstTwinMapping.Items.Add("Tag");
                        lstTwinMapping.Items.Add("Type");
                        break;
                    case (int)WaterAssetType.CurveDetail:
                        lstTwinMapping.Items.Add("X");
                        lstTwinMapping.Items.Add("Y");
                        break;
                }
            }
            else
            {
                switch (nAssetType)
                {
                    case (int)SewerAssetType.Pattern:
                        lstTwinMapping.Items.Add("Description");
                        lstTwinMapping.Items.Add("Type");
                        break;
                    case (int)SewerAssetType.PatDetail:
                        lstTwinMapping.Items.Add("Multiplier");
                        break;
                    case (int)SewerAssetType.Curve:
                        lstTwinMapping.Items.Add("Description");
                        lstTwinMapping.Items.Add("Type");
                        lstTwinMapping.Items.Add("PumpType");
                        break;
                    case (int)SewerAssetType.CurveDetail:
                        lstTwinMapping.Items.Add("X");
                        lstTwinMapping.Items.Add("Y");
                        break;
                    case (int)SewerAssetType.TSHeader:
                        lstTwinMapping.Items.Add("File");
                        lstTwinMapping.Items.Add("UseFile");
                        break;
                    case (int)SewerAssetType.TSDetail:
                        lstTwinMapping.Items.Add("Date");
                        lstTwinMapping.Items.Add("Time");
                        lstTwinMapping.Items.Add("Value");
                        break;
                    case (int)SewerAssetType.UHGroup:
                        lstTwinMapping.Items.Add("Raingage");
                        break;
                    case (int)SewerAssetType.UH:
                        lstTwinMapping.Items.Add("Month");
                        lstTwinMapping.Items.Add("Term");
                        lstTwinMapping.Items.Add("R");
                        lstTwinMapping.Items.Add("T");
                        lstTwinMapping.Items.Add("K");
                        lstTwinMapping.Items.Add("Dmax");
                        lstTwinMapping.Items.Add("Drec");
                        lstTwinMapping.Items.Add("D0");
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the twin rows from the model properties plus fixed extras, then the
        /// information-table rows, then the asset-layer fields. Only that last step awaits, so the
        /// twin and info lists are complete before the method first yields.
        /// </summary>
        private async Task ResetTargetMappingFields()
        {
            int nAssetType = -1;
            nAssetType = cmbAssetType.SelectedIndex;

            // An index of -1 arises while ReadDataAsync clears the selection. It returns without
            // clearing any list, so the old rows stay until the next selection.
            if (nAssetType < 0) return;
            // Indexes past the last asset enum member are the header/detail entries added in
            // InitControl. They have fixed target rows only, and no asset-layer or
            // information-table fields.
            if ((m_bIsWater && nAssetType > (int)WaterAssetType.Pump)
                ||(!m_bIsWater && nAssetType > (int)SewerAssetType.Outlet))
            {
                ResetAdditionalMappingFields(nAssetType);
                return;
            }

            lstTwinMapping.Items.Clear();
            
            //Field infos
            System.Reflection.PropertyInfo[] pPropInfos = ModelWrapper.GetPropertyInfos(m_bIsWater, nAssetType, true);
            if (pPropInfos != null)
            {
                // "Active" is always the first row, except for sewer outlets. It does not come
                // from the property list.
                if (m_bIsWater || nAssetType != (int)SewerAssetType.Outlet) lstTwinMapping.Items.Add("Active");

                foreach (System.Reflection.PropertyInfo prop in pPropInfos)
                {
                    try
                    {
                        // UID and AssetId are not offered as import targets.
                        if (prop.Name == "UID" || prop.Name == "AssetId") continue;
                        // ModelWrapper decides, per asset type, which other properties are hidden
                        // from the target list.
                        if (ModelWrapper.TableFieldExcluded(m_bIsWater, nAssetType, prop.Name)) continue;

                        // A property with a different display name shows as "Name (Caption)". For
                        // example, a property Diameter captioned "Pipe Diameter" appears as
                        // "Diameter (Pipe Diameter)", and GetTargetItem and GetFieldMapping cut at
                        // "(" to get Diameter back.
                        string sCaption = ExtensionMethod.GetFieldDisplayName(prop);
                        if (!string.IsNullOrEmpty(sCaption) && sCaption != prop.Name)
                        {
                            lstTwinMapping.Items.Add($"{prop.Name} ({sCaption })");
                        }
                        else
                        {
                            lstTwinMapping.Items.Add(prop.Name);
                        }

                        // For sewer manholes, RimElv is placed right after Elevation so that the
                        // related elevation fields sit together.
                        if (prop.Name == "Elevation")
                        {
                            if (!m_bIsWater && nAssetType == (int)SewerAssetType.Manhole)
                                lstTwinMapping.Items.Add("RimElv (Rim Elevation)");
                        }
                    }
                    catch { }
                }
            }

            if (!m_bIsWater)
            {
                // Storage rows for the storage curve, the dimensions and the coefficients are
                // fixed captions. They are added after the property rows, not taken from the
                // property list.
                if (nAssetType == (int)SewerAssetType.Storage)
                {
                    lstTwinMapping.Items.Add("Acurve (Storage Curve)");
                    lstTwinMapping.Items.Add("L (Storage Dimension L)");
                    lstTwinMapping.Items.Add("W (Storage Dimension W)");
                    lstTwinMapping.Items.Add("Z (Storage Dimension Z)");
                    lstTwinMapping.Items.Add("A1 (Coefficient)");
                    lstTwinMapping.Items.Add("A2 (Exponent)");
                    lstTwinMapping.Items.Add("A0 (Constant)");
                }

                // Node types and sewer outlets take coordinates. Other types take end-node IDs,
                // except sewer EnergyUsage, which takes neither.
                if (AssetService.GetInstance().AssetRegInfo.IsNode(nAssetType, false) || nAssetType == (int)SewerAssetType.Outlet)
                {
                    lstTwinMapping.Items.Add("X");
                    lstTwinMapping.Items.Add("Y");
                }
                else if (nAssetType != (int)SewerAssetType.EnergyUsage)
                {
                    lstTwinMapping.Items.Add("FromNodeId");
                    lstTwinMapping.Items.Add("ToNodeId");
                }
            }
            else
            {
                // The water branch has no outlet or energy-usage exceptions. Every type is either
                // a node with X and Y or a link with From and To node IDs.
                if (AssetService.GetInstance().AssetRegInfo.IsNode(nAssetType, false))
                {
                    lstTwinMapping.Items.Add("X");
                    lstTwinMapping.Items.Add("Y");
                }
                else
                {
                    lstTwinMapping.Items.Add("FromNodeId");
                    lstTwinMapping.Items.Add("ToNodeId");
                }
            }

            //InfoTable Fields
            lstInfoMapping.Items.Clear();
            // The lookup uses the combo index as the asset type. A null table leaves the info list
            // empty.
            InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable(nAssetType);
            if (pInfoTable != null)
            {
                // A missing TableInfo is created with seed fields and stored on the model's info
                // table, so this call changes shared model state. The argument is true only for
                // sewer manholes.
                if (pInfoTable.TableInfo == null)
                {
                    pInfoTable.TableInfo = new TableInfo();
                    pInfoTable.TableInfo.AddSeadFields(!m_bIsWater && nAssetType == (int)SewerAssetType.Manhole);
                }

                // A TableInfo without a Fields list leaves the info list empty, like a missing
                // table does.
                List<FieldInfo> pFields = pInfoTable.TableInfo.Fields;
                if (pFields != null)
                {
                    foreach (FieldInfo fld in pFields)
                    {
                        try
                        {
                            lstInfoMapping.Items.Add(fld.Name);
                        }
                        catch { }
                    }
                }
            }

            //AssetLayer Fields
            lstAssetMapping.Items.Clear();
            // With no asset layer for the type, the asset list stays empty and the Asset Data tab
            // has nothing to map.
            FeatureLayer pAssetLayer = AssetModule.GetAssetLayer(nAssetType);
            if (pAssetLayer != null)
            {
                string sAssetIDFld = AssetService.GetInstance().AssetRegInfo.LayerMappingInfo(nAssetType).IDField;
                string[] sFields = await LayerWrapper.GetGISFieldArray(pAssetLayer, sAssetIDFld);
                if (sFields != null)
                {
                    foreach (string fld in sFields)
                    {
                        // Active is not an editable field in asset layers.
                        if (fld == "Active") continue; //Active is not an editable field in asset layers
                        try
                        {
                            lstAssetMapping.Items.Add(fld);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Order matters. Setting the radio buttons fires ResetDatasourceCombox, which clears
        /// cmbTable, so the table is selected afterwards. The source field lists must be reloaded
        /// before the ID field is selected and the mappings are restored.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            // With m_bInitControl cleared, this fires cmbAssetType_SelectedIndexChanged, which
            // rebuilds the target rows that ReadMapping fills. The index is cleared first so the
            // event fires also for the type InitControl already selected.
            cmbAssetType.SelectedIndex = -1;
            cmbAssetType.SelectedIndex = m_pImportSettings.AssetType;

            // Setting Checked fires the handlers only when the value changes. If the wanted option
            // is already checked, cmbTable keeps its current items.
            if (m_pImportSettings.DatasourceType == 1)
            {
                optTable.Checked = true; 
            }
            else
            {
                optFeatureLayer.Checked = true;
            }

            txtQuery.Text = m_pImportSettings.Query;
            if (m_pImportSettings.SpatialJoin) optJoinTypeSpatial.Checked = true;
            else optJoinTypeTabular.Checked = true;
            // The stored value is used as a combo index, so it must lie between 0 and 3 or this
            // setter throws ArgumentOutOfRangeException.
            cmbSpatialRel.SelectedIndex = (int)m_pImportSettings.SpatialRelType;
            // Stored as a double and written out with ToString. SaveData reads it back with
            // Str2Dbl.
            txtDistance.Text = m_pImportSettings.SearchDistance.ToString();
            if (m_pImportSettings.UpdateExisting) optUpdateExisting.Checked = true;
            else optCreateNew.Checked = true;
            chkUpdateGeometry.Checked = m_pImportSettings.UpdateGeometry;
            // cmbTable must already be filled by the radio button step above, or the stored name
            // cannot be selected.
            WinControl.SelectComboItem(cmbTable, m_pImportSettings.Table, "");
            // Awaited, so the source lists and the ID combo hold this table's fields before the ID
            // field is selected and the mappings are restored.
            await ResetFieldsCombo();
            WinControl.SelectComboItem(cmbIDField, m_pImportSettings.IDField, "");

            // Each call first returns every mapped field to its list, then moves the stored source
            // fields onto their rows.
            ReadMapping(lstTwinField, lstTwinMapping, m_pImportSettings.TwinMappings);
            ReadMapping(lstAssetField, lstAssetMapping, m_pImportSettings.AssetMappings);
            ReadMapping(lstInfoField, lstInfoMapping, m_pImportSettings.InfoMappings);

            return true;
        }

        /// <summary>
        /// Every check runs before any field is written, so a failed validation leaves
        /// m_pImportSettings unchanged.
        /// </summary>
        private bool SaveData()
        {
            // This reads Text, not a selected item. cmbTable keeps the default DropDown style, so
            // a typed name passes this check too.
            string sTable = cmbTable.Text;
            if (string.IsNullOrEmpty(sTable))
            {
                ServiceModule.ShowMsg("Please select a datasource.", MessageCategory.Warning);
                return false;
            }
            string sIDField = cmbIDField.Text;
            // The ID field is needed only for a tabular join. A spatial join matches on geometry
            // instead.
            if (string.IsNullOrEmpty(sIDField) && optJoinTypeTabular.Checked)
            {
                ServiceModule.ShowMsg("Please select an ID field.", MessageCategory.Warning);
                return false;
            }

            // A spatial join can only update existing assets, so Create New together with a
            // spatial join is rejected here.
            if (optJoinTypeSpatial.Checked && optCreateNew.Checked)
            {
                ServiceModule.ShowMsg("Cannot create new assets through spatial join.", MessageCategory.Warning);
                return false;
            }
            if (optJoinTypeSpatial.Checked && optTable.Checked)
            {
                ServiceModule.ShowMsg("Cannot do spatial join on a GIS table.", MessageCategory.Warning);
                return false;
            }

            // Only two of the three can be supplied because the third is derived from them.
            if (InvalidInvertMappings())
            {
                ServiceModule.ShowMsg("Invalid field mapping. Please only import 2 of the 3 following fields: Elevation, RimElv, DepthMax.", MessageCategory.Warning);
                return false;
            }

            m_pImportSettings.Query = txtQuery.Text;
            // The combo index itself is stored as the asset type, and ReadDataAsync selects it
            // back by the same index.
            m_pImportSettings.AssetType = cmbAssetType.SelectedIndex;
            // 1 means a standalone table and 0 a feature layer, matching the test in
            // ReadDataAsync.
            m_pImportSettings.DatasourceType = optTable.Checked ? 1 : 0;
            m_pImportSettings.SpatialJoin = optJoinTypeSpatial.Checked;
            m_pImportSettings.SpatialRelType = (SpatialRelType)(cmbSpatialRel.SelectedIndex);
            m_pImportSettings.SearchDistance = txtDistance.Text.Str2Dbl(0);
            m_pImportSettings.UpdateExisting = optUpdateExisting.Checked;
            m_pImportSettings.UpdateGeometry = chkUpdateGeometry.Checked;
            m_pImportSettings.Table = cmbTable.Text;
            m_pImportSettings.IDField = cmbIDField.Text;
            // GetFieldMapping returns null for a list with no rows. Header and detail types leave
            // the asset and info lists empty, so those two mappings are saved as null.
            m_pImportSettings.TwinMappings = GetFieldMapping(lstTwinMapping);
            m_pImportSettings.AssetMappings = GetFieldMapping(lstAssetMapping);
            m_pImportSettings.InfoMappings = GetFieldMapping(lstInfoMapping);

            return true;
        }

        /// <summary>
        /// Applies only to sewer manholes. With fewer than three mapped rows, all three fields
        /// cannot be present.
        /// </summary>
        private bool InvalidInvertMappings()
        {
            // Reads the registry again instead of m_bIsWater. Both reflect the same IsWater test.
            AssetRegInfo pARInfo = AssetService.GetInstance().AssetRegInfo;
            if (pARInfo.IsWater()) return false;

            if (cmbAssetType.SelectedIndex != (int)SewerAssetType.Manhole) return false;

            // The keys are the captions cut at "(", so the "RimElv (Rim Elevation)" row counts as
            // RimElv. For example, Elevation and RimElv mapped give 2 entries and the method
            // returns false, while all three mapped return true.
            Dictionary<string, string> dict = GetFieldMapping(lstTwinMapping);
            if (dict == null || dict.Count < 3) return false;

            if (dict.ContainsKey("Elevation") && dict.ContainsKey("DepthMax") && dict.ContainsKey("RimElv")) return true;

            return false;
        }

        /// <summary>
        /// Both radio handlers call this, and a switch unchecks one button and checks the other, so
        /// it runs twice for each switch.
        /// </summary>
        private void ResetDatasourceCombox()
        {
            string[] sTables = null;
            if (optFeatureLayer.Checked)
                sTables = LayerWrapper.GetLayerList().ToArray();
            else
                sTables = LayerWrapper.GetTableList().ToArray();

            cmbTable.Items.Clear();
            // Clearing Text drops the chosen datasource, but the source field lists are left as
            // they are.
            cmbTable.Text = "";

            if (sTables == null) return;

            List<string> sAssetLayerList = null;
            if (m_bIsWater)
                sAssetLayerList = AssetService.GetInstance().AssetRegInfo.WaterMappingInfo.Where(x => x != null).Select(x => x.LayerName).ToList();
            else
                sAssetLayerList = AssetService.GetInstance().AssetRegInfo.SewerMappingInfo.Where(x => x != null).Select(x => x.LayerName).ToList();

            foreach (string sTable in sTables)
            {
                if (optFeatureLayer.Checked && sAssetLayerList != null)
                {
                    // Compared ignoring case, so asset layers cannot be chosen as an import source
                    // whatever their capitalisation. Standalone tables are not filtered.
                    if (sAssetLayerList.Any(p => p.ToUpper() == sTable.ToUpper()))
                    {
                        continue; //Asset layer should not be included here.
                    }
                }
                cmbTable.Items.Add(sTable);
            }
        }

        private async Task ResetFieldsCombo()
        {
            string sLayer = cmbTable.Text;
            // An empty datasource name returns before anything is cleared, so the field lists and
            // the ID combo keep their previous contents.
            if (string.IsNullOrEmpty(sLayer)) return;

            string[] sFields = null;
            if (optFeatureLayer.Checked)
            {
                // The search also looks inside group layers. When several layers share the name,
                // the first feature layer wins.
                FeatureLayer layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                if (layer != null)
                    sFields = await LayerWrapper.GetGISFieldArray(layer);
            }
            else
            {
                // Standalone tables are looked up by name, and the first match is used.
                StandaloneTable tabale = MapView.Active.Map.FindStandaloneTables(sLayer).FirstOrDefault();
                if (tabale != null)
                    sFields = await LayerWrapper.GetGISFieldArray(tabale);
            }

            // The lists are cleared even when no layer or table is found, so fields from the
            // previous source never remain.
            lstTwinField.Items.Clear();
            lstAssetField.Items.Clear();
            lstInfoField.Items.Clear();

            // cmbIDField is a DropDownList, so the ID field can only be one of the fields added
            // below.
            cmbIDField.Items.Clear();
            if (sFields == null) return;

            // Each source field goes into all three lists, so one GIS field can be mapped on every
            // tab independently.
            foreach (string field in sFields)
            {
                lstTwinField.Items.Add(field);
                lstAssetField.Items.Add(field);
                lstInfoField.Items.Add(field);

                cmbIDField.Items.Add(field);
            }
        }

        /// <summary>
        /// The same boundary test as in ResetTargetMappingFields and DoWorkImport. It is true for
        /// the Pattern, Curve, Timeseries and UH entries added after the last asset type.
        /// </summary>
        private bool AdditionalAssetType()
        {
            if (m_bIsWater)
            {
                return cmbAssetType.SelectedIndex > (int)WaterAssetType.Pump;
            }
            else
            {
                return cmbAssetType.SelectedIndex > (int)SewerAssetType.Outlet;
            }
        }

        private void ResetControlStatus()
        {
            // Creating assets needs a tabular join, and, except for the header/detail types, a
            // feature layer as source. When creation is not allowed, Update Existing is forced on.
            optCreateNew.Enabled = (optFeatureLayer.Checked || AdditionalAssetType()) && optJoinTypeTabular.Checked;
            // Checking Update Existing fires its handler, which calls this method again. The
            // second pass finds the same state and changes nothing more.
            if (!optCreateNew.Enabled) optUpdateExisting.Checked = true; 
            // Updating geometry needs source features, an existing asset and a key match, so it is
            // enabled only for a feature layer, Update Existing and a tabular join.
            chkUpdateGeometry.Enabled = optFeatureLayer.Checked && optUpdateExisting.Checked && optJoinTypeTabular.Checked;

            // The ID field is needed only for a tabular join, which matches the check in SaveData.
            lblIDField.Enabled = optJoinTypeTabular.Checked;
            cmbIDField.Enabled = optJoinTypeTabular.Checked;

            // The relation type and the search distance matter only for a spatial join.
            groupSpatialRel.Enabled = optJoinTypeSpatial.Checked;
        }

        private void optFeatureLayer_CheckedChanged(object sender, EventArgs e)
        {
            // Refills the datasource list for the new source kind before the enabled states are
            // recalculated.
            ResetDatasourceCombox();
            ResetControlStatus();
        }

        private void optTable_CheckedChanged(object sender, EventArgs e)
        {
            ResetDatasourceCombox();
            ResetControlStatus();
        }

        private void optUpdateExisting_CheckedChanged(object sender, EventArgs e)
        {
            ResetControlStatus();
        }

        private void optCreateNew_CheckedChanged(object sender, EventArgs e)
        {
            ResetControlStatus();
        }

        private void optJoinTypeTabular_CheckedChanged(object sender, EventArgs e)
        {
            ResetControlStatus();
        }

        private void optJoinTypeSpatial_CheckedChanged(object sender, EventArgs e)
        {
            ResetControlStatus();
        }

        /// <summary>
        /// Swaps fields. The selected source field moves onto the selected row, and any field
        /// already on that row goes back to the source list. For example, a row holding DIAM that
        /// is given PIPE_D takes PIPE_D out of the list and puts DIAM back.
        /// </summary>
        private void AddMapping(ListBox lstSource, ListView lstTarget)
        {
            // Needs a selected source field and a selected row. MultiSelect is off on every
            // mapping list, so SelectedItems[0] is the only selected row.
            if (lstSource.SelectedItem == null) return;
            if (lstTarget.SelectedItems == null || lstTarget.SelectedItems.Count < 1) return;

            string sSourceField = lstSource.SelectedItem.ToString();
            if (string.IsNullOrEmpty(sSourceField)) return;

            string sTargetField = "";
            if (lstTarget.SelectedItems[0].SubItems.Count > 1) sTargetField = lstTarget.SelectedItems[0].SubItems[1].Text;
            // Re-adding the field the row already holds would remove it from the list without
            // putting it back, so that case does nothing.
            if (sSourceField == sTargetField) return;

            // Removing the source field from its list keeps each field on at most one row.
            lstSource.Items.Remove(lstSource.SelectedItem);

            if (!string.IsNullOrEmpty(sTargetField)) lstSource.Items.Add(sTargetField);

            // A row that has never been mapped has no second subitem yet, so one is appended.
            if (lstTarget.SelectedItems[0].SubItems.Count > 1) lstTarget.SelectedItems[0].SubItems[1].Text = sSourceField;
            else lstTarget.SelectedItems[0].SubItems.Add(sSourceField);
        }

        private void btnTwinAdd_Click(object sender, EventArgs e)
        {
            AddMapping(lstTwinField, lstTwinMapping);
        }

        private void btnAssetAdd_Click(object sender, EventArgs e)
        {
            AddMapping(lstAssetField, lstAssetMapping);
        }

        private void btnInfoAdd_Click(object sender, EventArgs e)
        {
            AddMapping(lstInfoField, lstInfoMapping);
        }

        /// <summary>
        /// Returns the row's mapped field to the end of the source list and leaves the row
        /// unmapped.
        /// </summary>
        private void RemoveMapping(ListBox lstSource, ListView lstTarget)
        {
            // Only a row that holds a mapped field can give it back to the source list.
            if (lstTarget.SelectedItems == null || lstTarget.SelectedItems.Count < 1) return;
            if (lstTarget.SelectedItems[0].SubItems.Count < 2) return;
            string sSourceField = lstTarget.SelectedItems[0].SubItems[1].Text;
            if (string.IsNullOrEmpty(sSourceField)) return;

            lstSource.Items.Add(sSourceField);
            // After this, the row has only its target caption, the same as a row that was never
            // mapped.
            lstTarget.SelectedItems[0].SubItems.RemoveAt(1);
        }

        private void btnTwinRemove_Click(object sender, EventArgs e)
        {
            RemoveMapping(lstTwinField, lstTwinMapping);
        }

        private void btnAssetRemove_Click(object sender, EventArgs e)
        {
            RemoveMapping(lstAssetField, lstAssetMapping);
        }

        private void btnInfoRemove_Click(object sender, EventArgs e)
        {
            RemoveMapping(lstInfoField, lstInfoMapping);
        }

        /// <summary>
        /// Starts from a clean state and then maps each source field to the row whose name matches
        /// it, ignoring case. For example, a source field "elevation" lands on the "Elevation" row,
        /// or on "Elevation (caption)".
        /// </summary>
        private void AutoMapping(ListBox lstSource, ListView lstTarget)
        {
            ClearMapping(lstSource, lstTarget);

            if (lstSource.Items == null || lstSource.Items.Count < 1) return;

            int nC = lstSource.Items.Count;
            // Walks backwards because RemoveAt(i) shifts every later index down by one.
            for (int i = nC - 1; i >= 0; i--)
            {
                object item = lstSource.Items[i];
                if (item == null) continue;
                string sField = item.ToString();
                if (string.IsNullOrEmpty(sField)) continue;

                // Rows are matched on the name before "(", so the caption part never has to match.
                ListViewItem listItem = GetTargetItem(lstTarget, sField);
                if (listItem == null) continue;

                lstSource.Items.RemoveAt(i);
                listItem.SubItems.Add(sField);
            }
        }

        /// <summary>
        /// Restores saved mappings by searching each source field among the dictionary values. For
        /// example, the mapping {"Elevation": "ELEV"} finds ELEV in the list, takes its key
        /// Elevation, and puts ELEV on the Elevation row.
        /// </summary>
        private void ReadMapping(ListBox lstSource, ListView lstTarget, Dictionary<string, string> pMappings)
        {
            ClearMapping(lstSource, lstTarget);

            // Null or empty mappings still leave the lists cleared by the call above.
            if (pMappings == null || pMappings.Count < 1) return;
            if (lstSource.Items == null || lstSource.Items.Count < 1) return;

            int nC = lstSource.Items.Count;
            // Walks backwards because RemoveAt(i) shifts every later index down by one.
            for (int i = nC - 1; i >= 0; i--)
            {
                object item = lstSource.Items[i];
                if (item == null) continue;
                string sSourceField = item.ToString();
                if (string.IsNullOrEmpty(sSourceField)) continue;

                // Mappings are looked up by source field. If several targets share one source
                // field, only the first key found gets it back, because each source field can sit
                // on one row only.
                if (!pMappings.ContainsValue(sSourceField)) continue;

                string sTargetField = pMappings.FirstOrDefault(p => p.Value == sSourceField).Key;
                ListViewItem listItem = GetTargetItem(lstTarget, sTargetField);
                // A stored target that no longer has a row keeps its source field in the list.
                if (listItem == null) continue;

                lstSource.Items.RemoveAt(i);
                listItem.SubItems.Add(sSourceField);
            }
        }

        /// <summary>
        /// Returns the first row whose name matches, or null. Rows with an empty caption are
        /// skipped.
        /// </summary>
        private ListViewItem GetTargetItem(ListView lstTarget, string sField)
        {
            foreach (ListViewItem item in lstTarget.Items)
            {
                string sTargetField = item.SubItems[0].Text;
                if (string.IsNullOrEmpty(sTargetField)) continue;

                // Matches on the caption before "(" and ignores case, so a source field named like
                // the property maps even when the row shows a display name.
                sTargetField = StringHandling.GetFirstToken(sTargetField, "(");

                if (sTargetField.ToUpper() == sField.ToUpper()) return item;
            }

            return null;
        }

        private void btnTwinAutoMap_Click(object sender, EventArgs e)
        {
            AutoMapping(lstTwinField, lstTwinMapping);
        }

        private void btnAssetAutoMap_Click(object sender, EventArgs e)
        {
            AutoMapping(lstAssetField, lstAssetMapping);
        }

        private void btnInfoAutoMap_Click(object sender, EventArgs e)
        {
            AutoMapping(lstInfoField, lstInfoMapping);
        }

        /// <summary>
        /// Works on every row, whatever is selected, and is the first step of both AutoMapping and
        /// ReadMapping.
        /// </summary>
        private void ClearMapping(ListBox lstSource, ListView lstTarget)
        {
            // Moves every mapped field back to the source list so that no field is lost from it.
            if (lstTarget.Items == null || lstTarget.Items.Count < 1) return;
                       
            foreach (ListViewItem item in lstTarget.Items)
            {
                if (item.SubItems.Count < 2) continue;
                string sGIS = item.SubItems[1].Text;
                if (string.IsNullOrEmpty(sGIS)) continue;

                // The subitem is removed before the field goes back to the list, so the row no
                // longer shows it.
                item.SubItems.RemoveAt(1);
                lstSource.Items.Add(sGIS);
            }
        }

        private void btnTwinClear_Click(object sender, EventArgs e)
        {
            ClearMapping(lstTwinField, lstTwinMapping);
        }

        private void btnAssetClear_Click(object sender, EventArgs e)
        {
            ClearMapping(lstAssetField, lstAssetMapping);
        }

        private void btnInfoClear_Click(object sender, EventArgs e)
        {
            ClearMapping(lstInfoField, lstInfoMapping);
        }

        private string GetTwinIDFld(ListView lstInspection)
        {
            // An empty list gives "" just as a missing or unmapped row does.
            if (lstInspection.Items == null || lstInspection.Items.Count < 1) return "";

            foreach (ListViewItem item in lstInspection.Items)
            {
                // Matches "InspectionID" exactly and is case-sensitive, unlike GetTargetItem.
                // Returns "" when the row is missing or unmapped.
                if (item.Text == "InspectionID")
                {
                    if (item.SubItems.Count < 2) return "";

                    return item.SubItems[1].Text;
                }
            }

            return "";
        }

        private string GetConditionIDFld(ListView lstCondition)
        {
            // An empty list gives "" just as a missing or unmapped row does.
            if (lstCondition.Items == null || lstCondition.Items.Count < 1) return "";

            foreach (ListViewItem item in lstCondition.Items)
            {
                // Matches "ConditionID" exactly and is case-sensitive. Returns "" when the row is
                // missing or unmapped.
                if (item.Text == "ConditionID")
                {
                    if (item.SubItems.Count < 2) return "";

                    return item.SubItems[1].Text;
                }
            }

            return "";
        }

        /// <summary>
        /// Returns null when the list has no rows, and an empty dictionary when rows exist but none
        /// is mapped. Callers must check both cases.
        /// </summary>
        private Dictionary<string, string> GetFieldMapping(ListView lstMapping)
        {
            if (lstMapping.Items == null || lstMapping.Items.Count < 1) return null;

            Dictionary<string, string> dict = new Dictionary<string, string>();

            foreach (ListViewItem item in lstMapping.Items)
            {
                // item.Text is the row's first column, the target caption.
                string sTargetFld = item.Text;
                if (string.IsNullOrEmpty(sTargetFld)) continue;
                // The key is the caption before "(" as GetFirstToken returns it, so captions like
                // "RimElv (Rim Elevation)" are stored under their field name.
                sTargetFld = StringHandling.GetFirstToken(sTargetFld, "(");

                if (item.SubItems.Count < 2) continue;
                string sSourceFld = item.SubItems[1].Text;
                if (string.IsNullOrEmpty(sSourceFld)) continue;

                // Target names must be unique after the cut at "(". A repeated name makes
                // Dictionary.Add throw ArgumentException.
                dict.Add(sTargetFld, sSourceFld);
            }

            return dict;
        }

        /// <summary>
        /// The progress form is shown modeless, so this handler returns while the import is still
        /// running.
        /// </summary>
        private async void btnImport_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;
            // Create New skips this check. An update with nothing mapped and no geometry update
            // would change nothing.
            if (m_pImportSettings.UpdateExisting)
            {
                // For example, an update whose three mappings are all null or empty, with geometry
                // update off, shows the warning and starts no import.
                if ((m_pImportSettings.TwinMappings == null || m_pImportSettings.TwinMappings.Count < 1)
                    && (m_pImportSettings.AssetMappings == null || m_pImportSettings.AssetMappings.Count < 1)
                    && (m_pImportSettings.InfoMappings == null || m_pImportSettings.InfoMappings.Count < 1)
                    && !m_pImportSettings.UpdateGeometry)
                {
                    ServiceModule.ShowMsg("Digital Twin field mapping is empty.", MessageCategory.Warning);
                    return;
                }
            }

            // The status info is given to the progress form, to ModelService and, through the
            // form's instance, to the import call.
            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Import Status");
            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            // The DoWork handler is attached before Init, and the status info is registered on
            // ModelService before the form is shown. DoWorkImport clears it when it finishes.
            frm.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkImport);
            // If the progress form cannot be initialised, the import does not start and no status
            // info is registered.
            if (!frm.Init(pProgressInfo, true)) return;
            ModelService.GetInstance().ProgressStatusInfo = pProgressInfo;
            frm.Show();
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. It contains no await, so it runs to completion
        /// there.
        /// </summary>
        private async void DoWorkImport(object sender, DoWorkEventArgs e)
        {
            // The worker and its event args are stored on the same status info object that is
            // passed to the import call below.
            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != null)
            {

                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = worker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;

                string sMessage = $"Importing GIS data ...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMessage;
            }

            try
            {
                // Header and detail types always take the first branch, even when SpatialJoin is
                // set. The join type chooses between the other two branches only for the regular
                // asset types.
                if ((m_bIsWater && m_pImportSettings.AssetType > (int)WaterAssetType.Pump)
                    || (!m_bIsWater && m_pImportSettings.AssetType > (int)SewerAssetType.Outlet))
                {
                    Task<bool> pResult = GISTools.ImportAdditionalGISDataAsync(m_pImportSettings, frmCreateProgressStatus.GetInstance().StatusInfo);
                    // Waits in 100 ms slices and pumps messages between them instead of blocking
                    // in a single call.
                    while (!pResult.Wait(100))
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                    // The model tree is updated through the WPF dispatcher because this code runs
                    // off the UI thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        DocWinData.Instance.UpdateModelTree();
                        Logger.AddLog(LogArea.Attribute, LogAction.Edit, "Attributes", m_pImportSettings.Table, $"Import GIS data.");
                    });
                }
                else if (m_pImportSettings.SpatialJoin)
                {
                    Task<bool> pResult = GISTools.ImportSpatialGISDataAsync(m_pImportSettings, frmCreateProgressStatus.GetInstance().StatusInfo);
                    while (!pResult.Wait(100))
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                    // RedrawAsync is not awaited, so the log entry below is written while the
                    // redraw may still be running.
                    MapView.Active.RedrawAsync(true);
                    Logger.AddLog(LogArea.Attribute, LogAction.Edit, "Attributes", m_pImportSettings.Table, $"Import GIS data through spatial join.");
                }
                else
                {
                    Task<bool> pResult = GISTools.ImportGISDataAsync(m_pImportSettings, frmCreateProgressStatus.GetInstance().StatusInfo);
                    while (!pResult.Wait(100))
                    {
                        System.Windows.Forms.Application.DoEvents();
                    }
                    // The redraw is not awaited here either, and the scenario data is saved right
                    // after it is started.
                    MapView.Active.RedrawAsync(true);
                    // Only the tabular path saves the active scenario data. The other two paths do
                    // not.
                    AssetService.GetInstance().SaveActiveScenarioData();
                    Logger.AddLog(LogArea.Attribute, LogAction.Edit, "Attributes", m_pImportSettings.Table, $"Import GIS data through tabular mapping.");
                }

                // Set whenever no exception escapes, whatever bool the import task returned.
                m_bImport = true;
            }
            catch (Exception ex)
            {
                // The message shown is the exception's own text, and m_bImport reports the
                // failure.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
                m_bImport = false;
            }

            // Runs after both success and a caught failure, so the progress info is always
            // released.
            ModelService.GetInstance().ProgressStatusInfo = null;
        }

        private void cmbTable_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Mapped fields go back to the source lists before ResetFieldsCombo reloads them.
            // ResetFieldsCombo is not awaited, so this handler returns before the new fields
            // arrive.
            ClearMapping(lstTwinField, lstTwinMapping);
            ClearMapping(lstAssetField, lstAssetMapping);
            ClearMapping(lstInfoField, lstInfoMapping);
            ResetFieldsCombo();
        }

        private async void cmbAssetType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returns at once during InitControl, before any rows exist.
            if (m_bInitControl) return;

            await ResetTargetMappingFields();
            // Runs after the rows are rebuilt because AdditionalAssetType now gives a new answer
            // for whether Create New is allowed.
            ResetControlStatus();
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            // Shown modally with this form as owner. Whatever it changes on the settings object
            // stays there, and a later SaveData overwrites only the fields SaveData sets.
            frmImportOptions frm = new frmImportOptions();
            // The options dialog receives this same settings object.
            if (!frm.Init(m_pImportSettings)) return;
            frm.ShowDialog(this);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // SaveData validates the form and copies it into the settings, so the file always
            // matches the current form. If validation fails, no file is written.
            if (!SaveData()) return;

            if (m_pImportSettings == null) return;
            SaveFileDialog dlg = new SaveFileDialog();
            // FilterIndex counts from 1, so the DAT filter is the one selected first.
            dlg.Filter = "DAT files (*.dat)|*.dat|All files (*.*)|*.*";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                string sFile = dlg.FileName;
                // Written as indented JSON even though the dialog offers .dat; btnOpen reads the
                // same format back.
                var json = JsonConvert.SerializeObject(m_pImportSettings, Formatting.Indented);
                // WriteAllText replaces any existing file with this JSON.
                System.IO.File.WriteAllText(sFile, json);
            }
        }

        private void btnOpen_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "DAT files (*.dat)|*.dat|All files (*.*)|*.*";
            dlg.FilterIndex = 1;
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    string sFile = dlg.FileName;
                    using (System.IO.StreamReader file = new System.IO.StreamReader(sFile))
                    {
                        // The whole file is read as one string before it is parsed.
                        string sJson = file.ReadToEnd();
                        // A missing file, an unreadable file or invalid JSON throws and ends in
                        // the catch below. m_pImportSettings keeps its old value in that case.
                        ImportSettings pSettings = JsonConvert.DeserializeObject<ImportSettings>(sJson);

                        if (pSettings != null)
                        {
                            // Replaces the reference. The object passed to InitAsync is not
                            // updated, so callers must read m_pImportSettings.
                            m_pImportSettings = pSettings;

                            //Read form
                            ReadDataAsync();
                        }
                    }
                }
                catch (Exception)
                {
                    ServiceModule.ShowMsg("Could not read import settings data.", MessageCategory.Warning);
                }
            }
        }

        private void frmImportManager_KeyDown(object sender, KeyEventArgs e)
        {
            // This handler sees F1 even when a child control has focus, because KeyPreview is set
            // in InitializeComponent.
            if(e.KeyCode == Keys.F1)
            {
                // Water and sewer registries open different help topics. Without a registry, F1
                // does nothing.
                AssetRegInfo pARInfo = AssetService.GetInstance().AssetRegInfo;
                if (pARInfo == null) return;
                if (pARInfo.IsWater())
                    AssetModule.ShowHelp(this, 61);
                else
                    AssetModule.ShowHelp(this, 74);
            }
        }

        /// <summary>
        /// These are the controls created in InitializeComponent. The handlers above refer to them
        /// by these names.
        /// </summary>
        private TabControl tab;
        private TabPage tabTwin;
        private TabPage tabAsset;
        private ListView lstTwinMapping;
        private Label label3;
        private Label label2;
        private ListBox lstTwinField;
        private Button btnImport;
        private Button btnTwinClear;
        private Button btnTwinAutoMap;
        private Button btnTwinRemove;
        private Button btnTwinAdd;
        private Button btnAssetClear;
        private Button btnAssetAutoMap;
        private Button btnAssetRemove;
        private Button btnAssetAdd;
        private ListView lstAssetMapping;
        private Label label4;
        private Label label5;
        private ListBox lstAssetField;
        private Label label7;
        private RadioButton optFeatureLayer;
        private RadioButton optTable;
        private Label label8;
        private Label lblIDField;
        private ComboBox cmbIDField;
        private Label label1;
        private ComboBox cmbTable;
        private ComboBox cmbAssetType;
        private GroupBox groupBox1;
        private RadioButton optUpdateExisting;
        private RadioButton optCreateNew;
        private Button btnOptions;
        private Button btnSave;
        private Button btnOpen;
        private CheckBox chkUpdateGeometry;
        private TabPage tabJoin;
        private GroupBox groupSpatialRel;
        private RadioButton optJoinTypeSpatial;
        private RadioButton optJoinTypeTabular;
        private ComboBox cmbSpatialRel;
        private Label label6;
        private Label label12;
        private TextBox txtDistance;
        private Label label11;
        private Label label10;
        private TextBox txtQuery;
        private Label label9;
        private TabPage tabInfo;
        private Button btnInfoClear;
        private Button btnInfoAutoMap;
        private Button btnInfoRemove;
        private Button btnInfoAdd;
        private ListView lstInfoMapping;
        private Label label13;
        private Label label14;
        private ListBox lstInfoField;

        /// <summary>
        /// InitializeComponent never assigns this, so it stays null and Dispose only calls the base
        /// method.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and adds the tab pages in the order Join Type, Digital Twin Data,
        /// Asset Data and Information Table. It also wires the CheckedChanged, Click,
        /// SelectedIndexChanged and KeyDown handlers, which is why InitControl's Checked
        /// assignments already run the handlers. KeyPreview is set so the form sees F1 first, and
        /// cmbTable keeps the default editable style while cmbAssetType, cmbIDField and
        /// cmbSpatialRel are drop-down lists.
        /// </summary>
        private void InitializeComponent()
        {
            tab = new TabControl();
            tabJoin = new TabPage();
            groupSpatialRel = new GroupBox();
            label12 = new Label();
            txtDistance = new TextBox();
            label11 = new Label();
            label10 = new Label();
            label6 = new Label();
            cmbSpatialRel = new ComboBox();
            optJoinTypeSpatial = new RadioButton();
            optJoinTypeTabular = new RadioButton();
            cmbIDField = new ComboBox();
            lblIDField = new Label();
            tabTwin = new TabPage();
            btnTwinClear = new Button();
            btnTwinAutoMap = new Button();
            btnTwinRemove = new Button();
            btnTwinAdd = new Button();
            lstTwinMapping = new ListView();
            label3 = new Label();
            label2 = new Label();
            lstTwinField = new ListBox();
            tabAsset = new TabPage();
            btnAssetClear = new Button();
            btnAssetAutoMap = new Button();
            btnAssetRemove = new Button();
            btnAssetAdd = new Button();
            lstAssetMapping = new ListView();
            label4 = new Label();
            label5 = new Label();
            lstAssetField = new ListBox();
            tabInfo = new TabPage();
            btnInfoClear = new Button();
            btnInfoAutoMap = new Button();
            btnInfoRemove = new Button();
            btnInfoAdd = new Button();
            lstInfoMapping = new ListView();
            label13 = new Label();
            label14 = new Label();
            lstInfoField = new ListBox();
            btnImport = new Button();
            label7 = new Label();
            optFeatureLayer = new RadioButton();
            optTable = new RadioButton();
            label8 = new Label();
            label1 = new Label();
            cmbTable = new ComboBox();
            cmbAssetType = new ComboBox();
            groupBox1 = new GroupBox();
            chkUpdateGeometry = new CheckBox();
            optUpdateExisting = new RadioButton();
            optCreateNew = new RadioButton();
            btnOptions = new Button();
            btnSave = new Button();
            btnOpen = new Button();
            txtQuery = new TextBox();
            label9 = new Label();
            tab.SuspendLayout();
            tabJoin.SuspendLayout();
            groupSpatialRel.SuspendLayout();
            tabTwin.SuspendLayout();
            tabAsset.SuspendLayout();
            tabInfo.SuspendLayout();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // tab
            // 
            tab.Controls.Add(tabJoin);
            tab.Controls.Add(tabTwin);
            tab.Controls.Add(tabAsset);
            tab.Controls.Add(tabInfo);
            tab.Location = new System.Drawing.Point(14, 166);
            tab.Name = "tab";
            tab.SelectedIndex = 0;
            tab.Size = new System.Drawing.Size(703, 304);
            tab.TabIndex = 1;
            // 
            // tabJoin
            // 
            tabJoin.Controls.Add(groupSpatialRel);
            tabJoin.Controls.Add(optJoinTypeSpatial);
            tabJoin.Controls.Add(optJoinTypeTabular);
            tabJoin.Controls.Add(cmbIDField);
            tabJoin.Controls.Add(lblIDField);
            tabJoin.Location = new System.Drawing.Point(4, 29);
            tabJoin.Name = "tabJoin";
            tabJoin.Padding = new Padding(3);
            tabJoin.Size = new System.Drawing.Size(695, 271);
            tabJoin.TabIndex = 2;
            tabJoin.Text = "Join Type";
            tabJoin.UseVisualStyleBackColor = true;
            // 
            // groupSpatialRel
            // 
            groupSpatialRel.Controls.Add(label12);
            groupSpatialRel.Controls.Add(txtDistance);
            groupSpatialRel.Controls.Add(label11);
            groupSpatialRel.Controls.Add(label10);
            groupSpatialRel.Controls.Add(label6);
            groupSpatialRel.Controls.Add(cmbSpatialRel);
            groupSpatialRel.Location = new System.Drawing.Point(132, 111);
            groupSpatialRel.Name = "groupSpatialRel";
            groupSpatialRel.Size = new System.Drawing.Size(552, 141);
            groupSpatialRel.TabIndex = 2;
            groupSpatialRel.TabStop = false;
            groupSpatialRel.Text = "Spatial Relationship";
            // 
            // label12
            // 
            label12.AutoSize = true;
            label12.Location = new System.Drawing.Point(268, 83);
            label12.Name = "label12";
            label12.Size = new System.Drawing.Size(84, 20);
            label12.TabIndex = 25;
            label12.Text = "(map units)";
            // 
            // txtDistance
            // 
            txtDistance.Location = new System.Drawing.Point(137, 80);
            txtDistance.Name = "txtDistance";
            txtDistance.Size = new System.Drawing.Size(125, 27);
            txtDistance.TabIndex = 24;
            // 
            // label11
            // 
            label11.AutoSize = true;
            label11.Location = new System.Drawing.Point(398, 38);
            label11.Name = "label11";
            label11.Size = new System.Drawing.Size(145, 20);
            label11.TabIndex = 23;
            label11.Text = "external GIS features";
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new System.Drawing.Point(11, 83);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(115, 20);
            label10.TabIndex = 22;
            label10.Text = "Search distance:";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(11, 38);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(117, 20);
            label6.TabIndex = 1;
            label6.Text = "AquaTwin assets";
            // 
            // cmbSpatialRel
            // 
            cmbSpatialRel.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbSpatialRel.FormattingEnabled = true;
            cmbSpatialRel.Location = new System.Drawing.Point(137, 35);
            cmbSpatialRel.Name = "cmbSpatialRel";
            cmbSpatialRel.Size = new System.Drawing.Size(257, 28);
            cmbSpatialRel.TabIndex = 0;
            // 
            // optJoinTypeSpatial
            // 
            optJoinTypeSpatial.AutoSize = true;
            optJoinTypeSpatial.Location = new System.Drawing.Point(12, 111);
            optJoinTypeSpatial.Name = "optJoinTypeSpatial";
            optJoinTypeSpatial.Size = new System.Drawing.Size(106, 24);
            optJoinTypeSpatial.TabIndex = 1;
            optJoinTypeSpatial.TabStop = true;
            optJoinTypeSpatial.Text = "Spatial Join";
            optJoinTypeSpatial.UseVisualStyleBackColor = true;
            optJoinTypeSpatial.CheckedChanged += new EventHandler(optJoinTypeSpatial_CheckedChanged);
            // 
            // optJoinTypeTabular
            // 
            optJoinTypeTabular.AutoSize = true;
            optJoinTypeTabular.Location = new System.Drawing.Point(12, 17);
            optJoinTypeTabular.Name = "optJoinTypeTabular";
            optJoinTypeTabular.Size = new System.Drawing.Size(108, 24);
            optJoinTypeTabular.TabIndex = 0;
            optJoinTypeTabular.TabStop = true;
            optJoinTypeTabular.Text = "Tabular Join";
            optJoinTypeTabular.UseVisualStyleBackColor = true;
            optJoinTypeTabular.CheckedChanged += new EventHandler(optJoinTypeTabular_CheckedChanged);
            // 
            // cmbIDField
            // 
            cmbIDField.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbIDField.FormattingEnabled = true;
            cmbIDField.Location = new System.Drawing.Point(278, 16);
            cmbIDField.Margin = new Padding(3, 4, 3, 4);
            cmbIDField.Name = "cmbIDField";
            cmbIDField.Size = new System.Drawing.Size(261, 28);
            cmbIDField.TabIndex = 22;
            // 
            // lblIDField
            // 
            lblIDField.AutoSize = true;
            lblIDField.Location = new System.Drawing.Point(132, 19);
            lblIDField.Name = "lblIDField";
            lblIDField.Size = new System.Drawing.Size(61, 20);
            lblIDField.TabIndex = 21;
            lblIDField.Text = "ID field:";
            // 
            // tabTwin
            // 
            tabTwin.Controls.Add(btnTwinClear);
            tabTwin.Controls.Add(btnTwinAutoMap);
            tabTwin.Controls.Add(btnTwinRemove);
            tabTwin.Controls.Add(btnTwinAdd);
            tabTwin.Controls.Add(lstTwinMapping);
            tabTwin.Controls.Add(label3);
            tabTwin.Controls.Add(label2);
            tabTwin.Controls.Add(lstTwinField);
            tabTwin.Location = new System.Drawing.Point(4, 29);
            tabTwin.Name = "tabTwin";
            tabTwin.Padding = new Padding(3);
            tabTwin.Size = new System.Drawing.Size(695, 271);
            tabTwin.TabIndex = 0;
            tabTwin.Text = "Digital Twin Data";
            tabTwin.UseVisualStyleBackColor = true;
            // 
            // btnTwinClear
            // 
            btnTwinClear.Location = new System.Drawing.Point(168, 146);
            btnTwinClear.Name = "btnTwinClear";
            btnTwinClear.Size = new System.Drawing.Size(94, 29);
            btnTwinClear.TabIndex = 35;
            btnTwinClear.Text = "Clear";
            btnTwinClear.UseVisualStyleBackColor = true;
            btnTwinClear.Click += new EventHandler(btnTwinClear_Click);
            // 
            // btnTwinAutoMap
            // 
            btnTwinAutoMap.Location = new System.Drawing.Point(168, 111);
            btnTwinAutoMap.Name = "btnTwinAutoMap";
            btnTwinAutoMap.Size = new System.Drawing.Size(94, 29);
            btnTwinAutoMap.TabIndex = 34;
            btnTwinAutoMap.Text = "Auto Map";
            btnTwinAutoMap.UseVisualStyleBackColor = true;
            btnTwinAutoMap.Click += new EventHandler(btnTwinAutoMap_Click);
            // 
            // btnTwinRemove
            // 
            btnTwinRemove.Location = new System.Drawing.Point(168, 76);
            btnTwinRemove.Name = "btnTwinRemove";
            btnTwinRemove.Size = new System.Drawing.Size(94, 29);
            btnTwinRemove.TabIndex = 33;
            btnTwinRemove.Text = "Remove";
            btnTwinRemove.UseVisualStyleBackColor = true;
            btnTwinRemove.Click += new EventHandler(btnTwinRemove_Click);
            // 
            // btnTwinAdd
            // 
            btnTwinAdd.Location = new System.Drawing.Point(168, 41);
            btnTwinAdd.Name = "btnTwinAdd";
            btnTwinAdd.Size = new System.Drawing.Size(94, 29);
            btnTwinAdd.TabIndex = 32;
            btnTwinAdd.Text = "Add";
            btnTwinAdd.UseVisualStyleBackColor = true;
            btnTwinAdd.Click += new EventHandler(btnTwinAdd_Click);
            // 
            // lstTwinMapping
            // 
            lstTwinMapping.Location = new System.Drawing.Point(265, 41);
            lstTwinMapping.Name = "lstTwinMapping";
            lstTwinMapping.Size = new System.Drawing.Size(427, 224);
            lstTwinMapping.TabIndex = 24;
            lstTwinMapping.UseCompatibleStateImageBehavior = false;
            lstTwinMapping.View = View.Details;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(265, 14);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(108, 20);
            label3.TabIndex = 23;
            label3.Text = "Field mapping:";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(12, 14);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(131, 20);
            label2.TabIndex = 22;
            label2.Text = "Source data fields:";
            // 
            // lstTwinField
            // 
            lstTwinField.FormattingEnabled = true;
            lstTwinField.ItemHeight = 20;
            lstTwinField.Location = new System.Drawing.Point(12, 41);
            lstTwinField.Name = "lstTwinField";
            lstTwinField.Size = new System.Drawing.Size(150, 224);
            lstTwinField.TabIndex = 21;
            // 
            // tabAsset
            // 
            tabAsset.Controls.Add(btnAssetClear);
            tabAsset.Controls.Add(btnAssetAutoMap);
            tabAsset.Controls.Add(btnAssetRemove);
            tabAsset.Controls.Add(btnAssetAdd);
            tabAsset.Controls.Add(lstAssetMapping);
            tabAsset.Controls.Add(label4);
            tabAsset.Controls.Add(label5);
            tabAsset.Controls.Add(lstAssetField);
            tabAsset.Location = new System.Drawing.Point(4, 29);
            tabAsset.Name = "tabAsset";
            tabAsset.Padding = new Padding(3);
            tabAsset.Size = new System.Drawing.Size(695, 271);
            tabAsset.TabIndex = 1;
            tabAsset.Text = "Asset Data (Optional)";
            tabAsset.UseVisualStyleBackColor = true;
            // 
            // btnAssetClear
            // 
            btnAssetClear.Location = new System.Drawing.Point(168, 141);
            btnAssetClear.Name = "btnAssetClear";
            btnAssetClear.Size = new System.Drawing.Size(94, 29);
            btnAssetClear.TabIndex = 45;
            btnAssetClear.Text = "Clear";
            btnAssetClear.UseVisualStyleBackColor = true;
            btnAssetClear.Click += new EventHandler(btnAssetClear_Click);
            // 
            // btnAssetAutoMap
            // 
            btnAssetAutoMap.Location = new System.Drawing.Point(168, 106);
            btnAssetAutoMap.Name = "btnAssetAutoMap";
            btnAssetAutoMap.Size = new System.Drawing.Size(94, 29);
            btnAssetAutoMap.TabIndex = 44;
            btnAssetAutoMap.Text = "Auto Map";
            btnAssetAutoMap.UseVisualStyleBackColor = true;
            btnAssetAutoMap.Click += new EventHandler(btnAssetAutoMap_Click);
            // 
            // btnAssetRemove
            // 
            btnAssetRemove.Location = new System.Drawing.Point(168, 71);
            btnAssetRemove.Name = "btnAssetRemove";
            btnAssetRemove.Size = new System.Drawing.Size(94, 29);
            btnAssetRemove.TabIndex = 43;
            btnAssetRemove.Text = "< Remove";
            btnAssetRemove.UseVisualStyleBackColor = true;
            btnAssetRemove.Click += new EventHandler(btnAssetRemove_Click);
            // 
            // btnAssetAdd
            // 
            btnAssetAdd.Location = new System.Drawing.Point(168, 36);
            btnAssetAdd.Name = "btnAssetAdd";
            btnAssetAdd.Size = new System.Drawing.Size(94, 29);
            btnAssetAdd.TabIndex = 42;
            btnAssetAdd.Text = "Add >";
            btnAssetAdd.UseVisualStyleBackColor = true;
            btnAssetAdd.Click += new EventHandler(btnAssetAdd_Click);
            // 
            // lstAssetMapping
            // 
            lstAssetMapping.Location = new System.Drawing.Point(265, 36);
            lstAssetMapping.Name = "lstAssetMapping";
            lstAssetMapping.Size = new System.Drawing.Size(419, 224);
            lstAssetMapping.TabIndex = 41;
            lstAssetMapping.UseCompatibleStateImageBehavior = false;
            lstAssetMapping.View = View.Details;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(265, 11);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(108, 20);
            label4.TabIndex = 40;
            label4.Text = "Field mapping:";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(12, 11);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(131, 20);
            label5.TabIndex = 39;
            label5.Text = "Source data fields:";
            // 
            // lstAssetField
            // 
            lstAssetField.FormattingEnabled = true;
            lstAssetField.ItemHeight = 20;
            lstAssetField.Location = new System.Drawing.Point(12, 36);
            lstAssetField.Name = "lstAssetField";
            lstAssetField.Size = new System.Drawing.Size(150, 224);
            lstAssetField.TabIndex = 38;
            // 
            // tabInfo
            // 
            tabInfo.Controls.Add(btnInfoClear);
            tabInfo.Controls.Add(btnInfoAutoMap);
            tabInfo.Controls.Add(btnInfoRemove);
            tabInfo.Controls.Add(btnInfoAdd);
            tabInfo.Controls.Add(lstInfoMapping);
            tabInfo.Controls.Add(label13);
            tabInfo.Controls.Add(label14);
            tabInfo.Controls.Add(lstInfoField);
            tabInfo.Location = new System.Drawing.Point(4, 29);
            tabInfo.Name = "tabInfo";
            tabInfo.Padding = new Padding(3);
            tabInfo.Size = new System.Drawing.Size(695, 271);
            tabInfo.TabIndex = 3;
            tabInfo.Text = "Information Table (Optional)";
            tabInfo.UseVisualStyleBackColor = true;
            // 
            // btnInfoClear
            // 
            btnInfoClear.Location = new System.Drawing.Point(167, 141);
            btnInfoClear.Name = "btnInfoClear";
            btnInfoClear.Size = new System.Drawing.Size(94, 29);
            btnInfoClear.TabIndex = 53;
            btnInfoClear.Text = "Clear";
            btnInfoClear.UseVisualStyleBackColor = true;
            btnInfoClear.Click += new EventHandler(btnInfoClear_Click);
            // 
            // btnInfoAutoMap
            // 
            btnInfoAutoMap.Location = new System.Drawing.Point(167, 106);
            btnInfoAutoMap.Name = "btnInfoAutoMap";
            btnInfoAutoMap.Size = new System.Drawing.Size(94, 29);
            btnInfoAutoMap.TabIndex = 52;
            btnInfoAutoMap.Text = "Auto Map";
            btnInfoAutoMap.UseVisualStyleBackColor = true;
            btnInfoAutoMap.Click += new EventHandler(btnInfoAutoMap_Click);
            // 
            // btnInfoRemove
            // 
            btnInfoRemove.Location = new System.Drawing.Point(167, 71);
            btnInfoRemove.Name = "btnInfoRemove";
            btnInfoRemove.Size = new System.Drawing.Size(94, 29);
            btnInfoRemove.TabIndex = 51;
            btnInfoRemove.Text = "< Remove";
            btnInfoRemove.UseVisualStyleBackColor = true;
            btnInfoRemove.Click += new EventHandler(btnInfoRemove_Click);
            // 
            // btnInfoAdd
            // 
            btnInfoAdd.Location = new System.Drawing.Point(167, 36);
            btnInfoAdd.Name = "btnInfoAdd";
            btnInfoAdd.Size = new System.Drawing.Size(94, 29);
            btnInfoAdd.TabIndex = 50;
            btnInfoAdd.Text = "Add >";
            btnInfoAdd.UseVisualStyleBackColor = true;
            btnInfoAdd.Click += new EventHandler(btnInfoAdd_Click);
            // 
            // lstInfoMapping
            // 
            lstInfoMapping.Location = new System.Drawing.Point(264, 36);
            lstInfoMapping.Name = "lstInfoMapping";
            lstInfoMapping.Size = new System.Drawing.Size(419, 224);
            lstInfoMapping.TabIndex = 49;
            lstInfoMapping.UseCompatibleStateImageBehavior = false;
            lstInfoMapping.View = View.Details;
            // 
            // label13
            // 
            label13.AutoSize = true;
            label13.Location = new System.Drawing.Point(264, 11);
            label13.Name = "label13";
            label13.Size = new System.Drawing.Size(108, 20);
            label13.TabIndex = 48;
            label13.Text = "Field mapping:";
            // 
            // label14
            // 
            label14.AutoSize = true;
            label14.Location = new System.Drawing.Point(11, 11);
            label14.Name = "label14";
            label14.Size = new System.Drawing.Size(131, 20);
            label14.TabIndex = 47;
            label14.Text = "Source data fields:";
            // 
            // lstInfoField
            // 
            lstInfoField.FormattingEnabled = true;
            lstInfoField.ItemHeight = 20;
            lstInfoField.Location = new System.Drawing.Point(11, 36);
            lstInfoField.Name = "lstInfoField";
            lstInfoField.Size = new System.Drawing.Size(150, 224);
            lstInfoField.TabIndex = 46;
            // 
            // btnImport
            // 
            btnImport.Location = new System.Drawing.Point(619, 476);
            btnImport.Name = "btnImport";
            btnImport.Size = new System.Drawing.Size(94, 29);
            btnImport.TabIndex = 2;
            btnImport.Text = "Import";
            btnImport.UseVisualStyleBackColor = true;
            btnImport.Click += new EventHandler(btnImport_Click);
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(14, 42);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(124, 20);
            label7.TabIndex = 3;
            label7.Text = "Source data type:";
            // 
            // optFeatureLayer
            // 
            optFeatureLayer.AutoSize = true;
            optFeatureLayer.Location = new System.Drawing.Point(150, 42);
            optFeatureLayer.Name = "optFeatureLayer";
            optFeatureLayer.Size = new System.Drawing.Size(118, 24);
            optFeatureLayer.TabIndex = 4;
            optFeatureLayer.TabStop = true;
            optFeatureLayer.Text = "Feature Layer";
            optFeatureLayer.UseVisualStyleBackColor = true;
            optFeatureLayer.CheckedChanged += new EventHandler(optFeatureLayer_CheckedChanged);
            // 
            // optTable
            // 
            optTable.AutoSize = true;
            optTable.Location = new System.Drawing.Point(296, 42);
            optTable.Name = "optTable";
            optTable.Size = new System.Drawing.Size(65, 24);
            optTable.TabIndex = 5;
            optTable.TabStop = true;
            optTable.Text = "Table";
            optTable.UseVisualStyleBackColor = true;
            optTable.CheckedChanged += new EventHandler(optTable_CheckedChanged);
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(14, 10);
            label8.Margin = new Padding(4, 0, 4, 0);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(80, 20);
            label8.TabIndex = 6;
            label8.Text = "Asset type:";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(14, 74);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(87, 20);
            label1.TabIndex = 23;
            label1.Text = "Datasource:";
            // 
            // cmbTable
            // 
            cmbTable.FormattingEnabled = true;
            cmbTable.Location = new System.Drawing.Point(150, 71);
            cmbTable.Margin = new Padding(3, 4, 3, 4);
            cmbTable.Name = "cmbTable";
            cmbTable.Size = new System.Drawing.Size(237, 28);
            cmbTable.TabIndex = 24;
            cmbTable.SelectedIndexChanged += new EventHandler(cmbTable_SelectedIndexChanged);
            // 
            // cmbAssetType
            // 
            cmbAssetType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbAssetType.FormattingEnabled = true;
            cmbAssetType.Location = new System.Drawing.Point(150, 7);
            cmbAssetType.Margin = new Padding(3, 4, 3, 4);
            cmbAssetType.Name = "cmbAssetType";
            cmbAssetType.Size = new System.Drawing.Size(237, 28);
            cmbAssetType.TabIndex = 25;
            cmbAssetType.SelectedIndexChanged += new EventHandler(cmbAssetType_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(chkUpdateGeometry);
            groupBox1.Controls.Add(optUpdateExisting);
            groupBox1.Controls.Add(optCreateNew);
            groupBox1.Location = new System.Drawing.Point(402, 10);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(311, 150);
            groupBox1.TabIndex = 26;
            groupBox1.TabStop = false;
            groupBox1.Text = "Update Options";
            // 
            // chkUpdateGeometry
            // 
            chkUpdateGeometry.AutoSize = true;
            chkUpdateGeometry.Location = new System.Drawing.Point(137, 95);
            chkUpdateGeometry.Name = "chkUpdateGeometry";
            chkUpdateGeometry.Size = new System.Drawing.Size(148, 24);
            chkUpdateGeometry.TabIndex = 2;
            chkUpdateGeometry.Text = "Update geometry";
            chkUpdateGeometry.UseVisualStyleBackColor = true;
            // 
            // optUpdateExisting
            // 
            optUpdateExisting.AutoSize = true;
            optUpdateExisting.Location = new System.Drawing.Point(147, 31);
            optUpdateExisting.Name = "optUpdateExisting";
            optUpdateExisting.Size = new System.Drawing.Size(134, 24);
            optUpdateExisting.TabIndex = 1;
            optUpdateExisting.TabStop = true;
            optUpdateExisting.Text = "Update Existing";
            optUpdateExisting.UseVisualStyleBackColor = true;
            optUpdateExisting.CheckedChanged += new EventHandler(optUpdateExisting_CheckedChanged);
            // 
            // optCreateNew
            // 
            optCreateNew.AutoSize = true;
            optCreateNew.Location = new System.Drawing.Point(25, 32);
            optCreateNew.Name = "optCreateNew";
            optCreateNew.Size = new System.Drawing.Size(107, 24);
            optCreateNew.TabIndex = 0;
            optCreateNew.TabStop = true;
            optCreateNew.Text = "Create New";
            optCreateNew.UseVisualStyleBackColor = true;
            optCreateNew.CheckedChanged += new EventHandler(optCreateNew_CheckedChanged);
            // 
            // btnOptions
            // 
            btnOptions.Location = new System.Drawing.Point(14, 476);
            btnOptions.Name = "btnOptions";
            btnOptions.Size = new System.Drawing.Size(94, 29);
            btnOptions.TabIndex = 27;
            btnOptions.Text = "Options";
            btnOptions.UseVisualStyleBackColor = true;
            btnOptions.Click += new EventHandler(btnOptions_Click);
            // 
            // btnSave
            // 
            btnSave.Location = new System.Drawing.Point(114, 476);
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(94, 29);
            btnSave.TabIndex = 28;
            btnSave.Text = "Save";
            btnSave.UseVisualStyleBackColor = true;
            btnSave.Click += new EventHandler(btnSave_Click);
            // 
            // btnOpen
            // 
            btnOpen.Location = new System.Drawing.Point(214, 476);
            btnOpen.Name = "btnOpen";
            btnOpen.Size = new System.Drawing.Size(94, 29);
            btnOpen.TabIndex = 29;
            btnOpen.Text = "Open";
            btnOpen.UseVisualStyleBackColor = true;
            btnOpen.Click += new EventHandler(btnOpen_Click);
            // 
            // txtQuery
            // 
            txtQuery.Location = new System.Drawing.Point(86, 105);
            txtQuery.Multiline = true;
            txtQuery.Name = "txtQuery";
            txtQuery.Size = new System.Drawing.Size(301, 48);
            txtQuery.TabIndex = 31;
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new System.Drawing.Point(14, 109);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(51, 20);
            label9.TabIndex = 30;
            label9.Text = "Query:";
            // 
            // frmImportManager
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(727, 523);
            Controls.Add(txtQuery);
            Controls.Add(label9);
            Controls.Add(btnOpen);
            Controls.Add(btnSave);
            Controls.Add(btnOptions);
            Controls.Add(groupBox1);
            Controls.Add(cmbAssetType);
            Controls.Add(cmbTable);
            Controls.Add(label1);
            Controls.Add(label8);
            Controls.Add(optTable);
            Controls.Add(optFeatureLayer);
            Controls.Add(label7);
            Controls.Add(btnImport);
            Controls.Add(tab);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            KeyPreview = true;
            Margin = new Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmImportManager";
            Padding = new Padding(20, 10, 20, 20);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Import Center";
            KeyDown += new KeyEventHandler(frmImportManager_KeyDown);
            tab.ResumeLayout(false);
            tabJoin.ResumeLayout(false);
            tabJoin.PerformLayout();
            groupSpatialRel.ResumeLayout(false);
            groupSpatialRel.PerformLayout();
            tabTwin.ResumeLayout(false);
            tabTwin.PerformLayout();
            tabAsset.ResumeLayout(false);
            tabAsset.PerformLayout();
            tabInfo.ResumeLayout(false);
            tabInfo.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
