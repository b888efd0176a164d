namespace De.Lantavo.GraphicsEngine
{
    /// <summary>Event argument class for executing command, that doesn't give detailed information during its process.</summary>
    public class LantavoExecutingCommandEventArgs : LantavoExecutingCommandBaseEventArgs
    {
        #region Properties

        /// <summary>Gets the result of the command.</summary>
        public object Result { get; private set; }

        /// <summary>Gets the name of the log file.</summary>
        public string LogFile
        {
            get
            {
                 // Unlike the base class, this allows a null command parameter and returns an
                 // empty string for it.
                 if(CommandParameter == null)
                {
                    return string.Empty;
                }
                // Can still be null when the parameter's log file was never set.
                return CommandParameter.LogFile;
            }
        }

        #endregion

        #region Construction

        /// <summary>Initializes a new instance of the <see cref="LantavoExecutingCommandEventArgs"/> class.</summary>
        /// <param name="commandParameter">The command parameter.</param>
        /// <param name="result">The result.</param>
        public LantavoExecutingCommandEventArgs(LantavoGffCommandParameter commandParameter, object result) : base(commandParameter)
        {
            // The result is untyped; its real type depends on the command that produced it.
            Result = result;
        }
        #endregion
    }
}
