namespace CyneTra.Core.License;

/// <summary>
/// Values follow declaration order. Each Pro or 2D variant sits directly after its base product,
/// for example Water at 2 and Water_Pro at 3.
/// </summary>
public enum ProductType
{
    Asset,
    Asset_Pro,
    Water,
    Water_Pro,
    Sewer,
    Sewer_2D,
    Surge
}
