namespace CyneTra.Core.Info;

/// <summary>Settings of the tractive stress design of sewer conduits: the design shear stress (lb/ft2 or Pa) a conduit should reach.</summary>
public class TractiveForceDesignInfo
{
    public double DefaultStress { get; set; } = 0.25;
}
