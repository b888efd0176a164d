using System.Collections.Generic;
using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>Whether the file picker picks files or a folder.</summary>
    public enum LantavoFilePickerMode
    {
        FilePickMode,
        FolderPickMode,
    }

    /// <summary>A file picker dialog: shown modally, then asked for the picked files or folder.</summary>
    public interface ILantavoFilePickerWindow
    {
        void ShowDialog();
        IReadOnlyList<ILantavoFileInfoBasic> ReceiveFileIdentifiers();
        ILantavoFileInfoBasic ReceiveCurrentDirectory();
        void ResetSelection();
        void CloseDialog();
    }

    /// <summary>Creates the file picker dialog.</summary>
    public interface ILantavoFilePickerWindowProvider
    {
        ILantavoFilePickerWindow CreateFilePickerWindow(LantavoFilePickerMode mode, LantavoMailboxInfo defaultMailbox, bool allowToSwitchMailbox);
    }

    /// <summary>How a preview fits its content when its size changes.</summary>
    public enum LantavoStretchBy
    {
        Uniform,
        BothByMinimum,
    }
}
