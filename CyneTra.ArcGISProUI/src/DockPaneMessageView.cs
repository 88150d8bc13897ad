/*
 * Keeps every message, validation, exception and script-run line in one static observable list
 * that the pane's ListBox binds to. The static Show and Log methods only append to it. Script runs
 * are tracked per view instance by mapping a run id to its line index, so the run's line can be
 * rewritten in place and later removed. The calls for a run go BeginScriptRun, then
 * UpdateScriptRun any number of times, then ReleaseScriptRun or ClearScriptRun. ClearMessage
 * empties the list and the run map of the current instance.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

using CyneTra.AssetModule.Scripts;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// Content of the message pane: one list of message lines. The lines are kept in a static list,
    /// so messages shown before the pane is created appear once it is.
    /// </summary>
    public class DockPaneMessageView : UserControl
    {
        private static readonly ObservableCollection<string> Lines = new ObservableCollection<string>();
        private static DockPaneMessageView? _instance;
        /// <summary>
        /// Run id to index in Lines. The map belongs to this instance, while Lines is shared by
        /// all.
        /// </summary>
        private readonly Dictionary<string, int> _scriptRunLines = new Dictionary<string, int>();

        /// <summary>Raised on the UI thread once the pane's content exists.</summary>
        internal static event Action<DockPaneMessageView>? MessagePaneCreated;

        public DockPaneMessageView()
        {
            Content = new ListBox { ItemsSource = Lines };
            // Each new view replaces the stored instance, so TryGetInstance and ClearMessage use
            // the most recently created one.
            _instance = this;
            MessagePaneCreated?.Invoke(this);
        }

        internal static IReadOnlyList<string> Messages => Lines;

        internal static DockPaneMessageView? TryGetInstance() => _instance;

        public static void ShowMsg(string description, MessageCategory category, object? data)
        {
            Lines.Add(category + ": " + description);
        }

        public static void ShowValidation(MsgInfo info)
        {
            // Null or empty parts are dropped. With only ValidationCategory "Rule" and Description
            // "Bad" set, the line is "Rule | Bad".
            Lines.Add(string.Join(" | ", new[] { info.ValidationCategory, info.WarningLevel, info.Table, info.Field, info.AssetID, info.Description }
                .Where(part => !string.IsNullOrEmpty(part))));
        }

        public static void ShowValidations(IReadOnlyList<MsgInfo> messages)
        {
            foreach (MsgInfo info in messages)
            {
                if (info.IsValidation)
                    ShowValidation(info);
                else
                    ShowMsg(info.Description, info.Category, info.Data);
            }
        }

        public static void ClearMessage()
        {
            Lines.Clear();
            _instance?._scriptRunLines.Clear();
        }

        public static void LogException(Exception exception)
        {
            Lines.Add(MessageCategory.Error + ": " + exception.Message);
        }

        /// <summary>Starts a line for the run; its updates rewrite that line.</summary>
        internal void BeginScriptRun(SavedProgramRunSnapshot snapshot)
        {
            // The index is the position the new line is about to take. A repeated run id
            // overwrites it, and the earlier line is no longer tracked.
            _scriptRunLines[snapshot.RunId] = Lines.Count;
            Lines.Add(FormatScriptRun(snapshot));
        }

        internal void UpdateScriptRun(SavedProgramRunSnapshot snapshot)
        {
            // An unknown run id, or a stored index that is no longer inside Lines, is ignored.
            if (_scriptRunLines.TryGetValue(snapshot.RunId, out int index) && index < Lines.Count)
                Lines[index] = FormatScriptRun(snapshot);
        }

        /// <summary>The run's line stays, but later updates no longer reach it.</summary>
        internal void ReleaseScriptRun(string runId)
        {
            _scriptRunLines.Remove(runId);
        }

        internal void ClearScriptRun(string runId)
        {
            if (!_scriptRunLines.TryGetValue(runId, out int index))
                return;
            _scriptRunLines.Remove(runId);
            if (index >= Lines.Count)
                return;
            Lines.RemoveAt(index);
            // Lines of later runs move up by one.
            foreach (string other in _scriptRunLines.Keys.Where(key => _scriptRunLines[key] > index).ToList())
                _scriptRunLines[other]--;
        }

        private static string FormatScriptRun(SavedProgramRunSnapshot snapshot)
        {
            // For a run named Flush in state Running with output "ok", the text is "Flush
            // (Running)", a newline, then "ok".
            string text = snapshot.ProgramName + " (" + snapshot.State + ")";
            if (!string.IsNullOrEmpty(snapshot.StandardOutput))
                text += Environment.NewLine + snapshot.StandardOutput;
            if (snapshot.LogsTruncated)
                text += Environment.NewLine + "(output truncated)";
            return text;
        }
    }
}
