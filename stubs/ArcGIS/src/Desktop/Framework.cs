// Stand-in for the ArcGIS Pro framework (ArcGIS.Desktop.Framework.*): the host's worker queue
// (QueuedTask runs the work on one worker thread), static publish/subscribe events, the pane
// collection, the plug-in base classes (Module, Button, Tool, ComboBox, DockPane, CustomControl),
// FrameworkApplication's modules, states, tabs and dock panes, and the message dialogs.
using System.Collections.Concurrent;

namespace ArcGIS.Desktop.Framework.Threading.Tasks
{
    /// <summary>Runs work in order on the one worker thread of the host; work queued from the worker runs at once.</summary>
    public static class QueuedTask
    {
        private static readonly BlockingCollection<Action> Queue = new();
        private static readonly Thread Worker = Start();

        private static Thread Start()
        {
            var thread = new Thread(() => { foreach (var work in Queue.GetConsumingEnumerable()) work(); }) { IsBackground = true, Name = "QueuedTask worker" };
            thread.Start();
            return thread;
        }

        public static bool OnWorker => Thread.CurrentThread == Worker;

        public static Task<T> Run<T>(Func<T> function)
        {
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            void Work()
            {
                try { completion.SetResult(function()); }
                catch (OperationCanceledException) { completion.SetCanceled(); }
                catch (Exception error) { completion.SetException(error); }
            }
            if (OnWorker) Work(); else Queue.Add(Work);
            return completion.Task;
        }

        public static Task Run(Action action) => Run(() => { action(); return true; });
        public static Task Run(Func<Task> function) => Run<Task>(function).Unwrap();
        public static Task<T> Run<T>(Func<Task<T>> function) => Run<Task<T>>(function).Unwrap();
        public static Task Run(Action action, TaskCreationOptions options) => Run(action);
        public static Task<T> Run<T>(Func<T> function, TaskCreationOptions options) => Run(function);
        public static Task Run(Func<Task> function, TaskCreationOptions options) => Run(function);
        public static Task<T> Run<T>(Func<Task<T>> function, TaskCreationOptions options) => Run(function);
        /// <summary>
        /// The progressor is ignored in this stub, so no progress dialog appears and nothing
        /// reports or cancels the work through it; in ArcGIS Pro, passing a progressor shows a
        /// progress dialog while the work runs.
        /// </summary>
        public static Task Run(Action action, Progressor? progressor) => Run(action);
        public static Task<T> Run<T>(Func<T> function, Progressor? progressor) => Run(function);
        public static Task Run(Func<Task> function, Progressor? progressor) => Run(function);
        public static Task<T> Run<T>(Func<Task<T>> function, Progressor? progressor) => Run(function);
    }

    public class Progressor
    {
        public string Message { get; set; } = "";
        public string Status { get; set; } = "";
        public uint Value { get; set; }
        public uint Max { get; set; }
    }

    public class CancelableProgressor : Progressor
    {
        internal CancellationTokenSource Source { get; } = new();
        public CancellationToken CancellationToken => Source.Token;
    }

    public sealed class ProgressorSource
    {
        /// <summary>
        /// The delayed-show flag is ignored here, and the next constructor also ignores the cancel
        /// message, because this stub never shows a progress dialog.
        /// </summary>
        public ProgressorSource(string message = "", bool delayedShow = false) => Progressor = new CancelableProgressor { Message = message };
        public ProgressorSource(string message, string cancelMessage, bool delayedShow = false) : this(message) { }
        public CancelableProgressor Progressor { get; }
        public string Message { get => Progressor.Message; set => Progressor.Message = value; }
        public uint Value { get => Progressor.Value; set => Progressor.Value = value; }
        public uint Max { get => Progressor.Max; set => Progressor.Max = value; }
    }

    public sealed class CancelableProgressorSource
    {
        public CancelableProgressorSource(string message = "", string cancelMessage = "", bool delayedShow = false) => Progressor = new CancelableProgressor { Message = message };
        public CancelableProgressor Progressor { get; }
        public string Message { get => Progressor.Message; set => Progressor.Message = value; }
        public uint Value { get => Progressor.Value; set => Progressor.Value = value; }
        public uint Max { get => Progressor.Max; set => Progressor.Max = value; }
        public CancellationToken CancellationToken => Progressor.CancellationToken;
        public void Cancel() => Progressor.Source.Cancel();
    }
}

namespace ArcGIS.Desktop.Framework.Events
{
    public sealed class SubscriptionToken { }

    /// <summary>Base of the host's static events: each event type keeps its own subscribers.</summary>
    public abstract class HostEvent<TSelf, TArgs>
    {
        private static readonly List<(SubscriptionToken Token, Delegate Handler)> Handlers = new();

        private static SubscriptionToken Add(Delegate handler)
        {
            var token = new SubscriptionToken();
            lock (Handlers) Handlers.Add((token, handler));
            return token;
        }
        /// <summary>
        /// keepSubscriberAlive is ignored: this stub always keeps a strong reference to the handler
        /// until Unsubscribe. ArcGIS Pro holds subscribers weakly unless the flag is true, so there
        /// a subscriber that nothing else references can stop getting events.
        /// </summary>
        public static SubscriptionToken Subscribe(Action<TArgs> handler, bool keepSubscriberAlive = false) => Add(handler);
        public static SubscriptionToken Subscribe(Func<TArgs, Task> handler, bool keepSubscriberAlive = false) => Add(handler);
        public static void Unsubscribe(SubscriptionToken token) { lock (Handlers) Handlers.RemoveAll(item => item.Token == token); }
        public static void Unsubscribe(Action<TArgs> handler) { lock (Handlers) Handlers.RemoveAll(item => item.Handler.Equals(handler)); }
        public static void Unsubscribe(Func<TArgs, Task> handler) { lock (Handlers) Handlers.RemoveAll(item => item.Handler.Equals(handler)); }

        /// <summary>Calls every subscriber in the order they subscribed; the host waits for handlers that return a task.</summary>
        public static void Publish(TArgs args)
        {
            List<Delegate> handlers;
            lock (Handlers) handlers = Handlers.Select(item => item.Handler).ToList();
            foreach (var handler in handlers)
                if (handler is Action<TArgs> action) action(args);
                else ((Func<TArgs, Task>)handler)(args).GetAwaiter().GetResult();
        }
    }

    public sealed class ApplicationClosingEvent : HostEvent<ApplicationClosingEvent, System.ComponentModel.CancelEventArgs> { }
}

namespace ArcGIS.Desktop.Framework
{
    /// <summary>A pane of the host's window (a map view, a table, a layout).</summary>
    public abstract class Pane
    {
        protected Pane(string caption) => Caption = caption;
        public string Caption { get; set; }
        public string ContentID { get; set; } = "";
        public int InstanceID { get; internal set; }
        public bool IsActive => FrameworkApplication.Panes.ActivePane == this;
        public void Activate() => FrameworkApplication.Panes.ActivePane = this;
        public void Close() => FrameworkApplication.Panes.Remove(this);
    }

    public sealed class PaneCollection : IEnumerable<Pane>
    {
        private readonly List<Pane> _panes = new();
        private int _next;
        public Pane? ActivePane { get; internal set; }
        public int Count => _panes.Count;
        public void Add(Pane pane) { pane.InstanceID = ++_next; _panes.Add(pane); ActivePane = pane; }
        internal void Remove(Pane pane) { _panes.Remove(pane); if (ActivePane == pane) ActivePane = _panes.LastOrDefault(); }
        public IEnumerable<Pane> Find(string contentId) => _panes.Where(pane => pane.ContentID == contentId).ToList();
        public void CloseAll() { _panes.Clear(); ActivePane = null; }
        public IEnumerator<Pane> GetEnumerator() => _panes.ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static partial class FrameworkApplication
    {
        public static PaneCollection Panes { get; } = new();
    }
}
