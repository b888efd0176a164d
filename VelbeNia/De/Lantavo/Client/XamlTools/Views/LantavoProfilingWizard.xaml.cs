using System;
using System.Windows;
using System.Windows.Controls;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools.Views
{
	/// <summary>
	/// Interaction logic for LantavoProfilingWizard: its data context is a
	/// <see cref="LantavoProfilingWizardViewModel"/> made by <see cref="ViewModelFactory"/>.
	/// </summary>
	public partial class LantavoProfilingWizard : Window
	{
		/// <summary>Makes the view model of new wizards; the application sets it when it composes the client.</summary>
		public static Func<LantavoProfilingWizardViewModel> ViewModelFactory { get; set; }

		/// <summary>
		/// False until Save is pressed. Cancel, or closing the window any other way, leaves it
		/// false.
		/// </summary>
		public Boolean WindowResult { get; private set; }

		public LantavoProfilingWizard()
		{
			InitializeComponent();
			DataContext = ViewModelFactory?.Invoke();
		}

		#region Button events

		/// <summary>
		/// Occures when the user presses the save button
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event information</param>
		private void saveButton_Click(Object sender, RoutedEventArgs e)
		{
			try
			{
				// Set before Close so that Closing and Closed handlers already see the result.
				WindowResult = true;

				Close();
			}
			catch (Exception exc)
			{
				LantavoTracer.TraceException(exc);
			}
		}

		/// <summary>
		/// Occures when the user presses the cancel button
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">event information</param>
		private void cancelButton_Click(Object sender, RoutedEventArgs e)
		{
			try
			{
				WindowResult = false;

				Close();
			}
			catch (Exception exc)
			{
				LantavoTracer.TraceException(exc);
			}
		}

		#endregion
	}
}
