/*
 * Group 0 or Condition 1, written to JSON as names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CyneTra.Core.Info;

[JsonConverter(typeof(StringEnumConverter))]
public enum QueryExpressionType
{
    Group,
    Condition,
}
