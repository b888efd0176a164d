/*
 * Backs the editor for HPGL presets by splitting one preset's LantavoHpglSetting into separate
 * bindable properties and a collection of pens, then packing them back.
 * CopyDataToViewModelFromItem unpacks an item's setting, or applies fixed defaults when there is
 * no item. CopyDataFromViewModelToItem and DoUpdateCurrentSetting both repack through
 * CopyDataFromViewModelToHpglSetting. A change to any own property except CurrentHpglSetting, to a
 * member pen or to a pen's Color calls the base class's TriggerSettingUpdate. Pen handlers are
 * attached and detached as pens enter and leave HpglPens, and Cleanup releases them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections.Specialized;

using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using De.Lantavo.Client.Common.Controllers;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
  [LantavoFeaturePart(new[] { "PresetAdmin", "PresetSetup" })]
  public class LantavoHpglPresetAdministrationViewModel : LantavoGenericPreviewAwarePresetAdministrationViewModel<LantavoHpglPreset>
  {
    public const string MergePropertyName = "Merge";
    private Boolean _merge;

    public const string SnapToSolidPropertyName = "SnapToSolid";
    private Boolean _SnapToSolid;

    public const string PenWidthByFilePropertyName = "PenWidthByFile";
    private Boolean _PenWidthByFile;

    public const string PenColorByFilePropertyName = "PenColorByFile";
    private Boolean _penColorByFile;

    // Filled once in the constructor with every value of the enum, in Enum.GetValues order (sorted
    // by underlying value), as the choices for LineRasterMode; RtlRasterModes and FillDitherModes
    // are built the same way.
    public IEnumerable<LantavoHpglLineRasterMode> LineRasterModes { get; }

    public const string LineRasterModePropertyName = "LineRasterMode";
    private LantavoHpglLineRasterMode _lineRasterMode;

    public const string LineWidthCompensationPropertyName = "LineWidthCompensation";
    private Double _lineWidthCompensation;

    public const string UseRoundEndCappingsPropertyName = "UseRoundEndCappings";
    private Boolean _useRoundEndCappings;

    public const string UsePhotoRasterModePropertyName = "UsePhotoRasterMode";
    private Boolean _usePhotoRasterMode;

    public const string RasterDensityPropertyName = "RasterDensity";
    private Double _rasterDensity;

    public IEnumerable<LantavoHpglRtlRasterMode> RtlRasterModes { get; }

    public const string RtlRasterModePropertyName = "RtlRasterMode";
    private LantavoHpglRtlRasterMode _rtlRasterMode;

    public Boolean Merge
    {
      get
      {
        return _merge;
      }
      set
      {
        // Notifies only on a real change; each notification reaches This_PropertyChanged and
        // requests a setting update, so assigning the current value again, as when reloading an
        // unchanged item, costs nothing. Every setter in this class follows the same pattern.
        if (_merge != value)
        {
          _merge = value;
          OnPropertyChanged (MergePropertyName);
        }
      }
    }

    public Boolean SnapToSolid
    {
      get
      {
        return _SnapToSolid;
      }
      set
      {
        if (_SnapToSolid != value)
        {
          _SnapToSolid = value;
          OnPropertyChanged (SnapToSolidPropertyName);
        }
      }
    }

    public Boolean PenWidthByFile
    {
      get
      {
        return _PenWidthByFile;
      }
      set
      {
        if (_PenWidthByFile != value)
        {
          _PenWidthByFile = value;
          OnPropertyChanged (PenWidthByFilePropertyName);
        }
      }
    }

    public Boolean PenColorByFile
    {
      get
      {
        return _penColorByFile;
      }
      set
      {
        if (_penColorByFile != value)
        {
          _penColorByFile = value;
          OnPropertyChanged (PenColorByFilePropertyName);
        }
      }
    }

    public LantavoHpglLineRasterMode LineRasterMode
    {
      get
      {
        return _lineRasterMode;
      }
      set
      {
        if (_lineRasterMode != value)
        {
          _lineRasterMode = value;
          OnPropertyChanged (LineRasterModePropertyName);
        }
      }
    }

    public Double LineWidthCompensation
    {
      get
      {
        return _lineWidthCompensation;
      }
      set
      {
        if (_lineWidthCompensation != value)
        {
          _lineWidthCompensation = value;
          OnPropertyChanged (LineWidthCompensationPropertyName);
        }
      }
    }

    public Boolean UseRoundEndCappings
    {
      get
      {
        return _useRoundEndCappings;
      }
      set
      {
        if (_useRoundEndCappings != value)
        {
          _useRoundEndCappings = value;
          OnPropertyChanged(UseRoundEndCappingsPropertyName);
        }
      }
    }

    public Boolean UsePhotoRasterMode
    {
      get
      {
        return _usePhotoRasterMode;
      }
      set
      {
        if (_usePhotoRasterMode != value)
        {
          _usePhotoRasterMode = value;
          OnPropertyChanged(UsePhotoRasterModePropertyName);
        }
      }
    }

    // The attribute allows 0 to 1, and CheckDataOfViewModel rejects values outside that range.
    [Range(0.0, 1.0)]
    public Double RasterDensity
    {
      get
      {
        return _rasterDensity;
      }
      set
      {
        if (_rasterDensity != value)
        {
          _rasterDensity = value;
          OnPropertyChanged(RasterDensityPropertyName);
        }
      }
    }

    public LantavoHpglRtlRasterMode RtlRasterMode
    {
      get
      {
        return _rtlRasterMode;
      }
      set
      {
        if (_rtlRasterMode != value)
        {
          _rtlRasterMode = value;
          OnPropertyChanged(RtlRasterModePropertyName);
        }
      }
    }

    // Created once and never replaced, only cleared and refilled, so bindings to it stay valid;
    // each pen carries handlers on itself and on its Color for as long as it is a member.
    public ObservableCollection<LantavoHpglPen> HpglPens { get; }

    public const string HpglPensPropertyName = "HpglPens";

    public const string CurrentHpglSettingPropertyName = "CurrentHpglSetting";
    private LantavoHpglSetting _currentHpglSetting;
    public LantavoHpglSetting CurrentHpglSetting
    {
      get
      {
        return _currentHpglSetting;
      }
      // Only this class assigns it: DoUpdateCurrentSetting does, and so does loading an item.
      // This_PropertyChanged ignores its notification.
      private set
      {
        if (_currentHpglSetting != value)
        {
          _currentHpglSetting = value;
          OnPropertyChanged(CurrentHpglSettingPropertyName);
        }
      }
    }

    private Int32 _vectorMinimumHalftone;
    /// <summary>
    /// Die minimale Halbtonwert für die Fills von gefüllten Vektoren einstellen..
    /// </summary>
    public Int32 VectorMinimumHalftone
    {
      get
      {
        return _vectorMinimumHalftone;
      }
      set
      {
        if (_vectorMinimumHalftone != value)
        {
          _vectorMinimumHalftone = value;
          OnPropertyChanged("VectorMinimumHalftone");
        }
      }
    }

    public IEnumerable<LantavoHpglFillDitherMode> FillDitherModes { get; }

    public const string FillDitherModePropertyName = "FillDitherMode";
    private LantavoHpglFillDitherMode _fillDitherMode;

    public LantavoHpglFillDitherMode FillDitherMode
    {
      get
      {
        return _fillDitherMode;
      }
      set
      {
        if (_fillDitherMode != value)
        {
          _fillDitherMode = value;
          OnPropertyChanged(FillDitherModePropertyName);
        }
      }
    }

    private Double _vectorDensity;
    public Double VectorDensity
    {
      get
      {
        return _vectorDensity;
      }
      set
      {
        if (_vectorDensity != value)
        {
          _vectorDensity = value;
          OnPropertyChanged("VectorDensity");
        }
      }
    }
    
    // Keeps pen subscriptions in step with the collection: pens that leave lose both handlers and
    // pens that enter gain them, so only members can request an update. Replace runs both loops.
    // Move is not handled because the members stay the same.
    private void HpglPens_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
    {
      try
      {
        switch(e.Action)
        {
          case NotifyCollectionChangedAction.Add:
          case NotifyCollectionChangedAction.Remove:
          case NotifyCollectionChangedAction.Replace:
          {
            if (e.OldItems != null)
            {
              foreach(LantavoHpglPen pen in e.OldItems)
              {
                pen.PropertyChanged -= HpglPen_PropertyChanged;
                pen.Color.PropertyChanged -= HpglPenColor_PropertyChanged;
              }
            }
            if (e.NewItems != null)
            {
              foreach (LantavoHpglPen pen in e.NewItems)
              {
                pen.PropertyChanged += HpglPen_PropertyChanged;
                pen.Color.PropertyChanged += HpglPenColor_PropertyChanged;
              }
            }
            break;
          }
          // A Reset carries no OldItems, so removed pens cannot be reached here;
          // UnregisterAndClearHpglPens and Cleanup detach handlers themselves before clearing so
          // that this path is not taken.
          case NotifyCollectionChangedAction.Reset:
          {
            LantavoTracer.TraceWarning("The collection was reset without being able to unregister the event-handler.");
            break;
          }
        }
      }
      catch (Exception exc)
      {
        // Exceptions are traced and swallowed, so the code that raised the event carries on; the
        // other handlers here do the same.
        LantavoTracer.TraceException(exc);
      }
    }
    
    // A change inside a pen's Color object arrives here rather than through the pen's own event;
    // both lead to the same setting update.
    private void HpglPenColor_PropertyChanged(Object sender, PropertyChangedEventArgs e)
    {
      try
      {
        TriggerSettingUpdate();
      }
      catch (Exception exc)
      {
        LantavoTracer.TraceException(exc);
      }
    }

    private void HpglPen_PropertyChanged(Object sender, PropertyChangedEventArgs e)
    {
      try
      {
        TriggerSettingUpdate();
      }
      catch (Exception exc)
      {
        LantavoTracer.TraceException(exc);
      }
    }

    private void This_PropertyChanged(Object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // CurrentHpglSetting is skipped because DoUpdateCurrentSetting assigns it; reacting to it
        // would request another update from the update's own result.
        if (e.PropertyName != CurrentHpglSettingPropertyName)
        {
          TriggerSettingUpdate();
        }
      }
      catch (Exception exc)
      {
        LantavoTracer.TraceException(exc);
      }
    }

    // Builds a new setting from the present values and publishes it; the previous
    // CurrentHpglSetting object, which may be the loaded item's own setting, is left untouched.
    protected override void DoUpdateCurrentSetting()
    {
      LantavoHpglSetting hpglSetting = new LantavoHpglSetting();
      CopyDataFromViewModelToHpglSetting (hpglSetting);
      CurrentHpglSetting = hpglSetting;
    }

    [Ninject.Inject]
    public LantavoHpglPresetAdministrationViewModel(
      ILantavoListEntryController<LantavoHpglPreset> controller,
      ILantavoUserAccountingController userAccountingController,
      ILantavoFeatureManager featureManager,
      ILantavoJobItemsController jobItemsController)
      : base(controller, userAccountingController, featureManager, jobItemsController)
    {
      // Choice lists offered to the view; the pens are watched so that a pen change updates the setting.
      LineRasterModes = (LantavoHpglLineRasterMode[])Enum.GetValues(typeof(LantavoHpglLineRasterMode));
      RtlRasterModes = (LantavoHpglRtlRasterMode[])Enum.GetValues(typeof(LantavoHpglRtlRasterMode));
      FillDitherModes = (LantavoHpglFillDitherMode[])Enum.GetValues(typeof(LantavoHpglFillDitherMode));
      HpglPens = new ObservableCollection<LantavoHpglPen>();
      HpglPens.CollectionChanged += HpglPens_CollectionChanged;
      PropertyChanged += This_PropertyChanged;
    }

    public override void Initialize ()
    {
      base.Initialize ();
    }

    // The collection handler is removed before Clear so that the Reset raised by Clear does not
    // reach HpglPens_CollectionChanged, and the pens are detached first because after Clear they
    // can no longer be enumerated.
    public override void Cleanup()
    {
      HpglPens.CollectionChanged -= HpglPens_CollectionChanged;
      UnregisterHpglPens();
      HpglPens.Clear();
      PropertyChanged -= This_PropertyChanged;

      base.Cleanup();
    }

    // Pens are checked only if the base checks pass and RasterDensity lies in 0 to 1 inclusive,
    // and the loop stops at the first invalid pen; for example a density of 1.2 returns false
    // without any pen being asked. An empty pen list adds no condition.
    protected override Boolean CheckDataOfViewModel()
    {
      Boolean result = base.CheckDataOfViewModel ();

      result &= RasterDensity >= 0.0 && RasterDensity <= 1.0;
      if (result)
      {
        foreach (LantavoHpglPen pen in HpglPens)
        {
          result &= pen.IsValid();
          if (!result)
          {
            break;
          }
        }
      }

      return result;
    }

    protected override void CopyDataToViewModelFromItem(LantavoHpglPreset item)
    {
      base.CopyDataToViewModelFromItem (item);

      if (item != null)
      {
        LantavoHpglSetting hpglSetting = item.Setting;

        Merge = hpglSetting.Merge;
        SnapToSolid = hpglSetting.SnapToSolid;
        PenWidthByFile = hpglSetting.PenWidthByFile;
        PenColorByFile = hpglSetting.PenColorByFile;
        LineRasterMode = hpglSetting.LineRasterMode;
        LineWidthCompensation = hpglSetting.LineWidthCompensation;
        UseRoundEndCappings = hpglSetting.UseRoundEndCappings;
        UsePhotoRasterMode = hpglSetting.UsePhotoRasterMode;
        RasterDensity = hpglSetting.RasterDensity;
        RtlRasterMode = hpglSetting.RtlRasterMode;
        // VectorDensity, VectorMinimumHalftone and FillDitherMode have no fields of their own in
        // the setting; they are unpacked from the AdditionalParameter string, the reverse of
        // CreateAdditionalParameterString used when saving.
        LantavoHpglAdditionalParameter addParams = LantavoHpglAdditionalParameterConverter.CreateAdditionalParameterFromString(hpglSetting.AdditionalParameter);
        VectorDensity = addParams.VectorDensity;
        VectorMinimumHalftone = addParams.VectorMinimumHalftone;
        FillDitherMode = addParams.FillDitherMode;

        // Old pens are removed without a Reset reaching the collection handler. New pens built
        // from the item's pens are then added one at a time, so each Add notification attaches
        // handlers and the item's own pen objects stay outside the view model.
        UnregisterAndClearHpglPens();
        foreach (LantavoHpglPen pen in hpglSetting.HpglPens)
        {
          LantavoHpglPen penClone = new LantavoHpglPen (pen);
          HpglPens.Add(penClone);
        }
        CurrentHpglSetting = hpglSetting;
      }
      else
      {
        // Without an item, fixed defaults apply, for example raster density 0.95 and line width
        // compensation 0.5, and the pen list is emptied; CurrentHpglSetting is not assigned on
        // this path.
        Merge = false;
        SnapToSolid = false;
        PenWidthByFile = true;
        PenColorByFile = true;
        LineRasterMode = LantavoHpglLineRasterMode.BresenhamRound;
        LineWidthCompensation = 0.5;
        UseRoundEndCappings = true;
        UsePhotoRasterMode = true;
        RasterDensity = 0.95;
        RtlRasterMode = LantavoHpglRtlRasterMode.RtlHalftoneRasterPrinting;
        VectorDensity = 0;
        VectorMinimumHalftone = 0;
        FillDitherMode = LantavoHpglFillDitherMode.On;
        UnregisterAndClearHpglPens();
      }
    }

    // Writes into the item's existing Setting object in place, and takes the display name from
    // PresetName; if the item has no Setting, the helper throws ArgumentNullException.
    protected override void CopyDataFromViewModelToItem(LantavoHpglPreset item)
    {
      base.CopyDataFromViewModelToItem (item);
      item.DisplayName = PresetName;
      LantavoHpglSetting hpglSetting = item.Setting;

      CopyDataFromViewModelToHpglSetting (hpglSetting);
    }

    private void UnregisterHpglPens()
    {
      foreach (LantavoHpglPen pen in HpglPens)
      {
        pen.PropertyChanged -= HpglPen_PropertyChanged;
        pen.Color.PropertyChanged -= HpglPenColor_PropertyChanged;
      }
    }

    // Clears with the collection handler removed, so the Reset from Clear is not reported; the
    // finally block re-attaches it even if Clear throws, so later Adds are still tracked.
    private void UnregisterAndClearHpglPens()
    {
      UnregisterHpglPens();
      try
      {
        HpglPens.CollectionChanged -= HpglPens_CollectionChanged;
        HpglPens.Clear();
      }
      finally
      {
        HpglPens.CollectionChanged += HpglPens_CollectionChanged;
      }
    }

    // Copies every scalar, packs the three extra values into AdditionalParameter, and refills the
    // setting's pen list with new pens built from HpglPens, so the setting and the view model
    // never hold the same pen instances.
    private void CopyDataFromViewModelToHpglSetting (LantavoHpglSetting hpglSetting)
    {
      if (hpglSetting == null)
      {
        throw new ArgumentNullException ("hpglSetting");
      }

      hpglSetting.Merge = Merge;
      hpglSetting.SnapToSolid = SnapToSolid;
      hpglSetting.PenWidthByFile = PenWidthByFile;
      hpglSetting.PenColorByFile = PenColorByFile;
      hpglSetting.LineRasterMode = LineRasterMode;
      hpglSetting.LineWidthCompensation = LineWidthCompensation;
      hpglSetting.UseRoundEndCappings = UseRoundEndCappings;
      hpglSetting.UsePhotoRasterMode = UsePhotoRasterMode;
      hpglSetting.RasterDensity = RasterDensity;
      hpglSetting.RtlRasterMode = RtlRasterMode;
      hpglSetting.AdditionalParameter = LantavoHpglAdditionalParameterConverter.CreateAdditionalParameterString (VectorMinimumHalftone, FillDitherMode, VectorDensity);
      hpglSetting.HpglPens.Clear();
      foreach (LantavoHpglPen pen in HpglPens)
      {
        LantavoHpglPen penClone = new LantavoHpglPen (pen);
        hpglSetting.HpglPens.Add(penClone);
      }
    }
  }
}
