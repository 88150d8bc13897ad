/*
 * Writes a small SWMM5 binary output file by hand and checks how SWMMModelInfo reads it.
 * PopulateNetworkIndex matches the file's names to model assets, ReadOutputBinary fills per-period
 * result dictionaries, SetTimeStep and GetOutputValue read those back, and ReadOutputSummary
 * computes averages, maxima, times and design checks. The file lists J2 before J1 while the model
 * holds J1 first, so assets must be found by name and not by position. Every value can be traced
 * back to a period and a variable index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;
using Xunit;

namespace CyneTra.Core.Tests
{
    /// <summary>Reading results from a SWMM5 binary output file the test writes in the documented layout.</summary>
    public class SwmmOutputTests : IDisposable
    {
        /// <summary>
        /// This value is written first and last in the file; a file whose value differs is rejected
        /// as invalid.
        /// </summary>
        private const int Magic = 516114522;
        private readonly string m_sFile = Path.Combine(Path.GetTempPath(), "swmm-out-" + Guid.NewGuid().ToString("N") + ".out");

        public void Dispose()
        {
            try { File.Delete(m_sFile); } catch { }
        }

        /// <summary>
        /// One subcatchment, nodes J2 and J1 (file order differs from the model's), one link and
        /// one pollutant; period p holds the value base + p for each variable.
        /// </summary>
        private void WriteOutput(int nPeriods, int nMagic = Magic)
        {
            string[] pSub = { "S1" }, pNodes = { "J2", "J1" }, pLinks = { "C1" }, pPolluts = { "TSS" };
            using (BinaryWriter w = new BinaryWriter(File.Create(m_sFile)))
            {
                // The header holds the magic value, an integer the test does not check, the flow
                // unit code, and then the counts of subcatchments, nodes, links and pollutants,
                // which match the name arrays above.
                foreach (int n in new[] { nMagic, 51000, 4 /*LPS*/, 1, 2, 1, 1 }) w.Write(n);
                // This is where the name block starts; the position is stored in the closing
                // record so a reader can jump to it.
                long nIDPos = w.BaseStream.Position;
                foreach (string s in pSub) WriteID(w, s);
                foreach (string s in pNodes) WriteID(w, s);
                foreach (string s in pLinks) WriteID(w, s);
                foreach (string s in pPolluts) WriteID(w, s);
                w.Write(0); // pollutant units: mg/L
                long nPropPos = w.BaseStream.Position;
                // The count of subcatchment properties, then its code, then S1's value of 10.
                w.Write(1); w.Write(1); w.Write(10f);                                            // subcatchment area
                // Three node property codes; each node then gets type 0, invert 100 and maximum
                // depth 4.
                w.Write(3); w.Write(0); w.Write(2); w.Write(3);                                   // node type, invert, max depth
                foreach (string s in pNodes) { w.Write(0f); w.Write(100f); w.Write(4f); }
                // Five link property codes; C1 then gets type 0, both offsets 0, depth 0.6 and
                // length 120.
                w.Write(5); foreach (int c in new[] { 0, 4, 4, 3, 5 }) w.Write(c);                // link type, offsets, depth, length
                w.Write(0f); w.Write(0f); w.Write(0f); w.Write(0.6f); w.Write(120f);
                // Variable counts for subcatchments, nodes, links and the system; the first three
                // are the built-in variables plus one for TSS, and each count is followed by codes
                // 0 to n-1.
                foreach (int nCount in new[] { 9, 7, 6, 15 })                                     // reported variables
                {
                    w.Write(nCount);
                    for (int i = 0; i < nCount; i++) w.Write(i);
                }
                // The start time is written as a day count, followed by the report step in
                // seconds.
                w.Write(45444.0);   // 06/01/2024
                w.Write(300);       // 5 minutes
                long nResultsPos = w.BaseStream.Position;
                for (int p = 0; p < nPeriods; p++)
                {
                    // Each period opens with its time, one report step later than the previous
                    // period.
                    w.Write(45444.0 + (p + 1) * 300 / 86400.0);
                    // In period p, S1 holds 1+p everywhere, while J2, J1 and C1 hold 20+i+p,
                    // 10+i+p and 30+i+p for variable i. So in period 1, J1's depth (i=0) is 11 and
                    // C1's TSS (i=5) is 36.
                    for (int i = 0; i < 9; i++) w.Write(1f + p);                  // S1
                    for (int i = 0; i < 7; i++) w.Write(20f + i + p);             // J2
                    for (int i = 0; i < 7; i++) w.Write(10f + i + p);             // J1
                    for (int i = 0; i < 6; i++) w.Write(30f + i + p);             // C1
                    for (int i = 0; i < 15; i++) w.Write(0f);                     // system
                }
                // The closing record holds the three section offsets, the period count, an error
                // code of 0 and the magic value again.
                w.Write((int)nIDPos); w.Write((int)nPropPos); w.Write((int)nResultsPos);
                w.Write(nPeriods); w.Write(0); w.Write(nMagic);
            }
        }

        private static void WriteID(BinaryWriter w, string sID)
        {
            // Each name is stored as a length prefix followed by its ASCII bytes.
            byte[] pBytes = Encoding.ASCII.GetBytes(sID);
            w.Write(pBytes.Length);
            w.Write(pBytes);
        }

        /// <summary>
        /// The model side holds J1 before J2, one conduit and one subcatchment, with names that
        /// match the file.
        /// </summary>
        private static SWMMModelInfo Model()
        {
            SWMMModelInfo pModel = new SWMMModelInfo();
            pModel.OptionSimulation.OptionGeneral.FlowUnit = SWMMFlowUnit.LPS;
            pModel.Junctions.Add(new Junction { AssetId = "J1", Elevation = 100, DepthMax = 4 });
            pModel.Junctions.Add(new Junction { AssetId = "J2", Elevation = 99, DepthMax = 4 });
            pModel.Conduits.Add(new Conduit { AssetId = "C1", FromNodeId = "J1", ToNodeId = "J2", Length = 120, Roughness = 0.013, XSection = new XSection { Shape = XsectType.CIRCULAR, G1 = 0.6, Barrels = 1 } });
            pModel.Subcatchments.Add(new Subcatchment { AssetId = "S1" });
            return pModel;
        }

        [Fact]
        public void ReadOutputBinary_FillsEachAssetFromItsPlaceInTheFile()
        {
            WriteOutput(3);
            SWMMModelInfo pModel = Model();
            string sError = "";
            // This must run before results are read; J1 is second in the file, so its index is 1.
            Assert.True(pModel.PopulateNetworkIndex(m_sFile, ref sError), sError);
            Assert.Equal(1, pModel.Junctions[0].NetworkIndex);

            // Only period index 1 is read, so each asset ends up with a single output dictionary.
            Assert.True(pModel.ReadOutputBinary(m_sFile, 1, ref sError), sError);
            Dictionary<string, float> pJ1 = pModel.Junctions[0].Output[0];
            Assert.Single(pModel.Junctions[0].Output);
            // J1's values in period 1 start at 11: depth at index 0 is 11, flooding at index 5 is
            // 16, and the TSS value after the six built-in variables is 17.
            Assert.Equal(11f, pJ1["Depth"]);
            Assert.Equal(16f, pJ1["Flooding"]);
            Assert.Equal(17f, pJ1["TSS"]);
            Assert.Equal(21f, pModel.Junctions[1].Output[0]["Depth"]);
            Assert.Equal(31f, pModel.Conduits[0].Output[0]["Flow"]);
            Assert.Equal(36f, pModel.Conduits[0].Output[0]["TSS"]);
            // S1 holds 1+p, so its Runoff is 2 in period 1.
            Assert.Equal(2f, pModel.Subcatchments[0].Output[0]["Runoff"]);

            // -1 reads every period; a unit factor scales the flows only.
            var pUnits = new[] { new CyneTra.Core.Info.UnitInfo("cms", 0.001, 0) };
            // -1 reads all three periods, and pUnits carries a factor of 0.001, so Flow in period
            // 2 is 32 × 0.001 = 0.032 while Depth stays at 33.
            Assert.True(pModel.ReadOutputBinary(m_sFile, -1, ref sError, false, 3, 2, pUnits), sError);
            Assert.Equal(3, pModel.Conduits[0].Output.Count);
            Assert.Equal(0.032f, pModel.Conduits[0].Output[2]["Flow"]);
            Assert.Equal(33f, pModel.Conduits[0].Output[2]["Depth"]);
        }

        [Fact]
        public void SetTimeStep_ShowsTheLoadedPeriodPastTheFirstStep()
        {
            // As RefreshTimeStepOutput and DocWinProperty.UpdateTimeStep do: load period 1 alone, then SetTimeStep(1).
            WriteOutput(3);
            SWMMModelInfo pModel = Model();
            string sError = "";
            Assert.True(pModel.PopulateNetworkIndex(m_sFile, ref sError) && pModel.ReadOutputBinary(m_sFile, 1, ref sError), sError);
            // With one entry loaded, step 1 still returns period 1's Flow of 31 and Runoff of 2.
            pModel.Conduits[0].SetTimeStep(1);
            pModel.Subcatchments[0].SetTimeStep(1);
            Assert.Equal((31.0, 2.0), (pModel.Conduits[0].GetOutputValue("Flow"), pModel.Subcatchments[0].GetOutputValue("Runoff")));
        }

        [Fact]
        public void ReadOutputBinary_RejectsABadFileOrStep()
        {
            SWMMModelInfo pModel = Model();
            string sError = "";
            // WriteOutput has not run yet, so there is no file and the existence check fails
            // first.
            Assert.False(pModel.ReadOutputBinary(m_sFile, 0, ref sError));
            Assert.Equal("Output file doesn't exist.", sError);

            // 12345 replaces the magic value at both ends of the file.
            WriteOutput(2, 12345);
            Assert.False(pModel.ReadOutputBinary(m_sFile, 0, ref sError));
            Assert.Equal("Invalid output file.", sError);

            WriteOutput(2);
            // Two periods have indices 0 and 1, so 2 is out of range.
            Assert.False(pModel.ReadOutputBinary(m_sFile, 2, ref sError));
            Assert.Equal("Invalid time step index.", sError);
        }

        [Fact]
        public void ReadOutputSummary_GivesMaximaTheirTimesAndDesignChecks()
        {
            // With four periods, J1's depths run from 10 to 13 and C1's flows from 30 to 33.
            WriteOutput(4);
            SWMMModelInfo pModel = Model();
            string sError = "";
            Assert.True(pModel.ReadOutputSummary(m_sFile, ref sError), sError);

            double[] pJ1 = pModel.Junctions[0].Summary;
            Assert.Equal(11.5, pJ1[0]);                                   // average depth of 10..13
            Assert.Equal(13, pJ1[1]);                                     // max depth
            // The maximum falls in the last period, 4 × 300 s = 1200 s after the start, which
            // shows as 00:20:00.
            Assert.Equal("06/01/2024 00:20:00", SWMMModelInfo.GetSWMMTime(pJ1[3]));
            // J1's flooding values of 15 to 18 are above zero in all four periods, and 1200 s is
            // 0.33 hours.
            Assert.Equal(Math.Round(4 * 300 / 3600.0, 2), pJ1[10]);        // flooded in every period

            double[] pC1 = pModel.Conduits[0].Summary;
            Assert.Equal(33, pC1[SWMMModelInfo.SWMM_Summary_Link_Max_Flow_Index]);
            Assert.Equal(31.5, pC1[SWMMModelInfo.SWMM_Summary_Link_Avg_Flow_Index]);
            // This matches the model's 1 m drop from J1 at 100 to J2 at 99 over 120 m, not the
            // equal inverts written in the file.
            Assert.Equal(Math.Round(1.0 / 120, 6), pC1[SWMMModelInfo.SWMM_Summary_Link_Slope_Index]);
            // Manning full flow of a 0.6 m circle at that slope, in L/s.
            double rFull = 1 / 0.013 * Math.PI * 0.09 * Math.Pow(0.15, 2.0 / 3) * Math.Sqrt(1.0 / 120) * 1000;
            Assert.Equal(Math.Round(rFull, 2), pC1[SWMMModelInfo.SWMM_Summary_Link_Max_CapacityFull_Index]);

            // The depth ratio (34..37) is over the design d/D, so the next larger size is proposed.
            pModel.UpdateDesignCapacity(0.7, new List<ConduitCapacity> { new ConduitCapacity(0.45, 0.6), new ConduitCapacity(0.9, 0.8), new ConduitCapacity(0.75, 0.7) });
            Assert.Equal(1, pC1[SWMMModelInfo.SWMM_Summary_Link_Exceed_DD_Index]);
            Assert.Equal(0.75, pC1[SWMMModelInfo.SWMM_Summary_Link_ProposedSize_Index]);
            // The remaining capacity is the rounded full flow minus the peak flow of 33, which is
            // about 527.5.
            Assert.Equal(Math.Round(Math.Round(rFull, 2) - 33, 2), pC1[SWMMModelInfo.SWMM_Summary_Link_Remain_Capacity_Index]);

            // Rainfall of 1 to 4 over four 5-minute steps gives 10 × 300 / 3600 ≈ 0.83.
            Assert.Equal(Math.Round((1 + 2 + 3 + 4) * 300 / 3600.0, 2), pModel.Subcatchments[0].Summary[0]);  // rain depth of 1..4 mm/hr
        }
    }
}
