using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace CyneTra.Core.Info;

/// <summary>
/// StringEnumConverter serializes these by name. Unknown is 0, so a value that is never set reads
/// as Unknown.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum QueryValueType
{
    Unknown,
    String,
    Number,
    DateTime,
    Datetime = DateTime,
    Date = 4,
    Time,
    Boolean,
    Bool = 7,
    BooleanType = 8,
    DateOnly = 9,
    Enum = 10,
    None = 11,
    Numeric = 12,
    StringType = 13,
    Text = 14,
    TimeOnly = 15,
    Unspecified = 16
}
