/*
 * Writes the active water or sewer model's results into per-asset-type output feature classes and
 * shows them as coloured map layers. CreateDigitalTwinMapDisplay checks the model, picks a spatial
 * reference and makes sure the output geodatabase exists. It then calls
 * CreateDigitalTwinOutputFeatures, which clears each feature class and refills it for one time
 * step or for every step. After that it walks the same asset types again to give each output layer
 * a renderer, and for water models it adds the Flow Direction arrows through
 * ShowFlowDirectionLayer. All layers share the "Twin Display" group and the "<layer name> Output"
 * naming, which is how each call finds what an earlier call created. The shared step output in
 * AssetModule is refreshed while rows are written and put back to the active step at the end,
 * while GetUnitLabel and SaveSymbology serve the legend text and style saving.
 */
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Core;
using CyneTra.Editor.SWMM;


namespace CyneTra.AssetModule
{
    /// <summary>
    /// Static helpers that write hydraulic results into the "Twin Display" output layers, colour
    /// them, draw flow-direction arrows, save a layer's style for reuse, and return unit labels for
    /// result fields.
    /// </summary>
    public class MapDisplayUtl
    {
        /// <summary>
        /// Saves the one selected output layer's style under a user-given name, as a .json file of
        /// symbology settings and a .lyrx layer file in the user's symbology folder. It is async
        /// void, so callers cannot await it or see its exceptions.
        /// </summary>
        public static async void SaveSymbology()
        {
            // Get the first selected layer from the map display
            BasicFeatureLayer pLayer = null;

            // Exactly one layer must be selected, because the style is taken from a single layer.
            if (MapView.Active.GetSelectedLayers().Count != 1)
            {
                // A count of zero and a count above one both land here, so the user sees the same
                // prompt whether nothing or too much is selected.
                System.Windows.Forms.MessageBox.Show("Please select a Twin Display layer.");
                return;
            }

            // The count check above guarantees exactly one entry, so index 0 is the only selected
            // layer.
            Layer layer = MapView.Active.GetSelectedLayers()[0];
            // Only feature layers carry the renderer whose style is saved. Group layers and other
            // non-feature layers fail this test and get the same prompt.
            if (layer == null || !(layer is BasicFeatureLayer))
            {
                System.Windows.Forms.MessageBox.Show("Please select a Twin Display layer.");
                return;
            }

            // The type test above means this cast cannot fail. pLayer is later captured by the
            // QueuedTask lambda that writes the .lyrx file.
            pLayer = (BasicFeatureLayer)layer;

            // Get layer name
            string sLayerName = pLayer.Name;
            // Output layers are recognised only by the " OUTPUT" text in their name
            // (case-insensitive), as created by CreateDigitalTwinOutputFeatures.
            if (string.IsNullOrEmpty(sLayerName) || sLayerName.ToUpper().IndexOf(" OUTPUT") < 0)
            {
                // A feature layer that lacks " OUTPUT" in its name, such as the source network
                // layer itself, is refused here, before any asset type lookup.
                System.Windows.Forms.MessageBox.Show("The selected layer is not a Twin Display layer.");
                return;
            }

            // Get asset type
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Without registration info, no layer name can be turned into an asset type. The
            // method then quits with no message to the user.
            if (pRegInfo == null) return;
            // The text before the first space is used as the source layer name. For example,
            // "Junction Output" becomes "Junction", which is then resolved to an asset type.
            sLayerName = StringHandling.GetFirstToken(sLayerName, " ");
            int nAssetType = pRegInfo.GetAssetTypeByLayerName(sLayerName);
            // A negative asset type means the name matched no registered layer, so nothing is
            // saved.
            if (nAssetType < 0) return;

            // Get symbology type
            SymbologyType nType = SymbologyType.Node;
            // Subcatchments have their own symbology type only in a sewer model. Any other
            // non-node asset counts as a link, and everything else stays Node.
            if (!pRegInfo.IsWater() && nAssetType == (int)SewerAssetType.Subcatchment)
                nType = SymbologyType.Subcatchment;
            else if (!pRegInfo.IsNode(nAssetType))
                nType = SymbologyType.Link;

            // Get name and notes
            SymbologyInfo pDataInfo = new SymbologyInfo(nType);
            // Marks only the asset type of the selected layer as the one this style applies to.
            pDataInfo.ApplyAssetType[nAssetType] = true;

            // The dialog works directly on pDataInfo, so whatever name and notes the user types
            // are read back from that same object after the dialog closes.
            frmCreateSymbology frm = new frmCreateSymbology();
            // The dialog fills in pDataInfo, including its Name, before the file names below are
            // built from it.
            if (!frm.Init(pDataInfo)) return;
            // ShowDialog is modal, so the lines below run only after the user has closed the
            // dialog.
            frm.ShowDialog();
            // m_bOK is read only after the dialog has closed. Any outcome other than a confirmed
            // dialog drops the save with nothing written.
            if (!frm.m_bOK) return;
            // Without a name there is no file name to save under.
            if (string.IsNullOrEmpty(pDataInfo.Name)) return;

            // Get user's symbology library path
            string sPath = AssetService.GetInstance().GetSavedSymbologyPath(pDataInfo.SymbologyType, true);
            // An empty or null library path ends the method silently, and neither file is written.
            if (string.IsNullOrEmpty(sPath)) return;
            
            // Information already exists
            bool bAddNew = true;
            // If a file with this name already exists, the save below overwrites it.
            if (System.IO.File.Exists(System.IO.Path.Combine(sPath, pDataInfo.Name + ".json")))
            {
                bAddNew = false;
            }

            // Save symbology information as JSON file
            if (!pDataInfo.SaveData(System.IO.Path.Combine(sPath, pDataInfo.Name + ".json")))
                return;

            // Save information in ArcGIS Pro's lyrx format
            await QueuedTask.Run(() =>
            {
                // LayerDocument must be built on the QueuedTask thread, which is why this runs
                // inside QueuedTask.Run.
                LayerDocument pLayerDoc = new LayerDocument(pLayer); 
                // The .lyrx file takes the same base name as the JSON file, so the two sit side by
                // side in sPath. It is written only after the JSON save has succeeded, so a failed
                // JSON save never leaves a lone .lyrx behind.
                pLayerDoc.Save(System.IO.Path.Combine(sPath, pDataInfo.Name + ".lyrx"));
            });
        }
        /// <summary>
        /// Builds or refreshes the output layers for the active model (water or sewer) and then
        /// renders them. When bCreateRender is false, existing renderers are only widened with
        /// EnlargeRenderRange instead of being rebuilt. bForceAddField lets a missing display field
        /// be added to some layers rather than the layer being dropped.
        /// </summary>
        public static async Task CreateDigitalTwinMapDisplay(MapDisplayInfo pMapDisplayInfo, bool bCreateRender = true, bool bForceAddField = false)
        {
            // A null settings object means there is nothing to draw, and the method returns
            // without a message.
            if (pMapDisplayInfo == null) return;

            Map pMap = null;
            // With no active map view there is no map to draw into, so the method does nothing.
            if (MapView.Active != null) pMap = MapView.Active.Map;
            // Every later step needs this map, to find, create, render and remove layers. A view
            // with no map ends the method here, before the model is read.
            if (pMap == null) return;

            // These defaults are replaced by the model's own units in the branch below. Each
            // branch reads only the units that apply to its model type.
            FlowUnit nFlowUnit = FlowUnit.GPM;
            PressureUnit nPressureUnit = PressureUnit.PSI;
            SWMMFlowUnit nSWMMFlowUnit = SWMMFlowUnit.CFS;

            // Stays null until the model's stored WKID or the map supplies one. It becomes the
            // coordinate system the output geodatabase is created with.
            SpatialReference pSpatialRef = null;

            // IsWater chooses between the water branch and the sewer branch here, and again in the
            // rendering section further down. The two tests must agree, or the units read here
            // would not match the loop that uses them.
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                {
                    // A missing model stops the method before the geodatabase or any layer is
                    // touched.
                    ServiceModule.ShowMsg("There is no digital twin model defined in this project.", MessageCategory.Error, null);
                    return;
                }
                // These two units are used only for the unit text of water legends, through
                // GetUnitLabel. They do not change the values that are written.
                nFlowUnit = pModelInfo.OptionHydraulic.FlowUnit;
                nPressureUnit = pModelInfo.OptionHydraulic.PressureUnit;
                // A WKid of 0 or less means no coordinate system is stored on the model.
                if (pModelInfo.WKid > 0)
                {
                    // A WKID that the builder cannot turn into a reference leaves pSpatialRef
                    // null, and the fallback below then takes over.
                    pSpatialRef = SpatialReferenceBuilder.CreateSpatialReference(pModelInfo.WKid);
                }
                // Falls back to the map's coordinate system and writes its WKID back to the model,
                // so later calls reuse the same reference.
                if (pSpatialRef == null)
                {
                    pSpatialRef = pMap.SpatialReference;
                    pModelInfo.WKid = pSpatialRef.Wkid;
                }
            }
            else
            {
                // The sewer branch repeats the same checks against the SWMM model info. Only its
                // flow unit is kept.
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg("There is no digital twin model defined in this project.", MessageCategory.Error, null);
                    return;
                }
                // The SWMM flow unit is later passed to SWMMModelInfo.GetUnitLabel for node, link
                // and subcatchment legends.
                nSWMMFlowUnit = pModelInfo.OptionSimulation.OptionGeneral.FlowUnit;
                if (pModelInfo.WKid > 0)
                {
                    pSpatialRef = SpatialReferenceBuilder.CreateSpatialReference(pModelInfo.WKid);
                }
                if (pSpatialRef == null)
                {
                    pSpatialRef = pMap.SpatialReference;
                    // As in the water branch, the map's WKID is written back so the next call
                    // finds a stored reference.
                    pModelInfo.WKid = pSpatialRef.Wkid;
                }
            }

            // Any exception from geodatabase creation, row writing or rendering is caught below
            // and shown as a message. Callers awaiting this task therefore see it finish normally.
            try
            {
                // The output geodatabase sits next to the project key path. For example, a key of
                // "C:\P\Net" gives "C:\P\Net_Output.gdb".
                string sPath = ProjectService.GetInstance().GetProjectKey();
                // Without a project key there is nowhere to put the output geodatabase, so the
                // method ends silently.
                if (string.IsNullOrEmpty(sPath)) return;
                sPath += "_Output.gdb";

                // The geodatabase must exist with the chosen spatial reference before any layer is
                // created from its feature classes.
                if (!GISTools.CreateDigitalTwinGeodatabase(sPath, pSpatialRef))
                    return;

                // A step of -1 means all time steps are written. In that case bShowTime stays
                // true, and the layers get time-enabled display.
                int nTimeStep = -1;
                bool bShowTime = true;
                if (pMapDisplayInfo.ShowCurrentTimeStepOnly)
                {
                    // Only the active step is written, so the layers are not time-driven.
                    nTimeStep = ModelWrapper.GetActiveTimeStep();
                    bShowTime = false;
                }
                else
                {
                    // Sewer models skip this refresh. Their all-steps writer inside
                    // CreateDigitalTwinOutputFeatures refreshes each step itself as it goes.
                    if (regInfo.IsWater() )
                    {
                        // For water models, output is refreshed with step -1 before writing all
                        // steps. A failure here ends the whole method.
                        if (!AssetModule.RefreshTimeStepOutput(nTimeStep))
                        {
                           return; // Error on reading scenario output info
                        }
                    }
                }

                // In each branch, rendering runs only if the feature write returned true. A
                // missing map or an invalid saved selection therefore leaves the existing
                // renderers untouched.
                if (regInfo.IsWater())
                {
                    // Trace and MSX names are pulled out of the chosen display fields. They tell
                    // the writer which trace or MSX value goes into the Quality and MSX columns.
                    string sNodeTrace = MappingTool.GetTraceNode(pMapDisplayInfo.NodeField);
                    // The link trace name is pulled from the link field in the same way as the
                    // node trace name. Either name may be empty, and then the plain Quality output
                    // is written.
                    string sLinkTrace = MappingTool.GetTraceNode(pMapDisplayInfo.LinkField);
                    string sNodeMSX = MappingTool.GetMSXField(pMapDisplayInfo.NodeField);
                    string sLinkMSX = MappingTool.GetMSXField(pMapDisplayInfo.LinkField);
                    // The subcatchment decimals are fixed at 1 here because the water branch of
                    // the writer never reads them. The trace and MSX names are passed only for
                    // water.
                    if (await CreateDigitalTwinOutputFeatures(pMapDisplayInfo, 
                        sPath, pMap, nTimeStep, pMapDisplayInfo.NodeDecimalPlaces, 
                        pMapDisplayInfo.LinkDecimalPlaces, 1, bForceAddField,
                        sNodeTrace, sLinkTrace, sNodeMSX, sLinkMSX))
                    {
                        // This relies on the enum order Junction..Pipe, with nodes before Pump.
                        // The check "i >= Pump" below treats every value from Pump onward as a
                        // link.
                        for (WaterAssetType i = WaterAssetType.Junction; i <= WaterAssetType.Pipe; i++)
                        {
                            // The name is built exactly as in CreateDigitalTwinOutputFeatures,
                            // which is how the renderer calls below reach the layers written
                            // there.
                            string sLayer = regInfo.LayerMappingInfo((int)i).LayerName + " Output";


                            // The unit label stays empty unless a "show unit" option sets it. The
                            // status, type and safety renderers always get an empty unit.
                            string sUnit = "";
                            // pDefaultSymRef is never assigned in the water loop, so link colour
                            // coding always receives a null default symbol.
                            CIMSymbolReference pDefaultSymRef = null;
                            if (i >= WaterAssetType.Pump)
                            {
                                // "Status" and "Type" are categorical link fields, so they get
                                // their own categorical renderers instead of a colour ramp.
                                if (pMapDisplayInfo.LinkField == "Status")
                                {
                                    if (bCreateRender)
                                    {
                                        // Status colouring runs only when renderers are being
                                        // created. With bCreateRender false, nothing is done for
                                        // Status, whereas numeric fields have their ranges
                                        // widened.
                                        await MappingTool.ColorCodeStatus(sLayer, pMapDisplayInfo.LinkField,
                                            pMapDisplayInfo.ShowLinkLabel, sUnit);
                                    }
                                }
                                else if (pMapDisplayInfo.LinkField == "Type")
                                {
                                    if (bCreateRender)
                                    {
                                        // Like Status, the valve Type renderer is built only when
                                        // bCreateRender is true. On a refresh the layer keeps its
                                        // categories unchanged.
                                        await MappingTool.ColorCodeValveType(sLayer, pMapDisplayInfo.LinkField,
                                            pMapDisplayInfo.ShowLinkLabel, sUnit);
                                    }
                                }
                                else
                                {
                                    if (bCreateRender)
                                    {
                                        // A named saved symbology takes priority over
                                        // colour-coding by field.
                                        if (string.IsNullOrEmpty(pMapDisplayInfo.LinkSymbology))
                                        {
                                            // The unit is looked up only when the link legend
                                            // should show it. pUnitInfos is the registration's
                                            // WaterUnitInfos, so demand and flow fields use its
                                            // first two entries.
                                            if (pMapDisplayInfo.ShowLinkUnit)
                                                sUnit = GetUnitLabel(pMapDisplayInfo.LinkField, nFlowUnit, nPressureUnit, regInfo.WaterUnitInfos);

                                            // For links the heat map flag is always false, and the
                                            // null default symbol is passed through.
                                            await MappingTool.ApplyColorCodes(sLayer, pMapDisplayInfo.LinkField,
                                                pMapDisplayInfo.ShowLinkLabel, sUnit, false, pDefaultSymRef);
                                        }
                                        else
                                        {
                                            // ApplySymbology is not awaited, so the loop moves on
                                            // before it finishes.
                                            MappingTool.ApplySymbology(sLayer, (int)i, SymbologyType.Link,
                                                pMapDisplayInfo.LinkSymbology, pMapDisplayInfo.ShowLinkLabel);
                                        }
                                    }
                                    else
                                    {
                                        // The widened range is for LinkField, the same field that
                                        // was used to write the rows and, presumably, to build the
                                        // renderer earlier.
                                        await MappingTool.EnlargeRenderRange(sLayer, pMapDisplayInfo.LinkField);
                                    }
                                }
                            }
                            else
                            {
                                // "FireSaftyRating" is matched with this exact spelling, because
                                // that is the field name used when the rows are written.
                                if (pMapDisplayInfo.NodeField == "FireSaftyRating")
                                {
                                    if (bCreateRender)
                                    {
                                        // The safety renderer gets no unit and no default symbol.
                                        // It ignores ShowNodeLabel, which the other node renderers
                                        // pass on.
                                        await MappingTool.ColorCodeSystemSafety(false, sLayer, pMapDisplayInfo.NodeField, null);
                                    }
                                }
                                else
                                {
                                    if (bCreateRender)
                                    {
                                        if (string.IsNullOrEmpty(pMapDisplayInfo.NodeSymbology))
                                        {
                                            // A default symbol is fetched for each node type i, so
                                            // junctions, tanks and reservoirs each keep their own
                                            // marker under the colour ramp.
                                            CIMSymbolReference pDefaultNodeSymRef = null;
                                            await QueuedTask.Run(() =>
                                            {
                                                // The default node symbol is built on the QueuedTask
                                                // thread because it creates CIM symbols.
                                                pDefaultNodeSymRef = MappingTool.GetDefaultSymbolRef(regInfo.IsWater(), (int)i,
                                                    null, bSelected: false, symSize: 0, isNode: true);
                                            });
                                            // The unit uses the node field with the same flow and
                                            // pressure units as the link branch. For example, a
                                            // "Pressure" field with PSI gives "PSI".
                                            if (pMapDisplayInfo.ShowNodeUnit)
                                                sUnit = GetUnitLabel(pMapDisplayInfo.NodeField, nFlowUnit, nPressureUnit, regInfo.WaterUnitInfos);

                                            // The heat map flag is true only for the Junction
                                            // layer and only when DisplayHeatMap is set. Tanks and
                                            // reservoirs always get a plain ramp.
                                            await MappingTool.ApplyColorCodes(sLayer, pMapDisplayInfo.NodeField, pMapDisplayInfo.ShowNodeLabel, 
                                                sUnit, pMapDisplayInfo.DisplayHeatMap && i == WaterAssetType.Junction, pDefaultNodeSymRef);
                                        }
                                        else
                                        {
                                            // As on the link side, ApplySymbology is not awaited.
                                            // SetTimeDefinition below may therefore run before the
                                            // saved style has been applied.
                                            MappingTool.ApplySymbology(sLayer, (int)i, SymbologyType.Node,
                                                pMapDisplayInfo.NodeSymbology, pMapDisplayInfo.ShowNodeLabel);
                                        }
                                    }
                                    else
                                    {
                                        // With bCreateRender false, no default symbol is built and
                                        // no unit is looked up. Only the range of NodeField is
                                        // widened.
                                        await MappingTool.EnlargeRenderRange(sLayer, pMapDisplayInfo.NodeField);
                                    }
                                }
                            }

                            // Time settings are applied to each rendered layer after its renderer
                            // is set.
                            if (bCreateRender) LayerWrapper.SetTimeDefinition(true, sLayer, bShowTime);
                        }

                        // The flow-direction layer is built only after the output features exist,
                        // because it reads the Pipe output feature class.
                        if (bCreateRender) ShowFlowDirectionLayer(true, sPath, pMap, pMapDisplayInfo);
                    }
                }
                else
                {
                    // Sewer writes pass the subcatchment decimals but no trace or MSX names, so
                    // those parameters keep their empty defaults.
                    if (await CreateDigitalTwinOutputFeatures(pMapDisplayInfo, sPath, pMap, nTimeStep, 
                        pMapDisplayInfo.NodeDecimalPlaces, pMapDisplayInfo.LinkDecimalPlaces, 
                        pMapDisplayInfo.SubcatchDecimalPlaces, bForceAddField))
                    {
                        // This relies on the sewer enum order Junction..Subcatchment. Subcatchment
                        // is the last value and is handled on its own, and values from Pump up to
                        // it are links.
                        for (SewerAssetType i = SewerAssetType.Junction; i <= SewerAssetType.Subcatchment; i++)
                        {
                            // As in the water loop, this name must match the one the writer used
                            // for the same asset type.
                            string sLayer = regInfo.LayerMappingInfo((int)i).LayerName + " Output";

                            string sUnit = "";
                            // Subcatchment is tested first. Because it is the last enum value, it
                            // would otherwise also satisfy "i >= Pump" and be treated as a link.
                            if (i == SewerAssetType.Subcatchment)
                            {
                                if (bCreateRender)
                                {
                                    if (string.IsNullOrEmpty(pMapDisplayInfo.SubcatchSymbology))
                                    {
                                        // The subcatchment unit comes from the SWMM flow unit and
                                        // the subcatchment field, with the registration's SWMM
                                        // unit infos.
                                        if (pMapDisplayInfo.ShowSubcatchUnit)
                                            sUnit = SWMMModelInfo.GetUnitLabel(nSWMMFlowUnit, pMapDisplayInfo.SubcatchField, null, "", regInfo.SWMMUnitInfos);

                                        // The subcatchment call passes no heat map flag and no
                                        // default symbol, unlike the node and link calls.
                                        await MappingTool.ApplyColorCodes(sLayer, pMapDisplayInfo.SubcatchField,
                                            pMapDisplayInfo.ShowSubcatchLabel, sUnit);
                                    }
                                    else
                                    {
                                        MappingTool.ApplySymbology(sLayer, (int)i, SymbologyType.Subcatchment,
                                            pMapDisplayInfo.SubcatchSymbology, pMapDisplayInfo.ShowSubcatchLabel);
                                    }
                                }
                                else
                                {
                                    await MappingTool.EnlargeRenderRange(sLayer, pMapDisplayInfo.SubcatchField);
                                }
                            }
                            else if (i >= SewerAssetType.Pump)
                            {
                                // ShapeType is the categorical sewer link field. It gets its own
                                // renderer, as Status and Type do for water, and it is not
                                // refreshed when bCreateRender is false.
                                if (pMapDisplayInfo.LinkField == "ShapeType")
                                {
                                    if (bCreateRender)
                                    {
                                        await MappingTool.ColorCodePipeShapeType(sLayer, pMapDisplayInfo.LinkField,
                                            pMapDisplayInfo.ShowLinkLabel, sUnit);
                                    }
                                }
                                else
                                {
                                    if (bCreateRender)
                                    {
                                        if (string.IsNullOrEmpty(pMapDisplayInfo.LinkSymbology))
                                        {
                                            if (pMapDisplayInfo.ShowLinkUnit)
                                                sUnit = SWMMModelInfo.GetUnitLabel(nSWMMFlowUnit, pMapDisplayInfo.LinkField, null, "", regInfo.SWMMUnitInfos);

                                            // pSymRef stays null for every link except a conduit
                                            // drawn with flow direction.
                                            CIMSymbolReference pSymRef = null;
                                            // Conduits shown with flow direction get a default
                                            // symbol sized by FlowArrowSize, so the colour ramp is
                                            // drawn with that symbol.
                                            if (i == SewerAssetType.Conduit && pMapDisplayInfo.ShowFlowDirection)
                                            {
                                                await QueuedTask.Run(() =>
                                                {
                                                    pSymRef = MappingTool.GetDefaultSymbolRef(isWater: false, (int)SewerAssetType.Conduit, 
                                                        null, bSelected: false, symSize: pMapDisplayInfo.FlowArrowSize, isNode: false);
                                                });
                                            }

                                            await MappingTool.ApplyColorCodes(sLayer, pMapDisplayInfo.LinkField,
                                                pMapDisplayInfo.ShowLinkLabel, sUnit, false, pSymRef);
                                        }
                                        else
                                        {
                                            MappingTool.ApplySymbology(sLayer, (int)i, SymbologyType.Link,
                                                pMapDisplayInfo.LinkSymbology, pMapDisplayInfo.ShowLinkLabel);
                                        }
                                    }
                                    else
                                    {
                                        await MappingTool.EnlargeRenderRange(sLayer, pMapDisplayInfo.LinkField);
                                    }
                                }
                            }
                            else
                            {
                                // Every sewer type left here comes before Pump in the enum and is
                                // treated as a node.
                                if (bCreateRender)
                                {
                                    if (string.IsNullOrEmpty(pMapDisplayInfo.NodeSymbology))
                                    {
                                        CIMSymbolReference pDefaultNodeSymRef = null;
                                        await QueuedTask.Run(() =>
                                        {
                                            // regInfo.IsWater() is false in this branch, so the
                                            // sewer default node symbol for type i is requested.
                                            pDefaultNodeSymRef = MappingTool.GetDefaultSymbolRef(regInfo.IsWater(), (int)i,
                                                null, bSelected: false, symSize: 0, isNode: true);
                                        });

                                        // The node unit call passes an extra trailing true that
                                        // the link and subcatchment calls leave out.
                                        if (pMapDisplayInfo.ShowNodeUnit)
                                            sUnit = SWMMModelInfo.GetUnitLabel(nSWMMFlowUnit, pMapDisplayInfo.NodeField, null, "", regInfo.SWMMUnitInfos, true);

                                        // As for water, the heat map applies only to the Junction
                                        // layer, and only when DisplayHeatMap is set.
                                        await MappingTool.ApplyColorCodes(sLayer, pMapDisplayInfo.NodeField, pMapDisplayInfo.ShowNodeLabel, 
                                            sUnit, pMapDisplayInfo.DisplayHeatMap && i == SewerAssetType.Junction, pDefaultNodeSymRef);
                                    }
                                    else
                                    {
                                        MappingTool.ApplySymbology(sLayer, (int)i, SymbologyType.Node,
                                            pMapDisplayInfo.NodeSymbology, pMapDisplayInfo.ShowNodeLabel);
                                    }
                                }
                                else
                                {
                                    await MappingTool.EnlargeRenderRange(sLayer, pMapDisplayInfo.NodeField);
                                }
                            }

                            // The first argument is false for sewer layers, where the water loop
                            // passes true. bShowTime is false when only the current step was
                            // written.
                            if (bCreateRender) LayerWrapper.SetTimeDefinition(false, sLayer, bShowTime);
                        }
                    }
                }

                // After all steps have been written, the shared output is left at the last
                // refreshed step. This restores the active step, with -1 clamped to 0, so other
                // views show the current step again.
                if (!pMapDisplayInfo.ShowCurrentTimeStepOnly)
                {
                    int nActiveTime = ModelWrapper.GetActiveTimeStep();
                    if (nActiveTime < 0) nActiveTime = 0;
                    AssetModule.RefreshTimeStepOutput(nActiveTime);
                }

                // A display with no name gets no closing message. A named one reports that the map
                // was created once every step above has finished.
                if (!string.IsNullOrEmpty(pMapDisplayInfo.Name))
                    ServiceModule.ShowMsg("Map '" + pMapDisplayInfo.Name + "' has been created.", MessageCategory.Error, null);
            }
            catch (Exception ex)
            {
                // Only the message text is shown and the exception is not rethrown. Steps already
                // done, such as written rows or created layers, stay in place.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error, null);
            }
        }
        /// <summary>
        /// Returns the unit text for a result field, or "" when the field is not recognised.
        /// Quality and MSX fields are matched by substring, and all other fields by exact name.
        /// </summary>
        public static string GetUnitLabel(string sField, FlowUnit nFlowUnit, PressureUnit nPressureUnit,
            UnitInfo[] pUnitInfos = null)
        {
            // Unknown fields fall through every branch and return this empty string. sField must
            // not be null, because IndexOf is called on it before anything else.
            string sUnit = "";
            // "Quality(" fields are shown in percent.
            if (sField.IndexOf("Quality(") >= 0)
            {
                sUnit = "%";
            }
            else if (sField.IndexOf("MSX (") >= 0)
            {
                // GetMSXField pulls the MSX name out of the display field, and GetMSXUnit returns
                // the unit text for that name. No flow or pressure unit is used for MSX.
                string sMSXField = MappingTool.GetMSXField(sField);
                sUnit = MappingTool.GetMSXUnit(sMSXField);
            }
            else
            {
                // Matching is exact and case-sensitive, so "demand" or "Base demand" return "".
                // Both "Base Demand" and "BaseDemand" are listed below for that reason.
                switch (sField)
                {
                    case "Demand":
                    case "MinDemand":
                    case "MaxDemand":
                    case "AvgDemand":
                        // The flow unit is shown in lower case. For example, FlowUnit.GPM gives
                        // "gpm" unless pUnitInfos overrides it.
                        sUnit = nFlowUnit.ToString().ToLower();
                        // When unit infos are given, entry [0] holds the demand unit and entry [1]
                        // the flow unit. The array must therefore have at least two entries.
                        if (pUnitInfos != null)
                            sUnit = pUnitInfos[0].Unit;
                        break;
                    case "Flow":
                    case "MinFlow":
                    case "MaxFlow":
                    case "AvgFlow":
                        sUnit = nFlowUnit.ToString().ToLower();
                        if (pUnitInfos != null)
                            sUnit = pUnitInfos[1].Unit;
                        break;
                    // These flow-like fields always use the model flow unit and ignore pUnitInfos.
                    case "Base Demand":
                    case "BaseDemand":
                    case "ImpactedDemand":
                    case "FireflowDmd":
                    case "AvailableFireflow":
                    case "MaxFFlow":
                    case "SurgeMaxFlow":
                    case "SurgeMinFlow":
                    case "SurgeAvgFlow":
                        sUnit = nFlowUnit.ToString().ToLower();
                        break;
                    // Length and Elevation share the head units, so all of these follow the flow
                    // unit's system rather than a separate length setting.
                    case "Head":
                    case "Length":
                    case "Elevation":
                    case "MinHead":
                    case "MaxHead":
                    case "AvgHead":
                    case "SurgeMaxHead":
                    case "SurgeMinHead":
                    case "SurgeAvgHead":
                    case "Headloss":
                    case "MinUnitHeadloss":
                    case "MaxUnitHeadloss":
                    case "AvgUnitHeadloss":
                    case "UnitHeadloss":
                        // Flow-unit enum values below LPS get US customary units, and the rest get
                        // metric. For example, GPM gives "ft" and LPS gives "m". This depends on
                        // the order of the FlowUnit enum.
                        sUnit = nFlowUnit < FlowUnit.LPS ? "ft" : "m";
                        break;
                    // The pressure unit ignores the flow unit entirely. For example, a GPM model
                    // can still show "kPa" if its pressure unit says so.
                    case "Pressure":
                    case "FireResPressure":
                    case "MinPressure":
                    case "MaxPressure":
                    case "AvgPressure":
                    case "PressureDelta":
                    case "SurgeMaxPressure":
                    case "SurgeMinPressure":
                    case "SurgeAvgPressure":
                        // The pressure unit is taken from the enum name as written, with no
                        // lower-casing.
                        sUnit = nPressureUnit.ToString();
                        break;
                    // Velocity follows the same split as head. For example, GPM gives "ft/s" and
                    // LPS gives "m/s".
                    case "Velocity":
                    case "MinVelocity":
                    case "MaxVelocity":
                    case "AvgVelocity":
                    case "SurgeMaxVelocity":
                    case "SurgeMinVelocity":
                    case "SurgeAvgVelocity":
                        sUnit = nFlowUnit < FlowUnit.LPS ? "ft/s" : "m/s";
                        break;
                    case "Diameter":
                        // Diameter uses the same split. For example, GPM gives "in" and LPS gives
                        // "mm".
                        sUnit = nFlowUnit < FlowUnit.LPS ? "in" : "mm";
                        break;
                }
            }

            return sUnit;
        }
        /// <summary>
        /// Shows or hides the "Flow Direction" layer. This layer is a second view of the Pipe
        /// output feature class, drawn with forward and backward arrows based on the FlowDirection
        /// field.
        /// </summary>
        public static async void ShowFlowDirectionLayer(bool bIsWater, string sPath, Map pMap, MapDisplayInfo pMapDisplayInfo)
        {
            // The whole body runs on the QueuedTask thread because layer lookup, creation and
            // renderer changes all happen inside it. The method is async void, so
            // CreateDigitalTwinMapDisplay does not wait for it, and its exceptions do not reach
            // that method's try block.
            await QueuedTask.Run(async () =>
            {
                AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

                string sLayer = "Flow Direction";
                // The search is recursive, so the layer is found even inside the Twin Display
                // group. Only the first match is used.
                FeatureLayer layer = pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                // When flow direction is switched off, the existing layer is only hidden, not
                // removed, so it can be shown again later without being rebuilt.
                if (!pMapDisplayInfo.ShowFlowDirection)
                {
                    if (layer != null) layer.SetVisibility(false);
                    return;
                }
                else
                {
                    // An existing layer is shown again and still gets its renderer rebuilt below,
                    // so a changed FlowArrowSize takes effect without recreating the layer.
                    if (layer != null) layer.SetVisibility(true);
                }

                if (layer == null)
                {
                    // The new layer goes into the Twin Display group when that group exists,
                    // beside the output layers written by CreateDigitalTwinOutputFeatures.
                    GroupLayer grouplayer = pMap.FindLayers("Twin Display", true).OfType<GroupLayer>().FirstOrDefault();
                    // The layer always points at the water Pipe_Output class, whatever the
                    // bIsWater value is. It goes at index 0 of the group layer, or of the map if
                    // there is no group layer.
                    layer = LayerFactory.Instance.CreateLayer(new Uri(sPath + "\\WaterNetwork\\Pipe_Output"), (ILayerContainerEdit)grouplayer ?? pMap, 0) as FeatureLayer;
                    // The rename lets the FindLayers call above find this layer on the next run.
                    // Otherwise each run would add another copy.
                    layer.SetName(sLayer);
                    // Time is enabled for all steps unless only the current step is shown, which
                    // matches bShowTime in CreateDigitalTwinMapDisplay.
                    LayerWrapper.SetTimeDefinition(bIsWater, sLayer, !pMapDisplayInfo.ShowCurrentTimeStepOnly);
                }

                //Set the FlowDirection layer renderer by unique value using FlowDirection field, "1" forward and "-1" backward
                if (layer == null) return;
                // FlowDirection holds 1, 0 or -1 when written. Only 1 and -1 get classes here.
                List<CIMUniqueValue> listUniqueValuesCat1 = new List<CIMUniqueValue>() {
                                        new CIMUniqueValue() { FieldValues = new string[] { "1" } } };

                // The forward class matches the FlowDirection value "1". Values are listed as
                // strings, as CIM unique value classes require.
                CIMSymbolReference forwardSymbol = new CIMSymbolReference();
                // Both arrow symbols use FlowArrowSize, so forward and backward arrows are drawn
                // at the same size.
                forwardSymbol.Symbol = MappingTool.GetFlowDirectionSymbol(true, pMapDisplayInfo.FlowArrowSize);

                CIMUniqueValueClass uniqueValueClassCat1 = new CIMUniqueValueClass() {
                    Editable = true,
                    Label = "Forward",
                    Patch = PatchShape.Default,
                    Symbol = forwardSymbol,
                    Visible = true,
                    Values = listUniqueValuesCat1.ToArray() };

                // The backward class matches "-1". A pipe with negative flow in the results was
                // written with this value and a positive Flow.
                List<CIMUniqueValue> listUniqueValuesCat2 = new List<CIMUniqueValue>() {
                                        new CIMUniqueValue() { FieldValues = new string[] { "-1" } }};

                CIMSymbolReference backwardSymbol = new CIMSymbolReference();
                backwardSymbol.Symbol = MappingTool.GetFlowDirectionSymbol(false, pMapDisplayInfo.FlowArrowSize);

                CIMUniqueValueClass uniqueValueClassCat2 = new CIMUniqueValueClass() {
                    Editable = true,
                    Label = "Backward",
                    Patch = PatchShape.Default,
                    Symbol = backwardSymbol,
                    Visible = true,
                    Values = listUniqueValuesCat2.ToArray()};

                // The class order sets the legend order, so Forward is listed before Backward.
                List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass>() {uniqueValueClassCat1, uniqueValueClassCat2};
                // Both classes sit in one group because a single field, FlowDirection, drives
                // them.
                CIMUniqueValueGroup uvg = new CIMUniqueValueGroup() { Classes = listUniqueValueClasses.ToArray() };

                List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup>() { uvg };

                // With UseDefaultSymbol false, pipes with FlowDirection 0 (no flow) match no class
                // and are not drawn.
                CIMUniqueValueRenderer uvr = new CIMUniqueValueRenderer()
                {
                    UseDefaultSymbol = false,
                    DefaultLabel = "Flow Direction",
                    Groups = listUniqueValueGroups.ToArray(),
                    Fields = new string[] { "FlowDirection" }
                };

                // SetRenderer replaces whatever renderer the layer had before, including one from
                // an earlier run with a different arrow size.
                layer.SetRenderer(uvr);
                // The time setting is applied again after the renderer changes, for a layer that
                // was found rather than newly created.
                LayerWrapper.SetTimeDefinition(bIsWater, sLayer, !pMapDisplayInfo.ShowCurrentTimeStepOnly);
            });
        }
        /// <summary>
        /// Clears each output feature class and refills it from the current model and results. This
        /// covers one row per asset for a single time step (nTimeStep &gt;= 0), or one row per
        /// asset per step when nTimeStep is -1. It returns false only for a missing map or an
        /// invalid saved selection, and true in every other case.
        /// </summary>
        public static async Task<bool> CreateDigitalTwinOutputFeatures(MapDisplayInfo pMapDisplayInfo, string sPath,
            Map pMap, int nTimeStep = -1, int nNodeDecimal = 1, int nLinkDecimal = 1, int nSubcatchDecimal = 1, 
            bool bForceAddField = false, string sNodeTrace = "", string sLinkTrace = "", string sNodeMSX = "", string sLinkMSX = "")
        {
            // Without a map no layer can be found or created, so false is returned before any data
            // is touched.
            if (pMap == null) return false;

            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            SelectionInfo pSelInfo = null;
            // A named saved selection that cannot be loaded stops the whole write, rather than
            // writing every asset.
            if (!string.IsNullOrEmpty(pMapDisplayInfo.SavedSelection))
            {
                // The saved selection holds asset IDs per asset type. It is loaded once here and
                // queried per type in the loops below.
                pSelInfo = AssetService.GetInstance().GetSelectionInfo(pMapDisplayInfo.SavedSelection);
                if (pSelInfo == null)
                {
                    ServiceModule.ShowMsg("Saved selection " + pMapDisplayInfo.SavedSelection + " is invalid.", MessageCategory.Error, null);
                    return false;
                }
            }

            if (regInfo.IsWater())
            {
                // The water model is read with no null check here. CreateDigitalTwinMapDisplay
                // checks it before calling, but other callers must do the same.
                WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;

                // The hydraulic step in seconds is used to turn a step index into a timestamp.
                int nHydTimeStep = pWaterModel.OptionTime.GetHydraulicTimeStep();
                int nTotalStep = ModelWrapper.GetTimeStepCount();
                // bApplySelection says whether any asset is selected on the map. When it is true,
                // each type's list is narrowed to its selected IDs in the switch below.
                bool bApplySelection = await AssetModule.HasSelectionAsync(AssetIDType.All);

                // Names containing " - " are summary statistics (Min, Max or Avg) with no value
                // per time step. The per-step MSX key is cleared for them, so the all-steps loops
                // do not write MSX.
                string sMSXNodeTempoFldKey = sNodeMSX;
                if (!string.IsNullOrEmpty(sMSXNodeTempoFldKey) && sMSXNodeTempoFldKey.IndexOf(" - ") >= 0) sMSXNodeTempoFldKey = "";
                string sMSXLinkTempoFldKey = sLinkMSX;
                if (!string.IsNullOrEmpty(sMSXLinkTempoFldKey) && sMSXLinkTempoFldKey.IndexOf(" - ") >= 0) sMSXLinkTempoFldKey = "";

                // The lambda is async because field lookups, field adds and selection filters are
                // awaited inside it. All feature-class edits happen on the QueuedTask thread.
                await QueuedTask.Run(async () =>
                {
                    // nFldIndex is shared across all types and is only tested right after each
                    // lookup, so a stale value from an earlier type is never read.
                    int nFldIndex = -1;
                    // In all-steps mode, nLocalMSXFldIndex is reset for every asset. It holds the
                    // MSX column index, or -1 when per-step MSX is not written.
                    int nLocalMSXFldIndex = -1;

                    // All output layers are created inside the "Twin Display" group layer. The
                    // group layer is created at the top of the map if it is missing, or made
                    // visible again if it already exists.
                    var grouplayer = pMap.FindLayers("Twin Display", true).OfType<GroupLayer>().FirstOrDefault();
                    if (grouplayer == null)
                    {
                        GroupLayerCreationParams groupCreateParams = new GroupLayerCreationParams();
                        groupCreateParams.Name = "Twin Display";
                        grouplayer = LayerFactory.Instance.CreateLayer<GroupLayer>(groupCreateParams, pMap);
                        // Moving the new group to index 0 puts it at the top of the map's
                        // contents, above the network layers.
                        pMap.MoveLayer(grouplayer, 0);
                    }
                    else
                    {
                        // A group hidden by an earlier run is shown again, since every output
                        // layer is drawn inside it.
                        grouplayer.SetVisibility(true);
                    }

                    // The node lookup is built once and shared by all link geometry below.
                    Dictionary<string, Node> pNodeDict = pWaterModel.GetNodeDictionary(false);

                    // Types are processed in reverse (Pipe down to Junction). Each new layer is
                    // inserted at index 0, so Junction output ends up on top and Pipe output at
                    // the bottom.
                    for (WaterAssetType i = WaterAssetType.Pipe; i >= WaterAssetType.Junction; i--)
                    {
                        // For example, a type whose registered layer is named "Pipes" gives the
                        // layer name "Pipes Output".
                        string sLayer = regInfo.LayerMappingInfo((int)i).LayerName + " Output";
                        FeatureLayer layer = pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();

                        // A node layer with neither a field nor a symbology to show is hidden and
                        // skipped. The data in it is left as it was.
                        if ((i == WaterAssetType.Junction || i == WaterAssetType.Tank) || i == WaterAssetType.Reservoir)
                        {
                            // Tank and Reservoir share the Junction rule because all three are
                            // driven by the node field and the node symbology.
                            if (string.IsNullOrEmpty(pMapDisplayInfo.NodeField) && string.IsNullOrEmpty(pMapDisplayInfo.NodeSymbology))
                            {
                                if (layer != null) layer.SetVisibility(false);
                                continue;
                            }
                        }
                        else if (i == WaterAssetType.Pipe)
                        {
                            // The pipe layer is still needed when only flow direction is on,
                            // because the Flow Direction layer reads its feature class.
                            if (string.IsNullOrEmpty(pMapDisplayInfo.LinkField) && string.IsNullOrEmpty(pMapDisplayInfo.LinkSymbology) && !pMapDisplayInfo.ShowFlowDirection)
                            {
                                if (layer != null) layer.SetVisibility(false);
                                continue;
                            }
                        }
                        else
                        {
                            // Pumps and valves fall here and depend only on the link settings.
                            // Flow direction does not keep them.
                            if (string.IsNullOrEmpty(pMapDisplayInfo.LinkField) && string.IsNullOrEmpty(pMapDisplayInfo.LinkSymbology))
                            {
                                if (layer != null) layer.SetVisibility(false);
                                continue;
                            }
                        }
                        // A type with no assets in the model has its output layer removed, not
                        // just hidden.
                        if (!pWaterModel.HasAssets(i)) // Output layers ordered from top to bottom
                        {
                            if (layer != null) pMap.RemoveLayer(layer);
                            continue;
                        }

                        HashSet<string> pAssetIDSet = null;
                        if (pSelInfo != null)
                        {
                            // GetAssetIDs is asked per type, so a saved selection that holds only
                            // pipes removes every other type's layer.
                            pAssetIDSet = pSelInfo.GetAssetIDs((int)i);
                            // When a saved selection is active, a type with no selected IDs has
                            // its layer removed.
                            if (pAssetIDSet == null || pAssetIDSet.Count < 1)
                            {
                                if (layer != null) pMap.RemoveLayer(layer);
                                continue;
                            }
                        }

                        // Only a missing layer is created. An existing one is reused with its
                        // current renderer, so a refresh does not reset the user's styling.
                        if (layer == null)
                        {
                            // The feature class path comes from the enum name. For example,
                            // WaterAssetType.Pipe gives "...\WaterNetwork\Pipe_Output".
                            layer = LayerFactory.Instance.CreateLayer(new Uri(sPath + "\\WaterNetwork\\" + i.ToString() + "_Output"), 
                                (ILayerContainerEdit)grouplayer ?? pMap, 0) as FeatureLayer;
                            // The rename gives the layer its " Output" name, which FindLayers and
                            // the renderer calls use to reach it later.
                            layer.SetName(sLayer);
                        }
                        // CreateLayer's result is cast with as, so a layer of another kind gives
                        // null here. In that case only this type is skipped.
                        if (layer == null)
                        {
                            ServiceModule.ShowMsg("Could not find Layer '" + sLayer + "'.", MessageCategory.Error, null);
                            continue;
                        }

                        // When a saved symbology is used, no display field is needed, so the field
                        // check below is skipped.
                        bool bApplySimbology = regInfo.IsNode((int)i) ? !string.IsNullOrEmpty(pMapDisplayInfo.NodeSymbology) : !string.IsNullOrEmpty(pMapDisplayInfo.LinkSymbology);
                        if (!bApplySimbology)
                        {
                            // Nodes use NodeField and links use LinkField. The Pipe layer kept for
                            // flow direction alone can still reach here with an empty LinkField.
                            string sDisplayField = regInfo.IsNode((int)i) ? pMapDisplayInfo.NodeField : pMapDisplayInfo.LinkField;
                            // Quality display names are mapped to the real column name before the
                            // lookup.
                            sDisplayField = MappingTool.GetQualityField(sDisplayField);

                            // FindFieldAsync returns a negative index when the layer's class lacks
                            // the field, which happens for fields added after the geodatabase was
                            // made.
                            nFldIndex = await LayerWrapper.FindFieldAsync(layer, sDisplayField);
                            if (nFldIndex < 0)
                            {
                                // A missing display field can be added only to Junction and Pipe,
                                // and only when bForceAddField is set. For other types, a missing
                                // field removes the layer.
                                if (bForceAddField && (i == WaterAssetType.Junction || i == WaterAssetType.Pipe))
                                {
                                    // If the field cannot be added, the layer is removed and the
                                    // type is skipped, as if the field had never been allowed.
                                    if (!await LayerWrapper.AddValueField(layer, sDisplayField, FieldType.Double, 60))
                                    {
                                        pMap.RemoveLayer(layer);
                                        continue;
                                    }
                                }
                                else
                                {
                                    pMap.RemoveLayer(layer);
                                    continue;
                                }
                            }
                        }

                        // The feature class is taken from the layer, so rows go to whatever class
                        // the layer points at, not to a path built here.
                        FeatureClass pFeatureClass = layer.GetFeatureClass();
                        // Every existing row is deleted before the insert, so running again
                        // replaces the data instead of adding to it.
                        pFeatureClass.DeleteRows(new QueryFilter()); //Clear data

                        // One row buffer is reused for every insert. Any column not assigned for a
                        // row keeps the value it had for the previous row.
                        using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                        using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                        {
                            switch (i)
                            {
                                case WaterAssetType.Junction:
                                    // Only the local variable is reassigned. The Join below builds
                                    // a new list, so the model's own Junctions list is left
                                    // unchanged.
                                    List<Junction> pJunctionList = pWaterModel.Junctions;
                                    // A null or empty junction list writes no rows. The class has
                                    // already been cleared above, so the layer ends up empty.
                                    bool bHasJunctions = pJunctionList != null && pJunctionList.Count > 0;
                                    if (bApplySelection && bHasJunctions)
                                    {
                                        // An active map selection further narrows the list. An
                                        // empty selection filter for this type writes no rows at
                                        // all.
                                        List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)i);
                                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                        {
                                            // The Join keeps the model's order and yields one
                                            // entry for each matching filter ID. A duplicate ID in
                                            // the filter therefore writes the asset twice.
                                            pJunctionList = pJunctionList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                            // An empty Join result means none of the selected IDs
                                            // are junctions, so no junction rows are written.
                                            bHasJunctions = pJunctionList.Count > 0;
                                        }
                                        else
                                        {
                                            bHasJunctions = false;
                                        }
                                    }
                                    if (bHasJunctions)
                                    {
                                        // Rows are written in list order. With a map selection
                                        // this is the model order of the matching junctions.
                                        foreach (Junction item in pJunctionList)
                                        {
                                            // Inactive assets are never written.
                                            if (!item.Active) continue;

                                            // The saved selection is applied on top of the map
                                            // selection. An asset must pass both to be written.
                                            if (pAssetIDSet != null && !pAssetIDSet.Contains(item.AssetId)) continue;
                                            // AssetID links each output row back to its model
                                            // asset. In all-steps mode it repeats on every row of
                                            // that asset.
                                            rowBuffer["AssetID"] = item.AssetId;
                                            // Elevation and base demand are rounded to the node
                                            // decimals. For example, 123.456 with 1 decimal
                                            // becomes 123.5.
                                            rowBuffer["Elevation"] = Math.Round(item.Elevation, nNodeDecimal);
                                            rowBuffer["BaseDemand"] = Math.Round(item.BaseDemand, nNodeDecimal);
                                            // InitQuality and FireSaftyRating are copied without
                                            // rounding.
                                            rowBuffer["InitQuality"] = item.InitQuality;
                                            rowBuffer["FireSaftyRating"] = item.FireSaftyRating;
                                            // Optional columns are written only if the output
                                            // class has them, so older geodatabases without these
                                            // fields still work.
                                            if (rowBuffer.FindField("FireflowDmd") >= 0) rowBuffer["FireflowDmd"] = Math.Round(item.FireflowDemand, nNodeDecimal);
                                            if (rowBuffer.FindField("AvailableFireflow") >= 0) rowBuffer["AvailableFireflow"] = Math.Round(item.FireAvailableFlow, nNodeDecimal);
                                            if (rowBuffer.FindField("FireResPressure") >= 0) rowBuffer["FireResPressure"] = Math.Round(item.ResPress, nNodeDecimal);
                                            // A missing MFFlow becomes 0 before rounding. The
                                            // float is widened to double by Math.Round, so 12.345f
                                            // with 1 decimal gives about 12.3.
                                            if (rowBuffer.FindField("MaxFFlow") >= 0) rowBuffer["MaxFFlow"] = Math.Round(item.MFFlow.HasValue ? (float)item.MFFlow.Value : 0f, nNodeDecimal);
                                            if (rowBuffer.FindField("FFZone") >= 0) rowBuffer["FFZone"] = item.FFZone;
                                            // A missing pressure change on isolation is written as
                                            // 0, in the same way as MFFlow.
                                            if (rowBuffer.FindField("IsolationChange") >= 0) rowBuffer["IsolationChange"] = Math.Round(item.IsolatePressChange.HasValue ? (double)item.IsolatePressChange : 0d, nNodeDecimal);

                                            // GetSummaryValue indices for junctions are: 0/1
                                            // demand min/max, 2/3 head, 4/5 pressure, 6/7 quality,
                                            // and 8–11 the averages of demand, head, pressure and
                                            // quality.
                                            rowBuffer["MinDemand"] = Math.Round(item.GetSummaryValue(0), nNodeDecimal);
                                            rowBuffer["MaxDemand"] = Math.Round(item.GetSummaryValue(1), nNodeDecimal);
                                            if (rowBuffer.FindField("AvgDemand") >= 0) rowBuffer["AvgDemand"] = Math.Round(item.GetSummaryValue(8), nNodeDecimal);
                                            rowBuffer["MinHead"] = Math.Round(item.GetSummaryValue(2), nNodeDecimal);
                                            rowBuffer["MaxHead"] = Math.Round(item.GetSummaryValue(3), nNodeDecimal);
                                            if (rowBuffer.FindField("AvgHead") >= 0) rowBuffer["AvgHead"] = Math.Round(item.GetSummaryValue(9), nNodeDecimal);
                                            double rMaxPess = item.GetSummaryValue(5);
                                            double rMinPress = item.GetSummaryValue(4);
                                            // The pressure spread is max minus min. For example,
                                            // 62.0 − 48.5 = 13.5.
                                            double rPressDelta = rMaxPess - rMinPress;
                                            // The stored minimum and maximum are rounded on their
                                            // own, so PressureDelta may differ from MaxPressure
                                            // minus MinPressure in the last digit.
                                            rowBuffer["MinPressure"] = Math.Round(rMinPress, nNodeDecimal);
                                            rowBuffer["MaxPressure"] = Math.Round(rMaxPess, nNodeDecimal);
                                            if (rowBuffer.FindField("AvgPressure") >= 0) rowBuffer["AvgPressure"] = Math.Round(item.GetSummaryValue(10), nNodeDecimal);
                                            if (rowBuffer.FindField("PressureDelta") >= 0) rowBuffer["PressureDelta"] = Math.Round(rPressDelta, nNodeDecimal);
                                            rowBuffer["MinQuality"] = Math.Round(item.GetSummaryValue(6), nNodeDecimal);
                                            rowBuffer["MaxQuality"] = Math.Round(item.GetSummaryValue(7), nNodeDecimal);
                                            if (rowBuffer.FindField("AvgQuality") >= 0) rowBuffer["AvgQuality"] = Math.Round(item.GetSummaryValue(11), nNodeDecimal);

                                            // Surge values are rounded with StringHandling.Round,
                                            // not Math.Round.
                                            if (rowBuffer.FindField("SurgeMaxHead") >= 0) rowBuffer["SurgeMaxHead"] = StringHandling.Round(item.SMaxHead, nNodeDecimal);
                                            // Surge pressure is derived from the matching surge
                                            // head through the junction's GetPressure, so each
                                            // head column and pressure column pair comes from one
                                            // value.
                                            if (rowBuffer.FindField("SurgeMaxPressure") >= 0) rowBuffer["SurgeMaxPressure"] = StringHandling.Round(item.GetPressure(item.SMaxHead), nNodeDecimal);
                                            if (rowBuffer.FindField("SurgeMinHead") >= 0) rowBuffer["SurgeMinHead"] = StringHandling.Round(item.SMinHead, nNodeDecimal);
                                            if (rowBuffer.FindField("SurgeMinPressure") >= 0) rowBuffer["SurgeMinPressure"] = StringHandling.Round(item.GetPressure(item.SMinHead), nNodeDecimal);
                                            if (rowBuffer.FindField("SurgeAvgHead") >= 0) rowBuffer["SurgeAvgHead"] = StringHandling.Round(item.SAvgHead, nNodeDecimal);
                                            if (rowBuffer.FindField("SurgeAvgPressure") >= 0) rowBuffer["SurgeAvgPressure"] = StringHandling.Round(item.GetPressure(item.SAvgHead), nNodeDecimal);

                                            // Node shapes are points built straight from X and Y.
                                            // No projection is done here, so the coordinates are
                                            // stored as they are.
                                            rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(item.X, item.Y);

                                            if (item.Output != null && item.Output.Count > 0)
                                            {
                                                // nCount is used only by the all-steps loop below.
                                                // The single-step branch reads index 0 whatever the
                                                // count is.
                                                int nCount = item.Output.Count;
                                                // In single-step mode, Output holds only the
                                                // refreshed step, so index 0 is read. The timestamp
                                                // still uses the real step index.
                                                if (nTimeStep >= 0)
                                                {
                                                    // Timestamps are today's midnight plus the step
                                                    // offset. For example, a 3600 s step at index 5
                                                    // gives 05:00 today.
                                                    rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                                    // Demand, Head and Pressure come from the one
                                                    // refreshed step and are rounded to the node
                                                    // decimals.
                                                    rowBuffer["Demand"] = Math.Round(item.Output[0]["Demand"], nNodeDecimal);
                                                    rowBuffer["Head"] = Math.Round(item.Output[0]["Head"], nNodeDecimal);
                                                    rowBuffer["Pressure"] = Math.Round(item.Output[0]["Pressure"], nNodeDecimal);

                                                    // When a trace node is chosen, Quality takes the
                                                    // trace value instead of the plain quality. If this
                                                    // asset has no entry for the trace, Quality is not
                                                    // assigned for this row.
                                                    if (!string.IsNullOrEmpty(sNodeTrace))
                                                    {
                                                        if (item.TraceOutput != null && item.TraceOutput.ContainsKey(sNodeTrace))
                                                        {
                                                            rowBuffer["Quality"] = Math.Round(item.TraceOutput[sNodeTrace], nNodeDecimal);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        rowBuffer["Quality"] = Math.Round(item.Output[0]["Quality"], nNodeDecimal);
                                                    }

                                                    if (!string.IsNullOrEmpty(sNodeMSX))
                                                    {
                                                        // sKey starts as the full MSX name and is cut down
                                                        // only for summary names that contain " - ".
                                                        string sKey = sNodeMSX;

                                                        // A " - Min", " - Max" or " - Avg" suffix selects
                                                        // Item1, Item2 or Item3 of the summary stored under
                                                        // the name before " - ". For example, "Cl - Max"
                                                        // reads MsxSummary["Cl"].Item2.
                                                        if (sNodeMSX.IndexOf(" - ") >= 0)
                                                        {
                                                            sKey = StringHandling.GetFirstToken(sNodeMSX, " - ");
                                                            if (item.MsxSummary != null && item.MsxSummary.ContainsKey(sKey))
                                                            {
                                                                if (rowBuffer.FindField("MSX") >= 0)
                                                                {
                                                                    if (sNodeMSX.IndexOf(" - Min") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item1, nNodeDecimal);
                                                                    else if (sNodeMSX.IndexOf(" - Max") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item2, nNodeDecimal);
                                                                    else if (sNodeMSX.IndexOf(" - Avg") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item3, nNodeDecimal);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Without a summary suffix, the value comes from
                                                            // GetMSXResults for the current step, keyed by the
                                                            // full MSX name.
                                                            Dictionary<string, double> pMsxResults = item.GetMSXResults();
                                                            if (pMsxResults != null && pMsxResults.ContainsKey(sKey))
                                                            {
                                                                if (rowBuffer.FindField("MSX") >= 0) rowBuffer["MSX"] = Math.Round(pMsxResults[sKey], nNodeDecimal);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // With no MSX field chosen, the column is set to
                                                        // null, so no value carries over from an earlier
                                                        // row.
                                                        if (rowBuffer.FindField("MSX") >= 0) rowBuffer["MSX"] = null;
                                                    }

                                                    // Single-step mode inserts exactly one row per
                                                    // written junction.
                                                    insertCursor.Insert(rowBuffer);
                                                }
                                                else
                                                {
                                                    // The reset stops an earlier asset's MSX index from
                                                    // being used for this one.
                                                    nLocalMSXFldIndex = -1;
                                                    int nMsxCount = 0;
                                                    List<Dictionary<string, double>> pMsxResults = null;
                                                    if (!string.IsNullOrEmpty(sMSXNodeTempoFldKey))
                                                    {
                                                        // If the output class has no MSX column, the index
                                                        // stays negative and MSX is skipped for every step
                                                        // of this asset.
                                                        nLocalMSXFldIndex = rowBuffer.FindField("MSX");
                                                        // MsxResults holds one dictionary per step, and step
                                                        // k reads entry k under the per-step key.
                                                        pMsxResults = item.MsxResults;
                                                        if (pMsxResults != null) nMsxCount = pMsxResults.Count;
                                                    }

                                                    // All-steps mode writes one row per output step.
                                                    // Every row shares the same attributes and shape but
                                                    // has its own Time and results.
                                                    for (int k = 0; k < nCount; k++)
                                                    {
                                                        // Step k is stamped k hydraulic steps after today's
                                                        // midnight. For example, with 900 s steps, k = 4
                                                        // gives 01:00.
                                                        rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * k);
                                                        rowBuffer["Demand"] = Math.Round(item.Output[k]["Demand"], nNodeDecimal);
                                                        rowBuffer["Head"] = Math.Round(item.Output[k]["Head"], nNodeDecimal);
                                                        rowBuffer["Pressure"] = Math.Round(item.Output[k]["Pressure"], nNodeDecimal);
                                                        // In all-steps mode, Quality always comes from
                                                        // Output and never from the trace output, even when
                                                        // a trace node is chosen.
                                                        rowBuffer["Quality"] = Math.Round(item.Output[k]["Quality"], nNodeDecimal);
                                                        // MSX is written only for steps that have an MSX
                                                        // result. On steps without one, the MSX column keeps
                                                        // its last value.
                                                        if (nLocalMSXFldIndex >= 0 && nMsxCount > k)
                                                        {
                                                            rowBuffer["MSX"] = Math.Round(pMsxResults[k][sMSXNodeTempoFldKey], nNodeDecimal);
                                                        }
                                                        // Each insert copies the buffer as it stands, so the
                                                        // attributes set before the loop repeat on every
                                                        // step's row.
                                                        insertCursor.Insert(rowBuffer);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Assets with no results are still written once,
                                                // with no time and with zero results, so they stay
                                                // visible on the map.
                                                rowBuffer["Time"] = null;
                                                // Attributes set above, such as AssetID, the
                                                // summaries and the shape, are kept. Only the
                                                // time-varying result columns are reset to zero.
                                                rowBuffer["Demand"] = 0;
                                                rowBuffer["Head"] = 0;
                                                rowBuffer["Pressure"] = 0;
                                                rowBuffer["Quality"] = 0;
                                                insertCursor.Insert(rowBuffer);
                                            }
                                        }
                                    }
                                    break;
                                // Tanks write Flow instead of Demand. Otherwise they follow the
                                // same single-step and all-steps pattern as junctions.
                                case WaterAssetType.Tank:
                                    // Tanks go through the same selection narrowing as junctions,
                                    // using the Tank type's selection filter.
                                    List<Tank> pTankList = pWaterModel.Tanks;
                                    bool bHasTanks = pTankList != null && pTankList.Count > 0;
                                    if (bApplySelection && bHasTanks)
                                    {
                                        List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)i);
                                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                        {
                                            pTankList = pTankList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                            bHasTanks = pTankList.Count > 0;
                                        }
                                        else
                                        {
                                            bHasTanks = false;
                                        }
                                    }
                                    if (bHasTanks)
                                    {
                                        foreach (Tank item in pTankList)
                                        {
                                            if (!item.Active) continue;

                                            if (pAssetIDSet != null && !pAssetIDSet.Contains(item.AssetId)) continue;
                                            rowBuffer["AssetID"] = item.AssetId;
                                            rowBuffer["Elevation"] = Math.Round(item.Elevation, nNodeDecimal);
                                            // Tank diameter is rounded to the node decimals, like
                                            // elevation.
                                            rowBuffer["Diameter"] = Math.Round(item.Diameter, nNodeDecimal);
                                            // InitLevel is copied without rounding.
                                            rowBuffer["InitLevel"] = item.InitLevel;
                                            rowBuffer["InitQuality"] = item.InitQuality;

                                            if (rowBuffer.FindField("SurgeMaxHead") >= 0) rowBuffer["SurgeMaxHead"] = StringHandling.Round(item.SMaxHead, nNodeDecimal);
                                            if (rowBuffer.FindField("SurgeMaxPressure") >= 0) rowBuffer["SurgeMaxPressure"] = StringHandling.Round(item.GetPressure(item.SMaxHead), nNodeDecimal);
                                            if (rowBuffer.FindField("SurgeMinHead") >= 0) rowBuffer["SurgeMinHead"] = StringHandling.Round(item.SMinHead, nNodeDecimal);
                                            if (rowBuffer.FindField("SurgeMinPressure") >= 0) rowBuffer["SurgeMinPressure"] = StringHandling.Round(item.GetPressure(item.SMinHead), nNodeDecimal);
                                            if (rowBuffer.FindField("SurgeAvgHead") >= 0) rowBuffer["SurgeAvgHead"] = StringHandling.Round(item.SAvgHead, nNodeDecimal);
                                            if (rowBuffer.FindField("SurgeAvgPressure") >= 0) rowBuffer["SurgeAvgPressure"] = StringHandling.Round(item.GetPressure(item.SAvgHead), nNodeDecimal);

                                            // Tank shapes are points built from X and Y, as for
                                            // junctions.
                                            rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(item.X, item.Y);

                                            if (item.Output != null && item.Output.Count > 0)
                                            {
                                                int nCount = item.Output.Count;
                                                if (nTimeStep >= 0)
                                                {
                                                    rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                                    rowBuffer["Flow"] = Math.Round(item.Output[0]["Flow"], nNodeDecimal);
                                                    rowBuffer["Head"] = Math.Round(item.Output[0]["Head"], nNodeDecimal);
                                                    rowBuffer["Pressure"] = Math.Round(item.Output[0]["Pressure"], nNodeDecimal);

                                                    // Tank quality follows the same trace rule as
                                                    // junctions. A tank without an entry for the trace
                                                    // keeps the buffer's previous Quality.
                                                    if (!string.IsNullOrEmpty(sNodeTrace))
                                                    {
                                                        if (item.TraceOutput != null && item.TraceOutput.ContainsKey(sNodeTrace))
                                                        {
                                                            rowBuffer["Quality"] = Math.Round(item.TraceOutput[sNodeTrace], nNodeDecimal);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        rowBuffer["Quality"] = Math.Round(item.Output[0]["Quality"], nNodeDecimal);
                                                    }

                                                    // Tank MSX values use the same " - Min", " - Max"
                                                    // and " - Avg" suffix rules as junctions.
                                                    if (!string.IsNullOrEmpty(sNodeMSX))
                                                    {
                                                        string sKey = sNodeMSX;

                                                        if (sNodeMSX.IndexOf(" - ") >= 0)
                                                        {
                                                            sKey = StringHandling.GetFirstToken(sNodeMSX, " - ");
                                                            if (item.MsxSummary != null && item.MsxSummary.ContainsKey(sKey))
                                                            {
                                                                if (rowBuffer.FindField("MSX") >= 0)
                                                                {
                                                                    if (sNodeMSX.IndexOf(" - Min") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item1, nNodeDecimal);
                                                                    else if (sNodeMSX.IndexOf(" - Max") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item2, nNodeDecimal);
                                                                    else if (sNodeMSX.IndexOf(" - Avg") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item3, nNodeDecimal);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Dictionary<string, double> pMsxResults = item.GetMSXResults();
                                                            if (pMsxResults != null && pMsxResults.ContainsKey(sKey))
                                                            {
                                                                if (rowBuffer.FindField("MSX") >= 0) rowBuffer["MSX"] = Math.Round(pMsxResults[sKey], nNodeDecimal);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (rowBuffer.FindField("MSX") >= 0) rowBuffer["MSX"] = null;
                                                    }

                                                    insertCursor.Insert(rowBuffer);
                                                }
                                                else
                                                {
                                                    nLocalMSXFldIndex = -1;
                                                    int nMsxCount = 0;
                                                    List<Dictionary<string, double>> pMsxResults = null;
                                                    // The per-step MSX key is the node key, because
                                                    // tanks are nodes.
                                                    if (!string.IsNullOrEmpty(sMSXNodeTempoFldKey))
                                                    {
                                                        nLocalMSXFldIndex = rowBuffer.FindField("MSX");
                                                        pMsxResults = item.MsxResults;
                                                        if (pMsxResults != null) nMsxCount = pMsxResults.Count;
                                                    }

                                                    for (int k = 0; k < nCount; k++)
                                                    {
                                                        // Timestamps use the same midnight-plus-offset rule
                                                        // as junctions, so tank and junction rows for one
                                                        // step line up in time.
                                                        rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * k);
                                                        rowBuffer["Flow"] = Math.Round(item.Output[k]["Flow"], nNodeDecimal);
                                                        rowBuffer["Head"] = Math.Round(item.Output[k]["Head"], nNodeDecimal);
                                                        rowBuffer["Pressure"] = Math.Round(item.Output[k]["Pressure"], nNodeDecimal);
                                                        rowBuffer["Quality"] = Math.Round(item.Output[k]["Quality"], nNodeDecimal);
                                                        if (nLocalMSXFldIndex >= 0 && nMsxCount > k)
                                                        {
                                                            rowBuffer["MSX"] = Math.Round(pMsxResults[k][sMSXNodeTempoFldKey], nNodeDecimal);
                                                        }
                                                        insertCursor.Insert(rowBuffer);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Tanks without results are inserted with no time
                                                // and with zero results.
                                                rowBuffer["Time"] = null;
                                                rowBuffer["Flow"] = 0;
                                                rowBuffer["Head"] = 0;
                                                rowBuffer["Pressure"] = 0;
                                                rowBuffer["Quality"] = 0;
                                                insertCursor.Insert(rowBuffer);
                                            }
                                        }
                                    }
                                    break;
                                // Reservoirs follow the same pattern as tanks.
                                case WaterAssetType.Reservoir:
                                    // Reservoirs go through the same selection narrowing as tanks.
                                    List<Reservoir> pResList = pWaterModel.Reservoirs;
                                    bool bHasRes = pResList != null && pResList.Count > 0;
                                    if (bApplySelection && bHasRes)
                                    {
                                        List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)i);
                                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                        {
                                            pResList = pResList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                            bHasRes = pResList.Count > 0;
                                        }
                                        else
                                        {
                                            bHasRes = false;
                                        }
                                    }
                                    if (bHasRes)
                                    {
                                        foreach (Reservoir item in pResList)
                                        {
                                            if (!item.Active) continue;

                                            if (pAssetIDSet != null && !pAssetIDSet.Contains(item.AssetId)) continue;
                                            rowBuffer["AssetID"] = item.AssetId;
                                            rowBuffer["Elevation"] = Math.Round(item.Elevation, nNodeDecimal);
                                            // Reservoirs write no Diameter or InitLevel, only
                                            // elevation, initial quality and the surge values.
                                            rowBuffer["InitQuality"] = item.InitQuality;

                                            if (rowBuffer.FindField("SurgeMaxHead") >= 0) rowBuffer["SurgeMaxHead"] = StringHandling.Round(item.SMaxHead, nNodeDecimal);
                                            if (rowBuffer.FindField("SurgeMaxPressure") >= 0) rowBuffer["SurgeMaxPressure"] = StringHandling.Round(item.GetPressure(item.SMaxHead), nNodeDecimal);
                                            if (rowBuffer.FindField("SurgeMinHead") >= 0) rowBuffer["SurgeMinHead"] = StringHandling.Round(item.SMinHead, nNodeDecimal);
                                            if (rowBuffer.FindField("SurgeMinPressure") >= 0) rowBuffer["SurgeMinPressure"] = StringHandling.Round(item.GetPressure(item.SMinHead), nNodeDecimal);
                                            if (rowBuffer.FindField("SurgeAvgHead") >= 0) rowBuffer["SurgeAvgHead"] = StringHandling.Round(item.SAvgHead, nNodeDecimal);
                                            if (rowBuffer.FindField("SurgeAvgPressure") >= 0) rowBuffer["SurgeAvgPressure"] = StringHandling.Round(item.GetPressure(item.SAvgHead), nNodeDecimal);

                                            rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(item.X, item.Y);

                                            if (item.Output != null && item.Output.Count > 0)
                                            {
                                                int nCount = item.Output.Count;
                                                if (nTimeStep >= 0)
                                                {
                                                    rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                                    // A reservoir's Flow, Head and Pressure come from
                                                    // the same single-step index 0 as a tank's.
                                                    rowBuffer["Flow"] = Math.Round(item.Output[0]["Flow"], nNodeDecimal);
                                                    rowBuffer["Head"] = Math.Round(item.Output[0]["Head"], nNodeDecimal);
                                                    rowBuffer["Pressure"] = Math.Round(item.Output[0]["Pressure"], nNodeDecimal);

                                                    // Reservoir quality uses the node trace name, as
                                                    // junctions and tanks do.
                                                    if (!string.IsNullOrEmpty(sNodeTrace))
                                                    {
                                                        if (item.TraceOutput != null && item.TraceOutput.ContainsKey(sNodeTrace))
                                                        {
                                                            rowBuffer["Quality"] = Math.Round(item.TraceOutput[sNodeTrace], nNodeDecimal);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        rowBuffer["Quality"] = Math.Round(item.Output[0]["Quality"], nNodeDecimal);
                                                    }

                                                    if (!string.IsNullOrEmpty(sNodeMSX))
                                                    {
                                                        string sKey = sNodeMSX;

                                                        if (sNodeMSX.IndexOf(" - ") >= 0)
                                                        {
                                                            sKey = StringHandling.GetFirstToken(sNodeMSX, " - ");
                                                            if (item.MsxSummary != null && item.MsxSummary.ContainsKey(sKey))
                                                            {
                                                                if (rowBuffer.FindField("MSX") >= 0)
                                                                {
                                                                    if (sNodeMSX.IndexOf(" - Min") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item1, nNodeDecimal);
                                                                    else if (sNodeMSX.IndexOf(" - Max") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item2, nNodeDecimal);
                                                                    else if (sNodeMSX.IndexOf(" - Avg") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item3, nNodeDecimal);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Dictionary<string, double> pMsxResults = item.GetMSXResults();
                                                            if (pMsxResults != null && pMsxResults.ContainsKey(sKey))
                                                            {
                                                                if (rowBuffer.FindField("MSX") >= 0) rowBuffer["MSX"] = Math.Round(pMsxResults[sKey], nNodeDecimal);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (rowBuffer.FindField("MSX") >= 0) rowBuffer["MSX"] = null;
                                                    }

                                                    insertCursor.Insert(rowBuffer);
                                                }
                                                else
                                                {
                                                    nLocalMSXFldIndex = -1;
                                                    int nMsxCount = 0;
                                                    List<Dictionary<string, double>> pMsxResults = null;
                                                    // Summary MSX names were cleared earlier, so for
                                                    // them this test fails and no per-step MSX value is
                                                    // written.
                                                    if (!string.IsNullOrEmpty(sMSXNodeTempoFldKey))
                                                    {
                                                        nLocalMSXFldIndex = rowBuffer.FindField("MSX");
                                                        pMsxResults = item.MsxResults;
                                                        if (pMsxResults != null) nMsxCount = pMsxResults.Count;
                                                    }

                                                    for (int k = 0; k < nCount; k++)
                                                    {
                                                        // Reservoir rows get one timestamp per output step,
                                                        // in step order.
                                                        rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * k);
                                                        rowBuffer["Flow"] = Math.Round(item.Output[k]["Flow"], nNodeDecimal);
                                                        rowBuffer["Head"] = Math.Round(item.Output[k]["Head"], nNodeDecimal);
                                                        rowBuffer["Pressure"] = Math.Round(item.Output[k]["Pressure"], nNodeDecimal);
                                                        rowBuffer["Quality"] = Math.Round(item.Output[k]["Quality"], nNodeDecimal);
                                                        if (nLocalMSXFldIndex >= 0 && nMsxCount > k)
                                                        {
                                                            rowBuffer["MSX"] = Math.Round(pMsxResults[k][sMSXNodeTempoFldKey], nNodeDecimal);
                                                        }
                                                        insertCursor.Insert(rowBuffer);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                rowBuffer["Time"] = null;
                                                rowBuffer["Flow"] = 0;
                                                rowBuffer["Head"] = 0;
                                                rowBuffer["Pressure"] = 0;
                                                rowBuffer["Quality"] = 0;
                                                insertCursor.Insert(rowBuffer);
                                            }
                                        }
                                    }
                                    break;
                                // Pumps have no Pressure or Velocity. Their Status is copied
                                // straight from the results.
                                case WaterAssetType.Pump:
                                    // Pumps are links. Their selection filter, decimals, trace
                                    // name and MSX key all come from the link settings.
                                    List<Pump> pPumpList = pWaterModel.Pumps;
                                    bool bHasPumps = pPumpList != null && pPumpList.Count > 0;
                                    if (bApplySelection && bHasPumps)
                                    {
                                        List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)i);
                                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                        {
                                            pPumpList = pPumpList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                            bHasPumps = pPumpList.Count > 0;
                                        }
                                        else
                                        {
                                            bHasPumps = false;
                                        }
                                    }
                                    if (bHasPumps)
                                    {
                                        foreach (Pump item in pPumpList)
                                        {
                                            if (!item.Active) continue;

                                            if (pAssetIDSet != null && !pAssetIDSet.Contains(item.AssetId)) continue;
                                            rowBuffer["AssetID"] = item.AssetId;

                                            // MinorLoss is copied without rounding.
                                            rowBuffer["MinorLoss"] = item.MinorLoss;

                                            // Pump surge columns hold flows only and are rounded
                                            // to the link decimals. Pumps have no surge velocity
                                            // columns.
                                            if (rowBuffer.FindField("SurgeMaxFlow") >= 0) rowBuffer["SurgeMaxFlow"] = StringHandling.Round(item.SMaxFlow, nLinkDecimal);
                                            if (rowBuffer.FindField("SurgeMinFlow") >= 0) rowBuffer["SurgeMinFlow"] = StringHandling.Round(item.SMinFlow, nLinkDecimal);
                                            if (rowBuffer.FindField("SurgeAvgFlow") >= 0) rowBuffer["SurgeAvgFlow"] = StringHandling.Round(item.SAvgFlow, nLinkDecimal);

                                            // Adds the end node coordinates to the link's vertex
                                            // list before the polyline is built from it.
                                            GISTools.InsertNodePoints(item, pWaterModel, pNodeDict);
                                            // Pumps, valves and pipes all build their shapes in
                                            // this way, and all share the one node dictionary
                                            // built before the loop.
                                            rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(item.Points));

                                            if (item.Output != null && item.Output.Count > 0)
                                            {
                                                int nCount = item.Output.Count;
                                                if (nTimeStep >= 0)
                                                {
                                                    rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                                    // Link results are rounded with nLinkDecimal instead
                                                    // of the node decimals.
                                                    rowBuffer["Flow"] = Math.Round(item.Output[0]["Flow"], nLinkDecimal);
                                                    rowBuffer["Headloss"] = Math.Round(item.Output[0]["Headloss"], nLinkDecimal);

                                                    // If the trace output has no entry for this pump,
                                                    // Quality is not assigned.
                                                    if (!string.IsNullOrEmpty(sLinkTrace))
                                                    {
                                                        if (item.TraceOutput != null && item.TraceOutput.ContainsKey(sLinkTrace))
                                                        {
                                                            rowBuffer["Quality"] = Math.Round(item.TraceOutput[sLinkTrace], nLinkDecimal);
                                                        }
                                                    }
                                                    else
                                                        rowBuffer["Quality"] = Math.Round(item.Output[0]["Quality"], nLinkDecimal);

                                                    // Pump MSX uses the link MSX name, with the same
                                                    // suffix rules as nodes.
                                                    if (!string.IsNullOrEmpty(sLinkMSX))
                                                    {
                                                        string sKey = sLinkMSX;

                                                        if (sLinkMSX.IndexOf(" - ") >= 0)
                                                        {
                                                            sKey = StringHandling.GetFirstToken(sLinkMSX, " - ");
                                                            if (item.MsxSummary != null && item.MsxSummary.ContainsKey(sKey))
                                                            {
                                                                if (rowBuffer.FindField("MSX") >= 0)
                                                                {
                                                                    if (sLinkMSX.IndexOf(" - Min") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item1, nLinkDecimal);
                                                                    else if (sLinkMSX.IndexOf(" - Max") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item2, nLinkDecimal);
                                                                    else if (sLinkMSX.IndexOf(" - Avg") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item3, nLinkDecimal);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Dictionary<string, double> pMsxResults = item.GetMSXResults();
                                                            if (pMsxResults != null && pMsxResults.ContainsKey(sKey))
                                                            {
                                                                if (rowBuffer.FindField("MSX") >= 0) rowBuffer["MSX"] = Math.Round(pMsxResults[sKey], nLinkDecimal);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (rowBuffer.FindField("MSX") >= 0) rowBuffer["MSX"] = null;
                                                    }

                                                    // Status is copied as read from the step output,
                                                    // without rounding.
                                                    rowBuffer["Status"] = item.Output[0]["Status"];

                                                    insertCursor.Insert(rowBuffer);
                                                }
                                                else
                                                {
                                                    nLocalMSXFldIndex = -1;
                                                    int nMsxCount = 0;
                                                    List<Dictionary<string, double>> pMsxResults = null;
                                                    if (!string.IsNullOrEmpty(sMSXLinkTempoFldKey))
                                                    {
                                                        // The link per-step MSX key is used here, so a
                                                        // summary link MSX name writes no per-step MSX.
                                                        nLocalMSXFldIndex = rowBuffer.FindField("MSX");
                                                        pMsxResults = item.MsxResults;
                                                        if (pMsxResults != null) nMsxCount = pMsxResults.Count;
                                                    }

                                                    for (int k = 0; k < nCount; k++)
                                                    {
                                                        rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * k);
                                                        rowBuffer["Flow"] = Math.Round(item.Output[k]["Flow"], nLinkDecimal);
                                                        rowBuffer["Headloss"] = Math.Round(item.Output[k]["Headloss"], nLinkDecimal);
                                                        rowBuffer["Quality"] = Math.Round(item.Output[k]["Quality"], nLinkDecimal);
                                                        // Pump Status is set on every step, so a
                                                        // time-enabled layer can show the pump switching on
                                                        // and off.
                                                        rowBuffer["Status"] = item.Output[k]["Status"];
                                                        if (nLocalMSXFldIndex >= 0 && nMsxCount > k)
                                                        {
                                                            rowBuffer["MSX"] = Math.Round(pMsxResults[k][sMSXLinkTempoFldKey], nLinkDecimal);
                                                        }
                                                        insertCursor.Insert(rowBuffer);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                rowBuffer["Time"] = null;
                                                rowBuffer["Flow"] = 0;
                                                rowBuffer["Headloss"] = 0;
                                                rowBuffer["Quality"] = 0;
                                                // Status is set to null rather than 0 for a pump
                                                // without results.
                                                rowBuffer["Status"] = null;
                                                insertCursor.Insert(rowBuffer);
                                            }
                                        }
                                    }
                                    break;
                                // Valves write their type both as the raw ValveType and, if a
                                // "Type" field exists, as text. A valve with no type gets "" as
                                // text.
                                case WaterAssetType.Valve:
                                    // Valves go through the same selection narrowing as pumps.
                                    List<Valve> pValveList = pWaterModel.Valves;
                                    bool bHasValves = pValveList != null && pValveList.Count > 0;
                                    if (bApplySelection && bHasValves)
                                    {
                                        List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)i);
                                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                        {
                                            pValveList = pValveList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                            bHasValves = pValveList.Count > 0;
                                        }
                                        else
                                        {
                                            bHasValves = false;
                                        }
                                    }
                                    if (bHasValves)
                                    {
                                        foreach (Valve item in pValveList)
                                        {
                                            if (!item.Active) continue;

                                            if (pAssetIDSet != null && !pAssetIDSet.Contains(item.AssetId)) continue;
                                            rowBuffer["AssetID"] = item.AssetId;
                                            // ValveType is written as is, including null when the
                                            // valve has no type.
                                            rowBuffer["ValveType"] = item.ValveType;
                                            // Valve diameter is copied without rounding, unlike
                                            // tank diameter.
                                            rowBuffer["Diameter"] = item.Diameter;
                                            if (rowBuffer.FindField("Type") >= 0) rowBuffer["Type"] = !item.ValveType.HasValue ? "" : item.ValveType.ToString();

                                            if (rowBuffer.FindField("SurgeMaxFlow") >= 0) rowBuffer["SurgeMaxFlow"] = StringHandling.Round(item.SMaxFlow, nLinkDecimal);
                                            // Each surge velocity is derived from the matching
                                            // surge flow with the valve's GetVelocity.
                                            if (rowBuffer.FindField("SurgeMaxVelocity") >= 0) rowBuffer["SurgeMaxVelocity"] = StringHandling.Round(item.GetVelocity(item.SMaxFlow), nLinkDecimal);
                                            if (rowBuffer.FindField("SurgeMinFlow") >= 0) rowBuffer["SurgeMinFlow"] = StringHandling.Round(item.SMinFlow, nLinkDecimal);
                                            if (rowBuffer.FindField("SurgeMinVelocity") >= 0) rowBuffer["SurgeMinVelocity"] = StringHandling.Round(item.GetVelocity(item.SMinFlow), nLinkDecimal);
                                            if (rowBuffer.FindField("SurgeAvgFlow") >= 0) rowBuffer["SurgeAvgFlow"] = StringHandling.Round(item.SAvgFlow, nLinkDecimal);
                                            if (rowBuffer.FindField("SurgeAvgVelocity") >= 0) rowBuffer["SurgeAvgVelocity"] = StringHandling.Round(item.GetVelocity(item.SAvgFlow), nLinkDecimal);

                                            // Valve shapes are built like pump shapes, so the end
                                            // node coordinates are added before the polyline is
                                            // made.
                                            GISTools.InsertNodePoints(item, pWaterModel, pNodeDict);
                                            rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(item.Points));

                                            if (item.Output != null && item.Output.Count > 0)
                                            {
                                                int nCount = item.Output.Count;
                                                if (nTimeStep >= 0)
                                                {
                                                    rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);
                                                    // Valves write Flow and Headloss but no Velocity or
                                                    // Pressure per step.
                                                    rowBuffer["Flow"] = Math.Round(item.Output[0]["Flow"], nLinkDecimal);
                                                    rowBuffer["Headloss"] = Math.Round(item.Output[0]["Headloss"], nLinkDecimal);

                                                    if (!string.IsNullOrEmpty(sLinkTrace))
                                                    {
                                                        if (item.TraceOutput != null && item.TraceOutput.ContainsKey(sLinkTrace))
                                                        {
                                                            rowBuffer["Quality"] = Math.Round(item.TraceOutput[sLinkTrace], nLinkDecimal);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        rowBuffer["Quality"] = Math.Round(item.Output[0]["Quality"], nLinkDecimal);
                                                    }

                                                    if (!string.IsNullOrEmpty(sLinkMSX))
                                                    {
                                                        string sKey = sLinkMSX;

                                                        if (sLinkMSX.IndexOf(" - ") >= 0)
                                                        {
                                                            sKey = StringHandling.GetFirstToken(sLinkMSX, " - ");
                                                            if (item.MsxSummary != null && item.MsxSummary.ContainsKey(sKey))
                                                            {
                                                                if (rowBuffer.FindField("MSX") >= 0)
                                                                {
                                                                    if (sLinkMSX.IndexOf(" - Min") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item1, nLinkDecimal);
                                                                    else if (sLinkMSX.IndexOf(" - Max") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item2, nLinkDecimal);
                                                                    else if (sLinkMSX.IndexOf(" - Avg") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item3, nLinkDecimal);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Dictionary<string, double> pMsxResults = item.GetMSXResults();
                                                            if (pMsxResults != null && pMsxResults.ContainsKey(sKey))
                                                            {
                                                                if (rowBuffer.FindField("MSX") >= 0) rowBuffer["MSX"] = Math.Round(pMsxResults[sKey], nLinkDecimal);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (rowBuffer.FindField("MSX") >= 0) rowBuffer["MSX"] = null;
                                                    }

                                                    // Valve Status comes from the same single refreshed
                                                    // step as the flow.
                                                    rowBuffer["Status"] = item.Output[0]["Status"];

                                                    insertCursor.Insert(rowBuffer);
                                                }
                                                else
                                                {
                                                    nLocalMSXFldIndex = -1;
                                                    int nMsxCount = 0;
                                                    List<Dictionary<string, double>> pMsxResults = null;
                                                    if (!string.IsNullOrEmpty(sMSXLinkTempoFldKey))
                                                    {
                                                        nLocalMSXFldIndex = rowBuffer.FindField("MSX");
                                                        pMsxResults = item.MsxResults;
                                                        if (pMsxResults != null) nMsxCount = pMsxResults.Count;
                                                    }

                                                    for (int k = 0; k < nCount; k++)
                                                    {
                                                        rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * k);
                                                        rowBuffer["Flow"] = Math.Round(item.Output[k]["Flow"], nLinkDecimal);
                                                        rowBuffer["Headloss"] = Math.Round(item.Output[k]["Headloss"], nLinkDecimal);
                                                        rowBuffer["Quality"] = Math.Round(item.Output[k]["Quality"], nLinkDecimal);
                                                        // Valve Status is written for each step, next to the
                                                        // flow and headloss of that step.
                                                        rowBuffer["Status"] = item.Output[k]["Status"];
                                                        if (nLocalMSXFldIndex >= 0 && nMsxCount > k)
                                                        {
                                                            rowBuffer["MSX"] = Math.Round(pMsxResults[k][sMSXLinkTempoFldKey], nLinkDecimal);
                                                        }
                                                        insertCursor.Insert(rowBuffer);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                rowBuffer["Time"] = null;
                                                rowBuffer["Flow"] = 0;
                                                rowBuffer["Headloss"] = 0;
                                                rowBuffer["Quality"] = 0;
                                                // A valve without results gets a null Status and
                                                // zero flow, headloss and quality.
                                                rowBuffer["Status"] = null;
                                                insertCursor.Insert(rowBuffer);
                                            }
                                        }
                                    }
                                    break;
                                // Pipes are the only type with FlowDirection and Velocity, which
                                // the Flow Direction layer and velocity ramps depend on.
                                case WaterAssetType.Pipe:
                                    // Pipes go through the same selection narrowing as the other
                                    // link types. If the list ends up empty, the Flow Direction
                                    // layer has no rows to draw.
                                    List<Pipe> pPipeList = pWaterModel.Pipes;
                                    bool bHasPipes = pPipeList != null && pPipeList.Count > 0;
                                    if (bApplySelection && bHasPipes)
                                    {
                                        List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)i);
                                        if (pSelectionFilter != null && pSelectionFilter.Count > 0)
                                        {
                                            pPipeList = pPipeList.Join(pSelectionFilter, up => up.AssetId, id => id, (up, id) => up).ToList();
                                            bHasPipes = pPipeList.Count > 0;
                                        }
                                        else
                                        {
                                            bHasPipes = false;
                                        }
                                    }
                                    if (bHasPipes)
                                    {
                                        foreach (Pipe item in pPipeList)
                                        {
                                            if (!item.Active) continue;

                                            if (pAssetIDSet != null && !pAssetIDSet.Contains(item.AssetId)) continue;
                                            rowBuffer["AssetID"] = item.AssetId;
                                            // Length and roughness are rounded to the link
                                            // decimals. Diameter, minor loss and the reaction
                                            // coefficients are copied without rounding.
                                            rowBuffer["Length"] = Math.Round(item.Length, nLinkDecimal);
                                            rowBuffer["Diameter"] = item.Diameter;
                                            rowBuffer["Roughness"] = Math.Round(item.Roughness, nLinkDecimal);
                                            rowBuffer["MinorLoss"] = item.MinorLoss;
                                            rowBuffer["CheckValve"] = item.CheckValve;
                                            rowBuffer["InitialStatus"] = item.InitialStatus;
                                            rowBuffer["BulkCoeff"] = item.BulkCoeff;
                                            rowBuffer["WallCoeff"] = item.WallCoeff;
                                            rowBuffer["InitialStatus"] = item.InitialStatus;
                                            // GetSummaryValue indices for pipes are: 0/1 flow, 2/3
                                            // velocity, 4/5 unit headloss, 6/7 pressure, 8/9
                                            // quality, and 10–14 their averages.
                                            rowBuffer["MinFlow"] = Math.Round(item.GetSummaryValue(0), nLinkDecimal);
                                            rowBuffer["MaxFlow"] = Math.Round(item.GetSummaryValue(1), nLinkDecimal);
                                            if (rowBuffer.FindField("AvgFlow") >= 0) rowBuffer["AvgFlow"] = Math.Round(item.GetSummaryValue(10), nLinkDecimal);
                                            rowBuffer["MinVelocity"] = Math.Round(item.GetSummaryValue(2), nLinkDecimal);
                                            rowBuffer["MaxVelocity"] = Math.Round(item.GetSummaryValue(3), nLinkDecimal);
                                            if (rowBuffer.FindField("AvgVelocity") >= 0) rowBuffer["AvgVelocity"] = Math.Round(item.GetSummaryValue(11), nLinkDecimal);
                                            rowBuffer["MinUnitHeadloss"] = Math.Round(item.GetSummaryValue(4), nLinkDecimal);
                                            rowBuffer["MaxUnitHeadloss"] = Math.Round(item.GetSummaryValue(5), nLinkDecimal);
                                            if (rowBuffer.FindField("AvgUnitHeadloss") >= 0) rowBuffer["AvgUnitHeadloss"] = Math.Round(item.GetSummaryValue(12), nLinkDecimal);
                                            rowBuffer["MinPressure"] = Math.Round(item.GetSummaryValue(6), nLinkDecimal);
                                            rowBuffer["MaxPressure"] = Math.Round(item.GetSummaryValue(7), nLinkDecimal);
                                            if (rowBuffer.FindField("AvgPressure") >= 0) rowBuffer["AvgPressure"] = Math.Round(item.GetSummaryValue(13), nLinkDecimal);
                                            rowBuffer["MinQuality"] = Math.Round(item.GetSummaryValue(8), nLinkDecimal);
                                            rowBuffer["MaxQuality"] = Math.Round(item.GetSummaryValue(9), nLinkDecimal);
                                            if (rowBuffer.FindField("AvgQuality") >= 0) rowBuffer["AvgQuality"] = Math.Round(item.GetSummaryValue(14), nLinkDecimal);
                                            // DirectionChanges is written only when the column
                                            // exists, and it is not rounded.
                                            if (rowBuffer.FindField("DirectionChanges") >= 0) rowBuffer["DirectionChanges"] = item.DirectionChanges;
                                            if (rowBuffer.FindField("QuakeLeakage") >= 0)
                                            {
                                                // A missing quake leakage value is written as 0.
                                                rowBuffer["QuakeLeakage"] = Math.Round(item.QuakeLeak.GetValueOrDefault(), nLinkDecimal);
                                            }

                                            // Pipe surge flows and velocities follow the valve
                                            // rules, with velocity derived from flow by
                                            // GetVelocity.
                                            if (rowBuffer.FindField("SurgeMaxFlow") >= 0) rowBuffer["SurgeMaxFlow"] = StringHandling.Round(item.SMaxFlow, nLinkDecimal);
                                            if (rowBuffer.FindField("SurgeMaxVelocity") >= 0) rowBuffer["SurgeMaxVelocity"] = StringHandling.Round(item.GetVelocity(item.SMaxFlow), nLinkDecimal);
                                            if (rowBuffer.FindField("SurgeMinFlow") >= 0) rowBuffer["SurgeMinFlow"] = StringHandling.Round(item.SMinFlow, nLinkDecimal);
                                            if (rowBuffer.FindField("SurgeMinVelocity") >= 0) rowBuffer["SurgeMinVelocity"] = StringHandling.Round(item.GetVelocity(item.SMinFlow), nLinkDecimal);
                                            if (rowBuffer.FindField("SurgeAvgFlow") >= 0) rowBuffer["SurgeAvgFlow"] = StringHandling.Round(item.SAvgFlow, nLinkDecimal);
                                            if (rowBuffer.FindField("SurgeAvgVelocity") >= 0) rowBuffer["SurgeAvgVelocity"] = StringHandling.Round(item.GetVelocity(item.SAvgFlow), nLinkDecimal);

                                            // Pipe shapes are built like the other links, so each
                                            // pipe ends at its node coordinates.
                                            GISTools.InsertNodePoints(item, pWaterModel, pNodeDict);
                                            rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(item.Points));

                                            if (item.Output != null && item.Output.Count > 0)
                                            {
                                                int nCount = item.Output.Count;
                                                if (nTimeStep >= 0)
                                                {
                                                    rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * nTimeStep);

                                                    // rFlow is a float read from the step output. Its
                                                    // sign is tested before Math.Abs removes it.
                                                    float rFlow = item.Output[0]["Flow"];
                                                    // The sign of the flow becomes FlowDirection (1, 0
                                                    // or -1), and Flow itself is stored as an absolute
                                                    // value. For example, −12.3 gives direction −1 and
                                                    // Flow 12.3.
                                                    if (rFlow > 0)
                                                        rowBuffer["FlowDirection"] = 1;
                                                    else if (rFlow == 0)
                                                        rowBuffer["FlowDirection"] = 0;
                                                    else if (rFlow < 0)
                                                        rowBuffer["FlowDirection"] = -1;

                                                    rowBuffer["Flow"] = Math.Round(Math.Abs(rFlow), nLinkDecimal);
                                                    // Velocity is kept with its sign, while Flow is
                                                    // stored as an absolute value.
                                                    rowBuffer["Velocity"] = Math.Round(item.Output[0]["Velocity"], nLinkDecimal);
                                                    rowBuffer["Headloss"] = Math.Round(item.Output[0]["Headloss"], nLinkDecimal);
                                                    rowBuffer["Headloss"] = Math.Round(item.Output[0]["Headloss"], nLinkDecimal);
                                                    // Unit headloss is written next to the total
                                                    // headloss for the same step.
                                                    rowBuffer["UnitHeadloss"] = Math.Round(item.Output[0]["UnitHeadloss"], nLinkDecimal);

                                                    if (!string.IsNullOrEmpty(sLinkTrace))
                                                    {
                                                        if (item.TraceOutput != null && item.TraceOutput.ContainsKey(sLinkTrace))
                                                        {
                                                            rowBuffer["Quality"] = Math.Round(item.TraceOutput[sLinkTrace], nLinkDecimal);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        rowBuffer["Quality"] = Math.Round(item.Output[0]["Quality"], nLinkDecimal);
                                                    }

                                                    if (!string.IsNullOrEmpty(sLinkMSX))
                                                    {
                                                        string sKey = sLinkMSX;

                                                        if (sLinkMSX.IndexOf(" - ") >= 0)
                                                        {
                                                            sKey = StringHandling.GetFirstToken(sLinkMSX, " - ");
                                                            if (item.MsxSummary != null && item.MsxSummary.ContainsKey(sKey))
                                                            {
                                                                if (rowBuffer.FindField("MSX") >= 0)
                                                                {
                                                                    if (sLinkMSX.IndexOf(" - Min") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item1, nLinkDecimal);
                                                                    else if (sLinkMSX.IndexOf(" - Max") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item2, nLinkDecimal);
                                                                    else if (sLinkMSX.IndexOf(" - Avg") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item3, nLinkDecimal);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Dictionary<string, double> pMsxResults = item.GetMSXResults();
                                                            if (pMsxResults != null && pMsxResults.ContainsKey(sKey))
                                                            {
                                                                if (rowBuffer.FindField("MSX") >= 0) rowBuffer["MSX"] = Math.Round(pMsxResults[sKey], nLinkDecimal);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (rowBuffer.FindField("MSX") >= 0) rowBuffer["MSX"] = null;
                                                    }

                                                    // ImpactedDemand is written only in single-step
                                                    // mode.
                                                    if (rowBuffer.FindField("ImpactedDemand") >= 0) rowBuffer["ImpactedDemand"] = Math.Round(item.ImpactedDmd, nLinkDecimal);
                                                    // Pipe Pressure here comes from the step output,
                                                    // while the Min, Max and Avg pressure columns above
                                                    // come from the summaries.
                                                    rowBuffer["Pressure"] = Math.Round(item.Output[0]["Pressure"], nLinkDecimal);

                                                    rowBuffer["Status"] = item.Output[0]["Status"];

                                                    insertCursor.Insert(rowBuffer);
                                                }
                                                else
                                                {
                                                    nLocalMSXFldIndex = -1;
                                                    int nMsxCount = 0;
                                                    List<Dictionary<string, double>> pMsxResults = null;
                                                    // The pipe per-step MSX key is the link key, as for
                                                    // pumps and valves.
                                                    if (!string.IsNullOrEmpty(sMSXLinkTempoFldKey))
                                                    {
                                                        nLocalMSXFldIndex = rowBuffer.FindField("MSX");
                                                        pMsxResults = item.MsxResults;
                                                        if (pMsxResults != null) nMsxCount = pMsxResults.Count;
                                                    }

                                                    for (int k = 0; k < nCount; k++)
                                                    {
                                                        rowBuffer["Time"] = DateTime.Now.Date.AddSeconds(nHydTimeStep * k);

                                                        // Each step sets its own FlowDirection, so the
                                                        // time-enabled Flow Direction layer can flip an
                                                        // arrow between steps.
                                                        float rFlow = item.Output[k]["Flow"];
                                                        if (rFlow > 0)
                                                            rowBuffer["FlowDirection"] = 1;
                                                        else if (rFlow == 0)
                                                            rowBuffer["FlowDirection"] = 0;
                                                        else if (rFlow < 0)
                                                            rowBuffer["FlowDirection"] = -1;

                                                        // For example, a step flow of −4.0 writes
                                                        // FlowDirection −1 and Flow 4.0.
                                                        rowBuffer["Flow"] = Math.Round(Math.Abs(rFlow), nLinkDecimal);
                                                        rowBuffer["Velocity"] = Math.Round(item.Output[k]["Velocity"], nLinkDecimal);
                                                        rowBuffer["Headloss"] = Math.Round(item.Output[k]["Headloss"], nLinkDecimal);
                                                        rowBuffer["UnitHeadloss"] = Math.Round(item.Output[k]["UnitHeadloss"], nLinkDecimal);
                                                        rowBuffer["Quality"] = Math.Round(item.Output[k]["Quality"], nLinkDecimal);
                                                        // In all-steps mode, Pressure is written per step.
                                                        // ImpactedDemand is left out of these rows.
                                                        rowBuffer["Pressure"] = Math.Round(item.Output[k]["Pressure"], nLinkDecimal);
                                                        rowBuffer["Status"] = item.Output[k]["Status"];
                                                        if (nLocalMSXFldIndex >= 0 && nMsxCount > k)
                                                        {
                                                            rowBuffer["MSX"] = Math.Round(pMsxResults[k][sMSXLinkTempoFldKey], nLinkDecimal);
                                                        }
                                                        insertCursor.Insert(rowBuffer);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                rowBuffer["Time"] = null;
                                                // FlowDirection 0 means the Flow Direction renderer
                                                // draws no arrow for a pipe without results.
                                                rowBuffer["FlowDirection"] = 0;
                                                rowBuffer["Flow"] = 0;
                                                rowBuffer["Velocity"] = 0;
                                                rowBuffer["Headloss"] = 0;
                                                rowBuffer["UnitHeadloss"] = 0;
                                                rowBuffer["Quality"] = 0;
                                                rowBuffer["Pressure"] = 0;
                                                rowBuffer["Status"] = null;
                                                insertCursor.Insert(rowBuffer);
                                            }
                                        }
                                    }
                                    break;
                            }
                            // Pending inserts are flushed once per type before the cursor is
                            // disposed.
                            insertCursor.Flush();

                            // The reset makes sure the next type starts without this type's
                            // selected ID set.
                            pAssetIDSet = null;
                        }
                    }
                });
            }
            else
            {
                // The sewer model is read with no null check. CreateDigitalTwinMapDisplay checks
                // it before calling.
                SWMMModelInfo pSWMMModel = ModelService.GetInstance().SWMMModelInfo;
                int nSWMMTimeStep = ModelWrapper.GetTimeStepCount();

                // As in the water branch, the map selection is checked once and passed to the
                // sewer row writer as a flag.
                bool bApplySelection = await AssetModule.HasSelectionAsync(AssetIDType.All);

                // If the time info cannot be read, the report step stays at 3600 s, the start time
                // at 0 and the step count at 0, so the single-pass branch below runs.
                long lReportStep = 60 * 60;
                // rStartTime is in days, the same unit that rStepInDay is converted to below.
                double rStartTime = 0.0;
                double rStepInDay = 0.0;
                // The active scenario chooses which SWMM output the time info is read from.
                string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                long nTotalStep = 0;
                string sPollutants = "";

                if (!AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref rStartTime, ref lReportStep, ref nTotalStep, ref sPollutants, true))
                {
                }

                // The report step is turned into a fraction of a day, to match the SWMM start time
                // in days. For example, 3600 s gives 3600/86400 ≈ 0.041667.
                rStepInDay = (double)lReportStep / 86400d;
                // For example, a start of 45000.0, a 3600 s step and step 6 give 45000.25, which
                // is 06:00 that day. With step -1 the result falls one step before the start.
                double rDate = rStartTime + rStepInDay * nTimeStep;

                // sTime is the label for the single-pass write. The all-steps loop builds its own
                // label for each step.
                string sTime = SWMMModelInfo.GetSWMMTime(rDate);

                await QueuedTask.Run(async () =>
                {
                    // nFldIndex is shared across types and is only tested right after each lookup.
                    int nFldIndex = -1;

                    // GetGroupLayer - "Twin Display"
                    var grouplayer = pMap.FindLayers("Twin Display", true).OfType<GroupLayer>().FirstOrDefault();
                    // The group layer is found or created exactly as in the water branch, so both
                    // models draw into the same "Twin Display" group.
                    if (grouplayer == null)
                    {
                        GroupLayerCreationParams groupCreateParams = new GroupLayerCreationParams();
                        groupCreateParams.Name = "Twin Display";
                        grouplayer = LayerFactory.Instance.CreateLayer<GroupLayer>(groupCreateParams, pMap);
                        pMap.MoveLayer(grouplayer, 0);
                    }
                    else
                    {
                        grouplayer.SetVisibility(true);
                    }

                    // A single pass is used when only the current step is wanted, or when the
                    // output reports no steps. Otherwise every reported step is written in turn.
                    if (pMapDisplayInfo.ShowCurrentTimeStepOnly || nTotalStep < 1)
                    {
                        // As with water, types go in reverse so that later-created layers at index
                        // 0 sit above earlier ones.
                        for (SewerAssetType i = SewerAssetType.Subcatchment; i >= SewerAssetType.Junction; i--)
                        {
                            // The layer name is built as in the rendering loop of
                            // CreateDigitalTwinMapDisplay, so both code paths reach the same
                            // layer.
                            string sLayer = regInfo.LayerMappingInfo((int)i).LayerName + " Output";
                            FeatureLayer layer = pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();

                            if (i == SewerAssetType.Subcatchment)
                            {
                                // "No View" counts the same as an empty field.
                                if ((string.IsNullOrEmpty(pMapDisplayInfo.SubcatchField) 
                                    || pMapDisplayInfo.SubcatchField == "No View") && string.IsNullOrEmpty(pMapDisplayInfo.SubcatchSymbology))
                                {
                                    if (layer != null) layer.SetVisibility(false);
                                    continue;
                                }
                            }
                            else if (regInfo.IsNode((int)i))
                            {
                                if ((string.IsNullOrEmpty(pMapDisplayInfo.NodeField) 
                                    || pMapDisplayInfo.NodeField == "No View") && string.IsNullOrEmpty(pMapDisplayInfo.NodeSymbology))
                                {
                                    if (layer != null) layer.SetVisibility(false);
                                    continue;
                                }

                                // In the single pass, HGL exceedance fields are shown only on
                                // Junction and Storage. Other node layers are hidden for them.
                                if (i != SewerAssetType.Junction && i != SewerAssetType.Storage
                                    && (pMapDisplayInfo.NodeField == "ExceedHGL" || 
                                    pMapDisplayInfo.NodeField == "MaxExceedHGL"))
                                {
                                    if (layer != null) layer.SetVisibility(false);
                                    continue;
                                }
                            }
                            else
                            {
                                if ((string.IsNullOrEmpty(pMapDisplayInfo.LinkField) 
                                    || pMapDisplayInfo.LinkField == "No View") && string.IsNullOrEmpty(pMapDisplayInfo.LinkSymbology))
                                {
                                    if (layer != null) layer.SetVisibility(false);
                                    continue;
                                }

                                // Depth exceedance fields are shown only on conduits.
                                if (i != SewerAssetType.Conduit && (
                                    pMapDisplayInfo.LinkField == "ExceedDD" || 
                                    pMapDisplayInfo.LinkField == "MaxExceedDD"))
                                {
                                    if (layer != null) layer.SetVisibility(false);
                                    continue;
                                }
                            }
                            // A sewer type with no assets has its layer removed, as in the water
                            // branch.
                            if (!pSWMMModel.HasAssets(i)) // Output layers ordered from top to bottom
                            {
                                if (layer != null) pMap.RemoveLayer(layer);
                                continue;
                            }

                            HashSet<string> pAssetIDSet = null;
                            if (pSelInfo != null)
                            {
                                // With a saved selection, a type that has no selected IDs has its
                                // layer removed.
                                pAssetIDSet = pSelInfo.GetAssetIDs((int)i);
                                if (pAssetIDSet == null || pAssetIDSet.Count < 1)
                                {
                                    if (layer != null) pMap.RemoveLayer(layer);
                                    continue;
                                }
                            }

                            // Sewer output classes sit under SewerNetwork and are named after the
                            // enum member. For example, SewerAssetType.Conduit gives
                            // "...\SewerNetwork\Conduit_Output".
                            if (layer == null)
                            {
                                layer = LayerFactory.Instance.CreateLayer(new Uri(sPath + "\\SewerNetwork\\" + i.ToString() + "_Output"), (ILayerContainerEdit)grouplayer ?? pMap, 0) as FeatureLayer;
                                layer.SetName(sLayer);
                            }
                            if (layer == null)
                            {
                                ServiceModule.ShowMsg("Could not find Layer '" + sLayer + "'.", MessageCategory.Error, null);
                                continue;
                            }

                            // Subcatchments use their own field and symbology, while other types
                            // choose by IsNode.
                            string sDisplayField = "";
                            bool bApplySimbology = false;
                            if (i == SewerAssetType.Subcatchment)
                            {
                                sDisplayField = pMapDisplayInfo.SubcatchField;
                                bApplySimbology = !string.IsNullOrEmpty(pMapDisplayInfo.SubcatchSymbology);
                            }
                            else
                            {
                                sDisplayField = regInfo.IsNode((int)i) ? pMapDisplayInfo.NodeField : pMapDisplayInfo.LinkField;
                                bApplySimbology = regInfo.IsNode((int)i) ? !string.IsNullOrEmpty(pMapDisplayInfo.NodeSymbology) : !string.IsNullOrEmpty(pMapDisplayInfo.LinkSymbology);
                            }
                            if (!bApplySimbology)
                            {
                                // Quality display names are mapped to the real column name here as
                                // well, before the lookup.
                                sDisplayField = MappingTool.GetQualityField(sDisplayField);
                                nFldIndex = await LayerWrapper.FindFieldAsync(layer, sDisplayField);
                                if (nFldIndex < 0)
                                {
                                    // A missing display field can be added only to Junction,
                                    // Conduit and Storage, and only when bForceAddField is set.
                                    if (bForceAddField && (i == SewerAssetType.Junction || i == SewerAssetType.Conduit || i == SewerAssetType.Storage))
                                    {
                                        // If the field cannot be added, the layer is removed and
                                        // the type is skipped.
                                        if (!await LayerWrapper.AddValueField(layer, sDisplayField, FieldType.Double, 60))
                                        {
                                            pMap.RemoveLayer(layer);
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        pMap.RemoveLayer(layer);
                                        continue;
                                    }
                                }
                            }

                            // Row writing is handed to GISTools with the time label, the selection
                            // flag, the three decimal settings and the saved-selection IDs. The
                            // true passed after the decimals is the slot the all-steps loop sets
                            // only when k is 0.
                            FeatureClass pFeatureClass = layer.GetFeatureClass();
                            // Sewer rows are written by GISTools for the single time label sTime.
                            // This call is awaited.
                            await GISTools.CreateSewerTwinFeaturesAsync(i, pFeatureClass, sTime, pSWMMModel, bApplySelection, nNodeDecimal, nLinkDecimal, nSubcatchDecimal, 
                                true, false, pAssetIDSet); 

                            pAssetIDSet = null;
                        }
                    }
                    else
                    {
                        // Each reported step refreshes the shared output and appends that step's
                        // rows to every shown layer.
                        for (int k = 0; k < nTotalStep; k++)
                        {
                            // Sewer times come from the SWMM start time in days rather than from
                            // today's date. For example, with hourly steps, k = 2 lands two hours
                            // after the start.
                            double rStepDate = rStartTime + rStepInDay * k;
                            // The time label is rebuilt for each step from the start time plus k
                            // steps in days.
                            sTime = SWMMModelInfo.GetSWMMTime(rStepDate);
                            // A step whose output cannot be refreshed is skipped, and the layers
                            // simply lack rows for it.
                            if (!AssetModule.RefreshTimeStepOutput(k)) continue;

                            // Types are walked in reverse on every step, so layers created on the
                            // first step stack in the same order as in the single pass.
                            for (SewerAssetType i = SewerAssetType.Subcatchment; i >= SewerAssetType.Junction; i--)
                            {
                                // A subcatchment with only a saved symbology and no field is
                                // skipped in this loop, even though the single pass would keep it.
                                if (i == SewerAssetType.Subcatchment)
                                {
                                    // Unlike the single pass, this loop does not hide layers or
                                    // check symbology. Types without a field are only skipped.
                                    if (string.IsNullOrEmpty(pMapDisplayInfo.SubcatchField)) continue;
                                }
                                else if (regInfo.IsNode((int)i))
                                {
                                    if (string.IsNullOrEmpty(pMapDisplayInfo.NodeField)) continue;
                                    // Here, as in the single pass, HGL exceedance is written
                                    // only for Junction and Storage.
                                    if (i != SewerAssetType.Junction && i != SewerAssetType.Storage && (pMapDisplayInfo.NodeField == "ExceedHGL" ||
                                        pMapDisplayInfo.NodeField == "MaxExceedHGL")) continue;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(pMapDisplayInfo.LinkField)) continue;
                                    if (i != SewerAssetType.Conduit && (pMapDisplayInfo.LinkField == "ExceedDD" ||
                                        pMapDisplayInfo.LinkField == "MaxExceedDD")) continue;
                                }
                                // Types without assets are skipped here, and their layers are not
                                // removed as they are in the single pass.
                                if (!pSWMMModel.HasAssets(i)) continue;

                                HashSet<string> pAssetIDSet = null;
                                if (pSelInfo != null)
                                {
                                    pAssetIDSet = pSelInfo.GetAssetIDs((int)i);
                                    // With a saved selection, a type with no selected IDs is
                                    // skipped for this step only. Its layer stays in place.
                                    if (pAssetIDSet == null || pAssetIDSet.Count < 1)
                                        continue;
                                }

                                string sLayer = regInfo.LayerMappingInfo((int)i).LayerName + " Output";
                                FeatureLayer layer = pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                                // A layer missing on the first step is created then. On later
                                // steps, FindLayers finds it by its new name.
                                if (layer == null)
                                {
                                    layer = LayerFactory.Instance.CreateLayer(new Uri(sPath + "\\SewerNetwork\\" + i.ToString() + "_Output"), (ILayerContainerEdit)grouplayer ?? pMap, 0) as FeatureLayer;
                                    layer.SetName(sLayer);
                                }
                                if (layer == null)
                                {
                                    ServiceModule.ShowMsg("Could not find Layer '" + sLayer + "'.", MessageCategory.Error, null);
                                    continue;
                                }

                                // The layer's feature class receives this step's rows. Every step
                                // writes to the same class.
                                FeatureClass pFeatureClass = layer.GetFeatureClass();
                                // The flag passed after the decimals is true only for k = 0, so
                                // whatever it triggers in GISTools happens once per type. Later
                                // steps add rows under their own time labels.
                                await GISTools.CreateSewerTwinFeaturesAsync(i, pFeatureClass, sTime, pSWMMModel, bApplySelection, nNodeDecimal, nLinkDecimal, nSubcatchDecimal, 
                                    k == 0, false, pAssetIDSet);

                                pAssetIDSet = null;
                            }
                        }
                    }
                });
            }

            return true;
        }
    }
}
