using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace CyneTra.Core.Info;

/// <summary>
/// StringEnumConverter serializes these by name. Unknown is 0, so a value that is never set reads
/// as Unknown. None and Unspecified are Unknown too; the line order keeps the printed names under Mono.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum QueryValueType
{
    None = Unknown,
    Unknown = 0,
    Unspecified = Unknown,
    String = 1,
    StringType = String,
    Text = String,
    Number = 2,
    Numeric = Number,
    DateTime,
    Datetime = DateTime,
    Date = 4,
    Time,
    Bool = Boolean,
    Boolean = 6,
    BooleanType = Boolean,
    DateOnly = 9,
    Enum = 10,
    TimeOnly = 15
}
