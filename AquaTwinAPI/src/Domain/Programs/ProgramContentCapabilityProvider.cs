/*
 * Publishes the catalogue entries for three saved-program capabilities: list, read and update.
 * Each entry carries a description, a JSON Schema for its arguments, an availability state and
 * serialized example arguments. The schemas are built from anonymous objects and dictionaries that
 * System.Text.Json serializes into a JsonElement. The read and update schemas use oneOf branches,
 * each with a constant discriminator field and additionalProperties set to false. The only
 * instance state is the availability resolver. It is invoked on every GetCapabilities call, while
 * GetCapabilityDefinitions always reports the entries as available.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;

namespace AquaTwinAPI.Domain.Programs
{
    /// <summary>
    /// Serves both interfaces from the same Create builder. The two interface methods differ only
    /// in the availability stamped on the entries, so any change to ids, schemas or examples shows
    /// up in both.
    /// </summary>
    public sealed class ProgramContentCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
    {
        /// <summary>
        /// Copied into the SchemaVersion of every CapabilityInfo that Capability builds, so all
        /// three entries always share one version string.
        /// </summary>
        public const string SchemaVersion = "2026-10-18";
        /// <summary>
        /// Used only inside Example arguments. It satisfies the Id schema's anchored pattern of
        /// exactly 32 lowercase hexadecimal characters, so the examples validate against their own
        /// schemas.
        /// </summary>
        private const string ExampleId = "0123456789abcdef0123456789abcdef";
        /// <summary>
        /// Holds the delegate that decides current availability. Both constructors guarantee it is
        /// non-null, so GetCapabilities can call it without a check.
        /// </summary>
        private readonly Func<CapabilityAvailability> availability;

        /// <summary>
        /// With no resolver supplied, every call to GetCapabilities reports all three capabilities
        /// as unavailable, with this fixed reason.
        /// </summary>
        public ProgramContentCapabilityProvider() : this(() => CapabilityAvailability.Unavailable("Saved programs require the current ArcGIS project and a composed shared program owner.")) { }
        /// <summary>
        /// A null resolver is refused at construction with ArgumentNullException rather than
        /// failing later inside GetCapabilities.
        /// </summary>
        public ProgramContentCapabilityProvider(Func<CapabilityAvailability> availabilityResolver)
        { availability = availabilityResolver ?? throw new ArgumentNullException(nameof(availabilityResolver)); }

        /// <summary>
        /// Calls the resolver once per request and applies that single result to all three entries,
        /// so list, read and update are always reported with the same availability.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilities() => Create(availability());
        /// <summary>
        /// Ignores the resolver and marks everything available. The definitions therefore describe
        /// shape and examples whatever the current project state is.
        /// </summary>
        public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions() => Create(CapabilityAvailability.Available());

        /// <summary>
        /// Builds a new array on every call, in the fixed order list, read, update. The
        /// descriptions are returned as plain text, and no code in this class checks the limits
        /// they state.
        /// </summary>
        private static IReadOnlyList<CapabilityInfo> Create(CapabilityAvailability available) => new[]
        {
            Capability("automation.program.list", "List saved programs", CapabilityLane.Read,
                "List current-project saved program metadata without loading sources. query is an exact, untrimmed, case-insensitive (OrdinalIgnoreCase) name substring; omission or an empty string matches all names, while null is invalid. Live filesystem order is not sorted or snapshotted. Missing main files remain visible. limit defaults to 100 (1–256); each complete serialized page is at most 256 KiB and examines at most 4,096 entries, so a scan-limited page can be empty with hasMore=true. Repeat the original query and effective limit with the returned cursor. Cursors are caller/project/generation-bound, expire after five idle minutes, and are limited to four per caller and sixteen per host generation; exhaustion/expiry/teardown closes them. To abandon a listing, stop using its cursor; idle expiry closes it. Omit cursor explicitly to restart. Neither raw source text nor a caller-selected project root is accepted.",
                ListSchema(), available,
                Example("List first page", new { limit = 100 }), Example("Search program names", new { query = "pressure", limit = 25 })),
            Capability("automation.program.read", "Read saved program content", CapabilityLane.Read,
                "Read one saved program in the current ArcGIS project. Required view selects a strict branch: summary returns metadata, main availability and declared inputs, reporting invalid declarations without hiding the program; directory returns bounded direct children at explicit relativePath (empty means root); text returns one complete coherent strict UTF-8 file, at most 512 KiB raw bytes, with byte count and encoding facts. No source chunks, binary/base64 body or editor autosave. Directory paging uses the list limits and live-cursor lifecycle; programId, relativePath and effective limit must match the cursor exactly. Paths use / separators and cannot address owner metadata, generated caches, staging, traversal, links, device names or alternate streams. Text has no extension allowlist. Fields from other views, unknown properties, duplicates and nulls are rejected. Serialized requests remain limited to 1 MiB and results to 4 MiB, including escaping and envelopes.",
                ReadSchema(), available,
                Example("Inspect declared inputs", new { view = "summary", programId = ExampleId }), Example("List root entries", new { view = "directory", programId = ExampleId, relativePath = "", limit = 100 }),
                Example("Read saved settings", new { view = "text", programId = ExampleId, relativePath = "data/settings.json" })),
            Capability("automation.program.update", "Change saved programs", CapabilityLane.Action,
                "Required operation selects exactly one branch: createProgram (name), writeText (programId, relativePath, mode, text), renameProgram (programId, name), createFolder (programId, relativePath), renamePath (programId, relativePath, newRelativePath), duplicateProgram (programId), or importFolder (explicit importMode, sourceFolder, and name for createNew or programId for mergeExisting). Folder import stages binary files and empty folders through the shared owner, selecting a numbered new name or overwriting matching files while preserving unmatched files and protected metadata. Source contents are not frozen by preview; import has no editor text-size quota and never runs code. Creation issues an independent host ID and an empty root script.py; it does not run it. writeText requires mode=create (target absent), replace (ordinary file exists), or upsert (approve either creation or replacement at the exact path). Every mode requires an existing program and parent, never replaces a folder, and refuses protected or unsafe paths. Strict UTF-8 text has a 512 KiB raw storage ceiling, with no data extension allowlist or binary upload. The existing 1 MiB serialized request and 256 KiB exact canonical execution-preview limits also apply, including text escaping, target and current host context: the effective maximum writable text is smaller and content-dependent. If preview reports its measured size above 262144 bytes, reduce the text and prepare again; content is never truncated. Execution requires the normal exact-argument, one-use preview/approval flow; changing text, mode, operation or path requires fresh authorization. Content saves are last-successful-save-wins and do not save/reload dirty editors or create source revisions. renameProgram preserves identity. createFolder creates one absent folder under an existing parent. renamePath moves an existing ordinary file or folder within the same program to an absent path under an existing parent; overwrite, directory merge, self-descendants, case-only renames, root script.py and unsafe paths are refused. Removed or renamed file bindings are invalidated while unsaved editor buffers are retained; there is no autosave or reload. duplicateProgram copies saved bytes and empty directories under an independent host ID and an owner-generated Copy name, excluding metadata/cache/staging. The duplicate name is selected at commit; source contents are not frozen by preview. Unknown, duplicate, null and cross-branch fields are rejected.",
                UpdateSchema(), available,
                Example("Create a program", new { operation = "createProgram", name = "Pressure check" }), Example("Create a new settings file", new { operation = "writeText", programId = ExampleId, relativePath = "data/settings.json", mode = "create", text = "{\"threshold\":20}\n" }),
                Example("Replace the saved main", new { operation = "writeText", programId = ExampleId, relativePath = "script.py", mode = "replace", text = "print('ready')\n" }), Example("Explicitly create or replace text", new { operation = "writeText", programId = ExampleId, relativePath = "README", mode = "upsert", text = "Saved program notes\n" }),
                Example("Rename a program", new { operation = "renameProgram", programId = ExampleId, name = "Renamed pressure check" }), Example("Create a folder", new { operation = "createFolder", programId = ExampleId, relativePath = "data" }), Example("Move a helper within the program", new { operation = "renamePath", programId = ExampleId, relativePath = "helper.py", newRelativePath = "data/helper.py" }),
                Example("Duplicate saved program contents", new { operation = "duplicateProgram", programId = ExampleId }),
                Example("Import a new program folder", new { operation = "importFolder", importMode = "createNew", sourceFolder = "C:/Exports/PressureCheck", name = "Pressure check" }),
                Example("Overlay an existing program from a folder", new { operation = "importFolder", importMode = "mergeExisting", sourceFolder = "C:/Exports/PressureCheck", programId = ExampleId }))
        };

        /// <summary>
        /// Risk and approval both follow the lane: Action gives MutatingAction with approval
        /// required, and anything else gives VerifiedRead without approval. Every capability here gets
        /// the same licences, host mode, domain and object type.
        /// </summary>
        private static CapabilityInfo Capability(string id, string title, CapabilityLane lane, string description, JsonElement schema,
            CapabilityAvailability available, params CapabilityExample[] examples)
            => new CapabilityInfo
            {
                SchemaVersion = SchemaVersion, CapabilityId = id, DisplayName = title, Description = description, Lane = lane,
                Domain = { "automation" }, ObjectType = "program", HostMode = { "arcgis" },
                Licenses = { "Asset", "Asset Pro", "Water", "Water Pro", "Sewer", "Sewer 2D" },
                Risk = lane == CapabilityLane.Action ? CapabilityRisk.MutatingAction : CapabilityRisk.VerifiedRead,
                RequiresApproval = lane == CapabilityLane.Action, Availability = available, ArgumentSchema = schema, Examples = examples.ToList()
            };
        /// <summary>
        /// Serializes with default JsonSerializer options, so property names keep their C#
        /// spelling. For example, new { query = "pressure", limit = 25 } becomes
        /// {"query":"pressure","limit":25}. Quotes and newlines inside example text are
        /// JSON-escaped.
        /// </summary>
        private static CapabilityExample Example(string label, object arguments) => new CapabilityExample { Label = label, ArgumentsJson = JsonSerializer.Serialize(arguments) };
        /// <summary>
        /// When nonempty is true, the result requires at least one character and adds a pattern.
        /// Passing false yields a bare string type, so an empty string validates. The JSON Schema
        /// pattern is unanchored, so it passes when any single character falls outside the listed
        /// whitespace set. For example, "   " fails while " a " passes.
        /// </summary>
        private static object String(string description, bool nonempty = true) => nonempty
            ? new { type = "string", minLength = 1, pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]", description }
            : new { type = "string", description };
        /// <summary>
        /// This is a property, so each access builds a new schema object. Unlike the String
        /// pattern, this pattern is anchored with ^ and $. It therefore accepts exactly 32
        /// lowercase hex characters and rejects uppercase letters, dashes and other lengths.
        /// </summary>
        private static object Id => new { type = "string", pattern = "^[0-9a-f]{32}$", description = "Existing host-issued programId, as 32 lowercase hexadecimal characters. Names, dashed UUIDs and caller-supplied identities are not accepted." };
        /// <summary>
        /// The @ prefix only escapes the C# keyword, so the serialized property name is "default".
        /// The maximum and default values come from ProgramContentArguments constants, so changing
        /// those constants changes the published schema.
        /// </summary>
        private static object Limit => new { type = "integer", minimum = 1, maximum = ProgramContentArguments.MaximumLimit, @default = ProgramContentArguments.DefaultLimit, description = "Use a whole JSON integer literal from 1 to 256; null, strings, decimal points and exponent forms are rejected. Effective page size must remain identical on continuation." };
        /// <summary>
        /// Uses the same non-whitespace pattern and minLength as a nonempty String. It also caps
        /// length at ProgramContentArguments.MaximumCursorLength, so a cursor made only of spaces,
        /// or an over-long one, fails schema validation.
        /// </summary>
        private static object Cursor => new { type = "string", minLength = 1, maxLength = ProgramContentArguments.MaximumCursorLength, pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]", description = "Exact opaque nextCursor returned by this caller and generation; omit explicitly to restart. Never put caller or host identity in arguments." };
        /// <summary>
        /// Serializes to {"type":"string","const":value}. Inside a oneOf, this fixed value lets a
        /// discriminator such as view or operation match at most one branch.
        /// </summary>
        private static object Literal(string value) => new Dictionary<string, object> { ["type"] = "string", ["const"] = value };
        /// <summary>
        /// Every branch built here sets additionalProperties to false, so a property not listed in
        /// fields fails that branch. Fields left out of required are optional. ToDictionary throws
        /// ArgumentException if two fields share a name, so a duplicate entry breaks schema
        /// construction when called.
        /// </summary>
        private static object Branch(string[] required, params (string, object)[] fields) => new { type = "object", additionalProperties = false, required, properties = fields.ToDictionary(field => field.Item1, field => field.Item2) };
        /// <summary>
        /// Nothing is required, so an empty object {} is valid and lists the first page with the
        /// default limit. query is built with nonempty set to false, so an explicit empty string is
        /// allowed.
        /// </summary>
        private static JsonElement ListSchema() => JsonSerializer.SerializeToElement(Branch(Array.Empty<string>(),
            ("query", String("Optional untrimmed OrdinalIgnoreCase name substring; empty matches all. Null is invalid. Omission and explicit empty are distinct continuation settings. Bounded by the existing 1 MiB request envelope.", false)), ("limit", Limit), ("cursor", Cursor)));
        /// <summary>
        /// The branches are told apart by the view constant. Each branch rejects extra properties,
        /// so a field from another view matches no branch. For example,
        /// {"view":"text","programId":…,"relativePath":"a.txt","limit":5} fails text because of
        /// limit and fails the other branches because of view. In the directory branch relativePath
        /// may be empty, meaning the root; in the text branch it must be nonempty.
        /// </summary>
        private static JsonElement ReadSchema() => JsonSerializer.SerializeToElement(new
        {
            type = "object", oneOf = new object[]
            {
                Branch(new[] { "view", "programId" }, ("view", Literal("summary")), ("programId", Id)),
                Branch(new[] { "view", "programId", "relativePath" }, ("view", Literal("directory")), ("programId", Id), ("relativePath", String("Program-relative directory with / separators; empty string is program root. Exact path must match continuation.", false)), ("limit", Limit), ("cursor", Cursor)),
                Branch(new[] { "view", "programId", "relativePath" }, ("view", Literal("text")), ("programId", Id), ("relativePath", String("Nonempty program-relative ordinary text file; / separators and owner path protections apply.", true)))
            }
        });
        /// <summary>
        /// Has eight branches, each selected by its operation constant. The two importFolder
        /// branches share that constant and differ by the importMode constant, plus name for
        /// createNew or programId for mergeExisting. Because the constants differ, any request
        /// matches at most one branch, which keeps oneOf's single-match rule satisfiable. The
        /// writeText text field allows an empty string, and mode must be one of the three enum
        /// values.
        /// </summary>
        private static JsonElement UpdateSchema() => JsonSerializer.SerializeToElement(new
        {
            type = "object", oneOf = new object[]
            {
                Branch(new[] { "operation", "name" }, ("operation", Literal("createProgram")), ("name", String("Trimmed to a nonempty single-line name of at most 128 UTF-16 characters; control characters and Unicode line/paragraph separators are rejected. Existing names collide case-insensitively."))),
                Branch(new[] { "operation", "programId", "relativePath", "mode", "text" }, ("operation", Literal("writeText")), ("programId", Id), ("relativePath", String("Exact nonempty program-relative file path with / separators. Existing parent required; no directories, protected metadata/cache/staging or unsafe paths.")), ("mode", new { type = "string", @enum = new[] { "create", "replace", "upsert" }, description = "Required, exact and case-sensitive. No default. upsert explicitly permits either create or replace." }), ("text", String("Complete strict UTF-8 text; empty permitted. Maximum 524288 raw UTF-8 bytes. The existing serialized 1 MiB request and 262144-byte canonical preview limits also apply; escaping and host context reduce the effective writable size. Retry with smaller content after a measured preview-size error; no implicit truncation.", false))),
                Branch(new[] { "operation", "programId", "name" }, ("operation", Literal("renameProgram")), ("programId", Id), ("name", String("New trimmed, nonempty single-line name of at most 128 UTF-16 characters. Identity is retained; case-insensitive name collisions are refused."))),
                Branch(new[] { "operation", "programId", "relativePath" }, ("operation", Literal("createFolder")), ("programId", Id), ("relativePath", String("Absent program-relative folder under an existing parent. No implicit parent creation."))),
                Branch(new[] { "operation", "programId", "relativePath", "newRelativePath" }, ("operation", Literal("renamePath")), ("programId", Id), ("relativePath", String("Existing ordinary file or folder. Root script.py and protected paths cannot be renamed.")), ("newRelativePath", String("Absent destination within the same program, under an existing parent. No overwrite, merge, self-descendant or case-only rename."))),
                Branch(new[] { "operation", "programId" }, ("operation", Literal("duplicateProgram")), ("programId", Id)),
                Branch(new[] { "operation", "importMode", "sourceFolder", "name" }, ("operation", Literal("importFolder")), ("importMode", Literal("createNew")), ("sourceFolder", ImportSource), ("name", String("Required suggested base name, trimmed, single-line, at most 128 UTF-16 characters and valid Unicode. At commit select the next available case-insensitive Name (1), Name (2) suffix, truncating the base safely when needed. New owner-issued identity; never replace an existing program."))),
                Branch(new[] { "operation", "importMode", "sourceFolder", "programId" }, ("operation", Literal("importFolder")), ("importMode", Literal("mergeExisting")), ("sourceFolder", ImportSource), ("programId", Id))
            }
        });
        /// <summary>
        /// Shared by both importFolder branches and rebuilt on each access. It uses the default
        /// nonempty form, so an empty or whitespace-only sourceFolder fails the schema before any
        /// other check.
        /// </summary>
        private static object ImportSource => String("Explicit absolute existing directory on the ArcGIS Pro host; no ZIP, upload or download. Shared owner rejects linked/unsafe entries, protected metadata/cache/staging, overlap and file/folder collisions. Stage the complete prospective tree before publishing. mergeExisting overwrites matching files and preserves unmatched files, identity and protected metadata; native editor buffers remain retained and stale bindings cannot overwrite imported contents. Preview reports complete current counts and bounded overwrite samples with completeness; it does not freeze source bytes. Replaced source/target identities or any change to the complete imported relative-path/type and overwrite scope require a fresh preview, including changes outside bounded samples. Approval binds a digest of that complete scope. Ordinary source bytes may change before staging within the same scope; captured source/target and prospective staged bytes are verified before publication. A folder at root script.py is invalid. JSON request/preview/result limits are transport bounds, not folder-content quotas. Exact mode/path/target/name and project require one-use approval; import never executes code.");
    }
}
