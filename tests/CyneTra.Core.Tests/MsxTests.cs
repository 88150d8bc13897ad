/*
 * Reads a chlorine decay reaction model written with space-aligned columns and checks what
 * MSXReader parsed. It then exports the model with ExportInpFile and reads the export back to
 * compare options, species, coefficients, pipe and tank expressions and quality. A second test
 * exports a built-in seed and checks that no node quality line is written with an empty node name.
 * Both exports take the water network from WaterModelTests.MakeModel.
 */
using System.IO;
using System.Linq;
using CyneTra.Core.Water.MSX;
using Xunit;

namespace CyneTra.Core.Tests;

public class MsxTests
{
    /// <summary>
    /// Columns are padded with spaces, and the ;free chlorine line sits directly above the BULK
    /// species it describes.
    /// </summary>
    private const string Msx = @"[TITLE]
Chlorine decay

[OPTIONS]
AREA_UNITS   M2
RATE_UNITS   HR
SOLVER       RK5
TIMESTEP     300

[SPECIES]
;free chlorine
BULK   CL2   MG   0.01   0.001

[COEFFICIENTS]
PARAMETER   Kb   0.3

[PIPES]
RATE   CL2   -Kb * CL2

[TANKS]
RATE   CL2   -Kb * CL2

[QUALITY]
GLOBAL   CL2   1.2
NODE     R1    CL2   2.5
";

    [Fact]
    public void ReadAndExportKeepTheReactionModel()
    {
        string sIn = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".msx"), sOut = Path.ChangeExtension(sIn, ".out.msx");
        File.WriteAllText(sIn, Msx);
        string sErr = "";
        // Read reports problems through sErr, and the same string is passed again when the
        // exported file is read.
        MSXModelInfo m = new MSXReader().Read(sIn, ref sErr);

        Assert.Equal((MsxAreaUnits.m2, MsxTimeUnits.HR, MsxSolver.RK5), (m.Options.AreaUnits, m.Options.TimeUnits, m.Options.Solver));
        MsxSpecie cl2 = Assert.Single(m.Species);
        Assert.Equal(("CL2", MsxSpecieType.Bulk, "MG", "free chlorine"), (cl2.AssetId, cl2.Type, cl2.Units, cl2.Description));
        Assert.Equal("-Kb * CL2", Assert.Single(m.Pipes).Exppression);
        // GLOBAL carries no asset, so its AssetId is expected to be null, while the NODE line
        // keeps R1.
        Assert.Equal(new[] { (MsxQualityType.Global, (string)null, 1.2), (MsxQualityType.Node, "R1", 2.5) },
            m.Quality.Select(q => (q.Type, q.AssetId, q.Concen)));

        Assert.True(m.ExportInpFile(WaterModelTests.MakeModel(), sOut));
        string sText = File.ReadAllText(sOut);
        // The export separates fields with tabs and writes the area unit in upper case, while the
        // parsed enum value is m2.
        Assert.Contains("AREA_UNITS\tM2", sText);
        MSXModelInfo pBack = new MSXReader().Read(sOut, ref sErr);
        Assert.Equal((m.Options.AreaUnits, m.Options.TimeUnits, m.Options.Solver, m.Options.TimeStep),
            (pBack.Options.AreaUnits, pBack.Options.TimeUnits, pBack.Options.Solver, pBack.Options.TimeStep));
        Assert.Equal(m.Species.Select(s => (s.AssetId, s.Type, s.Units, s.ATol, s.RTol)), pBack.Species.Select(s => (s.AssetId, s.Type, s.Units, s.ATol, s.RTol)));
        Assert.Equal(m.Coefficients.Select(c => (c.AssetId, c.Type, c.Coeff)), pBack.Coefficients.Select(c => (c.AssetId, c.Type, c.Coeff)));
        Assert.Equal(("-Kb * CL2", "-Kb * CL2"), (Assert.Single(pBack.Pipes).Exppression, Assert.Single(pBack.Tanks).Exppression));
        Assert.Equal(m.Quality.Select(q => (q.Type, q.AssetId, q.SpecieId, q.Concen)), pBack.Quality.Select(q => (q.Type, q.AssetId, q.SpecieId, q.Concen)));
    }

    [Fact]
    public void ExportInpFile_WritesNoQualityLineWithoutItsNode()
    {
        string sOut = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".msx");
        Assert.True(MSXModelInfo.GetModelSeed(MsxModelSeed.Chlorine_Decay_and_Dispersion).ExportInpFile(WaterModelTests.MakeModel(), sOut));
        // A line that opens with NODE and two tabs would be a node quality entry whose node name
        // is empty.
        Assert.DoesNotContain(File.ReadAllLines(sOut), s => s.StartsWith("NODE\t\t"));
    }
}
