namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// How files on this computer reach the server. <see cref="Autodetect"/> is read as
    /// <see cref="Intranet"/>; <see cref="None"/> is an unset value that is replaced by the local
    /// connection's mode.
    /// </summary>
    public enum LantavoLocalFileTransmissionMode
    {
        None,
        Autodetect,
        /// <summary>Files are passed by path unless they are on a removable device.</summary>
        Intranet,
        /// <summary>Files are always uploaded.</summary>
        Intranet2,
        /// <summary>Local paths are never used; only uploaded copies.</summary>
        Prohibited,
        /// <summary>Files are passed by path (reference), as <see cref="Intranet"/>.</summary>
        ByReference = Intranet
    }
}
