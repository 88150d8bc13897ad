/*
 * Publishes a single Water run-options capability covering both reading and updating options. It
 * also answers availability queries for it. Availability and the availability version come from
 * injected delegates. The parameterless constructor supplies an always-available delegate and the
 * fixed version "static". Live listings route through the same per-id availability lookup that
 * external callers use. Definition listings report the capability as available.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using System;
using System.Collections.Generic;

namespace AquaTwinAPI.Domain.Model
{
    public sealed class RunOptionsActionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider, ICapabilityAvailabilityProvider
    {
        private readonly Func<string,CapabilityAvailability> _availability; private readonly Func<string> _version;
        /// <summary>
        /// Defaults let the provider work with no host: every id passed to the delegate is
        /// available and the version text never changes.
        /// </summary>
        public RunOptionsActionCapabilityProvider():this(_=>CapabilityAvailability.Available(),()=>"static"){}
        public RunOptionsActionCapabilityProvider(Func<string,CapabilityAvailability> availability,Func<string> version){_availability=availability;_version=version;}
        /// <summary>
        /// The listing id matches the handler's CapabilityId, so the lookup reaches the injected
        /// delegate rather than the unknown-id branch.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilities()=>new[]{Create(GetCapabilityAvailability("model.runOptions"))};
        public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()=>new[]{Create(CapabilityAvailability.Available())};
        /// <summary>
        /// Only the exact, case-sensitive run-options id is passed to the delegate. Any other id,
        /// including null or a differently cased id, is reported unavailable with a fixed reason
        /// and never reaches the delegate.
        /// </summary>
        public string GetAvailabilityVersion()=>_version(); public CapabilityAvailability GetCapabilityAvailability(string capabilityId)=>capabilityId==RunOptionsActionHandler.CapabilityId?_availability(capabilityId):CapabilityAvailability.Unavailable("Unknown Run Options capability.");
        /// <summary>
        /// The argument schema comes from the request type's ArgumentSchema method on every call to
        /// Create, not from a cached field.
        /// </summary>
        private static CapabilityInfo Create(CapabilityAvailability availability)=>new(){SchemaVersion="2026-10-20",CapabilityId="model.runOptions",DisplayName="Read or Update Run Options",Description="Inspect or patch the active Water model's Hydraulics, Water Quality, Reactions, Times, or Energy options. The reusable application API owns native validation; MCP is a thin adapter. operation=read returns all five sections when section is omitted, or one requested section. operation=update changes only supplied canonical native fields in one section and returns only that section's changed-field before/after values and active scenario. Changed values are updated in memory, unsaved, with existing model/project dirty markers. No immediate disk save, model run, INP regeneration, scenario switch, or Twin Set cloning occurs. Normal save/run/switch and shared/separate Run Twin Set behavior remain unchanged. Both operations use Action/MutatingAction preview and approval policy; ordinary read-lane access remains available through existing asset.reference reads. All envelope keys, operation/section values and native field names are exact and case-sensitive. Unknown, duplicate, misplaced, invalid-type and malformed native values are rejected before mutation; no delete/reset/save options are accepted.",Lane=CapabilityLane.Action,Risk=CapabilityRisk.MutatingAction,RequiresApproval=true,Domain={"model","water"},Toolsets={"model"},ObjectType="runOptions",Licenses={"Water","Water Pro"},HostMode={"arcgis"},Availability=availability,ArgumentSchema=RunOptionsActionRequest.ArgumentSchema(),Examples={new CapabilityExample{Label="Read all active Run Options",ArgumentsJson="{\"operation\":\"read\"}"},new CapabilityExample{Label="Read Hydraulics",ArgumentsJson="{\"operation\":\"read\",\"section\":\"hydraulics\"}"},new CapabilityExample{Label="Exclude isolated demands",ArgumentsJson="{\"operation\":\"update\",\"section\":\"hydraulics\",\"changes\":{\"ExcludeIsolatedDmd\":true}}"},new CapabilityExample{Label="Set duration using native time text",ArgumentsJson="{\"operation\":\"update\",\"section\":\"times\",\"changes\":{\"Duration\":\"24:00\"}}"},new CapabilityExample{Label="Choose native headloss formula",ArgumentsJson="{\"operation\":\"update\",\"section\":\"hydraulics\",\"changes\":{\"HeadlossModel\":\"Hazen_Williams\"}}"}}};
    }
}
