/*
 * Gates numbered sub-processes so they run strictly by consecutive number. Each public call
 * changes state under _sync and then calls TryAdvance, which starts one ProcessAsync loop on the
 * thread pool unless a loop is already running or the process is paused, blocked or completed. The
 * loop runs the starting task once and then takes sub-processes while the next number is pending.
 * It stops when that number is missing, and a later call restarts it. CompleteAsync ends the
 * process on the final sub-process or on any failure, and later adds and pauses are refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Runs the sub-processes of one process in the order of their numbers (1, 2, 3, …), however
    /// they arrive: a sub-process waits until all lower numbers have run. Nothing runs while the
    /// process is paused or blocked by another process (TBlocker ids); first the starting task
    /// runs, and after the final sub-process (or the first failing one, reported through
    /// ProcessException and ProcessExceptionOrderNumber) the completing task runs once.
    /// Sub-process actions run through taskRun (e.g. on the dispatcher).
    /// </summary>
    public class LantavoProcessSynchronizer<TBlocker>
    {
        private readonly object _sync = new object();
        private readonly HashSet<TBlocker> _blockers;
        private readonly Func<Action, Task> _taskRun;
        private readonly Func<LantavoProcessSynchronizer<TBlocker>, Task> _startingTask;
        private readonly Func<LantavoProcessSynchronizer<TBlocker>, Task> _completingTask;
        /// <summary>
        /// Sub-processes waiting to run, keyed by order number; Item1 marks the final one and Item2
        /// is the action.
        /// </summary>
        private readonly SortedDictionary<int, Tuple<bool, Action>> _pending = new SortedDictionary<int, Tuple<bool, Action>>();
        private bool _paused;
        /// <summary>
        /// True while a ProcessAsync loop exists; this keeps to one loop at a time, so
        /// sub-processes never overlap.
        /// </summary>
        private bool _running;
        /// <summary>
        /// Set by the first loop, so the starting task runs once even when the loop stops and
        /// restarts after pauses or gaps.
        /// </summary>
        private bool _started;
        private bool _completed;
        /// <summary>
        /// The only number allowed to run next; it moves past a number only after that sub-process
        /// succeeded.
        /// </summary>
        private int _nextOrderNumber = 1;

        public LantavoProcessSynchronizer(bool isPaused, IEnumerable<TBlocker> blockers, Func<Action, Task> taskRun,
            Func<LantavoProcessSynchronizer<TBlocker>, Task> startingTask, Func<LantavoProcessSynchronizer<TBlocker>, Task> completingTask)
        {
            _paused = isPaused;
            _blockers = new HashSet<TBlocker>(blockers ?? Enumerable.Empty<TBlocker>());
            _taskRun = taskRun;
            _startingTask = startingTask;
            _completingTask = completingTask;
        }

        public Exception ProcessException { get; private set; }

        public int ProcessExceptionOrderNumber { get; private set; }

        public bool IsCompleted
        {
            get { lock (_sync) return _completed; }
        }

        /// <summary>
        /// False if the process has completed already.
        /// </summary>
        public bool TrySetProcessPaused(bool paused)
        {
            lock (_sync)
            {
                if (_completed) return false;
                _paused = paused;
                TryAdvance();
                return true;
            }
        }

        public bool RemoveBlocker(TBlocker blocker, bool advance)
        {
            lock (_sync)
            {
                bool removed = _blockers.Remove(blocker);
                // Passing false lets a caller drop several blockers before anything resumes.
                if (advance) TryAdvance();
                return removed;
            }
        }

        /// <summary>
        /// False if the process has completed, or the number is taken or already passed.
        /// </summary>
        public bool AddSubProcess(bool isFinalSubProcess, int orderNumber, Action action)
        {
            lock (_sync)
            {
                // Example: after 1 and 2 have run, _nextOrderNumber is 3, so adding 2 again
                // returns false, and so does adding 5 twice.
                if (_completed || orderNumber < _nextOrderNumber || _pending.ContainsKey(orderNumber)) return false;
                _pending[orderNumber] = Tuple.Create(isFinalSubProcess, action);
                TryAdvance();
                return true;
            }
        }

        private void TryAdvance()
        {
            if (_running || _completed || _paused || _blockers.Count > 0) return;
            _running = true;
            // Task.Run returns without waiting, so the loop first takes _sync after the caller's
            // lock is released.
            Task.Run(ProcessAsync);
        }

        private async Task ProcessAsync()
        {
            bool startNow;
            lock (_sync)
            {
                startNow = !_started;
                _started = true;
            }
            if (startNow && _startingTask != null)
            {
                try
                {
                    await _startingTask(this).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // A failing starting task completes the process with order number 0 before any
                    // sub-process runs.
                    await CompleteAsync(ex, 0).ConfigureAwait(false);
                    return;
                }
            }

            while (true)
            {
                int orderNumber;
                Tuple<bool, Action> subProcess;
                lock (_sync)
                {
                    // Pausing or a blocker takes effect only here, between sub-processes; the one
                    // already running finishes.
                    if (_paused || _blockers.Count > 0 || !_pending.TryGetValue(_nextOrderNumber, out subProcess))
                    {
                        _running = false;
                        return;
                    }
                    orderNumber = _nextOrderNumber;
                    _pending.Remove(orderNumber);
                }

                try
                {
                    if (subProcess.Item2 != null)
                    {
                        // With _taskRun the loop awaits the returned task, so a fault there is
                        // caught below. Without it the action runs on the loop's pool thread.
                        if (_taskRun != null) await _taskRun(subProcess.Item2).ConfigureAwait(false);
                        else subProcess.Item2();
                    }
                }
                catch (Exception ex)
                {
                    await CompleteAsync(ex, orderNumber).ConfigureAwait(false);
                    return;
                }

                lock (_sync)
                {
                    // Advanced only after success, so a failed number never counts as passed.
                    _nextOrderNumber = orderNumber + 1;
                }
                // Any higher numbers still pending are discarded by CompleteAsync.
                if (subProcess.Item1)
                {
                    await CompleteAsync(null, 0).ConfigureAwait(false);
                    return;
                }
            }
        }

        private async Task CompleteAsync(Exception exception, int orderNumber)
        {
            lock (_sync)
            {
                // Set before the completing task runs, so calls made from within it see the
                // process as completed.
                _completed = true;
                _running = false;
                _pending.Clear();
                ProcessException = exception;
                ProcessExceptionOrderNumber = orderNumber;
            }
            if (_completingTask != null)
            {
                try
                {
                    await _completingTask(this).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Faults of the completing task are only traced; the process stays completed
                    // either way.
                    LantavoTracer.TraceException(ex, "Thrown by the completing task of a process synchronizer.");
                }
            }
        }
    }
}
