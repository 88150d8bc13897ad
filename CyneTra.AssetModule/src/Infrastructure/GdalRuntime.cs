using MaxRev.Gdal.Core;

namespace CyneTra.AssetModule.Infrastructure;

/// <summary>
/// Sets up GDAL's drivers once per process, before the first OGR call.
/// </summary>
public static class GdalRuntime
{
    private static readonly object SyncRoot = new();
    private static bool _configured;

    public static void EnsureConfigured()
    {
        lock (SyncRoot)
        {
            if (_configured)
                return;
            GdalBase.ConfigureAll();
            _configured = true;
        }
    }
}
