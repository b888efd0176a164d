namespace De.Lantavo.Client.Common
{
    // Member the WPF client (018) uses on a job info.
    public partial interface ILantavoClientJobInfoReadOnly
    {
        /// <summary>Set when the user chose not to be warned of missing fonts again for this job.</summary>
        bool SuppressFontsWarning { get; set; }
    }
}
