/*
 * Wraps a raw WebView message string. Capture returns null for a null, empty or whitespace
 * payload, so such messages are never wrapped.
 */
namespace CyneTra.AquaView;

internal sealed record QueuedWebViewMessage(string Json)
{
    public static QueuedWebViewMessage? Capture(Func<string> readMessage)
    {
        var payload = readMessage();
        return string.IsNullOrWhiteSpace(payload)
            ? null
            : new QueuedWebViewMessage(payload);
    }
}
