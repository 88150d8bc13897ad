namespace CyneTra.Core.Common;

/// <summary>The change at a step of a pump operation schedule: a speed ratio, or a trip (the pump stops).</summary>
public enum PumpOpTrip { SpeedRatio, Trip }
