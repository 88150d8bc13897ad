/*
 * Runs script input prompts on the thread that created a hidden dispatcher control and returns a
 * task that finishes with the dialog's answer. Calls from other threads post the work with
 * BeginInvoke, while calls already on that thread run it directly. While a prompt is open it can
 * hold an optional input lock, and it picks the window owner only at show time. After Dispose, new
 * requests fault with ObjectDisposedException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Scripts
{
    /// <summary>
    /// Owns a UI-thread dispatcher for lazy script runtime prompts.
    /// A long-lived host must use its own lifetime owner so closing the originating tab
    /// cannot close an already-shown modal.
    /// </summary>
    internal sealed class ScriptRunPromptHost : IDisposable
    {
        /// <summary>
        /// Held weakly so the host does not keep a closed tab's control alive; null when the owner
        /// passed in was not a Control.
        /// </summary>
        private readonly WeakReference<Control>? controlOwner;
        private readonly IWin32Window? nativeOwner;
        private readonly bool ownWindows;
        private readonly string programName;
        private readonly Func<IDisposable?>? acquireInputHold;
        private readonly Action? requestStop;
        private readonly Control dispatcher = new Control();

        internal ScriptRunPromptHost(
            IWin32Window? owner,
            string programName,
            bool independentLifetime = false,
            Func<IDisposable?>? acquireInputHold = null,
            Action? requestStop = null)
        {
            this.programName = programName;
            this.acquireInputHold = acquireInputHold;
            this.requestStop = requestStop;
            // independentLifetime true yields false here, and the forms receive that value as
            // ownWindows.
            ownWindows = !independentLifetime;
            if (owner is Control ownerControl) controlOwner = new WeakReference<Control>(ownerControl);
            else nativeOwner = owner;
            // Reading Handle creates the window on the constructing thread, which binds
            // InvokeRequired and BeginInvoke to that thread.
            _ = dispatcher.Handle;
        }

        /// <summary>
        /// Once the control is collected or disposed this returns nativeOwner, which is null
        /// whenever a Control was given, so the dialog opens unowned.
        /// </summary>
        private IWin32Window? CurrentOwner => controlOwner != null && controlOwner.TryGetTarget(out var control)
            && !control.IsDisposed && !control.Disposing ? control : nativeOwner;

        internal Task<ScriptInputAnswer> RequestInputsAsync(
            ScriptInputContract contract,
            System.Collections.Generic.IReadOnlyList<ScriptInputDeclaration> missing,
            System.Collections.Generic.IReadOnlyDictionary<string, object?>? existing,
            CancellationToken token,
            Func<System.Collections.Generic.IReadOnlyDictionary<string, object?>, System.Collections.Generic.IReadOnlyDictionary<string, object?>>? validate = null)
            => OnUiAsync(owner => ScriptRunForms.RequestInputsAsync(
                owner, contract, missing, existing, token, validate, programName, ownWindows, requestStop));
        internal Task<ScriptRuntimePromptAnswer> RequestRuntimeInputAsync(
            string prompt,
            CancellationToken token,
            Func<string, string>? resolve = null)
            => OnUiAsync(owner => ScriptRunForms.RequestRuntimeInputOnUiAsync(
                owner, prompt, token, resolve, programName, ownWindows, requestStop));

        private Task<T> OnUiAsync<T>(Func<IWin32Window?, Task<T>> open)
        {
            // Keeps awaiting callers' continuations from running inline inside Show on the UI
            // thread.
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            try
            {
                if (dispatcher.IsDisposed) throw new ObjectDisposedException(nameof(ScriptRunPromptHost));
                if (dispatcher.InvokeRequired) dispatcher.BeginInvoke(new Action(Show));
                else Show();
            }
            catch (Exception ex) { completion.TrySetException(ex); }
            return completion.Task;

            async void Show()
            {
                IDisposable? inputHold = null;
                try
                {
                    // Checked again because disposal can run between BeginInvoke posting Show and
                    // Show running.
                    if (dispatcher.IsDisposed) throw new ObjectDisposedException(nameof(ScriptRunPromptHost));
                    // The hold is released in finally only after the dialog's task ends, even if
                    // it fails.
                    inputHold = acquireInputHold?.Invoke();
                    completion.TrySetResult(await open(CurrentOwner));
                }
                catch (OperationCanceledException ex) { completion.TrySetCanceled(ex.CancellationToken); }
                catch (Exception ex) { completion.TrySetException(ex); }
                finally { inputHold?.Dispose(); }
            }
        }
        public void Dispose()
        {
            if (dispatcher.IsDisposed) return;
            // The control is disposed on its own thread, so calls from other threads post the
            // disposal instead.
            if (dispatcher.InvokeRequired) dispatcher.BeginInvoke(new Action(dispatcher.Dispose));
            else dispatcher.Dispose();
        }
    }
}
