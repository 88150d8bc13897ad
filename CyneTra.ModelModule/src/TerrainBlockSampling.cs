/*
 * Reads an elevation from a 2-D grid at fractional local coordinates, either from the cell under
 * the point or by bilinear blending of the four surrounding cells. When that fails, it searches
 * outward in growing squares for the nearest cell holding a usable value. TrySampleOrRepair is the
 * entry point, and both paths read cells through TryGetArrayValue, so every accepted value,
 * including an interpolated one, passes the same -500 to 10000 range check.
 */
using System;
using System.Collections.Generic;

namespace CyneTra.ModelModule
{
    internal static class TerrainBlockSampling
    {
        /// <summary>
        /// Both bounds are inclusive, and a value outside them, such as -9999, counts as missing
        /// rather than as terrain.
        /// </summary>
        private const double MinReasonableElevationMeters = -500.0;
        private const double MaxReasonableElevationMeters = 10000.0;

        /// <summary>
        /// Returns false only when the direct sample fails and no usable cell lies within
        /// maxRepairRadius of the rounded point, and elevation is then 0.
        /// </summary>
        public static bool TrySampleOrRepair(
            Array dataArray,
            double localX,
            double localY,
            bool bilinear,
            int blockWidth,
            int blockHeight,
            int maxRepairRadius,
            out double elevation)
        {
            if (TrySample(dataArray, localX, localY, bilinear, blockWidth, blockHeight, out elevation))
            {
                return true;
            }

            return TryRepairFromNearestValid(
                dataArray,
                localX,
                localY,
                blockWidth,
                blockHeight,
                maxRepairRadius,
                out elevation);
        }

        private static bool TrySample(
            Array dataArray,
            double localX,
            double localY,
            bool bilinear,
            int blockWidth,
            int blockHeight,
            out double elevation)
        {
            elevation = 0.0;
            // The cell is picked by flooring, not rounding, so localX 2.9 reads column 2, while
            // -0.1 becomes -1 and fails the bounds check.
            int x0 = (int)Math.Floor(localX);
            int y0 = (int)Math.Floor(localY);

            if (bilinear)
            {
                int x1 = x0 + 1;
                int y1 = y0 + 1;

                // All four corners must be inside, so a point in the last row or column fails here
                // even when it lies exactly on a valid cell, and the caller falls back to repair.
                if (!IsInside(x0, y0, blockWidth, blockHeight) ||
                    !IsInside(x1, y0, blockWidth, blockHeight) ||
                    !IsInside(x0, y1, blockWidth, blockHeight) ||
                    !IsInside(x1, y1, blockWidth, blockHeight))
                {
                    return false;
                }

                if (!TryGetArrayValue(dataArray, x0, y0, out double topLeft) ||
                    !TryGetArrayValue(dataArray, x1, y0, out double topRight) ||
                    !TryGetArrayValue(dataArray, x0, y1, out double bottomLeft) ||
                    !TryGetArrayValue(dataArray, x1, y1, out double bottomRight))
                {
                    return false;
                }

                // For example, localX 2.25 and localY 3.5 give fracX 0.25 and fracY 0.5, so the
                // result is a quarter of the way along each row and halfway between the two rows.
                double fracX = localX - x0;
                double fracY = localY - y0;
                double topInterpolation = topLeft + (topRight - topLeft) * fracX;
                double bottomInterpolation = bottomLeft + (bottomRight - bottomLeft) * fracX;
                elevation = topInterpolation + (bottomInterpolation - topInterpolation) * fracY;
                return IsReasonableElevation(elevation);
            }

            return IsInside(x0, y0, blockWidth, blockHeight) &&
                TryGetArrayValue(dataArray, x0, y0, out elevation);
        }

        private static bool TryRepairFromNearestValid(
            Array dataArray,
            double localX,
            double localY,
            int blockWidth,
            int blockHeight,
            int maxRepairRadius,
            out double elevation)
        {
            elevation = 0.0;
            // The center is the nearest cell, with halves rounded away from zero, so 2.5 centers
            // on 3 and -2.5 on -3.
            int centerX = (int)Math.Round(localX, MidpointRounding.AwayFromZero);
            int centerY = (int)Math.Round(localY, MidpointRounding.AwayFromZero);

            // Each radius rescans the whole square, including the center and the cells already
            // tried at smaller radii, and a maxRepairRadius below 1 skips the search entirely.
            for (int radius = 1; radius <= maxRepairRadius; radius++)
            {
                foreach (var candidate in EnumerateCandidates(centerX, centerY, radius, blockWidth, blockHeight))
                {
                    int x = candidate.x;
                    int y = candidate.y;
                    if (TryGetArrayValue(dataArray, x, y, out elevation))
                    {
                        return true;
                    }
                }
            }

            elevation = 0.0;
            return false;
        }

        /// <summary>
        /// Lists the in-bounds cells of the square of side 2*radius+1 around the center, nearest
        /// first by squared distance; List.Sort is not stable, so cells at equal distance come in
        /// no fixed order.
        /// </summary>
        private static IEnumerable<(int x, int y)> EnumerateCandidates(
            int centerX,
            int centerY,
            int radius,
            int width,
            int height)
        {
            var candidates = new List<(int x, int y, double distance)>();
            for (int y = centerY - radius; y <= centerY + radius; y++)
            {
                for (int x = centerX - radius; x <= centerX + radius; x++)
                {
                    if (!IsInside(x, y, width, height))
                    {
                        continue;
                    }

                    double dx = x - centerX;
                    double dy = y - centerY;
                    candidates.Add((x, y, dx * dx + dy * dy));
                }
            }

            candidates.Sort((a, b) => a.distance.CompareTo(b.distance));
            foreach (var candidate in candidates)
            {
                yield return (candidate.x, candidate.y);
            }
        }

        private static bool IsInside(int x, int y, int width, int height)
        {
            return x >= 0 && y >= 0 && x < width && y < height;
        }

        private static bool TryGetArrayValue(Array data, int x, int y, out double value)
        {
            value = 0.0;
            try
            {
                // The first index is x, and a non-2-D array, an out-of-range index or a value that
                // cannot be converted throws here and is reported as false.
                object raw = data.GetValue(x, y);
                if (raw == null || raw == DBNull.Value)
                {
                    return false;
                }

                value = Convert.ToDouble(raw);
                return IsReasonableElevation(value);
            }
            catch
            {
                return false;
            }
        }

        private static bool IsReasonableElevation(double elevation)
        {
            return !double.IsNaN(elevation) &&
                !double.IsInfinity(elevation) &&
                elevation >= MinReasonableElevationMeters &&
                elevation <= MaxReasonableElevationMeters;
        }
    }
}
