/*
 * Drives the dialog that sets up and draws the water network map display, either through its own
 * controls or through a semantic API that reads and writes the same controls by element id. Init
 * fills the combos, then ReadData copies the stored MapDisplayInfo into the controls. Every action
 * first calls SaveData to copy the controls back into that one shared object, then hands it to the
 * map-display utilities to draw, clear, export or save. Field choices are held in legacy text
 * form, with spaces removed except for MSX entries, and are shown through display names. The
 * time-step buttons move cmbTime, which updates m_nTimeStep before RefreshMapDisplayAsync redraws
 * that step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework;
using System.Windows.Input;
using KeyEventArgs = System.Windows.Forms.KeyEventArgs;
using CyneTra.Core.Info;
using CyneTra.AquaView.Contracts;

namespace CyneTra.ModelModule
{
    public partial class frmCreateMap : Form
    {
        /// <summary>
        /// Combo item that keeps the legacy field text for storage and matching while showing a
        /// separate display name. The combo shows ToString, so users see the display name, but
        /// GetLegacyFieldText reads LegacyText back out.
        /// </summary>
        private sealed class WaterMapFieldChoice
        {
            private readonly string m_displayName;
            public string LegacyText { get; }
            public WaterMapFieldChoice(string legacyText, bool isNode)
            {
                LegacyText = legacyText;
                // The display name depends on whether the field belongs to nodes or links, because
                // the same legacy text, such as "Min Pressure", appears in both lists.
                m_displayName = CyneTra.Core.Utl.ExtensionMethod.GetWaterMapFieldDisplayName(isNode, legacyText);
            }
            public override string ToString() => m_displayName;
        }
        /// <summary>
        /// The settings object shared by every method. Init takes it from the asset registration,
        /// or creates a new one, and SaveData overwrites its fields from the controls.
        /// </summary>
        private MapDisplayInfo m_pMapDisplayInfo;

        /// <summary>
        /// Index into cmbTime of the step to draw. It is set by Init and by
        /// cmbTime_SelectedIndexChanged, and RefreshMapDisplayAsync passes it on as the active time
        /// step.
        /// </summary>
        private int     m_nTimeStep = 0;
        /// <summary>
        /// True only while Init fills the controls, so cmbTime_SelectedIndexChanged ignores the
        /// selections made in code.
        /// </summary>
        private bool    m_bInit = false;
        /// <summary>
        /// Set by btnStop_Click and by a failed refresh, and checked on each pass of the auto
        /// forward and backward loops.
        /// </summary>
        private bool    m_bStop = false;

        public frmCreateMap()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the dashboard command that is registered as a plug-in, only when the framework
        /// returns it as an ICommand that can execute.
        /// </summary>
        private void btnOpenDashboard_Click(object sender, EventArgs e)
        //============================================================
        {
            var cmd = FrameworkApplication.GetPlugInWrapper("CyneTra_ArcGISProUI_ButtonsMapDisplayDashboard", true) as ICommand;
            if (cmd != null && cmd.CanExecute(null))
                cmd.Execute(null);
        }

        /// <summary>
        /// Loads the settings into the dialog and returns false if there is no asset registration.
        /// nTimeStep becomes the first selected cmbTime index. m_bInit brackets the population so
        /// that the time combo's change handler does not run while items are being added.
        /// </summary>
        public bool Init(int nTimeStep)
        //=============================
        {
            m_nTimeStep = nTimeStep;

            m_bInit = true;

            AssetRegInfo pAssetRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return false;

            m_pMapDisplayInfo = pAssetRegInfo.MapDisplayInfo;
            // With no stored settings, a default MapDisplayInfo is used, so ReadData and SaveData
            // can always dereference m_pMapDisplayInfo.
            if (m_pMapDisplayInfo == null) m_pMapDisplayInfo = new MapDisplayInfo();

            bool bRet = InitControls();
            // ReadData selects items by matching text, so the combos must be filled first.
            if (bRet == true) bRet = ReadData();

            m_bInit = false;

            return bRet;
        }

        /// <summary>
        /// Fills every option list from the model and the asset service. The node and link lists
        /// share one order: "No View" as a plain string at index 0, then the fixed result fields,
        /// trace quality, static and statistic fields, MSX species, surge fields, and finally the
        /// info-table field names. ReadData and GetNodeDisplayField rely on index 0 being "No
        /// View".
        /// </summary>
        private bool InitControls()
        //========================
        {
            AssetRegInfo pAssetRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return false;

            List<string>            sTraceList = AssetModule.ModelWrapper.GetTraceList();
            Dictionary<string, double> dictMSX = AssetModule.ModelWrapper.GetMSXList();

            //populate node field combo
            cmbNodeField.Items.Clear();

            // Kept as a plain string rather than a WaterMapFieldChoice. GetLegacyFieldText then
            // returns "No View" itself, and the display-field getters test for that text.
            cmbNodeField.Items.Add("No View");
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Demand", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Head", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Pressure", true));
            // One quality entry per trace, such as "Quality (T1)" for a trace named T1. With no
            // traces, a single plain "Quality" entry is added.
            if (sTraceList != null && sTraceList.Count > 0)
            {
                for (int i = 0; i < sTraceList.Count; i++)
                {
                    cmbNodeField.Items.Add(new WaterMapFieldChoice("Quality (" + sTraceList[i] + ")", true));
                }
            }
            else
            {
                cmbNodeField.Items.Add(new WaterMapFieldChoice("Quality", true));
            }         
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Elevation", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Base Demand", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Init Quality", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Fireflow Safety Rating", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Fireflow Dmd", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Available Fireflow", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Fireflow Res Pressure", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Max Fireflow", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Min Demand", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Max Demand", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Avg Demand", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Min Head", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Max Head", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Avg Head", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Min Pressure", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Max Pressure", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Avg Pressure", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Pressure Delta", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Min Quality", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Max Quality", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Avg Quality", true));

            // MSX entries keep their spaces when stored, because the display-field getters strip
            // spaces only from text that does not contain "MSX". All species values are listed
            // first, then the Min, Max and Avg group for each species.
            if (dictMSX != null && dictMSX.Count > 0)
            {
                foreach (var item in dictMSX)
                {                                       
                       cmbNodeField.Items.Add(new WaterMapFieldChoice("MSX (" + item.Key + ")", true));

                }
                foreach (var item in dictMSX)
                {
                    cmbNodeField.Items.Add(new WaterMapFieldChoice("MSX (" + item.Key + ") - Min", true));
                    cmbNodeField.Items.Add(new WaterMapFieldChoice("MSX (" + item.Key + ") - Max", true));
                    cmbNodeField.Items.Add(new WaterMapFieldChoice("MSX (" + item.Key + ") - Avg", true));
                }
            }

            cmbNodeField.Items.Add(new WaterMapFieldChoice("Surge Max Head", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Surge Max Pressure", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Surge Min Head", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Surge Min Pressure", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Surge Avg Head", true));
            cmbNodeField.Items.Add(new WaterMapFieldChoice("Surge Avg Pressure", true));
            
            // Info-table fields are added only when InforTableEnable is set. They are added as
            // plain strings, so GetLegacyFieldText falls back to the name itself.
            if (pAssetRegInfo.InforTableEnable == true)
            {
                InfoTable pTable = Application.ModelService.GetInstance().GetInfoTable((int)Core.Common.WaterAssetType.Junction);
                if (pTable != null)
                {
                    // A table with no TableInfo gets a new one filled by AddSeadFields(false)
                    // before its fields are listed. This sets the table's TableInfo as a side
                    // effect.
                    if (pTable.TableInfo == null)
                    {
                        pTable.TableInfo = new TableInfo();
                        pTable.TableInfo.AddSeadFields(false);
                    }
                    if (pTable.TableInfo.Fields != null)
                    {
                        foreach(FieldInfo pField in pTable.TableInfo.Fields)
                        {
                            cmbNodeField.Items.Add(pField.Name);
                        }
                    }
                }
            }

            //populate link field combo
            cmbLinkField.Items.Clear();
            
            // The link list follows the same layout as the node list, with "No View" at index 0
            // and link result fields after it. Link fields have no alias renaming in ReadData or
            // GetLinkDisplayField.
            cmbLinkField.Items.Add("No View");
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Flow", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Velocity", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Headloss", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("UnitHeadloss", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Status", false));
            if (sTraceList != null && sTraceList.Count > 0)
            {
                for (int i = 0; i < sTraceList.Count; i++)
                {
                    cmbLinkField.Items.Add(new WaterMapFieldChoice("Quality (" + sTraceList[i] + ")", false));
                }
            }
            else
            {
                cmbLinkField.Items.Add(new WaterMapFieldChoice("Quality", false));
            }

            cmbLinkField.Items.Add(new WaterMapFieldChoice("ImpactedDemand", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Type", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Length", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Diameter", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Roughness", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Min Flow", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Max Flow", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Avg Flow", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Min Velocity", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Max Velocity", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Avg Velocity", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Min Unit Headloss", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Max Unit Headloss", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Avg Unit Headloss", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Min Pressure", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Max Pressure", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Avg Pressure", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Min Quality", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Max Quality", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Avg Quality", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Direction Changes", false));

            if (dictMSX != null && dictMSX.Count > 0)
            {
                foreach (var item in dictMSX)
                {
                    cmbLinkField.Items.Add(new WaterMapFieldChoice("MSX (" + item.Key + ")", false));
                }          
                foreach (var item in dictMSX)
                {
                    cmbLinkField.Items.Add(new WaterMapFieldChoice("MSX (" + item.Key + ") - Min", false));
                    cmbLinkField.Items.Add(new WaterMapFieldChoice("MSX (" + item.Key + ") - Max", false));
                    cmbLinkField.Items.Add(new WaterMapFieldChoice("MSX (" + item.Key + ") - Avg", false));
                }
            }

            cmbLinkField.Items.Add(new WaterMapFieldChoice("Surge Max Flow", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Surge Max Velocity", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Surge Min Flow", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Surge Min Velocity", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Surge Avg Flow", false));
            cmbLinkField.Items.Add(new WaterMapFieldChoice("Surge Avg Velocity", false));

            // Same info-table append as for nodes, here from the pipe table.
            if (pAssetRegInfo.InforTableEnable == true)
            {
                InfoTable pTable = Application.ModelService.GetInstance().GetInfoTable((int)Core.Common.WaterAssetType.Pipe);
                if (pTable != null)
                {
                    if (pTable.TableInfo == null)
                    {
                        pTable.TableInfo = new TableInfo();
                        pTable.TableInfo.AddSeadFields(false);
                    }
                    if (pTable.TableInfo.Fields != null)
                    {
                        foreach(FieldInfo pField in pTable.TableInfo.Fields)
                        {
                            cmbLinkField.Items.Add(pField.Name);
                        }
                    }
                }
            }

            //populate flowarrow combo
            cmbFlowArrowSize.Items.Clear();
            // Arrow sizes 1 to 15 as int items. ReadData and SettingsChanged compare them through
            // their text form.
            for (int i = 1; i <= 15; i++)
            {
                cmbFlowArrowSize.Items.Add(i);
            }

            //decimals            
            cmbNodeDecimal.Items.Clear();
            cmbLinkDecimal.Items.Clear();
            // Both decimal combos offer 0 to 6 places.
            for (int i = 0; i <= 6; i++)
            {
                cmbNodeDecimal.Items.Add(i);
                cmbLinkDecimal.Items.Add(i);
            }

            //applied to saved selection combo
            cmbSavedSelection.Items.Clear();
            // The blank first entry means no saved selection. SaveData stores the trimmed text, so
            // the blank entry is saved as an empty string.
            cmbSavedSelection.Items.Add("");
            string[] sFiles = Application.AssetService.GetInstance().GetSelectionFiles();
            if (sFiles != null)
            {
                foreach (string sFile in sFiles)
                {
                    string sTitle = Path.GetFileNameWithoutExtension(sFile);
                    // A file whose name without extension is empty is skipped so that it cannot
                    // duplicate the blank "none" entry.
                    if (string.IsNullOrEmpty(sTitle) == true) continue;
                    cmbSavedSelection.Items.Add(sTitle);
                }
            }

            //time combo
            AssetModule.ModelWrapper.PopulateTimeCombo(cmbTime, true);
            // The requested step is selected only when it is a valid index. Otherwise cmbTime
            // keeps whatever PopulateTimeCombo selected, while m_nTimeStep keeps the requested
            // value.
            if (cmbTime.Items.Count > 0 && m_nTimeStep < cmbTime.Items.Count)
            {
                cmbTime.SelectedIndex = m_nTimeStep;
            }

            //Populate symbology combos
            PopulateSymbologyFiles(SymbologyType.Node, cmbNodeSymbology);
            PopulateSymbologyFiles(SymbologyType.Link, cmbLinkSymbology);

            return true;
        }

        /// <summary>
        /// Lists the saved symbology files of one type by name without extension. With no files,
        /// the combo is left fully empty, with no blank entry, so its Text stays empty and
        /// SetSymbologyControlStatus keeps the field controls enabled.
        /// </summary>
        private void PopulateSymbologyFiles(SymbologyType nType, ComboBox oCombo)
        //========================================================================
        {
            oCombo.Items.Clear();
            
            string[] sFiles = Application.AssetService.GetInstance().GetSavedSymbologyFiles(nType);
            if (sFiles == null || sFiles.Length == 0)  return;
            
            // When files exist, the blank first entry lets the user choose no symbology, which
            // re-enables the field and decimal combos.
            oCombo.Items.Add("");
            foreach (string sFile in sFiles)
            {
                string sTitle = Path.GetFileNameWithoutExtension(sFile);
                if (string.IsNullOrEmpty(sTitle) == true) continue; 
                oCombo.Items.Add(sTitle);
            }
        }

        /// <summary>
        /// Copies the stored settings into the controls. A stored field is matched by taking each
        /// item's legacy text, removing spaces unless it contains "MSX", and comparing it exactly
        /// with the stored value. If no item matches, the combo keeps its earlier selection, which
        /// is none after InitControls cleared it.
        /// </summary>
        private bool ReadData()
        //=====================
        {
            //populate controls from info
            if (string.IsNullOrEmpty(m_pMapDisplayInfo.NodeField) == true)
            {
                cmbNodeField.SelectedIndex = 0;
            }
            else
            {
                string sValue = m_pMapDisplayInfo.NodeField;
                // Three stored names differ from the space-stripped legacy text, so they are
                // translated first. For example, stored "MaxFFlow" becomes "MaxFireflow", which
                // matches the item "Max Fireflow" once its space is removed. GetNodeDisplayField
                // does the reverse.
                if (sValue == "FireResPressure") sValue = "FireflowResPressure";
                else if(sValue == "MaxFFlow") sValue = "MaxFireflow";
                else if(sValue == "FireSaftyRating") sValue = "FireflowSafetyRating";
                
                // The loop starts at 1 so that "No View" can never match a non-empty stored value.
                for (int i = 1; i < cmbNodeField.Items.Count; i++)
                {
                    string sText = GetLegacyFieldText(cmbNodeField.Items[i]);
                    if (sText.IndexOf("MSX") < 0)
                    {
                        sText = sText.Replace(" ", "");
                    }
                    if (sText == sValue)
                    {
                        cmbNodeField.SelectedIndex = i;
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(m_pMapDisplayInfo.LinkField) == true)
            {
                cmbLinkField.SelectedIndex = 0;
            }
            else
            {
                for (int i = 1; i < cmbLinkField.Items.Count; i++)
                {
                    string sText = GetLegacyFieldText(cmbLinkField.Items[i]);
                    if (sText.IndexOf("MSX") < 0)
                    {
                        sText = sText.Replace(" ", "");
                    }
                    if (sText == m_pMapDisplayInfo.LinkField)
                    {
                        cmbLinkField.SelectedIndex = i;
                        break;
                    }
                }
            }

            chkFlowDirection.Checked = m_pMapDisplayInfo.ShowFlowDirection;
            // Setting Text selects the matching number item if one exists. A stored size outside 1
            // to 15 stays as plain text, because these combos are not drop-down lists.
            cmbFlowArrowSize.Text = m_pMapDisplayInfo.FlowArrowSize.ToString();
            chkNodeLabel.Checked = m_pMapDisplayInfo.ShowNodeLabel;
            chkNodeUnit.Checked = m_pMapDisplayInfo.ShowNodeUnit;
            cmbNodeDecimal.Text = m_pMapDisplayInfo.NodeDecimalPlaces.ToString();
            chkLinkLabel.Checked = m_pMapDisplayInfo.ShowLinkLabel;
            chkLinkUnit.Checked = m_pMapDisplayInfo.ShowLinkUnit;
            cmbLinkDecimal.Text = m_pMapDisplayInfo.LinkDecimalPlaces.ToString();
            chkHeatMap.Checked = m_pMapDisplayInfo.DisplayHeatMap;

            // Each of these three combos falls back to the blank entry when the stored name is not
            // in its list.
            AssetModule.WinControl.SelectComboItem(cmbSavedSelection, m_pMapDisplayInfo.SavedSelection, "");
            AssetModule.WinControl.SelectComboItem(cmbNodeSymbology, m_pMapDisplayInfo.NodeSymbology, "");
            AssetModule.WinControl.SelectComboItem(cmbLinkSymbology, m_pMapDisplayInfo.LinkSymbology, "");

            // Runs after the symbology combos are set, so the field and unit controls start with
            // the right enabled state.
            SetSymbologyControlStatus();

            return true;
        }

        /// <summary>
        /// Compares every persisted setting with the current controls and returns true on the first
        /// difference. RefreshMapDisplayAsync must call this before SaveData, because SaveData
        /// makes the two sides equal. The time step is not compared, so moving in time alone does
        /// not count as a change.
        /// </summary>
        private bool SettingsChanged()
        //===========================
        {
            if (m_pMapDisplayInfo.NodeField != GetNodeDisplayField()) return true;
            if (m_pMapDisplayInfo.LinkField != GetLinkDisplayField()) return true;
            if (m_pMapDisplayInfo.ShowFlowDirection != chkFlowDirection.Checked) return true;
            // The numeric combos are compared after parsing their text with
            // NativeSemanticValueReader.Int32, the same parse SaveData uses, so an unchanged value
            // compares equal.
            if (m_pMapDisplayInfo.FlowArrowSize != NativeSemanticValueReader.Int32(cmbFlowArrowSize.Text, "elements.flowArrowSize.value", "Correct flowArrowSize in the native Map Display dialog; existing overflow blocks the MCP live-state guard.")) return true;
            if (m_pMapDisplayInfo.ShowNodeLabel != chkNodeLabel.Checked) return true;
            if (m_pMapDisplayInfo.ShowNodeUnit != chkNodeUnit.Checked) return true;
            if (m_pMapDisplayInfo.NodeDecimalPlaces != NativeSemanticValueReader.Int32(cmbNodeDecimal.Text, "elements.nodeDecimals.value", "Correct nodeDecimals in the native Map Display dialog; existing overflow blocks the MCP live-state guard.")) return true;
            if (m_pMapDisplayInfo.ShowLinkLabel != chkLinkLabel.Checked) return true;
            if (m_pMapDisplayInfo.ShowLinkUnit != chkLinkUnit.Checked) return true;
            if (m_pMapDisplayInfo.LinkDecimalPlaces != NativeSemanticValueReader.Int32(cmbLinkDecimal.Text, "elements.linkDecimals.value", "Correct linkDecimals in the native Map Display dialog; existing overflow blocks the MCP live-state guard.")) return true;
            if (m_pMapDisplayInfo.DisplayHeatMap != chkHeatMap.Checked) return true;
            if (m_pMapDisplayInfo.SavedSelection != cmbSavedSelection.Text.Trim()) return true;
            if (m_pMapDisplayInfo.NodeSymbology != cmbNodeSymbology.Text) return true;
            if (m_pMapDisplayInfo.LinkSymbology != cmbLinkSymbology.Text) return true;
            return false;
        }

        /// <summary>
        /// Returns the legacy text for a WaterMapFieldChoice and the ToString of any other item,
        /// such as "No View" or an info-table field name. A null item gives null, which callers
        /// replace with the combo's text.
        /// </summary>
        private static string GetLegacyFieldText(object item)
        {
            var wrapper = item as WaterMapFieldChoice;
            return wrapper != null ? wrapper.LegacyText : item?.ToString();
        }

        /// <summary>
        /// Turns the node selection into its stored form. "No View" or index 0 gives an empty
        /// string, and any other item gives its legacy text with spaces removed. For example,
        /// "Fireflow Safety Rating" becomes "FireSaftyRating" and "Pressure Delta" becomes
        /// "PressureDelta", while "MSX (A) - Min" is kept as it is.
        /// </summary>
        private string GetNodeDisplayField()
        //=================================
        {
            string sField = "";
         
            if (cmbNodeField.SelectedIndex == 0 || cmbNodeField.Text == "No View")
            {
                sField = "";
            }
            else
            {
                // When nothing is selected (index -1), SelectedItem is null and the typed text is
                // used instead.
                sField = GetLegacyFieldText(cmbNodeField.SelectedItem) ?? cmbNodeField.Text;
                // The aliases are checked on the spaced legacy text, before spaces are removed,
                // and reverse the renaming done in ReadData.
                if (sField == "Fireflow Res Pressure") sField = "FireResPressure";
                else if (sField == "Max Fireflow") sField = "MaxFFlow";
                else if (sField == "Fireflow Safety Rating") sField = "FireSaftyRating";
                if (sField.IndexOf("MSX") < 0) sField = sField.Replace(" ", "");
            }

            return sField;
        }

        /// <summary>
        /// Same conversion as GetNodeDisplayField for links, without the alias renaming.
        /// </summary>
        private string GetLinkDisplayField()
        //================================
        {
            string sField = "";

            if (cmbLinkField.SelectedIndex == 0 || cmbLinkField.Text == "No View")
            {
                sField = "";
            }
            else
            {
                sField = GetLegacyFieldText(cmbLinkField.SelectedItem) ?? cmbLinkField.Text;
                if (sField.IndexOf("MSX") < 0) sField = sField.Replace(" ", "");
            }

            return sField;
        }

        /// <summary>
        /// Copies every control into m_pMapDisplayInfo and returns true. Each caller checks the
        /// result before drawing or saving. ShowCurrentTimeStepOnly is reset to true here, so only
        /// the export path ever draws all steps.
        /// </summary>
        private bool SaveData()
        //=====================
        {
            m_pMapDisplayInfo.NodeField = GetNodeDisplayField();
            m_pMapDisplayInfo.LinkField = GetLinkDisplayField();
            m_pMapDisplayInfo.ShowFlowDirection = chkFlowDirection.Checked;
            m_pMapDisplayInfo.FlowArrowSize = NativeSemanticValueReader.Int32(cmbFlowArrowSize.Text, "elements.flowArrowSize.value", "Correct flowArrowSize in the native Map Display dialog; existing overflow blocks the MCP live-state guard.");
            m_pMapDisplayInfo.ShowCurrentTimeStepOnly = true;
            m_pMapDisplayInfo.ShowNodeLabel = chkNodeLabel.Checked;
            m_pMapDisplayInfo.ShowNodeUnit = chkNodeUnit.Checked;
            m_pMapDisplayInfo.NodeDecimalPlaces = NativeSemanticValueReader.Int32(cmbNodeDecimal.Text, "elements.nodeDecimals.value", "Correct nodeDecimals in the native Map Display dialog; existing overflow blocks the MCP live-state guard.");
            m_pMapDisplayInfo.ShowLinkLabel = chkLinkLabel.Checked;
            m_pMapDisplayInfo.ShowLinkUnit = chkLinkUnit.Checked;
            m_pMapDisplayInfo.LinkDecimalPlaces = NativeSemanticValueReader.Int32(cmbLinkDecimal.Text, "elements.linkDecimals.value", "Correct linkDecimals in the native Map Display dialog; existing overflow blocks the MCP live-state guard.");
            m_pMapDisplayInfo.DisplayHeatMap = chkHeatMap.Checked;
            m_pMapDisplayInfo.SavedSelection = cmbSavedSelection.Text.Trim();
            m_pMapDisplayInfo.NodeSymbology = cmbNodeSymbology.Text;
            m_pMapDisplayInfo.LinkSymbology = cmbLinkSymbology.Text;

            return true;
        }

        /// <summary>
        /// Returns a snapshot of the dialog for the semantic API. Field values and the node and
        /// link option lists are reported as legacy text rather than display names, so callers can
        /// send those strings straight back to SetSemanticValue. IsBusy mirrors the wait cursor
        /// that the create and export paths turn on.
        /// </summary>
        public MapDisplaySemanticState ReadSemanticState()
        {
            return new MapDisplaySemanticState
            {
                Nodes = GetLegacyFieldText(cmbNodeField.SelectedItem) ?? cmbNodeField.Text,
                Links = GetLegacyFieldText(cmbLinkField.SelectedItem) ?? cmbLinkField.Text,
                NodeDecimals = NativeSemanticValueReader.Int32(cmbNodeDecimal.Text, "elements.nodeDecimals.value", "Correct nodeDecimals in the native Map Display dialog; existing overflow blocks the MCP live-state guard."),
                LinkDecimals = NativeSemanticValueReader.Int32(cmbLinkDecimal.Text, "elements.linkDecimals.value", "Correct linkDecimals in the native Map Display dialog; existing overflow blocks the MCP live-state guard."),
                NodeLabels = chkNodeLabel.Checked,
                LinkLabels = chkLinkLabel.Checked,
                NodeUnits = chkNodeUnit.Checked,
                LinkUnits = chkLinkUnit.Checked,
                NodeSymbology = cmbNodeSymbology.Text,
                LinkSymbology = cmbLinkSymbology.Text,
                FlowDirections = chkFlowDirection.Checked,
                FlowArrowSize = NativeSemanticValueReader.Int32(cmbFlowArrowSize.Text, "elements.flowArrowSize.value", "Correct flowArrowSize in the native Map Display dialog; existing overflow blocks the MCP live-state guard."),
                HeatMap = chkHeatMap.Checked,
                SavedSelection = cmbSavedSelection.Text,
                Time = cmbTime.Text,
                IsBusy = UseWaitCursor,
                NodeOptions = cmbNodeField.Items
                    .Cast<object>().Select(item => GetLegacyFieldText(item) ?? "").ToArray(),
                LinkOptions = cmbLinkField.Items
                    .Cast<object>().Select(item => GetLegacyFieldText(item) ?? "").ToArray(),
                NodeSymbologyOptions = cmbNodeSymbology.Items
                    .Cast<object>().Select(item => item.ToString() ?? "").ToArray(),
                LinkSymbologyOptions = cmbLinkSymbology.Items
                    .Cast<object>().Select(item => item.ToString() ?? "").ToArray(),
                FlowArrowSizeOptions = cmbFlowArrowSize.Items
                    .Cast<object>().Select(item => item.ToString() ?? "").ToArray(),
                SavedSelectionOptions = cmbSavedSelection.Items
                    .Cast<object>().Select(item => item.ToString() ?? "").ToArray(),
                TimeOptions = cmbTime.Items
                    .Cast<object>().Select(item => item.ToString() ?? "").ToArray(),
            };
        }

        /// <summary>
        /// Sets one control by semantic element id. Combos are matched against their current
        /// options through SelectComboText, and check boxes take NativeSemanticValueReader.Boolean
        /// of the value. An unknown id raises the same diagnostic exception that bad values raise.
        /// </summary>
        public void SetSemanticValue(string elementId, object value)
        {
            switch (elementId)
            {
                case "nodes": SelectComboText(cmbNodeField, value?.ToString() ?? ""); break;
                case "links": SelectComboText(cmbLinkField, value?.ToString() ?? ""); break;
                // The decimal combos are set from the text returned by Int32Text rather than
                // matched against the 0–6 options.
                case "nodeDecimals":
                    cmbNodeDecimal.Text = NativeSemanticValueReader.Int32Text(value?.ToString() ?? "");
                    break;
                case "linkDecimals":
                    cmbLinkDecimal.Text = NativeSemanticValueReader.Int32Text(value?.ToString() ?? "");
                    break;
                case "nodeLabels": chkNodeLabel.Checked = NativeSemanticValueReader.Boolean(value); break;
                case "linkLabels": chkLinkLabel.Checked = NativeSemanticValueReader.Boolean(value); break;
                case "nodeUnits": chkNodeUnit.Checked = NativeSemanticValueReader.Boolean(value); break;
                case "linkUnits": chkLinkUnit.Checked = NativeSemanticValueReader.Boolean(value); break;
                // Enablement is refreshed explicitly after a symbology change, so the field
                // controls follow the new text even when SelectComboText cleared the text instead
                // of selecting an item.
                case "nodeSymbology": SelectComboText(cmbNodeSymbology, value?.ToString() ?? ""); SetSymbologyControlStatus(); break;
                case "linkSymbology": SelectComboText(cmbLinkSymbology, value?.ToString() ?? ""); SetSymbologyControlStatus(); break;
                case "flowDirections": chkFlowDirection.Checked = NativeSemanticValueReader.Boolean(value); break;
                case "flowArrowSize": SelectComboText(cmbFlowArrowSize, value?.ToString() ?? ""); break;
                case "heatMap": chkHeatMap.Checked = NativeSemanticValueReader.Boolean(value); break;
                case "savedSelection": SelectComboText(cmbSavedSelection, value?.ToString() ?? ""); break;
                // cmbTime is a tool-strip combo and needs its own matcher. Selecting an item
                // raises cmbTime_SelectedIndexChanged, which updates m_nTimeStep.
                case "time":  SelectToolStripComboText(cmbTime, value?.ToString() ?? ""); break;
                default:
                    throw SemanticInputError(
                        $"Unsupported Digital Twin Map Display element '{elementId}'.",
                        "unknown", "elementId",
                        "a writable element from the current water Map Display session",
                        elementId);
            }
        }

        /// <summary>
        /// Lets the semantic API create the map the same way the Create Map button does.
        /// </summary>
        public Task<SemanticCommandCompletion> CreateSemanticMapAsync() => CreateMapAsync();

        /// <summary>
        /// Runs the commands that produce a completion result. onChildDialogReady receives any
        /// modal child dialog (the save or symbology dialog) before ShowDialog blocks, so the
        /// caller can reach that dialog while it is open.
        /// </summary>
        public async Task<SemanticCommandCompletion> InvokeTerminalSemanticCommandAsync(
            string elementId, Action<Form> onChildDialogReady = null)
        {
            switch (elementId)
            {
                case "createMap": return await CreateMapAsync();
                case "clearMap": return await ClearMapAsync();
                case "exportAllTimeSteps": return await ExportAllTimeStepsSemanticAsync();
                case "save": return SaveMap(onChildDialogReady);
                case "editNodeSymbology": return EditSymbology(SymbologyType.Node, cmbNodeSymbology, onChildDialogReady);
                case "editLinkSymbology": return EditSymbology(SymbologyType.Link, cmbLinkSymbology, onChildDialogReady);
                default:
                    throw SemanticInputError(
                        $"Digital Twin Map Display command '{elementId}' does not expose a terminal semantic operation.",
                        "unknown", "elementId",
                        "a current terminal Map Display command",
                        elementId);
            }
        }

        /// <summary>
        /// Runs commands that have no completion result by calling their click handlers directly.
        /// The auto-step handlers are async void, so this returns as soon as their first await
        /// yields, while the stepping carries on.
        /// </summary>
        public void InvokeSemanticCommand(string elementId)
        {
            switch (elementId)
            {
                case "clearSelection": btnClearSelection_Click(btnClearSelection, EventArgs.Empty); break;
                case "autoBackward": btnAutoBackward_Click(btnAutoBackward, EventArgs.Empty); break;
                case "backward": btnBackward_Click(btnBackward, EventArgs.Empty); break;
                case "forward": btnForward_Click(btnForward, EventArgs.Empty); break;
                case "autoForward": btnAutoForward_Click(btnAutoForward, EventArgs.Empty); break;
                case "stop": btnStop_Click(btnStop, EventArgs.Empty); break;
                default:
                    throw SemanticInputError(
                        $"Unsupported Digital Twin Map Display command '{elementId}'.",
                        "unknown", "elementId",
                        "a command from the current water Map Display session",
                        elementId);
            }
        }

        public void CloseSemanticDialog()
        {
            Close();
        }

        /// <summary>
        /// Builds the exception used for every bad semantic input. It carries a
        /// ScoringInputDiagnostic in Data, keyed by that type. Actual is serialized as JSON, so a
        /// string arrives quoted and null arrives as null. The hint depends on whether the bad part
        /// was the value or the element id.
        /// </summary>
        private static InvalidOperationException SemanticInputError(string message, string code, string path,
            string expected, string actual) =>
            new(message)
            {
                Data =
                {
                    [typeof(CyneTra.AssetModule.Risk.ScoringInputDiagnostic)] = new CyneTra.AssetModule.Risk.ScoringInputDiagnostic
                    {
                        Code = code, Path = path, Expected = expected,
                        Actual = System.Text.Json.JsonSerializer.Serialize(actual),
                        Hint = path == "value" ? "Use the current element's value.options or empty text. Matching ignores case but does not trim." : "Read the current water Map Display session and use an exact supported elementId.",
                    },
                },
            };

        /// <summary>
        /// Selects the first item whose display text or legacy text equals the given text, ignoring
        /// case but not trimming. For example, "head" selects the node item with legacy text
        /// "Head". An empty string with no matching item clears the text. Any other unmatched text
        /// throws.
        /// </summary>
        private static void SelectComboText(ComboBox comboBox, string text)
        {
            foreach (var item in comboBox.Items)
            {
                // Both forms are tried, so callers may send either the display name shown in the
                // dialog or the legacy text reported by ReadSemanticState.
                if (string.Equals(item?.ToString(), text, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(GetLegacyFieldText(item), text, StringComparison.OrdinalIgnoreCase))
                {
                    comboBox.SelectedItem = item;
                    return;
                }
            }
            if (string.IsNullOrEmpty(text))
            {
                comboBox.Text = "";
                return;
            }
            throw SemanticInputError($"Value '{text}' is not available for {comboBox.Name}.", "invalidValue", "value", "a current option or empty string", text);
        }

        /// <summary>
        /// Same matching as SelectComboText for the tool-strip time combo, but only against each
        /// item's ToString, since time items are not WaterMapFieldChoice wrappers.
        /// </summary>
        private static void SelectToolStripComboText(ToolStripComboBox comboBox, string text)
        {
            foreach (var item in comboBox.Items)
            {
                if (string.Equals(item?.ToString(), text, StringComparison.OrdinalIgnoreCase))
                {
                    comboBox.SelectedItem = item;
                    return;
                }
            }
            if (string.IsNullOrEmpty(text))
            {
                comboBox.Text = "";
                return;
            }
            throw SemanticInputError($"Value '{text}' is not available for {comboBox.Name}.", "invalidValue", "value", "a current option or empty string", text);
        }

        /// <summary>
        /// The click handler only awaits the shared create path, and its result is dropped for UI
        /// clicks.
        /// </summary>
        private async void btnCreateMap_Click(object sender, EventArgs e)
        //===============================================================
        {
            await CreateMapAsync();
        }

        /// <summary>
        /// Saves the controls into the settings and draws the map with the recreate flag set. The
        /// wait cursor is turned off in finally, so it is reset even if drawing throws, and IsBusy
        /// in ReadSemanticState reports the wait cursor while drawing runs.
        /// </summary>
        private async Task<SemanticCommandCompletion> CreateMapAsync()
        {
            if (!SaveData())
            {
                return SemanticCommandCompletion.Failed("Digital Twin Map Display settings were not valid, so the map was not created.");
            }

            UseWaitCursor = true;
            try
            {
                // Set again after SaveData so normal creation always draws the current step, even
                // if the settings object was changed elsewhere in the meantime.
                m_pMapDisplayInfo.ShowCurrentTimeStepOnly = true; //always use current time step for normal operation

                await AssetModule.MapDisplayUtl.CreateDigitalTwinMapDisplay(m_pMapDisplayInfo, true, false);
                return SemanticCommandCompletion.Completed("Digital Twin Map Display creation completed.");
            }
            finally
            {
                UseWaitCursor = false;
            }
        }

        private async void btnHideMap_Click(object sender, EventArgs e)
        //=============================================================
        {
            await ClearMapAsync();
        }

        /// <summary>
        /// The settings are saved first even though the map is only hidden, so the dialog's choices
        /// are kept in m_pMapDisplayInfo for the next draw.
        /// </summary>
        private async Task<SemanticCommandCompletion> ClearMapAsync()
        {
            if (!SaveData())
            {
                return SemanticCommandCompletion.Failed("Digital Twin Map Display settings were not valid, so the map was not cleared.");
            }

            await ModelModule.HideDigitalTwinMapDisplay();
            return SemanticCommandCompletion.Completed("Digital Twin Map Display was cleared.");
        }

        /// <summary>
        /// The arrow-size label and combo are enabled only while flow directions are shown.
        /// </summary>
        private void chkFlowDirection_CheckedChanged(object sender, EventArgs e)
        //====================================================================
        {
            lblFlowArrowSize.Enabled = chkFlowDirection.Checked;
            cmbFlowArrowSize.Enabled = chkFlowDirection.Checked;
        }

        /// <summary>
        /// Showing labels affects whether the node unit check box can be used.
        /// </summary>
        private void chkNodeLabel_CheckedChanged(object sender, EventArgs e)
        //==================================================================
        {
            SetSymbologyControlStatus();  
        }

        private void chkLinkLabel_CheckedChanged(object sender, EventArgs e)
        //==================================================================
        {
            SetSymbologyControlStatus();
        }

        private void btnClearSelection_Click(object sender, EventArgs e)
        //==============================================================
        {
            AssetModule.GISTools.ClearSelection();
        }

        /// <summary>
        /// F1 opens help for this dialog. KeyPreview is set on the form, so the key reaches this
        /// handler even when a child control has focus.
        /// </summary>
        private void frmCreateMap_KeyUp(object sender, KeyEventArgs e)
        //============================================================
        {
            if (e.KeyCode == Keys.F1) AssetModule.AssetModule.ShowHelp(this, CyneTra.Application.HelpUtils.HelpList.CreateMapDisplay);
        }

        private void btnSave_Click(object sender, EventArgs e)
        //====================================================
        {
            SaveMap(null);
        }

        /// <summary>
        /// Saves the current settings as a named map definition. The settings are deep-copied by a
        /// JSON round-trip, so the name and any other edits made in the save dialog do not change
        /// m_pMapDisplayInfo. The result is written to "&lt;name&gt;.json" in the saved-map folder.
        /// </summary>
        private SemanticCommandCompletion SaveMap(Action<Form> onChildDialogReady)
        {
            if (!SaveData() || m_pMapDisplayInfo == null)
            {
                return SemanticCommandCompletion.Failed("Digital Twin Map Display settings were not valid, so the saved map was not created.");
            }

            // DeserializeObject builds a new object, so mapInfo shares no references with
            // m_pMapDisplayInfo.
            var mapInfo = JsonConvert.DeserializeObject<MapDisplayInfo>(JsonConvert.SerializeObject(m_pMapDisplayInfo));
            if (mapInfo == null)
            {
                return SemanticCommandCompletion.Failed("Digital Twin Map Display settings could not be copied for saving.");
            }

            using var frmSave = new AssetModule.frmCreateSavedMap();
            if (!frmSave.Init(mapInfo))
            {
                return SemanticCommandCompletion.Failed("The native saved-map dialog could not be initialized.");
            }

            // The callback is invoked before ShowDialog, because ShowDialog does not return until
            // the dialog closes.
            onChildDialogReady?.Invoke(frmSave);
            frmSave.ShowDialog();
            if (!frmSave.m_bOK)
            {
                return SemanticCommandCompletion.Cancelled("The saved-map dialog was cancelled; no map definition was saved.");
            }

            if (string.IsNullOrEmpty(mapInfo.Name))
            {
                return SemanticCommandCompletion.Failed("The saved map has no name.");
            }

            string sPath = Application.AssetService.GetInstance().GetSavedMapPath(true);
            if (string.IsNullOrEmpty(sPath))
            {
                return SemanticCommandCompletion.Failed("The saved-map folder is not available.");
            }

            // Whether the file exists is checked before writing, because writing creates it. This
            // flag decides whether the document window adds a new saved-map item or refreshes the
            // existing ones.
            bool isNewMap = !File.Exists(Path.Combine(sPath, mapInfo.Name + ".json"));
            if (!mapInfo.SaveData(Path.Combine(sPath, mapInfo.Name + ".json")))
            {
                return SemanticCommandCompletion.Failed("The saved-map definition could not be written.");
            }

            if (AssetModule.DocWinData.Instance != null)
            {
                if (isNewMap) AssetModule.DocWinData.Instance.AddSavedMapItem(mapInfo);
                else AssetModule.DocWinData.Instance.UpdateSavedMapItems();
            }

            return SemanticCommandCompletion.Completed("The Digital Twin Map Display definition was saved.");
        }

        /// <summary>
        /// A chosen symbology replaces field colouring, so a non-empty symbology text disables the
        /// field and decimal combos on that side. A unit check box is enabled only when there is no
        /// symbology and its label box is checked. For example, node symbology "" with node labels
        /// checked enables chkNodeUnit.
        /// </summary>
        private void SetSymbologyControlStatus()
        //======================================
        {
            cmbNodeField.Enabled = string.IsNullOrEmpty(cmbNodeSymbology.Text);
            cmbNodeDecimal.Enabled = string.IsNullOrEmpty(cmbNodeSymbology.Text);
            cmbLinkField.Enabled = string.IsNullOrEmpty(cmbLinkSymbology.Text);
            cmbLinkDecimal.Enabled = string.IsNullOrEmpty(cmbLinkSymbology.Text);
            chkNodeUnit.Enabled = string.IsNullOrEmpty(cmbNodeSymbology.Text) && chkNodeLabel.Checked == true;
            chkLinkUnit.Enabled = string.IsNullOrEmpty(cmbLinkSymbology.Text) && chkLinkLabel.Checked == true;
        }

        /// <summary>
        /// Picking or clearing a node symbology file changes which node controls are enabled.
        /// </summary>
        private void cmbNodeSymbology_SelectedIndexChanged(object sender, EventArgs e)
        //============================================================================
        {
            SetSymbologyControlStatus();
        }

        /// <summary>
        /// Picking or clearing a link symbology file changes which link controls are enabled.
        /// </summary>
        private void cmbLinkSymbology_SelectedIndexChanged(object sender, EventArgs e)
        //============================================================================
        {
            SetSymbologyControlStatus();
        }

        private void btnNodeSymbology_Click(object sender, EventArgs e)
        //=============================================================
        {
            EditSymbology(SymbologyType.Node, cmbNodeSymbology, null);
        }

        private void btnLinkSymbology_Click(object sender, EventArgs e)
        //=============================================================
        {
            EditSymbology(SymbologyType.Link, cmbLinkSymbology, null);
        }

        /// <summary>
        /// Opens the symbology library for the given type, starting from the current name. On OK,
        /// the file list is reloaded and the chosen name is written to the combo. The reload comes
        /// first because PopulateSymbologyFiles clears the items, which would wipe a selection made
        /// before it. Cancel leaves the combo unchanged.
        /// </summary>
        private SemanticCommandCompletion EditSymbology(SymbologyType symbologyType, ComboBox comboBox, Action<Form> onChildDialogReady)
        //======================================
        {
            using var frmSymbology = new AssetModule.frmSymbologyLibrary();
            if (!frmSymbology.Init(symbologyType, comboBox.Text))
            {
                return SemanticCommandCompletion.Failed("The native symbology editor could not be initialized.");
            }

            onChildDialogReady?.Invoke(frmSymbology);
            frmSymbology.ShowDialog();
            if (!frmSymbology.m_bOK)
            {
                return SemanticCommandCompletion.Cancelled("The symbology editor was cancelled; no symbology selection changed.");
            }

            PopulateSymbologyFiles(symbologyType, comboBox);
            // Setting Text selects the matching item if the dialog returned a name that is in the
            // reloaded list.
            comboBox.Text = frmSymbology.m_sName;
            return SemanticCommandCompletion.Completed("The Digital Twin Map Display symbology selection was updated.");
        }

        private async void mnuExportAllTimeSteps_Click(object sender, EventArgs e)
        //==================================================================
        {
            await ExportAllTimeStepsSemanticAsync();
        }

        /// <summary>
        /// Draws every time step by turning off ShowCurrentTimeStepOnly for this one call.
        /// </summary>
        public async System.Threading.Tasks.Task<SemanticCommandCompletion> ExportAllTimeStepsSemanticAsync()
        //========================================================
        {
            if (SaveData() == false)
            {
                return SemanticCommandCompletion.Failed("Digital Twin Map Display settings were not valid, so time steps were not exported.");
            }

            this.UseWaitCursor = true;
            try
            {
                m_pMapDisplayInfo.ShowCurrentTimeStepOnly = false; //export all time steps
                
                await AssetModule.MapDisplayUtl.CreateDigitalTwinMapDisplay(m_pMapDisplayInfo, true, false);
                return SemanticCommandCompletion.Completed("All Digital Twin Map Display time steps were exported.");
            }
            finally
            {
                // The flag is set back to true in finally, so later refreshes and creates draw
                // only the current step even if the export throws.
                m_pMapDisplayInfo.ShowCurrentTimeStepOnly = true;

                this.UseWaitCursor = false;
            }
        }

        /// <summary>
        /// Steps backward one index every 200 ms until the first step, a Stop click, or a failed
        /// refresh. DoEvents lets a pending Stop click set m_bStop before the next pass. Changing
        /// SelectedIndex raises cmbTime_SelectedIndexChanged, which updates m_nTimeStep before the
        /// refresh uses it.
        /// </summary>
        private async void btnAutoBackward_Click(object sender, EventArgs e)
        //===================================================================
        {
            try
            {
                // Cleared at the start, so a Stop from an earlier run does not end this run at
                // once.
                m_bStop = false;

                if (cmbTime.Items.Count < 1) return;

                while (cmbTime.SelectedIndex > 0)
                {                
                    if (m_bStop == true) break;

                    Thread.Sleep(200);
                    cmbTime.SelectedIndex -= 1;
                
                    System.Windows.Forms.Application.DoEvents();

                    if (await RefreshMapDisplayAsync() == false) m_bStop = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Moves one step back and redraws. It does nothing on the first step or when the time list
        /// is empty.
        /// </summary>
        private void btnBackward_Click(object sender, EventArgs e)
        //========================================================
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex <= 0) return;

            cmbTime.SelectedIndex -= 1;

            RefreshMapDisplayAsync();           
        }

        /// <summary>
        /// Keeps m_nTimeStep in step with the user's choice. Changes made during Init, from a list
        /// with fewer than two steps, or to no selection are ignored, and in those cases
        /// m_nTimeStep keeps its earlier value.
        /// </summary>
        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        //====================================================================
        {
            if (m_bInit == true) return;
            if (cmbTime.Items.Count < 2) return;
            if (cmbTime.SelectedIndex < 0) return;

            m_nTimeStep = cmbTime.SelectedIndex;
        }

        /// <summary>
        /// Moves one step forward and redraws. It does nothing on the last step or when the time
        /// list is empty.
        /// </summary>
        private void btnForward_Click(object sender, EventArgs e)
        //=======================================================
        {
            if (cmbTime.Items.Count < 1) return;
            if (cmbTime.SelectedIndex >= cmbTime.Items.Count - 1) return;

            cmbTime.SelectedIndex += 1;

            RefreshMapDisplayAsync();  
        }

        /// <summary>
        /// Mirrors btnAutoBackward_Click, moving toward the last index instead of index 0.
        /// </summary>
        private async void btnAutoForward_Click(object sender, EventArgs e)
        //===================================================================
        {
            try
            {
                m_bStop = false;

                if (cmbTime.Items.Count < 1) return;

                while (cmbTime.SelectedIndex < cmbTime.Items.Count - 1)
                {
                    if (m_bStop == true) break;

                    Thread.Sleep(200);

                    cmbTime.SelectedIndex += 1;
                    
                    System.Windows.Forms.Application.DoEvents();
                    
                    if (await RefreshMapDisplayAsync() == false) m_bStop = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only sets the flag. The auto loops read it on their next pass, after DoEvents has let
        /// this click run.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        //====================================================
        {
            m_bStop = true;
        }

        //end of UI events
        private  async Task<bool> RefreshMapDisplayAsync()
        //=============================================
        {
            // Recreates the map layer when any setting differs from the stored settings or when no
            // map display layer exists. Otherwise it redraws the existing layer for m_nTimeStep.
            // Returns false when the settings cannot be saved or when there is no document window
            // data, and the auto loops stop on false.
            bool bRecreateMap = false;

            // This must run before SaveData, which copies the controls into m_pMapDisplayInfo and
            // would hide any difference.
            if (SettingsChanged() == true) bRecreateMap = true;
            
            if (SaveData() == false) return false;

            if (bRecreateMap == false)
            {
                // The layer check runs only when the settings are unchanged, because a change
                // already forces a rebuild.
                if (ModelModule.HasMapDisplayLayer(false) == false) bRecreateMap = true;                
            }
            
            if (AssetModule.DocWinData.Instance == null) return false;
            // The active time step is set before drawing, so CreateDigitalTwinMapDisplay and the
            // redraw show the newly selected step.
            AssetModule.DocWinData.Instance.SetActiveTimeStep(m_nTimeStep);

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            await AssetModule.MapDisplayUtl.CreateDigitalTwinMapDisplay(m_pMapDisplayInfo, bRecreateMap, false);
            // The active map view is redrawn after the update, so the new step appears during auto
            // stepping.
            await MapView.Active.RedrawAsync(true);
                       
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

            return true;
        }
    }
}
