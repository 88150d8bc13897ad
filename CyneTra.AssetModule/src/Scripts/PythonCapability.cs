namespace CyneTra.AssetModule.Scripts;

/// <summary>
/// Production external-request capability metadata.
/// </summary>
internal sealed record PythonCapability(string Id, string Description);
