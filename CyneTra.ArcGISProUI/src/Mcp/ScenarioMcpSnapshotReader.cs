/*
 * Immutable records of what was observed about a file (existence, length, write time, SHA-256) or
 * a directory.
 */
using System.Security.Cryptography;
using AquaTwinAPI.Domain.Model;

namespace CyneTra.ArcGISProUI.Mcp;

internal readonly record struct ObservedFile(bool Exists, long? Length, long? LastWriteTimeUtcTicks, string? Sha256);

internal readonly record struct ObservedDirectory(bool Exists, int? EntryCount, string? EntriesDigest);
