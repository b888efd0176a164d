using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>Command parameter for separation of multi page PS documents.</summary>
    public class LantavoGffCommandParameterMultipagePsSeparation : LantavoGffCommandParameter
    {
        #region Properties

        /// <summary>Gets the print object.</summary>
        public LantavoPrintObject PrintObject { get; private set; }

        /// <summary>Gets the ICC setting.</summary>
        public LantavoIccContainer IccSetting { get; private set; }

        /// <summary>Gets the page separated event handler.</summary>
        public System.EventHandler<LantavoMultipagePsEventArgs> PageSeparatedEventHandler { get; private set; }

        /// <summary>Gets the file format setting.</summary>
        public LantavoFileFormatSetting FileFormatSetting { get; protected set; }
        #endregion

        #region Construction

        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterMultipagePsSeparation" /> class.</summary>
        /// <param name="commandPriority">Command priority.</param>
        /// <param name="printObject">Print object.</param>
        /// <param name="iccSetting">The ICC setting.</param>
        /// <param name="tag">Tag.</param>
        /// <param name="fileFormatSetting">The file format setting.</param>
        public LantavoGffCommandParameterMultipagePsSeparation(
            LantavoGffCommandPriority commandPriority, 
            LantavoPrintObject printObject,
            LantavoIccContainer iccSetting,
            object tag,
            LantavoFileFormatSetting fileFormatSetting)
            : base(
                LantavoGffCommandType.MultipagePsSeparation,
                commandPriority,
                tag,
                null)
        {
            // The print object is cloned, so the separation works on a snapshot taken at
            // construction.
            this.PrintObject = ClonePrintObjectForGraphicsEngine(printObject);
            // This overload passes no progress handler and sets no page handler, so both stay
            // null.
            this.IccSetting = iccSetting;
            FileFormatSetting = fileFormatSetting;
        }

        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterMultipagePsSeparation"/> class.</summary>
        /// <param name="commandPriority">Command priority.</param>
        /// <param name="printObject">Print object.</param>
        /// <param name="iccSetting">The ICC setting.</param>
        /// <param name="tag">Tag.</param>
        /// <param name="fileFormatSetting">The file format setting.</param>
        /// <param name="pageSeparatedEventHandler">The page separated event handler.</param>
        public LantavoGffCommandParameterMultipagePsSeparation(
            LantavoGffCommandPriority commandPriority,
            LantavoPrintObject printObject,
            LantavoIccContainer iccSetting,
            object tag,
            LantavoFileFormatSetting fileFormatSetting,
            System.EventHandler<LantavoMultipagePsEventArgs> pageSeparatedEventHandler)
            : base(
                LantavoGffCommandType.MultipagePsSeparation,
                commandPriority,
                tag,
                null)
        {
            // Same snapshot as in the other overloads.
            this.PrintObject = ClonePrintObjectForGraphicsEngine(printObject);
            this.IccSetting = iccSetting;
            FileFormatSetting = fileFormatSetting;
            // The page separated handler is set only by this overload; the progress handler stays
            // null here.
            this.PageSeparatedEventHandler = pageSeparatedEventHandler;
        }

        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterMultipagePsSeparation"/> class.</summary>
        /// <param name="commandPriority">Command priority.</param>
        /// <param name="printObject">Print object.</param>
        /// <param name="iccSetting">The ICC setting.</param>
        /// <param name="tag">Tag.</param>
        /// <param name="fileFormatSetting">The file format setting.</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        public LantavoGffCommandParameterMultipagePsSeparation(
            LantavoGffCommandPriority commandPriority,
            LantavoPrintObject printObject,
            LantavoIccContainer iccSetting,
            object tag,
            LantavoFileFormatSetting fileFormatSetting,
            System.EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler)
            : base(
                LantavoGffCommandType.MultipagePsSeparation,
                commandPriority,
                tag,
                progressEventHandler)
        {
            // The progress handler goes to the base class. The page separated handler stays null
            // in this overload.
            this.PrintObject = ClonePrintObjectForGraphicsEngine(printObject);
            this.IccSetting = iccSetting;
            FileFormatSetting = fileFormatSetting;
        }
        #endregion
    }
}
