/*
 * Declares the contracts a bridge host implements: a catalog, invoking a named tool with JSON
 * arguments and cancellation, and clearing; the derived contract adds a progress callback.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
namespace CyneTra.ArcGISNative;

public interface IArcGisBridgeHost
{
    ArcGisBridgeCatalog Catalog();
    Task<ArcGisBridgeResult> InvokeAsync(string tool, JsonElement arguments, CancellationToken cancellationToken);
    Task ClearAsync();
}

public interface IArcGisBridgeProgressHost : IArcGisBridgeHost
{
    Task<ArcGisBridgeResult> InvokeAsync(string tool, JsonElement arguments, CancellationToken cancellationToken, Action<ArcGisNativeUpdate> update);
}
