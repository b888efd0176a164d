/*
 * Import order flags and a file picker setting that adds selection and import modes to the client
 * setting.
 */
using System;

namespace De.Lantavo.Client.Common
{
    [Flags]
    public enum LantavoFileImportMode
    {
        /// <summary>
        /// Normal is 0, so Reverse | NumericalOrder gives 3, and HasFlag(Normal) is true for any
        /// value.
        /// </summary>
        Normal = 0,
        Reverse = 1,
        NumericalOrder = 2,
    }

    public interface ILantavoFilePickerClientSetting : ILantavoClientSetting
    {
        LantavoFileSelectionMode FileSelectionMode { get; set; }
        LantavoFileImportMode FileImportMode { get; set; }
    }
}
