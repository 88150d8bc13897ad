/*
 * Holds a pair of pressure values, one from before an event and one from after it.
 */
namespace CyneTra.ModelModule
{
    public class EventPressure
    {
        #region Public Properties

        public double PreEventPressure { get; set; }

        public double PostEventPressure { get; set; }

        #endregion
    }
}
