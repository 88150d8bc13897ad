namespace CyneTra.Core.Info;

/// <summary>
/// Values follow declaration order, starting with WithinDistance at 0.
/// </summary>
public enum CustomerSelectMethod
{
    WithinDistance,
    LateralLayer,
    PipeIDField
}
