using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace AquaTwinAPI.ApiSurface.Capabilities.Configuration;

/// <summary>
/// Catalog-construction boundary. It decides whether an already-registered
/// capability may be exposed in the current host. It does not invoke capabilities.
/// </summary>
public interface ICapabilityRuntimeGate
{
    /// <summary>
    /// Identifies the context that availability decisions were made in. A different value means
    /// Evaluate may now answer differently.
    /// </summary>
    string GetContextVersion();

    CapabilityAvailability Evaluate(CapabilityRuntimeGateRequest request);
}

public sealed record CapabilityRuntimeGateRequest(
    string CapabilityId,
    CapabilityLane Lane,
    IReadOnlyList<string> Licenses,
    IReadOnlyList<string> Domains,
    string? HostKind);

/// <summary>
/// Default gate for standalone hosts, tests, and execution-time validation where
/// runtime context is deliberately unavailable. It never masquerades as a production
/// Asset projection decision.
/// </summary>
internal sealed class AllowAllCapabilityRuntimeGate : ICapabilityRuntimeGate
{
    /// <summary>
    /// Private constructor, so this single instance is the only one.
    /// </summary>
    internal static AllowAllCapabilityRuntimeGate Instance { get; } = new();

    private AllowAllCapabilityRuntimeGate()
    {
    }

    /// <summary>
    /// Constant, because this gate's decisions never depend on host or licence state.
    /// </summary>
    public string GetContextVersion() => "allow-all";

    public CapabilityAvailability Evaluate(CapabilityRuntimeGateRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // A null request throws even though the answer never varies.
        return CapabilityAvailability.Available();
    }
}
