namespace De.Lantavo.Common.Model
{
    using De.Lantavo.Common;

    /// <summary>
    ///     This interface allows checking if previously processed job with currently processed job can use same dithered files.
    /// </summary>
    public interface ILantavoChecksForSameDitheredFile
    {
        /// <summary>
        ///     Gets the database Id. You will not need this later.
        /// </summary>
        long Id { get; }
        
        /// <summary>
        ///     Gets the printer template Id, just in case there is more than one template chosen for printing.
        ///     It comes in handy when we print with the same instructions on two different printers or with two different color models
        ///     or with two or more different color depths. A separate dithered file has to be created for each combination.
        /// </summary>
        long PrinterTemplateId { get; }

        /// <summary>
        ///     Gets the fingerprint of PrintFile (eg. hash). It uses an SHA-512 hash scrambler.
        ///     This prevents singularities when hashing semi-small files. Also, the hash does not divide a small file with a large
        ///     one, thereby
        ///     generating very large numbers that repeat themselves on every file on any computer. The estimated chance of a
        ///     collision is approx. 5 * 10^230 (roughly 5 with 230 zeros), when assuming 10^10 files/s, 12 billion times the age
        ///     of the
        ///     universe. It is considered unique with 99.99999999999999999999999999999999999999999% accuracy (43x9). So yes, it
        ///     will automatically
        ///     be unique and you can manipulate it as you wish.
        /// </summary>
        string PrintFileFingerprint { get; }

        /// <summary>
        ///     Gets the page index as it is used by the file on disk. You do not need to map, you will receive the reflecting
        ///     value.
        /// </summary>
        int PageIndex { get; }

        /// <summary>
        ///     Gets the media ID, as it is stored by the kernel.
        /// </summary>
        long MediaId { get; }

        /// <summary>
        ///     Gets the media info versions's database Id. It will be a variation of the aforementioned media.
        ///     There can only be one version that is active, so this comes in handy when querying.
        /// </summary>
        int MediaInfoVersionId { get; }

        /// <summary>
        ///     Gets the colorant type. It tells you if we print only with black or with CMYK. May be null in which case we have
        ///     print tasks older then 3.2.1608.
        /// </summary>
        LantavoColorantTypes ColorantType { get; }

        /// <summary>
        ///     Gets the colorant color. Same fields as LantavoColorantTypes but allowing to determine a MonochromeColorant other then
        ///     black.
        ///     May be null in which case we have print tasks older then 3.2.1608.
        /// </summary>
        LantavoColorantColor MonochromeColorant { get; }

        /// <summary>
        ///     Gets the print mode's database Id. This indicates the base device group for printer resolutions.
        /// </summary>
        int PrintModeId { get; }

        /// <summary>
        ///     Gets the print mode version's database Id. This is a variation of the same print mode for different printer
        ///     resolutions.
        ///     There can only be one version that is active, so this comes in handy when querying.
        /// </summary>
        int PrintModeVersionId { get; }

        /// <summary>
        ///     Gets the media scaling (mm/dpi). This will be computed by the DigitalMediaSystem.
        /// </summary>
        double Scaling { get; }

        /// <summary>
        ///     Gets the area rectangle to print as it is inside the source document. It refers to real world millimeters,
        ///     independend of any resolution or printing spesifics, like an orders print surface area or the imageable area.
        ///     You will have to translate it by the active MediaProvider.
        /// </summary>
        LantavoMillimeterRectangle AreaRectangle { get; }

        /// <summary>
        ///     Gets the effective rotation you wish to have printed. This includes the media rotation if set.
        /// </summary>
        LantavoRotation EffectiveRotation { get; }

        /// <summary>
        ///     Gets a value indicating whether the print mode is isotropic or not.
        /// </summary>
        bool PrintModeIsotropic { get; }

        /// <summary>
        ///     Gets the final print quality settings as they are determined by the scPipe kernel. Do not change any values!
        /// </summary>
        LantavoPrintQualitySetting PrintQualitySetting { get; }

        /// <summary>
        ///     Gets the stamp settings, as they are declared by the scBase input hotfolder or config.xml file.
        /// </summary>
        LantavoStampSetting Stamp { get; }

        /// <summary>
        ///     Gets the HP-GL specific settings
        /// </summary>
        LantavoHpglSetting HpglSetting { get; }

        /// <summary>
        ///     Gets the PostScript specific settings
        /// </summary>
        LantavoPsSetting PsSetting { get; }

        /// <summary>
        ///     Gets a value indicating whether the demo stamping is usable.
        /// </summary>
        bool UseSpecialDemoStamp { get; }

        /// <summary>
        ///     Gets or sets the type of post script monochrome dithering that should be used on color content in monochrome
        ///     printing.
        ///     If LantavoPostscriptDitherModeEx.Default is set, the dithering should be automatically and intelligently decided on by
        ///     scdaemon.
        /// </summary>
        LantavoPostscriptDitherModeEx PostscriptMonochromeDitherMode { get; set; }

        /// <summary>
        ///     Gets the minimum line width to allow in PostScript files (each line with a smaller width will be removed). Smallest
        ///     value is one.
        /// </summary>
        double PostscriptMinimumLineWidth { get; }

        /// <summary>
        ///     Gets the minimum feature size to allow in PostScript files (each line with a smaller width will be removed). Zero
        ///     from disabled.
        /// </summary>
        double PostscriptMinimumFeatureSize { get; }

        /// <summary>
        ///     Gets the minimum line width to allow in HP-GL files (all lines will be adjusted to have at least this size).
        ///     Smalles value allowed is one.
        /// </summary>
        double HpglMinimumLineWidth { get; }

        /// <summary>
        ///     Gets the minimum overall luminance (black color) to allow in HP-GL monochrome color fill regions.
        ///     All fills blacker then this will be lightened until this minimum luminance value is met.
        ///     Negative values inhibit dithering of the HP-GL file. Thus allowing the regions to have their original luminance.
        ///     Values greater then 100 will be threated equal to 100.
        /// </summary>
        double HpglMinimumGrayscale { get; }

        /// <summary>
        ///     Gets the minimum HP-GL line width to allow for dithered regions of HP-GL lines.
        ///     The smallest value allowed is two.
        /// </summary>
        double HpglMinimumDitheredLineWidth { get; }

        /// <summary>
        ///     Gets the minimum DWF line weight to allow.
        /// </summary>
        int DwfMinimumLineWeight { get; }
    }
}
