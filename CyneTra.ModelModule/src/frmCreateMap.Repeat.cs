/*
 * A settings dialog for the digital twin map display, built on a MapDisplayInfo object that Init
 * takes from the asset registration data, or creates new when that data holds none. Init fills the
 * field, decimal, arrow-size, saved-selection, time and symbology lists, then ReadData copies the
 * stored settings into the controls. SaveData writes the controls back into the same field, and
 * the create, export, save and time-step actions all call it before they hand the object to
 * MapDisplayUtl.CreateDigitalTwinMapDisplay or to a saved-map file. The time combo and the
 * auto-play loops share m_nTimeStep and m_bStop with RefreshMapDisplayAsync. The public Semantic
 * methods let other code read and drive the same controls and handlers without the mouse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.AssetModule;
using System.IO;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;

namespace CyneTra.ModelModule
{
    public partial class frmCreateMap : System.Windows.Forms.Form
    {
        /// <summary>
        /// Settings edited by this form; null until Init runs, and SaveData, ReadData and
        /// SettingsChanged all read or write it, so Init must come first.
        /// </summary>
        private CyneTra.Core.Info.MapDisplayInfo? m_pMapDisplayInfo = null;
        /// <summary>
        /// Index into cmbTime of the step to show; set by Init and by cmbTime_SelectedIndexChanged,
        /// and passed to DocWinData.SetActiveTimeStep on each refresh.
        /// </summary>
        private int m_nTimeStep = 0;
        /// <summary>
        /// True only while Init runs, so that cmbTime_SelectedIndexChanged ignores the selection
        /// InitControls makes while it fills the time list.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Cancel flag for the auto-play loops: btnStop_Click or a failed refresh sets it, and each
        /// loop clears it when it starts.
        /// </summary>
        private bool m_bStop = false;
        public frmCreateMap()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Returns false when there is no AssetRegInfo or a fill step fails; otherwise the controls
        /// show the stored settings for time step nTimeStep.
        /// </summary>
        public bool Init(int nTimeStep)
        {
            m_nTimeStep = nTimeStep;
            m_bInit = true;
            AssetRegInfo assetRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return false;
            //读取所有定义值
            m_pMapDisplayInfo = assetRegInfo.MapDisplayInfo;
            if (m_pMapDisplayInfo == null) m_pMapDisplayInfo = new MapDisplayInfo();

            // ReadData runs only after InitControls, because it selects stored field names among
            // the items InitControls adds.
            bool bOK = this.InitControls();
            if (bOK) bOK = this.ReadData();

            m_bInit = false;
            return bOK;
        }
        /// <summary>
        /// Fills every list control; the node and link lists depend on the current trace list, MSX
        /// species and info tables, so their item order and count vary between models.
        /// </summary>
        private bool InitControls()
        {
            AssetRegInfo assetRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return false;
            List<string> m_tracelist = CyneTra.AssetModule.ModelWrapper.GetTraceList();
            Dictionary<string, double> m_msxlist = CyneTra.AssetModule.ModelWrapper.GetMSXList();

            //Node Field
            cmbNodeField.Items.Clear();
            // Index 0 must stay "No View": ReadData selects it for an empty stored field, and
            // GetNodeDisplayField turns index 0 back into an empty field name.
            cmbNodeField.Items.Add("No View");
            cmbNodeField.Items.Add("Demand");
            cmbNodeField.Items.Add("Head");
            cmbNodeField.Items.Add("Pressure");

            // One quality item per trace, so traces A and B give "Quality (A)" and "Quality (B)";
            // with no traces a single plain "Quality" item is added.
            if (m_tracelist != null && m_tracelist.Count > 0)
            {
                for (int k = 0; k < m_tracelist.Count; k++)
                {
                    cmbNodeField.Items.Add("Quality (" + m_tracelist[k] + ")");
                }
            }
            else
            {
                cmbNodeField.Items.Add("Quality");
            }
            cmbNodeField.Items.Add("Elevation");
            cmbNodeField.Items.Add("Base Demand");
            cmbNodeField.Items.Add("Init Quality");
            cmbNodeField.Items.Add("Fireflow Safety Rating");
            cmbNodeField.Items.Add("Fireflow Dmd");
            cmbNodeField.Items.Add("Available Fireflow");
            cmbNodeField.Items.Add("Fireflow Res Pressure");
            cmbNodeField.Items.Add("Max Fireflow");
            cmbNodeField.Items.Add("Min Demand");
            cmbNodeField.Items.Add("Max Demand");
            cmbNodeField.Items.Add("Avg Demand");
            cmbNodeField.Items.Add("Min Head");
            cmbNodeField.Items.Add("Max Head");
            cmbNodeField.Items.Add("Avg Head");
            cmbNodeField.Items.Add("Min Pressure");
            cmbNodeField.Items.Add("Max Pressure");
            cmbNodeField.Items.Add("Avg Pressure");
            cmbNodeField.Items.Add("Pressure Delta");
            cmbNodeField.Items.Add("Min Quality");
            cmbNodeField.Items.Add("Max Quality");
            cmbNodeField.Items.Add("Avg Quality");
            // All plain MSX items come first, then three statistics per species: for A and B the
            // order is "MSX (A)", "MSX (B)", "MSX (A) - Min", "MSX (A) - Max", "MSX (A) - Avg",
            // then B's three.
            if (m_msxlist != null && m_msxlist.Count > 0)
            {
                foreach (KeyValuePair<string, double> m in m_msxlist)
                {
                    cmbNodeField.Items.Add("MSX (" + m.Key + ")");
                }

                foreach (KeyValuePair<string, double> m in m_msxlist)
                {
                    cmbNodeField.Items.Add("MSX (" + m.Key + ") - Min");
                    cmbNodeField.Items.Add("MSX (" + m.Key + ") - Max");
                    cmbNodeField.Items.Add("MSX (" + m.Key + ") - Avg");
                }
            }
            cmbNodeField.Items.Add("Surge Max Head");
            cmbNodeField.Items.Add("Surge Max Pressure");
            cmbNodeField.Items.Add("Surge Min Head");
            cmbNodeField.Items.Add("Surge Min Pressure");
            cmbNodeField.Items.Add("Surge Avg Head");
            cmbNodeField.Items.Add("Surge Avg Pressure");
            if (assetRegInfo.InforTableEnable)
            {
                // Info table 0 supplies the extra node fields; a table with no TableInfo gets one
                // created and filled by AddSeadFields here, which changes that InfoTable itself
                // before its field names are listed.
                InfoTable pInfoTable = CyneTra.Application.ModelService.GetInstance().GetInfoTable(0);
                if (pInfoTable != null)
                {
                    if (pInfoTable.TableInfo == null)
                    {
                        pInfoTable.TableInfo = new TableInfo();
                        pInfoTable.TableInfo.AddSeadFields();
                    }
                    if (pInfoTable.TableInfo.Fields != null)
                    {
                        foreach (FieldInfo field in pInfoTable.TableInfo.Fields)
                        {
                            cmbNodeField.Items.Add(field.Name);
                        }
                    }
                }
            }

            //Link Field
            cmbLinkField.Items.Clear();
            cmbLinkField.Items.Add("No View");
            cmbLinkField.Items.Add("Flow");
            cmbLinkField.Items.Add("Velocity");
            cmbLinkField.Items.Add("Headloss");
            cmbLinkField.Items.Add("UnitHeadloss");
            cmbLinkField.Items.Add("Status");

            if (m_tracelist != null && m_tracelist.Count > 0)
            {
                for (int k = 0; k < m_tracelist.Count; k++)
                {
                    cmbLinkField.Items.Add("Quality (" + m_tracelist[k] + ")");
                }
            }
            else
            {
                cmbLinkField.Items.Add("Quality");
            }
            cmbLinkField.Items.Add("ImpactedDemand");
            cmbLinkField.Items.Add("Type");
            cmbLinkField.Items.Add("Length");
            cmbLinkField.Items.Add("Diameter");
            cmbLinkField.Items.Add("Roughness");
            cmbLinkField.Items.Add("Min Flow");
            cmbLinkField.Items.Add("Max Flow");
            cmbLinkField.Items.Add("Avg Flow");
            cmbLinkField.Items.Add("Min Velocity");
            cmbLinkField.Items.Add("Max Velocity");
            cmbLinkField.Items.Add("Avg Velocity");
            cmbLinkField.Items.Add("Min Unit Headloss");
            cmbLinkField.Items.Add("Max Unit Headloss");
            cmbLinkField.Items.Add("Avg Unit Headloss");
            cmbLinkField.Items.Add("Min Pressure");
            cmbLinkField.Items.Add("Max Pressure");
            cmbLinkField.Items.Add("Avg Pressure");
            cmbLinkField.Items.Add("Min Quality");
            cmbLinkField.Items.Add("Max Quality");
            cmbLinkField.Items.Add("Avg Quality");
            cmbLinkField.Items.Add("Direction Changes");

            if (m_msxlist != null && m_msxlist.Count > 0)
            {
                foreach (KeyValuePair<string, double> m in m_msxlist)
                {
                    cmbLinkField.Items.Add("MSX (" + m.Key + ")");
                }

                foreach (KeyValuePair<string, double> m in m_msxlist)
                {
                    cmbLinkField.Items.Add("MSX (" + m.Key + ") - Min");
                    cmbLinkField.Items.Add("MSX (" + m.Key + ") - Max");
                    cmbLinkField.Items.Add("MSX (" + m.Key + ") - Avg");
                }
            }

            cmbLinkField.Items.Add("Surge Max Flow");
            cmbLinkField.Items.Add("Surge Max Velocity");
            cmbLinkField.Items.Add("Surge Min Flow");
            cmbLinkField.Items.Add("Surge Min Velocity");
            cmbLinkField.Items.Add("Surge Avg Flow");
            cmbLinkField.Items.Add("Surge Avg Velocity");
            if (assetRegInfo.InforTableEnable)
            {
                // Info table 5 supplies the extra link fields, with the same step that creates a
                // missing TableInfo.
                InfoTable pInfoTable = CyneTra.Application.ModelService.GetInstance().GetInfoTable(5);
                if (pInfoTable != null)
                {
                    if (pInfoTable.TableInfo == null)
                    {
                        pInfoTable.TableInfo = new TableInfo();
                        pInfoTable.TableInfo.AddSeadFields();
                    }
                    if (pInfoTable.TableInfo.Fields != null)
                    {
                        foreach (FieldInfo field in pInfoTable.TableInfo.Fields)
                        {
                            cmbLinkField.Items.Add(field.Name);
                        }
                    }
                }
            }

            //Flow Arrow Size
            cmbFlowArrowSize.Items.Clear();
            // Arrow sizes 1 to 15 are stored as int items; SetSemanticValue still matches them by
            // their text, as "5".
            for (int k = 1; k <= 15; k++)
            {
                cmbFlowArrowSize.Items.Add(k);
            }

            cmbNodeDecimal.Items.Clear();
            cmbLinkDecimal.Items.Clear();
            // Both decimal lists offer 0 to 6 places.
            for (int k = 0; k <= 6; k++)
            {
                cmbNodeDecimal.Items.Add(k);
                cmbLinkDecimal.Items.Add(k);
            }

            //Saved Selection
            cmbSavedSelection.Items.Clear();
            // The leading blank item means no saved selection; SaveData then stores an empty,
            // trimmed string.
            cmbSavedSelection.Items.Add("");
            string[] names = CyneTra.Application.AssetService.GetInstance().GetSelectionFiles();
            if (names != null)
            {
                foreach (string name in names)
                {
                    string fileTitle = Path.GetFileNameWithoutExtension(name);
                    if (string.IsNullOrEmpty(fileTitle))
                    {
                        continue;
                    }
                    cmbSavedSelection.Items.Add(fileTitle);
                }
            }

            //Time
            CyneTra.AssetModule.ModelWrapper.PopulateTimeCombo(cmbTime, true);
            // The step passed to Init is selected only when it lies inside the list; otherwise the
            // selection PopulateTimeCombo left stays in place.
            if (cmbTime.Items.Count > 0 && m_nTimeStep < cmbTime.Items.Count)
            {
                cmbTime.SelectedIndex = m_nTimeStep;
            }

            //Node Symbology
            this.PopulateSymbologyFiles(SymbologyType.Node, cmbNodeSymbology);

            //Link Symbology
            this.PopulateSymbologyFiles(SymbologyType.Link, cmbLinkSymbology);

            return true;
        }
        /// <summary>
        /// Lists the saved symbology files of one type by file name without extension. With no
        /// files the combo stays empty and gets no blank item; otherwise a blank item comes first,
        /// so an empty Text always means that no symbology is used.
        /// </summary>
        private void PopulateSymbologyFiles(SymbologyType nType, ComboBox oCombo)
        {
            oCombo.Items.Clear();
            string[] names = CyneTra.Application.AssetService.GetInstance().GetSavedSymbologyFiles(nType);
            if (names == null || names.Length == 0)
            {
                return;
            }
            oCombo.Items.Add("");
            foreach (string name in names)
            {
                string fileTitle = Path.GetFileNameWithoutExtension(name);
                if (string.IsNullOrEmpty(fileTitle))
                {
                    continue;
                }
                oCombo.Items.Add(fileTitle);
            }
        }
        /// <summary>
        /// Selects the stored field names in the combos by comparing each item with its spaces
        /// removed, except for MSX items, which keep their spaces. An item that matches nothing
        /// leaves no selection, since the lists were just cleared and refilled.
        /// </summary>
        private bool ReadData()
        {
            //Node Field
            if (string.IsNullOrEmpty(m_pMapDisplayInfo.NodeField))
            {
                this.cmbNodeField.SelectedIndex = 0;
            }
            else
            {
                // Three stored node names differ from their item text; they are mapped here so
                // that, for example, "FireResPressure" is compared as "FireflowResPressure", which
                // matches "Fireflow Res Pressure" once its spaces are removed.
                string strNodeField = m_pMapDisplayInfo.NodeField;
                if (strNodeField == "FireResPressure") strNodeField = "FireflowResPressure";
                else if (strNodeField == "MaxFFlow") strNodeField = "MaxFireflow";
                else if (strNodeField == "FireSaftyRating") strNodeField = "FireflowSafetyRating";
                // The loop starts at 1 so "No View" is never chosen by name.
                for (int k = 1; k < this.cmbNodeField.Items.Count; k++)
                {
                    string item = cmbNodeField.Items[k].ToString();
                    if (item.IndexOf("MSX") < 0)
                    {
                        item = item.Replace(" ", "");
                    }
                    if (item == strNodeField)
                    {
                        this.cmbNodeField.SelectedIndex = k;
                        break;
                    }
                }
            }

            //Link Field
            if (string.IsNullOrEmpty(m_pMapDisplayInfo.LinkField))
            {
                this.cmbLinkField.SelectedIndex = 0;
            }
            else
            {
                // Link names have no renames, so "DirectionChanges" matches the item "Direction
                // Changes".
                for (int k = 1; k < this.cmbLinkField.Items.Count; k++)
                {
                    string item = cmbLinkField.Items[k].ToString();
                    if (item.IndexOf("MSX") < 0)
                    {
                        item = item.Replace(" ", "");
                    }
                    if (item == m_pMapDisplayInfo.LinkField)
                    {
                        this.cmbLinkField.SelectedIndex = k;
                        break;
                    }
                }
            }

            // The numeric settings are written as Text, so a stored value that is not in a list
            // still shows in the combo.
            this.chkFlowDirection.Checked = m_pMapDisplayInfo.ShowFlowDirection;
            this.cmbFlowArrowSize.Text = m_pMapDisplayInfo.FlowArrowSize.ToString();
            this.chkNodeLabel.Checked = m_pMapDisplayInfo.ShowNodeLabel;
            this.chkNodeUnit.Checked = m_pMapDisplayInfo.ShowNodeUnit;
            this.cmbNodeDecimal.Text = m_pMapDisplayInfo.NodeDecimalPlaces.ToString();
            this.chkLinkLabel.Checked = m_pMapDisplayInfo.ShowLinkLabel;
            this.chkLinkUnit.Checked = m_pMapDisplayInfo.ShowLinkUnit;
            this.cmbLinkDecimal.Text = m_pMapDisplayInfo.LinkDecimalPlaces.ToString();
            this.chkHeatMap.Checked = m_pMapDisplayInfo.DisplayHeatMap;
            CyneTra.AssetModule.WinControl.SelectComboItem(this.cmbSavedSelection, m_pMapDisplayInfo.SavedSelection, "");
            CyneTra.AssetModule.WinControl.SelectComboItem(this.cmbNodeSymbology, m_pMapDisplayInfo.NodeSymbology, "");
            CyneTra.AssetModule.WinControl.SelectComboItem(this.cmbLinkSymbology, m_pMapDisplayInfo.LinkSymbology, "");
            // Runs last, because the enabled states depend on both the symbology combos and the
            // label check boxes set above.
            this.SetSymbologyControlStatus();
            return true;
        }
        /// <summary>
        /// Compares each stored value with the value SaveData would write from the controls,
        /// converting it the same way, and returns true at the first difference. It has to run
        /// before SaveData, which overwrites the stored values so that they always match
        /// afterwards; ShowCurrentTimeStepOnly is not compared.
        /// </summary>
        private bool SettingsChanged()
        {
            if (m_pMapDisplayInfo.NodeField != GetNodeDisplayField()) return true;
            if (m_pMapDisplayInfo.LinkField != GetLinkDisplayField()) return true;
            if (m_pMapDisplayInfo.ShowFlowDirection != this.chkFlowDirection.Checked) return true;
            if (m_pMapDisplayInfo.FlowArrowSize != CyneTra.Core.Utl.StringHandling.Str2Int(this.cmbFlowArrowSize.Text, 0)) return true;
            if (m_pMapDisplayInfo.ShowNodeLabel != this.chkNodeLabel.Checked) return true;
            if (m_pMapDisplayInfo.ShowNodeUnit != this.chkNodeUnit.Checked) return true;
            if (m_pMapDisplayInfo.NodeDecimalPlaces != CyneTra.Core.Utl.StringHandling.Str2Int(this.cmbNodeDecimal.Text, 0)) return true;
            if (m_pMapDisplayInfo.ShowLinkLabel != this.chkLinkLabel.Checked) return true;
            if (m_pMapDisplayInfo.ShowLinkUnit != this.chkLinkUnit.Checked) return true;
            if (m_pMapDisplayInfo.LinkDecimalPlaces != CyneTra.Core.Utl.StringHandling.Str2Int(this.cmbLinkDecimal.Text, 0)) return true;
            if (m_pMapDisplayInfo.DisplayHeatMap != this.chkHeatMap.Checked) return true;
            if (m_pMapDisplayInfo.SavedSelection != this.cmbSavedSelection.Text.Trim()) return true;
            if (m_pMapDisplayInfo.NodeSymbology != this.cmbNodeSymbology.Text) return true;
            if (m_pMapDisplayInfo.LinkSymbology != this.cmbLinkSymbology.Text) return true;
            return false;
        }
        /// <summary>
        /// Turns the selected node item into its stored field name. Index 0 or "No View" gives "";
        /// "Fireflow Res Pressure" gives "FireResPressure"; "Avg Head" gives "AvgHead"; "MSX (A) -
        /// Max" is kept as shown. This undoes the renames in ReadData, so a value can be saved and
        /// read back.
        /// </summary>
        private string GetNodeDisplayField()
        {
            string strNodeField = "";
            if (this.cmbNodeField.SelectedIndex == 0 || this.cmbNodeField.Text == "No View")
            {
                strNodeField = "";
            }
            else
            {
                strNodeField = this.cmbNodeField.Text;
                if (strNodeField == "Fireflow Res Pressure") strNodeField = "FireResPressure";
                else if (strNodeField == "Max Fireflow") strNodeField = "MaxFFlow";
                else if (strNodeField == "Fireflow Safety Rating") strNodeField = "FireSaftyRating";
                // Info table field names lose their spaces under this rule too.
                if (strNodeField.IndexOf("MSX") < 0) strNodeField = strNodeField.Replace(" ", "");
            }
            return strNodeField;
        }
        /// <summary>
        /// Same rule for links without renames: "Unit Headloss"-style items lose spaces, MSX items
        /// do not, and "No View" or index 0 gives "".
        /// </summary>
        private string GetLinkDisplayField()
        {
            string strLinkField = "";
            if (this.cmbLinkField.SelectedIndex == 0 || this.cmbLinkField.Text == "No View")
            {
                strLinkField = "";
            }
            else
            {
                strLinkField = this.cmbLinkField.Text;
                if (strLinkField.IndexOf("MSX") < 0) strLinkField = strLinkField.Replace(" ", "");
            }
            return strLinkField;
        }
        /// <summary>
        /// Copies every control back into m_pMapDisplayInfo and always returns true; callers still
        /// check the result before they go on.
        /// </summary>
        private bool SaveData()
        {
            m_pMapDisplayInfo.NodeField = GetNodeDisplayField();
            m_pMapDisplayInfo.LinkField = GetLinkDisplayField();

            m_pMapDisplayInfo.ShowFlowDirection = this.chkFlowDirection.Checked;
            m_pMapDisplayInfo.FlowArrowSize = CyneTra.Core.Utl.StringHandling.Str2Int(this.cmbFlowArrowSize.Text, 0);
            // Reset to true on every save, so mnuExportAllTimeSteps_Click has to set it to false
            // after calling this.
            m_pMapDisplayInfo.ShowCurrentTimeStepOnly = true;
            m_pMapDisplayInfo.ShowNodeLabel = this.chkNodeLabel.Checked;
            m_pMapDisplayInfo.ShowNodeUnit = this.chkNodeUnit.Checked;
            m_pMapDisplayInfo.NodeDecimalPlaces = CyneTra.Core.Utl.StringHandling.Str2Int(this.cmbNodeDecimal.Text, 0);
            m_pMapDisplayInfo.ShowLinkLabel = this.chkLinkLabel.Checked;
            m_pMapDisplayInfo.ShowLinkUnit = this.chkLinkUnit.Checked;
            m_pMapDisplayInfo.LinkDecimalPlaces = CyneTra.Core.Utl.StringHandling.Str2Int(this.cmbLinkDecimal.Text, 0);
            m_pMapDisplayInfo.DisplayHeatMap = this.chkHeatMap.Checked;
            m_pMapDisplayInfo.SavedSelection = this.cmbSavedSelection.Text.Trim();
            m_pMapDisplayInfo.NodeSymbology = this.cmbNodeSymbology.Text;
            m_pMapDisplayInfo.LinkSymbology = this.cmbLinkSymbology.Text;
            return true;
        }

        #region 控件事件
        /// <summary>
        /// Returns the visible control text, not the stored field names, so Nodes is for example
        /// "Avg Head" rather than "AvgHead". IsBusy mirrors UseWaitCursor, which CreateMapAsync
        /// keeps on while a map is being built, and each option list turns a null item into "".
        /// </summary>
        public MapDisplaySemanticState ReadSemanticState() {
            return new MapDisplaySemanticState {
                Nodes = cmbNodeField.Text, Links = cmbLinkField.Text,
                NodeDecimals = StringHandling.Str2Int(cmbNodeDecimal.Text, 0), LinkDecimals = StringHandling.Str2Int(cmbLinkDecimal.Text, 0),
                NodeLabels = chkNodeLabel.Checked, LinkLabels = chkLinkLabel.Checked, NodeUnits = chkNodeUnit.Checked, LinkUnits = chkLinkUnit.Checked,
                NodeSymbology = cmbNodeSymbology.Text, LinkSymbology = cmbLinkSymbology.Text, FlowDirections = chkFlowDirection.Checked,
                FlowArrowSize = StringHandling.Str2Int(cmbFlowArrowSize.Text, 0), HeatMap = chkHeatMap.Checked, SavedSelection = cmbSavedSelection.Text,
                Time = cmbTime.Text, IsBusy = UseWaitCursor,
                NodeOptions = cmbNodeField.Items.Cast<object>().Select(item => item?.ToString() ?? "").ToArray(),
                LinkOptions = cmbLinkField.Items.Cast<object>().Select(item => item?.ToString() ?? "").ToArray(),
                NodeSymbologyOptions = cmbNodeSymbology.Items.Cast<object>().Select(item => item?.ToString() ?? "").ToArray(),
                LinkSymbologyOptions = cmbLinkSymbology.Items.Cast<object>().Select(item => item?.ToString() ?? "").ToArray(),
                FlowArrowSizeOptions = cmbFlowArrowSize.Items.Cast<object>().Select(item => item?.ToString() ?? "").ToArray(),
                SavedSelectionOptions = cmbSavedSelection.Items.Cast<object>().Select(item => item?.ToString() ?? "").ToArray(),
                TimeOptions = cmbTime.Items.Cast<object>().Select(item => item?.ToString() ?? "").ToArray()
            };
        }
        /// <summary>
        /// Sets one control by element id. The decimal values go in as free text with no check
        /// against the list, the booleans go through Convert.ToBoolean, and an unknown id throws
        /// InvalidOperationException.
        /// </summary>
        public void SetSemanticValue(string elementId, object value) {
            switch (elementId) {
                case "nodes": SelectComboText(cmbNodeField, value?.ToString() ?? ""); break;
                case "links": SelectComboText(cmbLinkField, value?.ToString() ?? ""); break;
                case "nodeDecimals": cmbNodeDecimal.Text = value?.ToString() ?? ""; break;
                case "linkDecimals": cmbLinkDecimal.Text = value?.ToString() ?? ""; break;
                // Setting Checked raises the CheckedChanged handlers when the value changes, so
                // the enabled states follow as they would after a click.
                case "nodeLabels": chkNodeLabel.Checked = Convert.ToBoolean(value); break;
                case "linkLabels": chkLinkLabel.Checked = Convert.ToBoolean(value); break;
                case "nodeUnits": chkNodeUnit.Checked = Convert.ToBoolean(value); break;
                case "linkUnits": chkLinkUnit.Checked = Convert.ToBoolean(value); break;
                // SetSymbologyControlStatus is called directly because an empty value that clears
                // only Text may not raise SelectedIndexChanged.
                case "nodeSymbology": SelectOptionalComboText(cmbNodeSymbology, value?.ToString() ?? ""); SetSymbologyControlStatus(); break;
                case "linkSymbology": SelectOptionalComboText(cmbLinkSymbology, value?.ToString() ?? ""); SetSymbologyControlStatus(); break;
                case "flowDirections": chkFlowDirection.Checked = Convert.ToBoolean(value); break;
                case "flowArrowSize": SelectComboText(cmbFlowArrowSize, value?.ToString() ?? ""); break;
                case "heatMap": chkHeatMap.Checked = Convert.ToBoolean(value); break;
                case "savedSelection": SelectComboText(cmbSavedSelection, value?.ToString() ?? ""); break;
                case "time": SelectToolStripComboText(cmbTime, value?.ToString() ?? ""); break;
                default: throw new InvalidOperationException($"Unsupported Digital Twin Map Display element '{elementId}'.");
            }
        }
        /// <summary>
        /// Awaits the whole map build, unlike InvokeCreateSemanticMap, which goes through the async
        /// void handler and returns at its first await.
        /// </summary>
        public async System.Threading.Tasks.Task CreateSemanticMapAsync() { await CreateMapAsync(); }
        public void InvokeCreateSemanticMap() { btnCreateMap_Click(btnCreateMap, EventArgs.Empty); }
        /// <summary>
        /// Calls the click handlers directly. The async ones, createMap, exportAllTimeSteps,
        /// autoBackward and autoForward, return to the caller before their work ends.
        /// </summary>
        public void InvokeSemanticCommand(string elementId) {
            switch (elementId) {
                case "createMap": btnCreateMap_Click(btnCreateMap, EventArgs.Empty); break;
                case "save": btnSave_Click(btnSave, EventArgs.Empty); break;
                case "clearSelection": btnClearSelection_Click(btnClearSelection, EventArgs.Empty); break;
                case "clearMap": btnHideMap_Click(btnClearMap, EventArgs.Empty); break;
                case "editNodeSymbology": btnNodeSymbology_Click(btnNodeSymbology, EventArgs.Empty); break;
                case "editLinkSymbology": btnLinkSymbology_Click(btnLinkSymbology, EventArgs.Empty); break;
                // The sender is not used by the export handler, so btnCreateMap stands in for the
                // menu item.
                case "exportAllTimeSteps": mnuExportAllTimeSteps_Click(btnCreateMap, EventArgs.Empty); break;
                case "autoBackward": btnAutoBackward_Click(btnAutoBackward, EventArgs.Empty); break;
                case "backward": btnBackward_Click(btnBackward, EventArgs.Empty); break;
                case "forward": btnForward_Click(btnForward, EventArgs.Empty); break;
                case "autoForward": btnAutoForward_Click(btnAutoForward, EventArgs.Empty); break;
                case "stop": btnStop_Click(btnStop, EventArgs.Empty); break;
                default: throw new InvalidOperationException($"Unsupported Digital Twin Map Display command '{elementId}'.");
            }
        }
        public void CloseSemanticDialog() { Close(); }
        /// <summary>
        /// Selects the first item whose text equals the given text, ignoring case, so "no view"
        /// selects "No View". Empty text with no match clears Text; any other unmatched text
        /// throws.
        /// </summary>
        private static void SelectComboText(ComboBox comboBox, string text) {
            foreach (var item in comboBox.Items)
                if (string.Equals(item?.ToString(), text, StringComparison.OrdinalIgnoreCase)) { comboBox.SelectedItem = item; return; }
            if (string.IsNullOrEmpty(text)) comboBox.Text = ""; else throw new InvalidOperationException($"Value '{text}' is not available for {comboBox.Name}.");
        }
        /// <summary>
        /// Same matching, clearing and throwing as SelectComboText; the symbology cases use this
        /// one.
        /// </summary>
        private static void SelectOptionalComboText(ComboBox comboBox, string text) {
            foreach (var item in comboBox.Items)
                if (string.Equals(item?.ToString(), text, StringComparison.OrdinalIgnoreCase)) { comboBox.SelectedItem = item; return; }
            if (string.IsNullOrEmpty(text)) comboBox.Text = ""; else throw new InvalidOperationException($"Value '{text}' is not available for {comboBox.Name}.");
        }
        /// <summary>
        /// Same matching for the tool-strip time combo; selecting an item raises
        /// cmbTime_SelectedIndexChanged, which updates m_nTimeStep.
        /// </summary>
        private static void SelectToolStripComboText(ToolStripComboBox comboBox, string text) {
            foreach (var item in comboBox.Items)
                if (string.Equals(item?.ToString(), text, StringComparison.OrdinalIgnoreCase)) { comboBox.SelectedItem = item; return; }
            if (string.IsNullOrEmpty(text)) comboBox.Text = ""; else throw new InvalidOperationException($"Value '{text}' is not available for {comboBox.Name}.");
        }
        private async void btnCreateMap_Click(object sender, EventArgs e)
        {
            await CreateMapAsync();
        }
        /// <summary>
        /// Saves the controls, then builds the map for the current step only; true goes in the
        /// argument where RefreshMapDisplayAsync passes its recreate flag, so the map is always
        /// rebuilt here.
        /// </summary>
        private async System.Threading.Tasks.Task CreateMapAsync()
        {
            if (!this.SaveData()) return;
            this.UseWaitCursor = true;
            m_pMapDisplayInfo.ShowCurrentTimeStepOnly = true;
            // 直接创建管网地图
            await CyneTra.AssetModule.MapDisplayUtl.CreateDigitalTwinMapDisplay(m_pMapDisplayInfo, true, false);
            this.UseWaitCursor = false;
        }
        /// <summary>
        /// Saves the settings first, so hiding the map does not lose edits.
        /// </summary>
        private void btnHideMap_Click(object sender, EventArgs e)
        {
            if (!this.SaveData()) return;
            ModelModule.HideDigitalTwinMapDisplay();
        }
        /// <summary>
        /// The arrow size controls are usable only while flow directions are shown.
        /// </summary>
        private void chkFlowDirection_CheckedChanged(object sender, EventArgs e)
        {
            this.lblFlowArrowSize.Enabled = this.chkFlowDirection.Checked;
            this.cmbFlowArrowSize.Enabled = this.chkFlowDirection.Checked;
        }

        /// <summary>
        /// The unit check boxes depend on the label check boxes, so the enabled states are worked
        /// out again.
        /// </summary>
        private void chkNodeLabel_CheckedChanged(object sender, EventArgs e)
        {
            this.SetSymbologyControlStatus();
        }
        private void chkLinkLabel_CheckedChanged(object sender, EventArgs e)
        {
            this.SetSymbologyControlStatus();
        }
        private void btnClearSelection_Click(object sender, EventArgs e)
        {
            GISTools.ClearSelection();
        }

        /// <summary>
        /// KeyPreview is set on the form, so F1 reaches this handler whichever control has focus.
        /// </summary>
        private void frmCreateMap_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1) CyneTra.AssetModule.AssetModule.ShowHelp(this, 79);
        }

        /// <summary>
        /// Saves the controls, then edits a copy made by a JSON round trip, so frmCreateSavedMap
        /// can change the name and other values without touching m_pMapDisplayInfo. After OK with a
        /// non-empty name, the copy is written to Name + ".json" in the saved-map folder; a name
        /// "P" gives "P.json".
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            if (!this.SaveData()) return;
            if (m_pMapDisplayInfo == null) return;
            MapDisplayInfo pMapDisplayInfo = JsonConvert.DeserializeObject<MapDisplayInfo>(JsonConvert.SerializeObject(m_pMapDisplayInfo));

            frmCreateSavedMap frm = new frmCreateSavedMap();
            if (!frm.Init(pMapDisplayInfo)) return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;
            if (string.IsNullOrEmpty(pMapDisplayInfo.Name)) return;

            string strPath = CyneTra.Application.AssetService.GetInstance().GetSavedMapPath(true);
            if (string.IsNullOrEmpty(strPath)) return;

            bool bNew = true;
            // Existence must be checked before pMapDisplayInfo.SaveData writes the file, or it
            // would always exist; a new file adds a list item in DocWinData, and an existing one
            // refreshes the list.
            if (File.Exists(Path.Combine(strPath, pMapDisplayInfo.Name + ".json")))
            {
                bNew = false;
            }

            if (!pMapDisplayInfo.SaveData(Path.Combine(strPath, pMapDisplayInfo.Name + ".json"))) return;
            if (DocWinData.Instance != null)
            {
                if (bNew) DocWinData.Instance.AddSavedMapItem(pMapDisplayInfo);
                else DocWinData.Instance.UpdateSavedMapItems();
            }

        }
        #endregion 事件

        #region Symbology
        //根据采用符号化时是否禁用字段设置
        private void SetSymbologyControlStatus()
        {
            // A chosen symbology replaces the field colouring, so that side's field and decimal
            // combos are disabled while its symbology Text is not empty. Example: with node
            // symbology "S" and node labels checked, cmbNodeField, cmbNodeDecimal and chkNodeUnit
            // are disabled; with an empty node symbology and labels checked, all three are
            // enabled.
            this.cmbNodeField.Enabled = string.IsNullOrEmpty(this.cmbNodeSymbology.Text);
            this.cmbNodeDecimal.Enabled = string.IsNullOrEmpty(this.cmbNodeSymbology.Text);
            this.cmbLinkField.Enabled = string.IsNullOrEmpty(this.cmbLinkSymbology.Text);
            this.cmbLinkDecimal.Enabled = string.IsNullOrEmpty(this.cmbLinkSymbology.Text);
            this.chkNodeUnit.Enabled = string.IsNullOrEmpty(this.cmbNodeSymbology.Text) && this.chkNodeLabel.Checked;
            this.chkLinkUnit.Enabled = string.IsNullOrEmpty(this.cmbLinkSymbology.Text) && this.chkLinkLabel.Checked;
        }
        private void cmbNodeSymbology_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SetSymbologyControlStatus();
        }

        private void cmbLinkSymbology_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SetSymbologyControlStatus();
        }
        /// <summary>
        /// Opens the library on the current node symbology. On OK the list is filled again first,
        /// because the library may have added files and filling clears the combo, and only then is
        /// the returned name put in Text.
        /// </summary>
        private void btnNodeSymbology_Click(object sender, EventArgs e)
        {
            frmSymbologyLibrary frm = new frmSymbologyLibrary();
            if (!frm.Init(SymbologyType.Node, this.cmbNodeSymbology.Text)) return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;
            this.PopulateSymbologyFiles(SymbologyType.Node, this.cmbNodeSymbology);
            this.cmbNodeSymbology.Text = frm.m_sName;
        }

        /// <summary>
        /// Same sequence for link symbology.
        /// </summary>
        private void btnLinkSymbology_Click(object sender, EventArgs e)
        {
            frmSymbologyLibrary frm = new frmSymbologyLibrary();
            if (!frm.Init(SymbologyType.Link, this.cmbLinkSymbology.Text)) return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;
            this.PopulateSymbologyFiles(SymbologyType.Link, this.cmbLinkSymbology);
            this.cmbLinkSymbology.Text = frm.m_sName;
        }
        #endregion Symbology

        /// <summary>
        /// Builds the map for all time steps. SaveData has just set ShowCurrentTimeStepOnly to
        /// true, so it is switched to false after SaveData and back to true after the build,
        /// leaving later refreshes on the current step.
        /// </summary>
        private async void mnuExportAllTimeSteps_Click(object sender, EventArgs e)
        {
            if (!this.SaveData()) return;
            this.UseWaitCursor = true;
            m_pMapDisplayInfo.ShowCurrentTimeStepOnly = false;
            // 直接创建管网地图
            await CyneTra.AssetModule.MapDisplayUtl.CreateDigitalTwinMapDisplay(m_pMapDisplayInfo, true, false);
            m_pMapDisplayInfo.ShowCurrentTimeStepOnly = true;
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Steps the time combo down by one until index 0 or until m_bStop is set. Each pass waits
        /// 200 ms on the UI thread and then lets DoEvents handle pending messages, which is when a
        /// Stop click can set m_bStop. A failed refresh ends the loop, and any exception ends it
        /// with nothing shown.
        /// </summary>
        private async void btnAutoBackward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1) return;
                while (cmbTime.SelectedIndex > 0)
                {
                    if (m_bStop) break;
                    System.Threading.Thread.Sleep(200);
                    // Changing the index raises cmbTime_SelectedIndexChanged, which updates
                    // m_nTimeStep before RefreshMapDisplayAsync reads it.
                    cmbTime.SelectedIndex--;
                    System.Windows.Forms.Application.DoEvents();
                    if (!await RefreshMapDisplayAsync()) {
                        m_bStop = true;
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves back one step unless the first step is already shown; the refresh is started
        /// without awaiting, so this handler returns before the map is redrawn and the refresh
        /// result is not checked.
        /// </summary>
        private void btnBackward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex <= 0) return;
            cmbTime.SelectedIndex--;
            RefreshMapDisplayAsync();
        }

        /// <summary>
        /// Keeps m_nTimeStep in step with the combo, except during Init, when there are fewer than
        /// two steps, or when nothing is selected; with a single step, m_nTimeStep keeps the value
        /// Init gave it.
        /// </summary>
        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            if (cmbTime.Items.Count < 2) return;
            if (cmbTime.SelectedIndex < 0) return;
            m_nTimeStep = cmbTime.SelectedIndex;
        }

        /// <summary>
        /// Moves forward one step unless the last step is shown, starting the refresh without
        /// awaiting it.
        /// </summary>
        private void btnForward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex >= cmbTime.Items.Count - 1) return;
            cmbTime.SelectedIndex++;
            RefreshMapDisplayAsync();
        }

        /// <summary>
        /// Same as the backward loop toward the last index: with five steps and step 2 shown, it
        /// shows 3 and then 4 and stops.
        /// </summary>
        private async void btnAutoForward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1) return;
                while (cmbTime.SelectedIndex < cmbTime.Items.Count - 1)
                {
                    if (m_bStop) break;
                    System.Threading.Thread.Sleep(200);
                    cmbTime.SelectedIndex++;
                    System.Windows.Forms.Application.DoEvents();
                    if (!await RefreshMapDisplayAsync()) {
                        m_bStop = true;
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only sets the flag; a running loop sees it on its next pass, after DoEvents has let this
        /// click through.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            m_bStop = true;
        }
        /// <summary>
        /// Redraws the map for m_nTimeStep. It rebuilds the map only when a setting differs from
        /// the stored one or no map display layer is loaded; otherwise it passes false so the
        /// existing display is updated. It returns false when SaveData fails or DocWinData has no
        /// instance, which ends an auto-play loop.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> RefreshMapDisplayAsync()
        {
            bool bRecreateMap = SettingsChanged();
            //读取参数到m_pMapDisplayInfo
            if (!SaveData()) return false;

            //检查是否已加载SCADAMapDisplayLayer图层
            //检查当前地图设置是否变化
            if (!bRecreateMap) bRecreateMap = !ModelModule.HasMapDisplayLayer(false);

            //获取模拟时间序列下拉框当前选择值
            if (DocWinData.Instance == null) return false;
            // The active time step is set before CreateDigitalTwinMapDisplay runs for this
            // refresh.
            DocWinData.Instance.SetActiveTimeStep(m_nTimeStep);

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            //重新生成地图
            await CyneTra.AssetModule.MapDisplayUtl.CreateDigitalTwinMapDisplay(m_pMapDisplayInfo, bRecreateMap, false);

            // Redraws the active ArcGIS map view after the display has been built.
            await ArcGIS.Desktop.Mapping.MapView.Active.RedrawAsync(true);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            return true;
        }
    }
}
