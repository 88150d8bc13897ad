/*
 * Picks the frame a flood viewer opens on: the requested frame if any cell has water, otherwise
 * the first wet frame after it, falling back to the requested frame when none is found. Frames
 * load one at a time through the caller's async callback, so the scan stops at the first hit.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CyneTra.ModelModule
{
    public sealed record FloodViewerStartupFrameSelection(
        int FrameIndex,
        FloodFrameValues Frame);

    public static class FloodViewerStartupFrameSelector
    {
        public static async Task<FloodViewerStartupFrameSelection> ResolveAsync(
            int requestedFrameIndex,
            int totalTimesteps,
            Func<int, CancellationToken, Task<FloodFrameValues>> ensureFrameReadyAsync,
            CancellationToken cancellationToken,
            Func<bool>? canContinueSearching = null)
        {
            var firstFrame = await ensureFrameReadyAsync(requestedFrameIndex, cancellationToken);
            if (HasWetDepth(firstFrame))
            {
                return new FloodViewerStartupFrameSelection(requestedFrameIndex, firstFrame);
            }

            // Scans forward only, up to totalTimesteps - 1; e.g. requested 0 with total 5, frames
            // 0 to 2 dry and frame 3 wet returns frame 3. If the requested index is already the
            // last one, the loop does not run.
            for (var frameIndex = requestedFrameIndex + 1; frameIndex < totalTimesteps; frameIndex++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Checked before each extra load so the caller can stop the scan; stopping returns
                // the requested frame, not the last one loaded.
                if (canContinueSearching != null && !canContinueSearching())
                {
                    break;
                }

                var candidate = await ensureFrameReadyAsync(frameIndex, cancellationToken);
                if (HasWetDepth(candidate))
                {
                    return new FloodViewerStartupFrameSelection(frameIndex, candidate);
                }
            }

            return new FloodViewerStartupFrameSelection(requestedFrameIndex, firstFrame);
        }

        private static bool HasWetDepth(FloodFrameValues? frame)
        {
            // A null frame and null or empty Depths all count as dry, and NaN is not greater than
            // zero, so it counts as dry too.
            return frame?.Depths is { Length: > 0 } depths && depths.Any(depth => depth > 0f);
        }
    }
}
