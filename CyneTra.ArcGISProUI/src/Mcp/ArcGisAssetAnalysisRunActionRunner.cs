/*
 * Runs asset analysis definitions (LOF, COF, risk, R&R Diagram and remaining useful life) as
 * actions that go through a preview step and then a run step. Preview looks up the named
 * definition in the asset service, serializes it to JSON, hashes that JSON into a digest and
 * reports the project-relative result path and side effects. Run deserializes the definition JSON
 * carried in the prepared preview and builds a fresh preview to check execution start
 * authorization. It then hands off to a runner for that kind, which calls AssetAnalysisRunService
 * and requests an asset tree refresh when the run succeeds. Capability ids are trimmed before any
 * comparison, and ids outside the five run ids go to AssetAnalysisMcpActionHandler for
 * availability or come back as not supported.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.SecondaryData;
using CyneTra.AssetModule.Risk;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using Newtonsoft.Json;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisAssetAnalysisRunActionRunner : IAssetAnalysisRunActionRunner
{
    /// <summary>
    /// Called only after a run has succeeded; whatever RequestRefresh returns is echoed in the
    /// success payload as assetTreeRefresh.
    /// </summary>
    private readonly IArcGisAssetTreeRefreshScheduler _assetTreeRefresh;

    internal ArcGisAssetAnalysisRunActionRunner(IArcGisAssetTreeRefreshScheduler assetTreeRefresh)
    {
        _assetTreeRefresh = assetTreeRefresh ?? throw new ArgumentNullException(nameof(assetTreeRefresh));
    }

    /// <summary>
    /// Static, so availability can be checked without an instance. For run ids, an
    /// InvalidOperationException such as a project that is not ready gives its message as is. Any
    /// other exception gets a readiness prefix, so this method reports unavailability instead of
    /// throwing.
    /// </summary>
    public static CapabilityAvailability GetActionAvailability(string capabilityId)
    {
        var normalized = Normalize(capabilityId);
        if (!IsRunCapability(normalized))
        {
            return AssetAnalysisMcpActionHandler.GetAvailability(normalized);
        }

        try
        {
            var service = EnsureProjectReady();
            // LOF, COF, risk and rehab need at least one non-blank analysis file path for the
            // active asset type. RUL only needs a definition named "Base" to exist.
            return normalized switch
            {
                "asset.lof.run" => HasAnalysisFiles(service, AssetNameType.Lof)
                    ? CapabilityAvailability.Available()
                    : CapabilityAvailability.Unavailable("No LOF definitions are available to run."),
                "asset.cof.run" => HasAnalysisFiles(service, AssetNameType.Cof)
                    ? CapabilityAvailability.Available()
                    : CapabilityAvailability.Unavailable("No COF definitions are available to run."),
                "asset.risk.run" => HasAnalysisFiles(service, AssetNameType.Risk)
                    ? CapabilityAvailability.Available()
                    : CapabilityAvailability.Unavailable("No risk definitions are available to run."),
                "asset.rehab.run" => HasAnalysisFiles(service, AssetNameType.Rehab)
                    ? CapabilityAvailability.Available()
                    : CapabilityAvailability.Unavailable("No R&R Diagram definitions are available to run."),
                "asset.rul.run" => HasRulBase(service)
                    ? CapabilityAvailability.Available()
                    : CapabilityAvailability.Unavailable("Remaining Useful Life Base definition is not available to run."),
                _ => CapabilityAvailability.Unavailable("Asset analysis run capability is not registered.")
            };
        }
        catch (InvalidOperationException exc)
        {
            return CapabilityAvailability.Unavailable(exc.Message);
        }
        catch (Exception exc)
        {
            return CapabilityAvailability.Unavailable("Asset analysis run readiness could not be evaluated. " + exc.Message);
        }
    }

    /// <summary>
    /// Instance form of the static check, so both entry points give the same answer.
    /// </summary>
    public CapabilityAvailability GetAvailability(string capabilityId) => GetActionAvailability(capabilityId);

    /// <summary>
    /// Resolves and validates the target without running anything; the whole preview, including the
    /// definition JSON and digest, is returned as the payload. Only InvalidOperationException and
    /// AssetAnalysisInvalidRequestException are turned into results here; any other exception
    /// propagates to the caller.
    /// </summary>
    public ActionResult Preview(ActionPreviewRequest request)
    {
        var capabilityId = Normalize(request.CapabilityId);
        if (!IsRunCapability(capabilityId))
            return ActionResult.NotSupported(capabilityId);

        try
        {
            var preview = ResolvePreview(capabilityId, request.Arguments);
            return ActionResult.Success(
                capabilityId,
                nameof(ArcGisAssetAnalysisRunActionRunner),
                preview,
                "Asset analysis run target resolved.");
        }
        catch (InvalidOperationException exc)
        {
            // A validation diagnostic is attached for LOF, COF, risk and rehab failures; RUL
            // failures carry none.
            var lofCofCapability = capabilityId is "asset.lof.run" or "asset.cof.run" or "asset.risk.run" or "asset.rehab.run";
            return ActionResult.NotReady(capabilityId, exc.Message,
                payload: null, validation: lofCofCapability ? AssetLofActionArguments.GetDiagnostic(exc) : null);
        }
        catch (AssetAnalysisInvalidRequestException exc)
        {
            return ActionResult.InvalidRequest(capabilityId, exc.Message, AssetLofActionArguments.GetDiagnostic(exc));
        }
    }

    /// <summary>
    /// The definition that actually runs is the one serialized into preparedPreview, not a fresh
    /// lookup. Deserializing comes first, so an empty or invalid plan fails before any
    /// authorization is attempted. An AssetAnalysisInvalidRequestException becomes InvalidRequest;
    /// every other exception, including the InvalidOperationException thrown by the plan and name
    /// checks, becomes NotReady with a "run failed" prefix.
    /// </summary>
    public ActionResult Run(
        ActionRunRequest request,
        AssetAnalysisDirectActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        var capabilityId = Normalize(request.CapabilityId);
        if (!IsRunCapability(capabilityId))
            return ActionResult.NotSupported(capabilityId);

        try
        {
            // Use the prepared preview for the approved definition payload.
            var preparedDefinition = DeserializePreparedDefinition(capabilityId, preparedPreview.PreparedDefinitionJson);

            // Check execution start authorization against a fresh preview.
            var currentPreview = ResolvePreview(capabilityId, request.Arguments);
            // The fresh preview is cast to IExecutionAuthorizationTarget so its authorization
            // target can be passed to TryStart. If TryStart refuses, its reason is returned with
            // the staleExecutionContext diagnostic and no analysis runs.
            if (!executionStart.TryStart(((IExecutionAuthorizationTarget)currentPreview).GetAuthorizationTarget(), out var reason))
                return ActionResult.NotReady(capabilityId, reason,
                    new { diagnostic = "staleExecutionContext" });

            // LOF and COF share one runner and are told apart by the isCof flag.
            return capabilityId switch
            {
                "asset.lof.run" => RunLofCof(preparedPreview, preparedDefinition, false),
                "asset.cof.run" => RunLofCof(preparedPreview, preparedDefinition, true),
                "asset.risk.run" => RunRisk(preparedPreview, preparedDefinition),
                "asset.rehab.run" => RunRehab(preparedPreview, preparedDefinition),
                "asset.rul.run" => RunRul(preparedPreview, preparedDefinition),
                _ => ActionResult.NotSupported(capabilityId)
            };
        }
        catch (AssetAnalysisInvalidRequestException exc)
        {
            return ActionResult.InvalidRequest(capabilityId, exc.Message, AssetLofActionArguments.GetDiagnostic(exc));
        }
        catch (Exception exc)
        {
            // This catch comes after the invalid-request catch, so it only sees the remaining
            // exceptions, including those thrown inside the per-kind runners.
            var lofCofCapability = capabilityId is "asset.lof.run" or "asset.cof.run" or "asset.risk.run" or "asset.rehab.run";
            return ActionResult.NotReady(capabilityId, "Asset analysis run failed. " + exc.Message,
                payload: null, validation: lofCofCapability ? AssetLofActionArguments.GetDiagnostic(exc) : null);
        }
    }

    /// <summary>
    /// Checks project readiness again because the service singleton is fetched per call. The type
    /// pattern rejects a prepared definition of the wrong type, since LOF and COF plans both
    /// deserialize as COFItemInfo.
    /// </summary>
    private ActionResult RunLofCof(AssetAnalysisDirectActionPreview preview, object preparedDefinition, bool isCof)
    {
        var capabilityId = isCof ? "asset.cof.run" : "asset.lof.run";
        var service = EnsureProjectReady();
        if (preparedDefinition is not COFItemInfo definition)
            return ActionResult.NotReady(capabilityId, "The approved LOF/COF definition is unavailable.");

        // The isCof flag decides whether the service computes COF or LOF results from the same
        // definition type.
        var result = AssetAnalysisRunService.RunLofCof(service, definition, isCof);
        if (!result.Success)
            return ActionResult.NotReady(capabilityId, result.Message);

        // The refresh request happens while building the payload, so it fires only on the success
        // path.
        return ActionResult.Success(
            capabilityId,
            nameof(ArcGisAssetAnalysisRunActionRunner),
            new
            {
                success = true,
                mutated = true,
                name = preview.TargetName,
                targetPath = preview.TargetPath,
                resultCount = result.Results.Count,
                assetTreeRefresh = _assetTreeRefresh.RequestRefresh()
            },
            (isCof ? "COF" : "LOF") + " run completed.");
    }

    /// <summary>
    /// The risk result carries its own LOF and COF result lists, and all three counts are reported.
    /// </summary>
    private ActionResult RunRisk(AssetAnalysisDirectActionPreview preview, object preparedDefinition)
    {
        var service = EnsureProjectReady();
        if (preparedDefinition is not RiskInfo definition)
            return ActionResult.NotReady("asset.risk.run", "The approved risk definition is unavailable.");

        var result = AssetAnalysisRunService.RunRisk(service, definition);
        if (!result.Success)
            return ActionResult.NotReady("asset.risk.run", result.Message);

        return ActionResult.Success(
            "asset.risk.run",
            nameof(ArcGisAssetAnalysisRunActionRunner),
            new
            {
                success = true,
                mutated = true,
                name = preview.TargetName,
                targetPath = preview.TargetPath,
                riskResultCount = result.RiskResults.Count,
                lofResultCount = result.LofResults.Count,
                cofResultCount = result.CofResults.Count,
                assetTreeRefresh = _assetTreeRefresh.RequestRefresh()
            },
            "Risk run completed.");
    }

    /// <summary>
    /// Only the number of rehab plans produced is reported; the plans themselves are not returned.
    /// </summary>
    private ActionResult RunRehab(AssetAnalysisDirectActionPreview preview, object preparedDefinition)
    {
        var service = EnsureProjectReady();
        if (preparedDefinition is not RehabInfo definition)
            return ActionResult.NotReady("asset.rehab.run", "The approved R&R Diagram definition is unavailable.");

        var result = AssetAnalysisRunService.RunRehab(service, definition);
        if (!result.Success)
            return ActionResult.NotReady("asset.rehab.run", result.Message);

        return ActionResult.Success(
            "asset.rehab.run",
            nameof(ArcGisAssetAnalysisRunActionRunner),
            new
            {
                success = true,
                mutated = true,
                name = preview.TargetName,
                targetPath = preview.TargetPath,
                rehabPlanCount = result.RehabPlans.Count,
                assetTreeRefresh = _assetTreeRefresh.RequestRefresh()
            },
            "R&R Diagram run completed.");
    }

    private ActionResult RunRul(AssetAnalysisDirectActionPreview preview, object preparedDefinition)
    {
        var service = EnsureProjectReady();
        if (preparedDefinition is not RULInfo definition)
            return ActionResult.NotReady("asset.rul.run", "The approved Remaining Useful Life definition is unavailable.");

        // Blocks on the asynchronous RUL run, so Run does not return until it finishes.
        // GetAwaiter().GetResult() rethrows the original exception rather than an
        // AggregateException, and that exception reaches Run's general catch.
        var result = AssetAnalysisRunService.RunRulAsync(service, definition).GetAwaiter().GetResult();
        if (!result.Success)
            return ActionResult.NotReady("asset.rul.run", result.Message);

        // Unlike the other kinds, RUL results are saved to the database here. A missing RulInfo or
        // a failed save returns NotReady and no tree refresh is requested.
        if (result.RulInfo == null || !service.SaveRULInfoToDB(result.RulInfo))
            return ActionResult.NotReady("asset.rul.run", "Remaining Useful Life completed, but results could not be saved.");

        return ActionResult.Success(
            "asset.rul.run",
            nameof(ArcGisAssetAnalysisRunActionRunner),
            new
            {
                success = true,
                mutated = true,
                name = preview.TargetName,
                targetPath = preview.TargetPath,
                resultCount = result.RulResults.Count,
                assetTreeRefresh = _assetTreeRefresh.RequestRefresh()
            },
            "Remaining Useful Life run completed.");
    }

    /// <summary>
    /// Order matters: project readiness, then name validation, then definition lookup, which throws
    /// if the name is unknown, and only then serialization. A preview therefore always describes a
    /// definition that existed when it was built.
    /// </summary>
    private static AssetAnalysisDirectActionPreview ResolvePreview(string capabilityId, JsonElement arguments)
    {
        var service = EnsureProjectReady();
        var name = ResolveName(capabilityId, arguments);
        var nameType = GetNameType(capabilityId);

        var preparedDefinition = ResolveDefinition(service, capabilityId, name);
        // Newtonsoft is used here and in DeserializePreparedDefinition, so the JSON that is hashed
        // is the same text that Run later deserializes.
        var preparedJson = JsonConvert.SerializeObject(preparedDefinition);

        var path = GetAnalysisPath(service, nameType, name);
        // The enum name becomes the side-effect wording: AssetNameType.Rehab gives "calculates
        // Rehab results" and "writes Rehab result JSON".
        var typeName = nameType.ToString();

        // SourcePaths is empty when no analysis path could be built. The digest is the SHA-256 of
        // the UTF-8 JSON, written by Convert.ToHexString as 64 uppercase hex characters.
        return new AssetAnalysisDirectActionPreview
        {
            Action = "assetAnalysisRun",
            CapabilityId = capabilityId,
            TargetName = name,
            TargetPath = path,
            SourcePaths = string.IsNullOrWhiteSpace(path) ? Array.Empty<string>() : new[] { path },
            DefinitionDigest = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(preparedJson))),
            PreparedDefinitionJson = preparedJson,
            SideEffects = new[]
            {
                "calculates " + typeName + " results",
                "writes " + typeName + " result JSON"
            }
        };
    }

    /// <summary>
    /// A blank plan throws. Both LOF and COF plans deserialize as COFItemInfo. An unknown id, or
    /// JSON that deserializes to null such as the literal null, ends in the "invalid" exception
    /// through the null-coalescing throw.
    /// </summary>
    private static object DeserializePreparedDefinition(string capabilityId, string definitionJson)
    {
        if (string.IsNullOrWhiteSpace(definitionJson))
            throw new InvalidOperationException("The approved asset-analysis execution plan is unavailable.");

        // The cast to object on the first arm gives the switch arms a common type.
        return capabilityId switch
        {
            "asset.lof.run" or "asset.cof.run" => JsonConvert.DeserializeObject<COFItemInfo>(definitionJson) as object,
            "asset.risk.run" => JsonConvert.DeserializeObject<RiskInfo>(definitionJson),
            "asset.rehab.run" => JsonConvert.DeserializeObject<RehabInfo>(definitionJson),
            "asset.rul.run" => JsonConvert.DeserializeObject<RULInfo>(definitionJson),
            _ => null
        } ?? throw new InvalidOperationException("The approved asset-analysis execution plan is invalid.");
    }

    /// <summary>
    /// Rehab definitions are looked up within the active asset type; the other kinds are looked up
    /// by name alone. A missing definition throws an InvalidOperationException naming it, which
    /// Preview reports as NotReady.
    /// </summary>
    private static object ResolveDefinition(AssetService service, string capabilityId, string name)
    {
        return capabilityId switch
        {
            "asset.lof.run" => service.GetLOFInfo(name) ?? throw new InvalidOperationException($"LOF definition '{name}' does not exist."),
            "asset.cof.run" => service.GetCOFInfo(name) ?? throw new InvalidOperationException($"COF definition '{name}' does not exist."),
            "asset.risk.run" => service.GetRiskInfo(name) ?? throw new InvalidOperationException($"Risk definition '{name}' does not exist."),
            "asset.rehab.run" => service.GetRehabInfo(service.AssetRegInfo.GetActiveAssetType(), name) ?? throw new InvalidOperationException($"R&R Diagram definition '{name}' does not exist."),
            "asset.rul.run" => service.GetRULInfo(name) as object ?? throw new InvalidOperationException($"Remaining Useful Life definition '{name}' does not exist."),
            _ => throw new InvalidOperationException("Asset analysis run capability is not registered.")
        };
    }

    /// <summary>
    /// LOF and COF validate the envelope first, with the flag true, and then the name. Risk and
    /// rehab validate the name first and then the envelope, with the flag false. Only RUL reaches
    /// the final blank check and the segment check.
    /// </summary>
    private static string ResolveName(string capabilityId, JsonElement arguments)
    {
        if (capabilityId is "asset.lof.run" or "asset.cof.run")
        {
            var isCof = capabilityId == "asset.cof.run";
            string cofName = null;
            // ThrowIfInvalid raises on the validation result. For the name check, the second
            // argument supplies a fallback message when the extracted name is blank.
            AssetLofActionArguments.ThrowIfInvalid(isCof
                ? AssetLofActionArguments.ValidateCofEnvelope(arguments, true)
                : AssetLofActionArguments.ValidateEnvelope(arguments, true));
            var nameError = isCof
                ? AssetLofActionArguments.ValidateCofName(arguments, out cofName)
                : AssetLofActionArguments.ValidateName(arguments, out cofName);
            AssetLofActionArguments.ThrowIfInvalid(nameError,
                string.IsNullOrWhiteSpace(cofName) ? "LOF/COF definition name is required." : null);
            return cofName;
        }

        // Resolved for every non-LOF/COF id; for risk and rehab this value is overwritten by
        // ValidateName's out parameter.
        var name = AssetAnalysisMcpActionHandler.ResolveRunTargetName(capabilityId, arguments);
        if (capabilityId is "asset.risk.run" or "asset.rehab.run")
        {
            var isRisk = capabilityId == "asset.risk.run";
            var nameError = AssetAnalysisNameArguments.ValidateName(
                arguments,
                isRisk ? "risk" : "rehab",
                out name);
            AssetLofActionArguments.ThrowIfInvalid(nameError,
                string.IsNullOrWhiteSpace(name)
                    ? (isRisk ? "Risk definition name is required." : "R&R Diagram definition name is required.")
                    : null);
            AssetLofActionArguments.ThrowIfInvalid(isRisk
                ? AssetRiskActionArguments.ValidateEnvelope(arguments, false)
                : AssetRehabActionArguments.ValidateEnvelope(arguments, false));
            return name;
        }

        if (string.IsNullOrWhiteSpace(name))
            throw new InvalidOperationException("LOF/COF definition name is required.");

        // Validate names to prevent path traversal.
        ValidateNameSegment(name);

        return name;
    }

    /// <summary>
    /// Any non-null reason rejects the name. The name later becomes a file name in GetAnalysisPath,
    /// where it is joined as name + ".json".
    /// </summary>
    private static void ValidateNameSegment(string name)
    {
        var reason = AssetAnalysisNameArguments.GetUnsafeDatasetIdReason(name);
        if (reason != null)
            throw new InvalidOperationException(reason);
    }

    /// <summary>
    /// Maps each run id to the file category used for the analysis path, the availability files and
    /// the side-effect wording. Other ids throw.
    /// </summary>
    private static AssetNameType GetNameType(string capabilityId)
    {
        return capabilityId switch
        {
            "asset.lof.run" => AssetNameType.Lof,
            "asset.cof.run" => AssetNameType.Cof,
            "asset.risk.run" => AssetNameType.Risk,
            "asset.rehab.run" => AssetNameType.Rehab,
            "asset.rul.run" => AssetNameType.Rul,
            _ => throw new InvalidOperationException("Asset analysis run capability is not registered.")
        };
    }

    /// <summary>
    /// Looks up the service singleton on every call. A null service or missing AssetRegInfo throws
    /// InvalidOperationException, which availability reports verbatim and Preview reports as
    /// NotReady.
    /// </summary>
    private static AssetService EnsureProjectReady()
    {
        var service = AssetService.GetInstance();
        if (service?.AssetRegInfo == null)
            throw new InvalidOperationException("AssetService.AssetRegInfo is not available.");
        return service;
    }

    /// <summary>
    /// A null list, an empty list or a list of only blank paths all count as nothing to run.
    /// </summary>
    private static bool HasAnalysisFiles(AssetService service, AssetNameType nameType)
    {
        var files = service.GetAssetAnalysisFiles(
            service.AssetRegInfo.GetActiveAssetType(),
            nameType);
        return files != null && files.Any(path => !string.IsNullOrWhiteSpace(path));
    }

    private static bool HasRulBase(AssetService service)
    {
        // RUL availability depends only on the "Base" definition, whatever name a later request
        // uses.
        return service.GetRULInfo("Base") != null;
    }

    /// <summary>
    /// Builds "&lt;data path&gt;/&lt;name&gt;.json" for the active asset type. A blank data path
    /// gives an empty string instead of a bare file name.
    /// </summary>
    private static string GetAnalysisPath(AssetService service, AssetNameType nameType, string name)
    {
        var path = service.GetAssetDataPath(service.AssetRegInfo.GetActiveAssetType(), nameType, false);
        return string.IsNullOrWhiteSpace(path) ? string.Empty : ToProjectRelativePath(Path.Combine(path, name + ".json"));
    }

    /// <summary>
    /// A blank or relative path is returned unchanged. A rooted path becomes relative to the
    /// project folder, or falls back to just the file name when there is no project location or the
    /// path lies outside it.
    /// </summary>
    private static string ToProjectRelativePath(string path)
    {
        if (string.IsNullOrWhiteSpace(path) || !Path.IsPathRooted(path))
            return path;

        var projectLocation = ProjectService.GetInstance()?.GetProjectLocation();
        if (string.IsNullOrWhiteSpace(projectLocation))
            return Path.GetFileName(path);

        // Trailing separators are trimmed so that exactly one separator can be added before the
        // prefix test. Testing with that separator stops a project at D:\Work\Proj from matching
        // D:\Work\Proj2\x.json. The test ignores case.
        var projectFullPath = Path.GetFullPath(projectLocation)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var candidateFullPath = Path.GetFullPath(path);
        if (!candidateFullPath.StartsWith(projectFullPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            return Path.GetFileName(path);

        // Skips the project path and its separator: with project D:\Work\Proj and path
        // D:\Work\Proj\Lof\Pipes.json, the result is Lof\Pipes.json.
        return candidateFullPath[(projectFullPath.Length + 1)..];
    }

    /// <summary>
    /// An exact, case-sensitive match on the trimmed id, so "Asset.LOF.run" is not a run
    /// capability.
    /// </summary>
    private static bool IsRunCapability(string capabilityId)
    {
        return capabilityId == "asset.lof.run" ||
               capabilityId == "asset.cof.run" ||
               capabilityId == "asset.risk.run" ||
               capabilityId == "asset.rehab.run" ||
               capabilityId == "asset.rul.run";
    }

    /// <summary>
    /// Turns null into an empty string, so later comparisons and switches never see null and an
    /// empty id falls through to "not supported".
    /// </summary>
    private static string Normalize(string capabilityId)
    {
        return capabilityId?.Trim() ?? string.Empty;
    }
}
