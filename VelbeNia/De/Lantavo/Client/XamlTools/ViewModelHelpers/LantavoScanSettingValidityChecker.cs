using De.Lantavo.Common;
using De.Lantavo.Common.Model;
using System;
using System.ComponentModel;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
  /// <summary>
  /// Der Klasse prüft die Gültigkeit einer Instanz des Typs <see cref="LantavoScanSetting"/>.
  /// Zeigt eine gültige <see cref="LantavoScanSetting"/>-Instans an.
  /// </summary>
  public class LantavoScanSettingValidityChecker : INotifyPropertyChanged
  {
    /// <summary>
    /// Der Name des Property <see cref="ScanSetting"/>, das der zu prüfenden <see cref="LantavoScanSetting"/>.
    /// </summary>
    public const string ScanSettingPropertyName = nameof(ScanSetting);

    private LantavoScanSetting _scanSetting;

    /// <summary>
    /// Der Name des Property <see cref="IsValid"/>, das die Gültigkeit der <see cref="LantavoScanSetting"/>-Instanz angibt.
    /// </summary>
    public const string IsValidPropertyName = nameof(IsValid);

    private bool _isValid;

    private LantavoScanSetting _registeredScanSetting;

    private INotifyPropertyChanged _registeredScanSize;

    /// <summary>
    /// Ruft die <see cref="LantavoScanSetting"/> ab oder legt die <see cref="LantavoScanSetting"/> fest,
    /// deren Gültigkeit geprüft werden soll.
    /// </summary>
    public LantavoScanSetting ScanSetting
    {
      get
      {
        return _scanSetting;
      }

      set
      {
        // Assigning the same setting again raises nothing and keeps the subscriptions as they are.
        if (_scanSetting == value)
        {
          return;
        }

        _scanSetting = value;
        // Handlers move to the new setting before notifying. ScanSetting is announced before
        // IsValid is recalculated, so listeners of ScanSetting still see the old IsValid.
        RegisterScanSetting(value);

        OnPropertyChanged(ScanSettingPropertyName);
        CalculateIsValid();
      }
    }

    /// <summary>
    /// Ruft ab, ob die geprüfte <see cref="LantavoScanSetting"/>-Instanz gültig zum Scannen ist.
    /// </summary>
    public bool IsValid
    {
      get
      {
        return _isValid;
      }

      // IsValid changes only through CalculateIsValid, and it notifies only on an actual change.
      private set
      {
        if (_isValid == value)
        {
          return;
        }

        _isValid = value;
        OnPropertyChanged(IsValidPropertyName);
      }
    }

    private void RegisterScanSetting(LantavoScanSetting newScanSetting)
    {
      // The previous setting is detached first so that its events no longer recalculate validity
      // for this checker.
      if (_registeredScanSetting is not null)
      {
        _registeredScanSetting.PropertyChanged -= ScanSetting_PropertyChanged;
      }

      _registeredScanSetting = newScanSetting;

      if (_registeredScanSetting is not null)
      {
        _registeredScanSetting.PropertyChanged += ScanSetting_PropertyChanged;
      }

      RegisterScanSize(_registeredScanSetting?.ScanSize);
    }

    private void RegisterScanSize(INotifyPropertyChanged newScanSize)
    {
      if (_registeredScanSize is not null)
      {
        _registeredScanSize.PropertyChanged -= ScanSettingScanSize_PropertyChanged;
      }

      _registeredScanSize = newScanSize;

      if (_registeredScanSize is not null)
      {
        _registeredScanSize.PropertyChanged += ScanSettingScanSize_PropertyChanged;
      }
    }

    private void CalculateIsValid()
    {
      // A null setting is always invalid.
      var isValid = ScanSetting is not null;

      if (isValid)
      {
        // Each side must either be automatic or be greater than zero. Example: AutomaticHeight
        // false with Height 0 is invalid, while AutomaticWidth true with Width 0 is still valid.
        isValid &= ScanSetting.AutomaticHeight || ScanSetting.ScanSize.Height > 0;
        isValid &= ScanSetting.AutomaticWidth || ScanSetting.ScanSize.Width > 0;
      }

      IsValid = isValid;
    }


    private void ScanSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        switch (e.PropertyName)
        {
          // Only these three properties affect validity. Other changes on the setting are ignored.
          case nameof(LantavoScanSetting.ScanSize):
            RegisterScanSize(_registeredScanSetting?.ScanSize);
            CalculateIsValid();
            break;
          case nameof(LantavoScanSetting.AutomaticHeight):
          case nameof(LantavoScanSetting.AutomaticWidth):
            CalculateIsValid();
            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void ScanSettingScanSize_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Any change on ScanSize recalculates, because both Height and Width take part.
        CalculateIsValid();
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// Löst das Ereignis <see cref="INotifyPropertyChanged.PropertyChanged"/> aus.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Löst das Ereignis <see cref="INotifyPropertyChanged.PropertyChanged"/> aus.
    /// </summary>
    /// <param name="e">Das Argument für das Ereignis <see cref="INotifyPropertyChanged.PropertyChanged"/>.</param>
    protected void OnPropertyChanged(PropertyChangedEventArgs e) => LantavoNewToolsPortable.Raise(PropertyChanged, this, e);

    /// <summary>
    /// Löst das Ereignis <see cref="INotifyPropertyChanged.PropertyChanged"/> aus.
    /// </summary>
    /// <param name="propertyName">
    /// Der Name (<see cref="string"/>) des Property, dessen Wert sich geändert hat.
    /// </param>
    protected void OnPropertyChanged(string propertyName)
      => LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
  }
}
