/*
 * Wraps HostInteractionCapabilityProvider and swaps its "host.semanticUi.session.open" entry for a
 * Simple Control–specific entry whose availability comes from an injected delegate. All other
 * entries pass through unchanged. Listings use the live availability, while definitions always
 * report the swapped entry as available.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.HostInteraction;
using System.Text.Json;

namespace AquaTwinAPI.Domain.Model;

public sealed class SimpleControlInteractionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider, ICapabilityAvailabilityProvider
{
    public const string CapabilityId = "host.semanticUi.session.open";
    private readonly Func<CapabilityAvailability> _availability;
    private readonly Func<string> _version;
    /// <summary>
    /// A private instance whose capability list is read on every call.
    /// </summary>
    private readonly HostInteractionCapabilityProvider _original = new();

    public SimpleControlInteractionCapabilityProvider(Func<CapabilityAvailability> availability, Func<string>? version = null)
    {
        _availability = availability ?? throw new ArgumentNullException(nameof(availability));
        // A null version delegate falls back to the constant "unversioned".
        _version = version ?? (() => "unversioned");
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities() => Delegate(_availability());
    /// <summary>
    /// Forces Available, so the definition describes the capability regardless of the current host
    /// state.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() => Delegate(CapabilityAvailability.Available());
    public string GetAvailabilityVersion() => _version();
    /// <summary>
    /// For other IDs, availability is read from the wrapped provider's list. SingleOrDefault throws
    /// if that list holds the ID twice, and an unlisted ID yields Unavailable.
    /// </summary>
    public CapabilityAvailability GetCapabilityAvailability(string capabilityId) => capabilityId == CapabilityId
        ? _availability()
        : _original.GetCapabilities().SingleOrDefault(c => c.CapabilityId == capabilityId)?.Availability
            ?? CapabilityAvailability.Unavailable("Unknown host interaction capability.");

    /// <summary>
    /// Replaces only an existing entry; if the wrapped list has no "host.semanticUi.session.open",
    /// no entry is added.
    /// </summary>
    private IReadOnlyList<CapabilityInfo> Delegate(CapabilityAvailability availability) =>
        _original.GetCapabilities().Select(c => c.CapabilityId != CapabilityId ? c : Create(availability)).ToArray();

    /// <summary>
    /// A fresh CapabilityInfo is built on each call, carrying the availability passed in.
    /// </summary>
    private static CapabilityInfo Create(CapabilityAvailability availability) => new()
    {
        SchemaVersion = "2026-10-13", CapabilityId = CapabilityId,
        DisplayName = "Open native Simple Control semantic session",
        Description = "ArcGIS feature owner for the existing generic UI session. Requires surfaceKind=simpleControl; optional exact surfaceId and paired assetType/assetId. Opens the real native parent or attaches one unambiguous compatible parent. Read returned element IDs: select current UID; stage Add/Edit/removal and child fields; childAccept/childCancel; parent save/close (Execute) or discard. Child acceptance is staged only. Save requires existing approval and native confirmation, then observed application. Other surfaces are not admitted.",
        Lane = CapabilityLane.HostInteraction, Domain = { "host", "ui", "model", "water" }, ObjectType = "simpleControlEditor",
        Licenses = { "Water", "Water Pro" }, HostMode = { "arcgis" }, InteractionKind = "semanticUi",
        Risk = CapabilityRisk.HostView, Availability = availability,
        ArgumentSchema = SimpleControlInteractionArguments.OpenSchema,
        Examples = { new CapabilityExample { Label = "Open native Simple Controls", ArgumentsJson = "{\"surfaceKind\":\"simpleControl\"}" },
            new CapabilityExample { Label = "Attach exact native parent", ArgumentsJson = "{\"surfaceKind\":\"simpleControl\",\"surfaceId\":\"<returned surface ID>\"}" }
        }
    };
}
