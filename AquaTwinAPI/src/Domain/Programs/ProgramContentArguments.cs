/*
 * Validates JSON argument objects for program content list, read and update requests and turns
 * each into a typed request record inside ProgramContentParseResult, holding either the request or
 * the first ArgumentValidationError found. Each Parse method first checks the object against every
 * property name it could ever accept, then reads a discriminating choice (view, or operation plus
 * importMode) and checks again against the narrower set for that choice before reading individual
 * values. The helpers String, Choice, ProgramId and Page do the per-property checks and build
 * errors through Error, so every failure has the same code, path, expected, actual and message
 * shape. Parsing stops at the first failure.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.Programs;

public sealed record ProgramContentReadArguments(string View, string ProgramId, string RelativePath, int Limit, string Cursor);

public sealed record ProgramContentUpdateArguments(
    string Operation, string ProgramId, string Name, string RelativePath, string Mode, string Text,
    string NewRelativePath = null, string ImportMode = null, string SourceFolder = null);

/// <summary>
/// Holds either a parsed request or a validation error; IsValid depends only on Validation being
/// null, so Invalid leaves Request null and Valid leaves Validation null.
/// </summary>
public sealed class ProgramContentParseResult<T> where T : class
{
    public bool IsValid => Validation is null;
    public T Request { get; init; }
    public ArgumentValidationError Validation { get; init; }
    /// <summary>
    /// Returns an empty string rather than null when the result is valid.
    /// </summary>
    public string ErrorMessage => Validation?.Message ?? string.Empty;

    internal static ProgramContentParseResult<T> Valid(T request) => new() { Request = request };
    internal static ProgramContentParseResult<T> Invalid(ArgumentValidationError error) => new() { Validation = error };
}

public static class ProgramContentArguments
{
    public const int DefaultLimit = 100;
    public const int MaximumLimit = 256;
    /// <summary>
    /// 512 * 1024 = 524288, counted in UTF-8 bytes of the text, not in characters.
    /// </summary>
    public const int MaximumTextBytes = 512 * 1024;
    /// <summary>
    /// Also serves as the 128-character limit for program names in ParseUpdate.
    /// </summary>
    public const int MaximumCursorLength = 128;
    /// <summary>
    /// No byte order mark, and throwOnInvalidBytes is true, so GetByteCount throws
    /// EncoderFallbackException on an unpaired surrogate; String relies on that throw to reject
    /// such text.
    /// </summary>
    private static readonly UTF8Encoding Utf8 = new(false, true);

    public static ProgramContentParseResult<ProgramContentListArguments> ParseList(JsonElement arguments)
    {
        ArgumentValidationError failure = ArgumentReader.Object(arguments, "$", "query", "limit", "cursor");
        if (failure != null) return ProgramContentParseResult<ProgramContentListArguments>.Invalid(failure);
        string query; int limit; string cursor;
        // query is optional and may be empty; when absent it stays null.
        if ((failure = String(arguments, "query", false, true, out query)) != null ||
            (failure = Page(arguments, out limit, out cursor)) != null)
            return ProgramContentParseResult<ProgramContentListArguments>.Invalid(failure);
        return ProgramContentParseResult<ProgramContentListArguments>.Valid(new(query, limit, cursor));
    }

    public static ProgramContentParseResult<ProgramContentReadArguments> ParseRead(JsonElement arguments)
    {
        ArgumentValidationError failure = ArgumentReader.Object(arguments, "$", "view", "programId", "relativePath", "limit", "cursor");
        if (failure != null) return ProgramContentParseResult<ProgramContentReadArguments>.Invalid(failure);
        string view;
        // view is required here, so a missing view fails before the narrower property check.
        if ((failure = Choice(arguments, "view", new[] { "summary", "directory", "text" }, out view)) != null)
            return ProgramContentParseResult<ProgramContentReadArguments>.Invalid(failure);
        // The second Object check narrows the accepted names by view, e.g. view "summary" with a
        // relativePath passes the first check but fails here.
        string[] allowed = view == "summary" ? new[] {"view","programId"} : view == "text" ? new[] {"view","programId","relativePath"} :
            new[] {"view","programId","relativePath","limit","cursor"};
        if ((failure = ArgumentReader.Object(arguments, "$", allowed)) != null) return ProgramContentParseResult<ProgramContentReadArguments>.Invalid(failure);
        string id, relative = null, cursor = null; int limit = DefaultLimit;
        if ((failure = ProgramId(arguments, out id)) != null) return ProgramContentParseResult<ProgramContentReadArguments>.Invalid(failure);
        // relativePath is required for directory and text, but an empty or whitespace string is
        // accepted only for directory.
        if (view != "summary" && (failure = String(arguments, "relativePath", true, view == "directory", out relative)) != null) return ProgramContentParseResult<ProgramContentReadArguments>.Invalid(failure);
        // Summary and text views keep limit at DefaultLimit and cursor null.
        if (view == "directory" && (failure = Page(arguments, out limit, out cursor)) != null) return ProgramContentParseResult<ProgramContentReadArguments>.Invalid(failure);
        return ProgramContentParseResult<ProgramContentReadArguments>.Valid(new(view, id, relative, limit, cursor));
    }

    public static ProgramContentParseResult<ProgramContentUpdateArguments> ParseUpdate(JsonElement arguments)
    {
        ArgumentValidationError failure = ArgumentReader.Object(arguments, "$", "operation", "programId", "name", "relativePath", "newRelativePath", "mode", "text", "importMode", "sourceFolder");
        if (failure != null) return ProgramContentParseResult<ProgramContentUpdateArguments>.Invalid(failure);
        string operation, importMode = null;
        if ((failure = Choice(arguments, "operation", new[] {"createProgram", "writeText", "renameProgram", "createFolder", "renamePath", "duplicateProgram", "importFolder"}, out operation)) != null)
            return ProgramContentParseResult<ProgramContentUpdateArguments>.Invalid(failure);
        // importMode is read before the allowed set is built because that set depends on it.
        if (operation == "importFolder" && (failure = Choice(arguments, "importMode", new[] {"createNew", "mergeExisting"}, out importMode)) != null)
            return ProgramContentParseResult<ProgramContentUpdateArguments>.Invalid(failure);
        // writeText has no named arm and takes the default one.
        string[] allowed = operation switch {
            "createProgram" => new[]{"operation","name"},
            "renameProgram" => new[]{"operation","programId","name"},
            "createFolder" => new[]{"operation","programId","relativePath"},
            "renamePath" => new[]{"operation","programId","relativePath","newRelativePath"},
            "duplicateProgram" => new[]{"operation","programId"},
            "importFolder" => importMode == "createNew" ? new[]{"operation","importMode","sourceFolder","name"} : new[]{"operation","importMode","sourceFolder","programId"},
            _ => new[]{"operation","programId","relativePath","mode","text"}
        };
        if ((failure = ArgumentReader.Object(arguments, "$", allowed)) != null) return ProgramContentParseResult<ProgramContentUpdateArguments>.Invalid(failure);
        string id = null, name = null, relative = null, to = null, mode = null, text = null, source = null;
        if (operation == "importFolder" && (failure = String(arguments, "sourceFolder", true, false, out source)) != null) return ProgramContentParseResult<ProgramContentUpdateArguments>.Invalid(failure);
        // createProgram and importFolder with createNew identify the program by name instead, so
        // id stays null for them.
        if (operation != "createProgram" && importMode != "createNew" && (failure = ProgramId(arguments, out id)) != null) return ProgramContentParseResult<ProgramContentUpdateArguments>.Invalid(failure);
        if (operation is "createProgram" or "renameProgram" || importMode == "createNew") {
            if ((failure = String(arguments, "name", true, false, out name)) != null) return ProgramContentParseResult<ProgramContentUpdateArguments>.Invalid(failure);
            // Trimming comes before the length check, so "  a  " is checked and returned as "a".
            name = name.Trim();
            // char.IsControl does not cover the U+2028 line separator or U+2029 paragraph
            // separator, so both are rejected explicitly to keep names single-line.
            if (!(name.Length <= MaximumCursorLength && !name.Any(char.IsControl) && !name.Contains('\u2028')) || name.Contains('\u2029'))
                return ProgramContentParseResult<ProgramContentUpdateArguments>.Invalid(Error("invalidValue", "name", "a single-line name of at most 128 characters after trimming", "invalid program name", "Use a single-line program name of at most 128 characters."));
        }
        if (operation is "writeText" or "createFolder" or "renamePath" && (failure = String(arguments, "relativePath", true, false, out relative)) != null)
            return ProgramContentParseResult<ProgramContentUpdateArguments>.Invalid(failure);
        if (operation == "renamePath" && (failure = String(arguments, "newRelativePath", true, false, out to)) != null)
            return ProgramContentParseResult<ProgramContentUpdateArguments>.Invalid(failure);
        if (operation == "writeText") {
            // text is required but may be empty or whitespace-only.
            if ((failure = Choice(arguments, "mode", new[]{"create","replace","upsert"}, out mode)) != null || (failure = String(arguments, "text", true, true, out text)) != null) return ProgramContentParseResult<ProgramContentUpdateArguments>.Invalid(failure);
            // The limit is in bytes: 300000 characters that each take 2 UTF-8 bytes come to 600000
            // bytes, over 524288, and are rejected.
            if (Utf8.GetByteCount(text) > MaximumTextBytes) return ProgramContentParseResult<ProgramContentUpdateArguments>.Invalid(Error("outOfRange","text",$"at most {MaximumTextBytes} UTF-8 bytes","oversized UTF-8 text","Text exceeds the 512 KiB raw UTF-8 storage limit. Reduce the text; do not truncate it silently."));
        }
        // Fields that do not apply to the operation remain null.
        return ProgramContentParseResult<ProgramContentUpdateArguments>.Valid(new(operation, id, name, relative, mode, text, to, importMode, source));
    }

    private static ArgumentValidationError Page(JsonElement arguments, out int limit, out string cursor)
    {
        // These defaults hold when limit or cursor is absent.
        limit = DefaultLimit; cursor = null;
        JsonElement v;
        if (arguments.TryGetProperty("limit", out v)) {
            // A number with no Int32 value, such as 2.5 or 1e10, fails TryGetInt32 and is reported
            // as a wrong type rather than out of range.
            if (v.ValueKind != JsonValueKind.Number || !v.TryGetInt32(out limit)) return ArgumentReader.WrongType("$.limit","integer from 1 to 256",v,null);
            if (limit < 1 || limit > MaximumLimit) return Error("outOfRange","limit","integer from 1 to 256",limit.ToString(CultureInfo.InvariantCulture),"Use a page limit from 1 to 256.");
        }
        ArgumentValidationError cursorError = String(arguments,"cursor",false,false,out cursor);
        // cursor is optional, but when present it must be nonblank and at most 128 characters.
        return cursorError ?? (cursor?.Length > MaximumCursorLength ? Error("outOfRange","cursor","an opaque returned cursor of at most 128 characters","oversized cursor","Use the exact returned cursor, or omit cursor to start a new listing.") : null);
    }
    internal static ArgumentValidationError ProgramId(JsonElement arguments, out string id)
    {
        ArgumentValidationError failure = String(arguments, "programId", true, false, out id);
        // Guid parsing accepts uppercase hex, but ToString("N") is lowercase, so an uppercase ID
        // fails the round-trip comparison and is rejected; hyphenated or braced forms fail the
        // exact "N" parse.
        return failure ?? (!Guid.TryParseExact(id,"N",out Guid parsed) || parsed.ToString("N") != id ? Error("invalidValue","programId","host-issued 32-character lowercase hexadecimal program ID","invalid program ID","Use programId returned by automation.program.list or createProgram; a name is not an identity.") : null);
    }
    internal static ArgumentValidationError Choice(JsonElement arguments, string name, string[] choices, out string value)
    {
        ArgumentValidationError failure = String(arguments, name, true, false, out value);
        // Matching is ordinal and untrimmed, so "Summary" or " summary" is rejected.
        return failure ?? (!choices.Contains(value, StringComparer.Ordinal) ? Error("invalidValue", name, string.Join(" | ", choices), "unsupported string", name + " must be exactly one of: " + string.Join(", ", choices) + ". Values are case-sensitive and are not trimmed.") : null);
    }
    /// <summary>
    /// Returns null on success and sets value to null when an optional property is absent; a
    /// required missing property, a non-string JSON value, text that strict UTF-8 cannot encode, or
    /// a disallowed blank value each yields an error.
    /// </summary>
    internal static ArgumentValidationError String(JsonElement arguments, string name, bool required, bool emptyAllowed, out string value)
    {
        value = null;
        if (!arguments.TryGetProperty(name, out JsonElement v))
            return required ? Error("missing", name, "string", "missing", name + " is required.") : null;
        if (v.ValueKind != JsonValueKind.String) return ArgumentReader.WrongType("$." + name, "string", v, null);
        try { value = v.GetString(); Utf8.GetByteCount(value); }
        catch (Exception e) when (e is InvalidOperationException or EncoderFallbackException)
        { return Error("invalidEncoding", name, "valid Unicode text encodable as strict UTF-8", "invalid Unicode", name + " must contain valid Unicode text; unpaired surrogates are not supported."); }
        // IsNullOrWhiteSpace treats whitespace-only strings as empty, so "   " fails when
        // emptyAllowed is false.
        return !emptyAllowed && string.IsNullOrWhiteSpace(value) ? Error("empty",name,"nonempty string","empty string",name + " must be a nonempty string.") : null;
    }
    /// <summary>
    /// Path becomes "$.name" for a property, e.g. "$.limit", and stays "$" for the root object.
    /// </summary>
    internal static ArgumentValidationError Error(string code, string name, string expected, string actual, string message) => new()
    {
        Code = code, Path = name == "$" ? "$" : "$." + name, Expected = expected, Actual = actual, Message = message
    };
}
