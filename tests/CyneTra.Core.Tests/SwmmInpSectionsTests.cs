/*
 * Round-trips a SWMM input file through SWMMModelInfo: a text model covering many sections is
 * written, read with GetSWMMModelInfo, and spot-checked on values that exercise optional columns
 * and alternative row forms. The model is then written back with ExportInpFile, read again, and
 * both models are compared as JSON, so any member lost or altered on export fails the test. A
 * second test checks how an implicit routing step is derived from ROUTING_STEP.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CyneTra.Core.SWMM;
using Newtonsoft.Json;
using Xunit;

namespace CyneTra.Core.Tests
{
    /// <summary>
    /// ExportInpFile for every section SWMMInpReader reads: implicit routing options, climate,
    /// files, LIDs, groundwater, snow, quality, inflows, hydrographs and each node, link and curve
    /// kind.
    /// </summary>
    public class SwmmInpSectionsTests
    {
        /// <summary>
        /// Rows mix full and shortened forms on purpose: trailing tabs, omitted optional columns,
        /// curve continuation rows without a type, and a time series with several time-value pairs
        /// on one line.
        /// </summary>
        private static readonly string[] m_pInp =
        {
            "[OPTIONS]",
            "FLOW_UNITS\tCMS",
            "INFILTRATION\tHORTON",
            "FLOW_ROUTING\tIMPLICIT",
            "START_DATE\t01/15/2024",
            "REPORT_START_DATE\t01/15/2024",
            "END_DATE\t01/16/2024",
            "VARIABLE_STEP\t0.5",
            "MAX_TRIALS\t12",
            "NORMAL_FLOW_LIMITED\tFROUDE",
            "SURCHARGE_METHOD\tSLOT",
            "",
            "[FILES]",
            "USE\tHOTSTART\thot.hsf",
            "",
            "[EVAPORATION]",
            "MONTHLY\t1\t2\t3\t4\t5\t6\t7\t8\t9\t10\t11\t12",
            "RECOVERY\tDP1",
            "DRY_ONLY\tYES",
            "",
            "[TEMPERATURE]",
            "FILE\t\"clim.dat\"\t01/01/2024\tF",
            "WINDSPEED\tMONTHLY\t1\t1\t1\t1\t1\t1\t1\t1\t1\t1\t1\t2",
            "SNOWMELT\t34\t0.5\t0.6\t100\t45\t-5",
            "ADC\tIMPERVIOUS\t1\t0.9\t0.8\t0.7\t0.6\t0.5\t0.4\t0.3\t0.2\t0.1",
            "",
            "[ADJUSTMENTS]",
            "RAINFALL\t1\t1\t1\t1\t1\t1\t1\t1\t1\t1\t1\t1.5",
            "",
            "[RAINGAGES]",
            "RG1\tVOLUME\t1:00\t1.0\tFILE\t\"rain.dat\"\tST1\tMM",
            "RG2\tINTENSITY\t0:15\t1.0\tTIMESERIES\tTS2",
            "",
            "[SUBCATCHMENTS]",
            "S1\tRG1\tJ1\t4.5\t40\t120\t0.5\t0\tSP1",
            "S2\tRG2\tS1\t2\t10\t50\t1\t5",
            "",
            "[SUBAREAS]",
            "S1\t0.012\t0.15\t0.06\t0.3\t20\tPERVIOUS\t80",
            "S2\t0.012\t0.15\t0.06\t0.3\t20\tOUTLET\t100",
            "",
            "[INFILTRATION]",
            "S1\t3\t0.5\t4\t7\t0\tHORTON",
            "S2\t3\t0.5\t4\t7\t0\tHORTON",
            "",
            "[LID_CONTROLS]",
            "BC1\tBC",
            "BC1\tSURFACE\t6\t0.1\t0.1\t1\t5",
            "BC1\tSOIL\t12\t0.5\t0.2\t0.1\t0.5\t10\t3.5",
            "BC1\tSTORAGE\t12\t0.75\t0.5\t0\tNO",
            "BC1\tDRAIN\t0\t0.5\t6\t6\t0\t0\t*",
            "BC1\tREMOVALS\tTSS\t80",
            "",
            "[LID_USAGE]",
            "S1\tBC1\t2\t100\t10\t0\t50\t1\t*\t*\t0",
            "",
            "[AQUIFERS]",
            "AQ1\t0.5\t0.15\t0.3\t0.1\t10\t15\t0.35\t14\t0.002\t0\t3.5\t0.25\t",
            "",
            "[GROUNDWATER]",
            "S2\tAQ1\tJ1\t6\t0.1\t1\t0\t0\t0\t0\t3\t*\t*\t*",
            "",
            "[GWF]",
            "S2\tLATERAL\t0.001*(Hgw-Hcb)",
            "",
            "[SNOWPACKS]",
            "SP1\tPLOWABLE\t0.001\t0.001\t32\t0.1\t0\t0\t0.1",
            "SP1\tREMOVAL\t1\t0\t0\t1\t0\t0\t",
            "",
            "[JUNCTIONS]",
            "J1\t100.5\t4\t0\t0\t0",
            "",
            "[OUTFALLS]",
            "O1\t97\tFREE\tYES\t",
            "O2\t96\tTIMESERIES\tTS2\tNO\t",
            "O3\t95\tTIDAL\tTC1\tNO\t",
            "",
            "[DIVIDERS]",
            "D1\t99\tC1\tWEIR\t0.2\t1\t3.3\t3\t0\t0\t0",
            "D2\t99\tC1\tCUTOFF\t0.5\t3\t0\t0\t0",
            "",
            "[STORAGE]",
            "SU1\t98\t5\t1\tTABULAR\tSC1\t0\t0\t0\t0\t0",
            "SU2\t98\t5\t1\tCYLINDRICAL\t10\t10\t0\t0\t0\t0\t0\t0",
            "",
            "[CONDUITS]",
            "C1\tJ1\tD1\t120\t0.013\t0\t0\t0\t0",
            "C2\tD1\tSU1\t80\t0.015\t0\t0\t0\t0",
            "C3\tD2\tO1\t80\t0.015\t0\t0\t0\t0",
            "",
            "[OUTLETS]",
            "OL1\tSU1\tO2\t0.5\tTABULAR/HEAD\tRC1\tYES",
            "",
            "[WEIRS]",
            "W1\tSU2\tO3\tROADWAY\t2\t1.4\tNO\t0\t0\tYES\t20\tGRAVEL",
            "",
            "[XSECTIONS]",
            "C1\tEGG\t1.5\t0\t0\t0\t1",
            "C2\tSTREET\tST1\t0\t0\t0\t1",
            "C3\tFORCE_MAIN\t1\t130\t0\t0\t1\t",
            "W1\tRECT_OPEN\t1\t20\t0\t0",
            "",
            "[STREETS]",
            "ST1\t20\t0.5\t4\t0.016\t0\t0\t2\t0\t0\t0",
            "",
            "[INLETS]",
            "IN1\tCURB\t2\t0.5\tHORIZONTAL",
            "IN2\tGRATE\t2\t2\tP_BAR-50\t0\t0",
            "",
            "[INLET_USAGE]",
            "C2\tIN1\tJ1\t1\t0\t0\t0\t0\tON_SAG",
            "",
            "[POLLUTANTS]",
            "TSS\tMG/L\t0\t0\t0\t0\tNO\t*\t0\t0\t0",
            "",
            "[LANDUSES]",
            "RES\t0\t0\t0",
            "",
            "[COVERAGES]",
            "S1\tRES\t100",
            "",
            "[LOADINGS]",
            "S1\tTSS\t1.5",
            "",
            "[BUILDUP]",
            "RES\tTSS\tSAT\t50\t0\t2\tAREA",
            "",
            "[WASHOFF]",
            "RES\tTSS\tEMC\t10\t0\t0\t0",
            "",
            "[TREATMENT]",
            "SU1\tTSS\tR = 0.2",
            "",
            "[INFLOWS]",
            "J1\tTSS\tTS2\tCONCEN\t1.0\t1.0\t0\t",
            "SU1\tTSS\tTS2\tMASS",
            "",
            "[RDII]",
            "J1\tUH1\t10",
            "",
            "[HYDROGRAPHS]",
            "UH1\tRG1",
            "UH1\tALL\tSHORT\t0.1\t1\t2\t0\t0\t0",
            "UH1\tJUN\tLONG\t0.2\t5\t3\t1\t0.1\t0",
            "UH2\tGage2",
            "",
            "[CURVES]",
            "SC1\tStorage\t0\t100",
            "SC1\t5\t200",
            "RC1\tRating\t0\t0",
            "RC1\t2\t1",
            "TC1\tTidal\t0\t1",
            "TC1\t12\t2",
            "",
            "[TIMESERIES]",
            "TS1\tFILE\t\"ts1.dat\"",
            "TS2\t01/15/2024\t00:00\t0",
            "TS2\t01/15/2024\t01:00\t2.5",
            "TS3\t0:00\t1\t1:00\t2",
            "",
            "[PATTERNS]",
            "DP1\tMONTHLY\t1\t1\t1\t1\t1\t1\t1\t1\t1\t1\t1\t1",
            "",
            "[TRANSECTS]",
            "NC\t0.03\t0.03\t0.015",
            "X1\tTR1\t3\t0\t20\t0\t0\t0\t1.5\t2\t0.25",
            "GR\t10\t0\t0\t10\t10\t20",
            "",
            "[EVENTS]",
            "01/15/2024\t06:00\t01/15/2024\t12:00",
            "",
            "[COORDINATES]",
            "J1\t1\t2",
            "O1\t3\t4",
            "O2\t5\t6",
            "O3\t7\t8",
            "D1\t9\t10",
            "D2\t11\t12",
            "SU1\t13\t14",
            "SU2\t15\t16"
        };

        [Fact]
        public void ExportInpFile_KeepsEverySectionTheReaderKnows()
        {
            // Invariant culture makes number and date parsing and formatting the same on every
            // machine, so the JSON comparison does not depend on locale.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            // A fresh folder per run, named with a 32-digit hex Guid, keeps parallel or repeated
            // runs from sharing files.
            string sFolder = Path.Combine(Path.GetTempPath(), "swmm-sections-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
            try
            {
                string sInp = Path.Combine(sFolder, "full.inp"), sExported = Path.Combine(sFolder, "exported.inp"), sError = "";
                File.WriteAllLines(sInp, m_pInp);
                // sError is passed by reference to receive the reader's error text.
                SWMMModelInfo pModel = SWMMModelInfo.GetSWMMModelInfo(sInp, ref sError);
                Assert.NotNull(pModel);
                // FLOW_ROUTING IMPLICIT is read as the Implicit_FSGI routing model, and MAX_TRIALS
                // lands in the implicit options.
                Assert.Equal(RoutingModel.Implicit_FSGI, pModel.OptionSimulation.OptionGeneral.RoutingModel);
                Assert.Equal(12, pModel.OptionSimulation.OptionImplicit.MaxTrials);
                // Subcatchments[1] is S2, whose GWF LATERAL expression is kept verbatim as text.
                Assert.Equal("0.001*(Hgw-Hcb)", pModel.Subcatchments[1].Groundwater.LatExpr);
                // UH1 has two response rows (ALL SHORT and JUN LONG), so its group holds two unit
                // hydrographs.
                Assert.Equal(2, pModel.UHGroups[0].UHs.Count);
                // The X1 row's 1.5 and 0.25 map to the transect's Lfactor and Eoffset.
                Assert.Equal(1.5, pModel.Transects[0].Lfactor, 3);
                Assert.Equal(0.25, pModel.Transects[0].Eoffset, 3);
                // Optional columns left out and names as written.
                Assert.Single(pModel.LIDControls[0].PollutRmvs);
                // The SU1 MASS inflow row stops after its type, and its multiplier is expected to
                // be 1 when absent.
                Assert.Equal(1, pModel.Storages[0].Inflows.Inflows[0].Mfactor);
                // UH2 names a gage that no [RAINGAGES] row defines, and the name is kept as
                // written.
                Assert.Equal("Gage2", pModel.UHGroups[1].Raingage);
                // TS3's one line with two time-value pairs is split into two entries, with the
                // time at index 1 and the value at index 2.
                Assert.Equal(new[] { "0:00 1", "1:00 2" }, pModel.TimeSeries[2].Values.Select(v => v[1] + " " + v[2]));

                // bRelativePath keeps the file names as the model holds them.
                Assert.True(pModel.ExportInpFile(sExported, sFolder, true));
                SWMMModelInfo pRead = SWMMModelInfo.GetSWMMModelInfo(sExported, ref sError);
                // Json.NET serializes the public members of both models, so equal strings mean the
                // re-read model matches the original in every serialized value.
                Assert.Equal(JsonConvert.SerializeObject(pModel), JsonConvert.SerializeObject(pRead));
            }
            finally
            {
                // A failed delete is swallowed so cleanup cannot hide the test's own result.
                try { Directory.Delete(sFolder, true); } catch { }
            }
        }

        [Fact]
        public void GetSWMMModelInfo_ImplicitRoutingStepIsSixRoutingStepsToTheSecond()
        {
            string sInp = Path.Combine(Path.GetTempPath(), "swmm-implicit-" + Guid.NewGuid().ToString("N") + ".inp"), sError = "";
            // Only [OPTIONS] is written, so the routing step is derived with no other sections
            // present.
            File.WriteAllLines(sInp, new[] { "[OPTIONS]", "FLOW_ROUTING\tIMPLICIT", "ROUTING_STEP\t0:00:05", "MAX_TRIALS\t12" });
            try
            {
                SWMMModelInfo pModel = SWMMModelInfo.GetSWMMModelInfo(sInp, ref sError);
                // The five-second ROUTING_STEP is multiplied by six: 5 s times 6 gives 30 s,
                // stored as "0:00:30".
                Assert.Equal("0:00:30", pModel.OptionSimulation.OptionImplicit.RoutingStep);
            }
            finally
            {
                // The temporary input file is removed even when the assertion fails.
                File.Delete(sInp);
            }
        }
    }
}
