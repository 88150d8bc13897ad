/*
 * Holds seven settable double coefficients, each with a default value that a new instance keeps
 * until a caller overwrites it.
 */
namespace CyneTra.ModelModule.SWMM
{
    public class PeakingParameter
    {
        public double PF_K { get; set; } = 2.4;
        public double PF_P { get; set; } = 0.89;
        public double PF_A { get; set; } = 14;
        public double PF_B { get; set; } = 4;
        public double PF_C { get; set; } = 0.5;
        public double PF_D { get; set; } = 1;
        public double PF_E { get; set; } = 1;
    }
}
