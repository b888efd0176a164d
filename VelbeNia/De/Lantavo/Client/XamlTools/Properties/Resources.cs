namespace De.Lantavo.Client.XamlTools.Properties
{
    /// <summary>Fixed texts of the user interface that are not translated.</summary>
    internal static class Resources
    {
        /// <summary>Filter of the dialog that opens files for a job.</summary>
        internal static string OpenFileFilter => "All files (*.*)|*.*";

        /// <summary>Filter selected first in that dialog (1-based).</summary>
        internal static string OpenFileFilterIndex => "1";
    }
}
