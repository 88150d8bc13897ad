/*
 * Handles the events of the asset property panel. These include map picking of a link's end nodes,
 * link-style rows in the model grid, the surge graph menus, the default-record and info-table
 * menus, asset hyperlinks, saving edited attributes and showing 2D mesh results. Most handlers
 * first get the asset registry from AssetService and find the active asset with GetActiveAsset,
 * then pass the real work to GISTools, AssetModule, ModelService or a dialog. Attribute edits
 * start in propertyGridGeneral_PropertyValueChanged, which flags each changed CustomProperty and
 * sets m_bAssetDirty. btnAssetSave_Click then writes the flagged values into m_pAssetFeature. Mesh
 * cells are shown in propertyGridModel either from in-memory SWMM results or from the fields of a
 * mesh feature.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

using ArcGIS.Desktop.Mapping;

using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor;


namespace CyneTra.AssetModule
{
    public partial class DocWinProperty : System.Windows.Forms.UserControl
    {

        /// <summary>
        /// Lets the user re-attach the upstream end of the active asset to a node picked live on
        /// the map. The picked ID goes in SwitchNode's fourth argument with an empty fifth, the
        /// mirror of PickDownstreamNodeAsync. On success the map is redrawn and the picker shows
        /// the new node ID; pValue must be a MapAssetPicker or the cast throws.
        /// </summary>
        public async Task<bool> PickUpstreamNodeAsync(object pValue)
        {
            if (AssetService.GetInstance() == null) return false;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("No asset has been selected.", MessageCategory.Error);
                return false;
            }
            // Only non-node assets go on; for a node the method returns false without any message.
            if (pRegInfo.IsNode(nAssetType)) return false;

            ServiceModule.ShowMsg("Please select an upstream node.", MessageCategory.Error);
            // An empty result means nothing was picked, so the method ends before the asset is
            // touched.
            string sID = AssetModule.GetLiveSelectAsset(null, AssetIDType.Node);
            if (string.IsNullOrEmpty(sID)) return false;

            object pAsset = GetActiveAsset();

            // If the switch fails, neither the map nor the picker value is changed.
            if (!await GISTools.SwitchNode(pAsset, nAssetType, sAssetID, sID, ""))
                return false;

            if (MapView.Active != null) MapView.Active.RedrawAsync(false);
            MapAssetPicker pPicker = (MapAssetPicker)pValue;
            pPicker.AssetID = sID;

            ServiceModule.ShowMsg("Node " + sID + " has been selected.", MessageCategory.Error);

            return true;
        }

        /// <summary>
        /// Same flow as PickUpstreamNodeAsync, but the picked node is passed as SwitchNode's fifth
        /// argument with an empty fourth.
        /// </summary>
        public async Task<bool> PickDownstreamNodeAsync(object pValue)
        {
            if (AssetService.GetInstance() == null) return false;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("No asset has been selected.", MessageCategory.Error);
                return false;
            }
            if (pRegInfo.IsNode(nAssetType)) return false;

            ServiceModule.ShowMsg("Please select a downstream node.", MessageCategory.Error);
            string sID = AssetModule.GetLiveSelectAsset(null, AssetIDType.Node);
            if (string.IsNullOrEmpty(sID)) return false;


            object pAsset = GetActiveAsset();

            if (!await GISTools.SwitchNode(pAsset, nAssetType, sAssetID, "", sID))
                return false;

            if (MapView.Active != null) MapView.Active.RedrawAsync(false);
            MapAssetPicker pPicker = (MapAssetPicker)pValue;
            pPicker.AssetID = sID;

            ServiceModule.ShowMsg("Node " + sID + " has been selected.", MessageCategory.Error);

            return true;
        }

        


        // *********************************************

        private void propertyGridModel_SelectedGridItemChanged(object sender, SelectedGridItemChangedEventArgs e)
        {
            // m_bRead swallows exactly one selection change. The flag is cleared and this event is
            // ignored, so the next selection change is handled normally.
            if (m_bRead)
            {
                m_bRead = false;
                return;
            }

            GridItem pGrid = e.NewSelection;
            if(pGrid == null) return;
            object v = pGrid.Value;
            if(v == null) return;

            // Rows are matched by their display label, so renaming one of these labels in the
            // model grid stops it acting as a link.
            string sName = pGrid.Label;
            // model hyperlinks
            if (sName == "From" || sName == "To" || sName == "Critical Junction" || sName == "Target Junction")
            { // node
                // The value is cast straight to string, so a row holding a non-string value would
                // throw here.
                string sID = (string)v;
                SelectAsset(true, sID, false);
            }
            else if (sName == "Critical Pipe")
            {
                string sID = (string)v;
                SelectAsset(false, sID, false);
            }
        }

        /// <summary>
        /// Turns a model node or link ID into its asset type through the water or SWMM model info.
        /// It then either loads that asset's data into the panel (bReadData) or selects the feature
        /// by ID and flashes it in the active map view. A failed lookup, a missing feature or a
        /// missing layer ends the method quietly; being async void, it cannot be awaited by
        /// callers.
        /// </summary>
        private async void SelectAsset(bool bIsNode, string sID, bool bReadData)
        {
            if(string.IsNullOrEmpty(sID)) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sAssetID = "";
            int nType = -1;
            string sFromID = "";
            string sToID = "";
            // The registry decides which model is searched: water projects use ModelInfo, all
            // others use SWMMModelInfo.
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (bIsNode)
                {
                    if (!pModelInfo.FindNode(sID, ref nType, ref sAssetID)) return;
                }
                else
                {
                    if (!pModelInfo.FindLink(sID, ref nType, ref sAssetID, ref sFromID, ref sToID))
                        return;
                }
            }
            else
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (bIsNode)
                {
                    if (!pModelInfo.FindNode(sID, ref nType, ref sAssetID))
                        return;
                }
                else
                {
                    if (!pModelInfo.FindLink(sID, ref nType, ref sAssetID, ref sFromID, ref sToID))
                        return;
                }
            }
            // nType starts at -1, so a lookup that reports success without setting a type still
            // stops here.
            if (nType < 0) {
                return;
            }

            if (bReadData)
            {
                await Instance.ReadAssetData(nType, sID, true, true);
            }
            else
            {
                ArcGIS.Core.Data.Feature pFeature = await AssetModule.SelectAssetByID(nType, sID);
                if (pFeature == null) return;

                ArcGIS.Desktop.Mapping.FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(nType);
                if (pFeatureLayer == null) return;

                // FlashFeature is an ArcGIS Pro mapping call, so it runs through QueuedTask on the
                // main CIM thread.
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => {
                    ArcGIS.Desktop.Mapping.MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
                });

            }

        }


        /// <summary>
        /// The live-select button is shown only while the model grid displays an OptionQuality
        /// object; any other object, or none, hides it.
        /// </summary>
        private void propertyGridModel_SelectedObjectsChanged(object sender, EventArgs e)
        {
            bool bVisible = false;
            object v = propertyGridModel.SelectedObject;
            if (v != null)
            {
                if (v is OptionQuality) bVisible = true;
            }

            btnLiveSelect.Visible  = bVisible;
        }

        /// <summary>
        /// Checks run in order: water project, then model tab visible with an object shown, then
        /// surge licence, and the first failure shows its message and stops. The form is disposed
        /// if Init fails; otherwise it is handed to GraphWorkspaceService.
        /// </summary>
        private void mnuSurgeGraph_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (!pRegInfo.IsWater())
            {
                ServiceModule.ShowMsg("Surge graph only applies to water application.", MessageCategory.Error);
                return;
            }
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
            {
                ServiceModule.ShowMsg("Graph only applies to a digital twin asset.", MessageCategory.Error);
                return;
            }
            if (!AssetModule.IsSurgeLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Surge license to create a surge graph.", MessageCategory.Error);
                return;
            }

            object pAsset = GetActiveAsset();
            if (pAsset == null) return;

            Surge.frmSurgeGraph frm = new Surge.frmSurgeGraph();
            if (!frm.Init(pAsset, true, null)) {
                frm.Dispose();
                return;
            }
            GraphWorkspaceService.OpenGraph(frm);
        }

        /// <summary>
        /// Unlike the single graph, this needs no active asset; the profile form is set up at time
        /// step 0.
        /// </summary>
        private async void mnuSurgeProfile_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (!pRegInfo.IsWater())
            {
                ServiceModule.ShowMsg("Surge profile only applies to water application.", MessageCategory.Error);
                return;
            }
            if (!AssetModule.IsSurgeLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Surge license to create a surge profile.", MessageCategory.Error);
                return;
            }

            int nTimeStep = 0;

            Surge.frmSurgeGraphProfile frm = new Surge.frmSurgeGraphProfile();
            if (!await frm.InitAsync(nTimeStep)) {
                frm.Dispose();
                return;
            }
            GraphWorkspaceService.OpenGraph(frm);
        }

        private async void mnuSurgeMultipleGraph_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (!pRegInfo.IsWater())
            {
                ServiceModule.ShowMsg("Surge multiple graph only applies to water application.", MessageCategory.Error);
                return;
            }
            // A map selection is required, since the multiple-graph form is opened without an
            // asset argument.
            if (!await AssetModule.HasSelectionAsync())
            {
                ServiceModule.ShowMsg("Please select some assets to show surge multiple graphs.", MessageCategory.Error);
                return;
            }

            Surge.frmSurgeGraphMultiple frm = new Surge.frmSurgeGraphMultiple();
            if (!await frm.InitAsync()) {
                frm.Dispose();
                return;
            }
            GraphWorkspaceService.OpenGraph(frm);
        }

        /// <summary>
        /// Stores the asset now shown as the registry's default record, but only after the user
        /// confirms. Errors from SetDefaultAssetRecord are shown as a message, not thrown.
        /// </summary>
        private void mnuSaveAsDefault_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (!tabPageModel.PageVisible) return;
            object pAsset = GetActiveAsset();
            if (pAsset == null) return;

            DialogResult rt = MessageBox.Show("Are you sure you want to save current record as default?", "Edit", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (rt != DialogResult.Yes) return;
            try
            {
                pRegInfo.SetDefaultAssetRecord(pAsset);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Opens the attribute table editor for the active asset's type. When map features of that
        /// type are selected, their IDs are passed to the editor. An empty selection set is turned
        /// into null, the same as having no selection.
        /// </summary>
        private async void mnuInfoTable_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            int nAssetType = -1;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID)) return;

            InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable(nAssetType); ;
            if (pInfoTable == null) return;

            var pSelectedIDSet = await GISTools.GetSelectedAssetIDSet(nAssetType);
            var pIDSet = (pSelectedIDSet != null && pSelectedIDSet.Count > 0) ? pSelectedIDSet : null;
            Utl.frmEditDataTable frm = new Utl.frmEditDataTable();
            if(!frm.Init(pInfoTable, nAssetType, pIDSet)) return;
            // The editor is modal and owned by this control.
            frm.ShowDialog(this);
        }
        // **************************************

        private void EditHyperLink(bool bLaunch)
        {
            if (AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            int nAssetType = -1;
            string sAssetID = "";
            if(!GetActiveAsset(out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("Please select an asset.", MessageCategory.Error);
                return;
            }
            if (string.IsNullOrEmpty(sAssetID)) return;

            // assign hyperlinks to asset
            if (!pRegInfo.IsWater() && nAssetType == (int)SewerAssetType.Mesh) // SWMM mesh
            {
                ServiceModule.ShowMsg("Mesh cells do not support hyperlinks.", MessageCategory.Error);
                return;
            }

            HyperlinkInfo pHyperlinkInfo = AssetService.GetInstance().GetHyperlinkInfo();
            if (pHyperlinkInfo == null) return;

            bool bNewInfo = false;
            AssetHyperLink pHyperLinkInfo = pHyperlinkInfo.GetAssetHyperLink(nAssetType, sAssetID);
            // With no stored record, a new empty one is made for the dialog; bNewInfo remembers
            // this for the save step.
            if (pHyperLinkInfo == null)
            {
                pHyperLinkInfo = new AssetHyperLink(sAssetID);
                bNewInfo = true;
            }

            if (bLaunch)
            {
                if (pHyperLinkInfo.Hyperlinks != null && pHyperLinkInfo.Hyperlinks.Count == 1) {

                    HyperlinkUtl.OpenWithDefaultApp(pHyperLinkInfo.Hyperlinks[0].Path);
                    return;
                }
            }

            frmHyperlink dlg = new frmHyperlink();
            if (!dlg.Init(pHyperLinkInfo)) return;
            dlg.ShowDialog(this);
            if (!dlg.m_bOK) return;

            // A new record is saved only when the dialog returns at least one hyperlink, so
            // closing with an empty list adds nothing. An existing record is saved even if it is
            // now empty.
            if (bNewInfo)
            {
                if (dlg.m_pDataInfo == null || dlg.m_pDataInfo.Hyperlinks == null || dlg.m_pDataInfo.Hyperlinks.Count < 1) return;
            }

            // The record is put into the in-memory HyperlinkInfo first, and the whole collection
            // is then written to the database.
            pHyperlinkInfo.SetAssetHyperLink(nAssetType, dlg.m_pDataInfo);
            AssetService.GetInstance().SaveHyperlinkInfoToDB(pHyperlinkInfo);

        }


        private void btnHyperlink_ButtonClick(object sender, EventArgs e)
        {
            EditHyperLink(true);
        }

        private void mnuEditHyperlink_Click(object sender, EventArgs e)
        {
            EditHyperLink(false);
        }

        /// <summary>
        /// Marks the edited CustomProperty as dirty, so btnAssetSave_Click writes only changed
        /// fields, and enables the save button. The property is found by the descriptor name, not
        /// the display name.
        /// </summary>
        private void propertyGridGeneral_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            if (propertyGridGeneral.SelectedObject == null) return;
            CustomClass mCustomObject = (CustomClass)propertyGridGeneral.SelectedObject;
            if (mCustomObject == null) return;

            string sKey = e.ChangedItem.PropertyDescriptor.Name;
            if (string.IsNullOrEmpty(sKey)) return;
            CustomProperty pProperty = mCustomObject.GetProperty(sKey);
            pProperty.Dirty = true;

            m_bAssetDirty = true;
            btnAssetSave.Enabled = true;
        }

        /// <summary>
        /// Writes every dirty property of the general grid into m_pAssetFeature inside a
        /// QueuedTask, then clears the dirty state and logs the edit. Nothing happens unless a
        /// change has been made and a feature is loaded.
        /// </summary>
        private async void btnAssetSave_Click(object sender, EventArgs e)
        {
            if (!m_bAssetDirty) return;
            if (m_pAssetFeature == null) return;
            if (propertyGridGeneral.SelectedObject == null) return;
            CustomClass mCustomObject = (CustomClass)propertyGridGeneral.SelectedObject;
            if (mCustomObject == null) return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            try
            {
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                {
                    bool bDirty = false;
                    foreach (CustomProperty pProperty in mCustomObject) {
                        if (!pProperty.Dirty) continue;

                        // Properties whose name has no matching field in the feature are skipped
                        // without a message.
                        int nField = m_pAssetFeature.FindField(pProperty.Name);
                        if (nField < 0) continue;

                        try
                        {
                            // If an assignment throws, the message is shown and the lambda returns
                            // at once, so Store is not called in this pass.
                            m_pAssetFeature[nField] = pProperty.Value;
                            bDirty = true;
                        }
                        catch (Exception ex)
                        {
                            ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                            return;
                        }
                    }
                    // Store is called only when at least one field was assigned.
                    if (bDirty) m_pAssetFeature.Store();
                });

                m_bAssetDirty = false;
                btnAssetSave.Enabled = false;

                // log
                int nAssetType = 0;
                string sAssetID = "";
                // The log uses the active asset's type name and ID; with no active asset the edit
                // is saved but not logged.
                if (Instance.GetActiveAsset(out nAssetType, out sAssetID))
                {
                    string sType = pRegInfo.GetAssetTypeName(nAssetType);
                    Logger.AddLog(LogArea.GIS, LogAction.Edit, sType, sAssetID, "Edit asset attributes.");
                }

            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }



        /// <summary>
        /// Builds the display settings list from the grid's properties, leaving out key fields.
        /// LayerName is matched exactly, while the ID fields are matched without regard to case,
        /// e.g. objectid, ObjectID and OBJECTID are all dropped.
        /// </summary>
        private List<FieldDisplayInfo> GetFieldDisplayInfos(CustomClass pAsset)
        {
            List<FieldDisplayInfo> pFldInfoList = new List<FieldDisplayInfo>();

            foreach(CustomProperty pProperty in pAsset)
            {
                string sKey = pProperty.Name;
                if (string.IsNullOrEmpty(sKey)) continue;
                if (sKey == "LayerName" || sKey.ToUpper() == "OBJECTID" ||
                    sKey.ToUpper() == "FACILITYID" || sKey.ToUpper() == "ASSETID" || sKey.ToUpper() == "GLOBALID") continue;

                string sCategory = pProperty.Category;
                // The default category is stored as an empty string instead of its caption.
                if (sCategory == "Asset Attributes") sCategory = "";
                pFldInfoList.Add(new FieldDisplayInfo(sKey, pProperty.DisplayName,
                    pProperty.Visible, sCategory));

            }
            return pFldInfoList;

        }

        /// <summary>
        /// Indexes the list by field name. With duplicate names the later entry wins, and a null
        /// list gives an empty dictionary.
        /// </summary>
        private Dictionary<string, FieldDisplayInfo> GetFieldDisplayDictionary(List<FieldDisplayInfo> pFldInfoList)
        {
            Dictionary<string, FieldDisplayInfo> pDictionary = new Dictionary<string, FieldDisplayInfo>();
            if (pFldInfoList != null)
            {
                foreach (FieldDisplayInfo pInfo in pFldInfoList)
                {
                    pDictionary[pInfo.Name] = pInfo;
                }
            }

            return pDictionary;
        }

        /// <summary>
        /// Builds read-only display properties for a mesh cell from the SWMM model's in-memory
        /// results. The asset ID is parsed as an index into MeshResults, e.g. with five results, ID
        /// "3" reads MeshResults[3] while "7" returns null. Values are rounded to the registry's
        /// output or flow precision and given US or metric unit suffixes.
        /// </summary>
        private CustomClass GetMeshProperties(string sAssetID, bool bIsUSUnit)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return null;

            long nIndex = StringHandling.Str2Int(sAssetID, 0);
            MeshResult[] pResult = pModelInfo.MeshResults;
            if (pResult == null || pResult.Length <= nIndex) return null;

            MeshResult r = pResult[nIndex];
            if (r == null) return null;

            string sDepth = bIsUSUnit ? " ft" : " m";
            string sFlow = bIsUSUnit ? " cfs" : " cms";
            string sVelocity = bIsUSUnit ? " ft/s" : " m/s";
            string sVol = bIsUSUnit ? " ft3" : " m3";
            CustomClass p = new CustomClass();

            string sCategory = "(ID)";
            p.Add(new CustomProperty("MeshID", "Mesh ID", sCategory, sAssetID, typeof(string), true, true));

            sCategory = "Output";
            p.Add(new CustomProperty("Depth", "Water Depth", sCategory, Math.Round(r.D, pRegInfo.OutputPrecision) + " " + sDepth, typeof(string), true, true));
            p.Add(new CustomProperty("Flow", "Flow", sCategory, Math.Round(r.O, pRegInfo.FlowPrecision) + " " + sFlow, typeof(string), true, true));
            p.Add(new CustomProperty("Velocity", "Velocity", sCategory, Math.Round(r.V, pRegInfo.OutputPrecision) + " " + sVelocity, typeof(string), true, true));
            p.Add(new CustomProperty("MaxDepth", "Max Depth", sCategory, Math.Round(r.MD, pRegInfo.OutputPrecision) + " " + sDepth, typeof(string), true, true));
            p.Add(new CustomProperty("Infiltration", "Infiltration", sCategory, Math.Round(r.I, pRegInfo.FlowPrecision) + " " + sFlow, typeof(string), true, true));
            p.Add(new CustomProperty("Evaporation", "Evaporation", sCategory, Math.Round(r.E, pRegInfo.FlowPrecision) + " " + sFlow, typeof(string), true, true));

            // The volume summary is added only when a summary list exists for this index with at
            // least 13 values, since the highest index read is 12. Otherwise only the ID and
            // output groups appear.
            if (pModelInfo.MeshSummary != null && pModelInfo.MeshSummary.Count > nIndex)
            {
                List<float> fV = pModelInfo.MeshSummary[(int)nIndex];
                if (fV != null && fV.Count >= 13)
                {
                    sCategory = "Summary: Volume";
                    p.Add(new CustomProperty("InitVol", "Initial Volume", sCategory, Math.Round(fV[0], pRegInfo.OutputPrecision) + " " + sVol, typeof(string), true, true));
                    p.Add(new CustomProperty("FinalVol", "Final Volume", sCategory, Math.Round(fV[1], pRegInfo.OutputPrecision) + " " + sVol, typeof(string), true, true));

                    sCategory = "Summary: Inflow";
                    p.Add(new CustomProperty("InflowVol", "1D to 2D Inflow Volume", sCategory, Math.Round(fV[2], pRegInfo.OutputPrecision) + " " + sVol, typeof(string), true, true));
                    p.Add(new CustomProperty("BoundaryInflow", "2D Boundary Inflow Volume", sCategory, Math.Round(fV[3], pRegInfo.OutputPrecision) + " " + sVol, typeof(string), true, true));
                    p.Add(new CustomProperty("RainfallInflow", "Rainfall Volume on Mesh", sCategory, Math.Round(fV[4], pRegInfo.OutputPrecision) + " " + sVol, typeof(string), true, true));
                    p.Add(new CustomProperty("SourceInflow", "Direct Source Inflow Volume", sCategory, Math.Round(fV[5], pRegInfo.OutputPrecision) + " " + sVol, typeof(string), true, true));
                    p.Add(new CustomProperty("NeighborInflow", "Inflow Volume from Neighboring Meshes", sCategory, Math.Round(fV[6], pRegInfo.OutputPrecision) + " " + sVol, typeof(string), true, true));

                    sCategory = "Summary: Outflow";
                    p.Add(new CustomProperty("OutflowVol", "2D to 1D Outflow Volume", sCategory, Math.Round(fV[7], pRegInfo.OutputPrecision) + " " + sVol, typeof(string), true, true));
                    p.Add(new CustomProperty("BoundaryOutflow", "2D Boundary Outflow Volume", sCategory, Math.Round(fV[8], pRegInfo.OutputPrecision) + " " + sVol, typeof(string), true, true));
                    p.Add(new CustomProperty("EvapOutflow", "Evaporation Volume on Mesh", sCategory, Math.Round(fV[9], pRegInfo.OutputPrecision) + " " + sVol, typeof(string), true, true));
                    p.Add(new CustomProperty("InfiltrationOutflow", "Infiltration Volume", sCategory, Math.Round(fV[10], pRegInfo.OutputPrecision) + " " + sVol, typeof(string), true, true));
                    p.Add(new CustomProperty("NeighborOutflow", "Outflow Volume to Neighboring Meshes", sCategory, Math.Round(fV[11], pRegInfo.OutputPrecision) + " " + sVol, typeof(string), true, true));

                    sCategory = "Summary: Continuity Error";
                    // The continuity error is shown as a percentage, not as a volume.
                    p.Add(new CustomProperty("Error", "Continuity Error", sCategory, Math.Round(fV[12], pRegInfo.OutputPrecision) + " %", typeof(string), true, true));

                }
            }
            return p;
        }

        /// <summary>
        /// Shows a mesh cell from model results by ID. The grid is cleared before the properties
        /// are built, so on failure it stays empty. On success the model tab is shown and the ID is
        /// added to the history.
        /// </summary>
        private async Task<bool> ReadMeshAttributes(string sAssetID, bool bIsUSUnit)
        {
            propertyGridModel.SelectedObject = null;
            propertyGridModel.Refresh();

            CustomClass pProperties = GetMeshProperties(sAssetID, bIsUSUnit);
            if (pProperties == null)
            {
                return false;
            }

            propertyGridModel.Visible = true;
            propertyGridModel.SelectedObject = pProperties;
            propertyGridModel.Refresh();
            tabPageModel.PageVisible = true;

            AddIDHistory(false, 11, sAssetID);

            return true;
        }

        /// <summary>
        /// Shows a mesh cell from the fields of a mesh feature instead of from model results. A
        /// null feature clears and hides the grid.
        /// </summary>
        private async Task<bool> ReadMeshAttributes(ArcGIS.Core.Data.Feature pFeature, bool bIsUSUnit)
        {
            if (pFeature == null)
            {
                propertyGridModel.SelectedObject = null;
                propertyGridModel.Refresh();
                propertyGridModel.Visible = false;
                return false;
            }

            // object ID
            string sAssetID = "";
            // Field reads are ArcGIS Core data calls, so they run in QueuedTask; sAssetID is set
            // inside the lambda and read after the await.
            MeshProperty pMeshProperty =  await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => {
                MeshObject pObject = new MeshObject();
                int nField = -1;

                nField = pFeature.FindField("MeshID");
                // A feature without a MeshID field yields null, which hides the grid below. Every
                // other field is optional and keeps its default when absent.
                if (nField < 0) return null;
                pObject.ID = StringHandling.DBObj2Int(pFeature[nField]);
                sAssetID = pObject.ID.ToString();

                nField = pFeature.FindField("Depth");
                if(nField >= 0) pObject.Depth = StringHandling.DBObj2Dbl(pFeature[nField]);
                nField = pFeature.FindField("Flow");
                if (nField >= 0) pObject.Outflow = StringHandling.DBObj2Dbl(pFeature[nField]);
                nField = pFeature.FindField("Velocity");
                if (nField >= 0) pObject.Velocity = StringHandling.DBObj2Dbl(pFeature[nField]);
                nField = pFeature.FindField("MaxDepth");
                if (nField >= 0) pObject.MaxDepth = StringHandling.DBObj2Dbl(pFeature[nField]);

                // Custom1, Custom2 and Custom3 feed Z, Infiltration and Evaporation in that order.
                nField = pFeature.FindField("Custom1");
                if (nField >= 0) pObject.Z = StringHandling.DBObj2Dbl(pFeature[nField]);
                nField = pFeature.FindField("Custom2");
                if (nField >= 0) pObject.Infiltration = StringHandling.DBObj2Dbl(pFeature[nField]);
                nField = pFeature.FindField("Custom3");
                if (nField >= 0) pObject.Evaporation = StringHandling.DBObj2Dbl(pFeature[nField]);

                return pObject.GetMeshProperty(bIsUSUnit, 2, 2);
            });

            if (pMeshProperty == null)
            {
                // On this path the grid is hidden, but its previous object is not cleared, unlike
                // the null-feature path.
                propertyGridModel.Visible = false;
                return false;
            }

            propertyGridModel.Visible = true;
            propertyGridModel.SelectedObject = pMeshProperty;
            propertyGridModel.Refresh();
            tabPageModel.PageVisible = true;

            AddIDHistory(false, 11, sAssetID);

            return true;

        }

    }
}
