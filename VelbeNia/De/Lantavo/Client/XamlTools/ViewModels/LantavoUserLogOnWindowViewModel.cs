using Ninject;
using System.Security;
using System.Xaml.Schema;
using CommunityToolkit.Mvvm.Input;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using System;
using De.Lantavo.Common;
using System.Threading.Tasks;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Log-on dialog model; it is built with closing cancellation disabled, so closing it never
    /// asks about unsaved changes.
    /// </summary>
    public class LantavoUserLogOnWindowViewModel : LantavoWindowViewModel
    {
        private readonly ILantavoUserAccountingController _userAccountingController;
        public const string PasswordPropertyName = "Password";

        private string _password;
        /// <summary>
        /// Sets and gets the Password property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged(PasswordPropertyName);
                }
            }
        }

        public const string UserNamePropertyName = "UserName";
        private string _userName;

        /// <summary>
        ///    Sets and gets the UserName property.
        ///    Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                if (_userName != value)
                {
                    _userName = value;
                    OnPropertyChanged(UserNamePropertyName);
                }
            }
        }

        private RelayCommand _authenticateCommand;
        private bool _authenticateCommandBusy;

        /// <summary>
        ///    Get the AuthenticateCommand.
        /// </summary>
        public RelayCommand AuthenticateCommand
        {
            get
            {
                return _authenticateCommand
                              ?? (_authenticateCommand = new RelayCommand(
                                    async () =>
                                    {
                                        // The busy flag feeds the command's can-execute delegate,
                                        // so a second authentication cannot start while one is
                                        // awaited.
                                        _authenticateCommandBusy = true;
                                        try
                                        {
                                            using (new LantavoWaitCurser())
                                            {
                                                // ConfigureAwait(true) resumes on the UI thread,
                                                // which RequestClose and the property setters
                                                // expect.
                                                await DoAuthenticateAsync().ConfigureAwait(true);
                                            }
                                        }
                                        catch (Exception exception)
                                        {
                                            // Consume any exceptions that are being thrown 
                                            // to avoid crash situation 
                                            // and keep a tracing log 
                                            LantavoTracer.TraceException(exception);
                                        }
                                        finally
                                        {
                                            // Reset in finally so the command becomes usable again
                                            // even after a failed or thrown authentication.
                                            _authenticateCommandBusy = false;
                                        }
                                    },
                                    () => !_authenticateCommandBusy));
            }
        }

        [Inject]
        public LantavoUserLogOnWindowViewModel(ILantavoUserAccountingController userAccountingController) :
                        base(isClosingCancelEnabled: false)
        {
            // -----------
            // - Checks  -
            // -----------
            _userAccountingController = userAccountingController ?? throw new ArgumentNullException(nameof(userAccountingController));

            ResetOwnCredentials(partly: false);
        }

        private async Task DoAuthenticateAsync()
        {
            LantavoCredential userCredential = new LantavoCredential
            {
                Identifier = UserName,
                Password = Password
            };
            // The password is cleared before the awaited call, so it does not stay in the bound
            // property whatever the outcome.
            ResetOwnCredentials(partly: true);
            // Try to authenticate the user
            var authenticated = await _userAccountingController.
                TryAuthenticateUserAsync(userCredential).ConfigureAwait(true);
            // Only a true result closes the window; false or null leaves the dialog open for
            // another try.
            if (authenticated == true)
            {
                RequestClose();
            }
        }
        private void DoAuthenticateGuest()
        {

            LantavoCredential userCredential = new LantavoCredential
            {
                Identifier = "Guest",
                Password = "guest"
            };
            ResetOwnCredentials(partly: true);
            // Blocks on the async call because DoWorkWhenClosing is synchronous; the result is
            // ignored and success is checked afterwards through the provider's Authentication.
            _ = _userAccountingController.
                TryAuthenticateUserAsync(userCredential).GetAwaiter().GetResult();
        }
        /// <summary>
        /// With partly set to true only the password is cleared, so the user name stays for the
        /// next attempt.
        /// </summary>
        private void ResetOwnCredentials(bool partly)
        {
            if (partly == false)
            {
                UserName = string.Empty;
            }
            Password = string.Empty;
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }

        /// <summary>
        /// Returning false cancels the close: when no other window handles closing and no user is
        /// signed in, the guest account is signed in first, and the window stays open if that
        /// leaves no authentication.
        /// </summary>
        protected override bool DoWorkWhenClosing()
        {
            // If there is at least one other window opened ...
            if (De.Lantavo.Client.Common.Views.LantavoWindow.HandlesClosing(System.Windows.Application.
                Current.MainWindow) != false)
            {
                // Delete the password when closing the logon window
                Password = string.Empty;
            }
            // Otherwise the guest user must be logged in
            else
            {
                // Log in the guest user when no active login
                if (((ILantavoAuthenticationProvider)_userAccountingController).Authentication?.User == null)
                {
                    // The wait cursor is shown while the guest sign-in blocks the UI thread.
                    using (new LantavoWaitCurser())
                    {
                        DoAuthenticateGuest();
                        // In the case maybe no database exists or user is not in database
                        // we don't want to end / to cancel the program
                        if (((ILantavoAuthenticationProvider)_userAccountingController).Authentication == null)
                        {
                            // The window stays open instead of the program ending when guest
                            // sign-in gives no authentication.
                            return false;
                        }
                    }
                }
                // Delete the password when closing the logon window
                Password = string.Empty;
            }

            return base.DoWorkWhenClosing();

        }
    }
}
