using System;
using De.Lantavo.Common;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>Command parameter of size detect command.</summary>
    public class LantavoGffCommandParameterSizeDetect : LantavoGffCommandParameter
    {
        #region Properties
        /// <summary>Gets the input file.</summary>
        public string InputFile { get; private set; }

        /// <summary>Gets the password.</summary>
        public string Password { get; private set; }

        /// <summary>Gets if extended detection is desired.</summary>
        public bool Extended { get; private set; }

        /// <summary>Gets the size detect init event handler.</summary>
        public EventHandler<LantavoFileDetailDetectEventArgs> SizeDetectInitEventHandler { get; private set; }

        /// <summary>Gets the size detect finished event handler.</summary>
        public EventHandler<LantavoFileDetailDetectEventArgs> SizeDetectFinishedEventHandler { get; private set; }

        /// <summary>Gets the size detect page finished event handler.</summary>
        public EventHandler<LantavoPageDetailDetectEventArgs> SizeDetectPageFinishedEventHandler { get; private set; }

        /// <summary>Gets if color should be detected.</summary>
        public bool DetectColor { get; private set; }

        #endregion

        #region Construction

        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterSizeDetect" /> class.</summary>
        /// <param name="commandPriority">Command priority.</param>
        /// <param name="inputFile">Input file.</param>
        /// <param name="extended">if set to <c>true</c> [extended].</param>
        /// <param name="detectColor">if set to <c>true</c> [detect color].</param>
        /// <param name="tag">The tag.</param>
        /// <param name="sizeDetectInitEventHandler">The size detect init event handler.</param>
        /// <param name="sizeDetectFinishedEventHandler">The size detect finished event handler.</param>
        /// <param name="sizeDetectPageFinishedEventHandler">The size detect page finished event handler.</param>
        public LantavoGffCommandParameterSizeDetect(LantavoGffCommandPriority commandPriority, string inputFile, bool extended, bool detectColor, object tag, EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectInitEventHandler, EventHandler<LantavoFileDetailDetectEventArgs> sizeDetectFinishedEventHandler, EventHandler<LantavoPageDetailDetectEventArgs> sizeDetectPageFinishedEventHandler)
            : base(LantavoGffCommandType.FileSizeDetection, commandPriority, tag, null)
        {
            // No progress handler is passed to the base, so this command reports only through the
            // three detection handlers.
            this.InputFile = inputFile;
            // The password always starts as an empty string because no constructor takes one.
            this.Password = string.Empty;
            this.Extended = extended;
            // Each of the three detection handlers may be null.
            this.SizeDetectInitEventHandler = sizeDetectInitEventHandler;
            this.SizeDetectFinishedEventHandler = sizeDetectFinishedEventHandler;
            this.SizeDetectPageFinishedEventHandler = sizeDetectPageFinishedEventHandler;
            this.DetectColor = detectColor;
        }
        #endregion
        #region Overrides
        
        /// <summary>Provides diagnostics information.</summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            // The password is part of this string, so it appears wherever the parameter is written
            // to a log.
            return "InputFile=" + this.InputFile + ", Password=" + this.Password + ", Extended=" + this.Extended;
        }
        #endregion

    }
}
