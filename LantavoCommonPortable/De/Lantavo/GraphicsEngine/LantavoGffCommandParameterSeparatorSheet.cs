using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>Command for creating and printing an separator sheet.</summary>
    public class LantavoGffCommandParameterSeparatorSheet : LantavoGffCommandParameterPrint
    {
        /// <summary>Gets the text.</summary>
        public string Text { get; private set; }

        /// <summary>Gets or sets the height of the separator page in millimeter</summary>
        public double Height { get; private set; }

        #region Construction
        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterSeparatorSheet" /> class.</summary>
        /// <param name="commandPriority">Command priority.</param>
        /// <param name="printer">Printer.</param>
        /// <param name="printTask">Print task.</param>
        /// <param name="text">Text.</param>
        /// <param name="height">Height.</param>
        /// <param name="printModeSetup">Print mode setup.</param>
        /// <param name="tag">Tag.</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        public LantavoGffCommandParameterSeparatorSheet(LantavoGffCommandPriority commandPriority, LantavoPrinterInfo printer, LantavoPrintTask printTask, string text, double height, string printModeSetup, object tag, System.EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            : base(
                LantavoGffCommandType.SeparatorSheet,
                commandPriority,
                printer,
                printTask,
                printModeSetup,
                tag,
                null,
                progressEventHandler)
        {
            // Cost tracking is passed as null to the base, so separator sheets never raise cost
            // tracking events.
            Text = text;
            // Per the property documentation, the height is in millimetres; no range check is
            // made.
            Height = height;
        }
        #endregion
    }
}
