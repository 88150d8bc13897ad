/*
 * Editor modes 0 to 3, written to JSON by name through StringEnumConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CyneTra.Core.Info;

[JsonConverter(typeof(StringEnumConverter))]
public enum QueryEditorMode
{
    Basic,
    Advanced,
    Builder = 2,
    Visual = 3
}
