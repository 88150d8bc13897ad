/*
 * Reads single fields from a parsed JSON message object. Optional values that are absent or of the
 * wrong kind come back as null, and required values that are missing throw
 * InvalidOperationException.
 */
using System.Text.Json;

namespace CyneTra.AquaView;

public static class AquaViewHostCommandContract
{
    public static string GetMessageType(JsonElement root)
    {
        return TryGetString(root, "type");
    }

    /// <summary>
    /// Returns null when frameIndex is absent or is not a whole number in Int32 range, so 2.5 gives
    /// null. With allowString, a string that int.TryParse rejects also gives null, and "12" gives
    /// 12. Without allowString, a string value reaches TryGetInt32, which throws for non-number
    /// kinds.
    /// </summary>
    public static int? TryGetFrameIndex(JsonElement root, bool allowString = false)
    {
        if (!root.TryGetProperty("frameIndex", out var element))
        {
            return null;
        }

        if (allowString && element.ValueKind == JsonValueKind.String)
        {
            return int.TryParse(element.GetString(), out var parsed) ? parsed : null;
        }

        return element.TryGetInt32(out var value) ? value : null;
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

    public static string RequirePath(JsonElement root, string label)
    {
        var path = TryGetString(root, "path");
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new InvalidOperationException($"{label} path was not provided.");
        }

        // Only the path is trimmed; the recent item id is returned exactly as read.
        return path.Trim();
    }

    public static string? TryGetString(JsonElement root, string propertyName)
    {
        return root.TryGetProperty(propertyName, out var element) && element.ValueKind == JsonValueKind.String
            ? element.GetString()
            : null;
    }

    /// <summary>
    /// Returns the value's exact JSON source text, so a string keeps its quotes and an object comes
    /// back in full. A missing property or a JSON null gives null.
    /// </summary>
    public static string? TryGetRawPropertyText(JsonElement root, string propertyName)
    {
        if (!root.TryGetProperty(propertyName, out var element) ||
            element.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
        {
            return null;
        }

        return element.GetRawText();
    }
}
