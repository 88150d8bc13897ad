/*
 * Legend label choices: ID is 0 and the default, Description 1, AssetDescriptionId 2.
 */
namespace CyneTra.Core.Info;

public enum GraphLegendLabelField
{
    ID,
    Description,
    AssetDescriptionId = 2
}
