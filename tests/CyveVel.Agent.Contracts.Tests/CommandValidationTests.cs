/*
 * Checks how a capability discovery command cleans up its input when it is built. It lowercases
 * the lane, trims capability IDs and uses the full detail level when none is given. It rejects a
 * limit of zero and a blank ID.
 */
using CyveVel.Agent.Contracts;
using Xunit;

namespace CyveVel.Agent.Contracts.Tests;

public class CommandValidationTests
{
    [Fact]
    public void DiscoveryCommandNormalizesLaneAndTrimsIdentifiers()
    {
        // The lane "READ" becomes "read", the ID padding is trimmed, and the null detail level
        // becomes the full level.
        var command = new CapabilityDiscoveryCommand(false, new[] { "  asset.read  " }, "READ", null, null, 0, 10);

        Assert.Equal("read", command.Lane);
        Assert.Equal(new[] { "asset.read" }, command.CapabilityIds);
        Assert.Equal(CapabilityDiscoveryCommand.DetailLevelFull, command.DetailLevel);
    }

    [Fact]
    public void DiscoveryCommandRejectsOutOfRangeLimitAndBlankIdentifier()
    {
        // With a limit of 0 the constructor throws ArgumentOutOfRangeException. An ID of only
        // spaces throws ArgumentException.
        Assert.Throws<ArgumentOutOfRangeException>(() => new CapabilityDiscoveryCommand(false, new string[0], null, null, null, 0, 0));
        Assert.Throws<ArgumentException>(() => new CapabilityDiscoveryCommand(false, new[] { "  " }, null, null, null, 0, 10));
    }
}
