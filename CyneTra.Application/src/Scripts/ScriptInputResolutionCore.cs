/*
 * Expands placeholders in user-entered script input text: {{project}}, {{startTime}} and {{now}},
 * each optionally followed by quoted arguments. ScriptInputResolutionContext carries the run's
 * start time, the bound project path and a clock. The resolver normalizes the input, scans it
 * character by character, copies literal text, passes each opening {{ to ReadPlaceholder, and
 * normalizes the assembled result again. Every failure is raised as a ScriptInputContractException
 * whose message is prefixed with the input name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CyneTra.Application.Scripts;

#pragma warning disable SA1649 // helper files are internal to this compilation unit.

/// <summary>
/// Per-run values shared by every string resolved in the run; Started and ProjectFullPath are fixed
/// at construction.
/// </summary>
internal sealed class ScriptInputResolutionContext
{
    private readonly Func<DateTimeOffset> clock;

    internal ScriptInputResolutionContext(
        DateTimeOffset started,
        string projectFullPath,
        Func<DateTimeOffset>? clock = null)
    {
        Started = started;
        ProjectFullPath = projectFullPath;
        // When no clock is supplied, each CaptureNow call reads DateTimeOffset.UtcNow afresh.
        this.clock = clock ?? (() => DateTimeOffset.UtcNow);
    }

    internal DateTimeOffset Started { get; }

    internal string ProjectFullPath { get; }

    internal DateTimeOffset CaptureNow() => clock();
}

internal static class ScriptInputStringResolver
{
    private const int MaximumStringBytes = 4096;

    /// <summary>
    /// Reads the clock once, so every {{now}} in the same string expands from the same instant.
    /// </summary>
    internal static string Resolve(string value, string name, ScriptInputResolutionContext context)
        => Resolve(value, name, context, context.CaptureNow());

    internal static string Resolve(
        string value,
        string name,
        ScriptInputResolutionContext context,
        DateTimeOffset now)
    {
        // Input is bounded and trimmed before scanning, so an all-whitespace value is rejected
        // before any placeholder is read.
        value = Normalize(value, name);
        var output = new StringBuilder();
        var index = 0;

        while (index < value.Length)
        {
            // The backslash is dropped, and everything from the {{ through the next }} is copied
            // unchanged: a\{{now}}b becomes a{{now}}b. If no }} follows, only the {{ is consumed
            // and scanning resumes after it.
            if (value[index] == '\\' && Starts(value, index + 1, "{{"))
            {
                // An escaped placeholder is a literal before validation; a later
                // segment can still be a genuine placeholder.
                output.Append("{{");
                index += 3;
                var close = value.IndexOf("}}", index, StringComparison.Ordinal);
                if (close >= 0)
                {
                    output.Append(value, index, close + 2 - index);
                    index = close + 2;
                }

                continue;
            }

            if (Starts(value, index, "{{"))
            {
                index += 2;
                output.Append(ReadPlaceholder(value, ref index, name, context, now));
            }
            else if (Starts(value, index, "}}"))
            {
                // A stray }} outside a placeholder is rejected, while a single } is copied as
                // ordinary text.
                throw Error(name, "Unexpected closing delimiter '}}'.");
            }
            else
            {
                output.Append(value[index++]);
            }

            // The check runs after every character or substitution, so the limit applies to the
            // expanded text, counted as StringBuilder chars.
            if (output.Length > MaximumStringBytes)
            {
                throw Error(name, "Resolved text exceeds 4 KiB.");
            }
        }

        // Substituted values can add leading or trailing space, so the result is trimmed and
        // bounded again.
        return Normalize(output.ToString(), name);
    }

    internal static string Normalize(string value, string name)
    {
        ScriptInputContract.BoundedString(value, name);
        var normalized = value.Trim();
        if (normalized.Length == 0)
        {
            throw Error(name, "Enter a nonempty value.");
        }

        return normalized;
    }

    /// <summary>
    /// Parses name, optional ( "arg" [, "arg"] ), then }}, allowing whitespace between the parts.
    /// On entry, position is just after {{; on return, it is just after }}.
    /// </summary>
    private static string ReadPlaceholder(
        string text,
        ref int position,
        string name,
        ScriptInputResolutionContext context,
        DateTimeOffset now)
    {
        SkipSpace(text, ref position);
        var start = position;
        // Only letters form the name. A digit or underscore ends it, and the later check for }}
        // then fails.
        while (position < text.Length && char.IsLetter(text[position]))
        {
            position++;
        }

        if (start == position)
        {
            throw Error(name, "Expected a placeholder name after '{{'.");
        }

        var token = text[start..position];
        SkipSpace(text, ref position);

        var arguments = new List<string>();
        if (position < text.Length && text[position] == '(')
        {
            position++;
            SkipSpace(text, ref position);
            // Empty parentheses are accepted and produce zero arguments.
            if (position < text.Length && text[position] != ')')
            {
                while (true)
                {
                    if (position >= text.Length || text[position++] != '"')
                    {
                        throw Error(name, "Arguments must be double-quoted strings.");
                    }

                    var argument = new StringBuilder();
                    var closed = false;
                    while (position < text.Length)
                    {
                        var current = text[position++];
                        if (current == '"')
                        {
                            // A literal quote needs an odd, immediately preceding
                            // run of backslashes; this keeps Windows-path arguments usable.
                            var escapes = 0;
                            // Backslashes are never removed. For the text "a\"b" one backslash
                            // precedes the middle quote, an odd count, so the argument is a\"b.
                            // For "C:\\" the count is two, which is even, so that quote closes the
                            // argument.
                            for (var scan = argument.Length - 1; scan >= 0 && argument[scan] == '\\'; scan--)
                            {
                                escapes++;
                            }

                            if (escapes % 2 == 0)
                            {
                                closed = true;
                                break;
                            }
                        }

                        argument.Append(current);
                    }

                    if (!closed)
                    {
                        throw Error(name, "An argument is missing its closing quote.");
                    }

                    arguments.Add(argument.ToString());
                    // The third argument is fully read before it is rejected.
                    if (arguments.Count > 2)
                    {
                        throw Error(name, "Too many placeholder arguments.");
                    }

                    SkipSpace(text, ref position);
                    if (position >= text.Length || text[position] != ',')
                    {
                        break;
                    }

                    position++; // A comma cannot be the final item.
                    SkipSpace(text, ref position);
                }
            }

            if (position >= text.Length || text[position++] != ')')
            {
                throw Error(name, "Expected ')' after placeholder arguments.");
            }

            SkipSpace(text, ref position);
        }

        if (!Starts(text, position, "}}"))
        {
            throw Error(name, "Expected '}}' after the placeholder.");
        }

        position += 2;

        // Placeholder names match case-insensitively; the mode and time zone arguments are checked
        // separately.
        if (token.Equals("project", StringComparison.OrdinalIgnoreCase))
        {
            if (arguments.Count > 1)
            {
                throw Error(name, "Project accepts only one mode argument.");
            }

            // For C:\work\Site.aprx, fullPath gives the whole path, path gives C:\work, and name,
            // the default, gives Site.
            var mode = arguments.Count == 0 ? "name" : arguments[0];
            if (!mode.Equals("name", StringComparison.OrdinalIgnoreCase)
                && !mode.Equals("path", StringComparison.OrdinalIgnoreCase)
                && !mode.Equals("fullPath", StringComparison.OrdinalIgnoreCase))
            {
                throw Error(name, "Project mode must be name, path or fullPath.");
            }

            // Substitution is just a string source: this deliberately does
            // not open, use or even observe an ArcGIS project API.
            var projectPath = context.ProjectFullPath;
            // The path is validated for all three modes, so even name mode fails without a fully
            // qualified .aprx path.
            if (string.IsNullOrWhiteSpace(projectPath)
                || !Path.IsPathFullyQualified(projectPath)
                || !string.Equals(Path.GetExtension(projectPath), ".aprx", StringComparison.OrdinalIgnoreCase))
            {
                throw Error(name, "The bound ArcGIS Pro project filename is unavailable.");
            }

            return mode.Equals("fullPath", StringComparison.OrdinalIgnoreCase)
                ? projectPath
                : mode.Equals("path", StringComparison.OrdinalIgnoreCase)
                    ? Path.GetDirectoryName(projectPath)!
                    : Path.GetFileNameWithoutExtension(projectPath);
        }

        // startTime expands from the context's Started value, and now expands from the instant
        // captured for this string.
        var started = token.Equals("startTime", StringComparison.OrdinalIgnoreCase);
        if (!started && !token.Equals("now", StringComparison.OrdinalIgnoreCase))
        {
            throw Error(name, $"Unknown placeholder '{token}'.");
        }

        try
        {
            // The first argument is the format and the second is a system time zone id; with fewer
            // than two arguments the local zone is used. The default format yields 15 characters:
            // eight date digits, an underscore, then six time digits.
            var zone = arguments.Count < 2 ? TimeZoneInfo.Local : TimeZoneInfo.FindSystemTimeZoneById(arguments[1]);
            var instant = TimeZoneInfo.ConvertTime(started ? context.Started : now, zone);
            var format = arguments.Count == 0 ? "yyyyMMdd_HHmmss" : arguments[0];
            return instant.ToString(format, CultureInfo.InvariantCulture);
        }
        catch (TimeZoneNotFoundException)
        {
            throw Error(name, "The requested timezone is not available on this host.");
        }
        catch (InvalidTimeZoneException)
        {
            throw Error(name, "The requested timezone is invalid.");
        }
        catch (ArgumentException)
        {
            throw Error(name, "The requested timezone or time value is invalid.");
        }
        catch (FormatException)
        {
            throw Error(name, "The .NET time format is invalid.");
        }
    }

    private static void SkipSpace(string text, ref int position)
    {
        while (position < text.Length && char.IsWhiteSpace(text[position]))
        {
            position++;
        }
    }

    /// <summary>
    /// Returns false when the marker would run past the end, so lookahead at the end of the text
    /// never goes out of range.
    /// </summary>
    private static bool Starts(string text, int position, string marker)
        => position <= text.Length - marker.Length
            && text.AsSpan(position, marker.Length).SequenceEqual(marker.AsSpan());

    /// <summary>
    /// Produces messages such as Input 'x': Enter a nonempty value.
    /// </summary>
    private static ScriptInputContractException Error(string name, string message)
        => new($"Input '{name}': {message}");
}
