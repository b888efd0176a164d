/*
 * Templated page editor with a command that leaves edit mode and a filter on value changes.
 */
using System;
using System.Windows;

using CommunityToolkit.Mvvm.Input;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;

using Infragistics.Windows.DataPresenter;

namespace De.Lantavo.Client.Common.Views {
	public class LantavoPageCopiesEditor : LantavoTemplatedValueEditor<LantavoJobPage> {
		public RelayCommand CloseCommand { get; private set; }

		public LantavoPageCopiesEditor()
			: base("PageCopiesEditorTemplate") {

			this.CloseCommand = new RelayCommand(() => {
				this.IsInEditMode = false;
			});

			this.ValueChanged += this.Own_ValueChanged;
		}

		private void Own_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e) {
			if (e == null) {
				return;
			}

			// A ValueChanged raised inside the template is marked handled here, so only the
			// editor's own change travels further.
			if (e.OriginalSource != this) {
				e.Handled = true;
				return;
			}
		}
	}
}
