/*
 * Holds the immutable outcome of one server start attempt. It is built only through the four
 * factories, which keeps status, message and category consistent: successes carry no message and
 * category None, and PortInUse always pairs with PortCollision.
 */
namespace CyneTra.Mcp.Server;

/// <summary>
/// What one TryStartAsync call came to, with the endpoint URL and, on failure, a message and its
/// coarse category.
/// </summary>
public sealed class McpServerStartResult
{
    private McpServerStartResult(
        McpServerStartStatus status,
        string url,
        string? errorMessage,
        McpServerStartFailureCategory failureCategory)
    {
        Status = status;
        Url = url;
        ErrorMessage = errorMessage;
        FailureCategory = failureCategory;
    }

    public McpServerStartStatus Status { get; }

    public string Url { get; }

    public string? ErrorMessage { get; }

    public McpServerStartFailureCategory FailureCategory { get; }

    /// <summary>
    /// AlreadyRunning counts as success, so callers treat a server started earlier the same as one
    /// started now. PortInUse and Failed are the failures.
    /// </summary>
    public bool IsSuccess => Status is McpServerStartStatus.Started or McpServerStartStatus.AlreadyRunning;

    public static McpServerStartResult Started(string url) =>
        new(McpServerStartStatus.Started, url, null, McpServerStartFailureCategory.None);

    public static McpServerStartResult AlreadyRunning(string url) =>
        new(McpServerStartStatus.AlreadyRunning, url, null, McpServerStartFailureCategory.None);

    public static McpServerStartResult PortInUse(string url, string errorMessage) =>
        new(McpServerStartStatus.PortInUse, url, errorMessage, McpServerStartFailureCategory.PortCollision);

    public static McpServerStartResult Failed(
        string url,
        string errorMessage,
        McpServerStartFailureCategory failureCategory) =>
        new(McpServerStartStatus.Failed, url, errorMessage, failureCategory);
}
