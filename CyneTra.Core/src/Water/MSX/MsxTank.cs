namespace CyneTra.Core.Water.MSX
{
    /// <summary>
    /// The reader never sets Description here, unlike pipe rows.
    /// </summary>
    public class MsxTank
    {
        public MsxExpressFormat Format { get; set; }
        public string SpecieId { get; set; }

        /// <summary>
        /// the expression for the equilibrium condition or reaction rate of change of a species in a tank.
        /// </summary>
        public string Exppression { get; set; }
        public string Description { get; set; }
    }
}
