/*
 * Editor for unitary job pages that uses its own template key. CloseCommand leaves edit mode, and
 * value changes from inside the template stop at the editor.
 */
using System;
using System.Windows;

using CommunityToolkit.Mvvm.Input;

using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

using Infragistics.Windows.DataPresenter;

namespace De.Lantavo.Client.Common.Views {
	public class LantavoPageCopiesEditorForViewModelJobPage : LantavoTemplatedValueEditor<LantavoUnitaryJobPage> {
		public RelayCommand CloseCommand { get; private set; }

		public LantavoPageCopiesEditorForViewModelJobPage()
			: base("PageCopiesEditorTemplateForViewModelJobPage") {

			this.CloseCommand = new RelayCommand(() => {
				this.IsInEditMode = false;
			});

			this.ValueChanged += this.Own_ValueChanged;
		}

		private void Own_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e) {
			if (e == null) {
				return;
			}

			// A ValueChanged that starts at an element inside the template is marked handled and
			// stops here; the editor's own change passes on.
			if (e.OriginalSource != this) {
				e.Handled = true;
				return;
			}
		}
	}
}
