/*
 * Wraps a standard Win32 open-file dialog that is configured once and can be shown again for later
 * picks. The dialog blocks the caller, and its result comes back as an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using De.Lantavo.Common.FileSystem;

using Microsoft.Win32;

namespace De.Lantavo.Client.Common.Views {
	public class LantavoFileDialog {
		private readonly OpenFileDialog _openFileDialog;

		public LantavoFileDialog(Boolean multiSelection, String filter, Int32 filterIndex) {
			this._openFileDialog = new OpenFileDialog() {
				Multiselect = multiSelection,
				Filter = filter,
				FilterIndex = filterIndex
			};
		}

		/// <summary>
		/// Returns null when the dialog is cancelled; otherwise it returns one file info for each
		/// chosen path.
		/// </summary>
		public Task<IReadOnlyList<ILantavoFileInfoBasic>> PickSelectedFilesAsync() {
			Boolean? result = this._openFileDialog.ShowDialog();
			IReadOnlyList<ILantavoFileInfoBasic> selectedFiles = null;

			if (result == true) {
				selectedFiles = this._openFileDialog.FileNames.Select(x => new LantavoFileInfo(x)).ToList();
			}

			return Task.FromResult(selectedFiles);
		}
	}
}
