/*
 * Adapts a WPF Dispatcher to ILantavoDispatcher through four RunAsync overloads: plain or
 * task-returning callbacks, each with or without a result. Every overload takes the same three
 * steps. A null callback yields an already finished task, a caller on the dispatcher's own thread
 * that does not force asynchrony runs the callback inline, and every other call is queued with
 * InvokeAsync. The wrapper keeps no state beyond the dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

using De.Lantavo.Common;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// The WPF dispatcher behind LantavoDispatcherHelper (the program's counterpart of 008's
    /// LantavoMimicDispatcherWrapper): on the UI thread without forceAsync the callback runs at
    /// once; otherwise it is queued on the dispatcher, at Background priority when isLowPriority,
    /// else Normal. A callback's exception faults the returned task.
    /// </summary>
    public sealed class LantavoWpfDispatcherWrapper : ILantavoDispatcher
    {
        /// <summary>
        /// Its thread is the one CheckAccess tests for, and its queue receives every deferred
        /// callback.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        public LantavoWpfDispatcherWrapper(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        /// <summary>
        /// In WPF, Background sits below Input and Render, so such work waits until pending input
        /// and rendering are done.
        /// </summary>
        private static DispatcherPriority GetPriority(bool isLowPriority)
        {
            return isLowPriority ? DispatcherPriority.Background : DispatcherPriority.Normal;
        }

        public Task RunAsync(bool forceAsync, bool isLowPriority, Action callback)
        {
            // A null callback is not an error: nothing is queued and the caller gets a finished
            // task.
            if (callback == null)
            {
                return LantavoTaskExtensions.CreateCompletedTask();
            }
            // forceAsync lets a caller on the UI thread still defer the work, for example until
            // the current handler has returned.
            if (!forceAsync && _dispatcher.CheckAccess())
            {
                try
                {
                    callback();
                    return LantavoTaskExtensions.CreateCompletedTask();
                }
                catch (Exception ex)
                {
                    // Turns a synchronous throw into a faulted task, so both paths report failure
                    // the same way.
                    return Task.FromException(ex);
                }
            }
            return _dispatcher.InvokeAsync(callback, GetPriority(isLowPriority)).Task;
        }

        public Task RunAsync(bool forceAsync, bool isLowPriority, Func<Task> callback)
        {
            if (callback == null)
            {
                return LantavoTaskExtensions.CreateCompletedTask();
            }
            if (!forceAsync && _dispatcher.CheckAccess())
            {
                try
                {
                    // The callback's own task is returned as is; only a throw before it returns a
                    // task is caught here.
                    return callback();
                }
                catch (Exception ex)
                {
                    return Task.FromException(ex);
                }
            }
            // InvokeAsync with a Func<Task> gives a Task<Task> that completes once the callback
            // has returned its task; Unwrap finishes only when that inner task does.
            return _dispatcher.InvokeAsync(callback, GetPriority(isLowPriority)).Task.Unwrap();
        }

        public Task<TResult> RunAsync<TResult>(bool forceAsync, bool isLowPriority, Func<TResult> callback)
        {
            if (callback == null)
            {
                // default(TResult) is, for example, null for a reference type or 0 for int.
                return LantavoTaskExtensions.CreateCompletedTask(default(TResult));
            }
            if (!forceAsync && _dispatcher.CheckAccess())
            {
                try
                {
                    return LantavoTaskExtensions.CreateCompletedTask(callback());
                }
                catch (Exception ex)
                {
                    return Task.FromException<TResult>(ex);
                }
            }
            return _dispatcher.InvokeAsync(callback, GetPriority(isLowPriority)).Task;
        }

        public Task<TResult> RunAsync<TResult>(bool forceAsync, bool isLowPriority, Func<Task<TResult>> callback)
        {
            if (callback == null)
            {
                return LantavoTaskExtensions.CreateCompletedTask(default(TResult));
            }
            if (!forceAsync && _dispatcher.CheckAccess())
            {
                try
                {
                    // As in the other Func<Task> overload, later failures surface in the returned
                    // task itself.
                    return callback();
                }
                catch (Exception ex)
                {
                    return Task.FromException<TResult>(ex);
                }
            }
            return _dispatcher.InvokeAsync(callback, GetPriority(isLowPriority)).Task.Unwrap();
        }
    }
}
