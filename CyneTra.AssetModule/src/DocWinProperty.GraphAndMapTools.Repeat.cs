/*
 * Event handlers for the property panel's graph and map-tool buttons and menus, acting on the
 * asset shown in the model property grid or on the current map selection. Most handlers follow the
 * same order of gates before doing anything: the model page is visible with an object selected,
 * the registration is water or sewer, the matching license is held, and an asset resolves. One
 * overload of GetActiveAsset gives the type code and ID, and the other gives the model object;
 * they are often called in pairs. btnMapTools_DropDownOpening fills the Convert submenu with type
 * names, and mnuConvert_DropDownItemClicked maps the clicked text back to a type code. Grid edits
 * mark the project dirty and pass some property names on through PropertyGridValueChanged.
 */
using System;
using System.Linq;
using System.ComponentModel;

using System.Runtime;
using System.Windows.Forms;

using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Attributes;

using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Application;
using CyneTra.Core.Common;

using CyneTra.Editor;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;

using CyneTra.AssetModule.Utl;

namespace CyneTra.AssetModule
{
    public partial class DocWinProperty : UserControl
    {
        /// <summary>
        /// Opens the single-asset graph for the grid's asset: the water form for water
        /// registrations, the SWMM form otherwise. A missing registration or asset returns without
        /// a message. If the form's Init returns false, no dialog is shown. The dialog is modal and
        /// owned by this control.
        /// </summary>
        private void btnGraph_Click(object sender, EventArgs e)
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
            {
                 ServiceModule.ShowMsg("Graph only applies to a digital twin asset.", MessageCategory.Warning);
                return;
            }

            // The registration decides the water or sewer branch; a null registration ends the
            // handler silently.
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;

            if (pRegInfo == null) return;
            if (pRegInfo.IsWater())
            {
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to create digital twin graphs.", MessageCategory.Warning);
                    return;
                }

                // The object overload of GetActiveAsset supplies the model object that the graph
                // form is initialised with.
                object pAsset = GetActiveAsset();
                if (pAsset == null) return;
                frmAssetGraph frm = new frmAssetGraph();
                if (!frm.Init(pAsset, true, null)) return;
                frm.ShowDialog(this);
            }
            else
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to create digital twin graphs.", MessageCategory.Warning);
                    return;
                }

                object pAsset = GetActiveAsset();
                if (pAsset == null) return;
                SWMM.frmAssetSWMMGraph frm = new SWMM.frmAssetSWMMGraph();
                if (!frm.Init(pAsset, true, null)) return;
                frm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Only prepares a meter reassignment: it checks the license, the meter configuration and
        /// the asset type, then activates the assign-meter map tool and prompts the user. It does
        /// not reassign any meter itself.
        /// </summary>
        private void btnReassignMeters_ButtonClick(object sender, EventArgs e)
        {
            if (CyneTra.Application.AssetService.GetInstance() == null) return;
            bool isWater = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.IsWater();
            if (isWater)
            {
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to run this tool.", MessageCategory.Warning);
                    return;
                }
            }
            else
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to run this tool.", MessageCategory.Warning);
                    return;
                }
            }

            // Demand management settings must exist and name a meter layer before the selected
            // asset is checked at all.
            CyneTra.Core.Info.DemandManagementInfo pDemandManagementInfo = CyneTra.Application.AssetService.GetInstance().GetDemandManagementInfo();
            if (pDemandManagementInfo == null)
            {
                 ServiceModule.ShowMsg("No meter layer has been specified.", MessageCategory.Warning);
                return;
            }

            if (string.IsNullOrEmpty(pDemandManagementInfo.MeterLayer))
            {
                 ServiceModule.ShowMsg("The meter layer is empty.", MessageCategory.Warning);
                return;
            }

            // The out overload returns false when no asset is active; its type code picks the
            // accepted kinds below.
            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                 ServiceModule.ShowMsg("No asset has been selected.", MessageCategory.Warning);
                return;
            }

            string sAssetType = "";
            if (isWater)
            {
                // Water accepts type codes 0 and 5 only. Code 5 needs MeterPipeIDField and code 0
                // needs MeterJunctionIDField, so a blank field for the chosen kind stops here.
                if (!(nAssetType == 0 || nAssetType == 5))
                {
                    ServiceModule.ShowMsg("Meters can only be assigned to a junction or pipe.", MessageCategory.Warning);
                    return;
                }
                if (nAssetType == 5 && string.IsNullOrEmpty(pDemandManagementInfo.MeterPipeIDField))
                {
                    ServiceModule.ShowMsg("Meter pipe ID field is empty.", MessageCategory.Warning);
                    return;
                }

                if (nAssetType == 0 && string.IsNullOrEmpty(pDemandManagementInfo.MeterJunctionIDField))
                {
                    ServiceModule.ShowMsg("Meter junction ID field is empty.", MessageCategory.Warning);
                    return;
                }

                // The code is cast to the enum only to get a name for the prompt; for example,
                // code 0 shows the name of WaterAssetType member 0.
                sAssetType = ((WaterAssetType)nAssetType).ToString();
            }
            else
            {
                // The sewer rules match the water rules, but the link code is 8 instead of 5, and
                // the name comes from SewerAssetType.
                if (!(nAssetType == 0 || nAssetType == 8))
                {
                    ServiceModule.ShowMsg("Meters can only be assigned to a junction or conduit.", MessageCategory.Warning);
                    return;
                }
                if (nAssetType == 8 && string.IsNullOrEmpty(pDemandManagementInfo.MeterPipeIDField))
                {
                    ServiceModule.ShowMsg("Meter pipe ID field is empty.", MessageCategory.Warning);
                    return;
                }

                if (nAssetType == 0 && string.IsNullOrEmpty(pDemandManagementInfo.MeterJunctionIDField))
                {
                    ServiceModule.ShowMsg("Meter junction ID field is empty.", MessageCategory.Warning);
                    return;
                }

                sAssetType = ((SewerAssetType)nAssetType).ToString();
            }

            // The task from SetCurrentToolAsync is not awaited, so the prompt naming the target
            // asset appears while the tool switch is still being applied.
            FrameworkApplication.SetCurrentToolAsync("CyneTra_ArcGISProUI_ToolsAssetAssignMeter");
            ServiceModule.ShowMsg("Please select meters to re-assign to " + sAssetType + " \'" + sAssetID + "\'.", MessageCategory.Warning);
        }

        /// <summary>
        /// async void event handler; it passes null to SelectMeter instead of an asset.
        /// </summary>
        private async void mnuShowMeters_Click(object sender, EventArgs e)
        {
            await AssetModule.SelectMeter(null);
        }

        /// <summary>
        /// Delegates straight to AssetModule with no page or selection checks.
        /// </summary>
        private void mnuClearMap_Click(object sender, EventArgs e)
        {
            AssetModule.ClearGraphics();
        }

        /// <summary>
        /// Only has an effect when the grid shows an OptionQuality in AGE or TRACE mode; see
        /// SelectWaerSources.
        /// </summary>
        private void btnLiveSelect_Click(object sender, EventArgs e)
        {
            SelectWaerSources();
        }

        /// <summary>
        /// Runs the same gates as btnGraph_Click in the same order, but opens the water or SWMM
        /// scatter-graph form.
        /// </summary>
        private void mnuScatterGraph_Click(object sender, EventArgs e)
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
            {
                ServiceModule.ShowMsg("Scatter graph only applies to a digital twin asset.", MessageCategory.Warning);
                return;
            }

            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (pRegInfo.IsWater())
            {
                if (!AssetModule.IsWaterLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to create digital twin graphs.", MessageCategory.Warning);
                    return;
                }

                object pAsset = GetActiveAsset();
                if (pAsset == null) return;
                frmAssetScatterGraph frm = new frmAssetScatterGraph();
                if (!frm.Init(pAsset, true, null)) return;
                frm.ShowDialog(this);
            }
            else
            {
                if (!AssetModule.IsSewerLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to create digital twin graphs.", MessageCategory.Warning);
                    return;
                }

                object pAsset = GetActiveAsset();
                if (pAsset == null) return;
                SWMM.frmAssetSWMMScatterGraph frm = new SWMM.frmAssetSWMMScatterGraph();
                if (!frm.Init(pAsset, true, null)) return;
                frm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Unlike the single graph, this needs a map selection of at least one of the listed kinds,
        /// with the flags combined by bitwise OR, instead of the grid object. No asset is passed to
        /// the form, and if InitAsync returns false the dialog is not shown.
        /// </summary>
        private async void mnuMultipleGraph_Click(object sender, EventArgs e)
        {
            if (!await AssetModule.HasSelectionAsync((AssetIDType.Junction | AssetIDType.Tank | AssetIDType.Reservoir |
                AssetIDType.Link | AssetIDType.Pipe | AssetIDType.Pump | AssetIDType.Valve | AssetIDType.Conduit | AssetIDType.Subcatchment)))
            {
                ServiceModule.ShowMsg("Please select some assets to show multiple graphs.", MessageCategory.Warning);
                return;
            }

            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (pRegInfo.IsWater())
            {
                frmAssetGraphMultiple frm = new frmAssetGraphMultiple();
                if (!await frm.InitAsync()) return;
                frm.ShowDialog(this);
            }
            else
            {
                SWMM.frmAssetSWMMGraphMultiple frm = new SWMM.frmAssetSWMMGraphMultiple();
                if (!await frm.InitAsync()) return;
                frm.ShowDialog(this);
            }
        }

        /// <summary>
        /// Delegates to ModelWrapper.LuanchProfile with no checks in this handler.
        /// </summary>
        private void mnuProfileGraph_Click(object sender, EventArgs e)
        {
            ModelWrapper.LuanchProfile();
        }

        /// <summary>
        /// Checks run in a fixed order: water registration, then grid selection, then water
        /// license, then asset. Type codes 0, 1 and 2 are rejected with the link-only message. Any
        /// other code is sent as a New_SimpleControl model command with the asset's ID and type
        /// code.
        /// </summary>
        private void btnControl_Click(object sender, EventArgs e)
        {
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (!pRegInfo.IsWater())
            {
                ServiceModule.ShowMsg("Simple Control only applies to the water application.", MessageCategory.Warning);
                return;
            }

            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null)
            {
                ServiceModule.ShowMsg("Simple Control only applies to a digital twin asset.", MessageCategory.Warning);
                return;
            }

            if (!AssetModule.IsWaterLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Water license to edit Simple Control.", MessageCategory.Warning);
                return;
            }

            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("No asset has been selected.", MessageCategory.Warning);
                return;
            }

            if (nAssetType == 0 || nAssetType == 1 || nAssetType == 2)
            {
                ServiceModule.ShowMsg("Simple Control only applies to a link.", MessageCategory.Warning);
                return;
            }

            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.New_SimpleControl, ID = sAssetID, AssetType = nAssetType });
        }

        /// <summary>
        /// Opens the trace-node picker preloaded with the current TraceNodeId. Only after an OK
        /// result are the picked IDs written back and the grid refreshed; cancelling leaves the
        /// option unchanged. The dialog is shown without an owner.
        /// </summary>
        private void SelectWaerSources()
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null) return;
            object pAsset = propertyGridModel.SelectedObject;
            if (pAsset == null) return;
            if (!(pAsset is OptionQuality)) return;

            OptionQuality pQuality = (OptionQuality)pAsset;
            // Any quality type other than AGE or TRACE returns without opening the picker.
            if ((pQuality.QualityType != CyneTra.Core.Water.QualType.AGE) && (pQuality.QualityType != CyneTra.Core.Water.QualType.TRACE)) return;

            frmSelectTraceNodes frm = new frmSelectTraceNodes();
            if (!frm.Init(pQuality.TraceNodeId)) return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;
            pQuality.TraceNodeId = frm.m_sIDs;
            propertyGridModel.Refresh();
        }

        /// <summary>
        /// Blanks TraceNodeId on an OptionQuality, or TargetNode on a water Pump. Objects of any
        /// other type are left alone.
        /// </summary>
        private void mnuClearTraceNodes_Click(object sender, EventArgs e)
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null) return;
            object pAsset = propertyGridModel.SelectedObject;
            if (pAsset == null) return;
            if (pAsset is OptionQuality)
            {
                OptionQuality pQuality = (OptionQuality)pAsset;
                pQuality.TraceNodeId = "";
                // The value is set on the object directly rather than through the grid, so Refresh
                // is what makes the grid show the cleared value.
                propertyGridModel.Refresh();
                return;
            }

            if (pAsset is CyneTra.Core.Water.Pump)
            {
                CyneTra.Core.Water.Pump pPump = (CyneTra.Core.Water.Pump)pAsset;
                pPump.TargetNode = "";
                propertyGridModel.Refresh();
                return;
            }
        }

        /// <summary>
        /// Resolves the model element for a type code and ID at ModelWrapper's active time step.
        /// Water goes through WaterModelInfo and sewer through SWMMModelInfo, and the SWMM call
        /// adds a true argument. Returns null if the asset service, registration or relevant model
        /// is missing.
        /// </summary>
        private object GetModelElmInfo(int nAssetType, string sAssetID, InfoTable pInfoTable=null)
        {
            if (CyneTra.Application.AssetService.GetInstance() == null) return null;
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pWaterModel = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                if (pWaterModel == null) return null;
                return pWaterModel.GetModelElmInfo((WaterAssetType)nAssetType, sAssetID, ModelWrapper.GetActiveTimeStep(), pInfoTable);
            }
            else
            {
                SWMMModelInfo pSWMMModel = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModel == null) return null;
                return pSWMMModel.GetModelElmInfo((SewerAssetType)nAssetType, sAssetID, ModelWrapper.GetActiveTimeStep(), true, pInfoTable);
            }
        }

        /// <summary>
        /// Needs both the type code and ID and the model object, because frmChangeGeometry.Init
        /// takes all three; if Init returns false, no dialog is shown.
        /// </summary>
        private void mnuChangeGeometry_Click(object sender, EventArgs e)
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null) return;

            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset( out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("No asset has been selected.", MessageCategory.Warning);
                return;
            }

            object pAsset = GetActiveAsset();
            if (pAsset == null) return;

            frmChangeGeometry frm = new frmChangeGeometry();
            if (!frm.Init(nAssetType, sAssetID, pAsset)) return;
            frm.ShowDialog();
        }

        /// <summary>
        /// Simplifies a subcatchment polygon. The polygon is built from the model object's Points
        /// and edited in frmSimplifyGeometry. After an OK result, the output geometry is written
        /// back with GISTools.UpdateAssetGeometry.
        /// </summary>
        private void mnuSimplify_Click(object sender, EventArgs e)
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null) return;

            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("No asset has been selected.", MessageCategory.Warning);
                return;
            }

            // The type code is compared with SewerAssetType.Subcatchment whatever the registration
            // is, so only that code gets past this point.
            if (nAssetType != (int)SewerAssetType.Subcatchment)
            {
                ServiceModule.ShowMsg("This tool only applies to a subcatchment.", MessageCategory.Warning);
                return;
            }

            object pAsset = GetActiveAsset();
            if (pAsset == null) return;
            // The direct cast assumes the object matching this type code is a Subcatchment; any
            // other type would throw InvalidCastException.
            Subcatchment pSubcatchment = (Subcatchment)pAsset;
            // The input polygon comes from the model object's vertices, converted with
            // GISTools.GetMapPoints, not from the map feature.
            ArcGIS.Core.Geometry.Polygon pPolygonIn = PolygonBuilderEx.CreatePolygon(GISTools.GetMapPoints(pSubcatchment.Points));
            if (pPolygonIn == null)
            {
                ServiceModule.ShowMsg("The geometry of the subcatchment is empty.", MessageCategory.Warning);
                return;
            }

            frmSimplifyGeometry frm = new frmSimplifyGeometry();
            if (!frm.Init("Simplify Subcatchment", pPolygonIn)) return;
            frm.ShowDialog();
            if (!frm.m_bOK) return;
            // The AssetInfo names the asset by ID and type code and carries the output geometry,
            // which is also passed to UpdateAssetGeometry separately.
            AssetInfo pAssetInfo = new AssetInfo();
            pAssetInfo.AssetID = sAssetID;
            pAssetInfo.AssetType = nAssetType;
            pAssetInfo.SetGeometry(frm.m_pOutputGeometry);
            GISTools.UpdateAssetGeometry(pAssetInfo, frm.m_pOutputGeometry);
        }
 
        /// <summary>
        /// Reverses link direction. An ILink object takes the first path, even if it is also an
        /// IAsset. Otherwise an IAsset is reversed only when IsLink is true, so nodes are ignored.
        /// </summary>
        private void mnuReverseGeometry_Click(object sender, EventArgs e)
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null) return;

            object pAsset = GetActiveAsset();
            if (pAsset == null) return;

            if (pAsset is ILink)
            {
                GISTools.ReverseLink((ILink)pAsset);
                return;
            }

            if (pAsset is IAsset)
            {
                IAsset pAssetTemp = (IAsset)pAsset;
                if (pAssetTemp.IsLink)
                {
                    GISTools.ReverseLink(pAssetTemp);
                }
            }
        }

        /// <summary>
        /// The grid object is checked only for presence; the deletion goes by ID and type code
        /// through GISTools.DeleteAsset with its second argument true. No confirmation is asked in
        /// this handler.
        /// </summary>
        private async void mnuDelete_Click(object sender, EventArgs e)
        {
            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null) return;
            object pAsset = propertyGridModel.SelectedObject;
            if (pAsset == null) return;
            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("No asset has been selected.", MessageCategory.Warning);
                return;
            }

            AssetInfo pAssetInfo = new AssetInfo();
            pAssetInfo.AssetID = sAssetID;
            pAssetInfo.AssetType = nAssetType;
            await GISTools.DeleteAsset(pAssetInfo, true);
        }

        /// <summary>
        /// Runs on every opening: it hides the optional items and empties Convert first, so entries
        /// built for an earlier asset never carry over. Items are then shown again only for a
        /// resolved asset.
        /// </summary>
        private void btnMapTools_DropDownOpening(object sender, EventArgs e)
        {
            mnuIsolation.Visible = false;
            // Convert items are rebuilt from scratch here, and the click handler relies on their
            // text being a name that GetAssetType recognises.
            mnuConvert.DropDownItems.Clear();
            mnuConvert.Visible = false;
            mnuSimplify.Visible = false;
            mnuReverseGeometry.Visible = false;
            mnuTraceDown.Visible = false;
            mnuTraceUp.Visible = false;
            mnuPumpEfficiency.Visible = false;
            seperatorPumpEfficient.Visible = false;
            mnuInfoTable.Visible = false;

            if (!tabPageModel.PageVisible || propertyGridModel.SelectedObject == null) return;
            object pAsset = propertyGridModel.SelectedObject;
            if (pAsset == null) return;
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                return;
            }

            // These four are shown for any resolved asset; for a sewer subcatchment, Convert is
            // hidden again further down.
            mnuTraceDown.Visible = true;
            mnuTraceUp.Visible = true;
            mnuInfoTable.Visible = true;
            mnuConvert.Visible = true;

            if (pRegInfo.IsWater())
            {
                mnuIsolation.Visible = true;
                // The pump efficiency item and its separator appear only when the type code is the
                // Pump member of the active enum.
                mnuPumpEfficiency.Visible = (nAssetType == (int)WaterAssetType.Pump);
                seperatorPumpEfficient.Visible = (nAssetType == (int)WaterAssetType.Pump);
                if (pRegInfo.IsNode(nAssetType))
                {
                    // The node targets are every enum member from Junction up to, but not
                    // including, Pump, minus the current type. This relies on the node members
                    // coming before Pump in WaterAssetType.
                    for (WaterAssetType i = WaterAssetType.Junction; i < WaterAssetType.Pump; i++)
                    {
                        if ((int)i == nAssetType) continue;
                        mnuConvert.DropDownItems.Add(i.ToString());
                    }

                    // Only a junction also gets Pump and Valve after a separator. The click
                    // handler treats these targets as the junction-to-link conversion.
                    if (nAssetType == (int)WaterAssetType.Junction)
                    {
                        mnuConvert.DropDownItems.Add(new ToolStripSeparator());
                        mnuConvert.DropDownItems.Add("Pump");
                        mnuConvert.DropDownItems.Add("Valve");
                    }
                }
                else
                {
                    // The link targets run from Pump through Pipe inclusive, minus the current
                    // type. Reverse geometry is offered for every water link.
                    for (WaterAssetType i = WaterAssetType.Pump; i <= WaterAssetType.Pipe; i++)
                    {
                        if ((int)i == nAssetType) continue;
                        mnuConvert.DropDownItems.Add(i.ToString());
                    }

                    mnuReverseGeometry.Visible = true;
                }
            }
            else
            {
                mnuPumpEfficiency.Visible = (nAssetType == (int)SewerAssetType.Pump);
                seperatorPumpEfficient.Visible = (nAssetType == (int)SewerAssetType.Pump);
                if (pRegInfo.IsNode(nAssetType))
                {
                    // The sewer node targets follow the water rule, using SewerAssetType members
                    // below Pump; a junction gains only Pump.
                    for (SewerAssetType i = SewerAssetType.Junction; i < SewerAssetType.Pump; i++)
                    {
                        if ((int)i == nAssetType) continue;
                        mnuConvert.DropDownItems.Add(i.ToString());
                    }

                    if (nAssetType == (int)SewerAssetType.Junction)
                    {
                        mnuConvert.DropDownItems.Add(new ToolStripSeparator());
                        mnuConvert.DropDownItems.Add("Pump");
                    }
                }
                else
                {
                    // The sewer link targets run from Pump through Conduit. For a subcatchment,
                    // both Reverse and Convert are hidden, so it offers neither.
                    for (SewerAssetType i = SewerAssetType.Pump; i <= SewerAssetType.Conduit; i++)
                    {
                        if ((int)i == nAssetType) continue;
                        mnuConvert.DropDownItems.Add(i.ToString());
                    }

                    mnuReverseGeometry.Visible = (nAssetType != (int)SewerAssetType.Subcatchment);
                    mnuConvert.Visible = (nAssetType != (int)SewerAssetType.Subcatchment);
                }

                // Simplify and Change Geometry are set only in the sewer branch: Simplify is
                // visible just for subcatchments, and Change Geometry for everything else.
                mnuSimplify.Visible = (nAssetType == (int)SewerAssetType.Subcatchment);
                mnuChangeGeometry.Visible = (nAssetType != (int)SewerAssetType.Subcatchment);
            }
        }

        /// <summary>
        /// Converts the grid's asset to the type named by the clicked item. The text maps back to a
        /// code through GetAssetType; a negative result, or a code equal to the current type, does
        /// nothing. Sewer subcatchments are never converted.
        /// </summary>
        private async void mnuConvert_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e == null || e.ClickedItem == null) return;
            string sText = e.ClickedItem.Text;
            if (string.IsNullOrEmpty(sText)) return;

            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID)) return;

            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
            {
                return;
            }

            // This guard repeats the menu rule, which hides Convert for sewer subcatchments.
            if (!pRegInfo.IsWater() && nAssetType == (int)SewerAssetType.Subcatchment) return;

            int nToAssetType = 0;
            nToAssetType = pRegInfo.GetAssetType(sText);
            if (nToAssetType < 0) return;
            if (nAssetType == nToAssetType) return;
            // A pipe layer must be found before any conversion is attempted, whichever asset type
            // is selected.
            FeatureLayer pActiveAssetLayer = AssetModule.GetPipeLayer();
            if (pActiveAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Warning);
                return;
            }

            // The native digital twin check is awaited once, and its result is passed to every
            // conversion call as bEditGraphic.
            bool bEditGraphic = await GISTools.IsNativeDigitalTwinAsync();
            if (pRegInfo.IsWater())
            {
                // Water junction to pump or valve is the special case. The confirmation text
                // depends on InsertLinkJnt: either two connecting nodes are inserted, or the
                // connected pipes take part. With YesNoCancel, both No and Cancel abort.
                if (nAssetType == (int)WaterAssetType.Junction && (nToAssetType == (int)WaterAssetType.Pump || nToAssetType == (int)WaterAssetType.Valve)) //Convert to pump or valve
                {
                    if (pRegInfo.InsertLinkJnt)
                    {
                        DialogResult pResult = MessageBox.Show("Are you sure you want to convert this junction to a " + (nToAssetType == (int)WaterAssetType.Pump ? "pump" : "valve") + " and insert two connecting nodes?", "Convert To", MessageBoxButtons.YesNoCancel,MessageBoxIcon.Warning);
                        if (pResult != DialogResult.Yes) return;
                    }
                    else
                    {
                        DialogResult pResult = MessageBox.Show("Are you sure you want to convert this junction and it's connected pipes to a " + (nToAssetType == (int)WaterAssetType.Pump ? "pump" : "valve"), "Convert To", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                        if (pResult != DialogResult.Yes) return;
                    }

                    await GISTools.ConvertWaterJunctionToPumpValve(nToAssetType, sAssetID, bEditGraphic);
                }
                else
                {
                    // Every other water change uses the general conversion, told whether the
                    // source type is a node.
                    await GISTools.ConvertWaterAssetTypeAsync(pRegInfo.IsNode(nAssetType),nAssetType, nToAssetType, sAssetID, bEditGraphic);
                }
            }
            else
            {
                // The sewer path mirrors the water path, with only junction-to-pump as the special
                // case.
                if (nAssetType == (int)SewerAssetType.Junction && nToAssetType == (int)SewerAssetType.Pump) //Convert to pump
                {
                    if (pRegInfo.InsertLinkJnt)
                    {
                        DialogResult pResult = MessageBox.Show("Are you sure you want to convert this junction to a pump and insert two connecting nodes?", "Convert To", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                        if (pResult != DialogResult.Yes) return;
                    }
                    else
                    {
                        DialogResult pResult = MessageBox.Show("Are you sure you want to convert this junction and it's connected pipes to a pump?", "Convert To", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                        if (pResult != DialogResult.Yes) return;
                    }

                    await GISTools.ConvertSWMMJunctionToPumpValve(nToAssetType, sAssetID, bEditGraphic);
                }
                else
                {
                    await GISTools.ConvertSWMMAssetTypeAsync(pRegInfo.IsNode(nAssetType), nAssetType, nToAssetType, sAssetID, bEditGraphic);
                }
            }

            // Runs after either awaited conversion path completes, passing the old and new type
            // codes with the asset ID.
            ModelService.GetInstance().ConvertInfoTableELm(nAssetType, nToAssetType, sAssetID);
        }

        /// <summary>
        /// Every grid edit first marks the ArcGIS Pro project dirty. Geometry-related names are
        /// then forwarded to PropertyGridValueChanged subscribers. LinkOffsets, RimElv and FileName
        /// get extra handling, but only outside WaterNetwork registrations.
        /// </summary>
        private void propertyGridModel_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            if (propertyGridModel.SelectedObject == null) return;

            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);

            // Dispatch is by the edited property's descriptor name, so a renamed property in the
            // model classes would silently skip these branches.
            string sProperty = e.ChangedItem.PropertyDescriptor.Name;
            if (sProperty == "DepthMax" || sProperty == "Elevation" || sProperty == "Length" || sProperty == "InletOffset" || sProperty == "OutletOffset")
            {
                PropertyGridValueChanged?.Invoke(this, e);
            }

            if ( sProperty == "LinkOffsets" || sProperty == "RimElv" || sProperty == "FileName")
            {
                if (CyneTra.Application.AssetService.GetInstance().AssetRegInfo.AssetCategory == CyneTra.Core.Common.AssetCategory.WaterNetwork) return;
                if (sProperty == "RimElv")
                {
                    // RimElv needs only a grid refresh to show dependent values, and then returns
                    // before the offset prompt.
                    propertyGridModel.Refresh();
                    return;
                }

                if (sProperty == "FileName")
                {
                    object pAsset = GetActiveAsset();
                    if (pAsset == null) return;
                    if (!(pAsset is Raingage)) return;
                    Raingage pRaingage = (Raingage)pAsset;
                    if (string.IsNullOrEmpty(pRaingage.FileName)) return;
                    // A raingage FileName is stored as the relative path from
                    // AssetModule.GetRelativePath. Execution then reaches the OptionGeneral check
                    // below, which returns unless the grid shows an OptionGeneral.
                    pRaingage.FileName = AssetModule.GetRelativePath(pRaingage.FileName);
                }

                if (propertyGridModel.SelectedObject == null) return;
                if (!(propertyGridModel.SelectedObject is CyneTra.Core.SWMM.OptionGeneral)) return;
                CyneTra.Core.SWMM.OptionGeneral pOptionGeneral = (CyneTra.Core.SWMM.OptionGeneral)propertyGridModel.SelectedObject;
                // The new LinkOffsets value sets the conversion direction: ELEVATION converts all
                // link offsets to elevation, and any other value converts them to depth. Answering
                // No leaves the offsets as they are.
                if (pOptionGeneral.LinkOffsets == CyneTra.Core.SWMM.LinkOffsets.ELEVATION)
                {
                    DialogResult pResult = MessageBox.Show("You have switched from using Depth Offsets to Elevevation Offsets.  Do you want to convert all link offsets to elevation?", "Link Offsets", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (pResult != DialogResult.Yes) return;
                }
                else
                {
                    DialogResult pResult = MessageBox.Show("You have switched from using Elevation Offsets to Depth Offsets.  Do you want to convert all link offsets to depth?", "Link Offsets", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (pResult != DialogResult.Yes) return;
                }

                ModelWrapper.ConvertSWMMLinkOffsets(pOptionGeneral.LinkOffsets == LinkOffsets.ELEVATION);
            }
        }

        /// <summary>
        /// Lets the user pick a new upstream node for the active link. The picked ID is passed to
        /// GISTools.SwitchNode, and on success the map is redrawn and the ID is written into the
        /// MapAssetPicker. Returns false when no asset is active, the asset is a node, nothing is
        /// picked, or the switch fails.
        /// </summary>
        public async Task<bool> PickUpstreamNodeAsync(object pValue)
        {
            if (CyneTra.Application.AssetService.GetInstance() == null) return false;
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            int nAssetType = 0;
            string sAssetID = "";
            if (!GetActiveAsset(out nAssetType, out sAssetID))
            {
                ServiceModule.ShowMsg("No asset has been selected.", MessageCategory.Warning);
                return false;
            }

            // Node assets return false without a message, since only links have an upstream node
            // to switch.
            if (pRegInfo.IsNode(nAssetType)) return false;
            ServiceModule.ShowMsg("Please select an upstream node.", MessageCategory.Warning);
            // The pick is restricted to node assets; an empty ID means the pick was abandoned.
            string sID = AssetModule.GetLiveSelectAsset(null, AssetIDType.Node);
            if (string.IsNullOrEmpty(sID)) return false;
            object pAsset = GetActiveAsset();
            if (!await GISTools.SwitchNode(pAsset, nAssetType, sAssetID, sID, ""))
            {
                return false;
            }

            // RedrawAsync is started without being awaited, so the picker is updated while the
            // redraw runs.
            if (MapView.Active != null) MapView.Active.RedrawAsync(false);
            // pValue is cast only after the switch has succeeded; a value that is not a
            // MapAssetPicker throws at this point, after the node has already been switched.
            MapAssetPicker pPicker = (MapAssetPicker)pValue;
            pPicker.AssetID = sID;
            ServiceModule.ShowMsg("Node " + sID + " has been selected.", MessageCategory.Warning);
            return true;
        }
    }
}
