/*
 * Maps a live Windows Forms dialog to a host-visible surface description by testing it against a
 * list of recognizers, each of which knows one family of dialogs. Each recognizer looks at
 * surface.Form, and one also looks at surface.FormType. It returns null when the dialog is not its
 * kind. Otherwise it calls ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo with three things: a
 * surface kind, a key (read from the dialog's semantic state or fixed by its type) and an open
 * command name. Every call passes canAttach: true.
 */
using System;
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.HostInteraction;
using CyneTra.ArcGISProUI.VisibleSurfaces;
using CyneTra.AssetModule;

namespace CyneTra.ArcGISProUI.Mcp;

internal static class ArcGisMcpVisibleSurfaceRecognizers
{
    /// <summary>
    /// Builds a new list on every call, always in this order. The recognizers have no fields, so
    /// separate lists share no state.
    /// </summary>
    public static IReadOnlyList<IArcGisMcpVisibleSurfaceRecognizer> CreateDefault() =>
    [
        new ModelAttributesSurfaceRecognizer(),
        new SavedQuerySurfaceRecognizer(),
        new SimpleControlSurfaceRecognizer(),
        new TwinSetsParentSurfaceRecognizer(),
        new TwinSetsChildSurfaceRecognizer(),
        new ScenarioManagerParentSurfaceRecognizer(),
        new ScenarioManagerChildSurfaceRecognizer(),
        new TwinBuilderSurfaceRecognizer(),
        new FireFlowSystemSafetySurfaceRecognizer(),
        new DigitalTwinMapDisplaySurfaceRecognizer(),
        new WaterGraphSurfaceRecognizer(),
        new InspectionPacpMdbImportSurfaceRecognizer(),
        new FireFlowCapacityCurveSurfaceRecognizer(),
        new HydrantCurveReportSurfaceRecognizer(),
        new FireFlowOptionsSurfaceRecognizer(),
        new RulAssetGroupsSurfaceRecognizer(),
        new RulDefinitionSurfaceRecognizer(),
    ];

    /// <summary>
    /// Matches any form that implements ISimpleControlSemanticParent, whatever its concrete type.
    /// It uses the fixed value "water" and the generic semantic-UI session command instead of a
    /// dialog-specific one.
    /// </summary>
    private sealed class SimpleControlSurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
            => surface.Form is CyneTra.ModelModule.ISimpleControlSemanticParent
                ? ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                    surface,
                    "simpleControl",
                    "water",
                    "host.semanticUi.session.open",
                    canAttach: true)
                : null;
    }

    private sealed class ModelAttributesSurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            // Both conditions must hold: the form exposes IModelAttributesSemantic and reports a
            // normal model-attributes launch. Any other launch of the same editor is left
            // unrecognized.
            if (surface.Form is not CyneTra.ModelModule.IModelAttributesSemantic semantic
                || !semantic.IsNormalModelAttributesLaunch)
            {
                return null;
            }

            // Compares exact runtime types, so a subclass of either editor gives null. The
            // reported domain must also fit the editor. frmTwinEditor with "water" gives "water"
            // and frmSWMMTwinEditor with "storm" gives "storm". frmTwinEditor reporting "sewer"
            // falls through to the discard arm.
            var domainFamily = surface.Form.GetType() switch
            {
                var type when type == typeof(CyneTra.ModelModule.frmTwinEditor)
                    && semantic.ModelAttributesDomain == "water" => "water",
                var type when type == typeof(CyneTra.ModelModule.SWMM.frmSWMMTwinEditor)
                    && semantic.ModelAttributesDomain is "sewer" or "storm"
                    => semantic.ModelAttributesDomain,
                _ => null,
            };
            // A null domain means the editor and domain did not agree, so the recognizer declines
            // instead of picking a domain.
            return domainFamily is null
                ? null
                : ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                    surface,
                    "modelAttributes",
                    domainFamily,
                    "model.attributes.open",
                    canAttach: true);
        }
    }

    private sealed class SavedQuerySurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            if (surface.Form is not ISavedQuerySemantic semantic)
            {
                return null;
            }

            var state = semantic.ReadSavedQuerySemanticState();
            // Joins operation and name with a colon, e.g. operation "edit" and name "Leaks" give
            // "edit:Leaks". A null string part concatenates as empty, giving "edit:".
            return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                surface,
                "savedQueryEditor",
                state.Operation + ":" + state.Name,
                "asset.savedQuery.editor.open",
                canAttach: true);
        }
    }

    private sealed class TwinSetsParentSurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            // Water and SWMM alternative-set dialogs are separate types, tested one after the
            // other. Both produce the "twinSets" kind and the same command, and neither hard-codes
            // the domain: it comes from ReadTwinSetsSemanticState.
            if (surface.Form is frmAlternativeSet water)
            {
                var state = water.ReadTwinSetsSemanticState();
                return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                    surface,
                    "twinSets",
                    state.DomainFamily,
                    "model.twinSets.open",
                    canAttach: true);
            }

            return surface.Form is CyneTra.AssetModule.SWMM.frmSWMMAlternativeSet sewer
                ? ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                    surface,
                    "twinSets",
                    sewer.ReadTwinSetsSemanticState().DomainFamily,
                    "model.twinSets.open",
                    canAttach: true)
                : null;
        }
    }

    private sealed class TwinSetsChildSurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            // The key names which input field the child dialog offers, not a domain. Arms are
            // tested in order, so a form matching frmCreateSelectionAlternative never reaches the
            // frmCreateAlternative arm.
            var field = surface.Form switch
            {
                frmCreateSelectionAlternative => "multiTypeNameInput",
                frmCreateAlternative => "nameInput",
                _ => null,
            };
            // Child dialogs reuse the parent's "model.twinSets.open" command. They differ only by
            // the "twinSetsChild" kind and the field key.
            return field is null
                ? null
                : ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                    surface,
                    "twinSetsChild",
                    field,
                    "model.twinSets.open",
                    canAttach: true);
        }
    }

    private sealed class ScenarioManagerParentSurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            // Same water-then-SWMM pattern as the twin-sets parent; the domain comes from each
            // designer's scenario-manager state.
            if (surface.Form is frmScenarioDesigner water)
            {
                return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                    surface,
                    "scenarios",
                    water.ReadScenarioManagerSemanticState().DomainFamily,
                    "model.scenarios.open",
                    canAttach: true);
            }

            return surface.Form is CyneTra.AssetModule.SWMM.frmSWMMScenarioDesigner sewer
                ? ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                    surface,
                    "scenarios",
                    sewer.ReadScenarioManagerSemanticState().DomainFamily,
                    "model.scenarios.open",
                    canAttach: true)
                : null;
        }
    }

    private sealed class ScenarioManagerChildSurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        /// <summary>
        /// Any form implementing IScenarioManagerSemanticChild matches. Its ChildKind becomes the
        /// key, and it shares the parent's "model.scenarios.open" command.
        /// </summary>
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface) =>
            surface.Form is IScenarioManagerSemanticChild child
                ? ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                    surface,
                    "scenariosChild",
                    child.ReadScenarioManagerSemanticState().ChildKind,
                    "model.scenarios.open",
                    canAttach: true)
                : null;
    }

    private sealed class TwinBuilderSurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            if (surface.Form is not CyneTra.ModelModule.frmTwinBuilder root)
            {
                return null;
            }

            // The key is the project domain the builder reports, read each time Recognize runs
            // rather than fixed by the form type.
            return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                surface,
                "twinBuilder",
                root.ReadSemanticProjectDomain(),
                "model.twinBuilder.open",
                canAttach: true);
        }
    }

    private sealed class FireFlowSystemSafetySurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            if (surface.Form is not CyneTra.ModelModule.frmSystemSafety semantic)
            {
                return null;
            }

            // Keyed by the dialog's fire-flow id. FireFlowOptionsSurfaceRecognizer reads the same
            // id from an owning dialog of this type.
            return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                surface,
                "fireFlowSystemSafety",
                semantic.ReadSemanticState().FireFlowId,
                "fireFlow.systemSafety.open",
                canAttach: true);
        }
    }

    private sealed class DigitalTwinMapDisplaySurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            // The domain comes from the concrete dialog type, not from state: frmCreateMap gives
            // "water" and frmSWMMCreateMap gives "sewer".
            switch (surface.Form)
            {
                case CyneTra.ModelModule.frmCreateMap:
                    return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                        surface,
                        "digitalTwinMapDisplay",
                        "water",
                        "digitalTwin.mapDisplay.open",
                        canAttach: true);
                case CyneTra.ModelModule.SWMM.frmSWMMCreateMap:
                    return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                        surface,
                        "digitalTwinMapDisplay",
                        "sewer",
                        "digitalTwin.mapDisplay.open",
                        canAttach: true);
                default:
                    return null;
            }
        }
    }

    private sealed class WaterGraphSurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            switch (surface.Form)
            {
                case frmAssetGraph analysis:
                    {
                        var state = analysis.ReadWaterTimeSeriesGraphDialogState();
                        return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                            surface,
                            "assetGraph",
                            state.AssetType + ":" + state.AssetId,
                            "asset.water.timeSeriesGraph.dialog.session",
                            canAttach: true);
                    }
                case frmAssetGraphMultiple multiple:
                    {
                        // The ids are comma-joined after the type, e.g. type "Pipe" with ids P1
                        // and P2 gives "Pipe:P1,P2". A null id list counts as empty, giving
                        // "Pipe:".
                        var state = multiple.ReadSemanticState();
                        return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                            surface,
                            "assetGraphMultiple",
                            state.AssetType + ":" + string.Join(",", state.AssetIds ?? []),
                            "asset.water.multipleGraph.dialog.session",
                            canAttach: true);
                    }
                case frmAssetGraphProfile profile:
                    {
                        var state = profile.ReadSemanticState();
                        // Junction ids take precedence. Only when both are null or whitespace does
                        // the key fall back to the joined asset ids. If just one is set, the
                        // junction form is still used, so start "J1" with a null end gives "J1:".
                        var semanticKey = string.IsNullOrWhiteSpace(state.StartJunctionId)
                            && string.IsNullOrWhiteSpace(state.EndJunctionId)
                            ? string.Join(",", state.AssetIds ?? [])
                            : state.StartJunctionId + ":" + state.EndJunctionId;
                        return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                            surface,
                            "assetGraphProfile",
                            semanticKey,
                            "asset.water.profileGraph.dialog.session",
                            canAttach: true);
                    }
                default:
                    return null;
            }
        }
    }

    private sealed class InspectionPacpMdbImportSurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            switch (surface.Form)
            {
                // Pipe and manhole dialogs share one command and one key format; only the surface
                // kind differs.
                case frmPipeInspection pipe:
                    {
                        var state = pipe.ReadPacpMdbSemanticState();
                        return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                            surface,
                            "pipePacpMdbImport",
                            BuildSemanticKey(state),
                            "asset.inspection.pacpMdb.import.open",
                            canAttach: true);
                    }
                case frmManholeInspection manhole:
                    {
                        var state = manhole.ReadPacpMdbSemanticState();
                        return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                            surface,
                            "manholePacpMdbImport",
                            BuildSemanticKey(state),
                            "asset.inspection.pacpMdb.import.open",
                            canAttach: true);
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads the "assetKind" and "inspectionName" entries. A missing entry leaves the out value
        /// null, and null becomes an empty string. Both parts are trimmed, so " pipe " and "Spring
        /// " give "pipe:Spring", and an empty state gives ":".
        /// </summary>
        private static string BuildSemanticKey(IReadOnlyDictionary<string, object?> state)
        {
            state.TryGetValue("assetKind", out var assetKind);
            state.TryGetValue("inspectionName", out var inspection);
            return (assetKind?.ToString() ?? string.Empty).Trim()
                + ":"
                + (inspection?.ToString() ?? string.Empty).Trim();
        }
    }

    private sealed class FireFlowCapacityCurveSurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            if (surface.Form is not CyneTra.ModelModule.frmFireflowCapacityCurve semantic)
            {
                return null;
            }

            return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                surface,
                "fireFlowCapacityCurve",
                semantic.ReadSemanticState().JunctionId,
                "model.fireFlow.capacityCurve.dialog.session",
                canAttach: true);
        }
    }

    private sealed class FireFlowOptionsSurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            // Matched by the recorded type name rather than a type test. The comparison is
            // case-sensitive ordinal, so any other spelling or casing does not match.
            if (!string.Equals(surface.FormType, "frmFireflowOption", StringComparison.Ordinal))
            {
                return null;
            }

            // When a system-safety dialog owns this one, it takes that owner's fire-flow id and so
            // carries the same key as the owner's surface. Otherwise it uses a fixed key.
            string semanticKey = surface.Form.Owner is CyneTra.ModelModule.frmSystemSafety systemSafety
                ? systemSafety.ReadSemanticState().FireFlowId
                : "water.fireFlow.options";

            return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                surface,
                "fireFlowOptions",
                semanticKey,
                "fireFlow.options.open",
                canAttach: true);
        }
    }

    private sealed class HydrantCurveReportSurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            // Summary reports of any other report type are ignored. A hydrant-curve report is
            // keyed by the asset id it exposes.
            return surface.Form is frmSummaryReport report
                && report.SemanticReportType == SummaryReportType.HydrantCurveAnalysis
                    ? ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                        surface,
                        "hydrantCurveReport",
                        report.SemanticAssetId,
                        "model.fireFlow.capacityCurve.hydrantCurveReport.session",
                        canAttach: true)
                    : null;
        }
    }

    private sealed class RulDefinitionSurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            if (surface.Form is not frmRemainUsefulLife semantic)
            {
                return null;
            }

            // The key comes from the "name" entry. If the entry is missing or holds null, it
            // defaults to "Base".
            var state = semantic.ReadSemanticState();
            state.TryGetValue("name", out var name);
            return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                surface,
                "rulDefinition",
                name?.ToString() ?? "Base",
                "asset.rul.definition.open",
                canAttach: true);
        }
    }

    private sealed class RulAssetGroupsSurfaceRecognizer
        : IArcGisMcpVisibleSurfaceRecognizer
    {
        public HostVisibleSurfaceInfo? Recognize(ArcGisRawVisibleSurfaceInfo surface)
        {
            if (surface.Form is not frmRULAssetGroup semantic)
            {
                return null;
            }

            // Uses the same name lookup, "Base" default and "asset.rul.definition.open" command as
            // the RUL definition recognizer. Only the "rulAssetGroups" kind tells the two apart.
            var state = semantic.ReadSemanticState();
            state.TryGetValue("name", out var name);
            return ArcGisMcpVisibleSurfaceResolver.CreateSurfaceInfo(
                surface,
                "rulAssetGroups",
                name?.ToString() ?? "Base",
                "asset.rul.definition.open",
                canAttach: true);
        }
    }
}
