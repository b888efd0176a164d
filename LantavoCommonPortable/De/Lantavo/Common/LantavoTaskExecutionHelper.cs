using System;
using System.Threading.Tasks;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Runs one worker so that runs never overlap: a RunAsync during a run queues exactly one
    /// follow-up run, and all requests made meanwhile share that follow-up's task. Each request
    /// is thus served by a run that starts after it.
    /// </summary>
    public sealed class LantavoTaskExecutionHelper
    {
        private readonly object _sync = new object();
        private Func<Task> _worker;
        private bool _running;
        private TaskCompletionSource<bool> _next;

        public LantavoTaskExecutionHelper(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsRunning
        {
            get { lock (_sync) return _running; }
        }

        public LantavoTaskExecutionHelper SetWorker(Func<Task> worker)
        {
            _worker = worker;
            return this;
        }

        /// <summary>
        /// callerName only names the request; the task completes (or faults) with the run that
        /// serves it.
        /// </summary>
        public Task RunAsync(string callerName)
        {
            lock (_sync)
            {
                if (_next == null)
                {
                    _next = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                }
                Task result = _next.Task;
                if (!_running)
                {
                    _running = true;
                    Task.Run(RunLoopAsync);
                }
                return result;
            }
        }

        private async Task RunLoopAsync()
        {
            while (true)
            {
                TaskCompletionSource<bool> completion;
                lock (_sync)
                {
                    if (_next == null)
                    {
                        _running = false;
                        return;
                    }
                    completion = _next;
                    _next = null;
                }

                try
                {
                    Func<Task> worker = _worker;
                    if (worker != null)
                    {
                        await worker().ConfigureAwait(false);
                    }
                    completion.TrySetResult(true);
                }
                catch (OperationCanceledException)
                {
                    completion.TrySetCanceled();
                }
                catch (Exception ex)
                {
                    completion.TrySetException(ex);
                }
            }
        }
    }
}
