using System;
using System.Threading.Tasks;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Task helpers: completed tasks, synchronous workers as task functions, WaitSync for
    /// blocking waits, and WaitNot for tasks that are started but not awaited (their faults are
    /// traced instead of lost).
    /// </summary>
    public static class LantavoTaskExtensions
    {
        public static Task CreateCompletedTask()
        {
            return Task.CompletedTask;
        }

        public static Task<TResult> CreateCompletedTask<TResult>(TResult result)
        {
            return Task.FromResult(result);
        }

        /// <summary>
        /// Wraps a synchronous worker as a task function: it runs when the function is called and
        /// a thrown exception becomes the fault of the returned task.
        /// </summary>
        public static Func<Task> CreateCompletedTaskFunction(Action action)
        {
            return () =>
            {
                try
                {
                    action();
                    return Task.CompletedTask;
                }
                catch (Exception ex)
                {
                    return Task.FromException(ex);
                }
            };
        }

        /// <summary>
        /// Waits for the task on the calling thread and returns its result; a fault or
        /// cancellation gives default(TResult), traced (naming className.methodName) when
        /// traceException is true.
        /// </summary>
        public static TResult WaitSync<TResult>(this Task<TResult> task, string className = null, string methodName = null, bool traceException = true)
        {
            if (task == null) return default(TResult);
            try
            {
                return task.GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                if (traceException)
                {
                    LantavoTracer.TraceException(ex, "Thrown by a task waited for in {0}.{1}.", className, methodName);
                }
                return default(TResult);
            }
        }

        public static void WaitSync(this Task task, string className = null, string methodName = null, bool traceException = true)
        {
            if (task == null) return;
            try
            {
                task.GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                if (traceException)
                {
                    LantavoTracer.TraceException(ex, "Thrown by a task waited for in {0}.{1}.", className, methodName);
                }
            }
        }

        /// <summary>
        /// Does not wait for the task; a fault is traced with the given names when it occurs, a
        /// cancellation as info.
        /// </summary>
        public static void WaitNot(this Task task, string name = null, string detail = null)
        {
            if (task == null) return;
            string what = detail == null ? name : name + "." + detail;
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Exception ex = t.Exception.InnerExceptions.Count == 1 ? t.Exception.InnerException : t.Exception;
                    LantavoTracer.TraceException(ex, "Task not awaited ('{0}') failed.", what);
                }
                else if (t.IsCanceled)
                {
                    LantavoTracer.TraceInfo("Task not awaited ('{0}') was canceled.", what);
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
