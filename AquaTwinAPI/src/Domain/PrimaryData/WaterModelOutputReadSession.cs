/*
 * Serves read requests for saved hydraulic results of the active water project as rows. Open
 * resolves the scenario, and OpenFiles maps argument, I/O and overflow failures to ReadResult
 * values. The constructor holds both scenario files open for reading, checks the binary result
 * file's header and epilogue, and matches the model snapshot's asset indexes to its ID tables. It
 * then turns the arguments into an asset list, a step window and a field list, and builds the
 * metadata. ReadRows may run once per session: it calls the native reader once per step, or once
 * in summary mode, and yields one row per asset. ReadPage opens a session, takes one page of rows
 * and disposes the session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using AquaTwinAPI.ApiSurface.Read;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;

namespace AquaTwinAPI.Domain.PrimaryData;

// Streams only requested saved water-output columns.
internal sealed class WaterModelOutputReadSession : IRowReadSession
{
    /// <summary>
    /// Output and Summary are delegates that read the asset's property each time they are called,
    /// so each call sees what the latest native read stored on that asset rather than a value
    /// captured when the list was built.
    /// </summary>
    sealed record OutputAsset(string Id,int Index,Func<List<Dictionary<string,float>>> Output,Func<double[]?> Summary);
    sealed record OutputHeader(int StartSeconds,int StepSeconds,int DurationSeconds,int PeriodCount,int ErrorCode,
        FlowUnit FlowUnit,PressureUnit PressureUnit,string QualityUnit,string[] NodeIds,string[] LinkIds)
    {
        /// <summary>
        /// Time of the final saved period; for example StartSeconds 0, StepSeconds 3600 and
        /// PeriodCount 25 give 0+24*3600=86400.
        /// </summary>
        public int LastSeconds => StartSeconds+((PeriodCount-1)*StepSeconds);
    }
    /// <summary>
    /// Expected as the first header integer and again as the last integer of the file.
    /// </summary>
    const int Magic=516114521;
    /// <summary>
    /// Both streams stay open with FileShare.Read for the whole session, so other handles that ask
    /// for write access fail while rows are streamed and after the SHA-256 fingerprints are taken.
    /// </summary>
    readonly FileStream _outputPin,_modelPin;readonly WaterModelInfo _model;readonly List<OutputAsset> _assets;OutputHeader Header{get;}
    readonly string[] _fields;readonly Dictionary<string,int> _summaryIndexes;readonly string _outputPath;
    /// <summary>
    /// Set by the first enumeration of ReadRows so that a second enumeration throws instead of
    /// reading the files again.
    /// </summary>
    readonly int _firstStep,_lastStep;readonly bool _summary;bool _enumerated;
    public long TotalRows{get;}public object Metadata{get;}
    /// <summary>
    /// Runs all argument checks and file checks up front, so a session that constructs has a fixed
    /// asset list, step window and field list, and a known TotalRows.
    /// </summary>
    WaterModelOutputReadSession(string scenarioName,string modelPath,string outputPath,JsonElement arguments,CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        string assetTypeValue=RequiredString(arguments,"assetType");
        // Only these six types are mapped by GetAssets and OutputFields; any other parsed value is
        // rejected here with a diagnostic that points at arguments.assetType.
        if(!Enum.TryParse(assetTypeValue,true,out WaterAssetType type)||type is not(WaterAssetType.Junction or WaterAssetType.Tank or WaterAssetType.Reservoir
           or WaterAssetType.Pipe or WaterAssetType.Pump or WaterAssetType.Valve)) throw DigitalTwinRowsArguments.Invalid("invalidValue","arguments.assetType","Junction, Tank, Reservoir, Pipe, Pump or Valve",arguments.GetProperty("assetType"),"Saved water output supports Junction, Tank, Reservoir, Pipe, Pump and Valve.");
        // A filters property is tolerated only as an empty array; any other kind of value, or any
        // non-empty array, is rejected.
        if(arguments.TryGetProperty("filters",out JsonElement filters)&&(filters.ValueKind!=JsonValueKind.Array||filters.GetArrayLength()!=0))
            throw new ArgumentException("Saved-output mode accepts assetId or assetIds; apply result-value filters in the analysis tool.");
        if(arguments.TryGetProperty("outputOnly",out JsonElement x)&&x.ValueKind!=JsonValueKind.True) throw new ArgumentException("timeRange requires outputOnly:true when outputOnly is supplied.");
        // The output file is opened before the model file, and the nested catch blocks dispose
        // whichever streams are already open if a later step throws.
        _outputPath=outputPath;_outputPin=new(outputPath,FileMode.Open,FileAccess.Read,FileShare.Read);
        try
        {
            _modelPin=new(modelPath,FileMode.Open,FileAccess.Read,FileShare.Read);
            try
            {
                Header=ReadHeader(_outputPin);_model=WaterModelInfo.ReadData(modelPath)??throw new InvalidDataException("The saved model.run snapshot could not be read.");
                _assets=GetAssets(_model,type);
                // All node types, and below all link types, are checked whatever assetType was
                // requested, so a mismatch anywhere in the snapshot fails the session.
                ValidateAssetIndexes(GetAssets(_model,WaterAssetType.Junction).Concat(GetAssets(_model,WaterAssetType.Tank)).Concat(GetAssets(_model,WaterAssetType.Reservoir)).ToList(),Header.NodeIds);
                ValidateAssetIndexes(GetAssets(_model,WaterAssetType.Pipe).Concat(GetAssets(_model,WaterAssetType.Pump)).Concat(GetAssets(_model,WaterAssetType.Valve)).ToList(),Header.LinkIds);
                string[]? assetIds=OptionalStrings(arguments,"assetIds");
                string? assetId=OptionalString(arguments,"assetId");if(assetId is not null&&assetIds is not null)throw new ArgumentException("Specify assetId or assetIds, not both.");if(assetId is not null)assetIds=new[]{assetId};
                // Matching is ordinal, and duplicate IDs in the request collapse. The diagnostic
                // points at the first failing array index and lists at most 20 missing IDs. The
                // kept assets stay in model order, not request order.
                if(assetIds is not null){var selected=new HashSet<string>(assetIds,StringComparer.Ordinal);var available=_assets.Select(asset=>asset.Id).ToHashSet(StringComparer.Ordinal);var missing=selected.Where(value=>!available.Contains(value)).ToArray();if(missing.Length!=0){int failed=Array.FindIndex(assetIds,value=>!available.Contains(value));string path=assetId is not null?"arguments.assetId":$"arguments.assetIds[{failed}]";var failedValue=assetId is not null?arguments.GetProperty("assetId"):arguments.GetProperty("assetIds")[failed];throw DigitalTwinRowsArguments.Invalid("invalidValue",path,"IDs present in the saved model snapshot",failedValue,"Assets have no saved output: "+string.Join(", ",missing.Take(20)));}_assets=_assets.Where(asset=>selected.Contains(asset.Id)).ToList();}
                // An absent timeRange leaves time as default(JsonElement), whose ValueKind is
                // Undefined; the later checks rely on that kind.
                if(!arguments.TryGetProperty("timeRange",out JsonElement time))time=default;JsonValueKind timeKind=time.ValueKind;if(timeKind is not(JsonValueKind.Undefined or JsonValueKind.Object)) throw new ArgumentException("timeRange must be an object.");
                string? mode=time.ValueKind==JsonValueKind.Object?OptionalString(time,"mode"):null;
                _summary=string.Equals(mode,"summary",StringComparison.OrdinalIgnoreCase);
                if(mode is not null&&!_summary&&!string.Equals(mode,"allSaved",StringComparison.OrdinalIgnoreCase)&&!string.Equals(mode,"range",StringComparison.OrdinalIgnoreCase))throw new ArgumentException("timeRange.mode must be allSaved, range or summary.");
                if(time.ValueKind==JsonValueKind.Object&&arguments.TryGetProperty("timeStep",out _))throw new ArgumentException("Specify timeRange or timeStep, not both.");
                if(_summary&&(time.TryGetProperty("startSeconds",out _)||time.TryGetProperty("endSeconds",out _))) throw new ArgumentException("Summary mode summarizes all saved reporting periods; time bounds are not supported.");
                // With no timeRange and no timeStep, and always in summary mode, the window covers
                // every saved period.
                _firstStep=0;_lastStep=Header.PeriodCount-1;
                if(!_summary)
                {
                    if(time.ValueKind==JsonValueKind.Object)
                    {
                        // Missing bounds default to the horizon endpoints, so a range with only
                        // endSeconds starts at the first saved period.
                        int startSeconds=OptionalInt(time,"startSeconds")??Header.StartSeconds;
                        int endSeconds=OptionalInt(time,"endSeconds")??Header.LastSeconds;
                        // allSaved accepts bounds only if they equal the endpoints, and the error
                        // names startSeconds first when both differ.
                        if(string.Equals(mode,"allSaved",StringComparison.OrdinalIgnoreCase)&&(startSeconds!=Header.StartSeconds||endSeconds!=Header.LastSeconds))
                        {
                            string edge=startSeconds!=Header.StartSeconds?"startSeconds":"endSeconds";
                            throw DigitalTwinRowsArguments.Invalid("invalidValue",$"arguments.timeRange.{edge}","saved horizon endpoint in allSaved mode",time.GetProperty(edge),"Use mode:range when selecting time bounds.");
                        }
                        // An absent bound leaves its JsonElement as default; it is only used as
                        // the diagnostic value if ToStep rejects the defaulted time.
                        time.TryGetProperty("startSeconds",out JsonElement startValue);time.TryGetProperty("endSeconds",out JsonElement endValue);
                        _firstStep=ToStep(startSeconds,Header,"arguments.timeRange.startSeconds",startValue);_lastStep=ToStep(endSeconds,Header,"arguments.timeRange.endSeconds",endValue);
                    }
                    else if(OptionalInt(arguments,"timeStep")is int step)
                    {
                        // timeStep is a zero-based period index, not seconds; with PeriodCount 25
                        // the valid values are 0 to 24.
                        if(step<0||step>=Header.PeriodCount)throw DigitalTwinRowsArguments.Invalid("invalidValue","arguments.timeStep",$"saved step index from 0 to {Header.PeriodCount-1}",arguments.GetProperty("timeStep"),"timeStep is outside the saved reporting periods.");
                        _firstStep=_lastStep=step;
                    }
                }
                // Reached when a range has startSeconds later than endSeconds, for example 7200 to
                // 3600, which maps to steps 2 and 1.
                if(_firstStep>_lastStep)throw DigitalTwinRowsArguments.Invalid("invalidValue","arguments.timeRange","startSeconds <= endSeconds",time,"startSeconds must not exceed endSeconds.");
                _summaryIndexes=SummaryFields(type);
                string[] availableFields=_summary?_summaryIndexes.Keys.ToArray():OutputFields(type);
                // Key names such as assetId are dropped silently. Each other name is matched
                // case-insensitively and replaced by its canonical spelling, so "pressure" becomes
                // "Pressure". Duplicates are then removed.
                _fields=(OptionalStrings(arguments,"fields")??availableFields).Select((field,index)=>(field,index))
                    .Where(item=>!IsKey(item.field)).Select(item=>availableFields.FirstOrDefault(candidate=>string.Equals(candidate,item.field,StringComparison.OrdinalIgnoreCase))
                    ??throw DigitalTwinRowsArguments.Invalid("invalidValue",$"arguments.fields[{item.index}]","output field available for this saved asset type/mode",arguments.GetProperty("fields")[item.index],
                        $"Output field '{item.field}' is not available for {type} in this mode. Available fields: {string.Join(", ",availableFields)}.")).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
                if(_fields.Length==0)throw DigitalTwinRowsArguments.Invalid("empty","arguments.fields","at least one output field",arguments.GetProperty("fields"),"Select at least one output field.");
                // For example, 10 assets over steps 2 to 5 give 10*4=40 rows; a summary gives 10.
                // An overflow surfaces as OverflowException, which OpenFiles turns into NotReady.
                TotalRows=checked((long)_assets.Count*(_summary?1:_lastStep-_firstStep+1));
                // A nonzero engine code read from the epilogue does not block reading; it only
                // adds a warning to the metadata.
                var warnings=Header.ErrorCode!=0?new List<string>{$"Saved native results report engine code {Header.ErrorCode}; inspect the scenario report before interpreting the outputs."}:new List<string>();
                // The export times come from the step indexes: StartSeconds 0, StepSeconds 3600
                // and steps 2..5 give 7200..18000. Fingerprint hashes each pinned stream and
                // resets its position to 0.
                Metadata=new SavedWaterOutputMetadata{ScenarioName=scenarioName,AssetType=type.ToString(),Mode=_summary?"summary":"timeSeries",AssetCount=_assets.Count,TotalRows=TotalRows,
                    ReportStartSeconds=Header.StartSeconds,ReportStepSeconds=Header.StepSeconds,
                    DurationSeconds=Header.DurationSeconds,SavedPeriodCount=Header.PeriodCount,
                    ExportFirstTimeSeconds=Header.StartSeconds+(_firstStep*Header.StepSeconds),ExportLastTimeSeconds=Header.StartSeconds+(_lastStep*Header.StepSeconds),
                    ExportPeriodCount=_summary?0:_lastStep-_firstStep+1,EngineCode=Header.ErrorCode,OutputPath=outputPath,OutputByteLength=_outputPin.Length,
                    OutputSha256=Fingerprint(_outputPin),ModelRunPath=modelPath,ModelRunSha256=Fingerprint(_modelPin),KeyFields=_summary?new[]{"assetId"}:new[]{"assetId","timeSeconds"},
                    Fields=_fields.Select(field=>new SavedOutputField(field,"number",Unit(field,Header),_summary?"WaterModelInfo.ReadOutputSummary":"WaterModelInfo.ReadOutputBinary")).ToList(),Warnings=warnings};
                cancellationToken.ThrowIfCancellationRequested();
            }catch{_modelPin.Dispose();throw;}
        }catch{_outputPin.Dispose();throw;}
    }
    /// <summary>
    /// True only for the exact ordinal capability ID when DigitalTwinRowsArguments judges the
    /// arguments to be a saved-output request.
    /// </summary>
    public static bool IsSavedOutputRequest(ReadRequest request)=>string.Equals(request.CapabilityId,"asset.digitalTwin.rows.read",StringComparison.Ordinal)&&DigitalTwinRowsArguments.IsSaved(request.Arguments);
    /// <summary>
    /// Argument errors become InvalidRequest results. A project that is not a water project, or a
    /// scenario that is not registered, becomes NotReady rather than an exception.
    /// </summary>
    public static ReadResult Open(ReadRequest request){try{var invalid=DigitalTwinRowsArguments.Validate(request.Arguments);if(invalid is not null)return ReadResult.InvalidRequest(request.CapabilityId,invalid.Message,invalid);
        string domain=OptionalString(request.Arguments,"assetDomain")??"water";if(!string.Equals(domain,"water",StringComparison.OrdinalIgnoreCase))throw DigitalTwinRowsArguments.Invalid("invalidValue","arguments.assetDomain","water",request.Arguments.GetProperty("assetDomain"),"Saved-output streaming currently supports water hydraulic results.");
        var service=CyneTra.Application.AssetService.GetInstance();if(service?.AssetRegInfo?.AssetCategory!=AssetCategory.Water)return ReadResult.NotReady(null,Provenance(),"An active water project is required.");
        // The scenario comes from scenarioName, then scenario, then the active scenario, and blank
        // falls back to "Base". Only a non-blank name given by the caller is trimmed; the active
        // scenario name is used as is.
        string name=OptionalString(request.Arguments,"scenarioName")??OptionalString(request.Arguments,"scenario")??service.AssetRegInfo.ActiveScenario;
        if(string.IsNullOrWhiteSpace(name))name="Base";
        // Rejects "." and ".." and any character invalid in a file name, so the name cannot step
        // outside the scenario folder. When neither argument was given, the fallback name was bad
        // and a plain ArgumentException is thrown.
        if(name is "."or".."||name.IndexOfAny(Path.GetInvalidFileNameChars())>=0){if(!request.Arguments.TryGetProperty("scenarioName",out _)&&!request.Arguments.TryGetProperty("scenario",out _))throw new ArgumentException("scenarioName must be a registered scenario name, not a file path.");string parameter=request.Arguments.TryGetProperty("scenarioName",out _)?"scenarioName":"scenario";throw DigitalTwinRowsArguments.Invalid("invalidValue","arguments."+parameter,"registered scenario name without path characters",request.Arguments.TryGetProperty(parameter,out var bad)?bad:default,"scenarioName must be a registered scenario name, not a file path.");}
        var scenario=service.GetScenarioInfo(name);if(scenario is null)return ReadResult.NotReady(null,Provenance(),"The requested scenario does not exist.");
        return OpenFiles(request,name,service.GetModelRunPath(name,false),service.GetModelOutputPath(name,"",false));
    }catch(ArgumentException exception){return InvalidResult(request,exception);}}
    /// <summary>
    /// Arguments are validated again here because this entry point can be called directly with
    /// explicit paths. Missing or corrupt files map to NotReady, and argument errors map to
    /// InvalidRequest.
    /// </summary>
    internal static ReadResult OpenFiles(ReadRequest request,string scenarioName,string modelPath,string outputPath){try{request.CancellationToken.ThrowIfCancellationRequested();
        var invalid=DigitalTwinRowsArguments.Validate(request.Arguments);if(invalid is not null)return ReadResult.InvalidRequest(request.CapabilityId,invalid.Message,invalid);
        return ReadResult.Success(new WaterModelOutputReadSession(scenarioName,modelPath,outputPath,request.Arguments,request.CancellationToken),Provenance());
    }catch(ArgumentException exception){return InvalidResult(request,exception);}catch(InvalidDataException exception){return ReadResult.NotReady(null,Provenance(),"Saved model outputs are unavailable or incomplete: "+exception.Message);}
        catch(IOException exception){return ReadResult.NotReady(null,Provenance(),"Saved model outputs are unavailable or incomplete: "+exception.Message);}catch(UnauthorizedAccessException exception){return ReadResult.NotReady(null,Provenance(),exception.Message);}catch(OverflowException){return ReadResult.NotReady(null,Provenance(),"Saved output dimensions exceed supported bounds.");}}
    /// <summary>
    /// The session is always disposed, so the file handles are released before the page result is
    /// returned.
    /// </summary>
    internal static ReadResult ReadPage(ReadRequest request)
    {
        ReadResult ready=Open(request);if(ready.Payload is not IRowReadSession session)return ready;
        using(session)
        {
            // Skip and Take run over the lazy iterator, so native reads stop once offset+limit
            // rows exist, but every row before the offset is still read. hasMore compares against
            // TotalRows: with offset 100, 40 rows returned and 150 total, it is true.
            try{int offset=OptionalInt(request.Arguments,"offset")??0,limit=OptionalInt(request.Arguments,"limit")??100;if(offset<0||limit is<1 or>1000)throw DigitalTwinRowsArguments.Invalid("invalidValue",offset<0?"arguments.offset":"arguments.limit",offset<0?"integer >=0":"integer from 1 to 1000",request.Arguments.GetProperty(offset<0?"offset":"limit"),"Saved-output preview requires offset >= 0 and limit between 1 and 1000.");var rows=session.ReadRows(request.CancellationToken).Skip(offset).Take(limit).ToList();return ReadResult.Success(new{savedOutput=true,offset,limit,returnedRowCount=rows.Count,session.TotalRows,hasMore=(long)offset+rows.Count<session.TotalRows,session.Metadata,rows},Provenance());}
            catch(ArgumentException exception){return InvalidResult(request,exception);}catch(InvalidDataException exception){return ReadResult.NotReady(null,Provenance(),exception.Message);}catch(IOException exception){return ReadResult.NotReady(null,Provenance(),exception.Message);}
        }
    }
    /// <summary>
    /// As an iterator, nothing runs, not even the single-use check, until the first MoveNext. Each
    /// yielded row is a new dictionary with keys first and then fields in the order of _fields.
    /// </summary>
    public IEnumerable<IReadOnlyDictionary<string,object?>> ReadRows(CancellationToken cancellationToken)
    {
        if(_enumerated)throw new InvalidOperationException("Saved-output sessions may be enumerated only once.");_enumerated=true;if(_assets.Count==0)yield break;
        if(_summary)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // One native call loads the summaries for the whole model, and each asset's Summary
            // delegate then reads its slice. A false return or any nonblank error text fails the
            // enumeration.
            string error=string.Empty;if(!_model.ReadOutputSummary(_outputPath,ref error,15,15,null,-1,-1)||!string.IsNullOrWhiteSpace(error))
                throw new InvalidDataException("Native summary read failed: "+error);
            foreach(OutputAsset asset in _assets)
            {
                cancellationToken.ThrowIfCancellationRequested();var values=asset.Summary();var row=new Dictionary<string,object?>{["assetId"]=asset.Id};
                foreach(string field in _fields)
                {
                    int index=_summaryIndexes[field];
                    // A summary array that is null, too short for the field's index, or holding
                    // NaN or infinity throws rather than yielding a partial row.
                    if(values is null||index>=values.Length||!double.IsFinite(values[index]))throw new InvalidDataException($"Saved summary '{field}' is missing for asset '{asset.Id}'.");
                    row[field]=values[index];
                }
                yield return row;
            }
            yield break;
        }
        // Steps are read in ascending order, and each native call loads the values for one period
        // before that period's rows are built.
        for(int step=_firstStep;step<=_lastStep;step++)
        {
            cancellationToken.ThrowIfCancellationRequested();string error=string.Empty;
            if(!_model.ReadOutputBinary(_outputPath,step,ref error,15,15,null)||!string.IsNullOrWhiteSpace(error))throw new InvalidDataException("Native output read failed: "+error);
            foreach(OutputAsset asset in _assets)
            {
                cancellationToken.ThrowIfCancellationRequested();var values=asset.Output();
                // Exactly one entry is required per asset for the loaded step; zero or several
                // entries are treated as missing data.
                if(values is null||values.Count!=1)throw new InvalidDataException($"Saved output is missing for asset '{asset.Id}' at step {step}.");
                // For example, StartSeconds 0, StepSeconds 900 and step 4 give timeSeconds 3600.
                var row=new Dictionary<string,object?>{["assetId"]=asset.Id,["timeStep"]=step,["timeSeconds"]=Header.StartSeconds+(step*Header.StepSeconds)};
                foreach(string field in _fields)
                {
                    // Values stay float; a missing key or a non-finite value aborts the
                    // enumeration at this asset and step.
                    if(!values[0].TryGetValue(field,out float value)||!float.IsFinite(value))
                        throw new InvalidDataException($"Saved output '{field}' is missing for asset '{asset.Id}' at step {step}.");
                    row[field]=value;
                }
                yield return row;
            }
        }
    }
    /// <summary>
    /// The model stream is closed first, then the output stream.
    /// </summary>
    public void Dispose(){_modelPin.Dispose();_outputPin.Dispose();}
    /// <summary>
    /// Only active assets are listed. A null collection yields an empty list, which makes ReadRows
    /// yield nothing.
    /// </summary>
    static List<OutputAsset> GetAssets(WaterModelInfo model,WaterAssetType type)=>type switch
    {
        WaterAssetType.Junction=>model.Junctions?.Where(x=>x.Active).Select(x=>new OutputAsset(x.AssetId,x.NetworkIndex,()=>x.Output,()=>x.Summary)).ToList()??new(),
        WaterAssetType.Tank=>model.Tanks?.Where(x=>x.Active).Select(x=>new OutputAsset(x.AssetId,x.NetworkIndex,()=>x.Output,()=>x.Summary)).ToList()??new(),
        WaterAssetType.Reservoir=>model.Reservoirs?.Where(x=>x.Active).Select(x=>new OutputAsset(x.AssetId,x.NetworkIndex,()=>x.Output,()=>x.Summary)).ToList()??new(),
        WaterAssetType.Pipe=>model.Pipes?.Where(x=>x.Active).Select(x=>new OutputAsset(x.AssetId,x.NetworkIndex,()=>x.Output,()=>x.Summary)).ToList()??new(),
        WaterAssetType.Pump=>model.Pumps?.Where(x=>x.Active).Select(x=>new OutputAsset(x.AssetId,x.NetworkIndex,()=>x.Output,()=>x.Summary)).ToList()??new(),
        WaterAssetType.Valve=>model.Valves?.Where(x=>x.Active).Select(x=>new OutputAsset(x.AssetId,x.NetworkIndex,()=>x.Output,()=>x.Summary)).ToList()??new(),
        _=>throw new ArgumentException("Unsupported output asset type.")
    };
    /// <summary>
    /// Field names per type for time-series mode; the returned names are the keys looked up in each
    /// step's output dictionary.
    /// </summary>
    static string[] OutputFields(WaterAssetType type)=>type switch
    {
        WaterAssetType.Junction=>new[]{"Demand","Head","Pressure","Quality"},
        WaterAssetType.Tank=>new[]{"Flow","Head","Pressure","Quality","Level"},
        WaterAssetType.Reservoir=>new[]{"Flow","Head","Pressure","Quality"},
        WaterAssetType.Pipe=>new[]{"Flow","Velocity","Headloss","UnitHeadloss","Quality","Status","Pressure"},
        WaterAssetType.Pump=>new[]{"Flow","Headloss","Quality","Status","UpPress","DownPress","HeadGained"},
        WaterAssetType.Valve=>new[]{"Flow","Headloss","Quality","Status","UpPress","DownPress"},
        _=>Array.Empty<string>()
    };
    /// <summary>
    /// Node types omit Controls and link types omit Power. For Tank and Reservoir, names containing
    /// Demand are renamed to use Flow, while Junction keeps them. Lookups ignore case.
    /// </summary>
    static Dictionary<string,int> SummaryFields(WaterAssetType type)=>type is WaterAssetType.Junction or WaterAssetType.Tank or WaterAssetType.Reservoir
        ?Enum.GetValues<WaterNodeSumFldIndex>().Where(x=>x!=WaterNodeSumFldIndex.Controls)
            .ToDictionary(x=>type==WaterAssetType.Junction?x.ToString():x.ToString().Replace("Demand","Flow"),x=>(int)x,StringComparer.OrdinalIgnoreCase)
        :Enum.GetValues<WaterLinkSumFldIndex>().Where(x=>x!=WaterLinkSumFldIndex.Power).ToDictionary(x=>x.ToString(),x=>(int)x,StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Reads the fixed prologue, the trailing epilogue and the ID tables, and checks that the file
    /// length matches the exact size implied by the counts.
    /// </summary>
    static OutputHeader ReadHeader(FileStream stream)
    {
        // leaveOpen is true, so disposing the reader leaves the pinned stream usable for
        // fingerprinting.
        using var reader=new BinaryReader(stream,Encoding.UTF8,true);
        if(stream.Length<912L)throw new InvalidDataException("The native result file is too short.");
        int[] values=Enumerable.Range(0,15).Select(_=>reader.ReadInt32()).ToArray();
        // Counts must be non-negative, values[3] cannot exceed values[2], and values[5]+values[6]
        // cannot exceed values[4], summed in long to avoid overflow. The reporting step must be
        // positive, the duration must not precede the start, and both unit codes must be defined
        // enum values.
        bool valid=values[0]==Magic&&values[2]>=0&&values[3]>=0&&values[4]>=0&&values[5]>=0&&values[6]>=0&&values[3]<=values[2]&&(long)values[5]+values[6]<=values[4]
            &&values[12]>=0&&values[13]>0&&values[14]>=values[12]&&Enum.IsDefined(typeof(FlowUnit),values[9])&&Enum.IsDefined(typeof(PressureUnit),values[10]);
        if(!valid)throw new InvalidDataException("The native result header is invalid.");
        if(values[11]!=0)throw new InvalidDataException("Saved-output streaming requires individual reporting periods, not aggregated output statistics.");
        // For example, 100 nodes and 120 links give 1600+3840=5440 bytes per period.
        long nodeBytes=16L*values[2],linkBytes=32L*values[4],periodLength=nodeBytes+linkBytes;
        long metadataLength=884L+(36L*values[2])+(52L*values[4])+(8L*values[3])+(28L*values[5])+4;
        // Seek first, parse the epilogue, and validate the entire native bounds before any value-proportional output allocation.
        stream.Position=stream.Length-12;int periods=reader.ReadInt32(),epilogueError=reader.ReadInt32();int epilogueMagic=reader.ReadInt32();
        // The period count must equal the horizon divided by the step, plus one: start 0, step
        // 3600 and duration 86400 require 25. The checked product throws OverflowException on
        // overflow.
        if(periodLength==0||periods<=0||epilogueMagic!=Magic||epilogueError<0||periods!=((long)values[14]-values[12])/values[13]+1||metadataLength+checked(periodLength*periods)+28!=stream.Length)throw new InvalidDataException("The saved native output is incomplete or inconsistent with its reporting horizon.");
        // The 32 bytes at offset 852 are stored as QualityUnit; the node ID table follows at 884,
        // then the link ID table.
        stream.Position=852;string title=Encoding.UTF8.GetString(reader.ReadBytes(32)).TrimEnd('\0');
        string[] nodeIds=ReadIds(reader,values[2]),linkIds=ReadIds(reader,values[4]);
        return new OutputHeader(values[12],values[13],values[14],periods,epilogueError,(FlowUnit)values[9],(PressureUnit)values[10],title,nodeIds,linkIds);
    }
    /// <summary>
    /// Each ID is a fixed 32-byte slot with trailing NUL padding removed.
    /// </summary>
    static string[] ReadIds(BinaryReader reader,int count)=>Enumerable.Range(0,count).Select(_=>Encoding.UTF8.GetString(reader.ReadBytes(32)).TrimEnd('\0')).ToArray();
    /// <summary>
    /// NetworkIndex is one-based: an asset with index 3 must have its ID equal to ids[2]. Counts
    /// must match exactly, and empty or duplicate IDs fail.
    /// </summary>
    static void ValidateAssetIndexes(List<OutputAsset> assets,string[] ids)
    {
        if(assets.Count!=ids.Length)throw new InvalidDataException("The saved model.run snapshot does not cover every output asset.");
        var seen=new HashSet<string>(StringComparer.Ordinal);
        foreach(var asset in assets)if(string.IsNullOrEmpty(asset.Id)||!seen.Add(asset.Id)||asset.Index<1||asset.Index>ids.Length||!string.Equals(asset.Id,ids[asset.Index-1],StringComparison.Ordinal))
            throw new InvalidDataException("The saved model.run snapshot and output asset indexes do not match.");
    }
    /// <summary>
    /// Converts a time in seconds into a zero-based step. With start 0 and step 3600, 7200 gives
    /// step 2, while 7300 fails because it is not on the grid, as does any time outside the
    /// horizon.
    /// </summary>
    static int ToStep(int seconds,OutputHeader header,string path,JsonElement value)
    { if(seconds<header.StartSeconds||seconds>header.LastSeconds||(seconds-header.StartSeconds)%header.StepSeconds!=0)throw DigitalTwinRowsArguments.Invalid("invalidValue",path,$"saved reporting time in {header.StartSeconds}..{header.LastSeconds}, step {header.StepSeconds}",value,"Time bounds must match saved reporting times and lie within the saved horizon.");return(seconds-header.StartSeconds)/header.StepSeconds; }
    /// <summary>
    /// Summary prefixes Min, Max and Avg are removed first, so MaxPressure takes the unit of
    /// Pressure; fields with no match, such as Status, get null.
    /// </summary>
    static string? Unit(string field,OutputHeader header)
    {
        string metric=field.StartsWith("Min",StringComparison.Ordinal)||field.StartsWith("Max",StringComparison.Ordinal)||field.StartsWith("Avg",StringComparison.Ordinal)?field[3..]:field;
        // FlowUnit values below 5 take feet, all others take metres.
        string length=(int)header.FlowUnit<5?"ft":"m";
        return metric switch{"Demand" or "Flow"=>header.FlowUnit.ToString().ToLowerInvariant(),"Head" or "HeadGained" or "Headloss" or "Level"=>length,"Pressure" or "UpPress" or "DownPress"=>header.PressureUnit.ToString(),"Velocity"=>length+"/s","UnitHeadloss"=>length=="ft"?"ft/1000ft":"m/km","Quality"=>header.QualityUnit,_=>null};
    }
    /// <summary>
    /// Rewinds before and after hashing, so position-based readers of the same stream start at 0
    /// afterwards.
    /// </summary>
    static string Fingerprint(FileStream stream){stream.Position=0;using var sha=SHA256.Create();string value=Convert.ToHexString(sha.ComputeHash(stream)).ToLowerInvariant();stream.Position=0;return value;}
    static bool IsKey(string field)=>new[]{"assetId","timeStep","timeSeconds"}.Contains(field,StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Prefers the structured diagnostic attached by DigitalTwinRowsArguments and falls back to the
    /// exception message.
    /// </summary>
    static ReadResult InvalidResult(ReadRequest request,ArgumentException exception){var diagnostic=DigitalTwinRowsArguments.GetDiagnostic(exception);return ReadResult.InvalidRequest(request.CapabilityId,diagnostic?.Message??exception.Message,diagnostic);}
    static string RequiredString(JsonElement args,string key)=>OptionalString(args,key)??throw new ArgumentException(key+" is required.");
    /// <summary>
    /// Present but non-string or blank values throw: blank strings are reported as "empty" and
    /// other kinds as "wrongType". Returned values are trimmed.
    /// </summary>
    static string? OptionalString(JsonElement args,string key){if(!args.TryGetProperty(key,out var v))return null;if(v.ValueKind!=JsonValueKind.String||string.IsNullOrWhiteSpace(v.GetString()))throw DigitalTwinRowsArguments.Invalid(v.ValueKind==JsonValueKind.String?"empty":"wrongType","arguments."+key,"nonempty string",v,key+" must be a nonempty string.");return v.GetString()!.Trim();}
    /// <summary>
    /// Numbers that do not fit Int32, such as fractional values or values above 2147483647, are
    /// rejected as wrongType.
    /// </summary>
    static int? OptionalInt(JsonElement args,string key){if(!args.TryGetProperty(key,out var value))return null;if(value.ValueKind!=JsonValueKind.Number||!value.TryGetInt32(out int number))throw DigitalTwinRowsArguments.Invalid("wrongType","arguments."+key,"32-bit integer",value,key+" must be an integer.");return number;}
    /// <summary>
    /// Every element must be a non-blank string, and the diagnostic points at the first offending
    /// index; elements are trimmed.
    /// </summary>
    static string[]? OptionalStrings(JsonElement args,string key){if(!args.TryGetProperty(key,out var v))return null;if(v.ValueKind!=JsonValueKind.Array)throw DigitalTwinRowsArguments.Invalid("wrongType","arguments."+key,"array of strings",v,key+" must be an array of strings.");return v.EnumerateArray().Select((x,i)=>{if(x.ValueKind!=JsonValueKind.String||string.IsNullOrWhiteSpace(x.GetString()))throw DigitalTwinRowsArguments.Invalid(x.ValueKind==JsonValueKind.String?"empty":"wrongType",$"arguments.{key}[{i}]","nonempty string",x,key+" must contain nonempty strings.");return x.GetString()!.Trim();}).ToArray();}
    /// <summary>
    /// A new provenance object is built on each call, so results never share an instance.
    /// </summary>
    static ReadProvenance Provenance()=>new(){CapabilityId="asset.digitalTwin.rows.read",Source="SavedWaterModelOutput",Handler=nameof(WaterModelOutputReadSession)};
}
