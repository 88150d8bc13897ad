/*
 * Reads a JSON input declaration from a script's header comment and turns it into a read-only list
 * of typed declarations, then checks caller-supplied values against it. Parse looks for a single
 * "# aquatwin-inputs:" marker in the first 16 lines, checks each field's properties and the rules
 * between them, and normalizes any default. ResolveChoices returns a new contract with
 * project-sourced choice lists filled in by a caller's resolver. Validate refuses to run until
 * that is done, then fills in defaults, coerces types, checks bounds, passes free strings through
 * ScriptInputStringResolver, and applies choice, date and path checks. Size caps on the source,
 * the header, each string and the collected map bound the work done.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using CsvHelper;
using CsvHelper.Configuration;

namespace CyneTra.Application.Scripts;

/// <summary>Declared inputs parsed from a script header.</summary>
internal sealed class ScriptInputContract
{
    /// <summary>
    /// Inclusive range for "date" format values; ValidateStringFormat rejects any parsed date
    /// before MinimumDate or after MaximumDate.
    /// </summary>
    internal static readonly DateTime MinimumDate = new(1753, 1, 1);
    internal static readonly DateTime MaximumDate = new(9998, 12, 31);
    /// <summary>
    /// All byte limits below count UTF-8 bytes, not chars: 512 * 1024 = 524,288 bytes here.
    /// </summary>
    private const int MaximumSourceBytes = 512 * 1024;
    private const int MaximumHeaderBytes = 16 * 1024;
    /// <summary>
    /// At most this many fields per declaration; Parse throws on the next one after this count.
    /// </summary>
    private const int MaximumDeclarations = 32;
    private const int MaximumStringBytes = 4 * 1024;
    private const int MaximumInputMapBytes = 64 * 1024;
    /// <summary>
    /// One ASCII letter or underscore, then up to 63 letters, digits or underscores, so names are 1
    /// to 64 chars: "flow_rate" passes, "2nd" and "flow-rate" fail.
    /// </summary>
    private static readonly Regex Identifier = new("^[A-Za-z_][A-Za-z0-9_]{0,63}$", RegexOptions.CultureInvariant);
    /// <summary>
    /// A dot, then alphanumeric runs joined by single '.', '_' or '-': ".csv" and ".tar.gz" pass,
    /// while ".", "..csv" and ".c*v" fail. \z rather than $ means a trailing newline is not
    /// accepted.
    /// </summary>
    private static readonly Regex FileExtension = new(@"^\.[A-Za-z0-9]+(?:[._-][A-Za-z0-9]+)*\z", RegexOptions.CultureInvariant);
    /// <summary>
    /// throwOnInvalidBytes makes the encoder throw on lone surrogates, which BoundedString turns
    /// into a contract error instead of counting replacement bytes.
    /// </summary>
    private static readonly UTF8Encoding StrictUtf8 = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    /// <summary>
    /// Private, so instances come only from Parse and ResolveChoices.
    /// </summary>
    private ScriptInputContract(IReadOnlyList<ScriptInputDeclaration> declarations) => Declarations = declarations;

    internal IReadOnlyList<ScriptInputDeclaration> Declarations { get; }

    /// <summary>
    /// Returns an empty contract when no marker is found. Any JSON, shape or rule failure surfaces
    /// as ScriptInputContractException.
    /// </summary>
    internal static ScriptInputContract Parse(string source)
    {
        if (source == null) throw new ScriptInputContractException("Script source is missing.");
        // The whole-source cap is checked before any scanning, so an oversized script is rejected
        // even if it has no header.
        if (Encoding.UTF8.GetByteCount(source) > MaximumSourceBytes) throw new ScriptInputContractException("Script source exceeds 512 KiB.");
        // A leading BOM is stripped because TrimStart does not treat U+FEFF as whitespace, and a
        // marker on the first line would otherwise not match.
        if (source.Length > 0 && source[0] == '\uFEFF') source = source[1..];
        List<string> headers = [];
        using (var reader = new StringReader(source))
            for (var line = 0; line < 16 && reader.ReadLine() is { } text; line++)
            {
                var trimmed = text.TrimStart();
                if (trimmed.StartsWith("# aquatwin-inputs:", StringComparison.Ordinal)) headers.Add(trimmed["# aquatwin-inputs:".Length..].Trim());
            }
        // Two markers are rejected even if their JSON is identical; they are never merged.
        if (headers.Count > 1) throw new ScriptInputContractException("Only one aquatwin-inputs declaration is allowed.");
        // With no header, Validate later rejects every supplied key as unknown.
        if (headers.Count == 0) return new ScriptInputContract(Array.Empty<ScriptInputDeclaration>());
        // This cap applies only to the trimmed JSON after the marker, not to the whole line.
        if (Encoding.UTF8.GetByteCount(headers[0]) > MaximumHeaderBytes) throw new ScriptInputContractException("The input declaration exceeds 16 KiB.");
        try
        {
            // Strict JSON: no comments, no trailing commas, and nesting deeper than 8 fails with a
            // JsonException, which the catch below rewraps.
            using var document = JsonDocument.Parse(headers[0], new JsonDocumentOptions { AllowTrailingCommas = false, CommentHandling = JsonCommentHandling.Disallow, MaxDepth = 8 });
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object) throw new ScriptInputContractException("The input declaration must be a JSON object.");
            // JsonDocument keeps duplicate keys and EnumerateObject yields each one, so without
            // this check a second "type" would silently replace the first.
            EnsureUniqueProperties(root, "input");
            var result = new List<ScriptInputDeclaration>();
            foreach (var field in root.EnumerateObject())
            {
                var name = DecodePropertyName(field);
                if (!Identifier.IsMatch(name)) throw new ScriptInputContractException($"'{name}' is not an ASCII Python identifier.");
                if (field.Value.ValueKind != JsonValueKind.Object) throw new ScriptInputContractException($"Input '{name}' must be an object.");
                EnsureUniqueProperties(field.Value, name);
                string? rawType = null;
                var hasDefault = false;
                object? defaultValue = null;
                ScriptNumericBound? minimum = null;
                ScriptNumericBound? maximum = null;
                // Fields are required unless they say otherwise; multiple defaults to false.
                var required = true;
                string? format = null;
                string? description = null;
                IReadOnlyList<ScriptInputChoice>? choices = null;
                string? choicesSource = null;
                var multiple = false;
                string? mode = null;
                IReadOnlyList<string>? extensions = null;
                // Every property is checked by its JSON kind, and any unrecognized name throws, so
                // a misspelling such as "requried" fails instead of being ignored.
                foreach (var property in field.Value.EnumerateObject())
                {
                    var propertyName = DecodePropertyName(property);
                    switch (propertyName)
                    {
                        case "type": if (property.Value.ValueKind != JsonValueKind.String) throw new ScriptInputContractException($"Input '{name}' type must be a string."); rawType = DecodeString(property.Value); break;
                        // The default is read before the type is known, because "type" may come
                        // later in the object. Its kind is inferred here and coerced to the
                        // declared type after the loop, so {"default": 5, "type": "number"} reads
                        // a long 5 that later becomes 5.0.
                        case "default": hasDefault = true; defaultValue = ReadValue(property.Value, null, name); break;
                        case "required": if (property.Value.ValueKind is not (JsonValueKind.True or JsonValueKind.False)) throw new ScriptInputContractException($"Input '{name}' required must be a boolean."); required = property.Value.GetBoolean(); break;
                        case "description": description = ReadMetadataString(property.Value, name, propertyName); break;
                        case "format": format = ReadMetadataString(property.Value, name, "format"); break;
                        case "choices_source": choicesSource = ReadMetadataString(property.Value, name, propertyName); break;
                        case "choices": choices = ReadChoices(property.Value, name); break;
                        case "multiple": if (property.Value.ValueKind is not (JsonValueKind.True or JsonValueKind.False)) throw new ScriptInputContractException($"Input '{name}' multiple must be a boolean."); multiple = property.Value.GetBoolean(); break;
                        case "mode": mode = ReadMetadataString(property.Value, name, "mode"); break;
                        case "extensions": extensions = ReadExtensions(property.Value, name); break;
                        case "min": minimum = ScriptNumericBound.Parse(property.Value, name); break;
                        case "max": maximum = ScriptNumericBound.Parse(property.Value, name); break;
                        default: throw new ScriptInputContractException($"Input '{name}' has unknown property '{propertyName}'.");
                    }
                }
                // A missing "type" leaves rawType null, which also fails here.
                if (rawType is not ("string" or "integer" or "number" or "boolean")) throw new ScriptInputContractException($"Input '{name}' has an unsupported type.");
                if ((minimum != null || maximum != null) && rawType is not ("integer" or "number")) throw new ScriptInputContractException($"Input '{name}' bounds require a numeric type.");
                // Equal bounds are allowed; only a minimum strictly above the maximum is rejected.
                if (minimum != null && maximum != null && minimum.CompareTo(maximum) > 0) throw new ScriptInputContractException($"Input '{name}' minimum exceeds maximum.");
                if (format is not (null or "folder" or "file" or "date")) throw new ScriptInputContractException($"Input '{name}' has an unsupported format.");
                // choices_source must be one of the keys GetProjectChoiceAnalysisKind maps, and it
                // must stand alone on a string input with no inline choices and no format.
                if (choicesSource != null && (GetProjectChoiceAnalysisKind(choicesSource) == null || choices != null || format != null || rawType != "string")) throw new ScriptInputContractException($"Input '{name}' requires a supported choices_source on a string input without choices or format.");
                if ((format != null || choices != null) && rawType != "string") throw new ScriptInputContractException($"Input '{name}' format and choices require the string type.");
                if (format != null && choices != null) throw new ScriptInputContractException($"Input '{name}' cannot combine format and choices.");
                // A multiple input holds a CSV of choice values, so it needs a choice list to draw
                // from.
                if (multiple && choices == null && choicesSource == null) throw new ScriptInputContractException($"Input '{name}' multiple requires choices or choices_source.");
                if (mode != null && (format is not ("folder" or "file") || mode is not ("input" or "output"))) throw new ScriptInputContractException($"Input '{name}' mode must be input or output and requires a file or folder format.");
                if (extensions != null && format != "file") throw new ScriptInputContractException($"Input '{name}' extensions require the file format.");
                // File and folder inputs without an explicit mode become "input", so ValidatePath
                // requires them to exist unless "output" is stated.
                if (format is "folder" or "file") mode ??= "input";
                // The declaration is built before the default is normalized, because
                // NormalizeValue needs its Type and Required flag.
                var declaration = new ScriptInputDeclaration(
                    name, rawType, hasDefault, defaultValue, minimum, maximum, required, format, choices, mode, extensions, choicesSource,
                    string.IsNullOrWhiteSpace(description) ? null : description, multiple);
                // A null default on a required input falls through NormalizeValue's type match and
                // throws; only optional inputs may default to null.
                if (hasDefault)
                {
                    defaultValue = NormalizeValue(defaultValue, declaration);
                    ValidateBounds(defaultValue, minimum, maximum, name);
                    // Path state is not checked at parse time; Validate checks it when
                    // validatePathState is set.
                    ValidateStringFormat(defaultValue, declaration, checkPath: false);
                    declaration = declaration with { DefaultValue = defaultValue };
                }
                // The cap is checked after the field's own validation and before adding it, so the
                // 33rd field throws.
                if (result.Count >= MaximumDeclarations) throw new ScriptInputContractException($"Input declarations are limited to {MaximumDeclarations}.");
                result.Add(declaration);
            }
            return new ScriptInputContract(result.AsReadOnly());
        }
        catch (JsonException exception) { throw new ScriptInputContractException("The input declaration is not valid JSON: " + exception.Message); }
    }

    /// <summary>
    /// Maps a choices_source key to its asset analysis kind. Null means the key is unsupported, and
    /// Parse uses that null as its validity test.
    /// </summary>
    internal static CyneTra.Core.Info.AssetNameType? GetProjectChoiceAnalysisKind(string source) => source switch
    {
        "active_asset_lof" => CyneTra.Core.Info.AssetNameType.Lof,
        "active_asset_cof" => CyneTra.Core.Info.AssetNameType.Cof,
        "active_asset_risk" => CyneTra.Core.Info.AssetNameType.Risk,
        "active_asset_rehab" => CyneTra.Core.Info.AssetNameType.Rehab,
        _ => null,
    };

    /// <summary>
    /// Builds a new contract and leaves this one unchanged. Declarations without a choices_source
    /// pass through as they are, and the resolver is called once for each one that has a source.
    /// </summary>
    internal ScriptInputContract ResolveChoices(Func<string, IReadOnlyList<ScriptInputChoice>> resolver) => new(Declarations.Select(declaration =>
    {
        if (declaration.ChoicesSource == null) return declaration;
        var choices = resolver(declaration.ChoicesSource);
        // An empty list is accepted only for an optional multiple input. Blank values or labels,
        // or values repeated under ordinal comparison, always fail.
        if ((choices.Count == 0 && (declaration.Required || !declaration.Multiple)) ||
            choices.Any(choice => string.IsNullOrWhiteSpace(choice.Value) || string.IsNullOrWhiteSpace(choice.Label)) ||
            choices.Select(choice => choice.Value).Distinct(StringComparer.Ordinal).Count() != choices.Count) throw new ScriptInputContractException($"Input '{declaration.Name}' has no valid current project choices.");
        // The resolver's list is copied into a new array, so Choices is set and Validate's
        // precondition is met.
        return declaration with { Choices = choices.ToArray() };
    }).ToArray());

    /// <summary>
    /// Returns a read-only map holding an entry for every declared name, in declaration order of
    /// insertion, with values coerced to long, double, bool, string or null.
    /// </summary>
    internal IReadOnlyDictionary<string, object?> Validate(
        IReadOnlyDictionary<string, object?>? supplied,
        ScriptInputResolutionContext? resolutionContext = null,
        bool validatePathState = true)
    {
        // Contracts with a choices_source must go through ResolveChoices first, or choice
        // membership could not be checked.
        if (Declarations.Any(declaration => declaration.ChoicesSource != null && declaration.Choices == null))
            throw new ScriptInputContractException("Project choices must be resolved before validation.");
        // A null map is treated as empty, so only defaults and optional nulls can satisfy it.
        supplied ??= new Dictionary<string, object?>();
        var names = new HashSet<string>(Declarations.Select(d => d.Name), StringComparer.Ordinal);
        // Keys match case-sensitively, so "Flow" is unknown when "flow" is declared.
        foreach (var name in supplied.Keys) if (!names.Contains(name)) throw new ScriptInputContractException($"Unknown input '{name}'.");
        var output = new Dictionary<string, object?>(StringComparer.Ordinal);
        // Captured once before the loop and reused for every string resolved below.
        var snapshot = resolutionContext?.CaptureNow();
        foreach (var declaration in Declarations)
        {
            // A supplied null passes for optional inputs but throws a type mismatch for required
            // ones. Defaults were normalized in Parse and are inserted as is.
            if (supplied.TryGetValue(declaration.Name, out var rawValue))
            {
                var value = NormalizeValue(rawValue, declaration);
                ValidateBounds(value, declaration.Minimum, declaration.Maximum, declaration.Name);
                output.Add(declaration.Name, value);
            }
            else if (declaration.HasDefault) output.Add(declaration.Name, declaration.DefaultValue);
            else if (!declaration.Required) output.Add(declaration.Name, null);
            else throw new ScriptInputContractException($"Required input '{declaration.Name}' is missing.");
        }
        try
        {
            // The size cap is checked both before and after string resolution, since resolution
            // may change string lengths; 64 KiB is 65,536 bytes of serialized JSON.
            if (Encoding.UTF8.GetByteCount(JsonSerializer.Serialize(output)) > MaximumInputMapBytes) throw new ScriptInputContractException("Collected input values exceed 64 KiB.");
            foreach (var declaration in Declarations)
            {
                var value = output[declaration.Name];
                // Choice-backed and date strings are compared exactly, so only free strings and
                // file or folder paths go through the resolver.
                if (value is string text && declaration.Choices == null && declaration.Format != "date")
                    value = resolutionContext == null
                        ? ScriptInputStringResolver.Normalize(text, declaration.Name)
                        : ScriptInputStringResolver.Resolve(text, declaration.Name, resolutionContext, snapshot!.Value);
                // Format checks run on the resolved value, so path checks see the final path.
                ValidateStringFormat(value, declaration, validatePathState);
                output[declaration.Name] = value;
            }
            if (Encoding.UTF8.GetByteCount(JsonSerializer.Serialize(output)) > MaximumInputMapBytes) throw new ScriptInputContractException("Collected input values exceed 64 KiB.");
        }
        catch (NotSupportedException exception) { throw new ScriptInputContractException("Input values could not be serialized: " + exception.Message); }
        return new ReadOnlyDictionary<string, object?>(output);
    }

    /// <summary>
    /// Despite the nullable signature, this either throws or returns a string of at most 4 KiB.
    /// </summary>
    private static string? ReadMetadataString(JsonElement value, string name, string property)
    {
        if (value.ValueKind != JsonValueKind.String) throw new ScriptInputContractException($"Input '{name}' {property} must be a string.");
        return BoundedString(DecodeString(value), name);
    }

    /// <summary>
    /// Accepts bare strings or {value, label} objects, and the label defaults to the value: ["a",
    /// {"value": "b", "label": "Bee"}] gives (a, a) and (b, Bee).
    /// </summary>
    private static IReadOnlyList<ScriptInputChoice> ReadChoices(JsonElement value, string name)
    {
        if (value.ValueKind != JsonValueKind.Array || value.GetArrayLength() == 0) throw new ScriptInputContractException($"Input '{name}' choices must be a nonempty array.");
        var result = new List<ScriptInputChoice>();
        var keys = new HashSet<string>(StringComparer.Ordinal);
        foreach (var choice in value.EnumerateArray())
        {
            string key;
            string? label = null;
            if (choice.ValueKind == JsonValueKind.String) key = ReadMetadataString(choice, name, "choice value")!;
            else if (choice.ValueKind == JsonValueKind.Object)
            {
                EnsureUniqueProperties(choice, name);
                string? rawKey = null;
                foreach (var property in choice.EnumerateObject())
                    switch (DecodePropertyName(property))
                    {
                        case "value": rawKey = ReadMetadataString(property.Value, name, "choice value"); break;
                        case "label": label = ReadMetadataString(property.Value, name, "choice label"); break;
                        default: throw new ScriptInputContractException($"Input '{name}' has an unknown choice property.");
                    }
                key = rawKey ?? throw new ScriptInputContractException($"Input '{name}' choice is missing its value.");
            }
            else throw new ScriptInputContractException($"Input '{name}' choices must be strings or value/label objects.");
            label ??= key;
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(label)) throw new ScriptInputContractException($"Input '{name}' choice values and labels must be nonempty.");
            // Duplicates are compared ordinally, so "A" and "a" are distinct choices.
            if (!keys.Add(key)) throw new ScriptInputContractException($"Input '{name}' repeats a choice value.");
            result.Add(new ScriptInputChoice(key, label));
        }
        return result.AsReadOnly();
    }

    /// <summary>
    /// Extensions are compared case-insensitively for duplicates, so ".CSV" and ".csv" clash, but
    /// their original spelling is kept.
    /// </summary>
    private static IReadOnlyList<string> ReadExtensions(JsonElement value, string name)
    {
        if (value.ValueKind != JsonValueKind.Array || value.GetArrayLength() == 0) throw new ScriptInputContractException($"Input '{name}' extensions must be a nonempty array.");
        var result = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var element in value.EnumerateArray())
        {
            var extension = ReadMetadataString(element, name, "extension")!;
            if (!FileExtension.IsMatch(extension)) throw new ScriptInputContractException($"Input '{name}' extensions must start with a dot and contain no wildcards or path separators.");
            if (!seen.Add(extension)) throw new ScriptInputContractException($"Input '{name}' repeats an extension.");
            result.Add(extension);
        }
        return result.AsReadOnly();
    }

    /// <summary>
    /// Non-strings are ignored. Checks run in this order: multi-value CSV membership or
    /// single-choice membership, then date, then path.
    /// </summary>
    private static void ValidateStringFormat(object? value, ScriptInputDeclaration declaration, bool checkPath)
    {
        if (value is not string text) return;
        var name = declaration.Name;
        if (declaration.Multiple)
        {
            // Choices is null here only for a choices_source default checked during Parse; then
            // the values are only checked to be nonblank and distinct.
            var values = ReadChoiceCsv(text, name);
            if (values.Any(string.IsNullOrWhiteSpace) || values.Distinct(StringComparer.Ordinal).Count() != values.Length ||
                (declaration.Choices != null && values.Except(declaration.Choices.Select(choice => choice.Value), StringComparer.Ordinal).Any()))
                throw new ScriptInputContractException($"Input '{name}' must contain distinct declared choice values.");
        }
        else if (declaration.Choices != null && !declaration.Choices.Any(choice => string.Equals(choice.Value, text, StringComparison.Ordinal)))
            throw new ScriptInputContractException($"Input '{name}' must match a declared choice value.");
        if (declaration.Format == "date")
        {
            // The length check and the round-trip comparison together require exactly the
            // zero-padded YYYY-MM-DD form; impossible calendar days fail TryParseExact.
            if (text.Length != 10 || !DateTime.TryParseExact(
                    text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None,
                    out var date) || date < MinimumDate || date > MaximumDate || date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) != text)
                throw new ScriptInputContractException($"Input '{name}' must be an ISO date (YYYY-MM-DD) between 1753-01-01 and 9998-12-31.");
            // Dates never reach the path check.
            return;
        }
        // Parse passes checkPath false, so file and folder defaults are checked only at Validate
        // time.
        if (!checkPath || declaration.Format is not ("folder" or "file")) return;
        ValidatePath(text, declaration);
    }

    /// <summary>
    /// Requires exactly one CSV record: empty text, a second line, or malformed quoting all end in
    /// the same exception. Blank lines are not skipped, and a quoted "a,\"b,c\"" yields two values,
    /// a and b,c.
    /// </summary>
    internal static string[] ReadChoiceCsv(string text, string name)
    {
        using var reader = new StringReader(text);
        using var parser = new CsvParser(reader, new CsvConfiguration(CultureInfo.InvariantCulture) { IgnoreBlankLines = false });
        try
        {
            var record = parser.Read() ? parser.Record : null;
            if (record != null && !parser.Read()) return record;
        }
        catch (BadDataException)
        {
        }

        throw new ScriptInputContractException($"Choose at least one value for '{name}' and supply one valid CSV record.");
    }

    /// <summary>
    /// Writes the values as one CSV record with no trailing line break, quoted by CsvHelper so
    /// ReadChoiceCsv can read the same values back.
    /// </summary>
    internal static string WriteChoiceCsv(IEnumerable<string> values)
    {
        using var writer = new StringWriter(CultureInfo.InvariantCulture);
        using var csv = new CsvWriter(writer, CultureInfo.InvariantCulture, leaveOpen: false);
        foreach (var value in values) csv.WriteField(value);
        // Flushing pushes the buffered fields into the StringWriter before ToString reads it.
        csv.Flush();
        return writer.ToString();
    }

    /// <summary>
    /// Input-mode paths must exist. Output-mode paths need an existing parent and a legal leaf
    /// name. A file must also avoid a trailing separator and match an allowed extension.
    /// </summary>
    private static void ValidatePath(string path, ScriptInputDeclaration declaration)
    {
        var name = declaration.Name;
        try
        {
            // Relative and drive-relative paths are rejected before any file system call.
            if (!Path.IsPathFullyQualified(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                throw new ScriptInputContractException($"Input '{name}' requires a fully qualified path.");
            var fullPath = Path.GetFullPath(path);
            var isFile = declaration.Format == "file";
            // The extension match is a case-insensitive suffix test on the whole path, so
            // "data.tar.gz" satisfies ".gz" as well as ".tar.gz".
            if (isFile && (Path.EndsInDirectorySeparator(path) ||
                    (declaration.Extensions != null && !declaration.Extensions.Any(extension => path.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))))
                throw new ScriptInputContractException($"Input '{name}' requires a file with an allowed extension.");
            if (declaration.Mode != "output")
            {
                if (isFile ? !File.Exists(fullPath) : !Directory.Exists(fullPath))
                    throw new ScriptInputContractException($"Input '{name}' requires an existing {(isFile ? "file" : "folder")}.");
                return;
            }
            else if (isFile)
            {
                // An output file must not already exist as either a file or a folder.
                if (File.Exists(fullPath) || Directory.Exists(fullPath)) throw new ScriptInputContractException($"Input '{name}' output path must not already exist.");
            }
            else
            {
                if (File.Exists(fullPath)) throw new ScriptInputContractException($"Input '{name}' output folder path must not refer to an existing file.");
                // An existing output folder is accepted as is, without the parent and name checks.
                if (Directory.Exists(fullPath)) return;
            }
            // Trimming the trailing separator first makes C:\out\new\ yield parent C:\out and leaf
            // new. A drive root has no parent and is rejected.
            var parent = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(fullPath));
            if (string.IsNullOrEmpty(parent) || !Directory.Exists(parent)) throw new ScriptInputContractException($"Input '{name}' output parent folder must already exist.");
            var leaf = Path.GetFileName(Path.TrimEndingDirectorySeparator(fullPath));
            // The Windows-only check rejects names such as "nul.txt" or "name." that other
            // platforms would allow.
            if (leaf.Length == 0 || leaf.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || OperatingSystem.IsWindows() && IsInvalidWindowsOutputName(leaf))
                throw new ScriptInputContractException($"Input '{name}' has an invalid output {(isFile ? "filename" : "folder name")}.");
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or IOException or UnauthorizedAccessException)
        {
            // Argument, I/O, access and unsupported-format failures from the Path and File calls
            // all map to one contract error.
            throw new ScriptInputContractException($"Input '{name}' has an invalid or unavailable path.");
        }
    }

    /// <summary>
    /// True for names ending in a dot or space, or whose part before the first dot, without
    /// trailing spaces, is a reserved device name. "nul.txt" and "COM1.log" are reserved; "COM0"
    /// and "console" are not.
    /// </summary>
    private static bool IsInvalidWindowsOutputName(string leaf)
    {
        if (leaf.EndsWith(".", StringComparison.Ordinal) || leaf.EndsWith(" ", StringComparison.Ordinal)) return true;
        var device = leaf.Split('.')[0].TrimEnd(' ');
        return device.Equals("CON", StringComparison.OrdinalIgnoreCase) || device.Equals("PRN", StringComparison.OrdinalIgnoreCase) ||
            device.Equals("AUX", StringComparison.OrdinalIgnoreCase) || device.Equals("NUL", StringComparison.OrdinalIgnoreCase) ||
            device.Equals("CONIN$", StringComparison.OrdinalIgnoreCase) || device.Equals("CONOUT$", StringComparison.OrdinalIgnoreCase) ||
            device.Length == 4 && (device.StartsWith("COM", StringComparison.OrdinalIgnoreCase) || device.StartsWith("LPT", StringComparison.OrdinalIgnoreCase)) &&
            device[3] is >= '1' and <= '9' or '¹' or '²' or '³';
    }

    private static void EnsureUniqueProperties(JsonElement element, string owner)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var property in element.EnumerateObject()) { var name = DecodePropertyName(property); if (!seen.Add(name)) throw new ScriptInputContractException($"Input declaration '{owner}' repeats property '{name}'."); }
    }

    /// <summary>
    /// Property.Name throws InvalidOperationException on an escape that is not valid Unicode, such
    /// as a lone surrogate. ObjectDisposedException derives from it and is let through.
    /// </summary>
    private static string DecodePropertyName(JsonProperty property)
    {
        try { return property.Name; }
        catch (InvalidOperationException exception) when (exception is not ObjectDisposedException) { throw new ScriptInputContractException("Input declaration property names must contain valid Unicode scalar values."); }
    }

    /// <summary>
    /// Callers check for String kind first, so the result is never null.
    /// </summary>
    private static string DecodeString(JsonElement value)
    {
        try { return value.GetString()!; }
        catch (InvalidOperationException exception) when (exception is not ObjectDisposedException) { throw new ScriptInputContractException("Input declaration strings must contain valid Unicode scalar values."); }
    }

    /// <summary>
    /// With no expected type, the JSON kind decides the result: 5 gives a long, 5.5 gives a double,
    /// and arrays, objects and non-finite numbers throw. With a type, the kind must match it.
    /// </summary>
    private static object? ReadValue(JsonElement value, string? expectedType, string name)
    {
        if (expectedType == null) return value.ValueKind switch
        {
            JsonValueKind.String => BoundedString(DecodeString(value), name),
            JsonValueKind.Number when value.TryGetInt64(out var integer) => integer,
            JsonValueKind.Number when value.TryGetDouble(out var real) && double.IsFinite(real) => real,
            JsonValueKind.True => true, JsonValueKind.False => false, JsonValueKind.Null => null,
            _ => throw new ScriptInputContractException($"Input '{name}' has an invalid default."),
        };
        return expectedType switch
        {
            "string" when value.ValueKind == JsonValueKind.String => BoundedString(DecodeString(value), name),
            "integer" when value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out var integer) => integer,
            "number" when value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out var real) && double.IsFinite(real) => real,
            "boolean" when value.ValueKind is JsonValueKind.True or JsonValueKind.False => value.GetBoolean(),
            _ => throw new ScriptInputContractException($"Default for input '{name}' does not match its declared type."),
        };
    }

    /// <summary>
    /// Coerces to the declared type: "integer" takes only integral CLR types, while "number" also
    /// takes them and widens to double. A default of 5 for a number becomes 5.0, and 5.5 for an
    /// integer throws.
    /// </summary>
    private static object? NormalizeValue(object? value, ScriptInputDeclaration declaration)
    {
        var name = declaration.Name;
        // A null on a required input falls through to the type mismatch below.
        if (value == null && !declaration.Required) return null;
        return declaration.Type switch
        {
            "string" when value is string text => BoundedString(text, name),
            "integer" when TryInteger(value, out var integer) => integer,
            "number" when TryNumber(value, out var real) => real,
            "boolean" when value is bool boolean => boolean,
            _ => throw new ScriptInputContractException($"Value for input '{name}' does not match its declared type."),
        };
    }

    /// <summary>
    /// Counts strict UTF-8 bytes against 4096: 2,000 two-byte characters (4,000 bytes) pass, and a
    /// lone surrogate throws as invalid Unicode.
    /// </summary>
    internal static string BoundedString(string value, string name)
    {
        try { if (StrictUtf8.GetByteCount(value) > MaximumStringBytes) throw new ScriptInputContractException($"Input '{name}' exceeds 4 KiB."); }
        catch (EncoderFallbackException) { throw new ScriptInputContractException($"Input '{name}' must contain valid Unicode scalar values."); }
        return value;
    }

    /// <summary>
    /// Widens every integral CLR type to long; floating types and decimal are never accepted.
    /// </summary>
    private static bool TryInteger(object? value, out long integer)
    {
        switch (value)
        {
            case byte integer0: integer = integer0; return true;
            case sbyte integer0: integer = integer0; return true;
            case short integer0: integer = integer0; return true;
            case ushort integer0: integer = integer0; return true;
            case int integer0: integer = integer0; return true;
            case uint integer0: integer = integer0; return true;
            case long integer0: integer = integer0; return true;
            // A ulong above long.MaxValue breaks out and returns false with 0.
            case ulong integer0: if (integer0 <= long.MaxValue) { integer = (long)integer0; return true; } break;
        }
        integer = 0;
        return false;
    }

    /// <summary>
    /// Converts to double, which may round large long, ulong or decimal values. NaN and infinities
    /// return false.
    /// </summary>
    private static bool TryNumber(object? value, out double number)
    {
        switch (value)
        {
            case byte number0: number = number0; break;
            case sbyte number0: number = number0; break;
            case short number0: number = number0; break;
            case ushort number0: number = number0; break;
            case int number0: number = number0; break;
            case uint number0: number = number0; break;
            case long number0: number = number0; break;
            case ulong number0: number = number0; break;
            case float number0: number = number0; break;
            case double number0: number = number0; break;
            case decimal number0: number = (double)number0; break;
            default: number = 0; return false;
        }
        return double.IsFinite(number);
    }

    /// <summary>
    /// Long values are compared exactly as BigInteger against the minimum's CeilingInteger and the
    /// maximum's FloorInteger. Other values go through double and ApproximateValue.
    /// </summary>
    private static void ValidateBounds(object? value, ScriptNumericBound? minimum, ScriptNumericBound? maximum, string name)
    {
        // Nulls and unbounded inputs skip every check.
        if (value == null || (minimum == null && maximum == null)) return;
        if (value is long integer)
        {
            var exact = new BigInteger(integer);
            if ((minimum != null && exact < minimum.CeilingInteger) || (maximum != null && exact > maximum.FloorInteger))
                throw new ScriptInputContractException($"Value for input '{name}' is outside its inclusive bounds.");
        }
        else
        {
            // A bounded input whose value does not convert to a finite double is rejected here.
            if (!TryNumber(value, out var real)) throw new ScriptInputContractException($"Input '{name}' has numeric bounds but a non-numeric value.");
            if ((minimum != null && real < minimum.ApproximateValue) || (maximum != null && real > maximum.ApproximateValue))
                throw new ScriptInputContractException($"Value for input '{name}' is outside its inclusive bounds.");
        }
    }
}
