/*
 * Builds the Twin Display: one output feature class per asset type in a geodatabase named after
 * the project key, shown as '<layer name> Output' layers inside a 'Twin Display' group.
 * CreateDigitalTwinMapDisplay reads units and the spatial reference from the water or sewer model.
 * CreateDigitalTwinOutputFeatures then empties and refills each feature class on QueuedTask. Only
 * after that are aliases, renderers, legend headings and time settings applied to the same layers,
 * which are found by name. Field names such as 'Quality (N1)' or 'MSX (A) - Max' are parsed by the
 * extensions at the end, and SaveSymbology stores a rendered layer's look for later reuse.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Layer = ArcGIS.Desktop.Mapping.Layer;
using Node = CyneTra.Core.GraphTree.Node;
using SWMM = CyneTra.Core.SWMM;
using SWMMModelInfo = CyneTra.Core.SWMM.SWMMModelInfo;
using Water = CyneTra.Core.Water;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Static helpers that build, render and save the Twin Display output layers. They show message
    /// boxes and run map work on QueuedTask.
    /// </summary>
    public class MapDisplayUtl
    {
        /// <summary>
        /// Saves the selected Twin Display layer's symbology as a named pair of files in the
        /// symbology folder: a .json file holding the SymbologyInfo and a .lyrx layer file. Exactly
        /// one selected feature layer is accepted. After the selection checks, any failing step
        /// ends without a message.
        /// </summary>
        public static async void SaveSymbology()
        {
            // pLayer is filled only after every selection check has passed. The QueuedTask lambda
            // at the end captures it, so by the time the layer file is written it holds the
            // checked feature layer.
            BasicFeatureLayer pLayer = null;
            // No selected layer and several selected layers get the same message. The selection is
            // read again below rather than kept, so this count check is what makes index 0 a valid
            // read.
            if (MapView.Active.GetSelectedLayers().Count != 1)
            {
                MessageBox.Show("Please select a Twin Display layer.");
                return;
            }

            Layer layer = MapView.Active.GetSelectedLayers()[0];
            // A group layer, a raster layer or any other layer that is not a BasicFeatureLayer
            // fails the type test here and gets the same message as an empty selection.
            if (layer == null || !(layer is BasicFeatureLayer))
            {
                MessageBox.Show("Please select a Twin Display layer.");
                return;
            }

            // The cast cannot fail after the is-check above. The name is read once here, tested
            // for the ' Output' suffix, and then cut down to its first word for the asset-type
            // lookup.
            pLayer = (BasicFeatureLayer)layer;
            string sLayerName = pLayer.Name;
            // The match ignores case: "Pipe Output" and "PIPE OUTPUT" both pass, but "PipeOutput"
            // does not.
            if (string.IsNullOrEmpty(sLayerName) || sLayerName.ToUpper().IndexOf(" OUTPUT") < 0)
            {
                MessageBox.Show("The selected layer is not a Twin Display layer.");
                return;
            }

            // AssetRegInfo supplies both the layer-name lookup and the water or sewer switch that
            // picks the symbology type, so nothing past this point can run without it.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // Layer name could be "Pipe Output Length"
            sLayerName = sLayerName.GetFirstToken(" ");
            // The first word of the layer name picks the asset type. An unknown name ends the
            // save.
            int nAssetType = pRegInfo.GetAssetTypeByLayerName(sLayerName);
            // A negative number is the lookup's failure result. It would also be out of range as
            // an index into ApplyAssetType, which is written with this same number further down.
            if (nAssetType < 0)
                return;

            SymbologyType nType = SymbologyType.NodeSymbol;
            // A sewer subcatchment uses subcatchment symbology, other nodes use node symbology,
            // and everything else uses link symbology.
            if (!pRegInfo.IsWater() && nAssetType == (int)SewerAssetType.Subcatchment)
                nType = SymbologyType.SubcatchSymbol;
            else if (!pRegInfo.IsNode(nAssetType, false))
                nType = SymbologyType.LinkSymbol;

            // Create symbolog dialog
            SymbologyInfo pDataInfo = new SymbologyInfo(nType);
            // Only the selected layer's asset type is preset in the dialog.
            pDataInfo.ApplyAssetType[nAssetType] = true;
            // Init receives pDataInfo itself, and only that object is read after the form closes,
            // so the Name and settings saved are whatever the form wrote into it. A false Init
            // ends the save before the form is shown.
            frmCreateSymbology frm = new frmCreateSymbology();
            if (!frm.Init(pDataInfo))
                return;

            // ShowDialog blocks until the form closes. The form's m_bOK flag, not the dialog
            // result, decides whether the save goes on, so it continues only when the form has set
            // that flag.
            frm.ShowDialog();
            if (!frm.m_bOK)
                return;

            // Without a name the two files would be called just '.json' and '.lyrx', so an empty
            // name ends the save even after the form reported OK.
            if (string.IsNullOrEmpty(pDataInfo.Name))
                return;

            // Get symbology folder
            string sPath = CyneTra.Application.AssetService.GetInstance().GetSavedSymbologyPath(pDataInfo.SymbologyType, true);
            // The folder is asked for with the symbology type chosen earlier, so node, link and
            // subcatchment symbologies are looked up separately. An empty path ends the save
            // before any file is written.
            if (string.IsNullOrEmpty(sPath))
                return;

            // Save renderer
            if (!pDataInfo.SaveData(Path.Combine(sPath, pDataInfo.Name + ".json")))
                return;

            // The layer file is written only after the JSON saved, so a .lyrx never exists without
            // its .json. LayerDocument is built inside QueuedTask.Run, as the Pro SDK requires for
            // layer access.
            await QueuedTask.Run(() =>
            {
                // Save layer into symbology folder with the symbology name
                LayerDocument pLayerDoc = new LayerDocument(pLayer);
                // Both files share the folder and pDataInfo.Name: a name 'HighFlow' gives
                // HighFlow.json from SaveData and HighFlow.lyrx here. The LayerDocument is built
                // from the selected layer, so the .lyrx carries that layer's current definition,
                // renderer included.
                pLayerDoc.Save(Path.Combine(sPath, pDataInfo.Name + ".lyrx"));
            }, TaskCreationOptions.None);
        }

        /// <summary>
        /// Builds the Twin Display layers for the active map. It first writes the output features,
        /// then, when bCreateRender is set, applies field aliases, renderers, legend headings and
        /// time settings. It returns false when there is no active map or model, when the
        /// geodatabase cannot be created, or when no output was written. Exceptions are shown to
        /// the user and also return false.
        /// </summary>
        public static async Task<bool> CreateDigitalTwinMapDisplay(MapDisplayInfo pMapDisplayInfo, 
                                                                   bool bCreateRender = true, 
                                                                   bool bForceAddField = false)
        {
            // A null display description ends the build before any map, model or geodatabase is
            // touched, with no message to the user.
            if (pMapDisplayInfo == null)
                return false;
            Map pMap = null;
            // Only the active map view's map is used. With no active view, or a view without a
            // map, the method returns false without telling the user why.
            if (MapView.Active != null)
                pMap = MapView.Active.Map;
            if (pMap == null)
                return false;

            // These water and sewer unit defaults hold only until the matching model branch
            // overwrites them. Each later stage reads only the units of its own network type, so
            // the other set is carried along but never used.
            Core.Water.FlowUnit nFlowUnit = Core.Water.FlowUnit.GPM;
            Core.Water.PressureUnit nPressureUnit = Core.Water.PressureUnit.PSI;
            CyneTra.Core.SWMM.SWMMFlowUnit nSWMMFlowUnit = CyneTra.Core.SWMM.SWMMFlowUnit.CFS;
            SpatialReference pSpatialRef = null;
            // regInfo.IsWater() decides here which model is read, and it is asked again before
            // writing and before rendering, so each stage takes the same water or sewer path for
            // one build.
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            if (regInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg("There is no digital twin model defined in this project.");
                    return false;
                }

                // The hydraulic options give the units GetUnitLabel turns into legend text: the
                // flow unit names flow and demand labels and, through its ordinal, chooses between
                // ft and m style labels, while the pressure unit names pressure labels.
                nFlowUnit = pModelInfo.OptionHydraulic.FlowUnit;
                nPressureUnit = pModelInfo.OptionHydraulic.PressureUnit;

                // Spatial reference
                if (pModelInfo.WKid > 0)
                    pSpatialRef = SpatialReferenceBuilder.CreateSpatialReference(pModelInfo.WKid);
                // When the model has no usable WKID, the map's spatial reference is used and
                // stored back on the model. Later runs then build the geodatabase in the same
                // reference.
                if (pSpatialRef == null)
                {
                    pSpatialRef = pMap.SpatialReference;
                    pModelInfo.WKid = pSpatialRef.Wkid;
                }
            }
            else
            {
                // The sewer branch makes the same checks as the water branch but reads the SWMM
                // model and its general simulation flow unit, which later selects the sewer unit
                // labels for subcatchments, nodes and links.
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg("There is no digital twin model defined in this project.");
                    return false;
                }

                nSWMMFlowUnit = pModelInfo.OptionSimulation.OptionGeneral.FlowUnit;

                // Spatial reference
                if (pModelInfo.WKid > 0)
                    pSpatialRef = SpatialReferenceBuilder.CreateSpatialReference(pModelInfo.WKid);
                // Same fallback as for water: with no WKID, or no reference built from it, the
                // map's reference is used and its WKID is stored on the SWMM model for later
                // builds.
                if (pSpatialRef == null)
                {
                    pSpatialRef = pMap.SpatialReference;
                    pModelInfo.WKid = pSpatialRef.Wkid;
                }
            }

            // Everything from here on, including the awaited calls into the feature writer and
            // MappingTool, runs inside this try, so any exception becomes a message and a false
            // result. Layers already created or filled by then stay in the map as they are.
            try
            {
                // Twin display file geodatabase path
                string sPath = ProjectService.GetInstance().GetProjectKey();
                // The project key is used directly as the start of a file path. An empty key ends
                // the build before any geodatabase is created.
                if (string.IsNullOrEmpty(sPath))
                    return false;
                // The output geodatabase is named after the project key; for example, key "Proj"
                // gives "Proj_Output.gdb".
                sPath += "_Output.gdb";
                // The geodatabase is created with the spatial reference resolved above. From here
                // sPath names the geodatabase, and every layer source below is built from it, for
                // example sPath plus '\WaterNetwork\Pipe_Output'.
                if (!GISTools.CreateDigitalTwinGeodatabase(sPath, pSpatialRef))
                    return false;

                // Write temporal results for water network
                int nTimeStep = -1;
                // bShowTime is handed to every SetTimeDefinition call for the output layers. It
                // stays true in all-steps mode, where one asset has several rows that differ in
                // their Time value, and turns false in current-step mode, where each asset has a
                // single row.
                bool bShowTime = true;
                // Current-step mode writes only the active step and turns the time display off.
                // Otherwise -1 stands for all steps, and for water the results are refreshed
                // first; a failed refresh fails the whole display.
                if (pMapDisplayInfo.ShowCurrentTimeStepOnly)
                {
                    // The active step becomes nTimeStep for the writer, which stamps each row with
                    // that step's time. For water, a negative result here is handled like -1, so
                    // every output entry of each asset is written.
                    nTimeStep = ModelWrapper.GetActiveTimeStep();
                    bShowTime = false;
                }
                else
                {
                    if (regInfo.IsWater())
                    {
                        // With nTimeStep still -1, this loads the results the water all-steps rows
                        // are built from. Sewer results are not loaded here; the sewer writer
                        // loads each step itself inside its own loop.
                        if (!AssetModule.RefreshTimeStepOutput(nTimeStep, false))
                        {
                            return false;
                        }
                    }
                }

                // outputCreated is set only inside a successful writer call. When the writer
                // reports failure, no layer is rendered and the method returns false after the
                // water or sewer branch.
                bool outputCreated = false;

                if (regInfo.IsWater())
                {
                    // Trace node
                    string sNodeTrace = pMapDisplayInfo.NodeField.GetTraceNode();
                    // GetTraceNode reads 'Quality (N1)' as node N1, and GetMSXField reads 'MSX (A)
                    // - Max' as 'A - Max'. Any other field gives '', which tells the writer to use
                    // plain Quality values and to write no MSX value from a selection.
                    string sLinkTrace = pMapDisplayInfo.LinkField.GetTraceNode();

                    string sNodeMSX = pMapDisplayInfo.NodeField.GetMSXField();
                    string sLinkMSX = pMapDisplayInfo.LinkField.GetMSXField();

                    // Water networks have no subcatchments, so 1 is passed for the subcatchment
                    // decimals, while node and link decimals come from the display description.
                    // The trace and MSX names go to the writer by position after bForceAddField.
                    if (await CreateDigitalTwinOutputFeatures(pMapDisplayInfo, sPath, pMap, nTimeStep,
                                                              pMapDisplayInfo.NodeDecimalPlaces,
                                                              pMapDisplayInfo.LinkDecimalPlaces,
                                                              1, bForceAddField,
                                                              sNodeTrace, sLinkTrace,
                                                              sNodeMSX, sLinkMSX))
                    {
                        // Rendering visits the types from Junction up to Pipe, the reverse of the
                        // order the writer used. A type whose layer the writer hid or removed is
                        // still visited here, by its name alone.
                        outputCreated = true;
                        // FeatureLayers to be rendered
                        for (WaterAssetType i = WaterAssetType.Junction; i <= WaterAssetType.Pipe; i = (WaterAssetType)((int)i + 1))
                        {
                            // This name must be built exactly as in
                            // CreateDigitalTwinOutputFeatures, because the two methods meet only
                            // through layer names; the ' Output' suffix is also what SaveSymbology
                            // checks for.
                            string sLayer = regInfo.LayerMappingInfo((int)i).LayerName + " Output";

                            // Aliases come from the Junction class for every type IsNode accepts
                            // and from the Pipe class for every other type, so all water node
                            // layers share one alias set and all link layers share the other.
                            if (bCreateRender)
                                await MappingTool.SetGeneratedFieldAliasesAsync(
                                    sLayer, regInfo.IsNode((int)i, false) ? typeof(Junction) : typeof(Pipe), true, regInfo.IsNode((int)i, false));
                            // Pump, valve, pipe
                            string sUnit = "";
                            CIMSymbolReference pDefaultSymRef = null;
                            // This split counts Pump and every later WaterAssetType value as a
                            // link, so it relies on the node types coming before Pump in the
                            // enumeration and on Pipe being the last value looped over.
                            if (i >= WaterAssetType.Pump)
                            {
                                // Status and Type are categories, so they get fixed category
                                // renderers instead of graduated colour codes, and never show a
                                // unit.
                                if (pMapDisplayInfo.LinkField == "Status")
                                {
                                    if (bCreateRender)
                                    {
                                        // ColorCodeStatus gets no unit and no default symbol. The
                                        // Status column it reads is copied by the writer from each
                                        // output entry, and is set to null for links without
                                        // results.
                                        await MappingTool.ColorCodeStatus(sLayer, pMapDisplayInfo.LinkField,
                                                             pMapDisplayInfo.ShowLinkLabel, "", false, null);
                                    }
                                }
                                else if (pMapDisplayInfo.LinkField == "Type")
                                {
                                    if (bCreateRender)
                                    {
                                        // The Type column read here is filled by the writer with
                                        // the valve type's name, or with '' when a valve has no
                                        // type set.
                                        await MappingTool.ColorCodeValveType(sLayer, pMapDisplayInfo.LinkField,
                                                                pMapDisplayInfo.ShowLinkLabel, "", null);
                                    }
                                }
                                else
                                {
                                    if (bCreateRender)
                                    {
                                        // An empty LinkSymbology means a generated colour code. A
                                        // name means a saved symbology, which ApplySymbology
                                        // applies by that name together with the geodatabase path.
                                        if (string.IsNullOrEmpty(pMapDisplayInfo.LinkSymbology))
                                        {
                                            // The unit is fetched only when the user asked for it;
                                            // otherwise sUnit stays '' for ApplyColorCodes.
                                            // GetUnitLabel is given the water unit table, so a
                                            // Flow label may come from that table's second entry
                                            // rather than the flow-unit name.
                                            if (pMapDisplayInfo.ShowLinkUnit)
                                                sUnit = GetUnitLabel(pMapDisplayInfo.LinkField, nFlowUnit, nPressureUnit, regInfo.WaterUnitInfos);
                                            // Links pass the still-null pDefaultSymRef and false
                                            // for the heat map, so only the node layers further on
                                            // can get a default symbol or a heat map.
                                            await MappingTool.ApplyColorCodes(sLayer,
                                                                    pMapDisplayInfo.LinkField,
                                                                    pMapDisplayInfo.ShowLinkLabel, sUnit, false, pDefaultSymRef);
                                        }
                                        else
                                        {
                                            // The asset-type number together with LinkSymbol picks
                                            // the link symbology saved under this name; sPath, the
                                            // geodatabase path, is passed along with the label
                                            // flag.
                                            MappingTool.ApplySymbology(sLayer, (int)i, SymbologyType.LinkSymbol,
                                                                       pMapDisplayInfo.LinkSymbology,
                                                                       pMapDisplayInfo.ShowLinkLabel, sPath);
                                        }
                                    }
                                    else
                                    {
                                        // Without rendering, the layer keeps the renderer it
                                        // already has and only the range for the chosen link field
                                        // is widened; the sewer node branch gives the reason in
                                        // its own comment.
                                        await MappingTool.EnlargeRenderRange(sLayer, pMapDisplayInfo.LinkField);
                                    }
                                }
                            }
                            // Node
                            else
                            {
                                // The node field name is compared using the same spelling as the
                                // column the junction writer fills, so the two strings have to
                                // stay identical for this renderer to be chosen.
                                if (pMapDisplayInfo.NodeField == "FireSaftyRating")
                                {
                                    if (bCreateRender)
                                    {
                                        // The safety renderer is applied to every water node
                                        // layer, with no unit and no default symbol. In the
                                        // writer, only junction rows are given a FireSaftyRating
                                        // value.
                                        await MappingTool.ColorCodeSystemSafety(false, sLayer, pMapDisplayInfo.NodeField, null);
                                    }
                                }
                                else
                                {
                                    if (bCreateRender)
                                    {
                                        if (string.IsNullOrEmpty(pMapDisplayInfo.NodeSymbology))
                                        {
                                            CIMSymbolReference pDefaultNodeSymRef = null;
                                            // The default symbol is built inside QueuedTask.Run
                                            // and handed back through the captured variable. The
                                            // await makes sure the variable is set before
                                            // ApplyColorCodes reads it.
                                            await QueuedTask.Run(() =>
                                            {
                                                pDefaultNodeSymRef = MappingTool.GetDefaultSymbolRef(regInfo.IsWater(), (int)i);
                                            }, TaskCreationOptions.None);

                                            if (pMapDisplayInfo.ShowNodeUnit)
                                                sUnit = GetUnitLabel(pMapDisplayInfo.NodeField, nFlowUnit, nPressureUnit, regInfo.WaterUnitInfos);

                                            // The heat map is asked for only on the Junction
                                            // layer; tanks, reservoirs and any other node layer
                                            // always get a plain colour code even when
                                            // DisplayHeatMap is set.
                                            await MappingTool.ApplyColorCodes(sLayer,
                                                                    pMapDisplayInfo.NodeField,
                                                                    pMapDisplayInfo.ShowNodeLabel,
                                                                    sUnit,
                                                                    pMapDisplayInfo.DisplayHeatMap && i == WaterAssetType.Junction,
                                                                    pDefaultNodeSymRef);
                                        }
                                        else
                                        {
                                            // The asset-type number together with NodeSymbol picks
                                            // the node symbology saved under this name, and labels
                                            // follow ShowNodeLabel just as for generated colour
                                            // codes.
                                            MappingTool.ApplySymbology(sLayer, (int)i, SymbologyType.NodeSymbol,
                                                                       pMapDisplayInfo.NodeSymbology,
                                                                       pMapDisplayInfo.ShowNodeLabel,
                                                                       sPath);
                                        }
                                    }
                                    else
                                    {
                                        // With bCreateRender false, node layers keep their current
                                        // renderer and only have their range widened for the
                                        // chosen node field.
                                        await MappingTool.EnlargeRenderRange(sLayer, pMapDisplayInfo.NodeField);
                                    }
                                }
                            }

                            // Colour-code renderers derive their legend heading from the chosen display field.
                            if (bCreateRender)
                            {
                                // IsNode decides whether this layer's heading comes from the node
                                // choices or the link choices, the same test used for the aliases
                                // at the top of the loop.
                                bool isNode = regInfo.IsNode((int)i, false);
                                string savedStyle = isNode ? pMapDisplayInfo.NodeSymbology
                                                            : pMapDisplayInfo.LinkSymbology;
                                string field = isNode ? pMapDisplayInfo.NodeField
                                                       : pMapDisplayInfo.LinkField;
                                // Saved symbologies keep their own headings. Only generated colour
                                // codes get the field's display name as heading.
                                if (string.IsNullOrEmpty(savedStyle) && !string.IsNullOrEmpty(field))
                                    await MappingTool.SetGeneratedLegendHeadingAsync(
                                        sLayer, ExtensionMethod.GetWaterMapFieldDisplayName(isNode, field));
                            }

                            // We need to update time definition, otherwise time information does not work after add fields
                            if (bCreateRender)
                                LayerWrapper.SetTimeDefinition(true, sLayer, bShowTime);
                            pDefaultSymRef = null;
                        }

                        // Create flow direction layer
                        if (bCreateRender)
                            ShowFlowDirectionLayer(true, sPath, pMap, pMapDisplayInfo);
                    }
                }
                else
                {
                    // The sewer writer is called without trace or MSX names, so quality-trace and
                    // MSX values are only written for water networks.
                    if (await CreateDigitalTwinOutputFeatures(pMapDisplayInfo, sPath, pMap, nTimeStep,
                                                              pMapDisplayInfo.NodeDecimalPlaces,
                                                              pMapDisplayInfo.LinkDecimalPlaces,
                                                              pMapDisplayInfo.SubcatchDecimalPlaces,
                                                              bForceAddField))
                    {
                        // Sewer rendering visits the types from Junction up to Subcatchment, the
                        // reverse of the order in which the writer filled them.
                        outputCreated = true;
                        // FeatureLayers to be rendered
                        for (SewerAssetType i = SewerAssetType.Junction; i <= SewerAssetType.Subcatchment; i = (SewerAssetType)((int)i + 1))
                        {
                            string sLayer = regInfo.LayerMappingInfo((int)i).LayerName + " Output";

                            // Aliases come from the SWMM Subcatchment class for the subcatchment
                            // layer, from the Junction class for every node type and from the
                            // Conduit class for every other link, not only for conduits.
                            if (bCreateRender)
                                await MappingTool.SetGeneratedFieldAliasesAsync(
                                    sLayer, i == SewerAssetType.Subcatchment ? typeof(CyneTra.Core.SWMM.Subcatchment) : regInfo.IsNode((int)i, false) ? typeof(CyneTra.Core.SWMM.Junction) : typeof(CyneTra.Core.SWMM.Conduit), false, regInfo.IsNode((int)i, false));
                            // Subcatchment, conduit
                            string sUnit = "";
                            // The sewer loop relies on the SewerAssetType order: Subcatchment is
                            // handled on its own, every type after Storage is a link, and the
                            // remaining types are nodes.
                            if (i == SewerAssetType.Subcatchment)
                            {
                                if (bCreateRender)
                                {
                                    if (string.IsNullOrEmpty(pMapDisplayInfo.SubcatchSymbology))
                                    {
                                        // SWMMModelInfo.GetUnitLabel takes the SWMM flow unit, the
                                        // field and the SWMM unit table. Its last argument is
                                        // false here and for link labels, and true for node
                                        // labels.
                                        if (pMapDisplayInfo.ShowSubcatchUnit)
                                            sUnit = SWMMModelInfo.GetUnitLabel(nSWMMFlowUnit, pMapDisplayInfo.SubcatchField,
                                                                               null, "", regInfo.SWMMUnitInfos, false);
                                        // Subcatchments use the short ApplyColorCodes overload,
                                        // which passes no heat-map flag and no default symbol.
                                        await MappingTool.ApplyColorCodes(sLayer,
                                                                pMapDisplayInfo.SubcatchField,
                                                                pMapDisplayInfo.ShowSubcatchLabel, sUnit);
                                    }
                                    else
                                    {
                                        // SubcatchSymbol with the subcatchment type number picks
                                        // the saved subcatchment symbology, the same symbology
                                        // type SaveSymbology chooses for a sewer subcatchment
                                        // layer.
                                        MappingTool.ApplySymbology(sLayer, (int)i, SymbologyType.SubcatchSymbol,
                                                                   pMapDisplayInfo.SubcatchSymbology,
                                                                   pMapDisplayInfo.ShowSubcatchLabel,
                                                                   sPath);
                                    }
                                }
                                else
                                {
                                    // Without rendering, only the range for the subcatchment field
                                    // is widened and the existing renderer stays.
                                    await MappingTool.EnlargeRenderRange(sLayer, pMapDisplayInfo.SubcatchField);
                                }

                            }
                            else if (i > SewerAssetType.Storage)
                            {
                                // ShapeType is a category, so it gets its own renderer with no
                                // unit, in the same way Status and Type do for water links.
                                if (pMapDisplayInfo.LinkField == "ShapeType")
                                {
                                    if (bCreateRender)
                                    {
                                        await MappingTool.ColorCodePipeShapeType(sLayer, pMapDisplayInfo.LinkField,
                                                                   pMapDisplayInfo.ShowLinkLabel, "");
                                    }
                                }
                                else
                                {
                                    if (bCreateRender)
                                    {
                                        // Each sewer link type gets a generated colour code unless
                                        // a saved link symbology is named, in which case the saved
                                        // one is applied by name.
                                        if (string.IsNullOrEmpty(pMapDisplayInfo.LinkSymbology))
                                        {
                                            if (pMapDisplayInfo.ShowLinkUnit)
                                                sUnit = SWMMModelInfo.GetUnitLabel(nSWMMFlowUnit, pMapDisplayInfo.LinkField,
                                                                                   null, "", regInfo.SWMMUnitInfos, false);

                                            // pSymRef stays null for every link except a conduit
                                            // with flow direction turned on, so the other links
                                            // are drawn with the colour code's own symbol.
                                            CIMSymbolReference pSymRef = null;
                                            // Sewer conduits draw flow arrows through their
                                            // colour-code symbol, sized by FlowArrowSize. The
                                            // separate Flow Direction layer is only built for
                                            // water networks.
                                            if (i == SewerAssetType.Conduit && pMapDisplayInfo.ShowFlowDirection)
                                            {
                                                await QueuedTask.Run(() =>
                                                {
                                                    pSymRef = MappingTool.GetDefaultSymbolRef(false, (int)i, null, false, pMapDisplayInfo.FlowArrowSize, false);
                                                }, TaskCreationOptions.None);
                                            }


                                            // ApplyColorCodes receives the arrow symbol, when
                                            // there is one, as its default symbol; the heat map is
                                            // never asked for on link layers.
                                            await MappingTool.ApplyColorCodes(sLayer,
                                                                    pMapDisplayInfo.LinkField,
                                                                    pMapDisplayInfo.ShowLinkLabel, sUnit,
                                                                    false, pSymRef);
                                            pSymRef = null;
                                        }
                                        else
                                        {
                                            MappingTool.ApplySymbology(sLayer, (int)i, SymbologyType.LinkSymbol,
                                                                       pMapDisplayInfo.LinkSymbology,
                                                                       pMapDisplayInfo.ShowLinkLabel,
                                                                       sPath);
                                        }
                                    }
                                    else
                                    {
                                        // Without rendering, only the range for the link field is
                                        // widened, so the existing renderer stays in place.
                                        await MappingTool.EnlargeRenderRange(sLayer, pMapDisplayInfo.LinkField);
                                    }

                                }
                            }
                            // Junction, Storage, Outfall, Divider
                            else
                            {
                                if (bCreateRender)
                                {
                                    // Sewer nodes choose between a generated colour code and a
                                    // saved node symbology the same way water nodes do.
                                    if (string.IsNullOrEmpty(pMapDisplayInfo.NodeSymbology))
                                    {
                                        CIMSymbolReference pDefaultNodeSymRef = null;
                                        await QueuedTask.Run(() =>
                                        {
                                            // regInfo.IsWater() is false in this branch, so the
                                            // default symbol built here is the sewer symbol for
                                            // this node type.
                                            pDefaultNodeSymRef = MappingTool.GetDefaultSymbolRef(regInfo.IsWater(), (int)i);
                                        }, TaskCreationOptions.None);

                                        if (pMapDisplayInfo.ShowNodeUnit)
                                            sUnit = SWMMModelInfo.GetUnitLabel(nSWMMFlowUnit, pMapDisplayInfo.NodeField,
                                                                               null, "", regInfo.SWMMUnitInfos, true);

                                        // As for water, only the Junction layer can get the heat
                                        // map; storage, outfall and divider layers get a plain
                                        // colour code.
                                        await MappingTool.ApplyColorCodes(sLayer,
                                                                pMapDisplayInfo.NodeField,
                                                                pMapDisplayInfo.ShowNodeLabel, sUnit,
                                                                pMapDisplayInfo.DisplayHeatMap && i == SewerAssetType.Junction,
                                                                pDefaultNodeSymRef);
                                    }
                                    else
                                    {
                                        MappingTool.ApplySymbology(sLayer, (int)i, SymbologyType.NodeSymbol,
                                                                   pMapDisplayInfo.NodeSymbology,
                                                                   pMapDisplayInfo.ShowNodeLabel,
                                                                   sPath);
                                    }

                                }
                                else
                                {
                                    // Have to enlarge render range because any color-code renderer will reset range later,
                                    // then Attribute table color-code will not work
                                    await MappingTool.EnlargeRenderRange(sLayer, pMapDisplayInfo.NodeField);
                                }
                            }

                            // Colour-code renderers derive their legend heading from the chosen display field.
                            if (bCreateRender)
                            {
                                // Subcatchment is tested first because it uses neither the node
                                // nor the link settings; isLink then covers every remaining type
                                // that IsNode rejects.
                                bool isSubcatchment = i == SewerAssetType.Subcatchment;
                                bool isLink = !isSubcatchment && !regInfo.IsNode((int)i, false);
                                string savedStyle = isSubcatchment ? pMapDisplayInfo.SubcatchSymbology
                                                               : isLink ? pMapDisplayInfo.LinkSymbology
                                                               : pMapDisplayInfo.NodeSymbology;
                                string field = isSubcatchment ? pMapDisplayInfo.SubcatchField
                                             : isLink ? pMapDisplayInfo.LinkField
                                             : pMapDisplayInfo.NodeField;
                                if (string.IsNullOrEmpty(savedStyle) && !string.IsNullOrEmpty(field))
                                {
                                    // The display name is looked up on the same SWMM class that
                                    // the alias step at the top of the loop chose for this type.
                                    Type assetType = isSubcatchment ? typeof(CyneTra.Core.SWMM.Subcatchment)
                                                                    : isLink ? typeof(CyneTra.Core.SWMM.Conduit)
                                                                             : typeof(CyneTra.Core.SWMM.Junction);
                                    await MappingTool.SetGeneratedLegendHeadingAsync(sLayer, ExtensionMethod.GetFieldDisplayName(assetType, field));
                                }
                            }

                            // We need to update time definition, otherwise time information does not work after add fields
                            if (bCreateRender)
                                LayerWrapper.SetTimeDefinition(false, sLayer, bShowTime);
                        }
                    }
                }

                // When no output was created, the method returns before the active step is
                // restored.
                if (!outputCreated)
                    return false;

                // Read last active time step result
                if (!pMapDisplayInfo.ShowCurrentTimeStepOnly)
                {
                    // After all steps are written, the map returns to the active step, or to step
                    // 0 when no step is active.
                    int nActiveTime = ModelWrapper.GetActiveTimeStep();
                    if (nActiveTime < 0)
                        nActiveTime = 0;

                    // For sewer, this reloads the active step after the all-steps writer loaded
                    // each step in turn; for water, it reloads the active step after the all-steps
                    // load done before writing. Its return value is not checked.
                    AssetModule.RefreshTimeStepOutput(nActiveTime, false);
                }

                // The confirmation names the display; a build without a name returns true without
                // any message.
                if (!string.IsNullOrEmpty(pMapDisplayInfo.Name))
                    ServiceModule.ShowMsg("Map '" + pMapDisplayInfo.Name + "' has been created.");

                return true;
            }
            catch (Exception ex)
            {
                // Only the exception's message is shown to the user before false is returned.
                ServiceModule.ShowMsg(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the unit text for a display field, or "" for fields without a unit. sField must
        /// not be null. A non-null pUnitInfos must hold at least two entries: [0] is the demand
        /// unit and [1] the flow unit. Only the Demand and Flow fields use them.
        /// </summary>
        public static string GetUnitLabel(string sField, Core.Water.FlowUnit nFlowUnit, Core.Water.PressureUnit nPressureUnit, UnitInfo[] pUnitInfos = null)
        {
            // sUnit stays '' for any field not listed in the switch, such as Status, Type or
            // FireSaftyRating, so those legends show no unit.
            string sUnit = "";
            // The Quality check runs before the switch, so any "Quality(...)" field is shown as a
            // percentage.
            if (sField.IndexOf("Quality(") >= 0)
            {
                sUnit = "%";
            }
            else if (sField.IndexOf("MSX (") >= 0)
            {
                // For 'MSX (A) - Max', GetMSXField gives 'A - Max', and GetMSXUnit looks up the
                // unit of species A in the active MSX model, giving '' when the species is not
                // found.
                string sMSXField = sField.GetMSXField();
                sUnit = sMSXField.GetMSXUnit();
            }
            else
                switch (sField)
                {
                    case "Demand":
                    case "MinDemand":
                    case "MaxDemand":
                    case "AvgDemand":
                        // The flow unit's enum name in lower case is the default, so GPM gives
                        // 'gpm'. A unit table, when one is passed, replaces it with the table's
                        // first entry.
                        sUnit = nFlowUnit.ToString().ToLower();
                        if (pUnitInfos != null)
                            sUnit = pUnitInfos[0].Unit;
                        break;
                    case "Flow":
                    case "MinFlow":
                    case "MaxFlow":
                    case "AvgFlow":
                        // Flow fields start from the same lower-cased flow unit name but take the
                        // unit table's second entry when a table is passed.
                        sUnit = nFlowUnit.ToString().ToLower();
                        if (pUnitInfos != null)
                            sUnit = pUnitInfos[1].Unit;
                        break;
                    case "Base Demand":
                    case "BaseDemand":
                    case "ImpactedDemand":
                    case "FireflowDmd":
                    case "AvailableFireflow":
                    case "MaxFFlow":
                    case "SurgeMaxFlow":
                    case "SurgeMinFlow":
                    case "SurgeAvgFlow":
                        // These fields never read the unit table, even when one is passed, so they
                        // always show the lower-cased flow unit name.
                        sUnit = nFlowUnit.ToString().ToLower();
                        break;
                    // Length and Elevation are grouped with the heads and headlosses, so all of
                    // them get the same ft or m label from the flow unit's ordinal.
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
                        // Flow-unit ordinals below 5 select US units and the rest metric units.
                        // For example, ordinal 1 gives "ft", "ft/s" and "in", while ordinal 6
                        // gives "m", "m/s" and "mm".
                        sUnit = ((int)nFlowUnit) < 5 ? "ft" : "m";
                        break;
                    case "Pressure":
                    case "FireResPressure":
                    case "MinPressure":
                    case "MaxPressure":
                    case "AvgPressure":
                    case "PressureDelta":
                    case "SurgeMaxPressure":
                    case "SurgeMinPressure":
                    case "SurgeAvgPressure":
                        // The pressure unit is shown as its enum name without lowercasing, unlike
                        // flow units.
                        sUnit = nPressureUnit.ToString();
                        break;
                    case "Velocity":
                    case "MinVelocity":
                    case "MaxVelocity":
                    case "AvgVelocity":
                    case "SurgeMaxVelocity":
                    case "SurgeMinVelocity":
                    case "SurgeAvgVelocity":
                        sUnit = ((int)nFlowUnit) < 5 ? "ft/s" : "m/s";
                        break;
                    case "Diameter":
                        // Diameter uses the smaller unit of each system, inches or millimetres,
                        // with the same ordinal split as length and velocity.
                        sUnit = ((int)nFlowUnit) < 5 ? "in" : "mm";
                        break;
                }
            return sUnit;
        }

        /// <summary>
        /// Shows or hides the "Flow Direction" layer, a second layer over Pipe_Output rendered by
        /// its FlowDirection field. Turning the display off hides the layer rather than removing
        /// it, so the next call reuses it.
        /// </summary>
        public static async void ShowFlowDirectionLayer(bool bIsWater, string sPath, Map pMap, MapDisplayInfo pMapDisplayInfo)
        {
            // All layer lookup, creation and renderer work runs inside QueuedTask.Run. bIsWater is
            // only passed on to SetTimeDefinition; the layer source always points into the
            // WaterNetwork dataset.
            await QueuedTask.Run(async () =>
            {
                AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
                // FeatureLayers to be rendered
                string sLayer = "Flow Direction";

                // FindLayers with true also searches inside group layers, so the layer is found
                // inside Twin Display; if several layers share the name, the first match is used.
                FeatureLayer layer =
                    pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                // With flow direction off, an existing layer is hidden and nothing else changes,
                // and no layer is created when none exists yet.
                if (!pMapDisplayInfo.ShowFlowDirection)
                {
                    if (layer != null)
                        layer.SetVisibility(false);
                    return;
                }
                else
                {
                    // A found layer is shown again and is still re-rendered further on, so a
                    // changed arrow size takes effect on it.
                    if (layer != null)
                        layer.SetVisibility(true);
                }

                if (layer == null)
                {
                    GroupLayer grouplayer = pMap.FindLayers("Twin Display", true).OfType<GroupLayer>().FirstOrDefault();
                    // The layer is added to the Twin Display group when that group exists, and to
                    // the map otherwise.
                    layer = LayerFactory.Instance.CreateLayer(
                        new Uri(sPath + "\\WaterNetwork\\Pipe_Output"), grouplayer != null ? (ILayerContainerEdit)grouplayer : pMap) as FeatureLayer;
                    // The new layer is renamed before SetTimeDefinition, which is given the layer
                    // by this name and would not find it under its default name.
                    layer.SetName(sLayer);
                    LayerWrapper.SetTimeDefinition(bIsWater, sLayer, !pMapDisplayInfo.ShowCurrentTimeStepOnly);
                }

                if (layer == null)
                    return;

                // Create a single ‘forward' flow symbol
                List<CIMUniqueValue> listUniqueValuesCat1 = new List<CIMUniqueValue>()
                        {
                                new CIMUniqueValue() { FieldValues =  new string[]{"1"} }
                        };
                // Value "1" draws the forward arrow and "-1" the backward arrow. FlowDirection 0
                // matches no class, and with UseDefaultSymbol off, pipes with no flow show no
                // arrow.
                CIMSymbolReference forwardSymbol = new CIMSymbolReference() { Symbol = MappingTool.GetFlowDirectionSymbol(true, pMapDisplayInfo.FlowArrowSize) };
                CIMUniqueValueClass uniqueValueClassCat1 = new CIMUniqueValueClass()
                {
                    Editable = true,
                    Label = "Forward",
                    Patch = PatchShape.Default,
                    Symbol = forwardSymbol,
                    Visible = true,
                    Values = listUniqueValuesCat1.ToArray()
                };

                List<CIMUniqueValue> listUniqueValuesCat2 = new List<CIMUniqueValue>()
                        {
                                new CIMUniqueValue() { FieldValues =  new string[]{"-1"} }
                        };
                // The backward class uses the same arrow size as the forward one, with the
                // direction flag set to false.
                CIMSymbolReference backwardSymbol = new CIMSymbolReference() { Symbol = MappingTool.GetFlowDirectionSymbol(false, pMapDisplayInfo.FlowArrowSize) };
                CIMUniqueValueClass uniqueValueClassCat2 = new CIMUniqueValueClass()
                {
                    Editable = true,
                    Label = "Backward",
                    Patch = PatchShape.Default,
                    Symbol = backwardSymbol,
                    Visible = true,
                    Values = listUniqueValuesCat2.ToArray()
                };
                // The forward class comes first in the only group, so it is listed before the
                // backward class.
                List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass>() { uniqueValueClassCat1, uniqueValueClassCat2 };
                CIMUniqueValueGroup uvg = new CIMUniqueValueGroup() { Classes = listUniqueValueClasses.ToArray() };

                List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup>() { uvg };
                // The renderer reads only FlowDirection, which the pipe writer sets to 1, 0 or -1
                // on every pipe row it writes.
                CIMUniqueValueRenderer uvr = new CIMUniqueValueRenderer()
                {
                    UseDefaultSymbol = false,
                    DefaultLabel = "Flow Direction",
                    Groups = listUniqueValueGroups.ToArray(),
                    Fields = new string[] { "FlowDirection" }
                };
                // SetRenderer replaces whatever renderer the layer had, so each call rebuilds both
                // arrow classes at the current FlowArrowSize.
                layer.SetRenderer(uvr);
                // The time definition is applied again after the renderer changes. Time is on only
                // in all-steps mode.
                LayerWrapper.SetTimeDefinition(bIsWater, sLayer, !pMapDisplayInfo.ShowCurrentTimeStepOnly);
            }, TaskCreationOptions.None);
        }

        // Create each Twin Display output features
        public static async Task<bool> CreateDigitalTwinOutputFeatures(MapDisplayInfo pMapDisplayInfo, string sPath, Map pMap, int nTimeStep = -1,
                                                                 int nNodeDecimal = 1, int nLinkDecimal = 1, int nSubcatchDecimal = 1, bool bForceAddField = false,
                                                                 string sNodeTrace = "", string sLinkTrace = "",
                                                                 string sNodeMSX = "", string sLinkMSX = "")
        {
            // With nTimeStep of 0 or more, each asset gets one row for that step; with -1, it gets
            // one row per output entry. An unknown saved-selection name fails the whole call.
            // Otherwise the method returns true even when single layers are skipped or removed.
            if (pMap == null)
                return false;

            // regInfo supplies the water or sewer switch, each type's layer name and the node or
            // link test used for every type in both loops.
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;

            SelectionInfo pSelInfo = null;
            // Without a saved selection, pSelInfo stays null and no per-type ID set is built in
            // the loops.
            if (!string.IsNullOrEmpty(pMapDisplayInfo.SavedSelection))
            {
                pSelInfo = AssetService.GetInstance().GetSelectionInfo(pMapDisplayInfo.SavedSelection);
                if (pSelInfo == null)
                {
                    ServiceModule.ShowMsg("Saved selection " + pMapDisplayInfo.SavedSelection + " is invalid.");
                    return false;
                }
            }

            if (regInfo.IsWater())
            {
                // The water model is read once here and used for every asset type in the loop,
                // including its node dictionary and asset lists.
                WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
                // The hydraulic step is used as seconds when the Time field is stamped.
                int nHydTimeStep = pWaterModel.OptionTime.GetHydraulicTimeStep();

                int nTotalStep = ModelWrapper.GetTimeStepCount();

                // bApplySelection reflects the current map selection and is separate from the
                // saved selection. When both are in use, an asset must pass both filters to get a
                // row.
                bool bApplySelection = await AssetModule.HasSelectionAsync(AssetIDType.All);

                // Summary selections such as "X - Min" have no per-step series. For them the
                // temporal key is blanked, so the all-steps loops below never write MSX.
                string sMSXNodeTempoFldKey = sNodeMSX;
                if (!string.IsNullOrEmpty(sMSXNodeTempoFldKey) &&
                    sMSXNodeTempoFldKey.IndexOf(" - ") >= 0)
                    sMSXNodeTempoFldKey = "";

                string sMSXLinkTempoFldKey = sLinkMSX;
                if (!string.IsNullOrEmpty(sMSXLinkTempoFldKey) &&
                    sMSXLinkTempoFldKey.IndexOf(" - ") >= 0)
                    sMSXLinkTempoFldKey = "";

                // QueuedTask.Run is awaited with an async lambda, so the method returns only after
                // the lambda's own awaits, the field checks and selection filters, have finished
                // and every type has been written.
                await QueuedTask.Run(async () =>
                {
                    // Create new group layer and move it to top if it is not exist
                    GroupLayer grouplayer = pMap.FindLayers("Twin Display", true).OfType<GroupLayer>().FirstOrDefault();
                    // The group layer is created only once and moved to index 0, the top of the
                    // map contents. An existing group is only made visible again.
                    if (grouplayer == null)
                    {
                        GroupLayerCreationParams groupCreateParams = new GroupLayerCreationParams() { Name = "Twin Display" };
                        grouplayer = LayerFactory.Instance.CreateLayer<GroupLayer>(groupCreateParams, pMap);
                        pMap.MoveLayer(grouplayer, 0);
                    }
                    else
                    {
                        grouplayer.SetVisibility(true);
                    }

                    // The node dictionary is built once and reused by InsertNodePoints for the
                    // shape of every pump, valve and pipe.
                    Dictionary<string, Node> pNodeDict = pWaterModel.GetNodeDictionary(false);
                    // Link output: pipe, valve, pump; node output: reservoir, tank, junction
                    for (WaterAssetType i = WaterAssetType.Pipe; i >= WaterAssetType.Junction; i--)
                    {
                        // The layer name is built exactly as in the renderer loop of
                        // CreateDigitalTwinMapDisplay, which finds these layers by name only.
                        string sLayer = regInfo.LayerMappingInfo((int)i).LayerName + " Output";
                        FeatureLayer layer =
                            pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                        // A water node type is skipped when neither a node field nor a node
                        // symbology is chosen, and its layer is only hidden, not removed.
                        if ((i == WaterAssetType.Junction ||
                             i == WaterAssetType.Tank ||
                             i == WaterAssetType.Reservoir) &&
                            string.IsNullOrEmpty(pMapDisplayInfo.NodeField) &&
                            string.IsNullOrEmpty(pMapDisplayInfo.NodeSymbology))
                        {
                            if (layer != null)
                                layer.SetVisibility(false);
                            continue;
                        }

                        // Pipe output is still built when only flow direction is shown. The Flow
                        // Direction layer draws from this same Pipe_Output feature class.
                        if (i == WaterAssetType.Pipe &&
                            string.IsNullOrEmpty(pMapDisplayInfo.LinkField) &&
                            string.IsNullOrEmpty(pMapDisplayInfo.LinkSymbology) &&
                            !pMapDisplayInfo.ShowFlowDirection)
                        {
                            if (layer != null)
                                layer.SetVisibility(false);
                            continue;
                        }
                        else if ((i == WaterAssetType.Pump ||
                             i == WaterAssetType.Valve) &&
                            string.IsNullOrEmpty(pMapDisplayInfo.LinkField) &&
                            string.IsNullOrEmpty(pMapDisplayInfo.LinkSymbology))
                        {
                            // Pumps and valves are skipped when no link field or link symbology is
                            // chosen; the flow-direction exception applies only to pipes.
                            if (layer != null)
                                layer.SetVisibility(false);
                            continue;
                        }

                        // Types with no assets in the model have their layer removed rather than
                        // hidden.
                        if (!pWaterModel.HasAssets(i))
                        {
                            if (layer != null)
                                pMap.RemoveLayer(layer);
                            continue;
                        }

                        // pAssetIDSet stays null without a saved selection, and a null set means
                        // the row loops apply no saved-selection filter.
                        HashSet<string> pAssetIDSet = null;
                        // A saved selection that lists no IDs for this type removes the layer as
                        // well.
                        if (pSelInfo != null)
                        {
                            pAssetIDSet = pSelInfo.GetAssetIDs((int)i);
                            if (pAssetIDSet == null ||
                                pAssetIDSet.Count < 1)
                            {
                                if (layer != null)
                                    pMap.RemoveLayer(layer);
                                continue;
                            }
                        }
                        // The layer source is built from the asset type name; Pipe gives
                        // "<gdb>\WaterNetwork\Pipe_Output". The " Output" suffix on the layer name
                        // is what later lookups and SaveSymbology search for.
                        if (layer == null)
                        {
                            layer = LayerFactory.Instance.CreateLayer(
                                     new Uri(sPath + "\\WaterNetwork\\" + i.ToString() + "_Output"), grouplayer != null ? (ILayerContainerEdit)grouplayer : pMap) as FeatureLayer;
                            // SetName gives the new layer the ' Output' name that the renderer
                            // loop, ShowFlowDirectionLayer and SaveSymbology all rely on.
                            layer.SetName(sLayer);
                        }

                        if (layer == null)
                        {
                            ServiceModule.ShowMsg("Could not find Layer '" + sLayer + "'.");
                            continue;
                        }

                        // When a saved symbology is chosen, the display-field check below is
                        // skipped.
                        bool bApplySimbology = regInfo.IsNode((int)i, false) ?
                                               !string.IsNullOrEmpty(pMapDisplayInfo.NodeSymbology) :
                                               !string.IsNullOrEmpty(pMapDisplayInfo.LinkSymbology);

                        if (!bApplySimbology)
                        {
                            string sDisplayField = regInfo.IsNode((int)i, false) ? pMapDisplayInfo.NodeField :
                                                                                pMapDisplayInfo.LinkField;
                            // GetQualityField maps 'Quality (N1)' to Quality and 'MSX (A)' to MSX,
                            // so the check looks for the column the value is written to, not for
                            // the display name.
                            sDisplayField = sDisplayField.GetQualityField();

                            // If the display column is missing, junction and pipe layers may get a
                            // new Double column when bForceAddField is set. Any other type, or a
                            // failed add, removes the layer and skips the type.
                            if (await LayerWrapper.FindFieldAsync(layer, sDisplayField) < 0)
                            {
                                if (bForceAddField && (i == WaterAssetType.Junction || i == WaterAssetType.Pipe))
                                {
                                    // AddValueField adds a Double column with length 60 to the
                                    // layer's table before any rows are written in this run.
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

                        FeatureClass pFeatureClass = layer.GetFeatureClass();
                        // A layer whose feature class cannot be opened is left in the map and only
                        // reported; its type gets no rows.
                        if (pFeatureClass == null)
                        {
                            ServiceModule.ShowMsg("Layer '" + sLayer + "' is invalid. Please remove it from the ArcGIS Pro Contents pane.");
                            continue;
                        }

                        // Clear layer
                        pFeatureClass.DeleteRows(new QueryFilter());

                        // All rows were deleted just above, so each run rebuilds the class from
                        // scratch. If a selection below leaves no assets of this type, the layer
                        // stays in the map but holds no features.
                        using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                        {
                            // The insert cursor and this single row buffer serve every row of the
                            // layer. Each asset overwrites only the columns it sets, and every
                            // other column keeps what the previous row left in it.
                            using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                            {
                                Dictionary<string, ElementInfo> pElmInfos = null;
                                TableInfo pTableInfo = null;
                                // Info-table values are added only when the table defines fields.
                                // An empty ElmInfos is passed on as null.
                                if (regInfo.InforTableEnable)
                                {
                                    // The info table is looked up by asset-type number; a table
                                    // with no fields adds nothing to the rows.
                                    InfoTable pInfoTable = ModelService.GetInstance().GetInfoTable((int)i);
                                    if (pInfoTable != null &&
                                        pInfoTable.TableInfo != null &&
                                        pInfoTable.TableInfo.Fields != null &&
                                        pInfoTable.TableInfo.Fields.Count > 0)
                                    {
                                        pTableInfo = pInfoTable.TableInfo;
                                        if (pInfoTable.ElmInfos.Count > 0)
                                            pElmInfos = pInfoTable.ElmInfos;
                                    }
                                }
                                // Each case reads the matching model list, applies the map
                                // selection, then writes attributes, the shape and info-table
                                // values, followed by one or more result rows per asset.
                                switch (i)
                                {
                                    case WaterAssetType.Junction:
                                        // pJunctionList starts as the model's own list; Join
                                        // builds a new list, so filtering never changes the
                                        // model's list.
                                        List<Junction> pJunctionList = pWaterModel.Junctions;
                                        bool bHasJunctions = pJunctionList != null &&
                                                             pJunctionList.Count > 0;
                                        if (bApplySelection && bHasJunctions)
                                        {
                                            // With an active map selection, only assets whose IDs
                                            // are in the filter are kept, and an empty filter
                                            // writes no junctions at all. Join keeps the model
                                            // list's order and repeats an asset once for each
                                            // duplicate ID in the filter.
                                            List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)i);

                                            if (pSelectionFilter != null &&
                                                pSelectionFilter.Count > 0)
                                            {
                                                // For example, model junctions J1, J2, J3 with
                                                // filter IDs 'J2', 'J1' give J1, J2: the model order
                                                // is kept and J3 is dropped.
                                                pJunctionList = pJunctionList.Join(pSelectionFilter,
                                                                         up => up.AssetId,
                                                                         id => id,
                                                                         (up, id) => up).ToList();
                                                bHasJunctions = pJunctionList.Count > 0;
                                            }
                                            else
                                                bHasJunctions = false;
                                        }

                                        if (bHasJunctions)
                                        {
                                            foreach (Junction item in pJunctionList)
                                            {
                                                // An asset must be active and, when a saved
                                                // selection is set, also listed in it.
                                                if (!item.Active)
                                                    continue;
                                                if (pAssetIDSet != null &&
                                                    !pAssetIDSet.Contains(item.AssetId))
                                                    continue;

                                                rowBuffer["AssetID"] = item.AssetId;
                                                // Math.Round rounds half to even and accepts 0 to 15
                                                // decimals, so 2.5 at 0 decimals gives 2, and a
                                                // count outside that range throws. Columns set here
                                                // without a FindField check must exist in the output
                                                // schema.
                                                rowBuffer["Elevation"] = Math.Round(item.Elevation, nNodeDecimal);
                                                rowBuffer["BaseDemand"] = Math.Round(item.BaseDemand, nNodeDecimal);
                                                // InitQuality and FireSaftyRating are copied without
                                                // rounding, unlike Elevation and BaseDemand, which
                                                // use the node decimals.
                                                rowBuffer["InitQuality"] = item.InitQuality;
                                                rowBuffer["FireSaftyRating"] = item.FireSaftyRating;
                                                // Optional columns are filled only when this
                                                // geodatabase has them, so schemas without them
                                                // still work.
                                                if (rowBuffer.FindField("FFZone") >= 0)
                                                    rowBuffer["FFZone"] = item.FFZone;
                                                // StaticPressure is copied unrounded, while the
                                                // fire-flow demand, pressures and flows that follow
                                                // are rounded to the node decimals.
                                                if (rowBuffer.FindField("StaticPressure") >= 0)
                                                    rowBuffer["StaticPressure"] = item.StaticPress;
                                                if (rowBuffer.FindField("FireflowDmd") >= 0)
                                                    rowBuffer["FireflowDmd"] = Math.Round(item.FireflowDemand, nNodeDecimal);
                                                if (rowBuffer.FindField("FireResPressure") >= 0)
                                                    rowBuffer["FireResPressure"] = Math.Round(item.ResPress, nNodeDecimal);
                                                if (rowBuffer.FindField("AvailableFireflow") >= 0)
                                                    rowBuffer["AvailableFireflow"] = Math.Round(item.FireAvailableFlow, nNodeDecimal);
                                                // SatisfyRequire, CJnt and CPipe are copied as they
                                                // are, only when the schema has each column.
                                                if (rowBuffer.FindField("SatisfyRequire") >= 0)
                                                    rowBuffer["SatisfyRequire"] = item.SatisfyRequire;
                                                if (rowBuffer.FindField("FFPercent") >= 0)
                                                    rowBuffer["FFPercent"] = Math.Round(item.FFPercent, nNodeDecimal);
                                                if (rowBuffer.FindField("CJnt") >= 0)
                                                    rowBuffer["CJnt"] = item.CJnt;
                                                if (rowBuffer.FindField("CPressure") >= 0)
                                                    rowBuffer["CPressure"] = Math.Round(item.CPress, nNodeDecimal);
                                                if (rowBuffer.FindField("CPipe") >= 0)
                                                    rowBuffer["CPipe"] = item.CPipe;
                                                if (rowBuffer.FindField("CVelocity") >= 0)
                                                    rowBuffer["CVelocity"] = Math.Round(item.CVel, nNodeDecimal);
                                                // A missing fire-flow maximum is stored as 0.
                                                if (rowBuffer.FindField("MaxFFlow") >= 0)
                                                    rowBuffer["MaxFFlow"] = Math.Round(item.MFFlow.HasValue ? (float)item.MFFlow.Value : 0f, nNodeDecimal);
                                                if (rowBuffer.FindField("MaxFFCritialPressure") >= 0)
                                                    rowBuffer["MaxFFCritialPressure"] = Math.Round(item.MaxFFCPress, nNodeDecimal);
                                                if (rowBuffer.FindField("MaxFFCriticalVel") >= 0)
                                                    rowBuffer["MaxFFCriticalVel"] = Math.Round(item.MaxFFCVel, nNodeDecimal);
                                                if (rowBuffer.FindField("MinPressTime") >= 0)
                                                    rowBuffer["MinPressTime"] = item.MinPressTime;
                                                if (rowBuffer.FindField("MaxVelTime") >= 0)
                                                    rowBuffer["MaxVelTime"] = item.MaxVelTime;
                                                // A missing isolation pressure change is stored as
                                                // 0, the same way a missing fire-flow maximum is.
                                                if (rowBuffer.FindField("IsolationChange") >= 0)
                                                    rowBuffer["IsolationChange"] = Math.Round(item.IsolatePressChange.HasValue ? (double)item.IsolatePressChange.Value : 0d, nNodeDecimal);
                                                // Junction summary indices are read as follows: 0/1
                                                // demand, 2/3 head, 4/5 pressure, 6/7 quality (each
                                                // as min/max), then 8 to 11 for the averages in the
                                                // same order.
                                                rowBuffer["MinDemand"] = Math.Round(item.GetSummaryValue(0), nNodeDecimal);
                                                rowBuffer["MaxDemand"] = Math.Round(item.GetSummaryValue(1), nNodeDecimal);
                                                if (rowBuffer.FindField("AvgDemand") >= 0)
                                                    rowBuffer["AvgDemand"] = Math.Round(item.GetSummaryValue(8), nNodeDecimal);
                                                rowBuffer["MinHead"] = Math.Round(item.GetSummaryValue(2), nNodeDecimal);
                                                rowBuffer["MaxHead"] = Math.Round(item.GetSummaryValue(3), nNodeDecimal);
                                                if (rowBuffer.FindField("AvgHead") >= 0)
                                                    rowBuffer["AvgHead"] = Math.Round(item.GetSummaryValue(9), nNodeDecimal);

                                                // PressureDelta is the spread of the summary
                                                // pressures, rounded after subtracting. For example,
                                                // max 72.46 and min 48.13 give 24.33.
                                                double rMaxPess = item.GetSummaryValue(5);
                                                double rMinPress = item.GetSummaryValue(4);
                                                double rPressDelta = rMaxPess - rMinPress;
                                                rowBuffer["MinPressure"] = Math.Round(rMinPress, nNodeDecimal);
                                                rowBuffer["MaxPressure"] = Math.Round(rMaxPess, nNodeDecimal);
                                                if (rowBuffer.FindField("AvgPressure") >= 0)
                                                    rowBuffer["AvgPressure"] = Math.Round(item.GetSummaryValue(10), nNodeDecimal);
                                                if (rowBuffer.FindField("PressureDelta") >= 0)
                                                    rowBuffer["PressureDelta"] = Math.Round(rPressDelta, nNodeDecimal);

                                                rowBuffer["MinQuality"] = Math.Round(item.GetSummaryValue(6), nNodeDecimal);
                                                rowBuffer["MaxQuality"] = Math.Round(item.GetSummaryValue(7), nNodeDecimal);
                                                if (rowBuffer.FindField("AvgQuality") >= 0)
                                                    rowBuffer["AvgQuality"] = Math.Round(item.GetSummaryValue(11), nNodeDecimal);

                                                // Each surge pressure is derived from the matching
                                                // surge head through item.GetPressure and rounded
                                                // with the same node decimals as the head.
                                                if (rowBuffer.FindField("SurgeMaxHead") >= 0)
                                                    rowBuffer["SurgeMaxHead"] = item.SMaxHead.Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeMaxPressure") >= 0)
                                                    rowBuffer["SurgeMaxPressure"] = item.GetPressure(item.SMaxHead).Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeMinHead") >= 0)
                                                    rowBuffer["SurgeMinHead"] = item.SMinHead.Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeMinPressure") >= 0)
                                                    rowBuffer["SurgeMinPressure"] = item.GetPressure(item.SMinHead).Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeAvgHead") >= 0)
                                                    rowBuffer["SurgeAvgHead"] = item.SAvgHead.Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeAvgPressure") >= 0)
                                                    rowBuffer["SurgeAvgPressure"] = item.GetPressure(item.SAvgHead).Round(nNodeDecimal);

                                                // Each junction row gets a point built from the
                                                // model's X and Y; the same point is used for every
                                                // time row of the junction.
                                                rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(item.X, item.Y);

                                                // Update info table fields if any
                                                GISTools.UpdateInfoTableFields(item.AssetId, pElmInfos, pTableInfo,
                                                                               rowBuffer);

                                                if (item.Output != null &&
                                                    item.Output.Count > 0)
                                                {
                                                    // nCount is the number of output entries; only the
                                                    // all-steps branch loops over it, while the
                                                    // current-step branch reads the first entry.
                                                    int nCount = item.Output.Count;
                                                    if (nTimeStep >= 0)
                                                    {
                                                        // Times count from today's midnight, not from a
                                                        // simulation date. With a 3600 s hydraulic step,
                                                        // step 5 is stamped today at 05:00. In this mode
                                                        // only the first Output entry is written, under the
                                                        // time of nTimeStep. The cast to double makes the
                                                        // product a double, so a large step count cannot
                                                        // overflow int.
                                                        rowBuffer["Time"] = DateTime.Now.Date.AddSeconds((double)nHydTimeStep * nTimeStep);
                                                        rowBuffer["Demand"] = Math.Round(item.Output[0]["Demand"], nNodeDecimal);
                                                        rowBuffer["Head"] = Math.Round(item.Output[0]["Head"], nNodeDecimal);
                                                        rowBuffer["Pressure"] = Math.Round(item.Output[0]["Pressure"], nNodeDecimal);

                                                        // Quality (source trace)
                                                        if (!string.IsNullOrEmpty(sNodeTrace))
                                                        {
                                                            // With a trace node chosen, Quality is read from
                                                            // TraceOutput under that node's name instead of from
                                                            // the output entry.
                                                            if (item.TraceOutput != null &&
                                                                item.TraceOutput.ContainsKey(sNodeTrace))
                                                            {
                                                                rowBuffer["Quality"] = Math.Round(item.TraceOutput[sNodeTrace], nNodeDecimal);
                                                            }
                                                        }
                                                        else
                                                            rowBuffer["Quality"] = Math.Round(item.Output[0]["Quality"], nNodeDecimal);

                                                        // MSX
                                                        if (!string.IsNullOrEmpty(sNodeMSX))
                                                        {
                                                            // sKey starts as the whole MSX selection and is cut
                                                            // down to the species name only for a summary
                                                            // selection.
                                                            string sKey = sNodeMSX;
                                                            if (sNodeMSX.IndexOf(" - ") >= 0)
                                                            {
                                                                // A " - " in the MSX selection marks a summary
                                                                // value. "Species - Max" looks up key "Species" in
                                                                // MsxSummary and writes Item2; Item1 is the Min and
                                                                // Item3 the Avg. Any other suffix, or a missing key
                                                                // or column, writes nothing.
                                                                sKey = sNodeMSX.GetFirstToken(" - ");
                                                                if (item.MsxSummary != null && item.MsxSummary.ContainsKey(sKey) &&
                                                                    rowBuffer.FindField("MSX") >= 0)
                                                                {
                                                                    if (sNodeMSX.IndexOf(" - Min") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item1, nNodeDecimal);
                                                                    else if (sNodeMSX.IndexOf(" - Max") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item2, nNodeDecimal);
                                                                    else if (sNodeMSX.IndexOf(" - Avg") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item3, nNodeDecimal);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Without a suffix, the selection is itself the key
                                                                // into this asset's current MSX results. A missing
                                                                // key writes nothing.
                                                                Dictionary<string, double> pMsxResults = item.GetMSXResults();

                                                                if (pMsxResults != null && pMsxResults.ContainsKey(sKey))
                                                                {
                                                                    if (rowBuffer.FindField("MSX") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(pMsxResults[sKey], nNodeDecimal);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // MSX is cleared here because one row buffer is
                                                            // reused for every insert on this layer. Without it,
                                                            // the previous asset's MSX value would be written
                                                            // again for this one.
                                                            if (rowBuffer.FindField("MSX") >= 0)
                                                                rowBuffer["MSX"] = null;
                                                        }
                                                        // Current-step mode inserts exactly one row for this
                                                        // junction.
                                                        insertCursor.Insert(rowBuffer);
                                                    }
                                                    else
                                                    {
                                                        // Time, Demand, Head, Pressure, Quality, MSX
                                                        int nMSXFldIndex = -1;
                                                        int nMsxCount = 0;
                                                        List<Dictionary<string, double>> pMsxResults = null;
                                                        if (!string.IsNullOrEmpty(sMSXNodeTempoFldKey))
                                                        {
                                                            nMSXFldIndex = rowBuffer.FindField("MSX");
                                                            pMsxResults = item.MsxResults;
                                                            if (pMsxResults != null)
                                                                nMsxCount = pMsxResults.Count;
                                                        }

                                                        for (int j = 0; j < nCount; j++)
                                                        {
                                                            // Each output entry gets its own row, stamped j
                                                            // hydraulic steps after today's midnight. For
                                                            // example, 24 entries at 3600 s give rows from 00:00
                                                            // to 23:00, and all of them share the asset's
                                                            // attributes and shape.
                                                            rowBuffer["Time"] = DateTime.Now.Date.AddSeconds((double)nHydTimeStep * j);
                                                            rowBuffer["Demand"] = Math.Round(item.Output[j]["Demand"], nNodeDecimal);
                                                            rowBuffer["Head"] = Math.Round(item.Output[j]["Head"], nNodeDecimal);
                                                            rowBuffer["Pressure"] = Math.Round(item.Output[j]["Pressure"], nNodeDecimal);
                                                            // In all-steps mode Quality always comes from the
                                                            // output entry; the trace node is used only in
                                                            // current-step mode.
                                                            rowBuffer["Quality"] = Math.Round(item.Output[j]["Quality"], nNodeDecimal);
                                                            // MSX
                                                            if (nMSXFldIndex >= 0 && nMsxCount > j)
                                                            {
                                                                // An MSX series may be shorter than Output. The
                                                                // nMsxCount guard stops the index at the end of the
                                                                // MSX list.
                                                                rowBuffer["MSX"] = Math.Round(pMsxResults[j][sMSXNodeTempoFldKey], nNodeDecimal);
                                                            }

                                                            // Each pass inserts one row. The asset's attributes
                                                            // and shape stay in the buffer, so only Time and the
                                                            // result columns change from one row to the next.
                                                            insertCursor.Insert(rowBuffer);
                                                        }

                                                        pMsxResults = null;
                                                    }
                                                }
                                                else
                                                {
                                                    // An asset without results still gets one row, with
                                                    // no time and zero values. The zeros also keep the
                                                    // previous junction's results from being written
                                                    // again through the shared buffer.
                                                    rowBuffer["Time"] = null;
                                                    rowBuffer["Demand"] = 0;
                                                    rowBuffer["Head"] = 0;
                                                    rowBuffer["Pressure"] = 0;
                                                    rowBuffer["Quality"] = 0;
                                                    insertCursor.Insert(rowBuffer);
                                                }
                                            }
                                        }
                                        break;
                                    case WaterAssetType.Tank:
                                        // Tanks go through the same map-selection steps as
                                        // junctions before their rows are written.
                                        List<Tank> pTankList = pWaterModel.Tanks;
                                        bool bHasTanks = pTankList != null &&
                                                         pTankList.Count > 0;
                                        if (bApplySelection && bHasTanks)
                                        {
                                            List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)i);

                                            if (pSelectionFilter != null &&
                                                pSelectionFilter.Count > 0)
                                            {
                                                pTankList = pTankList.Join(pSelectionFilter,
                                                                         up => up.AssetId,
                                                                         id => id,
                                                                         (up, id) => up).ToList();
                                                bHasTanks = pTankList.Count > 0;
                                            }
                                            else
                                                bHasTanks = false;
                                        }
                                        if (bHasTanks)
                                        {
                                            // Tanks follow the junction rules for selection,
                                            // activity and time rows. A tank without results still
                                            // gets one row with its attributes and location.
                                            foreach (Tank item in pTankList)
                                            {
                                                if (!item.Active)
                                                    continue;
                                                if (pAssetIDSet != null &&
                                                    !pAssetIDSet.Contains(item.AssetId))
                                                    continue;

                                                rowBuffer["AssetID"] = item.AssetId;
                                                rowBuffer["Elevation"] = Math.Round(item.Elevation, nNodeDecimal);
                                                // Tank rows add Diameter, rounded to the node
                                                // decimals, and InitLevel, copied as is; no demand
                                                // or summary values are set for tanks.
                                                rowBuffer["Diameter"] = Math.Round(item.Diameter, nNodeDecimal);
                                                rowBuffer["InitLevel"] = item.InitLevel;
                                                rowBuffer["InitQuality"] = item.InitQuality;

                                                if (rowBuffer.FindField("SurgeMaxHead") >= 0)
                                                    rowBuffer["SurgeMaxHead"] = item.SMaxHead.Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeMaxPressure") >= 0)
                                                    rowBuffer["SurgeMaxPressure"] = item.GetPressure(item.SMaxHead).Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeMinHead") >= 0)
                                                    rowBuffer["SurgeMinHead"] = item.SMinHead.Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeMinPressure") >= 0)
                                                    rowBuffer["SurgeMinPressure"] = item.GetPressure(item.SMinHead).Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeAvgHead") >= 0)
                                                    rowBuffer["SurgeAvgHead"] = item.SAvgHead.Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeAvgPressure") >= 0)
                                                    rowBuffer["SurgeAvgPressure"] = item.GetPressure(item.SAvgHead).Round(nNodeDecimal);

                                                rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(item.X, item.Y);

                                                // Update info table fields if any
                                                GISTools.UpdateInfoTableFields(item.AssetId, pElmInfos, pTableInfo,
                                                                               rowBuffer);

                                                if (item.Output != null &&
                                                    item.Output.Count > 0)
                                                {
                                                    int nCount = item.Output.Count;
                                                    if (nTimeStep >= 0)
                                                    {
                                                        rowBuffer["Time"] = DateTime.Now.Date.AddSeconds((double)nHydTimeStep * nTimeStep);
                                                        // Tanks store Flow where junctions store Demand,
                                                        // read from the output entry's Flow value.
                                                        rowBuffer["Flow"] = Math.Round(item.Output[0]["Flow"], nNodeDecimal);
                                                        rowBuffer["Head"] = Math.Round(item.Output[0]["Head"], nNodeDecimal);
                                                        rowBuffer["Pressure"] = Math.Round(item.Output[0]["Pressure"], nNodeDecimal);

                                                        // Quality (source trace)
                                                        if (!string.IsNullOrEmpty(sNodeTrace))
                                                        {
                                                            if (item.TraceOutput != null &&
                                                                item.TraceOutput.ContainsKey(sNodeTrace))
                                                            {
                                                                rowBuffer["Quality"] = Math.Round(item.TraceOutput[sNodeTrace], nNodeDecimal);
                                                            }
                                                        }
                                                        else
                                                            rowBuffer["Quality"] = Math.Round(item.Output[0]["Quality"], nNodeDecimal);

                                                        // MSX
                                                        if (!string.IsNullOrEmpty(sNodeMSX))
                                                        {
                                                            string sKey = sNodeMSX;
                                                            if (sNodeMSX.IndexOf(" - ") >= 0)
                                                            {
                                                                sKey = sNodeMSX.GetFirstToken(" - ");
                                                                if (item.MsxSummary != null && item.MsxSummary.ContainsKey(sKey) &&
                                                                    rowBuffer.FindField("MSX") >= 0)
                                                                {
                                                                    if (sNodeMSX.IndexOf(" - Min") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item1, nNodeDecimal);
                                                                    else if (sNodeMSX.IndexOf(" - Max") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item2, nNodeDecimal);
                                                                    else if (sNodeMSX.IndexOf(" - Avg") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item3, nNodeDecimal);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                Dictionary<string, double> pMsxResults = item.GetMSXResults();

                                                                if (pMsxResults != null && pMsxResults.ContainsKey(sKey))
                                                                {
                                                                    if (rowBuffer.FindField("MSX") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(pMsxResults[sKey], nNodeDecimal);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (rowBuffer.FindField("MSX") >= 0)
                                                                rowBuffer["MSX"] = null;
                                                        }
                                                        insertCursor.Insert(rowBuffer);
                                                    }
                                                    else
                                                    {
                                                        // Time, Flow, Head, Pressure, Quality, MSX
                                                        int nMSXFldIndex = -1;
                                                        int nMsxCount = 0;
                                                        List<Dictionary<string, double>> pMsxResults = null;
                                                        if (!string.IsNullOrEmpty(sMSXNodeTempoFldKey))
                                                        {
                                                            nMSXFldIndex = rowBuffer.FindField("MSX");
                                                            pMsxResults = item.MsxResults;
                                                            if (pMsxResults != null)
                                                                nMsxCount = pMsxResults.Count;
                                                        }

                                                        for (int j = 0; j < nCount; j++)
                                                        {
                                                            rowBuffer["Time"] = DateTime.Now.Date.AddSeconds((double)nHydTimeStep * j);
                                                            rowBuffer["Flow"] = Math.Round(item.Output[j]["Flow"], nNodeDecimal);
                                                            rowBuffer["Head"] = Math.Round(item.Output[j]["Head"], nNodeDecimal);
                                                            rowBuffer["Pressure"] = Math.Round(item.Output[j]["Pressure"], nNodeDecimal);
                                                            rowBuffer["Quality"] = Math.Round(item.Output[j]["Quality"], nNodeDecimal);
                                                            // MSX
                                                            if (nMSXFldIndex >= 0 && nMsxCount > j)
                                                            {
                                                                rowBuffer["MSX"] = Math.Round(pMsxResults[j][sMSXNodeTempoFldKey], nNodeDecimal);
                                                            }

                                                            insertCursor.Insert(rowBuffer);
                                                        }

                                                        pMsxResults = null;
                                                    }
                                                }
                                                else
                                                {
                                                    // A tank without results gets zero Flow, Head,
                                                    // Pressure and Quality and no time, in one row.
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
                                    case WaterAssetType.Reservoir:
                                        // Reservoirs go through the same map-selection steps as
                                        // junctions and tanks.
                                        List<Reservoir> pResList = pWaterModel.Reservoirs;
                                        bool bHasRes = pResList != null &&
                                                       pResList.Count > 0;
                                        if (bApplySelection && bHasRes)
                                        {
                                            List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)i);

                                            if (pSelectionFilter != null &&
                                                pSelectionFilter.Count > 0)
                                            {
                                                pResList = pResList.Join(pSelectionFilter,
                                                                         up => up.AssetId,
                                                                         id => id,
                                                                         (up, id) => up).ToList();
                                                bHasRes = pResList.Count > 0;
                                            }
                                            else
                                                bHasRes = false;
                                        }
                                        if (bHasRes)
                                        {
                                            // Reservoirs follow the same row rules as tanks.
                                            foreach (Reservoir item in pResList)
                                            {
                                                if (!item.Active)
                                                    continue;
                                                if (pAssetIDSet != null &&
                                                    !pAssetIDSet.Contains(item.AssetId))
                                                    continue;

                                                rowBuffer["AssetID"] = item.AssetId;
                                                // Besides AssetID, the shape and info-table values,
                                                // reservoir rows get only Elevation, InitQuality and
                                                // the surge values before their results.
                                                rowBuffer["Elevation"] = Math.Round(item.Elevation, nNodeDecimal);
                                                rowBuffer["InitQuality"] = item.InitQuality;

                                                if (rowBuffer.FindField("SurgeMaxHead") >= 0)
                                                    rowBuffer["SurgeMaxHead"] = item.SMaxHead.Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeMaxPressure") >= 0)
                                                    rowBuffer["SurgeMaxPressure"] = item.GetPressure(item.SMaxHead).Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeMinHead") >= 0)
                                                    rowBuffer["SurgeMinHead"] = item.SMinHead.Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeMinPressure") >= 0)
                                                    rowBuffer["SurgeMinPressure"] = item.GetPressure(item.SMinHead).Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeAvgHead") >= 0)
                                                    rowBuffer["SurgeAvgHead"] = item.SAvgHead.Round(nNodeDecimal);
                                                if (rowBuffer.FindField("SurgeAvgPressure") >= 0)
                                                    rowBuffer["SurgeAvgPressure"] = item.GetPressure(item.SAvgHead).Round(nNodeDecimal);

                                                rowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(item.X, item.Y);

                                                // Update info table fields if any
                                                GISTools.UpdateInfoTableFields(item.AssetId, pElmInfos, pTableInfo,
                                                                               rowBuffer);

                                                if (item.Output != null &&
                                                    item.Output.Count > 0)
                                                {
                                                    int nCount = item.Output.Count;
                                                    if (nTimeStep >= 0)
                                                    {
                                                        rowBuffer["Time"] = DateTime.Now.Date.AddSeconds((double)nHydTimeStep * nTimeStep);
                                                        rowBuffer["Flow"] = Math.Round(item.Output[0]["Flow"], nNodeDecimal);
                                                        rowBuffer["Head"] = Math.Round(item.Output[0]["Head"], nNodeDecimal);
                                                        rowBuffer["Pressure"] = Math.Round(item.Output[0]["Pressure"], nNodeDecimal);

                                                        // Quality (source trace)
                                                        if (!string.IsNullOrEmpty(sNodeTrace))
                                                        {
                                                            if (item.TraceOutput != null &&
                                                                item.TraceOutput.ContainsKey(sNodeTrace))
                                                            {
                                                                rowBuffer["Quality"] = Math.Round(item.TraceOutput[sNodeTrace], nNodeDecimal);
                                                            }
                                                        }
                                                        else
                                                            rowBuffer["Quality"] = Math.Round(item.Output[0]["Quality"], nNodeDecimal);

                                                        // MSX
                                                        if (!string.IsNullOrEmpty(sNodeMSX))
                                                        {
                                                            string sKey = sNodeMSX;
                                                            if (sNodeMSX.IndexOf(" - ") >= 0)
                                                            {
                                                                sKey = sNodeMSX.GetFirstToken(" - ");
                                                                if (item.MsxSummary != null && item.MsxSummary.ContainsKey(sKey) &&
                                                                    rowBuffer.FindField("MSX") >= 0)
                                                                {
                                                                    if (sNodeMSX.IndexOf(" - Min") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item1, nNodeDecimal);
                                                                    else if (sNodeMSX.IndexOf(" - Max") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item2, nNodeDecimal);
                                                                    else if (sNodeMSX.IndexOf(" - Avg") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item3, nNodeDecimal);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                Dictionary<string, double> pMsxResults = item.GetMSXResults();

                                                                if (pMsxResults != null && pMsxResults.ContainsKey(sKey))
                                                                {
                                                                    if (rowBuffer.FindField("MSX") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(pMsxResults[sKey], nNodeDecimal);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (rowBuffer.FindField("MSX") >= 0)
                                                                rowBuffer["MSX"] = null;
                                                        }
                                                        insertCursor.Insert(rowBuffer);
                                                    }
                                                    else
                                                    {
                                                        // Time, Flow, Head, Pressure, Quality, MSX
                                                        int nMSXFldIndex = -1;
                                                        int nMsxCount = 0;
                                                        List<Dictionary<string, double>> pMsxResults = null;
                                                        if (!string.IsNullOrEmpty(sMSXNodeTempoFldKey))
                                                        {
                                                            nMSXFldIndex = rowBuffer.FindField("MSX");
                                                            pMsxResults = item.MsxResults;
                                                            if (pMsxResults != null)
                                                                nMsxCount = pMsxResults.Count;
                                                        }

                                                        for (int j = 0; j < nCount; j++)
                                                        {
                                                            rowBuffer["Time"] = DateTime.Now.Date.AddSeconds((double)nHydTimeStep * j);
                                                            rowBuffer["Flow"] = Math.Round(item.Output[j]["Flow"], nNodeDecimal);
                                                            rowBuffer["Head"] = Math.Round(item.Output[j]["Head"], nNodeDecimal);
                                                            rowBuffer["Pressure"] = Math.Round(item.Output[j]["Pressure"], nNodeDecimal);
                                                            rowBuffer["Quality"] = Math.Round(item.Output[j]["Quality"], nNodeDecimal);
                                                            // MSX
                                                            if (nMSXFldIndex >= 0 && nMsxCount > j)
                                                            {
                                                                rowBuffer["MSX"] = Math.Round(pMsxResults[j][sMSXNodeTempoFldKey], nNodeDecimal);
                                                            }

                                                            insertCursor.Insert(rowBuffer);
                                                        }

                                                        pMsxResults = null;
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
                                    case WaterAssetType.Pump:
                                        // Pump rows are built from the model's pump list after the
                                        // same map-selection steps.
                                        List<Pump> pPumpList = pWaterModel.Pumps;
                                        bool bHasPumps = pPumpList != null &&
                                                         pPumpList.Count > 0;
                                        if (bApplySelection && bHasPumps)
                                        {
                                            List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)i);

                                            if (pSelectionFilter != null &&
                                                pSelectionFilter.Count > 0)
                                            {
                                                pPumpList = pPumpList.Join(pSelectionFilter,
                                                                         up => up.AssetId,
                                                                         id => id,
                                                                         (up, id) => up).ToList();
                                                bHasPumps = pPumpList.Count > 0;
                                            }
                                            else
                                                bHasPumps = false;
                                        }
                                        if (bHasPumps)
                                        {
                                            // Pumps follow the same row rules. Their shape is a
                                            // polyline built from item.Points.
                                            foreach (Pump item in pPumpList)
                                            {
                                                if (!item.Active)
                                                    continue;
                                                if (pAssetIDSet != null &&
                                                    !pAssetIDSet.Contains(item.AssetId))
                                                    continue;

                                                rowBuffer["AssetID"] = item.AssetId;
                                                // MinorLoss is copied unrounded, while the pump
                                                // surge flows are rounded to the link decimals.
                                                rowBuffer["MinorLoss"] = item.MinorLoss;
                                                if (rowBuffer.FindField("SurgeMaxFlow") >= 0)
                                                    rowBuffer["SurgeMaxFlow"] = item.SMaxFlow.Round(nLinkDecimal);
                                                if (rowBuffer.FindField("SurgeMinFlow") >= 0)
                                                    rowBuffer["SurgeMinFlow"] = item.SMinFlow.Round(nLinkDecimal);
                                                if (rowBuffer.FindField("SurgeAvgFlow") >= 0)
                                                    rowBuffer["SurgeAvgFlow"] = item.SAvgFlow.Round(nLinkDecimal);

                                                // InsertNodePoints runs with the model and node
                                                // dictionary before item.Points is read, and
                                                // GetMapPoints turns those points into the
                                                // polyline's vertices.
                                                GISTools.InsertNodePoints(item, pWaterModel, pNodeDict);
                                                rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(item.Points));

                                                // Update info table fields if any
                                                GISTools.UpdateInfoTableFields(item.AssetId, pElmInfos, pTableInfo,
                                                                               rowBuffer);

                                                if (item.Output != null &&
                                                    item.Output.Count > 0)
                                                {
                                                    int nCount = item.Output.Count;
                                                    if (nTimeStep >= 0)
                                                    {
                                                        rowBuffer["Time"] = DateTime.Now.Date.AddSeconds((double)nHydTimeStep * nTimeStep);
                                                        // Pump result rows carry Flow, Headloss, Quality and
                                                        // Status; no velocity or pressure is written for
                                                        // pumps.
                                                        rowBuffer["Flow"] = Math.Round(item.Output[0]["Flow"], nLinkDecimal);
                                                        rowBuffer["Headloss"] = Math.Round(item.Output[0]["Headloss"], nLinkDecimal);

                                                        // Quality (source trace)
                                                        if (!string.IsNullOrEmpty(sLinkTrace))
                                                        {
                                                            if (item.TraceOutput != null &&
                                                                item.TraceOutput.ContainsKey(sLinkTrace))
                                                            {
                                                                rowBuffer["Quality"] = Math.Round(item.TraceOutput[sLinkTrace], nLinkDecimal);
                                                            }
                                                        }
                                                        else
                                                            rowBuffer["Quality"] = Math.Round(item.Output[0]["Quality"], nLinkDecimal);

                                                        // MSX
                                                        if (!string.IsNullOrEmpty(sLinkMSX))
                                                        {
                                                            string sKey = sLinkMSX;
                                                            if (sLinkMSX.IndexOf(" - ") >= 0)
                                                            {
                                                                sKey = sLinkMSX.GetFirstToken(" - ");
                                                                if (item.MsxSummary != null && item.MsxSummary.ContainsKey(sKey) &&
                                                                    rowBuffer.FindField("MSX") >= 0)
                                                                {
                                                                    if (sLinkMSX.IndexOf(" - Min") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item1, nLinkDecimal);
                                                                    else if (sLinkMSX.IndexOf(" - Max") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item2, nLinkDecimal);
                                                                    else if (sLinkMSX.IndexOf(" - Avg") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item3, nLinkDecimal);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                Dictionary<string, double> pMsxResults = item.GetMSXResults();

                                                                if (pMsxResults != null && pMsxResults.ContainsKey(sKey))
                                                                {
                                                                    if (rowBuffer.FindField("MSX") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(pMsxResults[sKey], nLinkDecimal);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (rowBuffer.FindField("MSX") >= 0)
                                                                rowBuffer["MSX"] = null;
                                                        }
                                                        // Status is copied as the output entry holds it,
                                                        // without rounding.
                                                        rowBuffer["Status"] = item.Output[0]["Status"];
                                                        insertCursor.Insert(rowBuffer);
                                                    }
                                                    else
                                                    {
                                                        // Time, Flow, Headloss, Quality, Status, MSX
                                                        int nMSXFldIndex = -1;
                                                        int nMsxCount = 0;
                                                        List<Dictionary<string, double>> pMsxResults = null;
                                                        if (!string.IsNullOrEmpty(sMSXLinkTempoFldKey))
                                                        {
                                                            nMSXFldIndex = rowBuffer.FindField("MSX");
                                                            pMsxResults = item.MsxResults;
                                                            if (pMsxResults != null)
                                                                nMsxCount = pMsxResults.Count;
                                                        }

                                                        for (int j = 0; j < nCount; j++)
                                                        {
                                                            // Pump rows for all steps are stamped like junction
                                                            // rows: entry j lies j hydraulic steps after today's
                                                            // midnight.
                                                            rowBuffer["Time"] = DateTime.Now.Date.AddSeconds((double)nHydTimeStep * j);
                                                            rowBuffer["Flow"] = Math.Round(item.Output[j]["Flow"], nLinkDecimal);
                                                            rowBuffer["Headloss"] = Math.Round(item.Output[j]["Headloss"], nLinkDecimal);
                                                            // Quality
                                                            rowBuffer["Quality"] = Math.Round(item.Output[j]["Quality"], nLinkDecimal);
                                                            // Status
                                                            rowBuffer["Status"] = item.Output[j]["Status"];
                                                            // MSX
                                                            if (nMSXFldIndex >= 0 && nMsxCount > j)
                                                            {
                                                                rowBuffer["MSX"] = Math.Round(pMsxResults[j][sMSXLinkTempoFldKey], nLinkDecimal);
                                                            }
                                                            insertCursor.Insert(rowBuffer);
                                                        }

                                                        pMsxResults = null;
                                                    }
                                                }
                                                else
                                                {
                                                    rowBuffer["Time"] = null;
                                                    rowBuffer["Flow"] = 0;
                                                    rowBuffer["Headloss"] = 0;
                                                    rowBuffer["Quality"] = 0;
                                                    // A pump without results stores a null Status rather
                                                    // than 0, next to zero Flow, Headloss and Quality.
                                                    rowBuffer["Status"] = null;
                                                    insertCursor.Insert(rowBuffer);
                                                }
                                            }
                                        }
                                        break;
                                    case WaterAssetType.Valve:
                                        List<Valve> pValveList = pWaterModel.Valves;
                                        bool bHasValves = pValveList != null &&
                                                          pValveList.Count > 0;
                                        if (bApplySelection && bHasValves)
                                        {
                                            List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)i);

                                            if (pSelectionFilter != null &&
                                                pSelectionFilter.Count > 0)
                                            {
                                                pValveList = pValveList.Join(pSelectionFilter,
                                                                         up => up.AssetId,
                                                                         id => id,
                                                                         (up, id) => up).ToList();
                                                bHasValves = pValveList.Count > 0;
                                            }
                                            else
                                                bHasValves = false;
                                        }
                                        if (bHasValves)
                                        {
                                            // Valves follow the same row rules as pumps.
                                            foreach (Valve item in pValveList)
                                            {
                                                if (!item.Active)
                                                    continue;
                                                if (pAssetIDSet != null &&
                                                    !pAssetIDSet.Contains(item.AssetId))
                                                    continue;

                                                rowBuffer["AssetID"] = item.AssetId;
                                                // ValveType is stored here as the raw value and,
                                                // when the schema has a Type column, also as its
                                                // name in Type.
                                                rowBuffer["ValveType"] = item.ValveType;
                                                // Valve Diameter is copied unrounded, unlike tank
                                                // Diameter.
                                                rowBuffer["Diameter"] = item.Diameter;

                                                // Type holds the valve type's name, or "" when none
                                                // is set. It is what the Type category renderer in
                                                // CreateDigitalTwinMapDisplay reads.
                                                if (rowBuffer.FindField("Type") >= 0)
                                                    rowBuffer["Type"] = !item.ValveType.HasValue ? "" : item.ValveType.ToString();
                                                if (rowBuffer.FindField("SurgeMaxFlow") >= 0)
                                                    rowBuffer["SurgeMaxFlow"] = item.SMaxFlow.Round(nLinkDecimal);
                                                // Each surge velocity comes from the matching surge
                                                // flow through item.GetVelocity and is rounded to
                                                // the link decimals.
                                                if (rowBuffer.FindField("SurgeMaxVelocity") >= 0)
                                                    rowBuffer["SurgeMaxVelocity"] = item.GetVelocity(item.SMaxFlow).Round(nLinkDecimal);
                                                if (rowBuffer.FindField("SurgeMinFlow") >= 0)
                                                    rowBuffer["SurgeMinFlow"] = item.SMinFlow.Round(nLinkDecimal);
                                                if (rowBuffer.FindField("SurgeMinVelocity") >= 0)
                                                    rowBuffer["SurgeMinVelocity"] = item.GetVelocity(item.SMinFlow).Round(nLinkDecimal);
                                                if (rowBuffer.FindField("SurgeAvgFlow") >= 0)
                                                    rowBuffer["SurgeAvgFlow"] = item.SAvgFlow.Round(nLinkDecimal);
                                                if (rowBuffer.FindField("SurgeAvgVelocity") >= 0)
                                                    rowBuffer["SurgeAvgVelocity"] = item.GetVelocity(item.SAvgFlow).Round(nLinkDecimal);

                                                GISTools.InsertNodePoints(item, pWaterModel, pNodeDict);
                                                rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(item.Points));

                                                // Update info table fields if any
                                                GISTools.UpdateInfoTableFields(item.AssetId, pElmInfos, pTableInfo,
                                                                               rowBuffer);

                                                if (item.Output != null &&
                                                    item.Output.Count > 0)
                                                {
                                                    int nCount = item.Output.Count;
                                                    if (nTimeStep >= 0)
                                                    {
                                                        rowBuffer["Time"] = DateTime.Now.Date.AddSeconds((double)nHydTimeStep * nTimeStep);
                                                        rowBuffer["Flow"] = Math.Round(item.Output[0]["Flow"], nLinkDecimal);
                                                        rowBuffer["Headloss"] = Math.Round(item.Output[0]["Headloss"], nLinkDecimal);

                                                        // Quality (source trace)
                                                        if (!string.IsNullOrEmpty(sLinkTrace))
                                                        {
                                                            if (item.TraceOutput != null &&
                                                                item.TraceOutput.ContainsKey(sLinkTrace))
                                                            {
                                                                rowBuffer["Quality"] = Math.Round(item.TraceOutput[sLinkTrace], nLinkDecimal);
                                                            }
                                                        }
                                                        else
                                                            rowBuffer["Quality"] = Math.Round(item.Output[0]["Quality"], nLinkDecimal);

                                                        // MSX
                                                        if (!string.IsNullOrEmpty(sLinkMSX))
                                                        {
                                                            string sKey = sLinkMSX;
                                                            if (sLinkMSX.IndexOf(" - ") >= 0)
                                                            {
                                                                sKey = sLinkMSX.GetFirstToken(" - ");
                                                                if (item.MsxSummary != null && item.MsxSummary.ContainsKey(sKey) &&
                                                                    rowBuffer.FindField("MSX") >= 0)
                                                                {
                                                                    if (sLinkMSX.IndexOf(" - Min") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item1, nLinkDecimal);
                                                                    else if (sLinkMSX.IndexOf(" - Max") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item2, nLinkDecimal);
                                                                    else if (sLinkMSX.IndexOf(" - Avg") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item3, nLinkDecimal);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                Dictionary<string, double> pMsxResults = item.GetMSXResults();

                                                                if (pMsxResults != null && pMsxResults.ContainsKey(sKey))
                                                                {
                                                                    if (rowBuffer.FindField("MSX") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(pMsxResults[sKey], nLinkDecimal);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (rowBuffer.FindField("MSX") >= 0)
                                                                rowBuffer["MSX"] = null;
                                                        }
                                                        rowBuffer["Status"] = item.Output[0]["Status"];
                                                        insertCursor.Insert(rowBuffer);
                                                    }
                                                    else
                                                    {
                                                        // Time, Flow, Headloss, Quality, Status, MSX
                                                        int nMSXFldIndex = -1;
                                                        int nMsxCount = 0;
                                                        List<Dictionary<string, double>> pMsxResults = null;
                                                        if (!string.IsNullOrEmpty(sMSXLinkTempoFldKey))
                                                        {
                                                            nMSXFldIndex = rowBuffer.FindField("MSX");
                                                            pMsxResults = item.MsxResults;
                                                            if (pMsxResults != null)
                                                                nMsxCount = pMsxResults.Count;
                                                        }
                                                        for (int j = 0; j < nCount; j++)
                                                        {
                                                            rowBuffer["Time"] = DateTime.Now.Date.AddSeconds((double)nHydTimeStep * j);
                                                            rowBuffer["Flow"] = Math.Round(item.Output[j]["Flow"], nLinkDecimal);
                                                            rowBuffer["Headloss"] = Math.Round(item.Output[j]["Headloss"], nLinkDecimal);

                                                            // Quality
                                                            rowBuffer["Quality"] = Math.Round(item.Output[j]["Quality"], nLinkDecimal);

                                                            // MSX
                                                            if (nMSXFldIndex >= 0 && nMsxCount > j)
                                                            {
                                                                rowBuffer["MSX"] = Math.Round(pMsxResults[j][sMSXLinkTempoFldKey], nLinkDecimal);
                                                            }

                                                            // Status
                                                            rowBuffer["Status"] = item.Output[j]["Status"];
                                                            insertCursor.Insert(rowBuffer);
                                                        }

                                                        pMsxResults = null;
                                                    }
                                                }
                                                else
                                                {
                                                    rowBuffer["Time"] = null;
                                                    rowBuffer["Flow"] = 0;
                                                    rowBuffer["Headloss"] = 0;
                                                    rowBuffer["Quality"] = 0;
                                                    rowBuffer["Status"] = null;
                                                    insertCursor.Insert(rowBuffer);
                                                }
                                            }
                                        }
                                        break;
                                    case WaterAssetType.Pipe:
                                        List<Pipe> pPipeList = pWaterModel.Pipes;
                                        bool bHasPipes = pPipeList != null &&
                                                          pPipeList.Count > 0;
                                        if (bApplySelection && bHasPipes)
                                        {
                                            List<string> pSelectionFilter = await AssetModule.GetAssetSelectionFilterAsync((int)i);

                                            if (pSelectionFilter != null &&
                                                pSelectionFilter.Count > 0)
                                            {
                                                pPipeList = pPipeList.Join(pSelectionFilter,
                                                                         up => up.AssetId,
                                                                         id => id,
                                                                         (up, id) => up).ToList();
                                                bHasPipes = pPipeList.Count > 0;
                                            }
                                            else
                                                bHasPipes = false;
                                        }
                                        if (bHasPipes)
                                        {
                                            foreach (Pipe item in pPipeList)
                                            {
                                                if (!item.Active)
                                                    continue;
                                                if (pAssetIDSet != null &&
                                                    !pAssetIDSet.Contains(item.AssetId))
                                                    continue;

                                                rowBuffer["AssetID"] = item.AssetId;
                                                // Length and Roughness are rounded to the link
                                                // decimals; Diameter, MinorLoss, CheckValve,
                                                // InitialStatus and the two coefficients are copied
                                                // as they are.
                                                rowBuffer["Length"] = Math.Round(item.Length, nLinkDecimal);
                                                rowBuffer["Diameter"] = item.Diameter;
                                                rowBuffer["Roughness"] = Math.Round(item.Roughness, nLinkDecimal);
                                                rowBuffer["MinorLoss"] = item.MinorLoss;
                                                rowBuffer["CheckValve"] = item.CheckValve;
                                                rowBuffer["InitialStatus"] = item.InitialStatus;
                                                rowBuffer["BulkCoeff"] = item.BulkCoeff;
                                                rowBuffer["WallCoeff"] = item.WallCoeff;
                                                rowBuffer["InitialStatus"] = item.InitialStatus;
                                                // Pipe summary indices are read as follows: 0/1
                                                // flow, 2/3 velocity, 4/5 unit headloss, 6/7
                                                // pressure, 8/9 quality (each as min/max), then 10
                                                // to 14 for the averages in the same order.
                                                rowBuffer["MinFlow"] = Math.Round(item.GetSummaryValue(0), nLinkDecimal);
                                                rowBuffer["MaxFlow"] = Math.Round(item.GetSummaryValue(1), nLinkDecimal);
                                                // The average columns are optional, so only schemas
                                                // that have them receive AvgFlow and the other
                                                // averages; the min and max columns are always
                                                // written.
                                                if (rowBuffer.FindField("AvgFlow") >= 0)
                                                    rowBuffer["AvgFlow"] = Math.Round(item.GetSummaryValue(10), nLinkDecimal);
                                                rowBuffer["MinVelocity"] = Math.Round(item.GetSummaryValue(2), nLinkDecimal);
                                                rowBuffer["MaxVelocity"] = Math.Round(item.GetSummaryValue(3), nLinkDecimal);
                                                if (rowBuffer.FindField("AvgVelocity") >= 0)
                                                    rowBuffer["AvgVelocity"] = Math.Round(item.GetSummaryValue(11), nLinkDecimal);
                                                rowBuffer["MinUnitHeadloss"] = Math.Round(item.GetSummaryValue(4), nLinkDecimal);
                                                rowBuffer["MaxUnitHeadloss"] = Math.Round(item.GetSummaryValue(5), nLinkDecimal);
                                                if (rowBuffer.FindField("AvgUnitHeadloss") >= 0)
                                                    rowBuffer["AvgUnitHeadloss"] = Math.Round(item.GetSummaryValue(12), nLinkDecimal);
                                                rowBuffer["MinPressure"] = Math.Round(item.GetSummaryValue(6), nLinkDecimal);
                                                rowBuffer["MaxPressure"] = Math.Round(item.GetSummaryValue(7), nLinkDecimal);
                                                if (rowBuffer.FindField("AvgPressure") >= 0)
                                                    rowBuffer["AvgPressure"] = Math.Round(item.GetSummaryValue(13), nLinkDecimal);

                                                rowBuffer["MinQuality"] = Math.Round(item.GetSummaryValue(8), nLinkDecimal);
                                                rowBuffer["MaxQuality"] = Math.Round(item.GetSummaryValue(9), nLinkDecimal);
                                                if (rowBuffer.FindField("AvgQuality") >= 0)
                                                    rowBuffer["AvgQuality"] = Math.Round(item.GetSummaryValue(14), nLinkDecimal);

                                                if (rowBuffer.FindField("DirectionChanges") >= 0)
                                                    rowBuffer["DirectionChanges"] = item.DirectionChanges;
                                                if (rowBuffer.FindField("QuakeLeakage") >= 0)
                                                {
                                                    rowBuffer["QuakeLeakage"] = Math.Round(item.QuakeLeak.GetValueOrDefault(), nLinkDecimal);
                                                }
                                                // From Resilience to ImpactedPopulation, each
                                                // optional column is copied without rounding when
                                                // the schema has it.
                                                if (rowBuffer.FindField("Resilience") >= 0)
                                                    rowBuffer["Resilience"] = item.Resilience;
                                                if (rowBuffer.FindField("LowPressureNode") >= 0)
                                                    rowBuffer["LowPressureNode"] = item.LowPressureNode;
                                                if (rowBuffer.FindField("LowPressureDemand") >= 0)
                                                    rowBuffer["LowPressureDemand"] = item.LowPresDmd;
                                                if (rowBuffer.FindField("PercentLowPressureNode") >= 0)
                                                    rowBuffer["PercentLowPressureNode"] = item.PerLowPresNode;
                                                if (rowBuffer.FindField("HighVelocityPipe") >= 0)
                                                    rowBuffer["HighVelocityPipe"] = item.HighVelocityPipe;
                                                if (rowBuffer.FindField("PercentHighVelocityPipe") >= 0)
                                                    rowBuffer["PercentHighVelocityPipe"] = item.PerHighVelPipe;
                                                if (rowBuffer.FindField("HighHeadlossPipe") >= 0)
                                                    rowBuffer["HighHeadlossPipe"] = item.HighHeadlossPipe;
                                                if (rowBuffer.FindField("PercentHighHeadlossPipe") >= 0)
                                                    rowBuffer["PercentHighHeadlossPipe"] = item.PerHighLossPipe;
                                                if (rowBuffer.FindField("ServiceDisrupted") >= 0)
                                                    rowBuffer["ServiceDisrupted"] = item.ServiceDisrupted;
                                                if (rowBuffer.FindField("WaterServiceAvailability") >= 0)
                                                    rowBuffer["WaterServiceAvailability"] = item.ServAvail;
                                                // ImpactedDemand is copied unrounded here; in
                                                // current-step mode it is written again before the
                                                // insert, rounded to the link decimals.
                                                if (rowBuffer.FindField("ImpactedDemand") >= 0)
                                                    rowBuffer["ImpactedDemand"] = item.ImpactedDmd;
                                                if (rowBuffer.FindField("ImpactedJunctions") >= 0)
                                                    rowBuffer["ImpactedJunctions"] = item.ImpactedJunctions;
                                                if (rowBuffer.FindField("ImpactedPopulation") >= 0)
                                                    rowBuffer["ImpactedPopulation"] = item.ImpactedPopulation;

                                                // Pipe surge values follow the valve rules: flows
                                                // rounded to the link decimals, and velocities
                                                // derived from them through GetVelocity.
                                                if (rowBuffer.FindField("SurgeMaxFlow") >= 0)
                                                    rowBuffer["SurgeMaxFlow"] = item.SMaxFlow.Round(nLinkDecimal);
                                                if (rowBuffer.FindField("SurgeMaxVelocity") >= 0)
                                                    rowBuffer["SurgeMaxVelocity"] = item.GetVelocity(item.SMaxFlow).Round(nLinkDecimal);
                                                if (rowBuffer.FindField("SurgeMinFlow") >= 0)
                                                    rowBuffer["SurgeMinFlow"] = item.SMinFlow.Round(nLinkDecimal);
                                                if (rowBuffer.FindField("SurgeMinVelocity") >= 0)
                                                    rowBuffer["SurgeMinVelocity"] = item.GetVelocity(item.SMinFlow).Round(nLinkDecimal);
                                                if (rowBuffer.FindField("SurgeAvgFlow") >= 0)
                                                    rowBuffer["SurgeAvgFlow"] = item.SAvgFlow.Round(nLinkDecimal);
                                                if (rowBuffer.FindField("SurgeAvgVelocity") >= 0)
                                                    rowBuffer["SurgeAvgVelocity"] = item.GetVelocity(item.SAvgFlow).Round(nLinkDecimal);

                                                // Pipe shapes are built the same way as pump and
                                                // valve shapes, from the points set by
                                                // InsertNodePoints.
                                                GISTools.InsertNodePoints(item, pWaterModel, pNodeDict);
                                                rowBuffer["Shape"] = PolylineBuilderEx.CreatePolyline(GISTools.GetMapPoints(item.Points));

                                                // Update table fields if any
                                                GISTools.UpdateInfoTableFields(item.AssetId, pElmInfos, pTableInfo,
                                                                               rowBuffer);

                                                if (item.Output != null &&
                                                    item.Output.Count > 0)
                                                {
                                                    int nCount = item.Output.Count;
                                                    if (nTimeStep >= 0)
                                                    {
                                                        rowBuffer["Time"] = DateTime.Now.Date.AddSeconds((double)nHydTimeStep * nTimeStep);

                                                        // Direction is stored apart from magnitude.
                                                        // FlowDirection keeps the sign as 1, 0 or -1 for the
                                                        // Flow Direction renderer, and Flow keeps the
                                                        // absolute value. For example, -3.456 at 2 decimals
                                                        // gives FlowDirection -1 and Flow 3.46.
                                                        float rFlow = item.Output[0]["Flow"];
                                                        if (rFlow > 0f)
                                                            rowBuffer["FlowDirection"] = 1;
                                                        else if (rFlow == 0f)
                                                            rowBuffer["FlowDirection"] = 0;
                                                        else if (rFlow < 0f)
                                                            rowBuffer["FlowDirection"] = -1;

                                                        rowBuffer["Flow"] = Math.Round(Math.Abs(rFlow), nLinkDecimal);
                                                        rowBuffer["Velocity"] = Math.Round(item.Output[0]["Velocity"], nLinkDecimal);
                                                        rowBuffer["Headloss"] = Math.Round(item.Output[0]["Headloss"], nLinkDecimal);
                                                        rowBuffer["Headloss"] = Math.Round(item.Output[0]["Headloss"], nLinkDecimal);
                                                        rowBuffer["UnitHeadloss"] = Math.Round(item.Output[0]["UnitHeadloss"], nLinkDecimal);

                                                        // Quality (source trace)
                                                        if (!string.IsNullOrEmpty(sLinkTrace))
                                                        {
                                                            if (item.TraceOutput != null &&
                                                                item.TraceOutput.ContainsKey(sLinkTrace))
                                                            {
                                                                rowBuffer["Quality"] = Math.Round(item.TraceOutput[sLinkTrace], nLinkDecimal);
                                                            }
                                                        }
                                                        else
                                                            rowBuffer["Quality"] = Math.Round(item.Output[0]["Quality"], nLinkDecimal);

                                                        // MSX
                                                        if (!string.IsNullOrEmpty(sLinkMSX))
                                                        {
                                                            string sKey = sLinkMSX;
                                                            if (sLinkMSX.IndexOf(" - ") >= 0)
                                                            {
                                                                sKey = sLinkMSX.GetFirstToken(" - ");
                                                                if (item.MsxSummary != null && item.MsxSummary.ContainsKey(sKey) &&
                                                                    rowBuffer.FindField("MSX") >= 0)
                                                                {
                                                                    if (sLinkMSX.IndexOf(" - Min") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item1, nLinkDecimal);
                                                                    else if (sLinkMSX.IndexOf(" - Max") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item2, nLinkDecimal);
                                                                    else if (sLinkMSX.IndexOf(" - Avg") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(item.MsxSummary[sKey].Item3, nLinkDecimal);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                Dictionary<string, double> pMsxResults = item.GetMSXResults();

                                                                if (pMsxResults != null && pMsxResults.ContainsKey(sKey))
                                                                {
                                                                    if (rowBuffer.FindField("MSX") >= 0)
                                                                        rowBuffer["MSX"] = Math.Round(pMsxResults[sKey], nLinkDecimal);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (rowBuffer.FindField("MSX") >= 0)
                                                                rowBuffer["MSX"] = null;
                                                        }

                                                        if (rowBuffer.FindField("ImpactedDemand") >= 0)
                                                            rowBuffer["ImpactedDemand"] = Math.Round(item.ImpactedDmd, nLinkDecimal);
                                                        // Pipe result rows also carry Velocity, UnitHeadloss
                                                        // and Pressure, which pump and valve rows do not.
                                                        rowBuffer["Pressure"] = Math.Round(item.Output[0]["Pressure"], nLinkDecimal);
                                                        rowBuffer["Status"] = item.Output[0]["Status"];
                                                        insertCursor.Insert(rowBuffer);
                                                    }
                                                    else
                                                    {
                                                        // Time, FlowDirection, Flow, Velocity, Headloss, UnitHeadloss,
                                                        // Quality, Pressure, Status, MSX
                                                        int nMSXFldIndex = -1;
                                                        int nMsxCount = 0;
                                                        List<Dictionary<string, double>> pMsxResults = null;
                                                        if (!string.IsNullOrEmpty(sMSXLinkTempoFldKey))
                                                        {
                                                            nMSXFldIndex = rowBuffer.FindField("MSX");
                                                            pMsxResults = item.MsxResults;
                                                            if (pMsxResults != null)
                                                                nMsxCount = pMsxResults.Count;
                                                        }

                                                        for (int j = 0; j < nCount; j++)
                                                        {
                                                            rowBuffer["Time"] = DateTime.Now.Date.AddSeconds((double)nHydTimeStep * j);

                                                            // The same sign and magnitude split is applied for
                                                            // each output entry.
                                                            float rFlow = item.Output[j]["Flow"];
                                                            if (rFlow > 0f)
                                                                rowBuffer["FlowDirection"] = 1;
                                                            else if (rFlow == 0f)
                                                                rowBuffer["FlowDirection"] = 0;
                                                            else if (rFlow < 0f)
                                                                rowBuffer["FlowDirection"] = -1;

                                                            rowBuffer["Flow"] = Math.Round(Math.Abs(rFlow), nLinkDecimal);
                                                            rowBuffer["Velocity"] = Math.Round(item.Output[j]["Velocity"], nLinkDecimal);
                                                            rowBuffer["Headloss"] = Math.Round(item.Output[j]["Headloss"], nLinkDecimal);
                                                            rowBuffer["UnitHeadloss"] = Math.Round(item.Output[j]["UnitHeadloss"], nLinkDecimal);
                                                            // Quality
                                                            rowBuffer["Quality"] = Math.Round(item.Output[j]["Quality"], nLinkDecimal);
                                                            rowBuffer["Pressure"] = Math.Round(item.Output[j]["Pressure"], nLinkDecimal);
                                                            rowBuffer["Status"] = item.Output[j]["Status"];
                                                            // MSX
                                                            if (nMSXFldIndex >= 0 && nMsxCount > j)
                                                            {
                                                                rowBuffer["MSX"] = Math.Round(pMsxResults[j][sMSXLinkTempoFldKey], nLinkDecimal);
                                                            }
                                                            insertCursor.Insert(rowBuffer);
                                                        }

                                                        pMsxResults = null;
                                                    }
                                                }
                                                else
                                                {
                                                    rowBuffer["Time"] = null;
                                                    // A pipe without results gets zero for every numeric
                                                    // result column and a null Status in its single row.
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
                                // Flush commits the buffered inserts before the cursor is
                                // disposed.
                                insertCursor.Flush();
                                pElmInfos = null;
                                pTableInfo = null;
                            }
                        }
                        pAssetIDSet = null;
                    }
                }, TaskCreationOptions.None);
            }
            else
            {
                // nTotalStep is filled by the output read that follows; it decides between the
                // single pass and the all-steps loop.
                long nTotalStep = 0;
                SWMMModelInfo pSWMMModel = ModelService.GetInstance().SWMMModelInfo;

                int nStep = ModelWrapper.GetTimeStepCount();
                string sTime = "";
                // bApplySelection is passed on to the sewer writer, which applies the map
                // selection itself.
                bool bApplySelection = await AssetModule.HasSelectionAsync(AssetIDType.All);

                double rReportStart = 0;
                // 3600 s is the step length kept if the output read leaves it unchanged.
                long nStepInSec = 3600;
                double rStepInDay = 0;

                string sScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                // ReadSWMMOutputTimeInfo fills the report start in days, the report step in
                // seconds, the step count and a time text through its ref arguments.
                AssetModule.ReadSWMMOutputTimeInfo(sScenario, ref rReportStart, ref nStepInSec, ref nTotalStep, ref sTime, true);
                // The report step is converted to days so it can be added to the report start. For
                // example, 900 s gives 0.0104167 days, so step 4 falls one hour after the report
                // start.
                rStepInDay = nStepInSec / (24.0 * 3600);


                // For example, a report start of 45000.0 days, a 900 s step and step 4 give
                // 45000.041667 days.
                double rDate = rReportStart + rStepInDay * nTimeStep;

                // sTime, the text form of that date, is what the single pass hands to the sewer
                // writer; the all-steps loop replaces it for each step.
                sTime = SWMMModelInfo.GetSWMMTime(rDate);

                await QueuedTask.Run(async () =>
                {
                    // Create new group layer and move it to top if it is not exist
                    GroupLayer grouplayer = pMap.FindLayers("Twin Display", true).OfType<GroupLayer>().FirstOrDefault();
                    if (grouplayer == null)
                    {
                        GroupLayerCreationParams groupCreateParams = new GroupLayerCreationParams() { Name = "Twin Display" };
                        grouplayer = LayerFactory.Instance.CreateLayer<GroupLayer>(groupCreateParams, pMap);
                        pMap.MoveLayer(grouplayer, 0);
                    }
                    else
                    {
                        grouplayer.SetVisibility(true);
                    }

                    // A single pass writes the current step. It is also used when the output
                    // reports no steps at all. Otherwise every reported step is loaded and written
                    // in turn.
                    if (pMapDisplayInfo.ShowCurrentTimeStepOnly || nTotalStep < 1)
                    {
                        // Single time step output
                        for (SewerAssetType i = SewerAssetType.Subcatchment; i >= SewerAssetType.Junction; i--)
                        {
                            string sLayer = regInfo.LayerMappingInfo((int)i).LayerName + " Output";
                            FeatureLayer layer =
                                pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                            if (i == SewerAssetType.Subcatchment)
                            {
                                // "No View" counts the same as an empty field.
                                if ((string.IsNullOrEmpty(pMapDisplayInfo.SubcatchField) || pMapDisplayInfo.SubcatchField == "No View") &&
                                    string.IsNullOrEmpty(pMapDisplayInfo.SubcatchSymbology))
                                {
                                    if (layer != null)
                                        layer.SetVisibility(false);
                                    continue;
                                }
                            }
                            else if (regInfo.IsNode((int)i, false))
                            {
                                // A node layer is hidden when the node field is empty or 'No View'
                                // and no node symbology is chosen.
                                if ((string.IsNullOrEmpty(pMapDisplayInfo.NodeField) || pMapDisplayInfo.NodeField == "No View") &&
                                    string.IsNullOrEmpty(pMapDisplayInfo.NodeSymbology))
                                {
                                    if (layer != null)
                                        layer.SetVisibility(false);
                                    continue;
                                }

                                // The HGL exceedance fields apply only to junctions and storage,
                                // so the other node layers are hidden when one of them is shown.
                                if (i != SewerAssetType.Junction && i != SewerAssetType.Storage &&
                                    (pMapDisplayInfo.NodeField == "ExceedHGL" || pMapDisplayInfo.NodeField == "MaxExceedHGL"))
                                {
                                    if (layer != null)
                                        layer.SetVisibility(false);
                                    continue;
                                }
                            }
                            else
                            {
                                if ((string.IsNullOrEmpty(pMapDisplayInfo.LinkField) || pMapDisplayInfo.LinkField == "No View") &&
                                    string.IsNullOrEmpty(pMapDisplayInfo.LinkSymbology))
                                {
                                    if (layer != null)
                                        layer.SetVisibility(false);
                                    continue;
                                }

                                // The design-depth and design-stress fields apply only to
                                // conduits, so the other link layers are hidden when one of them
                                // is shown.
                                if (i != SewerAssetType.Conduit &&
                                    (pMapDisplayInfo.LinkField == "ExceedDD" || pMapDisplayInfo.LinkField == "MaxExceedDD" ||
                                     pMapDisplayInfo.LinkField == "MeetDesignStress"))
                                {
                                    if (layer != null)
                                        layer.SetVisibility(false);
                                    continue;
                                }
                            }

                            // Types with no assets in the SWMM model have their layer removed, as
                            // for water.
                            if (!pSWMMModel.HasAssets(i))
                            {
                                if (layer != null)
                                    pMap.RemoveLayer(layer);
                                continue;
                            }

                            HashSet<string> pAssetIDSet = null;
                            if (pSelInfo != null)
                            {
                                pAssetIDSet = pSelInfo.GetAssetIDs((int)i);
                                if (pAssetIDSet == null ||
                                    pAssetIDSet.Count < 1)
                                {
                                    if (layer != null)
                                        pMap.RemoveLayer(layer);
                                    continue;
                                }
                            }

                            if (layer == null)
                            {
                                // Sewer layer sources sit in the SewerNetwork dataset; Conduit,
                                // for example, gives '<gdb>\SewerNetwork\Conduit_Output'.
                                layer = LayerFactory.Instance.CreateLayer(
                                         new Uri(sPath + "\\SewerNetwork\\" + i.ToString() + "_Output"), grouplayer != null ? (ILayerContainerEdit)grouplayer : pMap) as FeatureLayer;
                                layer.SetName(sLayer);
                            }

                            if (layer == null)
                            {
                                ServiceModule.ShowMsg("Could not find Layer '" + sLayer + "'.");
                                continue;
                            }

                            string sDisplayField = "";
                            bool bApplySimbology = false;
                            // The subcatchment layer has its own field and symbology; every other
                            // type picks node or link settings through IsNode.
                            if (i == SewerAssetType.Subcatchment)
                            {
                                sDisplayField = pMapDisplayInfo.SubcatchField;
                                bApplySimbology = !string.IsNullOrEmpty(pMapDisplayInfo.SubcatchSymbology);
                            }
                            else
                            {
                                sDisplayField = regInfo.IsNode((int)i, false) ? pMapDisplayInfo.NodeField :
                                                                                    pMapDisplayInfo.LinkField;
                                bApplySimbology = regInfo.IsNode((int)i, false) ? !string.IsNullOrEmpty(pMapDisplayInfo.NodeSymbology) :
                                                                                    !string.IsNullOrEmpty(pMapDisplayInfo.LinkSymbology);
                            }

                            if (!bApplySimbology)
                            {
                                // The column checked is the one the value is written to, as for
                                // water.
                                sDisplayField = sDisplayField.GetQualityField();
                                if (await LayerWrapper.FindFieldAsync(layer, sDisplayField) < 0)
                                {
                                    // Only junction, storage and conduit layers may get a forced
                                    // display column.
                                    if (bForceAddField && (i == SewerAssetType.Junction || i == SewerAssetType.Storage ||
                                                           i == SewerAssetType.Conduit))
                                    {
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

                            // Unlike the water branch, the rows are written by
                            // GISTools.CreateSewerTwinFeaturesAsync rather than in this method.
                            FeatureClass pFeatureClass = layer.GetFeatureClass();

                            await GISTools.CreateSewerTwinFeaturesAsync(i, pFeatureClass, sTime, pSWMMModel,
                                                                  bApplySelection, nNodeDecimal, nLinkDecimal, nSubcatchDecimal, true, false, pAssetIDSet);
                            pAssetIDSet = null;
                        }
                    }
                    else
                    {
                        // All time steps output
                        for (int k = 0; k < nTotalStep; k++)
                        {
                            // Each step time is worked out like rDate, but from k; for example, 96
                            // steps of 900 s cover one day from the report start.
                            double rStepDate = rReportStart + rStepInDay * k;
                            sTime = SWMMModelInfo.GetSWMMTime(rStepDate);
                            // Each step's results are loaded before its features are written. A
                            // step that fails to load is skipped and does not end the run.
                            if (!AssetModule.RefreshTimeStepOutput(k, false))
                                continue;

                            for (SewerAssetType i = SewerAssetType.Subcatchment; i >= SewerAssetType.Junction; i--)
                            {
                                // In the all-steps loop, layers that do not apply are only
                                // skipped, never hidden or removed.
                                if (i == SewerAssetType.Subcatchment)
                                {
                                    // Only an empty field skips a type here; 'No View' and the
                                    // symbology names are not looked at in this loop.
                                    if (string.IsNullOrEmpty(pMapDisplayInfo.SubcatchField))
                                        continue;
                                }
                                else if (regInfo.IsNode((int)i, false))
                                {
                                    if (string.IsNullOrEmpty(pMapDisplayInfo.NodeField))
                                        continue;
                                    if (i != SewerAssetType.Junction && i != SewerAssetType.Storage &&
                                        (pMapDisplayInfo.NodeField == "ExceedHGL" || pMapDisplayInfo.NodeField == "MaxExceedHGL"))
                                        continue;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(pMapDisplayInfo.LinkField))
                                        continue;
                                    if (i != SewerAssetType.Conduit &&
                                        (pMapDisplayInfo.LinkField == "ExceedDD" || pMapDisplayInfo.LinkField == "MaxExceedDD" ||
                                         pMapDisplayInfo.LinkField == "MeetDesignStress"))
                                        continue;
                                }

                                if (!pSWMMModel.HasAssets(i))
                                    continue;

                                HashSet<string> pAssetIDSet = null;
                                if (pSelInfo != null)
                                {
                                    pAssetIDSet = pSelInfo.GetAssetIDs((int)i);
                                    if (pAssetIDSet == null ||
                                        pAssetIDSet.Count < 1)
                                    {
                                        continue;
                                    }
                                }

                                string sLayer = regInfo.LayerMappingInfo((int)i).LayerName + " Output";
                                FeatureLayer layer =
                                    pMap.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                                // A layer created during the first step is found by its name on
                                // every later step.
                                if (layer == null)
                                {
                                    layer = LayerFactory.Instance.CreateLayer(
                                             new Uri(sPath + "\\SewerNetwork\\" + i.ToString() + "_Output"), grouplayer != null ? (ILayerContainerEdit)grouplayer : pMap) as FeatureLayer;
                                    layer.SetName(sLayer);
                                }

                                if (layer == null)
                                {
                                    ServiceModule.ShowMsg("Could not find Layer '" + sLayer + "'.");
                                    continue;
                                }

                                // This loop does not check for, or add, the display column before
                                // the rows are written.
                                FeatureClass pFeatureClass = layer.GetFeatureClass();

                                // Only step 0 passes true as the ninth argument, the same value
                                // the single-step pass always uses.
                                await GISTools.CreateSewerTwinFeaturesAsync(i, pFeatureClass, sTime, pSWMMModel,
                                                                      bApplySelection, nNodeDecimal, nLinkDecimal, nSubcatchDecimal, k == 0, false, pAssetIDSet);
                                pAssetIDSet = null;
                            }
                        }
                    }
                }, TaskCreationOptions.None);
            }

            // The method returns true after either branch, even when every type was skipped or
            // removed; only a missing map or an unknown saved selection gives false.
            return true;
        }
    }
    /// <summary>
    /// Reads the map display's output field names: "Quality (N1)" is the trace of node N1 shown
    /// in the Quality field, "MSX (A)" or "MSX (A) - Min" the species A shown in the MSX field.
    /// </summary>
    public static class MapDisplayFieldExtensions
    {
        /// <summary>
        /// Reads the text inside the first bracket after a prefix and keeps what follows the
        /// bracket. For example, 'Quality (N1)' with prefix 'Quality' gives 'N1', 'MSX (A) - Min'
        /// with 'MSX' gives 'A - Min', and 'Pressure' gives ''.
        /// </summary>
        static string GetBracketed(string sField, string sPrefix)
        {
            if (string.IsNullOrEmpty(sField)) return "";
            // Removing the space lets 'MSX (A)' and 'MSX(A)' be read the same way.
            string sCompact = sField.Replace(sPrefix + " (", sPrefix + "(");
            // A field that does not start with the prefix and '(' gives '', for example a plain
            // 'Quality'.
            if (!sCompact.StartsWith(sPrefix + "(")) return "";
            // sRest starts just after the '('; for 'MSX(A) - Min' it is 'A) - Min'.
            string sRest = sCompact.Substring(sPrefix.Length + 1);
            int nClose = sRest.IndexOf(')');
            // The first ')' is cut out and the text after it is kept, so 'A) - Min' becomes 'A -
            // Min'; with no ')' the rest is returned trimmed as it is.
            return nClose < 0 ? sRest.Trim() : (sRest.Substring(0, nClose) + sRest.Substring(nClose + 1)).Trim();
        }

        /// <summary>The traced node of a quality field, or "" for any other field.</summary>
        public static string GetTraceNode(this string sField) => GetBracketed(sField, "Quality");

        /// <summary>The species of an MSX field with any " - Min/Max/Avg" summary kept, or "".</summary>
        public static string GetMSXField(this string sField) => GetBracketed(sField, "MSX");

        /// <summary>The unit of an MSX species in the active MSX model, or "".</summary>
        public static string GetMSXUnit(this string sSpecies)
        {
            if (string.IsNullOrEmpty(sSpecies)) return "";
            // The summary suffix is dropped first, so 'A - Max' is looked up as species 'A'.
            string sName = StringHandling.GetFirstToken(sSpecies, " - ");
            AssetService pService = AssetService.GetInstance();
            // A null service leaves pModel null, and the unit then falls back to ''.
            var pModel = pService?.GetMSXModelInfo(pService.GetActiveMSXModelName());
            // Species are matched on AssetId, ignoring case; no model, no species list or no match
            // gives ''.
            return pModel?.Species?.FirstOrDefault(p => string.Equals(p.AssetId, sName.Trim(), StringComparison.OrdinalIgnoreCase))?.Units ?? "";
        }

        /// <summary>The output layer field a display field is written to.</summary>
        public static string GetQualityField(this string sField)
        {
            // A trace field is tested first: 'Quality (N1)' maps to the Quality column, 'MSX (A)'
            // to MSX, and any other field is returned as it is.
            if (GetTraceNode(sField).Length > 0) return "Quality";
            if (GetMSXField(sField).Length > 0) return "MSX";
            return sField;
        }
    }
}
