/*
 * Admits only seven asset read capabilities and rewrites their argument object in place: target
 * fields are stripped and the asset domain defaults to the lowercased caller domain. Any other
 * capability id returns false with the arguments left untouched.
 */
using System;
using System.Text.Json.Nodes;

namespace CyneTra.ArcGISProUI.AquaViewHost
{
    internal static class DashboardPrimaryReadArguments
    {
        public static bool Apply(string capabilityId, JsonObject arguments, string domain)
        {
            switch (capabilityId)
            {
                case "asset.registryStatus.read":
                case "asset.propertyMetadata.read":
                case "asset.attributes.read":
                case "asset.profile.read":
                case "asset.digitalTwin.properties.read":
                case "asset.digitalTwin.rows.read":
                case "asset.aggregate.read":
                    break;
                default: return false;
            }

            // Caller-supplied target fields are ignored to prevent project re-binding.
            arguments.Remove("projectPath"); arguments.Remove("assetCategory");
            arguments.Remove("projectType"); arguments.Remove("activeInspectionName");
            // Fires when the key is absent or holds JSON null, so a caller's domain is kept;
            // "Water" becomes "water".
            if (arguments["assetDomain"] == null) arguments["assetDomain"] = domain.ToLowerInvariant();
            return true;
        }
    }
}
