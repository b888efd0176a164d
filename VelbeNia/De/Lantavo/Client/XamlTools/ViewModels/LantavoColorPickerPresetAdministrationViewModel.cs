/*
 * Adds a color-picker mode to preset editors that show a preview. Requests arrive as
 * LantavoColorPickerRequestMessageObject on the default WeakReferenceMessenger; each one toggles
 * or switches the pending mode and stores its request id, and EnableColorPicker shows whether a
 * mode is pending. When the view runs ColorPickerResultCommand with a rectangle, a result message
 * carries the mode, the rectangle and the request id back, and the state resets. Cleanup
 * unregisters from the messenger.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;


using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public abstract class LantavoColorPickerPresetAdministrationViewModel<TListEntry> : LantavoGenericPreviewAwarePresetAdministrationViewModel<TListEntry>
        where TListEntry : class, ILantavoListEntry, new()
    {
        #region Fields
        public const string EnableColorPickerPropertyName = @"EnableColorPicker";

        bool _enableColorPicker;
        #endregion // Fields

        #region Properties
        public bool EnableColorPicker
        {
            get
            {
                return this._enableColorPicker;
            }
            set
            {
                if (this._enableColorPicker != value)
                {
                    this._enableColorPicker = value;
                    this.OnPropertyChanged(EnableColorPickerPropertyName);
                }
            }
        }
        #endregion // Properties

        #region RelayCommands

        RelayCommand<System.Windows.Rect> _colorPickerResultCommand;
        /// <summary>
        /// Sends the pending mode and request id together with the rectangle's left, top, width and
        /// height. It then clears both and turns EnableColorPicker off. Exceptions are traced and
        /// not rethrown.
        /// </summary>
        public RelayCommand<System.Windows.Rect> ColorPickerResultCommand
        {
            get
            {
                return this._colorPickerResultCommand ?? (this._colorPickerResultCommand = new RelayCommand<System.Windows.Rect>(value =>
                {
                    try
                    {
                        WeakReferenceMessenger.Default.Send(
                            new LantavoColorPickerResultMessageObject(this._colorPickerMode, new LantavoRelativeRectangle(value.Left, value.Top, value.Width, value.Height), this._currentColorPickerRequestId));
                        this._colorPickerMode = LantavoColorPickerMode.None;
                        this._currentColorPickerRequestId = Guid.Empty;
                        EnableColorPicker = false;
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceException(ex);
                    }
                }));
            }
        }
        #endregion // RelayCommands

        /// <summary>
        /// The pending mode and the id of the request that set it. Both reset after a result is
        /// sent.
        /// </summary>
        LantavoColorPickerMode _colorPickerMode = LantavoColorPickerMode.None;
        Guid _currentColorPickerRequestId = Guid.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoColorPickerPresetAdministrationViewModel{TListEntry}" /> class.
        /// </summary>
        [Inject]
        protected LantavoColorPickerPresetAdministrationViewModel(ILantavoListEntryController<TListEntry> controller,
                                            ILantavoUserAccountingController userAccountingController,
                                            ILantavoFeatureManager featureManager,
             ILantavoJobItemsController jobItemsController) : base(controller, userAccountingController, featureManager, jobItemsController)
        {
            // Ninject calls this constructor because of the Inject attribute. The messenger holds
            // this recipient weakly, and Cleanup still unregisters it explicitly.
            WeakReferenceMessenger.Default.Register<LantavoColorPickerRequestMessageObject>(this, (r, m) => HandleMessageObject(m));
        }

        private void HandleMessageObject(LantavoColorPickerRequestMessageObject messageObject)
        {
            try
            {
                // A null message or a None mode is ignored and leaves the current state as it is.
                if (messageObject == null || messageObject.Mode == LantavoColorPickerMode.None)
                    return;

                // Repeating the active mode turns it off, and any other mode replaces it. For
                // example, with mode A pending, request A gives None with EnableColorPicker false,
                // while request B gives B with true.
                if (this._colorPickerMode == messageObject.Mode)
                    this._colorPickerMode = LantavoColorPickerMode.None;
                else
                    this._colorPickerMode = messageObject.Mode;

                // The id is taken even when the request turns the mode off.
                this._currentColorPickerRequestId = messageObject.RequestId;

                this.EnableColorPicker = this._colorPickerMode != LantavoColorPickerMode.None;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        public override void Cleanup()
        {
            // Removes this instance's handler for the request message type before the base cleanup
            // runs.
            WeakReferenceMessenger.Default.Unregister<LantavoColorPickerRequestMessageObject>(this);
            base.Cleanup();
        }
    }
}
