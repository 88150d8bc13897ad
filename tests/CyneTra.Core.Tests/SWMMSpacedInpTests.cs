/*
 * Reads a small SWMM input whose columns are padded with spaces, as the SWMM editor saves them,
 * and checks that the infiltration option, a junction, a conduit and its cross-section come
 * through with the right values.
 */
using System.IO;
using System.Linq;
using CyneTra.Core.SWMM;
using CyneTra.Editor.SWMM;
using Xunit;

namespace CyneTra.Core.Tests;

public class SWMMSpacedInpTests
{
    [Fact]
    public void Read_TakesColumnsAlignedWithSpacesAsTheSWMMEditorWritesThem()
    {
        string sInp = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".inp");
        // The input includes a ;;Name header line and a ;outfall pipe comment line, and neither
        // may be read as an asset.
        File.WriteAllText(sInp, @"[OPTIONS]
FLOW_UNITS           CFS
INFILTRATION         MODIFIED_HORTON

[JUNCTIONS]
;;Name           Elevation  MaxDepth
J1               100        8

[OUTFALLS]
O1               90         FREE

[CONDUITS]
C1               J1               O1               400        0.013
;outfall pipe

[XSECTIONS]
C1               FORCE_MAIN   1.5              130        0          0          2
");
        string sErr = "";
        SWMMModelInfo m = new SWMMInpReader().Read(sInp, ref sErr);

        Assert.Equal(InfiltrationType.MODIFIED_HORTON, m.OptionSimulation.OptionGeneral.InfilModel);
        Assert.Equal(100.0, m.Junctions.Single().Elevation);
        Conduit c = m.Conduits.Single();
        Assert.Equal(("J1", "O1", 400.0), (c.FromNodeId, c.ToNodeId, c.Length));
        // For FORCE_MAIN the second geometry value, 130, lands in G2, and the last column gives 2
        // barrels.
        Assert.Equal((XsectType.FORCE_MAIN, 1.5, 130.0, 2), (c.XSection.Shape, c.XSection.G1, c.XSection.G2, c.XSection.Barrels));
    }
}
