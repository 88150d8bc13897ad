/*
 * Builds a small water network in memory and runs it through EPANET export, JSON save and read,
 * outage input, graph search, tracing, valve isolation and saving and reading alternatives.
 * MakeModel returns a fresh model on each call, so no test sees another's changes. Temp files take
 * GUID names and are left in the temp folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Water;
using Xunit;

namespace CyneTra.Core.Tests;

public class WaterModelTests
{
    /// <summary>R1 feeds J1; J1-J2-J3-J4 in a line (100 ft pipes) and a long 1000 ft pipe P5 from J2 to J4.</summary>
    internal static WaterModelInfo MakeModel()
    {
        WaterModelInfo m = new WaterModelInfo();
        m.Reservoirs = new List<Reservoir> { new Reservoir { AssetId = "R1", Elevation = 200, X = 0, Y = 0 } };
        m.Junctions = new List<Junction>();
        // Junction i gets demand 10·i and X = 100·i, so J3 has demand 30 and lies at X 300.
        for (int i = 1; i <= 4; i++)
            m.Junctions.Add(new Junction { AssetId = "J" + i, Elevation = 100, Demand1 = 10 * i, Pattern1 = "PAT1", X = 100 * i, Y = 0 });
        m.Pipes = new List<Pipe>
        {
            new Pipe { AssetId = "P1", FromNodeId = "R1", ToNodeId = "J1", Length = 100, Diameter = 12, Roughness = 130 },
            new Pipe { AssetId = "P2", FromNodeId = "J1", ToNodeId = "J2", Length = 100, Diameter = 12, Roughness = 130 },
            new Pipe { AssetId = "P3", FromNodeId = "J2", ToNodeId = "J3", Length = 100, Diameter = 8, Roughness = 130 },
            new Pipe { AssetId = "P4", FromNodeId = "J3", ToNodeId = "J4", Length = 100, Diameter = 8, Roughness = 130 },
            new Pipe { AssetId = "P5", FromNodeId = "J2", ToNodeId = "J4", Length = 1000, Diameter = 6, Roughness = 100 },
        };
        // The three factors tie to the junctions through Pattern1 "PAT1".
        m.Patterns = new List<Pattern> { new Pattern { ID = "PAT1", Values = new[] { 0.5f, 1f, 1.5f } } };
        // The timer time is in seconds: 5400 s is written as 1:30 in the exported controls.
        m.Controls = new List<Control> { new Control { AssetId = "P5", Setting = 0, ControlType = ControlType.Timer, Time = 5400 } };
        return m;
    }

    /// <summary>
    /// Any extension can be passed, so one helper serves both the .inp and the .json files.
    /// </summary>
    private static string TempFile(string sExt) => Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + sExt);

    [Fact]
    public void ExportEPANETInpFile_WritesTheNetworkAndTheJsonCopyWritesTheSame()
    {
        WaterModelInfo m = MakeModel();
        string sInp = TempFile(".inp"), sJson = TempFile(".json"), sInp2 = TempFile(".inp");
        Assert.True(m.ExportEPANETInpFile(sInp));
        string[] pLines = File.ReadAllLines(sInp);

        // The EPANET pipe fields are ID, nodes, length, diameter, roughness, minor loss and
        // status, and P5 is written Open.
        Assert.Contains("P5\tJ2\tJ4\t1000\t6\t100\t0\tOpen", pLines);
        // Elevation 100, demand 30 and pattern PAT1; only the start of the line is fixed, so later
        // fields may vary.
        Assert.Contains(pLines, s => s.StartsWith("J3\t100\t30\tPAT1"));
        Assert.Contains(pLines, s => s.StartsWith("R1\t200"));
        Assert.Contains("LINK P5 CLOSED AT TIME 1:30", pLines);

        // Saving to JSON and reading it back must keep everything the export uses, so the second
        // export matches line for line.
        Assert.True(m.SaveData(sJson));
        WaterModelInfo pBack = WaterModelInfo.ReadData(sJson);
        Assert.True(pBack.ExportEPANETInpFile(sInp2));
        Assert.Equal(pLines, File.ReadAllLines(sInp2));
    }

    [Fact]
    public void ExportEPANETInpFile_WritesTheFlowUnitsKeywordWhateverNameTheModelGaveThem()
    {
        WaterModelInfo m = MakeModel();
        // The enum name L_S must be written as the EPANET keyword LPS.
        m.OptionHydraulic.FlowUnit = FlowUnit.L_S;
        string sInp = TempFile(".inp");
        Assert.True(m.ExportEPANETInpFile(sInp));
        Assert.Contains("Units\tLPS", File.ReadAllLines(sInp));
    }

    [Fact]
    public void PipeOutageInput_WritesTheTimeWithAPointUnderACommaCulture()
    {
        // "06:30" becomes 6.5 hours; Duration 2.5 and MinPressure 20 are written as they are.
        var pOutage = new CyneTra.Core.Info.PipeOutageInfo { OutageTime = "06:30", Duration = 2.5, MinPressure = 20 };
        var pPipes = new CyneTra.Core.Info.SelectionInfo(true);
        pPipes.AddAsset((int)CyneTra.Core.Common.WaterAssetType.Pipe, 3, "P3");
        string sInp = TempFile(".inp");
        // The current culture is saved and restored, not assumed, because this class has no
        // constructor setting it.
        var pCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            Assert.True(pOutage.CreateInputFile(MakeModel(), pOutage, pPipes, null, sInp));
        }
        finally
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = pCulture;
        }
        // The whole file is these two lines: the selected pipe with its start time and duration,
        // then the pressure floor for all nodes.
        Assert.Equal(new[] { "P3\t6.5\t2.5", "ALL\t20" }, File.ReadAllLines(sInp));
    }

    [Fact]
    public void ShortestPath_FollowsTheModelLengthsNotTheDrawing()
    {
        // Drawn distances tie, J2 to J4 straight or through J3 both 200, but the model lengths are
        // 1000 for P5 against 100 + 100, so the search must take J3.
        Map pMap = Map.BuildModelMap(MakeModel());
        pMap.SetStartNode("J2");
        pMap.SetEndNode("J4");
        List<Node> pPath = new SearchEngine(pMap).GetShortestPathAstart();
        Assert.Equal(new[] { "J2", "J3", "J4" }, pPath.Select(p => p.Name));

        // The visit marks from the first search are cleared before the map is searched again.
        pMap.ResetVisisted();
        pMap.SetEndNode("R1");
        // The pipes run R1 to J1 to J2, yet the path runs against them, so the search follows
        // links both ways.
        Assert.Equal(new[] { "J2", "J1", "R1" }, new SearchEngine(pMap).GetShortestPathAstart().Select(p => p.Name));
    }

    [Fact]
    public void Trace_FindsTheEndsOfTheNetworkByLinkDirection()
    {
        Map pMap = Map.BuildModelMap(MakeModel());
        // R1 is the only node no link enters, and J4 the only one no link leaves, since both P4
        // and P5 end there.
        Assert.Equal(new[] { "R1" }, pMap.GetTipTopNodeList());
        Assert.Equal(new[] { "J4" }, pMap.GetDownstreamNodeList());
    }

    [Fact]
    public void IsolateNode_StopsAtValvesAndFailsWhenASourceStaysReachable()
    {
        Map pMap = Map.BuildModelMap(MakeModel());
        Dictionary<string, Node> pNodes = pMap.GetNodeDictionary();
        HashSet<string> pSources = new HashSet<string> { "R1" };
        // The dictionaries map a node to the valve on it, so the isolation stops at J1 and J3.
        var pValves = new Dictionary<string, string> { { "J1", "V1" }, { "J3", "V2" } };
        HashSet<string> pClosed = new HashSet<string>();

        // Cutting off J2 closes the valves at J1 and J3; J4, fed through P5, goes out with it.
        HashSet<string> pLinks = pMap.IsolateNode(pNodes["J2"], pSources, pValves, new Dictionary<string, string>(), pClosed, "", "");
        // The valve nodes reached are collected in pClosed.
        Assert.Equal(new[] { "J1", "J3" }, pClosed.OrderBy(s => s));
        // P2 and P3 reach the valves, while J4 is cut off with J2 and brings in P4 and P5.
        Assert.Equal(new[] { "P2", "P3", "P4", "P5" }, pLinks.OrderBy(s => s));

        pMap.ResetVisisted();
        pValves.Remove("J1");
        // Without the valve at J1, R1 stays reachable from J2, and the result is null.
        Assert.Null(pMap.IsolateNode(pNodes["J2"], pSources, pValves, new Dictionary<string, string>(), new HashSet<string>(), "", ""));
    }

    [Fact]
    public void ExportEPANETInpFile_KeepsTheControlsOfAnOrdinaryPumpBesideAnAnalysisSection()
    {
        WaterModelInfo m = MakeModel();
        m.Pumps.Add(new Pump { AssetId = "PU1", FromNodeId = "R1", ToNodeId = "J1", Power = 50 });
        m.Controls.Add(new Control { AssetId = "PU1", Setting = 0, ControlType = ControlType.Timer, Time = 3600 });
        string sInp = TempFile(".inp");
        // An extra analysis section is handed to the export, and the pump's timer control (3600 s,
        // written 1:00) must still appear.
        Assert.True(m.ExportEPANETInpFile(sInp, new System.Text.StringBuilder("[EPSLEAK]\r\nP3\t1\t2.7778\t2\r\n")));
        Assert.Contains("LINK PU1 CLOSED AT TIME 1:00", File.ReadAllLines(sInp));
    }

    [Fact]
    public void RunAlternative_ReadsBackTheReactionOptions()
    {
        WaterModelInfo m = MakeModel();
        m.OptionReaction.GlobalBulk = -0.3f;
        string sFile = TempFile(".json");
        Assert.True(m.SaveAlternative(CyneTra.Core.Info.WaterAlternativeType.Run, sFile));
        // A fresh model keeps its default GlobalBulk, so the assert proves the value came from the
        // file.
        WaterModelInfo pBack = MakeModel();
        Assert.True(pBack.ReadAlternative(CyneTra.Core.Info.WaterAlternativeType.Run, sFile));
        Assert.Equal(-0.3f, pBack.OptionReaction.GlobalBulk);
    }
}
