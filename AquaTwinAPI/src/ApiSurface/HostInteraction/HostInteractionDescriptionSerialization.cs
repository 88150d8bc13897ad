/*
 * Serializes host interaction elements and commands as a fixed set of properties by adding
 * converters that write anonymous projections instead of the full objects. WithoutDescriptions
 * copies the supplied options and adds both converters; the shared TargetOptions used for element
 * serialization is built from default options this way. On reading, each converter deserializes
 * with a copy of the options stripped of both converters, so the default deserializer fills the
 * whole type. Writing passes the same options on, so any nested element or command values are
 * projected too.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AquaTwinAPI.ApiSurface.HostInteraction;

internal static class HostInteractionDescriptionSerialization
{
    /// <summary>
    /// Built once and reused by every SerializeAuthorizationElement call.
    /// </summary>
    private static readonly JsonSerializerOptions TargetOptions = WithoutDescriptions(new JsonSerializerOptions());

    internal static JsonElement SerializeAuthorizationElement(HostInteractionElement element) =>
        JsonSerializer.SerializeToElement(element, TargetOptions);

    internal static JsonSerializerOptions WithoutDescriptions(JsonSerializerOptions options)
    {
        // Working on a copy leaves the caller's options unchanged; adding converters to options
        // that have already been used for serialization would throw.
        var coded = new JsonSerializerOptions(options);
        coded.Converters.Add(new ElementConverter());
        coded.Converters.Add(new CommandConverter());
        return coded;
    }

    private static JsonSerializerOptions ReadOptions(JsonSerializerOptions options)
    {
        var decoded = new JsonSerializerOptions(options);
        // Walks backwards so RemoveAt does not shift entries not yet checked; leaving either
        // converter in place would make Deserialize pick it again and recurse without end.
        for (var index = decoded.Converters.Count - 1; index >= 0; index--)
        {
            if (decoded.Converters[index] is ElementConverter or CommandConverter)
            {
                decoded.Converters.RemoveAt(index);
            }
        }

        return decoded;
    }

    private sealed class ElementConverter : JsonConverter<HostInteractionElement>
    {
        public override HostInteractionElement Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            JsonSerializer.Deserialize<HostInteractionElement>(ref reader, ReadOptions(options))!;

        /// <summary>
        /// Only the listed members are written, with names taken from the member names and the
        /// options' naming policy still applied.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, HostInteractionElement value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(
                writer,
                new
                {
                    value.ElementId,
                    value.DisplayName,
                    value.ElementType,
                    value.Mode,
                    value.IsEnabled,
                    value.IsVisible,
                    value.Value,
                    value.SupportedCommands,
                },
                options);
    }

    private sealed class CommandConverter : JsonConverter<HostInteractionCommand>
    {
        public override HostInteractionCommand Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            JsonSerializer.Deserialize<HostInteractionCommand>(ref reader, ReadOptions(options))!;

        public override void Write(Utf8JsonWriter writer, HostInteractionCommand value, JsonSerializerOptions options) =>
            JsonSerializer.Serialize(
                writer,
                new
                {
                    value.CommandId,
                    value.DisplayName,
                    value.RequiresConfirmation,
                },
                options);
    }
}
