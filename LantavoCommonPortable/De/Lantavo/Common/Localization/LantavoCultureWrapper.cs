/*
 * Pairs a CultureInfo with an imperial flag that is read once, at construction, from the localized
 * resource "IsImperial_Value". The copy constructor takes both values from an existing wrapper
 * without reading resources again. GetCultureInfo returns null instead of throwing for a null or
 * unknown culture name.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace De.Lantavo.Common.Localization
{
  public class LantavoCultureWrapper
  {
    public const string ResourceKeyForImperial = "IsImperial_Value";
    public const string ResourceKeyForXamlFlag = "Flag_Xaml";

    public CultureInfo Culture { get; private set; }
    public bool IsImperial { get; private set; }

    public LantavoCultureWrapper(CultureInfo culture)
    {
      Culture = culture ?? throw new ArgumentNullException("culture");
      // A missing or non-bool resource is traced as an error and treated as non-imperial.
      IsImperial = GetLocalizedIsImperial(culture) ?? false;
    }

    public LantavoCultureWrapper(LantavoCultureWrapper cultureWrapper)
    {
      if (cultureWrapper == null) throw new ArgumentNullException("cultureWrapper");

      Culture = cultureWrapper.Culture ?? throw new ArgumentException("The culture within this culture wrapper is null.", "cultureWrapper");
      IsImperial = cultureWrapper.IsImperial;
    }

    public static bool? GetLocalizedIsImperial(CultureInfo culture)
    {
      object localizedObject = LantavoLocalization.GetLocalizedObject(culture, ResourceKeyForImperial, "IsImperial: " + culture);
      // The as-cast only accepts a boxed bool, so a resource holding the string "true" still
      // yields null.
      bool? isImperial = localizedObject as bool?;
      if (isImperial == null) LantavoCommonToolsForLocalization.Trace(LantavoLocalizationTracingLevel.Error, "The '{0}' value for culture '{1}' couldn't be converted to {2}. Type: {3}. Value: {4}.", ResourceKeyForImperial, culture, nameof(Boolean), (localizedObject != null) ? localizedObject.GetType().Name : "Null", (localizedObject != null) ? localizedObject.ToString() : "null");
      return (isImperial);
    }

    public static CultureInfo GetCultureInfo(string name)
    {
      CultureInfo result = null;
      try
      {
        // Unknown names give null, because CultureNotFoundException is caught.
        if (name != null) result = CultureInfo.GetCultureInfo(name);
      }
      catch (ArgumentNullException) { }
      catch (CultureNotFoundException) { }
      return result;
    }

    public static readonly ReadOnlyCollection<string> SpecialResourceKeys = new ReadOnlyCollection<string>(new []{ ResourceKeyForImperial, ResourceKeyForXamlFlag });

    /// <summary>
    /// Culture is never null here, because both constructors reject a null culture.
    /// </summary>
    public override string ToString() => this.Culture.ToString();
  }
}
