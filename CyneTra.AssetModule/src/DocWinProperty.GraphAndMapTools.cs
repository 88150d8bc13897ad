/*
 * Event handlers for the model property grid's toolbar and menus open graphs, arm the meter
 * reassignment map tool, edit simple controls and trace nodes, and change, simplify, reverse,
 * convert or delete the selected asset. Most handlers follow the same gate: the model tab must be
 * visible with an object in propertyGridModel. They then read the AssetService singleton's
 * AssetRegInfo, choose the water or sewer branch with IsWater, check the matching license, and
 * resolve the asset through GetActiveAsset. Finally they pass it to a form, a ModelService command
 * or GISTools. The map-tools dropdown rebuilds its items each time it opens, and its convert
 * submenu's item text is what mnuConvert_DropDownItemClicked turns back into an asset type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;

namespace CyneTra.AssetModule
{
    public partial class DocWinProperty : UserControl
    {
        /// <summary>
        /// Opens a single-asset graph for the selected digital twin asset. Water assets get
        /// frmAssetGraph. Sewer assets get either a 2D mesh graph sent as a model command
        /// (MeshProperty) or the SWMM graph form. Each failed check either shows a message or
        /// returns silently; nothing is opened unless every check passes.
        /// </summary>
        private void btnGraph_Click(object sender, EventArgs e)
        {
            // Get the active asset
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
            {
                // The model tab being hidden or the grid being empty both mean no digital twin
                // asset is in view, so the graph has nothing to plot.
                ServiceModule.ShowMsg("Graph only applies to a digital twin asset.");
                return;
            }

            // The registry decides the water/sewer branch; with no registry the handler returns
            // without a message.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Must be active dt
            if (pRegInfo.IsWater())
            {
                // The license is checked before the asset is resolved, so an unlicensed user never
                // reaches asset lookup or form creation.
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to create digital twin graphs.");
                    return;
                }
                object pAsset = GetActiveAsset();
                if (pAsset == null)
                    return;

                // Must be a graph info object
                frmAssetGraph frm = new frmAssetGraph();
                // If Init rejects the asset, the form is never shown, so it is disposed here to
                // release its window resources.
                if (!frm.Init(pAsset, true, null))
                {
                    frm.Dispose();
                    return;
                }

                // Only a form whose Init succeeded reaches the graph workspace; it is not disposed
                // in this handler after that.
                GraphWorkspaceService.OpenGraph(frm);
            }
            else
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to create digital twin graphs.");
                    return;
                }
                object pAsset = GetActiveAsset();
                if (pAsset == null)
                    return;

                // Mesh objects take a different route: no form is built here, and a GraphInfo
                // describing a single mesh is sent through the model command pipeline instead.
                if (pAsset is MeshProperty)
                {
                    // Show the mesh graph instead
                    MeshProperty pMesh = pAsset as MeshProperty;
                    // AssetId carries the mesh ID, and MeshList holds exactly one MeshObject taken
                    // from the selected mesh.
                    GraphInfo pGraphInfo = new GraphInfo();
                    pGraphInfo.AssetId = pMesh.ID;
                    pGraphInfo.GraphType = GraphType.MeshStorgeRainfall;
                    pGraphInfo.MeshList = new List<MeshObject>();
                    pGraphInfo.MeshList.Add(pMesh.GetMeshObject());

                    // The Launch2DGraph command carries the GraphInfo as its DataObject;
                    // ModelService consumes it from there.
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.Launch2DGraph, DataObject = pGraphInfo });
                }
                else
                {
                    // Must be a graph info object
                    SWMM.frmAssetSWMMGraph frm = new SWMM.frmAssetSWMMGraph();
                    if (!frm.Init(pAsset, true, null))
                    {
                        frm.Dispose();
                        return;
                    }

                    GraphWorkspaceService.OpenGraph(frm);
                }
            }
        }

        /// <summary>
        /// Validates the license, the demand management settings and the selected asset's type,
        /// then switches ArcGIS Pro to the meter assignment map tool and prompts the user. This
        /// handler changes no meter itself; it only arms the tool after every precondition holds.
        /// </summary>
        private void btnReassignMeters_ButtonClick(object sender, EventArgs e)
        {
            if (AssetService.GetInstance() == null)
                return;

            // The water/sewer decision controls both the license checked and which asset type enum
            // the selected type code is compared against below.
            bool bIsWater = AssetService.GetInstance().AssetRegInfo.IsWater();
            if (bIsWater)
            {
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.");
                    return;
                }
            }
            else
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.");
                    return;
                }
            }

            // A missing DemandManagementInfo and a blank MeterLayer get separate messages, so the
            // user can tell an unset configuration from an incomplete one.
            DemandManagementInfo pInfo = AssetService.GetInstance().GetDemandManagementInfo();
            if (pInfo == null)
            {
                ServiceModule.ShowMsg("No meter layer has been specified.");
                return;
            }

            if (string.IsNullOrEmpty(pInfo.MeterLayer))
            {
                ServiceModule.ShowMsg("The meter layer is empty.");
                return;
            }

            int nAssetType = 0;
            string sAssetID = "";
            // This overload of GetActiveAsset returns the asset's integer type code and ID through
            // out parameters; false means no asset is selected.
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("No asset has been selected.");
                return;
            }

            string sAssetName = "";
            if (bIsWater)
            {
                // Water meters attach only to junctions or pipes, and each of these needs its own
                // ID field in the demand settings: pipes need MeterPipeIDField and junctions need
                // MeterJunctionIDField.
                if (nAssetType != (int)WaterAssetType.Junction && nAssetType != (int)WaterAssetType.Pipe)
                {
                    ServiceModule.ShowMsg("Meters can only be assigned to a junction or pipe.");
                    return;
                }

                if (nAssetType == (int)WaterAssetType.Pipe && string.IsNullOrEmpty(pInfo.MeterPipeIDField))
                {
                    ServiceModule.ShowMsg("Meter pipe ID field is empty.");
                    return;
                }
                else if (nAssetType == (int)WaterAssetType.Junction && string.IsNullOrEmpty(pInfo.MeterJunctionIDField))
                {
                    ServiceModule.ShowMsg("Meter junction ID field is empty.");
                    return;
                }

                // The enum name becomes the display name in the prompt. For a pipe with ID P1, the
                // message reads "Please select meters to re-assign to Pipe 'P1'."
                sAssetName = ((WaterAssetType)nAssetType).ToString();
            }
            else
            {
                // Sewer meters attach to junctions or conduits only; conduits are checked against
                // the same MeterPipeIDField that water pipes use.
                if (nAssetType != (int)SewerAssetType.Junction && nAssetType != (int)SewerAssetType.Conduit)
                {
                    ServiceModule.ShowMsg("Meters can only be assigned to a junction or conduit.");
                    return;
                }

                if (nAssetType == (int)SewerAssetType.Conduit && string.IsNullOrEmpty(pInfo.MeterPipeIDField))
                {
                    ServiceModule.ShowMsg("Meter pipe ID field is empty.");
                    return;
                }
                else if (nAssetType == (int)SewerAssetType.Junction && string.IsNullOrEmpty(pInfo.MeterJunctionIDField))
                {
                    ServiceModule.ShowMsg("Meter junction ID field is empty.");
                    return;
                }

                sAssetName = ((SewerAssetType)nAssetType).ToString();
            }

            // The string is the tool's registered ID in the ArcGIS Pro framework. The returned
            // task is not awaited, so the prompt below appears as soon as the switch has been
            // requested.
            ArcGIS.Desktop.Framework.FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAssignMeter");
            ServiceModule.ShowMsg("Please select meters to re-assign to " + sAssetName + " '" + sAssetID + "'.");
        }

        /// <summary>
        /// The handler is async void because it is a WinForms event; it awaits the map selection of
        /// meters, passing null as SelectMeter's argument.
        /// </summary>
        private async void mnuShowMeters_Click(object sender, EventArgs e)
        {
            // Select the meters
            await AssetModule.SelectMeter(null);
        }

        private void mnuClearMap_Click(object sender, EventArgs e)
        {
            // Clear the map
            AssetModule.ClearGraphics();
        }

        /// <summary>
        /// Only acts when the grid shows a quality option in Trace or Age mode; see
        /// SelectWaerSources.
        /// </summary>
        private void btnLiveSelect_Click(object sender, EventArgs e)
        {
            // Set the selected traced nodes
            SelectWaerSources();
        }

        /// <summary>
        /// Opens a scatter graph for the selected asset. It uses the same gates and water/sewer
        /// branching as btnGraph_Click, but has no mesh path: water uses frmAssetScatterGraph and
        /// sewer uses the SWMM scatter form.
        /// </summary>
        private void mnuScatterGraph_Click(object sender, EventArgs e)
        {
            // Get the active asset
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
            {
                ServiceModule.ShowMsg("Scatter graph only applies to a digital twin asset.");
                return;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Must be active region
            if (pRegInfo.IsWater())
            {
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to create digital twin graphs.");
                    return;
                }

                object pAsset = GetActiveAsset();
                if (pAsset == null)
                    return;

                // Must be a graph info object
                frmAssetScatterGraph frm = new frmAssetScatterGraph();
                // A failed Init leaves the form unshown, so it is disposed rather than handed to
                // the graph workspace.
                if (!frm.Init(pAsset, true, null))
                {
                    frm.Dispose();
                    return;
                }

                GraphWorkspaceService.OpenGraph(frm);
            }
            else
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to create digital twin graphs.");
                    return;
                }
                object pAsset = GetActiveAsset();
                if (pAsset == null)
                    return;

                // Must be a graph info object
                SWMM.frmAssetSWMMScatterGraph frm = new SWMM.frmAssetSWMMScatterGraph();
                if (!frm.Init(pAsset, true, null))
                {
                    frm.Dispose();
                    return;
                }

                GraphWorkspaceService.OpenGraph(frm);
            }
        }

        /// <summary>
        /// The gate here is the current map selection of any asset type, not the property grid,
        /// because the form plots many assets at once. No license check is made in this handler.
        /// </summary>
        private async void mnuMultipleGraph_Click(object sender, EventArgs e)
        {
            // Get the active asset and type
            if (!await AssetModule.HasSelectionAsync(AssetIDType.All))
            {
                ServiceModule.ShowMsg("Please select some assets to show multiple graphs.");
                return;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Must be active dt
            if (pRegInfo.IsWater())
            {
                frmAssetGraphMultiple frm = new frmAssetGraphMultiple();
                // InitAsync is awaited before the workspace sees the form; a false result disposes
                // the form and nothing opens.
                if (!await frm.InitAsync())
                {
                    frm.Dispose();
                    return;
                }

                GraphWorkspaceService.OpenGraph(frm);
            }
            else
            {
                // Must be a graph info object
                SWMM.frmAssetSWMMGraphMultiple frm = new SWMM.frmAssetSWMMGraphMultiple();
                if (!await frm.InitAsync())
                {
                    frm.Dispose();
                    return;
                }

                GraphWorkspaceService.OpenGraph(frm);
            }
        }

        private void mnuProfileGraph_Click(object sender, EventArgs e)
        {
            // Launches the profile graph through ModelWrapper; no selection or license gate is
            // applied in this handler.
            ModelWrapper.LuanchProfile();
        }

        /// <summary>
        /// Opens the Simple Control editor for a water link. The checks run in order: registry
        /// present, water application, digital twin asset in the grid, water license, a resolved
        /// type and ID, and finally a link type. The request is then sent as an EditControl model
        /// command.
        /// </summary>
        private void btnControl_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Is water
            if (!pRegInfo.IsWater())
            {
                ServiceModule.ShowMsg("Simple Control only applies to the water application.");
                return;
            }

            // Get the active asset
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
            {
                ServiceModule.ShowMsg("Simple Control only applies to a digital twin asset.");
                return;
            }

            if (!AssetModule.IsWaterLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Water license to edit Simple Control.");
                return;
            }
            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("No asset has been selected.");
                return;
            }

            // Must be a link
            if (nAssetType == (int)WaterAssetType.Junction ||
                nAssetType == (int)WaterAssetType.Reservoir ||
                nAssetType == (int)WaterAssetType.Tank)
            {
                ServiceModule.ShowMsg("Simple Control only applies to a link.");
                return;
            }

            // The command carries the asset ID and integer type so the model side can find the
            // element to edit.
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.EditControl, ID = sAssetID, AssetType = nAssetType });
        }

        /// <summary>
        /// Lets the user pick trace source nodes for the water quality option. It acts only when
        /// the grid holds an OptionQuality whose QualityType is Trace or Age. The dialog is seeded
        /// with the current TraceNodeId string, and on OK the dialog's m_sIDs replace it.
        /// </summary>
        private void SelectWaerSources()
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
                return;

            object pAsset = propertyGridModel.SelectedObject;
            if (pAsset == null)
                return;

            // operate on quality option
            if (!(pAsset is OptionQuality))
                return;

            OptionQuality pQuality = (OptionQuality)pAsset;
            if (pQuality.QualityType != QualType.Trace && pQuality.QualityType != QualType.Age)
                return;

            Utl.frmSelectTraceNodes frm = new Utl.frmSelectTraceNodes();
            // Init receives the existing ID string so the dialog starts from the current choice;
            // if it returns false, no dialog is shown.
            if (!frm.Init(pQuality.TraceNodeId))
                return;

            frm.ShowDialog();
            // Cancelling leaves TraceNodeId unchanged.
            if (!frm.m_bOK)
                return;

            pQuality.TraceNodeId = frm.m_sIDs;
            // PropertyGrid does not repaint values changed in code, so Refresh is needed for the
            // new IDs to appear.
            propertyGridModel.Refresh();
        }

        /// <summary>
        /// Clears a node reference on the grid's object: TraceNodeId for a quality option, or
        /// TargetNode for a pump. Any other object type is left untouched, and each change is
        /// followed by a grid Refresh.
        /// </summary>
        private void mnuClearTraceNodes_Click(object sender, EventArgs e)
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
                return;

            object pAsset = propertyGridModel.SelectedObject;
            if (pAsset == null)
                return;

            if (pAsset is OptionQuality)
            {
                OptionQuality pQuality = (OptionQuality)pAsset;
                pQuality.TraceNodeId = "";
                propertyGridModel.Refresh();
            }
            else if (pAsset is Pump)
            {
                Pump pPump = (Pump)pAsset;
                pPump.TargetNode = "";
                propertyGridModel.Refresh();
            }
        }

        /// <summary>
        /// Looks up a model element's info at the time step ModelWrapper reports as active, using
        /// the water or SWMM model info held by ModelService. It returns null when the asset
        /// service, the registry or the relevant model info is absent. The integer type code is
        /// cast to the enum of the active category, and pInfoTable is passed through unchanged.
        /// </summary>
        private object GetModelElmInfo(int nAssetType, string sAssetID, InfoTable pInfoTable = null)
        {
            if (AssetService.GetInstance() == null)
                return null;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return null;

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                    return null;

                return pModelInfo.GetModelElmInfo((WaterAssetType)nAssetType, sAssetID, ModelWrapper.GetActiveTimeStep(), pInfoTable);
            }
            else
            {
                CyneTra.Core.SWMM.SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                    return null;

                // The SWMM lookup takes an extra boolean argument before the info table that the
                // water lookup does not; it is always passed as true from here.
                return pModelInfo.GetModelElmInfo((SewerAssetType)nAssetType, sAssetID, ModelWrapper.GetActiveTimeStep(), true, pInfoTable);
            }
        }

        /// <summary>
        /// Resolves both the type/ID pair and the asset object, then shows frmChangeGeometry
        /// modally. This handler does nothing after the dialog closes; any change is made by the
        /// dialog itself.
        /// </summary>
        private void mnuChangeGeometry_Click(object sender, EventArgs e)
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
                return;

            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("No asset has been selected.");
                return;
            }

            object pAsset = GetActiveAsset();
            if (pAsset == null)
                return;

            Utl.frmChangeGeometry frm = new Utl.frmChangeGeometry();
            if (!frm.Init(nAssetType, sAssetID, pAsset))
                return;

            frm.ShowDialog();
        }

        /// <summary>
        /// Simplifies a SWMM subcatchment polygon. It builds an ArcGIS polygon from the
        /// subcatchment's stored points and lets frmSimplifyGeometry produce a new geometry. On OK
        /// it writes that geometry back through GISTools.UpdateAssetGeometry.
        /// </summary>
        private void mnuSimplify_Click(object sender, EventArgs e)
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
                return;

            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("No asset has been selected.");
                return;
            }

            // Must bea subcatchment
            if (nAssetType != (int)SewerAssetType.Subcatchment)
            {
                ServiceModule.ShowMsg("This tool only applies to a subcatchment.");
                return;
            }

            object pAsset = GetActiveAsset();
            if (pAsset == null)
                return;

            // This direct cast relies on the Subcatchment type check above; any other object would
            // throw an InvalidCastException here.
            CyneTra.Core.SWMM.Subcatchment pSubcatchment = (CyneTra.Core.SWMM.Subcatchment)pAsset;
            // The subcatchment's point list is turned into map points and then into a polygon with
            // PolygonBuilderEx; a null result is reported as empty geometry.
            ArcGIS.Core.Geometry.Polygon pPolygon = ArcGIS.Core.Geometry.PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(pSubcatchment.Points));
            if (pPolygon == null)
            {
                ServiceModule.ShowMsg("The geometry of the subcatchment is empty.");
                return;
            }

            Utl.frmSimplifyGeometry frm = new Utl.frmSimplifyGeometry();
            if (!frm.Init("Simplify Subcatchment", pPolygon))
                return;

            frm.ShowDialog();
            // Cancelling the dialog leaves the stored geometry unchanged.
            if (!frm.m_bOK)
                return;

            // AssetInfo identifies the asset by ID and type code and also carries the new
            // geometry; the same output geometry is passed again as UpdateAssetGeometry's second
            // argument.
            AssetInfo pAssetInfo = new AssetInfo();
            pAssetInfo.AssetID = sAssetID;
            pAssetInfo.AssetType = nAssetType;
            pAssetInfo.SetGeometry(frm.m_pOutputGeometry);

            GISTools.UpdateAssetGeometry(pAssetInfo, frm.m_pOutputGeometry);
        }

        /// <summary>
        /// Reverses the direction of a link. Objects implementing ILink go straight to ReverseLink;
        /// other IAsset objects are reversed only when IsLink is true, and nodes and any other
        /// objects are ignored.
        /// </summary>
        private void mnuReverseGeometry_Click(object sender, EventArgs e)
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
                return;

            object pAsset = GetActiveAsset();
            if (pAsset == null)
                return;

            if (pAsset is ILink)
            {
                GISTools.ReverseLink((ILink)pAsset);
            }
            else if (pAsset is IAsset)
            {
                IAsset pLink = (IAsset)pAsset;
                if (pLink.IsLink)
                {
                    GISTools.ReverseLink(pLink);
                }
            }
        }

        // Delete the asset
        private async void mnuDelete_Click(object sender, EventArgs e)
        {
            // Get the active asset
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
                return;

            object pAsset = propertyGridModel.SelectedObject;
            if (pAsset == null)
                return;

            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("No asset has been selected.");
                return;
            }

            // DeleteAsset needs only the ID and type code, so a minimal AssetInfo is built instead
            // of passing the grid object.
            AssetInfo pAssetInfo = new AssetInfo();
            pAssetInfo.AssetID = sAssetID;
            pAssetInfo.AssetType = nAssetType;
            await GISTools.DeleteAsset(pAssetInfo);
        }

        // Show the map tools
        private void btnMapTools_DropDownOpening(object sender, EventArgs e)
        {
            // Every tool item is hidden and the convert submenu emptied first, so items from a
            // previously selected asset never linger. Every early return below therefore leaves
            // the whole menu hidden.
            mnuChangeGeometry.Visible = false;
            mnuIsolation.Visible = false;
            mnuConvert.DropDownItems.Clear();
            mnuConvert.Visible = false;
            mnuSimplify.Visible = false;
            mnuReverseGeometry.Visible = false;
            mnuTraceDown.Visible = false;
            mnuTraceUp.Visible = false;
            seperatorTrace.Visible = false;
            mnuPumpEfficiency.Visible = false;
            seperatorPumpEfficient.Visible = false;
            mnuSaveAsDefault.Visible = false;
            mnuInfoTable.Visible = false;
            seperatorInfoTable.Visible = false;
            mnuDelete.Visible = false;

            // Get the active asset
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
                return;

            object pAsset = propertyGridModel.SelectedObject;
            if (pAsset == null)
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            int nAssetType = 0;
            string sAssetID = "";
            // Without a resolvable type and ID, none of the asset tools can act, so they all stay
            // hidden.
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                return;
            }

            // Digital Twin geometry stores customer marker here
            if (!pRegInfo.IsWater() && nAssetType == (int)SewerAssetType.CustomerMarker)
                return;

            // Show the asset tools
            mnuChangeGeometry.Visible = true;
            // These tools apply to every non-marker asset. The category-specific code below
            // narrows them further, for example hiding geometry change for subcatchments and rain
            // gages.
            mnuTraceDown.Visible = true;
            mnuTraceUp.Visible = true;
            seperatorTrace.Visible = true;
            mnuInfoTable.Visible = true;
            seperatorInfoTable.Visible = true;
            mnuSaveAsDefault.Visible = true;
            mnuDelete.Visible = true;

            // Water or SWMM
            mnuConvert.Visible = true;
            // In water mode the isolation tool is always offered, and pump efficiency only for
            // pumps.
            if (pRegInfo.IsWater())
            {
                mnuIsolation.Visible = true;
                mnuPumpEfficiency.Visible = nAssetType == (int)WaterAssetType.Pump;
                seperatorPumpEfficient.Visible = nAssetType == (int)WaterAssetType.Pump;
                if (pRegInfo.IsNode(nAssetType, false))
                {
                    // The convert list relies on the enum keeping node types contiguous from
                    // Junction to Tank; each value in that range except the current type is added
                    // by its enum name.
                    for (WaterAssetType eAssetType = WaterAssetType.Junction; eAssetType <= WaterAssetType.Tank; eAssetType++)
                    {
                        if (eAssetType == (WaterAssetType)nAssetType)
                            continue;

                        mnuConvert.DropDownItems.Add(eAssetType.ToString());
                    }

                    // junctions
                    if (nAssetType == (int)WaterAssetType.Junction)
                    {
                        // Only junctions can become a link, so only they get Pump and Valve after
                        // a separator. mnuConvert_DropDownItemClicked maps this text back to a
                        // type through GetAssetType, so item text must be a name that method
                        // accepts.
                        mnuConvert.DropDownItems.Add(new ToolStripSeparator());
                        mnuConvert.DropDownItems.Add("Pump");
                        mnuConvert.DropDownItems.Add("Valve");
                    }
                }
                else
                {
                    // Link conversions likewise assume link types run contiguously from Pump to
                    // Pipe; reversing direction is offered only for links.
                    for (WaterAssetType eAssetType = WaterAssetType.Pump; eAssetType <= WaterAssetType.Pipe; eAssetType++)
                    {
                        if (eAssetType == (WaterAssetType)nAssetType)
                            continue;

                        mnuConvert.DropDownItems.Add(eAssetType.ToString());
                    }

                    mnuReverseGeometry.Visible = true;
                }
            }
            else
            {
                mnuPumpEfficiency.Visible = nAssetType == (int)SewerAssetType.Pump;
                seperatorPumpEfficient.Visible = nAssetType == (int)SewerAssetType.Pump;
                if (pRegInfo.IsNode(nAssetType, false))
                {
                    // Sewer nodes list every value from Junction to Outfall except the current
                    // one; a sewer junction may also become a Pump, but there is no valve option.
                    for (SewerAssetType eAssetType = SewerAssetType.Junction; eAssetType <= SewerAssetType.Outfall; eAssetType++)
                    {
                        if (eAssetType == (SewerAssetType)nAssetType)
                            continue;

                        mnuConvert.DropDownItems.Add(eAssetType.ToString());
                    }

                    // junctions
                    if (nAssetType == (int)SewerAssetType.Junction)
                    {
                        mnuConvert.DropDownItems.Add(new ToolStripSeparator());
                        mnuConvert.DropDownItems.Add("Pump");
                    }
                }
                else
                {
                    // Sewer link conversions span Pump to Conduit in enum order.
                    for (SewerAssetType eAssetType = SewerAssetType.Pump; eAssetType <= SewerAssetType.Conduit; eAssetType++)
                    {
                        if (eAssetType == (SewerAssetType)nAssetType)
                            continue;

                        mnuConvert.DropDownItems.Add(eAssetType.ToString());
                    }

                    // Subcatchments and rain gages reach this branch, but they have no direction
                    // to reverse and are not converted, so both items are hidden for them.
                    mnuReverseGeometry.Visible = nAssetType != (int)SewerAssetType.Subcatchment && nAssetType != (int)SewerAssetType.Raingage;
                    mnuConvert.Visible = nAssetType != (int)SewerAssetType.Subcatchment && nAssetType != (int)SewerAssetType.Raingage;
                }
                // Simplify appears only for subcatchments. Geometry change, which was set visible
                // above, is hidden again for subcatchments and rain gages.
                mnuSimplify.Visible = nAssetType == (int)SewerAssetType.Subcatchment;

                mnuChangeGeometry.Visible = nAssetType != (int)SewerAssetType.Subcatchment && nAssetType != (int)SewerAssetType.Raingage;
            }
        }

        /// <summary>
        /// Converts the selected asset to the type named by the clicked submenu item. The text is
        /// mapped to a type code by GetAssetType; a negative result or the same type ends the
        /// handler. Junction-to-pump or junction-to-valve conversions need a Yes in a confirmation
        /// dialog. After the conversion call completes, the info table entry is moved from the old
        /// type to the new one under the same ID.
        /// </summary>
        private async void mnuConvert_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e == null || e.ClickedItem == null)
                return;

            string sText = e.ClickedItem.Text;
            if (string.IsNullOrEmpty(sText))
                return;

            // Get the active asset and type
            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
            {
                return;
            }

            // Do not allow SWMM customer marker to be converted or subcatchment as well
            if (!pRegInfo.IsWater() && ((nAssetType == (int)SewerAssetType.Subcatchment || nAssetType == (int)SewerAssetType.Raingage) || nAssetType == (int)SewerAssetType.CustomerMarker))
                return;

            int nToAssetType = 0;

            // Get the asset type
            nToAssetType = pRegInfo.GetAssetType(sText);
            if (nToAssetType < 0)
                return;
            if (nAssetType == nToAssetType)
                return;

            // A pipe layer must exist before any conversion starts; otherwise the user is told and
            // nothing changes.
            var pActiveAssetLayer = AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.");
                return;
            }
            bool bEditGraphic = false;

            // Whether the twin is native decides the bEditGraphic flag that every conversion call
            // below receives.
            bEditGraphic = await GISTools.IsNativeDigitalTwinAsync();
            // convert
            if (pRegInfo.IsWater())
            {
                if (nAssetType == (int)WaterAssetType.Junction &&
                    (nToAssetType == (int)WaterAssetType.Pump || nToAssetType == (int)WaterAssetType.Valve))
                {
                    DialogResult pResult;
                    // The prompt reflects the InsertLinkJnt setting: either two connecting nodes
                    // are inserted, or the junction and its connected pipes are converted. Only
                    // Yes proceeds; No and Cancel both abort.
                    if (pRegInfo.InsertLinkJnt)
                        pResult = MessageBox.Show("Are you sure you want to convert this junction to a " + (nToAssetType == (int)WaterAssetType.Pump ? "pump" : "valve") + " and insert two connecting nodes?", "Convert To", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                    else
                        pResult = MessageBox.Show("Are you sure you want to convert this junction and it's connected pipes to a " + (nToAssetType == (int)WaterAssetType.Pump ? "pump" : "valve"), "Convert To", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

                    if (pResult != DialogResult.Yes)
                        return;

                    await GISTools.ConvertWaterJunctionToPumpValve(nToAssetType, sAssetID, bEditGraphic);
                }
                else
                {
                    // The general conversion path is told whether the source is a node, so a
                    // single call covers both node-to-node and link-to-link changes.
                    await GISTools.ConvertWaterAssetTypeAsync(pRegInfo.IsNode(nAssetType, false), nAssetType, nToAssetType, sAssetID, bEditGraphic);
                }
            }
            else
            {
                if (nAssetType == (int)SewerAssetType.Junction && nToAssetType == (int)SewerAssetType.Pump)
                {
                    DialogResult pResult;
                    if (pRegInfo.InsertLinkJnt)
                        pResult = MessageBox.Show("Are you sure you want to convert this junction to a pump and insert two connecting nodes?", "Convert To", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                    else
                        pResult = MessageBox.Show("Are you sure you want to convert this junction and it's connected pipes to a pump?", "Convert To", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);

                    if (pResult != DialogResult.Yes)
                        return;

                    // The SWMM junction path reuses the pump/valve method name, but this menu only
                    // offers Pump here, so nToAssetType is the sewer pump type.
                    await GISTools.ConvertSWMMJunctionToPumpValve(nToAssetType, sAssetID, bEditGraphic);
                }
                else
                {
                    await GISTools.ConvertSWMMAssetTypeAsync(pRegInfo.IsNode(nAssetType, false), nAssetType, nToAssetType, sAssetID, bEditGraphic);
                }
            }

            // Copy the property table
            ModelService.GetInstance().ConvertInfoTableELm(nAssetType, nToAssetType, sAssetID);
        }

        /// <summary>
        /// Any edit in the model grid marks both the digital twin and the ArcGIS Pro project as
        /// dirty; the null-conditional call skips the project when none is open. Edits to depth,
        /// elevation, length or offset properties are forwarded through PropertyGridValueChanged.
        /// Only LinkOffsets, RimElv and FileName in SWMM need extra work here.
        /// </summary>
        private void propertyGridModel_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (propertyGridModel.SelectedObject == null)
                return;

            AssetService.GetInstance().IsDigitalTwinDirty = true;
            ArcGIS.Desktop.Core.Project.Current?.SetDirty(true);
            string pPropertyName = e.ChangedItem.PropertyDescriptor.Name;

            if(pPropertyName == "DepthMax" ||
                pPropertyName == "Elevation" ||
                pPropertyName == "Length"||
                pPropertyName == "InletOffset" ||
                pPropertyName == "OutletOffset")
            {
                PropertyGridValueChanged?.Invoke(this, e);
            }

            // Any other property name ends the handler here, after the dirty flags and forwarding
            // are done.
            if (pPropertyName != "LinkOffsets" && pPropertyName != "RimElv" && pPropertyName != "FileName")
                return;

            // Must be SWMM
            if (AssetService.GetInstance().AssetRegInfo.AssetCategory == AssetCategory.Water)
                return;

            // Refresh for the rim elevation
            if (pPropertyName == "RimElv")
            {
                // The grid is redrawn so any values shown alongside the edited rim elevation show
                // their current state.
                propertyGridModel.Refresh();
                return;
            }

            // A rain gage file path is stored relative. For a non-raingage object, or an empty
            // FileName, the handler returns; otherwise, after rewriting the path, it reaches the
            // OptionGeneral check below and returns there, since the selected object is a rain
            // gage.
            if (pPropertyName == "FileName")
            {
                object pAsset = GetActiveAsset();
                if (pAsset == null)
                    return;

                if (!(pAsset is CyneTra.Core.SWMM.Raingage))
                    return;

                CyneTra.Core.SWMM.Raingage pRaingage = (CyneTra.Core.SWMM.Raingage)pAsset;
                if (string.IsNullOrEmpty(pRaingage.FileName))
                    return;

                // Make the file path relative
                pRaingage.FileName = AssetModule.GetRelativePath(pRaingage.FileName);
            }

            // General property changes for link offsets
            if (propertyGridModel.SelectedObject == null)
                return;

            if (!(propertyGridModel.SelectedObject is CyneTra.Core.SWMM.OptionGeneral))
                return;

            CyneTra.Core.SWMM.OptionGeneral pOptionGeneral = (CyneTra.Core.SWMM.OptionGeneral)propertyGridModel.SelectedObject;

            // The new LinkOffsets value is already set when the user is asked. Answering No keeps
            // the new mode but leaves the existing link values unconverted.
            if (pOptionGeneral.LinkOffsets == CyneTra.Core.SWMM.LinkOffsets.Elevation)
            {
                DialogResult pResult = MessageBox.Show("You have switched from using Depth Offsets to Elevevation Offsets.  Do you want to convert all link offsets to elevation?", "Link Offsets", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (pResult != DialogResult.Yes)
                    return;
            }
            else
            {
                DialogResult pResult = MessageBox.Show("You have switched from using Elevation Offsets to Depth Offsets.  Do you want to convert all link offsets to depth?", "Link Offsets", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (pResult != DialogResult.Yes)
                    return;

            }

            // Convert all link values
            ModelWrapper.ConvertSWMMLinkOffsets(pOptionGeneral.LinkOffsets == CyneTra.Core.SWMM.LinkOffsets.Elevation);
        }
    }
}
