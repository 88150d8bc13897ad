using System;
using System.Threading;

namespace CyneTra.Core.Info
{
    /// <summary>
    /// Lighter-weight than ModelStateValue for occupancy: TryReserve on UI, Dispose after the native worker finishes.
    /// Tracks reservation only; the caller may still pass a busy callback (e.g. ProgressStatusInfo.IsRunning) or omit it.
    /// </summary>
    public sealed class NativeWorkSlot
    {

        private readonly Func<ProgressStatusInfo?, bool> _workerIsBusy;

        private bool _reserved;
        private readonly object _gate = new object();

        /// <summary>
        /// Wraps a parameterless check, so the progress passed to TryReserve is ignored.
        /// </summary>
        public NativeWorkSlot(Func<bool> workerIsBusy)
        {
            if (workerIsBusy == null) throw new ArgumentNullException(nameof(workerIsBusy));
            _workerIsBusy = _ => workerIsBusy();
        }

        public NativeWorkSlot(Func<ProgressStatusInfo?, bool> workerIsBusy) =>
            _workerIsBusy = workerIsBusy ?? throw new ArgumentNullException(nameof(workerIsBusy));

        public bool IsReserved
        {
            get { lock (_gate) { return _reserved; } }
        }

        public bool IsBusy
        {
            get
            {
                lock (_gate)
                {
                    // The callback receives null here, so a check that depends on the progress
                    // argument sees none.
                    return _reserved || _workerIsBusy(null);
                }
            }
        }

        /// <summary>
        /// Reserves the slot if idle. Returns null if already reserved or native work is still running.
        /// While the returned handle is not disposed, IsBusy is true.
        /// </summary>
        /// <param name="owningProgress">
        /// Optional: pass <see cref="ProgressStatusInfo"/> when the caller already has one (preferred for messaging).
        /// The worker may condition on <see cref="ProgressStatusInfo.IsRunning"/> or ignore this argument.
        /// </param>
        public IDisposable? TryReserve(ProgressStatusInfo? owningProgress = null)
        {
            lock (_gate)
            {
                // Check and set happen under one lock, so two callers racing for an idle slot get
                // only one reservation.
                if (_reserved || _workerIsBusy(owningProgress)) return null;
                _reserved = true;
                return new Reservation(this);
            }
        }

        private sealed class Reservation : IDisposable
        {
            private NativeWorkSlot? _owner;

            public Reservation(NativeWorkSlot owner) => _owner = owner;

            public void Dispose()
            {
                // Only the first Dispose clears the flag. A repeated Dispose cannot release a
                // later reservation taken by another caller.
                NativeWorkSlot? o = Interlocked.Exchange(ref _owner, null!);
                if (o == null) return;
                lock (o._gate)
                {
                    o._reserved = false;
                }
            }
        }
    }
}
