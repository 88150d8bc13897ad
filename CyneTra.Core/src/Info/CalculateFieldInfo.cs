/*
 * Plain settings container for a field calculation: the operation, the value to apply, and two
 * flags, with IsNumaric starting true and IsDouble false. It holds no logic, so whatever applies
 * the operation must read all four together.
 */
using Newtonsoft.Json;

namespace CyneTra.Core.Info
{
    public class CalculateFieldInfo
    {
        /// <summary>
        /// Calculation operation type
        /// </summary>
        public CalculateFieldOperation FieldOperation { get; set; }
        /// <summary>
        /// Calculation value
        /// </summary>
        public object CalculateValue { get; set; }
        /// <summary>
        /// Is caculation value numberic
        /// </summary>
        public bool IsNumaric { get; set; } = true;
        /// <summary>
        /// Calculation value is source value times calculation value if this propery is true
        /// </summary>
        public bool IsDouble { get; set; } = false;
    }
}
