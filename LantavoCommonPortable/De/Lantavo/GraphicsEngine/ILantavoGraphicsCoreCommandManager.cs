using System;

#pragma warning disable CA1716

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// Interface for graphics engine factory command manager. Manages all graphics cores.
    /// </summary>
    public interface ILantavoGraphicsCoreCommandManager
    {
        /// <summary>
        /// Occurs when the processing of a executing command is finished.
        /// </summary>
        event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandFinished;

        /// <summary>
        /// Occurs when the processing of a executing command finished with an error.
        /// </summary>
        event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandError;

        /// <summary>
        /// Occurs when the processing of a executing command was canceled.
        /// </summary>
        event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandCanceled;

        /// <summary>
        /// Occurs when next page as ps data is available after splitting data in pages (Ex: Multipages PS files in redump)
        /// </summary>
        event EventHandler<LantavoExecutingCommandMultipagePsEventArgs> ExecutingCommandMultipagePs;

        /// <summary>
        /// Occurs when scanner status was received.
        /// </summary>
        event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;

        /// <summary>
        /// Initializes the specified number of graphics cores to use with 64 bit graphics engine factory.
        /// </summary>
        /// <param name="numberOfGraphicsCores">The number of graphics cores to use with 64 bit graphics engine factory.</param>
        /// <param name="killIdleGraphicsEngines">If true, kill instances if they aren't needed.</param>
        /// <param name="graphicsEngineDataPath">Path for graphics engine data files.</param>
        /// <param name="graphicsEngineDebugPath">Path for graphics engine debug files.</param>
        /// <param name="verbose">If true, verbose tracing is in effect.</param>
        /// <param name="maximumTextRenderSize">Maximum size in bytes of texts to be rendered by Tx5500.</param>
        /// <param name="useCheckGamutEx">If True, Tx5500 checkgamut mode DEE is used, otherwise DE1.</param>
        void Initialize(int numberOfGraphicsCores, bool killIdleGraphicsEngines, string graphicsEngineDataPath, string graphicsEngineDebugPath, bool verbose, int maximumTextRenderSize, bool useCheckGamutEx);

        /// <summary>
        /// Creates commands from the specified GFF command parameter.
        /// </summary>
        /// <param name="parameter">The GFF command parameter.</param>
        void AddCommandFromParameter(LantavoGffCommandParameter parameter);

        /// <summary>
        /// Adds commands from the specified GFF command parameter.
        /// </summary>
        /// <param name="parameter">The GFF command parameter.</param>
        /// <param name="referenceId">The reference id for all commands.</param>
        void AddCommandFromParameter(LantavoGffCommandParameter parameter, long referenceId);

        /// <summary>
        /// Clears all commands.
        /// </summary>
        /// <returns>Number of removed commands</returns>
        int ClearAllCommands();

        /// <summary>
        /// Clears all commands with specified reference id.
        /// </summary>
        /// <param name="referenceId">Reference id to remove from list.</param>
        /// <returns>Number of removed commands</returns>
        int ClearAllCommands(long referenceId);

        /// <summary>
        /// Clears all commands fulfilling the predicate.
        /// </summary>
        /// <param name="predicate">Predicate.</param>
        /// <returns>Number of removed commands</returns>
        int ClearAllCommands(Func<LantavoGffCommand, bool> predicate);

        /// <summary>
        /// Processes the next command, if available.
        /// </summary>
        void ProcessNextCommand();

        /// <summary>
        /// Stops the graphics engine.
        /// </summary>
        void StopEngine();

        /// <summary>
        /// Requests the graphics core for scanner.
        /// </summary>
        void RequestCoreForScanner();
    }
}
