using System;
using System.Threading;
using System.Threading.Tasks;

namespace De.Lantavo.Common
{
    /// <summary>
    /// What the work method of a LantavoBackgroundWorkerVoid gets: its argument and the
    /// cancellation handshake (IsCancellationRequested, then CancellationProcessed when the work
    /// stops because of it).
    /// </summary>
    public class LantavoBackgroundWorkerParameterVoid<TArgument>
    {
        private readonly LantavoBackgroundWorkerVoid<TArgument> _worker;

        internal LantavoBackgroundWorkerParameterVoid(LantavoBackgroundWorkerVoid<TArgument> worker, TArgument argument)
        {
            _worker = worker;
            Argument = argument;
        }

        public TArgument Argument { get; }

        internal bool IsCancellationProcessed { get; private set; }

        public bool IsCancellationRequested()
        {
            return _worker.IsCancellationRequested;
        }

        public void CancellationProcessed()
        {
            IsCancellationProcessed = true;
        }
    }

    /// <summary>
    /// The outcome handed to the effect method after the work: the argument, the exception the
    /// work threw (or null) and whether it stopped on a cancellation request.
    /// </summary>
    public class LantavoBackgroundWorkerEffectVoid<TArgument>
    {
        internal LantavoBackgroundWorkerEffectVoid(TArgument argument, Exception exception, bool isCancellationProcessed)
        {
            Argument = argument;
            Exception = exception;
            IsCancellationProcessed = isCancellationProcessed;
        }

        public TArgument Argument { get; }
        public Exception Exception { get; }
        public bool IsCancellationProcessed { get; }
    }

    /// <summary>
    /// Runs one operation at a time on a pool thread: doWork(parameter), then handleEffect(effect)
    /// on the same thread. StartOperation while an operation runs throws InvalidOperationException.
    /// </summary>
    public class LantavoBackgroundWorkerVoid<TArgument>
    {
        private readonly Action<LantavoBackgroundWorkerParameterVoid<TArgument>> _doWork;
        private readonly Action<LantavoBackgroundWorkerEffectVoid<TArgument>> _handleEffect;
        private readonly object _sync = new object();
        private volatile bool _cancellationRequested;
        private bool _isBusy;

        public LantavoBackgroundWorkerVoid(Action<LantavoBackgroundWorkerParameterVoid<TArgument>> doWork, Action<LantavoBackgroundWorkerEffectVoid<TArgument>> handleEffect)
        {
            _doWork = doWork ?? throw new ArgumentNullException("doWork");
            _handleEffect = handleEffect;
        }

        public bool IsBusy
        {
            get { lock (_sync) return _isBusy; }
        }

        internal bool IsCancellationRequested => _cancellationRequested;

        public void StartOperation(TArgument argument)
        {
            lock (_sync)
            {
                if (_isBusy) throw new InvalidOperationException("The background worker is busy.");
                _isBusy = true;
                _cancellationRequested = false;
            }
            Task.Run(() => Run(argument));
        }

        /// <summary>
        /// Asks the running operation to stop; it sees the request through its parameter.
        /// </summary>
        public void RequestCancellation()
        {
            _cancellationRequested = true;
        }

        private void Run(TArgument argument)
        {
            var parameter = new LantavoBackgroundWorkerParameterVoid<TArgument>(this, argument);
            Exception error = null;
            try
            {
                _doWork(parameter);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            lock (_sync)
            {
                _isBusy = false;
            }
            try
            {
                _handleEffect?.Invoke(new LantavoBackgroundWorkerEffectVoid<TArgument>(argument, error, parameter.IsCancellationProcessed));
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex, "Thrown by the effect handler of a background worker.");
            }
        }
    }
}
