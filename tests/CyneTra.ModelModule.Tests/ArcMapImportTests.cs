/*
 * Writes small dBASE tables with DbfWriter into a folder standing as an old project database, runs
 * the ArcMap water or sewer import on it, and checks the network or saved selection that comes
 * out. The water test builds its services on a Unity container and calls the importer's non-public
 * static methods by reflection. The sewer tests create a project, delete its Base.inp, create the
 * Model.gdb folder, write an empty .MXD and drive the import command through its open-file dialog.
 * Results are read through the shared service instances.
 */
using System.Reflection;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using Prism.Events;
using Prism.Unity;
using Unity;
using Xunit;

namespace CyneTra.ModelModule.Tests;

/// <summary>
/// The legacy ArcMap water and sewer project imports: the network is built from the project's DBF
/// tables and its saved selection becomes a project selection of the imported assets.
/// </summary>
public class ArcMapImportTests
{
    /// <summary>
    /// The first row gives the column names, all character fields 20 wide; each later row is
    /// written as a name-to-value map, so every row needs as many values as there are names.
    /// </summary>
    static void Table(string file, params string[][] rows)
    {
        // The table's folder is created first, so nested ones such as SELSET need no separate
        // setup.
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        var fields = rows[0].Select(name => (DbfField)new DbfCharacterField(name, 20)).ToList();
        using var writer = new DbfWriter(file, fields);
        foreach (string[] row in rows.Skip(1))
            writer.Write(rows[0].Select((name, i) => (name, (object)row[i])).ToDictionary(p => p.name, p => p.Item2));
    }

    [Fact]
    public void AnArcMapWaterProjectImportSavesItsSelectionsAgainstTheImportedNetwork()
    {
        // A GUID folder keeps runs apart; it is not deleted afterwards.
        string folder = Path.Combine(Path.GetTempPath(), "arcmap-" + Guid.NewGuid().ToString("N"));
        string db = Path.Combine(folder, "Old.IWDB");
        var container = new UnityContainer();
        // The event aggregator is registered as a singleton, so the services built below share one
        // instance.
        container.RegisterSingleton<IEventAggregator, EventAggregator>();
        new ServiceModule().RegisterTypes(new UnityContainerExtension(container));
        var events = container.Resolve<IEventAggregator>();
        ProjectService.GetInstance().SetProjectPath(folder);
        // Sets the water category and the data folder before the importer reads or saves anything.
        new AssetService(events).AssetRegInfo = new AssetRegInfo { AssetCategory = AssetCategory.Water, AssetDataPath = folder };
        new ModelService(events);
        Table(Path.Combine(db, "NODE.DBF"), new[] { "ID", "X", "Y" }, new[] { "J1", "0", "0" }, new[] { "J2", "100", "0" });
        Table(Path.Combine(db, "LINK.DBF"), new[] { "ID", "FROM", "TO" }, new[] { "P1", "J1", "J2" });
        Table(Path.Combine(db, "JUNCTION.DBF"), new[] { "ID" }, new[] { "J1" }, new[] { "J2" });
        Table(Path.Combine(db, "DEMAND.DBF"), new[] { "ID", "DEMAND1" }, new[] { "J2", "5" });
        Table(Path.Combine(db, "PIPE.DBF"), new[] { "ID" }, new[] { "P1" });
        Table(Path.Combine(db, "PIPEHYD.DBF"), new[] { "ID", "LENGTH", "DIAMETER" }, new[] { "P1", "100", "8" });
        // The saved selection holds a junction, a pipe and GONE, an ID that is not in the network.
        Table(Path.Combine(db, "SELSET", "ZONE1.DBF"), new[] { "ID" }, new[] { "J2" }, new[] { "P1" }, new[] { "GONE" });
        // The writer names its files .dbf, as does the DBF reader, but the importer looks for
        // NODE.DBF and the like: one file where names ignore case, two here.
        foreach (string file in Directory.GetFiles(db, "*.dbf")) File.Copy(file, Path.ChangeExtension(file, ".DBF"));
        // BuildModel is matched by name and one parameter; Single throws if none or several match.
        var import = typeof(ArcMapWaterImport);
        object result = import.GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
            .Single(m => m.Name == "BuildModel" && m.GetParameters().Length == 1).Invoke(null, new object[] { db })!;

        import.GetMethod("ImportProjectSelectionsAndQueries", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new[] { db, result, null });

        // The selection is stored by asset type, so J2 and P1 come back under different types.
        SelectionInfo selection = AssetService.GetInstance().GetSelectionInfo("ZONE1");
        Assert.Equal(new[] { "J2" }, selection.GetAssetIDs((int)WaterAssetType.Junction));
        Assert.Equal(new[] { "P1" }, selection.GetAssetIDs((int)WaterAssetType.Pipe));
        // The result's type is not public here, so its properties are read by reflection.
        object Property(string name) => result.GetType().GetProperty(name)!.GetValue(result)!;
        Assert.Equal(1, Property("ImportedSelectionCount"));
        // GONE is dropped from the selection and reported once in the warnings.
        Assert.Contains("Saved selection 'ZONE1' omitted 1 ID(s) not found in the model.", (List<string>)Property("Warnings"));
    }

    [Fact]
    public void AnArcMapSewerProjectsFileRainGageAndRectangularOrificeAreWrittenInTheirKeywords()
    {
        var project = new WaterProject(AssetCategory.Sewer, WaterProject.SewerNetwork);
        // A new project: no network file yet, and the twin's geodatabase the import asks for.
        File.Delete(Path.Combine(project.Folder, "Base.inp"));
        // The import asks for the project's Model.gdb, so only the folder is needed.
        Directory.CreateDirectory(ProjectService.GetInstance().GetProjectFolder(true) + "\\Model.gdb");
        string db = Path.Combine(project.Folder, "Old.ISDB");
        Table(Path.Combine(db, "RAINGAGE.dbf"), new[] { "ID", "DESCRIPT", "TAG", "X", "Y", "FORMAT", "INTERVAL", "SCF", "DATA_TYPE", "FILENAME", "STATION", "UNIT", "TIMESERIES" },
            new[] { "RG1", "", "", "0", "0", "0", "1:00", "1", "1", "rain.dat", "ST1", "0", "" });
        // A rectangular side orifice.
        Table(Path.Combine(db, "ORIFHYD.dbf"), new[] { "ID", "TYPE", "SHAPE_TYPE", "HEIGHT", "WIDTH", "CREST_HEIG", "CD", "FLAP_GATE", "TIME_OPEN" }, new[] { "O1", "1", "2", "1", "2", "0", "0.65", "0", "0" });
        // Each .dbf also gets an .DBF copy, so the importer finds the upper-case name as well.
        foreach (string file in Directory.GetFiles(db, "*.dbf")) File.Copy(file, Path.ChangeExtension(file, ".DBF"));
        string mxd = Path.Combine(project.Folder, "Old.MXD");
        // The MXD is empty; it exists only to be picked in the open dialog.
        File.WriteAllText(mxd, "");

        // Runs the import command and answers its "Open" dialog with the MXD path.
        Dialogs.Drive(CyneTra.ModelModule.SWMM.ArcMapSWMMImport.ImportArcMapSWMMProject, ExchangeTests.ChooseFile(mxd, "Open"));

        // Waits for the completion message and shows the project's text if it never comes.
        Assert.True(project.WaitFor("InfoSWMM project import completed."), project.Text);
        string inp = Path.Combine(project.Folder, "Imported.inp");
        Assert.True(ModelService.GetInstance().SWMMModelInfo.ExportInpFile(inp, project.Folder));
        // The gage line must carry interval 1:00, factor 1, the FILE keyword, the rain file and
        // station ST1; \S* lets the file name carry a path or quotes.
        Assert.Matches(@"\nRG1\s+\S+\s+1:00\s+1\s+FILE\s+\S*rain\.dat\S*\s+ST1\s", File.ReadAllText(inp));
        // The orifice's rectangular shape is written as RECT_CLOSED with height 1 and width 2.
        Assert.Matches(@"\nO1\s+RECT_CLOSED\s+1\s+2\s", File.ReadAllText(inp));
    }

    [Fact]
    public void AnArcMapSewerProjectsPipeInvertsAreWrittenAsElevationOffsets()
    {
        var project = new WaterProject(AssetCategory.Sewer, WaterProject.SewerNetwork);
        File.Delete(Path.Combine(project.Folder, "Base.inp"));
        Directory.CreateDirectory(ProjectService.GetInstance().GetProjectFolder(true) + "\\Model.gdb");
        string db = Path.Combine(project.Folder, "Old.IEDB");
        // The pipe has only inverts (95 and 94), no offsets, so the export must set LINK_OFFSETS
        // to ELEVATION.
        Table(Path.Combine(db, "PIPEHYD.dbf"), new[] { "ID", "LENGTH", "FROM_INV", "TO_INV", "COEFF", "DIAMETER" }, new[] { "C1", "400", "95", "94", "0.013", "12" });
        foreach (string file in Directory.GetFiles(db, "*.dbf")) File.Copy(file, Path.ChangeExtension(file, ".DBF"));
        string mxd = Path.Combine(project.Folder, "Old.MXD");
        File.WriteAllText(mxd, "");

        Dialogs.Drive(CyneTra.ModelModule.SWMM.ArcMapSewerImport.ImportArcMapSewerProject, ExchangeTests.ChooseFile(mxd, "Open"));

        string inp = Path.Combine(project.Folder, "Imported.inp");
        Assert.True(ModelService.GetInstance().SWMMModelInfo.ExportInpFile(inp, project.Folder));
        Assert.Matches(@"\nLINK_OFFSETS\s+ELEVATION\s", File.ReadAllText(inp));
    }

    // MHHYD.DBF with the ten inflow slots the importer reads, all empty.
    static void Manholes(string db, params (string id, string rim)[] manholes)
    {
        // ID and RIM_ELEV, then LOAD, PATTERN and TYPE for slots 1 to 10, giving 32 columns.
        string[] columns = new[] { "ID", "RIM_ELEV" }.Concat(Enumerable.Range(1, 10).SelectMany(n => new[] { "LOAD" + n, "PATTERN" + n, "TYPE" + n })).ToArray();
        // Each manhole fills only its ID and rim, and every inflow column stays empty.
        Table(Path.Combine(db, "MHHYD.dbf"), new[] { columns }.Concat(manholes.Select(m => columns.Select(c => c == "ID" ? m.id : c == "RIM_ELEV" ? m.rim : "").ToArray())).ToArray());
    }

    [Fact]
    public void AnArcMapSewerManholeKeepsItsRimAndTakesTheDepthOfItsDeepestPipe()
    {
        var project = new WaterProject(AssetCategory.Sewer, WaterProject.SewerNetwork);
        File.Delete(Path.Combine(project.Folder, "Base.inp"));
        Directory.CreateDirectory(ProjectService.GetInstance().GetProjectFolder(true) + "\\Model.gdb");
        string db = Path.Combine(project.Folder, "Old.IEDB");
        // M1 has rim 100; C1 leaves it at invert 90 and C2 enters it at 95.
        Manholes(db, ("M1", "100"));
        Table(Path.Combine(db, "PIPEHYD.dbf"), new[] { "ID", "LENGTH", "FROM_INV", "TO_INV", "COEFF", "DIAMETER" },
            new[] { "C1", "100", "90", "89", "0.013", "12" }, new[] { "C2", "100", "96", "95", "0.013", "12" });
        Table(Path.Combine(db, "LINK.dbf"), new[] { "ID", "FROM", "TO" }, new[] { "C1", "M1", "M2" }, new[] { "C2", "M0", "M1" });
        foreach (string file in Directory.GetFiles(db, "*.dbf")) File.Copy(file, Path.ChangeExtension(file, ".DBF"));
        string mxd = Path.Combine(project.Folder, "Old.MXD");
        File.WriteAllText(mxd, "");

        Dialogs.Drive(CyneTra.ModelModule.SWMM.ArcMapSewerImport.ImportArcMapSewerProject, ExchangeTests.ChooseFile(mxd, "Open"));

        var manhole = ModelService.GetInstance().SWMMModelInfo.Junctions.Single(j => j.AssetId == "M1");
        // The lower invert, 90, becomes the elevation, so the depth is 100 − 90 = 10.
        Assert.Equal(90, manhole.Elevation);
        Assert.Equal(100, manhole.RimElv);
    }

    [Fact]
    public void AnArcMapSewerScenarioWithActiveListsKeepsTheOutletJunctionAndConnectorOfAnActiveOutfall()
    {
        var project = new WaterProject(AssetCategory.Sewer, WaterProject.SewerNetwork);
        File.Delete(Path.Combine(project.Folder, "Base.inp"));
        Directory.CreateDirectory(ProjectService.GetInstance().GetProjectFolder(true) + "\\Model.gdb");
        // Opening a project gives it information tables; the import files outfalls in them.
        ModelService.GetInstance().InfoTables = new InfoTables();
        string db = Path.Combine(project.Folder, "Old.IEDB");
        // O1 is an outfall that two pipes reach, so the import moves it and joins the pipes to it
        // through the junction O1_ATOUTLET and the conduit C1_ATOUTLET.
        Table(Path.Combine(db, "MANHOLE.dbf"), new[] { "ID", "TYPE" }, new[] { "O1", "2" });
        Manholes(db, ("M1", "100"), ("M2", "100"), ("O1", "90"));
        Table(Path.Combine(db, "PIPEHYD.dbf"), new[] { "ID", "LENGTH", "FROM_INV", "TO_INV", "COEFF", "DIAMETER" },
            new[] { "C1", "100", "95", "90", "0.013", "12" }, new[] { "C2", "100", "95", "90", "0.013", "12" });
        Table(Path.Combine(db, "NODE.dbf"), new[] { "ID", "X", "Y" }, new[] { "M1", "0", "100" }, new[] { "M2", "100", "100" }, new[] { "O1", "50", "0" });
        Table(Path.Combine(db, "LINK.dbf"), new[] { "ID", "FROM", "TO" }, new[] { "C1", "M1", "O1" }, new[] { "C2", "M2", "O1" });
        Table(Path.Combine(db, "VERTEX.dbf"), new[] { "ID", "SEQ", "X", "Y" }, new[] { "C1", "1", "0", "100" }, new[] { "C2", "1", "100", "100" });
        // One scenario, BASE, made active by Project.ini; ANODE and ALINK list the active nodes
        // and links.
        Table(Path.Combine(db, "SCENARIO.dbf"), new[] { "ID", "PARENT", "DESCRIPT" }, new[] { "BASE", "", "" });
        Table(Path.Combine(db, "ANODE.dbf"), new[] { "ID" }, new[] { "M1" }, new[] { "M2" }, new[] { "O1" });
        Table(Path.Combine(db, "ALINK.dbf"), new[] { "ID" }, new[] { "C1" }, new[] { "C2" });
        File.WriteAllText(Path.Combine(db, "Project.ini"), "[Scenario]\nActive Scenario ID=BASE\n");
        foreach (string file in Directory.GetFiles(db, "*.dbf")) File.Copy(file, Path.ChangeExtension(file, ".DBF"));
        string mxd = Path.Combine(project.Folder, "Old.MXD");
        File.WriteAllText(mxd, "");

        Dialogs.Drive(CyneTra.ModelModule.SWMM.ArcMapSewerImport.ImportArcMapSewerProject, ExchangeTests.ChooseFile(mxd, "Open"));

        // Reads the scenario's saved model from its run path, not the in-memory model.
        var scenario = CyneTra.Core.SWMM.SWMMModelInfo.ReadData(AssetService.GetInstance().GetModelRunPath("Base"));
        // C2 is joined to the moved outfall through the new junction.
        Assert.Equal("O1_ATOUTLET", scenario.Conduits.Single(c => c.AssetId == "C2").ToNodeId);
        // O1_ATOUTLET and C1_ATOUTLET are missing from ANODE and ALINK, yet both must stay active
        // because their outfall is.
        Assert.True(scenario.Junctions.Single(j => j.AssetId == "O1_ATOUTLET").Active);
        Assert.True(scenario.Conduits.Single(c => c.AssetId == "C1_ATOUTLET").Active);
    }
}
