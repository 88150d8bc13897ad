/*
 * Publishes one capability for the Twin Builder wizard in two forms: a live listing and a static
 * definition. Both public methods build it through CreateCapabilities, and the only difference
 * between them is the Availability value stamped on the entry. Definitions always carry Available,
 * while the live listing asks the optional resolver each time.
 */
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Model;

/// <summary>Exposes the visible Twin Builder wizard and its semantic controls to agents.</summary>
public sealed class TwinBuilderInteractionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
{
    /// <summary>
    /// Id that agents request; it is also the CapabilityId stamped on the single entry built below.
    /// </summary>
    public const string CapabilityId = "model.twinBuilder.open";

    /// <summary>
    /// Null only through the parameterless constructor, where availability is always Available.
    /// </summary>
    private readonly System.Func<CapabilityAvailability>? _availabilityResolver;

    /// <summary>
    /// With this constructor, GetCapabilities and GetCapabilityDefinitions return identical
    /// entries.
    /// </summary>
    public TwinBuilderInteractionCapabilityProvider() { }

    public TwinBuilderInteractionCapabilityProvider(System.Func<CapabilityAvailability> availabilityResolver)
    {
        // A null resolver throws here instead of falling back to Available, so the parameterless
        // constructor is the only way to get a null field.
        _availabilityResolver = availabilityResolver ?? throw new System.ArgumentNullException(nameof(availabilityResolver));
    }

    /// <summary>
    /// The resolver runs on every call, so availability reflects host state at query time.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities() => CreateCapabilities(_availabilityResolver?.Invoke() ?? CapabilityAvailability.Available());

    /// <summary>
    /// Never calls the resolver, so the definition does not depend on host state.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() => CreateCapabilities(CapabilityAvailability.Available());

    /// <summary>
    /// Builds a new one-element array on every call, so two callers never get the same instance.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> CreateCapabilities(CapabilityAvailability availability) => new[]
    {
        new CapabilityInfo
        {
            // RequiresApproval below is set unconditionally, so every request to open the wizard
            // needs approval whatever its availability.
            SchemaVersion = "2026-10-13",
            CapabilityId = CapabilityId,
            DisplayName = "Open Twin Builder wizard",
            Description = "Attach to or open the visible Twin Builder wizard through the native UI path. Semantic elements expose the wizard's source, spatial reference and import settings; commands run the native wizard steps. To import an INP file without the wizard use model.twinBuilder.inp.import.",
            Lane = CapabilityLane.HostInteraction,
            Domain = { "model", "digitalTwin", "water", "sewer", "ui" },
            ObjectType = "twinBuilderWizard",
            Licenses = { "Water", "Sewer" },
            HostMode = { "arcgis" },
            InteractionKind = "semanticUi",
            Risk = CapabilityRisk.HostView,
            RequiresApproval = true,
            Availability = availability,
            ArgumentSchema = TwinBuilderInteractionArguments.OpenSchema,
            Examples =
            {
                new CapabilityExample { Label = "Open or attach to the Twin Builder wizard", ArgumentsJson = "{\"surfaceKind\":\"twinBuilder\"}" }
            }
        }
    };
}
