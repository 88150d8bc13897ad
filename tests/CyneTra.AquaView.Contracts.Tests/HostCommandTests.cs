/*
 * Checks the host command helpers that read web-view messages: Classify maps a message type to a
 * capability, and the contract methods pull typed fields out of a JSON message.
 */
using System.Text.Json;
using CyneTra.AquaView;
using Xunit;

namespace CyneTra.AquaView.Contracts.Tests;

public class HostCommandTests
{
    [Fact]
    public void ClassifierSortsMessageTypesIntoCapabilitiesAndUnknownOtherwise()
    {
        Assert.Equal(AquaViewHostCommandCapability.ProjectSession, AquaViewHostCommandClassifier.Classify("openStartupProjectFolder"));
        Assert.Equal(AquaViewHostCommandCapability.Frame, AquaViewHostCommandClassifier.Classify("requestFrame"));
        Assert.Equal(AquaViewHostCommandCapability.Terrain, AquaViewHostCommandClassifier.Classify("clearTerrainCache"));
        Assert.Equal(AquaViewHostCommandCapability.Graph, AquaViewHostCommandClassifier.Classify("exportStandaloneGraphCsv"));
        Assert.Equal(AquaViewHostCommandCapability.WriteData, AquaViewHostCommandClassifier.Classify("requestAquaTwinWrite"));
        // Matching is case-sensitive, so a differently cased type is Unknown, and so is null.
        Assert.Equal(AquaViewHostCommandCapability.Unknown, AquaViewHostCommandClassifier.Classify("RequestFrame"));
        Assert.Equal(AquaViewHostCommandCapability.Unknown, AquaViewHostCommandClassifier.Classify(null!));
    }

    [Fact]
    public void ContractReadsTypeFrameIndexAndRequiredPath()
    {
        using var document = JsonDocument.Parse("""{"type":"requestFrame","frameIndex":"7","path":"  C:/p  ","id":" "}""");
        var root = document.RootElement;

        Assert.Equal("requestFrame", AquaViewHostCommandContract.GetMessageType(root));
        using var fractional = JsonDocument.Parse("""{"frameIndex":2.5}""");
        // A fractional index gives null rather than a rounded value; a string index such as "7" is
        // read only when allowString is set.
        Assert.Null(AquaViewHostCommandContract.TryGetFrameIndex(fractional.RootElement));
        Assert.Equal(7, AquaViewHostCommandContract.TryGetFrameIndex(root, allowString: true));
        // The path comes back trimmed, while the blank id makes RequireRecentItemId throw.
        Assert.Equal("C:/p", AquaViewHostCommandContract.RequirePath(root, "Project"));
        Assert.Throws<InvalidOperationException>(() => AquaViewHostCommandContract.RequireRecentItemId(root));
        // The raw text keeps the JSON quotes around the value.
        Assert.Equal("\"requestFrame\"", AquaViewHostCommandContract.TryGetRawPropertyText(root, "type"));
    }
}
