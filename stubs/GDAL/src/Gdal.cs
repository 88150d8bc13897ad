// Stand-in for GDAL's C# bindings (OSGeo.GDAL) and MaxRev.Gdal.Core (which sets up GDAL's native
// libraries): there are no native libraries to set up here.
namespace OSGeo.GDAL
{
    /// <summary>The code names this namespace in a using line only.</summary>
    public static class Gdal
    {
    }
}

namespace MaxRev.Gdal.Core
{
    public static class GdalBase
    {
        /// <summary>Sets up the GDAL drivers; the stand-in has none to set up.</summary>
        public static void ConfigureAll()
        {
        }
    }
}

namespace MaxRev.Gdal.Core.Contracts
{
    /// <summary>The code names this namespace in a using line only.</summary>
    public static class GdalContracts
    {
    }
}
