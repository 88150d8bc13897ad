using System.IO;
using System.Security.Cryptography;
using System.Text;
using CyneTra.Core.Water;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// The content of the input a water run would use when the input is regenerated from the model:
/// what the model writes as its EPANET input file, captured before the run.
/// </summary>
internal sealed class WaterModelExecutionInputSnapshot
{
    internal WaterModelExecutionInputSnapshot(string inputPath, byte[] content)
    {
        InputPath = inputPath;
        Content = content ?? throw new ArgumentNullException(nameof(content));
    }

    internal string InputPath { get; }

    internal byte[] Content { get; }
}

/// <summary>
/// SHA-256 digests (lowercase hex) of a water run's input and output, so a preview can tell
/// whether they changed before the run it approved.
/// </summary>
internal static class WaterModelExecutionContentDigest
{
    /// <summary>
    /// Writes the model's input to a work file named after the scenario input, so the same model
    /// always gives the same content, and reads it back. The scenario input itself is untouched.
    /// </summary>
    internal static WaterModelExecutionInputSnapshot CaptureRegeneratedInput(WaterModelInfo waterModel, string inputPath)
    {
        ArgumentNullException.ThrowIfNull(waterModel);
        string folder = Path.Combine(Path.GetTempPath(), "AquaTwin", "ExecutionDigest",
            ComputeBytes(Encoding.UTF8.GetBytes(Path.GetFullPath(inputPath))));
        Directory.CreateDirectory(folder);
        string workFile = Path.Combine(folder, Path.GetFileName(inputPath));
        try
        {
            if (!waterModel.ExportEPANETInpFile(workFile) || !File.Exists(workFile))
                throw new InvalidOperationException("The model input could not be regenerated.");
            return new WaterModelExecutionInputSnapshot(inputPath, File.ReadAllBytes(workFile));
        }
        finally
        {
            if (File.Exists(workFile))
                File.Delete(workFile);
        }
    }

    internal static string ComputeRegeneratedInput(WaterModelExecutionInputSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);
        return ComputeBytes(snapshot.Content);
    }

    /// <summary>Throws when the file cannot be read.</summary>
    internal static string ComputeFile(string path)
    {
        using var sha256 = SHA256.Create();
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(sha256.ComputeHash(stream)).ToLowerInvariant();
    }

    private static string ComputeBytes(byte[] content)
    {
        using var sha256 = SHA256.Create();
        return Convert.ToHexString(sha256.ComputeHash(content)).ToLowerInvariant();
    }
}
