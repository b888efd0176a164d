using System;
using System.Windows;

using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Client.Common.Views;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Client.XamlTools.ViewModels;
using De.Lantavo.Client.XamlTools.Views;
using De.Lantavo.Common;
using De.Lantavo.Common.Localization;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Shows the dialogs that 018's view models ask for by message. Each is modal and owned by the
    /// main window, so its answer reaches the asking view model before the asking send returns:
    /// - LantavoAuthenticationMessageObject, Request without an accounting item (LantavoLogOnViewModel:
    ///   user authentication required, and after log-off): LantavoUserLogOnWindow with
    ///   LantavoUserLogOnWindowViewModel, which authenticates the user with the user accounting
    ///   controller;
    /// - LantavoAuthenticationMessageObject, Request with an accounting item and its container
    ///   (accounting ribbon group): LantavoAuthenticationWindow with LantavoAuthenticationWindowViewModel,
    ///   which sends Success or Failure back;
    /// - LantavoConnectionSettingMessageObject (server connection add/edit): LantavoClientConnectionSettingWindow
    ///   with LantavoClientConnectionSettingWindowViewModel and LantavoClientConnectionSettingControlViewModel,
    ///   which stores the setting in the client setting;
    /// - LantavoAskUserForStringMessageObject request (printing PIN, accounting field, job name,
    ///   template name): LantavoAskUserForStringWindow with LantavoAskUserForStringWindowViewModel;
    ///   the same object is sent back as the answer, IsRequest false.
    /// </summary>
    public sealed class LantavoDialogMessageReceiver
    {
        private readonly IKernel _kernel;

        /// <summary>The open user log-on window; a further request while it is open activates it.</summary>
        private LantavoUserLogOnWindow _userLogOnWindow;

        private LantavoDialogMessageReceiver(IKernel kernel)
        {
            _kernel = kernel;

            WeakReferenceMessenger.Default.Register<LantavoAuthenticationMessageObject>(this, (r, m) => HandleAuthenticationMessage(m));
            WeakReferenceMessenger.Default.Register<LantavoConnectionSettingMessageObject>(this, (r, m) => HandleConnectionSettingMessage(m));
            WeakReferenceMessenger.Default.Register<LantavoAskUserForStringMessageObject>(this, (r, m) => HandleAskUserForStringMessage(m));
        }

        /// <summary>
        /// Registers the receiver with the composed kernel. The server connection view model is
        /// made a singleton, and LantavoConnectionSwitchWindow gets it as its view model, so that the
        /// overlay shows the one of the main window's LantavoServerConnectionControl. The caller keeps
        /// the receiver, as the messenger holds it weakly.
        /// </summary>
        public static LantavoDialogMessageReceiver Register(IKernel kernel)
        {
            if (kernel == null) throw new ArgumentNullException(nameof(kernel));

            kernel.Bind<LantavoServerConnectionViewModel>().ToSelf().InSingletonScope();
            LantavoConnectionSwitchWindow.ViewModelFactory = () => kernel.Get<LantavoServerConnectionViewModel>();

            return new LantavoDialogMessageReceiver(kernel);
        }

        /// <summary>The main window once it has been shown (an owner must have been), else none.</summary>
        private static Window GetOwner()
        {
            Window mainWindow = Application.Current?.MainWindow;
            return mainWindow != null && mainWindow.IsLoaded ? mainWindow : null;
        }

        private void HandleAuthenticationMessage(LantavoAuthenticationMessageObject message)
        {
            try
            {
                // Success and Failure are the answers, for the asking view models.
                if (message == null || message.State != LantavoAuthenticationState.Request)
                {
                    return;
                }

                if (message.AccountingItem == null)
                {
                    ShowUserLogOnWindow();
                }
                else if (message.Container != null)
                {
                    ShowAuthenticationWindow(message.AccountingItem, message.Container);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ShowUserLogOnWindow()
        {
            if (_userLogOnWindow != null)
            {
                _userLogOnWindow.Activate();
                return;
            }

            var viewModel = _kernel.Get<LantavoUserLogOnWindowViewModel>();
            _userLogOnWindow = new LantavoUserLogOnWindow { Owner = GetOwner(), DataContext = viewModel };
            try
            {
                // Closes itself once the user is authenticated; closed otherwise, it signs the
                // guest in (LantavoUserLogOnWindowViewModel.DoWorkWhenClosing).
                _userLogOnWindow.ShowDialog();
            }
            finally
            {
                _userLogOnWindow = null;
                viewModel.Cleanup();
            }
        }

        private void ShowAuthenticationWindow(LantavoAccountingItem accountingItem, LantavoAccountingFieldContainer container)
        {
            var viewModel = _kernel.Get<LantavoAuthenticationWindowViewModel>();
            viewModel.AccountingItem = accountingItem;
            viewModel.Container = container;
            var window = new LantavoAuthenticationWindow { Owner = GetOwner(), DataContext = viewModel };
            try
            {
                // The view model sends Success when the item is authenticated, Failure when the
                // window closes otherwise.
                window.ShowDialog();
            }
            finally
            {
                viewModel.Cleanup();
            }
        }

        private void HandleConnectionSettingMessage(LantavoConnectionSettingMessageObject message)
        {
            try
            {
                if (message == null)
                {
                    return;
                }

                var windowViewModel = new LantavoClientConnectionSettingWindowViewModel();
                var controlViewModel = _kernel.Get<LantavoClientConnectionSettingControlViewModel>();
                try
                {
                    // Add sends no setting: the control view model then starts a new one.
                    controlViewModel.SetOriginalConnectionSetting(message.ConnectionSetting);
                    LantavoClientConnectionSettingWindow.ShowDialog(GetOwner(), windowViewModel, controlViewModel);
                }
                finally
                {
                    controlViewModel.Cleanup();
                    windowViewModel.Cleanup();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void HandleAskUserForStringMessage(LantavoAskUserForStringMessageObject message)
        {
            try
            {
                // The answer comes back to this handler too: only requests are asked.
                if (message == null || !message.IsRequest)
                {
                    return;
                }

                var viewModel = new LantavoAskUserForStringWindowViewModel
                {
                    RequestType = message.RequestType,
                    RequestedLabel = GetRequestedLabel(message),
                    RequestedString = message.RequestedString
                };
                bool? dialogResult;
                try
                {
                    var window = new LantavoAskUserForStringWindow { Owner = GetOwner(), DataContext = viewModel };
                    dialogResult = window.ShowDialog();
                }
                finally
                {
                    viewModel.Cleanup();
                }

                message.IsRequest = false;
                message.IsValid = dialogResult == true && viewModel.TextValid;
                message.RequestedString = viewModel.RequestedString;
                WeakReferenceMessenger.Default.Send(message);

                // The request is still being handed to the recipients after this one: to them it
                // stays a request, which they leave, so that none takes the answer a second time.
                message.IsRequest = true;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>What is asked for: an accounting field names itself.</summary>
        private static string GetRequestedLabel(LantavoAskUserForStringMessageObject message)
        {
            switch (message.RequestType)
            {
                case LantavoAskUserForStringRequestType.JobName:
                    return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_StoreJobName_Header");
                case LantavoAskUserForStringRequestType.TemplateName:
                    return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_TemplateName_Label");
                case LantavoAskUserForStringRequestType.PrintingPin:
                    return LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("_EditorString_PIN_Label");
                default:
                    return (message.Tag as LantavoAccountingFieldContainerHelper)?.Container.DisplayName
                        ?? LantavoLocalization.CurrentCulture.Culture.GetLocalizedStringForKey("AskUserForStringMessageObject_RequestedString_Label");
            }
        }
    }
}
