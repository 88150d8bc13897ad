/*
 * Builds the JSON Schema for asset query arguments out of nested dictionaries and anonymous
 * objects, then serializes it to a JsonElement. CreateDocument puts together the closed top-level
 * property map and attaches the $defs from CreateDefinitions. Those definitions cover the
 * recursive where clause, computed expressions and sort items, and they point to each other
 * through "#/$defs/..." references. Small helper factories build the repeated fragments, so
 * editing one helper changes every property that uses it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace AquaTwinAPI.Domain.AssetQuery;

public static class AssetQueryArgumentSchema
{
    public static JsonElement Create() => JsonSerializer.SerializeToElement(CreateDocument());

    internal static Dictionary<string,object> CreateDocument(bool includeDefinitions = true)
    {
        // The "sort" entry carries only a description here, and the root allOf attaches its real
        // schema. Every reference to "#/$defs/..." resolves only when the caller keeps
        // includeDefinitions true or supplies the $defs itself.
        var properties = new Dictionary<string, object> {
            ["assetType"] = RequiredText("Registered asset type; trimmed before use."),
            ["assetDomain"] = OptionalText("Optional asset domain."),
            ["where"] = Reference("assetQueryWhere"),
            ["fields"] = new {type="object",additionalProperties=false,properties=new{primary=Projection(),digitalTwin=Projection(),computed=Projection(),secondary=new{type="array",items=new{type="object",additionalProperties=false,required=new[]{"datasetType"},properties=new{datasetType=RequiredText("Secondary dataset type."),datasetId=OptionalText("Secondary dataset ID."),table=OptionalText("Secondary table name."),fields=Projection()}}}}},
            ["computedFields"] = new {type="array",items=new{type="object",additionalProperties=false,required=new[]{"name","expression"},properties=new{name=RequiredText("Computed field name."),expression=Reference("assetQueryExpression")}}},
            ["orderBy"] = Reference("assetQuerySort"),
            ["sort"] = new{description="Alias for orderBy. Ignored whenever orderBy is present, including its value/type."},
            ["offset"] = Integer(0,"Service clamps negative offsets to zero."),
            ["limit"] = Integer(100,"Service uses 100 for nonpositive values and caps the page at 1000."),
            ["maxRowsScanned"] = Integer(50000,"Service uses 50000 for nonpositive values and caps scans at 250000."),
            ["scenarioName"] = OptionalText("Optional digital twin scenario."),
            ["timeStep"] = Integer(null,"Optional digital twin time step."),
            ["includeOutputSummary"] = new{type=new[]{"boolean","null"},@default=true,description="Omitted or null means true."},
            ["projectPath"] = OptionalText("Optional secondary-data routing project path."),
            ["assetCategory"] = OptionalText("Optional routing category; takes precedence over projectType when nonblank."),
            ["projectType"] = OptionalText("Routing alias used when assetCategory is absent or blank."),
            ["activeInspectionName"] = OptionalText("Optional secondary-data routing inspection name.")
        };
        // The conditional validates sort as assetQuerySort only when orderBy is absent. When
        // orderBy is present, sort accepts any value, as its description states.
        var root = new Dictionary<string,object>{
            ["type"]="object",["additionalProperties"]=false,["required"]=new[]{"assetType"},["properties"]=properties,
            ["allOf"]=new object[]{new{@if=new{not=new{required=new[]{"orderBy"}}},then=new{properties=new{sort=Reference("assetQuerySort")}}}},
            ["description"]="Owned structural keys are closed and duplicate keys are rejected. Optional scalar nulls use omission defaults; optional text is trimmed and blank means absent. Criterion values accept arbitrary JSON. Query source/operator support, computed operation arity and data resolution remain service-owned."};
        if (includeDefinitions) root["$defs"]=CreateDefinitions();
        return root;
    }

    internal static Dictionary<string,object> CreateDefinitions()
    {
        // The copy constructors below copy these shared source/field/dataset entries, so the keys
        // added to criterion and sortProperties never leak into reference or into each other.
        var reference=ReferenceProperties();
        var criterion=new Dictionary<string,object>(reference){
            ["operator"]=RequiredText("Service operators: equals/eq, notEquals/ne, in/notIn, contains, startsWith, greaterThan/gt, greaterThanOrEqual/gte, lessThan/lt, lessThanOrEqual/lte, isNull, isNotNull; token aliases are normalized."),
            ["value"]=new{description="Arbitrary JSON literal, array or object. String spelling is preserved; objects retain their raw JSON. Omission means null."}};
        // Each allowed key maps to an empty schema. This exists only so that
        // additionalProperties=false accepts the name; the real constraints come from the
        // then/else branches of assetQueryWhere. The keys are source, field, datasetType,
        // datasetId, table, operator, value, all, any and not.
        var branch=criterion.Keys.Concat(new[]{"all","any","not"}).ToDictionary(name=>name,_=>(object)new{});
        // The expression node accepts the reference keys plus op and args. As with branch, the
        // constraints themselves come from the if/then/else below.
        var node=reference.Keys.Concat(new[]{"op","args"}).ToDictionary(name=>name,_=>(object)new{});
        var sortProperties=new Dictionary<string,object>(reference){
            ["source"]=RequiredText("primary, digitalTwin, secondary or computed; case and punctuation are normalized. Secondary requires datasetType."),
            ["direction"]=new{type=new[]{"string","null"},@default="asc",description="asc/ascending or desc/descending; case and punctuation are normalized. Omitted, null or blank means asc."}};
        // Each letter of "secondary" becomes a two-case class such as "[sS]", and the classes are
        // joined and wrapped by runs of non-alphanumerics. "Secondary", "SECONDARY", "-secondary_"
        // and "se-con dary" therefore all match and require datasetType, while "secondaryX" does
        // not.
        var sortItem=new{type="object",additionalProperties=false,required=new[]{"source","field"},properties=sortProperties,
            @if=new{required=new[]{"source"},properties=new{source=new{pattern="^[^a-zA-Z0-9]*"+string.Join("[^a-zA-Z0-9]*",System.Linq.Enumerable.Select("secondary",c=>"["+c+char.ToUpperInvariant(c)+"]"))+"[^a-zA-Z0-9]*$"}}},
            then=new{required=new[]{"datasetType"},properties=new{datasetType=RequiredText("Required secondary dataset type.")}}};
        // For where, a present source selects the criterion rules. Otherwise oneOf over the three
        // Group branches demands exactly one of all, any or not.
        return new Dictionary<string, object> {
            ["assetQueryWhere"] = new { type = "object", additionalProperties = false, properties = branch, description = "Presence of source selects a criterion and ignores all/any/not. Otherwise exactly one all, any or not group is required; empty groups are accepted.",
                @if = new{required=new[]{"source"}}, then = new{required=new[]{"source","field","operator"},properties=criterion}, @else = new{oneOf = new object[]{
                Group("all", "any", "not"), Group("any", "all", "not"), Group("not", "all", "any")}} },
            ["assetQueryExpression"] = new{oneOf=new object[]{
                new{type="number",minimum=-decimal.MaxValue,maximum=decimal.MaxValue,description="Numeric literal representable by System.Decimal."},
                new{type="object",additionalProperties=false,properties=node,description="Presence of source selects a field reference and ignores op/args. Otherwise op and recursive args are required. Service supports add/subtract/multiply/divide/negate/abs/min/max; computed-to-computed references and operation arity are checked by the service.",
                    @if=new{required=new[]{"source"}},
                    then=new{required=new[]{"source","field"},properties=reference},
                    @else=new{required=new[]{"op","args"},properties=new{op=RequiredText("Numeric computed operation."),args=new{type="array",items=Reference("assetQueryExpression")}}}}}},
            ["assetQuerySort"] = new{oneOf=new object[]{
                sortItem,
                new{type="array",minItems=1,maxItems=1,items=sortItem}}}
        };
    }

    /// <summary>
    /// Group requires the named key and rejects the schema when either of the other two is present.
    /// For example, Group("any","all","not") passes {"any":[]} but fails {"any":[],"not":{}}. Only
    /// "not" takes a single nested where; all and any take arrays.
    /// </summary>
    private static object Group(string name,string other,string last)=>new{required=new[]{name},
        not=new{anyOf=new[]{new{required=new[]{other}},new{required=new[]{last}}}},properties=new Dictionary<string,object>{
            [name]=name=="not"?Reference("assetQueryWhere"):new{type="array",items=Reference("assetQueryWhere")}}};

    private static Dictionary<string,object> ReferenceProperties() => new() {
        ["source"]=RequiredText("Query field source; supported sources are resolved by the service."),
        ["field"]=RequiredText("Field name; resolved dynamically by the owning data source."),
        ["datasetType"]=OptionalText("Secondary dataset type."),
        ["datasetId"]=OptionalText("Secondary dataset ID."),
        ["table"]=OptionalText("Secondary table name.")};

    /// <summary>
    /// A dictionary is used because "$ref" cannot be an anonymous-type member name.
    /// </summary>
    private static object Reference(string name)=>new Dictionary<string,object>{["$ref"]="#/$defs/"+name};
    /// <summary>
    /// The pattern is unanchored, so it matches when at least one character falls outside the
    /// listed whitespace set. " a " passes, while "   " fails despite satisfying minLength.
    /// </summary>
    private static object RequiredText(string description)=>new{type="string",minLength=1,pattern="[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]",description=description};
    private static object OptionalText(string description)=>new{type=new[]{"string","null"},description=description+" Omitted, null or blank means absent."};
    private static object Projection()=>new{type="array",items=new{type="string"},description="Field names are trimmed; blank strings are dropped. Empty arrays are accepted."};
    /// <summary>
    /// Bounds are set to the Int32 range, so values outside what an int can hold fail validation.
    /// </summary>
    private static object Integer(int? value,string description)=>new{type=new[]{"integer","null"},minimum=int.MinValue,maximum=int.MaxValue,@default=value,description=description+" Omitted or null uses the default. Use a whole JSON integer without a decimal point or exponent."};
}
