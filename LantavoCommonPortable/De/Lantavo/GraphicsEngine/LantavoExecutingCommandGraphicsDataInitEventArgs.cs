namespace De.Lantavo.GraphicsEngine
{
    /// <summary>For events that notify that graphics data handling (sending or receiving) will be initialized.</summary>
    public class LantavoExecutingCommandGraphicsDataInitEventArgs : LantavoExecutingCommandBaseEventArgs
    {
        #region Properties

        /// <summary>Gets the format of the data.</summary>
        public LantavoGraphicsDataFormat DataFormat { get; private set; }
        #endregion

        #region Construction

        /// <summary>Initializes a new instance of the <see cref="LantavoExecutingCommandGraphicsDataInitEventArgs" /> class.</summary>
        /// <param name="commandParameter">The command parameter.</param>
        /// <param name="dataFormat">The data format.</param>
        public LantavoExecutingCommandGraphicsDataInitEventArgs(LantavoGffCommandParameter commandParameter, LantavoGraphicsDataFormat dataFormat) : base(commandParameter)
        {
            // The format is sent before any data buffers, so receivers can set up before data
            // arrives.
            DataFormat = dataFormat;
        }

        #endregion
    }
}
