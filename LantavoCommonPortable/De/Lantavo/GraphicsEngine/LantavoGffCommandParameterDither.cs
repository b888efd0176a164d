/*
 * Gathers what a dither command needs and tags it with the Dither command type, passing priority,
 * tag and progress handler to the base. The print object is stored as a detached copy; the output
 * file name, ICC container and file format setting are stored as given.
 */
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>Command parameter of dither command.</summary>
    public class LantavoGffCommandParameterDither : LantavoGffCommandParameter
    {
        /// <summary>Gets the print object.</summary>
        public LantavoPrintObject PrintObject { get; private set; }

        /// <summary>Gets the output file.</summary>
        public string OutputFile { get; protected set; }

        /// <summary>Gets the ICC container.</summary>
        public LantavoIccContainer IccContainer { get; private set; }

        /// <summary>Gets the file format setting.</summary>
        public LantavoFileFormatSetting FileFormatSetting { get; protected set; }

        #region Construction

        /// <summary>Initializes a new instance of the <see cref="LantavoGffCommandParameterDither"/> class.</summary>
        public LantavoGffCommandParameterDither(
            LantavoGffCommandPriority commandPriority,
            LantavoPrintObject printObject, 
            string outputFileName,
            LantavoIccContainer iccContainer,
            object tag,
            LantavoFileFormatSetting fileFormatSetting,
            System.EventHandler<LantavoExecutingCommandProgressEventArgs> progressEventHandler
            )
            : base(
                LantavoGffCommandType.Dither,
                commandPriority,
                tag,
                progressEventHandler
                )
        {
            // This check must come before cloning, because the clone helper reads
            // printObject.PrintTask at once.
            if (printObject == null)
                throw new System.ArgumentNullException("printObject");

            // The copy gets its own print task whose PrintObjects holds only the copy; other
            // writable properties are copied by reflection, so reference-type values stay shared
            // with the caller's object.
            PrintObject = ClonePrintObjectForGraphicsEngine(printObject);
            // These three values are not null-checked, so each may be null.
            OutputFile = outputFileName;
            IccContainer = iccContainer;
            FileFormatSetting = fileFormatSetting;
        }
        #endregion
    }
}
