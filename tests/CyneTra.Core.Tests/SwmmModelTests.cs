/*
 * Reads a SWMM input held as tab-separated lines, writes it back with ExportInpFile and reads the
 * written file again, then checks the parsed fields and related jobs: outage control rules,
 * culture-independent times, RDII calibration export, a missing file, link lookup, slopes and
 * merging. xUnit builds a new instance for each test, so the constructor gives every test its own
 * temp folder and forces the invariant culture before any parsing. Dispose removes that folder
 * afterwards. WriteInp has to run before a test parses anything, because the fixture lives only in
 * memory until it writes it out.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CyneTra.Core.SWMM;
using Newtonsoft.Json;
using Xunit;

namespace CyneTra.Core.Tests
{
    /// <summary>The SWMM model job: read an .inp, write it back with ExportInpFile, read it again.</summary>
    public class SwmmModelTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each instance gets a distinct
        /// folder and parallel tests never share files.
        /// </summary>
        private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "swmm-inp-" + Guid.NewGuid().ToString("N"));

        public SwmmModelTests()
        {
            // Numbers in the fixture use a point, so parsing and writing must not follow the
            // machine's culture; the de-DE test switches away and restores this value.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Directory.CreateDirectory(m_sFolder);
        }

        public void Dispose()
        {
            // Deletion is recursive and every exception is swallowed, so a file still held open
            // cannot fail a test that already passed.
            try { Directory.Delete(m_sFolder, true); } catch { }
        }

        // Tab-separated, as SWMMInpReader splits its fields on tabs.
        private static readonly string[] m_pInp =
        {
            "[OPTIONS]",
            "FLOW_UNITS\tLPS",
            "INFILTRATION\tGREEN_AMPT",
            "FLOW_ROUTING\tDYNWAVE",
            "LINK_OFFSETS\tELEVATION",
            "ALLOW_PONDING\tYES",
            "START_DATE\t06/01/2024",
            "START_TIME\t00:00:00",
            "REPORT_START_DATE\t06/01/2024",
            "REPORT_START_TIME\t00:00:00",
            "END_DATE\t06/02/2024",
            "END_TIME\t12:00:00",
            "REPORT_STEP\t00:05:00",
            "ROUTING_STEP\t0:00:10",
            "INERTIAL_DAMPING\tNONE",
            "NORMAL_FLOW_LIMITED\tSLOPE",
            "FORCE_MAIN_EQUATION\tD-W",
            "HEAD_TOLERANCE\t0.0015",
            "",
            "[RAINGAGES]",
            "RG1\tINTENSITY\t0:05\t1.0\tTIMESERIES\tTS1",
            "",
            "[SUBCATCHMENTS]",
            ";;Name\tGage\tOutlet",
            "S1\tRG1\tJ1\t4.5\t40\t120\t0.5\t0\t",
            "",
            "[SUBAREAS]",
            "S1\t0.012\t0.15\t0.06\t0.3\t20\tOUTLET\t100",
            "",
            "[INFILTRATION]",
            "S1\t3.5\t0.5\t0.25\t0\t0\tGREEN_AMPT",
            "",
            "[JUNCTIONS]",
            ";Upstream manhole",
            "J1\t100.5\t4\t0\t0\t0",
            "J2\t99.25\t3.5\t0.1\t0.5\t20",
            "",
            "[OUTFALLS]",
            "O1\t97\tFIXED\t97.5\tNO\t",
            "",
            "[STORAGE]",
            "SU1\t98\t5\t1\tFUNCTIONAL\t100\t0.5\t10\t0\t0\t0\t0\t0",
            "",
            "[CONDUITS]",
            "C1\tJ1\tJ2\t120\t0.013\t100.5\t99.25\t0\t0",
            "C2\tJ2\tSU1\t80\t0.015\t99.25\t98\t0\t0",
            "",
            "[PUMPS]",
            "P1\tSU1\tO1\tPC1\tON\t1.5\t0.5",
            "",
            "[ORIFICES]",
            "OR1\tJ2\tO1\tSIDE\t0.2\t0.65\tNO\t0",
            "",
            "[WEIRS]",
            "W1\tSU1\tO1\tV-NOTCH\t2\t1.4\tNO\t0\t0\tYES",
            "",
            "[OUTLETS]",
            "OL1\tSU1\tO1\t0.5\tFUNCTIONAL/DEPTH\t10\t0.5\tNO",
            "",
            "[XSECTIONS]",
            "C1\tCIRCULAR\t0.6\t0\t0\t0\t1\t",
            "C2\tRECT_CLOSED\t1\t1.5\t0\t0\t2\t",
            "W1\tTRIANGULAR\t1\t2\t0.5\t0.5",
            "OR1\tCIRCULAR\t0.3\t0\t0\t0",
            "",
            "[LOSSES]",
            "C1\t0.5\t0.5\t0\tYES\t0",
            "",
            "[INFLOWS]",
            "J1\tFLOW\tTS1\tFLOW\t1.0\t1.0\t0.2\tDP1",
            "",
            "[DWF]",
            "J2\tFLOW\t0.03\t\"DP1\"\t\"\"\t\"\"\t\"\"",
            "",
            "[CURVES]",
            "PC1\tPump3\t0\t2",
            "PC1\t5\t1",
            "",
            "[TIMESERIES]",
            "TS1\t0:00\t0",
            "TS1\t1:00\t12.5",
            "TS1\t2:00\t0",
            "",
            "[PATTERNS]",
            "DP1\tHOURLY\t0.8\t0.9\t1.0\t1.1\t1.2\t1.3",
            "DP1\t1.0\t1.0\t1.0\t1.0\t1.0\t1.0",
            "",
            "[CONTROLS]",
            "RULE R1",
            "IF NODE SU1 DEPTH > 3",
            "THEN PUMP P1 STATUS = ON",
            "",
            "[TAGS]",
            "Node\tJ1\tTrunk",
            "Link\tC1\tTrunk",
            "",
            "[COORDINATES]",
            "J1\t1000\t2000",
            "J2\t1100\t2000",
            "O1\t1300\t2000",
            "SU1\t1200\t2000",
            "",
            "[VERTICES]",
            "C1\t1050\t2010",
            "",
            "[POLYGONS]",
            "S1\t900\t1900",
            "S1\t950\t1900",
            "S1\t950\t1950",
            "",
            "[SYMBOLS]",
            "RG1\t900\t2100",
        };

        /// <summary>
        /// Writes the fixture to model.inp in this test's folder; a second call in the same test
        /// overwrites the same file.
        /// </summary>
        private string WriteInp()
        {
            string sFile = Path.Combine(m_sFolder, "model.inp");
            File.WriteAllLines(sFile, m_pInp);
            return sFile;
        }

        [Fact]
        public void ExportInpFile_WritesANetworkThatReadsBackTheSame()
        {
            string sError = "";
            // On failure the reader returns null and fills sError, as the missing-file test shows.
            SWMMModelInfo pModel = SWMMModelInfo.GetSWMMModelInfo(WriteInp(), ref sError);
            Assert.NotNull(pModel);

            string sExported = Path.Combine(m_sFolder, "exported.inp");
            // The export goes to a separate file, so the second read parses only what
            // ExportInpFile wrote and not the fixture.
            Assert.True(pModel.ExportInpFile(sExported, m_sFolder));
            SWMMModelInfo pRead = SWMMModelInfo.GetSWMMModelInfo(sExported, ref sError);
            Assert.NotNull(pRead);

            // The reader filled what the file holds ...
            Assert.Equal(new[] { "J1", "J2" }, pModel.Junctions.Select(p => p.AssetId));
            // The single-semicolon line placed right above J1 becomes J1's Description.
            Assert.Equal("Upstream manhole", pModel.Junctions[0].Description);
            // C2's XSECTIONS row is name, shape, four geometry values, then 2, which is read as
            // Barrels.
            Assert.Equal(2, pModel.Conduits[1].XSection.Barrels);
            // The file's "V-NOTCH" maps to the enum member VNOTCH.
            Assert.Equal(WeirType.VNOTCH, pModel.Weirs[0].Type);
            // "FUNCTIONAL/DEPTH" maps to FUNCTIONAL_DEPTH, with the slash replaced.
            Assert.Equal(OutletRatingCurveType.FUNCTIONAL_DEPTH, pModel.Outlets[0].RatingCurveType);
            Assert.Equal(SWMMFlowUnit.LPS, pModel.OptionSimulation.OptionGeneral.FlowUnit);
            // DP1 spans two lines of six factors each, and HOURLY comes only on the first line;
            // the reader joins them into 12 values.
            Assert.Equal(12, pModel.Patterns[0].Values.Length);
            Assert.Contains("THEN PUMP P1 STATUS = ON", pModel.RuleBasedControls);

            // ... and the exported file reads back to the same model, field for field.
            Assert.Equal(JsonConvert.SerializeObject(pModel), JsonConvert.SerializeObject(pRead));
        }

        /// <summary>
        /// The outage on C2 is passed as an extra export argument, so its rules are written into
        /// the exported CONTROLS section and are checked only after reading back.
        /// </summary>
        [Fact]
        public void ExportInpFile_AddsTheOutageRulesToTheControls()
        {
            string sError = "";
            SWMMModelInfo pModel = SWMMModelInfo.GetSWMMModelInfo(WriteInp(), ref sError);
            string sExported = Path.Combine(m_sFolder, "outage.inp");
            var pOutage = new CyneTra.Core.Info.SWMMOutageInfo { TargetPipe = "C2", OutageTime = "06:00", Duration = 2 };

            // Passes false and two nulls for the parameters before the outage, so only the outage
            // differs from a plain export.
            Assert.True(pModel.ExportInpFile(sExported, m_sFolder, false, null, null, pOutage));

            SWMMModelInfo pRead = SWMMModelInfo.GetSWMMModelInfo(sExported, ref sError);
            // The fixture's own rule R1 must survive next to the added outage rule.
            Assert.Contains("RULE R1", pRead.RuleBasedControls);
            Assert.Contains("THEN CONDUIT C2 STATUS = CLOSED", pRead.RuleBasedControls);
        }

        [Fact]
        public void OutageRules_WriteTheTimesWithAPointUnderACommaCulture()
        {
            // "06:30" is 6.5 hours, and adding Duration 2 gives the end time of 8.5.
            var pOutage = new CyneTra.Core.Info.SWMMOutageInfo { TargetPipe = "C2", OutageTime = "06:30", Duration = 2 };
            // de-DE formats decimals with a comma, so writing "6,5" here would fail the asserts
            // that follow.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string sControl = pOutage.GetControlStatement();
                Assert.Contains("IF SIMULATION TIME >= 6.5" + Environment.NewLine, sControl);
                Assert.Contains("AND SIMULATION TIME < 8.5" + Environment.NewLine, sControl);
                // A second rule starts at the end time, 8.5, besides the pair that bounds the
                // outage window.
                Assert.Contains("IF SIMULATION TIME >= 8.5" + Environment.NewLine, sControl);
            }
            finally
            {
                // Restores the culture the constructor set, so nothing later in this instance runs
                // under de-DE.
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            }
        }

        /// <summary>
        /// Builds the model in memory and not from the fixture: a gage reading a rain file, a UH
        /// group on that gage, and one measured point at J1.
        /// </summary>
        [Fact]
        public void RdiiCalibrationInp_HoldsTheMeasuredFlowsOfAModelWithoutTimeSeries()
        {
            // The gage reads a rain file, so the model has no time series of its own.
            var pModel = new SWMMModelInfo();
            pModel.Raingages.Add(new Raingage { AssetId = "RG1", Datasource = RainDatasource.FILE, FileName = "rain.dat" });
            pModel.UHGroups.Add(new CyneTra.Editor.SWMM.UHGroup { AssetId = "UH1", Raingage = "RG1" });
            var pPoint = new CyneTra.Core.Calibration.CalibrationDataPoint { Date = "06/01/2024", Time = "01:00", Value = 2.5 };
            var pCalib = new CyneTra.Core.Calibration.RDIICalibrationInfo { UHGroupID = "UH1", CalibData = new() { new() { AssetId = "J1", DataPoints = new() { pPoint } } } };
            string sInp = Path.Combine(m_sFolder, "rdii.inp"), sError = "";

            // sError is the assert message, so a failed export shows its reason.
            Assert.True(pCalib.ExportInpFile(pModel, sInp, ref sError), sError);
            // The measured point is written as one tab-separated line of node, date, time and
            // value.
            Assert.Contains("J1\t06/01/2024\t01:00\t2.5", File.ReadAllLines(sInp));
        }

        [Fact]
        public void GetSWMMModelInfo_ReportsAMissingFile()
        {
            string sError = "";
            // A path that was never written makes the reader return null with a non-empty error.
            Assert.Null(SWMMModelInfo.GetSWMMModelInfo(Path.Combine(m_sFolder, "none.inp"), ref sError));
            Assert.False(string.IsNullOrEmpty(sError));
        }

        [Fact]
        public void FindLinkAndMerge_FollowTheNetwork()
        {
            string sError = "";
            SWMMModelInfo pModel = SWMMModelInfo.GetSWMMModelInfo(WriteInp(), ref sError);

            int nType = -1;
            string sID = "", sFrom = "", sTo = "";
            // Looking up "w1" finds W1, so the match ignores case; the ID comes back as stored,
            // with the weir's from and to nodes.
            Assert.True(pModel.FindLink("w1", ref nType, ref sID, ref sFrom, ref sTo));
            Assert.Equal((int)Common.SewerAssetType.Weir, nType);
            Assert.Equal(("W1", "SU1", "O1"), (sID, sFrom, sTo));
            // J1 is a node, so no link matches it.
            Assert.False(pModel.FindLink("J1", ref nType, ref sID, ref sFrom, ref sTo));

            // Elevation offsets: the slope comes from the offsets and the length alone.
            Assert.Equal((100.5 - 99.25) / 120, pModel.GetLinkSlopes()["C1"], 9);

            // The other model holds J2, which clashes with the fixture, and J9, which is new.
            SWMMModelInfo pOther = new SWMMModelInfo();
            pOther.Junctions.Add(new Junction { AssetId = "J2" });
            pOther.Junctions.Add(new Junction { AssetId = "J9" });
            string sDuplicated = "";
            // The merge still succeeds with a clash, names the duplicate in sDuplicated and
            // appends only J9.
            Assert.True(pModel.MergeModel(pOther, ref sDuplicated));
            Assert.Equal("J2", sDuplicated);
            Assert.Equal(new[] { "J1", "J2", "J9" }, pModel.Junctions.Select(p => p.AssetId));
            // The existing J2 keeps the fixture's elevation rather than taking the default from
            // the other model.
            Assert.Equal(99.25, pModel.Junctions[1].Elevation);
        }
    }
}
