using De.Lantavo.Common.Model;
using System;

namespace De.Lantavo.Common {
	/// <summary>
	/// provides the information regarding the uploading file
	/// it does not have anything to do with file operation
	/// </summary>
	public class LantavoUploadFileOperationFinishedEventArgs : EventArgs {
		/// <summary>
		/// Set only by the constructor; it may be null, because the constructor does not check
		/// jobFile.
		/// </summary>
		public LantavoJobFile CurrentJobFile { get; }

		public LantavoUploadFileOperationFinishedEventArgs(LantavoJobFile jobFile) {
			this.CurrentJobFile = jobFile;
		}
	}
}
