/*
 * Reports whether the open ArcGIS Pro project has a readable AquaTwin registration and, if so, its
 * active scenario and asset category. A snapshot is taken on ArcGIS Pro's queued task, holding the
 * project URI, the application's current project key and its in-memory asset registration. The
 * calling thread blocks until that snapshot is ready. The file checks and status assembly then run
 * on the calling thread, and each status this class constructs directly is marked read-only.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Info;
using CyneTra.Mcp.HostState;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// ArcGIS product adapter that exposes the open ArcGIS Pro project through the portable MCP host-state contract.
/// </summary>
internal sealed class ArcGisAquaTwinMcpHostStateProvider : IAquaTwinMcpHostStateProvider
{
    /// <inheritdoc />
    public AquaTwinMcpProjectStatus GetCurrentProjectStatus()
    {
        // GetResult blocks the caller and rethrows any exception raised while capturing, instead
        // of wrapping it in an AggregateException.
        HostStateSnapshot hostState = ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(
                CaptureHostState,
                TaskCreationOptions.None)
            .GetAwaiter()
            .GetResult();

        return BuildStatus(hostState);
    }

    private static AquaTwinMcpProjectStatus BuildStatus(HostStateSnapshot snapshot)
    {
        string? projectPath = NormalizeProjectPath(snapshot.ProjectPath);
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            return AquaTwinMcpProjectStatus.NotReady("No ArcGIS Pro project is open.", "ArcGIS Pro");
        }

        // The registration file sits beside the project under the same name. For
        // "D:\Models\City.aprx", basePath is "D:\Models\City" and the file checked is
        // "D:\Models\City.ATD".
        var projectDir = Path.GetDirectoryName(projectPath) ?? string.Empty;
        var projectName = Path.GetFileNameWithoutExtension(projectPath);
        var basePath = Path.Combine(projectDir, projectName);
        var assetRegInfoPath = basePath + ".ATD";

        if (!File.Exists(assetRegInfoPath))
        {
            return new AquaTwinMcpProjectStatus
            {
                Ready = false,
                Host = "ArcGIS Pro",
                ProjectPath = projectPath,
                ProjectName = projectName,
                Reason = "No AquaTwin project is registered for the current ArcGIS Pro project.",
                ReadOnly = true,
            };
        }

        var projectAssetRegInfo = AssetRegInfo.ReadData(assetRegInfoPath);
        if (projectAssetRegInfo is null)
        {
            return new AquaTwinMcpProjectStatus
            {
                Ready = false,
                Host = "ArcGIS Pro",
                ProjectPath = projectPath,
                ProjectName = projectName,
                Reason = "AquaTwin project registration could not be read for the current ArcGIS Pro project.",
                ReadOnly = true,
            };
        }

        var currentProjectKey = NormalizeProjectPath(snapshot.CurrentProjectKey);
        // The live registration from the asset service is preferred only when two things hold: the
        // application's current project key, normalized the same way, equals basePath ignoring
        // case, and that registration is not null. Otherwise the copy just read from disk is used.
        AssetRegInfo? assetRegInfo = string.Equals(
                currentProjectKey,
                basePath,
                StringComparison.OrdinalIgnoreCase)
                  && snapshot.AssetRegInfo is not null
            ? snapshot.AssetRegInfo
            : projectAssetRegInfo;

        // A missing or blank active scenario is reported as "Base". The null-forgiving operator
        // below holds because projectAssetRegInfo was checked for null above and the live copy is
        // only chosen when non-null.
        var scenario = string.IsNullOrWhiteSpace(assetRegInfo?.ActiveScenario)
            ? "Base"
            : assetRegInfo!.ActiveScenario;
        return new AquaTwinMcpProjectStatus
        {
            Ready = true,
            Host = "ArcGIS Pro",
            ProjectPath = projectPath,
            ProjectName = projectName,
            ActiveScenario = scenario,
            AssetCategory = assetRegInfo!.AssetCategory.ToString(),
            ReadOnly = true,
        };
    }

    private static HostStateSnapshot CaptureHostState()
    {
        return new HostStateSnapshot(
            Project.Current?.URI,
            CyneTra.Application.ProjectService.GetInstance()?.ProjectInfo?.ProjectKey,
            CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo);
    }

    /// <summary>
    /// Removes every "\.backups" segment when one appears after the first character, so
    /// "D:\Models\.backups\City.aprx" becomes "D:\Models\City.aprx". Null, empty, a path without
    /// the segment, and a path starting with it are returned unchanged.
    /// </summary>
    private static string? NormalizeProjectPath(string? projectPath)
    {
        if (!string.IsNullOrEmpty(projectPath)
            && projectPath.IndexOf("\\.backups") > 0)
        {
            return projectPath.Replace("\\.backups", string.Empty);
        }

        return projectPath;
    }

    private sealed class HostStateSnapshot
    {
        public HostStateSnapshot(
            string? projectPath,
            string? currentProjectKey,
            AssetRegInfo? assetRegInfo)
        {
            ProjectPath = projectPath;
            CurrentProjectKey = currentProjectKey;
            AssetRegInfo = assetRegInfo;
        }

        public string? ProjectPath { get; }

        public string? CurrentProjectKey { get; }

        public AssetRegInfo? AssetRegInfo { get; }
    }
}
