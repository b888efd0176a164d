/*
 * Base WPF window for file pickers. The query and reset methods throw NotImplementedException
 * unless a derived window overrides them. ShowDialog hides the Window version so that a failure to
 * open modally is traced and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using De.Lantavo.Common;
using De.Lantavo.Common.FileSystem;

namespace De.Lantavo.Client.Common.Views {
	public class LantavoFilePickerWindowBase : Window, ILantavoFilePickerWindow {
		public virtual IReadOnlyList<ILantavoFileInfoBasic> ReceiveFileIdentifiers() {
			throw new NotImplementedException();
		}

		public virtual ILantavoFileInfoBasic ReceiveCurrentDirectory() {
			throw new NotImplementedException();
		}

		public virtual void ResetSelection() {
			throw new NotImplementedException();
		}

		public new void ShowDialog() {
			try {
				base.ShowDialog();
			} catch (InvalidOperationException invalidOperationException) {
				LantavoTracer.TraceExceptionMessageAndType(LantavoTraceLevels.Debug, invalidOperationException);
			}
		}

		public virtual void CloseDialog() {
			this.Close();
		}
	}
}
