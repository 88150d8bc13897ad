// Stand-in for the ArcGIS Pro SDK cartographic information model (ArcGIS.Core.CIM): plain data
// classes for symbols, renderers, layer and element definitions, written to and read from JSON
// with a "type" field that names the class.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Core.CIM;

public abstract class CIMObject
{
    private static readonly JsonSerializerOptions Options = CreateOptions();

    public string ToJson() => JsonSerializer.Serialize(this, typeof(CIMObject), Options);
    public static CIMObject FromJson(string json) => JsonSerializer.Deserialize<CIMObject>(json, Options)!;
    public static T FromJson<T>(string json) where T : CIMObject => (T)FromJson(json);
    public static CIMObject Clone(CIMObject value) => FromJson(value.ToJson());
    public override string ToString() => ToJson();

    private static JsonSerializerOptions CreateOptions()
    {
        var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
        options.Converters.Add(new JsonStringEnumConverter());
        options.Converters.Add(new CimConverterFactory());
        return options;
    }

    /// <summary>Writes every CIM object with its class name in "type" and reads it back by that name.</summary>
    private sealed class CimConverterFactory : JsonConverterFactory
    {
        public override bool CanConvert(Type typeToConvert) => typeof(CIMObject).IsAssignableFrom(typeToConvert) || typeof(Geometry.Geometry).IsAssignableFrom(typeToConvert) || typeToConvert == typeof(SpatialReference) || typeToConvert == typeof(LinearUnit);
        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
            typeof(CIMObject).IsAssignableFrom(typeToConvert) ? (JsonConverter)Activator.CreateInstance(typeof(CimConverter<>).MakeGenericType(typeToConvert))!
            : typeToConvert == typeof(SpatialReference) ? new SpatialReferenceConverter()
            : typeToConvert == typeof(LinearUnit) ? new UnitConverter()
            : (JsonConverter)Activator.CreateInstance(typeof(GeometryConverter<>).MakeGenericType(typeToConvert))!;
    }

    private static readonly Dictionary<string, Type> Types = LoadableTypes()
        .Where(type => typeof(CIMObject).IsAssignableFrom(type) && !type.IsAbstract).ToDictionary(type => type.Name, StringComparer.Ordinal);

    /// <summary>The types of this assembly that load here; those built on WPF do not load where WPF is missing.</summary>
    private static IEnumerable<Type> LoadableTypes()
    {
        try { return typeof(CIMObject).Assembly.GetTypes(); }
        catch (ReflectionTypeLoadException error) { return error.Types.Where(type => type is not null)!; }
    }

    private static IEnumerable<PropertyInfo> Properties(Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(property => property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0);

    private sealed class CimConverter<T> : JsonConverter<T> where T : CIMObject
    {
        public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var document = JsonDocument.ParseValue(ref reader);
            var root = document.RootElement;
            if (root.ValueKind == JsonValueKind.Null) return null;
            var type = root.TryGetProperty("type", out var name) && name.ValueKind == JsonValueKind.String && Types.TryGetValue(name.GetString()!, out var named) ? named : typeToConvert;
            if (type.IsAbstract || !typeToConvert.IsAssignableFrom(type)) throw new JsonException($"Unknown CIM type for {typeToConvert.Name}.");
            var value = (T)Activator.CreateInstance(type)!;
            foreach (var property in Properties(type))
                if (root.TryGetProperty(JsonNamingPolicy.CamelCase.ConvertName(property.Name), out var item) || root.TryGetProperty(property.Name, out item))
                    property.SetValue(value, item.Deserialize(property.PropertyType, options));
            return value;
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteString("type", value.GetType().Name);
            foreach (var property in Properties(value.GetType()))
            {
                var item = property.GetValue(value);
                if (item is null) continue;
                writer.WritePropertyName(JsonNamingPolicy.CamelCase.ConvertName(property.Name));
                JsonSerializer.Serialize(writer, item, property.PropertyType, options);
            }
            writer.WriteEndObject();
        }
    }

    private sealed class GeometryConverter<T> : JsonConverter<T> where T : Geometry.Geometry
    {
        public override T? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var document = JsonDocument.ParseValue(ref reader);
            return document.RootElement.ValueKind == JsonValueKind.Null ? null : (T)GeometryJson.Read(document.RootElement);
        }
        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            using var document = JsonDocument.Parse(value.ToJson());
            document.RootElement.WriteTo(writer);
        }
    }

    private sealed class UnitConverter : JsonConverter<LinearUnit>
    {
        public override LinearUnit? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => LinearUnit.FromName(reader.GetString()!);
        /// <summary>
        /// This stub writes a unit as a bare name string and reads it back by name, unlike the CIM
        /// JSON that ArcGIS Pro writes, where a unit is an object holding its well-known id in a
        /// uwkid field.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, LinearUnit value, JsonSerializerOptions options) => writer.WriteStringValue(value.Name);
    }

    private sealed class SpatialReferenceConverter : JsonConverter<SpatialReference>
    {
        public override SpatialReference? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var document = JsonDocument.ParseValue(ref reader);
            var root = document.RootElement;
            return root.TryGetProperty("wkid", out var wkid) ? SpatialReferenceBuilder.CreateSpatialReference(wkid.GetInt32()) : root.TryGetProperty("wkt", out var wkt) ? SpatialReferenceBuilder.CreateSpatialReference(wkt.GetString()!) : null;
        }
        public override void Write(Utf8JsonWriter writer, SpatialReference value, JsonSerializerOptions options)
        {
            using var document = JsonDocument.Parse(value.ToJson());
            document.RootElement.WriteTo(writer);
        }
    }
}

public enum MapType { Map, Scene, BasemapLayer, LinkChart }
public enum MapViewingMode { Map, SceneGlobal, SceneLocal }
public enum esriGeometryType { esriGeometryNull, esriGeometryPoint, esriGeometryMultipoint, esriGeometryPolyline, esriGeometryPolygon, esriGeometryEnvelope, esriGeometryMultiPatch, esriGeometryAny }
public enum PatchShape { Default, LineZigZag, AreaRectangle, AreaSquare, AreaCircle, LineHorizontal, AreaRoundedRectangle, AreaEllipse }
public enum ClassificationMethod { Manual, EqualInterval, DefinedInterval, Quantile, NaturalBreaks, StandardDeviation, GeometricalInterval }
public enum ClassBreakType { GraduatedColor, GraduatedSymbol, UnclassedColor }
public enum ExpressionReturnType { Default, Numeric, String }
public enum VisualVariableInfoType { None, Random, Expression }
public enum SymbolRotationType { Geographic, Arithmetic }

// Colors
public abstract class CIMColor : CIMObject
{
    public double Alpha { get; set; } = 100;
    public double[] Values { get; set; } = Array.Empty<double>();
    public static CIMColor CreateRGBColor(double red, double green, double blue, double alpha = 100) => new CIMRGBColor { R = red, G = green, B = blue, Alpha = alpha, Values = new[] { red, green, blue, alpha } };
    public static CIMColor NoColor() => CreateRGBColor(0, 0, 0, 0);
}
public class CIMRGBColor : CIMColor
{
    public double R { get; set; }
    public double G { get; set; }
    public double B { get; set; }
}
public class CIMHSVColor : CIMColor
{
    public double H { get; set; }
    public double S { get; set; }
    public double V { get; set; }
}

// Color ramps
public abstract class CIMColorRamp : CIMObject { }
public class CIMLinearContinuousColorRamp : CIMColorRamp
{
    public CIMColor? FromColor { get; set; }
    public CIMColor? ToColor { get; set; }
}
public class CIMMultipartColorRamp : CIMColorRamp
{
    public CIMColorRamp[] ColorRamps { get; set; } = Array.Empty<CIMColorRamp>();
}

// Symbols
public abstract class CIMSymbol : CIMObject { }
public abstract class CIMMultiLayerSymbol : CIMSymbol
{
    public CIMSymbolLayer[] SymbolLayers { get; set; } = Array.Empty<CIMSymbolLayer>();
    public CIMGeometricEffect[]? Effects { get; set; }
}
public class CIMPointSymbol : CIMMultiLayerSymbol
{
    public double Angle { get; set; }
}
public class CIMLineSymbol : CIMMultiLayerSymbol { }
public class CIMPolygonSymbol : CIMMultiLayerSymbol { }
public class CIMTextSymbol : CIMSymbol
{
    public string FontFamilyName { get; set; } = "Tahoma";
    public string FontStyleName { get; set; } = "Regular";
    public double Height { get; set; } = 10;
    public CIMPolygonSymbol? Symbol { get; set; }
    public HorizontalAlignment HorizontalAlignment { get; set; }
    public VerticalAlignment VerticalAlignment { get; set; }
}
public enum HorizontalAlignment { Left, Right, Center, Justify }
public enum VerticalAlignment { Top, Center, Baseline, Bottom }

public class CIMSymbolReference : CIMObject
{
    public CIMSymbol? Symbol { get; set; }
    public string? SymbolName { get; set; }
}

public abstract class CIMSymbolLayer : CIMObject
{
    public bool Enable { get; set; } = true;
    public string? Name { get; set; }
    public CIMGeometricEffect[]? Effects { get; set; }
}
public abstract class CIMStroke : CIMSymbolLayer
{
    public double Width { get; set; } = 1;
}
public class CIMSolidStroke : CIMStroke
{
    public CIMColor? Color { get; set; }
}
public abstract class CIMFill : CIMSymbolLayer { }
public class CIMSolidFill : CIMFill
{
    public CIMColor? Color { get; set; }
}
public abstract class CIMMarker : CIMSymbolLayer
{
    public double Size { get; set; } = 6;
    public double Rotation { get; set; }
    public CIMMarkerPlacement? MarkerPlacement { get; set; }
}
public class CIMCharacterMarker : CIMMarker
{
    public int CharacterIndex { get; set; }
    public string FontFamilyName { get; set; } = "";
    public string FontStyleName { get; set; } = "Regular";
    public CIMPolygonSymbol? Symbol { get; set; }
}
public abstract class CIMMarkerPlacement : CIMObject { }
public class CIMMarkerPlacementAlongLineSameSize : CIMMarkerPlacement
{
    public bool AngleToLine { get; set; }
    public double[] PlacementTemplate { get; set; } = Array.Empty<double>();
}
public class CIMMarkerGraphic : CIMObject
{
    public Geometry.Geometry? Geometry { get; set; }
    public CIMSymbol? Symbol { get; set; }
}
public class CIMVectorMarker : CIMMarker
{
    public CIMColor? Color { get; set; }
    public string? Style { get; set; }
    public CIMMarkerGraphic[] MarkerGraphics { get; set; } = Array.Empty<CIMMarkerGraphic>();
}
public class CIMPictureMarker : CIMMarker
{
    public string? URL { get; set; }
}

public abstract class CIMGeometricEffect : CIMObject { }
public class CIMGeometricEffectDashes : CIMGeometricEffect
{
    public double[] DashTemplate { get; set; } = Array.Empty<double>();
}

// Graphics
public abstract class CIMGraphic : CIMObject
{
    public CIMSymbolReference? Symbol { get; set; }
    public string? Name { get; set; }
    public bool Visible { get; set; } = true;
}
public class CIMPointGraphic : CIMGraphic
{
    public MapPoint? Location { get; set; }
}
public class CIMLineGraphic : CIMGraphic
{
    public Polyline? Line { get; set; }
}
public class CIMPolygonGraphic : CIMGraphic
{
    public Polygon? Polygon { get; set; }
}
public class CIMTextGraphic : CIMGraphic
{
    public string? Text { get; set; }
    public Geometry.Geometry? Shape { get; set; }
}
public class CIMPictureGraphic : CIMGraphic
{
    public string? SourceURL { get; set; }
    public Envelope? Box { get; set; }
}

// Renderers and labels
public abstract class CIMRenderer : CIMObject { }
public class CIMSimpleRenderer : CIMRenderer
{
    public CIMVisualVariable[]? VisualVariables { get; set; }
    public CIMSymbolReference? Symbol { get; set; }
    public string? Label { get; set; }
    public string? Description { get; set; }
}
public class CIMUniqueValueRenderer : CIMRenderer
{
    public string[] Fields { get; set; } = Array.Empty<string>();
    public CIMUniqueValueGroup[] Groups { get; set; } = Array.Empty<CIMUniqueValueGroup>();
    public CIMSymbolReference? DefaultSymbol { get; set; }
    public string? DefaultLabel { get; set; }
    public bool UseDefaultSymbol { get; set; }
}
public class CIMUniqueValueGroup : CIMObject
{
    public string? Heading { get; set; }
    public CIMUniqueValueClass[] Classes { get; set; } = Array.Empty<CIMUniqueValueClass>();
}
public class CIMUniqueValueClass : CIMObject
{
    public bool Editable { get; set; } = true;
    public PatchShape Patch { get; set; }
    public string? Description { get; set; }
    public string? Label { get; set; }
    public CIMSymbolReference? Symbol { get; set; }
    public CIMUniqueValue[] Values { get; set; } = Array.Empty<CIMUniqueValue>();
    public bool Visible { get; set; } = true;
}
public class CIMUniqueValue : CIMObject
{
    public string[] FieldValues { get; set; } = Array.Empty<string>();
}
public class CIMClassBreaksRenderer : CIMRenderer
{
    public ClassificationMethod ClassificationMethod { get; set; }
    public ClassBreakType ClassBreakType { get; set; }
    public string? Heading { get; set; }
    public CIMColorRamp? ColorRamp { get; set; }
    public CIMSymbolReference? DefaultSymbol { get; set; }
    public string? Field { get; set; }
    public CIMClassBreak[] Breaks { get; set; } = Array.Empty<CIMClassBreak>();
    public double MinimumBreak { get; set; }
}
public class CIMClassBreak : CIMObject
{
    public string? Label { get; set; }
    public double UpperBound { get; set; }
    public CIMSymbolReference? Symbol { get; set; }
}
public enum LabelExpressionEngine { VBScript, JScript, Python, Arcade }
public class CIMLabelClass : CIMObject
{
    public LabelExpressionEngine ExpressionEngine { get; set; }
    public string? Name { get; set; }
    public string? Expression { get; set; }
    public string? WhereClause { get; set; }
    public bool Visibility { get; set; } = true;
    public CIMSymbolReference? TextSymbol { get; set; }
}

public class CIMHeatMapRenderer : CIMRenderer
{
    public string? Heading { get; set; }
    public double Radius { get; set; }
    public string? WeightField { get; set; }
    public CIMColorRamp? ColorScheme { get; set; }
    public int RendereringQuality { get; set; }
    public string? UpperLabel { get; set; }
    public string? LowerLabel { get; set; }
    public double MinDensity { get; set; }
    public double MaxDensity { get; set; }
}
public abstract class CIMVisualVariable : CIMObject { }
public class CIMRotationVisualVariable : CIMVisualVariable
{
    public CIMVisualVariableInfo? VisualVariableInfoX { get; set; }
    public CIMVisualVariableInfo? VisualVariableInfoY { get; set; }
    public CIMVisualVariableInfo? VisualVariableInfoZ { get; set; }
    public SymbolRotationType RotationTypeZ { get; set; }
    public bool NormalToSurface { get; set; }
}
public class CIMVisualVariableInfo : CIMObject
{
    public VisualVariableInfoType VisualVariableInfoType { get; set; }
    public double RandomMin { get; set; }
    public double RandomMax { get; set; }
    public CIMExpressionInfo? ValueExpressionInfo { get; set; }
}
public class CIMExpressionInfo : CIMObject
{
    public string? Title { get; set; }
    public string? Expression { get; set; }
    public ExpressionReturnType ReturnType { get; set; }
}

// Raster colorizers
public abstract class CIMRasterColorizer : CIMObject { }
public class CIMRasterClassifyColorizer : CIMRasterColorizer
{
    public string? Field { get; set; }
    public CIMRasterClassBreak[] ClassBreaks { get; set; } = Array.Empty<CIMRasterClassBreak>();
    public CIMColorRamp? ColorRamp { get; set; }
    public ClassificationMethod ClassificationMethod { get; set; }
}
public class CIMRasterClassBreak : CIMObject
{
    public string? Label { get; set; }
    public double UpperBound { get; set; }
    public CIMColor? Color { get; set; }
}
public enum RasterStretchType { None, StandardDeviations, HistogramEqualize, MinimumMaximum, Custom, PercentMinimumMaximum, HistogramSpecification, Sigmoid, ESRI }
public class CIMRasterStretchColorizer : CIMRasterColorizer
{
    public CIMColorRamp? ColorRamp { get; set; }
    public RasterStretchType StretchType { get; set; }
    public bool Invert { get; set; }
    public double GammaValue { get; set; }
    public bool DisplayBackgroundValue { get; set; }
    public double BackgroundValue { get; set; }
    public CIMColor? BackgroundColor { get; set; }
}

// Time
public class CIMTimeTableDefinition : CIMObject
{
    public string? StartTimeField { get; set; }
    public string? EndTimeField { get; set; }
}
public class CIMTimeDataDefinition : CIMTimeTableDefinition
{
    public bool UseTime { get; set; }
    public TimeReference? TimeReference { get; set; }
    public bool TimeExtentCanChange { get; set; }
    public bool HasLiveData { get; set; }
    public TimeExtent? CustomTimeExtent { get; set; }
}
public class TimeReference : CIMObject
{
    public string? TimeZone { get; set; }
    public bool RespectsDaylightSavingTime { get; set; }
}
public class TimeExtent : CIMObject
{
    public DateTime StartTime { get; set; }
    public bool StartTimeSpecified { get; set; }
    public DateTime EndTime { get; set; }
    public bool EndTimeSpecified { get; set; }
    public TimeReference? TimeReference { get; set; }
}
public class CIMTimeDisplayDefinition : CIMObject
{
    public bool Cumulative { get; set; }
}
public class CIMTimeDimensionDefinition : CIMObject
{
    public string? DimensionName { get; set; }
}

// Data connections
public abstract class CIMDataConnection : CIMObject { }
public class CIMFeatureDatasetDataConnection : CIMStandardDataConnection
{
    public string? FeatureDataset { get; set; }
}
public class CIMStandardDataConnection : CIMDataConnection
{
    public string? WorkspaceConnectionString { get; set; }
    public WorkspaceFactory WorkspaceFactory { get; set; }
    public string? Dataset { get; set; }
    public esriDatasetType DatasetType { get; set; }
}
public enum WorkspaceFactory { FileGDB, SQLite, Shapefile, SDE, Custom, InMemoryDB }
public enum esriDatasetType { esriDTAny, esriDTFeatureClass, esriDTTable, esriDTRasterDataset }

// Layer definitions
public abstract class CIMDefinition : CIMObject
{
    public string? Name { get; set; }
    public string? URI { get; set; }
}
public class CIMBaseLayer : CIMDefinition
{
    public bool Visibility { get; set; } = true;
    public double Transparency { get; set; }
    public double MinScale { get; set; }
    public double MaxScale { get; set; }
    public bool Expanded { get; set; }
}
public interface ICIMBasicFeatureLayer
{
    CIMFeatureTable? FeatureTable { get; set; }
}
public class CIMBasicFeatureLayer : CIMBaseLayer, ICIMBasicFeatureLayer
{
    public CIMFeatureTable? FeatureTable { get; set; }
    public bool Selectable { get; set; } = true;
}
public class CIMGeoFeatureLayerBase : CIMBasicFeatureLayer
{
    public CIMRenderer? Renderer { get; set; }
    public bool LabelVisibility { get; set; }
    public CIMLabelClass[] LabelClasses { get; set; } = Array.Empty<CIMLabelClass>();
}
public class CIMFeatureLayer : CIMGeoFeatureLayerBase { }
public class CIMFeatureTable : CIMDisplayTable
{
    public string? DefinitionExpression { get; set; }
}
public class CIMGroupLayer : CIMBaseLayer
{
    public string[] Layers { get; set; } = Array.Empty<string>();
}
public class CIMGraphicsLayer : CIMBaseLayer
{
    public double ReferenceScale { get; set; }
    public CIMGraphic[] Graphics { get; set; } = Array.Empty<CIMGraphic>();
}
public class CIMRasterLayer : CIMBaseLayer
{
    public CIMRasterColorizer? Colorizer { get; set; }
    public CIMDataConnection? DataConnection { get; set; }
}
public class CIMLayerDocument : CIMObject
{
    public string[] Layers { get; set; } = Array.Empty<string>();
    public CIMDefinition[] LayerDefinitions { get; set; } = Array.Empty<CIMDefinition>();
}
public class CIMDisplayTable : CIMObject
{
    public CIMTimeDataDefinition? TimeDefinition { get; set; }
    public CIMTimeDisplayDefinition? TimeDisplayDefinition { get; set; }
    public CIMTimeTableDefinition? TimeFields { get; set; }
    public CIMTimeDimensionDefinition? TimeDimensionFields { get; set; }
    public string? DisplayField { get; set; }
    public CIMDataConnection? DataConnection { get; set; }
}
public class CIMStandaloneTable : CIMDefinition
{
    public CIMDataConnection? DataConnection { get; set; }
    public string? DefinitionExpression { get; set; }
}

// Layouts
public class CIMPage : CIMObject
{
    public double Width { get; set; }
    public double Height { get; set; }
    public LinearUnit Units { get; set; } = LinearUnit.Inches;
    public bool ShowRulers { get; set; } = true;
    public bool ShowGuides { get; set; } = true;
}
public class CIMElement : CIMObject
{
    public string? Name { get; set; }
    public bool Visible { get; set; } = true;
    public Envelope? Frame { get; set; }
}
public class CIMMapFrame : CIMElement
{
    public string? MapURI { get; set; }
}
public class CIMGraphicElement : CIMElement
{
    public CIMGraphic? Graphic { get; set; }
}
public class CIMMapSurround : CIMElement
{
    public string? MapFrame { get; set; }
}
public class CIMLegend : CIMMapSurround { }
public class CIMScaleBar : CIMMapSurround { }
public class CIMMarkerNorthArrow : CIMMapSurround { }
