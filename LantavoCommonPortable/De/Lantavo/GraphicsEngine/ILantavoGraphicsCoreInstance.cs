using System;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// Interface for a graphics core, which can be used to run a gff command
    /// </summary>
    public interface ILantavoGraphicsCoreInstance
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
        /// Raised when command processing updates cost tracking data.
        /// </summary>
        event EventHandler<LantavoExecutingCommandCostTrackingEventArgs> ExecutingCommandCostTracking;

        /// <summary>
        /// Occurs when progress of running command changes.
        /// </summary>
        event EventHandler<LantavoExecutingCommandProgressEventArgs> ExecutingCommandProgress;

        /// <summary>
        /// Occurs when current graphics core failed.
        /// </summary>
        event EventHandler<EventArgs> CoreFailed;

        /// <summary>
        /// Occurs when core was initialized.
        /// </summary>
        event EventHandler<EventArgs> CoreInitialized;

        /// <summary>
        /// Occurs when next page as ps data is available after splitting data in pages (Ex: Multipages PS files in redump)
        /// </summary>
        event EventHandler<LantavoExecutingCommandMultipagePsEventArgs> ExecutingCommandMultipagePs;

        /// <summary>
        /// Occurs when next graphics data is available
        /// </summary>
        event EventHandler<LantavoExecutingCommandGraphicsDataEventArgs> ExecutingCommandGraphicsData;

        /// <summary>
        /// Occurs when  graphics data is in the init message (at start of command)
        /// </summary>
        event EventHandler<LantavoExecutingCommandGraphicsDataInitEventArgs> ExecutingCommandGraphicsDataInit;

        /// <summary>
        /// Occurs when scanner status was received.
        /// </summary>
        event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is busy.
        /// </summary>
        bool Busy { get; set; }

        /// <summary>
        /// Gets the current command. Returns null, if there is no command to exected.
        /// </summary>
        LantavoGffCommand CurrentCommand { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// Gets the id.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Command the specified gff command will execute.
        /// </summary>
        void ExecuteCommand(LantavoGffCommand gffCommand);
    }
}
