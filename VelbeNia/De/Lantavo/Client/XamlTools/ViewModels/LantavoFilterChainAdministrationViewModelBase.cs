/*
 * Base view model for filter chain administration screens that tracks an enabled flag, preview
 * availability and a color picker round trip. The pick-color command sets the current picker mode
 * and sends a request carrying this instance's Guid through the default WeakReferenceMessenger. A
 * matching result message resets the mode to None and, if it carries a rectangle and a supported
 * mode, raises ColorPickerRequested. Whenever PreviewAvailable changes, the instance's own
 * PropertyChanged handler recomputes four per-mode enabled flags from PreviewAvailable and the
 * derived class's ColorPickerModeSupported. Cleanup unregisters the messenger recipient and
 * detaches that handler.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Derived classes decide which picker modes apply through ColorPickerModeSupported; everything
    /// else in the picker flow is handled here.
    /// </summary>
    public abstract class LantavoFilterChainAdministrationViewModelBase : LantavoControlViewModel
    {
        #region Fields

        /// <summary>
        /// These name constants are passed to OnPropertyChanged and compared against PropertyName
        /// in This_PropertyChanged, so they must match the property names exactly.
        /// </summary>
        public const string ControlIsEnabledPropertyName = nameof(ControlIsEnabled);

        private bool _controlIsEnabled;

        public const string CurrentColorPickerModePropertyName = nameof(CurrentColorPickerMode);

        public const string PreviewAvailablePropertyName = nameof(PreviewAvailable);

        private bool _previewAvailable;

        #endregion

        #region Construction and Destruction

        protected LantavoFilterChainAdministrationViewModelBase()
        {
            // Controls start enabled, while PreviewAvailable and the four pick-color flags start
            // false, so no picker button is enabled until PreviewAvailable first becomes true.
            _controlIsEnabled = true;

            // Every result broadcast on the default messenger reaches this handler;
            // HandleColorPickerResult filters out those not addressed to this instance.
            WeakReferenceMessenger.Default.Register<LantavoColorPickerResultMessageObject>(this, (r, m) => {HandleColorPickerResult(m);});

            // Listening to its own notifications lets a PreviewAvailable change, from any setter
            // call, trigger the flag recalculation.
            PropertyChanged += This_PropertyChanged;
        }

        #endregion

        /// <summary>
        /// Raised only from HandleColorPickerResult, after a matching result with a rectangle and a
        /// supported mode arrives.
        /// </summary>
        public event EventHandler<LantavoColorPickerEventArgs> ColorPickerRequested;

        #region Properties

        #region ControlIsEnabled

        public bool ControlIsEnabled
        {
            get
            {
                return _controlIsEnabled;
            }
            set
            {
                // Equal values return early so no PropertyChanged is raised for a no-op
                // assignment; the other setters follow the same rule.
                if (_controlIsEnabled == value)
                {
                    return;
                }

                _controlIsEnabled = value;
                OnPropertyChanged(ControlIsEnabledPropertyName);
            }
        }

        #endregion

        #region ColorPicker

        /// <summary>
        /// Fixed for the lifetime of the instance and sent with each request, so results can be
        /// matched to this view model even when several instances share the default messenger.
        /// </summary>
        private readonly Guid _colorPickerRequestId = Guid.NewGuid();
        private LantavoColorPickerMode _currentColorPickerMode = LantavoColorPickerMode.None;

        public LantavoColorPickerMode CurrentColorPickerMode
        {
            get
            {
                return _currentColorPickerMode;
            }
            set
            {
                if (value == _currentColorPickerMode)
                {
                    return;
                }

                _currentColorPickerMode = value;
                OnPropertyChanged(CurrentColorPickerModePropertyName);
            }
        }

        /// <summary>
        /// Consulted when starting a picker, when handling a result and when computing each
        /// per-mode enabled flag.
        /// </summary>
        protected abstract bool ColorPickerModeSupported(LantavoColorPickerMode mode);

        #region PreviewAvailable

        public bool PreviewAvailable
        {
            get
            {
                return _previewAvailable;
            }
            set
            {
                if (value == _previewAvailable)
                {
                    return;
                }

                _previewAvailable = value;
                OnPropertyChanged(PreviewAvailablePropertyName);
            }

        }

        #endregion

        private RelayCommand<LantavoColorPickerMode> _pickColorCommand;

        public RelayCommand<LantavoColorPickerMode> PickColorCommand
        {
            get
            {
                // The command is created on first access and the same instance is returned
                // afterwards; exceptions from StartColorPicker are traced rather than propagated
                // to the caller.
                return _pickColorCommand ??
                       (_pickColorCommand = new RelayCommand<LantavoColorPickerMode>((mode) =>
                       {
                           try
                           {
                               StartColorPicker(mode);
                           }
                           catch (Exception exc)
                           {
                               LantavoTracer.TraceException(exc);
                           }
                       }));
            }
        }

        #region PickColorCommandBlackPointEnabled

        private bool _pickColorCommandBlackPointEnabled;

        public bool PickColorCommandBlackPointEnabled
        {
            get
            {
                return _pickColorCommandBlackPointEnabled;
            }
            // Only the matching Calculate method assigns this flag, so bindings can read it but
            // not override it.
            private set
            {
                if (_pickColorCommandBlackPointEnabled == value)
                {
                    return;
                }

                _pickColorCommandBlackPointEnabled = value;
                OnPropertyChanged(nameof(PickColorCommandBlackPointEnabled));
            }

        }

        private void CalculatePickColorCommandBlackPointEnabled()
        {
            // For example, PreviewAvailable true and BlackPoint supported gives true;
            // PreviewAvailable false gives false whatever the derived class returns.
            PickColorCommandBlackPointEnabled = PreviewAvailable && ColorPickerModeSupported(LantavoColorPickerMode.BlackPoint);
        }

        #endregion

        #region PickColorCommandWhitePointEnabled

        private bool _pickColorCommandWhitePointEnabled;

        public bool PickColorCommandWhitePointEnabled
        {
            get
            {
                return _pickColorCommandWhitePointEnabled;
            }
            private set
            {
                if (_pickColorCommandWhitePointEnabled == value)
                {
                    return;
                }

                _pickColorCommandWhitePointEnabled = value;
                OnPropertyChanged(nameof(PickColorCommandWhitePointEnabled));
            }
        }

        private void CalculatePickColorCommandWhitePointEnabled()
        {
            PickColorCommandWhitePointEnabled = PreviewAvailable && ColorPickerModeSupported(LantavoColorPickerMode.WhitePoint);
        }

        #endregion

        #region PickColorCommandColorExchangeEnabled

        private bool _pickColorCommandColorExchangeEnabled;

        public bool PickColorCommandColorExchangeEnabled
        {
            get
            {
                return _pickColorCommandColorExchangeEnabled;
            }
            private set
            {
                if (_pickColorCommandColorExchangeEnabled == value)
                {
                    return;
                }

                _pickColorCommandColorExchangeEnabled = value;
                OnPropertyChanged(nameof(PickColorCommandColorExchangeEnabled));
            }
        }

        private void CalculatePickColorCommandColorExchangeEnabled()
        {
            PickColorCommandColorExchangeEnabled = PreviewAvailable && ColorPickerModeSupported(LantavoColorPickerMode.ColorExchange);
        }

        #endregion

        #region PickColorCommandGrayCorrectionEnabled

        private bool _pickColorCommandGrayCorrectionEnabled;

        public bool PickColorCommandGrayCorrectionEnabled
        {
            get
            {
                return _pickColorCommandGrayCorrectionEnabled;
            }
            private set
            {
                if (_pickColorCommandGrayCorrectionEnabled == value)
                {
                    return;
                }

                _pickColorCommandGrayCorrectionEnabled = value;
                OnPropertyChanged(nameof(PickColorCommandGrayCorrectionEnabled));
            }
        }

        private void CalculatePickColorCommandGrayCorrectionEnabled()
        {
            PickColorCommandGrayCorrectionEnabled = PreviewAvailable && ColorPickerModeSupported(LantavoColorPickerMode.GrayCorrection);
        }

        #endregion

        private void OnColorPickerRequested(LantavoColorPickerMode mode, LantavoRelativeRectangle rectangle)
        {
            // Sends this view model as the sender, with the result's mode and rectangle packed
            // into the event arguments.
            LantavoNewToolsPortable.Raise(ColorPickerRequested, this, new LantavoColorPickerEventArgs(mode, rectangle));
        }

        private void This_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Only a PreviewAvailable change recomputes the flags; if the derived class's
                // supported modes change later, the flags keep their old values until
                // PreviewAvailable changes again.
                if (e.PropertyName == PreviewAvailablePropertyName)
                {
                    CalculatePickColorCommandBlackPointEnabled();
                    CalculatePickColorCommandColorExchangeEnabled();
                    CalculatePickColorCommandGrayCorrectionEnabled();
                    CalculatePickColorCommandWhitePointEnabled();
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        public override void Cleanup()
        {
            // Unregistering stops further results from calling into this instance after cleanup.
            WeakReferenceMessenger.Default.Unregister<LantavoColorPickerResultMessageObject>(this);
            PropertyChanged -= This_PropertyChanged;

            base.Cleanup();
        }

        private void HandleColorPickerResult(LantavoColorPickerResultMessageObject messageObject)
        {
            try
            {
                if (messageObject == null)
                {
                    return;
                }
                // Results carrying another instance's request id belong to that instance and leave
                // this one's mode untouched.
                if (messageObject.RequestId != _colorPickerRequestId)
                {
                    return;
                }

                // always back to - none - even in failure case
                CurrentColorPickerMode = LantavoColorPickerMode.None;
                // With the mode already reset, a result without a rectangle ends the round trip
                // without raising the event.
                if (messageObject.Rectangle == null)
                {
                    return;
                }

                // The mode checked here is the one carried by the message, since
                // CurrentColorPickerMode has just been reset to None.
                if (ColorPickerModeSupported(messageObject.Mode))
                {
                    OnColorPickerRequested(messageObject.Mode, messageObject.Rectangle);
                }
            }
            catch (Exception exc)
            {
                LantavoTracer.TraceException(exc);
            }
        }

        private void StartColorPicker(LantavoColorPickerMode mode)
        {
            if (ColorPickerModeSupported(mode))
            {
                // The mode is set before Send because the messenger delivers synchronously; a
                // result sent back during that call resets it to None, which an assignment made
                // after Send would overwrite.
                CurrentColorPickerMode = mode;
                WeakReferenceMessenger.Default.Send(new LantavoColorPickerRequestMessageObject(mode, _colorPickerRequestId));
            }
            else
            {
                // An unsupported mode sends no request and leaves CurrentColorPickerMode as it
                // was.
                LantavoTracer.TraceWarning("Unexpected color picker mode {0}", mode);
            }
        }

        #endregion

        #endregion
    }
}
