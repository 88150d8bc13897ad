/*
 * Ties a junction's asset ID to a demand-change curve ID; both are plain strings with no
 * initializer, so each starts null.
 */
using CyneTra.Editor;

using System.ComponentModel;

namespace CyneTra.Core.Water.Surge
{
    public class OperationDemand
    {
        [Category("ID"), DisplayName("Junction ID"), Browsable(false)]
        public string AssetID { get; set; }

        [Category("Demand Changes"), DisplayName("Demand Changes Curve ID")
            , TypeConverter(typeof(BaseStringConverter))]
        public string CurveID { get; set; }
    }
}
