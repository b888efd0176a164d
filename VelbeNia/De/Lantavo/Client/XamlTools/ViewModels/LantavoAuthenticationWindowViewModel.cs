/*
 * Drives a dialog in which the user enters a password for a chosen accounting item, and reports
 * the outcome through the WeakReferenceMessenger. AuthenticateCommand runs DoAuthenticateAsync,
 * which asks the injected user accounting controller to authenticate the item's id and password.
 * On success it sends a Success message carrying the returned item and Container, and it requests
 * the window to close either way. _authenticationDone links the two paths: when DoWorkWhenClosing
 * runs for a set item without a prior success, it sends a Failure message instead.
 */
namespace De.Lantavo.Client.XamlTools.ViewModels
{
    using System;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Windows;

    using CommunityToolkit.Mvvm.Messaging;
    using CommunityToolkit.Mvvm.Input;

    using Ninject;

    using De.Lantavo.Common;
    using De.Lantavo.Client.Common.Controllers;
    using De.Lantavo.Common.Model;
    using De.Lantavo.Client.XamlTools.ViewModelHelpers;

    public class LantavoAuthenticationWindowViewModel : LantavoWindowViewModel
    {
        private readonly ILantavoUserAccountingController _userAccountingController;
        /// <summary>
        /// True only after a successful authentication of the current AccountingItem; it is reset
        /// whenever an item is assigned.
        /// </summary>
        private bool _authenticationDone;

        #region AccountingItem

        public const string AccountingItemPropertyName = "AccountingItem";

        private LantavoAccountingItem _accountingItem = default;

        public LantavoAccountingItem AccountingItem
        {
            get
            {
                return _accountingItem;
            }

            // The setter always notifies, even for the same item, and then clears the password and
            // the success flag, so reassigning an item starts a fresh attempt.
            set
            {
                _accountingItem = value;
                this.OnPropertyChanged(LantavoAuthenticationWindowViewModel.AccountingItemPropertyName);
                this.Password = string.Empty;
                _authenticationDone = false;
            }
        }

        #endregion // AccountingItem

        #region Password

        public const string PasswordPropertyName = "Password";

        private string _password = null;

        public string Password
        {
            get
            {
                return this._password;
            }

            set
            {
                if (this._password != value)
                {
                    this._password = value;
                    this.OnPropertyChanged(LantavoAuthenticationWindowViewModel.PasswordPropertyName);
                }
            }
        }

        #endregion // Password

        #region Container

        public static readonly string ContainerPropertyName = "Container";

        private LantavoAccountingFieldContainer _container = default;

        public LantavoAccountingFieldContainer Container
        {
            get
            {
                return this._container;
            }

            set
            {
                if (this._container != value)
                {
                    this._container = value;
                    this.OnPropertyChanged(LantavoAuthenticationWindowViewModel.ContainerPropertyName);
                }
            }
        }
        #endregion // Container

        #region AuthenticateCommand

        private RelayCommand _authenticateCommand;
        /// <summary>
        /// Read by the can-execute delegate. It is set for the duration of one authentication run
        /// and cleared in finally, even when the run fails.
        /// </summary>
        private bool _authenticateCommandBusy;

        public RelayCommand AuthenticateCommand
        {
            get
            {
                // The async lambda becomes an async void action, so every exception must be caught
                // inside it. ConfigureAwait(true) keeps the continuation, the wait cursor disposal
                // and the close request on the captured context.
                return this._authenticateCommand ?? (this._authenticateCommand = new RelayCommand(
                    async () =>
                    {
                        this._authenticateCommandBusy = true;

                        try
                        {
                            using (new LantavoWaitCurser())
                            {
                                await this.DoAuthenticateAsync().ConfigureAwait(true);
                            }
                        }
                        catch (Exception exc)
                        {
                            LantavoTracer.TraceException(exc);
                        }
                        finally
                        {
                            this._authenticateCommandBusy = false;
                        }
                    },
                    delegate
                    {
                        return !this._authenticateCommandBusy;
                    }));
            }
        }

        #endregion // AuthenticateCommand

        [Inject]
        public LantavoAuthenticationWindowViewModel(ILantavoUserAccountingController userAccountingController)
            : base(false)
        {
            _userAccountingController = userAccountingController ?? throw new ArgumentNullException(nameof(userAccountingController));

            _authenticationDone = false;
        }

        private async Task DoAuthenticateAsync()
        {
            // The item id is formatted with the invariant culture, so the identifier string does
            // not depend on the user's locale. AccountingItem must be set; otherwise this throws,
            // the command's catch traces it and no close is requested.
            var credential = new LantavoCredential
            {
                Identifier = this.AccountingItem.Id.ToString(CultureInfo.InvariantCulture),
                Password = this.Password
            };

            // A null result means authentication failed. No message is sent here, which leaves the
            // Failure notice to DoWorkWhenClosing.
            var authenticatedAccountingItem = await this._userAccountingController.AuthenticateAccountingItemAsync(credential).ConfigureAwait(true);

            if (authenticatedAccountingItem != null)
            {
                var msg = new LantavoAuthenticationMessageObject(authenticatedAccountingItem, LantavoAuthenticationState.Success, this.Container);
                WeakReferenceMessenger.Default.Send(msg);
                // Set before RequestClose so that a closing pass through DoWorkWhenClosing does
                // not also send Failure.
                _authenticationDone = true;
            }

            this.RequestClose();
        }

        #region ViewModelBase

        public override void Cleanup()
        {
            base.Cleanup();
        }

        protected override bool DoWorkWhenClosing()
        {
            // Without an item there is nothing to report, so closing with a null AccountingItem
            // sends no message at all.
            if (!this._authenticationDone && (this.AccountingItem != null))
            {
                var msg = new LantavoAuthenticationMessageObject(this.AccountingItem, LantavoAuthenticationState.Failure, this.Container);
                WeakReferenceMessenger.Default.Send(msg);
            }

            return base.DoWorkWhenClosing();
        }

        #endregion // ViewModelBase
    }
}
