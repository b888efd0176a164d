/*
 * Exposes, for the job areas currently selected in SelectedItemsHolder2, their common print
 * setting and a three-state nesting flag derived from it. Each change of the selection
 * recalculates both through LantavoJobItemHelperStatic and assigns them on the dispatcher, and the
 * private setters keep anything outside the class from changing them. Cleanup detaches the
 * selection handler before the base cleanup.
 */
using System;
using System.ComponentModel;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System.Diagnostics.CodeAnalysis;

namespace De.Lantavo.Client.XamlTools.ViewModels;

public abstract class LantavoPrintSettingViewModelBase : LantavoJobSelectedItemsHolderViewModelBase
{
    #region Properties

    public static readonly string UnitaryPrintSettingPropertyName = nameof(UnitaryPrintSetting);

    private LantavoUnitaryPrintSetting? _unitaryPrintSetting;
    public LantavoUnitaryPrintSetting? UnitaryPrintSetting
    {
        get
        {
            return _unitaryPrintSetting;
        }
        private set
        {
            if (this._unitaryPrintSetting != value)
            {
                this._unitaryPrintSetting = value;
                this.OnPropertyChanged(UnitaryPrintSettingPropertyName);
            }
        }
    }


    /// <summary>
    /// Null stands for a nesting mode of NotSpecific or an unsupported value, so a bound
    /// three-state control shows neither on nor off.
    /// </summary>
    private bool? _doNest;
    public const string DoNestPropertyName = nameof(DoNest);

    public bool? DoNest
    {
        get { return _doNest; }
        private set
        {
            if (value != _doNest)
            {
                _doNest = value;
                OnPropertyChanged(DoNestPropertyName);
            }
        }
    }

    #endregion Properties


    #region constructing

    [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "it is given as logging parameter here, as no localized content is created with it")]
    protected LantavoPrintSettingViewModelBase(ILantavoProviders providers) : base(providers)
    {
        SelectedItemsHolder2.PropertyChanged += SelectedItemsHolder2_PropertyChanged;
    }

    #endregion constructing


    #region EventHandling

    private void SelectedItemsHolder2_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        try
        {
            // Only a change of the selected items triggers a recalculation; other property changes
            // of the holder are ignored.
            if (e.PropertyName == LantavoJobSelectedItemsHolder2.SelectedItemsPropertyName)
            {
                UpdateUiProperties();
            }
        }
        catch (Exception ex)
        {
            LantavoTracer.TraceException(ex);
        }
    }

    #endregion EventHandling

    #region updating properties

    /// <summary>
    /// Updates the properties derived from the selected Items:
    /// <br/> Update (ims aka) UnitaryPrintSetting
    /// <br/> Update DoNest
    /// </summary>
    private void UpdateUiProperties()
    {
        var unitaryPrintSetting = LantavoJobItemHelperStatic.CalculateUnitaryPrintSetting(this.SelectedItemsHolder2?.SelectedJobAreas);
        // Maps the nesting mode to three states: NotSpecific gives null, Off false, On true, and
        // any other value is logged as a warning and also gives null.
        bool? doNest = unitaryPrintSetting.NestingMode switch
        {
            LantavoNestMode.NotSpecific => null,
            LantavoNestMode.Off => false,
            LantavoNestMode.On => true,
            _ => LogAfterwards(),
        };
        bool? LogAfterwards()
        {
            LantavoTracer.TraceWarning("Unsupported nesting mode {0}", unitaryPrintSetting.NestingMode);
            return null;
        };

        // Both values are computed on the calling thread and assigned together on the dispatcher,
        // so their change notifications are raised there.
        LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
        {
            UnitaryPrintSetting = unitaryPrintSetting;
            DoNest = doNest;
        });
    }

    #endregion updating properties


    /// <summary>
    /// Detaching the selection handler stops further recalculations for this instance once it is
    /// cleaned up.
    /// </summary>
    public override void Cleanup()
    {
        SelectedItemsHolder2.PropertyChanged -= SelectedItemsHolder2_PropertyChanged;
        base.Cleanup();
    }
}
