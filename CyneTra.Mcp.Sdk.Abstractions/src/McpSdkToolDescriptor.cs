/*
 * Describes one tool for listing: its name and description, the required input JSON schema bytes,
 * and optional output schema bytes.
 */
using System;

namespace CyneTra.Mcp.Sdk.Abstractions;

public sealed class McpSdkToolDescriptor
{
    /// <summary>
    /// Both schema arrays are copied in the constructor and again by each getter, so neither the
    /// caller's array nor a returned one can change the stored schema.
    /// </summary>
    private readonly byte[] _inputSchemaJson;
    private readonly byte[]? _outputSchemaJson;

    public McpSdkToolDescriptor(
        string name,
        string description,
        byte[] inputSchemaJson,
        byte[]? outputSchemaJson = null)
    {
        // Name and description are rejected only when null, so empty strings are accepted.
        Name = name ?? throw new ArgumentNullException(nameof(name));
        Description = description ?? throw new ArgumentNullException(nameof(description));
        ArgumentNullException.ThrowIfNull(inputSchemaJson);
        _inputSchemaJson = [.. inputSchemaJson];
        _outputSchemaJson = outputSchemaJson is null ? null : [.. outputSchemaJson];
    }

    public string Name { get; }

    public string Description { get; }

    public byte[] InputSchemaJson => [.. _inputSchemaJson];

    public byte[]? OutputSchemaJson => _outputSchemaJson is null ? null : [.. _outputSchemaJson];
}
