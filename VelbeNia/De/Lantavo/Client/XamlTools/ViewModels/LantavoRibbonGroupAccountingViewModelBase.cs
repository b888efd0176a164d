/*
 * Keeps the ribbon's accounting fields and the current job item's accounting values in step in
 * both directions, and tracks which predefined items the user has already authenticated. Each
 * container in the user accounting controller's AccountingFields gets a helper, which is exposed
 * through AccountingFields. A change to a helper's SelectedItem or Text is written into the
 * matching LantavoAccountingValue of CurrentJobItem, and a change to that value is written back to
 * the helper through SetSelectedAccountingValueFromJobItem. Picking an item in an
 * UnPredefinedOnlyWithAuthentication field sends an authentication request through
 * WeakReferenceMessenger, and the reply lands in ProcessAuthenticationResult, which updates the
 * shared _authenticatedAccountingItems list. Cleanup detaches the controller handlers, per-item
 * handlers and messenger registrations set up during the view model's life.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// ViewModel for <see cref="LorbeVik.LantavoRibbonGroupAccountingBase"/>.
    /// </summary>
    public abstract class LantavoRibbonGroupAccountingViewModelBase : LantavoJobAwareViewModelBase
    {
        #region Fields

        /// <summary>
        /// Source of the accounting containers and of the clear-after-submit flags; its
        /// PropertyChanged and AccountingFields.CollectionChanged are subscribed in the constructor
        /// and released in Cleanup.
        /// </summary>
        private readonly ILantavoUserAccountingController _userAccountingController;

        /// <summary>
        /// Items the user has authenticated in this session, shared by every field.
        /// CheckAccountingItemAuthenticated reads it for UnPredefinedOnlyWithAuthentication fields.
        /// It is emptied on logoff and on Authentication or IsInitialized changes, reduced after
        /// submitted jobs and on a failed authentication, and grown on success or when a job's
        /// stored values are loaded.
        /// </summary>
        private readonly List<LantavoAccountingItem> _authenticatedAccountingItems;

        private readonly ILantavoConnectionController _connectionController;

        private RelayCommand<object> _selectAccountingItemCommand;

        private RelayCommand<object> _enterAccountingValueCommand;

        private bool _accountSettingEnabled;

        /// <summary>
        /// Helpers created by AccountingFields_CollectionChanged and subscribed to
        /// AccountingFieldContainer_PropertyChanged, kept so they can be found by TagId on removal
        /// and unsubscribed and disposed in Cleanup; it holds the same helpers as AccountingFields.
        /// </summary>
        private readonly List<LantavoAccountingFieldContainerHelper> _registeredContainers;

        /// <summary>
        /// Accounting values currently subscribed to AccountingValue_PropertyChanged, recorded so
        /// Cleanup can detach them even after the job item is gone.
        /// </summary>
        private readonly List<LantavoAccountingValue> _registeredAccountingValues;

        private readonly ILantavoProviders _providers;

        #endregion

        #region Properties

        /// <summary>
        /// Command for selecting an accounting item in the toolbar.
        /// </summary>
        public RelayCommand<object> SelectAccountingItemCommand => _selectAccountingItemCommand
            ?? (_selectAccountingItemCommand = new RelayCommand<object>(x =>
            {
                // Exceptions from the selection are traced rather than passed up to the command's
                // caller in the UI.
                try
                {
                    SelectAccountingItem(x);
                }
                catch (Exception e)
                {
                    LantavoTracer.TraceException(e);
                }
            }, x => CanSelectAccountingItem()));

        /// <summary>
        /// Command for entering an accounting value in the toolbar.
        /// </summary>
        public RelayCommand<object> EnterAccountingValueCommand => _enterAccountingValueCommand
            ?? (_enterAccountingValueCommand = new RelayCommand<object>(x =>
            {
                // Same guard as the selection command: a failure while opening the input request
                // is only traced.
                try
                {
                    EnterAccountingValue(x);
                }
                catch (Exception e)
                {
                    LantavoTracer.TraceException(e);
                }
            }, x => CanEnterAccountingValue()));

        /// <summary>
        /// The list of accounting fields with there authentication values.
        /// </summary>
        public ObservableCollection<LantavoAccountingFieldContainerHelper> AccountingFields
        {
            // Filled and emptied only by AccountingFields_CollectionChanged, one helper per
            // container of the user accounting controller.
            get;
            private set;
        }

        /// <summary>
        /// Name passed to OnPropertyChanged by the AccountSettingEnabled setter, so bindings and
        /// listeners can match it without a literal.
        /// </summary>
        public const string AccountSettingEnabledPropertyName = "AccountSettingEnabled";

        /// <summary>
        /// enable state of the accounting fields and enter buttons
        /// </summary>
        public bool AccountSettingEnabled
        {
            get
            {
                return _accountSettingEnabled;
            }
            private set
            {
                // The event is raised only on a real change, so HandleJobItemChanged can set this
                // on every job switch without flooding listeners.
                if (_accountSettingEnabled != value)
                {
                    _accountSettingEnabled = value;
                    OnPropertyChanged(AccountSettingEnabledPropertyName);
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize a new instance of the <see cref="LantavoRibbonGroupAccountingViewModelBase"/> class.
        /// </summary>
        protected LantavoRibbonGroupAccountingViewModelBase(
            ILantavoUserAccountingController userAccountingController,
            ILantavoConnectionController connectionController,
            ILantavoJobItemsController jobItemsController,
            ILantavoProviders providers)
            : base(jobItemsController)
        {
            // Providers are needed whenever a container helper is built, so a missing instance
            // fails here rather than on the first field.
            _providers = providers ?? throw new ArgumentNullException(nameof(providers));

            _authenticatedAccountingItems = new List<LantavoAccountingItem>();
            _registeredContainers = new List<LantavoAccountingFieldContainerHelper>();
            _registeredAccountingValues = new List<LantavoAccountingValue>();

            _userAccountingController = userAccountingController ?? throw new ArgumentNullException(nameof(userAccountingController));
            _connectionController = connectionController ?? throw new ArgumentNullException(nameof(connectionController));
            AccountingFields = new ObservableCollection<LantavoAccountingFieldContainerHelper>();

            // These subscriptions keep the controllers holding a reference to this view model
            // until Cleanup removes them.
            _connectionController.PropertyChanged += ConnectionController_PropertyChanged;
            _userAccountingController.PropertyChanged += UserAccountingController_PropertyChanged;
            _userAccountingController.AccountingFields.CollectionChanged += AccountingFields_CollectionChanged;
            jobItemsController.JobItemChanged += JobItemsController_JobItemChanged;

            // Register the messages
            WeakReferenceMessenger.Default.Register<LantavoAskUserForStringMessageObject>(this, (r, m) => HandleMessageObject(m));
            // Both message types are received from any sender, including the requests this class
            // sends itself; the handlers filter them.
            WeakReferenceMessenger.Default.Register<LantavoAuthenticationMessageObject>(this, (r, m) => ProcessAuthenticationResult(m));
        }

        #endregion

        #region event handler

        /// <summary>
        /// Only an Add event that carries an OldJobItem leads to clearing, and then only the
        /// previous job's accounting values are dropped from the authenticated list, once for each
        /// clear-after-submit flag whose job type the old job has.
        /// </summary>
        private void JobItemsController_JobItemChanged(object sender, LantavoJobItemChangedEventArgs e)
        {

            try
            {
                if (e.Action == LantavoJobItemChangedAction.Add)
                {
                    if (e.OldJobItem != null)
                    {
                        if (_userAccountingController != null)
                        {
                            if (_userAccountingController.ClearAccountingAfterSubmitPrint)
                            {
                                if (e.OldJobItem.JobType.HasAny(LantavoJobTypes.Print))
                                {
                                    ClearAuthenticationForSubmittedJob(e.OldJobItem);
                                }
                            }
                            // The flags are checked independently, so a job that is both print and
                            // copy may be cleared twice; the second pass finds nothing left to
                            // remove and has no further effect.
                            if (_userAccountingController.ClearAccountingAfterSubmitCopy)
                            {
                                if (e.OldJobItem.JobType.HasAny(LantavoJobTypes.Copy))
                                {
                                    ClearAuthenticationForSubmittedJob(e.OldJobItem);
                                }
                            }
                            if (_userAccountingController.ClearAccountingAfterSubmitScan)
                            {
                                if (e.OldJobItem.JobType.HasAny(LantavoJobTypes.Scan))
                                {
                                    ClearAuthenticationForSubmittedJob(e.OldJobItem);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }


        /// <summary>
        /// Clear the authentication for submitted job in case that controller is set to do so
        /// </summary>
        /// <param name="jobItem"></param>
        private void ClearAuthenticationForSubmittedJob(LantavoJobItem jobItem)
        {
            // Matches by tag and display text: a job value with TagId 3 and Value "Sales" removes
            // every authenticated item whose AccountingTagId is 3 and DisplayName is "Sales", so
            // the user must authenticate that item again.
            foreach (var accountingField in jobItem.AccountingSetting.AccountingValues)
            {
                // Matches are collected first and removed afterwards, because removing from
                // _authenticatedAccountingItems while the Where query enumerates it would throw.
                List<LantavoAccountingItem> tempAccountingItems = new List<LantavoAccountingItem>();
                foreach (var item in _authenticatedAccountingItems.Where(x => (x.AccountingTagId == accountingField.TagId && x.DisplayName == accountingField.Value)))
                {
                    tempAccountingItems.Add(item);
                }
                foreach (var item in tempAccountingItems)
                {
                    _authenticatedAccountingItems.Remove(item);
                }
            }


        }

        /// <summary>
        /// Handles the <see cref="E:UserAccountingController_PropertyChanged" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        /// <remarks>Resets the property <see cref="AccountingFields"/> on <see cref="LantavoUserAccountingControllerBase.Authentication"/> change-events.</remarks>
        private void UserAccountingController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // A new authentication or a re-initialized controller invalidates everything
                    // authenticated so far, so the list is emptied and all fields are blanked.
                    case nameof(LantavoUserAccountingControllerBase.Authentication):
                    case nameof(LantavoUserAccountingControllerBase.IsInitialized):
                        _authenticatedAccountingItems.Clear();
                        if (AccountingFields != null)
                        {
                            // When the helpers raise change events for these assignments,
                            // AccountingFieldContainer_PropertyChanged also writes empty values
                            // into the current job.
                            foreach (var accountingField in AccountingFields)
                            {
                                accountingField.Text = string.Empty;
                                accountingField.SelectedItem = null;
                            }
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the <see cref="E:AccountingFields_CollectionChanged" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void AccountingFields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    // Add, Remove and Replace are handled by one path: old items are dropped
                    // first, then new ones are wrapped, which covers a Replace with a single pass.
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        if (e.OldItems != null)
                        {
                            foreach (var oldItem in e.OldItems)
                            {
                                var field = oldItem as LantavoAccountingFieldContainer;
                                // Helpers are located by the container's TagId, not by reference,
                                // so a removed container is matched to the helper built for any
                                // container with the same tag.
                                var helper = _registeredContainers.FirstOrDefault(x => x.Container.TagId == field.TagId);
                                if (helper != null)
                                {
                                    helper.PropertyChanged -= AccountingFieldContainer_PropertyChanged;
                                    _registeredContainers.Remove(helper);

                                    // Removing the helper from AccountingFields keeps the ribbon's
                                    // list matching the controller's collection.
                                    AccountingFields.Remove(helper);
                                }
                            }
                        }
                        if (e.NewItems != null)
                        {
                            foreach (var newItem in e.NewItems)
                            {
                                var field = newItem as LantavoAccountingFieldContainer;
                                LantavoAccountingFieldContainerHelper helper = null;
                                try
                                {
                                    helper = new LantavoAccountingFieldContainerHelper(field, _providers);
                                    helper.PropertyChanged += AccountingFieldContainer_PropertyChanged;
                                    _registeredContainers.Add(helper);

                                    AccountingFields.Add(helper);
                                    // Clearing the local marks the helper as handed over; the
                                    // finally block then disposes it only if an exception occurred
                                    // before this point, so a half-registered helper is not
                                    // leaked.
                                    helper = null;
                                }
                                finally
                                {
                                    helper?.Dispose();
                                }
                            }
                        }
                        break;
                    // A Reset carries no old items, so helpers stay subscribed and listed; only a
                    // warning is traced.
                    case NotifyCollectionChangedAction.Reset:
                        LantavoTracer.TraceWarning("The collection was reset without being able to unregister the event-handler.");
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the <see cref="E:AccountingFieldContainer_PropertyChanged" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        /// <remarks>
        /// Sets the <see cref="LantavoAccountingValue.Value"/> for the current <see cref="CurrentJobItem"/> for <see cref="LantavoAccountingFieldContainerHelper.SelectedItem"/> and <see cref="LantavoAccountingFieldContainerHelper.Text"/> change-events.
        /// </remarks>
        private void AccountingFieldContainer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (sender is LantavoAccountingFieldContainerHelper helper)
                {
                    var container = helper.Container;
                    // Called before the property name is checked, so any change event from a
                    // helper, while a job is current, adds an empty value for that tag to the job
                    // if none exists yet; with no current job it returns null and nothing is
                    // written.
                    var accountingValue = GetOrCreateAccountingValue(helper);

                    switch (e.PropertyName)
                    {
                        case nameof(LantavoAccountingFieldContainerHelper.SelectedItem):
                            if (accountingValue != null)
                            {
                                if (helper.SelectedItem == null)
                                {
                                    // A cleared selection is stored as an empty string, not null.
                                    accountingValue.Value = string.Empty;
                                }
                                else
                                {
                                    // Unprotected fields pass straight through; for an
                                    // UnPredefinedOnlyWithAuthentication field the item must
                                    // already be in _authenticatedAccountingItems.
                                    if (CheckAccountingItemAuthenticated(helper.SelectedItem, container.Restriction))
                                    {
                                        accountingValue.Value = helper.SelectedItem.DisplayName;
                                        // Setting Text raises a Text change on the helper, which
                                        // writes the same display name into the value again
                                        // through the case below.
                                        helper.Text = helper.SelectedItem.DisplayName;
                                    }
                                    else
                                    {
                                        // The job value is left unchanged until
                                        // ProcessAuthenticationResult gets a Success or Failure
                                        // reply for this container and sets or clears both the
                                        // selection and the value.
                                        RequestAuthenticateAccountingItem(helper.SelectedItem, container);
                                    }
                                }
                            }
                            break;
                        case nameof(LantavoAccountingFieldContainerHelper.Text):
                            if (accountingValue != null)
                            {
                                // Typed text is written through without any authentication check,
                                // unlike a selected item.
                                accountingValue.Value = helper.Text;
                            }
                            break;
                    }
                }
                else
                {
                    // Helpers are the only objects subscribed to this handler, so any other sender
                    // is traced as an impossible case.
                    LantavoTracer.TraceThisCannotHappen("Unexpected sender: {0}.", sender.GetTypeRepresentation());
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }


        /// <summary>
        /// Handles the <see cref="E:ConnectionController_PropertyChanged" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs" /> instance containing the event data.</param>
        /// <remarks>Clears authorizations after logout.</remarks>
        private void ConnectionController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case nameof(ILantavoConnectionController.IsLoggedOn):
                        // Only a change to logged off clears the authenticated items; logging on
                        // keeps the list as it is.
                        if (!_connectionController.IsLoggedOn)
                        {
                            _authenticatedAccountingItems.Clear();
                        }
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the <see cref="E:AccountingValues_CollectionChanged" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void AccountingValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        if (e.OldItems != null)
                        {
                            foreach (var oldItem in e.OldItems)
                            {
                                // Mirrors RegisterJobItem for values added to or removed from the
                                // current job after it was registered, keeping
                                // _registeredAccountingValues in step.
                                var accountingValue = oldItem as LantavoAccountingValue;
                                accountingValue.PropertyChanged -= AccountingValue_PropertyChanged;
                                _registeredAccountingValues.Remove(accountingValue);
                            }
                        }
                        if (e.NewItems != null)
                        {
                            foreach (var newItem in e.NewItems)
                            {
                                var accountingValue = newItem as LantavoAccountingValue;
                                accountingValue.PropertyChanged += AccountingValue_PropertyChanged;
                                _registeredAccountingValues.Add(accountingValue);
                            }
                        }
                        break;
                    // As with the containers, a Reset leaves the values subscribed and only traces
                    // a warning.
                    case NotifyCollectionChangedAction.Reset:
                        LantavoTracer.TraceWarning("The collection was reset without being able to unregister the event-handler.");
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Handles the <see cref="E:AccountingValue_PropertyChanged" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void AccountingValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Any property change of a job value is pushed back into its field; passing false
                // means a value changed here never counts as authenticated.
                SetSelectedAccountingValueFromJobItem(sender as LantavoAccountingValue, false);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        #endregion

        #region messaging

        /// <summary>
        /// Handles a response <see cref="LantavoAskUserForStringMessageObject"/> for <see cref="LantavoAskUserForStringRequestType.AccountingField"/>.
        /// </summary>
        private static void HandleMessageObject(LantavoAskUserForStringMessageObject messageObject)
        {
            try
            {
                // Only responses for accounting fields are handled; the request this class sends
                // in EnterAccountingValue comes back through the same registration and is skipped
                // by the IsRequest check.
                if (messageObject != null)
                {
                    if (!messageObject.IsRequest)
                    {
                        if (messageObject.RequestType == LantavoAskUserForStringRequestType.AccountingField)
                        {
                            if (messageObject.IsValid)
                            {
                                // The helper travels as the message Tag, so the answer goes to the
                                // field whose enter button started the request; an invalid or
                                // cancelled answer leaves its text unchanged.
                                if (messageObject.Tag is LantavoAccountingFieldContainerHelper helper)
                                {
                                    helper.Text = messageObject.RequestedString;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        #endregion

        #region accounting

        /// <summary>
        /// Sets the selected item from the source.
        /// </summary>
        /// <param name="selectedObject">the selected accounting item</param>
        private void SelectAccountingItem(object selectedObject)
        {
            // Anything other than an accounting item is ignored.
            var item = selectedObject as LantavoAccountingItem;
            if (item != null)
            {
                // processes the selected item
                foreach (var helper in this.AccountingFields)
                {
                    bool found = false;

                    // Try to find the item within possible items
                    foreach (var possibleItem in helper.Container.ActiveItems)
                    {
                        // Compared with ==, so the item must be the same object the container
                        // lists, unless the type defines its own equality.
                        if (possibleItem == item)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        helper.SelectedItem = item;
                        break;
                    }
                    else
                    {
                        // An item with a blank display name works as an empty entry: if the
                        // field's first active item has the same accounting tag and the blank item
                        // is active, the field is cleared, e.g. a blank item tagged like field B's
                        // first item empties field B instead of being selected.
                        if (String.IsNullOrWhiteSpace(item.DisplayName))
                        {
                            if (helper.Container.ActiveItems.Count > 0)
                            {
                                if(helper.Container.ActiveItems[0].AccountingTag.Equals(item.AccountingTag))
                                {
                                    // A null IsActive does not equal true, so only an explicitly
                                    // active blank item clears a field.
                                    if (item.IsActive==true)
                                    {
                                        helper.Text = string.Empty;
                                        helper.SelectedItem = null;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always true, so the selection command is never disabled.
        /// </summary>
        private static bool CanSelectAccountingItem()
        {
            return true;
        }

        private static void EnterAccountingValue(object containerHelperObject)
        {
            if (containerHelperObject is LantavoAccountingFieldContainerHelper helper)
            {
                // Opens the string input prompt with the field's current text as the default; the
                // answer is applied later by HandleMessageObject, not here.
                WeakReferenceMessenger.Default.Send(new LantavoAskUserForStringMessageObject(LantavoAskUserForStringRequestType.AccountingField, helper, helper.Text));
            }
        }

        /// <summary>
        /// Always true, so the enter buttons stay enabled; AccountSettingEnabled controls whether
        /// they are usable.
        /// </summary>
        private static bool CanEnterAccountingValue()
        {
            return true;
        }

        /// <summary>
        /// Gets the corresponding <see cref="LantavoAccountingValue"/> from the <see cref="LantavoJobItemBase.AccountingSetting"/> or create a new one.
        /// </summary>
        /// <param name="containerHelper">the container helper</param>
        /// <returns></returns>
        private LantavoAccountingValue GetOrCreateAccountingValue(LantavoAccountingFieldContainerHelper containerHelper)
        {
            // Callers treat null as having no job to write into and skip the update.
            if (CurrentJobItem == null)
            {
                return null;
            }

            // A job holds at most one value per tag as far as this lookup is concerned; the first
            // one with the container's TagId is used.
            var accountingValue = CurrentJobItem.AccountingSetting.AccountingValues.FirstOrDefault(x => x.TagId == containerHelper.Container.TagId);
            if (accountingValue == null)
            {
                accountingValue = new LantavoAccountingValue { TagId = containerHelper.Container.TagId, Value = string.Empty };
                // When the job is registered, this Add fires AccountingValues_CollectionChanged,
                // which subscribes the new value so later edits flow back into the field.
                CurrentJobItem.AccountingSetting.AccountingValues.Add(accountingValue);
            }
            return accountingValue;
        }

        /// <summary>
        /// Sets the the authenticate accounting values into ribbon-items.
        /// </summary>
        /// <param name="value">the value</param>
        /// <param name="saveAsAuthenticated">Marks the container as authenticated (password-protected fields only).</param>
        private void SetSelectedAccountingValueFromJobItem(LantavoAccountingValue value, bool saveAsAuthenticated)
        {
            // Fields are matched by TagId; a value whose tag has no field on this ribbon is traced
            // as an error and ignored.
            var helper = this.AccountingFields.FirstOrDefault(x => x.Container.TagId == value.TagId);
            LantavoAccountingFieldContainer container = helper?.Container;
            if (container != null)
            {
                switch (container.Restriction)
                {
                    // Free-text restrictions copy the stored value straight into the field's text.
                    case LantavoAccountingFieldRestriction.None:
                    case LantavoAccountingFieldRestriction.UnPredefinedOnly:
                        helper.Text = value.Value;
                        break;
                    case LantavoAccountingFieldRestriction.PredefinedOnly:
                    case LantavoAccountingFieldRestriction.UnPredefinedOnlyWithAuthentication:
                        // Restrictions with predefined items look the value up by display name
                        // among all Items; setting SelectedItem raises the helper's change event,
                        // which runs the authentication check in
                        // AccountingFieldContainer_PropertyChanged.
                        helper.SelectedItem =
                            container.Items.FirstOrDefault(x => x.DisplayName == value.Value);
                        // Only loading from a job passes true, so a value already stored on that
                        // job counts as authenticated when the job becomes current.
                        if (helper.SelectedItem != null && saveAsAuthenticated)
                        {
                            _authenticatedAccountingItems.Add(helper.SelectedItem);
                        }
                        else if (helper.SelectedItem == null)
                        {
                            // A stored value with no matching predefined item leaves the field
                            // with no selection and empty text.
                            helper.Text = string.Empty;
                        }
                        break;
                    default:
                        LantavoTracer.TraceError("Undefined {0}: {1}", nameof(container.Restriction), container.Restriction);
                        break;
                }
            }
            else
            {
                LantavoTracer.TraceError("Accounting field with tag id {0} not found", value.TagId);
            }
        }

        /// <summary>
        /// Requests the authentication for a given item.
        /// </summary>
        /// <param name="item">the accounting item.</param>
        /// <param name="container">the container holding the correct login infos.</param>
        private static void RequestAuthenticateAccountingItem(LantavoAccountingItem item, LantavoAccountingFieldContainer container)
        {
            // The container is sent along so the reply can be matched to this field by TagId; this
            // instance also receives its own Request and skips it in ProcessAuthenticationResult.
            var messageObject = new LantavoAuthenticationMessageObject(item, LantavoAuthenticationState.Request, container);
            WeakReferenceMessenger.Default.Send(messageObject);
        }

        /// <summary>
        /// Checks if an accounting item is already authenticated.
        /// </summary>
        /// <param name="item">the item</param>
        /// <param name="restriction">the restriction of the container</param>
        /// <returns><c>true</c> if the item is authenticated, otherwise <c>false</c></returns>
        private bool CheckAccountingItemAuthenticated(LantavoAccountingItem item, LantavoAccountingFieldRestriction restriction)
        {
            // Cases: a null item returns true so a selection can always be reset; any restriction
            // other than UnPredefinedOnlyWithAuthentication returns true; that restriction returns
            // true only for items in _authenticatedAccountingItems, e.g. a just-selected item that
            // has not yet been confirmed returns false.
            if (item == null)
            {
                return true; // is authenticated, allow reset
            }
            if (restriction == LantavoAccountingFieldRestriction.UnPredefinedOnlyWithAuthentication)
            {
                if (_authenticatedAccountingItems.Contains(item))
                {
                    return true; // is authenticated
                }
            }
            else
            {
                return true; // unprotected field
            }

            return false; // item not authenticated
        }


        /// <summary>
        /// Takes the authentication result from the <see cref="LantavoAuthenticationMessageObject"/> and applies it to the <see cref="AccountingFields"/>.
        /// </summary>
        /// <param name="messageObject">The message.</param>
        /// <remarks>Filters for own <see cref="LantavoAccountingFieldContainer"/> with <see cref="LantavoAccountingFieldRestriction.UnPredefinedOnlyWithAuthentication"/>.</remarks>
        private void ProcessAuthenticationResult(LantavoAuthenticationMessageObject messageObject)
        {
            // Process the authentication result of this message
            if (messageObject.Container != null)
            {
                // Replies for containers with no field on this ribbon are ignored.
                var helper = this.AccountingFields.FirstOrDefault(x => x.Container.TagId == messageObject.Container.TagId);
                if (helper == null)
                {
                    return;
                }
                // The reply's item is resolved to the instance from this field's own Items, which
                // is what SelectedItem and the authenticated list are compared against.
                var item = helper.Container.Items.FirstOrDefault(x => x.Id == messageObject.AccountingItem.Id);

                // With no current job nothing is applied, and the reply is dropped.
                var accountingValue = GetOrCreateAccountingValue(helper);
                if (accountingValue != null)
                {
                    // process the state
                    switch (messageObject.State)
                    {
                        case LantavoAuthenticationState.Request:
                            // skip
                            break;
                        case LantavoAuthenticationState.Success:
                            // The Contains guard keeps the item from being added twice when the
                            // same success arrives again.
                            if (!_authenticatedAccountingItems.Contains(item))
                            {
                                _authenticatedAccountingItems.Add(item);
                            }
                            // The item is in the authenticated list before SelectedItem is set, so
                            // the re-entered AccountingFieldContainer_PropertyChanged passes the
                            // check and does not send another request.
                            helper.SelectedItem = item;
                            helper.Text = item.DisplayName;
                            accountingValue.Value = item.DisplayName;
                            break;
                        case LantavoAuthenticationState.Failure:
                            // A failed authentication also revokes any earlier success for the
                            // same item and empties both the field and the job value.
                            _authenticatedAccountingItems.Remove(item);
                            helper.SelectedItem = null;
                            helper.Text = string.Empty;
                            accountingValue.Value = string.Empty;
                            break;
                        default:
                            LantavoTracer.TraceWarning("Unknown authentication state {0}", messageObject.State);
                            break;
                    }
                }
            }
        }

        #endregion

        #region Overrides

        /// <inheritdoc />
        protected override void HandleJobItemChanged()
        {
            // The base runs first; everything below reads CurrentJobItem after it.
            base.HandleJobItemChanged();

            // Fields and enter buttons are enabled only while a job is current.
            AccountSettingEnabled = CurrentJobItem != null;

            if (CurrentJobItem != null)
            {
                // Update values according to the job item. To do so, just get all the accounting values and set the containers accordingly
                foreach (var accountingValue in CurrentJobItem.AccountingSetting.AccountingValues)
                {
                    // Each stored value is loaded with saveAsAuthenticated true, so items the job
                    // already carries do not have to be authenticated again.
                    SetSelectedAccountingValueFromJobItem(accountingValue, true);
                }

                // All fields not updated in this loop are set to empty values
                foreach (var helper in this.AccountingFields.Where(x => !CurrentJobItem.AccountingSetting.AccountingValues.Any(y => x.Container.TagId == y.TagId)))
                {
                    helper.Text = string.Empty;
                    helper.SelectedItem = null;
                }

                // Set the job-owner
                CurrentJobItem.JobOwner = Environment.UserName ?? string.Empty;
            }
            else
            {
                // If there is no job, clear the accounting values
                if (AccountingFields != null)
                {
                    // With no job, the fields are blanked so nothing from the previous job stays
                    // visible.
                    foreach (var accountingField in AccountingFields)
                    {
                        accountingField.Text = string.Empty;
                        accountingField.SelectedItem = null;
                    }
                }
            }
        }

        /// <inheritdoc />
        protected override void UnregisterJobItem(LantavoJobItem jobItem)
        {
            // Undoes RegisterJobItem before the base runs: the collection handler and each value's
            // handler are detached and the values are dropped from _registeredAccountingValues.
            if (jobItem != null)
            {
                // unregister the accounting settings
                jobItem.AccountingSetting.AccountingValues.CollectionChanged -= AccountingValues_CollectionChanged;
                foreach (var accountingValue in jobItem.AccountingSetting.AccountingValues)
                {
                    accountingValue.PropertyChanged -= AccountingValue_PropertyChanged;
                    _registeredAccountingValues.Remove(accountingValue);
                }
            }

            base.UnregisterJobItem(jobItem);
        }

        /// <inheritdoc />
        protected override void RegisterJobItem(LantavoJobItem jobItem)
        {
            // Subscribes both the collection and each existing value, so later added values and
            // edits of current ones both reach the fields; the values are recorded for Cleanup.
            if (jobItem != null)
            {
                // register the accounting settings
                jobItem.AccountingSetting.AccountingValues.CollectionChanged += AccountingValues_CollectionChanged;
                foreach (var accountingValue in jobItem.AccountingSetting.AccountingValues)
                {
                    accountingValue.PropertyChanged += AccountingValue_PropertyChanged;
                    _registeredAccountingValues.Add(accountingValue);
                }
            }

            base.RegisterJobItem(jobItem);
        }

        #endregion

        #region Cleanup

        /// <inheritdoc />
        public override void Cleanup()
        {
            // Detaching these handlers releases the references the controllers hold to this view
            // model.
            _connectionController.PropertyChanged -= ConnectionController_PropertyChanged;
            _userAccountingController.PropertyChanged -= UserAccountingController_PropertyChanged;
            _userAccountingController.AccountingFields.CollectionChanged -= AccountingFields_CollectionChanged;
            JobItemsController.JobItemChanged -= JobItemsController_JobItemChanged;

            #region unregister events for accounting values
            try
            {
                // Iterates a copy of the list; only the handlers are detached here.
                foreach (var x in _registeredAccountingValues.ToList())
                {
                    x.PropertyChanged -= AccountingValue_PropertyChanged;
                }
            }
            catch (InvalidOperationException invalidOperationException)
            {
                LantavoTracer.TraceWarning("The following exception occurred during cleanup of the registered accounting values: {0}", invalidOperationException.Message);
            }

            #endregion
            #region unregister events for containers
            try
            {
                // The copy from ToList is needed because each helper is removed from
                // _registeredContainers inside the loop, which would throw if the list itself were
                // enumerated.
                foreach (var x in _registeredContainers.ToList())
                {
                    x.PropertyChanged -= AccountingFieldContainer_PropertyChanged;
                    // Helpers are disposed only here and on a failed registration, not when the
                    // controller removes a container.
                    x.Dispose();
                    _registeredContainers.Remove(x);
                }
            }
            catch (InvalidOperationException invalidOperationException)
            {
                LantavoTracer.TraceWarning("The following exception occurred during cleanup of the registered accounting containers: {0}", invalidOperationException.Message);
            }
            #endregion

            // The messenger holds recipients weakly, but explicit unregistration stops messages
            // reaching a view model that has been cleaned up but not yet collected.
            WeakReferenceMessenger.Default.Unregister<LantavoAuthenticationMessageObject>(this);
            WeakReferenceMessenger.Default.Unregister<LantavoAskUserForStringMessageObject>(this);

            base.Cleanup();
        }


        #endregion
    }
}
