namespace De.Lantavo.Client.XamlTools
{
    /// <summary>What the colour picker picks a colour for.</summary>
    public enum LantavoColorPickerMode
    {
        None,
        Undefined,
        BlackPoint,
        WhitePoint,
        GrayCorrection,
        ColorExchange,
    }

    /// <summary>Setting by which the pages of a job are grouped.</summary>
    public enum LantavoSortPagesBy
    {
        NoOrder,
        MediaInfoSubset,
        MediaSizeId,
        PrintQualityPreset,
        HpglPreset,
        PsPreset,
        ColorMode,
        Placement,
        ScalingFactor,
        UserRotation,
        Mirroring,
        Folding,
        Stamp,
        TwoUpPrinting,
        IgnoreWastage,
        IsInkedArea,
    }

    /// <summary>Order of the files of a job.</summary>
    public enum LantavoSortFilesBy
    {
        JobPage,
    }

    /// <summary>Steps of the media profiling wizard, in order.</summary>
    public enum LantavoProfilingWizardState
    {
        None,
        Introduction,
        TargetSelection,
        PrintModeSelection,
        PrintTargets,
        ProcessTargets,
        Finish,
    }

    /// <summary>Extent of the user interface.</summary>
    public enum LantavoUserInterfaceMode
    {
        Standard,
        Advanced,
    }

    /// <summary>What a preset administration message asks for.</summary>
    public enum LantavoPresetAdministrationAction
    {
        OpenPresetAdministrationWindow,
    }

    /// <summary>Selection commands of lists.</summary>
    public enum LantavoSelectionMode
    {
        SelectAll,
        DeselectAll,
        InverseSelect,
    }

    /// <summary>Result of listing the shares of a network computer.</summary>
    public enum LantavoNetworkShareError
    {
        NoError,
        Failed,
    }

    /// <summary>Why the search of a path in the directory tree stopped.</summary>
    public enum LantavoFindPathCancellationReason
    {
        Canceled,
        PathNotFound,
    }
}
