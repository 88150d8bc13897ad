namespace CyneTra.Core.Info;

/// <summary>Kind of a 2D mesh wall line: a wall, a transverse structure or a roadway.</summary>
public enum WallType { Wall, Transverse, Roadway }

public enum RoadSurfaceType { Paved, Gravel }

/// <summary>How the 2D area's initial condition is given: a water depth or a water surface elevation.</summary>
public enum TwoDInitCondition { Depth, Elevation }
