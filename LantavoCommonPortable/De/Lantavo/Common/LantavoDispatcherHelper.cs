/*
 * Passes callbacks to the installed ILantavoDispatcher, or runs them at once when none is
 * installed. Every RunNormalPriorityAsync overload forwards to the RunPriorityAsync overload of
 * the same callback shape with isLowPriority false, and forceAsync is false unless the caller
 * gives it. Each RunPriorityAsync overload reads the dispatcher once and hands over all three
 * arguments. Without a dispatcher, both flags are ignored and the result is always an already
 * finished or faulted task.
 */
using System;
using System.Threading.Tasks;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Static access to the dispatcher of the application. The application installs its
    /// dispatcher with Initialize (the WPF one, or LantavoMimicDispatcherWrapper); until then
    /// callbacks run inline on the calling thread.
    /// </summary>
    public static class LantavoDispatcherHelper
    {
        /// <summary>
        /// Not synchronized; null means inline execution. Initialize may replace it at any time,
        /// and passing null goes back to inline execution.
        /// </summary>
        private static ILantavoDispatcher _dispatcher;

        public static ILantavoDispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        public static void Initialize(ILantavoDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public static Task RunNormalPriorityAsync(Action callback)
        {
            return RunPriorityAsync(false, false, callback);
        }

        public static Task RunNormalPriorityAsync(Func<Task> callback)
        {
            return RunPriorityAsync(false, false, callback);
        }

        public static Task<TResult> RunNormalPriorityAsync<TResult>(Func<TResult> callback)
        {
            return RunPriorityAsync(false, false, callback);
        }

        public static Task<TResult> RunNormalPriorityAsync<TResult>(Func<Task<TResult>> callback)
        {
            return RunPriorityAsync(false, false, callback);
        }

        public static Task RunNormalPriorityAsync(bool forceAsync, Action callback)
        {
            return RunPriorityAsync(forceAsync, false, callback);
        }

        public static Task RunNormalPriorityAsync(bool forceAsync, Func<Task> callback)
        {
            return RunPriorityAsync(forceAsync, false, callback);
        }

        public static Task<TResult> RunNormalPriorityAsync<TResult>(bool forceAsync, Func<TResult> callback)
        {
            return RunPriorityAsync(forceAsync, false, callback);
        }

        public static Task<TResult> RunNormalPriorityAsync<TResult>(bool forceAsync, Func<Task<TResult>> callback)
        {
            return RunPriorityAsync(forceAsync, false, callback);
        }

        public static Task RunPriorityAsync(bool forceAsync, bool isLowPriority, Action callback)
        {
            // Copying the field into a local means the null check and the call use the same
            // dispatcher, even if Initialize runs on another thread in between.
            ILantavoDispatcher dispatcher = _dispatcher;
            if (dispatcher != null) return dispatcher.RunAsync(forceAsync, isLowPriority, callback);
            // Inline path: the callback finishes before this method returns. A thrown exception
            // comes back as a faulted task instead of propagating, so it only surfaces when the
            // task is awaited or inspected.
            try
            {
                callback?.Invoke();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        public static Task RunPriorityAsync(bool forceAsync, bool isLowPriority, Func<Task> callback)
        {
            ILantavoDispatcher dispatcher = _dispatcher;
            if (dispatcher != null) return dispatcher.RunAsync(forceAsync, isLowPriority, callback);
            try
            {
                // The callback's own task is returned as it is. Only exceptions thrown before the
                // callback hands back its task reach the catch, and a null callback gives a
                // completed task.
                return callback == null ? Task.CompletedTask : callback();
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        public static Task<TResult> RunPriorityAsync<TResult>(bool forceAsync, bool isLowPriority, Func<TResult> callback)
        {
            ILantavoDispatcher dispatcher = _dispatcher;
            if (dispatcher != null) return dispatcher.RunAsync(forceAsync, isLowPriority, callback);
            try
            {
                // A null callback yields default(TResult), for example 0 for int or null for a
                // reference type, wrapped in a finished task.
                return Task.FromResult(callback == null ? default(TResult) : callback());
            }
            catch (Exception ex)
            {
                return Task.FromException<TResult>(ex);
            }
        }

        public static Task<TResult> RunPriorityAsync<TResult>(bool forceAsync, bool isLowPriority, Func<Task<TResult>> callback)
        {
            ILantavoDispatcher dispatcher = _dispatcher;
            if (dispatcher != null) return dispatcher.RunAsync(forceAsync, isLowPriority, callback);
            try
            {
                // The callback's task is passed through unchanged, so its result and any later
                // fault reach the caller directly.
                return callback == null ? Task.FromResult(default(TResult)) : callback();
            }
            catch (Exception ex)
            {
                return Task.FromException<TResult>(ex);
            }
        }
    }
}
