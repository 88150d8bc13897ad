/*
 * Handles the events of an asset property panel: picking and flashing assets named in the model
 * grid, opening surge, 2D, data table, hyperlink and search dialogs, tracing the network up or
 * down, and editing GIS attributes. Attribute editing is a cycle that shares m_pAssetFeature and
 * m_bAssetDirty. ReadAssetAttributes fills propertyGridGeneral from a feature and keeps that
 * feature, grid edits mark single properties dirty, and btnAssetSave_Click writes only the dirty
 * values back and stores the feature. Field captions, visibility and categories come from the
 * registry's per-type display info, which the field options dialog rewrites before the grid is
 * rebuilt. Many handlers first read AssetRegInfo and stop quietly when it is null or the
 * water/SWMM mode does not fit.
 */
using ArcGIS.Core.Internal.CIM;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Application.Utl;
using CyneTra.AssetModule.Utl;
using CyneTra.Calculator;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Unit;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor;
using CyneTra.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public partial class DocWinProperty : UserControl
    {
        /// <summary>
        /// Reconnects the active link to a node the user picks on the map, then writes the picked
        /// ID into the grid editor passed as pValue. It returns true only when a node was picked
        /// and GISTools.SwitchNode succeeded. If the active asset is itself a node, it returns
        /// false without a message.
        /// </summary>
        public async Task<bool> PickDownstreamNodeAsync(object pValue)
        {
            if (CyneTra.Application.AssetService.GetInstance() == null)
                return false;
            // Read before the active-asset check, so it is needed only for the node test below.
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            int nAssetType = 0;
            string sAssetID = "";
            //is selected asset a pipe
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("No asset has been selected.", CyneTra.Core.Common.MessageCategory.Warning);
                return false;
            }
            if (pRegInfo.IsNode(nAssetType))
            {
                return false;
            }
            // The message goes out before the live selection starts, so the user knows what to
            // click while GetLiveSelectAsset waits for a node.
            ServiceModule.ShowMsg("Please select a downstream node.", CyneTra.Core.Common.MessageCategory.Warning);

            // Only node assets can be picked; an empty or null result means the pick was cancelled
            // or found nothing, and nothing is changed.
            string sID = AssetModule.GetLiveSelectAsset(null, AssetIDType.NodeAssets);

            if (string.IsNullOrEmpty(sID))
                return false;

            object pAsset = GetActiveAsset();

            //Update pipe
            if (!await GISTools.SwitchNode(pAsset, nAssetType, sAssetID, "", sID))
            {
                return false;
            }

            if (MapView.Active != null)
                MapView.Active.RedrawAsync(false);

            // pValue must be a MapAssetPicker; the cast is reached only after the node switch has
            // succeeded.
            MapAssetPicker pPicker = (MapAssetPicker)pValue;
            pPicker.AssetID = sID;

            ServiceModule.ShowMsg("Node " + sID + " has been selected.", MessageCategory.Warning);
            return true;
        }

        /// <summary>
        /// Flashes the node or link whose ID is shown in the newly selected model grid row. Only
        /// rows labelled From, To, Critical Junction or Critical Pipe react, and the labels are
        /// matched exactly, including case.
        /// </summary>
        private void propertyGridModel_SelectedGridItemChanged(object sender, SelectedGridItemChangedEventArgs e)
        {
            //break double click
            if (m_bRead)
            {
                m_bRead = false;
                return;
            }

            GridItem newSelected = e.NewSelection;
            if (newSelected != null)
            {
                if (newSelected.Value != null)
                {
                    string sLabel = newSelected.Label;
                    if (sLabel == "From" || sLabel == "To" || sLabel == "Critical Junction")
                    {
                        // The value is cast to string, so these rows must hold string IDs.
                        string sNodeID = (string)newSelected.Value;
                        // bReadData is false, so the asset is only flashed on the map and the
                        // panel keeps showing the current asset.
                        SelectAsset(true, sNodeID, false);
                    }
                    else if (sLabel == "Critical Pipe")
                    {
                        string sLinkID = (string)newSelected.Value;
                        SelectAsset(false, sLinkID, false);
                    }
                }
            }
        }
        /// <summary>
        /// Finds the type of a node or link ID in the loaded model and then either loads that asset
        /// into the panel (bReadData true) or selects and flashes its feature. The water model and
        /// the SWMM model share the same FindNode/FindLink pattern, and only the model info object
        /// differs.
        /// </summary>
        private async void SelectAsset(bool bIsNode, string sID, bool bReadData)
        {
            if (string.IsNullOrEmpty(sID))
                return;

            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            string sAssetID = "";
            // -1 marks "type not found"; the find calls must overwrite it before the asset can be
            // shown.
            int nType = -1;
            // The from and to node IDs are filled only for links and are not used further here.
            string sFromID = "";
            string sToID = "";

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (bIsNode)
                {
                    if (!pModelInfo.FindNode(sID, ref nType, ref sAssetID))
                        return;
                }
                else
                {
                    if (!pModelInfo.FindLink(sID, ref nType, ref sAssetID, ref sFromID, ref sToID))
                    {
                        return;
                    }
                }
            }
            else
            {
                CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (bIsNode)
                {
                    if (!pModelInfo.FindNode(sID, ref nType, ref sAssetID))
                    {
                        return;
                    }
                }
                else
                {
                    if (!pModelInfo.FindLink(sID, ref nType, ref sAssetID, ref sFromID, ref sToID))
                    {
                        return;
                    }
                }
            }
            // Guards against a find call that returns true without setting a valid type.
            if (nType < 0)
            {
                return;
            }

            if (bReadData)
            {
                //search destination
                await Instance.ReadAssetData(nType, sID, true);
            }
            else
            {
                //flash asset
                ArcGIS.Core.Data.Feature pFeature = await AssetModule.SelectAssetByID(nType, sID, false);
                if (pFeature == null) return;

                FeatureLayer pFeatureLayer = AssetModule.GetAssetLayer(nType);
                if (pFeatureLayer == null) return;

                // The flash runs on the QueuedTask thread and uses MapView.Active, so it needs an
                // open active map view.
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                {
                    MapView.Active.FlashFeature(pFeatureLayer, pFeature.GetObjectID());
                });
            }
        }
        /// <summary>
        /// The live select button is shown only while the model grid displays an OptionQuality
        /// object and is hidden for any other object or none.
        /// </summary>
        private void propertyGridModel_SelectedObjectsChanged(object sender, EventArgs e)
        {
            bool bVisible = false;
            object pObject = propertyGridModel.SelectedObject;
            if (pObject != null)
            {
                if (pObject is OptionQuality)
                    bVisible = true;
            }
            btnLiveSelect.Visible = bVisible;
        }
        /// <summary>
        /// Opens the surge graph for the active twin asset. The checks run in a fixed order: water
        /// application, then a visible model tab with a selected object, then surge licence
        /// eligibility, then an active asset. The first failing check shows its message and stops;
        /// the missing asset case stops without one.
        /// </summary>
        private void mnuSurgeGraph_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (!pRegInfo.IsWater())
            {
                ServiceModule.ShowMsg("Surge graph only applies to water application.", MessageCategory.Warning);
                return;
            }

            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
            {
                ServiceModule.ShowMsg("Graph only applies to a digital twin asset.", MessageCategory.Warning);
                return;
            }

            if (!AssetModule.IsSurgeLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Surge license to create a surge graph.", MessageCategory.Warning);
                return;
            }

            object pAsset = GetActiveAsset();
            if (pAsset == null)
                return;

            // The main window is the owner of the modal dialog, so the graph stays on top of the
            // host application.
            IWin32Window pWindow = WinControl.GetMainWindow();

            CyneTra.AssetModule.Surge.frmSurgeGraph frm = new CyneTra.AssetModule.Surge.frmSurgeGraph();
            // Init gets the asset, true, no extra object and false; a false result means the graph
            // cannot be built, and no dialog is shown.
            if (!frm.Init(pAsset, true, null, false))
                return;

            frm.ShowDialog(pWindow);
        }
        /// <summary>
        /// Opens the surge profile dialog. Unlike the surge graph, it does not need an asset in the
        /// panel, only the water application and surge licence eligibility.
        /// </summary>
        private async void mnuSurgeProfile_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (!pRegInfo.IsWater())
            {
                ServiceModule.ShowMsg("Surge profile only applies to water application.", MessageCategory.Warning);
                return;
            }


            if (!AssetModule.IsSurgeLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Surge license to create a surge profile.", MessageCategory.Warning);
                return;
            }

            // The profile always starts at time step 0.
            int nTimeStep = 0;

            CyneTra.AssetModule.Surge.frmSurgeGraphProfile frm = new CyneTra.AssetModule.Surge.frmSurgeGraphProfile();
            if (!await frm.InitAsync(nTimeStep))
                return;

            // Shown without an owner window, unlike the other surge dialogs.
            frm.ShowDialog();
        }
        /// <summary>
        /// Opens the surge multiple graph dialog for the current map selection. It needs at least
        /// one selected node or link asset, checked asynchronously before the form is created.
        /// </summary>
        private async void mnuSurgeMultipleGraph_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (!pRegInfo.IsWater())
            {
                ServiceModule.ShowMsg("Surge multiple graph only applies to water application.", MessageCategory.Warning);
                return;
            }

            if (!await AssetModule.HasSelectionAsync(AssetIDType.NodeLinkAssets))
            {
                ServiceModule.ShowMsg("Please select some assets to show surge multiple graphs.", MessageCategory.Warning);
                return;
            }

            CyneTra.AssetModule.Surge.frmSurgeGraphMultiple de = new CyneTra.AssetModule.Surge.frmSurgeGraphMultiple();
            if (!await de.InitAsync()) return;
            de.ShowDialog(this);
        }

        /// <summary>
        /// Saves the asset shown in the model tab as the default record for its type in the
        /// registry. Only an explicit Yes continues; No and Cancel both leave the defaults
        /// unchanged.
        /// </summary>
        private void mnuSaveAsDefault_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (!tabPageModel.PageVisible)
                return;

            object pAsset = GetActiveAsset();
            if (pAsset == null)
                return;

            DialogResult result = MessageBox.Show("Are you sure you want to save current record as default?", "Edit", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            if (result != DialogResult.Yes)
                return;

            try
            {
                pRegInfo.SetDefaultAssetRecord(pAsset);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }

        }

        /// <summary>
        /// Opens the editable data table for the active asset's type. If assets of that type are
        /// selected on the map, the table is limited to their IDs; otherwise it gets null.
        /// </summary>
        private async void mnuInfoTable_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            int nAssetType = -1;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
                return;

            InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable(nAssetType);
            if (pInfoTable == null)
                return;

            HashSet<string> pSelectedIDSet = await GISTools.GetSelectedAssetIDSet(nAssetType);
            // An empty selection is mapped to null, so the form sees either a non-empty ID set or
            // null, never an empty set.
            HashSet<string> pIDSet = (pSelectedIDSet != null && pSelectedIDSet.Count > 0)
                ? pSelectedIDSet
                : null;

            CyneTra.AssetModule.Utl.frmEditDataTable frm = new CyneTra.AssetModule.Utl.frmEditDataTable();
            if (!frm.Init(pInfoTable, nAssetType, pIDSet))
                return;

            frm.ShowDialog(this);

        }
        /// <summary>
        /// Shows or edits the hyperlinks of the active asset. With bLaunch true and exactly one
        /// stored link, that link opens in its default app and no dialog appears. Otherwise the
        /// hyperlink dialog opens on the existing record, or on a new empty record when the asset
        /// has none yet.
        /// </summary>
        private void EditHyperLink(bool bLaunch)
        {
            if (CyneTra.Application.AssetService.GetInstance() == null)
                return;

            int nAssetType = -1;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("Please select an asset.", MessageCategory.Warning);
                return;
            }

            if (string.IsNullOrEmpty(sAssetID))
                return;

            HyperlinkInfo pHyperlinkInfo = AssetService.GetInstance().GetHyperlinkInfo();
            if (pHyperlinkInfo == null)
                return;

            bool bNewData = false;
            AssetHyperLink pDataInfo = pHyperlinkInfo.GetAssetHyperLink(nAssetType, sAssetID);
            if (pDataInfo == null)
            {
                pDataInfo = new AssetHyperLink(sAssetID);
                // bNewData tracks that the record was made here and is not yet stored in
                // pHyperlinkInfo.
                bNewData = true;
            }

            if (bLaunch)
            {
                // With zero links or more than one link, launching falls through to the dialog so
                // the user can add a link or choose one.
                if (pDataInfo.Hyperlinks != null && pDataInfo.Hyperlinks.Count == 1)
                {
                    //open the hyperlink
                    HyperlinkUtl.OpenWithDefaultApp(pDataInfo.Hyperlinks[0].Path);
                    return;
                }
            }

            frmHyperlink frm = new frmHyperlink();
            if (!frm.Init(pDataInfo))
                return;

            frm.ShowDialog(this);
            if (!frm.m_bOK)
                return;

            // A new record that comes back with no links is discarded, so assets without
            // hyperlinks get no empty entry. An existing record is saved even when the user
            // removed all its links.
            if (bNewData && (frm.m_pDataInfo == null || frm.m_pDataInfo.Hyperlinks == null || frm.m_pDataInfo.Hyperlinks.Count < 1))
                return;

            // The record returned by the dialog replaces the stored one, and then the whole
            // hyperlink info is written to the database.
            pHyperlinkInfo.SetAssetHyperLink(nAssetType, frm.m_pDataInfo);
            CyneTra.Application.AssetService.GetInstance().SaveHyperlinkInfoToDB(pHyperlinkInfo);

        }
        /// <summary>
        /// The button's main click launches a single link directly; the menu item below always
        /// opens the editor.
        /// </summary>
        private void btnHyperlink_ButtonClick(object sender, EventArgs e)
        {
            EditHyperLink(true);
        }

        private void mnuEditHyperlink_Click(object sender, EventArgs e)
        {
            EditHyperLink(false);
        }
        /// <summary>
        /// Marks the edited attribute as dirty and enables Save. The grid's own value change is the
        /// only edit step; nothing is written to the feature until btnAssetSave_Click runs.
        /// </summary>
        private void propertyGridGeneral_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (propertyGridGeneral.SelectedObject == null)
                return;


            CustomClass pPropertyList = (CustomClass)propertyGridGeneral.SelectedObject;
            if (pPropertyList == null)
                return;

            // The descriptor name is the GIS field name used as the CustomProperty name, and
            // btnAssetSave_Click later uses it to find the field column.
            string sName = e.ChangedItem.PropertyDescriptor.Name;
            if (string.IsNullOrEmpty(sName))
                return;


            CustomProperty pCustomProperty = pPropertyList.GetProperty(sName);
            pCustomProperty.Dirty = true; ;
            // Panel-wide flag; btnAssetSave_Click does nothing while it is false.
            m_bAssetDirty = true;

            btnAssetSave.Enabled = true;

            return;
        }
        /// <summary>
        /// Writes every dirty attribute from propertyGridGeneral back to m_pAssetFeature on the
        /// QueuedTask thread and stores the feature once. Properties whose name has no field on the
        /// feature, such as the LayerName row, are skipped. After the write, the dirty flag and the
        /// Save button are reset and an edit is logged for the active asset.
        /// </summary>
        private async void btnAssetSave_Click(object sender, EventArgs e)
        {
            if (!m_bAssetDirty)
                return;

            if (m_pAssetFeature == null)
                return;

            if (propertyGridGeneral.SelectedObject == null)
                return;

            CustomClass pPropertyList = (CustomClass)propertyGridGeneral.SelectedObject;
            if (pPropertyList == null)
                return;

            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            try
            {

                // Assigned to a local so the lambda iterates this collection and not the grid's
                // current SelectedObject.
                CollectionBase propertyList = pPropertyList;
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                {
                    // Store is called only if at least one field value was assigned, so a pass
                    // where every dirty property is skipped writes nothing.
                    bool bNeed2Store = false;
                    foreach (object obj in propertyList)
                    {
                        CustomProperty prop = (CustomProperty)obj;
                        if (!prop.Dirty)
                            continue;

                        int nCol = m_pAssetFeature.FindField(prop.Name);
                        if (nCol < 0)
                        {
                            continue;
                        }
                        try
                        {
                            m_pAssetFeature[nCol] = prop.Value;
                            bNeed2Store = true;
                        }
                        catch (Exception ex)
                        {
                            // A failing assignment shows the message and leaves the lambda at
                            // once, so Store is not called in this pass and later dirty properties
                            // are not written.
                            ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
                            return;
                        }
                    }
                    if (bNeed2Store)
                        m_pAssetFeature.Store();
                });


                // Reached whether or not the lambda left early. The individual Dirty flags on the
                // properties are not cleared here.
                m_bAssetDirty = false;
                btnAssetSave.Enabled = false;

                //log
                int nAssetType = 0;
                string sAssetID = "";
                if (Instance.GetActiveAsset(out nAssetType, out sAssetID))
                {
                    string sAsset = pRegInfo.GetAssetTypeName(nAssetType);
                    CyneTra.Application.Logger.AddLog(LogArea.Asset, LogAction.Edit, sAsset, sAssetID, "Edit asset attributes.");
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }

            return;
        }
        /// <summary>
        /// Turns the grid's properties into display infos for the field options dialog. LayerName
        /// (exact case) and the ID fields OBJECTID, FACILITYID, ASSETID and GLOBALID (any case) are
        /// left out, so their display cannot be changed there.
        /// </summary>
        private List<FieldDisplayInfo> GetFieldDisplayInfos(CustomClass pAsset)
        {
            List<FieldDisplayInfo> list = new List<FieldDisplayInfo>();
            foreach (CustomProperty property in (CollectionBase)pAsset)
            {
                // Skip specific properties
                string name = property.Name;

                if (string.IsNullOrEmpty(name))
                    continue;

                if (name == "LayerName" || name.ToUpper() == "OBJECTID" ||
                    name.ToUpper() == "FACILITYID" || name.ToUpper() == "ASSETID" ||
                    name.ToUpper() == "GLOBALID")
                {
                    continue;
                }

                // Normalize empty categories
                string category = property.Category;
                // The default category is stored as empty. For example, a field shown under "Asset
                // Attributes" is saved with category "", and ReadAssetAttributes then ignores the
                // empty category and falls back to "Asset Attributes".
                if (category == "Asset Attributes")
                    category = "";

                list.Add(new FieldDisplayInfo(name, property.DisplayName, property.Visible, category));
            }
            return list;
        }

        /// <summary>
        /// Indexes display infos by field name. A null list gives an empty dictionary; with
        /// duplicate names the last one wins.
        /// </summary>
        private Dictionary<string, FieldDisplayInfo> GetFieldDisplayDictionary(List<FieldDisplayInfo> pFldInfoList)
        {
            var dict = new Dictionary<string, FieldDisplayInfo>();
            if (pFldInfoList != null)
            {
                foreach (FieldDisplayInfo info in pFldInfoList)
                {
                    dict[info.Name] = info;
                }
            }
            return dict;
        }


        /// <summary>
        /// Builds propertyGridGeneral from a feature's fields and keeps the feature in
        /// m_pAssetFeature for saving. A null feature clears the grid and the stored feature and
        /// returns false. Dirty state and the Save and Field Options buttons are reset first, so a
        /// failed or cancelled read never leaves an earlier edit ready to save.
        /// </summary>
        private async Task<bool> ReadAssetAttributes(ArcGIS.Core.Data.Feature pFeature, string sLayerName = "")
        {
            m_bAssetDirty = false;
            btnAssetSave.Enabled = false;

            btnAssetFieldOptions.Enabled = false;

            if (pFeature == null)
            {
                propertyGridGeneral.SelectedObject = null;
                propertyGridGeneral.Refresh();
                m_pAssetFeature = null;
                return false;
            }

            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;

            List<FieldDisplayInfo> pFldDspInfos = null;
            // The layer name picks the asset type whose saved display infos apply. An unknown or
            // empty layer name (type below 0) leaves the dictionary empty, and every field then
            // uses its alias and default category.
            int nAssetType = pRegInfo.GetAssetTypeByLayerName(sLayerName);
            if (nAssetType >= 0)
                pFldDspInfos = pRegInfo.GetFieldDisplayInfo(nAssetType);
            var pFldDict = GetFieldDisplayDictionary(pFldDspInfos);

            CustomClass pProperties = new CustomClass();

            if (!string.IsNullOrEmpty(sLayerName))
            {
                // When a layer name is given, this row is added first, so
                // btnAssetFieldOptions_Click can read the layer name from index 0. It is read-only
                // and sits in the (ID) category.
                pProperties.Add(new CustomProperty("LayerName", "Layer Name", "(ID)", sLayerName, typeof(string), true, true));
            }

            return await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                int nIndex = -1;
                IReadOnlyList<ArcGIS.Core.Data.Field> list = pFeature.GetFields();
                // Table and definition are disposed at the end of the block; only the field values
                // read inside it are kept.
                using (var pTable = pFeature.GetTable())
                using (var pDefinition = pTable.GetDefinition())
                {
                    string fldname = "";
                    // Errors while reading the subtype field are swallowed and treated as "no
                    // subtype".
                    try
                    {
                        fldname = pDefinition.GetSubtypeField();
                    }
                    catch { }
                    ArcGIS.Core.Data.Subtype pSubtype = null;
                    if (!string.IsNullOrEmpty(fldname))
                    {
                        int subtypeCode = Convert.ToInt32(pFeature[fldname]);
                        // First throws if no subtype has the feature's code. The subtype is used
                        // only to pick the field domain that applies to this feature.
                        pSubtype = pDefinition.GetSubtypes().First(x => x.GetCode() == subtypeCode);
                    }
                    foreach (ArcGIS.Core.Data.Field pField in list)
                    {
                        if (string.IsNullOrEmpty(pField.Name))
                            continue;

                        // The geometry field is not shown; fields that merely contain SHAPE_, such
                        // as computed length or area fields, are shown read-only.
                        if (pField.Name.ToUpper() == "SHAPE")
                        {
                            continue;
                        }

                        bool bReadOnly = false;
                        string sCategory = "Asset Attributes";

                        nIndex = pFeature.FindField(pField.Name);

                        // ID fields are locked and grouped under (ID) so they cannot be edited
                        // through the grid.
                        if (pField.Name.ToUpper() == "OBJECTID" ||
                            pField.Name.ToUpper() == "FACILITYID" ||
                            pField.Name.ToUpper() == "ASSETID" ||
                            pField.Name.ToUpper() == "GLOBALID")
                        {
                            sCategory = "(ID)";
                            bReadOnly = true;
                        }

                        if (pField.Name.ToUpper().Contains("SHAPE_"))
                            bReadOnly = true;

                        // Only coded value domains are translated; a range domain or no domain
                        // gives null here.
                        ArcGIS.Core.Data.CodedValueDomain pDomain = pField.GetDomain(pSubtype) as ArcGIS.Core.Data.CodedValueDomain;

                        string sDisplayName = pField.AliasName;
                        bool bVisible = true; // default
                        // Saved display info overrides the alias caption and visibility, and its
                        // category only when that category is not empty.
                        if (pFldDict.ContainsKey(pField.Name))
                        {
                            sDisplayName = pFldDict[pField.Name].Caption;
                            bVisible = pFldDict[pField.Name].Visible;
                            if (!string.IsNullOrEmpty(pFldDict[pField.Name].Category))
                                sCategory = pFldDict[pField.Name].Category;
                        }

                        // Empty aliases and captions fall back to the raw field name.
                        if (string.IsNullOrEmpty(sDisplayName))
                            sDisplayName = pField.Name;

                        if (pDomain == null)
                        {
                            pProperties.Add(new CustomProperty(pField.Name, sDisplayName, sCategory, pFeature[nIndex], typeof(string), bReadOnly, bVisible));
                        }
                        else
                        {
                            // Domain fields show the coded value's name instead of the stored code
                            // and are always read-only, so they cannot become dirty through the
                            // grid.
                            pProperties.Add(new CustomProperty(pField.Name, sDisplayName, sCategory, pDomain.GetName(pFeature[nIndex]), typeof(string), true, bVisible));
                        }

                    }
                }
                // Grid and control updates are marshalled to the UI dispatcher because this code
                // runs on the QueuedTask thread. m_pAssetFeature is set only here, after the grid
                // holds the matching properties.
                System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate
                {
                    propertyGridGeneral.SelectedObject = pProperties;
                    propertyGridGeneral.Refresh();
                    tabPageGeneral.PageVisible = true;

                    btnAssetFieldOptions.Enabled = true;

                    this.m_pAssetFeature = pFeature;
                });

                return true;
            });
        }
        /// <summary>
        /// Lets the user change captions, visibility and categories of the shown fields, caches the
        /// result for the asset type, and rebuilds the grid from the same feature.
        /// </summary>
        private void btnAssetFieldOptions_Click(object sender, EventArgs e)
        {
            if (CyneTra.Application.AssetService.GetInstance() == null)
                return;

            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (m_pAssetFeature == null)
                return;

            if (propertyGridGeneral.SelectedObject == null)
                return;

            CustomClass pProperties = (CustomClass)propertyGridGeneral.SelectedObject;
            if (pProperties == null)
                return;

            //make a copy of all display fields in 'List<FieldDisplayInfo>'
            //then show the list to the user
            List<FieldDisplayInfo> pFldInfoList = GetFieldDisplayInfos(pProperties);
            if (pFldInfoList == null)
                return;

            // Assumes the first property is the LayerName row, which exists only when the grid was
            // read with a layer name; the asset type is then resolved from it.
            string sLayerName = (string)pProperties[0].Value;
            if (string.IsNullOrEmpty(sLayerName))
                return;

            int nAssetType = pRegInfo.GetAssetTypeByLayerName(sLayerName);
            if (nAssetType < 0)
                return;


            frmAssetGISFieldOptions frm = new frmAssetGISFieldOptions();
            if (!frm.Init(pFldInfoList))
                return;

            frm.ShowDialog(this);
            if (!frm.m_bOK)
                return;
            if (frm.m_pFieldInfos == null)
                return;

            //to cache
            pRegInfo.SetFieldDisplayInfo(nAssetType, pFldInfoList);

            // Not awaited, so the handler returns while the grid is still being rebuilt.
            ReadAssetAttributes(m_pAssetFeature, sLayerName);

        }
        /// <summary>
        /// Marking Enter as an input key lets the ID box get Enter in its key events instead of the
        /// form treating it as a dialog key.
        /// </summary>
        private void cmbID_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.IsInputKey = true;
            }
        }
        /// <summary>
        /// Asks the model service to show the 2D hydraulic auto graph; it does nothing in a water
        /// application.
        /// </summary>
        private void mnu2DMultipleGraph_Click(object sender, EventArgs e)
        {

            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (pRegInfo.IsWater())
                return;

            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo
            {
                ModelCmdType = ModelCmdType.Show2DHydAutoGraph
            });
        }

        /// <summary>
        /// Runs each time the graph menu opens, so the surge items are shown only for water
        /// applications and the 2D items only for the others.
        /// </summary>
        private void btnGraph_DropDownOpening(object sender, EventArgs e)
        {
            // get app type
            if (CyneTra.Application.AssetService.GetInstance() == null)
                return;
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (pRegInfo.IsWater())
            {
                toolStripSeparatorSurge.Visible = true;
                mnuSurgeGraph.Visible = true;
                mnuSurgeMultipleGraph.Visible = true;
                mnuSurgeProfile.Visible = true;

                toolStripSeparator2D.Visible = false;
                mnu2DMultipleGraph.Visible = false;
            }
            else
            {
                toolStripSeparatorSurge.Visible = false;
                mnuSurgeGraph.Visible = false;
                mnuSurgeMultipleGraph.Visible = false;
                mnuSurgeProfile.Visible = false;

                toolStripSeparator2D.Visible = true;
                mnu2DMultipleGraph.Visible = true;
            }
        }
        private void btnSearchID_ButtonClick(object sender, EventArgs e)
        {
            frmSearchID frm = new frmSearchID();
            if (!frm.Init())
                return;
            frm.ShowDialog();
        }
        private void mnuMapFinder_Click(object sender, EventArgs e)
        {
            frmMapFinder frm = new frmMapFinder();
            if (!frm.Init())
                return;
            frm.ShowDialog();
        }
        /// <summary>
        /// Acts on the selected row of the model grid by its property name. Pattern, curve, time
        /// series and transect rows open the model editor for the ID in the row and mark the
        /// digital twin dirty. Node reference rows load that node into the panel instead.
        /// </summary>
        private void btnEditField_Click(object sender, EventArgs e)
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
                return;

            object pAsset = propertyGridModel.SelectedObject;
            if (pAsset == null)
                return;

            GridItem pGridItem = propertyGridModel.SelectedGridItem;
            if (pGridItem == null) return;
            if (pGridItem.PropertyDescriptor == null) return;
            string sName = pGridItem.PropertyDescriptor.Name;
            if (string.IsNullOrEmpty(sName))
                return;

            object oValue = pGridItem.Value;
            if (oValue == null)
                return;

            // The row value is used as the ID for every branch below, not only for curves.
            string sCurveID = StringHandling.DBObj2Str(oValue);
            if (string.IsNullOrEmpty(sCurveID))
                return;

            if (CyneTra.Application.AssetService.GetInstance() == null)
                return;

            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Substring matches are tried in this order, so a name containing both Pattern and
            // Curve opens the pattern editor.
            if (sName.IndexOf("Pattern") >= 0)
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo
                {
                    ModelCmdType = ModelCmdType.EditPattern,
                    ID = sCurveID
                });
                // The twin is flagged dirty as soon as the editor command has run, whether or not
                // anything was changed.
                CyneTra.Application.AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (sName.IndexOf("Curve") >= 0)
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo
                {
                    ModelCmdType = ModelCmdType.EditCurve,
                    ID = sCurveID
                });
                CyneTra.Application.AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (sName.IndexOf("TimeSeries") >= 0)
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo
                {
                    ModelCmdType = ModelCmdType.EditTimeSeries,
                    ID = sCurveID
                });
                CyneTra.Application.AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (sName.IndexOf("Transect") >= 0)
            {
                ModelService.GetInstance().RunModelCmd(new ModelCmdInfo
                {
                    ModelCmdType = ModelCmdType.EditTransect,
                    ID = sCurveID
                });
                CyneTra.Application.AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            else if (sName == "FromNodeId" || sName == "ToNodeId" || sName == "Outlet")
            {
                // from and to node
                int nType = ModelWrapper.GetNodeAssetType(pRegInfo.IsWater(), sCurveID);
                if (nType < 0)
                    return;

                // Not awaited, so the click handler returns before the node data is shown.
                ReadAssetData(nType, sCurveID, false);
            }
            else if (sName == "Raingage")
            {
                // Raingage rows load their ID with the fixed asset type 10.
                ReadAssetData(10, sCurveID, false);
            }

        }
        /// <summary>
        /// Traces the twin network from the asset shown in the model grid. nDirection 1 traces
        /// down, and any other value traces up. Nodes trace from their own ID. Links trace from
        /// their ToNodeId when going down and their FromNodeId when going up.
        /// </summary>
        private void TraceNetwork(int nDirection)
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
                return;

            object pAsset = propertyGridModel.SelectedObject;
            if (pAsset == null)
                return;

            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                return;
            }

            if (string.IsNullOrEmpty(sAssetID))
                return;

            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            if (pRegInfo.IsNode(nAssetType))
            {
                GISTools.TraceTwinNetwork(nDirection, sAssetID);
            }
            else
            {
                // ILink objects give their end nodes directly; the SWMM classes below are matched
                // by their concrete type.
                if (pAsset is ILink)
                {
                    if (nDirection == 1)
                        GISTools.TraceTwinNetwork(nDirection, ((ILink)pAsset).ToNodeId);
                    else
                        GISTools.TraceTwinNetwork(nDirection, ((ILink)pAsset).FromNodeId);
                }
                else if (pAsset is IAsset)
                {
                    string sFromID = "";
                    string sToID = "";
                    if (pAsset is CyneTra.Core.SWMM.Conduit)
                    {
                        CyneTra.Core.SWMM.Conduit pLink = (CyneTra.Core.SWMM.Conduit)pAsset;
                        sFromID = pLink.FromNodeId;
                        sToID = pLink.ToNodeId;
                    }
                    else if (pAsset is CyneTra.Core.SWMM.Pump)
                    {
                        CyneTra.Core.SWMM.Pump pLink = (CyneTra.Core.SWMM.Pump)pAsset;
                        sFromID = pLink.FromNodeId;
                        sToID = pLink.ToNodeId;
                    }
                    else if (pAsset is CyneTra.Core.SWMM.Orifice)
                    {
                        CyneTra.Core.SWMM.Orifice pLink = (CyneTra.Core.SWMM.Orifice)pAsset;
                        sFromID = pLink.FromNodeId;
                        sToID = pLink.ToNodeId;
                    }
                    else if (pAsset is CyneTra.Core.SWMM.Weir)
                    {
                        CyneTra.Core.SWMM.Weir pLink = (CyneTra.Core.SWMM.Weir)pAsset;
                        sFromID = pLink.FromNodeId;
                        sToID = pLink.ToNodeId;
                    }
                    else if (pAsset is CyneTra.Core.SWMM.Outlet)
                    {
                        CyneTra.Core.SWMM.Outlet pLink = (CyneTra.Core.SWMM.Outlet)pAsset;
                        sFromID = pLink.FromNodeId;
                        sToID = pLink.ToNodeId;
                    }
                    else if (pAsset is CyneTra.Core.SWMM.Subcatchment)
                    {
                        CyneTra.Core.SWMM.Subcatchment pLink = (CyneTra.Core.SWMM.Subcatchment)pAsset;
                        // A subcatchment has one outlet, so both directions start from it.
                        sFromID = pLink.Outlet;
                        sToID = pLink.Outlet;
                    }
                    // For an IAsset that matches none of the types above, both IDs stay empty and
                    // the empty string is passed to the trace.
                    if (nDirection == 1)
                        GISTools.TraceTwinNetwork(nDirection, sToID);
                    else
                        GISTools.TraceTwinNetwork(nDirection, sFromID);
                }
            }
        }
        /// <summary>
        /// 1 selects the downstream trace in TraceNetwork.
        /// </summary>
        private void mnuTraceDown_Click(object sender, EventArgs e)
        {
            TraceNetwork(1);
        }

        /// <summary>
        /// -1 selects the upstream trace in TraceNetwork.
        /// </summary>
        private void mnuTraceUp_Click(object sender, EventArgs e)
        {
            TraceNetwork(-1);
        }
    }
}
