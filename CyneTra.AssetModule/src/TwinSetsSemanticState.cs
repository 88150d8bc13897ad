/*
 * Plain data holders that describe the state of the twin-set dialogs: a parent state with its type
 * catalog and merge targets, and an optional child-dialog state. Strings default to empty and
 * lists to empty arrays, so a new object has no null members except Child. Each name list sits
 * next to a separate count field and truncated flag, and nothing here keeps those in step with the
 * list.
 */
using System;
using System.Collections.Generic;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// What the water and SWMM twin-set dialogs report about themselves to the MCP host.
    /// </summary>
    public sealed class TwinSetsParentSemanticState
    {
        public string DomainFamily { get; set; } = "";
        public string LifecycleState { get; set; } = "";
        public string SelectedTypeId { get; set; } = "";
        public string SelectedTwinSetName { get; set; } = "";
        public string SourceName { get; set; } = "";
        public string MergeTarget { get; set; } = "";
        /// <summary>
        /// MergeTargets, MergeTargetCount and MergeTargetsTruncated are independent properties.
        /// Whoever fills them has to keep them consistent.
        /// </summary>
        public IReadOnlyList<string> MergeTargets { get; set; } = Array.Empty<string>();
        public int MergeTargetCount { get; set; }
        public bool MergeTargetsTruncated { get; set; }
        public bool ModelReady { get; set; }
        public string SelectionReadiness { get; set; } = "";
        public long SelectionRevision { get; set; }
        public IReadOnlyList<TwinSetsTypeSemanticState> TypeCatalog { get; set; } = Array.Empty<TwinSetsTypeSemanticState>();
        public bool AttributesAvailable { get; set; }
        public bool CanCreate { get; set; }
        public bool CanCreateGlobal { get; set; }
        public bool CanCreateFromSelection { get; set; }
        public bool CanClone { get; set; }
        public bool CanMerge { get; set; }
        public bool CanDelete { get; set; }
        public string CreateMode { get; set; } = "";
        /// <summary>Null while no child dialog is open.</summary>
        public TwinSetsChildSemanticState Child { get; set; }
        /// <summary>
        /// ChildIsOpen is a separate flag and is not derived from Child here.
        /// </summary>
        public bool ChildIsOpen { get; set; }
    }

    public sealed class TwinSetsTypeSemanticState
    {
        public string TypeId { get; set; } = "";
        public string Caption { get; set; } = "";
        public IReadOnlyList<string> TwinSetNames { get; set; } = Array.Empty<string>();
        public int TwinSetNameCount { get; set; }
        public bool TwinSetNamesTruncated { get; set; }
    }

    public sealed class TwinSetsChildSemanticState
    {
        public string ChildKind { get; set; } = "";
        public string Mode { get; set; } = "";
        public string TypeId { get; set; } = "";
        public string Name { get; set; } = "";
        public bool ApplySelection { get; set; }
        public bool ApplySelectionAvailable { get; set; }
        public bool CanConfirm { get; set; }
        public bool CanCancel { get; set; }
        public string ValidationMessage { get; set; } = "";
    }
}
