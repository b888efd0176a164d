/*
 * Shows a file-picker window obtained from a provider and reads either the selected files or the
 * current directory from it. The window is created once in the constructor and reused by every
 * pick, so each pick clears the selection after reading it. Close ends the window.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Views {
	public class LantavoFilePicker {
		private readonly ILantavoFilePickerWindow _filePickerWindow;

		public LantavoFilePicker(LantavoFilePickerMode mode, ILantavoFilePickerWindowProvider filePickerWindowProvider, LantavoMailboxInfo defaultMailbox, Boolean allowToSwitchMailbox) {
			if (filePickerWindowProvider == null) {
				throw new ArgumentNullException(nameof(filePickerWindowProvider));
			}

			this._filePickerWindow = filePickerWindowProvider.CreateFilePickerWindow(mode, defaultMailbox, allowToSwitchMailbox);
		}

		public async Task<IReadOnlyList<ILantavoFileInfoBasic>> PickSelectedFilesAsync() {
			// The window is opened through the dispatcher at normal priority, and it is queried
			// only after this await completes, back on the captured context.
			await LantavoDispatcherHelper.RunNormalPriorityAsync(this._filePickerWindow.ShowDialog).ConfigureAwait(continueOnCapturedContext: true);
			IReadOnlyList<ILantavoFileInfoBasic> selectedFiles = this._filePickerWindow.ReceiveFileIdentifiers();
			// The selection is reset after it is read, so the next pick does not return what this
			// pick left behind.
			this._filePickerWindow.ResetSelection();

			return selectedFiles;
		}

		public async Task<ILantavoFileInfoBasic> PickCurrentDirectoryAsync() {
			await LantavoDispatcherHelper.RunNormalPriorityAsync(this._filePickerWindow.ShowDialog).ConfigureAwait(continueOnCapturedContext: true);
			ILantavoFileInfoBasic currentDirectory = this._filePickerWindow.ReceiveCurrentDirectory();
			this._filePickerWindow.ResetSelection();

			return currentDirectory;
		}

		public void Close() {
			this._filePickerWindow.CloseDialog();
		}
	}
}
