/*
 * Application base that lets startup proceed only when this process freshly created a named system
 * mutex. A derived class then decides whether to continue or to exit with a code. The non-generic
 * class holds the exit codes and their text, and the generic class keeps the mutex in static
 * state. TryCreateMutex has to run before WPF startup, because OnStartup only reads MutexCreated
 * and shuts down with NoMutexCreated when it is false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using De.Lantavo.Common;

using Environment = System.Environment;

namespace De.Lantavo.Client.Common.Views {
	public abstract class LantavoMutexApplication : LantavoWpfApplication {
		public enum ExitCode {
			NormalOperation = 0,
			NoMutexCreated = -1,
			ErrorDuringStartup = -2,
			ExceptionDuringStartup = -3,
			InvalidCommandLineArguments = -4,
			InvalidCommandLineSwitch = -5,
			InvalidCommandLineData = -6
		}

		/// <summary>
		/// Casting to ExitCode accepts any integer, even undefined ones, so only 0 and null count
		/// as normal.
		/// </summary>
		public static Boolean IsNormalOrNoExitCode(Int32? exitCode) {
			return LantavoMutexApplication.IsNormalOrNoExitCode(exitCode is null ? default(ExitCode?) : (ExitCode)exitCode);
		}

		public static Boolean IsNormalOrNoExitCode(ExitCode? exitCode) {
			return exitCode is null || exitCode == ExitCode.NormalOperation;
		}

		public static String GetExitCodeExplanation(ExitCode? exitCode) {
			return LantavoMutexApplication.GetExitCodeExplanation(exitCode is null ? default(Int32?) : (Int32)exitCode);
		}

		/// <summary>
		/// For example, -1 gives "-1 = NoMutexCreated", 7 gives "7 = unknown" and null gives
		/// "none".
		/// </summary>
		public static String GetExitCodeExplanation(Int32? exitCode) {
			if (exitCode == null) {
				return "none";
			}

			return exitCode.Value.ToString() + " = " + (LantavoMutexApplication.GetExitCodeEnumName(exitCode.Value) ?? "unknown");
		}

		public static String GetExitCodeEnumName(Int32 exitCode) {
			if (!Enum.IsDefined(typeof(ExitCode), exitCode)) {
				return null;
			}

			return ((ExitCode)exitCode).ToString();
		}

		protected LantavoMutexApplication() {
		}
	}

	public abstract class LantavoMutexApplication<TMainWindow> : LantavoMutexApplication where TMainWindow : Window, new() {
		/// <summary>
		/// The first command-line element is the program name, so it is skipped.
		/// </summary>
		protected static IReadOnlyList<String> CommandLineArguments { get; } = Environment.GetCommandLineArgs().Skip(1).ToArray();
		protected static Mutex MutexInstance { get; private set; }
		protected static String MutexName { get; private set; }
		protected static Boolean MutexCreated { get; private set; }

		/// <summary>
		/// Return null to continue to the main window, or an exit code to shut down with it.
		/// </summary>
		protected virtual Task<Int32?> HandleStartupAsync() {
			return LantavoTaskExtensions.CreateCompletedTask<Int32?>(default(Int32?));
		}

		/// <summary>
		/// Once MutexCreated is set, a further call returns false without touching the mutex.
		/// </summary>
		protected static Boolean TryCreateMutex(Assembly applicationAssembly, String splashScreenResource) {
			if (applicationAssembly == null) {
				throw new ArgumentNullException(nameof(applicationAssembly));
			}

			if (LantavoMutexApplication<TMainWindow>.MutexCreated) {
				return false;
			}

			Exception exception = null;

			try {
				// The name is the assembly file name without its extension, so all instances of
				// one executable compete for the same mutex.
				LantavoMutexApplication<TMainWindow>.MutexName = Path.GetFileNameWithoutExtension(applicationAssembly.Location);

				Boolean initiallyOwned;
				Mutex mutex = null;
				try {
					// The out value tells whether this call created the named mutex; if another
					// process already had it, MutexCreated ends up false.
					mutex = new Mutex(true, LantavoMutexApplication<TMainWindow>.MutexName, out initiallyOwned);
					LantavoMutexApplication<TMainWindow>.MutexInstance = mutex;
					// Clearing the local after the handover keeps the finally block from disposing
					// the stored mutex.
					mutex = null;
				} finally {
					mutex?.Dispose();
				}

				LantavoMutexApplication<TMainWindow>.MutexCreated = initiallyOwned;
			} catch (NotSupportedException eNotSupported) {
				exception = eNotSupported;
			} catch (ArgumentException eArgument) {
				exception = eArgument;
			} catch (WaitHandleCannotBeOpenedException eWaitHandleCannotBeOpened) {
				exception = eWaitHandleCannotBeOpened;
			} catch (UnauthorizedAccessException eUnauthorizedAccess) {
				exception = eUnauthorizedAccess;
			} catch (IOException eIO) {
				exception = eIO;
			}

			// Any caught exception counts as failure instead of propagating.
			if (exception != null) {
				LantavoMutexApplication<TMainWindow>.MutexCreated = false;
			}

			// On failure the static state is cleared, so a later call starts from scratch.
			if (!LantavoMutexApplication<TMainWindow>.MutexCreated) {
				LantavoMutexApplication<TMainWindow>.MutexInstance?.Dispose();
				LantavoMutexApplication<TMainWindow>.MutexInstance = null;
				LantavoMutexApplication<TMainWindow>.MutexName = null;
			} else if (splashScreenResource != null) {
				SplashScreen splashScreen = new SplashScreen(applicationAssembly, splashScreenResource);

				// The splash screen appears only for the instance that got the mutex; autoClose
				// lets WPF close it once the application has loaded.
				splashScreen.Show(autoClose: true, topMost: false);
			}

			return LantavoMutexApplication<TMainWindow>.MutexCreated;
		}

		protected void CallShutdown(ExitCode exitCode) {
			this.CallShutdown((Int32)exitCode);
		}

		protected void CallShutdown(Int32 exitCode) {
			LantavoTracer.TraceInfo("Shutdown({0}) [{1}]", exitCode, LantavoMutexApplication.GetExitCodeExplanation(exitCode));

			base.Shutdown(exitCode);
		}

		/// <summary>
		/// This is an async void method, so WPF regains control at the first await. An exception
		/// from HandleStartupAsync or from window creation leads to shutdown with
		/// ExceptionDuringStartup (-3).
		/// </summary>
		protected sealed override async void OnStartup(StartupEventArgs e) {
			if (LantavoMutexApplication<TMainWindow>.MutexCreated) {
				LantavoTracer.TraceWarning("Startup: Mutex Created.");

				try {
					Int32? exitCode = await this.HandleStartupAsync().ConfigureAwait(continueOnCapturedContext: true);
					LantavoTracer.TraceWarning("Startup: The exit from 'HandleStartupAsync()' code is '{0}'.", exitCode);

					if (exitCode != null) {
						LantavoTracer.TraceWarning("Startup: Will call shutdown.");
						this.CallShutdown(exitCode.Value);
						LantavoTracer.TraceWarning("Startup: shutdown called.");
					} else {
						LantavoTracer.TraceWarning("Startup: Will raise OnStartup.");
						base.OnStartup(e);
						LantavoTracer.TraceWarning("Startup: OnStartup raised.");

						LantavoTracer.TraceWarning("Startup: Will set visiblility to 'Visible'....");
						TMainWindow mainWindow = new TMainWindow();
						mainWindow.Visibility = Visibility.Visible;
						LantavoTracer.TraceWarning("Startup: ... visiblility set to 'Visible'.");
					}
				} catch (Exception exception) {
					LantavoTracer.TraceException(exception);
					this.CallShutdown(ExitCode.ExceptionDuringStartup);
				}
			} else {
				LantavoTracer.TraceError("Startup: Could not create Mutex. Will shut down.");
				this.CallShutdown(ExitCode.NoMutexCreated);
				LantavoTracer.TraceError("Startup: Shutdown called.");
			}

			LantavoTracer.TraceWarning("Startup: Leaving OnStartup method.");
		}

		protected sealed override void OnExit(ExitEventArgs e) {
			try {
				base.OnExit(e);
			} catch (Exception exception) {
				LantavoTracer.TraceException(exception);
			} finally {
				// The mutex is disposed in finally so that this happens even when the base exit
				// handling throws.
				LantavoMutexApplication<TMainWindow>.MutexInstance?.Dispose();
			}
		}
	}
}
