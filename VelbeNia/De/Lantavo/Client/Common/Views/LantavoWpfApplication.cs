/*
 * Application base that traces each unhandled dispatcher exception and removes that handler on
 * exit.
 */
using System.Windows;
using System.Windows.Threading;

using De.Lantavo.Common;

namespace De.Lantavo.Client.Common.Views {
	public abstract class LantavoWpfApplication : Application {
		public LantavoWpfApplication() {
			this.Dispatcher.UnhandledException += this.Dispatcher_UnhandledException;
		}

		/// <summary>
		/// Handled is left unset, so the exception keeps its default effect; a failure while
		/// tracing is traced in turn rather than thrown.
		/// </summary>
		private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
			try {
				LantavoTracer.TraceException(e.Exception, ">>> Unhandled exception! <<<");
			} catch (System.Exception exception) {
				LantavoTracer.TraceException(exception);
			}
		}

		protected override void OnExit(ExitEventArgs e) {
			base.OnExit(e);

			this.Dispatcher.UnhandledException -= this.Dispatcher_UnhandledException;
		}
	}
}
