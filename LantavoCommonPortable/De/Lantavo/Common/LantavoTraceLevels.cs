using System;

namespace De.Lantavo.Common
{
    /// <summary>
    /// Trace levels as flags: a line is written when its level shares a bit with the configured
    /// TraceLevels. The plural names are the usual combinations for the config ("Errors",
    /// "Warnings", "All").
    /// </summary>
    [Flags]
    public enum LantavoTraceLevels
    {
        None = 0,
        Fatal = 0x1,
        Error = 0x2,
        Warning = 0x4,
        Info = 0x8,
        Debug = 0x10,
        VeryVerbose = 0x20,
        ErrorMessages = 0x40,
        Options = 0x80,
        Search = 0x100,
        LantavoNewTools = 0x200,
        EntryExit = 0x400,

        Errors = Fatal | Error | ErrorMessages,
        Warnings = Errors | Warning,
        Standard = Warnings | Info,
        All = 0x7FF,
    }
}
