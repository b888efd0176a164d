namespace De.Lantavo.GraphicsEngine
{
    /// <summary>Progress of executing command.</summary>
    public class LantavoExecutingCommandProgressEventArgs : LantavoExecutingCommandBaseEventArgs
    {
        #region Properties

        /// <summary>Gets the progress.</summary>
        public double Progress { get; private set; }

        /// <summary>
        /// Set to true, if processing should be aborted.
        /// </summary>
        public bool DoInterrupt { get; set; }

        #endregion

        #region Construction

        /// <summary>Initializes a new instance of the <see cref="LantavoExecutingCommandProgressEventArgs"/> class.</summary>
        /// <param name="commandParameter">The command parameter.</param>
        /// <param name="progress">The progress.</param>
        public LantavoExecutingCommandProgressEventArgs(LantavoGffCommandParameter commandParameter, double progress)
            : base(commandParameter)
        {
            // Progress is stored as given; its scale is set by whoever raises the event.
            Progress = progress;
            // A handler sets this flag to true to ask the running command to abort.
            DoInterrupt = false;
        }

        #endregion
    }
}
