/*
 * Lists the sixteen capability ids that open asset analysis interactions. Every id starts with
 * "asset." and ends with ".open"; for example, "asset.lof.scoring.open" pairs with
 * "asset.cof.scoring.open".
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.ApiSurface.Read;

namespace AquaTwinAPI.Domain.SecondaryData;

public static class AssetAnalysisMcpInteractionCapabilityIds
{
    public const string InspectionOptionsOpen = "asset.inspection.options.open";
    /// <summary>
    /// The five inspection import ids put an extra "import" segment before ".open", as in
    /// "asset.inspection.t4Vault.import.open".
    /// </summary>
    public const string InspectionPacpMdbImportOpen = "asset.inspection.pacpMdb.import.open";
    public const string InspectionSurveyDataImportOpen = "asset.inspection.surveyData.import.open";
    public const string InspectionT4VaultImportOpen = "asset.inspection.t4Vault.import.open";
    public const string InspectionITPipesImportOpen = "asset.inspection.itPipes.import.open";
    public const string InspectionEuCctvImportOpen = "asset.inspection.euCctv.import.open";
    /// <summary>
    /// The LOF and COF ids come in matching pairs for definition, scoring and result.
    /// </summary>
    public const string LofDefinitionOpen = "asset.lof.definition.open";
    public const string CofDefinitionOpen = "asset.cof.definition.open";
    public const string LofScoringOpen = "asset.lof.scoring.open";
    public const string CofScoringOpen = "asset.cof.scoring.open";
    public const string LofResultOpen = "asset.lof.result.open";
    public const string CofResultOpen = "asset.cof.result.open";
    /// <summary>
    /// Risk has definition and result ids, while rehab has a result id and RUL has a definition id.
    /// </summary>
    public const string RiskDefinitionOpen = "asset.risk.definition.open";
    public const string RiskResultOpen = "asset.risk.result.open";
    public const string RehabResultOpen = "asset.rehab.result.open";
    public const string RulDefinitionOpen = "asset.rul.definition.open";
}
