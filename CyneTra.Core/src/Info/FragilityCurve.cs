/*
 * Links a pipe or tank group name to a curve ID. The group is set in the constructor.
 */
using System.ComponentModel;

namespace CyneTra.Core.Info
{
    public class FragilityCurve
    {
        [DisplayName("Pipe Group")]
        public string Group { get; set; }

        [DisplayName("Curve ID")]
        public string Curve { get; set; }

        public FragilityCurve(string sGroup)
        {
            this.Group = sGroup;
        }
    }
}
