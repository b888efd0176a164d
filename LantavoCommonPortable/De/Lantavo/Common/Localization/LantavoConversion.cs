using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace De.Lantavo.Common.Localization
{
  public static class LantavoConversion
  {
    public const MidpointRounding Rounding = MidpointRounding.AwayFromZero;

    /// <summary>
    /// The ObservableCollection behind this wrapper is created inline and not stored, so the list
    /// (inch, millimeter, centimeter, in that order) can't change after the static constructor.
    /// </summary>
    public static ReadOnlyObservableCollection<LantavoUnitsInfo> AvailableSystems { get; private set; }
    public static LantavoUnitsInfo DefaultSystem { get; private set; }

    private static LantavoUnitsInfo _currentSystem;

    public static LantavoUnitsInfo CurrentSystem
    {
      get { return _currentSystem; }
      // The comparison is by reference, so assigning the same instance raises nothing. Null is
      // accepted, but the conversion helpers use CurrentSystem without a null check.
      set
      {
        if (!ReferenceEquals(_currentSystem, value))
        {
          _currentSystem = value;
          OnStaticPropertyChanged(CurrentSystemPropertyName);
        }
      }
    }

    public const string CurrentSystemPropertyName = "CurrentSystem";

    /// <summary>
    /// When true, every CurrentCulture change reported by LantavoLocalization replaces
    /// CurrentSystem with that culture's fallback, overwriting a system chosen earlier.
    /// </summary>
    public static bool IsFallbackSystemWhenCurrentCultureChanged { get; set; }

    #region ctor.

    static LantavoConversion()
    {
      AvailableSystems = new ReadOnlyObservableCollection<LantavoUnitsInfo>(new ObservableCollection<LantavoUnitsInfo>()
      {
        LantavoUnitsInfo.InchBased,
        LantavoUnitsInfo.MillimeterBased,
        LantavoUnitsInfo.CentimeterBased,
      });

      DefaultSystem = LantavoLocalization.DefaultRegionIsMetric ? LantavoUnitsInfo.MillimeterBased : LantavoUnitsInfo.InchBased;
      // This raises StaticPropertyChanged, but no one can be subscribed yet: any access to this
      // class, including adding a handler, runs the static constructor first.
      CurrentSystem = DefaultSystem;
      IsFallbackSystemWhenCurrentCultureChanged = false;
      LantavoLocalization.StaticPropertyChanged += Localization_StaticPropertyChanged;
      if (IsFallbackSystemWhenCurrentCultureChanged)
      {
        SetCurrentSystemToFallbackSystem();
      }
    }

    /// <summary>
    /// Raised with a null sender because the class is static; PropertyName tells which property
    /// changed.
    /// </summary>
    public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

    private static void OnStaticPropertyChanged(string propertyName)
    {
      // Raise catches and traces a handler's exception. With several subscribers, a throwing
      // handler stops the ones after it.
      StaticPropertyChanged.Raise(null, new PropertyChangedEventArgs(propertyName));
    }

    #endregion // ctor.

    #region Infos

    public static void SetCurrentSystemToFallbackSystem()
    {
      CurrentSystem = GetFallbackSystem(LantavoLocalization.CurrentCulture);
    }

    public static LantavoUnitsInfo GetFallbackSystem(string cultureName)
    {
      return (GetFallbackSystem(LantavoLocalization.GetAvailableCulture(cultureName, false)));
    }

    public static LantavoUnitsInfo GetFallbackSystem(System.Globalization.CultureInfo culture)
    {
      return (GetFallbackSystem(LantavoLocalization.GetAvailableCulture(culture, false)));
    }

    /// <summary> Determines the fallback (default) units system based on the specified culture. </summary>
    /// <param name="culture"> The target culture. </param>
    /// <returns> The inch based system for an imperial culture, otherwise the millimeter based system. </returns>
    public static LantavoUnitsInfo GetFallbackSystem(LantavoCultureWrapper culture)
    {
      // A null culture counts as non-imperial. The centimeter system is never chosen as a
      // fallback.
      bool isImperial = culture != null && culture.IsImperial;
      return isImperial ? LantavoUnitsInfo.InchBased : LantavoUnitsInfo.MillimeterBased;
    }

    public static LantavoUnitsInfo GetAvailableSystem(string unitsName)
    {
      // Names are compared with ==, which is ordinal and case-sensitive. No match gives null;
      // several matches give the first one and trace an error.
      return AvailableSystems.SingleOrFirstOrDefault(
        u => u.Name == unitsName,
        u => LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Error, "More than one UnitsInfo has {0} '{1}'.", "Name", unitsName)
      );
    }

    #endregion // Infos

    #region Helper functions

    public static void SetCultureAndUnits(string cultureName, string unitsName)
    {
      SetCultureAndUnits(cultureName, unitsName, IsFallbackSystemWhenCurrentCultureChanged);
    }

    public static void SetCultureAndUnits(string cultureName, string unitsName, bool useFallback)
    {
      // An unknown culture name keeps the current culture. If this assignment raises
      // LantavoLocalization's CurrentCulture change and the fallback flag is set, the handler has
      // already switched the system before the next line runs.
      LantavoLocalization.CurrentCulture = LantavoLocalization.GetAvailableCulture(cultureName, true) ?? LantavoLocalization.CurrentCulture;
      // Example: unknown unitsName with useFallback true and an imperial culture gives InchBased.
      // With useFallback false, the system stays as it is after the culture change.
      CurrentSystem = GetAvailableSystem(unitsName) ?? (useFallback ? GetFallbackSystem(LantavoLocalization.CurrentCulture) : CurrentSystem);
    }

    public static void SetCultureAndUnitsToDefault()
    {
      LantavoLocalization.CurrentCulture = LantavoLocalization.DefaultCulture;
      CurrentSystem = DefaultSystem;
    }

    public static double ToLength(double standard)
    {
      return CurrentSystem.Length.FromStandard(standard);
    }

    public static double FromLength(double length)
    {
      return CurrentSystem.Length.ToStandard(length);
    }

    public static double ToLargeLength(double standard)
    {
      return CurrentSystem.LargeLength.FromStandard(standard);
    }

    public static double FromLargeLength(double length)
    {
      return CurrentSystem.LargeLength.ToStandard(length);
    }

    public static double ToArea(double standard)
    {
      return CurrentSystem.Area.FromStandard(standard);
    }

    public static double FromArea(double area)
    {
      return CurrentSystem.Area.ToStandard(area);
    }

    #endregion // Helper functions

    /// <summary>
    /// Exceptions are traced here rather than passed back into LantavoLocalization's event raising.
    /// </summary>
    private static void Localization_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Compares against the literal name; it must match the property name LantavoLocalization
        // raises.
        if (e.PropertyName == "CurrentCulture" && IsFallbackSystemWhenCurrentCultureChanged)
        {
          SetCurrentSystemToFallbackSystem();
        }
      }
      catch (Exception ex)
      {
        LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Exception, ex, "Event handlers shall not throw any exception.");
      }
    }
  }
}
