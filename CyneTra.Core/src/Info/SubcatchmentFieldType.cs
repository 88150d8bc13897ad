/*
 * Default is 0; the five Connected_ kinds take 1 to 5.
 */
namespace CyneTra.Core.Info;

public enum SubcatchmentFieldType
{
    Default,
    Connected_Junction,
    Connected_Outfall,
    Connected_Divider,
    Connected_Storage,
    Connected_Raingage,
}
