/*
 * Supplies the option lists and colour availability for a ribbon group that manipulates selected
 * job items. The mirroring and rotation choices are fixed lists built once in the constructor.
 * ColorModeColorAllowed follows the target controller's host printer and the feature manager: it
 * is recomputed when the host printer reference changes or the features change. It is true only
 * when a printer is set, its description supports colour and ColorPrint is active. Cleanup drops
 * the printer and detaches both handlers.
 */
using System;
using System.Collections.Generic;

using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    public abstract class LantavoRibbonGroupManipulateViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
    {
        private readonly ILantavoTargetController _targetController;

        private Lantavo.Printer.LantavoInstalledPrinter _hostPrinter;

        private readonly ILantavoFeatureManager _featureManager;

        public const string MirroringsPropertyName = "Mirrorings";

        public IEnumerable<LantavoMirroring> Mirrorings { get; }

        public const string RotationsPropertyName = "Rotations";

        public IEnumerable<LantavoRotation> Rotations { get; }

        public const string ColorModeColorAllowedPropertyName = "ColorModeColorAllowed";

        private bool _colorModeColorAllowed;

        public bool ColorModeColorAllowed
        {
            get
            {
                return _colorModeColorAllowed;
            }
            private set
            {
                if (_colorModeColorAllowed != value)
                {
                    _colorModeColorAllowed = value;
                    OnPropertyChanged(ColorModeColorAllowedPropertyName);
                }
            }
        }

        protected LantavoRibbonGroupManipulateViewModelBase(ILantavoTargetController targetController, ILantavoFeatureManager featureManager, ILantavoProviders providers)
            : base(providers)
        {
            _targetController = targetController ?? throw new ArgumentNullException(nameof(targetController));
            _featureManager = featureManager ?? throw new ArgumentNullException(nameof(featureManager));

            // The option lists never change after construction, so the getters need no change
            // notification.
            Mirrorings = new List<LantavoMirroring>
                             {
                                 LantavoMirroring.MirrorHorizontal,
                                 LantavoMirroring.MirrorVertical,
                                 LantavoMirroring.NoMirroring
                             };
            Rotations = new List<LantavoRotation>
                            {
                                LantavoRotation.RotateAutomatic,
                                LantavoRotation.Rotate0,
                                LantavoRotation.Rotate90,
                                LantavoRotation.Rotate180,
                                LantavoRotation.Rotate270,
                                LantavoRotation.RotateNone
                            };

            _featureManager.FeaturesChanged += FeatureManager_FeaturesChanged;
            _targetController.PropertyChanged += TargetController_PropertyChanged;

            // Takes the printer present at construction, so the colour flag is right before any
            // change event arrives.
            RegisterHostPrinter(_targetController.HostPrinter);
        }

        private void TargetController_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Other target controller properties are ignored.
                if (e.PropertyName == nameof(ILantavoTargetProvider.HostPrinter))
                {
                    RegisterHostPrinter(_targetController.HostPrinter);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void FeatureManager_FeaturesChanged(object sender, EventArgs e)
        {
            try
            {
                // The flag is recomputed on the dispatcher. The call is not awaited, so the catch
                // covers only errors thrown while scheduling.
                LantavoDispatcherHelper.RunNormalPriorityAsync(UpdateColorModeColorAllowed);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void RegisterHostPrinter(Lantavo.Printer.LantavoInstalledPrinter newHostPrinter)
        {
            // Compares references, so announcing the same printer object again does not recompute,
            // while a different object with equal content does.
            if (!ReferenceEquals(_hostPrinter, newHostPrinter))
            {
                _hostPrinter = newHostPrinter;
                UpdateColorModeColorAllowed();
            }
        }

        private void UpdateColorModeColorAllowed()
        {
            // For example, a colour printer with ColorPrint inactive gives false, and with no
            // printer the result is false without querying the feature manager.
            ColorModeColorAllowed = _hostPrinter != null && _hostPrinter.PrinterDescription.SupportsColor
                                    && _featureManager.FeatureActive("ColorPrint");
        }

        public override void Cleanup()
        {
            // Passing null clears the printer and, if one was set, sets ColorModeColorAllowed to
            // false before the handlers are detached.
            RegisterHostPrinter(null);

            _targetController.PropertyChanged -= TargetController_PropertyChanged;
            _featureManager.FeaturesChanged -= FeatureManager_FeaturesChanged;

            base.Cleanup();
        }
    }
}
