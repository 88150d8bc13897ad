namespace CyneTra.Core.Water;

/// <summary>The UnitInfos slot of a water output value's unit (the WaterUnitCat order).</summary>
public enum UnitIndex { DEMAND, FLOW, VOLUME }
