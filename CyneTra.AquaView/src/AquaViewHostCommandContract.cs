/*
 * Reads fields from a parsed host command JSON object: the message type, an optional frame index,
 * and required recent-item ids or paths. The lenient getters return null when a field is absent or
 * of the wrong kind, while the Require methods throw InvalidOperationException.
 */
using System.Text.Json;

namespace CyneTra.AquaView;

public static class AquaViewHostCommandContract
{
    public static string? GetMessageType(JsonElement root)
    {
        return TryGetString(root, "type");
    }

    /// <summary>
    /// With allowString set, a string such as "12" is parsed with int.TryParse, and a non-numeric
    /// string gives null. A number that isn't a whole Int32, such as 3.5, also gives null, as does
    /// an absent frameIndex.
    /// </summary>
    public static int? TryGetFrameIndex(JsonElement root, bool allowString = false)
    {
        if (!root.TryGetProperty("frameIndex", out var frameElement))
        {
            return null;
        }

        if (allowString && frameElement.ValueKind == JsonValueKind.String)
        {
            return int.TryParse(frameElement.GetString(), out var parsed)
                ? parsed
                : null;
        }

        return frameElement.TryGetInt32(out var frameIndex)
            ? frameIndex
            : null;
    }

    public static string RequireRecentItemId(JsonElement root)
    {
        var id = TryGetString(root, "id");

        if (string.IsNullOrWhiteSpace(id))
        {
            throw new InvalidOperationException("Recent item id was not provided.");
        }

        return id;
    }

    /// <summary>
    /// The label only shapes the error text, so "Flood" gives "Flood path was not provided.". The
    /// returned path is trimmed, unlike the id from RequireRecentItemId.
    /// </summary>
    public static string RequirePath(JsonElement root, string label)
    {
        var path = TryGetString(root, "path");

        if (string.IsNullOrWhiteSpace(path))
        {
            throw new InvalidOperationException($"{label} path was not provided.");
        }

        return path.Trim();
    }

    public static string? TryGetString(JsonElement root, string propertyName)
    {
        return root.TryGetProperty(propertyName, out var element) &&
               element.ValueKind == JsonValueKind.String
            ? element.GetString()
            : null;
    }

    /// <summary>
    /// Unlike TryGetString, this returns the raw JSON text of any non-null value. An object or a
    /// number comes back in its serialized form, such as {"a":1} or 42, and a string keeps its
    /// quotes.
    /// </summary>
    public static string? TryGetRawPropertyText(JsonElement root, string propertyName)
    {
        return root.TryGetProperty(propertyName, out var element) &&
               element.ValueKind is not JsonValueKind.Null and not JsonValueKind.Undefined
            ? element.GetRawText()
            : null;
    }
}
