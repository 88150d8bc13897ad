/*
 * Drives the map display of zone sequence data: it finds or loads three feature layers (pipe,
 * hydrant, valve) from a file geodatabase named after the project key. It gives them unique-value
 * renderers and Arcade label expressions keyed on the Seq and Status fields, and filters them by
 * zone and sequence order. The Create...Geodatabase methods define the schema those layers read,
 * so field names used in queries, renderers and labels (Zone, Seq, Status, PipeID, AssetID,
 * Velocity, Flow, AssetType) must stay in step with the field lists. Layer and renderer changes
 * run inside QueuedTask.Run, where the SDK requires them. ZoomSequence builds a bounding box from
 * a sequence's pipes, hydrants and valves and zooms the map to it.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Stateless static helper; every setting it needs is read on each call from the asset and
    /// project services, so callers need no setup order beyond having a registry loaded and an
    /// active map view.
    /// </summary>
    public class UDFMapping
    {
        #region Hydrant/Valve Zone Properties
        /// <summary>
        /// Returns the layer used to display UDF hydrants
        /// </summary>
        public static FeatureLayer GetUDFHydrantLayer()
        {
            // The hydrant layer name comes from the registry info, not a fixed name, so this finds
            // the network's hydrant layer rather than the sequence layer "UDFHydrant"; it returns
            // null when there is no registry, the name is empty or no map is active.
            AssetRegInfo? pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return null;

            string sLayer="";
            sLayer = pRegInfo.GetUDFHydrantLayer();
            if (string.IsNullOrEmpty(sLayer))
                return null;

            if (MapView.Active == null || MapView.Active.Map == null)
                return null;

            // FindLayers matches by layer name; OfType drops non-feature layers with that name,
            // and when several feature layers share it only the first is returned.
            return MapView.Active.Map.FindLayers(sLayer).OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().FirstOrDefault();
        }

        /// <summary>
        /// Same lookup as GetUDFHydrantLayer but for the registry's valve layer name; ZoomSequence
        /// also uses it to find valve geometry by asset ID.
        /// </summary>
        public static FeatureLayer GetUDFValveLayer()
        {
            AssetRegInfo? pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return null;

            string sLayer = "";
            sLayer = pRegInfo.GetUDFValveLayer();
            if (string.IsNullOrEmpty(sLayer))
                return null;

            if (MapView.Active == null || MapView.Active.Map == null)
                return null;

            return MapView.Active.Map.FindLayers(sLayer).OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().FirstOrDefault();
        }
        #endregion
        #region Default Rendering
        /// <summary>
        /// Picks both the fill color and the marker glyph in GetDefaultValveSymbolRef; Default is
        /// used for the plain valve renderer and as the unused fallback of the sequence valve
        /// renderer.
        /// </summary>
        public enum ValveSymType
        {
            Default,
            Open,
            Closed
        }
        /// <summary>
        /// Builds a font-glyph point symbol for a valve. An explicit pColor wins; otherwise the
        /// color follows nType, so callers can recolor without changing the glyph. nSize defaults
        /// to 8, while the sequence valve renderer passes 16 to make valves stand out.
        /// </summary>
        private static CIMSymbolReference? GetDefaultValveSymbolRef(ValveSymType nType, int nSize=8, CIMColor? pColor = null)
        {
            CIMSymbolReference? pSymRef = null;

            CIMColor pSymColor = null;
            if(pColor!=null)
                pSymColor = pColor;

            if (pSymColor == null)
            {
                if (nType == ValveSymType.Open)
                    pSymColor = ColorFactory.Instance.CreateRGBColor(50, 205, 50, 100);
                else if (nType == ValveSymType.Closed)
                    pSymColor = ColorFactory.Instance.CreateRGBColor(250, 128, 114, 100);
                else
                    pSymColor = ColorFactory.Instance.CreateRGBColor(0, 0, 0, 100);
            }

            // Open and Closed switch to other glyphs of the same marker font; any other value
            // keeps the default glyph.
            int nCodePt = 63;   // Circle
            if (nType == ValveSymType.Open)
                nCodePt = 40;
            else if (nType == ValveSymType.Closed)
                nCodePt = 66;

            // The marker is built from a named font, style, point size and color; the cast gives
            // access to the glyph's inner polygon symbol edited below.
            CIMCharacterMarker pMarker = SymbolFactory.Instance.ConstructMarker(nCodePt, "ESRI Default Marker", "Regular",
                nSize, pSymColor) as CIMCharacterMarker;

            CIMPolygonSymbol pPolySym = pMarker.Symbol;
            // Replaces the first symbol layer of the glyph's polygon symbol with a 0.5-wide stroke
            // in the same color, so that layer draws the glyph's outline in the chosen color.
            pPolySym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 0.5);

            // Wrapping the marker in a point symbol and a reference gives the form that renderer
            // definitions and unique value classes accept.
            pSymRef = SymbolFactory.Instance.ConstructPointSymbol(pMarker).MakeSymbolReference();

            return pSymRef;
        }
        /// <summary>
        /// Single-symbol renderer definition for valves; returns null only if the symbol helper
        /// does, so callers can keep the layer's current renderer in that case.
        /// </summary>
        public static SimpleRendererDefinition? GetDefaultValveRendererDef()
        {
            CIMSymbolReference? pSymRef = GetDefaultValveSymbolRef(ValveSymType.Default);
            if (pSymRef == null)
                return null;

            return new SimpleRendererDefinition { SymbolTemplate = pSymRef };
        }

        public static SimpleRendererDefinition? GetDefaultHydrantRendererDef()
        {
            CIMSymbolReference? pSymRef = GetDefaultHydrantSymbolRef();
            if (pSymRef == null)
                return null;

            return new SimpleRendererDefinition { SymbolTemplate = pSymRef };
        }

        /// <summary>
        /// Hydrant symbol: a fixed glyph from a second marker font at size 13, in pColor or a fixed
        /// default color, outlined the same way as the valve symbol.
        /// </summary>
        public static CIMSymbolReference? GetDefaultHydrantSymbolRef(CIMColor? pColor = null)
        {
            CIMSymbolReference? pSymRef = null;
            // Hydrant ESRI ArcPad marker

            CIMColor pSymColor = null;
            if (pColor != null)
                pSymColor = pColor;

            if (pSymColor == null)
                pSymColor = ColorFactory.Instance.CreateRGBColor(169, 169, 169, 100);

            CIMCharacterMarker pMarker = SymbolFactory.Instance.ConstructMarker(52, "ESRI ArcPad", "Regular",
                13, pSymColor) as CIMCharacterMarker;

            CIMPolygonSymbol pPolySym = pMarker.Symbol;
            pPolySym.SymbolLayers[0] = SymbolFactory.Instance.ConstructStroke(pSymColor, 0.5);

            pSymRef = SymbolFactory.Instance.ConstructPointSymbol(pMarker).MakeSymbolReference();

            return pSymRef;
        }

        /// <summary>
        /// Line symbol for pipes: the SDK's default line symbol recolored to pColor (or a fixed
        /// default color) and widened to 2.
        /// </summary>
        private static CIMSymbolReference? GetUDFPipeSymbolRef(CIMColor? pColor = null)
        {
            CIMSymbolReference? pSymRef = null;

            CIMColor pSymColor = null;
            if (pColor != null)
                pSymColor = pColor;

            if (pSymColor == null)
                pSymColor = ColorFactory.Instance.CreateRGBColor(255, 127, 80, 100);

            CIMLineSymbol pLineSym = SymbolFactory.Instance.DefaultLineSymbol;
            pLineSym.SetColor(pSymColor);
            pLineSym.SetSize(2);

            pSymRef = pLineSym.MakeSymbolReference();

            return pSymRef;
        }

        /// <summary>
        /// Sets the label def for the specified layer
        /// </summary>
        private static void SetUDFLabelDef(FeatureLayer featureLayer, string sFld,string sUnit,int nSeq)
        {
            // Rewrites only the first label class of the layer; a layer without label classes is
            // left alone, and any exception is caught and ignored so a labeling problem never
            // stops the map update in ApplyUDFSequenceMap.
            try
            {
                CIMFeatureLayer? pFeatLayerDef = featureLayer.GetDefinition() as CIMFeatureLayer;
                if (pFeatLayerDef == null)
                    return;

                List<CIMLabelClass> pLabelClasses = pFeatLayerDef.LabelClasses.ToList();
                CIMLabelClass? pLabelClass = pLabelClasses.FirstOrDefault();
                if (pLabelClass == null)
                    return;

                if (string.IsNullOrEmpty(sUnit))
                {
                    // Arcade expression that labels only features of the current sequence;
                    // features with another Seq return nothing and show no label.
                    pLabelClass.Expression = "if ($feature.Seq==" + nSeq.ToString() + ") return $feature." + sFld + ";";
                }
                else
                {
                    // With a unit the value is joined to it as text; for example sFld "Velocity",
                    // sUnit "m/s", nSeq 3 gives if ($feature.Seq==3) return $feature.Velocity+'
                    // m/s';
                    pLabelClass.Expression = "if ($feature.Seq==" + nSeq.ToString() + ") return $feature." + sFld + "+' " + sUnit + "';";
                }

                // The definition fetched above is a detached CIM object, so edits to it only take
                // effect once written back here.
                featureLayer.SetDefinition(pFeatLayerDef);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pipe renderer on the Seq field: rows whose Seq equals nOrder get the flushing color and
        /// every other row falls to the default symbol in the flushed color. Combined with the
        /// Seq&lt;=nOrder definition query, nOrder 3 shows sequence 3 in the flushing color and
        /// sequences 1 and 2 in the flushed color.
        /// </summary>
        private static CIMUniqueValueRenderer GetUDFPipeRender(int nOrder,int nFlushingColor, int nFlushedColor)
        {
            // The option colors are packed ARGB integers; Color.FromArgb reads them as alpha, red,
            // green, blue bytes before conversion to a CIM color.
            CIMSymbolReference? pSymRef = GetUDFPipeSymbolRef(ColorFactory.Instance.CreateColor(Color.FromArgb(nFlushingColor)));
            if (pSymRef == null)
                return null;

            List<CIMUniqueValue> _cIMUniqueValues = new List<CIMUniqueValue>();
            // Unique values are matched as strings, so the integer order is written in its plain
            // text form, for example 3 becomes "3".
            _cIMUniqueValues.Add(new CIMUniqueValue
            {
                FieldValues = new[] { nOrder.ToString() ?? "" }
            }); ;

            CIMUniqueValue[] __cIMUniqueValues = _cIMUniqueValues.ToArray();
            CIMUniqueValueClass[] uv = new[] {
        new CIMUniqueValueClass {
      Editable = true,
      Label = "Flushing",
      Patch = PatchShape.Default,
      Symbol = pSymRef,
      Visible = true,
      Values = __cIMUniqueValues
        } };
            List<CIMUniqueValueClass> cc = null;
            cc = new List<CIMUniqueValueClass>() { uv[0] };

            CIMUniqueValueGroup[] uv2 = new[] {
        new CIMUniqueValueGroup {
      Classes = cc.ToArray()
        } };
            List<CIMUniqueValueGroup> lv2 = new List<CIMUniqueValueGroup>() { uv2[0] };

            // UseDefaultSymbol must stay true here, since the flushed color is carried only by the
            // default symbol; without it earlier sequences would not draw.
            CIMUniqueValueRenderer u3 = new CIMUniqueValueRenderer
            {
                UseDefaultSymbol = true,
                DefaultLabel = "all other values",
                DefaultSymbol = GetUDFPipeSymbolRef(ColorFactory.Instance.CreateColor(Color.FromArgb(nFlushedColor))),
                Groups = lv2.ToArray(),
                Fields = new[] { "Seq" }
            };

            return u3;
        }

        /// <summary>
        /// Renderer on the AssetType field: value "1" draws as a hydrant and "2" as a default
        /// valve, and every other value uses the junction symbol from MappingTool. It returns null
        /// when that default symbol cannot be built.
        /// </summary>
        public static CIMUniqueValueRenderer? GetUDFAssetTypeRender()
        {
            CIMSymbolReference? pClosedValveSymRef = MappingTool.GetDefaultSymbolRef(true, (int)WaterAssetType.Junction);
            if (pClosedValveSymRef == null)
                return null;

            List<CIMUniqueValue> _cIMUniqueValues = new List<CIMUniqueValue>();
            _cIMUniqueValues.Add(new CIMUniqueValue
            {
                FieldValues = new[] { "1" }
            }); ;

            CIMUniqueValue[] __cIMUniqueValues = _cIMUniqueValues.ToArray();
            CIMUniqueValueClass[] uv = new[] {
        new CIMUniqueValueClass {
          Editable = true,
          Label = "Hydrant",
          Patch = PatchShape.Default,
          Symbol = GetDefaultHydrantSymbolRef(),
          Visible = true,
          Values = __cIMUniqueValues
        } };


            // A fresh list is built for the second class's values; the first class already holds
            // its own array made by ToArray.
            _cIMUniqueValues = new List<CIMUniqueValue>();
            _cIMUniqueValues.Add(new CIMUniqueValue
            {
                FieldValues = new[] { "2" }
            }); ;
            __cIMUniqueValues = _cIMUniqueValues.ToArray();

            CIMUniqueValueClass[] uv2 = new[] {
        new CIMUniqueValueClass {
      Editable = true,
      Label = "Valve",
      Patch = PatchShape.Default,
      Symbol = GetDefaultValveSymbolRef(ValveSymType.Default),
      Visible = true,
      Values = __cIMUniqueValues
        } };
            List<CIMUniqueValueClass> cc = null;
            // Class order in the group sets the legend order: the hydrant class is listed before
            // the valve class.
            cc = new List<CIMUniqueValueClass>() { uv[0], uv2[0] };

            CIMUniqueValueGroup[] uv3 = new[] {
        new CIMUniqueValueGroup {
      Classes = cc.ToArray()
        } };
            List<CIMUniqueValueGroup> lv2 = new List<CIMUniqueValueGroup>() { uv3[0] };

            CIMUniqueValueRenderer u3 = new CIMUniqueValueRenderer
            {
                UseDefaultSymbol = true,
                DefaultLabel = "all other values",
                DefaultSymbol = pClosedValveSymRef,
                Groups = lv2.ToArray(),
                Fields = new[] { "AssetType" }
            };

            return u3;
        }

        /// <summary>
        /// Returns a renderer used for draw the symbol of the hydrant reflecting the current sequence
        /// </summary>
        /// <param name="nOrder">Current sequence order</param>
        /// <param name="nFlushingColor">Flushing color</param>
        /// <param name="nFlushedColor">Flushed color</param>
        private static CIMUniqueValueRenderer GetSEQHydrantRender(int nOrder, int nFlushingColor, int nFlushedColor)
        {
            // Same layout as GetUDFPipeRender but with hydrant glyphs: hydrants of sequence nOrder
            // get the flushing color and other rows get the flushed color through the default
            // symbol.
            CIMSymbolReference? pSymRef = GetDefaultHydrantSymbolRef(ColorFactory.Instance.CreateColor(Color.FromArgb(nFlushingColor)));
            if (pSymRef == null)
                return null;

            List<CIMUniqueValue> _cIMUniqueValues = new List<CIMUniqueValue>();
            _cIMUniqueValues.Add(new CIMUniqueValue
            {
                FieldValues = new[] { nOrder.ToString() ?? "" }
            }); ;

            CIMUniqueValue[] __cIMUniqueValues = _cIMUniqueValues.ToArray();
            CIMUniqueValueClass[] uv = new[] {
        new CIMUniqueValueClass {
      Editable = true,
      Label = "Flushing",
      Patch = PatchShape.Default,
      Symbol = pSymRef,
      Visible = true,
      Values = __cIMUniqueValues
        } };
            List<CIMUniqueValueClass> cc = null;
            cc = new List<CIMUniqueValueClass>() { uv[0] };

            CIMUniqueValueGroup[] uv2 = new[] {
        new CIMUniqueValueGroup {
      Classes = cc.ToArray()
        } };
            List<CIMUniqueValueGroup> lv2 = new List<CIMUniqueValueGroup>() { uv2[0] };

            CIMUniqueValueRenderer u3 = new CIMUniqueValueRenderer
            {
                UseDefaultSymbol = true,
                DefaultLabel = "all other values",
                DefaultSymbol = GetDefaultHydrantSymbolRef(ColorFactory.Instance.CreateColor(Color.FromArgb(nFlushedColor))),
                Groups = lv2.ToArray(),
                Fields = new[] { "Seq" }
            };

            return u3;
        }
        /// <summary>
        /// Returns a renderer used for draw the symbol of the valve reflecting the current sequence
        /// </summary>
        private static CIMUniqueValueRenderer GetSEQValveRender(int nOrder)
        {
            // Valve renderer on the Status field: "1" draws the enlarged closed glyph and "0" the
            // enlarged open glyph.
            CIMSymbolReference? pSymRef = GetDefaultValveSymbolRef(ValveSymType.Closed, 16);
            if (pSymRef == null)
                return null;

            List<CIMUniqueValue> _cIMUniqueValues = new List<CIMUniqueValue>();
            _cIMUniqueValues.Add(new CIMUniqueValue
            {
                FieldValues = new[] { "1" }
            }); ;

            CIMUniqueValue[] __cIMUniqueValues = _cIMUniqueValues.ToArray();
            CIMUniqueValueClass[] uv = new[] {
        new CIMUniqueValueClass {
          Editable = true,
          Label = "Closed",
          Patch = PatchShape.Default,
          Symbol = pSymRef,
          Visible = true,
          Values = __cIMUniqueValues
        } };


            _cIMUniqueValues = new List<CIMUniqueValue>();
            _cIMUniqueValues.Add(new CIMUniqueValue
            {
                FieldValues = new[] { "0" }
            }); ;
            __cIMUniqueValues = _cIMUniqueValues.ToArray();

            CIMUniqueValueClass[] uv2 = new[] {
        new CIMUniqueValueClass {
      Editable = true,
      Label = "Open",
      Patch = PatchShape.Default,
      Symbol = GetDefaultValveSymbolRef(ValveSymType.Open,16),
      Visible = true,
      Values = __cIMUniqueValues
        } };
            List<CIMUniqueValueClass> cc = null;
            cc = new List<CIMUniqueValueClass>() { uv[0], uv2[0] };

            CIMUniqueValueGroup[] uv3 = new[] {
        new CIMUniqueValueGroup {
      Classes = cc.ToArray()
        } };
            List<CIMUniqueValueGroup> lv2 = new List<CIMUniqueValueGroup>() { uv3[0] };

            // With UseDefaultSymbol false, valves whose Status is neither 0 nor 1 are not drawn at
            // all, even though a default symbol is set.
            CIMUniqueValueRenderer u3 = new CIMUniqueValueRenderer
            {
                UseDefaultSymbol = false,
                DefaultLabel = "all other values",
                DefaultSymbol = GetDefaultValveSymbolRef(ValveSymType.Default),
                Groups = lv2.ToArray(),
                Fields = new[] { "Status" }
            };

            return u3;
        }

        #endregion
        #region Get Layers
        /// <summary>
        /// Returns the layer used to display the pipe containing the current zone's user-defined field variables
        /// </summary>
        /// <param name="bAutoLoad">If true, it will load the UDF pipe layer if not yet loaded</param>
        private static FeatureLayer GetUDFPipeLayer(bool bAutoLoad = true)
        {
            // The fixed name "UDFPipe" is both the map layer name and the feature class name made
            // by CreateUDFPipeGeodatabase. When the layer is missing and bAutoLoad is set, it is
            // loaded from the geodatabase beside the project key; for example, key C:\Work\Net
            // opens C:\Work\Net.gdb\UDFPipe.
            string sLayer = "UDFPipe";
            if (MapView.Active == null || MapView.Active.Map == null)
                return null;

            FeatureLayer pLayer = MapView.Active.Map.FindLayers(sLayer).OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().FirstOrDefault();
            // ResetUDFMap passes false so hiding layers never loads them into the map.
            if (bAutoLoad && pLayer == null)
            {
                if (MapView.Active == null)
                    return null;

                Map pActiveMap = MapView.Active.Map;

                string sGDBPath = Application.ProjectService.GetInstance().GetProjectKey();
                if (string.IsNullOrEmpty(sGDBPath))
                    return null;
                // The geodatabase folder is the project key with ".gdb" appended; if that folder
                // is missing the layer cannot be loaded and null is returned.
                sGDBPath += @".gdb";
                if (!System.IO.Directory.Exists(sGDBPath))
                    return null;

                Uri uri = new Uri(sGDBPath + "\\" + sLayer);
                // CreateLayer adds the new layer to the active map as well as returning it.
                pLayer = LayerFactory.Instance.CreateLayer(uri, pActiveMap) as FeatureLayer;
                // Renaming to the fixed name lets the next FindLayers call find this layer instead
                // of loading a second copy.
                pLayer.SetName(sLayer);
            }

            return pLayer;
        }
        /// <summary>
        /// Same find-or-load logic as GetUDFPipeLayer for the "UDFHydrant" feature class.
        /// </summary>
        private static FeatureLayer GetSEQHydrantLayer(bool bAutoLoad = true)
        {
            string sLayer = "UDFHydrant";
            if (MapView.Active == null || MapView.Active.Map == null)
                return null;

            FeatureLayer pLayer = MapView.Active.Map.FindLayers(sLayer).OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().FirstOrDefault();
            if (bAutoLoad && pLayer == null)
            {
                if (MapView.Active == null)
                    return null;

                Map pActiveMap = MapView.Active.Map;

                string sGDBPath = Application.ProjectService.GetInstance().GetProjectKey();
                if (string.IsNullOrEmpty(sGDBPath))
                    return null;
                sGDBPath += @".gdb";
                if (!System.IO.Directory.Exists(sGDBPath))
                    return null;

                Uri uri = new Uri(sGDBPath + "\\" + sLayer);
                pLayer = LayerFactory.Instance.CreateLayer(uri, pActiveMap) as FeatureLayer;
                pLayer.SetName(sLayer);
            }

            return pLayer;
        }
        /// <summary>
        /// Same find-or-load logic as GetUDFPipeLayer for the "UDFValve" feature class.
        /// </summary>
        private static FeatureLayer GetSEQValveLayer(bool bAutoLoad = true)
        {
            string sLayer = "UDFValve";
            if (MapView.Active == null || MapView.Active.Map == null)
                return null;

            FeatureLayer pLayer = MapView.Active.Map.FindLayers(sLayer).OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().FirstOrDefault();
            if (bAutoLoad && pLayer == null)
            {
                if (MapView.Active == null)
                    return null;

                Map pActiveMap = MapView.Active.Map;

                string sGDBPath = Application.ProjectService.GetInstance().GetProjectKey();
                if (string.IsNullOrEmpty(sGDBPath))
                    return null;
                sGDBPath += @".gdb";
                if (!System.IO.Directory.Exists(sGDBPath))
                    return null;

                Uri uri = new Uri(sGDBPath + "\\" + sLayer);
                pLayer = LayerFactory.Instance.CreateLayer(uri, pActiveMap) as FeatureLayer;
                pLayer.SetName(sLayer);
            }

            return pLayer;
        }
        #endregion
        #region Apply Symbol
        /// <summary>
        /// Applies the default valve symbols for the UDF valve layer
        /// </summary>
        public static async Task ApplyDefaultValveSymbol()
        {
            // Renderer and visibility calls must run on the SDK's worker thread, hence
            // QueuedTask.Run; the layer is the registry's valve layer, not the sequence layer.
            await QueuedTask.Run(async () =>
            {
                FeatureLayer lyr = GetUDFValveLayer();
                if (lyr == null)
                    return;

                SimpleRendererDefinition simpleRender = GetDefaultValveRendererDef();
                if (simpleRender != null)
                {
                    // CreateRenderer turns the generic definition into a CIM renderer suited to
                    // this layer's geometry type.
                    CIMRenderer render = lyr.CreateRenderer(simpleRender);
                    lyr.SetRenderer(render);
                }

                // The layer is made visible even when no renderer could be built, so it keeps its
                // previous symbology in that case.
                if(!lyr.IsVisible)
                    lyr.SetVisibility(true);

            });
        }

        /// <summary>
        /// Applies Hydrant renderer for UDF Hydrant
        /// </summary>
        public static async Task ApplyDefaultHydrantSymbol()
        {
            // Hydrant counterpart of ApplyDefaultValveSymbol, working on the registry's hydrant
            // layer.
            await QueuedTask.Run(async () =>
            {
                FeatureLayer lyr = GetUDFHydrantLayer();
                if (lyr == null)
                    return;

                SimpleRendererDefinition simpleRender = GetDefaultHydrantRendererDef();
                if (simpleRender != null)
                {
                    CIMRenderer render = lyr.CreateRenderer(simpleRender);
                    lyr.SetRenderer(render);
                }

                if(!lyr.IsVisible)
                    lyr.SetVisibility(true);
            });
        }

        #endregion
        #region Maps
        /// <summary>
        /// Creates the UDF maps associated with the current zone up to the currently specified sequence order
        /// </summary>
        public static async Task ApplyUDFSequenceMap(string sZone, string sSeq, int nOrder)
        {
            // Without registry info or UDF options nothing is changed; the options supply the two
            // sequence colors and the label choices used below.
            AssetRegInfo? pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            UDFOptions? pUDFOptions = pRegInfo.UDFOptions;
            if (pUDFOptions == null)
                return;

            await QueuedTask.Run(async () =>
            {
                // Single quotes in the zone name are doubled for the SQL literal, for example
                // North's becomes Zone='North''s' and Seq<=3; a null zone gives Zone=''.
                string sQuery = "Zone='" + sZone?.Replace("'", "''") + "' and Seq<=" + nOrder.ToString();

                // The pipe layer is loaded if needed, then gets the renderer, visibility,
                // definition query and labels in turn.
                FeatureLayer lyr = GetUDFPipeLayer(true);
                if (lyr != null)
                {
                    CIMUniqueValueRenderer? pRender = GetUDFPipeRender(nOrder, pUDFOptions.FlushingSeqColor, pUDFOptions.FlushedSeqColor);
                    if (pRender != null)
                    {
                        lyr.SetRenderer(pRender);
                    }

                    if (!lyr.IsVisible)
                        lyr.SetVisibility(true);

                    // The query shows only this zone's pipes up to the current order, so later
                    // sequences are hidden while earlier ones stay in the flushed color.
                    lyr.SetDefinitionQuery(sQuery);
                    // PipeID is the default label with no unit; Velocity uses ft/s or m/s from the
                    // model's unit system, and Flow uses the model's flow unit as text.
                    if (pRegInfo.UDFOptions.LabelPipe)
                    {
                        string sFld = "PipeID";
                        string sUnit = "";
                        if (pRegInfo.UDFOptions.LabelPipeFld == PipeLabelField.Velocity)
                        {
                            sUnit = ModelWrapper.IsUSUnit() ? "ft/s" : "m/s";
                            sFld = "Velocity";
                        }
                        else if (pRegInfo.UDFOptions.LabelPipeFld == PipeLabelField.Flow)
                        {
                            sUnit = ModelWrapper.GetFlowUnit().ToString();
                            sFld = "Flow";
                        }
                        // Labels are limited to the current sequence by the Seq test inside the
                        // expression.
                        SetUDFLabelDef(lyr, sFld, sUnit, nOrder);
                        lyr.SetLabelVisibility(true);
                    }
                    else
                    {
                        lyr.SetLabelVisibility(false);
                    }
                }

                // Hydrants use the same cumulative query and color scheme as pipes.
                FeatureLayer lyrHydrant = GetSEQHydrantLayer(true);
                if (lyrHydrant != null)
                {
                    CIMUniqueValueRenderer? pHydrantRender = GetSEQHydrantRender(nOrder,
                        pUDFOptions.FlushingSeqColor, pUDFOptions.FlushedSeqColor);
                    if (pHydrantRender != null)
                    {
                        lyrHydrant.SetRenderer(pHydrantRender);
                    }

                    if (!lyrHydrant.IsVisible)
                        lyrHydrant.SetVisibility(true);

                    lyrHydrant.SetDefinitionQuery(sQuery);
                    if (pRegInfo.UDFOptions.LabelHydrant)
                    {
                        // Hydrants are labeled by AssetID unless Flow is chosen, which adds the
                        // model's flow unit.
                        string sFld = "AssetID";
                        string sUnit = "";
                        if (pRegInfo.UDFOptions.LabelHydrantFld == HydrantLabelField.Flow)
                        {
                            sUnit = ModelWrapper.GetFlowUnit().ToString();
                            sFld = "Flow";
                        }
                        SetUDFLabelDef(lyrHydrant, sFld, sUnit, nOrder);
                        lyrHydrant.SetLabelVisibility(true);
                    }
                    else
                    {
                        lyrHydrant.SetLabelVisibility(false);
                    }
                }

                // Valves are colored by Status rather than by sequence, so the renderer depends
                // only on the Status field.
                FeatureLayer lyrValve = GetSEQValveLayer(true);
                if (lyrValve != null)
                {
                    CIMUniqueValueRenderer? pValveRender = GetSEQValveRender(nOrder);
                    if (pValveRender != null)
                    {
                        lyrValve.SetRenderer(pValveRender);
                    }

                    if (!lyrValve.IsVisible)
                        lyrValve.SetVisibility(true);

                    // Unlike pipes and hydrants, valves use equality, so only the current
                    // sequence's valves are shown; for example order 3 gives Zone='North' and
                    // Seq=3.
                    sQuery = "Zone='" + sZone?.Replace("'", "''") + "' and Seq=" + nOrder.ToString();
                    lyrValve.SetDefinitionQuery(sQuery);

                    if (pRegInfo.UDFOptions.LabelValveID)
                    {
                        string sFld = "AssetID";
                        string sUnit = "";
                        
                        // Valve labels always show AssetID without a unit.
                        SetUDFLabelDef(lyrValve, sFld, sUnit, nOrder);
                        lyrValve.SetLabelVisibility(true);
                    }
                    else
                    {
                        lyrValve.SetLabelVisibility(false);
                    }
                }
            });
        }

        /// <summary>
        /// Hides the three sequence layers without loading absent ones; their renderers and queries
        /// remain, so the next ApplyUDFSequenceMap simply updates and shows them again.
        /// </summary>
        public static async Task ResetUDFMap()
        {
            await QueuedTask.Run(async () =>
            {
                FeatureLayer lyr = GetUDFPipeLayer(false);
                if (lyr != null)
                {
                    lyr.SetVisibility(false);
                }

                FeatureLayer lyrHydrant = GetSEQHydrantLayer(false);
                if (lyrHydrant != null)
                {
                    lyrHydrant.SetVisibility(false);
                }

                FeatureLayer lyrValve = GetSEQValveLayer(false);
                if (lyrValve != null)
                {
                    lyrValve.SetVisibility(false);
                }
            });
        }
        #endregion
        #region UDF Geodatabase
        /// <summary>
        /// Zone, Seq and SeqName lead each UDF schema because the definition queries and label
        /// expressions filter on Zone and Seq. Renaming a field here means changing those strings
        /// too.
        /// </summary>
        private static List<FieldDescription> GetUDFPipeFields()
        {
            List<FieldDescription> lstFields = new List<FieldDescription>()
            { new FieldDescription("Zone", FieldType.String)};
            lstFields.Add(new FieldDescription("Seq", FieldType.Integer));
            lstFields.Add(new FieldDescription("SeqName", FieldType.String));

            lstFields.Add(new FieldDescription("PipeID", FieldType.String));
            lstFields.Add(new FieldDescription("Velocity", FieldType.Double));
            lstFields.Add(new FieldDescription("Flow", FieldType.Double));
            lstFields.Add(new FieldDescription("Custom1", FieldType.Double));
            lstFields.Add(new FieldDescription("Custom2", FieldType.Double));
            lstFields.Add(new FieldDescription("Custom3", FieldType.String));
            lstFields.Add(new FieldDescription("Custom4", FieldType.String));

            return lstFields;
        }
        /// <summary>
        /// Hydrant schema; AssetID and Flow are the fields ApplyUDFSequenceMap can label with.
        /// </summary>
        private static List<FieldDescription> GetUDFHydrantFields()
        {
            List<FieldDescription> lstFields = new List<FieldDescription>()
            { new FieldDescription("Zone", FieldType.String)};
            lstFields.Add(new FieldDescription("Seq", FieldType.Integer));
            lstFields.Add(new FieldDescription("SeqName", FieldType.String));

            lstFields.Add(new FieldDescription("AssetID", FieldType.String));
            lstFields.Add(new FieldDescription("StaticPressure", FieldType.Double));
            lstFields.Add(new FieldDescription("ResPressure", FieldType.Double));
            lstFields.Add(new FieldDescription("Flow", FieldType.Double));
            lstFields.Add(new FieldDescription("AvailableFlow", FieldType.Double));
            lstFields.Add(new FieldDescription("MinFlushVol", FieldType.Double));
            lstFields.Add(new FieldDescription("RequiredFlushVol", FieldType.Double));
            lstFields.Add(new FieldDescription("MinFlushTime", FieldType.Double));
            lstFields.Add(new FieldDescription("RequiredFlushTime", FieldType.Double));
            lstFields.Add(new FieldDescription("Custom1", FieldType.Double));
            lstFields.Add(new FieldDescription("Custom2", FieldType.Double));
            lstFields.Add(new FieldDescription("Custom3", FieldType.String));
            lstFields.Add(new FieldDescription("Custom4", FieldType.String));

            return lstFields;
        }
        /// <summary>
        /// Valve schema; Status is an integer whose values 0 and 1 are matched as "0" and "1" by
        /// GetSEQValveRender.
        /// </summary>
        private static List<FieldDescription> GetUDFValveFields()
        {
            List<FieldDescription> lstFields = new List<FieldDescription>()
            { new FieldDescription("Zone", FieldType.String)};
            lstFields.Add(new FieldDescription("Seq", FieldType.Integer));
            lstFields.Add(new FieldDescription("SeqName", FieldType.String));

            lstFields.Add(new FieldDescription("AssetID", FieldType.String));
            lstFields.Add(new FieldDescription("Status", FieldType.Integer));
            lstFields.Add(new FieldDescription("Custom1", FieldType.Double));
            lstFields.Add(new FieldDescription("Custom2", FieldType.Double));
            lstFields.Add(new FieldDescription("Custom3", FieldType.String));
            lstFields.Add(new FieldDescription("Custom4", FieldType.String));

            return lstFields;
        }

        /// <summary>
        /// Creates the UDF pipe geodatabase. The UDF data will be saved in this GDB file.
        /// </summary>
        public static bool CreateUDFPipeGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            // Opens the geodatabase when its folder exists, otherwise creates it, then adds the
            // polyline feature class "UDFPipe" in pSpatialRef. Exceptions are shown to the user
            // and reported as false.
            AssetRegInfo? pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;

            try
            {
                FileGeodatabaseConnectionPath connectionPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));

                Geodatabase geodatabase = null;
                bool bCreateNew = false;

                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(connectionPath);
                    // bCreateNew is set when the folder already existed; the empty Build below
                    // runs only for a geodatabase just created.
                    bCreateNew = true;

                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(connectionPath);
                    
                }
                if (geodatabase != null)
                {
                    SchemaBuilder? schemaBuilder = null;
                    bool bResult = false;

                    if (!bCreateNew)
                    {
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        bResult = schemaBuilder.Build();
                        if (!bResult)
                        {
                            IReadOnlyList<string> errors = schemaBuilder.ErrorMessages;
                            CyneTra.Application.ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors), MessageCategory.Exclamation);
                            return false;
                        }
                    }


                    SchemaBuilder schemaBuild = new SchemaBuilder(geodatabase);

                    FeatureClassDescription pipeDescription = new FeatureClassDescription("UDFPipe", GetUDFPipeFields(),
                        new ShapeDescription(GeometryType.Polyline, pSpatialRef));
                    // Create only queues the feature class; nothing is written until Build runs.
                    FeatureClassToken featureClassToken = schemaBuild.Create(pipeDescription);

                    // Build carries out the queued creation.
                    bResult = schemaBuild.Build();

                    if (!bResult)
                    {
                        return true;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception from opening, creating or building the geodatabase ends here and
                // is shown to the user.
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Exclamation);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the UDF Hydrant geodatabase. The UDF Hydrant data will be saved in this GDB file.
        /// </summary>
        public static bool CreateUDFHydrantGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            // Same flow as CreateUDFPipeGeodatabase, adding the point feature class "UDFHydrant"
            // with the hydrant field list.
            AssetRegInfo? pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;

            try
            {
                FileGeodatabaseConnectionPath connectionPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));

                Geodatabase geodatabase = null;
                bool bCreateNew = false;

                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(connectionPath);
                    bCreateNew = true;

                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(connectionPath);

                }
                if (geodatabase != null)
                {
                    SchemaBuilder? schemaBuilder = null;
                    bool bResult = false;

                    if (!bCreateNew)
                    {
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        bResult = schemaBuilder.Build();
                        if (!bResult)
                        {
                            IReadOnlyList<string> errors = schemaBuilder.ErrorMessages;
                            CyneTra.Application.ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors), MessageCategory.Exclamation);
                            return false;
                        }
                    }


                    SchemaBuilder schemaBuild = new SchemaBuilder(geodatabase);

                    FeatureClassDescription hydrantDescription = new FeatureClassDescription("UDFHydrant", GetUDFHydrantFields(),
                        new ShapeDescription(GeometryType.Point, pSpatialRef));
                    FeatureClassToken featureClassToken = schemaBuild.Create(hydrantDescription);

                    bResult = schemaBuild.Build();

                    if (!bResult)
                    {
                        return true;
                    }

                }
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Exclamation);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the UDF valve geodatabase. The UDF valve data will be saved in this GDB file.
        /// </summary>
        public static bool CreateUDFValveGeodatabase(string sGeoDBPath, SpatialReference pSpatialRef)
        {
            // Same flow as CreateUDFPipeGeodatabase, adding the point feature class "UDFValve"
            // with the valve field list.
            AssetRegInfo? pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;

            try
            {
                FileGeodatabaseConnectionPath connectionPath = new FileGeodatabaseConnectionPath(new Uri(sGeoDBPath));

                Geodatabase geodatabase = null;
                bool bCreateNew = false;

                if (System.IO.Directory.Exists(sGeoDBPath))
                {
                    geodatabase = new Geodatabase(connectionPath);
                    bCreateNew = true;

                }
                else
                {
                    geodatabase = SchemaBuilder.CreateGeodatabase(connectionPath);

                }
                if (geodatabase != null)
                {
                    SchemaBuilder? schemaBuilder = null;
                    bool bResult = false;

                    if (!bCreateNew)
                    {
                        schemaBuilder = new SchemaBuilder(geodatabase);
                        bResult = schemaBuilder.Build();
                        if (!bResult)
                        {
                            IReadOnlyList<string> errors = schemaBuilder.ErrorMessages;
                            CyneTra.Application.ServiceModule.ShowMsg(string.Join(Environment.NewLine, errors), MessageCategory.Exclamation);
                            return false;
                        }
                    }


                    SchemaBuilder schemaBuild = new SchemaBuilder(geodatabase);

                    // Despite its name, hydrantDescription here describes the "UDFValve" point
                    // class.
                    FeatureClassDescription hydrantDescription = new FeatureClassDescription("UDFValve", GetUDFValveFields(),
                        new ShapeDescription(GeometryType.Point, pSpatialRef));
                    FeatureClassToken featureClassToken = schemaBuild.Create(hydrantDescription);

                    bResult = schemaBuild.Build();

                    if (!bResult)
                    {
                        return true;
                    }

                }
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Exclamation);
                return false;
            }
            return true;
        }

        #endregion
        #region Utilities


        /// <summary>
        /// Zoom to current user-defined zone's sequence
        /// </summary>
        public static void ZoomActiveSequence()
        {
            // Resolves the active zone and sequence names from the registry to a UDFSequenceInfo
            // by matching Name; any missing piece ends the call silently.
            AssetRegInfo? pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            string sActiveZone=pRegInfo.UDFActiveZone;
            if (string.IsNullOrEmpty(sActiveZone))
                return;

            string sActiveSeq = pRegInfo.UDFActiveSeq;
            if (string.IsNullOrEmpty(sActiveSeq))
                return;

            UDFZoneInfo? pUDFZone = Application.AssetService.GetInstance().GetUDFZoneInfo(sActiveZone);
            if (pUDFZone == null || pUDFZone.Sequences==null || pUDFZone.Sequences.Count < 1)
                return;

            UDFSequenceInfo? pSequenceInfo= pUDFZone.Sequences.FirstOrDefault(p => p.Name == sActiveSeq);
            if (pSequenceInfo == null)
                return;

            // ZoomSequence is started without awaiting, so this method returns before the zoom
            // finishes; ZoomSequence shows its own errors.
            ZoomSequence(pSequenceInfo);
        }

        /// <summary>
        /// Zoom to particular sequence; bPrint is set when the map is exported right after the zoom.
        /// </summary>
        public async static Task<bool> ZoomSequence(CyneTra.Core.UDF.UDFSequenceInfo pSequenceInfo, bool bPrint = false)
        {
            // Builds a bounding box from the sequence's pipes, primary and secondary hydrants and
            // valves, then zooms to it. bFirstAsset seeds the box with the first point found so
            // the starting zeros are not mixed in; if nothing is found the extent stays at the
            // zeros. For example, a pipe from (10,5) to (30,20) plus a hydrant at (40,8) gives
            // minX 10, maxX 40, minY 5, maxY 20.
            try
            {
                double rMinX = 0;
                double rMaxX = 0;
                double rMinY = 0;
                double rMaxY = 0;
                bool bFirstAsset = true;
                // Pipes
                if (pSequenceInfo.FlushPipes != null && pSequenceInfo.FlushPipes.Count > 0)
                {
                    WaterModelInfo pModelInfo = Application.ModelService.GetInstance().ModelInfo;
                    if (pModelInfo != null && pModelInfo.Pipes != null)
                    {
                        // Pipes are looked up by ID in the model's dictionary; IDs without an
                        // entry and pipes without vertices are skipped.
                        Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);
                        foreach (string sID in pSequenceInfo.FlushPipes)
                        {
                            if (!pPipeDict.ContainsKey(sID))
                                continue;

                            Pipe pPipe = pPipeDict[sID];
                            if (pPipe.Points == null)
                            {
                                continue;
                            }
                            int nPtCount = pPipe.Points.Count;
                            if (nPtCount < 1)
                            {
                                continue;
                            }
                            // Only the first and last vertices of each pipe feed the box;
                            // intermediate vertices are not read.
                            if (bFirstAsset)
                            {
                                rMinX = pPipe.Points[0].X;
                                rMaxX = pPipe.Points[0].X;
                                rMinY = pPipe.Points[0].Y;
                                rMaxY = pPipe.Points[0].Y;
                                bFirstAsset = false;
                            }
                            else
                            {
                                if (pPipe.Points[0].X < rMinX)
                                    rMinX = pPipe.Points[0].X;
                                if (pPipe.Points[0].X > rMaxX)
                                    rMaxX = pPipe.Points[0].X;

                                if (pPipe.Points[0].Y < rMinY)
                                    rMinY = pPipe.Points[0].Y;
                                if (pPipe.Points[0].Y > rMaxY)
                                    rMaxY = pPipe.Points[0].Y;
                            }
                            // A single-vertex pipe has no separate end point, so only its first
                            // point counts.
                            if (nPtCount > 1)
                            {
                                if (pPipe.Points[nPtCount - 1].X < rMinX)
                                    rMinX = pPipe.Points[nPtCount - 1].X;
                                if (pPipe.Points[nPtCount - 1].X > rMaxX)
                                    rMaxX = pPipe.Points[nPtCount - 1].X;

                                if (pPipe.Points[nPtCount - 1].Y < rMinY)
                                    rMinY = pPipe.Points[nPtCount - 1].Y;
                                if (pPipe.Points[nPtCount - 1].Y > rMaxY)
                                    rMaxY = pPipe.Points[nPtCount - 1].Y;
                            }
                        }
                    }
                }
                // Hydrant
                if (!string.IsNullOrEmpty(pSequenceInfo.PrimaryHydrant))
                {
                    // The hydrant geometry is taken to be a point and cast to MapPoint.
                    Geometry? pHydrantGeo = await UDFUtl.GetHydrantGeometryAsync(pSequenceInfo.PrimaryHydrant);
                    if (pHydrantGeo != null)
                    {
                        MapPoint pPt = (MapPoint)pHydrantGeo;
                        if (bFirstAsset)
                        {
                            rMinX = pPt.X;
                            rMaxX = pPt.X;
                            rMinY = pPt.Y;
                            rMaxY = pPt.Y;
                            bFirstAsset = false;
                        }
                        else
                        {
                            if (pPt.X < rMinX)
                                rMinX = pPt.X;
                            if (pPt.X > rMaxX)
                                rMaxX = pPt.X;

                            if (pPt.Y < rMinY)
                                rMinY = pPt.Y;
                            if (pPt.Y > rMaxY)
                                rMaxY = pPt.Y;
                        }

                        // The secondary hydrant is considered only when the primary was found, so
                        // the box is already seeded and no first-point check is needed.
                        if (!string.IsNullOrEmpty(pSequenceInfo.SecondaryHydrant))
                        {
                            pHydrantGeo = await UDFUtl.GetHydrantGeometryAsync(pSequenceInfo.SecondaryHydrant);
                            if (pHydrantGeo != null)
                            {
                                pPt = (MapPoint)pHydrantGeo;
                                if (pPt.X < rMinX)
                                    rMinX = pPt.X;
                                if (pPt.X > rMaxX)
                                    rMaxX = pPt.X;

                                if (pPt.Y < rMinY)
                                    rMinY = pPt.Y;
                                if (pPt.Y > rMaxY)
                                    rMaxY = pPt.Y;
                            }
                        }
                    }
                }
                // Valve
                if (pSequenceInfo.Valves != null && pSequenceInfo.Valves.Count > 0)
                {
                    // Need to find valve layer
                    FeatureLayer? pLayer = GetUDFValveLayer();
                    if (pLayer != null)
                    {
                        foreach(UDFValveStatus pValveStatus in pSequenceInfo.Valves)
                        {
                            // Valve geometry is read from the registry's valve layer by asset ID;
                            // valves not found are skipped.
                            Geometry? pValveGeo = await UDFUtl.GetValveGeometryAsync(pLayer,pValveStatus.AssetId);
                            if (pValveGeo == null)
                            {
                                continue;
                            }
                            MapPoint pPt = (MapPoint)pValveGeo;
                            if (bFirstAsset)
                            {
                                rMinX = pPt.X;
                                rMaxX = pPt.X;
                                rMinY = pPt.Y;
                                rMaxY = pPt.Y;
                                bFirstAsset = false;
                            }
                            else
                            {
                                if (pPt.X < rMinX)
                                    rMinX = pPt.X;
                                if (pPt.X > rMaxX)
                                    rMaxX = pPt.X;

                                if (pPt.Y < rMinY)
                                    rMinY = pPt.Y;
                                if (pPt.Y > rMaxY)
                                    rMaxY = pPt.Y;
                            }

                        }
                    }
                }

                // Zoom to the collected extent
                await QueuedTask.Run(() =>
                {
                    // The envelope is made from the collected bounds and passed to
                    // AssetModule.ZoomTo on the SDK worker thread.
                    Envelope pMapExtent = EnvelopeBuilderEx.CreateEnvelope(rMinX, rMinY, rMaxX, rMaxY);
                    AssetModule.ZoomTo(pMapExtent);
                });

            }
            catch (Exception ex)
            {
                // Errors are shown to the user; the method returns true either way.
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Exclamation);
            }
            return true;
        }
        #endregion
    }
}
