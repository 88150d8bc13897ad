/*
 * Describes the two supported inspection kinds and turns their model objects into uniform records.
 * It also records each asset update as a JSON audit batch that can be listed, exported to CSV or
 * reverted. InspectionAssetSource selects the readable scalar properties of an inspection type,
 * decides which values count as blank and converts values toward an asset field. Planned
 * InspectionAssetChange items go into Prepare, which writes a Pending batch file; Complete later
 * rewrites that file as Succeeded or Failed. Only the newest Succeeded batch can be handed to a
 * restore callback and then deleted. A static lock serializes every read, write and delete in the
 * history folder within the process.
 */
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyneTra.AssetModule.ServiceInspection
{
    /// <summary>
    /// Exactly two instances exist, one per inspection kind. The constructor is private, so ForKind
    /// can only ever return one of them.
    /// </summary>
    public sealed class InspectionAssetSource
    {
        /// <summary>
        /// The listed measurement names are the CCTV fields whose zero value IsBlank treats as "not
        /// measured".
        /// </summary>
        public static readonly InspectionAssetSource Cctv = new InspectionAssetSource(
            "CCTV", typeof(CyneTra.Core.Survey.Inspection), new[]
            {
                "Height", "Width", "Total_Length", "Length_Surveyed",
                "Pipe_Joint_Length", "Year_Laid", "Year_Renewed"
            });

        /// <summary>
        /// Same role as the CCTV list, for manhole (MACP) inspection measurements.
        /// </summary>
        public static readonly InspectionAssetSource Manhole = new InspectionAssetSource(
            "MACP", typeof(CyneTra.Core.Survey.ManholeInspection), new[]
            {
                "Year_Constructed", "Year_Renewed", "Rim_to_Invert", "Grade_to_Invert",
                "Cover_Size", "Center_Cover_Size", "Cover_Size_Width",
                "Cover_Bearing_Surface_Dia", "Cover_Bearing_Surface_Width",
                "Adjustment_Ring_Height", "Frame_Bearing_Surface_Width",
                "Frame_Bearing_Surface_Depth", "Frame_Clear_Open_Diam",
                "Frame_Clear_Open_Width", "Frame_Depth", "Chimney_Clear_Opening",
                "Chimney_Depth", "Cone_Depth", "Wall_Diam", "Wall_BySize", "Wall_Depth"
            });

        /// <summary>
        /// Maps a kind code stored in settings or history back to its source. Any other code
        /// throws, including null, which matches neither string pattern.
        /// </summary>
        public static InspectionAssetSource ForKind(string kind) =>
            kind switch { "CCTV" => Cctv, "MACP" => Manhole,
                _ => throw new ArgumentException("Unsupported inspection type: " + kind) };

        private readonly Type inspectionType;
        /// <summary>
        /// Names compared ordinally, so an entry only applies when the case matches exactly.
        /// </summary>
        private readonly HashSet<string> zeroIsBlank;

        public string Kind { get; }
        /// <summary>
        /// Keyed by exact property name. Nullable value types and decimal are not primitive, so
        /// properties of those types are not included.
        /// </summary>
        public IReadOnlyDictionary<string, PropertyInfo> Fields { get; }

        private InspectionAssetSource(string kind, Type type, IEnumerable<string> absentMeasurements)
        {
            Kind = kind;
            inspectionType = type;
            zeroIsBlank = absentMeasurements.ToHashSet(StringComparer.Ordinal);
            // Indexers are excluded because they cannot be read with a plain property get.
            Fields = type.GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 &&
                    (p.PropertyType.IsPrimitive || p.PropertyType == typeof(string) ||
                     p.PropertyType == typeof(DateTime) || p.PropertyType.IsEnum))
                .ToDictionary(p => p.Name, StringComparer.Ordinal);
        }

        public InspectionAssetRecord Adapt(object inspection)
        {
            // The type is checked before the switch, so a manhole inspection passed to the CCTV
            // source throws even though the switch below could map it.
            if (!inspectionType.IsInstanceOfType(inspection))
                throw new ArgumentException("Inspection does not match the selected inspection type.");
            // A null asset id becomes an empty string. Manhole records get Guid.Empty as their
            // sort key because only CCTV inspections supply a UID here.
            return inspection switch
            {
                CyneTra.Core.Survey.Inspection i => new InspectionAssetRecord(
                    this, inspection, i.InspectionID, i.PipeID ?? "", i.Date, i.Active, i.UID),
                CyneTra.Core.Survey.ManholeInspection i => new InspectionAssetRecord(
                    this, inspection, i.InspectionID, i.AssetId ?? "", i.Inspection_Date, i.Active, Guid.Empty),
                _ => throw new ArgumentException("Unsupported inspection model.")
            };
        }

        /// <summary>
        /// Null, whitespace-only strings and the default DateTime are blank for every field. Zero
        /// is blank only for the listed measurement names: Year_Renewed holding 0 is blank on
        /// either kind, while a zero in an unlisted field is kept as a real value.
        /// </summary>
        public bool IsBlank(string name, object value)
        {
            if (value == null || (value is string s && string.IsNullOrWhiteSpace(s)) ||
                value is DateTime d && d == default)
                return true;
            return zeroIsBlank.Contains(name) &&
                Convert.ToDouble(value, CultureInfo.InvariantCulture) == 0;
        }

        /// <summary>
        /// A year number mapped to a date field becomes the first day of that year, so 1987 becomes
        /// January 1 of 1987. Every other pairing goes through the shared replacement conversion.
        /// </summary>
        public object ConvertValue(string name, object value, InspectionAssetField target)
        {
            if (target.ValueType == typeof(DateTime) &&
                name is "Year_Laid" or "Year_Constructed" or "Year_Renewed")
                return new DateTime(Convert.ToInt32(value, CultureInfo.InvariantCulture), 1, 1);
            return InspectionAssetUpdatePlan.ConvertReplacement(value, target);
        }

        /// <summary>
        /// Yields lazily, so nothing is computed until the caller enumerates. A suggestion is
        /// produced only when the asset layer has the registration's target field and that field
        /// has not been used yet. For MACP, a second pass maps each asset field to itself whenever
        /// its name exactly matches an inspection property.
        /// </summary>
        public IEnumerable<InspectionAssetMapping> DefaultMappings(
            IReadOnlyCollection<InspectionAssetField> fields, LayerMappingInfo registration)
        {
            // Pairs an inspection property with the layer registration's size, material,
            // install-year and, for CCTV only, length field.
            var suggestions = Kind == "CCTV"
                ? new[] { ("Height", registration.SizeField), ("Material", registration.MaterialField),
                    ("Year_Laid", registration.InstallYearField), ("Length_Surveyed", registration.LengthField) }
                : new[] { ("Wall_Diam", registration.SizeField),
                    ("Wall_Material", registration.MaterialField),
                    ("Year_Constructed", registration.InstallYearField) };
            // Case-insensitive, so two targets differing only in case yield one mapping, and the
            // same-name pass skips fields the suggestions already claimed.
            var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var (source, target) in suggestions)
                if (fields.Any(f => f.Name == target) && used.Add(target))
                    yield return new InspectionAssetMapping { InspectionField = source, ConduitField = target };

            // Manhole inspections and wall-structure assets share engineering names.
            if (Kind == "MACP")
                foreach (var field in fields)
                    if (Fields.ContainsKey(field.Name) && used.Add(field.Name))
                        yield return new InspectionAssetMapping
                        {
                            InspectionField = field.Name,
                            ConduitField = field.Name
                        };
        }
    }

    /// <summary>
    /// Kind-neutral view of one inspection. The original model object stays in Data, so mapped
    /// properties can still be read from it.
    /// </summary>
    public sealed class InspectionAssetRecord
    {
        public InspectionAssetSource Source { get; }
        public object Data { get; }
        public long InspectionID { get; }
        public string AssetId { get; }
        public DateTime Date { get; }
        public bool Active { get; }
        /// <summary>
        /// The inspection's UID for CCTV, and Guid.Empty for manhole inspections.
        /// </summary>
        public Guid SortKey { get; }

        internal InspectionAssetRecord(InspectionAssetSource source, object data,
            long id, string assetId, DateTime date, bool active, Guid sortKey)
        {
            Source = source;
            Data = data;
            InspectionID = id;
            AssetId = assetId;
            Date = date;
            Active = active;
            SortKey = sortKey;
        }
    }

    /// <summary>
    /// One applied field change as stored in a history file. Values are JSON tokens, and null or
    /// DBNull is stored as JSON null.
    /// </summary>
    public sealed class InspectionAssetHistoryValue
    {
        public string Asset { get; set; } = "";
        public long ObjectId { get; set; }
        public long Inspection { get; set; }
        public string InspectionField { get; set; } = "";
        public string AssetField { get; set; } = "";
        public double ConversionFactor { get; set; }
        /// <summary>
        /// Null when Prepare had no field type for the asset field; HasConversionDetails then falls
        /// back to inspecting the stored values.
        /// </summary>
        public bool? ConversionApplicable { get; set; }
        public string AssetValueType { get; set; } = "";
        public JToken PreviousValue { get; set; } = JValue.CreateNull();
        public JToken SourceValue { get; set; } = JValue.CreateNull();
        public JToken InspectionValue { get; set; } = JValue.CreateNull();
        public bool HasResolution { get; set; }
        public JToken ResolvedValue { get; set; } = JValue.CreateNull();
        /// <summary>
        /// The resolved value when a resolution was set, otherwise the proposed value.
        /// </summary>
        public JToken WrittenValue { get; set; } = JValue.CreateNull();
    }

    /// <summary>
    /// Root object of one history file. Read rejects any file whose Version is not 1.
    /// </summary>
    public sealed class InspectionAssetHistoryBatch
    {
        public int Version { get; set; } = 1;
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTimeOffset StartedUtc { get; set; } = DateTimeOffset.UtcNow;
        public DateTimeOffset? CompletedUtc { get; set; }
        public string User { get; set; } = Environment.UserName;
        public string InspectionDataset { get; set; } = "";
        public string InspectionKind { get; set; } = "CCTV";
        public string Origin { get; set; } = "Dialog";
        public InspectionAssetUpdateSettings UpdateOptions { get; set; }
        public string AssetLayer { get; set; } = "";
        public string AssetLayerUri { get; set; } = "";
        public string AssetIdField { get; set; } = "";
        /// <summary>
        /// Prepare writes Pending; Complete changes it to Succeeded or Failed. Only Succeeded
        /// batches can be reverted or show written values in the CSV export.
        /// </summary>
        public string Outcome { get; set; } = "Pending";
        public string Message { get; set; } = "";
        public List<InspectionAssetHistoryValue> Changes { get; set; } = new List<InspectionAssetHistoryValue>();
    }

    /// <summary>Persists asset update audit entries as JSON files in an AssetUpdateHistory folder.</summary>
    public sealed class InspectionAssetUpdateHistory
    {
        /// <summary>
        /// Static, so every history instance in the process shares one lock, whatever folder it
        /// points at.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// Lets only one revert run at a time. It is held across the awaited restore, which a lock
        /// statement cannot span.
        /// </summary>
        private static readonly SemaphoreSlim RevertGate = new SemaphoreSlim(1, 1);
        private readonly string directory;

        public InspectionAssetUpdateHistory(string assetDataDirectory)
        {
            if (string.IsNullOrWhiteSpace(assetDataDirectory))
                throw new ArgumentException("Project asset-data folder is unavailable.");
            // Resolved to a full path once, so later relative-path changes do not move the folder.
            directory = Path.Combine(Path.GetFullPath(assetDataDirectory), "AssetUpdateHistory");
        }

        /// <summary>
        /// Stores null and DBNull alike as JSON null.
        /// </summary>
        private static JToken Token(object value) =>
            value == null || value == DBNull.Value
                ? JValue.CreateNull()
                : JToken.FromObject(value);

        /// <summary>
        /// Keeps only changes whose status is Ready and writes them as a new Pending batch file.
        /// The settings are copied by serializing and deserializing, so later edits to the passed
        /// object do not alter the batch. ConversionApplicable stays null when no type is known for
        /// the asset field.
        /// </summary>
        public InspectionAssetHistoryBatch Prepare(IEnumerable<InspectionAssetChange> plan,
            string dataset, string layer, InspectionAssetUpdateSettings options = null,
            IReadOnlyDictionary<string, Type> assetFieldTypes = null,
            string assetLayerUri = "", string assetIdField = "", string origin = "Dialog")
        {
            var batch = new InspectionAssetHistoryBatch
            {
                InspectionDataset = dataset,
                AssetLayer = layer,
                InspectionKind = options?.InspectionKind ?? "CCTV",
                Origin = origin,
                AssetLayerUri = assetLayerUri,
                AssetIdField = assetIdField,
                UpdateOptions = options == null ? null :
                    JsonConvert.DeserializeObject<InspectionAssetUpdateSettings>(
                        JsonConvert.SerializeObject(options)),
                Changes = plan.Where(c => c.CanApply).Select(c => new InspectionAssetHistoryValue
                {
                    Asset = c.Conduit, ObjectId = c.ObjectId, Inspection = c.Inspection,
                    InspectionField = c.InspectionField, AssetField = c.Field,
                    PreviousValue = Token(c.CurrentValue),
                    AssetValueType = assetFieldTypes != null &&
                        assetFieldTypes.TryGetValue(c.Field, out var fieldType)
                            ? fieldType.FullName ?? "" : "",
                    ConversionApplicable = assetFieldTypes != null &&
                        assetFieldTypes.TryGetValue(c.Field, out var conversionType)
                            ? InspectionAssetUpdatePlan.SupportsConversionFactor(
                                c.InspectionField, conversionType,
                                InspectionAssetSource.ForKind(options?.InspectionKind ?? "CCTV"))
                            : (bool?)null,
                    ConversionFactor = c.ConversionFactor,
                    SourceValue = Token(c.SourceValue),
                    InspectionValue = Token(c.InspectionValue),
                    HasResolution = c.HasResolvedValue,
                    ResolvedValue = Token(c.ResolvedValue), WrittenValue = Token(c.EffectiveValue)
                }).ToList()
            };
            // Nothing is written when no change is ready, so no empty history file can exist.
            if (batch.Changes.Count == 0)
                throw new ArgumentException("There are no ready field values to record.");

            lock (Gate)
            {
                Directory.CreateDirectory(directory);
                // CreateNew fails if a file with this id already exists, instead of overwriting
                // it.
                Write(PathFor(batch.Id), batch, FileMode.CreateNew);
            }
            return batch;
        }

        /// <summary>
        /// Reloads the stored batch rather than using the caller's copy, and changes only the
        /// outcome, completion time and message.
        /// </summary>
        public void Complete(InspectionAssetHistoryBatch batch, bool success, string message = "")
        {
            lock (Gate)
            {
                var stored = Read(PathFor(batch.Id));
                // A second call for the same batch throws, so a recorded outcome is never
                // overwritten.
                if (stored.Outcome != "Pending")
                    throw new InvalidOperationException("This history entry is already complete.");
                stored.Outcome = success ? "Succeeded" : "Failed";
                stored.CompletedUtc = DateTimeOffset.UtcNow;
                stored.Message = message;
                // Writes to a uniquely named temporary file and then moves it over the original. A
                // failure during the write leaves the previous file intact, and the finally block
                // removes the temporary file if the move never happened.
                var temporary = PathFor(batch.Id) + "." + Guid.NewGuid().ToString("N") + ".tmp";
                try
                {
                    Write(temporary, stored, FileMode.CreateNew);
                    File.Move(temporary, PathFor(batch.Id), true);
                }
                finally
                {
                    if (File.Exists(temporary)) File.Delete(temporary);
                }
            }
        }

        private string PathFor(Guid id) => Path.Combine(directory, id.ToString("N") + ".json");

        /// <summary>
        /// Flush(true) asks the operating system to push the bytes to disk before the stream
        /// closes.
        /// </summary>
        private static void Write(string path, InspectionAssetHistoryBatch batch, FileMode mode)
        {
            using var stream = new FileStream(path, mode, FileAccess.Write, FileShare.Read);
            var content = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(batch, Formatting.Indented));
            stream.Write(content, 0, content.Length);
            stream.Flush(true);
        }

        /// <summary>
        /// Rejects a file that deserializes to null, carries another version or has no change list.
        /// </summary>
        private static InspectionAssetHistoryBatch Read(string path)
        {
            var batch = JsonConvert.DeserializeObject<InspectionAssetHistoryBatch>(File.ReadAllText(path));
            if (batch == null || batch.Version != 1 || batch.Changes == null)
                throw new InvalidDataException("Invalid update-history file: " + Path.GetFileName(path));
            return batch;
        }

        /// <summary>
        /// An unreadable file is reported as a "name: message" warning instead of failing the whole
        /// listing. A missing folder returns an empty list.
        /// </summary>
        public List<InspectionAssetHistoryBatch> ReadAll(out List<string> warnings)
        {
            warnings = new List<string>();
            var batches = new List<InspectionAssetHistoryBatch>();
            lock (Gate)
            {
                if (!Directory.Exists(directory)) return batches;
                foreach (var path in Directory.EnumerateFiles(directory, "*.json"))
                {
                    try { batches.Add(Read(path)); }
                    catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException
                        or InvalidDataException)
                    { warnings.Add(Path.GetFileName(path) + ": " + ex.Message); }
                }
            }
            // Newest start time first, which is how RevertLatestAsync picks the latest batch.
            return batches.OrderByDescending(b => b.StartedUtc).ToList();
        }

        /// <summary>
        /// Renders a stored value for lists and CSV: null becomes (blank), strings appear as they
        /// are, and other non-float values become compact JSON. Decimals use G29, so a stored 2.50
        /// shows as 2.5; doubles use G. Both use the invariant culture.
        /// </summary>
        public static string Display(JToken value) =>
            value == null || value.Type == JTokenType.Null ? "(blank)" :
            value.Type == JTokenType.String ? value.Value<string>() ?? "" :
            value.Type == JTokenType.Float && value is JValue { Value: IFormattable number } floatValue
                ? number.ToString(
                    floatValue.Value is decimal ? "G29" : "G", CultureInfo.InvariantCulture) :
            value.ToString(Formatting.None);

        /// <summary>
        /// Synchronous wrapper: runs the async path with a restore that completes immediately and
        /// blocks until it ends.
        /// </summary>
        public void RevertLatest(Guid id, Action<InspectionAssetHistoryBatch> restore) =>
            RevertLatestAsync(id, batch =>
            {
                restore(batch);
                return Task.CompletedTask;
            }).GetAwaiter().GetResult();

        /// <summary>
        /// Under the folder lock, checks that every history file was readable, that the given id is
        /// still the newest batch and that it succeeded. The caller's restore then runs outside the
        /// lock. The file is deleted only if the restore returned without throwing, so a failed
        /// restore keeps the record for another attempt.
        /// </summary>
        public async Task RevertLatestAsync(Guid id, Func<InspectionAssetHistoryBatch, Task> restoreAndSave)
        {
            await RevertGate.WaitAsync();
            try
            {
                InspectionAssetHistoryBatch latest;
                lock (Gate)
                {
                    // ReadAll takes Gate again. Monitor locks are reentrant on the same thread, so
                    // this does not deadlock.
                    var batches = ReadAll(out var warnings);
                    // Any unreadable file might be the newest one, so the latest batch cannot be
                    // trusted.
                    if (warnings.Count > 0)
                        throw new InvalidOperationException(
                            "History files could not be read. The latest update cannot be determined.");
                    latest = batches.FirstOrDefault() ??
                        throw new InvalidOperationException("There is no update history to revert.");
                    if (latest.Id != id)
                        throw new InvalidOperationException(
                            "Only the latest update history can be reverted. Reopen Asset Update History.");
                    // Pending or Failed batches are refused, because their written values may
                    // never have reached the assets.
                    if (latest.Outcome != "Succeeded" || latest.Changes.Count == 0)
                        throw new InvalidOperationException(
                            "Only a successfully applied update can be reverted.");
                }

                // Runs outside Gate, because the lock cannot be held across an await.
                await restoreAndSave(latest);

                // Remove the audit only after the asset save has succeeded.
                lock (Gate)
                {
                    try { File.Delete(PathFor(id)); }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                    {
                        // The message tells the caller the asset values have already changed even
                        // though the record remains.
                        throw new IOException(
                            "Asset values were restored, but the update history could not be deleted. The history record was retained.",
                            ex);
                    }
                }
            }
            finally { RevertGate.Release(); }
        }

        /// <summary>
        /// Turns a stored token back into a value for an asset field. JSON null becomes DBNull,
        /// string and date fields are read directly, and other types go through the shared
        /// replacement conversion with nulls allowed.
        /// </summary>
        public static object RestoreValue(JToken value, Type fieldType)
        {
            if (value == null || value.Type == JTokenType.Null) return DBNull.Value;
            if (fieldType == typeof(string) || fieldType == typeof(DateTime))
                return value.ToObject(fieldType) ?? DBNull.Value;
            return InspectionAssetUpdatePlan.ConvertReplacement(((JValue)value).Value,
                new InspectionAssetField { ValueType = fieldType, Nullable = true });
        }

        /// <summary>
        /// Uses the recorded flag when one exists. Otherwise an entry qualifies only if the field
        /// supports a factor and its previous, inspection and written values are all null or
        /// numbers; a single string value rules it out.
        /// </summary>
        public static bool HasConversionDetails(InspectionAssetHistoryValue change, string inspectionKind = "CCTV")
        {
            if (change.ConversionApplicable.HasValue) return change.ConversionApplicable.Value;

            // Compatibility with histories written before asset field types were
            // recorded. Conversion details should be shown only for the original
            // numeric source/target combinations, never for text or date fields.
            return InspectionAssetUpdatePlan.SupportsConversionFactor(
                change.InspectionField, null, InspectionAssetSource.ForKind(inspectionKind)) &&
                new[] { change.PreviousValue, change.InspectionValue, change.WrittenValue }
                    .All(value => value == null || value.Type == JTokenType.Null ||
                        value.Type == JTokenType.Integer || value.Type == JTokenType.Float);
        }

        /// <summary>
        /// Overwrites any existing file, which starts with a UTF-8 byte order mark. Each change
        /// gets its own row, with the batch columns repeated on every row. Written values appear
        /// only for Succeeded batches, and resolved values only when a resolution exists.
        /// </summary>
        public static void ExportCsv(string path, IEnumerable<InspectionAssetHistoryBatch> batches)
        {
            using var stream = new StreamWriter(path, false, new UTF8Encoding(true));
            stream.WriteLine("Batch,Started UTC,Completed UTC,User,Inspection Dataset,Asset Layer,Outcome," +
                "Existing Asset Values,Blank Inspection Values,Message,Asset,Object ID,Inspection,Inspection Field," +
                "Asset Field,Conversion Factor,Previous Value,Original Inspection Value,Converted Inspection Value," +
                "Has Resolution,Resolved Value,Written Value");
            foreach (var batch in batches)
                foreach (var change in batch.Changes)
                {
                    var cells = new[]
                    {
                        batch.Id.ToString(), batch.StartedUtc.ToString("O"), batch.CompletedUtc?.ToString("O") ?? "",
                        batch.User, batch.InspectionDataset, batch.AssetLayer, batch.Outcome,
                        batch.UpdateOptions == null ? "Not recorded" :
                            batch.UpdateOptions.UpdateEmptyOnly ? "Update empty values only" : "Overwrite existing values",
                        batch.UpdateOptions == null ? "Not recorded" :
                            batch.UpdateOptions.IgnoreBlanks ? "Ignore" : "Overwrite with empty values",
                        batch.Message,
                        change.Asset, change.ObjectId.ToString(CultureInfo.InvariantCulture),
                        change.Inspection.ToString(CultureInfo.InvariantCulture),
                        change.InspectionField, change.AssetField,
                        change.ConversionFactor.ToString(CultureInfo.InvariantCulture),
                        Display(change.PreviousValue), Display(change.SourceValue), Display(change.InspectionValue),
                        change.HasResolution.ToString(),
                        change.HasResolution ? Display(change.ResolvedValue) : "",
                        batch.Outcome == "Succeeded" ? Display(change.WrittenValue) : ""
                    };
                    // Every cell is quoted and inner quotes are doubled, so commas and quotes in
                    // values cannot break the columns.
                    stream.WriteLine(string.Join(",",
                        cells.Select(cell => "\"" + cell.Replace("\"", "\"\"") + "\"")));
                }
        }
    }

    public sealed class InspectionAssetMapping
    {
        public string InspectionField { get; set; } = "";
        public string ConduitField { get; set; } = "";
        /// <summary>
        /// 1 means the inspection value is carried over without scaling.
        /// </summary>
        public double Factor { get; set; } = 1;
    }

    /// <summary>
    /// Copied into each history batch. IgnoreBlanks defaults to true and UpdateEmptyOnly to false.
    /// </summary>
    public sealed class InspectionAssetUpdateSettings
    {
        public int Version { get; set; } = 1;
        public string InspectionKind { get; set; } = "CCTV";
        public bool UpdateEmptyOnly { get; set; }
        public bool IgnoreBlanks { get; set; } = true;
        public List<InspectionAssetMapping> Mappings { get; set; } = new List<InspectionAssetMapping>();
    }

    /// <summary>
    /// Describes one asset layer column as a conversion target.
    /// </summary>
    public sealed class InspectionAssetField
    {
        public string Name { get; set; } = "";
        public Type ValueType { get; set; } = typeof(string);
        public int Length { get; set; }
        public bool Nullable { get; set; }
    }

    public sealed class InspectionAssetSnapshot
    {
        public long ObjectId { get; set; }
        public string AssetId { get; set; } = "";
        /// <summary>
        /// Keys compare case-insensitively, so field lookups ignore name case.
        /// </summary>
        public Dictionary<string, object> Values { get; set; } =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// One planned write of an inspection value to one asset field. Status governs the lifecycle:
    /// only Ready can be applied, and a status starting with "Invalid:" can be resolved when a
    /// target field is set.
    /// </summary>
    public sealed class InspectionAssetChange
    {
        public string Conduit { get; set; } = "";
        public long ObjectId { get; set; }
        public long Inspection { get; set; }
        public string Field { get; set; } = "";
        public string InspectionField { get; set; } = "";
        public double ConversionFactor { get; set; } = 1;
        public bool UpdateEmptyOnly { get; set; }
        public object CurrentValue { get; set; }
        public object ProposedValue { get; set; }
        public object SourceValue { get; set; }
        /// <summary>
        /// Falls back to the raw source value when no converted value was proposed.
        /// </summary>
        public object InspectionValue => ProposedValue ?? SourceValue;
        public object ResolvedValue { get; private set; }
        public bool HasResolvedValue { get; private set; }
        public object EffectiveValue => HasResolvedValue ? ResolvedValue : ProposedValue;
        /// <summary>
        /// Sets the value and status together. HasResolvedValue never resets, so EffectiveValue
        /// keeps the resolution even when it is null.
        /// </summary>
        public void SetResolution(object value, string status)
        {
            ResolvedValue = value;
            HasResolvedValue = true;
            Status = status;
        }
        /// <summary>
        /// Collapses any status to one of five labels. For example, "Invalid: too long" gives
        /// Invalid, and unrecognized text, including an empty status, gives Ignored.
        /// </summary>
        public string StatusLabel => Status.StartsWith("Invalid:")
            ? "Invalid"
            : Status.StartsWith("Ignored:")
                ? "Ignored"
                : Status is "Ready" or "Unchanged" or "Updated" ? Status : "Ignored";
        /// <summary>
        /// For prefixed statuses, returns the trimmed text after the first colon, so "Ignored: same
        /// value" gives "same value". Known plain statuses give empty text, and any other status is
        /// returned whole.
        /// </summary>
        public string Description => Status.StartsWith("Invalid:") || Status.StartsWith("Ignored:")
            ? Status[(Status.IndexOf(':') + 1)..].Trim()
            : Status is "Ready" or "Unchanged" or "Updated" ? "" : Status;
        /// <summary>
        /// Prepare records only changes for which this is true.
        /// </summary>
        public bool CanApply => Status == "Ready";
        public bool CanResolve => Status.StartsWith("Invalid:") && !string.IsNullOrEmpty(Field);
        public string Status { get; set; } = "";
    }
}
