/*
 * Checks two IOUtl helpers against real files under the temp folder: CopyFolder with one subfolder
 * left out, and WriteListToCSVFile with a value that needs CSV quoting.
 */
using System.IO;
using CyneTra.Core.Utl;
using Xunit;

namespace CyneTra.Core.Tests;

public class IOUtlTests
{
    /// <summary>
    /// Returns a fresh path under the temp folder built from a new GUID; nothing is created there,
    /// so each caller makes its own folder or file.
    /// </summary>
    private static string TempDir() => Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString());

    [Fact]
    public void CopyFolder_WithTheModelGdbExcludedKeepsTheTargetDatabase()
    {
        string sFrom = TempDir(), sTo = TempDir();
        Directory.CreateDirectory(Path.Combine(sFrom, "Model.gdb"));
        Directory.CreateDirectory(Path.Combine(sTo, "Model.gdb"));
        File.WriteAllText(Path.Combine(sFrom, "Model.gdb", "a00000001.gdbtable"), "shared");
        File.WriteAllText(Path.Combine(sTo, "Model.gdb", "a00000001.gdbtable"), "local");
        File.WriteAllText(Path.Combine(sFrom, "Base.run"), "run");
        // The third argument names Model.gdb, and the expected pair shows Base.run arrives while
        // the target's own table keeps 'local' instead of the source's 'shared'.
        IOUtl.CopyFolder(sFrom, sTo, "Model.gdb");
        Assert.Equal(("run", "local"), (File.ReadAllText(Path.Combine(sTo, "Base.run")), File.ReadAllText(Path.Combine(sTo, "Model.gdb", "a00000001.gdbtable"))));
    }

    [Fact]
    public void WriteListToCSVFile_QuotesAValueHoldingACommaOrAQuote()
    {
        string sFile = TempDir() + ".csv";
        Assert.True(IOUtl.WriteListToCSVFile(new object[] { new { AssetId = "P1", Note = "8\" PVC, lined" } }, sFile));
        // The header comes from the anonymous type's property names in order; the note is wrapped
        // in quotes and its inner quote is doubled.
        Assert.Equal(new[] { "AssetId,Note", "P1,\"8\"\" PVC, lined\"" }, File.ReadAllLines(sFile));
    }
}
