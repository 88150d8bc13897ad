/*
 * ID is 0 and the default label; Flow is 1.
 */
namespace CyneTra.Core.UDF;

public enum HydrantLabelField
{
    ID,
    Flow
}
