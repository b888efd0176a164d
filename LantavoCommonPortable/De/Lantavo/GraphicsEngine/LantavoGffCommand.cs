using System;
using System.Globalization;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// Command base class.
    /// </summary>
    public class LantavoGffCommand
    {
        /// <summary>Gets command type</summary>
        public LantavoGffCommandType CommandType
        {
            // Reads through to the parameter, so the type cannot differ from the one the parameter
            // was built with.
            get { return CommandParameter.CommandType; }
        }

        /// <summary>Gets command parameter</summary>
        public LantavoGffCommandParameter CommandParameter { get; private set; }

        /// <summary>Gets or sets execution time</summary>
        /// <value>Execution time.</value>
        public TimeSpan ExecutionTime { get; set; }

        /// <summary>Gets the reference Id.</summary>
        public long ReferenceId { get; private set; }

        /// <summary>Gets the log file name.</summary>
        public string LogFile
        {
            get
            {
                // An unset log file reads as an empty string, so callers never get null here.
                return this.CommandParameter.LogFile ?? string.Empty;
            }
        }

        /// <summary>Constructor with required parameters.</summary>
        /// <param name="commandParameter">Command parameter.</param>
        /// <param name="referenceId">Reference Id.</param>
        public LantavoGffCommand(LantavoGffCommandParameter commandParameter, long referenceId)
        {
            // The parameter is required because the command type, priority and log file are all
            // read from it.
            CommandParameter = commandParameter ?? throw new ArgumentNullException("commandParameter");
            ReferenceId = referenceId;
        }

        /// <summary>Checks for certain scanner command.</summary>
        /// <param name="scannerCommand">Scanner command.</param>
        /// <returns>True if matching.</returns>
        public bool IsScannerCommand( LantavoScannerCommand scannerCommand)
        {
            // Any parameter that is not a scanner parameter yields null here, which never equals
            // an enum value, so this returns false for every other command type.
            return ( this.CommandParameter as LantavoGffCommandParameterScanner)?.ScannerCommand == scannerCommand;
        }


        /// <summary>Compares the priority of 2 commands.</summary>
        /// <param name="other">Command to compare with.</param>
        /// <returns>-1 = other has higher priority, +1 other has lower priority.</returns>
        public int ComparePriority(LantavoGffCommand other)
        {
            // A null other counts as lower priority, so a real command always sorts ahead of a
            // missing one.
            int result = 1;
            if (other != null)
            {
                // Priority is compared first; a positive result means this command's priority
                // value is the larger one.
                result = CommandParameter.CommandPriority.CompareTo(other.CommandParameter.CommandPriority);
                if (result == 0)
                {
                    // JobRank breaks ties; a higher rank means a higher job priority, so it
                    // compares greater. Example: this rank 5.0 against other rank 2.0 gives +1.
                    result = CommandParameter.JobRank.CompareTo(other.CommandParameter.JobRank);
                }
            }
            return result;
        }

        /// <summary>Provides diagnostics information.</summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            // Invariant culture keeps the diagnostic text the same on every machine locale.
            return String.Format(CultureInfo.InvariantCulture, "(CommandType={0}, ReferenceId={1}, CommandParameter={2})", this.CommandType, this.ReferenceId, CommandParameter);
        }
    }
}
