/*
 * Builds and applies map symbology for water and sewer asset layers in the active map.
 * GetDefaultSymbolRef supplies a default symbol for each asset type, and the renderer builders
 * wrap it into either a single-symbol renderer or an Active/Inactive unique-value renderer, which
 * ResetMapAsync then applies while walking the asset layer indexes. The colour-coding methods find
 * a layer by name and pick a renderer for a field: unique values, fixed category classes, yes/no
 * flags, graduated colours, a heat map or manual pressure bands. They then optionally rewrite the
 * Arcade expression of the layer's first label class. Layer and renderer work runs inside
 * QueuedTask.Run on the map's worker thread; some methods return that task, and others start it
 * and return at once. Smaller helpers parse decorated result field names, export the active view
 * to PNG, zoom to a layer or swap the symbol of a simple renderer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Layouts;
using System.Reflection;
using CyneTra.Core.Utl;
using CyneTra.Core.Info;
using CyneTra.Application;
using System.IO;
using CyneTra.Editor.SWMM;
using ArcGIS.Core.Data;
using System.Linq;
using TelraTec.Model;
using CyneTra.Core.Water;
using CyneTra.Core.Common;
using System.Windows.Forms;
using System.Drawing;

namespace CyneTra.AssetModule
{
   /// <summary>
   /// Holds no fields, so every method works only on its arguments, the active map and the shared
   /// asset service; nothing is cached between calls.
   /// </summary>
   public class MappingTool
   {
      /// <summary>
      /// Passing null to SetSelection empties the selection of every layer in the active map in one
      /// call.
      /// </summary>
      public static void ClearSelection()
      {
         // Runs on the map's worker thread and is not awaited, so the selection may still be
         // present when this returns.
         QueuedTask.Run(() =>
         {
            if (MapView.Active.Map != null) MapView.Active.Map.SetSelection(null);
            
         }, System.Threading.Tasks.TaskCreationOptions.None);
      }

      /// <summary>
      /// Hides the contour raster in the active map if it is shown. The method returns to its
      /// caller at the first await, so callers cannot wait for the layer to be hidden.
      /// </summary>
      public static async void ResetContour()
      {
         // Both the view and its map must exist, because the raster is searched for in the map of
         // the active view.
         if (MapView.Active == null) return;
         if (MapView.Active.Map == null) return;

         // Searches nested layers too, and hides only the first raster layer named "Contour.tif".
         var pRasterLayer = MapView.Active.Map.FindLayers("Contour.tif", true).OfType<RasterLayer>().FirstOrDefault();
         // A map without a contour raster needs nothing hidden, so the worker thread is not used
         // at all.
         if (pRasterLayer != null)
         {
            await QueuedTask.Run(() =>
            {
               // Checking IsVisible first avoids a visibility change when the raster is already
               // hidden.
               if (pRasterLayer.IsVisible)pRasterLayer.SetVisibility(false);
            }, System.Threading.Tasks.TaskCreationOptions.None);
         }
      }

      /// <summary>
      /// Restores the default look of the asset layers of the current model, either all of them or
      /// only the index given. The registration info is read once before the worker thread is
      /// entered. Water and sewer models differ in their index range, in which layer types may hold
      /// points, and in whether conduits get flow arrows.
      /// </summary>
      public static async Task ResetMapAsync(int nAssetType = -1)
      {
         var regInfo = AssetService.GetInstance().AssetRegInfo;
         // Captured once, so every layer in this call is styled with the same network's enum and
         // symbol set.
         bool bIsWater = regInfo.IsWater();
         // The lambda is async because field lookups are awaited inside it for each layer.
         await QueuedTask.Run(async () =>
         {
            if (bIsWater)
            {
               // Walks every asset index from Pipe down to 0. An nAssetType of -1 restyles all
               // layers; any other value restyles only that one index.
               for (int i = (int)WaterAssetType.Pipe; i >= 0; --i)
               {
                  if ((nAssetType > -1)&& (nAssetType != i)) continue;

                  // A missing layer for an index is skipped, so a map that lacks some asset layers
                  // still has the rest restyled.
                  var lyr = AssetModule.GetAssetLayer(i);
                  if (lyr == null) continue;

                  // A layer without an "Active" field gets a single-symbol renderer, because the
                  // unique-value renderer below is keyed on "Active".
                  var nActiveFld = await LayerWrapper.FindFieldAsync(lyr, "Active");

                  // Stays false for every water type except ForceMain and Valve, so the other
                  // layers take their usual symbol.
                  bool bForcePoint = false;
                  // Point-geometry ForceMain and Valve layers need marker symbols.
                  // GetDefaultSymbolRef otherwise builds along-line symbols for these types.
                  if (i == (int)WaterAssetType.ForceMain || i == (int)WaterAssetType.Valve)
                  {
                     // True only when the layer stores points. A polyline ForceMain or Valve layer
                     // keeps the along-line glyph symbol.
                     bForcePoint = lyr.ShapeType == esriGeometryType.esriGeometryPoint;
                  }
                  if (nActiveFld < 0)
                  {
                     // A renderer definition, not a renderer, comes back here. CreateRenderer
                     // turns it into a CIM renderer fitted to this layer before it is set. No
                     // arrow size is passed, so water layers use 0.
                     var simpleRender = GetWaterDefaultRendererDef(regInfo.IsWater(), i, bForcePoint);
                     // A null definition means GetDefaultSymbolRef has no case for this index, and
                     // the layer keeps whatever renderer it had.
                     if (simpleRender != null)
                     {
                        var render = lyr.CreateRenderer(simpleRender);
                        lyr.SetRenderer(render);
                     }
                  }
                  else
                  {
                     // The water branch passes arrow size 0. ScenarioHideInactive decides whether
                     // inactive features are drawn in grey or are left undrawn.
                     var pRender = MappingTool.GetWaterDefaultUVRenderer(regInfo.IsWater(), i, bForcePoint, 0, regInfo.ScenarioHideInactive);
                     if (pRender != null)
                     {
                        // This renderer is already a complete CIM object, so it is set directly
                        // without CreateRenderer.
                        lyr.SetRenderer(pRender);
                     }
                  }
               }
            }
            else
            {
               // Display settings may be absent. In that case, arrows stay off for conduits.
               var pDisplayInfo = regInfo.MapDisplayInfo;
               int nConduitArrowSize = 0;
               // Arrow size stays 0 unless flow direction is shown. With 0, conduits get a plain
               // width-2 line instead of arrows.
               if ((pDisplayInfo != null)&&(pDisplayInfo.ShowFlowDirection)) nConduitArrowSize = pDisplayInfo.FlowArrowSize;

               // Sewer indexes run from WeirEdge down to 0, a different range from the water
               // loop's Pipe down to 0.
               for (int i = (int)SewerAssetType.WeirEdge; i >= 0; --i)
               {
                  // For example, nAssetType 3 skips every index except 3, so only that one sewer
                  // layer gets a new renderer.
                  if ((nAssetType > -1) && (nAssetType != i)) continue;
                  var lyr = AssetModule.GetAssetLayer(i);
                  if (lyr == null) continue;
                  // The same Active-field test as in the water branch chooses between the
                  // single-symbol renderer and the Active/Inactive renderer.
                  var nActiveFld = await LayerWrapper.FindFieldAsync(lyr, "Active");
                  bool bForcePoint = false;
                  // In sewer models, only the Orifice layer can switch to a point marker.
                  if (i == (int) SewerAssetType.Orifice) bForcePoint = lyr.ShapeType == esriGeometryType.esriGeometryPoint;
                  if (nActiveFld < 0)
                  {
                     // The arrow size is passed to every sewer type, but only the Conduit case in
                     // GetDefaultSymbolRef reads it.
                     var simpleRender = MappingTool.GetWaterDefaultRendererDef(regInfo.IsWater(), i, bForcePoint, nConduitArrowSize);
                     if (simpleRender != null)
                     {
                        var render = lyr.CreateRenderer(simpleRender);
                        lyr.SetRenderer(render);
                     }
                  }
                  else
                  {
                     // The inactive class gets the same arrow size, so grey conduits also show
                     // arrows when flow direction is on.
                     var pRender = MappingTool.GetWaterDefaultUVRenderer(regInfo.IsWater(), i, bForcePoint, nConduitArrowSize, regInfo.ScenarioHideInactive);
                     if (pRender != null)
                     {
                        lyr.SetRenderer(pRender);
                     }
                  }
               }
            }
         }, System.Threading.Tasks.TaskCreationOptions.None);
      }

      /// <summary>
      /// Builds a solid line from the factory default symbol. Without a colour it uses (135, 206,
      /// 250), the same default as the pipe and conduit symbols, and rLineWidth goes to SetSize.
      /// </summary>
      public static CIMSymbolReference GetDefaultLineSymbolRef(CIMColor pColor = null, double rLineWidth = 1)
      {
         CIMSymbolReference pSymbol = null;

         CIMColor pSymColor = null;
         if (pColor != null) pSymColor = pColor;
         // Alpha 100 gives a fully opaque colour on the CIM 0–100 alpha scale used by every
         // default in this class.
         if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100);

         CIMLineSymbol pLineSym = SymbolFactory.Instance.DefaultLineSymbol;
         // Colour and size are applied to the symbol returned by the factory before it is wrapped
         // in a reference.
         pLineSym.SetColor(pSymColor);
         pLineSym.SetSize(rLineWidth);

         // MakeSymbolReference wraps the symbol in the reference type that renderers, classes and
         // symbol templates take.
         pSymbol = pLineSym.MakeSymbolReference();

         return pSymbol;

      }
      /// <summary>
      /// Returns an outline-only polygon symbol. The outline takes the given colour, or (135, 206,
      /// 250), at width rLineWidth, which is 2 by default.
      /// </summary>
      public static CIMSymbolReference GetDefaultPolygonSymbolRef(CIMColor pColor = null,  double rLineWidth = 2)
      {
         CIMColor pSymColor = pColor != null ? pColor : ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100);

         CIMPolygonSymbol polygonSymbol = SymbolFactory.Instance.DefaultPolygonSymbol;

         // Only the first solid fill layer is disabled. If the default polygon symbol had none,
         // its fill would be left as it is.
         var pFillLayer = polygonSymbol.SymbolLayers.OfType<CIMSolidFill>().FirstOrDefault();
         if (pFillLayer != null)
         {
            // The fill layer is disabled, so the polygon is drawn as an outline only.
            pFillLayer.Enable = false;
         }
         // Only the first solid stroke is recoloured and resized. Without one, the colour and
         // width arguments have no effect.
         var polygonOutline = polygonSymbol.SymbolLayers.OfType<CIMSolidStroke>().FirstOrDefault();
         if (polygonOutline != null)
         {
            polygonOutline.Color = pSymColor;
            polygonOutline.Width = rLineWidth;
         }

         return polygonSymbol.MakeSymbolReference();
      }

      /// <summary>
      /// Returns a square marker of size rSize, 8 by default, in pColor or the (135, 206, 250)
      /// default.
      /// </summary>
      public static CIMSymbolReference GetDefaultPointSymbolRef(CIMColor pColor = null, double rSize = 8)
      {
         CIMSymbolReference pSymbol = null;

         CIMColor pSymColor = null;
         if (pColor != null) pSymColor = pColor;
         if (pColor != null) pSymColor = pColor;
         if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100);

         // ConstructPointSymbol takes the colour, size and marker style directly, so no layer
         // editing is needed before the rotation.
         var pPointSym = SymbolFactory.Instance.ConstructPointSymbol(pSymColor, rSize, SimpleMarkerStyle.Square);
         // A square rotated by 45° shows as a diamond.
         pPointSym.SetAngle(45);

         pSymbol = pPointSym.MakeSymbolReference();
         return  pSymbol;
      }


      /// <summary>
      /// Returns null for any asset type not listed in the switch for the chosen network. Callers
      /// treat null as "leave this layer alone".
      /// </summary>
      public static CIMSymbolReference GetDefaultSymbolRef(bool bIsWater, int nAssetType, CIMColor pColor = null, bool bForcePoint = false, int nConduitArrowSize = 0, bool bForColorCode = false)
      {
         CIMSymbolReference pSymbol = null;

         // Each case below fills pSymColor from pColor or from its own default before building its
         // symbol; no colour carries over between cases.
         CIMColor pSymColor = null;
         // bIsWater chooses which enum interprets nAssetType, so the same number means a different
         // asset type in the water and sewer switches.
         if (bIsWater)
         {
            switch (nAssetType)
            {
               // Water junctions are small size-4 circles. Callers such as ColorCodeSystemSafety
               // reuse this case with their own colours for rating classes.
               case (int)WaterAssetType.Junction:
                  if (pColor != null) pSymColor = pColor;
                  if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(154, 205, 50, 100);
                  // Each branch takes the caller's colour when given, otherwise its own default.
                  // All defaults use alpha 100.
                  pSymbol = SymbolFactory.Instance.ConstructPointSymbol(pSymColor, size: 4, style: SimpleMarkerStyle.Circle).MakeSymbolReference();

                  break;
               // Hydrants are drawn as font glyph character markers. The glyph size is 13 when
               // colour-coded and 12 otherwise.
               case (int)WaterAssetType.Hydrant:
                  if (pColor != null) pSymColor = pColor;
                  if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(70, 130, 180, 100);
                  // Colour-coded maps use a different, larger glyph with a zero-width outline.
                  // Normal display uses the smaller glyph with a width-1 outline.
                  if (bForColorCode)
                  {
                     var pChrMarker0 = SymbolFactory.Instance.ConstructMarker(85, "ESRI Enviro Hazard Sites", "Regular", 13, pSymColor) as CIMCharacterMarker;
                     var pCharSym0 = pChrMarker0.Symbol;
                     // Layer 0 of the glyph's polygon symbol is replaced with a stroke built from
                     // pSymColor, so the outline colour follows the class colour.
                     pCharSym0.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 0, SimpleLineStyle.Solid);
                     pSymbol = SymbolFactory.Instance.ConstructPointSymbol(pChrMarker0).MakeSymbolReference();
                  }
                  else
                  {
                     var pChrMarker = SymbolFactory.Instance.ConstructMarker(84, "ESRI Enviro Hazard Sites", "Regular", 12, pSymColor) as CIMCharacterMarker;
                     var pCharSym = pChrMarker.Symbol;
                     pCharSym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 1, SimpleLineStyle.Solid);
                     pSymbol = SymbolFactory.Instance.ConstructPointSymbol(pChrMarker).MakeSymbolReference();
                  }
                  break;
               // Built the same way as the hydrant branches but with other character codes, at
               // size 14 when colour-coded and 11 otherwise.
               case (int)WaterAssetType.Pump:
                  if (pColor != null) pSymColor = pColor;
                  if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(70, 130, 180, 100);
                  if (bForColorCode)
                  {
                     // The colour-coded pump glyph uses the same character code and size as the
                     // sewer hydrant's colour-coded branch below.
                     var pChrMarker0 = SymbolFactory.Instance.ConstructMarker(63, "ESRI Enviro Hazard Sites", "Regular", 14, pSymColor) as CIMCharacterMarker;
                     var pCharSym0 = pChrMarker0.Symbol;
                     pCharSym0.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 0, SimpleLineStyle.Solid);
                     pSymbol = SymbolFactory.Instance.ConstructPointSymbol(pChrMarker0).MakeSymbolReference();
                  }
                  else
                  {
                     var pChrMarker = SymbolFactory.Instance.ConstructMarker(62, "ESRI Enviro Hazard Sites", "Regular", 11, pSymColor) as CIMCharacterMarker;
                     var pCharSym = pChrMarker.Symbol;
                     pCharSym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 1, SimpleLineStyle.Solid);
                     pSymbol = SymbolFactory.Instance.ConstructPointSymbol(pChrMarker).MakeSymbolReference();
                  }
                  break;
               // ForceMain switches on bForcePoint: point layers get a single glyph with default
               // colour (169, 169, 169), and line layers get glyphs repeated along the line with
               // default colour (255, 160, 122).
               case (int)WaterAssetType.ForceMain:
                  if (bForcePoint)
                  {
                     if (pColor != null) pSymColor = pColor;
                     if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(169, 169, 169, 100);

                     // The point glyph is size 12 with a width-2 outline in the same colour, which
                     // gives it a heavier edge than the hydrant and pump glyphs.
                     var pChrMarker = SymbolFactory.Instance.ConstructMarker(50, "ESRI AMFM Water", "Regular", 12, pSymColor) as CIMCharacterMarker;
                     var pCharSym = pChrMarker.Symbol;
                     pCharSym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 2, SimpleLineStyle.Solid);
                     pSymbol = SymbolFactory.Instance.ConstructPointSymbol(pChrMarker).MakeSymbolReference();
                  }
                  else
                  {
                     if (pColor != null) pSymColor = pColor;
                     if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(255, 160, 122, 100);

                     // Non-point force mains are drawn as a line with repeated markers. SetColor
                     // then carries the colour through all of its layers.
                     var pSym = GetPumpSymbol(pSymColor, true, 12);
                     pSym.SetColor(pSymColor); 
                     pSymbol = pSym.MakeSymbolReference();
                  }
                  break;
               // Valve follows the ForceMain pattern: a size-12 point glyph with default (169,
               // 169, 169), or a size-15 along-line glyph with default (154, 205, 50).
               case (int)WaterAssetType.Valve:
                  if (bForcePoint)
                  {
                     if (pColor != null) pSymColor = pColor;
                     if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(169, 169, 169, 100);
                     var pChrMarker = SymbolFactory.Instance.ConstructMarker(46, "ESRI AMFM Water", "Regular", 12, pSymColor) as CIMCharacterMarker;
                     var pCharSym = pChrMarker.Symbol;
                     pCharSym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 2, SimpleLineStyle.Solid);
                     pSymbol = SymbolFactory.Instance.ConstructPointSymbol(pChrMarker).MakeSymbolReference();
                  }
                  else
                  {
                     if (pColor != null) pSymColor = pColor;
                     if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(154, 205, 50, 100);
                     // Valves on lines use the reverse rotation (bForward false).
                     var pSym = GetValveSymbol(pSymColor, false, 15);
                     pSym.SetColor(pSymColor);
                     pSymbol = pSym.MakeSymbolReference();
                  }
                  break;
               // Pipes get the factory default line in pColor or (135, 206, 250). Its width is
               // left at the factory default, unlike sewer conduits, which are set to 2.
               case (int)WaterAssetType.Pipe:
                  if (pColor != null) pSymColor = pColor;
                  if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100);
                  CIMLineSymbol lineSym = SymbolFactory.Instance.DefaultLineSymbol;
                  lineSym.SetColor(pSymColor);
                  pSymbol = lineSym.MakeSymbolReference();
                  break;
            }
         }
         else
         {
            // No case here reads bForColorCode except Hydrant, and only Conduit reads
            // nConduitArrowSize.
            switch (nAssetType)
            {
               // Same symbol and default colour as the water junction case.
               case (int)SewerAssetType.Junction:
                  if (pColor != null) pSymColor = pColor;
                  if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(154, 205, 50, 100);
                  pSymbol = SymbolFactory.Instance.ConstructPointSymbol(pSymColor, size: 4, style: SimpleMarkerStyle.Circle).MakeSymbolReference();
                  break;
               // Drop structures are size-8 triangles with default colour (255, 228, 196).
               case (int)SewerAssetType.DropStructure:
                  if (pColor != null) pSymColor = pColor;
                  if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(255, 228, 196, 100);
                  // ConstructMarker returns a marker layer rather than a full symbol, so its
                  // Rotation can be set before ConstructPointSymbol wraps it.
                  var dropMarker = SymbolFactory.Instance.ConstructMarker(pSymColor, 8, SimpleMarkerStyle.Triangle);
                  // The triangle is turned 180° so it points down.
                  dropMarker.Rotation = 180;
                  pSymbol = SymbolFactory.Instance.ConstructPointSymbol(dropMarker).MakeSymbolReference();
                  break;
               // Flow meters are size-6 crosses with default colour (139, 69, 19).
               case (int)SewerAssetType.FlowMeter:
                  if (pColor != null) pSymColor = pColor;
                  if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(139, 69, 19, 100);
                  pSymbol = SymbolFactory.Instance.ConstructPointSymbol(pSymColor, size: 6, style: SimpleMarkerStyle.Cross).MakeSymbolReference();
                  break;
               // Sewer hydrants reuse the character codes and sizes of the water Pump case. The
               // normal branch uses a width-2 outline instead of width 1.
               case (int)SewerAssetType.Hydrant:
                  if (pColor != null) pSymColor = pColor;
                  if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(70, 130, 180, 100);
                  if (bForColorCode)
                  {
                     var pChrMarker0 = SymbolFactory.Instance.ConstructMarker(63, "ESRI Enviro Hazard Sites", "Regular", 14, pSymColor) as CIMCharacterMarker;
                     var pCharSym0 = pChrMarker0.Symbol;
                     pCharSym0.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 0, SimpleLineStyle.Solid);
                     pSymbol = SymbolFactory.Instance.ConstructPointSymbol(pChrMarker0).MakeSymbolReference();
                  }
                  else
                  {
                     var pChrMarker = SymbolFactory.Instance.ConstructMarker(62, "ESRI Enviro Hazard Sites", "Regular", 11, pSymColor) as CIMCharacterMarker;
                     var pCharSym = pChrMarker.Symbol;
                     pCharSym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 2, SimpleLineStyle.Solid);
                     pSymbol = SymbolFactory.Instance.ConstructPointSymbol(pChrMarker).MakeSymbolReference();
                  }

                  break;
               // Orifice mirrors the water ForceMain case exactly: the same point glyph, the same
               // pump line symbol at size 12, and the same two default colours.
               case (int)SewerAssetType.Orifice:
                  if (bForcePoint)
                  {
                     if (pColor != null) pSymColor = pColor;
                     if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(169, 169, 169, 100);

                     var pChrMarker0 = SymbolFactory.Instance.ConstructMarker(50, "ESRI AMFM Water", "Regular", 12, pSymColor) as CIMCharacterMarker;
                     var pCharSym0 = pChrMarker0.Symbol;
                     pCharSym0.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 2, SimpleLineStyle.Solid);
                     pSymbol = SymbolFactory.Instance.ConstructPointSymbol(pChrMarker0).MakeSymbolReference();
                  }
                  else
                  {
                     if (pColor != null) pSymColor = pColor;
                     if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(255, 160, 122, 100);
                     var pSym = GetPumpSymbol(pSymColor, true, 12);
                     pSym.SetColor(pSymColor);
                     pSymbol = pSym.MakeSymbolReference();
                  }
                  break;
               // Outfall, Pump and RecirculationConduit are each drawn as the factory default
               // line, and differ only in their default colours.
               case (int)SewerAssetType.Outfall:
                  if (pColor != null) pSymColor = pColor;
                  if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(128, 128, 0, 100);

                  var pLineSym1 = SymbolFactory.Instance.DefaultLineSymbol;
                  pLineSym1.SetColor(pSymColor);
                  pSymbol = pLineSym1.MakeSymbolReference();
                  break;
               case (int)SewerAssetType.Pump:
                  if (pColor != null) pSymColor = pColor;
                  if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(50, 205, 50, 100);

                  var pLineSym2 = SymbolFactory.Instance.DefaultLineSymbol;
                  pLineSym2.SetColor(pSymColor);
                  pSymbol = pLineSym2.MakeSymbolReference();
                  break;
               case (int)SewerAssetType.RecirculationConduit:
                  if (pColor != null) pSymColor = pColor;
                  if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(143, 188, 143, 100);

                  var pLineSym3 = SymbolFactory.Instance.DefaultLineSymbol;
                  pLineSym3.SetColor(pSymColor);
                  pSymbol = pLineSym3.MakeSymbolReference();
                  break;
               // Conduit is the only sewer case whose look depends on the flow-arrow size passed
               // in by ResetMapAsync.
               case (int)SewerAssetType.Conduit:
                  if (pColor != null) pSymColor = pColor;
                  if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100);
                  // For example, a FlowArrowSize of 8 gives size-8 arrow glyphs every 1000 units
                  // on a width-2 stroke. A size of 0 or below gives a plain width-2 line.
                  if (nConduitArrowSize > 0)
                  {
                     var pConduitSym = GetPipeDirectionSymbol(true, nConduitArrowSize, pSymColor);
                     pConduitSym.SetColor(pSymColor);
                     pSymbol = pConduitSym.MakeSymbolReference();
                  }
                  else
                  {
                     var pConduitSym = SymbolFactory.Instance.DefaultLineSymbol;
                     pConduitSym.SetColor(pSymColor);
                     pConduitSym.SetSize(2);
                     pSymbol = pConduitSym.MakeSymbolReference();
                  }
                  break;
               // Subcatchments are polygons. Their default outline colour is (210, 180, 140).
               case (int)SewerAssetType.Subcatchment:
                  if (pColor != null) pSymColor = pColor;
                  if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(210, 180, 140, 100);

                  var polygonSymbol = SymbolFactory.Instance.DefaultPolygonSymbol;
                  // The fill colour is cleared, and only the outline takes the asset colour.
                  polygonSymbol.SetColor(null);
                  polygonSymbol.SetOutlineColor(pSymColor);
                  pSymbol = polygonSymbol.MakeSymbolReference();
                  break;
               // Weir edges are a large size-30 font glyph with a zero-width outline in the asset
               // colour, and default colour (70, 130, 180).
               case (int)SewerAssetType.WeirEdge:
                  if (pColor != null) pSymColor = pColor;
                  if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(70, 130, 180, 100);
                  var pChrMarker2 = SymbolFactory.Instance.ConstructMarker(216, "Webdings", "Regular", 30, pSymColor) as CIMCharacterMarker;
                  var pCharSym2 = pChrMarker2.Symbol;
                  pCharSym2.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 0, SimpleLineStyle.Solid);
                  pSymbol = SymbolFactory.Instance.ConstructPointSymbol(pChrMarker2).MakeSymbolReference();
                  break;
            }
         }


         // Null here means the chosen network has no case for nAssetType, for example an index
         // outside its enum.
         return pSymbol;
      }
      /// <summary>
      /// Keeps the part of a decorated result field name before the first "(", so that a name such
      /// as "Quality (J1)" can be looked up as the field stored on the layer.
      /// </summary>
      public static string GetQualityField(string sField)
      {
         return StringHandling.GetFirstToken(sField, "(");
      }
      public static string GetTraceNode(string sField)
      {
         // Returns the text inside the parentheses, and only for Quality fields. For example,
         // "Quality (J1)" gives "J1". Anything else gives "".
         if (String.IsNullOrEmpty(sField)) return "";
         // Both checks must pass: a name with "Quality" but no "(" gives "", as does a name with
         // "(" that is not a Quality field.
         if (sField.IndexOf("(") < 0) return "";
         if (sField.IndexOf("Quality") < 0) return "";

         return StringHandling.GetFirstToken(StringHandling.TrimFirstToken(sField, "("), ")");
      }
      /// <summary>
      /// Pulls the species name out of an MSX result field name and keeps any Min, Max or Avg
      /// statistic suffix.
      /// </summary>
      public static string GetMSXField(string sField)
      {
         if (String.IsNullOrEmpty(sField)) return "";
         if (sField.IndexOf("(") < 0) return "";
         // A name lacking "MSX" or "(" gives an empty string, which callers can test before using
         // the result.
         if (sField.IndexOf("MSX") < 0) return "";

         var sSuffixToken = sField;
         // A trailing statistic such as " - Max" is cut off before the name is taken, then added
         // back afterwards. For example, "MSX (Chlorine) - Max" gives "Chlorine - Max". Only the
         // first of Min, Max and Avg found is added back.
         if (sField.IndexOf(" - ") >= 0) 
         {
            sSuffixToken = StringHandling.GetFirstToken(sSuffixToken, " - ");
         }
         // The text after the first "(" still ends with ")" once the statistic suffix is cut off,
         // so dropping the last character leaves only the name.
         var sToken = StringHandling.TrimLastCharacter(StringHandling.TrimFirstToken(sSuffixToken, "("));
         if (sField.IndexOf(" - Min") >= 0) sToken += " - Min";
         else if (sField.IndexOf(" - Max") >= 0) sToken += " - Max";
         else if (sField.IndexOf(" - Avg") >= 0) sToken += " - Avg";

         return sToken;
      }


      /// <summary>
      /// Unlike GetMSXField, there is no check for "MSX", so any name containing "(" produces a
      /// unit string.
      /// </summary>
      public static string GetMSXUnit(string sField)
      {
         if (String.IsNullOrEmpty(sField)) return "";
         if (sField.IndexOf("(") < 0) return "";

         // Returns everything after the first "(" with the last character dropped. For example,
         // "Chlorine (mg/L)" gives "mg/L".
         return StringHandling.TrimLastCharacter(StringHandling.TrimFirstToken(sField, "("));
      }

      /// <summary>
      /// Restyles a named layer from a saved .lyrx style, or hides it when the style does not
      /// apply. The work is queued and not awaited, so this returns before the style is applied.
      /// </summary>
      public static void ApplySymbology(string sLayer,  int nAssetType, SymbologyType nType, string sSymbology, bool bLabel, string sDBPath)
      {
         QueuedTask.Run(async () =>
         {
            // The layer is found by name. With no such layer, nothing changes.
            FeatureLayer pFeatureLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (pFeatureLayer == null) return;

            // The symbology type and the style name together identify one saved style in the asset
            // service.
            var pSymbologyInfo = AssetService.GetInstance().GetSavedSymbologyInfo(nType, sSymbology);
            // ApplyAssetType is indexed by nAssetType. A missing saved style, or one not meant for
            // this asset type, hides the layer rather than leaving the old look.
            if ((pSymbologyInfo == null) || !pSymbologyInfo.ApplyAssetType[nAssetType])
            {
               pFeatureLayer.SetVisibility(false);
               return;
            }

            var sPath = AssetService.GetInstance().GetSavedSymbologyPath(nType, true);
            string layerFile = System.IO.Path.Combine(sPath, sSymbology + ".lyrx");
            // The saved style lives as "<name>.lyrx" under the saved-symbology folder. A missing
            // file also hides the layer.
            if (!System.IO.File.Exists(layerFile))
            {
               pFeatureLayer.SetVisibility(false);
               return;
            }

            try
            {
               // Opening the .lyrx file and reading its CIM document happen inside the try. A file
               // that cannot be read leaves the layer's renderer and visibility unchanged, even
               // though the existence check passed.
               LayerDocument lyrDocFromLyrxFile = new LayerDocument(layerFile);
               CIMLayerDocument cimLyrDoc = lyrDocFromLyrxFile.GetCIMLayerDocument();
               // Only the first layer definition in the file is used. If it is not a feature
               // layer, the cast throws, the catch below swallows it, and the layer keeps its
               // current renderer and visibility.
               CIMFeatureLayer pDef = (CIMFeatureLayer)cimLyrDoc.LayerDefinitions[0];

               //to adjust the data source
               if ((!String.IsNullOrEmpty(sDBPath))&&(pDef != null))
               {
                  // Only feature-dataset connections are rewritten. Any other connection kind
                  // keeps the data source stored in the style file.
                  var pDataConnect = pDef.FeatureTable.DataConnection;
                  if ((pDataConnect != null)&&(pDataConnect is CIMFeatureDatasetDataConnection))
                  {
                     var pFeatureConnect = pDataConnect as CIMFeatureDatasetDataConnection;
                     // The stored connection is repointed at the given database, so the style's
                     // definition does not reference the database it was saved from.
                     pFeatureConnect.WorkspaceConnectionString = "DATABASE=" + sDBPath;
                  }
               }

               // The whole definition, including its label classes and the repointed connection,
               // is applied only when labels are wanted. Without labels, only the renderer is
               // copied over.
               if (bLabel)
               {
                  pFeatureLayer.SetLabelVisibility(true);
                  // SetDefinition replaces the layer's whole definition with the file's, label
                  // classes included. The renderer is then set again from the same definition
                  // below.
                  pFeatureLayer.SetDefinition(pDef);
               }
               else
               {
                  // With labels off, the layer keeps its own definition and data source, and only
                  // labels are hidden.
                  pFeatureLayer.SetLabelVisibility(false);
               }
               // The file's renderer is applied in both branches, and the layer is made visible
               // only after it has been set.
               CIMRenderer rendererFromLayerFile = pDef.Renderer;
               pFeatureLayer.SetRenderer(rendererFromLayerFile);
               pFeatureLayer.SetVisibility(true);
            }
            catch (Exception e) { }
            
         }, System.Threading.Tasks.TaskCreationOptions.None);
      }

      /// <summary>
      /// Chooses a colour-coding method from the type of the named field. The returned task
      /// completes only after the chosen helper, which is awaited, has set its renderer.
      /// </summary>
      public static Task ApplyColorCodes(string sLayer, string sField, bool bLabel = false, string sUnit = "", bool bForceHeatMapDisplay = false, CIMSymbolReference pDefaultSymRef = null)
      {
         return QueuedTask.Run(async () =>
         {
            // The layer is looked up by name. A missing layer ends the task with nothing changed.
            var featureLayer = LayerWrapper.GetFeatureLayer(sLayer); 
            if (featureLayer == null) return;

            // The field name may carry a parenthesised suffix. Only the part before "(" is looked
            // up on the layer.
            var nFldIndex = await LayerWrapper.FindFieldAsync(featureLayer, GetQualityField(sField));
            if (nFldIndex < 0) return;

            // An empty layer keeps its existing renderer.
            var nCount = await LayerWrapper.GetCount(featureLayer);
            if (nCount < 1) return;

            //get the field type
            var nFldType = await LayerWrapper.GetFieldType(featureLayer, nFldIndex);
            // SmallInteger fields are treated as yes/no flags. In that case, labels and units are
            // not passed on, whatever bLabel and sUnit say. String fields get one class per value,
            // and every other type gets graduated colours.
            if (nFldType == FieldType.SmallInteger)
               await ColorCodeBooleanField(featureLayer, sField, false, "", pDefaultSymRef);
            else if (nFldType == FieldType.String)
               await UniqueValueRendererAsync(featureLayer, sField, pDefaultSymRef, bLabel);
            else
               await CBRendererGraduatedColors(featureLayer, sField, bLabel, sUnit, bForceHeatMapDisplay, pDefaultSymRef);            
         },TaskCreationOptions.None);
      }

      /// <summary>
      /// Gives a layer's fields readable aliases taken from assetType. GetProperty matches a field
      /// name to a public property name exactly, case included.
      /// </summary>
      public static Task SetGeneratedFieldAliasesAsync(string layerName, Type assetType, bool isWater, bool isNode)
      {
         return QueuedTask.Run(() =>
         {
            var layer = LayerWrapper.GetFeatureLayer(layerName);
            if( layer == null ) return;

            // The descriptions are edited in this list and written back together at the end.
            var fieldDescs = layer.GetFieldDescriptions();
            bool isDirty = false;
            foreach( var fieldDesc in fieldDescs)
            {
               // Only fields that exist as properties of assetType get an alias.
               if( assetType.GetProperty(fieldDesc.Name) == null)
               {
                  continue;
               }
               // Water layers take node- or link-specific display names. Sewer layers take names
               // from the asset type's properties.
               string displayName = isWater ? ExtensionMethod.GetWaterMapFieldDisplayName(isNode, fieldDesc.Name) : ExtensionMethod.GetFieldDisplayName(assetType, fieldDesc.Name);
               // Fields whose alias would not change are skipped. The descriptions are written
               // back only if at least one changed.
               if(displayName == fieldDesc.Name || displayName == fieldDesc.Alias)
               {
                  continue;
               }
               fieldDesc.Alias = displayName;
               isDirty = true;
            }
            if(isDirty)
            {
               // At most one SetFieldDescriptions call is made, and none when no alias changed, so
               // an unchanged layer is not rewritten.
               layer.SetFieldDescriptions(fieldDescs);
            }
         },TaskCreationOptions.None);
      }
      /// <summary>
      /// Puts a legend heading on whatever renderer the named layer currently has.
      /// </summary>
      public static Task SetGeneratedLegendHeadingAsync(string layerName, string heading)
      {
         return QueuedTask.Run(() =>
         {
            var layer = LayerWrapper.GetFeatureLayer(layerName);
            if (layer == null) return;
            // Edits to this renderer object reach the layer only through the SetRenderer call at
            // the end.
            var renderer = layer.GetRenderer();
            switch (renderer)
            {
               case CIMClassBreaksRenderer classBreaksRenderer:
                  classBreaksRenderer.Heading = heading;
                  break;
               case CIMUniqueValueRenderer uniqueValueRenderer:
                  // Unique-value headings are stored per group, so every group gets the same
                  // heading.
                  if (uniqueValueRenderer.Groups != null)
                  {
                     foreach (var group in uniqueValueRenderer.Groups)
                     {
                        group.Heading = heading;
                     }
                  }
                  break;
               case CIMHeatMapRenderer heatMapRenderer:
                  heatMapRenderer.Heading = heading;
                  break;
               // Other renderer types, and a null renderer, are left untouched and not set again.
               default:
                  return;
            }
            // Reached only for the class-breaks, unique-value and heat-map cases; the default case
            // returns before this line.
            layer.SetRenderer(renderer);
         }, TaskCreationOptions.None);
      }

      /// <summary>
      /// Returns a System.Drawing colour. ColorCodePipeShapeType converts it with
      /// ColorFactory.CreateColor before building CIM symbols.
      /// </summary>
      public static System.Drawing.Color GetRandomColor()
      {
          Random rnd = new Random();
          // Enum.GetValues lists KnownColor values in ascending numeric order, and the index range
          // below relies on that order.
          KnownColor[] knownColors = (KnownColor[])Enum.GetValues(typeof(KnownColor));
          // Picks from index 28 up to the second-to-last entry; the first 28 known colours and the
          // last one are never chosen. Each call creates its own Random.
          KnownColor randomColor = knownColors[rnd.Next(28, knownColors.Length - 1)];
          return System.Drawing.Color.FromKnownColor(randomColor);
      }

      /// <summary>
      /// Colours a conduit layer by cross-section type, one class per XsectType name. The field
      /// must hold those names as text, because each class matches xsectType.ToString().
      /// </summary>
      public static Task ColorCodePipeShapeType(string sLayer, string sField, bool bLabel = false, string sUnit = "", CIMSymbolReference pDefaultSymRef = null)
      {
         return QueuedTask.Run(async () =>
         {
            var featureLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (featureLayer == null) return;
            // sField is looked up exactly as given, without being cut at "(".
            var nFldIndex = await LayerWrapper.FindFieldAsync(featureLayer, sField);
            if (nFldIndex < 0) return;

            // An empty layer keeps its current renderer.
            var nCount = await LayerWrapper.GetCount(featureLayer);
            if (nCount < 1) return;

            var listUniqueValueClasses = new List<CIMUniqueValueClass>();
            // Builds one class per cross-section type from Circular through Irregular_River, in
            // enum order. Each class gets a random colour, so the colours change on every call.
            for (XsectType xsectType = XsectType.Circular; xsectType <= XsectType.Irregular_River; xsectType ++)
            {
               //get the case first
               var listUniqueValuesCat = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { xsectType.ToString() } } };

               // Each class uses the sewer Conduit symbol without an arrow size, so every class is
               // a plain width-2 line in its own random colour.
               CIMUniqueValueClass uniqueValueClassCat = new CIMUniqueValueClass
               {
                  Editable = true,
                  Label = xsectType.ToString(),
                  Patch = PatchShape.Default,
                  Symbol = GetDefaultSymbolRef(false, (int)SewerAssetType.Conduit, ColorFactory.Instance.CreateColor(GetRandomColor())),   
                  Visible = true,
                  Values = listUniqueValuesCat.ToArray()
               };
               listUniqueValueClasses.Add(uniqueValueClassCat);
            }

            CIMUniqueValueGroup uvg = new CIMUniqueValueGroup
            {
               Classes = listUniqueValueClasses.ToArray()
            };
            List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };


            // Values that match no class use pDefaultSymRef as given by the caller.
            CIMUniqueValueRenderer uvr = new CIMUniqueValueRenderer
            {
               UseDefaultSymbol = true,
               DefaultLabel = "all other values",
               DefaultSymbol = pDefaultSymRef,
               Groups = listUniqueValueGroups.ToArray(),
               Fields = new[] { sField }
            };
            // The renderer is set before the label steps, so the colours stay applied even when
            // those steps return early.
            featureLayer.SetRenderer(uvr);

            // With labels off, label visibility is turned off and the layer definition is left
            // untouched.
            if (!bLabel)
            {
               featureLayer.SetLabelVisibility(false);
               return;
            }

            featureLayer.SetLabelVisibility(true);
            // Labels are changed through the layer's CIM definition. The first label class gets an
            // Arcade expression, and SetDefinition writes the edited definition back.
            CIMFeatureLayer lyrDefn = featureLayer.GetDefinition() as CIMFeatureLayer;
            if (lyrDefn == null) return;
            // Only the first label class is edited; any further classes keep their expressions.
            var listLabelClasses = lyrDefn.LabelClasses.ToList();
            var theLabelClass = listLabelClasses.FirstOrDefault();
            if (theLabelClass == null) return;
            if (String.IsNullOrEmpty(sUnit))
            {
               theLabelClass.Expression = "return $feature." + sField + ";";
            }
            else
            {
               // For example, sField "XSect" with sUnit "m" gives the expression return
               // $feature.XSect+' m'; which shows the value followed by a space and the unit.
               theLabelClass.Expression = "return $feature." + sField + "+' " + sUnit + "';";
            }
            featureLayer.SetDefinition(lyrDefn);

         },TaskCreationOptions.None);

      }

      /// <summary>
      /// Colours a valve layer by valve type, with a fixed colour per type. Each class matches the
      /// enum name as text, including any leading underscore in the name.
      /// </summary>
      public static Task ColorCodeValveType(string sLayer, string sField, bool bLabel = false, string sUnit = "", CIMSymbolReference pDefaultSymRef = null)
      {
         return QueuedTask.Run(async () =>
         {
            var featureLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (featureLayer == null) return;
            var nFldIndex = await LayerWrapper.FindFieldAsync(featureLayer, sField);
            if (nFldIndex < 0) return;

            var nCount = await LayerWrapper.GetCount(featureLayer);
            if (nCount < 1) return;

            var listUniqueValueClasses = new List<CIMUniqueValueClass>();
            // Covers every valve type from Pressure_Breakdown through Vacuum_Breakdown in enum
            // order. A type without a case below keeps blue.
            for (ValveType valveType = ValveType.Pressure_Breakdown; valveType <= ValveType.Vacuum_Breakdown; valveType++)
            {
               //get the case first
               var listUniqueValuesCat = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { valveType.ToString() } } };
               CIMColor pColor = ColorFactory.Instance.BlueRGB;
               switch (valveType)
               {
                  case ValveType.Pressure_Breakdown:
                     pColor = ColorFactory.Instance.CreateRGBColor(255, 128, 237, 100);
                     break;
                  case ValveType._Pressure_Reducing:
                     pColor = ColorFactory.Instance.CreateRGBColor(6, 85, 53, 100);
                     break;
                  case ValveType._Pressure_Sustaining:
                     pColor = ColorFactory.Instance.CreateRGBColor(0, 255, 255, 100);
                     break;
                  case ValveType._Flow_Control:
                     pColor = ColorFactory.Instance.CreateRGBColor(64, 224, 208, 100);
                     break;
                  case ValveType._Throttle_Control:
                     pColor = ColorFactory.Instance.CreateRGBColor(128, 128, 0, 100);
                     break;
                  case ValveType.Float_Control:
                     pColor = ColorFactory.Instance.CreateRGBColor(0, 128, 128, 100);
                     break;
                  case ValveType.Vacuum_Breakdown:
                     pColor = ColorFactory.Instance.CreateRGBColor(0, 255, 0, 100);
                     break;
               }

               // Each class uses the along-line form of the water Valve symbol (bForcePoint
               // false), recoloured for its type.
               CIMUniqueValueClass uniqueValueClassCat = new CIMUniqueValueClass
               {
                  Editable = true,
                  Label = valveType.ToString(),
                  Patch = PatchShape.Default,
                  Symbol = GetDefaultSymbolRef(true, (int)WaterAssetType.Valve, pColor, false, 0, false),
                  Visible = true,
                  Values = listUniqueValuesCat.ToArray()
               };
               listUniqueValueClasses.Add(uniqueValueClassCat);
            }

            CIMUniqueValueGroup uvg = new CIMUniqueValueGroup
            {
               Classes = listUniqueValueClasses.ToArray()
            };
            List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };

            CIMUniqueValueRenderer uvr = new CIMUniqueValueRenderer
            {
               UseDefaultSymbol = true,
               DefaultLabel = "all other values",
               DefaultSymbol = pDefaultSymRef == null ?  GetDefaultSymbolRef(true, (int)WaterAssetType.Valve) : pDefaultSymRef,
               Groups = listUniqueValueGroups.ToArray(),
               Fields = new[] { sField }
            };
            featureLayer.SetRenderer(uvr);

            if (!bLabel)
            {
               featureLayer.SetLabelVisibility(false);
               return;
            }

            featureLayer.SetLabelVisibility(true);
            CIMFeatureLayer lyrDefn = featureLayer.GetDefinition() as CIMFeatureLayer;
            if (lyrDefn == null) return;
            var listLabelClasses = lyrDefn.LabelClasses.ToList();
            var theLabelClass = listLabelClasses.FirstOrDefault();
            if (theLabelClass == null) return;

            // The label shows the raw field value only; sUnit is not used anywhere in this method.
            theLabelClass.Expression = "return $feature." + sField + ";";

            featureLayer.SetDefinition(lyrDefn);

         }, TaskCreationOptions.None);
      }
      /// <summary>
      /// Two-class colouring of a flag field: -1 is drawn red as Yes, and 0 is drawn green as No.
      /// This method takes the layer object rather than a layer name.
      /// </summary>
      public static Task ColorCodeBooleanField(FeatureLayer featureLayer, string sField, bool bLabel = false, string sUnit = "", CIMSymbolReference pDefaultSymRef = null)
      {
         return QueuedTask.Run(async () =>
         {

            var nFldIndex = await LayerWrapper.FindFieldAsync(featureLayer, sField);
            if (nFldIndex < 0) return;

            var nCount = await LayerWrapper.GetCount(featureLayer);
            if (nCount < 1) return;

            // pSymbol serves only as the shape template, and each class gets its own recoloured
            // clone of it.
            CIMSymbolReference pSymbol = pDefaultSymRef;
            if (pSymbol == null)
            {
               // The Yes/No template follows the layer geometry: conduit line, subcatchment
               // polygon, or junction point.
               if (featureLayer.ShapeType == esriGeometryType.esriGeometryPolyline) pSymbol = GetDefaultSymbolRef(false, (int)SewerAssetType.Conduit);
               else if (featureLayer.ShapeType == esriGeometryType.esriGeometryPolygon) pSymbol = GetDefaultSymbolRef(false, (int)SewerAssetType.Subcatchment);
               else pSymbol = GetDefaultSymbolRef(false, (int)SewerAssetType.Junction);
            }

            //get the case first
            var listUniqueValuesYes = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { "-1" } } };
            CIMUniqueValueClass uniqueValueClassYes = new CIMUniqueValueClass
            {
               Editable = true,
               Label = "Yes",
               Patch = PatchShape.Default,
               Symbol = SetSymbolColor(pSymbol, ColorFactory.Instance.RedRGB),
               Visible = true,
               Values = listUniqueValuesYes.ToArray()
            };

            var listUniqueValuesNo = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { "0" } } };
            CIMUniqueValueClass uniqueValueClassNo = new CIMUniqueValueClass
            {
               Editable = true,
               Label = "No",
               Patch = PatchShape.Default,
               Symbol = SetSymbolColor(pSymbol, ColorFactory.Instance.GreenRGB),
               Visible = true,
               Values = listUniqueValuesNo.ToArray(),
            };


            //finalize
            List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass> { uniqueValueClassYes, uniqueValueClassNo};
            CIMUniqueValueGroup uvg = new CIMUniqueValueGroup
            {
               Classes = listUniqueValueClasses.ToArray()
            };
            List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };


            // DefaultSymbol is the caller's pDefaultSymRef, not the geometry-based template chosen
            // above, so unmatched values use only what the caller supplied.
            CIMUniqueValueRenderer uvr = new CIMUniqueValueRenderer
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
               return;
            }

            // The label steps match ColorCodePipeShapeType: the first label class gets the field,
            // with the unit appended when sUnit is not empty.
            featureLayer.SetLabelVisibility(true);
            CIMFeatureLayer lyrDefn = featureLayer.GetDefinition() as CIMFeatureLayer;
            if (lyrDefn == null) return;
            var listLabelClasses = lyrDefn.LabelClasses.ToList();
            var theLabelClass = listLabelClasses.FirstOrDefault();
            if (theLabelClass == null) return;
            if (String.IsNullOrEmpty(sUnit))
            {
               theLabelClass.Expression = "return $feature." + sField + ";";
            }
            else
            {
               theLabelClass.Expression = "return $feature." + sField + "+' " + sUnit + "';";
            }
            featureLayer.SetDefinition(lyrDefn);

         },TaskCreationOptions.None);

      }

      /// <summary>
      /// Colours a node layer by five rating words, from Excellent to High Risk. bHydrant selects
      /// UDFMapping's hydrant symbol; otherwise water junction circles are used. Each class matches
      /// the exact text, including case and the space in "High Risk".
      /// </summary>
      public static Task ColorCodeSystemSafety(bool bHydrant, string sLayer, string sField, CIMSymbolReference pDefaultSymRef = null)
      {
         return QueuedTask.Run(async () =>
         {

            var featureLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (featureLayer == null) return;
            var nFldIndex = await LayerWrapper.FindFieldAsync(featureLayer, sField);
            if (nFldIndex < 0) return;

            var nCount = await LayerWrapper.GetCount(featureLayer);
            if (nCount < 1) return;

            //get the case first
            var listUniqueValuesCat0 = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { "Excellent" } } };
            CIMUniqueValueClass uniqueValueClassCat0 = new CIMUniqueValueClass
            {
               Editable = true,
               Label = "Excellent",
               Patch = PatchShape.Default,
               Symbol = bHydrant ? UDFMapping.GetDefaultHydrantSymbolRef(ColorFactory.Instance.CreateRGBColor(173, 216, 230, 100)) : GetDefaultSymbolRef(true, (int)WaterAssetType.Junction, ColorFactory.Instance.CreateRGBColor(173, 216, 230, 100)),
               Visible = true,
               Values = listUniqueValuesCat0.ToArray()
            };

            var listUniqueValuesCat1 = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { "Good" } } };
            CIMUniqueValueClass uniqueValueClassCat1 = new CIMUniqueValueClass
            {
               Editable = true,
               Label = "Good",
               Patch = PatchShape.Default,
               Symbol = bHydrant ? UDFMapping.GetDefaultHydrantSymbolRef(ColorFactory.Instance.CreateRGBColor(144, 238, 144, 100)) : GetDefaultSymbolRef(true, (int)WaterAssetType.Junction, ColorFactory.Instance.CreateRGBColor(144, 238, 144, 100)),
               Visible = true,
               Values = listUniqueValuesCat1.ToArray()
            };

            var listUniqueValuesCat2 = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { "Fair" } } };
            CIMUniqueValueClass uniqueValueClassCat2 = new CIMUniqueValueClass
            {
               Editable = true,
               Label = "Fair",
               Patch = PatchShape.Default,
               Symbol = bHydrant ? UDFMapping.GetDefaultHydrantSymbolRef(ColorFactory.Instance.CreateRGBColor(204, 204, 0, 100)) : GetDefaultSymbolRef(true, (int)WaterAssetType.Junction, ColorFactory.Instance.CreateRGBColor(204, 204, 0, 100)),
               Visible = true,
               Values = listUniqueValuesCat2.ToArray()
            };

            var listUniqueValuesCat3 = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { "Poor" } } };
            CIMUniqueValueClass uniqueValueClassCat3 = new CIMUniqueValueClass
            {
               Editable = true,
               Label = "Poor",
               Patch = PatchShape.Default,
               Symbol = bHydrant ? UDFMapping.GetDefaultHydrantSymbolRef(ColorFactory.Instance.CreateRGBColor(255, 165, 0, 100)) : GetDefaultSymbolRef(true, (int)WaterAssetType.Junction, ColorFactory.Instance.CreateRGBColor(255 , 165 , 0, 100)),
               Visible = true,
               Values = listUniqueValuesCat3.ToArray()
            };

            var listUniqueValuesCat4 = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { "High Risk" } } };
            CIMUniqueValueClass uniqueValueClassCat4 = new CIMUniqueValueClass
            {
               Editable = true,
               Label = "High Risk",
               Patch = PatchShape.Default,
               Symbol = bHydrant ? UDFMapping.GetDefaultHydrantSymbolRef(ColorFactory.Instance.CreateRGBColor(255, 127, 80, 100)) : GetDefaultSymbolRef(true, (int)WaterAssetType.Junction, ColorFactory.Instance.CreateRGBColor(255 , 127, 80 , 100)),
               Visible = true,
               Values = listUniqueValuesCat4.ToArray()
            };


            //finalize
            List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass> { uniqueValueClassCat0, uniqueValueClassCat1, uniqueValueClassCat2, uniqueValueClassCat3, uniqueValueClassCat4 };
            CIMUniqueValueGroup uvg = new CIMUniqueValueGroup
            {
               Classes = listUniqueValueClasses.ToArray()
            };
            List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };


            CIMUniqueValueRenderer uvr = new CIMUniqueValueRenderer
            {
               UseDefaultSymbol = true,
               DefaultLabel = "all other values",
               DefaultSymbol = pDefaultSymRef,
               Groups = listUniqueValueGroups.ToArray(),
               Fields = new[] { sField }
            };
            // Only the renderer is set. Label visibility and label expressions keep their current
            // state.
            featureLayer.SetRenderer(uvr);
         },TaskCreationOptions.None);

      }
      /// <summary>
      /// Colours pipes by status code: 3 is green and labelled Open, and 2 is red and labelled
      /// Closed. Any other code draws with the default symbol.
      /// </summary>
      public static Task ColorCodeStatus(string sLayer, string sField, bool bLabel = false, string sUnit = "", bool bForceHeatMapDisplay = false, CIMSymbolReference pDefaultSymRef = null)
      {
         return QueuedTask.Run(async () =>
         {

            var featureLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (featureLayer == null) return;
            var nFldIndex = await LayerWrapper.FindFieldAsync(featureLayer, sField);
            if (nFldIndex < 0) return;

            var nCount = await LayerWrapper.GetCount(featureLayer);
            if (nCount < 1) return;

            //get the case first
            var listUniqueValuesCat1 = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { "3" } } };
            // Status codes are matched by their text form, so the class values are the strings "3"
            // and "2".
            CIMUniqueValueClass uniqueValueClassCat1 = new CIMUniqueValueClass
            {
               Editable = true,
               Label = "Open",
               Patch = PatchShape.Default,
               Symbol = GetDefaultSymbolRef(true, (int)WaterAssetType.Pipe, ColorFactory.Instance.GreenRGB),
               Visible = true,
               Values = listUniqueValuesCat1.ToArray()
            };

            var listUniqueValuesCat2 = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { "2" } } };
            CIMUniqueValueClass uniqueValueClassCat2 = new CIMUniqueValueClass
            {
               Editable = true,
               Label = "Closed",
               Patch = PatchShape.Default,
               Symbol = GetDefaultSymbolRef(true, (int)WaterAssetType.Pipe, ColorFactory.Instance.RedRGB),
               Visible = true,
               Values = listUniqueValuesCat2.ToArray()
            };


            //finalize
            List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass> { uniqueValueClassCat1, uniqueValueClassCat2 };
            CIMUniqueValueGroup uvg = new CIMUniqueValueGroup
            {
               Classes = listUniqueValueClasses.ToArray()
            };
            List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };


            // Without a caller default, any other status code shows as the standard pipe line in
            // (135, 206, 250).
            CIMUniqueValueRenderer uvr = new CIMUniqueValueRenderer
            {
               UseDefaultSymbol = true,
               DefaultLabel = "all other values",
               DefaultSymbol = pDefaultSymRef == null ? GetDefaultSymbolRef(true, (int)WaterAssetType.Pipe) : pDefaultSymRef,
               Groups = listUniqueValueGroups.ToArray(),
               Fields = new[] { "Status" }
            };
            featureLayer.SetRenderer(uvr);


            if (!bLabel)
            {
               featureLayer.SetLabelVisibility(false);
               return;
            }

            featureLayer.SetLabelVisibility(true);
            CIMFeatureLayer lyrDefn = featureLayer.GetDefinition() as CIMFeatureLayer;
            if (lyrDefn == null) return;
            var listLabelClasses = lyrDefn.LabelClasses.ToList();
            var theLabelClass = listLabelClasses.FirstOrDefault();
            if (theLabelClass == null) return;

            theLabelClass.Expression = "return $feature." + sField + ";";

            featureLayer.SetDefinition(lyrDefn);

         },TaskCreationOptions.None);

      }

      /// <summary>
      /// Widens an existing class-breaks renderer on the named layer so that no value falls outside
      /// its classes: the floor is lowered and the top class is opened.
      /// </summary>
      public static Task EnlargeRenderRange(string sLayer, string sField)
      {
         return QueuedTask.Run(async () =>
         {
            var featureLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (featureLayer == null) return;
            // Edits to this renderer take effect only when SetRenderer is called at the end.
            CIMRenderer pRander = featureLayer.GetRenderer();
            if (pRander == null) return;
            // Unique-value, heat-map, simple and other renderer types are left untouched.
            if (!(pRander is CIMClassBreaksRenderer)) return;

            CIMClassBreaksRenderer pClassRander = pRander as CIMClassBreaksRenderer;
            // Only a class-breaks renderer keyed on this exact field is widened; any other
            // renderer is left alone.
            if (pClassRander.Field != sField) return;

            // A missing breaks array, or one with a single break, is left as it is.
            if ((pClassRander.Breaks == null) || (pClassRander.Breaks.Length < 2)) return;
            // Lowering the floor keeps values below the first break inside the first class instead
            // of leaving them unclassed.
            pClassRander.MinimumBreak = -999999999;
            // The last class is opened up to 999999, and its label is built from the previous
            // class's bound. For example, bounds 10, 20, 35 become 10, 20, 999999, with the last
            // label "> 20". The Length check above guarantees that a previous class exists.
            pClassRander.Breaks[pClassRander.Breaks.Length - 1].UpperBound = 999999;
            pClassRander.Breaks[pClassRander.Breaks.Length - 1].Label = "> " + pClassRander.Breaks[pClassRander.Breaks.Length - 2].UpperBound.ToString();
            
            featureLayer.SetRenderer(pClassRander);
         }, TaskCreationOptions.None);
      }
      /// <summary>
      /// Numeric colour coding for a layer object. It builds a heat map when forced, manual bands
      /// for "Pressure", red and green flag classes for the exceed and design-stress fields, and
      /// five natural-break classes for anything else. The branch tests compare the full sField,
      /// while the field lookup uses the part before "(".
      /// </summary>
      public static Task CBRendererGraduatedColors(FeatureLayer featureLayer, string sField, bool bLabel = false, string sUnit = "", bool bForceHeatMapDisplay = false, CIMSymbolReference pDefaultSymRef = null)
      {
         return QueuedTask.Run(() =>
         {
            // For example, "Quality (J1)" is cut at "(" so that only the stored field name is
            // searched for on the layer.
            var sColorField = StringHandling.GetFirstToken(sField, "(");
            // Matches the field case-insensitively and returns the layer's own spelling. An empty
            // result or "No View" hides the layer instead of styling it.
            var sNewColorField = GetColorField(featureLayer, sColorField);
            if (String.IsNullOrEmpty(sNewColorField) || sNewColorField == "No View")
            {
               featureLayer.SetVisibility(false);
               return;
            }
            // Visibility is restored before the renderer is built, so a layer hidden by an earlier
            // call shows again once its field is found.
            featureLayer.SetVisibility(true);
            // A forced heat map is weighted by the field, with a radius of 20 and the same colour
            // ramp as the class breaks.
            if (bForceHeatMapDisplay)
            {
               // The legend labels use the full sField, so "Pressure" gives "High Pressure" and
               // "Low Pressure".
               var heatMapDefinition = new HeatMapRendererDefinition
               {
                  Radius = 20,
                  WeightField = sNewColorField,
                  ColorRamp = GetColorRamp(),
                  RendereringQuality = 8,
                  UpperLabel = "High " + sField,
                  LowerLabel = "Low " + sField
               };
               // CreateRenderer turns the definition into a CIM heat-map renderer fitted to this
               // layer.
               var pHeatMapRender = (CIMHeatMapRenderer)featureLayer.CreateRenderer(heatMapDefinition);
               featureLayer.SetRenderer(pHeatMapRender);
            }
            else
            {
               //for pressure related ones, customize it with break values
               if (sField == "Pressure")
               {
                  // Manual breaks ignore the data range, and the bands come from
                  // GetPressureClassBreaks. The very low MinimumBreak puts any negative pressure,
                  // for example -50, into the "<0" class.
                  var pNewRender = new CIMClassBreaksRenderer
                  {
                     ClassBreakType = ClassBreakType.GraduatedColor,
                     ClassificationMethod = ClassificationMethod.Manual,
                     Field = sNewColorField,
                     Breaks = GetPressureClassBreaks(pDefaultSymRef).ToArray(),
                     MinimumBreak = -9999999999
                  };
                  featureLayer?.SetRenderer(pNewRender);
               }
               else if (sField == "ExceedDD" || sField == "MaxExceedDD" || sField == "ExceedHGL" || sField == "MaxExceedHGL")
               {
                  // d/D flags are drawn on conduits, and HGL flags on junction points.
                  var pRefSym = sField == "ExceedDD" || sField == "MaxExceedDD" ? GetDefaultSymbolRef(false, (int)SewerAssetType.Conduit, ColorFactory.Instance.RedRGB) : GetDefaultSymbolRef(false, (int)SewerAssetType.Junction, ColorFactory.Instance.RedRGB);
                  // For example, "MaxExceedHGL" gives the legend text "Exceed Design HGL", and
                  // "ExceedDD" gives "Exceed Design d/D".
                  var sLegend = sField;
                  if (sField == "ExceedDD" || sField == "MaxExceedDD") sLegend = "Exceed Design d/D";
                  else sLegend = "Exceed Design HGL";
                  // Only the value 1 gets its own red class. A 0 or any other value falls to the
                  // green default symbol.
                  var validClass = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { "1" } } };
                  CIMUniqueValueClass uniqueValueClassValid = new CIMUniqueValueClass
                  {
                     Editable = true,
                     Label = sLegend,
                     Patch = PatchShape.Default,
                     Symbol = pRefSym,
                     Visible = true,
                     Values = validClass.ToArray()
                  };

                  List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass> { uniqueValueClassValid };
                  CIMUniqueValueGroup uvg = new CIMUniqueValueGroup
                  {
                     Classes = listUniqueValueClasses.ToArray()
                  };
                  List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };

                  // The default symbol has the same geometry as the red class, drawn in green, so
                  // features that are not flagged read as passing.
                  var pDefualtSymRef = sField == "ExceedDD" || sField == "MaxExceedDD" || sField == "MeetDesignStress" ? GetDefaultSymbolRef(false, (int)SewerAssetType.Conduit, ColorFactory.Instance.GreenRGB) : GetDefaultSymbolRef(false, (int)SewerAssetType.Junction, ColorFactory.Instance.GreenRGB);

                  var pNewRender = new CIMUniqueValueRenderer
                  {
                     UseDefaultSymbol = true,
                     DefaultLabel = "all other values",
                     DefaultSymbol = pDefualtSymRef,
                     Groups = listUniqueValueGroups.ToArray(),
                     Fields = new[] { sField }
                  };
                  featureLayer?.SetRenderer(pNewRender);
               }
               else if(sField == "MeetDesignStress")
               {
                  // Here 1 is green and 0 is red. Any other value also gets the green default.
                  var pRefSymbol = GetDefaultSymbolRef(false, (int)SewerAssetType.Conduit, ColorFactory.Instance.GreenRGB);
                  var validClass = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { "1" } } };
                  CIMUniqueValueClass uniqueValueClassValid = new CIMUniqueValueClass
                  {
                     Editable = true,
                     Label = "Meets Design Tractive Stress",
                     Patch = PatchShape.Default,
                     Symbol = pRefSymbol,
                     Visible = true,
                     Values = validClass.ToArray()
                  };

                  // Value 0 gets the same conduit symbol in red, so the two design-stress classes
                  // differ only in colour.
                  var pTinySymbol = GetDefaultSymbolRef(false, (int)SewerAssetType.Conduit, ColorFactory.Instance.RedRGB);
                  var inValidClass = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { "0" } } };
                  CIMUniqueValueClass uniqueValueClassInValid = new CIMUniqueValueClass
                  {
                     Editable = true,
                     Label = "Below Design Tractive Stress",
                     Patch = PatchShape.Default,
                     Symbol = pTinySymbol,
                     Visible = true,
                     Values = inValidClass.ToArray()
                  };

                  List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass> { uniqueValueClassValid, uniqueValueClassInValid };
                  CIMUniqueValueGroup uvg = new CIMUniqueValueGroup
                  {
                     Classes = listUniqueValueClasses.ToArray()
                  };
                  List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };

                  var pDefaultSymbol = GetDefaultSymbolRef(false, (int)SewerAssetType.Conduit, ColorFactory.Instance.GreenRGB);
                  var pNewRender = new CIMUniqueValueRenderer
                  {
                     UseDefaultSymbol = true,
                     DefaultLabel = "all other values",
                     DefaultSymbol = pDefaultSymbol,
                     Groups = listUniqueValueGroups.ToArray(),
                     Fields = new[] { sField }
                  };
                  featureLayer?.SetRenderer(pNewRender);
               }
               else
               {
                  // All other numeric fields are split into 5 natural-break classes on the shared
                  // colour ramp. If a template is given, it supplies the shape.
                  var renderDef = new GraduatedColorsRendererDefinition
                  {
                     ClassificationField = sNewColorField,
                     ClassificationMethod = ClassificationMethod.NaturalBreaks,
                     BreakCount = 5,
                     ColorRamp = GetColorRamp()
                  };

                  // A template passed by the caller, such as a conduit or junction symbol, sets
                  // the shape that every class uses.
                  if (pDefaultSymRef != null)
                  {
                     renderDef.SymbolTemplate = pDefaultSymRef;
                  }
                  
                  // A graduated-colours definition produces a class-breaks renderer, which the
                  // cast relies on.
                  var pClassBreak = (CIMClassBreaksRenderer)featureLayer.CreateRenderer(renderDef);
                  featureLayer?.SetRenderer(pClassBreak);
               }
            }

            // Labels use the name cut at "(" as passed in, not the layer's own spelling from
            // GetColorField. Any error while setting the label expression is swallowed after the
            // renderer has already been set.
            if (!bLabel)
            {
               featureLayer.SetLabelVisibility(false);
            }
            else
            {
               featureLayer.SetLabelVisibility(true);
               try
               {
                  CIMFeatureLayer lyrDefn = featureLayer.GetDefinition() as CIMFeatureLayer;
                  // This return only leaves the lambda, after the renderer has already been set.
                  if (lyrDefn == null) return;
                  var listLabelClasses = lyrDefn.LabelClasses.ToList();
                  var theLabelClass = listLabelClasses.FirstOrDefault();
                  if (theLabelClass == null) return;
                  if (String.IsNullOrEmpty(sUnit))
                  {
                     theLabelClass.Expression = "return $feature." + sColorField + ";";
                  }
                  else
                  {
                     // For example, sField "Depth (max)" with sUnit "ft" gives return
                     // $feature.Depth+' ft'; built from the name cut at "(".
                     theLabelClass.Expression = "return $feature." + sColorField + "+' " + sUnit + "';";
                  }
                  featureLayer.SetDefinition(lyrDefn);
               }
               catch (Exception e) { }
            }
         }, TaskCreationOptions.None);
      }

      /// <summary>
      /// pSymRef must not be null, because its Symbol is read before any check.
      /// </summary>
      public static CIMSymbolReference SetSymbolColor(CIMSymbolReference pSymRef, CIMColor pColor)
      {
         // Works on a clone, so the caller's symbol reference is never recoloured.
         // ColorCodeBooleanField relies on this when it builds the Yes and No classes from the
         // same template.
         var pSymbol = (CIMSymbol)CIMObject.Clone(pSymRef.Symbol);
         pSymbol.SetColor(pColor);
         try
         {
            // Only point symbols whose first layer is a character marker get their outline
            // swapped. Lines, polygons and simple markers are recoloured by SetColor alone.
            if (pSymbol is CIMPointSymbol)
            {
               var pPointSym = pSymbol as CIMPointSymbol;
               if ((pPointSym.SymbolLayers != null) && (pPointSym.SymbolLayers.Count() > 0))
               {
                  CIMCharacterMarker pCharMark = pPointSym.SymbolLayers[0] as CIMCharacterMarker;
                  if (pCharMark != null)
                  {
                     CIMPolygonSymbol pChrSym = pCharMark.Symbol;
                     // The glyph's own outline layer keeps the colour it was built with, so it is
                     // replaced by a width-2 stroke in the new colour. Any failure in this step is
                     // swallowed, and the clone is still returned with the colour from SetColor.
                     if (pChrSym != null) pChrSym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pColor, 2, SimpleLineStyle.Solid);
                  }
               }
            }
         }
         catch (Exception e) { }
         // A new reference is made around the clone, so the result shares no symbol object with
         // pSymRef.
         return pSymbol.MakeSymbolReference();

      }
      /// <summary>
      /// The list is sorted by UpperBound, and the class-breaks renderer reads its breaks in that
      /// order. New bands must keep the ascending order.
      /// </summary>
      public static List<CIMClassBreak> GetPressureClassBreaks(CIMSymbolReference pDefaultSymRef = null)
      {
         // Three pressure bands with bounds 0, 20 and 999999. For example, -5 is red ("<0"), 15 is
         // salmon ("<20"), and 40 is green (">20"). Without a template, each band is a size-4
         // point.
         return new List<CIMClassBreak>
         {
            new CIMClassBreak {Symbol = pDefaultSymRef == null ? SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.RedRGB, 4).MakeSymbolReference() : SetSymbolColor(pDefaultSymRef, ColorFactory.Instance.RedRGB), Label = "<0", UpperBound = 0},
            new CIMClassBreak { Symbol = pDefaultSymRef == null ? SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(255,160,122,100), 4).MakeSymbolReference() : SetSymbolColor(pDefaultSymRef, ColorFactory.Instance.CreateRGBColor(255, 160, 122, 100)), Label = "<20", UpperBound = 20},
            new CIMClassBreak {Symbol = pDefaultSymRef == null ? SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.GreenRGB, 4).MakeSymbolReference() : SetSymbolColor(pDefaultSymRef, ColorFactory.Instance.GreenRGB), Label = ">20", UpperBound = 999999},
         };
      }

      /// <summary>
      /// get the custom out of box ArcGIS color ramp
      /// </summary>
      /// <returns></returns>
      public static CIMColorRamp GetColorRamp()
      {
         //add the style
         StyleProjectItem pStyle = Project.Current.GetItems<StyleProjectItem>().FirstOrDefault(s => s.Name == "ArcGIS Colors");
         // Returns null when the project has no "ArcGIS Colors" style or no "Cyan to Purple" ramp.
         // Callers pass that null straight into their renderer definitions.
         if (pStyle == null) return null;

         //get the example style from the ramp
         var listColorRamp = StyleHelper.SearchColorRamps(pStyle, "Cyan to Purple");
         // The search can match more than one ramp; only the first match is used.
         if ((listColorRamp == null) || (listColorRamp.Count == 0)) return null;
         return listColorRamp[0].ColorRamp;

      }

      /// <summary>
      /// Names are compared in upper case, so a request for "pressure" matches a layer field
      /// "PRESSURE" and returns "PRESSURE", the spelling renderers must use.
      /// </summary>
      internal static string GetColorField(FeatureLayer featureLayer, string sField)
      {
         var pFldDesc = featureLayer.GetFieldDescriptions().FirstOrDefault(f => f.Name.ToUpper() == sField.ToUpper());
         // An empty string means the layer has no such field under any casing.
         if (pFldDesc == null) return "";
         return pFldDesc.Name;
      }


      /// <summary>Overlay for links with a flap gate: a thick dark red line.</summary>
      public static CIMSymbolReference GetFlapGateSymbol()
      {
         return SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(139, 0, 0), 4, SimpleLineStyle.Solid).MakeSymbolReference();
      }

      /// <summary>Overlay for pipes that are not open (check valves): a thick red dashed line.</summary>
      public static CIMSymbolReference GetCheckValveSymbol()
      {
         return SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.RedRGB, 4, SimpleLineStyle.Dash).MakeSymbolReference();
      }

      /// <summary>Overlay for pipes with an in-line meter: a thick purple line.</summary>
      public static CIMSymbolReference GetInlineMeterSymbol()
      {
         return SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(128, 0, 128), 4, SimpleLineStyle.Solid).MakeSymbolReference();
      }

      /// <summary>Overlay for empty tanks: a large red square.</summary>
      public static CIMSymbolReference GetEmptyTankSymbol()
      {
         return SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.RedRGB, 14, SimpleMarkerStyle.Square).MakeSymbolReference();
      }

      /// <summary>Overlay for surge devices: a large orange marker, its shape telling the device type.</summary>
      public static CIMSymbolReference GetSurgeDeviceSymbol(CyneTra.Core.Water.Surge.SurgeTankType nType)
      {
         // The enum value chooses one of eight shapes by remainder. For example, 9 gives 9 % 8 =
         // 1, a circle, and both 0 and 8 give a square. Math.Abs keeps negative values inside the
         // array.
         SimpleMarkerStyle[] pStyles = { SimpleMarkerStyle.Square, SimpleMarkerStyle.Circle, SimpleMarkerStyle.Triangle, SimpleMarkerStyle.Diamond, SimpleMarkerStyle.Hexagon, SimpleMarkerStyle.Pentagon, SimpleMarkerStyle.Octagon, SimpleMarkerStyle.Star };
         int nIndex = Math.Abs((int)nType) % pStyles.Length;
         return SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(255, 140, 0), 14, pStyles[nIndex]).MakeSymbolReference();
      }

      /// <summary>
      /// Builds a line symbol made only of arrow glyphs in (135, 206, 250), size nSize, repeated
      /// along the line.
      /// </summary>
      public static CIMLineSymbol GetFlowDirectionSymbol(bool bForward = true, int nSize = 6)
      {
         var color = ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100);
         var chrMarker = SymbolFactory.Instance.ConstructMarker(37, "ESRI Arrowhead", "Regular", nSize, ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100))
             as ArcGIS.Core.CIM.CIMCharacterMarker;
         var pCharSym = chrMarker.Symbol;
         // The glyph's outline layer is replaced with a width-2 stroke in the same colour as its
         // fill.
         pCharSym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(color, 2, SimpleLineStyle.Solid);

         var lineSym = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.BlueRGB, 2, SimpleLineStyle.Solid);
         CIMMarkerPlacementAlongLineSameSize mPlacement = new CIMMarkerPlacementAlongLineSameSize
         {
            AngleToLine = true,
            PlacementTemplate = new[] { 300D }
         };
         // Markers repeat every 300 units along the line, turned to the line direction.
         chrMarker.MarkerPlacement = mPlacement;
         // With AngleToLine on, rotation 0 points the arrows along the line, and 180 turns each of
         // them around.
         if (bForward) chrMarker.Rotation = 0;
         else chrMarker.Rotation = 180;
         // Layer 0 of the constructed line becomes the arrow marker. The blue stroke created by
         // ConstructLineSymbol is overwritten, not drawn under it.
         lineSym.SymbolLayers[0] = chrMarker;

         return lineSym;
      }
      /// <summary>
      /// Built the same way as GetFlowDirectionSymbol, but with a glyph of another character code
      /// in (255, 165, 0), size 12 by default, and no reverse option.
      /// </summary>
      public static CIMLineSymbol GetForceMainSymbol(int nSize = 12)
      {
         var color = ColorFactory.Instance.CreateRGBColor(255, 165, 0, 100);
         var chrMarker = SymbolFactory.Instance.ConstructMarker(72, "ESRI Arrowhead", "Regular", nSize, ColorFactory.Instance.CreateRGBColor(255, 165, 0, 100))
             as ArcGIS.Core.CIM.CIMCharacterMarker;
         var pCharSym = chrMarker.Symbol;
         pCharSym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(color, 2, SimpleLineStyle.Solid);

         var lineSym = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.BlueRGB, 2, SimpleLineStyle.Solid);
         CIMMarkerPlacementAlongLineSameSize mPlacement = new()
         {
            AngleToLine = true,
            PlacementTemplate = new[] { 300D }
         };
         chrMarker.MarkerPlacement = mPlacement;
         chrMarker.Rotation = 0;
         // Layer 0 becomes the glyph, so the stroke from ConstructLineSymbol is not part of the
         // drawn symbol.
         lineSym.SymbolLayers[0] = chrMarker;

         return lineSym;
      }

      /// <summary>
      /// nType chooses one of three glyph fonts. Each uses (135, 206, 250) and the same placement
      /// and rotation rules as GetFlowDirectionSymbol, and nType 0 gives the same glyph as that
      /// method.
      /// </summary>
      public static CIMLineSymbol GetCustomLineSymbol(int nType, bool bForward = true, int nSize = 6)
      {
         var color = ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100);
         ArcGIS.Core.CIM.CIMCharacterMarker chrMarker = null;
         // nType must be 0, 1 or 2. Any other value leaves chrMarker null, and the next line
         // throws.
         if (nType == 0) chrMarker = SymbolFactory.Instance.ConstructMarker(37, "ESRI Arrowhead", "Regular", nSize, ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100)) as ArcGIS.Core.CIM.CIMCharacterMarker;
         else if(nType == 1) chrMarker = SymbolFactory.Instance.ConstructMarker(218, "ESRI Fire Incident NFPA", "Regular", nSize, ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100)) as ArcGIS.Core.CIM.CIMCharacterMarker;
         else if(nType == 2)  chrMarker = SymbolFactory.Instance.ConstructMarker(76, "ESRI AMFM Electric", "Regular", nSize, ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100)) as ArcGIS.Core.CIM.CIMCharacterMarker;

         var pCharSym = chrMarker.Symbol;
         pCharSym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(color, 2, SimpleLineStyle.Solid);

         var lineSym = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.BlueRGB, 2, SimpleLineStyle.Solid);
         CIMMarkerPlacementAlongLineSameSize mPlacement = new CIMMarkerPlacementAlongLineSameSize
         {
            AngleToLine = true,
            PlacementTemplate = new[] { 300D }
         };
         chrMarker.MarkerPlacement = mPlacement;
         if (bForward) chrMarker.Rotation = 0;
         else chrMarker.Rotation = 180;
         lineSym.SymbolLayers[0] = chrMarker;

         return lineSym;
      }


      public static CIMLineSymbol GetPumpSymbol(CIMColor pSymColor, bool bForward = true, int nSize = 6)
      {

         // The glyph fill colour is fixed here. Only its outline and the caller's later SetColor
         // carry pSymColor.
         var chrMarker = SymbolFactory.Instance.ConstructMarker(47, "ESRI AMFM Water", "Regular", nSize, ColorFactory.Instance.CreateRGBColor(255, 160, 122, 100))
             as ArcGIS.Core.CIM.CIMCharacterMarker;
         var pCharSym = chrMarker.Symbol;
         // The glyph outline is width 1 here, thinner than the width-2 outlines used by the point
         // glyphs.
         pCharSym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 1, SimpleLineStyle.Solid);

         var lineSym = SymbolFactory.Instance.ConstructLineSymbol(pSymColor, 1, SimpleLineStyle.Solid);
         CIMMarkerPlacementAlongLineSameSize mPlacement = new CIMMarkerPlacementAlongLineSameSize
         {
            AngleToLine = true,
            PlacementTemplate = new[] { 300D }
         };
         // The glyph repeats every 300 units and turns with the line.
         chrMarker.MarkerPlacement = mPlacement;
         // Unlike the other arrow symbols, forward here means a 180° rotation.
         if (bForward) chrMarker.Rotation = 180;
         else chrMarker.Rotation = 0;

         // The returned symbol is the marker plus a width-1 stroke with no colour of its own.
         // Callers colour it afterwards with SetColor.
         return new CIMLineSymbol
         {
            SymbolLayers = new CIMSymbolLayer[]
            {
               chrMarker,
               new CIMSolidStroke { Width = 1 }
            }
         };
      }

      /// <summary>
      /// Both the arrow glyph and its outline take pSymColor, or (135, 206, 250) when it is null.
      /// Unlike the pump and valve symbols, the glyph already carries the asset colour before the
      /// caller's SetColor.
      /// </summary>
      public static CIMLineSymbol GetPipeDirectionSymbol(bool bForward = true, int nSize = 6, CIMColor pSymColor = null)
      {
         if (pSymColor == null) pSymColor = ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100);
         var chrMarker = SymbolFactory.Instance.ConstructMarker(37, "ESRI Arrowhead", "Regular", nSize, pSymColor) as ArcGIS.Core.CIM.CIMCharacterMarker;
         var pCharSym = chrMarker.Symbol;
         pCharSym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 1, SimpleLineStyle.Solid);

         var lineSym = SymbolFactory.Instance.ConstructLineSymbol(pSymColor, 1, SimpleLineStyle.Solid);
         // Arrows are spaced every 1000 units, more sparsely than the 300 used by the other line
         // symbols.
         CIMMarkerPlacementAlongLineSameSize mPlacement = new CIMMarkerPlacementAlongLineSameSize
         {
            AngleToLine = true,
            PlacementTemplate = new[] { 1000D }
         };
         chrMarker.MarkerPlacement = mPlacement;
         // bForward false turns every arrow 180°, so the arrows point the other way along the
         // line.
         if (bForward) chrMarker.Rotation = 0;
         else chrMarker.Rotation = 180;

         // The stroke is width 2 and has no colour of its own; the conduit caller colours it
         // afterwards.
         return new CIMLineSymbol
         {
            SymbolLayers = new CIMSymbolLayer[]
            {
               chrMarker,
               new CIMSolidStroke { Width = 2 }
            }
         };
      }

      public static CIMLineSymbol GetValveSymbol(CIMColor pSymColor, bool bForward = true, int nSize = 6)
      {
         // As with the pump symbol, the glyph fill colour is fixed. pSymColor reaches the outline,
         // and callers recolour the whole symbol afterwards.
         var chrMarker = SymbolFactory.Instance.ConstructMarker(118, "ESRI AMFM Electric", "Regular", nSize, ColorFactory.Instance.CreateRGBColor(135, 206, 250, 100))
             as ArcGIS.Core.CIM.CIMCharacterMarker;
         var pCharSym = chrMarker.Symbol;
         pCharSym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 1, SimpleLineStyle.Solid);

         var lineSym = SymbolFactory.Instance.ConstructLineSymbol(pSymColor, 1, SimpleLineStyle.Solid);
         CIMMarkerPlacementAlongLineSameSize mPlacement = new CIMMarkerPlacementAlongLineSameSize
         {
            AngleToLine = true,
            PlacementTemplate = new[] { 300D }
         };
         // Valve glyphs repeat every 300 units. The water Valve case passes bForward false, which
         // gives the 180° rotation.
         chrMarker.MarkerPlacement = mPlacement;
         if (bForward) chrMarker.Rotation = 0;
         else chrMarker.Rotation = 180;

         // The result has the glyph layer first and a width-1 stroke second; the stroke has no
         // colour of its own.
         return new CIMLineSymbol
         {
            SymbolLayers = new CIMSymbolLayer[]
            {
               chrMarker,
               new CIMSolidStroke { Width = 1 }
            }
         };
      }
      /// <summary>
      /// Wraps the default symbol of an asset type in a simple renderer definition for
      /// CreateRenderer. With bIsWater false and an arrow size, it serves sewer layers too.
      /// </summary>
      public static SimpleRendererDefinition GetWaterDefaultRendererDef(bool bIsWater, int nAssetType, bool bForcePoint = false, int nConduitArrowSize = 0)
      {
         var pSymbol = GetDefaultSymbolRef(bIsWater, nAssetType, null, bForcePoint, nConduitArrowSize, false);
         // Null is passed through so that ResetMapAsync can leave a layer with no default symbol
         // untouched.
         if (pSymbol == null) return null;

         var simpleRender = new SimpleRendererDefinition
         {
            SymbolTemplate = pSymbol
         };

         return simpleRender;
      }
      /// <summary>
      /// Builds a unique-value renderer on the Active field. Active features draw in the type's
      /// default symbol, and inactive ones in (169, 169, 169) unless they are hidden.
      /// </summary>
      public static CIMUniqueValueRenderer GetWaterDefaultUVRenderer(bool bIsWater, int nAssetType, bool bForcePoint = false, int nConduitArrowSize = 0, bool bHideInactive = false)
      {
         var pSymbol = GetDefaultSymbolRef(bIsWater, nAssetType, null, bForcePoint, nConduitArrowSize, false);
         if (pSymbol == null) return null;


         // This definition is not used by the returned renderer.
         var simpleRender = new SimpleRendererDefinition
         {
            SymbolTemplate = pSymbol
         };

         // In this renderer, "1" means active and "-1" means inactive. ColorCodeBooleanField uses
         // a different pair: -1 for Yes and 0 for No.
         var setActiveValues = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { "1" } } };
         CIMUniqueValueClass classSetActive = new CIMUniqueValueClass
         {
            Editable = true,
            Label = "Active",
            Patch = PatchShape.Default,
            Symbol = pSymbol,
            Visible = true,
            Values = setActiveValues.ToArray()
         };

         var setInActiveValues = new List<CIMUniqueValue> { new CIMUniqueValue { FieldValues = new[] { "-1" } } };
         // The inactive symbol comes from a second GetDefaultSymbolRef call with a grey colour, so
         // it keeps the active symbol's shape, whether point, along-line glyph or arrows.
         CIMUniqueValueClass classSetInActive = new CIMUniqueValueClass
         {
            Editable = true,
            Label = "Inactive",
            Patch = PatchShape.Default,
            Symbol = GetDefaultSymbolRef(bIsWater, nAssetType, ColorFactory.Instance.CreateRGBColor(169, 169, 169, 100), bForcePoint, nConduitArrowSize),
            Visible = true,
            Values = setInActiveValues.ToArray()
         };

         //finalize
         List<CIMUniqueValueClass> listUniqueValueClasses = null;
         // When inactive features are hidden, only the Active class is kept and the default symbol
         // is switched off. Any value other than "1" then draws nothing.
         if(bHideInactive)
         {
            listUniqueValueClasses = new List<CIMUniqueValueClass> { classSetActive };
         }
         else
         {
            listUniqueValueClasses = new List<CIMUniqueValueClass> { classSetActive, classSetInActive };
         }

         CIMUniqueValueGroup uvg = new CIMUniqueValueGroup
         {
            Classes = listUniqueValueClasses.ToArray()
         };
         List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup> { uvg };


         // With bHideInactive false, a value such as 0 falls to the default symbol and looks the
         // same as an active feature. The default symbol is built without the arrow size or
         // bForcePoint.
         CIMUniqueValueRenderer uvr = new CIMUniqueValueRenderer
         {
            UseDefaultSymbol = !bHideInactive,
            DefaultLabel = "all other values",
            DefaultSymbol = GetDefaultSymbolRef(bIsWater, nAssetType),
            Groups = listUniqueValueGroups.ToArray(),
            Fields = new[] { "Active" }
         };

         return uvr;
      }

      /// <summary>
      /// Colours one class per distinct value of sColorField using the shared ramp. sColorField is
      /// used exactly as passed, both for the values and in the label expression.
      /// </summary>
      public static Task UniqueValueRendererAsync(FeatureLayer featureLayer, string sColorField, CIMSymbolReference pSymTemplateRef = null, bool bLabel = false)
      {
         // A null layer returns an already completed task, so awaiting callers need no separate
         // check.
         if (featureLayer == null)
         {
            // A null layer completes at once without touching the map.
            return Task.FromResult(0);
         }

         return QueuedTask.Run(() =>
         {
            var uniqueDefinition = new UniqueValueRendererDefinition
            {
               ValueFields = new List<string> { sColorField },
               ColorRamp = GetColorRamp()
            };

            if (pSymTemplateRef != null)
            {
               uniqueDefinition.SymbolTemplate = pSymTemplateRef;
            }

            // Without a colour ramp, this definition gets a null ramp. A template, when given,
            // sets the shape of every class.
            var pClassBreak = featureLayer.CreateRenderer(uniqueDefinition);
            featureLayer.SetRenderer(pClassBreak);
            if (!bLabel)
            {
               featureLayer.SetLabelVisibility(false);
            }
            else
            {
               featureLayer.SetLabelVisibility(true);
               CIMFeatureLayer lyrDefn = featureLayer.GetDefinition() as CIMFeatureLayer;
               // These early returns leave labels switched on with whatever expression they
               // already had.
               if (lyrDefn == null) return;
               var listLabelClasses = lyrDefn.LabelClasses.ToList();
               var theLabelClass = listLabelClasses.FirstOrDefault();
               if (theLabelClass == null) return;
               theLabelClass.Expression = "return $feature." + sColorField + ";";
               featureLayer.SetDefinition(lyrDefn);
            }
         });
      }

      /// <summary>
      /// Five natural-break classes on the shared ramp. Labels are left as they are.
      /// </summary>
      public static Task ClassBreakRendererAsync(FeatureLayer featureLayer, string sColorField, CIMSymbolReference pSymTemplate = null)
      {
         // As in UniqueValueRendererAsync, a null layer returns a completed task without touching
         // the map.
         if (featureLayer == null)
         {
            return Task.FromResult(0);
         }

         return QueuedTask.Run(() =>
         {
            var renderDef = new GraduatedColorsRendererDefinition
            {
               ClassificationField = sColorField,
               ClassificationMethod = ClassificationMethod.NaturalBreaks,
               BreakCount = 5,
               ColorRamp = GetColorRamp()
            };

            if (pSymTemplate != null) renderDef.SymbolTemplate = pSymTemplate;
            var pClassBreak = (CIMClassBreaksRenderer)featureLayer.CreateRenderer(renderDef);

            featureLayer?.SetRenderer(pClassBreak);
         });
      }


      /// <summary>
      /// Zooms the active view to an asset layer looked up by index.
      /// </summary>
      public static void ZoomToLayer(int nAssetType)
      {
         if (MapView.Active == null) return;
         // If there is no layer for the index, the view does not move.
         var pLayer = AssetModule.GetAssetLayer(nAssetType);
         if (pLayer == null) return;
         // The zoom is started and not awaited.
         MapView.Active.ZoomToAsync(pLayer);
      }
      /// <summary>
      /// Writes the active map view to a PNG file at Path. The task's result tells whether the path
      /// passed validation and the export was run.
      /// </summary>
      public static Task<bool> ExportActiveMapToPNGAsync(string Path, bool bLandscape = false, double rHeight = 0, double rWidth = 0)
      {
         return QueuedTask.Run(() =>
         {
            // create the output format
            var mapView = MapView.Active;
            // The resolution is 100 dpi, and the height and width below are in pixels.
            var pngFormat = new PNGFormat
            {
               Resolution = 100, //assumes pixels
            };

            // An explicit size is used only when both height and width are positive. Otherwise a
            // fixed landscape or portrait size applies.
            if (rHeight > 0 && rWidth > 0)
            {
               pngFormat.Height = rHeight;
               pngFormat.Width = rWidth;
            }
            else
            {
               // For example, bLandscape true with no size gives 800 by 650, and false gives 850
               // by 500. A partial size such as height 600 with width 0 also falls back to these.
               if (bLandscape)
               {
                  pngFormat.Height = 650;  //assumes pixels
                  pngFormat.Width = 800;  //assumes pixels
               }
               else
               {
                  pngFormat.Height = 500;  //assumes pixels
                  pngFormat.Width = 850;  //assumes pixels
               }
            }


            pngFormat.OutputFileName = Path;

            //can the export format be written to the output path?
            if (pngFormat.ValidateOutputFilePath())
            {
               // true is returned only after Export has returned on the worker thread.
               mapView.Export(pngFormat);
               return true;
            }

            // false means the output path failed validation and nothing was written.
            return false;
         });
      }

      /// <summary>
      /// Replaces the symbol of a single-symbol layer. A null layer or a null symbol returns false
      /// before any work is queued.
      /// </summary>
      public static async Task<bool> SetFeatureLayerSymbolAsync(FeatureLayer ftrLayer, CIMSymbol symbolToApply)
      {
         if (ftrLayer == null || symbolToApply == null) return false;
         return await QueuedTask.Run(() =>
         {
            // Works only on single-symbol renderers. For any other renderer, false is returned and
            // nothing changes.
            if (!(ftrLayer.GetRenderer() is CIMSimpleRenderer renderer)) return false;

            // The symbol follows the layer's real-world-size setting before it is applied.
            symbolToApply.SetRealWorldUnits(ftrLayer.UsesRealWorldSymbolSizes);
            renderer.Symbol = symbolToApply.MakeSymbolReference();
            // The renderer read from the layer is set back with the new symbol; its other settings
            // are unchanged.
            ftrLayer.SetRenderer(renderer);

            return true;
         });
      }
   }
}
