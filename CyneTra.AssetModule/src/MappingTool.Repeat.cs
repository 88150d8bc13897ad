/*
 * Builds and applies map symbology for water and sewer asset layers: default symbols for each
 * asset type, renderers that color features by attribute values, and a few map utilities for
 * clearing the selection, zooming and PNG export. GetDefaultSymbolRef is the hub. ResetMapAsync,
 * the default-renderer builders and the color-coding methods all ask it for an asset-type symbol,
 * often recolored, and the line-symbol helpers near the end supply the marker-along-line symbols
 * it returns for pumps, valves and directed conduits. Layer, renderer and label changes are made
 * inside QueuedTask.Run; most methods return that Task, but ClearSelection and ApplySymbology
 * start the work without giving the caller anything to await. The color-coding methods share one
 * sequence: find the layer, require the field and at least one feature, build a unique-value,
 * class-break or heat-map renderer, then switch labels on or off.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Utl;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;
using CyneTra.Editor.SWMM.Info;
using CyneTra.Editor.Water;
using CyneTra.Editor.Water.Info;
using CyneTra.Model;
using CyneTra.Model.SWMM.Info;
using CyneTra.Model.Water.Info;
using CyneTra.Viewer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Drawing;
using CyneTra.Core.Water;
using System.IO;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Every member is static and the class holds no fields, so calls need no set-up order. The
    /// state the methods touch lives elsewhere: the active map view, the project's style items and
    /// the asset registration info from AssetService.
    /// </summary>
    public class MappingTool
    {
        /// <summary>
        /// Queues clearing of the active map's selection and returns at once, without waiting for
        /// the queued work to finish.
        /// </summary>
        public static void ClearSelection()
        {
            QueuedTask.Run(() =>
            {
                // MapView.Active is read inside the queued lambda, so the selection cleared is the
                // one on the map that is active when the work actually runs, not when the call was
                // made.
                if (MapView.Active.Map != null)
                {
                    MapView.Active.Map.SetSelection(null);
                }
            });
        }


        /// <summary>
        /// Hides the raster layer named Contour.tif in the active map. A missing view, map or layer
        /// makes it a no-op. Because the method is async void, callers cannot await it or learn
        /// when the layer has been hidden.
        /// </summary>
        public async static void ResetContour()
        {
            if (MapView.Active == null || MapView.Active.Map == null)
                return;
            
            // The true argument makes FindLayers search inside group layers as well, and OfType
            // keeps only raster layers, so a non-raster layer with the same name is ignored and
            // FirstOrDefault yields null.
            RasterLayer pRasterLayer = MapView.Active.Map.FindLayers("Contour.tif", true).OfType<RasterLayer>().FirstOrDefault();
            if (pRasterLayer != null)
            {
               await QueuedTask.Run(() =>
               {
                   // Visibility is changed only when the layer is currently visible, so calling
                   // this on an already hidden contour layer changes nothing.
                   if (pRasterLayer.IsVisible)
                        pRasterLayer.SetVisibility(false);
               });
            }
        }

        /// <summary>
        /// Restores the default symbology of asset layers: every asset layer when nAssetType is -1,
        /// otherwise only the layer whose asset type equals nAssetType. Water and sewer projects
        /// walk different enums, but both give a layer without an Active field a simple renderer
        /// and a layer with one an Active/Inactive unique-value renderer.
        /// </summary>
        public async static Task ResetMapAsync(int nAssetType = -1)
        {
            // The registration info is read once, before queuing, and then supplies the
            // water/sewer choice, the hide-inactive flag and the sewer flow-arrow settings used
            // inside the queued lambda.
            AssetRegInfo regInfo = AssetService.GetInstance().AssetRegInfo;
            bool bIsWater = regInfo.IsWater();
            await QueuedTask.Run(async () =>
            {
                if(bIsWater)
                {
                    // Counts down from Pipe to 0 and visits each integer value in that range. Any
                    // value for which GetAssetLayer finds no layer is skipped.
                    for (WaterAssetType i = WaterAssetType.Pipe; i >= 0; i--)
                    {
                        // With the default nAssetType of -1 every value passes. For example,
                        // nAssetType 2 skips all values except 2, so exactly one layer is reset.
                        if (nAssetType > -1 && nAssetType != (int)i)
                            continue;

                        FeatureLayer lyr = AssetModule.GetAssetLayer((int)i);
                        if (lyr == null)
                            continue;

                        // FindFieldAsync gives a negative index when the layer lacks an Active
                        // field, and that negative value selects the plain simple renderer below.
                        int nActiveFld = await LayerWrapper.FindFieldAsync(lyr, "Active");
                        bool bForcePoint = false;
                        // Pump and valve layers may hold points or lines. bForcePoint becomes true
                        // only for a point layer, which makes GetDefaultSymbolRef return a glyph
                        // marker instead of a marker-along-line symbol.
                        if(i == WaterAssetType.Pump || i == WaterAssetType.Valve)
                        {
                            bForcePoint = lyr.ShapeType == ArcGIS.Core.CIM.esriGeometryType.esriGeometryPoint;
                        }

                        if(nActiveFld < 0)
                        {
                            // Arrow size 0 is passed because water pipes get no flow arrows. A
                            // null definition means GetDefaultSymbolRef has no symbol for this
                            // asset type, and the layer keeps the renderer it already had.
                            SimpleRendererDefinition simpleRender = GetWaterDefaultRendererDef(regInfo.IsWater(), (int)i, bForcePoint, 0);
                            if(simpleRender != null)
                            {
                                CIMRenderer render = lyr.CreateRenderer(simpleRender);
                                lyr.SetRenderer(render);
                            }
                        }
                        else
                        {
                            // ScenarioHideInactive removes the Inactive class and turns off the
                            // default symbol, so on such layers only features whose Active value
                            // is 1 are drawn.
                            CIMUniqueValueRenderer pRender = GetWaterDefaultUVRenderer(regInfo.IsWater(),(int)i, bForcePoint, 0, regInfo.ScenarioHideInactive);
                            if (pRender != null)
                            {
                                lyr.SetRenderer(pRender);
                            }
                        }
                    }
                }
                else
                {
                    // Conduit flow arrows are drawn only when display info exists and
                    // ShowFlowDirection is set. Otherwise nConduitArrowSize stays 0 and conduits
                    // get a plain 2-point line.
                    MapDisplayInfo pDisplayInfo = regInfo.MapDisplayInfo;
                    int nConduitArrowSize = 0;
                    if (pDisplayInfo != null && pDisplayInfo.ShowFlowDirection)
                        nConduitArrowSize = pDisplayInfo.FlowArrowSize;

                    // Counts down from Project to 0 in the same way as the water branch, with the
                    // same nAssetType filter and the same skip for a missing layer.
                    for (SewerAssetType i = SewerAssetType.Project; i >= 0; i--)
                    {
                        if (nAssetType > -1 && nAssetType != (int)i)
                            continue;

                        FeatureLayer lyr = AssetModule.GetAssetLayer((int)i);
                        if (lyr == null)
                            continue;

                        int nActiveFld = await LayerWrapper.FindFieldAsync(lyr, "Active");
                        bool bForcePoint = false;
                        
                        // In the sewer branch only junction layers are checked for point geometry.
                        // Every other sewer type gets the fixed symbol kind chosen for it in
                        // GetDefaultSymbolRef: a point marker, a line or a polygon outline.
                        if (i == SewerAssetType.Junction)
                        {
                            bForcePoint = lyr.ShapeType == ArcGIS.Core.CIM.esriGeometryType.esriGeometryPoint;
                        }

                        if (nActiveFld < 0)
                        {
                            // regInfo.IsWater() is false on this branch, so despite the method's
                            // name the sewer switch of GetDefaultSymbolRef supplies the symbol,
                            // and the conduit arrow size takes effect.
                            SimpleRendererDefinition simpleRender = GetWaterDefaultRendererDef(regInfo.IsWater(), (int)i, bForcePoint, nConduitArrowSize);
                            if (simpleRender != null)
                            {
                                CIMRenderer render = lyr.CreateRenderer(simpleRender);
                                lyr.SetRenderer(render);
                            }
                        }
                        else
                        {
                            CIMUniqueValueRenderer pRender = GetWaterDefaultUVRenderer(regInfo.IsWater(), (int)i, bForcePoint, nConduitArrowSize, regInfo.ScenarioHideInactive);
                            if (pRender != null)
                            {
                                lyr.SetRenderer(pRender);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Returns a reference to the platform's default line symbol, recolored to pColor or, when
        /// pColor is null, to a fixed RGB default, with its width set to rLineWidth.
        /// </summary>
        public static CIMSymbolReference GetDefaultLineSymbolRef(CIMColor pColor = null, double rLineWidth = 1)
        {
            CIMSymbolReference pSymRef = null;
            var color = ColorFactory.Instance.CreateRGBColor(135, 206, 250);
            if (pColor != null)
                color = pColor;

            CIMLineSymbol sym = SymbolFactory.Instance.DefaultLineSymbol;
            sym.SetColor(color);
            sym.SetSize(rLineWidth);
            pSymRef = sym.MakeSymbolReference();

            return pSymRef;
        }

        /// <summary>
        /// Builds an outline-only polygon symbol. The solid fill layer, if there is one, is
        /// disabled rather than removed, and the first solid stroke, if there is one, takes the
        /// color and width. With no arguments the outline is 2 points wide in the fixed default
        /// color.
        /// </summary>
        public static CIMSymbolReference GetDefaultPolygonSymbolRef(CIMColor pColor = null, double rLineWidth = 2)
        {
            var color = pColor ?? ColorFactory.Instance.CreateRGBColor(135, 206, 250);
            CIMPolygonSymbol sym = SymbolFactory.Instance.DefaultPolygonSymbol;
            var cs = sym.SymbolLayers.OfType<CIMSolidFill>().FirstOrDefault();
            if (cs != null)
            {
                // Disabling keeps the fill layer in the symbol but stops it being drawn, so only
                // the outline shows.
                cs.Enable = false;
            }
            var s = sym.SymbolLayers.OfType<CIMSolidStroke>().FirstOrDefault();
            if (s != null)
            {
                s.Color = color;
                s.Width = rLineWidth;
            }

            return sym.MakeSymbolReference();
        }

        /// <summary>
        /// Returns an X-style simple marker of size rSize in pColor, or in a fixed default color
        /// when pColor is null.
        /// </summary>
        public static CIMSymbolReference GetDefaultPointSymbolRef(CIMColor pColor = null, double rSize = 8)
        {
            CIMSymbolReference pSymRef = null;
            var color = ColorFactory.Instance.CreateRGBColor(135, 206, 250);
            if (pColor != null)
                color = pColor;

            if (pColor != null)
                color = pColor;

            CIMPointSymbol pSym2 = SymbolFactory.Instance.ConstructPointSymbol(color, rSize, SimpleMarkerStyle.X);
            // Turning the X by 45 degrees makes its arms horizontal and vertical.
            pSym2.SetAngle(45);
            pSymRef = pSym2.MakeSymbolReference();

            return pSymRef;
        }
        /// <summary>
        /// Selects a symbol by bIsWater and nAssetType, using pColor when given and a per-type
        /// default color otherwise. bForcePoint matters only for water pumps and valves and sewer
        /// junctions, nConduitArrowSize only for sewer conduits, and bForColorCode only for
        /// hydrants, check valves and storage. A type absent from both switches leaves the result
        /// null, which GetWaterDefaultRendererDef and GetWaterDefaultUVRenderer pass on as no
        /// symbol.
        /// </summary>
        public static CIMSymbolReference GetDefaultSymbolRef(bool bIsWater, int nAssetType, CIMColor pColor = null, bool bForcePoint = false, int nConduitArrowSize = 0,
           bool bForColorCode = false)
        {
            CIMSymbolReference pSymRef = null;
            CIMColor pSymColor = null;
            if (bIsWater)
            {
                switch (nAssetType)
                {
                    case (int)WaterAssetType.Demand:
                        {
                            if (pColor != null)
                                pSymColor = pColor;

                            if (pSymColor == null)
                                pSymColor = ColorFactory.Instance.CreateRGBColor(154, 205, 50);

                            // A 4-point circle marker. The sewer cleanout case below builds the
                            // same shape with the same default color.
                            pSymRef = SymbolFactory.Instance.ConstructPointSymbol(pSymColor, 4, SimpleMarkerStyle.Circle).MakeSymbolReference();
                        }
                        break;
                    case (int)WaterAssetType.Hydrant:
                        {
                            if (pColor != null)
                                pSymColor = pColor;

                            if (pSymColor == null)
                                pSymColor = ColorFactory.Instance.CreateRGBColor(70, 130, 180);

                            // For color-coding, a different glyph and size from the same font are
                            // used with a zero-width outline, so the marker shows only its fill
                            // color. The ordinary form outlines the glyph with a 1-point stroke of
                            // the same color.
                            if (bForColorCode)
                            {
                                CIMCharacterMarker pChrMarker = SymbolFactory.Instance.ConstructMarker(85, "ESRI Enviro Hazard Sites", "Regular", 13, pSymColor) as CIMCharacterMarker;
                                CIMPolygonSymbol pPoySym = pChrMarker.Symbol as CIMPolygonSymbol;
                                // A character marker draws its glyph through a polygon symbol.
                                // Overwriting that symbol's first layer with a stroke in pSymColor
                                // makes the glyph's outline match the color chosen for the class.
                                pPoySym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 0, SimpleLineStyle.Solid);
                                pSymRef = SymbolFactory.Instance.ConstructPointSymbol((CIMMarker)pChrMarker).MakeSymbolReference();
                            }
                            else
                            {
                                CIMCharacterMarker pChrMarker = SymbolFactory.Instance.ConstructMarker(84, "ESRI Enviro Hazard Sites", "Regular", 12, pSymColor) as CIMCharacterMarker;
                                CIMPolygonSymbol pPoySym = pChrMarker.Symbol as CIMPolygonSymbol;
                                pPoySym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 1, SimpleLineStyle.Solid);
                                pSymRef = SymbolFactory.Instance.ConstructPointSymbol((CIMMarker)pChrMarker).MakeSymbolReference();
                            }
                        }
                        break;
                    case (int)WaterAssetType.CheckValve:
                        {
                            if (pColor != null)
                                pSymColor = pColor;

                            if (pSymColor == null)
                                pSymColor = ColorFactory.Instance.CreateRGBColor(70, 130, 180);

                            if (bForColorCode)
                            {
                                CIMCharacterMarker pChrMarker = SymbolFactory.Instance.ConstructMarker(63, "ESRI Enviro Hazard Sites", "Regular", 14, pSymColor) as CIMCharacterMarker;
                                CIMPolygonSymbol pPoySym = pChrMarker.Symbol as CIMPolygonSymbol;
                                pPoySym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 0, SimpleLineStyle.Solid);
                                pSymRef = SymbolFactory.Instance.ConstructPointSymbol((CIMMarker)pChrMarker).MakeSymbolReference();
                            }
                            else
                            {
                                CIMCharacterMarker pChrMarker = SymbolFactory.Instance.ConstructMarker(62, "ESRI Enviro Hazard Sites", "Regular", 11, pSymColor) as CIMCharacterMarker;
                                CIMPolygonSymbol pPoySym = pChrMarker.Symbol as CIMPolygonSymbol;
                                pPoySym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 1, SimpleLineStyle.Solid);
                                pSymRef = SymbolFactory.Instance.ConstructPointSymbol((CIMMarker)pChrMarker).MakeSymbolReference();
                            }
                        }
                        break;
                    // A point layer gets a glyph marker with a 2-point outline. A line layer gets
                    // GetPumpSymbol, which repeats a glyph along the line every 300 units.
                    case (int)WaterAssetType.Pump:
                        {
                            if (bForcePoint)
                            {
                                if (pColor != null)
                                    pSymColor = pColor;

                                if (pSymColor == null)
                                    pSymColor = ColorFactory.Instance.CreateRGBColor(169, 169, 169);

                                CIMCharacterMarker pChrMarker = SymbolFactory.Instance.ConstructMarker(50, "ESRI AMFM Water", "Regular", 12, pSymColor) as CIMCharacterMarker;
                                CIMPolygonSymbol pPoySym = pChrMarker.Symbol as CIMPolygonSymbol;
                                pPoySym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 2, SimpleLineStyle.Solid);
                                pSymRef = SymbolFactory.Instance.ConstructPointSymbol((CIMMarker)pChrMarker).MakeSymbolReference();
                            }
                            else
                            {
                                if (pColor != null)
                                    pSymColor = pColor;

                                if (pSymColor == null)
                                    pSymColor = ColorFactory.Instance.CreateRGBColor(255, 160, 122); 

                                var lSym = GetPumpSymbol(pSymColor, true, 12);
                                // SetColor is applied to the result because GetPumpSymbol creates
                                // its glyph fill in a fixed color and adds a stroke layer with no
                                // color of its own.
                                lSym.SetColor(pSymColor);
                                pSymRef = lSym.MakeSymbolReference();
                            }
                        }
                        break;
                    // Same point-or-line split as the pump. Only the point glyph and the default
                    // colors differ, and the line form comes from GetValveSymbol.
                    case (int)WaterAssetType.Valve:
                        {
                            if (bForcePoint)
                            {
                                if (pColor != null)
                                    pSymColor = pColor;

                                if (pSymColor == null)
                                    pSymColor = ColorFactory.Instance.CreateRGBColor(169, 169, 169);

                                CIMCharacterMarker pChrMarker = SymbolFactory.Instance.ConstructMarker(46, "ESRI AMFM Water", "Regular", 12, pSymColor) as CIMCharacterMarker;
                                CIMPolygonSymbol pPoySym = pChrMarker.Symbol as CIMPolygonSymbol;
                                pPoySym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 2, SimpleLineStyle.Solid);
                                pSymRef = SymbolFactory.Instance.ConstructPointSymbol((CIMMarker)pChrMarker).MakeSymbolReference();
                            }
                            else
                            {
                                if (pColor != null)
                                    pSymColor = pColor;

                                if (pSymColor == null)
                                    pSymColor = ColorFactory.Instance.CreateRGBColor(154, 205, 50);
                               
                                // bForward false turns the valve glyph 180 degrees, and the size
                                // is 15. The glyph fill is created in a fixed color, hence the
                                // SetColor on the next line.
                                var lSym = GetValveSymbol(pSymColor, false, 15);
                                lSym.SetColor(pSymColor);
                                pSymRef = lSym.MakeSymbolReference();
                            }
                        }
                        break;
                    // Water pipes use the default line symbol at its own width. Unlike sewer
                    // conduits they never get direction arrows, whatever arrow size is passed.
                    case (int)WaterAssetType.Pipe:
                        {
                            if (pColor != null)
                                pSymColor = pColor;

                            if (pSymColor == null)
                                pSymColor = ColorFactory.Instance.CreateRGBColor(135, 206, 250); 

                            CIMLineSymbol lSym = SymbolFactory.Instance.DefaultLineSymbol;
                            lSym.SetColor(pSymColor);
                            pSymRef = lSym.MakeSymbolReference();
                        }
                        break;
                }

            }
            else
            {
                switch (nAssetType)
                {
                    // ColorCodeBooleanField, ColorCodeSystemSafety and CBRendererGraduatedColors
                    // also use this case as a generic point symbol for point layers.
                    case (int)SewerAssetType.Cleanout:
                        {
                            if (pColor != null)
                                pSymColor = pColor;

                            if (pSymColor == null)
                                pSymColor = ColorFactory.Instance.CreateRGBColor(154, 205, 50);

                            pSymRef = SymbolFactory.Instance.ConstructPointSymbol(pSymColor, 4, SimpleMarkerStyle.Circle).MakeSymbolReference();
                        }
                        break;
                    case (int)SewerAssetType.Inlet:
                        {
                            if (pColor != null)
                                pSymColor = pColor;

                            if (pSymColor == null)
                                pSymColor = ColorFactory.Instance.CreateRGBColor(255, 228, 196);

                            // An 8-point square marker, built as a marker first so its Rotation
                            // can be set before it is wrapped in a point symbol.
                            CIMMarker circle5_P = SymbolFactory.Instance.ConstructMarker(pSymColor, 8, SimpleMarkerStyle.Square);
                            circle5_P.Rotation = 180;
                            pSymRef = SymbolFactory.Instance.ConstructPointSymbol(circle5_P).MakeSymbolReference();
                        }
                        break;
                    case (int)SewerAssetType.Outfall:
                        {
                            if (pColor != null)
                                pSymColor = pColor;

                            if (pSymColor == null)
                                pSymColor = ColorFactory.Instance.CreateRGBColor(139, 69, 19);

                            pSymRef = SymbolFactory.Instance.ConstructPointSymbol(pSymColor, 6, SimpleMarkerStyle.Diamond).MakeSymbolReference();
                        }
                        break;
                    case (int) SewerAssetType.Storage:
                        {
                            if (pColor != null)
                                pSymColor = pColor;

                            if (pSymColor == null)
                                pSymColor = ColorFactory.Instance.CreateRGBColor(70, 130, 180);

                            // Uses the same glyph pair and sizes as the water check valve. The
                            // ordinary form here has a 2-point outline instead of 1.
                            if (bForColorCode)
                            {
                                CIMCharacterMarker pChrMarker = SymbolFactory.Instance.ConstructMarker(63, "ESRI Enviro Hazard Sites", "Regular", 14, pSymColor) as CIMCharacterMarker;
                                CIMPolygonSymbol pPoySym = pChrMarker.Symbol as CIMPolygonSymbol;
                                pPoySym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 0, SimpleLineStyle.Solid);
                                pSymRef = SymbolFactory.Instance.ConstructPointSymbol((CIMMarker)pChrMarker).MakeSymbolReference();
                            }
                            else
                            {
                                CIMCharacterMarker pChrMarker = SymbolFactory.Instance.ConstructMarker(62, "ESRI Enviro Hazard Sites", "Regular", 11, pSymColor) as CIMCharacterMarker;
                                CIMPolygonSymbol pPoySym = pChrMarker.Symbol as CIMPolygonSymbol;
                                pPoySym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 2, SimpleLineStyle.Solid);
                                pSymRef = SymbolFactory.Instance.ConstructPointSymbol((CIMMarker)pChrMarker).MakeSymbolReference();
                            }
                        }
                        break;
                    // Uses the same pump glyph and the same GetPumpSymbol line symbol as a water
                    // pump. bForcePoint, set by ResetMapAsync for junction layers with point
                    // geometry, selects the glyph marker.
                    case (int)SewerAssetType.Junction:
                        {
                            if (bForcePoint)
                            {
                                if (pColor != null)
                                    pSymColor = pColor;

                                if (pSymColor == null)
                                    pSymColor = ColorFactory.Instance.CreateRGBColor(169, 169, 169);

                                CIMCharacterMarker pChrMarker = SymbolFactory.Instance.ConstructMarker(50, "ESRI AMFM Water", "Regular", 12, pSymColor) as CIMCharacterMarker;
                                CIMPolygonSymbol pPoySym = pChrMarker.Symbol as CIMPolygonSymbol;
                                pPoySym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 2, SimpleLineStyle.Solid);
                                pSymRef = SymbolFactory.Instance.ConstructPointSymbol((CIMMarker)pChrMarker).MakeSymbolReference();
                            }
                            else
                            {
                                if (pColor != null)
                                    pSymColor = pColor;

                                if (pSymColor == null)
                                    pSymColor = ColorFactory.Instance.CreateRGBColor(255, 160, 122); 

                                var lSym = GetPumpSymbol(pSymColor, true, 12);
                                lSym.SetColor(pSymColor);
                                pSymRef = lSym.MakeSymbolReference();
                            }
                        }
                        break;
                    // Sewer pumps, orifices and weirs are all drawn with the default line symbol
                    // and differ only in their default color.
                    case (int)SewerAssetType.Pump:
                        {
                            if (pColor != null)
                                pSymColor = pColor;

                            if (pSymColor == null)
                                pSymColor = ColorFactory.Instance.CreateRGBColor(128,128,0);

                            CIMLineSymbol lSym = SymbolFactory.Instance.DefaultLineSymbol;
                            lSym.SetColor(pSymColor);
                            pSymRef = lSym.MakeSymbolReference();
                        }
                        break;
                    case (int)SewerAssetType.Orifice:
                        {
                            if (pColor != null)
                                pSymColor = pColor;

                            if (pSymColor == null)
                                pSymColor = ColorFactory.Instance.CreateRGBColor(50, 205, 50);

                            CIMLineSymbol lSym = SymbolFactory.Instance.DefaultLineSymbol;
                            lSym.SetColor(pSymColor);
                            pSymRef = lSym.MakeSymbolReference();
                        }
                        break;
                    case (int)SewerAssetType.Weir:
                        {
                            if (pColor != null)
                                pSymColor = pColor;

                            if (pSymColor == null)
                                pSymColor = ColorFactory.Instance.CreateRGBColor(143, 188, 143);

                            CIMLineSymbol lSym = SymbolFactory.Instance.DefaultLineSymbol;
                            lSym.SetColor(pSymColor);
                            pSymRef = lSym.MakeSymbolReference();
                        }
                        break;
                    case (int)SewerAssetType.Conduit:
                        {
                            if (pColor != null)
                                pSymColor = pColor;

                            if (pSymColor == null)
                                pSymColor = ColorFactory.Instance.CreateRGBColor(135, 206, 250);

                            // A positive arrow size makes GetPipeDirectionSymbol repeat an arrow
                            // glyph of that size along the line. ColorCodePipeShapeType,
                            // ColorCodeBooleanField and CBRendererGraduatedColors pass 0, so their
                            // conduits are plain 2-point lines.
                            if(nConduitArrowSize > 0)
                            {
                                CIMLineSymbol lSymb1 = GetPipeDirectionSymbol(true, nConduitArrowSize, pSymColor);
                                lSymb1.SetColor(pSymColor);
                                pSymRef = lSymb1.MakeSymbolReference();
                            }
                            else
                            {
                                CIMLineSymbol lSym = SymbolFactory.Instance.DefaultLineSymbol;
                                lSym.SetColor(pSymColor);
                                lSym.SetSize(2);
                                pSymRef = lSym.MakeSymbolReference();
                            }
                        }
                        break;
                    case (int)SewerAssetType.Landuse:
                        {
                            if (pColor != null)
                                pSymColor = pColor;

                            if (pSymColor == null)
                                pSymColor = ColorFactory.Instance.CreateRGBColor(210, 180, 140);

                            // The fill color is cleared and only the outline takes pSymColor.
                            // ColorCodeBooleanField relies on this case for polygon layers.
                            CIMPolygonSymbol lSym = SymbolFactory.Instance.DefaultPolygonSymbol;
                            lSym.SetColor(null);
                            lSym.SetOutlineColor(pSymColor); 
                            pSymRef = lSym.MakeSymbolReference();
                        }
                        break;
                    case (int)SewerAssetType.Project:
                        {
                            if (pColor != null)
                                pSymColor = pColor;

                            if (pSymColor == null)
                                pSymColor = ColorFactory.Instance.CreateRGBColor(70, 130, 180);

                            // A 30-point glyph marker, the largest in this table, with a
                            // zero-width outline.
                            CIMCharacterMarker pChrMarker = SymbolFactory.Instance.ConstructMarker(216, "Webdings", "Regular", 30, pSymColor) as CIMCharacterMarker;
                            CIMPolygonSymbol pPoySym = pChrMarker.Symbol as CIMPolygonSymbol;
                            pPoySym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 0, SimpleLineStyle.Solid);
                            pSymRef = SymbolFactory.Instance.ConstructPointSymbol((CIMMarker)pChrMarker).MakeSymbolReference();
                        }
                        break;
                }
            }

            return pSymRef;
        }

        /// <summary>
        /// Returns the first token of sField split at '(' using StringHandling.GetFirstToken.
        /// ApplyColorCodes and CBRendererGraduatedColors use this base name to look the field up in
        /// the layer, and the latter also uses it in label expressions.
        /// </summary>
        public static string GetQualityField(string sField)
        {
            return StringHandling.GetFirstToken(sField, "(");
        }

        /// <summary>
        /// Returns an empty string unless sField is non-empty, contains '(' and contains 'Quality'.
        /// Otherwise it takes what TrimFirstToken leaves after '(' and cuts that at ')' with
        /// GetFirstToken.
        /// </summary>
        public static string GetTraceNode(string sField)
        {
            // The null-or-empty check comes first so that the IndexOf calls below never run on a
            // null string.
            if (string.IsNullOrEmpty(sField))
                return "";

            if (sField.IndexOf("(") < 0)
                return "";

            if (sField.IndexOf("Quality") < 0)
                return "";

            return StringHandling.GetFirstToken(StringHandling.TrimFirstToken(sField, "("), ")");
        }

        /// <summary>
        /// Returns an empty string unless sField is non-empty and contains both '(' and 'MSX'. A '
        /// - ' suffix is removed before the parenthesized part is extracted. It is added back only
        /// when it is ' - Min', ' - Max' or ' - Avg', and any other suffix is dropped.
        /// </summary>
        public static string GetMSXField(string sField)
        {
            if (string.IsNullOrEmpty(sField))
                return "";

            if (sField.IndexOf("(") < 0)
                return "";

            if (sField.IndexOf("MSX") < 0)
                return "";

            string sReturn = sField;
            // Cutting at ' - ' first keeps the statistic suffix out of the TrimLastCharacter step
            // below, which removes one character from the end of whatever text remains.
            if(sField.IndexOf(" - ") > -1)
            {
                sReturn = StringHandling.GetFirstToken(sReturn, " - ");
            }
            sReturn = StringHandling.TrimLastCharacter(StringHandling.TrimFirstToken(sReturn, "("));
            // The suffix checks read the original sField, not sReturn. They run in the order Min,
            // Max, Avg, and the first match wins.
            if (sField.IndexOf(" - Min") > -1)
                sReturn += " - Min";
            else if (sField.IndexOf(" - Max") > -1)
                sReturn += " - Max";
            else if (sField.IndexOf(" - Avg") > -1)
                sReturn += " - Avg";
            return sReturn;
        }

        /// <summary>
        /// Returns an empty string for null, empty or parenthesis-free input. Otherwise it returns
        /// TrimFirstToken at '(' with its last character removed. Unlike GetMSXField it does not
        /// require 'MSX' and does not remove a ' - ' suffix first.
        /// </summary>
        public static string GetMSXUnit(string sField)
        {
            if (string.IsNullOrEmpty(sField))
                return "";

            if (sField.IndexOf("(") < 0)
                return "";

            return StringHandling.TrimLastCharacter(StringHandling.TrimFirstToken(sField, "("));
        }

        /// <summary>
        /// Applies a saved symbology, stored as a .lyrx layer file, to the layer named sLayer. The
        /// work is queued, and this method returns before it finishes. The layer is hidden when no
        /// saved info exists, when the info's ApplyAssetType entry for nAssetType is false, or when
        /// the file is missing. Otherwise it is shown with the file's renderer.
        /// </summary>
        public static void ApplySymbology(string sLayer, int nAssetType, SymbologyType nType, string sSymbology, bool bLabel)
        {
            QueuedTask.Run(async () =>
            {
                var pFeatureLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pFeatureLayer == null)
                    return;

                SymbologyInfo pInfo = AssetService.GetInstance().GetSavedSymbologyInfo(nType, sSymbology);
                // ApplyAssetType is indexed directly by nAssetType, so nAssetType must lie within
                // that array's bounds.
                if (pInfo == null || !pInfo.ApplyAssetType[nAssetType])         
                {
                    pFeatureLayer.SetVisibility(false);
                    return;
                }

                string sPath = AssetService.GetInstance().GetSavedSymbologyPath(nType,true);
                // The file is the symbology name plus .lyrx inside the saved-symbology folder. For
                // example, sSymbology "Age" reads Age.lyrx from the path that
                // GetSavedSymbologyPath returns.
                string layerFile = Path.Combine(sPath, sSymbology + ".lyrx");
                if (!System.IO.File.Exists(layerFile))
                {
                    pFeatureLayer.SetVisibility(false);
                    return;
                }

                try
                {
                    var lyrDocFromLyrxFile = new LayerDocument(layerFile);
                    var cimLyrDoc = lyrDocFromLyrxFile.GetCIMLayerDocument();
                    // Only the first layer definition in the file is used. If it is not a feature
                    // layer the cast throws, the catch below ends the work, and the layer is not
                    // made visible by this call.
                    CIMFeatureLayer pDef = (CIMFeatureLayer)cimLyrDoc.LayerDefinitions[0];
                    // With labels on, the whole layer definition from the file replaces the
                    // layer's own, bringing the file's label classes with it. With labels off,
                    // only label visibility changes and the layer's other definition settings are
                    // kept.
                    if (bLabel)
                    {
                        pFeatureLayer.SetLabelVisibility(true);
                        pFeatureLayer.SetDefinition(pDef);
                    }
                    else
                    {
                        pFeatureLayer.SetLabelVisibility(false);
                    }

                    // The renderer is applied in both cases, so colors follow the file even when
                    // its labels are not used.
                    CIMRenderer rendererFromLayerFile = pDef.Renderer;
                    pFeatureLayer.SetRenderer(rendererFromLayerFile);

                    pFeatureLayer.SetVisibility(true);
                }
                catch (Exception e)
                {
                }
            });
         }

        /// <summary>
        /// Picks a color-coding style from the field's data type. SmallInteger fields get the
        /// Yes/No renderer of ColorCodeBooleanField, String fields a unique-value renderer, and
        /// every other type the graduated or heat-map renderer of CBRendererGraduatedColors. The
        /// returned Task covers only this dispatch, because the chosen method queues its own work
        /// and is not awaited here.
        /// </summary>
        public static Task ApplyColorCodes(string sLayer, string sField, bool bLabel = false, string sUnit = "", bool bForceHeatMapDisplay = false, CIMSymbolReference pDefaultSymRef = null)
        {
            return QueuedTask.Run(async () =>
            {
                FeatureLayer pFeatureLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pFeatureLayer == null)
                    return;

                // The field is looked up by the base name from GetQualityField, so a display name
                // carrying a parenthesized suffix still finds its attribute.
                int nFldIdx = await LayerWrapper.FindFieldAsync(pFeatureLayer,GetQualityField(sField));
                if (nFldIdx < 0)
                    return;

                // A layer with no features keeps its current renderer, because there are no values
                // to classify.
                if (await LayerWrapper.GetCount(pFeatureLayer) < 1)
                    return;

                FieldType pFldType = await LayerWrapper.GetFieldType(pFeatureLayer, nFldIdx);
                // A SmallInteger field is treated as a flag holding -1 or 0. On this path labels
                // stay off and no unit is passed, whatever bLabel and sUnit were.
                if(pFldType== FieldType.SmallInteger)
                    ColorCodeBooleanField(pFeatureLayer, sField,false, "", pDefaultSymRef);
                else if (pFldType == FieldType.String )
                    UniqueValueRendererAsync(pFeatureLayer, sField,pDefaultSymRef, bLabel);
                else
                    CBRendererGraduatedColors(pFeatureLayer, sField, bLabel, sUnit, bForceHeatMapDisplay, pDefaultSymRef);
            });
        }

        /// <summary>
        /// Picks a random entry of the KnownColor enum, skipping the first 28 entries. Random.Next
        /// excludes its upper bound, so with N entries the index is drawn from 28 to N-2 and the
        /// last entry is never chosen.
        /// </summary>
        public static Color GetRandomColor()
        {
            Random rand = new Random();
            var knownColors = (KnownColor[])Enum.GetValues(typeof(KnownColor));
            var color = knownColors[rand.Next(28, knownColors.Length - 1)];
            return Color.FromKnownColor(color);
        }

        /// <summary>
        /// Builds a unique-value renderer with one class per XsectType from 0 through ARCH. Each
        /// class matches the field text against the enum member name and is drawn as a plain
        /// conduit line in a random color. Colors come from GetRandomColor, so they change on every
        /// call and two classes can get the same color.
        /// </summary>
        public static Task ColorCodePipeShapeType(string sLayer, string sField, bool bLabel = false, string sUnit = "", CIMSymbolReference pDefaultSymRef = null)
        {
            return QueuedTask.Run(async () =>
            {
                FeatureLayer pFeatureLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pFeatureLayer == null)
                    return;

                int nFldIdx = await LayerWrapper.FindFieldAsync(pFeatureLayer, sField);
                if (nFldIdx < 0)
                    return;

                if (await LayerWrapper.GetCount(pFeatureLayer) < 1)
                    return;

                var listUniqueValueClasses = new List <CIMUniqueValueClass>();

                // Counts through each integer from 0 to ARCH. Class values and labels are
                // nType.ToString(), so the field must hold the names exactly as the enum spells
                // them.
                for (XsectType nType = 0; nType <= XsectType.ARCH; nType++)
                {

                    List<CIMUniqueValue> listUniqueValuesCat = new List<CIMUniqueValue>
                    {
                        new CIMUniqueValue
                        {
                            FieldValues = new[] { nType.ToString() }
                        }
                    };

                    CIMUniqueValueClass uniqueValueClassCat = new CIMUniqueValueClass
                    {
                        Editable = true,
                        Label = nType.ToString(),
                        Patch = PatchShape.Default,
                        Symbol = GetDefaultSymbolRef(false, (int)SewerAssetType.Conduit, ColorFactory.Instance.CreateColor(GetRandomColor()), false, 0, false),
                        Visible = true,
                        Values = listUniqueValuesCat.ToArray()
                    };

                    listUniqueValueClasses.Add(uniqueValueClassCat);
                }

                var uvg = new CIMUniqueValueGroup
                {
                    Classes = listUniqueValueClasses.ToArray()
                };
                List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };
                // The single field in Fields is the attribute that class values are compared
                // against. sField is used as passed, with no case correction.
                var uvr = new CIMUniqueValueRenderer
                {
                    UseDefaultSymbol = true,
                    DefaultLabel = "all other values",
                    DefaultSymbol = pDefaultSymRef,
                    Groups = listUniqueValueGroups.ToArray(),
                    Fields = new[] { sField }
                };

                pFeatureLayer.SetRenderer(uvr);

                // Labels are either switched off, or switched on with the first label class
                // rewritten. Without a label class, labels are on but keep their existing
                // expression.
                if (!bLabel)
                {
                    pFeatureLayer.SetLabelVisibility(false);
                }
                else
                {
                    pFeatureLayer.SetLabelVisibility(true);

                    // Label changes live in the layer's CIM definition, which is edited here and
                    // only takes effect when written back by SetDefinition below.
                    CIMFeatureLayer lyrDefn = pFeatureLayer.GetDefinition() as CIMFeatureLayer;
                    if (lyrDefn == null)
                        return;

                    var listLabelClasses = lyrDefn.LabelClasses.ToList();
                    var theLabelClass = listLabelClasses.FirstOrDefault();
                    if (theLabelClass == null)
                        return;

                    // A unit is appended to the value with a space. For example, sField Shape and
                    // sUnit m give the Arcade expression return $feature.Shape+' m';
                    if (string.IsNullOrEmpty(sUnit))
                    {
                        theLabelClass.Expression = "return $feature." + sField + ";";
                    }
                    else
                    {
                        theLabelClass.Expression = "return $feature." + sField + "+' " + sUnit + "';";
                    }

                    pFeatureLayer.SetDefinition(lyrDefn);
                }
            });
        }

        /// <summary>
        /// Same structure as ColorCodePipeShapeType, but with one class per valve type from PRV
        /// through GPV, each in a fixed color, drawn with the water valve symbol. When
        /// pDefaultSymRef is null, values matching no class fall back to the valve symbol in its
        /// default color.
        /// </summary>
        public static Task ColorCodeValveType(string sLayer, string sField, bool bLabel = false, string sUnit = "", CIMSymbolReference pDefaultSymRef = null)
        {
            return QueuedTask.Run(async () =>
            {
                FeatureLayer pFeatureLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (pFeatureLayer == null)
                    return;

                int nFldIdx = await LayerWrapper.FindFieldAsync(pFeatureLayer, sField);
                if (nFldIdx < 0)
                    return;

                if (await LayerWrapper.GetCount(pFeatureLayer) < 1)
                    return;

                var listUniqueValueClasses = new List<CIMUniqueValueClass>();

                for (ValveType nType = ValveType.PRV; nType <= ValveType.GPV; nType++)
                {
                    List<CIMUniqueValue> listUniqueValuesCat = new List<CIMUniqueValue>
                    {
                        new CIMUniqueValue
                        {
                            FieldValues = new[] { nType.ToString() }
                        }
                    };

                    // BlueRGB is the color for any integer value in the PRV..GPV range that the
                    // switch below does not list.
                    CIMColor pColor = ColorFactory.Instance.BlueRGB;
                    switch(nType)
                    {
                        case ValveType.PRV:
                            pColor = ColorFactory.Instance.CreateRGBColor(255, 128, 237);  break;
                        case ValveType.PSV:
                            pColor = ColorFactory.Instance.CreateRGBColor(6, 85, 53); break;
                        case ValveType.FCV:
                            pColor = ColorFactory.Instance.CreateRGBColor(0, 255, 255); break;
                        case ValveType.TCV:
                            pColor = ColorFactory.Instance.CreateRGBColor(64, 224, 208); break;
                        case ValveType.PBV:
                            pColor = ColorFactory.Instance.CreateRGBColor(128, 128, 0); break;
                        case ValveType.PCV:
                            pColor = ColorFactory.Instance.CreateRGBColor(0, 128, 128); break;
                        case ValveType.GPV:
                            pColor = ColorFactory.Instance.CreateRGBColor(0, 255, 0); break;
                    }
                    // bForcePoint false selects the marker-along-line form of the valve symbol
                    // from GetValveSymbol.
                    CIMUniqueValueClass uniqueValueClassCat = new CIMUniqueValueClass
                    {
                        Editable = true,
                        Label = nType.ToString(),
                        Patch = PatchShape.Default,
                        Symbol = GetDefaultSymbolRef(true,(int)WaterAssetType.Valve, pColor, false, 0, false),
                        Visible = true,
                        Values = listUniqueValuesCat.ToArray()
                    };

                    listUniqueValueClasses.Add(uniqueValueClassCat);
                }

                var uvg = new CIMUniqueValueGroup
                {
                    Classes = listUniqueValueClasses.ToArray()
                };
                List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };
                var uvr = new CIMUniqueValueRenderer
                {
                    UseDefaultSymbol = true,
                    DefaultLabel = "all other values",
                    DefaultSymbol = pDefaultSymRef == null ? GetDefaultSymbolRef(true, (int)WaterAssetType.Valve, null, false, 0, false) : pDefaultSymRef,
                    Groups = listUniqueValueGroups.ToArray(),
                    Fields = new[] { sField }
                };

                pFeatureLayer.SetRenderer(uvr);

                if (!bLabel)
                {
                    pFeatureLayer.SetLabelVisibility(false);
                }
                else
                {
                    pFeatureLayer.SetLabelVisibility(true);

                    CIMFeatureLayer lyrDefn = pFeatureLayer.GetDefinition() as CIMFeatureLayer;
                    if (lyrDefn == null)
                        return;

                    var listLabelClasses = lyrDefn.LabelClasses.ToList();
                    var theLabelClass = listLabelClasses.FirstOrDefault();
                    if (theLabelClass == null)
                        return;

                    // This label expression never includes a unit, unlike the pipe-shape and
                    // boolean renderers.
                    theLabelClass.Expression = "return $feature." + sField + ";";
                    pFeatureLayer.SetDefinition(lyrDefn);
                }
            });
        }

        /// <summary>
        /// Colors a flag field. Value -1 is the red Yes class, 0 is the green No class, and all
        /// other values fall to pDefaultSymRef. Unlike its siblings it takes a layer object rather
        /// than a layer name, and ApplyColorCodes calls it for SmallInteger fields.
        /// </summary>
        public static Task ColorCodeBooleanField(FeatureLayer featureLayer, string sField,bool bLabel = false, string sUnit = "", CIMSymbolReference pDefaultSymRef = null)
        {
            return QueuedTask.Run(async () =>
            {
                // The field must exist and the layer must hold at least one feature; otherwise the
                // task ends without changing the renderer or labels.
                if (await LayerWrapper.FindFieldAsync(featureLayer, sField) < 0)
                    return;

                if (await LayerWrapper.GetCount(featureLayer) < 1)
                    return;

                // Without a template, one is chosen from the layer geometry: a conduit line for
                // polylines, a land-use outline for polygons, and a cleanout circle for points and
                // every other shape.
                CIMSymbolReference pSymbol = pDefaultSymRef;
                if(pSymbol == null)
                {
                    if (featureLayer.ShapeType == esriGeometryType.esriGeometryPolyline)
                        pSymbol = GetDefaultSymbolRef(false, (int)SewerAssetType.Conduit, null, false, 0, false);
                    else if(featureLayer.ShapeType == esriGeometryType.esriGeometryPolygon)
                        pSymbol = GetDefaultSymbolRef(false, (int)SewerAssetType.Landuse, null, false, 0, false);
                    else
                        pSymbol = GetDefaultSymbolRef(false, (int)SewerAssetType.Cleanout, null, false, 0, false);
                }
                
                List<CIMUniqueValue> listUniqueValuesYes = new List<CIMUniqueValue>
                {
                    new CIMUniqueValue
                    {
                        FieldValues = new[] { "-1" }
                    }
                };

                CIMUniqueValueClass uniqueValueClassYes = new CIMUniqueValueClass
                {
                    Editable = true,
                    Label = "Yes",
                    Patch = PatchShape.Default,
                    Symbol = SetSymbolColor(pSymbol, ColorFactory.Instance.RedRGB),
                    Visible = true,
                    Values = listUniqueValuesYes.ToArray()
                };

                List<CIMUniqueValue> listUniqueValuesNo = new List<CIMUniqueValue>
                {
                    new CIMUniqueValue
                    {
                        FieldValues = new[] { "0" }
                    }
                };

                CIMUniqueValueClass uniqueValueClassNo = new CIMUniqueValueClass
                {
                    Editable = true,
                    Label = "No",
                    Patch = PatchShape.Default,
                    Symbol = SetSymbolColor(pSymbol, ColorFactory.Instance.GreenRGB),
                    Visible = true,
                    Values = listUniqueValuesNo.ToArray()
                };

               List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass> {uniqueValueClassYes, uniqueValueClassNo};
               var uvg = new CIMUniqueValueGroup
               {
                   Classes = listUniqueValueClasses.ToArray()
               };
               List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };
               var uvr = new CIMUniqueValueRenderer
               {
                   UseDefaultSymbol = true,
                   DefaultLabel = "all other values",
                   DefaultSymbol = pDefaultSymRef,
                   Groups = listUniqueValueGroups.ToArray(),
                   Fields = new[] { sField }
               };

               featureLayer.SetRenderer(uvr);

                if (!bLabel)
                {
                    featureLayer.SetLabelVisibility(false);
                }
                else
                {
                    featureLayer.SetLabelVisibility(true);

                    CIMFeatureLayer lyrDefn = featureLayer.GetDefinition() as CIMFeatureLayer;
                    if (lyrDefn == null)
                        return;

                    var listLabelClasses = lyrDefn.LabelClasses.ToList();
                    var theLabelClass = listLabelClasses.FirstOrDefault();
                    if (theLabelClass == null)
                        return;

                    if (string.IsNullOrEmpty(sUnit))
                    {
                        theLabelClass.Expression = "return $feature." + sField + ";";
                    }
                    else
                    {
                        theLabelClass.Expression = "return $feature." + sField + "+' " + sUnit + "';";
                    }

                    featureLayer.SetDefinition(lyrDefn);
                }
            });
        }
        /// <summary>
        /// Colors a text rating field with five fixed classes, Excellent, Good, Fair, Poor and High
        /// Risk, each in its own RGB color. Values outside these five strings use pDefaultSymRef.
        /// Labels are not touched, so they keep whatever state the layer had.
        /// </summary>
        public static Task ColorCodeSystemSafety(bool bHydrant, string sLayer, string sField, CIMSymbolReference pDefaultSymRef = null)
        {

                return QueuedTask.Run(async () =>
                {
                    FeatureLayer featureLayer = LayerWrapper.GetFeatureLayer(sLayer);
                    if (featureLayer == null)
                        return;

                    if (await LayerWrapper.FindFieldAsync(featureLayer, sField) < 0)
                        return;

                    if (await LayerWrapper.GetCount(featureLayer) < 1)
                        return;
                    
                    List<CIMUniqueValue> listUniqueValuesCat1 = new List<CIMUniqueValue>
                    {
                        new CIMUniqueValue
                        {
                            FieldValues = new[] { "Excellent" }
                        }
                    };

                    // Hydrant layers take their symbol from UDFMapping.GetDefaultHydrantSymbolRef.
                    // Other layers use the sewer cleanout circle recolored to the same class
                    // color.
                    CIMUniqueValueClass uniqueValueClassCat1 = new CIMUniqueValueClass
                    {
                        Editable = true,
                        Label = "Excellent",
                        Patch = PatchShape.Default,
                        Symbol = bHydrant ? UDFMapping.GetDefaultHydrantSymbolRef(ColorFactory.Instance.CreateRGBColor(173,216,230)) : GetDefaultSymbolRef(false, (int)SewerAssetType.Cleanout, ColorFactory.Instance.CreateRGBColor(173, 216, 230), false, 0, false),
                        Visible = true,
                        Values = listUniqueValuesCat1.ToArray()
                    };

                    List<CIMUniqueValue> listUniqueValuesCat2 = new List<CIMUniqueValue>
                    {
                        new CIMUniqueValue
                        {
                            FieldValues = new[] { "Good" }
                        }
                    };
                    CIMUniqueValueClass uniqueValueClassCat2 = new CIMUniqueValueClass
                    {
                        Editable = true,
                        Label = "Good",
                        Patch = PatchShape.Default,
                        Symbol = bHydrant ? UDFMapping.GetDefaultHydrantSymbolRef(ColorFactory.Instance.CreateRGBColor(144, 238, 144)) : GetDefaultSymbolRef(false, (int)SewerAssetType.Cleanout, ColorFactory.Instance.CreateRGBColor(144, 238, 144), false, 0, false),
                        Visible = true,
                        Values = listUniqueValuesCat2.ToArray()
                    };

                    List<CIMUniqueValue> listUniqueValuesCat3 = new List<CIMUniqueValue>
                    {
                        new CIMUniqueValue
                        {
                            FieldValues = new[] { "Fair" }
                        }
                    };
                    CIMUniqueValueClass uniqueValueClassCat3 = new CIMUniqueValueClass
                    {
                        Editable = true,
                        Label = "Fair",
                        Patch = PatchShape.Default,
                        Symbol = bHydrant ? UDFMapping.GetDefaultHydrantSymbolRef(ColorFactory.Instance.CreateRGBColor(204,204,0)) : GetDefaultSymbolRef(false, (int)SewerAssetType.Cleanout, ColorFactory.Instance.CreateRGBColor(204,204,0), false, 0, false),
                        Visible = true,
                        Values = listUniqueValuesCat3.ToArray()
                    };

                    List<CIMUniqueValue> listUniqueValuesCat4 = new List<CIMUniqueValue>
                    {
                        new CIMUniqueValue
                        {
                            FieldValues = new[] { "Poor" }
                        }
                    };
                    CIMUniqueValueClass uniqueValueClassCat4 = new CIMUniqueValueClass
                    {
                        Editable = true,
                        Label = "Poor",
                        Patch = PatchShape.Default,
                        Symbol = bHydrant ? UDFMapping.GetDefaultHydrantSymbolRef(ColorFactory.Instance.CreateRGBColor(255,165,0)) : GetDefaultSymbolRef(false, (int)SewerAssetType.Cleanout, ColorFactory.Instance.CreateRGBColor(255, 165, 0), false, 0, false),
                        Visible = true,
                        Values = listUniqueValuesCat4.ToArray()
                    };

                    List<CIMUniqueValue> listUniqueValuesCat5 = new List<CIMUniqueValue>
                    {
                        new CIMUniqueValue
                        {
                            FieldValues = new[] { "High Risk" }
                        }
                    };
                    CIMUniqueValueClass uniqueValueClassCat5 = new CIMUniqueValueClass
                    {
                        Editable = true,
                        Label = "High Risk",
                        Patch = PatchShape.Default,
                        Symbol = bHydrant ? UDFMapping.GetDefaultHydrantSymbolRef(ColorFactory.Instance.CreateRGBColor(255,127,80)) : GetDefaultSymbolRef(false, (int)SewerAssetType.Cleanout, ColorFactory.Instance.CreateRGBColor(255, 127, 80), false, 0, false),
                        Visible = true,
                        Values = listUniqueValuesCat5.ToArray()
                    };

                    // Class order sets legend order: Excellent first, High Risk last.
                    List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass> { uniqueValueClassCat1, uniqueValueClassCat2, uniqueValueClassCat3, uniqueValueClassCat4, uniqueValueClassCat5 };

                    var uvg = new CIMUniqueValueGroup
                    {
                        Classes = listUniqueValueClasses.ToArray()
                    };
                    List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };
                    var uvr = new CIMUniqueValueRenderer
                    {
                        UseDefaultSymbol = true,
                        DefaultLabel = "all other values",
                        DefaultSymbol = pDefaultSymRef,
                        Groups = listUniqueValueGroups.ToArray(),
                        Fields = new[] { sField }
                    };

                    featureLayer.SetRenderer(uvr);

               });
            
        }

        /// <summary>
        /// Colors pipes by status code. '3' is Open in green and '2' is Closed in red, both drawn
        /// as water pipe lines. Any other value uses pDefaultSymRef or, when that is null, the
        /// default pipe symbol.
        /// </summary>
        public static Task ColorCodeStatus(string sLayer, string sField, bool bLabel = false, string sUnit = "", bool bForceHeatMapDisplay = false, CIMSymbolReference pDefaultSymRef = null)
        {

            return QueuedTask.Run(async () =>
            {
                FeatureLayer featureLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (featureLayer == null)
                    return;

                // sField is used for this existence check and for the label expression, while the
                // renderer below always reads the field named Status.
                if (await LayerWrapper.FindFieldAsync(featureLayer, sField) < 0)
                    return;

                if (await LayerWrapper.GetCount(featureLayer) < 1)
                    return;

                List<CIMUniqueValue> listUniqueValuesCat1 = new List<CIMUniqueValue>
                {
                    new CIMUniqueValue
                    {
                        FieldValues = new[] { "3" }
                    }
                };

                CIMUniqueValueClass uniqueValueClassCat1 = new CIMUniqueValueClass
                {
                    Editable = true,
                    Label = "Open",
                    Patch = PatchShape.Default,
                    Symbol = GetDefaultSymbolRef(true, (int)WaterAssetType.Pipe, ColorFactory.Instance.GreenRGB, false, 0, false),
                    Visible = true,
                    Values = listUniqueValuesCat1.ToArray()
                };

                List<CIMUniqueValue> listUniqueValuesCat2 = new List<CIMUniqueValue>
                {
                    new CIMUniqueValue
                    {
                        FieldValues = new[] { "2" }
                    }
                };

                CIMUniqueValueClass uniqueValueClassCat2 = new CIMUniqueValueClass
                {
                    Editable = true,
                    Label = "Closed",
                    Patch = PatchShape.Default,
                    Symbol = GetDefaultSymbolRef(true, (int)WaterAssetType.Pipe, ColorFactory.Instance.RedRGB, false, 0, false),
                    Visible = true,
                    Values = listUniqueValuesCat2.ToArray()
                };

                List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass> { uniqueValueClassCat1, uniqueValueClassCat2 };

                var uvg = new CIMUniqueValueGroup
                {
                    Classes = listUniqueValueClasses.ToArray()
                };

                List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };
                var uvr = new CIMUniqueValueRenderer
                {
                    UseDefaultSymbol = true,
                    DefaultLabel = "all other values",
                    DefaultSymbol = pDefaultSymRef == null ? GetDefaultSymbolRef(true, (int)WaterAssetType.Pipe, null, false, 0, false) : pDefaultSymRef,
                    Groups = listUniqueValueGroups.ToArray(),
                    Fields = new[] { "Status" }
                };

                featureLayer.SetRenderer(uvr);

                if (!bLabel)
                {
                    featureLayer.SetLabelVisibility(false);
                }
                else
                {
                    featureLayer.SetLabelVisibility(true);

                    CIMFeatureLayer lyrDefn = featureLayer.GetDefinition() as CIMFeatureLayer;
                    if (lyrDefn == null)
                        return;

                    var listLabelClasses = lyrDefn.LabelClasses.ToList();
                    var theLabelClass = listLabelClasses.FirstOrDefault();
                    if (theLabelClass == null)
                        return;

                    theLabelClass.Expression = "return $feature." + sField + ";";
                    featureLayer.SetDefinition(lyrDefn);
                }

            });
        }

        /// <summary>
        /// Widens the outer ends of the layer's existing class-breaks renderer. It acts only when
        /// that renderer is a class-breaks renderer on sField with at least two breaks. For
        /// example, breaks with upper bounds 0, 20 and 999999 get MinimumBreak -999999999, the last
        /// bound set to 999999 and the last label "&gt; 20".
        /// </summary>
        public static Task EnlargeRenderRange(string sLayer, string sField)
        {
            return QueuedTask.Run(async () =>
            {
                FeatureLayer featureLayer = LayerWrapper.GetFeatureLayer(sLayer);
                if (featureLayer == null)
                    return;

                CIMRenderer pRander = featureLayer.GetRenderer();
                if (pRander == null)
                    return;

                if (!(pRander is CIMClassBreaksRenderer))
                    return;

                CIMClassBreaksRenderer pClassRander = pRander as CIMClassBreaksRenderer;
                // The field comparison is exact, so a renderer built on a differently cased field
                // name is left alone.
                if (pClassRander.Field != sField)
                    return;

                if (pClassRander.Breaks == null || pClassRander.Breaks.Length < 2)
                    return;

                // MinimumBreak is the lower edge of the first class. Moving it far down lets very
                // negative values fall into the first class.
                pClassRander.MinimumBreak = -999999999.0;
                pClassRander.Breaks[pClassRander.Breaks.Length - 1].UpperBound = 999999.0;
                // The label reads the upper bound of the break before the last, which is why at
                // least two breaks are required.
                pClassRander.Breaks[pClassRander.Breaks.Length - 1].Label = "> " + pClassRander.Breaks[pClassRander.Breaks.Length - 2].UpperBound.ToString();

                // The renderer is edited as a CIM object, and the changes reach the layer only
                // through SetRenderer.
                featureLayer.SetRenderer(pClassRander);
            });

        }

        

        /// <summary>
        /// Renders a field in one of four ways: a heat map when bForceHeatMapDisplay is set, fixed
        /// pressure breaks for Pressure, a red/green exceedance renderer for the ExceedDD,
        /// MaxExceedDD, ExceedHGL and MaxExceedHGL flags, and five natural-break classes otherwise.
        /// Comparisons on sField use the name exactly as passed, while renderers use the layer's
        /// own spelling from GetColorField.
        /// </summary>
        public static Task CBRendererGraduatedColors(FeatureLayer featureLayer, string sField,  bool bLabel = false, string sUnit = "", bool bForceHeatMapDisplay = false, CIMSymbolReference pDefaultSymRef = null)
        {
            return QueuedTask.Run(() =>
            {
                string sQualityField = GetQualityField(sField);
                // GetColorField matches case-insensitively and returns the layer's spelling. For
                // example, "pressure" on a layer with a Pressure field gives "Pressure", and a
                // missing field gives an empty string.
                string sColorField = GetColorField(featureLayer, sQualityField);

               

                // The text "No View" is treated like a missing field. The layer is hidden and the
                // task ends, so neither the renderer nor the labels change.
                if (string.IsNullOrEmpty(sColorField) || sColorField == "No View")
                {
                    featureLayer.SetVisibility(false);
                    return;
                }
                else
                {
                    featureLayer.SetVisibility(true);
                }
   

                
                
                
                if (bForceHeatMapDisplay)
                {
                    // Radius 20 and quality 8 control the heat-map rendering. The legend ends read
                    // "High " and "Low " followed by sField. GetColorRamp may return null when the
                    // project lacks the style.
                    HeatMapRendererDefinition classBreakRendererDef = new HeatMapRendererDefinition
                    {
                        Radius = 20,
                        WeightField = sColorField,
                        ColorRamp = GetColorRamp(),
                        RendereringQuality = 8,
                        UpperLabel = "High " + sField,
                        LowerLabel = "Low " + sField
                    };

                    CIMHeatMapRenderer pRend = (CIMHeatMapRenderer)featureLayer.CreateRenderer(classBreakRendererDef);
                    featureLayer.SetRenderer(pRend);
                }
                else
                {
                    if (sField == "Pressure")
                    {
                        // Quantile is recorded on the renderer, but the classes are the fixed list
                        // from GetPressureClassBreaks. The very low MinimumBreak lets the first
                        // class take every value up to 0.
                        var pRender = new CIMClassBreaksRenderer
                        {
                            ClassBreakType = ClassBreakType.GraduatedColor,
                            ClassificationMethod = ClassificationMethod.Quantile,
                            Field = sColorField,
                            Breaks = GetPressureClassBreaks(pDefaultSymRef).ToArray(),
                            MinimumBreak = -9999999999.0
                        };

                        featureLayer?.SetRenderer(pRender);
                    }
                    else if (sField == "ExceedDD" || sField == "MaxExceedDD" || sField == "ExceedHGL" || sField == "MaxExceedHGL")
                    {
                        // d/D flags are drawn with conduit lines and HGL flags with cleanout
                        // points. Value 1 is red and everything else falls to the green default
                        // symbol, so only exceedances stand out.
                        var cimSymRef = (sField == "ExceedDD" || sField == "MaxExceedDD") ? GetDefaultSymbolRef(false, (int)SewerAssetType.Conduit, ColorFactory.Instance.RedRGB, false, 0, false) : GetDefaultSymbolRef(false, (int)SewerAssetType.Cleanout, ColorFactory.Instance.RedRGB, false, 0, false);

                        List<CIMUniqueValue> listUniqueValuesYes = new List<CIMUniqueValue>
                        {
                            new CIMUniqueValue
                            {
                                FieldValues = new[] { "1" }
                            }
                        };

                        CIMUniqueValueClass uniqueValueClassYes = new CIMUniqueValueClass
                        {
                            Editable = true,
                            Label = (sField == "ExceedDD" || sField == "MaxExceedDD") ? "Exceed Design d/D" : "Exceed Design HGL",
                            Patch = PatchShape.Default,
                            Symbol = cimSymRef,
                            Visible = true,
                            Values = listUniqueValuesYes.ToArray()
                        };

                        List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass> { uniqueValueClassYes };

                        var uvg = new CIMUniqueValueGroup
                        {
                            Classes = listUniqueValueClasses.ToArray()
                        };
                        List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };
                        CIMSymbolReference cimSymRef2 = (sField == "ExceedDD" || sField == "MaxExceedDD") ? GetDefaultSymbolRef(false, (int)SewerAssetType.Conduit, ColorFactory.Instance.GreenRGB, false, 0, false) : GetDefaultSymbolRef(false, (int)SewerAssetType.Cleanout, ColorFactory.Instance.GreenRGB, false, 0, false);
                        var uvr = new CIMUniqueValueRenderer
                        {
                            UseDefaultSymbol = true,
                            DefaultLabel = "all other values",
                            DefaultSymbol = cimSymRef2,
                            Groups = listUniqueValueGroups.ToArray(),
                            Fields = new[] { sField }
                        };

                        featureLayer?.SetRenderer(uvr);
                    }
                    else
                    {
                        // Five classes by natural breaks. A template symbol, when given, sets the
                        // symbol each class is built from, and the color ramp varies the color
                        // from class to class.
                        GraduatedColorsRendererDefinition classBreakRendererDef = new GraduatedColorsRendererDefinition
                        {
                            ClassificationField = sColorField,
                            ClassificationMethod = ClassificationMethod.NaturalBreaks,
                            BreakCount = 5,
                            ColorRamp = GetColorRamp()
                        };

                        if (pDefaultSymRef != null)
                        {
                            classBreakRendererDef.SymbolTemplate = pDefaultSymRef;
                        }

                        // The cast expects CreateRenderer to return a class-breaks renderer for a
                        // graduated-colors definition.
                        CIMClassBreaksRenderer pRend = (CIMClassBreaksRenderer)featureLayer.CreateRenderer(classBreakRendererDef);
                        featureLayer?.SetRenderer(pRend);
                    }
                }
                
                if (!bLabel)
                {
                    featureLayer.SetLabelVisibility(false);
                }
                else
                {
                    featureLayer.SetLabelVisibility(true);

                    try
                    {
                        // Errors while editing the label definition are caught and ignored, so the
                        // renderer, visibility and label switch set above remain in place.
                        CIMFeatureLayer lyrDefn = featureLayer.GetDefinition() as CIMFeatureLayer;
                        if (lyrDefn == null)
                            return;

                        var listLabelClasses = lyrDefn.LabelClasses.ToList();
                        var theLabelClass = listLabelClasses.FirstOrDefault();
                        if (theLabelClass == null)
                            return;

                        if (string.IsNullOrEmpty(sUnit))
                        {
                            // Labels use sQualityField, the base name from GetQualityField, and
                            // not the case-corrected name used by the renderer.
                            theLabelClass.Expression = "return $feature." + sQualityField + ";";
                        }
                        else
                        {
                            theLabelClass.Expression = "return $feature." + sQualityField + "+' " + sUnit + "';";
                        }

                        featureLayer.SetDefinition(lyrDefn);
                    }
                    catch(Exception e)
                    {
                    }
                }
                    
            });
        }

        /// <summary>
        /// Returns a recolored copy of the symbol behind pSymRef. Cloning first keeps templates
        /// shared between classes unchanged. An exception in the character-marker step is ignored,
        /// and the copy, already recolored by SetColor, is still returned.
        /// </summary>
        public static CIMSymbolReference SetSymbolColor(CIMSymbolReference pSymRef, CIMColor pColor)
        {
            CIMSymbol pSym = (CIMSymbol)CIMObject.Clone(pSymRef.Symbol);
            pSym.SetColor(pColor);

            try
            {

                // A point symbol whose first layer is a character marker also needs its glyph
                // outline replaced, because that outline is a separate stroke inside the glyph's
                // polygon symbol.
                if (pSym is CIMPointSymbol)
                {
                    CIMPointSymbol pPointSym = pSym as CIMPointSymbol;
                    if (pPointSym.SymbolLayers != null && pPointSym.SymbolLayers.Count() > 0)
                    {
                        var pSymbolLayer = pPointSym.SymbolLayers[0];
                        if (pSymbolLayer is CIMCharacterMarker)
                        {
                            CIMCharacterMarker pMarker = pSymbolLayer as CIMCharacterMarker;
                            if (pMarker.Symbol is CIMPolygonSymbol)
                            {
                                CIMPolygonSymbol pPolygonSym = pMarker.Symbol as CIMPolygonSymbol;
                                // The new outline is 2 points wide whatever the old width was, so
                                // a zero-width color-code glyph from GetDefaultSymbolRef gains a
                                // visible edge once recolored here.
                                pPolygonSym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pColor, 2, SimpleLineStyle.Solid);
                            }
                        }

                    }
                }

            }
            catch(Exception e)
            {
            }

            return pSym.MakeSymbolReference();
        }

        /// <summary>
        /// Three fixed classes by upper bound: up to 0, above 0 up to 20, and above 20 up to
        /// 999999. They are colored red, a fixed RGB color and green. For example, a pressure of 15
        /// falls in the second class, labeled "&lt;20".
        /// </summary>
        public static List<CIMClassBreak> GetPressureClassBreaks(CIMSymbolReference pDefaultSymRef = null)
        {
            return new List<CIMClassBreak>()
            {
               
                new CIMClassBreak()
                {
                    // Each break checks pDefaultSymRef separately. Null gives a new 4-point point
                    // symbol, and otherwise SetSymbolColor makes a recolored copy of the template.
                    Symbol = pDefaultSymRef == null ? SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.RedRGB, 4).MakeSymbolReference() : SetSymbolColor(pDefaultSymRef, ColorFactory.Instance.RedRGB),
                    Label = "<0",
                    UpperBound = 0.0
                },
                new CIMClassBreak()
                {
                    Symbol = pDefaultSymRef == null ? SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(255, 160, 122), 4).MakeSymbolReference() : SetSymbolColor(pDefaultSymRef, ColorFactory.Instance.CreateRGBColor(255, 160, 122)),
                    Label = "<20",
                    UpperBound = 20.0
                },
                new CIMClassBreak()
                {
                    Symbol = pDefaultSymRef == null ? SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.GreenRGB, 4).MakeSymbolReference() : SetSymbolColor(pDefaultSymRef, ColorFactory.Instance.GreenRGB),
                    Label = ">20",
                    UpperBound = 999999
                }
            };
        }

        /// <summary>
        /// Returns the first "Cyan to Purple" ramp in the project's "ArcGIS Colors" style. It
        /// returns null when that style is not among the project's style items or holds no such
        /// ramp. Every caller in this class runs it inside QueuedTask.Run.
        /// </summary>
        public static CIMColorRamp GetColorRamp()
        {
            // determine the color style
            var style = Project.Current.GetItems<StyleProjectItem>().FirstOrDefault(s => s.Name == "ArcGIS Colors");
            if (style == null)
                return null;
            // determine the color ramp 
            var ramps = StyleHelper.SearchColorRamps(style, "Cyan to Purple");
            if (ramps == null || ramps.Count == 0)
                return null;

            return ramps[0].ColorRamp;
        }

        internal static string GetColorField(FeatureLayer featureLayer, string sField)
        {
            // Both names are upper-cased before comparing, so the match ignores case. sField must
            // not be null, because ToUpper is called on it.
            FieldDescription pFieldDesc = featureLayer.GetFieldDescriptions().FirstOrDefault(f => f.Name.ToUpper() == sField.ToUpper());
            if (pFieldDesc == null)
                return "";

            return pFieldDesc.Name;
        }

        /// <summary>
        /// Builds a line symbol whose first layer is replaced by an arrowhead glyph. The glyph is
        /// repeated along the line and turned to follow it, and bForward false rotates it 180
        /// degrees to point the other way. Color and size of the glyph outline are fixed, not taken
        /// from parameters.
        /// </summary>
        public static CIMLineSymbol GetFlowDirectionSymbol(bool bForward = true, int nSize = 6)
        {
            CIMColor pSymColor = ColorFactory.Instance.CreateRGBColor(135, 206, 250);

            CIMCharacterMarker pMarker2 = SymbolFactory.Instance.ConstructMarker(37, "ESRI Arrowhead", "Regular", nSize, ColorFactory.Instance.CreateRGBColor(135, 206, 250)) as CIMCharacterMarker;
            CIMPolygonSymbol sym = pMarker2.Symbol;
            sym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 2, SimpleLineStyle.Solid);

            CIMLineSymbol pDrawSymSolid = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.BlueRGB, 2
            , SimpleLineStyle.Solid);

            // AngleToLine keeps each glyph aligned with the direction of the line at that point.
            // The single PlacementTemplate value of 300 is the spacing between glyphs.
            pMarker2.MarkerPlacement = new CIMMarkerPlacementAlongLineSameSize { AngleToLine = true, PlacementTemplate = new[] { 300.0 } };

            if (bForward)
                pMarker2.Rotation = 0;
            else
                pMarker2.Rotation = 180;

            // The arrow marker takes the place of the first layer of the line symbol built just
            // above.
            pDrawSymSolid.SymbolLayers[0] = pMarker2;

            return pDrawSymSolid;
        }

        /// <summary>
        /// Same construction as GetFlowDirectionSymbol, with the glyph chosen by nType. The values
        /// 0, 1 and 2 each select a glyph from a different font. Any other nType leaves the marker
        /// null, and reading its Symbol on the next statement then throws a NullReferenceException.
        /// </summary>
        public static CIMLineSymbol GetCustomLineSymbol(int nType, bool bForward = true, int nSize = 6)
        {
            CIMColor pSymColor = ColorFactory.Instance.CreateRGBColor(135, 206, 250);

            CIMCharacterMarker pMarker2 = null;
            if (nType == 0)
                pMarker2 = SymbolFactory.Instance.ConstructMarker(37, "ESRI Arrowhead", "Regular", nSize, ColorFactory.Instance.CreateRGBColor(135, 206, 250)) as CIMCharacterMarker;
            else if (nType == 1)
                pMarker2 = SymbolFactory.Instance.ConstructMarker(218, "ESRI Fire Incident NFPA", "Regular", nSize, ColorFactory.Instance.CreateRGBColor(135, 206, 250)) as CIMCharacterMarker;
            else if (nType == 2)
                pMarker2 = SymbolFactory.Instance.ConstructMarker(76, "ESRI AMFM Electric", "Regular", nSize, ColorFactory.Instance.CreateRGBColor(135, 206, 250)) as CIMCharacterMarker;

            CIMPolygonSymbol sym = pMarker2.Symbol;
            sym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 2, SimpleLineStyle.Solid);

            CIMLineSymbol pDrawSymSolid = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.BlueRGB, 2
            , SimpleLineStyle.Solid);

            pMarker2.MarkerPlacement = new CIMMarkerPlacementAlongLineSameSize { AngleToLine = true, PlacementTemplate = new[] { 300.0 } };

            if (bForward)
                pMarker2.Rotation = 0;
            else
                pMarker2.Rotation = 180;

            pDrawSymSolid.SymbolLayers[0] = pMarker2;

            return pDrawSymSolid;
        }

        /// <summary>
        /// Returns a line symbol with two layers: a glyph repeated every 300 units along the line,
        /// then a 1-point solid stroke. Its rotation is the reverse of the other helpers: bForward
        /// true gives 180 degrees.
        /// </summary>
        public static CIMLineSymbol GetPumpSymbol(CIMColor pSymColor, bool bForward = true, int nSize = 6)
        {
            // The glyph fill is created in a fixed color, not pSymColor; only the glyph outline on
            // the next lines takes pSymColor. GetDefaultSymbolRef calls SetColor on the result to
            // bring the rest in line.
            CIMCharacterMarker pLMarker = SymbolFactory.Instance.ConstructMarker(47, "ESRI AMFM Water", "Regular", nSize, ColorFactory.Instance.CreateRGBColor(255, 160, 122)) as CIMCharacterMarker;
            CIMPolygonSymbol sym = pLMarker.Symbol;
            sym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 1, SimpleLineStyle.Solid);

            CIMLineSymbol pDrawSymSolid = SymbolFactory.Instance.ConstructLineSymbol(pSymColor, 1
            , SimpleLineStyle.Solid);

            pLMarker.MarkerPlacement = new CIMMarkerPlacementAlongLineSameSize { AngleToLine = true, PlacementTemplate = new[] { 300.0 } };

            if (bForward)
                pLMarker.Rotation = 180;
            else
                pLMarker.Rotation = 0;

            // Assigning a new layer array discards the stroke that ConstructLineSymbol created.
            // What remains is the glyph marker and a new 1-point stroke with no color set.
            pDrawSymSolid.SymbolLayers = new CIMSymbolLayer[] { pLMarker, new CIMSolidStroke() { Width=1} };

            return pDrawSymSolid;
        }

        /// <summary>
        /// Returns an arrow glyph in pSymColor repeated along the line over a 2-point stroke; a
        /// null color falls back to the fixed default. GetDefaultSymbolRef uses it for sewer
        /// conduits when flow arrows are on, with nSize coming from FlowArrowSize through
        /// ResetMapAsync.
        /// </summary>
        public static CIMLineSymbol GetPipeDirectionSymbol(bool bForward = true, int nSize = 6, CIMColor pSymColor = null)
        {
            if (pSymColor == null)
                pSymColor = ColorFactory.Instance.CreateRGBColor(135, 206, 250);

            CIMCharacterMarker pLMarker = SymbolFactory.Instance.ConstructMarker(37, "ESRI Arrowhead", "Regular", nSize, pSymColor) as CIMCharacterMarker;
            CIMPolygonSymbol sym = pLMarker.Symbol;
            sym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 1, SimpleLineStyle.Solid);

            CIMLineSymbol pDrawSymSolid = SymbolFactory.Instance.ConstructLineSymbol(pSymColor, 1
            , SimpleLineStyle.Solid);

            // A spacing of 1000 units places conduit arrows much farther apart than the 300 used
            // for pump and valve glyphs.
            pLMarker.MarkerPlacement = new CIMMarkerPlacementAlongLineSameSize { AngleToLine = true, PlacementTemplate = new[] { 1000.0 } };

            if (bForward)
                pLMarker.Rotation = 0;
            else
                pLMarker.Rotation = 180;

            // As in GetPumpSymbol, the new array replaces the constructed stroke. The 2-point
            // stroke has no color of its own until the caller applies SetColor.
            pDrawSymSolid.SymbolLayers = new CIMSymbolLayer[] { pLMarker, new CIMSolidStroke() { Width = 2 } };

            return pDrawSymSolid;
        }

        /// <summary>
        /// Returns the valve glyph as a line symbol, built like GetPumpSymbol but with a different
        /// glyph and with normal rotation: bForward true gives 0 degrees. The glyph fill is created
        /// in a fixed color, and only its outline takes pSymColor.
        /// </summary>
        public static CIMLineSymbol GetValveSymbol(CIMColor pSymColor, bool bForward = true, int nSize = 6)
        {
            CIMCharacterMarker pLMarker = SymbolFactory.Instance.ConstructMarker(118, "ESRI AMFM Electric", "Regular", nSize, ColorFactory.Instance.CreateRGBColor(135, 206, 250)) as CIMCharacterMarker;
            CIMPolygonSymbol sym = pLMarker.Symbol;
            sym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 1, SimpleLineStyle.Solid);

            CIMLineSymbol pDrawSymSolid = SymbolFactory.Instance.ConstructLineSymbol(pSymColor, 1, SimpleLineStyle.Solid);

            pLMarker.MarkerPlacement = new CIMMarkerPlacementAlongLineSameSize { AngleToLine = true, PlacementTemplate = new[] { 300.0 } };

            if (bForward)
                pLMarker.Rotation = 0;
            else
                pLMarker.Rotation = 180;

            // The marker is followed by a 1-point stroke with no color set. The line from
            // ConstructLineSymbol is discarded by this assignment.
            pDrawSymSolid.SymbolLayers = new CIMSymbolLayer[] { pLMarker, new CIMSolidStroke() { Width = 1 } };

            return pDrawSymSolid;
        }

        /// <summary>
        /// Wraps the default symbol for the asset type in a simple renderer definition, or returns
        /// null when that type has no default symbol; ResetMapAsync then leaves the layer's
        /// renderer alone. Despite the name, bIsWater false gives sewer symbols.
        /// </summary>
        public static SimpleRendererDefinition GetWaterDefaultRendererDef(bool bIsWater, int nAssetType, bool bForcePoint = false, int nConduitArrowSize = 0)
        {
            var sym = GetDefaultSymbolRef(bIsWater, nAssetType, null, bForcePoint, nConduitArrowSize, false);
            if (sym == null)
                return null;

            var simpleRenderer = new SimpleRendererDefinition()
            {
                SymbolTemplate = sym
            };

            return simpleRenderer;
        }

        /// <summary>
        /// Builds a unique-value renderer on the Active field. '1' draws with the asset's default
        /// symbol and '-1' with the same symbol in a fixed RGB color. With bHideInactive the
        /// Inactive class is left out and UseDefaultSymbol is off, so only value 1 is drawn.
        /// Otherwise values other than 1 and -1 use the default symbol.
        /// </summary>
        public static CIMUniqueValueRenderer GetWaterDefaultUVRenderer(bool bIsWater, int nAssetType, bool bForcePoint = false, int nConduitArrowSize = 0, bool bHideInactive = false)
        {
            var sym = GetDefaultSymbolRef(bIsWater, nAssetType, null, bForcePoint, nConduitArrowSize, false);
            // Returning null when the asset type has no default symbol lets ResetMapAsync skip the
            // layer instead of installing a renderer with empty classes.
            if (sym == null)
                return null;

            var simpleRenderer = new SimpleRendererDefinition()
            {
                SymbolTemplate = sym
            };

            List<CIMUniqueValue> listUniqueValuesCat1 = new List<CIMUniqueValue>
            {
                new CIMUniqueValue
                {
                    FieldValues = new[] { "1" }
                }
            };

            CIMUniqueValueClass uniqueValueClassCat1 = new CIMUniqueValueClass
            {
                Editable = true,
                Label = "Active",
                Patch = PatchShape.Default,
                Symbol = sym,
                Visible = true,
                Values = listUniqueValuesCat1.ToArray()
            };

            List<CIMUniqueValue> listUniqueValuesCat2 = new List<CIMUniqueValue>
            {
                new CIMUniqueValue
                {
                    FieldValues = new[] { "-1" }
                }
            };

            CIMUniqueValueClass uniqueValueClassCat2 = new CIMUniqueValueClass
            {
                Editable = true,
                Label = "Inactive",
                Patch = PatchShape.Default,
                Symbol = GetDefaultSymbolRef(bIsWater, nAssetType,ColorFactory.Instance.CreateRGBColor(169,169,169), bForcePoint, nConduitArrowSize),
                Visible = true,
                Values = listUniqueValuesCat2.ToArray()
            };

            List<CIMUniqueValueClass> listUniqueValueClasses = null;
            if (bHideInactive)
            {
                listUniqueValueClasses = new List<CIMUniqueValueClass> { uniqueValueClassCat1 };
            }
            else
            {
                listUniqueValueClasses = new List<CIMUniqueValueClass> { uniqueValueClassCat1, uniqueValueClassCat2 };
            }

            var uvg = new CIMUniqueValueGroup
            {
                Classes = listUniqueValueClasses.ToArray()
            };
            List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };
            var uvr = new CIMUniqueValueRenderer
            {
                UseDefaultSymbol = !bHideInactive,
                DefaultLabel = "all other values",
                DefaultSymbol = GetDefaultSymbolRef(bIsWater, nAssetType, null, false, 0),
                Groups = listUniqueValueGroups.ToArray(),
                Fields = new[] { "Active" }
            };

            return uvr;
        }
        /// <summary>
        /// Has the platform enumerate the field's distinct values and give each a color from
        /// GetColorRamp, shaped by pSymTemplateRef when one is given. Labels are then set as in the
        /// other renderers. A null layer returns an already completed task and queues nothing.
        /// </summary>
        public static Task UniqueValueRendererAsync(FeatureLayer featureLayer, string sColorField, CIMSymbolReference pSymTemplateRef = null,bool bLabel = false)
        {
            if (featureLayer == null)
            {
                return Task.FromResult(0);
            }

            return QueuedTask.Run(() =>
            {

                // ValueFields names the one attribute whose distinct values become classes.
                // ApplyColorCodes passes sField here as given, not its base name.
                var featuresRendererDef = new UniqueValueRendererDefinition
                {
                    //the name of the field to render on.
                    ValueFields = new List<string> { sColorField },
                    ColorRamp = GetColorRamp()
                };

                if (pSymTemplateRef != null)
                {
                    featuresRendererDef.SymbolTemplate = pSymTemplateRef;
                }

                var uvr = featureLayer.CreateRenderer(featuresRendererDef);
                featureLayer.SetRenderer(uvr);

                if (!bLabel)
                {
                    featureLayer.SetLabelVisibility(false);
                }
                else
                {
                    featureLayer.SetLabelVisibility(true);

                    CIMFeatureLayer lyrDefn = featureLayer.GetDefinition() as CIMFeatureLayer;
                    if (lyrDefn == null)
                        return;

                    var listLabelClasses = lyrDefn.LabelClasses.ToList();
                    var theLabelClass = listLabelClasses.FirstOrDefault();
                    if (theLabelClass == null)
                        return;

                    theLabelClass.Expression = "return $feature." + sColorField + ";";
                    featureLayer.SetDefinition(lyrDefn);
                }

            });
        }

        /// <summary>
        /// Applies five natural-break classes on sColorField, colored from GetColorRamp, with no
        /// label handling. A null layer returns an already completed task and queues nothing.
        /// </summary>
        public static Task ClassBreakRendererAsync(FeatureLayer featureLayer, string sColorField, CIMSymbolReference pSymTemplate = null)
        {
            if (featureLayer == null)
            {
                return Task.FromResult(0);
            }

            return QueuedTask.Run(() =>
            {

                GraduatedColorsRendererDefinition classBreakRendererDef = new GraduatedColorsRendererDefinition
                {
                    ClassificationField = sColorField,
                    ClassificationMethod = ClassificationMethod.NaturalBreaks,
                    BreakCount = 5,
                    ColorRamp = GetColorRamp()
                };

                if (pSymTemplate != null)
                    classBreakRendererDef.SymbolTemplate = pSymTemplate;

                CIMClassBreaksRenderer pRend = (CIMClassBreaksRenderer)featureLayer.CreateRenderer(classBreakRendererDef);
                featureLayer?.SetRenderer(pRend);

            });
        }

        /// <summary>
        /// Starts zooming the active view to the asset layer and returns without awaiting it. No
        /// active view or no layer for nAssetType means nothing happens.
        /// </summary>
        public static void ZoomToLayer(int nAssetType)
        {
            if (MapView.Active == null)
                return;

            FeatureLayer pLayer = AssetModule.GetAssetLayer(nAssetType);
            if(pLayer == null)
                return;

            MapView.Active.ZoomToAsync(pLayer);
        }

        /// <summary>
        /// Exports the active map view to a PNG at a resolution of 100 and returns whether the
        /// export ran. An output path that fails ValidateOutputFilePath returns false without
        /// exporting.
        /// </summary>
        public static Task<bool> ExportActiveMapToPNGAsync(string Path, bool bLandscape = false,double rHeight=0,double rWidth = 0)
        {
            return QueuedTask.Run(() =>
            {
                var mapView = MapView.Active;

                var pngFormat = new PNGFormat
                {
                    //This is the resolution of the output image.
                    Resolution = 100,
                };
                // An explicit size applies only when both values are positive. For example,
                // rHeight 600 with rWidth 0 fails this check, and the bLandscape defaults are used
                // instead.
                if (rHeight >0 && rWidth > 0)
                {
                    pngFormat.Height = rHeight;
                    pngFormat.Width = rWidth;
                }
                else
                {
                    // Landscape gives 800 wide by 650 high. The other choice gives 850 wide by 500
                    // high.
                    if (bLandscape)
                    {
                        pngFormat.Height = 650;
                        pngFormat.Width = 800;
                    }
                    else
                    {
                        pngFormat.Height = 500;
                        pngFormat.Width = 850;
                    }
                }
               
                pngFormat.OutputFileName = Path;

                if (pngFormat.ValidateOutputFilePath())
                {
                    mapView.Export(pngFormat);
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Replaces the symbol of a layer's simple renderer and returns true. It returns false when
        /// either argument is null or the current renderer is not a simple renderer, and in those
        /// cases the layer is unchanged.
        /// </summary>
        public static async Task<bool> SetFeatureLayerSymbolAsync(FeatureLayer ftrLayer, CIMSymbol symbolToApply)
        {
            if (ftrLayer == null || symbolToApply == null) return false;

            return await QueuedTask.Run(() =>
            {
                // The as cast yields null for unique-value, class-break, heat-map and any other
                // renderer type, which leads to the false result on the next line.
                CIMSimpleRenderer simpleRenderer = ftrLayer.GetRenderer() as CIMSimpleRenderer;

                if (simpleRenderer == null) return false;

                // The symbol's real-world-units flag is set from the layer before it is applied,
                // so the symbol's sizes follow the layer's own setting.
                symbolToApply.SetRealWorldUnits(ftrLayer.UsesRealWorldSymbolSizes);
                simpleRenderer.Symbol = symbolToApply.MakeSymbolReference();
                ftrLayer.SetRenderer(simpleRenderer);

                return true;
            });
        }
    }
}
