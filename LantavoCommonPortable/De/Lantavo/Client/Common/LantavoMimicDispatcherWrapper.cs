/*
 * Implements the dispatcher interface by running each callback at once on the calling thread,
 * ignoring forceAsync and isLowPriority. Task-returning callbacks are blocked on until done, and
 * the result is handed back through CreateCompletedTask; a null callback just yields the default
 * result.
 */
using System;
using System.Threading.Tasks;
using De.Lantavo.Common;

namespace De.Lantavo.Client.Common
{
    public sealed class LantavoMimicDispatcherWrapper : ILantavoDispatcher
    {
        public LantavoMimicDispatcherWrapper()
        {
        }

        public Task RunAsync(bool forceAsync, bool isLowPriority, Action callback)
        {
            // An exception from callback escapes RunAsync directly instead of travelling through
            // the returned task.
            callback?.Invoke();
            return LantavoTaskExtensions.CreateCompletedTask();
        }

        public Task RunAsync(bool forceAsync, bool isLowPriority, Func<Task> callback)
        {
            if (callback != null)
            {
                callback().Wait();
            }
            return LantavoTaskExtensions.CreateCompletedTask();
        }

        public Task<TResult> RunAsync<TResult>(bool forceAsync, bool isLowPriority, Func<TResult> callback)
        {
            TResult result = default(TResult);
            if (callback != null)
            {
                result = callback();
            }
            return LantavoTaskExtensions.CreateCompletedTask(result);
        }

        public Task<TResult> RunAsync<TResult>(bool forceAsync, bool isLowPriority, Func<Task<TResult>> callback)
        {
            TResult result = default(TResult);
            if (callback != null)
            {
                // Result blocks here; a failure of the inner task surfaces as an
                // AggregateException.
                result = callback().Result;
            }
            return LantavoTaskExtensions.CreateCompletedTask(result);
        }
    }
}
