// Plain stand-in for the host's WPF runtime under Mono: one dispatcher a thread. Work handed to it runs on
// its thread: inline when already there, else through the SynchronizationContext that thread had when the
// dispatcher was made (a WinForms thread's), else inline. Priorities are taken and not ordered.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace System.Windows.Threading;

/// <summary>
/// WPF's DispatcherPriority also has Invalid, Inactive, SystemIdle, Input and DataBind (-1, 0, 1,
/// 5, 8); this stub leaves them out.
/// </summary>
public enum DispatcherPriority
{
    ApplicationIdle = 2,
    ContextIdle = 3,
    Background = 4,
    Loaded = 6,
    Render = 7,
    Normal = 9,
    Send = 10,
}

public sealed class Dispatcher
{
    [ThreadStatic] private static Dispatcher? _current;
    private readonly Thread _thread = Thread.CurrentThread;
    private readonly SynchronizationContext? _context = SynchronizationContext.Current;

    private Dispatcher() { }

    public static Dispatcher CurrentDispatcher => _current ??= new Dispatcher();

    /// <summary>
    /// Always false in this stub, which has no shutdown; WPF's dispatcher reports true once its
    /// shutdown begins.
    /// </summary>
    public bool HasShutdownStarted => false;

    public bool HasShutdownFinished => false;

    public bool CheckAccess() => Thread.CurrentThread == _thread;

    public void Invoke(Action callback) => Invoke(callback, DispatcherPriority.Send);

    public void Invoke(Action callback, DispatcherPriority priority) => Invoke<object?>(() => { callback(); return null; });

    public TResult Invoke<TResult>(Func<TResult> callback) =>
        Dispatch(new DispatcherOperation<TResult>(callback, CancellationToken.None), wait: true).Task.GetAwaiter().GetResult();

    public object? Invoke(Delegate method, params object?[] args) => Invoke<object?>(() => Call(method, args));

    public DispatcherOperation InvokeAsync(Action callback) => InvokeAsync(callback, DispatcherPriority.Normal, CancellationToken.None);

    public DispatcherOperation InvokeAsync(Action callback, DispatcherPriority priority, CancellationToken cancellationToken) =>
        Dispatch(new DispatcherOperation<object?>(() => { callback(); return null; }, cancellationToken), wait: false);

    public DispatcherOperation<TResult> InvokeAsync<TResult>(Func<TResult> callback) =>
        Dispatch(new DispatcherOperation<TResult>(callback, CancellationToken.None), wait: false);

    public DispatcherOperation BeginInvoke(Delegate method, params object?[] args) => BeginInvoke(method, DispatcherPriority.Normal, args);

    public DispatcherOperation BeginInvoke(Delegate method, DispatcherPriority priority, params object?[] args) =>
        Dispatch(new DispatcherOperation<object?>(() => Call(method, args), CancellationToken.None), wait: false);

    private T Dispatch<T>(T operation, bool wait) where T : DispatcherOperation
    {
        // WPF always queues BeginInvoke and InvokeAsync work, even when it is called on the
        // dispatcher's own thread. Here such work runs at once, before the call returns.
        if (CheckAccess() || _context == null) operation.Run();
        else if (wait) _context.Send(_ => operation.Run(), null);
        else _context.Post(_ => operation.Run(), null);
        return operation;
    }

    private static object? Call(Delegate method, object?[] args)
    {
        try
        {
            return method.DynamicInvoke(args);
        }
        catch (TargetInvocationException ex) when (ex.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            throw;
        }
    }
}

/// <summary>Work handed to a dispatcher: awaitable, with its result or exception; Abort stops it while it waits.</summary>
public class DispatcherOperation
{
    private readonly Action _run;
    private readonly Action _cancel;
    private readonly CancellationToken _token;
    private int _state; // 0 waiting, 1 run, 2 aborted

    private protected DispatcherOperation(Task task, Action run, Action cancel, CancellationToken token)
    {
        Task = task;
        _run = run;
        _cancel = cancel;
        _token = token;
    }

    public Task Task { get; }

    public TaskAwaiter GetAwaiter() => Task.GetAwaiter();

    public bool Abort()
    {
        if (Interlocked.CompareExchange(ref _state, 2, 0) != 0) return false;
        _cancel();
        return true;
    }

    internal void Run()
    {
        if (Interlocked.CompareExchange(ref _state, 1, 0) != 0) return;
        if (_token.IsCancellationRequested) _cancel();
        else _run();
    }
}

public sealed class DispatcherOperation<TResult> : DispatcherOperation
{
    internal DispatcherOperation(Func<TResult> work, CancellationToken token)
        : this(new TaskCompletionSource<TResult>(), work, token) { }

    private DispatcherOperation(TaskCompletionSource<TResult> done, Func<TResult> work, CancellationToken token)
        : base(done.Task, () =>
        {
            try { done.TrySetResult(work()); }
            catch (Exception ex) { done.TrySetException(ex); }
        }, () => done.TrySetCanceled(), token)
    {
        Task = done.Task;
    }

    public new Task<TResult> Task { get; }
}

/// <summary>The base of objects bound to the thread that made them (its dispatcher).</summary>
public abstract class DispatcherObject
{
    /// <summary>
    /// WPF's DispatcherObject also has CheckAccess and VerifyAccess; this stub keeps only the
    /// Dispatcher it was made on.
    /// </summary>
    protected DispatcherObject() => Dispatcher = Dispatcher.CurrentDispatcher;

    public Dispatcher Dispatcher { get; }
}

/// <summary>Raises Tick every Interval on the dispatcher of the thread that made it, over a thread-pool timer.</summary>
public class DispatcherTimer
{
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
    private Timer? _timer;

    public DispatcherTimer() { }

    public TimeSpan Interval { get; set; }

    public event EventHandler? Tick;

    public void Start()
    {
        Stop();
        Timer? timer = null;
        timer = new Timer(_ => _dispatcher.BeginInvoke(new Action(() =>
        {
            if (ReferenceEquals(_timer, timer)) Tick?.Invoke(this, EventArgs.Empty);
        })));
        _timer = timer;
        timer.Change(Interval, Interval);
    }

    public void Stop()
    {
        _timer?.Dispose();
        _timer = null;
    }
}
