/*
 * Builds the JSON Schema documents that describe the bridge's tool commands. Each tool is declared
 * by a compact field spec, which Tool turns into an input schema, plus a copy of the shared
 * OutputSchema whose "result" property gets a tool-specific description from ResultDescription.
 * Field supplies the schema for each input property, with fixed shapes for well-known names.
 * Commands is the published catalog, and DirectGpSchema reuses the same machinery for a bare
 * geoprocessing input shape. OutputSchema must be initialized before the fields that call Tool.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
namespace CyneTra.ArcGISNative;
public static class ArcGisBridgeTools {
 /// <summary>
 /// Parses the field spec: tokens are separated by spaces, and each token is name[?][:type]. A
 /// trailing "?" marks the field optional; otherwise the name goes into the required list in spec
 /// order. For example, "layerRef:string durationSeconds?:number" yields properties layerRef
 /// {type:string} and durationSeconds {type:number}, with required ["layerRef"]. A token without
 /// ":" passes a null type to Field. A repeated name keeps the later schema, but a required name is
 /// listed twice.
 /// </summary>
 static ArcGisBridgeTool Tool(string name,string description,string fields){var props=new Dictionary<string,object?>();var req=new List<string>();foreach(var raw in fields.Split(' ',StringSplitOptions.RemoveEmptyEntries)){var p=raw.Split(':');bool opt=p[0].EndsWith("?",StringComparison.Ordinal);var n=p[0].TrimEnd('?');props[n]=Field(n,p.Length>1?p[1]:null);if(!opt)req.Add(n);}
 // JsonElement is read-only, so the shared output schema is copied by round-tripping through
 // dictionaries. Only "result" is replaced, and each tool gets its own copy while OutputSchema
 // stays unchanged. If OutputSchema were still default here, GetRawText would throw.
 var outer=JsonSerializer.Deserialize<Dictionary<string,JsonElement>>(OutputSchema.GetRawText())!;var inner=JsonSerializer.Deserialize<Dictionary<string,JsonElement>>(outer["properties"].GetRawText())!;inner["result"]=JsonSerializer.SerializeToElement(new{description=ResultDescription(name)});outer["properties"]=JsonSerializer.SerializeToElement(inner);
 // additionalProperties=false makes the input schema reject any argument not named in the spec.
 return new(name,description,JsonSerializer.SerializeToElement(new{type="object",properties=props,required=req,additionalProperties=false}),JsonSerializer.SerializeToElement(outer));}
 /// <summary>
 /// Maps a tool name to the description placed on the output schema's "result" property. The "" arm
 /// serves the unnamed tool built for DirectGpSchema. Any name without its own arm, such as the
 /// setter and removal commands, falls to the default text describing null on void completion and
 /// the nativeException shape.
 /// </summary>
 static string ResultDescription(string name)=>name switch{
 "list_maps"=>"Page {total,offset,limit,hasMore,nextOffset,items:[{mapRef,name,type}]} from native project maps.",
 "list_layers" or "find_broken_data_sources"=>"Page {total,offset,limit,hasMore,nextOffset,items:[{layerRef,mapRef,name,kind,visible,connectionStatus}]}.",
 "get_layer_info"=>"{member,definition,fields}. definition is native CIM; fields carry name, aliasName, type, length and isNullable.",
 "add_layer" or "add_web_layer" or "duplicate_layer" or "create_group_layer"=>"{layerRef} identifying the native returned layer.",
 "get_layer_symbology"=>"{renderer,definition} containing native CIM JSON.",
 "list_color_ramps"=>"Page of {styleRef,name,styleName,ramp}; ramp is native CIM JSON.",
 "zoom_to_layer"=>"{navigationCompleted}: the native navigation Boolean, without extent/effect assertions.",
 "list_layouts"=>"Page of {layoutRef,name,width,height,units} from native layouts.",
 "get_layout_info"=>"{layout,elements,series}. Elements page native references, names, kinds, visibility, geometry, mapRef and CIM definition. Series carries kind, enabled, pageCount and currentPageNumber.",
 "create_layout"=>"{layoutRef} identifying the native returned layout.",
 "delete_layout"=>"The Boolean returned by native Project.RemoveItem.",
 "add_map_frame"=>"{frameRef} identifying the native returned frame.",
 "add_layout_text" or "add_layout_picture" or "add_layout_legend" or "add_layout_scale_bar" or "add_layout_north_arrow"=>"{elementRef} identifying the native returned element.",
 "list_layout_styles"=>"Page of {styleRef,name,kind,styleName} from native project style items.",
 "export_layout" or "export_map_series"=>"{path} supplied to the native export call. No file-content or exported-page-count guarantee.",
 "check_extension"=>"{extension,available,checkedOut} from the SDK license information API.",
 "preview_layout"=>"null after native rendering; PNG bytes are separate MCP image content. Delivery/cleanup errors remain separate.",
 "run_geoprocessing_tool" or "run_python_toolbox_tool" or ""=>"null; GP results are relayed in native.",
 _=>"null on native void completion. Native exceptions carry nativeException:{type,message,hresult}; no postcondition is inferred."};
 /// <summary>
 /// Chooses a property schema by field name first, so the spec's type is ignored for the fixed
 /// names. For example, "offset:integer" and "offset" both give an integer with minimum 0 and
 /// default 0, and limit is bounded to 1..2047 with default 100. For the
 /// parameters/args/environments arm, the spec type is copied in beside a shared description. Any
 /// other name gets {type} from the spec, or an empty schema {} accepting any value when no type
 /// was given.
 /// </summary>
 static object Field(string name,string?type)=>name switch{
 "offset"=>new{type="integer",minimum=0,@default=0},
 "limit"=>new{type="integer",minimum=1,maximum=2047,@default=100},
 "box"=>new{type="object",description="Rectangle in native page units, anchored at the lower left.",properties=new{x=new{type="number"},y=new{type="number"},width=new{type="number"},height=new{type="number"}},required=new[]{"x","y","width","height"},additionalProperties=false},
 "extent"=>new{type="object",description="Native extent coordinates. wkid is optional; omission uses the frame map spatial reference.",properties=new{xmin=new{type="number"},ymin=new{type="number"},xmax=new{type="number"},ymax=new{type="number"},wkid=new{type="integer"}},required=new[]{"xmin","ymin","xmax","ymax"},additionalProperties=false},
 "patch"=>new{type="object",description="Element values in the existing native page units.",properties=new{name=new{type="string"},text=new{type="string"},visible=new{type="boolean"},x=new{type="number"},y=new{type="number"},width=new{type="number"},height=new{type="number"}},additionalProperties=false},
 "renderer" or "connection"=>new{type="object",description="Native CIM JSON, including its type field. Read native definitions for the current values; GIS interprets its contents.",additionalProperties=true},
 "layerRefs" or "memberRefs"=>new{type="array",items=new{type="string"}},
 "classes"=>new{type="array",description="Native CIMLabelClass objects.",items=new{type="object",additionalProperties=true}},
 "parameters" or "args" or "environments"=>new{type,description="Native values: scalars/null, multivalue arrays, nested value-table rows, {ref} live targets, {value,units}, {wkid}, {wkt}, or extent objects. Omitted named values remain empty slots; paths and native strings are passed through."},
 _=>type is null?new{}:(object)new{type}};
 /// <summary>
 /// Shared envelope for every command's output. The required list covers tool, outcome, native,
 /// result and bridgeError, but native and bridgeError also allow null, so callers test for null
 /// rather than for absence. The field is declared before DirectGpSchema and Commands because
 /// static initializers run in textual order and Tool reads this value.
 /// </summary>
 public static readonly JsonElement OutputSchema=JsonSerializer.SerializeToElement(new{type="object",description="Native GIS outcome and values. bridgeError is separate from native failure.",properties=new{tool=new{type="string"},outcome=new{type="string",@enum=new[]{"succeeded","failed","cancelled","bridgeFailed"}},approvalRequired=new{type="boolean",description="When true, native.messages are delivered through get_gis_operation_messages, with explicit retention limits."},native=new{type=new[]{"object","null"},properties=new{isFailed=new{type="boolean"},isCanceled=new{type="boolean"},errorCode=new{type="integer"},hasMessages=new{type="boolean"},returnValue=new{type=new[]{"string","null"}},values=new{type=new[]{"array","null"},items=new{type="string"}},messages=new{type=new[]{"array","null"},items=new{type="object",properties=new{type=new{type="integer"},errorCode=new{type="integer"},text=new{type="string"}}}}},description="ArcGIS GP terminal fields; null for SDK operations. Null payload fields on delivery failure mean unavailable/undelivered, not empty native results."},result=new{description="SDK return value, observations or native exception. A completed void SDK call returns null; no effect guarantee."},bridgeError=new{type=new[]{"object","null"},properties=new{code=new{type="string"},reason=new{type="string"},retryable=new{type="string"}},description="Conversion, resolution, invocation or delivery failure; native facts are retained when available."}},required=new[]{"tool","outcome","native","result","bridgeError"}});
 /// <summary>
 /// Builds a tool with an empty name and description only to take its input schema. This is the
 /// field set of run_geoprocessing_tool without the tool name, and all fields are optional, so an
 /// empty object validates. The output schema built alongside it is discarded.
 /// </summary>
 public static readonly JsonElement DirectGpSchema=Tool("","","parameters?:object args?:array environments?:object addToMap?:boolean overwrite?:boolean").InputSchema;
 /// <summary>
 /// Catalog of published commands in declaration order. A name here receives a specific result
 /// description only if ResultDescription has a matching arm; otherwise it gets the default text.
 /// Each spec's field names also decide, through Field, whether a fixed schema such as box, extent
 /// or patch is used.
 /// </summary>
 public static readonly IReadOnlyList<ArcGisBridgeTool> Commands=new[]{
 Tool("list_maps","Page native project maps and target references.","offset?:integer limit?:integer"),Tool("list_layers","List layers and tables in a map; omit mapRef for the active map.","mapRef?:string offset?:integer limit?:integer"),Tool("get_layer_info","Read a map member's native definition and fields.","layerRef:string"),Tool("find_broken_data_sources","List layers and tables whose native connection status is Broken.","mapRef?:string offset?:integer limit?:integer"),Tool("rename_layer","Call the native map-member name setter.","layerRef:string name:string"),Tool("add_layer","Create a layer from a caller-supplied source URI or path.","mapRef:string source:string parentRef?:string index?:integer name?:string"),Tool("add_web_layer","Create a layer from a caller-supplied service URI.","mapRef:string source:string parentRef?:string index?:integer name?:string"),Tool("remove_layer","Remove a layer or table from its native container.","layerRef:string"),Tool("duplicate_layer","Copy a native layer into a map or group.","layerRef:string parentRef?:string index?:integer name?:string"),Tool("set_layer_visibility","Call native visibility setters on explicit references.","layerRefs:array visible:boolean"),Tool("set_layer_transparency","Call the native transparency setter.","layerRef:string percent:number"),Tool("set_layer_scale_range","Call native scale setters for supplied values.","layerRef:string minScale?:number maxScale?:number"),Tool("set_definition_query","Pass SQL directly to the native definition-query setter.","layerRef:string query:string"),Tool("move_layer","Move a layer through the native map API.","layerRef:string parentRef:string index:integer"),Tool("create_group_layer","Create a group and move supplied member references through the native API.","mapRef:string name:string parentRef?:string index?:integer memberRefs?:array"),Tool("set_basemap","Pass a basemap name or discovered map reference to the native API.","mapRef:string basemap:string"),Tool("update_layer_data_source","Pass a caller-supplied CIM data connection to the native API.","layerRef:string connection:object"),Tool("get_layer_symbology","Read the native renderer and label definitions as CIM JSON.","layerRef:string"),Tool("set_layer_renderer","Convert supplied CIM JSON and call the native renderer setter.","layerRef:string renderer:object"),Tool("set_layer_labeling","Convert supplied CIM label classes and call native labeling setters.","layerRef:string enabled:boolean classes?:array"),Tool("list_color_ramps","Read native project style color ramps.","query?:string offset?:integer limit?:integer"),Tool("zoom_to_layer","Relay the native navigation completion Boolean.","layerRef:string durationSeconds?:number"),Tool("list_layouts","Read project layouts and page metadata.","offset?:integer limit?:integer"),Tool("get_layout_info","Read layout page, elements and native map series metadata.","layoutRef:string offset?:integer limit?:integer"),Tool("create_layout","Create a native layout from page dimensions and units.","name:string width:number height:number units?:string"),Tool("delete_layout","Relay the native project-item removal Boolean.","layoutRef:string"),Tool("add_map_frame","Create a native frame for the referenced map.","layoutRef:string mapRef:string name:string box:object"),Tool("set_map_frame_extent","Pass extent, layer or camera scale to native frame setters.","frameRef:string layerRef?:string extent?:object scale?:number"),Tool("add_layout_text","Create native point text from the supplied font and text.","layoutRef:string name:string text:string x:number y:number font?:string fontSize?:number bold?:boolean"),Tool("add_layout_legend","Create a native map surround linked to the referenced frame.","layoutRef:string frameRef:string name:string box:object styleRef?:string"),Tool("add_layout_scale_bar","Create a native map surround linked to the referenced frame.","layoutRef:string frameRef:string name:string box:object styleRef?:string"),Tool("add_layout_north_arrow","Create a native map surround linked to the referenced frame.","layoutRef:string frameRef:string name:string box:object styleRef?:string"),Tool("list_layout_styles","Read native project legend, scale bar and north arrow style items.","offset?:integer limit?:integer"),Tool("add_layout_picture","Create a native picture from a caller-supplied image path.","layoutRef:string name:string path:string box:object"),Tool("set_layout_element","Call native setters for supplied element properties.","elementRef:string patch:object"),Tool("delete_layout_element","Call native element deletion.","elementRef:string"),Tool("export_layout","Call native export and return the output path.","layoutRef:string path:string dpi?:integer"),Tool("export_map_series","Call native map series PDF export with the supplied page range.","layoutRef:string path:string dpi?:integer pages?:string"),Tool("preview_layout","Render a temporary PNG and deliver it as MCP image content.","layoutRef:string dpi?:integer"),
 Tool("run_geoprocessing_tool","Invoke GIS with named parameters or positional args. Environments and options are caller supplied.","tool:string parameters?:object args?:array environments?:object addToMap?:boolean overwrite?:boolean"),Tool("run_python_toolbox_tool","Invoke a native toolbox path and tool using positional args.","toolboxPath:string tool:string args:array environments?:object addToMap?:boolean overwrite?:boolean"),Tool("check_extension","Read native extension license state.","extension:string")};
}
