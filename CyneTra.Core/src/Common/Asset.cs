/*
 * Maps a water asset type to its display name, one of junction, tank, reservoir, pump, valve or
 * pipe.
 */
namespace CyneTra.Core.Common;

public class Asset
{
    public static string GetAssetName(WaterAssetType nType)
    {
        string sName = "";
        switch (nType)
        {
            case WaterAssetType.Junction:
                sName = "Junction";
                break;
            case WaterAssetType.Tank:
                sName = "Tank";
                break;
            case WaterAssetType.Reservoir:
                sName = "Reservoir";
                break;
            case WaterAssetType.Pump:
                sName = "Pump";
                break;
            case WaterAssetType.Valve:
                sName = "Valve";
                break;
            case WaterAssetType.Pipe:
                sName = "Pipe";
                break;
            // Any other enum value yields an empty string rather than an exception, so callers
            // should check for empty.
            default:
                break;
        }

        return sName;
    }
}
