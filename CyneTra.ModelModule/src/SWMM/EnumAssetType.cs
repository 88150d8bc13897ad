using CyneTra.Core.Common;

namespace CyneTra.ModelModule.SWMM
{
    /// <summary>
    /// The legacy sewer tables the ArcMap sewer import reads, numbered as the SWMM asset types
    /// whose info tables and objects they fill: sewer manholes become junctions, hydraulic
    /// manholes outfalls and wet wells storage units.
    /// </summary>
    public enum EnumAssetType
    {
        MAN_SEW = SewerAssetType.Manhole,
        MAN_HYD = SewerAssetType.Outfall,
        WETWELL = SewerAssetType.Storage,
        PUMP = SewerAssetType.Pump,
        PIPE = SewerAssetType.Conduit
    }
}
