namespace CyneTra.Core.Water.MSX
{
    /// <summary>
    /// Any format word other than EQUIL or RATE is read as Formula.
    /// </summary>
    public class MsxPipe
    {
        public MsxExpressFormat Format { get; set; }
        public string SpecieId { get; set; }

        /// <summary>
        /// the expression for the equilibrium condition or reaction rate of change of a species in a pipe.
        /// </summary>
        public string Exppression { get; set; }
        public string Description { get; set; }
    }
}
