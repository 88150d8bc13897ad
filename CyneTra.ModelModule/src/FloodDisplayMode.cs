/*
 * Ways flood results can be shown: 2D or 3D polygons, raster, or flow.
 */
namespace CyneTra.ModelModule
{
	internal enum FloodDisplayMode
	{
		Polygon2d,
		Polygon3d,
		Raster,
		Flow
	}
}
