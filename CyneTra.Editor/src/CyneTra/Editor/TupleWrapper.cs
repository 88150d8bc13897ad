/*
 * Wraps a min/max/average triple so that a PropertyGrid shows it as an expandable, read-only
 * object. The ExpandableObjectConverter attribute provides the expansion.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace CyneTra.Editor
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class TupleWrapper
    {
        [Category("Values")]
        [DisplayName("Min")]
        [ReadOnly(true)]
        public double Min { get; set; }

        [Category("Values")]
        [DisplayName("Max")]
        [ReadOnly(true)]
        public double Max { get; set; }

        [Category("Values")]
        [DisplayName("Avg")]
        [ReadOnly(true)]
        public double Avg { get; set; }

        public TupleWrapper(double min, double max, double avg)
        {
            Min = min;
            Max = max;
            Avg = avg;
        }

        /// <summary>
        /// The collapsed row shows all three values with two decimals. For example, (1, 2.5, 1.75)
        /// displays as "Min: 1.00, Max: 2.50, Avg: 1.75".
        /// </summary>
        public override string ToString()
        {
            return $"Min: {Min:F2}, Max: {Max:F2}, Avg: {Avg:F2}";
        }
    }
}
