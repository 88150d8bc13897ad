/*
 * Publishes one capability descriptor for attaching to or opening the fire flow options dialog,
 * with OpenSchema from the arguments helper as its argument schema. GetCapabilities calls the
 * optional availability resolver on every call and falls back to Available when none was supplied.
 * GetCapabilityDefinitions always reports Available regardless of the resolver. Both paths build
 * the descriptor through CreateCapabilities, so they differ only in availability.
 */
using System.Collections.Generic;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;

namespace AquaTwinAPI.Domain.Water;

/// <summary>Exposes the real Fire Flow Options dialog and semantic controls to agents.</summary>
public sealed class FireFlowOptionsInteractionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
{
    public const string CapabilityId = "fireFlow.options.open";
    /// <summary>
    /// Null only when the parameterless constructor is used, because the other constructor rejects
    /// null.
    /// </summary>
    private readonly System.Func<CapabilityAvailability>? _availabilityResolver;

    public FireFlowOptionsInteractionCapabilityProvider() { }

    public FireFlowOptionsInteractionCapabilityProvider(System.Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver ?? throw new System.ArgumentNullException(nameof(availabilityResolver));
    }

    /// <summary>
    /// Availability is recomputed on each call rather than cached.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities() => CreateCapabilities(_availabilityResolver?.Invoke() ?? CapabilityAvailability.Available());

    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() => CreateCapabilities(CapabilityAvailability.Available());

    /// <summary>
    /// Builds a new single-element array on every call.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> CreateCapabilities(CapabilityAvailability availability) => new[]
    {
        new CapabilityInfo
        {
            SchemaVersion = "2026-10-13",
            CapabilityId = CapabilityId,
            DisplayName = "Open Fire Flow Options dialog",
            Description = "Attach to or open the visible Run Options - System Safety dialog through the native Fire Flow UI path. Semantic elements expose settings, System Safety categories, hydrant target options, and lateral-loss fields. excellentCategory, goodCategory, fairCategory, and poorCategory accept native percentage text (100% or numeric 100 reads as ratio 1); state exposes normalized ratios. highRiskCategory is derived because current AquaTwin rating logic treats anything below poorCategory as High Risk.",
            Lane = CapabilityLane.HostInteraction,
            Domain = { "model", "water", "fireFlow", "ui" },
            ObjectType = "fireFlowOptionsDialog",
            Licenses = { "Water" },
            HostMode = { "arcgis" },
            InteractionKind = "semanticUi",
            Risk = CapabilityRisk.HostView,
            RequiresApproval = true,
            Availability = availability,
            ArgumentSchema = FireFlowOptionsInteractionArguments.OpenSchema,
            Examples =
            {
                new CapabilityExample { Label = "Attach to visible Fire Flow Options", ArgumentsJson = "{\"surfaceKind\":\"fireFlowOptions\",\"semanticKey\":\"DemoFireFlow\"}" },
                new CapabilityExample { Label = "Open Options from parent System Safety dialog", ArgumentsJson = "{\"parentInteractionId\":\"fireFlowSystemSafety:active\"}" }
            }
        }
    };
}
