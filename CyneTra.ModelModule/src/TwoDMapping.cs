/*
 * Builds and applies ArcGIS Pro symbology for a two-dimensional model mesh and its flow-direction
 * arrows, and a default marker for point sources. The layer getters look up the "Mesh" and "2D
 * Flow Direction" feature layers in the active map and, when asked, add them from the Mesh feature
 * class in the project's output geodatabase. Each async Apply or Reset method does its work inside
 * QueuedTask.Run: it fetches a layer through those getters, builds a renderer from the symbol and
 * class-break helpers, sets that renderer and then sets visibility. The mesh border color, width,
 * outline flag and minimum depth come from the TwoDSetting held on AssetService's registration
 * info, which the renderer builders create when it is null.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Static helpers with no state of their own; the only shared state they touch is the active
    /// map view and AssetService's registration info.
    /// </summary>
    public class TwoDMapping
    {
        /// <summary>
        /// - Circle : 85
        /// </summary>
        public static SimpleRendererDefinition GetDefaultPointSourceRendererDef()
        {
            // The symbol comes from the method below with its default color.
            var pSymbolRef = GetDefaultPointSourceSymbolRef();
            if (pSymbolRef == null) return null;

            return new SimpleRendererDefinition { SymbolTemplate = pSymbolRef };
        }
        /// <summary>
        /// Draws a character-marker glyph in the given color, or by default in RGB 31, 81, 255 at
        /// alpha 100, which is fully opaque on the CIM 0–100 alpha scale.
        /// </summary>
        public static CIMSymbolReference GetDefaultPointSourceSymbolRef(CIMColor? pColor = null)
        {
            CIMSymbolReference pCimSymRef = null;
            CIMColor color = null;
            if (pColor != null) color = pColor;
            if (color == null) color = ColorFactory.Instance.CreateRGBColor(31, 81, 255, 100);

            // The glyph is taken from the named font at size 16. The result is cast to a character
            // marker because the next lines reach into its polygon symbol.
            CIMCharacterMarker pChararecterMarker = SymbolFactory.Instance.ConstructMarker(85, "ESRI Enviro Hazard Analysis", "Regular", 16, color) as CIMCharacterMarker;

            CIMPolygonSymbol pPolygonSymbol = pChararecterMarker.Symbol;
            // Swaps the glyph's first symbol layer for a 0.5-wide stroke in the same color, so the
            // marker's look comes from that stroke layer.
            pPolygonSymbol.SymbolLayers[0] = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructStroke(color, 0.5);

            pCimSymRef = SymbolFactory.Instance.ConstructPointSymbol(pChararecterMarker).MakeSymbolReference();
            return pCimSymRef;
        }

        /// <summary>
        /// Returns the mesh layer, or null when there is no active map. Adding the layer goes
        /// through LayerFactory, so callers run this inside QueuedTask.Run, as every caller in this
        /// class does.
        /// </summary>
        public static FeatureLayer GetMeshLayer(bool bAutoLoad = true)
        {
            string strlayerName = "Mesh";
            if (MapView.Active == null) return null;
            if (MapView.Active.Map == null) return null;

            // Passing true to FindLayers asks for a full name match, so a layer named, for
            // example, "Mesh Copy" is not picked up.
            var pLayerName = MapView.Active.Map.FindLayers(strlayerName, true).OfType<FeatureLayer>().FirstOrDefault();

            // Only when auto-load is on and the map has no such layer is it added from disk; with
            // auto-load off, a missing layer gives null.
            if (bAutoLoad && (pLayerName == null))
            {
                if (MapView.Active == null) return null;
                Map pMap = MapView.Active.Map;
                // The output geodatabase path is the project key plus "_Output.gdb". A key of
                // C:\Runs\Model gives C:\Runs\Model_Output.gdb, and the layer then comes from
                // C:\Runs\Model_Output.gdb\Mesh.
                string sDbPath = ProjectService.GetInstance().GetProjectKey();
                if (string.IsNullOrEmpty(sDbPath)) return null;
                sDbPath += "_Output.gdb";
                // A file geodatabase is a folder on disk, so a folder check is enough to tell
                // whether the output exists yet.
                if (!System.IO.Directory.Exists(sDbPath)) return null;

                Uri featureLayerUri = new Uri(sDbPath + "\\Mesh");
                pLayerName = (FeatureLayer)LayerFactory.Instance.CreateLayer(featureLayerUri, pMap);
                pLayerName.SetName("Mesh");
            }

            return pLayerName;
        }

        /// <summary>
        /// Works like GetMeshLayer but looks up and names the layer "2D Flow Direction". When it
        /// has to load the layer, it adds a second copy of the same Mesh feature class, so arrows
        /// and depth colors are drawn from one dataset.
        /// </summary>
        public static FeatureLayer GetMeshFlowDirectionLayer(bool bAutoLoad = true)
        {
            string strlayerName = "2D Flow Direction";

            if (MapView.Active == null) return null;
            if (MapView.Active.Map == null) return null;

            var pLayerName = MapView.Active.Map.FindLayers(strlayerName, true).OfType<FeatureLayer>().FirstOrDefault();

            if (bAutoLoad && (pLayerName == null))
            {
                if (MapView.Active == null) return null;
                Map pMap = MapView.Active.Map;
                string sDbPath = ProjectService.GetInstance().GetProjectKey();
                if (string.IsNullOrEmpty(sDbPath)) return null;
                sDbPath += "_Output.gdb";
                if (!System.IO.Directory.Exists(sDbPath)) return null;

                Uri featureLayerUri = new Uri(sDbPath + "\\Mesh");
                pLayerName = (FeatureLayer)LayerFactory.Instance.CreateLayer(featureLayerUri, pMap);
                pLayerName.SetName("2D Flow Direction");
            }

            return pLayerName;
        }

        /// <summary>
        /// Colors the mesh by depth, or by maximum depth when bDisplayMaxDepth is set, and makes
        /// the mesh layer visible. Only the unclassed path uses rMaxDepth and rMinDepth; the
        /// classed path takes its lowest break from TwoDSetting.MinDepth.
        /// </summary>
        public static async Task Apply2DColorMapAsync(
            bool bDisplayMaxDepth = false,
            double rMaxDepth = 15.00,
            double rMinDepth = 0.00,
            bool bUnlassedColor = false)
        {
            // Retrieve the layer from the map view
            await QueuedTask.Run(async () =>
            {
                var pLyr = GetMeshLayer();
                if (pLyr == null) return;

                if (bUnlassedColor)
                {
                    // The continuous path stretches a color ramp between rMinDepth and rMaxDepth.
                    var pRender = await GetMeshUnclassedRendererAsync(pLyr, bDisplayMaxDepth, rMaxDepth, rMinDepth);
                    if (pRender != null)
                    {
#pragma warning disable CS0618
                        pLyr.SetRenderer(pRender);
#pragma warning restore CS0618
                    }
                }
                else
                {
                    // The classed path uses three fixed breaks built from TwoDSetting.
                    var pRender = GetMeshColorRenderer(bDisplayMaxDepth);
                    if (pRender != null)
                    {
#pragma warning disable CS0618
                        pLyr.SetRenderer(pRender);
#pragma warning restore CS0618
                    }
                }

                // Visibility is switched on after the renderer is set, so a hidden mesh layer
                // shows up with its new colors.
                if (!pLyr.IsVisible) pLyr.SetVisibility(true);
            });
        }
        /// <summary>
        /// Draws a rotated arrow at each mesh feature whose Velocity is above rMinVelocity. The
        /// layer is auto-loaded only when bShowDirection is true, so a call that hides the arrows
        /// does nothing if the layer is not already in the map.
        /// </summary>
        public static async Task Apply2DFlowDirectionMapAsync(double rMinVelocity = 0.01, bool bShowDirection = false)
        {
            await QueuedTask.Run(async () =>
            {
                var pLyr = GetMeshFlowDirectionLayer(bShowDirection);
                if (pLyr == null) return;

                SimpleRendererDefinition simpleRender = new SimpleRendererDefinition { SymbolTemplate = GetMeshFlowDirectionSymbolRef() };
                if (simpleRender != null)
                {
#pragma warning disable CS0618
                    CIMSimpleRenderer pRender = pLyr.CreateRenderer(simpleRender) as CIMSimpleRenderer;
#pragma warning restore CS0618

                    //create the visual variable for Z
                    CIMVisualVariableInfo cimVisualVariableInfoXY = new CIMVisualVariableInfo();
                    // The X and Y rotation infos have no info type, so only the Z rotation is
                    // driven by data.
                    cimVisualVariableInfoXY.RandomMax = 360;
                    cimVisualVariableInfoXY.RandomMin = 0;
                    cimVisualVariableInfoXY.VisualVariableInfoType = VisualVariableInfoType.None;

                    CIMExpressionInfo cimExpressionInfoZ = new CIMExpressionInfo();
                    cimExpressionInfoZ.Title = "Custom";
                    cimExpressionInfoZ.ReturnType = ExpressionReturnType.Default;
                    // The Arcade expression reads each feature's Direction field as the Z rotation
                    // angle.
                    cimExpressionInfoZ.Expression = "$feature.Direction";

                    CIMVisualVariableInfo cimVisualVariableInfoZ = new CIMVisualVariableInfo();
                    cimVisualVariableInfoZ.RandomMax = 360;
                    cimVisualVariableInfoZ.RandomMin = 0;
                    cimVisualVariableInfoZ.VisualVariableInfoType = VisualVariableInfoType.Expression;
                    cimVisualVariableInfoZ.ValueExpressionInfo = cimExpressionInfoZ;
                    List<CIMVisualVariable> listCIMVisualVariables = new List<CIMVisualVariable>() {
                        new CIMRotationVisualVariable
                        {
                            VisualVariableInfoX = cimVisualVariableInfoXY,
                            VisualVariableInfoY = cimVisualVariableInfoXY,
                            VisualVariableInfoZ = cimVisualVariableInfoZ,
                            RotationTypeZ = SymbolRotationType.Geographic,
                            NormalToSurface = false
                        }
                    };
                    pRender.VisualVariables = listCIMVisualVariables.ToArray();

                    pLyr.SetRenderer(pRender);
                }

                // The filter is built from the number's invariant-culture text, so the decimal
                // separator is always a period, whatever the current culture. The filter
                // stays in place even when the layer is hidden, so it still applies when the layer
                // is shown later.
                pLyr.SetDefinitionQuery("Velocity>" + rMinVelocity.ToString(System.Globalization.CultureInfo.InvariantCulture));
                // For rMinVelocity 0.01 the query just above is "Velocity>0.01", so features at or
                // below 0.01 draw no arrow.
                if (bShowDirection)
                {
                    if (!pLyr.IsVisible) pLyr.SetVisibility(true);
                }
                else
                {
                    if (pLyr.IsVisible) pLyr.SetVisibility(false);
                }
            });
        }
        /// <summary>
        /// Restores the plain outline renderer on the mesh and hides the flow-direction layer. When
        /// bHideMeshLayer is true, the mesh is looked up without auto-load, so a layer missing from
        /// the map is not added just to be hidden; when it is false, the mesh is added if needed.
        /// </summary>
        public static async Task Reset2DMapAsync(bool bHideMeshLayer = false)
        {
            // Retrieve the layer from the map view
            await QueuedTask.Run(async () =>
            {
                var pLyr = GetMeshLayer(!bHideMeshLayer);
                if (pLyr == null) return;

                SimpleRendererDefinition simpleRender = GetMeshDefaultRendererDef();
                if (simpleRender != null)
                {
#pragma warning disable CS0618
                    CIMRenderer pRender = pLyr.CreateRenderer(simpleRender);
#pragma warning restore CS0618
                    pLyr.SetRenderer(pRender);
                }

                if (bHideMeshLayer)
                {
                    if (pLyr.IsVisible) pLyr.SetVisibility(false);
                }

                // 2D Flow Direction layer
                FeatureLayer pDirectionLayer = GetMeshFlowDirectionLayer(false);
                // Auto-load is off here, so only a direction layer already in the map is hidden.
                if (pDirectionLayer != null)
                {
                    if (pDirectionLayer.IsVisible) pDirectionLayer.SetVisibility(false);
                }
            });
        }

        /// <summary>
        /// Builds the flow-direction arrow in the same way as the point-source marker: glyph 104
        /// from the Wingdings 3 font at size 8. The default color is RGB 70, 130, 180 at alpha 100.
        /// </summary>
        public static CIMSymbolReference GetMeshFlowDirectionSymbolRef(CIMColor? pColor = null)
        {
            CIMSymbolReference pCimSymRef = null;
            CIMColor color = null;
            if (pColor != null) color = pColor;
            if (color == null) color = ColorFactory.Instance.CreateRGBColor(70, 130, 180, 100);

            CIMCharacterMarker pCharacterMarker = SymbolFactory.Instance.ConstructMarker(
                104,
                "Wingdings 3",
                "Regular",
                8,
                color) as CIMCharacterMarker;

            CIMPolygonSymbol pPolygonSymbol = pCharacterMarker.Symbol;
            // As with the point-source marker, the first symbol layer is replaced by a 0.5-wide
            // stroke in the marker color.
            pPolygonSymbol.SymbolLayers[0] = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructStroke(color, 0.5);

            pCimSymRef = SymbolFactory.Instance.ConstructPointSymbol(pCharacterMarker).MakeSymbolReference();
            return pCimSymRef;
        }

        /// <summary>
        /// Starts from the default polygon symbol. When bShowOutline is true, the outline takes the
        /// given color, or grey 128, 128, 128 by default, and rOutlineWith is passed to SetSize as
        /// the width. When it is false, the outline color is set to null.
        /// </summary>
        public static CIMSymbolReference GetDefaultMeshSymbolRef(
            CIMColor? pColor = null,
            bool bShowOutline = true,
            double rOutlineWith = 1.00)
        {

            CIMSymbolReference pCimSymRef = null;
            CIMColor color = pColor ?? ColorFactory.Instance.CreateRGBColor(128, 128, 128, 100);
            CIMPolygonSymbol pPolygonSymbol = SymbolFactory.Instance.DefaultPolygonSymbol;

            pPolygonSymbol.SetColor(null);
            if (bShowOutline)
            {
                pPolygonSymbol.SetOutlineColor(color);
                pPolygonSymbol.SetSize(rOutlineWith);
            }
            else
            {
                pPolygonSymbol.SetOutlineColor(null);
            }

            pCimSymRef = pPolygonSymbol.MakeSymbolReference();

            return pCimSymRef;
        }

        /// <summary>
        /// Grey outline, width 1, used by Reset2DMapAsync.
        /// </summary>
        public static SimpleRendererDefinition GetMeshDefaultRendererDef()
        {
            CIMSymbolReference pCimSymRef = GetDefaultMeshSymbolRef(null, true, 1.00);
            if (pCimSymRef == null) return null;

            return new SimpleRendererDefinition { SymbolTemplate = pCimSymRef };
        }
        /// <summary>
        /// Returns three depth classes. The first runs up to rMinDepth, the second up to 1 and the
        /// third up to 9999999, as the "&lt;=" and "&gt;" labels show. With rMinDepth 0.05, a depth
        /// of 0.03 falls in the first class, 0.5 in the light-blue class and 3 in the blue class.
        /// </summary>
        private static List<CIMClassBreak> GetMeshColorClassBreaks(
            double rMinDepth,
            CIMSymbolReference pDefaultSymRef = null)
        {
            return new List<CIMClassBreak>()
            {
                new CIMClassBreak()
                {
                    // The lowest class has no fill color, either through a Null fill style or
                    // through MappingTool.SetSymbolColor with null. With a mesh symbol, each class
                    // keeps that symbol's outline settings and passes its own color to
                    // SetSymbolColor.
                    Symbol = pDefaultSymRef == null ? SymbolFactory.Instance.ConstructPolygonSymbol(null, SimpleFillStyle.Null).MakeSymbolReference() : MappingTool.SetSymbolColor(pDefaultSymRef, null),
                    Label = "<= " + rMinDepth.ToString(),
                    UpperBound =  rMinDepth
                },
                new CIMClassBreak()
                {
                    Symbol = pDefaultSymRef == null ? SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(173, 216, 230, 100), SimpleFillStyle.Solid).MakeSymbolReference() : MappingTool.SetSymbolColor(pDefaultSymRef, ColorFactory.Instance.CreateRGBColor(173, 216, 230, 100)),
                    Label = "<= 1",
                    UpperBound = 1.00
                },
                new CIMClassBreak()
                {
                    Symbol = pDefaultSymRef == null ? SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.BlueRGB, SimpleFillStyle.Solid).MakeSymbolReference() : MappingTool.SetSymbolColor(pDefaultSymRef, ColorFactory.Instance.BlueRGB),
                    Label = "> 1",
                    UpperBound = 9999999.00
                },
            };
        }
        private static CIMClassBreaksRenderer GetMeshColorRenderer(
            bool bDisplayMaxDepth = false,
            int nConduitArrowSize = 0)
        {
            // The registration info is shared, so a TwoDSetting created here with defaults stays
            // on it for later callers.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo.TwoDSetting == null) pRegInfo.TwoDSetting = new TwoDSetting(); // Initialize TwoDSetting if it's null

            // BoundaryColor is read as a packed ARGB integer through Color.FromArgb.
            var borderColor = ColorFactory.Instance.CreateColor(System.Drawing.Color.FromArgb(pRegInfo.TwoDSetting.BoundaryColor));
            CIMSymbolReference pCimSymRef = GetDefaultMeshSymbolRef(borderColor, pRegInfo.TwoDSetting.ShowMeshBoundary, pRegInfo.TwoDSetting.BoundaryWidth);
            if (pCimSymRef == null) return null;

            string strField = "Depth";
            if (bDisplayMaxDepth) strField = "MaxDepth";

            // MinimumBreak of -9999999999 sets the lower edge of the first class, so even negative
            // depths fall into the uncolored first class.
            return new CIMClassBreaksRenderer
            {
                ClassBreakType = ClassBreakType.GraduatedColor,
                ClassificationMethod = ArcGIS.Core.CIM.ClassificationMethod.Quantile,
                Field = strField,
                Breaks = GetMeshColorClassBreaks(pRegInfo.TwoDSetting.MinDepth, pCimSymRef).ToArray(),
                MinimumBreak = -9999999999.00
            };
        }
        /// <summary>
        /// Builds a continuous-color renderer between rMinDepth and rMaxDepth on Depth or MaxDepth.
        /// It uses the mesh symbol from TwoDSetting as the template and draws null values with that
        /// same symbol.
        /// </summary>
        private static async Task<CIMClassBreaksRenderer> GetMeshUnclassedRendererAsync(
            FeatureLayer lyr,
            bool bDisplayMaxDepth = false,
            double rMaxDepth = 15.00,
            double rMinDepth = 0.00)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo.TwoDSetting == null) pRegInfo.TwoDSetting = new TwoDSetting(); // Initialize TwoDSetting if it's null

            var borderColor = ColorFactory.Instance.CreateColor(System.Drawing.Color.FromArgb(pRegInfo.TwoDSetting.BoundaryColor));
            CIMSymbolReference pSymRef = GetDefaultMeshSymbolRef(borderColor, pRegInfo.TwoDSetting.ShowMeshBoundary, pRegInfo.TwoDSetting.BoundaryWidth);
            if (pSymRef == null) return null;

            CIMSymbolReference pNullSymRef = GetDefaultMeshSymbolRef(borderColor, pRegInfo.TwoDSetting.ShowMeshBoundary, pRegInfo.TwoDSetting.BoundaryWidth);

            //get the color ramp from the project
            string colorBrewerSchemesName = "ColorBrewer Schemes (RGB)";
            // First throws if the project holds no style with this exact name, so the style must
            // be added to the project beforehand.
            var style = Project.Current.GetItems<StyleProjectItem>().First(s => s.Name == colorBrewerSchemesName);
            string colorRampName = "Blues (Continuous)";
            var colorRampList = await QueuedTask.Run(() =>
            {
                return StyleHelper.SearchColorRamps(style, colorRampName);
            });
            //select the first one found via the search
            var colorRamp = colorRampList[0];

            string strField = "Depth";
            if (bDisplayMaxDepth) strField = "MaxDepth";

            CIMClassBreaksRenderer cbRndr = null;

            await QueuedTask.Run(() =>
            {
                UnclassedColorsRendererDefinition uc = new UnclassedColorsRendererDefinition(
                    strField,
                    pSymRef,
                    colorRamp.ColorRamp,
                    Math.Round(rMaxDepth, 2).ToString(), // Label for max value
                    rMinDepth.ToString(),             // Label for min value
                    rMinDepth,                        // Min value
                    rMaxDepth                         // Max value
                    )
                {
                    ShowNullValues = true,
                    SymbolTemplate = pSymRef,
                    NullValueSymbol = pSymRef
                };

#pragma warning disable CS0618
                // The definition is turned into a concrete renderer through the layer. The cast
                // yields null if the result is not a class-breaks renderer, and
                // Apply2DColorMapAsync then leaves the layer's renderer unchanged.
                cbRndr = lyr.CreateRenderer(uc) as CIMClassBreaksRenderer;
#pragma warning restore CS0618
            });
            return cbRndr;
        }
    }
}
