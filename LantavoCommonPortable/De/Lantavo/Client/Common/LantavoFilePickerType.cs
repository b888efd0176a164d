/*
 * Enums for the file picker kind and for single or multiple file selection.
 */
using System;

namespace De.Lantavo.Client.Common
{
    public enum LantavoFilePickerType
    {
        KipFilePicker,
        WindowsFilePicker
    }

    public enum LantavoFileSelectionMode
    {
        Single,
        Multiple
    }
}
