namespace CyneTra.Core.Info;

/// <summary>
/// Node is 0, so it is the default symbology target.
/// </summary>
public enum SymbologyType
{
    Node,
    Link,
    Subcatchment
}
