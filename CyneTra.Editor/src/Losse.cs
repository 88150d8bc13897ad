/*
 * Groups entry, exit and average loss coefficients, a flap gate flag and a seepage rate, each
 * labelled for a property grid.
 */
using System.ComponentModel;

namespace CyneTra.Editor.SWMM;

public class Losse
{
    [DisplayName("Entry Loss Coeff.")]
    public double Kentry { get; set; }
    [DisplayName("Exit Loss Coeff.")]
    public double Kexit { get; set; }
    [DisplayName("Avg. Loss Coeff.")]
    public double Kavg { get; set; }
    [DisplayName("Flap Gate")]
    public bool Flap { get; set; }
    [DisplayName("Seepage Rate")]
    public double Seepage { get; set; }
}
