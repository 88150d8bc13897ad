/*
 * Reads feature layers from the active ArcGIS Pro map and returns their features as JSON-ready
 * objects with WGS84 geometry and converted attributes. ReadAsync runs Read on the QueuedTask
 * thread, and Read either lists describable layers or returns one page of up to 500 features for a
 * layer found by URI and checked against its SHA-256 source revision from Describe. Export calls
 * ReadAsync synchronously page by page, following nextOid until it is null, merges each layer's
 * pages into one element, and throws when a layer read fails or two configs share an id.
 */
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;using System.Text.Json.Nodes;using ArcGIS.Core.CIM;using ArcGIS.Core.Data;using ArcGIS.Core.Data.Exceptions;using ArcGIS.Core.Geometry;using ArcGIS.Desktop.Framework.Threading.Tasks;using ArcGIS.Desktop.Mapping;
namespace CyneTra.ArcGISProUI.AquaViewHost;internal static class ArcGisMapDisplayOtherLayers{internal const string Capability="aquaview.mapDisplay.contents.read";internal static IReadOnlyDictionary<string,JsonElement> Export(JsonArray? configs)=>EnumerateExport(configs).ToDictionary(item=>item.Key,item=>item.Value,StringComparer.Ordinal);internal static IEnumerable<KeyValuePair<string,JsonElement>> EnumerateExport(JsonArray? configs,CancellationToken cancellationToken=default){foreach(var config in configs?.OfType<JsonObject>()??Enumerable.Empty<JsonObject>()){cancellationToken.ThrowIfCancellationRequested();var id=config["id"]?.GetValue<string>()??"";var revision=config["sourceRevision"]?.GetValue<string>()??"";string? after=null;var features=new List<JsonElement>();do{cancellationToken.ThrowIfCancellationRequested();var args=JsonSerializer.SerializeToElement(new{operation="read",layerId=id,sourceRevision=revision,afterOid=after});var result=JsonSerializer.SerializeToElement(ReadAsync(args).GetAwaiter().GetResult(),new JsonSerializerOptions{PropertyNamingPolicy=JsonNamingPolicy.CamelCase});if(result.GetProperty("outcome").GetString()!="success")throw new InvalidOperationException("Cannot export Other Layer: "+(result.TryGetProperty("message",out var message)?message.GetString():id));var payload=result.GetProperty("payload");features.AddRange(payload.GetProperty("features").EnumerateArray().Select(feature=>feature.Clone()));after=payload.GetProperty("nextOid").GetString();}while(after is not null);yield return new(id,JsonSerializer.SerializeToElement(new{layerId=id,sourceRevision=revision,features,nextOid=default(string?)}));after=null;}}
/// <summary>
/// Every exception, such as no active map or a changed revision, comes back as outcome not-ready
/// with its message rather than propagating.
/// </summary>
internal static async Task<object> ReadAsync(JsonElement arguments){try{return await QueuedTask.Run(()=>Read(arguments));}catch(Exception ex){return new{outcome="not-ready",message=ex.Message};}}
/// <summary>
/// A missing or non-string property yields an empty string, so absent arguments compare as empty.
/// </summary>
static string Text(JsonElement args,string name)=>args.TryGetProperty(name,out var value)&&value.ValueKind==JsonValueKind.String?value.GetString()??"":"";
static object Read(JsonElement args){var map=MapView.Active?.Map??throw new InvalidOperationException("Open an ArcGIS Pro map to add layers.");
// The exact type test excludes FeatureLayer subclasses; for list, layers whose Describe throws
// (unsupported geometry, unknown spatial reference, no OID field) are silently omitted.
var layers=map.GetLayersAsFlattenedList().OfType<FeatureLayer>().Where(layer=>layer.GetType()==typeof(FeatureLayer)).ToArray();if(Text(args,"operation")=="list"){var values=new List<object>();foreach(var item in layers){try{values.Add(Describe(item));}catch{}}return new{outcome="success",payload=new{options=values}};}
if(Text(args,"operation")!="read")throw new ArgumentException("Unsupported Contents operation.");
// SingleOrDefault also throws when two layers share the URI.
var layer=layers.SingleOrDefault(candidate=>candidate.URI==Text(args,"layerId"))??throw new InvalidOperationException("The saved ArcGIS Pro layer is no longer in the active map.");
// The count is skipped because only the hash is needed here; a mismatch means fields, query or
// source differ from what the caller saved.
var description=Describe(layer,false);if(description.SourceRevision!=Text(args,"sourceRevision"))throw new InvalidOperationException("The layer source, query or schema changed. Remove and add the layer again.");
// An empty cursor means the first page and stays -1 so every OID qualifies; non-numeric or
// negative cursors are rejected.
using var fc=layer.GetFeatureClass();using var definition=fc.GetDefinition();var oidField=definition.GetObjectIDField();var afterText=Text(args,"afterOid");var after=-1L;if(afterText.Length>0&&(!long.TryParse(afterText,NumberStyles.Integer,CultureInfo.InvariantCulture,out after)||after<0))throw new ArgumentException("Invalid feature page cursor.");
// For example, query TYPE = 1, OID field OBJECTID and after 500 give (TYPE = 1) AND OBJECTID >
// 500, ordered by OBJECTID.
var query=Query(layer);var filter=new QueryFilter{WhereClause=(query.Length>0?"("+query+") AND ":"")+oidField+" > "+after.ToString(CultureInfo.InvariantCulture),PostfixClause="ORDER BY "+oidField};
var features=new List<object>();var read=0;var last=after;var idPaging=false;string? idNext=null;using(var store=fc.GetDatastore()){
// Stores that are not geodatabases page through the cached sorted ID list from the start.
idPaging=store is not Geodatabase;
// Setting idPaging here makes the returned nextOid come from idNext even when reached through the
// fallback.
RowCursor OpenCursor(){idPaging=true;var key=description.Id+"|"+description.SourceRevision;var now=DateTime.UtcNow;
// Cache entries idle longer than ten minutes are dropped on every use.
foreach(var expired in IdPages.Where(entry=>now-entry.Value.Cached>TimeSpan.FromMinutes(10)).Select(entry=>entry.Key).ToArray())IdPages.Remove(expired);
// The ID list is rebuilt on the first page or a cache miss; older entries are evicted until fewer
// than 16 remain and the total stays within two million IDs, and a larger list is used for this
// page but not cached.
if(after<0||!IdPages.TryGetValue(key,out var cachedIds)){using var selection=fc.Select(new QueryFilter{WhereClause=query},SelectionType.ObjectID,SelectionOption.Normal);var sorted=selection.GetObjectIDs().OrderBy(id=>id).ToArray();cachedIds=(sorted,now);IdPages.Remove(key);while(IdPages.Count>0&&(IdPages.Count>=16||IdPages.Values.Sum(entry=>entry.Ids.LongLength)+sorted.Length>2000000))IdPages.Remove(IdPages.OrderBy(entry=>entry.Value.Cached).First().Key);if(sorted.Length<=2000000)IdPages[key]=cachedIds;}else IdPages[key]=(cachedIds.Ids,now);
// BinarySearch gives the index after the cursor: IDs [3,7,9] with after 7 find index 1, so start
// is 2; after 5 returns ~2, also start 2. An empty page queries 1=0 to get an empty cursor.
var ids=cachedIds.Ids;var start=Array.BinarySearch(ids,after);start=start<0?~start:start+1;var page=ids.Skip(start).Take(500).ToArray();idNext=start+page.Length<ids.Length?page[^1].ToString(CultureInfo.InvariantCulture):null;return fc.Search(page.Length==0?new QueryFilter{WhereClause="1=0"}:new QueryFilter{ObjectIDs=page,WhereClause=query},false);}
// Geodatabases try the OID-ordered SQL filter first and fall back to ID paging if the search
// throws either exception.
RowCursor OpenRead(){if(idPaging)return OpenCursor();try{return fc.Search(filter,false);}catch(GeodatabaseException){return OpenCursor();}catch(NotSupportedException){return OpenCursor();}}
// Rows with empty geometry still count toward the 500 and advance last, so a page can hold fewer
// features yet still continue.
using var cursor=OpenRead();while(read<500&&cursor.MoveNext()){using var row=(Feature)cursor.Current;var oid=row.GetObjectID();last=Math.Max(last,oid);read++;var geometry=row.GetShape();if(geometry is null||geometry.IsEmpty)continue;
// The densify deviation is in WGS84 units, so curves become straight segments within about 1e-7
// degrees.
geometry=GeometryEngine.Instance.Project(geometry,SpatialReferences.WGS84);if(geometry is Multipart{HasCurves:true})geometry=GeometryEngine.Instance.DensifyByDeviation(geometry,0.0000001);
// Dates use the round-trip O format, integers beyond ±(2^53−1) become strings to survive JSON
// number precision, and NaN or infinite floats become null.
using var geoJson=JsonDocument.Parse(geometry.ToJson());var attributes=new Dictionary<string,object?>();foreach(var field in description.Fields){var value=row[field.Name];attributes[field.Name]=value is null or DBNull?null:value switch{DateTime dateTime=>dateTime.ToString("O",CultureInfo.InvariantCulture),DateTimeOffset dateTimeOffset=>dateTimeOffset.ToString("O",CultureInfo.InvariantCulture),DateOnly date=>date.ToString("O",CultureInfo.InvariantCulture),TimeOnly time=>time.ToString("O",CultureInfo.InvariantCulture),long integer when integer is>9007199254740991 or<-9007199254740991=>integer.ToString(CultureInfo.InvariantCulture),Guid guid=>guid.ToString(),double number when !double.IsFinite(number)=>null,float number when !float.IsFinite(number)=>null,_=>value};}
features.Add(new{id=oid.ToString(CultureInfo.InvariantCulture),geometry=geoJson.RootElement.Clone(),attributes});}}
// In SQL mode a full page of 500 reads signals more; if exactly 500 rows remained, the next
// request returns an empty page with a null cursor.
return new{outcome="success",payload=new{layerId=description.Id,sourceRevision=description.SourceRevision,features,nextOid=idPaging?idNext:read==500?last.ToString(CultureInfo.InvariantCulture):default(string?)}};}
/// <summary>
/// Empty when the layer has no definition expression, which makes the cursor and count filters
/// match every row.
/// </summary>
static string Query(FeatureLayer layer)=>(layer.GetDefinition() as CIMFeatureLayer)?.FeatureTable?.DefinitionExpression??"";
/// <summary>
/// Sorted matching OIDs per layer URI and revision, with the time last used for expiry and
/// oldest-first eviction.
/// </summary>
private static readonly Dictionary<string,(long[] Ids,DateTime Cached)> IdPages=new();
static Description Describe(FeatureLayer layer,bool includeCount=true){
using var fc=layer.GetFeatureClass()??throw new InvalidOperationException("Feature class is unavailable.");using var def=fc.GetDefinition();var geometryType=def.GetShapeType();
var kind=geometryType==GeometryType.Point?"point":geometryType==GeometryType.Polyline?"line":geometryType==GeometryType.Polygon?"polygon":throw new InvalidOperationException("Only Point, Line and Polygon layers are supported.");
// Field types are compared by their enum names; other types, such as geometry or blob, are dropped
// from the attributes.
var spatialReference=def.GetSpatialReference();if(spatialReference==null||spatialReference.IsUnknown)throw new InvalidOperationException("Layer spatial reference is unknown.");if(string.IsNullOrEmpty(def.GetObjectIDField()))throw new InvalidOperationException("Layer has no stable feature IDs.");var safeTypes=new[]{"OID","SmallInteger","Integer","BigInteger","Single","Double","String","Date","GUID","GlobalID","DateOnly","TimeOnly","TimestampOffset"};
var fields=def.GetFields().Where(field=>safeTypes.Contains(field.FieldType.ToString())).Select(field=>new Field(field.Name,field.AliasName,new[]{"OID","SmallInteger","Integer","BigInteger","Single","Double"}.Contains(field.FieldType.ToString())?"numeric":"text")).ToArray();
// The revision hashes connection, path, name, geometry kind, definition query, spatial reference
// and field list, so changing any of them invalidates saved IDs and cursors.
using var store=fc.GetDatastore();var source=store.GetConnectionString()+"|"+(layer.GetPath()?.ToString()??fc.GetName())+"|"+fc.GetName()+"|"+kind+"|"+Query(layer)+"|"+spatialReference.ToJson()+"|"+JsonSerializer.Serialize(fields);var rev=Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source))).ToLowerInvariant();
// Count honours the definition query and is 0 when includeCount is false.
return new(layer.URI,layer.Name,kind,rev,fields,includeCount?fc.GetCount(new QueryFilter{WhereClause=Query(layer)}):0);}
internal sealed record Field(string Name,string Alias,string ValueKind);
/// <summary>
/// Count is zero for descriptions built only for revision checking.
/// </summary>
internal sealed record Description(string Id,string Name,string GeometryKind,string SourceRevision,IReadOnlyList<Field> Fields,long Count);}
