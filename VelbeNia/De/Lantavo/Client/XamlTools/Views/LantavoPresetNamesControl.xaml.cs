/*
 * A content control that takes its whole look from one of two application-level control templates,
 * chosen by ShowIsPrivate. The constructor applies the template for the current value, and the
 * property-changed callback applies it again whenever the value changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.Client.XamlTools.Views
{
	public sealed class LantavoPresetNamesControl : ContentControl
	{
		#region Construction and Destruction
			public LantavoPresetNamesControl()
		{
			// At this point ShowIsPrivate still holds its registered default of false, so the
			// non-private template is applied first.
			SetTemplate();
		}


		#endregion Construction and Destruction

		#region Properties

		public bool ShowIsPrivate
		{
			get { return (bool)GetValue(ShowIsPrivateProperty); }
			set { SetValue(ShowIsPrivateProperty, value); }
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// If the resource key is not found, TryFindResource returns null, so the control ends up
		/// with no template instead of throwing.
		/// </summary>
		private void SetTemplate()
		{
			if (this.ShowIsPrivate)
			{
				this.Template = (ControlTemplate)Application.Current.TryFindResource("EntryEditorPresetPrivateTemplate");
			}
			else
			{
				this.Template = (ControlTemplate)Application.Current.TryFindResource("EntryEditorPresetTemplate");
			}
		}

		#endregion Methods

		#region DependencyProperties

		// Using a DependencyProperty as the backing store for ShowIsPrivate.  This enables animation, styling, binding, etc...
		private static readonly DependencyProperty ShowIsPrivateProperty =
			DependencyProperty.Register("ShowIsPrivate", typeof(bool), typeof(LantavoPresetNamesControl), new PropertyMetadata(false, ShowIsPrivate_PropertyChanged));



		#endregion DependencyProperties

		#region Event-Handling

		/// <summary>
		/// WPF raises this only when the value actually changes, so setting false over the default
		/// does not run SetTemplate again.
		/// </summary>
		private static void ShowIsPrivate_PropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			(source as LantavoPresetNamesControl).SetTemplate();
		}
		#endregion Event-Handling
	}
}
