/*
 * Turns numeric axis values of a DevExpress chart into status labels: 3 shows as Open, 2 as
 * Closed, and any other value gets an empty label.
 */
using DevExpress.XtraCharts;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule
{
    public class StatusAxisLabelTextFormatter : IAxisLabelFormatter
    {
        #region Implements IAxisLabelFormatter

        public string Format(double value)
        {
            if (value == 3)
            {
                return "Open";
            }
            else if (value == 2)
            {
                return "Closed";
            }
            else
            {
                return "";
            }
        }

        public string GetAxisLabelText(object axisValue)
        {
            // The boxed axis value is converted with DBObj2Dbl, then goes through the same 3 and 2
            // comparisons as Format.
            if (axisValue.DBObj2Dbl() == 3)
            {
                return "Open";
            }
            else if (axisValue.DBObj2Dbl() == 2)
            {
                return "Closed";
            }
            else
            {
                return "";
            }
        }

        #endregion
    }
}
