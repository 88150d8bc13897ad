/*
 * Updates asset feature rows from inspection records in ArcGIS Pro and can undo the latest such
 * update. GetFieldsAsync lists the asset fields that can be targeted. PreviewAsync reads the
 * matching rows, builds a change plan and marks values that break a coded or range domain, and
 * ResolveAsync checks a replacement value for flagged changes. ApplyAsync re-reads each row,
 * refuses the update if the row drifted since the preview, writes all values in one edit
 * operation, saves project edits and records a history batch, which RevertLatestAsync later uses
 * to restore previous values. A static semaphore shared by every instance keeps apply and revert
 * from running at the same time.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Info;

namespace CyneTra.AssetModule.ServiceInspection;

internal sealed class InspectionAssetUpdateWorkflow
{
    /// <summary>
    /// One permit, static, so an apply on any workflow instance and a revert (which is static) wait
    /// for each other rather than editing concurrently.
    /// </summary>
    private static readonly SemaphoreSlim MutationGate = new(1, 1);
    private readonly FeatureLayer layer;
    private readonly LayerMappingInfo mapping;
    private readonly string inspectionDataset;
    private readonly string assetDataDirectory;
    /// <summary>
    /// Set by PreviewAsync and handed to the history batch by ApplyCoreAsync, so apply expects a
    /// preview to have run on the same instance first.
    /// </summary>
    private InspectionAssetUpdateSettings? previewSettings;
    public InspectionAssetSource Source { get; }
    /// <summary>
    /// HistoryWarning and the three flags below are reset at the start of each apply and let the
    /// caller tell how far it got when it throws.
    /// </summary>
    public string? HistoryWarning { get; private set; }
    public Guid? LastHistoryBatchId { get; private set; }
    public bool EditsApplied { get; private set; }
    public bool EditsSaved { get; private set; }

    public InspectionAssetUpdateWorkflow(FeatureLayer layer,LayerMappingInfo mapping,string inspectionDataset="",InspectionAssetSource? source=null)
    {
        this.layer = layer ?? throw new ArgumentNullException(nameof(layer));
        this.mapping = mapping ?? throw new ArgumentNullException(nameof(mapping));
        this.inspectionDataset = inspectionDataset;
        Source = source ?? InspectionAssetSource.Cctv;
        // This asset data path is the directory every history store from GetHistoryStore reads and
        // writes.
        assetDataDirectory = CyneTra.Application.AssetService.GetInstance().GetAssetDataPath(false);
    }

    public InspectionAssetUpdateHistory GetHistoryStore() => new(assetDataDirectory);

    /// <summary>
    /// Tries the layer's feature class first and falls back to casting its table; a table that is
    /// not a feature class is disposed before throwing, and the caller owns and disposes the
    /// returned class.
    /// </summary>
    internal static FeatureClass OpenFeatureClass(FeatureLayer target)
    {
        FeatureClass? directClass = target.GetFeatureClass();
        if (directClass != null) {return directClass;}
        Table table = target.GetTable();
        if (table is FeatureClass featureClass) {return featureClass;}
        table?.Dispose();
        throw new InvalidOperationException($"Cannot open the feature class for asset layer '{target.Name}'. Check that the layer's data source is accessible in ArcGIS Pro, then try again.");
    }

    public Task<List<InspectionAssetField>> GetFieldsAsync() => QueuedTask.Run(() =>
    {
        using FeatureClass table = OpenFeatureClass(layer);
        using FeatureClassDefinition definition = table.GetDefinition();
        // Key, link, geometry-derived and subtype fields are never offered as targets; a missing
        // From/To ID field is added as an empty string.
        HashSet<string> protectedFields = new(StringComparer.OrdinalIgnoreCase)
        {
            mapping.IDField,mapping.FromIDField??"",mapping.ToIDField??"",
            definition.GetShapeField(),definition.GetLengthField(),definition.GetAreaField(),
            ((TableDefinition)definition).GetSubtypeField()
        };
        // A field is offered only when it is editable, not protected and of a type TypeFor
        // supports.
        return definition.GetFields().Where(f => f.IsEditable && !protectedFields.Contains(f.Name) && TypeFor(f.FieldType) != null).Select(f => new InspectionAssetField
        { Name=f.Name,ValueType=TypeFor(f.FieldType)!,Nullable=f.IsNullable,Length=f.Length }).ToList();
    });

    /// <summary>
    /// Maps the supported field types to CLR types; any other type yields null, which callers treat
    /// as unsupported.
    /// </summary>
    internal static Type? TypeFor(FieldType type) => type switch
    {
        FieldType.String => typeof(string),
        FieldType.SmallInteger => typeof(short),
        FieldType.Integer => typeof(int),
        FieldType.Single => typeof(float),
        FieldType.Double => typeof(double),
        FieldType.Date => typeof(DateTime),
        _ => null
    };

    public Task<List<InspectionAssetChange>> PreviewAsync(List<InspectionAssetRecord> inspections,List<InspectionAssetField> fields,InspectionAssetUpdateSettings settings) => QueuedTask.Run(() =>
    {
        // Validation runs before the settings are stored, so settings that fail validation are
        // never kept for a later apply.
        InspectionAssetUpdatePlan.Validate(settings,fields,Source);
        previewSettings=settings;
        using FeatureClass table=OpenFeatureClass(layer);
        using FeatureClassDefinition definition=table.GetDefinition();
        // Blank inspection IDs are dropped and matching is ordinal, so asset IDs must match
        // exactly, including case.
        HashSet<string> ids=new(inspections.Select(i => i.AssetId).Where(id => !string.IsNullOrWhiteSpace(id)),StringComparer.Ordinal);
        List<InspectionAssetSnapshot> snapshots=new();
        using RowCursor cursor=layer.Search(new ArcGIS.Core.Data.QueryFilter());
        while(cursor.MoveNext())
        {
            using Row row=cursor.Current;
            // A null asset ID becomes an empty string, which can never match because blank IDs
            // were excluded from the set.
            string id=Convert.ToString(row[mapping.IDField])??"";
            if(!ids.Contains(id)||!InSubtype(row)){continue;}
            // Each snapshot keeps the row's current value for every mapped ConduitField, looked up
            // case-insensitively later by the plan.
            snapshots.Add(new InspectionAssetSnapshot
            { ObjectId=row.GetObjectID(),AssetId=id,Values=settings.Mappings.ToDictionary(m => m.ConduitField,
                  m => row[m.ConduitField], StringComparer.OrdinalIgnoreCase) });
        }
        List<InspectionAssetChange> plan=InspectionAssetUpdatePlan.Build(inspections,snapshots,fields,settings,Source);
        // Only applicable changes are rechecked, grouped by object ID so each row is fetched once;
        // a domain failure turns that change's status into "Invalid: " plus the reason.
        foreach(IGrouping<long,InspectionAssetChange> group in plan.Where(c => c.CanApply).GroupBy(c => c.ObjectId))
        {
            using RowCursor rows=table.Search(new ArcGIS.Core.Data.QueryFilter{ObjectIDs=new long[]{group.Key}});
            if(!rows.MoveNext()) {throw new InvalidOperationException("Asset was removed. Generate a new preview.");}
            using Row current=rows.Current;
            foreach(InspectionAssetChange change in group)
            {
                string? issue=DomainIssue(definition,current,change.Field,change.ProposedValue);
                if(issue!=null) change.Status="Invalid: "+issue;
            }
        }
        return plan;
    });

    /// <summary>
    /// A row passes when no subtype set or subtype field is configured; otherwise its subtype code
    /// must be in the set, so with codes {1, 3} a row of subtype 2 is skipped.
    /// </summary>
    private bool InSubtype(Row row)
    {
        HashSet<int>? codes=mapping.GetSubtypeSet();
        return codes==null||string.IsNullOrEmpty(mapping.SubtypeField)
            ||codes.Contains(Convert.ToInt32(row[mapping.SubtypeField]));
    }

    /// <summary>
    /// Returns null when the value fits the field's domain, else a reason. Null and DBNull are
    /// never checked. The domain is looked up for the row's own subtype, so subtype-specific
    /// domains apply.
    /// </summary>
    private static string? DomainIssue(FeatureClassDefinition definition,Row row,string name,object? value)
    {
        if(value==null||value==DBNull.Value) return null;
        string? subtypeField=((TableDefinition)definition).GetSubtypeField();
        Subtype? subtype=string.IsNullOrEmpty(subtypeField)?null
            :((TableDefinition)definition).GetSubtypes().FirstOrDefault(s => s.GetCode()==Convert.ToInt32(row[subtypeField]));
        // Single matches the name case-sensitively and throws if the field is absent.
        ArcGIS.Core.Data.Field field=definition.GetFields().Single(f => f.Name==name);
        using Domain domain=field.GetDomain(subtype);
        // Codes and the value are compared as invariant strings, so a stored short code 3 and a
        // proposed int 3 both render as "3" and match.
        if(domain is CodedValueDomain coded
           &&!coded.GetCodedValuePairs().Keys.Any(k => Convert.ToString(k,System.Globalization.CultureInfo.InvariantCulture)==Convert.ToString(value,System.Globalization.CultureInfo.InvariantCulture)))
        {return "Value is not in the asset field's coded domain";}
        // Dates are compared as DateTime and other values as decimal; both bounds are inclusive,
        // so with range 0–100 a value of 100 passes and 100.5 fails.
        if(domain is RangeDomain range
           &&(value is DateTime date?date<Convert.ToDateTime(range.GetMinValue())||date>Convert.ToDateTime(range.GetMaxValue())
               :Convert.ToDecimal(value)<Convert.ToDecimal(range.GetMinValue())||Convert.ToDecimal(value)>Convert.ToDecimal(range.GetMaxValue())))
        {return "Value is outside the asset field's allowed range";}
        return null;
    }

    /// <summary>
    /// Describes what a replacement value may be for one change: its field type, any range bounds
    /// and any coded choices.
    /// </summary>
    internal sealed class ResolutionOptions
    {
        public InspectionAssetField Field { get; init; } = new();
        public bool HasCodedDomain { get; init; }
        public object? MinimumValue { get; init; }
        public object? MaximumValue { get; init; }
        public List<DomainChoice> Choices { get; init; } = new();
    }
    internal sealed class DomainChoice
    {
        public object Code { get; init; } = "";
        public string Label { get; init; } = "";
        /// <summary>
        /// Returning Label lets list controls show the "code — description" text directly.
        /// </summary>
        public override string ToString() => Label;
    }

    /// <summary>
    /// The row is fetched so the domain is taken for that row's subtype; choices are sorted by
    /// label text, not by code.
    /// </summary>
    public Task<ResolutionOptions> GetResolutionOptionsAsync(InspectionAssetChange change) => QueuedTask.Run(() =>
    {
        using FeatureClass table=OpenFeatureClass(layer);
        using FeatureClassDefinition definition=table.GetDefinition();
        using RowCursor rows=table.Search(new ArcGIS.Core.Data.QueryFilter{ObjectIDs=new long[]{change.ObjectId}});
        if(!rows.MoveNext()) {throw new InvalidOperationException("Asset was removed. Generate a new preview.");}
        using Row row=rows.Current;
        ArcGIS.Core.Data.Field field=definition.GetFields().Single(f => f.Name==change.Field);
        string? subtypeField=((TableDefinition)definition).GetSubtypeField();
        Subtype? subtype=string.IsNullOrEmpty(subtypeField)?null:((TableDefinition)definition).GetSubtypes().FirstOrDefault(s => s.GetCode()==Convert.ToInt32(row[subtypeField]));
        using Domain domain=field.GetDomain(subtype);
        return new ResolutionOptions
        {
            Field=new InspectionAssetField
            { Name=field.Name,ValueType=TypeFor(field.FieldType)??throw new ArgumentException("Unsupported asset field type"),
              Nullable=field.IsNullable,Length=field.Length },
            HasCodedDomain=domain is CodedValueDomain,
            MinimumValue=domain is RangeDomain minimum?minimum.GetMinValue():null,
            MaximumValue=domain is RangeDomain maximum?maximum.GetMaxValue():null,
            Choices=domain is CodedValueDomain coded
                ?coded.GetCodedValuePairs().Select(pair => new DomainChoice { Code=pair.Key,Label=$"{pair.Key} — {pair.Value}" })
                    .OrderBy(c => c.Label).ToList()
                :new()
        };
    });

    /// <summary>
    /// Only changes that can be resolved are checked. Any row whose ID, subtype or current value no
    /// longer matches the change aborts the whole call, while a conversion error becomes an
    /// "Invalid" result carrying the raw replacement.
    /// </summary>
    public Task<List<(InspectionAssetChange Change,object? Value,string Status)>> ResolveAsync(List<InspectionAssetChange> changes,object? replacement) => QueuedTask.Run(() =>
    {
        using FeatureClass table=OpenFeatureClass(layer);
        using FeatureClassDefinition definition=table.GetDefinition();
        List<(InspectionAssetChange,object?,string)> results=new();
        foreach(InspectionAssetChange change in changes.Where(c => c.CanResolve))
        {
            using RowCursor rows=table.Search(new ArcGIS.Core.Data.QueryFilter{ObjectIDs=new long[]{change.ObjectId}});
            if(!rows.MoveNext()) {throw new InvalidOperationException("Asset was removed. Generate a new preview.");}
            using Row row=rows.Current;
            if(!InSubtype(row)||Convert.ToString(row[mapping.IDField])!=change.Conduit
               ||!InspectionAssetUpdatePlan.SameValue(row[change.Field],change.CurrentValue))
            {throw new InvalidOperationException("Asset data changed after preview. Generate a new preview.");}
            ArcGIS.Core.Data.Field field=definition.GetFields().Single(f => f.Name==change.Field);
            if(!field.IsEditable) {throw new InvalidOperationException("Asset field is no longer writable.");}
            try
            {
                object? converted=InspectionAssetUpdatePlan.ConvertReplacement(replacement,new InspectionAssetField
                { Name=field.Name,ValueType=TypeFor(field.FieldType)??throw new ArgumentException("Unsupported asset field type"),Nullable=field.IsNullable,Length=field.Length });
                string? issue=DomainIssue(definition,row,change.Field,converted);
                // A converted value is "Invalid" on a domain issue, "Unchanged" when it equals the
                // current value, and otherwise "Ready".
                results.Add((change,converted,issue!=null?"Invalid: "+issue:InspectionAssetUpdatePlan.SameValue(converted,change.CurrentValue)?"Unchanged":"Ready"));
            }
            catch(Exception ex) when(ex is ArgumentException or InvalidCastException or FormatException or OverflowException)
            {results.Add((change,replacement,"Invalid: "+ex.Message));}
        }
        return results;
    });

    /// <summary>
    /// The token only cancels waiting for the gate; beforeApply runs inside the gate, before any
    /// edit.
    /// </summary>
    public async Task<int> ApplyAsync(List<InspectionAssetChange> plan,string origin="Dialog",
        Func<Task>? beforeApply=null,CancellationToken cancellationToken=default)
    {
        await MutationGate.WaitAsync(cancellationToken);
        try
        {
            if(beforeApply!=null) {await beforeApply();}
            return await ApplyCoreAsync(plan,origin);
        }
        finally {MutationGate.Release();}
    }

    private async Task<int> ApplyCoreAsync(List<InspectionAssetChange> plan,string origin)
    {
        HistoryWarning=null;LastHistoryBatchId=null;EditsApplied=false;EditsSaved=false;
        // The project is captured on the calling thread before the work moves to the queued task.
        Project project=Project.Current;
        InspectionAssetUpdateHistory history=GetHistoryStore();
        (InspectionAssetHistoryBatch? batch,int updated)=await QueuedTask.Run(() =>
        {
            List<IGrouping<long,InspectionAssetChange>> groups=plan.Where(c => c.CanApply).GroupBy(c => c.ObjectId).ToList();
            // With nothing applicable, no history batch is prepared, nothing is saved and 0 is
            // returned.
            if(groups.Count==0) {return (null,0);}
            using FeatureClass table=OpenFeatureClass(layer);
            using FeatureClassDefinition definition=table.GetDefinition();
            Dictionary<string,Type> types=definition.GetFields().Where(f => TypeFor(f.FieldType)!=null).ToDictionary(f => f.Name,f => TypeFor(f.FieldType)!);
            // History is prepared before the edit runs so a failure can still be recorded against
            // the batch; LastHistoryBatchId is therefore set even when the edit later fails.
            InspectionAssetHistoryBatch batch=history.Prepare(plan,inspectionDataset,layer.Name,previewSettings!,types,layer.URI,mapping.IDField,origin);
            LastHistoryBatchId=batch.Id;
            EditOperation operation=new()
            {
                Name=$"Update assets from {Source.Kind} inspections"
            };
            // Each row is re-read and checked again inside the edit; any exception thrown here
            // stops the operation and surfaces through Execute.
            operation.Callback(context =>
            {
                foreach(IGrouping<long,InspectionAssetChange> group in groups)
                {
                    using RowCursor rows=table.Search(new ArcGIS.Core.Data.QueryFilter{ObjectIDs=new long[]{group.Key}});
                    if(!rows.MoveNext()) {throw new InvalidOperationException("Asset was removed. Generate a new preview.");}
                    using Row row=rows.Current;
                    // All changes in a group share one object ID, so the first change's Conduit
                    // stands for the whole row.
                    if(!InSubtype(row)||Convert.ToString(row[mapping.IDField])!=group.First().Conduit)
                    {throw new InvalidOperationException("Asset linkage changed. Generate a new preview.");}
                    foreach(InspectionAssetChange change in group)
                    {
                        if(!InspectionAssetUpdatePlan.SameValue(row[change.Field],change.CurrentValue))
                        {throw new InvalidOperationException("Asset values changed after preview. Generate a new preview.");}
                        // An empty-only change is refused once the asset field has been filled
                        // since the preview.
                        if(change.UpdateEmptyOnly
                           &&!InspectionAssetUpdatePlan.IsEmptyAssetValue(row[change.Field]))
                        {throw new InvalidOperationException("Only empty asset values may be updated. Generate a new preview.");}
                        string? issue=DomainIssue(definition,row,change.Field,change.EffectiveValue);
                        if(issue!=null) {throw new InvalidOperationException(issue + ". Generate a new preview.");}
                    }
                    // Invalidating before and after Store lets the display refresh both the old
                    // and the new state of the row.
                    context.Invalidate(row);
                    // Every field of one row is set before a single Store, so each row is written
                    // once.
                    foreach(InspectionAssetChange change in group) {row[change.Field]=change.EffectiveValue;}
                    row.Store();
                    context.Invalidate(row);
                }
            },table);
            // On failure the batch is completed as failed; if that also fails only a warning is
            // kept, and the original error is rethrown.
            try
            {
                if(!operation.Execute()) {throw new InvalidOperationException(operation.ErrorMessage);}
                EditsApplied=true;
            }
            catch(Exception ex)
            {
                try {history.Complete(batch,false,ex.Message);}
                catch(Exception historyError) {HistoryWarning="The update failed, but its history could not be finalized: "+historyError.Message;}
                throw;
            }
            // The count is of rows updated, not of field values; for 2 rows with 3 fields each it
            // returns 2.
            return (batch,groups.Count);
        });
        if(batch==null) {return 0;}
        // A save failure also marks the batch failed before rethrowing, although the edits
        // themselves were already applied.
        try {await SaveEditsAsync(project,"Asset update");}
        catch(Exception ex)
        {
            try {history.Complete(batch,false,ex.Message);}
            catch(Exception historyError) {HistoryWarning="Automatic saving failed and the history could not be finalized: "+historyError.Message;}
            throw;
        }
        EditsSaved=true;
        // The edits are saved at this point, so a history failure only sets a warning instead of
        // throwing.
        try {history.Complete(batch,true,$"Applied and saved {updated} asset updates and {batch.Changes.Count} field values from {origin}.");}
        catch(Exception ex) {HistoryWarning="Asset updates were saved, but the history outcome remains Pending: "+ex.Message;}
        return updated;
    }

    /// <summary>
    /// Saves only when the project has edits; a false result from SaveEditsAsync and any other
    /// error are wrapped with the action name, keeping the original as the inner exception.
    /// </summary>
    private static async Task SaveEditsAsync(Project project,string action)
    {
        try
        {
            if(await QueuedTask.Run(() => project.HasEdits) && !await project.SaveEditsAsync())
            {throw new InvalidOperationException("ArcGIS Pro could not save the edits.");}
        }
        catch(Exception ex)
        {throw new InvalidOperationException(action + " was applied, but automatic saving failed. Changes may still be pending in ArcGIS Pro. The history record was retained. " + ex.Message,ex);}
    }

    /// <summary>
    /// Static and gated by the same semaphore as ApplyAsync, so a revert cannot overlap an apply.
    /// </summary>
    public static async Task RevertLatestAsync(InspectionAssetUpdateHistory history,Guid id,Func<Task>? beforeRevert=null,
        CancellationToken cancellationToken=default,RevertProgress? progress=null)
    {
        await MutationGate.WaitAsync(cancellationToken);
        try
        {
            if(beforeRevert!=null) {await beforeRevert();}
            await RevertCoreAsync(history,id,progress);
        }
        finally {MutationGate.Release();}
    }

    private static async Task RevertCoreAsync(InspectionAssetUpdateHistory history,Guid id,RevertProgress? progress)
    {
        Project project=Project.Current;
        // Editing is switched on when it is off, and the revert stops if it cannot be enabled.
        if(!project.IsEditingEnabled&&!await project.SetIsEditingEnabledAsync(true))
        {throw new InvalidOperationException("Editing could not be enabled for the asset layer.");}
        // The history store is given a callback that restores and saves the batch; HistoryDeleted
        // is set only after that call returns.
        await history.RevertLatestAsync(id,async batch =>
        {
            await QueuedTask.Run(() =>
            {
                Map map=MapView.Active?.Map??throw new InvalidOperationException("Open the asset map before reverting an update.");
                // The layer is matched by its recorded URI when present, otherwise by name, and
                // exactly one match is required.
                List<FeatureLayer> candidates=map.GetLayersAsFlattenedList().OfType<FeatureLayer>().Where(l => string.IsNullOrEmpty(batch.AssetLayerUri)?l.Name==batch.AssetLayer:l.URI==batch.AssetLayerUri).ToList();
                if(candidates.Count!=1) {throw new InvalidOperationException("The original asset layer could not be uniquely identified.");}
                FeatureLayer target=candidates[0];
                string idField=batch.AssetIdField;
                // When the batch recorded no ID field, it is taken from the registered layer
                // mapping found by the layer's name.
                if(string.IsNullOrEmpty(idField))
                {
                    AssetRegInfo? info=CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
                    int type=info?.GetAssetTypeByLayerName(batch.AssetLayer)??-1;
                    if(type<0) {throw new InvalidOperationException("The asset layer is no longer registered.");}
                    idField=info!.LayerMappingInfo(type).IDField;
                }
                using FeatureClass table=OpenFeatureClass(target);
                using FeatureClassDefinition definition=table.GetDefinition();
                // Field names are looked up case-insensitively here.
                Dictionary<string,ArcGIS.Core.Data.Field> fields=definition.GetFields().ToDictionary(f => f.Name,StringComparer.OrdinalIgnoreCase);
                if(string.IsNullOrWhiteSpace(idField)||!fields.ContainsKey(idField)) {throw new InvalidOperationException("The asset ID field is unavailable.");}
                // All restore values are built and checked before the edit starts, so a missing
                // field, a type change or a nullability change throws before any row is touched.
                Dictionary<long,List<KeyValuePair<string,object?>>> restoreValues=batch.Changes.GroupBy(c => c.ObjectId).ToDictionary(
                    g => g.Key,
                    g => g.Select(change =>
                    {
                        if(!fields.TryGetValue(change.AssetField,out ArcGIS.Core.Data.Field? field)||!field.IsEditable
                           ||TypeFor(field.FieldType)==null)
                        {throw new InvalidOperationException("The asset field is unavailable or no longer writable: "+change.AssetField);}
                        Type type=TypeFor(field.FieldType)!;
                        // The recorded type name is compared with the current CLR type's full
                        // name, for example "System.Int32".
                        if(!string.IsNullOrEmpty(change.AssetValueType)&&change.AssetValueType!=type.FullName)
                        {throw new InvalidOperationException("The asset field type has changed: "+change.AssetField);}
                        object? value=InspectionAssetUpdateHistory.RestoreValue(change.PreviousValue,type);
                        // A blank previous value cannot be restored into a field that no longer
                        // accepts nulls.
                        if(value==DBNull.Value&&!field.IsNullable) {throw new InvalidOperationException("The asset field no longer allows blank values: "+change.AssetField);}
                        return new KeyValuePair<string,object?>(change.AssetField,value);
                    }).ToList());
                EditOperation operation=new()
                {
                    Name="Revert latest asset update"
                };
                operation.Callback(context =>
                {
                    foreach(IGrouping<long,InspectionAssetHistoryValue> group in batch.Changes.GroupBy(c => c.ObjectId))
                    {
                        using RowCursor rows=table.Search(new ArcGIS.Core.Data.QueryFilter{ObjectIDs=new long[]{group.Key}});
                        if(!rows.MoveNext()) {throw new InvalidOperationException("Asset "+group.First().Asset+" was removed.");}
                        using Row row=rows.Current;
                        // The row's current asset ID must still equal the ID recorded in history,
                        // or the revert stops.
                        if(Convert.ToString(row[idField])!=group.First().Asset)
                        {throw new InvalidOperationException("The recorded asset ID no longer matches the asset row.");}
                        context.Invalidate(row);
                        foreach(KeyValuePair<string,object?> value in restoreValues[group.Key]) row[value.Key]=value.Value;
                        row.Store();
                        context.Invalidate(row);
                    }
                },table);
                if(!operation.Execute()) throw new InvalidOperationException(operation.ErrorMessage);
                // Restored is set only after the edit operation succeeds; Saved follows the save.
                if(progress!=null) progress.Restored=true;
            });
            await SaveEditsAsync(project,"Revert");
            if(progress!=null) progress.Saved=true;
        });
        if(progress!=null) progress.HistoryDeleted=true;
    }

    /// <summary>
    /// Filled in step by step during a revert so a caller can tell which stages finished if it
    /// throws.
    /// </summary>
    internal sealed class RevertProgress
    {
        public bool Restored { get; set; }
        public bool Saved { get; set; }
        public bool HistoryDeleted { get; set; }
    }
}
