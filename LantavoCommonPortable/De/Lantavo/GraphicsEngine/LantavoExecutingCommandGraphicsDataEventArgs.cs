namespace De.Lantavo.GraphicsEngine
{
    /// <summary>Encapsulates event data to notify that data received from a graphics i/o interface.</summary>
    public class LantavoExecutingCommandGraphicsDataEventArgs : LantavoExecutingCommandBaseEventArgs
    {
        #region Properties

        /// <summary>Gets the data.</summary>
        public byte[] Data { get; private set; }

        /// <summary>Indicates that the received data buffer is the last data buffer for the current scan.</summary>
        public bool EndOfData { get; set; }
        #endregion

        #region Construction

        /// <summary>Initializes a new instance of the <see cref="LantavoExecutingCommandGraphicsDataEventArgs"/> class.</summary>
        /// <param name="commandParameter">The command parameter.</param>
        /// <param name="data">The data.</param>
        /// <param name="endOfData">if set to <c>true</c> [last block].</param>
        public LantavoExecutingCommandGraphicsDataEventArgs(LantavoGffCommandParameter commandParameter, byte[] data, bool endOfData)
            : base(commandParameter)
        {
            // The buffer is stored by reference and not copied.
            Data = data;
            // EndOfData stays settable, so a handler can change it after the event is raised.
            EndOfData = endOfData;
        }
        #endregion
    }
}
