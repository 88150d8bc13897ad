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
    StringType = String,
    Text = String,
    String = 1,
    Numeric = Number,
    Number = 2,
    DateTime,
    Datetime = DateTime,
    Date = 4,
    Time,
    Boolean,
    Bool = Boolean,
    BooleanType = Boolean,
    DateOnly = 9,
    Enum = 10,
    None = 11,
    TimeOnly = 15,
    Unspecified = 16
}
