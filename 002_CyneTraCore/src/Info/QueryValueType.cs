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
    Date,
    Time,
    Boolean
}
