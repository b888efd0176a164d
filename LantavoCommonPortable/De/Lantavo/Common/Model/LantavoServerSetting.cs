namespace De.Lantavo.Common.Model
{
    /// <summary>
    /// Process-wide switches of the model: whether this process is the server, and whether it
    /// validates jobs (the client sets them at start).
    /// </summary>
    public static class LantavoServerSetting
    {
        /// <summary>True in the server process; the client model then skips its change tracking.</summary>
        public static bool ApplicationIsServer { get; set; }

        /// <summary>True when this application validates jobs at all.</summary>
        public static bool ApplicationDoesJobValidation { get; set; } = true;

        /// <summary>True when the job validation is switched on.</summary>
        public static bool DoJobValidation { get; set; } = true;
    }
}
