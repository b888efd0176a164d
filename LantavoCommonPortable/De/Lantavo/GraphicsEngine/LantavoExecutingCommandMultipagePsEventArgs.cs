namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// Arguments for page separated event handler.
    /// </summary>
    public class LantavoExecutingCommandMultipagePsEventArgs : LantavoExecutingCommandBaseEventArgs
    {
        /// <summary>Gets the page file path.</summary>
        public string PageFilePath { get; private set; }

        /// <summary>Gets the index of the page.</summary>
        public int PageIndex { get; private set; }

        /// <summary>
        /// Set to true, if Multipage separation should be aborted.
        /// </summary>
        public bool DoInterrupt { get; set; }

        /// <summary>Initializes a new instance of the <see cref="LantavoExecutingCommandMultipagePsEventArgs" /> class.</summary>
        /// <param name="commandParameter">Command parameter.</param>
        /// <param name="pageFilePath">Page file path.</param>
        /// <param name="pageIndex">Index of the page.</param>
        public LantavoExecutingCommandMultipagePsEventArgs(LantavoGffCommandParameter commandParameter, string pageFilePath, int pageIndex) : base(commandParameter)
        {
            // The page index is stored as given.
            PageFilePath = pageFilePath;
            PageIndex = pageIndex;
            // A handler sets this flag to true to ask for the separation to stop.
            DoInterrupt = false;
        }
    }
}
