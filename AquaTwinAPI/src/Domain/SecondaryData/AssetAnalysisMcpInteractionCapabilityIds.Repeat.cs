/*
 * Capability id strings for asset analysis interactions that open something, one constant per
 * target. Each id is dot-separated, starts with asset and ends with open, and the middle segments
 * name the area, for example an inspection import or a definition, scoring or result view.
 */
namespace AquaTwinAPI.Domain.SecondaryData;

public static class AssetAnalysisMcpInteractionCapabilityIds
{
    /// <summary>
    /// Import ids place an import segment after the source name, as in
    /// asset.inspection.pacpMdb.import.open.
    /// </summary>
    public const string InspectionOptionsOpen = "asset.inspection.options.open";
    public const string InspectionPacpMdbImportOpen = "asset.inspection.pacpMdb.import.open";
    public const string InspectionSurveyDataImportOpen = "asset.inspection.surveyData.import.open";
    public const string InspectionT4VaultImportOpen = "asset.inspection.t4Vault.import.open";
    public const string InspectionITPipesImportOpen = "asset.inspection.itPipes.import.open";
    public const string InspectionEuCctvImportOpen = "asset.inspection.euCctv.import.open";
    /// <summary>
    /// Lof and Cof each have definition, scoring and result ids, while Risk has only definition and
    /// result.
    /// </summary>
    public const string LofDefinitionOpen = "asset.lof.definition.open";
    public const string CofDefinitionOpen = "asset.cof.definition.open";
    public const string LofScoringOpen = "asset.lof.scoring.open";
    public const string CofScoringOpen = "asset.cof.scoring.open";
    public const string LofResultOpen = "asset.lof.result.open";
    public const string CofResultOpen = "asset.cof.result.open";
    public const string RiskDefinitionOpen = "asset.risk.definition.open";
    public const string RiskResultOpen = "asset.risk.result.open";
    public const string RehabResultOpen = "asset.rehab.result.open";
    public const string RulDefinitionOpen = "asset.rul.definition.open";
}
