/*
 * Defines the data shapes used by the script service: a script's definition and loaded document, a
 * result wrapper that reports expected failures as a status and message, a snapshot of the bound
 * project context compared through Matches, and an internal exception that carries a status.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CyneTra.Application.Scripts;

public sealed record ScriptDefinition(
    int SchemaVersion,
    string ScriptId,
    string Name,
    string? Description,
    DateTime CreatedUtc)
{
    /// <summary>
    /// Read and written through ScriptEditorWorkspaceConverter instead of the default
    /// System.Text.Json handling.
    /// </summary>
    [JsonConverter(typeof(ScriptEditorWorkspaceConverter))]
    public ScriptEditorWorkspace? EditorWorkspace { get; init; }

    /// <summary>
    /// System.Text.Json skips this property in both directions, so a deserialized definition holds
    /// default(DateTime) here until an initializer or with-expression sets it.
    /// </summary>
    [JsonIgnore]
    public DateTime LastSavedUtc { get; init; }
}

public sealed record ScriptDocument(ScriptDefinition Definition, string Source, byte[]? SourceBytes);

/// <summary>
/// 스크립트 서비스 공개 API 결과. 검증 실패·문맥 불일치 등 예상 가능한 실패를
/// 예외 대신 Status/Message로 표현한다.
/// </summary>
public sealed record ScriptResult<T>(
    ScriptStatus Status,
    T Value,
    string Message,
    IReadOnlyList<string> Warnings)
{
    public bool Succeeded => Status == ScriptStatus.Success;

    internal static ScriptResult<T> Ok(T value, IReadOnlyList<string>? warnings = null)
        => new(ScriptStatus.Success, value, "", warnings ?? Array.Empty<string>());

    /// <summary>
    /// Value is default(T), for example null for a reference type, so check Succeeded before
    /// reading it.
    /// </summary>
    internal static ScriptResult<T> Fail(ScriptStatus status, string message)
        => new(status, default!, message, Array.Empty<string>());
}

/// <summary>
/// 사용자가 선언한 프로젝트 문맥.
/// </summary>
public sealed class ScriptProjectContext
{
    public string DataRoot { get; }
    public string ProjectKey { get; }
    public string? ProjectFilePath { get; }
    public long ContextRevision { get; }

    private ScriptProjectContext(string root, string key, long revision, string? projectFilePath)
    {
        DataRoot = root;
        ProjectKey = key;
        ContextRevision = revision;
        ProjectFilePath = projectFilePath;
    }

    /// <summary>
    /// Both paths are made absolute and the root also loses any trailing separator, so C:\data\ and
    /// C:\data yield the same DataRoot and later compare equal in Matches.
    /// </summary>
    internal static ScriptProjectContext FromBoundProject(
        string root,
        string key,
        long revision,
        string? projectFilePath = null)
        => new(
            System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(root)),
            System.IO.Path.GetFullPath(key),
            revision,
            projectFilePath);

    /// <summary>
    /// Null gives false; the revision must be equal and root and key must match ignoring case,
    /// while ProjectFilePath takes no part in the comparison.
    /// </summary>
    internal bool Matches(ScriptProjectContext? other)
        => other is not null
           && ContextRevision == other.ContextRevision
           && StringComparer.OrdinalIgnoreCase.Equals(DataRoot, other.DataRoot)
           && StringComparer.OrdinalIgnoreCase.Equals(ProjectKey, other.ProjectKey);
}

/// <summary>서비스 내부 전용 — 공개 경계에서 Status와 Message로 변환해 ScriptResult를 만든다.</summary>
internal sealed class ScriptFault : Exception
{
    internal ScriptStatus Status { get; }
    internal ScriptFault(ScriptStatus status, string message) : base(message) => Status = status;
}
