/*
 * Checks the water model's readers of the EPANET binary output against a file the test writes by
 * hand: two junctions, one pipe, two report periods. WriteOutput sets every value to a base plus
 * ten times the period, so each expected number can be traced; its magic number is written at both
 * ends of the file, and a test can pass a different one to make a file the reader must refuse.
 * Model gives the assets their network indexes, which pick their places in the file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneTra.Core.Water;
using Xunit;

namespace CyneTra.Core.Tests;

/// <summary>Reading results from an EPANET binary output file the test writes in the documented layout.</summary>
public class EpanetOutputTests
{
    /// <summary>Two nodes, one pipe (node 2 to node 1), no tanks or pumps, reports at 0 and 1 h; period p holds base + 10 * p.</summary>
    private static string WriteOutput(int nMagic = 516114521)
    {
        string sFile = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".out");
        using (BinaryWriter w = new BinaryWriter(File.Create(sFile)))
        {
            w.Write(nMagic); w.Write(20012);
            w.Write(2); w.Write(0); w.Write(1); w.Write(0); w.Write(0);   // nodes, tanks, links, pumps, valves
            while (w.BaseStream.Position < 48) w.Write(0);
            w.Write(0); w.Write(3600); w.Write(3600);                      // report start, report step, duration
            while (w.BaseStream.Position < 52 * 17 + 32 * 2 + 32 * 1) w.Write((byte)0);
            w.Write(2); w.Write(1);                                       // pipe 1 goes from node 2 to node 1
            while (w.BaseStream.Position < 52 * 17 + 32 * 2 + 32 + 12 + 4 * 2 + 8) w.Write((byte)0);
            w.Write(0);                                                   // energy section, no pumps
            for (int p = 0; p < 2; p++)
            {
                // Values go node by node for each variable, so J2's pressure is 41 in period 0 and
                // 41 + 10 = 51 in period 1.
                foreach (float b in new float[] { 5, 6, 105, 106, 40, 41, 0.5f, 0.6f }) w.Write(b + 10 * p);     // demand, head, pressure, quality
                foreach (float b in new float[] { 100, 2, 4, 0.7f, 3, 1, 0, 0 }) w.Write(b + 10 * p);           // flow, velocity, unit headloss, quality, status, setting, reaction, friction
            }
            for (int i = 0; i < 4; i++) w.Write(0f);                      // epilog: average reaction rates,
            w.Write(2); w.Write(0); w.Write(nMagic);                      // periods, warning flag, magic number
        }
        return sFile;
    }

    private static WaterModelInfo Model()
    {
        WaterModelInfo m = new WaterModelInfo();
        m.Junctions = new List<Junction> { new Junction { AssetId = "J1", NetworkIndex = 1 }, new Junction { AssetId = "J2", NetworkIndex = 2 } };
        m.Pipes = new List<Pipe> { new Pipe { AssetId = "P1", NetworkIndex = 1, FromNodeId = "J2", ToNodeId = "J1", Length = 500 } };
        return m;
    }

    [Fact]
    public void ReadOutputBinary_FillsEachAssetFromItsIndexInTheFile()
    {
        WaterModelInfo m = Model();
        string sErr = "";
        Assert.True(m.ReadOutputBinary(WriteOutput(), -1, ref sErr));

        Junction j2 = m.Junctions[1];
        // J2 has index 2, so it takes the second value of each variable: pressure 41 and 51,
        // demand 6 + 10 = 16 in period 1.
        Assert.Equal(new[] { 41f, 51f }, j2.Output.Select(o => o["Pressure"]));
        Assert.Equal(16f, j2.Output[1]["Demand"]);
        Dictionary<string, float> p1 = m.Pipes[0].Output[1];
        // In period 1 the flow is 110 and the unit headloss 14; over a 500 long pipe 14 × 500 /
        // 1000 gives 7, and 50.5 is the mean of the two end pressures, 50 and 51.
        Assert.Equal((110f, 14f, 7f, 50.5f), (p1["Flow"], p1["UnitHeadloss"], p1["Headloss"], p1["Pressure"]));
    }

    [Fact]
    public void ReadOutputBinary_RejectsAForeignFileAndAStepPastTheEnd()
    {
        string sErr = "";
        Assert.False(Model().ReadOutputBinary(WriteOutput(12345), 0, ref sErr));
        Assert.Equal("Invalid output file.", sErr);
        // Only periods 0 and 1 exist, so step index 2 is past the end.
        Assert.False(Model().ReadOutputBinary(WriteOutput(), 2, ref sErr));
        Assert.Equal("Invalid time step index.", sErr);
    }

    [Fact]
    public void ReadOutputSummary_TakesTheHeadOfTheLastNodeAtALinkEnd()
    {
        WaterModelInfo m = Model();
        string sErr = "";
        Assert.True(m.ReadOutputSummary(WriteOutput(), ref sErr), sErr);
        // 40.5 and 50.5 are the means of the two end pressures in periods 0 and 1, and 45.5 is the
        // mean of those two.
        Assert.Equal((40.5, 50.5, 45.5), (m.Pipes[0].Summary[6], m.Pipes[0].Summary[7], m.Pipes[0].Summary[13]));
    }

    [Fact]
    public void ReadOutputJunctionPressure_SkipsAJunctionOutsideTheRun()
    {
        WaterModelInfo m = Model();
        // J3 has no network index, so it was not in the run and must give no value.
        m.Junctions.Add(new Junction { AssetId = "J3" });
        Dictionary<string, float> pPressures = null;
        string sErr = "";
        Assert.True(m.ReadOutputJunctionPressure(WriteOutput(), 1, ref pPressures, ref sErr), sErr);
        // At step 1 the pressures are 50 for J1 and 51 for J2, and nothing for J3.
        Assert.Equal(new[] { 50f, 51f }, pPressures.Values);
    }

    [Fact]
    public void ReadOutputMultiTraceResults_SkipsAJunctionAddedAfterTheRun()
    {
        WaterModelInfo m = Model();
        string sErr = "", sPrefix = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + "_mt");
        Assert.True(m.ReadOutputBinary(WriteOutput(), -1, ref sErr));
        // J3 gets index 3, beyond the two rows the saved trace result holds, so the read must pass
        // over it.
        m.Junctions.Add(new Junction { AssetId = "J3", NetworkIndex = 3 });
        m.OptionQuality.QualityType = QualType.Multi_Trace;
        m.OptionQuality.TraceNodeId = "J1,J2";
        Assert.True(new MultiTraceResult { NodeQuality = new float[2, 2] { { 1, 2 }, { 3, 4 } }, LinkQuality = new float[1, 2] }.SaveData(sPrefix + "1.json"));
        Assert.True(m.ReadOutputMultiTraceResults(sPrefix, 1, ref sErr));
        // 0.6 is J2's quality in period 0 of the written file, and 4 is the last entry of the
        // saved NodeQuality.
        Assert.Equal(new[] { 0.6f, 4f }, m.Junctions[1].TraceOutput.Values);
    }
}
