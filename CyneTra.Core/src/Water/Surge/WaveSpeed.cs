namespace CyneTra.Core.Water.Surge;

/// <summary>
/// The inputs of a surge model's wave speed calculator, kept with the model so the calculator
/// opens on the last values: the fluid's bulk modulus and specific gravity, the pipe wall's
/// elastic modulus, diameter, wall thickness and Poisson's ratio, and the pipe restraint
/// (0 anchored at the upstream end, 1 anchored throughout, 2 expansion joints throughout).
/// Moduli are in psi (US) or GPa (SI), lengths in inches (US) or mm (SI).
/// </summary>
public class WaveSpeed
{
    public double FluidBulkModulus { get; set; }
    public double SpecificGravity { get; set; } = 1.0;
    public double ElasticModulus { get; set; }
    public double Diameter { get; set; }
    public double WallThickness { get; set; }
    public double PoissonRatio { get; set; } = 0.3;
    public int Restraint { get; set; }
}
