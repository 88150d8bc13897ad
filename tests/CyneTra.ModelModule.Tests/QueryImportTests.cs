/*
 * Imports an old project's queries, query sets and saved selections into an open water project.
 * The test writes the source tables as dBASE files into an Old.IWDB folder, then answers the
 * import's Open dialog with an empty Old.MXD beside that folder. It checks three things: the
 * completion message counts, that the loaded twin keeps both pipes, and what each saved query
 * returns against the twin.
 */
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using NetTopologySuite.IO.Esri.Dbf;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using Xunit;

namespace CyneTra.ModelModule.Tests;

/// <summary>An old project's queries and selections imported into a project whose twin is loaded.</summary>
public class QueryImportTests
{
    /// <summary>
    /// Writes a dBASE table whose first row holds the field names and whose later rows hold the
    /// values. Every field is a 40-character text field, so the first row is required.
    /// </summary>
    static void Table(string file, params string[][] rows)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        // Each field name is paired by position with the row's value. A data row therefore needs
        // at least as many values as the header has names.
        using var writer = new DbfWriter(file, rows[0].Select(name => (DbfField)new DbfCharacterField(name, 40)).ToList());
        foreach (string[] row in rows.Skip(1))
            writer.Write(rows[0].Select((name, i) => (name, (object)row[i])).ToDictionary(p => p.name, p => p.Item2));
    }

    [Fact]
    public async Task ImportingAnOldProjectsQueriesKeepsTheTwinAndSavesItsQueriesAndSelections()
    {
        // P1 300 mm, P2 200 mm; the info tables as the add-in's project open leaves them.
        var project = WaterProject.Opened();
        ModelService.GetInstance().InfoTables = new InfoTables();
        string db = Path.Combine(project.Folder, "Old.IWDB");
        // P1 is cast iron (CI) and P2 is ductile iron (DI). Only P1 matches the IWCI query.
        Table(Path.Combine(db, "PIPE.dbf"), new[] { "ID", "MATERIAL" }, new[] { "P1", "CI" }, new[] { "P2", "DI" });
        Table(Path.Combine(db, "QUERY.dbf"), new[] { "ID", "ELEMENT", "QUERY", "QUERY2", "DESCRIPT" },
            new[] { "IWBIG", "5", "PIPEHYD->DIAMETER > 250", "", "" }, new[] { "IWCI", "5", "PIPE->MATERIAL = \"CI\"", "", "" });
        Table(Path.Combine(db, "QRYSET.dbf"), new[] { "ID" }, new[] { "MAINS" });
        // Both queries belong to the one MAINS set. This gives the "1 query sets" in the expected
        // message.
        Table(Path.Combine(db, "QSETDATA.dbf"), new[] { "ID", "QUERY_ID" }, new[] { "MAINS", "IWBIG" }, new[] { "MAINS", "IWCI" });
        // The selection lists P2 before P1. The check further down sorts the IDs, so the stored
        // order does not matter.
        Table(Path.Combine(db, "SELSET", "BIGSEL.dbf"), new[] { "ID" }, new[] { "P2" }, new[] { "P1" });
        // The importer asks for NODE.DBF and the like, the writer makes .dbf (the selections are listed ignoring case).
        foreach (string file in Directory.GetFiles(db, "*.dbf")) File.Copy(file, Path.ChangeExtension(file, ".DBF"));
        string mxd = Path.Combine(project.Folder, "Old.MXD");
        // Only the path is used here. The empty file gives the Open dialog something to pick
        // beside Old.IWDB.
        File.WriteAllText(mxd, "");

        Dialogs.Drive(ArcMapWaterImport.ImportArcMapWaterQuery, ExchangeTests.ChooseFile(mxd, "Open"));

        Assert.True(project.WaitFor(" 1 saved selections, 2 saved queries, and 1 query sets were imported."), project.Text);
        Assert.Equal(2, project.Model.Pipes.Count);
        // The type argument picks the pipe IDs out of the BIGSEL selection.
        Assert.Equal(new[] { "P1", "P2" }, AssetService.GetInstance().GetSelectionInfo("BIGSEL").GetAssetIDs((int)WaterAssetType.Pipe).OrderBy(p => p));
        QueryInfo big = AssetService.GetInstance().GetQueryInfo("IWBIG"), ci = AssetService.GetInstance().GetQueryInfo("IWCI");
        // The PIPEHYD query is run against the digital twin, while the PIPE query is run against
        // the information tables.
        Assert.Equal((DataSourceType.DigitalTwin, DataSourceType.InformationTable), (big.DataSourceType, ci.DataSourceType));
        Assert.Equal(new[] { "P1" }, await AssetModule.AssetModule.GetSavedQueryIDSet(big));
        Assert.Equal(new[] { "P1" }, await AssetModule.AssetModule.GetSavedQueryIDSet(ci));
    }
}
