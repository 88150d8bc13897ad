/*
 * Bundles a set of application ports into one object that is fixed once built: the constructor
 * takes every port a single time and exposes each through a get-only property, so no holder can
 * swap or clear a port afterwards.
 */
using System;

namespace CyveVel.Agent.Contracts;

/// <summary>
/// Only project status is mandatory. Every other port is null when not supplied, so callers must
/// check before use.
/// </summary>
public sealed class AquaTwinApplicationPorts
{
    public AquaTwinApplicationPorts(
        IProjectStatusApplicationPort projectStatus,
        ICapabilityApplicationPort? capabilities = null,
        IReadApplicationPort? reads = null,
        IActionApplicationPort? actions = null,
        IInteractionApplicationPort? interactions = null,
        INativeGisBridgeApplicationPort? nativeGis = null)
    {
        // A null project status throws ArgumentNullException here, so no instance can exist
        // without one; the other ports are stored exactly as given, with no check.
        ProjectStatus = projectStatus ?? throw new ArgumentNullException(nameof(projectStatus));
        Capabilities = capabilities;
        Reads = reads;
        Actions = actions;
        Interactions = interactions;
        NativeGis = nativeGis;
    }

    public IProjectStatusApplicationPort ProjectStatus { get; }

    public ICapabilityApplicationPort? Capabilities { get; }

    public IReadApplicationPort? Reads { get; }

    public IActionApplicationPort? Actions { get; }

    public IInteractionApplicationPort? Interactions { get; }

    public INativeGisBridgeApplicationPort? NativeGis { get; }
}
