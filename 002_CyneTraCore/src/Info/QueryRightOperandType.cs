using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CyneTra.Core.Info;

/// <summary>
/// StringEnumConverter serializes these by name. Value and Field must keep their spelling for saved
/// queries to load.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum QueryRightOperandType
{
    Value,
    Field,
    Constant = 2
}
