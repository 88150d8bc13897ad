namespace CyneTra.Core.SWMM;

/// <summary>The subsurface (groundwater) method of a SWMM simulation.</summary>
public enum SubsurfaceHydrology { EPASWMM, GreenAmpt }
