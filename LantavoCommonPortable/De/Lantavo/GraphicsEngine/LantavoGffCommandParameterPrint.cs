using System;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>Command parameter of print command.</summary>
    public class LantavoGffCommandParameterPrint : LantavoGffCommandParameter
    {
        #region Properties

        /// <summary>Gets the print task.</summary>
        public LantavoPrintTask PrintTask { get; private set; }

        /// <summary>Gets the printer.</summary>
        public LantavoPrinterInfo Printer { get; private set; }

        /// <summary>Gets the print mode setup command.</summary>
        public string PrintModeSetup { get; private set; }

        /// <summary>Gets a value indicating whether to add a debug border that referrers to the SEP area.</summary>
        public bool AddDebugBorderline { get; private set; }

        /// <summary>Gets or sets the cost tracking event handler.</summary>
        public System.EventHandler<LantavoExecutingCommandCostTrackingEventArgs> CostTrackingEventHandler { get; private set; }
        #endregion

        #region Construction
        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterPrint" /> class.</summary>
        /// <param name="commandPriority">Command priority.</param>
        /// <param name="printer">Printer.</param>
        /// <param name="printTask">Print task.</param>
        /// <param name="addDebugBorder">Add debug border.</param>
        /// <param name="printModeSetup">Print mode setup.</param>
        /// <param name="tag">Tag.</param>
        /// <param name="costTrackingEventHandler">The cost tracking event handler..</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        public LantavoGffCommandParameterPrint(LantavoGffCommandPriority commandPriority, LantavoPrinterInfo printer, LantavoPrintTask printTask, bool addDebugBorder, string printModeSetup, object tag, System.EventHandler<LantavoExecutingCommandCostTrackingEventArgs> costTrackingEventHandler, System.EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler) : base(LantavoGffCommandType.Print, commandPriority, tag, progressEventHandler)
        {
            // The printer is checked before the task, so a call with both null reports the
            // printer.
            this.Printer = printer ?? throw new ArgumentNullException("printer");
            if (printTask == null)
                throw new ArgumentNullException("printTask");
            // The task is deep-cloned down to the object level, so the caller's later edits to the
            // task do not reach the print job.
            PrintTask = ClonePrintTaskForGraphicsEngine(printTask);
            this.PrintModeSetup = printModeSetup;
            // This public overload is the only one that lets the caller set the debug borderline.
            this.AddDebugBorderline = addDebugBorder;
            this.CostTrackingEventHandler = costTrackingEventHandler;
        }

        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterPrint"/> class.</summary>
        /// <param name="commandType">Type of the command.</param>
        /// <param name="commandPriority">The command priority.</param>
        /// <param name="printer">The printer.</param>
        /// <param name="printTask">The print task.</param>
        /// <param name="printModeSetup">The print mode setup.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="progressEventHandler">The progress event handler.</param>
        /// <param name="costTrackingEventHandler">The cost tracking event handler..</param>
        protected LantavoGffCommandParameterPrint(LantavoGffCommandType commandType, LantavoGffCommandPriority commandPriority, LantavoPrinterInfo printer, LantavoPrintTask printTask, string printModeSetup, object tag, System.EventHandler<LantavoExecutingCommandCostTrackingEventArgs> costTrackingEventHandler, System.EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler) : base(commandType, commandPriority, tag, progressEventHandler)
        {
            // Same checks and cloning as the public constructor; derived commands choose their own
            // command type.
            this.Printer = printer ?? throw new ArgumentNullException("printer");
            if (printTask == null)
                throw new ArgumentNullException("printTask");
            // The task is cloned for the same reason as in the public constructor.
            PrintTask = ClonePrintTaskForGraphicsEngine(printTask);
            this.PrintModeSetup = printModeSetup;
            this.CostTrackingEventHandler = costTrackingEventHandler;
            // Derived commands never draw the debug borderline.
            this.AddDebugBorderline = false;
        }
        #endregion
    }
}
