/*
 * Defines the argument contract for the contour map action: a JSON schema published with the
 * capability, and builders for the structured validation errors that the request parser returns.
 * The schema's patterns and descriptions mirror the parser's rules, so the two must be kept in
 * step: scope tokens are matched without trimming, ID aliases are read first-present, and field
 * names come from the contour service's supported list. Each error builder reads the offending
 * property's raw JSON text, so callers must only use one when that property is present.
 */
namespace AquaTwinAPI.Domain.Water;

using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using CyneTra.ModelModule.ContourMap;

public static class ContourMapActionArguments
{
    /// <summary>
    /// Matches only junctionIds or junctions, in any letter case. The trailing (?![\s\S]) rejects
    /// the final newline that a bare $ would still accept, so "junctions\n" fails.
    /// </summary>
    private const string ExplicitIdsScopePattern = "^(?:[jJ][uU][nN][cC][tT][iI][oO][nN][iI][dD][sS]|[jJ][uU][nN][cC][tT][iI][oO][nN][sS])$(?![\\s\\S])";
    /// <summary>
    /// Uses the same anchoring over all four scope tokens. No whitespace is allowed, which matches
    /// the untrimmed comparison the parser performs.
    /// </summary>
    private const string ScopePattern = "^(?:[aA][lL][lL]|[sS][eE][lL][eE][cC][tT][iI][oO][nN]|[jJ][uU][nN][cC][tT][iI][oO][nN][iI][dD][sS]|[jJ][uU][nN][cC][tT][iI][oO][nN][sS])$(?![\\s\\S])";
    /// <summary>
    /// GetProperty throws when field is absent. The parser only calls this after reading nonblank
    /// field text, which implies the property exists. Expected lists the supported names as they
    /// are at the time of the call.
    /// </summary>
    internal static ArgumentValidationError FieldFailure(JsonElement arguments, string message) => new()
    {
        Code = "invalidValue",
        Path = "arguments.field",
        Expected = $"native field: {string.Join(", ", CyneTra.ModelModule.ContourMap.ContourMapService.SupportedFields)}",
        Actual = arguments.GetProperty("field").GetRawText(),
        Message = message,
        Hint = "Use a current ContourMapService SupportedFields name; nonblank text is trimmed and resolved case-insensitively by that existing owner. Omit/null/blank for native defaults."
    };
    /// <summary>
    /// Only reached when scope was supplied, because an omitted scope becomes all and is valid, so
    /// reading its raw text does not throw.
    /// </summary>
    internal static ArgumentValidationError ScopeFailure(JsonElement arguments) => new()
    {
        Code = "invalidValue",
        Path = "arguments.scope",
        Expected = "all, selection, junctionIds, or junctions (case-insensitive, no trimming)",
        Actual = arguments.GetProperty("scope").GetRawText(),
        Message = "scope must be all, selection, or junctionIds.",
        Hint = "Use one supported scope token without surrounding whitespace. Omit scope to use all; supplied null/blank is not omission."
    };
    /// <summary>
    /// A null selectedName means no alias was present: code missing, path arguments.junctionIds,
    /// Actual "missing". Otherwise the named alias was present but kept no IDs. For ids [" "] the
    /// result is code empty, path arguments.ids, and Actual is its raw text [" "].
    /// </summary>
    internal static ArgumentValidationError IdsFailure(JsonElement arguments, string? selectedName) => new()
    {
        Code = selectedName == null ? "missing" : "empty",
        Path = $"arguments.{selectedName ?? "junctionIds"}",
        Expected = "at least one retained nonblank converted junction ID for junctionIds scope",
        Actual = selectedName == null ? "missing" : arguments.GetProperty(selectedName).GetRawText(),
        Message = "junctionIds is required when scope is junctionIds.",
        Hint = "Supply junctionIds, junctionIDList or ids that retains at least one ID. The first present alias shadows later ones, including null/blank/empty values; native membership remains unchanged."
    };
    /// <summary>
    /// Shared text for the three ID aliases; each caller puts its own precedence sentence in front.
    /// </summary>
    private static string IdDescription(string precedence) => precedence+" Arrays convert each member through string contents or JSON ToString; scalar values convert to one candidate ID the same way. Null/blank/whitespace candidates are dropped; retained text is trimmed, order/duplicates/spelling retained. Empty is allowed unless scope selects junctionIds. IDs for other scopes are still parsed and passed through, with native scope/membership/point filtering unchanged.";
    public static JsonElement Schema { get; } = JsonSerializer.SerializeToElement(new
    {
        properties=new Dictionary<string,object?>(StringComparer.Ordinal)
        {
            ["field"]=new{description="Optional first-present JSON text conversion: strings use contents, all other kinds use JsonElement.ToString. Missing/null/blank/whitespace defers to the native registry field, then Pressure fallback. Nonblank text must resolve through actual ContourMapService.TryResolveField (trimmed, case-insensitive); current SupportedFields: "+string.Join(", ",CyneTra.ModelModule.ContourMap.ContourMapService.SupportedFields)+". Native field meaning/output values are not reimplemented here."},
            ["scope"]=new{type="string",pattern=ScopePattern,@default="all",description="Optional; omission defaults all. Existing JSON text conversion precedes exact case-insensitive all/selection/junctionIds/junctions matching WITHOUT trimming. Supplied null/blank/padded text rejects. junctions normalizes to junctionIds; native current selection belongs to the runner."},
            ["junctionIds"]=new{description=IdDescription("Preferred first-present alias; its presence shadows junctionIDList and ids, including null/blank/empty values.")},
            ["junctionIDList"]=new{description=IdDescription("Used only when junctionIds is absent; its presence shadows ids even when null/blank/empty.")},
            ["ids"]=new{description=IdDescription("Used only when junctionIds and junctionIDList are absent.")},
            ["persistField"]=new{@default=true,description="Actual JSON Boolean or bool.TryParse text; missing/null/unparseable text/numbers/objects default true. No numeric Boolean conversion or value-wrapper unwrapping. Passed to the existing contour service; field persistence/output behavior stays native-owned."}
        },
        additionalProperties=true,
        oneOf=new object[]
        {
            new
            {
                // The only oneOf entry is an if/then. When scope is present and matches the
                // explicit-ID tokens, at least one ID alias must be present. For any other scope
                // the if fails, the entry passes, and no alias is required.
                @if=new{type="object",required=new[]{"scope"},properties=new{scope=new{type="string",pattern=ExplicitIdsScopePattern}}},
                then=new{anyOf=new object[]{new{required=new[]{"junctionIds"}},new{required=new[]{"junctionIDList"}},new{required=new[]{"ids"}}},description="At least one ID alias must be present, and the effective first-present alias must produce retained nonblank IDs after existing conversion/filtering. Supplied null/blank/empty canonical values shadow other aliases; dynamic conversion/membership remains parser/native-owned."}
            }
        },
        description="All root shapes are accepted by existing optional readers; nonobjects use field/default scope all, empty IDs and persistField=true. This flat six-field envelope uses exact-case names, ignored extras and last exact duplicates. Existing failures occur field resolution, then scope, then required retained IDs; no new array-only/string-only ID restriction or numeric/finite policy. Preview without a runner blocks before parsing; Run authorization precedes parsing. Native license/model/map readiness, registry defaults, selection, valid-point filtering, frozen-point/output approval binding, 3D tool choice and output creation remain authoritative."
    });
}
