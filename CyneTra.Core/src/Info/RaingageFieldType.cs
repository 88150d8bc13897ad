/*
 * Default is 0; Connected_Subcatchment is 1, the only other field type.
 */
namespace CyneTra.Core.Info;

public enum RaingageFieldType
{
    Default,
    Connected_Subcatchment
}
