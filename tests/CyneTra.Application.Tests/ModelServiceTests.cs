/*
 * Runs ModelService and the water engines on a small EPANET network in which one reservoir feeds
 * two junctions through two pipes over two hours. The first two tests point AppHome at the test's
 * output folder and load the engine libraries before any engine call is made. The last test calls
 * a private progress callback by reflection and loads no engines.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Xunit;

namespace CyneTra.Application.Tests;

public class ModelServiceTests
{
    /// <summary>
    /// The duration of 2:00 and the steps of 1:00 are what ReadOutputTimeInfo must return as 7200
    /// and 3600 seconds.
    /// </summary>
    private const string Network = @"[TITLE]
Two pipes from a reservoir

[JUNCTIONS]
;ID  Elev  Demand
 J1  10    5
 J2  12    3

[RESERVOIRS]
 R1  60

[PIPES]
;ID  Node1  Node2  Length  Diameter  Roughness
 P1  R1     J1     1000    300       100
 P2  J1     J2     500     200       100

[TIMES]
 Duration           2:00
 Hydraulic Timestep 1:00
 Report Timestep    1:00

[OPTIONS]
 Units  LPS

[COORDINATES]
 J1  0    0
 J2  100  0
 R1  -100 0

[END]
";

    [Fact]
    public void AnEpanetModelIsOpenedAndRunThroughTheEngines()
    {
        using var fixture = new ProjectFixture();
        var app = AppService.GetInstance();
        // The engines load from <AppHome>\Bin: the test's own folder holds the engine stand-ins in Bin.
        app.SetAppHome(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
        // A missing engine would stop LoadDlls at a message box; fail here instead.
        Assert.True(File.Exists(Path.Combine(app.GetAppHome(), "Bin", "TwinWater.dll")), "Build the engine stand-ins first: stubs/TwinEngines/build.sh");
        Assert.True(app.LoadDlls());
        Assert.True(app.HasEngineDllLoaded());

        var model = new ModelService(null);
        string folder = fixture.Folder;
        string inp = Path.Combine(folder, "Base.inp");
        string output = Path.Combine(folder, "Base.out");
        File.WriteAllText(inp, Network);

        // The failure text joins every message the fixture caught, so a failed open shows the
        // reason.
        Assert.True(model.OpenEPANET(inp, bRunModel: true, sOutfile: output), string.Join("; ", fixture.Messages.Select(m => m.Description)));
        // Junctions and pipes come back in file order, and the reservoir R1 is not among the
        // junctions.
        Assert.Equal(new[] { "J1", "J2" }, model.ModelInfo.Junctions.Select(j => j.AssetId));
        Assert.Equal(new[] { "P1", "P2" }, model.ModelInfo.Pipes.Select(p => p.AssetId));
        Assert.True(File.Exists(output));

        int start = 0, step = 0, duration = 0;
        string error = "";
        Assert.True(model.ReadOutputTimeInfo(output, ref start, ref step, ref duration, ref error), error);
        Assert.Equal(3600, step);
        Assert.Equal(7200, duration);

        // With no output path given, the run writes beside the input, whatever the case of its extension.
        string upper = Path.Combine(folder, "Net.INP");
        File.WriteAllText(upper, Network);
        Assert.True(model.OpenEPANET(upper, bRunModel: true), string.Join("; ", fixture.Messages.Select(m => m.Description)));
        // The upper-case .INP is opened twice: once with the path as the first argument, and once
        // with null first and the path second. Net.out must then exist in the folder.
        Assert.True(model.OpenEPANET(null, upper, bRunModel: true), string.Join("; ", fixture.Messages.Select(m => m.Description)));
        Assert.True(File.Exists(Path.Combine(folder, "Net.out")));
    }

    [Fact]
    public void TheMultiSpeciesIdGetterHandsBackTheSpeciesName()
    {
        using var fixture = new ProjectFixture();
        var app = AppService.GetInstance();
        app.SetAppHome(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
        Assert.True(app.LoadDlls());
        string inp = Path.Combine(fixture.Folder, "Base.inp"), msx = Path.Combine(fixture.Folder, "Base.msx");
        File.WriteAllText(inp, Network);
        // The species section declares one bulk species, CL2, in MG.
        File.WriteAllText(msx, "[SPECIES]\n BULK CL2 MG\n");
        // Mono binds the engine calls when the method holding them is compiled, so they follow
        // LoadDlls in a method of their own.
        ReadSpecies();

        void ReadSpecies()
        {
            Assert.Equal(ErrorCode.Ok, Engine.WaterEngineAPI.ENopen(inp, Path.Combine(fixture.Folder, "Base.rpt")));
            try
            {
                Assert.Equal(Engine.MSXErrorCode.Ok, Engine.MSXEngineAPI.MSXopen(msx, null));
                // The buffer has room for MAXID characters plus one.
                var name = new System.Text.StringBuilder(Engine.MSXEngineAPI.MAXID + 1);
                Assert.Equal(Engine.MSXErrorCode.Ok, Engine.MSXEngineAPI.MSXgetID(Engine.MSXObjectType.MSX_SPECIES, 1, name, out int length));
                // Species index 1 must come back as the name CL2 with a length of 3.
                Assert.Equal(("CL2", 3), (name.ToString(), length));
            }
            finally
            {
                // MSX is closed before the water engine, the reverse of the order in which they
                // were opened.
                Engine.MSXEngineAPI.MSXclose();
                Engine.WaterEngineAPI.ENclose();
            }
        }
    }

    [Fact]
    public void AutoCalibrationProgressWithoutAWorkerShowsTheGeneration()
    {
        var model = new ModelService(null) { ProgressStatusInfo = new ProgressStatusInfo("Calibration") };
        var callback = typeof(ModelService).GetMethod("ProgressRunAutoCal", BindingFlags.Instance | BindingFlags.NonPublic);
        // Invoke takes the arguments as an array, and the test reads args[4] back after the call.
        // Here 40 is the percentage and 3 the generation, which the asserts expect to see in the
        // progress status.
        var args = new object[] { 40, 3, 0.123456, "", 0 };

        callback.Invoke(model, args);

        Assert.Equal(0, args[4]);
        Assert.Equal("Generation no.: 3", model.ProgressStatusInfo.Message);
        Assert.Equal(40, model.ProgressStatusInfo.HighestPercentageReached);
    }
}
