using System;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>A base class for event arguments of GFF commands.</summary>
    public abstract class LantavoExecutingCommandBaseEventArgs : EventArgs
    {
        /// <summary>Gets the command parameter.</summary>
        public LantavoGffCommandParameter CommandParameter { get; private set; }

        #region Construction

        /// <summary>Initializes a new instance of the <see cref="LantavoExecutingCommandBaseEventArgs"/> class.</summary>
        /// <param name="commandParameter">The command parameter.</param>
        protected LantavoExecutingCommandBaseEventArgs(LantavoGffCommandParameter commandParameter)
        {
            // Stored without a null check; see LantavoExecutingCommandEventArgs.LogFile, which
            // checks for null.
            CommandParameter = commandParameter;
        }

        #endregion
    }
}
