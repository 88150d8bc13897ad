using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CyneTra.Core.Info;

/// <summary>
/// StringEnumConverter serializes these by name. Value and Field must keep their spelling for saved
/// queries to load. Constant is the constant operand, Value; the line order keeps the printed name Value under Mono.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum QueryRightOperandType
{
    Constant = Value,
    Value = 0,
    Field
}
