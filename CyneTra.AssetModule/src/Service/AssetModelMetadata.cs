/*
 * Declares the data shapes that the asset service hands back: a registry status that nests one
 * status per asset type, which in turn nests one status per registered semantic field, plus paged
 * attribute rows, aggregate groups, digital twin sections and rows, and a profile that bundles an
 * attribute result with a digital twin result. Every property is init-only, so each object is
 * filled once through an object initializer and not changed afterwards. Collection properties
 * start as empty instances, so a result that sets none of them still enumerates without a null
 * check.
 */
using System.Collections.Generic;

namespace CyneTra.AssetModule.Service;

public sealed class AssetRegistryStatusResult : AssetDataResultBase
{
    public string ActiveDomain { get; init; } = string.Empty;
    public int TotalAssetTypes { get; init; }
    public int SchemaReadyCount { get; init; }
    public int AttributeReadReadyCount { get; init; }
    /// <summary>
    /// TotalAssetTypes and the two ready counts are set on their own; nothing here keeps them in
    /// step with the entries in this list.
    /// </summary>
    public List<AssetTypeRegistryStatus> AssetTypes { get; init; } = new List<AssetTypeRegistryStatus>();
}

public sealed class AssetTypeRegistryStatus
{
    public int AssetTypeId { get; init; }
    public string AssetDomain { get; init; } = string.Empty;
    public string AssetType { get; init; } = string.Empty;
    public string AssetTypeName { get; init; } = string.Empty;
    /// <summary>
    /// Unlike the name strings above, LayerName and the reason strings have no default and stay
    /// null unless they are set.
    /// </summary>
    public string LayerName { get; init; }
    public bool LayerConfigured { get; init; }
    public bool SchemaReady { get; init; }
    public string SchemaUnavailableReason { get; init; }
    public int FieldCount { get; init; }
    /// <summary>
    /// Nullable, so it holds three states: true, false, or null when no value was given, as the
    /// sample count and truncation flag below also can.
    /// </summary>
    public bool? AttributeReadReady { get; init; }
    public string AttributeReadUnavailableReason { get; init; }
    public int? SampleReturned { get; init; }
    public bool? SampleTruncated { get; init; }
    public List<string> Aliases { get; init; } = new List<string>();
    public List<RegisteredSemanticFieldStatus> RegisteredFields { get; init; } = new List<RegisteredSemanticFieldStatus>();
}

public sealed class RegisteredSemanticFieldStatus
{
    public string SemanticName { get; init; } = string.Empty;
    public string RegistrationProperty { get; init; } = string.Empty;
    public string RegisteredFieldName { get; init; }
    public bool Configured { get; init; }
    public bool ExistsInSchema { get; init; }
    public string ResolvedFieldName { get; init; }
    public List<string> Aliases { get; init; } = new List<string>();
}

public sealed class AssetPropertyMetadataResult : AssetDataResultBase
{
    public List<AssetFieldMetadata> Fields { get; init; } = new List<AssetFieldMetadata>();
}

public sealed class AssetAttributesResult : AssetDataResultBase
{
    public int Offset { get; init; }
    public int Limit { get; init; }
    public int Returned { get; init; }
    public bool Truncated { get; init; }
    /// <summary>
    /// Each row is exposed as a read-only dictionary, though the list itself can still be added to.
    /// </summary>
    public List<IReadOnlyDictionary<string, object>> Rows { get; init; } = new List<IReadOnlyDictionary<string, object>>();
}

public sealed class AssetAggregateResult : AssetDataResultBase
{
    public int MaxRows { get; init; }
    public int MaxGroups { get; init; }
    public int RowsScanned { get; init; }
    public bool Truncated { get; init; }
    public bool Partial { get; init; }
    public string ScanMode { get; init; } = string.Empty;
    public List<AssetAggregateGroupResult> Groups { get; init; } = new List<AssetAggregateGroupResult>();
}

public sealed class AssetAggregateGroupResult
{
    /// <summary>
    /// Both dictionaries look names up case-insensitively, so "Status" and "status" address one
    /// entry; an initializer that supplies its own dictionary replaces this comparer.
    /// </summary>
    public Dictionary<string, object> Keys { get; init; } = new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, object> Metrics { get; init; } = new Dictionary<string, object>(System.StringComparer.OrdinalIgnoreCase);
}

public sealed class AssetDigitalTwinPropertiesResult : AssetDataResultBase
{
    public string ScenarioName { get; init; } = string.Empty;
    /// <summary>
    /// Null means no time step was given.
    /// </summary>
    public int? TimeStep { get; init; }
    public bool ScenarioSensitive { get; init; }
    public bool TimeStepSensitive { get; init; }
    public List<AssetDataSection> Sections { get; init; } = new List<AssetDataSection>();
}

public sealed class AssetDigitalTwinRowsResult : AssetDataResultBase
{
    public string ScenarioName { get; init; } = string.Empty;
    public int? TimeStep { get; init; }
    public bool ScenarioSensitive { get; init; }
    public bool TimeStepSensitive { get; init; }
    public int Offset { get; init; }
    public int Limit { get; init; }
    public int Returned { get; init; }
    public bool Truncated { get; init; }
    public List<AssetFieldMetadata> Fields { get; init; } = new List<AssetFieldMetadata>();
    public List<IReadOnlyDictionary<string, object>> Rows { get; init; } = new List<IReadOnlyDictionary<string, object>>();
}

public sealed class AssetProfileResult : AssetDataResultBase
{
    /// <summary>
    /// Neither part has a default, so either can be null on a profile.
    /// </summary>
    public AssetAttributesResult Attributes { get; init; }
    public AssetDigitalTwinPropertiesResult DigitalTwin { get; init; }
}

public sealed record AssetFieldMetadata(
    string Name,
    string DisplayName,
    string Category,
    bool Visible,
    string Unit,
    string Source,
    bool CanProject = true)
{
    /// <summary>
    /// Lets callers pass only four arguments, with Unit and Source left null and CanProject set to
    /// true.
    /// </summary>
    public AssetFieldMetadata(string name, string displayName, string category, bool visible, string unit = null, string source = null)
        : this(name, displayName, category, visible, unit, source, true)
    {
    }
}

/// <summary>
/// Record equality compares the Fields list by reference, so two sections holding equal values in
/// different lists are not equal.
/// </summary>
public sealed record AssetDataSection(string Name, List<AssetDataFieldValue> Fields);

public sealed record AssetDataFieldValue(
    string Name,
    string DisplayName,
    object Value,
    string Unit,
    string MissingState,
    string Source);

/// <summary>
/// Pairs a source name with free-form detail text.
/// </summary>
public sealed record AssetDataProvenance(string Source, string Detail);
