/*
 * Builds the capability entries for two host-interaction actions, opening the Data Explorer
 * Selection tab and opening the Saved Query editor, through one shared factory method. The
 * constructor stores an availability function and a version function, and nothing else changes
 * afterwards. GetCapabilities, and GetCapabilityAvailability for a known id, call the availability
 * function again on each request. GetCapabilityDefinitions passes a fixed Available value to the
 * same factory instead. The editor entry takes its argument schema from
 * SavedQueryEditorInteractionArguments.OpenSchema, so the fields it advertises are the ones that
 * validator accepts.
 */
using System;
using System.Collections.Generic;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.HostInteraction;

namespace AquaTwinAPI.Domain.SavedItems;

/// <summary>
/// Publishes the Selection tab and Saved Query editor capabilities. Both report the same
/// availability.
/// </summary>
public sealed class SavedQueryInteractionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider, ICapabilityAvailabilityProvider
{
    /// <summary>
    /// GetCapabilityAvailability compares ids with exact equality against these two constants.
    /// Renaming one changes which ids get live availability and which get Unavailable.
    /// </summary>
    public const string EditorCapabilityId = "asset.savedQuery.editor.open";
    public const string SelectionTabCapabilityId = "dataExplorer.selection.open";

    /// <summary>
    /// The result is never cached. Both entries in one GetCapabilities call share a single result,
    /// but separate calls can return different values.
    /// </summary>
    private readonly Func<CapabilityAvailability> _availability;
    /// <summary>
    /// Only GetAvailabilityVersion reads this. The capability entries themselves do not carry the
    /// version.
    /// </summary>
    private readonly Func<string> _availabilityVersion;

    /// <summary>
    /// By default both capabilities are always available and report the fixed version "static".
    /// </summary>
    public SavedQueryInteractionCapabilityProvider()
        : this(CapabilityAvailability.Available, () => "static")
    {
    }

    public SavedQueryInteractionCapabilityProvider(
        Func<CapabilityAvailability> availability,
        Func<string>? availabilityVersion = null)
    {
        // Rejecting null here means every later call can invoke the delegate without a null check.
        _availability = availability ?? throw new ArgumentNullException(nameof(availability));
        // When no version function is given, the version is "unversioned". GetAvailabilityVersion
        // turns a null result into an empty string.
        _availabilityVersion = availabilityVersion ?? (() => "unversioned");
    }

    /// <summary>
    /// Availability is evaluated again on every call. Definitions below always report Available, so
    /// they never depend on live state.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities() => Create(_availability());

    /// <summary>
    /// This uses the same Create as GetCapabilities, so the two lists match entry for entry except
    /// for the Availability value.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() =>
        Create(CapabilityAvailability.Available());

    public string GetAvailabilityVersion() => _availabilityVersion() ?? string.Empty;

    /// <summary>
    /// An unknown id reports Unavailable instead of throwing.
    /// </summary>
    public CapabilityAvailability GetCapabilityAvailability(string capabilityId) =>
        capabilityId is EditorCapabilityId or SelectionTabCapabilityId
            ? _availability()
            : CapabilityAvailability.Unavailable("Unknown Saved Query interaction capability.");

    /// <summary>
    /// The Selection tab comes first, then the editor. Only the editor sets RequiresApproval.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> Create(CapabilityAvailability availability) => new[]
    {
        new CapabilityInfo
        {
            // Each entry sets its own SchemaVersion and argument schema. The Selection tab schema
            // comes from HostSelectionPresetArguments, built for this entry's id.
            SchemaVersion = "2026-10-13",
            CapabilityId = SelectionTabCapabilityId,
            ArgumentSchema = HostSelectionPresetArguments.Schema(SelectionTabCapabilityId),
            DisplayName = "Open Data Explorer Selection tab",
            Description = "Activates the native Data Explorer Selection tab through its owned tab control and returns semantic Saved Query tree state without coordinate clicks or control scraping.",
            Lane = CapabilityLane.HostInteraction,
            Domain = { "host", "asset", "selection", "savedQuery", "ui" }, ObjectType = "dataExplorerSelectionTab",
            Licenses = { "Water", "Water Pro", "Sewer", "Sewer 2D" }, HostMode = { "arcgis" },
            InteractionKind = "semanticUi",
            Risk = CapabilityRisk.HostView, Availability = availability,
            Examples = { new CapabilityExample { Label = "Open Selection tab", ArgumentsJson = "{}" } }
        },
        new CapabilityInfo
        {
            SchemaVersion = "2026-10-13",
            CapabilityId = EditorCapabilityId,
            ArgumentSchema = SavedQueryEditorInteractionArguments.OpenSchema,
            DisplayName = "Open Saved Query editor",
            Description = "Opens the native Saved Query editor for create or edit. " +
                "Exposes availableFields, conditions (including availableCompareFields), and settable condition {index, field, operator, rightOperandType, value, compareField} in Query mode. " +
                "Index is zero-based; index 0 initializes an empty query. " +
                "Operators use CompareFieldOperation names such as Less. rightOperandType is Value or Field. " +
                "Editing preserves existing logical groups. Also exposes name, asset type, datasource, detail table, Query/Expression mode, expression, validation, save, and close. Save uses native validation and persistence; cancel discards edits.",
            Lane = CapabilityLane.HostInteraction,
            Domain = { "host", "asset", "selection", "savedQuery", "ui" }, ObjectType = "savedQueryEditorDialog",
            Licenses = { "Water", "Water Pro", "Sewer", "Sewer 2D" }, HostMode = { "arcgis" },
            InteractionKind = "semanticUi",
            Risk = CapabilityRisk.HostView, RequiresApproval = true, Availability = availability,
            Examples =
            {
                new CapabilityExample
                {
                    // Both examples pass ValidateOpen. Every key is in OpenFields and every value
                    // is a string. operation is create or edit, and editorMode "expression" is one
                    // of the accepted lowercase values. The edit example omits editorMode, which
                    // keeps the native defaults.
                    Label = "Create a sewer Conditions query",
                    ArgumentsJson = "{\"operation\":\"create\",\"queryName\":\"MCP Saved Query\",\"assetType\":\"Conduit\",\"dataSource\":\"Inspection\",\"detailTable\":\"Conditions\",\"editorMode\":\"expression\"}",
                },
                new CapabilityExample
                {
                    Label = "Edit an existing saved query",
                    ArgumentsJson = "{\"operation\":\"edit\",\"queryName\":\"Existing Query\"}",
                },
            }
        },
    };
}
