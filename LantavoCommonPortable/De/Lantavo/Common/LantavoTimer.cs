/*
 * Runs a caller-supplied async delegate on the thread pool after an initial delay and then
 * repeatedly until stopped. Start creates a CancellationTokenSource under _sync and hands it to a
 * background RunAsync loop. Stop cancels that source and clears the field, which ends the loop at
 * its next delay or check. IsRunning reports whether the field is set, and the loop clears the
 * field itself when it ends on its own, for example after a single run with a negative period.
 * Work failures never reach the loop, because RunWork swallows cancellation and traces anything
 * else.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Named timer running an async work item: first after dueTime ms, then every period ms
    /// (period &lt; 0: once). With waitForWork the next period starts when the work has finished,
    /// otherwise the work is started and not awaited. IterationNumber counts the runs since
    /// the last Start.
    /// </summary>
    public sealed class LantavoTimer : IDisposable
    {
        private readonly object _sync = new object();
        private readonly int _dueTime;
        private readonly int _period;
        private readonly bool _waitForWork;
        private readonly Func<CancellationToken, Task> _work;
        /// <summary>
        /// Set only while a run is active, and each Start creates a new source, so an old loop
        /// keeps only its own token.
        /// </summary>
        private CancellationTokenSource _cancellation;
        private long _iterationNumber;

        public LantavoTimer(string name, int dueTime, int period, bool waitForWork, Func<CancellationToken, Task> work)
        {
            Name = name;
            _dueTime = dueTime;
            _period = period;
            _waitForWork = waitForWork;
            _work = work ?? throw new ArgumentNullException("work");
        }

        public string Name { get; }

        public long IterationNumber => Interlocked.Read(ref _iterationNumber);

        public bool IsRunning
        {
            get { lock (_sync) return _cancellation != null; }
        }

        /// <summary>
        /// Starts the timer; false if it is already running.
        /// </summary>
        public bool Start()
        {
            lock (_sync)
            {
                if (_cancellation != null) return false;
                _cancellation = new CancellationTokenSource();
                Interlocked.Exchange(ref _iterationNumber, 0);
                // Copied to a local so the loop stays bound to this start's source even after Stop
                // or Restart replaces the field.
                CancellationTokenSource cancellation = _cancellation;
                Task.Run(() => RunAsync(cancellation));
                return true;
            }
        }

        /// <summary>
        /// Stops the timer; a running work item sees its token canceled.
        /// </summary>
        public bool Stop()
        {
            lock (_sync)
            {
                if (_cancellation == null) return false;
                // Cancelling makes the pending Task.Delay in RunAsync throw, which ends the loop;
                // the work item gets the same token.
                _cancellation.Cancel();
                _cancellation = null;
                return true;
            }
        }

        public void Restart()
        {
            lock (_sync)
            {
                // Stop and Start take _sync again; Monitor locks are re-entrant, so holding the
                // lock here makes the pair atomic to other callers.
                Stop();
                Start();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task RunAsync(CancellationTokenSource cancellation)
        {
            CancellationToken token = cancellation.Token;
            try
            {
                // A negative dueTime is clamped to 0, so the first run starts immediately.
                await Task.Delay(Math.Max(0, _dueTime), token).ConfigureAwait(false);
                while (!token.IsCancellationRequested)
                {
                    // Counted before the work starts, so IterationNumber includes a run that is
                    // still in progress.
                    Interlocked.Increment(ref _iterationNumber);
                    Task work = RunWork(token);
                    if (_waitForWork)
                    {
                        await work.ConfigureAwait(false);
                    }
                    if (_period < 0)
                    {
                        break;
                    }
                    // With waitForWork false this delay starts right away, so a slow work item can
                    // overlap the next one; a period of 0 reruns at once.
                    await Task.Delay(_period, token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
            lock (_sync)
            {
                // Clears the field only if it still holds this loop's source; after a Restart it
                // already holds the new source, which must stay.
                if (_cancellation == cancellation) _cancellation = null;
            }
        }

        private async Task RunWork(CancellationToken token)
        {
            try
            {
                await _work(token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Traced at Error level with the full exception text; the loop goes on with the
                // next period.
                LantavoTracer.TraceException(ex, "Thrown by the work of timer '{0}'.", Name);
            }
        }
    }
}
