/*
 * Lets the user pick which attribute colors the nodes, links and subcatchments, along with decimal
 * places, labels, flow arrows, heat map, a saved selection and symbology files, and then draws or
 * steps through a time-varying map display. Init fills every list (InitControls) and then loads
 * the stored values into the controls (ReadData). Every action that draws or saves first copies
 * the controls back into the same MapDisplayInfo object through SaveData. The time buttons move
 * the cmbTime selection. RefreshMapDisplayAsync then redraws, rebuilding layers only when settings
 * changed or the display layer is missing, and m_bStop ends the auto-play loops.
 */
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.AssetModule;
using CyneTra.Application;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Desktop.Framework;
using Newtonsoft.Json;

namespace CyneTra.ModelModule.SWMM
{
    public partial class frmSWMMCreateMap : Form
    {
        #region Private member variables

        /// <summary>
        /// Settings object the whole form reads and writes. After Init it is the object
        /// AssetRegInfo.MapDisplayInfo returned, so SaveData changes that object in place. If that
        /// property was null, it is a new object that is not assigned back to AssetRegInfo here.
        /// </summary>
        private MapDisplayInfo m_pMapDisplayInfo = null;
        /// <summary>
        /// Index into cmbTime of the current time step. Init and cmbTime_SelectedIndexChanged set
        /// it, and RefreshMapDisplayAsync passes it to DocWinData.
        /// </summary>
        private int m_nTimeStep = 0;
        /// <summary>
        /// True while Init is filling and selecting controls, so cmbTime_SelectedIndexChanged
        /// ignores the selection Init makes itself.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Set by btnStop_Click or by a failed refresh, and tested at the start of each auto-play
        /// step.
        /// </summary>
        private bool m_bStop = false;

        #endregion

        #region Constructors
        public frmSWMMCreateMap()
        {
            InitializeComponent();
        }
        #endregion 

        #region Public methods

        /// <summary>
        /// Returns false when there is no AssetRegInfo or when filling or loading the controls
        /// fails; otherwise it returns true with the controls showing the stored settings.
        /// </summary>
        public bool Init(int nTimeStep)
        {
            // Stored before InitControls, which uses it to choose the initial cmbTime item.
            m_nTimeStep = nTimeStep;
            // Raised before InitControls selects the time item, because that selection fires
            // cmbTime_SelectedIndexChanged.
            m_bInit = true;
            AssetRegInfo oAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (oAssetRegInfo == null) return false;
            m_pMapDisplayInfo = oAssetRegInfo.MapDisplayInfo;
            if (m_pMapDisplayInfo == null) m_pMapDisplayInfo = new MapDisplayInfo();
            // ReadData runs only after the lists exist, since it selects items by matching their
            // text and index.
            bool bInit = InitControls();
            if (bInit) bInit = ReadData();
            m_bInit = false;
            return bInit;
        }

        /// <summary>
        /// Each field combo gets "No View" at index 0, which Get*DisplayField turns into an empty
        /// field name and ReadData selects when the stored name is empty. Fixed attribute names
        /// follow, and when InforTableEnable is set, the field names of the matching info table are
        /// appended.
        /// </summary>
        private bool InitControls()
        {
            AssetRegInfo oAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (oAssetRegInfo == null) return false;

            cmbNodeField.Items.Clear();
            cmbNodeField.Items.Add("No View");
            cmbNodeField.Items.Add("Elevation");
            cmbNodeField.Items.Add("RimElv");
            cmbNodeField.Items.Add("DepthMax");
            cmbNodeField.Items.Add("DepthInit");
            cmbNodeField.Items.Add("DepthSur");
            cmbNodeField.Items.Add("PondedArea");
            cmbNodeField.Items.Add("DesignHGL");
            cmbNodeField.Items.Add("Storage");
            cmbNodeField.Items.Add("HasInflows");
            cmbNodeField.Items.Add("Base");
            cmbNodeField.Items.Add("DWF");
            cmbNodeField.Items.Add("SewerArea");
            cmbNodeField.Items.Add("UHgroup");
            cmbNodeField.Items.Add("Connected2D");
            cmbNodeField.Items.Add("MaxDepth");
            cmbNodeField.Items.Add("MaxHead");
            cmbNodeField.Items.Add("MaxLatInflow");
            cmbNodeField.Items.Add("MaxTotalInflow");
            cmbNodeField.Items.Add("MaxFlooding");
            cmbNodeField.Items.Add("MaxExceedHGL");
            cmbNodeField.Items.Add("MinFreeboard");
            cmbNodeField.Items.Add("MaxHeightAboveCrown");
            cmbNodeField.Items.Add("MinDepthBelowRim");
            cmbNodeField.Items.Add("Depth");
            cmbNodeField.Items.Add("Head");
            cmbNodeField.Items.Add("Volume");
            cmbNodeField.Items.Add("LateralInflow");
            cmbNodeField.Items.Add("TotalInflow");
            cmbNodeField.Items.Add("Flooding");
            cmbNodeField.Items.Add("Freeboard");
            cmbNodeField.Items.Add("ExceedHGL");

            if (oAssetRegInfo.InforTableEnable)
            {
                // When the junction info table has no TableInfo, a new one with seed fields is
                // assigned to the table object itself, so the change outlives this form.
                InfoTable infoTable = ModelService.GetInstance().GetInfoTable((int)CommModelContract.TableType.SWMM_Junction);
                if (infoTable != null && infoTable is InfoTable)
                {
                    if (infoTable.TableInfo == null)
                    {
                        infoTable.TableInfo = new TableInfo();
                        infoTable.TableInfo.AddSeadFields();
                    }

                    if (infoTable.TableInfo.Fields != null)
                    {
                        foreach (FieldInfo fieldInfo in infoTable.TableInfo.Fields)
                        {
                            cmbNodeField.Items.Add(fieldInfo.Name);
                        }
                    }
                }
            }

            // Same pattern as the node list, using conduit attributes and the SWMM_Conduit info
            // table.
            cmbLinkField.Items.Clear();
            cmbLinkField.Items.Add("No View");
            cmbLinkField.Items.Add("Length");
            cmbLinkField.Items.Add("Roughness");
            cmbLinkField.Items.Add("InletOffset");
            cmbLinkField.Items.Add("OutletOffset");
            cmbLinkField.Items.Add("DepthMax");
            cmbLinkField.Items.Add("ShapeType");
            cmbLinkField.Items.Add("Slope");
            cmbLinkField.Items.Add("MaxFlow");
            cmbLinkField.Items.Add("AvgFlow");
            cmbLinkField.Items.Add("MaxVelocity");
            cmbLinkField.Items.Add("MaxCapacity");
            cmbLinkField.Items.Add("RemainCapacity");
            cmbLinkField.Items.Add("MaxDepth");
            cmbLinkField.Items.Add("MaxDD");
            cmbLinkField.Items.Add("AvgDD");
            cmbLinkField.Items.Add("MaxQQ");
            cmbLinkField.Items.Add("MaxExceedDD");
            cmbLinkField.Items.Add("Flow");
            cmbLinkField.Items.Add("Depth");
            cmbLinkField.Items.Add("Velocity");
            cmbLinkField.Items.Add("Volume");
            cmbLinkField.Items.Add("Capacity");
            cmbLinkField.Items.Add("qQ");
            cmbLinkField.Items.Add("ExceedDD");
            cmbLinkField.Items.Add("PeakFlow");
            cmbLinkField.Items.Add("PeakDepth");
            cmbLinkField.Items.Add("PeakDD");
            cmbLinkField.Items.Add("DesignCapacity");
            cmbLinkField.Items.Add("RemainDesignCapacity");
            if (oAssetRegInfo.InforTableEnable)
            {
                InfoTable infoTable = ModelService.GetInstance().GetInfoTable((int)CommModelContract.TableType.SWMM_Conduit);
                if (infoTable != null && infoTable is InfoTable)
                {
                    if (infoTable.TableInfo == null)
                    {
                        infoTable.TableInfo = new TableInfo();
                        infoTable.TableInfo.AddSeadFields();
                    }

                    if (infoTable.TableInfo.Fields != null)
                    {
                        foreach (FieldInfo fieldInfo in infoTable.TableInfo.Fields)
                        {
                            cmbLinkField.Items.Add(fieldInfo.Name);
                        }
                    }
                }
            }

            // Same pattern again, using subcatchment attributes and the SWMM_SubCatchment info
            // table.
            cmbSubcatchField.Items.Clear();
            cmbSubcatchField.Items.Add("No View");
            cmbSubcatchField.Items.Add("Area");
            cmbSubcatchField.Items.Add("Width");
            cmbSubcatchField.Items.Add("Imperv");
            cmbSubcatchField.Items.Add("Slope");
            cmbSubcatchField.Items.Add("Raingage");
            cmbSubcatchField.Items.Add("MaxRunoff");
            cmbSubcatchField.Items.Add("TotalRainfall");
            cmbSubcatchField.Items.Add("TotalEvap");
            cmbSubcatchField.Items.Add("Rainfall");
            cmbSubcatchField.Items.Add("SnowDepth");
            cmbSubcatchField.Items.Add("Evaporation");
            cmbSubcatchField.Items.Add("Infil");
            cmbSubcatchField.Items.Add("Runoff");
            cmbSubcatchField.Items.Add("GroundWaterFlow");
            cmbSubcatchField.Items.Add("GroundWaterElv");
            cmbSubcatchField.Items.Add("SoilMoisture");
            if (oAssetRegInfo.InforTableEnable)
            {
                InfoTable infoTable = ModelService.GetInstance().GetInfoTable((int)CommModelContract.TableType.SWMM_SubCatchment);
                if (infoTable != null && infoTable is InfoTable)
                {
                    if (infoTable.TableInfo == null)
                    {
                        infoTable.TableInfo = new TableInfo();
                        infoTable.TableInfo.AddSeadFields();
                    }

                    if (infoTable.TableInfo.Fields != null)
                    {
                        foreach (FieldInfo fieldInfo in infoTable.TableInfo.Fields)
                        {
                            cmbSubcatchField.Items.Add(fieldInfo.Name);
                        }
                    }
                }
            }

            // Arrow sizes 1 to 15 are stored as int items. ReadData and SettingsChanged work with
            // the Text property, so a value outside this range can still appear as typed text.
            cmbFlowArrowSize.Items.Clear();
            for (int i = 1; i <= 15; ++i)
            {
                cmbFlowArrowSize.Items.Add(i);
            }

            cmbNodeDecimal.Items.Clear();
            cmbLinkDecimal.Items.Clear();
            cmbSubcatchDecimal.Items.Clear();
            // Each of the three decimal combos offers 0 to 6 places.
            for (int i = 0; i <= 6; ++i)
            {
                cmbNodeDecimal.Items.Add(i);
                cmbLinkDecimal.Items.Add(i);
                cmbSubcatchDecimal.Items.Add(i);
            }

            cmbSavedSelection.Items.Clear();
            // The blank first entry stands for no saved selection; SaveData stores the trimmed
            // Text, so choosing it stores an empty string.
            cmbSavedSelection.Items.Add("");
            string[] files = AssetService.GetInstance().GetSelectionFiles();
            if (files != null)
            {
                string strName;
                foreach (string file in files)
                {
                    // Only the bare file name is listed, without folder or extension; entries
                    // whose name comes out empty are skipped.
                    strName = Path.GetFileNameWithoutExtension(file);
                    if (string.IsNullOrEmpty(strName)) continue;
                    cmbSavedSelection.Items.Add(strName);
                }
            }

            ModelWrapper.PopulateTimeCombo(cmbTime, true);
            // The stored step is applied only when it is in range. For example, with 5 time items
            // and m_nTimeStep 7, whatever selection PopulateTimeCombo left is kept.
            if (cmbTime.Items.Count > 0 && m_nTimeStep < cmbTime.Items.Count)
            {
                cmbTime.SelectedIndex = m_nTimeStep;
            }

            // Symbology lists are filled last, so SetSymbologyControlStatus in ReadData sees their
            // final state.
            PopulateSymbologyFiles(SymbologyType.SWMM_Junction, cmbNodeSymbology);
            PopulateSymbologyFiles(SymbologyType.SWMM_Conduit, cmbLinkSymbology);
            PopulateSymbologyFiles(SymbologyType.SWMM_SubCatchment, cmbSubcatchSymbology);

            return true;
        }

        /// <summary>
        /// Rebuilds one symbology combo from the saved files of the given type. With no files the
        /// combo stays empty, without even the blank entry, so its Text is empty and the matching
        /// field controls stay enabled. Otherwise a blank first entry means no symbology.
        /// </summary>
        private void PopulateSymbologyFiles(SymbologyType nType, ComboBox oCombo)
        {
            oCombo.Items.Clear();
            string[] results = AssetService.GetInstance().GetSavedSymbologyFiles(nType);
            if (results == null || results.Length == 0) return;
            oCombo.Items.Add("");
            string strName;
            foreach (string file in results)
            {
                strName = Path.GetFileNameWithoutExtension(file);
                if (string.IsNullOrEmpty(strName)) continue;
                oCombo.Items.Add(strName);
            }
        }

        /// <summary>
        /// Copies the stored settings into the controls. Field combos are matched by text, while
        /// numbers and symbology names go through Text or SelectComboItem.
        /// </summary>
        private bool ReadData()
        {
            // A stored node field of "Pressure" is not in the node list, so it is rewritten to
            // "Elevation" on the settings object before matching.
            if (m_pMapDisplayInfo.NodeField == "Pressure") m_pMapDisplayInfo.NodeField = "Elevation";
            if (string.IsNullOrEmpty(m_pMapDisplayInfo.NodeField))
            {
                cmbNodeField.SelectedIndex = 0;
            }
            else
            {
                string strItem;
                // The search starts at 1 to skip "No View" and compares item text, with spaces
                // removed, to the stored name. If nothing matches, the selection is left
                // untouched.
                for (int i = 1; i < cmbNodeField.Items.Count; ++i)
                {
                    strItem = cmbNodeField.Items[i].ToString();
                    if (strItem.Replace(" ", "") == m_pMapDisplayInfo.NodeField)
                    {
                        cmbNodeField.SelectedIndex = i;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(m_pMapDisplayInfo.LinkField))
            {
                cmbLinkField.SelectedIndex = 0;
            }
            else
            {
                string strItem;
                for (int i = 1; i < cmbLinkField.Items.Count; ++i)
                {
                    strItem = cmbLinkField.Items[i].ToString();
                    if (strItem.Replace(" ", "") == m_pMapDisplayInfo.LinkField)
                    {
                        cmbLinkField.SelectedIndex = i;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(m_pMapDisplayInfo.SubcatchField))
            {
                cmbSubcatchField.SelectedIndex = 0;
            }
            else
            {
                string strItem;
                for (int i = 1; i < cmbSubcatchField.Items.Count; ++i)
                {
                    strItem = cmbSubcatchField.Items[i].ToString();
                    if (strItem.Replace(" ", "") == m_pMapDisplayInfo.SubcatchField)
                    {
                        cmbSubcatchField.SelectedIndex = i;
                        break;
                    }
                }
            }

            chkFlowDirection.Checked = m_pMapDisplayInfo.ShowFlowDirection;
            // Numbers are shown through Text, so a stored value such as 0 for arrow size is
            // displayed even though the list only holds 1 to 15.
            cmbFlowArrowSize.Text = m_pMapDisplayInfo.FlowArrowSize.ToString();
            chkNodeLabel.Checked = m_pMapDisplayInfo.ShowNodeLabel;
            chkNodeUnit.Checked = m_pMapDisplayInfo.ShowNodeUnit;
            cmbNodeDecimal.Text = m_pMapDisplayInfo.NodeDecimalPlaces.ToString();
            chkLinkLabel.Checked = m_pMapDisplayInfo.ShowLinkLabel;
            chkLinkUnit.Checked = m_pMapDisplayInfo.ShowLinkUnit;
            cmbLinkDecimal.Text = m_pMapDisplayInfo.LinkDecimalPlaces.ToString();
            chkSubcatchLabel.Checked = m_pMapDisplayInfo.ShowSubcatchLabel;
            chkSubcatchUnit.Checked = m_pMapDisplayInfo.ShowSubcatchUnit;
            cmbSubcatchDecimal.Text = m_pMapDisplayInfo.SubcatchDecimalPlaces.ToString();
            chkHeatMap.Checked = m_pMapDisplayInfo.DisplayHeatMap;
            WinControl.SelectComboItem(cmbSavedSelection, m_pMapDisplayInfo.SavedSelection, "");
            WinControl.SelectComboItem(cmbNodeSymbology, m_pMapDisplayInfo.NodeSymbology, "");
            WinControl.SelectComboItem(cmbLinkSymbology, m_pMapDisplayInfo.LinkSymbology, "");
            WinControl.SelectComboItem(cmbSubcatchSymbology, m_pMapDisplayInfo.SubcatchSymbology, "");
            // Run after the symbology combos and label checks are set, so the enabled state
            // matches the loaded settings.
            SetSymbologyControlStatus();
            return true;
        }

        /// <summary>
        /// Uses the same conversions as SaveData to report whether any control differs from the
        /// stored settings. It is only meaningful before SaveData runs, because afterwards every
        /// comparison is equal. ShowCurrentTimeStepOnly is not compared.
        /// </summary>
        private bool SettingsChanged()
        {
            if (m_pMapDisplayInfo.NodeField != GetNodeDisplayField()) return true;
            if (m_pMapDisplayInfo.LinkField != GetLinkDisplayField()) return true;
            if (m_pMapDisplayInfo.SubcatchField != GetSubcatchmentDisplayField()) return true;
            if (m_pMapDisplayInfo.ShowFlowDirection != chkFlowDirection.Checked) return true;
            // Number combos are parsed with Str2Int using 0 as the fallback argument, the same
            // call SaveData uses, so both read the text the same way.
            if (m_pMapDisplayInfo.FlowArrowSize != StringHandling.Str2Int(cmbFlowArrowSize.Text, 0)) return true;
            if (m_pMapDisplayInfo.ShowNodeLabel != chkNodeLabel.Checked) return true;
            if (m_pMapDisplayInfo.ShowNodeUnit != chkNodeUnit.Checked) return true;
            if (m_pMapDisplayInfo.NodeDecimalPlaces != StringHandling.Str2Int(cmbNodeDecimal.Text, 0)) return true;
            if (m_pMapDisplayInfo.ShowLinkLabel != chkLinkLabel.Checked) return true;
            if (m_pMapDisplayInfo.ShowLinkUnit != chkLinkUnit.Checked) return true;
            if (m_pMapDisplayInfo.LinkDecimalPlaces != StringHandling.Str2Int(cmbLinkDecimal.Text, 0)) return true;
            if (m_pMapDisplayInfo.ShowSubcatchLabel != chkSubcatchLabel.Checked) return true;
            if (m_pMapDisplayInfo.ShowSubcatchUnit != chkSubcatchUnit.Checked) return true;
            if (m_pMapDisplayInfo.SubcatchDecimalPlaces != StringHandling.Str2Int(cmbSubcatchDecimal.Text, 0)) return true;
            if (m_pMapDisplayInfo.DisplayHeatMap != chkHeatMap.Checked) return true;
            if (m_pMapDisplayInfo.SavedSelection != cmbSavedSelection.Text.Trim()) return true;
            if (m_pMapDisplayInfo.NodeSymbology != cmbNodeSymbology.Text) return true;
            if (m_pMapDisplayInfo.LinkSymbology != cmbLinkSymbology.Text) return true;
            if (m_pMapDisplayInfo.SubcatchSymbology != cmbSubcatchSymbology.Text) return true;
            return false;
        }

        /// <summary>
        /// Returns an empty name when the first item is selected or the typed text is "No View";
        /// otherwise it returns the combo text as shown, spaces included.
        /// </summary>
        private string GetNodeDisplayField()
        {
            string strName = "";
            if (cmbNodeField.SelectedIndex == 0 || cmbNodeField.Text == "No View")
            {
                strName = "";
            }
            else
            {
                strName = cmbNodeField.Text;
            }
            return strName;
        }

        /// <summary>
        /// Same rule as the node version, for the link combo.
        /// </summary>
        private string GetLinkDisplayField()
        {
            string strName = "";
            if (cmbLinkField.SelectedIndex == 0 || cmbLinkField.Text == "No View")
            {
                strName = "";
            }
            else
            {
                strName = cmbLinkField.Text;
            }
            return strName;
        }

        /// <summary>
        /// Same rule as the node version, for the subcatchment combo.
        /// </summary>
        private string GetSubcatchmentDisplayField()
        {
            string strName = "";
            if (cmbSubcatchField.SelectedIndex == 0 || cmbSubcatchField.Text == "No View")
            {
                strName = "";
            }
            else
            {
                strName = cmbSubcatchField.Text;
            }
            return strName;
        }

        /// <summary>
        /// Writes every control into m_pMapDisplayInfo and always returns true. Callers still test
        /// the result before going on.
        /// </summary>
        private bool SaveData()
        {
            m_pMapDisplayInfo.NodeField = GetNodeDisplayField();
            m_pMapDisplayInfo.LinkField = GetLinkDisplayField();
            m_pMapDisplayInfo.SubcatchField = GetSubcatchmentDisplayField();
            m_pMapDisplayInfo.ShowFlowDirection = chkFlowDirection.Checked;
            m_pMapDisplayInfo.FlowArrowSize = StringHandling.Str2Int(cmbFlowArrowSize.Text, 0);
            // Reset to true on every save; mnuExportAllTimeSteps_Click clears it only around its
            // own drawing call.
            m_pMapDisplayInfo.ShowCurrentTimeStepOnly = true;
            m_pMapDisplayInfo.ShowNodeLabel = chkNodeLabel.Checked;
            m_pMapDisplayInfo.ShowNodeUnit = chkNodeUnit.Checked;
            m_pMapDisplayInfo.NodeDecimalPlaces = StringHandling.Str2Int(cmbNodeDecimal.Text, 0);
            m_pMapDisplayInfo.ShowLinkLabel = chkLinkLabel.Checked;
            m_pMapDisplayInfo.ShowLinkUnit = chkLinkUnit.Checked;
            m_pMapDisplayInfo.LinkDecimalPlaces = StringHandling.Str2Int(cmbLinkDecimal.Text, 0);
            m_pMapDisplayInfo.ShowSubcatchLabel = chkSubcatchLabel.Checked;
            m_pMapDisplayInfo.ShowSubcatchUnit = chkSubcatchUnit.Checked;
            m_pMapDisplayInfo.SubcatchDecimalPlaces = StringHandling.Str2Int(cmbSubcatchDecimal.Text, 0);
            m_pMapDisplayInfo.DisplayHeatMap = chkHeatMap.Checked;
            m_pMapDisplayInfo.SavedSelection = cmbSavedSelection.Text.Trim();
            m_pMapDisplayInfo.NodeSymbology = cmbNodeSymbology.Text;
            m_pMapDisplayInfo.LinkSymbology = cmbLinkSymbology.Text;
            m_pMapDisplayInfo.SubcatchSymbology = cmbSubcatchSymbology.Text;
            return true;
        }

        /// <summary>
        /// Saves the settings, then builds the display with true in the position where
        /// RefreshMapDisplayAsync passes its recreate flag, so layers are rebuilt every time.
        /// </summary>
        private async void btnCreateMap_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return; 
    
            UseWaitCursor = true;
            m_pMapDisplayInfo.ShowCurrentTimeStepOnly = true;
            await MapDisplayUtl.CreateDigitalTwinMapDisplay(m_pMapDisplayInfo, true, false);
            UseWaitCursor = false;
        }

        private void btnHideMap_Click(object sender, EventArgs e)
        {
            // The settings are saved even when the display is only being hidden, so current
            // choices are not lost.
            if (!SaveData()) return;
            ModelModule.HideDigitalTwinMapDisplay();
        }
        
        /// <summary>
        /// A type that has a symbology file chosen gets its field and decimal combos disabled. Its
        /// unit box is enabled only when no symbology is chosen and labels are checked. For
        /// example, node symbology "A" disables the node field, and no symbology with labels
        /// unchecked still disables node units.
        /// </summary>
        private void SetSymbologyControlStatus()
        {  
            cmbNodeField.Enabled = string.IsNullOrEmpty(cmbNodeSymbology.Text);
            cmbNodeDecimal.Enabled = string.IsNullOrEmpty(cmbNodeSymbology.Text);
            cmbLinkField.Enabled = string.IsNullOrEmpty(cmbLinkSymbology.Text);
            cmbLinkDecimal.Enabled = string.IsNullOrEmpty(cmbLinkSymbology.Text);
            cmbSubcatchField.Enabled = string.IsNullOrEmpty(cmbSubcatchSymbology.Text);
            cmbSubcatchDecimal.Enabled = string.IsNullOrEmpty(cmbSubcatchSymbology.Text);
            chkNodeUnit.Enabled = string.IsNullOrEmpty(cmbNodeSymbology.Text) && chkNodeLabel.Checked;
            chkLinkUnit.Enabled = string.IsNullOrEmpty(cmbLinkSymbology.Text) && chkLinkLabel.Checked;
            chkSubcatchUnit.Enabled = string.IsNullOrEmpty(cmbSubcatchSymbology.Text) && chkSubcatchLabel.Checked;
        }

        /// <summary>
        /// The arrow size label and combo follow the flow-direction check.
        /// </summary>
        private void chkFlowDirection_CheckedChanged(object sender, EventArgs e)
        {
            lblFlowArrowSize.Enabled = chkFlowDirection.Checked;
            cmbFlowArrowSize.Enabled = chkFlowDirection.Checked;
        }

        private void chkNodeLabel_CheckedChanged(object sender, EventArgs e)
        {
            SetSymbologyControlStatus();
        }

        private void chkLinkLabel_CheckedChanged(object sender, EventArgs e)
        {
            SetSymbologyControlStatus();
        }

        private void btnClearSelection_Click(object sender, EventArgs e)
        {
            GISTools.ClearSelection();
        }

        private void chkSubcatchLabel_CheckedChanged(object sender, EventArgs e)
        {
            SetSymbologyControlStatus();
        }

        /// <summary>
        /// Saves the settings, lets the user name a saved map, writes it as &lt;Name&gt;.json in
        /// the saved-map folder, and updates the docking pane.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;
            if (m_pMapDisplayInfo == null) return;

            // The JSON round trip gives the dialog its own copy, so a name or other edits made
            // there do not alter the live settings.
            MapDisplayInfo mapDisplayInfo = JsonConvert.DeserializeObject<MapDisplayInfo>(JsonConvert.SerializeObject(m_pMapDisplayInfo));
            frmCreateSavedMap frmCreateSavedMap = new frmCreateSavedMap();
            if (!frmCreateSavedMap.Init(mapDisplayInfo)) return;

            frmCreateSavedMap.ShowDialog();

            if (!frmCreateSavedMap.m_bOK) return;
            if (string.IsNullOrEmpty(mapDisplayInfo.Name)) return;
            string strFolder = AssetService.GetInstance().GetSavedMapPath(true);
            if (string.IsNullOrEmpty(strFolder)) return;
            bool bNew = true;
            // If the file already exists it is overwritten, and the pane refreshes its list
            // instead of adding an item. For example, saving "Storm" twice adds one item and then
            // updates the list.
            if (File.Exists(Path.Combine(strFolder, mapDisplayInfo.Name + ".json")))
            {
                bNew = false;
            }
            if (!mapDisplayInfo.SaveData(Path.Combine(strFolder, mapDisplayInfo.Name + ".json"))) return;

            //Update Docking pane
            if (DocWinData.Instance != null)
            {
                if (bNew) DocWinData.Instance.AddSavedMapItem(mapDisplayInfo);
                else DocWinData.Instance.UpdateSavedMapItems();
            }
        }

        private void cmbNodeSymbology_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetSymbologyControlStatus();
        }

        private void cmbLinkSymbology_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetSymbologyControlStatus();
        }

        private void cmbSubcatchSymbology_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetSymbologyControlStatus();
        }


        /// <summary>
        /// Opens the junction symbology library on the current name. On OK it reloads the list,
        /// since the library may have added files, then shows the returned name; the resulting
        /// selection change reruns SetSymbologyControlStatus.
        /// </summary>
        private void btnNodeSymbology_Click(object sender, EventArgs e)
        {
            frmSymbologyLibrary frmSymbologyLibrary = new frmSymbologyLibrary();
            if (!frmSymbologyLibrary.Init(SymbologyType.SWMM_Junction, cmbNodeSymbology.Text)) return;
            frmSymbologyLibrary.ShowDialog();

            if (!frmSymbologyLibrary.m_bOK) return;
            PopulateSymbologyFiles(SymbologyType.SWMM_Junction, cmbNodeSymbology);
            cmbNodeSymbology.Text = frmSymbologyLibrary.m_sName;
        }

        /// <summary>
        /// Same flow as the node button, for conduit symbology.
        /// </summary>
        private void btnLinkSymbology_Click(object sender, EventArgs e)
        {
            frmSymbologyLibrary frmSymbologyLibrary = new frmSymbologyLibrary();
            if (!frmSymbologyLibrary.Init(SymbologyType.SWMM_Conduit, cmbLinkSymbology.Text)) return;
            frmSymbologyLibrary.ShowDialog();

            if (!frmSymbologyLibrary.m_bOK) return;
            PopulateSymbologyFiles(SymbologyType.SWMM_Conduit, cmbLinkSymbology);
            cmbLinkSymbology.Text = frmSymbologyLibrary.m_sName;
        }

        /// <summary>
        /// Same flow as the node button, for subcatchment symbology.
        /// </summary>
        private void btnSubcatchSymbology_Click(object sender, EventArgs e)
        {
            frmSymbologyLibrary frmSymbologyLibrary = new frmSymbologyLibrary();
            if (!frmSymbologyLibrary.Init(SymbologyType.SWMM_SubCatchment, cmbSubcatchSymbology.Text)) return;
            frmSymbologyLibrary.ShowDialog();

            if (!frmSymbologyLibrary.m_bOK) return;
            PopulateSymbologyFiles(SymbologyType.SWMM_SubCatchment, cmbSubcatchSymbology);
            cmbSubcatchSymbology.Text = frmSymbologyLibrary.m_sName;
        }

        /// <summary>
        /// Draws every time step by clearing ShowCurrentTimeStepOnly for one rebuild, then restores
        /// it to true.
        /// </summary>
        private async void mnuExportAllTimeSteps_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;
            UseWaitCursor = true;
            m_pMapDisplayInfo.ShowCurrentTimeStepOnly = false;

            await MapDisplayUtl.CreateDigitalTwinMapDisplay(m_pMapDisplayInfo, true, false);

            m_pMapDisplayInfo.ShowCurrentTimeStepOnly = true;
            UseWaitCursor = false;
        }

        /// <summary>
        /// Plays time steps backward until index 0, until m_bStop is set, or until a refresh
        /// returns false. Exceptions are swallowed and end the loop.
        /// </summary>
        private async void btnAutoBackward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1) return;
                for (; cmbTime.SelectedIndex > 0;)
                {
                    if (m_bStop) break;
                    // Pauses 200 ms on the UI thread between steps.
                    System.Threading.Thread.Sleep(200);
                    // Decrementing fires cmbTime_SelectedIndexChanged, which updates m_nTimeStep
                    // before the refresh reads it.
                    cmbTime.SelectedIndex--;
                    // Pumps pending messages so a Stop click can set m_bStop before the next step.
                    System.Windows.Forms.Application.DoEvents();
                    if (await RefreshMapDisplayAsync() == false)
                    {
                        m_bStop = true;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Steps back once; the refresh is started without being awaited.
        /// </summary>
        private void btnBackward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex <= 0) return;
            cmbTime.SelectedIndex--;
            RefreshMapDisplayAsync();
        }

        /// <summary>
        /// Keeps m_nTimeStep equal to the selected index. It ignores changes made during Init,
        /// lists with one item or fewer, and a cleared selection.
        /// </summary>
        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            if (cmbTime.Items.Count <= 1) return;
            if (cmbTime.SelectedIndex < 0) return;
            m_nTimeStep = cmbTime.SelectedIndex;
        }

        /// <summary>
        /// Steps forward once, stopping at the last item; the refresh is started without being
        /// awaited.
        /// </summary>
        private void btnForward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex >= cmbTime.Items.Count - 1) return;
            cmbTime.SelectedIndex++;
            RefreshMapDisplayAsync();
        }

        /// <summary>
        /// Mirror of btnAutoBackward_Click, moving forward until the last index.
        /// </summary>
        private async void btnAutoForward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1) return;
                for (; cmbTime.SelectedIndex < cmbTime.Items.Count - 1;)
                {
                    if (m_bStop) break;
                    System.Threading.Thread.Sleep(200);
                    cmbTime.SelectedIndex++;
                    System.Windows.Forms.Application.DoEvents();
                    if (await RefreshMapDisplayAsync() == false)
                    {
                        m_bStop = true;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Only raises the flag; the loops see it at the start of their next step.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            m_bStop = true;
        }

        /// <summary>
        /// Redraws for the current time step and returns false when there is no DocWinData
        /// instance, which ends auto-play. SettingsChanged must run before SaveData, because after
        /// saving there is nothing left to compare.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> RefreshMapDisplayAsync()
        {
            bool bRecreateMap = SettingsChanged();
            if (!SaveData()) return false;
            // When settings are unchanged, layers are still rebuilt if HasMapDisplayLayer reports
            // that no display layer exists.
            if (!bRecreateMap) bRecreateMap = !ModelModule.HasMapDisplayLayer(false);

            if (DocWinData.Instance == null) return false;

            // The active time step is set before drawing, so the display uses the step just
            // selected.
            DocWinData.Instance.SetActiveTimeStep(m_nTimeStep);

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            await MapDisplayUtl.CreateDigitalTwinMapDisplay(m_pMapDisplayInfo, bRecreateMap, false);
            // Forces the active map view to redraw after the display is updated.
            await MapView.Active.RedrawAsync(true);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            return true;
        }
        #endregion
    }
}
