using CyneTra.ModelModule;
using Xunit;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// Flood map frames: the viewer opens on the first wet frame at or after the requested one, and a
/// cached frame is used only for the frame it was written for.
/// </summary>
public class FloodMapFrameTests
{
    static Func<int, CancellationToken, Task<FloodFrameValues>> Frames(params float[][] depths) =>
        (index, _) => Task.FromResult(new FloodFrameValues { Index = index, Depths = depths[index] });

    [Fact]
    public async Task StartsOnTheFirstWetFrameAndFallsBackToTheRequestedOne()
    {
        var frames = Frames(new[] { 0f, 0f }, new[] { 0f, float.NaN }, new[] { 0f, 0.3f }, new[] { 1f, 1f });

        var wet = await FloodViewerStartupFrameSelector.ResolveAsync(0, 4, frames, CancellationToken.None);
        Assert.Equal(2, wet.FrameIndex);
        Assert.Equal(0.3f, wet.Frame.Depths[1]);

        // A search that is stopped, or that finds no wet frame, keeps the requested dry frame.
        var stopped = await FloodViewerStartupFrameSelector.ResolveAsync(0, 4, frames, CancellationToken.None, () => false);
        Assert.Equal(0, stopped.FrameIndex);
        var allDry = await FloodViewerStartupFrameSelector.ResolveAsync(1, 2, frames, CancellationToken.None);
        Assert.Equal(1, allDry.FrameIndex);
    }

    [Fact]
    public void CachedFrameIsReadBackOnlyForItsOwnIndex()
    {
        var serializer = new FloodViewerTypedFrameCacheSerializer();
        var payload = serializer.SerializePayload(new FloodFrameValues { Index = 3, Depths = new[] { 0.5f }, Timestamp = "01:00" });

        Assert.True(serializer.TryDeserializePayload(payload, 3, out var frame));
        Assert.Equal(new[] { 0.5f }, frame!.Depths);
        Assert.Equal("01:00", frame.Timestamp);
        Assert.False(serializer.TryDeserializePayload(payload, 4, out _));
        Assert.False(serializer.TryDeserializePayload("{\"Index\":3,\"Depths\":[1.0]}", 3, out _));
    }
}
