// Stand-in for the ArcGIS Pro SDK geodatabase API (ArcGIS.Core.Data and ArcGIS.Core.Data.DDL):
// file, mobile and memory geodatabases whose tables and feature classes are kept in memory
// (System.Data tables evaluate the where-clauses), with rows, buffers, cursors, query and spatial
// filters, selections, definitions, fields and the schema builder that creates and deletes them;
// a folder's shapefiles are read into such tables.
using System.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Data.Exceptions;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Core.Data
{
    public enum FieldType { SmallInteger, Integer, Single, Double, String, Date, OID, Geometry, Blob, Raster, GUID, GlobalID, XML, BigInteger, DateOnly, TimeOnly, TimestampOffset }
    public enum SelectionType { ObjectID, GlobalID }
    public enum SelectionOption { Normal, OnlyOne, Empty }
    public enum DatasetType { Any, Table, FeatureClass, FeatureDataset, RasterDataset }
    public enum SpatialRelationship { Undefined, Intersects, EnvelopeIntersects, IndexIntersects, Touches, Overlaps, Crosses, Within, Contains, Relation }
    public enum SortOrder { Ascending, Descending }

    public sealed class FileGeodatabaseConnectionPath
    {
        public FileGeodatabaseConnectionPath(Uri path) => Path = path;
        public Uri Path { get; }
    }

    public sealed class MobileGeodatabaseConnectionPath
    {
        public MobileGeodatabaseConnectionPath(Uri path) => Path = path;
        public Uri Path { get; }
    }

    public sealed class MemoryConnectionProperties
    {
        public MemoryConnectionProperties(string name = "memory") => Name = name;
        public string Name { get; }
    }


    /// <summary>One stored table: its schema and its rows.</summary>
    internal sealed class StoredDataset
    {
        public StoredDataset(string name, IReadOnlyList<FieldDescription> fields, ShapeDescription? shape, string? alias)
        {
            Name = name; AliasName = alias ?? name; Shape = shape;
            var all = new List<Field>();
            if (!fields.Any(field => field.FieldType == FieldType.OID)) all.Add(new Field("OBJECTID", "OBJECTID", FieldType.OID, 4, false, null));
            all.AddRange(fields.Select(field => new Field(field.Name, field.AliasName ?? field.Name, field.FieldType, field.Length, field.IsNullable && field.FieldType != FieldType.OID, field.DefaultValue)));
            if (shape is not null && !all.Any(field => field.FieldType == FieldType.Geometry)) all.Add(new Field("SHAPE", "SHAPE", FieldType.Geometry, 0, true, null));
            Fields = all;
            foreach (var field in Fields) Rows.Columns.Add(field.Name, ColumnType(field.FieldType));
            Rows.PrimaryKey = new[] { Rows.Columns[ObjectIdField] };
        }
        public string Name { get; }
        public string AliasName { get; }
        public ShapeDescription? Shape { get; }
        public List<Field> Fields { get; }
        public DataTable Rows { get; } = new();
        public long NextId = 1;
        public string? FeatureDataset;
        public string ObjectIdField => Fields.First(item => item.FieldType == FieldType.OID).Name;
        public string? ShapeField => Fields.FirstOrDefault(item => item.FieldType == FieldType.Geometry)?.Name;

        private static Type ColumnType(FieldType type) => type switch
        {
            FieldType.SmallInteger => typeof(short), FieldType.Integer => typeof(int), FieldType.BigInteger or FieldType.OID => typeof(long),
            FieldType.Single => typeof(float), FieldType.Double => typeof(double), FieldType.Date or FieldType.DateOnly => typeof(DateTime),
            FieldType.String or FieldType.GUID or FieldType.GlobalID or FieldType.XML => typeof(string), _ => typeof(object)
        };
    }

    /// <summary>
    /// All datasets of one geodatabase, shared by every connection to the same path. A file
    /// geodatabase keeps them in a JSON file inside its folder, a mobile one in its file, so that a
    /// project outlives one run; a memory geodatabase is not saved.
    /// </summary>
    internal sealed class StoredGeodatabase
    {
        private static readonly Dictionary<string, StoredGeodatabase> Opened = new(StringComparer.OrdinalIgnoreCase);
        private static bool _flushAtExit;
        public Dictionary<string, StoredDataset> Datasets { get; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, SpatialReference?> FeatureDatasets { get; } = new(StringComparer.OrdinalIgnoreCase);
        public string Path { get; private set; } = "";
        private string? SaveFile { get; set; }
        private bool _dirty;

        private static string? SaveFileOf(string path) => path.StartsWith("memory://", StringComparison.Ordinal) ? null : Directory.Exists(path) || System.IO.Path.GetExtension(path).Equals(".gdb", StringComparison.OrdinalIgnoreCase) ? System.IO.Path.Combine(path, "stand-in-geodatabase.json") : path;

        public static StoredGeodatabase Open(string path, bool create, bool requireFolder)
        {
            lock (Opened)
            {
                if (!Opened.TryGetValue(path, out var store))
                {
                    if (requireFolder && !create && !Directory.Exists(path)) throw new GeodatabaseNotFoundOrOpenedException("The geodatabase was not found or could not be opened: " + path);
                    if (requireFolder && create) Directory.CreateDirectory(path);
                    Opened[path] = store = new StoredGeodatabase { Path = path, SaveFile = SaveFileOf(path) };
                    if (store.SaveFile is { } file && File.Exists(file) && new FileInfo(file).Length > 0) GeodatabaseFile.Load(store, file);
                }
                return store;
            }
        }

        public static bool Exists(string path, string dataset)
        {
            lock (Opened)
                return (Opened.TryGetValue(path, out var store) || (SaveFileOf(path) is { } file && File.Exists(file) && (store = Open(path, false, false)) is not null)) && store!.Datasets.ContainsKey(dataset);
        }

        /// <summary>Marks the geodatabase as changed; it is written when a connection closes and when the program ends.</summary>
        public void Changed()
        {
            _dirty = true;
            lock (Opened)
                if (!_flushAtExit) { _flushAtExit = true; AppDomain.CurrentDomain.ProcessExit += (_, _) => { lock (Opened) foreach (var store in Opened.Values.ToList()) store.Flush(); }; }
        }

        public void Flush()
        {
            if (!_dirty || SaveFile is null) return;
            lock (Datasets) GeodatabaseFile.Save(this, SaveFile);
            _dirty = false;
        }

        public static void Delete(string path)
        {
            lock (Opened) Opened.Remove(path);
            if (Directory.Exists(path)) Directory.Delete(path, true);
        }
    }

    public abstract class Datastore : IDisposable
    {
        public abstract Uri GetPath();
        public virtual string GetConnectionString() => GetPath().LocalPath;
        public DatabaseSyntax GetSQLSyntax() => new();
        public virtual void Dispose() { }
    }

    public sealed class Geodatabase : Datastore
    {
        internal readonly StoredGeodatabase Store;
        private readonly Uri _path;

        public Geodatabase(FileGeodatabaseConnectionPath path) : this(path.Path, StoredGeodatabase.Open(LocalPath(path.Path), false, true)) { }
        public Geodatabase(MobileGeodatabaseConnectionPath path) : this(path.Path, StoredGeodatabase.Open(LocalPath(path.Path), false, false)) { }
        public Geodatabase(MemoryConnectionProperties properties) : this(new Uri("memory://" + properties.Name), StoredGeodatabase.Open("memory://" + properties.Name, true, false)) { }
        internal Geodatabase(Uri path, StoredGeodatabase store) { _path = path; Store = store; }

        /// <summary>
        /// Disposing only writes pending changes to the save file. The shared in-memory store stays
        /// open for every later connection to the same path, whereas disposing in the SDK releases
        /// the connection.
        /// </summary>
        public override void Dispose() => Store.Flush();

        internal static string LocalPath(Uri path) => System.IO.Path.GetFullPath(path.IsAbsoluteUri ? path.LocalPath : path.OriginalString).TrimEnd('/', '\\');

        public override Uri GetPath() => _path;

        public T OpenDataset<T>(string name) where T : Dataset
        {
            if (typeof(T) == typeof(FeatureDataset) && Store.FeatureDatasets.ContainsKey(name)) return (T)(Dataset)new FeatureDataset(this, name);
            if (!Store.Datasets.TryGetValue(name, out var stored)) throw new GeodatabaseTableException($"The table {name} was not found.");
            Dataset dataset = stored.Shape is null ? new Table(this, stored) : new FeatureClass(this, stored);
            return dataset as T ?? throw new InvalidOperationException($"{name} is not a {typeof(T).Name}.");
        }

        public T GetDefinition<T>(string name) where T : Definition =>
            (typeof(T) == typeof(FeatureDatasetDefinition) ? (Definition)OpenDataset<FeatureDataset>(name).GetDefinition() : OpenDataset<Table>(name).GetDefinition()) as T ?? throw new InvalidOperationException($"{name} has no {typeof(T).Name}.");

        public IReadOnlyList<T> GetDefinitions<T>() where T : Definition =>
            Store.Datasets.Keys.Select(name => (Definition)OpenDataset<Table>(name).GetDefinition())
                .Concat(Store.FeatureDatasets.Keys.Select(name => new FeatureDataset(this, name).GetDefinition())).OfType<T>().ToList();
        /// <summary>
        /// The path the geodatabase was named by, as the host gives it back: the program joins its
        /// paths with the host's backslashes, which a Uri here turns into '/'.
        /// </summary>
        public override string GetConnectionString() => "DATABASE=" + (_path.IsAbsoluteUri && System.IO.Path.IsPathRooted(_path.OriginalString) ? _path.OriginalString.TrimEnd('/', '\\') : LocalPath(_path));

        /// <summary>
        /// Runs the action directly, with no transaction around it, so an exception thrown partway
        /// leaves the edits made before it in place; the SDK's ApplyEdits runs the callback in a
        /// transaction that is abandoned on failure.
        /// </summary>
        public void ApplyEdits(Action action) => action();
    }

    public abstract class Dataset : IDisposable
    {
        internal Dataset(Geodatabase geodatabase, StoredDataset stored) { Geodatabase = geodatabase; Stored = stored; }
        internal Dataset(Geodatabase geodatabase, string name) { Geodatabase = geodatabase; Stored = new StoredDataset(name, Array.Empty<FieldDescription>(), null, null); }
        internal Geodatabase Geodatabase { get; }
        internal StoredDataset Stored { get; }
        public string GetName() => Stored.Name;
        public Datastore GetDatastore() => Geodatabase;
        /// <summary>
        /// The ID is the dataset's position among the stored names plus one. It can shift when
        /// another dataset is deleted, whereas the SDK returns the ID the geodatabase assigned.
        /// </summary>
        public long GetID() => Geodatabase.Store.Datasets.Keys.ToList().IndexOf(Stored.Name) + 1;
        public virtual void Dispose() { }
        /// <summary>True while the dataset is still in its geodatabase.</summary>
        internal bool Exists => Geodatabase.Store.Datasets.TryGetValue(Stored.Name, out var current) && ReferenceEquals(current, Stored);
    }

    public class Table : Dataset
    {
        internal Table(Geodatabase geodatabase, StoredDataset stored) : base(geodatabase, stored) { }

        public TableDefinition GetDefinition() => Stored.Shape is null ? new TableDefinition(Stored) : new FeatureClassDefinition(Stored);

        public long GetCount(QueryFilter? filter = null) => Rows(filter).Count;

        /// <summary>
        /// useRecyclingCursor is ignored: each row gets its own Row object, and the matching rows
        /// are fixed when Search is called, so rows added later are not returned by this cursor.
        /// </summary>
        public RowCursor Search(QueryFilter? filter = null, bool useRecyclingCursor = true) => new(Rows(filter).Select(Wrap).ToList(), Stored);

        public RowBuffer CreateRowBuffer() => new(Stored, null);

        public Row CreateRow(RowBuffer buffer)
        {
            lock (Stored)
            {
                var row = Stored.Rows.NewRow();
                var id = Stored.NextId++;
                foreach (var field in Stored.Fields)
                    if (field.FieldType == FieldType.OID) row[field.Name] = id;
                    else if (field.FieldType == FieldType.GlobalID) row[field.Name] = Guid.NewGuid().ToString("B").ToUpperInvariant();
                    else row[field.Name] = Convert(buffer.Values.TryGetValue(field.Name, out var value) ? value : field.GetDefaultValue(), Stored.Rows.Columns[field.Name].DataType);
                Stored.Rows.Rows.Add(row);
                Geodatabase.Store.Changed();
                return Wrap(row);
            }
        }

        public InsertCursor CreateInsertCursor() => new(this);

        public void DeleteRows(QueryFilter? filter)
        {
            lock (Stored) foreach (var row in Rows(filter)) Stored.Rows.Rows.Remove(row);
            Geodatabase.Store.Changed();
        }

        /// <summary>
        /// The SelectionType argument is ignored; the selection always holds object IDs.
        /// </summary>
        public Selection Select(QueryFilter? filter = null, SelectionType type = SelectionType.ObjectID, SelectionOption option = SelectionOption.Normal) =>
            new(this, option == SelectionOption.Empty ? new List<long>() : Rows(filter).Select(row => (long)row[Stored.ObjectIdField]).Take(option == SelectionOption.OnlyOne ? 1 : int.MaxValue).ToList());

        /// <summary>
        /// This stub has no joins, so IsJoinedTable is always false and GetJoin always null,
        /// whatever the table.
        /// </summary>
        public bool IsJoinedTable() => false;
        public Join? GetJoin() => null;

        /// <summary>The rows ordered by the description's fields.</summary>
        public RowCursor Sort(TableSortDescription description) =>
            Search(new QueryFilter { WhereClause = description.QueryFilter?.WhereClause ?? "", PostfixClause = "ORDER BY " + string.Join(", ", description.SortDescriptions.Select(sort => sort.FieldName + (sort.SortOrder == SortOrder.Descending ? " DESC" : ""))) });

        internal Row Wrap(DataRow row) => Stored.Shape is null ? new Row(this, row) : new Feature(this, row);

        internal static object Convert(object? value, Type type)
        {
            if (value is null || value is DBNull) return DBNull.Value;
            if (type == typeof(object) || type.IsInstanceOfType(value)) return value;
            if (type == typeof(string)) return System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!;
            if (value is string text && text.Length == 0) return DBNull.Value;
            return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Rows matching the filter: object ids, then the where-clause, then the spatial relation, ordered by the postfix clause.</summary>
        internal List<DataRow> Rows(QueryFilter? filter)
        {
            lock (Stored)
            {
                // Only an ORDER BY postfix is honoured, and its text goes straight to DataTable
                // sorting. Any other postfix, the prefix clause, SubFields and
                // OutputSpatialReference have no effect here, unlike in the SDK.
                var order = filter?.PostfixClause?.Trim() is { Length: > 0 } postfix && postfix.StartsWith("ORDER BY", StringComparison.OrdinalIgnoreCase) ? postfix.Substring(8).Trim() : Stored.ObjectIdField;
                // The where-clause is evaluated by System.Data's expression syntax after Where
                // strips UPPER/LOWER wrappers and double quotes, not by a database's SQL. Because
                // a DataTable compares strings case-insensitively by default, UPPER(NAME) = 'A'
                // still matches 'a' once the wrapper is gone.
                IEnumerable<DataRow> rows = Stored.Rows.Select(string.IsNullOrWhiteSpace(filter?.WhereClause) ? null : Where(filter!.WhereClause), order);
                if (filter?.ObjectIDs is { Count: > 0 } ids) rows = rows.Where(row => ids.Contains((long)row[Stored.ObjectIdField]));
                if (filter is SpatialQueryFilter { FilterGeometry: { } geometry } spatial && Stored.ShapeField is { } shapeField)
                {
                    var target = geometry.SpatialReference is not null && Stored.Shape?.SpatialReference is { } reference && !geometry.SpatialReference.IsEqual(reference) ? GeometryEngine.Instance.Project(geometry, reference) : geometry;
                    rows = rows.Where(row => row[shapeField] is Geometry.Geometry shape && Relates(shape, target, spatial.SpatialRelationship));
                }
                return rows.ToList();
            }
        }

        /// <summary>SQL spellings that the System.Data expression syntax writes otherwise.</summary>
        private static string Where(string clause) => System.Text.RegularExpressions.Regex.Replace(clause, @"\bUPPER\(([^)]*)\)|\bLOWER\(([^)]*)\)", match => match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Replace("\"", "");

        /// <summary>
        /// Only Contains, Within, Touches and the envelope and index tests are told apart.
        /// Overlaps, Crosses, Relation and Undefined all fall back to a plain intersection test,
        /// where the SDK applies each relation as named.
        /// </summary>
        private static bool Relates(Geometry.Geometry shape, Geometry.Geometry filter, SpatialRelationship relation) => relation switch
        {
            SpatialRelationship.Contains => GeometryEngine.Instance.Contains(shape, filter),
            SpatialRelationship.Within => GeometryEngine.Instance.Within(shape, filter),
            SpatialRelationship.Touches => GeometryEngine.Instance.Touches(shape, filter),
            SpatialRelationship.EnvelopeIntersects or SpatialRelationship.IndexIntersects => shape.Extent.Intersects(filter.Extent),
            _ => GeometryEngine.Instance.Intersects(shape, filter)
        };
    }

    public sealed class FeatureClass : Table
    {
        internal FeatureClass(Geodatabase geodatabase, StoredDataset stored) : base(geodatabase, stored) { }
        public new FeatureClassDefinition GetDefinition() => new(Stored);
        public Envelope GetExtent()
        {
            var shapes = Rows(null).Select(row => row[Stored.ShapeField!]).OfType<Geometry.Geometry>().Where(shape => !shape.IsEmpty).ToList();
            return shapes.Count == 0 ? EnvelopeBuilderEx.CreateEnvelope(double.NaN, double.NaN, double.NaN, double.NaN, Stored.Shape!.SpatialReference) : shapes.Select(shape => shape.Extent).Aggregate((a, b) => a.Union(b));
        }
    }

    public abstract class Definition : IDisposable
    {
        internal Definition(StoredDataset stored) => Stored = stored;
        internal StoredDataset Stored { get; }
        public string GetName() => Stored.Name;
        public string GetAliasName() => Stored.AliasName;
        public void Dispose() { }
    }

    public class TableDefinition : Definition
    {
        internal TableDefinition(StoredDataset stored) : base(stored) { }
        public IReadOnlyList<Field> GetFields() => Stored.Fields.ToList();
        public string GetObjectIDField() => Stored.ObjectIdField;
        public string GetGlobalIDField() => Stored.Fields.FirstOrDefault(field => field.FieldType == FieldType.GlobalID)?.Name ?? "";
        public bool HasGlobalID() => Stored.Fields.Any(field => field.FieldType == FieldType.GlobalID);
        /// <summary>
        /// Always true, and the table never has subtypes: GetSubtypeField is always empty and
        /// GetSubtypes always returns no items.
        /// </summary>
        public bool HasObjectID() => true;
        public int FindField(string name) => Stored.Fields.FindIndex(field => field.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        public string GetSubtypeField() => "";
        public IReadOnlyList<Subtype> GetSubtypes() => Array.Empty<Subtype>();
    }

    public sealed class FeatureClassDefinition : TableDefinition
    {
        internal FeatureClassDefinition(StoredDataset stored) : base(stored) { }
        public GeometryType GetShapeType() => Stored.Shape!.GeometryType;
        public string GetShapeField() => Stored.ShapeField!;
        /// <summary>
        /// No shape length or area fields are kept in this stub, so both names are always empty,
        /// even for a polygon class in a file geodatabase.
        /// </summary>
        public string GetLengthField() => "";
        public string GetAreaField() => "";
        public SpatialReference? GetSpatialReference() => Stored.Shape!.SpatialReference;
        public bool HasZ() => Stored.Shape!.HasZ;
        public bool HasM() => Stored.Shape!.HasM;
    }

    public sealed class Field
    {
        internal Field(string name, string alias, FieldType type, int length, bool nullable, object? defaultValue)
        { Name = name; AliasName = alias; FieldType = type; Length = length; IsNullable = nullable; _default = defaultValue; }
        private readonly object? _default;
        public string Name { get; }
        public string AliasName { get; }
        public FieldType FieldType { get; }
        public int Length { get; }
        public bool IsNullable { get; }
        public bool IsEditable => FieldType is not (FieldType.OID or FieldType.GlobalID);
        /// <summary>
        /// Precision and Scale are always 0, and GetDomain always returns null. A
        /// FieldDescription's precision and scale are not carried into the stored field, and no
        /// domain is ever attached.
        /// </summary>
        public int Precision => 0;
        public int Scale => 0;
        public object? GetDefaultValue() => _default;
        public Domain? GetDomain(Subtype? subtype = null) => null;
    }

    public class Row : IDisposable
    {
        internal Row(Table table, DataRow row) { Table = table; Data = row; }
        internal Table Table { get; }
        internal DataRow Data { get; }

        public object? this[int index]
        {
            get => Value(Data[index]);
            set => Data[index] = Table.Convert(value, Data.Table.Columns[index].DataType);
        }
        public object? this[string name]
        {
            get => Value(Data[Column(name)]);
            set => Data[Column(name)] = Table.Convert(value, Data.Table.Columns[Column(name)].DataType);
        }
        // A shape stored without a spatial reference is read back with its class's, as the host's are.
        private object? Value(object value) => value is DBNull ? null
            : value is Geometry.Geometry { SpatialReference: null } shape && Table.Stored.Shape?.SpatialReference is { } reference ? shape.Map(point => point, reference) : value;
        private int Column(string name) => FindField(name) is var index and >= 0 ? index : throw new ArgumentException("No field " + name);
        public int FindField(string name) => Data.Table.Columns.IndexOf(name);
        public IReadOnlyList<Field> GetFields() => Table.Stored.Fields.ToList();
        public long GetObjectID() => (long)Data[Table.Stored.ObjectIdField];
        public Table GetTable() => Table;
        public object? GetOriginalValue(int index) => Data.HasVersion(DataRowVersion.Original) ? Value(Data[index, DataRowVersion.Original]) : this[index];
        public bool HasValueChanged(int index) => !Equals(GetOriginalValue(index), this[index]);
        public TableDefinition GetDefinition() => Table.GetDefinition();
        /// <summary>
        /// Store only accepts the row's current values as its originals. The values were written
        /// into the shared table as soon as they were set, so other searches see an edit before
        /// Store is called, unlike the SDK, where Store is what saves it.
        /// </summary>
        public void Store() { lock (Table.Stored) Data.AcceptChanges(); Table.Geodatabase.Store.Changed(); }
        public void Delete() { lock (Table.Stored) Data.Table.Rows.Remove(Data); Table.Geodatabase.Store.Changed(); }
        public void Dispose() { }
    }

    public sealed class Feature : Row
    {
        internal Feature(Table table, DataRow row) : base(table, row) { }
        public Geometry.Geometry? GetShape() => this[Table.Stored.ShapeField!] as Geometry.Geometry;
        public void SetShape(Geometry.Geometry? shape) => this[Table.Stored.ShapeField!] = shape;
    }

    /// <summary>Values for a row that is not yet stored.</summary>
    public sealed class RowBuffer : IDisposable
    {
        internal RowBuffer(StoredDataset stored, object? _) => Stored = stored;
        internal StoredDataset Stored { get; }
        internal Dictionary<string, object?> Values { get; } = new(StringComparer.OrdinalIgnoreCase);
        public object? this[int index] { get => this[Stored.Fields[index].Name]; set => this[Stored.Fields[index].Name] = value; }
        public object? this[string name]
        {
            get => Values.TryGetValue(name, out var value) ? value : null;
            set { if (FindField(name) < 0) throw new ArgumentException("No field " + name); Values[Stored.Fields[FindField(name)].Name] = value; }
        }
        public int FindField(string name) => Stored.Fields.FindIndex(field => field.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        public IReadOnlyList<Field> GetFields() => Stored.Fields.ToList();
        public void Dispose() { }
    }

    public sealed class RowCursor : IDisposable
    {
        private readonly IReadOnlyList<Row> _rows;
        private readonly StoredDataset _stored;
        private int _index = -1;
        internal RowCursor(IReadOnlyList<Row> rows, StoredDataset stored) { _rows = rows; _stored = stored; }
        public Row Current => _index >= 0 && _index < _rows.Count ? _rows[_index] : null!;
        public bool MoveNext() => ++_index < _rows.Count;
        public int FindField(string name) => _stored.Fields.FindIndex(field => field.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        public void Dispose() { }
    }

    public sealed class InsertCursor : IDisposable
    {
        private readonly Table _table;
        internal InsertCursor(Table table) => _table = table;
        public long Insert(RowBuffer buffer) => _table.CreateRow(buffer).GetObjectID();
        /// <summary>
        /// Each Insert stores its row at once through CreateRow, so Flush has nothing to do. The
        /// SDK's insert cursor can hold rows until Flush or Dispose.
        /// </summary>
        public void Flush() { }
        public void Dispose() { }
    }

    public class QueryFilter
    {
        public string WhereClause { get; set; } = "";
        public string SubFields { get; set; } = "*";
        public IReadOnlyList<long> ObjectIDs { get; set; } = Array.Empty<long>();
        public string PostfixClause { get; set; } = "";
        public string PrefixClause { get; set; } = "";
        public SpatialReference? OutputSpatialReference { get; set; }
    }

    public sealed class SpatialQueryFilter : QueryFilter
    {
        public Geometry.Geometry? FilterGeometry { get; set; }
        public SpatialRelationship SpatialRelationship { get; set; } = SpatialRelationship.Intersects;
    }

    /// <summary>A set of object ids of one table.</summary>
    public sealed class Selection : IDisposable
    {
        private readonly List<long> _ids;
        internal Selection(Table table, List<long> ids) { Table = table; _ids = ids; }
        internal Table Table { get; }
        public long GetCount() => _ids.Count;
        public IReadOnlyList<long> GetObjectIDs() => _ids.ToList();
        public RowCursor Search(QueryFilter? filter = null, bool useRecyclingCursor = true)
        {
            var rows = Table.Rows(filter).Where(row => _ids.Contains((long)row[Table.Stored.ObjectIdField])).Select(Table.Wrap).ToList();
            return new RowCursor(rows, Table.Stored);
        }
        public void Add(IEnumerable<long> ids) { foreach (var id in ids) if (!_ids.Contains(id)) _ids.Add(id); }
        public void Remove(IEnumerable<long> ids) => _ids.RemoveAll(ids.Contains);
        public Table GetTable() => Table;
        public void Dispose() { }
    }
}

namespace ArcGIS.Core.Data.DDL
{
    public sealed class FieldDescription
    {
        public FieldDescription(string name, FieldType fieldType) { Name = name; FieldType = fieldType; }
        public FieldDescription(Field field) : this(field.Name, field.FieldType) { AliasName = field.AliasName; Length = field.Length; IsNullable = field.IsNullable; DefaultValue = field.GetDefaultValue(); IsReadOnly = !field.IsEditable; }
        /// <summary>The name a layer shows for the field.</summary>
        public string? Alias { get => AliasName; set => AliasName = value; }
        public bool IsVisible { get; set; } = true;
        public bool IsReadOnly { get; set; }
        public string Name { get; set; }
        public string? AliasName { get; set; }
        public FieldType FieldType { get; set; }
        public int Length { get; set; }
        public int Precision { get; set; }
        public int Scale { get; set; }
        public bool IsNullable { get; set; } = true;
        internal object? DefaultValue { get; private set; }
        public void SetDefaultValue(object? value) => DefaultValue = value;
        public static FieldDescription CreateStringField(string name, int length) => new(name, FieldType.String) { Length = length };
        public static FieldDescription CreateIntegerField(string name) => new(name, FieldType.Integer);
        public static FieldDescription CreateObjectIDField() => new("OBJECTID", FieldType.OID) { IsNullable = false };
        public static FieldDescription CreateGlobalIDField() => new("GlobalID", FieldType.GlobalID) { IsNullable = false };
    }

    public sealed class ShapeDescription
    {
        public ShapeDescription(GeometryType geometryType, SpatialReference? spatialReference) { GeometryType = geometryType; SpatialReference = spatialReference; }
        public GeometryType GeometryType { get; set; }
        public SpatialReference? SpatialReference { get; set; }
        public bool HasZ { get; set; }
        public bool HasM { get; set; }
    }

    public abstract class Description
    {
        public string Name { get; set; } = "";
    }

    public class TableDescription : Description
    {
        public TableDescription(string name, IEnumerable<FieldDescription> fields) { Name = name; FieldDescriptions = fields.ToList(); }
        public TableDescription(TableDefinition definition) : this(definition.GetName(), definition.GetFields().Select(field => new FieldDescription(field))) { AliasName = definition.GetAliasName(); }
        public string? AliasName { get; set; }
        public IReadOnlyList<FieldDescription> FieldDescriptions { get; set; }
    }

    public sealed class FeatureClassDescription : TableDescription
    {
        public FeatureClassDescription(string name, IEnumerable<FieldDescription> fields, ShapeDescription shape) : base(name, fields) => ShapeDescription = shape;
        public FeatureClassDescription(FeatureClassDefinition definition) : base(definition) =>
            ShapeDescription = new ShapeDescription(definition.GetShapeType(), definition.GetSpatialReference());
        public ShapeDescription ShapeDescription { get; set; }
        internal string? FeatureDataset { get; set; }
    }

    public abstract class Token
    {
        internal Token(Description description) => Description = description;
        internal Description Description { get; }
    }
    public sealed class TableToken : Token { internal TableToken(Description description) : base(description) { } }
    public sealed class FeatureClassToken : Token { internal FeatureClassToken(Description description) : base(description) { } }
    public sealed class FeatureDatasetToken : Token { internal FeatureDatasetToken(Description description) : base(description) { } }

    /// <summary>A feature dataset: a named group of feature classes sharing a spatial reference.</summary>
    public sealed class FeatureDatasetDescription : Description
    {
        public FeatureDatasetDescription(string name, SpatialReference spatialReference) { Name = name; SpatialReference = spatialReference; }
        public FeatureDatasetDescription(FeatureDatasetToken token) : this(token.Description.Name, ((FeatureDatasetDescription)token.Description).SpatialReference) { }
        public FeatureDatasetDescription(FeatureDatasetDefinition definition) : this(definition.GetName(), definition.GetSpatialReference()) { }
        public FeatureDatasetDescription(FeatureDataset dataset) : this(dataset.GetName(), dataset.GetDefinition().GetSpatialReference()) { }
        public SpatialReference SpatialReference { get; set; }
    }

    /// <summary>Queues schema changes and applies them all at Build.</summary>
    public sealed class SchemaBuilder
    {
        private readonly Geodatabase _geodatabase;
        private readonly List<(bool Create, Description Description)> _changes = new();
        public SchemaBuilder(Geodatabase geodatabase) => _geodatabase = geodatabase;
        public IReadOnlyList<string> ErrorMessages { get; private set; } = Array.Empty<string>();

        public TableToken Create(TableDescription description) { _changes.Add((true, description)); return new TableToken(description); }
        public FeatureClassToken Create(FeatureClassDescription description) { _changes.Add((true, description)); return new FeatureClassToken(description); }
        public FeatureDatasetToken Create(FeatureDatasetDescription description) { _changes.Add((true, description)); return new FeatureDatasetToken(description); }
        /// <summary>A feature class inside a feature dataset; it takes the dataset's spatial reference.</summary>
        public FeatureClassToken Create(FeatureDatasetDescription dataset, FeatureClassDescription description)
        {
            description.ShapeDescription.SpatialReference ??= dataset.SpatialReference;
            description.FeatureDataset = dataset.Name;
            return Create(description);
        }
        public void Delete(Description description) => _changes.Add((false, description));
        /// <summary>
        /// Modify is queued as a delete followed by a create, so Build replaces the table with a
        /// new empty one built from the description. Its rows are lost and its object IDs start
        /// again at 1, whereas the SDK alters the existing table and keeps its data.
        /// </summary>
        public TableToken Modify(TableDescription description) { _changes.Add((false, description)); _changes.Add((true, description)); return new TableToken(description); }

        public bool Build()
        {
            var errors = new List<string>();
            var datasets = _geodatabase.Store.Datasets;
            lock (datasets)
                foreach (var (create, description) in _changes)
                {
                    if (description is FeatureDatasetDescription dataset)
                    {
                        if (create && !_geodatabase.Store.FeatureDatasets.ContainsKey(dataset.Name)) _geodatabase.Store.FeatureDatasets[dataset.Name] = dataset.SpatialReference;
                        else if (!create && !_geodatabase.Store.FeatureDatasets.Remove(dataset.Name)) errors.Add($"The feature dataset {dataset.Name} does not exist.");
                        else if (create) errors.Add($"The feature dataset {dataset.Name} already exists.");
                        continue;
                    }
                    var table = (TableDescription)description;
                    if (!create) { if (!datasets.Remove(table.Name)) errors.Add($"The table {table.Name} does not exist."); continue; }
                    if (datasets.ContainsKey(table.Name)) { errors.Add($"The table {table.Name} already exists."); continue; }
                    if (table.FieldDescriptions.GroupBy(field => field.Name, StringComparer.OrdinalIgnoreCase).Any(group => group.Count() > 1)) { errors.Add($"The table {table.Name} has duplicate fields."); continue; }
                    datasets[table.Name] = new StoredDataset(table.Name, table.FieldDescriptions, (table as FeatureClassDescription)?.ShapeDescription, table.AliasName) { FeatureDataset = (table as FeatureClassDescription)?.FeatureDataset };
                }
            _changes.Clear();
            _geodatabase.Store.Changed();
            _geodatabase.Store.Flush();
            ErrorMessages = errors;
            return errors.Count == 0;
        }

        public static Geodatabase CreateGeodatabase(FileGeodatabaseConnectionPath path)
        {
            var local = Geodatabase.LocalPath(path.Path);
            if (Directory.Exists(local)) throw new GeodatabaseException("The geodatabase already exists: " + local);
            return new Geodatabase(path.Path, StoredGeodatabase.Open(local, true, true));
        }
        public static Geodatabase CreateGeodatabase(MobileGeodatabaseConnectionPath path)
        {
            var local = Geodatabase.LocalPath(path.Path);
            if (File.Exists(local)) throw new GeodatabaseException("The geodatabase already exists: " + local);
            File.WriteAllText(local, "");
            return new Geodatabase(path.Path, StoredGeodatabase.Open(local, true, false));
        }
        public static Geodatabase CreateGeodatabase(MemoryConnectionProperties properties) => new(properties);
        public static void DeleteGeodatabase(FileGeodatabaseConnectionPath path) => StoredGeodatabase.Delete(Geodatabase.LocalPath(path.Path));
        public static void DeleteGeodatabase(MobileGeodatabaseConnectionPath path) { var local = Geodatabase.LocalPath(path.Path); StoredGeodatabase.Delete(local); if (File.Exists(local)) File.Delete(local); }
    }
}

namespace ArcGIS.Core.Data.Exceptions
{
    public class GeodatabaseException : Exception
    {
        public GeodatabaseException(string message) : base(message) { }
    }
    public class GeodatabaseNotFoundOrOpenedException : GeodatabaseException
    {
        public GeodatabaseNotFoundOrOpenedException(string message) : base(message) { }
    }
    public class GeodatabaseTableException : GeodatabaseException
    {
        public GeodatabaseTableException(string message) : base(message) { }
    }
}

namespace ArcGIS.Core.Data
{
    public sealed class FeatureDataset : Dataset
    {
        internal FeatureDataset(Geodatabase geodatabase, string name) : base(geodatabase, name) { }
        public FeatureDatasetDefinition GetDefinition() => new(Geodatabase.Store, GetName());
    }

    public sealed class FeatureDatasetDefinition : Definition
    {
        private readonly StoredGeodatabase _store;
        internal FeatureDatasetDefinition(StoredGeodatabase store, string name) : base(new StoredDataset(name, Array.Empty<DDL.FieldDescription>(), null, null)) => _store = store;
        public SpatialReference? GetSpatialReference() => _store.FeatureDatasets.TryGetValue(GetName(), out var reference) ? reference : null;
    }

    public sealed class DatabaseSyntax
    {
        /// <summary>
        /// Hands back the keyword unchanged, where the SDK gives the underlying database's own
        /// spelling of it.
        /// </summary>
        public string GetSupportedSQLKeyword(string keyword) => keyword;
        /// <summary>The where-clauses here are evaluated with SQL-92 wildcards and double-quoted names.</summary>
        public string GetSpecialCharacter(SQLSpecialCharacter character) => character switch
        {
            SQLSpecialCharacter.WildcardManyMatch => "%", SQLSpecialCharacter.WildcardSingleMatch => "_",
            SQLSpecialCharacter.DelimitedIdentifierPrefix or SQLSpecialCharacter.DelimitedIdentifierSuffix => "\"", _ => ""
        };
    }

    public abstract class Domain : IDisposable
    {
        public abstract string GetName();
        public void Dispose() { }
    }
    public sealed class CodedValueDomain : Domain
    {
        private readonly string _name;
        private readonly SortedList<object, string> _codes;
        internal CodedValueDomain(string name, SortedList<object, string> codes) { _name = name; _codes = codes; }
        public override string GetName() => _name;
        public SortedList<object, string> GetCodedValuePairs() => _codes;
        public string GetName(object code) => _codes.TryGetValue(code, out var name) ? name : "";
    }
    public sealed class RangeDomain : Domain
    {
        private readonly string _name;
        internal RangeDomain(string name, object min, object max) { _name = name; Min = min; Max = max; }
        private object Min { get; }
        private object Max { get; }
        public override string GetName() => _name;
        public object GetMinValue() => Min;
        public object GetMaxValue() => Max;
    }
    public sealed class Subtype
    {
        internal Subtype(int code, string name) { Code = code; Name = name; }
        private int Code { get; }
        private string Name { get; }
        public int GetCode() => Code;
        public string GetName() => Name;
    }

    public sealed class Join : IDisposable
    {
        private Join() { }
        public Table GetOriginTable() => throw new InvalidOperationException("The table has no join.");
        public void Dispose() { }
    }

    public sealed class SortDescription
    {
        public SortDescription(Field field) => FieldName = field.Name;
        internal string FieldName { get; }
        public SortOrder SortOrder { get; set; } = SortOrder.Ascending;
        /// <summary>
        /// Table.Sort does not read CaseSensitivity; the order is whatever DataTable sorting gives
        /// for the column.
        /// </summary>
        public CaseSensitivity CaseSensitivity { get; set; }
    }
    public enum CaseSensitivity { Insensitive, Sensitive }
    public enum SQLSpecialCharacter { WildcardManyMatch, WildcardSingleMatch, DelimitedIdentifierPrefix, DelimitedIdentifierSuffix, EscapeKeyPrefix, EscapeKeySuffix }
    public sealed class TableSortDescription
    {
        public TableSortDescription(IEnumerable<SortDescription> sortDescriptions) => SortDescriptions = sortDescriptions.ToList();
        public IReadOnlyList<SortDescription> SortDescriptions { get; }
        public QueryFilter? QueryFilter { get; set; }
    }

    public sealed class FileSystemConnectionPath
    {
        public FileSystemConnectionPath(Uri path, FileSystemDatastoreType type) { Path = path; Type = type; }
        public Uri Path { get; }
        public FileSystemDatastoreType Type { get; }
    }
    public enum FileSystemDatastoreType { Shapefile, Raster, Delimited }

    /// <summary>
    /// A folder of shapefiles, rasters or text files. A shapefile is read (with NetTopologySuite's
    /// reader) into a memory table of its fields and shapes; other formats need the host's readers.
    /// </summary>
    public sealed class FileSystemDatastore : Datastore
    {
        private readonly FileSystemConnectionPath _path;
        public FileSystemDatastore(FileSystemConnectionPath path) => _path = Directory.Exists(path.Path.LocalPath) ? path : throw new GeodatabaseNotFoundOrOpenedException("The folder was not found: " + path.Path.LocalPath);
        public override Uri GetPath() => _path.Path;
        public T OpenDataset<T>(string name) where T : Dataset
        {
            var file = System.IO.Path.Combine(_path.Path.LocalPath, System.IO.Path.GetExtension(name).Length == 0 ? name + ".shp" : name);
            // Only shapefiles are read. A raster or delimited datastore, or a name with no file
            // behind it, throws NotSupportedException, where the SDK would open it.
            if (_path.Type != FileSystemDatastoreType.Shapefile || !File.Exists(file))
                throw new NotSupportedException($"Reading {name} needs the host's file readers, which are not available in this ArcGIS Pro stand-in.");
            var features = NetTopologySuite.IO.Esri.Shapefile.ReadAllFeatures(file);
            var prj = System.IO.Path.ChangeExtension(file, ".prj");
            var reference = File.Exists(prj) ? SpatialReferenceBuilder.CreateSpatialReference(File.ReadAllText(prj).Trim()) : null;
            var shapes = features.Select(feature => GeometryEngine.FromNts(feature.Geometry, reference)).ToList();
            var type = shapes.FirstOrDefault()?.GeometryType ?? GeometryType.Polygon;
            var attributes = features.FirstOrDefault()?.Attributes;
            var fields = (attributes?.GetNames() ?? Array.Empty<string>()).Select(field => new FieldDescription(field, attributes!.GetType(field) switch
            {
                var t when t == typeof(string) => FieldType.String, var t when t == typeof(int) || t == typeof(long) => FieldType.Integer, var t when t == typeof(DateTime) => FieldType.Date, _ => FieldType.Double
            })).ToList();
            var stored = new StoredDataset(name, fields, new ShapeDescription(type, reference), null);
            for (var index = 0; index < features.Length; index++)
            {
                var row = stored.Rows.NewRow();
                row[stored.ObjectIdField] = stored.NextId++;
                row[stored.ShapeField!] = shapes[index];
                foreach (var field in fields) row[field.Name] = Table.Convert(features[index].Attributes[field.Name], stored.Rows.Columns[field.Name].DataType);
                stored.Rows.Rows.Add(row);
            }
            // Every call reads the shapefile again into a memory geodatabase keyed by the file
            // path and replaces the dataset stored there. Edits to a table returned earlier
            // therefore never reach the file and are not seen by a later OpenDataset, unlike the
            // SDK, which edits the shapefile itself.
            var geodatabase = new Geodatabase(new MemoryConnectionProperties(file));
            lock (geodatabase.Store.Datasets) geodatabase.Store.Datasets[name] = stored;
            return geodatabase.OpenDataset<T>(name);
        }
    }
    public sealed class UnknownDatastore : Datastore
    {
        public override Uri GetPath() => new("memory://unknown");
    }
}

namespace ArcGIS.Core.Data
{
    /// <summary>Writes and reads a stored geodatabase as plain JSON: each dataset's schema and rows.</summary>
    internal static class GeodatabaseFile
    {
        private sealed record SavedField(string Name, string Alias, FieldType Type, int Length, bool Nullable);
        private sealed record SavedDataset(string Name, string Alias, List<SavedField> Fields, GeometryType? ShapeType, string? SpatialReference, bool HasZ, string? FeatureDataset, long NextId, List<List<string?>> Rows);
        private sealed record SavedGeodatabase(Dictionary<string, string?> FeatureDatasets, List<SavedDataset> Datasets);

        public static void Save(StoredGeodatabase store, string file)
        {
            static string? Text(object value) => value switch
            {
                DBNull => null,
                Geometry.Geometry geometry => geometry.ToJson(),
                DateTime date => date.ToString("o", System.Globalization.CultureInfo.InvariantCulture),
                IFormattable formattable => formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
                _ => value.ToString()
            };
            var saved = new SavedGeodatabase(
                store.FeatureDatasets.ToDictionary(pair => pair.Key, pair => pair.Value?.ToJson()),
                store.Datasets.Values.Select(dataset => new SavedDataset(dataset.Name, dataset.AliasName,
                    dataset.Fields.Select(field => new SavedField(field.Name, field.AliasName, field.FieldType, field.Length, field.IsNullable)).ToList(),
                    dataset.Shape?.GeometryType, dataset.Shape?.SpatialReference?.ToJson(), dataset.Shape?.HasZ ?? false, dataset.FeatureDataset, dataset.NextId,
                    dataset.Rows.Rows.Cast<System.Data.DataRow>().Select(row => row.ItemArray.Select(Text).ToList()).ToList())).ToList());
            File.WriteAllText(file, System.Text.Json.JsonSerializer.Serialize(saved));
        }

        public static void Load(StoredGeodatabase store, string file)
        {
            var saved = System.Text.Json.JsonSerializer.Deserialize<SavedGeodatabase>(File.ReadAllText(file))!;
            foreach (var (name, reference) in saved.FeatureDatasets) store.FeatureDatasets[name] = reference is null ? null : SpatialReferenceBuilder.FromJson(reference);
            foreach (var dataset in saved.Datasets)
            {
                var shape = dataset.ShapeType is { } type ? new ShapeDescription(type, dataset.SpatialReference is null ? null : SpatialReferenceBuilder.FromJson(dataset.SpatialReference)) { HasZ = dataset.HasZ } : null;
                var fields = dataset.Fields.Select(field => new FieldDescription(field.Name, field.Type) { AliasName = field.Alias, Length = field.Length, IsNullable = field.Nullable }).ToList();
                var stored = new StoredDataset(dataset.Name, fields, shape, dataset.Alias) { FeatureDataset = dataset.FeatureDataset, NextId = dataset.NextId };
                foreach (var values in dataset.Rows)
                {
                    var row = stored.Rows.NewRow();
                    for (var index = 0; index < values.Count; index++)
                    {
                        var column = stored.Rows.Columns[index];
                        row[index] = values[index] is not { } text ? DBNull.Value
                            : stored.Fields[index].FieldType == FieldType.Geometry ? GeometryJson.Read(text)
                            : column.DataType == typeof(DateTime) ? DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind)
                            : column.DataType == typeof(object) ? text
                            : Convert.ChangeType(text, column.DataType, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    stored.Rows.Rows.Add(row);
                }
                stored.Rows.AcceptChanges();
                store.Datasets[dataset.Name] = stored;
            }
        }
    }
}
