/*
 * Lets the user choose which attribute or result field colors the nodes, links and subcatchments
 * of the digital twin map, along with labels, flow arrows, heat map, saved selection and symbology
 * files, and then draw, hide, save or step that map through time. Init must run first: it takes
 * the MapDisplayInfo held by the asset registry, fills every combo in InitControls and copies the
 * stored settings into the controls in ReadData. Each action handler calls SaveData, which writes
 * the controls back into that same shared object before MapDisplayUtl draws from it. Stepping
 * moves cmbTime, whose handler updates m_nTimeStep, and RefreshMapDisplayAsync then redraws at
 * that step.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Utl;
using Newtonsoft.Json;
using System;
using System.Windows.Forms;

namespace CyneTra.ModelModule.SWMM;

public partial class frmSWMMCreateMap : Form
{
    /// <summary>
    /// Combo item for a built-in field: the list shows the display text, while the raw field name
    /// is kept for matching stored settings and for saving.
    /// </summary>
    private sealed class MapFieldChoice
    {
        /// <summary>
        /// Display text taken from assetType.GetFieldDisplayName(name) at construction, so the
        /// lookup runs once per item rather than on each repaint.
        /// </summary>
        private readonly string m_displayName;

        /// <summary>
        /// Raw field name, the value compared with and written to MapDisplayInfo by GetFieldName.
        /// </summary>
        public string Name { get; }

        public MapFieldChoice(string name, System.Type assetType)
        {
            Name = name;
            m_displayName = assetType.GetFieldDisplayName(name);
        }

        /// <summary>
        /// The combo draws items through ToString, so overriding it is what makes the list show the
        /// display text instead of the class name.
        /// </summary>
        public override string ToString()
        {
            return m_displayName;
        }
    }

    /// <summary>
    /// Settings object shared with the asset registry; SaveData edits it in place, so changes are
    /// visible to anything else holding AssetRegInfo.MapDisplayInfo.
    /// </summary>
    Core.Info.MapDisplayInfo m_pMapDisplayInfo;
    /// <summary>
    /// Index of the active time step in cmbTime; set by Init and by cmbTime_SelectedIndexChanged,
    /// and read by RefreshMapDisplayAsync.
    /// </summary>
    int m_nTimeStep = 0;
    /// <summary>
    /// True only while Init fills the controls, so cmbTime_SelectedIndexChanged ignores the
    /// selection made during setup.
    /// </summary>
    bool m_bInit = false;
    /// <summary>
    /// Set by btnStop_Click and by a failed refresh; each auto-step loop checks it on every pass
    /// and clears it when starting.
    /// </summary>
    bool m_bStop = false;
    public frmSWMMCreateMap()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Runs the map display dashboard button's ArcGIS Pro plug-in as a command; nothing happens if
    /// the plug-in is not an ICommand or cannot execute now.
    /// </summary>
    private void btnOpenDashboard_Click(object sender, EventArgs e)
    {
        if (FrameworkApplication.GetPlugInWrapper("CyneTra_ArcGISProUI_ButtonsMapDisplayDashboard", true) is System.Windows.Input.ICommand pCommand)
        {
            if (pCommand.CanExecute(null))
                pCommand.Execute(null);
        }
    }
    /// <summary>
    /// Returns false when there is no asset registry info; otherwise the result of filling controls
    /// and then loading settings, which must happen in that order because ReadData selects items
    /// that InitControls added.
    /// </summary>
    public bool Init(int nTimeStep)
    {
        m_nTimeStep = nTimeStep;
        m_bInit = true;
        Core.Info.AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
        if (assetRegInfo == null)
            return false;
        // When the registry has no display settings yet, a fresh default object is used, but it is
        // not stored back into the registry here.
        m_pMapDisplayInfo = assetRegInfo.MapDisplayInfo;
        if (m_pMapDisplayInfo == null)
            m_pMapDisplayInfo = new Core.Info.MapDisplayInfo();

        bool bRt = InitControls();
        if (bRt)
            bRt = ReadData();
        m_bInit = false;
        return bRt;
    }
    /// <summary>
    /// Rebuilds every list from scratch so repeated Init calls do not duplicate items. Each field
    /// combo gets "No View" at index 0, then built-in fields, then info-table fields when the
    /// registry enables them.
    /// </summary>
    private bool InitControls()
    {
        Core.Info.AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
        if (assetRegInfo == null)
            return false;

        cmbNodeField.Items.Clear();
        cmbNodeField.Items.Add("No View");
        cmbNodeField.Items.Add(new MapFieldChoice("Elevation", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("RimElv", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("DepthMax", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("DepthInit", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("DepthSur", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("PondedArea", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("DesignHGL", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("Storage", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("HasInflows", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("Base", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("DWF", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("SewerArea", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("UHgroup", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("Connected2D", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("MaxDepth", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("MaxHead", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("MaxLatInflow", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("MaxTotalInflow", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("MaxFlooding", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("MaxExceedHGL", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("MinFreeboard", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("MaxHeightAboveCrown", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("MinDepthBelowRim", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("Depth", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("Head", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("Volume", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("LateralInflow", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("TotalInflow", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("Flooding", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("Freeboard", typeof(Core.SWMM.Junction)));
        cmbNodeField.Items.Add(new MapFieldChoice("ExceedHGL", typeof(Core.SWMM.Junction)));
        // Info-table field names are appended as plain strings, so GetFieldName falls back to
        // ToString for them.
        if (assetRegInfo.InforTableEnable)
        {
            var infoTable = ModelService.GetInstance().GetInfoTable((int)Core.Common.SewerAssetType.Junction);
            if (infoTable != null)
            {
                // When the info table has no TableInfo yet, one is created with AddSeadFields and
                // assigned onto the table object itself, so it persists beyond this form; the
                // junction table passes true, the conduit and subcatchment tables pass false.
                if (infoTable.TableInfo == null)
                {
                    infoTable.TableInfo = new Core.Info.TableInfo();
                    infoTable.TableInfo.AddSeadFields(true);
                }
                if (infoTable.TableInfo.Fields != null)
                {
                    foreach (var fieldInfo in infoTable.TableInfo.Fields)
                    {
                        cmbNodeField.Items.Add(fieldInfo.Name);
                    }
                }
            }
        }

        cmbLinkField.Items.Clear();
        cmbLinkField.Items.Add("No View");
        cmbLinkField.Items.Add(new MapFieldChoice("Length", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("Roughness", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("InletOffset", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("OutletOffset", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("DepthMax", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("ShapeType", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("Slope", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("MaxFlow", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("AvgFlow", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("MaxVelocity", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("MaxCapacity", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("RemainCapacity", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("MaxDepth", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("MaxDD", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("AvgDD", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("SurchargeDD", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("MaxQQ", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("MaxExceedDD", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("Flow", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("Depth", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("Velocity", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("Volume", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("Capacity", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("qQ", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("ExceedDD", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("PeakFlow", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("PeakDepth", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("PeakDD", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("DesignCapacity", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("RemainDesignCapacity", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("MaxTractiveStress", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("MeetDesignStress", typeof(Core.SWMM.Conduit)));
        cmbLinkField.Items.Add(new MapFieldChoice("TravelTime", typeof(Core.SWMM.Conduit)));
        if (assetRegInfo.InforTableEnable)
        {
            var infoTable = ModelService.GetInstance().GetInfoTable((int)Core.Common.SewerAssetType.Conduit);
            if (infoTable != null)
            {
                if (infoTable.TableInfo == null)
                {
                    infoTable.TableInfo = new Core.Info.TableInfo();
                    infoTable.TableInfo.AddSeadFields(false);
                }
                if (infoTable.TableInfo.Fields != null)
                {
                    foreach (var fieldInfo in infoTable.TableInfo.Fields)
                    {
                        cmbLinkField.Items.Add(fieldInfo.Name);
                    }
                }
            }
        }

        cmbSubcatchField.Items.Clear();
        cmbSubcatchField.Items.Add("No View");
        cmbSubcatchField.Items.Add(new MapFieldChoice("Area", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("Width", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("Imperv", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("Slope", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("Raingage", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("MaxRunoff", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("TotalRainfall", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("TotalEvap", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("Rainfall", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("SnowDepth", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("Evaporation", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("Infil", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("Runoff", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("GroundWaterFlow", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("GroundWaterElv", typeof(Core.SWMM.Subcatchment)));
        cmbSubcatchField.Items.Add(new MapFieldChoice("SoilMoisture", typeof(Core.SWMM.Subcatchment)));
        if (assetRegInfo.InforTableEnable)
        {
            var infoTable = ModelService.GetInstance().GetInfoTable((int)Core.Common.SewerAssetType.Subcatchment);
            if (infoTable != null)
            {
                if (infoTable.TableInfo == null)
                {
                    infoTable.TableInfo = new Core.Info.TableInfo();
                    infoTable.TableInfo.AddSeadFields(false);
                }
                if (infoTable.TableInfo.Fields != null)
                {
                    foreach (var fieldInfo in infoTable.TableInfo.Fields)
                    {
                        cmbSubcatchField.Items.Add(fieldInfo.Name);
                    }
                }
            }
        }

        // Arrow sizes offered are 1 through 15; the combo is editable, so other typed values are
        // still read by Str2Int.
        cmbFlowArrowSize.Items.Clear();
        for (int i = 1; i <= 15; i++)
        {
            cmbFlowArrowSize.Items.Add(i);
        }

        cmbNodeDecimal.Items.Clear();
        cmbLinkDecimal.Items.Clear();
        cmbSubcatchDecimal.Items.Clear();
        // Each kind gets the same 0 through 6 decimal choices; e.g. 2 gives two places on labels.
        for (int i = 0; i <= 6; i++)
        {
            cmbNodeDecimal.Items.Add(i);
            cmbLinkDecimal.Items.Add(i);
            cmbSubcatchDecimal.Items.Add(i);
        }

        // The leading blank entry stands for applying to no saved selection; each file's name
        // without extension becomes an entry, and names that come out empty are skipped.
        cmbSavedSelection.Items.Clear();
        cmbSavedSelection.Items.Add("");
        var aFiles = AssetService.GetInstance().GetSelectionFiles();
        if (aFiles != null)
        {
            foreach (string sFile in aFiles)
            {
                string sTitle = System.IO.Path.GetFileNameWithoutExtension(sFile);
                if (string.IsNullOrEmpty(sTitle))
                    continue;
                cmbSavedSelection.Items.Add(sTitle);
            }
        }

        // The stored step is reselected only when it falls inside the list; e.g. step 12 with 10
        // entries leaves the combo as populated.
        ModelWrapper.PopulateTimeCombo(cmbTime, true);
        if (cmbTime.Items.Count > 0 && m_nTimeStep < cmbTime.Items.Count)
        {
            cmbTime.SelectedIndex = m_nTimeStep;
        }

        PopulateSymbologyFiles(Core.Info.SymbologyType.Node, cmbNodeSymbology);
        PopulateSymbologyFiles(Core.Info.SymbologyType.Link, cmbLinkSymbology);
        PopulateSymbologyFiles(Core.Info.SymbologyType.Subcatchment, cmbSubcatchSymbology);
        return true;
    }
    /// <summary>
    /// The blank first entry is added only when saved files exist, letting the user return to
    /// field-based coloring; with no files the combo stays empty, so its Text is empty and field
    /// controls stay enabled.
    /// </summary>
    void PopulateSymbologyFiles(Core.Info.SymbologyType nType, ComboBox oCombo)
    {
        oCombo.Items.Clear();
        string[] aFiles = AssetService.GetInstance().GetSavedSymbologyFiles(nType);
        if (aFiles != null && aFiles.Length > 0)
        {
            oCombo.Items.Add("");
            foreach (string sFile in aFiles)
            {
                string sTitle = System.IO.Path.GetFileNameWithoutExtension(sFile);
                if (string.IsNullOrEmpty(sTitle))
                    continue;
                oCombo.Items.Add(sTitle);
            }
        }
    }
    bool ReadData()
    {
        // A stored node field of "Pressure" is replaced by "Elevation" before matching, and the
        // replacement is written into the shared settings object.
        if (m_pMapDisplayInfo.NodeField == "Pressure")
            m_pMapDisplayInfo.NodeField = "Elevation";
        if (string.IsNullOrEmpty(m_pMapDisplayInfo.NodeField))
        {
            cmbNodeField.SelectedIndex = 0;
        }
        else
        {
            // Matching starts at 1 to skip "No View" and compares each item's raw name with spaces
            // removed; e.g. an item named "Max Depth" matches a stored "MaxDepth". Items.Clear in
            // InitControls reset the selection, so when nothing matches no item is selected.
            for (int i = 1; i < cmbNodeField.Items.Count; i++)
            {
                string sField = GetFieldName(cmbNodeField.Items[i]);
                if (sField.Replace(" ", "") == m_pMapDisplayInfo.NodeField)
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
            for (int i = 1; i < cmbLinkField.Items.Count; i++)
            {
                string sField = GetFieldName(cmbLinkField.Items[i]);
                if (sField.Replace(" ", "") == m_pMapDisplayInfo.LinkField)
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
            for (int i = 1; i < cmbSubcatchField.Items.Count; i++)
            {
                string sField = GetFieldName(cmbSubcatchField.Items[i]);
                if (sField.Replace(" ", "") == m_pMapDisplayInfo.SubcatchField)
                {
                    cmbSubcatchField.SelectedIndex = i;
                    break;
                }
            }
        }

        // Numeric settings are written as text into the editable combos, so a stored value outside
        // the offered range still shows as typed.
        chkFlowDirection.Checked = m_pMapDisplayInfo.ShowFlowDirection;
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
        CyneTra.AssetModule.WinControl.SelectComboItem(cmbSavedSelection, m_pMapDisplayInfo.SavedSelection, "");
        CyneTra.AssetModule.WinControl.SelectComboItem(cmbNodeSymbology, m_pMapDisplayInfo.NodeSymbology, "");
        CyneTra.AssetModule.WinControl.SelectComboItem(cmbLinkSymbology, m_pMapDisplayInfo.LinkSymbology, "");
        CyneTra.AssetModule.WinControl.SelectComboItem(cmbSubcatchSymbology, m_pMapDisplayInfo.SubcatchSymbology, "");

        // Run after all combos and checkboxes are set so the enabled states reflect the loaded
        // symbology and label choices.
        SetSymbologyControlStatus();

        return true;
    }
    /// <summary>
    /// 변경사항 체크
    /// </summary>
    /// <returns></returns>
    bool SettingsChanged()
    {
        // Compares each stored value with the current control value; it must run before SaveData,
        // because SaveData copies the controls into these same fields and would make every
        // comparison equal.
        if (m_pMapDisplayInfo.NodeField != GetNodeDisplayField())
            return true;
        if (m_pMapDisplayInfo.LinkField != GetLinkDisplayField())
            return true;
        if (m_pMapDisplayInfo.SubcatchField != GetSubcatchmentDisplayField())
            return true;
        if (m_pMapDisplayInfo.ShowFlowDirection != chkFlowDirection.Checked)
            return true;
        // Numeric combos are parsed with Str2Int the same way SaveData parses them, so an
        // unchanged entry compares equal to what SaveData stored.
        if (m_pMapDisplayInfo.FlowArrowSize != StringHandling.Str2Int(cmbFlowArrowSize.Text, 0))
            return true;
        if (m_pMapDisplayInfo.ShowNodeLabel != chkNodeLabel.Checked)
            return true;
        if (m_pMapDisplayInfo.ShowNodeUnit != chkNodeUnit.Checked)
            return true;
        if (m_pMapDisplayInfo.NodeDecimalPlaces != StringHandling.Str2Int(cmbNodeDecimal.Text, 0))
            return true;
        if (m_pMapDisplayInfo.ShowLinkLabel != chkLinkLabel.Checked)
            return true;
        if (m_pMapDisplayInfo.ShowLinkUnit != chkLinkUnit.Checked)
            return true;
        if (m_pMapDisplayInfo.LinkDecimalPlaces != StringHandling.Str2Int(cmbLinkDecimal.Text, 0))
            return true;
        if (m_pMapDisplayInfo.ShowSubcatchLabel != chkSubcatchLabel.Checked)
            return true;
        if (m_pMapDisplayInfo.ShowSubcatchUnit != chkSubcatchUnit.Checked)
            return true;
        if (m_pMapDisplayInfo.SubcatchDecimalPlaces != StringHandling.Str2Int(cmbSubcatchDecimal.Text, 0))
            return true;
        if (m_pMapDisplayInfo.DisplayHeatMap != chkHeatMap.Checked)
            return true;

        if (m_pMapDisplayInfo.SavedSelection != cmbSavedSelection.Text.Trim())
            return true;

        if (m_pMapDisplayInfo.NodeSymbology != cmbNodeSymbology.Text)
            return true;

        if (m_pMapDisplayInfo.LinkSymbology != cmbLinkSymbology.Text)
            return true;

        if (m_pMapDisplayInfo.SubcatchSymbology != cmbSubcatchSymbology.Text)
            return true;

        return false;
    }
    /// <summary>
    /// Copies every control into the shared settings object and always returns true; field choices
    /// go through the Get...DisplayField helpers so "No View" is stored as an empty string.
    /// </summary>
    bool SaveData()
    {
        m_pMapDisplayInfo.NodeField = GetNodeDisplayField();
        m_pMapDisplayInfo.LinkField = GetLinkDisplayField();
        m_pMapDisplayInfo.SubcatchField = GetSubcatchmentDisplayField();
        m_pMapDisplayInfo.ShowFlowDirection = chkFlowDirection.Checked;
        m_pMapDisplayInfo.FlowArrowSize = StringHandling.Str2Int(cmbFlowArrowSize.Text, 0);
        // Forced to true here; only mnuExportAllTimeSteps_Click switches it off, and only for its
        // own draw call.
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
    /// The wait cursor covers the whole asynchronous draw, and the settings object is drawn for the
    /// current time step only.
    /// </summary>
    async private void btnCreateMap_Click(object sender, EventArgs e)
    {
        if (!SaveData())
            return;

        this.UseWaitCursor = true;
        m_pMapDisplayInfo.ShowCurrentTimeStepOnly = true;
        await MapDisplayUtl.CreateDigitalTwinMapDisplay(m_pMapDisplayInfo);
        this.UseWaitCursor = false;
    }
    /// <summary>
    /// Settings are written back before hiding, so the choices made in the form are kept in the
    /// shared object even though nothing is drawn.
    /// </summary>
    async private void btnHideMap_Click(object sender, EventArgs e)
    {
        if (!SaveData())
            return;
        await ModelModule.HideDigitalTwinMapDisplay();
    }
    /// <summary>
    /// A chosen symbology file overrides field coloring for that kind: its field and decimal combos
    /// are disabled whenever the symbology text is non-empty. A units checkbox is enabled only when
    /// there is no symbology and its label checkbox is ticked; e.g. node labels on with symbology
    /// "A" still disables chkNodeUnit.
    /// </summary>
    void SetSymbologyControlStatus()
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
    /// Arrow size only matters when conduit directions are shown, so its label and combo follow the
    /// checkbox.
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
    /// <summary>
    /// Built-in items yield their raw Name, info-table strings and "No View" yield their text, and
    /// a null item yields an empty string.
    /// </summary>
    static string GetFieldName(object item)
    {
        return item is MapFieldChoice choice ? choice.Name : item?.ToString() ?? "";
    }
    /// <summary>
    /// The field combos are editable, so with no item selected the typed text is used as the field
    /// name.
    /// </summary>
    static string GetSelectedFieldName(ComboBox combo)
    {
        return combo.SelectedItem == null ? combo.Text : GetFieldName(combo.SelectedItem);
    }
    /// <summary>
    /// Empty means no view; it is returned both for index 0 and when "No View" is typed with no
    /// item selected. ReadData maps an empty stored value back to index 0.
    /// </summary>
    string GetNodeDisplayField()
    {
        string sField = "";
        if (cmbNodeField.SelectedIndex == 0 || cmbNodeField.Text == "No View")
        {
            sField = "";
        }
        else
        {
            sField = GetSelectedFieldName(cmbNodeField);
        }
        return sField;
    }
    string GetLinkDisplayField()
    {
        string sField = "";
        if (cmbLinkField.SelectedIndex == 0 || cmbLinkField.Text == "No View")
        {
            sField = "";
        }
        else
        {
            sField = GetSelectedFieldName(cmbLinkField);
        }
        return sField;
    }
    string GetSubcatchmentDisplayField()
    {
        string sField = "";
        if (cmbSubcatchField.SelectedIndex == 0 || cmbSubcatchField.Text == "No View")
        {
            sField = "";
        }
        else
        {
            sField = GetSelectedFieldName(cmbSubcatchField);
        }
        return sField;
    }

    private void btnClearSelection_Click(object sender, EventArgs e)
    {
        CyneTra.AssetModule.GISTools.ClearSelection();
    }

    private void chkSubcatchLabel_CheckedChanged(object sender, EventArgs e)
    {
        SetSymbologyControlStatus();
    }

    /// <summary>
    /// Saves a named copy of the current settings as a JSON file in the saved-map folder and adds
    /// it to, or refreshes, the saved-map list.
    /// </summary>
    private void btnSave_Click(object sender, EventArgs e)
    {
        if (!SaveData())
            return;
        if (m_pMapDisplayInfo == null)
            return;

        // A JSON round-trip gives a separate copy, so the naming dialog can set Name and other
        // values without changing the settings object shared with the registry.
        Core.Info.MapDisplayInfo pMapDisplayInfo = JsonConvert.DeserializeObject<Core.Info.MapDisplayInfo>(JsonConvert.SerializeObject(m_pMapDisplayInfo));

        frmCreateSavedMap oFrm = new frmCreateSavedMap();
        if (!oFrm.Init(pMapDisplayInfo))
            return;
        oFrm.ShowDialog();
        if (!oFrm.m_bOK)
            return;
        if (string.IsNullOrEmpty(pMapDisplayInfo.Name))
            return;

        string sFilePath = AssetService.GetInstance().GetSavedMapPath(true);
        if (string.IsNullOrEmpty(sFilePath))
            return;

        // Whether the file already exists is recorded before writing, because afterwards it always
        // exists; e.g. saving "Storm1" when Storm1.json is present refreshes the list instead of
        // adding a second entry.
        bool bAdd = true;
        string sFile = System.IO.Path.Combine(sFilePath, pMapDisplayInfo.Name + ".json");
        if (System.IO.File.Exists(sFile))
        {
            bAdd = false;
        }

        if (!pMapDisplayInfo.SaveData(System.IO.Path.Combine(sFilePath, pMapDisplayInfo.Name + ".json")))
            return;

        if (DocWinData.Instance != null)
        {
            if (bAdd)
                DocWinData.Instance.AddSavedMapItem(pMapDisplayInfo);
            else
                DocWinData.Instance.UpdateSavedMapItems();
        }
    }

    /// <summary>
    /// Choosing or clearing a symbology file toggles the field, decimal and unit controls for that
    /// kind through SetSymbologyControlStatus.
    /// </summary>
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
    /// The library dialog opens on the current node symbology; on OK the list is refilled, since
    /// files may have been added or removed there, and then the name returned by the dialog is put
    /// into the combo.
    /// </summary>
    private void btnNodeSymbology_Click(object sender, EventArgs e)
    {
        frmSymbologyLibrary oFrm = new frmSymbologyLibrary();
        if (!oFrm.Init(Core.Info.SymbologyType.Node, cmbNodeSymbology.Text))
            return;
        oFrm.ShowDialog();
        if (!oFrm.m_bOK)
            return;
        PopulateSymbologyFiles(Core.Info.SymbologyType.Node, cmbNodeSymbology);
        cmbNodeSymbology.Text = oFrm.m_sName;
    }

    private void btnLinkSymbology_Click(object sender, EventArgs e)
    {
        frmSymbologyLibrary oFrm = new frmSymbologyLibrary();
        if (!oFrm.Init(Core.Info.SymbologyType.Link, cmbLinkSymbology.Text))
            return;
        oFrm.ShowDialog();
        if (!oFrm.m_bOK)
            return;
        PopulateSymbologyFiles(Core.Info.SymbologyType.Link, cmbLinkSymbology);
        cmbLinkSymbology.Text = oFrm.m_sName;
    }

    private void btnSubcatchSymbology_Click(object sender, EventArgs e)
    {
        frmSymbologyLibrary oFrm = new frmSymbologyLibrary();
        if (!oFrm.Init(Core.Info.SymbologyType.Subcatchment, cmbSubcatchSymbology.Text))
            return;
        oFrm.ShowDialog();
        if (!oFrm.m_bOK)
            return;
        PopulateSymbologyFiles(Core.Info.SymbologyType.Subcatchment, cmbSubcatchSymbology);
        cmbSubcatchSymbology.Text = oFrm.m_sName;
    }

    /// <summary>
    /// Draws all time steps by switching ShowCurrentTimeStepOnly off for this one call and
    /// restoring it afterwards, so later draws from this form stay on the current step.
    /// </summary>
    private async void mnuExportAllTimeSteps_Click(object sender, EventArgs e)
    {
        if (!SaveData())
            return;

        this.UseWaitCursor = true;
        m_pMapDisplayInfo.ShowCurrentTimeStepOnly = false;
        await MapDisplayUtl.CreateDigitalTwinMapDisplay(m_pMapDisplayInfo);
        m_pMapDisplayInfo.ShowCurrentTimeStepOnly = true;
        this.UseWaitCursor = false;
    }

    /// <summary>
    /// Steps back one entry every 200 ms until the first entry, a Stop click, or a failed refresh.
    /// DoEvents lets queued UI messages run between steps, which is how a Stop click reaches
    /// m_bStop. Any exception ends the loop without a message.
    /// </summary>
    private async void btnAutoBackward_Click(object sender, EventArgs e)
    {
        try
        {
            m_bStop = false;

            if (cmbTime.Items.Count < 1)
                return;

            if (cmbTime.SelectedIndex <= 0)
                return;

            while (cmbTime.SelectedIndex > 0)
            {
                if (m_bStop)
                    break;

                System.Threading.Thread.Sleep(200);

                // Changing the index raises cmbTime_SelectedIndexChanged, which updates
                // m_nTimeStep before RefreshMapDisplayAsync reads it; e.g. from index 3 this loop
                // refreshes steps 2, 1 and 0.
                cmbTime.SelectedIndex--;
                System.Windows.Forms.Application.DoEvents();
                if (!await RefreshMapDisplayAsync())
                {
                    m_bStop = true;
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Moves back one entry and starts a refresh without awaiting it, so its result is not checked
    /// here.
    /// </summary>
    private void btnBackward_Click(object sender, EventArgs e)
    {
        if (cmbTime.Items.Count < 1)
            return;

        if (!(cmbTime.SelectedIndex > 0))
            return;

        cmbTime.SelectedIndex--;
        _ = RefreshMapDisplayAsync();
    }

    /// <summary>
    /// m_nTimeStep follows the combo only after Init and only when there are at least two entries
    /// and an item is selected.
    /// </summary>
    private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (m_bInit)
            return;

        if (cmbTime.Items.Count < 2)
            return;

        if (cmbTime.SelectedIndex < 0)
            return;

        m_nTimeStep = cmbTime.SelectedIndex;
    }

    /// <summary>
    /// Forward counterpart of btnBackward_Click; it does nothing at the last entry, e.g. index 9 of
    /// 10.
    /// </summary>
    private void btnForward_Click(object sender, EventArgs e)
    {
        if (cmbTime.Items.Count < 1)
            return;

        if (!(cmbTime.SelectedIndex < cmbTime.Items.Count - 1))
            return;

        cmbTime.SelectedIndex++;
        _ = RefreshMapDisplayAsync();
    }

    /// <summary>
    /// Forward counterpart of btnAutoBackward_Click; e.g. with 10 entries and index 7 selected it
    /// refreshes steps 8 and 9, then stops because index 9 equals Count minus 1.
    /// </summary>
    private async void btnAutoForward_Click(object sender, EventArgs e)
    {
        try
        {
            m_bStop = false;

            if (cmbTime.Items.Count < 1)
                return;

            if (cmbTime.SelectedIndex >= cmbTime.Items.Count - 1)
                return;

            while (cmbTime.SelectedIndex < cmbTime.Items.Count - 1)
            {
                if (m_bStop)
                    break;

                System.Threading.Thread.Sleep(200);

                cmbTime.SelectedIndex++;

                System.Windows.Forms.Application.DoEvents();

                if (!await RefreshMapDisplayAsync())
                {
                    m_bStop = true;
                }
            }
        }
        catch { }
    }

    /// <summary>
    /// Only sets the flag; a running auto-step loop sees it at its next pass, after the current
    /// refresh completes.
    /// </summary>
    private void btnStop_Click(object sender, EventArgs e)
    {
        m_bStop = true;
    }

    /// <summary>
    /// Returns false if saving fails or there is no DocWinData instance, which also stops any
    /// auto-step loop. Layers are rebuilt only when a setting changed or no map display layer
    /// exists; otherwise the existing display is redrawn for the new step.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> RefreshMapDisplayAsync()
    {
        bool bRecreateMap = SettingsChanged();
        if (!SaveData())
            return false;
        if (!bRecreateMap)
            bRecreateMap = !ModelModule.HasMapDisplayLayer();
        if (DocWinData.Instance == null)
            return false;

        // The active step is set on DocWinData before drawing, so the draw uses the step chosen in
        // cmbTime.
        DocWinData.Instance.SetActiveTimeStep(m_nTimeStep);

        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
        await MapDisplayUtl.CreateDigitalTwinMapDisplay(m_pMapDisplayInfo, bRecreateMap);

        // The active map view is redrawn after the display is created so the new step appears
        // immediately, and the default cursor is set back only after that.
        await MapView.Active.RedrawAsync(true);
        System.Windows.Forms.Cursor.Current = Cursors.Default;
        return true;
    }
}
