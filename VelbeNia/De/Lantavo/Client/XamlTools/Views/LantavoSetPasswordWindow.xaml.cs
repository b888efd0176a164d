using System;
using System.Windows;
using De.Lantavo.Common;

namespace De.Lantavo.Client.XamlTools.Views
{
	/// <summary>
	/// Interaction logic for  LantavoSetPasswordWindow
	/// </summary>
	public partial class LantavoSetPasswordWindow : Window
	{
		/// <summary>
		/// Function that verifies the passwords entered by the user.
		/// If NULL the password will be accepted
		/// </summary>
		public Func<string, bool> InvalidPassword { get; set; }
		/// <summary>
		/// Called when a new password is entered.
		/// </summary>
		public Action<string> HandlePassword { get; set; }

		/// <summary>
		/// Initializes a new instance of the LantavoSetPasswordWindow class.
		/// </summary>
		public LantavoSetPasswordWindow()
		{
			InitializeComponent();
			// Runs after InitializeComponent because it uses the named controls. The dialog starts
			// with both boxes empty, the red borders hidden and the focus in the first box.
			Reset();
		}

		/// <summary>
		/// Finishes the current set password process.
		/// The a given password will set as password.
		/// </summary>
		/// <param name="password">Password that should be set. If NULL the process is canceld.</param>
		public void Finish(string password)
		{
			// Handle new password
			try
			{
				// Call handle if defined
				if(HandlePassword != null)
				{
					// Pass password to handle method
					HandlePassword(password);
				}
			}
			catch(Exception exception)
			{
				// A failing handler is only traced. The window still closes and the caller gets no
				// error back.
				LantavoTracer.TraceException(exception);
			}

			// Close window
			Close();
		}

		/// <summary>
		/// Resets the user input to its default state.
		/// </summary>
		public void Reset()
		{
			// Reset password to its default empty state
			edtPassword.Password = string.Empty;
			edtConfirmation.Password = string.Empty;

			// Reset password validation borders
			ResetBorders();

			// Focus the first element
			edtPassword.Focus();
		}

		/// <summary>
		/// The borders are red overlays in the same cells as the boxes. They are not hit-test
		/// visible, so clicks still reach the boxes. Any edit in either box hides both borders.
		/// </summary>
		private void ResetBorders()
		{
			// Hide validation borders
			brdPassword.Visibility = Visibility.Hidden;
			brdConfirmation.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// True only when a validator is set and returns true. With no validator, or with a
		/// validator that throws, the password is accepted.
		/// </summary>
		private bool PasswordInvalid()
		{
			// Check if password is valid
			try
			{
				// Invalid if method is defined and returns true
				return InvalidPassword != null && InvalidPassword(edtPassword.Password);
			}
			catch(Exception exception)
			{
				// Tracing
				LantavoTracer.TraceException(exception);

				// The validation failed. We can't determine whether the password is invalid or not. 
				// Continue with false as result... The inner code should handle GUI user notification.
				return false;
			}
		}

		// Password entered
		private void Password_PasswordChanged(object sender, RoutedEventArgs e)
		{
			// Hide validation borders
			ResetBorders();
		}

		// Confirmation entered
		private void Confirmation_PasswordChanged(object sender, RoutedEventArgs e)
		{
			// Hide validation borders
			ResetBorders();
		}

		// Finish process
		private void Finish_Click(object sender, RoutedEventArgs e)
		{
			// Valid password?
			if(PasswordInvalid())
			{
				// Mark password as incorrect
				brdPassword.Visibility = Visibility.Visible;
				// The validator runs before the match check, so at most one border is shown at a
				// time.
				edtPassword.Focus();

				// Stop processing
				return;
			}

			// Check if passwords are identical
			if(edtPassword.Password != edtConfirmation.Password)
			{
				// Mark confirmation as incorrect
				brdConfirmation.Visibility = Visibility.Visible;
				// An empty password with an empty confirmation passes this check and reaches
				// Finish unless the validator rejects it.
				edtConfirmation.Focus();

				// Stop processing
				return;
			}

			// Finish (Confirmation is identical to password)
			Finish(edtPassword.Password);
		}

		// Cancel process
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			// Finish
			Finish(null);
		}
	}
}
