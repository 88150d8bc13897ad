/*
 * One pump operation step: a time, the trip change applied, and its value.
 */
using System.ComponentModel;

namespace CyneTra.Core.Common;

public class PumpOpCurvePoint
{
    [DisplayName("Time")]
    public float X { get; set; }

    [DisplayName("Change")]
    public PumpOpTrip Trip { get; set; }

    [DisplayName("Value")]
    public float Y { get; set; }
}
