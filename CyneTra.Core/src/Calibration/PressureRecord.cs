/*
 * One pressure reading at a node, pairing the field measurement with the calibrated model pressure
 * for grid display.
 */
using System.ComponentModel;

namespace CyneTra.Core.Calibration;

public class PressureRecord
{
    [DisplayName("Residual Hydrant ID")]
    public string NodeID { get; set; }

    [DisplayName("Pressure (Field)")]
    public double Measurement { get; set; }

    [DisplayName("Pressure (Calibrated)")]
    public double Model { get; set; }
}
