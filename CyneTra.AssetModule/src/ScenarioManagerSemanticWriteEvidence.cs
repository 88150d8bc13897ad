/*
 * Keeps a per-async-flow token and defines plain state records for a scenario manager view. Begin
 * stores a token in an AsyncLocal and returns a handle whose disposal puts back the value that was
 * there before, so scopes can nest. CaptureToken reads the token once and clears it for the rest
 * of the flow. The other classes are settable property bags: a parent state holding the scenario
 * and asset-type catalogs, one twin-set assignment and an optional child entry.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CyneTra.AssetModule
{
    public static class ScenarioManagerSemanticLaunchScope
    {
        /// <summary>
        /// AsyncLocal makes the value follow the current logical call flow into awaited
        /// continuations and started tasks, while changes made inside a child flow do not flow back
        /// to the caller.
        /// </summary>
        private static readonly AsyncLocal<string> Current = new AsyncLocal<string>();

        public static IDisposable Begin(string token)
        {
            var previous = Current.Value;
            // A null token is stored as empty, so readers inside the scope never see null.
            Current.Value = token ?? string.Empty;
            // The handle keeps the earlier value, so nested scopes unwind correctly when disposed
            // in reverse order of Begin.
            return new ReleaseScope(previous);
        }

        public static string CaptureToken()
        {
            // Capture is one-shot: the value is cleared right after it is read, so a second
            // capture in the same flow returns empty until Begin is called again.
            var token = Current.Value ?? string.Empty;
            Current.Value = string.Empty;
            return token;
        }

        private sealed class ReleaseScope : IDisposable
        {
            private readonly string _previous;
            private bool _disposed;

            public ReleaseScope(string previous)
            {
                _previous = previous;
            }

            public void Dispose()
            {
                // Disposing twice does nothing, so a second call cannot overwrite a value set
                // after the first restore.
                if (_disposed) return;
                _disposed = true;
                ScenarioManagerSemanticLaunchScope.Current.Value = _previous;
            }
        }
    }

    public sealed class ScenarioManagerParentSemanticState
    {
        public int ScenarioCount { get; set; }
        public bool ScenariosTruncated { get; set; }
        public bool CanMakeCurrent { get; set; }
        public bool CompletionPending { get; set; }
        public bool LoadedModelConfirmed { get; set; }
        public bool CanCreate { get; set; }
        public bool CanDelete { get; set; }
        public string DomainFamily { get; set; } = "";
        public string LifecycleState { get; set; } = "";
        public string ActiveScenario { get; set; } = "";
        public string SelectedScenario { get; set; } = "";
        public string SelectedScenarioParent { get; set; } = "";
        public bool SelectedScenarioIsCurrent { get; set; }
        /// <summary>
        /// Both catalogs default to empty arrays, so consumers can enumerate them without a null
        /// check.
        /// </summary>
        public IReadOnlyList<ScenarioManagerScenarioSemanticState> ScenarioCatalog { get; set; } = Array.Empty<ScenarioManagerScenarioSemanticState>();
        public IReadOnlyList<ScenarioManagerAssetTypeSemanticState> AssetTypeCatalog { get; set; } = Array.Empty<ScenarioManagerAssetTypeSemanticState>();
        public string SelectedAssetTypeId { get; set; } = "";
        public ScenarioManagerTwinSetAssignmentSemanticState TwinSetAssignment { get; set; } = new ScenarioManagerTwinSetAssignmentSemanticState();
        public string CreateMode { get; set; } = "";
        public bool ChildIsOpen { get; set; }
        /// <summary>
        /// Unlike the other reference properties, Child has no default and stays null until
        /// assigned.
        /// </summary>
        public ScenarioManagerChildSemanticState Child { get; set; }
    }

    public sealed class ScenarioManagerScenarioSemanticState
    {
        public string Name { get; set; } = "";
        public string Parent { get; set; } = "";
        public bool IsCurrent { get; set; }
        public int ChildCount { get; set; }
        public string Comment { get; set; } = "";
    }

    public sealed class ScenarioManagerAssetTypeSemanticState
    {
        public int Ordinal { get; set; }
        public string TypeId { get; set; } = "";
        public string Caption { get; set; } = "";
    }

    public sealed class ScenarioManagerTwinSetAssignmentSemanticState
    {
        public string TypeId { get; set; } = "";
        public string Value { get; set; } = "";
        public IReadOnlyList<string> Options { get; set; } = Array.Empty<string>();
        public int OptionCount { get; set; }
        public bool OptionsTruncated { get; set; }
    }

    public sealed class ScenarioManagerChildSemanticState
    {
        public string ChildKind { get; set; } = "";
        public string Mode { get; set; } = "";
        public string ParentScenario { get; set; } = "";
        public string Name { get; set; } = "";
        public string Comment { get; set; } = "";
        public bool CanConfirm { get; set; }
        public bool CanCancel { get; set; }
        public string ValidationMessage { get; set; } = "";
    }
}
