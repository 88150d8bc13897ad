/*
 * Providers expose their capability list, and the extension method finds one capability in it by
 * ID, treating a blank ID as no match and a duplicate ID as a provider error.
 */
using System;
using System.Collections.Generic;

namespace AquaTwinAPI.ApiSurface.Capabilities;

public interface ICapabilityProvider
{
    IReadOnlyList<CapabilityInfo> GetCapabilities();
}

/// <summary>
/// GetCapability for every provider (an extension, as net48 has no default interface members).
/// </summary>
public static class CapabilityProviderExtensions
{
    public static CapabilityInfo? GetCapability(this ICapabilityProvider provider, string capabilityId)
    {
        // Both the input and each candidate ID are trimmed, so " read " finds "read", but the
        // comparison stays case-sensitive.
        var id = capabilityId?.Trim();
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        // A null list is treated as a provider fault and throws instead of reading as not found.
        var capabilities = provider.GetCapabilities()
            ?? throw new InvalidOperationException(
                $"Capability provider {provider.GetType().FullName} returned null.");

        CapabilityInfo? match = null;
        // The scan covers the whole list instead of stopping at the first hit, so a second match
        // throws; null entries are skipped.
        foreach (var capability in capabilities)
        {
            if (capability == null
                || !string.Equals(capability.CapabilityId?.Trim(), id, StringComparison.Ordinal))
            {
                continue;
            }

            if (match != null)
            {
                throw new InvalidOperationException(
                    $"Capability provider {provider.GetType().FullName} declares duplicate capability ID " + $"'{id}'.");
            }

            match = capability;
        }

        return match;
    }
}
